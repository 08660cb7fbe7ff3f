/*
 * The design of one member: its material, section and code, the checks that bound it (one per
 * name, the highest ratio over the combinations), what it was designed from and the notes. A member
 * that could not be designed carries the reason instead. Governing, MaxRatio, Passes and Status are
 * derived from the checks each time they are read.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>The code checks of one member.</summary>
public sealed class MemberDesign
{
    public Member Member { get; set; } = null!;
    public Material? Material { get; set; }
    public Section? Section { get; set; }
    /// <summary>The code the checks follow.</summary>
    public string Code { get; set; } = "";
    /// <summary>True where the member was designed.</summary>
    public bool Supported { get; set; } = true;
    /// <summary>Why it was not.</summary>
    public string? NotSupportedReason { get; set; }

    public List<DesignCheck> Checks { get; } = new();
    /// <summary>What the member was designed with (material, section, lengths).</summary>
    public List<string> Info { get; } = new();
    /// <summary>The method, its clauses and its limits.</summary>
    public List<string> Notes { get; } = new();

    /// <summary>The check with the largest ratio among those that bound (null when none does).</summary>
    public DesignCheck? Governing
    {
        get
        {
            DesignCheck? g = null;
            foreach (DesignCheck c in Checks)
                if (!c.Informational && (g == null || c.Ratio > g.Ratio)) g = c;
            return g;
        }
    }

    /// <summary>The largest demand-capacity ratio, 0 without checks.</summary>
    public double MaxRatio => Governing is { } g ? g.Ratio : 0;

    /// <summary>True when every check is within capacity.</summary>
    public bool Passes => Supported && MaxRatio <= 1 + 1e-9;

    public string Status => !Supported ? "Not designed" : Passes ? "OK" : "FAILS";

    /// <summary>Keeps one check per name: a later one replaces it when it binds with a higher
    /// ratio, or when the kept one only informs.</summary>
    internal void Keep(DesignCheck c)
    {
        int i = Checks.FindIndex(x => x.Name == c.Name);
        if (i < 0) Checks.Add(c);
        else if (!c.Informational && (Checks[i].Informational || c.Ratio > Checks[i].Ratio)) Checks[i] = c;
    }
}
