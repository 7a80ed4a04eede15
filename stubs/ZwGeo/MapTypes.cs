// Stand-in for the host's GIS library (ZwGeoManaged): the map-service data types the plug-in
// calls, with the members it uses.
using System;
using System.Collections.Generic;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using Newtonsoft.Json;

namespace ZwGeoManaged
{
    /// <summary>A rectangle in the units of some coordinate system.</summary>
    public class ZwMapRectangleManaged
    {
        public ZwMapRectangleManaged()
        {
            MinX = MinY = MaxX = MaxY = double.NaN;
        }

        public ZwMapRectangleManaged(Extents2d extents)
            : this(extents.MinPoint, extents.MaxPoint)
        {
        }

        public ZwMapRectangleManaged(Point2d min, Point2d max)
        {
            MinX = min.X;
            MinY = min.Y;
            MaxX = max.X;
            MaxY = max.Y;
        }

        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }

        /// <summary>True when every bound is a number and the minimum lies below the maximum.</summary>
        public bool IsValid()
        {
            return !double.IsNaN(MinX) && !double.IsNaN(MinY) && !double.IsNaN(MaxX) && !double.IsNaN(MaxY)
                && MinX < MaxX && MinY < MaxY;
        }
    }

    /// <summary>A rectangle together with the coordinate system it is given in.</summary>
    public class ZwMapBoundingBoxManaged
    {
        public ZwMapBoundingBoxManaged()
        {
            Crs = "";
            Rect = new ZwMapRectangleManaged();
        }

        public ZwMapBoundingBoxManaged(string crs, ZwMapRectangleManaged rect)
        {
            Crs = crs ?? "";
            Rect = rect ?? new ZwMapRectangleManaged();
        }

        public string Crs { get; set; }
        public ZwMapRectangleManaged Rect { get; set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Crs) && Rect != null && Rect.IsValid();
        }
    }

    /// <summary>One saved map layer of the favourites or of the built-in maps.</summary>
    public class FavoriteLayerManaged
    {
        public string Name { get; set; } = "";
        public string Type { get; set; } = "";
        public string Url { get; set; } = "";
        public string LayerTitle { get; set; } = "";
        public string LayerIdentifier { get; set; } = "";
        public string Style { get; set; } = "";
        public string TileMatrixSetName { get; set; } = "";
        public int MinLevel { get; set; }
        public int MaxLevel { get; set; } = 18;
        public bool IsReverseYAxis { get; set; }
        public string UserName { get; set; } = "";
        public string UserPassword { get; set; } = "";
        public bool BuiltIn { get; set; }
        public string Description { get; set; } = "";
        public ZwMapBoundingBoxManaged MapExtents { get; set; }
        public bool NeedToken { get; set; }
        public string Token { get; set; } = "";

        /// <summary>The id the layer is known by: XYZ layers by their levels, others by layer, tile matrix set and style.</summary>
        public string GenerateUid()
        {
            return Type == "XYZ"
                ? ZwMapServiceIOManaged.GenerateMapLayerUid(Url, MinLevel, MaxLevel, IsReverseYAxis)
                : ZwMapServiceIOManaged.GenerateMapLayerUid(Url, LayerIdentifier, TileMatrixSetName, Style);
        }

        /// <summary>Imports the layer into the active drawing; false when it cannot be made.</summary>
        public bool ImportToDb()
        {
            MapLayerType type;
            if (!Enum.TryParse(Type, out type) || type == MapLayerType.Unknown || type == MapLayerType.Group)
            {
                return false;
            }
            return ZwMapServiceUtilityManaged.CreateAndImportGISMapLayer(Name, LayerIdentifier, MapExtents ?? new ZwMapBoundingBoxManaged(),
                Url, type, TileMatrixSetName, Style, MinLevel, MaxLevel, IsReverseYAxis);
        }
    }

    /// <summary>A folder of the favourites: sub-folders and layers.</summary>
    public class FavoriteTreeNodeManaged
    {
        public string Name { get; set; } = "";
        public List<FavoriteTreeNodeManaged> ChildrenNodes { get; set; } = new List<FavoriteTreeNodeManaged>();
        public List<FavoriteLayerManaged> FavoriteLayers { get; set; } = new List<FavoriteLayerManaged>();
    }

    /// <summary>A map service the user added (WMS, WMTS or XYZ).</summary>
    public class MapCustomServiceInfoManaged
    {
        public string Type { get; set; } = "Unknown";
        public string ServiceName { get; set; } = "";
        public string ServiceUrl { get; set; } = "";
        public string ServiceVersion { get; set; } = "";
        public string UserName { get; set; } = "";
        public string UserPassword { get; set; } = "";
        public bool IsRevertYAxis { get; set; }
        public int MinLevel { get; set; }
        public int MaxLevel { get; set; } = 18;
        public List<string> ExtraData { get; set; } = new List<string>();
    }

    /// <summary>What to download and through which proxy.</summary>
    public class ZwDownloadInfoManaged
    {
        public string Url { get; set; } = "";
        public string ProxyUrl { get; set; } = "";
        public int ProxyPort { get; set; } = -1;
        public string ProxyUserName { get; set; } = "";
        public string ProxyPassword { get; set; } = "";
    }

    public class WMSStyleManaged
    {
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
    }

    /// <summary>One layer of a WMS capabilities document.</summary>
    public class ZwMapWMSLayerManaged
    {
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public List<ZwMapWMSLayerManaged> SubLayers { get; set; } = new List<ZwMapWMSLayerManaged>();
        public List<WMSStyleManaged> Style { get; set; } = new List<WMSStyleManaged>();
        public List<ZwMapBoundingBoxManaged> BoundingBoxes { get; set; } = new List<ZwMapBoundingBoxManaged>();
        /// <summary>The layer's bounds in longitude and latitude (EPSG:4326).</summary>
        public ZwMapRectangleManaged ExGeographicBoundingBox { get; set; }
    }

    public class TileMatrixSetLinkManaged
    {
        public string TileMatrixSet { get; set; } = "";
    }

    public class WMTSStyleManaged
    {
        public string Identifier { get; set; } = "";
        public string Title { get; set; } = "";
        public bool IsDefault { get; set; }
    }

    /// <summary>One tile layer of a WMTS capabilities document.</summary>
    public class ZwMapWMTSTileLayerManaged
    {
        public string Identifier { get; set; } = "";
        public string Title { get; set; } = "";
        public List<ZwMapBoundingBoxManaged> BoundingBoxes { get; set; } = new List<ZwMapBoundingBoxManaged>();
        /// <summary>False when the bounds were only derived from the WGS 84 box, not given in a system of the layer.</summary>
        public bool IsBoundingBoxesCredible { get; set; }
        public Dictionary<string, TileMatrixSetLinkManaged> MatrixSetLinks { get; set; } = new Dictionary<string, TileMatrixSetLinkManaged>();
        public Dictionary<string, WMTSStyleManaged> Styles { get; set; } = new Dictionary<string, WMTSStyleManaged>();
    }

    /// <summary>A WMTS tile matrix set: its system and the bounds of its top matrix.</summary>
    public class ZwMapTileMatrixSetManaged
    {
        public string Identifier { get; set; } = "";
        public string Crs { get; set; } = "";
        public ZwMapRectangleManaged Bounds { get; set; } = new ZwMapRectangleManaged();

        public ZwMapBoundingBoxManaged GetBBox()
        {
            return new ZwMapBoundingBoxManaged(Crs, Bounds);
        }
    }

    /// <summary>The parsed capabilities of a WMS (Layers) or WMTS (TileLayers, TileMatrixSets) service.</summary>
    public class ZwWMSCapabilitiesContentManaged
    {
        public List<ZwMapWMSLayerManaged> Layers { get; set; } = new List<ZwMapWMSLayerManaged>();
        public List<ZwMapWMTSTileLayerManaged> TileLayers { get; set; } = new List<ZwMapWMTSTileLayerManaged>();
        public Dictionary<string, ZwMapTileMatrixSetManaged> TileMatrixSets { get; set; } = new Dictionary<string, ZwMapTileMatrixSetManaged>();
    }

    public static class ZwGeoExtensions
    {
        /// <summary>The name shown for a service kind.</summary>
        public static string Convert2String(this MapLayerType type)
        {
            return type.ToString();
        }
    }
}
