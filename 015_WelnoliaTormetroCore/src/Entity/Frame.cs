/*
 * Describes a drawing frame, which is either a standard paper size with an extent or a custom
 * named size. It converts layout rectangles, stored as fractions of the frame, into world or local
 * coordinates. Standard frames derive their ID, names and millimetre measurement from FrameSize
 * and FrameExtent through the static name helpers and the nested FrameQuerier, whose static tables
 * are keyed by media names; custom frames take name and measurement from the constructor.
 * DisplayName2, MediaName, StandardMediaName and Measurement compute on first read and cache the
 * result. The SetRel methods rotate a rectangle clockwise into the frame's unrotated unit square,
 * and the non-local Get methods rotate it back counter-clockwise before scaling it to a given
 * frame rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Newtonsoft.Json;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Properties;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     框
    /// </summary>
    internal class Frame
    {
        /// <summary>
        /// Only fields carry JsonProperty and every public property is JsonIgnore, so JSON reads
        /// and writes these fields directly and never goes through the private setters.
        /// </summary>
        [JsonProperty("ID")] private decimal _id;
        [JsonProperty("Name")] private string _name;
        [JsonProperty("Name2")] private string _name2;
        [JsonProperty("ItemRect")] private Rectangle _relativeItemRect;
        [JsonProperty("TitleRect")] private Rectangle _relativeTitleRect;
        [JsonProperty("NumberRect")] private Rectangle _relativeNumberRect;
        [JsonProperty("SizeRect")] private Rectangle _relativeSizeRect;
        /// <summary>
        /// These initializers act as defaults when the JSON omits a value; a frame whose size is
        /// Custom derives DisplayName2 from DisplayName instead of from size and extent.
        /// </summary>
        [JsonProperty("Size")] private FrameSize _size = FrameSize.Custom;
        [JsonProperty("Extent")] private FrameExtent _extent = FrameExtent.Custom;
        [JsonProperty("Measurement")] private System.Drawing.Size _measurement = System.Drawing.Size.Empty;
        [JsonProperty("DirectionMode")] private DirectionMode _directionMode;
        /// <summary>
        /// Cache flag for Measurement on standard frames; it has no JsonProperty, so it is false
        /// after deserialization and the first read recomputes the size from the current settings.
        /// </summary>
        private bool _calcMeasurement;
        /// <summary>
        /// Lazy caches for MediaName and StandardMediaName; nothing clears them, so once filled
        /// they keep their first value.
        /// </summary>
        private string _mediaName;
        private string _standardMediaName;

        /// <summary>
        ///     图框标识
        /// </summary>
        [JsonIgnore]
        public decimal ID
        {
            get { return _id; }
            private set { _id = value; }
        }

        /// <summary>
        ///     左侧显示名
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get { return _name; }
            private set { _name = value; }
        }

        /// <summary>
        ///     右侧显示名
        /// </summary>
        [JsonIgnore]
        public string DisplayName2
        {
            get
            {
                // Computed only when nothing was assigned or deserialized; the result is stored
                // back, so later reads return the cached string.
                if (_name2 == null)
                {
                    if (Size == FrameSize.Custom)
                    {
                        _name2 = DisplayName;
                    }
                    else
                    {
                        // Example: an extent whose integer value is 4 gives the size name followed
                        // by +0.5, with the number formatted by the current culture.
                        _name2 = ComputeStandard2DisplayFrameName(Size, Extent);
                    }
                }
                return _name2;
            }
            // Assigning null makes the next read compute the name again.
            set { _name2 = value; }
        }

        /// <summary>
        ///     媒体名
        /// </summary>
        [JsonIgnore]
        public string MediaName
        {
            get
            {
                if (_mediaName == null)
                {
                    // Standard frames use the media form of the name, which is also the key format
                    // of FrameQuerier's size table; custom frames fall back to their display name.
                    if (IsStandard)
                    {
                        _mediaName = ComputeStandardMediaFrameName(Size, Extent);
                    }
                    else
                    {
                        _mediaName = DisplayName;
                    }
                }
                return _mediaName;
            }
        }


        /// <summary>
        ///     标准媒体名
        /// </summary>
        [JsonIgnore]
        public string StandardMediaName
        {
            get
            {
                if (_standardMediaName == null)
                {
                    if (IsStandard)
                    {
                        // Enum ToString yields only the size member's name, so every extent of one
                        // size shares this value.
                        _standardMediaName = Size.ToString();
                    }
                    else
                    {
                        _standardMediaName = DisplayName;
                    }
                }
                return _standardMediaName;
            }
        }


        /// <summary>
        ///     标准框名
        /// </summary>
        [JsonIgnore]
        public bool IsStandard
        {
            // Standard means the size enum's integer value is below 999; Measurement, MediaName,
            // StandardMediaName and ResetMeasurement all branch on this test.
            get { return (int) Size < 999; }
        }

        /// <summary>
        ///     图框大小
        /// </summary>
        [JsonIgnore]
        public System.Drawing.Size Measurement
        {
            get
            {
                if (IsStandard)
                {
                    // Computed once per cache cycle by FrameQuerier.GetSize, whose result depends
                    // on the global calculation mode; ResetMeasurement clears the flag so the next
                    // read recomputes.
                    if (!_calcMeasurement)
                    {
                        int width;
                        int height;
                        FrameQuerier.GetSize(Size, Extent, out width, out height);
                        _measurement = new System.Drawing.Size(width, height);
                        _calcMeasurement = true;
                    }
                }
                // For non-standard frames the stored or deserialized value is returned unchanged.
                return _measurement;
            }
            private set { _measurement = value; }
        }


        /// <summary>
        ///     根据图框方向返回真正大小
        /// </summary>
        [JsonIgnore]
        public System.Drawing.Size MeasurementWithDirection
        {
            get
            {
                // Reads the _measurement field, not the Measurement property, so it reflects the
                // last computed or deserialized value without triggering the lazy computation.
                // Example: a stored 841×1189 becomes 1189×841 for Landscape and stays 841×1189 for
                // Portrait.
                if (DirectionMode == DirectionMode.Landscape)
                {
                    return new System.Drawing.Size(Math.Max(_measurement.Width, _measurement.Height),
                        Math.Min(_measurement.Width, _measurement.Height));
                }
                if (DirectionMode == DirectionMode.Portrait)
                {
                    return new System.Drawing.Size(Math.Min(_measurement.Width, _measurement.Height),
                        Math.Max(_measurement.Width, _measurement.Height));
                }
                // Any other direction mode returns the measurement as stored.
                return _measurement;
            }
        }

        /// <summary>
        ///     相对物理实体
        /// </summary>
        [JsonIgnore]
        public Rectangle RelItemRect
        {
            get { return _relativeItemRect; }
            private set { _relativeItemRect = value; }
        }

        [JsonIgnore]
        public Rectangle RelTitleRect
        {
            get { return _relativeTitleRect; }
            private set { _relativeTitleRect = value; }
        }

        [JsonIgnore]
        public Rectangle RelNumberRect
        {
            get { return _relativeNumberRect; }
            private set { _relativeNumberRect = value; }
        }

        [JsonIgnore]
        public Rectangle RelSizeRect
        {
            get { return _relativeSizeRect; }
            private set { _relativeSizeRect = value; }
        }

        /// <summary>
        /// This private Size property hides the System.Drawing.Size type name inside Frame, which
        /// is why measurements are written as System.Drawing.Size throughout.
        /// </summary>
        [JsonIgnore]
        private FrameSize Size
        {
            get { return _size; }
            set { _size = value; }
        }

        [JsonIgnore]
        private FrameExtent Extent
        {
            get { return _extent; }
            set { _extent = value; }
        }

        /// <summary>
        ///     图框方向
        /// </summary>
        [JsonIgnore]
        public DirectionMode DirectionMode
        {
            get { return _directionMode; }
            private set { _directionMode = value; }
        }

        /// <summary>
        /// Used by Json.NET during deserialization; field initializers still run first, so missing
        /// JSON values keep their defaults.
        /// </summary>
        [JsonConstructor]
        private Frame()
        {
        }


        /// <summary>
        ///     图框
        /// </summary>
        /// <param name="size"></param>
        /// <param name="extent"></param>
        /// <param name="directionMode"></param>
        public Frame(FrameSize size, FrameExtent extent, DirectionMode directionMode = DirectionMode.Normal)
        {
            // The ID stacks three enum integers into separate decimal ranges. Direction value 1,
            // size value 2 and extent value 4 give 1000000 + 2000 + 4 = 1002004, which stays
            // unique while size and extent values stay below 1000.
            ID = ComputeStandardFrameID(size, extent, directionMode);
            DisplayName = ComputeStandardDisplayFrameName(size, extent);
            DisplayName2 = ComputeStandard2DisplayFrameName(size, extent);
            // Size and Extent must be assigned before the GetSize call below, which reads them
            // through these properties.
            Size = size;
            Extent = extent;


            int width;
            int height;
            // The size is computed eagerly under the current calculation mode and the cache flag
            // is set. Measurement keeps this value until ResetMeasurement is called.
            FrameQuerier.GetSize(Size, Extent, out width, out height);
            Measurement = new System.Drawing.Size(width, height);
            _calcMeasurement = true;
            DirectionMode = directionMode;
        }

        public Frame(string name, System.Drawing.Size measurement, DirectionMode directionMode = DirectionMode.Normal)
        {
            // A custom ID counts down from decimal.MaxValue by the digits of direction, width and
            // height. A direction value of 1 with 420×297 parses "1" + "000420" + "000297" =
            // 1000420000297 and subtracts it; widths or heights over six digits simply lengthen
            // the string.
            ID = decimal.MaxValue - //ID的上限
                 decimal.Parse(((int) directionMode).ToString() +
                               measurement.Width
                                   .ToString().PadLeft(6, '0') +
                               measurement.Height
                                   .ToString().PadLeft(6, '0'));
            DisplayName = name;
            DisplayName2 = name;
            Size = FrameSize.Custom;
            Extent = FrameExtent.Custom;
            Measurement = measurement;
            DirectionMode = directionMode;
        }

        /// <summary>
        ///     设置物理实体相对于图框的位置
        /// </summary>
        /// <param name="relRect"></param>
        /// <param name="rotation"></param>
        public void SetRelItemRect(Rectangle relRect, Rotation rotation)
        {
            // A null input clears the stored rectangle, and the matching Get methods then return
            // null.
            if (relRect == null)
            {
                RelItemRect = null;
                return;
            }
            // Stores the rectangle rotated clockwise by the given rotation and re-normalized, so
            // the stored value lives in the unrotated frame's unit square; GetItemRect undoes this
            // with the counter-clockwise rotation.
            RelItemRect = RotateRelativeRectangle(relRect, rotation);
        }

        /// <summary>
        ///     设置标题区相对于图框的位置
        /// </summary>
        /// <param name="relRect"></param>
        /// <param name="rotation"></param>
        public void SetRelTitleRect(Rectangle relRect, Rotation rotation)
        {
            if (relRect == null)
            {
                RelTitleRect = null;
                return;
            }
            RelTitleRect = RotateRelativeRectangle(relRect, rotation);
        }

        /// <summary>
        ///     设置序号区相对于图框的位置
        /// </summary>
        /// <param name="relRect"></param>
        /// <param name="rotation"></param>
        public void SetRelNumberRect(Rectangle relRect, Rotation rotation)
        {
            if (relRect == null)
            {
                RelNumberRect = null;
                return;
            }
            RelNumberRect = RotateRelativeRectangle(relRect, rotation);
        }

        /// <summary>
        ///     设置大小区相对于图框的位置
        /// </summary>
        /// <param name="relRect"></param>
        /// <param name="rotation"></param>
        public void SetRelSizeRect(Rectangle relRect, Rotation rotation)
        {
            if (relRect == null)
            {
                RelSizeRect = null;
                return;
            }
            RelSizeRect = RotateRelativeRectangle(relRect, rotation);
        }

        /// <summary>
        ///     获取物理实体区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetItemRect(Rectangle frameRect, Rotation rotation)
        {
            // Returns null when either the stored rectangle or the frame rectangle is missing;
            // each Get method repeats this pattern.
            if (_relativeItemRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            // Example: stored (0.1,0.2)-(0.3,0.4) with Rotation0 on a frame rect from (0,0) to
            // (1189,841) gives (118.9,168.2)-(356.7,336.4).
            return RelativeToWCS(_relativeItemRect, frameRect, rotation);
        }

        /// <summary>
        ///     获取标题区区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetTitleRect(Rectangle frameRect, Rotation rotation)
        {
            if (_relativeTitleRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            return RelativeToWCS(_relativeTitleRect, frameRect, rotation);
        }

        /// <summary>
        ///     获取序号区区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetNumberRect(Rectangle frameRect, Rotation rotation)
        {
            if (_relativeNumberRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            return RelativeToWCS(_relativeNumberRect, frameRect, rotation);
        }

        /// <summary>
        ///     获取大小区区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetSizeRect(Rectangle frameRect, Rotation rotation)
        {
            if (_relativeSizeRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            return RelativeToWCS(_relativeSizeRect, frameRect, rotation);
        }

        /// <summary>
        ///     获取标题区区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetLocalTitleRect(Rectangle frameRect, Rotation rotation)
        {
            if (_relativeTitleRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            // The local variants apply no rotation and ignore the frame's origin; they only scale
            // by the frame's long and short sides.
            return RelativeToLocal(_relativeTitleRect, frameRect);
        }

        /// <summary>
        ///     获取序号区区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetLocalNumberRect(Rectangle frameRect, Rotation rotation)
        {
            if (_relativeNumberRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            return RelativeToLocal(_relativeNumberRect, frameRect);
        }

        /// <summary>
        ///     获取大小区区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetLocalSizeRect(Rectangle frameRect, Rotation rotation)
        {
            if (_relativeSizeRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            return RelativeToLocal(_relativeSizeRect, frameRect);
        }

        /// <summary>
        ///     获取物理实体区域
        /// </summary>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public Rectangle GetLocalItemRect(Rectangle frameRect, Rotation rotation)
        {
            if (_relativeItemRect == null)
            {
                return null;
            }
            if (frameRect == null)
            {
                return null;
            }
            return RelativeToLocal(_relativeItemRect, frameRect);
        }

        /// <summary>
        /// Does nothing for non-standard frames, whose measurement is never recomputed. For
        /// standard ones, the next read of Measurement calls GetSize again under the current
        /// settings.
        /// </summary>
        public void ResetMeasurement()
        {
            if (IsStandard)
            {
                _calcMeasurement = false;
            }
        }

        public FrameSize GetFrameSize()
        {
            return Size;
        }

        public FrameExtent GetFrameExtent()
        {
            return Extent;
        }

        public Rectangle GetFrameRect()
        {
            // Origin-anchored rectangle built from the unrotated Measurement; reading Measurement
            // here may trigger the lazy size computation.
            var rect = new Rectangle
            {
                LeftBottom = new Point3D(),
                RightTop = new Point3D(Measurement.Width, Measurement.Height, 0)
            };
            return rect;
        }


        /// <summary>
        ///     工具窗体显示
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string paddedName;
            paddedName = DisplayName;
            // Padding counts bytes in Encoding.Default rather than characters, so a multi-byte
            // character takes more than one of the 20 columns; names of 20 bytes or more get no
            // padding.
            int byteLen = Encoding.Default.GetBytes(paddedName).Length;
            for (int i = 20 - byteLen; i > 0; i--)
            {
                paddedName += " ";
            }
            var directionIcon = string.Empty;
            if (DirectionMode == DirectionMode.Landscape)
            {
                // Resource strings appended as a direction marker; other direction modes add
                // nothing.
                directionIcon = Resources.hengxiang;
            }
            else if (DirectionMode == DirectionMode.Portrait)
            {
                directionIcon = Resources.zongxiang;
            }
            // Example: a 6-byte display name gets 14 spaces and is followed by text such as
            // (1189x841)mm and the marker.
            return string.Format("{0} ({1}x{2})mm {3}", paddedName, Measurement.Width, Measurement.Height, directionIcon);
        }

        /// <summary>
        ///     获取标准框ID
        /// </summary>
        /// <param name="frameSize">图框</param>
        /// <param name="frameExtent">图框加长标准</param>
        /// <param name="directionMode"></param>
        /// <returns></returns>
        private static decimal ComputeStandardFrameID(FrameSize frameSize, FrameExtent frameExtent,
            DirectionMode directionMode)
        {
            //依次增加数量级作为ID
            return (int) directionMode*1000000 + (int) frameSize*1000 + (int) frameExtent;
        }

        /// <summary>
        ///     计算标准框名
        /// </summary>
        /// <param name="frameSize"></param>
        /// <param name="frameExtent"></param>
        /// <returns></returns>
        internal static string ComputeStandardDisplayFrameName(FrameSize frameSize, FrameExtent frameExtent)
        {
            //默认实际大小
            float extension = (int) frameExtent/8.0f;
            // The float ratio only tests for a zero extent; the other branches compare enum
            // members and use integer values directly.
            string displayName = string.Empty;
            if (extension == 0)
            {
                displayName = Enum.GetName(typeof (FrameSize), (int) frameSize);
            }

            else if (frameExtent == FrameExtent.Eight)
            {
                // The members Eight, Sixteen and TwentyFour are shown as whole additions +1, +2
                // and +3.
                displayName = string.Format("{0}+1", Enum.GetName(typeof (FrameSize), (int) frameSize));
            }
            else if (frameExtent == FrameExtent.Sixteen)
            {
                displayName = string.Format("{0}+2", Enum.GetName(typeof (FrameSize), (int) frameSize));
            }
            else if (frameExtent == FrameExtent.TwentyFour)
            {
                displayName = string.Format("{0}+3", Enum.GetName(typeof (FrameSize), (int) frameSize));
            }
            else

            {
                // Any other extent becomes a reduced fraction of eighths: an integer value of 12
                // gives Gys(12, 8) = 4 and the suffix +3/2, and a value of 4 gives +1/2. A zero
                // extent never reaches Gys because it takes the first branch.
                int gys = Gys((int) frameExtent, 8);
                displayName = string.Format("{0}+{1}/{2}", Enum.GetName(typeof (FrameSize), (int) frameSize),
                    (int) frameExtent/gys, 8/gys);
            }
            return displayName;
        }

        /// <summary>
        ///     计算标准框右侧名
        /// </summary>
        /// <param name="frameSize"></param>
        /// <param name="frameExtent"></param>
        /// <returns></returns>
        private static string ComputeStandard2DisplayFrameName(FrameSize frameSize, FrameExtent frameExtent)
        {
            //默认实际大小
            float extension = (int) frameExtent/8.0f;
            string displayName = string.Empty;
            if (extension == 0)
            {
                displayName = Enum.GetName(typeof (FrameSize), (int) frameSize);
            }
            else

            {
                // Divides by 8.0 as a double and prints it with the current culture, so a value of
                // 4 gives +0.5 and a value of 12 gives +1.5.
                displayName = string.Format("{0}+{1}", Enum.GetName(typeof (FrameSize), (int) frameSize),
                    (int) frameExtent/8.0);
            }
            return displayName;
        }

        /// <summary>
        ///     计算媒体框名
        /// </summary>
        /// <param name="frameSize"></param>
        /// <param name="frameExtent"></param>
        /// <returns></returns>
        public static string ComputeStandardMediaFrameName(FrameSize frameSize, FrameExtent frameExtent)
        {
            //默认实际大小
            float extension = (int) frameExtent/8.0f;
            string displayName = string.Empty;
            if (extension == 0)
            {
                displayName = Enum.GetName(typeof (FrameSize), (int) frameSize);
            }
            else

            {
                // FrameQuerier builds its table keys and performs every lookup through this
                // method, so key and lookup text come from the same formatting. Example: an extent
                // value of 2 gives +0.25.
                displayName = string.Format("{0}+{1}", Enum.GetName(typeof (FrameSize), (int) frameSize), extension);
            }
            return displayName;
        }

        /// <summary>
        ///     最大公约数
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        private static int Gys(int m, int n)
        {
            // Euclid's algorithm by remainder: for (12, 8) the pair moves to (8, 4), and 8 % 4 = 0
            // returns 4.
            int o = m;
            int p = n;
            while (true)
            {
                if (o%p == 0)
                {
                    return p;
                }
                else
                {
                    int temp = o%p;
                    o = p;
                    p = temp;
                }
            }
        }

        /// <summary>
        ///     相对图框相对坐标转换到施工坐标系
        /// </summary>
        /// <param name="relRect"></param>
        /// <param name="frameRect"></param>
        /// <returns></returns>
        private static Rectangle RelativeToLocal(Rectangle relRect, Rectangle frameRect)
        {
            // Uses absolute side lengths, so the frame rectangle's corner order does not matter
            // here.
            double a = Math.Abs(frameRect.LeftBottom.X - frameRect.RightTop.X);
            double b = Math.Abs(frameRect.LeftBottom.Y - frameRect.RightTop.Y);

            // X is always scaled by the longer side and Y by the shorter one, whatever the frame's
            // orientation. For a 297×420 frame rect, relative X 0.5 maps to 210 and relative Y 0.5
            // maps to 148.5.
            double longSide = Math.Max(a, b);
            double shortSide = Math.Min(a, b);
            var newRec = new Rectangle
            {
                LeftBottom = new Point3D
                {
                    X = relRect.LeftBottom.X*longSide,
                    Y = relRect.LeftBottom.Y*shortSide,
                    Z = 0
                },
                RightTop = new Point3D
                {
                    X = relRect.RightTop.X*longSide,
                    Y = relRect.RightTop.Y*shortSide,
                    Z = 0
                }
            };
            return newRec;
        }

        /// <summary>
        ///     相对图框相对坐标转换到WCS坐标系
        /// </summary>
        /// <param name="relRect"></param>
        /// <param name="frameRect"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        private static Rectangle RelativeToWCS(Rectangle relRect, Rectangle frameRect, Rotation rotation)
        {
            //以顺时针旋转为负角度
            Point3D relLb = CounterClockRotation(relRect.LeftBottom, rotation);
            // Rotates both corners counter-clockwise in the unit square, the inverse of the
            // ClockwiseRotation used when storing.
            Point3D relRt = CounterClockRotation(relRect.RightTop, rotation);
            // After rotation the original left-bottom may no longer be the minimum corner, so
            // min/max rebuilds a valid left-bottom and right-top before mapping.
            var realrelLb = new Point3D(Math.Min(relLb.X, relRt.X), Math.Min(relLb.Y, relRt.Y), 0);
            var realrelRt = new Point3D(Math.Max(relLb.X, relRt.X), Math.Max(relLb.Y, relRt.Y), 0);
            var newRec = new Rectangle
            {
                LeftBottom = realrelLb.RelativeToWCS(frameRect),
                RightTop = realrelRt.RelativeToWCS(frameRect)
            };
            return newRec;
        }

        /// <summary>
        ///     图框上相对坐标经过旋转后坐标值不变但左下右上点位置可能发生对调
        /// </summary>
        /// <param name="relRect"></param>
        /// <param name="rotation"></param>
        private static Rectangle RotateRelativeRectangle(Rectangle relRect, Rotation rotation)
        {
            //以顺时针旋转为负角度
            Point3D relLb = ClockwiseRotation(relRect.LeftBottom, rotation);
            Point3D relRt = ClockwiseRotation(relRect.RightTop, rotation);
            // Example: (0.1,0.2)-(0.3,0.4) with Rotation90 rotates to (0.2,0.9) and (0.4,0.7);
            // min/max stores (0.2,0.7)-(0.4,0.9).
            var realrelLb = new Point3D(Math.Min(relLb.X, relRt.X), Math.Min(relLb.Y, relRt.Y), 0);
            var realrelRt = new Point3D(Math.Max(relLb.X, relRt.X), Math.Max(relLb.Y, relRt.Y), 0);
            var newRec = new Rectangle
            {
                LeftBottom = realrelLb,
                RightTop = realrelRt
            };
            return newRec;
        }

        /// <summary>
        ///     相对坐标逆时针旋转
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        private static Point3D CounterClockRotation(Point3D pt, Rotation rotation)
        {
            double x = pt.X;
            double y = pt.Y;
            // Rotates inside the unit square, so inputs within 0..1 stay within 0..1; a rotation
            // value not listed leaves the point unchanged. Rotation90 maps (0.2,0.9) back to
            // (0.1,0.2).
            switch (rotation)
            {
                case Rotation.Rotation0:
                    x = pt.X;
                    y = pt.Y;
                    break;
                case Rotation.Rotation270:
                    x = pt.Y;
                    y = 1 - pt.X;
                    break;
                case Rotation.Rotation180:
                    x = 1 - pt.X;
                    y = 1 - pt.Y;
                    break;
                case Rotation.Rotation90:
                    x = 1 - pt.Y;
                    y = pt.X;
                    break;
            }
            return new Point3D(x, y, pt.Z);
        }

        /// <summary>
        ///     相对坐标顺时针旋转
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        private static Point3D ClockwiseRotation(Point3D pt, Rotation rotation)
        {
            double x = pt.X;
            double y = pt.Y;
            // Each case inverts the same case in CounterClockRotation; Rotation90 maps (0.1,0.2)
            // to (0.2,0.9), and Rotation270 maps it to (0.8,0.1).
            switch (rotation)
            {
                case Rotation.Rotation0:
                    x = pt.X;
                    y = pt.Y;
                    break;
                case Rotation.Rotation90:
                    x = pt.Y;
                    y = 1 - pt.X;
                    break;
                case Rotation.Rotation180:
                    x = 1 - pt.X;
                    y = 1 - pt.Y;
                    break;
                case Rotation.Rotation270:
                    x = 1 - pt.Y;
                    y = pt.X;
                    break;
            }
            return new Point3D(x, y, pt.Z);
        }

        /// <summary>
        ///     图框查询器
        /// </summary>
        public class FrameQuerier
        {
            /// <summary>
            /// Per-size list of extents, filled once in the static constructor; GetSize and
            /// TryGetFixedSize do not consult it.
            /// </summary>
            public static readonly Dictionary<FrameSize, List<FrameExtent>> InitialExtents =
                new Dictionary<FrameSize, List<FrameExtent>>();

            //固定尺寸的图框，不受加长宽度计算方式的影响
            private static Dictionary<string, Size> _standardSize = new Dictionary<string, Size>();

            /// <summary>
            /// The static constructor fills both tables before any member of FrameQuerier runs,
            /// including the calls from Frame's constructor and Measurement getter.
            /// </summary>
            static FrameQuerier()
            {
                InitExtentDict();
            }

            /// <summary>
            ///     初始化图框列表
            /// </summary>
            private static void InitExtentDict()
            {
                // Adds keys for the enum integers 0 through 4 with empty lists; the indexer
                // assignments below replace those lists and would also add any key the loop
                // missed.
                for (int i = 0; i <= 4; i++)
                {
                    InitialExtents.Add((FrameSize) i, new List<FrameExtent>());
                }
                InitialExtents[FrameSize.A0] = new List<FrameExtent>
                {
                    FrameExtent.Zero,
                    FrameExtent.One,
                    FrameExtent.Two,
                    FrameExtent.Three,
                    FrameExtent.Four,
                    FrameExtent.Five,
                    FrameExtent.Six,
                    FrameExtent.Seven,
                    FrameExtent.Eight
                };

                InitialExtents[FrameSize.A1] = new List<FrameExtent>
                {
                    FrameExtent.Zero,
                    FrameExtent.Two,
                    FrameExtent.Four,
                    FrameExtent.Six,
                    FrameExtent.Eight,
                    FrameExtent.Ten,
                    FrameExtent.Twelve,
                    FrameExtent.Fourteen,
                    FrameExtent.Sixteen,
                    FrameExtent.Eighteen,
                    FrameExtent.Twenty
                };

                InitialExtents[FrameSize.A2] = new List<FrameExtent>
                {
                    FrameExtent.Zero,
                    FrameExtent.Two,
                    FrameExtent.Four,
                    FrameExtent.Six,
                    FrameExtent.Eight,
                    FrameExtent.Ten,
                    FrameExtent.Twelve
                };

                InitialExtents[FrameSize.A3] = new List<FrameExtent>
                {
                    FrameExtent.Zero,
                    FrameExtent.Two,
                    FrameExtent.Four,
                    FrameExtent.Six,
                    FrameExtent.Eight,
                    FrameExtent.Twelve,
                    FrameExtent.Sixteen,
                    FrameExtent.Twenty,
                    FrameExtent.TwentyFour,
                    FrameExtent.TwentyEight
                };

                InitialExtents[FrameSize.A4] = new List<FrameExtent>
                {
                    FrameExtent.Zero
                };


                //A0
                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Zero)] =
                    new Size(1189, 841);

                // Keys are media names, so each entry covers one size and extent pair. The Zero
                // entry of each size also serves as the base width and height for every
                // calculation mode in GetSize.
                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.One)] =
                    new Size(1338, 841);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Two)] =
                    new Size(1486, 841);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Three)] =
                    new Size(1635, 841);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Four)] =
                    new Size(1783, 841);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Five)] =
                    new Size(1932, 841);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Six)] =
                    new Size(2080, 841);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Seven)] =
                    new Size(2230, 841);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A0, FrameExtent.Eight)] =
                    new Size(2378, 841);

                //A1
                _standardSize[ComputeStandardMediaFrameName(FrameSize.A1, FrameExtent.Zero)] =
                    new Size(841, 594);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A1, FrameExtent.Two)] =
                    new Size(1051, 594);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A1, FrameExtent.Four)] =
                    new Size(1261, 594);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A1, FrameExtent.Six)] =
                    new Size(1471, 594);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A1, FrameExtent.Eight)] =
                    new Size(1682, 594);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A1, FrameExtent.Ten)] =
                    new Size(1892, 594);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A1, FrameExtent.Twelve)] =
                    new Size(2102, 594);

                //A2
                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Zero)] =
                    new Size(594, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Two)] =
                    new Size(743, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Four)] =
                    new Size(891, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Six)] =
                    new Size(1041, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Eight)] =
                    new Size(1189, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Ten)] =
                    new Size(1338, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Twelve)] =
                    new Size(1486, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Fourteen)] =
                    new Size(1635, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Sixteen)] =
                    new Size(1783, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Eighteen)] =
                    new Size(1932, 420);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A2, FrameExtent.Twenty)] =
                    new Size(2080, 420);

                //A3
                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Zero)] =
                    new Size(420, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Two)] =
                    new Size(525, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Four)] =
                    new Size(630, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Six)] =
                    new Size(735, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Eight)] =
                    new Size(841, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Twelve)] =
                    new Size(1051, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Sixteen)] =
                    new Size(1261, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.Twenty)] =
                    new Size(1471, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.TwentyFour)] =
                    new Size(1682, 297);

                _standardSize[ComputeStandardMediaFrameName(FrameSize.A3, FrameExtent.TwentyEight)] =
                    new Size(1892, 297);

                //A4
                _standardSize[ComputeStandardMediaFrameName(FrameSize.A4, FrameExtent.Zero)] =
                    new Size(297, 210);
            }

            /// <summary>
            ///     获取固定的图框大小，如A2 4/8
            /// </summary>
            /// <param name="size"></param>
            /// <param name="extent"></param>
            /// <param name="measurement"></param>
            /// <returns></returns>
            internal static bool TryGetFixedSize(FrameSize size, FrameExtent extent, out System.Drawing.Size measurement)
            {
                Size standardsize;
                // Exact table lookup with no calculation-mode fallback; a pair missing from the
                // table returns false and an empty size.
                if (_standardSize.TryGetValue(ComputeStandardMediaFrameName(size, extent), out standardsize))
                {
                    measurement = new System.Drawing.Size(standardsize.Width, standardsize.Height);
                    return true;
                }
                measurement = System.Drawing.Size.Empty;
                return false;
            }

            /// <summary>
            ///     获取图框大小
            /// </summary>
            /// <param name="size"></param>
            /// <param name="extent"></param>
            /// <param name="width"></param>
            /// <param name="height"></param>
            public static void GetSize(FrameSize size, FrameExtent extent, out int width, out int height)
            {
                //先获取基础大小
                Size standardsize = _standardSize[ComputeStandardMediaFrameName(size, FrameExtent.Zero)];

                // The base entry is read with the Dictionary indexer, so a size with no Zero entry
                // throws KeyNotFoundException before the mode is examined. Each mode below keeps
                // the base height and lengthens only the width, by extent/8 of the base width.
                switch (YCTSettings.Instance.StandardFrameSizeCalcMode)
                {
                    case FrameSizeCalcMode.Rounding:
                        // Example with base width 841 and extent value 2: 841 × 1.25 = 1051.25.
                        // Rounding adds 0.5 and truncates to 1051, RoundDown gives 1051 and
                        // RoundUp gives 1052.
                        width = (int) (standardsize.Width*(1 + (int) extent/8.0f) + 0.5f);
                        height = standardsize.Height;
                        break;
                    case FrameSizeCalcMode.RoundDown:
                        width = Convert.ToInt32(Math.Floor(standardsize.Width*(1 + (int) extent/8.0f)));
                        height = standardsize.Height;
                        break;
                    case FrameSizeCalcMode.Standard:
                        // Standard prefers the fixed table entry for the exact pair, including its
                        // height, and falls back to rounding up when no entry exists.
                        string frameName = ComputeStandardMediaFrameName(size, extent);
                        Size tmpsize;
                        if (_standardSize.TryGetValue(frameName, out tmpsize))
                        {
                            width = tmpsize.Width;
                            height = tmpsize.Height;
                        }
                        else
                        {
                            // Same ceiling formula as RoundUp, reached only for pairs absent from
                            // the table.
                            width = Convert.ToInt32(Math.Ceiling(standardsize.Width*(1 + (int) extent/8.0f)));
                            height = standardsize.Height;
                        }
                        break;
                    case FrameSizeCalcMode.RoundUp:
                    default:
                        // RoundUp also handles any mode value not listed above.
                        width = Convert.ToInt32(Math.Ceiling(standardsize.Width*(1 + (int) extent/8.0f)));
                        height = standardsize.Height;
                        break;
                }
            }

            /// <summary>
            ///     size class for converting extents to actual size
            /// </summary>
            private class Size
            {
                public int Width { get; set; }

                public int Height { get; set; }

                /// <summary>
                /// Inside FrameQuerier the name Size means this class, so the public signatures
                /// spell out System.Drawing.Size.
                /// </summary>
                public Size(int width, int height)
                {
                    Width = width;
                    Height = height;
                }
            }
        }
    }
}
