// Stand-in for the CAD host's entities (EvnoTec.ZaldeLix.DatabaseServices): each entity keeps its geometry,
// transforms it with real maths and computes its extents; text extents are estimated from the character
// count, height and width factor (the stand-in has no fonts).
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211,
    }

    public struct Transparency
    {
        [JsonConstructor]
        public Transparency(byte alpha) { Alpha = alpha; Method = TransparencyMethod.ByAlpha; }
        public Transparency(TransparencyMethod method) { Alpha = 255; Method = method; }
        public byte Alpha { get; }
        public TransparencyMethod Method { get; }
        public bool IsByAlpha => Method == TransparencyMethod.ByAlpha;
        public bool IsByLayer => Method == TransparencyMethod.ByLayer;
        public bool IsByBlock => Method == TransparencyMethod.ByBlock;
        public bool IsClear => IsByAlpha && Alpha == 0;
        public bool IsSolid => IsByAlpha && Alpha == 255;
    }

    public enum TransparencyMethod
    {
        ByLayer = 0,
        ByBlock = 1,
        ByAlpha = 2,
        ErrorValue = 3,
    }

    public enum Intersect
    {
        OnBothOperands = 0,
        ExtendThis = 1,
        ExtendArgument = 2,
        ExtendBoth = 3,
    }

    public struct Extents3d
    {
        [JsonConstructor]
        public Extents3d(Point3d minPoint, Point3d maxPoint)
        {
            MinPoint = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), Math.Min(minPoint.Z, maxPoint.Z));
            MaxPoint = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), Math.Max(minPoint.Z, maxPoint.Z));
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d point) => this = new Extents3d(
            new Point3d(Math.Min(MinPoint.X, point.X), Math.Min(MinPoint.Y, point.Y), Math.Min(MinPoint.Z, point.Z)),
            new Point3d(Math.Max(MaxPoint.X, point.X), Math.Max(MaxPoint.Y, point.Y), Math.Max(MaxPoint.Z, point.Z)));

        public void AddExtents(Extents3d src)
        {
            AddPoint(src.MinPoint);
            AddPoint(src.MaxPoint);
        }

        /// <summary>The box around both, where either may be missing.</summary>
        internal static Extents3d? Union(Extents3d? a, Extents3d? b)
        {
            if (a == null || b == null) return a ?? b;
            Extents3d merged = a.Value;
            merged.AddExtents(b.Value);
            return merged;
        }

        /// <summary>The box around the eight corners seen through the transform.</summary>
        public void TransformBy(Matrix3d transform)
        {
            Point3d a = MinPoint, b = MaxPoint;
            var corners = new[]
            {
                new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(a.X, b.Y, a.Z), new Point3d(b.X, b.Y, a.Z),
                new Point3d(a.X, a.Y, b.Z), new Point3d(b.X, a.Y, b.Z), new Point3d(a.X, b.Y, b.Z), new Point3d(b.X, b.Y, b.Z),
            }.Select(p => p.TransformBy(transform)).ToList();
            this = new Extents3d(corners[0], corners[0]);
            foreach (Point3d corner in corners) AddPoint(corner);
        }

        public void ExpandBy(Vector3d vector)
        {
            AddPoint(MinPoint + vector);
            AddPoint(MaxPoint + vector);
        }

        public bool IsEqualTo(Extents3d other) => MinPoint.IsEqualTo(other.MinPoint) && MaxPoint.IsEqualTo(other.MaxPoint);
        public bool IsEqualTo(Extents3d other, Tolerance tolerance) => MinPoint.IsEqualTo(other.MinPoint, tolerance) && MaxPoint.IsEqualTo(other.MaxPoint, tolerance);
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    public struct Extents2d
    {
        public Extents2d(double minX, double minY, double maxX, double maxY)
            : this(new Point2d(minX, minY), new Point2d(maxX, maxY)) { }

        [JsonConstructor]
        public Extents2d(Point2d minPoint, Point2d maxPoint)
        {
            MinPoint = new Point2d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y));
            MaxPoint = new Point2d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y));
        }

        public Point2d MinPoint { get; private set; }
        public Point2d MaxPoint { get; private set; }
        [JsonIgnore] public Point2d MinimumPoint => MinPoint;
        [JsonIgnore] public Point2d MaximumPoint => MaxPoint;

        public void AddPoint(Point2d point) => this = new Extents2d(
            Math.Min(MinPoint.X, point.X), Math.Min(MinPoint.Y, point.Y), Math.Max(MaxPoint.X, point.X), Math.Max(MaxPoint.Y, point.Y));

        public void AddExtents(Extents2d src)
        {
            AddPoint(src.MinPoint);
            AddPoint(src.MaxPoint);
        }

        public bool IsEqualTo(Extents2d other) => MinPoint.IsEqualTo(other.MinPoint) && MaxPoint.IsEqualTo(other.MaxPoint);
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    public abstract class Entity : DBObject
    {
        [JsonProperty] private string m_layer = "0";
        [JsonProperty] private Color m_color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        [JsonProperty] public string Linetype { get; set; } = "ByLayer";
        [JsonProperty] public double LinetypeScale { get; set; } = 1;
        [JsonProperty] public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        [JsonProperty] public bool Visible { get; set; } = true;
        [JsonProperty] public Transparency Transparency { get; set; } = new Transparency(TransparencyMethod.ByLayer);
        [JsonProperty] public string PlotStyleName { get; set; } = "ByLayer";
        [JsonProperty] public string Material { get; set; } = "ByLayer";

        public string Layer
        {
            get => m_layer;
            set
            {
                if (OwnerDatabase != null && !((LayerTable)OwnerDatabase.Find(OwnerDatabase.LayerTableId.HandleValue)).Has(value))
                    throw new Runtime.Exception(ErrorStatus.InvalidLayer, value);
                m_layer = value;
            }
        }

        public ObjectId LayerId
        {
            get
            {
                Database db = ContextDatabase;
                var layers = db?.Find(db.LayerTableId.HandleValue) as LayerTable;
                return layers != null && layers.Has(m_layer) ? layers[m_layer] : ObjectId.Null;
            }
            set => m_layer = ((LayerTableRecord)value.Target).Name;
        }

        public Color Color { get => m_color; set => m_color = value ?? Color.FromColorIndex(ColorMethod.ByLayer, 256); }

        public int ColorIndex
        {
            get => m_color.ColorIndex;
            set => m_color = value == 256 ? Color.FromColorIndex(ColorMethod.ByLayer, 256) : value == 0 ? Color.FromColorIndex(ColorMethod.ByBlock, 0) : Color.FromColorIndex(ColorMethod.ByAci, (short)value);
        }

        public Color EntityColor => m_color;

        public ObjectId LinetypeId
        {
            get
            {
                Database db = ContextDatabase;
                var table = db?.Find(db.LinetypeTableId.HandleValue) as LinetypeTable;
                return table != null && table.Has(Linetype) ? table[Linetype] : ObjectId.Null;
            }
            set => Linetype = ((LinetypeTableRecord)value.Target).Name;
        }

        public ObjectId BlockId => OwnerId;
        public string BlockName => (OwnerId.Target as BlockTableRecord)?.Name ?? "";
        public bool IsPlanar => true;
        public bool CloneMeForDragging => true;

        internal bool IsOnLockedLayer()
        {
            var layer = LayerId.Target as LayerTableRecord;
            return layer != null && layer.IsLocked;
        }

        /// <summary>Layer, colour, linetype and the rest from the database's current settings.</summary>
        public void SetDatabaseDefaults() => SetDatabaseDefaults(HostApplicationServices.WorkingDatabase);

        public void SetDatabaseDefaults(Database database)
        {
            if (database == null) return;
            m_layer = (database.Clayer.Target as LayerTableRecord)?.Name ?? "0";
            m_color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            Linetype = "ByLayer";
            LineWeight = LineWeight.ByLayer;
            copyDatabase = database;
        }

        public void SetPropertiesFrom(Entity entity)
        {
            m_layer = entity.m_layer;
            m_color = entity.m_color;
            Linetype = entity.Linetype;
            LinetypeScale = entity.LinetypeScale;
            LineWeight = entity.LineWeight;
            Transparency = entity.Transparency;
            PlotStyleName = entity.PlotStyleName;
            Visible = entity.Visible;
        }

        /// <summary>After a copy from another database: the layer the entity names is made there.</summary>
        internal virtual void ImportFrom(Database source)
        {
            var layers = (LayerTable)OwnerDatabase.Find(OwnerDatabase.LayerTableId.HandleValue);
            if (!layers.Has(m_layer))
            {
                var sourceLayers = (LayerTable)source.Find(source.LayerTableId.HandleValue);
                var copy = sourceLayers.Has(m_layer) ? (LayerTableRecord)((LayerTableRecord)sourceLayers[m_layer].Target).Clone() : new LayerTableRecord { Name = m_layer };
                layers.Add(copy);
            }
        }

        /// <summary>Points whose box is the entity's extents.</summary>
        internal virtual IEnumerable<Point3d> OutlinePoints() => Enumerable.Empty<Point3d>();

        /// <summary>The box around the entity seen through the transform, or null when it has no extents.</summary>
        internal virtual Extents3d? ComputeExtents(Matrix3d transform)
        {
            Extents3d? result = null;
            foreach (Point3d point in OutlinePoints())
            {
                Point3d p = point.TransformBy(transform);
                if (result == null) result = new Extents3d(p, p);
                else
                {
                    Extents3d e = result.Value;
                    e.AddPoint(p);
                    result = e;
                }
            }
            return result;
        }

        public Extents3d GeometricExtents => ComputeExtents(Matrix3d.Identity) ?? throw new Runtime.Exception(ErrorStatus.InvalidExtents);

        public Extents3d? Bounds => ComputeExtents(Matrix3d.Identity);

        public virtual void TransformBy(Matrix3d transform) { }

        public Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = (Entity)Clone();
            copy.TransformBy(transform);
            return copy;
        }

        /// <summary>Breaks the entity into simpler ones (block references into copies of their entities).</summary>
        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new Runtime.Exception(ErrorStatus.NotApplicable, GetType().Name + " cannot be exploded");
        }

        public void Highlight() { }
        public void Unhighlight() { }
        public void Draw() { }
        public void RecordGraphicsModified(bool setModified) { }
        public void List() { }

        /// <summary>Intersections of the straight segments of both entities' outlines in the XY plane.</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            List<Point3d> mine = Segments().ToList(), other = entityPointer.Segments().ToList();
            for (int i = 0; i + 1 < mine.Count; i += 2)
                for (int j = 0; j + 1 < other.Count; j += 2)
                    if (SegmentIntersection(mine[i], mine[i + 1], other[j], other[j + 1], intersectType, out Point3d hit) && !points.Any(p => p.IsEqualTo(hit)))
                        points.Add(hit);
        }

        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
            => IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker, otherGraphicSystemMarker);

        /// <summary>The outline as pairs of segment end points.</summary>
        internal virtual IEnumerable<Point3d> Segments()
        {
            var points = OutlinePoints().ToList();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                yield return points[i];
                yield return points[i + 1];
            }
        }

        private static bool SegmentIntersection(Point3d a1, Point3d a2, Point3d b1, Point3d b2, Intersect mode, out Point3d hit)
        {
            hit = Point3d.Origin;
            double dxa = a2.X - a1.X, dya = a2.Y - a1.Y, dxb = b2.X - b1.X, dyb = b2.Y - b1.Y;
            double denominator = dxa * dyb - dya * dxb;
            if (Math.Abs(denominator) < 1e-12) return false;
            double t = ((b1.X - a1.X) * dyb - (b1.Y - a1.Y) * dxb) / denominator;
            double u = ((b1.X - a1.X) * dya - (b1.Y - a1.Y) * dxa) / denominator;
            const double e = 1e-9;
            bool extendThis = mode == Intersect.ExtendThis || mode == Intersect.ExtendBoth;
            bool extendOther = mode == Intersect.ExtendArgument || mode == Intersect.ExtendBoth;
            if (!extendThis && (t < -e || t > 1 + e)) return false;
            if (!extendOther && (u < -e || u > 1 + e)) return false;
            hit = new Point3d(a1.X + t * dxa, a1.Y + t * dya, a1.Z);
            return true;
        }
    }

    public abstract class Curve : Entity
    {
        public virtual Point3d StartPoint { get => GetPointAtParameter(StartParam); set { } }
        public virtual Point3d EndPoint { get => GetPointAtParameter(EndParam); set { } }
        public virtual double StartParam => 0;
        public virtual double EndParam => 1;
        public virtual bool Closed { get => false; set { } }
        public virtual bool IsPeriodic => false;
        public virtual double Area => 0;
        public virtual Point3d GetPointAtParameter(double value) => Point3d.Origin;
        public Curve3d GetGeCurve() => new Curve3d(GetPointAtParameter, StartParam, EndParam);
        public Curve3d GetGeCurve(Tolerance tolerance) => GetGeCurve();

        /// <summary>Length along the curve up to the parameter, measured on 256 samples a unit of parameter.</summary>
        public virtual double GetDistanceAtParameter(double value)
        {
            int steps = Math.Max(1, (int)Math.Ceiling((value - StartParam) * 256));
            double length = 0;
            Point3d previous = GetPointAtParameter(StartParam);
            for (int i = 1; i <= steps; i++)
            {
                Point3d point = GetPointAtParameter(StartParam + (value - StartParam) * i / steps);
                length += previous.GetDistanceTo(point);
                previous = point;
            }
            return length;
        }

        public double GetDistAtPoint(Point3d point) => GetDistanceAtParameter(GetParameterAtPoint(point));
        public double GetDistanceAtPoint(Point3d point) => GetDistAtPoint(point);

        public virtual double GetParameterAtPoint(Point3d point)
        {
            double best = StartParam, bestDistance = double.MaxValue;
            int steps = Math.Max(64, (int)((EndParam - StartParam) * 256));
            for (int i = 0; i <= steps; i++)
            {
                double t = StartParam + (EndParam - StartParam) * i / steps;
                double d = GetPointAtParameter(t).GetDistanceTo(point);
                if (d < bestDistance) { bestDistance = d; best = t; }
            }
            return best;
        }

        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend) => GetPointAtParameter(GetParameterAtPoint(givenPoint));

        internal override IEnumerable<Point3d> OutlinePoints()
        {
            int steps = Math.Max(1, (int)Math.Ceiling((EndParam - StartParam) * 32));
            for (int i = 0; i <= steps; i++) yield return GetPointAtParameter(StartParam + (EndParam - StartParam) * i / steps);
        }
    }

    public class Line : Curve
    {
        [JsonProperty] private Point3d m_start;
        [JsonProperty] private Point3d m_end;
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        [JsonProperty] public double Thickness { get; set; }

        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { m_start = pointer1; m_end = pointer2; }

        public override Point3d StartPoint { get => m_start; set => m_start = value; }
        public override Point3d EndPoint { get => m_end; set => m_end = value; }
        public Vector3d Delta => m_end - m_start;
        public double Length => Delta.Length;
        public double Angle => new Vector2d(Delta.X, Delta.Y).Angle;
        public override Point3d GetPointAtParameter(double value) => m_start + Delta * value;
        public override double GetDistanceAtParameter(double value) => Length * value;
        internal override IEnumerable<Point3d> OutlinePoints() => new[] { m_start, m_end };

        public override void TransformBy(Matrix3d transform)
        {
            m_start = m_start.TransformBy(transform);
            m_end = m_end.TransformBy(transform);
        }
    }

    public partial class Ray : Line { }
    public partial class Xline : Line { }

    public class DBPoint : Entity
    {
        [JsonProperty] public Point3d Position { get; set; }
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        internal override IEnumerable<Point3d> OutlinePoints() => new[] { Position };
        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }

    public partial class Circle : Curve
    {
        [JsonProperty] public Point3d Center { get; set; }
        [JsonProperty] public double Radius { get; set; }
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }

        public double Diameter { get => 2 * Radius; set => Radius = value / 2; }
        public double Circumference => 2 * Math.PI * Radius;
        public override double EndParam => 2 * Math.PI;
        public override bool Closed => true;
        public override double Area => Math.PI * Radius * Radius;
        public override Point3d GetPointAtParameter(double value) => Center + new Vector3d(Math.Cos(value), Math.Sin(value), 0) * Radius;

        public override void TransformBy(Matrix3d transform)
        {
            Point3d edge = (Center + Vector3d.XAxis * Radius).TransformBy(transform);
            Center = Center.TransformBy(transform);
            Radius = Center.GetDistanceTo(edge);
        }
    }

    public partial class Arc : Curve
    {
        [JsonProperty] public Point3d Center { get; set; }
        [JsonProperty] public double Radius { get; set; }
        [JsonProperty] public double StartAngle { get; set; }
        [JsonProperty] public double EndAngle { get; set; }
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public double TotalAngle
        {
            get
            {
                double total = EndAngle - StartAngle;
                while (total < 0) total += 2 * Math.PI;
                return total;
            }
        }

        public double Length => TotalAngle * Radius;
        public override double StartParam => StartAngle;
        public override double EndParam => StartAngle + TotalAngle;
        public override Point3d GetPointAtParameter(double value) => Center + new Vector3d(Math.Cos(value), Math.Sin(value), 0) * Radius;

        public override void TransformBy(Matrix3d transform)
        {
            Point3d start = StartPoint.TransformBy(transform), end = EndPoint.TransformBy(transform);
            Point3d edge = (Center + Vector3d.XAxis * Radius).TransformBy(transform);
            Center = Center.TransformBy(transform);
            Radius = Center.GetDistanceTo(edge);
            bool mirrored = transform.CoordinateSystem3d.Zaxis.Z < 0;
            double a = (start - Center).Convert2d().Angle, b = (end - Center).Convert2d().Angle;
            StartAngle = mirrored ? b : a;
            EndAngle = mirrored ? a : b;
        }
    }

    public class Ellipse : Curve
    {
        [JsonProperty] public Point3d Center { get; set; }
        [JsonProperty] public Vector3d MajorAxis { get; set; } = Vector3d.XAxis;
        [JsonProperty] public double RadiusRatio { get; set; } = 1;
        [JsonProperty] public double StartAngle { get; set; }
        [JsonProperty] public double EndAngle { get; set; } = 2 * Math.PI;
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public Vector3d MinorAxis => Normal.CrossProduct(MajorAxis) * RadiusRatio;
        public override double StartParam => StartAngle;
        public override double EndParam => EndAngle > StartAngle ? EndAngle : EndAngle + 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) => Center + MajorAxis * Math.Cos(value) + MinorAxis * Math.Sin(value);

        public override void TransformBy(Matrix3d transform)
        {
            Point3d major = (Center + MajorAxis).TransformBy(transform), minor = (Center + MinorAxis).TransformBy(transform);
            Center = Center.TransformBy(transform);
            MajorAxis = major - Center;
            RadiusRatio = MajorAxis.Length == 0 ? 1 : (minor - Center).Length / MajorAxis.Length;
        }
    }

    public class Spline : Curve
    {
        [JsonProperty] internal List<Point3d> Points = new List<Point3d>();

        public int NumControlPoints => Points.Count;
        public Point3d GetControlPointAt(int index) => Points[index];
        public void SetControlPointAt(int index, Point3d point) => Points[index] = point;
        public override double EndParam => Math.Max(0, Points.Count - 1);

        /// <summary>The control polygon stands for the curve.</summary>
        public override Point3d GetPointAtParameter(double value)
        {
            if (Points.Count == 0) return Point3d.Origin;
            int i = Math.Max(0, Math.Min(Points.Count - 2, (int)Math.Floor(value)));
            if (Points.Count == 1) return Points[0];
            return Points[i] + (Points[i + 1] - Points[i]) * (value - i);
        }

        internal override IEnumerable<Point3d> OutlinePoints() => Points;
        public override void TransformBy(Matrix3d transform) => Points = Points.Select(p => p.TransformBy(transform)).ToList();
    }

    public enum SegmentType
    {
        Line = 0,
        Arc = 1,
        Coincident = 2,
        Point = 3,
        Empty = 4,
    }

    internal class PolylineVertex
    {
        public Point2d Point;
        public double Bulge;
        public double StartWidth;
        public double EndWidth;
    }

    /// <summary>A lightweight polyline: 2D vertices with bulges at an elevation.</summary>
    public class Polyline : Curve
    {
        [JsonProperty] internal List<PolylineVertex> Vertices = new List<PolylineVertex>();
        [JsonProperty] private bool m_closed;
        [JsonProperty] public double Elevation { get; set; }
        [JsonProperty] public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        [JsonProperty] public double Thickness { get; set; }
        [JsonProperty] public bool Plinegen { get; set; }

        public Polyline() { }
        public Polyline(int vertices) { }

        public int NumberOfVertices => Vertices.Count;
        public override bool Closed { get => m_closed; set => m_closed = value; }
        public bool IsOnlyLines => Vertices.All(v => v.Bulge == 0);
        public bool HasBulges => !IsOnlyLines;
        public bool HasWidth => Vertices.Any(v => v.StartWidth != 0 || v.EndWidth != 0);

        public double ConstantWidth
        {
            get => Vertices.Count == 0 ? 0 : Vertices[0].StartWidth;
            set { foreach (var v in Vertices) v.StartWidth = v.EndWidth = value; }
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) =>
            Vertices.Insert(index, new PolylineVertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });

        public void RemoveVertexAt(int index) => Vertices.RemoveAt(index);
        public Point2d GetPoint2dAt(int index) => Vertices[index].Point;
        public Point3d GetPoint3dAt(int index) => new Point3d(Vertices[index].Point.X, Vertices[index].Point.Y, Elevation);
        public void SetPointAt(int index, Point2d pt) => Vertices[index].Point = pt;
        public double GetBulgeAt(int index) => Vertices[index].Bulge;
        public void SetBulgeAt(int index, double bulge) => Vertices[index].Bulge = bulge;
        public double GetStartWidthAt(int index) => Vertices[index].StartWidth;
        public double GetEndWidthAt(int index) => Vertices[index].EndWidth;
        public void SetStartWidthAt(int index, double width) => Vertices[index].StartWidth = width;
        public void SetEndWidthAt(int index, double width) => Vertices[index].EndWidth = width;

        private int SegmentCount => Vertices.Count < 2 ? 0 : m_closed ? Vertices.Count : Vertices.Count - 1;

        public SegmentType GetSegmentType(int index)
        {
            if (index >= SegmentCount) return SegmentType.Empty;
            Point2d a = Vertices[index].Point, b = Vertices[(index + 1) % Vertices.Count].Point;
            if (a.IsEqualTo(b)) return SegmentType.Coincident;
            return Vertices[index].Bulge == 0 ? SegmentType.Line : SegmentType.Arc;
        }

        public LineSegment3d GetLineSegmentAt(int index) =>
            new LineSegment3d(GetPoint3dAt(index), GetPoint3dAt((index + 1) % Vertices.Count));

        public override double StartParam => 0;
        public override double EndParam => SegmentCount;

        /// <summary>Points on segment i (straight or, with a bulge, the arc) at parameter i + t.</summary>
        public override Point3d GetPointAtParameter(double value)
        {
            if (Vertices.Count == 0) return Point3d.Origin;
            if (Vertices.Count == 1 || SegmentCount == 0) return GetPoint3dAt(0);
            int i = Math.Max(0, Math.Min(SegmentCount - 1, (int)Math.Floor(value)));
            double t = value - i;
            Point2d a = Vertices[i].Point, b = Vertices[(i + 1) % Vertices.Count].Point;
            double bulge = Vertices[i].Bulge;
            if (bulge == 0) return new Point3d(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, Elevation);
            // The arc through a and b whose included angle is 4 atan(bulge).
            double theta = 4 * Math.Atan(bulge);
            double chord = a.GetDistanceTo(b);
            double radius = chord / (2 * Math.Sin(Math.Abs(theta) / 2));
            Point2d mid = new Point2d((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            Vector2d along = (b - a).GetNormal();
            Vector2d left = new Vector2d(-along.Y, along.X);
            double sagittaToCenter = radius * Math.Cos(theta / 2) * Math.Sign(bulge);
            Point2d center = mid + left * sagittaToCenter;
            double start = Math.Atan2(a.Y - center.Y, a.X - center.X);
            double angle = start + theta * t;
            return new Point3d(center.X + Math.Abs(radius) * Math.Cos(angle), center.Y + Math.Abs(radius) * Math.Sin(angle), Elevation);
        }

        public double Length => GetDistanceAtParameter(EndParam);

        public override double GetDistanceAtParameter(double value)
        {
            double length = 0;
            for (int i = 0; i < SegmentCount && i < value; i++)
            {
                double part = Math.Min(1, value - i);
                Point2d a = Vertices[i].Point, b = Vertices[(i + 1) % Vertices.Count].Point;
                double bulge = Vertices[i].Bulge;
                if (bulge == 0) length += a.GetDistanceTo(b) * part;
                else
                {
                    double theta = 4 * Math.Atan(bulge);
                    double radius = a.GetDistanceTo(b) / (2 * Math.Sin(Math.Abs(theta) / 2));
                    length += Math.Abs(theta) * radius * part;
                }
            }
            return length;
        }

        /// <summary>The shoelace area of the vertices (bulges not counted).</summary>
        public override double Area
        {
            get
            {
                double sum = 0;
                for (int i = 0; i < Vertices.Count; i++)
                {
                    Point2d a = Vertices[i].Point, b = Vertices[(i + 1) % Vertices.Count].Point;
                    sum += a.X * b.Y - b.X * a.Y;
                }
                return Math.Abs(sum) / 2;
            }
        }

        internal override IEnumerable<Point3d> OutlinePoints()
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                yield return GetPoint3dAt(i);
                if (i < SegmentCount && Vertices[i].Bulge != 0)
                    for (int k = 1; k < 16; k++) yield return GetPointAtParameter(i + k / 16.0);
            }
            if (m_closed && Vertices.Count > 0) yield return GetPoint3dAt(0);
        }

        public override void TransformBy(Matrix3d transform)
        {
            bool mirrored = transform.CoordinateSystem3d.Zaxis.Z < 0;
            foreach (var vertex in Vertices)
            {
                Point3d p = new Point3d(vertex.Point.X, vertex.Point.Y, Elevation).TransformBy(transform);
                vertex.Point = new Point2d(p.X, p.Y);
                if (mirrored) vertex.Bulge = -vertex.Bulge;
            }
            if (Vertices.Count > 0) Elevation = new Point3d(0, 0, Elevation).TransformBy(transform).Z;
            double scale = transform.GetScale();
            foreach (var vertex in Vertices)
            {
                vertex.StartWidth *= scale;
                vertex.EndWidth *= scale;
            }
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            for (int i = 0; i < SegmentCount; i++)
            {
                Entity part = new Line(GetPoint3dAt(i), GetPoint3dAt((i + 1) % Vertices.Count));
                part.SetPropertiesFrom(this);
                entitySet.Add(part);
            }
        }
    }

    public enum Poly2dType
    {
        SimplePoly = 0,
        FitCurvePoly = 1,
        QuadSplinePoly = 2,
        CubicSplinePoly = 3,
    }

    public enum Poly3dType
    {
        SimplePoly = 0,
        QuadSplinePoly = 1,
        CubicSplinePoly = 2,
    }

    /// <summary>An old-style polyline: its vertices are kept with it.</summary>
    public partial class Polyline2d : Curve
    {
        [JsonProperty] internal List<Point3d> Points = new List<Point3d>();
        [JsonProperty] private bool m_closed;
        public override bool Closed { get => m_closed; set => m_closed = value; }
        public double Elevation => Points.Count == 0 ? 0 : Points[0].Z;
        public override double EndParam => Math.Max(0, m_closed ? Points.Count : Points.Count - 1);
        public override Point3d GetPointAtParameter(double value) => PolylinePoints.At(Points, m_closed, value);
        internal override IEnumerable<Point3d> OutlinePoints() => m_closed && Points.Count > 0 ? Points.Concat(new[] { Points[0] }) : Points;
        public override void TransformBy(Matrix3d transform) => Points = Points.Select(p => p.TransformBy(transform)).ToList();
        public void AppendVertex(Vertex2d vertex) => Points.Add(vertex.Position);
        public Polyline2d() { }
        public Polyline2d(Poly2dType type, Point3dCollection vertices, double elevation, bool closed, double startWidth, double endWidth, DoubleCollection bulges)
        {
            Points = vertices.Select(p => new Point3d(p.X, p.Y, elevation)).ToList();
            m_closed = closed;
        }
    }

    public partial class Polyline3d : Curve
    {
        [JsonProperty] internal List<Point3d> Points = new List<Point3d>();
        [JsonProperty] private bool m_closed;
        public override bool Closed { get => m_closed; set => m_closed = value; }
        public override double EndParam => Math.Max(0, m_closed ? Points.Count : Points.Count - 1);
        public override Point3d GetPointAtParameter(double value) => PolylinePoints.At(Points, m_closed, value);
        internal override IEnumerable<Point3d> OutlinePoints() => m_closed && Points.Count > 0 ? Points.Concat(new[] { Points[0] }) : Points;
        public override void TransformBy(Matrix3d transform) => Points = Points.Select(p => p.TransformBy(transform)).ToList();
        public void AppendVertex(PolylineVertex3d vertex) => Points.Add(vertex.Position);
        public Polyline3d() { }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            Points = vertices.ToList();
            m_closed = closed;
        }
    }

    internal static class PolylinePoints
    {
        internal static Point3d At(List<Point3d> points, bool closed, double value)
        {
            if (points.Count == 0) return Point3d.Origin;
            if (points.Count == 1) return points[0];
            int segments = closed ? points.Count : points.Count - 1;
            int i = Math.Max(0, Math.Min(segments - 1, (int)Math.Floor(value)));
            Point3d a = points[i], b = points[(i + 1) % points.Count];
            return a + (b - a) * (value - i);
        }
    }

    public abstract partial class Vertex : Entity
    {
        [JsonProperty] public Point3d Position { get => m_position; set { m_position = value; PositionChanged(); } }
        private Point3d m_position;
        partial void PositionChanged();
        internal override IEnumerable<Point3d> OutlinePoints() => new[] { Position };
        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }

    public class Vertex2d : Vertex
    {
        public Vertex2d() { }
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent) { Position = position; Bulge = bulge; }
        [JsonProperty] public double Bulge { get; set; }
    }

    public class PolylineVertex3d : Vertex
    {
        public PolylineVertex3d() { }
        public PolylineVertex3d(Point3d position) { Position = position; }
    }

    public class SequenceEnd : Entity { }

    /// <summary>A filled shape given by its corner points (solid, trace, face, wipeout, hatch boundary).</summary>
    public abstract class CornerEntity : Entity
    {
        [JsonProperty] internal List<Point3d> Corners = new List<Point3d>();
        internal override IEnumerable<Point3d> OutlinePoints() => Corners.Count > 0 ? Corners.Concat(new[] { Corners[0] }) : Corners;
        public override void TransformBy(Matrix3d transform) => Corners = Corners.Select(p => p.TransformBy(transform)).ToList();
        public Point3d GetPointAt(short index) => Corners[index];
        public void SetPointAt(short index, Point3d point)
        {
            while (Corners.Count <= index) Corners.Add(Point3d.Origin);
            Corners[index] = point;
        }
    }

    public class Solid : CornerEntity { }
    public class Trace : CornerEntity { }
    public class Face : CornerEntity { }
    public class Wipeout : CornerEntity { }
    public class Region : CornerEntity { }
    public class Body : CornerEntity { }
    public class Solid3d : CornerEntity { }
    public class Surface : CornerEntity { }
    public class Section : CornerEntity { }
    public class PolyFaceMesh : CornerEntity { }
    public class PolygonMesh : CornerEntity { }
    public class SubDMesh : CornerEntity { }
    public class PointCloud : CornerEntity { }

    public class Hatch : CornerEntity
    {
        [JsonProperty] public string PatternName { get; set; } = "SOLID";
        [JsonProperty] public bool Associative { get; set; }
        [JsonProperty] public double PatternScale { get; set; } = 1;
        [JsonProperty] public double PatternAngle { get; set; }
        public int NumberOfLoops => Corners.Count > 0 ? 1 : 0;
    }

    public class Shape : Entity
    {
        [JsonProperty] public Point3d Position { get; set; }
        [JsonProperty] public string Name { get; set; }
        [JsonProperty] public double Size { get; set; } = 1;
        internal override IEnumerable<Point3d> OutlinePoints() => new[] { Position };
        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }

    /// <summary>An object of a class the host does not know; it keeps the box it was drawn in.</summary>
    public class ProxyEntity : CornerEntity
    {
        [JsonProperty] public string OriginalClassName { get; set; } = "";
        [JsonProperty] public string OriginalDxfName { get; set; } = "";
        public int ProxyFlags => 0;
        public GraphicsMetafileType GraphicsMetafileType => GraphicsMetafileType.FullGraphics;

        public override void Explode(DBObjectCollection entitySet)
        {
            for (int i = 0; i < Corners.Count; i++)
            {
                var line = new Line(Corners[i], Corners[(i + 1) % Corners.Count]);
                line.SetPropertiesFrom(this);
                entitySet.Add(line);
            }
        }
    }

    public enum GraphicsMetafileType
    {
        NoMetafile = 0,
        BoundingBox = 1,
        FullGraphics = 2,
    }

    public partial class Leader : Polyline3d { }
    public class MLeader : CornerEntity { }
    public partial class Mline : CornerEntity { }

    public abstract class Dimension : CornerEntity
    {
        [JsonProperty] public string DimensionText { get; set; } = "";
        [JsonProperty] public Point3d TextPosition { get; set; }
        [JsonProperty] public double Measurement { get; set; }
    }

    public class RotatedDimension : Dimension { }
    public class AlignedDimension : Dimension { }

    /// <summary>An external reference to an image or a file: it stands on a parallelogram.</summary>
    public abstract class ImageEntity : Entity
    {
        [JsonProperty] internal Point3d OriginPoint;
        [JsonProperty] internal Vector3d UVector = Vector3d.XAxis;
        [JsonProperty] internal Vector3d VVector = Vector3d.YAxis;

        public CoordinateSystem3d Orientation
        {
            get => new CoordinateSystem3d(OriginPoint, UVector, VVector);
            set
            {
                OriginPoint = value.Origin;
                UVector = value.Xaxis;
                VVector = value.Yaxis;
            }
        }

        internal override IEnumerable<Point3d> OutlinePoints() =>
            new[] { OriginPoint, OriginPoint + UVector, OriginPoint + UVector + VVector, OriginPoint + VVector, OriginPoint };

        public override void TransformBy(Matrix3d transform)
        {
            Point3d u = (OriginPoint + UVector).TransformBy(transform), v = (OriginPoint + VVector).TransformBy(transform);
            OriginPoint = OriginPoint.TransformBy(transform);
            UVector = u - OriginPoint;
            VVector = v - OriginPoint;
        }
    }

    public class RasterImage : Image
    {
        [JsonProperty] internal long ImageDefHandle;
        [JsonProperty] public bool ShowImage { get; set; } = true;
        [JsonProperty] public byte Brightness { get; set; } = 50;
        [JsonProperty] public byte Contrast { get; set; } = 50;
        [JsonProperty] public byte Fade { get; set; }

        public ObjectId ImageDefId
        {
            get => new ObjectId(ContextDatabase, ImageDefHandle);
            set => ImageDefHandle = value.HandleValue;
        }

        public string Path => (ImageDefId.Target as RasterImageDef)?.SourceFileName;
        public void AssociateRasterDef(RasterImageDef imageDef) => ImageDefHandle = imageDef.HandleValue;
    }

    public class UnderlayReference : ImageEntity { }

    public class RasterImageDef : DBObject
    {
        [JsonProperty] public string SourceFileName { get; set; }
        [JsonProperty] public Vector2d Size { get; private set; }
        public bool IsLoaded { get; private set; }
        public string ActiveFileName => SourceFileName;

        /// <summary>Reads the image's size in pixels from the file.</summary>
        public void Load()
        {
            if (!System.IO.File.Exists(SourceFileName)) throw new Runtime.Exception(ErrorStatus.FileNotFound, SourceFileName);
            using (var image = System.Drawing.Image.FromFile(SourceFileName))
                Size = new Vector2d(image.Width, image.Height);
            IsLoaded = true;
        }

        public void Unload(bool modifyDatabase) => IsLoaded = false;

        public static ObjectId GetImageDictionary(Database database)
        {
            var named = (DBDictionary)database.NamedObjectsDictionaryId.Target;
            return named.Contains("ACAD_IMAGE_DICT") ? named.GetAt("ACAD_IMAGE_DICT") : ObjectId.Null;
        }

        public static ObjectId CreateImageDictionary(Database database)
        {
            var named = (DBDictionary)database.NamedObjectsDictionaryId.Target;
            return named.Contains("ACAD_IMAGE_DICT") ? named.GetAt("ACAD_IMAGE_DICT") : named.SetAt("ACAD_IMAGE_DICT", new DBDictionary());
        }
    }

    public struct Rectangle3d
    {
        [JsonConstructor]
        public Rectangle3d(Point3d upperLeft, Point3d upperRight, Point3d lowerLeft, Point3d lowerRight)
        {
            UpperLeft = upperLeft;
            UpperRight = upperRight;
            LowerLeft = lowerLeft;
            LowerRight = lowerRight;
        }
        public Point3d UpperLeft { get; }
        public Point3d UpperRight { get; }
        public Point3d LowerLeft { get; }
        public Point3d LowerRight { get; }
    }

    /// <summary>An embedded OLE object; the stand-in keeps its frame and the file it was made from.</summary>
    public class Ole2Frame : ImageEntity
    {
        [JsonProperty] public string LinkPath { get; set; } = "";
        [JsonProperty] public string UserType { get; set; } = "";
        [JsonProperty] public bool AutoOutputQuality { get; set; } = true;
        [JsonProperty] public int OutputQuality { get; set; }
        [JsonProperty] public bool LockAspect { get; set; } = true;

        public Rectangle3d Position3d
        {
            get => new Rectangle3d(OriginPoint + VVector, OriginPoint + UVector + VVector, OriginPoint, OriginPoint + UVector);
            set
            {
                OriginPoint = value.LowerLeft;
                UVector = value.LowerRight - value.LowerLeft;
                VVector = value.UpperLeft - value.LowerLeft;
            }
        }

        public double WcsWidth => UVector.Length;
        public double WcsHeight => VVector.Length;
        [JsonProperty] public ItemType Type { get; set; } = ItemType.Embedded;

        public enum ItemType
        {
            Link = 1,
            Embedded = 2,
            Static = 3,
        }
    }
}
