// Stand-in for the objects of a drawing database reached through ObjectIds (EvnoTec.ZaldeLix.DatabaseServices), as
// far as the UI library (002) calls them. Called members only; partial. When the host stand-in's drawing database
// is built, this file gives way to it and 002 needs there: ObjectId.IsNull/IsValid/Database,
// TransactionManager.GetObject, BlockTableRecord.GetEnumerator() returning BlockTableRecordEnumerator and
// BlockReference.BlockTableRecord (DatabaseServices.ForEvnoTec.cs stays).
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite,
        ForNotify
    }

    /// <summary>The id of an object in a database; a null id has no object.</summary>
    public partial struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public Database Database => Target?.Database;
        public bool IsNull => Target == null;
        public bool IsValid => Target != null && !Target.IsErased;

        public bool Equals(ObjectId other) => ReferenceEquals(Target, other.Target);
        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);
        public override int GetHashCode() => Target == null ? 0 : Target.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public partial class Database
    {
        public Database()
        {
            TransactionManager = new TransactionManager(this);
        }

        public TransactionManager TransactionManager { get; }

        /// <summary>Puts obj into this database and returns its id.</summary>
        public ObjectId AddDBObject(DBObject obj)
        {
            obj.Database = this;
            return obj.ObjectId = new ObjectId(obj);
        }
    }

    public partial class TransactionManager
    {
        private readonly Database m_database;

        internal TransactionManager(Database database)
        {
            m_database = database;
        }

        public Transaction StartTransaction() => new Transaction();

        /// <summary>The object of an id of this database.</summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull || id.Database != m_database)
                throw new ArgumentException("The id does not belong to this database.", nameof(id));
            return id.Target;
        }
    }

    public partial class Transaction : IDisposable
    {
        public bool IsAborted { get; private set; }

        public void Abort()
        {
            IsAborted = true;
        }

        public void Dispose()
        {
        }
    }

    public partial class DBObject : IDisposable
    {
        public Database Database { get; internal set; }
        public ObjectId ObjectId { get; internal set; }
        public bool IsErased { get; set; }

        /// <summary>Objects stay in their database; disposing the opened object releases nothing.</summary>
        public void Dispose()
        {
        }
    }

    public partial class BlockTableRecord : DBObject
    {
        private readonly List<ObjectId> m_entities = new List<ObjectId>();

        /// <summary>Adds an entity of the same database to the record.</summary>
        public void AppendEntity(DBObject entity)
        {
            m_entities.Add(entity.ObjectId);
        }

        public BlockTableRecordEnumerator GetEnumerator() => new BlockTableRecordEnumerator(m_entities);
    }

    public partial class BlockTableRecordEnumerator : IEnumerator<ObjectId>
    {
        private readonly IEnumerator<ObjectId> m_inner;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            m_inner = ids.GetEnumerator();
        }

        public ObjectId Current => m_inner.Current;
        object IEnumerator.Current => Current;
        public bool MoveNext() => m_inner.MoveNext();
        public void Reset() => m_inner.Reset();
        public void Dispose() => m_inner.Dispose();
    }

    public partial class BlockReference : DBObject
    {
        public ObjectId BlockTableRecord { get; set; }
    }
}
