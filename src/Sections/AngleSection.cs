/*
 * Describes an L section for the section editor: three length fields read and write h, b and t,
 * the thickness check rejects a t that is not smaller than both legs, and the outline, torsion
 * constant and typical sizes all come from the same B, H and T.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// An equal or unequal angle (L).
/// </summary>
public sealed class AngleSection : ProfileSection
{
    public override SectionShape Shape => SectionShape.Angle;

    public override IReadOnlyList<SectionField> InputFields => new[]
    {
        SectionField.Length("Vertical leg", "h", Section.HOf, Section.SetH, "Length of the vertical leg"),
        SectionField.Length("Horizontal leg", "b", Section.BOf, Section.SetB, "Length of the horizontal leg"),
        SectionField.Length("Thickness", "t", Section.TOf, Section.SetT, "Leg thickness, less than both legs"),
    };

    /// <summary>Leg thickness.</summary>
    public double T { get; set; } = 0.01;

    protected override string? ShapeProblem()
        => T >= B || T >= H ? "Thickness t must be less than both legs." : null;

    public override SectionOutline ShapeOutline()
    {
        var outline = new SectionOutline();
        // Starting at the outer corner of the horizontal leg, then round the concave corner.
        outline.Polygons.Add(P(0, 0, B, 0, B, T, T, T, T, H, 0, H));
        return outline;
    }

    /// <summary>
    /// Thin-walled estimate: the total leg centre-line length B + H − T times T³/3, clamped at
    /// zero; the typical 100×100×10 angle gives 0.19 × 1e-6 / 3 ≈ 6.3e-8.
    /// </summary>
    public override double ShapeTorsion() => Math.Max(0.0, B + H - T) * Math.Pow(T, 3) / 3.0;

    public override void ApplyTypicalDimensions()
    {
        Table = null; RootRadius = 0.0;
        H = 0.10; B = 0.10; T = 0.010;
    }
}
