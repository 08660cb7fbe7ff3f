/*
 * What the model window shows over the model, and which shell output a shell contour plots.
 * ResultView.None (the default value) is the plain model. ShellForce values index the shell
 * elements' force arrays in ResultRenderer.ShellNames order, and the "shell.N" commands carry
 * the number.
 */
namespace SOLLAVIK.Frame3D.View;

/// <summary>The picture drawn over the model.</summary>
public enum ResultView { None, Deformed, Axial, ShearY, MomentZ, Reactions, ShearZ, Torsion, MomentY, Shell, Design }

/// <summary>The shell outputs: 0–2 moments, 3–4 transverse shears, 5–7 membrane forces,
/// 8–9 the von Mises stresses of the +z and −z faces.</summary>
public enum ShellForce { Mxx, Myy, Mxy, Qx, Qy, Nxx, Nyy, Nxy, vonMises1, vonMises2 }
