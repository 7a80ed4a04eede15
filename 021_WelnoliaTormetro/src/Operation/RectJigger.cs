/*
 * Drags a rectangular polyline built by the drawing helper during point input. RectJigger moves a
 * fixed-size rectangle with its corner at the cursor. WindowJigger keeps the start corner fixed
 * and stretches the rectangle to the cursor, either in world coordinates or in a frame's local
 * system given by a matrix. Sampler reads a point and reports NoChange when it is unchanged;
 * Update then rebuilds the polyline from _mousePos. LocalBounds returns the dragged window in
 * local coordinates, with corners ordered.
 */
using System;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.Geometry;
using Welnolia.Tormetro.Core.Geometry;
using Point3d = Gssoft.Gscad.Geometry.Point3d;

namespace Welnolia.Tormetro.Operation
{
    internal class RectJigger : EntityJig
    {
        /// <summary>
        /// The last sampled cursor point, in world coordinates.
        /// </summary>
        protected Gssoft.Gscad.Geometry.Point3d _mousePos;
        protected Gssoft.Gscad.Geometry.Point3d _initPos;

        /// <summary>
        /// Fixed in RectJigger. WindowJigger recomputes both on every update, and they can be
        /// negative.
        /// </summary>
        protected double _width;
        protected double _height;
        public Entity Rect => Entity;

        // The start corner in world coordinates.
        protected virtual Gssoft.Gscad.Geometry.Point3d StartPoint => _initPos;

        public RectJigger(Gssoft.Gscad.Geometry.Point3d leftBottom, double width, double height)
             : base(DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            _initPos = leftBottom;
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Rebuilds the same polyline with its corner at the cursor; the entity is cast to
        /// Polyline.
        /// </summary>
        protected override bool Update()
        {
            DwgHelper.GenerateRectangle(_mousePos, _width, _height, Entity as Polyline);
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions options = new JigPromptPointOptions("\n");
            // The rubber-band line and ortho are measured from the start corner.
            options.BasePoint = StartPoint;
            options.UseBasePoint = true;
            // A blank or null response ends input, 3D points are accepted, and the elevation comes
            // from the base point.
            options.UserInputControls = UserInputControls.GovernedByOrthoMode |
                UserInputControls.NullResponseAccepted |
                UserInputControls.Accept3dCoordinates |
                UserInputControls.AnyBlankTerminatesInput |
                UserInputControls.InitialBlankTerminatesInput |
                UserInputControls.GovernedByUCSDetect |
                UserInputControls.UseBasePointElevation;
            PromptPointResult resOpt = prompts.AcquirePoint(options);
            // Only Cancel is reported as a cancel; every other status continues on to the value
            // comparison.
            if (resOpt.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }
            // An unchanged point skips Update and the redraw.
            if (resOpt.Value.Equals(_mousePos))
            {
                return SamplerStatus.NoChange;
            }
            _mousePos = resOpt.Value;
            return SamplerStatus.OK;
        }
    }

    internal class WindowJigger : RectJigger
    {
        private readonly bool _frameAligned;
        /// <summary>
        /// The identity defaults let the world-coordinate constructor use the same code paths.
        /// </summary>
        private readonly Matrix3d _localToWorld = Matrix3d.Identity;
        private readonly Matrix3d _worldToLocal = Matrix3d.Identity;

        /// <summary>
        /// Here the start corner is in world coordinates; the width and height are replaced on the
        /// first Update.
        /// </summary>
        public WindowJigger(Gssoft.Gscad.Geometry.Point3d leftBottom, double width, double height)
            : base(leftBottom, width, height)
        {
        }

        // When frame-aligned, _initPos is local, so the start corner is taken back to world.
        protected override Gssoft.Gscad.Geometry.Point3d StartPoint => _initPos.TransformBy(_localToWorld);

        /// <summary>
        /// Starts with a zero-size rectangle at the local start point and moves it into world
        /// coordinates. _mousePos begins at that point, so LocalBounds is valid before any sample
        /// arrives.
        /// </summary>
        public WindowJigger(Gssoft.Gscad.Geometry.Point3d localStart, Matrix3d localToWorld)
            : base(localStart, 0, 0)
        {
            _localToWorld = localToWorld;
            _worldToLocal = localToWorld.Inverse();
            _frameAligned = true;
            _mousePos = localStart.TransformBy(localToWorld);
            try
            {
                Entity.TransformBy(localToWorld);
            }
            catch
            {
                // The entity created by the base constructor is disposed if the transform fails,
                // then the exception is rethrown.
                Entity.Dispose();
                throw;
            }
        }

        public Welnolia.Tormetro.Core.Geometry.Rectangle LocalBounds
        {
            get
            {
                // The cursor is taken back to local coordinates, and Min/Max order the corners for
                // any drag direction. A start of (10, 20) and a local cursor of (4, 30) give
                // LeftBottom (4, 20) and RightTop (10, 30).
                var point = _mousePos.TransformBy(_worldToLocal);
                return new Welnolia.Tormetro.Core.Geometry.Rectangle
                {
                    LeftBottom = new Point3D(
                        Math.Min(_initPos.X, point.X),
                        Math.Min(_initPos.Y, point.Y), 0),
                    RightTop = new Point3D(
                        Math.Max(_initPos.X, point.X),
                        Math.Max(_initPos.Y, point.Y), 0),
                };
            }
        }

        protected override bool Update()
        {
            var current = _frameAligned
                ? _mousePos.TransformBy(_worldToLocal)
                : _mousePos;
            // For that same drag, the width is -6 and the height is 10, so the rectangle is built
            // leftward from the start corner.
            _width = current.X - _initPos.X;
            _height = current.Y - _initPos.Y;
            // The polyline is moved into local coordinates before it is rebuilt and back to world
            // afterwards, which keeps its edges on the frame's axes.
            if (_frameAligned)
                Entity.TransformBy(_worldToLocal);
            DwgHelper.GenerateRectangle(_initPos, _width, _height, Entity as Polyline);
            if (_frameAligned)
                Entity.TransformBy(_localToWorld);
            return true;
        }
    }

}
