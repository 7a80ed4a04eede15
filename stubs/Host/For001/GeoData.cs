// Stand-in for the host: the geolocation object of a drawing and the drawing's online map layers
// (called members only). They live in the named-objects dictionary and are kept in the drawing
// file. The transforms of GeoLocationData are in the GIS library stand-in (stubs/ZwGeo).
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum CoordinateType
    {
        Local,
        Additional,
    }

    /// <summary>
    /// Places a drawing on the earth: the design point (drawing units) sits at the reference point
    /// (units of CoordinateSystem), drawing north is NorthDirection, and one drawing unit is
    /// HorizontalUnits long.
    /// </summary>
    public class GeoLocationData : DBObject
    {
        internal const string DictionaryKey = "ZWGIS_GEOGRAPHICDATA";

        /// <summary>Drawing to coordinate-system affine matrix (2 rows of 3), set by UpdateTransformationMatrix.</summary>
        [JsonProperty] public double[] TransformationMatrix { get; set; }

        [JsonProperty] public string CoordinateSystem { get; set; } = "";
        [JsonProperty] public CoordinateType CoordType { get; set; } = CoordinateType.Local;
        [JsonProperty] public ObjectId BlockId { get; set; }
        [JsonProperty] public UnitsValue HorizontalUnits { get; set; } = UnitsValue.Meters;
        [JsonProperty] public UnitsValue VerticalUnits { get; set; } = UnitsValue.Meters;
        [JsonProperty] public Point3d DesignPoint { get; set; } = new Point3d(0, 0, 0);
        [JsonProperty] public Point3d ReferencePoint { get; set; } = new Point3d(0, 0, 0);
        [JsonProperty] public Vector2d NorthDirection { get; set; } = new Vector2d(0, 1);

        /// <summary>The angle from the drawing's Y axis to north, counter-clockwise, in radians.</summary>
        public double NorthDirectionRad => NorthDirection.Angle - Math.PI / 2;

        public double HorizontalUnitsScale => MetersPerUnit(HorizontalUnits);

        public double VerticalUnitsScale => MetersPerUnit(VerticalUnits);

        /// <summary>
        /// The drawing id of the geolocation object, or the null id when the drawing has none.
        /// </summary>
        public static ObjectId GetGeoLocationObjId(Database db)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary dictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                return dictionary.Contains(DictionaryKey) ? dictionary.GetAt(DictionaryKey) : ObjectId.Null;
            }
        }

        /// <summary>Adds the object to the drawing of BlockId, replacing an earlier geolocation.</summary>
        public void postToDb()
        {
            Database db = BlockId.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary dictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (dictionary.Contains(DictionaryKey))
                {
                    trans.GetObject(dictionary.GetAt(DictionaryKey), OpenMode.ForWrite).Erase();
                    dictionary.Remove(DictionaryKey);
                }
                dictionary.SetAt(DictionaryKey, this);
                trans.Commit();
            }
        }

        /// <summary>Takes the object out of its drawing.</summary>
        public void eraseFromDb()
        {
            Database db = Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary dictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (dictionary.Contains(DictionaryKey) && dictionary.GetAt(DictionaryKey) == ObjectId)
                {
                    dictionary.Remove(DictionaryKey);
                }
                trans.Commit();
            }
            Erase();
        }

        private static double MetersPerUnit(UnitsValue units)
        {
            switch (units)
            {
                case UnitsValue.Inches: return 0.0254;
                case UnitsValue.Feet: return 0.3048;
                case UnitsValue.Miles: return 1609.344;
                case UnitsValue.Millimeters: return 0.001;
                case UnitsValue.Centimeters: return 0.01;
                case UnitsValue.Kilometers: return 1000;
                case UnitsValue.Yards: return 0.9144;
                case UnitsValue.Decimeters: return 0.1;
                default: return 1;
            }
        }
    }

    public enum MapLayerType
    {
        Unknown,
        WMS,
        WMTS,
        XYZ,
        Group,
    }

    public enum GISLayerType
    {
        MapLayer,
    }

    /// <summary>One online map of the drawing.</summary>
    public class GISMapLayer : DBObject
    {
        [JsonProperty] public string Name { get; set; } = "";
        [JsonProperty] public bool Visible { get; set; } = true;
        [JsonProperty] public Extents2d MapExtents { get; set; }
        [JsonProperty] public string LayerCRS { get; set; } = "";
        [JsonProperty] public string LayerIdentifier { get; set; } = "";
        [JsonProperty] public string Url { get; set; } = "";
        [JsonProperty] public MapLayerType MapType { get; set; }
        [JsonProperty] public string TileMatrixSet { get; set; } = "";
        [JsonProperty] public string Style { get; set; } = "";
        [JsonProperty] public int MinLevel { get; set; }
        [JsonProperty] public int MaxLevel { get; set; }
        [JsonProperty] public bool IsReverseYAxis { get; set; }
    }

    /// <summary>An ordered group of map layers and groups.</summary>
    public class GISLayerGroup : DBObject
    {
        [JsonProperty] public string Name { get; set; } = "";

        [JsonProperty] public List<ObjectId> ItemIds { get; set; } = new List<ObjectId>();

        /// <summary>The members still in the drawing, in order.</summary>
        public ObjectIdCollection Items
        {
            get
            {
                var items = new ObjectIdCollection();
                foreach (ObjectId id in ItemIds.Where(i => !i.IsNull && !i.IsErased))
                {
                    items.Add(id);
                }
                return items;
            }
        }

        /// <summary>The map layers among the members.</summary>
        public ObjectIdCollection GISLayers
        {
            get
            {
                var layers = new ObjectIdCollection();
                foreach (ObjectId id in Items)
                {
                    if (id.GetObject(OpenMode.ForRead) is GISMapLayer)
                    {
                        layers.Add(id);
                    }
                }
                return layers;
            }
        }

        /// <summary>
        /// Moves the member at from (an index of Items) to the insert position to, counted before
        /// it is taken out.
        /// </summary>
        public void move(int from, int to)
        {
            List<ObjectId> live = ItemIds.Where(i => !i.IsNull && !i.IsErased).ToList();
            if (from < 0 || from >= live.Count || to < 0 || to > live.Count)
            {
                return;
            }
            ObjectId moved = live[from];
            live.Insert(to, moved);
            live.RemoveAt(to < from ? from + 1 : from);
            ItemIds = live;
        }
    }

    public static class GISLayerManager
    {
        internal const string DictionaryKey = "ZWGIS_MAPLAYERS";

        /// <summary>The group holding the drawing's map layers, or the null id when there is none.</summary>
        public static ObjectId getRootGISLayerId(Database db, GISLayerType type)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary dictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                return dictionary.Contains(DictionaryKey) ? dictionary.GetAt(DictionaryKey) : ObjectId.Null;
            }
        }

        /// <summary>The map layer of that name at any depth, or the null id.</summary>
        public static ObjectId getGISLayer(Database db, GISLayerType type, string name)
        {
            ObjectId root = getRootGISLayerId(db, type);
            return root.IsNull ? ObjectId.Null : Find(root, name);
        }

        private static ObjectId Find(ObjectId groupId, string name)
        {
            if (!(groupId.GetObject(OpenMode.ForRead) is GISLayerGroup group))
            {
                return ObjectId.Null;
            }
            foreach (ObjectId id in group.Items)
            {
                DBObject item = id.GetObject(OpenMode.ForRead);
                if (item is GISMapLayer layer && layer.Name == name)
                {
                    return id;
                }
                if (item is GISLayerGroup)
                {
                    ObjectId found = Find(id, name);
                    if (!found.IsNull)
                    {
                        return found;
                    }
                }
            }
            return ObjectId.Null;
        }

        /// <summary>Adds a map layer at the end of the root group (made when missing); false for an empty or used name.</summary>
        public static bool AddMapLayer(Database db, GISMapLayer layer)
        {
            if (string.IsNullOrEmpty(layer.Name) || !getGISLayer(db, GISLayerType.MapLayer, layer.Name).IsNull)
            {
                return false;
            }
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary dictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                GISLayerGroup root;
                if (dictionary.Contains(DictionaryKey))
                {
                    root = (GISLayerGroup)trans.GetObject(dictionary.GetAt(DictionaryKey), OpenMode.ForWrite);
                }
                else
                {
                    root = new GISLayerGroup { Name = "Map layers" };
                    dictionary.SetAt(DictionaryKey, root);
                }
                root.ItemIds.Add(db.AddObject(layer, root.ObjectId));
                trans.Commit();
            }
            return true;
        }
    }
}
