// Stand-in for the CAD host's drawing database (EvnoTec.ZaldeLix.DatabaseServices): an in-memory database of
// objects with ids and handles, transactions that roll back on abort, and a drawing file that keeps the
// database as JSON (a stand-in drawing file, not DWG). Called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2,
    }

    public enum DwgVersion
    {
        Current = 0,
        Newest = 1,
        AC1009 = 16,
        AC1015 = 23,
        AC1018 = 25,
        AC1021 = 27,
        AC1024 = 29,
        AC1027 = 31,
        AC1032 = 33,
    }

    public enum FileOpenMode
    {
        OpenForReadAndReadShare = 1,
        OpenForReadAndWriteNoShare = 2,
        OpenForReadAndAllShare = 3,
        OpenTryForReadShare = 4,
    }

    [JsonConverter(typeof(HandleConverter))]
    public struct Handle : IComparable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public int CompareTo(Handle other) => Value.CompareTo(other.Value);
        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
        public override bool Equals(object obj) => obj is Handle h && h.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString("X");
    }

    internal class HandleConverter : JsonConverter<Handle>
    {
        public override void WriteJson(JsonWriter writer, Handle value, JsonSerializer serializer) => writer.WriteValue(value.Value);
        public override Handle ReadJson(JsonReader reader, Type objectType, Handle existingValue, bool hasExistingValue, JsonSerializer serializer)
            => new Handle(Convert.ToInt64(reader.Value));
    }

    /// <summary>The id of an object of a database: the database and the object's handle.</summary>
    [JsonConverter(typeof(ObjectIdConverter))]
    public struct ObjectId : IComparable<ObjectId>, IEquatable<ObjectId>
    {
        internal ObjectId(Database database, long handle)
        {
            Database = handle == 0 ? null : database;
            HandleValue = database == null ? 0 : handle;
        }

        internal long HandleValue { get; }
        public Database Database { get; }
        public static ObjectId Null => default(ObjectId);
        public Handle Handle => new Handle(HandleValue);
        public bool IsNull => Database == null;
        internal DBObject Target => Database?.Find(HandleValue);
        public bool IsValid => Target != null;
        public bool IsErased => Target?.IsErased ?? false;
        public bool IsEffectivelyErased => IsErased || (Target?.OwnerId.IsErased ?? false);
        public bool IsResident => IsValid;
        public bool IsWellBehaved => IsValid;
        public long OldId => HandleValue;
        public IntPtr OldIdPtr => new IntPtr(HandleValue);
        public RXClass ObjectClass => Target == null ? null : RXObject.GetClass(Target.GetType());

        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);
        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);

        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            Transaction top = Database.TransactionManager.TopTransaction;
            return top != null ? top.GetObject(this, mode, openErased, forceOpenOnLockedLayer) : Database.Open(this, mode, openErased);
        }

        /// <summary>Opens the object outside a transaction.</summary>
        public DBObject Open(OpenMode mode) => Open(mode, false, false);
        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) =>
            IsNull ? throw new Runtime.Exception(ErrorStatus.NullObjectId) : Database.Open(this, mode, openErased);

        public bool Equals(ObjectId other) => other == this;
        public int CompareTo(ObjectId other) => HandleValue.CompareTo(other.HandleValue);
        public static bool operator ==(ObjectId a, ObjectId b) => a.Database == b.Database && a.HandleValue == b.HandleValue;
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public static bool operator <(ObjectId a, ObjectId b) => a.HandleValue < b.HandleValue;
        public static bool operator >(ObjectId a, ObjectId b) => a.HandleValue > b.HandleValue;
        public override bool Equals(object obj) => obj is ObjectId id && id == this;
        public override int GetHashCode() => HandleValue.GetHashCode();
        public override string ToString() => "(" + HandleValue + ")";
    }

    /// <summary>Writes an id as its handle; reads it back into the database being read.</summary>
    internal class ObjectIdConverter : JsonConverter<ObjectId>
    {
        [ThreadStatic] internal static Database Reading;

        public override void WriteJson(JsonWriter writer, ObjectId value, JsonSerializer serializer) => writer.WriteValue(value.HandleValue);

        public override ObjectId ReadJson(JsonReader reader, Type objectType, ObjectId existingValue, bool hasExistingValue, JsonSerializer serializer)
            => new ObjectId(Reading, reader.Value == null ? 0 : Convert.ToInt64(reader.Value));
    }

    public class ObjectIdCollection : List<ObjectId>, IDisposable
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
        public ObjectIdCollection(IEnumerable<ObjectId> ids) : base(ids) { }
        /// <summary>
        /// Dispose does nothing in this stub; the host's collection releases its native memory when
        /// disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public DBObjectCollection() { }
        public void Dispose() { }
    }

    /// <summary>An object of the database. Fields marked [JsonProperty] are what the drawing file keeps.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DBObject : GraphicsInterface.Drawable, IDisposable
    {
        [JsonProperty] internal long HandleValue;
        [JsonProperty] internal long OwnerHandle;
        [JsonProperty] internal bool Erased;
        [JsonProperty] internal long ExtensionDictionaryHandle;
        [JsonProperty] internal List<TypedValue> XDataValues = new List<TypedValue>();

        internal Database OwnerDatabase;
        internal OpenMode Mode = OpenMode.ForWrite;

        public ObjectId ObjectId => new ObjectId(OwnerDatabase, HandleValue);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(HandleValue);
        public Database Database => OwnerDatabase;
        public ObjectId OwnerId
        {
            get => new ObjectId(OwnerDatabase, OwnerHandle);
            set => OwnerHandle = value.HandleValue;
        }
        public bool IsErased => Erased;
        public bool IsNewObject => OwnerDatabase == null;
        public bool IsWriteEnabled => Mode == OpenMode.ForWrite;
        public bool IsReadEnabled => true;
        public bool IsNotifyEnabled => Mode == OpenMode.ForNotify;
        public bool IsDisposed { get; private set; }
        public bool IsPersistent => OwnerDatabase != null;
        /// <summary>
        /// Always false in this stub; in the host, a proxy object answers true.
        /// </summary>
        public bool IsAProxy => false;
        public bool IsTransactionResident => OwnerDatabase?.TransactionManager.TopTransaction != null;
        /// <summary>The object as the host's COM automation sees it (ZWCAD.CyvovelObject).</summary>
        public object AcadObject => new Host.ComObject(this);

        public ObjectId ExtensionDictionary => new ObjectId(OwnerDatabase, ExtensionDictionaryHandle);

        public void CreateExtensionDictionary()
        {
            if (ExtensionDictionaryHandle != 0 || OwnerDatabase == null) return;
            var dictionary = new DBDictionary();
            ExtensionDictionaryHandle = OwnerDatabase.AddObject(dictionary, ObjectId).HandleValue;
        }

        public ResultBuffer XData
        {
            get => XDataValues.Count == 0 ? null : new ResultBuffer(XDataValues.ToArray());
            set
            {
                // Setting the data of an application replaces only that application's group.
                if (value == null) return;
                var groups = SplitXData(value.AsArray());
                var current = SplitXData(XDataValues.ToArray());
                foreach (var group in groups)
                    current[group.Key] = group.Value;
                XDataValues = current.Where(g => g.Value.Count > 1).SelectMany(g => g.Value).ToList();
            }
        }

        private static Dictionary<string, List<TypedValue>> SplitXData(TypedValue[] values)
        {
            var groups = new Dictionary<string, List<TypedValue>>(StringComparer.OrdinalIgnoreCase);
            List<TypedValue> current = null;
            foreach (TypedValue value in values)
            {
                if (value.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                    groups[(string)value.Value] = current = new List<TypedValue>();
                current?.Add(value);
            }
            return groups;
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            var groups = SplitXData(XDataValues.ToArray());
            return groups.TryGetValue(applicationName, out var group) ? new ResultBuffer(group.ToArray()) : null;
        }

        public void Erase() => Erase(true);

        public virtual void Erase(bool erasing)
        {
            if (OwnerDatabase == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            OwnerDatabase.TransactionManager.TopTransaction?.Snapshot(this);
            Erased = erasing;
            if (erasing) OwnerDatabase.RaiseErased(this);
        }

        public void UpgradeOpen()
        {
            Mode = OpenMode.ForWrite;
            if (OwnerDatabase != null) OwnerDatabase.TransactionManager.TopTransaction?.Snapshot(this);
        }

        public void DowngradeOpen() => Mode = OpenMode.ForRead;
        public void UpgradeFromNotify() => Mode = OpenMode.ForWrite;
        public void DowngradeToNotify(bool wasWritable) => Mode = OpenMode.ForNotify;
        /// <summary>
        /// Close and Cancel do nothing in this stub. In the host they end an Open of the object,
        /// and Cancel also discards the changes made since it was opened.
        /// </summary>
        public void Close() { }
        public void Cancel() { }
        /// <summary>
        /// Both swap flags are ignored in this stub. The host uses them to choose whether extended
        /// data and extension dictionaries are swapped as well.
        /// </summary>
        public void SwapIdWith(ObjectId otherId, bool swapExtendedData, bool swapExtensionDictionary)
        {
            DBObject other = otherId.Target;
            Database db = OwnerDatabase;
            long mine = HandleValue;
            db.Objects[mine] = other;
            db.Objects[other.HandleValue] = this;
            other.HandleValue = mine;
            HandleValue = otherId.HandleValue;
        }

        /// <summary>A copy not in any database, with the same data.</summary>
        public virtual object Clone()
        {
            var copy = (DBObject)DrawingFile.Copy(this, OwnerDatabase, json => JsonConvert.DeserializeObject(json, GetType(), DrawingFile.Settings));
            copy.HandleValue = 0;
            copy.OwnerHandle = 0;
            copy.ExtensionDictionaryHandle = 0;
            copy.OwnerDatabase = null;
            copy.Erased = false;
            copy.AfterClone(this);
            return copy;
        }

        /// <summary>Lets an object whose data holds ids of its database keep them valid in the copy.</summary>
        internal virtual void AfterClone(DBObject source)
        {
            copyDatabase = source.OwnerDatabase;
        }

        internal Database copyDatabase;

        /// <summary>The database the object belongs to, or, for a copy not yet added, the one it came from.</summary>
        internal Database ContextDatabase => OwnerDatabase ?? copyDatabase ?? HostApplicationServices.WorkingDatabase;

        public virtual void CopyFrom(RXObject source)
        {
            var settings = DrawingFile.Settings;
            var keepHandle = HandleValue;
            var keepOwner = OwnerHandle;
            DrawingFile.Copy(source, ContextDatabase, json => { JsonConvert.PopulateObject(json, this, settings); return this; });
            HandleValue = keepHandle;
            OwnerHandle = keepOwner;
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>Called when the object is added to a database.</summary>
        internal virtual void OnAdded() { }

        /// <summary>Drops a contained object's handle when that object leaves the database.</summary>
        internal virtual void ForgetChild(long handle) { }
    }

    public sealed class TransactionManager
    {
        private readonly Database m_database;
        private readonly List<Transaction> m_stack = new List<Transaction>();

        internal TransactionManager(Database database) { m_database = database; }

        public Transaction TopTransaction => m_stack.Count == 0 ? null : m_stack[m_stack.Count - 1];
        public int NumberOfActiveTransactions => m_stack.Count;

        public Transaction StartTransaction()
        {
            var transaction = new Transaction(m_database, this);
            m_stack.Add(transaction);
            return transaction;
        }

        /// <summary>
        /// In this stub an open-close transaction is an ordinary transaction pushed onto the stack,
        /// so it becomes TopTransaction. The host's OpenCloseTransaction stays outside the
        /// transaction manager's stack.
        /// </summary>
        public Transaction StartOpenCloseTransaction() => StartTransaction();

        internal void End(Transaction transaction) => m_stack.Remove(transaction);

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            Transaction top = TopTransaction;
            if (top == null) throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return top.GetObject(id, mode, openErased, forceOpenOnLockedLayer);
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => TopTransaction?.AddNewlyCreatedDBObject(obj, add);
        /// <summary>
        /// These three graphics calls do nothing in this stub, which draws nothing; in the host
        /// they update the display.
        /// </summary>
        public void QueueForGraphicsFlush() { }
        public void FlushGraphics() { }
        public void EnableGraphicsFlush(bool doIt) { }
    }

    /// <summary>
    /// A transaction: objects opened for write are remembered as they were, and Abort (or Dispose without
    /// Commit) puts them back and drops the objects added in it.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Database m_database;
        private readonly TransactionManager m_manager;
        private readonly Dictionary<DBObject, string> m_snapshots = new Dictionary<DBObject, string>();
        private readonly List<DBObject> m_added = new List<DBObject>();
        private bool m_ended;

        internal Transaction(Database database, TransactionManager manager)
        {
            m_database = database;
            m_manager = manager;
        }

        public TransactionManager TransactionManager => m_manager;
        public bool IsDisposed { get; private set; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            DBObject obj = id.Database == null ? throw new Runtime.Exception(ErrorStatus.NullObjectId) : id.Database.Open(id, mode, openErased);
            if (mode == OpenMode.ForWrite)
            {
                if (!forceOpenOnLockedLayer && obj is Entity entity && entity.IsOnLockedLayer())
                    throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
                Snapshot(obj);
            }
            return obj;
        }

        internal void Snapshot(DBObject obj)
        {
            if (m_added.Contains(obj) || m_snapshots.ContainsKey(obj)) return;
            m_snapshots[obj] = JsonConvert.SerializeObject(obj, obj.GetType(), DrawingFile.Settings);
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (!add) return;
            if (obj.OwnerDatabase == null) m_database.AddObject(obj, ObjectId.Null);
            m_added.Add(obj);
        }

        public void Commit()
        {
            if (m_ended) throw new Runtime.Exception(ErrorStatus.InvalidInput, "the transaction has ended");
            m_ended = true;
            Transaction outer = null;
            m_manager.End(this);
            outer = m_manager.TopTransaction;
            if (outer != null)
            {
                // A nested commit hands its undo data to the outer transaction.
                foreach (var snapshot in m_snapshots)
                    if (!outer.m_snapshots.ContainsKey(snapshot.Key) && !outer.m_added.Contains(snapshot.Key))
                        outer.m_snapshots[snapshot.Key] = snapshot.Value;
                outer.m_added.AddRange(m_added);
            }
        }

        public void Abort()
        {
            if (m_ended) return;
            m_ended = true;
            m_manager.End(this);
            Database outer = ObjectIdConverter.Reading;
            ObjectIdConverter.Reading = m_database;
            try
            {
                foreach (var snapshot in m_snapshots)
                {
                    DBObject obj = snapshot.Key;
                    JsonConvert.PopulateObject(snapshot.Value, obj, DrawingFile.Settings);
                }
            }
            finally
            {
                ObjectIdConverter.Reading = outer;
            }
            foreach (DBObject obj in m_added)
                m_database.RemoveObject(obj);
        }

        public void Dispose()
        {
            if (!m_ended) Abort();
            IsDisposed = true;
        }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
        public static HostApplicationServicesCurrent Current { get; } = new HostApplicationServicesCurrent();
    }

    public class HostApplicationServicesCurrent
    {
        /// <summary>Looks the file up as given, then in the folder of the working drawing and the current folder.</summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            // The hint is ignored and no support paths are searched; this stub throws FileNotFound
            // after its two lookups. The host also searches its support file search path.
            if (File.Exists(fileName)) return Path.GetFullPath(fileName);
            string folder = Path.GetDirectoryName(database?.Filename ?? "");
            if (!string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, Path.GetFileName(fileName))))
                return Path.Combine(folder, Path.GetFileName(fileName));
            throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
        }
    }

    public enum FindFileHint
    {
        Default = 0,
        FontFile = 1,
        CompiledShapeFile = 2,
        TrueTypeFontFile = 3,
        EmbeddedImageFile = 4,
        XRefDrawing = 5,
        PatternFile = 6,
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database database) => database.BlockTableRecordId(BlockTableRecord.ModelSpace);
        public static ObjectId GetBlockPaperSpaceId(Database database) => database.BlockTableRecordId(BlockTableRecord.PaperSpace);
        public static ObjectId GetLinetypeContinuousId(Database database) => database.ContinuousLinetype;
        public static bool IsBlockModelSpaceName(string name) => string.Equals(name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase);
        public static bool IsBlockPaperSpaceName(string name) => name != null && name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);

        /// <summary>Throws when the name is not a valid symbol name.</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny("<>/\\\":;?*=`".ToCharArray()) >= 0 || (!allowVerticalBar && name.Contains("|")))
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "invalid symbol name: " + name);
        }

        public static string RepairSymbolName(string name, bool allowVerticalBar)
        {
            var chars = "<>/\\\":;?*=`" + (allowVerticalBar ? "" : "|");
            return new string(name.Select(c => chars.IndexOf(c) >= 0 ? '_' : c).ToArray());
        }
    }

    /// <summary>The drawing file of the stand-in: the database as JSON.</summary>
    internal static class DrawingFile
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new HostTypesBinder(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
        };

        /// <summary>Only types of this assembly are named in a drawing file.</summary>
        private class HostTypesBinder : Newtonsoft.Json.Serialization.ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                Type type = typeof(DrawingFile).Assembly.GetType(typeName);
                if (type == null)
                    throw new JsonSerializationException("not a drawing type: " + typeName);
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }

        /// <summary>Reads the object's drawing-file form back, its ids taken in the given database.</summary>
        internal static object Copy(object source, Database database, Func<string, object> read)
        {
            string json = JsonConvert.SerializeObject(source, source.GetType(), Settings);
            Database outer = ObjectIdConverter.Reading;
            ObjectIdConverter.Reading = database;
            try
            {
                return read(json);
            }
            finally
            {
                ObjectIdConverter.Reading = outer;
            }
        }

        internal class Content
        {
            public string Format = "EvnoTec.ZaldeLix stand-in drawing";
            public long NextHandle;
            public Dictionary<string, long> Header = new Dictionary<string, long>();
            public Dictionary<string, object> Variables = new Dictionary<string, object>();
            public List<DBObject> Objects = new List<DBObject>();
        }
    }
}
