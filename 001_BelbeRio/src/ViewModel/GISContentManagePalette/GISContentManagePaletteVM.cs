/*
 * Backs a palette that lists the GIS map layers and layer groups found under the drawing's
 * map-layer root, and lets the user remove, reorder, zoom to or capture them. One shared object
 * exists through Instance, built by the private constructor, which wires each command and fills
 * the list once through RefreshUI. RefreshUI rebuilds ImportedLayerList from the active document's
 * database while keeping the currently selected model object in place, then recomputes the up/down
 * button states. Removal and reordering write to the database under a document write lock. moveUp,
 * moveDown and onDrop all go through MoveDbObjectID, which reorders the database only, so the list
 * order changes only when RefreshUI runs again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelbeRio.Model;
using BelbeRio.Utility;
using EvnoTec.ZaldeLix.DatabaseServices;
using ZwGeoManaged;

using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.ApplicationServices.Core;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Core.Application;

namespace BelbeRio.ViewModel.GISContentManagePalette
{
    public class GISContentManagePaletteVM : ViewModelBase
    {
        /// <summary>
        /// Root object id of the map layers; RefreshUI and MoveDbObjectID each look it up again
        /// from the database instead of reusing an earlier value.
        /// </summary>
        private ObjectId GISMapRootId=new ObjectId();
        /// <summary>
        /// Display order follows the order of ids under the root in the database. RefreshUI edits
        /// this collection in place, so bound views and the selected item survive.
        /// </summary>
        public ObservableCollection<ImportedLayerModel> ImportedLayerList { get; set; } = new ObservableCollection<ImportedLayerModel>();
        /// <summary>
        /// Backing field for SelectedLayerInfo; RefreshUI uses its HandleId to decide which
        /// existing list entry to keep.
        /// </summary>
        private ImportedLayerModel _selectedLayerInfo = null;

        public bool _isMoveUpEnabled = true;

        public bool _isMoveDownEnabled = true;

        /// <summary>
        /// RefreshUI runs last, so the list and button states are filled as soon as Instance is
        /// created.
        /// </summary>
        private GISContentManagePaletteVM()
        {
            RemoveCommand = new RelayCommand<ImportedLayerModel>(remove);
            AreaCpatureCommand = new RelayCommand<ImportedLayerModel>(capture);
            ZoomToCommand = new RelayCommand<ImportedLayerModel>(zoomTo);
            DropCommand = new RelayCommand<DragDropArgs>(onDrop);
            MoveUpCommand = new RelayCommand<ImportedLayerModel>(moveUp);
            MoveDownCommand = new RelayCommand<ImportedLayerModel>(moveDown);
            RefreshUI();
        }

        public bool IsMoveUpEnabled
        {
            get { return _isMoveUpEnabled; }

            set
            {
                Set(ref _isMoveUpEnabled, value);
            }
        }

        public bool IsMoveDownEnabled
        {
            get { return _isMoveDownEnabled; }

            set
            {
                Set(ref _isMoveDownEnabled, value);
            }
        }



        /// <summary>
        /// Synchronises ImportedLayerList with the database in three passes: strip every entry
        /// except the selected one, walk the root's children inserting or updating rows at a
        /// running position, then drop what is left past that position. Keeping the selected object
        /// instead of replacing it preserves the selection. Example: after the first pass the list
        /// is [S] and the database order is A, S, B. A is inserted at 0, giving [A, S]; S is
        /// updated in place at index 1; B is inserted at 2, giving [A, S, B].
        /// </summary>
        public void RefreshUI()
        {
            ImportedLayerModel findSelectLayer = null;
            // Number of rows built so far, which is also the index where the next new row goes.
            int ImportedLayerListSize = 0;


            // Decrementing i after RemoveAt stops the loop from skipping the item that shifts into
            // slot i. With no selection, the null-conditional comparison is always unequal, so
            // every entry is removed.
            for(int i=0;i< ImportedLayerList.Count;++i)
            {
                if(ImportedLayerList[i].HandleId!=_selectedLayerInfo?.HandleId)
                {
                    ImportedLayerList.RemoveAt(i);
                    i--;
                }
                else
                {
                    findSelectLayer= ImportedLayerList[i];
                }
            }

            // Without an open document there is nothing to list, so even the kept selected entry
            // is removed.
            if (Application.DocumentManager.MdiActiveDocument == null)
            {
                ImportedLayerList.Clear();
                return;
            }
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            GISMapRootId = GISLayerManager.getRootGISLayerId(db, GISLayerType.MapLayer);
            // A drawing without a map-layer root also yields an empty list.
            if (GISMapRootId.IsNull)
            {
                ImportedLayerList.Clear();
                return;
            }

            ObjectIdCollection layerIds = new ObjectIdCollection(); 
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // 获取 根节点数据并判定是否为图层组
                    using (DBObject data = transaction.GetObject(GISMapRootId, OpenMode.ForRead))
                    {
                        // The root may be a dictionary whose entry values are the layer ids, or a
                        // layer group holding them in Items. Any other type leaves layerIds empty,
                        // so no rows are built.
                        switch (data)
                        {
                            case DBDictionary dict:
                                foreach (DBDictionaryEntry entry in dict)
                                {
                                    layerIds.Add(entry.Value);
                                }
                                break;
                                case GISLayerGroup layerGroup:
                                foreach (ObjectId layerId in layerGroup.Items)
                                {
                                    layerIds.Add(layerId);
                                }

                                break;
                        }

                        //遍历所有地图图层
                        foreach (ObjectId layerId in layerIds)
                        {
                            using (DBObject dbObject = transaction.GetObject(layerId, OpenMode.ForRead))
                            {
                              
                                string name = "";
                                Handle handle = new Handle(0);
                                bool visible = true;

                                // A group counts as visible when at least one of its child map
                                // layers is visible; the search stops at the first visible child.
                                // Objects of any other type keep an empty name and are skipped
                                // below.
                                switch (dbObject)
                                {
                                    case GISMapLayer mapLayer:
                                        name = mapLayer.Name;
                                        handle = mapLayer.Handle;
                                        visible = mapLayer.Visible;
                                        break;
                                    case GISLayerGroup layerGroup:
                                        {
                                            name = layerGroup.Name;
                                            handle = layerGroup.Handle;
                                            visible = false;
                                            foreach (ObjectId childLayerId in layerGroup.GISLayers)
                                            {
                                                // Children that are not map layers come back null
                                                // from the as cast and are ignored.
                                                using(GISMapLayer childitem = transaction.GetObject(childLayerId, OpenMode.ForRead) as GISMapLayer)
                                                {
                                                    if(null != childitem && childitem.Visible)
                                                    {
                                                        visible = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                   
                                }
                                // 检查名称是否为空
                                if (string.IsNullOrEmpty(name))
                                {
                                    continue;
                                }

                                // The kept selected object is updated in place. Every new row
                                // before it was inserted ahead of it, so it already sits at index
                                // ImportedLayerListSize here.
                                if (dbObject.Handle == _selectedLayerInfo?.HandleId && findSelectLayer != null)
                                {
                                    findSelectLayer.Name = name;
                                    findSelectLayer.SetVisibleOnly(visible);
                                }
                                else
                                {
                                    // New rows go at the running position, which places them in
                                    // front of the kept selected entry until that entry is
                                    // reached.
                                    ImportedLayerModel layerInfo = new ImportedLayerModel(name, visible, handle);
                                    ImportedLayerList.Insert(ImportedLayerListSize, layerInfo);
                                }
                                // Counts both inserted and updated rows; rows skipped for an empty
                                // name take no slot.
                                ImportedLayerListSize ++;
                            }
                        }
                    }
                    transaction.Commit();
                }
                catch (System.Exception)
                {
                    // An exception during the walk aborts the read transaction and is swallowed.
                    // Rows built before it stay, and the cleanup below still runs.
                    transaction.Abort();
                }
            }
            //除去多余的图层
            for (int j = ImportedLayerListSize; j < ImportedLayerList.Count;++j)
            {
                ImportedLayerList.RemoveAt(ImportedLayerListSize);
            }
            // Button states are recomputed because the selected row's index may have changed.
            UpdateUpDownEnabled();
        }

        public RelayCommand<ImportedLayerModel> RemoveCommand { get; }

        public RelayCommand<ImportedLayerModel> AreaCpatureCommand { get; }

        public RelayCommand<ImportedLayerModel> ZoomToCommand { get; }

        public RelayCommand<DragDropArgs> DropCommand { get; }

        public RelayCommand<ImportedLayerModel> MoveUpCommand { get; }

        public RelayCommand<ImportedLayerModel> MoveDownCommand { get; }

        /// <summary>
        /// 从数据库中移除导入的图层信息
        /// </summary>
        /// <param name="importedLayerInfo"></param>
        private void remove(ImportedLayerModel importedLayerInfo)
        {
            if (importedLayerInfo==null)
            {
                return;
            }
            if (!ZwGeoCmdsUtilManaged.IsInModelSpace())
            {
                WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_MODELSPACE_LOCALNAME);
                return;
            }
            //从数据库中移除导入的图层信息
            ImportedLayerList.Remove(importedLayerInfo);
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId mapLayerObjId = GISLayerManager.getGISLayer(db, GISLayerType.MapLayer, importedLayerInfo.Name);
            using (DocumentLock llock = Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode.Write, "MapLayerReMove", "MapLayerReMove", false))
            {
                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {
                    using (DBObject mapLayer = transaction.GetObject(mapLayerObjId, OpenMode.ForWrite))
                    {
                        if (null != mapLayer)
                        {
                            mapLayer.Erase();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Reorders only the database, moving index i to i - 1; for example, the row at index 2
        /// goes to index 1. The first row (index 0) and rows not in the list (index -1) are
        /// ignored.
        /// </summary>
        private void moveUp(ImportedLayerModel importedLayerInfo)
        {
            int i = ImportedLayerList.IndexOf(importedLayerInfo);
            if (i > 0)
            {
                MoveDbObjectID(importedLayerInfo, i, i-1);
            }
        }

        /// <summary>
        /// Moving down passes i + 2 as the target, so a row at index 1 gives the root group move(1,
        /// 3), while moveUp passes i - 1. The last row and rows not found in the list are ignored.
        /// </summary>
        private void moveDown(ImportedLayerModel importedLayerInfo)
        {
            int i = ImportedLayerList.IndexOf(importedLayerInfo);
            if (i < ImportedLayerList.Count - 1&& i>-1)
            {
                MoveDbObjectID(importedLayerInfo, i, i+2);
            }
        }

        /// <summary>
        /// Queues the GEOMAPIMAGE command followed by the layer name, each ending in a newline. The
        /// command is sent only in model space, in a top-down view and for a visible row; a null
        /// row shows the model-space message.
        /// </summary>
        private void capture(ImportedLayerModel imported)
        {

            if (imported == null || !ZwGeoCmdsUtilManaged.IsInModelSpace())
            {
                WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_MODELSPACE_LOCALNAME);
                return;
            }

            if (!ZwGeoCmdsUtilManaged.IsTopDownView())
            {
                WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_TOPVIEW_LOCALNAME);
                return;
            }
            if (!imported.Visible)
            {
                WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_INVISIBLE_LOCALNAME);
                return;
            }
            string cmd = "GEOMAPIMAGE\n";
            cmd += imported.Name;
            cmd += "\n";
            Application.DocumentManager.CurrentDocument.SendStringToExecute(cmd, true, false, true);
        }

        /// <summary>
        /// Resolves the row's HandleId to an object id. A map layer is zoomed to its extents in its
        /// own coordinate system; a group is zoomed to its first child that is a map layer.
        /// Exceptions, including an unresolvable handle, abort the transaction and are swallowed.
        /// </summary>
        private void zoomTo(ImportedLayerModel importedLayerInfo)
        {
            if (!ZwGeoCmdsUtilManaged.IsInModelSpace())
            {
                WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_MODELSPACE_LOCALNAME);
                return;
            }
            if (Application.DocumentManager == null || null == Application.DocumentManager.MdiActiveDocument)
            {
                return;
            }
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            if (null == db)
            {
                return;
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    using (DBObject acEnt = tr.GetObject(db.GetObjectId(false, importedLayerInfo.HandleId, 0), OpenMode.ForRead))
                    {
                        switch (acEnt)
                        {
                            case GISMapLayer layer:
                                {
                                    ZwMapRectangleManaged rect = new ZwMapRectangleManaged(layer.MapExtents);
                                    Utility.Utility.ZoomTo(new ZwMapBoundingBoxManaged(layer.LayerCRS, rect));
                                }
                                break;
                            case GISLayerGroup group:
                                {
                                    foreach (ObjectId id in group.GISLayers)
                                    {
                                        using (GISMapLayer childLayer = (tr.GetObject(id, OpenMode.ForRead) as GISMapLayer))
                                        {
                                            if (null != childLayer)
                                            {
                                                ZwMapRectangleManaged rect = new ZwMapRectangleManaged(childLayer.MapExtents);
                                                Utility.Utility.ZoomTo(new ZwMapBoundingBoxManaged(childLayer.LayerCRS, rect));
                                                // Returning here leaves the using block, so the read
                                                // transaction is disposed without Commit, and only
                                                // this one child decides the view.
                                                return;
                                            }
                                        }
                                    }
                                }
                                break;
                        }

                        tr.Commit();
                    }
                }
                catch (System.Exception)
                {
                    tr.Abort();
                }
            }
            
        }

        /// <summary>
        /// Dropping an item on its own index does nothing; otherwise the drag's source and target
        /// indexes go straight to the database reorder.
        /// </summary>
        private void onDrop(DragDropArgs args)
        {
            var source = args.SourceItem;

            int sourceIndex = args.SourceIndex;
            int targetIndex = args.TargetIndex;
            if (sourceIndex != targetIndex)
            {
                MoveDbObjectID(source as ImportedLayerModel, sourceIndex, targetIndex);
                return;
            }
        }

        /// <summary>
        /// Reorders the root's children inside a write lock and a transaction, looking the root id
        /// up again inside the lock. Only a root stored as a GISLayerGroup is reordered; a
        /// dictionary root, which RefreshUI also accepts, is opened and committed unchanged.
        /// </summary>
        private void MoveDbObjectID(ImportedLayerModel importedLayerInfo, int fromIndex, int toIndex)
        {
        
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (DocumentLock llock = Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode.Write, "MapLayerMove", "MapLayerMove", false))
            {
                // 获取 根节点数据并判定是否为图层组
                GISMapRootId = GISLayerManager.getRootGISLayerId(db, GISLayerType.MapLayer);
                if (GISMapRootId.IsNull)
                {
                    return;
                }

                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {
                    using (DBObject data = transaction.GetObject(GISMapRootId, OpenMode.ForWrite))
                    {
                        if (data is GISLayerGroup layerGroup)
                        {
                            layerGroup.move(fromIndex, toIndex);
                        }
                    }
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// Setting the selection recomputes the up/down states, since they depend on the selected
        /// row's index.
        /// </summary>
        public ImportedLayerModel SelectedLayerInfo
        {
            get { return _selectedLayerInfo; }

            set
            {
                Set(ref _selectedLayerInfo, value);
                UpdateUpDownEnabled();
            }
        }



        /// <summary>
        /// Both buttons start enabled and are disabled at the ends. In a list of three, index 0
        /// disables up and index 2 disables down; a single row disables both. With no match (index
        /// -1), up stays enabled and down is disabled only when the list is empty.
        /// </summary>
        public void UpdateUpDownEnabled()
        {
            IsMoveUpEnabled = true;
            IsMoveDownEnabled = true;
            int i = ImportedLayerList.IndexOf(SelectedLayerInfo);
            if (i == 0)
            {
                IsMoveUpEnabled = false;
            }
            if (ImportedLayerList.Count - 1 == i)
            {
                IsMoveDownEnabled = false;
            }
        }

        /// <summary>
        /// Created when the type is first used; its constructor already reads the active document
        /// through RefreshUI.
        /// </summary>
        public static GISContentManagePaletteVM Instance = new GISContentManagePaletteVM();
    }
}
