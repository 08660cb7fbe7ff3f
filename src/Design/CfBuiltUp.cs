/*
 * Computes the clear spacing between connectors of a back-to-back pair of cold-formed C sections
 * from the member length and connector count. ModifiedY uses that spacing to raise the y-axis
 * slenderness, while SpacingCheck compares it with the compression, flexure and tension spacing
 * limits and keeps the governing ratio. Both methods call Spacing first, so a change to the
 * connector count moves every result together. Each method appends its report lines, in order, to
 * a step list.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Built-up (two C back to back) compression: connector spacing and the
/// equivalent slenderness of the connected pair about the axis perpendicular
/// to the fasteners, ECP clauses 17.13.5.1 and 5.6.1, AISI S100-24 §I1.1/§I1.2.
/// The spacing <c>a = L/(n+1)</c> follows the member's connector count.
/// </summary>
internal static class CfBuiltUp
{
    /// <summary>
    /// Clear spacing a between connectors given the member's connector count n,
    /// plus that count (0, 1, 2, …).
    /// </summary>
    public static double Spacing(MemberContext c, out int n)
    {
        // Negative connector counts clamp to 0, so the divisor is at least 1 and a never exceeds
        // L. For example, L = 3000 with n = 2 gives a = 1000.
        n = Math.Max(0, c.Member.DesignConnectors);
        return c.L / (n + 1);
    }

    /// <summary>
    /// Equivalent slenderness about the axis perpendicular to the connectors
    /// (local yy for a back-to-back-about-z pair).
    ///  ECP: a/ri ≤ 40 → combine under Lc/r (Eq. 5.22); a/ri &gt; 40 → modified slenderness (Eq. 5.23, Ki = 0.75).
    ///  AISI: KL/r_m = √[(KL/r)_o² + (a/ri)²] (§I1.2), no unbraced-length limit.
    /// </summary>
    public static double ModifiedY(MemberContext c, ColdFormedGeometry g, double oy, bool ecp, List<string> st)
    {
        double a = Spacing(c, out int n);
        double ai = a / g.Ri;

        double modY;
        string mEq;
        if (ecp)
        {
            // ECP leaves oy unchanged up to a/ri = 40. Above that, oy = 60 and ai = 80 give 0.75 ×
            // 80 = 60, so modY = √(3600 + 3600) ≈ 84.85.
            modY = ai <= 40.0
                ? oy
                : Math.Sqrt(oy * oy + Math.Pow(0.75 * ai, 2)); // Eq. 5.23, Ki = 0.75
            mEq = ai <= 40.0
                ? $"a/ri ≤ 40: (Lc/r)m = (Lc/r)o (ECP §5.6.1, Eq. 5.22)"
                : $"(Lc/r)m = √[(Lc/r)o² + (Ki·a/ri)²] = √[{DesignFormat.Num(oy, 4)}² + (0.75 × {DesignFormat.Num(ai, 4)})²] = {DesignFormat.Num(modY, 4)} (ECP §5.6.1, Eq. 5.23, Ki = 0.75)";
        }
        else
        {
            // AISI always adds the full a/ri term with no threshold. The same oy = 60 and ai = 80
            // give √(3600 + 6400) = 100.
            modY = Math.Sqrt(oy * oy + ai * ai); // §I1.2: KL/r_m = √[(KL/r)_o² + a²/ri²]
            mEq = $"(KL/r)m = √[(KL/r)o² + (a/ri)²] = √[{DesignFormat.Num(oy, 4)}² + {DesignFormat.Num(ai, 4)}²] = {DesignFormat.Num(modY, 4)} (AISI §I1.2)";
        }

        st.Add($"Two C back to back: {n} intermediate connector{(n == 1 ? "" : "s")} → a = L/(n + 1) = {c.F.Length(a)}, " +
               $"ri = ry of one C = {DesignFormat.Mm(g.Ri)}, a/ri = {DesignFormat.Num(ai, 4)}; " +
               $"about y: (KL/r)o = {DesignFormat.Num(oy, 4)} → {mEq}");
        return modY;
    }

    /// <summary>
    /// Connector-spacing row. ri is the radius of gyration of ONE C about its
    /// own weak axis (AISI footnote: "ri is the radius of gyration of the
    /// individual component relative to its centroidal axis parallel to the
    /// built-up member axis"); rcy is the pair's connector direction.
    /// </summary>
    public static DesignCheck SpacingCheck(MemberContext c, ColdFormedGeometry g, bool ecp,
        bool compression, bool tension, bool flexure)
    {
        double a = Spacing(c, out int n);
        double ai = a / g.Ri;

        double ratio = 0;
        string capacity = "";
        var steps = new List<string>
        {
            $"a = L/(n + 1) = {c.F.Length(c.L)}/{n + 1} = {c.F.Length(a)}, ri = ry of one C = {DesignFormat.Mm(g.Ri)} → a/ri = {DesignFormat.Num(ai, 4)}"
        };

        if (compression)
        {
            // KLx is divided by √(Ix/A) and KLy by √(Iy/A), and the larger of the two slenderness
            // values sets the limit.
            double ryP = Math.Sqrt(g.Ix / g.A), rxP = Math.Sqrt(g.Iy / g.A);
            double maxKl = Math.Max(c.KLx / ryP, c.KLy / rxP);
            // The limit is half the larger slenderness. For example, maxKl = 120 gives a limit of
            // 60, and ai = 45 then gives a ratio of 0.75.
            double limit = 0.5 * maxKl;
            double r = ai / limit;
            steps.Add(ecp ? $"Compression (Eq. 17.92): smax = Lc·rcy/(2rI) ⇔ a/rcy ≤ 0.5·Lc/rI = 0.5 × {DesignFormat.Num(maxKl, 4)} = {DesignFormat.Num(limit, 4)} → {DesignFormat.Num(r, 3)}"
                         : $"Compression (§I1.2): a/ri ≤ 0.5·(KL/r)o = 0.5 × {DesignFormat.Num(maxKl, 4)} = {DesignFormat.Num(limit, 4)} → {DesignFormat.Num(r, 3)}");
            // The ratio starts at 0, and a later check replaces the ratio and capacity only when
            // its ratio is strictly higher. The governing limit is therefore reported, and a tie
            // keeps the earlier check.
            if (r > ratio) { ratio = r; capacity = "a/ri ≤ " + DesignFormat.Num(limit, 4); }
        }
        if (flexure)
        {
            // Flexure compares a directly with L/6, independent of ri. With n = 5, a equals L/6
            // and the ratio is exactly 1.
            double smax = c.L / 6.0; // L/6 spacing limit
            double r = a / smax;
            steps.Add($"Flexure ({(ecp ? "Eq. 17.93" : "§I1.1")}): smax = L/6 = {c.F.Length(smax)} → {DesignFormat.Num(r, 3)} (the strength of the connectors, {(ecp ? "Eq. 17.94" : "§I1.1(b)")}, is not checked)");
            if (r > ratio) { ratio = r; capacity = "a ≤ L/6 = " + c.F.Length(smax); }
        }
        // Only the ECP path adds a tension row, so the AISI path never reports one.
        if (tension && ecp)
        {
            double r = ai / 300.0; // ECP §4.4: a/rc ≤ 300
            steps.Add($"Tension (§4.4): a/rc ≤ 300 → {DesignFormat.Num(r, 3)}");
            if (r > ratio) { ratio = r; capacity = "a/ri ≤ 300"; }
        }
        // When no check applies, the ratio stays 0 and a dash is shown as the capacity.
        if (capacity == "") capacity = "–";

        return new DesignCheck
        {
            Name = "Connector spacing (built-up)",
            Clause = ecp ? "ECP 205-2026 §17.13.5.1" : "AISI S100-24 §I1.1, §I1.2",
            Demand = $"a = {c.F.Length(a)}, a/ri = {DesignFormat.Num(ai, 4)}",
            Capacity = capacity,
            Ratio = ratio,
            Steps = steps
        };
    }
}
