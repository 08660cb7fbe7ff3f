/*
 * Converts section coordinates to pixels: x = ox + X·scale and y = oy − Y·scale, so (0.1, 0.2) at
 * scale 250 becomes (ox + 25, oy − 50).
 */
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Maps cross-section coordinates (y up) to pixels: the same function draws the
/// section and the dimensions, so they agree exactly.
/// </summary>
public sealed class ShapeMap
{
    private readonly float _ox, _oy;
    private readonly double _scale;

    public ShapeMap(float ox, float oy, double scale)
    {
        _ox = ox;
        _oy = oy;
        _scale = scale;
    }

    public PointF ToScreen(PointD p) => new(_ox + (float)(p.X * _scale), _oy - (float)(p.Y * _scale));
}
