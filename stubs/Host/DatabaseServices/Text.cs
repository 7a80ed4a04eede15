// Stand-in for the CAD host's text and block entities (EvnoTec.ZaldeLix.DatabaseServices): DBText, MText,
// attribute definitions and references, and block references with their attributes and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextCenter = 1,
        TextRight = 2,
        TextAlign = 3,
        TextMid = 4,
        TextFit = 5,
    }

    public enum TextVerticalMode
    {
        TextBase = 0,
        TextBottom = 1,
        TextVerticalMid = 2,
        TextTop = 3,
    }

    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9,
        BaseLeft = 10,
        BaseCenter = 11,
        BaseRight = 12,
        BaseAlign = 13,
        BottomAlign = 14,
        MiddleAlign = 15,
        TopAlign = 16,
        BaseFit = 17,
        BottomFit = 18,
        MiddleFit = 19,
        TopFit = 20,
        BaseMid = 21,
        BottomMid = 22,
        MiddleMid = 23,
        TopMid = 24,
    }

    public enum FlowDirection
    {
        NotSet = 0,
        LeftToRight = 1,
        RightToLeft = 2,
        TopToBottom = 3,
        BottomToTop = 4,
        ByStyle = 5,
    }

    internal static class TextMetrics
    {
        /// <summary>The stand-in's width of a line of text: CJK characters a full height wide, others 0.7 of it.</summary>
        internal static double Width(string text, double height, double widthFactor) =>
            (text ?? "").Sum(c => c >= 0x2E80 ? 1.0 : 0.7) * height * (widthFactor == 0 ? 1 : widthFactor);

        /// <summary>The closed outline of a box of width w and height h whose reference point is at (dx, dy) of it, turned by rotation about the point.</summary>
        internal static IEnumerable<Point3d> Box(Point3d point, double rotation, double w, double h, double dx, double dy)
        {
            Matrix3d turn = Matrix3d.Rotation(rotation, Vector3d.ZAxis, point);
            // The first corner closes the outline.
            foreach (var corner in new[] { new Vector3d(-dx, -dy, 0), new Vector3d(w - dx, -dy, 0), new Vector3d(w - dx, h - dy, 0), new Vector3d(-dx, h - dy, 0), new Vector3d(-dx, -dy, 0) })
                yield return (point + corner).TransformBy(turn);
        }

        /// <summary>Splits the angle of an X axis and the mirroring out of a transform.</summary>
        internal static double Angle(Matrix3d transform, double rotation)
        {
            Vector3d axis = new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0).TransformBy(transform);
            return axis.Convert2d().Angle;
        }
    }

    public class DBText : Entity
    {
        [JsonProperty] public string TextString { get; set; } = "";
        [JsonProperty] public Point3d Position { get; set; }
        [JsonProperty] private Point3d m_alignmentPoint;
        [JsonProperty] public double Height { get; set; } = 2.5;
        [JsonProperty] public double Rotation { get; set; }
        [JsonProperty] public double WidthFactor { get; set; } = 1;
        [JsonProperty] public double Oblique { get; set; }
        [JsonProperty] public TextHorizontalMode HorizontalMode { get; set; }
        [JsonProperty] public TextVerticalMode VerticalMode { get; set; }
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        [JsonProperty] public double Thickness { get; set; }
        [JsonProperty] public bool IsMirroredInX { get; set; }
        [JsonProperty] public bool IsMirroredInY { get; set; }
        [JsonProperty] internal long TextStyleHandle;

        public Point3d AlignmentPoint
        {
            get => IsDefaultAlignment ? Position : m_alignmentPoint;
            set => m_alignmentPoint = value;
        }

        public bool IsDefaultAlignment => HorizontalMode == TextHorizontalMode.TextLeft && VerticalMode == TextVerticalMode.TextBase;

        public AttachmentPoint Justify
        {
            get
            {
                switch (HorizontalMode)
                {
                    case TextHorizontalMode.TextAlign: return AttachmentPoint.BaseAlign;
                    case TextHorizontalMode.TextFit: return AttachmentPoint.BaseFit;
                    case TextHorizontalMode.TextMid: return AttachmentPoint.BaseMid;
                }
                int column = (int)HorizontalMode;
                switch (VerticalMode)
                {
                    case TextVerticalMode.TextTop: return (AttachmentPoint)(1 + column);
                    case TextVerticalMode.TextVerticalMid: return (AttachmentPoint)(4 + column);
                    case TextVerticalMode.TextBottom: return (AttachmentPoint)(7 + column);
                    default: return (AttachmentPoint)(10 + column);
                }
            }
            set
            {
                int v = (int)value;
                if (v <= 12)
                {
                    HorizontalMode = (TextHorizontalMode)((v - 1) % 3);
                    VerticalMode = v <= 3 ? TextVerticalMode.TextTop : v <= 6 ? TextVerticalMode.TextVerticalMid : v <= 9 ? TextVerticalMode.TextBottom : TextVerticalMode.TextBase;
                }
                else
                {
                    HorizontalMode = v <= 16 ? TextHorizontalMode.TextAlign : v <= 20 ? TextHorizontalMode.TextFit : TextHorizontalMode.TextMid;
                    VerticalMode = TextVerticalMode.TextBase;
                }
            }
        }

        public ObjectId TextStyleId
        {
            get => new ObjectId(ContextDatabase, TextStyleHandle != 0 ? TextStyleHandle : ContextDatabase?.Textstyle.HandleValue ?? 0);
            set => TextStyleHandle = value.HandleValue;
        }

        public string TextStyleName => (TextStyleId.Target as TextStyleTableRecord)?.Name ?? "Standard";

        /// <summary>
        /// Does nothing in this stub, so Position is never recomputed from the alignment point and
        /// justification. The host's call recomputes it.
        /// </summary>
        public void AdjustAlignment(Database alignmentDb) { }

        internal override IEnumerable<Point3d> OutlinePoints()
        {
            double w = TextMetrics.Width(TextString, Height, WidthFactor), h = Height;
            if (HorizontalMode == TextHorizontalMode.TextAlign || HorizontalMode == TextHorizontalMode.TextFit)
            {
                w = Position.GetDistanceTo(m_alignmentPoint);
                return TextMetrics.Box(Position, Rotation, w, h, 0, 0);
            }
            double dx = HorizontalMode == TextHorizontalMode.TextCenter || HorizontalMode == TextHorizontalMode.TextMid ? w / 2 : HorizontalMode == TextHorizontalMode.TextRight ? w : 0;
            double dy = HorizontalMode == TextHorizontalMode.TextMid || VerticalMode == TextVerticalMode.TextVerticalMid ? h / 2 : VerticalMode == TextVerticalMode.TextTop ? h : 0;
            return TextMetrics.Box(AlignmentPoint, Rotation, w, h, dx, dy);
        }

        public override void TransformBy(Matrix3d transform)
        {
            double scale = transform.GetScale();
            Rotation = TextMetrics.Angle(transform, Rotation);
            Position = Position.TransformBy(transform);
            m_alignmentPoint = m_alignmentPoint.TransformBy(transform);
            Height *= scale;
        }

        internal override void ImportFrom(Database source)
        {
            base.ImportFrom(source);
            if (TextStyleHandle == 0) return;
            var style = source.Find(TextStyleHandle) as TextStyleTableRecord;
            var styles = (TextStyleTable)OwnerDatabase.Find(OwnerDatabase.TextStyleTableId.HandleValue);
            string name = style?.Name ?? "Standard";
            TextStyleHandle = (styles.Has(name) ? styles[name] : styles.Add((TextStyleTableRecord)style.Clone())).HandleValue;
        }
    }

    public class MText : Entity
    {
        [JsonProperty] public string Contents { get; set; } = "";
        [JsonProperty] public Point3d Location { get; set; }
        [JsonProperty] public double TextHeight { get; set; } = 2.5;
        [JsonProperty] public double Width { get; set; }
        [JsonProperty] public double Height { get; set; }
        [JsonProperty] public double Rotation { get; set; }
        [JsonProperty] public AttachmentPoint Attachment { get; set; } = AttachmentPoint.TopLeft;
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        [JsonProperty] public double LineSpacingFactor { get; set; } = 1;
        [JsonProperty] public FlowDirection FlowDirection { get; set; } = FlowDirection.LeftToRight;
        [JsonProperty] public bool BackgroundFill { get; set; }
        [JsonProperty] public bool UseBackgroundColor { get; set; }
        [JsonProperty] public double BackgroundScaleFactor { get; set; } = 1.5;
        [JsonProperty] internal long TextStyleHandle;

        public ObjectId TextStyleId
        {
            get => new ObjectId(ContextDatabase, TextStyleHandle != 0 ? TextStyleHandle : ContextDatabase?.Textstyle.HandleValue ?? 0);
            set => TextStyleHandle = value.HandleValue;
        }

        /// <summary>The contents without format codes (\P is a new paragraph).</summary>
        public string Text
        {
            get
            {
                string text = Regex.Replace(Contents ?? "", @"\\P", "\n");
                text = Regex.Replace(text, @"\\[ACcFfHhLlOoQqTtWw][^;\\{}]*;?|\\[LlOoKk]", "");
                text = Regex.Replace(text, @"\\S([^^;]*)\^([^;]*);", "$1/$2");
                return text.Replace("{", "").Replace("}", "").Replace("\\\\", "\\");
            }
        }

        public Vector3d Direction
        {
            get => new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0);
            set => Rotation = value.Convert2d().Angle;
        }

        private string[] Lines => Text.Split('\n');
        public double ActualWidth => Width > 0 ? Width : Lines.Max(l => TextMetrics.Width(l, TextHeight, 1));
        public double ActualHeight => Lines.Length * TextHeight * 1.666 * LineSpacingFactor - TextHeight * 0.666;

        internal override IEnumerable<Point3d> OutlinePoints()
        {
            double w = ActualWidth, h = ActualHeight;
            int a = (int)Attachment;
            int column = (a - 1) % 3, row = (a - 1) / 3;
            double dx = column == 0 ? 0 : column == 1 ? w / 2 : w;
            double dy = row == 0 ? h : row == 1 ? h / 2 : 0;
            return TextMetrics.Box(Location, Rotation, w, h, dx, dy);
        }

        public override void TransformBy(Matrix3d transform)
        {
            double scale = transform.GetScale();
            Rotation = TextMetrics.Angle(transform, Rotation);
            Location = Location.TransformBy(transform);
            TextHeight *= scale;
            Width *= scale;
            Height *= scale;
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            string[] lines = Lines;
            for (int i = 0; i < lines.Length; i++)
            {
                var text = new DBText { TextString = lines[i], Height = TextHeight, Rotation = Rotation, TextStyleHandle = TextStyleHandle };
                text.Position = Location + new Vector3d(0, -TextHeight * (1 + 1.666 * i), 0).TransformBy(Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin));
                text.SetPropertiesFrom(this);
                entitySet.Add(text);
            }
        }
    }

    public class AttributeDefinition : DBText
    {
        [JsonProperty] public string Tag { get; set; } = "";
        [JsonProperty] public string Prompt { get; set; } = "";
        [JsonProperty] public bool Constant { get; set; }
        [JsonProperty] public bool Invisible { get; set; }
        [JsonProperty] public bool Verifiable { get; set; }
        [JsonProperty] public bool Preset { get; set; }
        [JsonProperty] public bool LockPositionInBlock { get; set; }
        [JsonProperty] public bool IsMTextAttributeDefinition { get; set; }
        [JsonProperty] public MText MTextAttributeDefinition { get; set; }

        public AttributeDefinition() { }

        public AttributeDefinition(Point3d position, string value, string tag, string prompt, ObjectId style)
        {
            Position = position;
            TextString = value;
            Tag = tag;
            Prompt = prompt;
            TextStyleId = style;
        }
    }

    public class AttributeReference : DBText
    {
        [JsonProperty] public string Tag { get; set; } = "";
        [JsonProperty] public bool Invisible { get; set; }
        [JsonProperty] public bool IsConstant { get; set; }
        [JsonProperty] public bool LockPositionInBlock { get; set; }
        [JsonProperty] public bool IsMTextAttribute { get; set; }
        [JsonProperty] public MText MTextAttribute { get; set; }

        public AttributeReference() { }

        public AttributeReference(Point3d position, string text, string tag, ObjectId style)
        {
            Position = position;
            TextString = text;
            Tag = tag;
            TextStyleId = style;
        }

        /// <summary>Takes the definition's text, tag and look, placed through the block reference's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d blockTransform)
        {
            Tag = attributeDefinition.Tag;
            TextString = attributeDefinition.TextString;
            Position = attributeDefinition.Position;
            AlignmentPoint = attributeDefinition.AlignmentPoint;
            Height = attributeDefinition.Height;
            Rotation = attributeDefinition.Rotation;
            WidthFactor = attributeDefinition.WidthFactor;
            HorizontalMode = attributeDefinition.HorizontalMode;
            VerticalMode = attributeDefinition.VerticalMode;
            Invisible = attributeDefinition.Invisible;
            IsConstant = attributeDefinition.Constant;
            TextStyleHandle = attributeDefinition.TextStyleHandle;
            SetPropertiesFrom(attributeDefinition);
            TransformBy(blockTransform);
        }

        public void SetAttributeFromBlock(Matrix3d blockTransform) => TransformBy(blockTransform);
        /// <summary>
        /// Does nothing in this stub, so MTextAttribute is never refreshed. The host's call updates
        /// the attribute's multiline text.
        /// </summary>
        public void UpdateMTextAttribute() { }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference m_owner;

        internal AttributeCollection(BlockReference owner) { m_owner = owner; }

        private List<ObjectId> Ids => m_owner.AttributeHandles.Select(h => new ObjectId(m_owner.Database, h)).Where(id => id.IsValid && !id.IsErased).ToList();

        public int Count => Ids.Count;
        public ObjectId this[int index] => Ids[index];

        /// <summary>Adds the attribute to the database, owned by the block reference.</summary>
        public ObjectId AppendAttribute(AttributeReference attributeToAdd)
        {
            Database db = m_owner.Database ?? throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            ObjectId id = db.AddObject(attributeToAdd, m_owner.ObjectId);
            m_owner.AttributeHandles.Add(id.HandleValue);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        [JsonProperty] internal long BlockTableRecordHandle;
        [JsonProperty] internal List<long> AttributeHandles = new List<long>();
        [JsonProperty] public Point3d Position { get; set; }
        [JsonProperty] public double Rotation { get; set; }
        [JsonProperty] public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public BlockReference() { }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecordHandle = blockTableRecord.HandleValue;
            copyDatabase = blockTableRecord.Database;
        }

        public ObjectId BlockTableRecord
        {
            get => new ObjectId(ContextDatabase, BlockTableRecordHandle);
            set => BlockTableRecordHandle = value.HandleValue;
        }

        public ObjectId DynamicBlockTableRecord => BlockTableRecord;
        public ObjectId AnonymousBlockTableRecord => ObjectId.Null;
        /// <summary>
        /// This is always false here. AnonymousBlockTableRecord is always null, and the property
        /// collection is always empty. So no reference is ever handled as a dynamic block, unlike
        /// in the host, which reports true for references to dynamic blocks.
        /// </summary>
        public bool IsDynamicBlock => false;
        public string Name => (BlockTableRecord.Target as BlockTableRecord)?.Name ?? "";
        public AttributeCollection AttributeCollection => new AttributeCollection(this);
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection => new DynamicBlockReferencePropertyCollection();
        public Scale3d ScaleFactorsForMultiViewBlocks => ScaleFactors;
        public ObjectId BlockId => OwnerId;
        public Matrix3d CompoundObjectTransform => BlockTransform;

        /// <summary>The box of the block's geometry in block coordinates, seen through the block transform.</summary>
        public Extents3d GeometryExtentsBestFit() => GeometryExtentsBestFit(Matrix3d.Identity);

        public Extents3d GeometryExtentsBestFit(Matrix3d parentTransform)
        {
            var block = BlockTableRecord.Target as BlockTableRecord;
            Extents3d box = block?.ComputeExtents(Matrix3d.Identity) ?? throw new Runtime.Exception(ErrorStatus.InvalidExtents);
            box.TransformBy(parentTransform * BlockTransform);
            return box;
        }

        /// <summary>Block coordinates to world: scale about the base point, turn, then move to the position.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                var block = BlockTableRecord.Target as BlockTableRecord;
                Point3d origin = block?.Origin ?? Point3d.Origin;
                var scale = new Matrix3d(new double[] { ScaleFactors.X, 0, 0, 0, 0, ScaleFactors.Y, 0, 0, 0, 0, ScaleFactors.Z, 0, 0, 0, 0, 1 });
                return Matrix3d.Displacement(Position.GetAsVector()) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin) * scale *
                       Matrix3d.Displacement(-origin.GetAsVector());
            }
            set => SetFromTransform(value);
        }

        private void SetFromTransform(Matrix3d transform)
        {
            var block = BlockTableRecord.Target as BlockTableRecord;
            Point3d origin = block?.Origin ?? Point3d.Origin;
            Position = origin.TransformBy(transform);
            Vector3d x = Vector3d.XAxis.TransformBy(transform), y = Vector3d.YAxis.TransformBy(transform), z = Vector3d.ZAxis.TransformBy(transform);
            bool mirrored = x.CrossProduct(y).DotProduct(Vector3d.ZAxis) < 0;
            double sx = x.Length * (mirrored ? -1 : 1);
            Rotation = (mirrored ? -x : x).Convert2d().Angle;
            ScaleFactors = new Scale3d(sx, y.Length, z.Length);
        }

        public override void TransformBy(Matrix3d transform)
        {
            SetFromTransform(transform * BlockTransform);
            foreach (ObjectId id in AttributeCollection)
                ((AttributeReference)id.Target).TransformBy(transform);
        }

        internal override Extents3d? ComputeExtents(Matrix3d transform)
        {
            var block = BlockTableRecord.Target as BlockTableRecord;
            Extents3d? result = block?.ComputeExtents(transform * BlockTransform);
            foreach (ObjectId id in AttributeCollection)
            {
                var attribute = (AttributeReference)id.Target;
                if (attribute.Invisible || !attribute.Visible || string.IsNullOrEmpty(attribute.TextString)) continue;
                result = Extents3d.Union(result, attribute.ComputeExtents(transform));
            }
            return result;
        }

        internal override IEnumerable<Point3d> Segments()
        {
            var block = BlockTableRecord.Target as BlockTableRecord;
            if (block == null) yield break;
            Matrix3d transform = BlockTransform;
            foreach (Entity entity in block.LiveEntities)
            {
                foreach (Point3d point in entity.Segments())
                    yield return point.TransformBy(transform);
            }
        }

        /// <summary>Copies of the block's entities (not its attribute definitions) placed through the transform.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            var block = BlockTableRecord.Target as BlockTableRecord ?? throw new Runtime.Exception(ErrorStatus.InvalidInput);
            Matrix3d transform = BlockTransform;
            foreach (Entity entity in block.LiveEntities)
            {
                if (entity is AttributeDefinition) continue;
                var copy = (Entity)entity.Clone();
                if (copy.Layer == "0") copy.Layer = Layer;
                copy.TransformBy(transform);
                entitySet.Add(copy);
            }
        }

        public void ExplodeToOwnerSpace()
        {
            var set = new DBObjectCollection();
            Explode(set);
            var owner = (BlockTableRecord)OwnerId.Target;
            foreach (Entity entity in set) owner.AppendEntity(entity);
        }

        /// <summary>
        /// Does nothing in this stub. The host's call sets a dynamic block reference back to its
        /// default property values.
        /// </summary>
        public void ResetBlock() { }

        /// <summary>The reference's attributes go with it.</summary>
        public override void Erase(bool erasing)
        {
            base.Erase(erasing);
            foreach (long handle in AttributeHandles)
                if (Database.Find(handle) is AttributeReference attribute) attribute.Erase(erasing);
        }

        internal override void AfterClone(DBObject source)
        {
            base.AfterClone(source);
            m_sourceAttributes = AttributeHandles;
            AttributeHandles = new List<long>();
        }

        /// <summary>The source's attributes, for a copy that goes into a database.</summary>
        private List<long> m_sourceAttributes = new List<long>();

        /// <summary>
        /// After a copy into a database: the block definition is taken from the source by its name (copied when
        /// the target lacks it), and copies of the source reference's attributes are attached.
        /// </summary>
        internal override void ImportFrom(Database source)
        {
            base.ImportFrom(source);
            var sourceBlock = source.Find(BlockTableRecordHandle) as BlockTableRecord;
            if (sourceBlock != null && source != OwnerDatabase)
            {
                var blocks = (BlockTable)OwnerDatabase.Find(OwnerDatabase.BlockTableId.HandleValue);
                if (blocks.Has(sourceBlock.Name)) BlockTableRecordHandle = blocks[sourceBlock.Name].HandleValue;
                else
                {
                    var block = new BlockTableRecord { Name = sourceBlock.Name, Origin = sourceBlock.Origin, Comments = sourceBlock.Comments, Units = sourceBlock.Units };
                    BlockTableRecordHandle = blocks.Add(block).HandleValue;
                    foreach (Entity entity in sourceBlock.LiveEntities)
                    {
                        var copy = (Entity)entity.Clone();
                        block.AppendEntity(copy);
                        copy.ImportFrom(source);
                    }
                }
            }
            foreach (long handle in m_sourceAttributes)
            {
                if (!(source.Find(handle) is AttributeReference attribute) || attribute.IsErased) continue;
                var copy = (AttributeReference)attribute.Clone();
                AttributeCollection.AppendAttribute(copy);
                copy.ImportFrom(source);
            }
            m_sourceAttributes = new List<long>();
        }
    }

    public class MInsertBlock : BlockReference
    {
        [JsonProperty] public int Columns { get; set; } = 1;
        [JsonProperty] public int Rows { get; set; } = 1;
        [JsonProperty] public double ColumnSpacing { get; set; }
        [JsonProperty] public double RowSpacing { get; set; }
    }

    public class DynamicBlockReferenceProperty
    {
        public string PropertyName { get; set; }
        public object Value { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class DynamicBlockReferencePropertyCollection : List<DynamicBlockReferenceProperty> { }
}
