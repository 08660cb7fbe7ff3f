/*
 * Defines the settings an analysis runs with, the result object it fills, small internal records
 * for factored loads, node forces and freedom links, and the solver for the unrestrained part of
 * the global stiffness system. FreeDofSolver takes the free rows of an assembled SparseSym and
 * factorises them with BandedSolver, reusing a process-wide cache on the linear path. It folds
 * prescribed support displacements into the right-hand side and spreads the answer back into a
 * six-per-node displacement array. A failed pivot becomes an AnalysisException naming the node and
 * direction: buckling for second-order runs, a mechanism otherwise.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

// The per-member knobs: the two stiffness factors (EA, EI) applied on top of the plain elastic analysis
public sealed class MemberStiffnessFactors { public double EA { get; private set; } public double EI { get; private set; } public MemberStiffnessFactors(double ea, double ei) { EA = ea; EI = ei; } }
public sealed class AnalysisOptions
{
    public bool PDelta { get; set; }
    // use the consistent geometric stiffness
    public bool ConsistentGeometric { get; set; }
    public Dictionary<Member, MemberStiffnessFactors>? MemberFactors { get; set; }
    public bool KeepSystem { get; set; }                                   // keep the assembled global system
    public IReadOnlyDictionary<Member, List<double>>? ExtraCuts { get; set; }
    public int MinPieces { get; set; } = 1;      // a member is cut into at least this many pieces
    public double FactorEA { get; set; } = 1;
    public double FactorEI { get; set; } = 1;
    public double LoadScale { get; set; } = 1;
    // notional lateral loads per node in the X and Y directions
    public double NotionalX { get; set; }
    public double NotionalY { get; set; }
    public Dictionary<Node, Point3D>? ExtraNodalForces { get; set; }
    internal double[]? PresetU { get; set; }                                // seed for the nonlinear iteration
    internal int PresetIterations { get; set; }
    public string Label { get; set; } = "";                                 // the combination name
    /// <summary>
    /// A single shared default instance, also the initial AnalysisResult.Options. Setting its
    /// properties changes it for every holder, so Clone before editing.
    /// </summary>
    public static readonly AnalysisOptions FirstOrder = new();
    /// <summary>
    /// MemberwiseClone is shallow: the clone shares the MemberFactors, ExtraCuts and
    /// ExtraNodalForces dictionaries and the PresetU array with the original.
    /// </summary>
    public AnalysisOptions Clone() => (AnalysisOptions)MemberwiseClone();
}

// Output of an analysis: nodal reactions, nodal displacements and the frame members with their element results
public sealed class Reaction
{
    /// <summary>
    /// Six components in the order Fx, Fy, Fz, Mx, My, Mz. The constructor keeps the caller's array
    /// rather than copying it.
    /// </summary>
    public double[] R { get; private set; }
    public Reaction(double[] r) { R = r; }

    public double Fx => R[0];
    public double Fy => R[1];
    public double Fz => R[2];
    public double Mx => R[3];
    public double My => R[4];
    public double Mz => R[5];
    public Point3D Force => new(R[0], R[1], R[2]);
    public Point3D Moment => new(R[3], R[4], R[5]);
}

public sealed class NodeDisplacement
{
    /// <summary>
    /// Same layout as Reaction: Ux, Uy, Uz, Rx, Ry, Rz, with the caller's array kept as given.
    /// </summary>
    public double[] U { get; private set; }
    public NodeDisplacement(double[] u) { U = u; }
    public double Ux => U[0];
    public double Uy => U[1];
    public double Uz => U[2];
    public double Rx => U[3];
    public double Ry => U[4];
    public double Rz => U[5];
    public Point3D Translation => new(U[0], U[1], U[2]);
    public Point3D Rotation => new(U[3], U[4], U[5]);
}

// a member load with its factor
internal sealed class FactoredPointLoad { public double Pos; public MemberPointLoad Load; public double Factor; public FactoredPointLoad(double pos, MemberPointLoad load, double factor) { Pos = pos; Load = load; Factor = factor; } }
internal sealed class FactoredPatch { public DistributedPatch Patch; public double Factor; public FactoredPatch(DistributedPatch patch, double factor) { Patch = patch; Factor = factor; } }
/// <summary>
/// RotIndex starts equal to Index.
/// </summary>
internal sealed class NodeForce { public int Index; public int RotIndex; public Point3D F; public Point3D M; public NodeForce(int index, Point3D f, Point3D m) { Index = index; RotIndex = index; F = f; M = m; } }
internal sealed class DofLink
{
    public int A, B;
    public bool Rotation;
    public Point3D Dir;
    public double K;
    public DofLink(int a, int b, bool rotation, Point3D dir, double k) { A = a; B = b; Rotation = rotation; Dir = dir; K = k; }
}
internal sealed class AnalysisNodeAt
{
    public double Frac;
    public int Index, Rot;
    /// <summary>
    /// Rot starts equal to Index.
    /// </summary>
    public AnalysisNodeAt(double frac, int index) { Frac = frac; Index = index; Rot = index; }
}

public sealed class AnalysisResult
{
    internal SparseSym? KSystem;                                            // the assembled global stiffness, kept when Options.KeepSystem is set
    internal int[]? FreeDofList;
    internal double[]? SpringK;
    internal double[]? FSystem;
    // the method outcome
    public int Iterations { get; internal set; }
    public int Bandwidth { get; internal set; }
    public AnalysisMethod Method { get; set; } = AnalysisMethod.FirstOrder;
    public List<string> MethodNotes { get; } = new();          // what the method did and how it converged
    public DofConstraints? Constraints { get; internal set; }
    public int TensionPasses { get; internal set; }
    public List<Member> TensionOff { get; } = new();
    public List<Point3D> NodePositions { get; } = new();
    public EnvelopeData? Envelope { get; internal set; }
    public int FreeDofs { get; internal set; }
    /// <summary>
    /// Node k's six values sit at 6k to 6k + 5. The same k indexes NodeIndex values and
    /// NodePositions.
    /// </summary>
    public double[] U { get; internal set; } = Array.Empty<double>();          // 6n global displacements in model axes
    public Dictionary<Node, int> NodeIndex { get; } = new();                   // model node -> 6(index)
    public List<AnalysisElement> Elements { get; } = new();
    public List<ShellElement> Shells { get; } = new();
    public LoadSet? Loads { get; internal set; }
    /// <summary>
    /// A null or empty load-set name contributes nothing, so the title is then just TitleSuffix.
    /// </summary>
    public string Title => (Loads?.Name is { Length: > 0 } s ? s : "") + TitleSuffix;
    public AnalysisOptions Options { get; internal set; } = AnalysisOptions.FirstOrder;
    public string TitleSuffix { get; set; } = "";                              // e.g. "(after 3 tension-only iteration(s))"
    // spectrum terms: force, reaction and displacement are summed as absolute values of the factored term results
    public List<SpectrumTerm> Spectrum { get; } = new();

    public bool SpectrumOnly { get; set; }
    public List<string> Warnings { get; } = new();
    /// <summary>
    /// Each term adds |Factor| times its own result, dropping the factor's sign but keeping the
    /// result's. Factors 0.3 and −1 on results 10 and 4 give 3 + 4 = 7; an empty Spectrum gives 0.
    /// </summary>
    public double SpectrumForce(Member m, double t, int f) { double v = 0; foreach (var term in Spectrum) v += Math.Abs(term.Factor) * term.Result.Force(m, t, f, term.Direction); return v; }
    public double SpectrumReaction(Node n, int d) { double v = 0; foreach (var term in Spectrum) v += Math.Abs(term.Factor) * term.Result.Reaction(n, d, term.Direction); return v; }
    public double SpectrumDisplacement(Node n, int c) { double v = 0; foreach (var term in Spectrum) v += Math.Abs(term.Factor) * term.Result.Displacement(n, c, term.Direction); return v; }
    public Dictionary<Node, Reaction> Reactions { get; } = new();
    internal readonly List<DofLink> Links = new();
    public Point3D AppliedTotal { get; internal set; }                      // joint loads + fixed-end forces, global
    /// <summary>
    /// Sums only the force parts of the reactions, leaving out moments; no reactions give zero.
    /// </summary>
    public Point3D ReactionTotal
    {
        get { var s = Point3D.Zero; foreach (var r in Reactions.Values) s += r.Force; return s; }
    }

    public NodeDisplacement Displacement(Node n)
    {
        // The Dictionary indexer throws KeyNotFoundException for a node not in the analysis.
        int k = NodeIndex[n];
        // Copies the six values out, so the returned object does not alias U.
        var u = new double[6]; System.Array.Copy(U, 6 * k, u, 0, 6);
        return new NodeDisplacement(u);
    }

    // where node i has moved to, in model coordinates, scaled
    public Point3D DisplacedNode(int i, double scale) =>
        NodePositions[i] + new Point3D(U[6 * i], U[6 * i + 1], U[6 * i + 2]) * scale;
}

// Solves the free part of the global system and reports an unstable or buckling structure
internal sealed class FreeDofSolver
{
    private readonly AnalysisResult _res;
    private readonly int[] _free;
    /// <summary>
    /// _restrained and _presc are indexed by global freedom. _free lists the free global freedoms
    /// in the order of the reduced system's rows.
    /// </summary>
    private readonly bool[] _restrained;
    private readonly double[] _presc;
    private readonly bool _anyPresc;
    private readonly string _loadsName;
    private readonly Dictionary<int, Node> _nodeOfModel;                       // used to label a node in the error message
    private readonly Dictionary<int, Member> _internalOwner;
    /// <summary>
    /// Static, so shared by every solver in the process; every access goes through lock (Cache).
    /// </summary>
    private static readonly List<Cached> Cache = new();
    private sealed class Cached { public int[] Free; public int[][] Cols; public double[][] Vals; public BandedSolver Solver; }
    private const int CacheSize = 8;
    /// <summary>
    /// 256 MiB, measured with the same 8·n·(bandwidth + 1) estimate used when adding entries.
    /// </summary>
    private const long CacheBytes = 256L << 20;
    // drop every cached factorisation
    public static void ClearCache() { lock (Cache) Cache.Clear(); }
    public static int CachedCount { get { lock (Cache) return Cache.Count; } }

    // the factorised free-free system for this free set, reused from this process's small cache when its free set and stiffness entries are unchanged;
    // a hit moves to the front, and the cache keeps at most CacheSize entries within CacheBytes
    private BandedSolver Factorised(SparseSym K)
    {
        int n = _free.Length;
        // The cache key is each free row's full set of (column, value) pairs, including restrained
        // columns, so a change in those couplings also misses.
        var cols = new int[n][]; var vals = new double[n][];
        for (int i = 0; i < n; i++)
        {
            var rw = K.Rows[_free[i]]; var cl = new int[rw.Count]; var vl = new double[rw.Count]; int p = 0;
            foreach (var e in rw) { cl[p] = e.Key; vl[p] = e.Value; p++; }
            // Sorting columns together with their values makes the key independent of the row
            // dictionary's enumeration order.
            Array.Sort(cl, vl);
            cols[i] = cl; vals[i] = vl;
        }
        // Linear search; a hit moves to the front, so the list runs from most to least recently
        // used.
        lock (Cache) for (int c = 0; c < Cache.Count; c++) if (Same(Cache[c], cols, vals)) { var hit = Cache[c]; Cache.RemoveAt(c); Cache.Insert(0, hit); return hit.Solver; }
        // Factorisation runs outside the lock. Only factorisations without a failed pivot, and
        // whose estimate fits within CacheBytes, are cached.
        var solver = new BandedSolver(K, _free);
        // After inserting at the front, bytes are summed from the front, and everything from the
        // first entry at position CacheSize or past the byte limit is dropped. The newest entry is
        // always kept: eight 40 MiB entries reach 280 MiB at position 6, leaving six.
        if (solver.FailedAt < 0 && 8L * _free.Length * (solver.Bandwidth + 1) <= CacheBytes)
            // each entry keeps its own stiffness key and its own factorisation (a memory estimate in doubles bounds the bytes held)
            lock (Cache) { Cache.Insert(0, new Cached { Free = (int[])_free.Clone(), Cols = cols, Vals = vals, Solver = solver }); long bytes = 0; for (int c = 0; c < Cache.Count; c++) { bytes += 8L * Cache[c].Free.Length * (Cache[c].Solver.Bandwidth + 1); if (c > 0 && (c >= CacheSize || bytes > CacheBytes)) { Cache.RemoveRange(c, Cache.Count - c); break; } } }
        return solver;
    }
    private bool Same(Cached c, int[][] cols, double[][] vals)
    {
        // Values are compared by exact equality, so any change is a miss, and a NaN entry never
        // matches.
        if (c.Free.Length != _free.Length) return false;
        for (int i = 0; i < _free.Length; i++) { if (c.Free[i] != _free[i] || c.Cols[i].Length != cols[i].Length) return false; for (int j = 0; j < cols[i].Length; j++) if (c.Cols[i][j] != cols[i][j] || c.Vals[i][j] != vals[i][j]) return false; }
        return true;
    }

    /// <summary>
    /// _anyPresc is true only when some prescribed value is nonzero, which lets SolveWith skip the
    /// prescribed-displacement correction otherwise.
    /// </summary>
    public FreeDofSolver(AnalysisResult res, int[] free, bool[] restrained, double[] presc, string loadsName, Dictionary<int, Node> nodeOfModel, Dictionary<int, Member> internalOwner)
    { _res = res; _free = free; _restrained = restrained; _presc = presc; _loadsName = loadsName; _nodeOfModel = nodeOfModel; _internalOwner = internalOwner; foreach (double v in presc) if (v != 0) { _anyPresc = true; break; } }

    // solve in global space and spread the result over the 6n array (restrained values back too)
    public double[] Solve(SparseSym KK, double[] FF, bool secondOrder)
    {
        // With no free freedoms nothing is factorised, and the result is a copy of the prescribed
        // values.
        if (_free.Length == 0) return (double[])_presc.Clone();
        return SolveWith(Factor(KK, secondOrder), KK, FF);
    }

    // solve with a factorisation already in hand
    public double[] SolveWith(BandedSolver solver, SparseSym KK, double[] FF)
    {
        // Starting from a copy of _presc leaves restrained entries at their prescribed values;
        // only free entries are overwritten below.
        var u = (double[])_presc.Clone();
        if (_free.Length == 0) return u;
        int n = _free.Length;
        var rhs = new double[n];
        for (int i = 0; i < n; i++)
        {
            // Moves known displacements to the right side: F = 50 with a coupling of 2000 to a
            // restrained freedom prescribed 0.01 gives 50 − 20 = 30.
            double v = FF[_free[i]];
            if (_anyPresc)
                foreach (var e in KK.Rows[_free[i]])            // prescribed displacements at restrained freedoms
                    if (_restrained[e.Key] && _presc[e.Key] != 0) v -= e.Value * _presc[e.Key];
            rhs[i] = v;
        }
        var d = solver.Solve(rhs);
        for (int i = 0; i < n; i++) u[_free[i]] = d[i];
        return u;
    }

    // one further free-free solve against a converged state (never factored again)
    public double[] Correct(BandedSolver solver, SparseSym KK, double[] FF, double[] u)
    {
        // One refinement step. f holds u on free freedoms and the prescribed values elsewhere, so
        // the caller's u is left unchanged.
        var f = (double[])_presc.Clone();
        int n = _free.Length;
        if (n == 0) return f;
        for (int i = 0; i < n; i++) f[_free[i]] = u[_free[i]];
        var rhs = new double[n];
        // RowDot over the whole row includes restrained columns, so the residual already accounts
        // for prescribed displacements.
        for (int i = 0; i < n; i++) rhs[i] = FF[_free[i]] - KK.RowDot(_free[i], f);
        var d = solver.Solve(rhs);
        for (int i = 0; i < n; i++) f[_free[i]] += d[i];
        return f;
    }

    // the free-free factorisation: second-order paths factorise afresh, the linear path goes through the cache; a failed pivot is reported as buckling or a mechanism
    public BandedSolver Factor(SparseSym KK, bool secondOrder)
    {
        // Second-order factorisations are built fresh each call and never enter the cache.
        var solver = secondOrder ? new BandedSolver(KK, _free) : Factorised(KK);
        if (solver.FailedAt >= 0)
        {
            // FailedAt indexes _free, and dividing the global freedom by 6 gives the internal node
            // index used in the label.
            int dof = _free[solver.FailedAt];
            string atN = FrameSolver.NodeLabel(dof / 6, _nodeOfModel, _internalOwner);
            // The same failed pivot is worded as buckling on the second-order path and as a
            // mechanism on the linear path.
            if (secondOrder)
                throw new AnalysisException($"Second-order analysis of {_loadsName}: the structure buckles – the axial forces exceed its elastic buckling load " +
                                              $"(it loses stiffness against {FrameSolver.DofName(dof)} at {atN}). Stiffen or brace the frame, or check the loads.");
            throw new AnalysisException($"The structure is unstable (a mechanism): it cannot resist {FrameSolver.DofName(dof)} at {atN}. " +
                                          "Check the supports (in 3D a structure needs restraint in all six directions), the member releases (too many hinges or torsion releases?) and that members are connected at shared nodes.");
        }
        // Bandwidth is recorded only after a successful factorisation and reflects the most recent
        // one.
        _res.Bandwidth = solver.Bandwidth;
        return solver;
    }
}
