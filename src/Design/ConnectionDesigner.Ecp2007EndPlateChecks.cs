/*
 * Builds the strength checks for an extended end-plate moment connection from one set of factored
 * forces. The sign of the moment picks which flange is in tension, and the plate layout supplies
 * the bolt rows. The row forces found first feed the prying, plate-bending and rib checks that
 * follow. Pretensioned bolts use a linear contact-stress model with prying and a separate shear
 * check; bearing-type bolts use a virtual section with a tension–shear interaction. Bearing,
 * spacing and the weld are checked for both bolt kinds, and the column checks run only when a
 * column section is present.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Strength checks of a <see cref="BeamConnection"/> — bolts, plates, welds and the column — each with a step-by-step derivation.
/// </summary>
public static partial class ConnectionDesigner
{
    // ——— Extended end plate (Eq. 8.27 – 8.32): bolts and local bending of the plate ———

    // Returns the checks of an extended end plate, each with a step-by-step derivation.
    private static List<DesignCheck> EcpChecks07(EcpCtx x, double Ms, double V, double N, double Pu)
    {
        // A zero moment counts as hogging, so the top edge is then the tension edge. From here on
        // only the magnitude M is used, and hogging carries which side is in tension.
        bool hogging = Ms <= 0;
        double M = Math.Abs(Ms);
        string flng = hogging ? "top flange (M < 0, hogging)" : "bottom flange (M > 0, sagging)";

        BeamConnection P = x.P;
        ShapeData B = x.B;                                             // the beam
        ShapeData C = x.C;                                             // the column (null when there is none)
        var c = new List<DesignCheck>();
        MomentLayout lay = MomentPlateLayout(P, B, out string reason);
        // When the layout cannot be formed, reason is set and an empty list is returned, so the
        // caller gets no checks rather than partial ones.
        if (reason != null) return c;

        bool hsb = BoltGrades.IsHsb(P.Grade);
        string head = $"# Factored Forces: M = {Mf(x, Ms)}, Q = {Ff(x, V)}, N = {Ff(x, Math.Abs(N))}{(N > 0 ? " (tension)" : N < 0 ? " (compression)" : "")}{x.AppliedNote}";
        double H = B.H, tf = B.Tf, wid = B.B, depth = H - tf;
        // ab is the shank area from the nominal diameter. It gives the bearing-type effective area
        // and the shear area when threads are excluded.
        double t = P.Thickness, fy = P.Fy, dd = P.BoltDiameter, ab = Math.PI * dd * dd / 4.0;
        int bolts = lay.Bolts;
        int ncol = 0;
        // ncol sets the plate width tributary to one bolt (w = B/ncol) and chooses between Eq.
        // 8.28 and Eq. 8.29 for the plate estimate.
        foreach (BoltRow rw in lay.Rows) ncol = Math.Max(ncol, rw.Z.Length);                      // bolts in the widest row

        double As = BoltAs(dd, out _, out string asNote);                                  // tensile stress area
        string gr = BoltGrades.Short(P.Grade), bolt = $"M{Num(dd, 4)} grade {gr}";
        // A grade shear factor above 0.22 gives a coefficient of 0.6, otherwise 0.5. The same test
        // labels the shear equation as 8.2 or 8.3.
        double fub = BoltGrades.Fub(P.Grade), alphaV = BoltGrades.ShearFactor01(P.Grade) > .22 ? .6 : .5;
        double atv = P.ThreadsExcluded ? ab : As;
        double phiRnv = .60 * alphaV * fub * atv;                                                       // φv·Rnv per bolt
        string shear = $"  φv·Rnv = 0.6 × {Num(alphaV, 4)}·Fub·{(P.ThreadsExcluded ? "Ab" : "As")} = {Ff(x, phiRnv)} (Eq. {(alphaV > .55 ? "8.2" : "8.3")}{(P.ThreadsExcluded ? ", threads excluded" : "")})";
        double a = lay.N;
        double bp = lay.B;
        double area = bp * a, inertia = bp * a * a * a / 12.0;
        // Setting f(z) = 0 gives z = h/2 + N·I/(A·M), then the result is clamped to [0, h].
        // Example: h = 400, B = 200, N = 0 gives z = 200 mm, the mid-height. With no moment the
        // whole plate is in tension when N > 0 (z = h) and none of it otherwise.
        double at = M > 1e-9 ? a / 2 + N * inertia / (area * M) : (N > 0 ? a : 0.0);
        at = Math.Max(0, Math.Min(a, at));
        // The stress is linear over the plate height and positive in tension, with z measured from
        // the tension edge. It serves both the neutral axis above and each row's strip below.
        Func<double, double> stress = z => N / area + M * (a / 2 - z) / inertia;
        // The bolt rows on the tension side of the neutral axis, z measured from the tension edge.
        var zs = new List<double>();
        var rowBolts = new List<int>();
        var tensionRows = new List<BoltRow>();
        foreach (BoltRow rw in lay.Rows)
        {
            // Row Y and lay.Top/Bottom lie on one vertical axis, so z is the row's distance from
            // whichever edge is in tension.
            double z = hogging ? lay.Top - rw.Y : rw.Y - lay.Bottom;
            // Rows at or past the neutral axis (within 1e-6 mm) take no tension and are left out.
            // With none left, the per-row arrays are empty and the row force defaults to zero.
            if (z >= at - 1e-6) continue;
            zs.Add(z); rowBolts.Add(rw.Z.Length); tensionRows.Add(rw);
        }
        // rows nearest the tension edge first; each row takes the strip of the stress diagram around it
        var ord = new List<int>();
        for (int i = 0; i < zs.Count; i++) ord.Add(i);
        // After the sort, ord[0] is the row nearest the tension edge, the outer row used by prying
        // and the rib.
        ord.Sort((i, j) => zs[i].CompareTo(zs[j]));
        int no = ord.Count;
        double[] boltForce = new double[no], lo = new double[no], hi = new double[no];
        for (int i = 0; i < no; i++)
        {
            // The strips are contiguous: each starts where the previous one ended and ends midway
            // to the next row. The last one ends at the neutral axis, so together they cover 0 to
            // zNA exactly once.
            lo[i] = i == 0 ? 0 : hi[i - 1];
            hi[i] = i + 1 < no ? (zs[ord[i]] + zs[ord[i + 1]]) / 2 : at;
            // The trapezoid of stress over the strip, times the plate width, is split over the
            // row's bolts. Example: B = 200 mm, 2 bolts, strip 0 → 50 mm, f = 100 and 60 MPa gives
            // 100 × 50 × 80 = 400000 N per bolt.
            boltForce[i] = bp / rowBolts[ord[i]] * (hi[i] - lo[i]) * (stress(lo[i]) + stress(hi[i])) / 2;         // the strip's resultant per bolt
        }
        double za = no > 0 ? zs[ord[0]] : 0;                 // the outer row's distance from the tension edge

        // ---- prying (Eq. 8.27): the tee stub at the tension flange ----
        double bq = hogging ? lay.Top - H / 2 : -H / 2 - lay.Bottom;
        // bq is read as the distance from the plate's tension edge to the tension flange's outer
        // face, which takes beam mid-height as y = 0 in layout coordinates. b is then measured
        // from the outer row to that face when the row sits in the extension. Otherwise it runs
        // past the flange thickness to the inner face.
        double leverA = za;
        double leverB = leverA < bq ? bq - leverA : leverA - (bq + tf);
        double widthPerBolt = bp / Math.Max(1, ncol);
        // The lever a is capped at 1.25·b only for a row inside the flange; a row in the extension
        // keeps its full distance.
        if (leverA >= bq) leverA = Math.Min(leverA, 1.25 * leverB);
        // The flange force γM/db is split evenly over four bolts. This value, not the strip
        // forces, drives the prying force and the plate moments.
        double flangeBoltForce = M / depth / 4d;                                                                // γM/(4·db)
        double kp = leverB > 0 && leverA > 0 ? widthPerBolt * Math.Pow(t, 4) / (30 * leverA * leverB * leverB * As) : 0;        // Kp
        double kg = leverB > 0 ? 3 * leverA / (4 * leverB) * (leverA / (4 * leverB) + 1) : 0;
        // A negative result (Kp above 0.5) is clipped to no prying. When a or b is not positive,
        // Kp and Kg are zero and so is P.
        double pry = kg + kp > 0 ? Math.Max(0, (.5 - kp) / (kg + kp) * flangeBoltForce) : 0;             // prying force P
        // rib starts as the outer row's force per bolt from the strip model. The bearing-type
        // branch replaces it with its highest bolt tension.
        double rib = no > 0 ? boltForce[0] : 0;
        if (hsb)
        {
            double frt = 0.70 * 0.8 * fub * As;
            var st = new List<string> { head, "# Bolt Properties", $"  {bolt} (pretensioned): As = {Mm2(As)}{asNote}, Fub = {Num(fub, 4)} MPa", "  φt·Rnt = 0.70 × 0.8·Fub·As = " + Ff(x, frt) + " (Eq. 8.32)", $"# Stress of the Contact Area from M and N (h × B = {Num(a, 4)} × {Num(bp, 4)} mm)", $"  Tension at the {flng}; z is measured from that edge of the plate", $"  A = B·h = {Mm2(area)}; I = B·h³/12 = {Num(inertia, 4)} mm⁴", $"  f(z) = N/A + M·(h/2 − z)/I (tension +): f = {Num(stress(0), 4)} MPa at the tension edge, {Num(stress(a), 4)} MPa at the other edge", "  Neutral axis (f = 0): zNA = h/2 + N·I/(A·M) = " + Mm(at), "# Bolt Forces (each row's strip of the plate down to the neutral axis, shared by its bolts)", $"| Row | z (mm) | Strip (mm) | f top / bottom (MPa) | F per bolt ({x.F.ForceName}) |" };
            double pr = 0;
            int pd = 0;
            // Writes one table line per tension row in strip order and keeps the largest per-bolt
            // force and its row. With no tension rows pr stays zero.
            for (int i = 0; i < ord.Count; i++) { st.Add($"| {i + 1} | {Num(zs[ord[i]], 4)} | {Num(lo[i], 4)} → {Num(hi[i], 4)} | {Num(stress(lo[i]), 4)} / {Num(stress(hi[i]), 4)} | {Num(x.F.ForceValue(boltForce[i]), 4)} |"); if (boltForce[i] > pr) { pr = boltForce[i]; pd = i; } }
            st.Add($"  Highest bolt tension: row {pd + 1}, (γT)ext,b,M = {Ff(x, pr)}"); st.Add("# Prying (Eq. 8.27: the tee stub at the tension flange)");
            st.Add($"  a = {Mm(leverA)}, b = {Mm(leverB)}, w = B/{Math.Max(1, ncol)} = {Mm(widthPerBolt)} (tributary to one bolt), tp = {Mm(t)}");
            st.Add($"  (γT)ext,b,M = γM/(4·db) = {Ff(x, flangeBoltForce)} (db = hb − tb = {Mm(depth)})");
            st.Add("  Kp = w·tp⁴/(30·a·b²·As) = " + Num(kp, 4) + "; Kg = (3a/4b)·(a/4b + 1) = " + Num(kg, 4));
            st.Add("  P = (0.5 − Kp)/(Kg + Kp)·(γT)ext,b,M = " + Ff(x, pry));
            // The demand is the highest row force plus the prying force, measured against the
            // pretensioned capacity 0.70 × 0.8·Fub·As.
            double tend = pr + pry, dr = tend / frt;
            st.Add($"# Ratio = (F + P) / (φt·Rnt) = ({Num(x.F.ForceValue(pr), 4)} + {Num(x.F.ForceValue(pry), 4)}) / {Num(x.F.ForceValue(frt), 4)} = {Num(dr, 3)} → {(dr <= 1 ? "OK" : "not OK")}");
            c.Add(new DesignCheck { Name = "Bolt Tension", Clause = "Eq. 8.27, 8.32", Demand = "F + P = " + Ff(x, tend), Capacity = "φt·Rnt = " + Ff(x, frt), Ratio = dr, Steps = st });

            // Shear is shared equally by every bolt of the layout, on both the tension and
            // compression sides.
            double shearPerBolt = V / bolts, shearRatio = shearPerBolt / phiRnv;
            c.Add(new DesignCheck
            {
                Name = "Bolt Shear", Clause = alphaV > .55 ? "Eq. 8.2" : "Eq. 8.3", Demand = "Q/n = " + Ff(x, shearPerBolt), Capacity = "φv·Rnv = " + Ff(x, phiRnv), Ratio = shearRatio,
                Steps = new List<string> { head, $"  {bolt}: Fub = {Num(fub, 4)} MPa, As = {Mm2(As)}, Ab = {Mm2(ab)}", shear, $"  Q/n = {Ff(x, shearPerBolt)} (n = {bolts} bolts)",
                    $"# Ratio = (Q/n) / (φv·Rnv) = {Num(x.F.ForceValue(shearPerBolt), 4)} / {Num(x.F.ForceValue(phiRnv), 4)} = {Num(shearRatio, 3)} → {(shearRatio <= 1 ? "OK" : "not OK")}" }
            });
        }
        else
        {
            // Bolts here act as areas of 0.7·Ab in a virtual section; the plate below the neutral
            // axis carries compression.
            double aEff = .70 * ab;                                                                 // Aeff = 0.7·Ab
            var rowY = new List<double>();
            var rowBoltCounts = new List<int>();
            // y is measured from the compression edge, the one opposite the tension edge chosen by
            // hogging, so it runs the other way from z above.
            foreach (BoltRow rw in lay.Rows) { rowY.Add(hogging ? rw.Y - lay.Bottom : lay.Top - rw.Y); rowBoltCounts.Add(rw.Z.Length); }         // each row's distance from the compression edge
            // firstMoment is the first moment of the compressed block minus that of the bolts beyond x. It
            // rises with x from a value no greater than zero at x = 0, so it changes sign at most
            // once.
            Func<double, double> firstMoment = xx => {                                                           // B·x²/2 − Σ n·Aeff·(y − x)
                double o = bp * xx * xx / 2;
                for (int i = 0; i < rowY.Count; i++) if (rowY[i] > xx) o -= rowBoltCounts[i] * aEff * (rowY[i] - xx);
                return o; };
            double xlo = 0, xhi = a;                                           // bisection for the neutral axis x
            // Two hundred halvings of [0, h] narrow far below a millimetre. If firstMoment stays
            // non-positive up to h, x converges to h.
            for (int it = 0; it < 200; it++) { double xm = (xlo + xhi) / 2;
                if (firstMoment(xm) > 0) xhi = xm; else xlo = xm; }
            double xNa = (xlo + xhi) / 2, iv = bp * xNa * xNa * xNa / 3;                    // Iv = B·x³/3 + Σ n·Aeff·(y − x)²
            double y1 = 0;
            // Only rows beyond x add to Iv. y1 keeps the farthest of them, which gives the
            // highest-stressed bolt; with no such rows y1 stays 0.
            for (int i = 0; i < rowY.Count; i++) if (rowY[i] > xNa) { iv += rowBoltCounts[i] * aEff * (rowY[i] - xNa) * (rowY[i] - xNa); y1 = Math.Max(y1, rowY[i]); }
            double tension = Math.Max(N, 0);                                  // compression bears by contact
            // Example: Aeff = 220 mm², M = 100e6 N·mm, y1 − x = 300 mm and Iv = 2e8 mm⁴ give 33000
            // N before the axial share. Here N does not move the neutral axis; a tensile N only
            // adds T/n.
            double rut = tension / bolts + aEff * M * (y1 - xNa) / iv;
            double ruv = V / bolts;
            double phiRnt = 0.70 * 0.66 * fub * As;
            // Example: ratios of 0.6 and 0.6 give 0.72, which is OK.
            double interaction = Math.Pow(rut / phiRnt, 2) + Math.Pow(ruv / phiRnv, 2);        // Eq. 8.6
            var stb = new List<string> { head, "# Bolt Properties", $"  {bolt} (snug-tight, bearing type): Fub = {Num(fub, 4)} MPa, Ab = {Mm2(ab)}, As = {Mm2(As)}{asNote}, Aeff = 0.7·Ab = {Mm2(aEff)}", "  φt·Rnt = 0.70 × 0.66·Fub·As = " + Ff(x, phiRnt) + " (Eq. 8.5)", shear, $"# Neutral Axis of the Virtual Section (h × B = {Num(a, 4)} × {Num(bp, 4)} mm)", $"  Tension at the {flng}; y is measured from the compression edge",
                "  B·x²/2 = Σ n·Aeff·(y − x) (the rows above x): x = " + Mm(xNa), "| Row | y (mm) | Bolts | y − x (mm) |" };
            for (int i = 0; i < rowY.Count; i++) if (rowY[i] > xNa) stb.Add($"| {i + 1} | {Num(rowY[i], 4)} | {rowBoltCounts[i]} | {Num(rowY[i] - xNa, 4)} |");
            stb.Add($"  Iv = B·x³/3 + Σ n·Aeff·(y − x)² = {Num(iv, 4)} mm⁴"); stb.Add("# Bolt Forces");
            stb.Add($"  Rut = {(tension > 0 ? "T/n + " : "")}Aeff·M·(y1 − x)/Iv = {Ff(x, rut)} (y1 = {Mm(y1)}{(N < 0 ? "; the compression N bears by contact" : "")})");
            stb.Add($"  Ruv = Q/n = {Ff(x, ruv)} (n = {bolts})");
            stb.Add($"# Ratio = (Rut/φt·Rnt)² + (Ruv/φv·Rnv)² = ({Num(x.F.ForceValue(rut), 4)}/{Num(x.F.ForceValue(phiRnt), 4)})² + ({Num(x.F.ForceValue(ruv), 4)}/{Num(x.F.ForceValue(phiRnv), 4)})² = {Num(interaction, 3)} → {(interaction <= 1 ? "OK" : "not OK")}");
            c.Add(new DesignCheck { Name = "Bolt Tension and Shear", Clause = "§8.5, Eq. 8.6", Demand = $"Rut = {Ff(x, rut)}, Ruv = {Ff(x, ruv)}", Capacity = $"φRnt = {Ff(x, phiRnt)}, φRnv = {Ff(x, phiRnv)}", Ratio = interaction, Steps = stb });
            // The rib check then uses this highest bolt tension.
            rib = rut;
        }

        // ---- bolt bearing (Eq. 8.4, Table 8.2) ----
        double e1 = double.PositiveInfinity;
        // e1 is the smallest distance from any row to the plate's top or bottom edge, and one
        // value serves all bolts.
        foreach (BoltRow rw in lay.Rows) e1 = Math.Min(e1, Math.Min(lay.Top - rw.Y, rw.Y - lay.Bottom));
        // Example: d = 20 mm and e1 = 55 mm is at least 2.5d = 50 but below 3d = 60, so α = 2.0.
        double alpha = e1 >= 3 * dd ? 2.4 : e1 >= 2.5 * dd ? 2.0 : e1 >= 2 * dd ? 1.6 : 1.2;
        // With a column, bearing uses the thinner of plate and column flange and the lower Fu of
        // the two; without one, only the plate.
        double tmin = C != null ? Math.Min(t, C.Tf) : t;
        double fu = C != null ? Math.Min(P.Fu, x.FuC) : P.Fu;
        double rbr = 0.7 * alpha * dd * tmin * fu;
        double qn = V / bolts, brr = qn / rbr;
        c.Add(new DesignCheck
        {
            Name = "Bolt Bearing", Clause = "Eq. 8.4, Table 8.2", Demand = "Q/n = " + Ff(x, qn), Capacity = "φbr·Rbr = " + Ff(x, rbr), Ratio = brr,
            Steps = new List<string> { head,
                $"  d = {Mm(dd)}, end distance e1 = {Mm(e1)} (to the top / bottom edge), t min = {Mm(tmin)} ({(C != null ? "plate or column flange" : "plate")}), Fu = {Num(fu, 4)} MPa",
                $"  α = {Num(alpha, 4)} (e1 ≥ {(alpha >= 2.4 ? "3d" : alpha >= 2 ? "2.5d" : alpha >= 1.6 ? "2d" : "1.5d")}, Table 8.2)",
                "  φbr·Rbr = 0.70·α·d·t min·Fu = " + Ff(x, rbr),
                "  Q/n = " + Ff(x, qn),
                $"# Ratio = (Q/n) / (φbr·Rbr) = {Num(x.F.ForceValue(qn), 4)} / {Num(x.F.ForceValue(rbr), 4)} = {Num(brr, 3)} → {(brr <= 1 ? "OK" : "not OK")}" }
        });

        // ---- bolt spacing (§8.4) ----
        double emin = 1.5 * dd, pmin = 3 * dd;
        double ev = double.PositiveInfinity, es = double.PositiveInfinity, prow = double.PositiveInfinity, gauge = double.PositiveInfinity;
        foreach (BoltRow rw in lay.Rows) ev = Math.Min(ev, Math.Min(lay.Top - rw.Y, rw.Y - lay.Bottom));
        // The side distance compares each bolt's z across the plate, taken from the plate
        // centreline, with half the width B.
        foreach (BoltRow rw in lay.Rows)
            foreach (double z in rw.Z) es = Math.Min(es, bp / 2 - Math.Abs(z));
        // Row pitch is taken between neighbouring entries of lay.Rows in list order, and the gauge
        // between neighbouring entries of each row's Z.
        for (int i = 1; i < lay.Rows.Count; i++) prow = Math.Min(prow, Math.Abs(lay.Rows[i - 1].Y - lay.Rows[i].Y));
        foreach (BoltRow rw in lay.Rows)
            for (int j = 1; j < rw.Z.Length; j++) gauge = Math.Min(gauge, Math.Abs(rw.Z[j] - rw.Z[j - 1]));
        // Example: d = 20 mm with e = 40 and p = 70 gives max(30/40, 60/70) = 0.857. One row of
        // single bolts leaves p infinite, so that term is 0.
        double emn = Math.Min(ev, es), pmn = Math.Min(prow, gauge), spr = Math.Max(emin / emn, pmin / pmn);
        c.Add(new DesignCheck
        {
            Name = "Bolt Spacing", Clause = "§8.4", Demand = "e = " + Mm(emn) + ", p = " + Mm(pmn), Capacity = Mm(emin) + ", " + Mm(pmin), Ratio = spr,
            Steps = new List<string> {
                $"# Bolt M{Num(dd, 4)}: emin = 1.5d = {Mm(emin)}; pmin = gmin = 3d = {Mm(pmin)}",
                "  Edge distances: to the top/bottom edge " + Mm(ev) + ", to the side " + Mm(es),
                "  Spacings: between the rows " + Mm(prow) + (double.IsInfinity(gauge) ? "" : ", in the row (gauge) " + Mm(gauge)),
                "# Ratio = max(emin / e, pmin / p) = " + Num(spr, 3) + " → " + (spr <= 1 ? "OK" : "not OK") }
        });

        // ---- plate bending (Eq. 8.28 – 8.31) ----
        if (hsb)
        {
            // The flange weld size s counts only for the default weld kind; any other kind counts
            // as zero.
            double s = P.FlangeWeldKind == default ? P.FlangeWeld : 0;
            double cpl = ncol > 2 ? 0.353 : 0.5;
            // This first estimate is only reported; the ratio comes from the moment method below.
            double tp0 = cpl * Math.Sqrt(M * (2 * leverB + 2 * s + tf) / (depth * widthPerBolt * fy));
            double m1 = pry * leverA;
            // M2 is the prying moment less the bolt force times b; whichever moment has the larger
            // magnitude governs.
            double m2 = pry * leverA - flangeBoltForce * leverB;
            double mp = Math.Max(Math.Abs(m1), Math.Abs(m2));
            double treq = Math.Sqrt(4 * mp / (widthPerBolt * fy));
            // The ratio is the square of the thickness ratio: tp,req = 18 mm and tp = 20 mm give
            // 0.81.
            double pbr = 4 * mp / (widthPerBolt * t * t * fy);
            c.Add(new DesignCheck
            {
                Name = "Plate Bending", Clause = "Eq. 8.28 – 8.31", Demand = "tp,req = " + Mm(treq), Capacity = "tp = " + Mm(t), Ratio = pbr,
                Steps = new List<string> { head,
                    "# First Estimate (Eq. " + (ncol > 2 ? "8.29" : "8.28") + ")",
                    $"  b = {Mm(leverB)}, s = {Mm(s)}, tb = {Mm(tf)}, db = hb − tb = {Mm(depth)}, w = {Mm(widthPerBolt)} (tributary to one bolt), Fy = {Num(fy, 4)} MPa",
                    $"  tp = {Num(cpl, 4)}·√[γM·(2b + 2s + tb)/(db·w·Fy)] = {Mm(tp0)}; used tp = {Mm(t)}",
                    "# Plate Moment (Eq. 8.30)",
                    $"  P = {Ff(x, pry)} (prying, see Bolt Tension), a = {Mm(leverA)}, (γT)ext,b,M = {Ff(x, flangeBoltForce)}",
                    "  M1 = P·a = " + Mf(x, m1),
                    "  M2 = P·a − (γT)ext,b,M·b = " + Mf(x, m2),
                    "  Mp = max(|M1|, |M2|) = " + Mf(x, mp),
                    "  tp,req = √[4·Mp/(w·Fy)] = " + Mm(treq) + " (Eq. 8.31)",
                    "# Ratio = (tp,req / tp)² = 4·Mp/(w·tp²·Fy) = " + Num(pbr, 3) + " → " + (pbr <= 1 ? "OK" : "not OK") }
            });
        }

        // ---- rib at the tension flange (§5.2, cantilever from the beam flange) ----
        bool ribOn = P.FlangeRibs > 0 && (hogging ? lay.RibTop : lay.RibBottom) && bq > 0 && P.RibThickness > 0 && P.RibLength > 0 && no > 0 && za < bq;
        // The rib is checked only with ribs on the tension side, a plate extending past the
        // flange, a sized rib and an outer row in the extension.
        if (ribOn)
        {
            // ord[0] picks the row nearest the tension edge, the row whose force rib holds in the
            // pretensioned case.
            BoltRow outer = tensionRows[ord[0]];
            double ts = P.RibThickness, rl = P.RibLength, e = leverB;
            int toRib = 0;
            foreach (double z in outer.Z)
            {
                double dz = double.PositiveInfinity;
                // dz is the clear distance from the bolt to the nearest rib face. With no rib
                // positions it stays infinite and no bolt goes to a rib.
                foreach (double rz in lay.FlangeRibZ) dz = Math.Min(dz, Math.Abs(z - rz) - ts / 2);
                // A bolt goes to the rib when the rib face is nearer than the flange, which is at
                // distance b.
                if (dz < leverB) toRib++;
            }
            int nrib = Math.Max(1, lay.FlangeRibZ.Length);
            // Bolts taken by ribs are shared evenly over all ribs, at least one. Example: 2 bolts
            // of 50000 N and 2 ribs give 50000 N per rib.
            double fr = toRib * rib / nrib;
            double S = ts * rl * rl / 6;
            // Bending uses 0.85·Fy; shear uses 0.85 × 0.6·Fy = 0.51·Fy.
            double fbc = 0.85 * fy, fvc = 0.51 * fy;
            double fb = fr * e / S, q = fr / (ts * rl), rr = Math.Max(fb / fbc, q / fvc);
            c.Add(new DesignCheck
            {
                Name = "Rib Strength", Clause = "§5, §5.2 (cantilever from the beam flange)", Demand = "fb = " + Num(fb, 4) + " MPa", Capacity = "φb·Fy = " + Num(fbc, 4) + " MPa", Ratio = rr,
                Steps = new List<string> { head, "# Force on the Rib",
                    $"  The outer row's bolts go to their nearest support (45°): {toRib} of {outer.Z.Length} to the rib{(lay.FlangeRibZ.Length > 1 ? "s" : "")}, the rest to the beam flange",
                    $"  Bolt force of row 1 = {Ff(x, rib)}; F = {toRib} × {Num(x.F.ForceValue(rib), 4)} / {nrib} = {Ff(x, fr)} per rib, at e = b = {Mm(e)} from the flange",
                    $"# Section (rib {Num(rl, 4)} × {Num(ts, 4)} mm along the beam)",
                    $"  ts = {Mm(ts)}, L = {Mm(rl)}, e = {Mm(e)}, Fy = {Num(fy, 4)} MPa",
                    "  S = ts·L²/6 = " + Num(S, 4) + " mm³; A = ts·L = " + Mm2(ts * rl),
                    $"  fb = F·e/S = {Num(fb, 4)} MPa; q = F/A = {Num(q, 4)} MPa",
                    $"  φb·Fy = 0.85·Fy = {Num(fbc, 4)} MPa; φv·0.6Fy = 0.85 × 0.6·Fy = {Num(fvc, 4)} MPa",
                    "# Ratio = max(fb/φb·Fy, q/φv·0.6Fy) = " + Num(rr, 3) + " → " + (rr <= 1 ? "OK" : "not OK") }
            });
        }

        // The weld check is added for both bolt kinds, with the unsigned moment and the tension
        // side.
        c.Add(PlateWeld01(x, lay, M, V, N, hogging, head, true));

        // ---- the column: flange, web, panel zone and stiffeners ----
        if (C != null)
        {
            // k, the web distance in Eq. 10.2, is taken as the column flange thickness.
            double tw = C.Tw, tfc = C.Tf, dc = C.H, k = tfc, fyc = x.FyC;
            double F = M / depth;
            // The bearing length along the column is the beam flange plus twice the plate
            // thickness.
            double nb = tf + 2 * t;
            // With continuity plates given, the three local checks report NaN ratios and the
            // outcome is carried by Column Stiffeners.
            bool cont = P.ContinuityPlates && P.ContinuityThickness > 0;
            string fline = $"  Flange force F = γM/db = {Ff(x, F)} (db = hb − tb = {Mm(depth)}); column tf = {Mm(tfc)}, tw = {Mm(tw)}, d = {Mm(dc)}, Fy = {Num(fyc, 4)} MPa";
            const string contNote = "# Continuity plates are provided: see Column Stiffeners";

            // 5.3125 = 0.85 × 6.25, which folds the resistance factor in.
            double flb = 5.3125 * tfc * tfc * fyc;
            double flr = F / flb;
            c.Add(new DesignCheck
            {
                Name = "Flange Local Bending", Clause = "Eq. 10.1", Demand = "F = " + Ff(x, F), Capacity = "φRn = " + Ff(x, flb), Ratio = cont ? double.NaN : flr,
                Steps = new List<string> { head, fline, "  φRn = 0.85 × 6.25·tf²·Fy = " + Ff(x, flb),
                    cont ? contNote : $"# Ratio = F / φRn = {Num(x.F.ForceValue(F), 4)} / {Num(x.F.ForceValue(flb), 4)} = {Num(flr, 3)} → {(flr <= 1 ? "OK" : "not OK: a pair of stiffeners")}" }
            });

            // Example: tw = 10, k = 15, N = 55 mm and Fy = 250 MPa give 0.95 × 130 × 250 × 10 =
            // 308750 N.
            double wly = 0.95 * (5 * k + nb) * fyc * tw;
            double wlr = F / wly;
            c.Add(new DesignCheck
            {
                Name = "Web Local Yielding", Clause = "Eq. 10.2", Demand = "F = " + Ff(x, F), Capacity = "φRn = " + Ff(x, wly), Ratio = cont ? double.NaN : wlr,
                Steps = new List<string> { head, fline, "  N = tb + 2·tp = " + Mm(nb) + "; k = tfc = " + Mm(k), "  φRn = 0.95·(5k + N)·Fy·tw = " + Ff(x, wly),
                    cont ? contNote : $"# Ratio = F / φRn = {Num(x.F.ForceValue(F), 4)} / {Num(x.F.ForceValue(wly), 4)} = {Num(wlr, 3)} → {(wlr <= 1 ? "OK" : "not OK: stiffeners")}" }
            });

            // 0.25389 = 0.70 × 0.3627. E07 is the modulus shown as E in the steps.
            double wcr = 0.25389 * tw * tw * (1 + 3 * (nb / dc) * Math.Pow(tw / tfc, 1.5)) * Math.Sqrt(E07 * fyc * tfc / tw);
            double wcRatio = F / wcr;
            c.Add(new DesignCheck
            {
                Name = "Web Crippling", Clause = "Eq. 10.4", Demand = "F = " + Ff(x, F), Capacity = "φRn = " + Ff(x, wcr), Ratio = cont ? double.NaN : wcRatio,
                Steps = new List<string> { head, fline, $"  N = tb + 2·tp = {Mm(nb)}; E = {Num(E07, 4)} MPa",
                    "  φRn = 0.70 × 0.3627·tw²·[1 + 3(N/d)(tw/tf)^1.5]·√(E·Fy·tf/tw) = " + Ff(x, wcr),
                    cont ? contNote : $"# Ratio = F / φRn = {Num(x.F.ForceValue(F), 4)} / {Num(x.F.ForceValue(wcr), 4)} = {Num(wcRatio, 3)} → {(wcRatio <= 1 ? "OK" : "not OK: stiffeners")}" }
            });

            // A doubler plate adds its thickness to the web thickness used for shear.
            double twp = tw + P.DoublerThickness;
            double py = fyc * C.A;
            double rv = 0.6 * fyc * dc * twp;
            // Above 0.4·Py the capacity is scaled by (1.4 − Pu/Py); Pu = 0.6·Py gives 0.8. With Py
            // zero no reduction applies.
            double red = py > 0 && Pu > 0.4 * py ? 1.4 - Pu / py : 1;
            double pz = 0.85 * rv * red;
            double pzr = F / pz;
            c.Add(new DesignCheck
            {
                Name = "Panel Zone", Clause = red < 1 ? "Eq. 10.11" : "Eq. 10.10", Demand = "ΣF = " + Ff(x, F), Capacity = "φRv = " + Ff(x, pz), Ratio = pzr,
                Steps = new List<string> { head, "  ΣF = γM/db = " + Ff(x, F) + " (the story shear left out)",
                    $"  dc = {Mm(dc)}, tw = {Mm(twp)}{(P.DoublerThickness > 0 ? $" (web {Mm(tw)} + doubler {Mm(P.DoublerThickness)})" : "")}, Fy = {Num(fyc, 4)} MPa; Pu = {Ff(x, Pu)}, Py = Fy·A = {Ff(x, py)}",
                    red < 1 ? "  Pu > 0.4·Py: φRv = 0.85 × 0.60·Fy·dc·tw·(1.4 − Pu/Py) = " + Ff(x, pz) : "  Pu ≤ 0.4·Py: φRv = 0.85 × 0.60·Fy·dc·tw = " + Ff(x, pz),
                    $"# Ratio = ΣF / φRv = {Num(x.F.ForceValue(F), 4)} / {Num(x.F.ForceValue(pz), 4)} = {Num(pzr, 3)} → {(pzr <= 1 ? "OK" : "not OK: a doubler plate")}" }
            });

            // Stiffeners are sized when plates are given or any local check fails; otherwise no
            // stiffener check appears.
            if (cont || flr > 1 || wlr > 1 || wcRatio > 1)
            {
                // bst is each stiffener's outstand, from the web face to the column flange tip.
                double bst = (C.B - tw) / 2;
                // This is the beam flange area beyond what the web carries over the bearing
                // length, never below zero.
                double areq = Math.Max(0, wid * tf - (tf + 2 * t + 5 * k) * tw);
                double tarea = areq / (2 * bst);
                double fyt = P.Fy / 98.0665;                                  // t/cm²
                // Example: bst = 100 mm and Fy = 2.5 t/cm² (245.17 MPa) give 100 × 1.581 / 25 =
                // 6.32 mm. The plate's Fy is used as the stiffener's.
                double tbuck = bst * Math.Sqrt(fyt) / 25;
                // The largest of area, buckling and half the beam flange thickness governs.
                double tsreq = Math.Max(Math.Max(tarea, tbuck), tf / 2);
                double tst = cont ? P.ContinuityThickness : 0;
                // Without plates the ratio repeats the worst local check, which is above 1
                // whenever this branch runs.
                double str = cont ? tsreq / tst : Math.Max(flr, Math.Max(wlr, wcRatio));
                // The width rule of Eq. 10.14 enters only the verdict text, not Ratio.
                bool wideOk = bst + tw / 2 >= wid / 3;
                var sts = new List<string> { head,
                    $"  bb = {Mm(wid)}, tb = {Mm(tf)} (beam flange), tp = {Mm(t)}, k = {Mm(k)}, tw = {Mm(tw)}, bc = {Mm(C.B)} (column), Fy = {Num(P.Fy, 4)} MPa (stiffener)" + (cont ? ", tst = " + Mm(tst) + " (given)" : ""),
                    $"  bst = (bc − tw)/2 = {Mm(bst)}; bst + tw/2 ≥ bb/3: {(wideOk ? "OK" : "not OK")} (Eq. 10.14)",
                    $"  Areq = bb·tb − (tb + 2tp + 5k)·tw = {Mm2(areq)}; t for the area = Areq/(2·bst) = {Mm(tarea)} (Eq. 10.16)",
                    $"  t ≥ tb/2 = {Mm(tf / 2)} (Eq. 10.15); t for buckling = bst·√Fy/25 = {Mm(tbuck)} (Eq. 10.17, Fy in t/cm²)",
                    "  treq = " + Mm(tsreq),
                    cont
                        ? $"# Ratio = treq / tst = {Num(tsreq, 4)} / {Num(tst, 4)} = {Num(str, 3)} → {(str <= 1 & wideOk ? "OK" : "not OK")}"
                        : $"# Not provided: add a pair of {Num(bst, 4)} × {Num(Math.Ceiling(tsreq), 4)} mm stiffeners at each beam flange (Column → Continuity plates)" };
                c.Add(new DesignCheck { Name = "Column Stiffeners", Clause = "Eq. 10.14 – 10.17", Demand = "t,req = " + Mm(tsreq), Capacity = cont ? "t = " + Mm(tst) : "none", Ratio = str, Steps = sts });
            }
        }
        // Checks come back in a fixed order: bolts, bearing, spacing, plate, rib, weld, then the
        // column. A check whose conditions are not met is simply absent.
        return c;
    }
}
