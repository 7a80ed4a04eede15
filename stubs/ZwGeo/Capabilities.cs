// Stand-in for the host's GIS library (ZwGeoManaged): downloads a WMS or WMTS capabilities
// document from the address the caller gives (through the given proxy) and reads its layers,
// styles, bounding boxes and tile matrix sets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ZwGeoManaged
{
    public static class ZwWMSCapabilitiesManaged
    {
        private static readonly ConcurrentDictionary<string, ZwWMSCapabilitiesContentManaged> cache = new ConcurrentDictionary<string, ZwWMSCapabilitiesContentManaged>();

        public static bool DownloadAndParseUrl(ZwDownloadInfoManaged info, ref ZwWMSCapabilitiesContentManaged content)
        {
            return DownloadAndParseUrl(info, ref content, false, false);
        }

        /// <summary>
        /// Reads the capabilities of info.Url; with useCache an earlier result for the address is
        /// reused unless reload is set. False when the download or the reading fails.
        /// </summary>
        public static bool DownloadAndParseUrl(ZwDownloadInfoManaged info, ref ZwWMSCapabilitiesContentManaged content, bool useCache, bool reload)
        {
            ZwWMSCapabilitiesContentManaged cached;
            if (useCache && !reload && cache.TryGetValue(info.Url, out cached))
            {
                content = cached;
                return true;
            }
            try
            {
                XDocument doc = XDocument.Parse(Download(info, null, null));
                ZwWMSCapabilitiesContentManaged parsed = Parse(doc);
                if (parsed == null)
                {
                    return false;
                }
                cache[info.Url] = parsed;
                content = parsed;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The capabilities of a stored custom service, read once and then reused.</summary>
        public static bool GetCustomServiceParseResult(string serviceUrl, ref ZwWMSCapabilitiesContentManaged content)
        {
            return ReadCustomService(serviceUrl, ref content, false);
        }

        /// <summary>The capabilities of a stored custom service, read again from its address.</summary>
        public static bool RefreshCustomService(string serviceUrl, ref ZwWMSCapabilitiesContentManaged content)
        {
            return ReadCustomService(serviceUrl, ref content, true);
        }

        /// <summary>
        /// Checks that url answers as a service of the given type (WMS, WMTS), or for XYZ that it is
        /// a tile template holding {x}, {y} and {z}. message tells why not.
        /// </summary>
        public static bool VerifyUrlType(ZwDownloadInfoManaged info, string type, ref string message)
        {
            if (type == "XYZ")
            {
                string url = info.Url ?? "";
                bool ok = new[] { "{x}", "{y}", "{z}" }.All(p => url.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0);
                message = ok ? "" : "An XYZ address needs {x}, {y} and {z}.";
                return ok;
            }
            try
            {
                XDocument doc = XDocument.Parse(Download(info, type, null));
                string found = Kind(doc);
                if (found != type)
                {
                    message = found == null ? "The address gives no capabilities document." : "The address is a " + found + " service.";
                    return false;
                }
                message = "";
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        private static bool ReadCustomService(string serviceUrl, ref ZwWMSCapabilitiesContentManaged content, bool reload)
        {
            List<MapCustomServiceInfoManaged> services = null;
            ZwMapServiceIOManaged.ReadCustomServices(ref services);
            MapCustomServiceInfoManaged service = services.FirstOrDefault(s => s.ServiceUrl == serviceUrl);
            if (service == null)
            {
                return false;
            }
            var info = new ZwDownloadInfoManaged { Url = serviceUrl };
            bool enabled = false;
            string host = "", user = "", password = "";
            int port = -1;
            if (ZwMapServiceUtilityManaged.ZwGetNetworkProxy(ref enabled, ref host, ref port, ref user, ref password) && enabled)
            {
                info.ProxyUrl = host;
                info.ProxyPort = port;
                info.ProxyUserName = user;
                info.ProxyPassword = password;
            }
            ZwWMSCapabilitiesContentManaged cached;
            if (!reload && cache.TryGetValue(serviceUrl, out cached))
            {
                content = cached;
                return true;
            }
            try
            {
                XDocument doc = XDocument.Parse(Download(info, service.Type, service));
                ZwWMSCapabilitiesContentManaged parsed = Parse(doc);
                if (parsed == null)
                {
                    return false;
                }
                cache[serviceUrl] = parsed;
                content = parsed;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches the document. An http(s) address without a request gets the GetCapabilities
        /// query of its service type; other addresses (file:) are read as they are.
        /// </summary>
        private static string Download(ZwDownloadInfoManaged info, string type, MapCustomServiceInfoManaged service)
        {
            string url = info.Url;
            var uri = new Uri(url);
            if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && url.IndexOf("request=", StringComparison.OrdinalIgnoreCase) < 0
                && (type == "WMS" || type == "WMTS"))
            {
                ZwMapServiceUtilityManaged.UrlAddQueryParam(ref url, "SERVICE", type);
                ZwMapServiceUtilityManaged.UrlAddQueryParam(ref url, "REQUEST", "GetCapabilities");
                if (!string.IsNullOrEmpty(service?.ServiceVersion) && char.IsDigit(service.ServiceVersion[0]))
                {
                    ZwMapServiceUtilityManaged.UrlAddQueryParam(ref url, "VERSION", service.ServiceVersion);
                }
            }
            WebRequest request = WebRequest.Create(url);
            if (request is HttpWebRequest http)
            {
                if (!string.IsNullOrEmpty(info.ProxyUrl) && info.ProxyPort > 0)
                {
                    http.Proxy = new WebProxy(info.ProxyUrl, info.ProxyPort)
                    {
                        Credentials = string.IsNullOrEmpty(info.ProxyUserName) ? null : new NetworkCredential(info.ProxyUserName, info.ProxyPassword),
                    };
                }
                if (!string.IsNullOrEmpty(service?.UserName))
                {
                    http.Credentials = new NetworkCredential(service.UserName, service.UserPassword);
                }
                http.Timeout = 30000;
            }
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static string Kind(XDocument doc)
        {
            string root = doc.Root?.Name.LocalName;
            if (root == "WMS_Capabilities" || root == "WMT_MS_Capabilities")
            {
                return "WMS";
            }
            if (root == "Capabilities" && doc.Root.Name.NamespaceName.StartsWith("http://www.opengis.net/wmts", StringComparison.Ordinal))
            {
                return "WMTS";
            }
            return null;
        }

        private static IEnumerable<XElement> Children(XElement e, string name) => e.Elements().Where(c => c.Name.LocalName == name);

        private static string Text(XElement e, string name) => Children(e, name).FirstOrDefault()?.Value.Trim() ?? "";

        private static double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>The content of a WMS or WMTS document; null for any other document.</summary>
        internal static ZwWMSCapabilitiesContentManaged Parse(XDocument doc)
        {
            string kind = Kind(doc);
            var content = new ZwWMSCapabilitiesContentManaged();
            if (kind == "WMS")
            {
                bool v130 = doc.Root.Name.LocalName == "WMS_Capabilities";
                XElement capability = Children(doc.Root, "Capability").FirstOrDefault();
                if (capability != null)
                {
                    content.Layers.AddRange(Children(capability, "Layer").Select(l => ParseWmsLayer(l, v130)));
                }
                return content;
            }
            if (kind == "WMTS")
            {
                XElement contents = Children(doc.Root, "Contents").FirstOrDefault();
                if (contents == null)
                {
                    return content;
                }
                foreach (XElement set in Children(contents, "TileMatrixSet"))
                {
                    ZwMapTileMatrixSetManaged matrixSet = ParseTileMatrixSet(set);
                    content.TileMatrixSets[matrixSet.Identifier] = matrixSet;
                }
                content.TileLayers.AddRange(Children(contents, "Layer").Select(ParseWmtsLayer));
                return content;
            }
            return null;
        }

        private static ZwMapWMSLayerManaged ParseWmsLayer(XElement e, bool v130)
        {
            var layer = new ZwMapWMSLayerManaged { Name = Text(e, "Name"), Title = Text(e, "Title") };
            foreach (XElement style in Children(e, "Style"))
            {
                layer.Style.Add(new WMSStyleManaged { Name = Text(style, "Name"), Title = Text(style, "Title") });
            }
            foreach (XElement box in Children(e, "BoundingBox"))
            {
                string crs = (string)box.Attribute("CRS") ?? (string)box.Attribute("SRS") ?? "";
                var rect = new ZwMapRectangleManaged
                {
                    MinX = Number((string)box.Attribute("minx")), MinY = Number((string)box.Attribute("miny")),
                    MaxX = Number((string)box.Attribute("maxx")), MaxY = Number((string)box.Attribute("maxy")),
                };
                // WMS 1.3.0 gives EPSG:4326 boxes in latitude, longitude order.
                if (v130 && crs == "EPSG:4326")
                {
                    rect = new ZwMapRectangleManaged { MinX = rect.MinY, MinY = rect.MinX, MaxX = rect.MaxY, MaxY = rect.MaxX };
                }
                layer.BoundingBoxes.Add(new ZwMapBoundingBoxManaged(crs, rect));
            }
            XElement geo = Children(e, "EX_GeographicBoundingBox").FirstOrDefault();
            XElement latLon = Children(e, "LatLonBoundingBox").FirstOrDefault();
            if (geo != null)
            {
                layer.ExGeographicBoundingBox = new ZwMapRectangleManaged
                {
                    MinX = Number(Text(geo, "westBoundLongitude")), MaxX = Number(Text(geo, "eastBoundLongitude")),
                    MinY = Number(Text(geo, "southBoundLatitude")), MaxY = Number(Text(geo, "northBoundLatitude")),
                };
            }
            else if (latLon != null)
            {
                layer.ExGeographicBoundingBox = new ZwMapRectangleManaged
                {
                    MinX = Number((string)latLon.Attribute("minx")), MinY = Number((string)latLon.Attribute("miny")),
                    MaxX = Number((string)latLon.Attribute("maxx")), MaxY = Number((string)latLon.Attribute("maxy")),
                };
            }
            layer.SubLayers.AddRange(Children(e, "Layer").Select(l => ParseWmsLayer(l, v130)));
            return layer;
        }

        private static ZwMapRectangleManaged Corners(XElement box)
        {
            double[] lower = Text(box, "LowerCorner").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
            double[] upper = Text(box, "UpperCorner").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
            return new ZwMapRectangleManaged { MinX = lower[0], MinY = lower[1], MaxX = upper[0], MaxY = upper[1] };
        }

        private static ZwMapWMTSTileLayerManaged ParseWmtsLayer(XElement e)
        {
            var layer = new ZwMapWMTSTileLayerManaged { Identifier = Text(e, "Identifier"), Title = Text(e, "Title") };
            foreach (XElement box in Children(e, "BoundingBox"))
            {
                layer.BoundingBoxes.Add(new ZwMapBoundingBoxManaged((string)box.Attribute("crs") ?? "", Corners(box)));
            }
            layer.IsBoundingBoxesCredible = layer.BoundingBoxes.Count > 0;
            XElement wgs84 = Children(e, "WGS84BoundingBox").FirstOrDefault();
            if (wgs84 != null && layer.BoundingBoxes.Count == 0)
            {
                layer.BoundingBoxes.Add(new ZwMapBoundingBoxManaged("EPSG:4326", Corners(wgs84)));
            }
            foreach (XElement style in Children(e, "Style"))
            {
                string id = Text(style, "Identifier");
                layer.Styles[id] = new WMTSStyleManaged { Identifier = id, Title = Text(style, "Title"), IsDefault = (string)style.Attribute("isDefault") == "true" };
            }
            foreach (XElement link in Children(e, "TileMatrixSetLink"))
            {
                string set = Text(link, "TileMatrixSet");
                layer.MatrixSetLinks[set] = new TileMatrixSetLinkManaged { TileMatrixSet = set };
            }
            return layer;
        }

        /// <summary>
        /// The set's system and the bounds of its first (coarsest) matrix: the top-left corner and
        /// the matrix size in tiles times the tile size times the pixel size (scale denominator x
        /// 0.28 mm, in units of the system).
        /// </summary>
        private static ZwMapTileMatrixSetManaged ParseTileMatrixSet(XElement e)
        {
            var set = new ZwMapTileMatrixSetManaged { Identifier = Text(e, "Identifier"), Crs = Text(e, "SupportedCRS") };
            XElement matrix = Children(e, "TileMatrix").FirstOrDefault();
            if (matrix == null)
            {
                return set;
            }
            GeoCoordinateSystemInfo crs = GeoCoordinateSystemInfo.Of(set.Crs);
            double[] corner = Text(matrix, "TopLeftCorner").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
            double left = corner[0], top = corner[1];
            if (crs.Geographic && (set.Crs.Contains("EPSG::4326") || set.Crs.Contains("EPSG::4490")))
            {
                // These systems list latitude first.
                left = corner[1];
                top = corner[0];
            }
            double pixel = Number(Text(matrix, "ScaleDenominator")) * 0.00028 / crs.MetersPerUnit;
            double width = Number(Text(matrix, "MatrixWidth")) * Number(Text(matrix, "TileWidth")) * pixel;
            double height = Number(Text(matrix, "MatrixHeight")) * Number(Text(matrix, "TileHeight")) * pixel;
            set.Bounds = new ZwMapRectangleManaged { MinX = left, MinY = top - height, MaxX = left + width, MaxY = top };
            return set;
        }

        private class GeoCoordinateSystemInfo
        {
            public bool Geographic;
            public double MetersPerUnit = 1;

            public static GeoCoordinateSystemInfo Of(string crs)
            {
                var cs = EvnoTec.ZaldeLix.DatabaseServices.GeoCoordinateSystem.Create(crs);
                if (cs != null && cs.Type == EvnoTec.ZaldeLix.DatabaseServices.GeoCSType.Geographic)
                {
                    // One degree of the equator.
                    return new GeoCoordinateSystemInfo { Geographic = true, MetersPerUnit = 2 * Math.PI * cs.Ellipsoid.equatorialRadius / 360 };
                }
                return new GeoCoordinateSystemInfo { MetersPerUnit = cs?.UnitScale ?? 1 };
            }
        }
    }
}
