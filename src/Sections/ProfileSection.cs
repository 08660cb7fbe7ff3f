/*
 * Shared base of the B-by-H profiles, where B and H give the section's width and depth.
 */
namespace SOLLAVIK.Frame3D.Sections;

/// <summary>Common base for the profile shapes — each is a width and a depth plus its own thickness(es).</summary>
public abstract class ProfileSection : Section
{
    public double B { get; set; } = 0.30;
    public double H { get; set; } = 0.50;
    protected override double ShapeWidth => B;
    protected override double ShapeDepth => H;
}
