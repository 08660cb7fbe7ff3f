/*
 * Turns design results into a coloured picture and title for the design view. Draw is the entry
 * point. In strength mode it first fills concrete slab cells and punching perimeters (DrawAreas),
 * then colours each member by the highest-ratio check picked by GoverningOf. In serviceability
 * mode, which the static Serviceability flag selects, the slab pass is skipped and deflection
 * checks colour the members instead. It then builds the title: serviceability gets one banner,
 * while strength gets one line per design code, built by StrengthLines and labelled by the string
 * trimmers CodePart, ShortCode, ComboName and ServiceCode. Legends go into screen space last,
 * scaled to the viewport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.View;

/// <summary>Paints the design-mode result view: members colored by design ratio, concrete shell
/// cells colored by ratio or As, punching perimeters colored by their ratio, and a color legend.
/// In serviceability mode the members are colored by their deflection checks instead.</summary>
public static class DesignRenderer
{
    /// <summary>Selection / hover halo — the result view's shared highlight red.</summary>
    public static readonly Color SelectHalo = Renderer.ResultSelectColor;

    /// <summary>Serviceability mode: ratios are the deflection checks (drift vs its limit).</summary>
    public static bool Serviceability;

    /// <summary>Blue at 0 → green at 0.5 → yellow at 0.8 → orange at 1.0; above 1 red.
    /// NaN draws gray.</summary>
    public static Color RatioColor(double r)
    {
        // NaN marks a member or cell with no usable ratio. The 1e-9 tolerance keeps a ratio of
        // exactly 1.0, or one a rounding step above it, out of the failing red.
        if (double.IsNaN(r)) return Color.Gray;
        if (r > 1.0 + 1e-9) return Color.FromArgb(235, 50, 50);
        // The breakpoints x and colours c are parallel arrays. The first x[i] at or above r picks
        // the segment, and r is blended linearly between c[i-1] and c[i].
        double[] x = { 0, 0.5, 0.8, 1.0 };
        Color[] c = { Color.FromArgb(70, 130, 230), Color.FromArgb(60, 200, 120), Color.FromArgb(200, 220, 60), Color.FromArgb(255, 150, 40) };
        for (int i = 1; i < x.Length; i++)
        {
            if (r <= x[i])
            {
                // Example: r = 0.65 falls in the segment 0.5..0.8, so t = 0.15 / 0.3 = 0.5, and
                // green (60,200,120) mixed with yellow (200,220,60) gives (130,210,90). Negative
                // ratios clamp to t = 0, which is pure blue.
                double t = Math.Max(0, (r - x[i - 1]) / (x[i] - x[i - 1]));
                Color a = c[i - 1], b = c[i];
                return Color.FromArgb((int)(a.R + t * (b.R - a.R)), (int)(a.G + t * (b.G - a.G)), (int)(a.B + t * (b.B - a.B)));
            }
        }
        // Reached only for r in (1.0, 1.0+1e-9], which draws the orange of the top breakpoint.
        return c[^1];
    }

    private static bool IsDeflection(DesignCheck c) => DesignEngine.IsServiceCheck(c);

    /// <summary>The governing <em>strength</em> check's qualified code — its own design-code
    /// designation, falling back to the model's steel code. <em>Deflection</em> checks are labelled
    /// separately and never passed here.</summary>
    private static string StrengthCode(DrawingModel model, string clause)
    {
        // the governing check's own code designation wins; only a blank one falls back to the
        // model's steel code
        string q = CodePart(clause);
        // With a blank clause and no model, the result stays empty. A blank clause with a model
        // takes the model's SteelCode, and any code not listed reads as AISC 360-22.
        if (q.Length == 0 && model is not null)
            q = model.SteelCode == SteelDesignCode.Ecp205_2001 ? "ECP 205-2001"
              : model.SteelCode == SteelDesignCode.Ecp205_2007 ? "ECP 205-2007"
              : model.SteelCode == SteelDesignCode.Ecp205 ? "ECP 205-2026" : "AISC 360-22";
        // only AISC/ECP get the strength method appended
        if (model is not null && (q.StartsWith("AISC 360", StringComparison.Ordinal)
            || q.StartsWith("ECP 205", StringComparison.Ordinal)))
        {
            // ECP 205-2001 always reads ASD and ECP 205-2007 always reads LRFD, whatever
            // model.SteelMethod says. Other AISC/ECP codes follow the model's method. Example:
            // clause "AISC 360-22 §H1" with the Asd method gives "AISC 360-22 ASD".
            string method = q.StartsWith("ECP 205-2001", StringComparison.Ordinal)
                ? "ASD" : q.StartsWith("ECP 205-2007", StringComparison.Ordinal)
                ? "LRFD" : model.SteelMethod == SteelDesignMethod.Asd ? "ASD" : "LRFD";
            // The suffix is skipped when the designation already ends with the method, so it is
            // never doubled.
            if (!q.EndsWith(method, StringComparison.Ordinal)) q = q + " " + method;
        }
        return q;
    }

    /// <summary>A design-code reference shortened for the title: drop <c>" Specification"</c>
    /// (and everything after it), keeping a trailing "(detail)" qualifier.</summary>
    private static string ShortCode(string code)
    {
        if (string.IsNullOrEmpty(code)) return "";
        // split off a trailing "(detail)" qualifier — it names the specific check (e.g. the
        // beam-column interaction formula), so it is kept; the designation before it is shortened
        string tail = "";
        // The qualifier is split off only when " (" sits past the start and the string ends with
        // ")". Example: "AISC 360-22 Specification (Eq. H1-1a)" gives tail "Eq. H1-1a" and code
        // "AISC 360-22 Specification", which returns as "AISC 360-22 Eq. H1-1a".
        int lp = code.IndexOf(" (", StringComparison.Ordinal);
        if (lp > 0 && code.EndsWith(")", StringComparison.Ordinal))
        {
            tail = code.Substring(lp + 2, code.Length - lp - 3);
            code = code.Substring(0, lp);
        }
        int i = code.IndexOf(" Specification", StringComparison.Ordinal);
        if (i > 0) code = code.Substring(0, i);
        // re-attach the qualifier, skipping it when that would double a word already present
        return (code + (tail.Length > 0 && !code.EndsWith(tail, StringComparison.Ordinal) ? " " + tail : "")).Trim();
    }

    /// <summary>The material family a member card belongs to, for the title lines, with its
    /// display order. Cold-formed steel is recognised by a code that starts with "AISI" or names
    /// a chapter (" Ch. ").</summary>
    private static string MemberLabel(MemberDesign md, out int order)
    {
        // A null code or null material reads as empty text and as steel, so such a card lands in
        // the Steel group.
        string code = md.Code ?? "";
        MaterialType mt = md.Material?.Type ?? MaterialType.Steel;
        // cold-formed cards name their clause "AISI …" or carry a chapter reference
        if (mt == MaterialType.Steel && (code.StartsWith("AISI", StringComparison.Ordinal)
            || code.Contains(" Ch. ")))
        {
            order = 1;
            return "Cold-formed steel";
        }
        switch (mt)
        {
            case MaterialType.Steel: order = 0; return "Steel";
            case MaterialType.Aluminum: order = 2; return "Aluminum";
            case MaterialType.Timber: order = 3; return "Timber";
            case MaterialType.Concrete: order = 4; return "Concrete";
            case MaterialType.Composite: order = 5; return "Composite";
            default: order = 6; return "Other";
        }
    }

    /// <summary>One strength line of the lower-left title: one per code, with the governing check
    /// across all of its members and elements — deflection checks are reported separately and
    /// never pooled into a strength line.</summary>
    private sealed class TitleLine
    {
        /// <summary>
        /// Label and Order come from the first card added under a code. Later cards with the same
        /// code only update Max, Combo and Fails.
        /// </summary>
        public string Label = "", Code = "";
        public int Order;
        /// <summary>
        /// Starts at -1 so the first ratio added, even 0, becomes the maximum and sets Combo.
        /// </summary>
        public double Max = -1;
        public int Fails;
        public string Combo = "";
    }

    /// <summary>
    /// Pools every supported member, area and punching check into one TitleLine per code string.
    /// The service flag is passed to GoverningOf, so members are split the same way as in the
    /// member colouring.
    /// </summary>
    private static List<TitleLine> StrengthLines(DrawingModel model, DesignResults res, bool service)
    {
        var by = new Dictionary<string, TitleLine>();
        void Add(string label, int order, string code, double ratio, string combo)
        {
            if (!by.TryGetValue(code, out TitleLine line))
                by[code] = line = new TitleLine { Label = label, Code = code, Order = order };
            // A strictly greater ratio is needed to replace the combination, so on a tie the first
            // one added stays.
            if (ratio > line.Max) { line.Max = ratio; line.Combo = ComboName(combo); }
            if (ratio > 1 + 1e-9) line.Fails++;
        }

        foreach (MemberDesign md in res.Members)
        {
            if (!md.Supported) continue;
            DesignCheck gov = GoverningOf(md, service);
            if (gov is null) continue;
            string label = MemberLabel(md, out int order);
            // the member's own qualified code wins; a blank one falls back to the governing
            // check's clause and the model's steel code
            string code = ShortCode(md.Code);
            // "–" counts as blank, so such cards also take the code from the governing clause
            // through StrengthCode.
            if (code.Length == 0 || code == "–") code = StrengthCode(model, gov.Clause);
            Add(label, order, code, gov.Ratio, gov.Combination);
        }
        // Without a model this defaults to LRFD. It is appended to the composite-panel criterion
        // name.
        string meth = model?.SteelMethod == SteelDesignMethod.Asd ? "ASD" : "LRFD";
        foreach (AreaDesign a in res.Areas)
        {
            if (!a.Supported) continue;
            // The area's governing combination is the first non-informational check whose ratio
            // matches MaxRatio within 1e-12. It stays empty when none matches.
            string comboOf = "";
            foreach (DesignCheck c in a.Checks)
                if (!c.Informational && Math.Abs(c.Ratio - a.MaxRatio) < 1e-12) { comboOf = c.Combination; break; }
            if (a.IsComposite)
                Add("Composite panels", 5,
                    SOLLAVIK.Frame3D.Model.CompositeDesignFactors.CriterionName(
                        model?.CompositeFactors?.Criterion ??
                        SOLLAVIK.Frame3D.Model.CompositeCriterion.Hashin) + " " + meth,
                    a.MaxRatio, comboOf);
            else if (a.IsStudWall)
            {
                // Stud walls add only their shear-wall checks, one Add per check, so the line
                // keeps the largest ratio and counts each failing check.
                foreach (DesignCheck c in a.Checks)
                    if (!c.Informational && c.Group == "Shear Wall (SDPWS 2021 LRFD)")
                        Add("Shear walls", 6, "SDPWS 2021 LRFD", c.Ratio, c.Combination);
            }
            else Add("Concrete", 4, "ACI 318-25", a.MaxRatio, comboOf);
        }
        foreach (PunchingCheck p in res.Punching)
            Add("Concrete", 4, "ACI 318-25", p.Ratio, p.Combination);
        // Codes sort by family order first. Within a family they sort by label with an ordinal
        // compare, not by code.
        var lines = new List<TitleLine>(by.Values);
        // group by FAMILY (stable order, method-independent label) then alphabetically, so the
        // title reads the same before and after any method/range recompute
        lines.Sort((a, b) => a.Order != b.Order ? a.Order.CompareTo(b.Order)
                                                : string.CompareOrdinal(a.Label, b.Label));
        return lines;
    }

    /// <summary>The service check's own clause: the governing check is drift (clause leads "H/")
    /// or a member limit (clause cut before its first ", ") — and the title must credit whichever
    /// one governs.</summary>
    private static string ServiceCode(string clause)
    {
        // Example: "H/400" becomes "Drift H/400", and "L/240, combo A" is cut to "L/240". A comma
        // at index 0 does not cut.
        if (string.IsNullOrEmpty(clause)) return "";
        if (clause.StartsWith("H/", StringComparison.Ordinal)) return "Drift " + clause;
        int c = clause.IndexOf(", ", StringComparison.Ordinal);
        return c > 0 ? clause.Substring(0, c) : clause;
    }

    /// <summary>The strength code qualification of a governing clause: the leading code designation,
    /// cut before its first section detail (" §", " Eq.", " Table" or ", ") so the title can append
    /// the active methodology without duplicating it.</summary>
    private static string CodePart(string clause)
    {
        if (string.IsNullOrEmpty(clause)) return "";
        int cut = -1;
        // Each marker is searched separately, and the earliest hit past index 0 wins. Example:
        // "ECP 205-2007 Eq. 4.1, x" is cut at " Eq." to "ECP 205-2007".
        foreach (string m in new[] { " §", " Eq.", " Table", ", " })
        {
            int i = clause.IndexOf(m, StringComparison.Ordinal);
            if (i > 0 && (cut < 0 || i < cut)) cut = i;
        }
        return (cut > 0 ? clause.Substring(0, cut) : clause).Trim();
    }

    /// <summary>The governing combination's own label: strip a merged set's per-member member
    /// suffix (" · line 7") or a mode name (" (Modal …)" / " @ …") so the title names the
    /// load combination, not a mode the strength check never saw.</summary>
    private static string ComboName(string c)
    {
        if (string.IsNullOrEmpty(c)) return "";
        foreach (string m in new[] { " · ", " @ ", " (" })
        {
            int i = c.IndexOf(m, StringComparison.Ordinal);
            if (i > 0) c = c.Substring(0, i);
        }
        return c.Trim();
    }

    /// <summary>
    /// Picks the highest-ratio non-informational check of the requested kind: deflection when
    /// service is true, strength otherwise. Ties keep the first one, and null means the member has
    /// no such check.
    /// </summary>
    private static DesignCheck GoverningOf(MemberDesign md, bool service)
    {
        DesignCheck gov = null;
        foreach (DesignCheck c in md.Checks)
            if (!c.Informational && IsDeflection(c) == service && (gov is null || c.Ratio > gov.Ratio)) gov = c;
        return gov;
    }

    /// <summary>Draws the design view over the dimmed model. Deflection ratios are excluded from the
    /// strength coloring; in serviceability mode they color instead, shown as the drift vs its limit.</summary>
    public static void Draw(DrawLayer d, Camera3D cam, DrawingModel model, DesignResults res, bool showValues)
        => Draw(d, cam, model, res, showValues, SlabComponent.Ratio, null, null);

    public static void Draw(DrawLayer d, Camera3D cam, DrawingModel model, DesignResults res,
        bool showValues, SlabComponent slab, ISet<IModelItem> selection = null, IModelItem hover = null)
    {
        // The static flag is read once, so the whole frame uses one mode.
        bool serv = Serviceability;
        bool asView = SlabComponents.IsAs(slab);
        // Slab cells are filled before the members so that member lines are added after them in
        // the same layer.
        if (res.Areas.Count > 0 && !serv) DrawAreas(d, model, res, slab, showValues, selection, hover);
        var exist = model.Members();
        foreach (MemberDesign md in res.Members)
        {
            Member m = md.Member;
            // Result records for members no longer in the model, or hidden, are skipped.
            if (!exist.Contains(m) || Renderer.IsHidden(m)) continue;
            DesignCheck gov = md.Supported ? GoverningOf(md, serv) : null;
            double val = gov?.Ratio ?? double.NaN;
            // A supported member with no check of this kind draws flat gray 150. An unsupported
            // member goes through RatioColor with NaN and gets Color.Gray.
            Color col = (gov is null && md.Supported) ? Color.FromArgb(150, 150, 150) : RatioColor(val);
            List<Point3D> path = m is CurveMember
                ? m.Sample(24)                           // curved bar: its real arc
                : new List<Point3D> { m.N1.Position, m.N2.Position };
            // The wider halo is added before the coloured line, so the ratio colour is added on
            // top of it.
            if (selection != null && selection.Contains(m)) d.Polyline(path, SelectHalo, 11f, false, true);
            else if (hover != null && hover == m) d.Polyline(path, Renderer.HoverColor, 10f, false, true);
            // Unsupported members and members with no governing check are drawn dashed.
            d.Polyline(path, col, 5f, !md.Supported || gov is null, true);
            if (showValues)
            {
                // "n/a" means unsupported, and "–" or "no service check" means there is no check
                // of this kind.
                string txt = md.Supported ? (gov is null ? (serv ? "no service check" : "–") : $"{val:0.00}") : "n/a";
                d.Text(m.PointAtFraction(0.5), txt, col, 0f, -18f, true, TextAlign.Center, true);
            }
        }
        // governing label = the max ratio over the supported members that carry an applicable check
        int members = 0, fails = 0;
        double govVal = 0; string govCombo = ""; string govClause = "";
        foreach (MemberDesign md in res.Members)
        {
            if (!md.Supported) continue;
            DesignCheck gv = GoverningOf(md, serv);
            if (gv is null) continue;
            // The members == 0 test lets the first governing check set the maximum, even when its
            // ratio does not exceed the initial 0.
            if (members == 0 || gv.Ratio > govVal) { govVal = gv.Ratio; govCombo = gv.Combination; govClause = gv.Clause; }
            members++;
            if (gv.Ratio > 1 + 1e-9) fails++;
        }
        if (serv)
        {
            // the label names the governing clause kind (drift or member limit), the max ratio
            // and the governing combination
            string combo = ComboName(govCombo);
            string kind = members == 0 ? "" : ServiceCode(govClause);
            Renderer.Title(d, cam, members == 0
                    ? "Serviceability Check"
                    : $"Serviceability Check{(kind.Length > 0 ? " – " + kind : "")} (Max. {govVal:0.00}{(combo.Length > 0 ? " – " + combo + ")" : ")")}",
                members == 0 ? Color.Orange : fails == 0 ? Color.FromArgb(120, 220, 140) : Color.FromArgb(255, 110, 110));
            DrawLegend(d, cam.Viewport);
        }
        else
        {
            // STRENGTH CHECK title — one line per code: steel members by their own code,
            // concrete plates and punching by ACI 318-25, the governing check across all
            // elements. Single-code models render on ONE line.
            var lines = StrengthLines(model, res, serv);
            Color ok = Color.FromArgb(120, 220, 140), bad = Color.FromArgb(255, 110, 110);
            // With zero lines the banner reads just "Strength Check" in the pass colour.
            if (lines.Count <= 1)
            {
                TitleLine g = lines.Count == 1 ? lines[0] : null;
                Renderer.Title(d, cam, $"Strength Check{(g is null ? "" : $" – {g.Code}")}{(g is null ? "" : $" (Max. {g.Max:0.00}{(g.Combo.Length > 0 ? " – " + g.Combo + ")" : ")")}")}",
                        g is null || g.Fails == 0 ? ok : bad);
            }
            else
            {
                // left-aligned lines under one "Strength Check" header — same placement as
                // the single-code banner, so every line is found in the same region
                bool fail = lines.TrueForAll(t => t.Fails == 0);
                d.SText(12, 8, "Strength Check", fail ? ok : bad, bold: true, medium: true);
                // The code lines start just under the header at y = 30 and step down 20 px each.
                float y = 30;
                foreach (TitleLine t in lines)
                {
                    d.SText(12, y, $"{t.Code} (Max. {t.Max:0.00}{(t.Combo.Length > 0 ? " – " + t.Combo + ")" : ")")}",
                            t.Fails == 0 ? ok : bad, bold: true, medium: true);
                    y += 20;
                }
            }
            DrawLegend(d, cam.Viewport);
            // The As legend shares the scale of DrawAreas, because both take their maximum from
            // AsRange.
            if (asView && res.Areas.Exists(a => a.Supported && a.IsConcrete))
                DrawAsLegend(d, cam.Viewport, AsRange(res, slab));                       // As (mm²/m) over the visible cells
        }
    }

    /// <summary>A named shell component as words.</summary>
    public static string SlabName(SlabComponent c) => c switch
    {
        SlabComponent.AsTopX => "+z face along local x",
        SlabComponent.AsTopY => "+z face along local y",
        SlabComponent.AsBottomX => "−z face along local x",
        SlabComponent.AsBottomY => "−z face along local y",
        SlabComponent.Shear => "one-way shear ratio",
        SlabComponent.Reinforcement => "required / provided reinforcement",
        _ => "highest ratio",
    };

    /// <summary>As colors auto-range to the most-demanded concrete cell.</summary>
    private static double AsRange(DesignResults res, SlabComponent c)
    {
        // Scans every concrete area, not only the visible or supported ones, and returns 0 when
        // there are none. This maximum maps to the top of the rainbow.
        double max = 0;
        foreach (AreaDesign a in res.Areas)
            if (a.IsConcrete)
                foreach (SlabCell cell in a.Cells) max = Math.Max(max, cell.Value(c));
        return max;
    }

    private static void DrawAreas(DrawLayer d, DrawingModel model, DesignResults res, SlabComponent c,
        bool showValues, ISet<IModelItem> selection, IModelItem hover)
    {
        bool asView = SlabComponents.IsAs(c);
        // The ratio view ignores rng and colours by RatioColor on an absolute 0..1 scale.
        double rng = asView ? AsRange(res, c) : 1.0;
        var exist = model.Areas();
        foreach (AreaDesign a in res.Areas)
        {
            if (!exist.Contains(a.Area) || Renderer.IsHidden(a.Area)) continue;
            if ((selection != null && selection.Contains(a.Area)) || (hover != null && hover == a.Area))
            {                               // selected or hovered element: outline its corners
                // The outline is made of top lines along the polygon's corners. The modulo closes
                // the loop back to the first corner, and a selected area gets the thicker,
                // selection-coloured edge.
                Point3D[] hc = a.Area.Corners;
                for (int i = 0; i < hc.Length; i++)
                    d.TopLine(hc[i], hc[(i + 1) % hc.Length],
                              selection != null && selection.Contains(a.Area) ? SelectHalo : Renderer.HoverColor,
                              selection != null && selection.Contains(a.Area) ? 4f : 3f);
            }
            // Unsupported areas, and areas the chosen component does not apply to, get a
            // translucent gray fill and no label.
            if (!a.Supported || !SlabComponents.AppliesTo(a, c))
            {
                foreach (SlabCell cell in a.Cells)
                    d.Quad(cell.Corners[0], cell.Corners[1], cell.Corners[2], cell.Corners[3], Color.FromArgb(90, 128, 128, 128));
                continue;
            }
            SlabCell worst = null;
            SlabComponent comp = c; bool asv = asView;
            foreach (SlabCell cell in a.Cells)
            {
                double v = cell.Value(comp);
                // In the As view a value is scaled by the largest As, so 0 maps to the bottom of
                // the rainbow. When that largest value is 0, every cell takes the bottom colour.
                Color col = asv
                    ? ResultRenderer.Rainbow(rng > 0 ? v / rng : 0)
                    : (double.IsNaN(v) ? Color.FromArgb(120, 120, 120) : RatioColor(v));
                // Alpha 200 keeps the fill slightly see-through.
                col = Color.FromArgb(200, col);
                d.Quad(cell.Corners[0], cell.Corners[1], cell.Corners[2], cell.Corners[3], col);
                // The first cell starts as the worst, and a later cell replaces it only with a
                // larger, non-NaN value. Only that one cell is labelled per area.
                if (worst is null || (!double.IsNaN(v) && v > worst.Value(comp))) worst = cell;
            }
            if (showValues && worst is not null)
            {
                double wv = worst.Value(comp);
                // A NaN ratio gives an empty label, which the following check drops.
                string txt = asv ? $"As {wv:0} mm²/m" : double.IsNaN(wv) ? "" : $"{wv:0.00}";
                if (txt.Length > 0)
                    d.Text(worst.Centre, $"{a.KindName} {a.Area.Id}: {txt}", Color.White, 0f, -16f, true, TextAlign.Center, true);
            }
        }
        // Punching perimeters are drawn for every result, with no check against the model or
        // hidden state. Each side is a two-point segment drawn as a dashed top line.
        foreach (PunchingCheck p in res.Punching)
        {
            Color col = RatioColor(p.Ratio);
            foreach (Point3D[] seg in p.Sides)
                d.TopLine(seg[0], seg[1], col, 2.5f, true);
            if (showValues) d.Text(p.Node.Position, $"punching {p.Ratio:0.00}", col, 8f, 10f, true, TextAlign.Left, true);
        }
    }

    private static void DrawAsLegend(DrawLayer d, Size client, double max)
    {
        const int W = 190, H = 14;
        // Example: an 800 × 600 viewport gives x = 566 and y = 480, 70 px above the ratio legend.
        int x = client.Width - W - 44, y = client.Height - 120;          // above the ratio legend
        // Viewports too small to fit the legend skip it entirely.
        if (x < 10 || y < 60) return;
        d.SRect(x - 8, y - 22, W + 40, 52, Color.FromArgb(200, 15, 17, 22), Color.Empty);
        // 95 stripes, 2 px wide, run the rainbow from 0 to 1 across the bar.
        for (int i = 0; i < W; i += 2) d.SRect(x + i, y, 2, H, ResultRenderer.Rainbow(i / (double)(W - 1)), Color.Empty);
        Color fg = Color.FromArgb(210, 215, 225);
        d.SText(x, y - 19, "As (mm²/m)", fg);
        d.SText(x - 2, y + H + 1, "0", fg);
        d.SText(x + W - 20, y + H + 1, $"{max:0}", fg);
    }

    private static void DrawLegend(DrawLayer d, Size client)
    {
        const int W = 190, H = 14;
        int x = client.Width - W - 44, y = client.Height - 50;
        if (x < 10 || y < 60) return;
        d.SRect(x - 8, y - 22, W + 40, 52, Color.FromArgb(200, 15, 17, 22), Color.Empty);
        for (int i = 0; i < W; i += 2)
        {
            // The bar spans ratios 0 to 1.1, so the rightmost stripe is past 1 and shows the
            // failing red.
            double v = 1.1 * i / (W - 1);
            Color col = RatioColor(v);
            d.SRect(x + i, y, 2, H, col, Color.Empty);
        }
        Color fg = Color.FromArgb(210, 215, 225);
        d.SText(x, y - 19, "Design ratio", fg);
        foreach (double t in new[] { 0.0, 0.5, 1.0 })
        {
            // Each tick sits where its ratio falls on the 0..1.1 bar. Example: 1.0 lands 1.0 / 1.1
            // × 189 ≈ 172 px from x.
            float px = (float)(x + (t / 1.1) * (W - 1));
            d.SText(px - 8, y + H + 1, t.ToString("0.0"), fg);
        }
        d.SText(x + W + 3, y, "> 1", fg);
    }
}
