/*
 * Checks one member against ECP 205-2007 Chapter 13 for cold-formed sections. Supports decides
 * whether the member can be designed: it needs Fy and Fu, the section's cold-formed dimensions and
 * the LRFD method. Check then builds the checks for one load combination in a fixed order:
 * width-thickness limits, tension, compression and slenderness, connector spacing for two
 * channels, and then, unless the member is a truss bar, amplified flexure about both axes, shear
 * and axial-plus-flexure. Each capacity helper returns a factored capacity with its clause and
 * working lines, and Check divides the envelope demand by it to get the ratio.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// ECP 205-2007 Chapter 13 – steel structures made of cold-formed steel sections: slender
/// sections (§13.2) designed by Chapters 3, 4 and 5 with the effective section (§13.9,
/// Chapter 2). The section is a cold-formed library section (a C channel, a Z or two C back
/// to back), its yield stress is Fy. Verifications: the width-thickness limits of Tables
/// 13.1/13.2, tension (§3.1.1), compression (ECP 205-2007 has no column curve – torsional and
/// flexural-torsional buckling of Chapter 4, with the effective widths at Fy), the
/// slenderness KL/r, flexure with the effective section at FL = 0.75Fy limited by lateral-
/// torsional buckling (Eq. 5.12), shear (§5.2.2) and the combined action (Chapter 7) with the
/// effective section in φPn and φbMn.
/// </summary>
public sealed class Ecp2007ColdFormedDesigner : IMemberDesigner
{
    /// <summary>
    /// Converts between the stress units: Fy / K gives t/cm² for the clauses whose constants are in
    /// t/cm² (Shear), and a t/cm² stress times K gives MPa (Mcr in FlexureMajor, the elastic shear
    /// stress). St divides by the same 100.
    /// </summary>
    private const double K = 100;           // MPa per t/cm²
    /// <summary>
    /// Resistance factors: tension yielding and fracture, compression, bending and shear. The step
    /// texts print 0.85, 0.70, 0.80 and 0.85 literally, so changing a value here also means
    /// changing those strings.
    /// </summary>
    private const double PhiTy = 0.85, PhiTr = 0.70, PhiC = 0.80, PhiB = 0.85, PhiV = 0.85;

    /// <summary>
    /// Label of the code, as shown to the user.
    /// </summary>
    public string Code => "ECP 205-2007 Ch. 13 (LRFD)";

    /// <summary>
    /// Puts the code name in front of every clause reference, so helpers pass only the section and
    /// equation numbers.
    /// </summary>
    private static string Cl(string s) => "ECP 205-2007 " + s;

    // "340 MPa (3.4 t/cm²)".
    private static string St(double mpa) => DesignFormat.Num(mpa, 4) + " MPa (" + DesignFormat.Num(mpa / 100.0, 3) + " t/cm²)";

    /// <summary>
    /// Builds the geometry again on every call, from the section and the model units. It is null
    /// when the section lacks its cold-formed dimensions, which Supports treats as a reason to
    /// reject the member.
    /// </summary>
    private static ColdFormedGeometry Geo(MemberContext c) => ColdFormedGeometry.From(c.Section, c.U);

    /// <summary>
    /// Gate run before Check. Check and its helpers use Geo(c) without a null test, so they depend
    /// on this method having returned true.
    /// </summary>
    public bool Supports(MemberContext c, out string reason)
    {
        // An empty reason means the member is supported; every failing branch overwrites it before
        // returning false.
        reason = "";
        // Both strengths are needed: Fy drives yielding, buckling, flexure and shear, and Fu
        // drives tension fracture.
        if (SteelMaterial.Of(c.Material).Fy <= 0 || SteelMaterial.Of(c.Material).Fu <= 0) { reason = "Steel material needs Fy and Fu."; return false; }
        if (Geo(c) == null) { reason = "Cold-formed section without its dimensions (h, b, t): choose it again from the library."; return false; }
        // ASD is refused outright because every capacity here uses the φ factors above.
        if (c.Model.SteelMethod == SteelDesignMethod.Asd) { reason = "ECP 205-2007 is an LRFD code: choose it with LRFD in Design → Codes."; return false; }
        return true;
    }

    /// <summary>
    /// Returns every applicable check for one combination. Each demand is the largest value along
    /// the member from MemberForces, so several of the checks and the interaction combine peaks
    /// that may occur at different points.
    /// </summary>
    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        // Assumes Supports passed; g is not tested for null here.
        var g = Geo(c);
        double E = c.E, Fy = SteelMaterial.Of(c.Material).Fy, Fu = SteelMaterial.Of(c.Material).Fu;
        // A line member that is a LineElement counts as a truss bar: it gets only the axial,
        // slenderness and spacing checks, and the method returns before flexure and shear.
        bool truss = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        // The width-thickness check is always added first, whatever the forces.
        var checks = new List<DesignCheck> { Limits(c, g) };

        // Tension: ECP 205-2007 does not print a cold-formed shape here – §3.1.1 (no holes).
        double Tu = f.MaxTension;
        // Both tension limits use the gross area (no holes). Example: Fy = 240, Fu = 360, A = 1000
        // gives 0.85·240·1000 = 204000 against 0.70·360·1000 = 252000, so yielding governs.
        double yield = PhiTy * Fy * g.A, fracture = PhiTr * Fu * g.A;
        double phiPt = Math.Min(yield, fracture);
        // The tension check appears only when the envelope has tension; phiPt is still used by
        // Slenderness and by the interaction.
        if (Tu > 0)
            checks.Add(new DesignCheck
            {
                Name = "Tension", Clause = Cl("§13.9, §3.1.1"),
                Demand = c.F.Force(Tu), Capacity = c.F.Force(phiPt), Ratio = Tu / phiPt,
                Steps = new List<string>
                {
                    $"Yielding: φPn = 0.85·Fy·Ag = 0.85 × {DesignFormat.Num(Fy, 4)} × {DesignFormat.Num(g.A, 4)} = {c.F.Force(yield)} (Eq. 3.1)",
                    $"Fracture (Ae = Ag, no holes): φPn = 0.70·Fu·Ae = 0.70 × {DesignFormat.Num(Fu, 4)} × {DesignFormat.Num(g.A, 4)} = {c.F.Force(fracture)} (Eq. 3.2)"
                }
            });

        // Compression: torsional or flexural-torsional buckling (Chapter 4), effective section.
        double Pu = f.MaxCompression;
        // Computed whatever Pu is. Its capacity and the largest KL/r (slMax) are passed on to the
        // slenderness check and to the interaction.
        var comp = Compression(c, g, Fy, E, out double slMax);
        if (Pu > 0)
            checks.Add(new DesignCheck { Name = "Compression", Clause = comp.Clause, Demand = c.F.Force(Pu), Capacity = c.F.Force(comp.Value), Ratio = Pu / comp.Value, Steps = comp.Steps });
        // Adds the compression and/or tension slenderness checks, depending on which of Pu and Tu
        // is positive.
        Slenderness(checks, c, g, truss, Tu, Pu, comp.Value, phiPt, slMax);

        // Built-up section (two C back to back): the connector spacing.
        bool flexure = !truss && (f.MaxAbsM > 0 || f.Other().MaxAbsM > 0);
        // The spacing check applies only to two C back to back, and only when there is
        // compression, flexure, or both. Truss bars never count as flexural here.
        if (g.IsDouble && (Pu > 0 || flexure))
            checks.Add(Spacing(c, g, Pu > 0, flexure));

        // Truss bars stop here: no flexure, shear or interaction.
        if (truss) return checks;

        // The context for the other bending axis; its forces are in fo. Each axis is checked with
        // its own context (lengths, Lb).
        var other = c.Other();
        var fo = f.Other();

        // Flexure: the effective section at FL = 0.75Fy and the gross section, limited by Mcr.
        var flx = FlexureMajor(c, g, Fy, E);
        var fly = FlexureMinor(other, g, Fy, E);
        // Amplified adds the flexure check for each axis with a moment and returns the amplified
        // moment, or 0 when the axis carries none. Those returned values feed the interaction.
        double Mux = Amplified(checks, c, f, flx, Pu, g.Ix, "Flexure (major, Mz)");
        double Muy = Amplified(checks, other, fo, fly, Pu, g.Iy, "Flexure (minor, My)");

        // Shear over the web (major) and over the two flanges (minor): the gross section.
        double Vu = f.MaxAbsV, Vy = fo.MaxAbsV;
        // Major-axis shear over the web(s), checked only when present.
        if (Vu > 0)
        {
            var v = Shear(c, g, Fy, false);
            checks.Add(new DesignCheck { Name = "Shear (Vy)", Clause = v.Clause, Demand = c.F.Force(Vu), Capacity = c.F.Force(v.Value), Ratio = Vu / v.Value, Steps = v.Steps });
        }
        if (Vy > 0)
        {
            // Minor-axis shear is carried by the flanges; the minor flag switches the width and
            // area in Shear.
            var v = Shear(other, g, Fy, true);
            checks.Add(new DesignCheck { Name = "Shear (Vz)", Clause = v.Clause, Demand = c.F.Force(Vy), Capacity = c.F.Force(v.Value), Ratio = Vy / v.Value, Steps = v.Steps });
        }

        // Combined action (Chapter 7) with the effective axial and flexural capacities.
        double phiBx = flx.Value, phiBy = fly.Value;
        // Runs when there is axial force with any moment, or when both moments exist without axial
        // force. In that last case Pk = Tu = 0, so rx = 0 and the ratio reduces to tx + ty.
        if ((Pu > 0 || Tu > 0) && (Mux > 0 || Muy > 0) || (Mux > 0 && Muy > 0))
        {
            // When the envelope has both compression and tension, compression is the one used.
            bool compression = Pu > 0;
            double Pk = compression ? Pu : Tu, phiPk = compression ? comp.Value : phiPt;
            // A zero flexural capacity yields a zero moment term rather than a division by zero.
            double rx = Pk / phiPk, tx = phiBx > 0 ? Mux / phiBx : 0, ty = phiBy > 0 ? Muy / phiBy : 0;
            // Example: rx = 0.3, tx = 0.4, ty = 0.1 gives 0.3 + 8/9·0.5 = 0.744. With rx = 0.1 the
            // other branch gives 0.05 + 0.5 = 0.55.
            double ratio = rx >= 0.2 ? rx + (8.0 / 9.0) * (tx + ty) : rx / 2 + tx + ty;
            checks.Add(new DesignCheck
            {
                Name = "Axial + flexure", Clause = Cl((compression ? "§7.1" : "§7.3") + (rx >= 0.2 ? ", Eq. 7.1a" : ", Eq. 7.1b")),
                Demand = $"Pu/φPn = {DesignFormat.Num(rx, 3)}, Mux/φMnx = {DesignFormat.Num(tx, 3)}, Muy/φMny = {DesignFormat.Num(ty, 3)}",
                Capacity = "1.0", Ratio = ratio,
                Steps = new List<string>
                {
                    $"Pu = {c.F.Force(Pk)} ({(compression ? "compression" : "tension")}), φPn = {c.F.Force(phiPk)}",
                    $"Mux = {c.F.Moment(Mux)}, φbMnx = {c.F.Moment(phiBx)};  Muy = {c.F.Moment(Muy)}, φbMny = {c.F.Moment(phiBy)}",
                    rx >= 0.2
                        ? $"Pu/φPn ≥ 0.2: Pu/φPn + 8/9·(Mux/φbMnx + Muy/φbMny) = {DesignFormat.Num(rx, 3)} + 8/9 × ({DesignFormat.Num(tx, 3)} + {DesignFormat.Num(ty, 3)}) = {DesignFormat.Num(ratio, 4)}"
                        : $"Pu/φPn < 0.2: Pu/(2φPn) + Mux/φbMnx + Muy/φbMny = {DesignFormat.Num(rx / 2, 3)} + {DesignFormat.Num(tx, 3)} + {DesignFormat.Num(ty, 3)} = {DesignFormat.Num(ratio, 4)}",
                    "The largest Pu, Mux and Muy along the member are combined (conservative)."
                }
            });
        }
        return checks;
    }

    /// <summary>
    /// Adds the section data and the code notes to the member's design report. Unlike Check, it
    /// returns quietly when there is no cold-formed geometry.
    /// </summary>
    public void Finish(MemberContext c, MemberDesign d)
    {
        var g = Geo(c);
        if (g == null) return;
        d.Info.Add($"Fy = {St(SteelMaterial.Of(c.Material).Fy)}, Fu = {St(SteelMaterial.Of(c.Material).Fu)}, E = {DesignFormat.Stress(c.E)}");
        d.Info.Add($"Cold-formed {g.KindName}: H = {DesignFormat.Mm(g.H)}, B = {DesignFormat.Mm(g.B)}{(g.HasLips ? ", lip D = " + DesignFormat.Mm(g.D) : "")}, t = {DesignFormat.Mm(g.T)}, inside radius r = {DesignFormat.Mm(g.R)}");
        d.Info.Add($"Flat widths: web w = {DesignFormat.Mm(g.WWeb)}, flange w = {DesignFormat.Mm(g.WFlange)}{(g.HasLips ? ", lip w = " + DesignFormat.Mm(g.WLip) : "")}");
        // A Z section reports its product of inertia Ixy; a channel reports the shear-centre
        // distance |xo| instead.
        d.Info.Add($"A = {DesignFormat.Mm2(g.A)}, Ix = {DesignFormat.Mm4(g.Ix)}, Iy = {DesignFormat.Mm4(g.Iy)}, Sx = {DesignFormat.Mm3(g.Sx)}, Sy = {DesignFormat.Mm3(g.Sy)}; J = {DesignFormat.Mm4(g.J)}, Cw = {DesignFormat.Mm6(g.Cw)}" + (g.IsZ ? ", Ixy = " + DesignFormat.Mm4(g.Ixy) : ", xo = " + DesignFormat.Mm(Math.Abs(g.Xo))));
        d.Info.Add(c.LengthsText);
        d.Notes.Add("ECP 205-2007 Chapter 13: cold-formed sections are slender sections (§13.2), designed by Chapters 3, 4 and 5 with the effective section (§13.9): stiffened elements Eq. 2.17/2.18 (λp = (b/t)/44·√(Fy/kσ), ρ = (1.1λp − 0.16 − 0.1ψ)/λp², Table 2.13), unstiffened elements Eq. 2.19/2.20 (λp = (b/t)/59·√(Fy/kσ), as printed), flanges with a simple lip by §13.10.2.1 (Eq. 13.7–13.12). Effective widths at Fy (the code's λp uses Fy). Stresses in t/cm² = MPa/100.");
        d.Notes.Add("Flexure: Mn = FL·Seff (Eq. 5.19) with FL = 0.75Fy (taken as for rolled sections – ECP 205-2007 does not give FL for cold-formed sections), limited by lateral-torsional buckling Mcr of Eq. 5.12 with Cb = 1 (§5.1.3.3)" + (g.IsZ ? "; for a Z section half of Eq. 5.12 (point-symmetric section; ECP 205-2007 gives no rule)." : "."));
        d.Notes.Add("Not applied: the increase of the yield stress by cold forming (§13.8: Fy is used), web crippling (§13.12.2: needs the bearing length), shear lag and flange curling (§13.11), torsion.");
        if (g.IsDouble)
        {
            // Uses the same CfBuiltUp.Spacing call as the spacing check, so the reported n and s
            // match the ones checked.
            double s = CfBuiltUp.Spacing(c, out int n);
            d.Info.Add($"Two C back to back, gap {DesignFormat.Mm(g.Gap)}: properties of the two together; ry of one C = {DesignFormat.Mm(g.Ri)}; {n} intermediate connectors, s = {c.F.Length(s)}");
            d.Notes.Add("Two C back to back (§13.15.4.1): an I-section of two channels, doubly symmetric (torsional buckling Eq. 4.18); connector spacing s ≤ L·rcy/(2rI) in compression (Eq. 13.69) and s ≤ L/6 in beams (Eq. 13.70); Eq. 13.71 (the connector strength) is not checked.");
        }
        if (g.IsZ)
            d.Notes.Add("Z section: bending about its geometric axes; compression about the principal axes and torsional buckling (Eq. 4.18).");
    }

    // ──────────────────────────────────────────────────────────────── limits of Tables 13.1/13.2

    private static DesignCheck Limits(MemberContext c, ColdFormedGeometry g)
    {
        // Every ratio is a flat width divided by t divided by its limit. A value of 1.0 means the
        // element is exactly at its limit.
        double t = g.T;
        double webLimit = 200.0;                              // Table 13.2, unstiffened web
        // A simple lip stiffens the flange, which raises its limit from 40 to 60.
        double flangeLimit = g.HasLips ? 60.0 : 40.0;         // stiffened / unstiffened flange
        double lipLimit = 40.0;                               // lip, unstiffened element
        // Example: flat web 150 and t = 2 give 75/200 = 0.375; lipped flat flange 60 gives 30/60 =
        // 0.5. The larger value, 0.5, is reported.
        double rWeb = g.WWeb / t / webLimit, rFlange = g.WFlange / t / flangeLimit;
        // Without lips the lip ratio is 0, so it can never govern.
        double rLip = g.HasLips ? g.WLip / t / lipLimit : 0;
        double ratio = Math.Max(rWeb, Math.Max(rFlange, rLip));
        var steps = new List<string>
        {
            $"Unstiffened web (Table 13.2): dw/t = {DesignFormat.Num(g.WWeb / t, 4)} ≤ {webLimit:0} → {DesignFormat.Num(rWeb, 3)}",
            g.HasLips
                ? $"Flange stiffened by a simple lip (Table 13.1): b/t = {DesignFormat.Num(g.WFlange / t, 4)} ≤ {flangeLimit:0} → {DesignFormat.Num(rFlange, 3)}"
                : $"Unstiffened flange (Table 13.1): c/t = {DesignFormat.Num(g.WFlange / t, 4)} ≤ {flangeLimit:0} → {DesignFormat.Num(rFlange, 3)}"
        };
        if (g.HasLips) steps.Add($"Lip (unstiffened element, Table 13.1): d/t = {DesignFormat.Num(g.WLip / t, 4)} ≤ {lipLimit:0} → {DesignFormat.Num(rLip, 3)}");
        // A thickness below 1.5 mm adds this line, and the ratio below is then forced to at least
        // 1.01 so that the check fails even when every width ratio passes.
        if (t < 1.5) steps.Add($"Thickness t = {DesignFormat.Num(t, 4)} mm < 1.5 mm, the minimum for load-carrying members (§13.3).");
        return new DesignCheck
        {
            Name = "Width-thickness limits", Clause = Cl("§13.5, §13.6, Tables 13.1, 13.2"),
            Demand = "largest ratio " + DesignFormat.Num(ratio, 3) + " of its limit", Capacity = "1.0",
            Ratio = Math.Max(ratio, t < 1.5 ? 1.01 : 0),
            Steps = steps
        };
    }

    // ─────────────────────────────────────────────── AISI/ECP design stress Fn (Eq. 4.6 / 4.7)

    private static double Fcr(double Fy, double lc, double Q)
        => lc * Math.Sqrt(Q) <= 1.1 ? Fy * Q * (1 - 0.384 * Q * lc * lc) : 0.648 * Fy / (lc * lc);

    // ────────────────────────────────────────────────── compression: torsional buckling (Chapter 4)

    // §4.2.2 with the effective widths at Fy: elastic torsional buckling for
    // a doubly symmetric section (two C back to back), flexural-torsional for a singly
    // symmetric section (a C about its axis of symmetry), flexural buckling about the principal
    // axes for a Z section. Non-dimensional slenderness λc = √(Fy/Fe) (Fn = Fcr, Eq. 4.6/4.7).
    private CapacityResult Compression(MemberContext c, ColdFormedGeometry g, double Fy, double E, out double slMax)
    {
        // Returns φcPn. Through slMax it also returns the KL/r that the slenderness check compares
        // with its limit.
        var steps = new List<string>();
        // kσ·J is the term that the step text prints as G·J.
        double Ag = g.A, kσ = 0.3857 * E;
        double ix = Math.Sqrt(g.Ix / Ag), iy = Math.Sqrt(g.Iy / Ag);
        // Kz·L is taken as Ky·Ly. The floor keeps the Cw term finite when that length is zero.
        double kzL = Math.Max(c.KLy, 1e-9);

        double Fe;
        string buckling;
        bool governedByTorsional;
        if (!g.IsZ)
        {
            // Despite their names, FeX and FeY hold the slenderness ratios KL/r; FexE and FeyE
            // hold the Euler stresses.
            double FeX = c.KLx / ix, FeY = c.KLy / iy;
            slMax = Math.Max(FeX, FeY);
            double FexE = Math.PI * Math.PI * E / (FeX * FeX);
            double FeyE = Math.PI * Math.PI * E / (FeY * FeY);
            // ro² adds xo² to the two squared radii of gyration. For a doubly symmetric section xo
            // = 0, so ro² = rx² + ry².
            double ro2 = g.Xo * g.Xo + ix * ix + iy * iy;
            double FezE = (kσ * g.J + Math.PI * Math.PI * E * g.Cw / (kzL * kzL)) / (Ag * ro2);
            steps.Add($"x-x: Kx·Lx/rx = {DesignFormat.Num(FeX, 4)}, Fex = {St(FexE)};  y-y: Ky·Ly/ry = {DesignFormat.Num(FeY, 4)}, Fey = {St(FeyE)};  Fez = [π²E·Cw/(Kz·L)² + G·J]/(A·ro²) = {St(FezE)} (Eq. 4.23, Kz·L = Ky·Ly = {c.F.Length(kzL)}, ro = {DesignFormat.Mm(Math.Sqrt(ro2))})");
            // An xo of about zero marks the doubly symmetric two-C section.
            if (Math.Abs(g.Xo) < 1e-6)
            {                                                 // doubly symmetric: Fe = Fez (Eq. 4.18)
                Fe = FezE;
                steps.Add("Doubly symmetric (two C back to back): torsional buckling Fe = Fez (Eq. 4.18)");
            }
            else
            {                                                 // singly symmetric: Eq. 4.19
                // H < 1 whenever xo ≠ 0. Eq. 4.19 is the smaller root of the flexural-torsional
                // interaction between buckling about x and twisting.
                double H = 1 - (g.Xo * g.Xo) / ro2;
                Fe = (FexE + FezE) / (2 * H) * (1 - Math.Sqrt(1 - 4 * FexE * FezE * H / Math.Pow(FexE + FezE, 2)));
                steps.Add($"Flexural-torsional buckling (§4.3.3b, the C's axis of symmetry is x-x): xo = {DesignFormat.Mm(Math.Abs(g.Xo))}, H = 1 − (xo/ro)² = {DesignFormat.Num(H, 3)} → Fe = {St(Fe)} (Eq. 4.19)");
            }
            // The weaker flexural mode is also compared, so for a channel y-y flexural buckling
            // can govern over flexural-torsional buckling.
            double FeFlex = Math.Min(FexE, FeyE);
            // This flag chooses the words in the report, the λe/λc symbol, the equation numbers
            // and the returned clause; it does not change the formula.
            governedByTorsional = Fe < FeFlex;
            Fe = Math.Min(FeFlex, Fe);
            buckling = governedByTorsional ? (Math.Abs(g.Xo) < 1e-6 ? "torsional buckling" : "flexural-torsional buckling") : "flexural buckling";
        }
        else
        {
            // A Z section buckles flexurally about its principal axes. I2 is treated as the minor
            // one: slMax and the flexural Fe both use r2.
            g.Principal(out double I1, out double I2);
            double r1 = Math.Sqrt(I1 / Ag), r2 = Math.Sqrt(I2 / Ag);
            // One length serves both principal axes: the larger of the two effective lengths.
            double KL = Math.Max(c.KLx, c.KLy);
            double FeX = KL / r1, FeY = KL / r2;
            slMax = FeY;
            double Fe2 = Math.PI * Math.PI * E / (FeY * FeY);
            // Dividing by Ix + Iy is the same as dividing by A·ro², because xo = 0 for the
            // point-symmetric Z: A·(Ix/A + Iy/A) = Ix + Iy.
            double FezE = (kσ * g.J + Math.PI * Math.PI * E * g.Cw / (kzL * kzL)) / (g.Ix + g.Iy);
            steps.Add($"Principal axes: r1 = {DesignFormat.Mm(r1)}, r2 = {DesignFormat.Mm(r2)}; KL = max(Kx·Lx, Ky·Ly) = {c.F.Length(KL)}: KL/r2 = {DesignFormat.Num(FeY, 4)}, Fe = {St(Fe2)};  torsional Fe = [π²E·Cw/(Kz·L)² + G·J]/(Ix + Iy) = {St(FezE)} (Eq. 4.18)");
            governedByTorsional = FezE < Fe2;
            Fe = Math.Min(Fe2, FezE);
            buckling = governedByTorsional ? "torsional buckling" : "flexural buckling about the minor principal axis";
        }

        // §4.2.2: Q = Ae/Ag with the effective widths at Fy (uniform compression, Chapter 2).
        var eff = EcpEffectiveWidth.Compute(g, E, Fy, mode: 0, sign: 1, ecp2007: true);
        // Q is capped at 1, so the effective area never raises the stress above the gross-section
        // value.
        double q = Math.Min(1.0, eff.Area / Ag);
        steps.Add("Effective widths at Fy (§13.9, Chapter 2; uniform compression):");
        foreach (var s in eff.Steps) steps.Add("  " + s);
        if (eff.Steps.Count == 0) steps.Add("  all elements are fully effective");
        steps.Add($"Q = Ae/Ag = {DesignFormat.Num(eff.Area, 4)} / {DesignFormat.Num(Ag, 4)} = {DesignFormat.Num(q, 3)} (§4.2.2)");

        // Example: Fy = 240, Fe = 160 and Q = 0.9 give lc = 1.225 and lc·√Q = 1.162 > 1.1, so Fcr
        // = 0.648·240/1.5 = 103.68.
        double lc = Math.Sqrt(Fy / Fe);
        double Fn = Fcr(Fy, lc, q);
        bool inelastic = lc * Math.Sqrt(q) <= 1.1;
        string l = governedByTorsional ? "λe" : "λc";
        string eq = governedByTorsional ? (inelastic ? "4.15" : "4.16") : (inelastic ? "4.6" : "4.7");
        steps.Add($"Fe = {St(Fe)} ({buckling}); {l} = √(Fy/Fe) = {DesignFormat.Num(lc, 3)} → " +
                  (inelastic ? $"{l}√Q ≤ 1.1: Fcr = Fy·Q·(1 − 0.384·Q·{l}²)" : $"{l}√Q > 1.1: Fcr = 0.648·Fy/{l}²") +
                  $" = {St(Fn)} (Eq. {eq})");
        // Q is already inside Fcr, so the gross area is used here.
        double phiPn = PhiC * Fn * Ag;
        steps.Add($"φcPn = 0.80 × Fcr·Ag = 0.80 × {DesignFormat.Num(Fn, 4)} × {DesignFormat.Num(Ag, 4)} = {c.F.Force(phiPn)} (Eq. 4.1)");
        return new CapacityResult(phiPn, Cl("§13.9, " + (governedByTorsional ? "§4.3.3" : "§4.2.2")), steps);
    }

    // ──────────────────────────────────────────────────────────────── slenderness (KL/r)

    private static void Slenderness(List<DesignCheck> list, MemberContext c, ColdFormedGeometry g, bool truss,
        double Tu, double Pu, double phiPc, double phiPt, double sl)
    {
        // columnBeam marks a non-truss member that DesignEngine does not classify as a column.
        // Only such members can have the slenderness limit waived when their axial force is small.
        bool columnBeam = !truss && !DesignEngine.IsColumn(c.Member);
        if (Pu > 0)
        {
            bool isBrace = c.Member.DesignRole == MemberRole.Brace;
            double limit = isBrace ? 200 : 180;
            // A waived check keeps its row with ratio NaN, so the report still shows KL/r.
            bool notApplied = columnBeam && Pu < 0.2 * phiPc;
            list.Add(new DesignCheck { Name = "Slenderness (compression)", Clause = Cl("§2.2.1.2, Table 2.3"),
                Demand = "KL/r = " + DesignFormat.Num(sl, 4), Capacity = notApplied ? DesignFormat.Num(limit, 4) + " (not applied)" : DesignFormat.Num(limit, 4),
                Ratio = notApplied ? double.NaN : sl / limit,
                Steps = new List<string> { $"The largest KL/r = {DesignFormat.Num(sl, 4)}; " + (isBrace ? "brace: λmax = 200" : "compression member: λmax = 180"),
                    notApplied ? $"Beam with a small axial force, Pu/φPn = {DesignFormat.Num(Pu / phiPc, 3)} < 0.2: the limit is not applied" : "KL/r / λmax = " + DesignFormat.Num(sl / limit, 3) } });
        }
        if (Tu > 0)
        {
            // Smallest radius of gyration about the geometric axes. For a Z it is replaced below
            // by the minor principal radius.
            double r = g.IsZ ? Math.Sqrt(Math.Min(g.Ix, g.Iy) / g.A) : Math.Min(Math.Sqrt(g.Ix / g.A), Math.Sqrt(g.Iy / g.A));
            double rm = r;                                        // smallest radius of gyration
            if (g.IsZ)
            {
                g.Principal(out _, out double I2);
                rm = Math.Sqrt(I2 / g.A);
            }
            // The tension slenderness uses effective lengths with K = 1, the larger of the two,
            // converted from model length units to mm by LengthToMm. Example: 3000 mm over r = 20
            // gives 150, ratio 150/300 = 0.5.
            double Le = Math.Max(c.Member.EffLx, c.Member.EffLy) * c.U.LengthToMm;
            double sR = Le / rm;
            // Same waiver as in compression: below 0.2 of the tension capacity, a columnBeam
            // member is not checked.
            bool notApplied = columnBeam && Tu < 0.2 * phiPt;
            list.Add(new DesignCheck { Name = "Slenderness (tension)", Clause = Cl("§2.2.1.2, Table 2.3"),
                Demand = "L/r = " + DesignFormat.Num(sR, 4), Capacity = notApplied ? "300 (not applied)" : "300",
                Ratio = notApplied ? double.NaN : sR / 300.0,
                Steps = new List<string> { $"K = 1: L/rmin = {DesignFormat.Num(Le, 4)}/{DesignFormat.Num(rm, 4)} = {DesignFormat.Num(sR, 4)}",
                    notApplied ? "Beam with a small axial force: the limit is not applied" : "L/r / 300 = " + DesignFormat.Num(sR / 300.0, 3) } });
        }
    }

    // ─────────────────────────────────────────────────────── connector spacing (built-up)

    // §13.15.4.1: s = L/(n + 1) must satisfy s ≤ L·rcy/(2rI) (Eq. 13.69, compression) and
    // s ≤ L/6 (Eq. 13.70, beam); ry of one C about its own y (rcy).
    private static DesignCheck Spacing(MemberContext c, ColdFormedGeometry g, bool compression, bool flexure)
    {
        // n intermediate connectors give n + 1 equal spaces, so s = L/(n + 1).
        double s = CfBuiltUp.Spacing(c, out int n);
        // worst starts at 0 and governed stays empty unless a branch runs. The Capacity then shows
        // "–".
        double worst = 0;
        string governed = "";
        var steps = new List<string> { $"s = L/(n + 1) = {c.F.Length(c.L)}/{n + 1} = {c.F.Length(s)}; rcy = ry of one C = {DesignFormat.Mm(g.Ri)}" };
        if (compression)
        {
            double ix = Math.Sqrt(g.Ix / g.A), iy = Math.Sqrt(g.Iy / g.A);
            // The axis with the larger slenderness, KL/r, provides both L and rI for Eq. 13.69.
            bool xMajor = c.KLy / iy >= c.KLx / ix;
            double L = xMajor ? c.KLy : c.KLx, r = xMajor ? iy : ix;
            // Example: KLy = 3000, iy = 40 and Ri = 15 give smax = 3000·15/80 = 562.5. With L =
            // 3000 and n = 3, s = 750 and the ratio is 1.33.
            double smax = L * g.Ri / (2 * r);
            double ratio = s / smax;
            steps.Add($"Compression (Eq. 13.69): smax = L·rcy/(2rI) = {c.F.Length(L)} × {DesignFormat.Num(g.Ri, 4)} / (2 × {DesignFormat.Num(r, 4)}) = {c.F.Length(smax)} (rI about {(xMajor ? "y-y" : "x-x")}) → {DesignFormat.Num(ratio, 3)}");
            if (ratio > worst) { worst = ratio; governed = "s ≤ " + c.F.Length(smax); }
        }
        if (flexure)
        {
            // With L = 3000, smax = 500 and s = 750 give 1.5, which would govern over 1.33.
            double smax = c.L / 6.0;
            double ratio = s / smax;
            steps.Add($"Beam (Eq. 13.70): smax = L/6 = {c.F.Length(smax)} → {DesignFormat.Num(ratio, 3)} (Eq. 13.71, the connector strength, is not checked)");
            if (ratio > worst) { worst = ratio; governed = "s ≤ L/6 = " + c.F.Length(smax); }
        }
        return new DesignCheck { Name = "Connector spacing (built-up)", Clause = Cl("§13.15.4.1"),
            Demand = "s = " + c.F.Length(s), Capacity = governed == "" ? "–" : governed, Ratio = worst, Steps = steps };
    }

    // ───────────────────────────────────────── flexure: effective section + LTB (Eq. 5.12)

    // ECP 205-2007 does not give FL for cold-formed sections – 0.75Fy is taken as for rolled
    // sections; Mn = 0.75Fy·Seff with the effective section at Fy (Eq. 5.19), limited by LTB (Eq. 5.12):
    //   Mcr = Sx·√[(1380·Af/(d·Lb))² + (20700/(Lb/rT)²)²]  (Af = b·t, rT = √(Iyc/(Af + Aw/6)))
    private CapacityResult FlexureMajor(MemberContext c, ColdFormedGeometry g, double Fy, double E)
    {
        var steps = new List<string>();
        // Effective section under major-axis bending (op 1), with widths at Fy; eff.S is the
        // effective section modulus.
        var eff = EcpEffectiveWidth.Compute(g, E, Fy, mode: 1, sign: 1, ecp2007: true);
        steps.Add("Effective section at Fy (§13.9, Chapter 2):");
        foreach (var s in eff.Steps) steps.Add("  " + s);

        double FL = 0.75 * Fy;
        double Mn = FL * eff.S;
        steps.Add($"Mn = FL·Seff = 0.75Fy × {DesignFormat.Num(eff.S, 4)} = {c.F.Moment(Mn)} (Eq. 5.19, FL = 0.75Fy)");

        // Eq. 5.12 with the gross section and Cb = 1; Iyc = Iy/2, rT with 1/6 of the web.
        double Lb = Math.Max(c.Lb, 1e-9);
        double t = g.T, H = g.H;
        // Parts multiplies the areas for the two-C section. Af uses the overall flange width B and
        // Aw uses the overall depth H, not the flat widths.
        double Af = g.Parts * g.B * t, Aw = g.Parts * g.H * t;
        // Iyc is taken as half of Iy, the compression flange's share. rT adds one sixth of the web
        // area to the flange area.
        double rt = Math.Sqrt(g.Iy / 2 / (Af + Aw / 6));
        double term1 = 1380 * Af / (H * Lb), term2 = 20700 / Math.Pow(Lb / rt, 2);
        // term1 and term2 are stresses in t/cm²; K turns them into MPa before multiplying by the
        // gross Sx.
        double Mcr = g.Sx * K * Math.Sqrt(Math.Pow(term1, 2) + Math.Pow(term2, 2));
        if (g.IsZ) Mcr /= 2;                                  // point-symmetric: half of Eq. 5.12
        // The lower of the effective-section strength and Mcr governs. The lateral-torsional
        // buckling limit is therefore applied to the nominal moment before φb.
        double Mn2 = Math.Min(Mn, Mcr);
        steps.Add($"Lateral-torsional buckling (Eq. 5.12, gross section, Cb = 1)" +
                  $": Af = {DesignFormat.Mm2(Af)}, rT = {DesignFormat.Mm(rt)} (flange + 1/6 web, Iyc = Iy/2), Lb = {c.F.Length(Lb)} → " +
                  $"Mcr = Sx·√[(1380Af/(d·Lb))² + (20700/(Lb/rT)²)²]{(g.IsZ ? " / 2 (Z section)" : "")} = {c.F.Moment(Mcr)}");
        steps.Add($"Mn = min(FL·Seff, Mcr) = {c.F.Moment(Mn2)};  φbMn = 0.85 × Mn = {c.F.Moment(PhiB * Mn2)}");
        return new CapacityResult(PhiB * Mn2, Cl("§13.9, §5.1.3.3"), steps);
    }

    // Minor axis: compression at the outer end side (both senses evaluated, Eq. 5.19) – no
    // LTB on the minor axis; a C channel's flanges are one-sided (§5.1.1 Note 1).
    private CapacityResult FlexureMinor(MemberContext c, ColdFormedGeometry g, double Fy, double E)
    {
        List<string> best = null;
        double Seff = double.MaxValue;
        // A single C is not symmetric about its minor axis, so both senses of compression are
        // evaluated. Z and two-C sections need only one.
        int n = g.IsZ || g.IsDouble ? 1 : 2;
        for (int i = 0; i < n; i++)
        {
            int sense = i == 0 ? 1 : -1;
            var e = EcpEffectiveWidth.Compute(g, E, Fy, mode: 2, sign: sense, ecp2007: true);
            // Keeps only the smaller effective modulus, and the working lines of that sense.
            if (e.S >= Seff) continue;
            Seff = e.S;
            best = new List<string> { (g.IsDouble || g.IsZ ? "Effective section at Fy (minor axis):" : "Compression at the " + (sense > 0 ? "flange tips" : "web") + " – effective section at Fy:") };
            foreach (var s in e.Steps) best.Add("  " + s);
        }
        double FL = 0.75 * Fy, Mn = FL * Seff;
        var steps = new List<string>();
        if (n == 2) steps.Add("Minor axis of a C: both senses are evaluated, the weaker governs; no lateral-torsional buckling (§5.1).");
        steps.AddRange(best);
        steps.Add($"Mn = FL·Seff = 0.75Fy × {DesignFormat.Num(Seff, 4)} = {c.F.Moment(Mn)} (Eq. 5.19);  φbMn = 0.85 × Mn = {c.F.Moment(PhiB * Mn)}");
        return new CapacityResult(PhiB * Mn, Cl("§13.9, §5.1.3.3 (minor axis)"), steps);
    }

    private double Amplified(List<DesignCheck> list, MemberContext c, MemberForces f, CapacityResult cap, double Pu, double I, string name)
    {
        double M = f.MaxAbsM;
        if (M <= 0) return 0;
        // Example for the printed B1: Cm = 0.6, Pu = 100 and Pe1 = 400 give 0.6/(1 − 0.25) = 0.8.
        var b1 = DesignEngine.B1(c, f, c.E * I, Pu);
        double amp = f.AmplifiedMax(b1.B1);
        var steps = new List<string>(cap.Steps);
        // When c.Dam is set, only the text says B1 = 1; the moment is still whatever AmplifiedMax
        // returns for b1.B1.
        if (Pu > 0 && c.Dam) steps.Add("B1 = 1 (P-δ included in the analysis)");
        else if (Pu > 0) steps.Add(double.IsInfinity(b1.B1)
            ? "Pu ≥ Pe1 = " + c.F.Force(b1.Pe1) + ": the member buckles about this axis."
            : $"B1 = Cm/(1 − Pu/Pe1) = {DesignFormat.Num(b1.Cm, 4)} / (1 − {DesignFormat.Num(Pu, 4)} / {DesignFormat.Num(b1.Pe1, 4)}) = {DesignFormat.Num(b1.B1, 4)} (Eq. 2.9, Pe1 = π²EI/L²) → Mu = {c.F.Moment(amp)}");
        list.Add(new DesignCheck { Name = name, Clause = cap.Clause, Demand = c.F.Moment(amp), Capacity = c.F.Moment(cap.Value), Ratio = amp / cap.Value, Steps = steps });
        return amp;
    }

    // ─────────────────────────────────────────────────────── shear (gross section, §5.2.2)

    private CapacityResult Shear(MemberContext c, ColdFormedGeometry g, double Fy, bool minor)
    {
        var steps = new List<string>();
        double t = g.T;
        // The width-thickness ratio uses the flat width. The shear area uses the overall depth
        // (two flanges per C for minor-axis shear).
        double w = minor ? g.WFlange : g.WWeb;
        double Aw = minor ? 2 * g.Parts * g.B * t : g.Parts * g.H * t;
        double ratio = w / t;
        // √Fy in t/cm²: Fy = 240 MPa gives √2.4 = 1.549, so c1 = 72.3 and c2 = 89.7.
        double hf = Math.Sqrt(Fy / K);
        double c1 = 112.0 / hf, c2 = 139.0 / hf;
        double Vn; string rule;
        // Example with those limits: h/t = 80 falls in the middle branch, so Vn =
        // 0.6·Fy·Aw·72.3/80. Above 89.7 the elastic branch takes 9500 t/cm² times K and divides by
        // (h/t)².
        if (ratio <= c1) { Vn = 0.6 * Fy * Aw; rule = "≤ 112/√Fy = " + DesignFormat.Num(c1, 4) + ": Vn = 0.6·Fy·Aw (Eq. 5.22)"; }
        else if (ratio <= c2) { Vn = 0.6 * Fy * Aw * c1 / ratio; rule = "≤ 139/√Fy = " + DesignFormat.Num(c2, 4) + ": Vn = 0.6·Fy·Aw·(112/√Fy)/(h/t) (Eq. 5.23)"; }
        else { Vn = Aw * 9500 * K / (ratio * ratio); rule = "> 139/√Fy = " + DesignFormat.Num(c2, 4) + ": Vn = Aw·9500/(h/t)² (Eq. 5.24)"; }
        steps.Add((minor ? $"Shear across the flanges: Aw = {(g.IsDouble ? "4" : "2")}·b·t = {DesignFormat.Mm2(Aw)}, h = flat flange width" : $"{(g.IsDouble ? "Two webs" : "Web")}: Aw = {(g.IsDouble ? "2·" : "")}d·t = {DesignFormat.Mm2(Aw)}, h = flat web depth") +
                  $"; h/t = {DesignFormat.Num(ratio, 4)} {rule}");
        double phi = PhiV * Vn;
        steps.Add($"φvVn = 0.85 × {c.F.Force(Vn)} = {c.F.Force(phi)}");
        return new CapacityResult(phi, Cl("§13.9, §5.2.2" + (minor ? " (flanges)" : "")), steps);
    }
}
