/*
 * Holds the load values themselves: six-component joint loads, and per-case member records made of
 * a uniform load, linearly varying patches, point loads and a temperature triple. Positions along
 * a member are fractions 0..1 of its length. Each type has an IsZero test, which the model uses to
 * decide whether a load still counts. Each also has a Clone that gives the copy its own arrays and
 * lists.
 */
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>A joint load: six force components and six prescribed displacements.</summary>
public sealed class NodalLoad
{
    public double[] F = new double[6];
    public double[] D = new double[6];

    public bool IsZero
    {
        get
        {
            // Both forces and prescribed displacements must be zero, so a load with only a
            // displacement set is not zero even though HasForce is false.
            for (int i = 0; i < 6; i++) if (F[i] != 0 || D[i] != 0) return false;
            return true;
        }
    }

    public bool HasForce
    {
        get
        {
            for (int i = 0; i < 6; i++) if (F[i] != 0) return true;
            return false;
        }
    }

    public NodalLoad Clone() => new NodalLoad { F = (double[])F.Clone(), D = (double[])D.Clone() };
}

/// <summary>The loads a member carries in one case: uniform, partial patches, point loads and temperature.</summary>
public sealed class MemberLoad
{
    public double Wx, Wy, Wz;
    public LoadAxes Axes = LoadAxes.Global;
    public List<DistributedPatch> Patches = new();
    public List<MemberPointLoad> Points = new();
    public double DeltaT, DeltaTGradient, DeltaTGradientZ;

    public bool HasUniform => Wx != 0 || Wy != 0 || Wz != 0;
    public bool HasTemperature => DeltaT != 0 || DeltaTGradient != 0 || DeltaTGradientZ != 0;

    public bool HasDistributed
    {
        get
        {
            if (HasUniform) return true;
            foreach (var p in Patches) if (!p.IsZero) return true;
            return false;
        }
    }

    /// <summary>
    /// Patches count only when they are non-zero, but any entry in Points, even an all-zero one,
    /// keeps the record non-empty.
    /// </summary>
    public bool IsZero => !HasDistributed && Points.Count == 0 && !HasTemperature;

    /// <summary>The uniform load as a full-length patch, followed by every non-zero patch.</summary>
    public List<DistributedPatch> AllPatches()
    {
        var r = new List<DistributedPatch>();
        // The uniform load becomes a patch from 0 to 1 with equal end values. The other patches
        // are this record's own objects, not copies.
        if (HasUniform) r.Add(new DistributedPatch { Start = 0.0, End = 1.0, Wx1 = Wx, Wy1 = Wy, Wz1 = Wz, Wx2 = Wx, Wy2 = Wy, Wz2 = Wz, Axes = Axes });
        foreach (var p in Patches) if (!p.IsZero) r.Add(p);
        return r;
    }

    public MemberLoad Clone()
    {
        var c = (MemberLoad)MemberwiseClone();
        // Both lists are rebuilt from element clones, so the copy shares no patch or point with
        // the source.
        c.Points = new List<MemberPointLoad>();
        foreach (var p in Points) c.Points.Add(p.Clone());
        c.Patches = new List<DistributedPatch>();
        foreach (var p in Patches) c.Patches.Add(p.Clone());
        return c;
    }
}

/// <summary>A linearly varying load over [Start, End] of the member length (fractions 0..1).</summary>
public sealed class DistributedPatch
{
    public double Start;
    public double End = 1.0;
    public double Wx1, Wy1, Wz1;
    public double Wx2, Wy2, Wz2;
    public LoadAxes Axes = LoadAxes.Global;

    /// <summary>
    /// A patch whose End is at or before Start counts as zero whatever its intensities.
    /// </summary>
    public bool IsZero => End <= Start || Wx1 == 0 && Wy1 == 0 && Wz1 == 0 && Wx2 == 0 && Wy2 == 0 && Wz2 == 0;

    public bool Covers(double f) => f >= Start - 1e-12 && f <= End + 1e-12;

    public Point3D W1 => new Point3D(Wx1, Wy1, Wz1);
    public Point3D W2 => new Point3D(Wx2, Wy2, Wz2);

    /// <summary>Load intensity at fraction <paramref name="f"/>; zero outside the patch.</summary>
    public Point3D At(double f)
    {
        if (!Covers(f) || End <= Start) return Point3D.Zero;
        // Clamping keeps t in 0..1 where Covers accepted f inside its 1e-12 tolerance. Example:
        // Start 0.2, End 0.6 and Wz from -10 to -2 give, at f 0.4, t 0.5 and Wz -6.
        double t = Math.Clamp((f - Start) / (End - Start), 0.0, 1.0);
        return W1 + (W2 - W1) * t;
    }

    /// <summary>The part of this patch inside [a, b], re-expressed as fractions of that interval; null if none.</summary>
    public DistributedPatch? Slice(double a, double b)
    {
        double s = Math.Max(Start, a);
        double e = Math.Min(End, b);
        // Returns null when the overlap or the interval is shorter than 1e-12. Example: Start 0.2,
        // End 0.8 and Wy from -10 to -4, sliced to [0.5, 1], give Start 0, End 0.6 and Wy from -7
        // to -4.
        if (e - s <= 1e-12 || b - a <= 1e-12) return null;
        var w1 = At(s);
        var w2 = At(e);
        return new DistributedPatch
        {
            Start = (s - a) / (b - a), End = (e - a) / (b - a),
            Wx1 = w1.X, Wy1 = w1.Y, Wz1 = w1.Z, Wx2 = w2.X, Wy2 = w2.Y, Wz2 = w2.Z, Axes = Axes,
        };
    }

    /// <summary>Mirror the patch for a member whose ends are swapped.</summary>
    public void Reverse()
    {
        // Start 0.2 and End 0.5 become Start 0.5 and End 0.8, and the start and end intensities
        // swap.
        double s = 1.0 - End;
        double e = 1.0 - Start;
        Start = s;
        End = e;
        double t = Wx1; Wx1 = Wx2; Wx2 = t;
        t = Wy1; Wy1 = Wy2; Wy2 = t;
        t = Wz1; Wz1 = Wz2; Wz2 = t;
        // For local axes the x and z intensities also change sign. The y intensity, and every
        // component of a global patch, keep their sign.
        if (Axes == LoadAxes.Local)
        {
            Wx1 = -Wx1; Wx2 = -Wx2;
            Wz1 = -Wz1; Wz2 = -Wz2;
        }
    }

    public DistributedPatch Clone() => (DistributedPatch)MemberwiseClone();
}

/// <summary>A concentrated force and moment at a fraction of the member length.</summary>
public sealed class MemberPointLoad
{
    public double Position = 0.5;
    public double Px, Py, Pz;
    public double Mx, My, Mz;
    public LoadAxes Axes = LoadAxes.Global;

    public bool IsZero => Px == 0 && Py == 0 && Pz == 0 && Mx == 0 && My == 0 && Mz == 0;

    public Point3D Force => new Point3D(Px, Py, Pz);
    public Point3D Moment => new Point3D(Mx, My, Mz);

    public MemberPointLoad Clone() => (MemberPointLoad)MemberwiseClone();
}
