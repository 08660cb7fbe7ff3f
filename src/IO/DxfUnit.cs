/*
 * The drawing units a DXF file can be read or written in. The values are the $INSUNITS codes,
 * so the reader casts a header value straight to this type.
 */
namespace SOLLAVIK.Frame3D.IO;

/// <summary>Length unit of a DXF drawing ($INSUNITS code).</summary>
public enum DxfUnit
{
    Inches = 1,
    Feet = 2,
    Millimetres = 4,
    Centimetres = 5,
    Metres = 6,
}
