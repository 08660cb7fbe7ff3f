/*
 * Models a straight member between its two nodes. Length, the two angles and the local axes all
 * come from the chord between the nodes, and the nearest point is found by projecting onto that
 * chord. Sampling returns only the two end points. Copying and splitting both build new straight
 * members on the given nodes and carry the properties across with CopyPropsTo.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.ComponentModel;

/// <summary>The nearest point on a member (t in 0..1) for a position.</summary>
public sealed class NearestPoint(double fraction, Geometry.Point3D point)
{
    /// <summary>
    /// Parameter along the member, kept in 0..1 by LineElement.Nearest's clamp; for a straight
    /// member it is also the fraction of the length.
    /// </summary>
    public double Fraction { get; private set; } = fraction;
    public Geometry.Point3D Point { get; private set; } = point;
}

/// <summary>A straight line between two nodes.</summary>
public sealed class LineElement : Member
{
    internal LineElement(Node n1, Node n2) : base(n1, n2) { }

    public override double Length => _n1.Position.DistanceTo(_n2.Position);

    // ---- Properties ------------------------------------------------------

    /// <summary>Angle of the member above/below horizontal, in degrees
    /// (positive when the far end is higher).</summary>
    [Category("Geometry")]
    [ReadOnly(true)]
    [DisplayName("Inclination from horizontal (deg)")]
    public double InclinationDeg
    {
        get
        {
            var d = Chord;
            double horizontal = Math.Sqrt(d.X * d.X + d.Y * d.Y);
            // The rise is measured against the plan length, so the result lies in −90..90. For
            // example, a chord of (3,4,5) has a plan length of 5, and atan2(5,5) gives 45°.
            return Math.Atan2(d.Z, horizontal) * 180.0 / Math.PI;
        }
    }

    /// <summary>Direction in the global XY plane from node 1 to node 2.</summary>
    [Category("Geometry")]
    [ReadOnly(true)]
    [DisplayName("Plan angle from X (deg)")]
    public double PlanAngleDeg
    {
        get
        {
            var d = Chord;
            // Atan2 gives −180..180. A vertical member (X = Y = 0) reports 0.
            return Math.Atan2(d.Y, d.X) * 180.0 / Math.PI;
        }
    }

    public override Geometry.Point3D PointAt(double t) => _n1.Position + Chord * t;

    /// <summary>
    /// The segment count is ignored because the two end points describe a straight line exactly.
    /// </summary>
    public override List<Geometry.Point3D> Sample(int segments)
        => [_n1.Position, _n2.Position];

    [Browsable(false)]
    public override Geometry.Box3D Bounds => Geometry.Box3D.FromPoints(_n1.Position, _n2.Position);

    public override double DistanceTo(Geometry.Point3D p) =>
        Geometry.GeoMath3.DistanceToSegment(p, _n1.Position, _n2.Position);

    public override Geometry.Frame3 LocalAxesAt(double t) => Geometry.Frame3.ForMember(Chord, BetaDeg);

    public override NearestPoint Nearest(Geometry.Point3D p)
    {
        var a = _n1.Position;
        var d = _n2.Position - a;
        double len2 = d.LengthSquared;
        // Projects p onto the chord as t = (p−a)·d/|d|² and clamps it, so points beyond an end
        // snap to that node. A member with no length gives t = 0. For example, with a=(0,0,0),
        // b=(10,0,0) and p=(4,3,0), t is 0.4 and the point is (4,0,0).
        double t = len2 < 1e-24 ? 0.0 : Math.Clamp(Geometry.Point3D.Dot(p - a, d) / len2, 0.0, 1.0);
        return new NearestPoint(t, a + d * t);
    }

    internal override Entity CloneWith(NodeCopier map) =>
        CopyPropsTo(new LineElement(map.Map(_n1), map.Map(_n2)));

    /// <summary>
    /// A straight piece needs only its end nodes, so t0 and t1 are not used.
    /// </summary>
    internal override Member SubMember(double t0, double t1, Node a, Node b) =>
        CopyPropsTo(new LineElement(a, b));
}
