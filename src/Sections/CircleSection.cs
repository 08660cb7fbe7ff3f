/*
 * Describes a solid circle of diameter D; its outline is one circle centred at (D/2, D/2) so its
 * bounding box starts at the origin, and its torsion constant is the polar moment πD⁴/32, about
 * 7.95e-4 for the typical D = 0.30.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// A solid circle.
/// </summary>
public sealed class CircleSection : RoundSection
{
    public override SectionShape Shape => SectionShape.Circle;

    public override IReadOnlyList<SectionField> InputFields => new[]
    {
        SectionField.Length("Diameter", "D", s => RoundSection.Of(s).D, (s, v) => { if (s is RoundSection r) r.D = v; }, "Diameter"),
    };

    public override SectionOutline ShapeOutline()
    {
        var outline = new SectionOutline();
        outline.AddCircle(new Geometry.PointD(D / 2.0, D / 2.0), D / 2.0, 1);
        return outline;
    }

    public override double ShapeTorsion() => Math.PI * Math.Pow(D, 4) / 32.0;

    public override void ApplyTypicalDimensions()
    {
        Table = null; RootRadius = 0.0;
        D = 0.30;
    }
}
