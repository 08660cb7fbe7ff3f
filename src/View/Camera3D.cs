/*
 * The view camera: a target point at the centre of the viewport, an orthonormal basis (Right and
 * Up on screen, Forward into it) and a scale in pixels per model unit at the target. Orthographic
 * by default; with Perspective the eye stands back along Forward at the distance where a 40°
 * vertical field of view gives the same scale at the target. Project maps a model point to
 * pixels (y down) and a depth of 0 (nearest) … 1 (farthest) over the range set by
 * SetDepthRange; Ray, PointOnPlane, PointAtDepthOf and ScreenDistanceToSegment map back for
 * picking. Orbit turns about the vertical axis and tilts between straight down and straight up.
 * The standard views and the isometric corner follow the static Vertical axis: with Y up the
 * model's −Z takes the place of +Y.
 */
using System.Drawing;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.View;

/// <summary>The named view directions.</summary>
public enum StandardView { Isometric, Top, Front, Right }

/// <summary>The corner an isometric view looks from, in order around the plan.</summary>
public enum IsoCorner { FrontLeft, FrontRight, BackRight, BackLeft }

/// <summary>The model axis drawn upright.</summary>
public enum VerticalAxis { Z, Y }

/// <summary>A projected point: pixels, depth 0 (near) … 1 (far), and whether it lies in front of the eye.</summary>
public struct ScreenPoint
{
    public double X, Y, Depth;
    public bool Visible;

    public ScreenPoint(double x, double y, double depth, bool visible)
    {
        X = x; Y = y; Depth = depth; Visible = visible;
    }

    public PointF ToPointF() => new((float)X, (float)Y);
}

/// <summary>Projection between the model and the screen, and the view navigation.</summary>
public sealed class Camera3D
{
    /// <summary>The model axis shown upright by the standard views.</summary>
    public static VerticalAxis Vertical { get; set; } = VerticalAxis.Z;
    /// <summary>The corner the isometric view looks from.</summary>
    public static IsoCorner DefaultIsoCorner { get; set; } = IsoCorner.FrontRight;

    private const double FieldOfView = 40 * Math.PI / 180;
    private const double OrbitPerPixel = 0.5 * Math.PI / 180;
    private static readonly double IsoElevation = Math.Atan(1 / Math.Sqrt(2));

    private Box3D _depthBox = Box3D.Empty;
    private double _zMin = -1, _zMax = 1;
    private string? _viewName;

    public Camera3D() => SetStandardView(StandardView.Isometric);

    /// <summary>The model point at the centre of the viewport.</summary>
    public Point3D Target { get; private set; }
    public Point3D Right { get; private set; } = Point3D.UnitX;
    public Point3D Up { get; private set; } = Point3D.UnitZ;
    /// <summary>The viewing direction, into the screen.</summary>
    public Point3D Forward { get; private set; } = Point3D.UnitY;
    /// <summary>Pixels per model unit at the target.</summary>
    public double Scale { get; private set; } = 40;
    public Size Viewport { get; private set; } = new(800, 600);
    public bool Perspective { get; set; }

    public Camera3D Clone() => (Camera3D)MemberwiseClone();

    public void SetViewport(Size size) => Viewport = size;

    public void SetScale(double scale) => Scale = scale;

    /// <summary>The depth range covers this box, seen from the current direction.</summary>
    public void SetDepthRange(Box3D box)
    {
        _depthBox = box;
        UpdateDepth();
    }

    /// <summary>Pixels per unit distance in perspective: the focal length.</summary>
    private double Focal => 0.5 * Math.Max(1, Viewport.Height) / Math.Tan(FieldOfView / 2);
    private double EyeDistance => Focal / Scale;
    private Point3D Eye => Target - Forward * EyeDistance;
    private double Near => 1e-3 * EyeDistance;

    public ScreenPoint Project(Point3D p)
    {
        Point3D rel = p - Target;
        double z = Point3D.Dot(rel, Forward);
        double depth = (z - _zMin) / (_zMax - _zMin);
        double x = Point3D.Dot(rel, Right), y = Point3D.Dot(rel, Up);
        double cx = Viewport.Width / 2.0, cy = Viewport.Height / 2.0;
        if (!Perspective)
            return new ScreenPoint(cx + x * Scale, cy - y * Scale, depth, true);
        double ze = z + EyeDistance;                       // distance in front of the eye
        double k = Focal / Math.Max(ze, Near);
        return new ScreenPoint(cx + x * k, cy - y * k, depth, ze > Near);
    }

    /// <summary>Model units per pixel at the target.</summary>
    public double WorldPerPixel() => 1 / Scale;

    /// <summary>Model units per pixel at the depth of <paramref name="p"/>.</summary>
    public double WorldPerPixel(Point3D p)
    {
        if (!Perspective) return 1 / Scale;
        return Math.Max(Point3D.Dot(p - Eye, Forward), Near) / Focal;
    }

    /// <summary>The line of sight through a pixel: from the eye in perspective, else from the
    /// target's depth, along the view.</summary>
    public void Ray(double x, double y, out Point3D origin, out Point3D dir)
    {
        double sx = x - Viewport.Width / 2.0, sy = y - Viewport.Height / 2.0;
        if (Perspective)
        {
            origin = Eye;
            dir = (Forward * Focal + Right * sx - Up * sy).Normalized();
        }
        else
        {
            origin = Target + Right * (sx / Scale) - Up * (sy / Scale);
            dir = Forward;
        }
    }

    /// <summary>Where the line of sight through a pixel meets the plane; false when it runs
    /// parallel, or in perspective when the plane lies behind the eye.</summary>
    public bool PointOnPlane(double x, double y, WorkPlane plane, out Point3D p)
    {
        Ray(x, y, out Point3D o, out Point3D d);
        if (!plane.Intersect(o, d, out p)) return false;
        return !Perspective || Point3D.Dot(p - o, d) > 0;
    }

    /// <summary>The point under a pixel at the view depth of <paramref name="at"/>.</summary>
    public Point3D PointAtDepthOf(double x, double y, Point3D at)
    {
        Ray(x, y, out Point3D o, out Point3D d);
        double t = Perspective ? Point3D.Dot(at - o, Forward) / Point3D.Dot(d, Forward) : Point3D.Dot(at - o, d);
        return o + d * t;
    }

    /// <summary>Cuts a segment to the part in front of the eye; false when none is. Every
    /// segment is kept whole in an orthographic view.</summary>
    public bool ClipSegment(ref Point3D a, ref Point3D b)
    {
        if (!Perspective) return true;
        Point3D eye = Eye;
        double near = 2 * Near;
        double za = Point3D.Dot(a - eye, Forward) - near, zb = Point3D.Dot(b - eye, Forward) - near;
        if (za <= 0 && zb <= 0) return false;
        if (za < 0) a = a + (b - a) * (za / (za - zb));
        else if (zb < 0) b = b + (a - b) * (zb / (zb - za));
        return true;
    }

    /// <summary>
    /// Pixel distance from (x, y) to the projected segment a–b; <paramref name="frac"/> is where
    /// along a–b (0…1, in model length) the nearest point lies.
    /// </summary>
    public double ScreenDistanceToSegment(double x, double y, Point3D a, Point3D b, out double frac)
    {
        frac = 0;
        Point3D ca = a, cb = b;
        if (!ClipSegment(ref ca, ref cb)) return double.MaxValue;
        Point3D ab = b - a;
        double len2 = ab.LengthSquared;
        double ta = len2 > 0 ? Point3D.Dot(ca - a, ab) / len2 : 0, tb = len2 > 0 ? Point3D.Dot(cb - a, ab) / len2 : 0;

        ScreenPoint pa = Project(ca), pb = Project(cb);
        double dx = pb.X - pa.X, dy = pb.Y - pa.Y, l2 = dx * dx + dy * dy;
        double s = l2 > 0 ? Math.Max(0, Math.Min(1, ((x - pa.X) * dx + (y - pa.Y) * dy) / l2)) : 0;
        double ex = pa.X + s * dx - x, ey = pa.Y + s * dy - y;

        // Equal pixel steps are unequal model steps in perspective: 1/depth runs linearly on screen.
        double u = s;
        if (Perspective)
        {
            Point3D eye = Eye;
            double za = Point3D.Dot(ca - eye, Forward), zb = Point3D.Dot(cb - eye, Forward);
            double den = (1 - s) * zb + s * za;
            u = den > 0 ? s * za / den : s;
        }
        frac = ta + u * (tb - ta);
        return Math.Sqrt(ex * ex + ey * ey);
    }

    /// <summary>Moves the view by a pixel offset: the model follows the pointer.</summary>
    public void Pan(double dx, double dy)
    {
        Target = Target - Right * (dx / Scale) + Up * (dy / Scale);
        UpdateDepth();
    }

    /// <summary>Multiplies the scale, keeping the model point under <paramref name="at"/> in place.</summary>
    public void ZoomAt(Point at, double factor)
    {
        Point3D off = Right * ((at.X - Viewport.Width / 2.0) / Scale) - Up * ((at.Y - Viewport.Height / 2.0) / Scale);
        Scale *= factor;
        Target = Target + off * (1 - 1 / factor);
        UpdateDepth();
    }

    /// <summary>Turns the view about the vertical axis through the target (dx) and tilts it
    /// (dy, dragging down looks from higher up), never past straight down or straight up.</summary>
    public void Orbit(double dx, double dy)
    {
        AxesOf(Vertical, out _, out _, out Point3D e3);
        Rotate(e3, -dx * OrbitPerPixel);
        double el = Math.Asin(Math.Max(-1, Math.Min(1, -Point3D.Dot(Forward, e3))));
        double to = Math.Max(-Math.PI / 2, Math.Min(Math.PI / 2, el + dy * OrbitPerPixel));
        Rotate(Right, el - to);
        _viewName = null;
        UpdateDepth();
    }

    /// <summary>Turns the view to a standard direction; the target and scale stay.</summary>
    public void SetStandardView(StandardView v)
    {
        double deg = Math.PI / 180;
        switch (v)
        {
            case StandardView.Top: SetDirection(-90 * deg, 90 * deg); break;
            case StandardView.Front: SetDirection(-90 * deg, 0); break;
            case StandardView.Right: SetDirection(0, 0); break;
            default: SetDirection(CornerAzimuth(DefaultIsoCorner), IsoElevation); break;
        }
        _viewName = v == StandardView.Isometric ? "isometric" : v.ToString().ToLowerInvariant();
    }

    /// <summary>Looks straight at the plane from its normal side, with its U axis to the right
    /// and V up.</summary>
    public void LookAtPlane(WorkPlane plane)
    {
        Point3D u = plane.U.Normalized(Point3D.UnitX);
        Point3D v = (plane.V - u * Point3D.Dot(plane.V, u)).Normalized(u.AnyPerpendicular());
        Right = u;
        Up = v;
        Forward = -Point3D.Cross(u, v);
        _viewName = "plane " + plane.Name;
        UpdateDepth();
    }

    /// <summary>Frames the box in the viewport with a margin in pixels, and sets the depth range to it.</summary>
    public void Fit(Box3D box, double marginPx)
    {
        if (!box.IsEmpty)
        {
            Point3D c = box.Center;
            double halfW = 0, halfH = 0;
            foreach (Point3D corner in Corners(box))
            {
                halfW = Math.Max(halfW, Math.Abs(Point3D.Dot(corner - c, Right)));
                halfH = Math.Max(halfH, Math.Abs(Point3D.Dot(corner - c, Up)));
            }
            double w = Math.Max(1, Viewport.Width - 2 * marginPx), h = Math.Max(1, Viewport.Height - 2 * marginPx);
            double s = Math.Min(halfW > 0 ? w / (2 * halfW) : double.PositiveInfinity,
                                halfH > 0 ? h / (2 * halfH) : double.PositiveInfinity);
            Target = c;
            if (!double.IsInfinity(s)) Scale = s;
        }
        SetDepthRange(box);
    }

    /// <summary>The view direction and projection, for the status bar.</summary>
    public string Describe()
    {
        string name = _viewName;
        if (name is null)
        {
            AxesOf(Vertical, out Point3D e1, out Point3D e2, out Point3D e3);
            Point3D d = -Forward;
            double az = Math.Atan2(Point3D.Dot(d, e2), Point3D.Dot(d, e1)) * 180 / Math.PI;
            double el = Math.Asin(Math.Max(-1, Math.Min(1, Point3D.Dot(d, e3)))) * 180 / Math.PI;
            name = $"azimuth {(az + 360) % 360:0}°, elevation {el:0}°";
        }
        return name + (Perspective ? ", perspective" : ", orthographic");
    }

    /// <summary>The signs of the direction the corner looks from, e.g. "+X −Y +Z".</summary>
    public static string CornerText(IsoCorner corner)
    {
        Point3D d = Direction(Vertical, CornerAzimuth(corner), IsoElevation);
        static string S(double v, string axis) => (v > 0 ? "+" : "−") + axis;
        return S(d.X, "X") + " " + S(d.Y, "Y") + " " + S(d.Z, "Z");
    }

    // ---- helpers ----

    /// <summary>The plan axes e1, e2 and the upright e3 in model coordinates: with Y up the
    /// plan's second axis is −Z, so the frame stays right-handed and the front is seen from +Z.</summary>
    private static void AxesOf(VerticalAxis up, out Point3D e1, out Point3D e2, out Point3D e3)
    {
        e1 = Point3D.UnitX;
        e2 = up == VerticalAxis.Z ? Point3D.UnitY : -Point3D.UnitZ;
        e3 = up == VerticalAxis.Z ? Point3D.UnitZ : Point3D.UnitY;
    }

    private static double CornerAzimuth(IsoCorner c) => c switch
    {
        IsoCorner.FrontLeft => -135 * Math.PI / 180,
        IsoCorner.FrontRight => -45 * Math.PI / 180,
        IsoCorner.BackRight => 45 * Math.PI / 180,
        _ => 135 * Math.PI / 180,
    };

    /// <summary>The unit direction from the target toward the eye.</summary>
    private static Point3D Direction(VerticalAxis up, double az, double el)
    {
        AxesOf(up, out Point3D e1, out Point3D e2, out Point3D e3);
        return (e1 * Math.Cos(az) + e2 * Math.Sin(az)) * Math.Cos(el) + e3 * Math.Sin(el);
    }

    private void SetDirection(double az, double el)
    {
        AxesOf(Vertical, out Point3D e1, out Point3D e2, out _);
        Point3D d = Direction(Vertical, az, el);
        Right = e1 * -Math.Sin(az) + e2 * Math.Cos(az);
        Up = Point3D.Cross(d, Right);
        Forward = -d;
        UpdateDepth();
    }

    /// <summary>Rotates the basis about a unit axis (right-hand rule).</summary>
    private void Rotate(Point3D axis, double angle)
    {
        Right = Turn(Right, axis, angle);
        Up = Turn(Up, axis, angle);
        Forward = Turn(Forward, axis, angle);
    }

    private static Point3D Turn(Point3D v, Point3D k, double a)
        => v * Math.Cos(a) + Point3D.Cross(k, v) * Math.Sin(a) + k * (Point3D.Dot(k, v) * (1 - Math.Cos(a)));

    private static Point3D[] Corners(Box3D b) =>
    [
        new(b.Min.X, b.Min.Y, b.Min.Z), new(b.Max.X, b.Min.Y, b.Min.Z), new(b.Min.X, b.Max.Y, b.Min.Z), new(b.Max.X, b.Max.Y, b.Min.Z),
        new(b.Min.X, b.Min.Y, b.Max.Z), new(b.Max.X, b.Min.Y, b.Max.Z), new(b.Min.X, b.Max.Y, b.Max.Z), new(b.Max.X, b.Max.Y, b.Max.Z),
    ];

    /// <summary>The depth range: the box's extent along the view, from the target, padded a little
    /// so its faces do not sit on 0 and 1.</summary>
    private void UpdateDepth()
    {
        double lo = double.MaxValue, hi = double.MinValue;
        if (!_depthBox.IsEmpty)
            foreach (Point3D c in Corners(_depthBox))
            {
                double z = Point3D.Dot(c - Target, Forward);
                lo = Math.Min(lo, z);
                hi = Math.Max(hi, z);
            }
        else { lo = -1; hi = 1; }
        double pad = Math.Max(1e-6, 0.01 * (hi - lo));
        _zMin = lo - pad;
        _zMax = hi + pad;
    }
}
