using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Core.Interface
{
    /// <summary>
    /// Finish, Cancel and Error tell a confirmed drag apart from an escaped or failed one, so
    /// callers should read the out rectangle only on Finish.
    /// </summary>
    internal enum JiggerStatus
    {
        Finish,
        Cancel,
        Error
    }

    /// <summary>
    /// Interactive picking inside the CAD editor; each method reports success through its return
    /// value and hands back its result through out or ref.
    /// </summary>
    internal interface IJigger
    {
        /// <summary>
        /// 指定尺寸和旋转角度，拖动图框，交互截图方式
        /// </summary>
        /// <param name="startPt"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="rotation"></param>
        /// <param name="scale"></param>
        /// <param name="frame"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        JiggerStatus DragRectangle(
            Point3D startPt,
            double width,
            double height,
            Rotation rotation,
            double scale,
            Frame frame,
            out Rectangle rect);

        /// <summary>
        /// 选择窗口（矩形）的截图方式
        /// </summary>
        /// <param name="name">prompt message</param>
        /// <param name="rect">selected rect area</param>
        /// <returns>true, successed, OR false:Failed or Escaped.</returns>
        bool SelectWindow(string name, out Rectangle rect);

        /// <summary>
        /// This overload also takes the frame geometry, so the window can be read in the frame's
        /// local coordinates.
        /// </summary>
        bool SelectWindow(string name,Geometry.FrameGeometry geometry, out Rectangle rect);

        /// <summary>
        /// The ref argument carries the current name in and the picked name out, and is left
        /// unchanged when the pick is cancelled.
        /// </summary>
        bool SelectAtt(string name,ref string attName);

        bool SelectTextLayer(string name, ref string layerName);

        bool SelectFrameLayer(string name, ref string layerName);
    }
}
