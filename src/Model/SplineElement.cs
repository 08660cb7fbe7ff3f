/*
 * Models a curve through fit points stored in chord units, with the end nodes fixed at (0,0) and
 * (1,0). Every evaluation builds that full list with ThroughLocal, runs centripetal Catmull-Rom
 * through it with Evaluate, and maps the result to world space with ToWorld. Length and
 * ParamAtFraction both rebuild a polyline table of cumulative distance against t on each call.
 * Splitting resamples eight interior points into a new spline.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.ComponentModel;
using SOLLAVIK.Frame3D.Geometry;

/// <summary>A member that passes through fit points between two nodes, using a
/// Catmull-Rom interpolating curve. The fit points are stored in a working plane —
/// x along the chord, y to the left of it viewed along the chord with the plane
/// normal toward the observer.</summary>
public sealed class SplineElement : CurveMember
{
    /// <summary>
    /// Because the fit points are in chord units, moving an end node carries the whole curve with
    /// it.
    /// </summary>
    private readonly List<PointD> _fitLocal;   // working coordinates, excludes the two end nodes

    internal SplineElement(Node n1, Node n2, IEnumerable<Point3D> fitWorld, Point3D planeNormal) : base(n1, n2, planeNormal)
    {
        _fitLocal = [];
        foreach (var p in fitWorld) _fitLocal.Add(ToLocal(p));
    }

    /// <summary>A spline is not reversed; this always reports false.</summary>
    public override bool Reverse() => false;

    private SplineElement(Node n1, Node n2, List<PointD> fitLocal, Point3D planeNormal, bool _) : base(n1, n2, planeNormal)
    {
        // Takes the list as given, without any conversion. FromLocal and CloneWith pass in a fresh
        // copy.
        _fitLocal = fitLocal;
    }

    [Category("Geometry")]
    [ReadOnly(true)]
    [DisplayName("Fit points")]
    public int FitPointCount => _fitLocal.Count;

    /// <summary>Fit points in the plane's working coordinates ((0,0) and (1,0) are the ends).</summary>
    [Browsable(false)]
    public IReadOnlyList<PointD> FitPointsLocal => _fitLocal;

    internal static SplineElement FromLocal(Node n1, Node n2, IEnumerable<PointD> local, Point3D planeNormal) =>
        new(n1, n2, [.. local], planeNormal, true);

    private List<PointD> ThroughLocal()
    {
        var pts = new List<PointD> { new(0, 0) };
        pts.AddRange(_fitLocal);
        pts.Add(new(1, 0));
        return pts;
    }

    [Browsable(false)]
    public override IReadOnlyList<Point3D> Handles
    {
        // Returns a new list on each read, holding the fit points only; the end nodes are not
        // draggable handles here.
        get { var l = new List<Point3D>(); foreach (var p in _fitLocal) l.Add(ToWorld(p)); return l; }
    }

    public override void SetHandle(int i, Point3D world)
    {
        // An index outside the fit point range is ignored.
        if (i >= 0 && i < _fitLocal.Count) _fitLocal[i] = ToLocal(world);
    }

    public override Point3D PointAt(double t) => ToWorld(Evaluate(ThroughLocal(), t));

    public static List<PointD> SampleThrough(List<PointD> through, int segments)
    {
        var pts = new List<PointD>(segments + 1);
        for (int i = 0; i <= segments; i++) pts.Add(Evaluate(through, (double)i / segments));
        return pts;
    }

    /// <summary>Centripetal Catmull-Rom evaluation through the points; t runs 0..1 over
    /// the whole list, each span taking an equal share.</summary>
    internal static PointD Evaluate(List<PointD> p, double t)
    {
        int n = p.Count - 1;
        // ThroughLocal always supplies at least two points. A single point is returned unchanged.
        if (n <= 0) return p[0];
        double g = Math.Clamp(t, 0.0, 1.0) * n;
        // Spreads t over n spans and caps the span index so that t = 1 ends the last span. With 4
        // points (n = 3), t = 0.5 gives span 1 at s = 0.5, and t = 1 gives span 2 at s = 1.
        int seg = Math.Min((int)g, n - 1);
        // Local parameter in 0..1 across the span.
        double s = g - seg;
        // The four control points of this span, with phantom ends where the real spline has none.
        var p0 = seg > 0 ? p[seg - 1] : p[0] * 2 - p[1];
        var p3 = seg + 2 < p.Count ? p[seg + 2] : p[n] * 2 - p[n - 1];
        return CatmullRom(p0, p[seg], p[seg + 1], p3, s);
    }

    // One span from p1 to p2, with knot spacing √|Δ| and the local parameter
    // remapped onto the knot values.
    private static PointD CatmullRom(PointD p0, PointD p1, PointD p2, PointD p3, double s)
    {
        // Knot steps are the square root of the distance, which is the centripetal form. The floor
        // in Knot prevents division by zero on coincident points.
        double k0 = 0, k1 = k0 + Knot(p0, p1), k2 = k1 + Knot(p1, p2), k3 = k2 + Knot(p2, p3);
        double u = k1 + s * (k2 - k1);
        var a1 = Lerp(p0, p1, k0, k1, u);
        var a2 = Lerp(p1, p2, k1, k2, u);
        var a3 = Lerp(p2, p3, k2, k3, u);
        var b1 = Lerp(a1, a2, k0, k2, u);
        var b2 = Lerp(a2, a3, k1, k3, u);
        // Three levels of blends between the knots. At u = k1 the result is p1 and at u = k2 it is
        // p2, so each span passes through its ends.
        return Lerp(b1, b2, k1, k2, u);
    }

    private static double Knot(PointD a, PointD b) => Math.Max(Math.Sqrt(a.DistanceTo(b)), 1e-12);

    // Linear blend of two PointD with explicit scalar knot values.
    private static PointD Lerp(PointD a, PointD b, double ta, double tb, double t) =>
        a * ((tb - t) / (tb - ta)) + b * ((t - ta) / (tb - ta));

    public override List<Point3D> Sample(int segments)
    {
        var through = ThroughLocal();
        // Guarantees at least four samples per point of the through list. Three fit points make
        // five points, so at least 20 segments are used.
        int n = Math.Max(segments, through.Count * 4);
        var list = new List<Point3D>(n + 1);
        for (int i = 0; i <= n; i++) list.Add(ToWorld(Evaluate(through, (double)i / n)));
        return list;
    }

    // ---- Arc length & even subdivision -----------------------------------

    private void LengthTable(out double[] t, out double[] s)
    {
        var through = ThroughLocal();
        // A table of at least 256 steps and 64 per span. t[0] and s[0] stay 0, and the t = 0 point
        // is node 1 itself.
        int n = Math.Max(256, 64 * (through.Count - 1));
        t = new double[n + 1];
        s = new double[n + 1];
        var prev = _n1.Position;
        for (int i = 1; i <= n; i++)
        {
            t[i] = (double)i / n;
            var p = ToWorld(Evaluate(through, t[i]));
            s[i] = s[i - 1] + p.DistanceTo(prev);
            prev = p;
        }
    }

    /// <summary>
    /// The chord polyline length is an approximation that never exceeds the true curve length.
    /// </summary>
    public override double Length { get { LengthTable(out _, out var s); return s[^1]; } }

    public override double ParamAtFraction(double fraction)
    {
        LengthTable(out var t, out var s);
        double target = Math.Clamp(fraction, 0.0, 1.0) * s[^1];
        // The cumulative distances never decrease, so a binary search works. A miss returns the
        // complement of the insertion index, and the code then interpolates linearly between the
        // two neighbouring table rows.
        int i = Array.BinarySearch(s, target);
        if (i >= 0) return t[i];
        i = ~i;
        if (i <= 0) return 0;
        if (i >= s.Length) return 1;
        // The floor guards against repeated table points with zero gap.
        double f = (target - s[i - 1]) / Math.Max(s[i] - s[i - 1], 1e-300);
        return t[i - 1] + f * (t[i] - t[i - 1]);
    }

    internal override Entity CloneWith(NodeCopier map) =>
        CopyPropsTo(FromLocal(map.Map(_n1), map.Map(_n2), [.. _fitLocal], map.MapDirection(PlaneNormal)));

    // Approximate piece: eight points sampled evenly inside t0..t1 become its fit points.
    internal override Member SubMember(double t0, double t1, Node a, Node b)
    {
        var fit = new List<Point3D>();
        // Taking i/9 for i = 1..8 keeps the samples strictly inside t0..t1. The constructor
        // re-expresses them in the new chord's units between nodes a and b.
        for (int i = 1; i <= 8; i++) fit.Add(PointAt(t0 + (t1 - t0) * i / 9));
        return CopyPropsTo(new SplineElement(a, b, fit, PlaneNormal));
    }
}
