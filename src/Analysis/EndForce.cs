/*
 * The six internal force components of a member, in the order the element, envelope and export
 * code index them by number: axial force, the two shears, torsion and the two bending moments.
 */
namespace SOLLAVIK.Frame3D.Analysis;

public enum EndForce { N, Vy, Vz, T, My, Mz }
