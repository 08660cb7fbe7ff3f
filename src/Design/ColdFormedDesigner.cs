/*
 * Checks one member under one load combination and returns a list of DesignCheck entries, each
 * with demand, available capacity, ratio and the report steps. Check reads the geometry and
 * material, then asks the capacity helpers (Compression, FlexureMajor, FlexureMinor, Shear) for a
 * CapacityResult whose Value has already been through Cap. Plate and Distortional supply the
 * elastic buckling stresses those helpers share. Amplified adds each flexure check and returns the
 * B1-amplified moment that the H1 interaction reuses. Supports must pass before Check, because
 * Check dereferences the geometry without a null test; Finish adds section data and notes
 * afterwards.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// AISI S100-24, LRFD or ASD. Tension by §D2/§D3. Compression by the §E2 global modes
/// (flexural, torsional and flexural-torsional buckling; principal axes for a Z), with the
/// Direct Strength Method for local (§E3.2) and distortional (§E4) buckling, the smallest
/// governing. Flexure: §F2 lateral-torsional buckling (§F2.1.1 for C, the closed form of
/// §F2.1.2 for the point-symmetric Z), DSM local (§F3.2) and distortional (§F4) buckling; the
/// moments are amplified by B1. Shear: §G2.1 with no transverse stiffeners. Combined:
/// bending + shear by §H2 and axial force + flexure by §H1.
/// </summary>
public sealed class ColdFormedDesigner : IMemberDesigner
{
    /// <summary>ASD instead of LRFD.</summary>
    private readonly bool _asd;

    /// <summary>Poisson's ratio of the Appendix 2 elastic buckling stresses.</summary>
    private const double Mu = 0.3;

    /// <summary>
    /// Any method other than SteelDesignMethod.Asd gives LRFD.
    /// </summary>
    public ColdFormedDesigner(SteelDesignMethod method)
        => _asd = method == SteelDesignMethod.Asd;

    /// <summary>
    /// Design-code label shown with the results; it names the method chosen in the constructor.
    /// </summary>
    public string Code => "AISI S100-24" + (_asd ? " (ASD)" : " (LRFD)");

    /// <summary>
    /// Factor applied to the axial force inside B1: 1.6 in ASD and 1.0 in LRFD, matching the B1
    /// report line and the ASD note in Finish.
    /// </summary>
    private double Alpha => _asd ? 1.6 : 1.0;

    /// <summary>
    /// Converts a nominal strength into an available one. For example, with rn = 100 kN, φ = 0.90
    /// and Ω = 1.67, LRFD gives 90 kN and ASD gives 100/1.67 = 59.9 kN.
    /// </summary>
    private double Cap(double phi, double omega, double rn) => _asd ? rn / omega : phi * rn;

    /// <summary>The available strength line: "φMn = 0.9 × Mn = …" or "Mn/Ω = Mn / 1.67 = …".</summary>
    private string Avail(string sym, double phi, double omega, string rnText, double value,
        DesignFormat fmt, bool moment)
    {
        // Formats value as a moment or as a force, so the same line builder serves every check.
        string s = moment ? fmt.Moment(value) : fmt.Force(value);
        return _asd ? $"{sym}n/Ω = {rnText} / {DesignFormat.Num(omega, 4)} = {s}"
                    : $"φ{sym}n = {DesignFormat.Num(phi, 4)} × {rnText} = {s}";
    }

    /// <summary>Clause citation in the S100 numbering.</summary>
    private static string Cl(string s) => "AISI S100-24 " + s;

    /// <summary>
    /// Returns null when the section has no h, b, t dimensions; Supports and Finish rely on that
    /// null.
    /// </summary>
    private static ColdFormedGeometry? Geo(MemberContext c) => ColdFormedGeometry.From(c.Section, c.U);

    /// <summary>Needs Fy, Fu and the section's dimensions from the library.</summary>
    public bool Supports(MemberContext c, out string reason)
    {
        reason = "";
        // Both Fy and Fu must be positive. Fy is later a divisor in √(E·kv/Fy) and in the buckling
        // slenderness, and Fu sets the rupture strength.
        if (SteelMaterial.Of(c.Material).Fy <= 0 || SteelMaterial.Of(c.Material).Fu <= 0) { reason = "Steel material needs Fy and Fu."; return false; }
        if (Geo(c) == null) { reason = "Cold-formed section without its dimensions (h, b, t): choose it again from the library."; return false; }
        return true;
    }

    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        // Null-forgiving: Check is only valid for a context on which Supports has returned true.
        var g = Geo(c)!;
        double E = c.E;
        double Fy = SteelMaterial.Of(c.Material).Fy;
        double Fu = SteelMaterial.Of(c.Material).Fu;
        // Truss members that are line elements only get the axial checks and the connector check;
        // the early return below skips bending, shear and the interactions for them.
        bool frame = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        var list = new List<DesignCheck>();

        // ---------------------------------------------------------- tension (D2/D3, An = Ag)
        double T = f.MaxTension;
        // Tension uses the gross area for both limits because the net area is taken as Ag. Worked
        // example: A = 500 mm², Fy = 350, Fu = 450 gives LRFD yielding 0.9 × 175000 = 157500 N and
        // rupture 0.75 × 225000 = 168750 N, so tn = 157.5 kN.
        double tDef = Cap(0.90, 1.67, Fy * g.A), tRup = Cap(0.75, 2.00, Fu * g.A), tn = Math.Min(tDef, tRup);
        // tn is computed even without tension, because the H1 check uses it as Pa in its tensile
        // branch.
        if (T > 0)
            list.Add(new DesignCheck
            {
                Name = "Tension",
                Clause = Cl("§D2, §D3"),
                Demand = c.F.Force(T),
                Capacity = c.F.Force(tn),
                Ratio = T / tn,
                Steps = new List<string>
                {
                    "Units: N, mm, MPa",
                    $"Yielding (§D2): Tn = Ag·Fy = {DesignFormat.Num(g.A, 4)} × {DesignFormat.Num(Fy, 4)} = {c.F.Force(Fy * g.A)}; " + Avail("T", 0.90, 1.67, "Tn", tDef, c.F, false),
                    $"Rupture (§D3, An = Ag: no holes): Tn = An·Fu = {DesignFormat.Num(g.A, 4)} × {DesignFormat.Num(Fu, 4)} = {c.F.Force(Fu * g.A)}; " + Avail("T", 0.75, 2.00, "Tn", tRup, c.F, false)
                }
            });

        // ---------------------------------------------------------- compression (E2/E3/E4)
        double P = f.MaxCompression;
        // Computed unconditionally, because pc.Value is also the Pa of the H1 compressed branch.
        var pc = Compression(c, g, Fy, E);
        if (P > 0)
            list.Add(new DesignCheck
            {
                Name = "Compression", Clause = pc.Clause, Demand = c.F.Force(P), Capacity = c.F.Force(pc.Value),
                Ratio = P / pc.Value, Steps = pc.Steps
            });

        // ---------------------------------------------------------- two C back to back (gusset connectors, §I1)
        if (g.IsDouble && ((P > 0) || (T > 0) || ((f.MaxAbsM > 0 || f.Other().MaxAbsM > 0) && !frame)))
            list.Add(CfBuiltUp.SpacingCheck(c, g, false, P > 0, T > 0, (f.MaxAbsM > 0 || f.Other().MaxAbsM > 0) && !frame));

        // Frame members end here with axial and connector checks only.
        if (frame) return list;

        // ---------------------------------------------------------- bending (F2/F3/F4)
        var minor = c.Other();
        // Forces about the other axis pair with the minor-axis context, so minor-axis bending and
        // Vz use fm and minor.
        var fm = f.Other();
        double malo;
        // malo, the local strength with Mne = My, is kept for the bending + shear check; the
        // minor-axis value is discarded.
        var major = FlexureMajor(c, g, f, Fy, E, out malo);
        var mn = FlexureMinor(minor, g, Fy, E, out _);

        // ---------------------------------------------------------- second-order moments (B1)
        double Mx = Amplified(list, c, f, major, P, g.Ix, "Flexure (major, Mz)");
        double My = Amplified(list, minor, fm, mn, P, g.Iy, "Flexure (minor, My)");

        // ---------------------------------------------------------- shear (G2.1, no stiffeners)
        var sy = Shear(c, g, Fy, E, minor: false);
        // Minor-axis shear treats the flanges as the shear elements (see Shear).
        var sz = Shear(minor, g, Fy, E, minor: true);
        double vyMax = f.MaxAbsV, vzMax = fm.MaxAbsV;
        // A shear check is added only when that shear is non-zero.
        if (vyMax > 0) list.Add(new DesignCheck { Name = "Shear (Vy)", Clause = sy.Clause, Demand = c.F.Force(vyMax), Capacity = c.F.Force(sy.Value), Ratio = vyMax / sy.Value, Steps = sy.Steps });
        if (vzMax > 0) list.Add(new DesignCheck { Name = "Shear (Vz)", Clause = sz.Clause, Demand = c.F.Force(vzMax), Capacity = c.F.Force(sz.Value), Ratio = vzMax / sz.Value, Steps = sz.Steps });

        // ---------------------------------------------------------- bending + shear (web)
        double M = f.MaxAbsM;
        // Uses the unamplified major-axis moment f.MaxAbsM and Vy only; minor-axis bending does
        // not enter this check.
        if (M > 0 && vyMax > 0)
        {
            // Example: M = 20 kN·m with Malo = 40 gives 0.5, and V = 30 kN with Va = 50 gives 0.6,
            // so √(0.25 + 0.36) = 0.781.
            double rm = M / malo, rv = vyMax / sy.Value;
            double ss = Math.Sqrt(rm * rm + rv * rv);
            list.Add(new DesignCheck { Name = "Bending + shear (web)", Clause = Cl("§H2, Eq. H2-1"),
                Demand = "M/Malo = " + DesignFormat.Num(rm, 3) + ", V/Va = " + DesignFormat.Num(rv, 3),
                Capacity = "1.0", Ratio = ss,
                Steps = new List<string>
                {
                    "Malo = available flexural strength for local buckling with Mne = My (no lateral-torsional buckling) = " + c.F.Moment(malo),
                    $"√[(M̄/Malo)² + (V̄/Va)²] = √[({DesignFormat.Num(M, 4)} / {DesignFormat.Num(malo, 4)})² + ({DesignFormat.Num(vyMax, 4)} / {DesignFormat.Num(sy.Value, 4)})²] = " + $"√[{DesignFormat.Num(rm, 3)}² + {DesignFormat.Num(rv, 3)}²] = {DesignFormat.Num(ss, 3)}",
                    "The largest M and V along the member are combined (conservative)."
                } });
        }

        // ---------------------------------------------------------- axial + flexure (H1)
        double Max = major.Value, May = mn.Value;
        // Runs for axial force with any moment, or for biaxial bending without axial force. In the
        // latter case compressed is false, Pbar = T = 0 and rp = 0, so only the tensile-branch
        // moment ratios count.
        if (((P > 0 || T > 0) && (Mx > 0 || My > 0)) || (Mx > 0 && My > 0))
        {
            bool compressed = P > 0;
            double Pbar = compressed ? P : T;
            double Pa = compressed ? pc.Value : tn;
            // Maxt and Mayt are first-yield strengths of the full section with the flexural φ or
            // Ω; they are used only in the tensile branch.
            double Maxt = Cap(0.90, 1.67, g.Sx * Fy);
            double Mayt = Cap(0.90, 1.67, g.Sy * Fy);
            double rx = Mx / (compressed ? Max : Maxt);
            double ry = My / (compressed ? May : Mayt);
            double rp = Pbar / Pa;
            // Example: rp = 0.30, rx = 0.40, ry = 0.10 gives 0.80.
            double sum = rp + rx + ry;
            var steps = new List<string>
            {
                $"P̄ = {c.F.Force(Pbar)} ({(compressed ? "compression" : "tension")}), Pa = {c.F.Force(Pa)}",
                compressed
                    ? $"M̄x = {c.F.Moment(Mx)}, Max = {c.F.Moment(Max)};  M̄y = {c.F.Moment(My)}, May = {c.F.Moment(May)} (moments amplified for second-order effects)"
                    : $"M̄x = {c.F.Moment(Mx)}, Maxt = {(_asd ? "Sft·Fy/1.67" : "0.90·Sft·Fy")} = {c.F.Moment(Maxt)};  M̄y = {c.F.Moment(My)}, Mayt = {c.F.Moment(Mayt)}",
                $"P̄/Pa + M̄x/Max + M̄y/May = {DesignFormat.Num(rp, 3)} + {DesignFormat.Num(rx, 3)} + {DesignFormat.Num(ry, 3)} = {DesignFormat.Num(sum, 4)}",
                "The largest P, Mx and My along the member are combined (conservative)."
            };
            if (!compressed)
            {
                // Tension relieves the compression fibre, so T̄/Ta is subtracted, here with the
                // buckling-based Max and May. Example: 0.7 + 0.2 − 0.3 = 0.6. The reported ratio
                // is the larger of this value and the sum.
                double cf = Mx / Max + My / May - rp;
                steps.Add($"Compression fibre (Eq. H1.1-2): M̄x/Max + M̄y/May − T̄/Ta = {DesignFormat.Num(Mx / Max, 3)} + {DesignFormat.Num(My / May, 3)} − {DesignFormat.Num(rp, 3)} = {DesignFormat.Num(cf, 3)}");
                sum = Math.Max(sum, cf);
            }
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure",
                Clause = compressed ? Cl("§H1.2, Eq. H1.2-1") : Cl("§H1.1, Eq. H1.1-1/2"),
                Demand = $"P/Pa = {DesignFormat.Num(rp, 3)}, Mx/Max = {DesignFormat.Num(rx, 3)}, My/May = {DesignFormat.Num(ry, 3)}",
                Capacity = "1.0",
                Ratio = sum,
                Steps = steps
            });
        }

        return list;
    }

    public void Finish(MemberContext c, MemberDesign d)
    {
        // Returns without adding anything when the geometry is missing, so Finish is safe to call
        // after Supports failed.
        var g = Geo(c);
        if (g == null) return;
        d.Info.Add($"Fy = {DesignFormat.Stress(SteelMaterial.Of(c.Material).Fy)}, Fu = {DesignFormat.Stress(SteelMaterial.Of(c.Material).Fu)}, E = {DesignFormat.Stress(c.E)}");
        d.Info.Add($"Cold-formed {g.KindName}: H = {DesignFormat.Mm(g.H)}, B = {DesignFormat.Mm(g.B)}"
                   + (g.HasLips ? ", lip D = " + DesignFormat.Mm(g.D) : "")
                   + $", t = {DesignFormat.Mm(g.T)}, inside radius r = {DesignFormat.Mm(g.R)}");
        d.Info.Add($"Flat widths: web w = {DesignFormat.Mm(g.WWeb)}, flange w = {DesignFormat.Mm(g.WFlange)}"
                   + (g.HasLips ? ", lip w = " + DesignFormat.Mm(g.WLip) : ""));
        // For a Z the product of inertia is reported; for a C it is the shear-centre offset, shown
        // as an absolute value.
        d.Info.Add($"A = {DesignFormat.Mm2(g.A)}, Ix = {DesignFormat.Mm4(g.Ix)}, Iy = {DesignFormat.Mm4(g.Iy)}, Sx = {DesignFormat.Mm3(g.Sx)}, Sy = {DesignFormat.Mm3(g.Sy)} (table); "
                   + $"J = {DesignFormat.Mm4(g.J)}, Cw = {DesignFormat.Mm6(g.Cw)}"
                   + (g.IsZ ? ", Ixy = " + DesignFormat.Mm4(g.Ixy) : ", xo = " + DesignFormat.Mm(Math.Abs(g.Xo)) + " (shear centre from the centroid)")
                   + " (centre line, sharp corners)");
        d.Info.Add(c.LengthsText);
        d.Notes.Add($"AISI S100-24: global buckling by §E2/§F2; local and distortional buckling by the Direct Strength Method (§E3.2, §E4, §F3.2, §F4) with the elastic buckling stresses of Appendix 2 (local: the plate buckling of the flats, the smallest; distortional: the closed-form expressions for C and Z with lips).");

        if (g.IsDouble)
        {
            // Spacing returns the connector spacing a and, through n, the number of intermediate
            // connectors reported below.
            double s = CfBuiltUp.Spacing(c, out int n);
            d.Info.Add($"Two C back to back, gap {DesignFormat.Mm(g.Gap)}: A, Ix, Iy, Sx, Sy of the two together (the gusset is not part of the section); ri = ry of one C = {DesignFormat.Mm(g.Ri)}; {n} intermediate connectors, a = {c.F.Length(s)}");
            d.Notes.Add("Two C back to back (an I-section of two channels): global buckling with xo = 0 and Cw ≈ Iy·ho²/4, (KL/r)m about y by §I1.2; local and distortional buckling of one C (the distortional restraint of the second web is ignored, conservative); connector spacing by §I1.1 and §I1.2 (the connector strength is not checked). Clause numbers of Chapter I to be checked against S100-24.");
        }
        if (g.IsZ) d.Notes.Add("Z section: bending about its geometric axes (laterally restrained, e.g. by sheeting); bending about the inclined principal axes of an unrestrained Z is not included.");
        if (g.Lips45) d.Notes.Add("45° lips: distortional buckling with the lip's projection D·sin 45° as a 90° lip (approximation).");
        d.Notes.Add("Not checked: web crippling (§G5: needs the bearing length and position) and torsion (loads taken through the shear centre).");
        // The Ω values listed here are the ones passed to Cap throughout the class.
        if (_asd) d.Notes.Add("ASD: Ωt = 1.67 (yielding) / 2.00 (rupture), Ωc = 1.80, Ωb = 1.67, Ωv = 1.60; moments amplified with α = 1.6.");
    }

    /// <summary>Buckling stress of one flat plate (S100 Appendix 2 §2.3.2).</summary>
    private static double Plate(double k, double E, double t, double w)
        => k * Math.PI * Math.PI * E / (12 * (1 - Mu * Mu)) * (t / w) * (t / w);

    /// <summary>
    /// Distortional buckling (appx. 2 §2.3.1.3 compression, §2.3.3.3 bending):
    /// the flange (lip included) as a beam on an elastic foundation.
    /// </summary>
    private static double Distortional(ColdFormedGeometry g, double E, double Lm, bool bending,
        List<string> steps)
    {
        // ho is the full section depth H.
        double t = g.T, ho = g.H;
        // Flange width is taken as B − t; the report calls it bo − t.
        double b = g.B - t;
        // a 45 degrees lip counts at its projection along the web
        double d = (g.D - t / 2) * (g.Lips45 ? Math.Sqrt(0.5) : 1.0);
        double G = E / (2 * (1 + Mu));
        // Af, Jf and the inertias below describe the flange plus lip as one open part, with b and
        // d as its leg lengths.
        double Af = (b + d) * t;
        double Jf = (b + d) * t * t * t / 3;
        double Ixf = t * (t * t * b * b + 4 * b * d * d * d + t * t * b * d + Math.Pow(d, 4)) / (12 * (b + d));
        double Iyf = t * (Math.Pow(b, 4) + 4 * d * Math.Pow(b, 3)) / (12 * (b + d));
        double Ixyf = t * b * b * d * d / (4 * (b + d));
        double xof = b * b / (2 * (b + d));
        // hxf and hyf locate the flange-plus-lip centroid from the web–flange junction; h = xof −
        // hxf enters both f1 and the geometric stiffness.
        double hxf = -(b * b + 2 * d * b) / (2 * (b + d));
        double hyf = -d * d / (2 * (b + d));
        double h = xof - hxf;
        // f1 = h²·(Ixf − Ixyf²/Iyf); it enters the critical length and the elastic flange
        // stiffness.
        double f1 = Ixf * h * h - Ixyf * Ixyf / Iyf * h * h;

        // fac is the critical half-wavelength Lcr. The constant 0.91 equals 1 − Mu² with Mu = 0.3,
        // and in bending an extra ho⁴ term is added under the fourth root.
        double fac = bending ? Math.Pow(4 * Math.Pow(Math.PI, 4) * ho * 0.91 / Math.Pow(t, 3) * f1
                                        + Math.Pow(Math.PI, 4) * Math.Pow(ho, 4) / 720,
                                        1.0 / 4)
                             : Math.Pow(6 * Math.Pow(Math.PI, 4) * ho * 0.91 / Math.Pow(t, 3) * f1, 1.0 / 4);
        // Lm ≤ 0 means no bracing, so Lcr stays uncapped; otherwise the shorter of the two lengths
        // governs.
        double Lcr = Lm > 0 ? Math.Min(fac, Lm) : fac;   // span capped by the discrete bracing
        double q = Math.PI / Lcr;
        // Elastic (k̃φfe) and geometric (k̃φfg) rotational stiffness of the flange at
        // half-wavelength Lcr; the web terms follow.
        double kphif_e = Math.Pow(q, 4) * E * f1 + q * q * G * Jf;
        double kphif_g = q * q * (Af * (h * h * Math.Pow(Ixyf / Iyf, 2) - 2 * hyf * h * (Ixyf / Iyf) + hxf * hxf + hyf * hyf) + Ixf + Iyf);
        double kphiw_e, kphiw_g;
        if (bending)
        {
            // ξ = 2 makes (1 − ξ) = −1 in the geometric web stiffness below.
            double xiWeb = 2.0;   // stress gradient in the web: pure bending
            kphiw_e = E * t * t * t / (12 * (1 - Mu * Mu)) * (3 / ho + q * q * 19 * ho / 60 + Math.Pow(q, 4) * Math.Pow(ho, 3) / 240);
            // lh = Lcr/ho is the half-wavelength in web depths used by the web geometric
            // stiffness.
            double lh = Lcr / ho;
            kphiw_g = ho * t * Math.PI * Math.PI / 13440
                * (((45360 * (1 - xiWeb) + 62160) * lh * lh + Math.PI * Math.PI * 448
                    + Math.Pow(ho / Lcr, 2) * (53 + 3 * (1 - xiWeb)) * Math.Pow(Math.PI, 4))
                   / (Math.Pow(Math.PI, 4) + Math.PI * Math.PI * 28 * lh * lh + 420 * Math.Pow(lh, 4)));
        }
        else
        {
            // The compression case uses the simpler web stiffnesses, again with 0.91 = 1 − Mu².
            kphiw_e = E * t * t * t / (6 * ho * 0.91);
            kphiw_g = q * q * t * Math.Pow(ho, 3) / 60;
        }
        // Fcrd is total elastic stiffness over total geometric stiffness per unit stress.
        double fcrd = (kphif_e + kphiw_e) / (kphif_g + kphiw_g);

        string tag = bending ? "Appendix 2 §2.3.3.3" : "Appendix 2 §2.3.1.3";
        steps.Add($"Distortional buckling ({tag}): flange with lip b = bo − t = {DesignFormat.Mm(b)}, d = do − t/2 = {DesignFormat.Mm(d)}"
                  + (g.Lips45 ? " (projection of the 45° lip)" : "") + $", ho = {DesignFormat.Mm(ho)}; "
                  + $"Af = (b + d)·t = {DesignFormat.Mm2(Af)}, Ixf = {DesignFormat.Mm4(Ixf)}, Iyf = {DesignFormat.Mm4(Iyf)}, "
                  + $"Ixyf = {DesignFormat.Mm4(Ixyf)}, xof − hxf = {DesignFormat.Mm(h)}");
        // The "→ L = Lm" note appears only when the bracing actually shortened Lcr.
        steps.Add($"Lcr = {DesignFormat.Mm(fac)}" + (Lm > 0 && Lm < fac ? " > Lm = " + DesignFormat.Mm(Lm) + " (restraint spacing) → L = Lm" : "")
                  + $"; k̃φfe = {DesignFormat.Num(kphif_e, 4)}, kφwe = {DesignFormat.Num(kphiw_e, 4)}, "
                  + $"k̃φfg = {DesignFormat.Num(kphif_g, 4)}, k̃φwg = {DesignFormat.Num(kphiw_g, 4)} → "
                  + $"Fcrd = (kφfe + kφwe)/(k̃φfg + k̃φwg) = {DesignFormat.Stress(fcrd)}");
        return fcrd;
    }

    /// <summary>
    /// Compression by §E2 (flexural, torsional and flexural-torsional buckling; principal axes
    /// for a Z), §E3.2 local and §E4 distortional buckling, the smallest governing.
    /// </summary>
    private CapacityResult Compression(MemberContext c, ColdFormedGeometry g, double Fy, double E)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        double A = g.A;
        // Shear modulus from E and Mu: with Mu = 0.3, G = E/2.6.
        double G = E / (2 * (1 + Mu));

        double rx = Math.Sqrt(g.Ix / A), ry = Math.Sqrt(g.Iy / A);
        double Lx = c.KLx, Ly = c.KLy;
        // Lb is floored at 1e-9 so a zero length cannot divide by zero; the warping term then
        // becomes very large.
        double Lt = Math.Max(c.Lb, 1e-9);
        // For a Z, Xo enters ro the same way as for a C; the report line for Z shows ro = √(rx² +
        // ry²).
        double ro = Math.Sqrt(rx * rx + ry * ry + g.Xo * g.Xo);   // polar radius of gyration about the shear centre
        // Torsional buckling stress with KtLt = Lb.
        double Fe_t = (G * g.J + Math.PI * Math.PI * E * g.Cw / (Lt * Lt)) / (A * ro * ro);

        double Fcre;
        string mode;
        if (!g.IsZ)
        {
            double Fe_x = Math.PI * Math.PI * E / Math.Pow(Lx / rx, 2);
            // For two C back to back, the y slenderness is replaced by the §I1 modified value from
            // CfBuiltUp.ModifiedY, which also writes its own steps.
            double Fe_y = Math.PI * Math.PI * E / Math.Pow(g.IsDouble ? CfBuiltUp.ModifiedY(c, g, Ly / ry, false, steps) : Ly / ry, 2);   // built-up: modified slenderness
            // β < 1 when the shear centre is offset. With Xo = 0 (built-up), β = 1 and the root
            // gives min(σex, σt).
            double beta = 1 - Math.Pow(g.Xo / ro, 2);
            // flexural-torsional buckling about the axis of symmetry (Eq. E2.2-1)
            double Fe = (Fe_x + Fe_t - Math.Sqrt(Math.Pow(Fe_x + Fe_t, 2) - 4 * beta * Fe_x * Fe_t)) / (2 * beta);
            steps.Add($"rx = √(Ix/A) = {DesignFormat.Mm(rx)}, ry = √(Iy/A) = {DesignFormat.Mm(ry)}, "
                      + $"xo = {DesignFormat.Mm(Math.Abs(g.Xo))}, ro = √(rx² + ry² + xo²) = {DesignFormat.Mm(ro)}");
            steps.Add($"σex = π²E/(KxLx/rx)² = π² × {DesignFormat.Num(E, 4)} / ({DesignFormat.Num(Lx, 4)}/{DesignFormat.Num(rx, 4)})² = {DesignFormat.Stress(Fe_x)}"
                      + $";  σey = π²E/(KyLy/ry)² = {DesignFormat.Stress(Fe_y)}");
            steps.Add($"σt = [G·J + π²·E·Cw/(KtLt)²] / (A·ro²) = [{DesignFormat.Num(G, 4)} × {DesignFormat.Num(g.J, 4)} + π² × {DesignFormat.Num(E, 4)} × {DesignFormat.Num(g.Cw, 4)} / {DesignFormat.Num(Lt, 4)}²] / ({DesignFormat.Num(A, 4)} × {DesignFormat.Num(ro, 4)}²) = {DesignFormat.Stress(Fe_t)} (KtLt = Lb)");
            steps.Add($"β = 1 − (xo/ro)² = {DesignFormat.Num(beta, 4)};  Fcre,FT = [(σex + σt) − √((σex + σt)² − 4β·σex·σt)] / (2β) = {DesignFormat.Stress(Fe)} (Eq. E2.2-1)");
            // Flexural buckling about y competes with the flexural-torsional value about x.
            Fcre = Math.Min(Fe_y, Fe);
            // For a built-up section the coupled value is the smaller of σex and σt, so its mode
            // is labelled torsional or flexural about x accordingly.
            mode = Fe_y <= Fe ? "flexural buckling about y"
                 : (g.IsDouble && Fe_x > Fe) ? "torsional buckling"
                 : g.IsDouble ? "flexural buckling about x" : "flexural-torsional buckling";
        }
        else
        {
            // A Z is checked about its principal axes: KxLx is paired with r1 and KyLy with r2.
            g.Principal(out double I1, out double I2); double r1 = Math.Sqrt(I1 / A), r2 = Math.Sqrt(I2 / A);
            double Fez = Math.PI * Math.PI * E / Math.Pow(Lx / r1, 2);
            double Fey = Math.PI * Math.PI * E / Math.Pow(Ly / r2, 2);
            steps.Add($"Principal axes (Ixy = {DesignFormat.Mm4(g.Ixy)}): I1 = {DesignFormat.Mm4(I1)}, I2 = {DesignFormat.Mm4(I2)}, r1 = {DesignFormat.Mm(r1)}, r2 = {DesignFormat.Mm(r2)} (KxLx with r1, KyLy with r2)");
            steps.Add("Flexural: σe1 = π²E/(KxLx/r1)² = " + DesignFormat.Stress(Fez) + ", σe2 = π²E/(KyLy/r2)² = " + DesignFormat.Stress(Fey));
            steps.Add($"Torsional: σt = [G·J + π²·E·Cw/(KtLt)²] / (A·ro²) = {DesignFormat.Stress(Fe_t)} (ro = √(rx² + ry²) = {DesignFormat.Mm(ro)}, KtLt = Lb)");
            // The smallest of the two flexural stresses and the torsional stress governs.
            Fcre = Math.Min(Math.Min(Fez, Fey), Fe_t);
            mode = Fcre == Fe_t ? "torsional buckling" : "flexural buckling";
        }

        // Example: Fy = 350 and Fcre = 200 gives λc = 1.323 and Fn = 0.658^1.75 × 350 = 168 MPa.
        // With Fcre = 100, λc = 1.87 > 1.5 gives Fn = 0.877/3.5 × 350 = 87.7 MPa.
        double lc = Math.Sqrt(Fy / Fcre);
        double Fn = lc <= 1.5 ? Math.Pow(0.658, lc * lc) * Fy : 0.877 / (lc * lc) * Fy;
        double Pne = A * Fn;
        steps.Add($"Fcre = {DesignFormat.Stress(Fcre)} ({mode}); λc = √(Fy/Fcre) = √({DesignFormat.Num(Fy, 4)}/{DesignFormat.Num(Fcre, 4)}) = {DesignFormat.Num(lc, 4)} → "
                  + (lc <= 1.5 ? "Fn = 0.658^(λc²)·Fy = 0.658^" + DesignFormat.Num(lc * lc, 4) + " × " + DesignFormat.Num(Fy, 4)
                               : "Fn = (0.877/λc²)·Fy = 0.877/" + DesignFormat.Num(lc * lc, 4) + " × " + DesignFormat.Num(Fy, 4))
                  + $" = {DesignFormat.Stress(Fn)} (Eq. E2-2/E2-3); Pne = Ag·Fn = {DesignFormat.Num(A, 4)} × {DesignFormat.Num(Fn, 4)} = {c.F.Force(Pne)}");

        // ----------------------------------------------------------- local buckling (E3.2)
        double Pcr_w = Plate(4.0, E, g.T, g.WWeb);
        // Flanges are stiffened elements (k = 4) only when lipped.
        double Pcr_f = Plate(g.HasLips ? 4.0 : 0.43, E, g.T, g.WFlange);   // unstiffened compression element without lip: k = 0.43
        // Without lips, MaxValue keeps the lip out of the minimum.
        double Pcr_l = g.HasLips ? Plate(0.43, E, g.T, g.WLip) : double.MaxValue;
        // The smallest element stress is applied to the whole gross area as Pcrl.
        double Pcr = Math.Min(Pcr_w, Math.Min(Pcr_f, Pcr_l));
        double Pcrl = A * Pcr;
        steps.Add($"Local buckling (element method): "
                  + $"Fcr = k·π²E/[12(1 − μ²)]·(t/w)²; web k = 4, w/t = {DesignFormat.Num(g.WWeb / g.T, 4)} → {DesignFormat.Stress(Pcr_w)}; "
                  + $"flange k = {(g.HasLips ? "4" : "0.43")}, w/t = {DesignFormat.Num(g.WFlange / g.T, 4)} → {DesignFormat.Stress(Pcr_f)}"
                  + (g.HasLips ? "; lip k = 0.43, w/t = " + DesignFormat.Num(g.WLip / g.T, 4) + " → " + DesignFormat.Stress(Pcr_l) : "")
                  + "; Fcrl = " + DesignFormat.Stress(Pcr) + ", Pcrl = Ag·Fcrl = " + c.F.Force(Pcrl));

        double lam_l = Math.Sqrt(Pne / Pcrl);
        // Example: Pcrl/Pne = 0.5 gives λl = 1.414 and (0.5)^0.4 = 0.758, so Pnl = (1 − 0.114) ×
        // 0.758 × Pne = 0.672·Pne.
        double Pnl = lam_l <= 0.776 ? Pne : (1 - 0.15 * Math.Pow(Pcrl / Pne, 0.4)) * Math.Pow(Pcrl / Pne, 0.4) * Pne;
        steps.Add("λl = √(Pne/Pcrl) = " + DesignFormat.Num(lam_l, 4) + " → "
                  + (lam_l <= 0.776 ? "≤ 0.776: Pnl = Pne = " + c.F.Force(Pnl)
                                    : "Pnl = [1 − 0.15(Pcrl/Pne)^0.4](Pcrl/Pne)^0.4·Pne = " + c.F.Force(Pnl))
                  + " (§E3.2, Eq. E3.2.1-1/2)");

        // Pnl never exceeds Pne, so this minimum equals Pnl; the mode label tells whether the
        // local reduction bit.
        double Pn = Math.Min(Pne, Pnl);
        string mode2 = Pnl < Pne ? "local" : "global";

        // ----------------------------------------------------------- distortional buckling (E4)
        if (g.HasLips)
        {
            // Distortional buckling uses c.Lb as the restraint spacing Lm.
            double Pcrd = A * Distortional(g, E, c.Lb, false, steps);
            // Distortional strength is based on the squash load Py, not on Pne.
            double Py = A * Fy;
            double lam_d = Math.Sqrt(Py / Pcrd);
            // Example: Pcrd/Py = 0.8 gives λd = 1.118 and 0.8^0.6 = 0.875, so Pnd = (1 − 0.219) ×
            // 0.875 × Py = 0.683·Py.
            double Pnd = lam_d <= 0.561 ? Py : (1 - 0.25 * Math.Pow(Pcrd / Py, 0.6)) * Math.Pow(Pcrd / Py, 0.6) * Py;
            steps.Add($"Py = Ag·Fy = {c.F.Force(Py)}, Pcrd = Ag·Fcrd = {c.F.Force(Pcrd)}; "
                      + $"λd = √(Py/Pcrd) = {DesignFormat.Num(lam_d, 4)} → "
                      + (lam_d <= 0.561 ? "≤ 0.561: Pnd = Py = " + c.F.Force(Pnd)
                                        : "Pnd = [1 − 0.25(Pcrd/Py)^0.6](Pcrd/Py)^0.6·Py = " + c.F.Force(Pnd))
                      + " (§E4, Eq. E4-1/2)");
            if (Pnd < Pn) { Pn = Pnd; mode2 = "distortional"; }
        }

        // Compression uses φ = 0.85 or Ω = 1.80.
        double phiPn = Cap(0.85, 1.80, Pn);
        steps.Add($"Pn = min(Pne, Pnl{(g.HasLips ? ", Pnd" : "")}) = {c.F.Force(Pn)} ({mode2} buckling governs); " + Avail("P", 0.85, 1.80, "Pn", phiPn, c.F, false));

        return new CapacityResult(phiPn, Cl("§E2, §E3.2" + (g.HasLips ? ", §E4" : "")), steps);
    }

    /// <summary>Nominal lateral-torsional buckling stress (Eq. F2.1-2 to F2.1-4).</summary>
    private static double Fn_LTB(double Fcre, double Fy)
    {
        // Example: Fy = 350 and Fcre = 500 lies between 196 and 973, so Fn = (10/9) × 350 × (1 −
        // 3500/18000) = 313 MPa.
        if (Fcre >= 2.78 * Fy) return Fy;
        if (Fcre > 0.56 * Fy) return 10.0 / 9.0 * Fy * (1 - 10 * Fy / (36 * Fcre));
        return Fcre;
    }

    /// <summary>
    /// Flexure about the major axis: §F2 lateral-torsional buckling, §F3.2 local and §F4
    /// distortional buckling, the smallest governing. Malo is the local strength with Mne = My.
    /// </summary>
    private CapacityResult FlexureMajor(MemberContext c, ColdFormedGeometry g, MemberForces f,
        double Fy, double E, out double malo)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        // Sf is the tabulated full-section modulus Sx, used for Fcre, Mne and Mcrl alike.
        double Sf = g.Sx;
        double My = Sf * Fy;
        double A = g.A;
        double G = E / (2 * (1 + Mu));
        // Cb comes from the context for this member's moment diagram; CbNote explains it in the
        // report.
        double Cb = c.CbFor(f);
        // Floored like Lt in Compression so a zero Lb cannot divide by zero.
        double L = Math.Max(c.Lb, 1e-9);

        double Fcre;
        if (!g.IsZ)
        {
            double rx = Math.Sqrt(g.Ix / A), ry = Math.Sqrt(g.Iy / A);
            double ro = Math.Sqrt(rx * rx + ry * ry + g.Xo * g.Xo);
            double Fey = Math.PI * Math.PI * E / Math.Pow(L / ry, 2);
            double Ft = (G * g.J + Math.PI * Math.PI * E * g.Cw / (L * L)) / (A * ro * ro);
            // A C bent about its axis of symmetry uses the §F2.1.1 form with KyLy = KtLt = L.
            Fcre = Cb * ro * A * Math.Sqrt(Fey * Ft) / Sf;
            steps.Add($"Lateral-torsional buckling (§F2.1.1, bending about the axis of symmetry): σey = π²E/(KyLy/ry)² = {DesignFormat.Stress(Fey)}, σt = {DesignFormat.Stress(Ft)} (KyLy = KtLt = Lb = {DesignFormat.Mm(L)})");
            steps.Add($"Fcre = Cb·ro·A·√(σey·σt) / Sf = {DesignFormat.Num(Cb, 4)} × {DesignFormat.Num(ro, 4)} × {DesignFormat.Num(A, 4)} × √({DesignFormat.Num(Fey, 4)} × {DesignFormat.Num(Ft, 4)}) / {DesignFormat.Num(Sf, 4)} = {DesignFormat.Stress(Fcre)} (Cb{c.CbNote})");
        }
        else
        {
            // Iyc, taken as half of Iy, is the compression part of the section.
            double Iyc = g.Iy / 2;
            // The Z form uses H as the depth d.
            Fcre = Cb * Math.PI * Math.PI * E * g.H * Iyc / (2 * Sf * L * L);
            steps.Add($"Lateral-torsional buckling (§F2.1.2, point-symmetric Z): Fcre = Cb·π²·E·d·Iyc / [2·Sf·(KyLy)²] = {DesignFormat.Num(Cb, 4)} × π² × {DesignFormat.Num(E, 4)} × {DesignFormat.Num(g.H, 4)} × {DesignFormat.Num(Iyc, 4)} / (2 × {DesignFormat.Num(Sf, 4)} × {DesignFormat.Num(L, 4)}²) = {DesignFormat.Stress(Fcre)} (Iyc = Iy/2, KyLy = Lb)");
        }

        double Fn = Math.Min(Fn_LTB(Fcre, Fy), Fy);
        // Mne is capped at the yield moment My.
        double Mne = Math.Min(Sf * Fn, My);
        steps.Add((Fcre >= 2.78 * Fy ? "Fcre ≥ 2.78Fy: Fn = Fy"
                   : Fcre > 0.56 * Fy ? "0.56Fy < Fcre < 2.78Fy: Fn = (10/9)·Fy·(1 − 10Fy/(36Fcre))"
                   : "Fcre ≤ 0.56Fy: Fn = Fcre")
                  + $" = {DesignFormat.Stress(Fn)} (Eq. F2.1-2 to F2.1-4); Mne = Sf·Fn = {DesignFormat.Num(Sf, 4)} × {DesignFormat.Num(Fn, 4)} = {c.F.Moment(Mne)} ≤ My = Sf·Fy = {c.F.Moment(My)}");

        // ----------------------------------------------------------- local buckling (F3.2)
        double yc = g.H / 2;
        // Web plate stress (k = 24) is scaled from the flat web edge to the extreme fibre.
        // Example: H = 200, WWeb = 190 gives a factor of 100/95 = 1.053.
        double Fcr_w = Plate(24.0, E, g.T, g.WWeb) * yc / (g.WWeb / 2);
        // Flange and lip stresses are scaled from the flange centreline, at H/2 − T/2, to the
        // extreme fibre.
        double Fcr_f = Plate(g.HasLips ? 4.0 : 0.43, E, g.T, g.WFlange) * yc / (g.H / 2 - g.T / 2);
        double Fcr_l = g.HasLips ? Plate(0.43, E, g.T, g.WLip) * yc / (g.H / 2 - g.T / 2) : double.MaxValue;
        double Fcrl = Math.Min(Fcr_w, Math.Min(Fcr_f, Fcr_l));
        double Mcrl = Sf * Fcrl;
        steps.Add($"Local buckling (element method, stresses at the extreme fibre): web k = 24 (bending), w/t = {DesignFormat.Num(g.WWeb / g.T, 4)} → {DesignFormat.Stress(Fcr_w)}; "
                  + $"compression flange k = {(g.HasLips ? "4" : "0.43")}, w/t = {DesignFormat.Num(g.WFlange / g.T, 4)} → {DesignFormat.Stress(Fcr_f)}"
                  + (g.HasLips ? "; lip k = 0.43, w/t = " + DesignFormat.Num(g.WLip / g.T, 4) + " → " + DesignFormat.Stress(Fcr_l) : "")
                  + "; Mcrl = Sf·Fcrl = " + c.F.Moment(Mcrl));

        // Same DSM local curve as in compression, with Mne in place of Pne.
        double Mnl = Dsm_Local(Mne, Mcrl);
        double lam_l = Math.Sqrt(Mne / Mcrl);
        steps.Add("λl = √(Mne/Mcrl) = " + DesignFormat.Num(lam_l, 4) + " → "
                  + (lam_l <= 0.776 ? "≤ 0.776: Mnl = Mne = " + c.F.Moment(Mnl)
                                    : "Mnl = [1 − 0.15(Mcrl/Mne)^0.4](Mcrl/Mne)^0.4·Mne = " + c.F.Moment(Mnl))
                  + " (§F3.2, Eq. F3.2.1-1/2)");
        // Malo is the DSM local strength with Mne = My, converted to an available strength by Cap;
        // it is passed out for Eq. H2-1.
        malo = Cap(0.90, 1.67, Dsm_Local(My, Mcrl));

        double Mn = Math.Min(Mne, Mnl);
        // Labels the governing limit: local if it reduced Mne, otherwise lateral-torsional if Mne
        // < My, otherwise yielding.
        string mode = Mnl < Mne ? "local" : Mne < My ? "lateral-torsional" : "yielding";

        // ----------------------------------------------------------- distortional buckling (F4)
        if (g.HasLips)
        {
            double Mcrd = Sf * Distortional(g, E, c.Lb, true, steps);
            double lam_d = Math.Sqrt(My / Mcrd);
            // Example: Mcrd/My = 0.6 gives λd = 1.291 and √0.6 = 0.775, so Mnd = (1 − 0.170) ×
            // 0.775 × My = 0.643·My.
            double Mnd = lam_d <= 0.673 ? My : (1 - 0.22 * Math.Pow(Mcrd / My, 0.5)) * Math.Pow(Mcrd / My, 0.5) * My;
            steps.Add($"Mcrd = Sf·Fcrd = {c.F.Moment(Mcrd)}; λd = √(My/Mcrd) = {DesignFormat.Num(lam_d, 4)} → "
                      + (lam_d <= 0.673 ? "≤ 0.673: Mnd = My = " + c.F.Moment(Mnd)
                                        : "Mnd = [1 − 0.22(Mcrd/My)^0.5](Mcrd/My)^0.5·My = " + c.F.Moment(Mnd))
                      + " (§F4, Eq. F4-1/2)");
            // Distortional buckling replaces Mn only when it is smaller.
            if (Mnd < Mn) { Mn = Mnd; mode = "distortional"; }
        }

        double phiMn = Cap(0.90, 1.67, Mn);
        steps.Add($"Mn = min(Mne, Mnl{(g.HasLips ? ", Mnd" : "")}) = {c.F.Moment(Mn)} ({mode} governs); " + Avail("M", 0.90, 1.67, "Mn", phiMn, c.F, true));

        return new CapacityResult(phiMn, Cl("§F2, §F3.2" + (g.HasLips ? ", §F4" : "")), steps);
    }

    /// <summary>Local buckling strength by the Direct Strength Method (Eq. F3.2.1-1/2).</summary>
    private static double Dsm_Local(double Mne, double Mcrl)
    {
        // Example: Mcrl/Mne = 0.5 gives λ = 1.414, so the result is 0.672·Mne; for λ ≤ 0.776 Mne
        // is returned unchanged.
        double lam = Math.Sqrt(Mne / Mcrl);
        return lam <= 0.776 ? Mne : (1 - 0.15 * Math.Pow(Mcrl / Mne, 0.4)) * Math.Pow(Mcrl / Mne, 0.4) * Mne;
    }

    /// <summary>Flexure about the minor axis: yielding and §F3.2 local buckling, no lateral-torsional buckling.</summary>
    private CapacityResult FlexureMinor(MemberContext c, ColdFormedGeometry g, double Fy, double E, out double malo)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        // Sf is the tabulated Sy; no lateral-torsional buckling, so Mne = My.
        double Sf = g.Sy;
        double My = Sf * Fy;
        double Fcr_f = Plate(g.HasLips ? 4.0 : 0.43, E, g.T, g.WFlange);
        double Fcr_w = Plate(4.0, E, g.T, g.WWeb);
        // Flange and web plate stresses are used as found, with no scaling to the extreme fibre as
        // in the major axis.
        double Fcrl = Math.Min(Fcr_f, Fcr_w);
        double Mcrl = Sf * Fcrl;
        double Mnl = Dsm_Local(My, Mcrl);
        double lam_l = Math.Sqrt(My / Mcrl);
        steps.Add($"Bending about the minor axis: no lateral-torsional buckling, Mne = My = Sf·Fy = {DesignFormat.Num(Sf, 4)} × {DesignFormat.Num(Fy, 4)} = {c.F.Moment(My)} (Sf = Sy, table)");
        steps.Add($"Local buckling (element method): flanges k = {(g.HasLips ? "4" : "0.43")}, w/t = {DesignFormat.Num(g.WFlange / g.T, 4)} → {DesignFormat.Stress(Fcr_f)}; web k = 4, w/t = {DesignFormat.Num(g.WWeb / g.T, 4)} → {DesignFormat.Stress(Fcr_w)}; Mcrl = Sf·Fcrl = {c.F.Moment(Mcrl)}");
        steps.Add($"λl = √(Mne/Mcrl) = {DesignFormat.Num(lam_l, 4)} → Mnl = {c.F.Moment(Mnl)} (§F3.2)");
        double phiMn = Cap(0.90, 1.67, Mnl);
        // malo equals the available strength here; Check discards it.
        malo = phiMn;
        steps.Add(Avail("M", 0.90, 1.67, "Mnl", phiMn, c.F, true));
        return new CapacityResult(phiMn, Cl("§F2, §F3.2 (minor axis)"), steps);
    }

    /// <summary>
    /// The flexure check of one axis with the moment amplified by B1 (αP̄ in ASD); returns the
    /// amplified moment, 0 without bending.
    /// </summary>
    private double Amplified(List<DesignCheck> list, MemberContext c, MemberForces f, CapacityResult cap,
        double Pu, double I, string name)
    {
        // Without moment about this axis no check is added and 0 is returned, so H1 sees no
        // moment.
        if (f.MaxAbsM <= 0) return 0;
        // B1 is built from EI about this axis and the axial force scaled by Alpha; Cm, Pe1 and B1
        // are read back for the report.
        var b1 = DesignEngine.B1(c, f, c.E * I, Alpha * Pu);
        double M = f.AmplifiedMax(b1.B1);
        // The capacity steps are copied into a new list so the B1 line is appended to this check
        // only.
        var steps = new List<string>(cap.Steps);
        // When c.Dam is set the report states B1 = 1; the B1 value used in the moment still comes
        // from DesignEngine.B1.
        if (Pu > 0 && c.Dam)
            steps.Add("B1 = 1 (P-δ included in the analysis)");
        else if (Pu > 0)
            steps.Add(!double.IsInfinity(b1.B1)
                ? $"B1 = Cm/(1 − αP̄/Pe1) = {DesignFormat.Num(b1.Cm, 4)} / (1 − {(_asd ? "1.6 × " : "")}{DesignFormat.Num(Pu, 4)} / {DesignFormat.Num(b1.Pe1, 4)}) = {DesignFormat.Num(b1.B1, 4)} (Pe1 = π²EI/L²) → M̄ = {c.F.Moment(M)}"
                : "P ≥ Pe1 = " + c.F.Force(b1.Pe1) + ": the member buckles about this axis.");
        // The ratio compares the amplified moment with the available flexural strength.
        list.Add(new DesignCheck
        {
            Name = name, Clause = cap.Clause, Demand = c.F.Moment(M), Capacity = c.F.Moment(cap.Value),
            Ratio = M / cap.Value, Steps = steps
        });
        return M;
    }

    /// <summary>Shear by §G2.1 without transverse stiffeners: the web(s), or the flanges across the minor axis.</summary>
    private CapacityResult Shear(MemberContext c, ColdFormedGeometry g, double Fy, double E, bool minor)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        // Minor-axis shear uses the flat flange width as the element depth h.
        double h = minor ? g.WFlange : g.WWeb;
        double t = g.T;
        // One web, or two flanges across the minor axis, per C, times g.Parts for the two-channel
        // section.
        double n = (minor ? 2 : 1) * g.Parts;
        // Unlipped flanges across the minor axis use kv = 1.2; webs and lipped flanges use 5.34.
        double kv = minor ? (g.HasLips ? 5.34 : 1.2) : 5.34;
        double ht = h / t;
        double lim = Math.Sqrt(E * kv / Fy);
        // Example: E = 203000, kv = 5.34, Fy = 350 gives a limit of 55.7. Then h/t = 50 gives Fv =
        // 0.6Fy = 210 MPa, and h/t = 70 (≤ 84.0) gives 0.6 × 19478/70 = 167 MPa.
        double Fv = ht <= lim ? 0.6 * Fy
                  : ht <= 1.51 * lim ? 0.6 * Math.Sqrt(E * kv * Fy) / ht
                  : 0.904 * E * kv / (ht * ht);
        // Shear area is the number of elements times h·t.
        double Vn = n * h * t * Fv;
        // Shear uses φ = 0.95 or Ω = 1.60.
        double phiVn = Cap(0.95, 1.60, Vn);
        steps.Add(!minor
            ? (g.IsDouble ? "Two webs: h = flat depth = " + DesignFormat.Mm(h) + ", kv = 5.34 (no transverse stiffeners)"
                          : "Web: h = flat depth = " + DesignFormat.Mm(h) + ", kv = 5.34 (no transverse stiffeners)")
            : $"Shear across the flanges (approximation: {(g.IsDouble ? "the four" : "the two")} flanges as shear elements, kv = {DesignFormat.Num(kv, 4)}): h = flat flange width = {DesignFormat.Mm(h)}");
        steps.Add($"h/t = {DesignFormat.Num(ht, 4)}, √(E·kv/Fy) = {DesignFormat.Num(lim, 4)} → "
                  + (ht <= lim ? "Fv = 0.6Fy" : ht <= 1.51 * lim ? "Fv = 0.6√(E·kv·Fy)/(h/t)" : "Fv = 0.904·E·kv/(h/t)²")
                  + " = " + DesignFormat.Stress(Fv) + " (Eq. G2.1-2 to G2.1-4)");
        steps.Add($"Vn = Aw·Fv = {DesignFormat.Num(n, 4)} × {DesignFormat.Num(h, 4)} × {DesignFormat.Num(t, 4)} × {DesignFormat.Num(Fv, 4)} = {c.F.Force(Vn)}; " + Avail("V", 0.95, 1.60, "Vn", phiVn, c.F, false));
        return new CapacityResult(phiVn, Cl("§G2.1" + (minor ? " (flanges)" : "")), steps);
    }
}
