/*
 * Describes a channel whose web sits at x = 0 and whose flanges run out to x = B, so it opens
 * toward +x. The thickness fields go through FlangedSection.Of, so their getters read default
 * values when the section is not flanged, and their setters do nothing on such a section.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// A channel (C).
/// </summary>
public sealed class ChannelSection : FlangedSection
{
    public override SectionShape Shape => SectionShape.Channel;

    public override IReadOnlyList<SectionField> InputFields => new[]
    {
        SectionField.Length("Depth", "h", Section.HOf, Section.SetH, "Overall depth"),
        SectionField.Length("Flange width", "bf", Section.BOf, Section.SetB, "Overall flange width"),
        SectionField.Length("Flange thickness", "tf", s => FlangedSection.Of(s).Tf, (s, v) => { if (s is FlangedSection f) f.Tf = v; }, "Must be less than h/2"),
        SectionField.Length("Web thickness", "tw", s => FlangedSection.Of(s).Tw, (s, v) => { if (s is FlangedSection f) f.Tw = v; }, "Must be less than bf"),
    };

    protected override string? ShapeProblem()
    {
        if (2.0 * Tf >= H) return "Flange thickness tf must be less than h/2.";
        if (Tw >= B) return "Web thickness tw must be less than the flange width bf.";
        return null;
    }

    public override SectionOutline ShapeOutline()
    {
        var outline = new SectionOutline();
        outline.Polygons.Add(P(0, 0, B, 0, B, Tf, Tw, Tf, Tw, H - Tf, B, H - Tf, B, H, 0, H));
        return outline;
    }

    /// <summary>
    /// Sums bt³/3 over two full-width flanges and the clear web height, clamped at zero; the
    /// typical sizes give (2×0.1×0.016³ + 0.268×0.010³)/3 ≈ 3.6e-7.
    /// </summary>
    public override double ShapeTorsion() => (2.0 * B * Math.Pow(Tf, 3) + Math.Max(0.0, H - 2.0 * Tf) * Math.Pow(Tw, 3)) / 3.0;

    public override void ApplyTypicalDimensions()
    {
        Table = null; RootRadius = 0.0;
        H = 0.30; B = 0.10; Tf = 0.016; Tw = 0.010;
    }
}
