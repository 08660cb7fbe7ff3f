/*
 * Plain cold-formed C that uses the shared four-point centre-line without lips, and so ignores the
 * lip length c.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Sections;

/// <summary>Plain cold-formed C.</summary>
public sealed class PlainCSection : ColdFormedSection
{
    public override string StandardFamily => Families[0];
    public override bool CanBeDoubled => true;

    protected override List<PointD> CentreLine(double h, double b, double t, double c, double r)
        => PlainCLine(h, b, r);
}
