/*
 * Collects what an import adapter reports while it runs (counts per item type, distinct warnings
 * and per-kind skip tallies) and joins them into one summary line.
 */
namespace SOLLAVIK.Frame3D.IO;

/// <summary>What an import produced: counts of the items that came in, warnings, and the items that were skipped.</summary>
public sealed class ExchangeResult
{
    public string Program = "";
    public int Nodes, Members, Areas, Openings, Supports, Sections, Materials, LoadCases, Combinations, Loads;
    public List<string> Warnings { get; } = new();
    /// <summary>Items that could not be turned into a model object, counted by what they were.</summary>
    public Dictionary<string, int> Skipped { get; } = new();

    /// <summary>
    /// Adds n to that kind's tally, starting it at n; Skip("beam", 2) then Skip("beam") leaves 3.
    /// </summary>
    public void Skip(string what, int n = 1) => Skipped[what] = Skipped.TryGetValue(what, out var c) ? c + n : n;
    /// <summary>
    /// Exact duplicates are dropped, and only the first 40 distinct warnings are kept.
    /// </summary>
    public void Warn(string w) { if (!Warnings.Contains(w) && Warnings.Count < 40) Warnings.Add(w); }

    /// <summary>One-line summary by item type.</summary>
    public string Summary
    {
        get
        {
            var parts = new List<string>();
            foreach (var kv in Skipped) parts.Add($"{kv.Key} ({kv.Value})");
            // Openings appear only when nonzero, and skipped kinds are appended as, for example,
            // "; not taken over: beam (3)".
            return $"{Nodes} nodes, {Members} members, {Areas} areas"
                + (Openings > 0 ? $", {Openings} openings" : "")
                + $", {Supports} supports, {Sections} sections, {Materials} materials, {LoadCases} load cases, {Combinations} combinations, {Loads} loads"
                + (parts.Count > 0 ? "; not taken over: " + string.Join(", ", parts) : "");
        }
    }
}
