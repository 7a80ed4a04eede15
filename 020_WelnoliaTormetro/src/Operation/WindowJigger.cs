/*
 * Drags a window from a fixed start corner to the cursor, either in world coordinates or in a
 * frame's own coordinate system. In the aligned form, _initPos stays local, the polyline is
 * rebuilt in local coordinates and moved back to world on each update, and LocalBounds reports the
 * window in local coordinates.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Welnolia.Tormetro.Operation {
    internal class WindowJigger : RectJigger {
        private readonly bool _frameAligned;
        /// <summary>
        /// Both matrices default to identity, so the world-coordinate form uses the points
        /// unchanged.
        /// </summary>
        private readonly Matrix3d _localToWorld = Matrix3d.Identity;
        private readonly Matrix3d _worldToLocal = Matrix3d.Identity;

        public WindowJigger(Point3d leftBottom, double width, double height) : base(leftBottom, width, height) {
        }

        // When frame-aligned, _initPos is local, so the start corner is taken back to world.
        protected override Point3d StartPoint => _initPos.TransformBy(_localToWorld);

        /// <summary>
        /// 在图框自身坐标系中拖拽矩形；坐标系不会参与图框平移、旋转和缩放。
        /// </summary>
        public WindowJigger(Point3d localStart, Matrix3d localToWorld) : base(localStart, 0, 0) {
            _localToWorld = localToWorld;
            _worldToLocal = localToWorld.Inverse();
            _frameAligned = true;
            // Starting the cursor at the start corner makes LocalBounds a zero-size rectangle
            // before the first sample.
            _mousePos = localStart.TransformBy(localToWorld);

            try {
                Entity.TransformBy(localToWorld);
            } catch {
                // The jig is never returned when the transform fails, so the polyline is disposed
                // here.
                Entity.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Min and max put the corners in order: start (10,10) with cursor (4,20) gives LeftBottom
        /// (4,10) and RightTop (10,20). Z is set to 0.
        /// </summary>
        public Core.Geometry.Rectangle LocalBounds {
            get {
                var currentPoint = _mousePos.TransformBy(_worldToLocal);
                return new Core.Geometry.Rectangle {
                    LeftBottom = new Core.Geometry.Point3D(
                        Math.Min(_initPos.X, currentPoint.X), Math.Min(_initPos.Y, currentPoint.Y), 0),
                    RightTop = new Core.Geometry.Point3D(
                        Math.Max(_initPos.X, currentPoint.X), Math.Max(_initPos.Y, currentPoint.Y), 0)
                };
            }
        }

        protected override bool Update() {
            var jigPoint = _frameAligned ? _mousePos.TransformBy(_worldToLocal) : _mousePos;
            // Width and height become negative when dragging left or down, and they are passed to
            // GenerateRectangle with their signs.
            _width = jigPoint.X - _initPos.X;
            _height = jigPoint.Y - _initPos.Y;
            // Moves the polyline back to local coordinates, rebuilds it, and then returns it to
            // world, so it stays in the frame's plane and rotation.
            if (_frameAligned) Entity.TransformBy(_worldToLocal);
            DwgHelper.GenerateRectangle(_initPos, _width, _height, Entity as Polyline);
            if (_frameAligned) Entity.TransformBy(_localToWorld);
            return true;
        }
    }
}
