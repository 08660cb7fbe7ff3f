/*
 * Records the outcome of one brace-gusset design and decides which check governs. Checks are added
 * through Keep, which holds one check per name: a later binding check replaces an earlier one of
 * the same name when the earlier one was only informational or has a lower ratio. Governing scans
 * the binding checks for the largest ratio, and MaxRatio, Passes and Status are all derived from
 * it each time they are read.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>The written design of a brace connection gusset.</summary>
public sealed class BraceConnectionDesign
{
    /// <summary>The brace the connection takes (null when there is none here).</summary>
    public Member? Brace { get; set; }
    /// <summary>The node the gusset is at.</summary>
    public Node? Node { get; set; }
    /// <summary>The member the brace is connected to.</summary>
    public Member? Support { get; set; }
    /// <summary>The written connection.</summary>
    public BraceConnection? Connection { get; set; }
    /// <summary>The section of the brace at the node.</summary>
    public Section? BraceSection { get; set; }
    /// <summary>The section of the support.</summary>
    public Section? SupportSection { get; set; }

    /// <summary>True where the design was made.</summary>
    public bool Supported { get; set; } = true;
    /// <summary>Why it was not.</summary>
    public string? NotSupportedReason { get; set; }
    /// <summary>The code the checks follow.</summary>
    public string Code { get; set; } = "";

    /// <summary>The check with the largest ratio among those that bound (null when
    /// there is none).</summary>
    public DesignCheck? Governing
    {
        get
        {
            // Informational checks never govern. A list with only informational checks gives null,
            // so MaxRatio is 0 and the design passes; on equal ratios the first check in the list
            // is kept.
            DesignCheck? g = null;
            foreach (DesignCheck c in Checks)
                if (!c.Informational && (g == null || c.Ratio > g.Ratio)) g = c;
            return g;
        }
    }

    /// <summary>The largest demand-capacity ratio among the checks that bound.</summary>
    public double MaxRatio => Governing is { } g ? g.Ratio : 0;

    /// <summary>True when every check is within capacity.</summary>
    public bool Passes => Supported && MaxRatio <= 1 + 1e-9;

    /// <summary>"OK" or "FAILS"/"Not designed", as the base plate's status.</summary>
    public string Status => !Supported ? "Not designed" : Passes ? "OK" : "FAILS";

    /// <summary>The accepted checks, in the order the report lists them.</summary>
    public List<DesignCheck> Checks { get; } = new();
    /// <summary>What the connection was designed from.</summary>
    public List<string> Info { get; } = new();
    /// <summary>The written method and clauses.</summary>
    public List<string> Notes { get; } = new();

    /// <summary>The heading the design page is printed under.</summary>
    public string Name =>
        $"Brace {(Brace is { } b ? b.Id : 0)} at node {(Node is { } n ? n.Id : 0)}";

    internal void Keep(DesignCheck c)
    {
        // Checks are matched by exact name; a new name is appended, so the report lists checks in
        // the order their names first arrived.
        int i = Checks.FindIndex(x => x.Name == c.Name);
        // An informational check never replaces an entry. Example: a stored "Weld" check at 0.8 is
        // replaced by a binding "Weld" check at 0.9, and the replacement keeps the same position
        // in the list.
        if (i < 0) Checks.Add(c);
        else if (!c.Informational && (Checks[i].Informational || c.Ratio > Checks[i].Ratio)) Checks[i] = c;
    }
}
