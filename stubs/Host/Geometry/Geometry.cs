// Stand-in for the CAD host's geometry library (EvnoTec.ZaldeLix.Geometry): points, vectors, 4x4 matrices
// and collections with real maths, called members only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvnoTec.ZaldeLix.Geometry
{
    public struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }
        public double EqualPoint { get; }
        public static Tolerance Global { get; set; } = new Tolerance(1e-12, 1e-10);
    }

    public struct Point2d
    {
        [Newtonsoft.Json.JsonConstructor] public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Point2d Origin => new Point2d(0, 0);
        public double GetDistanceTo(Point2d point) => Math.Sqrt((X - point.X) * (X - point.X) + (Y - point.Y) * (Y - point.Y));
        public Vector2d GetVectorTo(Point2d point) => new Vector2d(point.X - X, point.Y - Y);
        public Point3d Convert3d() => new Point3d(X, Y, 0);
        public bool IsEqualTo(Point2d point) => IsEqualTo(point, Tolerance.Global);
        public bool IsEqualTo(Point2d point, Tolerance tolerance) => GetDistanceTo(point) <= tolerance.EqualPoint;
        public Point2d TransformBy(Matrix2d matrix) => matrix.Apply(this);
        public double[] ToArray() => new[] { X, Y };
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }

    public struct Vector2d
    {
        [Newtonsoft.Json.JsonConstructor] public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y);
        /// <summary>Angle from the X axis, 0 to 2π.</summary>
        public double Angle
        {
            get
            {
                double angle = Math.Atan2(Y, X);
                return angle < 0 ? angle + 2 * Math.PI : angle;
            }
        }
        public Vector2d GetNormal() => Length == 0 ? this : new Vector2d(X / Length, Y / Length);
        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;
        public double GetAngleTo(Vector2d v)
        {
            double denominator = Length * v.Length;
            return denominator == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / denominator)));
        }
        public Vector3d Convert3d() => new Vector3d(X, Y, 0);
        public static Vector2d operator *(Vector2d v, double s) => new Vector2d(v.X * s, v.Y * s);
        public static Vector2d operator *(double s, Vector2d v) => v * s;
        public static Vector2d operator /(Vector2d v, double s) => new Vector2d(v.X / s, v.Y / s);
        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.X, -a.Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }

    public struct Point3d
    {
        [Newtonsoft.Json.JsonConstructor] public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double GetDistanceTo(Point3d p) => (p - this).Length;
        public Vector3d GetVectorTo(Point3d p) => p - this;
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public Point2d Convert2d() => new Point2d(X, Y);
        /// <summary>The point projected into the plane, in the plane's own coordinates.</summary>
        public Point2d Convert2d(Plane plane)
        {
            Vector3d offset = this - plane.PointOnPlane;
            return new Point2d(offset.DotProduct(plane.XAxis), offset.DotProduct(plane.YAxis));
        }
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);
        public bool IsEqualTo(Point3d p, Tolerance tolerance) => GetDistanceTo(p) <= tolerance.EqualPoint;
        public Point3d Add(Vector3d v) => this + v;
        public Point3d Subtract(Vector3d v) => this - v;
        public double[] ToArray() => new[] { X, Y, Z };
        public double this[int index] => index == 0 ? X : index == 1 ? Y : Z;
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => p * s;
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static Point3d operator *(Matrix3d m, Point3d p) => m.Apply(p);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    public struct Vector3d
    {
        [Newtonsoft.Json.JsonConstructor] public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;
        public Vector3d GetNormal() => Length == 0 ? this : this / Length;
        public Vector3d Negate() => -this;
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double GetAngleTo(Vector3d v)
        {
            double denominator = Length * v.Length;
            return denominator == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / denominator)));
        }
        /// <summary>The angle to v seen from the reference axis, counter-clockwise, 0 to 2π.</summary>
        public double GetAngleTo(Vector3d v, Vector3d referenceVector)
        {
            double angle = GetAngleTo(v);
            return CrossProduct(v).DotProduct(referenceVector) < 0 ? 2 * Math.PI - angle : angle;
        }
        /// <summary>Any vector perpendicular to this one (the arbitrary-axis rule).</summary>
        public Vector3d GetPerpendicularVector()
        {
            Vector3d n = GetNormal();
            Vector3d axis = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? YAxis.CrossProduct(n) : ZAxis.CrossProduct(n);
            return axis.GetNormal();
        }
        public bool IsParallelTo(Vector3d v) => CrossProduct(v).Length <= Tolerance.Global.EqualVector * Math.Max(1, Length * v.Length);
        public bool IsPerpendicularTo(Vector3d v) => Math.Abs(DotProduct(v)) <= Tolerance.Global.EqualVector * Math.Max(1, Length * v.Length);
        public bool IsCodirectionalTo(Vector3d v) => IsParallelTo(v) && DotProduct(v) > 0;
        public bool IsEqualTo(Vector3d v) => (this - v).Length <= Tolerance.Global.EqualVector;
        public bool IsEqualTo(Vector3d v, Tolerance tolerance) => (this - v).Length <= tolerance.EqualVector;
        public Vector3d TransformBy(Matrix3d m) => m.Apply(this);
        public Vector2d Convert2d() => new Vector2d(X, Y);
        public Vector2d Convert2d(Plane plane) => new Vector2d(DotProduct(plane.XAxis), DotProduct(plane.YAxis));
        public double[] ToArray() => new[] { X, Y, Z };
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator *(double s, Vector3d v) => v * s;
        public static Vector3d operator *(Matrix3d m, Vector3d v) => m.Apply(v);
        public static Vector3d operator /(Vector3d v, double s) => new Vector3d(v.X / s, v.Y / s, v.Z / s);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    /// <summary>A plane through a point with a normal; its X axis follows the arbitrary-axis rule.</summary>
    public class Plane
    {
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }
        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
            XAxis = Normal.GetPerpendicularVector();
            YAxis = Normal.CrossProduct(XAxis).GetNormal();
        }
        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
        internal Vector3d YAxis { get; }
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        [Newtonsoft.Json.JsonConstructor] public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int index] => index == 0 ? X : index == 1 ? Y : Z;
        public double[] ToArray() => new[] { X, Y, Z };
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
        }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis => Xaxis.CrossProduct(Yaxis);
    }

    /// <summary>A 3x3 affine matrix of the plane, row-major.</summary>
    public struct Matrix2d
    {
        private readonly double[] m;
        internal Matrix2d(double[] values) { m = values; }
        private double[] M => m ?? new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        public static Matrix2d Identity => new Matrix2d(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
        public static Matrix2d Displacement(Vector2d v) => new Matrix2d(new double[] { 1, 0, v.X, 0, 1, v.Y, 0, 0, 1 });
        public static Matrix2d Rotation(double angle, Point2d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix2d(new[] { c, -s, center.X - c * center.X + s * center.Y, s, c, center.Y - s * center.X - c * center.Y, 0, 0, 1 });
        }
        internal Point2d Apply(Point2d p) => new Point2d(M[0] * p.X + M[1] * p.Y + M[2], M[3] * p.X + M[4] * p.Y + M[5]);
    }

    /// <summary>A 4x4 transform, row-major, acting on column vectors (p' = M p).</summary>
    public struct Matrix3d
    {
        private readonly double[] m;

        public Matrix3d(double[] values)
        {
            if (values == null || values.Length != 16) throw new ArgumentException("16 values expected");
            m = (double[])values.Clone();
        }

        private double[] M => m ?? IdentityValues();

        private static double[] IdentityValues() => new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public double this[int row, int column] => M[row * 4 + column];
        public static Matrix3d Identity => new Matrix3d(IdentityValues());
        public double[] ToArray() => (double[])M.Clone();

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double factor, Point3d center) =>
            new Matrix3d(new double[]
            {
                factor, 0, 0, center.X * (1 - factor),
                0, factor, 0, center.Y * (1 - factor),
                0, 0, factor, center.Z * (1 - factor),
                0, 0, 0, 1
            });

        /// <summary>Rotation by angle (radians, counter-clockwise seen against the axis) around axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var r = new Matrix3d(new double[]
            {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
                0, 0, 0, 1
            });
            return Displacement(center.GetAsVector()) * r * Displacement(-center.GetAsVector());
        }

        public static Matrix3d Mirroring(Line3d line)
        {
            Vector3d d = line.Direction.GetNormal();
            Point3d p = line.StartPoint;
            // Reflection in a line of the XY plane: 2 d d^T - I for x and y, z kept.
            var r = new Matrix3d(new double[]
            {
                2 * d.X * d.X - 1, 2 * d.X * d.Y, 0, 0,
                2 * d.X * d.Y, 2 * d.Y * d.Y - 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1
            });
            return Displacement(p.GetAsVector()) * r * Displacement(-p.GetAsVector());
        }

        /// <summary>Maps the plane's own coordinates (with the arbitrary-axis rule) to world coordinates.</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));

        public static Matrix3d PlaneToWorld(Plane plane) =>
            AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                plane.PointOnPlane, plane.XAxis, plane.YAxis, plane.Normal);

        public static Matrix3d WorldToPlane(Vector3d normal) => PlaneToWorld(normal).Inverse();
        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            Matrix3d from = FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis);
            Matrix3d to = FromAxes(toOrigin, toXAxis, toYAxis, toZAxis);
            return to * from.Inverse();
        }

        private static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(new Point3d(M[3], M[7], M[11]), new Vector3d(M[0], M[4], M[8]), new Vector3d(M[1], M[5], M[9]));

        public Vector3d Translation => new Vector3d(M[3], M[7], M[11]);

        public Matrix3d PreMultiplyBy(Matrix3d left) => left * this;
        public Matrix3d PostMultiplyBy(Matrix3d right) => this * right;

        public double GetScale() => Math.Pow(Math.Abs(Determinant3()), 1.0 / 3);

        private double Determinant3()
        {
            double[] a = M;
            return a[0] * (a[5] * a[10] - a[6] * a[9]) - a[1] * (a[4] * a[10] - a[6] * a[8]) + a[2] * (a[4] * a[9] - a[5] * a[8]);
        }

        public bool IsEqualTo(Matrix3d other)
        {
            for (int i = 0; i < 16; i++)
                if (Math.Abs(M[i] - other.M[i]) > Tolerance.Global.EqualPoint) return false;
            return true;
        }

        public Matrix3d Transpose()
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[j * 4 + i] = M[i * 4 + j];
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting.
            var a = (double[])M.Clone();
            var inv = IdentityValues();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                    if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = row;
                if (Math.Abs(a[pivot * 4 + col]) < 1e-300) throw new InvalidOperationException("singular matrix");
                if (pivot != col)
                    for (int k = 0; k < 4; k++)
                    {
                        Swap(a, pivot * 4 + k, col * 4 + k);
                        Swap(inv, pivot * 4 + k, col * 4 + k);
                    }
                double d = a[col * 4 + col];
                for (int k = 0; k < 4; k++) { a[col * 4 + k] /= d; inv[col * 4 + k] /= d; }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col) continue;
                    double f = a[row * 4 + col];
                    if (f == 0) continue;
                    for (int k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= f * a[col * 4 + k];
                        inv[row * 4 + k] -= f * inv[col * 4 + k];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        private static void Swap(double[] a, int i, int j)
        {
            double t = a[i];
            a[i] = a[j];
            a[j] = t;
        }

        internal Point3d Apply(Point3d p)
        {
            double[] a = M;
            double x = a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3];
            double y = a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7];
            double z = a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11];
            double w = a[12] * p.X + a[13] * p.Y + a[14] * p.Z + a[15];
            return w == 1 || w == 0 ? new Point3d(x, y, z) : new Point3d(x / w, y / w, z / w);
        }

        internal Vector3d Apply(Vector3d v)
        {
            double[] a = M;
            return new Vector3d(a[0] * v.X + a[1] * v.Y + a[2] * v.Z, a[4] * v.X + a[5] * v.Y + a[6] * v.Z, a[8] * v.X + a[9] * v.Y + a[10] * v.Z);
        }

        public static Matrix3d operator *(Matrix3d left, Matrix3d right)
        {
            double[] a = left.M, b = right.M;
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++) sum += a[i * 4 + k] * b[k * 4 + j];
                    r[i * 4 + j] = sum;
                }
            return new Matrix3d(r);
        }

        public static bool operator ==(Matrix3d a, Matrix3d b) => a.M.SequenceEqual(b.M);
        public static bool operator !=(Matrix3d a, Matrix3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Matrix3d other && other == this;
        public override int GetHashCode() => M.Aggregate(17, (h, v) => h * 31 + v.GetHashCode());
        public override string ToString() => "(" + string.Join(",", M.Select(v => v.ToString(CultureInfo.InvariantCulture))) + ")";
    }

    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) : base(points) { }
        public new void Add(Point3d point) => base.Add(point);
    }

    public class Point2dCollection : List<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(Point2d[] points) : base(points) { }
    }

    public class IntegerCollection : List<int>
    {
        public IntegerCollection() { }
        public IntegerCollection(int[] values) : base(values) { }
    }

    public class DoubleCollection : List<double>
    {
        public DoubleCollection() { }
        public DoubleCollection(double[] values) : base(values) { }
    }

    public class PointOnCurve3d
    {
        public PointOnCurve3d(Point3d point, double parameter) { Point = point; Parameter = parameter; }
        public Point3d Point { get; }
        public double Parameter { get; }
    }

    /// <summary>A curve given by a function of its parameter over [start, end].</summary>
    public class Curve3d
    {
        private readonly Func<double, Point3d> m_evaluate;

        public Curve3d(Func<double, Point3d> evaluate, double startParameter, double endParameter)
        {
            m_evaluate = evaluate;
            StartParameter = startParameter;
            EndParameter = endParameter;
        }

        public double StartParameter { get; }
        public double EndParameter { get; }
        public Point3d StartPoint => m_evaluate(StartParameter);
        public Point3d EndPoint => m_evaluate(EndParameter);
        public Point3d EvaluatePoint(double parameter) => m_evaluate(parameter);

        /// <summary>numSample points evenly spaced in the parameter, both ends included.</summary>
        public PointOnCurve3d[] GetSamplePoints(int numSample)
        {
            if (numSample < 2) numSample = 2;
            var result = new PointOnCurve3d[numSample];
            for (int i = 0; i < numSample; i++)
            {
                double t = StartParameter + (EndParameter - StartParameter) * i / (numSample - 1);
                result[i] = new PointOnCurve3d(m_evaluate(t), t);
            }
            return result;
        }
    }

    public class Line3d : Curve3d
    {
        public Line3d(Point3d start, Point3d end) : base(t => start + (end - start) * t, 0, 1)
        {
            Direction = end - start;
        }
        public Vector3d Direction { get; }
    }

    public class LineSegment3d : Line3d
    {
        public LineSegment3d(Point3d start, Point3d end) : base(start, end) { }
        public double Length => Direction.Length;
        public Point3d MidPoint => StartPoint + Direction / 2;
    }
}
