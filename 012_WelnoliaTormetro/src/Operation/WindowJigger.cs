/*
 * Lets the user drag a window rectangle from a fixed start corner to the cursor, either in world
 * coordinates or in a frame's local system given by a matrix. In the local case, Update moves the
 * polyline into local space, rebuilds it from the start corner to the cursor, and moves it back to
 * world. LocalBounds reports the normalized rectangle in local coordinates.
 */
using Welnolia.Tormetro.Core.Geometry;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;

namespace Welnolia.Tormetro.Operation
{
    internal class WindowJigger : RectJigger
    {
        private readonly bool _frameAligned;
        /// <summary>
        /// Identity for the size-based constructor, so LocalBounds then works in world coordinates.
        /// </summary>
        private readonly Matrix3d _localToWorld = Matrix3d.Identity;
        private readonly Matrix3d _worldToLocal = Matrix3d.Identity;

        public WindowJigger(Point3d leftBottom, double width, double height) : base(leftBottom, width, height)
        {
        }

        /// <summary>
        /// 在图框左下角定义的局部坐标系内选择对角点。预览矩形随图框一起旋转，
        /// 预览和最终窗口都是同一矩形，不需要额外修正轴向。
        /// </summary>
        public WindowJigger(Point3d localStart, Matrix3d localToWorld) : base(localStart, 0, 0)
        {
            _localToWorld = localToWorld;
            _worldToLocal = localToWorld.Inverse();
            _frameAligned = true;
            // The cursor starts on the start corner, giving a zero-size rectangle until the first
            // sample.
            _mousePos = localStart.TransformBy(localToWorld);
            try
            {
                Entity.TransformBy(localToWorld);
            }
            catch
            {
                // If the transform fails, the polyline created by the base constructor is disposed
                // before rethrowing.
                Entity.Dispose();
                throw;
            }
        }

        public Rectangle LocalBounds
        {
            get
            {
                // Min and Max order the corners whatever the drag direction: start (10,10) and
                // cursor (4,20) give LeftBottom (4,10) and RightTop (10,20), with Z set to 0.
                Point3d target = _mousePos.TransformBy(_worldToLocal);
                return new Rectangle
                {
                    LeftBottom = new Point3D(System.Math.Min(_initPos.X, target.X), System.Math.Min(_initPos.Y, target.Y), 0.0),
                    RightTop = new Point3D(System.Math.Max(_initPos.X, target.X), System.Math.Max(_initPos.Y, target.Y), 0.0)
                };
            }
        }

        protected override bool Update()
        {
            Point3d target = _frameAligned ? _mousePos.TransformBy(_worldToLocal) : _mousePos;
            // Width and height are negative when dragging left or down.
            _width = target.X - _initPos.X;
            _height = target.Y - _initPos.Y;
            if (_frameAligned)
            {
                Entity.TransformBy(_worldToLocal);
            }
            DwgHelper.GenerateRectangle(_initPos, _width, _height, Entity as Polyline);
            if (_frameAligned)
            {
                Entity.TransformBy(_localToWorld);
            }
            return true;
        }
    }
}
