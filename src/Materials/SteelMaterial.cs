/*
 * Isotropic steel grade whose yield and ultimate strengths are in MPa and exposed as design
 * values; Of returns the material as steel, or otherwise one shared instance holding 345 and 450.
 */
namespace SOLLAVIK.Frame3D.Materials;

public sealed class SteelMaterial : IsotropicMaterial
{
    public double Fy { get; set; } = 345; // yield   (MPa)
    public double Fu { get; set; } = 450; // ultimate
    public override MaterialType Type => MaterialType.Steel;

    public override List<(string, object, bool)> DesignValues() =>
        [
            ("Fy", Fy, true),
            ("Fu", Fu, true)
        ];

    // ── creation / serialisation ──
    static readonly SteelMaterial Defaults = new();

    public static SteelMaterial Of(Material m) => m as SteelMaterial ?? Defaults;
}
