/*
 * Drives an entity jig that previews a fixed-size rectangle polyline in the frame color and moves
 * its corner to each sampled cursor point. Sampler stores a new point only when it changes, and
 * Update then rebuilds the same polyline at _mousePos with the stored width and height.
 */
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;

namespace Welnolia.Tormetro.Operation
{
    internal class RectJigger : EntityJig
    {
        /// <summary>
        /// Protected so subclasses can read the last sampled point, the start corner and the size.
        /// </summary>
        protected Point3d _mousePos;
        protected Point3d _initPos;
        protected double _width;
        protected double _height;

        public Entity Rect => Entity;

        public RectJigger(Point3d leftBottom, double width, double height) :
            base(DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            _initPos = leftBottom;
            _width = width;
            _height = height;
        }

        protected override bool Update()
        {
            // Reshapes the existing polyline in place rather than creating a new entity.
            DwgHelper.GenerateRectangle(_mousePos, _width, _height, Entity as Polyline);
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions("\n");
            jigOpts.BasePoint = (Entity as Polyline).GetPoint3dAt(0);
            jigOpts.UseBasePoint = true;
            jigOpts.UserInputControls = UserInputControls.GovernedByOrthoMode
                | UserInputControls.NullResponseAccepted
                | UserInputControls.Accept3dCoordinates
                | UserInputControls.AnyBlankTerminatesInput
                | UserInputControls.InitialBlankTerminatesInput
                | UserInputControls.GovernedByUCSDetect
                | UserInputControls.UseBasePointElevation;
            PromptPointResult ppr = prompts.AcquirePoint(jigOpts);
            // Only Cancel stops the jig; other statuses fall through and use the returned point.
            if (ppr.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }

            // An unchanged point returns NoChange, so no update or redraw is triggered.
            if (ppr.Value.Equals(_mousePos))
            {
                return SamplerStatus.NoChange;
            }

            _mousePos = ppr.Value;
            return SamplerStatus.OK;
        }
    }
}
