/*
 * Plane points and vectors as a mutable value type, with addition, subtraction, scaling, a dot
 * product and lengths; a distance is the length of the difference.
 */
namespace SOLLAVIK.Frame3D.Geometry;

/// <summary>A point or vector in a plane (section outlines, work-plane coordinates).</summary>
public struct PointD
{
    public double X { get; set; }
    public double Y { get; set; }

    public PointD(double x, double y) { X = x; Y = y; }

    public static double Dot(PointD a, PointD b) => a.X * b.X + a.Y * b.Y;

    /// <summary>
    /// Euclidean length: (3, 4) gives 5.
    /// </summary>
    public double Length => Math.Sqrt(X * X + Y * Y);
    public double DistanceTo(PointD p) => (this - p).Length;

    public static PointD operator +(PointD a, PointD b) => new(a.X + b.X, a.Y + b.Y);
    public static PointD operator -(PointD a, PointD b) => new(a.X - b.X, a.Y - b.Y);
    public static PointD operator *(PointD a, double k) => new(a.X * k, a.Y * k);
}
