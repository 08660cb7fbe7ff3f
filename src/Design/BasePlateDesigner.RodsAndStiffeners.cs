/*
 * Sizes and checks the anchor rods and stiffeners of a steel column base plate, returning each
 * strength with the formula text that shows how it was reached. Rod and WeldStrength choose their
 * factors from the design code held in the Ctx and from c.Asd, and return both a value and a
 * worked string. RodLayout reads the rod layout from the plate's text fields, and RodPositions,
 * RodText and RodGeometry all rebuild it from there. When the layout cannot be read they return
 * nothing, a dash or the reason. Stiffener positions come from FlangeStiffenerZ and WebStiffenerX,
 * which StiffenerLines, the support-length helpers and the checks all share, measured in mm from
 * the plate's middle.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

public static partial class BasePlateDesigner
{
    /// <summary>
    /// Anchor rod strength per rod, in tension and in shear, for the selected code.
    /// Under the ECP codes an anchor rod takes 0.85 of the bolt strength.
    /// </summary>
    private static void Rod(Ctx c, out double tA, out double vA, out string tHow, out string vHow)
    {
        // fub is used for every code. Only the ECP branches use c.As, and the default branch uses
        // c.Ab.
        double fub = c.Fub;
        // Only these two grades take the lower shear coefficients in the Ecp26, Ecp07 and Ecp01
        // branches. The default branch does not look at this flag.
        bool threadsExcluded = c.P.Grade == AnchorGrade.G10_9 ||
                               c.P.Grade == AnchorGrade.F1554_105;
        switch (c.Code)
        {
            case Code.Ecp26:
                {
                    // The first 0.85 on the next line is the anchor-rod reduction and the second
                    // is the tension coefficient. Example with c.Asd false, fub = 800 and As =
                    // 353: rnt = 0.7225 × 800 × 353 = 204,034, so tA = 0.70 × 204,034 ≈ 142,824.
                    double av = threadsExcluded ? 0.50 : 0.55;
                    double rnt = 0.85 * 0.85 * fub * c.As, rnv = 0.85 * av * fub * c.As;
                    // Under ASD the nominal strength is divided by 2.14, and otherwise it is
                    // multiplied by 0.70. The shear value on the next line follows the same rule.
                    tA = c.Asd ? rnt / 2.14 : 0.70 * rnt;
                    vA = c.Asd ? rnv / 2.14 : 0.70 * rnv;
                    tHow = $"Rnt = 0.85 × 0.85·Fub·As = 0.85 × 0.85 × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.As, 4)} = {c.F.Force(rnt)} (Eq. 10.8, × 0.85 for anchor rods, §10.4.6 d); " +
                             (c.Asd ? "Rnt/Ω = Rnt/2.14 = " + c.F.Force(tA) : "φRnt = 0.70·Rnt = " + c.F.Force(tA));
                    vHow = $"Rnv = 0.85 × αv·Fub·As = 0.85 × {DesignFormat.Num(av, 4)} × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.As, 4)} = {c.F.Force(rnv)} (Eq. 10.6, threads in the shear plane, × 0.85, §10.4.5 b); " +
                             (c.Asd ? "Rnv/Ω = Rnv/2.14 = " + c.F.Force(vA) : "φRnv = 0.70·Rnv = " + c.F.Force(vA));
                    break;
                }
            case Code.Ecp07:
                {
                    bool high = c.P.Grade == AnchorGrade.G8_8 || c.P.Grade == AnchorGrade.G10_9 || c.P.Grade == AnchorGrade.F1554_105;
                    // Grades 8.8, 10.9 and F1554-105 take 0.80, and every other grade takes 0.66.
                    // This same flag also picks the equation cited in the tension text.
                    double ft = high ? 0.80 : 0.66;
                    double fv = threadsExcluded ? 0.50 : 0.60;
                    // The constants already include the anchor-rod factor: 0.595 = 0.85 × 0.70 and
                    // 0.51 = 0.85 × 0.6. This branch ignores c.Asd, so ASD and LRFD get the same
                    // value.
                    tA = 0.595 * ft * fub * c.As;
                    vA = 0.51 * fv * fub * c.As;
                    tHow = $"φRnt = 0.85 × 0.70 × {DesignFormat.Num(ft, 4)}·Fub·As = 0.85 × 0.70 × {DesignFormat.Num(ft, 4)} × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.As, 4)} = {c.F.Force(tA)} (Eq. {(high ? "8.14 (pretensioned high-strength rod)" : "8.5")}, × 0.85 for anchor rods, §8.10.6)";
                    // The cited equation depends on the value of fv, not on threadsExcluded
                    // directly. That is why the text compares fv with 0.6.
                    vHow = $"φRnv = 0.85 × 0.6 × {DesignFormat.Num(fv, 4)}·Fub·As = 0.85 × 0.6 × {DesignFormat.Num(fv, 4)} × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.As, 4)} = {c.F.Force(vA)} (Eq. {(fv == 0.6 ? "8.2" : "8.3")}, × 0.85, §8.10.6)";
                    break;
                }
            case Code.Ecp01:
                {
                    // The shear coefficient is 0.20 when threads are excluded and 0.25 otherwise.
                    double fv = threadsExcluded ? 0.20 : 0.25;
                    // 0.2805 = 0.85 × 0.33, matching the tension text. Both results are scaled by
                    // c.Inc, and c.IncText adds that factor to the worked line. This branch has no
                    // ASD/LRFD split.
                    tA = 0.2805 * fub * c.As * c.Inc;
                    vA = 0.85 * fv * fub * c.As * c.Inc;
                    tHow = $"Rt = 0.85 × Ftb·As = 0.85 × 0.33·Fub·As = 0.85 × 0.33 × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.As, 4)}{c.IncText} = {c.F.Force(tA)} (Eq. 6.6, 6.7, × 0.85 for anchor rods, §6.7.5)";
                    vHow = $"Rsh = 0.85 × qb·As = 0.85 × {DesignFormat.Num(fv, 4)}·Fub·As = 0.85 × {DesignFormat.Num(fv, 4)} × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.As, 4)}{c.IncText} = {c.F.Force(vA)} (Eq. {(fv == 0.25 ? "6.1" : "6.2")}, 6.3, × 0.85, §6.7.5)";
                    break;
                }
            default:
                {
                    // Every other code, including any code value not matched above, lands here.
                    // The coefficients 0.75 and 0.45 are fixed for all grades.
                    const double fnt = 0.75;
                    const double fnvExcl = 0.45;
                    double rnt = fnt * fub * c.Ab;
                    double rnv = fnvExcl * fub * c.Ab;
                    // ASD divides by 2.00, and otherwise φ = 0.75 is applied. Example: rnt = 0.75
                    // × 800 × 314 = 188,400, so the LRFD value is 141,300.
                    tA = c.Asd ? rnt / 2.00 : 0.75 * rnt;
                    vA = c.Asd ? rnv / 2.00 : 0.75 * rnv;
                    tHow = $"Rn = Fnt·Ab = 0.75·Fu·Ab = 0.75 × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.Ab, 4)} = {c.F.Force(rnt)} (Eq. J3-1, Table J3.2, threaded rod); " +
                           (c.Asd ? "Rn/Ω = Rn/2.00 = " + c.F.Force(tA) : "φRn = 0.75·Rn = " + c.F.Force(tA));
                    vHow = $"Rn = Fnv·Ab = 0.450·Fu·Ab = 0.45 × {DesignFormat.Num(fub, 4)} × {DesignFormat.Num(c.Ab, 4)} = {c.F.Force(rnv)} (threads not excluded); " +
                           (c.Asd ? "Rn/Ω = Rn/2.00 = " + c.F.Force(vA) : "φRn = 0.75·Rn = " + c.F.Force(vA));
                    break;
                }
        }
    }

    /// <summary>
    /// Plate-to-column weld strength per unit length, for the selected code; a combined
    /// (resultant) load uses the code's resultant rule where it has one.
    /// </summary>
    private static double WeldStrength(Ctx c, bool combined, out string how, double size = 0)
    {
        // A positive size overrides the plate's own weld size. This lets a caller rate another
        // weld, such as a stiffener's, with the same rules.
        double s = size > 0 ? size : c.P.Weld;
        switch (c.Code)
        {
            case Code.Ecp07:
                {
                    // combined raises the factor from 0.70 to 0.77. Example with s = 8 and FuBase
                    // = 360: 0.70 × 8 × 0.4 × 360 = 806.4 N/mm alone, or 887.04 N/mm as a
                    // resultant.
                    double r = (combined ? 0.77 : 0.70) * s * 0.40 * c.FuBase;
                    how = $"φRnw = {(combined ? "0.77" : "0.7")}·s·(0.4·Fu) = {(combined ? "0.77" : "0.7")} × {DesignFormat.Num(s, 4)} × 0.4 × {DesignFormat.Num(c.FuBase, 4)} = {DesignFormat.Num(r, 4)} N/mm (Eq. {(combined ? "9.8, resultant" : "9.7")}; Fu of the base metal)";
                    return r;
                }
            case Code.Ecp01:
                {
                    // The resultant rule multiplies by 1.1. The result is also scaled by c.Inc, as
                    // the rod strengths are in Rod.
                    double r = (combined ? 1.1 : 1.0) * 0.20 * c.FuBase * s * c.Inc;
                    how = $"Fw·s = {(combined ? "1.1 × " : "")}0.2·Fu·s = {(combined ? "1.1 × " : "")}0.2 × {DesignFormat.Num(c.FuBase, 4)} × {DesignFormat.Num(s, 4)}{c.IncText} = {DesignFormat.Num(r, 4)} N/mm (Eq. {(combined ? "5.3, resultant" : "5.2")}; stresses on the leg s)";
                    return r;
                }
            case Code.Ecp26:
                {
                    // 0.42 = 0.70 × 0.6, as the text spells out. combined changes only the cited
                    // equation and not the value.
                    double rn = 0.42 * c.P.Fexx * s;
                    double ap = c.Asd ? rn / 2.00 : 0.75 * rn;
                    how = $"Rnw = 0.70·Fnw·s = 0.70 × 0.6 × {DesignFormat.Num(c.P.Fexx, 4)} × {DesignFormat.Num(s, 4)} = {DesignFormat.Num(rn, 4)} N/mm (Eq. 10.3{(combined ? ", 10.4 for the resultant" : "")}); " +
                           (c.Asd ? "Rnw/Ω = " + DesignFormat.Num(ap, 4) + " N/mm" : "φRnw = 0.75·Rnw = " + DesignFormat.Num(ap, 4) + " N/mm");
                    return ap;
                }
            default:
                {
                    // combined is not used in this branch. The value comes from 0.6·FEXX on the
                    // 0.707·s throat, with the ASD divisor 2.00 or φ = 0.75.
                    double rn = 0.6 * c.P.Fexx * 0.707 * s;
                    double ap = c.Asd ? rn / 2.00 : 0.75 * rn;
                    how = $"Rn = 0.60·FEXX·0.707·s = 0.6 × {DesignFormat.Num(c.P.Fexx, 4)} × 0.707 × {DesignFormat.Num(s, 4)} = {DesignFormat.Num(rn, 4)} N/mm (Eq. J2-3, Table J2.5; no directional increase); " +
                           (c.Asd ? "Rn/Ω = " + DesignFormat.Num(ap, 4) + " N/mm" : "φRn = 0.75·Rn = " + DesignFormat.Num(ap, 4) + " N/mm");
                    return ap;
                }
        }
    }

    private static bool IsI(ShapeData s) => s.Shape == SectionShape.WideFlange;
    /// <summary>
    /// A number, parenthesised when it carries a sign.
    /// </summary>
    private static string Par(string v) => v.StartsWith("-") || v.StartsWith("−") ? "(" + v + ")" : v;
    private static bool IsBox(ShapeData s) => s.Shape == SectionShape.HollowRect;

    /// <summary>
    /// The column's outside faces the stiffeners are welded to, along N
    /// (its depth: flanges for a W, walls for a box) and along B. A tube
    /// has no faces: it is modelled as an equal-area square, whose faces
    /// are its side — d = 0.8·D.
    /// </summary>
    private static void Faces(ShapeData s, out double dN, out double dB)
    {
        // A tube takes 0.8·D on both axes, so later code treats it as a square with side 0.8·D.
        if (s.Shape == SectionShape.HollowCircle) dN = dB = 0.8 * s.D;
        else { dN = s.H; dB = s.B; }
    }

    /// <summary>
    /// The stiffeners as the calculation sheet words them: flange then web,
    /// each with its number and its pitch (an explicit pitch, or the one the
    /// design itself uses when it fits more than one on a face).
    /// </summary>
    public static string StiffenerText(BasePlate p, ShapeData s)
    {
        // Flange stiffeners are described first and web stiffeners second. The parts are joined
        // with "; ", so with no stiffeners the result is an empty string.
        var parts = new List<string>();
        // With more than one stiffener, an explicit pitch is printed as given. Otherwise the pitch
        // is measured between the first two computed positions, and if no section is supplied it
        // says "auto pitch". A single stiffener is always described at the middle.
        if (p.FlangeStiffeners > 0)
            parts.Add($"{p.FlangeStiffeners} flange stiffener{(p.FlangeStiffeners > 1 ? "s" : "")} per {(s != null && IsI(s) ? "flange" : "side")}" +
                      (p.FlangeStiffeners > 1
                          ? (p.FlangePitch > 0 ? " at " + DesignFormat.Num(p.FlangePitch, 4) + " mm"
                             : s != null ? " at " + DesignFormat.Num(Math.Abs(FlangeStiffenerZ(p, s)[1] - FlangeStiffenerZ(p, s)[0]), 4) + " mm (auto)"
                             : " (auto pitch)")
                          : " (in line with the web)"));
        if (p.WebStiffenerCount > 0)
            parts.Add($"{p.WebStiffenerCount} web stiffener{(p.WebStiffenerCount > 1 ? "s" : "")} per side" +
                      (p.WebStiffenerCount > 1
                          ? (p.WebPitch > 0 ? " at " + DesignFormat.Num(p.WebPitch, 4) + " mm"
                             : s != null ? " at " + DesignFormat.Num(Math.Abs(WebStiffenerX(p, s)[1] - WebStiffenerX(p, s)[0]), 4) + " mm (auto)"
                             : " (auto pitch)")
                          : " (at the middle)"));
        return string.Join("; ", parts);
    }

    /// <summary>
    /// The thickness of the column's face: the flange of a W, otherwise the
    /// wall (at least 1 mm).
    /// </summary>
    private static double Wall(ShapeData s) => IsI(s) ? s.Tf : Math.Max(s.T, 1);

    /// <summary>
    /// Where the stiffeners of a flange sit, along B: evenly about the middle of
    /// the face, at the given pitch or spread over the face when none is given.
    /// </summary>
    public static double[] FlangeStiffenerZ(BasePlate p, ShapeData s)
    {
        // A null plate or section, or a negative count, yields an empty array.
        int n = p == null || s == null ? 0 : Math.Max(0, p.FlangeStiffeners);
        if (n == 0) return Array.Empty<double>();
        Faces(s, out double dN, out double dB);
        double pitch = p.FlangePitch;
        // The auto pitch depends on the section. A W uses (B − ts)/(n − 1), so the outer rib
        // centres sit ts/2 inside the flange tips. A box uses (B − wall)/(n − 1). A tube uses
        // 0.8·D/(n − 1). Example with a W, n = 3, B = 200 and ts = 10: pitch = 95, giving z = −95,
        // 0 and 95.
        if (pitch <= 0 && n > 1) pitch = IsI(s) ? (dB - p.StiffenerThickness) / (n - 1) : s.Shape == SectionShape.HollowRect ? (dB - Wall(s)) / (n - 1) : dB / (n - 1);
        var z = new double[n];
        // The positions are symmetric about 0. With n = 1 the only position is 0, whatever the
        // pitch.
        for (int i = 0; i < n; i++) z[i] = (i - (n - 1) / 2.0) * pitch;
        return z;
    }

    /// <summary>
    /// Where the stiffeners of a column side sit, along N: evenly about the middle,
    /// at the given pitch, or spread over the web between the flanges (W) or over
    /// the face (box, tube) when none is given.
    /// </summary>
    public static double[] WebStiffenerX(BasePlate p, ShapeData s)
    {
        int n = p == null || s == null ? 0 : Math.Max(0, p.WebStiffenerCount);
        if (n == 0) return Array.Empty<double>();
        Faces(s, out double dN, out double dB);
        double th = p.StiffenerThickness;
        double pitch = p.WebPitch;
        var x = new double[n];
        // The W's equal-gap rule applies only when no pitch is given and there is more than one
        // stiffener. An explicit pitch goes through the general formula below.
        if (pitch <= 0 && n > 1 && IsI(s))
        {
            // Spaced with equal gaps over the web between the flanges.
            double span = s.H - 2 * s.Tf;
            // n stiffeners leave n + 1 equal gaps. Example with H = 300, Tf = 15, n = 2 and th =
            // 10: span = 270 and gap = (270 − 20)/3 ≈ 83.33, so x ≈ −46.67 and +46.67.
            double gap = (span - n * th) / (n + 1);
            for (int i = 0; i < n; i++) x[i] = -span / 2 + gap + th / 2 + i * (gap + th);
            return x;
        }
        // Without a given pitch, a box spreads the ribs over (H − wall) and a tube over 0.8·D.
        if (pitch <= 0 && n > 1) pitch = s.Shape == SectionShape.HollowRect ? (dN - Wall(s)) / (n - 1) : dN / (n - 1);
        for (int i = 0; i < n; i++) x[i] = (i - (n - 1) / 2.0) * pitch;
        return x;
    }

    /// <summary>
    /// Where a flange stiffener meets the column, along N: the flange tip of a W,
    /// the wall of a box, the pole of a tube at its height.
    /// </summary>
    private static double FlangeRibStart(ShapeData s, double z)
    {
        // For a tube the point is where the circle reaches at offset z. Max(0, …) returns 0 when
        // |z| is past the radius, rather than taking the root of a negative number.
        if (s.Shape == SectionShape.HollowCircle) { double r = s.D / 2; return Math.Sqrt(Math.Max(0, r * r - z * z)); }
        // For a W or a box this is the outer face at H/2.
        return s.Shape == SectionShape.HollowCircle ? 0 : s.H / 2;
    }

    /// <summary>
    /// Where a web stiffener meets the column, along B: the web of a W, the wall of
    /// a box, the pole of a tube at its abscissa.
    /// </summary>
    private static double WebRibStart(ShapeData s, double x)
    {
        if (s.Shape == SectionShape.HollowCircle) { double r = s.D / 2; return Math.Sqrt(Math.Max(0, r * r - x * x)); }
        // Between the flanges a rib meets the web at Tw/2. At an x within the flange thickness it
        // meets the flange tip at B/2.
        if (IsI(s)) return Math.Abs(x) < s.H / 2 - s.Tf ? s.Tw / 2 : s.B / 2;
        return s.B / 2;
    }

    /// <summary>
    /// Where the stiffeners' fillets run, as [x0, z0, x1, z1] segments on the plate,
    /// so the 3-D view can draw them and the rods keep clear of them.
    /// </summary>
    public static List<double[]> StiffenerLines(BasePlate p, ShapeData s)
    {
        var list = new List<double[]>();
        // A null plate or section, or a plate without stiffeners, gives an empty list.
        if (p == null || s == null || !p.HasStiffeners) return list;
        double hn = p.N / 2, hb = p.B / 2;
        foreach (double z in FlangeStiffenerZ(p, s))
        {
            double x0 = FlangeRibStart(s, z);
            // If the plate edge at N/2 does not reach past the rib's start, the rib gets no
            // segment.
            if (hn <= x0) continue;
            // Each rib is mirrored to both sides of the column, so each computed position adds two
            // segments running from the column out to the plate edge.
            foreach (int side in new[] { -1, 1 }) list.Add(new[] { side * x0, z, side * hn, z });
        }
        foreach (double x in WebStiffenerX(p, s))
        {
            double z0 = WebRibStart(s, x);
            if (hb <= z0) continue;
            foreach (int side in new[] { -1, 1 }) list.Add(new[] { x, side * z0, x, side * hb });
        }
        return list;
    }

    /// <summary>
    /// Where the rows of rods are, along N (the distance from the middle of
    /// the plate) and the places down each row along B: from the number of
    /// rods of each row (the same read from either end), the spacings between
    /// the rows and the rod pitch of each row. Empty, with the reason in
    /// <paramref name="problem"/>, when the layout cannot be read.
    /// </summary>
    public static List<RodRow> RodLayout(BasePlate p, out string problem)
    {
        problem = null;
        var rows = new List<RodRow>();
        // Each field is parsed separately, and null from BasePlate.Numbers is reported as an
        // unreadable field. An empty rod-count field is an error. Empty spacing or pitch fields
        // are handled further down.
        double[] count = BasePlate.Numbers(p.RodRows);
        double[] pitch = BasePlate.Numbers(p.RowSpacing);
        double[] esp = BasePlate.Numbers(p.RodPitch);
        if (count == null || count.Length == 0) { problem = "Give the number of rods in each row, e.g. 2 2 or 4 2 2 4."; return rows; }
        if (pitch == null) { problem = "The row spacing must be numbers, e.g. 100 100 100."; return rows; }
        if (esp == null) { problem = "The rod pitch must be numbers, e.g. 50 50 50 50."; return rows; }
        int k = count.Length;
        // Counts must be whole numbers of at least 1, with a tolerance of 1e-9 for parsing.
        foreach (double c in count) if (c < 1 || Math.Abs(c - Math.Round(c)) > 1e-9) { problem = "Each row needs a whole number of rods (1 or more)."; return rows; }
        // The counts must read the same from either end, so "4 2 2 4" passes and "4 2 2" fails.
        for (int i = 0; i < k; i++) if (count[i] != count[k - 1 - i]) { problem = "The rods per row must be symmetric (the same read from either end), e.g. 4 2 2 4; given " + p.RodRows.Trim() + "."; return rows; }

        // The rows along N, from the spacings between them.
        var x = new double[k];
        if (k > 1)
        {
            // A single row needs no spacing. Two or more rows need one spacing for all of them, or
            // exactly k − 1 spacings.
            if (pitch.Length == 0) { problem = $"Give the row spacing ({k - 1} value{(k - 1 == 1 ? "" : "s")}, or one for all)."; return rows; }
            if (pitch.Length != 1 && pitch.Length != k - 1) { problem = $"Give {k - 1} row spacing{(k - 1 == 1 ? "" : "s")} for {k} rows (or one value for all)."; return rows; }
            var step = new double[k - 1];
            for (int i = 0; i < k - 1; i++) step[i] = pitch.Length == 1 ? pitch[0] : pitch[i];
            foreach (double s in step) if (s <= 0) { problem = "The row spacings must be more than 0."; return rows; }
            // The spacings must mirror each other within 0.5 mm.
            for (int i = 0; i < k - 1; i++) if (Math.Abs(step[i] - step[k - 2 - i]) > 0.5) { problem = "The row spacings must be symmetric (the same read from either end), e.g. 100 150 100."; return rows; }
            for (int i = 1; i < k; i++) x[i] = x[i - 1] + step[i - 1];
            // The rows are first placed from 0 and then shifted by half the total length, which
            // centres them on the plate. Example with "2 2" and spacing 100: x = 0, 100 becomes
            // −50, +50.
            double offset = x[k - 1] / 2;
            for (int i = 0; i < k; i++) x[i] -= offset;
        }

        // The pitches down the columns: one value for all, one per row, or none at all.
        if (esp.Length > 1 && esp.Length != k) { problem = $"Give {k} rod pitch{(k == 1 ? "" : "es")}, one for each row (or one value for all)."; return rows; }
        for (int i = 0; i < k; i++)
        {
            int n = (int)Math.Round(count[i]);
            // Each row takes its own pitch when one is given per row, the shared pitch when only
            // one is given, and 0 when none is given. er is the pitch of the mirrored row, used
            // for the symmetry check.
            double e = esp.Length == 0 ? 0 : esp.Length == 1 ? esp[0] : esp[i];
            double er = esp.Length > 1 ? esp[k - 1 - i] : e;
            // A pitch of 0 is accepted only for rows with a single rod, which sits at z = 0.
            if (n > 1 && e <= 0) { problem = $"Give the rod pitch of the row{(esp.Length > 1 ? " " + (i + 1) : "s")} with {n} rods (more than 0)."; return rows; }
            if (Math.Abs(e - er) > 0.5) { problem = "The rod pitches must be symmetric (the same read from either end), e.g. 50 80 80 50."; return rows; }
            var zs = new double[n];
            // The rods are centred on z = 0 at pitch e. Example with n = 2 and e = 50: z = −25 and
            // +25.
            for (int j = 0; j < n; j++) zs[j] = n == 1 ? 0 : (j - (n - 1) / 2.0) * e;
            rows.Add(new RodRow { X = x[i], Z = zs });
        }
        return rows;
    }

    /// <summary>
    /// The layout as the x/z (N/B) offsets of every rod, from <see cref="RodLayout"/>:
    /// the rows along N from their spacings, the rods of each row down its column
    /// packed around z = 0 by its pitch. Empty when the layout cannot be read.
    /// </summary>
    public static List<double[]> RodPositions(BasePlate p)
    {
        var nodes = new List<double[]>();
        // Any layout problem is discarded here, so an unreadable layout simply gives no rods.
        foreach (RodRow r in RodLayout(p, out _)) foreach (double z in r.Z) nodes.Add(new[] { r.X, z });
        return nodes;
    }

    /// <summary>
    /// The rod layout as the calculation sheet words it: the number of rods of
    /// each row, the rows' distances from the middle, the pitches and the edge
    /// distances; "–" when the layout cannot be read.
    /// </summary>
    public static string RodText(BasePlate p)
    {
        var layout = RodLayout(p, out string problem);
        if (layout.Count == 0) return "–";
        var xs = new List<string>();
        var ns = new List<string>();
        var ps = new List<string>();
        foreach (RodRow r in layout)
        {
            ns.Add(r.Z.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Only rows at x ≥ 0 are listed, each inserted at the front, so the outermost row
            // comes first. Example with rows at −100, 0 and 100: "±100, 0".
            if (r.X >= -1e-6) xs.Insert(0, Math.Abs(r.X) < 1e-6 ? "0" : "±" + DesignFormat.Num(r.X, 4));
        }
        double[] these = BasePlate.Numbers(p.RodPitch);
        string how = these == null || these.Length == 0 ? "" : these.Length == 1 ? ", pitch " + DesignFormat.Num(these[0], 4) + " mm" : ", pitches " + string.Join(", ", Array.ConvertAll(these, v => DesignFormat.Num(v, 4))) + " mm";
        // layout[0] is the most negative row, so this is the edge distance to the outermost row.
        double edgeX = p.N / 2 - Math.Abs(layout[0].X);
        double edgeZ = double.PositiveInfinity;
        // Only rows with two or more rods set an edge along B. The last z is the largest, because
        // positions increase along the row. If no row has two rods, the B edge is left out of the
        // text.
        foreach (RodRow r in layout) if (r.Z.Length > 1) edgeZ = Math.Min(edgeZ, p.B / 2 - r.Z[r.Z.Length - 1]);
        string edge = "; edges " + DesignFormat.Num(edgeX, 4) + " mm (N)" + (double.IsInfinity(edgeZ) ? "" : ", " + DesignFormat.Num(edgeZ, 4) + " mm (B)");
        return $"{layout.Count} row{(layout.Count == 1 ? "" : "s")} of {string.Join(", ", ns)} at x = {string.Join(", ", xs)} mm{how}{edge}";
    }

    /// <summary>
    /// The distance from a point of the plate to the column's steel. |x| is the
    /// distance from the plate's middle along N, |z| along B; a point inside a box
    /// or a tube is flagged as inside with a distance of 0.
    /// </summary>
    private static double SteelDistance(ShapeData s, double x, double z, out bool inside)
    {
        // Taking absolute values folds every point into the first quadrant. The section is
        // symmetric, so one quadrant is enough.
        x = Math.Abs(x);
        z = Math.Abs(z);
        inside = false;
        Func<double, double, double, double, double> segment = (x0, x1, z0, z1) =>
        {
            // This gives the distance from the point to the axis-aligned rectangle [x0, x1] × [z0,
            // z1], which is 0 when the point is on or inside it.
            double dx = Math.Max(0, Math.Max(x0 - x, x - x1));
            double dz = Math.Max(0, Math.Max(z0 - z, z - z1));
            return Math.Sqrt(dx * dx + dz * dz);
        };
        switch (s.Shape)
        {
            case SectionShape.WideFlange:
                // For a W the answer is the nearer of two rectangles: the flange, and the half web
                // running from the middle out to H/2.
                return Math.Min(segment(s.H / 2 - s.Tf, s.H / 2, 0, s.B / 2), segment(0, s.H / 2, 0, s.Tw / 2));
            case SectionShape.HollowRect:
                // Any point inside a box's outer outline counts as inside, including points over
                // its hollow.
                if (x < s.H / 2 && z < s.B / 2) { inside = true; return 0; }
                return segment(0, s.H / 2, 0, s.B / 2);
            default:
                double r = Math.Sqrt(x * x + z * z);
                // A tube is measured radially: inside means r < D/2, and outside the distance is r
                // − D/2.
                if (r < s.D / 2) { inside = true; return 0; }
                return r - s.D / 2;
        }
    }

    /// <summary>
    /// Whether the rods are laid out sanely: inside the plate along N and along B,
    /// outside the column and at least d from its steel for a nut and a washer,
    /// and at least 2⅔d apart (AISC 360-22 J3.3). null when they are.
    /// </summary>
    private static string RodGeometry(BasePlate p, ShapeData s)
    {
        // RodLayout is called here only to get its problem text. The node list is rebuilt by
        // RodPositions on the next lines. Checks stop at the first failure, so only one message is
        // returned.
        var rows = RodLayout(p, out string problem);
        if (problem != null) return problem;
        double d = p.RodDiameter;
        List<double[]> nodes = RodPositions(p);
        foreach (var o in nodes)
        {
            // A rod's whole diameter must stay on the plate, so its centre offset plus d/2 may not
            // pass the half width. The 1e-6 tolerance lets a rod that just touches the edge pass.
            if (Math.Abs(o[1]) + d / 2 > p.B / 2 + 1e-6)
                return $"A rod at z = {DesignFormat.Num(o[1], 4)} mm is off the plate (B/2 = {DesignFormat.Num(p.B / 2, 4)} mm): a smaller pitch or fewer rods.";
            if (Math.Abs(o[0]) + d / 2 > p.N / 2 + 1e-6)
                return $"A rod at x = {DesignFormat.Num(o[0], 4)} mm is off the plate (N/2 = {DesignFormat.Num(p.N / 2, 4)} mm): smaller row spacings or fewer rows.";
            double to = SteelDistance(s, o[0], o[1], out bool inside);
            if (inside)
                return $"A rod at ({DesignFormat.Num(o[0], 4)}, {DesignFormat.Num(o[1], 4)}) mm is inside the column: change the rows or the pitch.";
            // A rod must be at least one diameter clear of the column's steel.
            if (to < d - 1e-6)
                return $"A rod at ({DesignFormat.Num(o[0], 4)}, {DesignFormat.Num(o[1], 4)}) mm is {DesignFormat.Mm(to)} from the column; it needs d = {DesignFormat.Mm(d)} for its nut and washer: change the rows, the spacing or the pitch.";
        }
        // Example: d = 24 gives least = 64. Every pair of rods is compared, so the cost grows with
        // the square of the number of rods.
        double least = 8.0 / 3.0 * d;
        for (int i = 0; i < nodes.Count; i++) for (int j = i + 1; j < nodes.Count; j++)
        {
            double dist = Math.Sqrt(Math.Pow(nodes[i][0] - nodes[j][0], 2) + Math.Pow(nodes[i][1] - nodes[j][1], 2));
            if (dist < least - 1e-6)
                return $"The rods at ({DesignFormat.Num(nodes[i][0], 4)}, {DesignFormat.Num(nodes[i][1], 4)}) and ({DesignFormat.Num(nodes[j][0], 4)}, {DesignFormat.Num(nodes[j][1], 4)}) mm are {DesignFormat.Mm(dist)} apart; the least is 2⅔d = {DesignFormat.Mm(least)} (AISC 360-22 §J3.3, used for all codes).";
        }
        return null;
    }

    /// <summary>The distance between a rod and one of the stiffeners' centre lines.</summary>
    private static double SegmentDistance(double[] q, double[] r)
    {
        // q is a segment [x0, z0, x1, z1] and r is a point [x, z]. The point is projected onto the
        // segment's line, and the projection is clamped to the ends.
        double dx = q[2] - q[0], dy = q[3] - q[1];
        // A zero-length segment takes t = 0, so the distance is measured to its start point.
        double t = dx * dx + dy * dy > 0 ? Math.Clamp(((r[0] - q[0]) * dx + (r[1] - q[1]) * dy) / (dx * dx + dy * dy), 0, 1) : 0;
        double ax = q[0] + t * dx - r[0], ay = q[1] + t * dy - r[1];
        return Math.Sqrt(ax * ax + ay * ay);
    }

    /// <summary>
    /// Whether the stiffeners are given sanely: sized, not negative, not closer
    /// than their thickness allows, on the column, with room on the plate beyond
    /// it, and clear of the rods' nuts and washers. null when they are (or when
    /// there are none).
    /// </summary>
    private static string StiffenerGeometry(BasePlate p, ShapeData s)
    {
        // With no stiffeners there is nothing to check.
        if (!p.HasStiffeners) return null;
        if (p.StiffenerHeight <= 0 || p.StiffenerThickness <= 0 || p.StiffenerWeld <= 0)
            return "Give the rib height, thickness and weld.";
        if (p.FlangeStiffeners < 0 || p.WebStiffenerCount < 0 || p.FlangePitch < 0 || p.WebPitch < 0)
            return "The numbers and pitches of the stiffeners cannot be negative.";

        Faces(s, out double dN, out double dB);
        double th = p.StiffenerThickness;
        // A zero pitch means the auto pitch is used, so only an explicit pitch is held to the
        // minimum of ts + 10 mm.
        if (p.FlangeStiffeners > 1 && p.FlangePitch > 0 && p.FlangePitch < th + 10)
            return "The flange stiffeners are closer than their thickness allows (pitch ≥ ts + 10 mm).";
        if (p.WebStiffenerCount > 1 && p.WebPitch > 0 && p.WebPitch < th + 10)
            return "The web stiffeners are closer than their thickness allows (pitch ≥ ts + 10 mm).";
        // The computed rib positions must lie within the column's half width along B, using D/2
        // for a tube even though Faces uses 0.8·D.
        double half = s.Shape == SectionShape.HollowCircle ? s.D / 2 : dB / 2;
        foreach (double v in FlangeStiffenerZ(p, s)) if (Math.Abs(v) > half + 1e-6)
            return $"A flange stiffener at {DesignFormat.Num(Math.Abs(v), 4)} mm from the middle is off the {(IsI(s) ? "flange" : "column")} ({DesignFormat.Num(half, 4)} mm): fewer, or a smaller pitch.";
        double halfN = s.Shape == SectionShape.HollowCircle ? s.D / 2 : s.H / 2;
        foreach (double v in WebStiffenerX(p, s)) if (Math.Abs(v) > halfN + 1e-6)
            return $"A web stiffener at {DesignFormat.Num(Math.Abs(v), 4)} mm from the middle is off the column ({DesignFormat.Num(halfN, 4)} mm): fewer, or a smaller pitch.";

        // The plate must reach beyond the column for the stiffeners to stand on it.
        if (p.FlangeStiffeners > 0 && p.N / 2 <= halfN) return "The plate does not reach beyond the column along N: there is no room for flange stiffeners.";
        // For web stiffeners, B/2 must pass the rib start: D/2 for a tube, Tw/2 for a W and B/2
        // for a box.
        if (p.WebStiffenerCount > 0 && p.B / 2 <= (s.Shape == SectionShape.HollowCircle ? s.D / 2 : (IsI(s) ? s.Tw / 2 : s.B / 2)) + 1e-6)
            return "The plate does not reach beyond the column along B: there is no room for web stiffeners.";

        // Each rod's nut and washer must fit between a rib and its neighbours.
        double gap = th / 2 + p.RodDiameter;
        // Every rod is tested against both mirrored segments of every rib from StiffenerLines.
        foreach (double[] node in RodPositions(p))
            foreach (double[] line in StiffenerLines(p, s))
                if (SegmentDistance(line, node) < gap - 1e-6)
                    return $"A rod at ({DesignFormat.Num(node[0], 4)}, {DesignFormat.Num(node[1], 4)}) mm is {DesignFormat.Mm(SegmentDistance(line, node))} from a rib's centre line; it needs ts/2 + d = {DesignFormat.Mm(gap)} for its nut and washer: change the edge distances, the rods per row or the stiffeners.";
        return null;
    }

    /// <summary>
    /// A plate panel of the given spans and edge conditions, shared through a pool
    /// keyed by its rounded size; the pool is emptied when it grows past 400.
    /// </summary>
    private static PlatePanel Plate(double lx, double lz, bool c1, bool c2, bool c3, bool c4)
    {
        // Spans are rounded to 0.1 in the key, so panels whose spans differ by less than that
        // share one PlatePanel.
        string key = $"{System.Math.Round(lx, 1)}|{System.Math.Round(lz, 1)}|{c1}{c2}{c3}{c4}";
        // All reads and writes of the pool happen inside this lock.
        lock (PanelPool)
        {
            if (PanelPool.TryGetValue(key, out PlatePanel p)) return p;
            // The size is checked before adding, so the pool can hold 401 entries. The next new
            // key then empties it completely.
            if (PanelPool.Count > 400) PanelPool.Clear();
            p = new PlatePanel(lx, lz, c1, c2, c3, c4);
            PanelPool[key] = p;
            return p;
        }
    }

    /// <summary>
    /// The length of the line x = X, between z0 and z1, that is supported by the
    /// column's steel (its face, a W's flange, a box's wall) or by a web stiffener.
    /// </summary>
    private static double SupportOnX(Ctx c, double X, double z0, double z1)
    {
        ShapeData s = c.S;
        BasePlate p = c.P;
        Faces(s, out double dN, out double dB);
        double len = 0;
        // seg gives the overlap of [a, b] with the query range [z0, z1], or 0 if they do not
        // overlap.
        Func<double, double, double> seg = (a, b) => Math.Max(0, Math.Min(z1, b) - Math.Max(z0, a));
        // For a tube, dN/2 is the side of its 0.8·D square.
        if (Near(X, dN / 2)) len += seg(0, dB / 2);
        if (IsI(s) && Near(X, s.H / 2 - s.Tf)) len += seg(0, s.B / 2);
        if (IsBox(s) && Near(X, s.H / 2 - s.T)) len += seg(0, s.B / 2 - s.T);
        foreach (double x in WebStiffenerX(p, s))
            if (x >= 0 && Near(X, x)) len += seg(WebRibStart(s, x), p.B / 2);
        // The supports found can overlap, so the total is capped at the length of the line.
        return Math.Min(len, z1 - z0);
    }

    /// <summary>The same along B: a W's web, a box's walls, the column's face.</summary>
    private static double SupportOnZ(Ctx c, double Z, double x0, double x1)
    {
        ShapeData s = c.S;
        BasePlate p = c.P;
        Faces(s, out double dN, out double dB);
        double len = 0;
        Func<double, double, double> seg = (a, b) => Math.Max(0, Math.Min(x1, b) - Math.Max(x0, a));
        // A W is supported along its web face up to the inside of the flanges. A box is supported
        // along its inner wall line.
        if (IsI(s) && Near(Z, s.Tw / 2)) len += seg(0, s.H / 2 - s.Tf);
        if (IsBox(s) && Near(Z, s.B / 2 - s.T)) len += seg(0, s.H / 2 - s.T);
        // This is the outer face for a box or a tube. A W is skipped because its web and flanges
        // are handled separately.
        if (!IsI(s) && Near(Z, dB / 2)) len += seg(0, dN / 2);
        foreach (double z in FlangeStiffenerZ(p, s))
            if (z >= 0 && Near(Z, z)) len += seg(FlangeRibStart(s, z), p.N / 2);
        return Math.Min(len, x1 - x0);
    }

    /// <summary>
    /// The 0.05 mm tolerance lets a computed line coordinate match a steel face or a rib even with
    /// rounding differences.
    /// </summary>
    private static bool Near(double a, double b) => Math.Abs(a - b) < 0.05;

    /// <summary>
    /// Tells whether the point (xc, zc) lies over the column's steel. The coordinates are compared
    /// as given, with no absolute value taken.
    /// </summary>
    private static bool UnderColumn(ShapeData s, double xc, double zc)
    {
        Faces(s, out double dN, out double dB);
        // For a W the point must be inside the outline and either within a flange's thickness or
        // within the half web.
        if (IsI(s)) return xc < s.H / 2 && zc < s.B / 2 && (xc > s.H / 2 - s.Tf || zc < s.Tw / 2);
        // For a box the point must be inside the outline and in the wall band along either axis.
        if (IsBox(s)) return xc < s.H / 2 && zc < s.B / 2 && (xc > s.H / 2 - s.T || zc > s.B / 2 - s.T);
        // A tube is treated as the full 0.8·D square, with no hollow.
        return xc < dN / 2 && zc < dB / 2;
    }
}
