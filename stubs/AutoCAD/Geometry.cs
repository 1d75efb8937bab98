// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry: the points, vectors, plane and segments that
// the plug-in calls, computed for real.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry {
    public struct Tolerance {
        public Tolerance(double equalVector, double equalPoint) {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }
        public double EqualPoint { get; }
    }

    public struct Point3d {
        public Point3d(double x, double y, double z) {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d {
        public Vector3d(double x, double y, double z) {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double Length => Math.Sqrt(DotProduct(this));

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public Vector3d GetNormal() => this * (1.0 / Length);

        public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
    }

    public struct Point2d {
        public Point2d(double x, double y) {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public Vector2d GetVectorTo(Point2d other) => other - this;

        public double GetDistanceTo(Point2d other) => (other - this).Length;

        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
    }

    public struct Vector2d {
        public Vector2d(double x, double y) {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>Measured from +X, counter-clockwise, in [0, 2pi).</summary>
        public double Angle {
            get {
                double a = Math.Atan2(Y, X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        public Vector2d GetNormal() => new Vector2d(X / Length, Y / Length);

        public Vector2d RotateBy(double angle) {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Vector2d(X * c - Y * s, X * s + Y * c);
        }

        public bool IsPerpendicularTo(Vector2d v, Tolerance tol) {
            if (Length == 0 || v.Length == 0) {
                return false;
            }
            Vector2d a = GetNormal(), b = v.GetNormal();
            return Math.Abs(a.X * b.X + a.Y * b.Y) <= tol.EqualVector;
        }

        public bool IsCodirectionalTo(Vector2d v, Tolerance tol) {
            if (Length == 0 || v.Length == 0) {
                return false;
            }
            return (GetNormal() - v.GetNormal()).Length <= tol.EqualVector;
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
    }

    public class Point3dCollection : List<Point3d> {
        public Point3dCollection(Point3d[] points) : base(points) { }
    }

    public class PointOnCurve3d {
        private readonly Point3d point;

        internal PointOnCurve3d(Point3d point) {
            this.point = point;
        }

        public Point3d GetPoint() => point;
    }

    public class PointOnCurve2d {
        internal PointOnCurve2d(Point2d point) {
            Point = point;
        }

        public Point2d Point { get; }
    }

    public class Plane {
        private readonly Point3d origin;
        private readonly Vector3d normal;

        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis) {
            this.origin = origin;
            normal = uAxis.CrossProduct(vAxis).GetNormal();
        }

        /// <summary>The point where the segment crosses the plane; none when it is parallel, lies in
        /// the plane or ends before reaching it.</summary>
        public Point3d[] IntersectWith(LineSegment3d line) {
            Vector3d d = line.EndPoint - line.StartPoint;
            double denom = normal.DotProduct(d);
            // Parallelism and the segment ends are tested against a fixed threshold of 1e-12 here,
            // not against Tolerance.Global as AutoCAD's overload without a tolerance argument
            // does.
            if (Math.Abs(denom) < 1e-12 * Math.Max(1.0, d.Length)) {
                return new Point3d[0];
            }
            double t = normal.DotProduct(origin - line.StartPoint) / denom;
            if (t < -1e-12 || t > 1 + 1e-12) {
                return new Point3d[0];
            }
            return new[] { line.StartPoint + d * t };
        }
    }

    public class LineSegment3d {
        public LineSegment3d(Point3d start, Point3d end) {
            StartPoint = start;
            EndPoint = end;
        }

        public LineSegment3d(Point3d start, Vector3d direction) : this(start, start + direction) { }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }

        private double ParameterOf(Point3d pt) {
            Vector3d d = EndPoint - StartPoint;
            double len2 = d.DotProduct(d);
            return len2 == 0 ? 0 : Math.Max(0, Math.Min(1, (pt - StartPoint).DotProduct(d) / len2));
        }

        public PointOnCurve3d GetClosestPointTo(Point3d pt) =>
            new PointOnCurve3d(StartPoint + (EndPoint - StartPoint) * ParameterOf(pt));

        /// <summary>The point where the two segments meet within tol.EqualPoint; parallel segments
        /// give none.</summary>
        public Point3d[] IntersectWith(LineSegment3d other, Tolerance tol) {
            Vector3d d1 = EndPoint - StartPoint, d2 = other.EndPoint - other.StartPoint;
            Vector3d n = d1.CrossProduct(d2);
            if (d1.Length == 0 || d2.Length == 0 || n.Length <= tol.EqualVector * d1.Length * d2.Length) {
                return new Point3d[0];
            }
            // Closest points of the two infinite lines, then clamped to the segments.
            Vector3d r = other.StartPoint - StartPoint;
            double nn = n.DotProduct(n);
            double t = r.CrossProduct(d2).DotProduct(n) / nn;
            double u = r.CrossProduct(d1).DotProduct(n) / nn;
            Point3d p1 = StartPoint + d1 * Math.Max(0, Math.Min(1, t));
            Point3d p2 = other.StartPoint + d2 * Math.Max(0, Math.Min(1, u));
            if (p1.DistanceTo(p2) > tol.EqualPoint) {
                return new Point3d[0];
            }
            return new[] { p1 };
        }
    }

    public class LineSegment2d {
        public LineSegment2d(Point2d start, Point2d end) {
            StartPoint = start;
            EndPoint = end;
        }

        public LineSegment2d(Point2d start, Vector2d direction) : this(start, start + direction) { }

        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }

        public PointOnCurve2d GetClosestPointTo(Point2d pt) {
            Vector2d d = EndPoint - StartPoint;
            double len2 = d.X * d.X + d.Y * d.Y;
            Vector2d r = pt - StartPoint;
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, (r.X * d.X + r.Y * d.Y) / len2));
            return new PointOnCurve2d(new Point2d(StartPoint.X + d.X * t, StartPoint.Y + d.Y * t));
        }

        /// <summary>The point where the two segments meet within tol.EqualPoint; parallel segments
        /// give none.</summary>
        public Point2d[] IntersectWith(LineSegment2d other, Tolerance tol) {
            Vector2d d1 = EndPoint - StartPoint, d2 = other.EndPoint - other.StartPoint;
            double cross = d1.X * d2.Y - d1.Y * d2.X;
            if (d1.Length == 0 || d2.Length == 0 || Math.Abs(cross) <= tol.EqualVector * d1.Length * d2.Length) {
                return new Point2d[0];
            }
            Vector2d r = other.StartPoint - StartPoint;
            double t = (r.X * d2.Y - r.Y * d2.X) / cross;
            double u = (r.X * d1.Y - r.Y * d1.X) / cross;
            double e1 = tol.EqualPoint / d1.Length, e2 = tol.EqualPoint / d2.Length;
            if (t < -e1 || t > 1 + e1 || u < -e2 || u > 1 + e2) {
                return new Point2d[0];
            }
            return new[] { new Point2d(StartPoint.X + d1.X * t, StartPoint.Y + d1.Y * t) };
        }
    }
}
