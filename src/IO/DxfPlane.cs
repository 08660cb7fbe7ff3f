/*
 * The model plane a flat DXF drawing is placed in on import, in the order of the import dialog's
 * view list (plan, front, side).
 */
namespace SOLLAVIK.Frame3D.IO;

/// <summary>How drawing coordinates map to model axes: as drawn, drawing Y as height in the XZ
/// plane, or drawing Y as height in the YZ plane.</summary>
public enum DxfPlane
{
    AsDrawn = 0,
    FrontXZ = 1,
    SideYZ = 2,
}
