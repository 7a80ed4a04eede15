using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    ///     窗格内累加管理器
    /// </summary>
    internal class WindowJigger : RectJigger
    {
        private readonly bool _frameAligned;
        private readonly Matrix3d _localToWorld = Matrix3d.Identity;
        private readonly Matrix3d _worldToLocal = Matrix3d.Identity;

        /// <summary>
        ///     实例化窗格内累加管理器
        /// </summary>
        /// <param name="leftBottom"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public WindowJigger(Point3d leftBottom, double width, double height)
            : base(leftBottom, width, height)
        {
        }

        /// <summary>
        ///     Creates a dynamic rectangle whose JIG coordinates are built directly
        ///     in the source frame's local space.  This avoids transforming the
        ///     final window edges back, which is numerically fragile at very small
        ///     scales and deep area nesting.
        /// </summary>
        public WindowJigger(Point3d localStart, Matrix3d localToWorld)
            : base(localStart, 0, 0)
        {
            // The inverse is kept so each Update can take the mouse back into local space.
            _localToWorld = localToWorld;
            _worldToLocal = localToWorld.Inverse();
            _frameAligned = true;
            // _mousePos is always in world coordinates, while _initPos stays local.
            _mousePos = localStart.TransformBy(localToWorld);

            try
            {
                // The base constructor built the rectangle in local coordinates, so it is moved to
                // world here.
                Rect.TransformBy(localToWorld);
            }
            catch
            {
                // If the transform throws, the jig is never returned, so the rectangle would
                // otherwise leak.
                Rect.Dispose();
                throw;
            }
        }

        /// <summary>
        ///     When frame-aligned, _initPos is local, so the start corner is taken back to world.
        /// </summary>
        protected override Point3d StartPoint
        {
            get { return _initPos.TransformBy(_localToWorld); }
        }

        /// <summary>
        ///     Normalized rectangle in the source frame's local coordinate system.
        /// </summary>
        public Welnolia.Tormetro.Core.Geometry.Rectangle LocalBounds
        {
            get
            {
                // Min and Max normalise the corners for a drag in any direction. Z is always 0 in
                // local space.
                Point3d local = _mousePos.TransformBy(_worldToLocal);
                return new Welnolia.Tormetro.Core.Geometry.Rectangle
                {
                    LeftBottom = new Welnolia.Tormetro.Core.Geometry.Point3D(
                        System.Math.Min(_initPos.X, local.X),
                        System.Math.Min(_initPos.Y, local.Y),
                        0.0),
                    RightTop = new Welnolia.Tormetro.Core.Geometry.Point3D(
                        System.Math.Max(_initPos.X, local.X),
                        System.Math.Max(_initPos.Y, local.Y),
                        0.0)
                };
            }
        }

        /// <summary>
        ///     更新jig
        /// </summary>
        protected override bool Update()
        {
            Point3d current = _frameAligned
                ? _mousePos.TransformBy(_worldToLocal)
                : _mousePos;
            // Width or height is negative when dragging left or down from the start point.
            _width = current.X - _initPos.X;
            _height = current.Y - _initPos.Y;

            if (_frameAligned)
            {
                // The polyline goes back to local space, is regenerated there, and then returns to
                // world, so the corner maths never runs in world space.
                Rect.TransformBy(_worldToLocal);
            }

            DwgHelper.GenerateRectangle(_initPos, _width, _height, Rect as Polyline);

            if (_frameAligned)
            {
                Rect.TransformBy(_localToWorld);
            }
            return true;
        }
    }
}
