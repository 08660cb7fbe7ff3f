/*
 * Holds the envelope of several solved load runs. Per element it keeps six quantities at stations
 * along it, each with its governing maximum and minimum and the index into Sources of the run that
 * set it, plus extreme reactions and displacements per node. Build passes every run to
 * EnvelopeBuilder in list order and returns its finished result. ElementsByMember groups a
 * result's elements by source member, ordered by start position T0, and Locate uses that map to
 * find which piece of a member covers a point t and where along that piece.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>Per-element force envelopes: the largest/smallest value of each quantity over the
/// chosen load runs, with the run that governs it.</summary>
public sealed class EnvelopeElement
{
    /// <summary>The analysis element the envelope refers to.</summary>
    public AnalysisElement Element = null!;

    /// <summary>Station positions along the element.</summary>
    public double[] X = Array.Empty<double>();

    /// <summary>Governing maximum per quantity (in <see cref="EndForce"/> order) and station.</summary>
    public double[,] Max = new double[6, 0];

    /// <summary>Governing minimum per quantity and station, same order as <see cref="Max"/>.</summary>
    public double[,] Min = new double[6, 0];

    /// <summary>Index of the load run that governs each maximum.</summary>
    public int[,] MaxAt = new int[6, 0];

    /// <summary>Index of the load run that governs each minimum.</summary>
    public int[,] MinAt = new int[6, 0];

    /// <summary>The governing maximum of one quantity at one station.</summary>
    public double MaxOf(EndForce f, int k) => Max[(int)f, k];

    /// <summary>The governing minimum of one quantity at one station.</summary>
    public double MinOf(EndForce f, int k) => Min[(int)f, k];
}

/// <summary>Extreme reactions of one support node over the chosen load runs.</summary>
public sealed class ReactionRange
{
    /// <summary>Largest reaction per DOF over the load runs.</summary>
    public double[] Max = new double[6];

    /// <summary>Smallest reaction per DOF, same order as <see cref="Max"/>.</summary>
    public double[] Min = new double[6];
}

/// <summary>Extreme displacements of one node over the chosen load runs.</summary>
public sealed class DisplacementRange
{
    /// <summary>Largest displacement (X, Y, Z) over the load runs.</summary>
    public double[] Max = new double[3];

    /// <summary>Smallest displacement over the load runs.</summary>
    public double[] Min = new double[3];
}

/// <summary>
/// Envelope of the end forces, reactions and displacements over a set of solved load runs.
/// </summary>
public sealed class EnvelopeData
{
    /// <summary>Names of the load runs the envelope covers (the *MaxAt/*MinAt indices point into it).</summary>
    public List<string> Sources { get; } = new();

    /// <summary>Per-element envelopes.</summary>
    public List<EnvelopeElement> Elements { get; } = new();

    /// <summary>Extreme reactions per support node.</summary>
    public Dictionary<Node, ReactionRange> Reactions { get; } = new();

    /// <summary>Extreme displacements per node.</summary>
    public Dictionary<Node, DisplacementRange> Displacements { get; } = new();
}

/// <summary>
/// Builds the envelope over several solved load runs, and locates points of a member on its
/// analysis elements.
/// </summary>
public static class Envelope
{
    /// <summary>Number of stations per element.</summary>
    public const int Stations = 21;

    /// <summary>
    /// Envelope of the given runs; null when there are none.
    /// </summary>
    public static AnalysisResult Build(IReadOnlyList<AnalysisResult> results, string title)
    {
        // An empty list returns null, so callers must check before using the result.
        if (results.Count == 0) return null!;
        var builder = new EnvelopeBuilder(title);
        foreach (var result in results)
            builder.Add(result, false);
        return builder.Finish();
    }

    /// <summary>
    /// Gives an array of Stations (21) copies of v.
    /// </summary>
    private static double[] Fill(double v)
    {
        var a = new double[Stations];
        for (int i = 0; i < a.Length; i++) a[i] = v;
        return a;
    }

    /// <summary>The source members' elements, by member, sorted by their start position
    /// along the member.</summary>
    internal static Dictionary<Member, List<AnalysisElement>> ElementsByMember(AnalysisResult r)
    {
        var map = new Dictionary<Member, List<AnalysisElement>>();
        foreach (var e in r.Elements)
        {
            if (!map.TryGetValue(e.Source, out var list))
            {
                list = new List<AnalysisElement>();
                map[e.Source] = list;
            }
            list.Add(e);
        }
        // The stable sort puts each member's pieces in order along it. Pieces with equal T0 keep
        // their element order, which Locate relies on when scanning.
        foreach (var list in map.Values) list.StableSort(CompareStart);
        return map;
    }

    private static int CompareStart(AnalysisElement a, AnalysisElement b) => a.T0.CompareTo(b.T0);

    /// <summary>
    /// The element (piece) of a member covering the point <paramref name="t"/>, with the
    /// position on it along the element.  <paramref name="atStart"/> picks the piece that
    /// starts at the point when it sits on a join; otherwise the piece that ends at or passes
    /// the point.
    /// </summary>
    internal static ElementPoint Locate(Dictionary<Member, List<AnalysisElement>> map, Member m, double t, bool atStart, bool atEnd)
    {
        // A member without elements gives a point with a null element at 0.
        if (!map.TryGetValue(m, out var list) || list.Count == 0) return new ElementPoint(null, 0);
        AnalysisElement pick = null!;
        foreach (var e in list)
        {
            // Example, pieces [0, 0.5] and [0.5, 1] with t = 0.5: atStart takes the second piece
            // (T0 ≤ t < T1), otherwise the first (T0 < t ≤ T1). Both comparisons allow 1e-9 of
            // slack.
            bool inHere = atStart
                ? e.T0 <= t + 1e-9 && e.T1 > t + 1e-9          // start of its piece: e starts here
                : e.T0 < t - 1e-9 && e.T1 >= t - 1e-9;         // end or anywhere: e ends (or passes) here
            if (inHere) { pick = e; break; }
        }
        // This inclusive pass catches points the first test misses, such as t = 0 when atStart is
        // false, since that test needs T0 < t.
        if (pick == null)
            foreach (var e in list)
                if (e.T0 <= t + 1e-9 && e.T1 >= t - 1e-9) { pick = e; break; }
        // A t before the first start takes the first piece; any other leftover takes the last.
        if (pick == null)                       // outside all pieces: the nearer end piece
            pick = t <= list[0].T0 ? list[0] : list[list.Count - 1];
        double span = pick.T1 - pick.T0;
        // Example: a piece with T0 = 0.5, T1 = 1 and L = 2.5 at t = 0.8 gives 0.6·2.5 = 1.5. The
        // fraction is clamped to 0..1, and a zero-length span gives 0.
        double x = span > 0 ? Math.Clamp((t - pick.T0) / span, 0, 1) * pick.L : 0;
        return new ElementPoint(pick, x);
    }
}

/// <summary>A point on an element: which element, and the position on it (0..element length).</summary>
internal sealed class ElementPoint
{
    /// <summary>The element the point lies on (null when the member has no elements).</summary>
    public AnalysisElement Element;

    /// <summary>Position along that element (0 at its I end, its length at its J end).</summary>
    public double X;

    /// <summary>Binds the element and the position.</summary>
    public ElementPoint(AnalysisElement element, double x) { Element = element; X = x; }
}
