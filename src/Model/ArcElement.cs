/*
 * Models a circular arc stored only as a signed bulge, together with the inherited plane normal.
 * Sweep, radius and length are derived from the bulge: sweep = 4·atan(2|bulge|), and the radius
 * follows from the chord and the sweep. PointOnArc places points by angle, which makes the
 * parameter proportional to arc length. Dragging the single midpoint handle recomputes the bulge
 * with BulgeThrough, and splitting keeps the radius and side while scaling the sweep.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.ComponentModel;
using SOLLAVIK.Frame3D.Geometry;

/// <summary>A circular arc in a plane between two nodes. Defined by its
/// <b>bulge</b> — the height of the arc at its midpoint divided by the chord length.
/// Bulge 0.5 is a semicircle; negative bulge puts it on the other side.</summary>
public sealed class ArcElement : CurveMember
{
    private double _bulge;

    internal ArcElement(Node n1, Node n2, double bulge, Point3D planeNormal) : base(n1, n2, planeNormal)
    {
        _bulge = bulge;
    }

    [Category("Geometry")]
    [DisplayName("Rise / chord")]
    [Description("Height of the arc midpoint above the chord divided by the chord length. " +
                 "0.5 = semicircle. Negative bulges to the other side.")]
    public double Bulge
    {
        get => _bulge;
        // The clamp keeps the bulge finite. Very large values push the sweep toward 2π.
        set => _bulge = Math.Clamp(value, -1e6, 1e6);
    }

    public override bool Reverse()
    {
        base.Reverse();
        // Swapping the ends swaps the left and right sides of travel, so the sign of the bulge
        // must change.
        Bulge = -Bulge;   // same curve, traversed the other way
        return true;
    }

    /// <summary>Height of the arc midpoint above the chord.</summary>
    [Category("Geometry")]
    [Description("Height of the arc midpoint above the chord.")]
    [Unit(UnitKind.Length)]
    public double Rise { get => _bulge * ChordLength; set { if (ChordLength > 1e-12) Bulge = value / ChordLength; } }

    [Category("Geometry")]
    [ReadOnly(true)]
    [DisplayName("Chord length")]
    [Unit(UnitKind.Length)]
    public double ChordLength => Chord.Length;

    [Category("Geometry")]
    [ReadOnly(true)]
    [DisplayName("Sweep angle (deg)")]
    public double SweepDeg => SweepAbs * 180.0 / Math.PI;

    [Category("Geometry")]
    [ReadOnly(true)]
    [Unit(UnitKind.Length)]
    public double Radius => IsStraight ? double.PositiveInfinity : ChordLength / (2.0 * Math.Sin(SweepAbs / 2.0));

    public override double Length => IsStraight ? ChordLength : Radius * SweepAbs;

    private bool IsStraight => Math.Abs(_bulge) < 1e-9 || ChordLength < 1e-12;

    /// <summary>Total sweep of the arc, 4·atan(2|bulge|).</summary>
    private double SweepAbs => 4.0 * Math.Atan(2.0 * Math.Abs(_bulge));

    public override Point3D PointAt(double t) => PointOnArc(_n1.Position, _n2.Position, _bulge, PlaneNormal, t);

    /// <summary>Point on the arc through a and b with the given bulge, at parameter 0..1.
    /// The arc runs from a to b and bows toward the left of travel a→b as seen with the
    /// plane normal toward the observer; a negative bulge bows it the other way. t=0.5 is the midpoint.</summary>
    public static Point3D PointOnArc(Point3D a, Point3D b, double bulge, Point3D normal, double t)
    {
        var chord = b - a;
        double c = chord.Length;
        // A near-zero bulge or a near-zero chord falls back to the straight chord, which also
        // avoids dividing by sin(0).
        if (Math.Abs(bulge) < 1e-9 || c < 1e-12) return a + chord * t;   // straight
        var u = chord * (1.0 / c);
        var v = Point3D.Cross(normal, u).Normalized();                   // "left" in the arc's frame
        double sweep = 4.0 * Math.Atan(2.0 * Math.Abs(bulge));
        double rise = bulge * c;                                         // signed height of the midpoint
        double R = c / (2.0 * Math.Sin(sweep / 2.0));                    // radius
        // With c = 2 and bulge 0.25, the sweep is about 1.855, R = 1.25 and the rise is 0.5, so dc
        // = −0.75. The centre is therefore at (1, −0.75).
        double dc = rise - Math.Sign(rise) * R;                          // centre offset from the chord, across it
        // The angle of the start point a (local (0,0)) as seen from the centre (c/2, dc).
        double th1 = Math.Atan2(-dc, -c / 2.0);                          // local angle of the start
        // A positive rise turns the angle clockwise in u,v. In the c = 2, bulge 0.25 case, t = 0.5
        // gives an angle of π/2 and the point (1, 0.5), which is the rise. t = 1 lands on (2, 0).
        double th = th1 - Math.Sign(rise) * sweep * t;
        double x = c / 2.0 + R * Math.Cos(th);
        double y = dc + R * Math.Sin(th);
        return a + u * x + v * y;
    }

    /// <summary>
    /// Returns segments + 1 points, with both ends included.
    /// </summary>
    public static List<Point3D> SampleArc(Point3D a, Point3D b, double bulge, Point3D normal, int segments)
    {
        var pts = new List<Point3D>(segments + 1);
        for (int i = 0; i <= segments; i++) pts.Add(PointOnArc(a, b, bulge, normal, (double)i / segments));
        return pts;
    }

    /// <summary>
    /// PointOnArc advances the angle linearly in t, so equal steps in t cover equal lengths.
    /// </summary>
    public override double ParamAtFraction(double fraction) => fraction;   // equal arcs are proportional

    // ---- Handles ---------------------------------------------------------

    [Browsable(false)]
    public override IReadOnlyList<Point3D> Handles => [PointAt(0.5)];

    /// <summary>
    /// There is only one handle, so i is ignored. In chord units the ends are always (0,0) and
    /// (1,0).
    /// </summary>
    public override void SetHandle(int i, Point3D p)
    {
        var lp = ToLocal(p);                                 // (x, y) with chord along x
        _bulge = BulgeThrough(new PointD(0, 0), new PointD(1, 0), lp);
    }

    /// <summary>Bulge (rise/chord, signed, positive bowing left of travel) of the arc from <paramref name="a"/> to
    /// <paramref name="b"/> passing through <paramref name="p"/> (all in local chord coordinates).</summary>
    public static double BulgeThrough(PointD a, PointD b, PointD p)
    {
        var chord = b - a;
        double c = chord.Length;
        if (c < 1e-12) return 0.0;
        // Sign of the cross product: it decides which side of the chord the arc bows to.
        double z = chord.X * (p.Y - a.Y) - chord.Y * (p.X - a.X);   // left (+) / right (−) of a→b
        double d = 2.0 * (a.X * (b.Y - p.Y) + b.X * (p.Y - a.Y) + p.X * (a.Y - b.Y));
        // Collinear points (zero determinant) have no circle through them and give a straight
        // member.
        if (Math.Abs(d) < 1e-12 * c * c) return 0.0;
        double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, p2 = p.X * p.X + p.Y * p.Y;
        var centre = new PointD((a2 * (b.Y - p.Y) + b2 * (p.Y - a.Y) + p2 * (a.Y - b.Y)) / d,
                                (a2 * (p.X - b.X) + b2 * (a.X - p.X) + p2 * (b.X - a.X)) / d);
        double R = centre.DistanceTo(a);
        var n = new PointD(-chord.Y / c, chord.X / c);              // chord normal (the bulge direction)
        var mid = a + chord * 0.5;
        double s = PointD.Dot(centre - mid, n);                     // +s → bulges left of travel
        // Adds the radius on p's side of the centre to reach the arc's midpoint height. For
        // example, a=(0,0), b=(1,0) and p=(0.5,0.25) give a centre of (0.5, −0.375) and R = 0.625,
        // so h = 0.25 and the bulge is 0.25.
        double h = s + Math.Sign(z) * R;                            // signed height of the arc midpoint
        return h / c;
    }

    internal override Entity CloneWith(NodeCopier map) =>
        CopyPropsTo(new ArcElement(map.Map(_n1), map.Map(_n2), _bulge, map.MapDirection(PlaneNormal)));

    internal override Member SubMember(double t0, double t1, Node a, Node b)
    {
        double partSweep = SweepAbs * Math.Abs(t1 - t0);
        // Inverts sweep = 4·atan(2|bulge|) for the piece's share of the sweep, which keeps the
        // radius and side unchanged. Splitting a semicircle in half gives a sweep of π/2 and a
        // bulge of tan(π/8)/2 ≈ 0.207.
        double bulge = IsStraight ? 0.0 : Math.Sign(_bulge) * Math.Tan(partSweep / 4.0) / 2.0;
        return CopyPropsTo(new ArcElement(a, b, bulge, PlaneNormal));
    }
}
