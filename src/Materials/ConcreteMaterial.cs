/*
 * Concrete material with compressive strength, rebar yield and further design defaults;
 * DesignValues lists f'c, rebar yield, λ and βdns, the last two flagged non-numeric.
 */
namespace SOLLAVIK.Frame3D.Materials;

public sealed class ConcreteMaterial : IsotropicMaterial {
	static readonly ConcreteMaterial Defaults = new ConcreteMaterial();

	public double Fc28 { get; set; } = 27.6;
	public double FyRebar { get; set; } = 420;
	public double Lambda { get; set; } = 1;
	public double CoverMm { get; set; } = 60;
	public double RhoColumnPct { get; set; } = 1.5;
	public double BetaDns { get; set; } = 0.6;
	public override MaterialType Type => MaterialType.Concrete;

	public override List<(string, object, bool)> DesignValues() {
		return new List<(string, object, bool)> {
			("f'c", Fc28, true),
			("fy Reinforcement", FyRebar, true),
			("λ (Lightweight)", Lambda, false),
			("βdns (Sustained Load Ratio)", BetaDns, false)
		};
	}

	/// <summary>
	/// Other material types get one shared default instance.
	/// </summary>
	public static ConcreteMaterial Of(Material m) {
		return m as ConcreteMaterial ?? Defaults;
	}
}
