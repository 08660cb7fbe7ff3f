/*
 * Checks Camera3D in both orthographic and perspective modes: a projected pixel must map back to
 * its point through depth, ray, work plane and segment picking. It also checks that each standard
 * view puts the world axes where its name says, for either vertical axis, and that a two-member
 * frame rendered through DrawList and GdiBackend paints pixels along its members. The last test
 * checks how PrintPalette turns colours for paper. The static camera settings that the tests
 * change are restored in a finally block.
 */
using System.Drawing;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.View;

public class ViewTests
{
    /// <summary>
    /// The fit, orbit, pan and a zoom about an off-centre pixel leave a view that is not
    /// axis-aligned, so picking is exercised with a general transform.
    /// </summary>
    static Camera3D NewCamera(bool perspective)
    {
        var cam = new Camera3D { Perspective = perspective };
        cam.SetViewport(new Size(800, 600));
        cam.Fit(new Box3D(new Point3D(-2, -3, 0), new Point3D(6, 4, 5)), 60);
        cam.Orbit(37, -23);
        cam.Pan(15, -8);
        cam.ZoomAt(new Point(500, 200), 1.3);
        return cam;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PickingFindsWhatWasProjected(bool perspective)
    {
        Camera3D cam = NewCamera(perspective);
        var p = new Point3D(3.2, -1.1, 2.4);
        ScreenPoint s = cam.Project(p);
        Assert.True(s.Visible);

        // Back from the pixel at the point's depth, and along the ray through it.
        Assert.True(cam.PointAtDepthOf(s.X, s.Y, p).DistanceTo(p) < 1e-6);
        cam.Ray(s.X, s.Y, out Point3D o, out Point3D d);
        // Projects p onto the ray, o + d·((p − o)·d), which treats d as a unit vector, and expects
        // to get p back.
        Point3D along = o + d * Point3D.Dot(p - o, d);
        Assert.True(along.DistanceTo(p) < 1e-6);

        // The work plane through the point gives the point itself.
        WorkPlane plane = WorkPlane.PlanXY(p.Z);
        Assert.True(cam.PointOnPlane(s.X, s.Y, plane, out Point3D hit));
        Assert.True(hit.DistanceTo(p) < 1e-6);

        // A member picked at the pixel of its point at 30 % of its length: distance 0, fraction 0.3.
        var a = new Point3D(-1, 2, 0.5);
        var b = new Point3D(5, -2, 4);
        // The point 30 % of the way from a to b is projected, and the distance from that pixel to
        // the segment must be zero with fraction 0.3.
        ScreenPoint m = cam.Project(a + (b - a) * 0.3);
        Assert.True(cam.ScreenDistanceToSegment(m.X, m.Y, a, b, out double frac) < 1e-6);
        Assert.Equal(0.3, frac, 6);
    }

    [Fact]
    public void StandardViewsPutTheAxesWhereTheirNamesSay()
    {
        var cam = new Camera3D();
        cam.SetViewport(new Size(800, 600));
        VerticalAxis saved = Camera3D.Vertical;
        IsoCorner corner = Camera3D.DefaultIsoCorner;
        try
        {
            // (screen right, screen up, into the screen) for each view and vertical axis
            void Check(VerticalAxis up, StandardView v, Point3D right, Point3D upward, Point3D into)
            {
                Camera3D.Vertical = up;
                cam.SetStandardView(v);
                // A depth range is set around the test points, inside ±5, before projecting them.
                cam.SetDepthRange(new Box3D(new Point3D(-5, -5, -5), new Point3D(5, 5, 5)));
                ScreenPoint o = cam.Project(Point3D.Zero), r = cam.Project(right), u = cam.Project(upward), i = cam.Project(into);
                // Screen rows grow downward, so "up" shows as a smaller Y, and "into the screen"
                // shows as a larger Depth at the same pixel.
                Assert.True(r.X - o.X > 1 && Math.Abs(r.Y - o.Y) < 1e-6, $"{up} {v}: right");
                Assert.True(o.Y - u.Y > 1 && Math.Abs(u.X - o.X) < 1e-6, $"{up} {v}: up");
                Assert.True(i.Depth > o.Depth && Math.Abs(i.X - o.X) < 1e-6 && Math.Abs(i.Y - o.Y) < 1e-6, $"{up} {v}: depth");
            }
            Point3D X = Point3D.UnitX, Y = Point3D.UnitY, Z = Point3D.UnitZ;
            Check(VerticalAxis.Z, StandardView.Top, X, Y, -Z);
            // With Z up, the front view looks along +Y, so Y goes into the screen.
            Check(VerticalAxis.Z, StandardView.Front, X, Z, Y);
            Check(VerticalAxis.Z, StandardView.Right, Y, Z, -X);
            Check(VerticalAxis.Y, StandardView.Top, X, -Z, -Y);
            // With Y up, the front view looks along −Z, and "right" keeps screen right as +X.
            Check(VerticalAxis.Y, StandardView.Front, X, Y, -Z);
            Check(VerticalAxis.Y, StandardView.Right, -Z, Y, -X);

            // Isometric from the front right with Z up: looking from +X −Y +Z, Z stays upright.
            Camera3D.Vertical = VerticalAxis.Z;
            Camera3D.DefaultIsoCorner = IsoCorner.FrontRight;
            cam.SetStandardView(StandardView.Isometric);
            Assert.Equal("+X −Y +Z", Camera3D.CornerText(IsoCorner.FrontRight));
            Point3D eye = -cam.Forward;
            // The eye direction −Forward must be a positive multiple of (1, −1, 1): equal X and Z,
            // Y the negative of X, and X positive.
            Assert.True(Math.Abs(eye.X - eye.Z) < 1e-9 && Math.Abs(eye.X + eye.Y) < 1e-9 && eye.X > 0);
            ScreenPoint o2 = cam.Project(Point3D.Zero), z2 = cam.Project(Z);
            // The Z axis projects straight up: the same pixel column and a smaller Y.
            Assert.True(Math.Abs(z2.X - o2.X) < 1e-9 && z2.Y < o2.Y);
        }
        finally
        {
            Camera3D.Vertical = saved;
            Camera3D.DefaultIsoCorner = corner;
        }
    }

    [Fact]
    public void TwoMemberFrameIsPaintedWhereTheMembersAre()
    {
        var model = new DrawingModel();
        Node n1 = model.AddNode(new Point3D(0, 0, 0));
        Node n2 = model.AddNode(new Point3D(0, 0, 4));
        Node n3 = model.AddNode(new Point3D(6, 0, 4));
        model.AddLine(n1, n2);
        model.AddLine(n2, n3);

        var cam = new Camera3D();
        var size = new Size(400, 300);
        cam.SetViewport(size);
        cam.SetStandardView(StandardView.Front);
        cam.Fit(new Box3D(new Point3D(0, 0, 0), new Point3D(6, 0, 4)), 60);

        var list = new DrawList();
        // Node ids are turned off so that only the members put ink near the checked points.
        Renderer.DrawModel(list.Current, cam, model, null, null, new RenderOptions { ShowNodeIds = false });
        using var bmp = new Bitmap(size.Width, size.Height);
        using (Graphics g = Graphics.FromImage(bmp))
            new GdiBackend(g, size).Draw(list, cam);

        Color bg = list.Background;
        // Checks a 3×3 pixel block around the rounded projection for any colour other than the
        // background, which allows for the pixel the line falls on differing from the rounded one.
        bool Painted(Point3D at)
        {
            ScreenPoint s = cam.Project(at);
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                    if (bmp.GetPixel((int)Math.Round(s.X) + dx, (int)Math.Round(s.Y) + dy).ToArgb() != bg.ToArgb())
                        return true;
            return false;
        }
        Assert.True(Painted(new Point3D(0, 0, 2)), "column");
        Assert.True(Painted(new Point3D(3, 0, 4)), "beam");
        // Inside the frame, away from both members, nothing is drawn.
        Assert.False(Painted(new Point3D(3, 0, 2)), "empty bay");
    }

    [Fact]
    public void PrintInksTurnForPaper()
    {
        // Near-gray inks swap light for dark, bright colours are darkened to a fixed luminance,
        // dark colours and alpha stay.
        Assert.Equal(Color.FromArgb(200, 25, 25, 25), PrintPalette.Ink(Color.FromArgb(200, 255, 255, 255)));
        // White with alpha 200 becomes dark gray 25 with the alpha kept, and black becomes light
        // gray 215.
        Assert.Equal(Color.FromArgb(255, 215, 215, 215), PrintPalette.Ink(Color.Black));
        // Yellow (255, 255, 0) is darkened to (172, 172, 0), while pure red passes through
        // unchanged.
        Assert.Equal(Color.FromArgb(255, 172, 172, 0), PrintPalette.Ink(Color.FromArgb(255, 255, 0)));
        Assert.Equal(Color.FromArgb(255, 0, 0), PrintPalette.Ink(Color.FromArgb(255, 0, 0)));

        var list = new DrawList();
        list.Current.Line(Point3D.Zero, Point3D.UnitX, Color.White);
        // Apply sets a white background and the Print flag and inks each line, so the white line
        // becomes gray 25.
        PrintPalette.Apply(list);
        Assert.Equal(Color.White, list.Background);
        Assert.True(list.Print);
        Assert.Equal(Color.FromArgb(255, 25, 25, 25), list.Current.Lines[0].Color);
    }
}
