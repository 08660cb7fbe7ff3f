/*
 * Turns one load reference into the world-space strokes, fill quads and label anchors of its
 * marker, and answers click tests against them. Of checks the reference, then lets one builder per
 * load kind fill the shared lists, with Arrow giving each drawn arrow a pickable sub-stroke. Pixel
 * lengths become world lengths through the camera at build time, so a glyph fits only the view it
 * was built for. Distance, InBand and HitsLabel then measure a screen point against those lists.
 */
using Geo = SOLLAVIK.Frame3D.Geometry.Point3D;
using M = SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.View;

/// <summary>
/// The 3D-picking geometry of a load marker: the segments to test a click against
/// (arrows and band edges), the fill quads and the label anchors. Built per draw from
/// the visible load refs.
/// </summary>
internal sealed class LoadGlyph
{
    /// <summary>
    /// Full-length drawn strokes; Highlight redraws these, while picking uses PickLines.
    /// </summary>
    public readonly List<(Geo A, Geo B)> Lines = new();
    /// <summary>The clickable strokes — each arrow's pick range of its stroke, plus the
    /// band edges.</summary>
    public readonly List<(Geo A, Geo B)> PickLines = new();
    /// <summary>Quads between adjacent samples of a distributed load's fill band.</summary>
    public readonly List<Geo[]> Bands = new();
    /// <summary>
    /// World anchor, top-left pixel offset from its projection, and width in characters, which is
    /// mostly a fixed count rather than measured text.
    /// </summary>
    public readonly List<(Geo At, float Dx, float Dy, int TextLength)> Labels = new();
    /// <summary>
    /// The glyph's world-space anchor — the first pick stroke's midpoint, else the first
    /// label's anchor, else the origin.
    /// </summary>
    public Geo Anchor => PickLines.Count > 0 ? Geo.Lerp(PickLines[0].A, PickLines[0].B, .5)
        : Labels.Count > 0 ? Labels[0].At
        : Geo.Zero;
    /// <summary>The global x, y and z directions.</summary>
    private static readonly Geo[] Axis = { new(1, 0, 0), new(0, 1, 0), new(0, 0, 1) };

    /// <summary>
    /// An arrow running <paramref name="tail"/> → <paramref name="head"/>, pickable over the
    /// fraction range [<paramref name="pickFrom"/>, <paramref name="pickTo"/>] of its length.
    /// </summary>
    private void Arrow(Geo tail, Geo head, double pickFrom, double pickTo)
    {
        Lines.Add((tail, head));
        // With range .25 to 1 the pick stroke runs from a quarter of the way along up to the head.
        PickLines.Add((Geo.Lerp(tail, head, pickFrom), Geo.Lerp(tail, head, pickTo)));
    }


    /// <summary>
    /// Null for a reference failing the existence check; otherwise a glyph whose lists may still be
    /// empty. Rect, Direction and unlisted parts go to Distributed.
    /// </summary>
    public static LoadGlyph? Of(M.LoadRef r, Camera3D cam)
    {
        // The branches below dereference the node, area or member and index by r.Index, so only
        // references passing this check reach them.
        if (!M.LoadObjects.Exists(r, null))
            return null;
        LoadGlyph g = new();
        switch (r.Part)
        {
            case M.LoadPart.Nodal:
                g.Nodal(r.Node!, r.Node!.LoadOf(r.CaseId), cam);
                break;
            case M.LoadPart.Area:
                g.AreaLoad(r.Area!, r.Area!.LoadOf(r.CaseId), cam);
                break;
            case M.LoadPart.Point:
                g.PointLoad(r.Member!, r.Member!.LoadOf(r.CaseId).Points[r.Index], cam);
                break;
            case M.LoadPart.Temperature:
                M.Member temperatureMember = r.Member!;
                M.MemberLoad temperature = temperatureMember.LoadOf(r.CaseId);
                // Temperature gets only a label, so it is hit only through HitsLabel; the width
                // counts the joined non-zero parts, e.g. "ΔT 20°C" is 7 characters, 49 px, and
                // with all parts zero the box has zero width.
                List<string> temperatureTexts = new();
                if (temperature.DeltaT != 0) temperatureTexts.Add($"ΔT {temperature.DeltaT:0.##}°C");
                if (temperature.DeltaTGradient != 0) temperatureTexts.Add($"ΔTy {temperature.DeltaTGradient:0.##}°C");
                if (temperature.DeltaTGradientZ != 0) temperatureTexts.Add($"ΔTz {temperature.DeltaTGradientZ:0.##}°C");
                g.Labels.Add((temperatureMember.PointAtFraction(.35), 6, 6, string.Join(", ", temperatureTexts).Length));
                break;
            default:
                g.Distributed(r, cam);
                break;
        }
        return g;
    }


    private void Nodal(M.Node n, M.NodalLoad l, Camera3D cam)
    {
        Geo p = n.Position;
        double len = 48 * cam.WorldPerPixel(p);                           // 48 px regardless of zoom
        bool anyR = false;
        // Entries 0–2 are forces along global x, y, z and 3–5 are moments, with k % 3 picking the
        // axis; only the sign matters, e.g. F[4] = -5 gives a 48 px arrow from the node toward -y.
        for (int k = 0; k < 6; k++)
        {
            double v = l.F[k];
            if (v == 0) continue;
            Geo dir = Axis[k % 3] * Math.Sign(v);                         // straight arrows
            // Either way, the quarter of the stroke next to the node is left out of the pick
            // range.
            if (k < 3) Arrow(p - dir * len, p, 0, .75);                   // forces — head at the node
            else Arrow(p, p + dir * len, .25, 1);                         // moments — head at the far end
            Labels.Add((k < 3 ? p - dir * len : p + dir * len, 6, -8, 12));
        }
        for (int k = 0; k < 6; k++)
            if (l.D[k] != 0) { anyR = true; break; }
        if (anyR) Labels.Add((p, 8, 10, 24));                             // restraint-value flag
    }


    private void AreaLoad(M.AreaElement a, M.AreaLoad l, Camera3D cam)
    {
        // The plain average of node positions, e.g. square corners (0,0,0), (2,0,0), (2,2,0),
        // (0,2,0) give (1,1,0).
        Geo centre = Geo.Zero;
        IReadOnlyList<M.Node> ns = a.Nodes;
        foreach (M.Node n in ns) centre += n.Position;
        centre *= 1.0 / ns.Count;                                         // the centroid
        Geo v = l.Global + a.LocalAxes.Ez * l.Pressure;                   // +p local z in global
        // A zero vector leaves every list empty, so Distance returns infinity and Anchor the
        // origin.
        if (v.Length == 0) return;
        Geo d = v.Normalized();
        double len = 34 * cam.WorldPerPixel(centre);                      // 34 px regardless of zoom
        // All arrows share one direction and the fixed 34 px length: one at the centroid and one
        // per node, so a four-node area gets five.
        Arrow(centre - d * len, centre, 0, .7);
        foreach (M.Node n in ns)                                          // at each perimeter node's halfway points
        {
            Geo mid = Geo.Lerp(centre, n.Position, .55);
            Arrow(mid - d * len, mid, 0, .7);
        }
        Labels.Add((centre - d * len, 6, -16, 14));                      // value flag at the arrow's tail
    }


    private void PointLoad(M.Member m, M.MemberPointLoad pl, Camera3D cam)
    {
        double t = m.ParamAtFraction(pl.Position);
        Geo at = m.PointAt(t);
        Geo force = pl.Force, moment = pl.Moment;
        // Local components are rotated into global ones with the frame at the same t as the point.
        if (pl.Axes == M.LoadAxes.Local)
        {
            SOLLAVIK.Frame3D.Geometry.Frame3 frame = m.LocalAxesAt(t);
            force = frame.ToGlobal(force);
            moment = frame.ToGlobal(moment);
        }
        double len = 48 * cam.WorldPerPixel(at);
        // Force and moment may both appear, with the force ending at the point and the moment
        // starting there.
        if (force.Length > 0)
        {
            Geo d = force.Normalized();
            Arrow(at - d * len, at, 0, .75);
            Labels.Add((at - d * len, 6, -8, 12));
        }
        if (moment.Length > 0)
        {
            Geo d = moment.Normalized();
            Arrow(at, at + d * len, .25, 1);
            Labels.Add((at + d * len, 6, -8, 14));
        }
    }


    private void Distributed(M.LoadRef r, Camera3D cam)
    {
        M.Member m = r.Member!;
        M.MemberLoad whole = m.LoadOf(r.CaseId);
        // the one patch, re-hosted so the model's own sampler sees exactly it; a direction
        // block copies the uniform components and their axes.
        M.MemberLoad patch = new();
        // A direction block takes the uniform components; any other part takes only the patch at
        // r.Index.
        if (r.Part == M.LoadPart.Uniform)
        {
            patch.Wx = whole.Wx;
            patch.Wy = whole.Wy;
            patch.Wz = whole.Wz;
            patch.Axes = whole.Axes;
        }
        else
        {
            patch.Patches.Add(whole.Patches[r.Index]);
        }
        // the envelope is the case's whole load, so one uniform scale keeps every arrow
        // of the member comparable.
        double peak = 0;
        // 25 samples at 0, 1/24, …, 1, with end flag 1 at the first and -1 at the last, as in the
        // band loop.
        for (int k = 0; k <= 24; k++)
        {
            double t = k / 24.0;
            peak = Math.Max(peak, m.LoadAtFraction(whole, t, k == 0 ? 1 : k == 24 ? -1 : 0).Length);
        }
        if (peak <= 0)
            return;
        double span = 40 * cam.WorldPerPixel(m.PointAtFraction(.5));      // 40 px at the strongest arrow
        // E.g. span 2 and peak 10 give scale .2, so a sample of magnitude 5 draws a 1-unit arrow,
        // 20 px at mid-member.
        double scale = span / peak;
        List<double> ts = new();
        for (int k = 0; k <= 24; k++) ts.Add(k / 24.0);
        if (r.Part == M.LoadPart.Patch)
        {
            // the samples inside the patch, plus the patch's own bounds
            M.DistributedPatch rp = whole.Patches[r.Index];
            // E.g. a patch from .3 to .7 keeps 8/24 through 16/24, then gets .3 in front and .7 at
            // the end; a patch lying between two grid fractions keeps only its bounds.
            ts.RemoveAll(f => f < rp.Start - 1e-9 || f > rp.End + 1e-9);
            if (ts.Count == 0 || ts[0] > rp.Start + 1e-9) ts.Insert(0, rp.Start);
            if (ts[^1] < rp.End - 1e-9) ts.Add(rp.End);
        }
        // the band: one quad per adjacent sample pair, plus an arrow at every even
        // i/24 row.
        Geo prevH = Geo.Zero, prevQ = Geo.Zero;
        bool bandOpen = false, labelDone = false;
        for (int i = 0; i < ts.Count; i++)
        {
            double t = ts[i];
            int end = i == 0 ? 1 : i == ts.Count - 1 ? -1 : 0;
            Geo v = m.LoadAtFraction(patch, t, end);
            Geo at = m.PointAtFraction(t);
            // A zero sample closes the band, so the next non-zero sample starts fresh without a
            // quad across the gap.
            if (v.Length < 1e-12 * peak)                        // zero sample: no quad this gap
            {
                bandOpen = false;
                continue;
            }
            // The outer end lies v·scale from the beam opposite the load, so the arrow to the beam
            // points along it; q is the fill's inner edge at 30 % of that distance.
            Geo head = at - v * scale;
            Geo q = at - v * (scale * .3);                      // the fill's float off the beam
            int r24 = (int)Math.Round(t * 24);
            // True within 1e-6 of k/24 with k even: 13 arrows on a fully loaded member, none at an
            // off-grid bound such as .3.
            bool even = Math.Abs(t * 24 - r24) < 1e-6 && r24 % 2 == 0;
            if (even)
                Arrow(head, at, 0, .7);
            // Corners run inner-previous, inner-current, outer-current, outer-previous so the quad
            // does not cross itself; only its outer edge becomes a stroke.
            if (bandOpen)
            {
                // a one-segment quad (prevQ→q→head→prevH)
                Lines.Add((prevH, head));
                PickLines.Add((prevH, head));
                Bands.Add(new[] { prevQ, q, head, prevH });
            }
            prevH = head;
            prevQ = q;
            bandOpen = true;
            if (!labelDone)
            {
                Labels.Add((head, 4, -16, 12));                 // value flag at the first non-zero head
                labelDone = true;
            }
        }
    }


    /// <summary>
    /// The nearest approach of this glyph's pick strokes to <paramref name="screen"/>, in pixels.
    /// </summary>
    public double Distance(Camera3D cam, Point screen)
    {
        // A glyph with no pick strokes, such as a temperature label, stays at infinity.
        double best = double.PositiveInfinity;
        foreach ((Geo a, Geo b) in PickLines)
        {
            double clamp;
            double d = cam.ScreenDistanceToSegment(screen.X, screen.Y, a, b, out clamp);
            if (d < best) best = d;
        }
        return best;
    }

    /// <summary>
    /// Whether <paramref name="screen"/> falls inside one of this glyph's fill quads — an
    /// even-odd test on the projected corners; a quad with a corner that does not project
    /// visibly is skipped.
    /// </summary>
    public bool InBand(Camera3D cam, Point screen)
    {
        foreach (Geo[] quad in Bands)
        {
            double[] x = new double[quad.Length], y = new double[quad.Length];
            bool all = true;
            for (int k = 0; k < quad.Length; k++)
            {
                ScreenPoint sp = cam.Project(quad[k]);
                if (!sp.Visible) { all = false; break; }
                x[k] = sp.X;
                y[k] = sp.Y;
            }
            if (!all)
                continue;
            bool inside = false;
            // Crossing-number test with a ray toward +x; the division never sees zero because a
            // straddling edge has its two y values on opposite sides of the click.
            for (int k = 0, j = quad.Length - 1; k < quad.Length; j = k++)
                if ((y[k] > screen.Y) != (y[j] > screen.Y)
                    && screen.X < (x[j] - x[k]) * (screen.Y - y[k]) / (y[j] - y[k]) + x[k])
                    inside = !inside;
            if (inside)
                return true;
        }
        return false;
    }

    /// <summary>Whether <paramref name="screen"/> falls inside one of this glyph's label
    /// rectangles — 7 px per character wide and 15 px high, offset from the projected
    /// anchor.</summary>
    public bool HitsLabel(Camera3D cam, Point screen)
    {
        foreach ((Geo at, float dx, float dy, int len) in Labels)
        {
            ScreenPoint sp = cam.Project(at);
            if (!sp.Visible)
                continue;
            // Edges count as inside; e.g. an anchor projected at (100, 200) with offset (6, -8)
            // and 12 characters covers x 106–190, y 192–207.
            double x = sp.X + dx, y = sp.Y + dy, w = 7 * len, h = 15;
            if (screen.X >= x && screen.X <= x + w && screen.Y >= y && screen.Y <= y + h)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The resolution order when a click is ambiguous: nodal and point loads first, then
    /// temperature, then a patch, then a direction block, then anything else.
    /// </summary>
    public static int Priority(M.LoadPart p) => p switch
    {
        M.LoadPart.Nodal or M.LoadPart.Point => 4,
        M.LoadPart.Temperature => 3,
        M.LoadPart.Patch => 2,
        M.LoadPart.Uniform => 1,
        _ => 0,
    };

    /// <summary>Stroke-only highlight of the glyph's own geometry — the click feedback; text
    /// is never re-drawn.</summary>
    public void Highlight(DrawLayer d, Color c, float width)
    {
        foreach ((Geo a, Geo b) in Lines)
            d.TopLine(a, b, c, width, false);
    }
}
