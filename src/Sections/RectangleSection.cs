/*
 * Describes a solid B-by-H rectangle whose outline is a single rectangle from the origin and whose
 * torsion constant comes from the half-sizes.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// A solid rectangle.
/// </summary>
public sealed class RectangleSection : ProfileSection
{
    public override SectionShape Shape => SectionShape.Rectangle;

    public override IReadOnlyList<SectionField> InputFields => new[]
    {
        SectionField.Length("Width", "b", Section.BOf, Section.SetB, "Horizontal size"),
        SectionField.Length("Depth", "h", Section.HOf, Section.SetH, "Vertical size"),
    };

    public override SectionOutline ShapeOutline()
    {
        var outline = new SectionOutline();
        outline.Polygons.Add(Rect(0, 0, B, H));
        return outline;
    }

    public override double ShapeTorsion()
    {
        // Roark/Gere approximation for a rectangle.
        double big = Math.Max(B, H) / 2.0, small = Math.Min(B, H) / 2.0;
        // A zero or negative side returns 0; the typical B = 0.30 and H = 0.50 give big = 0.25,
        // small = 0.15 and J ≈ 0.00084375 × 3.339 ≈ 2.8e-3.
        if (big <= 0.0 || small <= 0.0) return 0.0;
        return big * small * small * small * (16.0 / 3.0 - 3.36 * small / big * (1.0 - Math.Pow(small / big, 4) / 12.0));
    }

    public override void ApplyTypicalDimensions()
    {
        Table = null; RootRadius = 0.0;
        B = 0.30; H = 0.50;
    }
}
