namespace SOLLAVIK.Frame3D.Geometry;

/// <summary>An axis-aligned bounding box. <see cref="Empty"/> holds nothing (Min above Max);
/// including a point grows it to cover the point.</summary>
public readonly struct Box3D
{
    public Point3D Min { get; }
    public Point3D Max { get; }

    public Box3D(Point3D min, Point3D max) { Min = min; Max = max; }

    public static Box3D Empty => new(
        new Point3D(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity),
        new Point3D(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity));

    public bool IsEmpty => Min.X > Max.X || Min.Y > Max.Y || Min.Z > Max.Z;

    public static Box3D FromPoints(params Point3D[] points)
    {
        Box3D b = Empty;
        foreach (Point3D p in points) b = b.Include(p);
        return b;
    }

    public Box3D Include(Point3D p) => new(
        new Point3D(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z)),
        new Point3D(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z)));

    /// <summary>The smallest box holding both boxes.</summary>
    public Box3D Union(Box3D b) => b.IsEmpty ? this : IsEmpty ? b : Include(b.Min).Include(b.Max);

    /// <summary>The box grown by d on every side; an empty box stays empty.</summary>
    public Box3D Inflate(double d) => IsEmpty ? this
        : new(new Point3D(Min.X - d, Min.Y - d, Min.Z - d), new Point3D(Max.X + d, Max.Y + d, Max.Z + d));

    /// <summary>True when the boxes overlap or touch.</summary>
    public bool Intersects(Box3D o) => !IsEmpty && !o.IsEmpty &&
        Min.X <= o.Max.X && o.Min.X <= Max.X && Min.Y <= o.Max.Y && o.Min.Y <= Max.Y &&
        Min.Z <= o.Max.Z && o.Min.Z <= Max.Z;

    public Point3D Center => (Min + Max) * 0.5;

    /// <summary>Length of the box's space diagonal; 0 for an empty box.</summary>
    public double Diagonal => IsEmpty ? 0 : (Max - Min).Length;
}
