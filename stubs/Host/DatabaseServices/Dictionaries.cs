// Stand-in for the CAD host's dictionaries and data (EvnoTec.ZaldeLix.DatabaseServices): DBDictionary,
// Xrecord, ResultBuffer and TypedValue, kept in the stand-in drawing file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }
        public string Key { get; }
        public ObjectId Value { get; }
        public ObjectId m_value => Value;
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        [JsonProperty] internal List<KeyValuePair<string, long>> Entries = new List<KeyValuePair<string, long>>();
        [JsonProperty] public bool TreatElementsAsHard { get; set; }

        private int IndexOf(string key) => Entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));

        private IEnumerable<KeyValuePair<string, long>> Live =>
            Entries.Where(e => OwnerDatabase?.Find(e.Value) is DBObject o && !o.IsErased);

        public int Count => Live.Count();
        public bool Contains(string key) => Live.Any(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        public bool Contains(ObjectId id) => Live.Any(e => e.Value == id.HandleValue);

        public ObjectId GetAt(string key)
        {
            var entry = Live.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            if (entry.Key == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
            return new ObjectId(OwnerDatabase, entry.Value);
        }

        /// <summary>The id of the entry (read); setting adds or replaces the entry with the object.</summary>
        public object this[string key]
        {
            get => GetAt(key);
            set => SetAt(key, (DBObject)value);
        }

        /// <summary>Adds (or replaces) the entry; a new object is added to the database with this dictionary as owner.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (OwnerDatabase == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            ObjectId id = newValue.OwnerDatabase == null ? OwnerDatabase.AddObject(newValue, ObjectId) : newValue.ObjectId;
            newValue.OwnerId = ObjectId;
            int index = IndexOf(searchKey);
            var entry = new KeyValuePair<string, long>(searchKey, id.HandleValue);
            if (index >= 0) Entries[index] = entry;
            else Entries.Add(entry);
            return id;
        }

        public ObjectId Remove(string key)
        {
            int index = IndexOf(key);
            if (index < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
            long handle = Entries[index].Value;
            Entries.RemoveAt(index);
            return new ObjectId(OwnerDatabase, handle);
        }

        public void Remove(ObjectId id) => Entries.RemoveAll(e => e.Value == id.HandleValue);

        public bool SetName(string oldName, string newName)
        {
            int index = IndexOf(oldName);
            if (index < 0 || Contains(newName)) return false;
            Entries[index] = new KeyValuePair<string, long>(newName, Entries[index].Value);
            return true;
        }

        public string NameAt(ObjectId id) => NameOf(id.HandleValue);
        internal string NameOf(long handle) => Entries.FirstOrDefault(e => e.Value == handle).Key;

        internal override void ForgetChild(long handle) => Entries.RemoveAll(e => e.Value == handle);

        public IEnumerator<DBDictionaryEntry> GetEnumerator() =>
            Live.Select(e => new DBDictionaryEntry(e.Key, new ObjectId(OwnerDatabase, e.Value))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Xrecord : DBObject
    {
        [JsonProperty] internal List<TypedValue> Values = new List<TypedValue>();
        [JsonProperty] public bool XlateReferences { get; set; } = true;

        public ResultBuffer Data
        {
            get => Values.Count == 0 ? null : new ResultBuffer(Values.ToArray());
            set => Values = value == null ? new List<TypedValue>() : value.AsArray().ToList();
        }
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> m_values = new List<TypedValue>();

        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { m_values.AddRange(values); }

        public void Add(TypedValue value) => m_values.Add(value);
        public void Add(object value) => m_values.Add((TypedValue)value);
        public TypedValue[] AsArray() => m_values.ToArray();
        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(m_values);
        IEnumerator<TypedValue> IEnumerable<TypedValue>.GetEnumerator() => m_values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_values.GetEnumerator();
        public void Dispose() { }
        public override string ToString() => "(" + string.Join(",", m_values) + ")";
    }

    public class ResultBufferEnumerator : IEnumerator<TypedValue>
    {
        private readonly List<TypedValue> m_values;
        private int m_index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values) { m_values = values; }

        public TypedValue Current => m_values[m_index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++m_index < m_values.Count;
        public void Reset() => m_index = -1;
        public void Dispose() { }
    }

    /// <summary>A value with its DXF group code; the drawing file keeps the value's kind with it.</summary>
    [JsonConverter(typeof(TypedValueConverter))]
    public struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        public static bool operator ==(TypedValue a, TypedValue b) => a.TypeCode == b.TypeCode && Equals(a.Value, b.Value);
        public static bool operator !=(TypedValue a, TypedValue b) => !(a == b);
        public override bool Equals(object obj) => obj is TypedValue other && other == this;
        public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", TypeCode, Value);
    }

    internal class TypedValueConverter : JsonConverter<TypedValue>
    {
        public override void WriteJson(JsonWriter writer, TypedValue value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Code");
            writer.WriteValue(value.TypeCode);
            if (value.Value != null)
            {
                writer.WritePropertyName("Kind");
                writer.WriteValue(value.Value.GetType().Name);
                writer.WritePropertyName("Value");
                switch (value.Value)
                {
                    case Point3d p: serializer.Serialize(writer, p.ToArray()); break;
                    case Point2d p: serializer.Serialize(writer, p.ToArray()); break;
                    case Vector3d v: serializer.Serialize(writer, v.ToArray()); break;
                    case ObjectId id: writer.WriteValue(id.HandleValue); break;
                    default: writer.WriteValue(value.Value); break;
                }
            }
            writer.WriteEndObject();
        }

        public override TypedValue ReadJson(JsonReader reader, Type objectType, TypedValue existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject json = JObject.Load(reader);
            short code = json.Value<short>("Code");
            string kind = json.Value<string>("Kind");
            JToken token = json["Value"];
            object value;
            switch (kind)
            {
                case null: value = null; break;
                case nameof(Point3d): value = new Point3d(token.ToObject<double[]>()); break;
                case nameof(Point2d): var xy = token.ToObject<double[]>(); value = new Point2d(xy[0], xy[1]); break;
                case nameof(Vector3d): var v = token.ToObject<double[]>(); value = new Vector3d(v[0], v[1], v[2]); break;
                case nameof(ObjectId): value = new ObjectId(ObjectIdConverter.Reading, token.Value<long>()); break;
                case nameof(Int16): value = token.Value<short>(); break;
                case nameof(Int32): value = token.Value<int>(); break;
                case nameof(Int64): value = token.Value<long>(); break;
                case nameof(Double): value = token.Value<double>(); break;
                case nameof(Byte): value = token.Value<byte>(); break;
                case nameof(Boolean): value = token.Value<bool>(); break;
                default: value = token.Value<string>(); break;
            }
            return new TypedValue(code, value);
        }
    }

    public enum DxfCode
    {
        Invalid = -9999,
        XDictionary = -6,
        PReactors = -5,
        Operator = -4,
        XDataStart = -3,
        FirstEntityId = -2,
        HeaderId = -2,
        End = -1,
        Start = 0,
        Text = 1,
        XRefPath = 1,
        AttributeTag = 2,
        ShapeName = 2,
        BlockName = 2,
        SymbolTableName = 2,
        MlineStyleName = 2,
        SymbolTableRecordName = 2,
        Description = 3,
        TextFontFile = 3,
        AttributePrompt = 3,
        LinetypeProse = 3,
        DimStyleName = 3,
        DimPostString = 3,
        CLShapeName = 4,
        DimensionAlternativePrefixSuffix = 4,
        TextBigFontFile = 4,
        SymbolTableRecordComments = 4,
        Handle = 5,
        DimensionBlock = 5,
        LinetypeName = 6,
        DimBlk1 = 6,
        DimBlk2 = 7,
        TextStyleName = 7,
        LayerName = 8,
        CLShapeText = 9,
        XCoordinate = 10,
        YCoordinate = 20,
        ZCoordinate = 30,
        Elevation = 38,
        Thickness = 39,
        Real = 40,
        TxtSize = 40,
        ViewportHeight = 40,
        TxtStyleXScale = 41,
        ViewWidth = 41,
        ViewportAspect = 41,
        TxtStylePSize = 42,
        ViewLensLength = 42,
        ViewFrontClip = 43,
        ViewBackClip = 44,
        ShapeXOffset = 44,
        ViewHeight = 45,
        ShapeYOffset = 45,
        ShapeScale = 46,
        PixelScale = 47,
        LinetypeScale = 48,
        DashLength = 49,
        MlineOffset = 49,
        LinetypeElement = 49,
        Angle = 50,
        ViewportSnapAngle = 50,
        ViewportTwist = 51,
        Visibility = 60,
        LayerLinetype = 61,
        Color = 62,
        HasSubentities = 66,
        ViewportVisibility = 67,
        ViewportActive = 68,
        ViewportNumber = 69,
        Int16 = 70,
        ViewMode = 71,
        TxtStyleFlags = 71,
        RegAppFlags = 71,
        CircleSides = 72,
        LinetypeAlign = 72,
        ViewportZoom = 73,
        LinetypePdc = 73,
        ViewportIcon = 74,
        ViewportSnap = 75,
        ViewportGrid = 76,
        ViewportSnapStyle = 77,
        ViewportSnapPair = 78,
        Int32 = 90,
        Subclass = 100,
        EmbeddedObjectStart = 101,
        ControlString = 102,
        DimVarHandle = 105,
        UcsOrg = 110,
        UcsOrientationX = 111,
        UcsOrientationY = 112,
        XReal = 140,
        ViewBrightness = 141,
        ViewContrast = 142,
        Int64 = 160,
        XInt16 = 170,
        NormalX = 210,
        NormalY = 220,
        NormalZ = 230,
        XXInt16 = 270,
        Int8 = 280,
        RenderMode = 281,
        Bool = 290,
        XTextString = 300,
        BinaryChunk = 310,
        ArbitraryHandle = 320,
        SoftPointerId = 330,
        HardPointerId = 340,
        SoftOwnershipId = 350,
        HardOwnershipId = 360,
        LineWeight = 370,
        PlotStyleNameType = 380,
        PlotStyleNameId = 390,
        ExtendedInt16 = 400,
        LayoutName = 410,
        ColorRgb = 420,
        ColorName = 430,
        Alpha = 440,
        GradientObjType = 450,
        GradientPatType = 451,
        GradientTintType = 452,
        GradientColCount = 453,
        GradientAngle = 460,
        GradientShift = 461,
        GradientTintVal = 462,
        GradientColVal = 463,
        GradientName = 470,
        Comment = 999,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataControlString = 1002,
        ExtendedDataLayerName = 1003,
        ExtendedDataBinaryChunk = 1004,
        ExtendedDataHandle = 1005,
        ExtendedDataXCoordinate = 1010,
        ExtendedDataWorldXCoordinate = 1011,
        ExtendedDataWorldXDisp = 1012,
        ExtendedDataWorldXDir = 1013,
        ExtendedDataYCoordinate = 1020,
        ExtendedDataWorldYCoordinate = 1021,
        ExtendedDataWorldYDisp = 1022,
        ExtendedDataWorldYDir = 1023,
        ExtendedDataZCoordinate = 1030,
        ExtendedDataWorldZCoordinate = 1031,
        ExtendedDataWorldZDisp = 1032,
        ExtendedDataWorldZDir = 1033,
        ExtendedDataReal = 1040,
        ExtendedDataDist = 1041,
        ExtendedDataScale = 1042,
        ExtendedDataInteger16 = 1070,
        ExtendedDataInteger32 = 1071,
        BlockVisibility = 60,
        BlockIsAttributesFollowing = 66,
    }
}
