/*
 * Supplies the lipped C centre-line: both flanges end in lips at x = b − r that turn toward each
 * other and reach c from the outer faces, and a zero lip falls back to the plain C line.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>Cold-formed lipped C.</summary>
public sealed class LippedCSection : ColdFormedSection
{
    public override string StandardFamily => Families[1];
    public override bool CanBeDoubled => true;

    protected override List<PointD> CentreLine(double h, double b, double t, double c, double r)
    {
        if (c <= 0.0) return PlainCLine(h, b, r);
        return new List<PointD>
        {
            new(b - r, h - c), new(b - r, h - r), new(r, h - r), new(r, r), new(b - r, r), new(b - r, c),
        };
    }
}
