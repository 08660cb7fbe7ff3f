/*
 * Holds a response-spectrum study's modes, their correlation matrix and the modal coefficients of
 * each spectrum direction, and turns per-mode values into design values. Force, Reaction,
 * ShellForce and Displacement each pass CaseValue one reader for a quantity in mode i and one for
 * the torsion analysis. CaseValue applies the coefficients, the CQC, the 30% orthogonal share and
 * the torsion term. DeformedShape builds on Displacement and caches its result for each direction.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>One spectrum result taken in one direction with a factor.</summary>
public sealed class SpectrumTerm
{
    public SpectrumResult Result;
    public SpectrumDirection Direction;
    public double Factor;
}

/// <summary>
/// The result of a modal response-spectrum study: the modes, the modal correlation and
/// coefficients, and the combined responses.
///
/// A combined response is the CQC of the modal contributions of its own spectrum direction, plus
/// 30% of the orthogonal direction's when the settings ask for it, plus the accidental-torsion
/// analysis of that direction scaled by its spectral factor.
/// </summary>
public sealed class SpectrumResult
{
    public List<EigenMode> Modes { get; } = new List<EigenMode>();
    public SeismicSettings Settings { get; internal set; }
    public double Mass { get; internal set; }
    public double W => Mass * EigenAnalysis.G;       // seismic weight, kN (Mass in t)
    public int ModesAsked { get; internal set; }
    public double MaxDriftRatio { get; internal set; }
    public double MaxTheta { get; internal set; }

    // Base shears and factors: [0] = X spectrum, [1] = Y spectrum.
    public double[] Vt { get; } = new double[2];  // CQC base shear
    public double[] V { get; } = new double[2];
    public double[] Scale { get; } = new double[2];
    public double[] DriftScale { get; } = new double[2];
    public List<StoryRow> Stories { get; } = new List<StoryRow>();
    public string Report { get; internal set; } = "";

    /// <summary>Per-mode element maps, member → analysis elements.</summary>
    internal List<Dictionary<Member, List<AnalysisElement>>> ElementMaps = new List<Dictionary<Member, List<AnalysisElement>>>();
    /// <summary>Per-mode reactions (global, constrained DOFs).</summary>
    internal List<double[]> ModeReactions = new List<double[]>();

    /// <summary>Model the spectrum was run on.</summary>
    internal DrawingModel Model;

    internal double[] Omega;

    /// <summary>Accidental-torsion analyses: [0] for the X direction, [1] for Y.</summary>
    public AnalysisResult[] Torsion { get; } = new AnalysisResult[2];
    /// <summary>
    /// TorsionMaps[d] pairs with Torsion[d] and is handed to the torsion readers alongside it.
    /// </summary>
    internal Dictionary<Member, List<AnalysisElement>>[] TorsionMaps = new Dictionary<Member, List<AnalysisElement>>[2];
    /// <summary>Spectral acceleration factors actually used: [0] = X: Ax, [1] = Y: Ay.</summary>
    public double[] Amp { get; } = new double[] { 1, 1 };

    /// <summary>CQC of signed modal contributions.</summary>
    internal double Cqc(double[] half)
    {
        // Sums ρij·ai·aj over all mode pairs: two modes of 3 and 4 with ρ 1 on the diagonal and 0
        // elsewhere give √25 = 5. Rows with a zero term add nothing and are skipped, and a
        // negative sum is clamped to zero before the root.
        double total = 0;
        int n = half.Length;
        for (int i = 0; i < n; i++)
        {
            if (half[i] == 0) continue;
            for (int j = 0; j < n; j++)
                total += Rho[i, j] * half[i] * half[j];
        }
        return Math.Sqrt(Math.Max(0, total));
    }

    /// <summary>
    /// Indexed by mode on both axes, so it must cover every mode passed to Cqc.
    /// </summary>
    internal double[,] Rho;
    internal Dictionary<Node, int> NodeIndex;   // node → index in the reaction arrays
    /// <summary>Modal coefficients per spectrum direction, for forces and for displacements.</summary>
    internal double[,] ForceCoef;               // [spectrum direction, mode]
    internal double[,] DispCoef;                // [spectrum direction, mode]
    private readonly Dictionary<SpectrumDirection, AnalysisResult> _shapes = new Dictionary<SpectrumDirection, AnalysisResult>();

    /// <summary>The deformed shape the spectrum produced for one direction of the earthquake:
    /// the mode with the largest mass ratio in that direction, scaled so that its displacement at
    /// the node of largest combined displacement equals the combined one. The structure is analysed
    /// under no load and the scaled shape is applied to it.</summary>
    public AnalysisResult DeformedShape(SpectrumDirection dir)
    {
        // One shape is built per direction and the cached object is returned on later calls.
        if (_shapes.TryGetValue(dir, out var cached)) return cached;
        int d = dir == SpectrumDirection.X ? 0 : 1;
        // The strict comparison keeps the earliest mode when mass ratios tie.
        int pick = 0;
        for (int k = 1; k < Modes.Count; k++)
            if ((d == 0 ? Modes[k].MassRatioX : Modes[k].MassRatioY) > (d == 0 ? Modes[pick].MassRatioX : Modes[pick].MassRatioY)) pick = k;
        var mode = Modes[pick];
        double best = 0, factor = 0;
        // The scale comes from the node with the largest combined displacement in the earthquake
        // direction among those where the mode moves more than 1e-9: combined 0.05 and mode value
        // −0.02 give a factor of 2.5. If no node qualifies, the factor stays 0 and the shape is
        // flat.
        foreach (var end in Model.Nodes)
        {
            if (!mode.Shape.NodeIndex.ContainsKey(end)) continue;
            double combined = Displacement(end, d, dir);
            double own = mode.Shape.Displacement(end).U[d];
            if (combined > best && Math.Abs(own) > 1e-9) { best = combined; factor = combined / Math.Abs(own); }
        }

        var empty = new AnalysisOptions { LoadScale = 0, MinPieces = 1 };
        var result = FrameSolver.Run(Model, new LoadSet { Name = "" }, empty);
        var u = new double[mode.Shape.U.Length];
        for (int i = 0; i < u.Length; i++) u[i] = mode.Shape.U[i] * factor;
        // The scaled vector is applied only when its length matches the new run's DOF count;
        // otherwise the result keeps the no-load state.
        if (u.Length == result.U.Length)
        {
            FrameSolver.ApplyDisplacements(result, u);
            foreach (var shell in result.Shells) shell.Recover(u);   // its own strains, for its contours
            ShellElement.AverageToNodes(result.Shells);
        }
        result.Loads = new LoadSet { Name = $"E{dir}: shape of mode {mode.Number} scaled to the CQC displacement" };
        _shapes[dir] = result;
        return result;
    }

    /// <summary>
    /// No torsion reader is passed, so the value is the modal combination without the
    /// accidental-torsion term.
    /// </summary>
    internal double ModalDisplacement(Node n, int c, SpectrumDirection dir)
        => CaseValue(dir, i => Modes[i].Shape.Displacement(n).U[c], false);

    /// <summary>Combined design force F for one direction of the earthquake at one point of one
    /// member: CQC of the modal values, plus 30% of the orthogonal spectrum's when the settings ask
    /// for it, plus the accidental-torsion analysis. Never negative.</summary>
    public double Force(Member m, double t, int f, SpectrumDirection dir)
        => CaseValue(dir, i => { var p = Envelope.Locate(ElementMaps[i], m, t, false, false);
          // Locate finds the element and position for parameter t in each mode's map; a point it
          // cannot place reads as 0.
          return p.Element != null ? p.Element.Force((EndForce)f, p.X) : 0; }, true,
          (tr, map) => { var p = Envelope.Locate(map, m, t, false, false); return p.Element != null ? p.Element.Force((EndForce)f, p.X) : 0; });

    /// <summary>Combined value for one direction of the earthquake from the per-mode values of one
    /// quantity. If a torsion reader is supplied and that direction has a torsion analysis, its
    /// value, scaled by the spectral factor (and by ρ for forces), is added.</summary>
    private double CaseValue(SpectrumDirection dir, Func<int, double> shapeValue, bool forces,
        Func<AnalysisResult, Dictionary<Member, List<AnalysisElement>>, double> torsion = null)
    {
        int n = Modes.Count;
        var a = new double[n];
        // a[i] is the raw value in mode i. The coefficients of each spectrum direction scale it
        // before the CQC, and forces and displacements use separate coefficient tables.
        for (int i = 0; i < n; i++) a[i] = shapeValue(i);
        var coef = forces ? ForceCoef : DispCoef;
        var coefX = new double[n];
        var coefY = new double[n];
        for (int i = 0; i < n; i++) { coefX[i] = coef[0, i] * a[i]; coefY[i] = coef[1, i] * a[i]; }
        double fromX = Cqc(coefX);
        double fromY = Cqc(coefY);
        double main = dir == SpectrumDirection.X ? fromX : fromY;
        double ortho = dir == SpectrumDirection.X ? fromY : fromX;
        // Main 10 and orthogonal 4 give 10 + 0.3·4 = 11.2 when Settings.Orthogonal is set, and 10
        // otherwise.
        double s = main + (Settings.Orthogonal ? 0.3 * ortho : 0);
        int d = dir == SpectrumDirection.X ? 0 : 1;
        if (torsion != null && Torsion[d] != null)
            s += Math.Abs(torsion(Torsion[d], TorsionMaps[d])) * Amp[d] * (forces ? Settings.Rho : 1);
        return s;
    }

    /// <summary>Design reaction of one supported node.</summary>
    public double Reaction(Node n, int d, SpectrumDirection dir)
    {
        // A node missing from NodeIndex gives 0; reaction arrays hold six entries per node, and d
        // picks one of them.
        if (!NodeIndex.TryGetValue(n, out int k)) return 0;
        return CaseValue(dir, i => ModeReactions[i][6 * k + d], true,
                         (tr, map) => tr.Reactions.TryGetValue(n, out var rc) ? rc.R[d] : 0);
    }

    /// <summary>Combined section force k of shell s, at one corner or, for a negative corner,
    /// the element's own value.</summary>
    public double ShellForce(int s, int k, int corner, SpectrumDirection dir)
        => CaseValue(dir, i => { var list = Modes[i].Shape.Shells; if (s >= list.Count) return 0;
                // A shell index beyond a mode's shell list reads as 0, and a negative corner takes
                // the element's own Forces instead of a corner's NodeForces.
                var sh = list[s]; return corner < 0 ? sh.Forces[k] : sh.NodeForces[corner][k]; }, true,
                        (tr, map) => { if (s >= tr.Shells.Count) return 0; var sh = tr.Shells[s];
                            return corner < 0 ? sh.Forces[k] : sh.NodeForces[corner][k]; });

    /// <summary>Combined design displacement of one node.</summary>
    public double Displacement(Node n, int c, SpectrumDirection dir)
        => CaseValue(dir, i => Modes[i].Shape.Displacement(n).U[c], false,
                     (tr, map) => tr.NodeIndex.ContainsKey(n) ? tr.Displacement(n).U[c] : 0);
}

/// <summary>One storey row of the seismic study.</summary>
public sealed class StoryRow
{
    public double Z;
    public double Hsx;          // storey height
    public int Direction;
    public double Drift, Px, Vx, Theta, LevelForce;
    public double Width;
    public double Mta;
    public bool Rigid;
    public double TorsionRatio;
    public double Ax = 1;
}
