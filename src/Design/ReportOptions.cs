/*
 * Keeps the report choices as one set of switched-off keys, with sections as bare names and items
 * as section.item, plus a global pictures switch and header text. Has checks an item's section
 * before the item itself, and Picture adds the pictures switch on top. Load starts from the
 * defaults and applies a key=value file; Save writes the same format back.
 */
namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// What goes into the HTML report: every item can be switched off; the choice is remembered
/// between runs. An item is rendered when neither it nor its section is in <c>Off</c>;
/// pictures additionally need <c>Pictures</c>.
/// </summary>
public sealed class ReportOptions
{
    /// <summary>Section keys.</summary>
    public static readonly string[] Sections = ["summary", "model", "loads", "forces", "materials", "members", "slabs", "assumptions"];

    /// <summary>Items whose default is off, written as <c>section.item</c>.</summary>
    public static readonly string[] OffByDefault = ["members.governingonly", "members.failonly"];

    /// <summary>Items with a picture — the whole-project pictures switch is active only for these.</summary>
    public static readonly string[] PictureItems = ["model.ratios", "model.model", "loads.pictures", "forces.mz", "forces.my",
                                                    "forces.vy", "forces.n", "forces.t", "forces.reactions", "forces.deformed", "slabs.picture", "slabs.rebar"];

    /// <summary>
    /// Keys are compared case-sensitively, so "Model" does not switch off "model".
    /// </summary>
    public readonly HashSet<string> Off = [];
    public bool Pictures = true;

    public string Project = "";
    public string Engineer = "";
    public string Date = "";

    public ReportOptions()
    {
        // Both member filters start off. An Off line in the saved file replaces them.
        foreach (var s in OffByDefault) Off.Add(s);
    }

    public bool Has(string key)
    {
        // The section is the text before the first dot. Has("forces.mz") is false when either
        // "forces" or "forces.mz" is in Off; a key without a dot checks only itself.
        var dot = key.IndexOf('.');
        if (dot > 0 && Off.Contains(key[..dot])) return false;
        return !Off.Contains(key);
    }

    /// <summary>Whether the picture of a given item is rendered.</summary>
    public bool Picture(string key) => Pictures && Has(key);

    public bool AnySection
    {
        // True when at least one section is on, whatever its items are set to.
        get { foreach (var s in Sections) if (Has(s)) return true; return false; }
    }

    /// <summary>
    /// Roaming application data, unlike the local folder used for the license cache.
    /// </summary>
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FrameCraft3D", "report.txt");

    /// <summary>Plain <c>key=value</c> lines; a missing file means defaults.</summary>
    public static ReportOptions Load()
    {
        var o = new ReportOptions();
        try
        {
            if (!File.Exists(FilePath)) return o;
            // These names map by position onto Sections. "Loads=0" switches off loads, and any
            // other value leaves it as it is.
            var secIds = new[] { "Summary", "ModelPictures", "Loads", "InternalForces", "Materials", "MemberChecks", "Slabs", "Assumptions" };
            foreach (var raw in File.ReadAllLines(FilePath))
            {
                var eq = raw.IndexOf('=');
                if (eq <= 0) continue;
                var key = raw[..eq].Trim();
                // The value is not trimmed, so Project and Engineer keep their spaces.
                var val = raw[(eq + 1)..];
                var si = Array.IndexOf(secIds, key);
                if (si >= 0) { if (val.Trim() == "0") o.Off.Add(Sections[si]); continue; }
                switch (key)
                {
                    // Replaces the whole set, defaults included. A section line placed before an
                    // Off line is therefore lost.
                    case "Off": o.Off.Clear(); foreach (var v in val.Split(',', StringSplitOptions.RemoveEmptyEntries)) o.Off.Add(v.Trim()); break;
                    // Anything but 0 turns pictures on.
                    case "Pictures": o.Pictures = val.Trim() != "0"; break;
                    case "Project": o.Project = val; break;
                    case "Engineer": o.Engineer = val; break;
                }
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        return o;
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            var offList = new List<string>(Off);
            // Sorted ordinally, so the same set always produces the same line.
            offList.Sort(StringComparer.Ordinal);
            // Line breaks become spaces because each value must fit on one line to be read back.
            File.WriteAllLines(FilePath,
            [
                "Off=" + string.Join(",", offList),
                "Pictures=" + (Pictures ? "1" : "0"),
                "Project=" + (Project ?? "").Replace('\r', ' ').Replace('\n', ' '),
                "Engineer=" + (Engineer ?? "").Replace('\r', ' ').Replace('\n', ' '),
            ]);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
