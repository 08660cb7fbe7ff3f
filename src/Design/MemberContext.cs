/*
 * Wraps one member with its material, section shape, units and formatter so designers read lengths
 * in mm and stresses in MPa. The constructor converts E, L and Lb once and picks the analysis
 * method from the model's switches. Effective lengths, net area and Cb are recomputed from the
 * member's design fields on every read. Method and Tapered can be set after construction, and
 * Other carries both into a context for the opposite principal axis.
 */
using System;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// View of one member for a designer: material/section/shape, the member's own design
/// rules, unit conversions and formatting. Lengths are converted to mm, stresses to MPa.
/// </summary>
public sealed class MemberContext
{
    public Member Member { get; }

    /// <summary>Net-area ratio An/Ag for a bolted member; 1.0 (no holes) when not given or
    /// outside (0, 1].</summary>
    public double NetRatio
    {
        get
        {
            double u = Member.DesignNetRatio;
            // Only values in (0, 1] are used. For example, 0.85 is kept, while 0, a negative value
            // or 1.2 all give 1.0.
            return u > 0 && u <= 1 ? u : 1.0;
        }
    }

    /// <summary>Shear-lag factor U (AISC D3); 1.0 = no shear lag.</summary>
    public double ShearLagU
    {
        // Same range rule as NetRatio: 0.9 is kept, and an unset or out-of-range value means no
        // shear lag.
        get { double u = Member.DesignU; return u > 0 && u <= 1 ? u : 1.0; }
    }

    /// <summary>Effective net area Ae = U·(An/Ag)·A, mm².</summary>
    public double Ae => ShearLagU * NetRatio * S.A;

    /// <summary>Working-text form of Ae.</summary>
    public string AeText
    {
        get
        {
            // Exact comparison holds because both properties return the literal 1.0 when no usable
            // value is given; a given value of exactly 1 also takes this branch.
            if (NetRatio == 1.0 && ShearLagU == 1.0)
                return "Ae = Ag = " + DesignFormat.Mm2(S.A) + " (no holes, U = 1)";
            // Example with U = 0.9, An/Ag = 0.85 and Ag = 2000 mm²: An = 1700 mm², so Ae = 0.9 ×
            // 1700 = 1530 mm².
            return $"Ae = U·An = {DesignFormat.Num(ShearLagU, 4)} × {DesignFormat.Num(NetRatio, 4)} × Ag = {DesignFormat.Num(ShearLagU, 4)} × {DesignFormat.Mm2(NetRatio * S.A)} = {DesignFormat.Mm2(Ae)} (An/Ag and U given)";
        }
    }

    public Material Material { get; }
    public Section Section { get; }
    public ShapeData S { get; }
    public UnitSystem U { get; }
    public DesignFormat F { get; }
    public DrawingModel Model { get; }

    /// <summary>Young's modulus, MPa.</summary>
    public double E { get; }
    /// <summary>Member length, mm.</summary>
    public double L { get; }

    /// <summary>The analysis method governing this member.</summary>
    public AnalysisMethod Method { get; set; }

    /// <summary>Whether the member is designed under the Direct Analysis method.</summary>
    public bool Dam => Method == AnalysisMethod.DirectAnalysis;

    /// <summary>Whether second-order (P-Δ) effects are in the member's analysis:
    /// Direct Analysis or second-order elastic.</summary>
    public bool PDeltaInAnalysis => Dam || Method == AnalysisMethod.SecondOrderElastic;

    /// <summary>Whether the member's analysis is first-order.</summary>
    public bool FirstOrder => Method == AnalysisMethod.FirstOrder;

    /// <summary>K factors are taken as 1 under the Direct Analysis method.</summary>
    public bool KOne => Dam;

    /// <summary>Kx·Lx and Ky·Ly in mm; K = 1 under the Direct Analysis method.</summary>
    public double KLx => (KOne ? 1.0 : Member.DesignKx) * Member.EffLx * U.LengthToMm;
    /// <summary>
    /// Under Direct Analysis only K is replaced by 1; the effective length still applies. With Ky =
    /// 2, Ly = 3 and LengthToMm = 1000, KLy is 6000 mm, or 3000 mm under Direct Analysis.
    /// </summary>
    public double KLy => (KOne ? 1.0 : Member.DesignKy) * Member.EffLy * U.LengthToMm;
    /// <summary>
    /// Unbraced length in mm, fixed at construction. CbFor and CbNote treat Lb ≥ 0.999·L as
    /// spanning the member, so rounding in the converted lengths still selects Eq. F1-1.
    /// </summary>
    public double Lb { get; }

    /// <summary>The effective length actually buckling about the member's designated axis.</summary>
    public double KL => S.Minor ? KLy : KLx;
    /// <summary>Lx or Ly about the member's designated axis, mm.</summary>
    public double LInPlane => (S.Minor ? Member.EffLy : Member.EffLx) * U.LengthToMm;

    /// <summary>Name of the designated principal axis (bending plane).</summary>
    public string AxisName => S.Minor ? "minor axis, My" : "major axis, Mz";

    /// <summary>Effective Cb of this member under these forces: the member's given value,
    /// else the forces' given value, else Eq. F1-1 from the moment diagram when the
    /// unbraced length spans the member, else 1.0.</summary>
    public double CbFor(MemberForces f) =>
        Member.DesignCb > 0 ? Member.DesignCb
        : f.CbGiven is { } c ? c
        : Lb >= 0.999 * L ? f.Cb()
        : 1.0;

    /// <summary>Whether the member has a tapered section; set by the engine.</summary>
    public bool Tapered { get; set; }

    /// <summary>Annotation for Cb lines.</summary>
    public string CbNote => Member.DesignCb > 0 ? " (given)"
        : Tapered ? " (Eq. F1-1 with the stresses M/Sx along the unbraced segment)"
        : Lb >= 0.999 * L ? " (Eq. F1-1 from the moment diagram)"
        : " (Lb < L: taken as 1.0)";

    /// <summary>
    /// K is recovered as KL divided by the length, so the shown K is 1 under Direct Analysis.
    /// Math.Max keeps a zero effective length from dividing by zero.
    /// </summary>
    public string LengthsText =>
        $"Kx = {DesignFormat.Num(KLx / Math.Max(1e-9, Member.EffLx * U.LengthToMm), 4)}, " +
        $"Ky = {DesignFormat.Num(KLy / Math.Max(1e-9, Member.EffLy * U.LengthToMm), 4)}, " +
        $"Kx·Lx = {F.Length(KLx)}, Ky·Ly = {F.Length(KLy)}, Lb = {F.Length(Lb)}"
        + (Dam ? " (Direct Analysis: K = 1)" : "");

    /// <summary>Sets the analysis method from the run's switches: second-order elastic
    /// when <see cref="DesignEngine.Ecp2007SecondOrder"/> holds, P-Δ without the effective
    /// length method ⇒ Direct Analysis, otherwise first-order.</summary>
    public MemberContext(Member m, Material mat, Section sec, ShapeData s, UnitSystem u, DesignFormat f, DrawingModel model)
    {
        Member = m; Material = mat; Section = sec; S = s; U = u; F = f; Model = model;
        // Converting once here lets every designer work in N, mm and MPa without checking the
        // model's units.
        E = mat.E * u.StressToMPa;
        L = m.Length * u.LengthToMm;
        // Ecp2007SecondOrder takes precedence over everything else. P-Δ without the
        // effective-length method gives Direct Analysis, and P-Δ with it still counts as
        // first-order.
        Method = DesignEngine.Ecp2007SecondOrder(model) ? AnalysisMethod.SecondOrderElastic
               : model.PDelta && !DesignEngine.EffectiveLengthMethod(model) ? AnalysisMethod.DirectAnalysis
               : AnalysisMethod.FirstOrder;
        // Lb is converted after the method is chosen, but neither depends on the other, so the
        // order is free.
        Lb = m.EffLb * u.LengthToMm;
    }

    /// <summary>This context's other principal axis: swaps S; every other field is shared.</summary>
    public MemberContext Other() => new(Member, Material, Section, S.OtherAxis(), U, F, Model)
        { Tapered = Tapered, Method = Method };
}
