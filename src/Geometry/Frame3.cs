namespace SOLLAVIK.Frame3D.Geometry;

/// <summary>A local coordinate frame: three unit axes Ex, Ey, Ez (right-handed).
/// For a member, Ex runs along the member, Ey is the section's depth direction (local y) and
/// Ez = Ex × Ey.</summary>
public readonly struct Frame3
{
    public Point3D Ex { get; }
    public Point3D Ey { get; }
    public Point3D Ez { get; }

    public Frame3(Point3D ex, Point3D ey, Point3D ez) { Ex = ex; Ey = ey; Ez = ez; }

    /// <summary>
    /// Member axes from the direction of the member and the section angle β (degrees).
    /// β = 0: local y lies in the vertical plane through the member, pointing up; for a vertical
    /// member (axis within about 2.6° of global Z) local y is global X instead. β turns y and z
    /// about the member axis: at 90° y becomes the old z and z the old −y.
    /// </summary>
    public static Frame3 ForMember(Point3D direction, double betaDeg)
    {
        Point3D ex = direction.Normalized(Point3D.UnitX);
        Point3D ey = Math.Abs(ex.Z) > 0.999
            ? Point3D.UnitX.Perpendicular(ex).Normalized()
            : Point3D.UnitZ.Perpendicular(ex).Normalized();
        Point3D ez = Point3D.Cross(ex, ey);
        if (betaDeg == 0) return new Frame3(ex, ey, ez);
        double b = betaDeg * Math.PI / 180.0, c = Math.Cos(b), s = Math.Sin(b);
        return new Frame3(ex, ey * c + ez * s, ez * c - ey * s);
    }

    /// <summary>The rotation from global to local components: its rows are Ex, Ey and Ez.</summary>
    public double[,] Matrix() => new double[,]
    {
        { Ex.X, Ex.Y, Ex.Z },
        { Ey.X, Ey.Y, Ey.Z },
        { Ez.X, Ez.Y, Ez.Z },
    };

    /// <summary>Components of a global vector in this frame.</summary>
    public Point3D ToLocal(Point3D v) => new(Point3D.Dot(v, Ex), Point3D.Dot(v, Ey), Point3D.Dot(v, Ez));

    /// <summary>The global vector of local components.</summary>
    public Point3D ToGlobal(Point3D v) => Ex * v.X + Ey * v.Y + Ez * v.Z;
}
