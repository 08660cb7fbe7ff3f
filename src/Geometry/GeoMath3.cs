namespace SOLLAVIK.Frame3D.Geometry;

/// <summary>Small 3-D helpers.</summary>
public static class GeoMath3
{
    /// <summary>Shortest distance from p to the segment a–b (to a when the segment has no length).</summary>
    public static double DistanceToSegment(Point3D p, Point3D a, Point3D b)
    {
        Point3D d = b - a;
        double len2 = d.LengthSquared;
        if (len2 < 1e-300) return p.DistanceTo(a);
        double t = Math.Max(0, Math.Min(1, Point3D.Dot(p - a, d) / len2));
        return p.DistanceTo(a + d * t);
    }

    /// <summary>Unit normal of the plane through a, b, c ((b − a) × (c − a)), or
    /// <see cref="Point3D.Zero"/> when the points are collinear.</summary>
    public static Point3D Normal(Point3D a, Point3D b, Point3D c)
    {
        Point3D u = b - a, v = c - a;
        Point3D n = Point3D.Cross(u, v);
        double scale = u.Length * v.Length;
        if (scale <= 0 || n.Length <= 1e-12 * scale) return Point3D.Zero;
        return n.Normalized();
    }
}
