/*
 * Static editor helpers that take a list of object ids. One puts them into the implied selection
 * so they show as selected; the other fits the current view around the combined extents of those
 * that are entities, measured in the current user coordinate system.
 */
using System;
using System.Collections.Generic;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;

namespace BelbeRio.Utility
{
    public class ViewTableHelper
    {
        /// <summary>
        /// 外部选择需要高亮显示的图元
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="objectIdList"></param>
        public static void ObjectsHighlight(Editor editor, List<ObjectId> objectIdList)
        {
            // The transaction is opened on the working database rather than the editor's document,
            // and no object is read through it.
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                editor.SetImpliedSelection(objectIdList.ToArray());
                trans.Commit();
            }
        }
        /// <summary>
        /// 将视窗中心点移动到某些图元的中心点
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="objectIdList"></param>
        public static void ZoomToObjects(Editor editor, List<ObjectId> objectIdList)
        {
            using (Transaction trans = editor.Document.Database.TransactionManager.StartTransaction())
            {
                // Starts from the first entity's extents and grows with each further one; if no id
                // gives an entity, the view is left as it is.
                Extents3d extents3D = new Extents3d();
                bool hasExtents = false;
                foreach(var id in objectIdList)
                {
                    Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                    if( null != entity)
                    {
                        Extents3d extend = entity.GeometricExtents;
                        // GeometricExtents are in world coordinates; applying the inverse of the
                        // current UCS matrix expresses each box in the UCS before boxes are
                        // merged.
                        extend.TransformBy(editor.CurrentUserCoordinateSystem.Inverse());
                        if (hasExtents) extents3D.AddExtents(extend); else extents3D = extend;
                        hasExtents = true;
                    }
                }
                if (!hasExtents)
                {
                    // Returning here disposes the transaction without a commit; only reads were
                    // done, so nothing is lost.
                    return;
                }
                Point3d minPoint = extents3D.MinPoint;
                Point3d maxPoint = extents3D.MaxPoint;

                using (ViewTableRecord acView = editor.GetCurrentView())
                {
                    // Height and width span the box exactly, with no margin. For example min (0,0)
                    // and max (10,4) give width 10, height 4 and center (5,2), so the objects
                    // touch the view edges.
                    acView.Height = Math.Abs(maxPoint.Y - minPoint.Y);
                    acView.Width = Math.Abs(maxPoint.X - minPoint.X);
                    acView.CenterPoint = new Point2d((minPoint.X + maxPoint.X) / 2, (minPoint.Y + maxPoint.Y) / 2);
                    // The changed record has to be passed back to SetCurrentView to take effect;
                    // the using block then disposes the local copy.
                    editor.SetCurrentView(acView);
                }
                trans.Commit();
            }
        }

    }
}
