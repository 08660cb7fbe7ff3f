/*
 * Works out the force each base-plate stiffener carries and its lever arm from the column face,
 * then turns the worst cases into design checks with report steps, and separately checks the
 * column-to-plate weld as a line. StiffenerCases walks the ribs from Ribs(c) and mirrors each one
 * to every side it appears on. It fills one StiffCase per copy with the weld tension along its
 * length and, when the elastic solution el is usable, the bearing over its share of the plate.
 * StiffenerChecks01 only reads those cases. Weld uses just the section shape and the base forces.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

public static partial class BasePlateDesigner
{
    /// <summary>The stiffeners: each is taken for both ways it is loaded — the bearing of the
    /// concrete on its share of the plate (the part nearer to it than to the column face) and the
    /// pull of its weld to the plate (the weld group stress).</summary>
    private static List<StiffCase> StiffenerCases(Ctx c, Elastic el, Func<double, double, double> fw, double ss)
    {
        BasePlate P = c.P;
        ShapeData S = c.S;
        var list = new List<StiffCase>();
        // Only switches the labels to name compression and tension sides; it is false when el is
        // null or el.Bx is zero.
        bool curved = Math.Abs(el?.Bx ?? 0) > 1e-12;
        foreach (Rib r in Ribs(c))
        {
            double at = double.NaN;
            // The stiffener line is the last listed position that falls inside the rib's span
            // across it, with a 1e-6 tolerance at both ends. A rib with no such position gets no
            // case at all.
            foreach (double v in r.AlongX ? FlangeStiffenerZ(P, S) : WebStiffenerX(P, S))
                if (v >= (r.AlongX ? r.Z0 : r.X0) - 1e-6 && v <= (r.AlongX ? r.Z1 : r.X1) + 1e-6) at = v;
            if (double.IsNaN(at)) continue;
            // the sides it is mirrored to.
            double[] hs = r.AlongX
                ? new[] { 1.0, -1.0 }
                : (Math.Abs(at) > 1e-6 ? new[] { 1.0, -1.0 } : new[] { 1.0 });
            // A stiffener lying on an axis (at ≈ 0) has no mirror image across it, so it gets a
            // single sign there. Flange stiffeners always appear at both flanges, and web
            // stiffeners always on both sides of the web.
            double[] osx = r.AlongX ? (Math.Abs(at) > 1e-6 ? new[] { 1.0, -1.0 } : new[] { 1.0 }) : new[] { 1.0, -1.0 };
            foreach (double sx in hs) foreach (double sz in osx)
            {
                // The rib geometry is held on the positive side; sx and sz flip each copy onto its
                // own quadrant in every stress lookup below.
                var sc = new StiffCase { Flange = r.AlongX, L = r.Lr, O = r.Face, Ax = r.AlongX ? "x" : "z" };
                sc.Label = r.AlongX
                    ? "Flange stiffener at the " + (curved ? (sx > 0 ? "compression-side flange" : "tension-side flange") : "flange x = " + DesignFormat.Num(sx * S.H / 2, 4)) + (Math.Abs(at) > 1e-6 ? ", z = " + DesignFormat.Num(sz * at, 4) : "")
                    : $"Web stiffener at x = {DesignFormat.Num(sx * at, 4)}, {(sz > 0 ? "z > 0" : "z < 0")} side of the web" + (curved && Math.Abs(at) > 1e-6 ? (sx * at > 0 ? " (compression side)" : " (tension side)") : "");
                // Gives the weld stress at distance t from the column face along this copy, with
                // positive meaning tension. F1 is the value at the face and F2 the value at the
                // tip.
                Func<double, double> Fe = t => r.AlongX ? fw(sx * (r.Face + t), sz * at) : fw(sx * at, sz * (r.Face + t));
                sc.F1 = Fe(0); sc.F2 = Fe(r.Lr);
                double span = r.Lr;
                // Only the tension part of the stress diagram loads the weld, on two weld lines of
                // size ss. A trapezoid has its centroid at L(f₁+2f₂)/[3(f₁+f₂)]; for f₁ = 0, f₂ =
                // 10 and L = 100 that gives e = 66.7. If the sign changes, the tension length
                // comes from linear interpolation and e is the triangle centroid measured from the
                // face. If neither end is in tension, Lt, Ft and Et are left untouched.
                if (sc.F1 >= 0 && sc.F2 >= 0) { sc.Lt = span; sc.Ft = (sc.F1 + sc.F2) / 2 * 2 * ss * span; sc.Et = sc.Ft > 0 ? span * (sc.F1 + 2 * sc.F2) / (3 * (sc.F1 + sc.F2)) : 0; }
                else if (sc.F2 > 0) { sc.Lt = span * sc.F2 / (sc.F2 - sc.F1); sc.Ft = sc.F2 / 2 * 2 * ss * sc.Lt; sc.Et = span - sc.Lt / 3; }
                else if (sc.F1 > 0) { sc.Lt = span * sc.F1 / (sc.F1 - sc.F2); sc.Ft = sc.F1 / 2 * 2 * ss * sc.Lt; sc.Et = sc.Lt / 3; }
                sc.Tx = r.X1 - r.X0; sc.Tz = r.Z1 - r.Z0;
                if (el != null && el.Ok)
                {
                    // Midpoint rule on an 80 × 80 grid over the rib's rectangle, so each cell is
                    // Tx·Tz/6400.
                    double cell = sc.Tx * sc.Tz / 6400.0;
                    double Fb = 0, Mb = 0;     // resultant of the bearing stress and its moment about the column face
                    for (int i = 0; i < 80; i++) for (int k = 0; k < 80; k++)
                        {
                            double xw = r.X0 + (i + 0.5) / 80 * sc.Tx, zw = r.Z0 + (k + 0.5) / 80 * sc.Tz;
                            double dAt = r.AlongX ? Math.Abs(zw - at) : Math.Abs(xw - at);
                            double m = (r.AlongX ? xw : zw) - r.Face;      // the distance it reaches from the column face, on this side
                            // A cell belongs to this stiffener when it lies beyond the face and no
                            // farther from the stiffener line than from the face, which is the 45°
                            // fan. Ab counts that area even where there is no bearing.
                            if (m < 0 || dAt > m) continue;
                            sc.Ab += cell;
                            double p = el.Sigma(sx * xw, sz * zw);
                            // Only compressive bearing (p > 0) adds to the force; uplift cells are
                            // skipped.
                            if (p <= 0) continue;
                            Fb += p * cell; Mb += p * cell * m;
                        }
                    sc.Fb = Fb;
                    // Eb is the lever arm of the bearing resultant, ∫σ·m dA / ∫σ dA, and stays 0
                    // when nothing bears.
                    sc.Eb = Fb > 0 ? Mb / Fb : 0;
                }
                list.Add(sc);
            }
        }
        return list;
    }

    /// <summary>§2.6.5 for the bending and shear of the worst stiffener of each kind, the limit of a
    /// welded outstand's width-to-thickness (Table 2.1), and the weld of the stiffener (§5.6.3.2).</summary>
    private static List<DesignCheck> StiffenerChecks01(Ctx c, List<StiffCase> cases, double A, double Iz, double Iy, bool hasMy, double ss, double fw, double fwc, double inc)
    {
        BasePlate P = c.P;
        double h = P.StiffenerHeight, tw = P.StiffenerThickness, Fy = c.Fy;
        // inc scales both allowances; any value above 1 also adds "× 1.2" to the report lines.
        double Fb = 0.58 * Fy * inc, Fv = 0.35 * Fy * inc;
        // Rectangular stiffener section: h = 200 and ts = 10 give S = 66 667 mm³ and A = 2000 mm².
        double S = tw * h * h / 6.0, Av = h * tw;
        double Aw = 2 * ss * h;            // the two welds along the stiffener's height
        double Sw = 2 * ss * h * h / 6.0;
        string scaled = inc > 1 ? " × 1.2" : "";
        // Strength ratio of a case: the larger of bending M/S over Fb and shear F/A over Fv. It
        // ranks the cases and fills the summary table.
        Func<StiffCase, double> geo = x => Math.Max(x.M / S / Fb, x.F / Av / Fv);
        // the weld of the stiffener: its combined stress against its own allowance (§5.6.3.2).
        Func<StiffCase, double> wl = x => Math.Sqrt(Math.Pow(x.M / Sw, 2) + Math.Pow(x.F / Aw, 2)) / fwc;
        string pick = $"All {cases.Count} stiffeners are checked, each for both ways it is loaded: the bearing of the concrete on its share of the plate (the part nearer to it than to the column face, 45° lines; "
            + "the cracked-section stress) and the pull of its weld to the plate (the weld group stress, see Plate Weld). The larger moment M = F·e at the column face is used. The stiffener with the highest ratio of each kind is worked out below.";
        // Builds the table of every case for a given ratio function, so the strength and weld
        // reports share one layout.
        Func<Func<StiffCase, double>, List<string>> Am = rf =>
        {
            var v = new List<string> { "| Stiffener | Side used | F (" + c.F.ForceName + ") | e (mm) | Ratio |" };
            foreach (StiffCase x in cases) v.Add($"| {x.Label} | {(x.F <= 0 ? "none" : (x.UseT ? "tension" : "bearing"))} | {DesignFormat.Num(c.F.ForceValue(x.F), 4)} | {DesignFormat.Num(x.E, 4)} | {DesignFormat.Num(rf(x), 3)} |");
            return v;
        };
        // Writes the force derivation for one case, covering both the weld-tension side and the
        // bearing side, then the side actually used.
        Action<List<string>, StiffCase> fact = (v, x) =>
        {
            v.Add($"  Tension side (pull of its weld to the plate): f₁ = {DesignFormat.Num(x.F1, 4)} MPa at the column face, f₂ = {DesignFormat.Num(x.F2, 4)} MPa at the tip (f = −P/A + Mz·x/Iz{(hasMy ? " + My·z/Iy" : "")}, A = {DesignFormat.Mm2(A)}, Iz = {DesignFormat.Num(Iz, 4)} mm⁴)");
            if (x.Ft > 0)
                v.Add(x.F1 >= 0 && x.F2 >= 0
                    ? $"    Ap = 2·s·L = {DesignFormat.Mm2(2 * ss * x.L)}; F = (f₁ + f₂)/2 · Ap = {c.F.Force(x.Ft)}; e = L·(f₁ + 2f₂) / [3(f₁ + f₂)] = {DesignFormat.Mm(x.Et)}"
                    : $"    only {DesignFormat.Mm(x.Lt)} of the weld in tension: Ap = 2·s·L' = {DesignFormat.Mm2(2 * ss * x.Lt)}; F = f/2 · Ap = {c.F.Force(x.Ft)}; e = {DesignFormat.Mm(x.Et)} (centroid of the triangle)");
            else v.Add("    no tension on its weld to the plate");
            v.Add(x.Fb > 0
                ? $"  Bearing side: σ over its share of the plate ({DesignFormat.Mm2(x.Ab)} of {DesignFormat.Num(x.Tx, 4)} × {DesignFormat.Num(x.Tz, 4)} mm): F = ∫σ dA = {c.F.Force(x.Fb)}, e = {DesignFormat.Mm(x.Eb)} from the column face"
                : "  Bearing side: no bearing on its share of the plate");
            v.Add($"  Used: the {(x.UseT ? "tension" : "bearing")} side, F = {c.F.Force(x.F)}, M = F·e = {c.F.Moment(x.M)}");
        };
        var steps = new List<string> { pick };
        steps.AddRange(Am(geo));
        var worst = new List<DesignCheck>();
        double gr = 0, gm = 0;
        foreach (bool flange in new[] { true, false })
        {
            StiffCase val = null;
            // Per kind, only cases with F > 0 compete, and the highest ratio wins. A kind with no
            // loaded case is skipped, so its section is left out of the report.
            foreach (StiffCase s in cases) if (s.Flange == flange && s.F > 0 && (val == null || geo(s) > geo(val))) val = s;
            if (val == null) continue;
            steps.Add($"# {val.Label} (length {DesignFormat.Mm(val.L)})");
            steps.Add("# 1. Force on the stiffener");
            fact(steps, val);
            steps.Add($"# 2. Section properties (h × ts = {DesignFormat.Num(h, 4)} × {DesignFormat.Num(tw, 4)} mm)");
            steps.Add("  A = h·ts = " + DesignFormat.Mm2(Av));
            steps.Add("  S = ts·h²/6 = " + DesignFormat.Num(S, 4) + " mm³");
            double fbs = val.M / S, fqs = val.F / Av;
            double ratio = fbs / Fb, rat = fqs / Fv;
            double gi = Math.Max(ratio, rat);
            steps.Add("# 3. Stresses in the stiffener");
            steps.Add("  Bending: fb = M/S = " + DesignFormat.Num(fbs, 4) + " MPa");
            steps.Add("  Shear: q = F/A = " + DesignFormat.Num(fqs, 4) + " MPa");
            steps.Add("# 4. Allowable");
            steps.Add($"  Fb = 0.58·Fy{scaled} = {DesignFormat.Num(Fb, 4)} MPa (Eq. 2.22)");
            steps.Add($"  qall = 0.35·Fy{scaled} = {DesignFormat.Num(Fv, 4)} MPa (Eq. 2.2)");
            steps.Add($"# Ratio = max(fb/Fb, q/qall) = max({DesignFormat.Num(ratio, 3)}, {DesignFormat.Num(rat, 3)}) = {DesignFormat.Num(gi, 3)} → {(gi <= 1 ? "OK" : "not OK")}");
            // gr and gm keep the worst ratio over both kinds and its bending stress. If no case
            // has F > 0, the check reports a ratio of 0.
            if (gi > gr) { gr = gi; gm = fbs; }
        }
        worst.Add(new DesignCheck { Name = "Stiffener Strength", Clause = "§2.6.5, §2.6.3 (cantilever from the column face)", Demand = "fb = " + DesignFormat.Num(gm, 4) + " MPa", Capacity = "Fb = " + DesignFormat.Num(Fb, 4) + " MPa", Ratio = gr, Steps = steps });
        // Table 2.1: a welded outstand flange.
        double flim = 21 / Math.Sqrt(Fy / 100);
        // Fy / 100 is the value the report labels t/cm². For Fy = 240 the limit is 21/√2.4 =
        // 13.56, so h/ts = 20 gives a ratio of 1.47. One check covers all stiffeners because they
        // share h and ts.
        worst.Add(new DesignCheck { Name = "Slenderness", Clause = "Table 2.1 (welded outstand, 21/√Fy)", Demand = "h/ts = " + DesignFormat.Num(h / tw, 4), Capacity = DesignFormat.Num(flim, 4), Ratio = h / tw / flim,
            Steps = new List<string> { $"# Stiffener h × ts = {DesignFormat.Num(h, 4)} × {DesignFormat.Num(tw, 4)} mm (all {cases.Count} stiffeners)", "  h/ts = " + DesignFormat.Num(h / tw, 4), "  Limit (welded outstand): 21/√Fy = " + DesignFormat.Num(flim, 4) + " (Fy in t/cm²)", $"# Ratio = (h/ts) / limit = {DesignFormat.Num(h / tw, 4)} / {DesignFormat.Num(flim, 4)} = {DesignFormat.Num(h / tw / flim, 3)} → {(h / tw <= flim ? "OK" : "not OK")}" } });

        var welds = new List<string> { pick };
        welds.AddRange(Am(wl));
        double gw = 0, gFeq = 0;
        foreach (bool flange in new[] { true, false })
        {
            StiffCase val = null;
            // Same selection as for strength, but ranked by the weld ratio, so the worst weld case
            // can differ from the worst strength case.
            foreach (StiffCase s in cases) if (s.Flange == flange && s.F > 0 && (val == null || wl(s) > wl(val))) val = s;
            if (val == null) continue;
            welds.Add($"# {val.Label} (length {DesignFormat.Mm(val.L)})");
            welds.Add("# 1. Force the stiffener collects from the plate");
            fact(welds, val);
            welds.Add($"# 2. Vertical weld properties (2 welds, h = {DesignFormat.Mm(h)}, s = {DesignFormat.Mm(ss)})");
            welds.Add("  Aw = 2·s·h = " + DesignFormat.Mm2(Aw));
            welds.Add("  Sw = 2·s·h²/6 = " + DesignFormat.Num(Sw, 4) + " mm³");
            double q = val.F / Aw, fns = val.M / Sw;
            double feq = Math.Sqrt(fns * fns + q * q), ratio = feq / fwc;
            welds.Add("# 3. Stresses in the vertical weld");
            welds.Add("  Shear along the weld: q = F/Aw = " + DesignFormat.Num(q, 4) + " MPa");
            welds.Add("  Normal stress from M: fn = M/Sw = " + DesignFormat.Num(fns, 4) + " MPa");
            welds.Add("  Combined: feq = √(fn² + q²) = " + DesignFormat.Num(feq, 4) + " MPa");
            welds.Add("# 4. Allowable");
            welds.Add($"  Fw = 0.2·Fu{scaled} = {DesignFormat.Num(fw, 4)} MPa{(inc > 1 ? " (Case II)" : "")}");
            welds.Add("  Combined: 1.1·Fw = " + DesignFormat.Num(fwc, 4) + " MPa (§5.6.3.2)");
            welds.Add($"# Ratio = feq / (1.1·Fw) = {DesignFormat.Num(feq, 4)} / {DesignFormat.Num(fwc, 4)} = {DesignFormat.Num(ratio, 3)} → {(ratio <= 1 ? "OK" : "not OK")}");
            if (ratio > 1)
            {
                // Both weld stresses scale with 1/s, so the weld size needed is simply s × ratio.
                double cx = ss * ratio, pr = h, cr = h;
                double MM2 = val.M, FF2 = val.F;
                Func<double, double> eq2 = hh => Math.Sqrt(Math.Pow(MM2 / (2 * ss * hh * hh / 6), 2) + Math.Pow(FF2 / (2 * ss * hh), 2));
                while (eq2(cr) > fwc && cr < 100 * h) cr *= 1.5;
                // Sixty halvings of the bracket leave cr just at the smallest passing height.
                for (int i = 0; i < 60; i++) { double m = (pr + cr) / 2; if (eq2(m) > fwc) pr = m; else cr = m; }
                // Rounded up to whole millimetres; the 1e-9 keeps an exact integer from being
                // pushed up by one.
                welds.Add($"  Required weld size: s ≥ {DesignFormat.Num(ss, 4)} × {DesignFormat.Num(ratio, 3)} = {DesignFormat.Mm(cx)} → use {DesignFormat.Num(Math.Ceiling(cx - 1e-9), 4)} mm");
                welds.Add("  Or required stiffener height: h ≥ " + DesignFormat.Num(Math.Ceiling(cr - 1e-9), 4) + " mm");
            }
            // gw and gFeq keep the worst weld ratio over both kinds and its combined stress for
            // the summary.
            if (ratio > gw) { gw = ratio; gFeq = feq; }
        }
        worst.Add(new DesignCheck { Name = "Stiffener Weld", Clause = "§5.6.3.2", Demand = "feq = " + DesignFormat.Num(gFeq, 4) + " MPa", Capacity = "1.1·Fw = " + DesignFormat.Num(fwc, 4) + " MPa", Ratio = gw, Steps = welds });
        return worst;
    }

    /// <summary>The weld of the column to the plate, all the way round the section, taken as a line.
    /// Only tension counts as normal stress: the column end bears on the plate in compression. The
    /// normal stress from the axial load and the moments and the shear from Vy and Vz are combined
    /// in quadrature.</summary>
    private static DesignCheck Weld(Ctx c, BaseForces f)
    {
        ShapeData S = c.S;
        double A, Sx, Sy, H, V;
        string dims;
        switch (S.Shape)
        {
            case SectionShape.WideFlange:
            {
                double d = S.H, bf = S.B, tf = S.Tf, tw = S.Tw;
                double hi = d - 2 * tf;                    // inner flange face to face
                // Each flange has an outer line bf and an inner line bf − tw, giving 2bf − tw per
                // flange.
                double Lv = 2 * (2 * bf - tw);             // the two flanges
                double Lh = 2 * hi;                        // the two web sides
                A = Lv + Lh;
                // Line moment of inertia: the outer flange lines at d/2, the inner ones at d/2 −
                // tf, and the two web lines as hi³/12 each. Dividing by d/2 below turns it into
                // the modulus at the extreme line.
                Sx = 2 * bf * Math.Pow(d / 2, 2) + 2 * (bf - tw) * Math.Pow(d / 2 - tf, 2) + 2 * hi * hi * hi / 12.0;
                // Counts four flange lines of length bf about the web axis, plus the two web lines
                // at tw/2. The result is divided by bf/2 below.
                Sy = 4 * bf * bf * bf / 12.0 + 2 * hi * Math.Pow(tw / 2, 2);
                Sx /= d / 2;
                Sy /= bf / 2;
                // The web lines take Vy and the flange lines take Vz.
                H = Lh;
                V = Lv;
                dims = $"I column: flanges 2 × (2bf − tw) = {DesignFormat.Mm(Lv)}, web 2 × (d − 2tf) = {DesignFormat.Mm(Lh)} → Lw = {DesignFormat.Mm(A)}; Sx = {DesignFormat.Num(Sx, 4)} mm², Sy = {DesignFormat.Num(Sy, 4)} mm² (line properties)";
                break;
            }
            case SectionShape.HollowRect:
            {
                double H1 = S.H, b = S.B;
                A = 2 * (H1 + b);
                // Works out to bh + h²/3. For h = 200 and b = 100 that is Sx = 33 333 mm² with Lw
                // = 600 mm.
                Sx = (2 * b * Math.Pow(H1 / 2, 2) + 2 * H1 * H1 * H1 / 12.0) / (H1 / 2);
                Sy = (2 * H1 * Math.Pow(b / 2, 2) + 2 * b * b * b / 12.0) / (b / 2);
                H = 2 * H1;
                V = 2 * b;
                dims = $"Box column: Lw = 2(h + b) = {DesignFormat.Mm(A)}; Sx = bh + h²/3 = {DesignFormat.Num(Sx, 4)} mm², Sy = {DesignFormat.Num(Sy, 4)} mm²";
                break;
            }
            default:
            {
                double D = S.D;
                A = Math.PI * D;
                // A ring line has I = πD³/8; dividing by D/2 gives πD²/4, the same about both
                // axes.
                Sx = Sy = Math.PI * D * D / 4;
                // Each shear is spread over half the perimeter.
                H = V = A / 2;
                dims = $"Round column: Lw = π·D = {DesignFormat.Mm(A)}, S = π·D²/4 = {DesignFormat.Num(Sx, 4)} mm²";
                break;
            }
        }
        // Per unit length of weld. The axial term enters as −P/Lw and both moments add at full
        // value on the worst corner. The clip at 0 drops net compression.
        double fa = Math.Max(0, -f.P / A + Math.Abs(f.Mz) / Sx + Math.Abs(f.My) / Sy);
        double fh = Math.Abs(f.Vy) / H, fv = Math.Abs(f.Vz) / V;
        double fbm = Math.Sqrt(fh * fh + fv * fv);
        double demand = Math.Sqrt(fa * fa + fbm * fbm);
        // True only when the weld sees both normal and shear stress; it is passed to WeldStrength
        // for the allowance.
        bool rigid = fa > 0 && fbm > 0;        // both a normal and a shear stress on the weld
        // Capacity per unit length comes from WeldStrength, which also supplies the report line
        // weldHow. The ratio below divides the combined line force by it.
        double fa2 = WeldStrength(c, rigid, out string weldHow, 0);
        return new DesignCheck
        {
            Name = "Weld, column to plate",
            Clause = c.Cl("§J2.4, Table J2.5", "§10.3.2.5", "§9.6.4.2", "§5.6.3.2"),
            Demand = "f = " + DesignFormat.Num(demand, 4) + " N/mm",
            Capacity = DesignFormat.Num(fa2, 4) + " N/mm",
            Ratio = demand / fa2,
            Steps = new List<string>
            {
                dims,
                "fn = −P/Lw + |Mz|/Sx + |My|/Sy = " + DesignFormat.Num(fa, 4) + " N/mm (tension only: the column end bears on the plate in compression)",
                "fv = √[(Vy/Lv)² + (Vz/Lh)²] = " + DesignFormat.Num(fbm, 4) + " N/mm (Vy on the " + (S.Shape == SectionShape.WideFlange ? "web" : "side") + " lines " + DesignFormat.Mm(H) + ", Vz on the " + (S.Shape == SectionShape.WideFlange ? "flange" : "other") + " lines " + DesignFormat.Mm(V) + ")",
                "f = √(fn² + fv²) = " + DesignFormat.Num(demand, 4) + " N/mm; s = " + DesignFormat.Mm(c.P.Weld),
                weldHow
            }
        };
    }
}
