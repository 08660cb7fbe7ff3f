/*
 * Runs the aluminium member checks for one member and load combination. Check first builds
 * buckling constants from the material, then adds tension and compression checks. For members
 * other than beams it then adds flexure and shear about both axes, torsion and the combined
 * axial-plus-flexure check. Compression uses LocalWeighted for an area-weighted local buckling
 * stress, while FlexureCheck and ShearCheck wrap Flexure and Shear, which return a capacity with
 * its step text. Capacities computed early feed the later torsion threshold and interaction ratio,
 * so the order inside Check matters. Finish separately appends material, section and length info
 * and fixed notes to the design record.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// AA — Aluminum Structures, ADM 2020 LRFD, the member checks implemented from
/// <c>alu_design.csv</c>: §D tension (Ae taken as Ag),
/// §E.3 concentric compression, §F.2–F.4 flexure (LTB, §F.4),
/// §G.3 / §G.2 shear (h/t), §H.1 combined axial + flexure, §H.2 torsion (St. Venant part).
/// </summary>
public sealed class AluminumDesigner : IMemberDesigner
{
    /// <summary>
    /// The formulas in Buckling work in ksi, so stresses are divided by this on entry and
    /// multiplied back on exit; the slenderness limits are dimensionless and are not converted.
    /// </summary>
    private const double Ksi = 6.894757;   // N/mm² per ksi

    public string Code => "ADM 2020 Specification for Aluminum Structures (LRFD)";

    /// <summary>
    /// Rejects the member when any of Fty, Ftu or Fcy is zero or negative, since the buckling
    /// constants and every capacity are built from these strengths; reason stays empty when the
    /// member is accepted.
    /// </summary>
    public bool Supports(MemberContext c, out string reason)
    {
        reason = "";
        Material m = c.Material;
        if (AluminumMaterial.Of(m).Fty <= 0 || AluminumMaterial.Of(m).Ftu <= 0 || AluminumMaterial.Of(m).Fcy <= 0)
        {
            reason = "Aluminum material needs Ftu, Fty and Fcy.";
            return false;
        }

        return true;
    }

    // ----- Table B.4.1 / B.4.2 buckling constants --------------------------------------------

    private sealed class Constants
    {
        /// <summary>
        /// Bc/Dc/Cc feed member compression, Bp/Dp/Cp flat plates, Bbr/Dbr/Cbr webs in flexure,
        /// Bs/Ds/Cs shear and Bt/Dt round tubes; the B and D values are stresses in N/mm², the C
        /// values are slenderness limits.
        /// </summary>
        public double Bc { get; }  public double Dc { get; }  public double Cc { get; }
        public double Bp { get; }  public double Dp { get; }  public double Cp { get; }
        public double Bbr { get; } public double Dbr { get; } public double Cbr { get; }
        public double Bs { get; }  public double Ds { get; }  public double Cs { get; }
        public double Bt { get; }  public double Dt { get; }

        public Constants(double bc, double dc, double cc, double bp, double dp, double cp,
            double bbr, double dbr, double cbr, double bs, double ds, double cs, double bt, double dt)
        {
            Bc = bc;  Dc = dc;  Cc = cc;  Bp = bp;  Dp = dp;  Cp = cp;
            Bbr = bbr; Dbr = dbr; Cbr = cbr; Bs = bs; Ds = ds; Cs = cs; Bt = bt; Dt = dt;
        }
    }

    /// <summary>
    /// Uses one formula set when the alloy is artificially aged and another otherwise. Each C is
    /// derived from its B and D, as 0.41·B/D or 2B/(3D), so it is a unitless ratio; the tube pair
    /// has no C.
    /// </summary>
    private static Constants Buckling(Material m, double Empa)
    {
        // Fty here already holds 0.6·Fty, the shear yield stress, so the shear constants Bst, Dst
        // and Cst are built on it rather than on tensile yield.
        double Fcy = AluminumMaterial.Of(m).Fcy / Ksi, Fty = 0.6 * AluminumMaterial.Of(m).Fty / Ksi, E = Empa / Ksi;
        double Bc, Dc, Cc, Bp, Dp, Cp, Bbr, Dbr, Cbr, Bst, Dst, Cst, Btb, Dtb;

        if (AluminumMaterial.Of(m).ArtificiallyAged)
        {
            Bc = Fcy * (1 + Math.Sqrt(Fcy / 2250));                  Dc = Bc / 10 * Math.Sqrt(Bc / E);                       Cc = 0.41 * Bc / Dc;
            Bp = Fcy * (1 + Math.Cbrt(Fcy) / 21.7);                  Dp = Bp / 10 * Math.Sqrt(Bp / E);                       Cp = 0.41 * Bp / Dp;
            Bbr = 1.3 * Fcy * (1 + Math.Cbrt(Fcy) / 13.3);           Dbr = Bbr / 10 * Math.Sqrt(Bbr / E);                    Cbr = 0.41 * Bbr / Dbr;
            Bst = Fty * (1 + Math.Cbrt(Fty) / 21.7);                 Dst = Bst / 10 * Math.Sqrt(Bst / E);                    Cst = 0.41 * Bst / Dst;
            Btb = Fcy * (1 + Math.Pow(Fcy, 0.2) / 8.7);              Dtb = Btb / 4.5 * Math.Cbrt(Btb / E);
        }
        else
        {
            Bc = Fcy * (1 + Math.Sqrt(Fcy / 1000));                  Dc = Bc / 20 * Math.Sqrt(6 * Bc / E);                   Cc = 2 * Bc / (3 * Dc);
            Bp = Fcy * (1 + Math.Cbrt(Fcy) / 7.6);                   Dp = Bp / 20 * Math.Sqrt(6 * Bp / E);                   Cp = 2 * Bp / (3 * Dp);
            Bbr = 1.3 * Fcy * (1 + Math.Cbrt(Fcy) / 7);              Dbr = Bbr / 20 * Math.Sqrt(6 * Bbr / E);                Cbr = 2 * Bbr / (3 * Dbr);
            Bst = Fty * (1 + Math.Cbrt(Fty) / 6.2);                  Dst = Bst / 20 * Math.Sqrt(6 * Bst / E);                Cst = 2 * Bst / (3 * Dst);
            Btb = Fcy * (1 + Math.Pow(Fcy, 0.2) / 5.8);              Dtb = Btb / 3.7 * Math.Cbrt(Btb / E);
        }

        // C values are ratios of two stresses in the same units, so they pass through unscaled
        // while every B and D is converted back to N/mm².
        return new Constants(Bc * Ksi, Dc * Ksi, Cc, Bp * Ksi, Dp * Ksi, Cp,
            Bbr * Ksi, Dbr * Ksi, Cbr, Bst * Ksi, Dst * Ksi, Cst, Btb * Ksi, Dtb * Ksi);
    }

    // ------------------------------------------------------------------------------------------

    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        // The returned list holds only checks with positive demand, but the tension and
        // compression capacities are computed regardless because the interaction check reuses
        // them.
        ShapeData s = c.S;
        Material mat = c.Material;
        double E = c.E;
        Constants k = Buckling(mat, E);
        // Only line elements of kind Truss count here; they get the axial checks and return before
        // flexure, shear, torsion and interaction.
        bool beam = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        var list = new List<DesignCheck>();

        // §D tension — Ae = Ag, kt = 1 (yielding and rupture)
        double T = f.MaxTension;
        // Both tension limits use gross area, and the smaller governs; e.g. Fty 240, Ftu 260 and A
        // 1000 mm² give 216 kN for yielding and 195 kN for rupture, so rupture governs at 195 kN.
        double pt = 0.9 * AluminumMaterial.Of(mat).Fty * s.A;
        double pu = 0.75 * AluminumMaterial.Of(mat).Ftu * s.A;
        double tens = Math.Min(pt, pu);
        // Zero or negative MaxTension means no tension in this combination, so no tension check is
        // listed.
        if (T > 0)
        {
            list.Add(new DesignCheck
            {
                Name = "Tension",
                Clause = "ADM 2020 §D.2",
                Demand = c.F.Force(T),
                Capacity = c.F.Force(tens),
                Ratio = T / tens,
                Steps =
                [
                    $"Yielding: φPn = 0.90·Fty·Ag = {c.F.Force(pt)}",
                    $"Rupture (Ae = Ag, kt = 1): φPn = 0.75·Ftu·Ae = {c.F.Force(pu)}",
                ],
            });
        }

        // §E.3 concentric compression — buckling + local (weighted by subelement area)
        double P = f.MaxCompression;
        // Compression steps are gathered even when P is zero, since pn is needed later; they are
        // attached to a check only when there is compression.
        var steps = new List<string>();
        // The governing slenderness is the larger axis ratio; e.g. KLx 3000 mm with rx 60 gives 50
        // and KLy 3000 mm with ry 30 gives 100, so λ = 100.
        double kL_rx = c.KLx / s.Rx, kL_ry = c.KLy / s.Ry, lambda = Math.Max(kL_rx, kL_ry);
        double Fcr = lambda < k.Cc ? 0.85 * (k.Bc - k.Dc * lambda) : 0.85 * Math.PI * Math.PI * E / (lambda * lambda);
        Fcr = Math.Min(Fcr, AluminumMaterial.Of(mat).Fcy);
        steps.Add($"Buckling constants ({(AluminumMaterial.Of(mat).ArtificiallyAged ? "Table B.4.2, artificially aged" : "Table B.4.1")}): Bc = {DesignFormat.Stress(k.Bc)}, Dc = {DesignFormat.Stress(k.Dc)}, Cc = {DesignFormat.Num(k.Cc, 4)}");
        steps.Add($"λ = max(Kx·Lx/rx, Ky·Ly/ry) = max({DesignFormat.Num(kL_rx, 4)}, {DesignFormat.Num(kL_ry, 4)}) = {DesignFormat.Num(lambda, 4)} → Fc = {(lambda < k.Cc ? "0.85(Bc − Dc·λ)" : "0.85π²E/λ²")} = {DesignFormat.Stress(Fcr)} (§E.3)");

        // LocalWeighted appends its own per-element steps and reports whether any element falls
        // below Fcy, which adds §B.5.4 to the clause text.
        double Fcl = LocalWeighted(c, k, steps, out bool slender);
        // Member and local buckling are not interacted: the lower of the two stresses times gross
        // area, reduced by 0.90, is the design strength.
        double pn = 0.9 * Math.Min(Fcr, Fcl) * s.A;
        steps.Add($"φPn = 0.90 × min(member {DesignFormat.Num(Fcr, 4)}, local {DesignFormat.Num(Fcl, 4)}) × Ag = {c.F.Force(pn)}");
        if (P > 0)
        {
            list.Add(new DesignCheck
            {
                Name = "Compression",
                Clause = slender ? "ADM 2020 §E.3, §B.5.4" : "ADM 2020 §E.3",
                Demand = c.F.Force(P),
                Capacity = c.F.Force(pn),
                Ratio = P / pn,
                Steps = steps,
            });
        }

        if (beam) return list;

        // Other() gives the context and forces for the second bending axis, so the flexure and
        // shear helpers run once for each axis.
        MemberContext o = c.Other();
        MemberForces of = f.Other();

        // Flexure, major then minor
        FlexureCheck(list, c, f, k, P, out double Mmaj_u, out double Mmaj_c);
        FlexureCheck(list, o, of, k, P, out double Mmin_u, out double Mmin_c);

        // Shear
        ShearCheck(list, c, f, k);
        ShearCheck(list, o, of, k);

        // §H.2 Torsion (St. Venant part) — capacity 0.90·Fsy
        double T0 = f.MaxAbsT;
        // Torque counts only above a tiny tolerance scaled by the major flexural capacity, with a
        // floor of 1, so near-zero torque is treated as none; e.g. Mmaj_c of 5e7 gives a threshold
        // of 50.
        if (T0 > 1e-6 * Math.Max(1.0, Mmaj_c))
        {
            // zt is the shear stress per unit torque, so 0.90·Fsy divided by it turns the stress
            // limit into a torque; e.g. 0.9·Fsy of 100 with zt 0.001 gives φTn = 100000.
            double zt = s.TorsionStressPerUnit(out string torsionText);
            double Fsy = 0.6 * AluminumMaterial.Of(mat).Fty;
            double tn = 0.9 * Fsy / zt;
            list.Add(new DesignCheck
            {
                Name = "Torsion", Clause = "ADM 2020 §H.2 (St. Venant shear)",
                Demand = c.F.Moment(T0), Capacity = c.F.Moment(tn), Ratio = T0 / tn,
                Steps = [$"{torsionText}; J = {DesignFormat.Mm4(s.J)}", $"τ ≤ 0.90·Fsy (Fsy = 0.6·Fty = {DesignFormat.Stress(Fsy)}) → φTn = {c.F.Moment(tn)}; warping stresses not included"],
            });
        }

        // §H.1 combined axial + flexure — maxima along the member; the axial term is taken
        // on compression when there is any, otherwise on tension.
        double Pu = P > 0 ? P : T;
        // Any compression selects compression and its buckling capacity, even when tension is
        // larger; otherwise tension is paired with the lesser tension limit.
        double cap = P > 0 ? pn : tens;
        // Reported when axial force meets bending on either axis, or when both axes bend without
        // axial force; a single moment alone is left to its flexure check.
        if (Pu > 0 && (Mmin_u > 0 || Mmaj_u > 0) || (Mmin_u > 0 && Mmaj_u > 0))
        {
            double pr = Pu / cap;
            // A zero capacity leaves that term at zero instead of dividing by it; e.g. 0.30 + 0.50
            // + 0.15 = 0.95, under the 1.0 shown as capacity.
            double mx = Mmaj_c > 0 ? Mmaj_u / Mmaj_c : 0, my = Mmin_c > 0 ? Mmin_u / Mmin_c : 0;
            double mixed = pr + mx + my;
            list.Add(new DesignCheck
            {
                Name = "Axial + flexure", Clause = "ADM 2020 Eq. H.1-1",
                Demand = $"Pu/φPn = {DesignFormat.Num(pr, 3)}, Mux/φMnx = {DesignFormat.Num(mx, 3)}, Muy/φMny = {DesignFormat.Num(my, 3)}",
                Capacity = "1.0", Ratio = mixed,
                Steps = [$"Pu/φPn + Mux/φMnx + Muy/φMny = {DesignFormat.Num(pr, 3)} + {DesignFormat.Num(mx, 3)} + {DesignFormat.Num(my, 3)} = {DesignFormat.Num(mixed, 3)} (maxima along the member)"],
            });
        }

        return list;
    }

    /// <summary>
    /// Mu and Mc are always set, and Mu is reset to zero when no check is added, so the caller's
    /// interaction sum skips an axis without moment.
    /// </summary>
    private static void FlexureCheck(List<DesignCheck> list, MemberContext c, MemberForces f,
        Constants k, double Pu, out double Mu, out double Mc)
    {
        ShapeData s = c.S; double E = c.E;
        double Cb = c.CbFor(f);
        CapacityResult cap = Flexure(c, k, Cb);
        B1Factor b1 = DesignEngine.B1(c, f, E * s.I, Pu);
        double B1 = b1.B1, cm = b1.Cm, pe1 = b1.Pe1;
        double raw = f.MaxAbsM;                // unamplified demand decides whether the check is reported
        Mu = f.AmplifiedMax(B1);               // amplified demand reported here
        Mc = cap.Value;
        // The B1 line goes into the capacity's own step list, so it appears under the flexure
        // check; with no compression no B1 line is written.
        if (Pu > 0 && c.Dam) cap.Steps.Add("B1 = 1 (Direct Analysis Method: P-δ is included in the analysis)");
        else if (Pu > 0) cap.Steps.Add($"B1 = Cm/(1 − Pu/Pe1) = {DesignFormat.Num(cm, 4)}/(1 − {DesignFormat.Num(Pu, 4)}/{DesignFormat.Num(pe1, 4)}) = {DesignFormat.Num(B1, 4)} (Pe1 with K1 = 1, L = {c.F.Length(c.LInPlane)}) → Mu = {c.F.Moment(Mu)}");
        if (raw > 0)
        {
            string nm = s.Minor ? "Flexure (minor, My)" : "Flexure (major, Mz)";
            list.Add(new DesignCheck { Name = nm, Clause = cap.Clause, Demand = c.F.Moment(Mu), Capacity = c.F.Moment(cap.Value), Ratio = Mu / cap.Value, Steps = cap.Steps });
        }
        else Mu = 0;
    }

    /// <summary>
    /// The check name follows s.Minor, so the same method serves both axes; zero shear adds
    /// nothing.
    /// </summary>
    private static void ShearCheck(List<DesignCheck> list, MemberContext c, MemberForces f, Constants k)
    {
        double V = f.MaxAbsV;
        if (V <= 0) return;
        CapacityResult cv = Shear(c, k);
        list.Add(new DesignCheck
        {
            Name = c.S.Minor ? "Shear (Vz)" : "Shear (Vy)", Clause = "ADM 2020 §G.2",
            Demand = c.F.Force(V), Capacity = c.F.Force(cv.Value), Ratio = V / cv.Value, Steps = cv.Steps,
        });
    }

    /// <summary>
    /// Computes no capacities; it only appends property lines and notes, and the welded note
    /// depends only on the member's DesignWelded flag.
    /// </summary>
    public void Finish(MemberContext c, MemberDesign d)
    {
        Material m = c.Material;
        d.Info.Add($"Ftu = {DesignFormat.Stress(AluminumMaterial.Of(m).Ftu)}, Fty = {DesignFormat.Stress(AluminumMaterial.Of(m).Fty)}, Fcy = {DesignFormat.Stress(AluminumMaterial.Of(m).Fcy)}, Fsu = {DesignFormat.Stress(AluminumMaterial.Of(m).Fsu)}, E = {DesignFormat.Stress(c.E)}");
        d.Info.Add($"A = {DesignFormat.Mm2(c.S.A)}, Ix = {DesignFormat.Mm4(c.S.Ix)}, Iy = {DesignFormat.Mm4(c.S.Iy)}, Sx = {DesignFormat.Mm3(c.S.Sx)}, Sy = {DesignFormat.Mm3(c.S.Sy)}, Zx = {DesignFormat.Mm3(c.S.Zx)}, Zy = {DesignFormat.Mm3(c.S.Zy)}");
        d.Info.Add(c.LengthsText);
        d.Notes.Add(c.Member.DesignWelded
            ? "Welded member: the welded (heat-affected-zone) strengths Ftuw, Ftyw, Fcyw, Fsuw are used for the whole cross-section (conservative); kt = 1."
            : "Member not welded (no heat-affected-zone reduction); kt = 1. Tick 'Welded' in the member's design properties if it has welds.");
        d.Notes.Add("Element post-buckling strength is not used and flexural-torsional buckling (§E.2) is not checked.");
    }

    // ------------------------------------------------------------------------------------------
    // §B.5.4 — Local (flat-subelement) buckling, equations from alu_design.csv
    // ------------------------------------------------------------------------------------------

    /// <summary>Fc of a flat plate element: k=5 supported on one edge (B.5.4.1),
    /// or k=1.6 both edges supported (B.5.4.2).</summary>
    private static double FlatElement(double bt, double kk, Constants k, double Fcy, double E)
    {
        double bpt = (k.Bp - Fcy) / (kk * k.Dp);   // transition where Fc reaches Fcy (bp)
        double cpt = k.Cp / kk;                   // switch to the elastic π²·E / (kk·b/t)² form
        // Three ranges by b/t: up to bpt the plate reaches Fcy, between bpt and cpt the straight
        // line Bp − kk·Dp·b/t applies, and from cpt on the elastic form.
        double Fc;
        if (bt <= bpt) Fc = Fcy;
        else if (bt < cpt) Fc = k.Bp - kk * k.Dp * bt;
        else Fc = Math.PI * Math.PI * E / Math.Pow(kk * bt, 2);
        return Fc;
    }

    /// <summary>Area-weighted local buckling stress Fc of the section:
    /// each flat subelement contributes Fcl·b·t weighted by its area (§B.5.4 last paragraphs),
    /// the remaining area takes Fcy; for circular tubes Eq. B.5.4.5 applies.</summary>
    private static double LocalWeighted(MemberContext c, Constants k, List<string> steps, out bool anySlender)
    {
        // Each shape lists its plates as name, width, thickness, k factor and count of identical
        // plates; round tubes return from their own formula, and other shapes return Fcy with no
        // steps and anySlender false.
        ShapeData s = c.S;
        double Fcy = AluminumMaterial.Of(c.Material).Fcy, E = c.E;
        anySlender = false;
        var plates = new List<(string Name, double B, double T, double K, int Count)>();
        switch (s.Shape)
        {
            case SectionShape.WideFlange:
                // Four flange outstands, each half the flange width less the web, supported on one
                // edge, and one web between the flanges supported on both.
                plates.Add(("Flange outstand", (s.B - s.Tw) / 2, s.Tf, 5.0, 4));
                plates.Add(("Web", s.H - 2 * s.Tf, s.Tw, 1.6, 1));
                break;
            case SectionShape.Channel:
                plates.Add(("Flange", s.B - s.Tw, s.Tf, 5.0, 2));
                plates.Add(("Web", s.H - 2 * s.Tf, s.Tw, 1.6, 1));
                break;
            case SectionShape.Tee:
                plates.Add(("Flange outstand", (s.B - s.Tw) / 2, s.Tf, 5.0, 2));
                // The tee stem is treated as an outstand supported on one edge only.
                plates.Add(("Stem", s.H - s.Tf, s.Tw, 5.0, 1));
                break;
            case SectionShape.Angle:
                plates.Add(("Vertical leg", s.H - s.T, s.T, 5.0, 1));
                plates.Add(("Horizontal leg", s.B - s.T, s.T, 5.0, 1));
                break;
            case SectionShape.HollowRect:
                // Box walls are clear widths between the other walls, two of each, all supported
                // on both edges.
                plates.Add(("Wall b", s.B - 2 * s.T, s.T, 1.6, 2));
                plates.Add(("Wall h", s.H - 2 * s.T, s.T, 1.6, 2));
                break;
            case SectionShape.HollowCircle:
            {
                // Rt is mean radius over thickness, e.g. D 100 and T 5 give 47.5/5 = 9.5; the
                // stress is the least of Fcy, the inelastic line Bt − Dt·√Rt and the elastic
                // expression.
                double Rt = (s.D - s.T) / 2 / s.T;
                double F = Math.Min(Fcy, Math.Min(k.Bt - k.Dt * Math.Sqrt(Rt),
                    Math.PI * Math.PI * E / (16 * Rt * Math.Pow(1 + Math.Sqrt(Rt) / 35.0, 2))));
                steps.Add($"Round tube Rb/t = {DesignFormat.Num(Rt, 4)}: local buckling Fc = {DesignFormat.Stress(F)} (§B.5.4.5)");
                anySlender = F < Fcy;
                return F;
            }
            default:
                return Fcy;
        }

        // dev sums stress times element area and area sums element area, so their ratio is the
        // area-weighted stress.
        double dev = 0, area = 0;
        foreach ((string Name, double B, double T, double K, int Count) p in plates)
        {
            double Fc = FlatElement(p.B / p.T, p.K, k, Fcy, E);
            if (Fc < Fcy) anySlender = true;
            steps.Add($"{p.Name}: b/t = {DesignFormat.Num(p.B / p.T, 4)} → Fc = {DesignFormat.Stress(Fc)} ({(p.K == 5 ? "§B.5.4.1, one edge supported" : "§B.5.4.2, both edges supported")})");
            dev += Fc * p.B * p.T * p.Count;
            area += p.B * p.T * p.Count;
        }
        // Area not covered by listed plates is taken at Fcy and clamped at zero; e.g. plates of
        // 800 mm² at 150 with A 1000 mm² and Fcy 200 give (120000 + 200·200)/1000 = 160.
        double rest = Math.Max(0, s.A - area);
        double Favg = (dev + rest * Fcy) / (area + rest);
        steps.Add($"Weighted average local buckling stress = {DesignFormat.Stress(Favg)}");
        return Favg;
    }

    // ------------------------------------------------------------------------------------------
    // §F — Flexure
    // ------------------------------------------------------------------------------------------

    private static CapacityResult Flexure(MemberContext c, Constants k, double Cb)
    {
        // Builds three limits for the current axis, namely yielding/rupture, lateral-torsional
        // buckling and compression-element local buckling, and returns the least with resistance
        // factors applied.
        ShapeData s = c.S;
        Material m = c.Material;
        double E = c.E;
        double Fcy = AluminumMaterial.Of(m).Fcy;
        var steps = new List<string>();

        double Sx = s.S, Zx = s.Z;
        // e.g. Z 120000 mm³, S 100000 mm³ and Fcy 200 give min(24, 30) kN·m, so Mnp = 24 kN·m.
        double Mnp = Math.Min(Zx * Fcy, 1.5 * Sx * Fcy);
        double Mnu = Zx * AluminumMaterial.Of(m).Ftu;
        double Mn1 = Math.Min(0.9 * Mnp, 0.75 * Mnu);   // Eq. F.2-1 (no LTB, conservative holes: kt = 1)
        steps.Add($"Yielding / rupture: Mnp = min(Z·Fcy, 1.5·S·Fcy) = {c.F.Moment(Mnp)}, Mnu = Z·Ftu/kt = {c.F.Moment(Mnu)} → φMn = min(0.90·Mnp, 0.75·Mnu) = {c.F.Moment(Mn1)} (§F.2)");

        double Mn = Mnp;
        string ltb = "";
        double L = c.Lb;
        // x marks open shapes, which use the ry-based slenderness; other shapes use the Iy·J
        // expression.
        bool x = s.Shape is SectionShape.WideFlange or SectionShape.Channel or SectionShape.Tee or SectionShape.Angle;
        if (s.Minor || s.Shape == SectionShape.Circle || s.Shape == SectionShape.HollowCircle) ltb = "LTB does not apply (minor-axis bending or round section).";
        else
        {
            double lambda = x ? L / (1.2 * s.Ry * Math.Sqrt(Cb)) : 2.3 * Math.Sqrt(L * s.S / (Cb * Math.Sqrt(s.Iy * s.J)));
            // Uses the compression constant Cc; at λ = Cc both branches give π²E·S/Cc², so the
            // curve is continuous, and either is capped at Mnp.
            Mn = lambda < k.Cc ? Mnp * (1 - lambda / k.Cc) + Math.PI * Math.PI * E * lambda * Sx / Math.Pow(k.Cc, 3) : Math.PI * Math.PI * E * Sx / (lambda * lambda);
            Mn = Math.Min(Mn, Mnp);
            ltb = $"LTB: λ = {(x ? "Lb/(1.2·ry·√Cb)" : "2.3·√(Lb·Sc/(Cb·√(Iy·J)))")} = {DesignFormat.Num(lambda, 4)} (Cb = {DesignFormat.Num(Cb, 4)}), Cc = {DesignFormat.Num(k.Cc, 4)} → Mn = {c.F.Moment(Mn)} (§F.4)";
        }
        steps.Add(ltb);

        // compression-element local buckling (caps Mn at min(flange Fc, web Fb)·S)
        double Mnl = Mnp;
        // Shapes without a case keep Fbr = Fcy and Fb = 1.5·Fcy, whose minimum is Fcy, so the
        // local cap stays inactive.
        double Fbr = Fcy, Fb = 1.5 * Fcy;
        switch (s.Shape)
        {
            case SectionShape.WideFlange:
                // Major axis checks the flange outstand and the web in flexure; minor axis checks
                // only the outstand, leaving Fb at 1.5·Fcy.
                if (!s.Minor) { Fbr = FlatElement((s.B - s.Tw) / 2 / s.Tf, 5.0, k, Fcy, E); Fb = WebFlexure((s.H - 2 * s.Tf) / s.Tw, k, Fcy, E); }
                else Fbr = FlatElement((s.B - s.Tw) / 2 / s.Tf, 5.0, k, Fcy, E);
                break;
            case SectionShape.Channel:
                if (!s.Minor) { Fbr = FlatElement((s.B - s.Tw) / s.Tf, 5.0, k, Fcy, E); Fb = WebFlexure((s.H - 2 * s.Tf) / s.Tw, k, Fcy, E); }
                else Fbr = FlatElement((s.B - s.Tw) / s.Tf, 5.0, k, Fcy, E);
                break;
            case SectionShape.HollowRect:
            {
                // For a box the compressed flange and webs swap with the axis: minor-axis bending
                // uses H as flange width and B as web depth.
                double bw = (s.Minor ? s.H : s.B), hw = s.Minor ? s.B : s.H;
                Fbr = FlatElement((bw - 2 * s.T) / s.T, 1.6, k, Fcy, E);
                Fb = WebFlexure((hw - 2 * s.T) / s.T, k, Fcy, E);
                break;
            }
            case SectionShape.Tee:
                Fbr = FlatElement((s.B - s.Tw) / 2 / s.Tf, 5.0, k, Fcy, E);
                break;
            case SectionShape.Angle:
                // An angle uses the longer leg as a one-edge outstand whichever axis is bent.
                Fbr = FlatElement((Math.Max(s.B, s.H) - s.T) / s.T, 5.0, k, Fcy, E);
                break;
            case SectionShape.HollowCircle:
            {
                double Rt = (s.D - s.T) / 2 / s.T;
                // The tube stress is capped at 1.17·Fcy, not Fcy; any value at or above Fcy leaves
                // the local cap inactive.
                Fbr = Math.Min(Fcy * 1.17, Math.Min(k.Bt - k.Dt * Math.Sqrt(Rt),
                    Math.PI * Math.PI * E / (16 * Rt * Math.Pow(1 + Math.Sqrt(Rt) / 35.0, 2))));
                break;
            }
        }
        double Fbl = Math.Min(Fbr, Fb);
        // The cap applies only when the weaker compression element is below Fcy, and Fbl·S uses
        // the elastic modulus.
        if (Fbl < Fcy)
        {
            Mnl = Math.Min(Mnp, Fbl * Sx);
            steps.Add($"Local buckling: compression flange Fc = {DesignFormat.Stress(Fbr)}, web Fb = {DesignFormat.Stress(Fb)} → Mn = min × S = {c.F.Moment(Mnl)} (§F.3, conservative)");
        }
        else steps.Add($"Local buckling: compression elements reach Fcy (flange {DesignFormat.Stress(Fbr)}, web {DesignFormat.Stress(Fb)}).");

        // LTB and local moments take the 0.90 factor here, while the yield/rupture value already
        // carries its own factors.
        double v = Math.Min(Mn1, 0.9 * Math.Min(Mn, Mnl));
        steps.Add($"φMn = min(yield/rupture, 0.90·Mn,LTB, 0.90·Mn,local) = {c.F.Moment(v)}");
        return new CapacityResult(v, "ADM 2020 §F.2–F.4", steps);
    }

    /// <summary>§B.5.4.4 — Fb of an I/C/box web under flexure, capped at 1.5·Fcy.</summary>
    private static double WebFlexure(double ht, Constants k, double Fcy, double E)
    {
        // bt is the h/t where the inelastic line reaches 1.5·Fcy and cbr the elastic switch point;
        // every range is capped at 1.5·Fcy.
        double bt = (k.Bbr - 1.5 * Fcy) / (0.65 * k.Dbr);
        double cbr = k.Cbr / 0.65;
        if (ht <= bt) return 1.5 * Fcy;
        if (ht < cbr) return Math.Min(1.5 * Fcy, k.Bbr - 0.65 * k.Dbr * ht);
        return Math.Min(1.5 * Fcy, Math.PI * Math.PI * E / Math.Pow(0.65 * ht, 2));
    }

    // ------------------------------------------------------------------------------------------
    // §G — Shear, h/t limit from the "Table of h/t Limits for Shear"
    // ------------------------------------------------------------------------------------------

    private static CapacityResult Shear(MemberContext c, Constants k)
    {
        ShapeData s = c.S;
        Material m = c.Material;
        double E = c.E;
        // Fsy starts as Fv and is reduced only by web shear buckling when a shear height exists.
        double Fsy = 0.6 * AluminumMaterial.Of(m).Fty;
        // (web/shear height h, web/shear thickness t, Aw) for the active direction
        double h, t, Aw;
        switch (s.Shape)
        {
            case SectionShape.WideFlange:
            case SectionShape.Channel:
                if (!s.Minor) { h = s.H - 2 * s.Tf; t = s.Tw; Aw = h * t; }
                else { h = s.B / 2; t = s.Tf; Aw = 2 * s.B * s.Tf; }
                break;
            case SectionShape.HollowRect:
                h = (s.Minor ? s.B : s.H) - 2 * s.T; t = s.T; Aw = 2 * h * t;
                break;
            case SectionShape.Tee:
                if (!s.Minor) { h = s.H - s.Tf; t = s.Tw; Aw = h * t; }
                else { h = s.B / 2; t = s.Tf; Aw = s.B * s.Tf; }
                break;
            case SectionShape.Angle:
                h = s.Minor ? s.B : s.H; t = s.T; Aw = h * t;
                break;
            case SectionShape.HollowCircle:
                // Round and solid sections set h = 0, so Fv stays at Fsy; their shear area is a
                // fixed share of A: half for tubes, 0.75 for circles, two thirds otherwise.
                h = 0; t = s.T; Aw = s.A / 2;
                break;
            case SectionShape.Circle:
                h = 0; t = 1; Aw = 0.75 * s.A;
                break;
            default:
                h = 0; t = 1; Aw = (2d / 3) * s.A;
                break;
        }

        double Fv = Fsy;
        if (h > 0)
        {
            double ht = h / t;
            // a is the h/t where the inelastic line reaches Fsy and b the start of the elastic
            // form; h/t at or below a keeps Fv = Fsy.
            double a = (k.Bs - Fsy) / (1.25 * k.Ds);
            double b = k.Cs / 1.25;
            Fv = ht <= a ? Fsy : ht < b ? k.Bs - 1.25 * k.Ds * ht : Math.PI * Math.PI * E / Math.Pow(1.25 * ht, 2);
        }
        // e.g. Fv 100, Fsu 150 and Aw 1000 mm² give min(90, 112.5) kN, so φVn = 90 kN.
        double v = Math.Min(0.9 * Fv * Aw, 0.75 * AluminumMaterial.Of(m).Fsu * Aw);
        var steps = new List<string>
        {
            h > 0 ? $"h/t = {DesignFormat.Num(h / t, 4)}: Fv = {DesignFormat.Stress(Fv)} (Fsy = 0.6·Fty = {DesignFormat.Stress(Fsy)})" : $"Solid / round section: Fv = Fsy = {DesignFormat.Stress(Fsy)}",
            $"Aw = {DesignFormat.Mm2(Aw)}; φVn = min(0.90·Fv·Aw, 0.75·Fsu·Aw) = {c.F.Force(v)}",
        };
        return new CapacityResult(v, "ADM 2020 §G.2", steps);
    }
}
