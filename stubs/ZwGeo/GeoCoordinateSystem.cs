// Stand-in for the host's GIS library (ZwGeoManaged): the coordinate-system catalogue and the
// transforms, with the members the plug-in calls. The transforms are done by ProjNET.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using Newtonsoft.Json;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum GeoCSType
    {
        Unknown,
        Geographic,
        Projection,
        Custom,
    }

    public enum GeoCSUnit
    {
        Unknown, Meter, Foot, Inch, IFoot, ClarkeFoot, IInch, Centimeter, Kilometer, Yard, SearsYard, Mile, IYard,
        IMile, Knot, NautM, Lat66, Lat83, Decimeter, Millimeter, Dekameter, Hectometer, GermanMeter, CaGrid,
        ClarkeChain, GunterChain, BenoitChain, SearsChain, ClarkeLink, GunterLink, BenoitLink, SearsLink, Rod,
        Perch, Pole, Furlong, Rood, CapeFoot, Brealey, SearsFoot, GoldCoastFoot, MicroInch, IndianYard, IndianFoot,
        IndianFt37, IndianFt62, IndianFt75, IndianYd37, Decameter, InternationalChain, InternationalLink, Degree,
        Grad, Grade, MapInfo, Mil, Minute, Radian, Second, Decisec, Centisec, Millisec,
    }

    public class GeoEllipsoid
    {
        public GeoEllipsoid(string id, string description, double equatorialRadius, double polarRadius, double flatteningRatio, double eccentricity)
        {
            this.id = id;
            desc = description;
            this.equatorialRadius = equatorialRadius;
            this.polarRadius = polarRadius;
            this.flatteningRatio = flatteningRatio;
            this.eccentricity = eccentricity;
        }

        public string id { get; }
        public string desc { get; }
        public double equatorialRadius { get; }
        public double polarRadius { get; }
        /// <summary>Inverse flattening, as written in a WKT SPHEROID.</summary>
        public double flatteningRatio { get; }
        public double eccentricity { get; }
    }

    public class GeoDatum
    {
        public GeoDatum(string id, string description)
        {
            this.id = id;
            desc = description;
        }

        public string id { get; }
        public string desc { get; }
    }

    public class GeoProjectionParameter
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// One coordinate system, read from its WKT. Systems of the catalogue carry an EPSG code as Id
    /// and Code; others are made from a WKT text.
    /// </summary>
    public class GeoCoordinateSystem
    {
        internal CoordinateSystem ProjCs;

        internal GeoCoordinateSystem(CoordinateSystem system, string code, string catMajor, string alias)
        {
            ProjCs = system;
            Code = code ?? (system.AuthorityCode > 0 ? system.AuthorityCode.ToString(CultureInfo.InvariantCulture) : system.Name);
            Id = Code;
            AuthName = system.AuthorityCode > 0 || code != null ? "EPSG" : "";
            Name = system.Name;
            Alias = alias;
            CatMajor = catMajor ?? "";
            GeographicCoordinateSystem gcs = system as GeographicCoordinateSystem ?? (system as ProjectedCoordinateSystem)?.GeographicCoordinateSystem;
            Type = system is ProjectedCoordinateSystem ? GeoCSType.Projection : GeoCSType.Geographic;
            GeoCSName = gcs.Name;
            Ellipsoid e = gcs.HorizontalDatum.Ellipsoid;
            Ellipsoid = new GeoEllipsoid(e.Name, e.Name, e.SemiMajorAxis, e.SemiMinorAxis, e.InverseFlattening,
                Math.Sqrt(1 - (e.SemiMinorAxis * e.SemiMinorAxis) / (e.SemiMajorAxis * e.SemiMajorAxis)));
            Datum = new GeoDatum(gcs.HorizontalDatum.Name, gcs.HorizontalDatum.Name);
            Primem = gcs.PrimeMeridian.Name;
            PositiveLongitude = gcs.PrimeMeridian.Longitude;
            if (system is ProjectedCoordinateSystem pcs)
            {
                StringUnit = pcs.LinearUnit.Name;
                UnitScale = pcs.LinearUnit.MetersPerUnit;
                ProjectionCode = pcs.Projection.ClassName;
            }
            else
            {
                StringUnit = gcs.AngularUnit.Name;
                UnitScale = gcs.AngularUnit.RadiansPerUnit;
                ProjectionCode = "";
            }
            GeoCSUnit unit;
            Unit = Enum.TryParse(StringUnit.Replace("metre", "Meter").Replace("degree", "Degree"), true, out unit) ? unit : GeoCSUnit.Unknown;
        }

        public string Name { get; }
        public string Code { get; }
        public string Id { get; }
        public string AuthName { get; }
        public string CatMajor { get; }
        public GeoCSType Type { get; }
        public string StringUnit { get; }
        public GeoCSUnit Unit { get; set; }
        public double UnitScale { get; set; }
        public GeoDatum Datum { get; set; }
        public GeoEllipsoid Ellipsoid { get; set; }
        public string Primem { get; set; }
        public double PositiveLongitude { get; set; }
        public string GeoCSName { get; }
        public string ProjectionCode { get; }
        internal string Alias { get; }

        /// <summary>The WKT of the system with the datum, ellipsoid, prime meridian and unit set on it.</summary>
        public string WktRepresentation
        {
            get
            {
                ProjectedCoordinateSystem pcs = ProjCs as ProjectedCoordinateSystem;
                string geog = Wkt.Geographic(GeoCSName, Datum.desc, Ellipsoid.desc, Ellipsoid.equatorialRadius, Ellipsoid.flatteningRatio,
                    Primem, PositiveLongitude, pcs == null ? StringUnit : "degree", pcs == null ? UnitScale : Math.PI / 180);
                if (pcs == null)
                {
                    return geog;
                }
                var parameters = new List<KeyValuePair<string, double>>();
                for (int i = 0; i < pcs.Projection.NumParameters; i++)
                {
                    parameters.Add(new KeyValuePair<string, double>(pcs.Projection.GetParameter(i).Name, pcs.Projection.GetParameter(i).Value));
                }
                return Wkt.Projected(Name, geog, ProjectionCode, parameters, StringUnit, UnitScale);
            }
        }

        public List<GeoProjectionParameter> GetProjectionParameters(bool all)
        {
            var list = new List<GeoProjectionParameter>();
            if (ProjCs is ProjectedCoordinateSystem pcs)
            {
                for (int i = 0; i < pcs.Projection.NumParameters; i++)
                {
                    ProjectionParameter p = pcs.Projection.GetParameter(i);
                    if (all || p.Value != 0)
                    {
                        list.Add(new GeoProjectionParameter { Name = p.Name, Value = p.Value });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Appends the system to CustomCoordinateSystem.json of the configuration folder, the list
        /// of the user's own systems.
        /// </summary>
        public bool AddToCustomCoordinate()
        {
            string path = ZwGeoManaged.ZwGeoConfigFileManaged.GetConfigFileDir() + "CustomCoordinateSystem.json";
            var list = File.Exists(path) ? JsonConvert.DeserializeObject<List<CustomEntry>>(File.ReadAllText(path)) ?? new List<CustomEntry>() : new List<CustomEntry>();
            list.Add(new CustomEntry { Name = Name, Content = WktRepresentation });
            File.WriteAllText(path, JsonConvert.SerializeObject(list, Formatting.Indented));
            return true;
        }

        private class CustomEntry
        {
            public string Name { get; set; }
            public string Content { get; set; }
        }

        /// <summary>
        /// Finds a system by "AUTH:code" (or an OGC URN), by code, by name or alias from the catalogue, or reads a
        /// WKT text. Returns null when nothing matches or the WKT cannot be read.
        /// </summary>
        public static GeoCoordinateSystem Create(string definition)
        {
            if (string.IsNullOrWhiteSpace(definition))
            {
                return null;
            }
            string text = definition.Trim();
            if (text.StartsWith("GEOGCS", StringComparison.OrdinalIgnoreCase) || text.StartsWith("PROJCS", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    CoordinateSystem cs = new CoordinateSystemFactory().CreateFromWkt(text);
                    if (cs is GeographicCoordinateSystem || cs is ProjectedCoordinateSystem)
                    {
                        GeoCoordinateSystem known = cs.AuthorityCode > 0 ? Catalogue.Find(cs.AuthorityCode.ToString(CultureInfo.InvariantCulture)) : null;
                        return known ?? new GeoCoordinateSystem(cs, null, null, null);
                    }
                }
                catch (Exception)
                {
                }
                return null;
            }
            // "EPSG:3857", "urn:ogc:def:crs:EPSG::3857": the code follows the last colon; CRS:84 is
            // WGS 84 in longitude, latitude order.
            if (string.Equals(text, "CRS:84", StringComparison.OrdinalIgnoreCase) || text.EndsWith("OGC:1.3:CRS84", StringComparison.OrdinalIgnoreCase))
            {
                text = "4326";
            }
            int colon = text.LastIndexOf(':');
            if (colon >= 0)
            {
                text = text.Substring(colon + 1);
            }
            return Catalogue.Find(text);
        }

        /// <summary>
        /// The catalogue systems whose area of use holds the point (X longitude, Y latitude).
        /// </summary>
        public static List<GeoCoordinateSystem> CreateAll(Point3d lonLat)
        {
            return Catalogue.Entries.Where(e => e.Contains(lonLat.X, lonLat.Y)).Select(e => e.Create()).ToList();
        }
    }

    /// <summary>
    /// One group of the catalogue.
    /// </summary>
    public class GeoCoordinateSystemCategory
    {
        private readonly List<GeoCoordinateSystem> systems;

        private GeoCoordinateSystemCategory(string name, List<GeoCoordinateSystem> systems)
        {
            Name = name;
            this.systems = systems;
        }

        public string Name { get; }

        public static List<GeoCoordinateSystemCategory> createAll()
        {
            return Catalogue.Entries.GroupBy(e => e.Category)
                .Select(g => new GeoCoordinateSystemCategory(g.Key, g.Select(e => e.Create()).ToList())).ToList();
        }

        public int NumOfCoordinateSystem()
        {
            return systems.Count;
        }

        public GeoCoordinateSystem getCoordinateSystemAt(int index)
        {
            return systems[index];
        }
    }

    /// <summary>
    /// Point transform between two systems given as anything GeoCoordinateSystem.Create reads.
    /// Create gives null for a pair it cannot transform (an unknown system, or one ProjNET cannot
    /// reach), as the plug-in's callers expect.
    /// </summary>
    public class GeoCoordinateSystemTransformer
    {
        private readonly MathTransform transform;

        private GeoCoordinateSystemTransformer(MathTransform transform)
        {
            this.transform = transform;
        }

        public static GeoCoordinateSystemTransformer Create(string source, string target)
        {
            GeoCoordinateSystem src = GeoCoordinateSystem.Create(source);
            GeoCoordinateSystem dst = GeoCoordinateSystem.Create(target);
            if (src == null || dst == null)
            {
                return null;
            }
            try
            {
                return new GeoCoordinateSystemTransformer(new CoordinateTransformationFactory().CreateFromCoordinateSystems(src.ProjCs, dst.ProjCs).MathTransform);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Point3d transformPoint(Point3d point)
        {
            double x = point.X, y = point.Y, z = point.Z;
            transform.Transform(ref x, ref y, ref z);
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
            {
                throw new EvnoTec.ZaldeLix.Runtime.Exception(EvnoTec.ZaldeLix.Runtime.ErrorStatus.InvalidInput, "point outside the coordinate system");
            }
            return new Point3d(x, y, point.Z);
        }
    }

    internal static class Wkt
    {
        private static string N(double v) => v.ToString("R", CultureInfo.InvariantCulture);

        public static string Geographic(string name, string datum, string spheroid, double a, double invF, string primem, double primemLon, string unit, double radiansPerUnit)
        {
            return $"GEOGCS[\"{name}\",DATUM[\"{datum}\",SPHEROID[\"{spheroid}\",{N(a)},{N(invF)}],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"{primem}\",{N(primemLon)}],UNIT[\"{unit}\",{N(radiansPerUnit)}]]";
        }

        public static string Projected(string name, string geog, string projection, IEnumerable<KeyValuePair<string, double>> parameters, string unit, double metersPerUnit)
        {
            string ps = string.Concat(parameters.Select(p => $",PARAMETER[\"{p.Key}\",{N(p.Value)}]"));
            return $"PROJCS[\"{name}\",{geog},PROJECTION[\"{projection}\"]{ps},UNIT[\"{unit}\",{N(metersPerUnit)}]]";
        }
    }

    /// <summary>
    /// The built-in systems: world geographic systems, Web Mercator, the UTM zones of WGS 84,
    /// ETRS89 and NAD83, and the 3-degree Gauss-Kruger zones of CGCS2000, each with its EPSG code
    /// and area of use (longitude and latitude bounds).
    /// </summary>
    internal static class Catalogue
    {
        internal class Entry
        {
            public CoordinateSystem Cs;
            public string Code, Category, Alias;
            public double West, South, East, North;

            /// <summary>A new instance each time, so a caller's changes stay its own.</summary>
            public GeoCoordinateSystem Create() => new GeoCoordinateSystem(Cs, Code, Category, Alias);

            public bool Contains(double lon, double lat) => lon >= West && lon <= East && lat >= South && lat <= North;
        }

        private static List<Entry> entries;

        public static List<Entry> Entries => entries ?? (entries = Build());

        public static GeoCoordinateSystem Find(string key)
        {
            Entry found = Entries.FirstOrDefault(e => e.Code == key)
                ?? Entries.FirstOrDefault(e => string.Equals(e.Cs.Name, key, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(e.Alias, key, StringComparison.OrdinalIgnoreCase));
            return found?.Create();
        }

        private static string Geog(string name, string datum, string spheroid, double a, double invF)
        {
            return Wkt.Geographic(name, datum, spheroid, a, invF, "Greenwich", 0, "degree", Math.PI / 180);
        }

        private static List<Entry> Build()
        {
            var list = new List<Entry>();
            var factory = new CoordinateSystemFactory();
            void Add(int code, string category, string alias, string wkt, double w, double s, double e, double n)
            {
                CoordinateSystem cs = factory.CreateFromWkt(wkt);
                list.Add(new Entry { Cs = cs, Code = code.ToString(CultureInfo.InvariantCulture), Category = category, Alias = alias, West = w, South = s, East = e, North = n });
            }
            string wgs84 = Geog("WGS 84", "WGS_1984", "WGS 84", 6378137, 298.257223563);
            string cgcs2000 = Geog("China Geodetic Coordinate System 2000", "China_2000", "CGCS2000", 6378137, 298.257222101);
            string etrs89 = Geog("ETRS89", "European_Terrestrial_Reference_System_1989", "GRS 1980", 6378137, 298.257222101);
            string nad83 = Geog("NAD83", "North_American_Datum_1983", "GRS 1980", 6378137, 298.257222101);
            Add(4326, "World", "GCS_WGS_1984", wgs84, -180, -90, 180, 90);
            Add(4490, "China", "GCS_China_Geodetic_Coordinate_System_2000", cgcs2000, 73.62, 16.7, 134.77, 53.56);
            Add(4258, "Europe", "GCS_ETRS_1989", etrs89, -16.1, 32.88, 40.18, 84.73);
            Add(4269, "North America", "GCS_North_American_1983", nad83, -172.54, 14.92, -47.74, 86.46);
            Add(3857, "World", "WGS_1984_Web_Mercator_Auxiliary_Sphere",
                Wkt.Projected("WGS 84 / Pseudo-Mercator", wgs84, "Popular Visualisation Pseudo-Mercator", new[]
                {
                    new KeyValuePair<string, double>("latitude_of_origin", 0), new KeyValuePair<string, double>("central_meridian", 0),
                    new KeyValuePair<string, double>("scale_factor", 1), new KeyValuePair<string, double>("false_easting", 0),
                    new KeyValuePair<string, double>("false_northing", 0),
                }, "metre", 1), -180, -85.06, 180, 85.06);
            string Tm(string name, string geog, double centralMeridian, double scale, double falseNorthing)
            {
                return Wkt.Projected(name, geog, "Transverse_Mercator", new[]
                {
                    new KeyValuePair<string, double>("latitude_of_origin", 0), new KeyValuePair<string, double>("central_meridian", centralMeridian),
                    new KeyValuePair<string, double>("scale_factor", scale), new KeyValuePair<string, double>("false_easting", 500000),
                    new KeyValuePair<string, double>("false_northing", falseNorthing),
                }, "metre", 1);
            }
            for (int zone = 1; zone <= 60; zone++)
            {
                double cm = zone * 6 - 183;
                Add(32600 + zone, "UTM WGS 84", $"WGS_1984_UTM_Zone_{zone}N", Tm($"WGS 84 / UTM zone {zone}N", wgs84, cm, 0.9996, 0), cm - 3, 0, cm + 3, 84);
                Add(32700 + zone, "UTM WGS 84", $"WGS_1984_UTM_Zone_{zone}S", Tm($"WGS 84 / UTM zone {zone}S", wgs84, cm, 0.9996, 10000000), cm - 3, -80, cm + 3, 0);
            }
            for (int zone = 28; zone <= 38; zone++)
            {
                double cm = zone * 6 - 183;
                Add(25800 + zone, "Europe", $"ETRS_1989_UTM_Zone_{zone}N", Tm($"ETRS89 / UTM zone {zone}N", etrs89, cm, 0.9996, 0), cm - 3, 32.88, cm + 3, 84.73);
            }
            for (int zone = 1; zone <= 23; zone++)
            {
                double cm = zone * 6 - 183;
                Add(26900 + zone, "North America", $"NAD_1983_UTM_Zone_{zone}N", Tm($"NAD83 / UTM zone {zone}N", nad83, cm, 0.9996, 0), cm - 3, 14.92, cm + 3, 86.46);
            }
            for (int code = 4534; code <= 4554; code++)
            {
                double cm = 75 + 3 * (code - 4534);
                Add(code, "China", $"CGCS2000_3_Degree_GK_CM_{cm}E", Tm($"CGCS2000 / 3-degree Gauss-Kruger CM {cm}E", cgcs2000, cm, 1, 0), cm - 1.5, 16.7, cm + 1.5, 53.56);
            }
            return list;
        }
    }
}
