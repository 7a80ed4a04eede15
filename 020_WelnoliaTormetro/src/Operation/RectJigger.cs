/*
 * Drags a rectangle polyline of fixed width and height so that its base corner follows the cursor.
 * The constructor builds the polyline with DwgHelper.GenerateRectangle at the given corner.
 * Sampler reads a point with a rubber band drawn from StartPoint. Update rebuilds the same
 * polyline at the sampled point using the stored size. Subclasses override StartPoint and Update.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// JigRect 源自绘制矩形命令
    /// </summary>
    internal class RectJigger : Autodesk.AutoCAD.EditorInput.EntityJig
    {
        /// <summary>
        /// Last sampled point in world coordinates. It starts at the origin until the first sample.
        /// </summary>
        protected Autodesk.AutoCAD.Geometry.Point3d _mousePos;
        protected Autodesk.AutoCAD.Geometry.Point3d _initPos;

        protected double _width;
        protected double _height;

        public Autodesk.AutoCAD.DatabaseServices.Entity Rect => this.Entity;

        // The start corner in world coordinates.
        protected virtual Autodesk.AutoCAD.Geometry.Point3d StartPoint => this._initPos;

        public RectJigger(Autodesk.AutoCAD.Geometry.Point3d leftBottom, double width, double height) : base((Autodesk.AutoCAD.DatabaseServices.Entity)DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            this._initPos = leftBottom;
            this._width = width;
            this._height = height;
        }

        protected override bool Update()
        {
            DwgHelper.GenerateRectangle(this._mousePos, this._width, this._height, this.Entity as Polyline);
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var options = new JigPromptPointOptions("\n");
            // The start corner serves as the rubber-band base point, so the preview line starts at the
            // rectangle's starting corner.
            options.BasePoint = this.StartPoint;
            options.UseBasePoint = true;
            // Pressing Enter or a blank input ends the input, ortho mode constrains the point, and
            // the Z value of the base point is used.
            options.UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.GovernedByOrthoMode | UserInputControls.UseBasePointElevation
                | UserInputControls.GovernedByUCSDetect | UserInputControls.AnyBlankTerminatesInput | UserInputControls.InitialBlankTerminatesInput;
            PromptPointResult result = prompts.AcquirePoint(options);
            // Only Cancel ends the jig here. Every other status falls through to the comparison
            // with the last point.
            if (result.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }
            // Returning NoChange when the cursor has not moved avoids rebuilding the polyline.
            if (result.Value.Equals(_mousePos))
            {
                return SamplerStatus.NoChange;
            }
            this._mousePos = result.Value;
            return SamplerStatus.OK;
        }
    }
}
