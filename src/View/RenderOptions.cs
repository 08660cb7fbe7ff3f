/*
 * Holds one view's display switches as plain settable properties: grid, undeformed shape, node
 * ids, loads and grid lines start on, everything else starts off or null, and only LoadsOnScreen
 * is derived.
 */
namespace SOLLAVIK.Frame3D.View;

/// <summary>
/// Per-drawspace draw presentation: the display switches of one view.
/// </summary>
public sealed class RenderOptions
{
    public bool ShowExtruded { get; set; }

    /// <summary>
    /// ShowGrid and ShowGridLines are separate switches, both on by default.
    /// </summary>
    public bool ShowGrid { get; set; } = true;
    public bool ShowUndeformed { get; set; } = true;
    public bool ShowNodeIds { get; set; } = true;
    public bool ShowEntityIds { get; set; } = false;

    public bool ShowSectionNames { get; set; }
    public bool ShowMaterialNames { get; set; }

    /// <summary>Loads are on screen when <see cref="ShowLoads"/> or this is set.</summary>
    public bool LoadsBriefly { get; set; }
    public bool LoadsOnScreen => ShowLoads || LoadsBriefly;
    public bool ShowLocalAxes { get; set; }
    public bool ShowMesh { get; set; }
    public string? MemberPropertyLabel { get; set; }

    public bool ShowLoads { get; set; } = true;
    public bool ShowGridLines { get; set; } = true;
}
