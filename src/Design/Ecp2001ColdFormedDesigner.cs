/*
 * Checks a cold-formed single channel, back-to-back double channel or Z member against ECP
 * 205-2001 allowable stresses and returns one DesignCheck per limit state, each with its
 * calculation steps. Check runs the width-thickness limits first, then tension, compression,
 * slenderness and connector spacing. Truss members stop after that; other members go on to
 * bending, shear and the axial-plus-bending interaction. Compression, Major and Minor each return
 * an allowable stress, an effective section and slenderness values that the interaction step
 * reuses. Case II load combinations multiply every allowable stress by one shared factor, inc.
 */
namespace SOLLAVIK.Frame3D.Design;

using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

/// <summary>
/// ECP 205-2001 Chapter 11 (cold-formed steel sections), designed with the allowable stresses of
/// Chapter 2 on the effective section (§11.4): width-thickness limits (§11.3, §11.5, §11.6),
/// tension (§11.12, §2.6.2), compression (§11.8, §2.6.4), slenderness, connector spacing of two
/// channels back to back (§11.15.4.1), bending (§2.6.5.5, §11.8), shear (§2.6.3) and axial force
/// with bending (§2.6.7). Case II combinations (wind or earthquake) increase the allowable
/// stresses by 20% (§2.2.3). Web crippling, shear lag and torsion are not checked.
/// </summary>
public sealed class Ecp2001ColdFormedDesigner : IMemberDesigner
{
    public string Code => "ECP 205-2001 Ch. 11 (ASD)";

    /// <summary>
    /// Prefixes a clause reference with the code name, so every check's Clause reads the same way.
    /// </summary>
    static string Cl(string s) => "ECP 205-2001 " + s;

    /// <summary>
    /// Formats a stress in MPa and in t/cm² using K; for example, 240 MPa prints as 240 MPa (2.4
    /// t/cm²).
    /// </summary>
    static string St(double mpa) => DesignFormat.Num(mpa, 4) + " MPa (" + DesignFormat.Num(mpa / K, 3) + " t/cm²)";

    /// <summary>
    /// Returns null when the section carries no cold-formed dimensions; Supports relies on this,
    /// and later methods assume a non-null result.
    /// </summary>
    static ColdFormedGeometry? Geo(MemberContext c) => ColdFormedGeometry.From(c.Section, c.U);

    /// <summary>Stresses in t/cm² = MPa/100.</summary>
    const double K = 100.0;

    /// <summary>
    /// Tests the preconditions in order and stops at the first one that fails, so reason names only
    /// one problem; on success reason stays empty.
    /// </summary>
    public bool Supports(MemberContext c, out string reason)
    {
        reason = "";
        if (SteelMaterial.Of(c.Material).Fy <= 0) { reason = "Steel material needs Fy."; return false; }
        if (Geo(c) is null) { reason = "Cold-formed section without its dimensions (h, b, t): choose it again from the library."; return false; }
        if (c.Model.SteelMethod != SteelDesignMethod.Asd) { reason = "ECP 205-2001 is an allowable stress code: choose it with ASD in Design → Codes."; return false; }
        return true;
    }

    /// <summary>
    /// Expects Supports to have returned true, since the geometry is dereferenced without a null
    /// check. The order of the checks in the returned list follows the order of the code below.
    /// </summary>
    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        var g = Geo(c)!;
        double E = c.E, Fy = SteelMaterial.Of(c.Material).Fy;
        // Truss members get only the axial, slenderness and connector-spacing checks; the early
        // return below skips bending, shear and interaction for them.
        bool truss = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        bool caseII = Ecp2001Designer.CaseII(c.Model, combo);
        // A single factor scales Ft, Fc, both Fb values, qall and the Euler stresses of the
        // interaction, so Case II is applied in one place per check.
        double inc = caseII ? 1.2 : 1.0;
        string incNote = caseII ? "Case II, wind or earthquake: allowable stresses × 1.2 (§2.2.3)" : "";

        // The limits check is always first in the list and is reported even when the member
        // carries no force.
        var list = new List<DesignCheck> { Limits(c, g) };

        // ----- tension (§2.6.2, §11.12) -----
        double T = f.MaxTension;
        // ft and Ft are computed even when T is zero, because Slenderness and the tension
        // interaction both use them.
        double Ft = 0.58 * Fy * inc;                                   // Eq. 2.1, gross area (no holes)
        double ft = T / g.A;
        if (T > 0)
            list.Add(new DesignCheck { Name = "Tension", Clause = Cl("§11.12, §2.6.2"),
                Force = "T = " + c.F.Force(T), Demand = "ft = " + St(ft), Capacity = "Ft = " + St(Ft), Ratio = ft / Ft,
                Steps = new() { $"ft = T/A = {c.F.Force(T)} / {DesignFormat.Mm2(g.A)} = {St(ft)} (net area = gross area: no holes)",
                          $"Ft = 0.58·Fy{(caseII ? " × 1.2" : "")} = {St(Ft)} (Eq. 2.1)" + (caseII ? "; " + incNote : "") } });

        // ----- compression (§2.6.4, §11.8) -----
        double C = f.MaxCompression;
        var csteps = new List<string>();
        // Compression runs even when there is no compressive force: the tension slenderness,
        // bending and interaction steps still need sl, lamX and lamY. Its steps are reported only
        // when C > 0.
        double Fc = Compression(c, g, Fy, E, inc, csteps, out double Ae, out double lamX, out double lamY, out double sl);
        // Zero compression gives fca = 0, so the slenderness skip test and the interaction never
        // divide by a missing effective area.
        double fca = C > 0 ? C / Ae : 0;
        if (C > 0)
        {
            csteps.Add($"fca = N/Aeff = {c.F.Force(C)} / {DesignFormat.Mm2(Ae)} = {St(fca)}" + (caseII ? "; " + incNote : ""));
            list.Add(new DesignCheck { Name = "Compression", Clause = Cl("§11.8, §2.6.4"),
                Force = "N = " + c.F.Force(C), Demand = "fca = " + St(fca), Capacity = "Fc = " + St(Fc), Ratio = fca / Fc, Steps = csteps });
        }

        // ----- slenderness (§11.11.1, §4.2.1, Table 4.1; §11.12.1, §4.2.2, Table 4.2) -----
        Slenderness(list, c, g, truss, T, C, sl, fca, Fc, ft, Ft);

        // ----- connector spacing of two channels back to back (§11.15.4.1) -----
        bool beam = !truss && (f.MaxAbsM > 0 || f.Other().MaxAbsM > 0);
        // Only two channels back to back have connectors. The beam test looks at moments about
        // both axes, while the compression test uses the axial force.
        if (g.IsDouble && (C > 0 || beam)) list.Add(Spacing(c, g, C > 0, beam));
        if (truss) return list;

        // ----- bending (§2.6.5.5, §11.9, §11.8) -----
        var w = c.Other();
        var fw = f.Other();
        // Major bending uses this axis's context and forces; minor bending uses the other-axis
        // context w and forces fw, so Mz and My are checked separately.
        var major = Major(c, g, f, Fy, E, inc);
        var minor = Minor(w, g, fw, Fy, E, inc);
        foreach (var b in new[] { major, minor })
        {
            // A Bend with M ≤ 0 was returned early without stresses and is left out of the report.
            if (b.M <= 0) continue;
            if (caseII) b.Steps.Add(incNote);
            list.Add(new DesignCheck
            {
                Name = b == major ? "Flexure (major, Mz)" : "Flexure (minor, My)",
                Clause = b.Clause,
                Force = "M = " + c.F.Moment(b.M), Demand = "fb = " + St(b.fb), Capacity = "Fb = " + St(b.Fb), Ratio = b.fb / b.Fb, Steps = b.Steps
            });
        }

        // ----- shear (§11.8, §2.6.3) -----
        Shear(list, c, g, f.MaxAbsV, Fy, inc, false);
        Shear(list, w, g, fw.MaxAbsV, Fy, inc, true);

        // ----- flexure with axial force (§11.8, §2.6.7) -----
        double fMajor = major.M > 0 ? major.fb / major.Fb : 0;
        double fMinor = minor.M > 0 ? minor.fb / minor.Fb : 0;
        if (C > 0 && (major.M > 0 || minor.M > 0))
        {
            double fca_Fc = fca / Fc;
            // Each Cm is taken from the forces about the matching axis; the major term uses c and
            // f, and the minor term uses w and fw.
            double Cmy = Ecp2001Designer.Cm(c, f), Cmz = Ecp2001Designer.Cm(w, fw);
            // Eq. 2.36 buckling stresses from λx and λy
            double Fmy = 750000.0 / (lamX * lamX) * inc, Fmz = 750000.0 / (lamY * lamY) * inc;
            // When fca/Fc < 0.15 the amplification is dropped and Eq. 2.35 reduces to a plain sum,
            // the same value as Eq. 2.37.
            bool small = fca_Fc < 0.15;                          // §2.6.7.1: A1 = A2 = 1
            // If fca reaches the Euler stress, the amplifier becomes infinite and the ratio is
            // infinite, so the check fails instead of producing a negative factor. Example: λx =
            // 100 gives Fmy = 75 MPa; fca = 30 MPa and Cmy = 0.85 give A1 = 0.85/(1 − 0.4) ≈ 1.42.
            double A1 = small ? 1 : (fca >= Fmy ? double.PositiveInfinity : Cmy / (1 - fca / Fmy));
            double A2 = small ? 1 : (fca >= Fmz ? double.PositiveInfinity : Cmz / (1 - fca / Fmz));
            double usage = fca_Fc + A1 * fMajor + A2 * fMinor;       // Eq. 2.35
            double end = fca_Fc + fMajor + fMinor;                   // Eq. 2.37
            // The larger of the mid-span (amplified) and end (unamplified) sums governs, and the
            // clause label names whichever equation won.
            double governing = Math.Max(usage, end);
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure", Clause = Cl("§11.8, §2.6.7.1, Eq. " + (usage >= end ? "2.35" : "2.37")),
                Demand = $"fca/Fc = {DesignFormat.Num(fca_Fc, 3)}, fbcx/Fbcx = {DesignFormat.Num(fMajor, 3)}, fbcy/Fbcy = {DesignFormat.Num(fMinor, 3)}",
                Capacity = "1.0", Ratio = governing,
                Steps = new List<string>
                {
                    $"fca/Fc = {DesignFormat.Num(fca, 4)} / {DesignFormat.Num(Fc, 4)} = {DesignFormat.Num(fca_Fc, 3)}" + (small ? " < 0.15: A1 = A2 = 1" : ""),
                    small ? "" : $"FEx = 7500/λx² = {St(Fmy)}, FEy = 7500/λy² = {St(Fmz)} (Eq. 2.36{(caseII ? ", × 1.2" : "")}); Cmx = {DesignFormat.Num(Cmy, 4)}, Cmy = {DesignFormat.Num(Cmz, 4)}",
                    small ? "" : $"A1 = Cmx/(1 − fca/FEx) = {DesignFormat.Num(A1, 3)}, A2 = Cmy/(1 − fca/FEy) = {DesignFormat.Num(A2, 3)}",
                    $"fca/Fc + A1·fbcx/Fbcx + A2·fbcy/Fbcy = {DesignFormat.Num(fca_Fc, 3)} + {DesignFormat.Num(A1, 3)} × {DesignFormat.Num(fMajor, 3)} + {DesignFormat.Num(A2, 3)} × {DesignFormat.Num(fMinor, 3)} = {DesignFormat.Num(usage, 3)} (Eq. 2.35)",
                    $"At the member ends: fca/Fc + fbcx/Fbcx + fbcy/Fbcy = {DesignFormat.Num(end, 3)} (Eq. 2.37)",
                    "The largest fca, fbcx and fbcy along the member are combined (conservative).",
                }.FindAll(x => x.Length > 0)
            });
        }
        else if (T > 0 && (major.M > 0 || minor.M > 0))
        {
            // The tension interaction is used only when there is no compression, because the
            // branch above takes priority.
            double usage = ft / Ft + fMajor + fMinor;                    // Eq. 2.38
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure", Clause = Cl("§11.8, §2.6.7.2, Eq. 2.38"),
                Demand = "ft/Ft = " + DesignFormat.Num(ft / Ft, 3), Capacity = "1.0", Ratio = usage,
                Steps = new() { $"fta/Ft + fbx/Fbx + fby/Fby = {DesignFormat.Num(ft / Ft, 3)} + {DesignFormat.Num(fMajor, 3)} + {DesignFormat.Num(fMinor, 3)} = {DesignFormat.Num(usage, 3)} (Eq. 2.38, with the bending allowable stresses of the effective section – conservative)",
                          "The largest values along the member are combined (conservative)." }
            });
        }
        else if (major.M > 0 && minor.M > 0)
        {
            // Plain biaxial bending is reported only when there is no axial force at all;
            // otherwise an axial branch above already includes both moments.
            double usage = fMajor + fMinor;
            list.Add(new DesignCheck
            {
                Name = "Biaxial bending", Clause = Cl("§2.6.7.1, Eq. 2.35 with fca = 0"), Demand = DesignFormat.Num(fMajor, 3) + " + " + DesignFormat.Num(fMinor, 3),
                Capacity = "1.0", Ratio = usage, Steps = new() { "fbcx/Fbcx + fbcy/Fbcy = " + DesignFormat.Num(usage, 3) }
            });
        }
        return list;
    }

    /// <summary>
    /// Adds descriptive information and notes only; it returns silently when the geometry is
    /// missing.
    /// </summary>
    public void Finish(MemberContext c, MemberDesign d)
    {
        var g = Geo(c); if (g is null) return;
        d.Info.Add("Fy = " + St(SteelMaterial.Of(c.Material).Fy) + ", E = " + DesignFormat.Stress(c.E));
        d.Info.Add($"Cold-formed {g.KindName}: H = {DesignFormat.Mm(g.H)}, B = {DesignFormat.Mm(g.B)}{(g.HasLips ? ", lip D = " + DesignFormat.Mm(g.D) : "")}, t = {DesignFormat.Mm(g.T)}, inside radius r = {DesignFormat.Mm(g.R)}");
        d.Info.Add($"Flat widths: web w = {DesignFormat.Mm(g.WWeb)}, flange w = {DesignFormat.Mm(g.WFlange)}" + (g.HasLips ? $", lip w = {DesignFormat.Mm(g.WLip)}" : ""));
        d.Info.Add($"A = {DesignFormat.Mm2(g.A)}, Ix = {DesignFormat.Mm4(g.Ix)}, Iy = {DesignFormat.Mm4(g.Iy)}, Sx = {DesignFormat.Mm3(g.Sx)}, Sy = {DesignFormat.Mm3(g.Sy)}; J = {DesignFormat.Mm4(g.J)}, Cw = {DesignFormat.Mm6(g.Cw)}" + (g.IsZ ? ", Ixy = " + DesignFormat.Mm4(g.Ixy) : $", xo = {DesignFormat.Mm(Math.Abs(g.Xo))}"));
        d.Info.Add(c.LengthsText);
        d.Notes.Add("ECP 205-2001 Chapter 11: cold-formed sections are designed with the allowable stresses of Chapter 2 for slender sections (§11.8, §2.6.5.5 III) on the effective section (§11.4): effective widths ρ = (λp − 0.15 − 0.05ψ)/λp², λp = (b/t)/44·√(Fy/kσ) (Eq. 2.30, 2.31, Tables 2.3, 2.4), flanges with a simple lip by §11.9.1 (Eq. 11.1–11.5), at Fy. Stresses in t/cm² = MPa/100.");
        d.Notes.Add("Compression: §2.6.4 has flexural buckling only; the flexural-torsional (single C) and torsional buckling stress Fe is turned into an equivalent slenderness λ = π√(E/Fe) for Eq. 2.11/2.15 when it is lower (an extension of the code).");
        d.Notes.Add("Bending: Fb = 0.58Fy on Seff (§2.6.5.5 III), limited about the major axis by lateral torsional buckling – " + (g.IsDouble ? "Eq. 2.23–2.27 (I-section of two channels)" : "Eq. 2.29 for channels" + (g.IsZ ? ", half of it for a Z section (point-symmetric; ECP 205-2001 gives no rule)" : "")) + ", with Cb of Eq. 2.28.");
        d.Notes.Add("Not applied: web crippling (§2.6.6), shear lag and flange curling (§11.10), torsion, the deflection limits of Table 11.3 (the program's deflection limits are used).");
        d.Notes.Add("Load combinations: Case I with the allowable stresses, Case II (wind or earthquake) with the allowable stresses increased by 20% (§2.2.3); analysis at the working loads.");
        if (g.IsDouble)
        {
            // Calls the same spacing routine as Spacing, so the connector count and spacing shown
            // here match the spacing check.
            double s = CfBuiltUp.Spacing(c, out int nConn);
            d.Info.Add($"Two C back to back, gap {DesignFormat.Mm(g.Gap)}: properties of the two together; ry of one C = {DesignFormat.Mm(g.Ri)}; {nConn} intermediate connectors, s = {c.F.Length(s)}");
            d.Notes.Add("Two C back to back (§11.15.4.1): connector spacing s ≤ L·rcy/(2rI) in compression (Eq. 11.45) and s ≤ L/6 in beams (Eq. 11.46); Eq. 11.47 (the connector strength) is not checked.");
        }
    }

    // ------------------------------------------------------------------ design pieces

    /// <summary>Width-thickness and plate-thickness limits (§11.3, §11.5, §11.6, Tables 11.1, 11.2).</summary>
    static DesignCheck Limits(MemberContext c, ColdFormedGeometry g)
    {
        double t = g.T;
        // Each ratio is the slenderness divided by its limit; for example, a flat web with dw/t =
        // 150 gives 150/200 = 0.75.
        double web = g.WWeb / t / 200.0;                       // Table 11.2 unstiffened web: dw/t ≤ 200
        // The flange limit depends on whether the flange is stiffened by a lip: 60 with a lip, 40
        // without.
        double flange = g.HasLips ? 60 : 40;                   // with a simple lip / unstiffened
        double fl = g.WFlange / t / flange;
        // Without lips the lip ratio is zero, so it can never govern worst.
        double lip = g.HasLips ? g.WLip / t / 40.0 : 0;        // Table 11.1 unstiffened element: d/t ≤ 40
        double worst = Math.Max(web, Math.Max(fl, lip));
        var steps = new List<string>
        {
            "Unstiffened web (Table 11.2): dw/t = " + DesignFormat.Num(g.WWeb / t, 4) + " ≤ 200 → " + DesignFormat.Num(web, 3),
            g.HasLips ? "Flange stiffened by a simple lip (Table 11.1): b/t = " + DesignFormat.Num(g.WFlange / t, 4) + " ≤ 60 → " + DesignFormat.Num(fl, 3)
                      : "Unstiffened flange (Table 11.1): b/t = " + DesignFormat.Num(g.WFlange / t, 4) + " ≤ 40 → " + DesignFormat.Num(fl, 3),
        };
        if (g.HasLips) steps.Add("Lip (unstiffened element, Table 11.1): d/t = " + DesignFormat.Num(g.WLip / t, 4) + " ≤ 40 → " + DesignFormat.Num(lip, 3));
        // A plate thinner than 1.25 mm forces the ratio to at least 1.01 (see the returned Ratio),
        // so the check fails whatever the width ratios are.
        if (t < 1.25) steps.Add("Thickness t = " + DesignFormat.Num(t, 4) + " mm < 1.25 mm, the minimum for load-carrying members (§11.3).");
        // Thicker plates only get a note; they do not change the ratio.
        if (t > 8) steps.Add("Thickness t = " + DesignFormat.Num(t, 4) + " mm > 8 mm: Chapter 11 applies primarily up to 8 mm (§11.3).");
        return new DesignCheck
        {
            Name = "Width-thickness limits", Clause = Cl("§11.3, §11.5, §11.6, Tables 11.1, 11.2"),
            Demand = "largest ratio " + DesignFormat.Num(worst, 3) + " of its limit", Capacity = "1.0", Ratio = Math.Max(worst, t < 1.25 ? 1.01 : 0),
            Steps = steps
        };
    }

    /// <summary>
    /// Compression capacity (§2.6.4, §11.8). ECP 205-2001 gives Eq. 2.11/2.15 (flexural buckling
    /// only); the flexural-torsional (C) and torsional buckling stress Fe is therefore turned into
    /// an equivalent slenderness λ = π√(E/Fe) and run through the same equation when it exceeds
    /// the flexural slenderness (the extension is this program's).
    /// </summary>
    double Compression(MemberContext c, ColdFormedGeometry g, double Fy, double E, double inc, List<string> st,
                       out double Ae, out double lamX, out double lamY, out double sl)
    {
        // All section properties are gross values from the geometry; only Ae is reduced for local
        // buckling.
        double A = g.A;
        // shear modulus G = 0.3857E
        double G = 0.3857 * E;
        double rx = Math.Sqrt(g.Ix / A), ry = Math.Sqrt(g.Iy / A);
        // The torsional length is Ky·Ly with Kz = 1. The small lower bound keeps the Cw/L² term
        // finite when the length is zero.
        double L = Math.Max(c.KLy, 1e-9);                      // Kz·L of torsional buckling (Kz = 1)
        double lamMax;
        double limit = double.PositiveInfinity;
        string fl = "";

        if (!g.IsZ)
        {
            // Single or double channel: flexural about both principal axes, and flexural-torsional
            // about x with the reduction factor H.
            lamX = c.KLx / rx;
            lamY = c.KLy / ry;
            if (g.IsDouble)
                st.Add($"Two C back to back: λx = Kx·Lx/rx = {DesignFormat.Num(lamX, 4)}, λy = Ky·Ly/ry = {DesignFormat.Num(lamY, 4)} (the connectors are checked by Eq. 11.45)");
            else
                st.Add("λx = Kx·Lx/rx = " + DesignFormat.Num(c.KLx, 4) + "/" + DesignFormat.Num(rx, 4) + " = " + DesignFormat.Num(lamX, 4)
                       + ";  λy = Ky·Ly/ry = " + DesignFormat.Num(c.KLy, 4) + "/" + DesignFormat.Num(ry, 4) + " = " + DesignFormat.Num(lamY, 4));
            lamMax = Math.Max(lamX, lamY);
            // Fex is the elastic flexural buckling stress about x, which is combined with the
            // torsional stress when the shear centre is offset.
            double Fex = Math.PI * Math.PI * E / (lamX * lamX);
            // ro² is the polar radius of gyration squared about the shear centre, using the offset
            // Xo along the x axis.
            double r02 = g.Xo * g.Xo + rx * rx + ry * ry;      // ro²
            double Fez = (G * g.J + Math.PI * Math.PI * E * g.Cw / (L * L)) / (A * r02);
            // With no shear-centre offset (double channels), H would equal 1 and the
            // flexural-torsional formula would reduce to the pure torsional stress, so Fez is used
            // directly.
            if (Math.Abs(g.Xo) < 1e-6)
            {
                limit = Fez;
                fl = "torsional buckling Fe = [π²E·Cw/(Kz·L)² + G·J]/(A·ro²) = " + St(Fez);
            }
            else
            {
                double H = 1 - g.Xo * g.Xo / r02;
                // This is the smaller root of the flexural-torsional equation; it never exceeds
                // the smaller of Fex and Fez.
                limit = (Fex + Fez) / (2 * H) * (1 - Math.Sqrt(1 - 4 * Fex * Fez * H / Math.Pow(Fex + Fez, 2)));
                fl = "flexural-torsional buckling about x-x and twist: Fex = " + St(Fex) + ", Fez = " + St(Fez)
                     + ", H = 1 − (xo/ro)² = " + DesignFormat.Num(H, 3) + " → Fe = " + St(limit);
            }
            fl += " (Kz·L = Ky·Ly = " + c.F.Length(L) + ")";
        }
        else
        {
            // Z: the principal axes 1-1 and 2-2 are the larger- and smaller-rotation axes of the
            // cross-section; KL is the larger of Kx·Lx and Ky·Ly.
            g.Principal(out double I1, out double I2);
            double r1 = Math.Sqrt(I1 / A), r2 = Math.Sqrt(I2 / A);
            // A Z section uses one length, the larger of Kx·Lx and Ky·Ly, for both principal axes;
            // the smaller radius r2 therefore always governs lamMax.
            double KL = Math.Max(c.KLx, c.KLy);
            lamX = KL / r1; lamY = KL / r2;
            lamMax = lamY;
            // For a Z section the torsional stress divides by Ix + Iy rather than by A·ro².
            limit = (G * g.J + Math.PI * Math.PI * E * g.Cw / (L * L)) / (g.Ix + g.Iy);
            fl = "torsional buckling Fe = [π²E·Cw/(Kz·L)² + G·J]/(Ix + Iy) = " + St(limit);
            st.Add($"Z section, principal axes: r1 = {DesignFormat.Mm(r1)}, r2 = {DesignFormat.Mm(r2)}; KL = max(Kx·Lx, Ky·Ly) = {c.F.Length(KL)}: λ = KL/r2 = {DesignFormat.Num(lamMax, 4)}");
        }

        // The equivalent slenderness of the buckling stress Fe is λ = π√(E/Fe); it governs when
        // higher than the flexural slenderness.
        double lamLT = Math.PI * Math.Sqrt(E / limit);
        // The allowable stress is computed from the larger of the flexural and the equivalent
        // torsional slenderness.
        double lam = Math.Max(lamMax, lamLT);
        st.Add(char.ToUpper(fl[0]) + fl[1..] +
               (lamLT > lamMax ? $" → equivalent slenderness λ = π√(E/Fe) = {DesignFormat.Num(lamLT, 4)} > {DesignFormat.Num(lamMax, 4)} governs"
                               : $" → λ = π√(E/Fe) = {DesignFormat.Num(lamLT, 4)} ≤ {DesignFormat.Num(lamMax, 4)}: flexural buckling governs"));
        // The slenderness-limit check uses only the flexural value, not the equivalent torsional
        // one.
        sl = lamMax;

        var eff = EcpEffectiveWidth.Compute(g, E, Fy, 0, 1, false, true);        // uniform compression
        // The minimum keeps the effective area from exceeding the gross area.
        Ae = Math.Min(A, eff.Area);                            // effective area
        st.Add("Effective widths at Fy (§11.4, uniform compression):");
        foreach (string x in eff.Steps) st.Add("  " + x);
        if (eff.Steps.Count == 0) st.Add("  all elements are fully effective");
        st.Add("Aeff = " + DesignFormat.Mm2(Ae) + " (A = " + DesignFormat.Mm2(A) + ")");

        // Eq. 2.11 / 2.15 on λ (allowable stresses at Fy)
        double Fc = Ecp2001Designer.Fcr(Fy, lam);
        st.Add(lam >= 100 ? "λ = " + DesignFormat.Num(lam, 4) + " ≥ 100: Fc = 7500/λ² = " + St(Fc) + " (Eq. 2.15, t/cm²)"
                          : "λ = " + DesignFormat.Num(lam, 4) + " < 100: Fc = 0.58Fy − (0.58Fy − 0.75)·λ²/10⁴ = " + St(Fc) + " (Eq. 2.11, t/cm²)");
        if (inc > 1) { Fc *= inc; st.Add("Case II: Fc × 1.2 = " + St(Fc)); }

        // the slenderness used in the P–M formulae are the reported λx, λy (KL/r)
        if (lamLT > lamMax)
        {
            if (g.IsZ) lamY = Math.Max(lamY, lamLT);
            else if (lamX >= lamY) lamX = lamLT; else lamY = lamLT;
        }
        return Fc;
    }

    /// <summary>
    /// P is the compressive force and T the tensile force; each produces its own check, so a member
    /// can get both.
    /// </summary>
    static void Slenderness(List<DesignCheck> list, MemberContext c, ColdFormedGeometry g, bool truss, double T, double P,
                            double sl, double fca, double Fc, double ft, double Ft)
    {
        // Only members that are neither truss members nor columns count as beams, and only beams
        // can have a limit waived.
        bool beam = !truss && !DesignEngine.IsColumn(c.Member);
        if (P > 0)
        {
            bool brace = c.Member.DesignRole == MemberRole.Brace;
            double lim = brace ? 200 : 180;
            // A beam whose axial stress is below 0.2 of its allowable gets the check reported with
            // Ratio NaN and a "not applied" capacity, instead of being left out.
            bool skip = beam && fca < 0.2 * Fc;
            list.Add(new DesignCheck
            {
                Name = "Slenderness (compression)", Clause = Cl("§11.11.1, §4.2.1, Table 4.1"),
                Demand = "λ = " + DesignFormat.Num(sl, 4), Capacity = skip ? DesignFormat.Num(lim, 4) + " (not applied)" : DesignFormat.Num(lim, 4),
                Ratio = skip ? double.NaN : sl / lim,
                Steps = new() { "λ = KL/r = " + DesignFormat.Num(sl, 4) + "; " + (brace ? "bracing system / secondary member: λmax = 200" : "compression member: λmax = 180"),
                          skip ? $"Beam with a small axial stress, fca/Fc = {DesignFormat.Num(fca / Fc, 3)} < 0.2: the limit is not applied"
                               : "λ/λmax = " + DesignFormat.Num(sl / lim, 3) }
            });
        }
        if (T > 0)
        {
            double r;
            // The smallest radius is taken: the minor principal axis for a Z section, or the
            // smaller of rx and ry otherwise.
            if (g.IsZ) { g.Principal(out _, out double I2); r = Math.Sqrt(I2 / g.A); }     // smaller-rotation axis
            else r = Math.Min(Math.Sqrt(g.Ix / g.A), Math.Sqrt(g.Iy / g.A));
            // Effective lengths are converted to millimetres so that L/r uses the same units as
            // the section radius.
            double L = Math.Max(c.Member.EffLx, c.Member.EffLy) * c.U.LengthToMm;
            double lam = L / r;
            bool skip = beam && ft < 0.2 * Ft;
            list.Add(new DesignCheck
            {
                Name = "Slenderness (tension)", Clause = Cl("§11.12.1, §4.2.2, Table 4.2"),
                Demand = "L/r = " + DesignFormat.Num(lam, 4), Capacity = skip ? "300 (not applied)" : "300", Ratio = skip ? double.NaN : lam / 300.0,
                Steps = new() { $"K = 1: L/rmin = {DesignFormat.Num(L, 4)}/{DesignFormat.Num(r, 4)} = {DesignFormat.Num(lam, 4)}",
                          skip ? "Beam with a small axial stress: the limit is not applied"
                               : "L/r / 300 = " + DesignFormat.Num(lam / 300.0, 3) }
            });
        }
    }

    /// <summary>Connector spacing of two channels back to back (§11.15.4.1).</summary>
    static DesignCheck Spacing(MemberContext c, ColdFormedGeometry g, bool compression, bool flexure)
    {
        // Spacing returns the connector spacing sI and the number of intermediate connectors n;
        // per the step text, s = L/(n + 1).
        double sI = CfBuiltUp.Spacing(c, out int n);
        double worst = 0;
        string cap = "";
        var steps = new List<string> { $"s = L/(n + 1) = {c.F.Length(c.L)}/{n + 1} = {c.F.Length(sI)}; rcy = ry of one C = {DesignFormat.Mm(g.Ri)}" };
        if (compression)
        {
            double rx = Math.Sqrt(g.Ix / g.A), ry = Math.Sqrt(g.Iy / g.A);
            // The limit uses the axis with the larger member slenderness, because that axis's
            // radius rI sets the required single-channel slenderness.
            bool aboutY = c.KLy / ry >= c.KLx / rx;
            double KL = aboutY ? c.KLy : c.KLx;
            double rI = aboutY ? ry : rx;
            // Eq. 11.45 limits s·rcy... the spacing so a single channel between connectors is not
            // more slender than half the built-up member: smax = KL·Ri/(2·rI).
            double smax = KL * g.Ri / (2 * rI);
            double d = sI / smax;                              // Eq. 11.45
            steps.Add($"Compression (Eq. 11.45): smax = L·rcy/(2rI) = {c.F.Length(KL)} × {DesignFormat.Num(g.Ri, 4)} / (2 × {DesignFormat.Num(rI, 4)}) = {c.F.Length(smax)} (rI about {(aboutY ? "y-y" : "x-x")}) → {DesignFormat.Num(d, 3)}");
            if (d > worst) { worst = d; cap = "s ≤ " + c.F.Length(smax); }
        }
        if (flexure)
        {
            // Example: L = 3000 mm with 2 connectors gives s = 1000 mm against smax = 500 mm, a
            // ratio of 2.
            double smax = c.L / 6.0;                           // Eq. 11.46, independent of the cross-section
            double d = sI / smax;
            steps.Add($"Beam (Eq. 11.46): smax = L/6 = {c.F.Length(smax)} → {DesignFormat.Num(d, 3)} (Eq. 11.47, the connector strength, is not checked)");
            // When both cases apply, the larger ratio and its limit are reported.
            if (d > worst) { worst = d; cap = "s ≤ L/6 = " + c.F.Length(smax); }
        }
        return new DesignCheck
        {
            Name = "Connector spacing (built-up)", Clause = Cl("§11.15.4.1"),
            Demand = "s = " + c.F.Length(sI), Capacity = cap == "" ? "–" : cap, Ratio = worst, Steps = steps
        };
    }

    /// <summary>
    /// Major-axis bending (§2.6.5.5 III, §11.8/§11.9): Fb = 0.58Fy on the effective section Seff,
    /// limited by lateral torsional buckling: channels Eq. 2.29 (Fb1 = 800·Cb·Af/(Lu·d)), half of
    /// it for a Z section, and double channels Eq. 2.23–2.27. Seff is taken at Fy.
    /// </summary>
    Bend Major(MemberContext c, ColdFormedGeometry g, MemberForces f, double Fy, double E, double inc)
    {
        var b = new Bend { M = f.MaxAbsM, Clause = Cl("§11.8, §2.6.5.5") };
        if (b.M <= 0) return b;
        var eff = EcpEffectiveWidth.Compute(g, E, Fy, 1, 1, false, true);
        b.Steps.Add("Effective section at Fy (§11.4, §2.6.5.5 III):");
        foreach (string s in eff.Steps) b.Steps.Add("  " + s);
        // The effective modulus is capped at the gross Sx, so local buckling can only lower the
        // section modulus.
        double Se = Math.Min(eff.S, g.Sx);
        b.S = Se;
        // Sy holds Fy in t/cm², because the lateral-torsional buckling equations are written in
        // t/cm²; their results are multiplied by K back to MPa.
        double Sy = Fy / K, Fb0 = 0.58 * Fy;                   // Sy: Fy in t/cm²
        double cb = Ecp2001Designer.Cb(c, f, out string cbWhy);
        double Lu = Math.Max(c.Lb, 1e-9), d = g.H;
        // Af counts one flange per channel, so it is doubled for two channels.
        double Af = g.Parts * g.B * g.T;
        // Example: Fy = 240 MPa, Cb = 1, Af = 100 mm², Lu = 2000 mm, d = 150 mm gives
        // 800×100/(2000×150) ≈ 0.267 t/cm², below 0.58×2.4, so Fb1 ≈ 26.7 MPa.
        double Fb1 = Math.Min(0.58 * Sy, 800 * cb * Af / (Lu * d)) * K;          // Eq. 2.23
        b.Steps.Add($"Cb = {DesignFormat.Num(cb, 4)} ({cbWhy}); Lu = {c.F.Length(Lu)}; Af = b·t = {DesignFormat.Mm2(Af)}");
        double Fb;
        if (g.IsDouble)
        {
            double Iw = g.Parts * g.H * g.T;
            // rT is taken about the minor axis of one half of the section, using the flange area
            // plus one sixth of the web area.
            double rT = Math.Sqrt(g.Iy / 2d / (Af + Iw / 6.0));                  // Eq. 2.27 (conservative)
            double r = Lu / rT;
            // Example: Fy = 240 MPa and Cb = 1 give rlo ≈ 54.2 and rhi ≈ 121.4.
            double rlo = 84 * Math.Sqrt(cb / Sy), rhi = 188 * Math.Sqrt(cb / Sy);
            double Fb2;
            if (r < rlo)
                Fb2 = Fb0;                                     // Eq. 2.24
            else if (r <= rhi)
                Fb2 = Math.Min(0.58 * Sy, (0.64 - r * r * Sy / (117600 * cb)) * Sy) * K;  // Eq. 2.25
            else
                Fb2 = Math.Min(0.58 * Sy, 12000 * cb / (r * r)) * K;                      // Eq. 2.26
            // For double channels the two buckling stresses are combined by square root of the sum
            // of squares and capped at 0.58Fy, so either one alone can raise the result.
            Fb = Math.Min(Fb0, Math.Sqrt(Fb1 * Fb1 + Fb2 * Fb2));                          // Eq. 2.23/2.27
            b.Steps.Add("Fltb1 = 800·Cb·Af/(Lu·d) ≤ 0.58Fy = " + St(Fb1) + " (Eq. 2.23)");
            b.Steps.Add($"Lu/rT = {DesignFormat.Num(r, 4)} (rT = {DesignFormat.Mm(rT)}; 84√(Cb/Fy) = {DesignFormat.Num(rlo, 4)}, 188√(Cb/Fy) = {DesignFormat.Num(rhi, 4)}) → Fltb2 = {St(Fb2)} (Eq. {(r < rlo ? "2.24" : r <= rhi ? "2.25" : "2.26")})");
            b.Steps.Add("Fb = √(Fltb1² + Fltb2²) ≤ 0.58Fy = " + St(Fb) + " (Eq. 2.27, I-section of two channels)");
        }
        else
        {
            // For a single channel, Eq. 2.29 alone gives Fb, already capped at 0.58Fy inside Fb1.
            Fb = g.IsZ ? Fb1 / 2 : Fb1;                        // Z section: half
            b.Steps.Add("Fltb = 800·Cb·Af/(Lu·d) ≤ 0.58Fy = " + St(Fb1) + " (Eq. 2.29, channel)" + (g.IsZ ? "; Z section: half → Fb = " + St(Fb) : ""));
        }
        // The Case II increase is applied last, after the lateral-torsional limits.
        b.Fb = Fb * inc;
        b.fb = b.M / b.S;
        b.Steps.Add($"fb = M/Seff = {c.F.Moment(b.M)} / {DesignFormat.Mm3(b.S)} = {St(b.fb)}; Fb = {St(b.Fb)}");
        return b;
    }

    /// <summary>
    /// Minor-axis bending (§2.6.5.5 III, §11.8): Fb = 0.58Fy (Eq. 2.22; no lateral torsional
    /// buckling about the minor axis). Seff is taken for each sense (flange tips or web in
    /// compression) and the weaker value governs.
    /// </summary>
    Bend Minor(MemberContext c, ColdFormedGeometry g, MemberForces f, double Fy, double E, double inc)
    {
        var b = new Bend { M = f.MaxAbsM, Clause = Cl("§11.8, §2.6.5.5 (minor axis)") };
        if (b.M <= 0) return b;
        List<string>? best = null;
        double S = double.MaxValue;
        // A single channel is not symmetric about its minor axis, so both senses are computed; Z
        // and double sections use one sense.
        int n = g.IsZ || g.IsDouble ? 1 : 2;
        for (int i = 0; i < n; i++)
        {
            int side = i == 0 ? 1 : -1;
            var eff = EcpEffectiveWidth.Compute(g, E, Fy, 2, side, false, true);
            // Keeps the smaller effective modulus together with the steps that produced it, so
            // only the governing sense is reported.
            if (eff.S < S)
            {
                S = eff.S;
                best = new() { (g.IsDouble || g.IsZ ? "Effective section at Fy (minor axis):" : "Compression at the " + (side > 0 ? "flange tips" : "web") + " – effective section at Fy:") };
                foreach (string s in eff.Steps) best.Add("  " + s);
            }
        }
        if (n == 2) b.Steps.Add("Minor axis of a C: both senses are evaluated, the weaker governs; no lateral torsional buckling.");
        b.Steps.AddRange(best!);
        // Capped at the gross Sy, in the same way as the major axis.
        b.S = Math.Min(S, g.Sy);
        b.Fb = 0.58 * Fy * inc;
        b.fb = b.M / b.S;
        b.Steps.Add($"Fb = 0.58Fy{(inc > 1 ? " × 1.2" : "")} = {St(b.Fb)} (Eq. 2.22); fb = M/Seff = {c.F.Moment(b.M)} / {DesignFormat.Mm3(b.S)} = {St(b.fb)}");
        return b;
    }

    /// <summary>Web shear (§11.8, §2.6.3; two webs carry it for a double channel).</summary>
    static void Shear(List<DesignCheck> list, MemberContext c, ColdFormedGeometry g, double V, double Fy, double inc, bool minor)
    {
        if (V <= 0) return;
        var steps = new List<string>();
        double t = g.T;
        // For minor-axis shear the flanges act as the webs, so the flat flange width is the plate
        // slenderness used.
        double h = minor ? g.WFlange : g.WWeb;                 // hw = flat web depth (or flange width)
        double hh = h / t;
        // Minor-axis shear counts two flanges per channel, while major-axis shear counts one web
        // per channel over the full depth H.
        double Aw = minor ? 2 * g.Parts * g.B * t : g.Parts * g.H * t;
        double q = V / Aw;
        // Example: Fy = 240 MPa gives 105/√2.4 ≈ 67.8; a stockier plate keeps 0.35Fy.
        double lim = 105.0 / Math.Sqrt(Fy / K);                // Eq. 2.3, Fy in t/cm²
        double qall = 0.35 * Fy;
        steps.Add(minor
            ? $"Shear across the flanges: Aw = {(g.IsDouble ? "4" : "2")}·b·t = {DesignFormat.Mm2(Aw)}, h = flat flange width"
            : $"{(g.IsDouble ? "Two webs" : "Web")}: Aw = {(g.IsDouble ? "2·" : "")}d·t = {DesignFormat.Mm2(Aw)}, h = flat web depth");
        if (hh > lim)
        {
            double lq = hh / 57.0 * Math.Sqrt(Fy / K / 5.34);  // kq = 5.34
            // Example: h/t = 100 and Fy = 240 MPa give λq ≈ 1.176, which falls in the middle
            // range: (1.5 − 0.735)×84 ≈ 64.3 MPa.
            qall = lq <= 0.8 ? 0.35 * Fy : (lq < 1.2 ? (1.5 - 0.625 * lq) * 0.35 * Fy : 0.9 / lq * 0.35 * Fy);  // Eq. 2.8–2.10
            steps.Add($"h/t = {DesignFormat.Num(hh, 4)} > 105/√Fy = {DesignFormat.Num(lim, 4)} (Eq. 2.3): λq = (h/t)/57·√(Fy/kq) = {DesignFormat.Num(lq, 3)} (kq = 5.34, unstiffened) → qb = {St(qall)} (Eq. {(lq <= 0.8 ? "2.8" : lq < 1.2 ? "2.9" : "2.10")})");
        }
        else
        {
            steps.Add($"h/t = {DesignFormat.Num(hh, 4)} ≤ 105/√Fy = {DesignFormat.Num(lim, 4)}: qall = 0.35Fy (Eq. 2.2)");
        }
        // The Case II factor is applied to whichever allowable shear stress was chosen above.
        qall *= inc;
        steps.Add("q = V/Aw = " + St(q) + ";  qall = " + St(qall) + (inc > 1 ? " (Case II, × 1.2)" : ""));
        list.Add(new DesignCheck { Name = minor ? "Shear (Vz)" : "Shear (Vy)", Clause = Cl("§11.8, §2.6.3" + (minor ? " (flanges)" : "")),
            Force = "V = " + c.F.Force(V), Demand = "q = " + St(q), Capacity = "qall = " + St(qall), Ratio = q / qall, Steps = steps });
    }

    /// <summary>
    /// Carries one axis's bending result from Major or Minor to Check: demand moment M, stress fb =
    /// M/S, allowable Fb, effective modulus S and the steps. M ≤ 0 marks an axis with no bending,
    /// whose other fields stay unset.
    /// </summary>
    private sealed class Bend
    {
        public double M, fb, Fb, S;
        public string Clause = "";
        public List<string> Steps = new();
    }

}
