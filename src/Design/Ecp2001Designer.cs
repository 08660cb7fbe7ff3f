using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// The Code of the Egyptian Code for Design and Construction of Steel Buildings ECP 205-2001:
/// allowable-stress strength design (ASD) in metric t/cm² units.
/// </summary>
public sealed class Ecp2001Designer : IMemberDesigner
{
    /// <summary>
    /// Dividing any stress in this class by K gives t/cm²; for example Fy = 240 MPa becomes 2.4
    /// t/cm², which is the form the √Fy and Fy constants of the equations take.
    /// </summary>
    private const double K = 1e2;   // MPa per t/cm² (1 t/cm² = 100 MPa, 1 t = 10 kN)
    private const string Ed = "ECP 205-2001";

    /// <summary>
    /// Label of this designer; clause references use the shorter Ed prefix through Cl instead.
    /// </summary>
    public string Code => "ECP 205-2001 (ASD)";

    private static string Cl(string s) => Ed + " " + s;

    /// <summary>
    /// Shows a stress given in MPa together with its t/cm² value, so 138 MPa is printed beside 1.38
    /// t/cm².
    /// </summary>
    private static string St(double mpa) => DesignFormat.Num(mpa, 4) + " MPa (" + DesignFormat.Num(mpa / K, 3) + " t/cm²)";

    /// <summary>
    /// Accepts the member only when its steel has a positive Fy and the model's steel method is
    /// ASD. On refusal reason explains why and false is returned; on success reason is empty.
    /// </summary>
    public bool Supports(MemberContext c, out string reason)
    {
        reason = "";
        if (Materials.SteelMaterial.Of(c.Material).Fy <= 0) { reason = "Steel material needs Fy."; return false; }
        if (c.Model.SteelMethod != SteelDesignMethod.Asd)
        {
            reason = "ECP 205-2001 is an allowable stress code: choose it with ASD in Design → Codes.";
            return false;
        }
        return true;
    }

    /// <summary>ECP 205-2001 Case II load: the combination includes wind or earthquake loads.</summary>
    public static bool CaseII(DrawingModel model, LoadCombination combo)
    {
        // A null combination counts as Case I. A term makes the combination Case II only if its
        // load case exists, is wind or seismic, and has a non-zero factor; terms naming an unknown
        // case id are skipped.
        if (combo == null) return false;
        foreach (CombinationTerm t in combo.Terms)
        {
            LoadCase lc = model.LoadCases.Find(x => x.Id == t.CaseId);
            if (lc != null && t.Factor != 0 && (lc.Type == LoadCaseType.Wind || lc.Type == LoadCaseType.Seismic)) return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the checks in report order. Names with 1 (b1, q1) belong to the axis of this pass
    /// and names with 2 to the other axis, so each flexure and shear check appears once per axis.
    /// </summary>
    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        ShapeData s = c.S;
        double Fy = Materials.SteelMaterial.Of(c.Material).Fy;     // t/cm²
        // Members of this kind get only axial, slenderness and connector checks because of the
        // early return further down.
        bool truss = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        bool caseII = CaseII(c.Model, combo);
        // inc scales every allowable stress: Ft, Fc, Fb, qall, the Euler stresses and the
        // equivalent-stress limit. It is 1.2 for Case II and 1.0 otherwise.
        double inc = caseII ? 1.2 : 1.0;
        string caseText = caseII ? "Case II, wind or earthquake: allowable stresses × 1.2 (§2.2.3)" : "Case I";
        List<DesignCheck> list = new();

        // Tension (ECP 205-2001 §2.6.2, Eqs. 2.1-2.2): Ft ≤ 0.58Fy.
        double T = f.MaxTension;
        double Ft = 0.58 * Fy * inc;
        // ft is computed even without tension, when it is zero, because the slenderness checks and
        // the tension-plus-bending check read it; c.Ae is the net effective area from the context.
        double ft = T / c.Ae;
        if (T > 0)
        {
            list.Add(new DesignCheck
            {
                Name = "Tension", Clause = Cl("§2.6.2, Eq. 2.1"),
                Force = "T = " + c.F.Force(T), Demand = "ft = " + St(ft), Capacity = "Ft = " + St(Ft), Ratio = ft / Ft,
                Steps = new List<string>
                {
                    c.NetRatio != 1 || c.ShearLagU != 1
                        ? $"ft = T/Ae = {c.F.Force(T)} / {DesignFormat.Mm2(c.Ae)} = {St(ft)} ({c.AeText})"
                        : $"ft = T/A = {c.F.Force(T)} / {DesignFormat.Mm2(s.A)} = {St(ft)} (net area = gross area: no holes)",
                    $"Ft = 0.58·Fy{(caseII ? " × 1.2" : "")} = {St(Ft)} ({caseText})"
                }
            });
        }

        // Compression (ECP 205-2001 §2.6.4, Eqs. 2.9-2.18, 2.33, 2.34, 2.40).
        double P = f.MaxCompression;
        List<string> comp = new();
        // Compression always runs, even when P is zero, because the slenderness limits and the
        // interaction check need λx and λy. It fills comp with the local-buckling and slenderness
        // steps.
        double Fc = Compression(c, Fy, inc, comp, out double Ae, out double lamX, out double lamY);
        // With no compression fca stays zero, so slenderness sees fca = 0 and the compression
        // interaction branch is skipped.
        double fca = P > 0 ? P / Ae : 0;
        if (P > 0)
        {
            // The demand is taken on the effective area from local buckling, and the label gains
            // "eff" when that area is below A. For example, 500 000 over 4000 mm² gives fca = 125
            // MPa.
            comp.Add($"fca = N/A{(Ae < s.A ? "eff" : "")} = {c.F.Force(P)} / {DesignFormat.Mm2(Ae)} = {St(fca)}" + (caseII ? "; " + caseText : ""));
            list.Add(new DesignCheck
            {
                Name = "Compression",
                Clause = Cl(s.Parts > 1 ? "§2.6.4, §9.1.5.3" : "§2.6.4"),
                Force = "N = " + c.F.Force(P), Demand = "fca = " + St(fca), Capacity = "Fc = " + St(Fc), Ratio = fca / Fc, Steps = comp
            });
        }
        // Slenderness receives the allowables and the actual axial stresses so that it can tell
        // when a beam's axial stress is too small for the limits to apply.
        Slenderness(list, c, truss, T, P, lamX, lamY, Fc, Ft, fca, ft);
        // Only built-up members under compression get the connector-spacing check.
        if (s.Parts > 1 && P > 0) list.Add(Battens(c, lamX, lamY));

        // Truss members end here, with no flexure, shear, torsion or interaction checks.
        if (truss) return list;

        MemberContext oc = c.Other();
        MemberForces of = f.Other();

        // Flexure (§2.6.5, Eqs. 2.16-2.27): the two principal axes are separate checks.
        Bending b1 = Flexure(c, f, Fy, inc);
        // Both axes are computed before anything is added because the interaction and
        // equivalent-stress checks below reuse their moments, stresses and allowables.
        Bending b2 = Flexure(oc, of, Fy, inc);
        AddFlexure(list, c, b1, caseText);
        AddFlexure(list, oc, b2, caseText);

        // Shear (§2.6.3, Eqs. 2.2-2.8).
        double q1 = ShearCheck(list, c, f, Fy, inc);
        // q1 feeds the equivalent-stress check further down; a zero return means there is no shear
        // on that axis and that check is skipped.
        double q2 = ShearCheck(list, oc, of, Fy, inc);

        // Torsion: ECP 205-2001 has no torsion provisions. As §2.6.3 gives for shear, the
        // member stress is limited to qall = 0.35Fy; the St. Venant shear stress is q = T·t/J.
        double mt = f.MaxAbsT;
        // The threshold is relative to this axis's moment: with b1.M = 5e6 the torque must exceed
        // 5, and below M = 1 the floor is 1e-6. This keeps a round-off torque on a bending member
        // from producing a torsion check.
        if (mt > 1e-6 * Math.Max(1, b1.M))
        {
            // TorsionStressPerUnit returns the shear stress per unit torque along with its working
            // text, so multiplying by mt gives q.
            double q = s.TorsionStressPerUnit(out string jt) * mt;
            double qall = 0.35 * Fy * inc;
            list.Add(new DesignCheck
            {
                Name = "Torsion", Clause = Cl("(no torsion clause; q ≤ 0.35Fy as §2.6.3)"),
                Force = "Mt = " + c.F.Moment(mt), Demand = "q = " + St(q), Capacity = "qall = " + St(qall), Ratio = q / qall,
                Steps = new List<string> { "St. Venant torsion: " + jt + "; q = " + St(q), $"qall = 0.35·Fy{(caseII ? " × 1.2" : "")} = {St(qall)}; warping stresses not included" }
            });
        }

        // Combined loading (§2.6.7).
        if (P > 0 && (b1.M > 0 || b2.M > 0))
        {
            double d = fca / Fc;          // fca / Fc, the axial part of Eq. 2.35
            // Cm pairs with the axes in the same way as b1 and b2, so cmx goes with this pass and
            // cmy with the other axis.
            double cmx = Cm(c, f), cmy = Cm(oc, of);
            // Euler stresses about each axis, increased by 20% for Case II (Eq. 2.36); the
            // compression and bending stresses are accordingly allowable-stress based.
            double Fex = 7.5e5 / (lamX * lamX) * inc, Fey = 7.5e5 / (lamY * lamY) * inc;
            // fca/Fc < 0.15: A1 = A2 = 1 (Eq. 2.35).
            bool axleOnly = d < 0.15;
            // Fex = 7.5e5/λ² is in MPa: λx = 100 gives 75 MPa. With fca = 30 MPa and Cmx = 0.85,
            // A1 = 0.85/(1 − 0.4) = 1.417. Once fca reaches Fex the factor is infinite, so the
            // ratio is infinite and the check fails. Below fca/Fc = 0.15 both factors are 1.
            double a1 = axleOnly ? 1 : fca >= Fex ? double.PositiveInfinity : cmx / (1 - fca / Fex);
            double a2 = axleOnly ? 1 : fca >= Fey ? double.PositiveInfinity : cmy / (1 - fca / Fey);
            // An axis without moment contributes zero, which drops its term from both sums.
            double r1 = b1.M > 0 ? b1.fbc / b1.Fbc : 0, r2 = b2.M > 0 ? b2.fbc / b2.Fbc : 0;
            double amplified = d + a1 * r1 + a2 * r2;     // eq. 2.35, A1 fbcx/Fbcx + A2 fbcy/Fbcy
            double plain = d + r1 + r2;                   // eq. 2.37 at the member ends
            // The larger form governs and the clause names it. Example: d = 0.3, r1 = 0.4, A1 =
            // 1.2, r2 = 0 gives 0.78 against 0.70, so Eq. 2.35 is reported.
            double ratio = Math.Max(amplified, plain);
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure", Clause = Cl("§2.6.7.1, Eq. " + (amplified >= plain ? "2.35" : "2.37")),
                Demand = $"fca/Fc = {DesignFormat.Num(d, 3)}, fbcx/Fbcx = {DesignFormat.Num(r1, 3)}, fbcy/Fbcy = {DesignFormat.Num(r2, 3)}",
                Capacity = "1.0", Ratio = ratio,
                Steps = new List<string>
                {
                    $"fca/Fc = {DesignFormat.Num(fca, 4)} / {DesignFormat.Num(Fc, 4)} = {DesignFormat.Num(d, 3)}" + (axleOnly ? " < 0.15: A1 = A2 = 1" : ""),
                    axleOnly ? "" : $"FEx = 7500/λx² = {St(Fex)}, FEy = 7500/λy² = {St(Fey)} (Eq. 2.36{(caseII ? ", × 1.2" : "")}); Cmx = {DesignFormat.Num(cmx, 4)}, Cmy = {DesignFormat.Num(cmy, 4)} (Cm = 0.6 − 0.4(M1/M2) ≥ 0.4, or 1.0 with loads along the member)",
                    axleOnly ? "" : $"A1 = Cmx/(1 − fca/FEx) = {DesignFormat.Num(a1, 3)}, A2 = Cmy/(1 − fca/FEy) = {DesignFormat.Num(a2, 3)}",
                    $"fca/Fc + A1·fbcx/Fbcx + A2·fbcy/Fbcy = {DesignFormat.Num(d, 3)} + {DesignFormat.Num(a1, 3)} × {DesignFormat.Num(r1, 3)} + {DesignFormat.Num(a2, 3)} × {DesignFormat.Num(r2, 3)} = {DesignFormat.Num(amplified, 3)} (Eq. 2.35)",
                    $"At the member ends: fca/Fc + fbcx/Fbcx + fbcy/Fbcy = {DesignFormat.Num(plain, 3)} (Eq. 2.37)",
                    "The largest fca, fbcx and fbcy along the member are combined (conservative)."
                }.FindAll(x => x.Length > 0)
            });
        }
        else if (T > 0 && (b1.M > 0 || b2.M > 0))
        {
            // Combined tension and bending: ft/Ft + fbt/Fbt ≤ 1.0 (Eq. 2.38),
            // together with the compression bending stresses alone against the lateral
            // torsional buckling stress, without the axial stresses (conservative).
            double rt = ft / Ft + (b1.M > 0 ? b1.fbt / b1.Fbt : 0) + (b2.M > 0 ? b2.fbt / b2.Fbt : 0);
            // rb compares the compressive bending stresses alone with Fbc. The reported ratio is
            // the larger of rt and rb, so lateral torsional buckling can govern even when the
            // member is in tension.
            double rb = (b1.M > 0 ? b1.fbc / b1.Fbc : 0) + (b2.M > 0 ? b2.fbc / b2.Fbc : 0);
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure", Clause = Cl("§2.6.7.2, Eq. 2.38"),
                Demand = "ft/Ft = " + DesignFormat.Num(ft / Ft, 3),
                Capacity = "1.0", Ratio = Math.Max(rt, rb),
                Steps = new List<string>
                {
                    $"fta/Ft + fbtx/Fbtx + fbty/Fbty = {DesignFormat.Num(rt, 3)} (Eq. 2.38)",
                    $"The compressive bending stresses alone against the lateral torsional buckling stress: fbcx/Fbcx + fbcy/Fbcy = {DesignFormat.Num(rb, 3)}",
                    "The largest values along the member are combined (conservative)."
                }
            });
        }
        else if (b1.M > 0 && b2.M > 0)
        {
            // Biaxial bending without axial force: fbcx/Fbcx + fbcy/Fbcy ≤ 1.0 (Eq. 2.35 with fca = 0).
            double r = b1.fbc / b1.Fbc + b2.fbc / b2.Fbc;
            // Reached only when there is no axial force and both axes carry moment. Bending about
            // a single axis without axial force needs no combined check, because AddFlexure
            // already reports it.
            list.Add(new DesignCheck
            {
                Name = "Biaxial bending", Clause = Cl("§2.6.7.1, Eq. 2.35 with fca = 0"),
                Demand = DesignFormat.Num(b1.fbc / b1.Fbc, 3) + " + " + DesignFormat.Num(b2.fbc / b2.Fbc, 3),
                Capacity = "1.0", Ratio = r,
                Steps = new List<string> { $"fbcx/Fbcx + fbcy/Fbcy = {DesignFormat.Num(r, 3)}" }
            });
        }

        // ECP 205-2001 §2.6.8 (Eq. 2.39): for I-beams and channels, combined axial, flexure
        // and shear at the junction of the web and the flange: fe ≤ 1.1 × 0.58Fy.
        if ((s.Shape == SectionShape.WideFlange || s.Shape == SectionShape.Channel) && b1.M > 0 && q1 > 0)
        {
            // The extreme-fibre bending stress is scaled linearly down to the web toe. For
            // example, H = 400, HWeb = 360 and fbc = 150 MPa give 135 MPa. The compressive and
            // tensile axial stresses are both added to it.
            double f1 = fca + ft + b1.fbc * (s.HWeb / 2) / (s.H / 2);
            // Example: f = 135 MPa and q = 50 MPa give √(18225 + 7500) = 160.4 MPa.
            double fe = Math.Sqrt(f1 * f1 + 3 * q1 * q1);
            // Example: Fy = 240 MPa gives 153.12 MPa, and inc raises it by 20% for Case II.
            double allow = 0.638 * Fy * inc;     // 1.1 × 0.58Fy
            list.Add(new DesignCheck
            {
                Name = "Equivalent stress", Clause = Cl("§2.6.8, Eq. 2.39"),
                Demand = "fe = " + St(fe), Capacity = "1.1 × 0.58Fy = " + St(allow), Ratio = fe / allow,
                Steps = new List<string>
                {
                    $"At the web-flange junction: f = f(axial) + fb·(dw/2)/(d/2) = {St(f1)}, q = {St(q1)} (the largest values, conservative)",
                    $"fe = √(f² + 3q²) = {St(fe)} ≤ 1.1 × 0.58Fy{(caseII ? " × 1.2" : "")} = {St(allow)}"
                }
            });
        }
        return list;
    }

    /// <summary>
    /// Fills the member report with material and section properties, unbraced lengths, built-up
    /// details and code notes. It reads only the context, never forces or a combination.
    /// </summary>
    public void Finish(MemberContext c, MemberDesign d)
    {
        ShapeData s = c.S;
        d.Info.Add("Fy = " + St(Materials.SteelMaterial.Of(c.Material).Fy) + ", E = " + DesignFormat.Stress(c.E));
        d.Info.Add($"A = {DesignFormat.Mm2(s.A)}, Ix = {DesignFormat.Mm4(s.Ix)}, Iy = {DesignFormat.Mm4(s.Iy)}, Sx = {DesignFormat.Mm3(s.Sx)}, Sy = {DesignFormat.Mm3(s.Sy)}, rx = {DesignFormat.Mm(s.Rx)}, ry = {DesignFormat.Mm(s.Ry)}");
        if (s.Shape == SectionShape.WideFlange || s.Shape == SectionShape.Channel)
            d.Info.Add((s.Welded ? "Welded (built-up) section" : "Rolled section") + ": web height " + s.HWebDef("dw", false));
        d.Info.Add(c.LengthsText);
        if (s.Parts > 1)
        {
            // Spacing returns the connector count through n as well as the spacing ℓ, and both are
            // reported.
            double spacing = Spacing(c, out int n);
            d.Info.Add($"{(s.Built == SectionArrangement.Star ? "Two angles in a star" : "Two " + s.PieceName + " back to back")}, gusset {DesignFormat.Mm(s.Gap)}; one piece: r1 = {DesignFormat.Mm(s.Ri)}; {n} intermediate connectors (fillers / batten plates), ℓ = {c.F.Length(spacing)}");
            d.Notes.Add("Built-up member (§9.1.5): the fillers or stitch plates are batten plates – λ = √[(ℓy/ry)² + (1.25·ℓ/r1)²] (Eq. 9.2) about the axis that puts shear into them; ℓ/r1 ≤ 60 and ≤ 2/3 of the member's largest slenderness, at least three bays (§9.1.5.2). The battens and their connections are not checked.");
        }
        d.Notes.Add("ECP 205-2001 is written in t and cm: Fy and the constants of its equations are in t/cm² (1 t/cm² = 100 MPa, t = 10 kN). Use the yield stress of the thickness (§1.4: St 37 2.4 t/cm² for t ≤ 40 mm, 2.15 t/cm² above) as the material's Fy.");
        d.Notes.Add("Load combinations: Case I (dead + live) with the allowable stresses, Case II (with wind or earthquake loads) with the allowable stresses increased by 20% (§2.2.3).");
        if (s.Shape == SectionShape.Angle && s.Parts == 1)
            d.Notes.Add("Single angle connected through one leg: buckling about the minor principal axis with Fc reduced by 40% for the eccentric connection (§2.6.4). Bending: Fb = 0.58Fy.");
        // The rectangle note follows the Eq. 2.23 approximation that Flexure uses for solid
        // rectangles bent about their strong axis.
        if (s.Shape == SectionShape.Tee || s.Shape == SectionShape.Angle || (s.Shape == SectionShape.Rectangle && !s.Minor))
            d.Notes.Add("ECP 205-2001 gives no lateral torsional buckling rule for tees, angles and solid bars bent about their strong axis: Fb = 0.58Fy" + (s.Shape == SectionShape.Rectangle ? ", limited by Eq. 2.23 with Af = the outer sixth of the section (approximation)." : "."));
        if (s.Shape == SectionShape.Channel || s.Shape == SectionShape.Tee || s.Shape == SectionShape.Angle)
            d.Notes.Add("Compression: §2.6.4 is written for symmetric sections whose shear centre is at the centroid; flexural-torsional buckling of channels, tees and angles is not evaluated by ECP 205-2001.");
        d.Notes.Add("Torsion: ECP 205-2001 has no torsion provisions; the St. Venant shear stress is limited to qall = 0.35Fy.");
    }

    /// <summary>Compressive allowable stress Fc (ECP 205-2001 Eq. 2.11 / 2.15), in MPa.</summary>
    internal static double Fcr(double Fy, double lam)
    {
        // Fy arrives in MPa and the result returns in MPa, while the equations work in t/cm²; at λ
        // = 100 both branches give 0.75 t/cm², so Fc has no jump. Example, Fy = 240 MPa: λ = 50
        // gives 1.392 − 0.642 × 0.25 = 1.2315 t/cm², or 123.15 MPa, and λ = 120 gives 7500/14400 =
        // 0.521 t/cm², or 52.1 MPa.
        double fyTcm = Fy / K;
        double fcr = lam < 1e2
            ? 0.58 * fyTcm - (0.58 * fyTcm - 0.75) * lam * lam / 1e4   // Eq. 2.11
            : 7.5e3 / (lam * lam);                                     // Eq. 2.15
        return fcr * K;
    }

    /// <summary>Local buckling reduction factor ρ (ECP 205-2001 §2.6.4.1, Eqs. 2.30-2.31).</summary>
    public static double Rho(double bt, double Fy, double ksig, double psi)
    {
        // Fy is passed in MPa and used in t/cm². Example: b/t = 20, Fy = 240 and kσ = 0.43 give λp
        // = 20/44 × √5.581 = 1.074.
        double lp = bt / 44 * Math.Sqrt(Fy / K / ksig);          // Eq. 2.31, Fy in t/cm²
        double psiC = 0.15 + 0.05 * psi;                         // Eq. 2.30
        double disc = 1 - 4 * psiC;
        // lpLim is the larger root of λp² − λp + ψc = 0, the point where (λp − ψc)/λp² equals
        // exactly 1, so ρ is continuous there. ψ = 1 gives ψc = 0.2 and lpLim = 0.724; ψ = −1
        // gives ψc = 0.1 and lpLim = 0.887. A non-positive discriminant sets lpLim to 0, so every
        // positive λp is then reduced.
        double lpLim = disc > 0 ? (1 + Math.Sqrt(disc)) / 2 : 0;
        // Continuing the example: ρ = (1.074 − 0.2)/1.074² = 0.758. The clamp keeps ρ between 0
        // and 1.
        double r = lp <= lpLim || lp <= 0 ? 1 : (lp - psiC) / (lp * lp);
        return Math.Clamp(r, 0, 1);
    }

    /// <summary>
    /// Repeats Rho's arithmetic only in order to write it out, and takes the final ρ from Rho
    /// itself, so the formulas here must stay the same as Rho's. The "fully effective" wording is
    /// used when ρ reaches 1.
    /// </summary>
    public static string RhoText(double bt, double Fy, double ksig, double psi)
    {
        double fyTcm = Fy / K;
        double lp = bt / 44 * Math.Sqrt(fyTcm / ksig);
        double psiC = 0.15 + 0.05 * psi;
        double disc = 1 - 4 * psiC;
        double lpLim = disc > 0 ? (1 + Math.Sqrt(disc)) / 2 : 0;
        double r = Rho(bt, Fy, ksig, psi);
        string psiTxt = psi == 1 ? "1" : psi == -1 ? "−1" : DesignFormat.Num(psi, 3);
        string basis = $"λp = (b/t)/44·√(Fy/kσ) = {DesignFormat.Num(bt, 4)}/44 × √({DesignFormat.Num(fyTcm, 3)}/{DesignFormat.Num(ksig, 3)}) = {DesignFormat.Num(lp, 3)} (Eq. 2.31, Fy in t/cm², kσ = {DesignFormat.Num(ksig, 3)}, ψ = {psiTxt})";
        return r >= 1
            ? basis + " ≤ " + DesignFormat.Num(lpLim, 3) + " → ρ = 1 (fully effective)"
            : $"{basis}; ρ = (λp − {DesignFormat.Num(psiC, 3)})/λp² = ({DesignFormat.Num(lp, 3)} − {DesignFormat.Num(psiC, 3)})/{DesignFormat.Num(lp, 3)}² = {DesignFormat.Num(r, 3)} (Eq. 2.30)";
    }

    // ---------------------------------------------------------------- compression
    /// <summary>Root fillet radius of a rolled section; zero for welded plate shapes.</summary>
    private static double Root(ShapeData s) => s.Welded || s.C <= s.Tf ? 0 : s.C - s.Tf;

    /// <summary>Flange outstand b of a flange element (bf − tw − root.. per shape, Table 2.1).</summary>
    private static double Outstand(ShapeData s)
    {
        // The root term is subtracted only for rolled shapes, since Root gives zero for welded
        // ones. Example: B = 200, Tw = 10, root = 15 gives 80 for an I-section and 175 for a
        // channel; an I-section with Parts > 1 uses B/2 − Tw − root.
        double root = Root(s);
        return s.Shape == SectionShape.Channel
            ? s.B - s.Tw - root
            : s.Shape == SectionShape.WideFlange && s.Parts > 1
                ? s.B / 2 - s.Tw - root
                : (s.B - s.Tw) / 2 - root;
    }

    /// <summary>
    /// Returns Fc in MPa with the single-angle and Case II factors applied, and hands back the
    /// effective area and both slenderness values. ae starts at the gross area and can only
    /// decrease as slender elements are found.
    /// </summary>
    private double Compression(MemberContext c, double Fy, double inc, List<string> st,
        out double Ae, out double lamX, out double lamY)
    {
        ShapeData s = c.S;
        double sqrtFy = Math.Sqrt(Fy / K);
        double ae = s.A;

        // Local buckling of slender elements (ECP 205-2001 §2.6.4).
        void Element(string name, double b, double t, double lim, bool stiffened, int count)
        {
            // A slender element loses (1 − ρ)·b·t of area once per count; outstands use kσ = 0.43
            // and stiffened elements kσ = 4, both at ψ = 1. Example: the rolled flange limit is
            // 23/√2.4 = 14.85, so four 100 × 5 outstands (b/t = 20, ρ = 0.758) lose 4 × 0.242 ×
            // 500 = 484 mm².
            double bt = b / t;
            double limS = lim / sqrtFy;
            if (bt <= limS) { st.Add($"{name}: {DesignFormat.Num(bt, 4)} ≤ {DesignFormat.Num(lim, 4)}/√Fy = {DesignFormat.Num(limS, 4)} (non-compact limit, Table 2.1)"); return; }
            double r = Rho(bt, Fy, stiffened ? 4 : 0.43, 1);
            ae -= count * (1 - r) * b * t;
            st.Add($"{name}: b = {DesignFormat.Mm(b)}, t = {DesignFormat.Mm(t)}, b/t = {DesignFormat.Num(bt, 4)} > {DesignFormat.Num(lim, 4)}/√Fy = {DesignFormat.Num(limS, 4)} → slender ({(stiffened ? "stiffened" : "outstand")}): " + RhoText(bt, Fy, stiffened ? 4 : 0.43, 1));
        }

        // Welded flanges use the tighter constant 21, rolled flanges 23.
        double bfOut = s.Welded ? 21 : 23;
        switch (s.Shape)
        {
            case SectionShape.WideFlange:     // flanges: Table 2.1c; web: Table 2.1a.
                // An I-section has four flange outstands, and its web count follows the number of
                // pieces.
                Element("Flange outstand C/tf (" + (s.Welded ? "welded" : "rolled") + ")", Outstand(s), s.Tf, bfOut, false, 4);
                Element("Web dw/tw", s.HWeb, s.Tw, 64, true, s.Parts);
                break;
            case SectionShape.Channel:        // Table 2.1c.
                Element("Flange outstand C/tf", Outstand(s), s.Tf, bfOut, false, 2);
                Element("Web dw/tw", s.HWeb, s.Tw, 64, true, 1);
                break;
            case SectionShape.Tee:            // Table 2.1c (flange), Table 2.1e (stem).
                Element("Flange outstand C/tf", Outstand(s), s.Tf, bfOut, false, 2);
                Element("Stem b/t (Table 2.1e)", s.H, s.Tw, 30, false, 1);
                break;
            case SectionShape.Angle:          // Table 2.1d.
                Element("Leg b/t (Table 2.1d)", s.H, s.T, 23, false, s.Parts);
                Element("Leg h/t (Table 2.1d)", s.B, s.T, 23, false, s.Parts);
                // Unequal-leg angles get an extra check on the mean leg width. Math.Min keeps the
                // larger of this deduction and the one already made rather than adding both.
                // Example: 100 × 75 × 6 gives 14.58 > 17/1.549 = 10.97, so the angle is slender.
                if (Math.Abs(s.H - s.B) > 1e-6)
                {
                    double bt = (s.H + s.B) / 2 / s.T, limT = 17 / sqrtFy;
                    if (bt > limT)
                    {
                        double r = Rho(bt, Fy, 0.43, 1);
                        ae = Math.Min(ae, s.A - 2 * s.Parts * (1 - r) * (s.H + s.B) / 2 * s.T);
                        st.Add($"Unequal legs: (b + h)/2t = {DesignFormat.Num(bt, 4)} > 17/√Fy = {DesignFormat.Num(limT, 4)} → slender, on (b + h)/2: " + RhoText(bt, Fy, 0.43, 1));
                    }
                    else st.Add("Unequal legs: (b + h)/2t = " + DesignFormat.Num(bt, 4) + " ≤ 17/√Fy = " + DesignFormat.Num(limT, 4));
                }
                break;
            case SectionShape.HollowRect:     // Table 2.1a (webs: h − 3t), Table 2.1b (flanges: b − 3t).
                Element("Wall (b − 3t)/t (Table 2.1b)", s.B - 3 * s.T, s.T, 64, true, 2);
                Element("Wall (h − 3t)/t (Table 2.1a)", s.H - 3 * s.T, s.T, 64, true, 2);
                break;
            case SectionShape.HollowCircle:   // Table 2.1f.
                // Circular tubes are only classified here and their area is never reduced. With Fy
                // = 2.4 t/cm² the limit is 87.9. Solid shapes reach no case and keep the gross
                // area.
                double dt = s.D / s.T, limD = 211 / (Fy / K);
                st.Add($"D/t = {DesignFormat.Num(dt, 4)} {(dt <= limD ? "≤" : ">")} 211/Fy = {DesignFormat.Num(limD, 4)} (Table 2.1f)" + (dt > limD ? " – slender tube: outside the scope of Table 2.1 (gross area used)" : ""));
                break;
        }
        Ae = ae;
        if (Ae < s.A) st.Add($"Slender section: the effective area Aeff = {DesignFormat.Mm2(Ae)} (A = {DesignFormat.Mm2(s.A)}) is used (§2.6.4)");

        if (s.Parts > 1)
        {
            // Built hands back the plain KL/r about each axis (bxA, byA) for the step text, and
            // the Eq. 9.2 values that become lamX and lamY.
            Built(c, out double bxA, out double byA, out lamX, out lamY);   // Eq. 9.2
            double spacing = Spacing(c, out int n);
            bool star = s.Built == SectionArrangement.Star;
            st.Add($"Built-up member: {n} intermediate connectors, ℓ = L/(n + 1) = {c.F.Length(spacing)}, r1 = {DesignFormat.Mm(s.Ri)}, ℓ/r1 = {DesignFormat.Num(spacing / s.Ri, 4)}");
            st.Add(!star
                ? $"x-x: Kx·Lx/rx = {DesignFormat.Num(lamX, 4)};  y-y: Ky·Ly/ry = {DesignFormat.Num(byA, 4)} → λy = √[(Ky·Ly/ry)² + (1.25ℓ/r1)²] = {DesignFormat.Num(lamY, 4)} (Eq. 9.2)"
                : $"Star (principal axes, KL = the larger of Kx·Lx, Ky·Ly): KL/r1 = {DesignFormat.Num(bxA, 4)}, KL/r2 = {DesignFormat.Num(byA, 4)} → λ = √[(KL/r)² + (1.25ℓ/r1)²] = {DesignFormat.Num(lamX, 4)}, {DesignFormat.Num(lamY, 4)} (Eq. 9.2)");
        }
        else if (s.Shape == SectionShape.Angle)      // single angle about its minor principal axis.
        {
            // A missing Rz falls back to the smaller of Rx and Ry, and the larger effective length
            // is used, so λx and λy hold the same minor-axis value.
            double rz = s.Rz > 0 ? s.Rz : Math.Min(s.Rx, s.Ry);
            double lam0 = Math.Max(c.KLx, c.KLy);
            lamX = lamY = lam0 / rz;
            st.Add($"Single angle: buckling about the minor principal axis, λ = KL/rz = {DesignFormat.Num(lam0, 4)}/{DesignFormat.Num(rz, 4)} = {DesignFormat.Num(lamX, 4)}");
        }
        else
        {
            lamX = c.KLx / s.Rx;
            lamY = c.KLy / s.Ry;
            st.Add($"λx = Kx·Lx/rx = {DesignFormat.Num(c.KLx, 4)}/{DesignFormat.Num(s.Rx, 4)} = {DesignFormat.Num(lamX, 4)};  λy = Ky·Ly/ry = {DesignFormat.Num(c.KLy, 4)}/{DesignFormat.Num(s.Ry, 4)} = {DesignFormat.Num(lamY, 4)}");
        }

        // The larger slenderness governs Fc.
        double lam = Math.Max(lamX, lamY);
        double Fc = Fcr(Fy, lam);
        st.Add(lam >= 1e2
            ? $"λ = {DesignFormat.Num(lam, 4)} ≥ 100: Fc = 7500/λ² = {St(Fc)} (Eq. 2.15, t/cm²)"
            : $"λ = {DesignFormat.Num(lam, 4)} < 100: Fc = 0.58Fy − (0.58Fy − 0.75)·λ²/10⁴ = {St(Fc)} (Eq. 2.11, t/cm²)");
        if (s.Shape == SectionShape.Angle && s.Parts == 1)
        {
            Fc *= 0.6;      // §2.6.4: connected through one leg only
            st.Add("Single angle connected through one leg (eccentric gusset connection): Fc reduced by 40% (§2.6.4) → " + St(Fc));
        }
        // The Case II factor is applied last, after the single-angle reduction: 100 MPa becomes 60
        // and then 72.
        if (inc > 1) { Fc *= inc; st.Add("Case II: Fc × 1.2 = " + St(Fc)); }
        return Fc;
    }

    /// <summary>Number of bays and the connector spacing ℓ = L/(n + 1) (ECP 205-2001 §9.1.5.2).</summary>
    private static double Spacing(MemberContext c, out int n)
    {
        // A negative connector count is treated as zero. Example: L = 3000 with n = 2 gives ℓ =
        // 1000 over three bays.
        n = Math.Max(0, c.Member.DesignConnectors);
        return c.L / (n + 1);
    }

    /// <summary>
    /// Built-up member: KL/r about each axis (lx, ly) and the slenderness of Eq. 9.2 with the
    /// connector term 1.25ℓ/r1 (Lx, Ly).
    /// </summary>
    private static void Built(MemberContext c, out double lx, out double ly, out double Lx, out double Ly)
    {
        ShapeData s = c.S;
        double spacing = Spacing(c, out int n);
        // conn is the 1.25ℓ/r1 term of Eq. 9.2. In the star arrangement both principal axes use
        // the larger KL and both get the term; otherwise only y-y does. Example: KLy/ry = 60 and
        // ℓ/r1 = 32 give √(3600 + 1600) = 72.1.
        double conn = 1.25 * spacing / s.Ri;
        if (s.Built == SectionArrangement.Star)     // principal axes, the larger KL
        {
            double kl = Math.Max(c.KLx, c.KLy);
            lx = kl / s.R1;
            ly = kl / s.R2;
            Lx = Math.Sqrt(lx * lx + conn * conn);
            Ly = Math.Sqrt(ly * ly + conn * conn);
        }
        else
        {
            lx = c.KLx / s.Rx;
            ly = c.KLy / s.Ry;
            Lx = lx;    // x-x: no connector term
            Ly = Math.Sqrt(ly * ly + conn * conn);
        }
    }

    /// <summary>Intermediate-connector spacing check for a built-up member (ECP 205-2001 §9.1.5.2).</summary>
    private static DesignCheck Battens(MemberContext c, double lamX, double lamY)
    {
        ShapeData s = c.S;
        double spacing = Spacing(c, out int n);
        // Unlike Eq. 9.2, this ratio carries no 1.25 factor.
        double conn = spacing / s.Ri;                                  // ℓ/r1, about the piece axis
        Built(c, out double lx, out double ly, out _, out _);          // KL/r about each axis, without the connector term
        double lam0 = Math.Max(lx, ly);
        // Example: λ0 = 120 gives min(60, 80) = 60, and λ0 = 60 gives 40.
        double limit = Math.Min(60, 2.0 / 3.0 * lam0);                 // §9.1.5.2
        double ratio = conn / limit;
        bool ok = n >= 2;               // at least three bays: n >= 2
        // Fewer than two connectors fail the check regardless of spacing; a spacing ratio of 0.5
        // is raised to 1.01.
        if (!ok) ratio = Math.Max(ratio, 1.01);       // a cover violation, whatever the spacing
        return new DesignCheck
        {
            Name = "Connector spacing (built-up)", Clause = Cl("§9.1.5.2"),
            Demand = "ℓ = " + c.F.Length(spacing) + ", ℓ/r1 = " + DesignFormat.Num(conn, 4),
            Capacity = "ℓ/r1 ≤ " + DesignFormat.Num(limit, 4),
            Ratio = ratio,
            Steps = new List<string>
            {
                $"ℓ = L/(n + 1) = {c.F.Length(spacing)}, r1 = {DesignFormat.Mm(s.Ri)} → ℓ/r1 = {DesignFormat.Num(conn, 4)}",
                $"ℓ/r1 ≤ the smaller of 60 (buildings) and 2/3 × the member's largest slenderness ({DesignFormat.Num(lam0, 4)}) = {DesignFormat.Num(limit, 4)} → {DesignFormat.Num(conn / limit, 3)}",
                $"Not less than three bays: {n + 1} bay{(n == 0 ? "" : "s")}" + (ok ? " – OK" : " – not satisfied")
            }
        };
    }

    // -------------------------------------------------------- slenderness ratios

    private static void Slenderness(List<DesignCheck> list, MemberContext c, bool truss,
        double T, double P, double lamX, double lamY, double Fc, double Ft, double fca, double ft)
    {
        ShapeData s = c.S;
        // Without positive radii no slenderness can be formed, so neither limit check is added.
        if (s.Rx <= 0 || s.Ry <= 0) return;
        // §4.2: the limits are not applied to beams (neither truss members nor columns)
        // whose axial stress is less than 0.2 of the allowable stress.
        bool flexural = !truss && !DesignEngine.IsColumn(c.Member);

        if (P > 0)      // Table 4.1
        {
            // Members with the brace role get the 200 limit, all others 180.
            bool brace = c.Member.DesignRole == MemberRole.Brace;
            double lim = brace ? 200 : 180;
            double lam = Math.Max(lamX, lamY);
            // When the limit does not apply, the check still appears, with a NaN ratio and "not
            // applied". Example: a beam with fca = 15 MPa against Fc = 100 MPa is exempt.
            bool na = flexural && fca < 0.2 * Fc;
            list.Add(new DesignCheck
            {
                Name = "Slenderness (compression)", Clause = Cl("§4.2.1, Table 4.1"),
                Demand = "λ = " + DesignFormat.Num(lam, 4),
                Capacity = na ? DesignFormat.Num(lim, 4) + " (not applied)" : DesignFormat.Num(lim, 4),
                Ratio = na ? double.NaN : lam / lim,
                Steps = new List<string> { "λ = KL/r = " + DesignFormat.Num(lam, 4) + "; " + (brace ? "bracing system / secondary member: λmax = 200" : "compression member: λmax = 180"),
                    na ? "Beam with a small axial stress, fca/Fc = " + DesignFormat.Num(fca / Fc, 3) + " < 0.2: the limit is not applied" : "λ/λmax = " + DesignFormat.Num(lam / lim, 3) }
            });
        }
        if (T > 0)      // Table 4.2: L/r ≤ 300.
        {
            // The tension limit uses the member's effective lengths scaled by c.U.LengthToMm, not
            // the KL values used for compression.
            double lam = c.Member.EffLx * c.U.LengthToMm;
            double lb = c.Member.EffLy * c.U.LengthToMm;
            double r = Math.Max(lam / s.Rx, lb / s.Ry);
            // Single angles with a known Rz use the larger length over Rz instead.
            if (s.Shape == SectionShape.Angle && s.Parts == 1 && s.Rz > 0) r = Math.Max(lam, lb) / s.Rz;
            bool na = flexural && ft < 0.2 * Ft;
            list.Add(new DesignCheck
            {
                Name = "Slenderness (tension)", Clause = Cl("§4.2.2, Table 4.2"),
                Demand = "L/r = " + DesignFormat.Num(r, 4),
                Capacity = na ? "300 (not applied)" : "300",
                Ratio = na ? double.NaN : r / 300,
                Steps = new List<string> { "Tension member, K = 1: L/r = " + DesignFormat.Num(r, 4) + (s.Shape == SectionShape.Circle ? "; rods in bracing systems or as main tension members are not permitted (§4.2.2)" : ""),
                    na ? "Beam with a small axial stress: the limit is not applied" : "L/r / 300 = " + DesignFormat.Num(r / 300, 3) }
            });
        }
    }

    // ------------------------------------------------------------------ flexure

    private static void AddFlexure(List<DesignCheck> list, MemberContext c, Bending b, string caseText)
    {
        // An axis without moment adds no flexure check.
        if (b.M <= 0) return;
        // The governing side is whichever of compression or tension gives the larger ratio. When
        // both allowables are equal, a single fraction is printed.
        double ratio = Math.Max(b.fbc / b.Fbc, b.fbt / b.Fbt);
        b.Steps.Add(caseText.StartsWith("Case II") ? caseText : "");
        b.Steps.Add(Math.Abs(b.Fbc - b.Fbt) < 1e-9 * b.Fbt
            ? $"Ratio = fb / Fb = {St(b.fbc)} / {St(b.Fbc)} = {DesignFormat.Num(ratio, 3)}"
            : $"Ratio = max(fbc/Fbc, fbt/Fbt) = max({St(b.fbc)} / {St(b.Fbc)}, {St(b.fbt)} / {St(b.Fbt)}) = {DesignFormat.Num(ratio, 3)}");
        list.Add(new DesignCheck
        {
            Name = c.S.Minor ? "Flexure (minor, My)" : "Flexure (major, Mz)",
            Clause = b.Clause,
            Force = "M = " + c.F.Moment(b.M),
            Demand = "fb = " + St(Math.Max(b.fbc, b.fbt)),
            Capacity = "Fbc = " + St(b.Fbc) + ", Fbt = " + St(b.Fbt),
            Ratio = ratio, Steps = b.Steps.FindAll(x => x.Length > 0)
        });
    }

    /// <summary>
    /// Cb (§2.6.5.1). With the end moments given: unity when the unbraced length is less than
    /// the full length, or the moment within exceeds both ends; otherwise Eq. 2.28.
    /// </summary>
    internal static double Cb(MemberContext c, MemberForces f, out string how)
    {
        // The order matters: a user Cb greater than 0 wins, then an unbraced length shorter than
        // the member, then a free end. Each returns before the end moments are looked at.
        if (c.Member.DesignCb > 0) { how = "given"; return c.Member.DesignCb; }
        if (c.Lb < 0.999 * c.L) { how = "Lb < L: taken as 1.0"; return 1; }
        if (IsCantilever(c)) { how = "cantilever (a free end): taken as 1.0"; return 1; }

        double m1 = f.M1, m2 = f.M2;
        double eqMax = Math.Max(Math.Abs(m1), Math.Abs(m2));
        // An interior moment more than 0.1% above the larger end moment, or no end moment at all,
        // forces Cb = 1.0.
        if (f.MaxAbsM > 1.001 * eqMax + 1e-9 || eqMax <= 1e-9)
        {
            how = "the moment within the unbraced length exceeds both ends: 1.0";
            return 1;
        }
        // e1 is the smaller end moment and e2 the larger, with q = −e1/e2. Example: ends −100 and
        // 100 give q = 1 and 3.1, capped at 2.3; ends 100 and 100 give q = −1 and 1.0; a zero end
        // gives 1.75.
        double e1 = Math.Abs(m1) < Math.Abs(m2) ? m1 : m2, e2 = Math.Abs(m1) < Math.Abs(m2) ? m2 : m1;
        double q = -e1 / e2;
        double cb = Math.Min(2.3, 1.75 + 1.05 * q + 0.3 * q * q);           // Eq. 2.28
        how = "Cb = 1.75 + 1.05(M1/M2) + 0.3(M1/M2)² ≤ 2.3 with M1/M2 = " + DesignFormat.Num(q, 3) + " (Eq. 2.28)";
        return cb;
    }

    private static bool IsCantilever(MemberContext c)
    {
        Member m = c.Member;
        // A member with either end node missing is never treated as a cantilever.
        return m.N1 != null && m.N2 != null
            && (DesignEngine.IsFreeEnd(c.Model, m.N1, m) || DesignEngine.IsFreeEnd(c.Model, m.N2, m));
    }

    /// <summary>
    /// Cm (§2.6.6.1.1). A user-given value is used; otherwise the value given with the forces
    /// or the one from the end moments, never less than 0.4.
    /// </summary>
    internal static double Cm(MemberContext c, MemberForces f)
    {
        // A member Cm is used as given. Otherwise the value supplied with the forces is taken, or
        // else the end-moment value, and only these last two are raised to at least 0.4, so 0.2
        // becomes 0.4.
        if (c.Member.DesignCm > 0) return c.Member.DesignCm;
        double cm = f.CmGiven.HasValue ? f.CmGiven.Value : f.CmFromEnds();
        return Math.Max(0.4, cm);
    }

    /// <summary>
    /// Holds one axis's flexure result. M is the largest moment magnitude, fbc and fbt the actual
    /// bending stresses, and Fbc and Fbt the allowables with inc applied. Steps is later filtered
    /// and copied into the check.
    /// </summary>
    private sealed class Bending
    {
        public double M;
        public double fbc, fbt, Fbc, Fbt;
        public string Clause;
        public List<string> Steps = new();
    }

    private Bending Flexure(MemberContext c, MemberForces f, double Fy, double inc)
    {
        ShapeData s = c.S;
        double fyTcm = Fy / K;                    // Fy in t/cm²
        double sqrtFyTcm = Math.Sqrt(fyTcm);
        Bending b = new Bending { M = f.MaxAbsM, Clause = Cl("§2.6.5") };
        List<string> st = b.Steps;
        double s2 = s.S;
        double fc = 0.58 * Fy, ft = 0.58 * Fy;
        string how = "";

        switch (s.Shape)
        {
            case SectionShape.WideFlange:
            case SectionShape.Channel:
            {
                bool welded = s.Welded;
                double outstand = Outstand(s);                 // maximum flange outstand C
                double bt = outstand / s.Tf;
                // Example with Fy = 2.4 t/cm² (√ = 1.549): rolled flanges are compact up to 10.91
                // and non-compact up to 14.85; welded flanges up to 9.88 and 13.56.
                double lim = (welded ? 15.3 : 16.9) / sqrtFyTcm;   // compact limit (§2.6.5.5)
                double limS = (welded ? 21 : 23) / sqrtFyTcm;      // non-compact limit

                if (s.Minor)        // the flanges bend about their strong axes (2.6.5.3 / 2.6.5.4)
                {
                    bool compact = bt <= lim;                              // Eqs. 2.19-2.22 apply
                    double rho = 1;                                        // Eq. 2.30 for a slender flange
                    if (bt > limS) rho = Rho(bt, Fy, 0.43, 1);
                    // About the minor axis only compact wide-flange sections get 0.72Fy, while
                    // channels and non-compact flanges stay at 0.58Fy. A slender flange also
                    // scales the modulus by ρ.
                    fc = ft = (compact && s.Shape == SectionShape.WideFlange ? 0.72 : 0.58) * Fy;
                    if (rho < 1) s2 *= rho;
                    st.Add($"Minor axis: flange C/tf = {DesignFormat.Num(bt, 4)} ({(bt <= lim ? "compact" : bt <= limS ? "non-compact" : "slender")}, Table 2.1c) → Fb = " +
                        (compact && s.Shape == SectionShape.WideFlange ? "0.72Fy (Eq. 2.19)" : "0.58Fy (Eq. 2.22)") + " = " + St(fc) + (rho < 1 ? "; slender: S × ρ, " + RhoText(bt, Fy, 0.43, 1) : ""));
                    b.Clause = Cl(compact && s.Shape == SectionShape.WideFlange ? "§2.6.5.2" : "§2.6.5.5");
                    break;
                }

                // Flexure about the strong axis (ECP 205-2001 §2.6.5.1, §2.6.5.4, §2.6.5.5).
                double hw = s.HWeb / s.Tw;
                // Example with Fy = 2.4: the web is compact up to 82.0 and non-compact up to
                // 122.7.
                double limW = 127 / sqrtFyTcm;     // §2.6.5.5
                double limWS = 190 / sqrtFyTcm;
                st.Add($"Flange C/tf = {DesignFormat.Num(bt, 4)} (compact ≤ {DesignFormat.Num(welded ? 15.3 : 16.9, 4)}/√Fy = {DesignFormat.Num(lim, 4)}, non-compact ≤ {DesignFormat.Num(welded ? 21 : 23, 4)}/√Fy = {DesignFormat.Num(limS, 4)}, Table 2.1c, " + (welded ? "welded" : "rolled") + $"); web dw/tw = {DesignFormat.Num(hw, 4)} (compact ≤ 127/√Fy = {DesignFormat.Num(limW, 4)}, non-compact ≤ 190/√Fy = {DesignFormat.Num(limWS, 4)}, Table 2.1a); Fy = {DesignFormat.Num(fyTcm, 3)} t/cm²");
                // Compactness needs both the flange and the web compact. Either one beyond its
                // non-compact limit makes the section slender and switches to the SeffI modulus.
                bool compactSS = bt <= lim && hw <= limW;
                bool slender = bt > limS || hw > limWS;
                if (slender) s2 = SeffI(s, Fy, bt > limS, hw > limWS, st);

                double cb = Cb(c, f, out string cbHow);
                double lu = c.Lb;
                // Lateral torsional buckling.
                double d = s.H, bf = s.B * s.Tf, Af = s.B;
                double aw = s.HWeb * s.Tw * s.Parts;
                // bf holds the flange area B·Tf and Af the width B. rT is √(Iy/2 divided by that
                // flange area plus a sixth of the web area).
                double rT = Math.Sqrt(s.Iy / 2 / (bf + aw / 6));
                double lim1h = 20 * Af / sqrtFyTcm;                                    // Eq. 2.18
                double lim2h = 1380 * bf * cb / (d * fyTcm);
                // The compact 0.64Fy applies only when Lu is within both Eq. 2.18 limits, and only
                // to wide-flange sections.
                double lim1 = Math.Min(lim1h, lim2h);
                st.Add($"Cb = {DesignFormat.Num(cb, 4)} ({cbHow}); Lu = {c.F.Length(lu)}");
                if (compactSS && s.Shape == SectionShape.WideFlange && lu <= lim1)
                {
                    fc = ft = 0.64 * Fy;                                               // Eq. 2.16
                    st.Add($"Compact, Lu ≤ min(20bf/√Fy = {c.F.Length(lim1h)}, 1380·Af·Cb/(d·Fy) = {c.F.Length(lim2h)}) (Eq. 2.18): Fb = 0.64Fy = {St(fc)} (Eq. 2.16)");
                    b.Clause = Cl("§2.6.5.1");
                }
                else
                {
                    if (compactSS && s.Shape == SectionShape.WideFlange)
                        st.Add($"Compact, but Lu > min(20bf/√Fy = {c.F.Length(lim1h)}, 1380·Af·Cb/(d·Fy) = {c.F.Length(lim2h)}) (Eq. 2.18): §2.6.5.5");
                    ft = 0.58 * Fy;
                    // Eq. 2.29 is evaluated in t/cm², capped at 0.58Fy and converted back with K;
                    // a zero unbraced length gives 0.58Fy. Example: Cb = 1 and Lu·d/(B·Tf) = 800
                    // give 1.0 t/cm², or 100 MPa.
                    double Fltb2 = lu > 0 ? Math.Min(0.58 * fyTcm, 800 * cb / (lu * d / bf)) * K : 0.58 * Fy;     // Eq. 2.29
                    if (s.Shape == SectionShape.Channel)
                    {
                        fc = Fltb2;
                        st.Add($"Channel: Fltb = 800·Cb·Af/(Lu·d) ≤ 0.58Fy = {St(Fltb2)} (Eq. 2.29, Af = {DesignFormat.Mm2(bf)})");
                    }
                    else
                    {
                        // Example: Cb = 1 and Fy = 2.4 give limits of 54.2 and 121.4 on Lu/rT.
                        double limit1 = 84 * Math.Sqrt(cb / fyTcm);
                        double limit2 = 188 * Math.Sqrt(cb / fyTcm);
                        double slr = lu / rT;
                        double Fltb1;
                        string eq;
                        // Example for Eq. 2.25: Lu/rT = 80, Cb = 1 and Fy = 2.4 give (0.64 − 6400
                        // × 2.4/117600) × 2.4 = 0.5094 × 2.4 = 1.2225 t/cm², below the 1.392 cap.
                        if (slr < limit1) { Fltb1 = 0.58 * Fy; eq = "2.24"; }
                        else if (slr <= limit2) { Fltb1 = Math.Min(0.58 * fyTcm, (0.64 - slr * slr * fyTcm / (117.6e3 * cb)) * fyTcm) * K; eq = "2.25"; }
                        else { Fltb1 = Math.Min(0.58 * fyTcm, 1.2e4 * cb / (slr * slr)) * K; eq = "2.26"; }
                        // The two stresses combine as a root-sum-square capped at 0.58Fy: 100 and
                        // 122.25 MPa give 157.9, which is cut to 139.2 MPa for Fy = 240.
                        double Fltb = Math.Min(0.58 * Fy, Math.Sqrt(Fltb1 * Fltb1 + Fltb2 * Fltb2));      // Eq. 2.27
                        fc = Fltb;
                        st.Add($"Fltb1 = 800·Cb·Af/(Lu·d) ≤ 0.58Fy = {St(Fltb2)} (Eq. 2.23, Af = bf·tf = {DesignFormat.Mm2(bf)})");
                        st.Add($"Lu/rT = {DesignFormat.Num(slr, 4)} (rT = {DesignFormat.Mm(rT)}: compression flange + 1/6 web; 84√(Cb/Fy) = {DesignFormat.Num(limit1, 4)}, 188√(Cb/Fy) = {DesignFormat.Num(limit2, 4)}) → Fltb2 = {St(Fltb1)} (Eq. {eq})");
                        st.Add($"Fltb = √(Fltb1² + Fltb2²) ≤ 0.58Fy = {St(Fltb)} (Eq. 2.27)");
                    }
                    st.Add($"Fbc = {St(fc)}, Fbt = 0.58Fy = {St(ft)} (Eq. 2.22){(slender ? " – slender: with the effective section (§2.6.5.5 III)" : "")}");
                    b.Clause = Cl("§2.6.5.5");
                }
                break;
            }
            case SectionShape.HollowRect:       // Table 2.1a (webs), Table 2.1b (flanges).
            {
                // h is the wall depth in the plane of bending and wd the other wall; the two swap
                // for the minor axis.
                double h = s.Minor ? s.H : s.B, wd = s.Minor ? s.B : s.H;
                double web = (h - 3 * s.T) / s.T, flange = (wd - 3 * s.T) / s.T;
                double limW = 58 / sqrtFyTcm, limWS = 64 / sqrtFyTcm;       // Table 2.1b
                double limAW = 127 / sqrtFyTcm, limAWS = 190 / sqrtFyTcm;   // Table 2.1a
                st.Add($"Flange (b − 3t)/t = {DesignFormat.Num(web, 4)} (compact ≤ 58/√Fy = {DesignFormat.Num(limW, 4)}, non-compact ≤ 64/√Fy = {DesignFormat.Num(limWS, 4)}, Table 2.1b); web (h − 3t)/t = {DesignFormat.Num(flange, 4)} (≤ 127/√Fy = {DesignFormat.Num(limAW, 4)}, ≤ 190/√Fy = {DesignFormat.Num(limAWS, 4)})");
                // Exceeding either non-compact limit replaces the modulus with the SeffBox value.
                if (web > limWS || flange > limAWS) s2 = SeffBox(s, Fy, h, wd, st);
                if (web <= limW && flange <= limAW)       // compact
                {
                    double cb = Cb(c, f, out string cbHow);
                    double m1 = -1;                                                 // M1/M2 for Eq. 2.17: the smaller moment over the larger
                    // With M1/M2 fixed at −1, the second term is 53h/Fy and is always the smaller
                    // one. Example: h = 200 and Fy = 2.4 give 4417.
                    double lim1 = Math.Min(84 * h / (Fy / K), (137 + 84 * m1) * h / (Fy / K));
                    if (s.Minor || c.Lb <= lim1)
                    {
                        fc = ft = 0.64 * Fy;                                        // Eq. 2.20
                        how = "compact" + (s.Minor ? " (minor axis, Eq. 2.20)" : ", Lu ≤ " + c.F.Length(lim1) + " (Eq. 2.17, M1/M2 = −1)") + ": Fb = 0.64Fy = " + St(fc);
                        b.Clause = Cl(s.Minor ? "§2.6.5.3" : "§2.6.5.1");
                    }
                    else
                    {
                        // fc still holds its starting value of 0.58Fy here.
                        how = $"compact but Lu > {c.F.Length(lim1)} (Eq. 2.17): Fb = 0.58Fy = {St(fc)} (Eq. 2.21)";
                        b.Clause = Cl("§2.6.5.4");
                    }
                }
                else
                {
                    how = $"non-compact{(web > limWS || flange > limAWS ? " / slender (effective section)" : "")}: Fb = 0.58Fy = {St(fc)} (Eq. 2.21)";
                    b.Clause = Cl("§2.6.5.4");
                }
                st.Add("Box section, " + how);
                break;
            }
            case SectionShape.HollowCircle:     // Table 2.1f.
            {
                // Example with Fy = 2.4: compact up to D/t = 68.75 and non-compact up to 87.9;
                // beyond the compact limit Fb stays 0.58Fy.
                double dt = s.D / s.T, limC = 165 / (Fy / K), limCS = 211 / (Fy / K);
                if (dt <= limC) { fc = ft = 0.64 * Fy; b.Clause = Cl("§2.6.5.1"); }
                st.Add($"D/t = {DesignFormat.Num(dt, 4)} (compact ≤ 165/Fy = {DesignFormat.Num(limC, 4)}, non-compact ≤ 211/Fy = {DesignFormat.Num(limCS, 4)}, Table 2.1f) → Fb = " + (dt <= limC ? "0.64Fy" : "0.58Fy") + " = " + St(fc) + (dt > limCS ? "; slender tube: outside the scope of Table 2.1" : ""));
                break;
            }
            case SectionShape.Circle:
                fc = ft = 0.72 * Fy;        // Eq. 2.19, solid round bar
                b.Clause = Cl("§2.6.5.2");
                st.Add("Solid round bar: Fb = 0.72Fy = " + St(fc) + " (Eq. 2.19)");
                break;
            case SectionShape.Rectangle:
                if (s.Minor || s.Depth <= s.Width)
                {
                    fc = ft = 0.72 * Fy;    // Eq. 2.19
                    b.Clause = Cl("§2.6.5.2");
                    st.Add("Solid rectangle bent about its minor axis: Fb = 0.72Fy = " + St(fc) + " (Eq. 2.19)");
                }
                else
                {
                    double cb = Cb(c, f, out string cbHow);
                    double dd = s.Depth;
                    // Example: b = 20 and d = 100 give Af = 333.3. With Cb = 1 and Lb = 2000 this
                    // gives 800/(2000 × 100/333.3) = 1.333 t/cm², or 133.3 MPa, below 0.58Fy =
                    // 139.2 MPa for Fy = 240.
                    double af = s.Width * dd / 6;       // outer sixth of the section (assumed Af)
                    double fltb = c.Lb > 0
                        ? Math.Min(0.58 * Fy, 800 * cb / (c.Lb * dd / af) * K)      // Eq. 2.23
                        : 0.58 * Fy;
                    fc = fltb;
                    ft = 0.58 * Fy;
                    st.Add($"Solid rectangle bent about its major axis: Fbt = 0.58Fy; Fbc = 800·Cb·Af/(Lu·d) ≤ 0.58Fy = {St(fltb)} (Eq. 2.23 with Af = b·d/6, approximation; Cb = {DesignFormat.Num(cb, 4)}, {cbHow})");
                }
                break;
            default:
                // Tees, angles and any other shape keep 0.58Fy on both sides.
                st.Add((s.Shape == SectionShape.Tee ? "Tee" : "Angles") + ": Fb = 0.58Fy = " + St(fc) + " (Eq. 2.22; no lateral torsional buckling rule in ECP 205-2001)");
                break;
        }

        // inc is applied once here, for every branch.
        b.Fbc = fc * inc;
        b.Fbt = ft * inc;
        // Both actual stresses use the modulus chosen above, so fbc and fbt are always equal.
        b.fbt = b.fbc = b.M / s2;
        // Tees, and angles bent about their major axis: fb = M/S on the gross section.
        if (s.Shape == SectionShape.Tee || (s.Shape == SectionShape.Angle && !s.Minor))
            b.fbt = b.fbc = b.M / s.S;
        st.Add($"fb = M/S = {c.F.Moment(b.M)} / {DesignFormat.Mm3(s2)} = {St(b.fbc)}" + (inc > 1 ? "; Case II: Fbc = " + St(b.Fbc) + ", Fbt = " + St(b.Fbt) : ""));
        return b;
    }

    /// <summary>
    /// Effective section of an I-beam or channel bent about its strong axis (ECP 205-2001
    /// §2.6.5.5 III): effectiveness factors ρ from Eq. 2.30 (flanges, kσ = 0.43) and Table 2.3
    /// (web in bending, kσ = 23.9, ψ = −1).
    /// </summary>
    private static double SeffI(ShapeData s, double Fy, bool flange, bool web, List<string> st)
    {
        // Builds the effective section by removing ineffective strips from the gross one. dA, dAy
        // and dI collect the lost area, its first moment about the x-axis (positive toward the
        // compression flange) and its second moment; IxSection is the gross reference.
        double A = s.A, Ix = s.IxSection;
        double dA = 0, dAy = 0, dI = 0;
        double yMax = s.H / 2, loss;
        if (flange)
        {
            double outstand = Outstand(s), rho = Rho(outstand / s.Tf, Fy, 0.43, 1);
            // A channel has one outstand per piece, an I-section two.
            double n = s.Shape == SectionShape.Channel ? s.Parts : 2 * s.Parts;     // outstand flanges
            loss = n * (1 - rho) * outstand * s.Tf;
            double yf = yMax - s.Tf / 2;
            dA += loss; dAy += loss * yf; dI += loss * yf * yf;
            st.Add($"Slender compression flange, each outstand C = {DesignFormat.Mm(outstand)}, tf = {DesignFormat.Mm(s.Tf)}: " + RhoText(outstand / s.Tf, Fy, 0.43, 1));
        }
        if (web)
        {
            double h = s.HWeb;
            double rho = Rho(h / s.Tw, Fy, 23.9, -1);            // Table 2.3: ψ = −1 (pure bending)
            double half = h / 2;
            // be is ρ times the compressed half-depth. The lost strip sits between the 0.4be band
            // at the compression flange and the 0.6be band at the axis.
            double be1 = rho * half;                             // be = ρ·dw/2
            double lostHalf = half - be1;                        // height of the ineffective strip
            if (lostHalf > 0)
            {
                // Example: h = 600 and ρ = 0.8 give half = 300, be = 240 and a 60-high strip whose
                // centroid is 300 − 96 − 30 = 174 above the axis.
                double ySeg = h / 2 - 0.4 * be1 - lostHalf / 2;  // centroid of the lost strip from the section's x-axis
                double area = s.Parts * lostHalf * s.Tw;
                dA += area; dAy += area * ySeg; dI += s.Parts * s.Tw * lostHalf * lostHalf * lostHalf / 12 + area * ySeg * ySeg;
            }
            st.Add($"Slender web, dw = {DesignFormat.Mm(h)}, tw = {DesignFormat.Mm(s.Tw)} (bending: ψ = −1, kσ = 23.9, Table 2.3): " + RhoText(h / s.Tw, Fy, 23.9, -1) + "; be = ρ·dw/2 = " + DesignFormat.Mm(be1) + " (be1 = 0.4be next to the compression flange, be2 = 0.6be)");
        }
        double aEff = A - dA;
        // Removing area on the compression side moves the centroid toward tension, so ybar is
        // negative. Example: dAy = 1e5 and aEff = 5000 give ybar = −20, so the compression fibre
        // lies yMax + 20 away.
        double ybar = -dAy / aEff;
        // This is the parallel-axis step: the gross Ix minus the lost parts about the x-axis, then
        // shifted to the new centroid.
        double ieff = Ix - dI - aEff * ybar * ybar;
        double seff = ieff / (yMax - ybar);
        st.Add($"Effective section: Seff = {DesignFormat.Mm3(seff)} (Sx = {DesignFormat.Mm3(s.Sx)})");
        // The result never exceeds the gross Sx, so a larger computed value cannot raise the
        // capacity.
        return Math.Min(seff, s.Sx);
    }

    /// <summary>
    /// Effective section of a slender box, Table 2.3: the compression flange
    /// (kσ = 4, b = B − 3t) and the webs (kσ = 23.9, ψ = −1, dw = H − 3t).
    /// </summary>
    private static double SeffBox(ShapeData s, double Fy, double bFl, double hW, List<string> st)
    {
        // Uses the same removal scheme as SeffI for a box. The compression flange's lost area acts
        // at the flange mid-thickness, and each of the two webs loses a strip above its 0.4be
        // band; flat widths are the wall size minus 3t.
        double t = s.T;
        double fb = bFl - 3 * t, fw = hW - 3 * t;        // flat widths of the walls
        double rhoF = Rho(fb / t, Fy, 4, 1);
        double rhoW = Rho(fw / t, Fy, 23.9, -1);
        double A = s.A, I = s.ISection;
        double dA = 0, dAy = 0, dI = 0;
        // yBot is the distance from the centroidal axis to the middle of the compression flange.
        double yBot = hW / 2 - t / 2;
        double lostF = (1 - rhoF) * fb * t;              // compression flange
        dA += lostF; dAy += lostF * yBot; dI += lostF * yBot * yBot;
        double halfW = fw / 2;
        double lostW = (1 - rhoW) * halfW;               // each web, checked in bending (ψ = −1, Table 2.3)
        if (lostW > 0)
        {
            double yW = fw / 2 - 0.4 * rhoW * halfW - lostW / 2;
            double aW = lostW * t;
            dA += 2 * aW; dAy += 2 * aW * yW; dI += 2 * (aW * yW * yW + t * lostW * lostW * lostW / 12);
        }
        // ybar and ieff follow the same centroid shift and parallel-axis step as in SeffI.
        double aEff = A - dA, ybar = -dAy / aEff, ieff = I - dI - aEff * ybar * ybar;
        double seff = ieff / (hW / 2 - ybar);
        st.Add($"Compression flange, b = B − 3t = {DesignFormat.Mm(fb)}, t = {DesignFormat.Mm(t)}: " + RhoText(fb / t, Fy, 4, 1));
        st.Add("Webs, dw = H − 3t = " + DesignFormat.Mm(fw) + " (bending): " + RhoText(fw / t, Fy, 23.9, -1));
        st.Add($"Effective section (Table 2.3): flange ρ = {DesignFormat.Num(rhoF, 3)}, webs ρ = {DesignFormat.Num(rhoW, 3)} → Seff = {DesignFormat.Mm3(seff)} (S = {DesignFormat.Mm3(s.S)})");
        // Capped at the gross S in the same way as SeffI.
        return Math.Min(seff, s.S);
    }

    // -------------------------------------------------------------------- shear

    private double ShearCheck(List<DesignCheck> list, MemberContext c, MemberForces f, double Fy, double inc)
    {
        double V = f.MaxAbsV;
        // No shear means no check, and the zero return tells the equivalent-stress check to skip.
        if (V <= 0) return 0;
        ShapeData s = c.S;
        double sqrtFyTcm = Math.Sqrt(Fy / K);            // √Fy with Fy in t/cm²
        List<string> st = new();
        // qLim starts at 0.35Fy and is lowered only for a slender web in major-axis shear.
        double aw, q, qLim = 0.35 * Fy;

        switch (s.Shape)
        {
            case SectionShape.WideFlange:
            case SectionShape.Channel:
                if (!s.Minor)  // about the major axis: Aw = rolled d·tw / fabricated dw·tw (2.6.3.1)
                {
                    // Example: a rolled section with H = 300 and Tw = 7 gives Aw = 2100 mm²; a
                    // welded one would use the web depth between the flanges.
                    aw = s.Parts * (s.Welded ? s.HWeb : s.H) * s.Tw;
                    st.Add($"Aw = {(s.Welded ? "dw" : "d")}·tw = {DesignFormat.Mm2(aw)} ({(s.Welded ? "fabricated: web between the flanges" : "rolled: full height")}, §2.6.3.1)");
                    double hw0 = s.HWeb / s.Tw;
                    // Example with Fy = 2.4: the limit is 105/1.549 = 67.8.
                    if (hw0 > 105 / sqrtFyTcm)   // Eq. 2.3 limit, Fy in t/cm²
                    {
                        double lamQ = hw0 / 57 * Math.Sqrt(Fy / K / 5.34);         // kq = 5.34
                        // Example: d/tw = 80 and Fy = 240 MPa give λq = 80/57 × √(2.4/5.34) =
                        // 0.941, so qb = (1.5 − 0.588) × 84 = 76.6 MPa. The three pieces meet at
                        // λq = 0.8 and 1.2, with factors 1.0 and 0.75.
                        double qb = lamQ <= 0.8 ? 0.35 * Fy                        // Eqs. 2.8-2.10
                            : lamQ < 1.2 ? (1.5 - 0.625 * lamQ) * 0.35 * Fy
                            : 0.90 / lamQ * 0.35 * Fy;
                        st.Add($"d/tw = {DesignFormat.Num(hw0, 4)} > 105/√Fy = {DesignFormat.Num(105 / sqrtFyTcm, 4)} (Eq. 2.3): λq = (d/tw)/57·√(Fy/kq) = {DesignFormat.Num(lamQ, 3)} (kq = 5.34, unstiffened) → qb = {St(qb)} (Eq. {(lamQ <= 0.8 ? "2.8" : lamQ < 1.2 ? "2.9" : "2.10")})");
                        qLim = qb;
                    }
                }
                else
                {
                    // Minor-axis shear is carried by both flanges of every piece.
                    aw = 2 * s.Parts * s.B * s.Tf;
                    st.Add("Shear across the flanges: Aw = 2·bf·tf = " + DesignFormat.Mm2(aw));
                }
                q = V / aw;
                break;
            case SectionShape.HollowRect:
                // The two walls parallel to the shear take the full outer dimension, not the flat
                // width used for buckling.
                aw = 2 * (s.Minor ? s.B : s.H) * s.T;
                q = V / aw;
                st.Add("Two webs: Aw = 2·h·t = " + DesignFormat.Mm2(aw));
                break;
            case SectionShape.HollowCircle:
                // aw is set for each solid or round shape so that V/aw equals the peak q; for a
                // tube, 2V/A = V/(A/2).
                q = 2 * V / s.A;                  // peak shear stress of a thin-walled tube
                aw = s.A / 2;
                st.Add("Round tube: q = 2V/A (the peak shear stress)");
                break;
            case SectionShape.Circle:
                q = 4.0 / 3.0 * V / s.A;
                aw = 0.75 * s.A;
                st.Add("Solid round: q = 4/3·V/A");
                break;
            case SectionShape.Rectangle:
                q = 1.5 * V / s.A;
                aw = 2.0 / 3.0 * s.A;
                st.Add("Solid rectangle: q = 1.5·V/A");
                break;
            case SectionShape.Tee:
                aw = s.Minor ? s.B * s.Tf : s.H * s.Tw;
                q = V / aw;
                st.Add("Aw = " + (s.Minor ? "bf·tf" : "d·tw") + " = " + DesignFormat.Mm2(aw));
                break;
            default:    // angles
                aw = s.Parts * (s.Minor ? s.B : s.H) * s.T;
                q = V / aw;
                st.Add("The leg" + (s.Parts > 1 ? "s" : "") + " in the plane of bending: Aw = " + DesignFormat.Mm2(aw));
                break;
        }
        // The Case II factor is applied once after the shape branch, to a reduced qb as well.
        qLim *= inc;
        // The label reads qb only when the limit was lowered below 0.35Fy·inc.
        st.Add($"q = {(s.Shape == SectionShape.HollowCircle || s.Shape == SectionShape.Circle || s.Shape == SectionShape.Rectangle ? "" : "V/Aw = ")}{St(q)};  qall = {(qLim < 0.35 * Fy * inc - 1e-9 ? "qb" : "0.35Fy")}{(inc > 1 ? " × 1.2" : "")} = {St(qLim)} (Eq. 2.2)");
        list.Add(new DesignCheck
        {
            Name = s.Minor ? "Shear (Vz)" : "Shear (Vy)", Clause = Cl("§2.6.3"),
            Force = "V = " + c.F.Force(V), Demand = "q = " + St(q), Capacity = "qall = " + St(qLim),
            Ratio = q / qLim, Steps = st
        });
        // The stress returned is the one on this pass's axis, used as q1 in the equivalent-stress
        // check.
        return q;
    }
}
