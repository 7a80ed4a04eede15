/*
 * A view model for a dialog that lists web map layers from the built-in catalog and the user's
 * favorites, and imports the chosen one. The constructor reads both trees from the map service,
 * flattens them into MapList and selects the first entry. It then restores the zoom and annotation
 * options from stored configuration. MapList is a plain list shown through its default
 * ICollectionView: the source type and the search text filter that view, while picking a tree node
 * replaces the list's contents. Import saves the options, creates the layer through the map
 * service and sends "closeOk" to the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ZwGeoManaged;
using System.Windows.Data;
using System.ComponentModel;
using BelbeRio.Model;
using BelbeRio.Extension;
using BelbeRio.Utility;
using BelbeRio.Properties;
using EvnoTec.ZaldeLix.ApplicationServices;

namespace BelbeRio.ViewModel.AddMapWindow
{
    public class AddMapWindowVM : ViewModelBase
    {
        public enum MapSourceType
        {
            eAll,
            eBuiltIn,
            eFavorites
        }

        /// <summary>
        /// Gives each source type its display text. The resource strings are read once, when the
        /// class is first initialized, so a later change of UI culture does not update them.
        /// </summary>
        public static Dictionary<MapSourceType, string> DicMapSourceType2Desc = new Dictionary<MapSourceType, string>
         {
             { MapSourceType.eAll, BelbeRioRes.IDS_ADDGEOMAP_ALL_MAP_TYPE_LOCALNAME },
             { MapSourceType.eBuiltIn, BelbeRioRes.IDS_MAP_BUILT_IN_MAP },
             { MapSourceType.eFavorites, BelbeRioRes.IDS_MAP_FAVORITED_MAP },
         };

        private bool _isTiandituMap;
        private bool _isImportEnable;

        public bool IsTiandituMap
        {
            get { return _isTiandituMap; }
            set
            {
                _isTiandituMap = value;
                RaisePropertyChanged("IsTiandituMap");
            }
        }
        public bool IsImportEnable
        {
            get { return _isImportEnable; }
            set
            {
                _isImportEnable = value;
                RaisePropertyChanged("IsImportEnable");
            }
        }

        private string _searchText;
        private MapSourceType _selectedMapSourceType;
        /// <summary>
        /// 收藏夹地图图层树的根节点
        /// </summary>
        public FavoriteTreeNode FavouriteRootNode
        {
            get;
            set;
        }

        /// <summary>
        /// 内置地图图层树的根节点
        /// </summary>
        public FavoriteTreeNode BuiltinMapRootNode
        { get; set; }
        private FavoriteTreeNode _selectedTreeNode;
        /// <summary>
        /// 选中的图层树节点
        /// 通过选中的图层树节点，获取该节点下的所有图层并显示在地图列表中
        /// </summary>
        public FavoriteTreeNode SelectedTreeNode
        {
            get
            {
                return _selectedTreeNode;
            }
            set
            {
                if (_selectedTreeNode != value)
                {
                    _selectedTreeNode = value;
                    // The list is refilled before the view refreshes because MapList raises no
                    // change events, so the view sees the new entries only after Refresh.
                    RefreshMapList();
                    PlatformMapListView.Refresh();
                    RaisePropertyChanged("SelectedTreeNode");
                }
            }
        }
        /// <summary>
        /// 收藏图元树
        /// </summary>
        public ObservableCollection<FavoriteTreeNode> MapFavoriteList { get; set; } = new ObservableCollection<FavoriteTreeNode>();
        public bool ZoomToMap { get; set; }
        public bool ImportAnnotationMap { get; set; }
        private bool _isNoMapFound;
        public bool IsNoMapFound
        {
            get { return _isNoMapFound; }
            set
            {
                _isNoMapFound = value;
                RaisePropertyChanged("IsNoMapFound");
            }
        }

        public MapSourceType SelectedMapType
        {
            get
            {
                return _selectedMapSourceType;
            }
            set
            {
                // Set returns true only when the value changes, so assigning the current type does
                // not run the filter again.
                if (Set(ref _selectedMapSourceType, value))
                    refreshView();
            }
        }
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (Set(ref _searchText, value))
                    refreshView();
            }
        }
        public RelayCommand TryLoadMapMetaDataCommand { get; }
        public RelayCommand ImportCommand { get; }
        public RelayCommand HelpCommand { get; }
        public RelayCommand ManageFavoritesCommand { get; }

        /// <summary>
        /// WPF returns the same default view for the same collection, so the filter installed in
        /// refreshView stays attached across reads of this property.
        /// </summary>
        public ICollectionView PlatformMapListView => CollectionViewSource.GetDefaultView(MapList);
        public IList<MapViewModel> MapList { get; } = new List<MapViewModel>();

        private MapViewModel _selectedMap;
        public MapViewModel SelectedMap
        {
            get { return _selectedMap; }
            set
            {
                if (Set(ref _selectedMap, value))
                {
                    if (_selectedMap != null)
                    {
                        // Choosing a map starts a metadata load with false, while the retry
                        // command passes true.
                        _selectedMap.LoadMetaData(false);
                        SelectedMap.IsSelected = true;
                    }
                    else
                    {
                        IsTiandituMap = false;
                        IsImportEnable = false;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds MapFavoriteList with the built-in root first and the favorites root second.
        /// InitMapList relies on both root properties being set here.
        /// </summary>
        public void InitTreeView()
        {
            //-----------------------获取内置地图---------------
            MapFavoriteList.Clear();
            FavoriteTreeNodeManaged rootNodeMan = new FavoriteTreeNodeManaged();
            ZwMapServiceIOManaged.ReadBuiltInMaps(ref rootNodeMan);
            BuiltinMapRootNode = Utility.Utility.TreeNodeUnManaged(rootNodeMan, FavoriteTreeNodeType.Root, false, true, false);
            BuiltinMapRootNode.Name = BelbeRioRes.IDS_MAP_BUILT_IN_MAP;//replace title
            BuiltinMapRootNode.IsExpanded = true;
            MapFavoriteList.Add(BuiltinMapRootNode);

            //-------------获取收藏夹地图--------
            FavoriteTreeNodeManaged rootNodeMan2 = new FavoriteTreeNodeManaged();
            ZwMapServiceIOManaged.ReadMapFavorites(ref rootNodeMan2);
            FavouriteRootNode = Utility.Utility.TreeNodeUnManaged(rootNodeMan2, FavoriteTreeNodeType.Root, false, false, false);
            FavouriteRootNode.Name = BelbeRioRes.IDS_MAP_FAVORITE_FOLDER;//replace title
            FavouriteRootNode.IsExpanded = true;
            MapFavoriteList.Add(FavouriteRootNode);
        }


        public AddMapWindowVM(List<FavoriteLayerManaged> favoriteMaps)
        {
            // eAll is the enum's zero value and already the field's default, so this Set finds no
            // change and refreshView does not run. As a result, no filter is installed during
            // construction.
            SelectedMapType = MapSourceType.eAll;
            TryLoadMapMetaDataCommand = new RelayCommand(tryLoadMapMetaData);
            ImportCommand = new RelayCommand(import);
            HelpCommand = new RelayCommand(help);

            // InitTreeView must run first because InitMapList reads the two root nodes it sets.
            InitTreeView();
            InitMapList();    //不依赖ZoomToMap, ImportAnnotationMap

            //ZoomToMap
            string key = "ZWMAPZOOMTOMAP";
            string value = "";
            ZwMapServiceUtilityManaged.GetZwMapConfig(key, ref value);
            // Only the stored text "1" turns zooming on, and any other value leaves it off.
            ZoomToMap = value != null && value == "1";

            //ImportAnnotationMap
            string annotationKey = "IMPORTANNOTATIONLAYER";
            // With no stored dialog setting the option is off. Otherwise it needs both a
            // successful read and the value "1".
            if (!ZwMapServiceUtilityManaged.IsExistsZwMapDialogConfig(annotationKey))
            {
                ImportAnnotationMap = false;
                return;
            }
            string annotationValue = "";
            ImportAnnotationMap = ZwMapServiceUtilityManaged.GetZwMapDialogConfig(annotationKey, ref annotationValue) && "1" == annotationValue;
        }

        private void tryLoadMapMetaData()
        {
            if (SelectedMap != null)
            {
                // Asks the current map for its metadata again, this time with true.
                SelectedMap.LoadMetaData(true);
            }
        }

        private void help()
        {
            Application.InvokeHelp(null, null);
        }
        private void import()
        {
            // With no selection nothing is saved or imported, and no close message is sent.
            if (SelectedMap == null)
                return;

            // The zoom choice is saved on every import, Tianditu or not, before the layer is
            // created.
            string key = "ZWMAPZOOMTOMAP";
            string value = ZoomToMap ? "1" : "0";
            ZwMapServiceUtilityManaged.SetZwMapConfig(key, value);
            if (SelectedMap.IsTianditu)
            {
                // The annotation choice is saved only when a Tianditu map is imported.
                string annotationKey = "IMPORTANNOTATIONLAYER";
                string annotationValue = ImportAnnotationMap ? "1" : "0";
                ZwMapServiceUtilityManaged.SetZwMapDialogConfig(annotationKey, annotationValue);

                string mapUrl = SelectedMap.MapInfo.Url;
                // The token is added as the tk query parameter only when the map requires one and
                // it is not empty.
                if (SelectedMap.MapInfo.NeedToken && SelectedMap.MapInfo.Token.Length > 0)
                {
                    ZwMapServiceUtilityManaged.UrlAddQueryParam(ref mapUrl, "tk", SelectedMap.MapInfo.Token);
                }
                ZwMapServiceUtilityManaged.CreateAndImportTianditu(SelectedMap.MapInfo.Name,
                                                             SelectedMap.MapInfo.LayerIdentifier,
                                                             mapUrl,
                                                             ImportAnnotationMap);
            }
            else
            {
                string name = SelectedMap.MapInfo.Name;
                string layerId = SelectedMap.MapInfo.LayerIdentifier;
                string style = SelectedMap.MapInfo.Style;
                string tileMatrixSet = SelectedMap.MapInfo.TileMatrixSetName;
                // The Type text is compared case-sensitively against WMTS, WMS and XYZ. Any other
                // value, "wmts" included, keeps the enum's default value.
                EvnoTec.ZaldeLix.DatabaseServices.MapLayerType layerType = default(EvnoTec.ZaldeLix.DatabaseServices.MapLayerType);
                if (SelectedMap.MapInfo.Type == "WMTS")
                {
                    layerType = EvnoTec.ZaldeLix.DatabaseServices.MapLayerType.WMTS;
                }
                else if (SelectedMap.MapInfo.Type == "WMS")
                {
                    layerType = EvnoTec.ZaldeLix.DatabaseServices.MapLayerType.WMS;
                }
                else if (SelectedMap.MapInfo.Type == "XYZ")
                {
                    layerType = EvnoTec.ZaldeLix.DatabaseServices.MapLayerType.XYZ;
                }

                string baseCoordinateSys = SelectedMap.CoordinateText;

                string mapUrl = SelectedMap.MapInfo.Url;
                if (SelectedMap.MapInfo.NeedToken && SelectedMap.MapInfo.Token.Length > 0)
                {
                    ZwMapServiceUtilityManaged.UrlAddQueryParam(ref mapUrl, "tk", SelectedMap.MapInfo.Token);
                }

                EvnoTec.ZaldeLix.DatabaseServices.Extents2d modelExtents = SelectedMap.Extent;
                // Pairs the model extent with the map's coordinate system text before both are
                // passed to the layer creation call.
                ZwMapBoundingBoxManaged databaseEntityExtent = new ZwMapBoundingBoxManaged(baseCoordinateSys, new ZwMapRectangleManaged(modelExtents));
                ZwMapServiceUtilityManaged.CreateAndImportGISMapLayer(name,
                                                                layerId,
                                                                databaseEntityExtent,
                                                                mapUrl,
                                                                layerType,
                                                                tileMatrixSet,
                                                                style,
                                                                SelectedMap.MapInfo.MinLevel,
                                                                SelectedMap.MapInfo.MaxLevel,
                                                                SelectedMap.MapInfo.IsReverseYAxis);
            }
            // The second type argument limits delivery to recipients registered with the
            // AddMapWindow view type. The message is sent only after the layer creation call
            // returns.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, BelbeRio.View.AddMapWindow>("closeOk");
        }

        private void refreshView()
        {
            // The lambda reads SelectedMapType and SearchText when it runs, so Refresh applies
            // their current values.
            PlatformMapListView.Filter = e => filterCollectionView((MapViewModel)e);
            PlatformMapListView.Refresh();
            // Moving to the first filtered item decides which map becomes selected below.
            PlatformMapListView.MoveCurrentToFirst();
            // Counting the view enumerates only items that pass the filter. When none pass,
            // SelectedMap is cleared.
            if (PlatformMapListView.Cast<object>().Count() == 0)
            {
                IsNoMapFound = true;
                SelectedMap = null;
                return;
            }
            // For example, with type eBuiltIn and search text "sat", the first built-in map whose
            // name contains "sat" in any letter case becomes the selection and loads its metadata.
            SelectedMap = (MapViewModel)PlatformMapListView.CurrentItem;
            IsNoMapFound = false;
        }
        private bool filterCollectionView(object item)
        {
            var listItem = item as MapViewModel;
            if (listItem != null)
            {
                // An item first needs a source matching the chosen type, where eAll takes both.
                // Then its lower-cased name must contain the lower-cased search text. A null
                // search text lets every item through, and so does an empty one, since every
                // string contains the empty string.
                if (SelectedMapType == MapSourceType.eAll ||
                   (MapSourceType.eBuiltIn == SelectedMapType && listItem.MapInfo.BuiltIn) ||
                   (MapSourceType.eFavorites == SelectedMapType && !listItem.MapInfo.BuiltIn))
                {
                    return SearchText == null || listItem.MapInfo.Name.ToLower().Contains(SearchText.ToLower());
                }
            }
            return false;
        }
        /// <summary>
        /// Appends to MapList without clearing it. RefreshMapList clears first, and InitMapList
        /// runs on the still-empty list. Only nodes carrying a MapLayer become entries. Selecting
        /// the first entry that passes the view filter loads its metadata through the SelectedMap setter.
        /// </summary>
        private void CopyDataToMapList(ObservableCollection<FavoriteTreeNode> allMapLayer)
        {
            //--------把allMapLayer转移到MapList中
            foreach (FavoriteTreeNode node in allMapLayer)
            {
                if (node.MapLayer != null)
                {
                    var mapViewModel = new MapViewModel(node.MapLayer, this);
                    MapList.Add(mapViewModel);
                }
            }
            // When no node carries a layer, the selection is cleared and the no-map flag is set.
            if (MapList.Count == 0)
            {
                IsNoMapFound = true;
                SelectedMap = null;
                return;
            }
            // The predicate is called directly because the view has not yet been refreshed with
            // the new entries. Before refreshView has ever run the filter is null, so the first
            // entry is taken.
            SelectedMap = MapList.FirstOrDefault(m => PlatformMapListView.Filter == null || PlatformMapListView.Filter(m));
            IsNoMapFound = SelectedMap == null;
        }
        /// <summary>
        /// Built-in layers are added before favorites, so at construction the first built-in entry
        /// becomes the selection when there is one.
        /// </summary>
        private void InitMapList()
        {
            var resultMapList = new ObservableCollection<FavoriteTreeNode>();
            ObservableCollection<FavoriteTreeNode> allBuiltinMap = BuiltinMapRootNode.GetAllMapLayer();
            ObservableCollection<FavoriteTreeNode> allFavoriteMap = FavouriteRootNode.GetAllMapLayer();
            resultMapList.AddRange(allBuiltinMap);
            resultMapList.AddRange(allFavoriteMap);

            CopyDataToMapList(resultMapList);
        }
        /// <summary>
        /// Unlike InitMapList, this lists only the layers under the selected tree node. The old
        /// entries are dropped first because CopyDataToMapList only appends.
        /// </summary>
        private void RefreshMapList()
        {
            //-------清空原有listview----
            MapList.Clear();

            //---获取新结果
            var resultMapList = SelectedTreeNode.GetAllMapLayer();
            CopyDataToMapList(resultMapList);
        }
    }
}
