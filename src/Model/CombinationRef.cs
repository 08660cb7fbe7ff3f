/*
 * Defines load combinations as lists of (case id, factor) terms and turns them into text or into
 * per-case factor tables. Terms point at load cases only by id, so FactorOf, Formula and SumByCase
 * all resolve or sum by that id, and one id may appear in several terms. LoadSet wraps either one
 * case, with factor 1, or one combination, with its summed factors, behind the same shape.
 * LoadCaseCursor keeps the selected combination as a bare id.
 */
namespace SOLLAVIK.Frame3D.Model;

/// <summary>One term of a combination: a load case and its factor.</summary>
public sealed class CombinationTerm
{
    public int CaseId { get; set; }
    public double Factor { get; set; }

    public CombinationTerm() { }
    public CombinationTerm(int caseId, double factor) { CaseId = caseId; Factor = factor; }
}

/// <summary>
/// A load combination: a named, typed sum of factored load cases.
/// </summary>
public sealed class LoadCombination
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public CombinationType Type { get; set; } = CombinationType.Strength;
    public List<CombinationTerm> Terms { get; set; } = new();

    /// <summary>Whether this combination is a DESIGN combination.</summary>
    public bool UseInDesign { get; set; } = true;

    /// <summary><b>Time effect</b> of the combination.</summary>
    public double TimeEffect { get; set; }


    /// <summary>Combination factor for one load case (0 if it doesn’t appear).</summary>
    public double FactorOf(int caseId)
    {
        double f = 0.0;
        // Every term with the id is added, so terms (1, 1.2) and (1, 0.4) give 1.6 for case 1.
        foreach (var t in Terms) if (t.CaseId == caseId) f += t.Factor;
        return f;
    }

    /// <summary>Display caption: "Name = formula" unless the name already contains “:”.</summary>
    public string Label(IReadOnlyList<LoadCase> cases)
        => Name.Contains(':') ? Name : Name + "  =  " + Formula(cases);

    /// <summary>“1.35 D + 1.5 L”-style formula; names resolved through <paramref name="cases"/>.</summary>
    public string Formula(IReadOnlyList<LoadCase> cases)
    {
        var parts = new List<string>();
        foreach (var t in Terms)
        {
            // Zero-factor terms are left out of the text, so a combination made only of them
            // prints (empty).
            if (t.Factor == 0) continue;
            LoadCase? lc = null;
            foreach (var x in cases) if (x.Id == t.CaseId) { lc = x; break; }
            // A term whose id matches no case prints as # followed by the id, for example #7.
            string nm   = lc != null ? lc.Name : "#" + t.CaseId;
            string mag  = Math.Abs(t.Factor).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            // A negative term always gets a minus sign, even when first, and a positive one gets a
            // plus only after an earlier part. Terms D 1.35, L 1.5 and W -1 give "1.35 D + 1.5 L −
            // W", because a magnitude of 1 is not printed.
            string sign = t.Factor < 0 ? "− " : parts.Count > 0 ? "+ " : "";
            parts.Add(sign + (mag == "1" ? "" : mag + " ") + nm);
        }
        return parts.Count == 0 ? "(empty)" : string.Join(" ", parts);
    }

    /// <summary>Deep copy of the combination and its terms.</summary>
    public LoadCombination Clone()
    {
        var c = (LoadCombination)MemberwiseClone();
        // The terms are rebuilt as new objects, so editing the copy's terms never changes the
        // original's.
        c.Terms = new List<CombinationTerm>();
        foreach (var t in Terms) c.Terms.Add(new CombinationTerm(t.CaseId, t.Factor));
        return c;
    }
}



/// <summary>
/// The <b>single load‑combination selection</b> the UI shows, held as an identifier.
/// </summary>
public sealed class LoadCaseCursor
{
    /// <summary>The selected load‑combination identifier.</summary>
    public int ActiveId { get; set; } = 1;

    /// <summary>
    /// One static instance shared inside the assembly, starting with ActiveId 1.
    /// </summary>
    internal static readonly LoadCaseCursor Default = new();
}

/// <summary>A load case or a combination, resolved to factors per case id.</summary>
public sealed class LoadSet
{
    public string Name { get; set; } = "";
    public LoadCombination? Combination { get; set; }
    public LoadCase? Case { get; set; }
    public Dictionary<int, double> Factors { get; set; } = new();

    public static LoadSet ForCase(LoadCase c)
        => new LoadSet { Name = c.Name, Case = c, Factors = new Dictionary<int, double> { [c.Id] = 1.0 } };

    public static LoadSet ForCombination(LoadCombination c)
        => new LoadSet { Name = c.Name, Combination = c, Factors = SumByCase(c) };

    /// <summary>Factors summed per case id (a case may appear in several terms).</summary>
    internal static Dictionary<int, double> SumByCase(LoadCombination c)
    {
        var f = new Dictionary<int, double>();
        foreach (var t in c.Terms)
        {
            // Repeated ids are summed: (1, 1.2), (1, 0.4) and (2, 1.6) give {1: 1.6, 2: 1.6}. A
            // zero factor still gets an entry.
            if (f.TryGetValue(t.CaseId, out var v)) f[t.CaseId] = v + t.Factor;
            else f[t.CaseId] = t.Factor;
        }
        return f;
    }
}
