/*
 * Keeps the state behind a palette for managing user-defined GIS map services (WMS, WMTS and XYZ)
 * and turns palette actions into calls on the ZwGeo managed store and import API. One static
 * instance loads the stored services into a flat CustomServiceList, then groups the same objects
 * by type into MapTypeList, so every add, edit, remove or clear must update both collections and
 * the persistent store. Selecting a tree node fills LayerDetail and decides whether import is
 * enabled. Import, favorite and zoom actions read the selected node's layer, style and matrix-set
 * nodes and pass them to the native layer import or to the favorites dialog and palette.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Windows;
using System.Windows.Input;
using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.ApplicationServices;
using ZwGeoManaged;
using BelbeRio.Model;
using BelbeRio.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Core.Application;

namespace BelbeRio.ViewModel.GISLinkManagePalette
{
    /// <summary>
    /// Built only through the private constructor and reached through Instance, so every binding
    /// shares one set of lists and flags.
    /// </summary>
    public class GISLinkManagePaletteVM : ViewModelBase
    {
        /// <summary>
        /// The static initializer runs the constructor, which loads services and configuration, on
        /// the first access to the class.
        /// </summary>
        public static GISLinkManagePaletteVM Instance = new GISLinkManagePaletteVM();
        /// <summary>
        /// Holds every stored custom service in load and insertion order; the groups in MapTypeList
        /// hold these same objects, not copies.
        /// </summary>
        public ObservableCollection<GISMapCustomServiceInfo> CustomServiceList { get; set; } = new ObservableCollection<GISMapCustomServiceInfo>();

        /// <summary>
        /// Holds exactly one group per type, added in the order WMS, WMTS, XYZ; edits and removals
        /// find a group by comparing its Type.
        /// </summary>
        public ObservableCollection<GISMapTypeInfo> MapTypeList { get; set; } = new ObservableCollection<GISMapTypeInfo>();
        
        /// <summary>
        /// Starts true, so the detail panel is shown until DetailMinMaxCommand toggles it.
        /// </summary>
        public bool _detailShow = true;
        /// <summary>
        /// Holds the read-only summary shown for the current selection; each setter raises change
        /// notification under the property's own name.
        /// </summary>
        public class DetailInfo : NotificationObject
        {
            string layerName;
            string servicesType;
            string styleName;
            string cRS;
            string mapExtents;
            /// <summary>
            /// A null extent leaves MapExtents null, so the panel shows no bounds for nodes without
            /// an extent.
            /// </summary>
            public DetailInfo(string layerName, string servicesType, string styleName, string cRS, Extents2d? extend) 
            {
                this.LayerName = layerName;
                this.ServicesType = servicesType;
                this.StyleName = styleName;
                this.CRS = cRS;
                if (extend != null)
                {
                    // Writes top, bottom, left and right on separate lines: top and bottom are
                    // MaxPoint.Y and MinPoint.Y, left and right are MinPoint.X and MaxPoint.X.
                    this.MapExtents = string.Format("上:{0}\n下:{1}\n左:{2}\n右:{3}", extend.Value.MaxPoint.Y, extend.Value.MinPoint.Y, extend.Value.MinPoint.X, extend.Value.MaxPoint.X);
                }
                
            }
            public string LayerName
            {
                get
                {
                    return this.layerName;
                }
                set
                {
                    this.layerName = value;
                    this.RaisePropertyChanged("LayerName");
                }
            }
            public string ServicesType
            {
                get
                {
                    return this.servicesType;
                }
                set
                {
                    this.servicesType = value;
                    this.RaisePropertyChanged("ServicesType");
                }
            }
            public string StyleName
            {
                get
                {
                    return this.styleName;
                }
                set
                {
                    this.styleName = value;
                    this.RaisePropertyChanged("StyleName");
                }
            }

            public string CRS
            {
                get
                {
                    return this.cRS;
                }
                set
                {
                    cRS = value;
                    this.RaisePropertyChanged("CRS");
                }
            }
            public string MapExtents
            {
                get
                {
                    return this.mapExtents;
                }
                set
                {
                    mapExtents = value;
                    this.RaisePropertyChanged("MapExtents");
                }
            }
        }

        /// <summary>
        /// Called once from the constructor; it rebuilds CustomServiceList from the store and
        /// appends three type groups to MapTypeList.
        /// </summary>
        public void InitialData()
        {
            // The flat list is emptied first so the services read from the store are not added
            // twice.
            CustomServiceList.Clear();
            List<MapCustomServiceInfoManaged> managedServices = new List<MapCustomServiceInfoManaged>();
            // The store fills the list passed by reference; FromManaged turns the entries into the
            // objects that the groups and the commands share.
            ZwMapServiceIOManaged.ReadCustomServices(ref managedServices);
            foreach (var customService in GISMapCustomServiceInfo.FromManaged(managedServices))
            {
                CustomServiceList.Add(customService);
            }

            // Each group takes its display name from its type and picks its services from the flat
            // list with a type filter, so a service with any other type is kept in the flat list
            // but shown in no group.
            var wmsService = new GISMapTypeInfo();
            wmsService.Type = MapLayerType.WMS;
            wmsService.Name = ZwGeoExtensions.Convert2String(wmsService.Type);
            var wmsList = CustomServiceList.Where(a => a.Type == MapLayerType.WMS);
            foreach (var item in wmsList)
            {
                wmsService.Services.Add(item);
            }
            

            var wmtsService = new GISMapTypeInfo();
            wmtsService.Type = MapLayerType.WMTS;
            wmtsService.Name = ZwGeoExtensions.Convert2String(wmtsService.Type);
            var wmtsList = CustomServiceList.Where(a => a.Type == MapLayerType.WMTS);
            foreach (var item in wmtsList)
            {
                wmtsService.Services.Add(item);
            }

            MapTypeList.Add(wmsService);
            MapTypeList.Add(wmtsService);

            // The XYZ group is added last, after WMS and WMTS.
            var xyzService = new GISMapTypeInfo();
            xyzService.Type = MapLayerType.XYZ;
            xyzService.Name = ZwGeoExtensions.Convert2String(xyzService.Type);
            var xyzList = CustomServiceList.Where(a => a.Type == MapLayerType.XYZ);
            foreach (var item in xyzList)
            {
                xyzService.Services.Add(item);
            }
            MapTypeList.Add(xyzService);

            // Reads the stored zoom option as a string; only "1" turns zooming on, and an empty,
            // null or other value turns it off.
            string zoomtomap = "";
            ZwMapServiceUtilityManaged.GetZwMapConfig("ZWMAPZOOMTOMAP", ref zoomtomap);
            // This assignment goes through the ZoomToMap setter, so loading also writes the option
            // back to the config and may push it to the favorites palette.
            ZoomToMap = (zoomtomap != null) && (zoomtomap == "1");
        }
        /// <summary>
        /// Replacing the whole object raises one change notification, so the detail panel rebinds
        /// to new values.
        /// </summary>
        public DetailInfo LayerDetail
        {
            get => layerDetail;
            set
            {
                layerDetail = value;
                RaisePropertyChanged("LayerDetail");
            }
        }

        private DetailInfo layerDetail;

        private object _selectedLayer;
        /// <summary>
        /// Accepts either a tree layer node or a custom service; for any other object, import stays
        /// disabled and LayerDetail keeps its last value.
        /// </summary>
        public object SelectedLayer
        {
            get
            {
                return _selectedLayer;
            }
            set
            {
                _selectedLayer = value;
                // Import is disabled first, so each branch below only has to decide when to enable
                // it.
                EnableImported = false;
                if (_selectedLayer is GISMapLayerModel)
                {
                    GISMapLayerModel mapLayerModel = (GISMapLayerModel)_selectedLayer;
                    if (mapLayerModel != null)
                    {
                        GISMapLayerModel layerNode = null;
                        GISMapLayerModel styleNode = null;
                        GISMapLayerModel matrixSetNode = null;
                        // Walks from the selected node to its layer, style and matrix-set nodes;
                        // any of them may come back null, which the null-conditional reads below
                        // allow for.
                        mapLayerModel.FindLayerStyleMatrixSetNode(out layerNode, out styleNode, out matrixSetNode);
                        // Without a style node, the detail shows "default" as the style.
                        string styleName = styleNode == null ? "default" : styleNode.LayerName;
                        LayerDetail = new DetailInfo(layerNode?.LayerName, mapLayerModel.MapType.ToString(), styleName, layerNode?.LayerCRS, layerNode?.MapExtent);

                        // Only a leaf node can be imported; a node with children stays a grouping
                        // entry.
                        if (mapLayerModel.ChildLayerList != null && mapLayerModel.ChildLayerList.Count > 0)
                        {
                            EnableImported = false;
                        }
                        else
                        {
                            EnableImported = true;
                        }

                    }
                }
                else if (_selectedLayer is GISMapCustomServiceInfo)
                {
                    GISMapCustomServiceInfo customService = (GISMapCustomServiceInfo)_selectedLayer;
                    if (customService != null)
                    {
                        // Only XYZ services get a style, a CRS and a fixed extent; WMS and WMTS
                        // services show empty style and CRS and no bounds until one of their
                        // layers is selected.
                        string styleName = customService.IsXYZServices ? "default" : "";
                        string crs = customService.IsXYZServices ? "EPSG:900913" : "";
                        Nullable<Extents2d> mapExtents = new Nullable<Extents2d>();
                        if (customService.IsXYZServices)
                        {
                            mapExtents = new Extents2d(-20037508.3427892, -20037508.3427892, 20037508.3427892, 20037508.3427892);
                        }
                        LayerDetail = new DetailInfo(customService.ServiceName, customService.Type.ToString(), styleName, crs, mapExtents);

                        // A custom service entry can be imported directly only when it is an XYZ
                        // service, which import handles through its XYZ branch.
                        EnableImported = customService.IsXYZServices;
                    }
                }
            }
        }

        /// <summary>
        /// Set raises change notification only when the value really changes.
        /// </summary>
        public bool DetailShow
        {
            get
            {
                return _detailShow;
            }
            set
            {
                Set(ref _detailShow, value);
            }
        }

        private bool _zoomToMap = true;
        /// <summary>
        /// Notifies only on a real change, but still saves the option to the config and pushes it
        /// to the favorites palette on every assignment.
        /// </summary>
        public bool ZoomToMap
        {
            get { return _zoomToMap; }
            set
            {
                if (_zoomToMap != value)
                {
                    _zoomToMap = value;
                    RaisePropertyChanged("ZoomToMap");
                }

                // Stored as "1" or "0", the same form InitialData reads back.
                ZwMapServiceUtilityManaged.SetZwMapConfig("ZWMAPZOOMTOMAP", _zoomToMap ? "1" : "0");

                // 同时更新图源收藏夹页面
                if (VM_GISMapFavoritePalette.Instance != null && VM_GISMapFavoritePalette.Instance.ZoomToMapRecallBack)
                {
                    // The favorites palette's flag is cleared around the assignment and then
                    // restored, so while its IsZoomToMap is being set its flag reads false; the
                    // push happens only when that flag was true to begin with.
                    VM_GISMapFavoritePalette.Instance.ZoomToMapRecallBack = false;
                    VM_GISMapFavoritePalette.Instance.IsZoomToMap = _zoomToMap;
                    VM_GISMapFavoritePalette.Instance.ZoomToMapRecallBack = true;
                }
            }
        }

        /// <summary>
        /// Plays the same guard role for this palette as the favorites palette's
        /// ZoomToMapRecallBack plays above.
        /// </summary>
        public bool ZoomToMapRecallBack = true;
        public bool enableImported;
        /// <summary>
        /// Recomputed by the SelectedLayer setter on each selection: true only for a leaf layer
        /// node or an XYZ custom service.
        /// </summary>
        public bool EnableImported
        {
            get
            {
                return enableImported;
            }
            set
            {
                enableImported = value;
                RaisePropertyChanged("EnableImported");
            }
        }
        #region CommandBinding
        /// <summary>
        /// Each command is created once in the constructor and bound to the private handler of
        /// matching name.
        /// </summary>
        public RelayCommand<object> ImportCommand { get; }
        public RelayCommand AddCustomServicesCommand { get; }
        public RelayCommand<GISMapCustomServiceInfo> RemoveCommand { get; }
        public RelayCommand<GISMapCustomServiceInfo> RefreshCommand { get; }

        public RelayCommand<GISMapCustomServiceInfo> EditCommand { get; }
        public RelayCommand ClearAllCommand { get; }

        public RelayCommand RefreshAllCommand { get; }

        public RelayCommand DetailMinMaxCommand { get; }

        public RelayCommand<GISMapTypeInfo> AddServiceCommand { get; }
        #endregion
        #region Command

        public RelayCommand<GISMapLayerModel> AddFavoriteCommand { get; }
        public RelayCommand<GISMapLayerModel> CancelFavoriteCommand { get; }
        public RelayCommand<GISMapCustomServiceInfo> AddXYZFavoriteCommand { get; }
        public RelayCommand<GISMapCustomServiceInfo> CancelXYZFavoriteCommand { get; }
        #endregion
        #region CommandImplament

        public RelayCommand<object> ImportXYZCommand { get; }

        /// <summary>
        /// Flips DetailShow, so the panel switches between shown and collapsed.
        /// </summary>
        private void detailMinMax()
        {
            this.DetailShow = !this.DetailShow;
        }
        /// <summary>
        /// Asks each service in the flat list to refresh; services present only in a group would be
        /// skipped, but the add and edit paths keep both collections in step.
        /// </summary>
        private void refreshAll()
        {
            foreach (var service in CustomServiceList)
            {
                service.Refresh();
            }
        }



        /// <summary>
        /// Clears the persistent store first and the in-memory lists only when that succeeds, so a
        /// failed clear leaves the palette showing what is still stored.
        /// </summary>
        private void clearAll()
        {
            // The groups hold the same service objects as the flat list, so both have to be
            // emptied for the tree and the flat list to agree.
            if (ZwMapServiceIOManaged.ClearCustomServices())
            {
                CustomServiceList.Clear();
                // The groups of the tree hold the same services.
                foreach (var serviceType in MapTypeList)
                {
                    serviceType.Services.Clear();
                }
            }
        }

        /// <summary>
        /// A null argument is ignored; otherwise the existing entry is passed to the shared
        /// add/edit dialog path with the type left as Unknown.
        /// </summary>
        private void edit(GISMapCustomServiceInfo customServiceInfo)
        {
            if (customServiceInfo == null)
            {
                return;
            }

            addCustomServices(customServiceInfo);
        }
        /// <summary>
        /// Removes from the store by service name first; if the store refuses, an error is shown
        /// and both collections stay unchanged.
        /// </summary>
        private void remove(GISMapCustomServiceInfo customServiceInfo)
        {
            if (customServiceInfo == null)
            {
                return;
            }
            bool ok = ZwMapServiceIOManaged.RemoveCustomService(customServiceInfo.ServiceName);
            if (!ok)
            {
                WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_MAPCATALOGUE_REMOVE_FAIL_LOCALNAME);
                return;
            }
            // The Contains check lets a service that is already missing from the flat list still
            // be removed from its group.
            if (CustomServiceList.Contains(customServiceInfo))
            {
                CustomServiceList.Remove(customServiceInfo);
            }

            // Only the first group whose Type matches is searched, which is enough since
            // InitialData creates one group per type.
            var serviceTypes = MapTypeList.Where(a => a.Type == customServiceInfo.Type).ToList();
            if (serviceTypes.Count > 0)
            {
                serviceTypes[0].Services.Remove(customServiceInfo);
            }

        }
        /// <summary>
        /// Asks the given service to refresh itself.
        /// </summary>
        private void refresh(GISMapCustomServiceInfo customServiceInfo)
        {
            customServiceInfo.Refresh();

        }

        /// <summary>
        /// Shared by add (null info, optionally a preset type) and edit (existing info); it returns
        /// true only when the dialog is confirmed and a group exists for the result's type.
        /// </summary>
        public bool addCustomServices(GISMapCustomServiceInfo customServiceInfo = null, MapLayerType type = MapLayerType.Unknown)
        {
            // The dialog view model is given the existing service, if any, and the preset type; a
            // value other than true from ShowModalWindow is treated as cancel.
            var customServiceVM = new CreateConnectionWindowVM(customServiceInfo, type);
            if (true == customServiceVM.ShowModalWindow())
            {
                var newCustomService = customServiceVM.GetCustomServiceInfo();

                // The group is chosen by the type of the new entry, which may differ from the
                // edited entry's type.
                var services = MapTypeList.Where(a => a.Type == newCustomService.Type).ToList();
                if (services.Count < 1)
                {
                    return false;
                }
                // Both branches give the group's current count, so by default the new entry is
                // appended; for example a group of 3 gives index 3.
                int oldIndex = services[0].Services.Count > 0 ? services[0].Services.Count : 0;
                // When adding, the argument is null and IndexOf returns -1 if the list holds no
                // null, so the new entry is appended below.
                int listIndex = CustomServiceList.IndexOf(customServiceInfo);
                if (customServiceInfo != null)
                {
                    // The index is taken before removal, so editing the entry at index 1 of a
                    // 3-item group removes it and inserts the new one back at index 1.
                    if (services[0].Services.Contains(customServiceInfo))
                        oldIndex = services[0].Services.IndexOf(customServiceInfo);
                    // The old entry is removed from every group, so an edit that changes the type
                    // also drops it from its previous group.
                    foreach (var serviceType in MapTypeList)
                    {
                        serviceType.Services.Remove(customServiceInfo);
                    }
                    // The old stored record is removed by its old name before the new record is
                    // saved, so renaming in the dialog leaves no stale entry.
                    ZwMapServiceIOManaged.RemoveCustomService(customServiceInfo.ServiceName);

                }

                // The new entry goes into the group of its own type, not of the edited entry. If
                // the dialog changed the type, it is appended to the new group.
                services[0].Services.Insert(oldIndex, newCustomService);
                // The flat list used by refresh-all and the matrix-set lookup takes the new entry
                // in the edited one's place, or at its end.
                if (listIndex >= 0) CustomServiceList[listIndex] = newCustomService; else CustomServiceList.Add(newCustomService);
                // 保存
                ZwMapServiceIOManaged.AddCustomService(newCustomService.ToManaged());

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the tile matrix set for a WMTS layer when the user picked none: the set's name if
        /// the layer links exactly one set, otherwise "".
        /// </summary>
        private string GetOnlyOneTileMatrixSetName(string serviceName, string layerIdentifier)
        {
            // Services are matched by name; the first match without cached capabilities stops the
            // search with "", while a match lacking the layer lets later services with the same
            // name be tried.
            foreach (var cs in CustomServiceList) {
                if (cs.ServiceName != serviceName)
                {
                    continue;
                }

                if (cs.xmlContentCache == null || cs.xmlContentCache.TileLayers == null)
                {
                    return "";
                }

                foreach (var tl in cs.xmlContentCache.TileLayers)
                {
                    if (tl.Identifier != layerIdentifier)
                    {
                        continue;
                    }

                    // With zero links or several links no single choice exists, so "" is returned
                    // and the choice is left to the import call.
                    if (1 != tl.MatrixSetLinks.Count)
                    {
                        return "";
                    }

                    // Returns the key of the only link, which is the matrix set name.
                    foreach (var item in tl.MatrixSetLinks)
                    {
                        return item.Key;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Imports either a tree layer node or an XYZ custom service into the active drawing, then
        /// optionally zooms to its extent.
        /// </summary>
        private void import(object selectedObj)
        {
            // Runs only in model space; elsewhere the user gets an error and nothing is imported.
            if (!ZwGeoCmdsUtilManaged.IsInModelSpace())
            {
                WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_MODELSPACE_LOCALNAME);
                return;
            }

            // Without a document manager or an active document there is nothing to import into, so
            // it returns quietly.
            if (Application.DocumentManager == null || null == Application.DocumentManager.MdiActiveDocument)
            {
                return;
            }

            // A write lock on the active document is held for the whole import and the zoom, and
            // released when the using block ends.
            using (DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode.Write, "MapLayerImport", "MapLayerImport", false))
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                if (null == db)
                {
                    return;
                }

                // These defaults are what the import call gets for any field a branch doesn't set;
                // tile levels and Y-axis reversal are set only in the XYZ branch.
                string layerName = "";
                string layerIdentifier = "";
                string styleName = "";
                string matrixSetName = "";
                MapLayerType type = MapLayerType.Unknown;
                string zwMapServiceUrl = "";
                ZwMapBoundingBoxManaged mapExtent = new ZwMapBoundingBoxManaged();
                int minTileLevel = 0;
                int maxTileLevel = 0;
                bool IsReverseYAxis = false;

                // A layer node supplies its own layer, style and matrix set; a node whose layer
                // has no name is not imported.
                if (selectedObj is GISMapLayerModel)
                {
                    var selectedNode = selectedObj as GISMapLayerModel;
                    GISMapLayerModel layerNode = null;
                    GISMapLayerModel styleNode = null;
                    GISMapLayerModel matrixSetNode = null;
                    selectedNode.FindLayerStyleMatrixSetNode(out layerNode, out styleNode, out matrixSetNode);

                    // 图层信息
                    if (layerNode == null || string.IsNullOrEmpty(layerNode.LayerName))
                    {
                        return;
                    }

                    layerName = layerNode.LayerName;
                    layerIdentifier = layerNode.LayerIdentifier;
                    // Missing style or matrix-set nodes become empty strings rather than null.
                    styleName = (styleNode == null) ? "" : styleNode.LayerName;
                    matrixSetName = (matrixSetNode == null) ? "" : matrixSetNode.LayerName;
                    type = layerNode.MapType;
                    // For WMTS without a chosen matrix set, a unique set from the cached
                    // capabilities is used when one exists.
                    if (MapLayerType.WMTS == type && string.IsNullOrEmpty(matrixSetName))
                    {
                        matrixSetName = GetOnlyOneTileMatrixSetName(selectedNode.ServiceInfo.ServiceName, layerIdentifier);
                    }

                    // The extent's CRS comes from the matrix-set node when there is one, otherwise
                    // from the layer node.
                    var ctrs = (matrixSetNode == null) ? layerNode.LayerCRS : matrixSetNode.LayerCRS;
                    zwMapServiceUrl = layerNode.OriginalUrl;
                    string templateUrl = layerNode.TemplateUrl;
                    Extents2d extent = layerNode.MapExtent;
                    mapExtent = new ZwMapBoundingBoxManaged(ctrs, new ZwMapRectangleManaged(extent));
                }
                else if (selectedObj is GISMapCustomServiceInfo)
                {
                    // custom xyz info
                    var xyzService = selectedObj as GISMapCustomServiceInfo;
                    // An XYZ service is imported as one layer named after the service, with
                    // identifier "XYZ_Layer_" plus the name, for example "XYZ_Layer_Roads".
                    layerName = xyzService.ServiceName;
                    layerIdentifier = "XYZ_Layer_" + xyzService.ServiceName;
                    styleName = "";
                    matrixSetName = "EPSG:900913" ;
                    type = MapLayerType.XYZ;
                    string ctrs = "EPSG:900913";
                    zwMapServiceUrl = xyzService.ServiceUrl;
                    string templateUrl = xyzService.ServiceUrl;
                    Extents2d extent = new Extents2d(-20037508.3427892, -20037508.3427892, 20037508.3427892, 20037508.3427892);
                    mapExtent = new ZwMapBoundingBoxManaged(ctrs, new ZwMapRectangleManaged(extent));
                    // Zoom levels and Y-axis reversal come from the service's settings and are
                    // only meaningful for XYZ.
                    minTileLevel = xyzService.MinLevel;
                    maxTileLevel = xyzService.MaxLevel;
                    IsReverseYAxis = xyzService.IsReverseYAxis;
                }

                // All gathered values are passed to the native call that creates and imports the
                // layer.
                bool ok = ZwMapServiceUtilityManaged.CreateAndImportGISMapLayer(layerName, layerIdentifier, mapExtent, 
                                                                                zwMapServiceUrl, type, matrixSetName,
                                                                                styleName, minTileLevel, maxTileLevel,
                                                                                IsReverseYAxis);
                // The zoom uses the same extent that was passed to the import.
                if (ZoomToMap)
                {
                    Utility.Utility.ZoomTo(mapExtent);
                }
            }
        }
        /// <summary>
        /// Shares the whole import path, including the XYZ branch chosen by the argument's runtime
        /// type.
        /// </summary>
        private void importXYZ(object selectedObj)
        {
            import(selectedObj);
        }
        /// <summary>
        /// Opens the add dialog with no existing service and the clicked group's type preset.
        /// </summary>
        private void addService(GISMapTypeInfo type)
        {
            addCustomServices(null, type.Type);
        }

        /// <summary>
        /// Builds a favorite record from the selected node by type and opens the favorites dialog
        /// with it; a null node is ignored.
        /// </summary>
        private void addFavorite(GISMapLayerModel selectedNode)
        {
            if (selectedNode == null)
                return;

            FavoriteLayerManaged favLyr = new FavoriteLayerManaged();

            // XYZ图层
            if (selectedNode.MapType == MapLayerType.XYZ)
            {
                // XYZ favorites use the service name as name, title and identifier, and carry the
                // service's zoom levels and Y-axis setting.
                favLyr.Name = selectedNode.ServiceInfo.ServiceName;
                favLyr.Type = "XYZ";
                favLyr.Url = selectedNode.ServiceInfo.ServiceUrl;
                favLyr.LayerTitle = favLyr.Name;
                favLyr.LayerIdentifier = favLyr.Name;
                favLyr.MinLevel = selectedNode.ServiceInfo.MinLevel;
                favLyr.MaxLevel = selectedNode.ServiceInfo.MaxLevel;
                favLyr.IsReverseYAxis = selectedNode.ServiceInfo.IsReverseYAxis;
            }
            else if (selectedNode.MapType == MapLayerType.WMS)
            {
                // WMS needs only a layer node; with none the favorite is not created.
                GISMapLayerModel wmsLayerNode = null;
                GISMapLayerModel wmsStyleNode = null;
                GISMapLayerModel wmsMatrixSetNode = null;
                selectedNode.FindLayerStyleMatrixSetNode(out wmsLayerNode, out wmsStyleNode, out wmsMatrixSetNode);

                // 图层信息
                if (wmsLayerNode == null)
                {
                    return;

                }
                // The name joins service, layer and style with " - ", for example "Base - Roads -
                // default"; without a style it becomes "Base - Roads".
                var displayName = wmsLayerNode.LayerName + ((wmsStyleNode == null) ? "" : " - " + wmsStyleNode.LayerName);
                favLyr.Name = (selectedNode.ServiceInfo.ServiceName + " - " + displayName);
                favLyr.Type = "WMS";
                favLyr.Url =  selectedNode.ServiceInfo.ServiceUrl;
                favLyr.LayerTitle = wmsLayerNode.LayerName;
                favLyr.LayerIdentifier = wmsLayerNode.LayerIdentifier;
                favLyr.Style = wmsStyleNode == null ? "" : wmsStyleNode.LayerName;
                var curMapCrs = wmsLayerNode.LayerCRS;
                favLyr.MapExtents = new ZwMapBoundingBoxManaged(curMapCrs, new ZwMapRectangleManaged(wmsLayerNode.MapExtent));
            }
            else if (selectedNode.MapType == MapLayerType.WMTS)
            {
                // WMTS needs both a layer node and a matrix-set node; if either is missing, no
                // favorite is created.
                GISMapLayerModel wmtsLayerNode = null;
                GISMapLayerModel wmtsStyleNode = null;
                GISMapLayerModel wmtsMatrixSetNode = null;

                selectedNode.FindLayerStyleMatrixSetNode(out wmtsLayerNode, out wmtsStyleNode, out wmtsMatrixSetNode);

                // 图层信息
                if (wmtsLayerNode == null || wmtsMatrixSetNode == null)
                {
                    return;
                }

                // The matrix set name is appended, giving for example "Roads - default - Grid1".
                var displayName = wmtsLayerNode.LayerName + ((wmtsStyleNode == null) ? "" : " - " + wmtsStyleNode.LayerName)
                                  + " - " + wmtsMatrixSetNode.LayerName;
                // Here the service name is joined with "-" and no spaces, so the full name reads
                // "Base-Roads - default - Grid1".
                favLyr.Name = (selectedNode.ServiceInfo.ServiceName + "-" + displayName);
                favLyr.Type = "WMTS";
                favLyr.Url = selectedNode.ServiceInfo.ServiceUrl;
                favLyr.LayerTitle = wmtsLayerNode.LayerName;
                favLyr.LayerIdentifier = wmtsLayerNode.LayerIdentifier;
                favLyr.TileMatrixSetName = wmtsMatrixSetNode.LayerName;
                favLyr.Style = (wmtsStyleNode == null) ? "" : wmtsStyleNode.LayerName;
                var curMapCrs = wmtsMatrixSetNode.LayerCRS;
                favLyr.MapExtents = new ZwMapBoundingBoxManaged(curMapCrs, new ZwMapRectangleManaged(wmtsLayerNode.MapExtent));
            }

            // The dialog gets the prepared record, and saving or cancelling happens inside the
            // dialog.
            VM_FavoriteMapWindow dlgVM = new VM_FavoriteMapWindow(favLyr, null);
            dlgVM.ShowDialog();
        }

        /// <summary>
        /// Removes the favorite by the node's UID; only when the store removal succeeds is the
        /// favorites tree updated and saved.
        /// </summary>
        private void cancelFavorite(GISMapLayerModel layer)
        {
            if (layer == null)
                return;

            // The store removal goes first, so a failure leaves the favorites palette unchanged.
            if (ZwMapServiceIOManaged.RemoveFavoriteLayer(layer.UID))
            {
                FavoriteTreeNode rootNode = VM_GISMapFavoritePalette.Instance.RootNode;
                VM_GISMapFavoritePalette.Instance.RemoveLayerByUid(layer.UID, rootNode);
                VM_GISMapFavoritePalette.Instance.SaveFavorites();
            }
        }

        /// <summary>
        /// Opens the favorites dialog only for XYZ services; other types and null are ignored.
        /// </summary>
        private void addXYZFavorite(GISMapCustomServiceInfo customServiceInfo)
        {
            if (customServiceInfo == null)
                return;

            FavoriteLayerManaged favLyr = new FavoriteLayerManaged();
            favLyr.Name = customServiceInfo.ServiceName;
            if (customServiceInfo.Type == MapLayerType.XYZ)
            {
                favLyr.Type = "XYZ";
                favLyr.Url = customServiceInfo.ServiceUrl;
                favLyr.MinLevel = customServiceInfo.MinLevel;
                favLyr.MaxLevel = customServiceInfo.MaxLevel;
                favLyr.IsReverseYAxis = customServiceInfo.IsReverseYAxis;

                // Unlike favorites made from tree nodes, this record also carries the service's
                // credentials and is marked as not built in.
                favLyr.UserName = customServiceInfo.UserName;
                favLyr.UserPassword = customServiceInfo.UserPassword;
                favLyr.BuiltIn = false;
                // xyz layer use this extent
                var ctrs = "EPSG:900913";
                // XYZ favorites get the same fixed EPSG:900913 extent that import and the detail
                // panel use.
                Extents2d extent = new Extents2d(-20037508.3427892, -20037508.3427892, 20037508.3427892, 20037508.3427892);
                favLyr.MapExtents = new ZwMapBoundingBoxManaged(ctrs, new ZwMapRectangleManaged(extent));

                VM_FavoriteMapWindow dlgVM = new VM_FavoriteMapWindow(favLyr, null);
                dlgVM.ShowDialog();
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Uses the same steps as cancelFavorite, keyed by the custom service's UID.
        /// </summary>
        private void cancelXYZFavorite(GISMapCustomServiceInfo customServiceInfo)
        {
            if (customServiceInfo == null)
                return;

            if (ZwMapServiceIOManaged.RemoveFavoriteLayer(customServiceInfo.UID))
            {
                FavoriteTreeNode rootNode = VM_GISMapFavoritePalette.Instance.RootNode;
                VM_GISMapFavoritePalette.Instance.RemoveLayerByUid(customServiceInfo.UID, rootNode);
                VM_GISMapFavoritePalette.Instance.SaveFavorites();
            }
        }

        #endregion
        /// <summary>
        /// Private so that Instance is the only object; commands are wired before any data is
        /// loaded.
        /// </summary>
        private GISLinkManagePaletteVM()
        {
            // 与之前已有的功能命令一一对应
            // 添加服务
            AddServiceCommand = new RelayCommand<GISMapTypeInfo>(addService);

            // 刷新
            RefreshCommand = new RelayCommand<GISMapCustomServiceInfo>(refresh);

            // 编辑服务
            EditCommand = new RelayCommand<GISMapCustomServiceInfo>(edit);

            // 删除服务
            RemoveCommand = new RelayCommand<GISMapCustomServiceInfo>(remove);

            // 添加图层
            ImportCommand = new RelayCommand<object>(import);

            AddFavoriteCommand = new RelayCommand<GISMapLayerModel>(addFavorite);
            CancelFavoriteCommand = new RelayCommand<GISMapLayerModel>(cancelFavorite);
            AddXYZFavoriteCommand = new RelayCommand<GISMapCustomServiceInfo>(addXYZFavorite);
            CancelXYZFavoriteCommand = new RelayCommand<GISMapCustomServiceInfo>(cancelXYZFavorite);
            ImportXYZCommand = new RelayCommand<object>(importXYZ);
            DetailMinMaxCommand = new RelayCommand(detailMinMax);
            AddCustomServicesCommand = new RelayCommand(() => addCustomServices());
            ClearAllCommand = new RelayCommand(clearAll);
            RefreshAllCommand = new RelayCommand(refreshAll);

            // The MVVM Light dispatcher helper is initialized before InitialData runs.
            DispatcherHelper.Initialize();

            // Loading here means the lists are filled as soon as Instance is first accessed.
            InitialData();
        }
    }
}
