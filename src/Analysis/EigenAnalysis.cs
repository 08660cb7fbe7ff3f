/*
 * Finds the natural modes (lumped masses from the mass source's downward loads) or the linear
 * buckling load factors (minus the geometric stiffness of member axial and shell membrane forces)
 * of a frame, and writes a text report for each. Both analyses first run a normal solve to get the
 * reduced stiffness, then call Subspace with K and their own B operator. Subspace factorises K
 * once and repeatedly applies K⁻¹·B to a block of vectors, then solves a small Ritz problem
 * through GeneralizedSym and Jacobi. Its Ritz values are 1/λ, so the callers invert them.
 * ShapeResult turns each kept vector into a displayable result.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// Modal and buckling analyses.  Both solve a generalised symmetric eigenproblem
///     K·φ = λ·B·φ
/// where K is the reduced stiffness and B is either the lumped mass matrix (modal: the
/// downward loads of the mass source divided by g) or minus the geometric stiffness of the
/// member axial forces and shell membrane forces (buckling).
/// </summary>
/// <remarks>
/// Solution by a subspace iteration with Rayleigh–Ritz refinement: each pass solves
/// K·y = B·x for the block with the banded Cholesky, orthonormalises the results, and solves
/// the small Ritz problem with a Jacobi solver.  The iteration stops when the wanted Ritz
/// values stop changing, or after 200 passes.
/// </remarks>
public static class EigenAnalysis
{
    /// <summary>Standard gravity (m/s²) for turning a mass load into a weight.</summary>
    public const double G = 9.80665;

    /// <summary>
    /// A LoadSet with the same identity (name, factors, combination, case) but none of the
    /// source's loads.
    /// </summary>
    private static LoadSet NoLoads(LoadSet like)
    {
        // ShapeResult solves the model on this empty set, so the mode shape result keeps the name
        // and case identity of the source but carries no load.
        return new LoadSet
        {
            Name = like.Name,
            Factors = like.Factors,
            Combination = like.Combination,
            Case = like.Case
        };
    }

    /// <summary>
    /// Natural modes of the frame with the downward loads of the mass source divided by g as
    /// lumped nodal masses.  Each mode carries an <see cref="AnalysisResult"/> of its shape,
    /// normalised to a largest translation of 1, together with its mass participation and
    /// participation factors.
    /// </summary>
    /// <param name="count">The number of modes to extract (clamped to the number of DOFs with mass).</param>
    /// <param name="horizontalOnly">Lateral mass only (the mass of a horizontal earthquake):
    /// gravity does not excite a vertical mode.</param>
    public static EigenResult Modal(DrawingModel model, LoadSet massSource, int count,
                                    bool horizontalOnly = false, int minPieces = 8,
                                    Action<string> progress = null)
    {
        progress?.Invoke("Modal analysis: assembling the mass and stiffness …");
        // The rest of this method reads the template's assembled system: KSystem, FreeDofList,
        // FSystem and Constraints.
        var opt = new AnalysisOptions { KeepSystem = true, MinPieces = minPieces };
        var template = FrameSolver.Run(model, massSource, opt);
        var K = template.KSystem;
        var free = template.FreeDofList;            // full DOF index of each reduced DOF
        var F = template.FSystem;                   // full load vector of the mass source

        // Lumped mass (tonne) per node: the downward load at that node, in kN, / g, on the
        // translational DOFs (the vertical one left out for horizontal-only mass).
        int n = F.Length;
        var mass = new double[n];
        double total = 0;
        // Full vectors hold six DOFs per node, so i*6+2 is the node's Z translation. Example: F[z]
        // = −19.6133 kN gives 19.6133 / 9.80665 = 2 t on X, Y and, unless horizontalOnly, Z.
        // Upward or zero loads give no mass.
        for (int i = 0; i < n / 6; i++)
        {
            double mDown = Math.Max(0, -F[i * 6 + 2]) / G;          // downward load → mass
            mass[i * 6] = mass[i * 6 + 1] = mDown;
            mass[i * 6 + 2] = horizontalOnly ? 0 : mDown;
            // total adds each node's mass once, not once per DOF, so it is the physical mass that
            // the participation ratios are divided by.
            total += mDown;
        }
        if (total <= 0)
            throw new AnalysisException("Modal analysis: the mass source " + massSource.Name +
                " has no downward (gravity) load, so there is no mass. Choose a load case with self-weight or dead load.");

        // Mass as seen by the constrained DOFs.
        DofConstraints cons = template.Constraints;
        double[] massEff = cons != null ? cons.ReduceDiagonal(mass) : mass;

        // Only reduced DOFs whose constrained mass is positive count. The request is clamped to
        // 1..usable, so asking for 12 modes with 5 massed DOFs extracts 5.
        int usable = 0;
        foreach (int f in free) if (massEff[f] > 0) usable++;
        count = Math.Max(1, Math.Min(count, usable));

        // With constraints the operator is also given cons, so B·x acts on the mass as seen
        // through the constraints rather than on the raw diagonal.
        MatrixOperator B = cons == null
            ? (MatrixOperator)new MassOperator(free, mass)
            : new ConstrainedMassOperator(free, mass, cons);

        // positiveOnly is false here because a non-negative mass gives no negative eigenvalues to
        // screen out.
        Subspace(K, free, B, count, false, out var values, out var vectors,
            progress == null ? (Action<int>)null : it => progress($"Modal analysis: finding the {count} mode shape{(count == 1 ? "" : "s")} (iteration {it}) …"));

        var modes = new List<EigenMode>();
        for (int m = 0; m < values.Count; m++)
        {
            var phiReduced = vectors[m];
            double total1 = 0, mx = 0, my = 0, mz = 0;          // M, Σ(φᵢ·Mᵢ·dir) per direction
            var phiFull = new double[n];
            // The reduced vector is scattered into full DOFs and expanded through the constraints,
            // so dependent DOFs carrying mass also enter the sums.
            for (int i = 0; i < free.Length; i++) phiFull[free[i]] = phiReduced[i];
            if (cons != null) cons.Expand(phiFull);
            for (int i = 0; i < n; i++)
            {
                if (mass[i] == 0 || phiFull[i] == 0) continue;
                // total1 builds φᵀMφ and mx/my/mz build Σ M·φ over the X, Y and Z DOFs. The
                // effective mass is mx²/total1. Example: one 2 t node with φx = 1 gives total1 = 2
                // and mx = 2, so 4/2 = 2 t. Scaling φ by 3 gives 36/18 = 2 t, which is unchanged.
                // Γ = mx/total1 falls from 1 to 1/3, so Γ belongs to the scale of the raw Phi.
                double r = mass[i] * phiFull[i];
                total1 += r * phiFull[i];
                if (i % 6 == 0) mx += r;
                else if (i % 6 == 1) my += r;
                else if (i % 6 == 2) mz += r;
            }
            // Subspace returns Ritz values of K⁻¹·M, which are 1/ω², so the reciprocal is ω².
            var mode = new EigenMode
            {
                Number = m + 1,
                Value = 1.0 / values[m],                      // ω²
                MassRatioX = total1 > 0 ? mx * mx / total1 / total : 0,
                MassRatioY = total1 > 0 ? my * my / total1 / total : 0,
                MassRatioZ = total1 > 0 ? mz * mz / total1 / total : 0,
                GammaX = total1 > 0 ? mx / total1 : 0,        // Γ — the participation factor
                GammaY = total1 > 0 ? my / total1 : 0,
                Phi = phiReduced                              // the raw eigenvector (reduced DOFs)
            };
            mode.Shape = ShapeResult(model, massSource, opt, free, vectors[m],
                $"Mode {m + 1}: T = {mode.Period:0.####} s (f = {mode.Frequency:0.###} Hz)", out double scaleShape);
            // ShapeScale is the factor from the raw Phi (on which Γ is based) to the displayed
            // shape.
            mode.ShapeScale = scaleShape;
            modes.Add(mode);
        }

        // Report: periods and mass participation.
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"MODAL ANALYSIS – mass from {massSource.Name} (downward loads / g, lumped at the nodes, acting in {(horizontalOnly ? "X and Y" : "X, Y and Z")})");
        sb.AppendLine($"Total mass = {total:0.###} t ({total * G:0.###} kN);  {free.Length} unknowns, {usable} with mass");
        sb.AppendLine();
        sb.AppendLine("Mode    Period T (s)   Frequency (Hz)   ω (rad/s)   Mass X %   Mass Y %   Mass Z %   Sum X %   Sum Y %   Sum Z %");
        // sx, sy and sz accumulate the ratios, giving the cumulative columns and the 90 % test
        // below.
        double sx = 0, sy = 0, sz = 0;
        foreach (var m in modes)
        {
            sx += m.MassRatioX; sy += m.MassRatioY; sz += m.MassRatioZ;
            // Value is ω², so its square root is printed as ω in rad/s.
            sb.AppendLine($"{m.Number,4}   {m.Period,12:0.#####}   {m.Frequency,14:0.####}   {Math.Sqrt(m.Value),9:0.###}   {(100 * m.MassRatioX),8:0.##}   {(100 * m.MassRatioY),8:0.##}   {(100 * m.MassRatioZ),8:0.##}   {(100 * sx),7:0.##}   {(100 * sy),7:0.##}   {(100 * sz),7:0.##}");
        }
        sb.AppendLine();
        sb.AppendLine("Mode shapes are normalised to a largest displacement of 1 (Analysis tab → Modes: choose the mode in the list).");
        sb.AppendLine("Mass: the downward loads of the mass source / g at the nodes (rotational inertia not included).");
        // Only the cumulative X and Y sums are tested; Z is reported but never triggers the note.
        if (sx < 0.9 || sy < 0.9)
            sb.AppendLine("Note: less than 90 % of the mass participates in X or Y – ask for more modes if a response-spectrum analysis will use them.");

        var result = new EigenResult(modes, total, sb.ToString());
        result.K = K;
        result.Free = free;
        result.Mass = mass;
        result.SpringK = template.SpringK;
        // The analysis model (nodes/bars/shells, resolved elements) is carried over without solving —
        // the mode shapes have their own result objects per mode, this is just the body underneath.
        result.Template = template;
        return result;
    }

    /// <summary>
    /// Buckling of the structure under the loads of a load case or combination: the load factors
    /// λ at which it buckles (the buckling loads are λⱼ × the loads).
    /// Each mode is a <see cref="AnalysisResult"/> → reactions, displacements and member forces
    /// of the buckling shape.
    /// </summary>
    public static EigenResult Buckling(DrawingModel model, LoadSet loads, int count,
                                       Action<string> progress = null)
    {
        progress?.Invoke("Buckling: assembling the stiffness and the geometric stiffness …");
        // MinPieces is fixed at 8 here, which the report heading states as "members cut into ≥ 8
        // elements".
        var opt = new AnalysisOptions { KeepSystem = true, MinPieces = 8 };
        var r = FrameSolver.Run(model, loads, opt);
        var K = r.KSystem;
        var free = r.FreeDofList;
        int n = r.U.Length;

        // KG – the geometric stiffness of the axial forces (full DOFs).
        var KG = FrameSolver.AssembleGeometric(r.Elements, n);
        FrameSolver.AddShellGeometric(KG, r.Shells);
        if (r.Constraints != null) KG = r.Constraints.Reduce(KG);   // constrained DOFs drop out

        // Negative chord force means compression. The mean of the two end values must fall below
        // −1e-9 (shells use InCompression with the same tolerance). Without any compression the
        // eigen solve is not started and an exception is thrown instead.
        bool anyCompression = false;
        foreach (var e in r.Elements)
            if ((e.NChord(0) + e.NChord(e.L)) / 2 < -1e-9) { anyCompression = true; break; }
        foreach (var sh in r.Shells)
            if (sh.InCompression(1e-9)) { anyCompression = true; break; }
        if (!anyCompression)
            throw new AnalysisException("No member and no shell area is in compression under " + loads.Name + ". Pick a load case or combination that compresses the columns (e.g. 1.2D + 1.6L).");

        int desired = Math.Max(1, count);
        // B = −KG, so positive Ritz values belong to positive load factors. positiveOnly stops the
        // result list at the first non-positive one, so fewer than count modes may come back, and
        // none leads to the exception below.
        Subspace(K, free, new NegativeGeometricOperator(KG, free, n), desired, true, out var values, out var vectors,
            progress == null ? (Action<int>)null : it => progress($"Buckling: finding the buckling modes (iteration {it}) …"));

        var modes = new List<EigenMode>();
        for (int m = 0; m < values.Count; m++)
        {
            // Here 1/μ is the load factor λ itself.
            var mode = new EigenMode { Number = m + 1, Value = 1.0 / values[m] };
            mode.Shape = ShapeResult(model, loads, opt, free, vectors[m],
                $"Buckling mode {m + 1}: λ = {mode.Value:0.###}");
            modes.Add(mode);
        }
        if (modes.Count == 0)
            throw new AnalysisException("Buckling analysis: no buckling mode found under " + loads.Name + ".");

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"LINEAR BUCKLING ANALYSIS – loads of {loads.Name} (member axial forces and shell membrane forces from a first-order analysis, members cut into ≥ 8 elements)");
        sb.AppendLine();
        sb.AppendLine("Mode   Load factor λ    (the frame buckles under λ × the loads)");
        foreach (var mo in modes) sb.AppendLine($"{mo.Number,4}   {mo.Value,12:0.####}");
        sb.AppendLine();
        // Worked example: λ1 = 5 prints amplification 1/(1 − 0.2) = 1.25. λ1 of 10 or more is
        // reported as small second-order effects, and λ1 < 1 as buckling under the given loads.
        sb.AppendLine(modes[0].Value < 1
            ? "λ1 < 1: the frame buckles under these loads!"
            : $"λ1 = {modes[0].Value:0.###}: {(modes[0].Value < 10 ? "second-order effects are significant (amplification ≈ 1/(1 − 1/λ1) = " + (1 / (1 - 1 / modes[0].Value)).ToString("0.###") + ")" : "second-order effects are small")}.");

        // Effective length factors of the compressed members from mode 1:
        // K = π/L·√(EI/(λ₁|N|)) about the major axis z and the minor axis y.
        var comp = CompressedMembers(r.Elements);
        if (comp.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("Effective length factors for mode 1 (K = π/L · √(EI / (λ1·|N|)), about the major axis z (EIz) and the minor axis y (EIy);");
            sb.AppendLine("members whose compression drives the buckling get realistic values, lightly loaded ones very large K):");
            sb.AppendLine("Member      L         N            Kz        Ky");
            foreach (var row in comp)
            {
                var mm = row.Member;
                double nFac = row.N;
                // The formula comes from λ1·|N| = π²EI/(KL)². N is negative for compression, so
                // −nFac is positive. Example: EI = 1000, λ1 = 2, N = −50, L = 3 gives √(1000/100)
                // = 3.162, times π/3 = 1.047, so Kz ≈ 3.31. A small |N| gives a large K.
                double kz = Math.PI / mm.Length * Math.Sqrt(row.EI / (modes[0].Value * -nFac));
                double ky = Math.PI / mm.Length * Math.Sqrt(row.EIy / (modes[0].Value * -nFac));
                sb.AppendLine($"{mm.Id,6}   {DisplayUnits.Text(mm.Length, UnitKind.Length, "0.###"),9}   {DisplayUnits.Text(nFac, UnitKind.Force, "0.###"),10}   {kz,8:0.###}  {ky,8:0.###}");
            }
        }

        if (r.Shells.Count > 0) sb.AppendLine("Shell areas: the geometric stiffness of their membrane forces is included (plates and walls can buckle).");
        sb.AppendLine("Elastic buckling (no imperfections, no yielding). Mode shapes are normalised to a largest displacement of 1.");
        // Buckling has no mass, so the total mass passed is 0.
        return new EigenResult(modes, 0, sb.ToString());
    }

    /// <summary>Per compressed member: the most compressed mean axial force of its elements
    /// and the bending stiffness EI of the first element met.</summary>
    private static List<CompressedMember> CompressedMembers(List<AnalysisElement> elements)
    {
        var worstOf = new Dictionary<Member, CompressedMember>();
        var order = new List<CompressedMember>();                 // order of first appearance
        foreach (var e in elements)
        {
            // Truss elements are left out of the effective-length table.
            if (e.IsTruss) continue;
            // As in Buckling, an element's axial force is the mean of its chord forces at both
            // ends.
            double nc = (e.NChord(0) + e.NChord(e.L)) / 2;
            if (!worstOf.TryGetValue(e.Source, out var row))
            {
                // EI and EIy are taken from the first element of the member in list order. Later
                // elements can only lower N, toward the most compressed value.
                row = new CompressedMember { Member = e.Source, N = nc, EI = e.E * e.Iz, EIy = e.E * e.Iy };
                worstOf[e.Source] = row;
                order.Add(row);
            }
            else if (nc < row.N) row.N = nc;                      // the most-compressed part of the member
        }
        var list = new List<CompressedMember>();
        // Only members whose worst N is below the same −1e-9 compression threshold are listed,
        // ordered by member Id. The stable sort keeps first-appearance order for equal Ids.
        foreach (var row in order) if (row.N < -1e-9) list.Add(row);
        list.StableSort(CompareMemberId);                  // by member id
        return list;
    }

    private static int CompareMemberId(CompressedMember a, CompressedMember b)
    {
        return a.Member.Id.CompareTo(b.Member.Id);
    }

    /// <summary>A solved mode shape expressed as a <see cref="AnalysisResult"/>: the model is
    /// solved without loads, and the reduced DOF vector, scaled to a largest translation of 1
    /// and expanded to the full DOFs, is applied as its displacements.</summary>
    private static AnalysisResult ShapeResult(DrawingModel model, LoadSet like, AnalysisOptions opt,
                                              int[] free, double[] phi, string title)
    {
        return ShapeResult(model, like, opt, free, phi, title, out _);
    }

    /// <summary>Like the above, and hands back the factor the eigenvector was scaled by.</summary>
    private static AnalysisResult ShapeResult(DrawingModel model, LoadSet like, AnalysisOptions opt,
                                              int[] free, double[] phi, string title, out double scale)
    {
        // LoadScale 0 and an empty load set make this solve only build the elements and shells.
        // Its displacements are then replaced by the mode shape.
        var solveOpt = new AnalysisOptions { LoadScale = 0, MinPieces = opt.MinPieces };
        var res = FrameSolver.Run(model, NoLoads(like), solveOpt);
        var u = new double[res.U.Length];
        double maxAll = 0;
        // free[i] % 6 < 3 picks the translational DOFs, so maxAll is the largest absolute
        // translation in the reduced vector.
        for (int i = 0; i < free.Length; i++) if (free[i] % 6 < 3) maxAll = Math.Max(maxAll, Math.Abs(phi[i]));
        // If no translation is non-zero (a purely rotational shape), the largest absolute value of
        // any component is used instead.
        if (maxAll <= 0)
        {
            maxAll = 1;
            for (int i = 0; i < phi.Length; i++) if (i == 0 || Math.Abs(phi[i]) > maxAll) maxAll = Math.Abs(phi[i]);
        }
        // big is the first translational DOF reaching maxAll. Example: if that value is −0.4, s =
        // −1/0.4 = −2.5 and the DOF becomes +1. In the rotational fallback no translation matches,
        // so the sign stays +1.
        int big = -1;
        for (int i = 0; i < phi.Length; i++)
            if (Math.Abs(phi[i]) == maxAll && free[i] % 6 < 3) { big = i; break; }
        // Sign: the largest translation is made positive.
        double sign = big >= 0 && phi[big] < 0 ? -1 : 1;
        double s = sign / maxAll;
        scale = s;
        // Fixed DOFs stay at zero. Constraint expansion fills the dependent ones before the
        // displacements are applied.
        for (int i = 0; i < free.Length; i++) u[free[i]] = phi[i] * s;
        if (res.Constraints != null) res.Constraints.Expand(u);
        FrameSolver.ApplyDisplacements(res, u);
        // Shell results are recovered from u before being averaged to the nodes, so the nodal
        // values come from this shape.
        foreach (var sh in res.Shells) sh.Recover(u);
        ShellElement.AverageToNodes(res.Shells);
        // The replaced Loads carries only the title, so the result is labelled with the mode
        // number and its period or λ.
        res.Loads = new LoadSet { Name = title };
        return res;
    }

    /// <summary>
    /// Subspace iteration for K·φ = λ·B·φ.
    /// </summary>
    private static void Subspace(SparseSym K, int[] free, MatrixOperator B, int count, bool positiveOnly,
                                 out List<double> vals, out List<double[]> vecs, Action<int> iteration = null)
    {
        int n = free.Length;

        // K is factorised once over the free DOFs and reused in every pass. A failed pivot means
        // the structure is a mechanism, and an exception is thrown.
        var solver = new BandedSolver(K, free);
        if (solver.FailedAt >= 0)
            throw new AnalysisException("Eigenvalue analysis: the structure is unstable (a mechanism) – check supports and releases.");

        // Start block: count plus an overshoot, seeded with random vectors.
        int p = Math.Min(n, Math.Max(2 * count, count + 8));
        var rnd = new Random(1);
        var cur = new double[p][];
        for (int i = 0; i < p; i++)
        {
            var v = new double[n];
            // The fixed seed makes repeated runs on the same model give the same modes. The added
            // 1 on every p-th entry starting at i keeps the start vectors distinct.
            for (int j = 0; j < n; j++) v[j] = rnd.NextDouble() - 0.5 + (j % p == i ? 1 : 0);
            cur[i] = v;
        }
        double[] lastMu = Array.Empty<double>();
        vals = new List<double>();
        vecs = new List<double[]>();

        for (int iter = 0; iter < 200; iter++)
        {
            iteration?.Invoke(iter + 1);
            var Y = new double[cur.Length][];
            // Each pass applies K⁻¹·B, which amplifies the components with the largest Ritz values
            // μ = 1/λ, that is, the smallest eigenvalues.
            for (int i = 0; i < cur.Length; i++) Y[i] = solver.Solve(B.Apply(cur[i]));

            // Orthonormalise in the K-inner product, dropping any direction that is
            // already spanned by the basis.
            var basis = new List<double[]>();
            var bzBasis = new List<double[]>();
            foreach (var yi in Y)
            {
                var z = (double[])yi.Clone();
                // yNorm is the K-norm before projection. It is the reference for the drop test,
                // and vectors with zero K-norm are skipped.
                double yNorm = Math.Sqrt(Math.Max(0, Dot(z, Kx(K, free, z))));
                if (yNorm <= 0) continue;
                // Two Gram–Schmidt passes recover the orthogonality that a single pass loses to
                // rounding.
                for (int pass = 0; pass < 2; pass++)
                {
                    for (int j = 0; j < basis.Count; j++)
                    {
                        // bzBasis[j] already holds K·q_j, so the projection coefficient zᵀKq_j
                        // needs no further product with K.
                        double a = Dot(z, bzBasis[j]);
                        var qj = basis[j];
                        for (int k = 0; k < n; k++) z[k] -= a * qj[k];
                    }
                }
                var kz = Kx(K, free, z);
                double zNorm = Math.Sqrt(Math.Max(0, Dot(z, kz)));
                // A vector whose K-norm shrinks below 1e-9 of its original value lay in the span
                // of earlier vectors.
                if (zNorm <= 1e-9 * yNorm) continue;                  // already spanned: drop it
                for (int k = 0; k < n; k++) { z[k] /= zNorm; kz[k] /= zNorm; }
                basis.Add(z);
                bzBasis.Add(kz);
            }

            // If the whole block collapses, empty lists are returned and the callers see no modes.
            if (basis.Count == 0)
            {
                vals = new List<double>();
                vecs = new List<double[]>();
                return;
            }

            int q = basis.Count;
            // count shrinks when fewer independent vectors survive than were asked for. The
            // caller's own count is unaffected.
            count = Math.Min(count, q);
            var Q = basis.ToArray();
            var BZ = bzBasis.ToArray();
            var BQ = new double[Q.Length][];
            for (int i = 0; i < Q.Length; i++) BQ[i] = B.Apply(Q[i]);

            // Ritz problem in the K-orthonormal basis Q: T·x = μ·A·x with A = QᵀKQ, T = QᵀBQ.
            var A = new double[q, q];
            var T = new double[q, q];
            for (int i = 0; i < q; i++)
                for (int j = 0; j < q; j++)
                {
                    A[i, j] = Dot(Q[i], BZ[j]);
                    T[i, j] = Dot(Q[i], BQ[j]);
                }

            // T is passed as the left matrix and A as the positive-definite one. The Ritz values μ
            // therefore approximate 1/λ, and the columns of w are A-orthonormal.
            GeneralizedSym(T, A, out var mu, out var w);

            var order = new List<int>();
            for (int i = 0; i < q; i++) order.Add(i);
            var by = new EigenvalueOrder(mu, positiveOnly);
            // The μ values are ranked by EigenvalueOrder with positiveOnly, and the first count
            // positions in this order are treated as the wanted values.
            order.StableSort(by.Compare);

            // Next iterate: the q columns in eigenvalue order, expanded to standard coordinates.
            var newCur = new double[q][];
            // The next block holds the Ritz vectors Σ w[j,idx]·Q[j] in ranked order. Because the w
            // columns are A-orthonormal, they are K-orthonormal, and cur[k] matches order[k] at
            // the end.
            for (int k = 0; k < q; k++)
            {
                int idx = order[k];
                var rvec = new double[n];
                for (int j = 0; j < q; j++)
                {
                    double c = w[j, idx];
                    if (c == 0) continue;
                    var qj = Q[j];
                    for (int i = 0; i < n; i++) rvec[i] += c * qj[i];
                }
                newCur[k] = rvec;
            }
            cur = newCur;

            // Convergence: the wanted Ritz values stopped moving.
            var mu2 = new double[Math.Min(count, order.Count)];
            for (int i = 0; i < mu2.Length; i++) mu2[i] = mu[order[i]];
            bool converged = lastMu.Length == mu2.Length;
            for (int i = 0; converged && i < mu2.Length; i++)
                if (!(Math.Abs(mu2[i] - lastMu[i]) <= 1e-9 * Math.Max(Math.Abs(mu2[i]), 1e-300)))
                    converged = false;
            lastMu = mu2;

            // The 200th pass returns its current values whether or not they have settled.
            if (converged || iter == 199)
            {
                vals = new List<double>();
                vecs = new List<double[]>();
                for (int k = 0; k < count; k++)
                {
                    double m = mu[order[k]];
                    // With positiveOnly the list ends at the first non-positive μ in ranked order.
                    if (positiveOnly && m <= 0) break;
                    vals.Add(m);
                    vecs.Add(cur[k]);
                }
                return;
            }
        }
    }

    /// <summary>K·x for the free DOFs (x and the result indexed by free position).</summary>
    private static double[] Kx(SparseSym K, int[] free, double[] x)
    {
        int n = free.Length;
        // Fixed DOFs stay zero in u, so their columns add nothing. Only the free rows are
        // computed, giving K·x on the free DOFs.
        var u = new double[K.N];
        for (int i = 0; i < n; i++) u[free[i]] = x[i];
        var y = new double[n];
        for (int i = 0; i < n; i++) y[i] = K.RowDot(free[i], u);
        return y;
    }

    private static double Dot(double[] a, double[] b)
    {
        double s = 0;
        for (int i = 0; i < a.Length; i++) s += a[i] * b[i];
        return s;
    }

    /// <summary>Generalised symmetric eigenproblem A·x = μ·B·x (B symmetric positive
    /// definite): B = L·Lᵀ, X = L⁻¹, Â = X·A·Xᵀ, Jacobi, x = Xᵀ·y.  Eigenvalues in no
    /// particular order; eigenvectors returned as the columns of Q (x_j = Σ Q[i,j]·e_i).</summary>
    private static void GeneralizedSym(double[,] A, double[,] B, out double[] mu, out double[,] Q)
    {
        int q = A.GetLength(0);

        // Cholesky: B = L·Lᵀ.
        var L = new double[q, q];
        for (int i = 0; i < q; i++)
        {
            double s = B[i, i];
            for (int k = 0; k < i; k++) s -= L[i, k] * L[i, k];
            // Flooring the pivot at 1e-300 turns a rounding-negative pivot into a tiny root
            // instead of NaN.
            L[i, i] = Math.Sqrt(Math.Max(s, 1e-300));
            for (int j = i + 1; j < q; j++)
            {
                double t = B[j, i];
                for (int k = 0; k < i; k++) t -= L[j, k] * L[i, k];
                L[j, i] = t / L[i, i];
            }
        }

        // X = L⁻¹.
        var X = new double[q, q];
        // Forward substitution inverts the lower-triangular L column by column: X[i,j] = −Σₖ
        // L[i,k]·X[k,j] / L[i,i] for k from j to i−1.
        for (int i = 0; i < q; i++)
        {
            X[i, i] = 1.0 / L[i, i];
            for (int j = 0; j < i; j++)
            {
                double t = 0;
                for (int k = j; k < i; k++) t -= L[i, k] * X[k, j];
                X[i, j] = t / L[i, i];
            }
        }

        // Â = X·A·Xᵀ.
        var t1 = new double[q, q];
        var A2 = new double[q, q];
        for (int i = 0; i < q; i++)
            for (int j = 0; j < q; j++)
            {
                double s = 0;
                for (int k = 0; k < q; k++) s += X[i, k] * A[k, j];
                t1[i, j] = s;
            }
        for (int i = 0; i < q; i++)
            for (int j = 0; j < q; j++)
            {
                double s = 0;
                for (int k = 0; k < q; k++) s += t1[i, k] * X[j, k];
                A2[i, j] = s;
            }
        // Averaging each off-diagonal pair removes rounding asymmetry, so Jacobi works on an
        // exactly symmetric matrix.
        for (int i = 0; i < q; i++)
            for (int j = i + 1; j < q; j++)
            {
                double s = (A2[i, j] + A2[j, i]) / 2;
                A2[i, j] = A2[j, i] = s;
            }

        Jacobi(A2, out mu, out var V);

        // Q = Xᵀ·V: column j is the eigenvector of the j-th eigenvalue.
        Q = new double[q, q];
        for (int i = 0; i < q; i++)
            for (int j = 0; j < q; j++)
            {
                double s = 0;
                for (int k = 0; k < q; k++) s += X[k, i] * V[k, j];
                Q[i, j] = s;
            }
    }

    /// <summary>Jacobi eigen-solution of a small symmetric matrix: A = V·diag(w)·Vᵀ.</summary>
    private static void Jacobi(double[,] A, out double[] w, out double[,] V)
    {
        int q = A.GetLength(0);
        var B = (double[,])A.Clone();
        V = new double[q, q];
        for (int i = 0; i < q; i++) V[i, i] = 1.0;

        const int maxSweeps = 100;
        for (int sweep = 0; sweep < maxSweeps; sweep++)
        {
            // ss is the sum of squares of the upper off-diagonal and dd of the diagonal. Sweeps
            // stop when ss ≤ 1e-30·dd, that is, off-diagonal size about 1e-15 of the diagonal, or
            // after 100 sweeps.
            double ss = 0, dd = 0;
            for (int p = 0; p < q; p++)
            {
                dd += B[p, p] * B[p, p];
                for (int r = p + 1; r < q; r++) ss += B[p, r] * B[p, r];
            }
            if (ss <= 1e-30 * Math.Max(dd, 1e-300)) break;

            for (int p = 0; p < q; p++)
                for (int r = p + 1; r < q; r++)
                {
                    // Skipping near-zero entries avoids dividing by zero in theta.
                    if (Math.Abs(B[p, r]) < 1e-300) continue;
                    double theta = (B[r, r] - B[p, p]) / (2 * B[p, r]);
                    // t is the smaller root of t² + 2θt − 1 = 0, the tangent of the rotation that
                    // zeroes B[p,r]. Math.Sign(0) is 0, so θ = 0 is set to t = 1, a 45° turn.
                    double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                    if (theta == 0) t = 1;
                    double c = 1 / Math.Sqrt(t * t + 1);
                    double s = t * c;

                    // The column update followed by the row update forms Jᵀ·B·J. V accumulates the
                    // same rotations, so its columns end as the eigenvectors.
                    for (int k = 0; k < q; k++)
                    {
                        double bp_ = B[k, p], br_ = B[k, r];
                        B[k, p] = c * bp_ - s * br_;
                        B[k, r] = s * bp_ + c * br_;
                    }
                    for (int k = 0; k < q; k++)
                    {
                        double bp_ = B[p, k], br_ = B[r, k];
                        B[p, k] = c * bp_ - s * br_;
                        B[r, k] = s * bp_ + c * br_;
                    }
                    for (int k = 0; k < q; k++)
                    {
                        double vp = V[k, p], vr = V[k, r];
                        V[k, p] = c * vp - s * vr;
                        V[k, r] = s * vp + c * vr;
                    }
                }
        }

        // The eigenvalues are the final diagonal, in the original index order and unsorted.
        w = new double[q];
        for (int i = 0; i < q; i++) w[i] = B[i, i];
    }
}
