namespace SOLLAVIK.Frame3D.Sections;

/// <summary>Profile with flanges and a web (I and C).</summary>
public abstract class FlangedSection : ProfileSection
{
    public double Tw { get; set; } = 0.0071;
    public double Tf { get; set; } = 0.0107;
    public bool IsWelded { get; set; } = true;

    /// <summary>
    /// Non-flanged sections get a shared default I-shape, so field getters read the default
    /// thicknesses 0.0071 and 0.0107 instead of failing.
    /// </summary>
    public static FlangedSection Of(Section s) => s as FlangedSection ?? Defaults;
    private static readonly FlangedSection Defaults = new IShapeSection();
}
