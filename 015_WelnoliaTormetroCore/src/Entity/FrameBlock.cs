/*
 * Represents one frame found in a drawing as a row in a list of frames to plot. Its geometry is
 * either passed in or built from an insertion point, a size and one of four rotations, and
 * Position, Bounds, Width, Height and the corner methods all derive from it. Properties marked
 * Browsable(false) stay out of grids, while ReadOnly and DisplayName control how the rest are
 * shown. GetHeaderText returns resource header text for property names, the COL_ constants hold
 * column captions and the PROP_ constants hold property names.
 */
using System;
using System.ComponentModel;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Core.Entity
{
    internal class FrameBlock
    {
        #region 列名
        public const string COL_SELECTED     = "选择";
        public const string COL_INDEX        = "序号";
        public const string COL_ITEM         = "子项";
        public const string COL_NAME         = "图名";
        public const string COL_NUMBER       = "图号";
        public const string COL_FRAMESIZE    = "图幅";
        public const string COL_TUQIAN_FRAMESIZE = "图签图幅";
        public const string COL_FILENAME     = "输出文件名";
        public const string COL_STATUS       = "打印状态";
        public const string COL_DWG_FILENAME = "文件名";
        public const string COL_DWG_ABS_PATH = "DWG所在文件夹";
        public const string COL_DWG_RELATIVE_PATH = "多文件打印时DWG相对路径";
        public const string COL_SIZE         = "尺寸";
        public const string COL_LIEBIAO_NO   = "列表序号";
        public const string COL_FRAMESIZE2   = "小数图幅";
        public const string COL_FRAMESIZECODE = "图幅代号";
        public const string COL_FRAMESIZECODEPLUS = "图幅代号(+)";
        public const string COL_FRAMESIZE_ZHEJIANG = "图幅名称(浙江)";
        public const string COL_TUZHI_TYPE_ZHEJIANG = "图纸类型(浙江)";
        public const string COL_FRAMESIZE_GANSU = "图幅名称(甘肃)";
        public const string COL_SPACE          = "空间";
        public const string PROP_INDEX       = "Index";
        public const string PROP_SORT_NO     = "SortNo";
        #endregion 列名

        /// <summary>
        /// Builds the geometry from the point, size and rotation before the other constructor runs,
        /// so an undefined rotation throws ArgumentOutOfRangeException there, ahead of the null
        /// check.
        /// </summary>
        public FrameBlock(Point3D position, double width, double height, Rotation rotation, double scale, long id, bool isStardandFrame = true)
            : this(CreateGeometry(position, width, height, rotation), rotation, scale, id, isStardandFrame) { }
        public FrameBlock(FrameGeometry geometry, Rotation rotation, double scale, long id, bool isStardandFrame = true)
        {
            if (geometry == null) throw new ArgumentNullException("geometry");
            Geometry = geometry;
            Rot = rotation;
            Scale = scale;
            ObjectID = id;
            IsStardandFrame = isStardandFrame;
        }
        /// <summary>
        /// Returns the origin plus two corner points: the second offsets the origin by (right,
        /// down) and the third by (topX, topY), both on the origin's Z. For position (10, 20),
        /// width 420, height 297 and Rotation90, down = 420 and topX = -297, giving (10, 440) and
        /// (-287, 20).
        /// </summary>
        static FrameGeometry CreateGeometry(Point3D position, double width, double height, Rotation rotation)
        { double right = 0, down = 0, topX = 0, topY = 0;
          switch (rotation)
		{
		case Rotation.Rotation0: right = width; topY = height; break;
		case Rotation.Rotation90: down = width; topX = -height; break;
		case Rotation.Rotation180: right = -width; topY = -height; break;
		case Rotation.Rotation270: down = -width; topX = height; break;
		default: throw new ArgumentOutOfRangeException("rotation");
		}
          return new FrameGeometry(position, new Point3D(position.X + right, position.Y + down, position.Z),
            new Point3D(position.X + topX, position.Y + topY, position.Z));
        }

        [Browsable(false)]
        public FrameGeometry Geometry { get; private set; }
        [Browsable(false)]public Entity.Frame Frame { get; set; }
        [Browsable(false)]public Rectangle FrameBounds { get; set; }
        [ReadOnly(true)][DisplayName("序号")] public int Index { get; set; }

        [ReadOnly(true)][DisplayName("子项")]public string Item { get; set; }

        /// <summary>
        /// Every new block starts selected.
        /// </summary>
        [ReadOnly(true)][DisplayName("")] public bool Selected { get; set; } = true;

        [ReadOnly(true)][DisplayName("图名")]public string Name { get; set; }

        [ReadOnly(true)][DisplayName("图号")]public string Number { get; set; }

        /// <summary>
        /// Reads through Frame, so Frame must be assigned before this is read.
        /// </summary>
        [ReadOnly(true)][DisplayName("图幅")] public string SizeName { get { return this.Frame.DisplayName; } }

        [ReadOnly(true)][DisplayName("空间")] public string Space  { get; set; }

        /// <summary>
        /// This is the only displayed column not marked read-only, so the output file name is the
        /// one value a grid lets the user edit.
        /// </summary>
        [ReadOnly(false)][DisplayName("输出文件名")] public string FileName { get; set; }
        
        [ReadOnly(true)][DisplayName("打印状态")] public string PlotStatus { get; set; }

        [Browsable(false)] public double Scale { get; private set; }

        [Browsable(false)] public Point3D Position { get { return Geometry.Origin; } }

        /// <summary>
        /// Width and Height ignore rotation: Width is always the longer geometry side and Height
        /// the shorter, so a geometry 297 wide and 420 tall reports Width 420 and Height 297.
        /// </summary>
        [Browsable(false)]
        public double Width { get { return Math.Max(Geometry.Width, Geometry.Height); } }

        [Browsable(false)]
        public double Height { get { return Math.Min(Geometry.Width, Geometry.Height); } }

        /// <summary>图签图幅</summary>
        [Browsable(false)][DisplayName("图签图幅")]
        public string TuqianSize { get; set; }
        [Browsable(false)]
        public string OutFileName { get; set; }
        
        [Browsable(false)] public Rotation Rot { get; private set; }

        [Browsable(false)] public long ObjectID { get; private set; }

        [Browsable(false)] public Rectangle Bounds { get { return Geometry.Bounds; } }

        /// <summary>图框是否旋转调整</summary>
        [Browsable(false)]public bool IsAdjustRotation { get; set; }

        /// <summary>原始序号</summary>
        [Browsable(false)]
        public long SortNo { get; set; }

        [Browsable(false)]
        public bool Chongming { get; set; }
        [Browsable(false)]
        public bool IsCustomFileName { get; set; }
        /// <summary>标准图幅</summary>
        [Browsable(false)]
        public bool IsStardandFrame { get; private set; }

        /// <summary>
        /// Comes from Geometry.Bounds rather than Position, which is the origin and can be a
        /// different corner depending on rotation.
        /// </summary>
        public Point3D LeftBottom()
        {
            return Geometry.Bounds.LeftBottom;
        }
        public Point3D RightTop()
        {
            return Geometry.Bounds.RightTop;
        }

        /// <summary>
        /// Maps a FrameBlock property name, not a column caption, to header text from the
        /// resources. Index goes through the PROP_INDEX constant and the rest are literal names;
        /// any other name, SortNo included, returns null.
        /// </summary>
        public static string GetHeaderText(string columnName)
        {
            switch (columnName)
            {
                case PROP_INDEX: return Properties.Resources.COL_INDEX;
                case "Item": return Properties.Resources.COL_ITEM;
                case "Name": return Properties.Resources.COL_NAME;
                case "Number": return Properties.Resources.COL_NUMBER;
                case "SizeName":  return Properties.Resources.COL_FRAMESIZE;
                case "Space": return Properties.Resources.COL_SPACE;
                case "FileName":  return Properties.Resources.COL_FILENAME;
                case "PlotStatus": return Properties.Resources.COL_STATUS;
                case "TuqianSize":return Properties.Resources.COL_TUQIAN_FRAMESIZE;
            }
            return null;
        }        
    }
}
