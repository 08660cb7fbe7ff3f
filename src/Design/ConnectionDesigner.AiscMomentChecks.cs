/*
 * Checks a bolted end-plate moment connection and returns a list of pass/fail checks, each with
 * its own calculation notes. MomentChecks first builds the bolt layout, then finds the tension in
 * each bolt row from the moment and axial force. Those row tensions feed the bolt, bearing and
 * plate-bending checks. The flange forces M/(d − tf) ± N/2 feed the weld, column-web,
 * continuity-plate and panel-zone checks. ContinuityWelds is called only from the continuity-plate
 * branch, and takes the plate force and plate sizes worked out there.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// The end-plate beam-to-column connection - AISC Design Guide 4 (Extended End-Plate
    /// Moment Connections), by the AISC 360-22 route: the bolts are checked from their tension
    /// (Table J3.2, with the combined check of §J3.7) and their shear; the plate and the column
    /// flange are checked for bearing and bending (§J3.11, Design Guide 4 §3); the flange welds
    /// are checked from the flange force - the §J4.1 local-yielding force, or the minimum of
    /// Design Guide 39 (0.60 × the flange's available yield strength); the column web from the
    /// panel zone and the local limits of §J10.
    /// </summary>
    public static partial class ConnectionDesigner
    {
        /// <summary>The checks of the bolt layout: the tension profile across the plate (the
        /// Design Guide 4 profile and neutral axis for a moment, the elastic bolt group for a net
        /// tension), the bolts and the plate either side of them, the flange welds, and the column
        /// web.</summary>
        private static System.Collections.Generic.List<DesignCheck> MomentChecks(Ctx x, ConnectionForces f)
        {
            var checks = new System.Collections.Generic.List<DesignCheck>();
            BeamConnection c = x.P;
            ShapeData b = x.B, col = x.C;
            // The layout is built before anything else. If it cannot be built, the method returns
            // an empty list, so no checks at all are reported for that connection.
            MomentLayout g = MomentPlateLayout(c, b, out string reason);
            if (reason != null) return checks;

            double mag = System.Math.Abs(f.M), tens = f.N, vert = System.Math.Abs(f.V);
            // y is measured from the beam's mid-depth, and the compression flange centre lies at
            // −h/2. For example, d = 400 and tf = 20 give h = 380 and ybar = −190. Rows above ybar
            // can carry tension.
            double h = b.H - b.Tf, ybar = -h / 2.0;            // compression flange = the AISC 13 centre
            int n = g.Bolts;
            // Σ n·y² for the elastic bolt group (used when all bolts are in tension)
            double sumE = 0;
            // Σ n·y² is taken about mid-depth. It is used only by the elastic-group formula just
            // below.
            foreach (BoltRow r in g.Rows) sumE += r.Z.Length * r.Y * r.Y;

            var t = new double[g.Rows.Count];                     // bolt tension per row
            var notes = new System.Collections.Generic.List<string>();
            bool allTension = true;
            for (int i = 0; i < g.Rows.Count; i++)
            {
                // Each bolt takes an equal share of N plus a share of M that grows linearly with
                // y. For example, N = 80000 N and n = 8 give 10000 N each. Take M = 20e6 N·mm with
                // rows of 2 at y = ±50 and ±100, so Σ = 50000 mm². The top row then gets 10000 +
                // 40000 = 50000 N and the bottom row 10000 − 40000 = −30000 N.
                t[i] = tens / n + mag * g.Rows[i].Y / sumE;
                // A single negative row tension means the plate is in contact and the elastic
                // model does not hold. The small tolerance keeps round-off near zero from
                // switching models. In the example above, the −30000 N row sends the calculation
                // to the rigid-plate branch.
                if (t[i] < -1e-9) allTension = false;
            }
            // otherwise the plate turns about the centre of the compression flange
            double O, sum = 0;
            if (allTension)
            {
                notes.Add($"Net tension with a small moment: no contact; the {n} bolts as an elastic group, T = N/n + M·y/Σy² (Σy² = {Num(sumE, 4)} mm²)");
            }
            else
            {
                // Only rows above the pivot enter the sum. Rows at or below the compression flange
                // centre are taken as carrying no tension.
                foreach (BoltRow r in g.Rows) if (r.Y > ybar) sum += r.Z.Length * System.Math.Pow(r.Y - ybar, 2);
                // Moments are taken about the compression flange centre. N acts at mid-depth, so
                // its lever arm is −ybar = h/2. Dividing by Σ n·(y − yc)² gives the tension per mm
                // of distance from the pivot.
                O = (mag + tens * -ybar) / sum;
                for (int i = 0; i < g.Rows.Count; i++)
                    t[i] = g.Rows[i].Y > ybar ? System.Math.Max(0, O * (g.Rows[i].Y - ybar)) : 0;
                notes.Add($"The plate turns about the centre of the compression flange, yc = −(d − tf)/2 = {Mm(ybar)}: each bolt T = k·(y − yc)");
                notes.Add($"M = {x.F.Moment(mag)}, N = {x.F.Force(tens)} (tension +); Σ n·(y − yc)² = {Num(sum, 4)} mm²; k = (M + N·(d − tf)/2) / Σ n·(y − yc)² = {Num(O, 4)} N/mm²");
            }
            // Only rows with positive tension are listed, so rows taken as carrying nothing do not
            // appear in the notes.
            for (int i = 0; i < g.Rows.Count; i++) if (t[i] > 0) notes.Add($"  row at y = {Mm(g.Rows[i].Y)} ({g.Rows[i].Z.Length} bolt{(g.Rows[i].Z.Length == 1 ? "" : "s")}): T = {x.F.Force(t[i])} each");

            // The governing bolt is the one in the row with the highest tension. If every row
            // carries zero, force stays 0 and the combined tension-shear check below is skipped.
            int high = 0;
            for (int i = 0; i < g.Rows.Count; i++) if (t[i] > t[high]) high = i;
            double force = t[high];

            // bolt shear: by the column flange the shear spreads over the bolts
            double sh = vert / n, ab = x.Ab, fnt = 0.75 * x.Fub;
            // The tension-profile notes are copied in front of the bolt data. This way the
            // bolt-tension check shows how T was derived.
            var ns = new System.Collections.Generic.List<string>(notes)
            {
                $"Bolt M{Num(c.BoltDiameter, 4)} {DescribedEnumConverter.Text(c.Grade)}: Ab = {Num(ab, 4)} mm², Fnt = 0.75·Fu = {Num(fnt, 4)} MPa (Table J3.2)",
                $"Rn = Fnt·Ab = {Num(fnt, 4)} × {Num(ab, 4)} (Eq. J3-1)"
            };
            checks.Add(Make(x, "Bolt tension", "§J3.6, Table J3.2",
                force, fnt * ab, 0.75, 2.0, ns, true));
            // Shear is spread evenly over all n bolts, whatever their row tension.
            checks.Add(Make(x, "Bolt shear", "§J3.6, Table J3.2",
                sh, x.Fnv * ab, 0.75, 2.0,
                new System.Collections.Generic.List<string> { $"V = {x.F.Force(vert)} shared by the {n} bolts: {x.F.Force(sh)} each", $"Rn = Fnv·Ab = {Num(x.Fnv, 4)} × {Num(ab, 4)}" }, true));
            // bolt tension together with shear - AISC 360-22 §J3.7: the tension capacity is reduced
            // by the shear it carries, Eq. (J3-3a) or (b):
            //   F'nt = 1.3·Fnt − (Fnt/(φ·Fnv))·frv  ≤  Fnt
            if (force > 0 && sh > 0)
            {
                // frv is the shear stress in the bolt, using the same per-bolt shear as the shear
                // check.
                double frv = sh / ab;
                // For ASD, Ω = 2.0 replaces 1/φ. The result is capped at Fnt. For example, with
                // Fnt = 620, Fnv = 372 and frv = 100 MPa, LRFD gives 806 − 620/279 × 100 ≈ 583.8
                // MPa. That is below Fnt, so it stands.
                double f2 = System.Math.Min(fnt, x.Asd
                    ? 1.3 * fnt - 2.0 * fnt / x.Fnv * frv                        // (J3-3b)
                    : 1.3 * fnt - fnt / (0.75 * x.Fnv) * frv);                  // (J3-3a)
                // The capacity is clamped at zero. A large shear can otherwise drive F'nt
                // negative.
                checks.Add(Make(x, "Bolt tension with shear", "§J3.7",
                    force, System.Math.Max(0, f2) * ab, 0.75, 2.0,
                    new System.Collections.Generic.List<string> { $"frv = V/Ab = {Num(frv, 4)} MPa; F'nt = 1.3·Fnt − {(x.Asd ? "Ω" : "Fnt/(φ·Fnv)")}·frv ≤ Fnt = {Num(f2, 4)} MPa (Eq. J3-3{(x.Asd ? "b" : "a")})", $"Rn = F'nt·Ab = {Num(f2, 4)} × {Num(ab, 4)}" }, true));
            }

            // bearing: the plate between the bolts and the edge, and the column flange
            double lcPlate = g.N / 2 - System.Math.Abs(g.Rows[g.Rows.Count - 1].Y) - x.Dh / 2;
            // lc is the clear distance from the last row's hole edge to the plate end, with the
            // plate of length g.N centred on mid-depth. Passing a very large lc to Bear lets the
            // other limit of the step note govern. The smaller of the two is kept.
            double plate = System.Math.Min(Bear(x, lcPlate, c.Thickness, c.Fu),
                Bear(x, 1e9, c.Thickness, c.Fu));
            // The column flange has no free edge along the bolt line, so only the 2.4·d·t·Fu limit
            // is used there.
            double flange = Bear(x, 1e9, col.Tf, x.FuC);
            // Bearing demand is the per-bolt shear, and it is checked against the weaker of the
            // plate and the column flange.
            double bearing = System.Math.Min(plate, flange);
            checks.Add(Make(x, "Bolt bearing (plate, column flange)", "§J3.11",
                sh, bearing, 0.75, 2.0,
                new System.Collections.Generic.List<string>
                {
                    $"Plate t = {Mm(c.Thickness)}: min(1.2·lc·t·Fu, 2.4·d·t·Fu) with lc = {Mm(lcPlate)} at the bottom bolt = {x.F.Force(plate)}",
                    $"Column flange tf = {Mm(col.Tf)}: 2.4·d·t·Fu = {x.F.Force(flange)}"
                }, true));

            // Both bending checks receive the full row-tension array t. The plate uses its own Fy
            // and thickness, and the column flange uses the column's.
            checks.Add(PlateBending(x, g, t, "End plate bending", c.Thickness, c.Fy, true));
            checks.Add(PlateBending(x, g, t, "Column flange bending", col.Tf, x.FyC, false));

            // the beam flange force M/(d − tf) ± N/2, against the flange's local-yielding
            // strength Rn = Fy·bf·tf (AISC 360-22 §J4.1)
            double flangeForce = System.Math.Max(0, mag / h + tens / 2);     // the tension flange
            // This value holds the compression flange force M/h − N/2. For example, M = 200e6
            // N·mm, h = 380 mm and N = 100000 N give 476316 N here, against 576316 N for the
            // tension flange.
            double tensionForce = System.Math.Max(0, mag / h - tens / 2);    // the compression flange, for the crippling check
            checks.Add(Make(x, "Beam flange force", "§J4.1(a)",
                flangeForce, x.FyB * b.B * b.Tf, 0.9, 1.67,
                new System.Collections.Generic.List<string>
                {
                    $"Ff = M/(d − tf) + N/2 = {x.F.Moment(mag)} / {Num(h, 4)} mm + {x.F.Force(tens / 2)} = {x.F.Force(flangeForce)}",
                    $"The flange in tension: Rn = Fy·bf·tf = {Num(x.FyB, 4)} × {Num(b.B, 4)} × {Num(b.Tf, 4)} (Eq. J4-1)"
                }, true));
            // With CJP flange welds, the weld check repeats the local-yielding demand and
            // capacity. Both checks therefore give the same ratio.
            if (c.FlangesCjp())
            {
                // AISC Table J2.5 footnote a: a CJP groove weld with matching filler metal loads with the
                // base metal, so its strength is the flange's Fy·bf·tf - the same as the local yielding,
                // and there is no minimum force (the weld is the flange, not a stiffener's attachment)
                checks.Add(Make(x, "Flange welds (CJP)", "Table J2.5",
                    flangeForce, x.FyB * b.B * b.Tf, 0.9, 1.67,
                    new System.Collections.Generic.List<string>
                    {
                        "Full-penetration (CJP) groove welds with matching filler metal: the strength is that of the base metal (AISC 360-22 Table J2.5, tension normal to the weld)",
                        $"The beam flange: Rn = Fy·bf·tf = {Num(x.FyB, 4)} × {Num(b.B, 4)} × {Num(b.Tf, 4)} (Eq. J4-1) for Ff = {x.F.Force(flangeForce)} – the weld develops the flange, so no minimum force applies"
                    }, true));
            }
            else
            {
                // Design Guide 39, the path Design Guide 4 names: the fillets on both faces of the flange
                // carry the end-plate force - the larger of the flange's local yielding and the minimum,
                // 0.60 × its available yield strength - over 2·bf − tw
                double wl = 2 * b.B - b.Tw, min = 0.6 * x.Avail(x.FyB * b.B * b.Tf, 0.9, 1.67), desg = System.Math.Max(flangeForce, min);
                // L = 2·bf − tw takes both faces of the flange, less the web. For example, bf =
                // 180 and tw = 8 give 352 mm. q is the force per mm of weld.
                double q = desg / wl;
                string fn = $"0.60 × {(x.Asd ? "Fy·bf·tf/1.67" : "0.90·Fy·bf·tf")} = 0.60 × {(x.Asd ? "" : "0.90 × ")}{Num(x.FyB, 4)} × {Num(b.B, 4)} × {Num(b.Tf, 4)}{(x.Asd ? " / 1.67" : "")} = {x.F.Force(min)}";
                checks.Add(WeldCheck(x, "Flange welds", q,
                    $"Design force: Fd = max(Ff, 0.60 × the flange's available yield strength) (Design Guide 39) = max({x.F.Force(flangeForce)}, {fn}) = {x.F.Force(desg)}{(desg > flangeForce ? " – the minimum governs" : "")}; fillets on both faces of the flange, L = 2·bf − tw = {Num(wl, 4)} mm: f = Fd/L = {Num(q, 4)} N/mm",
                    b.Tf, x.FuB, 2, "beam flange, a weld on each face", c.FlangeWeld, true));
            }

            // the beam web between the flanges
            double hw = b.H - 2 * b.Tf;
            // The full shear is shared by two fillets, one on each side of the web, each running
            // the clear depth d − 2tf.
            double qw = vert / (2 * hw);
            if (c.WebWeldKind == WeldKind.CJP)
            {
                // Table J2.5 footnote a: CJP with matching filler metal - the base metal's shear Fy/1.5 = 0.6·Fy
                checks.Add(Make(x, "Web welds (CJP)", "Table J2.5",
                    vert, 0.6 * x.FyB * b.Tw * hw, 1.0, 1.5,
                    new System.Collections.Generic.List<string>
                    {
                        "Full-penetration (CJP) groove weld with matching filler metal: the strength is that of the base metal (AISC 360-22 Table J2.5, shear: §J4.2)",
                        $"The beam web between the flanges in shear: Rn = 0.60·Fy·tw·h = 0.60 × {Num(x.FyB, 4)} × {Num(b.Tw, 4)} × {Num(hw, 4)} (Eq. J4-3), h = d − 2tf"
                    }, true));
            }
            else
            {
                checks.Add(WeldCheck(x, "Web welds", qw,
                    $"Two fillets along the web between the flanges, h = d − 2tf = {Num(hw, 4)} mm: f = V/(2h) = {Num(qw, 4)} N/mm",
                    b.Tw, x.FuB, 2, "beam web, a weld on each side", -1, false));
            }

            // The rib checks run only when the connection has flange or web ribs. They get the
            // same layout and row tensions.
            if (c.FlangeRibs > 0 || c.WebRibs > 0) checks.AddRange(RibChecks(x, g, t));

            // the column web
            double kc = System.Math.Max(col.C, col.Tf);                      // the K-distance / web fillet
            // The bearing length lb is the beam flange plus two weld legs plus two plate
            // thicknesses. Weld legs count as zero for CJP, and negative sizes are clamped to
            // zero. For example, tf = 15, w = 8 and tp = 20 give 71 mm.
            double av = b.Tf + 2 * (c.FlangesCjp() ? 0 : System.Math.Max(c.FlangeWeld, 0))
                                  + 2 * c.Thickness;                        // lb
            // The larger of the two flange forces is used for local yielding, so whichever flange
            // governs is covered.
            double ffc = System.Math.Max(flangeForce, tensionForce);
            // AISC 360-22 §J10.2 local web yielding: Rn = Fyw·tw·(5k + lb) - phi = 1.0
            double yld = col.Tw * x.FyC * (5 * kc + av);
            // §J10.3 web crippling (Eq. J10-4)
            double crip = 0.80 * col.Tw * col.Tw * (1 + 3 * (av / col.H) * System.Math.Pow(col.Tw / col.Tf, 1.5)) * System.Math.Sqrt(200000 * x.FyC * col.Tf / col.Tw);
            // These available strengths are used only in the continuity-plate branch, to find what
            // the web can take on its own.
            double avy = x.Avail(yld, 1.0, 1.5), avc = x.Avail(crip, 0.75, 2.0);

            if (!c.ContinuityPlates)
            {
                checks.Add(Make(x, "Column web local yielding", "§J10.2",
                    ffc, yld, 1.0, 1.5,
                    new System.Collections.Generic.List<string>
                    {
                        $"The flange force Ff = {x.F.Force(ffc)} spread over lb = tf + 2w + 2tp = {Mm(av)} (Design Guide 4)",
                        $"Rn = Fy·tw·(5k + lb) = {Num(x.FyC, 4)} × {Num(col.Tw, 4)} × (5 × {Num(kc, 4)} + {Num(av, 4)}) (Eq. J10-2, the force more than d from the column end)"
                    }, true));
                // Crippling is checked against the compression flange force only.
                checks.Add(Make(x, "Column web crippling", "§J10.3", tensionForce, crip, 0.75, 2.0,
                    new System.Collections.Generic.List<string>
                    {
                        $"The compression flange force Fc = M/(d − tf) − N/2 = {x.F.Force(tensionForce)}",
                        $"Rn = 0.80·tw²·[1 + 3(lb/d)(tw/tf)^1.5]·√(E·Fy·tf/tw) (Eq. J10-4, Qf = 1)"
                    }, true));
            }
            else
            {
                // Design Guide 4's equation: two plates filling between the column flanges, clipped
                // 20 mm from the flange-web corners, carry the part of the flange force the web won't
                double ps = c.ContinuityThickness;
                // Each plate's width runs from the web face to the flange tip, less the 20 mm
                // clip. For example, bf = 300 and tw = 10 give 125 mm.
                double pb = col.B / 2 - col.Tw / 2 - 20;
                double asp = 2 * pb * ps;
                // The plates carry only what exceeds the weaker of the web's yielding and
                // crippling strengths. If the web suffices, wf is zero.
                double wf = System.Math.Max(0, ffc - System.Math.Min(avy, avc));
                double cap = x.FyC * asp;
                var plateNotes = new System.Collections.Generic.List<string>
                {
                    $"Ff = {x.F.Force(ffc)}; the column web alone: yielding {x.F.Force(avy)}, crippling {x.F.Force(avc)} (J10.2, J10.3) → the plates take {x.F.Force(wf)}",
                    $"Two plates {Num(pb, 4)} × {Num(ps, 4)} mm (bf/2 − tw/2 − 20 mm clip): As = {Num(asp, 4)} mm²; Rn = Fy·As = {Num(x.FyC, 4)} × {Num(asp, 4)} (Eq. J4-1, the plates of the column's steel)"
                };
                checks.Add(Make(x, "Continuity plates", "§J10.7, §J10.8", wf, cap, 0.9, 1.67, plateNotes, true));
                // AISC 360-22 §J10.8 proportions: t at least half the beam flange thickness and b/16;
                // b + tw/2 at least a third of the beam flange width (bfb/3)
                double tMin = System.Math.Max(b.Tf / 2, pb / 16), bMin = b.B / 3 - col.Tw / 2;
                // The ratio is the larger of the two shortfalls, so a value above 1 means one
                // dimension is too small. The Max(1, pb) keeps a tiny or negative width from
                // dividing by near zero.
                checks.Add(new DesignCheck
                {
                    Name = "Continuity plates: size", Clause = "AISC 360-22 §J10.8",
                    Demand = $"t = {Mm(ps)}, b = {Mm(pb)}", Capacity = $"t ≥ {Mm(tMin)}, b ≥ {Mm(bMin)}",
                    Ratio = System.Math.Max(tMin / ps, bMin / System.Math.Max(1, pb)),
                    Steps = new System.Collections.Generic.List<string> { $"t ≥ max(tfb/2, b/16) = {Mm(tMin)}; b + tw/2 ≥ bfb/3 → b ≥ {Mm(bMin)}" }
                });
                // The plate welds are checked only when a weld size is given. They are sized from
                // the plate force and plate dimensions found above.
                if (c.ContinuityWeld > 0) checks.AddRange(ContinuityWelds(x, wf, asp, pb));
            }

            // column panel zone shear - AISC 360-22 §J10.6: one beam on the joint takes the flange
            // force Ff, the column's own shear left out - conservative; Rn = 0.6·Fy·dc·(tw + td)
            // (Eq. J10-9, Pr ≤ 0.4Pc), td the doubler plate, 0 when absent
            double dp = c.DoublerThickness;                                     // td, 0 when absent
            // A doubler adds its thickness to the web's. For example, Fy = 345, dc = 300, tw = 10
            // and td = 0 give 621000 N.
            double pzD = 0.6 * x.FyC * col.H * (col.Tw + dp);                   // dc·(tw + td)
            // The demand here is the tension flange force alone, not the larger of the two flange
            // forces used for the web.
            checks.Add(Make(x, "Column panel zone shear", "§J10.6",
                flangeForce, pzD, 0.9, 1.67,
                new System.Collections.Generic.List<string>
                {
                    $"One beam on the column: the panel zone takes the flange force Ff = {x.F.Force(flangeForce)} (the column's own shear left out: conservative)",
                    $"Rn = 0.60·Fy·dc·(tw + td) = 0.60 × {Num(x.FyC, 4)} × {Num(col.H, 4)} × ({Num(col.Tw, 4)} + {Num(dp, 4)}) (Eq. J10-9, Pr ≤ 0.4Pc)" + (dp > 0 ? "; td: the doubler plate" : "")
                }, true));
            return checks;
        }

        /// <summary>Welding the continuity plates to the column - AISC Design Guide 4 checks this
        /// (Design Guide 39 too): the plates' force is carried over a length of 4·b by the
        /// flange fillets, and over a length of 4·(dc − 2·tf − 40 mm) by the web fillets. The design
        /// force is the larger of the plates' force and 0.6·their available yield strength - same
        /// rule as the flange weld.</summary>
        private static System.Collections.Generic.List<DesignCheck> ContinuityWelds(Ctx x, double need, double ast, double bst)
        {
            BeamConnection c = x.P;
            ShapeData col = x.C;
            // Design Guide 39: the weld carries the plates' force, at least 0.6 × the plates'
            // available yield strength
            double min = 0.6 * x.Avail(x.FyC * ast, 0.9, 1.67), force = System.Math.Max(need, min);
            string rule = $"Design force Fd = max(the plates' force, 0.60 × their available yield strength) (Design Guide 39) = max({x.F.Force(need)}, 0.60 × {(x.Asd ? "Fy·As/1.67" : "0.90·Fy·As")} = {x.F.Force(min)}) = {x.F.Force(force)}{(force > need ? " – the minimum governs" : "")}";
            // Two plates each have fillets on both faces along width b, giving four lengths of b.
            double lf = 4 * bst;                                   // two plates with fillets both sides
            // The web weld runs the clear web depth less the two 20 mm clips, on four faces. For
            // example, dc = 300 and tf = 15 give 4 × 230 = 920 mm. The Max keeps the length at
            // least 1 mm.
            double lw = 4 * System.Math.Max(1, col.H - 2 * col.Tf - 40);
            // Both welds take the same design force Fd but spread it over different lengths. Each
            // is checked against the base metal named in its description: the plate for the flange
            // weld, the column web for the web weld.
            return new System.Collections.Generic.List<DesignCheck>
            {
                WeldCheck(x, "Continuity plate welds to the column flange", force / lf,
                    $"{rule}; two plates, fillets on both faces, L = 4·b = {Num(lf, 4)} mm: f = Fd/L = {Num(force / lf, 4)} N/mm",
                    c.ContinuityThickness, x.FuC, 2, "the continuity plate", c.ContinuityWeld, true),
                WeldCheck(x, "Continuity plate welds to the column web", force / lw,
                    $"{rule}; two plates, fillets on both faces along the web, L = 4·(dc − 2tf − 2 × 20) = {Num(lw, 4)} mm: f = Fd/L = {Num(force / lw, 4)} N/mm",
                    col.Tw, x.FuC, 4, "column web, two welds on each face", c.ContinuityWeld, false)
            };
        }
    }
}
