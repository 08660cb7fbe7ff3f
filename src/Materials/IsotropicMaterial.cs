/*
 * Isotropic materials use E, ν and the derived G in all three directions, and their check covers
 * only E and ν.
 */
namespace SOLLAVIK.Frame3D.Materials;

public abstract class IsotropicMaterial : Material {
	public override OrthotropicConstants Constants() {
		double nu = Nu, g = G;
		return new OrthotropicConstants {
			E3 = E, E2 = E, E1 = E,
			Nu23 = nu, Nu13 = nu, Nu12 = nu,
			G23 = g, G13 = g, G12 = g
		};
	}

	public override string? ElasticProblem() {
		// Written as !(E > 0), so NaN is rejected as well as zero and negative values.
		if (!(E > 0)) return "E must be more than 0.";
		// Open range: ν = 0.5 or ν = −1 fails.
		return Nu > -1 && Nu < 0.5 ? null : "ν must be between −1 and 0.5.";
	}
}
