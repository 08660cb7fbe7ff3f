/*
 * Aluminium material with default strengths, a temper flag and separate strengths for the
 * heat-affected zone of welds; DesignValues lists them all for the dialog, and the temper flag is
 * the only non-numeric entry.
 */
namespace SOLLAVIK.Frame3D.Materials;

public sealed class AluminumMaterial : IsotropicMaterial {
	static readonly AluminumMaterial Defaults = new AluminumMaterial();

	public double Ftu { get; set; } = 262;
	public double Fty { get; set; } = 241;
	public double Fcy { get; set; } = 241;
	public double Fsu { get; set; } = 165;
	public bool ArtificiallyAged { get; set; } = true;

	//  heat-affected zone
	public double FtuW { get; set; } = 165;
	public double FtyW { get; set; } = 103;
	public double FcyW { get; set; } = 103;
	public double FsuW { get; set; } = 103;

	public override MaterialType Type => MaterialType.Aluminum;

	public override List<(string, object, bool)> DesignValues() {
		return new List<(string, object, bool)> {
			("Ftu", Ftu, true),
			("Fty", Fty, true),
			("Fcy", Fcy, true),
			("Fsu", Fsu, true),
			("Artificially Aged Temper", ArtificiallyAged, false),
			("Ftuw (Welded)", FtuW, true),
			("Ftyw (Welded)", FtyW, true),
			("Fcyw (Welded)", FcyW, true),
			("Fsuw (Welded)", FsuW, true)
		};
	}

	/// <summary>
	/// Any other material type gets one shared default instance, so values read through it are the
	/// defaults above.
	/// </summary>
	public static AluminumMaterial Of(Material m) {
		return m as AluminumMaterial ?? Defaults;
	}
}
