/*
 * The numeric per-member design options that DesignParametersForm shows as grid columns; Row.Get
 * and Row.Set map each one to its field, and NumericColumn ties a column to one of them.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>One numeric design option of a member, as edited in the design parameters grid.</summary>
public enum DesignField
{
	Kx,
	Ky,
	Lx,
	Ly,
	Lb,
	Cb,
	Cm,
	AnAg,
	U,
	Defl,
	DeflLive,
	LDefZ,
	LDefY,
	Connectors,
	DriftWind,
	DriftSeismic,
}
