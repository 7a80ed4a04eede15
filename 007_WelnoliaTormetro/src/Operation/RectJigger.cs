/*
 * Lets the user drag a fixed-size rectangle polyline with the pointer. The constructor builds the
 * rectangle at the given corner. On each pointer move, Sampler stores the picked point, and Update
 * redraws the same polyline with that point as its lower-left corner. StartPoint is virtual, so
 * derived jigs can change the point the rubber band is drawn from.
 */
using System;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    ///     矩形框累加管理器
    /// </summary>
    internal class RectJigger : EntityJig
    {
        #region 私有变量

        /// <summary>
        ///     鼠标左下角位置
        /// </summary>
        protected Point3d _mousePos;

        /// <summary>
        ///     初始坐标
        /// </summary>
        protected Point3d _initPos;

        /// <summary>
        ///     宽度
        /// </summary>
        protected double _width;

        /// <summary>
        ///     高度
        /// </summary>
        protected double _height;

        #endregion

        #region 公开变量

        /// <summary>
        ///     Rect实例
        /// </summary>
        public Entity Rect
        {
            // The polyline passed to the base constructor and reshaped in place by Update.
            get { return Entity; }
        }

        /// <summary>
        ///     起点的世界坐标
        /// </summary>
        protected virtual Point3d StartPoint
        {
            // By default this is the corner given to the constructor, in world coordinates.
            get { return _initPos; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        ///     实例化矩形框累加管理器
        /// </summary>
        /// <param name="leftBottom">左下角坐标</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        public RectJigger(Point3d leftBottom, double width, double height)
            : base(DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            // _mousePos keeps its default value until the first sample. Until then, Sampler
            // compares picked points against that default.
            _initPos = leftBottom;
            _width = width;
            _height = height;
        }

        #endregion

        #region 方法

        /// <summary>
        ///     更新jig
        /// </summary>
        protected override bool Update()
        {
            // Reuses the jig's own polyline instead of creating a new one, keeping the width and
            // height fixed.
            DwgHelper.GenerateRectangle(_mousePos, _width, _height, Entity as Polyline);
            return true;
        }

        /// <summary>
        ///     Sampler
        /// </summary>
        /// <param name="prompts"></param>
        /// <returns></returns>
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions("\n");
            // The rubber band and ortho are measured from the start corner.
            jigOpts.BasePoint = StartPoint;
            jigOpts.UseBasePoint = true;
            // Ortho and UCS detection govern the picked point. A blank or empty response ends
            // input instead of being rejected.
            jigOpts.UserInputControls = (UserInputControls.GovernedByOrthoMode
                                         | UserInputControls.NullResponseAccepted
                                         | UserInputControls.Accept3dCoordinates
                                         | UserInputControls.AnyBlankTerminatesInput
                                         | UserInputControls.InitialBlankTerminatesInput
                                         | UserInputControls.GovernedByUCSDetect
                                         | UserInputControls.UseBasePointElevation);
            PromptPointResult result = prompts.AcquirePoint(jigOpts);
            // Only Cancel aborts the jig. Other statuses fall through and are compared like a
            // picked point.
            if (result.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }
            // Returning NoChange when the point repeats avoids a redundant Update and redraw.
            if (result.Value.Equals(_mousePos))
            {
                return SamplerStatus.NoChange;
            }
            _mousePos = result.Value;
            return SamplerStatus.OK;
        }

        #endregion
    }
}
