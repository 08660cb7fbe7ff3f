/*
 * Turns a cold-formed C, Z or back-to-back double C member and its analysis forces into a list of
 * design checks, each holding demand, capacity, ratio and the recorded working steps. Check runs
 * the width limits, tension, compression and, for two sections, connector spacing. Unless the
 * member is an axial-only line element, it goes on to flexure about both axes with amplified
 * moments, shear in both directions, and the axial-flexure interaction, which reuses the
 * capacities already found. The ASD/LRFD choice fixed in the constructor steers every capacity,
 * every available-strength phrase and the load factor Alpha. Supports must accept a member before
 * Check runs, and Finish adds the section data and notes afterwards.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Cold-formed steel members – ECP 205‑2026 Chapter 17 by the effective
/// width method (§17.9), for plain or lipped C and Z cold-formed sections
/// (including two C sections back to back). Resistance in ASD format when
/// the design method is ASD, otherwise LRFD (φ·Rn). Notional load factor α
/// for amplified moments: 1.0 (LRFD), 1.6 (ASD). Not included: the increase
/// of the yield stress by cold forming (§17.7), the inelastic reserve
/// strength, web crippling (§17.11) and the Direct Strength Method (§17.14).
/// </summary>
public sealed class EcpColdFormedDesigner : IMemberDesigner
{
    private readonly bool _asd;            // resistance in ASD format; loads are not factored
    private const double Mu = 0.3;         // Poisson's ratio §3.10 (torsional constant G)

    /// <summary>
    /// Any method other than Asd yields the LRFD format, and the choice cannot change after
    /// construction.
    /// </summary>
    public EcpColdFormedDesigner(SteelDesignMethod method)
        => _asd = method == SteelDesignMethod.Asd;

    /// <summary>
    /// The label carries the resistance format, so an LRFD designer reports "ECP 205-2026 Ch. 17
    /// (LRFD)".
    /// </summary>
    public string Code => "ECP 205-2026 Ch. 17" + (_asd ? " (ASD)" : " (LRFD)");

    /// <summary>
    /// Alpha multiplies the compression passed to the B1 amplifier in Amplified, so in ASD the
    /// unfactored force is raised by 1.6 before it is compared with Pe1.
    /// </summary>
    private double Alpha => _asd ? 1.6 : 1.0;

    // φRn (LRFD) or Rn/Ω (ASD)
    private double Cap(double phi, double omega, double rn) => _asd ? rn / omega : phi * rn;

    // the format-dependent "available = φn × text = value" phrase
    private string Avail(string sym, double phi, double omega, string rnText, double value, DesignFormat fmt, bool moment)
    {
        // Picks the moment or force formatter, then writes either "Pn/Ω = Pn / 1.67 = …" or "φPn =
        // 0.9 × Pn = …". The value passed in must already come from Cap with the same φ and Ω,
        // since the text does not recompute it.
        string v = moment ? fmt.Moment(value) : fmt.Force(value);
        return _asd ? $"{sym}n/Ω = {rnText} / {DesignFormat.Num(omega, 4)} = {v}"
                    : $"φ{sym}n = {DesignFormat.Num(phi, 4)} × {rnText} = {v}";
    }

    /// <summary>
    /// Prefixes every clause reference with the code name.
    /// </summary>
    private static string Cl(string s) => "ECP 205-2026 " + s;

    /// <summary>
    /// The geometry is rebuilt from the section and unit on each call; a null result means the
    /// section lacks its h, b, t dimensions, which Supports rejects and Finish skips.
    /// </summary>
    private static ColdFormedGeometry? Geo(MemberContext c) => ColdFormedGeometry.From(c.Section, c.U);

    public bool Supports(MemberContext c, out string reason)
    {
        reason = "";
        // Both stresses enter the capacities (Fy everywhere, Fu in tension rupture), so a zero or
        // negative value stops the design with a reason instead of producing zero capacities that
        // the ratios would divide by.
        if (SteelMaterial.Of(c.Material).Fy <= 0 || SteelMaterial.Of(c.Material).Fu <= 0) { reason = "Steel material needs Fy and Fu."; return false; }
        if (Geo(c) is null) { reason = "Cold-formed section without its dimensions (h, b, t): choose it again from the library."; return false; }
        return true;
    }

    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        // The null-forgiving operator relies on Supports having returned true for this member;
        // without geometry, g would be null and the first member access would throw.
        var g = Geo(c)!;
        // c.E is used as given for every buckling stress and effective width, so the design
        // modulus always equals the analysis stiffness.
        double E = c.E;          // design modulus (the analysis stiffness)
        double Fy = SteelMaterial.Of(c.Material).Fy;
        double Fu = SteelMaterial.Of(c.Material).Fu;
        // isTruss members get only the limits, axial and connector checks, because the early
        // return below skips flexure, shear and the interaction.
        bool isTruss = c.Member.Kind == Model.LineElementKind.Truss && c.Member is Model.LineElement;
        var list = new List<DesignCheck>();

        // The width-thickness check is always added first, even when the member carries no force.
        list.Add(Limits(c, g, Fy, E));

        // ----- axial (Eq. 4.1, 4.2) -----
        double Pt = f.MaxTension;
        // Each capacity goes through Cap, so tc is 0.9·Fy·Ag or Fy·Ag/1.67 and tr is 0.75·Fu·Ag or
        // Fu·Ag/2.00; the smaller governs. Example in LRFD with Fy = 350 MPa, Fu = 450 MPa and A =
        // 1000 mm²: tc = 315000 N and tr = 337500 N, so t = 315000 N.
        double tc = Cap(0.9, 1.67, Fy * g.A), tr = Cap(0.75, 2.00, Fu * g.A);   // yielding §17.8.1; rupture Ae=Ag (no holes)
        double t = Math.Min(tc, tr);
        // The tension check is added only when the member sees tension, but t is still needed
        // below as the axial capacity of the interaction when there is no compression.
        if (Pt > 0)
            list.Add(new DesignCheck { Name = "Tension", Clause = Cl("§17.8.1, §4.2"), Demand = c.F.Force(Pt), Capacity = c.F.Force(t), Ratio = Pt / t,
                Steps = new List<string> { "Units: N, mm, MPa",
                    $"Yielding (Eq. 4.1): Pn = Fy·Ag = {DesignFormat.Num(Fy, 4)} × {DesignFormat.Num(g.A, 4)} = {c.F.Force(Fy * g.A)}; {Avail("P", 0.9, 1.67, "Pn", tc, c.F, false)}",
                    $"Rupture (Eq. 4.2, Ae = Ag: no holes): Pn = Fu·Ae = {DesignFormat.Num(Fu, 4)} × {DesignFormat.Num(g.A, 4)} = {c.F.Force(Fu * g.A)}; {Avail("P", 0.75, 2.00, "Pn", tr, c.F, false)}" } });

        double Pc = f.MaxCompression;
        // Compression capacity is computed even without compression demand, because its value is
        // reused as Pc of the interaction.
        var cc = Compression(c, g, Fy, E);
        if (Pc > 0)
            list.Add(new DesignCheck { Name = "Compression", Clause = cc.Clause, Demand = c.F.Force(Pc), Capacity = c.F.Force(cc.Value), Ratio = Pc / cc.Value, Steps = cc.Steps });

        // two sections back to back: connector spacing check
        if (g.IsDouble && (Pc > 0 || Pt > 0 || (!isTruss && (f.MaxAbsM > 0 || f.Other().MaxAbsM > 0))))
            list.Add(CfBuiltUp.SpacingCheck(c, g, true, Pc > 0,
                Pt > 0, !isTruss && (f.MaxAbsM > 0 || f.Other().MaxAbsM > 0)));

        // Returning here leaves these members without moment checks, so the interaction is never
        // built for them.
        if (isTruss) return list;   // axial-only line element: no bending or shear

        // ----- flexure & shear -----
        var cmin = c.Other();
        // cmin and fmin are the context and forces of the other bending axis; they are paired with
        // the minor-axis capacity, Iy and the Vz shear below.
        var fmin = f.Other();

        // Capacities come first because Amplified copies their steps into the flexure check it
        // builds.
        var bmaj = FlexureMajor(c, g, f, Fy, E);
        var bmin = FlexureMinor(c, cmin, g, Fy, E);
        // Amplified appends the flexure check and returns the amplified moment. Only the
        // compression Pc feeds B1, so tension never amplifies a moment.
        double mu = Amplified(list, c, f, bmaj, Pc, g.Ix, "Flexure (major, Mz)");
        double mv = Amplified(list, cmin, fmin, bmin, Pc, g.Iy, "Flexure (minor, My)");

        // Major-axis shear uses the web or webs, and minor-axis shear uses the flanges; Vy pairs
        // with the major context and Vz with the other.
        var sM = Shear(c, g, Fy, E, minor: false);
        var sP = Shear(cmin, g, Fy, E, minor: true);
        double vyd = f.MaxAbsV; double vzd = fmin.MaxAbsV;
        if (vyd > 0) list.Add(new DesignCheck { Name = "Shear (Vy)", Clause = sM.Clause, Demand = c.F.Force(vyd), Capacity = c.F.Force(sM.Value), Ratio = vyd / sM.Value, Steps = sM.Steps });
        if (vzd > 0) list.Add(new DesignCheck { Name = "Shear (Vz)", Clause = sP.Clause, Demand = c.F.Force(vzd), Capacity = c.F.Force(sP.Value), Ratio = vzd / sP.Value, Steps = sP.Steps });

        // ----- combined axial + flexure: Eq. 8.1a/b (§8.2) -----
        double mcx = bmaj.Value, mcy = bmin.Value;
        // The interaction is built when an axial force meets any moment, or when both moments act
        // without axial force. A single moment alone is already covered by its own flexure check.
        if (((Pc > 0 || Pt > 0) && (mu > 0 || mv > 0)) || (mu > 0 && mv > 0))
        {
            bool comp = Pc > 0;
            // When the envelope holds both compression and tension, compression is chosen and the
            // tension is not combined.
            double pr = comp ? Pc : Pt;                        // governing axial: compression Pr/Pc, tension Pr/Pt (same form)
            double pn = comp ? cc.Value : t;
            double r = pr / pn;
            // A zero moment capacity leaves its ratio at 0 instead of dividing by zero.
            double rmx = mcx > 0 ? mu / mcx : 0, rmy = mcy > 0 ? mv / mcy : 0;
            // Example: r = 0.4, rmx = 0.3 and rmy = 0.1 give 0.4 + 8/9 × 0.4 = 0.756 by Eq. 8.1a;
            // r = 0.1 with the same moments gives 0.05 + 0.3 + 0.1 = 0.45 by Eq. 8.1b.
            double inter = r >= 0.2 ? r + (8.0 / 9.0) * (rmx + rmy) : r / 2 + rmx + rmy;
            list.Add(new DesignCheck { Name = "Axial + flexure",
                Clause = Cl(r >= 0.2 ? "§8.2, Eq. 8.1a" : "§8.2, Eq. 8.1b"),
                Demand = $"Pr/Pc = {DesignFormat.Num(r, 3)}, Mrx/Mcx = {DesignFormat.Num(rmx, 3)}, Mry/Mcy = {DesignFormat.Num(rmy, 3)}", Capacity = "1.0", Ratio = inter,
                Steps = new List<string> { $"Pr = {c.F.Force(pr)} ({(comp ? "compression" : "tension")}), Pc = {c.F.Force(pn)}", $"Mrx = {c.F.Moment(mu)}, Mcx = {c.F.Moment(mcx)};  Mry = {c.F.Moment(mv)}, Mcy = {c.F.Moment(mcy)}",
                    (r >= 0.2 ? "Pr/Pc ≥ 0.2: Pr/Pc + 8/9·(Mrx/Mcx + Mry/Mcy) = " + DesignFormat.Num(r, 3) + " + 8/9 × (" + DesignFormat.Num(rmx, 3) + " + " + DesignFormat.Num(rmy, 3) + ") = " + DesignFormat.Num(inter, 4)
                        : "Pr/Pc < 0.2: Pr/(2Pc) + Mrx/Mcx + Mry/Mcy = " + DesignFormat.Num(r / 2, 3) + " + " + DesignFormat.Num(rmx, 3) + " + " + DesignFormat.Num(rmy, 3) + " = " + DesignFormat.Num(inter, 4)),
                    "The largest Pr, Mrx and Mry along the member are combined (conservative)." } });
        }
        return list;
    }

    public void Finish(MemberContext c, MemberDesign d)
    {
        // Finish adds nothing when the geometry cannot be built, the same case that Supports
        // rejects.
        var g = Geo(c);
        if (g is null) return;
        d.Info.Add($"Fy = {DesignFormat.Stress(SteelMaterial.Of(c.Material).Fy)}, Fu = {DesignFormat.Stress(SteelMaterial.Of(c.Material).Fu)}, E = {DesignFormat.Stress(c.E)}");
        d.Info.Add($"Cold-formed {g.KindName}: H = {DesignFormat.Mm(g.H)}, B = {DesignFormat.Mm(g.B)}{(g.HasLips ? ", lip D = " + DesignFormat.Mm(g.D) : "")}, t = {DesignFormat.Mm(g.T)}, inside radius r = {DesignFormat.Mm(g.R)}");
        d.Info.Add($"Flat widths: web w = {DesignFormat.Mm(g.WWeb)}, flange w = {DesignFormat.Mm(g.WFlange)}{(g.HasLips ? ", lip w = " + DesignFormat.Mm(g.WLip) : "")}");
        d.Info.Add($"A = {DesignFormat.Mm2(g.A)}, Ix = {DesignFormat.Mm4(g.Ix)}, Iy = {DesignFormat.Mm4(g.Iy)}, Sx = {DesignFormat.Mm3(g.Sx)}, Sy = {DesignFormat.Mm3(g.Sy)} (table); " +
            $"J = {DesignFormat.Mm4(g.J)}, Cw = {DesignFormat.Mm6(g.Cw)}{(g.IsZ ? ", Ixy = " + DesignFormat.Mm4(g.Ixy) : ", xo = " + DesignFormat.Mm(Math.Abs(g.Xo)) + " (shear centre from the centroid)")} (centre line, sharp corners)");
        d.Info.Add(c.LengthsText);
        d.Notes.Add("ECP 205-2026 Chapter 17: effective width method (§17.9: Eq. 17.12, 17.22, 17.23; Tables 17.3 to 17.5); the effective properties are computed at the stress the member reaches (Fcr in compression, Fn in bending).");
        d.Notes.Add("Not applied: the increase of the yield stress by cold forming (§17.7: Fy is used), the inelastic reserve strength (§17.8.3.3), web crippling (§17.11: needs the bearing length), the Direct Strength Method (§17.14) and torsion.");
        if (g.IsDouble)
        {
            // Spacing returns the connector spacing a and, through nParts, the count of
            // intermediate connectors shown in the info line.
            double spacing = CfBuiltUp.Spacing(c, out int nParts);
            d.Info.Add($"Two C back to back, gap {DesignFormat.Mm(g.Gap)}: A, Ix, Iy, Sx, Sy of the two together (the gusset is not part of the section); ri = ry of one C = {DesignFormat.Mm(g.Ri)}; {nParts} intermediate connectors, a = {c.F.Length(spacing)}");
            d.Notes.Add("Two C back to back: an I-section of two channels – effective widths of each C (§17.9), the same strips off both C (one C in compression about the minor axis); global buckling with xo = 0, Cw ≈ Iy·ho²/4, (Lc/r)m about y by §5.6.1 (Ki = 0.75); connector spacing by Eq. 17.92 and 17.93 (the connector strength, Eq. 17.94, is not checked).");
        }
        else if (g.IsZ)
            d.Notes.Add("Z section: bending about its geometric axes (laterally restrained, e.g. by sheeting); about the minor axis Mn = Se·Fy (no lateral-torsional buckling); the inclined principal axes of an unrestrained Z are not included.");
        else if (!g.IsDouble)
            d.Notes.Add("Minor-axis bending of a C (Eq. 17.13): the weaker of the two senses (compression at the web or at the flange tips); CTF = 1 (conservative); the flanges under stress gradient are taken uniformly stressed at their largest compressive stress (conservative).");
        // Added whenever the geometry flags 45° lips, for any section kind.
        if (g.Lips45) d.Notes.Add("45° lips: Is = d³·t·sin²θ/12 with θ = 45° (Table 17.4 applies for 40° ≤ θ ≤ 140°).");
        // The ASD note lists the same Ω values that Cap receives throughout this class.
        if (_asd) d.Notes.Add("ASD: Ωt = 1.67 (yielding) / 2.00 (rupture), Ωc = 1.67, Ωb = 1.67, Ωv = 1.67; moments amplified with α = 1.6.");
    }

    // width-thickness limits (Tables 17.1, 17.2)
    private DesignCheck Limits(MemberContext c, ColdFormedGeometry g, double Fy, double E)
    {
        // Effective widths at Fy with the same case and sense arguments that Compression uses for
        // uniform compression. Only RI is read: RI ≥ 1, meaning lip stiffness Is is at least Ia,
        // raises the flange limit from 60 to 90.
        var rwWeb = EcpEffectiveWidth.Compute(g, E, Fy, 0, 1);            // only RI relevant
        double t = g.T;
        // Each ratio is the flat width over t divided by its limit, so 1.0 means exactly at the
        // limit. Example: a web with w = 180 mm and t = 1.5 mm gives 120/200 = 0.6.
        double webR = g.WWeb / t / 200.0;
        double flR = g.HasLips ? (rwWeb.RI >= 1 ? 90.0 : 60.0) : 40.0;
        double flange = g.WFlange / t / flR;
        // Without lips lipR is 0, so it never governs the maximum.
        double lipR = g.HasLips ? g.WLip / t / 40.0 : 0.0;
        double ratio = Math.Max(webR, Math.Max(flange, lipR));
        var steps = new List<string> { "Web without intermediate stiffeners (Table 17.2): h/t = " + DesignFormat.Num(g.WWeb / t, 4) + " ≤ 200 → " + DesignFormat.Num(webR, 3) };
        steps.Add(g.HasLips
            ? $"Flange with a simple lip (Table 17.1): b/t = {DesignFormat.Num(g.WFlange / t, 4)} ≤ {DesignFormat.Num(flR, 4)} ({(rwWeb.RI >= 1 ? "Is ≥ Ia: 90" : "Is < Ia at Fy: 60")}) → {DesignFormat.Num(flange, 3)}"
            : "Unstiffened flange (Table 17.1): C/t = " + DesignFormat.Num(g.WFlange / t, 4) + " ≤ 40 → " + DesignFormat.Num(flange, 3));
        if (g.HasLips) steps.Add("Lip (unstiffened element, Table 17.1): d/t = " + DesignFormat.Num(g.WLip / t, 4) + " ≤ 40 → " + DesignFormat.Num(lipR, 3));
        // Thin material is reported as a step and, in the returned check, forces the ratio to at
        // least 1.01, so it exceeds 1.0 whatever the width ratios are.
        if (t < 1.25) steps.Add("Thickness t = " + DesignFormat.Num(t, 4) + " mm < 1.25 mm (§17.3 minimum for load-carrying members).");
        return new DesignCheck { Name = "Width-thickness limits", Clause = Cl("§17.5, Tables 17.1, 17.2"),
            Demand = "largest ratio " + DesignFormat.Num(ratio, 3) + " of its limit", Capacity = "1.0", Ratio = Math.Max(ratio, t < 1.25 ? 1.01 : 0), Steps = steps };
    }

    // Compression Pn = Fcr·Ae (§17.8.2 + §5.3 + §17.9)
    private CapacityResult Compression(MemberContext c, ColdFormedGeometry g, double Fy, double E)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        double A = g.A;
        // G = E/(2·(1 + 0.3)) = E/2.6, for example 76923 MPa for E = 200000 MPa.
        double G = E / (2.0 * (1.0 + Mu));
        double rx = Math.Sqrt(g.Ix / A), ry = Math.Sqrt(g.Iy / A);
        // Lb is floored at 1e-9 mm so σt stays finite when no unbraced length is set; the same Lb
        // serves as the torsional length KtLt.
        double KxLx = c.KLx, KyLy = c.KLy, Lt = Math.Max(c.Lb, 1e-9);
        // ro is the polar radius of gyration about the shear centre; with xo = 0 it reduces to
        // √(rx² + ry²).
        double ro = Math.Sqrt(rx * rx + ry * ry + g.Xo * g.Xo);
        // torsional buckling stress σt = [G·J + π²·E·Cw/(KtLt)²]/(A·ro²), KtLt = Lb
        double st = (G * g.J + Math.PI * Math.PI * E * g.Cw / (Lt * Lt)) / (A * ro * ro);

        double Fe; string mode;
        if (!g.IsZ)
        {
            double sex = Math.PI * Math.PI * E / Math.Pow(KxLx / rx, 2);
            // For two sections, CfBuiltUp supplies the modified slenderness and appends its own
            // lines to steps, so they appear before the radii lines added next.
            double Kay = g.IsDouble ? CfBuiltUp.ModifiedY(c, g, KyLy / ry, true, steps) : KyLy / ry;   // back to back: modified slenderness (Lc/r)m about y
            double sey = Math.PI * Math.PI * E / Math.Pow(Kay, 2);
            double beta = 1 - Math.Pow(g.Xo / ro, 2);               // xo = 0 → β = 1
            // This is the smaller root of the flexural-torsional quadratic. With β = 1 it becomes
            // (a + b − |a − b|)/2 = min(σex, σt), so a section with xo = 0 falls back to the lower
            // of flexural buckling about x and torsional buckling.
            double fet = (sex + st - Math.Sqrt(Math.Pow(sex + st, 2) - 4 * beta * sex * st)) / (2 * beta);
            steps.Add($"rx = {DesignFormat.Mm(rx)}, ry = {DesignFormat.Mm(ry)}, xo = {DesignFormat.Mm(Math.Abs(g.Xo))}, ro = √(rx² + ry² + xo²) = {DesignFormat.Mm(ro)}");
            steps.Add($"σex = π²E/(KxLx/rx)² = {DesignFormat.Stress(sex)};  σey = π²E/(KyLy/ry)² = {DesignFormat.Stress(sey)};  σt = [G·J + π²·E·Cw/(KtLt)²]/(A·ro²) = {DesignFormat.Stress(st)} (KtLt = Lb)");
            steps.Add($"β = 1 − (xo/ro)² = {DesignFormat.Num(beta, 4)};  Fe,FT = [(σex + σt) − √((σex + σt)² − 4β·σex·σt)]/(2β) = {DesignFormat.Stress(fet)} (§5.4)");
            // Fe is the lower of flexural buckling about y and the coupled value, and the mode
            // text follows whichever is lower. For double sections fet equals min(σex, σt), so sex
            // > fet identifies torsion.
            Fe = Math.Min(sey, fet);
            mode = sey <= fet ? "flexural buckling about y"
                   : (g.IsDouble && sex > fet) ? "torsional buckling" : (g.IsDouble ? "flexural buckling about x" : "flexural-torsional buckling");
        }
        else
        {
            // point-symmetric Z: flexural buckling about the principal axes, or torsional buckling
            g.Principal(out double I1, out double I2);
            // Principal gives the principal moments of inertia of the Z, whose geometric axes are
            // not principal when Ixy ≠ 0; KxLx is paired with I1 and KyLy with I2.
            double r1 = Math.Sqrt(I1 / A), r2 = Math.Sqrt(I2 / A);
            double s1 = Math.PI * Math.PI * E / Math.Pow(KxLx / r1, 2);
            double s2 = Math.PI * Math.PI * E / Math.Pow(KyLy / r2, 2);
            steps.Add($"Principal axes (Ixy = {DesignFormat.Mm4(g.Ixy)}): I1 = {DesignFormat.Mm4(I1)}, I2 = {DesignFormat.Mm4(I2)}, r1 = {DesignFormat.Mm(r1)}, r2 = {DesignFormat.Mm(r2)}");
            steps.Add($"σe1 = {DesignFormat.Stress(s1)}, σe2 = {DesignFormat.Stress(s2)}, torsional σt = {DesignFormat.Stress(st)} (ro = {DesignFormat.Mm(ro)}, KtLt = Lb)");
            Fe = Math.Min(Math.Min(s1, s2), st);
            // The mode label is chosen by exact equality, so a tie between σt and a flexural value
            // is reported as torsional buckling.
            mode = (Fe == st) ? "torsional buckling" : "flexural buckling";
        }

        double lam = Math.Sqrt(Fy / Fe);
        // Example: Fy = 350 MPa and Fe = 700 MPa give λc = 0.707, λc^1.5 = 0.595 and Fcr = (1 −
        // 0.207) × 350 = 277.6 MPa. At λc = 1.5 the two branches give 0.361Fy and 0.360Fy, so the
        // switch is nearly continuous.
        double Fcr = lam <= 1.5 ? (1 - 0.348 * Math.Pow(lam, 1.5)) * Fy : 0.81 * Fy / (lam * lam);
        steps.Add($"Fe = {DesignFormat.Stress(Fe)} ({mode}); λc = √(Fy/Fe) = {DesignFormat.Num(lam, 3)} → Fcr = " + (lam <= 1.5 ? "(1 − 0.348·λc^1.5)·Fy" : "0.81·Fy/λc²") + $" = {DesignFormat.Stress(Fcr)} (Eq. {(lam <= 1.5 ? "5.2" : "5.3")})");

        // effective area at f = Fcr
        var eff = EcpEffectiveWidth.Compute(g, E, Fcr, 0, 1);
        steps.Add("Effective widths at f = Fcr = " + DesignFormat.Stress(Fcr) + " (§17.9, uniform compression):");
        foreach (string s in eff.Steps) steps.Add("  " + s);
        // An empty step list from the effective-width routine is read as every element being fully
        // effective.
        if (eff.Steps.Count == 0) steps.Add("  all elements are fully effective");
        double Ae = eff.Area;
        double Pn = Fcr * Ae;                           // Eq. 17.22
        double cap = Cap(0.9, 1.67, Pn);                // §17.8.2 + §5.3
        // The reported loss g.A − Ae is the sum of (b − be)·t over the reduced elements.
        steps.Add($"Ae = A − Σ(b − be)·t = {DesignFormat.Num(g.A, 4)} − {DesignFormat.Num(g.A - Ae, 4)} = {DesignFormat.Mm2(Ae)};  Pn = Fcr·Ae = {DesignFormat.Num(Fcr, 4)} × {DesignFormat.Num(Ae, 4)} = {c.F.Force(Pn)}; {Avail("P", 0.9, 1.67, "Pn", cap, c.F, false)}");
        return new CapacityResult(cap, Cl("§17.8.2, §5.3, §17.9"), steps);
    }

    /// <summary>
    /// Maps the elastic lateral-torsional stress to Fn. The branches meet almost continuously: at
    /// 2.78Fy the middle formula gives about 1.0001Fy, and at 0.56Fy about 0.56Fy. Example: Fy =
    /// 350 MPa and Fcre = 500 MPa give 388.9 × (1 − 0.194) = 313.3 MPa.
    /// </summary>
    private static double FnLtb(double Fcre, double Fy)
    {
        if (Fcre >= 2.78 * Fy) return Fy;
        if (Fcre > 0.56 * Fy) return 10.0 / 9.0 * Fy * (1.0 - 10.0 * Fy / (36.0 * Fcre));   // Eq. 17.8
        return Fcre;                                                                       // Eq. 17.9
    }

    // the FLTB-vs-Fy statement (Eq. 17.7-17.9) for a given FLTB value
    private static string FnText(double Fcre, double Fy, double Fn, string eq)
        => (Fcre >= 2.78 * Fy ? "FLTB ≥ 2.78Fy: Fn = Fy" : Fcre > 0.56 * Fy ? "0.56Fy < FLTB < 2.78Fy: Fn = (10/9)·Fy·[1 − 10Fy/(36·FLTB)]" : "FLTB ≤ 0.56Fy: Fn = FLTB")
           + $" = {DesignFormat.Stress(Fn)} ({eq})";

    // Bending about the major axis: §17.8.3.2.1 (C: Cb·ro·A·√(Fey·Ft)/Sf) or §17.8.3.2.3 (point-symmetric Z:
    // Cb·π²E·d·Iyc/(2·Sf·(KyLy)²)), Fn limited to Fy; unbraced length Lb
    private CapacityResult FlexureMajor(MemberContext c, ColdFormedGeometry g, MemberForces f, double Fy, double E)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        double S = g.Sx, A = g.A;
        double G = E / (2.0 * (1.0 + Mu));
        // Cb comes from the context for this member's moment diagram, and c.CbNote explains its
        // source in the step text.
        double Cb = c.CbFor(f);
        // The single Lb serves as both KyLy and KtLt, floored as in Compression to avoid division
        // by zero.
        double L = Math.Max(c.Lb, 1e-9);

        double Fcre;
        if (!g.IsZ)
        {
            double rx = Math.Sqrt(g.Ix / A), ry = Math.Sqrt(g.Iy / A), ro = Math.Sqrt(rx * rx + ry * ry + g.Xo * g.Xo);
            double Fey = Math.PI * Math.PI * E / Math.Pow(L / ry, 2);
            double Ft = (G * g.J + Math.PI * Math.PI * E * g.Cw / (L * L)) / (A * ro * ro);
            // Sf here is the gross table modulus Sx, and Fcre grows linearly with Cb.
            Fcre = Cb * ro * A * Math.Sqrt(Fey * Ft) / S;                                   // Eq. 17.10
            steps.Add($"Lateral-torsional buckling (§17.8.3.2.1, bending about the axis of symmetry): Fey = π²E/(KyLy/ry)² = {DesignFormat.Stress(Fey)}, Ft = [G·J + π²·E·Cw/(KtLt)²]/(A·ro²) = {DesignFormat.Stress(Ft)} (KyLy = KtLt = Lb = {DesignFormat.Mm(L)})");
            steps.Add($"FLTB = Cb·ro·A·√(Fey·Ft)/Sf = {DesignFormat.Num(Cb, 4)} × {DesignFormat.Num(ro, 4)} × {DesignFormat.Num(A, 4)} × √({DesignFormat.Num(Fey, 4)} × {DesignFormat.Num(Ft, 4)}) / {DesignFormat.Num(S, 4)} = {DesignFormat.Stress(Fcre)} (Eq. 17.10; Cb{c.CbNote})");
        }
        else
        {
            // Eq. 17.14: FLTB = Cb·π²·E·d·Iyc/(2·Sf·(KyLy)²), d = section height, Iyc = Iy/2 (compression flange)
            double Iyc = g.Iy / 2.0;
            // Point-symmetric Z formula with d = H and Iyc = Iy/2, so Fcre falls with 1/Lb².
            Fcre = Cb * Math.PI * Math.PI * E * g.H * Iyc / (2.0 * S * L * L);
            steps.Add($"Lateral-torsional buckling (§17.8.3.2.3, point-symmetric Z): FLTB = Cb·π²·E·d·Iyc/[2·Sf·(KyLy)²] = {DesignFormat.Num(Cb, 4)} × π² × {DesignFormat.Num(E, 4)} × {DesignFormat.Num(g.H, 4)} × {DesignFormat.Num(Iyc, 4)} / (2 × {DesignFormat.Num(S, 4)} × {DesignFormat.Num(L, 4)}²) = {DesignFormat.Stress(Fcre)} (Eq. 17.14)");
        }
        // The Min with Fy clips the middle branch of FnLtb, which reaches about 1.0001Fy just
        // below 2.78Fy.
        double Fn = Math.Min(FnLtb(Fcre, Fy), Fy);
        steps.Add(FnText(Fcre, Fy, Fn, "Eq. 17.7 to 17.9"));

        // §17.9: effective section at Fy (Mye) and at Fn (Mcre)
        var effY = EcpEffectiveWidth.Compute(g, E, Fy, 1, 1);
        var effN = EcpEffectiveWidth.Compute(g, E, Fn, 1, 1);
        double Mye = effY.S * Fy;                 // Eq. 17.5 (Se at Fy)
        double Mcre = effN.S * Fn;                // Eq. 17.6 (Se at f = Fn ≤ Fy)
        // Example: effY.S = 20000 mm³ at Fy = 350 MPa gives Mye = 7.0e6 N·mm; effN.S = 21000 mm³
        // at Fn = 300 MPa gives Mcre = 6.3e6 N·mm, so Mn = 6.3e6 N·mm.
        double Mn = Math.Min(Mye, Mcre);          // Mne = min(Mye, Mcre)
        steps.Add("Effective section at the extreme fibre stress Fn = " + DesignFormat.Stress(Fn) + " (§17.9):");
        foreach (string s in effN.Steps) steps.Add("  " + s);
        steps.Add($"Mye = Se·Fy = {DesignFormat.Num(effY.S, 4)} × {DesignFormat.Num(Fy, 4)} = {c.F.Moment(Mye)} (Se at Fy, Eq. 17.5);  Mcre = Se·Fn = {DesignFormat.Num(effN.S, 4)} × {DesignFormat.Num(Fn, 4)} = {c.F.Moment(Mcre)} (Eq. 17.6);  Mne = min(Mye, Mcre) = {c.F.Moment(Mn)}");
        double cap = Cap(0.9, 1.67, Mn);                // §17.8.1
        steps.Add(Avail("M", 0.9, 1.67, "Mne", cap, c.F, true));
        return new CapacityResult(cap, Cl("§17.8.3, §17.9"), steps);
    }

    // Bending about the minor axis: two C back to back (doubly symmetric, no lateral-torsional buckling)
    // Mn = Se·Fy (§17.8.3.1); a C: both senses by Eq. 17.13 (CTF = 1), the weaker governs;
    // a Z: Fn = Fy (no lateral-torsional buckling about the minor axis).
    private CapacityResult FlexureMinor(MemberContext cmaj, MemberContext c, ColdFormedGeometry g, double Fy, double E)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        // The double section returns early with Fn = Fy, case argument 2 and a single sense, so
        // none of the single-C stresses below are computed for it.
        if (g.IsDouble)   // two sections back to back: doubly symmetric I about the minor axis → no LTB → Mn = Se·Fy (§17.8.3.1)
        {
            var eff0 = EcpEffectiveWidth.Compute(g, E, Fy, 2, 1);
            double Mn0 = eff0.S * Fy;
            double cap0 = Cap(0.9, 1.67, Mn0);
            steps.Add("Two C back to back, minor axis: doubly symmetric section, no lateral-torsional buckling – Fn = Fy; the C on the compression side has its flange tips most compressed.");
            steps.Add("Effective section at Fy (§17.9):");
            foreach (string s2 in eff0.Steps) steps.Add("  " + s2);
            steps.Add($"Mne = Se·Fy = {DesignFormat.Num(eff0.S, 4)} × {DesignFormat.Num(Fy, 4)} = {c.F.Moment(Mn0)} (Eq. 17.5)");
            steps.Add(Avail("M", 0.9, 1.67, "Mne", cap0, c.F, true));
            return new CapacityResult(cap0, Cl("§17.8.3.1, §17.9 (minor axis)"), steps);
        }
        // Mnbest starts at double.MaxValue so the first sense always replaces it. Each sense that
        // gives a lower moment rebuilds steps from scratch, so only the governing sense's steps
        // remain.
        double Mnbest = double.MaxValue;
        double A = g.A, G = E / (2.0 * (1.0 + Mu));
        double rx = Math.Sqrt(g.Ix / A), ry = Math.Sqrt(g.Iy / A), ro = Math.Sqrt(rx * rx + ry * ry + g.Xo * g.Xo);
        double L = Math.Max(c.Lb, 1e-9);
        // cyc and txr both come from CentreLine, so they share its x origin and can be subtracted
        // directly.
        double cyc = Centroid(g);
        double txr = TipX(g);
        // A Z runs a single pass with Fn = Fy, while a C runs both senses.
        for (int si = 0; si < (g.IsZ ? 1 : 2); si++)    // Z: single sense, Fn = Fy
        {
            int sense = si == 0 ? +1 : -1;               // +1: compression at the flange tips, -1: at the web
            // dist adds t/2 to reach the outer face: sense +1 measures from the centroid to the
            // outermost tip centre line, and sense −1 from the centroid to x = −t/2.
            double dist = sense > 0 ? txr + g.T / 2.0 - cyc : cyc + g.T / 2.0;   // centroid to the compressed extreme fibre
            // Sx here is the minor-axis elastic modulus Iy/dist for the compressed fibre, used as
            // Sf in Eq. 17.13.
            double Sx = g.Iy / dist;
            double Fn;
            string text;
            if (g.IsZ)
            {
                Fn = Fy;
                text = "Z section: no lateral-torsional buckling about the minor axis (laterally restrained), Fn = Fy";
            }
            else
            {
                // Fex uses the major-axis KLx from cmaj, while L comes from the minor-axis context
                // c.
                double Fex = Math.PI * Math.PI * E / Math.Pow(cmaj.KLx / rx, 2);
                double Ft = (G * g.J + Math.PI * Math.PI * E * g.Cw / (L * L)) / (A * ro * ro);
                // Subtracting Xo shifts the centroid-based value of J to the shear centre.
                double j = J(g) - g.Xo;
                // Cs = −sense sets the sign of both the leading factor and the root term in Eq.
                // 17.13.
                double cs = -sense;
                double Fcre = cs * A * Fex / Sx * (j + cs * Math.Sqrt(j * j + ro * ro * (Ft / Fex)));   // Eq. 17.13 (CTF = 1)
                // A non-positive Fcre is replaced by infinity, so FnLtb returns Fy for that sense.
                if (Fcre <= 0) Fcre = double.PositiveInfinity;
                Fn = Math.Min(FnLtb(Fcre, Fy), Fy);
                text = $"Compression at the {(sense > 0 ? "flange tips" : "web")} (Cs = {DesignFormat.Num(cs, 4)}): Fex = π²E/(KxLx/rx)² = {DesignFormat.Stress(Fex)}, Ft = {DesignFormat.Stress(Ft)}, " +
                       $"j = {DesignFormat.Num(j, 4)} mm, Sf = Iy/{DesignFormat.Mm(dist)} = {DesignFormat.Mm3(Sx)}; " +
                       $"FLTB = Cs·A·Fex/(CTF·Sf)·[j + Cs·√(j² + ro²·Ft/Fex)] = {DesignFormat.Stress(Fcre)} (Eq. 17.13, CTF = 1); " + FnText(Fcre, Fy, Fn, "Eq. 17.7 to 17.9");
            }
            var eff = EcpEffectiveWidth.Compute(g, E, Fn, 2, sense);
            var effY = EcpEffectiveWidth.Compute(g, E, Fy, 2, sense);
            // Mn takes the smaller of Se·Fn and Se·Fy, mirroring Mcre and Mye of the major axis.
            double Mn = Math.Min(eff.S * Fn, effY.S * Fy);
            var segs = new List<string> { text, "  Effective section at Fn = " + DesignFormat.Stress(Fn) + " (§17.9):" };
            foreach (string s in eff.Steps) segs.Add("  " + s);
            segs.Add($"  Mne = Se·Fn = {DesignFormat.Num(eff.S, 4)} × {DesignFormat.Num(Fn, 4)} = {c.F.Moment(eff.S * Fn)} (≤ Se·Fy at Fy)  → Mne = {c.F.Moment(Mn)}");
            if (Mn < Mnbest) { Mnbest = Mn; steps.Clear(); steps.Add("Units: N, mm, MPa"); steps.AddRange(segs); }
        }
        // Inserted at index 1, just after the units line left by the governing sense.
        if (!g.IsZ) steps.Insert(1, "Bending about the minor axis (§17.8.3.2.2): both senses are evaluated, the weaker governs.");
        double cap = Cap(0.9, 1.67, Mnbest);                  // §17.8.1
        steps.Add(Avail("M", 0.9, 1.67, "Mne", cap, c.F, true));
        return new CapacityResult(cap, Cl("§17.8.3.2.2, §17.9 (minor axis)"), steps);
    }

    // x of the centroid of the centre line (length-weighted)
    private static double Centroid(ColdFormedGeometry g)
    {
        // Each segment adds its length and its length times midpoint x, so the quotient is the
        // centroid x of a uniform-thickness centre line. A polyline with fewer than two points
        // gives 0/0, which is NaN.
        var poly = g.CentreLine();
        double A = 0, xi = 0;
        for (int i = 0; i < poly.Count - 1; i++) { double l = Math.Sqrt(Math.Pow(poly[i + 1][0] - poly[i][0], 2) + Math.Pow(poly[i + 1][1] - poly[i][1], 2)); A += l; xi += l * (poly[i][0] + poly[i + 1][0]) / 2; }
        return xi / A;
    }

    // j of Eq. 17.13: ∫x·(x² + y²)dA / (2·Iy) about the centroid, by Simpson's rule on each segment of the centre line
    private static double J(ColdFormedGeometry g)
    {
        var poly = g.CentreLine();
        double A = 0, xi = 0, yi = 0;
        for (int i = 0; i < poly.Count - 1; i++)
        {
            double L = Math.Sqrt(Math.Pow(poly[i + 1][0] - poly[i][0], 2) + Math.Pow(poly[i + 1][1] - poly[i][1], 2));
            A += L; xi += L * (poly[i][0] + poly[i + 1][0]) / 2; yi += L * (poly[i][1] + poly[i + 1][1]) / 2;
        }
        // The first pass recomputes the centroid in both x and y, so J does not depend on
        // Centroid.
        double cx = xi / A, cy = yi / A;
        double num = 0, iy = 0;
        for (int i = 0; i < poly.Count - 1; i++)
        {
            double L = Math.Sqrt(Math.Pow(poly[i + 1][0] - poly[i][0], 2) + Math.Pow(poly[i + 1][1] - poly[i][1], 2));
            double x1 = poly[i][0] - cx, y1 = poly[i][1] - cy, x2 = poly[i + 1][0] - cx, y2 = poly[i + 1][1] - cy;
            double xm = (x1 + x2) / 2, ym = (y1 + y2) / 2;
            // Along a straight segment x and y are linear in arc length, so x³ + x·y² is cubic and
            // x² is quadratic; Simpson's rule with the end points and the midpoint integrates both
            // exactly.
            num += L * (F3(x1, y1) + 4 * F3(xm, ym) + F3(x2, y2)) / 6;
            iy += L * (x1 * x1 + 4 * xm * xm + x2 * x2) / 6;
        }
        // The thickness cancels between num and iy, so the segment lengths alone are enough.
        return num / (2 * iy);
    }

    /// <summary>
    /// F3 is x·(x² + y²), the integrand of j.
    /// </summary>
    private static double F3(double x, double y) => x * x * x + x * y * y;

    private static double TipX(ColdFormedGeometry g)
    {
        // Starting at MinValue lets any point replace it; an empty centre line would return
        // double.MinValue.
        double txr = double.MinValue;
        foreach (var p in g.CentreLine()) txr = Math.Max(txr, p[0]);
        return txr;
    }

    // amplified moment Mr = B1·M and its flexure check
    private double Amplified(List<DesignCheck> list, MemberContext c, MemberForces f, CapacityResult cap, double Pu, double I, string name)
    {
        // With no moment about this axis, no check is added and 0 is returned, which the
        // interaction reads as no moment.
        double max = f.MaxAbsM;
        if (max <= 0) return 0;
        // Pu is scaled by Alpha before B1, so in ASD the compression is multiplied by 1.6 inside
        // the amplifier.
        var b1 = DesignEngine.B1(c, f, c.E * I, Alpha * Pu);
        double mr = f.AmplifiedMax(b1.B1);
        // Copies the capacity steps, so the added B1 line does not alter cap.Steps.
        var steps = new List<string>(cap.Steps);
        // When the context reports P-δ in the analysis, the recorded text states B1 = 1; with no
        // compression no B1 line is written.
        if (Pu > 0 && c.Dam) steps.Add("B1 = 1 (P-δ included in the analysis)");
        else if (Pu > 0) steps.Add(!double.IsInfinity(b1.B1)
            ? $"B1 = Cm/(1 − αP̄/Pe1) = {DesignFormat.Num(b1.Cm, 4)} / (1 − {(_asd ? "1.6 × " : "")}{DesignFormat.Num(Pu, 4)} / {DesignFormat.Num(b1.Pe1, 4)}) = {DesignFormat.Num(b1.B1, 4)} (Pe1 = π²EI/L²) → Mr = {c.F.Moment(mr)}"
            : "P ≥ Pe1 = " + c.F.Force(b1.Pe1) + ": the member buckles about this axis.");
        // The ratio is the amplified moment over the capacity from FlexureMajor or FlexureMinor.
        list.Add(new DesignCheck { Name = name, Clause = cap.Clause, Demand = c.F.Moment(mr), Capacity = c.F.Moment(cap.Value), Ratio = mr / cap.Value, Steps = steps });
        return mr;
    }

    // ECP §7.3.1 shear buckling coefficient for a plate without stiffeners:
    //   ht = h/t ≤ 1.1·√(kv·E/Fy):                 Cv = 1               (yielding)
    //   ≤ 1.37·√(kv·E/Fy):                         Cv = 1.1·√(kv·E/Fy)/ht (inelastic range)
    //   > the above:                               Cv = 1.51·kv·E/(ht²·Fy) (elastic range)
    private static double Cv2(double ht, double kv, double E, double Fy)
    {
        // Example: kv = 5.34, E = 200000 MPa and Fy = 350 MPa give lim = 55.24, so the limits are
        // 60.8 and 75.7. h/t = 100 is elastic, with Cv = 1.51 × 5.34 × 200000/(100² × 350) =
        // 0.461.
        double lim = Math.Sqrt(kv * E / Fy);
        if (ht <= 1.1 * lim) return 1.0;
        // At ht = 1.37·lim the two branches give 0.803 and 0.805, so Cv is nearly continuous
        // there.
        if (ht <= 1.37 * lim) return 1.1 * lim / ht;
        return 1.51 * kv * E / (ht * ht * Fy);
    }

    // shear (§17.11, §7.3.1): Vn = 0.6·Fy·Aw·Cv with kv = 5.34 for the webs and kv = 1.2 for the flanges,
    // no transverse stiffeners
    private CapacityResult Shear(MemberContext c, ColdFormedGeometry g, double Fy, double E, bool minor)
    {
        var steps = new List<string> { "Units: N, mm, MPa" };
        double h = minor ? g.WFlange : g.WWeb, t = g.T;
        // g.Parts counts the C sections; minor-axis shear takes two flanges per section and
        // major-axis shear one web per section.
        double n = (minor ? 2 : 1) * g.Parts;        // number of shear elements (two flanges per section, one web)
        double kv = minor ? 1.2 : 5.34;
        double ht = h / t;
        double Cv = Cv2(ht, kv, E, Fy);              // ECP §7.3.1
        double area = n * h * t;
        // Example: a single web with h = 100 mm, t = 2 mm and Fy = 350 MPa has h/t = 50 ≤ 60.8, so
        // Cv = 1, Vn = 0.6 × 350 × 200 = 42000 N and the LRFD capacity is 37800 N.
        double Vn = 0.6 * Fy * area * Cv;
        double cap = Cap(0.9, 1.67, Vn);             // §17.11
        steps.Add(minor
            ? "Shear across the flanges (" + (g.IsDouble ? "the four" : "the two") + " flanges as shear elements, kv = 1.2): h = flat flange width = " + DesignFormat.Mm(h)
            : (g.IsDouble ? "Two webs: h = flat depth = " + DesignFormat.Mm(h) + ", kv = 5.34 (no transverse stiffeners)" : "Web: h = flat depth = " + DesignFormat.Mm(h) + ", kv = 5.34 (no transverse stiffeners)"));
        steps.Add($"h/t = {DesignFormat.Num(ht, 4)}, Cv = {DesignFormat.Num(Cv, 3)} (§7.3.1);  Vn = 0.6·Fy·Aw·Cv = 0.6 × {DesignFormat.Num(Fy, 4)} × {DesignFormat.Num(n, 4)}·{DesignFormat.Num(h, 4)}·{DesignFormat.Num(t, 4)} × {DesignFormat.Num(Cv, 3)} = {c.F.Force(Vn)}; {Avail("V", 0.9, 1.67, "Vn", cap, c.F, false)}");
        return new CapacityResult(cap, Cl("§17.11, §7.3.1" + (minor ? " (flanges)" : "")), steps);
    }

}
