/*
 * Produces outlines for catalogue cold-formed C and Z shapes, which otherwise behave as
 * property-only sections. A family name picks the concrete subclass, and AsFamily re-issues a
 * shape under another family. ColdFormedOutline builds an outline only when a catalogue Table
 * exists: the subclass supplies a centre-line inset by half the thickness, Fillet rounds its
 * corners, and ThickLine widens it into a closed ring. The ring is then moved to the origin and
 * its centroid is computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// A cold-formed C or Z.
/// Each shape remembers the catalogue family it came from.
/// </summary>
public abstract class ColdFormedSection : GeneralSection
{
    /// <summary>
    /// Order matters, because StandardFamily in the subclasses picks entries by index: 0 for the
    /// plain C and 1 for the lipped C.
    /// </summary>
    public static readonly string[] Families =
        { "Cold-formed C", "Cold-formed lipped C",
          "Cold-formed Z (90° lips)", "Cold-formed Z (45° lips)" };

    public abstract string StandardFamily { get; }
    public virtual bool CanBeDoubled => false;
    public double H { get; set; } = 0.5;
    public double B { get; set; } = 0.3;
    public double T { get; set; } = 0.01;

    /// <summary>Does this shape carry a catalogue table?</summary>
    public bool IsColdFormed => Table is not null;

    public static bool IsColdFormedFamily(string family) =>
        family is not null && family.StartsWith("Cold-formed", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// "lipped C" is tested before "Z", and any other name starting with "Cold-formed" becomes a
    /// plain C; the Z test is case-sensitive, and a "45" anywhere in the name sets Lips45.
    /// </summary>
    public static ColdFormedSection? ForFamily(string family)
    {
        if (!IsColdFormedFamily(family)) return null;
        if (family.IndexOf("lipped C", StringComparison.OrdinalIgnoreCase) >= 0) return new LippedCSection();
        if (family.IndexOf("Z", StringComparison.Ordinal) >= 0)
            return new ZSection { Lips45 = family.IndexOf("45", StringComparison.Ordinal) >= 0 };
        return new PlainCSection();
    }

    /// <summary>This shape re-issued under another family, keeping the dimensions.</summary>
    public ColdFormedSection AsFamily(string family)
    {
        // A family that is not cold-formed leaves the shape unchanged, and this same instance is
        // returned.
        var shape = ForFamily(family);
        if (shape is null) return this;
        shape.Id = Id; shape.Name = Name; shape.MaterialId = MaterialId; shape.RootRadius = RootRadius;
        shape.FileValues = FileValues;
        shape.CoverMm = CoverMm; shape.RhoColumnPct = RhoColumnPct; shape.Arrangement = Arrangement; shape.Gap = Gap;
        shape.ShortLegsBackToBack = ShortLegsBackToBack;
        shape.GeneralA = GeneralA; shape.GeneralIx = GeneralIx; shape.GeneralIy = GeneralIy; shape.GeneralJ = GeneralJ;
        shape.H = H; shape.B = B; shape.T = T;
        // The new shape receives Table.Copy(), and the family name is set on that table, not on
        // this shape's Table.
        if (Table is not null)
        {
            shape.Table = Table.Copy();
            shape.Table.Family = family;
        }
        return shape;
    }

    /// <summary>
    /// The shape outline as an ordered ring of vertices, built by thickening the
    /// filleted centre-line and shifted so its bounding box starts at the origin.
    /// </summary>
    public PointD[]? ColdFormedOutline(out double width, out double depth, out double cx, out double cy)
    {
        width = depth = cx = cy = 0.0;
        // Gives no outline without a catalogue table, for built-up shapes, for non-positive sizes,
        // or when two thicknesses would fill the narrower of h and b.
        if (Table is null || IsBuiltUp) return null;
        double h = H, b = B, t = T, c = Table.Lip;
        if (h <= 0.0 || b <= 0.0 || t <= 0.0 || 2.0 * t >= Math.Min(h, b)) return null;
        // A lip no longer than the thickness is dropped, which makes the lipped C fall back to the
        // plain C centre-line.
        if (c <= t) c = 0.0;

        // Insetting the centre-line by t/2 puts the outer faces of the thickened wall on 0 and on
        // h or b; the fillet radius adds t/2 on the centre-line, so Table.R ends up as the
        // inner-face radius.
        var pts = CentreLine(h, b, t, c, t / 2.0);
        if (Table.R > 0.0) pts = Fillet(pts, Table.R + t / 2.0, 8);
        var outline = ThickLine(pts, t);

        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        foreach (var p in outline) { minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y); maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y); }
        for (int i = 0; i < outline.Length; i++) outline[i] = new PointD(outline[i].X - minX, outline[i].Y - minY);
        width = maxX - minX; depth = maxY - minY;

        // Area-weighted centroid of the ring.
        double area = 0.0, ax = 0.0, ay = 0.0;
        for (int i = 0; i < outline.Length; i++)
        {
            var p = outline[i];
            var q = outline[(i + 1) % outline.Length];
            double cross = p.X * q.Y - q.X * p.Y;
            area += cross;
            ax += (p.X + q.X) * cross;
            ay += (p.Y + q.Y) * cross;
        }
        // cross sums to twice the signed area, so 3·area equals 6A and the sign cancels; the
        // centroid therefore does not depend on ring direction, and a near-zero area returns null.
        if (Math.Abs(area) < 1e-18) return null;
        cx = ax / (3.0 * area); cy = ay / (3.0 * area);
        return outline;
    }

    public static PointD[]? OutlineOf(Section s, out double width, out double depth, out double cx, out double cy)
    {
        if (s is ColdFormedSection c) return c.ColdFormedOutline(out width, out depth, out cx, out cy);
        width = depth = cx = cy = 0.0;
        return null;
    }

    /// <summary>
    /// Widen a centre-line into a polygon of thickness <paramref name="t"/>, with miter joints.
    /// </summary>
    private static PointD[] ThickLine(List<PointD> pts, double t)
    {
        int n = pts.Count;
        var outer = new PointD[n];
        var inner = new PointD[n];
        for (int i = 0; i < n; i++)
        {
            var n1 = i > 0 ? Normal(pts[i - 1], pts[i]) : Normal(pts[i], pts[i + 1]);
            var n2 = i < n - 1 ? Normal(pts[i], pts[i + 1]) : n1;
            double mx = n1.X + n2.X, my = n1.Y + n2.Y;
            double mag = Math.Sqrt(mx * mx + my * my);
            if (mag < 1e-12) { mx = n1.X; my = n1.Y; mag = 1.0; }
            mx /= mag; my /= mag;
            // The offset along the averaged normal is t/2 divided by the cosine of half the turn.
            // At a 90° corner that is t/2 / 0.707 ≈ 0.707t, which keeps both walls t/2 from the
            // centre-line; the 0.2 floor caps the offset at 2.5t.
            double d = t / 2.0 / Math.Max(0.2, mx * n1.X + my * n1.Y);   // miter limit
            outer[i] = new PointD(pts[i].X + mx * d, pts[i].Y + my * d);
            inner[i] = new PointD(pts[i].X - mx * d, pts[i].Y - my * d);
        }
        var ring = new PointD[2 * n];
        // Outer points in forward order followed by inner points in reverse close the wall into
        // one ring of 2n vertices.
        for (int i = 0; i < n; i++) { ring[i] = outer[i]; ring[2 * n - 1 - i] = inner[i]; }
        return ring;
    }

    /// <summary>Unit left-hand normal of the segment a→b.</summary>
    private static PointD Normal(PointD a, PointD b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double len = Math.Sqrt(dx * dx + dy * dy);
        return len < 1e-15 ? new PointD(0, 1) : new PointD(-dy / len, dx / len);
    }

    /// <summary>Round every interior corner of a centre-line with an arc of radius <paramref name="rc"/>.</summary>
    private static List<PointD> Fillet(List<PointD> p, double rc, int n)
    {
        var path = new List<PointD> { p[0] };
        for (int i = 1; i < p.Count - 1; i++)
        {
            double v1x = p[i].X - p[i - 1].X, v1y = p[i].Y - p[i - 1].Y;
            double v2x = p[i + 1].X - p[i].X, v2y = p[i + 1].Y - p[i].Y;
            double l1 = Math.Sqrt(v1x * v1x + v1y * v1y), l2 = Math.Sqrt(v2x * v2x + v2y * v2y);
            double ux = v1x / l1, uy = v1y / l1, u2x = v2x / l2, u2y = v2y / l2;
            double th = Math.Acos(Math.Clamp(ux * u2x + uy * u2y, -1.0, 1.0));
            if (th < 1e-9) { path.Add(p[i]); continue; }
            double tan = Math.Tan(th / 2.0);
            // Caps the tangent distance at 0.999 of the free length: the whole of an end segment,
            // but only half of a shared segment, so neighbouring arcs cannot overlap. rr is then
            // recomputed so the arc stays tangent.
            double tDist = Math.Min(rc * tan, 0.999 * Math.Min(i == 1 ? l1 : l1 / 2.0, i == p.Count - 2 ? l2 : l2 / 2.0));
            double rr = tDist / tan;
            double tIx = p[i].X - ux * tDist, tIy = p[i].Y - uy * tDist;
            double cross = ux * u2y - uy * u2x > 0 ? 1.0 : -1.0;
            double ccx = tIx - cross * uy * rr, ccy = tIy + cross * ux * rr;
            double a0 = Math.Atan2(tIy - ccy, tIx - ccx);
            for (int k = 0; k <= n; k++)
            {
                double a = a0 + cross * th * k / n;
                path.Add(new PointD(ccx + rr * Math.Cos(a), ccy + rr * Math.Sin(a)));
            }
        }
        path.Add(p[^1]);
        return path;
    }

    /// <summary>A plain C's centre-line, opening towards x = b.</summary>
    protected static List<PointD> PlainCLine(double h, double b, double r) => new()
    {
        new PointD(b, h - r), new PointD(r, h - r), new PointD(r, r), new PointD(b, r),
    };

    protected abstract List<PointD> CentreLine(double h, double b, double t, double c, double r);
}
