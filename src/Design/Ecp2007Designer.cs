/*
 * Runs the LRFD member checks of the Egyptian steel code for one member under one load combination
 * and gathers reportable DesignCheck entries. Supports rejects unusable setups, Check runs the
 * checks in a fixed order (tension, compression, slenderness, connector spacing, then flexure and
 * shear about both axes, torsion and the axial–flexure interaction), and Finish adds section data
 * and notes once per member. The capacity helpers (Compression, Flexure and its shape-specific
 * routines, Shear) each return a design value, a clause and the text lines behind it. Stresses are
 * handled in MPa throughout; the code's own constants are in t/cm² and pass through K wherever a
 * limit or coefficient from the code is applied. The check for the second bending axis reuses the
 * same routines on the contexts returned by Other().
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// ECP 205-2007 — Egyptian Code for Steel Construction (LRFD). Stresses are worked in MPa; the
/// constants of the code's equations are in t/cm² and are converted with K (1 t/cm² = 100 MPa).
/// </summary>
public sealed class Ecp2007Designer : IMemberDesigner
{
    /// <summary>
    /// Dividing a stress in MPa by K gives t/cm² for the code's √Fy limits, and multiplying a t/cm²
    /// constant by K gives MPa; for example Fy = 240 MPa becomes 2.4 t/cm² and √Fy = 1.549.
    /// </summary>
    private const double K = 100.0;          // MPa per t/cm²
    /// <summary>
    /// Resistance factors: gross yielding, net fracture, compression, bending and shear. Torsion
    /// reuses PhiV. The step texts repeat these values as literals, so any change here must also be
    /// made in those strings.
    /// </summary>
    private const double PhiTy = 0.85, PhiTr = 0.70, PhiC = 0.80, PhiB = 0.85, PhiV = 0.85;
    /// <summary>
    /// Edition label that Cl puts in front of every clause and that the notes quote.
    /// </summary>
    private const string Ed = "ECP 205-2007";

    /// <summary>
    /// Name of the code as shown to the user.
    /// </summary>
    public string Code => Ed + " (LRFD)";

    /// <summary>
    /// Every clause reference is built here, so the edition label appears on each check.
    /// </summary>
    private static string Cl(string s) => $"{Ed} {s}";
    // Code strings are t/cm²: 1 t/cm² = 100 MPa
    private static string St(double mpa) => $"{DesignFormat.Num(mpa, 4)} MPa ({DesignFormat.Num(mpa / K, 3)} t/cm²)";
    /// <summary>
    /// Formats a width-to-thickness limit as the constant over √Fy and its value; for example 33
    /// with √2.4 prints "33/√Fy = 21.3".
    /// </summary>
    private static string Lim(double c, double fyt, double value) => $"{DesignFormat.Num(c, 4)}/√Fy = {DesignFormat.Num(value, 4)}";

    /// <summary>
    /// Called before Check. When it returns false, reason holds the text shown to the user; when it
    /// returns true, reason is empty.
    /// </summary>
    public bool Supports(MemberContext c, out string reason)
    {
        reason = "";
        // Every capacity below scales with Fy or Fu, and tension fracture needs Fu, so a material
        // without both values positive cannot be designed.
        if (SteelMaterial.Of(c.Material).Fy <= 0.0 || SteelMaterial.Of(c.Material).Fu <= 0.0) { reason = "Steel material needs Fy and Fu."; return false; }
        // The resistance factors here are LRFD factors, so a model set to allowable-stress design
        // is refused rather than checked.
        if (c.Model.SteelMethod == SteelDesignMethod.Asd)
        {
            reason = $"{Ed} is an LRFD code: choose it with LRFD in Design → Codes.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the checks in a fixed order. c and f belong to the strong bending axis, and
    /// c.Other() and f.Other() supply the second axis. Truss members stop after the axial,
    /// slenderness and connector checks.
    /// </summary>
    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        ShapeData S = c.S;
        double Fy = SteelMaterial.Of(c.Material).Fy, Fu = SteelMaterial.Of(c.Material).Fu;
        // A member counts as a truss only when its kind is Truss and it is a LineElement; only
        // those skip bending, shear, torsion and interaction.
        bool truss = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        var list = new List<DesignCheck>();

        // Axial forces are handled as positive magnitudes: a value of zero means this combination
        // causes no tension (or, below, no compression).
        double Tu = f.MaxTension;
        // Gross yielding, 0.85·Fy·A. With Fy = 240 MPa and A = 1000 mm² this gives 204,000 N, i.e.
        // 204 kN.
        double tyield = PhiTy * Fy * S.A;
        // Net fracture, 0.70·Fu·Ae. With Fu = 360 MPa and Ae = 850 mm² this gives 214.2 kN, so in
        // this example yielding (204 kN) governs.
        double ttens = PhiTr * Fu * c.Ae;
        // Computed even when there is no tension, because the slenderness exemption and the
        // tension branch of the interaction both divide by it.
        double phiPt = Math.Min(tyield, ttens);
        if (Tu > 0)
            list.Add(new DesignCheck
            {
                Name = "Tension", Clause = Cl("§3.1.1"),
                Demand = c.F.Force(Tu), Capacity = c.F.Force(phiPt), Ratio = Tu / phiPt,
                Steps = new List<string>
                {
                    $"Yielding of the gross section: φPn = 0.85·Fy·Ag = 0.85 × {DesignFormat.Num(Fy, 4)} × {DesignFormat.Num(S.A, 4)} = {c.F.Force(tyield)} (Eq. 3.1)",
                    $"Fracture of the net section: {c.AeText}; φPn = 0.70·Fu·Ae = 0.70 × {DesignFormat.Num(Fu, 4)} × {DesignFormat.Num(c.Ae, 4)} = {c.F.Force(ttens)} (Eq. 3.2)"
                }
            });

        // The compression capacity is always computed, because Slenderness uses pc.Value for its
        // Pu/φPn < 0.2 exemption even when the check itself is skipped.
        double Pu = f.MaxCompression;
        CapacityResult pc = Compression(c, Fy);
        if (Pu > 0) list.Add(new DesignCheck { Name = "Compression", Clause = pc.Clause, Demand = c.F.Force(Pu), Capacity = c.F.Force(pc.Value), Ratio = Pu / pc.Value, Steps = pc.Steps });

        // Needs both axial capacities, so it must run after they are computed.
        Slenderness(list, c, truss, Tu, Pu, pc.Value, phiPt);
        // Only two-piece sections carrying axial force get the connector-spacing check; the flags
        // tell it which limits to apply.
        if (S.Parts > 1 && (Pu > 0 || Tu > 0)) list.Add(ConnectorSpacing(c, Pu > 0, Tu > 0));
        // Truss members carry axial force only, so bending, shear, torsion and interaction are
        // skipped for them.
        if (truss) return list;

        // The second-axis context and forces let FlexureCheck and ShearCheck run unchanged for the
        // other axis.
        MemberContext c3 = c.Other();
        MemberForces f3 = f.Other();
        // strong axis (Mu₂) is major-axis bending: Chapter 5 (LTB); weak axis (Mu₃): minor-axis bending, compact/noncompact/slender flanges (§5.1.3.1)
        FlexureCheck(list, c, f, Fy, Pu, out double Mu2, out double Mnx);
        // Mu3 and Mny come out as the second-axis demand and capacity that the interaction
        // equation uses.
        FlexureCheck(list, c3, f3, Fy, Pu, out double Mu3, out double Mny);
        // Shear about each axis is added only when that axis carries shear; see ShearCheck.
        ShearCheck(list, c, f, Fy);
        ShearCheck(list, c3, f3, Fy);

        // Largest absolute torque along the member for this combination.
        double torque = f.MaxAbsT;
        // The threshold scales with the strong-axis bending capacity, so numerical noise in the
        // torque is not reported; for example Mnx = 5e8 N·mm gives a threshold of 500.
        if (torque > 1e-6 * Math.Max(1.0, Mnx))
        {
            // k is the St. Venant shear stress produced by a unit torque on this section; term is
            // its formula text for the report.
            double k = S.TorsionStressPerUnit(out string term);
            double vAllow = 0.6 * Fy;           // shear yielding, Eq. 5.22
            // Inverts τ = k·T at the allowed stress. With Fy = 240 MPa, 0.85 × 144 = 122.4 MPa,
            // and with k = 1e-5 per mm³ this gives φTn = 1.224e7 N·mm.
            double phiT = PhiV * vAllow / k;
            list.Add(new DesignCheck
            {
                Name = "Torsion", Clause = Cl("(no torsion clause; τ ≤ 0.6Fy as §5.2.2)"),
                Demand = c.F.Moment(torque), Capacity = c.F.Moment(phiT), Ratio = torque / phiT,
                Steps = new List<string>
                {
                    $"St. Venant torsion: {term}; J = {DesignFormat.Mm4(S.J)}",
                    $"Shear yielding τ ≤ 0.6·Fy (as Eq. 5.22): φTn = 0.85 × 0.6Fy / (τ per unit T) = {c.F.Moment(phiT)}; warping normal stresses not included"
                }
            });
        }

        // Compression takes priority: tension enters the interaction only when the member has no
        // compression in this combination, and its capacity φPt is used in that case.
        double pu = Pu > 0 ? Pu : Tu;
        double pc2 = Pu > 0 ? pc.Value : phiPt;
        // Runs when axial force acts with at least one moment, or when both moments act without
        // axial force. FlexureCheck zeroes Mu when an axis has no moment, so zero really means no
        // bending here.
        if ((pu > 0 && (Mu2 > 0 || Mu3 > 0)) || (Mu2 > 0 && Mu3 > 0))
        {
            // A zero capacity gives a zero bending term rather than a division by zero.
            double a = pu / pc2, bx = Mnx > 0 ? Mu2 / Mnx : 0, by = Mny > 0 ? Mu3 / Mny : 0;
            // Eq. 7.1: Pu/φPn ≥ 0.2: combined = Pu/φPn + (8/9)(Mx/φbMnx + My/φbMny); < 0.2: Pu/(2φPn) + Mx/φbMnx + My/φbMny
            double combined = a >= 0.2 ? a + (8.0 / 9.0) * (bx + by) : a / 2.0 + bx + by;
            string eq = Pu > 0 ? "§7.1" : "§7.3";   // compression / tension
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure",
                Clause = Cl(eq + (a >= 0.2 ? ", Eq. 7.1a" : ", Eq. 7.1b")),
                Demand = $"Pu/φPn = {DesignFormat.Num(a, 3)}, Mux/φMnx = {DesignFormat.Num(bx, 3)}, Muy/φMny = {DesignFormat.Num(by, 3)}",
                Capacity = "1.0", Ratio = combined,
                Steps = new List<string>
                {
                    $"Pu = {c.F.Force(pu)} ({(Pu > 0 ? "compression, φ = 0.80" : (Tu > 0 ? "tension, φ = 0.85 (§7.3)" : "none"))}), φPn = {c.F.Force(pc2)}",
                    $"Mux = {c.F.Moment(Mu2)}, φbMnx = {c.F.Moment(Mnx)};  Muy = {c.F.Moment(Mu3)}, φbMny = {c.F.Moment(Mny)}",
                    a >= 0.2
                        ? $"Pu/φPn ≥ 0.2: Pu/φPn + 8/9·(Mux/φbMnx + Muy/φbMny) = {DesignFormat.Num(a, 3)} + 8/9 × ({DesignFormat.Num(bx, 3)} + {DesignFormat.Num(by, 3)}) = {DesignFormat.Num(combined, 4)}"
                        : $"Pu/φPn < 0.2: Pu/(2φPn) + Mux/φbMnx + Muy/φbMny = {DesignFormat.Num(a / 2.0, 3)} + {DesignFormat.Num(bx, 3)} + {DesignFormat.Num(by, 3)} = {DesignFormat.Num(combined, 4)}",
                    "The largest Pu, Mux and Muy along the member are combined (conservative)."
                }
            });
        }
        // The list can be empty when the combination produces no forces in this member.
        return list;
    }

    /// <summary>
    /// Adds one flexure check for the axis of c and always returns the amplified demand Mu and the
    /// capacity Mc. The capacity is returned even without moment, because Mnx sets the torsion
    /// threshold and both values feed the interaction.
    /// </summary>
    private void FlexureCheck(List<DesignCheck> list, MemberContext c, MemberForces f, double Fy, double Pu, out double Mu, out double Mc)
    {
        ShapeData S = c.S;
        double Muraw = f.MaxAbsM;
        // Cb comes from the context for this axis's moment diagram; Flexure prints it only for
        // major-axis bending.
        double Cb = c.CbFor(f);
        CapacityResult flex = Flexure(c, Fy, Cb);
        B1Factor b1 = DesignEngine.B1(c, f, c.E * S.I, Pu);
        double b1f = b1.B1;
        // The largest moment along the member, amplified by the B1 factor.
        Mu = f.AmplifiedMax(b1f);
        Mc = flex.Value;
        // A copy, so the B1 lines added below belong to this check's steps without changing the
        // list held by flex.
        var steps = new List<string>(flex.Steps);
        // When the analysis already includes P-δ, the report states B1 = 1 instead of printing the
        // formula.
        if (Pu > 0 && c.PDeltaInAnalysis)
            steps.Add("B1 = 1 (the second-order analysis includes P-δ)");
        else if (Pu > 0)
            steps.Add(double.IsInfinity(b1f)
                ? "Pu ≥ Pe1 = " + c.F.Force(b1.Pe1) + ": the member buckles about this axis (B1 → ∞)."
                : $"B1 = Cm/(1 − Pu/Pe1) = {DesignFormat.Num(b1.Cm, 4)} / (1 − {DesignFormat.Num(Pu, 4)} / {DesignFormat.Num(b1.Pe1, 4)}) = {DesignFormat.Num(b1.Cm / (1.0 - Pu / b1.Pe1), 4)}{((b1.Cm / (1.0 - Pu / b1.Pe1)) < 1.0 ? " < 1 → B1 = 1" : "")} (≥ 1, Eq. 2.9; Pe1 = π²EI/(KL)², K = 1, L = {c.F.Length(c.LInPlane)} (Eq. 2.10); " +
                  $"Cm = {(c.Member.DesignCm > 0 ? "given" : "0.6 − 0.4·M1/M2 (Eq. 2.11) or from the moment diagram")}) → Mu = {DesignFormat.Num(b1f, 4)} × {c.F.Moment(Muraw)} = {c.F.Moment(Mu)}");
        // No check is reported for an axis without moment; its capacity is still returned through
        // Mc.
        if (Muraw > 0)
            list.Add(new DesignCheck
            {
                Name = S.Minor ? "Flexure (minor, My)" : "Flexure (major, Mz)",
                Clause = flex.Clause,
                Demand = c.F.Moment(Mu), Capacity = c.F.Moment(flex.Value), Ratio = Mu / flex.Value,
                Steps = steps
            });
        // Forces a zero demand for an unloaded axis, so the interaction condition in Check treats
        // it as absent.
        if (Muraw <= 0) Mu = 0;
    }

    /// <summary>
    /// Adds a shear check for the axis of c only when that axis carries shear.
    /// </summary>
    private void ShearCheck(List<DesignCheck> list, MemberContext c, MemberForces f, double Fy)
    {
        double V = f.MaxAbsV;
        if (V <= 0) return;
        CapacityResult sh = Shear(c, Fy);
        // The label follows the orientation of the context: minor-axis contexts report Vz,
        // major-axis ones Vy.
        list.Add(new DesignCheck { Name = c.S.Minor ? "Shear (Vz)" : "Shear (Vy)", Clause = sh.Clause, Demand = c.F.Force(V), Capacity = c.F.Force(sh.Value), Ratio = V / sh.Value, Steps = sh.Steps });
    }

    /// <summary>
    /// Called once per member after the checks. It appends material and section properties to Info,
    /// and appends code notes to Notes that depend only on the section shape and arrangement.
    /// </summary>
    public void Finish(MemberContext c, MemberDesign d)
    {
        ShapeData S = c.S;
        d.Info.Add($"Fy = {St(SteelMaterial.Of(c.Material).Fy)}, Fu = {St(SteelMaterial.Of(c.Material).Fu)}, E = {DesignFormat.Stress(c.E)}");
        d.Info.Add($"A = {DesignFormat.Mm2(S.A)}, Ix = {DesignFormat.Mm4(S.Ix)}, Iy = {DesignFormat.Mm4(S.Iy)}, Sx = {DesignFormat.Mm3(S.Sx)}, Sy = {DesignFormat.Mm3(S.Sy)}, Zx = {DesignFormat.Mm3(S.Zx)}, Zy = {DesignFormat.Mm3(S.Zy)}, rx = {DesignFormat.Mm(S.Rx)}, ry = {DesignFormat.Mm(S.Ry)}, J = {DesignFormat.Mm4(S.J)}");
        // Only I-shapes and channels have a web height definition that is worth reporting.
        if (S.Shape == SectionShape.WideFlange || S.Shape == SectionShape.Channel)
            d.Info.Add((S.Welded ? "Welded (built-up) section" : "Rolled section") + $": web height {S.HWebDef("dw", false)}");
        d.Info.Add(c.LengthsText);
        // For built-up members the connector count and spacing are repeated here so the notes can
        // be read without the connector check.
        if (S.Parts > 1)
        {
            // The same L/(n + 1) spacing the checks use, so the report and the checks agree.
            double sl = Spacing(c, out int nc);
            string built = S.Built == SectionArrangement.Star ? "Two angles in a star" : $"Two {S.PieceName} back to back";
            d.Info.Add($"{built}, gusset {DesignFormat.Mm(S.Gap)}; one piece: ri = {DesignFormat.Mm(S.Ri)}; {nc} intermediate connector" + (nc == 1 ? "" : "s") +
                       $" (fillers / stitch plates), ℓz = {c.F.Length(sl)}");
            d.Notes.Add($"Built-up member (§4.4): the fillers or stitch plates are taken as batten plates – (KL/r)m = √[(KL/r)² + (1.25·ℓz/ri)²] (Eq. 4.26) about the axis that puts shear into them; component slenderness ℓz/ri ≤ 60 and ≤ 2/3 of the member's (§4.4.1.1), at least three bays (§4.4.1.2), ℓz/ri ≤ 300 in tension (§3.3). A, I, S, r and J of the two pieces together (the gusset is not part of the section). The strength of the connectors is not checked.");
        }
        // The E remark appears only when the material's E differs from 210,000 MPa by more than
        // 1000 MPa; for example E = 200,000 MPa adds it.
        d.Notes.Add($"{Ed} is written in t and cm: Fy and the constants of its equations are in t/cm² (1 t/cm² = 100 MPa, t = 10 kN). " +
                    (Math.Abs(c.E - 210000.0) > 1000.0 ? $"The code takes E = 2100 t/cm² (210,000 MPa); the material's E = {DesignFormat.Stress(c.E)} is used in the checks." : ""));
        // These notes match the branches taken in Flexure and Compression for tees, back-to-back
        // angles, single angles, stars and solid rounds.
        if (S.Shape == SectionShape.Tee || (S.Shape == SectionShape.Angle && S.Built == SectionArrangement.BackToBack))
            d.Notes.Add("Tees and double angles in major-axis bending (Eq. 5.14): taken with the stem (the tips of the vertical legs) in compression – B negative, Mn ≤ My (conservative for a stem in tension). Local buckling of the flange and legs in bending is not evaluated.");
        if (S.Shape == SectionShape.Angle && S.Parts == 1)
            d.Notes.Add("Single angle: flexural buckling about the minor principal axis (§4.3.2) with the design strength reduced by 40% for the eccentric connection through one leg (the alternative §4.3.2 allows instead of the beam-column check). Flexure limited to the yield moment (§5.1: lateral-torsional buckling of angles needs a separate analysis).");
        if (S.Built == SectionArrangement.Star)
            d.Notes.Add("Star angles: on their leg axes (Ixy not used by the analysis); compression about the principal axes (r1, r2) with the larger effective length, torsional buckling with Cw = 0 (Eq. 4.18). Flexure limited to the yield moment.");
        if (S.Shape == SectionShape.Circle)
            d.Notes.Add("Solid round: ECP 205-2007 §2.2.1.2 does not permit rods in bracing systems or as main tension members.");
        d.Notes.Add($"Torsion: {Ed} has no torsion provisions; the St. Venant shear stress is limited to 0.6Fy with φ = 0.85 (warping not included).");
    }

    // ===================================================================================
    // Width-to-thickness limits (Tables 2.12–2.13)
    // ===================================================================================

    private static double Root(ShapeData s) => !s.Welded && s.C > s.Tf ? s.C - s.Tf : 0.0;   // web-to-flange radius r1, rolled sections only

    // outstanding width for Table 2.12, without the root radius
    private static double Outstand(ShapeData s)
    {
        // Root radius: zero for welded sections, and zero when C does not exceed tf.
        double r = Root(s);
        // A channel's flange projects from the web on one side only. For example B = 100, Tw = 6
        // and r = 8 give an outstand of 86.
        if (s.Shape == SectionShape.Channel) return s.B - s.Tw - r;
        if (s.Shape == SectionShape.WideFlange && s.Parts > 1) return s.B / 2 - s.Tw - r;     // back to back: outer edge free
        return (s.B - s.Tw) / 2 - r;
    }

    /// <summary>
    /// One plate element of the section for the compression width-to-thickness test; Plates builds
    /// the list and Compression reads it.
    /// </summary>
    private sealed class Plate
    {
        public string Name;
        public double B, T;     // width (flange) or height (web); thickness
        /// <summary>
        /// Dividing Cr by √Fy in t/cm² gives λr; e.g. 64/√2.4 = 41.3.
        /// </summary>
        public double Cr;       // λr at Fy = 1 t/cm² (Table 2.12 / 2.13)
        public bool Stiffened;  // both edges supported
        /// <summary>
        /// Number of identical plates, so the area lost to an effective width can be multiplied
        /// rather than listed plate by plate.
        /// </summary>
        public int Count;       // plates with this width-to-thickness
        public Plate(string name, double b, double t, double cr, bool stiffened, int count)
        { Name = name; B = b; T = t; Cr = cr; Stiffened = stiffened; Count = count; }
    }

    /// <summary>
    /// Returns the plate elements tested for local buckling in compression. Shapes not listed
    /// (hollow circles, solids) get an empty list, which leaves Q = 1 unless the unequal-angle test
    /// in Compression reduces it.
    /// </summary>
    private static List<Plate> Plates(ShapeData s)
    {
        var p = new List<Plate>();
        // The welded and rolled flange constants; at Fy = 2.4 t/cm² they give λr = 18.1 and 21.3.
        double cfl = s.Welded ? 28 : 33;     // flange limit (Table 2.12c) as λr·√Fy
        switch (s.Shape)
        {
            case SectionShape.WideFlange:
                // An I-section has four flange outstands, each counted once so their reduced areas
                // add up.
                p.Add(new Plate("Flange outstand (C/tf, Table 2.12c, " + (s.Welded ? "welded" : "rolled") + ")", Outstand(s), s.Tf, cfl, false, 4));
                // The web count equals Parts, so two channels back to back lose area from both
                // webs.
                p.Add(new Plate("Web" + (s.Parts > 1 ? " of each channel" : "") + " (dw/tw, Table 2.12a)", s.HWeb, s.Tw, 64, true, s.Parts));
                break;
            case SectionShape.Channel:
                p.Add(new Plate("Flange outstand (C/tf, Table 2.12c)", Outstand(s), s.Tf, cfl, false, 2));
                p.Add(new Plate("Web (dw/tw, Table 2.12a)", s.HWeb, s.Tw, 64, true, 1));
                break;
            case SectionShape.Tee:
                p.Add(new Plate("Flange outstand (C/tf, Table 2.12c)", Outstand(s), s.Tf, cfl, false, 2));
                // The full depth H is taken as the stem width, and the stem is treated as
                // unstiffened.
                p.Add(new Plate("Stem (d/tw, Table 2.12d(e))", s.H, s.Tw, 30, false, 1));
                break;
            case SectionShape.Angle:
                // Each leg appears once per piece: one for a single angle and two for a pair.
                p.Add(new Plate((s.Parts > 1 ? "Leg against the gusset" : "Vertical leg") + " (b/t, Table 2.12d)", s.H, s.T, 23, false, s.Parts));
                p.Add(new Plate((s.Parts > 1 ? "Outstanding leg" : "Horizontal leg") + " (b/t, Table 2.12d)", s.B, s.T, 23, false, s.Parts));
                break;
            case SectionShape.HollowRect:
                // The walls use the clear width B − 3t, two walls in each direction; they are
                // stiffened, with both edges supported.
                p.Add(new Plate("Wall b (b/t, b = B − 3t, Table 2.12b)", s.B - 3 * s.T, s.T, 64, true, 2));
                p.Add(new Plate("Wall h (h/t, h = H − 3t, Table 2.12a)", s.H - 3 * s.T, s.T, 64, true, 2));
                break;
        }
        // Order matters only for the report lines; the area reductions add up regardless of order.
        return p;
    }

    // critical stress, Eqs. 4.2–4.3 (with Q: Eqs. 4.6–4.7)
    private static double Fcr(double Fy, double lc, double Q) =>
        lc * Math.Sqrt(Q) <= 1.1 ? Fy * Q * (1 - 0.384 * Q * lc * lc) : 0.648 * Fy / (lc * lc);

    /// <summary>
    /// Chooses the equation label and text to match Fcr. The branch test is the same λ·√Q ≤ 1.1 as
    /// in Fcr, so the text always names the formula that produced the number.
    /// </summary>
    private static string FcrText(double lc, double Q, bool equivalent)
    {
        bool elastic = lc * Math.Sqrt(Q) <= 1.1;
        // Torsional and flexural-torsional modes cite 4.15/4.16; a reduced Q cites 4.6/4.7;
        // otherwise 4.2/4.3.
        string eq = equivalent ? (elastic ? "4.15" : "4.16") : (Q < 1 ? (elastic ? "4.6" : "4.7") : (elastic ? "4.2" : "4.3"));
        string lam = equivalent ? "λe" : "λc";
        return (elastic ? (Q < 1 ? lam + "√Q ≤ 1.1: Fcr = Fy·Q·(1 − 0.384·Q·" + lam + "²)" : lam + " ≤ 1.1: Fcr = Fy·(1 − 0.384·" + lam + "²)")
                        : (Q < 1 ? lam + "√Q > 1.1: Fcr = 0.648·Fy/" + lam + "²" : lam + " > 1.1: Fcr = 0.648·Fy/" + lam + "²"))
               + $" (Eq. {eq})";
    }

    // §4 — axial compression
    private CapacityResult Compression(MemberContext c, double Fy)
    {
        // Computes φcPn. Q comes from local buckling of the plates, the governing slenderness from
        // flexural buckling, and the lowest Fcr is then taken over the flexural, torsional and
        // flexural-torsional modes that apply to the shape. The clause text follows the mode that
        // governs.
        ShapeData S = c.S;
        double E = c.E;
        // Fy in t/cm², used only with the √Fy limit constants.
        double Fyw = Fy / K;                 // t/cm²
        // Used wherever the equations need G; with E = 210,000 MPa it is about 81,000 MPa.
        double fall = 0.3857 * E;            // shear modulus G
        var steps = new List<string>();
        // The starting clause, replaced when Q < 1 or when another buckling mode gives a lower
        // Fcr.
        string clause = Cl("§4.2.1");

        // Q stays 1 for a fully effective section. Ae starts at the gross area and is reduced by
        // each slender plate.
        double Q = 1.0;
        double Ae = S.A;

        if (S.Shape == SectionShape.HollowCircle)
        {                                           // Chapter 11 / §4.2.2.2
            // Worked example: D = 300 and t = 5 give D/t = 60. With E = 210,000 and Fy = 240, the
            // limit 0.1E/Fy = 87.5, so the section is not slender.
            double dt = S.D / S.T;
            if (dt > 0.1 * E / Fy)
            {
                // With D/t = 100 at the same E and Fy, Q = 6930/24,000 + 2/3 = 0.955. The cap
                // keeps Q at or below 1.
                Q = Math.Min(1.0, 0.033 * E / (Fy * dt) + 2.0 / 3.0);            // Eq. 4.10
                steps.Add($"D/t = {DesignFormat.Num(dt, 4)} > 0.1E/Fy = {DesignFormat.Num(0.1 * E / Fy, 4)}: Q = 0.033E/(Fy·D/t) + 2/3 = {DesignFormat.Num(Q, 3)} (Eq. 4.10){(dt > 0.45 * E / Fy ? "; D/t > 0.45E/Fy = " + DesignFormat.Num(0.45 * E / Fy, 4) + ": outside the scope of Eq. 4.10" : "")}");
            }
            else
            {
                steps.Add($"D/t = {DesignFormat.Num(dt, 4)} ≤ 0.1E/Fy = {DesignFormat.Num(0.1 * E / Fy, 4)}: not slender, Q = 1");
            }
        }
        else
        {                                           // §2.2.2.1 / §2.2.2.2
            // √(E/Fy) in the effective width formulae; e.g. √(210,000/240) = 29.58.
            double w = Math.Sqrt(E / Fy);
            foreach (Plate p in Plates(S))
            {
                // For example C = 110 and tf = 8 give 13.75, against λr = 33/1.549 = 21.3, so the
                // flange is not slender.
                double wt = p.B / p.T;
                double cr = p.Cr / Math.Sqrt(Fyw);
                if (wt <= cr)
                {
                    steps.Add($"{p.Name}: {DesignFormat.Num(wt, 4)} ≤ λr = {Lim(p.Cr, Fyw, cr)} → not slender");
                }
                else
                {
                    // For example a web with h = 600 and t = 6 has b/t = 100, which exceeds 41.3.
                    // Then be = 1.92 × 6 × 29.58 × (1 − 0.385/100 × 29.58) = 302, so the section
                    // loses (600 − 302) × 6 = 1788 mm².
                    double be = p.Stiffened
                        ? 1.92 * p.T * w * (1 - 0.385 / wt * w)
                        : 0.78 * p.T * w * (1 - 0.13 / wt * w);
                    // The clamp keeps the effective width within the plate, so a plate can neither
                    // add area nor lose more than its own.
                    be = Math.Clamp(be, 0.0, p.B);
                    // The area lost is multiplied by the number of identical plates.
                    Ae -= p.Count * (p.B - be) * p.T;
                    steps.Add($"{p.Name}: {DesignFormat.Num(wt, 4)} > λr = {Lim(p.Cr, Fyw, cr)} → slender, be = " + (p.Stiffened ? "1.92t√(E/Fy)[1 − 0.385/(b/t)·√(E/Fy)]" : "0.78t√(E/Fy)[1 − 0.13/(b/t)·√(E/Fy)]") + $" = {DesignFormat.Mm(be)} of {(p.Name.StartsWith("Web") ? "dw" : "b")} = {DesignFormat.Mm(p.B)} (Eq. {(p.Stiffened ? "4.9" : "4.8")})");
                }
            }
            // Eq. 4.8 uses the mean width (b + h)/2 for an angle with unequal legs
            if (S.Shape == SectionShape.Angle && Math.Abs(S.H - S.B) > 1e-6)
            {
                // Unequal legs are also tested at the mean width. The area lost counts both legs
                // of each piece (2·Parts), and Ae keeps the smaller of this result and the per-leg
                // result.
                double bm = (S.H + S.B) / 2;
                double wt = bm / S.T;
                // The unequal-leg test uses its own constant, 17, rather than the per-leg 23.
                double cr = 17.0 / Math.Sqrt(Fyw);
                if (wt > cr)
                {
                    double be = Math.Clamp(0.78 * S.T * w * (1 - 0.13 / wt * w), 0.0, bm);
                    double aeU = S.A - 2 * S.Parts * (bm - be) * S.T;
                    steps.Add($"Unequal legs: (b + h)/2t = {DesignFormat.Num(wt, 4)} > λr = 17/√Fy = {DesignFormat.Num(cr, 4)} → slender, be = {DesignFormat.Mm(be)} of (b + h)/2 = {DesignFormat.Mm(bm)} (Eq. 4.8)");
                    // The lower effective area governs, so the two tests are never combined.
                    Ae = Math.Min(Ae, aeU);
                }
                else steps.Add($"Unequal legs: (b + h)/2t = {DesignFormat.Num(wt, 4)} ≤ λr = 17/√Fy = {DesignFormat.Num(cr, 4)}");
            }
            // The floor keeps Q positive even if the reductions would use up the whole gross area.
            Q = Math.Max(0.01, Ae / S.A);
            // A reduced section is reported with its Ae/Ag and moves the clause to the
            // local-buckling provisions.
            if (Q < 1) { steps.Add($"Q = Ae/Ag = {DesignFormat.Num(Ae, 4)} / {DesignFormat.Num(S.A, 4)} = {DesignFormat.Num(Q, 3)}"); clause = Cl("§4.2.2"); }
        }
        if (Q < 1) clause = Cl("§4.2.2");

        // Only slx carries the governing slenderness; sly is set to zero on every path, so slr
        // equals slx.
        double slx, sly;
        if (S.Parts > 1)
        {                                           // built-up member, Eq. 4.26 / §4.4
            // The built-up slenderness about both axes, the larger of which governs; the step
            // lines come from BuiltUpSlenderness.
            BuiltUpSlenderness(c, steps, out double sx, out double sy);
            slx = Math.Max(sx, sy);
            sly = 0;
            clause += ", §4.4.1.3";
        }
        else if (S.Shape == SectionShape.Angle)
        {                                           // §4.3.2: about the minor principal axis, KL = largest of K x L
            // Uses the minor principal radius when the section provides one, otherwise the smaller
            // of rx and ry.
            double ang = S.Rz > 0 ? S.Rz : Math.Min(S.Rx, S.Ry);
            // A single angle buckles about its minor principal axis, which lies between x and y,
            // so the larger of the two effective lengths is taken.
            double KLa = Math.Max(c.KLx, c.KLy);
            slx = KLa / ang;
            sly = 0;
            steps.Add($"Single angle (§4.3.2): buckling about the minor principal axis, KL/rz = {DesignFormat.Num(KLa, 4)}/{DesignFormat.Num(ang, 4)} = {DesignFormat.Num(slx, 4)} (KL = the larger of Kx·Lx and Ky·Ly)");
            clause = Cl("§4.3.2");
        }
        else
        {
            // Both geometric axes are checked and the larger KL/r governs.
            double kx = c.KLx / S.Rx;
            double ky = c.KLy / S.Ry;
            slx = Math.Max(kx, ky);
            sly = 0;
            steps.Add($"x-x: Kx·Lx/rx = {DesignFormat.Num(c.KLx, 4)}/{DesignFormat.Num(S.Rx, 4)} = {DesignFormat.Num(kx, 4)};  y-y: Ky·Ly/ry = {DesignFormat.Num(c.KLy, 4)}/{DesignFormat.Num(S.Ry, 4)} = {DesignFormat.Num(ky, 4)}");
        }

        double slr = Math.Max(slx, sly);
        // Worked example: KL/r = 100 with E = 210,000 gives Fe = 207.3 MPa and λc = √(240/207.3) =
        // 1.076. That is ≤ 1.1, so Fcr = 240 × (1 − 0.384 × 1.158) = 133.3 MPa. With KL/r = 0, Fe
        // is infinite, λc = 0 and Fcr = Fy·Q.
        double Fe = Math.PI * Math.PI * E / (slr * slr);
        double lc = Math.Sqrt(Fy / Fe);
        // This flexural-buckling stress is the baseline; each torsional mode below replaces it
        // only if it is lower.
        double fcr = Fcr(Fy, lc, Q);
        steps.Add($"Fe = π²E/(KL/r)² = {St(Fe)} (Eq. 4.5); λc = √(Fy/Fe) = {DesignFormat.Num(lc, 3)} (Eq. 4.4) → {FcrText(lc, Q, false)} = {St(fcr)}");

        // §4.3.3 — torsional and flexural-torsional buckling for singly symmetric / doubly unsymmetric sections
        double KLz = c.KLy;
        // Torsional buckling is checked only for I-sections with a positive warping constant; Kz·L
        // is taken as Ky·Ly.
        if (S.Shape == SectionShape.WideFlange && S.Cw > 0)
        {
            // Eq. 4.18 combines warping and St. Venant stiffness over Ix + Iy.
            double fw = (Math.PI * Math.PI * E * S.Cw / (KLz * KLz) + fall * S.J) / (S.Ix + S.Iy);
            double lw = Math.Sqrt(Fy / fw);
            double Fw = Fcr(Fy, lw, Q);
            steps.Add($"Torsional buckling (§4.3.3a): Fe = [π²E·Cw/(Kz·L)² + G·J]/(Ix + Iy) = {St(fw)} (Eq. 4.18, Kz·L = Ky·Ly = {c.F.Length(KLz)}); λe = {DesignFormat.Num(lw, 3)} → {FcrText(lw, Q, true)} = {St(Fw)}");
            // The clause changes only when the torsional mode governs.
            if (Fw < fcr) { fcr = Fw; clause = Cl("§4.3.3"); }
        }
        else if (S.Shape == SectionShape.Channel)
        {                                           // §4.3.3(b): flexural-torsional buckling about the axis of symmetry x-x
            // The channel is idealised as centre-line plates. For example B = 100, Tw = 6, H = 200
            // and Tf = 10 give bc = 97 and hc = 190.
            double bc = S.B - S.Tw / 2;             // flange width to the web centreline
            double hc = S.H - S.Tf;                 // distance between the flange centrelines
            double ac = 2 * bc * S.Tf + hc * S.Tw;
            // In the same example ac = 3080 and xc = 1940 × 48.5/3080 = 30.6.
            double xc = 2 * bc * S.Tf * (bc / 2) / ac;                         // centroid from the web centreline
            // In the same example eo = 282,270/6960 = 40.6, so xo = 71.1.
            double eo = 3 * bc * bc * S.Tf / (6 * bc * S.Tf + hc * S.Tw);      // shear centre from the web centreline
            double xo = xc + eo;
            // The squared polar radius about the shear centre combines the offset xo with the
            // section's own radii of gyration.
            double ro2 = xo * xo + (S.Ix + S.Iy) / S.A;
            double H = 1.0 - xo * xo / ro2;
            double fex = Math.PI * Math.PI * E / Math.Pow(c.KLx / S.Rx, 2);
            double fez = (Math.PI * Math.PI * E * S.Cw / (KLz * KLz) + fall * S.J) / (S.A * ro2);
            // The smaller root of the flexural-torsional quadratic coupling flexure about x with
            // torsion; it never exceeds the smaller of Fex and Fez.
            double fe = (fex + fez) / (2 * H) * (1 - Math.Sqrt(1 - 4 * fex * fez * H / Math.Pow(fex + fez, 2)));
            double le = Math.Sqrt(Fy / fe);
            double Fft = Fcr(Fy, le, Q);
            steps.Add($"Flexural-torsional buckling (§4.3.3b, the channel's axis of symmetry is x-x): xo = {DesignFormat.Mm(xo)}, ro = {DesignFormat.Mm(Math.Sqrt(ro2))}, H = {DesignFormat.Num(H, 3)}, Fex = {St(fex)}, " +
                      $"Fez = {St(fez)} (Eq. 4.23) → Fe = {St(fe)} (Eq. 4.19); λe = {DesignFormat.Num(le, 3)} → {FcrText(le, Q, true)} = {St(Fft)}");
            // Flexural-torsional buckling replaces the flexural result only when it is lower.
            if (Fft < fcr) { fcr = Fft; clause = Cl("§4.3.3"); }
        }
        else if (S.Shape == SectionShape.Tee || (S.Shape == SectionShape.Angle && S.Built == SectionArrangement.BackToBack))
        {                                           // §4.3.1, tee / double angles bent in the plane of their axis of symmetry (y-y)
            // Table 4.1 exempts only single tees, and only when bf/d > 0.5 and tf/tw exceeds 1.1
            // for rolled or 1.25 for welded sections; double angles are always checked.
            bool singleTee = S.Shape == SectionShape.Tee;
            double ct = S.B / S.H;                  // bf/d
            double et = S.Tw > 0 ? S.Tf / S.Tw : 0;
            double lim = S.Welded ? 1.25 : 1.1;
            if (singleTee && ct > 0.5 && et > lim)
            {
                steps.Add($"Tee within the limits of Table 4.1 (bf/d = {DesignFormat.Num(ct, 3)} > 0.5, tf/tw = {DesignFormat.Num(et, 3)} > {DesignFormat.Num(lim, 4)}): flexural-torsional buckling need not be checked");
            }
            else
            {
                // yo: distance of the shear centre from the centroid; syl: slenderness about the axis of symmetry
                double yo, syl;
                if (singleTee)
                {
                    // Centroid measured from the flange's outer face. For B = 150, tf = 10, H =
                    // 150 and tw = 8: af = 1500, aw = 1120, yc = 37.1.
                    double af = S.B * S.Tf, aw = S.Tw * (S.H - S.Tf);
                    double yc = (af * S.Tf / 2 + aw * (S.Tf + (S.H - S.Tf) / 2)) / (af + aw);
                    // The shear centre is taken at the flange's mid-thickness, so in that example
                    // yo = 37.1 − 5 = 32.1.
                    yo = yc - S.Tf / 2;
                    syl = c.KLy / S.Ry;
                }
                else
                {
                    // The shear-centre offset of a double angle comes from the section data.
                    yo = S.Yo;
                    // Only the built-up slenderness about the axis of symmetry is needed. Passing
                    // null adds no text and avoids repeating the built-up lines.
                    BuiltUpSlenderness(c, null, out _, out syl);   // KL/r of (KL/r)m, Eq. 4.26
                }
                double ro2 = yo * yo + (S.Ix + S.Iy) / S.A;
                double H = 1.0 - yo * yo / ro2;
                // Converts the slenderness to λc, so that the §4.2 flexural stress about the axis
                // of symmetry goes through the same Fcr formula.
                double lz = syl / Math.PI * Math.Sqrt(Fy / E);      // λc = (KL/r)·√(Fy/E)/π
                double fy1 = Fcr(Fy, lz, Q);
                // Torsional stress without warping, since Cw is taken as zero for tees and double
                // angles.
                double fz = fall * S.J / (S.A * ro2);               // torsional buckling, Eq. 4.13 (Cw = 0)
                // Combines the flexural and torsional stresses with H; like the channel case, it
                // takes the smaller root.
                double fxz = (fy1 + fz) / (2 * H) * (1 - Math.Sqrt(1 - 4 * fy1 * fz * H / Math.Pow(fy1 + fz, 2)));
                steps.Add($"Flexural-torsional buckling (§4.3.1, {(singleTee ? "tee" : "double angles")} symmetric about y-y): " +
                          $"yo = {DesignFormat.Mm(yo)}, ro = {DesignFormat.Mm(Math.Sqrt(ro2))}, H = {DesignFormat.Num(H, 3)} (Eq. 4.14); " +
                          $"Fcry = {St(fy1)} (§4.2 with λc = {(singleTee ? "KL/r" : "(KL/r)m")}·√(Fy/E)/π = {DesignFormat.Num(lz, 3)}{(Q < 1 ? ", with Q" : "")}), " +
                          $"Fcrz = G·J/(A·ro²) = {St(fz)} (Eq. 4.13) → Fcrft = {St(fxz)} (Eq. 4.12)");
                // The flexural-torsional result replaces the flexural one only when it is lower.
                if (fxz < fcr) { fcr = fxz; clause = Cl("§4.3.1"); }
            }
        }
        else if (S.Built == SectionArrangement.Star)
        {
            // §4.4.1.3(c): shear center at the centroid, Cw = 0
            double fz = fall * S.J / (S.Ix + S.Iy);
            // A star's shear centre is at the centroid, so only pure torsional buckling, with Cw =
            // 0, is added.
            double lz = Math.Sqrt(Fy / fz);
            double Fz = Fcr(Fy, lz, Q);
            steps.Add($"Torsional buckling (§4.3.3a, star: shear centre at the centroid, Cw = 0): Fe = G·J/(Ix + Iy) = {St(fz)} (Eq. 4.18); λe = {DesignFormat.Num(lz, 3)} → {FcrText(lz, Q, true)} = {St(Fz)}");
            if (Fz < fcr) { fcr = Fz; clause = Cl("§4.3.3, §4.4.1.3"); }
        }

        // Worked example: Fcr = 133.3 MPa and A = 2000 mm² give 266.6 kN, and φc = 0.80 then gives
        // 213.3 kN.
        double phiPn0 = fcr * S.A;
        double phiPnc = PhiC * phiPn0;
        string eq = $"φcPn = 0.80 × Fcr·Ag = 0.80 × {DesignFormat.Num(fcr, 4)} × {DesignFormat.Num(S.A, 4)} = {c.F.Force(phiPnc)} (Eq. 4.1)";
        // Only single angles (Parts = 1) get the 40% reduction for the eccentric one-leg
        // connection; pairs and stars do not.
        if (S.Shape == SectionShape.Angle && S.Parts == 1)
        {                                           // §4.3.2: member in axial compression and bending, reduce by 40%
            phiPnc *= 0.60;
            eq += " × 0.60 (single angle connected through one leg, §4.3.2: reduced by 40%) = " + c.F.Force(phiPnc);
        }
        steps.Add(eq);
        // The value returned is already factored.
        return new CapacityResult(phiPnc, clause, steps);
    }

    // §4.4.1: spacing of the intermediate connectors of a built-up member – the fillers or stitch plates take the place of batten plates
    private static double Spacing(MemberContext c, out int n)
    {
        // Negative connector counts are treated as zero. For example L = 3000 with two connectors
        // gives three bays of 1000.
        n = Math.Max(0, c.Member.DesignConnectors);
        return c.L / (n + 1);
    }

    // §4.4 Eq. 4.26: (KL/r)m = √[(KL/r)² + (1.25·ℓz/ri)²] – all the equations use the modified slenderness
    private static void BuiltUpSlenderness(MemberContext c, List<string>? steps, out double slx, out double sly)
    {
        // Computes the slenderness about both axes of a two-piece member; Eq. 4.26 adds the term
        // for the spacing between connectors wherever the connectors carry shear.
        ShapeData S = c.S;
        double sl = Spacing(c, out int nc);
        // The slenderness of one piece between connectors, which is the second term of Eq. 4.26.
        double zi = sl / S.Ri;
        bool star = S.Built == SectionArrangement.Star;
        // A star uses its principal radii r1 and r2, both with the larger effective length.
        // Back-to-back pairs use rx with KLx and ry with KLy.
        double KL = Math.Max(c.KLx, c.KLy);                    // the star is taken with the larger effective length
        double kx = star ? KL / S.R1 : c.KLx / S.Rx;
        double ky = star ? KL / S.R2 : c.KLy / S.Ry;

        // Worked example: KL/r = 80 and ℓz/ri = 40 give √(6400 + 2500) = 94.3.
        Func<double, double> mod = s => Math.Sqrt(s * s + Math.Pow(1.25 * zi, 2));
        // For back-to-back pairs the x-x value is left unmodified, because that axis puts no shear
        // into the connectors; for a star both axes are modified.
        slx = star ? mod(kx) : kx;
        sly = mod(ky);
        // Callers that pass null get the numbers only, with no text.
        if (steps == null) return;

        steps.Add($"Built-up member (§4.4.1.3): {nc} intermediate connector{(nc == 1 ? "" : "s")} → ℓz = L/(n + 1) = {c.F.Length(sl)}; " +
                  $"ri = {DesignFormat.Mm(S.Ri)} (least r of one of the {S.PieceName}), ℓz/ri = {DesignFormat.Num(zi, 4)}");
        if (star)
            steps.Add($"Principal axes of the star: r1 = {DesignFormat.Mm(S.R1)}, r2 = {DesignFormat.Mm(S.R2)}; KL = max(Kx·Lx, Ky·Ly) = {c.F.Length(KL)}: " +
                      $"1-1: KL/r1 = {DesignFormat.Num(kx, 4)} → (KL/r)m = {DesignFormat.Num(slx, 4)};  " +
                      $"2-2: KL/r2 = {DesignFormat.Num(ky, 4)} → (KL/r)m = √[(KL/r)² + (1.25ℓz/ri)²] = {DesignFormat.Num(sly, 4)} (Eq. 4.26)");
        else
            steps.Add($"x-x: Kx·Lx/rx = {DesignFormat.Num(c.KLx, 4)}/{DesignFormat.Num(S.Rx, 4)} = {DesignFormat.Num(kx, 4)} (no shear in the connectors);  " +
                      $"y-y: Ky·Ly/ry = {DesignFormat.Num(c.KLy, 4)}/{DesignFormat.Num(S.Ry, 4)} = {DesignFormat.Num(ky, 4)} → " +
                      $"(KL/r)m = √[(KL/r)² + (1.25ℓz/ri)²] = {DesignFormat.Num(sly, 4)} (Eq. 4.26)");
    }

    // §4.4.1.1–§4.4.1.2 & §3.3: ℓz/ri at most the smaller of 60, 2/3 of the member's slenderness, and 300 where the member is in tension
    private static DesignCheck ConnectorSpacing(MemberContext c, bool compression, bool tension)
    {
        // Reports the larger of the compression and tension ratios. The compression part also
        // needs at least three bays.
        ShapeData S = c.S;
        double sl = Spacing(c, out int nc);
        double zi = sl / S.Ri;
        double ratio = 0;
        var steps = new List<string>();
        string cap = "";
        // Between connectors each piece is taken with K = 1, so ℓz itself is its effective length.
        steps.Add($"ℓz = L/(n + 1) = {c.F.Length(c.L)}/{nc + 1} = {c.F.Length(sl)}, ri = {DesignFormat.Mm(S.Ri)} → ℓz/ri = {DesignFormat.Num(zi, 4)} (K = 1 between connectors)");
        if (compression)
        {
            // §4.4.1.1: ℓz/ri ≤ 60 and ≤ 2/3 of the member's slenderness (§4.4.1.2)
            bool star = S.Built == SectionArrangement.Star;
            double KL = Math.Max(c.KLx, c.KLy);
            // A star is limited by its weak principal axis with the larger KL; other arrangements
            // by the larger of KLx/rx and KLy/ry.
            double m = star ? KL / Math.Min(S.R1, S.R2)                    // the star's weak principal axis carries the connectors
                            : Math.Max(c.KLx / S.Rx, c.KLy / S.Ry);
            // For example a member slenderness of 120 gives min(60, 80) = 60; with ℓz/ri = 40 the
            // ratio is 0.667.
            double lim = Math.Min(60.0, 2.0 / 3.0 * m);
            ratio = zi / lim;
            steps.Add($"Compression (§4.4.1.1, §4.4.1.2): ℓz/ri ≤ the smaller of 60 and 2/3 × the slenderness of the member ({DesignFormat.Num(m, 4)}) = {DesignFormat.Num(lim, 4)} → {DesignFormat.Num(ratio, 3)}");
            cap = "ℓz/ri ≤ " + DesignFormat.Num(lim, 4);
            // Three bays need at least two intermediate connectors.
            bool three = nc >= 2;                // §4.4.1.2: not less than three bays
            steps.Add($"Not less than three bays (§4.4.1.2): {nc + 1} bay{(nc == 0 ? "" : "s")}" + (three ? " – OK" : " – not satisfied"));
            // Raising the ratio to at least 1.01 makes the check fail when there are too few bays,
            // whatever the spacing ratio.
            if (!three) ratio = Math.Max(ratio, 1.01);
        }
        if (tension)
        {
            // The tension limit of 300 applies whenever the member is in tension, alongside any
            // compression limit.
            double r = zi / 300.0;
            steps.Add($"Tension (§3.3): ℓz/ri ≤ 300 → {DesignFormat.Num(zi, 4)} / 300 = {DesignFormat.Num(r, 3)}");
            // The caption follows whichever limit gives the larger ratio; the tension caption is
            // also used when no compression limit was set.
            if (r > ratio) { ratio = r; cap = "ℓz/ri ≤ 300"; }
            else if (cap == "") cap = "ℓz/ri ≤ 300";
        }
        // The clause cites §4.4.1 when compression was checked, otherwise §3.3.
        return new DesignCheck { Name = "Connector spacing (built-up)", Clause = compression ? Cl("§4.4.1") : Cl("§3.3"), Demand = $"ℓz = {c.F.Length(sl)}, ℓz/ri = {DesignFormat.Num(zi, 4)}", Capacity = cap, Ratio = ratio, Steps = steps };
    }

    private static void Slenderness(List<DesignCheck> list, MemberContext c, bool truss, double Tu, double Pu, double phiPc, double phiPt)
    {
        ShapeData S = c.S;
        // A section without positive radii of gyration gets no slenderness checks, which also
        // avoids division by zero.
        if (S.Rx <= 0 || S.Ry <= 0) return;
        // §2.2.1.2: the limits apply to compression and tension members; a beam that is not
        // a column with a small axial force (Pu/φPn < 0.2) is not limited.
        bool notBeamColumn = !truss && !DesignEngine.IsColumn(c.Member);
        // The compression slenderness uses the same slenderness definitions as Compression, so the
        // reported KL/r matches the value the capacity used.
        if (Pu > 0)
        {
            // Members with the Brace role get the bracing limit of 200; every other compression
            // member gets 180.
            bool secondary = c.Member.DesignRole == MemberRole.Brace;
            double lim = secondary ? 200.0 : 180.0;       // Table 2.3: bracing 200, other compression members 180
            double sl;
            string detail;
            if (S.Parts > 1)
            {                                       // KL/r of the two pieces back to back, Eq. 4.26
                // A built-up member is limited by the larger of its two Eq. 4.26 slendernesses.
                BuiltUpSlenderness(c, null, out double sx, out double sy);
                sl = Math.Max(sx, sy);
                detail = $"Built-up member: KL/r about x = {DesignFormat.Num(sx, 4)}, about y = {DesignFormat.Num(sy, 4)} (Eq. 4.26 where the connectors carry shear)";
            }
            else if (S.Shape == SectionShape.Angle)
            {
                double ang = S.Rz > 0 ? S.Rz : Math.Min(S.Rx, S.Ry);
                double KLa = Math.Max(c.KLx, c.KLy);
                sl = KLa / ang;
                detail = $"Single angle: KL/rz = {DesignFormat.Num(KLa, 4)}/{DesignFormat.Num(ang, 4)} = {DesignFormat.Num(sl, 4)}";
            }
            else
            {
                double skx = c.KLx / S.Rx, sky = c.KLy / S.Ry;
                sl = Math.Max(skx, sky);
                detail = $"Kx·Lx/rx = {DesignFormat.Num(c.KLx, 4)}/{DesignFormat.Num(S.Rx, 4)} = {DesignFormat.Num(skx, 4)};  Ky·Ly/ry = {DesignFormat.Num(c.KLy, 4)}/{DesignFormat.Num(S.Ry, 4)} = {DesignFormat.Num(sky, 4)}";
            }
            // The limit is skipped only for a non-truss member that is not a column and whose Pu
            // is below 0.2·φPn; for example 30 kN against 200 kN gives 0.15. A NaN ratio marks the
            // check as not applied.
            bool skip = notBeamColumn && Pu < 0.2 * phiPc;                 // §2.2.1.2 exemption
            list.Add(new DesignCheck
            {
                Name = "Slenderness (compression)", Clause = Cl("§2.2.1.2, Table 2.3"),
                Demand = "KL/r = " + DesignFormat.Num(sl, 4), Capacity = skip ? DesignFormat.Num(lim, 4) + " (not applied)" : DesignFormat.Num(lim, 4),
                Ratio = skip ? double.NaN : sl / lim,
                Steps = new List<string>
                {
                    detail,
                    secondary ? "Bracing system or secondary compression member (design role Brace): λmax = 200" : "Compression member: λmax = 180",
                    skip ? $"Beam with a small axial force, Pu/φPn = {DesignFormat.Num(Pu / phiPc, 3)} < 0.2: not an axially loaded member – the limit is not applied"
                         : $"KL/r / λmax = {DesignFormat.Num(sl, 4)} / {DesignFormat.Num(lim, 4)} = {DesignFormat.Num(sl / lim, 3)}"
                }
            });
        }
        if (Tu > 0)
        {
            // slenderness of tension members (§2.2.1.2), K = 1
            double lx = c.Member.EffLx * c.U.LengthToMm;
            // Tension slenderness uses the member's effective lengths converted to mm with
            // LengthToMm; lx above is converted the same way.
            double ly = c.Member.EffLy * c.U.LengthToMm;
            double lrx = lx / S.Rx, lry = ly / S.Ry;
            double sl = Math.Max(lrx, lry);
            // The same exemption as for compression, measured against φPt.
            bool skip = notBeamColumn && Tu < 0.2 * phiPt;                 // §2.2.1.2 exemption
            list.Add(new DesignCheck
            {
                Name = "Slenderness (tension)", Clause = Cl("§2.2.1.2, Table 2.3"),
                Demand = "L/r = " + DesignFormat.Num(sl, 4), Capacity = skip ? "300 (not applied)" : "300", Ratio = skip ? double.NaN : sl / 300.0,
                Steps = new List<string>
                {
                    $"Tension member, K = 1: Lx/rx = {DesignFormat.Num(lx, 4)}/{DesignFormat.Num(S.Rx, 4)} = {DesignFormat.Num(lrx, 4)};  Ly/ry = {DesignFormat.Num(ly, 4)}/{DesignFormat.Num(S.Ry, 4)} = {DesignFormat.Num(lry, 4)}",
                    skip ? $"Beam with a small axial force, Pu/φPn = {DesignFormat.Num(Tu / phiPt, 3)} < 0.2: not an axially loaded member – the limit is not applied"
                         : "L/r / λmax = " + DesignFormat.Num(sl, 4) + " / 300 = " + DesignFormat.Num(sl / 300, 3)
                }
            });
        }
    }

    // ===================================================================================
    // §5.1 — flexure
    // ===================================================================================

    private CapacityResult Flexure(MemberContext c, double Fy, double Cb)
    {
        // Dispatches by shape to the routine that finds the nominal moment Mn, then applies φb =
        // 0.85. The clause reflects the last provision used.
        ShapeData S = c.S;
        var steps = new List<string>();
        // Cb and Lb matter only for major-axis lateral-torsional buckling, so they are printed
        // only for major-axis bending; the reference in the Cb note is replaced with this code's
        // equation number.
        if (!S.Minor) steps.Add($"Cb = {DesignFormat.Num(Cb, 4)}{c.CbNote.Replace("Eq. F1-1", "Eq. 5.2")}, Lb = {c.F.Length(c.Lb)}");

        double Mn;
        // Replaced by the routines that take a different provision.
        string clause = Cl("§5.1.3");

        switch (S.Shape)
        {
            case SectionShape.WideFlange:
            case SectionShape.Channel:
                // I-shapes and channels: IMajor may switch the clause to the plate-girder or
                // local-buckling provisions; IMinor leaves it unchanged.
                Mn = S.Minor ? IMinor(c, Fy, steps) : IMajor(c, Fy, Cb, steps, ref clause);
                break;
            case SectionShape.HollowRect:
                Mn = Box(c, Fy, Cb, steps);
                break;
            case SectionShape.HollowCircle:
                Mn = Round(c, Fy, steps);
                break;
            case SectionShape.Rectangle:
                // Eq. 5.3, solid bar bent about its weak axis (COMPACT): Mp = Fy·Z ≤ 1.5My, no LTB. (z = b, y = d.)
                double Mbar = Math.Min(Fy * S.Z, 1.5 * Fy * S.S);
                // Bending about the weaker direction, or a bar no deeper than it is wide, has no
                // lateral-torsional buckling; a deeper bar in major-axis bending goes through Ltb.
                if (S.Minor || S.Depth <= S.Width)
                {
                    Mn = Mbar;
                    steps.Add($"Solid bar bent about its weak axis: no lateral-torsional buckling, Mn = Mp = Fy·Z ≤ 1.5My = {c.F.Moment(Mn)} (Eq. 5.3)");
                }
                else
                {
                    // The capped plastic moment serves as both Mp and the upper limit, and Mr =
                    // Fy·S.
                    Mn = Ltb(c, Fy, Cb, Mbar, Mbar, Fy * S.S, false, steps, "Solid bar", 0, 0, 0);
                }
                break;
            case SectionShape.Circle:
                // A solid round has no weak axis, so the capped plastic moment applies directly.
                Mn = Math.Min(Fy * S.Z, 1.5 * Fy * S.S);             // Eq. 5.3, COMPACT, no LTB
                steps.Add($"Solid round: no lateral-torsional buckling, Mn = Mp = Fy·Z ≤ 1.5My = {c.F.Moment(Mn)} (Eq. 5.3)");
                break;
            case SectionShape.Angle:
            case SectionShape.Tee:
                // Only tees and back-to-back angles bent in major-axis bending use Eq. 5.14;
                // single angles, stars and minor-axis bending fall to the yield moment.
                if (!S.Minor && (S.Shape == SectionShape.Tee || S.Built == SectionArrangement.BackToBack))
                {
                    double Myc = Fy * S.S;
                    double db = S.Shape == SectionShape.Tee ? S.H : S.H;
                    // The floor of 1 keeps the formula finite when the unbraced length is zero.
                    double Lb = Math.Max(c.Lb, 1.0);
                    // B is always negative here, which is the stem-in-compression case the notes
                    // describe.
                    double Bp = -2.3 * (db / Lb) * Math.Sqrt(S.Iy / S.J);
                    // The factor is the 4100 t/cm² named in the step text, multiplied by K.
                    double Mcr = 410000.0 * Math.Sqrt(S.Iy * S.J) / Lb * (Bp + Math.Sqrt(1 + Bp * Bp));
                    // The result never exceeds the yield moment.
                    Mn = Math.Min(Mcr, Myc);
                    steps.Add($"{(S.Shape == SectionShape.Tee ? "Tee" : "Double angles")} loaded in the plane of symmetry, stem in compression: B = −2.3(d/Lb)·√(Iy/J) = {DesignFormat.Num(Bp, 3)}, " +
                              $"Mcr = 4100·√(Iy·J)/Lb·[B + √(1 + B²)] = {c.F.Moment(Mcr)} (Eq. 5.14, 4100 t/cm²) → Mn = min(Mcr, My = Fy·S) = {c.F.Moment(Mn)}");
                    clause = Cl("§5.1.3.1(c)(iii)");
                }
                else
                {                       // angles and other singly symmetric sections: yield moment
                    // The yield moment Fy·S is used, with no buckling reduction.
                    Mn = Fy * S.S;
                    steps.Add($"Mn = My = Fy·S(min) = {c.F.Moment(Mn)} (yield moment; {(S.Minor ? "bending about the axis of symmetry / minor axis" : "angles: lateral-torsional buckling needs a separate analysis, §5.1")})");
                    clause = Cl("§5.1 (yield moment)");
                }
                break;
            default:
                // Any other shape also gets the yield moment.
                Mn = Fy * S.S;
                steps.Add($"Mn = My = Fy·S = {c.F.Moment(Mn)} (yield moment)");
                break;
        }

        // φb is applied here only, so the shape routines all return nominal moments.
        double phiMn = PhiB * Mn;
        steps.Add($"φbMn = 0.85 × {c.F.Moment(Mn)} = {c.F.Moment(phiMn)} (§5.1.2)");
        return new CapacityResult(phiMn, clause, steps);
    }

    // §5.1.2.2(b): lateral-torsional buckling with Lp, Lr
    private double Ltb(MemberContext c, double Fy, double Cb, double Mp, double Mtop, double Mr, bool iShape, List<string> steps, string what,
                       double FL = 0, double Af = 0, double rT = 0)
    {
        // Returns the nominal moment for unbraced length Lb, capped at Mtop. For I-shapes it uses
        // the code's compression-flange formulas with FL, Af and rT; for other shapes it uses
        // √(J·A) with radius ROut.
        ShapeData S = c.S;
        double Fyw = Fy / K;                 // t/cm²
        double Lb = c.Lb;

        double Lp, Lr, Mcr;
        // The I-shape branch needs FL, Af and rT from the caller; other callers pass zeros, which
        // this branch never reads.
        if (iShape)
        {
            double FLw = FL / K;
            double h = S.H;
            // For example ry = 40 at Fy = 2.4 t/cm² gives Lp = 3200/1.549 = 2066.
            Lp = 80 * S.Ry / Math.Sqrt(Fyw);
            // X combines rT, the depth and the flange area for Eq. 5.7.
            double X = Math.Pow(0.104 * rT * h / Af, 2);
                Lr = 1380 * Af / (h * FLw) * Math.Sqrt(0.5 * (1 + Math.Sqrt(1 + Math.Pow(2 * X * FLw, 2))));
            // With Lb = 0, Mcr is infinite, so the elastic branch can never govern.
            Mcr = Lb > 0 ? S.Sx * K * Math.Sqrt(Math.Pow(1380 * Af / (h * Lb), 2) + Math.Pow(20700.0 / Math.Pow(Lb / rT, 2), 2)) : double.PositiveInfinity;
            steps.Add($"Lp = 80·ry/√Fy = {c.F.Length(Lp)} (Eq. 5.4); FL = {St(FL)}, Mr = FL·Sx = {c.F.Moment(Mr)}; " +
                      $"Af = {DesignFormat.Mm2(Af)}, rT = {DesignFormat.Mm(rT)}, X = (0.104·rT·d/Af)² = {DesignFormat.Num(X, 3)} (Eq. 5.8) → " +
                      $"Lr = {c.F.Length(Lr)} (Eq. 5.7)");
        }
        else
        {
            // Non-I shapes use the outer radius ROut and √(J·A).
            double ro = S.ROut, sj = Math.Sqrt(S.J * S.A);
            // Mp and Mr are divided by K, like Fy in the limits above, so that these equations can
            // use their t/cm² constants.
            Lp = 273 * ro * sj / (Mp / K);
            Lr = 4200 * ro * sj / (Mr / K);
            Mcr = Lb > 0 ? 420000 * sj / (Lb / ro) : double.PositiveInfinity;
            steps.Add($"{what}: Lp = 273·ry·√(J·A)/Mp = {c.F.Length(Lp)} (Eq. 5.5); Mr = Fy·S = {c.F.Moment(Mr)} (Eq. 5.10), Lr = 4200·ry·√(J·A)/Mr = {c.F.Length(Lr)} (Eq. 5.9)");
        }

        // Lp′ — where local buckling limits the moment to Mtop < Mp (Eq. 5.17)
        double Lpp = (Mtop < Mp) && Mp > Mr ? Lp + (Lr - Lp) * (Mp - Mtop) / (Mp - Mr) : Lp;
        // The branch taken depends on Lb against Lp′, then against Lr.
        double Mn;
        string what2;
        // Short spans reach the local-buckling ceiling Mtop, which equals Mp when the section is
        // compact.
        if (Lb <= Lpp)
        {
            Mn = Mtop;
            what2 = Mtop < Mp ? $"Lb ≤ L'p = {c.F.Length(Lpp)} (Eq. 5.17): Mn = {c.F.Moment(Mn)}" : $"Lb ≤ Lp: Mn = Mp = {c.F.Moment(Mn)} (Eq. 5.3)";
        }
        else if (Lb <= Lr)
        {
            // Worked example: Mp = 300, Mr = 200, Lp = 2, Lr = 6 and Lb = 4 give 250 with Cb = 1.
            // With Cb = 1.3 it gives 325, which is cut back to Mtop = 300.
            Mn = Math.Min(Mtop, Cb * (Mp - (Mp - Mr) * (Lb - Lp) / (Lr - Lp)));
            what2 = $"{(Mtop < Mp ? "L'p" : "Lp")} < Lb ≤ Lr: Mn = [Mp − (Mp − Mr)(Lb − Lp)/(Lr − Lp)]·Cb ≤ {(Mtop < Mp ? "Mn of Eq. 5.16" : "Mp")} = {c.F.Moment(Mn)} (Eq. 5.6)";
        }
        else
        {
            // Long spans use Cb·Mcr, capped at both Mp and Mtop.
            Mn = Math.Min(Mtop, Math.Min(Mp, Cb * Mcr));
            what2 = $"Lb > Lr: Mcr = {c.F.Moment(Mcr)} (Eq. {(iShape ? "5.12" : "5.13")}) → Mn = Cb·Mcr ≤ Mp = {c.F.Moment(Mn)} (Eq. 5.11)";
        }
        steps.Add("Lateral-torsional buckling: " + what2);
        return Mn;
    }

    // §5.1.3 — I-shaped and channel sections, major axis
    private double IMajor(MemberContext c, double Fy, double Cb, List<string> steps, ref string clause)
    {
        // Classifies the flange and web, then sends a slender web to PlateGirder and the other
        // cases to Ltb, with Mtop lowered for noncompact or slender elements.
        ShapeData S = c.S;
        double Fyw = Fy / K;                  // t/cm²
        double sq = Math.Sqrt(Fyw);
        bool welded = S.Welded;
        // The same outstand as in the compression check, so the flange class is consistent between
        // them.
        double C = Outstand(S);               // outstanding flange width
        double lamF = C / S.Tf;
        double lpF = (welded ? 15.3 : 16.9) / sq;
        // For a rolled section at Fy = 2.4 t/cm²: λp = 10.9 and λr = 21.3.
        double lrF = (welded ? 28.0 : 33.0) / sq;
        double h = S.HWeb;
        double lamW = h / S.Tw;
        double wpLim = 127 / sq;
        // At Fy = 2.4 t/cm² these web limits are 82.0 and 143.3.
        double wrLim = 222 / sq;

        // Compression flange area; the web area counts every web, so two channels back to back
        // count two.
        double Afc = S.B * S.Tf;                               // compression flange area
        double Aw = h * S.Tw * S.Parts;
        // Half of Iy is taken for the compression flange.
        double Iyc = S.Iy / 2.0;
        // rT of the compression flange plus one sixth of the web.
        double rT = Math.Sqrt(Iyc / (Afc + Aw / 6.0));

        steps.Add($"Flange: C/tf = {DesignFormat.Num(lamF, 4)} (C = {DesignFormat.Mm(C)}; λp = {DesignFormat.Num(welded ? 15.3 : 16.9, 4)}/√Fy = {DesignFormat.Num(lpF, 4)}, λr = {DesignFormat.Num(welded ? 28.0 : 33.0, 4)}/√Fy = {DesignFormat.Num(lrF, 4)}, Table 2.12c, {(welded ? "welded" : "rolled")}, Fy = {DesignFormat.Num(Fyw, 3)} t/cm²)");
        steps.Add($"Web: dw/tw = {DesignFormat.Num(lamW, 4)} ({S.HWebDef("dw", true)}; λp = 127/√Fy = {DesignFormat.Num(wpLim, 4)}, λr = 222/√Fy = {DesignFormat.Num(wrLim, 4)}, Table 2.12a)");

        // §6.2: the web exceeds λr – plate girder
        if (lamW > wrLim)
        {
            // A web above λr leaves this routine: PlateGirder's result is returned directly, so
            // the channel cap at the end is not applied to it.
            clause = Cl("§6.2");
            return PlateGirder(c, Fy, Cb, lamF, Afc, Aw, rT, steps);
        }

        // The plastic moment is capped at 1.5 times the yield moment.
        double Mp = Math.Min(Fy * S.Zx, 1.5 * Fy * S.Sx);
        // Rolled sections use 0.75Fy and welded sections 0.60Fy as FL; Mr = FL·Sx ends the
        // inelastic range of both LTB and local buckling.
        double FL = (welded ? 0.60 : 0.75) * Fy;          // limiting stress for LTB: 0.75·Fy rolled, 0.60·Fy welded
        double Mr = FL * S.Sx;
        steps.Add($"Mp = Fy·Zx ≤ 1.5·Fy·Sx = {c.F.Moment(Mp)} (Eq. 5.3); FL = {(welded ? "0.60" : "0.75")}·Fy ({(welded ? "built-up" : "rolled")})");

        double Mn;
        // A slender flange takes the lowest of the flange formula and two LTB runs.
        if (lamF > lrF)
        {                                                     // slender flange, Eqs. 5.18–5.20
            // C′ converted to MPa, so that dividing by λ² keeps Mn in the units of Fy·S.
            double Cpf = (welded ? 470.0 : 817.0) * K;    // C′ in MPa
            double MnF = Cpf * S.Sx / (lamF * lamF);
            // A run with Cb = 1 whose steps are discarded; the run below uses the real Cb and
            // records its steps. Mn is the lowest of the three values.
            double MnLtb1 = Ltb(c, Fy, 1.0, Mp, Mp, Mr, true, new List<string>(), "", FL, Afc, rT);
            double MnLtb = Ltb(c, Fy, Cb, Mp, Mp, Mr, true, steps, "", FL, Afc, rT);
            Mn = Math.Min(MnF, Math.Min(MnLtb1, MnLtb));
            steps.Add($"Slender flange (§5.1.3.3): Mn = C'·Sx/λ² = {(welded ? 470 : 817)} t/cm² × Sx / {DesignFormat.Num(lamF, 4)}² = {c.F.Moment(MnF)} (Eq. 5.18); " +
                      $"with LTB (Cb = 1: {c.F.Moment(MnLtb1)}) → Mn = {c.F.Moment(Mn)}" + (lamF > 30 ? "; C/tf = " + DesignFormat.Num(lamF, 4) + " > 30: beyond §5.1.3.3 (Chapter 13 applies) – Eq. 5.18 used as an estimate" : ""));
            clause = Cl("§5.1.3.3");
        }
        else if (lamF > lpF || lamW > wpLim)
        {
            // Worked example: λ = 15 between 10.9 and 21.3 is 39% of the way, so with Mp = 300 and
            // Mr = 225 the flange limit is 270.5.
            double fp = lamF > lpF ? Mp - (Mp - Mr) * (lamF - lpF) / (lrF - lpF) : Mp;
            double wp = lamW > wpLim ? Mp - (Mp - Mr) * (lamW - wpLim) / (wrLim - wpLim) : Mp;
            // The flange and web reductions are applied separately and the lower one is kept.
            double Mnm = Math.Min(Mp, Math.Min(fp, wp));
            steps.Add($"Noncompact section (§5.1.3.2): Mn = Mp − (Mp − Mr)(λ − λp)/(λr − λp) (Eq. 5.16): flange {c.F.Moment(fp)}, web {c.F.Moment(wp)} → {c.F.Moment(Mnm)}");
            // The noncompact ceiling enters Ltb as Mtop, which also shifts Lp′ through Eq. 5.17.
            Mn = Ltb(c, Fy, Cb, Mp, Mnm, Mr, true, steps, "", FL, Afc, rT);
            clause = Cl("§5.1.3.2");
        }
        else
        {
            steps.Add("Compact section (§5.1.3.1)");
            Mn = Ltb(c, Fy, Cb, Mp, Mp, Mr, true, steps, "", FL, Afc, rT);
            clause = Cl("§5.1.3.1");
        }

        // Channels are additionally capped at the yield moment; compact I-shapes keep up to Mp.
        if (S.Shape == SectionShape.Channel && Mn > Fy * S.Sx)
        {
            Mn = Fy * S.Sx;
            steps.Add($"Channel: Mn limited to My = Fy·Sx = {c.F.Moment(Mn)} (conservative)");
        }

        return Mn;
    }

    // §6 — plate girder bending strength (built-up I-beam with h/tw > λr)
    private double PlateGirder(MemberContext c, double Fy, double Cb, double lamF, double Af, double Aw, double rT, List<string> steps)
    {
        // Combines the LTB and flange local-buckling critical stresses, reduces by RPG, and takes
        // the lower of tension yielding and compression-flange buckling.
        ShapeData S = c.S;
        double Fyw = Fy / K;
        double sq = Math.Sqrt(Fyw);
        double Lb = c.Lb;
        // Web-to-flange area ratio, capped at 10.
        double ar = Math.Min(10.0, Aw / Af);          // ar ≤ 10.0
        double lamW = S.HWeb / S.Tw;

        // Critical stress: Fy up to λp, a Cb-scaled linear drop to 0.6Fy at λr, then an elastic
        // CPG·K/λ² term. Every range is capped at Fy.
        Func<double, double, double, double, double, double> cr = (lam, lp, lr, cpg, cb) =>
            lam <= lp ? Fy : (lam <= lr ? Math.Min(Fy, cb * Fy * (1 - 0.4 * (lam - lp) / (lr - lp))) : Math.Min(Fy, cpg * K / (lam * lam)));

        // LTB of the compression flange: λp = 80/√Fy, λr = 200/√Fy
        double lamR = Lb / rT;
        // At Fy = 2.4 t/cm² these are 51.6 and 129.1.
        double lpR = 80.0 / sq, lrR = 200.0 / sq;
        // The elastic constant carries Cb, so higher Cb raises the elastic part as well as the
        // inelastic one.
        double FcrLtb = cr(lamR, lpR, lrR, 24000.0 * Cb, Cb);

        // local buckling of the compression flange: λp = 15.3/√Fy, λr = 28/√Fy
        double lpF = 15.3 / sq, lrF = 28.0 / sq;
        // Flange local buckling uses Cb = 1 and C′ = 470.
        double FcrFl = cr(lamF, lpF, lrF, 470.0, 1.0);

        // The lower stress governs the compression flange.
        double Fcr = Math.Min(FcrLtb, FcrFl);
        // RPG is capped at 1, and Fcr is converted to t/cm² for the 222/√Fcr term.
        double Rpg = Math.Min(1.0, 1 - ar / (1200 + 300 * ar) * (lamW - 222.0 / Math.Sqrt(Fcr / K)));   // Eq. 6.8, t/cm²; Re = 1 for non-hybrid
        double SxC = S.Sx * Fy;
        double SxCinel = S.Sx * Rpg * Fcr;
        // The lower of tension-flange yield and compression-flange buckling governs.
        double Mn = Math.Min(SxC, SxCinel);

        steps.Add($"Slender web (§6, plate girder): dw/tw = {DesignFormat.Num(lamW, 4)} > 222/√Fy; ar = Aw/Af = {DesignFormat.Num(ar, 3)} ≤ 10, rT = {DesignFormat.Mm(rT)}");
        steps.Add($"Lateral-torsional buckling: λ = Lb/rT = {DesignFormat.Num(lamR, 4)}, λp = 80/√Fy = {DesignFormat.Num(lpR, 4)}, λr = 200/√Fy = {DesignFormat.Num(lrR, 4)}, CPG = 24000·Cb → Fcr = {St(FcrLtb)} (Eq. 6.9–6.15)");
        steps.Add($"Flange local buckling: λ = C/tf = {DesignFormat.Num(lamF, 4)}, λp = 15.3/√Fy = {DesignFormat.Num(lpF, 4)}, λr = 28/√Fy = {DesignFormat.Num(lrF, 4)}, CPG = 470, Cb = 1 → Fcr = {St(FcrFl)} (Eq. 6.16–6.19a)");
        steps.Add($"RPG = 1 − ar/(1200 + 300ar)·(hc/tw − 222/√Fcr) = {DesignFormat.Num(Rpg, 3)} (Eq. 6.8); Re = 1 (non-hybrid)");
        steps.Add($"Tension-flange yield: Mn = Sxt·Fy = {c.F.Moment(SxC)} (Eq. 6.5); compression-flange buckling: " +
                  $"Mn = Sxc·RPG·Fcr = {c.F.Moment(SxCinel)} (Eq. 6.6) → Mn = {c.F.Moment(Mn)}");
        // Stiffeners are not part of the calculation; the line only warns about them.
        if (lamW > 260)
            steps.Add("dw/tw = " + DesignFormat.Num(lamW, 4) + " > 260: transverse stiffeners are required (§6.1); they are not modelled.");
        return Mn;
    }

    // §5.1.3 — I-shaped and channel sections, minor axis
    private double IMinor(MemberContext c, double Fy, List<string> steps)
    {
        // Minor-axis bending has no LTB, so only the flange slenderness sets Mn.
        ShapeData S = c.S;
        double sq = Math.Sqrt(Fy / K);
        bool welded = S.Welded;
        // Re is the flange outstand C/tf used as λ below.
        double Re = Outstand(S) / S.Tf;        // outstanding flange width-to-thickness
        double lpF = (welded ? 15.3 : 16.9) / sq;
        double lrF = (welded ? 28.0 : 33.0) / sq;

        double FL = (welded ? 0.6 : 0.75) * Fy;         // limiting stress for minor axis, Fy·0.75 / 0.6·Fy
        double Mn;
        string mode;
        double Mp = Math.Min(Fy * S.Zy, 1.5 * Fy * S.Sy);
        double Mr = FL * S.Sy;
        // Compact flanges reach the capped plastic moment Mp.
        if (Re <= lpF)
        {
            Mn = Mp;
            mode = "compact: Mn = Mp = Fy·Zy ≤ 1.5·Fy·Sy (Eq. 5.3)";
        }
        else if (Re <= lrF)
        {
            // A linear drop from Mp to Mr = FL·Sy between λp and λr.
            Mn = Mp - (Mp - Mr) * (Re - lpF) / (lrF - lpF);
            mode = $"noncompact: Mp = Fy·Zy ≤ 1.5·Fy·Sy = {c.F.Moment(Mp)}, Mr = FL·Sy = {c.F.Moment(Mr)}; Mn = Mp − (Mp − Mr)(λ − λp)/(λr − λp) (Eq. 5.16)";
        }
        else
        {
            // Slender flanges use C′ in MPa over λ².
            Mn = (welded ? 470 : 817) * K * S.Sy / (Re * Re);
            mode = $"slender: Mn = C'·Sy/λ², C' = {(welded ? 470 : 817)} t/cm² (Eq. 5.18)";
        }
        // Channels are capped at the minor-axis yield moment.
        if (S.Shape == SectionShape.Channel) Mn = Math.Min(Mn, Fy * S.Sy);   // channel: Mn limited to My
        // The equation reference is cut from the mode text so the report shows it after the
        // numeric result.
        int paren = mode.LastIndexOf(" (Eq.", StringComparison.Ordinal);
        string eq = paren >= 0 ? mode[paren..] : "";
        if (paren >= 0) mode = mode[..paren];
        steps.Add($"Minor axis (no lateral-torsional buckling, §5.1): flange C/tf = {DesignFormat.Num(Re, 4)} (λp = {DesignFormat.Num(lpF, 4)}, λr = {DesignFormat.Num(lrF, 4)}) → {mode} = {c.F.Moment(Mn)}{eq}{(S.Shape == SectionShape.Channel ? " (channel: ≤ My)" : "")}");
        return Mn;
    }

    // rectangular hollow sections (Table 2.12a/b)
    private double Box(MemberContext c, double Fy, double Cb, List<string> steps)
    {
        // Finds the compression flange and the webs for the axis of bending, classifies them, and
        // uses an effective section when either is slender; otherwise it goes through Ltb with a
        // noncompact ceiling.
        ShapeData S = c.S;
        double Fyw = Fy / K;                  // t/cm²
        double sq = Math.Sqrt(Fyw);
        double t = S.T;
        // For minor-axis bending the sides swap roles, so bf is always the compression flange.
        double bout = S.Minor ? S.H : S.B;
        double hout = S.Minor ? S.B : S.H;
        // Clear widths use B − 3t, the same as the wall plates in Plates.
        double bf = bout - 3 * t;             // plate width
        double hw = hout - 3 * t;
        double re = bf / t;
        double rw = hw / t;
        double lpf = 58.0 / sq, lrf = 64.0 / sq;    // flange λr = 64/√Fy (Table 2.12b)
        double lpw = 127.0 / sq, lrw = 222.0 / sq;  // web Table 2.12a

        double Mp = Fy * S.Z;
        double FLs = 0.75 * Fy;
        // Unlike IMajor, Mr here is the full yield moment; the 0.75Fy applies only to the slender
        // branch.
        double Mr = Fy * S.S;
        steps.Add($"Flange b/t = {DesignFormat.Num(re, 4)} (b = B − 3t; λp = 58/√Fy = {DesignFormat.Num(lpf, 4)}, λr = 64/√Fy = {DesignFormat.Num(lrf, 4)}, Table 2.12b); " +
                  $"web dw/t = {DesignFormat.Num(rw, 4)} (λp = 127/√Fy = {DesignFormat.Num(lpw, 4)}, λr = 222/√Fy = {DesignFormat.Num(lrw, 4)}, Table 2.12a)");

        // slender flange or web: effective section
        if (re > lrf || rw > lrw)
        {
            // Effective modulus from the reduced flange and webs; it never exceeds S.
            double Seff = BoxSeff(S, bout, hout, bf, hw, Fyw, steps);
            double MnSlender = FLs * Seff;
            // A run with Cb = 1 whose steps are discarded, so the slender result is never raised
            // by moment-gradient effects.
            double mnLtb = Ltb(c, Fy, 1.0, Mp, Mp, Mr, false, new List<string>(), "Box", 0, 0, 0);
            double Mn = Math.Min(MnSlender, mnLtb);
            steps.Add($"Slender section (§5.1.3.3): Mn = FL·Seff = 0.75Fy × {DesignFormat.Num(Seff, 4)} = {c.F.Moment(MnSlender)} (Eq. 5.19); " +
                      $"with LTB (Cb = 1): {c.F.Moment(mnLtb)} → Mn = {c.F.Moment(Mn)}");
            return Mn;
        }

        // noncompact flange or web (§5.1.3.2, Eq. 5.16)
        double Mlf = re > lpf ? Mp - (Mp - Mr) * (re - lpf) / (lrf - lpf) : Mp;
        // Each element interpolates between Mp and Mr separately, and the lower value becomes the
        // ceiling.
        double Mlw = rw > lpw ? Mp - (Mp - Mr) * (rw - lpw) / (lrw - lpw) : Mp;
        double Mtop = Math.Min(Mp, Math.Min(Mlf, Mlw));
        steps.Add(Mtop < Mp
            ? "Noncompact (§5.1.3.2): Mn = Mp − (Mp − Mr)(λ − λp)/(λr − λp), Mr = Fy·S (Eq. 5.16): flange " + c.F.Moment(Mlf) + ", web " + c.F.Moment(Mlw)
            : "Compact (§5.1.3.1): Mp = Fy·Z = " + c.F.Moment(Mp));
        // The ceiling goes to Ltb as Mtop, and real Cb is applied.
        return Ltb(c, Fy, Cb, Mp, Mtop, Mr, false, steps, "Box section", 0, 0, 0);
    }

    // effective width method for a slender box under bending (Table 2.13)
    private static double BoxSeff(ShapeData s, double bFl, double hWeb, double b, double dw, double Fyt, List<string> steps)
    {
        // Computes the effective modulus of a box with a slender compression flange or webs by
        // taking the ineffective strips out of the gross section and moving the neutral axis.
        double t = s.T;
        // reduction factor of an internal element, Eqs. 2.17–2.18
        Func<double, double, double, double> rho = (bt, k, psi) =>
        {
            // Plate slenderness from b/t, Fy in t/cm² and kσ. For example b/t = 60 with Fy = 2.4
            // t/cm² and kσ = 4 gives λ = 1.056 and ρ = (1.162 − 0.26)/1.116 = 0.808.
            double lam = bt / 44.0 * Math.Sqrt(Fyt / k);
            // A non-positive λ counts as fully effective, and ρ never exceeds 1.
            return lam <= 0 ? 1.0 : Math.Min(1.0, (1.1 * lam - 0.16 - 0.1 * psi) / (lam * lam));
        };

        // The flange is in uniform compression (kσ = 4, ψ = 1).
        double rhoFl = rho(b / t, 4.0, 1.0);
        double raw = dw / t;
        // The webs are in bending (kσ = 23.9, ψ = −1).
        double rhoWeb = rho(raw, 23.9, -1.0);

        double gross = s.A;
        double Iraw = s.ISection;

        // removed area, its first and second moments about the section centroid
        double A = 0, sumA = 0, sA = 0;
        // The lost flange area is taken at the flange's mid-thickness, a distance yFlg above the
        // gross centroid.
        double flange = (1.0 - rhoFl) * b * t;                                                   // compression flange: reduction about its center
        double yFlg = hWeb / 2.0 - t / 2.0;
        A += flange; sumA += flange * yFlg; sA += flange * yFlg * yFlg;
        // Only the compression half of each web can lose area.
        double wEff = dw / 2.0;                                                                  // compression half of the bending web
        double wOut = rhoWeb * wEff;
        double wRed = wEff - wOut;
        if (wRed > 0)                                                                            // ineffective part of each web
        {
            // 0.4 of the effective width stays next to the compression flange and the rest next to
            // the axis; the ineffective strip sits between them, and this is its centre.
            double yWeb = wEff - 0.4 * wOut - wRed / 2.0;
            double area = wRed * t;
            A += 2 * area;
            sumA += 2 * area * yWeb;
            // Both webs lose the same strip, so each term is doubled.
            sA += 2 * (area * yWeb * yWeb + t * wRed * wRed * wRed / 12.0);                       // including the strips' own inertia
        }

        double Ag = gross - A;
        // Removing compression-side area moves the neutral axis away from the compression flange;
        // ht is that shift.
        double ht = -sumA / Ag;                                            // shift of the neutral axis
        // The parallel-axis terms bring the inertia back to the new axis.
        double Ieff = Iraw - sA - Ag * ht * ht;
        // The modulus is taken at the compression fibre, now hWeb/2 − ht from the neutral axis.
        double Seff = Ieff / (hWeb / 2.0 - ht);

        Func<string, double, double, double, double, string> line = (what, bt, k, psi, r) =>
        {
            double lam = bt / 44.0 * Math.Sqrt(Fyt / k);
            string note = r >= 1.0 ? "" : $"; ρ = (1.1λp − {DesignFormat.Num(0.16 + 0.1 * psi, 3)})/λp² = (1.1 × {DesignFormat.Num(lam, 3)} − {DesignFormat.Num(0.16 + 0.1 * psi, 3)})/{DesignFormat.Num(lam, 3)}² = {DesignFormat.Num(r, 3)} (Eq. 2.17)";
            return $"{what}: λp = (b/t)/44·√(Fy/kσ) = {DesignFormat.Num(bt, 4)}/44 × √({DesignFormat.Num(Fyt, 3)}/{DesignFormat.Num(k, 3)}) = {DesignFormat.Num(lam, 3)} (Eq. 2.18, Fy in t/cm², ψ = {(psi > 0 ? "1" : "−1")}){(r >= 1.0 ? " → ρ = 1 (fully effective)" : note)}";
        };
        steps.Add(line($"Compression flange, b = {DesignFormat.Mm(b)}, t = {DesignFormat.Mm(t)}, kσ = 4", b / t, 4.0, 1.0, rhoFl));
        steps.Add(line("Webs, dw = " + DesignFormat.Mm(dw) + " (bending, kσ = 23.9)", raw, 23.9, -1.0, rhoWeb));
        steps.Add($"Effective section (Table 2.13): flange ρ = {DesignFormat.Num(rhoFl, 3)}, webs ρ = {DesignFormat.Num(rhoWeb, 3)} → Seff = {DesignFormat.Mm3(Seff)} (S = {DesignFormat.Mm3(s.S)})");
        // The result is capped at the gross modulus.
        return Math.Min(Seff, s.S);                       // Seff ≤ S
    }

    // round hollow sections in bending
    private double Round(MemberContext c, double Fy, List<string> steps)
    {
        // Interpolates between Mp and My by D/t. The limits here divide by Fy rather than √Fy.
        ShapeData S = c.S;
        double Fyw = Fy / K;                  // t/cm²
        double lam = S.D / S.T;
        // At Fy = 2.4 t/cm² the limits are 68.75 and 87.9.
        double lpf = 165.0 / Fyw;
        double lrf = 211.0 / Fyw;

        double Mp = Fy * S.Z;
        double My = Fy * S.S;
        double Mn;
        if (lam <= lpf)
        {
            Mn = Mp;
            steps.Add($"D/t = {DesignFormat.Num(lam, 4)} ≤ 165/Fy = {DesignFormat.Num(lpf, 4)}: compact, Mn = Mp = Fy·Z = {c.F.Moment(Mn)}");
        }
        else if (lam <= lrf)
        {
            // Linear drop from Mp to My between the two limits.
            Mn = Mp - (Mp - My) * (lam - lpf) / (lrf - lpf);
            steps.Add($"D/t = {DesignFormat.Num(lam, 4)} ≤ 211/Fy = {DesignFormat.Num(lrf, 4)}: noncompact, Mn = Mp − (Mp − My)(λ − λp)/(λr − λp) = {c.F.Moment(Mn)} (Eq. 5.16)");
        }
        else
        {
            // beyond λr: Q of Eq. 4.10 applied to the yield moment
            double Q = Math.Min(1.0, 0.033 * c.E / (Fy * lam) + 2.0 / 3.0);
            // Beyond λr the yield moment is scaled by the same Q as in axial compression.
            Mn = Q * My;
            steps.Add($"D/t = {DesignFormat.Num(lam, 4)} > 211/Fy = {DesignFormat.Num(lrf, 4)}: slender – Mn = Q·Fy·S with Q of Eq. 4.10 = {DesignFormat.Num(Q, 3)} → {c.F.Moment(Mn)} (approximation; ECP 205-2007 gives no rule)");
        }
        return Mn;
    }

    // ===================================================================================
    // §5.2 — shear
    // ===================================================================================

    // web shear (Eqs. 5.22–5.24)
    private static double WebShear(double Fy, double Aw, double ht, List<string> steps, string what)
    {
        // Returns the nominal web shear for area Aw and slenderness ht in three ranges; the step
        // text is appended to steps.
        double sq = Math.Sqrt(Fy / K);
        double l1 = 112.0 / sq;          // Cv = 1
        // At Fy = 2.4 t/cm² the limits are 72.3 and 89.7.
        double l2 = 139.0 / sq;          // Cv < 1
        double Vn;
        string range;
        if (ht <= l1)
        {
            Vn = 0.6 * Fy * Aw;
            range = $"≤ 112/√Fy = {DesignFormat.Num(l1, 4)}: Vn = 0.6·Fy·Aw (Eq. 5.22)";
        }
        else if (ht <= l2)
        {
            // Scaled by (112/√Fy)/(h/tw), which is 1 at the first limit and falls as h/tw grows.
            Vn = 0.6 * Fy * Aw * l1 / ht;
            range = $"≤ 139/√Fy = {DesignFormat.Num(l2, 4)}: Vn = 0.6·Fy·Aw·(112/√Fy)/(h/tw) (Eq. 5.23)";
        }
        else
        {
            // Elastic range, with the t/cm² constant converted to MPa by K.
            Vn = Aw * 9500 * K / (ht * ht);        // 9500 t/cm² in MPa
            range = $"> 139/√Fy = {DesignFormat.Num(l2, 4)}: Vn = Aw·9500/(h/tw)² (Eq. 5.24)" + (ht > 260 ? "; h/tw > 260 – stiffeners required (§5.2.2)" : "");
        }
        steps.Add($"{what}: Aw = {DesignFormat.Mm2(Aw)}, h/tw = {DesignFormat.Num(ht, 4)} {range}");
        return Vn;
    }

    /// <summary>
    /// Chooses the shear area and formula for the section shape and axis, then applies φv = 0.85.
    /// </summary>
    private CapacityResult Shear(MemberContext c, double Fy)
    {
        ShapeData S = c.S;
        var steps = new List<string>();

        double Vn;
        string clause = Cl("§5.2.2");
        switch (S.Shape)
        {
            case SectionShape.WideFlange:
            case SectionShape.Channel:
                // The shear area uses the full depth of every web, while the slenderness uses the
                // web height HWeb.
                if (!S.Minor) Vn = WebShear(Fy, S.Parts * S.H * S.Tw, S.HWeb / S.Tw, steps, $"Web (Aw = d·tw, {S.HWebDef("h", true)})");
                else
                {                                  // §5.2.2: minor axis – the flanges, Aw = 2·b·tf
                    // For minor-axis shear the two flanges act as the web, with no slenderness
                    // reduction.
                    Vn = 0.6 * Fy * 2 * S.B * S.Tf;
                    steps.Add($"Minor axis: the flanges, Aw = 2·b·tf = {DesignFormat.Mm2(2 * S.B * S.Tf)}, Vn = 0.6·Fy·Aw (§5.2 applied to the flanges)");
                }
                break;
            case SectionShape.HollowRect:
                // two walls in the plane of the shear
                double depth = S.Minor ? S.B : S.H;         // depth in the plane of action
                // The two walls parallel to the shear carry it, each with clear height d − 3t.
                Vn = WebShear(Fy, 2 * depth * S.T, (depth - 3 * S.T) / S.T, steps, $"Two webs (Aw = 2·d·t, h = d − 3t)");
                break;
            case SectionShape.HollowCircle:
                // Half the gross area of a round tube is taken as the shear area.
                Vn = 0.6 * Fy * S.A / 2.0;                  // half the area taken as web
                steps.Add($"Round HSS: Vn = 0.6·Fy·Ag/2 = {c.F.Force(Vn)}");
                break;
            case SectionShape.Tee:
                if (!S.Minor) Vn = WebShear(Fy, S.H * S.Tw, S.H / S.Tw, steps, "Stem (Aw = d·tw)");
                else
                {                                  // §5.2.2: minor axis – the flange, Aw = bf·tf
                    Vn = 0.6 * Fy * S.B * S.Tf;
                    steps.Add($"Minor axis: Aw = bf·tf = {DesignFormat.Mm2(S.B * S.Tf)}, Vn = 0.6·Fy·Aw");
                }
                break;
            case SectionShape.Angle:
                double depA = S.Minor ? S.B : S.H;       // leg in the plane of bending
                // The leg in the plane of bending carries the shear, once for each piece.
                Vn = WebShear(Fy, S.Parts * depA * S.T, depA / S.T, steps, S.Parts > 1 ? "The two legs in the plane of bending (Aw = 2·b·t)" : "Leg in the plane of bending (Aw = b·t)");
                break;
            case SectionShape.Circle:
                // A solid round uses three quarters of its area as Aw.
                Vn = 0.6 * Fy * 0.75 * S.A;                 // Aw = 3/4·A
                steps.Add($"Solid round: Aw taken as 0.75·A (peak shear stress 4/3 of the average), Vn = 0.6·Fy·Aw");
                clause = Cl("§5.2.2 (solid section)");
                break;
            default:
                // Other solid sections use two thirds of their area as Aw.
                Vn = 0.6 * Fy * (2.0 / 3.0) * S.A;          // Eq. 5.22 with Aw = 2/3·A (peak shear 1.5 × average)
                steps.Add($"Solid rectangle: Aw taken as 2/3·A (peak shear stress 1.5 × average), Vn = 0.6·Fy·Aw");
                clause = Cl("§5.2.2 (solid section)");
                break;
        }

        // Every shape ends here, so φv is applied exactly once.
        double phiVn = PhiV * Vn;
        steps.Add($"φvVn = 0.85 × {c.F.Force(Vn)} = {c.F.Force(phiVn)}");
        return new CapacityResult(phiVn, clause, steps);
    }
}
