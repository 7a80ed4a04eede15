/*
 * Shows one map service in the add-map window and loads its coordinate system and data extent in
 * the background. The constructor picks a thumbnail from the built-in map name and keeps one
 * shared copy of the default thumbnail. LoadMetaData fills CoordinateText and Extent: XYZ services
 * get a fixed value, and other services download their capabilities document, which
 * GetXmlContentInfo searches. LoadStatus tracks the load, and the outcome is pushed to the parent
 * view model's import and IsTianditu flags only while this map is the selected one.
 */
using EvnoTec.ZaldeLix.DatabaseServices;
using GalaSoft.MvvmLight;               // ViewModelBase
using GalaSoft.MvvmLight.Command;       // RelayCommand

using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZwGeoManaged;

namespace BelbeRio.ViewModel.AddMapWindow
{
    public class MapViewModel : ViewModelBase
    {
        #region DataMember
        private string _coordinateText;
        private Extents2d _extent;
        private LoadState _loadStatus;
        /// <summary>
        /// Owning window view model; LoadMetaData writes its IsImportEnable and IsTiandituMap flags
        /// and reads its SelectedMap.
        /// </summary>
        AddMapWindowVM ParentVM;
        private bool _isSelected;
        #endregion

        /// <summary>
        /// Chooses an icon resource key and sets IsTianditu only for built-in entries whose Name
        /// equals one of the localized resource titles; any other name, or any non-built-in entry,
        /// keeps the default key.
        /// </summary>
        public MapViewModel(FavoriteLayerManaged mapInfo, AddMapWindowVM parentVm)
        {
            ParentVM = parentVm;
            MapInfo = mapInfo;
            string mapIconStr = "photographic_bing";
            if (mapInfo.BuiltIn)
            {
                if (mapInfo.Name == BelbeRio.Properties.BelbeRioRes.IDS_MAPSERVICE_TIANDITU_PHOTOGRAPHIC_TITLE)
                {
                    mapIconStr = "photographic_tianditu";
                    IsTianditu = true;
                }
                else if (mapInfo.Name == BelbeRio.Properties.BelbeRioRes.IDS_MAPSERVICE_TIANDITU_VECTOR_TITLE)
                {
                    mapIconStr = "vector_tianditu";
                    IsTianditu = true;

                }
                else if (mapInfo.Name == BelbeRio.Properties.BelbeRioRes.IDS_MAPSERVICE_TIANDITU_TERRAINSHADING_TITLE)
                {
                    mapIconStr = "photographic_annotation_tianditu";
                    IsTianditu = true;

                }
                else if (mapInfo.Name == BelbeRio.Properties.BelbeRioRes.IDS_MAPSERVICE_ARCGIS_WORLDMAP_TITLE)
                {
                    mapIconStr = "worldmap_arcgis";
                }
                else if (mapInfo.Name == BelbeRio.Properties.BelbeRioRes.IDS_MAPSERVICE_ARCGIS_TERRAIN_TITLE)
                {
                    mapIconStr = "countrymap_arcgis";
                }
                else if (mapInfo.Name == BelbeRio.Properties.BelbeRioRes.IDS_MAPSERVICE_ARCGIS_TERRAINANNOTATION_TITLE)
                {
                    mapIconStr = "topographic_arcgis";
                }
            }

            // The default thumbnail is shared through a static cache, so every instance after the
            // first to need it reuses the same image instead of decoding the resource again.
            if ("photographic_bing" == mapIconStr && null != defaultBitmapImageCache)
            {
                CoverImage = defaultBitmapImageCache;
                return;
            }

            // The resource object is cast to a Bitmap; BitMapTo disposes it after copying.
            System.Drawing.Bitmap coverImage = (System.Drawing.Bitmap)Properties.BelbeRioRes.ResourceManager.GetObject(mapIconStr);
            CoverImage = BitMapTo(coverImage);
            // Only the first instance that falls back to the default key fills the cache, with a
            // clone of its own converted image.
            if ("photographic_bing" == mapIconStr && null == defaultBitmapImageCache)
            {
                defaultBitmapImageCache = CoverImage.Clone();
            }
        }

        /// <summary>
        /// Raises a change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// 地图基本信息
        /// </summary>
        public FavoriteLayerManaged MapInfo { get; }
        /// <summary>
        /// 是否为天地图
        /// </summary>
        public bool IsTianditu { get; private set; }
        /// <summary>
        /// 地图缩略图
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage CoverImage { get; set; }

        /// <summary>
        /// 地图元数据
        /// </summary>
        public string CoordinateText
        {
            get { return _coordinateText; }
            set
            {
                Set(ref _coordinateText, value);
            }
        }

        /// <summary>
        /// 地图数据范围
        /// </summary>
        public Extents2d Extent
        {
            get { return _extent; }
            set
            {
                Set(ref _extent, value);
            }
        }

        /// <summary>
        /// Set returns true only when the value really changes, so the three derived flags are
        /// re-announced only on a real state change, and bindings to LoadComplete, OnLoading and
        /// LoadFail stay in step with it.
        /// </summary>
        public LoadState LoadStatus
        {
            get { return _loadStatus; }
            private set
            {
                if (Set(ref _loadStatus, value))
                {
                    RaisePropertyChanged("LoadComplete");
                    RaisePropertyChanged("OnLoading");
                    RaisePropertyChanged("LoadFail");
                }
            }
        }
        public bool LoadComplete
        {
            get { return LoadStatus == LoadState.kLoadComplete; }
        }

        public bool OnLoading
        {
            get { return LoadStatus == LoadState.kOnLoading; }
        }

        public bool LoadFail
        {
            get { return LoadStatus == LoadState.kLoadFail; }
        }

        /// <summary>
        /// Static, so it is shared by all instances and lives for the whole process.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage defaultBitmapImageCache;
        /// <summary>
        /// Converts a GDI+ bitmap to a WPF image by writing it as BMP into a memory stream and
        /// decoding that stream.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage BitMapTo(System.Drawing.Bitmap bitmap)
        {
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
            {
                // Copies the bitmap first, so the source can be disposed before the copy is saved.
                System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(bitmap);
                bitmap.Dispose();
                bitmap = null;
                newBitmap.Save(outStream, System.Drawing.Imaging.ImageFormat.Bmp);
                outStream.Position = 0;

                System.Windows.Media.Imaging.BitmapImage bitMap = new System.Windows.Media.Imaging.BitmapImage();
                bitMap.BeginInit();
                bitMap.StreamSource = outStream;
                // OnLoad makes EndInit decode the whole stream at once, so the image stays usable
                // after the using block disposes the stream.
                bitMap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitMap.EndInit();

                return bitMap;
            }
        }

        /// <summary>
        /// Looks up the CRS and bounding box of a layer in parsed capabilities content, writing
        /// them to crs and extents and returning true on success. A WMS layer whose Name matches is
        /// searched first. A WMTS tile layer whose Identifier matches is searched only when no WMS
        /// layer matches.
        /// </summary>
        private bool GetXmlContentInfo(ZwWMSCapabilitiesContentManaged xmlContent, string layerIdentifier, string tileMatrixSetName,
            ref string crs, ref Extents2d extents)
        {
            foreach (ZwMapWMSLayerManaged layerInfo in xmlContent.Layers)
            {
                if (layerInfo.Name != layerIdentifier)
                {
                    continue;
                }

                // A valid geographic bounding box wins and is reported as EPSG:4326.
                if (null != layerInfo.ExGeographicBoundingBox
                    && layerInfo.ExGeographicBoundingBox.IsValid()) //EPSG:4326
                {
                    crs = "EPSG:4326";
                    extents = new Extents2d(layerInfo.ExGeographicBoundingBox.MinX, layerInfo.ExGeographicBoundingBox.MinY, layerInfo.ExGeographicBoundingBox.MaxX, layerInfo.ExGeographicBoundingBox.MaxY);
                    return true;
                }
                // Otherwise the first valid entry among the layer's own bounding boxes is used.
                foreach (ZwMapBoundingBoxManaged bbox in layerInfo.BoundingBoxes)
                {
                    if (bbox.IsValid())
                    {
                        crs = bbox.Crs;
                        extents = new Extents2d(bbox.Rect.MinX, bbox.Rect.MinY, bbox.Rect.MaxX, bbox.Rect.MaxY);
                        return true;
                    }
                }
                // The first WMS layer whose name matches ends the search, so a match with no
                // usable box returns false without checking other layers or the tile layers.
                return false;
            }

            // Takes the CRS of the named tile matrix set's valid bounding box; stays empty if no
            // set matches or its box is missing or invalid.
            string tilingCrs = "";
            foreach (KeyValuePair<string, ZwMapTileMatrixSetManaged> tileSet in xmlContent.TileMatrixSets)
            {
                if (tileSet.Key != tileMatrixSetName)
                {
                    continue;
                }
                ZwMapBoundingBoxManaged bbox = tileSet.Value.GetBBox();
                if (null != bbox && bbox.IsValid())
                {
                    tilingCrs = bbox.Crs;
                }
            }

            // For each matching tile layer there are three fallbacks, in order: a box already in
            // the tiling CRS, any box that transforms into the tiling CRS, then any valid box in
            // its own CRS.
            foreach (ZwMapWMTSTileLayerManaged tileLayer in xmlContent.TileLayers)
            {
                if (tileLayer.Identifier != layerIdentifier)
                {
                    continue;
                }

                foreach (ZwMapBoundingBoxManaged bbox in tileLayer.BoundingBoxes)
                {
                    if (bbox.IsValid() && bbox.Crs == tilingCrs)
                    {
                        crs = bbox.Crs;
                        extents = new Extents2d(bbox.Rect.MinX, bbox.Rect.MinY, bbox.Rect.MaxX, bbox.Rect.MaxY);
                        return true;
                    }
                }
                foreach (ZwMapBoundingBoxManaged bbox in tileLayer.BoundingBoxes)
                {
                    // Target box in the tiling CRS with an empty rectangle, filled by the
                    // transform.
                    ZwMapBoundingBoxManaged newBbox = new ZwMapBoundingBoxManaged(tilingCrs, new ZwMapRectangleManaged());
                    if (ZwMapServiceUtilityManaged.TransformBoundingBox(bbox, ref newBbox) && newBbox.IsValid())
                    {
                        crs = newBbox.Crs;
                        extents = new Extents2d(newBbox.Rect.MinX, newBbox.Rect.MinY, newBbox.Rect.MaxX, newBbox.Rect.MaxY);
                        return true;
                    }
                }
                // Last resort: the extent is reported in the box's own CRS, which may differ from
                // the tiling CRS.
                foreach (ZwMapBoundingBoxManaged bbox in tileLayer.BoundingBoxes)
                {
                    if (bbox.IsValid())
                    {
                        crs = bbox.Crs;
                        extents = new Extents2d(bbox.Rect.MinX, bbox.Rect.MinY, bbox.Rect.MaxX, bbox.Rect.MaxY);
                        return true;
                    }
                }
            }

            // Reached when no tile layer matches, or when no matching tile layer gives a usable
            // box.
            return false;
        }

        /// <summary>
        /// async void, so callers cannot await it; results arrive through property change
        /// notifications. Without reload, a map that has already been loaded, or is loading or
        /// failed, is not fetched again.
        /// </summary>
        public async void LoadMetaData(bool reload = false)
        {
            // Cached path: the parent is only re-synced. A map still loading leaves import
            // disabled, because only kLoadComplete enables it.
            if (!reload && LoadStatus != LoadState.kUnload)
            {
                ParentVM.IsImportEnable = (LoadStatus == LoadState.kLoadComplete);
                ParentVM.IsTiandituMap = IsTianditu;
                return;
            }

            // Marked as loading before the background work starts, so a second call meanwhile
            // takes the cached path instead of starting another download.
            LoadStatus = LoadState.kOnLoading;
            ParentVM.IsImportEnable = false;
            // 异步线程内禁用数据库读写
            if (!await Task.Run(() =>
            {
                // XYZ tiles get no capabilities lookup: the CRS is fixed to EPSG:900913 with the
                // full square Web Mercator extent, ±20037508.3427892 on both axes.
                if (MapInfo.Type == "XYZ")
                {
                    CoordinateText = ("EPSG:900913");
                    Extent = new Extents2d(-20037508.3427892, -20037508.3427892, 20037508.3427892, 20037508.3427892);
                    return true;
                }

                string url = MapInfo.Url;
                // The token is added as the "tk" query parameter only when the service needs one
                // and a non-empty token is set.
                if (MapInfo.NeedToken && 0 < MapInfo.Token.Length)
                {
                    ZwMapServiceUtilityManaged.UrlAddQueryParam(ref url, "tk", MapInfo.Token);
                }

                ZwDownloadInfoManaged downloadInfo = new ZwDownloadInfoManaged();
                downloadInfo.Url = url;
                downloadInfo.ProxyUrl = "";
                downloadInfo.ProxyPort = -1;
                downloadInfo.ProxyUserName = "";
                // Starts with no proxy; the system proxy replaces these values only when the query
                // succeeds, the proxy is enabled, the host is non-empty and the port is positive.
                downloadInfo.ProxyPassword = "";
                {
                    bool enabled = false;
                    string proxyHost = "";
                    int proxyPort = -1;
                    string userName = "";
                    string password = "";
                    if (ZwMapServiceUtilityManaged.ZwGetNetworkProxy(ref enabled, ref proxyHost, ref proxyPort, ref userName, ref password))
                    {
                        if (enabled && !string.IsNullOrEmpty(proxyHost) && 0 < proxyPort)
                        {
                            downloadInfo.ProxyUrl = proxyHost;
                            downloadInfo.ProxyPort = proxyPort;
                            downloadInfo.ProxyUserName = userName;
                            downloadInfo.ProxyPassword = password;
                        }
                    }
                }
                ZwWMSCapabilitiesContentManaged xmlContent = new ZwWMSCapabilitiesContentManaged();
                {
                    // The reload flag is passed on to the download; if the download or parsing
                    // fails, the CRS becomes "Unknown" and every edge of the extent becomes NaN.
                    if (!ZwWMSCapabilitiesManaged.DownloadAndParseUrl(downloadInfo, ref xmlContent, true, reload))
                    {
                        CoordinateText = ("Unknown");
                        Extent = new Extents2d(double.NaN, double.NaN, double.NaN, double.NaN);
                        return false;
                    }

                    string layerIdentifier = MapInfo.LayerIdentifier;
                    string tileMatrixSet = MapInfo.TileMatrixSetName;
                    string crs = "";
                    Extents2d extent = new Extents2d();
                    if (GetXmlContentInfo(xmlContent, layerIdentifier, tileMatrixSet, ref crs, ref extent))
                    {
                        CoordinateText = (crs);
                        Extent = (extent);
                        return true;
                    }
                    else
                    {
                        CoordinateText = ("Unknown");
                        Extent = new Extents2d(double.NaN, double.NaN, double.NaN, double.NaN);
                        return false;
                    }
                }
            }))
            {
                LoadStatus = LoadState.kLoadFail;
            }
            else
            {
                LoadStatus = LoadState.kLoadComplete;
            }
            // The user may have selected another map while this one loaded, so the parent's flags
            // are updated only if this map is still the selected one.
            if (ParentVM.SelectedMap == this)
            {
                ParentVM.IsImportEnable = (LoadStatus == LoadState.kLoadComplete);
                ParentVM.IsTiandituMap = IsTianditu;
            }
        }

        /// <summary>
        /// kUnload is 0, the default value of the field, so each new instance starts unloaded and
        /// its first LoadMetaData call does a real load.
        /// </summary>
        public enum LoadState
        {
            kUnload = 0,
            kLoadComplete = 1,
            kOnLoading = 2,
            kLoadFail = 3
        }
    }
}
