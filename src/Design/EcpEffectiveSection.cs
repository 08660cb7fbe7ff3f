/*
 * Reduces a cold-formed C section to its effective section. Compute builds flat elements from the
 * geometry's centre line and finds the gross centroid. In each pass it evaluates a linear stress
 * field about the current neutral axis, reduces compressed flanges with their lips, then remaining
 * lips, then webs, and records every ineffective part as a Strip. The strips' first moment shifts
 * the neutral axis, and the pass repeats until the axis settles; the final strips give effective
 * area, second moment and extreme-fibre distance. Flange07 shares the pass's stress function,
 * strip collector, done flags and result log, so it only makes sense when called inside that loop.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>Result of an effective section calculation for a cold-formed section.</summary>
public sealed class EcpEffective
{
    /// <summary>Effective area of the section.</summary>
    public double Area;
    /// <summary>Effective second moment about the effective neutral axis (converged iteratively).</summary>
    public double I;
    /// <summary>Distance from the effective neutral axis to the extreme compression fibre (including half the steel thickness).</summary>
    public double C;
    /// <summary>Effective section modulus <c>I/C</c>.</summary>
    public double S => C > 0 ? I / C : 0;
    /// <summary>Smallest edge-stiffener reduction coefficient RI of the compressed flanges (1.0 when no edge stiffener governed).</summary>
    public double RI = 1.0;
    /// <summary>Per-element calculation log for reports.</summary>
    public readonly List<string> Steps = new();
}

/// <summary>
/// Effective-width method for cold-formed C sections: flat plate elements on the section centre line →
/// per-element reduction (flanges, lips, webs) → ineffective strips with their own offsets → effective
/// area, neutral axis and second moment.
/// </summary>
public static class EcpEffectiveWidth
{
    private struct Strip { public double A, D, I; }

    /// <summary>
    /// Poisson's ratio used in the plate-stiffness term of Fcr.
    /// </summary>
    private const double Mu = 0.3;

    /// <summary>Elastic critical plate buckling stress for buckling coefficient <paramref name="k"/>.</summary>
    public static double Fcr(double k, double E, double t, double b) => k * Math.PI * Math.PI * E / (12 * (1 - Mu * Mu)) * (t / b) * (t / b);

    /// <summary>Reduction factor ρ for the plate slenderness.</summary>
    public static double Rho(double lam) => lam <= 0.673 ? 1.0 : Math.Min(1.0, (lam - 0.22) / (lam * lam));

    /// <summary>Plate buckling coefficient k_σ for a web under bending/compression; <paramref name="psi"/> = f2/f1 (negative when f2 is tensile).</summary>
    public static double KWeb(double psi) =>
          psi >= 1 ? 4.0
        : psi >= -1 ? 7.8 - 7.5 * psi + 6.15 * psi * psi - 2.45 * psi * psi * psi
        : 5.98 * Math.Pow(1 - psi, 2);

    /// <summary>Plate slenderness λp = (b/t)/c·√(f/(100·kσ)) with fMPa in MPa.</summary>
    public static double Lam07(double bt, double fMPa, double k, double c) => bt / c * Math.Sqrt(fMPa / 100.0 / k);

    /// <summary>ρ = 1 for λ ≤ λc = (a+√(a²−4b))/2 and, above, (a·λ−b)/λ², limited to [0, 1].</summary>
    private static double RhoQ(double lam, double a, double b0)
    {
        // λc is the root of λ² − aλ + b = 0, where (aλ − b)/λ² reaches 1; e.g. a = 1.1 and b0 =
        // 0.26 (ψ = 1) give disc = 0.17 and λc ≈ 0.756.
        double disc = a * a - 4 * b0;
        // With no real root, λc is 0, so the formula applies to any positive λ and the clamp keeps
        // ρ in [0, 1].
        double lamC = disc > 0 ? (a + Math.Sqrt(disc)) / 2 : 0;
        // A non-positive λ (zero stress) gives 1; e.g. λ = 1 with a = 1.1 and b0 = 0.26 gives ρ =
        // 0.84.
        if (lam <= lamC || lam <= 0) return 1; return Math.Clamp((a * lam - b0) / (lam * lam), 0, 1);
    }
    /// <summary>ρ for a stiffened element, (a,b) = (1.1, 0.16 + 0.1ψ).</summary>
    public static double Rho07Stiffened(double lam, double psi) => RhoQ(lam, 1.1, 0.16 + 0.1 * psi);
    /// <summary>ρ for an unstiffened element, (a,b) = (1, 0.15 + 0.05ψ).</summary>
    public static double Rho07Unstiffened(double lam, double psi) => RhoQ(lam, 1.0, 0.15 + 0.05 * psi);
    /// <summary>ρ for webs under the 2001 edition, (a,b) = (1, 0.15 + 0.05ψ).</summary>
    public static double Rho01(double lam, double psi) => RhoQ(lam, 1.0, 0.15 + 0.05 * psi);
    /// <summary>k_σ for webs (2007 model).</summary>
    public static double K07Web(double psi) =>
          psi >= 1 ? 4.0
        : psi > 0 ? 8.2 / (1.05 + psi)
        : psi > -1 ? 7.81 - 6.29 * psi + 9.78 * psi * psi
        : psi == -1 ? 23.9
        : 5.98 * Math.Pow(1 - psi, 2);

    /// <param name="mode">0 = uniform compression (effective area only); 1 = bending with the stress varying along the section's second
    /// coordinate, I from <c>Ix</c>; 2 = bending with the stress varying along the first coordinate, I from <c>Iy</c>
    /// (for a doubled section the axis is placed at the gap and <paramref name="sign"/> is forced to +1). Modes 1 and 2 iterate the neutral axis.</param>
    /// <param name="sign">Direction of the compression side along the first coordinate in mode 2.</param>
    /// <param name="ecp2007">Use the 2007 rules for flanges, lips and webs.</param>
    /// <param name="ecp2001">Use the 2001 variant of the 2007 rules (implies <paramref name="ecp2007"/>).</param>
    public static EcpEffective Compute(ColdFormedGeometry g, double E, double fExt, int mode, int sign, bool ecp2007 = false, bool ecp2001 = false)
    {
        // The 2001 rules run through the 2007 branches and only change constants and log text, so
        // they need ecp2007 on.
        if (ecp2001) ecp2007 = true;
        var res = new EcpEffective();
        // The kinds array below is indexed per segment, so the centre line must have 6 points with
        // lips or 4 without.
        var p = g.CentreLine(); int nSeg = p.Count - 1; double t = g.T;
        // Element lengths and the gross section's centroid
        var len = new double[nSeg];
        // Full segment length, including the corner allowance; flat[i] is only the flat part.
        for (int i = 0; i < nSeg; i++) len[i] = Math.Sqrt(Math.Pow(p[i + 1][0] - p[i][0], 2) + Math.Pow(p[i + 1][1] - p[i][1], 2));
        // Gross area and first moments are built from segment midpoints with uniform thickness t.
        double A = 0, A0 = 0, A1 = 0;
        for (int i = 0; i < nSeg; i++)
        {
            A += len[i] * t;
            A0 += len[i] * t * (p[i][0] + p[i + 1][0]) / 2;
            A1 += len[i] * t * (p[i][1] + p[i + 1][1]) / 2;
        }
        // Gross centroid; every neutral-axis offset e is measured from here.
        double x0 = A0 / A, y1 = A1 / A;
        // A doubled section counts every strip twice, except in mode 2 where the axis is placed at the gap
        int mult = (g.IsDouble && mode != 2) ? 2 : 1;
        // For a doubled section in mode 2 the reference axis is placed at the gap and each strip
        // counts once.
        if (g.IsDouble && mode == 2) { x0 = -(g.Gap / 2 + t / 2); sign = +1; }
        // Element kinds: 0 = web, 1 = flange, 2 = lip
        int[] kinds = g.HasLips ? new[] { 2, 1, 0, 1, 2 } : new[] { 1, 0, 1 };
        // Every element of the same kind gets the same flat width from the geometry.
        double[] flat = new double[nSeg]; for (int i = 0; i < nSeg; i++) flat[i] = kinds[i] == 0 ? g.WWeb : kinds[i] == 1 ? g.WFlange : g.WLip;
        // Strip areas are subtracted from the geometry's gross area, not from the summed A above.
        double A_full = g.A;
        // Mode 0 has no bending axis, so no gross inertia is needed.
        double I_full = mode == 1 ? g.Ix : mode == 2 ? g.Iy : 0;
        // Lip inclination
        double thetaLip = g.Lips45 ? Math.PI / 4 : Math.PI / 2;
        // Distance of a point from the gross centroid towards the compression side
        Func<double[], double> dOf = pt => mode == 1 ? pt[1] - y1 : mode == 2 ? sign * (pt[0] - x0) : 0;
        // Largest centre-line distance toward compression; it is 0 in mode 0, where dOf is always
        // 0.
        double dMax = double.MinValue; foreach (var q in p) dMax = Math.Max(dMax, dOf(q));
        // e is the neutral-axis offset from the gross centroid, positive toward compression.
        double e = 0;
        List<Strip> strips = null;
        // Uniform compression does not depend on e, so mode 0 needs one pass; bending allows up to
        // 25.
        for (int iter = 0; iter < (mode == 0 ? 1 : 25); iter++)
        {
            // Adding half the thickness puts fExt at the outer face of the extreme fibre.
            double cExt = dMax - e + t / 2;
            strips = new List<Strip>();
            // Log and RI are rebuilt each pass, so only the final pass's values remain.
            res.Steps.Clear(); res.RI = 1.0;
            // Positive means compression; e.g. fExt = 200, cExt = 100 and dOf − e = 50 give 100,
            // and points past the neutral axis give tension.
            Func<double[], double> stress = pt => mode == 0 ? fExt : fExt * (dOf(pt) - e) / cExt;
            // Ineffective strip between flat-element coordinates s1 and s2 on segment k
            Action<int, bool, double, double> remove = (k, fromStart, s1, s2) =>
            {
                // Empty or inverted ranges add nothing, which is how fully effective elements are
                // skipped.
                if (s2 - s1 <= 1e-9) return;
                // The flat element is centred on the segment, leaving this corner allowance at
                // each end.
                double half = (len[k] - flat[k]) / 2;
                // With fromStart, s1 and s2 are measured from the flat's start; otherwise they are
                // measured back from its end.
                double lo = fromStart ? half + s1 : half + flat[k] - s2;
                double hi = fromStart ? half + s2 : half + flat[k] - s1;
                double tLo = lo / len[k], tHi = hi / len[k];
                double dLo = dOf(new[] { p[k][0] + (p[k + 1][0] - p[k][0]) * tLo, p[k][1] + (p[k + 1][1] - p[k][1]) * tLo });
                double dHi = dOf(new[] { p[k][0] + (p[k + 1][0] - p[k][0]) * tHi, p[k][1] + (p[k + 1][1] - p[k][1]) * tHi });
                double A = (s2 - s1) * t * mult;
                // The own term A·Δd²/12 accounts for a strip whose distance varies along it; it is
                // zero for a strip parallel to the axis.
                strips.Add(new Strip { A = A, D = (dLo + dHi) / 2, I = A * (dHi - dLo) * (dHi - dLo) / 12 });
            };
            // Elements reduced together with a flange are marked here so the lip loop skips them.
            var done = new bool[nSeg];
            // ---------------- flanges (kind 1) ----------------
            for (int k = 0; k < nSeg; k++)
            {
                if (kinds[k] != 1) continue;
                // The flange is rated at its more compressed end.
                double f = Math.Max(stress(p[k]), stress(p[k + 1]));
                int lipIdx = -1;
                // The lip is the preceding segment if that is a lip, otherwise the following one.
                if (g.HasLips) lipIdx = k - 1 >= 0 && kinds[k - 1] == 2 ? k - 1 : k + 1;
                if (f <= 0) continue;  // tension flange: fully effective
                double b = flat[k];
                if (ecp2007)
                {
                    Flange07(g, E, t, f, b, k, lipIdx, flat, stress, p, res, remove, done, ecp2001);
                }
                else if (!g.HasLips)
                {
                    // Older rules: unstiffened flange with k = 0.43 and ρ from Rho.
                    double fcr = Fcr(0.43, E, t, b), lam = Math.Sqrt(f / fcr), rho = Rho(lam), be = rho * b;
                    res.Steps.Add($"Flange (unstiffened): b/t = {DesignFormat.Num(b / t, 4)}, f = {DesignFormat.Stress(f)}, k = 0.43, λ̄ = {DesignFormat.Num(lam, 3)}, ρ = {DesignFormat.Num(rho, 3)}, be = {DesignFormat.Mm(be)} of {DesignFormat.Mm(b)}");
                    // q is the flange's junction with the web (p[1] for the first flange, p[2] for
                    // the last).
                    var q = k == 0 ? p[1] : p[2];
                    // The test is true only when the segment starts at the junction, so be is
                    // always kept next to the web and the removed strip runs to the free edge.
                    bool fromStart = Math.Abs(p[k][0] - q[0]) < 1e-9 && Math.Abs(p[k][1] - q[1]) < 1e-9;
                    remove(k, fromStart, be, b);
                    done[k] = true;
                }
                else
                {
                    // Flange with edge stiffener
                    bool fromStart = lipIdx == k - 1;
                    // d is the lip's flat width; D is the geometry's lip dimension, used only in
                    // the D/b ratio.
                    double d = flat[lipIdx], D = g.D;
                    // E.g. E = 200000 and f = 250 give S ≈ 36.2 and 0.328S ≈ 11.9.
                    double S = 1.28 * Math.Sqrt(E / f), bt = b / t;
                    double fLip = Math.Max(stress(p[lipIdx]), stress(p[lipIdx + 1]));
                    // A lip with no compression at either end is rated at the flange stress
                    // instead.
                    if (fLip <= 0) fLip = f;
                    double fcrD = Fcr(0.43, E, t, d);
                    double lamD = Math.Sqrt(fLip / fcrD);
                    double rhoD = Rho(lamD);
                    // The lip is reduced as an unstiffened element with k = 0.43.
                    double se = rhoD * d;
                    double RI, be1, be2, reff;
                    string cs;
                    if (bt <= 0.328 * S)
                    {
                        // Flange fully effective, lip reduced on its own
                        RI = 1.0;
                        // Equal halves of b make the removed range b/2 to b/2 empty, so the flange
                        // stays whole.
                        be1 = b / 2; be2 = b / 2;
                        reff = se;
                        cs = $"Flange + lip: b/t = {DesignFormat.Num(bt, 4)} ≤ 0.328S = {DesignFormat.Num(0.328 * S, 4)} (S = 1.28√(E/f) = {DesignFormat.Num(S, 4)}): no edge stiffener needed, flange fully effective; lip: d/t = {DesignFormat.Num(d / t, 4)}, k = 0.43, λ̄ = {DesignFormat.Num(lamD, 3)}, ρ = {DesignFormat.Num(rhoD, 3)}, d's = ds = {DesignFormat.Mm(reff)} of {DesignFormat.Mm(d)}";
                    }
                    else
                    {
                        // Ia is the smaller of two expressions, both scaled by t⁴.
                        double ia = Math.Min(399 * Math.Pow(t, 4) * Math.Pow(bt / S - 0.328, 3), Math.Pow(t, 4) * (115 * bt / S + 5));
                        // The lip's second moment depends on its inclination, 45° or 90°.
                        double isT = Math.Pow(d, 3) * t * Math.Pow(Math.Sin(thetaLip), 2) / 12;
                        // RI is capped at 1 when the lip is at least as stiff as required.
                        RI = Math.Min(1, isT / ia);
                        double nT = Math.Max(0.582 - bt / (4 * S), 1.0 / 3);
                        double dOverB = Math.Min(D / b, 0.8);
                        // The buckling coefficient grows with RI and is capped at 4 on the next
                        // line.
                        double kSig = dOverB <= 0.25 ? 3.57 * Math.Pow(RI, nT) + 0.43 : (4.82 - 5 * dOverB) * Math.Pow(RI, nT) + 0.43;
                        kSig = Math.Min(kSig, 4.0);
                        double lamF = Math.Sqrt(f / Fcr(kSig, E, t, b)), rhoF = Rho(lamF);
                        double beF = rhoF * b;
                        // be1 is measured from the lip edge and be2 from the web edge; e.g. b =
                        // 100, be = 80 and RI = 0.5 give be1 = 20, be2 = 60 and remove 20 to 40.
                        be1 = beF / 2 * RI; be2 = beF - be1;
                        // The lip's effective width is scaled by the same RI.
                        reff = se * RI;
                        cs = $"Flange + lip: b/t = {DesignFormat.Num(bt, 4)} > 0.328S = {DesignFormat.Num(0.328 * S, 4)}; Ia = {DesignFormat.Mm4(ia)}, Is = d³·t·(sin θ)²/12 = {DesignFormat.Mm4(isT)}, RI = {DesignFormat.Num(RI, 3)}, n = {DesignFormat.Num(nT, 3)}, D/b = {DesignFormat.Num(D / b, 3)}, k = {DesignFormat.Num(kSig, 3)}; " +
                            $"λ̄ = {DesignFormat.Num(lamF, 3)}, ρ = {DesignFormat.Num(rhoF, 3)}, be = {DesignFormat.Mm(beF)} (be1 = {DesignFormat.Mm(be1)}, be2 = {DesignFormat.Mm(be2)}); lip: λ̄ = {DesignFormat.Num(lamD, 3)}, ρ = {DesignFormat.Num(rhoD, 3)}, d's = {DesignFormat.Mm(se)}, ds = d's·RI = {DesignFormat.Mm(reff)}";
                    }
                    // keep the smallest (most governing) RI over all processed flanges as this section's effective report
                    res.RI = Math.Min(res.RI, RI);
                    res.Steps.Add(cs + " (f = " + DesignFormat.Stress(f) + ")");
                    remove(k, fromStart, be1, b - be2);
                    // The lip is measured from its flange junction, which lies at the opposite end
                    // of its segment.
                    remove(lipIdx, !fromStart, reff, d);
                    done[k] = true; done[lipIdx] = true;
                }
            }
            // ---------------- lips not handled together with a flange ----------------
            for (int i = 0; i < nSeg; i++)
            {
                // Handles lips whose flange was in tension and so was never reduced together with
                // it.
                if (kinds[i] != 2 || done[i]) continue;
                double f = Math.Max(stress(p[i]), stress(p[i + 1]));
                if (f <= 0) continue;
                double b = flat[i];
                // The 2007 slenderness uses constant 44 under the 2001 rules and 59 otherwise; the
                // older rules use the elastic Fcr.
                double lamL = ecp2007 ? Lam07(b / t, f, 0.43, ecp2001 ? 44 : 59) : Math.Sqrt(f / Fcr(0.43, E, t, b));
                double rhoC = ecp2007 ? Rho07Unstiffened(lamL, 1) : Rho(lamL);
                double reff = rhoC * b;
                res.Steps.Add($"Lip (unstiffened{(ecp2001 ? ", Table 2.4, Eq. 2.30/2.31" : ecp2007 ? ", Eq. 2.19/2.20" : "")}): d/t = {DesignFormat.Num(b / t, 4)}, f = {DesignFormat.Stress(f)}, k = 0.43, λ̄ = {DesignFormat.Num(lamL, 3)}, ρ = {DesignFormat.Num(rhoC, 3)}, be = {DesignFormat.Mm(reff)} of {DesignFormat.Mm(b)}");
                // A lip that follows its flange keeps its effective width at that junction; the
                // first lip ends at its flange, so it is measured from its end.
                bool fromStart = (i - 1 >= 0 && kinds[i - 1] == 1);
                remove(i, fromStart, reff, b);
            }
            // ---------------- webs (kind 0) ----------------
            for (int i = 0; i < nSeg; i++)
            {
                if (kinds[i] != 0) continue;
                double fA = stress(p[i]), fB = stress(p[i + 1]);
                // The reduction is measured from whichever end is more compressed.
                bool aCompressed = fA >= fB;
                double fHi = Math.Max(fA, fB), fLo = Math.Min(fA, fB);
                // A web with no compressed end is fully effective.
                if (fHi <= 0) continue;
                // E.g. fHi = 200 and fLo = −100 give ψ = −0.5.
                double psi = fLo / fHi;
                double b = flat[i];
                if (ecp2007)
                {
                    double k = K07Web(psi);
                    double lam = Lam07(b / t, fHi, k, 44), rho = ecp2001 ? Rho01(lam, psi) : Rho07Stiffened(lam, psi);
                    // For ψ < 0 only the compressed part counts; ψ = −0.5 gives b/1.5.
                    double bCompResident = psi >= 0 ? b : b / (1 - psi);
                    double beTotal = rho * bCompResident;
                    // E.g. ψ = 0.5 gives be1 = 2·be/4.5; be1 lies at the more compressed edge.
                    double be1; if (psi >= 1) be1 = 0.5 * beTotal; else if (psi >= 0) be1 = 2 * beTotal / (5 - psi); else be1 = 0.4 * beTotal;
                    double be2 = beTotal - be1;
                    res.Steps.Add($"Web ({(ecp2001 ? "Table 2.3, Eq. 2.30/2.31" : "Table 2.13, Eq. 2.17/2.18")}): h/t = {DesignFormat.Num(b / t, 4)}, f1 = {DesignFormat.Stress(fHi)}, f2 = {DesignFormat.Stress(fLo)}, ψ = {DesignFormat.Num(psi, 3)}, kσ = {DesignFormat.Num(k, 3)}, λp = {DesignFormat.Num(lam, 3)}, ρ = {DesignFormat.Num(rho, 3)}, " +
                        $"be = {DesignFormat.Mm(beTotal)}, be1 = {DesignFormat.Mm(be1)}, be2 = {DesignFormat.Mm(be2)} (compressed width {DesignFormat.Mm(bCompResident)} of {DesignFormat.Mm(b)})");
                    // The removed strip lies between be1 and be2 inside the compressed part; the
                    // tension part stays whole.
                    remove(i, aCompressed, be1, bCompResident - be2);
                }
                else
                {
                    double k = KWeb(psi), lam = Math.Sqrt(fHi / Fcr(k, E, t, b)), rho = Rho(lam);
                    double bSeg = rho * b;
                    // The compressed depth uses the same ψ split as the 2007 branch.
                    double bComp = psi >= 0 ? b : b / (1 - psi);
                    double be1 = bSeg / (3 - psi);
                    double be2 = psi >= 1 ? bSeg / 2 : (psi >= 0 ? bSeg - be1 : bSeg / (1 - psi) - be1);
                    // be1 is reset after be2 is computed, so for ψ ≥ 1 both are bSeg/2.
                    if (psi >= 1) be1 = bSeg / 2;
                    res.Steps.Add($"Web: h/t = {DesignFormat.Num(b / t, 4)}, f1 = {DesignFormat.Stress(fHi)}, f2 = {DesignFormat.Stress(fLo)}, ψ = {DesignFormat.Num(psi, 3)}, k = {DesignFormat.Num(k, 3)}, λ̄ = {DesignFormat.Num(lam, 3)}, ρ = {DesignFormat.Num(rho, 3)}, " +
                        $"be = {DesignFormat.Mm(bSeg)}, be1 = {DesignFormat.Mm(be1)}, be2 = {DesignFormat.Mm(be2)} (compressed width {DesignFormat.Mm(bComp)} of {DesignFormat.Mm(b)})");
                    remove(i, aCompressed, be1, bComp - be2);
                }
            }
            // effective area and shift of the neutral axis
            double aRed = 0, pd = 0; foreach (var s in strips) { aRed += s.A; pd += s.A * s.D; }
            res.Area = A_full - aRed;
            if (mode == 0) break;
            // Removing area with first moment pd moves the centroid by −pd/Aeff; e.g. A_full =
            // 1000 with one strip A = 100 at D = 50 gives e ≈ −5.56, away from compression.
            double eNew = -pd / res.Area;
            // The tolerance scales with section height but never drops below 1e-7 absolute.
            bool conv = Math.Abs(eNew - e) < 1e-7 * Math.Max(1, g.H);
            e = eNew;
            // Without convergence, the e from the 25th pass is used.
            if (conv) break;
        }
        if (mode != 0)
        {
            // Final second moment about the neutral axis
            double aRed = 0, piSum = 0;
            // Removed inertia about the gross centroid is each strip's A·D² plus its own term.
            foreach (var s in strips) { aRed += s.A; piSum += s.A * s.D * s.D + s.I; }
            res.Area = A_full - aRed;
            double Ibal = I_full - piSum;
            // Parallel-axis shift from the gross centroid to the effective neutral axis.
            res.I = Ibal - res.Area * e * e;
            // Same extreme-fibre distance as cExt, using the final e.
            res.C = dMax - e + t / 2;
            res.Steps.Add($"Neutral axis {DesignFormat.Mm(Math.Abs(e))} {(e >= 0 ? "above" : "below")} the centroid of the full section (compression side); Ie = {DesignFormat.Mm4(res.I)}, extreme compression fibre at {DesignFormat.Mm(res.C)} → Se = Ie/c = {DesignFormat.Mm3(res.S)}");
        }
        return res;
    }

    /// <summary>
    /// Compressed flange under the 2007/2001 rules: a plain unstiffened flange, or a flange with an edge stiffener
    /// whose effective widths follow from C2 = Is/Ia.
    /// </summary>
    /// <param name="b">Flat width of the compressed flange.</param>
    /// <param name="lipIdx">Index of the lip segment's flat element; <paramref name="done"/> marks both elements as fully handled.</param>
    private static void Flange07(ColdFormedGeometry g, double E, double t, double f, double b, int k, int lipIdx, double[] flat, Func<double[], double> stress, List<double[]> p, EcpEffective res, Action<int, bool, double, double> remove, bool[] done, bool e01 = false)
    {
        double bt = b / t;
        // These strings only label the log; they do not affect the numbers.
        string sec = e01 ? "§11.9.1" : "§13.10.2.1", pc = e01 ? "Eq. 11.4" : "Eq. 13.10", eao1 = e01 ? "Eq. 11.1" : "Eq. 13.7", eao2 = e01 ? "Eq. 11.2" : "Eq. 13.8", ebc = e01 ? "Eq. 11.3" : "Eq. 13.9", son = e01 ? "Eq. 11.5" : "Eq. 13.11";
        if (!g.HasLips)
        {
            // Unstiffened flange
            double cEo = e01 ? 44 : 59;
            // The slenderness constant is 44 under the 2001 rules and 59 otherwise.
            double lamP = Lam07(bt, f, 0.43, cEo), rho = Rho07Unstiffened(lamP, 1), beU = rho * b;
            res.Steps.Add($"Flange (unstiffened, {(e01 ? "Table 2.4, Eq. 2.30/2.31" : "Table 2.14, Eq. 2.19/2.20")}): b/t = {DesignFormat.Num(bt, 4)}, f = {DesignFormat.Stress(f)}, kσ = 0.43, λp = (b/t)/{DesignFormat.Num(cEo, 4)}·√(f/kσ) = {DesignFormat.Num(lamP, 3)}, ρ = {DesignFormat.Num(rho, 3)}, be = {DesignFormat.Mm(beU)} of {DesignFormat.Mm(b)}");
            var q = k == 0 ? p[1] : p[2];
            // True only when the segment starts at the web junction, so the effective width is
            // kept next to the web.
            bool fromStart = Math.Abs(p[k][0] - q[0]) < 1e-9 && Math.Abs(p[k][1] - q[1]) < 1e-9;
            remove(k, fromStart, beU, b);
            done[k] = true;
            return;
        }
        bool fromStartLip = lipIdx == k - 1;
        double d = flat[lipIdx], D = g.D, thetaLip = g.Lips45 ? Math.PI / 4 : Math.PI / 2;
        double S = 1.28 * Math.Sqrt(E / f);
        // The lip is rated at the flange stress with constant 44 in both editions.
        double lamL = Lam07(d / t, f, 0.43, 44), rhoL = Rho07Unstiffened(lamL, 1), reff = rhoL * d;
        if (bt <= S / 3)
        {
            // Flange fully effective; the lip is fully effective under the 2001 rules and reduced on its own otherwise
            double bf1 = b / 2, bf2 = b / 2;
            // Under the 2001 rules the lip stays whole; otherwise its own reduction applies.
            double dEff = e01 ? d : reff;
            string lipText = e01
                ? $"lip fully effective, ds = d's = d = {DesignFormat.Mm(d)} ({eao1})"
                : $"lip: d/t = {DesignFormat.Num(d / t, 4)}, kσ = 0.43, λp = {DesignFormat.Num(lamL, 3)}, ρ = {DesignFormat.Num(rhoL, 3)}, ds = d's = {DesignFormat.Mm(dEff)} of {DesignFormat.Mm(d)}";
            string cs2 = $"Flange + lip ({sec}): b/t = {DesignFormat.Num(bt, 4)} ≤ S/3 = {DesignFormat.Num(S / 3, 4)} (S = 1.28√(E/f) = {DesignFormat.Num(S, 4)}, {pc}): Ia = 0, be = b ({eao1}); " + lipText;
            res.Steps.Add(cs2 + " (f = " + DesignFormat.Stress(f) + ")");
            // Equal halves give an empty range, so the flange stays whole.
            remove(k, fromStartLip, bf1, b - bf2);
            remove(lipIdx, !fromStartLip, dEff, d);
            done[k] = true; done[lipIdx] = true;
            return;
        }
        // Ia is chosen by whether b/t reaches S and is then scaled by t⁴.
        double ia = bt >= S ? 115 * bt / S + 5 : 399 * Math.Pow(bt / S - 0.33, 3);
        ia *= Math.Pow(t, 4);
        double isT = Math.Pow(d, 3) * t * Math.Pow(Math.Sin(thetaLip), 2) / 12;
        // C2 is capped at 1; a non-positive Ia is treated as fully adequate.
        double C2 = ia > 0 ? Math.Min(1, isT / ia) : 1;
        // n = 1/2 for S/3 < b/t < S, 1/3 for b/t ≥ S; D/b capped at 0.8
        double nT = bt < S ? 0.5 : 1.0 / 3;
        double dOverB = Math.Min(D / b, 0.8);
        // kσ is capped at 4 for D/b ≤ 0.25 and at 5.25 − 5·D/b otherwise.
        double kSig = dOverB <= 0.25 ? Math.Min(4, 3.57 * Math.Pow(C2, nT) + 0.43) : Math.Min(5.25 - 5 * dOverB, (4.82 - 5 * dOverB) * Math.Pow(C2, nT) + 0.43);
        double lamF = Lam07(bt, f, kSig, 44), rhoF = Rho07Unstiffened(lamF, 1), be = rhoF * b;
        // be1 is measured from the lip-side edge; the strip between be1 and b − be2 is removed.
        double be1 = C2 * be / 2, be2 = be - be1;
        // The lip's effective width is scaled by C2.
        double cUnr = C2 * reff;
        string secCond = bt < S ? "S/3 < b/t < S, " + eao2 : "b/t ≥ S, " + ebc;
        res.Steps.Add($"Flange + lip ({sec}, {secCond}): b/t = {DesignFormat.Num(bt, 4)}, S = {DesignFormat.Num(S, 4)}; Ia = {DesignFormat.Mm4(ia)}, Is = d³·t·(sin θ)²/12 = {DesignFormat.Mm4(isT)} ({son}), C2 = Is/Ia = {DesignFormat.Num(C2, 3)}, " +
            $"D/b = {DesignFormat.Num(D / b, 3)}, kσ = {DesignFormat.Num(kSig, 3)}; λp = (b/t)/44·√(f/kσ) = {DesignFormat.Num(lamF, 3)}, ρ = (λp − 0.2)/λp² = {DesignFormat.Num(rhoF, 3)}, be = {DesignFormat.Mm(be)} (be1 = C2·be/2 = {DesignFormat.Mm(be1)}, be2 = {DesignFormat.Mm(be2)}); " +
            $"lip: λp = {DesignFormat.Num(lamL, 3)}, ρ = {DesignFormat.Num(rhoL, 3)}, d's = {DesignFormat.Mm(reff)}, ds = C2·d's = {DesignFormat.Mm(cUnr)}" + " (f = " + DesignFormat.Stress(f) + ")");
        // RI reports the smallest C2 over all compressed flanges.
        res.RI = Math.Min(res.RI, C2);
        remove(k, fromStartLip, be1, b - be2);
        remove(lipIdx, !fromStartLip, cUnr, d);
        done[k] = true; done[lipIdx] = true;
    }
}
