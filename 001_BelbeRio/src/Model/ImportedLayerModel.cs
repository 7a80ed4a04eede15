/*
 * Represents a layer already imported into the drawing, found by its database Handle, whose name
 * and visibility raise change notifications. Setting Visible writes the flag to the drawing's GIS
 * map layer, or to each map layer of a GIS layer group, under a write lock and inside a
 * transaction, and then updates the cached value. SetVisibleOnly and the constructor change only
 * the cached value.
 */
using BelbeRio.Utility;
using BelbeRio.ViewModel;
using ZwGeoManaged;
using EvnoTec.ZaldeLix.ApplicationServices.Core;
using EvnoTec.ZaldeLix.DatabaseServices;


namespace BelbeRio.Model
{
    public class ImportedLayerModel : NotificationObject
    {
        public Handle HandleId { get; set; }
        public int DrawOrder { get; set; }
        private string name;
        private bool visible;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Outside model space the user is warned and the change is dropped, without
                // updating the cached flag or raising PropertyChanged. The checks below for a
                // missing document, database or object behave the same way.
                if (!ZwGeoManaged.ZwGeoCmdsUtilManaged.IsInModelSpace())
                {
                    ViewModel.WindowManager.WarningMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_MODELSPACE_LOCALNAME);
                    return;
                }
                if (null == Application.DocumentManager
                    || null == Application.DocumentManager.MdiActiveDocument)
                {
                    return;
                }
                Database database = Application.DocumentManager.MdiActiveDocument.Database;
                if (null == database)
                {
                    return;
                }
                // Resolves the stored handle to an object in the active document's database; an
                // invalid or null id ends the setter.
                ObjectId objId = database.GetObjectId(false, this.HandleId, 0);
                if (!objId.IsValid || objId.IsNull)
                {
                    return;
                }
                using (Application.DocumentManager.MdiActiveDocument.LockDocument(EvnoTec.ZaldeLix.ApplicationServices.DocumentLockMode.Write, "MapLayerVisible", "MapLayerVisible", false))
                {
                    using (Transaction tr = database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The object is opened for read and upgraded only when it is a single
                            // map layer, then downgraded again. Group children are opened directly
                            // for write.
                            using (EvnoTec.ZaldeLix.DatabaseServices.DBObject dbObject = tr.GetObject(objId, OpenMode.ForRead))
                            {
                                if (dbObject as EvnoTec.ZaldeLix.DatabaseServices.GISMapLayer is EvnoTec.ZaldeLix.DatabaseServices.GISMapLayer mapLayer)
                                {
                                    mapLayer.UpgradeOpen();
                                    mapLayer.Visible = value;
                                    mapLayer.DowngradeOpen();
                                }
                                else if (dbObject as EvnoTec.ZaldeLix.DatabaseServices.GISLayerGroup is EvnoTec.ZaldeLix.DatabaseServices.GISLayerGroup mapLayerGroup)
                                {
                                    foreach (ObjectId childObjId in mapLayerGroup.GISLayers)
                                    {
                                        using (EvnoTec.ZaldeLix.DatabaseServices.GISMapLayer childMapLayer = tr.GetObject(childObjId, OpenMode.ForWrite) as EvnoTec.ZaldeLix.DatabaseServices.GISMapLayer)
                                        {
                                            if (null != childMapLayer)
                                            {
                                                childMapLayer.Visible = value;
                                            }
                                        }
                                    }
                                }
                            }
                            // Any exception aborts the transaction. Because the catch does not
                            // return, the cached flag below is still updated and PropertyChanged
                            // is still raised.
                            tr.Commit();
                        }
                        catch (System.Exception)
                        {
                            tr.Abort();
                        }
                    }
                }
                this.visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }

        //不修改地图服务
        public void SetVisibleOnly(bool visible)
        {
            // Skips the model space check, the lock and the transaction, and always raises
            // PropertyChanged, even for an unchanged value.
            this.visible = visible;
            this.RaisePropertyChanged("Visible");
        }

        /// <summary>
        /// Assigns the backing fields directly, so construction neither touches the drawing nor
        /// raises notifications. When no handle is passed, HandleId is the default Handle value.
        /// </summary>
        public ImportedLayerModel(string name, bool visible, Handle handle = new Handle())
        {
            this.name = name;
            this.visible = visible;
            this.HandleId = handle;
        }
    }
}
