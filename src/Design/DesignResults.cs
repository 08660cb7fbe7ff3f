/*
 * The outcome of a design run: the design analyses it was checked with (strength and service sets,
 * in memory or read through a result store once the design is saved or opened), the member, area,
 * punching, base plate and connection designs, and the run's method, notes, warnings and the
 * figures that decide the stability method. What the analysis was built from is remembered, so a
 * later re-check can tell whether the sets still hold. A subset narrows the results to a selection
 * for a report and shares the analyses of the whole design.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>The design of a model: its analyses and code checks.</summary>
public sealed class DesignResults : IDisposable
{
    /// <summary>The strength (and ASD) analyses solved by the run.</summary>
    public List<AnalysisResult> Strength { get; } = new();
    /// <summary>The service analyses solved by the run.</summary>
    public List<AnalysisResult> Service { get; } = new();

    /// <summary>The store the sets are read from (null while they are in memory).</summary>
    public ResultStore? Store { get; private set; }
    /// <summary>The number of strength sets at the start of <see cref="Store"/>.</summary>
    private int _storeStrength;
    /// <summary>True for a subset, which reads its whole design's store and never closes it.</summary>
    private bool _borrowed;

    /// <summary>The strength sets: those in memory, else the store's.</summary>
    public IReadOnlyList<AnalysisResult> StrengthSets =>
        Store is { } s && Strength.Count == 0 ? s.Subset(i => i < _storeStrength) : Strength;
    /// <summary>The service sets: those in memory, else the store's.</summary>
    public IReadOnlyList<AnalysisResult> ServiceSets =>
        Store is { } s && Strength.Count == 0 ? s.Subset(i => i >= _storeStrength) : Service;

    public List<MemberDesign> Members { get; } = new();
    public List<AreaDesign> Areas { get; } = new();
    public List<PunchingCheck> Punching { get; } = new();
    public List<BasePlateDesign> BasePlates { get; } = new();
    public List<ConnectionDesign> Connections { get; } = new();
    public List<BraceConnectionDesign> BraceConnections { get; } = new();

    /// <summary>The analysis method of the strength sets.</summary>
    public AnalysisMethod Method { get; set; } = AnalysisMethod.FirstOrder;
    /// <summary>How the strength and service sets were analysed.</summary>
    public List<string> MethodNotes { get; } = new();
    public List<string> Warnings { get; } = new();
    /// <summary>The moment of the analyses.</summary>
    public DateTime Time { get; set; } = DateTime.Now;

    /// <summary>Largest second-order / first-order storey drift of the columns (0 when not found).</summary>
    public double DriftRatio { get; set; }
    /// <summary>The combination and storey of <see cref="DriftRatio"/>.</summary>
    public string? DriftRatioOf { get; set; }
    /// <summary>True when the Effective Length Method was used beyond its drift limit.</summary>
    public bool EffectiveLengthNotPermitted =>
        Method == AnalysisMethod.PDelta && DriftRatio > DesignEngine.EffectiveLengthDriftLimit;
    /// <summary>The first-order notional load ratio of the run (0 without one) and the drift it came from.</summary>
    public double FirstOrderNotional { get; set; }
    public double FirstOrderDrift { get; set; }

    /// <summary>Combinations not chosen for the design.</summary>
    public int LeftOutCombinations { get; set; }
    /// <summary>Analyses solved by the run.</summary>
    public int Solves { get; set; }
    /// <summary>Analyses taken over from the results of the analysis (F5).</summary>
    public int FromAnalysis { get; set; }

    /// <summary>The key of what the analysis was built from, and each member's section then.</summary>
    public string? AnalysisKey { get; set; }
    public Dictionary<int, string> AnalysedSections { get; } = new();
    public Dictionary<int, string> AnalysedSectionNames { get; } = new();
    /// <summary>Checked again with the last analyses (no solve).</summary>
    public bool Rechecked { get; set; }
    /// <summary>Members re-checked with another section than analysed.</summary>
    public List<Member> SectionChanged { get; } = new();
    /// <summary>Opened from a file checked with earlier design rules.</summary>
    public bool OldRules { get; set; }
    /// <summary>What a part of a design covers (null for the whole design).</summary>
    public string? Scope { get; set; }

    /// <summary>Reads the sets through <paramref name="store"/> from now on: the first
    /// <paramref name="strengthCount"/> are the strength sets, the rest the service sets.</summary>
    public void UseStore(ResultStore store, int strengthCount)
    {
        if (Store != null && !ReferenceEquals(Store, store) && !_borrowed) Store.Dispose();
        Store = store;
        _storeStrength = strengthCount;
        _borrowed = false;
    }

    /// <summary>Hands the store to another design; this one keeps only what is in memory.</summary>
    public ResultStore? ReleaseStore()
    {
        ResultStore? s = Store;
        Store = null;
        return s;
    }

    /// <summary>Closes the store (a temporary one is deleted).</summary>
    public void Dispose()
    {
        if (!_borrowed) Store?.Dispose();
        Store = null;
    }

    /// <summary>The design of a member (null when it has none).</summary>
    public MemberDesign? Of(Member m) => Members.Find(d => ReferenceEquals(d.Member, m));

    /// <summary>The design of the base plate at a node (null when it has none).</summary>
    public BasePlateDesign? BasePlateOf(Node? n) => n == null ? null : BasePlates.Find(b => ReferenceEquals(b.Node, n));

    /// <summary>The notes of each strength set, by its title, in the order of <see cref="StrengthSets"/>.</summary>
    public List<KeyValuePair<string, List<string>>> StrengthNotes()
    {
        var list = new List<KeyValuePair<string, List<string>>>();
        if (Store is { } s && Strength.Count == 0)
            // the index holds the notes: no set is read back for them
            for (int i = 0; i < _storeStrength && i < s.Count; i++)
                list.Add(new KeyValuePair<string, List<string>>(s.Title(i), new List<string>(s.Info(i).MethodNotes)));
        else
            foreach (AnalysisResult r in Strength)
                list.Add(new KeyValuePair<string, List<string>>(r.Title, new List<string>(r.MethodNotes)));
        return list;
    }

    /// <summary>The results of the given members and areas (with their connections, base plates
    /// and punching checks) as a part of this design; this design itself when nothing is given.</summary>
    public DesignResults Subset(HashSet<Member> members, HashSet<AreaElement> areas, string scope)
    {
        if (members.Count == 0 && areas.Count == 0) return this;
        var d = new DesignResults
        {
            Store = Store, _storeStrength = _storeStrength, _borrowed = true,
            Method = Method, Time = Time, DriftRatio = DriftRatio, DriftRatioOf = DriftRatioOf,
            FirstOrderNotional = FirstOrderNotional, FirstOrderDrift = FirstOrderDrift,
            LeftOutCombinations = LeftOutCombinations, Solves = Solves, FromAnalysis = FromAnalysis,
            AnalysisKey = AnalysisKey, Rechecked = Rechecked, OldRules = OldRules, Scope = scope
        };
        d.Strength.AddRange(Strength);
        d.Service.AddRange(Service);
        d.MethodNotes.AddRange(MethodNotes);
        d.Warnings.AddRange(Warnings);
        foreach (var e in AnalysedSections) d.AnalysedSections[e.Key] = e.Value;
        foreach (var e in AnalysedSectionNames) d.AnalysedSectionNames[e.Key] = e.Value;
        d.SectionChanged.AddRange(SectionChanged.FindAll(members.Contains));
        d.Members.AddRange(Members.FindAll(x => members.Contains(x.Member)));
        d.Areas.AddRange(Areas.FindAll(x => areas.Contains(x.Area)));
        d.Punching.AddRange(Punching.FindAll(x => (x.Slab != null && areas.Contains(x.Slab))
                                                 || (x.Column != null && members.Contains(x.Column))));
        d.BasePlates.AddRange(BasePlates.FindAll(x => x.Column != null && members.Contains(x.Column)));
        d.Connections.AddRange(Connections.FindAll(x => members.Contains(x.Beam)));
        d.BraceConnections.AddRange(BraceConnections.FindAll(x => x.Brace != null && members.Contains(x.Brace)));
        return d;
    }
}
