/*
 * Isotropic material of type Other with only the shared base values.
 */
namespace SOLLAVIK.Frame3D.Materials;

public sealed class GenericMaterial : IsotropicMaterial {
	public override MaterialType Type => MaterialType.Other;
}
