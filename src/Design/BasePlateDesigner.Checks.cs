/*
 * Builds the list of design checks for one base-plate force set, working through concrete bearing,
 * plate bending on the bearing and tension sides, rod tension, shear and their interaction, then
 * the welds. A pinned base first drops both moments. Every check then shares the allowable bearing
 * stress `fpMax`, the plate moment capacity `m0` and one solution per axis. Each axis solution
 * takes the full axial force with only its own moment. For ECP 01 a single cracked elastic
 * solution `el` replaces the per-axis bearing, bending and rod forces. The order matters: the peak
 * rod tension `t1` and the per-rod shear `vRodShear` are set before the combined check that uses
 * them, and the weld step may remove stiffener checks added earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>Base plate and anchor design: bearing, plate bending, anchor tension/shear and
/// the welds to the column.</summary>
public static partial class BasePlateDesigner
{
    /// <summary>List of code checks</summary>
    static List<DesignCheck> Check(Ctx c, BaseForces f)
    {
        var res = new List<DesignCheck>();
        var p = c.P;
        var ss = c.S;
        // With a pinned base both moments are zeroed before any solve, so every later step sees
        // only axial force and shear. A new `BaseForces` is built with the same `P`, shears and
        // `Combination`.
        if (p.Fixity == BaseFixity.Pinned && (f.Mz != 0 || f.My != 0))
            f = new BaseForces { P = f.P, Vy = f.Vy, Vz = f.Vz, Mz = 0, My = 0, Combination = f.Combination };

        // 1) Concrete bearing
        string bearWhy;
        // Every bearing ratio below divides by `fpMax`. Its derivation text, `bearWhy`, is
        // repeated in the steps.
        double fpMax = Bearing(c, out bearWhy);
        string bending;
        // `m0` is the plate's available moment per unit width. Every plate bending ratio is Mpl /
        // `m0`, and `bending` is its derivation text.
        double m0 = PlateMoment(c, out bending);
        var major = Major(c);
        var minor = Minor(c);
        // Each axis is solved on its own with the full `P`: `along` with `Mz` on the major axis,
        // `across` with `My` on the minor axis.
        var along = Solve(c, major, f.P, f.Mz, fpMax);
        var across = Solve(c, minor, f.P, f.My, fpMax);

        // ECP 01: the plate and its anchor rods are resolved together as a cracked elastic section.
        var el = c.Code == Code.Ecp01 ? SolveElastic(c, f) : null;
        if (el != null)
        {
            // The bearing check is reported only when `el.C` exceeds 1e-9 or the elastic solve
            // found no equilibrium.
            if (el.C > 1e-9 || !el.Ok)
            {
                List<string> st;
                double el_ratio;
                if (el.Ok)
                {
                    st = ElasticSteps(c, f, el, fpMax, out el_ratio);
                }
                else
                {
                    st = [
                        AppliedForces(c, f),
                        $"Allowable bearing stress: {bearWhy}"];
                    // With no equilibrium the ratio is infinite, so the check fails whatever the
                    // capacity.
                    el_ratio = double.PositiveInfinity;
                    st.Add("No equilibrium: the plate and its rods cannot carry these forces (the resultant falls outside the plate with no rods to hold it)");
                }
                res.Add(new DesignCheck
                {
                    Name = "Concrete Bearing",
                    Clause = "(ECP 205-2026 §10.11), cracked elastic section",
                    Demand = el.Ok ? $"fc = {DesignFormat.Num(el.FcMax, 4)} MPa" : "no equilibrium",
                    Capacity = $"fp = {DesignFormat.Num(fpMax, 4)} MPa"
                    ,
                    Ratio = el_ratio,
                    Steps = st
                });
            }
        }
        else
        {
            // Only a note flag: it is true when both moments are non-zero and `My` is above 1e-6
            // of max(1, |Mz|).
            bool bending2 = Math.Abs(f.My) > 1e-6 * Math.Max(1, Math.Abs(f.Mz)) && Math.Abs(f.Mz) > 1e-9;
            // One axis at a time, each with the full axial force.
            foreach (var b in new[] { along, across })
            {
                var axis = ReferenceEquals(b, along) ? major : minor;
                // With `My` essentially zero, the minor-axis solution adds no moment case, so its
                // bearing check is skipped.
                if (ReferenceEquals(b, across) && Math.Abs(f.My) < 1e-9)
                    continue;
                // In uplift no part of the plate bears, so there is no bearing check for that
                // axis.
                if (b.Uplift)     // no contact at all: the plate is held up by its rods
                    continue;
                // In the large-eccentricity case the ratio is `b.Need` when `NoSolution` is set
                // and NaN otherwise; for example fp = 6 and fp,max = 12 MPa gives 0.5.
                double ratio = b.Large
                    ? (b.NoSolution ? b.Need : double.NaN)
                    : b.fp / fpMax;
                var st = new List<string>();
                st.Add($"A1 = B·N = {DesignFormat.Num(p.B, 4)} × {DesignFormat.Num(p.N, 4)} = {DesignFormat.Mm2(c.A1)}, A2 = {DesignFormat.Mm2(c.A2)}: √(A2/A1) = {DesignFormat.Num(c.Root, 3)} ≤ 2");
                st.Add(bearWhy);
                st.AddRange(b.Steps);
                if (!b.Large) st.Add($"fp = {DesignFormat.Num(b.fp, 4)} MPa ≤ fp,max = {DesignFormat.Num(fpMax, 4)} MPa");
                else if (!b.NoSolution)
                    st.Add($"fp = fp,max over Y (DG1 assumption): a solution exists, 2(M + P·f)/[qmax·(f + {(axis.Axis == "z" ? "N" : "B")}/2)²] = {DesignFormat.Num(b.Need, 3)} ≤ 1; the rods and the plate are checked for it");
                if (bending2)
                    st.Add("Biaxial bending: each axis is checked with the full axial force (the two are not combined).");
                res.Add(new DesignCheck
                {
                    Name = ReferenceEquals(b, along) ? "Concrete bearing (Mz)" : "Concrete bearing (My)",
                    Clause = c.Cl("§J8, DG1 §3.3–3.4", "§10.11, DG1", "§8.11", "(ECP 205-2026 §10.11), DG1"),
                    Demand = b.Large ? $"Y = {DesignFormat.Mm(b.Y)}, fp = fp,max" : $"fp = {DesignFormat.Num(b.fp, 4)} MPa",
                    Capacity = $"fp,max = {DesignFormat.Num(fpMax, 4)} MPa",
                    Ratio = ratio,
                    Steps = st
                });
            }
        }

        // 2) Plate bending on the bearing side
        if (el != null && el.Ok)
        {
            // The `is { } pl` pattern adds the check only when the helper returns one.
            if (ElasticPlateBending(c, el, m0, bending) is { } pl)
                res.Add(pl);
        }
        else if (c.Stiffened)
        {
            if (StiffenedBearing(c, along, across, fpMax, m0, bending, Math.Abs(f.My) > 1e-9) is { } pl)
                res.Add(pl);
        }
        else
        {
        // The unstiffened, non-elastic path keeps the largest bearing-side moment from either axis
        // or from a box interior, together with the text of whichever governs.
        var st2 = new List<string>();
        double mPl = 0;
        string howMax = "";
        foreach (var b in new[] { along, across })
        {
            var anv = ReferenceEquals(b, along) ? major : minor;
            // Axes in uplift or with no bearing pressure give no cantilever moment.
            if (b.Uplift || b.fp <= 0) continue;
            // When `NoSolution` is set the pressure is taken at `fpMax`.
            double fpEq = b.NoSolution ? fpMax : b.fp;
            double mb;
            // Concentric case: the cantilever l = max(m, n, λn'). The `continue` moves on to the
            // next axis, so `across` is still examined when `along` is concentric.
            if (b.Pure)
            {
                // AISC: λn' = (2√X/(1+√(1−X)))·√(d·bf)/4, l = max(m, n, λn')
                double mx = anv.m, xpr = 0, yp = 0;
                if (ss.Shape == SectionShape.WideFlange)
                {
                    // X = 4·d·bf/(d+bf)² · fp/fp,max. For example d = bf = 300 and fp/fp,max = 0.5
                    // give X = 0.5.
                    double X = 4 * ss.H * ss.B / Math.Pow(ss.H + ss.B, 2) * fpEq / fpMax;
                    // λ is capped at 1, and X is clamped so the root never sees a negative
                    // argument. X = 0.5 gives 2·0.707/(1+0.707) = 0.828.
                    xpr = Math.Min(1, 2 * Math.Sqrt(X) / (1 + Math.Sqrt(Math.Max(0, 1 - Math.Min(1, X)))));
                    yp = Math.Sqrt(ss.H * ss.B) / 4;   // √(d·bf)/4
                }
                // For shapes other than wide flange, `xpr` stays 0, so l = max(m, n).
                mx = Math.Max(anv.m, Math.Max(anv.n, xpr * yp));
                mb = fpEq * mx * mx / 2;
                var wpl = $"Concentric (DG1 §3.1): m = {DesignFormat.Mm(major.m)}, n = {DesignFormat.Mm(major.n)}{(ss.Shape == SectionShape.WideFlange ? ", λn' = " + DesignFormat.Num(xpr, 3) + " × √(d·bf)/4 = " + DesignFormat.Mm(xpr * yp) : "")} → l = {DesignFormat.Mm(mx)}; Mpl = fp·l²/2 = {DesignFormat.Num(fpEq, 4)} × {DesignFormat.Num(mx, 4)}² / 2 = {DesignFormat.Num(mb, 4)} N·mm/mm";
                if (mb > mPl) { mPl = mb; howMax = wpl; }
                continue;
            }
            double ac;
            // When the bearing length Y reaches m, the full cantilever carries fp·m²/2. Otherwise
            // the pressure acts over Y only, with a lever arm of m − Y/2. For example fp = 10, m =
            // 100 and Y = 60 give 10·60·70 = 42000 N·mm/mm, against 50000 for the full cantilever.
            if (b.Y >= anv.m) ac = fpEq * anv.m * anv.m / 2;
            else ac = fpEq * b.Y * (anv.m - b.Y / 2);
            // Across the axis the full cantilever n is taken.
            double an = fpEq * anv.n * anv.n / 2;
            string w = $"Bearing side, {anv.Name}: m = {DesignFormat.Mm(anv.m)}, Y = {DesignFormat.Mm(b.Y)}: Mpl = " + (b.Y >= anv.m ? "fp·m²/2 = " + DesignFormat.Num(ac, 4) : "fp·Y·(m − Y/2) = " + DesignFormat.Num(ac, 4)) + $" N·mm/mm; across: fp·n²/2 = {DesignFormat.Num(an, 4)} N·mm/mm (n = {DesignFormat.Mm(anv.n)})";
            // The larger of the two cantilevers governs this axis. `mPl` then keeps the largest
            // value over all axes.
            double mb2 = Math.Max(ac, an);
            if (mb2 > mPl) { mPl = mb2; howMax = w; }
        }
        // Inside a closed box the plate is held all around by the column's four walls
        // (thin-plate theory, edges simply supported) under the bearing where it acts.
        if (IsBox(ss) && ss.H - 2 * ss.T > 1 && ss.B - 2 * ss.T > 1)
        {
            // `a` and `b` are the half clear dimensions. Load patches are clipped to ±a and ±b,
            // then shifted by +a and +b so that the origin sits at the plate's corner.
            double a = ss.H / 2 - ss.T, b = ss.B / 2 - ss.T, mb = 0;
            var bx = Plate(2 * a, 2 * b, true, true, true, true);
            foreach (var ld in Loads(c, along, across, fpMax, Math.Abs(f.My) > 1e-9))
            {
                double x0 = Math.Max(-a, ld.X0), x1 = Math.Min(a, ld.X1),
                       z0 = Math.Max(-b, ld.Z0), z1 = Math.Min(b, ld.Z1);
                // A load patch that misses the interior after clipping adds nothing.
                if (x1 <= x0 || z1 <= z0) continue;
                // Each patch's pressure scales the plate's maximum moment for that patch, and the
                // largest result over all patches is kept.
                mb = Math.Max(mb, ld.Fp * bx.MaxMoment(x0 + a, x1 + a, z0 + b, z1 + b));
            }
            if (mb > 0)
            {
                string wbox = $"Inside the box, (d − 2t) × (b − 2t) = {DesignFormat.Num(2 * a, 4)} × {DesignFormat.Num(2 * b, 4)} mm, held by the 4 walls – thin-plate theory (edges simply supported) under the bearing where it acts: M = {DesignFormat.Num(mb, 4)} N·mm/mm";
                // When the box moment governs, the previous governing text is kept as an extra
                // step. Otherwise the box text is added as a step only.
                if (mb > mPl) { if (howMax.Length > 0) st2.Add(howMax); mPl = mb; howMax = wbox; }
                else st2.Add(wbox);
            }
        }
        // No bearing-side moment means no bending check is reported.
        if (mPl > 0)
        {
            st2.Add(howMax);
            st2.Add(bending);
            // Treats `m0` as proportional to tp², so tp,req = tp·√(Mpl/m0). For example a ratio of
            // 1.44 with tp = 25 gives 30 mm.
            double treq = Math.Sqrt(mPl / m0) * p.Tp;
            st2.Add($"Mpl / available = {DesignFormat.Num(mPl, 4)} / {DesignFormat.Num(m0, 4)} = {DesignFormat.Num(mPl / m0, 3)} → tp,req = {DesignFormat.Mm(treq)} (tp = {DesignFormat.Mm(p.Tp)})");
            res.Add(new DesignCheck
            {
                Name = "Plate bending (bearing side)",
                Clause = c.Cl("DG1 §3.1.2, §3.3–3.4, §F11", "DG1, §6", "DG1", "DG1, §2.6.5.2"),
                Demand = "Mpl = " + DesignFormat.Num(mPl, 4) + " N·mm/mm",
                Capacity = DesignFormat.Num(m0, 4) + " N·mm/mm",
                Ratio = mPl / m0,
                Steps = st2
            });
        }
        }

        // 3) Anchor rod tension: the rod pull of each axis, added per rod.
        double[] rodMy = new double[minor.Pos.Length], rodMz = new double[minor.Pos.Length];
        double tMz = 0;
        bool biaxial = Math.Abs(f.My) > 1e-9;
        bool minorNoLever = false;
        // `axisM`: the major axis has no rods with a lever arm, yet it needs tension without being
        // in uplift. That tension is then set to infinity below.
        bool axisM = along.NoRods && !along.Uplift && along.T > 0;
        if (biaxial && across.T > 0)
        {
            // The minor axis is re-solved under `P` alone. Subtracting these rod pulls leaves only
            // the `My` share, because the `P` share is already counted in the major-axis result.
            var pOnly = Solve(c, minor, f.P, 0, fpMax);
            rodMz = pOnly.RodT;
            if (across.NoRods && !across.Uplift)
            { tMz = Math.Max(0, across.T - Math.Max(0, pOnly.T)); minorNoLever = tMz > 0; }
            else
                for (int i = 0; i < rodMy.Length; i++)
                {
                    double v = Math.Max(0, across.RodT[i] - Math.Max(0, pOnly.RodT[i]));
                    rodMy[i] = v;
                    // `tMz` sums the `My` pull over the lines at positive positions, times
                    // `Cnt[i]` for each line.
                    tMz += minor.Cnt[i] * (minor.Pos[i] > 1e-6 ? v : 0);
                }
        }

        // Each row holds {x, z, T} for one rod.
        var rowsR = new List<double[]>();   // {x, z, T}
        double peakM = 0, peakMA = 0, peakMZ = 0;
        double carA = 0, carZ = 0;
        foreach (var pp in RodPositions(p))
        {
            // An index below zero means no solved line, and that axis then adds no tension.
            int ia = major.Line(pp[0]), iz = minor.Line(pp[1]);
            // An infinite tension makes every ratio built from it infinite.
            double tA = axisM ? double.PositiveInfinity : (ia >= 0 ? Math.Max(0, along.RodT[ia]) : 0);
            double tZ = minorNoLever ? double.PositiveInfinity : (iz >= 0 ? rodMy[iz] : 0);
            // Each rod's tension is the sum of both axes.
            rowsR.Add(new[] { pp[0], pp[1], tA + tZ });
            // The peak rod is tracked, and the first row is taken even at zero so that `carA` and
            // `carZ` always name a real rod.
            if (tA + tZ > peakM || (rowsR.Count == 1 && tA + tZ >= peakM)) { peakM = tA + tZ; peakMA = tA; peakMZ = tZ; carA = pp[0]; carZ = pp[1]; }
        }
        // Under ECP 01 the rows come instead from the cracked-section rods, with tension in
        // `r[3]`.
        if (el != null && el.Ok) { rowsR = []; foreach (var r in el.Rods) rowsR.Add(new[] { r[0], r[1], r[3] }); }
        if (c.Stiffened)
        {
            if (StiffenedTension(c, rowsR, m0, bending) is { } pl)
                res.Add(pl);
            // Stiffened plates get their tension-side and stiffener checks from these helpers
            // instead of the cantilever sums below.
            foreach (var ck in StiffenerChecks(c, along, across, fpMax, rowsR, biaxial)) res.Add(ck);
        }
        else
        {
        // Plate bending on the tension side: the rod pull times its distance from the column face, over the plate width.
        var st3 = new List<string>();
        double mr = 0;
        // Under ECP 01, tensioned rods are grouped into lines by |coordinate| rounded to 0.001 mm.
        // The absolute value merges rods at +x and −x, and each line sums tension and rod count.
        if (el != null && el.Ok)
        {
            foreach (var q in new[] { major, minor })
            {
                bool anvL = ReferenceEquals(q, major);
                var cols = new SortedDictionary<double, double[]>();
                foreach (var r0 in el.Rods)
                {
                    if (r0[3] <= 0) continue;
                    double key = Math.Round(Math.Abs(anvL ? r0[0] : r0[1]), 3);
                    if (!cols.TryGetValue(key, out var agA)) cols[key] = agA = new double[2];
                    agA[0] += r0[3];
                    agA[1] += 1;
                }
                double mq = 0;
                foreach (var kv0 in cols)
                {
                    // The lever arm is measured from the column face. A line at or inside the face
                    // has no arm.
                    double xq = kv0.Key - q.Face;
                    if (xq <= 0) continue;   // the rod line within the column face: no span to bend
                    mq += kv0.Value[0] * xq;
                    st3.Add($"Rod line {(anvL ? "x" : "z")} = {DesignFormat.Num(kv0.Key, 4)} mm: T = {DesignFormat.Num(kv0.Value[1], 4)} × {c.F.Force(kv0.Value[0] / kv0.Value[1])} = {c.F.Force(kv0.Value[0])} (from the cracked section analysis), x = {DesignFormat.Mm(xq)} from the column face");
                }
                if (mq <= 0) continue;
                // The moment of all lines is spread over the plate width `q.W`.
                double mPlt = mq / q.W;
                st3.Add($"Tension side, {q.Name}: Mpl = Σ T·x/{(anvL ? "B" : "N")} = {DesignFormat.Num(mPlt, 4)} N·mm/mm");
                mr = Math.Max(mr, mPlt);
            }
        }
        else foreach (var b in new[] { along, across })
        {
            var anv = ReferenceEquals(b, along) ? major : minor;
            // An axis with no tension or no rods gives no tension-side moment.
            if (b.T <= 0 || anv.Rods == 0) continue;
            string sq = anv.Axis == "z" ? "B" : "N";
            double mq = 0;
            var how = new List<string>();
            int line = 0;
            for (int i = 0; i < anv.Pos.Length; i++)
            {
                // The line tension is the rod count times the per-rod pull, with negative pulls
                // taken as zero.
                double T = anv.Cnt[i] * Math.Max(0, b.RodT[i]);
                double x = anv.Pos[i] - anv.Face;
                // A line is skipped when it lies at or below the centre, carries no tension, or
                // falls within the column face.
                if (anv.Pos[i] <= 1e-6 || T <= 0 || x <= 0) continue;
                mq += T * x;
                line++;
                how.Add(c.F.Force(T) + " × " + DesignFormat.Num(x, 4));
            }
            if (mq <= 0) continue;
            double mPl = mq / anv.W;
            // A single line whose moment matches T·x within 1e-6 gets the shorter formula text.
            if (line == 1 && Math.Abs(mq - b.T * anv.x) <= 1e-6 * mq)
                st3.Add($"Tension side, {anv.Name}: x = {DesignFormat.Mm(anv.x)} (rod line to the column face); Mpl = T·x/{sq} = {c.F.Force(b.T)} × {DesignFormat.Num(anv.x, 4)} / {DesignFormat.Num(anv.W, 4)} = {DesignFormat.Num(mPl, 4)} N·mm/mm");
            else
                st3.Add($"Tension side, {anv.Name}: Mpl = Σ T·x/{sq} over the rod lines beyond the column face (x from the face) = ({string.Join(" + ", how)}) / {DesignFormat.Num(anv.W, 4)} = {DesignFormat.Num(mPl, 4)} N·mm/mm");
            mr = Math.Max(mr, mPl);
        }
        double mC = 0;
        string? how2 = null;
        foreach (var rr in rowsR)
        {
            // Only tensioned rods inside the column outline, |x| ≤ major face and |z| ≤ minor
            // face, are taken here.
            if (rr[2] <= 0 || Math.Abs(rr[0]) > major.Face || Math.Abs(rr[1]) > minor.Face) continue;   // outside the column's outline
            // `c2` is at least 1 mm and appears only in the step text.
            double c2 = Math.Max(1, SteelDistance(ss, rr[0], rr[1], out _));
            // A 45° spread gives beff = 2c, so Mpl = T·c/2c = T/2 whatever c is. For example T =
            // 40000 N gives 20000 N·mm/mm.
            double m3 = rr[2] / 2;
            if (m3 > mC) { mC = m3; how2 = $"Rod within the column's outline at ({DesignFormat.Num(rr[0], 4)}, {DesignFormat.Num(rr[1], 4)}) mm, {DesignFormat.Mm(c2)} from the nearest steel: 45° spread, beff = 2c, Mpl = T·c/beff = T/2 = {c.F.Force(rr[2])} / 2 = {DesignFormat.Num(m3, 4)} N·mm/mm"; }
        }
        if (how2 != null) { st3.Add(how2); mr = Math.Max(mr, mC); }
        if (mr > 0)
        {
            st3.Add(bending);
            res.Add(new DesignCheck
            {
                Name = "Plate bending (tension side)",
                Clause = c.Cl("DG1 §3.4, §F11", "DG1", "DG1", "DG1, §2.6.5.2"),
                Demand = "Mpl = " + DesignFormat.Num(mr, 4) + " N·mm/mm",
                Capacity = DesignFormat.Num(m0, 4) + " N·mm/mm",
                Ratio = mr / m0,
                Steps = st3
            });
        }
        }
        // `Rod` supplies the tension and shear capacities `Ta` and `Va`, with their formula texts.
        Rod(c, out double Ta, out double Va, out string tFormula, out string vFormula);
        // Shear is taken as the vector resultant of `Vy` and `Vz`.
        double vPar = Math.Sqrt(f.Vy * f.Vy + f.Vz * f.Vz);
        double t1 = peakM;
        // Under ECP 01, `t1` is the elastic peak rod tension, or 0 when there is no equilibrium.
        if (el != null) t1 = el.Ok ? el.MaxT : 0;
        // `frict` is true when shear is present and the shear mode is not `Friction`, that is,
        // when the rods carry the shear.
        bool frict = p.Shear != BaseShear.Friction && vPar > 1e-9;
        // Under ECP 01, rod tension, rod shear and their interaction are reported as one "Anchor
        // Rod" check.
        if (el != null && (t1 > 0 || frict))
        {
            // The shear is split evenly over all `c.Rods` rods.
            double vRod = frict ? vPar / c.Rods : 0;
            // `shearCoef` appears only in the step text; `Va` itself comes from `Rod`.
            double shearCoef = p.Grade == AnchorGrade.G10_9 || p.Grade == AnchorGrade.F1554_105 ? 0.20 : 0.25;
            int nRod = 0;
            // `nRod` counts the rods whose tension equals `t1` within a relative 1e-6.
            foreach (var rod in el.Rods) if (t1 > 0 && Math.Abs(rod[3] - t1) <= 1e-6 * t1) nRod++;
            string incR = c.Inc > 1 ? " × 1.2" : "", incS = c.Inc > 1 ? "; × 1.2 for secondary loads" : "";
            Func<double, string> tf = x => Math.Abs(x) < 1e-9 ? "0" : c.F.Force(Math.Abs(x));
            // The interaction term applies only with both tension and rod shear. The ratio is the
            // largest of the three; for example rT = 0.6 and rV = 0.5 give 0.36 + 0.25 = 0.61.
            double rT = t1 / Ta, rV = vRod / Va, tviR = frict && t1 > 0 ? rT * rT + rV * rV : 0;
            double governing = Math.Max(rT, Math.Max(rV, tviR));
            var stR = new List<string> { "# Applied Forces", $"  T = {(t1 > 0 ? $"{c.F.Force(nRod * t1)} (from the cracked section analysis: the most stressed rod line, k = {nRod} rod{(nRod == 1 ? "" : "s")})" : "0 (the whole plate bears: no rod tension)")}",
                $"  {(!frict ? "V: carried by friction (see Shear by friction)" : $"Vy = {tf(f.Vy)}, Vz = {tf(f.Vz)}; V = √(Vy² + Vz²) = {c.F.Force(vPar)}")}" };
            stR.Add("# Rod Forces");
            if (t1 > 0) stR.Add("  T/rod = T/k = " + c.F.Force(t1));
            if (frict) stR.Add($"  V/rod = V/n = {c.F.Force(vRod)} (n = {c.Rods} rods)");
            stR.Add("# Rod Capacity");
            stR.Add($"  Rod M{DesignFormat.Num(p.RodDiameter, 4)}, {GradeName(p.Grade)}: Fub = {DesignFormat.Num(c.Fub, 4)} MPa, As = {DesignFormat.Mm2(c.As)}");
            stR.Add($"  Rt = 0.85 × 0.33·Fub·As{incR} = {c.F.Force(Ta)} (§6.4.3, §6.7.5{incS})");
            if (frict) stR.Add($"  Rsh = 0.85 × {DesignFormat.Num(shearCoef, 4)}·Fub·As{incR} = {c.F.Force(Va)} (§6.4.1, §6.7.5{incS})");
            stR.Add("# Ratio (Max = " + DesignFormat.Num(governing, 3) + ")");
            if (frict) stR.Add("  V/Rsh = " + DesignFormat.Num(rV, 3));
            stR.Add("  T/Rt = " + DesignFormat.Num(rT, 3));
            if (frict && t1 > 0) stR.Add("  (T/Rt)² + (V/Rsh)² = " + DesignFormat.Num(tviR, 3) + " (§6.4.4)");
            res.Add(new DesignCheck
            {
                Name = "Anchor Rod",
                Clause = "§6.4, §6.7.5",
                Demand = "T = " + c.F.Force(t1) + (frict ? ", V = " + c.F.Force(vRod) : ""),
                Capacity = c.F.Force(Ta) + (frict ? ", " + c.F.Force(Va) : ""),
                Ratio = governing, Steps = stR
            });
        }
        else if (t1 > 0)
        {
            var stT = new List<string>();
            // `oneRodPerLine` only chooses which wording the major-axis step uses.
            bool oneRodPerLine = major.Pos.Length == 2 && major.Rods > 0;
            if (axisM) stT.Add("Major axis (Mz): all rods on the axis – no lever arm for Mz: tension cannot be resisted");
            else if (peakMA > 0)
            {
                int iM = major.Line(carA);
                // `RodHow[iM]` gives the derivation for the peak rod's line. The row form instead
                // spreads `along.T` over the row's rods.
                stT.Add(!oneRodPerLine || along.Uplift ? $"Major axis (P, Mz), the rod at x = {DesignFormat.Mm(carA)}: {along.RodHow[iM]}" : $"Major axis (Mz): T = {c.F.Force(along.T)} on the n = {major.Rods} rod{(major.Rods == 1 ? "" : "s")} of the row; T/n = {c.F.Force(peakMA)}");
            }
            if (minorNoLever) stT.Add("Minor axis (My): all rods on the minor axis – no lever arm for My: tension cannot be resisted");
            else if (peakMZ > 0)
            {
                int iZ = minor.Line(carZ);
                // The minor-axis share is shown as the `P`-and-`My` pull minus the `P`-only pull
                // already counted in the major axis.
                stT.Add(minor.Pos.Length != 2 || across.Uplift ? $"Minor axis (My), the rod at z = {DesignFormat.Mm(carZ)}: under P and My, {across.RodHow[iZ]}; less the share of P alone ({c.F.Force(Math.Max(0, rodMz[iZ]))}, already in the major axis): {c.F.Force(peakMZ)}" :
                    $"Minor axis (My): the tension of My, {c.F.Force(tMz)}, over the {minor.Rods} corner rods: {c.F.Force(peakMZ)}");
            }
            // When both axes pull on the peak rod, their tensions are shown added.
            if (peakMA > 0 && peakMZ > 0) stT.Add($"{(!oneRodPerLine || minor.Pos.Length != 2 ? $"Rod at ({DesignFormat.Num(carA, 4)}, {DesignFormat.Num(carZ, 4)}) mm" : "Corner rod")}: {c.F.Force(peakMA)} + {c.F.Force(peakMZ)} = {c.F.Force(t1)} (both axes added, conservative)");
            stT.Add($"Rod {GradeName(p.Grade)}, d = {DesignFormat.Mm(p.RodDiameter)}: Ab = {DesignFormat.Mm2(c.Ab)}, As = {DesignFormat.Mm2(c.As)}{(c.AsTable ? "" : " (≈ 0.78Ab: not an ISO size)")}, Fub = {DesignFormat.Num(c.Fub, 4)} MPa");
            stT.Add(tFormula);
            res.Add(new DesignCheck
            {
                Name = "Anchor rod tension",
                Clause = c.Cl("§J3.6, Table J3.2", "§10.4.6, §10.12", "§8.5.4, §8.10.6", "§6.4.3, §6.7.5"),
                Demand = "T = " + c.F.Force(t1), Capacity = c.F.Force(Ta), Ratio = t1 / Ta, Steps = stT
            });
        }

        // 4) Shear: by friction, or by the rods taken to bear equally.
        double vRodShear = 0;
        // No shear check is made when the resultant shear is negligible.
        if (vPar > 1e-9)
        {
            if (p.Shear == BaseShear.Friction)
            {
                // Tension or zero axial force gives no friction, so the ratio becomes infinite.
                double pc = Math.Max(0, f.P);
                // ASD uses μP/2 and LRFD uses 0.75·μ·P. For example μ = 0.55 and P = 200 kN give
                // 82.5 kN under LRFD.
                double vf = c.Asd ? p.Friction * pc / 2 : 0.75 * p.Friction * pc;
                var stF = new List<string> { "V = √(Vy² + Vz²) = " + c.F.Force(vPar) };
                if (!(pc > 0)) stF.Add("No compression in this combination: friction cannot carry the shear (use the anchor rods or a shear lug)");
                else if (!c.Asd) stF.Add($"φ·μ·P = 0.75 × {DesignFormat.Num(p.Friction, 4)} × {c.F.Force(pc)} = {c.F.Force(vf)}");
                else stF.Add($"μ·P/Ω = {DesignFormat.Num(p.Friction, 4)} × {c.F.Force(pc)} / 2.00 = {c.F.Force(vf)}");
                if (c.Code != Code.Aisc) stF.Add("The steel code gives no friction rule: AISC Design Guide 1 is used.");
                res.Add(new DesignCheck
                {
                    Name = "Shear by friction",
                    Clause = "AISC Design Guide 1 §3.5.1",
                    Demand = "V = " + c.F.Force(vPar),
                    Capacity = c.F.Force(vf),
                    Ratio = vf > 0 ? vPar / vf : double.PositiveInfinity,
                    Steps = stF
                });
            }
            else if (el == null)
            {
                // All rods share the shear equally. This is the only place that sets `vRodShear`,
                // so it stays 0 under ECP 01 and with friction.
                vRodShear = vPar / c.Rods;
                var stV = new List<string>();
                stV.Add($"V = √(Vy² + Vz²) = {c.F.Force(vPar)} shared by the {c.Rods} rods: {c.F.Force(vRodShear)} each");
                stV.Add(vFormula);
                stV.Add("All rods are taken to bear equally: use plate washers welded to the plate over oversized holes (DG1 §3.5.2).");
                res.Add(new DesignCheck
                {
                    Name = "Anchor rod shear",
                    Clause = c.Cl("§J3.6, Table J3.2", "§10.4.5, §10.12", "§8.5.2, §8.10.6", "§6.4.1, §6.7.5"),
                    Demand = "V/rod = " + c.F.Force(vRodShear),
                    Capacity = c.F.Force(Va),
                    Ratio = vRodShear / Va,
                    Steps = stV
                });
            }
        }

        // 5) Combined tension and shear in a rod
        if (t1 > 0 && vRodShear > 0)
        {
            // The combined check therefore runs only on the non-elastic path, with rods carrying
            // both tension and shear.
            var st = new List<string>();
            double ratio;
            if (c.Code == Code.Aisc)
            {
                // Both stresses are taken on the gross rod area `Ab`.
                double frv = vRodShear / c.Ab, frt = t1 / c.Ab;
                double Fnt = 0.75 * c.Fub, Fnv = 0.45 * c.Fub;
                // The reduced tensile stress follows the ASD or LRFD form, then is capped at `Fnt`
                // on the next line.
                double fntAdj = c.Asd ? 1.3 * Fnt - 2 * Fnt / Fnv * frv : 1.3 * Fnt - Fnt / (0.75 * Fnv) * frv;
                fntAdj = Math.Min(Fnt, fntAdj);
                double avail = c.Asd ? fntAdj / 2 : 0.75 * fntAdj;
                // A reduced stress of zero or below gives an infinite ratio.
                ratio = fntAdj > 0 ? frt / avail : double.PositiveInfinity;
                st.Add($"frv = V/Ab = {DesignFormat.Num(frv, 4)} MPa, frt = T/Ab = {DesignFormat.Num(frt, 4)} MPa");
                if (!c.Asd)
                    st.Add($"F'nt = 1.3·Fnt − Fnt·frv/(φ·Fnv) ≤ Fnt = {DesignFormat.Num(fntAdj, 4)} MPa (Eq. J3-3a); φF'nt = {DesignFormat.Num(avail, 4)} MPa");
                else
                    st.Add($"F'nt = 1.3·Fnt − Ω·Fnt·frv/Fnv ≤ Fnt = {DesignFormat.Num(fntAdj, 4)} MPa (Eq. J3-3b); F'nt/Ω = {DesignFormat.Num(avail, 4)} MPa");
                st.Add($"frt / available = {DesignFormat.Num(frt, 4)} / {DesignFormat.Num(avail, 4)} = {DesignFormat.Num(ratio, 4)}");
            }
            else
            {
                // The other codes use the sum of the squared tension and shear ratios, checked
                // against 1.0.
                ratio = Math.Pow(t1 / Ta, 2) + Math.Pow(vRodShear / Va, 2);
                string eq = c.Code == Code.Ecp26 ? "Eq. 10.9 / 10.10" : c.Code == Code.Ecp07 ? "Eq. 8.6" : "§6.4.4";
                st.Add($"(T/Ta)² + (V/Va)² = ({DesignFormat.Num(t1 / Ta, 3)})² + ({DesignFormat.Num(vRodShear / Va, 3)})² = {DesignFormat.Num(ratio, 3)} ({eq})");
            }
            res.Add(new DesignCheck
            {
                Name = "Anchor rod tension + shear",
                Clause = c.Cl("§J3.7", "§10.4.7", "§8.5.5", "§6.4.4"),
                Demand = "T = " + c.F.Force(t1) + ", V = " + c.F.Force(vRodShear),
                Capacity = "1.0",
                Ratio = ratio,
                Steps = st
            });
        }

        // 6) Welds to the column
        if (c.Code == Code.Ecp01 && IsI(c.S))
        {
            // For ECP 01 I-sections, the stiffener checks added earlier are removed and group weld
            // checks are added. `Name01` is then applied to the whole list.
            res.RemoveAll(x => x.Name.StartsWith("Stiffener:") || x.Name.StartsWith("Stiffener h/ts") || x.Name.StartsWith("Stiffener welds"));
            res.AddRange(GroupWeld(c, f, el));
            Name01(res);
        }
        else res.Add(Weld(c, f));
        return res;
    }
}
