/*
 * Holds a section given only by A, Ix, Iy and J: it has zero width and depth and an empty outline,
 * and its torsion constant is GeneralJ. Its typical-dimension reset clears the table and root
 * radius but keeps the entered properties. Each field setter changes only a GeneralSection, while
 * its getter falls back to a shared default instance holding the initial values.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>
/// A section described only by its properties.
/// </summary>
public class GeneralSection : Section
{
    public override SectionShape Shape => SectionShape.General;
    protected override double ShapeWidth => 0.0;
    protected override double ShapeDepth => 0.0;

    public double GeneralA { get; set; } = 0.010;
    public double GeneralIx { get; set; } = 1.0e-4;
    public double GeneralIy { get; set; } = 1.0e-4;
    public double GeneralJ { get; set; } = 1.0e-5;

    public override IReadOnlyList<SectionField> InputFields => new[]
    {
        new SectionField("Area", "A", 2, s => Of(s).GeneralA, (s, v) => { if (s is GeneralSection g) g.GeneralA = v; }, "Cross-sectional area"),
        new SectionField("Second moment, major", "Ix", 4, s => Of(s).GeneralIx, (s, v) => { if (s is GeneralSection g) g.GeneralIx = v; }, "About the horizontal x-x axis"),
        new SectionField("Second moment, minor", "Iy", 4, s => Of(s).GeneralIy, (s, v) => { if (s is GeneralSection g) g.GeneralIy = v; }, "About the vertical y-y axis"),
        new SectionField("Torsion constant", "J", 4, s => Of(s).GeneralJ, (s, v) => { if (s is GeneralSection g) g.GeneralJ = v; }, "St. Venant torsion constant"),
    };

    public override SectionOutline ShapeOutline() => new SectionOutline();
    public override double ShapeTorsion() => GeneralJ;

    /// <summary>A built-up shape's J is the sum of its pieces' J.</summary>
    public override double J => IsBuiltUp ? 2.0 * PieceJ() : GeneralJ;

    /// <summary>
    /// Hides the inherited Of, so the field lambdas above receive a GeneralSection.
    /// </summary>
    public new static GeneralSection Of(Section s) => s as GeneralSection ?? Defaults;
    private static readonly GeneralSection Defaults = new();

    public override void ApplyTypicalDimensions()
    {
        Table = null; RootRadius = 0.0;
    }
}
