/*
 * Turns one mesh quad into a 24-DOF shell stiffness and load vector, and later turns the solved
 * displacements back into section forces. The constructor fixes a local frame from the corner
 * positions, stores the in-plane corner coordinates and builds KGlobal at once. BuildAll creates
 * one element per mesh quad and adds self-weight and area loads into FGlobal. After the solve,
 * Recover reads the global displacement vector and fills Forces and the centroid membrane
 * resultants, which GeometricGlobal and InCompression read, so those two see zero stress until
 * Recover has run. AverageToNodes needs every element recovered first.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// ShellElement — flat 4-node isoparametric shell combining a membrane (two translations per node,
/// plane stress) and a Mindlin plate (bending + transverse shear). Membrane normal strains and
/// bending use 2×2 Gauss, membrane shear a single centre point, and transverse shear is
/// interpolated along the element edges.
/// 6 degrees of freedom per node (ux, uy, uz, ω1, ω2, ω3); the shell is referred to its own local
/// axes (x along the line between the mid-sides, z along the normal) and transformed to the global frame.
/// </summary>
public sealed class ShellElement
{
    /// <summary>
    /// Length of Forces and of each NodeForces row; AverageToNodes keeps its contribution count in
    /// an extra slot at this index.
    /// </summary>
    public const int Components = 10;

    /// <summary>
    /// The 2×2 Gauss points have unit weights, so every integration loop weighs a point by DetJ
    /// alone.
    /// </summary>
    private static readonly double[] Gs = { -1.0 / System.Math.Sqrt(3.0), 1.0 / System.Math.Sqrt(3.0) };
    /// <summary>
    /// Natural coordinates of corners 0–3 taken counterclockwise: 0 at (−1,−1), 1 at (1,−1), 2 at
    /// (1,1), 3 at (−1,1); ShearB's choice of sides relies on this order.
    /// </summary>
    private static readonly double[] Xi = { -1, 1, 1, -1 };
    private static readonly double[] Eta = { -1, -1, 1, 1 };

    /// <summary>
    /// A 24×24 matrix in global directions, written by FinishStiffness; null after ReleaseMatrices
    /// and on an element made by the persisted constructor.
    /// </summary>
    internal double[,] KGlobal;
    /// <summary>
    /// AddLoad accumulates into this, so repeated calls add up; only the three translational
    /// entries of each node are ever written.
    /// </summary>
    internal double[] FGlobal = new double[24];

    /// <summary>[node][comp] — comp 0..2 bending M, 3..4 shear Q, 5..7 membrane N (per length:
    /// xx, yy, xy), 8/9 von Mises at top / bottom face. Always in the area's local axes.</summary>
    public double[][] NodeForces { get; internal set; }

    /// <summary>Membrane in-plane stress resultants (per length) at the centroid — always filled.</summary>
    internal double MemNxx, MemNyy, MemNxy;

    /// <summary>Material, thickness and which deformation parts exist (kept for the worker reconstruction).</summary>
    private double _E, _nu, _t;
    private bool _membrane, _plate;
    /// <summary>
    /// Null unless a ply stack was given; when set, BuildStiffness and Recover use its A, B, D and
    /// S matrices in place of the isotropic E, ν and t formulas.
    /// </summary>
    private LaminateStiffness _lam;

    public AreaElement Area { get; internal set; }
    public int[] Nodes { get; internal set; }
    public Frame3 Axes { get; private set; }
    public Point3D Centre { get; private set; }
    public double ElementArea { get; private set; }

    /// <summary>[Mxx, Myy, Mxy, Qx, Qy, Nxx, Nyy, Nxy] (per unit length) at the element centroid,
    /// in the area's local axes; Mises at the top and bottom face.</summary>
    public double[] Forces { get; } = new double[Components];

    /// <summary>
    /// Corner coordinates in the element's own x–y plane, measured from the centroid.
    /// </summary>
    private readonly double[] _x = new double[4], _y = new double[4];

    /// <summary>
    /// pos is indexed by the entries of nodes; the corners must form an undistorted quad, or At
    /// throws during BuildStiffness.
    /// </summary>
    internal ShellElement(AreaElement area, int[] nodes, System.Collections.Generic.List<Point3D> pos,
                          Material mat, System.Collections.Generic.IList<Ply> plies = null, DrawingModel model = null)
    {
        Area = area; Nodes = nodes;
        _E = mat.E; _nu = mat.Nu; _t = area.Thickness;
        // A Plate area has no membrane part, a Membrane area no plate part, and any other kind has
        // both.
        _membrane = area.Kind != ShellKind.Plate;
        _plate = area.Kind != ShellKind.Membrane;

        Point3D p0 = pos[nodes[0]], p1 = pos[nodes[1]], p2 = pos[nodes[2]], p3 = pos[nodes[3]];
        Centre = (p0 + p1 + p2 + p3) * 0.25;
        // Normal from the cross product of the two diagonals.
        Point3D raw = Point3D.Cross(p2 - p0, p3 - p1);
        // A zero normal means the diagonals are parallel or of zero length, so the quad encloses
        // no area.
        Point3D normal = raw.Normalized(Point3D.Zero);
        if (normal == Point3D.Zero) throw new AnalysisException($"Area {area.Id}: a mesh element has no area.");
        // Local x runs from the mid-point of side 3–0 to the mid-point of side 1–2 and is made
        // perpendicular to the normal.
        Point3D lx = ((p1 + p2) * 0.5 - (p0 + p3) * 0.5).Perpendicular(normal);
        Point3D ex = lx.Normalized(Point3D.Zero);
        if (ex == Point3D.Zero)                        // degenerate quad: use the first edge
        {
            lx = (p1 - p0).Perpendicular(normal);
            ex = lx.Normalized();
        }
        // Because the normal comes from the quad's own diagonals, a convex quad is always
        // counterclockwise about it, so a non-positive DetJ in At comes only from distortion.
        Axes = new Frame3(ex, Point3D.Cross(normal, ex), normal);

        Point3D[] P = { p0, p1, p2, p3 };
        for (int k = 0; k < 4; k++)
        {
            Point3D q = Axes.ToLocal(P[k] - Centre);
            _x[k] = q.X; _y[k] = q.Y;
        }
        // Half the cross product of the local diagonals. Example: a unit square with corners at
        // ±0.5 gives 0.5·|1·1 − (−1)·1| = 1. FinishStiffness scales the drilling stiffness by this
        // value.
        ElementArea = 0.5 * System.Math.Abs((_x[2] - _x[0]) * (_y[3] - _y[1]) - (_x[3] - _x[1]) * (_y[2] - _y[0]));

        // A ply stack replaces E/t: membrane A, plate D and B, transverse shear S from the laminate.
        if (plies != null && plies.Count > 0)
        {
            Frame3 ax = area.LocalAxes;
            // Angle in degrees from the element x axis to the area's x axis, with the sign as
            // computed: an area x axis lying along the element +y gives atan2(−1, 0) = −90.
            double theta = System.Math.Atan2(-Point3D.Dot(ax.Ex, Axes.Ey), Point3D.Dot(ax.Ex, Axes.Ex)) * 180.0 / System.Math.PI;
            _lam = LaminateStiffness.Of(model, plies, theta);
            // The laminate's thickness and equivalent E replace the area values; FinishStiffness
            // uses them for the drilling stiffness, Recover uses them for surface stresses, and
            // Describe reports them.
            _t = _lam.Thickness;
            _E = _lam.EquivalentE;
        }
        // Runs after _lam is set, because BuildStiffness chooses the laminate path by it.
        BuildStiffness();
    }

    /// <summary>Rebuilds a shell stiffness from its persisted form (analysis workers).</summary>
    internal ShellElement(AreaElement area, int[] nodes, Frame3 axes, Point3D centre, double elementArea,
        double[] x, double[] y, double e, double nu, double t, bool membrane, bool plate)
    {
        // Restores geometry and isotropic data only: no stiffness is built, KGlobal and FGlobal
        // stay null, and _lam stays null, so Recover takes the isotropic branch with the stored E
        // and t.
        Area = area; Nodes = nodes; Axes = axes; Centre = centre; ElementArea = elementArea;
        System.Array.Copy(x, _x, 4); System.Array.Copy(y, _y, 4);
        _E = e; _nu = nu; _t = t; _membrane = membrane; _plate = plate;
        KGlobal = null; FGlobal = null;
    }

    internal void Describe(out double[] x, out double[] y, out double e, out double nu, out double t,
                           out bool membrane, out bool plate)
    {
        // Returns copies, so the caller cannot alter the coordinates At works from.
        x = (double[])_x.Clone(); y = (double[])_y.Clone();
        e = _E; nu = _nu; t = _t; membrane = _membrane; plate = _plate;
    }

    /// <summary>Frees the global stiffness and load vector once the element's response has been
    /// recovered.</summary>
    internal void ReleaseMatrices()
    {
        // Forces, NodeForces and the membrane resultants remain; Recover and GeometricGlobal never
        // read these two arrays.
        KGlobal = null;
        FGlobal = null;
    }

    // ---------- kinematic matrices ----------

    private struct Shape
    {
        public double[] N, Nx, Ny;       // shape values and physical derivatives
        /// <summary>
        /// J11 and J12 are the x and y derivatives with respect to ξ, J21 and J22 those with
        /// respect to η; I11 to I22 form the inverse that turns natural derivatives into Nx and Ny.
        /// </summary>
        public double DetJ, J11, J12, J21, J22, I11, I12, I21, I22;
    }

    /// <summary>
    /// Returns the bilinear shape functions and their x, y derivatives at one natural point.
    /// Example: for a unit square with corners at ±0.5, J11 = J22 = 0.5, J12 = J21 = 0 and DetJ =
    /// 0.25, and the four unit-weight Gauss points sum DetJ to the area 1.
    /// </summary>
    private Shape At(double xi, double eta)
    {
        Shape s = new Shape { N = new double[4], Nx = new double[4], Ny = new double[4] };
        double[] dndxi = new double[4], dndeta = new double[4];
        for (int a = 0; a < 4; a++)
        {
            s.N[a] = 0.25 * (1 + Xi[a] * xi) * (1 + Eta[a] * eta);
            dndxi[a] = 0.25 * Xi[a] * (1 + Eta[a] * eta);
            dndeta[a] = 0.25 * Eta[a] * (1 + Xi[a] * xi);
            s.J11 += dndxi[a] * _x[a]; s.J12 += dndxi[a] * _y[a];
            s.J21 += dndeta[a] * _x[a]; s.J22 += dndeta[a] * _y[a];
        }
        s.DetJ = s.J11 * s.J22 - s.J12 * s.J21;
        // A non-positive Jacobian means the mapping is folded or inverted at this point, so no
        // stiffness can be formed.
        if (s.DetJ <= 0) throw new AnalysisException($"Area {Area.Id}: a mesh element is too distorted (use a smaller mesh size or a more regular area).");
        // Inverse of the 2×2 Jacobian, from its cofactors divided by DetJ.
        s.I11 = s.J22 / s.DetJ; s.I12 = -s.J12 / s.DetJ; s.I21 = -s.J21 / s.DetJ; s.I22 = s.J11 / s.DetJ;
        for (int a = 0; a < 4; a++)
        {
            s.Nx[a] = s.I11 * dndxi[a] + s.I12 * dndeta[a];
            s.Ny[a] = s.I21 * dndxi[a] + s.I22 * dndeta[a];
        }
        return s;
    }

    /// <summary>
    /// Fills strain rows over the 24 local DOFs, laid out as 6·node + d with d = 0 ux, 1 uy, 2 uz,
    /// 3 θx, 4 θy, 5 θz. Entries are assigned, not added, so callers pass freshly zeroed arrays.
    /// </summary>
    private static void MembraneB(Shape s, double[] ex, double[] ey, double[] gxy)
    {
        for (int a = 0; a < 4; a++)
        {
            ex[6 * a] = s.Nx[a];
            ey[6 * a + 1] = s.Ny[a];
            gxy[6 * a] = s.Ny[a]; gxy[6 * a + 1] = s.Nx[a];
        }
    }

    /// <summary>
    /// Curvatures come from θy and θx only, with θx entering negatively; the rotation about the
    /// normal (d = 5) never appears.
    /// </summary>
    private static void BendingB(Shape s, double[] kx, double[] ky, double[] kxy)
    {
        // κ = [N,x θy, −N,y θx, N,y θy − N,x θx]
        for (int a = 0; a < 4; a++)
        {
            kx[6 * a + 4] = s.Nx[a];
            ky[6 * a + 3] = -s.Ny[a];
            kxy[6 * a + 4] = s.Ny[a];
            kxy[6 * a + 3] = -s.Nx[a];
        }
    }

    /// <summary>
    /// Sides 0–1 and 3–2 carry the ξ component and sides 0–3 and 1–2 the η component, so at η = −1
    /// only side 0–1 contributes to drx.
    /// </summary>
    private void ShearB(double xi, double eta, Shape s, double[] gxz, double[] gyz)
    {
        // ∂w/∂ξ is taken along the edges (linear in the perpendicular direction), then mapped with
        // the inverse Jacobian; the rotations are blended along the same edges.
        double[] drx = new double[24], dry = new double[24];
        AddSide(drx, 0, 1, 0.5 * (1 - eta));
        AddSide(drx, 3, 2, 0.5 * (1 + eta));
        AddSide(dry, 0, 3, 0.5 * (1 - xi));
        AddSide(dry, 1, 2, 0.5 * (1 + xi));
        for (int i = 0; i < 24; i++)
        {
            gxz[i] = s.I11 * drx[i] + s.I12 * dry[i];
            gyz[i] = s.I21 * drx[i] + s.I22 * dry[i];
        }
    }

    /// <summary>
    /// Adds f times the covariant shear strain of side a→b: (w_b − w_a)/2 for ∂w/∂ξ, plus the mean
    /// end rotation times half the side vector. Example: on a unit square, side 0→1 runs x from
    /// −0.5 to 0.5, so dxab = 0.5, each end's θy gets 0.25·f, and together they give θy·∂x/∂ξ with
    /// ∂x/∂ξ = 0.5.
    /// </summary>
    private void AddSide(double[] row, int a, int b, double f)
    {
        double dxab = (_x[b] - _x[a]) / 2.0, dyab = (_y[b] - _y[a]) / 2.0;
        row[6 * a + 2] += -0.5 * f; row[6 * b + 2] += 0.5 * f;
        row[6 * a + 4] += f * dxab / 2; row[6 * b + 4] += f * dxab / 2;
        row[6 * a + 3] += -f * dyab / 2; row[6 * b + 3] += -f * dyab / 2;
    }

    /// <summary>
    /// Adds f·u·vᵀ into k, skipping zero entries because the strain rows are mostly zero; f = 0
    /// adds nothing.
    /// </summary>
    private static void AddOuter(double[,] k, double[] u, double[] v, double f)
    {
        if (f == 0) return;
        for (int i = 0; i < 24; i++)
        {
            if (u[i] == 0) continue;
            double f1 = u[i] * f;
            for (int j = 0; j < 24; j++)
                if (v[j] != 0) k[i, j] += f1 * v[j];
        }
    }

    // ---------- element stiffness (shell's own axes) → global ----------

    private void BuildStiffness()
    {
        // Works in the element's own axes; both paths end in FinishStiffness, which adds the
        // drilling terms and rotates k into KGlobal.
        double[,] k = new double[24, 24];

        if (_lam != null)
        {
            // Full ABD model: A and D, B coupling membrane and bending, S the transverse shear.
            BuildLaminateStiffness(k);
            FinishStiffness(k);
            return;
        }

        double sE = _E, nu = _nu, t = _t;
        double G = sE / (2 * (1 + nu));
        double A = sE * t / (1 - nu * nu);
        double Dp = sE * t * t * t / (12 * (1 - nu * nu));
        double ks = 5.0 / 6.0;
        // Example: E = 30000, ν = 0.2 and t = 0.2 give G = 12500, A = 6250, Dp = 30000·0.008/11.52
        // ≈ 20.8 and Sh ≈ 2083; 5/6 is the shear correction factor.
        double Sh = ks * G * t;
        // Membrane normal strains, bending and transverse shear use all four points; the membrane
        // γxy·γxy term is left out here and added once below.
        foreach (double xi in Gs)
            foreach (double eta in Gs)
            {
                Shape s = At(xi, eta);
                double w = s.DetJ;
                if (_membrane)
                {
                    double[] ex = new double[24], ey = new double[24], gxy = new double[24];
                    MembraneB(s, ex, ey, gxy);
                    AddOuter(k, ex, ex, A * w);
                    AddOuter(k, ey, ey, A * w);
                    AddOuter(k, ex, ey, A * nu * w);
                    AddOuter(k, ey, ex, A * nu * w);
                }
                if (_plate)
                {
                    double[] kx = new double[24], ky = new double[24], kxy = new double[24];
                    BendingB(s, kx, ky, kxy);
                    AddOuter(k, kx, kx, Dp * w); AddOuter(k, ky, ky, Dp * w);
                    AddOuter(k, kx, ky, Dp * nu * w); AddOuter(k, ky, kx, Dp * nu * w);
                    AddOuter(k, kxy, kxy, Dp * (1 - nu) / 2 * w);
                    double[] gxz = new double[24], gyz = new double[24];
                    ShearB(xi, eta, s, gxz, gyz);
                    AddOuter(k, gxz, gxz, Sh * w); AddOuter(k, gyz, gyz, Sh * w);
                }
            }
        // Membrane shear at the centre point only (weight 4).
        if (_membrane)
        {
            Shape s0 = At(0, 0);
            double[] ex = new double[24], ey = new double[24], gxy = new double[24];
            MembraneB(s0, ex, ey, gxy);
            // The weight 4 is the sum of the four unit Gauss weights, so the one-point term covers
            // the same reference square.
            AddOuter(k, gxy, gxy, G * t * 4 * s0.DetJ);
        }
        FinishStiffness(k);
    }

    /// <summary>Membrane A, plate D (plus B when asymmetric) and transverse shear S of the laminate,
    /// with the membrane shear strain taken at the centre point.</summary>
    private void BuildLaminateStiffness(double[,] k)
    {
        // The centre row g0 is reused as γxy at every Gauss point, so the laminate path also takes
        // membrane shear at the centre only.
        Shape s0 = At(0, 0);
        double[] ec = new double[24], ey0 = new double[24], g0 = new double[24];
        MembraneB(s0, ec, ey0, g0);

        foreach (double xi in Gs)
            foreach (double eta in Gs)
            {
                Shape s = At(xi, eta);
                double w = s.DetJ;
                double[] ex = new double[24], ey = new double[24], gxy = new double[24];
                MembraneB(s, ex, ey, gxy);
                double[][] membrane = { ex, ey, g0 };      // ε = [εx, εy, γxy]

                double[] kx = new double[24], ky = new double[24], kxy = new double[24];
                BendingB(s, kx, ky, kxy);
                double[][] bending = { kx, ky, kxy };      // κ = [κx, κy, κxy]

                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                    {
                        if (_membrane) AddOuter(k, membrane[i], membrane[j], _lam.A[i, j] * w);
                        if (_plate) AddOuter(k, bending[i], bending[j], _lam.D[i, j] * w);
                        // Coupling is added only when both parts exist; the second call uses B
                        // transposed, so the assembled k stays symmetric.
                        if (_membrane && _plate && _lam.B[i, j] != 0)
                        {
                            AddOuter(k, membrane[i], bending[j], _lam.B[i, j] * w);
                            AddOuter(k, bending[i], membrane[j], _lam.B[j, i] * w);
                        }
                    }

                if (_plate)
                {
                    double[] gxz = new double[24], gyz = new double[24];
                    ShearB(xi, eta, s, gxz, gyz);
                    double[][] shear = { gxz, gyz };
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < 2; j++)
                            AddOuter(k, shear[i], shear[j], _lam.S[i, j] * w);
                }
            }
    }

    private void FinishStiffness(double[,] k)
    {
        double sE = _E, t = _t;

        // Drilling stiffness on the rotation about the normal (full shells only): a zero-sum
        // coupling of 2 % and a small diagonal of 0.01 % of E·t·A.
        if (_membrane && _plate)
        {
            // Example: with E·t·ElementArea = 6000, the coupling is 120 and the diagonal 0.6, so
            // each θz diagonal gets 120·0.75 + 0.6 = 90.6 and each off-diagonal −30. A row then
            // sums to 0.6, so an equal θz at all four nodes is resisted only by the small
            // diagonal.
            double drilling = 0.02 * sE * t * ElementArea;
            double localDrilling = 0.0001 * sE * t * ElementArea;
            for (int n = 0; n < 4; n++)
                for (int m = 0; m < 4; m++)
                    k[6 * n + 5, 6 * m + 5] += drilling * (((n == m) ? 1 : 0) - 0.25) + (n == m ? localDrilling : 0);
        }

        // global K = Tᵀ k T, applied per 3×3 block with T = local axes.
        double[,] T = Axes.Matrix();
        double[,] D = new double[24, 24];
        for (int i = 0; i < 24; i++)
            for (int nd = 0; nd < 8; nd++)
                for (int j = 0; j < 3; j++)
                {
                    double val = 0;
                    for (int c = 0; c < 3; c++) val += k[i, 3 * nd + c] * T[c, j];
                    D[i, 3 * nd + j] = val;
                }
        KGlobal = new double[24, 24];
        for (int nd = 0; nd < 8; nd++)
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 24; j++)
                {
                    double val = 0;
                    for (int c = 0; c < 3; c++) val += T[c, i] * D[3 * nd + c, j];
                    KGlobal[3 * nd + i, j] = val;
                }
    }

    /// <summary>Distributes a pressure (global N/m²) over the element as consistent nodal forces;
    /// the global force actually lumped on this element's nodes is returned (for stats).</summary>
    internal Point3D AddLoad(Point3D q)
    {
        // q is a force per area in global components. Each corner receives ∫N_a q dA by 2×2 Gauss,
        // which is exact for the bilinear shape. The shape functions sum to one, so the four nodal
        // forces add up to the returned total, q times the element area.
        Point3D total = Point3D.Zero;
        foreach (double xi in Gs)
            foreach (double eta in Gs)
            {
                Shape s = At(xi, eta);
                for (int a = 0; a < 4; a++)
                {
                    double f = s.N[a] * s.DetJ;
                    FGlobal[6 * a] += f * q.X;
                    FGlobal[6 * a + 1] += f * q.Y;
                    FGlobal[6 * a + 2] += f * q.Z;
                }
                total += q * s.DetJ;
            }
        return total;
    }

    /// <summary>Geometric stiffness from the current membrane stress resultants; only the
    /// translational DOFs get a contribution.</summary>
    internal double[,] GeometricGlobal()
    {
        // Treats MemNxx, MemNyy and MemNxy from the last Recover as a constant stress field over
        // the element; they are all zero before Recover runs.
        double[,] kg = new double[24, 24];
        if (!_membrane) return kg;
        foreach (double xi in Gs)
            foreach (double eta in Gs)
            {
                Shape s = At(xi, eta);
                double w = s.DetJ;
                for (int a = 0; a < 4; a++)
                    for (int b = 0; b < 4; b++)
                    {
                        double v = w * (s.Nx[a] * (MemNxx * s.Nx[b] + MemNxy * s.Ny[b])
                                      + s.Ny[a] * (MemNxy * s.Nx[b] + MemNyy * s.Ny[b]));
                        // The same value goes on ux, uy and uz, a multiple of the 3×3 identity per
                        // node pair. That is unchanged by rotation, so kg is returned without the
                        // transform applied to KGlobal.
                        for (int d = 0; d < 3; d++) kg[6 * a + d, 6 * b + d] += v;
                    }
            }
        return kg;
    }

    /// <summary>True when the smaller principal membrane stress resultant is compressive beyond
    /// the tolerance.</summary>
    internal bool InCompression(double tol)
    {
        // The smaller principal value is the mean minus the radius of Mohr's circle. Example: Nxx
        // = −10, Nyy = 2, Nxy = 0 give mean −4, radius 6 and −10, which is compressive for any tol
        // below 10.
        double mean = 0.5 * (MemNxx + MemNyy);
        double rad = System.Math.Sqrt(System.Math.Pow(0.5 * (MemNxx - MemNyy), 2) + MemNxy * MemNxy);
        return mean - rad < -tol;
    }

    // ---------- post-processing ----------

    internal int[] Map()
    {
        // Local DOF 6·n + d maps to global DOF 6·Nodes[n] + d, the same layout Recover reads from
        // u.
        int[] map = new int[24];
        for (int n = 0; n < 4; n++)
            for (int d = 0; d < 6; d++) map[6 * n + d] = 6 * Nodes[n] + d;
        return map;
    }

    /// <summary>Membrane and bending resultants at the centroid, rotated to the area's local axes,
    /// plus the von Mises surface stresses (σ = N/t ± 6M/t², top and bottom).</summary>
    internal void Recover(double[] u)
    {
        // u holds 6 DOFs per node by global node index; each node's translation block (j = 0) and
        // rotation block (j = 1) is rotated into element axes with the same T as the stiffness.
        double[,] T = Axes.Matrix();
        double[] loc = new double[24];
        for (int n = 0; n < 4; n++)
            for (int j = 0; j < 2; j++)
                for (int i = 0; i < 3; i++)
                {
                    double v = 0;
                    for (int c = 0; c < 3; c++) v += T[i, c] * u[6 * Nodes[n] + 3 * j + c];
                    loc[6 * n + 3 * j + i] = v;
                }

        // Strains are taken at the centroid only, where membrane shear was also integrated, so
        // Forces are centroid values.
        Shape s0 = At(0, 0);
        double sE = _E, nu = _nu, t = _t;
        double G = sE / (2 * (1 + nu));
        double[] ex = new double[24], ey = new double[24], gxy = new double[24];
        double[] kx = new double[24], ky = new double[24], kxy = new double[24];
        double[] gxz = new double[24], gyz = new double[24];
        MembraneB(s0, ex, ey, gxy);
        BendingB(s0, kx, ky, kxy);
        ShearB(0, 0, s0, gxz, gyz);
        double eX = Dot(ex, loc), eY = Dot(ey, loc), gXY = Dot(gxy, loc);
        double cX = Dot(kx, loc), cY = Dot(ky, loc), cXY = Dot(kxy, loc);

        double A = sE * t / (1 - nu * nu), Dp = sE * t * t * t / (12 * (1 - nu * nu)), Sh = 5.0 / 6.0 * G * t;
        double nXX = 0, nYY = 0, nXY = 0;
        double mXX = 0, mYY = 0, mXY = 0, shX = 0, shY = 0;
        if (_lam != null)
        {
            // Missing parts are zeroed, so a Plate laminate gets no membrane strain and a Membrane
            // laminate no curvature, before forming N = A·ε + B·κ and M = B·ε + D·κ.
            double[] e = { _membrane ? eX : 0, _membrane ? eY : 0, _membrane ? gXY : 0 };
            double[] c = { _plate ? cX : 0, _plate ? cY : 0, _plate ? cXY : 0 };
            double[] n = new double[3], m = new double[3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    n[i] += _lam.A[i, j] * e[j] + _lam.B[i, j] * c[j];
                    m[i] += _lam.B[i, j] * e[j] + _lam.D[i, j] * c[j];
                }
            if (_membrane) { nXX = n[0]; nYY = n[1]; nXY = n[2]; }
            if (_plate)
            {
                mXX = m[0]; mYY = m[1]; mXY = m[2];
                double q0 = Dot(gxz, loc), q1 = Dot(gyz, loc);
                shX = _lam.S[0, 0] * q0 + _lam.S[0, 1] * q1;
                shY = _lam.S[1, 0] * q0 + _lam.S[1, 1] * q1;
            }
        }
        else
        {
            // Isotropic membrane resultants; without a membrane part they stay zero.
            if (_membrane)
            {
                nXX = A * (eX + nu * eY);
                nYY = A * (eY + nu * eX);
                nXY = G * t * gXY;
            }
        }
        // Set on every Recover in element axes; GeometricGlobal and InCompression read these, not
        // the rotated Forces.
        MemNxx = nXX; MemNyy = nYY; MemNxy = nXY;

        if (_plate && _lam == null)
        {
            mXX = Dp * (cX + nu * cY);
            mYY = Dp * (cY + nu * cX);
            mXY = Dp * (1 - nu) / 2 * cXY;
            shX = Sh * Dot(gxz, loc);
            shY = Sh * Dot(gyz, loc);
        }
        // element axes → the area's local axes (the results are reported in these)
        Frame3 ax = Area.LocalAxes;
        // c0 and s1 are the components of the area's x axis along the element x and y. They are
        // normalized because that axis need not lie in the element plane; if it points along the
        // normal, the element axes are kept.
        double c0 = Point3D.Dot(ax.Ex, Axes.Ex), s1 = Point3D.Dot(ax.Ex, Axes.Ey);
        double nrm = System.Math.Sqrt(c0 * c0 + s1 * s1);
        if (nrm > 1e-12) { c0 /= nrm; s1 /= nrm; } else { c0 = 1; s1 = 0; }

        Rotate(mXX, mYY, mXY, c0, s1, out Forces[0], out Forces[1], out Forces[2]);
        // The transverse shear vector is rotated by the same angle as the moment and membrane
        // tensors.
        Forces[3] = c0 * shX + s1 * shY;
        Forces[4] = -s1 * shX + c0 * shY;
        Rotate(nXX, nYY, nXY, c0, s1, out Forces[5], out Forces[6], out Forces[7]);
        // Surface stresses use _t, which is the laminate's own thickness when plies exist.
        Forces[8] = VonMises(Forces, t, +1);
        Forces[9] = VonMises(Forces, t, -1);
    }

    /// <summary>
    /// σ = N/t ± 6M/t² per component, where face +1 adds the bending part and −1 subtracts it.
    /// Example: Nxx = 100, t = 0.1 and everything else zero give σxx = 1000 and 1000 on both faces.
    /// Max(0, …) keeps a sum that rounds slightly negative out of Sqrt.
    /// </summary>
    internal static double VonMises(double[] f, double t, int face)
    {
        double sxx = f[5] / t + face * 6 * f[0] / (t * t);
        double syy = f[6] / t + face * 6 * f[1] / (t * t);
        double sxy = f[7] / t + face * 6 * f[2] / (t * t);
        return System.Math.Sqrt(System.Math.Max(0, sxx * sxx - sxx * syy + syy * syy + 3 * sxy * sxy));
    }

    /// <summary>
    /// Rotates a symmetric 2D tensor into axes turned by the angle whose cosine is c and sine is s.
    /// Example: c = 0, s = 1 (new x along old y) gives rxx = yy, ryy = xx, rxy = −xy.
    /// </summary>
    private static void Rotate(double xx, double yy, double xy, double c, double s,
                               out double rxx, out double ryy, out double rxy)
    {
        rxx = c * c * xx + s * s * yy + 2 * c * s * xy;
        ryy = s * s * xx + c * c * yy - 2 * c * s * xy;
        rxy = (c * c - s * s) * xy + c * s * (yy - xx);
    }

    private static double Dot(double[] a, double[] b) { double v = 0; for (int i = 0; i < a.Length; i++) v += a[i] * b[i]; return v; }

    // ---------- assembly from a mesh ----------

    internal static System.Collections.Generic.List<ShellElement> BuildAll(DrawingModel model, ShellMesh mesh,
                                      LoadSet loads, double scale, out Point3D total)
    {
        var result = new System.Collections.Generic.List<ShellElement>();
        total = Point3D.Zero;
        // Summed as load factor × SelfWeight over the load set's cases; a case GetLoadCase does
        // not return counts as zero.
        double gy = 0;
        // Combined self-weight factor of the load set.
        foreach (var kv in loads.Factors)
        {
            LoadCase sw = model.GetLoadCase(kv.Key);
            gy += kv.Value * (sw?.SelfWeight ?? 0.0);
        }

        foreach (MeshQuad mq in mesh.Quads)
        {
            AreaElement area = mq.Area;
            Material mat = model.GetMaterial(area.MaterialId);
            if (mat == null) throw new AnalysisException($"Area {area.Id} uses material {area.MaterialId}, which does not exist (Analysis → Materials).");
            if (mat.E <= 0) throw new AnalysisException($"Material {mat.Id} ({mat.Name}) needs E > 0.");

            ShellSection section = model.ShellSectionOf(area);
            // Plies are used only when the area's section is a laminate; each ply's material must
            // exist before any element is built.
            System.Collections.Generic.IList<Ply> plies = section != null && section.IsLaminate ? section.Plies : null;
            if (plies != null)
                foreach (Ply p in plies)
                    if (model.GetMaterial(p.MaterialId) == null)
                        throw new AnalysisException($"Shell section {section.Name}: a ply uses material {p.MaterialId}, which does not exist (Properties → Materials).");

            // The element gets whatever StudWalls.SheathingMaterial returns for the area, while
            // the checks above ran on mat.
            var se = new ShellElement(area, mq.Nodes, mesh.Positions,
                                      StudWalls.SheathingMaterial(model, area, mat), plies, model);
            // Weight per area: the laminate's own, otherwise unit weight × thickness.
            double mass = plies != null ? LaminateStiffness.Of(model, plies, 0).WeightPerArea
                                        : mat.UnitWeight * area.Thickness;
            // Self-weight points down global Z. Example: gy = 1, scale = 1.35, unit weight 25 and
            // thickness 0.2 give q.Z = −1.35·25·0.2 = −6.75 per unit area.
            Point3D q = new Point3D(0, 0, -scale * gy * mass);
            double pn = 0;       // pressure along the local normal (N/m², +towards the normal side)
            foreach (var kv in loads.Factors)
            {
                // Cases with a zero factor or no load on this area are skipped; every other case
                // adds its global part and its normal pressure, both scaled by factor × scale.
                if (kv.Value == 0 || !area.Loads.TryGetValue(kv.Key, out AreaLoad al)) continue;
                q += al.Global * (kv.Value * scale);
                pn += kv.Value * scale * al.Pressure;
            }
            // The pressure follows each element's own normal, so its direction depends on the
            // corner order of the quad.
            q += se.Axes.Ez * pn;
            if (q != Point3D.Zero) total += se.AddLoad(q);     // total = lumped global force on nodes
            result.Add(se);
        }
        return result;
    }

    /// <summary>Averages the element forces of each area into its nodes and recomputes the von
    /// Mises stresses from the averages.</summary>
    internal static void AverageToNodes(System.Collections.Generic.List<ShellElement> elements)
    {
        // Sums are kept per area, so a node shared by two areas is averaged separately in each,
        // and forces never mix across area borders.
        var sum = new System.Collections.Generic.Dictionary<AreaElement, System.Collections.Generic.Dictionary<int, double[]>>();
        foreach (ShellElement e in elements)
        {
            if (!sum.TryGetValue(e.Area, out var d)) sum[e.Area] = d = new System.Collections.Generic.Dictionary<int, double[]>();
            foreach (int node in e.Nodes)
            {
                if (!d.TryGetValue(node, out double[] acc)) d[node] = acc = new double[Components + 1];
                // Only components 0–7 are summed; the Mises values are recomputed from the
                // averages below, not averaged.
                for (int i = 0; i < 8; i++) acc[i] += e.Forces[i];
                acc[Components]++;
            }
        }
        foreach (ShellElement e in elements)
        {
            e.NodeForces = new double[4][];
            var d = sum[e.Area];
            for (int a = 0; a < 4; a++)
            {
                double[] acc = d[e.Nodes[a]];
                double[] avg = new double[Components];
                // Divides by the count in the extra slot, which the first pass set to at least one
                // for every node of every element; the Mises values then use the element's _t.
                for (int i = 0; i < 8; i++) avg[i] = acc[i] / acc[Components];
                avg[8] = VonMises(avg, e._t, +1);
                avg[9] = VonMises(avg, e._t, -1);
                e.NodeForces[a] = avg;
            }
        }
    }
}
