/*
 * Flat record of a section's library entry; C, Lip and Custom are null when they are zero or
 * false, and SectionDto.ToSection reads them back as 0 and false.
 */
namespace SOLLAVIK.Frame3D.Model;

/// <summary>
/// Serialised form of the section-library properties attached to a section
/// (<c>Custom</c> marks entries sized by hand).
/// </summary>
public sealed class SectionTableDto
{
    public string? Family { get; set; }
    public double A { get; set; }
    public double Ix { get; set; }
    public double Iy { get; set; }
    public double Sx { get; set; }
    public double Sy { get; set; }
    public double J { get; set; }
    public double R { get; set; }
    public double? C { get; set; }
    public double Mass { get; set; }
    public double? Lip { get; set; }
    public bool? Custom { get; set; }
}
