/*
 * Rates a laminated shell area by first-ply failure and interlaminar shear, using stress
 * resultants already computed by the analysis. DesignArea first checks the plies, the factors and
 * the combinations, and returns a not-supported design at the first gap. It then precomputes each
 * ply's z range, its Q and Q̄ terms and the first-moment integrals of the shear points. Next it
 * loops over combinations, elements, centre and corners, spectrum sign cases, plies and faces,
 * rating stresses with Utilization and ModeRatios against strengths from DesignStrengths.
 * Governing records keep the worst point of each mode and of interlaminar shear, and the text
 * helpers turn them into the reported checks.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Ply-level first-ply failure check of a composite panel (a shell section of Plies): every load combination of
/// the current analysis gives, for every shell element of the panel, the N and M resultants of its section; the
/// laminate stiffness [A B; B D] turns them into the strains and curvatures of the mid-surface; at every point
/// (the top and the bottom of every ply, at the centre and at the element's corners) these are combined with the
/// through-thickness coordinate into the strains of the ply's own axes (1 along the fibers), the stresses follow
/// from the ply's reduced stiffness Q, and the selected criterion (maximum stress, Tsai–Wu, Hashin) turns the
/// three stresses into a utilisation ratio against the ply's strengths. The transverse shear stresses τxz, τyz are
/// the equilibrium values, τxz(z) = Qx·Sx(z)/D11 with Sx(z) = ∫ Q̄11·ζ dζ from the bottom face to z; they are
/// checked at the ply interfaces and at the mid-surface against S13, the interlaminar-shear strength.
///
/// ASD design uses the allowable combinations, LRFD the strength combinations.
/// </summary>
public static class CompositePanelDesigner
{
/// <summary>True for an area divided into plies.</summary>
public static bool IsLaminated(DrawingModel model, AreaElement a) => model.ShellSectionOf(a) is
    { Type: ShellSectionType.Laminated };

/// <summary>
/// Indexed 0–4 like the slots of ModeRatios and modeGov, so the order of these three arrays must
/// stay aligned: fiber tension, fiber compression, matrix tension, matrix compression, shear.
/// </summary>
private static readonly string[] ModeNames = ["fiber tension", "fiber compression", "matrix tension", "matrix compression", "in-plane shear"];
private static readonly string[] ModeTitles = ["Fiber Tension", "Fiber Compression", "Matrix Tension", "Matrix Compression", "In-Plane Shear"];
private static readonly string[] ModeConditions = ["σ1 ≥ 0", "σ1 < 0", "σ2 ≥ 0", "σ2 < 0", "|τ12| / S12"];

/// <summary>
/// Indexed by the value Duration returns (0, 1, 2), in the same order as the lambdas array in
/// DesignArea.
/// </summary>
private static readonly string[] DurationNames = ["permanent", "variable", "short-term"];

/// <summary>The utilisation of the criterion from the three in-plane stresses; the governing mode is returned.</summary>
internal static double Utilization(CompositeCriterion c, double s1, double s2, double t12,
    double xt, double xc, double yt, double yc, double s, out string mode)
{
    switch (c)
    {
    case CompositeCriterion.MaximumStress:
    {
        // Each direction is divided by the strength of its own sign; for example σ1 = −300 with Xc
        // = 600 gives u1 = 0.5.
        double u1 = s1 >= 0 ? s1 / xt : -s1 / xc, u2 = s2 >= 0 ? s2 / yt : -s2 / yc,
            u12 = Math.Abs(t12) / s, u = Math.Max(u1, Math.Max(u2, u12));
        // The mode is found by exact equality with the maximum, so a tie goes to fiber, then
        // matrix, then shear.
        mode = u == u1 ? (s1 >= 0 ? "fiber tension" : "fiber compression")
             : u == u2 ? (s2 >= 0 ? "matrix tension" : "matrix compression") : "in-plane shear";
        return u;
    }
    case CompositeCriterion.TsaiWu:
    {
        // F12 is taken as −½√(F11·F22); F1 and F2 vanish when tension and compression strengths
        // are equal.
        double f1 = 1 / xt - 1 / xc, f2 = 1 / yt - 1 / yc, f11 = 1 / (xt * xc), f22 = 1 / (yt * yc),
            f66 = 1 / (s * s), f12 = -0.5 * Math.Sqrt(f11 * f22);
        // Scaling the stresses by R turns the criterion into a·R² + b·R = 1, with a the quadratic
        // terms and b the linear ones.
        double a = f11 * s1 * s1 + f22 * s2 * s2 + f66 * t12 * t12 + 2 * f12 * s1 * s2, b = f1 * s1 + f2 * s2;
        // This takes the positive root of the quadratic, which is positive whenever a > 0. With a
        // ≈ 0 the equation is linear and R = 1/b, unless b ≤ 0, where no multiple fails. Example:
        // Xt = Xc = 1000, σ1 = 500 only gives a = 0.25, b = 0, R = 1/0.5 = 2 and a ratio of 0.5.
        double r = a > 1e-300 ? (-b + Math.Sqrt(b * b + 4 * a)) / (2 * a) : (b > 0 ? 1.0 / b : double.PositiveInfinity);
        // These terms only pick the label: the largest contribution in magnitude names the
        // dominant mode, and the ratio itself is the interaction value.
        double lin1 = Math.Abs(f11 * s1 * s1 + f1 * s1), lin2 = Math.Abs(f22 * s2 * s2 + f2 * s2), linS = f66 * t12 * t12;
        mode = "interaction, mostly " + (lin1 >= lin2 && lin1 >= linS ? (s1 >= 0 ? "fiber tension" : "fiber compression")
             : lin2 >= linS ? (s2 >= 0 ? "matrix tension" : "matrix compression") : "in-plane shear");
        // The utilisation is 1/R; an infinite R (a stress state that never reaches the surface)
        // reports 0.
        return r > 0 && !double.IsInfinity(r) ? 1.0 / r : 0.0;
    }
    default: // Hashin
    {
        // Fiber tension and both matrix modes combine their normal stress quadratically with
        // τ12/S12; fiber compression is linear in σ1 alone.
        double ps = t12 / s, f = s1 >= 0 ? Math.Sqrt(Math.Pow(s1 / xt, 2) + ps * ps) : -s1 / xc,
            g = s2 >= 0 ? Math.Sqrt(Math.Pow(s2 / yt, 2) + ps * ps) : Math.Sqrt(Math.Pow(s2 / yc, 2) + ps * ps);
        // On a tie the fiber index governs.
        if (f >= g) { mode = s1 >= 0 ? "fiber tension" : "fiber compression"; return f; }
        mode = s2 >= 0 ? "matrix tension" : "matrix compression"; return g;
    }
    }
}

/// <summary>Rotates the strains ex, ey, γxy by the angle (degrees) into the ply's own axes.</summary>
internal static void ToPlyAxes(double ex, double ey, double gxy, double angleDeg,
    out double e1, out double e2, out double g12)
{
    // Degrees are converted to radians; γxy is the engineering shear strain, hence the factor 2 on
    // the cross terms of γ12.
    double a = angleDeg * Math.PI / 180.0, c = Math.Cos(a), s = Math.Sin(a);
    // Example: at 90° (c = 0, s = 1) e1 = ey, e2 = ex, γ12 = −γxy; at 45° with εx = 1 alone, e1 =
    // e2 = 0.5 and γ12 = −1.
    e1 = c * c * ex + s * s * ey + c * s * gxy;
    e2 = s * s * ex + c * c * ey - c * s * gxy;
    g12 = -2 * c * s * ex + 2 * c * s * ey + (c * c - s * s) * gxy;
}

/// <summary>Index of the shortest duration among the contributing cases (permanent → short-term; wind and seismic are short-term).</summary>
internal static int Duration(LoadCombination? c, IReadOnlyList<LoadCase> cases)
{
    // No combination is treated as a variable load, index 1.
    if (c == null) return 1; // variable
    var any = false;
    foreach (var t in c.Terms)
    {
        // Terms with a zero factor do not shorten the duration.
        if (t.Factor == 0) continue;
        // A case id not found in the list stays Other, which counts as variable.
        var ty = LoadCaseType.Other;
        foreach (var cs in cases)
            if (cs.Id == t.CaseId) { ty = cs.Type; break; }
        // Wind or seismic ends the scan at once: short-term wins over every other term.
        if (ty == LoadCaseType.Wind || ty == LoadCaseType.Seismic) return 2;
        if (ty != LoadCaseType.Dead) any = true;
    }
    // Only permanent cases, or no nonzero term at all, give 0 (permanent).
    return any ? 1 : 0;
}

/// <summary>Designs a composite panel from the existing analysis results (a design marked not supported when the area can't be designed).</summary>
public static AreaDesign DesignArea(DrawingModel model, DesignResults res, AreaElement a)
{
    var u = model.Units;
    var ss = model.ShellSectionOf(a);
    // The design is created first so that every early return still carries the area, material and
    // section.
    var d = new AreaDesign { Area = a, Material = model.GetMaterial(a.MaterialId), IsComposite = true, Section = ss, IsWall = SlabDesigner.IsWallArea(a) };
    // Missing project factors fall back to a default factor set.
    var f = model.CompositeFactors ?? new CompositeDesignFactors();

    // The panel follows the ASD or LRFD choice of the steel method.
    var asd = DesignEngine.SteelAsd(model);

    // The panel's plies, in order, with their composite materials and strengths.
    var plies = ss?.Plies;
    if (plies == null || plies.Count == 0)
    {
        d.Supported = false; d.NotSupportedReason = "Shell section " + (ss?.Name ?? "?") + " has no plies.";
        return d;
    }
    var mats = new List<CompositeMaterial>();
    // Every ply must be a composite material with strengths; the first ply that fails stops the
    // design with its number in the reason.
    for (int i = 0; i < plies.Count; i++)
    {
        var m = model.GetMaterial(plies[i].MaterialId);
        if (m is not CompositeMaterial cm)
        {
            d.Supported = false;
            d.NotSupportedReason = $"Ply {i + 1} ({(m != null ? m.Name : "no material")}) is not a composite material: only panels whose plies are all composites (Properties → Materials → Composite, with their ply strengths) are designed.";
            return d;
        }
        if (!cm.HasStrengths)
        {
            d.Supported = false;
            d.NotSupportedReason = $"Ply {i + 1} ({cm.Name}): the ply strengths Xt, Xc, Yt, Yc, S12 and S13 are needed (Properties → Materials → Ply Strengths).";
            return d;
        }
        mats.Add(cm);
    }
    // A non-null text from Problem() means the factor set is unusable, and it becomes the reason.
    var problem = f.Problem();
    if (problem != null)
    {
        d.Supported = false; d.NotSupportedReason = "Composite panel factors (Design → Codes): " + problem;
        return d;
    }

    // Only combinations of the chosen method that carry shell results are used.
    var combs = res.Strength.FindAll(r => DesignEngine.IsAsd(r) == asd && r.Shells.Count > 0);
    // Under ASD the forces are multiplied by 1/AnalysisAlpha; under LRFD they are used unscaled.
    double alpha = asd ? 1.0 / DesignEngine.AnalysisAlpha(model) : 1.0;
    if (combs.Count == 0)
    {
        d.Supported = false;
        d.NotSupportedReason = asd
            ? "Composite panels are designed by ASD (the steel method of Design → Codes): there is no allowable load combination – Load Cases → Generate, or Design → Combinations."
            : "There is no strength (LRFD) load combination – Load Cases → Generate, or Design → Combinations.";
        return d;
    }
    // The first combination fixes which shell elements belong to this area and their corner
    // positions; later results are matched by the same list index.
    var r0 = combs[0];
    for (int k = 0; k < r0.Shells.Count; k++)
    {
        var se = r0.Shells[k];
        if (se.Area != a) continue;
        var pts = new Point3D[4];
        for (int j = 0; j < 4; j++) pts[j] = r0.NodePositions[se.Nodes[j]];
        // Index keeps the element's position in Shells, used to look it up in every other result.
        d.Cells.Add(new SlabCell { Index = k, Corners = pts, Centre = se.Centre });
    }
    if (d.Cells.Count == 0)
    {
        d.Supported = false; d.NotSupportedReason = "The area has no shell elements in the analysis."; return d;
    }

    // LaminateStiffness provides the thickness, the compliance of [A B; B D] and the Strains solve
    // used for every point.
    var ls = LaminateStiffness.Of(model, plies, 0);
    double thickness = ls.Thickness;
    // Ply strengths are compared as MPa, so every stress is converted by this factor.
    double mpaPerStress = u.StressToMPa;
    if (ls.Compliance == null || thickness <= 0)
    {
        d.Supported = false; d.NotSupportedReason = "The laminate has no stiffness."; return d;
    }

    // Through-thickness coordinates and the ply stiffnesses.
    int n = plies.Count;
    var zb = new double[n];
    var zt = new double[n];
    var q = new double[n][];
    var qb11 = new double[n];
    var qb22 = new double[n];
    // Plies are stacked from the bottom face −t/2 upward; a negative ply thickness is clamped to
    // zero. Example: three 1 mm plies give zb = −1.5, −0.5, 0.5 and zt = −0.5, 0.5, 1.5.
    double z = -thickness / 2;
    for (int i = 0; i < n; i++)
    {
        zb[i] = z;
        zt[i] = z + Math.Max(0, plies[i].Thickness);
        z = zt[i];
        // Q is the unrotated ply stiffness in its own axes, used for stresses after the strains
        // are turned.
        LaminateStiffness.PlyQ(mats[i], out double q11, out double q12, out double q22, out double q66);
        q[i] = [q11, q12, q22, q66];
        // Q̄11 and Q̄22 are in the panel axes and feed the transverse shear integrals for x and y.
        var qb = LaminateStiffness.PlyQbar(mats[i], plies[i].Angle);
        qb11[i] = qb[0, 0]; qb22[i] = qb[1, 1];
    }
    // Integration points of the transverse shear integral: the interfaces between the plies and the mid-surface.
    var ints = new List<double>();
    // The interfaces are the tops of all plies but the last, then the mid-surface z = 0. The
    // three-ply example gives −0.5, 0.5, 0.
    for (int i = 0; i < n - 1; i++) ints.Add(zt[i]);
    ints.Add(0);
    // Qx is divided by the reciprocal of compliance entry [3,3], and Qy by that of [4,4].
    double d11 = 1 / ls.Compliance[3, 3], d66 = 1 / ls.Compliance[4, 4];
    // Integrates Q̄·ζ from the bottom face to zz exactly, ply by ply, since Q̄ is constant within
    // a ply.
    double Intg(double zz, double[] qbs)
    {
        double tot = 0;
        for (int i = 0; i < n; i++)
        {
            // Plies wholly above zz contribute nothing.
            if (zz <= zb[i]) break;
            var zu = Math.Min(zz, zt[i]);
            // Example: one material, zz = 0 gives Q̄(0 − t²/4)/2 = −Q̄t²/8. With D11 = Q̄t³/12
            // this leads to |τ| = 1.5·Q/t.
            tot += qbs[i] * (zu * zu - zb[i] * zb[i]) / 2;
        }
        return tot;
    }
    var px = new double[ints.Count];
    var py = new double[ints.Count];
    // The integrals depend only on geometry, so they are computed once for all combinations.
    for (int i = 0; i < ints.Count; i++) { px[i] = Intg(ints[i], qb11); py[i] = Intg(ints[i], qb22); }

    var lambdas = new[] { f.LambdaPermanent, f.LambdaVariable, f.LambdaShortTerm };
    // Formats the governing N and M for the check steps.
    string Forces(double[] nn, double[] mm) =>
        $"Nx = {DesignFormat.Num(nn[0], 4)}, Ny = {DesignFormat.Num(nn[1], 4)}, Nxy = {DesignFormat.Num(nn[2], 4)} {u.LineLoadName}; Mx = {DesignFormat.Num(mm[0], 4)}, My = {DesignFormat.Num(mm[1], 4)}, Mxy = {DesignFormat.Num(mm[2], 4)} {u.MomentName}/{u.LengthName}";

    // The governing (ply, face, point) of every criterion mode and of the interlaminar shear.
    var gov = new Governing();
    // One governing record per mode slot; with Tsai–Wu only slot 0 is ever filled.
    var modeGov = new Governing[5];
    for (int j = 0; j < 5; j++) modeGov[j] = new Governing();
    string interH = "";

    foreach (var result in combs)
    {
        if (result.Shells.Count != r0.Shells.Count) continue; // a response for another model
        // The duration of the combination's cases selects λ, which scales every strength of this
        // result.
        int duration = Duration(result.Loads?.Combination, model.LoadCases);
        double lambda = lambdas[duration];
        bool spec = result.Spectrum.Count > 0;
        foreach (var cell in d.Cells)
        {
            // The element is looked up by the index taken from the first combination.
            var se = result.Shells[cell.Index];
            for (int p = -1; p < 4; p++)
            {
                double[] cpt;
                if (p < 0) cpt = se.Forces;
                else if (se.NodeForces == null) break; // a linear analysis has one value for the element
                else cpt = se.NodeForces[p];
                // The spectrum's signless increment of the eight values of the point.
                var sig = new double[8];
                // Values 0–2 are moments, 3–4 transverse shears and 5–7 membrane forces. Each
                // spectrum term adds |factor| times its modal shell force, so the increment is
                // always non-negative.
                if (spec) for (int i = 0; i < 8; i++)
                    foreach (var t in result.Spectrum) sig[i] += Math.Abs(t.Factor) * t.Result.ShellForce(cell.Index, i, p, t.Direction);
                // The spectrum: both signs of e and of k (max and min); without a spectrum: the values as they are.
                int lin = spec ? 4 : 1;
                for (int lc = 0; lc < lin; lc++)
                {
                    // se1 signs every value except Mxy and Nxy (indices 2 and 7), which take sk.
                    // For lc = 0…3 the pairs are (+,+), (−,+), (+,−), (−,−); for example, lc = 1
                    // subtracts the increment from the normal and shear values and adds it to the
                    // twisting and in-plane shear ones.
                    double se1 = lc % 2 == 0 ? 1.0 : -1.0, sk = lc < 2 ? 1.0 : -1.0;
                    var e8 = new double[8];
                    // The ASD scaling is applied after the spectrum increment.
                    for (int i = 0; i < 8; i++) e8[i] = (cpt[i] + (i is 2 or 7 ? sk : se1) * sig[i]) * alpha;
                    var nn = new[] { e8[5], e8[6], e8[7] };
                    var mm = new[] { e8[0], e8[1], e8[2] };
                    // A sign case the laminate can't solve is skipped.
                    if (!ls.Strains(nn, mm, out var eps, out var kap)) continue;
                    // Every ply: top and bottom.
                    for (int i = 0; i < n; i++)
                    {
                        var m = mats[i];
                        // The strengths depend on the ply's material and λ, so they are rebuilt
                        // for each ply.
                        var sds = DesignStrengths(m, f, asd, lambda);
                        for (int fc = 0; fc < 2; fc++)
                        {
                            // fc = 0 is the bottom face of the ply and fc = 1 its top.
                            double zz = fc == 0 ? zb[i] : zt[i];
                            ToPlyAxes(eps[0] + zz * kap[0], eps[1] + zz * kap[1], eps[2] + zz * kap[2],
                                plies[i].Angle, out var e1, out var e2, out var g12);
                            // The stresses come from the unrotated Q in ply axes: σ1 = Q11·e1 +
                            // Q12·e2, σ2 = Q12·e1 + Q22·e2, τ12 = Q66·γ12.
                            double s1 = (q[i][0] * e1 + q[i][1] * e2) * mpaPerStress,
                                   s2 = (q[i][1] * e1 + q[i][2] * e2) * mpaPerStress,
                                   t12 = q[i][3] * g12 * mpaPerStress;
                            double r = Utilization(f.Criterion, s1, s2, t12, sds.Xt, sds.Xc, sds.Yt, sds.Yc, sds.S12, out var mode);
                            // The cell keeps its worst ratio over all combinations, points, plies
                            // and faces.
                            if (r > cell.PlyRatio) cell.PlyRatio = r;
                            var modeRatios = ModeRatios(f.Criterion, s1, s2, t12, sds.Xt, sds.Xc, sds.Yt, sds.Yc, sds.S12);
                            for (int md = 0; md < 5; md++)
                            {
                                if (double.IsNaN(modeRatios[md])) continue;
                                // Tsai–Wu values go to slot 5 of the cell; the other criteria use
                                // the slot of their mode. A NaN slot takes the first value it
                                // receives.
                                int slot = f.Criterion == CompositeCriterion.TsaiWu ? 5 : md;
                                if (double.IsNaN(cell.Modes[slot]) || modeRatios[md] > cell.Modes[slot]) cell.Modes[slot] = modeRatios[md];
                                // Only a strictly larger ratio replaces the record, so the first
                                // point found keeps a tie; the initial Ratio of −1 lets any
                                // non-negative value in.
                                if (modeRatios[md] <= modeGov[md].Ratio) continue;
                                var g = modeGov[md];
                                g.Ratio = modeRatios[md]; g.Combination = result.Title; g.S1 = s1; g.S2 = s2; g.T12 = t12;
                                // New nn and mm arrays are made for every sign case, so the stored
                                // references are not overwritten later.
                                g.N = nn; g.M = mm;
                                g.D = sds; g.Factor = lambda; g.Duration = DurationNames[duration];
                                // For Tsai–Wu the label is the dominant term reported by
                                // Utilization.
                                g.Mode = f.Criterion == CompositeCriterion.TsaiWu ? mode : ModeNames[md];
                                g.Mat = m;
                                g.Where = $"ply {i + 1} ({m.Name}, θ = {plies[i].Angle:0.#}°), {(fc == 0 ? "bottom" : "top")} (z = {DesignFormat.Num(zz * u.LengthToMm, 3)} mm), element {cell.Index + 1}{(p < 0 ? " centre" : " corner " + (p + 1))}";
                            }
                        }
                    }

                    // Interlaminar shear: τ = √(τxz² + τyz²) with the equilibrium stresses.
                    double qx = e8[3], qy = e8[4];
                    for (int i = 0; i < ints.Count; i++)
                    {
                        // Only magnitudes are kept, so the sign of the first-moment integral does
                        // not matter.
                        double txz = Math.Abs(qx * px[i] / d11) * mpaPerStress, tyz = Math.Abs(qy * py[i] / d66) * mpaPerStress,
                               tau = Math.Sqrt(txz * txz + tyz * tyz);
                        // lower is the first ply whose top reaches the point, within a 1e-12
                        // tolerance.
                        int lower = 0;
                        while (lower < n - 1 && ints[i] > zt[lower] + 1e-12) lower++;
                        // A point on lower's top lies between two plies; a point strictly inside a
                        // ply gives upper = lower. In the three-ply example z = −0.5 gives plies 1
                        // and 2, while z = 0 stays inside ply 2.
                        int upper = Math.Min(n - 1, ints[i] >= zt[lower] - 1e-12 && lower < n - 1 ? lower + 1 : lower);
                        // The weaker of the two adjacent plies governs.
                        double s13 = Math.Min(DesignStrengths(mats[lower], f, asd, lambda).S13, DesignStrengths(mats[upper], f, asd, lambda).S13);
                        double r = tau / s13;
                        if (r > cell.InterlaminarRatio) cell.InterlaminarRatio = r;
                        if (r > gov.Ratio)
                        {
                            gov.Ratio = r; gov.Combination = result.Title; gov.Tx = txz; gov.Ty = tyz; gov.Q = new[] { qx, qy };
                            // Strengths is a struct, so this S13 change affects only the governing
                            // record's copy.
                            gov.D = DesignStrengths(mats[lower], f, asd, lambda); gov.D.S13 = s13;
                            gov.Factor = lambda; gov.Duration = DurationNames[duration];
                            string where = lower == upper ? $"in ply {lower + 1}" : $"between plies {lower + 1} and {upper + 1}";
                            interH = $"{where} (z = {DesignFormat.Num(ints[i] * u.LengthToMm, 3)} mm), element {cell.Index + 1}{(p < 0 ? " centre" : " corner " + (p + 1))}";
                        }
                    }
                }
            }
        }
    }

    string goalS = asd ? "ASD (allowable combinations)" : "LRFD (strength combinations)";
    string critS = CompositeDesignFactors.CriterionName(f.Criterion);
    string method = $"Ply Failure ({critS} {(asd ? "ASD" : "LRFD")})";
    for (int md = 0; md < 5; md++)
    {
        var g = modeGov[md];
        // A ratio still at −1 means the mode never occurred, for example a sign that never arose
        // or Tsai–Wu slots 1–4, and no check is added.
        if (g.Ratio < 0) continue;
        bool inter = f.Criterion == CompositeCriterion.TsaiWu;
        var ck = new DesignCheck
        {
            Name = inter ? "Interaction" : ModeTitles[md],
            Clause = inter ? "Tsai–Wu" : (critS + ", " + ModeConditions[md]),
            Combination = g.Combination, Group = method,
            Demand = $"σ1 = {DesignFormat.Num(g.S1, 4)}, σ2 = {DesignFormat.Num(g.S2, 4)}, τ12 = {DesignFormat.Num(g.T12, 4)} MPa",
            Capacity = ModeCapacity(f.Criterion, md, g.D, g.Mode),
            Ratio = g.Ratio,
        };
        ck.Steps.Add("Critical point: " + g.Where + ".");
        ck.Steps.Add($"Forces ({g.Combination}{(asd && alpha != 1.0 ? ", ÷ " + DesignFormat.Num(1.0 / alpha, 3) : "")}): {Forces(g.N!, g.M!)}.");
        ck.Steps.Add("Strains and curvatures: [ε; κ] = [A B; B D]⁻¹ · [N; M]; at height z: ε + z·κ, turned into the ply's axes (1 along the fibers); σ = Q · (ε1, ε2, γ12).");
        ck.Steps.Add(DesignStrengthText(g.Mat!, f, asd, g.Factor, g.Duration, g.D));
        ck.Steps.Add(ModeText(f.Criterion, md, g));
        d.Checks.Add(ck);
    }
    // The interlaminar check is added only if at least one shear point was rated.
    if (gov.Ratio >= 0)
    {
        double mag = Math.Sqrt(gov.Tx * gov.Tx + gov.Ty * gov.Ty);
        var ck = new DesignCheck
        {
            Name = "Interlaminar Shear", Clause = "τ = Q·S / D (equilibrium)",
            Combination = gov.Combination, Group = method,
            Demand = "τ = " + DesignFormat.Num(mag, 4) + " MPa",
            Capacity = "S13,d = " + DesignFormat.Num(gov.D.S13, 4) + " MPa",
            Ratio = gov.Ratio,
        };
        ck.Steps.Add("Governing point: " + interH + ".");
        ck.Steps.Add($"Transverse shear forces ({gov.Combination}): Qx = {DesignFormat.Num(gov.Q![0], 4)}, Qy = {DesignFormat.Num(gov.Q[1], 4)} {u.LineLoadName}.");
        ck.Steps.Add($"By equilibrium τxz(z) = Qx·Sx(z)/D11, Sx(z) = ∫ Q̄11·ζ dζ from the bottom face to z (D11 = 1/d11 of [A B; B D]⁻¹; 1.5·Q/t for a single material): τxz = {DesignFormat.Num(gov.Tx, 4)} MPa, τyz = {DesignFormat.Num(gov.Ty, 4)} MPa, τ = √(τxz² + τyz²) = {DesignFormat.Num(mag, 4)} MPa.");
        ck.Steps.Add($"S13,d = {(asd ? "λ·C·S13/Ω" : "φ·λ·C·S13")} = {DesignFormat.Num(gov.D.S13, 4)} MPa ({gov.Duration} load, λ = {DesignFormat.Num(gov.Factor, 3)}); ratio = {DesignFormat.Num(mag, 4)} / {DesignFormat.Num(gov.D.S13, 4)} = {DesignFormat.Num(gov.Ratio, 3)}.");
        d.Checks.Add(ck);
    }

    // ss is not null here, because its plies were found above.
    d.Info.Add($"Composite panel, shell section {ss!.Name}: {n} plies, t = {DesignFormat.Num(thickness * u.LengthToMm, 4)} mm, {(ls.Symmetric ? "symmetric" : "not symmetric (B ≠ 0)")}.");
    d.Info.Add($"Method: {goalS}; design strengths {(asd ? "Ra = λ·C·Rk/Ω" : "Rd = φ·λ·C·Rk")}; criterion {CompositeDesignFactors.CriterionName(f.Criterion)}; factor set \"{f.Name}\".");
    d.Info.Add(asd
        ? $"Ω: fiber tension {DesignFormat.Num(f.OmegaFibreTension, 3)}, fiber compression {DesignFormat.Num(f.OmegaFibreCompression, 3)}, matrix {DesignFormat.Num(f.OmegaMatrix, 3)}, in-plane shear {DesignFormat.Num(f.OmegaShear, 3)}, interlaminar {DesignFormat.Num(f.OmegaInterlaminar, 3)}; " +
          $"λ: permanent {DesignFormat.Num(f.LambdaPermanent, 3)}, variable {DesignFormat.Num(f.LambdaVariable, 3)}, short-term {DesignFormat.Num(f.LambdaShortTerm, 3)}; C: fiber {DesignFormat.Num(f.EnvironmentFibre, 3)}, matrix {DesignFormat.Num(f.EnvironmentMatrix, 3)}."
        : $"φ: fiber tension {DesignFormat.Num(f.PhiFibreTension, 3)}, fiber compression {DesignFormat.Num(f.PhiFibreCompression, 3)}, matrix {DesignFormat.Num(f.PhiMatrix, 3)}, in-plane shear {DesignFormat.Num(f.PhiShear, 3)}, interlaminar {DesignFormat.Num(f.PhiInterlaminar, 3)}; " +
          $"λ: permanent {DesignFormat.Num(f.LambdaPermanent, 3)}, variable {DesignFormat.Num(f.LambdaVariable, 3)}, short-term {DesignFormat.Num(f.LambdaShortTerm, 3)}; C: fiber {DesignFormat.Num(f.EnvironmentFibre, 3)}, matrix {DesignFormat.Num(f.EnvironmentMatrix, 3)}.");
    // The note is added only when every composite factor equals 1.0.
    if (f.AllFactorsOne)
        d.Notes.Add("The composite design factors are all 1.0: the plies are checked against their characteristic strengths, with no safety margin. Set the factors of the project's standard or specification in Design → Codes → Composite Panels.");
    d.Notes.Add("First-ply failure at the bottom and top of every ply, at the centre and corners of every element. Transverse shear stresses by equilibrium (exact for cylindrical bending of a symmetric laminate, an estimate otherwise). Not checked: free edges, holes and cut-outs, connections, sandwich cores. Check the deflections with the service combinations and the stability with Analysis → Buckling.");
    return d;
}

/// <summary>The ply strengths (X, Y, S), multiplied by their factors (Ra = λ·C·Rk/Ω for ASD and Rd = φ·λ·C·Rk for LRFD).</summary>
private static Strengths DesignStrengths(CompositeMaterial m, CompositeDesignFactors f, bool asd, double lambda)
{
    // λ times the environment factor; the fiber factor scales X, and the matrix factor scales Y
    // and both shear strengths.
    double cFibre = lambda * f.EnvironmentFibre, cMatrix = lambda * f.EnvironmentMatrix;
    // ASD divides by Ω and LRFD multiplies by φ. Example: Xt = 1000, λ = 0.8, C = 0.9 and Ω = 2
    // give 1000 × 0.72 / 2 = 360.
    return new Strengths
    {
        Xt = m.Xt * cFibre * (asd ? 1.0 / f.OmegaFibreTension : f.PhiFibreTension),
        Xc = m.Xc * cFibre * (asd ? 1.0 / f.OmegaFibreCompression : f.PhiFibreCompression),
        Yt = m.Yt * cMatrix * (asd ? 1.0 / f.OmegaMatrix : f.PhiMatrix),
        Yc = m.Yc * cMatrix * (asd ? 1.0 / f.OmegaMatrix : f.PhiMatrix),
        S12 = m.S12 * cMatrix * (asd ? 1.0 / f.OmegaShear : f.PhiShear),
        S13 = m.S13 * cMatrix * (asd ? 1.0 / f.OmegaInterlaminar : f.PhiInterlaminar),
    };
}

/// <summary>
/// A value type, so each assignment copies all six strengths.
/// </summary>
private struct Strengths
{
    public double Xt, Xc, Yt, Yc, S12, S13;
}

/// <summary>The utilisation of each individual mode – or a single "Interaction" for Tsai–Wu (its one inequality).</summary>
internal static double[] ModeRatios(CompositeCriterion c, double s1, double s2, double t12,
    double xt, double xc, double yt, double yc, double s)
{
    // NaN marks a mode that does not apply: the opposite-sign mode of each direction, and the
    // shear slot under Hashin.
    var r = new[] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
    if (c == CompositeCriterion.TsaiWu)
    {
        // Tsai–Wu has one inequality, so its single ratio goes in slot 0 and the rest stay NaN.
        double m = Utilization(c, s1, s2, t12, xt, xc, yt, yc, s, out _);
        r[0] = m; // shown in the "Interaction" row
        return r;
    }
    double ps = t12 / s;
    bool hashin = c == CompositeCriterion.Hashin;
    // The sign of each stress fills exactly one of its two slots; Hashin fiber compression stays
    // linear, as in Utilization.
    if (s1 >= 0) r[0] = hashin ? Math.Sqrt(Math.Pow(s1 / xt, 2) + ps * ps) : s1 / xt; else r[1] = -s1 / xc;
    if (s2 >= 0) r[2] = hashin ? Math.Sqrt(Math.Pow(s2 / yt, 2) + ps * ps) : s2 / yt;
    else r[3] = hashin ? Math.Sqrt(Math.Pow(s2 / yc, 2) + ps * ps) : -s2 / yc;
    // Hashin folds shear into the other modes, so only maximum stress rates shear alone.
    if (!hashin) r[4] = Math.Abs(t12) / s;
    return r;
}

/// <summary>
/// Builds the capacity text of a check. Tsai–Wu lists its label and all five in-plane strengths;
/// Hashin tension and matrix modes add S12 because their formula uses it.
/// </summary>
private static string ModeCapacity(CompositeCriterion c, int md, Strengths d, string mode)
{
    if (c == CompositeCriterion.TsaiWu)
        return $"{mode}; Xt {DesignFormat.Num(d.Xt, 4)}, Xc {DesignFormat.Num(d.Xc, 4)}, Yt {DesignFormat.Num(d.Yt, 4)}, Yc {DesignFormat.Num(d.Yc, 4)}, S12 {DesignFormat.Num(d.S12, 4)} MPa";
    bool h = c == CompositeCriterion.Hashin;
    return md switch
    {
        0 => "Xt = " + DesignFormat.Num(d.Xt, 4) + (h ? ", S12 = " + DesignFormat.Num(d.S12, 4) : "") + " MPa",
        1 => "Xc = " + DesignFormat.Num(d.Xc, 4) + " MPa",
        2 => "Yt = " + DesignFormat.Num(d.Yt, 4) + (h ? ", S12 = " + DesignFormat.Num(d.S12, 4) : "") + " MPa",
        3 => "Yc = " + DesignFormat.Num(d.Yc, 4) + (h ? ", S12 = " + DesignFormat.Num(d.S12, 4) : "") + " MPa",
        _ => "S12 = " + DesignFormat.Num(d.S12, 4) + " MPa",
    };
}

/// <summary>
/// Shows each in-plane characteristic strength next to its design value; S13 is reported by the
/// interlaminar check instead.
/// </summary>
private static string DesignStrengthText(CompositeMaterial m, CompositeDesignFactors f, bool asd, double lambda,
    string duration, Strengths d)
{
    string goal = asd ? "Ra = λ·C·Rk/Ω" : "Rd = φ·λ·C·Rk";
    return $"Design strengths ({goal}, {duration} load λ = {DesignFormat.Num(lambda, 3)}, C fiber {DesignFormat.Num(f.EnvironmentFibre, 3)}, matrix {DesignFormat.Num(f.EnvironmentMatrix, 3)}) of {m.Name}: " +
           $"Xt {DesignFormat.Num(m.Xt, 4)} → {DesignFormat.Num(d.Xt, 4)}, Xc {DesignFormat.Num(m.Xc, 4)} → {DesignFormat.Num(d.Xc, 4)}, Yt {DesignFormat.Num(m.Yt, 4)} → {DesignFormat.Num(d.Yt, 4)}, Yc {DesignFormat.Num(m.Yc, 4)} → {DesignFormat.Num(d.Yc, 4)}, S12 {DesignFormat.Num(m.S12, 4)} → {DesignFormat.Num(d.S12, 4)} MPa.";
}

/// <summary>
/// Writes the formula of one mode with the governing stresses and strengths; Tsai–Wu hands over to
/// CriterionText, whose text covers the whole interaction.
/// </summary>
private static string ModeText(CompositeCriterion c, int md, Governing g)
{
    if (c == CompositeCriterion.TsaiWu) return CriterionText(c, g);
    double s1 = g.S1, s2 = g.S2, t12 = g.T12; var d = g.D;
    bool hashin = c == CompositeCriterion.Hashin;
    string expr = md switch
    {
        0 => hashin ? $"√((σ1/Xt)² + (τ12/S12)²) = √(({DesignFormat.Num(s1, 4)}/{DesignFormat.Num(d.Xt, 4)})² + ({DesignFormat.Num(t12, 4)}/{DesignFormat.Num(d.S12, 4)})²)"
            : "σ1/Xt = " + DesignFormat.Num(s1, 4) + "/" + DesignFormat.Num(d.Xt, 4),
        1 => "−σ1/Xc = " + DesignFormat.Num(-s1, 4) + "/" + DesignFormat.Num(d.Xc, 4),
        2 => hashin ? $"√((σ2/Yt)² + (τ12/S12)²) = √(({DesignFormat.Num(s2, 4)}/{DesignFormat.Num(d.Yt, 4)})² + ({DesignFormat.Num(t12, 4)}/{DesignFormat.Num(d.S12, 4)})²)"
            : "σ2/Yt = " + DesignFormat.Num(s2, 4) + "/" + DesignFormat.Num(d.Yt, 4),
        3 => hashin ? $"√((σ2/Yc)² + (τ12/S12)²) = √(({DesignFormat.Num(s2, 4)}/{DesignFormat.Num(d.Yc, 4)})² + ({DesignFormat.Num(t12, 4)}/{DesignFormat.Num(d.S12, 4)})²) (transverse shear strength Yc/2)"
            : "−σ2/Yc = " + DesignFormat.Num(-s2, 4) + "/" + DesignFormat.Num(d.Yc, 4),
        _ => "|τ12|/S12 = " + DesignFormat.Num(Math.Abs(t12), 4) + "/" + DesignFormat.Num(d.S12, 4),
    };
    return "Ratio = " + expr + " = " + DesignFormat.Num(g.Ratio, 3);
}

/// <summary>The formula of the criteria (maximum stress; Hashin's failure indices; Tsai–Wu).</summary>
private static string CriterionText(CompositeCriterion c, Governing g)
{
    double s1 = g.S1, s2 = g.S2, t12 = g.T12; var d = g.D;
    switch (c)
    {
    case CompositeCriterion.MaximumStress:
        return $"Maximum stress: σ1/{(s1 >= 0 ? "Xt" : "Xc")} = {DesignFormat.Num(Math.Abs(s1), 4)}/{DesignFormat.Num(s1 >= 0 ? d.Xt : d.Xc, 4)}, σ2/{(s2 >= 0 ? "Yt" : "Yc")} = {DesignFormat.Num(Math.Abs(s2), 4)}/{DesignFormat.Num(s2 >= 0 ? d.Yt : d.Yc, 4)}, |τ12|/S12 = {DesignFormat.Num(Math.Abs(t12), 4)}/{DesignFormat.Num(d.S12, 4)} → ratio {DesignFormat.Num(g.Ratio, 3)} ({g.Mode}).";
    case CompositeCriterion.TsaiWu:
        // R is recovered as 1/ratio, matching Utilization's return of 1/R.
        return $"Tsai–Wu: F1σ1 + F2σ2 + F11σ1² + F22σ2² + F66τ12² + 2F12σ1σ2 = 1 with F1 = 1/Xt − 1/Xc, F2 = 1/Yt − 1/Yc, "
             + "F11 = 1/(Xt·Xc), F22 = 1/(Yt·Yc), F66 = 1/S12², F12 = −½√(F11·F22); "
             + $"the stresses reach it at R = {DesignFormat.Num(g.Ratio > 0 ? 1.0 / g.Ratio : 0.0, 4)} times → ratio 1/R = {DesignFormat.Num(g.Ratio, 3)} ({g.Mode}).";
    default: // Hashin
        string lf = s1 >= 0 ? $"fiber tension √((σ1/Xt)² + (τ12/S12)²) = √(({DesignFormat.Num(s1, 4)}/{DesignFormat.Num(d.Xt, 4)})² + ({DesignFormat.Num(t12, 4)}/{DesignFormat.Num(d.S12, 4)})²)"
            : "fiber compression −σ1/Xc = " + DesignFormat.Num(-s1, 4) + "/" + DesignFormat.Num(d.Xc, 4);
        string lm = s2 >= 0 ? $"matrix tension √((σ2/Yt)² + (τ12/S12)²) = √(({DesignFormat.Num(s2, 4)}/{DesignFormat.Num(d.Yt, 4)})² + ({DesignFormat.Num(t12, 4)}/{DesignFormat.Num(d.S12, 4)})²)"
            : $"matrix compression √((σ2/Yc)² + (τ12/S12)²) = √(({DesignFormat.Num(s2, 4)}/{DesignFormat.Num(d.Yc, 4)})² + ({DesignFormat.Num(t12, 4)}/{DesignFormat.Num(d.S12, 4)})²) (transverse shear strength Yc/2)";
        return $"Hashin: {lf}; {lm} → ratio {DesignFormat.Num(g.Ratio, 3)} ({g.Mode}).";
    }
}

/// <summary>
/// Holds the worst point found so far for one mode or for interlaminar shear; a Ratio of −1 means
/// nothing has been recorded.
/// </summary>
private sealed class Governing
{
    /// <summary>
    /// S1, S2 and T12 are the ply-check stresses; Tx and Ty are the interlaminar τxz and τyz.
    /// </summary>
    public double S1, S2, T12, Tx, Ty;
    public double[]? N, M, Q;
    public Strengths D;
    public double Factor;
    public CompositeMaterial? Mat;
    public double Ratio = -1;
    public string Combination = "", Mode = "", Where = "", Duration = "";
}
}
