using System.Text.Json.Serialization;

namespace SOLLAVIK.Frame3D.Geometry;

/// <summary>A point or vector in 3-D space (global X, Y, Z). Plain value type: arithmetic,
/// dot and cross products, length and normalising.</summary>
public struct Point3D : IEquatable<Point3D>
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    [JsonConstructor]
    public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

    public static Point3D Zero => new(0, 0, 0);
    public static Point3D UnitX => new(1, 0, 0);
    public static Point3D UnitY => new(0, 1, 0);
    public static Point3D UnitZ => new(0, 0, 1);

    [JsonIgnore] public double LengthSquared => X * X + Y * Y + Z * Z;
    [JsonIgnore] public double Length => Math.Sqrt(LengthSquared);

    public static double Dot(Point3D a, Point3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    public static Point3D Cross(Point3D a, Point3D b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    /// <summary>a + (b − a)·t: t = 0 gives a, t = 1 gives b.</summary>
    public static Point3D Lerp(Point3D a, Point3D b, double t) =>
        new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);

    /// <summary>The unit vector along this one; a zero vector stays zero.</summary>
    public Point3D Normalized() => Normalized(Zero);

    /// <summary>The unit vector along this one, or <paramref name="fallback"/> when the
    /// length is (practically) zero.</summary>
    public Point3D Normalized(Point3D fallback)
    {
        double l = Length;
        return l < 1e-15 || double.IsNaN(l) ? fallback : new Point3D(X / l, Y / l, Z / l);
    }

    public double DistanceTo(Point3D p) => (this - p).Length;

    /// <summary>The part of this vector perpendicular to <paramref name="axis"/> (any length):
    /// v − axis·(v·axis)/|axis|². A zero axis leaves the vector as it is.</summary>
    public Point3D Perpendicular(Point3D axis)
    {
        double a2 = axis.LengthSquared;
        return a2 < 1e-300 ? this : this - axis * (Dot(this, axis) / a2);
    }

    /// <summary>Some unit vector perpendicular to this one: the cross product with the global
    /// axis least parallel to it.</summary>
    public Point3D AnyPerpendicular()
    {
        double ax = Math.Abs(X), ay = Math.Abs(Y), az = Math.Abs(Z);
        Point3D other = ax <= ay && ax <= az ? UnitX : ay <= az ? UnitY : UnitZ;
        return Cross(this, other).Normalized(UnitX);
    }

    /// <summary>This vector turned about <paramref name="axis"/> (through the origin) by
    /// <paramref name="angleRad"/> radians, right-hand rule (Rodrigues' formula).</summary>
    public Point3D RotateAbout(Point3D axis, double angleRad)
    {
        Point3D k = axis.Normalized();
        if (k == Zero) return this;
        double c = Math.Cos(angleRad), s = Math.Sin(angleRad);
        return this * c + Cross(k, this) * s + k * (Dot(k, this) * (1 - c));
    }

    public static Point3D operator +(Point3D a, Point3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3D operator -(Point3D a, Point3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3D operator -(Point3D a) => new(-a.X, -a.Y, -a.Z);
    public static Point3D operator *(Point3D a, double k) => new(a.X * k, a.Y * k, a.Z * k);
    public static bool operator ==(Point3D a, Point3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3D a, Point3D b) => !(a == b);

    public bool Equals(Point3D other) => this == other;
    public override bool Equals(object? obj) => obj is Point3D p && this == p;
    public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
    public override string ToString() =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
}
