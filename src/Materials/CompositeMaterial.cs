/*
 * Orthotropic composite ply material with six strengths that start at 0, meaning not entered;
 * DesignValues lists all of them as numeric.
 */
namespace SOLLAVIK.Frame3D.Materials;

public sealed class CompositeMaterial : OrthotropicMaterial {
	static readonly CompositeMaterial Defaults = new CompositeMaterial();

	//  Ply strengths: along the fibres tension Xt and compression Xc; across them tension Yt and compression Yc; the
	//  in-plane shear S12; and the through-thickness shear S13.  0 = not entered.
	public double Xt { get; set; }
	public double Xc { get; set; }
	public double Yt { get; set; }
	public double Yc { get; set; }
	public double S12 { get; set; }
	public double S13 { get; set; }

	/// <summary>
	/// True only when all six are above 0, e.g. a missing S13 makes it false.
	/// </summary>
	public bool HasStrengths => Xt > 0 && Xc > 0 && Yt > 0 && Yc > 0 && S12 > 0 && S13 > 0;

	public override MaterialType Type => MaterialType.Composite;

	public override List<(string, object, bool)> DesignValues() {
		return new List<(string, object, bool)> {
			("Xt", Xt, true),
			("Xc", Xc, true),
			("Yt", Yt, true),
			("Yc", Yc, true),
			("S12", S12, true),
			("S13 (ILSS)", S13, true)
		};
	}

	/// <summary>
	/// Non-composite materials get a shared instance whose strengths are all 0, so HasStrengths is
	/// false for them.
	/// </summary>
	public static CompositeMaterial Of(Material m) {
		return m as CompositeMaterial ?? Defaults;
	}
}
