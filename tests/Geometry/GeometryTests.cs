/*
 * Unit tests of the 3-D geometry helpers: vector algebra on Point3D, member local axes from
 * Frame3.ForMember, bounding-box growth in Box3D, and region triangulation with a hole and a kept
 * edge. Each test builds small inputs whose answers can be worked by hand and compares them with
 * the library's results. Point comparisons go through Near, which checks distance rather than
 * exact equality, so rounding from square roots and trigonometry does not fail a test. The tests
 * share no state.
 */
using SOLLAVIK.Frame3D.Geometry;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Geometry;

public class GeometryTests
{
    /// <summary>
    /// Compares by Euclidean distance below 1e-9 instead of Equals, because normalised or rotated
    /// components rarely match bit for bit; the message prints both points when it fails.
    /// </summary>
    static void Near(Point3D expected, Point3D actual) =>
        Assert.True(expected.DistanceTo(actual) < 1e-9, $"expected {expected}, got {actual}");

    [Fact]
    public void VectorRules()
    {
        var a = new Point3D(1, 2, 3);
        var b = new Point3D(-2, 0, 5);
        // 1·(−2) + 2·0 + 3·5 = 13, checked to 12 decimal places.
        Assert.Equal(13, Point3D.Dot(a, b), 12);
        // (1,2,3) × (−2,0,5) = (2·5 − 3·0, 3·(−2) − 1·5, 1·0 − 2·(−2)) = (10, −11, 4).
        Near(new Point3D(10, -11, 4), Point3D.Cross(a, b));
        Near(Point3D.UnitZ, Point3D.Cross(Point3D.UnitX, Point3D.UnitY));
        Near(new Point3D(0.6, 0, 0.8), new Point3D(3, 0, 4).Normalized());
        Near(Point3D.UnitY, Point3D.Zero.Normalized(Point3D.UnitY));          // zero vector takes the fallback
        // The Y part 5 is removed whole, so the length 2 of the given direction does not scale the
        // projection.
        Near(new Point3D(3, 0, 0), new Point3D(3, 5, 0).Perpendicular(new Point3D(0, 2, 0)));
        // A quarter turn about +Z takes X to Y; the axis length 4 has no effect on the result.
        Near(new Point3D(0, 1, 0), Point3D.UnitX.RotateAbout(new Point3D(0, 0, 4), Math.PI / 2));
        // The point lies on the segment from the origin to (2,0,0), so the distance is zero.
        Assert.Equal(0, GeoMath3.DistanceToSegment(new Point3D(1, 0, 0), Point3D.Zero, new Point3D(2, 0, 0)), 12);
        // The nearest point is clamped to the end (2,0,0): √(3² + 4²) = 5, not the distance 4 from
        // the infinite line.
        Assert.Equal(5, GeoMath3.DistanceToSegment(new Point3D(5, 4, 0), Point3D.Zero, new Point3D(2, 0, 0)), 12);
        // Three collinear points give the zero vector as their normal, compared exactly.
        Assert.Equal(Point3D.Zero, GeoMath3.Normal(Point3D.Zero, Point3D.UnitX, new Point3D(2, 0, 0)));
    }

    [Fact]
    public void MemberAxes()
    {
        // Vertical member: local y = global X, z = x × y.
        Frame3 col = Frame3.ForMember(new Point3D(0, 0, 3), 0);
        Near(Point3D.UnitZ, col.Ex);
        Near(Point3D.UnitX, col.Ey);
        Near(Point3D.UnitY, col.Ez);
        // Inclined member: local y in the vertical plane, pointing up.
        Frame3 rafter = Frame3.ForMember(new Point3D(4, 0, 4), 0);
        double h = Math.Sqrt(0.5);
        // The 4 m by 4 m rafter has x along (4,0,4)/√32 = (h,0,h).
        Near(new Point3D(h, 0, h), rafter.Ex);
        Near(new Point3D(-h, 0, h), rafter.Ey);
        // z = x × y = (0·h − h·0, h·(−h) − h·h, h·0 − 0·(−h)) = (0, −1, 0).
        Near(new Point3D(0, -1, 0), rafter.Ez);
        // β = 90°: y becomes the old z, z the old −y.
        Frame3 turned = Frame3.ForMember(new Point3D(4, 0, 4), 90);
        Near(rafter.Ez, turned.Ey);
        Near(-rafter.Ey, turned.Ez);
        // Going to local axes and back returns the original point.
        Near(new Point3D(1, 2, 3), rafter.ToGlobal(rafter.ToLocal(new Point3D(1, 2, 3))));
    }

    [Fact]
    public void BoxGrowth()
    {
        Box3D b = Box3D.Empty;
        Assert.True(b.IsEmpty);
        // An empty box intersects nothing, not even a zero-size box at the origin.
        Assert.False(b.Intersects(new Box3D(Point3D.Zero, Point3D.Zero)));
        b = b.Include(new Point3D(1, 2, 3)).Include(new Point3D(-1, 0, 3));
        Assert.False(b.IsEmpty);
        Near(new Point3D(-1, 0, 3), b.Min);
        Near(new Point3D(1, 2, 3), b.Max);
        // The box spans (2,2,0), so its diagonal is √8.
        Assert.Equal(Math.Sqrt(8), b.Diagonal, 12);
        // Union with Empty leaves the box as it was; the single point (0,0,5) then raises only
        // Max.Z.
        Box3D u = b.Union(Box3D.Empty).Union(Box3D.FromPoints(new Point3D(0, 0, 5)));
        Near(new Point3D(1, 2, 5), u.Max);
        // The box reaches x = 1 and the other starts at x = 1.5, so they do not meet.
        Assert.False(b.Intersects(new Box3D(new Point3D(1.5, 0, 0), new Point3D(2, 1, 3))));
        // Inflated by 0.5 the box reaches x = 1.5, exactly where the other begins, and touching
        // counts as intersecting.
        Assert.True(b.Inflate(0.5).Intersects(new Box3D(new Point3D(1.5, 0, 0), new Point3D(2, 1, 3))));
    }

    [Fact]
    public void RegionTriangulationKeepsEdgesAndHoles()
    {
        // 10 × 10 outline, a 2 × 2 opening, a grid of inner points and one extra edge to keep.
        var x = new List<double> { 0, 10, 10, 0, 4, 4, 6, 6, 1, 8.5 };
        // Indices 0–3 are the outline, 4–7 the opening and 8–9 the ends of the extra edge.
        var y = new List<double> { 0, 0, 10, 10, 4, 6, 6, 4, 8.5, 8.8 };
        // The 81 grid points minus the 25 in the block 3..7 × 3..7 add 56 inner points; the small
        // offsets move each point off the exact lattice.
        for (int i = 1; i < 10; i++)
            for (int j = 1; j < 10; j++)
                if ((i < 3 || i > 7 || j < 3 || j > 7))
                { x.Add(i + 0.001 * j); y.Add(j + 0.0007 * i); }
        double[] xs = x.ToArray(), ys = y.ToArray();
        var loops = new List<int[]> { new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 } };   // the opening runs clockwise
        var extra = new List<int[]> { new[] { 8, 9 } };
        List<int[]> tris = Triangulation.Region(xs, ys, loops, extra);
        double sum = 0;
        bool keptExtra = false;
        foreach (int[] t in tris)
        {
            // Half the 2-D cross product of two triangle edges; it is positive only for a
            // counter-clockwise triangle.
            double a = ((xs[t[1]] - xs[t[0]]) * (ys[t[2]] - ys[t[0]]) - (ys[t[1]] - ys[t[0]]) * (xs[t[2]] - xs[t[0]])) / 2;
            Assert.True(a > 0);
            sum += a;
            // Checks all three edges of the triangle for 8–9 in either direction.
            for (int k = 0; k < 3; k++)
                if ((t[k] == 8 && t[(k + 1) % 3] == 9) || (t[k] == 9 && t[(k + 1) % 3] == 8)) keptExtra = true;
        }
        // 100 for the outline minus 4 for the opening: the triangles cover the region and leave
        // the hole empty.
        Assert.Equal(96, sum, 9);
        Assert.True(keptExtra);
        Assert.True(Triangulation.Inside(xs, ys, loops, 1, 1));
        // (5,5) lies inside the opening, so it counts as outside the region.
        Assert.False(Triangulation.Inside(xs, ys, loops, 5, 5));
        // The two diagonals cross at (1,1).
        Assert.True(Triangulation.SegmentsMeet(0, 0, 2, 2, 0, 2, 2, 0, 1e-9));
        // Parallel segments at y = 0 and y = 1 never meet.
        Assert.False(Triangulation.SegmentsMeet(0, 0, 1, 0, 0, 1, 1, 1, 1e-9));
    }
}
