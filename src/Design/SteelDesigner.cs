/*
 * Designs one steel frame member for one load combination against AISC 360-22 or ECP 205-2026, in
 * LRFD or ASD form, and returns a list of DesignCheck entries. Each entry carries a demand, an
 * available capacity, a unity ratio, a clause and step-by-step working. Check is the entry point:
 * it works out tension and compression capacities first, and then, unless the member is a truss
 * element, runs flexure and shear once for the given orientation and once for the orientation
 * returned by Other(). It then adds torsion and the H1/H3 interaction checks built from those
 * ratios. Every nominal strength passes through Cap, so each CapacityResult value is already an
 * available strength (φRn or Rn/Ω). The only state is the two readonly flags fixed at
 * construction, so one instance can serve any number of members, and Finish is a separate call
 * that writes section data and code notes into a MemberDesign.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Steel member design to AISC 360-22 (LRFD φ / ASD Ω) and
/// ECP 205-2026 "Egyptian Code of Practice for Design and Construction of Steel Structures and Bridges"
/// (LRFD φ / ASD Ω per its §2.4.2).
/// Tension, compression (flexural / flexural-torsional buckling, slender elements), flexure (LTB and local buckling),
/// shear, torsion, combined axial + flexure (H1) and combined with torsion (H3) per code.
/// </summary>
public sealed class SteelDesigner(SteelDesignCode code,
    SteelDesignMethod method = SteelDesignMethod.Lrfd) : IMemberDesigner
{
    /// <summary>
    /// Fixed once from the constructor argument. Every Cl/Q label and every code-specific branch
    /// reads this flag: the ECP column curve, the ECP flexure routines, the Table 3.1 slenderness
    /// checks and FinishEcp.
    /// </summary>
    private readonly bool _ecp = code == SteelDesignCode.Ecp205;
    /// <summary>
    /// Switches Cap from φ·Rn to Rn/Ω, Alpha from 1.0 to 1.6, and all step text between the LRFD
    /// and ASD forms.
    /// </summary>
    private readonly bool _asd = method == SteelDesignMethod.Asd;

    /// <summary>
    /// Standard and Method only echo the constructor arguments; nothing in the class changes after
    /// construction.
    /// </summary>
    public SteelDesignCode Standard { get; } = code;
    public SteelDesignMethod Method { get; } = method;

    /// <summary>Load factor α applied to ASD demands in the second-order checks: 1.6 for ASD, 1.0 for LRFD.</summary>
    public double Alpha => _asd ? 1.6 : 1.0;

    /// <summary>
    /// Parameterless form, which defaults to AISC 360-22 with LRFD.
    /// </summary>
    public SteelDesigner() : this(SteelDesignCode.Aisc360, SteelDesignMethod.Lrfd) { }

    /// <summary>
    /// Produces a report label such as "AISC 360-22 (LRFD)" or "ECP 205-2026 (ASD)".
    /// </summary>
    public string Code => (_ecp ? "ECP 205-2026" : "AISC 360-22") + (_asd ? " (ASD)" : " (LRFD)");

    /// <summary>Available capacity from the code's resistance factor φ (LRFD) or safety factor Ω (ASD).</summary>
    private double Cap(double phi, double omega, double rn) => _asd ? rn / omega : phi * rn;

    /// <summary>Step text for φRn (LRFD) / Rn/Ω (ASD) from the two factors and the nominal strength text.</summary>
    private string Avail(string sym, string omegaSym, double phi, double omega, string rnText, double value,
        DesignFormat fmt, bool moment) =>
        _asd ? $"{sym}n/Ω{omegaSym} = {rnText} / {DesignFormat.Num(omega, 4)} = {(moment ? fmt.Moment(value) : fmt.Force(value))}"
             : $"φ{sym}n = {DesignFormat.Num(phi, 4)} × {rnText} = {(moment ? fmt.Moment(value) : fmt.Force(value))}";

    /// <summary>Clause reference as (AISC clause, ECP 205-2026 clause).</summary>
    private string Cl(string aisc, string ecp) => (_ecp ? $"ECP 205-2026 {ecp}" : $"AISC 360-22 {aisc}");
    /// <summary>
    /// Unlike Cl, returns the bare text for the active code with no code-name prefix; it is used
    /// for equation numbers embedded in step strings, while Cl fills the Clause field.
    /// </summary>
    private string Q(string aisc, string ecp) => _ecp ? ecp : aisc;

    /// <summary>
    /// Rejects a material whose steel data has Fy or Fu at zero or below. Both values later serve
    /// as divisors (√(E/Fy), Fy/Fe) or as the strength itself. When the member passes, reason stays
    /// an empty string.
    /// </summary>
    public bool Supports(MemberContext c, out string reason)
    {
        // Set first because an out parameter must be assigned on every return path.
        reason = "";
        if (SteelMaterial.Of(c.Material).Fy <= 0 || SteelMaterial.Of(c.Material).Fu <= 0)
        { reason = "Steel material needs Fy and Fu."; return false; }
        return true;
    }

    /// <summary>
    /// Step order matters: phiT and phiPc are computed before anything else because the ECP
    /// slenderness checks and the H1 denominator reuse them. Truss members return before any
    /// bending work. The returned list keeps the order in which the checks are added.
    /// </summary>
    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        // The context comes already oriented to one bending axis (s.Minor tells which); stresses
        // are combined with section areas and moduli throughout, so Fy, Fu and E must share one
        // stress unit.
        ShapeData s = c.S; double E = c.E;
        double Fy = SteelMaterial.Of(c.Material).Fy, Fu = SteelMaterial.Of(c.Material).Fu;
        // Truss members: axial design only.
        bool truss = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        var list = new List<DesignCheck>();

        // ---- Tension (governed by the code's yield / rupture limits) ----
        double Tu = f.MaxTension;
        // The net effective area and its explanatory text (AeText) both come from the context;
        // rupture uses this area and yielding uses the gross area s.A.
        double Ae = c.Ae;
        // Example: Fy = 250 and A = 2000 give Fy·Ag = 500,000, so LRFD yields 0.9 × 500,000 =
        // 450,000 and ASD yields 500,000 / 1.67 ≈ 299,400. Rupture uses Fu·Ae with φ = 0.75 or Ω =
        // 2.0.
        double phiTy = Cap(0.9, 1.67, Fy * s.A), phiTu = Cap(0.75, 2.0, Fu * Ae);
        // The smaller of yield and rupture governs. It is kept even when there is no tension,
        // because H1 falls back to it as Pc when the member has no compression.
        double phiT = Math.Min(phiTy, phiTu);
        // The check is listed only when the combination produces tension; the step text names
        // whichever limit state gave phiT.
        if (Tu > 0)
            list.Add(new DesignCheck
            {
                Name = "Tension",
                Clause = Cl("§D2", "§4.2"),
                Demand = c.F.Force(Tu),
                Capacity = c.F.Force(phiT),
                Ratio = Tu / phiT,
                    Steps =
                    [
                        $"Yielding: {(_asd ? $"Pn/Ωt = Fy·Ag/1.67 = {DesignFormat.StressNum(Fy)} × {DesignFormat.Mm2Num(s.A)} / 1.67" : $"φPn = 0.90·Fy·Ag = 0.90 × {DesignFormat.StressNum(Fy)} × {DesignFormat.Mm2Num(s.A)}")} = {c.F.Force(phiTy)}{Q(" (Eq. D2-1)", " (Eq. 4.1)")}",
                        $"Rupture: {c.AeText}",
                        $"{(_asd ? $"Pn/Ωt = Fu·Ae/2.00 = {DesignFormat.StressNum(Fu)} × {DesignFormat.Mm2Num(Ae)} / 2.00" : $"φPn = 0.75·Fu·Ae = 0.75 × {DesignFormat.StressNum(Fu)} × {DesignFormat.Mm2Num(Ae)}")} = {c.F.Force(phiTu)}{Q(" (Eq. D2-2)", " (Eq. 4.2)")}",
                        phiTy <= phiTu ? "Yielding of the gross section governs." : "Rupture of the net section governs.",
                    ],
            });

        // ---- Compression (code-specific: Fcr, slender elements) ----
        double Pu = f.MaxCompression;
        // Compression capacity is always computed. When Pu > 0 it feeds the compression check, the
        // ECP slenderness exemption (Pu < 0.2·phiPc) and the H1 denominator.
        CapacityResult cp = Compression(c, Fy, E);
        double phiPc = cp.Value;
        // Pu is the largest compression along the member; with no compression the capacity is
        // still available but no check is listed.
        if (Pu > 0)
            list.Add(new DesignCheck
            {
                Name = "Compression",
                Clause = cp.Clause,
                Demand = c.F.Force(Pu),
                Capacity = c.F.Force(phiPc),
                Ratio = Pu / phiPc,
                Steps = cp.Steps,
            });

        // ECP only. It adds the Table 3.1 slenderness checks, which are reported but change no
        // capacity; AISC gets only the Lc/r > 200 note inside Compression.
        if (_ecp) Slenderness(list, c, truss, Tu, Pu, phiPc, phiT);

        // ---- Built-up members: connector spacing under compression / tension ----
        if (s.Parts > 1 && (Pu > 0 || Tu > 0)) list.Add(ConnectorSpacing(c, Pu > 0, Tu > 0));

        // Truss members stop here, after the axial, slenderness and connector checks, so they get
        // no flexure, shear, torsion or interaction entries.
        if (truss) return list;                                // truss members: axial only

        // ---- Flexure + shear + torsion ----
        MemberContext cMajor = c.Other();
        // Other() gives the same member and forces about the second bending axis. Each
        // FlexureCheck/ShearCheck pair therefore runs once per axis, and the first call's outputs
        // become the x terms of H1 while the second call's become the y terms.
        MemberForces fMajor = f.Other();
        // Both calls receive the same Pu, because moment amplification is applied about each axis
        // separately; Mu comes back as zero when the member has no moment about that axis.
        FlexureCheck(list, c, f, Fy, E, Pu, out double mu, out double phiB);
        FlexureCheck(list, cMajor, fMajor, Fy, E, Pu, out double muMajor, out double phiBMajor);
        // ShearCheck returns Vr/Vc, or 0 when there is no shear; these ratios are used again only
        // by the HSS torsion interaction.
        double vRatio = ShearCheck(list, c, f, Fy, E);
        double vRatioMajor = ShearCheck(list, cMajor, fMajor, Fy, E);

        // Listed only when the analysis was first-order and the member is in compression; it
        // reports whether the first-order method itself is permitted.
        if (c.FirstOrder && Pu > 0) FirstOrderLimit(list, c, Pu, Fy, E);

        // The largest absolute torque along the member; unlike the axial values it has no sign.
        double Tu2 = f.MaxAbsT;
        // Only hollow sections take the combined-with-torsion interaction further down.
        bool isHss = s.Shape is SectionShape.HollowRect or SectionShape.HollowCircle;
        // The torsion capacity is computed even with no torque, because the HSS interaction
        // threshold 0.2·phiTor uses it.
        var tor = Torsion(c, Fy, E);
        double phiTor = tor.Value;
        // The threshold scales with the flexural capacity so that numerical noise in the torque is
        // ignored. For example, phiB = 2×10⁸ hides any torque below 200, while a phiB below 1
        // leaves a fixed threshold of 1×10⁻⁶.
        if (Tu2 > 1e-6 * Math.Max(1, phiB))
            list.Add(new DesignCheck { Name = "Torsion", Clause = tor.Clause, Demand = c.F.Moment(Tu2), Capacity = c.F.Moment(phiTor), Ratio = Tu2 / phiTor, Steps = tor.Steps });

        // ---- Combined axial + flexure (H1); conservative: largest Pr, Mrx, Mry along the member ----
        double Pr = Pu > 0 ? Pu : Tu;
        // Compression takes precedence when the member has both compression and tension. A member
        // with neither gets Pr = 0 and Pc = phiT, so p becomes 0 and no division by zero occurs.
        double Pc = Pu > 0 ? phiPc : phiT;
        // A zero flexural capacity gives a zero moment term instead of an infinite one.
        double p = Pr / Pc, mx = phiB > 0 ? mu / phiB : 0, my = phiBMajor > 0 ? muMajor / phiBMajor : 0;
        // Runs for axial force with a moment about either axis, or for biaxial bending without
        // axial force. A single moment on its own is already covered by the flexure check.
        if ((Pr > 0 && (mu > 0 || muMajor > 0)) || (mu > 0 && muMajor > 0))
        {
            // Example: p = 0.30, mx = 0.40 and my = 0.20 give 0.30 + 8/9 × 0.60 = 0.833 (Eq.
            // H1-1a). With p = 0.10 and the same moment ratios, Eq. H1-1b gives 0.05 + 0.60 =
            // 0.65.
            double h1 = p >= 0.2 ? p + 8.0 / 9.0 * (mx + my) : p / 2 + mx + my;
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure",
                Clause = p >= 0.2 ? Cl("Eq. H1-1a", "§8.2, Eq. 8.1a") : Cl("Eq. H1-1b", "§8.2, Eq. 8.1b"),
                Demand = $"Pr/Pc = {DesignFormat.Num(p, 3)}, Mrx/Mcx = {DesignFormat.Num(mx, 3)}, Mry/Mcy = {DesignFormat.Num(my, 3)}",
                Capacity = "1.0",
                Ratio = h1,
                Steps =
                [
                    $"Pr = {c.F.Force(Pr)} ({(Pu > 0 ? "compression" : Tu > 0 ? "tension" : "none")}), Pc = {c.F.Force(Pc)}",
                    $"Mrx = {c.F.Moment(mu)}, Mcx = {c.F.Moment(phiB)};  Mry = {c.F.Moment(muMajor)}, Mcy = {c.F.Moment(phiBMajor)}",
                    p >= 0.2
                        ? $"Pr/Pc ≥ 0.2: Pr/Pc + 8/9·(Mrx/Mcx + Mry/Mcy) = {DesignFormat.Num(p, 3)} + 8/9 × ({DesignFormat.Num(mx, 3)} + {DesignFormat.Num(my, 3)}) = {DesignFormat.Num(h1, 4)}"
                        : $"Pr/Pc < 0.2: Pr/(2Pc) + Mrx/Mcx + Mry/Mcy = {DesignFormat.Num(p / 2, 3)} + {DesignFormat.Num(mx, 3)} + {DesignFormat.Num(my, 3)} = {DesignFormat.Num(h1, 4)}",
                    "The largest Pr, Mrx and Mry along the member are combined (conservative).",
                ],
            });
        }

        // ---- Combined with torsion (H3 / §8.4.1) — HSS only, applied when Tr > 0.2·Tc ----
        if (isHss && Tu2 > 0.2 * phiTor)
        {
            // Both shear directions reduce to one Vr/Vc by taking the larger ratio, which is
            // conservative.
            double vr = Math.Max(vRatio, vRatioMajor), tr = Tu2 / phiTor;
            // Example: p = 0.20, mx = 0.30, my = 0, vr = 0.20 and tr = 0.30 give 0.50 +
            // (0.50)² = 0.75. The interaction terms are added linearly and the
            // shear-plus-torsion sum is squared.
            double h3 = p + mx + my + Math.Pow(vr + tr, 2);
            list.Add(new DesignCheck
            {
                Name = "Combined with torsion",
                Clause = Cl("Eq. H3-6", "§8.4.1, Eq. 8.4"),
                Demand = "Tr/Tc = " + DesignFormat.Num(tr, 3),
                Capacity = "1.0",
                Ratio = h3,
                Steps =
                [
                    $"Tr = {c.F.Moment(Tu2)} > 0.2·Tc = {c.F.Moment(0.2 * phiTor)} → (Pr/Pc + Mrx/Mcx + Mry/Mcy) + (Vr/Vc + Tr/Tc)²",
                    $"= ({DesignFormat.Num(p, 3)} + {DesignFormat.Num(mx, 3)} + {DesignFormat.Num(my, 3)}) + ({DesignFormat.Num(vr, 3)} + {DesignFormat.Num(tr, 3)})² = {DesignFormat.Num(h3, 3)} (Vr/Vc: the larger of the two directions)",
                ],
            });
        }
        return list;
    }

    /// <summary> Flexural resistance for one bending axis (c must already be oriented to that axis); returns demand Mu and capacity φb.</summary>
    private void FlexureCheck(List<DesignCheck> list, MemberContext c, MemberForces f,
        double Fy, double E, double Pu, out double Mu, out double phiB)
    {
        // The context must already be oriented to the axis being checked; the same routine serves
        // both axes, and Check swaps the orientation through Other().
        ShapeData s = c.S;
        // mf is the largest first-order moment magnitude along the member; the step text reports
        // it before amplification.
        double mf = f.MaxAbsM;
        // Cb comes from the context for this force set and goes into every LTB branch of Flexure.
        double cb = c.CbFor(f);
        CapacityResult fl = Flexure(c, Fy, E, cb);
        // DesignEngine.B1 receives EI about this axis and the α-scaled axial force, and returns
        // B1, Cm and Pe1, which are used here and in the step text.
        var danalyzed = DesignEngine.B1(c, f, E * s.I, Alpha * Pu);
        double b1 = danalyzed.B1;
        double cm = danalyzed.Cm;
        double pe = danalyzed.Pe1;
        // ECP P-M: where the analysis is first-order the amplification A (Eq. 3.13) replaces B1.
        bool ecpA = _ecp && c.FirstOrder && Pu > 0;
        double pcr = 0;
        if (ecpA)
        {
            // KL for this orientation; a zero length gives an infinite Pcr and so no amplification
            // beyond Cm.
            double k = c.KL;
            pcr = k > 0 ? Math.PI * Math.PI * E * s.I / (k * k) : double.PositiveInfinity;
            // Example: Cm = 0.85, αPu = 100 and Pcr = 1000 give 0.85 / 0.9 = 0.944, which is
            // raised to 1.0. When αPu ≥ Pcr, b1 becomes infinite and the step text reports
            // buckling.
            b1 = Alpha * Pu >= pcr ? double.PositiveInfinity : Math.Max(1.0, cm / (1.0 - Alpha * Pu / pcr));
        }
        // The amplified demand is produced by the forces object from b1; Mu, not mf, is both the
        // flexure demand and the H1 moment term.
        Mu = f.AmplifiedMax(b1);
        // The flexural capacity is passed back for H1 even when no flexure check is listed.
        phiB = fl.Value;

        // A copy is made so the amplification step can be appended without altering the list held
        // by the CapacityResult.
        var steps = new List<string>(fl.Steps);
        if (Pu > 0)
        {
            // This branch adds text only; the b1 applied to Mu remains the value returned by
            // DesignEngine.B1.
            if (c.Dam)
                steps.Add("B1 = 1 (Direct Analysis Method: P-δ is included in the analysis)");
            else if (ecpA)
                steps.Add(double.IsInfinity(b1)
                        ? "αPr ≥ Pcr = " + c.F.Force(pcr) + ": the member buckles about this axis (A → ∞)."
                        : $"A = Cm / (1 − αPr/Pcr) = {DesignFormat.Num(cm, 4)} / (1 − {(_asd ? "1.6 × " : "")}{DesignFormat.Num(Pu, 4)} / {DesignFormat.Num(pcr, 4)}) = {DesignFormat.Num(b1, 4)} ≥ 1 (ECP 205-2026 §3.6.2.1, Eq. 3.13; Pcr = π²EI/(KL)², KL = {c.F.Length(c.KL)} with K as given; Cm = {(c.Member.DesignCm > 0 ? "given" : "from the end moments")}) → Mr = A·Mt = {DesignFormat.Num(b1, 4)} × {c.F.Moment(mf)} = {c.F.Moment(Mu)}");
            else
                steps.Add(double.IsInfinity(b1)
                        ? "Pr ≥ Pe1 = " + c.F.Force(pe) + ": the member buckles about this axis (B1 → ∞)."
                        : $"B1 = Cm / (1 − αPr/Pe1) = {DesignFormat.Num(cm, 4)} / (1 − {(_asd ? "1.6 × " : "")}{DesignFormat.Num(Pu, 4)} / {DesignFormat.Num(pe, 4)}) = {DesignFormat.Num(b1, 4)} (Pe1 = π²EI/(K1·L)², " +
                          $"EI* = EI ({(_ecp ? "ECP 205-2026 Eq. 3.16" : "AISC 360-22 App. 8.2.1")}), K1 = 1, L = {c.F.Length(c.LInPlane)}; Cm = {(c.Member.DesignCm > 0 ? "given" : "from the end moments")}"
                          + (c.FirstOrder ? "; on the total first-order moment – P-Δ not included" : "") + $") → Mr = {DesignFormat.Num(b1, 4)} × {c.F.Moment(mf)} = {c.F.Moment(Mu)}");
        }
        // The flexure check is listed only when there is a moment about this axis.
        if (mf > 0)
            list.Add(new DesignCheck
            {
                Name = s.Minor ? "Flexure (minor, My)" : "Flexure (major, Mz)",
                Clause = fl.Clause,
                Demand = c.F.Moment(Mu),
                Capacity = c.F.Moment(fl.Value),
                Ratio = Mu / fl.Value,
                Steps = steps,
            });

        // Forces Mu to zero without a moment, so the gate on H1 in Check sees no moment about this
        // axis.
        if (mf <= 0) Mu = 0;
    }

    /// <summary>Method applicability (not a capacity): the First-Order Analysis Method (AISC 360-22 App. 7.3) requires
    /// αPr ≤ 0.5·Py in all members whose stiffness contributes to lateral stability; ECP 205-2026 §3.6.2 permits the
    /// first-order multiplier A while P/Pe ≤ 1/3 (αPr ≤ Pcr/3) per axis. Reported as a unity ratio against the limit.</summary>
    private void FirstOrderLimit(List<DesignCheck> list, MemberContext c, double Pu, double Fy, double E)
    {
        // Only the α-scaled axial demand is tested. For AISC the limit compares it with the squash
        // load, and for ECP with the lower elastic buckling load of the two axes.
        ShapeData s = c.S;
        double alphaPr = Alpha * Pu;
        if (_ecp)
        {
            // §3.6.2 limit: P/Pe ≤ 1/3 about EITHER axis → αPr ≤ min(Pcr_x, Pcr_y)/3, Pcr = π²EI/(KL)².
            var shapeUp = s.OtherAxis();
            MemberContext cUp = c.Other();
            // Effective lengths come from each oriented context, so each axis uses its own K and
            // length.
            double klB = c.KL, klU = cUp.KL;
            // A zero effective length makes that axis's Pcr infinite, so that axis can never
            // govern the minimum.
            double pcrB = klB > 0 ? Math.PI * Math.PI * E * s.I / (klB * klB) : double.PositiveInfinity;
            double pcrU = klU > 0 ? Math.PI * Math.PI * E * shapeUp.I / (klU * klU) : double.PositiveInfinity;
            // Example: Pcr = 3000 about one axis and 1200 about the other give a limit of 1200 / 3
            // = 400. An αPr of 300 then reports a ratio of 0.75.
            double lim = Math.Min(pcrB, pcrU);
            list.Add(new DesignCheck
            {
                Name = "Approximate second-order limit",
                Clause = "ECP 205-2026 §3.6.2",
                Demand = c.F.Force(alphaPr),
                Capacity = c.F.Force(lim / 3),
                Ratio = alphaPr / (lim / 3),
                Steps =
                [
                    "The multiplier A (first-order analysis) is permitted while αPr ≤ Pcr/3 (§3.6.2: P/Pe ≤ 1/3).",
                    $"Pcr = π²EI/(KL)²: major {c.F.Force(pcrB)} (KL = {c.F.Length(klB)}), minor {c.F.Force(pcrU)} (KL = {c.F.Length(klU)}) → Pcr/3 = {c.F.Force(lim / 3)}",
                    $"αPr = {(_asd ? "1.6 × " : "")}{c.F.Force(Pu)} = {c.F.Force(alphaPr)};  αPr/(Pcr/3) = {DesignFormat.Num(alphaPr / (lim / 3), 3)}"
                        + (alphaPr > lim / 3 ? " > 1: the first-order method may not be used – analyse with P-Δ on (Analysis tab), then Check." : ""),
                ],
            });
            // The ECP path ends here, so no AISC App. 7.3 entry is added to the list as well.
            return;
        }
        // AISC 360-22 App. 7.3: αPr ≤ 0.5·Py per member whose flexural stiffness contributes to the lateral
        // stability (columns; braces excluded)
        if (!_ecp && DesignEngine.IsColumn(c.Member) && c.Member.DesignRole != MemberRole.Brace)
        {
            // Example: Fy = 355 and A = 5000 give Py = 1,775,000 and a limit of 0.5·Py = 887,500.
            // The check is listed only for columns that are not flagged as braces.
            double py = Fy * s.A;
            list.Add(new DesignCheck
            {
                Name = "First-order method limit", Clause = "AISC 360-22 App. 7.3", Demand = c.F.Force(alphaPr),
                Capacity = c.F.Force(0.5 * py), Ratio = alphaPr / (0.5 * py),
                Steps =
                [
                    "The First-Order Analysis Method is permitted while αPr ≤ 0.5·Py in all members whose flexural stiffness contributes to the lateral stability (the columns).",
                    $"Py = Fy·Ag = {DesignFormat.Num(Fy, 4)} × {DesignFormat.Num(s.A, 4)} = {c.F.Force(py)};  αPr = {(_asd ? "1.6 × " : "")}{c.F.Force(Pu)} = {c.F.Force(alphaPr)};  αPr/(0.5·Py) = {DesignFormat.Num(alphaPr / (0.5 * py), 3)}"
                        + (alphaPr > 0.5 * py ? " > 1: the first-order method may not be used – analyse with P-Δ on (Analysis tab), then Check." : ""),
                ],
            });
        }
    }

    private double ShearCheck(List<DesignCheck> list, MemberContext c, MemberForces f, double Fy, double E)
    {
        // Demand is the largest absolute shear about this orientation. The capacity is computed
        // before the test, but it is used only when there is shear.
        double vd = f.MaxAbsV;
        CapacityResult v = Shear(c, Fy, E);
        if (vd > 0)
        {
            // The check is named after the shear direction, which follows from which axis the
            // context is oriented to.
            list.Add(new DesignCheck { Name = c.S.Minor ? "Shear (Vz)" : "Shear (Vy)", Clause = v.Clause, Demand = c.F.Force(vd), Capacity = c.F.Force(v.Value), Ratio = vd / v.Value, Steps = v.Steps });
            // The ratio is returned to Check for the HSS torsion interaction.
            return vd / v.Value;
        }
        // Zero means no shear about this axis, which keeps the later Math.Max of the two
        // directions meaningful.
        return 0;
    }

    // ---- Torsion ----

    /// <summary>Torsional strength. Round and rectangular HSS per AISC §H3.1 / ECP §7.9 (Tn = Fcr·C); every other
    /// shape per AISC §H3.3 / ECP §8.4.2(b) with the St. Venant shear stress (warping normal stresses excluded)
    /// limited to 0.6·Fy.</summary>
    private CapacityResult Torsion(MemberContext c, double Fy, double E)
    {
        // The branch is chosen by shape: round HSS, then rectangular HSS, then a St. Venant
        // shear-stress limit for every other section.
        ShapeData s = c.S;
        var steps = new List<string>();
        if (s.Shape == SectionShape.HollowCircle)
        {
            // Uses the full member length as the torsional length; D/t drives both buckling
            // expressions.
            double dt = s.D / s.T, l = c.L;
            // The larger of the two buckling stresses is taken, capped at the shear yield stress
            // 0.6·Fy.
            double fcr = Math.Min(0.6 * Fy, Math.Max(1.23 * E / (Math.Sqrt(l / s.D) * Math.Pow(dt, 1.25)),
                                     0.6 * E / Math.Pow(dt, 1.5)));
            // Torsional constant of a round tube. Example: D = 200 and t = 10 give π × 190² × 10 /
            // 2 ≈ 567,057.
            double cGeom = Math.PI * Math.Pow(s.D - s.T, 2) * s.T / 2;
            steps.Add($"Round HSS: D/t = {DesignFormat.Num(dt, 4)}, Fcr = max(1.23E/(√(L/D)(D/t)^1.25), 0.60E/(D/t)^1.5) ≤ 0.6Fy = {DesignFormat.Stress(fcr)} ({Q("Eq. H3-2", "§7.9")})");
            steps.Add($"C = π(D − t)²t/2 = {DesignFormat.Mm3(cGeom)}; " + Avail("T", "T", 0.9, 1.67, "Fcr·C", Cap(0.9, 1.67, fcr * cGeom), c.F, true));
            // Available torque capacity is Fcr·C through Cap with φ = 0.9 or Ω = 1.67.
            return new CapacityResult(Cap(0.9, 1.67, fcr * cGeom), Cl("§H3.1", "§7.9"), steps);
        }
        if (s.Shape == SectionShape.HollowRect)
        {
            // h/t of the longer wall (h = H − 3t)
            double th = s.T, hh = Math.Max(s.H, s.B) - 3 * th;
            // The longer wall governs because it has the largest flat-width ratio.
            double ht = hh / th;
            double root = Math.Sqrt(E / Fy);
            // Example with E = 200,000 and Fy = 250: √(E/Fy) = 28.28, which puts the limits at
            // 69.3 and 86.8. An h/t of 80 then falls in the middle range, giving 150 × 69.3 / 80 ≈
            // 129.9.
            double fcr = ht <= 2.45 * root ? 0.6 * Fy
                : ht <= 3.07 * root ? 0.6 * Fy * 2.45 * root / ht
                : 0.458 * Math.PI * Math.PI * E / (ht * ht);
            // Torsional constant of a rectangular tube, with a corner correction in t³.
            double cGeom = 2 * (s.B - th) * (s.H - th) * th - 4.5 * (4 - Math.PI) * th * th * th;
            steps.Add($"Rectangular HSS: h/t = {DesignFormat.Num(ht, 4)} (longer wall, h = H − 3t) → Fcr = {DesignFormat.Stress(fcr)} ({Q("Eq. H3-3 to H3-5", "§7.9")})");
            steps.Add($"C = 2(B − t)(H − t)t − 4.5(4 − π)t³ = {DesignFormat.Mm3(cGeom)}; " + Avail("T", "T", 0.9, 1.67, "Fcr·C", Cap(0.9, 1.67, fcr * cGeom), c.F, true));
            // Same φ/Ω pair as the round tube.
            return new CapacityResult(Cap(0.9, 1.67, fcr * cGeom), Cl("§H3.1", "§7.9"), steps);
        }
        // open and solid shapes: St. Venant shear stress only, warping excluded (ECP §8.4.2(b), AISC §H3.3)
        double tPerUnit = s.TorsionStressPerUnit(out string tExpr);
        // tPerUnit is the peak shear stress produced by a unit torque, so this is the torque that
        // reaches 0.6·Fy. Example: 150 / 1×10⁻⁵ = 15,000,000.
        double ty = 0.6 * Fy / tPerUnit;                       // shear yielding τ ≤ 0.6·Fy
        steps.Add($"St. Venant torsion: {tExpr}; J = {DesignFormat.Mm4(s.J)}");
        steps.Add($"Shear yielding: τ ≤ 0.6·Fy → " + Avail("T", "T", 0.9, 1.67, "0.6Fy / (τ per unit T)", Cap(0.9, 1.67, ty), c.F, true)
            + $" ({Q("§H3.3(b)", "§8.4.2(b)")}); warping normal stresses not included");
        // Available capacity from the shear-yield torque; warping normal stresses are not added
        // anywhere in this path.
        return new CapacityResult(Cap(0.9, 1.67, ty), Cl("§H3.3 (St. Venant)", "§8.4.2 (St. Venant)"), steps);
    }

    /// <summary>
    /// Called separately from Check. It appends, in order, the material line, the section
    /// properties, the web-height description for I-shapes and channels, the lengths, the built-up
    /// details, the ASD note and then the code-specific notes.
    /// </summary>
    public void Finish(MemberContext c, MemberDesign d)
    {
        var s = c.S;
        // The material's E is reported as used, even where the code prescribes a different value
        // (FinishEcp notes that difference).
        d.Info.Add($"Fy = {DesignFormat.Stress(SteelMaterial.Of(c.Material).Fy)}, Fu = {DesignFormat.Stress(SteelMaterial.Of(c.Material).Fu)}, E = {DesignFormat.Stress(c.E)}");
        d.Info.Add($"A = {DesignFormat.Mm2(s.A)}, Ix = {DesignFormat.Mm4(s.Ix)}, Iy = {DesignFormat.Mm4(s.Iy)}, Sx = {DesignFormat.Mm3(s.Sx)}, Sy = {DesignFormat.Mm3(s.Sy)}, Zx = {DesignFormat.Mm3(s.Zx)}, Zy = {DesignFormat.Mm3(s.Zy)}, rx = {DesignFormat.Mm(s.Rx)}, ry = {DesignFormat.Mm(s.Ry)}, J = {DesignFormat.Mm4(s.J)}");
        if (s.Shape is SectionShape.WideFlange or SectionShape.Channel)
            d.Info.Add(s.Welded
                ? $"Welded (built-up) section: web height {s.HWebDef("h", false)}; flanges with the built-up limits (kc = {DesignFormat.Num(s.Kc, 3)})"
                : $"Hot-rolled section: web height {s.HWebText}");
        // The text comes ready-made from the context.
        d.Info.Add(c.LengthsText);
        if (s.Parts > 1) BuiltUpNotes(c, d);
        // The ASD note restates the Ω values that Cap and Shear use, and how the demands relate to
        // the analysis run at the ASD loads.
        if (_asd) d.Notes.Add((_ecp ? "ECP 205-2026 §2.4.2" : "AISC 360-22 §B3.2")
            + $" ASD: Ra ≤ Rn/Ω with Ωt = 1.67 (yielding) / 2.00 (rupture), Ωc = Ωb = ΩT = 1.67, Ωv = 1.67 (1.50 for rolled I-shape webs with h/tw ≤ 2.24√(E/Fy)). Ra from the ASD combinations: "
            + (c.FirstOrder ? "first-order analysis at the ASD loads (linear: not scaled by 1.6); " + (_ecp ? "A" : "B1") + " with αPr, α = 1.6." : "second-order analysis at 1.6 × the ASD loads, forces divided by 1.6; B1 with α = 1.6."));
        // ECP notes are gathered in FinishEcp; AISC notes are written inline below.
        if (_ecp)
        {
            FinishEcp(c, d);
        }
        else
        {
            // These notes mark the shapes where Flexure falls back to simplified limit states.
            if (s.Shape is SectionShape.Channel or SectionShape.Tee)
                d.Notes.Add($"Singly symmetric shape: flexural-torsional buckling by §E4; flexure limited to the yield moment (the full F9 provisions are not applied).");
            if (s.Shape == SectionShape.Angle && s.Parts == 1)
                d.Notes.Add($"Single angle: compression by §E5 (connected through the longer leg); flexure about the geometric axes, limited to the yield moment (full §F10 not applied).");
            // Open and solid shapes use the St. Venant-only torsion branch.
            if (s.Shape != SectionShape.HollowRect && s.Shape != SectionShape.HollowCircle)
                d.Notes.Add($"Torsion of open and solid shapes: St. Venant shear stress only (warping not included, §H3.3).");
        }
    }

    // ---------------------------------------------------------------- Compression (E3/E4/E5/E6/E7 / ECP 205-2026 §5)

    /// <summary>AISC 360-22 §E3 (flexural buckling), §E4 (flexural-torsional), §E5 (single angles), §E6 (built-up)
    /// or the ECP 205-2026 §5 equivalents; slender elements by the effective area of §E7 / §5.7.</summary>
    private CapacityResult Compression(MemberContext c, double Fy, double E)
    {
        // Returns the available axial strength. phiPc holds the critical stress Fcr until the end,
        // where it is multiplied by the effective area.
        ShapeData s = c.S;
        var steps = new List<string>();
        // Slenderness about each axis from the context's effective lengths and the section radii.
        double lxR = c.KLx / s.Rx, lyR = c.KLy / s.Ry;
        // The larger slenderness gives the lower Fe; the AISC > 200 note also tests this value.
        double slenderness = Math.Max(lxR, lyR);
        // The default clause covers flexural buckling; the branches below replace it when another
        // mode governs.
        string cl = Cl("§E3", "§5.3");
        double fe;
        List<SteelPlate> els;
        double area, phiPc;                                    // Fcr, effective area
        string demand, pnqClause;

        // Built-up members replace the plain slenderness with the modified (Lc/r)m of §E6.1 before
        // Fe is computed.
        if (s.Parts > 1)
        {
            // Built-up member: modified slenderness of the assembled section (§E6.1)
            BuiltUpSlenderness(c, steps, out double slx, out double sly);
            // The larger modified slenderness governs flexural buckling.
            slenderness = Math.Max(slx, sly);
            fe = Math.PI * Math.PI * E / (slenderness * slenderness);
            cl = Cl("§E3, §E6", "§5.3, §5.6");
            // Only built-up angles return true here; double channels keep flexural buckling only.
            if (BuiltUpTorsional(c, E, sly, out double tFe, out string tText))
            {
                steps.Add(tText);
                // The torsional or flexural-torsional Fe replaces the flexural one only when it is
                // lower, and the clause changes with it.
                if (tFe < fe) { fe = tFe; cl = Cl("§E4, §E6", "§5.4, §5.6"); }
            }
        }
        else if (s.Shape == SectionShape.Angle)
        {
            // AISC 360-22 §E5 / ECP 205-2026 §5.5: effective slenderness from L/ra for an angle
            // connected through one leg (planar truss case)
            double ra = s.B >= s.H ? s.Rx : s.Ry;
            // Uses the radius about the axis parallel to the longer leg and the actual length L,
            // not K·L.
            double lRatio = c.L / ra;
            // Example: L/ra = 60 gives 72 + 45 = 117, and L/ra = 100 gives 32 + 125 = 157. The
            // second branch is capped at 200.
            double effectiveSlenderness = lRatio <= 80 ? 72 + 0.75 * lRatio : Math.Min(200, 32 + 1.25 * lRatio);     // Eq. E5-1 / E5-2
            // The effective slenderness takes the place of Lc/r in the Euler stress.
            fe = Math.PI * Math.PI * E / (effectiveSlenderness * effectiveSlenderness);
            slenderness = effectiveSlenderness;
            cl = Cl("§E5, §E3", "§5.5, §5.3");
            steps.Add($"Single angle ({Q("§E5", "§5.5(a), Eq. 5.17/5.18")}, connected through the longer leg, planar truss case): L/ra = {DesignFormat.Num(c.L, 4)}/{DesignFormat.Num(ra, 4)} = {DesignFormat.Num(lRatio, 4)} → " +
                $"Lc/r = {(lRatio <= 80 ? "72 + 0.75·L/ra" : "32 + 1.25·L/ra")} = {DesignFormat.Num(effectiveSlenderness, 4)}; flexural-torsional buckling covered by {Q("§E5", "§5.5")}");
        }
        else
        {
            // Single-section members that are neither built-up nor angles start from flexural
            // buckling on the larger axis slenderness.
            fe = Math.PI * Math.PI * E / (slenderness * slenderness);               // Eq. E3-4 (flexural buckling)
            steps.Add($"x-x: Lc/r = Kx·Lx/rx = {DesignFormat.MmNum(c.KLx)}/{DesignFormat.MmNum(s.Rx)} = {DesignFormat.Num(lxR, 4)};  " +
                $"y-y: Lc/r = Ky·Ly/ry = {DesignFormat.MmNum(c.KLy)}/{DesignFormat.MmNum(s.Ry)} = {DesignFormat.Num(lyR, 4)}");
            // Only channels and tees return a flexural-torsional Fe; every other shape keeps the
            // flexural value.
            if (FlexuralTorsional(c, E, out double fet, out string ftText))
            {
                steps.Add(ftText);
                // The flexural-torsional mode governs only when its Fe is lower.
                if (fet < fe) { fe = fet; cl = Cl("§E4", "§5.4"); }
            }
        }

        if (_ecp)
        {
            // λc = √(Fy/Fe); the ECP curve uses this form in place of AISC's Fy/Fe ratio.
            double lam = Math.Sqrt(Fy / fe);                            // λc
            // Example: Fy = 250 and Fe = 250 give λc = 1 and Fcr = (1 − 0.348) × 250 = 163. With
            // λc = 2, Fcr = 0.81 × 250 / 4 ≈ 50.6.
            phiPc = lam <= 1.5 ? (1 - 0.348 * Math.Pow(lam, 1.5)) * Fy : 0.81 * Fy / (lam * lam);   // (5.2) / (5.3)
            steps.Add($"Fe = π²E/(Lc/r)² = {DesignFormat.Stress(fe)};  λc = √(Fy/Fe) = {DesignFormat.Num(lam, 3)} → Fcr = " +
                      $"{(lam <= 1.5 ? "(1 − 0.348·λc^1.5)·Fy" : "0.81·Fy/λc²")} = {DesignFormat.Stress(phiPc)} (Eq. {(lam <= 1.5 ? "5.2" : "5.3")})");
        }
        else
        {
            // Advisory only; the capacity is not changed by this note.
            if (slenderness > 200) steps.Add($"Note: Lc/r = {DesignFormat.Num(slenderness, 4)} > 200 (§E2 recommendation).");
            // Example: Fy/Fe = 1 gives 0.658 × 250 = 164.5. Fy/Fe = 3 (Fe ≈ 83.3) gives 0.877 ×
            // 83.3 ≈ 73.1.
            phiPc = Fy / fe <= 2.25 ? Math.Pow(0.658, Fy / fe) * Fy : 0.877 * fe;   // E3-2 / E3-3
            steps.Add($"Fe = {DesignFormat.Stress(fe)};  Fy/Fe = {DesignFormat.Num(Fy / fe, 4)} → Fcr = {(Fy / fe <= 2.25 ? "0.658^(Fy/Fe)·Fy" : "0.877·Fe")} = {DesignFormat.Stress(phiPc)} (Eq. {(Fy / fe <= 2.25 ? "E3-2" : "E3-3")})");
        }

        // ---- Effective area (E7) ----
        area = s.A;
        // Plate elements of the section. A round HSS gets none and is treated separately by D/t;
        // solid shapes get an empty list and keep the gross area.
        els = Elements(s);
        // λr coefficients in Elements are stored as multiples of √(E/Fy); this factor turns them
        // into actual ratios.
        double matSqrt = Math.Sqrt(E / Fy);
        if (s.Shape == SectionShape.HollowCircle)
        {
            double dt = s.D / s.T;                                 // §E7.2: Ae = (0.038E/(Fy·D/t) + 2/3)·Ag for D/t > 0.11E/Fy (≤ Ag)
            // Example with E = 200,000 and Fy = 250: the limit is 88. D/t = 100 exceeds it, giving
            // 0.038 × 200,000 / 25,000 + 2/3 = 0.971 times Ag.
            if (dt > 0.11 * E / Fy)
            {
                area = (0.038 * E / (Fy * dt) + 2.0 / 3.0) * s.A; area = Math.Min(area, s.A);
                cl += Q(", §E7.2", ", §5.7.2");
                steps.Add($"D/t = {DesignFormat.Num(dt, 4)} > 0.11E/Fy = {DesignFormat.Num(0.11 * E / Fy, 4)}: Ae = [0.038E/(Fy·D/t) + 2/3]·Ag = {DesignFormat.Mm2(area)} ({Q("Eq. E7-6", "Eq. 5.32")})");
            }
            else steps.Add($"D/t = {DesignFormat.Num(dt, 4)} ≤ 0.11E/Fy = {DesignFormat.Num(0.11 * E / Fy, 4)}: nonslender");
            // The ECP upper scope limit is reported as text only; the reduced area above still
            // applies.
            if (_ecp && dt > 0.45 * E / Fy)
                steps.Add($"D/t = {DesignFormat.Num(dt, 4)} > 0.45E/Fy = {DesignFormat.Num(0.45 * E / Fy, 4)}: outside the scope of Eq. 5.32.");
        }
        else
        {
            // Each plate is tested against λr scaled by √(Fy/Fcr), so a member buckling at a low
            // Fcr tolerates more slender plates before any reduction.
            foreach (var el in els)
            {
                double r = el.LambdaRc * matSqrt;                      // λr in material terms (√(E/Fy))
                double elLim = r * Math.Sqrt(Fy / phiPc);              // slender if λ > λr·√(Fy/Fcr)
                // The display name is split apart: "Flange (bf/2tf)" gives kind "Flange" and fmt
                // "bf/2tf". A name with no parentheses falls back to fmt "b/t".
                int open = el.Name.IndexOf(" ("), close = el.Name.LastIndexOf(')');
                string kind = open > 0 ? el.Name.Substring(0, open) : el.Name;
                string fmt = open > 0 && close > open ? el.Name.Substring(open + 2, close - open - 2) : "b/t";
                int comma = fmt.IndexOf(", ");
                // A second item inside the parentheses moves into the kind label: "Web (h/tw, X)"
                // gives kind "Web (X)" and fmt "h/tw".
                if (comma > 0) { kind = kind + " (" + fmt.Substring(comma + 2) + ")"; fmt = fmt.Substring(0, comma); }
                string limTxt = $"λr = {DesignFormat.Num(el.LambdaRc, 4)}√(E/Fy) = {DesignFormat.Num(r, 4)}, at Fcr: λr√(Fy/Fcr) = {DesignFormat.Num(elLim, 4)}";
                // Fully effective elements add a step and leave the area unchanged.
                if (el.Lambda <= elLim) { steps.Add($"{kind}: {fmt} = {DesignFormat.Num(el.Lambda, 4)} ≤ {DesignFormat.Num(elLim, 4)} ({limTxt}) → fully effective"); continue; }
                // Example: c2 = 1.49, λr = 0.56 × 28.28 = 15.84 and λ = 20 give (23.60 / 20)² ×
                // 250 = 1.393 × 250 ≈ 348.
                double fel = Math.Pow(el.C2 * r / el.Lambda, 2) * Fy;
                // Continuing the example: √(348/250) = 1.180, so be = b × (1 − 0.22 × 1.180) ×
                // 1.180 ≈ 0.874·b.
                double be = el.B * (1 - el.C1 * Math.Sqrt(fel / phiPc)) * Math.Sqrt(fel / phiPc);
                // The clamp keeps be between zero and the full width, so the area can never grow
                // and the loss per element never exceeds b·t.
                be = Math.Clamp(be, 0, el.B);
                // Each ineffective strip is removed once per identical element (Count), such as
                // the four flange outstands of an I-shape.
                area -= el.Count * (el.B - be) * el.T;
                // The slender-element clause is appended only once, however many elements are
                // slender.
                if (!cl.Contains(Q("E7", "5.7"))) cl += Q(", §E7", ", §5.7");
                // The symbol for the width in the be formula is the first character group of fmt
                // when it is a single letter ("h/tw" gives "h"); anything longer, such as "bf",
                // becomes "b".
                string e = fmt.Split('/')[0]; if (e.Length != 1) e = "b";
                double felRatio = Math.Sqrt(fel / phiPc);
                string sfx = open > 0 ? el.Name.Substring(0, open) : kind;
                steps.Add($"{kind}: {fmt} = {DesignFormat.Num(el.Lambda, 4)} > {DesignFormat.Num(elLim, 4)} ({limTxt}) → slender");
                steps.Add($"{sfx}: Fel = (c2·λr/λ)²·Fy = ({DesignFormat.Num(el.C2, 4)} × {DesignFormat.Num(r, 4)}/{DesignFormat.Num(el.Lambda, 4)})² × {DesignFormat.StressNum(Fy)} = {DesignFormat.Stress(fel)} ({Q("Eq. E7-5", "Eq. 5.30")})");
                steps.Add($"{sfx}: be = {e}·(1 − c1·√(Fel/Fcr))·√(Fel/Fcr) = {DesignFormat.MmNum(el.B)} × (1 − {DesignFormat.Num(el.C1, 4)} × {DesignFormat.Num(felRatio, 4)}) × {DesignFormat.Num(felRatio, 4)} = " +
                          $"{DesignFormat.Mm(be)}, of {e} = {DesignFormat.Mm(el.B)} ({Q("Eq. E7-3", "Eq. 5.28")})");
            }
        }
        // The effective area differs from the gross area only when some element was reduced, so
        // this test also picks which summary line is written.
        if (area < s.A) steps.Add($"Ae = Ag − Σ(b − be)·t = {DesignFormat.Mm2Num(s.A)} − {DesignFormat.Mm2Num(s.A - area)} = {DesignFormat.Mm2(area)} ({Q("§E7", "§5.7")})");
        else steps.Add($"Ae = Ag = {DesignFormat.Mm2(s.A)} (no slender element)");

        // Nominal strength is Fcr times the effective area; the equation label switches to the
        // slender-element form when the area was reduced.
        double pn = phiPc * area;
        demand = DesignFormat.Stress(phiPc) + " × " + DesignFormat.Mm2(area);
        pnqClause = Q(area < s.A ? "Eq. E7-1" : "Eq. E3-1", area < s.A ? "Eq. 5.26" : "Eq. 5.1");
        steps.Add((_asd ? $"Pn/Ωc = Fcr·Ae/Ωc = {demand} / 1.67" : $"φPn = φc·Fcr·Ae = 0.9 × {demand}") + $" = {c.F.Force(Cap(0.9, 1.67, pn))} ({pnqClause})");
        // Returns the value after Cap with φc = 0.9 or Ωc = 1.67.
        return new CapacityResult(Cap(0.9, 1.67, pn), cl, steps);
    }

    /// <summary>Elastic flexural-torsional buckling Fe for the singly-symmetric shapes E4 covers (channel symmetric
    /// about x-x, tee symmetric about y-y) — AISC 360-22 §E4 / ECP 205-2026 §5.4, with
    /// Fez = [π²E·Cw/Lcz² + GJ]/(Ag·r̄o²) and Lcz = Ky·Ly. Returns false for other shapes.</summary>
    private bool FlexuralTorsional(MemberContext c, double E, out double fe, out string text)
    {
        // Fe starts at infinity so that a shape this routine does not cover can never lower the
        // caller's Fe.
        ShapeData s = c.S; fe = double.PositiveInfinity; text = "";
        double gEff = _ecp ? 79500 : 77200;                    // shear modulus G (MPa)
        double lcy = c.KLy;                                   // Lcz taken as Ky·Ly
        if (s.Shape == SectionShape.Channel)
        {
            // channel: xo = centroid offset + shear-centre offset, r̄o² = xo² + (Ix + Iy)/A
            double flangeW = s.B - s.Tw / 2, webH = s.H - s.Tf;
            // Areas of the two flanges (measured to the web centreline) and of the web, used for
            // the centroid offset.
            double flangeArea = 2 * flangeW * s.Tf, webArea = webH * s.Tw;
            // Distance from the web centreline to the centroid.
            double barB = 2 * flangeW * s.Tf * (flangeW / 2) / (flangeArea + webArea);
            // Distance from the web centreline to the shear centre; adding it to barB gives xo.
            double channelXcm = 3 * flangeW * flangeW * s.Tf / (6 * flangeW * s.Tf + webH * s.Tw);
            // r̄o² = xo² + (Ix + Iy)/A, the polar radius about the shear centre.
            double xo = barB + channelXcm, rho = Math.Sqrt(xo * xo + (s.Ix + s.Iy) / s.A);
            // H always lies between 0 and 1 here; H = 1 would mean the shear centre and centroid
            // coincide.
            double h = 1 - xo * xo / (rho * rho);
            double fex = Math.PI * Math.PI * E / Math.Pow(c.KLx / s.Rx, 2);
            // Torsional buckling stress, with Lcz taken as Ky·Ly and the warping and St. Venant
            // terms summed.
            double fez = (Math.PI * Math.PI * E * s.Cw / (lcy * lcy) + gEff * s.J) / (s.A * (rho * rho));
            // The smaller root of the E4 quadratic. Example: Fex = Fez = 200 and H = 0.8 give 250
            // × (1 − √0.2) ≈ 138, which is below both single-mode values.
            fe = (fex + fez) / (2 * h) * (1 - Math.Sqrt(1 - 4 * fex * fez * h / Math.Pow(fex + fez, 2)));
            text = $"Flexural-torsional ({Q("§E4", "§5.4")}, channel symmetric about x-x): xo = {DesignFormat.Mm(xo)}, r̄o = {DesignFormat.Mm(Math.Sqrt(rho * rho))}, H = {DesignFormat.Num(h, 3)}, " +
                   $"Fex = {DesignFormat.Stress(fex)}, Fez = {DesignFormat.Stress(fez)} (Lcz = {c.F.Length(lcy)}) → Fe = {DesignFormat.Stress(fe)} ({Q("Eq. E4-3", "§5.4(b)")})";
            return true;
        }
        if (s.Shape == SectionShape.Tee)
        {
            // tee symmetric about y-y: yo from the flange centreline, r̄o² = yo² + (Ix + Iy)/A
            double flangeA = s.B * s.Tf, stemA = s.Tw * (s.H - s.Tf);
            // Centroid height measured from the top of the flange, from the flange and stem areas.
            double yBar = (flangeA * s.Tf / 2 + stemA * (s.Tf + (s.H - s.Tf) / 2)) / (flangeA + stemA);
            // yo is measured from the flange centreline, where the tee's shear centre lies.
            double yo = yBar - s.Tf / 2, mu = s.H - s.Tf / 2;
            // Warping constant built from the flange and stem; the section's own Cw is not used
            // for tees.
            double cw = (Math.Pow(s.Tf, 3) * Math.Pow(s.B, 3) / 4 + Math.Pow(s.Tw, 3) * Math.Pow(mu, 3)) / 36;
            double rho = Math.Sqrt(yo * yo + (s.Ix + s.Iy) / s.A);
            double h = 1 - yo * yo / (rho * rho);
            // For a tee the symmetry axis is y, so the coupled flexural mode is about y-y.
            double fey = Math.PI * Math.PI * E / Math.Pow(c.KLy / s.Ry, 2);
            double fez = (Math.PI * Math.PI * E * cw / (lcy * lcy) + gEff * s.J) / (s.A * (rho * rho));
            fe = (fey + fez) / (2 * h) * (1 - Math.Sqrt(1 - 4 * fey * fez * h / Math.Pow(fey + fez, 2)));
            text = $"Flexural-torsional ({Q("§E4", "§5.4")}, tee symmetric about y-y): yo = {DesignFormat.Mm(yo)}, r̄o = {DesignFormat.Mm(Math.Sqrt(rho * rho))}, H = {DesignFormat.Num(h, 3)}, " +
                   $"Fey = {DesignFormat.Stress(fey)}, Fez = {DesignFormat.Stress(fez)} (Lcz = {c.F.Length(lcy)}) → Fe = {DesignFormat.Stress(fe)} ({Q("Eq. E4-3", "§5.4(b)")})";
            return true;
        }
        return false;                                           // other shapes: flexural buckling only
    }

    // ---- Built-up members — AISC §E6.1 / ECP 205-2026 §5.6.1 ----

    /// <summary>Ki of §E6.1(b): 0.86 for angles in a star, 0.75 for back-to-back channels, 0.50 for other cases.</summary>
    private static double Ki(ShapeData s) =>
        s.Built == SectionArrangement.Star ? 0.86 : s.PieceName == "channels" ? 0.75 : 0.5;

    /// <summary>Connector spacing a = L/(n + 1) for n intermediate connectors.</summary>
    private static double Spacing(MemberContext c, out int n)
    {
        // A negative connector count is treated as zero, so the spacing is never longer than L.
        n = Math.Max(0, c.Member.DesignConnectors);
        // Example: L = 3000 with two intermediate connectors gives a = 1000.
        return c.L / (n + 1);
    }

    /// <summary>Modified slenderness per §E6.1: a = L/(n + 1); (Lc/r)m = (Lc/r)o for a/ri ≤ 40, else
    /// √[(Lc/r)o² + (Ki·a/ri)²]. Back-to-back pieces: modified about y-y only. Angles in a star: about both principal
    /// axes (r1, r2) with Lc = max(Kx·Lx, Ky·Ly).</summary>
    private void BuiltUpSlenderness(MemberContext c, List<string> steps, out double slx, out double sly)
    {
        ShapeData s = c.S;
        double a = Spacing(c, out int n);
        double ri = s.Ri;
        // a/ri decides whether the modification applies; ri is the smallest radius of one piece.
        double arRatio = a / ri;
        // Selects Ki from the arrangement: star 0.86, back-to-back channels 0.75, otherwise 0.50.
        double ki = Ki(s);
        bool star = s.Built == SectionArrangement.Star;
        double effL = Math.Max(c.KLx, c.KLy);   // star angles: the larger effective length about both principal axes
        // Example: (Lc/r)o = 80, Ki = 0.5 and a/ri = 50 give √(6400 + 625) ≈ 83.8. At a/ri ≤ 40
        // the value passes through unchanged.
        double slenderness(double o) => arRatio <= 40 ? o : Math.Sqrt(o * o + Math.Pow(ki * arRatio, 2));
        double lxR = star ? effL / s.R1 : c.KLx / s.Rx;     // r1, r2: principal radii of the star
        double lyR = star ? effL / s.R2 : c.KLy / s.Ry;
        // Back-to-back members keep the x-axis slenderness unmodified, because buckling about x
        // puts no shear into the connectors; star angles are modified about both axes.
        slx = star ? slenderness(lxR) : lxR;
        sly = slenderness(lyR);
        // This step text depends only on the geometry, so callers that need just slx/sly pass a
        // throwaway list.
        steps.Add($"Built-up member ({Q("§E6.1", "§5.6.1")}): {n} intermediate connector{(n == 1 ? "" : "s")} → a = L/(n + 1) = {c.F.Length(a)}; " +
            $"ri = {DesignFormat.Mm(ri)} (smallest r of one of the {s.PieceName}), a/ri = {DesignFormat.Num(arRatio, 4)}");
        steps.Add((arRatio <= 40
            ? "a/ri ≤ 40: (Lc/r)m = (Lc/r)o (" + Q("§E6.1(a)", "Eq. 5.22") + ")"
            : $"a/ri > 40: (Lc/r)m = √[(Lc/r)o² + (Ki·a/ri)²], Ki = {DesignFormat.Num(ki, 4)} ({(star ? "other cases" : "back-to-back " + s.PieceName)}; {Q("§E6.1(b)", "Eq. 5.23")})"));
        if (star)
            steps.Add($"Principal axes of the star: r1 = {DesignFormat.Mm(s.R1)}, r2 = {DesignFormat.Mm(s.R2)} (rx = {DesignFormat.Mm(s.Rx)}, ry = {DesignFormat.Mm(s.Ry)} about the legs); " +
                $"Lc = max(Kx·Lx, Ky·Ly) = {c.F.Length(effL)}: 1-1: Lc/r1 = {DesignFormat.Num(lxR, 4)} → (Lc/r)m = {DesignFormat.Num(slx, 4)};  " +
                $"2-2: Lc/r2 = {DesignFormat.Num(lyR, 4)} → (Lc/r)m = {DesignFormat.Num(sly, 4)}");
        else
            steps.Add($"x-x: Lc/r = Kx·Lx/rx = {DesignFormat.MmNum(c.KLx)}/{DesignFormat.MmNum(s.Rx)} = {DesignFormat.Num(lxR, 4)} (no shear in the connectors)" +
                $";  y-y: Lc/r = Ky·Ly/ry = {DesignFormat.MmNum(c.KLy)}/{DesignFormat.MmNum(s.Ry)} = {DesignFormat.Num(lyR, 4)} → (Lc/r)m = {DesignFormat.Num(sly, 4)}");
    }

    /// <summary>Torsional / flexural-torsional buckling of built-up angles, AISC 360-22 §E4 / ECP 205-2026 §5.4 with
    /// (Lc/r)m of §E6.1/§5.6.1. Star angles: torsional only (shear centre = centroid, Cw = 0); back-to-back:
    /// flexural-torsional about the y-y axis with Cw = 0.</summary>
    private bool BuiltUpTorsional(MemberContext c, double E, double sly, out double fe, out string text)
    {
        ShapeData s = c.S; fe = double.PositiveInfinity; text = "";
        double gEff = _ecp ? 79500 : 77200;
        // Non-angle built-up members return false, so double channels keep their flexural buckling
        // Fe.
        if (s.Shape != SectionShape.Angle) return false;
        if (s.Built == SectionArrangement.Star)                 // shear center at centroid ⇒ xo = yo = Cw = 0 ⇒ Fez = G·J/(Ix + Iy)
        {
            // Example: G = 77,200, J = 1×10⁴ and Ix + Iy = 4×10⁶ give 193. The result does not
            // depend on length, because Cw = 0.
            fe = gEff * s.J / (s.Ix + s.Iy);
            text = $"Torsional ({Q("§E4", "§5.4")}, star: shear centre at the centroid, Cw = 0): Fez = G·J/(Ix + Iy) = {DesignFormat.Num(gEff, 4)} × {DesignFormat.Num(s.J, 4)} / {DesignFormat.Num(s.Ix + s.Iy, 4)} = {DesignFormat.Stress(fe)}";
            return true;
        }
        // r̄o² from the double-angle shear-centre offset Yo about the symmetry axis.
        double rot2 = s.Yo * s.Yo + (s.Ix + s.Iy) / s.A;
        double h = 1 - s.Yo * s.Yo / rot2;
        // Uses the modified slenderness from BuiltUpSlenderness, which carries the connector
        // effect into the flexural-torsional mode.
        double fey = Math.PI * Math.PI * E / (sly * sly);        // about y-y at (Lc/r)m
        double fez = gEff * s.J / (s.A * rot2);                  // Cw = 0 for double angles
        // Same smaller-root expression as in FlexuralTorsional.
        fe = (fey + fez) / (2 * h) * (1 - Math.Sqrt(1 - 4 * fey * fez * h / Math.Pow(fey + fez, 2)));
        text = $"Flexural-torsional ({Q("§E4", "§5.4")}, double angles symmetric about y-y): yo = {DesignFormat.Mm(s.Yo)}, r̄o = {DesignFormat.Mm(Math.Sqrt(rot2))}, H = {DesignFormat.Num(h, 3)}, " +
               $"Fey = π²E/(Lc/r)m² = {DesignFormat.Stress(fey)}, Fez = G·J/(A·r̄o²) = {DesignFormat.Stress(fez)} (Cw = 0) → Fe = {DesignFormat.Stress(fe)} ({Q("Eq. E4-3", "§5.4(b)")})";
        return true;
    }

    /// <summary>Connector-spacing check for built-up members loaded in compression (§E6.2 / §5.6.2) and in tension (§D4 / §4.4).</summary>
    private DesignCheck ConnectorSpacing(MemberContext c, bool compression, bool tension)
    {
        ShapeData s = c.S;
        // Spacing uses the same connector count as the slenderness calculation, so both checks see
        // the same a.
        double a = Spacing(c, out int n);
        double arRatio = a / s.Ri;
        // The ratio stays zero unless a compression or tension limit is applied below.
        double demandRatio = 0;
        var steps = new List<string>();
        steps.Add($"a = L/(n + 1) = {c.F.Length(c.L)}/{n + 1} = {c.F.Length(a)}, ri = {DesignFormat.Mm(s.Ri)} → a/ri = {DesignFormat.Num(arRatio, 4)}");
        string capText = "";
        if (compression)
        {
            // Recomputed with a discarded step list, because only the modified slenderness is
            // needed here.
            BuiltUpSlenderness(c, new List<string>(), out double slx, out double sly);
            double lc = Math.Max(slx, sly);
            double lim = _ecp ? 2.0 / 3.0 : 0.75;                  // §5.6.2: 2/3 (Lc/r); §E6.2: 3/4 (Lc/r)
            // Example: (Lc/r) = 120 gives a limit of 90 under AISC or 80 under ECP. An a/ri of 45
            // then reports 0.5 or 0.5625.
            double maxAr = lim * lc;
            demandRatio = arRatio / maxAr;
            steps.Add($"Compression ({Q("§E6.2", "§5.6.2(a)")}): a/ri ≤ {(_ecp ? "2/3" : "3/4")} × (Lc/r) of the built-up member = {DesignFormat.Num(lim, 3)} × {DesignFormat.Num(lc, 4)} = {DesignFormat.Num(maxAr, 4)} → {DesignFormat.Num(demandRatio, 3)}");
            capText = $"a/ri ≤ {DesignFormat.Num(maxAr, 4)}";
            if (_ecp)   // §5.6.2(f): member divided into not less than three bays
            {
                bool enoughBays = n >= 2;                                // bays = n + 1
                steps.Add($"Intermittent fillers (§5.6.2(f)): the member divided into not less than three bays: {n + 1} bay{(n == 0 ? "" : "s")}" + (enoughBays ? " – OK" : " – not satisfied"));
                // With fewer than three bays the ratio is forced just above 1, so the check fails
                // even when the a/ri limit is met.
                if (!enoughBays) demandRatio = Math.Max(demandRatio, 1.01);
            }
        }
        if (tension)
        {
            // The tension limit is a fixed a/ri of 300.
            double frac = arRatio / 300;
            steps.Add($"Tension ({Q("§D4", "§4.4")}): a/ri ≤ 300 → {DesignFormat.Num(arRatio, 4)} / 300 = {DesignFormat.Num(frac, 3)}");
            // The governing ratio and capacity text come from whichever of compression or tension
            // gives the larger ratio.
            if (frac > demandRatio) { demandRatio = frac; capText = "a/ri ≤ 300"; }
            else if (capText == "") capText = "a/ri ≤ 300";
        }
        // When both actions are present, the compression clause is reported.
        return new DesignCheck
        {
            Name = "Connector spacing (built-up)", Clause = compression ? Cl("§E6.2", "§5.6.2") : Cl("§D4", "§4.4"),
            Demand = "a = " + c.F.Length(a) + ", a/ri = " + DesignFormat.Num(arRatio, 4),
            Capacity = capText, Ratio = demandRatio, Steps = steps,
        };
    }

    private void BuiltUpNotes(MemberContext c, MemberDesign d)
    {
        ShapeData s = c.S;
        double a = Spacing(c, out int n);
        // The arrangement text comes from the built-up type and the piece name.
        string arr = s.Built == SectionArrangement.Star ? "Two angles in a star" : "Two " + s.PieceName + " back to back";
        d.Info.Add($"{arr}, gusset {DesignFormat.Mm(s.Gap)}; one piece: ri = {DesignFormat.Mm(s.Ri)}; {n} intermediate connector{(n == 1 ? "" : "s")}, a = {c.F.Length(a)}");
        // States the modelling assumptions behind the built-up checks; connector strength itself
        // is not checked anywhere in this class.
        d.Notes.Add("Built-up member: A, I, S, r and J of the two pieces together (the gusset is not part of the section). " +
            "Connectors taken as welded or pre-tensioned bolts (" + Q("§E6.1", "§5.6.1(b)") + "); " +
            "the end connections must be welded or slip-resistant. " +
            "The strength of the connectors is not checked.");
        if (s.Built == SectionArrangement.Star)
            d.Notes.Add($"Star angles: the section is on its leg axes (the outstanding legs on one line, the gusset " +
                $"vertical); its product of inertia Ixy is not used by the analysis (as for single angles). Compression: " +
                $"flexural buckling about the principal axes (r1, r2) with the larger effective length, (Lc/r)m about both; " +
                $"torsional buckling with Cw = 0. Flexure about the leg axes, limited to the yield moment.");
        else if (s.PieceName == "channels")
            d.Notes.Add($"Double channel: designed as an I-shape (flange outstand bf, the web of each channel, Cw from the flanges); " +
                $"(Lc/r)m about the y-y axis.");
        else
            d.Notes.Add($"Double angles: flexural-torsional buckling with (Lc/r)m in Fey and Cw = 0; flexure limited to the " +
                $"yield moment (the further " + Q("§F9", "§6.6") + " limit states are not applied).");
    }

    // ---------------------------------------------------------------- plate elements (§E7 / ECP 205-2026 §5.7)

    /// <summary>Compression elements with their width-to-thickness ratio, λr coefficient (×√(E/Fy)), the effective-width
    /// constants c1, c2 and the number of such elements in the section.</summary>
    private static List<SteelPlate> Elements(ShapeData s)
    {
        // Each entry records the plate width, thickness, width-to-thickness ratio, λr coefficient
        // (times √(E/Fy)), the c1/c2 effective-width constants and how many identical plates the
        // section has.
        var e = new List<SteelPlate>();
        switch (s.Shape)
        {
            case SectionShape.WideFlange:
                // The flange outstand is half the flange width, and there are four outstands in an
                // I-shape.
                double flange = s.B / 2, web = s.HWeb;
                // A welded flange gets the kc-dependent λr coefficient 0.64√kc in place of 0.56.
                if (s.Welded) e.Add(new("Flange (bf/2tf, built-up: λr = 0.64√(kc·E/Fy), kc = " + DesignFormat.Num(s.Kc, 3) + ")", flange, s.Tf, flange / s.Tf, 0.64 * Math.Sqrt(s.Kc), 0.22, 1.49, 4));
                else e.Add(new("Flange (bf/2tf)", flange, s.Tf, flange / s.Tf, 0.56, 0.22, 1.49, 4));
                // The web count equals the number of pieces, which gives one web per channel when
                // two channels form an I-shape.
                e.Add(new($"Web{(s.Parts > 1 ? " of each channel" : "")} (h/tw, {s.HWebText})", web, s.Tw, web / s.Tw, 1.49, 0.18, 1.31, s.Parts));
                break;
            case SectionShape.Channel:
                // A channel flange is a single outstand of full width, and the section has two of
                // them.
                e.Add(new("Flange (bf/tf)", s.B, s.Tf, s.B / s.Tf, 0.56, 0.22, 1.49, 2));
                e.Add(new("Web (h/tw, " + s.HWebText + ")", s.HWeb, s.Tw, s.HWeb / s.Tw, 1.49, 0.18, 1.31, 1));
                break;
            case SectionShape.Tee:
                e.Add(new("Flange (bf/2tf)", s.B / 2, s.Tf, s.B / 2 / s.Tf, 0.56, 0.22, 1.49, 2));
                // The tee stem uses the full depth d and a λr coefficient of 0.75.
                e.Add(new("Stem (d/tw)", s.H, s.Tw, s.H / s.Tw, 0.75, 0.22, 1.49, 1));
                break;
            case SectionShape.Angle:
                // Built-up angles: each leg counted once per piece
                if (s.Parts > 1)
                {
                    // For built-up angles each leg appears once per piece, so its count is the
                    // number of pieces.
                    e.Add(new("Leg against the gusset (b/t)", s.H, s.T, s.H / s.T, 0.45, 0.22, 1.49, s.Parts));
                    e.Add(new("Outstanding leg (b/t)", s.B, s.T, s.B / s.T, 0.45, 0.22, 1.49, s.Parts));
                }
                else
                {
                    e.Add(new("Vertical leg (b/t)", s.H, s.T, s.H / s.T, 0.45, 0.22, 1.49, 1));
                    e.Add(new("Horizontal leg (b/t)", s.B, s.T, s.B / s.T, 0.45, 0.22, 1.49, 1));
                }
                break;
            case SectionShape.HollowRect:
                // walls as stiffened elements, flat width = outer dimension − 3t
                double b = s.B - 3 * s.T, h = s.H - 3 * s.T;
                // Rectangular HSS walls are stiffened elements, two of each width.
                e.Add(new("Wall b (b/t, b = B − 3t)", b, s.T, b / s.T, 1.40, 0.2, 1.38, 2));
                e.Add(new("Wall h (h/t, h = H − 3t)", h, s.T, h / s.T, 1.40, 0.2, 1.38, 2));
                break;
        }
        return e;
    }

    // ---------------------------------------------------------------- flexure

    private CapacityResult Flexure(MemberContext c, double Fy, double E, double Cb)
    {
        ShapeData s = c.S;
        var steps = new List<string>();
        // √(E/Fy) scales every slenderness limit in this routine.
        double sqrt = Math.Sqrt(E / Fy);
        double lb = c.Lb;
        // Under ECP the equation reference in the Cb note is relabelled from F1-1 to 6.1.
        steps.Add($"Cb = {DesignFormat.Num(Cb, 4)}{(_ecp ? c.CbNote.Replace("F1-1", "6.1") : c.CbNote)}, Lb = {c.F.Length(lb)}");

        // ECP has its own routines for I-shapes, channels and rectangular HSS; a null result falls
        // through to the common provisions for the remaining shapes.
        if (_ecp)
        {
            CapacityResult? ecp = FlexureEcp(c, Fy, E, Cb, steps);
            if (ecp != null) return ecp;
        }

        double mn; string cl;
        switch (s.Shape)
        {
            // Matches only major-axis bending of I-shapes and channels; minor-axis bending falls
            // to the next case.
            case SectionShape.WideFlange or SectionShape.Channel when !s.Minor:
                // Major-axis flexure: F2 lateral-torsional buckling + F3 flange local buckling; F4/F5 for noncompact/slender webs
                bool channel = s.Shape == SectionShape.Channel;
                double mpx = Fy * s.Zx, sx = s.Sx, hweb = s.H - s.Tf;
                // rts = √(√(Iy·Cw)/Sx), the radius used by the F2 lateral-torsional buckling
                // limits.
                double rts = Math.Sqrt(Math.Sqrt(s.Iy * s.Cw) / sx);
                // c = 1 for doubly symmetric shapes; a channel uses (ho/2)√(Iy/Cw).
                double cFac = channel ? hweb / 2 * Math.Sqrt(s.Iy / s.Cw) : 1.0;

                // F2: plastic / inelastic / elastic LTB with Lp / Lr
                double lpLtb = 1.76 * s.Ry * sqrt;
                double fl = 0.7 * Fy;
                // J·c/(Sx·ho) appears in both Lr and the elastic critical stress.
                double jcOver = s.J * cFac / (sx * hweb);
                double lr = 1.95 * rts * E / fl * Math.Sqrt(jcOver + Math.Sqrt(jcOver * jcOver + 6.76 * Math.Pow(fl / E, 2)));
                // Linear interpolation between Mp at Lp and 0.7·Fy·Sx at Lr, scaled by Cb and
                // capped at Mp. Example: Mp = 500, FL·Sx = 300, Lb halfway and Cb = 1 give 400.
                if (lb <= lpLtb) mn = mpx; else if (lb <= lr) mn = Math.Min(mpx, Cb * (mpx - (mpx - fl * sx) * (lb - lpLtb) / (lr - lpLtb)));
                else { double fcr = Cb * Math.PI * Math.PI * E / (lb / rts) / (lb / rts) * Math.Sqrt(1 + 0.078 * jcOver * Math.Pow(lb / rts, 2)); mn = Math.Min(mpx, fcr * sx); }
                steps.Add($"Mp = Fy·Zx = {c.F.Moment(mpx)};  Lp = 1.76·ry·√(E/Fy) = {c.F.Length(lpLtb)};  Lr = {c.F.Length(lr)} (Eq. F2-6, rts = {DesignFormat.Mm(rts)}, c = {DesignFormat.Num(cFac, 4)})");
                steps.Add("Lateral-torsional buckling: Lb " + (lb <= lpLtb ? "≤ Lp → Mn = Mp" : lb <= lr ? "between Lp and Lr → Eq. F2-2" : "> Lr → Eq. F2-3") + " = " + c.F.Moment(mn));

                // F3: local buckling of the compression flange
                double lam = channel ? s.B / s.Tf : s.B / (2 * s.Tf);
                // λpf = 0.38√(E/Fy); λrf is 1.0√(E/Fy) unless the I-shape is welded.
                double lpFl = 0.38 * sqrt;
                double lrFl = !channel && s.Welded ? 0.95 * Math.Sqrt(s.Kc * E / fl) : 1.0 * sqrt;
                if (!channel && s.Welded)
                    steps.Add($"Built-up (welded) flanges: λrf = 0.95√(kc·E/FL) = {DesignFormat.Num(lrFl, 4)} with kc = 4/√(h/tw) = {DesignFormat.Num(s.Kc, 3)}, FL = 0.7Fy (Table B4.1b case 11)");
                double mnEff = mpx;
                // A noncompact flange interpolates from Mp down to FL·Sx between λpf and λrf.
                if (lam > lpFl && lam <= lrFl) mnEff = mpx - (mpx - fl * sx) * (lam - lpFl) / (lrFl - lpFl);
                else if (lam > lrFl)
                {
                    // kc = 4/√(h/tw), clamped to the range 0.35–0.76.
                    double hc = s.HWeb, aw = Math.Clamp(4 / Math.Sqrt(hc / s.Tw), 0.35, 0.76);
                    // A slender flange uses the elastic local buckling moment with that kc.
                    mnEff = 0.9 * E * aw * sx / (lam * lam);
                }
                steps.Add($"Flange: λ = {DesignFormat.Num(lam, 4)}, λpf = {DesignFormat.Num(lpFl, 4)}, λrf = {DesignFormat.Num(lrFl, 4)} → " +
                    $"{(lam <= lpFl ? "compact" : lam <= lrFl ? "noncompact, Mn = " + c.F.Moment(mnEff) + " (Eq. F3-1)" : "slender, Mn = " + c.F.Moment(mnEff) + " (Eq. F3-2)")}");
                // The web is classified here; its result decides whether SlenderWeb replaces the
                // F2/F3 value below.
                double hc2 = s.HWeb, lamw = hc2 / s.Tw, lpw = 3.76 * sqrt, lrw = 5.7 * sqrt;
                steps.Add($"Web: h/tw = {DesignFormat.Num(lamw, 4)} ({s.HWebText}); λpw = 3.76√(E/Fy) = {DesignFormat.Num(lpw, 4)}, λrw = 5.70√(E/Fy) = {DesignFormat.Num(lrw, 4)} → " +
                    (lamw <= lpw ? "compact" : lamw <= lrw ? "noncompact" : "slender"));
                // The lower of the LTB and flange local buckling values governs.
                mn = Math.Min(mn, mnEff);
                cl = lam > lpFl ? "AISC 360-22 §F2, §F3" : "AISC 360-22 §F2";
                // For an I-shape with a noncompact or slender web, SlenderWeb recomputes every
                // limit state, and its Mn and clause replace those above rather than being
                // combined with them.
                if (!channel && lamw > lpw)
                {
                    var webLtb = SlenderWeb(c, Fy, E, Cb, lam, lpFl, lrFl, steps);
                    mn = webLtb.Value; cl = webLtb.Clause;
                }
                else if (channel && lamw > lpw)
                {
                    // A channel with a noncompact web is capped at the yield moment.
                    mn = Math.Min(mn, Fy * sx);
                    steps.Add($"Channel web h/tw = {DesignFormat.Num(lamw, 4)} > 3.76√(E/Fy) = {DesignFormat.Num(lpw, 4)}: Mn limited to My = Fy·Sx (conservative).");
                }
                // All channels are capped at My whatever their web class.
                if (channel) mn = Math.Min(mn, Fy * sx);            // channel: limited to My
                break;

            case SectionShape.WideFlange or SectionShape.Channel:
                // Minor-axis flexure: F6 — yielding and flange local buckling; channels limited to My
                mn = Fy * s.Zy < 1.6 * Fy * s.Sy ? Fy * s.Zy : 1.6 * Fy * s.Sy;
                double lamC = s.Shape == SectionShape.Channel ? s.B / s.Tf : s.B / (2 * s.Tf);
                double lpfC = 0.38 * sqrt;
                double lrfC = s.Shape == SectionShape.WideFlange && s.Welded ? 0.95 * Math.Sqrt(s.Kc * E / (0.7 * Fy)) : 1.0 * sqrt;
                // A noncompact flange interpolates from that plastic value down to 0.7·Fy·Sy.
                if (lamC > lpfC && lamC <= lrfC) mn = mn - (mn - 0.7 * Fy * s.Sy) * (lamC - lpfC) / (lrfC - lpfC);
                else if (lamC > lrfC) mn = 0.69 * E / (lamC * lamC) * s.Sy;
                if (s.Shape == SectionShape.Channel) mn = Math.Min(mn, Fy * s.Sy);    // channel: limited to My
                steps.Add($"Minor axis: Mp = min(Fy·Zy, 1.6·Fy·Sy) = {c.F.Moment(Fy * s.Zy < 1.6 * Fy * s.Sy ? Fy * s.Zy : 1.6 * Fy * s.Sy)}; flange λ = {DesignFormat.Num(lamC, 4)} (λpf = {DesignFormat.Num(lpfC, 4)}, λrf = {DesignFormat.Num(lrfC, 4)}{(s.Shape == SectionShape.WideFlange && s.Welded ? ", built-up" : "")}) → Mn = {c.F.Moment(mn)}");
                cl = Cl("§F6", "§6.4");
                break;

            case SectionShape.HollowRect:
                // F7: flange local buckling, web local buckling and lateral-torsional buckling about the axis under consideration
                double depth = s.Minor ? s.H : s.B, width = s.Minor ? s.B : s.H, z = s.Z, sred = s.S;
                // Z and S are taken from the section as already oriented, while the flat widths
                // pick up the axis through s.Minor.
                double mp = Fy * z;
                // Flat widths are the outer dimensions less 3t.
                double lamF = (depth - 3 * s.T) / s.T, lamW = (width - 3 * s.T) / s.T;
                double lamPf = 1.12 * sqrt, lamRf = 1.4 * sqrt, lamPw = 2.42 * sqrt, lamRw = 5.7 * sqrt;
                double flangeMn = mp;
                // Noncompact flange interpolation in the F7-2 form, capped at Mp.
                if (lamF > lamPf && lamF <= lamRf) flangeMn = Math.Min(mp, mp - (mp - Fy * sred) * (3.57 * lamF * Math.Sqrt(Fy / E) - 4));
                else if (lamF > lamRf)  // effective width of the compression flange (Eq. F7-4)
                {
                    // Effective width of the compression flange, capped at the flat width.
                    double be = Math.Min(1.92 * s.T * sqrt * (1 - 0.38 / lamF * sqrt), depth - 3 * s.T);
                    // ac is the area lost from the compression flange, and yc its distance from
                    // the centroidal axis.
                    double ac = (depth - 3 * s.T - be) * s.T, yc = width / 2 - s.T / 2, ae = s.A - ac;
                    double yce = ac * yc / ae;
                    // The inertia removes the lost strip and then shifts to the new centroid; sce
                    // divides by the distance to the compression side, measured from the shifted
                    // axis.
                    double ise = s.ISection - ac * yc * yc - ae * yce * yce;
                    double sce = ise / (width / 2 + yce);
                    flangeMn = Fy * sce;
                }
                double webMn = mp;
                // Noncompact web interpolation in the F7-6 form, capped at Mp.
                if (lamW > lamPw && lamW <= lamRw) webMn = Math.Min(mp, mp - (mp - Fy * sred) * (0.305 * lamW * Math.Sqrt(Fy / E) - 0.738));
                else if (lamW > lamRw) webMn = Fy * sred * 0.9;            // approximation for a slender web
                double rOut = s.ROut;
                // Lp and Lr for the lateral-torsional buckling of a box, based on √(J·A) and the
                // radius s.ROut.
                double lpRect = 0.13 * E * rOut * Math.Sqrt(s.J * s.A) / mp, lrRect = 2 * E * rOut * Math.Sqrt(s.J * s.A) / (0.7 * Fy * sred);
                double ltb = mp;
                // Interpolation from Mp down to 0.7·Fy·S between Lp and Lr, scaled by Cb and
                // capped at Mp.
                if (lb > lpRect && lb <= lrRect) ltb = Math.Min(mp, Cb * (mp - (mp - 0.7 * Fy * sred) * (lb - lpRect) / (lrRect - lpRect)));
                else if (lb > lrRect) ltb = Math.Min(mp, 2 * E * Cb * Math.Sqrt(s.J * s.A) / (lb / rOut));
                // The lowest of flange local buckling, web local buckling and LTB governs.
                mn = Math.Min(Math.Min(flangeMn, webMn), ltb);
                steps.Add($"Mp = Fy·Z = {c.F.Moment(mp)}; flange b/t = {DesignFormat.Num(lamF, 4)} (λp = {DesignFormat.Num(lamPf, 4)}, λr = {DesignFormat.Num(lamRf, 4)}) → {c.F.Moment(flangeMn)}");
                steps.Add($"Web h/t = {DesignFormat.Num(lamW, 4)} (λp = {DesignFormat.Num(lamPw, 4)}, λr = {DesignFormat.Num(lamRw, 4)}) → {c.F.Moment(webMn)}; LTB (Lp = {c.F.Length(lpRect)}, Lr = {c.F.Length(lrRect)}) → {c.F.Moment(ltb)}");
                if (lamF > lamRf)
                    steps.Add("Slender flange: Mn = Fy·Se with the effective width be of Eq. F7-4.");
                if (lamW > lamRw)
                    steps.Add("Slender web: Mn approximated as 0.9·Fy·S (use §F5 for a full check).");
                cl = Cl("§F7", "§6.2");
                break;

            case SectionShape.HollowCircle:
                // F8: round HSS — compact / noncompact (Eq. F8-2) / slender (Eq. F8-3) on D/t
                double dt = s.D / s.T, mpc = Fy * s.Z, sc = s.S;
                // Example with E/Fy = 800: a tube is compact up to D/t = 56, noncompact up to 248
                // and slender above that; the scope note appears above 360.
                if (dt <= 0.07 * E / Fy) mn = mpc;
                else if (dt <= 0.31 * E / Fy) mn = (0.021 * E / dt + Fy) * sc;
                else mn = 0.33 * E / dt * sc;
                if (dt > 0.45 * E / Fy) steps.Add($"D/t = {DesignFormat.Num(dt, 4)} > 0.45E/Fy: outside the scope of {Q("§F8", "§6.5")}.");
                steps.Add($"D/t = {DesignFormat.Num(dt, 4)}: {(dt <= 0.07 * E / Fy ? "compact, Mn = Mp = Fy·Z"
                    : dt <= 0.31 * E / Fy ? "noncompact, Mn = (0.021E/(D/t) + Fy)·S (" + Q("Eq. F8-2", "§6.5") + ")"
                    : "slender, Mn = Fcr·S (" + Q("Eq. F8-3", "§6.5") + ")")} = {c.F.Moment(mn)}");
                cl = Cl("§F8", "§6.5");
                break;

            case SectionShape.Rectangle:              // solid rectangular bar, F11.1–F11.2
                // The plastic moment is capped at 1.5·My; myr is the yield moment used in the
                // inelastic range.
                double edge = s.Depth, normal = s.Width, zr = s.Z, sre = s.S, mpr = Math.Min(Fy * zr, 1.5 * Fy * sre), myr = Fy * sre;
                // Lb·d/t², the LTB parameter of a rectangular bar.
                double ltbRatio = lb * edge / (normal * normal);
                // Bending about the thin direction (depth ≤ width) or a short unbraced length
                // gives the full plastic moment.
                if (edge <= normal || ltbRatio <= 0.08 * E / Fy) mn = mpr;
                else if (ltbRatio <= 1.9 * E / Fy) mn = Math.Min(mpr, Cb * (1.52 - 0.274 * ltbRatio * Fy / E) * myr);
                else mn = Math.Min(mpr, 1.9 * E * Cb / ltbRatio * sre);
                steps.Add($"Mp = min(Fy·Z, 1.5·Fy·S) = {c.F.Moment(mpr)}; Lb·d/t² = {DesignFormat.Num(ltbRatio, 4)} → Mn = {c.F.Moment(mn)} ({Q("§F11.1–F11.2", "§6.7")})");
                cl = Cl("§F11", "§6.7");
                break;

            case SectionShape.Circle:                 // solid round bar, F11.1 (no LTB)
                // A solid round bar has no LTB; the moment is capped at 1.6·My.
                mn = Math.Min(Fy * s.Z, 1.6 * Fy * s.S);
                steps.Add($"Mn = Mp = min(Fy·Z, 1.6·Fy·S) = {c.F.Moment(mn)}");
                cl = Cl("§F11.1", "§6.7");
                break;

            default:     // angles / tee: yield-moment ceiling (conservative)
                // Every remaining shape (angles, tees, built-up angles) is capped at Fy times its
                // minimum elastic modulus.
                mn = Fy * s.S;
                if (s.Built == SectionArrangement.BackToBack)
                {
                    steps.Add($"Double angles: Mn = My = Fy·S(min) = {c.F.Moment(mn)} (yield moment; the further {Q("§F9", "§6.6")} limit states of double angles are not evaluated).");
                    cl = Cl("§F9 (yield moment)", "§6.6 (yield moment)");
                }
                else if (s.Built == SectionArrangement.Star)
                {
                    steps.Add($"Star angles (about the leg axes): Mn = My = Fy·S(min) = {c.F.Moment(mn)} (yield moment).");
                    cl = Cl("§F12 (yield moment)", "§6.8 (yield moment)");
                }
                else
                {
                    steps.Add($"Simplified: Mn = My = Fy·S(min) = {c.F.Moment(mn)} ({Q("F9 / F10", "§6.6 / §6.8")} limit states not evaluated).");
                    cl = s.Shape == SectionShape.Tee ? Cl("§F9 (yield moment)", "§6.6 (yield moment)") : Cl("§F10 (yield moment)", "§6.8 (yield moment)");
                }
                break;
        }

        // The nominal moment becomes available strength with φb = 0.9 or Ωb = 1.67.
        double avail = Cap(0.9, 1.67, mn);
        steps.Add(Avail("M", "b", 0.9, 1.67, c.F.Moment(mn), avail, c.F, true));
        return new CapacityResult(avail, cl, steps);
    }

    /// <summary>ECP 205-2026 flexure for I-shapes and channels (§6.2 major axis, §6.3 minor axis) and rectangular HSS
    /// (§6.4); null for the shapes handled by the common provisions.</summary>
    private CapacityResult? FlexureEcp(MemberContext c, double Fy, double E, double Cb, List<string> steps)
    {
        // The steps list belongs to the caller and already holds the Cb line; this routine appends
        // to it.
        ShapeData s = c.S;
        double mn; string clause;
        switch (s.Shape)
        {
            case SectionShape.HollowRect:
                // Hollow rectangles are checked by the ECP HSS routine about the oriented axis.
                mn = EcpHss(c, Fy, E, Cb, steps);
                clause = "ECP 205-2026 §6.4";
                break;
            case SectionShape.WideFlange or SectionShape.Channel:
                if (!s.Minor)
                {
                    mn = EcpIMajor(c, Fy, E, Cb, steps);
                    clause = "ECP 205-2026 §6.2";
                }
                else
                {
                    mn = EcpIMinor(c, Fy, E, steps);
                    clause = "ECP 205-2026 §6.3";
                }
                break;
            default:
                // Returning null hands the shape back to the common provisions in Flexure.
                return null;
        }
        // Applies the same φb/Ωb as the common path, so both paths give an available strength.
        double avail = Cap(0.9, 1.67, mn);
        steps.Add(Avail("M", "b", 0.9, 1.67, c.F.Moment(mn), avail, c.F, true));
        return new CapacityResult(avail, clause, steps);
    }

    /// <summary>ECP 205-2026 §6.2: major-axis flexure of I-shapes and channels — web classification (R, R1, FL),
    /// compression flange yielding / local buckling (Eq. 6.3) and lateral-torsional buckling (Eq. 6.7).</summary>
    private double EcpIMajor(MemberContext c, double Fy, double E, double Cb, List<string> steps)
    {
        ShapeData s = c.S;
        double sqrtE = Math.Sqrt(E / Fy);
        double lb = c.Lb;
        bool channel = s.Shape == SectionShape.Channel;
        double sx = s.Sx;
        // The ratio Mp/Myc sets the web plastification factors R and R1.
        double mp = Fy * s.Zx, myc = Fy * sx, ratio = mp / myc;
        double ho = s.H - s.Tf, h = s.HWeb, tw = s.Tw, bf = s.B, tf = s.Tf;
        // Web slenderness limits; the resulting class drives R, FL, Lp and Lr below.
        double lamW = h / tw, lpw = 3.76 * sqrtE, lrw = 5.7 * sqrtE;
        int webClass = lamW <= lpw ? 0 : lamW <= lrw ? 1 : 2;        // 0 compact, 1 noncompact, 2 slender
        // aw = h·tw/(bf·tf), the web-to-flange area ratio used in rt and in the slender-web
        // reduction.
        double aw = h * tw / (bf * tf);
        // Example: bf = 200 and aw = 1.2 give rt = 200/√14.4 ≈ 52.7.
        double rt = bf / Math.Sqrt(12 * (1 + aw / 6));
        steps.Add($"Mp = Fy·Zx = {c.F.Moment(mp)};  Myc = Fy·Sxc = {c.F.Moment(myc)};  Mp/Myc = {DesignFormat.Num(ratio, 3)};  Iyc/Iy = 0.5 > 0.23, Sxt/Sxc = 1 (doubly symmetric)");

        double r, r1, fl;
        string web = $"Web: λw = h/tw = {DesignFormat.Num(lamW, 4)} ({s.HWebText}); λpw = 3.76√(E/Fy) = {DesignFormat.Num(lpw, 4)}, λrw = 5.70√(E/Fy) = {DesignFormat.Num(lrw, 4)} → ";
        if (webClass == 0)
        {
            r = ratio;
            // R1 is capped at 1.6, while R for flange yielding stays equal to the full ratio.
            r1 = Math.Min(ratio, 1.6);
            fl = 0.7 * Fy;
            steps.Add(web + $"compact: R = Mp/Myc = {DesignFormat.Num(r, 3)}, R1 = Mp/Myc ≤ 1.6 = {DesignFormat.Num(r1, 3)}, FL = 0.7Fy = {DesignFormat.Stress(fl)} (Eq. 6.4, 6.8)");
        }
        else if (webClass == 1)
        {
            // Example: Mp/Myc = 1.12 with λw halfway between λpw and λrw gives R = 1.06.
            r = Math.Min(ratio, ratio - (ratio - 1) * (lamW - lpw) / (lrw - lpw));
            r1 = r;
            fl = 0.7 * Fy;
            steps.Add(web + $"noncompact: R = R1 = Mp/Myc − (Mp/Myc − 1)(λw − λpw)/(λrw − λpw) = {DesignFormat.Num(r, 3)}, FL = 0.7Fy = {DesignFormat.Stress(fl)} (Eq. 6.5, 6.9)");
        }
        else
        {
            double awLim = Math.Min(aw, 10);
            // aw is capped at 10, and R is clamped to the range 0–1 so that a very slender web
            // cannot produce a negative strength.
            r = Math.Max(0, Math.Min(1, 1 - awLim / (1200 + 300 * awLim) * (lamW - 5.7 * sqrtE)));
            r1 = r;
            // A slender web also lowers FL to 0.7·R·Fy, which in turn lowers the welded-flange λrf
            // and Lr.
            fl = 0.7 * r * Fy;
            steps.Add(web + $"slender: aw = hc·tw/(bfc·tfc) = {DesignFormat.Num(awLim, 3)} (≤ 10), R = R1 = R2 = 1 − aw/(1200 + 300aw)·(hc/tw − 5.7√(E/Fy)) = {DesignFormat.Num(r, 3)}, "
                + "FL = 0.7·R·Fy = " + DesignFormat.Stress(fl) + " (Eq. 6.6, 6.10)");
        }

        double lamF = channel ? s.B / s.Tf : s.B / (2 * s.Tf);
        double kc = s.Kc;
        double lpf = 0.38 * sqrtE;
        bool welded = !channel && s.Welded;
        // The welded-flange limit depends on FL, so it already reflects the web class.
        double lrf = welded ? 0.95 * Math.Sqrt(kc * E / fl) : 1.0 * sqrtE;
        double rMyc = r * myc;
        string flange = $"Flange: λf = {(channel ? "bf/tf" : "bf/2tf")} = {DesignFormat.Num(lamF, 4)}; λpf = 0.38√(E/Fy) = {DesignFormat.Num(lpf, 4)}, "
            + (welded ? $"λrf = 0.95√(kc·E/FL) = {DesignFormat.Num(lrf, 4)} (welded, kc = {DesignFormat.Num(kc, 3)})" : "λrf = 1.0√(E/Fy) = " + DesignFormat.Num(lrf, 4)) + " → ";
        double mnFlange;
        if (lamF <= lpf)
        {
            mnFlange = rMyc;
            steps.Add(flange + "compact: compression flange yielding Mn = R·Myc = " + c.F.Moment(mnFlange) + " (Eq. 6.3a)");
        }
        else if (lamF <= lrf)
        {
            // A noncompact flange interpolates from R·Myc down to FL·Sxc, capped at R·Myc.
            mnFlange = Math.Min(rMyc, rMyc - (rMyc - fl * sx) * (lamF - lpf) / (lrf - lpf));
            steps.Add(flange + "noncompact: Mn = R·Myc − (R·Myc − FL·Sxc)(λf − λpf)/(λrf − λpf) = " + c.F.Moment(mnFlange) + " (Eq. 6.3b)");
        }
        else
        {
            // The reduction R applies to a slender flange only when the web is slender as well.
            double rSlender = webClass == 2 ? r : 1.0;
            mnFlange = rSlender * 0.9 * E * kc * sx / (lamF * lamF);
            steps.Add(flange + $"slender: Mn = R·0.9·E·kc·Sxc/λf² = {c.F.Moment(mnFlange)} with R = {DesignFormat.Num(rSlender, 3)}, kc = 4/√(h/tw) = {DesignFormat.Num(kc, 3)} (Eq. 6.3c)");
        }

        bool compactChannel = channel && webClass == 0 && lamF <= lpf;
        // Lp in its plastic form is used for compact-web I-shapes and for channels with a compact
        // web and flange; every other case uses 1.1·rt√(E/Fy).
        bool plasticLp = (!channel && webClass == 0) | compactChannel;
        double lp = plasticLp ? 1.76 * s.Ry * sqrtE : 1.1 * rt * sqrtE;
        double cFac = channel ? ho / 2 * Math.Sqrt(s.Iy / s.Cw) : 1.0;
        double jc = s.J * cFac / (sx * ho);
        double lr = webClass == 2
            ? Math.PI * rt * Math.Sqrt(E / (0.7 * Fy))
            : 1.95 * rt * E / fl * Math.Sqrt(jc + Math.Sqrt(jc * jc + 6.76 * Math.Pow(fl / E, 2)));
        // Lr is kept at least equal to Lp, which keeps the interpolation denominator (Lr − Lp)
        // from going negative.
        lr = Math.Max(lr, lp);
        steps.Add($"LTB (§6.2.3): aw = {DesignFormat.Num(aw, 3)}, rt = bfc/√(12(1 + aw/6)) = {DesignFormat.Mm(rt)} (Eq. 6.2);  Lp = {(plasticLp ? "1.76·ry·√(E/Fy)" : "1.1·rt·√(E/Fy)")} = {c.F.Length(lp)};  "
            + $"Lr = {(webClass == 2 ? "π·rt·√(E/0.7Fy)" : "1.95·rt·(E/FL)·√(J·c/(Sxc·ho) + √((J·c/(Sxc·ho))² + 6.76(FL/E)²)), c = " + DesignFormat.Num(cFac, 3))} = {c.F.Length(lr)}");

        double r1Myc = r1 * myc;
        // Infinity means LTB does not govern when Lb ≤ Lp, so the flange result decides.
        double mnLtb = double.PositiveInfinity;
        if (lb <= lp) steps.Add("Lb = " + c.F.Length(lb) + " ≤ Lp: lateral-torsional buckling does not apply");
        else if (lb <= lr)
        {
            // Interpolation from R1·Myc down to FL·Sxc, scaled by Cb and capped at R1·Myc.
            mnLtb = Math.Min(r1Myc, Cb * (r1Myc - (r1Myc - fl * sx) * (lb - lp) / (lr - lp)));
            steps.Add("Lp < Lb ≤ Lr: Mn = Cb[R1·Myc − (R1·Myc − FL·Sxc)(Lb − Lp)/(Lr − Lp)] ≤ R1·Myc = " + c.F.Moment(mnLtb) + " (Eq. 6.7b)");
        }
        else
        {
            // A slender web uses R2 = R1; any other web uses the St. Venant enhancement factor.
            double r2 = webClass == 2 ? r1 : Math.Sqrt(1 + 0.078 * jc * Math.Pow(lb / rt, 2));
            mnLtb = Math.Min(r1Myc, Cb * Math.PI * Math.PI * E * sx / Math.Pow(lb / rt, 2) * r2);
            steps.Add("Lb > Lr: Mn = Cb·π²·E·Sxc/(Lb/rt)²·R2 ≤ R1·Myc = " + c.F.Moment(mnLtb) + ", "
                + (webClass == 2 ? "R2 = R1 = " + DesignFormat.Num(r2, 3) : "R2 = √(1 + 0.078·J·c/(Sxc·ho)·(Lb/rt)²) = " + DesignFormat.Num(r2, 3)) + " (Eq. 6.7c)");
        }
        steps.Add("Tension flange yielding (§6.2.4): Sxt ≥ Sxc → does not apply");

        // The lower of the flange and LTB values governs; tension flange yielding is not applied
        // because the sections are treated as symmetric.
        double mn = Math.Min(mnFlange, mnLtb);
        // A channel counts as compact only when both its web and flange are compact; any other
        // channel is capped at My.
        if (channel && !compactChannel)
        {
            mn = Math.Min(mn, Fy * sx);
            steps.Add("§6.2 covers compact channels: this channel is not compact, Mn limited to My = Fy·Sx = " + c.F.Moment(Fy * sx) + " (conservative).");
        }
        steps.Add("Mn = lowest of the limit states = " + c.F.Moment(mn));
        return mn;
    }

    /// <summary>ECP 205-2026 minor-axis flexure of I-shapes and channels: yielding (Eq. 6.15) and flange local buckling (Eq. 6.16–6.18).</summary>
    private double EcpIMinor(MemberContext c, double Fy, double E, List<string> steps)
    {
        ShapeData s = c.S;
        double sqrtE = Math.Sqrt(E / Fy);
        bool channel = s.Shape == SectionShape.Channel;
        bool welded = !channel && s.Welded;
        // Minor-axis plastic moment, capped at 1.6·Fy·Sy.
        double mnDef = Math.Min(Fy * s.Zy, 1.6 * Fy * s.Sy);
        double lamC = channel ? s.B / s.Tf : s.B / (2 * s.Tf);
        double lpfC = 0.38 * sqrtE;                          // λp = 0.38√(E/Fy)
        double lrfC = welded ? 0.95 * Math.Sqrt(s.Kc * E / (0.7 * Fy)) : 1.0 * sqrtE;   // welded flanges: λr = 0.95√(kc·E/FL), FL = 0.7Fy
        steps.Add("Yielding: Mn = Mp = Fy·Zy ≤ 1.6·Fy·Sy = " + c.F.Moment(mnDef) + " (Eq. 6.15)");
        string flFl = $"Flange: λ = b/tf = {DesignFormat.Num(lamC, 4)} ({(channel ? "b = bf" : "b = bf/2")}); λpf = {DesignFormat.Num(lpfC, 4)}, λrf = {DesignFormat.Num(lrfC, 4)}{(welded ? " (welded)" : "")} → ";
        double mnMinor = mnDef;
        if (lamC <= lpfC) steps.Add(flFl + "compact: flange local buckling does not apply");
        else if (lamC <= lrfC)
        {
            // Noncompact flange interpolation from that value down to 0.7·Fy·Sy.
            mnMinor = mnDef - (mnDef - 0.7 * Fy * s.Sy) * (lamC - lpfC) / (lrfC - lpfC);   // Eq. 6.16
            steps.Add(flFl + "noncompact: Mn = Mp − (Mp − 0.7·Fy·Sy)(λ − λpf)/(λrf − λpf) = " + c.F.Moment(mnMinor) + " (Eq. 6.16)");
        }
        else
        {
            double fcr = 0.70 * E / (lamC * lamC);                                          // Eq. 6.17
            // The slender-flange strength is capped at the yielding value.
            mnMinor = Math.Min(mnDef, fcr * s.Sy);                                          // Eq. 6.18
            steps.Add(flFl + $"slender: Fcr = 0.70E/(b/tf)² = {DesignFormat.Stress(fcr)}, Mn = Fcr·Sy = {c.F.Moment(mnMinor)} (Eq. 6.17, 6.18)");
        }
        return mnMinor;
    }

    /// <summary>ECP 205-2026 rectangular HSS flexure: yielding, flange and web local buckling and LTB (Eq. 6.19–6.29).</summary>
    private double EcpHss(MemberContext c, double Fy, double E, double Cb, List<string> steps)
    {
        ShapeData s = c.S;
        double sqrtE = Math.Sqrt(E / Fy);
        double lb = c.Lb, t = s.T;
        // The outer dimensions swap with s.Minor, so the flange is always the face across the
        // bending axis.
        double bOut = s.Minor ? s.H : s.B, hOut = s.Minor ? s.B : s.H;
        double sec = s.S, mp = Fy * s.Z;
        // Flat widths are the outer dimensions less 3t.
        double b = bOut - 3 * t, h = hOut - 3 * t;
        double bRatio = b / t, hRatio = h / t;
        double lpf = 1.12 * sqrtE, lrf = 1.40 * sqrtE, lpw = 2.42 * sqrtE, lrw = 5.70 * sqrtE;
        steps.Add("Yielding: Mn = Mp = Fy·Z = " + c.F.Moment(mp) + " (Eq. 6.19)");

        double mnFlange = mp;
        string fl = $"Flange: λf = b/t = {DesignFormat.Num(bRatio, 4)} (b = {DesignFormat.Mm(b)}); λpf = 1.12√(E/Fy) = {DesignFormat.Num(lpf, 4)}, λrf = 1.40√(E/Fy) = {DesignFormat.Num(lrf, 4)} → ";
        if (bRatio <= lpf) steps.Add(fl + "compact");
        else if (bRatio <= lrf)
        {
            mnFlange = Math.Min(mp, mp - (mp - Fy * sec) * (bRatio - lpf) / (lrf - lpf));
            steps.Add(fl + "noncompact: Mn = Mp − (Mp − Fy·Sc)(λf − λpf)/(λrf − λpf) = " + c.F.Moment(mnFlange) + " (Eq. 6.20)");
        }
        else
        {
            // The effective width is capped at the full flat width.
            double be = Math.Min(1.92 * t * sqrtE * (1 - 0.38 / bRatio * sqrtE), b);
            double ac = (b - be) * t, yc = hOut / 2 - t / 2;
            double ae = s.A - ac, yce = ac * yc / ae;
            // Same reduced-section construction as the AISC F7 path: the lost strip is removed and
            // the inertia shifted to the new centroid.
            double ise = s.ISection - ac * yc * yc - ae * yce * yce;
            double sce = ise / (hOut / 2 + yce);
            mnFlange = Fy * sce;
            steps.Add(fl + $"slender: be = 1.92·t·√(E/Fy)·(1 − 0.38/(b/t)·√(E/Fy)) = {DesignFormat.Mm(be)} ≤ b (Eq. 6.22); Sce = {DesignFormat.Mm3(sce)} (compression flange width be); " + "Mn = Fy·Sce = " + c.F.Moment(mnFlange) + " (Eq. 6.21)");
        }

        double mnWeb = mp;
        string wl = $"Web: λw = h/t = {DesignFormat.Num(hRatio, 4)} (h = {DesignFormat.Mm(h)}); λpw = 2.42√(E/Fy) = {DesignFormat.Num(lpw, 4)}, λrw = 5.70√(E/Fy) = {DesignFormat.Num(lrw, 4)} → ";
        if (hRatio <= lpw) steps.Add(wl + "compact");
        else if (hRatio <= lrw)
        {
            mnWeb = Math.Min(mp, mp - (mp - Fy * sec) * (hRatio - lpw) / (lrw - lpw));
            steps.Add(wl + "noncompact: Mn = Mp − (Mp − Fy·S)(λw − λpw)/(λrw − λpw) = " + c.F.Moment(mnWeb) + " (Eq. 6.24)");
        }
        else
        {
            // With equal wall thickness aw reduces to 2h/b, and it is capped at 10.
            double aw = Math.Min(10, 2 * h * t / (b * t));
            // R1 is clamped to the range 0–1 so that a very slender web cannot go negative.
            double r1 = Math.Max(0, Math.Min(1, 1 - aw / (1200 + 300 * aw) * (hRatio - 5.7 * sqrtE)));
            mnWeb = r1 * Fy * sec;
            steps.Add(wl + $"slender: aw = 2h·tw/(b·tf) = {DesignFormat.Num(aw, 3)} (≤ 10), R1 = 1 − aw/(1200 + 300aw)·(h/tw − 5.7√(E/Fy)) = {DesignFormat.Num(r1, 3)} (Eq. 6.10); " + "Mn = R1·Fy·S = " + c.F.Moment(mnWeb) + " (Eq. 6.25)");
        }

        double ro = s.ROut;
        double sqrtJA = Math.Sqrt(s.J * s.A);
        double lpLtbRect = 0.13 * E * ro * sqrtJA / mp;
        // Uses the oriented S and the radius s.ROut, as the AISC path does.
        double lr = 2 * E * ro * sqrtJA / (0.7 * Fy * sec);
        double mnLtb = mp;
        string ltb = $"LTB: Lp = 0.13·E·ry·√(J·Ag)/Mp = {c.F.Length(lpLtbRect)} (Eq. 6.28), Lr = 2·E·ry·√(J·Ag)/(0.7·Fy·Sx) = {c.F.Length(lr)} (Eq. 6.29) → ";
        if (lb <= lpLtbRect) steps.Add(ltb + "Lb ≤ Lp: does not apply");
        else if (lb <= lr)
        {
            // Interpolation from Mp down to 0.7·Fy·S, scaled by Cb and capped at Mp.
            mnLtb = Math.Min(mp, Cb * (mp - (mp - 0.7 * Fy * sec) * (lb - lpLtbRect) / (lr - lpLtbRect)));
            steps.Add(ltb + "Mn = Cb[Mp − (Mp − 0.7·Fy·Sx)(Lb − Lp)/(Lr − Lp)] = " + c.F.Moment(mnLtb) + " (Eq. 6.26)");
        }
        else
        {
            mnLtb = Math.Min(mp, 2 * E * Cb * sqrtJA / (lb / ro));
            steps.Add(ltb + "Mn = 2·E·Cb·√(J·Ag)/(Lb/ry) ≤ Mp = " + c.F.Moment(mnLtb) + " (Eq. 6.27)");
        }

        // The lowest of the flange, web and LTB values governs; yielding at Mp is the starting
        // value of each.
        double mn = Math.Min(mnFlange, Math.Min(mnWeb, mnLtb));
        steps.Add("Mn = lowest of the limit states = " + c.F.Moment(mn));
        return mn;
    }

    private void FinishEcp(MemberContext c, MemberDesign d)
    {
        ShapeData s = c.S;
        // Differences up to 1000 from 205,000 are tolerated before the note is added; the
        // material's own E is still used in the checks.
        if (Math.Abs(c.E - 205000) > 1000) d.Notes.Add("ECP 205-2026 takes E = 205,000 MPa; the material's E = " + DesignFormat.Stress(c.E) + " is used in the checks.");
        // These notes mark the ECP shapes that get simplified limit states or assumptions.
        if (s.Shape == SectionShape.Channel || s.Shape == SectionShape.Tee)
            d.Notes.Add($"Singly symmetric shape: flexural-torsional buckling by §5.4." + (s.Shape == SectionShape.Tee ? " Flexure limited to the yield moment (the full §6.6 provisions are not applied)." : ""));
        if (s.Shape == SectionShape.Angle && s.Parts == 1)
            d.Notes.Add($"Single angle: compression by §5.5 (connected through the longer leg). ECP 205-2026 §6.8 gives no specific rules for single angles: flexure about the geometric axes is limited to the yield moment, as AISC 360-22 §F10 allows as an upper bound.");
        // A solid round has no tension slenderness check, matching the Circle exclusion in
        // Slenderness.
        if (s.Shape == SectionShape.Circle)
            d.Notes.Add($"Solid round in tension: taken as a rod of a tension-only panel bracing (§3.2.1) – the tension slenderness limit 300 of Table 3.1 is not checked.");
        if (s.Shape == SectionShape.HollowRect || s.Shape == SectionShape.HollowCircle)
            d.Notes.Add($"HSS wall thickness: the section's t is used as the design wall thickness (ECP 205-2026 Table 2.3: 0.93 × nominal t for welded HSS – enter that value).");
        if (s.Shape != SectionShape.HollowRect && s.Shape != SectionShape.HollowCircle)
            d.Notes.Add($"Torsion of open and solid shapes: St. Venant shear stress only (warping not included, §8.4.2(b)).");
    }

    /// <summary>I-shaped member bent about its major axis with a noncompact (§F4) or slender (§F5) web —
    /// AISC 360-22; flange limits λpf / λrf as computed by the caller. Returns the nominal strength Mn.</summary>
    private CapacityResult SlenderWeb(MemberContext c, double Fy, double E, double Cb, double lam, double lpf, double lrf, List<string> steps)
    {
        // Called only for major-axis I-shapes whose web exceeds λpw. lam, lpf and lrf come from
        // the caller's flange classification.
        ShapeData s = c.S;
        double sqrtE = Math.Sqrt(E / Fy);
        double h = s.HWeb, webHeight = s.H - s.Tf, sx = s.Sx, lBar = c.Lb;
        double webRatio = h / s.Tw, lambdaPw = 3.76 * sqrtE, lambdaRw = 5.7 * sqrtE;
        // aw is capped at 10 and is used for both rt and Rpg.
        double beta = Math.Min(10, h * s.Tw / (s.B * s.Tf));
        double rt = s.B / Math.Sqrt(12 * (1 + beta / 6));                                           // AISC Eq. F4-11
        double wScale = Math.Clamp(4 / Math.Sqrt(webRatio), 0.35, 0.76);                            // kc = 4/√(h/tw)

        // The noncompact-web branch uses the F4 provisions; above λrw the F5 branch applies.
        if (webRatio <= lambdaRw)   // §F4 — noncompact web
        {
            // Mp is capped at 1.6·Myc before the ratio is formed.
            double mMyc = Math.Min(Fy * s.Zx, 1.6 * Fy * sx);
            double myc = Fy * sx;
            // Rpc interpolates from Mp/Myc at λpw down to 1 at λrw.
            double rpc = Math.Min(mMyc / myc, mMyc / myc - (mMyc / myc - 1) * (webRatio - lambdaPw) / (lambdaRw - lambdaPw));
            double flSec = 0.7 * Fy;
            double mp1 = rpc * myc;                                                                  // compression flange yielding
            // Here j is J/(Sx·ho), with c = 1 for doubly symmetric shapes.
            double lpLtb = 1.1 * rt * sqrtE, j = s.J / (sx * webHeight);
            double lrLtb = 1.95 * rt * E / flSec * Math.Sqrt(j + Math.Sqrt(j * j + 6.76 * Math.Pow(flSec / E, 2)));
            // LTB uses the same three-range form as F2, capped at Rpc·Myc.
            double mn2 = lBar <= lpLtb ? mp1 : lBar <= lrLtb
                ? Math.Min(mp1, Cb * (mp1 - (mp1 - flSec * sx) * (lBar - lpLtb) / (lrLtb - lpLtb)))
                : Math.Min(mp1, Cb * Math.PI * Math.PI * E / Math.Pow(lBar / rt, 2) * Math.Sqrt(1 + 0.078 * j * Math.Pow(lBar / rt, 2)) * sx);
            // Flange local buckling follows the same pattern; the slender branch uses the clamped
            // kc.
            double mn3 = lam <= lpf ? mp1 : lam <= lrf ? mp1 - (mp1 - flSec * sx) * (lam - lpf) / (lrf - lpf)
                : 0.9 * E * wScale * sx / (lam * lam);
            // The lowest of yielding, LTB and flange local buckling governs.
            double mn = Math.Min(Math.Min(mp1, mn2), mn3);
            steps.Add($"Web h/tw = {DesignFormat.Num(webRatio, 4)}: noncompact (λpw = {DesignFormat.Num(lambdaPw, 4)} < λ ≤ λrw = {DesignFormat.Num(lambdaRw, 4)}) → §F4: Rpc = {DesignFormat.Num(rpc, 3)}, Myc = Fy·Sxc = {c.F.Moment(myc)}, " +
                $"rt = {DesignFormat.Mm(rt)}, Lp = {c.F.Length(lpLtb)}, Lr = {c.F.Length(lrLtb)}");
            steps.Add($"Compression flange yielding Rpc·Myc = {c.F.Moment(mp1)}; LTB = {c.F.Moment(mn2)}; flange local buckling = {c.F.Moment(mn3)} → Mn = {c.F.Moment(mn)}");
            return new CapacityResult(mn, "AISC 360-22 §F4", steps);
        }
        else
        {
            // Rpg is capped at 1; it falls as h/tw rises above λrw.
            double o1 = Math.Min(1, 1 - beta / (1200 + 300 * beta) * (webRatio - lambdaRw));
            double lpLtb = 1.1 * rt * sqrtE, lrLtb = Math.PI * rt * Math.Sqrt(E / (0.7 * Fy));
            // LTB critical stress as a stress: Fy up to Lp, dropping linearly to 0.7·Fy at Lr,
            // then elastic, all capped at Fy.
            double o2 = lBar <= lpLtb ? Fy : lBar <= lrLtb ? Math.Min(Fy, Cb * (Fy - 0.3 * Fy * (lBar - lpLtb) / (lrLtb - lpLtb))) : Math.Min(Fy, Cb * Math.PI * Math.PI * E / Math.Pow(lBar / rt, 2));
            // Flange local buckling critical stress on the same scale.
            double o3 = lam <= lpf ? Fy : lam <= lrf ? Fy - 0.3 * Fy * (lam - lpf) / (lrf - lpf) : 0.9 * E * wScale / (lam * lam);
            // Mn = Rpg × the lower critical stress × Sx.
            double mn = o1 * Math.Min(o2, o3) * sx;
            steps.Add($"Web h/tw = {DesignFormat.Num(webRatio, 4)} > 5.70√(E/Fy) = {DesignFormat.Num(lambdaRw, 4)}: slender web → §F5: aw = {DesignFormat.Num(beta, 4)}, Rpg = {DesignFormat.Num(o1, 3)}, rt = {DesignFormat.Mm(rt)}, Lp = {c.F.Length(lpLtb)}, Lr = {c.F.Length(lrLtb)}");
            steps.Add($"Fcr (LTB) = {DesignFormat.Stress(o2)}, Fcr (flange local buckling) = {DesignFormat.Stress(o3)} → Mn = Rpg·Fcr·Sxc = {c.F.Moment(mn)}");
            return new CapacityResult(mn, "AISC 360-22 §F5", steps);
        }
    }

    /// <summary>ECP 205-2026 §3.2, Table 3.1 slenderness limits: 180 for compression members, 200 for truss members
    /// and braces, 300 for tension members (not for solid rounds). Not applied to beams with a small axial force
    /// (Pr/Pc &lt; 0.2). Reported only; no capacity is affected.</summary>
    private void Slenderness(List<DesignCheck> list, MemberContext c, bool truss, double Tu, double Pu, double phiPc, double phiPt)
    {
        ShapeData s = c.S;
        // Skipped when either radius is not positive, because both are divisors below.
        if (s.Rx <= 0 || s.Ry <= 0) return;
        bool ecpFactor = !truss && !DesignEngine.IsColumn(c.Member);      // beams: limits apply only with a significant axial force
        if (Pu > 0)
        {
            // Truss members and braces share the 200 limit; other compression members use 180.
            bool braceClass = truss || c.Member.DesignRole == MemberRole.Brace;
            double limit = braceClass ? 200 : 180;
            double kclr; string reason;
            bool builtUp = s.Parts > 1, angle = s.Shape == SectionShape.Angle;
            if (builtUp)
            {
                // Built-up members report the modified slenderness, with a discarded step list.
                BuiltUpSlenderness(c, new List<string>(), out double slx, out double sly);
                kclr = Math.Max(slx, sly);
                reason = $"Built-up member (§5.6): Lc/r about x = {DesignFormat.Num(slx, 4)}, about y = {DesignFormat.Num(sly, 4)} (modified for the connectors where they carry shear)";
            }
            else if (angle)
            {
                double ra = s.B >= s.H ? s.Rx : s.Ry;
                double lRatio = c.L / ra;
                // The same effective-slenderness formula as in Compression, but without the cap at
                // 200.
                kclr = lRatio <= 80 ? 72 + 0.75 * lRatio : 32 + 1.25 * lRatio;
                reason = $"Single angle: Lc/r = {(lRatio <= 80 ? "72 + 0.75·L/ra" : "32 + 1.25·L/ra")} = {DesignFormat.Num(kclr, 4)} (§5.5, L/ra = {DesignFormat.Num(lRatio, 4)})";
            }
            else
            {
                double lx = c.KLx / s.Rx, ly = c.KLy / s.Ry;          // KxLx/rx, KyLy/ry
                kclr = Math.Max(lx, ly);
                reason = $"Kx·Lx/rx = {DesignFormat.MmNum(c.KLx)}/{DesignFormat.MmNum(s.Rx)} = {DesignFormat.Num(lx, 4)};  Ky·Ly/ry = {DesignFormat.MmNum(c.KLy)}/{DesignFormat.MmNum(s.Ry)} = {DesignFormat.Num(ly, 4)}";
            }
            // Only beams, meaning members that are neither trusses nor columns, can be exempted,
            // and only when compression is below 0.2·phiPc.
            bool notApplicable = ecpFactor && Pu < 0.2 * phiPc;            // beam with Pr/Pc < 0.2: limit not applied
            list.Add(new DesignCheck
            {
                Name = "Slenderness (compression)", Clause = "ECP 205-2026 §3.2, Table 3.1",
                Demand = "KL/r = " + DesignFormat.Num(kclr, 4),
                Capacity = (notApplicable ? DesignFormat.Num(limit, 4) + " (not applied)" : DesignFormat.Num(limit, 4)),
                Ratio = notApplicable ? double.NaN : kclr / limit,
                Steps =
                [
                    reason,
                    braceClass ? "Truss member or brace (bracing or secondary compression member): λmax = 200"
                               : "Compression member: λmax = 180",
                    notApplicable ? "Beam with a small axial force, Pr/Pc = " + DesignFormat.Num(Pu / phiPc, 3) + " < 0.2: not an axially loaded member – the limit is not applied"
                                  : $"KL/r / λmax = {DesignFormat.Num(kclr, 4)} / {DesignFormat.Num(limit, 4)} = {DesignFormat.Num(kclr / limit, 3)}",
                ],
            });
        }
        if (Tu > 0 && s.Shape != SectionShape.Circle)   // no slenderness limit for solid round tension members (rods)
        {
            // Uses the member's effective lengths converted to millimetres with K = 1.
            double lxT = c.Member.EffLx * c.U.LengthToMm, lyT = c.Member.EffLy * c.U.LengthToMm;   // K = 1 for tension members
            double lTx = lxT / s.Rx, lTy = lyT / s.Ry, lTmax = Math.Max(lTx, lTy);
            // The same beam exemption as for compression, using the tension capacity.
            bool notApplicable = ecpFactor && Tu < 0.2 * phiPt;
            list.Add(new DesignCheck
            {
                Name = "Slenderness (tension)", Clause = "ECP 205-2026 §3.2, Table 3.1",
                Demand = "L/r = " + DesignFormat.Num(lTmax, 4),
                Capacity = notApplicable ? "300 (not applied)" : "300",
                Ratio = notApplicable ? double.NaN : lTmax / 300,
                Steps =
                [
                    $"Tension member, K = 1: Lx/rx = {DesignFormat.Num(lxT, 4)}/{DesignFormat.Num(s.Rx, 4)} = {DesignFormat.Num(lTx, 4)};  Ly/ry = {DesignFormat.Num(lyT, 4)}/{DesignFormat.Num(s.Ry, 4)} = {DesignFormat.Num(lTy, 4)}",
                    notApplicable ? "Beam with a small axial force, Pr/Pc = " + DesignFormat.Num(Tu / phiPt, 3) + " < 0.2: not an axially loaded member – the limit is not applied" : "L/r / λmax = " + DesignFormat.Num(lTmax, 4) + " / 300 = " + DesignFormat.Num(lTmax / 300, 3),
                ],
            });
        }
    }

    // ---------------------------------------------------------------- shear

    /// <summary>Shear strength per AISC 360-22 Chapter G / ECP 205-2026 §7: Vn = 0.6·Fy·Aw·Cv.</summary>
    private CapacityResult Shear(MemberContext c, double Fy, double E)
    {
        ShapeData s = c.S;
        var steps = new List<string>();
        double phi = 0.9;
        double vn; string cl;
        switch (s.Shape)
        {
            case SectionShape.WideFlange or SectionShape.Channel when !s.Minor:
                // The web area is the number of pieces × d × tw, so a double channel counts both
                // webs.
                double hw = s.HWeb, awMajor = s.Parts * s.H * s.Tw, htw = hw / s.Tw, cv1 = 1.0;
                // Example with E/Fy = 800: a single rolled I-shape with h/tw up to 2.24 × 28.28 ≈
                // 63.4 gets φv = 1.0 and Cv1 = 1.
                if (s.Shape == SectionShape.WideFlange && s.Parts == 1 && !s.Welded && htw <= 2.24 * Math.Sqrt(E / Fy)) phi = 1.0;
                else cv1 = Cv(htw, 5.34, E, Fy);
                // Nominal strength is 0.6·Fy·Aw·Cv for every branch except the round shapes.
                vn = 0.6 * Fy * awMajor * cv1;
                steps.Add($"Aw = d·tw = {DesignFormat.Mm2(awMajor)}, h/tw = {DesignFormat.Num(htw, 4)} ({s.HWebText})"
                    + (phi != 1.0 ? ", Cv1 = " + DesignFormat.Num(cv1, 4) : $" ≤ 2.24√(E/Fy): {(_asd ? "Ωv = 1.50" : "φv = 1.0")}, Cv1 = 1.0 ({Q("§G2.1a", "§7.3.1(a)")})"));
                cl = Cl("§G2.1", "§7.3.1");
                break;

            case SectionShape.WideFlange or SectionShape.Channel:
                double outstand = s.Shape == SectionShape.Channel ? s.B : s.B / 2;
                // Minor-axis shear is carried by the two flanges.
                double awMinor = 2 * s.B * s.Tf;
                double cvMinor = Cv2(outstand / s.Tf, 1.2, E, Fy);
                vn = 0.6 * Fy * awMinor * cvMinor;
                steps.Add($"Minor axis: Aw = Σbf·tf = {DesignFormat.Mm2(awMinor)}, Cv2 = {DesignFormat.Num(cvMinor, 4)} (kv = 1.2)");
                cl = Cl("§G6", "§7.7");
                break;

            case SectionShape.HollowRect:
                // The flat wall height parallel to the shear is the outer dimension less 3t, and
                // two walls act.
                double wall = (s.Minor ? s.B : s.H) - 3 * s.T;
                double awRect = 2 * wall * s.T;
                double cvRect = Cv2(wall / s.T, 5, E, Fy);
                vn = 0.6 * Fy * awRect * cvRect;
                steps.Add($"Aw = 2·h·t = {DesignFormat.Mm2(awRect)} (h = H − 3t), h/t = {DesignFormat.Num(wall / s.T, 4)}, Cv2 = {DesignFormat.Num(cvRect, 4)}");
                cl = Cl("§G4", "§7.5");
                break;

            case SectionShape.HollowCircle:
                double dt = s.D / s.T;
                // Lv is half the member length but never less than D.
                double lv = Math.Max(c.L / 2, s.D);
                double fcr = Math.Min(0.6 * Fy, Math.Max(1.6 * E / (Math.Sqrt(lv / s.D) * Math.Pow(dt, 1.25)), 0.78 * E / Math.Pow(dt, 1.5)));
                // Only half the tube area is counted as resisting shear.
                vn = fcr * s.A / 2;
                steps.Add($"Fcr = {DesignFormat.Stress(fcr)} ({Q("Eq. G5-2", "§7.6")}, Lv = L/2), Vn = Fcr·Ag/2");
                cl = Cl("§G5", "§7.6");
                break;

            case SectionShape.Tee:
                if (s.Minor)
                {
                    double awTeeMinor = s.B * s.Tf;
                    double cvTeeMinor = Cv2(s.B / 2 / s.Tf, 1.2, E, Fy);
                    vn = 0.6 * Fy * awTeeMinor * cvTeeMinor;
                    steps.Add($"Minor axis: Aw = bf·tf = {DesignFormat.Mm2(awTeeMinor)}, Cv2 = {DesignFormat.Num(cvTeeMinor, 4)} (kv = 1.2)");
                    cl = Cl("§G6", "§7.7");
                }
                else
                {
                    double awTee = s.H * s.Tw;
                    double cvTee = Cv2(s.H / s.Tw, 1.2, E, Fy);
                    vn = 0.6 * Fy * awTee * cvTee;
                    steps.Add($"Aw = d·tw = {DesignFormat.Mm2(awTee)}, Cv2 = {DesignFormat.Num(cvTee, 4)} (kv = 1.2)");
                    cl = Cl("§G3", "§7.4");
                }
                break;

            case SectionShape.Angle:
                double leg = s.Minor ? s.B : s.H;
                double awAngle = s.Parts * leg * s.T;
                double cvAngle = Cv2(leg / s.T, 1.2, E, Fy);
                vn = 0.6 * Fy * awAngle * cvAngle;
                steps.Add(s.Parts > 1
                    ? "Aw = 2·b·t = " + DesignFormat.Mm2(awAngle) + " (the two legs in the plane of bending), Cv2 = " + DesignFormat.Num(cvAngle, 4)
                    : "Aw = b·t = " + DesignFormat.Mm2(awAngle) + " (leg in the plane of bending), Cv2 = " + DesignFormat.Num(cvAngle, 4));
                cl = Cl("§G3", "§7.4");
                break;

            case SectionShape.Circle:
                // Solid round: 0.6·Fy × 0.75·A, reflecting a peak shear stress of 4/3 of the
                // average.
                vn = 0.6 * Fy * 0.75 * s.A;
                steps.Add("Solid round: Aw taken as 0.75·A (peak shear stress 4/3 of the average).");
                cl = Cl("§G1 (solid section)", "§7.2 (solid section)");
                break;

            default:
                // Solid rectangle and any other shape: 0.6·Fy × 2/3·A.
                vn = 0.6 * Fy * 2 / 3 * s.A;
                steps.Add("Solid rectangle: Aw taken as 2/3·A (peak shear stress 1.5 × average).");
                cl = Cl("§G1 (solid section)", "§7.2 (solid section)");
                break;
        }
        // Ω follows φ: 1.50 with φ = 1.0, otherwise 1.67.
        double omega = phi == 1.0 ? 1.5 : 1.67;
        steps.Add(Avail("V", "v", phi, omega, "0.6·Fy·Aw·Cv", Cap(phi, omega, vn), c.F, false));
        return new CapacityResult(Cap(phi, omega, vn), cl, steps);
    }

    /// <summary>Web shear coefficient Cv1 (AISC 360-22 §G2.1).</summary>
    private static double Cv(double ht, double kv, double E, double Fy) =>
        ht <= 1.1 * Math.Sqrt(kv * E / Fy) ? 1.0 : 1.1 * Math.Sqrt(kv * E / Fy) / ht;

    /// <summary>Web shear buckling coefficient Cv2 (AISC 360-22 §G2.2).</summary>
    private static double Cv2(double ht, double kv, double E, double Fy)
    {
        // Example with kv = 5 and E/Fy = 800: the root is 63.2. Cv2 = 1 up to h/t = 69.6, falls as
        // 1.1 × root / (h/t) up to 86.6, and beyond that uses the elastic form
        // 1.51·kv·E/((h/t)²·Fy).
        double root = Math.Sqrt(kv * E / Fy);
        if (ht <= 1.1 * root) return 1.0;
        if (ht <= 1.37 * root) return 1.1 * root / ht;
        return 1.51 * kv * E / (ht * ht * Fy);
    }
}
