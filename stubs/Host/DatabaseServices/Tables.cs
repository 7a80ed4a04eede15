// Stand-in for the CAD host's symbol tables (EvnoTec.ZaldeLix.DatabaseServices): block, layer, text style,
// linetype, registered application, dimension style, view, viewport and UCS tables with their records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        [JsonProperty] internal List<long> Records = new List<long>();

        public bool IncludingErased { get; set; }

        private IEnumerable<SymbolTableRecord> Live =>
            Records.Select(h => OwnerDatabase?.Find(h) as SymbolTableRecord).Where(r => r != null && (IncludingErased || !r.IsErased));

        public ObjectId this[string key]
        {
            get
            {
                SymbolTableRecord record = Live.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
                if (record == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
                return record.ObjectId;
            }
        }

        public bool Has(string key) => Live.Any(r => !r.IsErased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
        public bool Has(ObjectId id) => Records.Contains(id.HandleValue) && !id.IsErased;

        public ObjectId Add(SymbolTableRecord value)
        {
            if (string.IsNullOrEmpty(value.Name)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "a record needs a name");
            if (Has(value.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, value.Name);
            ObjectId id = OwnerDatabase.AddObject(value, ObjectId);
            Records.Add(id.HandleValue);
            return id;
        }

        internal override void ForgetChild(long handle) => Records.Remove(handle);

        public IEnumerator<ObjectId> GetEnumerator() => Live.Select(r => r.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class SymbolTableRecord : DBObject
    {
        [JsonProperty] private string m_name;

        public string Name
        {
            get => m_name;
            set
            {
                if (OwnerDatabase != null && OwnerId.Target is SymbolTable table && !string.Equals(value, m_name, StringComparison.OrdinalIgnoreCase) && table.Has(value))
                    throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, value);
                m_name = value;
            }
        }

        public bool IsDependent => m_name != null && m_name.Contains("|");
        public bool IsResolved => true;
    }

    public class BlockTable : SymbolTable { }

    public class LayerTable : SymbolTable
    {
        public void GenerateUsageData() { }
    }

    public class TextStyleTable : SymbolTable { }
    public class LinetypeTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class DimStyleTable : SymbolTable { }
    public class ViewTable : SymbolTable { }
    public class ViewportTable : SymbolTable { }
    public class UcsTable : SymbolTable { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        [JsonProperty] internal List<long> Entities = new List<long>();
        [JsonProperty] internal long LayoutHandle;
        [JsonProperty] internal long DrawOrderHandle;
        [JsonProperty] public Point3d Origin { get; set; }
        [JsonProperty] public bool Explodable { get; set; } = true;
        [JsonProperty] public string Comments { get; set; } = "";
        [JsonProperty] public string PathName { get; set; } = "";
        [JsonProperty] public UnitsValue Units { get; set; }
        [JsonProperty] public BlockScaling BlockScaling { get; set; }

        public bool IncludingErased { get; set; }
        public bool IsLayout => LayoutHandle != 0;
        public bool IsAnonymous => Name != null && Name.StartsWith("*") && !IsLayout;
        public bool IsFromExternalReference => !string.IsNullOrEmpty(PathName);
        public bool IsFromOverlayReference => false;
        public bool IsDynamicBlock => false;
        public bool HasAttributeDefinitions => Entities.Any(h => OwnerDatabase?.Find(h) is AttributeDefinition a && !a.IsErased);
        public bool IsAProxyBlock => false;
        public XrefStatus XrefStatus => IsFromExternalReference ? XrefStatus.Resolved : XrefStatus.NotAnXref;

        public ObjectId LayoutId
        {
            get => new ObjectId(ContextDatabase, LayoutHandle);
            set => LayoutHandle = value.HandleValue;
        }

        public ObjectId DrawOrderTableId
        {
            get
            {
                if (DrawOrderHandle == 0 && OwnerDatabase != null)
                {
                    CreateExtensionDictionary();
                    var dictionary = (DBDictionary)ExtensionDictionary.Target;
                    DrawOrderHandle = dictionary.SetAt("ACAD_SORTENTS", new DrawOrderTable { BlockHandle = HandleValue }).HandleValue;
                }
                return new ObjectId(OwnerDatabase, DrawOrderHandle);
            }
        }

        public ObjectId AppendEntity(Entity entity)
        {
            if (OwnerDatabase == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            ObjectId id = OwnerDatabase.AddObject(entity, ObjectId);
            entity.OwnerId = ObjectId;
            Entities.Add(id.HandleValue);
            if (DrawOrderHandle != 0) ((DrawOrderTable)OwnerDatabase.Find(DrawOrderHandle)).Order.Add(id.HandleValue);
            return id;
        }

        internal override void ForgetChild(long handle) => Entities.Remove(handle);

        /// <summary>Moves the entities from the blocks that own them into this one.</summary>
        public void AssumeOwnershipOf(ObjectIdCollection entitiesToMove)
        {
            foreach (ObjectId id in entitiesToMove)
            {
                var entity = (Entity)id.Target;
                (entity.OwnerId.Target as BlockTableRecord)?.Entities.Remove(id.HandleValue);
                entity.OwnerId = ObjectId;
                Entities.Add(id.HandleValue);
            }
        }

        internal IEnumerable<Entity> LiveEntities =>
            Entities.Select(h => OwnerDatabase?.Find(h) as Entity).Where(e => e != null && (IncludingErased || !e.IsErased));

        public BlockTableRecordEnumerator GetEnumerator() => new BlockTableRecordEnumerator(LiveEntities.Select(e => e.ObjectId).ToList());
        IEnumerator<ObjectId> IEnumerable<ObjectId>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The ids of the block references that insert this block.</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(OwnerDatabase.Objects.Values.OfType<BlockReference>()
                .Where(r => !r.IsErased && r.BlockTableRecordHandle == HandleValue).Select(r => r.ObjectId));

        public ObjectIdCollection GetAnonymousBlockIds() => new ObjectIdCollection();

        /// <summary>The box around the block's entities seen through the transform, or null when it has none.</summary>
        internal Extents3d? ComputeExtents(Matrix3d transform)
        {
            Extents3d? result = null;
            foreach (Entity entity in LiveEntities)
            {
                if (entity is AttributeDefinition || !entity.Visible) continue;
                result = Extents3d.Union(result, entity.ComputeExtents(transform));
            }
            return result;
        }
    }

    public class BlockTableRecordEnumerator : IEnumerator<ObjectId>
    {
        private readonly IEnumerator<ObjectId> m_inner;
        internal BlockTableRecordEnumerator(List<ObjectId> ids) { m_inner = ids.GetEnumerator(); }
        public ObjectId Current => m_inner.Current;
        object IEnumerator.Current => Current;
        public bool MoveNext() => m_inner.MoveNext();
        public void Reset() => m_inner.Reset();
        public void Dispose() => m_inner.Dispose();
    }

    public enum BlockScaling
    {
        Any = 0,
        Uniform = 1,
    }

    public enum XrefStatus
    {
        NotAnXref = 0,
        Resolved = 1,
        Unloaded = 2,
        Unreferenced = 3,
        FileNotFound = 4,
        Unresolved = 5,
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        [JsonProperty] public bool IsOff { get; set; }
        [JsonProperty] public bool IsFrozen { get; set; }
        [JsonProperty] public bool IsLocked { get; set; }
        [JsonProperty] public bool IsPlottable { get; set; } = true;
        [JsonProperty] public bool IsHidden { get; set; }
        [JsonProperty] public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        [JsonProperty] public ObjectId LinetypeObjectId { get; set; }
        [JsonProperty] public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        [JsonProperty] public string Description { get; set; } = "";
        [JsonProperty] public Transparency Transparency { get; set; }
        public bool IsUsed => OwnerDatabase?.Objects.Values.OfType<Entity>().Any(e => !e.IsErased && string.Equals(e.Layer, Name, StringComparison.OrdinalIgnoreCase)) ?? false;
        public bool IsErasable => Name != "0" && !IsUsed;
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        [JsonProperty] public string FileName { get; set; } = "";
        [JsonProperty] public string BigFontFileName { get; set; } = "";
        [JsonProperty] public double TextSize { get; set; }
        [JsonProperty] public double XScale { get; set; } = 1;
        [JsonProperty] public double ObliquingAngle { get; set; }
        [JsonProperty] public bool IsShapeFile { get; set; }
        [JsonProperty] public bool IsVertical { get; set; }
        [JsonProperty] public double PriorSize { get; set; } = 2.5;
        [JsonProperty] public FontDescriptor Font { get; set; }
        [JsonProperty] public bool Annotative { get; set; }
    }

    public struct FontDescriptor
    {
        [JsonConstructor]
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        {
            TypeFace = typeFace;
            Bold = bold;
            Italic = italic;
            CharacterSet = characterSet;
            PitchAndFamily = pitchAndFamily;
        }
        public string TypeFace { get; }
        public bool Bold { get; }
        public bool Italic { get; }
        public int CharacterSet { get; }
        public int PitchAndFamily { get; }
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        [JsonProperty] public string AsciiDescription { get; set; } = "";
        [JsonProperty] public double PatternLength { get; set; }
        [JsonProperty] public int NumDashes { get; set; }
    }

    public class RegAppTableRecord : SymbolTableRecord { }
    public class DimStyleTableRecord : SymbolTableRecord { }
    public class UcsTableRecord : SymbolTableRecord { }

    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        [JsonProperty] public Point2d CenterPoint { get; set; }
        [JsonProperty] public double Height { get; set; } = 297;
        [JsonProperty] public double Width { get; set; } = 420;
        [JsonProperty] public Point3d Target { get; set; }
        [JsonProperty] public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        [JsonProperty] public double ViewTwist { get; set; }
        [JsonProperty] public double LensLength { get; set; } = 50;
        [JsonProperty] public bool PerspectiveEnabled { get; set; }
        [JsonProperty] public double FrontClipDistance { get; set; }
        [JsonProperty] public double BackClipDistance { get; set; }
        [JsonProperty] public bool FrontClipEnabled { get; set; }
        [JsonProperty] public bool BackClipEnabled { get; set; }
    }

    public class ViewTableRecord : AbstractViewTableRecord
    {
        [JsonProperty] public bool IsPaperspaceView { get; set; }
    }

    public class ViewportTableRecord : AbstractViewTableRecord
    {
        [JsonProperty] public Point2d LowerLeftCorner { get; set; }
        [JsonProperty] public Point2d UpperRightCorner { get; set; } = new Point2d(1, 1);
    }

    /// <summary>The draw order of a block: entities later in the list are drawn on top.</summary>
    public class DrawOrderTable : DBObject
    {
        [JsonProperty] internal long BlockHandle;
        [JsonProperty] internal List<long> Order = new List<long>();

        public ObjectId BlockId => new ObjectId(OwnerDatabase, BlockHandle);

        private List<long> Current()
        {
            var block = OwnerDatabase?.Find(BlockHandle) as BlockTableRecord;
            List<long> entities = block?.Entities ?? new List<long>();
            var order = Order.Where(entities.Contains).ToList();
            order.AddRange(entities.Where(h => !order.Contains(h)));
            return order;
        }

        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask) =>
            new ObjectIdCollection(Current().Select(h => new ObjectId(OwnerDatabase, h)));

        public ObjectIdCollection GetRelativeDrawOrder(byte honorSortentsMask) => GetFullDrawOrder(honorSortentsMask);

        public void SetRelativeDrawOrder(ObjectIdCollection value)
        {
            List<long> order = Current();
            var moved = value.Select(i => i.HandleValue).ToList();
            var positions = moved.Select(h => order.IndexOf(h)).Where(i => i >= 0).OrderBy(i => i).ToList();
            for (int i = 0; i < positions.Count; i++) order[positions[i]] = moved[i];
            Order = order;
        }

        private void Move(ObjectIdCollection ids, Func<List<long>, List<long>, List<long>> place)
        {
            List<long> order = Current();
            var moved = order.Where(h => ids.Any(i => i.HandleValue == h)).ToList();
            Order = place(order.Where(h => !moved.Contains(h)).ToList(), moved);
        }

        public void SwapOrder(ObjectId first, ObjectId second)
        {
            List<long> order = Current();
            int a = order.IndexOf(first.HandleValue), b = order.IndexOf(second.HandleValue);
            if (a < 0 || b < 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            order[a] = second.HandleValue;
            order[b] = first.HandleValue;
            Order = order;
        }

        public void MoveToTop(ObjectIdCollection ids) => Move(ids, (rest, moved) => rest.Concat(moved).ToList());
        public void MoveToBottom(ObjectIdCollection ids) => Move(ids, (rest, moved) => moved.Concat(rest).ToList());

        public void MoveAbove(ObjectIdCollection ids, ObjectId target) =>
            Move(ids, (rest, moved) => { int at = rest.IndexOf(target.HandleValue) + 1; rest.InsertRange(at, moved); return rest; });

        public void MoveBelow(ObjectIdCollection ids, ObjectId target) =>
            Move(ids, (rest, moved) => { int at = Math.Max(0, rest.IndexOf(target.HandleValue)); rest.InsertRange(at, moved); return rest; });
    }
}
