/*
 * Models a tree of map service nodes (server, layer, style and tile matrix set) for XYZ, WMS or
 * WMTS services, where each node points up to its Parent and down through ChildLayerList.
 * FindLayerStyleMatrixSetNode walks up the Parent chain from one node and returns clones of the
 * nearest layer, style and tile matrix set nodes, reprojecting the layer's extent into the tile
 * matrix set's CRS where it can. UID and the != operator both build on that walk. UID caches an
 * identifier made from the service URL plus either level settings or the found node names, while
 * != decides whether the node matches a FavoriteLayerManaged entry. SortBy reorders an
 * ObservableCollection in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BelbeRio.Utility;
using ZwGeoManaged;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;

namespace BelbeRio.Model
{
    // 底图链接数据（xyz,wmts,wms,天地图,图书馆),未导入的数据
    public class BaseMapLinkModel : NotificationObject
    {
        /// <summary>
        /// Backing value for IsLastOne. The setter raises PropertyChanged on every assignment, even
        /// when the value is unchanged, and a parent's ChildLayerList handler rewrites the value on
        /// each list change.
        /// </summary>
        private bool _isLastOne;
        public bool IsLastOne
        {
            get
            {
                return _isLastOne;
            }
            set
            {
                _isLastOne = value;
                this.RaisePropertyChanged("IsLastOne");
            }
        }
    }
    // 底图图层数据
    public class GISMapLayerModel : BaseMapLinkModel
    {
        public string LayerName { get; set; } = "";
        public string LayerIdentifier { get; set; } = "";
        public string LayerCRS { get; set; } = "";
        /// <summary>
        /// This is a public field rather than a property, so changes to it raise no notification.
        /// </summary>
        public bool IsCredibleLayerCRS = true; // 是否可直接使用LayerCRS属性，该属性为底图原始属性，不一定对，对来自图源网址的数据，该属性为图源的临时测试结果
        public bool IsDynamic { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public string OriginalUrl { get; set; } = "";
        public string TemplateUrl { get; set; } = "";
        public string WaterMark { get; set; } = "";
        /// <summary>
        /// The constructor subscribes only to this initial collection. A list assigned later
        /// through the setter, as Clone does, is not watched, so IsLastOne is not kept up to date
        /// for its items.
        /// </summary>
        public ObservableCollection<GISMapLayerModel> ChildLayerList { get; set; } = new ObservableCollection<GISMapLayerModel>();
        private string uid = "";
        public GISMapLayerModel()
        {
            // Runs on every add, remove, move, replace or reset and walks the whole list so that
            // only the final item has IsLastOne true. For example, after a third child is added,
            // items 0 and 1 become false and item 2 becomes true; after that child is removed,
            // item 1 becomes true again.
            ChildLayerList.CollectionChanged += (obj, sender) =>
            {
                for (int i = 0; i < ChildLayerList.Count; i++)
                {
                    if (i == ChildLayerList.Count - 1)
                    {
                        ChildLayerList[i].IsLastOne = true;
                    }
                    else
                    {
                        ChildLayerList[i].IsLastOne = false;
                    }
                }
            };
        }
        public GISMapCustomServiceInfo ServiceInfo { get; set; }
        public GISMapLayerModelType DataType { get; set; }
        public MapLayerType MapType { get; set; }
        public Extents2d MapExtent { get; set; }
        public bool IsImported { get; set; }

        /// <summary>
        /// Built lazily and cached in uid, where an empty string means not yet computed. Map types
        /// or node shapes that produce no value leave it empty, so each later get tries again.
        /// </summary>
        public string UID
        {
            get
            {
                if (string.IsNullOrEmpty(uid))
                {
                    // Resolves the nearest layer, style and tile matrix set nodes. For a Layer
                    // node of a WMTS map this reads ServiceInfo.xmlContentCache, so ServiceInfo
                    // must be set.
                    FindLayerStyleMatrixSetNode(out var layerNode, out var styleNode, out var tileMatrixSetNode);
                    if (MapLayerType.XYZ == MapType)
                    {
                        // The levels are cast to int, so only their integer parts, together with
                        // the service URL and the y-axis direction, are passed to
                        // GenerateMapLayerUid. ServiceInfo must not be null here.
                        int minLevel = (int)ServiceInfo.MinLevel;
                        int maxLevel = (int)ServiceInfo.MaxLevel;
                        bool isReverseYAxis = ServiceInfo.IsReverseYAxis;
                        uid = ZwGeoManaged.ZwMapServiceIOManaged.GenerateMapLayerUid(ServiceInfo.ServiceUrl, minLevel, maxLevel, isReverseYAxis);
                    }
                    else if ((MapLayerType.WMS == MapType || MapLayerType.WMTS == MapType) && layerNode != null)
                    {
                        string title = layerNode.LayerIdentifier;
                        // A missing style or tile matrix set node contributes an empty string, so
                        // a WMS layer with no style still gets an identifier.
                        string style = styleNode == null ? "" : styleNode.LayerName;
                        string tileMatrixSet = tileMatrixSetNode == null ? "" : tileMatrixSetNode.LayerName;
                        uid = ZwGeoManaged.ZwMapServiceIOManaged.GenerateMapLayerUid(ServiceInfo.ServiceUrl, title, tileMatrixSet, style);
                    }
                }
                return uid;
            }
            set
            {
                // Assigning a value overrides the computed one; assigning null or an empty string
                // makes the next get compute it again.
                this.uid = value;
            }
        }
        public int DrawOrder { get; set; }
        public GISMapLayerModel Parent { get; set; }
        public bool IsParent { get; set; }
        /// <summary>
        /// Copies the node's own values but starts with an empty child list. It clones the Parent
        /// chain recursively, so every ancestor in the copy is a new object. ServiceInfo is
        /// assigned as is, the cached uid carries over, and IsExpanded and IsLastOne start at their
        /// defaults.
        /// </summary>
        public GISMapLayerModel Clone()
        {
            if (this == null)
            {
                return null;
            }
            else
            {
                GISMapLayerModel model = new GISMapLayerModel()
                {
                    ServiceInfo = this.ServiceInfo,
                    DataType = this.DataType,
                    LayerName = this.LayerName,
                    LayerIdentifier = this.LayerIdentifier,
                    MapType = this.MapType,
                    LayerCRS = this.LayerCRS,
                    MapExtent = new Extents2d(this.MapExtent.MinPoint, this.MapExtent.MaxPoint),
                    IsCredibleLayerCRS = this.IsCredibleLayerCRS,
                    IsImported = this.IsImported,
                    IsDynamic = this.IsDynamic,
                    IsVisible = this.IsVisible,
                    OriginalUrl = this.OriginalUrl,
                    TemplateUrl = this.TemplateUrl,
                    WaterMark = this.WaterMark,
                    uid = this.uid,
                    DrawOrder = this.DrawOrder,
                    ChildLayerList = new ObservableCollection<GISMapLayerModel>(),
                    Parent = this.Parent == null ? null : this.Parent.Clone(),
                    IsParent = this.IsParent,
                };
                return model;
            }
        }
        /// <summary>
        /// Starts expanded. The setter returns early on an unchanged value, so no redundant
        /// PropertyChanged is raised.
        /// </summary>
        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;
                this.RaisePropertyChanged("IsExpanded");
            }
        }
        /// <summary>
        /// True for a node with an empty child list and false when the list is null; only the child
        /// count is checked, not the node's depth.
        /// </summary>
        public bool IsGrandChildNode
        {
            get
            {
                if (ChildLayerList == null)
                {
                    return false;
                }
                return ChildLayerList.Count == 0;
            }
        }
        /// <summary>
        /// Defined as the negation of != so that both operators share one set of matching rules.
        /// </summary>
        public static bool operator ==(GISMapLayerModel layerModel, FavoriteLayerManaged favoriteMap)
        {
            return !(layerModel != favoriteMap);
        }
        public static bool operator !=(GISMapLayerModel layerModel, FavoriteLayerManaged favoriteMap)
        {
            // The object casts make these null checks use reference comparison instead of calling
            // this operator again, which would recurse.
            if ((object)layerModel == null && (object)favoriteMap == null)
            {
                return false;
            }
            if ((object)layerModel == null || (object)favoriteMap == null)
            {
                return true;
            }
            // Only XYZ, WMS and WMTS nodes can match a favorite; any other MapType counts as
            // different.
            if (MapLayerType.XYZ != layerModel.MapType && MapLayerType.WMS != layerModel.MapType && MapLayerType.WMTS != layerModel.MapType)
            {
                return true;
            }
            // Built-in favorites never match, and a node without ServiceInfo cannot be compared.
            if (favoriteMap.BuiltIn || null == layerModel.ServiceInfo)
            {
                return true;
            }
            // The favorite's Type string must name the same service kind as MapType, for example
            // "WMS" for MapLayerType.WMS.
            if ((MapLayerType.XYZ == layerModel.MapType && "XYZ" != favoriteMap.Type)
                || (MapLayerType.WMS == layerModel.MapType && "WMS" != favoriteMap.Type)
                || (MapLayerType.WMTS == layerModel.MapType && "WMTS" != favoriteMap.Type))
            {
                return true;
            }
            if (layerModel.ServiceInfo.ServiceUrl != favoriteMap.Url
                || layerModel.LayerIdentifier != favoriteMap.LayerIdentifier
                || layerModel.LayerName != favoriteMap.LayerTitle)
            {
                return true;
            }
            if (MapLayerType.XYZ == layerModel.MapType)
            {
                if (layerModel.ServiceInfo.MinLevel != favoriteMap.MinLevel ||
                    layerModel.ServiceInfo.MaxLevel != favoriteMap.MaxLevel ||
                    layerModel.ServiceInfo.IsReverseYAxis != favoriteMap.IsReverseYAxis)
                {
                    return true;
                }
            }
            else if (MapLayerType.WMS == layerModel.MapType)
            {
                // A WMS node needs a resolvable layer node. The style is compared only when a
                // style node was found, so a node with no style above it matches a favorite
                // whatever that favorite's Style is.
                layerModel.FindLayerStyleMatrixSetNode(out var layerNode, out var styleNode, out var tileMatrixSetNode);
                if ((object)layerNode == null)
                {
                    return true;
                }
                if ((object)styleNode != null && styleNode.LayerName != favoriteMap.Style)
                {
                    return true;
                }
            }
            else if (MapLayerType.WMTS == layerModel.MapType)
            {
                layerModel.FindLayerStyleMatrixSetNode(out var layerNode, out var styleNode, out var tileMatrixSetNode);
                // A WMTS node also needs a tile matrix set node whose LayerName equals
                // TileMatrixSetName. For a Layer node, that node exists only when its capabilities
                // link to exactly one matrix set.
                if ((object)layerNode == null || (object)tileMatrixSetNode == null)
                {
                    return true;
                }
                if ((object)styleNode != null && styleNode.LayerName != favoriteMap.Style)
                {
                    return true;
                }
                if (tileMatrixSetNode.LayerName != favoriteMap.TileMatrixSetName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Every result is a clone, so changing a found node's CRS or extent here never touches the
        /// tree. All three outputs start null and stay null for Server nodes and for any DataType
        /// not handled below.
        /// </summary>
        public void FindLayerStyleMatrixSetNode(out GISMapLayerModel layerNode, out GISMapLayerModel styleNode, out GISMapLayerModel tileMatrixSetNode)
        {
            layerNode = null;
            styleNode = null;
            tileMatrixSetNode = null;
            if (GISMapLayerModelType.Server == this.DataType)
            {
                return;
            }
            else if (GISMapLayerModelType.TileMatrixSet == this.DataType)
            {
                tileMatrixSetNode = this.Clone();
                // Starting at this node, the walk goes up through Parent and keeps the first Style
                // and the first Layer it meets, which are the nearest ones.
                for (GISMapLayerModel currentNode = this; currentNode != null; currentNode = currentNode.Parent)
                {
                    if (GISMapLayerModelType.Style == currentNode.DataType && null == styleNode)
                    {
                        styleNode = currentNode.Clone();
                    }
                    else if (GISMapLayerModelType.Layer == currentNode.DataType && null == layerNode)
                    {
                        layerNode = currentNode.Clone();
                    }
                }
                if (layerNode != null && tileMatrixSetNode != null && !layerNode.LayerCRS.Equals(tileMatrixSetNode.LayerCRS))
                {
                    // LayerCRS defaults to an empty string, so an empty value means the layer has
                    // no CRS of its own; it then takes the matrix set's CRS and extent.
                    if (0 >= layerNode.LayerCRS.Length)
                    {
                        layerNode.LayerCRS = tileMatrixSetNode.LayerCRS;
                        layerNode.MapExtent = tileMatrixSetNode.MapExtent;
                    }
                    else
                    {
                        // Otherwise the layer extent is transformed into the matrix set's CRS. If
                        // TransformBoundingBox returns false, the layer node keeps its own CRS and
                        // extent.
                        ZwMapBoundingBoxManaged srcMRect = new ZwMapBoundingBoxManaged() { Crs = layerNode.LayerCRS };
                        srcMRect.Rect.MinX = layerNode.MapExtent.MinPoint.X;
                        srcMRect.Rect.MinY = layerNode.MapExtent.MinPoint.Y;
                        srcMRect.Rect.MaxX = layerNode.MapExtent.MaxPoint.X;
                        srcMRect.Rect.MaxY = layerNode.MapExtent.MaxPoint.Y;
                        ZwMapBoundingBoxManaged desMRect = new ZwMapBoundingBoxManaged();
                        desMRect.Crs = tileMatrixSetNode.LayerCRS;
                        if (ZwMapServiceUtilityManaged.TransformBoundingBox(srcMRect, ref desMRect))
                        {
                            layerNode.LayerCRS = tileMatrixSetNode.LayerCRS;
                            layerNode.MapExtent = new Extents2d(desMRect.Rect.MinX, desMRect.Rect.MinY, desMRect.Rect.MaxX, desMRect.Rect.MaxY);
                        }
                    }
                }
            }
            else if (GISMapLayerModelType.Style == this.DataType)
            {
                styleNode = this.Clone();
                // Stops at the nearest Layer ancestor; a Style node never gets a tile matrix set
                // node.
                for (GISMapLayerModel currentNode = this; currentNode != null; currentNode = currentNode.Parent)
                {
                    if (GISMapLayerModelType.Layer == currentNode.DataType)
                    {
                        layerNode = currentNode.Clone();
                        break;
                    }
                }
            }
            else if (GISMapLayerModelType.Layer == this.DataType)
            {
                layerNode = this.Clone();
                // layerNode is already set from this node, so this walk can only pick up a Style
                // ancestor.
                for (GISMapLayerModel currentNode = this; currentNode != null; currentNode = currentNode.Parent)
                {
                    if (GISMapLayerModelType.Style == currentNode.DataType && null == styleNode)
                    {
                        styleNode = currentNode.Clone();
                    }
                    else if (GISMapLayerModelType.Layer == currentNode.DataType && null == layerNode)
                    {
                        layerNode = currentNode.Clone();
                    }
                }
                // The layer is found by matching its LayerIdentifier against each cached
                // TileLayer's Identifier.
                if (MapLayerType.WMTS == layerNode.MapType)
                {
                    string title = layerNode.LayerIdentifier;
                    foreach (var wmtsLayer in layerNode.ServiceInfo.xmlContentCache.TileLayers)
                    {
                        if (wmtsLayer.Identifier != title)
                        {
                            continue;
                        }
                        else
                        {
                            // A matrix set is chosen only when the layer links to exactly one;
                            // with zero links or several, tileMatrixSetNode stays null.
                            if (1 != wmtsLayer.MatrixSetLinks.Count)
                            {
                                break;
                            }
                            string tileMatrixSetIdentifier = wmtsLayer.MatrixSetLinks.First().Key;
                            if (!layerNode.ServiceInfo.xmlContentCache.TileMatrixSets.ContainsKey(tileMatrixSetIdentifier))
                            {
                                break;
                            }
                            var tileMatrixSet = layerNode.ServiceInfo.xmlContentCache.TileMatrixSets[tileMatrixSetIdentifier];
                            string tileMatrixSetCRS = tileMatrixSet.Crs;
                            // The tile matrix set node is created before the transform, so it is
                            // returned even if the extent cannot be reprojected. In that case, or
                            // when the result is invalid, the layer node keeps its original CRS
                            // and extent.
                            tileMatrixSetNode = new GISMapLayerModel();
                            tileMatrixSetNode.LayerName = tileMatrixSetIdentifier;
                            tileMatrixSetNode.LayerCRS = tileMatrixSetCRS;
                            ZwMapBoundingBoxManaged srcMRect = new ZwMapBoundingBoxManaged() { Crs = layerNode.LayerCRS };
                            srcMRect.Rect.MinX = layerNode.MapExtent.MinPoint.X;
                            srcMRect.Rect.MinY = layerNode.MapExtent.MinPoint.Y;
                            srcMRect.Rect.MaxX = layerNode.MapExtent.MaxPoint.X;
                            srcMRect.Rect.MaxY = layerNode.MapExtent.MaxPoint.Y;
                            ZwMapBoundingBoxManaged desMRect = new ZwMapBoundingBoxManaged();
                            desMRect.Crs = tileMatrixSet.Crs;
                            bool isSuccessed = ZwMapServiceUtilityManaged.TransformBoundingBox(srcMRect, ref desMRect);
                            if (!isSuccessed || !desMRect.IsValid())
                            {
                                break;
                            }
                            layerNode.LayerCRS = tileMatrixSet.Crs;
                            layerNode.MapExtent = new Extents2d(desMRect.Rect.MinX, desMRect.Rect.MinY, desMRect.Rect.MaxX, desMRect.Rect.MaxY);
                            break;
                        }
                    }
                }
            }
        }
    }
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Sorts in place by building an ordered copy, clearing the collection and re-adding the
        /// same items, so observers see one reset followed by one add per item. OrderBy is stable,
        /// so items with equal keys keep their relative order.
        /// </summary>
        public static void SortBy<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector, bool ascending = true)
        {
            var sortedList = ascending
            ? collection.OrderBy(keySelector).ToList()
            : collection.OrderByDescending(keySelector).ToList();
            collection.Clear();
            foreach (var item in sortedList)
            {
                collection.Add(item);
            }
        }
    }
}
