/*
 * Options, per-group results and the working state for sizing member groups to a target
 * demand/capacity ratio. The file also holds a cache of trial sections. TrialSections hands out
 * one Section per shape name and material. It reuses a matching table section already in the
 * model, or else creates one with the next free Id and adds it to the model. Every section it
 * creates is listed in Added.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Options of the automatic sizing of member groups.
/// </summary>
public sealed class AutoSizeOptions
{
    /// <summary>The family the lighter shape must belong to.</summary>
    public string? Family;

    /// <summary>The ratio every group is sized for.</summary>
    public double TargetRatio = 1.0;

    /// <summary>How many sizing passes may run.</summary>
    public int MaxIterations = 12;
}

public sealed class AutoSizeGroup
{
    /// <summary>
    /// The members sized together as one group.
    /// </summary>
    public List<Member> Members = new();
    /// <summary>The shape family of the group.</summary>
    public string Family = "";
    /// <summary>The shape the group had before the pass.</summary>
    public string Before = "";
    /// <summary>The shape the group ends the pass with.</summary>
    public string After = "";
    /// <summary>The checked demand/capacity ratio of the group.</summary>
    public double Ratio;
    /// <summary>
    /// Text naming the check that set Ratio.
    /// </summary>
    public string Governing = "";
    /// <summary>Whether the group meets the target.</summary>
    public bool Passes;
    /// <summary>Why the group was left as it is.</summary>
    public string? Skipped;
    public string Name = "";
}

public sealed class AutoSizeResult
{
    public List<AutoSizeGroup> Groups { get; private set; }
    /// <summary>The plain-text summary of the pass.</summary>
    public string Report { get; private set; }

    public AutoSizeResult(List<AutoSizeGroup> groups, string report)
    {
        Groups = groups;
        Report = report;
    }
}

internal sealed class AutoSizeWork
{
    public AutoSizeGroup G = default!;
    public HashSet<int> Picked = new();
    public List<LibrarySection> Cands = default!;
    public int MaterialId;
    public int Index;
    public bool GrowOnly;
}

/// <summary>
/// Caches the sections a trial sizing uses, keyed by shape and material, so that the groups that end up
/// on the same shape share one section; a matching section already in the model is reused.
/// </summary>
internal sealed class TrialSections
{
    private readonly Dictionary<string, Section> _cache = new();
    private readonly DrawingModel _model;
    public readonly List<Section> Added = new();
    private int _nextId;

    public TrialSections(DrawingModel model)
    {
        _model = model;
        _nextId = 1;
        // _nextId ends one past the largest existing Id, for example Ids 3, 7 and 5 give 8. It
        // stays 1 when the model has no sections.
        for (int i = 0; i < model.Sections.Count; i++)
            if (i == 0 || model.Sections[i].Id + 1 > _nextId)
                _nextId = model.Sections[i].Id + 1;
    }

    public Section For(LibrarySection ls, int materialId)
    {
        // Name and material together form the key, so the same shape in two materials gives two
        // sections.
        string key = ls.Name + "|" + materialId;
        if (_cache.TryGetValue(key, out Section? hit))
            return hit;

        Section? existing = null;
        foreach (Section sec in _model.Sections)
            if (sec.Table is not null && !sec.Table.Custom && sec.Name == ls.Name && sec.MaterialId == materialId && !sec.IsTapered)
            {
                existing = sec;
                break;
            }
        if (existing is null)
        {
            // Added records each new section, so the caller can tell which sections the sizing
            // created in the model.
            existing = ls.ToSection(_nextId++, materialId);
            _model.Sections.Add(existing);
            Added.Add(existing);
        }
        // Reused sections are cached too, so later lookups skip the scan of the model.
        _cache[key] = existing;
        return existing;
    }
}
