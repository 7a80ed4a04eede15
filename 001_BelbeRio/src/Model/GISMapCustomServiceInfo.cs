/*
 * Holds one user-configured map service (WMS, WMTS or XYZ), converts it to and from the
 * MapCustomServiceInfoManaged record, and turns the service's parsed capabilities into a tree of
 * GISMapLayerModel nodes in Layers. Loading starts from IsExpanded, GetCapabilitiesXML, Refresh or
 * GetManagedCapabilitiesXML. Each of these clears Layers and xmlContentCache, fetches and parses
 * the capabilities, and then calls BuildLayerTree. BuildLayerTree adds the WMS layers first and
 * the WMTS tile layers after them, sorting each group by name with zh-CN collation. The
 * asynchronous loaders report progress through SetIsLoading, SetLoadingFail and SetLoadSucceed,
 * which keep IsLoading, IsLoadFail, IsLoadSucceed, IsInDefaultState and CanImport in step. The
 * static IsSkipForLoop flag is shared by every instance and lets a bulk add recompute each layer's
 * IsLastOne only once.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using EvnoTec.ZaldeLix.DatabaseServices;
using ZwGeoManaged;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel.DataAnnotations;

namespace BelbeRio.Model
{
    public class GISMapCustomServiceInfo : BaseMapLinkModel
    {
        public string ServiceName { get; set; } = "";
        /// <summary>
        /// 服务地址
        /// </summary>
        public string ServiceUrl { get; set; } = "";
        /// <summary>
        /// 服务版本
        /// </summary>
        public string ServiceVersion { get; set; } = "";
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; } = "";
        /// <summary>
        /// 密码
        /// </summary>
        public string UserPassword { get; set; } = "";
        /// <summary>
        /// MinLevel and MaxLevel start at -1 and are copied unchanged to and from the managed
        /// record. Together with ServiceUrl and IsReverseYAxis they feed the UID of XYZ services.
        /// </summary>
        public int MinLevel { get; set; } = -1;
        public int MaxLevel { get; set; } = -1;
        /// <summary>
        /// 已经获取到的能力文件
        /// </summary>
        public ZwWMSCapabilitiesContentManaged xmlContentCache { get; set; } = new ZwWMSCapabilitiesContentManaged();

        /// <summary>
        /// Holds the top-level nodes of the layer tree. BuildLayerTree is the only method here that
        /// adds to it, and each loader clears it first.
        /// </summary>
        public ObservableCollection<GISMapLayerModel> Layers { get; set; } = new ObservableCollection<GISMapLayerModel>();

        /// <summary>
        /// Static, so it is shared by all instances: while it is true, the Layers change handler of
        /// every instance skips its IsLastOne pass. BuildLayerTree sets it around bulk adds and
        /// clears it just before the final add.
        /// </summary>
        public static bool IsSkipForLoop = false;
        public GISMapCustomServiceInfo()
        {
            // Runs on every add, remove and clear of Layers and marks only the item at the highest
            // index as IsLastOne. For example, with three layers index 2 gets true and indexes 0
            // and 1 get false. After a clear the loop has nothing to visit.
            Layers.CollectionChanged += (obj, sender) =>
            {
                if (!IsSkipForLoop)
                {
                    for (int i = 0; i < Layers.Count; i++)
                    {
                        if (i == Layers.Count - 1)
                            Layers[i].IsLastOne = true;
                        else
                            Layers[i].IsLastOne = false;
                    }
                }
            };
        }
        /// <summary>
        /// 地图服务类型
        /// </summary>
        public MapLayerType Type { get; set; }
        /// <summary>
        /// 是否反转y轴
        /// </summary>
        public bool IsReverseYAxis { get; set; }

        /// <summary>
        /// Only XYZ services get an identifier; every other type returns an empty string. The value
        /// comes from GenerateMapLayerUid over the URL, the level range and the Y-axis flag, so
        /// changing any of these changes the UID.
        /// </summary>
        public string UID
        {
            get
            {
                if (Type != MapLayerType.XYZ)
                    return "";
                int minLevel = MinLevel;
                int maxLevel = MaxLevel;
                bool isRevertYAxis = IsReverseYAxis;
                return ZwMapServiceIOManaged.GenerateMapLayerUid(ServiceUrl, minLevel, maxLevel, isRevertYAxis);
            }
        }

        private bool isInDefaultState = true;
        public bool IsInDefaultState
        {
            get { return isInDefaultState; }
            set { isInDefaultState = value; RaisePropertyChanged("IsInDefaultState"); }
        }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private bool _isLoadFail = false;
        public bool IsLoadFail
        {
            get { return _isLoadFail; }
            set
            {
                _isLoadFail = value;
                RaisePropertyChanged("IsLoadFail");
            }
        }

        private bool _isLoadSucceed = false;
        public bool IsLoadSucceed
        {
            get { return _isLoadSucceed; }
            set { _isLoadSucceed = value; RaisePropertyChanged("IsLoadSucceed"); }
        }

        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            // Unchanged values and XYZ services return before anything is raised, so an XYZ node
            // never expands. Expanding a service whose capabilities have not yet loaded
            // successfully calls GetCapabilitiesXML. Up to its await, that call clears Layers and
            // enters the loading state, and only then is the change notification raised here.
            set
            {
                if (_isExpanded == value)
                    return;
                if (IsXYZServices)
                    return;
                _isExpanded = value;
                if (_isExpanded && !_isLoadSucceed)
                    GetCapabilitiesXML();
                RaisePropertyChanged("IsExpanded");
            }
        }
        
        /// <summary>
        /// CanImport is computed, so no setter raises its change. The three Set methods below raise
        /// it themselves after updating IsLoading and IsLoadFail.
        /// </summary>
        public bool CanImport { get { return !IsLoadFail && !IsLoading; } }
        public bool IsNOXYZServices { get { return Type != MapLayerType.XYZ; } }
        public bool IsXYZServices { get { return Type == MapLayerType.XYZ; } }
        /// <summary>
        /// Entering the loading state clears IsLoadFail but leaves IsLoadSucceed untouched, so a
        /// service that loaded before keeps IsLoadSucceed true while it reloads.
        /// </summary>
        public void SetIsLoading()
        {
            IsLoading = true;
            IsLoadFail = false;
            IsInDefaultState = false;
            RaisePropertyChanged("CanImport");
        }

        /// <summary>
        /// A failure leaves IsLoadSucceed as it was and moves the service out of the default state.
        /// </summary>
        public void SetLoadingFail()
        {
            IsLoadFail = true;
            IsLoading = false;
            IsInDefaultState = false;
            RaisePropertyChanged("CanImport");
        }

        /// <summary>
        /// Only success returns IsInDefaultState to true; loading and failure both set it to false.
        /// </summary>
        public void SetLoadSucceed()
        {
            IsLoading = false;
            IsLoadFail = false;
            IsLoadSucceed = true;
            IsInDefaultState = true;
            RaisePropertyChanged("CanImport");
        }
        /// <summary>
        /// Type strings are matched exactly and case-sensitively against "WMTS", "WMS" and "XYZ".
        /// Any other string, including "Unknown", leaves Type at the enum's default value. Every
        /// other field is copied as is.
        /// </summary>
        public static GISMapCustomServiceInfo FromManaged(MapCustomServiceInfoManaged managed)
        {
            GISMapCustomServiceInfo model = new GISMapCustomServiceInfo();
            if (managed.Type == "WMTS") model.Type = MapLayerType.WMTS;
            else if (managed.Type == "WMS") model.Type = MapLayerType.WMS;
            else if (managed.Type == "XYZ") model.Type = MapLayerType.XYZ;
            model.ServiceName = managed.ServiceName;
            model.ServiceUrl = managed.ServiceUrl;
            model.ServiceVersion = managed.ServiceVersion;
            model.UserName = managed.UserName;
            model.UserPassword = managed.UserPassword;
            model.IsReverseYAxis = managed.IsRevertYAxis;
            model.MinLevel = managed.MinLevel;
            model.MaxLevel = managed.MaxLevel;
            return model;
        }

        /// <summary>
        /// Converts element by element and keeps the input order; an empty input gives an empty
        /// list.
        /// </summary>
        public static List<GISMapCustomServiceInfo> FromManaged(List<MapCustomServiceInfoManaged> managed)
        {
            List<GISMapCustomServiceInfo> list = new List<GISMapCustomServiceInfo>();
            for (int i = 0; i < managed.Count; i++)
            {
                list.Add(FromManaged(managed[i]));
            }
            return list;
        }

        /// <summary>
        /// ServiceVersion, UserName and UserPassword are turned from null into empty strings, while
        /// ServiceName and ServiceUrl pass through unchanged. A Type outside the four listed values
        /// leaves managed.Type at the managed record's own default. ExtraData is always a new,
        /// empty list.
        /// </summary>
        public MapCustomServiceInfoManaged ToManaged()
        {
            MapCustomServiceInfoManaged managed = new MapCustomServiceInfoManaged();
            if (Type == MapLayerType.Unknown) managed.Type = "Unknown";
            else if (Type == MapLayerType.WMTS) managed.Type = "WMTS";
            else if (Type == MapLayerType.WMS) managed.Type = "WMS";
            else if (Type == MapLayerType.XYZ) managed.Type = "XYZ";
            managed.ServiceName = ServiceName;
            managed.ServiceUrl = ServiceUrl;
            managed.ServiceVersion = ServiceVersion ?? "";
            managed.UserName = UserName ?? "";
            managed.UserPassword = UserPassword ?? "";
            managed.IsRevertYAxis = IsReverseYAxis;
            managed.MinLevel = MinLevel;
            managed.MaxLevel = MaxLevel;
            managed.ExtraData = new List<string>(0);
            return managed;
        }

        /// <summary>
        /// Copies the rectangle's bounds into Extents2d in the order min X, min Y, max X, max Y.
        /// </summary>
        private Extents2d ToExtents2d(ZwMapRectangleManaged rect)
        {
            return new Extents2d(rect.MinX, rect.MinY, rect.MaxX, rect.MaxY);
        }

        /// <summary>
        /// Picks the bounding box that gives a WMS layer its CRS and extent. Boxes in EPSG:3857,
        /// EPSG:900913 and EPSG:4326 are tried in that order without checking IsValid; for example,
        /// a layer with boxes in EPSG:4326 and EPSG:3857 yields EPSG:3857. Otherwise the first box
        /// whose IsValid is true is taken, whatever its CRS. If there is neither, layerCRS becomes
        /// empty, and callers test for that to leave the layer's CRS and extent unset.
        /// </summary>
        private void SelectWMSLayerBBox(ZwMapWMSLayerManaged wmsLayer, ref string layerCRS,
              ref Extents2d extents)
        {
            // 按优先级查找3857，900913，4326的bbox
            List<string> priorCRS = new List<string>
                { "EPSG:3857", "EPSG:900913", "EPSG:4326" };
            foreach (string crs in priorCRS)
            {
                // List.Find returns null when no box uses this CRS, and the loop then moves on to
                // the next one.
                var found = wmsLayer.BoundingBoxes.Find(bbox => { return crs == bbox.Crs; });
                if (found != null && crs == found.Crs)
                {
                    layerCRS = crs;
                    extents = ToExtents2d(found.Rect);
                    return;
                }
            }

            // 没上面三种情况下没找到，返回找到的第一个能用的bbox
            for (int i = 0; i < wmsLayer.BoundingBoxes.Count; ++i)
            {
                var curBBox = wmsLayer.BoundingBoxes[i];
                if (curBBox.IsValid())
                {
                    layerCRS = curBBox.Crs;
                    extents = ToExtents2d(curBBox.Rect);
                    return;
                }
            }

            // 返回空
            layerCRS = "";
            extents = new Extents2d();
        }
        /// <summary>
        /// WMTS layers have no CRS preference. If the layer marks its bounding boxes as not
        /// credible, nothing is taken; otherwise the first valid box wins. Unlike the WMS path, the
        /// caller copies the result even when it is empty, so such a layer gets an empty CRS and a
        /// default Extents2d.
        /// </summary>
        private void SelectWMTSLayerBBox(ZwWMSCapabilitiesContentManaged xmlContent,
              ZwMapWMTSTileLayerManaged wmtsLayer, ref string layerCRS, ref Extents2d extents)
        {
            if (wmtsLayer.IsBoundingBoxesCredible == false)
            {
                layerCRS = "";
                extents = new Extents2d();
                return;
            }
            // 返回找到的第一个能用的bbox
            for (int i = 0; i < wmtsLayer.BoundingBoxes.Count; ++i)
            {
                var curBBox = wmtsLayer.BoundingBoxes[i];
                if (curBBox.IsValid())
                {
                    layerCRS = curBBox.Crs;
                    extents = ToExtents2d(curBBox.Rect);
                    return;
                }
            }

            // 返回空
            layerCRS = "";
            extents = new Extents2d();
        }

        /// <summary>
        /// Adds one node per WMS sublayer under rootLayer, recursing depth first, so each node's
        /// own children are complete before the node is attached. rootLayer becomes a parent only
        /// when at least one sublayer exists. Every visited Name and Title goes into the two shared
        /// sets, which BuildLayerTree then consults to drop top-level layers already seen inside
        /// another layer.
        /// </summary>
        private void BuildWMSLayerTree(List<ZwMapWMSLayerManaged> wmsLayers,
            ref GISMapLayerModel rootLayer, ref HashSet<string> existsLayerName, ref HashSet<string> existsLayerTitle)
        {
            if (wmsLayers.Count > 0)
            {
                for (int i = 0; i < wmsLayers.Count; ++i)
                {
                    rootLayer.IsParent = true;
                    GISMapLayerModel layerModel = new GISMapLayerModel();
                    layerModel.ServiceInfo = this;
                    // The node displays the layer's Title, while its Name is kept as
                    // LayerIdentifier.
                    layerModel.LayerName = wmsLayers[i].Title;
                    layerModel.LayerIdentifier = wmsLayers[i].Name;
                    layerModel.MapType = MapLayerType.WMS;
                    layerModel.DataType = GISMapLayerModelType.Layer;
                    layerModel.OriginalUrl = ServiceUrl;
                    // 搜索其他坐标系的范围 得到layerCRS和 extents
                    {
                        string layerCRS = "";
                        Extents2d extents = new Extents2d();
                        SelectWMSLayerBBox(wmsLayers[i], ref layerCRS, ref extents);
                        if (layerCRS.Length > 0)
                        {
                            layerModel.LayerCRS = layerCRS;
                            layerModel.MapExtent = extents;
                        }

                    }
                    layerModel.Parent = rootLayer;
                    // Recursing first means this sublayer's subtree is built before the loop below
                    // adds style nodes to the same layerModel.
                    BuildWMSLayerTree(wmsLayers[i].SubLayers, ref layerModel, ref existsLayerName, ref existsLayerTitle);
                    for(int j = 0; j < wmsLayers[i].SubLayers.Count; j++ )
                    {
                        // A sublayer that has no children of its own but more than one style adds
                        // one Style node per style under layerModel. Leaves with a single style
                        // add nothing here.
                        if(wmsLayers[i].SubLayers[j].SubLayers.Count == 0 && wmsLayers[i].SubLayers[j].Style.Count > 1)
                        {
                            foreach(var item in wmsLayers[i].SubLayers[j].Style)
                            {
                                GISMapLayerModel styleLayer = new GISMapLayerModel();
                                styleLayer.ServiceInfo = this;
                                styleLayer.LayerName = item.Title;
                                styleLayer.MapType = MapLayerType.WMS;
                                styleLayer.DataType = GISMapLayerModelType.Style;
                                styleLayer.OriginalUrl = ServiceUrl;
                                styleLayer.Parent = layerModel;
                                layerModel.ChildLayerList.Add(styleLayer);
                            }
                        }
                        layerModel.ChildLayerList.SortBy(x => x.LayerName, true);
                    }
                    

                    rootLayer.ChildLayerList.Add(layerModel);

                    existsLayerName.Add(wmsLayers[i].Name);
                    existsLayerTitle.Add(wmsLayers[i].Title);
                }
            }
            // The list is re-sorted by LayerName even when wmsLayers is empty.
            rootLayer.ChildLayerList.SortBy(x => x.LayerName, true);
        }

        /// <summary>
        /// When the layer has one style or none, its children are the tile matrix sets it links to
        /// that also appear in tileMatrices, each carrying that set's CRS and box. When it has
        /// several styles, each style becomes a child and the matrix sets go under it. A list that
        /// ends up with only one matrix set is cleared. For example, a layer linked to a single set
        /// shows no children, while a layer linked to two sets shows both.
        /// </summary>
        private void BuildWMTSLayerTree(ZwMapWMTSTileLayerManaged wmtsLayer,
            Dictionary<string, ZwMapTileMatrixSetManaged> tileMatrices,     // 矩阵集合
            ref GISMapLayerModel layerTree)
        {
            if (wmtsLayer.Styles.Count <= 1)
            {
                foreach (KeyValuePair<String, TileMatrixSetLinkManaged> item in wmtsLayer.MatrixSetLinks)
                {
                    ZwMapTileMatrixSetManaged tileMatrix = new ZwMapTileMatrixSetManaged();
                    // Links that name a set absent from the capabilities are skipped.
                    if (tileMatrices.ContainsKey(item.Key) && tileMatrices.TryGetValue(item.Key, out tileMatrix))
                    {
                        layerTree.IsParent = true;
                        GISMapLayerModel tileMatrixLayer = new GISMapLayerModel();
                        tileMatrixLayer.ServiceInfo = this;
                        tileMatrixLayer.LayerName = item.Key;
                        tileMatrixLayer.MapType = MapLayerType.WMTS;
                        tileMatrixLayer.DataType = GISMapLayerModelType.TileMatrixSet;
                        tileMatrixLayer.LayerCRS = tileMatrix.Crs;
                        tileMatrixLayer.MapExtent = ToExtents2d(tileMatrix.GetBBox().Rect);
                        tileMatrixLayer.OriginalUrl = ServiceUrl;
                        tileMatrixLayer.IsParent = false;
                        tileMatrixLayer.Parent = layerTree;
                        layerTree.ChildLayerList.Add(tileMatrixLayer);
                    }
                }
                if (layerTree.ChildLayerList.Count <= 1)
                    layerTree.ChildLayerList.Clear();
            }
            else
            {
                foreach (KeyValuePair<String, WMTSStyleManaged> item in wmtsLayer.Styles)
                {
                    GISMapLayerModel StyleaLyer = new GISMapLayerModel();
                    StyleaLyer.ServiceInfo = this;
                    StyleaLyer.LayerName = item.Key;
                    StyleaLyer.MapType = MapLayerType.WMTS;
                    StyleaLyer.DataType = GISMapLayerModelType.Style;
                    StyleaLyer.OriginalUrl = ServiceUrl;
                    StyleaLyer.Parent = layerTree;
                    layerTree.IsParent = true;
                    foreach (KeyValuePair<String, TileMatrixSetLinkManaged> matrix in wmtsLayer.MatrixSetLinks)
                    {
                        ZwMapTileMatrixSetManaged tileMatrix = new ZwMapTileMatrixSetManaged();
                        if (tileMatrices.ContainsKey(matrix.Key) && tileMatrices.TryGetValue(matrix.Key, out tileMatrix))
                        {
                            StyleaLyer.IsParent = true;
                            GISMapLayerModel tileMatrixLayer = new GISMapLayerModel();
                            tileMatrixLayer.ServiceInfo = this;
                            tileMatrixLayer.LayerName = matrix.Key;
                            tileMatrixLayer.MapType = MapLayerType.WMTS;
                            tileMatrixLayer.DataType = GISMapLayerModelType.TileMatrixSet;
                            tileMatrixLayer.LayerCRS = tileMatrix.Crs;
                            tileMatrixLayer.MapExtent = ToExtents2d(tileMatrix.GetBBox().Rect);
                            tileMatrixLayer.OriginalUrl = ServiceUrl;
                            tileMatrixLayer.IsParent = false;
                            tileMatrixLayer.Parent = StyleaLyer;
                            StyleaLyer.ChildLayerList.Add(tileMatrixLayer);
                        }
                    }

                    if (StyleaLyer.ChildLayerList.Count <= 1)
                        StyleaLyer.ChildLayerList.Clear();
                    StyleaLyer.ChildLayerList.SortBy(x => x.LayerName, true);
                    layerTree.ChildLayerList.Add(StyleaLyer);
                }
            }
            layerTree.ChildLayerList.SortBy(x => x.LayerName, true);
        }

        /// <summary>
        /// Rebuilds Layers from parsed capabilities. If the content or either of its layer lists is
        /// null, Layers is left empty. All WMS layers are added before the WMTS tile layers, and
        /// each group is sorted on its own, so the two groups never interleave.
        /// </summary>
        private void BuildLayerTree(ZwWMSCapabilitiesContentManaged xmlContent)
        {
            Layers.Clear();
            if (xmlContent == null || xmlContent.Layers == null || xmlContent.TileLayers == null)
                return;
            { // wms图层
                HashSet<string> existsLayerName = new HashSet<string>();
                HashSet<string> existsLayerTitle = new HashSet<string>();
                List<GISMapLayerModel> orderList = new List<GISMapLayerModel>(xmlContent.Layers.Count);
                for (int i = 0; i < xmlContent.Layers.Count; ++i)
                {
                    GISMapLayerModel layerTree = new GISMapLayerModel();
                    layerTree.ServiceInfo = this;
                    layerTree.LayerName = xmlContent.Layers[i].Title;
                    layerTree.LayerIdentifier = xmlContent.Layers[i].Name;
                    layerTree.MapType = MapLayerType.WMS;
                    layerTree.DataType = GISMapLayerModelType.Layer;
                    // 搜索图幅范围和坐标系
                    {
                        string layerCRS = "";
                        Extents2d extents = new Extents2d();
                        SelectWMSLayerBBox(xmlContent.Layers[i], ref layerCRS, ref extents);
                        if (layerCRS.Length > 0)
                        {
                            layerTree.LayerCRS = layerCRS;
                            layerTree.MapExtent = extents;
                        }
                    }
                    layerTree.OriginalUrl = ServiceUrl;
                    BuildWMSLayerTree(xmlContent.Layers[i].SubLayers, ref layerTree, ref existsLayerName, ref existsLayerTitle);
                    // A top-level WMS layer is kept when it has a non-empty Name not seen among
                    // the sublayers visited so far, or a non-empty Title not seen there. Both sets
                    // keep growing across iterations. A top-level layer named and titled like a
                    // sublayer of one built earlier, or like one of its own sublayers, is
                    // therefore dropped. A layer whose Name and Title are both empty is always
                    // dropped.
                    if (xmlContent.Layers[i].Name.Length > 0 && !existsLayerName.Contains(xmlContent.Layers[i].Name)
                        || xmlContent.Layers[i].Title.Length > 0 && !existsLayerTitle.Contains(xmlContent.Layers[i].Title))
                    {
                        orderList.Add(layerTree);
                    }
                }
                
                // Names are compared by zh-CN culture rules rather than by ordinal code points;
                // string.Compare sorts a null name before any string.
                orderList.Sort((a, b) =>
                {
                    return string.Compare(a?.LayerName, b?.LayerName, System.Globalization.CultureInfo.GetCultureInfo("zh-CN"), CompareOptions.None);
                });
                // While the layers are added, the change handler is suppressed for every add but
                // the last. With three layers, it runs only when the third one is added, and it
                // then marks that layer as the last one.
                IsSkipForLoop = true;
                for (int i = 0; i < orderList.Count; i++)
                {
                    if (i + 1 == orderList.Count)
                        IsSkipForLoop = false;
                    Layers.Add(orderList[i]);
                }
                IsSkipForLoop = false;
            }
            { // wmts图层
                // WMTS tile layers are all kept; there is no duplicate check.
                List<GISMapLayerModel> orderList = new List<GISMapLayerModel>(xmlContent.TileLayers.Count);
                for (int i = 0; i < xmlContent.TileLayers.Count; ++i)
                {
                    GISMapLayerModel layerTree = new GISMapLayerModel();
                    layerTree.ServiceInfo = this;
                    layerTree.LayerName = xmlContent.TileLayers[i].Title;
                    layerTree.LayerIdentifier = xmlContent.TileLayers[i].Identifier;
                    layerTree.MapType = MapLayerType.WMTS;
                    layerTree.DataType = GISMapLayerModelType.Layer;
                    // 搜索图幅大小和坐标系
                    {
                        string layerCRS = "";
                        Extents2d extents = new Extents2d();
                        SelectWMTSLayerBBox(xmlContent, xmlContent.TileLayers[i], ref layerCRS, ref extents);
                        layerTree.LayerCRS = layerCRS;
                        layerTree.MapExtent = extents;
                    }
                    layerTree.OriginalUrl = ServiceUrl;
                    BuildWMTSLayerTree(xmlContent.TileLayers[i], xmlContent.TileMatrixSets, ref layerTree);
                    orderList.Add(layerTree);
                }
                orderList.Sort((a, b) =>
                {
                    return string.Compare(a?.LayerName, b?.LayerName,
                                CultureInfo.GetCultureInfo("zh-CN"), CompareOptions.None);
                });
                IsSkipForLoop = true;
                for (int i = 0; i < orderList.Count; i++)
                {
                    // The WMS layers are already in Layers, so this last-add pass recomputes
                    // IsLastOne over the whole list, and only the final WMTS layer ends up marked.
                    if (i + 1 == orderList.Count)
                        IsSkipForLoop = false;
                    Layers.Add(orderList[i]);
                }
                
            }
            // Resets the shared flag even when no tile layers were added.
            IsSkipForLoop = false;
        }

        /// <summary>
        /// Shared between the background task in GetCapabilitiesXML and the code after its await;
        /// each call replaces it with a new object.
        /// </summary>
        ZwWMSCapabilitiesContentManaged parseResult = new ZwWMSCapabilitiesContentManaged();
        /// <summary>
        /// 获取威客服务能力文件
        /// </summary>
        /// <returns></returns>
        public async void GetCapabilitiesXML()
        {
            Layers.Clear();
            xmlContentCache = new ZwWMSCapabilitiesContentManaged();
            this.SetIsLoading();
            var task = Task.Run(() =>
            {
                parseResult = new ZwWMSCapabilitiesContentManaged();
                if (!ZwWMSCapabilitiesManaged.GetCustomServiceParseResult(ServiceUrl, ref parseResult))
                    return false;
                this.xmlContentCache = parseResult;
                return true;
            });
            var result = await task;
            if (result && parseResult.Layers != null && parseResult.TileLayers != null)
            {
                BuildLayerTree(parseResult);
                this.xmlContentCache = parseResult;
                this.SetLoadSucceed();
            }
            else
            {
                this.SetLoadingFail();
            }
        }

        /// <summary>
        /// A synchronous variant that downloads through DownloadAndParseUrl and never touches the
        /// loading flags. Proxy settings are copied into the request only when ZwGetNetworkProxy
        /// succeeds and reports that a proxy is in use; otherwise the request keeps its own
        /// defaults. On failure it returns with Layers empty and xmlContentCache set to a fresh,
        /// empty object.
        /// </summary>
        public void GetManagedCapabilitiesXML()
        {
            Layers.Clear();
            xmlContentCache = new ZwWMSCapabilitiesContentManaged();

            ZwDownloadInfoManaged info = new ZwDownloadInfoManaged();
            info.Url = this.ServiceUrl;
            bool isUseProxy = false;
            string proxyUrl = "";
            string proxyUserName = "";
            string proxyPassword = "";
            int proxyPort = -1;
            if (ZwMapServiceUtilityManaged.ZwGetNetworkProxy(ref isUseProxy, ref proxyUrl, ref proxyPort, ref proxyUserName, ref proxyPassword) && isUseProxy)
            {
                info.ProxyUrl = proxyUrl;
                info.ProxyPort = proxyPort;
                info.ProxyUserName = proxyUserName;
                info.ProxyPassword = proxyPassword;
            }
            ZwWMSCapabilitiesContentManaged result = new ZwWMSCapabilitiesContentManaged();
            if (!ZwWMSCapabilitiesManaged.DownloadAndParseUrl(info, ref result))
                return;
            xmlContentCache = result;
            this.BuildLayerTree(result);
        }
        /// <summary>
        /// Follows the same flow as GetCapabilitiesXML, but through RefreshCustomService and a
        /// local result. Here success depends only on that call's return value. If the refreshed
        /// content lacks a layer list, BuildLayerTree leaves Layers empty and SetLoadSucceed still
        /// runs.
        /// </summary>
        public async void Refresh()
        {
            Layers.Clear();
            xmlContentCache = new ZwWMSCapabilitiesContentManaged();
            this.SetIsLoading();
            var task = Task.Run(() =>
            {
                ZwWMSCapabilitiesContentManaged parseResult = new ZwWMSCapabilitiesContentManaged();
                if (!ZwWMSCapabilitiesManaged.RefreshCustomService(ServiceUrl, ref parseResult))
                    return false;
                this.xmlContentCache = parseResult;
                return true;
            });
            var result = await task;
            if (result)
            {
                this.BuildLayerTree(xmlContentCache);
                this.SetLoadSucceed();
            }
            else
            {
                this.SetLoadingFail();
            }
        }
    }
}
