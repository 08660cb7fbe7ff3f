/*
 * Represents one solver element, either a whole member or a piece of one, and turns its solved end
 * displacements ULocal and end forces FLocal into results anywhere along its length. The element
 * also carries a distributed load that varies linearly from Qi to Qj. A cut force starts from the
 * start-end forces and subtracts the load integrated up to the station, and may add the
 * axial-force-times-deflection moment. For a piece, the cut force is then moved onto the source
 * member's own centreline and axes. Deflections combine shape-function interpolation of the end
 * displacements with closed-form load terms.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

// One element as the solver sees it – a model Member, or one of the pieces it is cut into.  Everything in the element's own local system: x along it from A to B.
public sealed class AnalysisElement
{
    /// <summary>
    /// Null for an element with no model member; CutOnMember then returns the chord results
    /// unchanged.
    /// </summary>
    public Member? Source { get; set; }
    /// <summary>
    /// T0 and T1 are the parameter range this element covers on Source. CutOnMember maps station x
    /// linearly between them, and equal values skip re-referencing.
    /// </summary>
    public double T0 { get; set; }
    public double T1 { get; set; }
    public int Ni { get; set; }
    public int Nj { get; set; }
    public Point3D A { get; set; }
    public Point3D B { get; set; }
    public double L { get; set; }
    public Frame3 Axes { get; set; }
    public double E { get; set; }
    public double G { get; set; }
    public double Area { get; set; }
    public double Iz { get; set; }
    public double Iy { get; set; }
    public double J { get; set; }
    /// <summary>
    /// Distributed load intensity per unit length in local axes, at the start (Qi) and at the end
    /// (Qj). The load varies linearly between them.
    /// </summary>
    public Point3D Qi { get; set; }
    public Point3D Qj { get; set; }
    public double ThermalStrain { get; set; }
    public double ThermalCurvatureY { get; set; }
    public double ThermalCurvatureZ { get; set; }
    public bool IsTruss { get; set; }
    public bool IsRigidZone { get; set; }
    // end rows, releases and springs
    public int Ri { get; set; } = -1;
    public int Rj { get; set; } = -1;
    public bool[] ReleaseI { get; } = new bool[6];
    public bool[] ReleaseJ { get; } = new bool[6];
    public double[] SpringI { get; } = new double[6];
    public double[] SpringJ { get; } = new double[6];
    // results, in local axes at the two element ends
    public double[] ULocal { get; } = new double[12];
    public double[] FLocal { get; } = new double[12];
    internal double[,]? KLocal, KeLocal, CondensedK;
    internal double[]? CondensedF;
    internal double[]? FeqLocal = new double[12];
    /// <summary>
    /// Linear interpolation along the chord; x is a distance, so x = L/2 gives the midpoint of A
    /// and B.
    /// </summary>
    public Point3D PointAt(double x) => A + (B - A) * (x / L);

    // results: cut forces at local station x (0 at the start, L at the end), cut at the chord and, for a piece of a member, re-referenced to the member's own axes at that point
    private Point3D DQ => Qj - Qi;
    /// <summary>
    /// I1 is the load resultant from 0 to x. For example, Qi = 2, Qj = 6 and L = 4 give I1(4) = 8 +
    /// 4·16/8 = 16. I2 is that load's moment about the cut at x.
    /// </summary>
    private Point3D I1(double x) { double l = L; return Qi * x + DQ * (x * x / (2 * l)); }
    private Point3D I2(double x) { double l = L; return Qi * (x * x / 2) + DQ * (x * x * x / (6 * l)); }
    /// <summary>
    /// Equilibrium of the free body from the start end to x: minus the start end force, minus the
    /// load taken up to x.
    /// </summary>
    private Point3D CutForceChord(double x)
    { var e1 = I1(x); return new Point3D(-FLocal[0] - e1.X, -FLocal[1] - e1.Y, -FLocal[2] - e1.Z); }
    private Point3D CutMomentChord(double x)
    {
        var e2 = I2(x); double x_ = x;
        double mx = -FLocal[3];
        // Bending moments add the start shear times the lever arm x and the load's moment about
        // the cut. The y and z components take opposite signs, following the right-hand rule in
        // the local axes.
        double my = -FLocal[4] - x_ * FLocal[2] - e2.Z;
        double mz = -FLocal[5] + x_ * FLocal[1] + e2.Y;
        // the axial force times the transverse deflection adds a second moment to the cut (zero when GeometricN is zero)
        if (GeometricN != 0 && !IsTruss && L > 0)
        {
            // A positive GeometricN raises mz by N·dv and lowers my by N·dw, using the same
            // opposite-sign convention as the moments above.
            TransverseRelative(x, out double dv, out double dw);
            mz += GeometricN * dv;
            my -= GeometricN * dw;
        }
        return new Point3D(mx, my, mz);
    }
    // the transverse deflection relative to the start end, from the end displacements: cubic when consistent, linear otherwise
    private void TransverseRelative(double x, out double dv, out double dw)
    {
        double xv = x / L;
        if (GeometricConsistent)
        {
            // Hermite shape functions, with the start-translation term folded into wjN because N1
            // + N3 = 1. At x = L, wiN = wrN = 0 and wjN = 1, so dv is exactly ULocal[7] −
            // ULocal[1]. Rotations about y enter negated because dw/dx equals −θy in a
            // right-handed local system.
            double wiN = L * (xv - 2 * xv * xv + xv * xv * xv), wjN = 3 * xv * xv - 2 * xv * xv * xv, wrN = L * (-xv * xv + xv * xv * xv);
            dv = wiN * ULocal[5] + wjN * (ULocal[7] - ULocal[1]) + wrN * ULocal[11];
            dw = -wiN * ULocal[4] + wjN * (ULocal[8] - ULocal[2]) - wrN * ULocal[10];
        }
        else
        { dv = xv * (ULocal[7] - ULocal[1]); dw = xv * (ULocal[8] - ULocal[2]); }
    }
    private void CutOnMember(double x, out Point3D force, out Point3D moment)
    {
        var nf = CutForceChord(x); var nm = CutMomentChord(x);
        // Re-referencing applies only to a piece of a non-LineElement source with nonzero
        // parameter range.
        if (Source is not LineElement && Source != null && L > 0 && T1 != T0)
        {
            // The clamp keeps xm within T0..T1 if x strays outside 0..L. For T0 = 0.2, T1 = 0.4
            // and x = L/2, xm = 0.3.
            double xm = T0 + (T1 - T0) * Math.Clamp(x / L, 0, 1);
            Point3D arm = Axes.ToLocal(Source.PointAt(xm) - PointAt(x));
            // Moving the moment from the chord point to the member point at xm subtracts arm ×
            // force; the force itself is unchanged by the shift.
            nm -= Point3D.Cross(arm, nf);
            var frP = Source.LocalAxesAt(xm);
            // Both vectors pass through global axes to be re-expressed in the member's local axes
            // at xm.
            var g1 = Axes.ToGlobal(nf); var g2 = Axes.ToGlobal(nm);
            force = frP.ToLocal(g1); moment = frP.ToLocal(g2);
        }
        else { force = nf; moment = nm; }
    }

    // results in the local axes, by station; set GeometricN/GeometricConsistent first for the second moment a compressed member carries (zero otherwise)
    public double GeometricN { get; internal set; }
    public bool GeometricConsistent { get; internal set; }
    public double N(double x) { CutOnMember(x, out var f, out _); return f.X; }
    /// <summary>
    /// Shears are reported with the sign of the cut force reversed; axial force, torsion and
    /// moments keep it.
    /// </summary>
    public double Vy(double x) { CutOnMember(x, out var f, out _); return -f.Y; }
    public double Vz(double x) { CutOnMember(x, out var f, out _); return -f.Z; }
    public double T(double x) { CutOnMember(x, out _, out var m); return m.X; }
    public double My(double x) { CutOnMember(x, out _, out var m); return m.Y; }
    public double Mz(double x) { CutOnMember(x, out _, out var m); return m.Z; }
    // the cut-force component asked for (axial, shears, torsion, moments)
    public double Force(EndForce which, double x)
    { CutOnMember(x, out var f, out var m); return which switch { EndForce.N => f.X, EndForce.Vy => -f.Y, EndForce.Vz => -f.Z, EndForce.T => m.X, EndForce.My => m.Y, _ => m.Z }; }
    /// <summary>
    /// Axial force on the chord only, without re-referencing to the source member.
    /// </summary>
    public double NChord(double x) => CutForceChord(x).X;

    // the displaced shape at local station x, returned in global axes: linear axial interpolation plus the distributed-load term, and for the transverse directions
    // linear (truss, with a simply supported load term) or cubic Hermite interpolation of the end displacements plus a fixed-fixed load term
    public Point3D DisplacementAt(double x)
    {
        double xv = x / L;
        var dq = DQ;
        double u = ULocal[0] * (1 - xv) + ULocal[6] * xv;
        // Axial load term as for a bar held at both ends: a uniform Qi.X gives Qi.X·x(L −
        // x)/(2EA). The term is skipped when EA is not positive.
        if (E * Area > 0) u += Qi.X * x * (L - x) / (2 * E * Area) + dq.X * x * (L * L - x * x) / (6 * E * Area * L);
        double v, w;
        if (IsTruss)
        {
            v = ULocal[1] * (1 - xv) + ULocal[7] * xv;
            w = ULocal[2] * (1 - xv) + ULocal[8] * xv;
            // Trusses interpolate translations linearly and add a simply supported load deflection
            // only where the matching inertia is positive.
            if (Iz > 0) v += SimplySupported(Qi.Y, dq.Y, x, Iz);
            if (Iy > 0) w += SimplySupported(Qi.Z, dq.Z, x, Iy);
        }
        else
        {
            // Cubic Hermite interpolation of end translations and rotations, plus a fixed-fixed
            // load term. At midspan the uniform part of that term is qL⁴/(384EI).
            double nv = 1 - 3 * xv * xv + 2 * xv * xv * xv, vi4 = L * (xv - 2 * xv * xv + xv * xv * xv), nvj = 3 * xv * xv - 2 * xv * xv * xv, vj3 = L * (-xv * xv + xv * xv * xv);
            v = nv * ULocal[1] + vi4 * ULocal[5] + nvj * ULocal[7] + vj3 * ULocal[11] + FixedFixed(Qi.Y, dq.Y, x, Iz);
            w = nv * ULocal[2] - vi4 * ULocal[4] + nvj * ULocal[8] - vj3 * ULocal[10] + FixedFixed(Qi.Z, dq.Z, x, Iy);
        }
        return Axes.ToGlobal(new Point3D(u, v, w));
    }
    /// <summary>
    /// Closed-form simply supported deflection for a uniform part q and a triangular part rising by
    /// dq. At x = L/2 the uniform part is 5qL⁴/(384EI).
    /// </summary>
    private double SimplySupported(double q, double dq, double x, double I)
    { double l = L; return q * x * (l * l * l - 2 * l * x * x + x * x * x) / (24 * E * I) + dq * x * (7 * l * l * l * l - 10 * l * l * x * x + 3 * x * x * x * x) / (360 * E * I * l); }
    /// <summary>
    /// Returns zero for non-positive I. The term is zero, with zero slope, at both ends, so it
    /// never alters the interpolated end values.
    /// </summary>
    private double FixedFixed(double q, double dq, double x, double I)
    { double l = L; if (I <= 0) return 0; return q * x * x * (l - x) * (l - x) / (24 * E * I) + dq * x * x * (l - x) * (l - x) * (x + 2 * l) / (120 * E * I * l); }

    /// <summary>
    /// Drops the local matrices, FeqLocal included, so any later reader of these fields must handle
    /// null.
    /// </summary>
    internal void ReleaseMatrices() { KLocal = null; KeLocal = null; CondensedK = null; CondensedF = null; FeqLocal = null; }
}
