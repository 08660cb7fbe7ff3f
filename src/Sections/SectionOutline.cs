/*
 * The drawn shape of a cross-section: closed polygons (counter-clockwise = solid, clockwise =
 * hole) and circles (sign +1 = solid disc, −1 = bore).
 */
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Sections;

public sealed class SectionOutline
{
    public List<PointD[]> Polygons { get; } = new();
    public List<(PointD Center, double Radius, int Sign)> Circles { get; } = new();

    /// <summary>Adds a circle; <paramref name="sign"/> +1 adds material, −1 removes it.</summary>
    public void AddCircle(PointD center, double radius, int sign) => Circles.Add((center, radius, sign));
}
