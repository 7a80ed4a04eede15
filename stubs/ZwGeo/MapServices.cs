// Stand-in for the host's GIS library (ZwGeoManaged): the map-service stores, settings,
// capabilities downloads and bounding-box transforms the plug-in calls. The stores are JSON files
// of the configuration folder; downloads go only to the address a caller hands in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using Newtonsoft.Json;

namespace ZwGeoManaged
{
    public static class ZwGeoConfigFileManaged
    {
        /// <summary>
        /// The folder of the GIS settings and stores, ending with a separator: ZWGEO_CONFIG_DIR when
        /// set, else ZwGeo under the user's application data.
        /// </summary>
        public static string GetConfigFileDir()
        {
            string dir = Environment.GetEnvironmentVariable("ZWGEO_CONFIG_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZwGeo");
            }
            Directory.CreateDirectory(dir);
            return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }

        internal static T Read<T>(string file) where T : class
        {
            string path = file.Contains(Path.DirectorySeparatorChar) ? file : GetConfigFileDir() + file;
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        internal static void Write(string file, object value)
        {
            string path = file.Contains(Path.DirectorySeparatorChar) ? file : GetConfigFileDir() + file;
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }

    /// <summary>
    /// The stores of built-in maps (BuiltInMaps.json), favourites (MapFavorites.json, exported as
    /// .zwmap files of the same form) and custom services (CustomServices.json).
    /// </summary>
    public static class ZwMapServiceIOManaged
    {
        private const string BuiltInFile = "BuiltInMaps.json";
        private const string FavoritesFile = "MapFavorites.json";
        private const string ServicesFile = "CustomServices.json";

        /// <summary>Every built-in layer, flat; returns "" or the reason the list could not be read.</summary>
        public static string ReadBuiltInMaps(ref List<FavoriteLayerManaged> maps)
        {
            FavoriteTreeNodeManaged root = new FavoriteTreeNodeManaged();
            string error = ReadBuiltInMaps(ref root);
            maps = new List<FavoriteLayerManaged>();
            Collect(root, maps);
            return error;
        }

        /// <summary>The built-in layers as a tree; returns "" or the reason the tree could not be read.</summary>
        public static string ReadBuiltInMaps(ref FavoriteTreeNodeManaged root)
        {
            try
            {
                FavoriteTreeNodeManaged read = ZwGeoConfigFileManaged.Read<FavoriteTreeNodeManaged>(BuiltInFile);
                if (read == null)
                {
                    return ZwGeoConfigFileManaged.GetConfigFileDir() + BuiltInFile + " not found";
                }
                root = read;
                var all = new List<FavoriteLayerManaged>();
                Collect(root, all);
                all.ForEach(l => l.BuiltIn = true);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static bool ReadMapFavorites(ref FavoriteTreeNodeManaged root)
        {
            return ReadMapFavorites(ref root, ZwGeoConfigFileManaged.GetConfigFileDir() + FavoritesFile);
        }

        /// <summary>Reads a favourites file; false when it is missing or cannot be read.</summary>
        public static bool ReadMapFavorites(ref FavoriteTreeNodeManaged root, string file)
        {
            try
            {
                FavoriteTreeNodeManaged read = File.Exists(file) ? JsonConvert.DeserializeObject<FavoriteTreeNodeManaged>(File.ReadAllText(file)) : null;
                if (read == null)
                {
                    return false;
                }
                root = read;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool WriteMapFavorites(FavoriteTreeNodeManaged root)
        {
            ZwGeoConfigFileManaged.Write(FavoritesFile, root);
            return true;
        }

        /// <summary>Writes the stored favourites to another file.</summary>
        public static bool ExportMapFavorites(string file)
        {
            FavoriteTreeNodeManaged root = new FavoriteTreeNodeManaged();
            ReadMapFavorites(ref root);
            File.WriteAllText(file, JsonConvert.SerializeObject(root, Formatting.Indented));
            return true;
        }

        /// <summary>Drops every stored favourite layer with this id; true when one was dropped.</summary>
        public static bool RemoveFavoriteLayer(string uid)
        {
            FavoriteTreeNodeManaged root = new FavoriteTreeNodeManaged();
            if (!ReadMapFavorites(ref root))
            {
                return false;
            }
            if (RemoveLayers(root, uid) == 0)
            {
                return false;
            }
            return WriteMapFavorites(root);
        }

        public static bool ReadCustomServices(ref List<MapCustomServiceInfoManaged> services)
        {
            services = ZwGeoConfigFileManaged.Read<List<MapCustomServiceInfoManaged>>(ServicesFile) ?? new List<MapCustomServiceInfoManaged>();
            return true;
        }

        /// <summary>Stores a service; false when one of that name is already stored.</summary>
        public static bool AddCustomService(MapCustomServiceInfoManaged service)
        {
            List<MapCustomServiceInfoManaged> services = null;
            ReadCustomServices(ref services);
            if (services.Any(s => s.ServiceName == service.ServiceName))
            {
                return false;
            }
            services.Add(service);
            ZwGeoConfigFileManaged.Write(ServicesFile, services);
            return true;
        }

        public static bool RemoveCustomService(string serviceName)
        {
            List<MapCustomServiceInfoManaged> services = null;
            ReadCustomServices(ref services);
            if (services.RemoveAll(s => s.ServiceName == serviceName) == 0)
            {
                return false;
            }
            ZwGeoConfigFileManaged.Write(ServicesFile, services);
            return true;
        }

        public static bool ClearCustomServices()
        {
            ZwGeoConfigFileManaged.Write(ServicesFile, new List<MapCustomServiceInfoManaged>());
            return true;
        }

        /// <summary>Id of a tile (XYZ) layer: its URL, level range and Y direction.</summary>
        public static string GenerateMapLayerUid(string url, int minLevel, int maxLevel, bool isReverseYAxis)
        {
            return Hash("XYZ", url, minLevel.ToString(), maxLevel.ToString(), isReverseYAxis ? "1" : "0");
        }

        /// <summary>Id of a WMS/WMTS layer: its URL, layer, tile matrix set and style.</summary>
        public static string GenerateMapLayerUid(string url, string layer, string tileMatrixSet, string style)
        {
            return Hash("OGC", url, layer, tileMatrixSet, style);
        }

        private static string Hash(params string[] parts)
        {
            using (var md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", parts.Select(p => p ?? ""))));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        private static void Collect(FavoriteTreeNodeManaged node, List<FavoriteLayerManaged> into)
        {
            into.AddRange(node.FavoriteLayers ?? new List<FavoriteLayerManaged>());
            foreach (var child in node.ChildrenNodes ?? new List<FavoriteTreeNodeManaged>())
            {
                Collect(child, into);
            }
        }

        private static int RemoveLayers(FavoriteTreeNodeManaged node, string uid)
        {
            int removed = node.FavoriteLayers?.RemoveAll(l => l.GenerateUid() == uid) ?? 0;
            foreach (var child in node.ChildrenNodes ?? new List<FavoriteTreeNodeManaged>())
            {
                removed += RemoveLayers(child, uid);
            }
            return removed;
        }
    }

    /// <summary>
    /// Settings (ZwMapConfig.json: map settings, dialog settings and the network proxy), URL
    /// helpers, box transforms and the import of map layers into the active drawing.
    /// </summary>
    public static class ZwMapServiceUtilityManaged
    {
        private const string ConfigFile = "ZwMapConfig.json";

        private class Config
        {
            public Dictionary<string, string> Map { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, string> Dialog { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, string> NetworkProxy { get; set; } = new Dictionary<string, string>();
        }

        private static Config Load() => ZwGeoConfigFileManaged.Read<Config>(ConfigFile) ?? new Config();

        public static bool GetZwMapConfig(string key, ref string value)
        {
            string found;
            if (!Load().Map.TryGetValue(key, out found))
            {
                return false;
            }
            value = found;
            return true;
        }

        public static bool SetZwMapConfig(string key, string value)
        {
            Config config = Load();
            config.Map[key] = value;
            ZwGeoConfigFileManaged.Write(ConfigFile, config);
            return true;
        }

        public static bool IsExistsZwMapDialogConfig(string key)
        {
            return Load().Dialog.ContainsKey(key);
        }

        public static bool GetZwMapDialogConfig(string key, ref string value)
        {
            string found;
            if (!Load().Dialog.TryGetValue(key, out found))
            {
                return false;
            }
            value = found;
            return true;
        }

        public static bool SetZwMapDialogConfig(string key, string value)
        {
            Config config = Load();
            config.Dialog[key] = value;
            ZwGeoConfigFileManaged.Write(ConfigFile, config);
            return true;
        }

        /// <summary>
        /// The proxy settings (keys Enabled, Host, Port, UserName, Password); false when none are
        /// stored.
        /// </summary>
        public static bool ZwGetNetworkProxy(ref bool enabled, ref string host, ref int port, ref string userName, ref string password)
        {
            Dictionary<string, string> proxy = Load().NetworkProxy;
            if (proxy.Count == 0)
            {
                return false;
            }
            string text;
            enabled = proxy.TryGetValue("Enabled", out text) && (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
            host = proxy.TryGetValue("Host", out text) ? text : "";
            port = proxy.TryGetValue("Port", out text) && int.TryParse(text, out int p) ? p : -1;
            userName = proxy.TryGetValue("UserName", out text) ? text : "";
            password = proxy.TryGetValue("Password", out text) ? text : "";
            return true;
        }

        /// <summary>Adds key=value to the query of url (replacing an earlier value of key).</summary>
        public static void UrlAddQueryParam(ref string url, string key, string value)
        {
            string pair = Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
            int query = url.IndexOf('?');
            if (query < 0)
            {
                url = url + "?" + pair;
                return;
            }
            var parts = url.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => !p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)).ToList();
            parts.Add(pair);
            url = url.Substring(0, query + 1) + string.Join("&", parts);
        }

        /// <summary>
        /// Transforms src's rectangle into dst.Crs: the edges are sampled and the new rectangle
        /// holds every sampled point that transforms. False when a system is unknown or nothing
        /// transforms.
        /// </summary>
        public static bool TransformBoundingBox(ZwMapBoundingBoxManaged src, ref ZwMapBoundingBoxManaged dst)
        {
            if (src == null || dst == null || src.Rect == null || !src.Rect.IsValid())
            {
                return false;
            }
            GeoCoordinateSystemTransformer transformer = GeoCoordinateSystemTransformer.Create(src.Crs, dst.Crs);
            if (transformer == null)
            {
                return false;
            }
            const int steps = 16;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i <= steps; i++)
            {
                double fx = src.Rect.MinX + (src.Rect.MaxX - src.Rect.MinX) * i / steps;
                double fy = src.Rect.MinY + (src.Rect.MaxY - src.Rect.MinY) * i / steps;
                foreach (var p in new[] { new Point3d(fx, src.Rect.MinY, 0), new Point3d(fx, src.Rect.MaxY, 0), new Point3d(src.Rect.MinX, fy, 0), new Point3d(src.Rect.MaxX, fy, 0) })
                {
                    try
                    {
                        Point3d q = transformer.transformPoint(p);
                        minX = Math.Min(minX, q.X);
                        minY = Math.Min(minY, q.Y);
                        maxX = Math.Max(maxX, q.X);
                        maxY = Math.Max(maxY, q.Y);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (minX > maxX)
            {
                return false;
            }
            dst.Rect = new ZwMapRectangleManaged { MinX = minX, MinY = minY, MaxX = maxX, MaxY = maxY };
            return true;
        }

        /// <summary>
        /// Adds a map layer to the active drawing's map layers; false when the name is empty or
        /// already used.
        /// </summary>
        public static bool CreateAndImportGISMapLayer(string name, string layerIdentifier, ZwMapBoundingBoxManaged extent, string url,
            MapLayerType type, string tileMatrixSet, string style, int minLevel, int maxLevel, bool isReverseYAxis)
        {
            Database db = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            return GISLayerManager.AddMapLayer(db, new GISMapLayer
            {
                Name = name,
                LayerIdentifier = layerIdentifier ?? "",
                Url = url ?? "",
                MapType = type,
                TileMatrixSet = tileMatrixSet ?? "",
                Style = style ?? "",
                MinLevel = minLevel,
                MaxLevel = maxLevel,
                IsReverseYAxis = isReverseYAxis,
                LayerCRS = extent?.Crs ?? "",
                MapExtents = extent != null && extent.Rect != null && extent.Rect.IsValid()
                    ? new Extents2d(extent.Rect.MinX, extent.Rect.MinY, extent.Rect.MaxX, extent.Rect.MaxY)
                    : new Extents2d(),
            });
        }

        /// <summary>
        /// Adds a Tianditu map (WMTS, Web Mercator tiles "w") and, when asked, its annotation layer
        /// (vec: cva, img: cia, ter: cta) taken from the same address.
        /// </summary>
        public static bool CreateAndImportTianditu(string name, string layerIdentifier, string url, bool importAnnotation)
        {
            var world = new ZwMapBoundingBoxManaged("3857", new ZwMapRectangleManaged { MinX = -20037508.342789244, MinY = -20037508.342789244, MaxX = 20037508.342789244, MaxY = 20037508.342789244 });
            if (!CreateAndImportGISMapLayer(name, layerIdentifier, world, url, MapLayerType.WMTS, "w", "default", 1, 18, false))
            {
                return false;
            }
            var annotations = new Dictionary<string, string> { { "vec", "cva" }, { "img", "cia" }, { "ter", "cta" } };
            string annotation;
            if (!importAnnotation || layerIdentifier == null || !annotations.TryGetValue(layerIdentifier, out annotation))
            {
                return true;
            }
            return CreateAndImportGISMapLayer(name + "_" + annotation, annotation, world, url.Replace(layerIdentifier + "_", annotation + "_"),
                MapLayerType.WMTS, "w", "default", 1, 18, false);
        }
    }

    public static class ZwGeoCmdsUtilManaged
    {
        /// <summary>True when the active drawing works in model space.</summary>
        public static bool IsInModelSpace()
        {
            return EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TileMode;
        }

        /// <summary>True when the current view looks straight down the Z axis.</summary>
        public static bool IsTopDownView()
        {
            var editor = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (var view = editor.GetCurrentView())
            {
                Vector3d direction = view.ViewDirection;
                return Math.Abs(direction.X) < 1e-9 && Math.Abs(direction.Y) < 1e-9 && direction.Z > 0;
            }
        }
    }
}
