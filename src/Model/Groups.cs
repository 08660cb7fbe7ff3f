/*
 * Gathers the model's members into named groups and orders the names naturally. Names, Members and
 * Rename scan DrawingModel.Entities on every call and match the Group string ignoring case, so
 * "Roof" and "roof" are one group. Partition builds MemberGroup objects in a single pass using the
 * same matching. NaturalComparer gives the order of names and is applied through
 * ListUtil.StableSort, so names that compare equal keep their first-seen order. GroupNameConverter
 * offers group names in an editable dropdown through the static Source delegate that the host
 * sets.
 */
using System;

namespace SOLLAVIK.Frame3D.Model;
/// <summary>A group of physical members sharing the same group name.</summary>
public sealed class MemberGroup
{
    /// <summary>
    /// The list reference is stored as given, not copied. Partition relies on this: it creates each
    /// group with an empty list and then adds members through Members.
    /// </summary>
    public MemberGroup(string name, List<Member> members)
    {
        Name = name;
        Members = members;
    }

    /// <summary>The group's name (the shared Group string).</summary>
    public string Name { get; private set; }

    /// <summary>The physical members in the group.</summary>
    public List<Member> Members { get; private set; }
}

/// <summary>Queries over the model's members and groups.</summary>
public static class MemberGroups
{
    /// <summary>The distinct non-empty member-Group names in the model, in natural sort order.</summary>
    public static List<string> Names(DrawingModel m)
    {
        var names = new List<string>();
        // Duplicates are detected ignoring case, and the spelling kept is the first one met in
        // entity order.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (Entity e in m.Entities)
        {
            if (e is not Member mem || mem.Group.Length == 0) continue;
            if (seen.Add(mem.Group)) names.Add(mem.Group);
        }
        ListUtil.StableSort(names, NaturalComparer.Instance.Compare);
        return names;
    }

    /// <summary>The physical members of a group.</summary>
    public static List<Member> Members(DrawingModel m, string group)
    {
        var result = new List<Member>();
        foreach (Entity e in m.Entities)
            if (e is Member mem && string.Equals(mem.Group, group, StringComparison.OrdinalIgnoreCase))
                result.Add(mem);
        return result;
    }

    /// <summary>Rename a group: every member with Group == from gets Group = to.</summary>
    public static void Rename(DrawingModel m, string from, string to)
    {
        // Members returns a separate list, so changing Group inside the loop does not disturb the
        // scan of the model.
        foreach (Member mem in Members(m, from)) mem.Group = to;
    }

    /// <summary>
    /// Partition the model's members (or the supplied ones) into groups, ordered by group name.
    /// If <paramref name="ungroupedAlone"/> is set, members with an empty Group follow as singleton
    /// groups named "Member {Id}", ordered by id.
    /// </summary>
    public static List<MemberGroup> Partition(DrawingModel m, IEnumerable<Member>? only = null,
        bool ungroupedAlone = true)
    {
        var members = new List<Member>();
        // When only is supplied, the model's entities are not read at all.
        if (only != null) members.AddRange(only);
        else foreach (Entity e in m.Entities) if (e is Member) members.Add((Member)e);

        var grouped = new List<MemberGroup>();
        var byName = new Dictionary<string, MemberGroup>(StringComparer.OrdinalIgnoreCase);
        foreach (Member mem in members)
        {
            // Each group's name is the first spelling met, and members stay in input order within
            // their group.
            if (mem.Group.Length == 0) continue;
            if (!byName.TryGetValue(mem.Group, out MemberGroup? g))
            {
                g = new MemberGroup(mem.Group, new List<Member>());
                byName[mem.Group] = g;
                grouped.Add(g);
            }
            g.Members.Add(mem);
        }
        // The sort is stable, so names that NaturalComparer treats as equal, such as "R01" and
        // "R1", keep the order in which they were first met.
        ListUtil.StableSort(grouped, CompareGroupNames);

        if (ungroupedAlone)
        {
            var ungrouped = new List<Member>();
            foreach (Member mem in members) if (mem.Group.Length == 0) ungrouped.Add(mem);
            // Ungrouped members come after all named groups, sorted by Id, each in a group of one
            // named "Member " followed by its Id.
            ListUtil.StableSort(ungrouped, CompareIds);
            foreach (Member mem in ungrouped)
                grouped.Add(new MemberGroup("Member " + mem.Id, new List<Member> { mem }));
        }
        return grouped;
    }

    private static int CompareGroupNames(MemberGroup a, MemberGroup b) => NaturalComparer.Instance.Compare(a.Name, b.Name);

    private static int CompareIds(Member a, Member b) => a.Id.CompareTo(b.Id);
}

/// <summary>
/// Natural string comparison: case-insensitively, and embedded runs of digits compare as numbers
/// (so "R2" &lt; "R10"). Shared instance: <see cref="NaturalComparer.Instance"/>.
/// </summary>
public sealed class NaturalComparer : IComparer<string>
{
    public static readonly NaturalComparer Instance = new();

    public int Compare(string? a, string? b)
    {
        // Null is treated as an empty string, so null and "" compare equal.
        a ??= ""; b ??= "";
        int i = 0, j = 0;
        while (i < a.Length && j < b.Length)
        {
            if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
            {
                int ai = i, bj = j;
                while (i < a.Length && char.IsDigit(a[i])) i++;
                while (j < b.Length && char.IsDigit(b[j])) j++;
                // Leading zeros are dropped, and the digit runs are compared first by length and
                // then ordinally. This compares numbers of any length without parsing or overflow:
                // in "R2" against "R10", "2" is shorter than "10", so "R2" sorts first.
                string na = a.Substring(ai, i - ai).TrimStart('0');
                string nb = b.Substring(bj, j - bj).TrimStart('0');
                int cn = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                if (cn != 0) return cn;
            }
            else
            {
                // All other characters, including a digit met against a letter, are compared one
                // at a time after upper-casing, so case is ignored.
                int c = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                if (c != 0) return c;
                i++; j++;
            }
        }
        // When one string runs out first, it sorts first: "R" < "R1". If both run out together,
        // the strings are equal, which makes "R01" equal to "R1".
        return (a.Length - i).CompareTo(b.Length - j);
    }
}

/// <summary>Hands the group names in use to <see cref="GroupNameConverter"/>.</summary>
public delegate IEnumerable<string> GroupNamesSource();

/// <summary>
/// TypeConverter for the Name (Group) property: offers an editable dropdown
/// fed by the supplier delegate set by the host, after an empty entry.
/// </summary>
public sealed class GroupNameConverter : System.ComponentModel.StringConverter
{
    /// <summary>Set by the host — returns the candidate group names.</summary>
    public static GroupNamesSource? Source;

    public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext? context)
        => true;

    /// <summary>
    /// Returning false lets the user type a name that is not in the list.
    /// </summary>
    public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext? context)
        => false;

    public override StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext? context)
    {
        // The empty entry is always offered first; when Source is unset, it is the only entry.
        var list = new List<string> { "" };
        if (Source != null) list.AddRange(Source());
        return new StandardValuesCollection(list);
    }
}
