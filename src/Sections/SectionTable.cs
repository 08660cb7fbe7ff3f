/*
 * The published (library) values attached to a section, in model units. Where a value is given
 * (above zero) it takes precedence over the one computed from the outline.
 */
namespace SOLLAVIK.Frame3D.Sections;

public sealed class SectionTable
{
    public string Family { get; set; } = "";
    public double A { get; set; }
    public double Ix { get; set; }
    public double Iy { get; set; }
    /// <summary>Elastic modulus about x at the governing (smaller) fibre.</summary>
    public double Sx { get; set; }
    public double Sy { get; set; }
    public double J { get; set; }
    /// <summary>Root (or inside bend) radius.</summary>
    public double R { get; set; }
    /// <summary>Distance from the outer face of the flange to the web toe of the fillet (k1, c).</summary>
    public double C { get; set; }
    public double MassPerMetre { get; set; }
    /// <summary>Edge stiffener (lip) of a cold-formed shape.</summary>
    public double Lip { get; set; }
    /// <summary>Sized by hand rather than taken from the library.</summary>
    public bool Custom { get; set; }

    public SectionTable Copy() => (SectionTable)MemberwiseClone();
}
