// Stand-in for the host: entity members and entity types that the coordinate-system switch of
// the GIS plug-in calls (called members only).
using System.Collections;
using System.Collections.Generic;
using EvnoTec.ZaldeLix.Geometry;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public partial class Ray
    {
        public Point3d BasePoint { get => StartPoint; set => StartPoint = value; }
        public Point3d SecondPoint { get => EndPoint; set => EndPoint = value; }
    }

    public partial class Xline
    {
        public Point3d BasePoint { get => StartPoint; set => StartPoint = value; }
        public Point3d SecondPoint { get => EndPoint; set => EndPoint = value; }
    }

    public partial class Circle
    {
        [JsonProperty] public double Thickness { get; set; }
    }

    public partial class Arc
    {
        [JsonProperty] public double Thickness { get; set; }
    }

    /// <summary>Enumerating the polyline gives the ids of its vertex objects.</summary>
    public partial class Polyline2d : IEnumerable
    {
        [JsonProperty] internal List<long> VertexHandles = new List<long>();
        [JsonProperty] public double ConstantWidth { get; set; }

        public IEnumerator GetEnumerator() => PolylineVertices.Of(this, Points, VertexHandles, () => new Vertex2d()).GetEnumerator();
    }

    public partial class Polyline3d : IEnumerable
    {
        [JsonProperty] internal List<long> VertexHandles = new List<long>();

        public IEnumerator GetEnumerator() => PolylineVertices.Of(this, Points, VertexHandles, () => new PolylineVertex3d()).GetEnumerator();
    }

    /// <summary>A vertex of a polyline writes a new position back into its polyline.</summary>
    public abstract partial class Vertex
    {
        [JsonProperty] internal long PolylineHandle;
        [JsonProperty] internal int PolylineIndex = -1;

        partial void PositionChanged()
        {
            if (PolylineIndex < 0 || OwnerDatabase == null)
            {
                return;
            }
            DBObject owner = OwnerDatabase.Find(PolylineHandle);
            List<Point3d> points = owner is Polyline2d p2 ? p2.Points : owner is Polyline3d p3 ? p3.Points : null;
            if (points != null && PolylineIndex < points.Count)
            {
                points[PolylineIndex] = Position;
            }
        }
    }

    internal static class PolylineVertices
    {
        /// <summary>
        /// The vertex objects of a polyline in the database, made on first use and kept at the
        /// polyline's current points.
        /// </summary>
        internal static List<ObjectId> Of(Curve polyline, List<Point3d> points, List<long> handles, System.Func<Vertex> create)
        {
            var ids = new List<ObjectId>();
            Database db = polyline.Database;
            if (db == null)
            {
                return ids;
            }
            // When the number of handles differs from the number of points, this stub makes new
            // vertex objects, and each enumeration overwrites their positions from Points, so
            // vertex ids change after points are added or removed; in the host, vertices are
            // lasting objects of the polyline.
            if (handles.Count != points.Count)
            {
                handles.Clear();
                for (int i = 0; i < points.Count; i++)
                {
                    Vertex vertex = create();
                    vertex.PolylineHandle = polyline.ObjectId.HandleValue;
                    vertex.PolylineIndex = i;
                    handles.Add(db.AddObject(vertex, polyline.ObjectId).HandleValue);
                }
            }
            for (int i = 0; i < handles.Count; i++)
            {
                if (db.Find(handles[i]) is Vertex vertex)
                {
                    vertex.Position = points[i];
                    ids.Add(vertex.ObjectId);
                }
            }
            return ids;
        }
    }

    public partial class Leader
    {
        public int NumVertices => Points.Count;
        public Point3d VertexAt(int index) => Points[index];
        public void SetVertexAt(int index, Point3d point) => Points[index] = point;
    }

    public partial class Mline
    {
        [JsonProperty] public double Scale { get; set; } = 1;
        public int NumberOfVertices => Corners.Count;
        public Point3d VertexAt(int index) => Corners[index];
        public void MoveVertexAt(int index, Point3d point) => Corners[index] = point;
    }

    public abstract class Image : ImageEntity { }

    public class BlockBegin : Entity { }

    public class BlockEnd : Entity { }

    public class FeatureControlFrame : Entity { }
}
