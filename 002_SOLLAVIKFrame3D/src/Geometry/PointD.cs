namespace SOLLAVIK.Frame3D.Geometry;

/// <summary>A point or vector in a plane (section outlines, work-plane coordinates).</summary>
public struct PointD : IEquatable<PointD>
{
    public double X { get; set; }
    public double Y { get; set; }

    public PointD(double x, double y) { X = x; Y = y; }

    public static double Dot(PointD a, PointD b) => a.X * b.X + a.Y * b.Y;

    public double Length => Math.Sqrt(X * X + Y * Y);
    public double DistanceTo(PointD p) => (this - p).Length;

    public static PointD operator +(PointD a, PointD b) => new(a.X + b.X, a.Y + b.Y);
    public static PointD operator -(PointD a, PointD b) => new(a.X - b.X, a.Y - b.Y);
    public static PointD operator -(PointD a) => new(-a.X, -a.Y);
    public static PointD operator *(PointD a, double k) => new(a.X * k, a.Y * k);
    public static PointD operator *(double k, PointD a) => new(a.X * k, a.Y * k);
    public static PointD operator /(PointD a, double k) => new(a.X / k, a.Y / k);
    public static bool operator ==(PointD a, PointD b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(PointD a, PointD b) => !(a == b);

    public bool Equals(PointD other) => this == other;
    public override bool Equals(object? obj) => obj is PointD p && this == p;
    public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();
    public override string ToString() =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", X, Y);
}
