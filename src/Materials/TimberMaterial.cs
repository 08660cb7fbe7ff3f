/*
 * Timber grade with design strengths in MPa and adjustment factors, whose orthotropic constants
 * are always derived from E rather than stored.
 */
namespace SOLLAVIK.Frame3D.Materials;

public sealed class TimberMaterial : OrthotropicMaterial
{
    public double Fb { get; set; } = 6.21;   // bending   (MPa)
    public double Ft { get; set; } = 3.96;   // tension
    public double Fv { get; set; } = 1.24;   // shear
    public double Fc { get; set; } = 9.31;   // compression
    public double Emin { get; set; } = 4000;
    public bool Glulam { get; set; }
    public double CF { get; set; } = 1;      // size factor
    public double CM { get; set; } = 1;      // wet-service factor
    public double Ct { get; set; } = 1;      // temperature factor
    // further strength factors, all default 1.
    public double Cr { get; set; } = 1;      // repetitive-member
    public double Ci { get; set; } = 1;      // incising

    public override MaterialType Type => MaterialType.Timber;

    /// <summary>
    /// Returning default makes Constants ignore any stored E2 through G23 and always derive them.
    /// For E = 11032 that gives E2 ≈ 368, G12 = 689.5, G23 ≈ 69, Nu13 = Nu and Nu23 = 0.45.
    /// </summary>
    protected override OrthotropicConstants Stored() => default;
    protected override double AutomaticE2() => E / 30;
    protected override double AutomaticG12() => E / 16;
    protected override double AutomaticG23(double g12) => g12 / 10;
    // Wood-specific rough default.
    protected override double AutomaticNu23(double e2, double g23) => .45;
    /// <summary>
    /// The body is empty, so the inherited orthotropic fields are never filled in for timber, even
    /// after ApplyTo.
    /// </summary>
    public override void FillAutomaticValues() { }

    /// <summary>
    /// The flag is true for the five strengths and false for Glulam and the factors.
    /// </summary>
    public override List<(string, object, bool)> DesignValues() =>
    [
        ("Fb", Fb, true), ("Ft", Ft, true), ("Fv", Fv, true), ("Fc", Fc, true), ("Emin", Emin, true),
        ("Glued Laminated", Glulam, false), ("CF (Size Factor)", CF, false),
        ("CM (Wet Service)", CM, false), ("Ct (Temperature)", Ct, false),
        ("Cr (Repetitive Member)", Cr, false), ("Ci (Incising)", Ci, false),
    ];

    // ── creation / serialisation ──
    static readonly TimberMaterial Defaults = new();

    public static TimberMaterial Of(Material m) => m as TimberMaterial ?? Defaults;
}
