/*
 * Describes a hollow circle of outside diameter D and wall T; the wall must be thinner than D/2,
 * and the outline is an outer circle plus an inner circle of radius D/2 − T added with the
 * opposite sign.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// A hollow circle (pipe).
/// </summary>
public sealed class PipeSection : RoundSection
{
    public override SectionShape Shape => SectionShape.HollowCircle;
    public double T { get; set; } = 0.010;

    public override IReadOnlyList<SectionField> InputFields => new[]
    {
        SectionField.Length("Outside diameter", "D", s => RoundSection.Of(s).D, (s, v) => { if (s is RoundSection r) r.D = v; }, "Outside diameter"),
        SectionField.Length("Wall thickness", "t", Section.TOf, Section.SetT, "Must be less than D/2"),
    };

    protected override string? ShapeProblem()
        => T >= D / 2.0 ? "Wall thickness t must be less than D/2." : null;

    public override SectionOutline ShapeOutline()
    {
        var outline = new SectionOutline();
        outline.AddCircle(new Geometry.PointD(D / 2.0, D / 2.0), D / 2.0, 1);
        outline.AddCircle(new Geometry.PointD(D / 2.0, D / 2.0), D / 2.0 - T, -1);
        return outline;
    }

    public override double ShapeTorsion()
    {
        // The bore is clamped at zero, so a too-thick wall gives the solid value; the typical D =
        // 0.2191 and T = 0.008 give di = 0.2031 and J ≈ 5.9e-5.
        double di = Math.Max(0.0, D - 2.0 * T);
        return Math.PI * (Math.Pow(D, 4) - Math.Pow(di, 4)) / 32.0;
    }

    public override void ApplyTypicalDimensions()
    {
        Table = null; RootRadius = 0.0;
        D = 0.2191; T = 0.008;
    }
}
