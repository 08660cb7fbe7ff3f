/*
 * Works out the equivalent stiffness of a layered plate from an ordered list of plies, using
 * classical laminate theory. Of walks the plies from z = −h/2 upward. It rotates each ply's
 * material stiffness onto the laminate axes with Qbar and QsBar and integrates it through the
 * thickness into A, B, D and S. ComputeEquivalent then inverts the 6×6 ABD matrix to get
 * Compliance and the equivalent moduli. Strains uses that stored compliance, so it gives results
 * only for an object built by Of whose stiffness is not singular. Ply moduli come from
 * Material.PlyModuli through the private Moduli struct.
 */
using SOLLAVIK.Frame3D.Materials;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>One layer of a laminate stack: material, fibre angle (degrees) and thickness (m).</summary>
public sealed class Ply
{
    public int MaterialId { get; set; }

    /// <summary>
    /// In degrees. Of evaluates each ply at this angle minus its axesAngleDeg argument.
    /// </summary>
    public double Angle { get; set; }

    /// <summary>
    /// Of skips plies whose thickness is zero or negative.
    /// </summary>
    public double Thickness { get; set; } = 0.035;

    /// <summary>
    /// Every field is a value type, so the shallow copy is fully independent of the original.
    /// </summary>
    public Ply Clone() => (Ply)MemberwiseClone();
}

/// <summary>
/// Equivalent stiffness properties of an ordered stack of plies (classical laminate theory):
/// membrane A, bending-extension coupling B, bending D and transverse shear S, plus the
/// equivalent engineering constants derived from them and the weight per area.
/// Build one with <see cref="Of"/>.
/// </summary>
public sealed class LaminateStiffness
{
    /// <summary>Total laminate thickness (m).</summary>
    public double Thickness;

    /// <summary>Weight per unit area of the laminate.</summary>
    public double WeightPerArea;

    /// <summary>A (extension) stiffness matrix.</summary>
    public double[,] A = new double[3, 3];

    /// <summary>B (bending-extension coupling) — zero when the stack is symmetric.</summary>
    public double[,] B = new double[3, 3];

    /// <summary>D (bending) stiffness.</summary>
    public double[,] D = new double[3, 3];

    /// <summary>S transverse-shear stiffness.</summary>
    public double[,] S = new double[2, 2];

    /// <summary>Equivalent in-plane moduli from the membrane compliance.</summary>
    public double MembraneEx, MembraneEy, MembraneGxy;

    /// <summary>Effective in-plane Poisson ratio — ε_y/ε_x under uniaxial N_x.</summary>
    public double MembraneNuxy;

    /// <summary>Equivalent bending moduli from the bending compliance.</summary>
    public double BendingEx, BendingEy, BendingGxy, BendingNuxy;

    /// <summary>Transverse shear moduli from the shear stiffness.</summary>
    public double Gxz, Gyz;

    /// <summary>The 6x6 compliance matrix of the combined A/B/D stiffness (membrane 3 rows, bending next 3),
    /// or null if it is singular.</summary>
    public double[,]? Compliance { get; private set; }

    /// <summary>The equivalent in-plane modulus A11 / thickness (0 when the thickness is 0).</summary>
    public double EquivalentE => Thickness > 0 ? A[0, 0] / Thickness : 0;

    /// <summary>Whether the coupling B is negligible compared with the bending stiffness D.</summary>
    public bool Symmetric
    {
        get
        {
            double maxD = 0, maxB = 0;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    maxD = Math.Max(maxD, Math.Abs(D[i, j]));
                    maxB = Math.Max(maxB, Math.Abs(B[i, j]));
                }
            // B has the units of D divided by a length, so B is scaled by the thickness before
            // comparing. The floors keep the test defined when values are zero, and an all-zero
            // laminate counts as symmetric.
            return maxB * Math.Max(Thickness, 1e-9) <= 1e-9 * Math.Max(maxD, 1e-30);
        }
    }

    /// <summary>Mid-plane strains and curvatures under the membrane forces n
    /// and bending moments m (per unit width), via the compliance matrix.</summary>
    public bool Strains(double[] n, double[] m, out double[] eps, out double[] kap)
    {
        // The outputs are zeroed before the null check, so callers always get zero arrays when the
        // method returns false.
        eps = new double[3]; kap = new double[3];
        if (Compliance == null) return false;
        // n and m each need at least three entries, giving the load vector [Nx, Ny, Nxy, Mx, My,
        // Mxy]. Compliance rows 0–2 give the strains and rows 3–5 the curvatures.
        var p = new[] { n[0], n[1], n[2], m[0], m[1], m[2] };
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 6; j++)
            { eps[i] += Compliance[i, j] * p[j]; kap[i] += Compliance[i + 3, j] * p[j]; }
        return true;
    }

    /// <summary>Engineering constants (E1, E2, G12, nu12, G13, G23) of a ply material.</summary>
    private readonly struct Moduli
    {
        public readonly double E1, E2, G12, Nu12, G13, G23;

        public Moduli(SOLLAVIK.Frame3D.Materials.Material m)
        {
            m.PlyModuli(out E1, out E2, out G12, out Nu12, out G13, out G23);
        }
    }

    /// <summary>Ply on-axis reduced stiffnesses Q11, Q12, Q22, Q66.</summary>
    public static void PlyQ(SOLLAVIK.Frame3D.Materials.Material m, out double q11, out double q12, out double q22, out double q66)
    {
        var mo = new Moduli(m);
        // Worked example with E1 = 100, E2 = 10 and ν12 = 0.3: ν21 = 0.03 and den = 0.991, so Q11
        // ≈ 100.91, Q22 ≈ 10.09 and Q12 ≈ 3.027.
        double n21 = mo.Nu12 * mo.E2 / mo.E1;
        double den = 1 - mo.Nu12 * n21;
        q11 = mo.E1 / den;
        q22 = mo.E2 / den;
        q12 = mo.Nu12 * mo.E2 / den;
        q66 = mo.G12;
    }

    /// <summary>In-plane stiffness matrix Q̄ of a ply rotated by <paramref name="angleDeg"/> to the
    /// global axes. ν21 = ν12·E2/E1.</summary>
    public static double[,] PlyQbar(SOLLAVIK.Frame3D.Materials.Material m, double angleDeg)
    {
        return Qbar(new Moduli(m), angleDeg * System.Math.PI / 180.0);
    }

    /// <summary>Compute the equivalent laminate stiffness of a stack of plies. The stack need not
    /// be symmetric (then B ≠ 0). Each ply is evaluated at its angle minus
    /// <paramref name="axesAngleDeg"/>. Plies with no thickness are skipped; plies whose material
    /// is not found take up their thickness but add no stiffness or weight.</summary>
    public static LaminateStiffness Of(DrawingModel model, System.Collections.Generic.IList<Ply> plies,
                                       double axesAngleDeg = 0)
    {
        var res = new LaminateStiffness();
        double z = 0;
        // The first pass sums the thicknesses, counting negative ones as 0, so the stack can be
        // centred on its mid-plane. For example, plies of 0.01 and 0.02 give h = 0.03: the first
        // runs from −0.015 to −0.005 and the second from −0.005 to 0.015.
        foreach (Ply p in plies) z += System.Math.Max(0, p.Thickness);
        res.Thickness = z;
        double zTop = -z / 2;
        foreach (Ply p in plies)
        {
            // A skipped ply does not advance z, which matches the zero thickness it was given in
            // the first pass.
            if (p.Thickness <= 0) continue;
            double zt = zTop + p.Thickness;
            var mat = model.GetMaterial(p.MaterialId);
            // A ply with no material still advances z, so the plies above it stay at their proper
            // heights.
            if (mat == null) { zTop = zt; continue; }
            var e = new Moduli(mat);
            double[,] qb = Qbar(e, (p.Angle - axesAngleDeg) * System.Math.PI / 180.0);
            double[,] qs = QsBar(e, (p.Angle - axesAngleDeg) * System.Math.PI / 180.0);
            double dz = zt - zTop;
            // dz, dz2 and dz3 are the integrals of 1, z and z² across the ply. For a single ply
            // from −h/2 to h/2, dz2 = 0 and dz3 = h³/12, so B = 0 and D = Q̄·h³/12.
            double dz2 = (zt * zt - zTop * zTop) / 2;
            double dz3 = (zt * zt * zt - zTop * zTop * zTop) / 3;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    res.A[i, j] += qb[i, j] * dz;
                    res.B[i, j] += qb[i, j] * dz2;
                    res.D[i, j] += qb[i, j] * dz3;
                }
            // ComputeEquivalent divides S by this same factor, so Gxz and Gyz come back as
            // through-thickness averages of the ply shear moduli.
            const double Shear = 5.0 / 6.0; // shear correction factor
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                    res.S[i, j] += Shear * qs[i, j] * dz;
            // Uses the ply thickness, which equals dz for a ply that is not skipped.
            res.WeightPerArea += mat.UnitWeight * p.Thickness;
            zTop = zt;
        }
        res.ComputeEquivalent();
        return res;
    }

    // === internals ===

    /// <summary>The laminate's equivalent engineering constants: in-plane
    /// E/G/ν and bending E/G/ν from the compliance, and transverse-shear G from S.
    /// Left at zero when the thickness is zero or the stiffness is singular.</summary>
    void ComputeEquivalent()
    {
        double h = Thickness;
        // With zero thickness, every equivalent constant stays 0 and Compliance stays null.
        if (h <= 0) return;
        // The blocks are laid out as [[A, B], [B, D]], so compliance rows and columns 0–2 are
        // membrane terms and 3–5 are bending terms.
        var abd = new double[6, 6];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                abd[i, j] = A[i, j]; abd[i, j + 3] = B[i, j];
                abd[i + 3, j] = B[i, j]; abd[i + 3, j + 3] = D[i, j];
            }
        double[,]? cmat = Invert(abd);
        Compliance = cmat;
        if (cmat != null)
        {
            // The coupled compliance is used, so any B coupling softens the result. Check: for a
            // single 0° ply, the compliance term is 1/(E1·h), so MembraneEx = E1. The > 0 guards
            // leave a constant at 0 when its diagonal term is not positive.
            if (cmat[0, 0] > 0) { MembraneEx = 1 / (h * cmat[0, 0]); MembraneNuxy = -cmat[0, 1] / cmat[0, 0]; }
            if (cmat[1, 1] > 0) MembraneEy = 1 / (h * cmat[1, 1]);
            if (cmat[2, 2] > 0) MembraneGxy = 1 / (h * cmat[2, 2]);
            double h3 = h * h * h;
            // The factor 12/h³ undoes D = Q·h³/12, so a single 0° ply gives BendingEx = E1.
            if (cmat[3, 3] > 0) { BendingEx = 12 / (h3 * cmat[3, 3]); BendingNuxy = -cmat[3, 4] / cmat[3, 3]; }
            if (cmat[4, 4] > 0) BendingEy = 12 / (h3 * cmat[4, 4]);
            if (cmat[5, 5] > 0) BendingGxy = 12 / (h3 * cmat[5, 5]);
        }
        // Computed from S even when the ABD matrix is singular. For a single 0° ply, S[0,0] =
        // (5/6)·G13·h, so Gxz = G13.
        Gxz = S[0, 0] / (5.0 / 6.0 * h);
        Gyz = S[1, 1] / (5.0 / 6.0 * h);
    }

    /// <summary>Invert a small square matrix by Gauss–Jordan elimination with
    /// partial pivoting; null if it is (numerically) singular.</summary>
    static double[,]? Invert(double[,] m)
    {
        int n = m.GetLength(0);
        // Works on a copy, so the input matrix is left unchanged.
        var a = (double[,])m.Clone();
        var inv = new double[n, n];
        double maxAbs = 0;
        for (int i = 0; i < n; i++)
        {
            inv[i, i] = 1;
            for (int j = 0; j < n; j++) maxAbs = Math.Max(maxAbs, Math.Abs(a[i, j]));
        }
        // maxAbs sets the scale for the pivot threshold below; an all-zero matrix is treated as
        // singular straight away.
        if (maxAbs <= 0) return null;
        for (int k = 0; k < n; k++)
        {
            int piv = k;
            for (int r = k + 1; r < n; r++) if (Math.Abs(a[r, k]) > Math.Abs(a[piv, k])) piv = r;
            // The singularity test is relative: a pivot below 1e-14 times the largest input entry
            // counts as zero.
            if (Math.Abs(a[piv, k]) < 1e-14 * maxAbs) return null;
            if (piv != k)
                for (int j = 0; j < n; j++) { (a[k, j], a[piv, j]) = (a[piv, j], a[k, j]); (inv[k, j], inv[piv, j]) = (inv[piv, j], inv[k, j]); }
            double d = a[k, k];
            for (int j = 0; j < n; j++) { a[k, j] /= d; inv[k, j] /= d; }
            // Gauss–Jordan elimination clears the pivot column in every other row, not just the
            // rows below. When the loop ends, a is the identity and inv holds the inverse.
            for (int r = 0; r < n; r++)
            {
                if (r == k || a[r, k] == 0) continue;
                double f = a[r, k];
                for (int j = 0; j < n; j++) { a[r, j] -= f * a[k, j]; inv[r, j] -= f * inv[k, j]; }
            }
        }
        return inv;
    }

    /// <summary>Transformed reduced stiffness Q̄ (θ in radians).</summary>
    static double[,] Qbar(Moduli mo, double th)
    {
        // E1, E2 and n12 here hold the reduced stiffnesses Q11, Q22 and Q12, computed as in PlyQ.
        // At θ = 0 the result is [[Q11, Q12, 0], [Q12, Q22, 0], [0, 0, Q66]]. At 90°, Q11 and Q22
        // change places.
        double nu21 = mo.Nu12 * mo.E2 / mo.E1;
        double den = 1 - mo.Nu12 * nu21;
        double E1 = mo.E1 / den, E2 = mo.E2 / den, n12 = mo.Nu12 * mo.E2 / den, G12 = mo.G12;
        double c = Math.Cos(th), s = Math.Sin(th);
        double c2 = c * c, s2 = s * s, c4 = c2 * c2, s4 = s2 * s2, c2s2 = c2 * s2, sc = s * c;
        return new[,]
        {
            { E1 * c4 + 2 * (n12 + 2 * G12) * c2s2 + E2 * s4,
              (E1 + E2 - 4 * G12) * c2s2 + n12 * (s4 + c4),
              (E1 - n12 - 2 * G12) * sc * c2 + (n12 - E2 + 2 * G12) * sc * s2 },
            { (E1 + E2 - 4 * G12) * c2s2 + n12 * (s4 + c4),
              E1 * s4 + 2 * (n12 + 2 * G12) * c2s2 + E2 * c4,
              (E1 - n12 - 2 * G12) * sc * s2 + (n12 - E2 + 2 * G12) * sc * c2 },
            { (E1 - n12 - 2 * G12) * sc * c2 + (n12 - E2 + 2 * G12) * sc * s2,
              (E1 - n12 - 2 * G12) * sc * s2 + (n12 - E2 + 2 * G12) * sc * c2,
              (E1 + E2 - 2 * n12 - 2 * G12) * c2s2 + G12 * (s4 + c4) },
        };
    }

    /// <summary>Transformed transverse-shear stiffness from G13 and G23 (θ in radians).</summary>
    static double[,] QsBar(Moduli mo, double th)
    {
        // At θ = 0 this gives diag(G13, G23), and at 90° diag(G23, G13).
        double c = Math.Cos(th), s = Math.Sin(th);
        return new[,]
        {
            { mo.G13 * c * c + mo.G23 * s * s, (mo.G13 - mo.G23) * s * c },
            { (mo.G13 - mo.G23) * s * c, mo.G13 * s * s + mo.G23 * c * c },
        };
    }
}
