/*
 * Designs a beam's moment end plate under ECP 205-2001 allowable stresses and explains each result
 * as text steps. EcpEndPlate fixes the bolt grade, builds one shared EcpCtx, and for every
 * analysis result and force set takes the moment, shear and axial force at the connected end. For
 * an apex splice it resolves those forces onto the vertical plate. It then runs EcpChecks for each
 * combination, and finally reorders and groups the kept checks and writes the summary lines.
 * EcpCheckForces runs the same checks on given forces, BoltAs supplies the bolt tensile area, and
 * PlateWeld01 checks the beam-to-plate welds as one weld group.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLLAVIK.Frame3D.Design
{
    public static partial class ConnectionDesigner
    {
        /// <summary>The Fyb a bolt grade implies in this designer — the one its checks use (for the summary).</summary>
        public static double BoltFy(BoltGrade g) => BoltGrades.Fyb(g);

        /// <summary>
        /// Tensile stress area As (mm²) of a bolt of nominal diameter d: the table for M12 ... M36,
        /// ISO 898-1 π/4·(d − 0.9382p)² with the ISO metric coarse pitch for the other listed sizes,
        /// and 0.78·Ab for any other diameter. (out table) says whether the diameter was one of the
        /// table sizes; (note) is the text appended to the checks.
        /// </summary>
        public static double BoltAs(double d, out bool table) => BoltAs(d, out table, out _);
        /// <summary>
        /// Three tiers, each matched within 0.01 mm: the table, then the ISO formula, then 0.78·Ab.
        /// For d = 20 it returns 245 with table true and an empty note; d = 10 gives π/4·(10 −
        /// 0.9382·1.5)² ≈ 58.0; d = 25 falls through to 0.78·π·25²/4 ≈ 382.9.
        /// </summary>
        public static double BoltAs(double d, out bool table, out string note)
        {
            var sizes = new double[,] { { 12,84},{14,115},{16,157},{18,192},{20,245},{22,303},{24,353},{27,459},{30,561},{33,694},{36,817} };
            for (int i = 0; i < sizes.GetLength(0); i++)
                if (Math.Abs(d - sizes[i, 0]) < 0.01) { table=true; note=""; return sizes[i, 1]; }
            table=false;
            var coarse = new double[,] { { 8, 1.25 }, { 10, 1.5 }, { 39, 4 }, { 42, 4.5 }, { 45, 4.5 }, { 48, 5 }, { 52, 5 }, { 56, 5.5 }, { 60, 5.5 }, { 64, 6 } };
            for (int i = 0; i < coarse.GetLength(0); i++)
                if (Math.Abs(d - coarse[i, 0]) < 0.01) { double p = coarse[i, 1], areaNom = Math.PI / 4 * Math.Pow(d - 0.9382 * p, 2); note=$" (ISO 898-1: π/4·(d − 0.9382p)², p = {Num(p, 4)} mm)"; return areaNom; }
            note=" (0.78·Ab)";
            return 0.78 * Math.PI * d * d / 4;
        }
        static string Mm2(double v) => DesignFormat.Mm2(v);

        /// <summary>
        /// Force and moment text in the display units the context's formatter carries.
        /// </summary>
        static string Ff(EcpCtx x, double n) => x.F.Force(n);
        static string Mf(EcpCtx x, double nmm) => x.F.Moment(nmm);

        static void EcpEndPlate(DrawingModel model, ConnectionDesign d, List<AnalysisResult> sets,
            Member beam, Node n, ShapeData sh, ShapeData col, Material cm, double scale, UnitSystem u)
        {
            // P may be replaced below by a clone, so the connection's own grade is never
            // overwritten; every check below reads this local P.
            var P = d.Connection;
            // a grade the code does not list: designed with the code's default grade
            if (!BoltGrades.Allowed(P.Grade, SteelDesignCode.Ecp205_2001))
            {
                // Kept so the note can name the grade as entered, after P.Grade is replaced.
                BoltGrade asSet = P.Grade;
                P = P.Clone();
                P.Grade = BoltGrades.Default(SteelDesignCode.Ecp205_2001);
                d.Notes.Add($"The bolt grade {BoltGrades.Short(asSet)} is not an ECP 205-2001 grade: designed with {BoltGrades.Short(P.Grade)} (Connections → Grade).");
            }
            // The grade decides which clause heads the result and is passed to the checks through
            // x.P.
            bool hsb = BoltGrades.IsHsb(P.Grade);
            d.Code = "ECP 205-2001 (ASD), " + (hsb ? "§4-19-3" : "§4-19-2");
            // Without a column material, 240 and 360 are used as the column's Fy and Fu.
            var x = new EcpCtx { P = P, B = sh, C = col, FyC = cm != null ? SteelMaterial.Of(cm).Fy : 240, FuC = cm != null ? SteelMaterial.Of(cm).Fu : 360, F = new DesignFormat(DisplayUnits.Shown) };
            double maxM = 0; string who = "";
            foreach (var r in sets)
            foreach (var f in MemberForces.AllFrom(r, beam, u))
            {
                // The diagram station at the connected node: the first one if the node is the
                // beam's N1, otherwise the last.
                int k = n == beam.N1 ? 0 : f.X.Count - 1;      // nearest end diagram value
                if (k < 0) continue;
                var combo = r.Loads?.Combination;
                bool ii = Ecp2001Designer.CaseII(model, combo);
                // Inc and Gamma are rewritten for every combination before EcpChecks reads them,
                // so the context carries only the current combination's values.
                x.Inc = ii ? 1.2 : 1; x.Gamma = P.SlipKind == SlipStructure.Dynamic ? (ii ? 1.35 : 1.6) : (ii ? 1.05 : 1.25);
                // Only V is made positive here; M keeps its sign, which decides the tension
                // flange, and N keeps its sign too.
                double M = f.M[k] * scale, V = Math.Abs(f.V[k]) * scale, N = f.N[k] * scale;
                if (d.Apex) // both beams' plates are vertical: the beam's N and V are resolved into
                {           // the force normal to the plate and the shear along it
                    // The cosine is capped at 1 so that rounding cannot send Acos out of its
                    // domain; PlateCos = 0.9962 gives α ≈ 5°.
                    double a = Math.Acos(Math.Min(1, d.PlateCos)) * 180 / Math.PI;
                    // The signed shear is resolved here, not |V|, so the direction of the beam's
                    // shear reaches the plate forces.
                    PlateForces(beam, n, N, f.V[k] * scale, out double nPerp, out double vPlate);
                    x.AppliedNote = $" (on the vertical plate, from the beam's N = {x.F.Force(N)}, V = {x.F.Force(f.V[k] * scale)} at α = {Num(a, 3)}°)";
                    N = nPerp; V = Math.Abs(vPlate);
                }
                // Records the largest |M| and its combination for the summary line below.
                if (Math.Abs(M) > maxM) { maxM = Math.Abs(M); who = f.Combination; }
                foreach (var c in EcpChecks(x, M, V, N, ii)) { c.Combination = f.Combination; d.Keep(c); }
            }
            // group the checks, plate checks before column ones
            string[] order = { "Bolt Tension", "Bolt Shear (Slip)", "Bolt Tension and Shear", "Bolt Bearing", "Bolt Spacing",
                "Plate Bending", "Plate Compression", "Rib Strength", "Plate Weld", "Web Crippling", "Flange Bending", "Panel Zone", "Column Stiffeners" };
            var inOrder = new List<DesignCheck>();
            foreach (var nm in order) inOrder.AddRange(d.Checks.FindAll(k => k.Name == nm));
            foreach (var c in d.Checks) if (!inOrder.Contains(c)) inOrder.Add(c);
            d.Checks.Clear(); d.Checks.AddRange(inOrder);
            // checks that do not depend on a member force
            foreach (var c in d.Checks)
                if (c.Name == "Bolt Spacing" || c.Name == "Web Crippling" || c.Name == "Flange Bending"
                    || (c.Name == "Column Stiffeners" && !P.ContinuityPlates)) c.Combination = "—";
            // The order of the tests matters: "Plate Weld" is caught before the
            // StartsWith("Plate") test, so it goes to Welds rather than End Plate.
            foreach (var c in d.Checks) c.Group = c.Name.StartsWith("Bolt") ? "Bolts" : c.Name == "Plate Weld" ? "Welds" : c.Name.StartsWith("Plate") ? "End Plate" : c.Name.StartsWith("Rib") ? "Ribs" : "Column";
            // the plate: its own size and its bolts
            var L = MomentPlateLayout(P, sh, out _);
            if (d.Apex)
            {
                double alpha = Math.Acos(Math.Min(1, d.PlateCos)) * 180 / Math.PI;
                d.Info.Add($"Beam {beam.Id} ({d.BeamSection?.Name}) to beam {d.Partner.Id} at node {n.Id}: two end plates bolted together (apex / splice), no column");
                d.Info.Add(alpha <= 0.05 ? "Level beam: the plate is square to it (its own N and V)"
                    : $"Vertical plate: the beam slopes α = {Num(alpha, 3)}°, so on the plate it is d/cos α = {Num(sh.H, 4)} mm deep (flanges tf/cos α = {Num(sh.Tf, 4)} mm); its N and V are resolved into the force normal to the plate and the vertical shear");
            }
            else d.Info.Add($"Beam {beam.Id} ({d.BeamSection?.Name}) to the flange of column {d.Column.Id} ({d.ColumnSection?.Name}) at node {n.Id}");
            // The extensions are edge minus half depth: with Top = 300 and H = 400 the plate
            // reaches 100 mm above the flange. Bottom is negative, hence −H/2 − Bottom.
            d.Info.Add($"Moment end plate h × B × t = {Num(L.N, 4)} × {Num(L.B, 4)} × {Num(P.Thickness, 4)} mm, Fy = {Num(P.Fy, 4)} MPa, extended {Num(L.Top - sh.H / 2, 4)} mm above and {Num(-sh.H / 2 - L.Bottom, 4)} mm below the flanges; {L.Bolts} × M{Num(P.BoltDiameter, 4)} {DescribedEnumConverter.Text(P.Grade)} pretensioned, μ = {Num(P.SlipFactor, 4)}" +
                (P.FlangeRibs > 0 ? $"; {P.FlangeRibs} rib(s) {Num(P.RibLength,4)} × {Num(P.RibThickness,4)} mm on the {(L.RibTop && L.RibBottom ? "top and bottom extensions" : L.RibTop ? "top extension" : L.RibBottom ? "bottom extension" : "(none: no extension)")}{(d.Apex ? " of both beams' end plates" : "")}" : ""));
            d.Info.Add($"Largest end moment {x.F.Moment(maxM)} ({who}); each combination takes its own sign: M < 0 (hogging) the top flange in tension, M > 0 the bottom");
            d.Notes.Add("ECP 205-2001, Chapter 4 (§4-19-3): the stress of M and N on the whole contact area, f = N/A + M·y/I (A = B·h, I = B·h³/12), gives the force of each tension row (its strip of the plate down to the neutral axis); prying by the four-bolt T-stub (Eq. 4-29) is added; Case II (wind or earthquake) takes the allowable stresses × 1.2 and the slip γ of Case II.");
            d.Notes.Add(d.Apex ? "Not checked: the welds of the ribs to the beam flange. Both beams have the same end plate and stiffeners (bolts, thickness, ribs): the checks hold for each."
                : "Not checked: the welds of the ribs to the beam flange, the column stiffener and doubler welds.");
        }

        /// <summary>
        /// The ECP 205-2001 limit states of one moment end plate, given its moment, shear and axial
        /// force (the same checks the design runs per load combination, exposed for a test
        /// drawing that has no analysis).
        /// </summary>
        public static List<DesignCheck> EcpCheckForces(BeamConnection bc, ShapeData beam, ShapeData col, double fyCol, double M, double V, double N, bool caseII)
        {
            // Formats with a fresh UnitSystem rather than the displayed units, and uses the same
            // Inc and Gamma rules as the design loop.
            var x = new EcpCtx { P = bc, B = beam, C = col, FyC = fyCol, F = new DesignFormat(new UnitSystem()),
                Inc = caseII ? 1.2 : 1, Gamma = bc.SlipKind == SlipStructure.Dynamic ? (caseII ? 1.35 : 1.6) : (caseII ? 1.05 : 1.25) };
            return EcpChecks(x, M, System.Math.Abs(V), N, caseII);
        }

        /// <summary>
        /// The welds of the beam to the end plate as one weld group (flanges, web, flange ribs and web
        /// stiffeners): A = Σ s·L and I about its centroid, the tension f = N/A + M·y/I at the farthest
        /// weld on the tension side, the shear on the welds parallel to it and the combined stress
        /// against 1.1·Fw. Fw = 0.2·Fu (× 1.2 in Case II), or 0.7 × 0.4·Fu for the design-strength
        /// method (Eqs. 9.7/9.8). All shown as calculation steps.
        /// </summary>
        static DesignCheck PlateWeld01(EcpCtx x, MomentLayout L, double M, double V, double N, bool topT, string applied, bool lrfd07 = false)
        {
            var P = x.P;
            var B = x.B;
            // web is the clear depth between the flanges, the length of the web weld.
            double H = B.H, b = B.B, tf = B.Tf, tw = B.Tw, web = H - 2*tf;
            double ti = P.RibThickness, lr = P.RibWeld;
            bool fCjp = P.FlangesCjp(), wCjp = P.WebWeldKind == WeldKind.CJP;
            // A CJP weld is given the thickness of the part it joins as its size s.
            double foldFlange = fCjp ? tf : P.FlangeWeld, foldWeb = wCjp ? tw : P.Weld;
            // (group, weld size s, length, parallel to the shear, y from the beam's mid-depth, z)
            var lines = new List<(string G, double s, double l, bool P, double y, double f)>();
            foreach (double sg in new double[]{-1, 1}){
                // A CJP flange is one line at mid-thickness. Fillets give an outer line over the
                // full width and two inner lines of (b − tw)/2 centred at ±(tw/2 + (b − tw)/4);
                // with b = 200 and tw = 10 these are 95 mm long at z = ±52.5.
                if (fCjp) lines.Add(("Flange", foldFlange, b, false, sg*(H/2 - tf/2), 0));
                else {
                    lines.Add(("Flange", foldFlange, b, false, sg*(H/2), 0));
                    foreach (double sign in new double[]{-1, 1}) lines.Add(("Flange", foldFlange, (b-tw)/2, false, sg*(H/2 - tf), sign*(tw/2 + (b-tw)/4)));
                }
            }
            if (wCjp) lines.Add(("Web", foldWeb, web, true, 0, 0));
            else foreach (double sign in new double[]{-1, 1}) lines.Add(("Web", foldWeb, web, true, 0, sign*tw/2));
            if (lr > 0 && ti > 0) {
                foreach (double zi in L.FlangeRibZ) {
                    // A rib weld runs the full extension (Top − H/2), is centred halfway along it,
                    // and lies on both faces of the rib at zi ± ti/2.
                    if (L.RibTop){ double ll = L.Top - H/2; foreach (double sg in new double[]{-1, 1}) lines.Add(("Rib", lr, ll, true, H/2 + ll/2, zi + sg*ti/2)); }
                    if (L.RibBottom){ double ll = -H/2 - L.Bottom; foreach (double sg in new double[]{-1, 1}) lines.Add(("Rib", lr, ll, true, -H/2 - ll/2, zi + sg*ti/2)); }
                }
                foreach (double yi in L.WebRibY){
                    // Web stiffener welds run from the web face to the plate edge and lie across
                    // the shear, with one on each face of the stiffener on both sides of the web.
                    double laf = L.B/2 - tw/2;
                    foreach (double sg in new double[]{-1, 1}) foreach (double side in new double[]{-1, 1}) lines.Add(("Web stiffener", lr, laf, false, yi + side*ti/2, sg*(tw/2 + laf/2)));
                }
            }
            double A = 0, P_ = 0, ycA = 0;
            // A is the total throat area and ycA its first moment about mid-depth; P_ sums only
            // the parallel welds and is the area used in the shear check.
            foreach (var ln in lines){ double a2 = ln.s*ln.l; A += a2; ycA += a2*ln.y; if (ln.P) P_ += ln.s*ln.l; }
            // For a symmetric group yc is 0; ribs on one extension only move it toward that side.
            double yc = ycA / A;
            double I = 0;
            // The parallel-axis term is added for every weld; only parallel welds, which run
            // vertically, add their own s·l³/12, and horizontal welds are taken as lines.
            foreach (var ln in lines){ double a2 = ln.s*ln.l; I += a2*(ln.y - yc)*(ln.y - yc) + (ln.P ? ln.s*ln.l*Math.Pow(ln.l, 2)/12.0 : 0); }
            // ------- tension stress at a group (the top at its own top, the bottom at its own bottom)
            double dir = topT ? 1 : -1;
            // The farthest fibre of a group on the tension side, measured from the centroid;
            // vertical welds reach l/2 beyond their centre. A group with no welds gives −∞.
            Func<string, double> yAt = g => { double v = double.NegativeInfinity; foreach (var ln in lines) if (ln.G == g) v = Math.Max(v, dir*(ln.y - yc) + (ln.P ? ln.l/2 : 0)); return v; };
            // Compression is clamped to zero, so a weld under net compression never governs.
            Func<double, double> tension = yy => Math.Max(0, N/A + M*yy/I);
            // ------- allowable weld stress
            double inc = x.Inc;
            // Case II raises only the allowable-stress value; the design-strength value 0.28·Fu
            // (0.7 × 0.4·Fu) ignores Inc.
            double wA = lrfd07 ? 0.28 * P.Fu : 0.2 * P.Fu * inc, wA7 = 1.1 * wA;
            string incf = inc > 1 ? " × 1.2" : "";
            var ORD = new[] { "Flange", "Web", "Rib", "Web stiffener" };
            Func<string,string> gname = g => g == "Flange" ? (fCjp ? "Flanges (CJP)" : "Flanges") : g == "Web" ? (wCjp ? "Web (CJP)" : "Web") : g == "Rib" ? "Flange stiffeners (ribs)" : "Web stiffeners";
            var steps = new List<string>{applied, "# Weld Area Properties", "| Weld | s (mm) | Length (mm) | A = s·L (mm²) |"};
            foreach (string g in ORD)
            {
                double len = 0, aw = 0, s1 = 0;
                foreach (var ln in lines) if (ln.G == g) { len += ln.l; aw += ln.s * ln.l; s1 = ln.s; }
                if (len > 0) steps.Add($"| {gname(g)} | {Num(s1, 4)}{(((g == "Flange" && fCjp) || (g == "Web" && wCjp)) ? " (= t)" : "")} | {Num(len, 4)} | {Num(aw, 4)} |");
            }
            steps.Add("  A = Σ s·L = " + Mm2(A) + (Math.Abs(yc) > 0.5 ? "; centroid y = " + Mm(yc) + " from the beam's mid-depth" : ""));
            steps.Add("  I = Σ A·y² = " + Num(I, 4) + " mm⁴");
            steps.Add(lrfd07 ? $"  Design strength: Fw = φ·0.4·Fu = 0.7 × 0.4·Fu = {Num(wA, 4)} MPa; combined 1.1·Fw = {Num(wA7, 4)} MPa (Eq. 9.7, 9.8, Fu of the plate)" : $"  Allowable: Fw = 0.2·Fu{incf} = {Num(wA, 4)} MPa; combined 1.1·Fw = {Num(wA7, 4)} MPa (§5.6.3.2, Fu of the plate)");
            double ratio = 0;
            // Each call also raises the running maximum ratio, so every ratio must be computed
            // before the result line is written.
            Func<double, double, double> r = (v, lim) => { ratio = Math.Max(ratio, v / lim); return v / lim; };
            // Rib welds are checked only if some rib weld lies on the tension side (the sign of
            // its y matches dir).
            bool rIn = lines.Exists(w => w.G == "Rib" && Math.Sign(w.y) == (int)dir);
            steps.Add("# Check Tension Stress");
            steps.Add("  f = N/A + M·y/I (the farthest point on the tension side, the " + (topT ? "top" : "bottom") + " flange)");
            foreach (string g in rIn ? new[] { "Flange", "Rib" } : new[] { "Flange" })
            {
                double yy = yAt(g), fT = tension(yy);
                steps.Add($"  {(g == "Flange" ? "Flange Weld" : "Rib Weld")} (y = {Num(yy, 4)}): f = {Num(fT, 4)} MPa; f/Fw = {Num(r(fT, wA), 3)}");
            }
            steps.Add("# Check Shear Stress");
            double qShear = P_ > 0 ? V / P_ : 0;
            steps.Add($"  Web{(lines.Exists(w => w.G == "Rib") ? " and Ribs" : "")} (parallel to Q): q = Q/Ay = {Num(qShear, 4)} MPa (Ay = {Mm2(P_)}); q/Fw = {Num(r(qShear, wA), 3)}");
            steps.Add("# Check Combined Stress (shear distributed on the whole section)");
            // The combined check spreads Q over the whole weld area, not just the parallel welds.
            double qMean = V / A; steps.Add("  q = Q/A = " + Num(qMean, 4) + " MPa; feq = √(f² + q²)");
            foreach (string g in rIn ? new[] { "Flange", "Rib" } : new[] { "Flange" })
            { double tt = tension(yAt(g)), feq = Math.Sqrt(tt*tt + qMean*qMean);
                steps.Add($"  {(g == "Flange" ? "Flange" : "Rib")}: f = {Num(tt, 4)} MPa; feq = {Num(feq, 4)} MPa; feq/(1.1·Fw) = {Num(r(feq, wA7), 3)}"); }
            steps.Add("# Ratio (Max = " + Num(ratio, 3) + ") → " + (ratio <= 1 ? "OK" : "not OK"));
            // The demand shown is the rib stress when tension-side ribs exist, otherwise the
            // flange stress; Ratio is the largest of all the step ratios.
            return new DesignCheck { Name = "Plate Weld", Clause = lrfd07 ? "§9.6.4.2" : "§5.6.3.2", Demand = "f = " + Num(tension(yAt(rIn ? "Rib" : "Flange")), 4) + " MPa",
                Capacity = "Fw = " + Num(wA, 4) + " MPa", Ratio = ratio, Steps = steps };
        }
    }
}
