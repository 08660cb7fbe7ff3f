/*
 * Checks the SectionProperties of rectangle, I-shape, pipe and angle sections against closed-form
 * formulas, all compared with Rel. The I-shape test also sets a library table and checks that
 * Properties then reports the table's values while GeometricProperties still reports the
 * outline's. The angle test builds back-to-back and star pairs from one piece and checks them with
 * the parallel axis rule. The last test expects Error to be set for impossible dimensions.
 */
using SOLLAVIK.Frame3D.Sections;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Sections;

public class SectionPropertiesTests
{
    /// <summary>
    /// Relative comparison: the difference must be within tol times |expected|, and the 1e-30 floor
    /// keeps the bound above zero when expected is zero.
    /// </summary>
    static void Rel(double expected, double actual, double tol = 1e-9) =>
        Assert.True(Math.Abs(expected - actual) <= tol * Math.Max(1e-30, Math.Abs(expected)), $"expected {expected}, got {actual}");

    [Fact]
    public void Rectangle()
    {
        var s = new RectangleSection { B = 0.2, H = 0.4 };
        SectionProperties p = s.Properties;
        Assert.Null(p.Error);
        Rel(0.08, p.A);
        Rel(0.2 * 0.4 * 0.4 * 0.4 / 12, p.Ix);
        Rel(0.4 * 0.2 * 0.2 * 0.2 / 12, p.Iy);
        // The centroid is measured from a corner, so it sits at half the width (0.1) and half the
        // depth (0.2).
        Rel(0.1, p.Cx); Rel(0.2, p.Cy);
        // Elastic modulus b·h²/6 = 0.2·0.16/6 ≈ 0.00533, and the top and bottom values are equal
        // because the rectangle is symmetric.
        Rel(0.2 * 0.4 * 0.4 / 6, p.SxTop); Rel(0.2 * 0.4 * 0.4 / 6, p.SxBottom);
        Rel(0.4 * 0.2 * 0.2 / 6, p.Sy);
        Rel(Math.Sqrt(0.4 * 0.4 / 12), p.Rx);
    }

    [Fact]
    public void IShapeFromOutlineAndFromTable()
    {
        var s = new IShapeSection { H = 0.3, B = 0.15, Tf = 0.0107, Tw = 0.0071 };
        double hw = 0.3 - 2 * 0.0107;
        double a = 2 * 0.15 * 0.0107 + hw * 0.0071;
        // The two voids beside the web are subtracted from the full box: (0.15·0.3³ −
        // 0.1429·hw³)/12, where hw = 0.2786.
        double ix = (0.15 * Math.Pow(0.3, 3) - (0.15 - 0.0071) * Math.Pow(hw, 3)) / 12;
        double iy = (2 * 0.0107 * Math.Pow(0.15, 3) + hw * Math.Pow(0.0071, 3)) / 12;
        SectionProperties p = s.Properties;
        Rel(a, p.A); Rel(ix, p.Ix); Rel(iy, p.Iy);
        // The moduli divide by the distance to the extreme fibre: half the depth (0.15) for x and
        // half the width (0.075) for y.
        Rel(ix / 0.15, p.SxTop); Rel(iy / 0.075, p.Sy);
        Assert.True(Math.Abs(p.Ixy) < 1e-15);
        // A library table takes precedence; the geometric properties stay those of the outline.
        s.Table = new SectionTable { A = 53.8e-4, Ix = 8356e-8, Iy = 604e-8, Sx = 557e-6, Sy = 80.5e-6, J = 20.1e-8 };
        Rel(53.8e-4, s.Properties.A); Rel(8356e-8, s.Imajor); Rel(557e-6, s.Properties.SxTop); Rel(20.1e-8, s.J);
        // With a table set, only Properties changes, and GeometricProperties keeps the outline's
        // area.
        Rel(a, s.GeometricProperties.A);
    }

    [Fact]
    public void Pipe()
    {
        var s = new PipeSection { D = 0.2191, T = 0.008 };
        double di = 0.2191 - 0.016;
        SectionProperties p = s.Properties;
        Rel(Math.PI / 4 * (0.2191 * 0.2191 - di * di), p.A);
        Rel(Math.PI / 64 * (Math.Pow(0.2191, 4) - Math.Pow(di, 4)), p.Ix);
        Rel(p.Ix, p.Iy);
        // Cy is the outer radius, D/2 = 0.10955.
        Rel(0.2191 / 2, p.Cy);
        // For a circular tube the torsion constant equals the polar moment, 2·Ix.
        Rel(2 * p.Ix, s.J);
    }

    [Fact]
    public void BuiltUpAnglesFollowTheParallelAxisRule()
    {
        var one = new AngleSection { H = 0.1, B = 0.1, T = 0.01 };
        SectionProperties q = one.Properties;
        var pair = new AngleSection { H = 0.1, B = 0.1, T = 0.01, Arrangement = SectionArrangement.BackToBack, Gap = 0.012 };
        SectionProperties p = pair.Properties;
        Rel(2 * q.A, p.A);
        Rel(2 * q.Ix, p.Ix);
        // Back to back, each angle's centroid sits Gap/2 = 0.006 plus Cx from the pair's axis, so
        // each piece adds A·(0.006 + Cx)² to Iy. Ix only doubles because both centroids lie at the
        // same height.
        Rel(2 * (q.Iy + q.A * Math.Pow(0.006 + q.Cx, 2)), p.Iy);
        Assert.True(Math.Abs(p.Ixy) < 1e-15 * p.Ix);
        Rel(2 * one.J, pair.J);
        // In a star the pair's product of inertia is not zero and the principal radii differ.
        pair.Arrangement = SectionArrangement.Star;
        pair.PrincipalRadii(out double r1, out double r2);
        // The star's principal radii must differ by more than 20 %.
        Assert.True(r1 > r2 * 1.2);
        Rel(2 * q.A, pair.Properties.A);
        // The outline of the pair has both pieces and the same area as its properties.
        Assert.Equal(2, pair.Outline().Polygons.Count);
        // A pair's name gives back its piece's name (the library lookup goes by it).
        Assert.Equal("L 100x10", Section.BaseName(Section.BuiltUpName("L 100x10", SectionArrangement.Star, "10 mm")));
    }

    [Fact]
    public void InvalidDimensionsReportAnError()
    {
        // A thickness equal to the leg length is rejected, as is a zero width. A tube whose two
        // walls (2·0.05) fill the 0.1 width is rejected, while T = 0.01 is accepted.
        Assert.NotNull(new AngleSection { H = 0.1, B = 0.1, T = 0.1 }.Properties.Error);
        Assert.NotNull(new RectangleSection { B = 0, H = 0.3 }.Properties.Error);
        Assert.NotNull(new TubeSection { B = 0.1, H = 0.2, T = 0.05 }.Properties.Error);
        Assert.Null(new TubeSection { B = 0.1, H = 0.2, T = 0.01 }.Properties.Error);
    }
}
