/*
 * Cross-section properties in model units, about the centroidal axes: x horizontal (major
 * bending, depth up), y vertical. Cx and Cy are measured from the left and bottom of the outline.
 * Error is set, with the values left as far as they could be worked out, when the section is
 * not valid.
 */
namespace SOLLAVIK.Frame3D.Sections;

public sealed class SectionProperties
{
    public double A { get; set; }
    public double Ix { get; set; }
    public double Iy { get; set; }
    /// <summary>Product of inertia about the centroid (0 for a section with an axis of symmetry).</summary>
    public double Ixy { get; set; }
    public double Cx { get; set; }
    public double Cy { get; set; }
    /// <summary>Overall width and height of the outline.</summary>
    public double Width { get; set; }
    public double Height { get; set; }
    public double SxTop { get; set; }
    public double SxBottom { get; set; }
    public double Sy { get; set; }
    public double Rx => A > 0 ? Math.Sqrt(Ix / A) : 0;
    public double Ry => A > 0 ? Math.Sqrt(Iy / A) : 0;
    /// <summary>Why the section is not valid, or null.</summary>
    public string? Error { get; set; }

    public SectionProperties Copy() => (SectionProperties)MemberwiseClone();
}
