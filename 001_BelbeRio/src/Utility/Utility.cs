using System;
using BelbeRio.Model;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;
using ZwGeoManaged;

namespace BelbeRio.Utility
{
    public static class Utility
    {
        /// <summary>
        /// Sets the current view of the active drawing to a map box. The box goes to longitude and
        /// latitude, then through the drawing's geolocation into drawing units; a drawing without
        /// geolocation, or a box that cannot be transformed, leaves the view as it is.
        /// </summary>
        public static void ZoomTo(ZwMapBoundingBoxManaged box)
        {
            if (box == null || !box.IsValid())
            {
                return;
            }
            Document doc = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ZwMapBoundingBoxManaged lonLat = new ZwMapBoundingBoxManaged("4326", new ZwMapRectangleManaged());
            if (!ZwMapServiceUtilityManaged.TransformBoundingBox(box, ref lonLat))
            {
                return;
            }
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ObjectId locationId = GeoLocationData.GetGeoLocationObjId(db);
                if (locationId.IsNull)
                {
                    return;
                }
                GeoLocationData location = (GeoLocationData)trans.GetObject(locationId, OpenMode.ForRead);
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                ZwMapRectangleManaged r = lonLat.Rect;
                foreach (Point3d corner in new[] { new Point3d(r.MinX, r.MinY, 0), new Point3d(r.MaxX, r.MinY, 0), new Point3d(r.MinX, r.MaxY, 0), new Point3d(r.MaxX, r.MaxY, 0) })
                {
                    Point3d p = location.TransformFromLonLatAlt(corner);
                    minX = Math.Min(minX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxX = Math.Max(maxX, p.X);
                    maxY = Math.Max(maxY, p.Y);
                }
                Editor editor = doc.Editor;
                using (ViewTableRecord view = editor.GetCurrentView())
                {
                    view.Height = maxY - minY;
                    view.Width = maxX - minX;
                    view.CenterPoint = new Point2d((minX + maxX) / 2, (minY + maxY) / 2);
                    editor.SetCurrentView(view);
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// The favourites node for a stored tree: a node of the given type holding the stored
        /// folders (as Folder nodes) and layers.
        /// </summary>
        public static FavoriteTreeNode TreeNodeUnManaged(FavoriteTreeNodeManaged nodeMgd, FavoriteTreeNodeType nodeType, bool isExpanded, bool isBuiltin, bool hasFloder)
        {
            FavoriteTreeNode node = new FavoriteTreeNode(nodeMgd.Name, nodeType, isExpanded, isBuiltin, hasFloder);
            node.AddChildByMgd(nodeMgd, false, isExpanded);
            return node;
        }
    }
}
