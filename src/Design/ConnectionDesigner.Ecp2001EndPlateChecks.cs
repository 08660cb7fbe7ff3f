/*
 * Runs the allowable-stress checks for one end-plate moment connection under one set of forces and
 * returns them as a list of DesignCheck results, each with its printed calculation steps. The
 * signed moment picks the tension edge of the plate. A linear stress block over the plate then
 * gives each bolt row's tension, and a T-stub prying force is added to it. The bolt, plate, rib
 * and weld checks share these derived values, and the column checks are added only when a column
 * section is present. Bolt grades that fail IsHsb skip the prying, slip and plate-bending checks
 * and go through BearingType01 instead.
 */
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

public static partial class ConnectionDesigner
{
    /// <summary>
    /// End-plate moment connection checks: bolt tension with prying, bolt slip, bolt spacing,
    /// plate bending, flange ribs, the plate weld and, when a column is given, the column web,
    /// column flange, panel zone and column stiffeners.
    /// </summary>
    private static List<DesignCheck> EcpChecks(EcpCtx x, double Ms, double V, double N, bool caseII)
    {
        // Zero moment also counts as hogging, so with M = 0 distances are measured from the top
        // edge of the plate.
        var hog = Ms <= 0;                                  // top flange in tension
        var M = Math.Abs(Ms);
        var tension = hog ? "top flange (M < 0, hogging)" : "bottom flange (M > 0, sagging)";

        var c = x.P; var beamD = x.B; var colD = x.C;
        var checks = new List<DesignCheck>();
        // The layout gives the plate size, bolt rows, edges and rib positions that every later
        // check reads; if it reports an error the method returns an empty list, so no checks at
        // all are shown.
        var lay = MomentPlateLayout(c, beamD, out var layoutError);
        if (layoutError != null) return checks;
        var inc = x.Inc;                                    // 1.0, or 1.2 for the Case II combinations

        var cse = inc > 1.0 ? " × 1.2" : "";                // combination factor, shown once in the applied forces
        var cII = inc > 1.0 ? " (× 1.2 Case II)" : "";      // … and once per checked clause
        var applied = $"# Applied Forces: M = {Mf(x, Ms)}, Q = {Ff(x, V)}, N = {Ff(x, Math.Abs(N))}" +
                      (N > 0 ? " (tension)" : N < 0 ? " (compression)" : "") + x.AppliedNote;
        var h = beamD.H; var tf = beamD.Tf;
        var bb = beamD.B;                                   // beam flange width
        // For example, h = 300 and tf = 10 give db = 290; M/db is then the flange force pair.
        var db = h - tf;                                    // distance between the two flange centers
        var hp = lay.N;                                     // plate height
        var width = lay.B;                                  // plate width
        var tg = c.Thickness;
        var Fby = c.Fy;
        var Fb = 0.72 * Fby * inc;                          // plate bending
        var bolt = c.BoltDiameter; var rows = lay.Bolts;
        var As = BoltAs(bolt, out _, out var desc);
        var Fybolt = BoltFy(c.Grade);
        // With Fyb = 640 MPa and As = 245 mm², T = 0.7·640·245 = 109760 N, and Rt = 0.8·T = 87808
        // N in Case I.
        var Tall = 0.7 * Fybolt * As;                       // Eq. 4-15
        var Rt = 0.8 * Tall * inc;                          // Eq. 4-24/4-29, with prying
        var su = c.SlipFactor; var ga = x.Gamma;
        var bText = $"  M{Num(bolt, 4)} {DescribedEnumConverter.Text(c.Grade)}: As = {Mm2(As)}{desc}, Fyb = {Num(Fybolt, 4)} MPa";
        var tText = "  T = 0.7·Fyb·As = " + Ff(x, Tall) + " (Eq. 4-15)";

        // Stress of the contact area from M and N
        var A = width * hp;
        // The plate is treated as a rectangular contact section of width B and height hp, bending
        // about its mid-height.
        var I = width * hp * hp * hp / 12.0;
        // Stress at distance z from the tension edge, tension positive; it falls linearly from its
        // largest value at z = 0.
        double T(double z) => N / A + M * (hp / 2.0 - z) / I;
        double Neutral;
        // Solving T(z) = 0 gives the neutral axis; N = 0 puts it at hp/2, compression N moves it
        // toward the tension edge, and the clamp keeps it on the plate.
        if (M > 1e-9) Neutral = Math.Max(0, Math.Min(hp, hp / 2.0 + N * I / (A * M)));
        else Neutral = N > 0 ? hp : 0;                      // pure tension: the plate is all in tension
        List<double> rowZ = [];                             // z of each row from its tension edge
        List<int> rowBolts = [];
        var rowOrder = new List<BoltRow>();
        foreach (var r in lay.Rows)
        {
            var z = hog ? lay.Top - r.Y : r.Y - lay.Bottom;
            // Only rows strictly on the tension side of the neutral axis are kept; rowZ, rowBolts
            // and rowOrder stay index-aligned.
            if (z < Neutral - 1e-6)
            {
                rowZ.Add(z); rowBolts.Add(r.Z.Length); rowOrder.Add(r);
            }
        }
        // Each row takes the plate strip between the midpoints to its neighbours (the last one out to
        // the neutral axis); the strip's load is shared by that row's bolts.
        var order = new List<int>();
        for (var i = 0; i < rowZ.Count; i++) order.Add(i);
        // After sorting, order[0] is the row nearest the tension edge, and F, zNear and zFar are
        // indexed by sorted position k, not by the original row index.
        order.Sort((r1, r2) => rowZ[r1].CompareTo(rowZ[r2]));
        var F = new double[order.Count];
        var zFar = new double[order.Count];
        var zNear = new double[order.Count];
        for (var k = 0; k < order.Count; k++)
        {
            zNear[k] = k == 0 ? 0 : zFar[k - 1];
            zFar[k] = k + 1 < order.Count ? (rowZ[order[k]] + rowZ[order[k + 1]]) / 2 : Neutral;
            // Trapezoid rule over the strip: with B = 200, two bolts, a strip from 0 to 80 mm and
            // edge stresses of 50 and 30 MPa, F = 100·80·40 = 320000 N per bolt.
            F[k] = width / rowBolts[order[k]] * (zFar[k] - zNear[k]) * (T(zNear[k]) + T(zFar[k])) / 2;
        }

        // Prying (Eq. 4-29) for the outer row's bolts
        var nT = Math.Max(N, 0) / rows;
        // With no tension rows, a0 = 0, so b1, Kp and Kg below fall back to their guarded values.
        var a0 = order.Count > 0 ? rowZ[order[0]] : 0;      // outer row to the plate edge
        var gT = hog ? lay.Top - h / 2 : -h / 2 - lay.Bottom;   // tension flange center to the plate edge
        var a = a0;                                         // bolt to the plate edge, as used
        // If the outer row lies outside the flange (a0 < gT), b is the gap back to gT; otherwise
        // it is measured past the flange thickness. For example, gT = 60 and a0 = 30 give b = 30,
        // while a0 = 90 and tf = 10 give b = 20.
        var b1 = a0 < gT ? gT - a0 : a0 - (gT + tf);
        var w = width / 2;
        // The edge distance is capped at 1.25·b only in the second case.
        if (a0 >= gT) a = Math.Min(a0, 1.25 * b1);
        var Text = M / db;
        var q = Text / 4;
        // Kp and Kg are set to zero for zero or negative distances, which keeps the divisions
        // below finite.
        var Kp = b1 > 0 && a > 0 ? w * Math.Pow(tg, 4) / (30 * a * b1 * b1 * As) : 0;
        var Kg = b1 > 0 ? 3 * a / (4 * b1) * (a / (4 * b1) + 1) : 0;
        // P is zero when both terms vanish, and it never goes negative, so Kp ≥ 0.5 means no
        // prying.
        var P = Kg + Kp > 0 ? Math.Max(0, (0.5 - Kp) / (Kg + Kp) * q) : 0;
        var pried = SOLLAVIK.Frame3D.Model.BoltGrades.IsHsb(c.Grade);

        // Outer-row force without prying; the rib check uses it.
        var barePried = order.Count > 0 ? F[0] : 0;
        // For non-HSB grades BearingType01 adds its own checks to the list, and its return value
        // becomes the bolt force the rib check uses.
        if (!pried) barePried = BearingType01(x, checks, lay, M, V, N, hog, tension, applied, h, tf, tg, bolt, As, desc, rows, inc, cse);

        // 2. Bolt tension including prying (Eq. 4-29)
        if (pried)
        {
            List<string> steps =
            [
                applied,
                "# Bolt Properties",
                bText,
                tText,
                $"  Rt = 0.8·T{cse} = {Ff(x, Rt)} (with prying, Eq. 4-24){cII}",
            ];
            // This is printed as a first estimate only and does not enter any ratio.
            var nNeeded = M / (0.8 * hp * 0.6 * Tall);
            steps.Add($"  Tension bolts needed (first estimate): n = M/[0.8·h·(0.6T)] = {Num(nNeeded, 3)}");
            steps.Add($"# Stress of the Contact Area from M and N (h × B = {Num(hp, 4)} × {Num(width, 4)} mm)");
            steps.Add($"  Tension at the {tension}; z is measured from that edge of the plate");
            steps.Add($"  A = B·h = {Mm2(A)}; I = B·h³/12 = {Num(I, 4)} mm⁴");
            steps.Add($"  f(z) = N/A + M·(h/2 − z)/I (tension +): N/A = {Num(N / A, 4)} MPa; " +
                      $"f = {Num(T(0), 4)} MPa at the tension edge, {Num(T(hp), 4)} MPa at the other edge");
            steps.Add($"  Neutral axis (f = 0): zNA = h/2 + N·I/(A·M) = {Mm(Neutral)}");
            steps.Add("# Bolt Forces (each row's strip of the plate down to the neutral axis, shared by its bolts)");
            steps.Add("| Row | z (mm) | Strip (mm) | f top / bottom (MPa) | F per bolt (" + x.F.ForceName + ") |");
            // Starting at zero means that with no tension rows the report shows row 1 with F = 0.
            var Fmax = 0.0; var rowIdxMax = 0;
            for (var i = 0; i < order.Count; i++)
            {
                var f = F[i];
                steps.Add($"| {i + 1} | {Num(rowZ[order[i]], 4)} | {Num(zNear[i], 4)} → {Num(zFar[i], 4)} " +
                          $"| {Num(T(zNear[i]), 4)} / {Num(T(zFar[i]), 4)} | {Num(x.F.ForceValue(F[i]), 4)} |");
                if (f > Fmax) { Fmax = f; rowIdxMax = i; }
            }
            steps.Add($"  Highest bolt tension: row {rowIdxMax + 1}, F = {Ff(x, Fmax)}");
            steps.Add("# Prying (Eq. 4-29: four-bolt T-stub at the tension flange)");
            steps.Add($"  a = {Mm(a)} (bolt to the plate edge), b = {Mm(b1)} (bolt to the flange), w = B/2 = {Mm(w)}");
            steps.Add($"  Text = M/(4·db) = {Ff(x, q)} (db = hb − tb = {Mm(db)})");
            steps.Add($"  Kp = w·tp⁴/(30·a·b²·As) = {Num(Kp, 4)}; Kg = (3a/4b)·(a/4b + 1) = {Num(Kg, 4)}");
            steps.Add($"  P = (0.5 − Kp)/(Kg + Kp)·Text = {Ff(x, P)}");

            // P is added to the largest row force, whichever row that is, although P was worked
            // out for the outer row.
            var Ft = Fmax + P;
            var ratio1 = Ft / Rt;
            steps.Add($"# Ratio = (F + P) / Rt = ({Num(x.F.ForceValue(Fmax), 4)} + {Num(x.F.ForceValue(P), 4)}) / {Num(x.F.ForceValue(Rt), 4)} = {Num(ratio1, 3)} → {(ratio1 <= 1.00 ? "OK" : "not OK")}");
            checks.Add(new DesignCheck { Name = "Bolt Tension", Clause = "Eq. 4-15, 4-24, 4-29",
                Demand = "F = " + Ff(x, Ft), Capacity = "Rt = " + Ff(x, Rt), Ratio = ratio1, Steps = steps });
        }

        if (pried)
        {
            // 3. Shear, slip critical (Eq. 4-16/4-27, 4-28 with tension)
            var q1 = V / rows;
            // Axial tension per bolt lowers the clamping force; when nT = 0 this reduces to μ·T/γ,
            // which is why the text and clause switch on nT.
            var Ps = su * (Tall - nT) / ga;                 // (4-28)/(4-16)
            var ratio2 = q1 / Ps;
            List<string> steps =
            [
                applied,
                "# Bolt Properties",
                bText,
                tText,
                $"  Slip: μ = {Num(su, 4)}, γ = {Num(ga, 4)} ({(c.SlipKind == SlipStructure.Dynamic ? "bridges, cranes, dynamic" : "ordinary steel")}, Case {(caseII ? "II" : "I")})",
                nT > 0
                    ? "  Ps = μ·(T − N/n)/γ = " + Ff(x, Ps) + " (Eq. 4-28)"
                    : "  Ps = μ·T/γ = " + Ff(x, Ps) + " (Eq. 4-16, one friction plane)",
                "# Shear per Bolt",
                $"  q = Q/n = {Ff(x, q1)} (n = {rows} bolts)",
                $"# Ratio = q / Ps = {Num(x.F.ForceValue(q1), 4)} / {Num(x.F.ForceValue(Ps), 4)} = {Num(ratio2, 3)} → {(ratio2 <= 1.00 ? "OK" : "not OK")}",
            ];
            checks.Add(new DesignCheck { Name = "Bolt Shear (Slip)", Clause = nT > 0 ? "Eq. 4-27, 4-28" : "Eq. 4-16, 4-27",
                Demand = "q = " + Ff(x, q1), Capacity = "Ps = " + Ff(x, Ps), Ratio = ratio2, Steps = steps });
        }

        // 4. Bolt spacing (§4-9-1-1)
        var emin = 1.5 * bolt;
        var smin = 3.0 * bolt;
        var emax = 12.0 * (colD != null ? Math.Min(tg, colD.Tf) : tg);
        // Each minimum starts at infinity, so with one row or one bolt per row that spacing never
        // restricts; an infinite spacing gives a ratio term of zero.
        var be = double.PositiveInfinity; var bs2 = double.PositiveInfinity; var rs = double.PositiveInfinity; var gs = double.PositiveInfinity;
        // The edge distance of a row is its distance to the nearer of the top and bottom plate
        // edges.
        foreach (var r in lay.Rows) be = Math.Min(be, Math.Min(lay.Top - r.Y, r.Y - lay.Bottom));   // to the top/bottom edge
        foreach (var r in lay.Rows) foreach (var z in r.Z) bs2 = Math.Min(bs2, width / 2 - Math.Abs(z));  // to the side of the plate
        for (var k = 1; k < lay.Rows.Count; k++) { var pp = Math.Abs(lay.Rows[k - 1].Y - lay.Rows[k].Y); rs = Math.Min(rs, pp); }
        foreach (var r in lay.Rows) for (var k = 1; k < r.Z.Length; k++) gs = Math.Min(gs, Math.Abs(r.Z[k] - r.Z[k - 1]));   // column spacing (gauge)

        // Edge and spacing checks each take the smallest value found in either direction.
        var e = Math.Min(be, bs2);
        var pdist = Math.Min(rs, gs);
        var r3a = emin / e;
        var r3b = smin / pdist;
        // For an M20 bolt, e = 40 gives 30/40 = 0.75 and p = 70 gives 60/70 = 0.857, so the ratio
        // is 0.857.
        var r3 = Math.Max(r3a, r3b);
        var d3 = new DesignCheck
        {
            Name = "Bolt Spacing",
            Clause = "§4-9-1-1",
            Demand = $"e = {Mm(e)}, p = {Mm(pdist)}",
            Capacity = $"{Mm(emin)}, {Mm(smin)}",
            Ratio = r3,
            Steps =
            [
                $"# Bolt M{Num(bolt, 4)}: emin = 1.5d = {Mm(emin)}; pmin = gmin = 3d = {Mm(smin)}; emax = 12·tmin = {Mm(emax)}",
                $"  Edge distances: to the top/bottom edge {Mm(be)}, to the side {Mm(bs2)}",
                "  Spacings: between the rows " + Mm(rs) + (double.IsInfinity(gs) ? "" : $", in the row (gauge) {Mm(gs)}"),
                $"# Ratio = max(emin / e, pmin / p) = max({Num(r3a, 3)}, {Num(r3b, 3)}) = {Num(r3, 3)} → {(r3 <= 1.00 ? "OK" : "not OK")}",
            ],
        };
        checks.Add(d3);

        if (pried)
        {
            // 5. Flange plate bending (Eq. 4-30, 4-31)
            var sp = c.FlangeWeldKind == SOLLAVIK.Frame3D.Model.WeldKind.Fillet ? c.FlangeWeld : 0.0;
            // This required thickness is only printed next to the thickness actually used.
            var w_ = 0.613 * Math.Sqrt(M * (2 * b1 + 2 * sp + tf) / (db * w * Fb));   // (4-30)
            var M1 = P * a;                                  // (4-31)
            // M2 becomes negative once Text·b exceeds P·a, which is why the absolute values are
            // compared.
            var M2 = P * a - q * b1;
            var Mp = Math.Max(Math.Abs(M1), Math.Abs(M2));
            // Since 2w = B, this is the elastic section modulus of the full plate width.
            var Zp = 2 * w * tg * tg / 6.0;
            var fb = Mp / Zp;                                // (4-31)
            var rb = fb / Fb;
            // Thickness at which fb equals Fb; it appears only in the not-OK message.
            var tReq = Math.Sqrt(6 * Mp / (2 * w * Fb));     // plate thickness for fb = Fbp
            checks.Add(new DesignCheck
            {
                Name = "Plate Bending", Clause = "Eq. 4-30, 4-31",
                Demand = "fb = " + Num(fb, 4) + " MPa", Capacity = "Fb = " + Num(Fb, 4) + " MPa", Ratio = rb,
                Steps =
                [
                    applied,
                    "# First Estimate (Eq. 4-30)",
                    $"  b = {Mm(b1)}, s = {Mm(sp)}, tb = {Mm(tf)}, db = hb − tb = {Mm(db)}, w = B/2 = {Mm(w)}, Fbp = 0.72·Fyp{cse} = {Num(Fb, 4)} MPa",
                    "  tp = 0.613·√[M·(2b + 2s + tb)/(db·w·Fbp)] = " + Mm(w_) + "; used tp = " + Mm(tg),
                    "# Plate Moment (Eq. 4-31)",
                    $"  P = {Ff(x, P)} (prying, see Bolt Tension), a = {Mm(a)}, b = {Mm(b1)}, Text = M/(4·db) = {Ff(x, q)}",
                    "  M1 = P·a = " + Mf(x, M1),
                    "  M2 = P·a − Text·b = " + Mf(x, M2),
                    "  Mp = max(|M1|, |M2|) = " + Mf(x, Mp),
                    $"  Zp = 2w·tp²/6 = {Num(Zp, 4)} mm³; fb = Mp/Zp = {Num(fb, 4)} MPa",
                    $"  Fbp = 0.72·Fyp{cse} = {Num(Fb, 4)} MPa",
                    $"# Ratio = fb / Fbp = {Num(fb, 4)} / {Num(Fb, 4)} = {Num(rb, 3)} → {(rb <= 1.00 ? "OK" : "not OK (tp ≥ " + Mm(tReq) + ")")}",
                ],
            });
        }

        // 6. Flange rib: a cantilever from the beam flange carrying the outer row's bolts next to it
        var ribbed = c.FlangeRibs > 0 && (hog ? lay.RibTop : lay.RibBottom) && gT > 0
                     && c.RibThickness > 0 && c.RibLength > 0 && order.Count > 0 && a0 < gT;
        // A rib is checked only when one exists on the tension side and the outer row sits outside
        // the beam flange (a0 < gT).
        if (ribbed)
        {
            var row1 = rowOrder[order[0]];
            // The rib takes the bolt force without prying.
            var Fbolt = barePried;
            var ts = c.RibThickness;
            var L = c.RibLength;
            var eR = b1;
            var toRib = 0;
            foreach (var zb in row1.Z)
            {
                var dist = double.PositiveInfinity;
                // Clear distance from the bolt to the nearest rib face; ribs are ts thick, so half
                // of ts is subtracted.
                foreach (var zr in lay.FlangeRibZ) dist = Math.Min(dist, Math.Abs(zb - zr) - ts / 2);
                // A bolt closer to a rib than b is to the flange goes to the rib (45° spread). For
                // example, b = 40, ts = 10 and a bolt 30 mm from the rib centre give 25 < 40, so
                // it is counted.
                if (dist < b1) toRib++;
            }
            // The count has a floor of one, so the division is never by zero; with no rib
            // positions toRib is zero anyway.
            var nRib = Math.Max(1, lay.FlangeRibZ.Length);
            var Frib = toRib * Fbolt / nRib;
            var FyR = c.Fy;
            var FbR = 0.58 * FyR * inc;
            var qAllR = 0.35 * FyR * inc;
            // The rib is a cantilever of thickness ts and depth L, loaded at lever arm e = b.
            var S = ts * L * L / 6;
            var fbR = Frib * eR / S;
            var qR = Frib / (ts * L);
            // Bending and shear are compared separately and the worse one governs.
            var rR = Math.Max(fbR / FbR, qR / qAllR);
            checks.Add(new DesignCheck
            {
                Name = "Rib Strength", Clause = "§2.6.5, §2.6.3 (cantilever from the beam flange)",
                Demand = "fb = " + Num(fbR, 4) + " MPa", Capacity = "Fb = " + Num(FbR, 4) + " MPa", Ratio = rR,
                Steps =
                [
                    applied,
                    "# Force on the Rib",
                    $"  The outer row's bolts go to their nearest support (45°): {toRib} of {row1.Z.Length} to the rib{(lay.FlangeRibZ.Length > 1 ? "s" : "")}, the rest to the beam flange",
                    $"  Bolt force of row 1 (from M and N{(pried ? "" : ", see Bolt Tension and Shear")}) = {Ff(x, Fbolt)}{(pried ? " (the prying force is balanced at the plate edge)" : "")}" +
                    $"; F = {toRib} × {Num(x.F.ForceValue(Fbolt), 4)} / {nRib} = {Ff(x, Frib)} per rib, at e = b = {Mm(eR)} from the flange",
                    $"# Section (rib {Num(L, 4)} × {Num(ts, 4)} mm along the beam)",
                    $"  ts = {Mm(ts)} (rib thickness), L = {Mm(L)} (rib length along the beam flange), e = {Mm(eR)}, Fy = {Num(FyR, 4)} MPa",
                    "  S = ts·L²/6 = " + Num(S, 4) + " mm³; A = ts·L = " + Mm2(ts * L),
                    $"  fb = F·e/S = {Num(fbR, 4)} MPa; q = F/A = {Num(qR, 4)} MPa",
                    $"  Fb = 0.58·Fy{cse} = {Num(FbR, 4)} MPa; qall = 0.35·Fy{cse} = {Num(qAllR, 4)} MPa",
                    "# Ratio = max(fb/Fb, q/qall) = " + Num(rR, 3) + " → " + (rR <= 1.00 ? "OK" : "not OK"),
                ],
            });
        }

        // 7. Plate-to-beam weld
        checks.Add(PlateWeld01(x, lay, M, V, N, hog, applied, false));

        // 8. Column side: web crippling, flange bending, panel zone and stiffeners
        if (colD != null)
        {
            var twc = colD.Tw; var tfc = colD.Tf; var hc = colD.H;
            // The fillet distance k is taken equal to the column flange thickness.
            var kc = tfc;
            var Fyc = x.FyC;
            // For example, tb = 10, tp = 20 and k = 15 give Leff = 10 + 40 + 75 = 125; with bb =
            // 150, tw,req = 1500/125 = 12.
            var Leff = tf + 2 * tg + 5 * kc;
            var twReq = bb * tf / Leff;
            var rWeb = twReq / twc;
            var tfReq = 0.4 * Math.Sqrt(bb * tf);
            var rFl = tfReq / tfc;
            // When stiffeners are given, web crippling and flange bending report a NaN ratio, and
            // the Column Stiffeners check carries the verdict.
            var stiff = c.ContinuityPlates && c.ContinuityThickness > 0;

            checks.Add(new DesignCheck
            {
                Name = "Web Crippling", Clause = "Eq. 4-32",
                Demand = "tw,req = " + Mm(twReq), Capacity = "tw = " + Mm(twc), Ratio = stiff ? double.NaN : rWeb,
                Steps =
                [
                    applied,
                    $"  tb = {Mm(tf)}, bb = {Mm(bb)} (beam flange), tp = {Mm(tg)} (end plate), k = tfc = {Mm(kc)}, tw = {Mm(twc)} (column)",
                    "  Leff = tb + 2·tp + 5k = " + Mm(Leff),
                    "  tw,req = bb·tb/Leff = " + Mm(twReq),
                    stiff
                        ? "# Taken by the column stiffeners (see Column Stiffeners); without them tw,req / tw = " + Num(rWeb, 3)
                        : $"# Ratio = tw,req / tw = {Num(twReq, 4)} / {Num(twc, 4)} = {Num(rWeb, 3)} → {(rWeb <= 1.00 ? "OK" : "not OK: horizontal stiffeners needed")}",
                ],
            });

            checks.Add(new DesignCheck
            {
                Name = "Flange Bending", Clause = "Eq. 4-35",
                Demand = "tf,req = " + Mm(tfReq), Capacity = "tf = " + Mm(tfc), Ratio = stiff ? double.NaN : rFl,
                Steps =
                [
                    applied,
                    $"  bb = {Mm(bb)}, tb = {Mm(tf)} (beam flange), tf = {Mm(tfc)} (column flange)",
                    "  tf,req = 0.4·√(bb·tb) = " + Mm(tfReq),
                    stiff
                        ? "# Taken by the column stiffeners (see Column Stiffeners); without them tf,req / tf = " + Num(rFl, 3)
                        : $"# Ratio = tf,req / tf = {Num(tfReq, 4)} / {Num(tfc, 4)} = {Num(rFl, 3)} → {(rFl <= 1.00 ? "OK" : "not OK: a pair of stiffeners at the tension flange")}",
                ],
            });

            // A doubler plate adds its thickness directly to the web that resists panel shear.
            var twp = twc + c.DoublerThickness;
            var qp = M / (db * hc * twp);
            var qAll = 0.35 * Fyc * inc;
            var rPz = qp / qAll;
            // Web thickness that brings q down to the allowable; the not-OK text uses it, less the
            // existing web, as the doubler to add.
            var twNeed = M / db / (qAll * hc);
            checks.Add(new DesignCheck
            {
                Name = "Panel Zone", Clause = "Eq. 4-36",
                Demand = "q = " + Num(qp, 4) + " MPa", Capacity = Num(qAll, 4) + " MPa", Ratio = rPz,
                Steps =
                [
                    applied,
                    $"  db = hb − tb = {Mm(db)} (beam), hc = {Mm(hc)}, tw = {Mm(twp)}" +
                    (c.DoublerThickness > 0 ? $" (web {Mm(twc)} + doubler {Mm(c.DoublerThickness)})" : "") +
                    $", Fyc = {Num(Fyc, 4)} MPa (column)",
                    "  Flange force F = M/db = " + Ff(x, M / db),
                    "  q = M/(db·hc·tw) = " + Num(qp, 4) + " MPa",
                    $"  Allowable 0.35·Fyc{cse} = {Num(qAll, 4)} MPa",
                    $"# Ratio = q / (0.35·Fyc) = {Num(qp, 4)} / {Num(qAll, 4)} = {Num(rPz, 3)} → " +
                    (rPz <= 1.00 ? "OK" : $"not OK: tw ≥ {Mm(twNeed)} (a doubler of {Mm(Math.Max(0, twNeed - twc))})"),
                ],
            });

            // The stiffener check appears when stiffeners are given or when either unstiffened
            // column check fails.
            if (stiff || rWeb > 1 || rFl > 1)
            {
                // The web's own effective area is subtracted, and the clamp keeps Areq ≥ 0 when
                // the web alone is enough.
                var Areq = Math.Max(0, bb * tf - Leff * twc);
                var bst = (colD.B - twc) / 2;
                var Fys = c.Fy;
                var tArea = Areq / (2 * bst);
                // The stiffener yield stress is divided by 100 here, matching the t/cm² unit named
                // in the step text.
                var tBuck = bst * Math.Sqrt(Fys / 100) / 25;
                var tReqS = Math.Max(tArea, tBuck);
                var tst = stiff ? c.ContinuityThickness : 0;
                // Without stiffeners the ratio is the worse of the web and flange ratios, which is
                // above 1 whenever this branch runs.
                var rSt = stiff ? tReqS / tst : Math.Max(rWeb, rFl);
                List<string> steps =
                [
                    applied,
                    $"  bb = {Mm(bb)}, tb = {Mm(tf)} (beam flange), Leff = {Mm(Leff)} (see Web Crippling), tw = {Mm(twc)}, bc = {Mm(colD.B)} (column), Fy = {Num(Fys, 4)} MPa (stiffener)" +
                    (stiff ? ", tst = " + Mm(tst) + " (given)" : ""),
                    "  Areq = bb·tb − Leff·tw = " + Mm2(Areq) + " (Eq. 4-33)",
                    "  bst = (bc − tw)/2 = " + Mm(bst),
                    $"  t for the area = Areq/(2·bst) = {Mm(tArea)}; t for buckling = bst·√Fy/25 = {Mm(tBuck)} (Eq. 4-34, Fy in t/cm²)",
                    "  treq = " + Mm(tReqS),
                    stiff
                        ? $"# Ratio = treq / tst = {Num(tReqS, 4)} / {Num(tst, 4)} = {Num(rSt, 3)} → {(rSt <= 1.00 ? "OK" : "not OK")}"
                        : $"# Not provided: add a pair of {Num(bst, 4)} × {Num(Math.Ceiling(tReqS), 4)} mm stiffeners at each beam flange (Column → Continuity plates)",
                ];
                checks.Add(new DesignCheck { Name = "Column Stiffeners", Clause = "Eq. 4-33, 4-34",
                    Demand = "t,req = " + Mm(tReqS), Capacity = stiff ? "t = " + Mm(tst) : "none", Ratio = rSt, Steps = steps });
            }
        }
        // The list holds the checks in the order they were added, and BearingType01's checks come
        // before Bolt Spacing.
        return checks;
    }
}
