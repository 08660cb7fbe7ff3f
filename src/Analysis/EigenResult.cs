/*
 * Holds modal results and the small vector operators an eigen solver applies over the free degrees
 * of freedom. EigenMode keeps ω² with the period and frequency derived from it, and EigenResult
 * carries the modes with the internal stiffness, free-DOF map, mass and spring data kept from the
 * solve. Each operator takes a vector whose entry i belongs to the full DOF _free[i] and returns
 * one of the same length. EigenvalueOrder supplies the comparison used to rank eigenvalues.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// One vibration mode: its eigenvalue ω², the period [s] and frequency [Hz]
/// derived from it, the shape vector and the mass ratio of each direction.
/// </summary>
public sealed class EigenMode
{
    public int Number;
    public double Value;            // ω²
    public double MassRatioX;
    public double MassRatioY;
    public double MassRatioZ;
    public double GammaX;
    public double GammaY;

    /// <summary>
    /// Value 39.48 gives ω ≈ 6.283, so a period of 1 s and a frequency of 1 Hz; a non-positive
    /// value gives an infinite period and zero frequency.
    /// </summary>
    public double Period => Value > 0 ? 2.0 * Math.PI / Math.Sqrt(Value) : double.PositiveInfinity;   // [s]
    public double Frequency => Value > 0 ? Math.Sqrt(Value) / (2.0 * Math.PI) : 0;                    // [Hz]

    /// <summary>The mode shape as a complete <see cref="AnalysisResult"/>.</summary>
    public AnalysisResult Shape = null;

    internal double[] Phi;          // mode shape vector
    internal double ShapeScale = 1.0;
}

public sealed class EigenResult
{
    internal SparseSym K;
    internal int[] Free;
    internal double[] Mass;
    internal double[] SpringK;
    internal AnalysisResult Template;

    public List<EigenMode> Modes { get; private set; }
    public double MassTotal { get; private set; }
    public string Report { get; private set; }

    public EigenResult(List<EigenMode> modes, double massTotal, string report)
    {
        Modes = modes; MassTotal = massTotal; Report = report;
    }
}

/// <summary>Internal helper: y = operator·x.</summary>
internal abstract class MatrixOperator
{
    public abstract double[] Apply(double[] x);
}

internal sealed class MassOperator : MatrixOperator
{
    private readonly int[] _free;
    private readonly double[] _mass;
    public MassOperator(int[] free, double[] mass) { _free = free; _mass = mass; }
    /// <summary>
    /// Diagonal mass: each free entry is scaled by the mass of its full DOF.
    /// </summary>
    public override double[] Apply(double[] x) { var r = new double[x.Length]; for (int i = 0; i < x.Length; i++) r[i] = _mass[_free[i]] * x[i]; return r; }
}

/// <summary>
/// M · x over the free degrees of freedom of a model with rigid diaphragms:
/// the vector is expanded onto the slaves, scaled by the full mass and
/// reduced back onto the masters.
/// </summary>
internal sealed class ConstrainedMassOperator : MatrixOperator
{
    private readonly int[] _free;
    private readonly double[] _mass;
    private readonly DofConstraints _c;
    public ConstrainedMassOperator(int[] free, double[] mass, DofConstraints c) { _free = free; _mass = mass; _c = c; }
    public override double[] Apply(double[] x)
    {
        // Non-free entries start at zero. Expand then writes slave values from the master values,
        // so slave mass is felt through the rigid link, and Reduce folds the resulting slave
        // forces back onto the masters. Unlike ReduceDiagonal, this path keeps the x-to-rz
        // coupling terms of TᵀMT.
        var full = new double[_mass.Length];
        for (int i = 0; i < _free.Length; i++) full[_free[i]] = x[i];
        _c.Expand(full);
        for (int i = 0; i < full.Length; i++) full[i] *= _mass[i];
        var reduced = _c.Reduce(full);
        var r = new double[_free.Length];
        for (int i = 0; i < _free.Length; i++) r[i] = reduced[_free[i]];
        return r;
    }
}

/// <summary>
/// −K_G · x, the negation of the geometric stiffness times a vector, over the
/// free degrees of freedom.  The vector is scattered into the full DOF set and
/// every free row of K_G is dotted with it.
/// </summary>
internal sealed class NegativeGeometricOperator : MatrixOperator
{
    private readonly SparseSym _kg;
    private readonly int[] _free;
    private readonly int _n;
    public NegativeGeometricOperator(SparseSym kg, int[] free, int n) { _kg = kg; _free = free; _n = n; }
    public override double[] Apply(double[] x)
    {
        var full = new double[_n];
        for (int i = 0; i < _free.Length; i++) full[_free[i]] = x[i];
        var r = new double[_free.Length];
        // Only free rows are evaluated, and fixed DOFs contribute zero because their entries in
        // full are zero.
        for (int j = 0; j < _free.Length; j++) r[j] = -_kg.RowDot(_free[j], full);
        return r;
    }
}

/// <summary>
/// Ordering of eigenvalues: descending, by value when only positive values
/// count, otherwise by magnitude.
/// </summary>
internal sealed class EigenvalueOrder
{
    private readonly double[] _mu;
    private readonly bool _positiveOnly;
    public EigenvalueOrder(double[] mu, bool positiveOnly) { _mu = mu; _positiveOnly = positiveOnly; }

    /// <summary>
    /// With positiveOnly, negative eigenvalues rank below all positive ones; otherwise sign is
    /// ignored.
    /// </summary>
    double Key(int i) => _positiveOnly ? _mu[i] : Math.Abs(_mu[i]);

    /// <summary>
    /// Swapping the arguments gives descending order. For mu = {−5, 3}, index 0 comes first by
    /// magnitude, and index 1 comes first when only positive values count.
    /// </summary>
    public int Compare(int a, int b) => Key(b).CompareTo(Key(a));
}

/// <summary>
/// Internal helper carrying a compressed member with its axial compression
/// and its major- and minor-axis bending stiffnesses.
/// </summary>
internal sealed class CompressedMember
{
    public Member Member;
    /// <summary>
    /// Positive for compression.
    /// </summary>
    public double N;    // axial compression (positive)
    public double EI;   // major-axis E·I
    public double EIy;  // minor-axis E·I
}
