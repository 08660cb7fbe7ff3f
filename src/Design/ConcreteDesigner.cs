/*
 * Checks one concrete frame member per load combination against ACI 318-25 and builds the notes
 * and bar suggestions shown with the results. Supports rejects members the checks cannot handle.
 * Check then chooses one of two paths. Members treated as compression members get P–M interaction
 * diagrams, moment magnifiers and a radial or Bresler ratio at every station. The other members
 * get flexure per axis and a tension note. Shear and the torsion threshold are added as the member
 * kind allows. The largest reinforcement demands, and the combinations that caused them, build up
 * in instance fields across Check calls. Finish reads those fields, so it must run after every
 * Check call for the member.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Concrete design per ACI 318-25 (USD) for rectangular and circular sections:
/// P–M interaction diagrams about both axes by strain-compatibility integration
/// (ACI 318-25 §22.4), biaxial bending (Bresler load contour), slenderness of
/// columns with the code moment magnifier δns about both axes
/// (§6.6.4.5), beam flexure, shear, axial tension and a torsion threshold check.
/// The axial demand is taken with compression positive (Pu = −N).
/// </summary>
public sealed class ConcreteDesigner : IMemberDesigner
{
    /// <summary>
    /// Steel modulus, used for the bar stress Es·εs and for the yield strain εty = fy/Es (0.0021
    /// for fy = 420 MPa).
    /// </summary>
    private const double Es = 200000.0;   // MPa
    /// <summary>
    /// Concrete crushing strain at the extreme compression fibre. It is also the width of the φ
    /// transition band, from εty to εty + 0.003.
    /// </summary>
    private const double Ecu = 0.003;

    /// <summary>
    /// Largest sagging-face steel area in mm² over all Check calls, kept together with
    /// _asBottomCombo; Finish turns it into a bar suggestion.
    /// </summary>
    private double _asBottom;
    /// <summary>
    /// Largest hogging-face steel area in mm², kept together with _asTopCombo.
    /// </summary>
    private double _asTop;
    /// <summary>
    /// Largest minor-axis steel area per side face in mm², kept together with _asSideCombo.
    /// </summary>
    private double _asSide;
    /// <summary>
    /// Largest required Av/s in mm²/mm for shear checked with the primary context (Vy). Zero means
    /// no station needed stirrups.
    /// </summary>
    private double _avs;
    /// <summary>
    /// Largest required Av/s for shear checked with the minor-axis context (Vz). Finish sizes its
    /// ties from the section width.
    /// </summary>
    private double _avsZ;
    /// <summary>
    /// Set once any Check call takes the P–M path. It is never reset, and it tells Finish to report
    /// column steel, the ρg range and the slenderness note.
    /// </summary>
    private bool _usedPM;

    public string Code => "ACI 318-25";

    public bool Supports(MemberContext c, out string reason)
    {
        // On success the reason stays empty. On failure it carries the first rule the member
        // breaks.
        reason = "";
        if (c.S.Shape != SectionShape.Rectangle && c.S.Shape != SectionShape.Circle)
        { reason = "Concrete design is implemented for solid rectangular and circular sections."; return false; }
        var m = c.Material;
        if (ConcreteMaterial.Of(m).Fc28 <= 0 || ConcreteMaterial.Of(m).FyRebar <= 0)
        { reason = "Concrete material needs f'c and fy."; return false; }
        // The governing dimension is the diameter, or the smaller side of a rectangle. For
        // example, a 300 × 500 section with a 150 mm cover to the bar centre is rejected because 2
        // × 150 ≥ 300.
        double b = c.S.Shape == SectionShape.Circle ? c.S.D : Math.Min(c.S.H, c.S.B);
        if (ConcreteMaterial.Of(m).CoverMm * 2 >= b)
        { reason = "The cover to the bar centre is too large for the section."; return false; }
        return true;
    }

    // β1 (ACI 318-25 Table 22.2.2.4.3)
    private static double Beta1(double fc) => Math.Clamp(0.85 - 0.05 * (fc - 28) / 7.0, 0.65, 0.85);

    /// <summary>
    /// Gives one of three texts, matching the branches of the β1 table. Only the middle branch
    /// prints the computed β1, to three places; for example f'c = 35 gives 0.85 − 0.05 × 7/7 =
    /// 0.80.
    /// </summary>
    internal static string Beta1Text(double fc)
    {
        if (fc <= 28) return $"β1 = 0.85 (f'c = {DesignFormat.Num(fc)} ≤ 28 MPa, Table 22.2.2.4.3)";
        if (fc >= 55) return $"β1 = 0.65 (f'c = {DesignFormat.Num(fc)} ≥ 55 MPa, Table 22.2.2.4.3)";
        return $"β1 = 0.85 − 0.05·(f'c − 28)/7 = 0.85 − 0.05 × ({DesignFormat.Num(fc)} − 28)/7 = {DesignFormat.Num(Beta1(fc), 3)} (Table 22.2.2.4.3)";
    }

    /// <summary>
    /// Returns the checks for one combination's forces. It also raises the reinforcement maxima and
    /// sets _usedPM as a side effect.
    /// </summary>
    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
    {
        var S = c.S;
        Materials.Material m = c.Material;
        double fc = ConcreteMaterial.Of(m).Fc28;
        double fy = ConcreteMaterial.Of(m).FyRebar;
        double lambda = ConcreteMaterial.Of(m).Lambda;
        bool circle = S.Shape == SectionShape.Circle;
        double Ag = S.A;
        double rootFc = System.Math.Min(System.Math.Sqrt(fc), 8.3);

        var list = new List<DesignCheck>();
        // When this is true, the shear and torsion checks below are skipped. BeamFlexure also
        // returns early on the same condition.
        bool isBeam = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
        // The context and forces for the other bending axis. They are used for every y-y diagram,
        // magnifier, flexure and shear step.
        var minor = c.Other();
        var minorF = f.Other();
        // The largest compression along the member, compression positive. It chooses the path and
        // feeds the magnifiers, shear Vc and torsion Nu.
        double Pu = f.MaxCompression;
        // Columns and braces always take the P–M path. A beam takes it only if it is circular or
        // Pu exceeds 0.10·f'c·Ag; for example f'c = 30 and Ag = 120,000 mm² give a limit of 360
        // kN. Other roles also take it for a column-like member or when isBeam holds.
        bool pm = c.Member.DesignRole switch
        {
            MemberRole.Column or MemberRole.Brace => true,
            MemberRole.Beam => circle || Pu > 0.10 * fc * Ag,
            _ => (circle || DesignEngine.IsColumn(c.Member)) || Pu > 0.10 * fc * Ag || isBeam,
        };

        if (pm)
        {
            _usedPM = true;
            double Pmax, Pt;
            string barsTxt;
            // Pmax, Pt and the bar text come from the x-x diagram and are reused in the notes. The
            // y-y call discards its own copies, which depend only on area and steel ratio.
            var curveX = Interaction(c, out Pmax, out Pt, out barsTxt);
            // A circle is the same about every axis, so its x-x diagram serves both axes.
            var curveY = circle ? curveX : Interaction(minor, out _, out _, out _);
            // Each axis uses its own depth and end moments. A magnifier of 1 with a zero minimum
            // moment means slenderness was neglected or handled by the analysis.
            var magX = Slenderness(c, f, Pu, S.Depth, circle);
            var magY = Slenderness(minor, minorF, Pu, minor.S.Depth, circle);

            // Holds the largest ratio and the Pu, Mux and Muy that produced it. The i == 0 test
            // makes sure the first station fills these even when its ratio is 0.
            double worst = 0; double wP = 0, wMx = 0, wMy = 0;
            string worstGov = "";
            for (int i = 0; i < f.X.Count; i++)
            {
                // Forces use tension-positive N, so the sign flip gives compression-positive Pu,
                // matching the diagram.
                double Pui = -f.N[i];
                // The magnified moments are magnitudes only. The diagrams hold M ≥ 0, so the
                // bending sense is dropped.
                double mx = Amplified(f.M[i], magX.Delta);   // amplified moments
                double my = Amplified(minorF.M[i], magY.Delta);
                double r;
                string gov;
                // An infinite magnifier gives an infinite ratio. The circle uses the vector
                // resultant because its capacity does not depend on direction.
                if (double.IsInfinity(mx) || double.IsInfinity(my)) { r = double.PositiveInfinity; gov = "unstable (δ → ∞)"; }
                else if (circle) { r = RadialRatio(curveX, Math.Sqrt(mx * mx + my * my), Pui); gov = $"resultant moment Mu = √(Mux² + Muy²) = √({DesignFormat.Num(mx / 1e6)}² + {DesignFormat.Num(my / 1e6)}²) = {c.F.Moment(Math.Sqrt(mx * mx + my * my))} on the interaction diagram; ratio = distance to (Mu, Pu) / distance to the diagram along the line from the origin"; }
                else if (my <= 1e-9 * Math.Max(1, mx)) { r = RadialRatio(curveX, mx, Pui); gov = "uniaxial (x-x): ratio = distance to (Mux, Pu) / distance to the diagram along the line from the origin"; }
                else if (mx <= 1e-9 * Math.Max(1, my)) { r = RadialRatio(curveY, my, Pui); gov = "uniaxial (y-y): ratio = distance to (Muy, Pu) / distance to the diagram along the line from the origin"; }
                else
                {
                    // ACI 318-25 §22.4.1.5 / R22.4 – Bresler load contour method
                    double mnx = MomentAt(curveX, Pui);
                    // MomentAt returns 0 when Pu lies outside a diagram. That makes the Bresler
                    // sum infinite rather than dividing by zero.
                    double mny = MomentAt(curveY, Pui);
                    r = mnx > 0 && mny > 0 ? mx / mnx + my / mny : double.PositiveInfinity;
                    gov = $"biaxial load contour at Pu: φMnx = {c.F.Moment(mnx)}, φMny = {c.F.Moment(mny)}; Mux/φMnx + Muy/φMny = {DesignFormat.Num(mx / 1e6)}/{DesignFormat.Num(mnx / 1e6)} + {DesignFormat.Num(my / 1e6)}/{DesignFormat.Num(mny / 1e6)}";
                }
                // The minimum moment M2,min·δ(Cm = 1) is applied alone about one axis. It replaces
                // the station result only if its radial ratio is larger, and the reported moments
                // then show only that axis.
                if (!double.IsInfinity(magX.MMin) && magX.MMin > mx)
                {
                    double r2 = RadialRatio(curveX, magX.MMin, Pui);
                    if (r2 > r) { r = r2; gov = "minimum moment about x-x (radial line)"; mx = magX.MMin; my = 0; }
                }
                // For a circle the y-y minimum equals the x-x one, so it is skipped.
                if (!circle && !double.IsInfinity(magY.MMin) && magY.MMin > my)
                {
                    double r2 = RadialRatio(curveY, magY.MMin, Pui);
                    if (r2 > r) { r = r2; gov = "minimum moment about y-y (radial line)"; my = magY.MMin; mx = 0; }
                }
                // Pu ≥ 0.75·Pc on either axis overrides every result above at this station.
                if (double.IsInfinity(magX.MMin) || double.IsInfinity(magY.MMin)) { r = double.PositiveInfinity; gov = "unstable (Pu ≥ 0.75·Pc)"; }
                if (r > worst || i == 0) { worst = r; wP = Pui; wMx = mx; wMy = my; worstGov = gov; }
            }
            // The total column steel is the fixed ratio ρg times Ag; for example 2 % of 120,000
            // mm² gives 2,400 mm². The member's forces do not change it.
            double Ast = ConcreteMaterial.Of(m).RhoColumnPct / 100 * Ag;
            var check = new DesignCheck
            {
                Name = "Axial + flexure (P–M)",
                Clause = circle ? "ACI 318-25 §22.4, Table 21.2.2" : "ACI 318-25 §22.4, Table 21.2.2, R22.4 (biaxial)",
                Demand = $"Pu = {c.F.Force(wP)}, Mux = {c.F.Moment(wMx)}, Muy = {c.F.Moment(wMy)}",
                Capacity = "interaction diagram",
                Ratio = worst,
                Steps = new()
                {
                    "Units in the calculation: N, mm, MPa",
                    $"Ag = {DesignFormat.Mm2(Ag)}; Ast = ρg·Ag = {DesignFormat.Num(ConcreteMaterial.Of(m).RhoColumnPct / 100)} × {DesignFormat.Num(Ag)} = {DesignFormat.Mm2(Ast)}; {barsTxt}",
                    $"f'c = {DesignFormat.Stress(fc)}, fy = {DesignFormat.Stress(fy)}, " + Beta1Text(fc),
                    $"φPn,max = 0.65 × 0.80 × [0.85·f'c·(Ag − Ast) + fy·Ast] = 0.65 × 0.80 × [0.85 × {DesignFormat.Num(fc)} × ({DesignFormat.Num(Ag)} − {DesignFormat.Num(Ast)}) + {DesignFormat.Num(fy)} × {DesignFormat.Num(Ast)}] = {c.F.Force(Pmax)} (tied, §22.4.2.1)",
                    $"φPnt = 0.90·fy·Ast = 0.90 × {DesignFormat.Num(fy)} × {DesignFormat.Num(Ast)} = {c.F.Force(Pt)}",
                    "Interaction diagrams about x-x and y-y by strain compatibility (εcu = 0.003, Whitney block), φ = 0.65 … 0.90 with εt (Table 21.2.2)"
                }
            };
            // The magnifier notes are tagged by axis, so the two axes can be told apart in the
            // output.
            check.Steps.AddRange(magX.Steps.ConvertAll(x => "x-x: " + x));
            check.Steps.AddRange(magY.Steps.ConvertAll(x => "y-y: " + x));
            check.Steps.Add($"Governing point along the member: Pu = {c.F.Force(wP)} (compression +), Mux = {c.F.Moment(wMx)}, Muy = {c.F.Moment(wMy)}");
            check.Steps.Add("For a neutral-axis depth c: εsi = 0.003·(c − di)/c, fsi = Es·εsi ≤ fy, a = β1·c, Cc = 0.85·f'c·a·b; Pn = Cc + Σ Asi·fsi, Mn = Cc·(h/2 − a/2) + Σ Asi·fsi·(h/2 − di); φ = 0.65 (εt ≤ εty) … 0.90 (εt ≥ εty + 0.003); φPn ≤ φPn,max");
            // The section-point notes need a finite governing point. They are written only for the
            // axes that carry moment there.
            if (!double.IsInfinity(worst))
            {
                // section-point details at the governing Pu
                if (wMx > 0 || circle) check.Steps.AddRange(PointAtSteps(c, wP, Pmax, Pt).ConvertAll(x => (circle ? "" : "x-x: ") + x));
                if (!circle && wMy > 0) check.Steps.AddRange(PointAtSteps(minor, wP, Pmax, Pt).ConvertAll(x => "y-y: " + x));
            }
            // The last note pairs the governing method's description with the ratio to three
            // places.
            check.Steps.Add(worstGov + " = " + DesignFormat.Num(worst, 3));
            list.Add(check);
        }
        else
        {
            // beam design (ACI 318-25 §9.5 / §21.2): flexure per axis, shear of both axes
            BeamFlexure(list, c, f, false);
            BeamFlexure(list, minor, minorF, true);
            // This adds a check without a Ratio, only a required area. For example Tu = 200 kN and
            // fy = 420 MPa give 200,000 / 378 ≈ 529 mm².
            if (f.MaxTension > 0)
            {
                // §22.4.3 – pure tension: the reinforcement carries the whole tension
                list.Add(new DesignCheck
                {
                    Name = "Axial tension (reinforcement)",
                    Clause = "ACI 318-25 §22.4.3",
                    Demand = c.F.Force(f.MaxTension),
                    Capacity = "see note",
                    Steps = new()
                    {
                        $"Tension must be carried by the reinforcement: As,req = Tu/(φ·fy) = {DesignFormat.Num(f.MaxTension)}/(0.9 × {DesignFormat.Num(fy)}) = {DesignFormat.Mm2(f.MaxTension / (0.9 * fy))} in addition to the flexural steel."
                    }
                });
            }
        }
        // Both shear directions use the member-wide Pu for the axial term of Vc, whichever path
        // was taken above.
        if (!isBeam)
        {
            ShearCheck(list, c, f, Pu, false);
            ShearCheck(list, minor, minorF, Pu, true);
        }

        // ACI 318-25 – torsion threshold (§22.7)
        double tu = f.MaxAbsT;
        // The threshold uses the gross section, and Nu counts compression only. For example 300 ×
        // 500 with f'c = 30 and λ = 1 gives Acp²/pcp = 14,062,500 mm³, Tth ≈ 6.39 kN·m and φTth ≈
        // 4.79 kN·m.
        if (!isBeam && tu > 0)
        {
            double Acp = circle ? Math.PI * S.D * S.D / 4 : S.B * S.H;
            double pcp = circle ? Math.PI * S.D : 2 * (S.B + S.H);
            double ncap = Math.Max(0, Pu);
            double ttJoint = 0.083 * lambda * Math.Sqrt(fc) * Acp * Acp / pcp * Math.Sqrt(1 + ncap / (0.33 * Ag * lambda * Math.Sqrt(fc)));
            double ttOwn = 0.75 * ttJoint;
            // Torsion below 1 % of φTth adds no check at all.
            if (tu > 0.01 * ttOwn)
                list.Add(new DesignCheck
                {
                    Name = "Torsion threshold", Clause = "ACI 318-25 §22.7.1.1, Table 22.7.4.1(a)",
                    Demand = c.F.Moment(tu), Capacity = c.F.Moment(ttOwn), Ratio = tu / ttOwn,
                    Steps = new()
                    {
                        circle ? $"Acp = π·D²/4 = π × {DesignFormat.Num(S.D)}²/4 = {DesignFormat.Mm2(Acp)}; pcp = π·D = π × {DesignFormat.Num(S.D)} = {DesignFormat.Mm(pcp)}" : $"Acp = b·h = {DesignFormat.Num(S.B)} × {DesignFormat.Num(S.H)} = {DesignFormat.Mm2(Acp)}; pcp = 2·(b + h) = 2 × ({DesignFormat.Num(S.B)} + {DesignFormat.Num(S.H)}) = {DesignFormat.Mm(pcp)}",
                        $"Tth = 0.083·λ·√f'c·(Acp²/pcp)·√(1 + Nu/(0.33·Ag·λ·√f'c)) = 0.083 × {DesignFormat.Num(lambda)} × √{DesignFormat.Num(fc)} × ({DesignFormat.Num(Acp)}²/{DesignFormat.Num(pcp)}) × √(1 + {DesignFormat.Num(ncap)}/(0.33 × {DesignFormat.Num(Ag)} × {DesignFormat.Num(lambda)} × √{DesignFormat.Num(fc)})) = {c.F.Moment(ttJoint)}",
                        $"φTth = 0.75 × {DesignFormat.Num(ttJoint)} = {c.F.Moment(ttOwn)}: torsion may be neglected when Tu < φTth. A ratio above 1 means torsion reinforcement must be designed (§22.7) – not done by this program."
                    }
                });
        }
        return list;
    }

    /// <summary>
    /// An infinite δ gives an infinite moment, which Check turns into an unstable result. Otherwise
    /// the moment magnitude is scaled by δ.
    /// </summary>
    private static double Amplified(double m, double delta) =>
        double.IsInfinity(delta) ? double.PositiveInfinity : delta * Math.Abs(m);

    /// <summary>
    /// Designs tension steel for the sagging and hogging faces from Rn and ρ for one axis. It keeps
    /// each face's largest As,req in the shared fields. The ratio compares Mu with φMn of the
    /// largest tension-controlled singly reinforced section.
    /// </summary>
    private void BeamFlexure(List<DesignCheck> list, MemberContext c, MemberForces f, bool minor)
    {
        var S = c.S;
        Materials.Material m = c.Material;
        double fc = ConcreteMaterial.Of(m).Fc28;
        double fy = ConcreteMaterial.Of(m).FyRebar;
        // The cover is measured to the bar centre, so d is simply depth minus cover.
        double d = S.Depth - ConcreteMaterial.Of(m).CoverMm;
        double b = S.Width;
        double beta = Beta1(fc);
        // At c = 0.375·d the strains are 0.003 at the top and 0.005 in the steel, since
        // 0.003/0.008 = 0.375.
        double cMax = 0.375 * d;                  // tension-controlled limit (εt ≥ 0.005)
        double aMax = beta * cMax;
        double AsMax = 0.85 * fc * b * aMax / fy;
        // Example: f'c = 30, fy = 420, b = 300 and d = 440 give β1 ≈ 0.836, c = 165, a ≈ 137.9,
        // As,max ≈ 2,512 mm² and φMn,max ≈ 352 kN·m.
        double PhiMnMax = 0.9 * AsMax * fy * (d - aMax / 2);
        // minimum flexural reinforcement (§9.6.1.2)
        double AsMin = Math.Max(0.25 * Math.Sqrt(fc) / fy, 1.4 / fy) * b * d;

        // The larger of the two face moments is used as the demand for the ratio.
        double mu = Math.Max(f.MaxPositiveM, f.MaxNegativeM);   // governing moment for this axis
        // Without moment, no flexure check is added for this axis.
        if ((c.Member.Kind == LineElementKind.Truss && c.Member is LineElement) || mu <= 0) return;

        var steps = new List<string>
        {
            "Units in the calculation: N, mm, MPa",
            $"{(minor ? "Minor axis (My): " : "Major axis (Mz): ")}b = {DesignFormat.Mm(b)}, h = {DesignFormat.Mm(S.Depth)}, d = h − cover = {DesignFormat.Num(S.Depth)} − {DesignFormat.Num(ConcreteMaterial.Of(m).CoverMm)} = {DesignFormat.Mm(d)}; f'c = {DesignFormat.Stress(fc)}, fy = {DesignFormat.Stress(fy)}",
            Beta1Text(fc),
            $"Tension-controlled limit (εt = 0.005, §21.2.2): c = 0.003/(0.003 + 0.005)·d = 0.375 × {DesignFormat.Num(d)} = {DesignFormat.Mm(cMax)}; a = β1·c = {DesignFormat.Num(beta, 3)} × {DesignFormat.Num(cMax)} = {DesignFormat.Mm(aMax)}",
            $"As,max = 0.85·f'c·b·a / fy = 0.85 × {DesignFormat.Num(fc)} × {DesignFormat.Num(b)} × {DesignFormat.Num(aMax)} / {DesignFormat.Num(fy)} = {DesignFormat.Mm2(AsMax)}",
            $"φMn,max = φ·As,max·fy·(d − a/2) = 0.9 × {DesignFormat.Num(AsMax)} × {DesignFormat.Num(fy)} × ({DesignFormat.Num(d)} − {DesignFormat.Num(aMax)}/2) = {c.F.Moment(PhiMnMax)}",
            $"As,min = max(0.25·√f'c / fy, 1.4 / fy)·b·d = max(0.25 × √{DesignFormat.Num(fc)} / {DesignFormat.Num(fy)}, 1.4 / {DesignFormat.Num(fy)}) × {DesignFormat.Num(b)} × {DesignFormat.Num(d)} = {DesignFormat.Mm2(AsMin)} (§9.6.1.2)"
        };

        // both flexural faces (sagging = bottom for +M, hogging = top for −M)
        foreach (bool hog in new[] { false, true })
        {
            double Mface = hog ? f.MaxNegativeM : f.MaxPositiveM;
            if (Mface <= 0) continue;
            // Example: Mu = 150 kN·m with b = 300 and d = 440 gives Rn ≈ 2.87 MPa. Then ρ ≈
            // 0.00727 and As ≈ 959 mm².
            double Rn = Mface / (0.9 * b * d * d);
            double term = 1 - 2 * Rn / (0.85 * fc);
            // the face looked at: minor-axis bending has left/right faces, beams have top/bottom
            string face = minor ? (hog ? "side face (−My)" : "side face (+My)") :
                                  (hog ? "top (−M, hogging)" : "bottom (+M, sagging)");
            steps.Add($"{face}: Mu = {c.F.Moment(Mface)}; Rn = Mu / (φ·b·d²) = {DesignFormat.Num(Mface)} / (0.9 × {DesignFormat.Num(b)} × {DesignFormat.Num(d)}²) = {DesignFormat.Num(Rn)} MPa");
            // A negative term means ρ would be undefined. That face is then noted and left out of
            // the maxima.
            if (term < 0)
            {
                steps.Add($"{face}: 1 − 2Rn/(0.85f'c) = 1 − 2 × {DesignFormat.Num(Rn)}/(0.85 × {DesignFormat.Num(fc)}) = {DesignFormat.Num(term, 3)} < 0: Mu cannot be resisted by a singly reinforced section.");
                continue;
            }
            double rho = 0.85 * fc / fy * (1 - Math.Sqrt(term));
            double Asreq = rho * b * d;
            // Steel below As,min is raised to the smaller of As,min and 4/3·As. For example As =
            // 300 with As,min = 440 gives 400 mm²; As = 959 stays at 959.
            double Asuse = Math.Max(Asreq, Math.Min(AsMin, 4.0 / 3.0 * Asreq));
            steps.Add($"{face}: ρ = (0.85·f'c / fy)·[1 − √(1 − 2·Rn / (0.85·f'c))] = (0.85 × {DesignFormat.Num(fc)} / {DesignFormat.Num(fy)}) × [1 − √(1 − 2 × {DesignFormat.Num(Rn)} / (0.85 × {DesignFormat.Num(fc)}))] = {DesignFormat.Num(rho)}");
            steps.Add($"{face}: As = ρ·b·d = {DesignFormat.Num(rho)} × {DesignFormat.Num(b)} × {DesignFormat.Num(d)} = {DesignFormat.Mm2(Asreq)}");
            steps.Add($"{face}: As,req = max[As, min(As,min, 4/3·As)] = max[{DesignFormat.Num(Asreq)}, min({DesignFormat.Num(AsMin)}, 4/3 × {DesignFormat.Num(Asreq)})] = {DesignFormat.Mm2(Asuse)} (§9.6.1.2, §9.6.1.3)");
            // Each face keeps the largest area across combinations together with the combination
            // that produced it.
            if (minor) { if (Asuse > _asSide) { _asSide = Asuse; _asSideCombo = f.Combination; } }
            else if (hog) { if (Asuse > _asTop) { _asTop = Asuse; _asTopCombo = f.Combination; } }
            else if (Asuse > _asBottom) { _asBottom = Asuse; _asBottomCombo = f.Combination; }
        }
        list.Add(new DesignCheck { Name = minor ? "Flexure (minor, My)" : "Flexure (major, Mz)", Clause = "ACI 318-25 §9.5, §22.2, §21.2.2", Demand = c.F.Moment(mu), Capacity = c.F.Moment(PhiMnMax), Ratio = mu / PhiMnMax, Steps = steps });
    }

    /// <summary>
    /// Works out Vc with the compression bonus, the section limit and the required Av/s for one
    /// shear direction. It raises the matching Av/s maximum. The ratio is Vu over 0.75 times the
    /// section limit.
    /// </summary>
    private void ShearCheck(List<DesignCheck> list, MemberContext c, MemberForces f, double Pu, bool minor)
    {
        var S = c.S;
        Materials.Material m = c.Material;
        double fc = ConcreteMaterial.Of(m).Fc28;
        double fy = ConcreteMaterial.Of(m).FyRebar;
        double lambda = ConcreteMaterial.Of(m).Lambda;
        double Ag = S.A;
        bool circle = S.Shape == SectionShape.Circle;
        double rootFc = System.Math.Min(System.Math.Sqrt(fc), 8.3);
        double dBeam = S.Depth - ConcreteMaterial.Of(m).CoverMm;
        double bw = circle ? S.D : S.Width;
        // For a circle, bw is the diameter and d is 0.8·D.
        double d = circle ? 0.8 * S.D : dBeam;     // ACI 318-25 §22.5.2.2, §22.5.6.3.1
        double vu = f.MaxAbsV;
        if (vu <= 0) return;
        double ncap = System.Math.Max(0, Pu);
        // The compression term Nu/(6·Ag) is in MPa. Example: λ = 1, f'c = 30 and Nu = 0 give 0.931
        // MPa, so Vc ≈ 123 kN for 300 × 440.
        double vc = System.Math.Min(0.17 * lambda * rootFc + ncap / (6 * Ag), 0.42 * lambda * rootFc);
        vc = System.Math.Max(0, vc) * bw * d;
        // This holds the unfactored sum Vc + 0.66·√f'c·bw·d. φ = 0.75 is applied where it is used.
        double phiMax = vc + 0.66 * rootFc * bw * d;
        // The steel strength used for stirrups is capped at 420 MPa.
        double fyt = System.Math.Min(fy, 420);
        // Example: Vu = 200 kN with Vc ≈ 123 kN, fyt = 420 and d = 440 gives (266.7 − 122.9) kN /
        // 184,800 ≈ 0.778 mm²/mm. The result is zero when Vc alone is enough.
        double avsReq = System.Math.Max(0, vu / 0.75 - vc) / (fyt * d);
        // For f'c below about 31.9 MPa the 0.35 term governs. For example bw = 300 and fyt = 420
        // give 0.25 mm²/mm.
        double avMinS = System.Math.Max(0.062 * System.Math.Sqrt(fc), 0.35) * bw / fyt;       // §9.6.3.3
        // 0.375·Vc is φVc/2 with φ = 0.75.
        bool needTies = vu > 0.375 * vc;   // §9.6.3.1
        double w = System.Math.Max(avsReq, needTies ? avMinS : 0);
        // The recorded demand is the larger of the strength demand and the minimum. The minimum
        // counts only when needTies holds.
        if (minor) { if (w > _avsZ) { _avsZ = w; _avsZCombo = f.Combination; } }
        else if (w > _avs) { _avs = w; _avsCombo = f.Combination; }
        var check = new DesignCheck
        {
            Name = minor ? "Shear (Vz)" : "Shear (Vy)",
            Clause = "ACI 318-25 §22.5",
            Demand = c.F.Force(vu),
            Capacity = c.F.Force(0.75 * phiMax),
            Ratio = vu / (0.75 * phiMax),
            Steps = new()
            {
                "Units in the calculation: N, mm, MPa",
                $"bw = {DesignFormat.Mm(bw)}, d = {(circle ? $"0.8·D = 0.8 × {DesignFormat.Num(S.D)} = {DesignFormat.Mm(d)} (§22.5.2.2)" : DesignFormat.Mm(d))}, λ = {DesignFormat.Num(lambda)}, √f'c = √{DesignFormat.Num(fc)} = {DesignFormat.Num(rootFc)} MPa (≤ 8.3 MPa, §22.5.3.1), Vu = {c.F.Force(vu)}, Nu = {c.F.Force(ncap)}",
                $"Vc = (0.17·λ·√f'c + Nu / (6·Ag))·bw·d = (0.17 × {DesignFormat.Num(lambda)} × {DesignFormat.Num(rootFc)} + {DesignFormat.Num(ncap)} / (6 × {DesignFormat.Num(Ag)})) × {DesignFormat.Num(bw)} × {DesignFormat.Num(d)} = {c.F.Force(vc)}"
                    + (0.17 * lambda * rootFc + ncap / (6 * Ag) - 1e-9 > 0.42 * lambda * rootFc ? " (limited to 0.42·λ·√f'c·bw·d)" : "") + " (Table 22.5.5.1, Av ≥ Av,min)",
                $"Section limit: φ·(Vc + 0.66·√f'c·bw·d) = 0.75 × ({DesignFormat.Num(vc)} + 0.66 × {DesignFormat.Num(rootFc)} × {DesignFormat.Num(bw)} × {DesignFormat.Num(d)}) = {c.F.Force(0.75 * phiMax)} (§22.5.1.2)",
                $"Av/s = (Vu/φ − Vc) / (fyt·d) = ({DesignFormat.Num(vu)}/0.75 − {DesignFormat.Num(vc)}) / ({DesignFormat.Num(fyt)} × {DesignFormat.Num(d)}) = {DesignFormat.Num(System.Math.Max(0, vu / 0.75 - vc) / (fyt * d), 3)} mm²/mm"
                    + (vu / 0.75 - vc < 0 ? " (Vc alone is enough)" : ""),
                needTies
                    ? $"Vu > φVc/2 = 0.75 × {DesignFormat.Num(vc)}/2 = {c.F.Force(0.375 * vc)}: Av,min/s = max(0.062·√f'c, 0.35)·bw / fyt = max(0.062 × √{DesignFormat.Num(fc)}, 0.35) × {DesignFormat.Num(bw)} / {DesignFormat.Num(fyt)} = {DesignFormat.Num(avMinS, 3)} mm²/mm (§9.6.3)"
                    : $"Vu ≤ φVc/2 = 0.75 × {DesignFormat.Num(vc)}/2 = {c.F.Force(0.375 * vc)}: minimum shear reinforcement not required (§9.6.3.1)",
                $"Av/s,req = {DesignFormat.Num(w, 3)} mm²/mm"
            }
        };
        list.Add(check);
    }

    // φMn at a given P on a diagram by linear interpolation between points, 0 if beyond
    private static double MomentAt(List<PMPoint> curve, double P)
    {
        // Looks at every segment whose end loads bracket P and interpolates M along it. It keeps
        // the largest M because the diagram runs from tension to compression and can cross P more
        // than once. It returns 0 when no segment brackets P.
        double mn = 0;
        for (int i = 0; i + 1 < curve.Count; i++)
        {
            double p0 = curve[i].P, p1 = curve[i + 1].P;
            // A positive product means P lies outside this segment's load range.
            if ((P - p0) * (P - p1) > 0) continue;
            // A flat segment yields its first point's moment.
            double f = Math.Abs(p1 - p0) < 1e-12 ? 0 : (P - p0) / (p1 - p0);
            mn = Math.Max(mn, curve[i].M + f * (curve[i + 1].M - curve[i].M));
        }
        return mn;
    }

    /// <summary>
    /// Writes the summary and notes from the maxima stored by earlier Check calls. Nothing is
    /// reported for a demand that stayed zero.
    /// </summary>
    public void Finish(MemberContext c, MemberDesign d)
    {
        var S = c.S;
        Materials.Material m = c.Material;
        d.Info.Add(c.LengthsText);
        d.Info.Add($"f'c = {DesignFormat.Stress(ConcreteMaterial.Of(m).Fc28)}, fy = {DesignFormat.Stress(ConcreteMaterial.Of(m).FyRebar)}, λ = {DesignFormat.Num(ConcreteMaterial.Of(m).Lambda)}, cover to bar centre = {DesignFormat.Mm(ConcreteMaterial.Of(m).CoverMm)}, Ec (analysis) = {DesignFormat.Stress(c.E)}");
        if (_usedPM)
        {
            double Ast = ConcreteMaterial.Of(m).RhoColumnPct / 100 * S.A;
            // The suggestion has no width limit and a minimum bar count of 6 for a circle, 4 for a
            // rectangle.
            d.Info.Add($"Longitudinal reinforcement (member in compression): ρg = {DesignFormat.Num(ConcreteMaterial.Of(m).RhoColumnPct)} % → Ast = {DesignFormat.Mm2(Ast)}, e.g. {Bars(Ast, S.Shape == SectionShape.Circle ? 6 : 4, double.MaxValue)}");
            if (ConcreteMaterial.Of(m).RhoColumnPct < 1 || ConcreteMaterial.Of(m).RhoColumnPct > 8)
                d.Notes.Add("ρg should be between 1 % and 8 % (ACI 318-25 §10.6.1.1).");
        }
        // The bar rows fit in the section width minus 80 mm. Side-face bars use the height
        // instead.
        double bw = S.B, hw = S.H;
        if (_asBottom > 0) d.Info.Add($"Bottom reinforcement: As,req = {DesignFormat.Mm2(_asBottom)} ({_asBottomCombo}) → e.g. {Bars(_asBottom, 2, bw - 80)}");
        if (_asTop > 0) d.Info.Add($"Top reinforcement: As,req = {DesignFormat.Mm2(_asTop)} ({_asTopCombo}) → e.g. {Bars(_asTop, 2, bw - 80)}");
        if (_asSide > 0) d.Info.Add($"Side-face reinforcement (minor-axis bending): As,req = {DesignFormat.Mm2(_asSide)} per face ({_asSideCombo}) → e.g. {Bars(_asSide, 2, hw - 80)}");
        // This depth uses the section height H whatever the Depth axis is.
        double d0 = S.H - ConcreteMaterial.Of(m).CoverMm;
        if (_avs > 0)
        {
            double dShear = S.Shape == SectionShape.Circle ? 0.8 * S.D : d0;   // §22.5.2.2, §22.5.6.3.1
            // Stirrup spacing is capped at d/2 and at 600 mm.
            double smax = System.Math.Min(dShear / 2, 600);
            // 142 and 258 mm² are the two-leg areas of the #3 and #4 stirrups.
            d.Info.Add($"Stirrups (Vy): Av/s,req = {DesignFormat.Num(_avs, 3)} mm²/mm ({_avsCombo}) → e.g. {Stirrup("#3", 142, smax, _avs)} or {Stirrup("#4", 258, smax, _avs)} (s ≤ d/2 = {DesignFormat.Num(smax)} mm; halve if Vs > 0.33√f'c·bw·d)");
        }
        if (_avsZ > 0)
        {
            // Ties for Vz use the width minus cover as their effective depth.
            double dShearZ = S.Shape == SectionShape.Circle ? 0.8 * S.D : S.B - ConcreteMaterial.Of(m).CoverMm;
            double smaxZ = System.Math.Min(dShearZ / 2, 600);
            d.Info.Add($"Ties for Vz (legs parallel to the width): Av/s,req = {DesignFormat.Num(_avsZ, 3)} mm²/mm ({_avsZCombo}) → e.g. {Stirrup("#3", 142, smaxZ, _avsZ)} or {Stirrup("#4", 258, smaxZ, _avsZ)}");
        }
        if (_avs <= 0 && _avsZ <= 0)
            d.Info.Add("Stirrups: not required by calculation (provide minimum / detailing reinforcement as appropriate).");
        // The slenderness note follows the analysis flags: Dam (second-order), then FirstOrder,
        // otherwise P-Δ.
        if (_usedPM)
            d.Notes.Add(c.Dam
                ? "Slenderness: second-order elastic analysis (§6.7) with cracked stiffness 0.70·Ig (columns) / 0.35·Ig (beams) and P-δ."
                : c.FirstOrder
                    ? "Slenderness: first-order analysis with cracked stiffness (P-Δ off); no-sway moment magnifier δns about each axis (§6.6.4.5); the sway magnifier δs is not included."
                    : "Slenderness: sway effects from the P-Δ analysis with cracked stiffness; no-sway moment magnifier δns about each axis (§6.6.4.5).");
        d.Notes.Add("Development, splices, crack control, torsion reinforcement and detailing requirements are not checked.");
    }

    private static string Stirrup(string name, double av, double smax, double avs)
    {
        // Example: 142 / 0.778 ≈ 182.5 mm, capped at smax and rounded down to 5 mm, gives 180 mm.
        double s = System.Math.Min(av / avs, smax);
        return $"{name} two legs @ {DesignFormat.Num(System.Math.Floor(s / 5) * 5)} mm";
    }

    // ---------- slenderness and the moment magnifier (ACI 318-25 §6.6.4.5) ----------
    private static MomentMagnifier Slenderness(MemberContext c, MemberForces f, double Pu, double h, bool circle)
    {
        // Returns δ for one axis and its minimum moment δ(Cm = 1)·M2,min. (1, 0) means no
        // magnification and no minimum moment. An infinite value marks Pu ≥ 0.75·Pc.
        var steps = new List<string>();
        if (Pu <= 0) return new MomentMagnifier(1, 0, steps);          // pure bending — no magnifier
        if (c.Dam)
        {
            steps.Add("Slenderness: second-order analysis with P-Δ and P-δ and the cracked stiffness of §6.6.3.1.1 (§6.7) → no moment magnifier (δ = 1).");
            return new MomentMagnifier(1, 0, steps);
        }
        var S = c.S;
        Materials.Material m = c.Material;
        // r uses the gross section, 0.25·D or 0.3·h.
        double r = circle ? 0.25 * S.D : 0.3 * h;     // = 0.3 × depth for a rectangle (gross section)
        double kl = c.KL;
        double klr = kl / r;
        double m1 = f.M1nt, m2 = f.M2nt;
        double big = Math.Max(Math.Abs(m1), Math.Abs(m2));
        double small = Math.Min(Math.Abs(m1), Math.Abs(m2));
        // Same-sign end moments, or one end effectively zero, count as single curvature.
        bool single = Math.Sign(m1) == Math.Sign(m2) || small < 1e-9 * Math.Max(big, 1e-9);
        // The ratio is negative in single curvature and −1 when both ends are zero. Example: M1 =
        // 50 and M2 = 100 of the same sign give −0.5, so the limit is min(34 − 6, 40) = 28; in
        // double curvature +0.5 gives 40.
        double ratio = big > 1e-9 ? (single ? -1 : 1) * small / big : -1;   // M1/M2 (−1 = single curvature)
        double lim = Math.Min(40.0, 34.0 + 12.0 * ratio);
        // Example: Pu = 1,000 kN and h = 400 mm give an eccentricity of 15 + 12 = 27 mm, so M2,min
        // = 27 kN·m.
        double M2min = Pu * (15.0 + 0.03 * h);        // ACI 318-25 §6.6.4.5.4 (N·mm)
        steps.Add($"Slenderness (no-sway): r = {(circle ? $"0.25·D = 0.25 × {DesignFormat.Num(S.D)}" : $"0.3·h = 0.3 × {DesignFormat.Num(h)}")} = {DesignFormat.Mm(r)} (§6.2.5.2); k·lu/r = {DesignFormat.Num(kl)}/{DesignFormat.Num(r)} = {DesignFormat.Num(klr)}; " +
                  $"limit = min(34 + 12·M1/M2, 40) = min(34 + 12 × ({DesignFormat.Num(ratio, 3)}), 40) = {DesignFormat.Num(lim)} (M1/M2 negative in single curvature)");
        if (klr <= lim)
        {
            steps.Add($"k·lu/r = {DesignFormat.Num(klr)} ≤ {DesignFormat.Num(lim)} → slenderness may be neglected (§6.2.5.1).");
            return new MomentMagnifier(1, 0, steps);
        }
        // The stiffness uses the analysis modulus and the gross I, reduced for sustained load by
        // βdns.
        double eiEff = 0.4 * c.E * S.I / (1 + ConcreteMaterial.Of(m).BetaDns);
        double Pc = Math.PI * Math.PI * eiEff / (kl * kl);
        steps.Add($"k·lu/r = {DesignFormat.Num(klr)} > {DesignFormat.Num(lim)}: moment magnifier (§6.6.4.5); (EI)eff = 0.4·Ec·Ig / (1 + βdns) = 0.4 × {DesignFormat.Num(c.E)} × {DesignFormat.Num(S.I)} / (1 + {DesignFormat.Num(ConcreteMaterial.Of(m).BetaDns)}) = {DesignFormat.Num(eiEff)} N·mm²");
        steps.Add($"Pc = π²·(EI)eff / (k·lu)² = π² × {DesignFormat.Num(eiEff)} / {DesignFormat.Num(kl)}² = {c.F.Force(Pc)}");
        // An interior moment more than 5 % above the larger end moment is taken as transverse
        // loading, which sets Cm to 1.
        bool transverse = f.MaxAbsMnt > 1.05 * big + 1e-9;
        // A positive DesignCm on the member overrides the computed value. Example: M1/M2 = −0.5
        // gives Cm = 0.6 + 0.2 = 0.8.
        double cm = c.Member.DesignCm > 0 ? c.Member.DesignCm :
                    (transverse || big < 1e-9) ? 1.0 : 0.6 - 0.4 * ratio;
        steps.Add(c.Member.DesignCm > 0 ? $"Cm = {DesignFormat.Num(cm, 4)} (given)"
                                        : (transverse || big < 1e-9) ? $"Cm = 1.0 (transverse load between the supports, §6.6.4.5.3b)"
                                                                       : $"Cm = 0.6 − 0.4·M1/M2 = 0.6 − 0.4 × ({DesignFormat.Num(ratio, 3)}) = {DesignFormat.Num(cm, 3)} (§6.6.4.5.3a)");
        // Example: Pu = 1,000 kN and Pc = 4,000 kN give 1 − 1/3 ≈ 0.667. Cm = 0.8 then gives δ =
        // 1.2, and δ(Cm = 1) = 1.5.
        double delta = Pu >= 0.75 * Pc ? double.PositiveInfinity : Math.Max(1.0, cm / (1 - Pu / (0.75 * Pc)));
        double deltaMin = Pu >= 0.75 * Pc ? double.PositiveInfinity : Math.Max(1.0, 1.0 / (1 - Pu / (0.75 * Pc)));   // δ with Cm = 1
        steps.Add(double.IsInfinity(delta)
            ? $"Pu = {c.F.Force(Pu)} ≥ 0.75·Pc = {c.F.Force(0.75 * Pc)}: δ → ∞ – the column is unstable"
            : $"δ = Cm / (1 − Pu / (0.75·Pc)) = {DesignFormat.Num(cm, 3)} / (1 − {DesignFormat.Num(Pu)} / (0.75 × {DesignFormat.Num(Pc)})) = {DesignFormat.Num(delta, 3)} ≥ 1, applied to the moments of the {(c.FirstOrder ? "first-order" : "P-Δ")} analysis");
        steps.Add($"Minimum moment M2,min = Pu·(15 + 0.03·h) = {DesignFormat.Num(Pu)} × (15 + 0.03 × {DesignFormat.Num(h)}) = {c.F.Moment(M2min)} → at least δ(Cm = 1)·M2,min = {DesignFormat.Num(deltaMin, 3)} × {DesignFormat.Num(M2min)} = {c.F.Moment(deltaMin * M2min)} (§6.6.4.5.4)");
        // The minimum moment already includes δ(Cm = 1), so Check compares it directly with the
        // amplified moments.
        return new MomentMagnifier(delta, double.IsInfinity(deltaMin) ? double.PositiveInfinity : deltaMin * M2min, steps);
    }

    /// <summary>
    /// Tries bar sizes from #5 upward and returns the first that fits in one row: at least minCount
    /// bars, no more than 12, and a clear spacing of max(25 mm, bar diameter). Example: As = 1,200
    /// mm² in 220 mm fails with 7 #5 (261 mm) but fits with 5 #6 (196 mm).
    /// </summary>
    private static string Bars(double As, int minCount, double clearWidth)
    {
        BarSize[] sizes =
        {
            new("#5", 15.9, 199), new("#6", 19.1, 284), new("#7", 22.2, 387),
            new("#8", 25.4, 510), new("#9", 28.7, 645), new("#10", 32.3, 819), new("#11", 35.8, 1006)
        };
        foreach (var bar in sizes)
        {
            string name = bar.Name;
            double dia = bar.Diameter, a = bar.Area;
            int n = System.Math.Max(minCount, (int)System.Math.Ceiling(As / a));
            double width = n * dia + (n - 1) * System.Math.Max(25.0, dia);
            if (width <= clearWidth && n <= 12)
                return $"{n} {name} (As = {DesignFormat.Num(n * a)} mm²)";
        }
        // When no size fits, it falls back to #11. It adds the layer remark only when a width
        // limit was given.
        var last = sizes[^1];
        int count = System.Math.Max(minCount, (int)System.Math.Ceiling(As / last.Area));
        return $"{count} {last.Name} (As = {DesignFormat.Num(count * last.Area)} mm²" + (clearWidth < double.MaxValue ? ", more than one layer" : "") + ")";
    }

    // ---------- P–M interaction diagram by strain-compatibility integration ----------

    /// <summary>Interaction diagram about the resisted axis (local y).</summary>
    private static List<PMPoint> Interaction(MemberContext c, out double phiPnMax, out double phiPnt, out string barsTxt)
    {
        // Builds the φPn–φMn diagram as an ordered list running from pure tension through 200
        // neutral-axis depths to the φPn,max cap. RadialRatio and MomentAt read the list segment
        // by segment.
        var S = c.S;
        Materials.Material m = c.Material;
        double fc = ConcreteMaterial.Of(m).Fc28;
        double fy = ConcreteMaterial.Of(m).FyRebar;
        double beta = Beta1(fc);
        double Ag = S.A;
        double Ast = ConcreteMaterial.Of(m).RhoColumnPct / 100 * Ag;
        bool circle = S.Shape == SectionShape.Circle;
        double depth = circle ? S.D : S.Depth;        // local y
        double width = S.Width;                       // local z

        var bars = Layers(c, out barsTxt);
        double Acon = 0.85 * fc * (Ag - Ast) + fy * Ast;
        // The tied-column cap, 0.80 × 0.65 times the nominal squash load.
        phiPnMax = 0.80 * 0.65 * Acon;                       // ACI 318-25 §22.4.2.1 (tied)
        phiPnt = 0.9 * fy * Ast;
        double ety = fy / Es;
        // dt is the bar farthest from the compression face. Its strain sets φ.
        double dt = bars[0].Y; foreach (var bb in bars) if (bb.Y > dt) dt = bb.Y;   // extreme tension bar

        var list = new List<PMPoint>();
        // The first point is pure tension with zero moment.
        list.Add(new PMPoint(0, -phiPnt));
        const int n = 200;
        for (int i = 1; i <= n; i++)
        {
            // c grows geometrically from 0.01·depth to about 19.95·depth. For example, depth 500
            // gives about 5 mm up to about 9,980 mm.
            double cN = depth * Math.Pow(10, -2.0 + 3.3 * i / n);
            SectionPoint(cN, depth, width, circle, fc, fy, bars, dt, null, out double P, out double Mm);
            // Negative moments are clipped to zero, and loads are clipped at the φPn,max cap.
            list.Add(new PMPoint(Math.Max(0, Mm), Math.Min(P, phiPnMax)));
        }
        // The last point is the cap with zero moment, which closes the top of the diagram.
        list.Add(new PMPoint(0, phiPnMax));
        return list;
    }

    /// <summary>
    /// Places the column steel as depth positions measured from the compression face. A rectangle
    /// gets two layers of Ast/2 at cover and depth − cover.
    /// </summary>
    private static List<RebarLayer> Layers(MemberContext c, out string barsTxt)
    {
        var S = c.S;
        Materials.Material m = c.Material;
        double Ast = ConcreteMaterial.Of(m).RhoColumnPct / 100 * S.A;
        bool circle = S.Shape == SectionShape.Circle;
        double depth = circle ? S.D : S.Depth;
        double cover = ConcreteMaterial.Of(m).CoverMm;
        var bars = new List<RebarLayer>();
        if (circle)
        {
            // ACI 318-25 §22.4 / §10.7.3.8: bars on a circle of diameter D − 2·cover to centre
            double R = depth / 2, rb = R - cover;
            // Eight bars sit at angles (k + 0.5)·45°. Example: R = 250 and rb = 190 put the first
            // bar at 250 − 190·cos 22.5° ≈ 74.5 mm.
            for (int k = 0; k < 8; k++)
                bars.Add(new RebarLayer(R - rb * Math.Cos(2 * Math.PI * (k + 0.5) / 8), Ast / 8));
            barsTxt = $"8 bars of Ast/8 = {DesignFormat.Mm2(Ast / 8)} on a circle of radius R − cover = {DesignFormat.Mm(rb)}";
        }
        else
        {
            bars.Add(new RebarLayer(cover, Ast / 2));
            bars.Add(new RebarLayer(depth - cover, Ast / 2));
            barsTxt = $"half at each face: As = Ast/2 = {DesignFormat.Mm2(Ast / 2)} at d' = {DesignFormat.Mm(cover)} from each face";
        }
        return bars;
    }

    /// <summary>
    /// Computes φPn and φMn for one neutral-axis depth cN, with depths measured from the
    /// compression face and compression positive. Moments are taken about mid-depth h/2. When steps
    /// is not null, it also writes each step.
    /// </summary>
    private static void SectionPoint(double cN, double h, double b, bool circle,
                                     double fc, double fy, List<RebarLayer> bars, double dt,
                                     List<string>? steps, out double phiP, out double phiM)
    {
        double beta = Beta1(fc);
        double ety = fy / Es;
        double a = beta * cN;
        // The block depth is clipped to h, so c > h/β1 uses the whole section.
        CompressionZone(a, h, b, circle, out double area, out double yc);
        double cc = 0.85 * fc * area;
        double P = cc;
        double M = cc * (h / 2 - yc);
        if (steps != null)
        {
            steps.Add($"c = {DesignFormat.Mm(cN)}; a = β1·c = {DesignFormat.Num(beta, 3)} × {DesignFormat.Num(cN)} = {DesignFormat.Mm(Math.Min(a, h))}" + (a > h ? " (whole section)" : ""));
            steps.Add(circle
                ? $"Cc = 0.85·f'c·Ac = 0.85 × {DesignFormat.Num(fc)} × {DesignFormat.Num(area)} = {DesignFormat.Num(cc / 1000)} kN (Ac = circular segment of depth a, centroid at {DesignFormat.Mm(yc)} from the compression face)"
                : $"Cc = 0.85·f'c·a·b = 0.85 × {DesignFormat.Num(fc)} × {DesignFormat.Num(Math.Min(a, h))} × {DesignFormat.Num(b)} = {DesignFormat.Num(cc / 1000)} kN");
        }
        int index = 0;
        foreach (var bar in bars)
        {
            index++;
            double y = bar.Y, AB = bar.Area;
            double eps = Ecu * (cN - y) / cN;                    // strain of this bar (compression +)
            double fsRaw = System.Math.Clamp(eps * Es, -fy, fy);
            // a bar inside the compression block displaces concrete
            bool displaced = y < Math.Min(a, h);
            double fs = fsRaw - (displaced ? 0.85 * fc : 0);
            double F = fs * AB;
            P += F;
            M += F * (h / 2 - y);
            if (steps != null)
                steps.Add($"bar layer {index} at d{index} = {DesignFormat.Mm(y)}: εs = 0.003·(c − d{index})/c = 0.003 × ({DesignFormat.Num(cN)} − {DesignFormat.Num(y)})/{DesignFormat.Num(cN)} = {DesignFormat.Num(eps)}; " +
                          $"fs = Es·εs ≤ fy = {DesignFormat.Num(fsRaw)} MPa" + (displaced ? $" − 0.85·f'c (displaced concrete) = {DesignFormat.Num(fs)} MPa" : "") +
                          $"; Fs = As·fs = {DesignFormat.Num(bar.Area)} × {(fs < 0 ? "(" + DesignFormat.Num(fs) + ")" : DesignFormat.Num(fs))} = {DesignFormat.Num(fs * bar.Area / 1000)} kN (compression +)");
        }
        double epsT = Ecu * (dt - cN) / cN;
        // Example: fy = 420 gives εty = 0.0021. εt = 0.004 then gives φ = 0.65 + 0.25 ×
        // 0.0019/0.003 ≈ 0.808.
        double phi = epsT <= ety ? 0.65 : epsT >= ety + Ecu ? 0.90 : 0.65 + 0.25 * (epsT - ety) / Ecu;
        phiP = phi * P;
        phiM = phi * M;
        if (steps != null)
        {
            steps.Add($"Pn = Cc + ΣFs = {DesignFormat.Num(P / 1000)} kN;  Mn = Cc·(h/2 − ȳc) + ΣFs·(h/2 − di) = {DesignFormat.Num(M / 1e6)} kN·m (about the centroid, h/2 = {DesignFormat.Mm(h / 2)})");
            steps.Add($"εt = 0.003·(dt − c)/c = 0.003 × ({DesignFormat.Num(dt)} − {DesignFormat.Num(cN)})/{DesignFormat.Num(cN)} = {DesignFormat.Num(epsT)}; εty = fy/Es = {DesignFormat.Num(fy)}/200000 = {DesignFormat.Num(ety)} → " +
                      (epsT <= ety ? $"compression-controlled: φ = 0.65" :
                       epsT >= ety + Ecu ? $"tension-controlled: φ = 0.90" :
                       $"transition: φ = 0.65 + 0.25·(εt − εty)/0.003 = 0.65 + 0.25 × ({DesignFormat.Num(epsT)} − {DesignFormat.Num(ety)})/0.003 = {DesignFormat.Num(phi, 3)}") + " (Table 21.2.2)");
            steps.Add($"φPn = {DesignFormat.Num(phi, 3)} × {DesignFormat.Num(P / 1000)} = {DesignFormat.Num(phiP / 1000)} kN;  φMn = {DesignFormat.Num(phi, 3)} × {DesignFormat.Num(M / 1e6)} = {DesignFormat.Num(phiM / 1e6)} kN·m");
        }
    }

    /// <summary>
    /// Finds the neutral-axis depth whose φPn equals Pu, then runs SectionPoint again to write the
    /// steps for that point. It stops early when Pu is above the cap, below the tension limit, or
    /// under the smallest c tried.
    /// </summary>
    private static List<string> PointAtSteps(MemberContext c, double Pu, double phiPnMax, double phiPnt)
    {
        var steps = new List<string>();
        var S = c.S; Materials.Material m = c.Material;
        double fc = ConcreteMaterial.Of(m).Fc28, fy = ConcreteMaterial.Of(m).FyRebar;
        bool circle = S.Shape == SectionShape.Circle;
        double h = circle ? S.D : S.Depth, b = S.Width;
        var bars = Layers(c, out _);
        double dt = bars[0].Y; foreach (var bb in bars) if (bb.Y > dt) dt = bb.Y;
        if (Pu >= phiPnMax)
        {
            steps.Add($"Pu = {DesignFormat.Num(Pu / 1000)} kN ≥ φPn,max = {DesignFormat.Num(phiPnMax / 1000)} kN: on the flat top of the diagram – the axial capacity governs.");
            return steps;
        }
        if (Pu <= -phiPnt) { steps.Add($"Tension Pu = {DesignFormat.Num(-Pu / 1000)} kN ≥ φPnt: beyond the diagram."); return steps; }
        // neutral-axis depth for this Pu – bisection in log c
        double lo = 0.01 * h, hi = 20 * h;
        SectionPoint(lo, h, b, circle, fc, fy, bars, dt, null, out double pLo, out _);
        // When even the shallowest c gives more compression than Pu, the search stops with a note.
        if (pLo > Pu) { steps.Add($"The point lies on the tension end of the diagram (neutral axis at the extreme compression fibre)."); return steps; }
        // Each step takes the geometric midpoint and keeps the half that brackets Pu. This assumes
        // φPn rises with c, and 80 halvings in log c shrink the bracket far below any printed
        // precision.
        for (int it = 0; it < 80; it++)
        {
            double mid = Math.Sqrt(lo * hi);
            SectionPoint(mid, h, b, circle, fc, fy, bars, dt, null, out double pm2, out _);
            if (pm2 < Pu) lo = mid; else hi = mid;
        }
        steps.Add($"The diagram at Pu = {DesignFormat.Num(Pu / 1000)} kN: neutral-axis depth c with φPn(c) = Pu (by iteration); εcu = 0.003 at the compression face, Es = 200,000 MPa:");
        // The steps are written at the arithmetic midpoint of the final, very narrow bracket.
        SectionPoint(0.5 * (lo + hi), h, b, circle, fc, fy, bars, dt, steps, out _, out _);
        return steps;
    }

    /// <summary>Compression zone: depth a in the section measured up from the
    /// compression fibre; returns the zone area and its centroid depth.</summary>
    private static void CompressionZone(double a, double h, double b, bool circle,
                                        out double area, out double yc)
    {
        // For a circle, θ is the central angle of the segment, the area is R²(θ − sin θ)/2, and
        // the centroid lies 4R·sin³(θ/2)/(3(θ − sin θ)) from the centre. Example: a = R gives θ =
        // π, area πR²/2 and yc ≈ 0.576·R.
        a = Math.Min(a, h);
        if (!circle) { area = a * b; yc = a / 2; return; }
        double R = h / 2;
        double theta = 2 * Math.Acos(Math.Clamp((R - a) / R, -1, 1));
        area = R * R * (theta - Math.Sin(theta)) / 2;
        double yte = area < 1e-9 ? 0 : 4 * R * Math.Pow(Math.Sin(theta / 2), 3) / (3 * (theta - Math.Sin(theta)));
        yc = R - yte;
    }

    /// <summary>Radial-line capacity ratio: from the origin toward (M,P) to the boundary.</summary>
    private static double RadialRatio(List<PMPoint> curve, double M, double P)
    {
        // Intersects the ray t·(M, P) with every diagram segment and keeps the nearest crossing
        // with t > 0. The ratio is 1/t. For example, a boundary reached at t = 2 gives 0.5. Zero
        // demand gives 0, and no crossing gives infinity.
        double mag = Math.Sqrt(M * M + P * P);
        if (mag < 1e-9) return 0;
        double best = double.PositiveInfinity;
        for (int i = 0; i + 1 < curve.Count; i++)
        {
            double m0 = curve[i].M, p0 = curve[i].P, m1 = curve[i + 1].M, p1 = curve[i + 1].P;
            // den is the cross product of the ray and the segment. A zero value means they are
            // parallel, so that segment is skipped.
            double den = M * -(p1 - p0) - P * -(m1 - m0);
            if (Math.Abs(den) < 1e-18) continue;
            double tt = (m0 * -(p1 - p0) - p0 * -(m1 - m0)) / den;
            double u = (M * p0 - P * m0) / den;
            // u in [0, 1], with a small tolerance, keeps the crossing within the segment,
            // including its end points.
            if (u >= -1e-9 && u <= 1 + 1e-9 && tt > 0) best = Math.Min(best, tt);
        }
        return double.IsInfinity(best) ? double.PositiveInfinity : 1.0 / best;
    }

    // governing combinations of the reinforcement demands
    private string _asBottomCombo = "", _asTopCombo = "", _asSideCombo = "", _avsCombo = "", _avsZCombo = "";
}
