/*
 * Drags a fixed-size rectangle polyline as an EntityJig, with its first corner following the
 * cursor. The constructor builds the polyline through DwgHelper.GenerateRectangle in the frame
 * color, Sampler reads a point from the user, and Update rebuilds the same polyline at that point
 * with the stored width and height. Subclasses can change the rubber-band base through StartPoint
 * and the shape through Update.
 */
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;

namespace Welnolia.Tormetro.Operation
{
    class RectJigger : EntityJig
    {
        /// <summary>
        /// Last sampled cursor point in world coordinates; it stays at the origin until the first
        /// sample.
        /// </summary>
        protected Point3d _mousePos;
        protected Point3d _initPos;

        // width & height
        protected double _width;
        protected double _height;

        public Entity Rect
        {
            get { return Entity; }
        }

        // The start corner in world coordinates.
        protected virtual Point3d StartPoint
        {
            get { return _initPos; }
        }

        public RectJigger(Point3d leftBottom, double width, double height)
            : base((Entity)DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            _initPos = leftBottom;
            _width = width;
            _height = height;
        }

        protected override bool Update()
        {
            // Passing the existing polyline rebuilds it with _mousePos as the first corner
            // argument instead of creating a new entity.
            DwgHelper.GenerateRectangle(_mousePos, _width, _height, Entity as Polyline);
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            // Get the current width based on a dragged corner
            JigPromptPointOptions opts = new JigPromptPointOptions("\n");

            // Rubber-band line and ortho are measured from the start corner.
            opts.BasePoint = StartPoint;
            opts.UseBasePoint = true;

            opts.UserInputControls =
                (UserInputControls.GovernedByOrthoMode
                | UserInputControls.NullResponseAccepted
                | UserInputControls.Accept3dCoordinates
                | UserInputControls.AnyBlankTerminatesInput
                | UserInputControls.InitialBlankTerminatesInput
                | UserInputControls.GovernedByUCSDetect
                | UserInputControls.UseBasePointElevation);

            PromptPointResult ppr = prompts.AcquirePoint(opts);

            // Cancel ends the drag.
            if (ppr.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }

            // An unchanged point returns NoChange, so Update and the redraw are skipped.
            if (ppr.Value.Equals(_mousePos))
            {
                return SamplerStatus.NoChange;
            }

            _mousePos = ppr.Value;

            return SamplerStatus.OK;
        }

    }
}
