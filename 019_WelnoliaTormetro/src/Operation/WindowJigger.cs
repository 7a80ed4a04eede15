/*
 * Drags a rubber-band rectangle from a fixed start corner to the cursor. The first constructor
 * works in world coordinates; the second works in a local frame given by localToWorld, keeping
 * _initPos local while the polyline and _mousePos stay in world coordinates. In that mode Update
 * moves the polyline into the local frame, rebuilds it from start corner to cursor, and moves it
 * back. LocalBounds reports the dragged window as a normalized rectangle in local coordinates.
 */
using System;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using WinRectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Operation
{
    class WindowJigger : RectJigger
    {
        private readonly bool _frameAligned;
        /// <summary>
        /// Both matrices stay identity in world mode, so StartPoint and LocalBounds need no
        /// separate branch.
        /// </summary>
        private readonly Matrix3d _localToWorld = Matrix3d.Identity;
        private readonly Matrix3d _worldToLocal = Matrix3d.Identity;

        public WindowJigger(Point3d leftBottom, double width, double height)
            : base(leftBottom, width, height)
        {
        }

        // When frame-aligned, _initPos is local, so the start corner is taken back to world.
        protected override Point3d StartPoint
        {
            get { return _initPos.TransformBy(_localToWorld); }
        }

        public WindowJigger(Point3d localStart, Matrix3d localToWorld)
            : base(localStart, 0, 0)
        {
            _localToWorld = localToWorld;
            _worldToLocal = localToWorld.Inverse();
            _frameAligned = true;
            // Starting the cursor at the start corner makes LocalBounds zero-sized before the
            // first move, and a first sample at the same point returns NoChange.
            _mousePos = localStart.TransformBy(localToWorld);
            try
            {
                // Places the polyline built in local coordinates into world space; if that throws,
                // the polyline is disposed before rethrowing.
                Entity.TransformBy(localToWorld);
            }
            catch
            {
                Entity.Dispose();
                throw;
            }
        }

        public WinRectangle LocalBounds
        {
            get
            {
                // Min and max order the corners whatever way the user drags, and Z is dropped to
                // 0; for example, start (10,5) and local cursor (2,8) give LeftBottom (2,5) and
                // RightTop (10,8).
                Point3d corner = _mousePos.TransformBy(_worldToLocal);
                return new WinRectangle()
                {
                    LeftBottom = new Point3D(Math.Min(_initPos.X, corner.X), Math.Min(_initPos.Y, corner.Y), 0),
                    RightTop = new Point3D(Math.Max(_initPos.X, corner.X), Math.Max(_initPos.Y, corner.Y), 0),
                };
            }
        }

        protected override bool Update()
        {
            Point3d corner = _frameAligned ? _mousePos.TransformBy(_worldToLocal) : _mousePos;

            // Width and height are signed, so dragging left or below the start gives negative
            // values; start (10,5) and cursor (2,8) give width -8 and height 3.
            _width = corner.X - _initPos.X;
            _height = corner.Y - _initPos.Y;

            if (_frameAligned)
            {
                // The polyline is taken into the local frame, rebuilt from the local _initPos
                // there, and taken back to world; this relies on _worldToLocal being the inverse
                // of _localToWorld.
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
