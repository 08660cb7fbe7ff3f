/*
 * Adds an influence line for one target to a DrawLayer. The sampled values become a curve offset
 * from the members they lie on, and the area between curve and members is shaded by sign. The
 * offset direction at each sample is derived from neighbouring samples, the extremes and both
 * sides of each jump are labelled, and the target point is ringed. A title and a subtitle report
 * the positive and negative areas and, when a moving load was evaluated, its maximum and minimum.
 */
using System.Drawing;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.View;

public static class InfluenceRenderer
{
    public static void Draw(DrawLayer d, Camera3D cam, DrawingModel model, InfluenceResult il)
    {
        var pts = il.Points;
        if (pts.Count < 2) return;

        double maxAbs = 0;
        foreach (InfluencePoint q in pts) maxAbs = Math.Max(maxAbs, Math.Abs(q.Value));
        Box3D box = model.Extents();
        // An empty model falls back to a diagonal of 1. E.g. a diagonal of 50 and a largest value
        // of 2 give scale 3, so the peak stands 6 off the structure; all-zero values give scale 0
        // and a curve lying on the base.
        double diag = box.IsEmpty ? 1.0 : Math.Max(box.Diagonal, 1e-9);
        // The curve scales off the structure — 12% of the model diagonal — not off the
        // load size. Rendering scale only.
        double scale = maxAbs > 1e-12 ? 0.12 * diag / maxAbs : 0;

        var curve = new List<Point3D>();
        for (int i = 0; i < pts.Count; i++)
        {
            // Neighbours are pushed outwards past samples at the same position, such as both sides
            // of a jump, so the tangent never comes from a zero-length difference.
            int p = Math.Max(0, i - 1), n = Math.Min(pts.Count - 1, i + 1);
            while (p > 0 && (pts[p].P - pts[i].P).Length < 1e-9) p--;
            while (n < pts.Count - 1 && (pts[n].P - pts[i].P).Length < 1e-9) n++;
            Point3D tangent = (pts[n].P - pts[p].P).Normalized(Point3D.UnitX);
            Point3D h = Point3D.UnitZ;
            // The offset is world Z made perpendicular to the local direction; for a nearly
            // vertical run (|Z| above 0.95), the cross product with Y gives a horizontal offset
            // instead.
            if (Math.Abs(tangent.Z) > 0.95) h = Point3D.Cross(tangent, Point3D.UnitY).Normalized(Point3D.UnitX);
            else h = (h - tangent * Point3D.Dot(h, tangent)).Normalized(Point3D.UnitZ);
            curve.Add(pts[i].P + h * (pts[i].Value * scale));
        }

        for (int i = 1; i < pts.Count; i++)
        {
            double y0 = pts[i - 1].Value, y1 = pts[i].Value;
            // Segments where both values are zero, or where the two samples coincide, add no area.
            if (Math.Abs(y0) + Math.Abs(y1) < 1e-12 || (pts[i].P - pts[i - 1].P).Length < 1e-12)
                continue;
            if (y0 * y1 >= 0)
                d.Quad(pts[i - 1].P, pts[i].P, curve[i], curve[i - 1], y0 + y1 >= 0 ? Pos : Neg);
            else
            {
                // A sign change is split at the zero crossing; e.g. values 2 and -1 give t = 2/3,
                // two thirds of the way along the segment.
                double t = y0 / (y0 - y1);
                Point3D z = pts[i - 1].P + (pts[i].P - pts[i - 1].P) * t;
                d.Triangle(pts[i - 1].P, z, curve[i - 1], y0 >= 0 ? Pos : Neg);
                d.Triangle(z, pts[i].P, curve[i], y1 >= 0 ? Pos : Neg);
            }
        }

        var base_ = new List<Point3D>();
        foreach (InfluencePoint p in pts) base_.Add(p.P);
        d.Polyline(base_, Color.FromArgb(200, 200, 200), 1.2f, false, true);
        d.Polyline(curve, Line, 2f, false, true);

        int iMax = 0, iMin = 0;
        for (int i = 1; i < pts.Count; i++)
        {
            if (pts[i].Value > pts[iMax].Value) iMax = i;
            if (pts[i].Value < pts[iMin].Value) iMin = i;
        }
        var labels = new List<int>();
        if (pts[iMax].Value > 1e-9) labels.Add(iMax);
        if (pts[iMin].Value < -1e-9) labels.Add(iMin);
        // Equal S on consecutive samples marks a jump, so both values at that station get a label.
        for (int i = 1; i < pts.Count; i++)
            if (Math.Abs(pts[i].S - pts[i - 1].S) < 1e-9) { labels.Add(i - 1); labels.Add(i); }
        // The set keeps a sample that is both an extreme and a jump side from being labelled
        // twice. Positive labels go 18 px above the curve point and negative ones 6 px below.
        var done = new HashSet<int>();
        foreach (int i in labels)
            if (done.Add(i))
                d.Text(curve[i], $"{pts[i].Value:0.####}", Color.White, 0, pts[i].Value >= 0 ? -18 : 6, bold: false, TextAlign.Center, boxed: true);

        // A target is either a node or a fraction along a member; the member is used only when
        // Node is null.
        Point3D target = il.Target.Node != null ? il.Target.Node.Position : il.Target.Member!.PointAtFraction(il.Target.Fraction);
        d.Marker(target, MarkerShape.Ring, 14, Color.FromArgb(120, 255, 140), 2);
        Renderer.Title(d, cam, $"Influence line: {il.Target.Label}  (unit load downward, −Z)", Line);
        Renderer.Subtitle(d, cam, il.HasVehicle
            ? $"Moving load: maximum {DisplayUnits.Text(il.VehicleMax, il.Target.Unit, "0.###")}, minimum {DisplayUnits.Text(il.VehicleMin, il.Target.Unit, "0.###")}   ·   areas +{il.AreaPositive:0.####} / {il.AreaNegative:0.####}   ·   click Influence again to clear"
            : $"Areas +{il.AreaPositive:0.####} / {il.AreaNegative:0.####} (× a uniform load per length)   ·   click Influence again to clear");
    }

    private static readonly Color Line = Color.FromArgb(255, 230, 120);
    private static readonly Color Pos = Color.FromArgb(110, 70, 150, 255);
    private static readonly Color Neg = Color.FromArgb(110, 255, 90, 80);
}
