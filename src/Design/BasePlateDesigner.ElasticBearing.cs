/*
 * Finds the linear bearing stress plane σ = σ0 + bx·x + bz·z under a rectangular plate, with x
 * along N, z along B and the origin at the plate centre. SolveElastic clips the plate to its
 * compressed part with Compressed, integrates that polygon with Moments, and solves the 3×3
 * systems with Solve3 until the concrete and the tensioned rods balance P, |Mz| and |My|. The
 * resulting Elastic feeds ElasticSteps, which writes the bearing report and ratio, and GroupWeld,
 * which checks the column and stiffener fillet welds as lines of weld. Major and Minor group the
 * rod lines and set the plate cantilevers for each axis.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Designs the base plate of a steel column: the bearing of the concrete under the plate, the rods in tension, the bending geometry of the plate
/// about each axis, and the welds of the column and the stiffeners to the plate.
/// </summary>
public static partial class BasePlateDesigner
{

    /// <summary>The compressed part of the plate (σ ≥ 0) as a polygon: the corners that bear and the crossings of the neutral axis with the edges.</summary>
    private static List<double[]> Compressed(double n, double b, double s0, double bx, double bz)
    {
        // Corners in counterclockwise order in (x, z), so the clipped polygon keeps a positive
        // signed area in Moments.
        List<double[]> sq = new List<double[]> { new[] { -n / 2, -b / 2 }, new[] { n / 2, -b / 2 }, new[] { n / 2, b / 2 }, new[] { -n / 2, b / 2 } };
        List<double[]> line = new List<double[]>();
        for (int i = 0; i < sq.Count; i++)
        {
            double[] p = sq[i], q = sq[(i + 1) % sq.Count];
            // Stress at both ends of the edge p→q from the trial plane.
            double sp = s0 + bx * p[0] + bz * p[1], sq2 = s0 + bx * q[0] + bz * q[1];
            // A corner at exactly σ = 0 counts as compressed, and the crossing test below treats
            // zero the same way, so no duplicate vertex is added.
            if (sp >= 0) line.Add(p);
            // Linear interpolation to the neutral axis. For example, sp = −150 and sq2 = 150 give
            // t = 0.5, the edge midpoint. Clipping the rectangle by the half-plane σ ≥ 0 returns
            // an empty list when every corner is in tension.
            if ((sp >= 0) != (sq2 >= 0)) { double t = sp / (sp - sq2); line.Add(new[] { p[0] + t * (q[0] - p[0]), p[1] + t * (q[1] - p[1]) }); }
        }
        return line;
    }

    /// <summary>Area, first and second moments of a polygon.</summary>
    private static double[] Moments(List<double[]> p)
    {
        // m holds, in order, A, ∫x dA, ∫z dA, ∫x² dA, ∫xz dA and ∫z² dA. They come from the
        // shoelace sums over the edges. They are signed: positive for counterclockwise vertices,
        // and all zero for an empty list or fewer than three points.
        double[] m = new double[6];
        for (int i = 0; i < p.Count; i++)
        {
            double x1 = p[i][0], z1 = p[i][1], x2 = p[(i + 1) % p.Count][0], z2 = p[(i + 1) % p.Count][1];
            double cross = x1 * z2 - x2 * z1;
            m[0] += cross / 2; m[1] += (x1 + x2) * cross / 6; m[2] += (z1 + z2) * cross / 6;
            m[3] += (x1 * x1 + x1 * x2 + x2 * x2) * cross / 12; m[4] += (x1 * z2 + 2 * x1 * z1 + 2 * x2 * z2 + x2 * z1) * cross / 24;
            m[5] += (z1 * z1 + z1 * z2 + z2 * z2) * cross / 12;
        }
        return m;
    }

    /// <summary>The stress state and the compression region: Newton steps on (σ0, bx, bz).</summary>
    private static Elastic SolveElastic(Ctx c, BaseForces f)
    {
        BasePlate p = c.P;
        // nAs is the rod area transformed to concrete by the modular ratio, used for every rod in
        // tension.
        double N = p.N, B = p.B, nAs = ModularRatio * c.As;
        // Moments are taken as magnitudes, so the compressed corner always lies at positive x and
        // z.
        Elastic e = new Elastic { P = f.P, Mz = Math.Abs(f.Mz), My = Math.Abs(f.My) };
        List<double[]> rods = RodPositions(p);
        // Zz and Zy here are second moments of the full plate (B·N³/12, N·B³/12), not section
        // moduli as in ElasticSteps.
        double ag = N * B, Zz = B * N * N * N / 12, Zy = N * B * B * B / 12;
        // Starting point: the uncracked plane P/A, Mz/Iz, My/Iy. When that plane keeps every
        // corner and rod in compression, it already satisfies equilibrium and the loop below never
        // runs.
        double[] w = { f.P / ag, e.Mz / Zz, e.My / Zy };
        // Force scale for the residual, never below 1. The moment residuals are divided by it
        // times the half-dimension, so all three residual terms are comparable forces.
        double fref = Math.Max(1.0, Math.Max(Math.Abs(f.P), Math.Max(e.Mz / (N / 2), e.My / (B / 2))));

        // f(w): the equilibrium equations at (σ0, bx, bz), non-dimensional
        Func<double[], double[]> F = v =>
        {
            double[] m = Moments(Compressed(N, B, v[0], v[1], v[2]));
            double Pc = v[0] * m[0] + v[1] * m[1] + v[2] * m[2];
            double Mzc = v[0] * m[1] + v[1] * m[3] + v[2] * m[4];
            double Myc = v[0] * m[2] + v[1] * m[4] + v[2] * m[5];
            foreach (double[] r in rods)
            {
                double s = v[0] + v[1] * r[0] + v[2] * r[1];
                // Rods in compression add nothing because the concrete under them is already in
                // the polygon integral. A rod with s < 0 adds the negative force nAs·s and its
                // moments.
                if (s < 0) { Pc += nAs * s; Mzc += nAs * s * r[0]; Myc += nAs * s * r[1]; }
            }
            return new[] { (Pc - f.P) / fref, (Mzc - e.Mz) / (fref * N / 2), (Myc - e.My) / (fref * B / 2) };
        };
        Func<double[], double> norm = r => Math.Sqrt(r[0] * r[0] + r[1] * r[1] + r[2] * r[2]);
        double[] rm = F(w);
        int it = 0;
        // Stops after 200 passes or when the scaled residual falls to 1e-10.
        for (; it < 200 && norm(rm) > 1e-10; it++)
        {
            // matrix: the moments of the compressed part plus n·As·(1,x,z)ᵀ(1,x,z) for each rod in tension
            double[] m = Moments(Compressed(N, B, w[0], w[1], w[2]));
            // The residual is K(w)·w − load. Because σ vanishes on the neutral axis, K is also its
            // Jacobian. The Newton step from w therefore lands directly at K⁻¹·load, which is what
            // Solve3 returns as d.
            double[,] jac = { { m[0], m[1], m[2] }, { m[1], m[3], m[4] }, { m[2], m[4], m[5] } };
            foreach (double[] r in rods)
                if (w[0] + w[1] * r[0] + w[2] * r[1] < 0)
                {
                    double[] g = { 1, r[0], r[1] };
                    for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) jac[i, j] += nAs * g[i] * g[j];
                }
            double[]? d = Solve3(jac, new[] { f.P, e.Mz, e.My });
            // A singular K, for instance with no compressed area and collinear tensioned rods,
            // ends the iteration with the current w.
            if (d == null) break;
            double[] u = { d[0] - w[0], d[1] - w[1], d[2] - w[2] };
            double[] w1 = d; double[] fv = F(d);
            // The step is halved at most 30 times. After that, the last trial is accepted even if
            // the error still grew.
            for (int h = 0; h < 30 && norm(fv) > norm(rm); h++)          // step halving until the error decreases
            { for (int i = 0; i < 3; i++) u[i] /= 2; w1 = new[] { w[0] + u[0], w[1] + u[1], w[2] + u[2] }; fv = F(w1); }
            w = w1; rm = fv;
            e.Iterations = it + 1;
        }
        e.S0 = w[0]; e.Bx = w[1]; e.Bz = w[2];
        // The looser 1e-6 tolerance decides success, so a run that stopped early but came close
        // still counts as converged.
        e.Ok = norm(rm) <= 1e-6;
        e.Region = Compressed(N, B, w[0], w[1], w[2]);
        double[] cm = Moments(e.Region);
        e.Ac = cm[0];
        // The concrete resultant C is ∫σ dA over the compressed polygon. Cx and Cz are its point
        // of action, the first moments of stress over C, and are set to 0 when nothing bears.
        e.C = w[0] * cm[0] + w[1] * cm[1] + w[2] * cm[2];
        e.Cx = e.C > 0 ? (w[0] * cm[1] + w[1] * cm[3] + w[2] * cm[4]) / e.C : 0;
        e.Cz = e.C > 0 ? (w[0] * cm[2] + w[1] * cm[4] + w[2] * cm[5]) / e.C : 0;
        e.FcMax = 0;
        // FcMax starts at 0 and takes the largest Sigma over the four corners, so it is never
        // negative.
        foreach (double sx in new[] { -1.0, 1.0 }) foreach (double sz in new[] { -1.0, 1.0 }) e.FcMax = Math.Max(e.FcMax, e.Sigma(sx * N / 2, sz * B / 2));
        // Cracked when clipping changed the polygon. A cut corner gives five vertices, while a cut
        // across two edges keeps four vertices but loses area, so both tests are needed.
        e.Cracked = e.Region.Count != 4 || Math.Abs(e.Ac - ag) > 1e-6 * ag;
        foreach (double[] r in rods)
        {
            double s = e.Sigma(r[0], r[1]);
            // Each rod entry is x, z, stress, and tension force = −nAs·σ (0 when the rod is in
            // compression).
            e.Rods.Add(new[] { r[0], r[1], s, s < 0 ? -nAs * s : 0 });
        }
        return e;
    }

    /// <summary>Solves a 3×3 system with Cramer's rule; null if the matrix is singular.</summary>
    private static double[]? Solve3(double[,] k, double[] b)
    {
        double Det(double[,] m) => m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        double d = Det(k);
        // The singularity test is relative to the product of the diagonal. The 1e-300 floor keeps
        // the threshold positive when that product is zero.
        if (Math.Abs(d) <= 1e-14 * Math.Max(1e-300, Math.Abs(k[0, 0] * k[1, 1] * k[2, 2]))) return null;
        double[] x = new double[3];
        for (int c = 0; c < 3; c++)
        {
            // Cramer's rule: column c is replaced by b on a copy, so k itself is never changed.
            double[,] m = (double[,])k.Clone();
            for (int i = 0; i < 3; i++) m[i, c] = b[i];
            x[c] = Det(m) / d;
        }
        return x;
    }

    private static string AppliedForces(Ctx c, BaseForces f)
    {
        // Moments print as magnitudes, and values under 1e-9 print as "0". P keeps its sign and is
        // marked as tension when negative.
        Func<double, string> M = v => Math.Abs(v) < 1e-9 ? "0" : c.F.Moment(Math.Abs(v));
        return $"Applied forces: P = {c.F.Force(f.P)}{(f.P < 0 ? " (tension)" : "")}" +
            $", Mz = {M(f.Mz)}, My = {M(f.My)}";
    }

    /// <summary>The working-stress report of the concrete bearing: the uncracked stresses P/A ± Mz/Zz ± My/Zy, and where the plate lifts, the cracked
    /// section with the rods in tension (one line of rods for bending about one axis, the general plane of stress for biaxial bending). The ratio is the
    /// largest concrete stress over the allowable bearing stress fp.</summary>
    private static List<string> ElasticSteps(Ctx c, BaseForces f, Elastic e, double fp, out double ratio)
    {
        BasePlate p = c.P;
        double N = p.N, B = p.B, ag = N * B;
        // Section moduli B·N²/6 and N·B²/6 for the corner stresses P/A ± Mz/Zz ± My/Zy.
        double Zz = B * N * N / 6, Zy = N * B * B / 6;
        double P = f.P, Mz = e.Mz, My = e.My;
        // Text only: fp arrives already computed. The four variants depend on whether Inc exceeds
        // 1 and whether a bearing stress was given.
        string fpLine = c.Inc > 1 ? (p.BearingStress > 0 ? $"fp = {DesignFormat.Num(p.BearingStress, 4)} × 1.2 = {DesignFormat.Num(fp, 4)} MPa (given; × 1.2 for secondary loads)" : $"fp = 0.67·fcu·√(A2/A1)/2.31 × 1.2 = {DesignFormat.Num(fp, 4)} MPa (ECP 205-2026 §10.11; × 1.2 for secondary loads)") :
            (p.BearingStress > 0 ? $"fp = {DesignFormat.Num(fp, 4)} MPa (given)" : $"fp = 0.67·fcu·√(A2/A1)/2.31 = {DesignFormat.Num(fp, 4)} MPa (ECP 205-2026 §10.11)");
        List<string> s = new List<string>
        {
            "# " + AppliedForces(c, f).Replace("Applied forces:", "Applied Forces:"),
            "# Allowable Bearing Stress: " + fpLine,
            "# Initial Stress Analysis",
            "  f = P/A ± Mz/Zz ± My/Zy"
        };
        double t1 = P / ag, t2 = Mz / Zz, t3 = My / Zy;
        double fmax = t1 + t2 + t3, fmin = t1 - t2 - t3;
        // Uncracked: the ratio uses the corner formula fmax, which here equals the solved plane's
        // largest corner stress.
        if (!e.Cracked)
        {
            s.Add($"  fmax = {DesignFormat.Num(fmax, 4)} MPa, fmin = {DesignFormat.Num(fmin, 4)} MPa → the whole plate bears, no rod tension");
            ratio = fmax / fp;
            s.Add($"# Ratio = fmax / fp = {DesignFormat.Num(fmax, 4)} / {DesignFormat.Num(fp, 4)} = {DesignFormat.Num(ratio, 3)}");
            return s;
        }
        s.Add($"  fmax = {DesignFormat.Num(fmax, 4)} MPa, fmin = {DesignFormat.Num(fmin, 4)} MPa → the plate lifts, so the rods take tension");
        // Kern check, shown only under compression. For example, N = 600 gives N/6 = 100, and Mz/P
        // = 150 > 100 reports rod tension.
        if (P > 0 && Mz > 0)
            s.Add($"  e = Mz/P = {DesignFormat.Mm(Mz / P)} {(Mz / P > N / 6 ? ">" : "≤")} N/6 = {DesignFormat.Mm(N / 6)}{(Mz / P > N / 6 ? " (rod tension)" : "")}");
        if (P > 0 && My > 0)
            s.Add($"  e = My/P = {DesignFormat.Mm(My / P)} {(My / P > B / 6 ? ">" : "≤")} B/6 = {DesignFormat.Mm(B / 6)}{(My / P > B / 6 ? " (rod tension)" : "")}");
        s.Add("# Cracked Section Analysis (n = Es/Ec = " + DesignFormat.Num(ModularRatio, 4) + ")");

        // Uniaxial when P > 0 and one moment is below 1e-9 of the other (or of 1). That case
        // reports depth c and a table by rod line; otherwise the general plane is reported.
        bool single = P > 0 && (My < 1e-9 * Math.Max(1, Mz) || Mz < 1e-9 * Math.Max(1, My));
        if (single)
        {
            bool xbend = My < 1e-9 * Math.Max(1, Mz);
            double length = xbend ? N : B;
            string L = xbend ? "N" : "B", wd = xbend ? "B" : "N", Area = xbend ? "B" : "N";
            string mRod = xbend ? "Mz" : "My", axis = xbend ? "x" : "z";
            // The neutral axis lies at x = −S0/Bx, so its distance from the compressed edge x =
            // N/2 is N/2 + S0/Bx. For example, S0 = 0 gives c = N/2.
            double cR = xbend ? N / 2 + e.S0 / e.Bx : B / 2 + e.S0 / e.Bz;
            s.Add("  Unknowns");
            s.Add("    c the depth of the compressed part");
            s.Add("    fc the edge stress");
            s.Add("  Forces");
            s.Add("    C = fc·" + wd + "·c/2 at c/3 from the compressed edge");
            s.Add("    T = k·n·As·fc·(u − c)/c (k number of rods in the line)");
            s.Add("  Equilibrium Equations");
            s.Add("    ΣF = 0: C − ΣT = P");
            s.Add($"    ΣM = 0: C·({L}/2 − c/3) + ΣT·{axis} = {mRod}");
            s.Add("# Solution");
            s.Add("  Compressed length: c = " + DesignFormat.Mm(cR));
            s.Add("  Concrete stress: fc = " + DesignFormat.Num(e.FcMax, 4) + " MPa");
            s.Add("  Concrete force: C = fc·" + Area + "·c/2 = " + c.F.Force(e.C));
            s.Add("  Rod Forces");
            SortedDictionary<double, double> byU = new SortedDictionary<double, double>();
            // Keys are the negated distances rounded to 0.001 mm, so lines sort farthest first.
            // Rods with the same distance share one row, keeping the last force seen.
            foreach (double[] r in e.Rods) if (r[3] > 0) byU[-Math.Round(Math.Abs(xbend ? r[0] : r[1]), 3)] = r[3];
            s.Add("| Rod line | u (mm) | T per rod (" + c.F.ForceName + ") |");
            // u is the rod's distance from the compressed edge: |coordinate| + length/2.
            foreach (var kv in byU) s.Add($"| {axis} = {DesignFormat.Num(-kv.Key, 4)} | {DesignFormat.Num(-kv.Key + length / 2, 4)} | {DesignFormat.Num(c.F.ForceValue(kv.Value), 4)} |");
        }
        else
        {
            s.Add("  Unknowns");
            s.Add("    σ0, bx, bz: σ = σ0 + bx·x + bz·z (x along N, z along B, from the plate centre)");
            s.Add("  Forces");
            s.Add("    C = ∫σ dA over the compressed part (σ > 0)");
            s.Add("    T = n·|σ|·As in each rod where σ < 0");
            s.Add("  Equilibrium Equations");
            s.Add("    ΣF = 0: C − ΣT = P");
            s.Add("    ΣMz = 0, ΣMy = 0: the moments of C and the rods equal Mz and My");
            s.Add("# Solution");
            List<string> zero = new List<string>();
            // Polygon vertices with σ near zero are the neutral-axis crossings. A pair is printed
            // only when exactly two are found.
            foreach (double[] r in e.Region)
                if (Math.Abs(e.Sigma(r[0], r[1])) < 1e-9 * Math.Max(1, e.FcMax))
                    zero.Add($"({DesignFormat.Num(r[0], 4)}, {DesignFormat.Num(r[1], 4)})");
            if (zero.Count == 2) s.Add($"  Neutral axis: from {zero[0]} to {zero[1]} mm");
            s.Add("  Concrete stress: fc = " + DesignFormat.Num(e.FcMax, 4) + " MPa (the compressed corner)");
            s.Add("  Concrete force: C = " + c.F.Force(e.C));
            s.Add("  Rod Forces");
            s.Add("| Rod at x, z (mm) | T (" + c.F.ForceName + ") |");
            foreach (double[] r in e.Rods) if (r[3] > 0) s.Add($"| {DesignFormat.Num(r[0], 4)}, {DesignFormat.Num(r[1], 4)} | {DesignFormat.Num(c.F.ForceValue(r[3]), 4)} |");
        }
        // Cracked: the ratio uses the solved corner stress, not the uncracked fmax.
        ratio = e.FcMax / fp;
        s.Add($"# Ratio = fc / fp = {DesignFormat.Num(e.FcMax, 4)} / {DesignFormat.Num(fp, 4)} = {DesignFormat.Num(ratio, 3)}");
        return s;
    }

    /// <summary>Groups the rod coordinates into lines (within 0.01 mm), sorted, and takes the outermost line on the positive side.</summary>
    private static void Lines(Dir d, IEnumerable<double> coords)
    {
        List<double> pos = new List<double>();
        List<int> cnt = new List<int>();
        foreach (double v in coords)
        {
            // A coordinate joins a line when it is within 0.01 mm of that line's first coordinate.
            int at = pos.FindIndex(q => Math.Abs(q - v) < 0.01);
            if (at < 0) { pos.Add(v); cnt.Add(1); }
            else cnt[at]++;
        }
        int[] order = new int[pos.Count];
        for (int k = 0; k < order.Length; k++) order[k] = k;
        // The indices are sorted so that Pos and Cnt stay paired in ascending position.
        Array.Sort(order, (a, b) => pos[a].CompareTo(pos[b]));
        d.Pos = Array.ConvertAll(order, k => pos[k]);
        d.Cnt = Array.ConvertAll(order, k => cnt[k]);
        d.f = 0;
        d.Rods = 0;
        // Because Pos is ascending and each pick must exceed the last, the final f is the largest
        // positive line. With no line above zero, f and Rods stay 0.
        for (int k = 0; k < d.Pos.Length; k++)
            if (d.Pos[k] > d.f + 1e-9) { d.f = d.Pos[k]; d.Rods = d.Cnt[k]; }
    }

    /// <summary>The bending of the plate about the major axis (Mz): the rod lines along N and the cantilevers m and n.</summary>
    private static Dir Major(Ctx c)
    {
        ShapeData sh = c.S; BasePlate p = c.P;
        Dir d = new Dir { Name = "major axis (Mz)", Axis = "z", L = p.N, W = p.B };
        Lines(d, RodPositions(p).ConvertAll(r => r[0]));
        switch (sh.Shape)
        {
            case SectionShape.WideFlange:
                // The cantilevers m and n are measured from 0.95·H and 0.8·B for a wide flange,
                // 0.95 of both sides for a hollow rectangle, and 0.8·D otherwise. Face is the
                // distance to the mid-thickness of the flange or wall.
                d.m = (p.N - 0.95 * sh.H) / 2; d.n = (p.B - 0.8 * sh.B) / 2; d.Face = sh.H / 2 - sh.Tf / 2;
                break;
            case SectionShape.HollowRect:
                d.m = (p.N - 0.95 * sh.H) / 2; d.n = (p.B - 0.95 * sh.B) / 2; d.Face = sh.H / 2 - sh.T / 2;
                break;
            default:
                d.m = (p.N - 0.8 * sh.D) / 2; d.n = (p.B - 0.8 * sh.D) / 2; d.Face = sh.D / 2 - sh.T / 2;
                break;
        }
        // x is the lever from that face to the outer rod line, clipped at zero when the line falls
        // inside the face.
        d.x = Math.Max(d.f - d.Face, 0);
        // With no rod line on the positive side, f becomes a tiny positive value rather than zero.
        if (d.Rods == 0) d.f = 1e-6;
        return d;
    }

    /// <summary>The bending of the plate about the minor axis (My): the rod lines along B and the cantilevers m and n.</summary>
    private static Dir Minor(Ctx c)
    {
        ShapeData sh = c.S; BasePlate p = c.P;
        Dir d = new Dir { Name = "minor axis (My)", Axis = "y", L = p.B, W = p.N };
        Lines(d, RodPositions(p).ConvertAll(r => r[1]));
        switch (sh.Shape)
        {
            case SectionShape.WideFlange:
                // The same rules as Major, with the plate and section dimensions swapped for the z
                // direction.
                d.m = (p.B - 0.8 * sh.B) / 2; d.n = (p.N - 0.95 * sh.H) / 2; d.Face = sh.B / 2 - sh.Tf / 2;
                break;
            case SectionShape.HollowRect:
                d.m = (p.B - 0.95 * sh.B) / 2; d.n = (p.N - 0.95 * sh.H) / 2; d.Face = sh.B / 2 - sh.T / 2;
                break;
            default:
                d.m = (p.B - 0.8 * sh.D) / 2; d.n = (p.N - 0.8 * sh.D) / 2; d.Face = sh.D / 2 - sh.T / 2;
                break;
        }
        d.x = Math.Max(d.f - d.Face, 0);
        if (d.Rods == 0) d.f = 1e-6;
        return d;
    }

    /// <summary>The welds of the column and the stiffeners to the plate as lines of fillet weld: the tension at the farthest points, the shear and
    /// the combined stress against Fw = 0.2·Fu, then the stiffener checks.</summary>
    private static List<DesignCheck> GroupWeld(Ctx c, BaseForces f, Elastic el)
    {
        BasePlate p = c.P; ShapeData sh = c.S;
        double h = sh.H, bf = sh.B, tf = sh.Tf, tw = sh.Tw, hw = h - 2 * tf;
        double halfN = p.N / 2, halfB = p.B / 2;
        // The stiffener welds use their own size when one is given, otherwise the column weld
        // size.
        double weld = p.Weld, stiffWeld = p.StiffenerWeld > 0 ? p.StiffenerWeld : p.Weld, ts = p.StiffenerThickness;
        var lines = new List<(string Group, double S, double Len, bool AlongX, double X, double Z)>();
        foreach (double sx in new[] { -1.0, 1.0 })
        {
            // Outer flange weld: full width bf along z at x = ±h/2.
            lines.Add(("Flange", weld, bf, false, sx * h / 2, 0));
            // The inner flange welds run from the web face to the flange tip on each side. Their
            // midpoint is tw/2 + (bf − tw)/4, with length (bf − tw)/2.
            foreach (double sz in new[] { -1.0, 1.0 }) lines.Add(("Flange", weld, (bf - tw) / 2, false, sx * (h / 2 - tf), sz * (tw / 2 + (bf - tw) / 4)));
        }
        // Two web welds along x, one on each face of the web.
        foreach (double sz in new[] { -1.0, 1.0 }) lines.Add(("Web", weld, hw, true, 0, sz * tw / 2));
        foreach (double z in FlangeStiffenerZ(p, sh))
            foreach (double sx in new[] { -1.0, 1.0 })
            {
                // Each flange stiffener runs from its start point to the plate edge. Welds are on
                // both faces at z ± ts/2, centred halfway along the rib. Ribs with no length left
                // are skipped.
                double start = FlangeRibStart(sh, z), len = halfN - start;
                if (len <= 0) continue;
                foreach (double side in new[] { -1.0, 1.0 }) lines.Add(("Flange stiffener", stiffWeld, len, true, sx * (start + len / 2), z + side * ts / 2));
            }
        foreach (double x in WebStiffenerX(p, sh))
            foreach (double sz in new[] { -1.0, 1.0 })
            {
                double start = WebRibStart(sh, x), len = halfB - start;
                if (len <= 0) continue;
                foreach (double side in new[] { -1.0, 1.0 }) lines.Add(("Web stiffener", stiffWeld, len, false, x + side * ts / 2, sz * (start + len / 2)));
            }

        double A = 0, Iz = 0, Iy = 0, Ay = 0, Az = 0;
        foreach (var ln in lines)
        {
            double a = ln.S * ln.Len;
            A += a;
            // Each line acts as a strip of width s. Its own inertia s·L³/12 is added only about
            // the axis across its length; the thin direction is ignored.
            Iz += a * ln.X * ln.X + (ln.AlongX ? ln.S * Math.Pow(ln.Len, 3) / 12 : 0);
            Iy += a * ln.Z * ln.Z + (ln.AlongX ? 0 : ln.S * Math.Pow(ln.Len, 3) / 12);
            // Lines along x make up the shear area for Vy, and lines along z make up the area for
            // Vz.
            if (ln.AlongX) Ay += a; else Az += a;
        }
        // the farthest point (|x|, |z|) of the welds of a group
        Func<string, double[]> farthest = g =>
        {
            // The group's largest |x| and |z| are taken separately, possibly from different lines,
            // giving the corner of the group's extent. A group with no lines returns (0, 0).
            double fx = 0, fz = 0;
            foreach (var ln in lines)
                if (ln.Group == g)
                {
                    fx = Math.Max(fx, Math.Abs(ln.X) + (ln.AlongX ? ln.Len / 2 : 0));
                    fz = Math.Max(fz, Math.Abs(ln.Z) + (ln.AlongX ? 0 : ln.Len / 2));
                }
            return new[] { fx, fz };
        };
        double P = f.P, Mz = Math.Abs(f.Mz), My = Math.Abs(f.My);
        double Vy = Math.Abs(f.Vy), Vz = Math.Abs(f.Vz), V = Math.Sqrt(Vy * Vy + Vz * Vz);
        // Weld tension at a point: compression P reduces it, and negative results are clipped to
        // zero.
        Func<double[], double> tension = q => Math.Max(0, -P / A + Mz * q[0] / Iz + My * q[1] / Iy);
        // For example, FuBase = 360 MPa gives Fw = 72 MPa, or 86.4 MPa with Inc = 1.2. The
        // combined limit is 1.1 times that.
        double inc = c.Inc, Fw = 0.2 * c.FuBase * inc, Fw11 = 1.1 * Fw;
        string incTxt = inc > 1 ? " × 1.2" : "";
        bool flangeStiff = lines.Exists(ln => ln.Group == "Flange stiffener"), webStiff = lines.Exists(ln => ln.Group == "Web stiffener");

        List<string> steps = new List<string>
        {
            "# " + AppliedForces(c, f).Replace("Applied forces:", "Applied Forces:") + ", Vy = " + (Vy < 1e-9 ? "0" : c.F.Force(Vy)) + ", Vz = " + (Vz < 1e-9 ? "0" : c.F.Force(Vz)),
            "# Weld Area Properties",
            "| Weld | s (mm) | Length (mm) | A = s·L (mm²) |"
        };
        foreach (string g in new[] { "Flange", "Web", "Flange stiffener", "Web stiffener" })
        {
            double total = 0, area = 0, size = 0;
            // All lines of a group share one size, so the last one seen is reported.
            foreach (var ln in lines) if (ln.Group == g) { total += ln.Len; area += ln.S * ln.Len; size = ln.S; }
            if (total > 0) steps.Add($"| {g} | {DesignFormat.Num(size, 4)} | {DesignFormat.Num(total, 4)} | {DesignFormat.Num(area, 4)} |");
        }
        steps.Add("  A = Σ s·L = " + DesignFormat.Mm2(A));
        steps.Add("  Iz = Σ A·x² = " + DesignFormat.Num(Iz, 4) + " mm⁴ (for Mz)");
        steps.Add("  Iy = Σ A·z² = " + DesignFormat.Num(Iy, 4) + " mm⁴ (for My)");
        steps.Add($"  Allowable: Fw = 0.2·Fu{incTxt} = {DesignFormat.Num(Fw, 4)} MPa; combined 1.1·Fw = {DesignFormat.Num(Fw11, 4)} MPa (§5.6.3.2{(inc > 1 ? "; × 1.2 for secondary loads" : "")})");
        double ratio = 0;
        // Each check returns its own ratio and also raises the captured overall ratio, which
        // becomes the governing value.
        Func<double, double, double> check = (v, lim) => { ratio = Math.Max(ratio, v / lim); return v / lim; };

        steps.Add("# Check Tension Stress");
        steps.Add("  f = −P/A + Mz·x/Iz + My·z/Iy (the farthest point; compression bears on the plate)");
        // Tension is checked only at the flange welds and, when present, the flange stiffener
        // welds.
        foreach (string g in new[] { "Flange", "Flange stiffener" })
        {
            if (g == "Flange stiffener" && !flangeStiff) continue;
            double[] pt = farthest(g);
            double ft = tension(pt);
            steps.Add($"  {(g == "Flange" ? "Flange Weld" : "Flange Stiffener Weld")} (x = {DesignFormat.Num(pt[0], 4)}, z = {DesignFormat.Num(pt[1], 4)}): f = {DesignFormat.Num(ft, 4)} MPa; f/Fw = {DesignFormat.Num(check(ft, Fw), 3)}");
        }

        steps.Add("# Check Shear Stress");
        // A zero shear area gives zero stress rather than a division by zero.
        double qy = Ay > 0 ? Vy / Ay : 0, qz = Az > 0 ? Vz / Az : 0;
        steps.Add($"  Web{(flangeStiff ? " and Flange Stiffener" : "")} (parallel to Vy): q = Vy/Ay = {DesignFormat.Num(qy, 4)} MPa (Ay = {DesignFormat.Mm2(Ay)}); q/Fw = {DesignFormat.Num(check(qy, Fw), 3)}");
        steps.Add($"  Flanges{(webStiff ? " and Web Stiffener" : "")} (parallel to Vz): q = Vz/Az = {DesignFormat.Num(qz, 4)} MPa (Az = {DesignFormat.Mm2(Az)}); q/Fw = {DesignFormat.Num(check(qz, Fw), 3)}");

        steps.Add("# Check Combined Stress (shear distributed on the whole section)");
        // For the combined check, the resultant shear is spread over all weld area, unlike the
        // split shear check above.
        double qs = V / A;
        steps.Add($"  q = V/A = {DesignFormat.Num(qs, 4)} MPa (V = √(Vy² + Vz²) = {c.F.Force(V)}); feq = √(f² + q²)");
        foreach (string g in new[] { "Flange", "Flange stiffener", "Web stiffener" })
        {
            // && binds tighter than ||, so a stiffener group is skipped only when that kind of
            // stiffener is absent.
            if (g == "Flange stiffener" && !flangeStiff || g == "Web stiffener" && !webStiff) continue;
            double ft = tension(farthest(g)), feq = Math.Sqrt(ft * ft + qs * qs);
            string name = g == "Flange" ? "Flange" : g == "Flange stiffener" ? "Flange Stiffener" : "Web Stiffener";
            steps.Add($"  {name}: f = {DesignFormat.Num(ft, 4)} MPa; feq = {DesignFormat.Num(feq, 4)} MPa; feq/(1.1·Fw) = {DesignFormat.Num(check(feq, Fw11), 3)}");
        }
        steps.Add("# Ratio (Max = " + DesignFormat.Num(ratio, 3) + ")");

        List<DesignCheck> checks = new List<DesignCheck>
        {
            new DesignCheck
            {
                // Demand shows the tension at the flange stiffener welds when they exist,
                // otherwise at the flange welds. The ratio is the largest of all checks above.
                Name = "Plate Weld", Clause = "§5.6.3.2",
                Demand = "f = " + DesignFormat.Num(tension(farthest(flangeStiff ? "Flange stiffener" : "Flange")), 4) + " MPa",
                Capacity = "Fw = " + DesignFormat.Num(Fw, 4) + " MPa", Ratio = ratio, Steps = steps
            }
        };
        if ((flangeStiff || webStiff) && p.StiffenerHeight > 0 && ts > 0)
        {
            // Signed and not clipped. The coordinates enter negated, so positive (tension) values
            // arise at negative x and z, opposite the compressed corner of SolveElastic.
            Func<double, double, double> weldStress = (px, pz) => -P / A + Mz * -px / Iz + My * -pz / Iy;
            List<StiffCase> cases = StiffenerCases(c, el, weldStress, stiffWeld);
            checks.AddRange(StiffenerChecks01(c, cases, A, Iz, Iy, My > 0, stiffWeld, Fw, Fw11, inc));
        }
        return checks;
    }
}
