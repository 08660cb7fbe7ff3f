using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// A wide-flange (I) shape.
/// </summary>
public sealed class IShapeSection : FlangedSection
{
    public override SectionShape Shape => SectionShape.WideFlange;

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
        // With the typical B = 0.15 and Tw = 0.0071, the web runs from x = 0.07145 to x = 0.07855.
        double webLeft = (B - Tw) / 2.0, webRight = (B + Tw) / 2.0;
        var outline = new SectionOutline();
        // Twelve vertices traced counter-clockwise from the bottom-left corner, round both flanges
        // and the web.
        outline.Polygons.Add(P(0, 0, B, 0, B, Tf, webRight, Tf, webRight, H - Tf, B, H - Tf, B, H, 0, H, 0, H - Tf, webLeft, H - Tf, webLeft, Tf, 0, Tf));
        return outline;
    }

    public override double ShapeTorsion() => (2.0 * B * Math.Pow(Tf, 3) + Math.Max(0.0, H - 2.0 * Tf) * Math.Pow(Tw, 3)) / 3.0;

    public override void ApplyTypicalDimensions()
    {
        Table = null; RootRadius = 0.0;
        H = 0.30; B = 0.15; Tf = 0.0107; Tw = 0.0071;
    }
}
