/*
 * Plain data holders for roof load inputs: a named wind case with sign and variant flags, the roof
 * area elements and members with the roof width each member carries, and the snow and wind
 * parameter sets with their defaults. None of these types computes anything. All fields are public
 * and writable, except WindCase's properties, which only its constructor sets.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>One wind load case.</summary>
public sealed class WindCase
{
    public string Name { get; private set; }
    public string Text { get; private set; }
    /// <summary>true = positive, false = negative.</summary>
    public bool Plus { get; private set; }
    /// <summary>true = variant a, false = variant b.</summary>
    public bool VariantA { get; private set; }
    /// <summary>
    /// The constructor is the only place the properties are set, so a wind case does not change
    /// after it is created.
    /// </summary>
    public WindCase(string name, string text, bool plus, bool variantA)
    {
        Name = name; Text = text; Plus = plus; VariantA = variantA;
    }
}

/// <summary>
/// The model's roof parts: area elements and members, with a roof width per member.
/// </summary>
public sealed class RoofParts
{
    /// <summary>
    /// Counts area elements and members only; entries in Width are not counted.
    /// </summary>
    public int Count => Areas.Count + Members.Count;
    /// <summary>Roof area elements.</summary>
    public List<AreaElement> Areas = new();
    public List<Member> Members = new();
    /// <summary>Per roof member: the roof width it carries.</summary>
    public Dictionary<Member, double> Width = new();
}

/// <summary>
/// Snow load inputs for roofs.
/// </summary>
public sealed class SnowInput
{
    public bool Slippery;
    /// <summary>Ground snow load and exposure/thermal factors.</summary>
    public double Pg = 1.0, Ce = 1.0, Ct = 1.1;
    public double PmMax = 0.96;
    public double Spacing = 6.0; // rib spacing along the building (m)
}

/// <summary>
/// Wind load inputs.
/// </summary>
public sealed class WindInput
{
    public double V = 50.0;                 // basic wind speed
    public WindExposure Exposure = WindExposure.C;
    /// <summary>Topographic factor "Kzt".</summary>
    public double Kzt = 1.0;
    public double Ke = 1.0;                 // "Ke" factor
    public double Kd = 0.85;                // directionality factor
    public double G = 0.85;                 // gust factor "G"
    public double GCpi = 0.18;              // GCpi — internal pressure coefficient
    public bool AlongX = true;              // wind blowing along X vs along Y
    /// <summary>
    /// Held separately from SnowInput.Spacing, so the two inputs can differ even though both
    /// default to 6.0.
    /// </summary>
    public double Spacing = 6.0;            // frame spacing (m)
    public double BuildingLength = 30.0;    // building length (m)
}
