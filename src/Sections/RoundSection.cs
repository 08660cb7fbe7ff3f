/*
 * Shared base for circle and pipe: D is both the width and the depth, and Of falls back to a
 * default circle with D = 0.30.
 */
namespace SOLLAVIK.Frame3D.Sections;

/// <summary>Shape with a single diameter property.</summary>
public abstract class RoundSection : Section
{
    public double D { get; set; } = 0.30;
    protected override double ShapeWidth => D;
    protected override double ShapeDepth => D;

    public static RoundSection Of(Section s) => s as RoundSection ?? Defaults;
    private static readonly RoundSection Defaults = new CircleSection();
}
