/*
 * Mutable point. JsonIgnore excludes Z from JSON, so a point read back from JSON has Z = 0, while
 * Distance and Equals still use Z.
 */
using Newtonsoft.Json;
using System;


namespace Welnolia.Tormetro.Core.Geometry
{
    class Point3D
    {
        public Point3D()
        {

        }

        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        [JsonIgnore]
        public double Z { get; set; }

        public double Distance(Point3D pt)
        {
            return Math.Sqrt((X - pt.X) * (X - pt.X) + (Y - pt.Y) * (Y - pt.Y) + (Z - pt.Z) * (Z - pt.Z));
        }

        public static Point3D operator +(Point3D left, Point3D right)
        {
            // Returns a new point; neither operand changes.
            return new Point3D(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public override bool Equals(object obj)
        {
            // Checks reference equality first; otherwise X, Y and Z must match exactly, with no
            // tolerance.
            if (base.Equals(obj)) return true;
            if (!(obj is Point3D)) return false;
            var temp = obj as Point3D;
            return X == temp.X && Y == temp.Y && Z == temp.Z;
        }

        public override string ToString()
        {
            // Prints X and Y only.
            return string.Format("({0},{1})", X, Y);
        }
    }
}
