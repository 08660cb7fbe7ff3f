/*
 * Forms the base for members that bow within a plane. The plane normal is kept as a unit vector
 * perpendicular to the current chord. Derived curves store their shape in chord-relative
 * coordinates through ToLocal and ToWorld, so when the nodes move, the curve stretches and turns
 * with the chord. Local axes follow the curve tangent and the plane, and transforms map the stored
 * normal as a direction.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.ComponentModel;
using SOLLAVIK.Frame3D.Geometry;

/// <summary>Shared behaviour of arcs and splines: a member that lies in a plane
/// given by its normal.</summary>
public abstract class CurveMember : Member
{
    private Point3D _normal;

    protected CurveMember(Node n1, Node n2, Point3D planeNormal) : base(n1, n2)
    {
        _normal = planeNormal;
        FixNormal();
    }

    /// <summary>Draggable points that define the curve, in global coordinates.</summary>
    [Browsable(false)]
    public abstract IReadOnlyList<Point3D> Handles { get; }
    public abstract void SetHandle(int i, Point3D world);

    /// <summary>Unit normal of the member's plane (the curve bulges within it).</summary>
    [Browsable(false)]
    public Point3D PlaneNormal
    {
        // The normal is corrected again on every read because the chord depends on the node
        // positions, which can change after the normal was stored.
        get { FixNormal(); return _normal; }
        internal set { _normal = value; FixNormal(); }
    }

    [Category("Geometry")]
    [ReadOnly(true)]
    [DisplayName("Plane normal")]
    public string PlaneNormalText => PlaneNormal.ToString();

    /// <summary>Project the stored normal onto the plane perpendicular to the chord
    /// and normalize it. If nothing is left, pick any perpendicular of the chord
    /// (or +Z when the chord has no length).</summary>
    private void FixNormal()
    {
        var t = Chord.Normalized(Point3D.Zero);
        var n = t == Point3D.Zero ? _normal : _normal.Perpendicular(t);
        n = n.Normalized(Point3D.Zero);
        // A normal that is parallel to the chord, or zero, leaves nothing after projection, so a
        // fallback is chosen.
        if (n == Point3D.Zero)
            n = t == Point3D.Zero ? Point3D.UnitZ : t.AnyPerpendicular();
        _normal = n;
    }

    /// <summary>In-plane axis pointing to the left of a chord direction (viewed with
    /// the normal toward the observer — it follows the normal, not the screen).</summary>
    protected Point3D LeftOf(Point3D chord) => Point3D.Cross(PlaneNormal, chord);

    /// <summary>The plane this member lies in, as a work plane (origin at the start
    /// node; u follows the chord, v points to the left of it).</summary>
    [Browsable(false)]
    public WorkPlane Plane
    {
        get
        {
            var d = Chord;
            return new WorkPlane($"Plane of {Type} {Id}", _n1.Position, d, LeftOf(d));
        }
    }

    public override Frame3 LocalAxesAt(double t)
    {
        var tan = TangentAt(t);
        // A tangent with a Z component above 0.999 lies within about 2.6° of vertical. In that
        // case the frame is built from the plane normal rather than from Frame3.ForMember on the
        // tangent.
        if (Math.Abs(tan.Z) > 0.999)
        {
            // Nearly vertical here: take y in the member's plane, oriented like the
            // y axis of the chord's own frame.
            var ey = Point3D.Cross(PlaneNormal, tan).Normalized();
            var chordFrame = Frame3.ForMember(Chord, 0);
            if (Point3D.Dot(ey, chordFrame.Ey) < 0) ey = -ey;   // don't flip the roll at the join
            var ez = Point3D.Cross(tan, ey);
            var f = new Frame3(tan, ey, ez);
            if (BetaDeg == 0) return f;
            double b = BetaDeg * Math.PI / 180.0;
            // Rotates ey and ez about the tangent by BetaDeg. At 90°, ey becomes ez and ez becomes
            // −ey.
            return new Frame3(tan, ey * Math.Cos(b) + ez * Math.Sin(b),
                                   ez * Math.Cos(b) - ey * Math.Sin(b));
        }
        return Frame3.ForMember(tan, BetaDeg);
    }

    internal override void AfterTransform(PointTransform3D f)
    {
        // Subtracting the transformed origin removes any translation, so the normal is mapped as a
        // direction.
        var o = f.Apply(Point3D.Zero);
        _normal = f.Apply(_normal) - o;
        // A reflection reverses the sign of the cross product in LeftOf. Negating the normal keeps
        // "left" equal to the mirror image of the old left axis, so the stored bulge or fit points
        // describe the mirrored curve.
        if (f.Mirrors) _normal = -_normal;
        FixNormal();
    }

    /// <summary>Local working coordinates: x along the chord, y to the left of it.</summary>
    protected PointD ToLocal(Point3D world)
    {
        var d = Chord;
        double len2 = d.LengthSquared;
        // With a zero-length chord, every point maps to the origin.
        if (len2 < 1e-24) return new PointD(0, 0);
        var v = world - _n1.Position;
        // Dividing by |d|² rather than |d| measures both axes in chord lengths, because LeftOf(d)
        // also has length |d|. The far node is therefore at x = 1. For example, a chord of
        // (10,0,0) with normal +Z maps (5,2,0) to (0.5, 0.2).
        double x = Point3D.Dot(v, d) / len2;
        double y = Point3D.Dot(v, LeftOf(d)) / len2;
        return new PointD(x, y);
    }

    protected Point3D ToWorld(PointD local)
    {
        var d = Chord;
        // Inverts ToLocal. Because the coordinates are in chord units, the result scales with the
        // current chord.
        return _n1.Position + d * local.X + LeftOf(d) * local.Y;
    }
}
