/*
 * Jigs that drag a rectangle polyline while the user picks a point. RectJigger redraws a
 * fixed-size rectangle at each cursor point, whereas WindowJigger keeps its start corner fixed and
 * stretches the rectangle to the cursor. Given a local-to-world matrix, WindowJigger builds the
 * rectangle in local coordinates and moves it into world space, and LocalBounds returns the
 * dragged area as a normalized local Rectangle. Sampler records each new point, and Update
 * rebuilds the polyline through DwgHelper.GenerateRectangle.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Operation
{
    class RectJigger : EntityJig
    {
        /// <summary>
        /// Last cursor point, in world coordinates as returned by the jig prompt.
        /// </summary>
        protected Point3d _mousePos;
        protected Point3d _initPos;
        protected double _width;
        protected double _height;
        public Entity Rect { get { return Entity; } }
        public RectJigger(Point3d leftBottom, double width, double height)
            : base(DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            _initPos = leftBottom;
            _width = width;
            _height = height;
        }
        /// <summary>
        /// Rebuilds the polyline at the cursor with the width and height given at construction.
        /// </summary>
        protected override bool Update()
        {
            DwgHelper.GenerateRectangle(_mousePos, _width, _height, Entity as Polyline);
            return true;
        }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var options = new JigPromptPointOptions("\n");
            // The rubber-band line is drawn from the polyline's first vertex.
            options.BasePoint = (Entity as Polyline).GetPoint3dAt(0);
            options.UseBasePoint = true;
            options.UserInputControls = UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.AnyBlankTerminatesInput | UserInputControls.InitialBlankTerminatesInput | UserInputControls.GovernedByUCSDetect;
            var result = prompts.AcquirePoint(options);
            // A repeated point returns NoChange, so Update and the redraw are skipped.
            if (result.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;
            else if (result.Value.Equals(_mousePos))
                return SamplerStatus.NoChange;
            else
            {
                _mousePos = result.Value;
                return SamplerStatus.OK;
            }
        }
    }
    class WindowJigger:RectJigger
    {
        /// <summary>
        /// 标记图框是否旋转
        /// </summary>
        readonly bool _frameAligned;
        /// <summary>
        /// Both matrices stay identity unless the local-frame constructor is used.
        /// </summary>
        readonly Matrix3d _localToWorld = Matrix3d.Identity;
        readonly Matrix3d _worldToLocal = Matrix3d.Identity;
        public WindowJigger(Point3d leftBottom, double width, double height) : base(leftBottom, width, height)
        {
        }
        /// <summary>
        /// Starts with a zero-size rectangle at the local start point and moves it into world
        /// space. _mousePos is stored in world coordinates because the prompt returns world points.
        /// </summary>
        public WindowJigger(Point3d localStart, Matrix3d localToWorld) : base(localStart, 0, 0)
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
                // The base constructor has already created the entity, so it is released before
                // the exception is rethrown.
                Entity.Dispose();
                throw;
            }
        }
        public Rectangle LocalBounds
        {
            get
            {
                // Min and max keep the bounds valid in any drag direction: start (10,20) with
                // cursor (4,30) gives LeftBottom (4,20) and RightTop (10,30).
                var current = _mousePos.TransformBy(_worldToLocal);
                return new Rectangle
                {
                    LeftBottom = new Welnolia.Tormetro.Core.Geometry.Point3D(
                        System.Math.Min(_initPos.X, current.X),
                        System.Math.Min(_initPos.Y, current.Y),
                        0),
                    RightTop = new Welnolia.Tormetro.Core.Geometry.Point3D(
                        System.Math.Max(_initPos.X, current.X),
                        System.Math.Max(_initPos.Y, current.Y),
                        0)
                };
            }
        }
        protected override bool Update()
        {
            // Width and height are signed: start (0,0) with local cursor (5,-3) gives 5 and -3.
            var current = _frameAligned ? _mousePos.TransformBy(_worldToLocal) : _mousePos;
            _width = current.X - _initPos.X;
            _height = current.Y - _initPos.Y;
            // The polyline is moved back into local coordinates, rebuilt there, then returned to
            // world space.
            if (_frameAligned)
                Entity.TransformBy(_worldToLocal);

            DwgHelper.GenerateRectangle(_initPos, _width, _height, Entity as Polyline);
            if (_frameAligned)
                Entity.TransformBy(_localToWorld);
            return true;
        }

    }
}
