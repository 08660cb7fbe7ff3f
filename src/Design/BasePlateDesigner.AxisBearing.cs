/*
 * Checks the stiffener ribs of a column base plate and solves the bearing distribution along one
 * plate axis. Solve turns an axial force and a moment into a bearing block length Y, a bearing
 * pressure and per-line rod tensions. It picks one of several cases: concentric, small moment, net
 * tension, one rod line or several rod lines, and records each step as text. StiffenerChecks takes
 * the Bear results of both axes and a list of rod tensions. For each rib it finds whether bearing
 * or a rod gives the larger moment at the column face, then adds a moment-and-shear check, a
 * width-to-thickness check and a weld check. Forces are in N, lengths in mm and stresses in MPa,
 * as the step text states.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// Base plate design after AISC Design Guide 1: bearing distribution under axial load and
    /// moment, anchor-rod tension and stiffener rib checks.
    /// </summary>
    public static partial class BasePlateDesigner
    {
        /// <summary>
        /// Adds three checks for each loaded rib, in rib order: moment and shear, h/ts, then welds.
        /// Each rodT entry holds ro[0] (x), ro[1] (z) and ro[2] (the tension). A rib whose
        /// governing shear is zero adds no checks.
        /// </summary>
        private static System.Collections.Generic.List<DesignCheck> StiffenerChecks(Ctx c, Bear bx, Bear by, double fpA, System.Collections.Generic.List<double[]> rodT, bool hasMy)
        {
            System.Collections.Generic.List<DesignCheck> list = new System.Collections.Generic.List<DesignCheck>();
            SOLLAVIK.Frame3D.Model.BasePlate p = c.P;
            // h and t are the rib height and thickness, and every capacity below is per rib.
            double h = p.StiffenerHeight, t = p.StiffenerThickness, fy = c.Fy;
            // Each load patch has a plan rectangle X0..X1 by Z0..Z1 and a pressure Fp, so Fp times
            // an overlap area gives a force.
            System.Collections.Generic.List<Load> loads = Loads(c, bx, by, fpA, hasMy);
            // For each rib, the bearing load that gives the largest moment at the rib face governs.
            foreach (Rib rb in Ribs(c))
            {
                // vmax and mmax keep the patch with the largest moment at the face, not the
                // largest force; pt describes that patch for the steps.
                double vmax = 0, mmax = 0;
                string pt = "";
                foreach (Load l in loads)
                {
                    // Clips the patch to the rib's own tributary rectangle; a patch that misses it
                    // in either direction is skipped.
                    double a = System.Math.Max(rb.X0, l.X0), b = System.Math.Min(rb.X1, l.X1);
                    double za = System.Math.Max(rb.Z0, l.Z0), zb = System.Math.Min(rb.Z1, l.Z1);
                    if (b <= a || zb <= za) continue;
                    double area = (b - a) * (zb - za);
                    double along = rb.AlongX ? (a + b) / 2 : (za + zb) / 2;     // the load's centroid along the rib
                    double vseg = l.Fp * area;                                  // this part of its load on this rib
                    // The lever is the centroid's distance past the column face, clamped at zero.
                    // Example: a 100 × 50 mm overlap at 2 MPa gives 10 kN; with the centroid at
                    // 120 mm and the face at 40 mm, M = 10 kN × 80 mm = 0.8 kN·m.
                    double mseg = vseg * System.Math.Max(0, along - rb.Face);
                    // The comparison is strictly greater, so on a tie the earlier patch is kept,
                    // and a patch wholly inside the face never sets vmax.
                    if (mseg > mmax)
                    {
                        vmax = vseg; mmax = mseg;
                        pt = $"bearing {l.Text}, on the plate it carries {DesignFormat.Num(rb.X1 - rb.X0, 4)} × {DesignFormat.Num(rb.Z1 - rb.Z0, 4)} mm";
                    }
                }
                // A rib also takes the tension of each rod next to it (T × its lever).
                double mr = 0, myl = 0;
                // Lever is kept on the rib and read later for the demand text and the weld length,
                // so a rib that no rod reaches reports zero here.
                rb.Lever = 0;
                foreach (double[] ro in rodT)
                {
                    // rx is the rod's coordinate along the rib and rz its coordinate across it;
                    // az..bz is the rib's strip across its length.
                    double rx = rb.AlongX ? ro[0] : ro[1], rz = rb.AlongX ? ro[1] : ro[0];
                    double az = rb.AlongX ? rb.Z0 : rb.X0, bz = rb.AlongX ? rb.Z1 : rb.X1;
                    // Only rods in tension, beyond the column face and within the rib's strip
                    // (with a 1e-6 mm tolerance) load this rib.
                    if (ro[2] <= 0 || rx <= rb.Face || rz < az - 1e-6 || rz > bz + 1e-6) continue;
                    double mseg = ro[2] * (rx - rb.Face);
                    // As in the bearing search, only the rod with the largest T × lever counts;
                    // rod moments are not summed.
                    if (mseg > myl) { myl = mseg; mr = ro[2]; rb.Lever = rx - rb.Face; }
                }
                // Rod tension governs only when its moment is strictly larger, and then V and M
                // both come from that rod.
                bool byRod = myl > mmax;
                double v = byRod ? mr : vmax;
                double m = byRod ? myl : mmax;
                // A rib with neither bearing nor rod load gets no checks at all.
                if (v <= 0) continue;
                string demand = byRod ? $"the tension of the rod next to it, T = {c.F.Force(mr)} at {DesignFormat.Mm(rb.Lever)} from the column face" : pt;
                // Moment and shear capacity of the rib as a cantilever.
                double mCap, vCap;
                string mStep, vStep;
                switch (c.Code)
                {
                    case Code.Ecp01:
                        // This is an allowable moment on the elastic modulus ts·h²/6, scaled by
                        // c.Inc, with shear taken as 0.35·Fy over the full h·ts section.
                        mCap = 0.58 * fy * t * h * h / 6 * c.Inc;
                        vCap = 0.35 * fy * h * t * c.Inc;
                        mStep = $"Mall = 0.58·Fy·ts·h²/6{c.IncText} = {c.F.Moment(mCap)} (Eq. 2.22)";
                        vStep = $"Vall = 0.35·Fy·h·ts{c.IncText} = {c.F.Force(vCap)} (Eq. 2.2)";
                        break;
                    case Code.Ecp07:   // φb·Mp, Mp = ts·h²/4
                        // This uses the plastic modulus ts·h²/4 with φb = 0.85.
                        mCap = 0.85 * fy * t * h * h / 4;
                        vCap = 0.51 * fy * h * t;                      // φv·Vn, Vn = 0.6·Fy·h·ts
                        mStep = "φb·Mp = 0.85·Fy·ts·h²/4 = " + c.F.Moment(mCap);
                        vStep = "φv·Vn = 0.85 × 0.6·Fy·h·ts = " + c.F.Force(vCap);
                        break;
                    default:
                        // Mn = Fy·ts·h²/4, divided by Ω = 1.67 for ASD or multiplied by φ = 0.90
                        // for LRFD; Vn = 0.6·Fy·h·ts, with Ω = 1.50 or φ = 1.00. Example: Fy =
                        // 250, ts = 10, h = 200 gives Mn = 25 kN·m and Vn = 300 kN.
                        mCap = c.Asd ? fy * t * h * h / 4 / 1.67 : 0.9 * fy * t * h * h / 4;
                        vCap = c.Asd ? 0.6 * fy * h * t / 1.5 : 0.6 * fy * h * t;
                        mStep = c.Asd ? "Mn/Ω = Fy·ts·h²/4 / 1.67 = " + c.F.Moment(mCap) : "φMn = 0.90·Fy·ts·h²/4 = " + c.F.Moment(mCap);
                        vStep = c.Asd ? "Vn/Ω = 0.6·Fy·h·ts / 1.50 = " + c.F.Force(vCap) + " (shear yielding, as §J4.2)"
                                      : "φVn = 1.00 × 0.6·Fy·h·ts = " + c.F.Force(vCap) + " (shear yielding, as §J4.2)";
                        break;
                }
                // The ratio is the larger of M/Mcap and V/Vcap; moment and shear are not combined.
                list.Add(new DesignCheck { Name = "Stiffener: " + rb.Name, Clause = c.Cl("§F11, §J4.2 (rib as a cantilever)", "rib as a cantilever", "rib as a cantilever", "§2.6.5, §2.6.3 (rib as a cantilever)"),
                    Demand = "M = " + c.F.Moment(m) + ", V = " + c.F.Force(v),
                    Capacity = c.F.Moment(mCap) + ", " + c.F.Force(vCap),   // per rib
                    Ratio = System.Math.Max(m / mCap, v / vCap),
                    Steps = new System.Collections.Generic.List<string>
                        { $"{rb.Count} ribs {DesignFormat.Num(h, 4)} × {DesignFormat.Num(t, 4)} mm, {DesignFormat.Mm(rb.Lr)} from the column face to the plate edge",
                          "Load: " + demand,
                          "At the column face: V = " + c.F.Force(v) + ", M = " + c.F.Moment(m),
                          mStep, vStep,
                          "M/Mcap = " + DesignFormat.Num(m / mCap, 3) + ", V/Vcap = " + DesignFormat.Num(v / vCap, 3) } });
                // Rib outstand width ratio h/ts against the limit (AISC J10.8).
                double bLim = c.Code == Code.Ecp01 ? 21 / System.Math.Sqrt(fy / 100) : 0.56 * System.Math.Sqrt(200000 / fy);
                // bLim takes E = 200000 MPa, or for Ecp01 Fy divided by 100, which the step labels
                // as t/cm². Example: Fy = 250 gives 0.56√800 = 15.84, or 21/√2.5 = 13.28 for
                // Ecp01.
                list.Add(new DesignCheck { Name = "Stiffener h/ts (" + rb.Name + ")", Clause = c.Cl("§J10.8 (0.56√(E/Fy))", "outstand 0.56√(E/Fy)", "outstand 0.56√(E/Fy)", "Table 2.1 (welded outstand, 21/√Fy)"),
                    Demand = "h/ts = " + DesignFormat.Num(h / t, 4), Capacity = DesignFormat.Num(bLim, 4), Ratio = h / t / bLim,
                    Steps = new System.Collections.Generic.List<string>
                        { "h/ts = " + DesignFormat.Num(h, 4) + " / " + DesignFormat.Num(t, 4) + " = " + DesignFormat.Num(h / t, 4) + " ≤ " + (c.Code == Code.Ecp01 ? "21/√Fy = " + DesignFormat.Num(bLim, 4) + " (Fy in t/cm²)" : "0.56√(E/Fy) = " + DesignFormat.Num(bLim, 4)) + " (the free edge of the rib taken as an outstand – conservative)" } });
                // Rib-to-column welds: the bending force per unit length over two weld lines (2·h²/6)
                // combined with the shear; the weld to the base plate carries the shear alone.
                double fnBend = 3 * m / (h * h), fv = v / (2 * h);
                // fnBend = 3M/h² is M over the two weld lines' modulus 2·h²/6, in N/mm, and fv
                // spreads V over 2h. Example: M = 6 kN·m, V = 60 kN and h = 200 give fn = 450, fv
                // = 150, so f ≈ 474 N/mm.
                double fBending = System.Math.Sqrt(fnBend * fnBend + fv * fv);
                // pCol and pPl are capacities per unit length for the rib weld size, since the
                // ratios divide N/mm by them. true selects the column weld, false the plate weld,
                // and the out text feeds the steps.
                double pCol = WeldStrength(c, true, out string pnCol, p.StiffenerWeld), pPl = WeldStrength(c, false, out string pnPl, p.StiffenerWeld);
                // When a rod governs, the plate weld length counted is min(Lr, 2·Lever); otherwise
                // it is the whole rib length Lr. The floor of 1 mm keeps the division finite.
                // Example: Lr = 150 and Lever = 50 give 100 mm.
                double len = System.Math.Max(1, byRod ? System.Math.Min(rb.Lr, 2 * rb.Lever) : rb.Lr), fvPl = v / (2 * len);
                // Both welds report one ratio, the larger of the column-weld and plate-weld
                // ratios; Capacity shows only the weld size.
                list.Add(new DesignCheck { Name = "Stiffener welds (" + rb.Name + ")", Clause = c.Cl("§J2.4", "§10.3.2.5", "§9.6.4.2", "§5.6.3.2"),
                    Demand = "f = " + DesignFormat.Num(System.Math.Max(fBending, fvPl), 4) + " N/mm",
                    Capacity = "s = " + DesignFormat.Mm(p.StiffenerWeld), Ratio = System.Math.Max(fBending / pCol, fvPl / pPl),
                    Steps = new System.Collections.Generic.List<string>
                        { $"To the column, 2 × {DesignFormat.Mm(h)}: fn = M/(2·h²/6) = {DesignFormat.Num(fnBend, 4)} N/mm, fv = V/(2h) = {DesignFormat.Num(fv, 4)} N/mm → f = √(fn² + fv²) = {DesignFormat.Num(fBending, 4)} N/mm",
                          pnCol, $"To the plate, 2 × {DesignFormat.Mm(len)} (the rib length): f = V/(2·{DesignFormat.Num(len, 4)}) = {DesignFormat.Num(fvPl, 4)} N/mm", pnPl } });
            }            return list;
        }
        // ---------------- The distribution solver ----------------

        /// <summary>
        /// Solves the DG1 bearing distribution along one axis. P is the compression (+) or
        /// tension (negative) along the axis, M the moment about it (its magnitude is used).
        /// Gives the bearing block, the bearing pressure and the rod tensions.
        /// </summary>
        private static Bear Solve(Ctx c, Dir d, double P, double M, double fpA)
        {
            // Only the size of M matters here; the side in tension is set by the positive entries
            // of d.Pos.
            M = System.Math.Abs(M);
            // qmax is the bearing force per unit length along the axis when the full width W bears
            // at fpA.
            double qmax = fpA * d.W;               // N/mm, line bearing
            double L = d.L;
            int n = d.Pos.Length;
            Bear r = new Bear();
            r.RodT = new double[n];
            r.RodHow = new string[n];
            for (int j = 0; j < n; j++) r.RodHow[j] = "";
            // ax, wd and pos label the plate length, the width and the rod coordinate for this
            // axis, and are used only in the step text.
            string ax = d.Axis == "z" ? "N" : "B", wd = d.Axis == "z" ? "B" : "N", pos = d.Axis == "z" ? "x" : "z";
            System.Collections.Generic.List<string> steps = r.Steps;

            // concentric load – uniform bearing
            if (P > 0 && M <= 1e-6 * P * L)
            {
                // This case is reached when e = M/P is at most 1e-6·L: the whole length bears
                // evenly and no rod is loaded.
                r.Pure = true;
                r.Y = L; r.q = P / L; r.fp = P / (L * d.W);
                steps.Add("Concentric: fp = P/(B·N) = " + c.F.Force(P) + " / (" + DesignFormat.Num(d.W, 4) + " × " + DesignFormat.Num(L, 4) + ") = " + DesignFormat.Num(r.fp, 4) + " MPa");
                return r;
            }
            if (P > 0)
            {
                r.e = M / P;
                // ecrit is the largest eccentricity a block at qmax can balance. Example: L = 400,
                // P = 500 kN and qmax = 3000 N/mm give ecrit = 200 − 83.3 = 116.7 mm.
                r.ecrit = L / 2 - P / (2 * qmax);
                steps.Add("e = M/P = " + c.F.Moment(M) + " / " + c.F.Force(P) + " = " + DesignFormat.Mm(r.e) + "; qmax = fp,max·" + wd + " = " + DesignFormat.Num(fpA, 4) + " × " + DesignFormat.Num(d.W, 4) + " = " + DesignFormat.Num(qmax, 4) + " N/mm; ecrit = " + ax + "/2 − P/(2qmax) = " + DesignFormat.Mm(r.ecrit));
                if (r.e <= r.ecrit)
                {
                    // The block is centred on the load at e from the centre, so it ends 2e short
                    // of the far edge. Example: e = 50 gives Y = 300 and q = 1667 N/mm, which is
                    // below qmax.
                    r.Y = L - 2 * r.e;              // full-width block, uniform pressure
                    r.q = P / r.Y; r.fp = r.q / d.W;
                    steps.Add("e ≤ ecrit (small moment, DG1 §3.3): Y = " + ax + " − 2e = " + DesignFormat.Mm(r.Y) + "; q = P/Y = " + DesignFormat.Num(r.q, 4) + " N/mm; fp = q/" + wd + " = " + DesignFormat.Num(r.fp, 4) + " MPa; no rod tension");
                    return r;
                }
            }

            // Each rod's force grows with its distance from the block end:
            // T_j = k·(u_j − Y), k = T_tot/(Σn_j·(u_j − Y)) over the tension-side rods (u_j = distance from the
            // compressed edge + N/2; no force while that distance is inside Y). Simultaneous
            // equations: T_tot = qmax·Y − P and qmax·Y·(N/2 − Y/2) + Σk·n·(u−Y)·pos = M.
            System.Collections.Generic.List<int> lines = new System.Collections.Generic.List<int>();
            // lines lists the rod lines past the plate centre; lines at or before the centre take
            // no tension in the bearing cases.
            for (int j = 0; j < d.Pos.Length; j++) if (d.Pos[j] > 1e-6) lines.Add(j);
            int tension = 0; foreach (int j in lines) tension += d.Cnt[j];
            r.NoRods = lines.Count == 0;
            // far is the outermost tension line's distance from the centre; with no rods it is
            // 1e-6 rather than zero.
            double far = r.NoRods ? 1e-6 : d.Pos[lines[lines.Count - 1]];
            for (int gn = 0; gn < lines.Count; gn++) far = System.Math.Max(far, d.Pos[lines[gn]]);
            double k2 = far + L / 2;                      // outer rod from the compressed edge
            // Moment about the centre for a bearing block Y.
            System.Func<double, double[], double> momC = (Y, Tout) =>
            {
                // momC gives the moment about the centre held by a block of length Y. The net
                // tension qmax·Y − P is shared by the lines beyond Y in proportion to n·(u − Y).
                // If Tout is given, each line's per-rod force is also stored there.
                double sumBeyond = 0;
                for (int gn = 0; gn < lines.Count; gn++)
                {
                    int j = lines[gn];
                    double u = d.Pos[j] + L / 2;
                    if (u > Y) sumBeyond += d.Cnt[j] * (u - Y);
                }
                // kk is the force per mm of (u − Y) for each rod; sumBeyond is zero once Y reaches
                // every line.
                double kk = sumBeyond > 0 ? (qmax * Y - P) / sumBeyond : 0;
                double m = qmax * Y * (L / 2 - Y / 2);
                for (int gn = 0; gn < lines.Count; gn++)
                {
                    int j = lines[gn];
                    double u = d.Pos[j] + L / 2;
                    double ti = u > Y && sumBeyond > 0 ? kk * (u - Y) : 0;
                    if (Tout != null) Tout[j] = ti;
                    m += d.Cnt[j] * ti * d.Pos[j];
                }
                // With no line beyond Y, the whole net tension is placed at the outer line, so
                // momC(k2) equals mMax below.
                if (sumBeyond <= 0) m += (qmax * Y - P) * far;
                return m;
            };
            // mAll is the moment the rods alone hold under P with no bearing (Y = 0); with one
            // line or none it is −P acting at the lever far.
            double mAll = lines.Count <= 1 ? -P * far : momC(0, null);
            // Net tension (P ≤ 0) with a moment within mAll means the plate lifts off entirely.
            // Larger moments fall through to the bearing cases, even when P is negative.
            if (P <= 0 && M <= mAll + 1e-9 * System.Math.Max(1, M))
            {
                // Net tension with a small moment: no bearing. The rods act as an elastic group about
                // the plate centre: T_i = −P/n + M·pos_i/Σ(pos_i²) over all the n rods.
                r.Uplift = true;
                // Here Pure flags an essentially zero load.
                r.Pure = P > -1e-9 && M < 1e-9;
                int nbolt = d.Total;
                double ip = 0;
                // ip = Σ n·pos² over every line, on both sides of the centre.
                for (int j = 0; j < d.Pos.Length; j++) ip += d.Cnt[j] * d.Pos[j] * d.Pos[j];
                for (int j = 0; j < d.Pos.Length; j++)
                {
                    double ti = -P / nbolt;
                    double mi = ip > 0 ? (M * d.Pos[j]) / ip : 0;
                    // Example: four rods, two per line at ±100 mm, with P = −40 kN and M = 2 kN·m.
                    // Then ip = 40000, so T = 10 + 5 = 15 kN on the tension line and 5 kN on the
                    // other line.
                    r.RodT[j] = ti + mi;
                    r.RodHow[j] = $"P = {c.F.Force(P)}, n = {nbolt} rods, M = {c.F.Moment(M)}, {pos} = {DesignFormat.Num(d.Pos[j], 4)} mm, Σ({pos}²) = {DesignFormat.Num(ip, 4)} mm²; T = −P/n + M·{pos}/Σ({pos}²) = {c.F.Force(r.RodT[j])}";
                }
                r.T = 0;
                // r.T sums only the positive forces on tension-side lines, while RodT keeps every
                // line's value, including negative ones.
                foreach (int j in lines) r.T += d.Cnt[j] * System.Math.Max(0, r.RodT[j]);
                // With two lines, one of them on the tension side, the sum reduces to −P/2 +
                // M/(2f) when both lines hold equal rod counts.
                if (d.Pos.Length == 2 && lines.Count == 1)
                {
                    // Single bolt line – the elastic group is the classic closed form.
                    steps.Add("Net tension: no bearing; the rod row in tension, with P = " + c.F.Force(P) + ", M = " + c.F.Moment(M) + ", f = " + DesignFormat.Mm(far) + "; T = −P/2 + M/(2f) = " + c.F.Force(r.T));
                }
                else
                {
                    if (r.NoRods) r.T = System.Math.Max(0, -P);               // bare plate – the load acts at the centre, no lever arm
                    steps.Add($"Net tension (P = {c.F.Force(P)}): no bearing; the {nbolt} rods as an elastic group about the centre: T = −P/n + M·{pos}/Σ({pos}²), summed over all the rods");
                    foreach (int j in lines)
                        steps.Add("  " + d.Cnt[j] + " rod" + (d.Cnt[j] == 1 ? "" : "s") + " at " + pos + " = " + DesignFormat.Mm(d.Pos[j]) + ": " + r.RodHow[j]);
                }
                return r;
            }
            if (lines.Count <= 1)
            {
                // One rod line: the block Y = (f + N/2) − √[(f + N/2)² − 2(M + P·f)/qmax] (DG1 §3.4).
                double mm = M + P * far;
                // mm is the load's moment about the rod line, M + P·f, and inner is the
                // discriminant of the quadratic for Y.
                double inner = k2 * k2 - 2 * mm / qmax;
                // Need exceeds 1 exactly when inner is negative, so it stands as the utilisation
                // when no block fits.
                r.Need = 2 * mm / qmax / (k2 * k2);
                r.Large = true;
                if (inner < 0)
                { r.NoSolution = true; r.q = qmax; r.fp = fpA * r.Need; steps.Add("(f + " + ax + "/2)² = " + DesignFormat.Num(k2 * k2, 4) + " < 2(M + P·f)/qmax = " + DesignFormat.Num(2 * mm / qmax, 4) + ": no solution – the plate is too small for this moment (DG1 §3.4); ratio 2(M + P·f)/[qmax·(f + " + ax + "/2)²]"); return r; }
                // Takes the smaller root. Example: L = 400, f = 150, qmax = 3000 N/mm, P = 200 kN,
                // M = 60 kN·m. Then 2(M + P·f)/qmax = 60000 and inner = 122500 − 60000 = 62500, so
                // Y = 350 − 250 = 100 mm and T = 300 − 200 = 100 kN.
                r.Y = k2 - System.Math.Sqrt(inner);
                r.q = qmax; r.fp = fpA;
                r.T = qmax * r.Y - P;
                // The line's total tension is split evenly among its rods; with no rods T is still
                // reported, but no rod is loaded.
                if (!r.NoRods) { r.RodT[lines[0]] = r.T / d.Cnt[lines[0]]; r.RodHow[lines[0]] = $"qmax·Y = {c.F.Force(qmax * r.Y)}, P = {c.F.Force(P)}, n = {d.Cnt[lines[0]]} rods; T = (qmax·Y − P)/n = {c.F.Force(r.RodT[lines[0]])}"; }
                steps.Add((P > 0 ? "e > ecrit (large moment, DG1 §3.4)" : "Tension with a large moment") + ": Y = (f + " + ax + "/2) − √[(f + " + ax + "/2)² − 2(M + P·f)/qmax] = " + DesignFormat.Mm(r.Y) + " (f = " + DesignFormat.Mm(far) + ")");
                steps.Add("T = qmax·Y − P = " + c.F.Force(qmax * r.Y) + " − " + Par(c.F.Force(P)) + " = " + c.F.Force(r.T) + " in the " + (r.NoRods ? 0 : d.Cnt[lines[0]]) + " rod" + (r.NoRods || d.Cnt[lines[0]] != 1 ? "s" : "") + " of the tension side");
                return r;
            }

            // More than one rod line: the block Y and each line's tension come from the force
            // and moment balance.
            r.Large = true;
            double nen = System.Math.Max(0, P / qmax);   // the block never covers less than P/qmax
            // mMax is momC(k2): the block reaches the outer line and the net tension acts at far.
            // When M is above it, no solution is reported.
            double mMax = qmax * k2 * (L / 2 - k2 / 2) + (qmax * k2 - P) * far;            // moment the plate holds with the block reaching the outer rod
            // Need compares M with mMax, both shifted to the outer line by adding P·f.
            r.Need = (M + P * far) / (mMax + P * far);
            if (M > mMax)
            {
                r.NoSolution = true; r.q = qmax; r.fp = fpA * r.Need;
                steps.Add("Even with the bearing block reaching the outer rods (Y = " + DesignFormat.Mm(k2) + ") the plate holds only " + c.F.Moment(mMax) + " < M = " + c.F.Moment(M) + ": no solution – the plate is too small for this moment; ratio (M + P·f)/(Mmax + P·f)");
                return r;
            }
            // Bisect on Y between P/qmax and the outer rod for the moment balance.
            double lo = nen, hi = k2;
            // Stops after 200 halvings or once the bracket is narrower than 1e-9·k2. lo rises
            // while momC falls short of M, so Y ends where momC crosses M.
            for (int it = 0; it < 200 && hi - lo > 1e-9 * k2; it++)
            {
                double mid = (lo + hi) / 2;
                if (momC(mid, null) < M) lo = mid; else hi = mid;
            }
            r.Y = (lo + hi) / 2;
            r.q = qmax; r.fp = fpA;
            // This call fills RodT for the tension-side lines; entries for other lines keep their
            // initial zero.
            momC(r.Y, r.RodT);
            r.T = qmax * r.Y - P;
            // sumBeyond and kk are recomputed only for the step text, and they match the values momC
            // used at r.Y.
            double sumBeyond = 0;
            foreach (int j in lines)
            {
                double u = d.Pos[j] + L / 2;
                if (u > r.Y) sumBeyond += d.Cnt[j] * (u - r.Y);
            }
            double kk = sumBeyond > 0 ? r.T / sumBeyond : 0;
            for (int gn = 0; gn < lines.Count; gn++)
            {
                int j = lines[gn];
                double u = d.Pos[j] + L / 2;
                // Lines that the bearing block reaches are reported with T = 0.
                r.RodHow[j] = u > r.Y ? $"u = {pos} + {ax}/2 = {DesignFormat.Num(u, 4)} mm, k = {DesignFormat.Num(kk, 4)} N/mm, Y = {DesignFormat.Mm(r.Y)}; T = k·(u − Y) = {c.F.Force(r.RodT[j])}" : "inside the bearing block (u = " + DesignFormat.Num(u, 4) + " ≤ Y): T = 0";
            }
            steps.Add((P > 0 ? "e > ecrit (large moment)" : "Tension with a large moment") + ", " + lines.Count + " lines of rods on the tension side: each rod's force grows with its distance from the end of the bearing block, Ti = k·(ui − Y) (ui from the compressed edge; lines inside Y carry none)");
            steps.Add("Y from qmax·Y = P + ΣT and qmax·Y·(" + ax + "/2 − Y/2) + ΣTi·" + pos + "i = M: Y = " + DesignFormat.Mm(r.Y));
            steps.Add("qmax·Y = " + c.F.Force(qmax * r.Y) + ", P = " + c.F.Force(P) + "; ΣT = qmax·Y − P = " + c.F.Force(r.T) + " in the " + tension + " rods of the tension side; Σ n·(u − Y) = " + DesignFormat.Num(sumBeyond, 4) + " mm; k = ΣT / Σ n·(u − Y) = " + DesignFormat.Num(kk, 4) + " N/mm");
            foreach (int j in lines)
                steps.Add("  " + d.Cnt[j] + " rod" + (d.Cnt[j] == 1 ? "" : "s") + " at " + pos + " = " + DesignFormat.Mm(d.Pos[j]) + ": " + r.RodHow[j]);
            return r;
        }
    }
}
