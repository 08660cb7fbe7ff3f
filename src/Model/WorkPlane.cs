/*
 * Models a plane in 3D by an origin and two orthonormal axes and maps between world points and
 * in-plane (u, v) coordinates. Each plane carries a grid that is either a uniform spacing or a
 * list of cell distances. TryParseGrid and FormatGrid fill and print the distance lists, and
 * Positions turns them into cumulative line offsets. Drawn can re-centre even patterns, and
 * GridBounds, TrySnapToGrid and SnapAxis use those lines for drawing and snapping. Axis changes go
 * through SetAxes, which keeps U and V unit length and perpendicular, and Clone copies the lists
 * so that no two planes share a grid.
 */
namespace SOLLAVIK.Frame3D.Model;

using SOLLAVIK.Frame3D.Geometry;

/// <summary>
/// A named 3D working plane: an origin plus two orthonormal in-plane axes. Plan view is XY
/// at the working elevation; Elevation / Side are XZ and YZ; a plane chosen by three points
/// is an arbitrary one. Each plane carries its own grid spacing per axis, used for drawing
/// and snapping, and a Normal for picking points by casting a ray onto the plane.
/// </summary>
public sealed class WorkPlane
{
    /// <summary>
    /// Defaults builds each standard plane's grid from these: 10 cells of 2, giving lines at 0
    /// through 20 along both axes.
    /// </summary>
    public const int DefaultCount = 10;
    public const double DefaultSpacing = 2d;

    public int Id { get; set; }
    public string Name { get; set; } = "XY";
    public WorkPlaneKind Kind { get; set; } = WorkPlaneKind.XY;

    private Point3D _origin = Point3D.Zero;
    public Point3D Origin { get => _origin; set => _origin = value; }
    private Point3D _u = Point3D.UnitX;         // unit vector, in-plane, along the grid's U axis
    private Point3D _v = Point3D.UnitY;         // unit vector, in-plane, along the grid's V axis
    public Point3D U => _u;
    public Point3D V => _v;

    /// <summary>Unit normal of the plane, the cross product of the two axes.</summary>
    public Point3D Normal => Point3D.Cross(_u, _v);

    /// <summary>Grid spacing along the U axis.</summary>
    public double GridSpacing { get; set; } = 1.0;
    /// <summary>Grid spacing along the V axis. Zero follows <see cref="GridSpacing"/>.</summary>
    public double GridSpacingV { get; set; }
    /// <summary>Half the drawn grid extent.</summary>
    public double GridExtent { get; set; } = 10.0;

    /// <summary>When true, even grids keep their authored line positions instead of being
    /// re-centred on the view centre.</summary>
    public static bool AnchorGrid { get; set; } = true;

    /// <summary>Effective U spacing, never zero: falls back to 1.</summary>
    public double SpacingU => GridSpacing > 0 ? GridSpacing : 1.0;
    /// <summary>Effective V spacing, never zero - falls back to <see cref="SpacingU"/>.</summary>
    public double SpacingV => GridSpacingV > 0 ? GridSpacingV : SpacingU;

    /// <summary>The distances between consecutive grid lines along U. Null or empty means a
    /// uniform grid of <see cref="GridSpacing"/>.</summary>
    public List<double>? DistancesU { get; set; }
    /// <summary>The V counterpart of <see cref="DistancesU"/>.</summary>
    public List<double>? DistancesV { get; set; }

    /// <summary>Cumulative line positions along U as offsets from the origin - lines[0] = 0,
    /// lines[i+1] = lines[i] + DistancesU[i]. Null when <see cref="DistancesU"/> is null or empty.</summary>
    public double[]? LinesU => Positions(DistancesU);
    /// <summary>The V counterpart of <see cref="LinesU"/>.</summary>
    public double[]? LinesV => Positions(DistancesV);

    /// <summary>The U line positions actually drawn: an even grid is re-centred on
    /// <paramref name="centre"/> in whole spacings unless <see cref="AnchorGrid"/> is set;
    /// uneven grids keep their authored positions. Null when the grid is absent.</summary>
    public double[]? DrawnLinesU(double centre) => Drawn(DistancesU, centre);
    /// <summary>The V counterpart of <see cref="DrawnLinesU"/>.</summary>
    public double[]? DrawnLinesV(double centre) => Drawn(DistancesV, centre);

    /// <summary>Even grid = every cell equal; an empty list is not even.</summary>
    public static bool IsEven(List<double>? d)
    {
        // Each cell is compared with the first, within 1e-9 relative to it (absolute 1e-9 below
        // 1), so [3, 3.0000000001] counts as even.
        if (d == null || d.Count == 0) return false;
        foreach (double x in d)
            if (Math.Abs(x - d[0]) > 1e-9 * Math.Max(1d, d[0])) return false;
        return true;
    }

    private static double[]? Drawn(List<double>? d, double centre)
    {
        var lines = Positions(d);
        // Uneven patterns, and every pattern while AnchorGrid is set, keep their authored offsets
        // from the origin.
        if (lines == null || !IsEven(d) || AnchorGrid) return lines;
        double s = d![0];
        double span = s * d.Count;
        // The first line goes half the span below the centre, rounded to a whole cell so lines
        // stay on multiples of s. With 10 cells of 2 and centre 7, (7 − 10) / 2 = −1.5 rounds to
        // −2, giving lines −4 to 16.
        double z = Math.Round((centre - span / 2.0) / s) * s;
        // Positions builds a new array on every call, so rewriting it here changes no stored
        // state.
        for (int i = 0; i < lines.Length; i++) lines[i] = z + i * s;
        return lines;
    }

    private static double[]? Positions(List<double>? d)
    {
        if (d == null || d.Count == 0) return null;
        // p[0] stays 0 from array initialisation. Distances [5, 3, 3] give [0, 5, 8, 11], one more
        // line than cells.
        var p = new double[d.Count + 1];
        for (int i = 0; i < d.Count; i++) p[i + 1] = p[i] + d[i];
        return p;
    }

    /// <summary>Smallest cell size along U; the spacing when there is no distances list.</summary>
    public double StepU => Smallest(DistancesU, SpacingU);
    /// <summary>The V counterpart of <see cref="StepU"/>.</summary>
    public double StepV => Smallest(DistancesV, SpacingV);
    /// <summary>Smallest distance in the list, or <paramref name="fallback"/> when null or empty.</summary>
    private static double Smallest(List<double>? d, double fallback)
    {
        if (d == null || d.Count == 0) return fallback;
        double s = double.MaxValue;
        foreach (double x in d) s = Math.Min(s, x);
        return s;
    }

    /// <summary>Parse grid spacing text: either a single positive number (a uniform spacing) or
    /// a list of distances parsed by GridSystem. Values are converted with
    /// <paramref name="toModel"/>. At most 2000 distances. Returns false, with
    /// <paramref name="error"/>.</summary>
    public static bool TryParseGrid(string? text, Func<double, double> toModel,
        out double spacing, out List<double>? distances, out string error)
    {
        spacing = 0;
        distances = null;
        error = "";
        // Null input is treated as empty text.
        text = (text ?? "").Trim();
        // A lone number - no @, *, spaces or ; separators - is a uniform spacing.
        if (text.IndexOfAny(new[] { '@', '*', ' ', ';' }) < 0
            && GridSystem.TryParseNumber(text, out double single))
        {
            // The negated comparison also rejects NaN, since NaN > 0 is false.
            if (!(single > 0)) { error = "The spacing must be positive."; return false; }
            // A uniform spacing leaves distances null, so the plane falls back to GridSpacing
            // alone.
            spacing = toModel(single);
            return true;
        }
        // Anything else is parsed as a distance list, and GridSystem's error text is passed out
        // unchanged.
        if (!GridSystem.TryParseDistances(text, out var list, out error)) return false;
        if (list.Count > 2000)
        {
            error = "Too many grid lines (more than 2000).";
            return false;
        }
        // Conversion happens in place, after the count check, on the list GridSystem returned.
        for (int i = 0; i < list.Count; i++) list[i] = toModel(list[i]);
        distances = list;
        // spacing reports the first converted cell, so a caller setting GridSpacing gets a value
        // matching the start of the pattern.
        spacing = list[0];
        return true;
    }

    /// <summary>Formats the distances list back into a space-separated string such as
    /// "5 4@3 5", converting each value with <paramref name="toDisplay"/>. Adjacent equal
    /// distances run-length-encode into an `n@value` run.</summary>
    public static string FormatGrid(List<double> d, Func<double, double> toDisplay)
    {
        var parts = new List<string>();
        int i = 0;
        while (i < d.Count)
        {
            int j = i;
            while (j + 1 < d.Count && Math.Abs(d[j + 1] - d[i]) < 1e-9 * Math.Max(1d, Math.Abs(d[i]))) j++;
            int n = j - i + 1;
            // Only the run's first value is converted and printed, so tiny differences inside a
            // run are not shown.
            string value = GridSystem.FormatNumber(toDisplay(d[i]));
            parts.Add(n > 1 ? n + "@" + value : value);
            i = j + 1;
        }
        return string.Join(" ", parts);
    }

    /// <summary>The U/V range of the drawn grid lines around <paramref name="centre"/>; without
    /// a distances list, ±GridExtent about the centre.</summary>
    public void GridRange(PointD centre,
        out double u0, out double u1, out double v0, out double v1)
    {
        double extent = GridExtent;
        var lu = DrawnLinesU(centre.X);
        var lv = DrawnLinesV(centre.Y);
        // Without a pattern the range is exactly ±GridExtent about the unrounded centre.
        // GridBounds differs: it rounds the centre and widens to whole spacings.
        u0 = lu != null ? lu[0] : centre.X - extent;
        u1 = lu != null ? lu[^1] : centre.X + extent;
        v0 = lv != null ? lv[0] : centre.Y - extent;
        v1 = lv != null ? lv[^1] : centre.Y + extent;
    }

    /// <summary>Copies the grid settings of <paramref name="o"/>, lists included.</summary>
    public void CopyGridFrom(WorkPlane o)
    {
        GridSpacing = o.GridSpacing;
        GridSpacingV = o.GridSpacingV;
        GridExtent = o.GridExtent;
        // New lists are made so the two planes never share a pattern.
        DistancesU = o.DistancesU != null ? new List<double>(o.DistancesU) : null;
        DistancesV = o.DistancesV != null ? new List<double>(o.DistancesV) : null;
    }

    public WorkPlane() { }

    public WorkPlane(string name, Point3D origin, Point3D u, Point3D v)
    {
        Name = name;
        Kind = WorkPlaneKind.Custom;
        // If SetAxes rejects the vectors, the plane keeps its default origin and its X and Y axes.
        SetAxes(origin, u, v);
    }

    /// <summary>Set both axes at once: <paramref name="u"/> is normalised, <paramref name="v"/> is
    /// made perpendicular to it and normalised. Returns false, leaving the plane unchanged, when
    /// u is zero or u and v are collinear.</summary>
    public bool SetAxes(Point3D origin, Point3D u, Point3D v)
    {
        Point3D uu = u.Normalized(Point3D.Zero);
        // A zero-length u gives no direction, so the plane is left as it was.
        if (uu == Point3D.Zero) return false;
        Point3D vv = v.Perpendicular(uu).Normalized(Point3D.Zero);
        // Both guards reject the pair when nothing usable of v remains after it is made
        // perpendicular to u.
        if (vv == Point3D.Zero || vv.Length < 0.5) return false;
        // Fields are written only after both checks pass, which keeps a failed call from changing
        // the plane.
        _origin = origin;
        _u = uu;
        _v = vv;
        return true;
    }

    /// <summary>XY plane at Z. Plan view.</summary>
    public static WorkPlane PlanXY(double z, string? name = null)
    {
        var p = new WorkPlane { Kind = WorkPlaneKind.XY };
        p.SetAxes(new Point3D(0, 0, z), Point3D.UnitX, Point3D.UnitY);
        // Names use Num, so z = 3.5 gives XY @ Z = 3.5 in every culture.
        p.Name = name ?? "XY @ Z = " + Num(z);
        return p;
    }

    /// <summary>XZ plane at Y = const. Front elevation.</summary>
    public static WorkPlane ElevationXZ(double y, string? name = null)
    {
        var p = new WorkPlane { Kind = WorkPlaneKind.XZ };
        p.SetAxes(new Point3D(0, y, 0), Point3D.UnitX, Point3D.UnitZ);
        p.Name = name ?? "XZ @ Y = " + Num(y);
        return p;
    }

    /// <summary>YZ plane at X = const. Side elevation.</summary>
    public static WorkPlane ElevationYZ(double x, string? name = null)
    {
        var p = new WorkPlane { Kind = WorkPlaneKind.YZ };
        p.SetAxes(new Point3D(x, 0, 0), Point3D.UnitY, Point3D.UnitZ);
        p.Name = name ?? "YZ @ X = " + Num(x);
        return p;
    }

    /// <summary>The plane through three picked points (origin a, U = b − a, V = c − a).
    /// Null when the points are collinear.</summary>
    public static WorkPlane? FromThreePoints(Point3D a, Point3D b, Point3D c, string? name = null)
    {
        // Both the collinearity test and the SetAxes result are checked. Either one failing
        // returns null rather than a half-built plane.
        if (GeoMath3.Normal(a, b, c) == Point3D.Zero) return null;
        var p = new WorkPlane { Kind = WorkPlaneKind.ThreePoints };
        if (!p.SetAxes(a, b - a, c - a)) return null;
        p.Name = name ?? "Plane (3 points)";
        return p;
    }

    /// <summary>A copy of this plane moved by <paramref name="distance"/> along its Normal.
    /// U, V and the grid are kept; the name gets the offset appended.</summary>
    public WorkPlane Offset(double distance)
    {
        var p = Clone();
        // Moving along the unit Normal makes distance a true perpendicular offset. Clone has
        // already copied the grid lists.
        p._origin = _origin + Normal * distance;
        // The moved plane no longer passes through the three picked points, so it is labelled
        // Custom. Other kinds are kept.
        p.Kind = Kind == WorkPlaneKind.ThreePoints ? WorkPlaneKind.Custom : Kind;
        // The sign becomes a plus or a minus sign in the name, so an offset of −3 on XY (plan)
        // gives XY (plan) − 3.
        p.Name = Name + (distance >= 0 ? " + " : " − ") + Num(Math.Abs(distance));
        return p;
    }

    /// <summary>A copy of this plane with V rotated by <paramref name="deg"/> degrees about U.</summary>
    public WorkPlane RotatedAboutU(double deg)
    {
        var p = Clone();
        double rad = deg * Math.PI / 180.0;
        // SetAxes makes the rotated V perpendicular to U again. Its result is not checked, and the
        // name is carried over from the original.
        p.SetAxes(_origin, _u, _v.RotateAbout(_u, rad));
        p.Kind = WorkPlaneKind.Custom;
        return p;
    }

    /// <summary>A copy of this plane with U rotated by <paramref name="deg"/> degrees about V.</summary>
    public WorkPlane RotatedAboutV(double deg)
    {
        var p = Clone();
        double rad = deg * Math.PI / 180.0;
        // Here U is rotated and V is passed unchanged, so SetAxes rebuilds V perpendicular to the
        // new U.
        p.SetAxes(_origin, _u.RotateAbout(_v, rad), _v);
        p.Kind = WorkPlaneKind.Custom;
        return p;
    }

    /// <summary>A copy of this plane with U and V both rotated by <paramref name="deg"/> degrees about the Normal.</summary>
    public WorkPlane RotatedAboutNormal(double deg)
    {
        var p = Clone();
        double rad = deg * Math.PI / 180.0;
        Point3D n = Normal;
        // Rotating both axes about the Normal spins the grid within the same plane, leaving the
        // origin and the Normal unchanged.
        p.SetAxes(_origin, _u.RotateAbout(n, rad), _v.RotateAbout(n, rad));
        p.Kind = WorkPlaneKind.Custom;
        return p;
    }

    // ---- geometry -----------------------------------------------------------

    /// <summary>True when <paramref name="o"/> has the same origin and axes as this plane, within
    /// tolerance; Name and grid may differ.</summary>
    public bool SameAxes(WorkPlane o)
    {
        const double tol = 1e-9;
        // The origin tolerance grows with distance from the world origin, for example 1e-6 at
        // length 1000. The axes are unit vectors, so their tolerance stays absolute.
        double oTol = tol * Math.Max(1, _origin.Length);
        return (o._origin - _origin).Length <= oTol
            && (o._u - _u).Length <= tol
            && (o._v - _v).Length <= tol;
    }

    /// <summary>The point on the plane at in-plane coordinates (u, v).</summary>
    public Point3D ToWorld(double u, double v) => _origin + _u * u + _v * v;
    public Point3D ToWorld(PointD uv) => ToWorld(uv.X, uv.Y);

    /// <summary>In-plane coordinates of <paramref name="p"/> (its projection onto the plane).</summary>
    public PointD ToPlane(Point3D p)
    {
        var d = p - _origin;
        // U and V are orthonormal, so dot products give the in-plane coordinates directly and drop
        // the out-of-plane part. ToWorld of the result equals Project(p).
        return new PointD(Point3D.Dot(d, _u), Point3D.Dot(d, _v));
    }

    /// <summary>Signed distance of <paramref name="p"/> from the plane, along the Normal.</summary>
    public double DistanceTo(Point3D p) => Point3D.Dot(p - _origin, Normal);

    /// <summary>Orthogonal projection of <paramref name="p"/> onto the plane.</summary>
    public Point3D Project(Point3D p) => p - Normal * DistanceTo(p);

    /// <summary>True when <paramref name="p"/> lies on the plane within <paramref name="tol"/>.</summary>
    public bool Contains(Point3D p, double tol) => Math.Abs(DistanceTo(p)) <= tol;

    /// <summary>Where a ray meets the plane. False when the ray is parallel to it. A click's
    /// screen ray is intersected with the working plane, so a node can be placed on the plane
    /// from any camera direction.</summary>
    public bool Intersect(Point3D rayOrigin, Point3D rayDir, out Point3D hit)
    {
        Point3D n = Normal;
        double d = Point3D.Dot(rayDir, n);
        hit = Point3D.Zero;
        // The threshold scales with the ray length. The 1e-300 floor keeps a zero-length direction
        // from passing, so such a ray is reported as parallel.
        if (Math.Abs(d) < 1e-9 * Math.Max(1e-300, rayDir.Length)) return false;   // parallel
        // The sign of n cancels in this ratio. Example: a ray from (0, 0, 10) along (0, 0, −1)
        // onto the plane z = 0 gives t = 10 and hit (0, 0, 0). A negative t, meaning a plane
        // behind the ray origin, is still returned as a hit.
        double t = Point3D.Dot(_origin - rayOrigin, n) / d;
        hit = rayOrigin + rayDir * t;
        return true;
    }

    /// <summary>Snap in-plane coordinates to the grid. For an uneven grid each coordinate snaps
    /// to the nearest line of the pattern rather than the uniform spacing.</summary>
    public PointD SnapToGrid(PointD uv) => new(
        SnapAxis(uv.X, IsEven(DistancesU) ? null : LinesU, SpacingU),
        SnapAxis(uv.Y, IsEven(DistancesV) ? null : LinesV, SpacingV));

    /// <summary>Bounds (U,V) of the drawn grid around <paramref name="centre"/>: the drawn pattern
    /// lines when there is a distances list, otherwise whole spacings about the rounded centre,
    /// capped at 200 lines per direction.</summary>
    public void GridBounds(PointD centre,
        out double u0, out double u1, out double v0, out double v1)
    {
        double su = SpacingU, sv = SpacingV;
        // The extent is at least one spacing, so each side gets at least one cell. The cell count
        // is capped at 200 per side.
        double extent = Math.Max(GridExtent, Math.Max(su, sv));
        int nu = (int)Math.Min(200d, Math.Ceiling(extent / su));
        int nv = (int)Math.Min(200d, Math.Ceiling(extent / sv));
        double eu = nu * su, ev = nv * sv;
        // Example: GridExtent 10, spacing 3 and centre.X 7 give 4 cells, eu 12 and cx 6, for a
        // range of −6 to 18.
        double cx = Math.Round(centre.X / su) * su;
        double cy = Math.Round(centre.Y / sv) * sv;
        // A distances list overrides these bounds with its first and last drawn lines.
        var lines = DrawnLinesU(centre.X);
        u0 = lines != null ? lines[0] : cx - eu;
        u1 = lines != null ? lines[^1] : cx + eu;
        lines = DrawnLinesV(centre.Y);
        v0 = lines != null ? lines[0] : cy - ev;
        v1 = lines != null ? lines[^1] : cy + ev;
    }

    /// <summary>Snaps <paramref name="uv"/> to the grid when it lies within half a cell of the
    /// bounds from <see cref="GridBounds"/>. Returns false, with the point unchanged, when it
    /// lies outside.</summary>
    public bool TrySnapToGrid(PointD uv, PointD centre, out PointD snapped)
    {
        snapped = uv;
        GridBounds(centre, out double u0, out double u1, out double v0, out double v1);
        // Here su and sv hold the drawn line arrays, while sU and sV are the effective spacings.
        double sU = SpacingU, sV = SpacingV;
        var su = DrawnLinesU(centre.X);
        var sv = DrawnLinesV(centre.Y);
        // Half the edge cell in each axis (half the spacing for a uniform grid).
        double hu = 0.5 * EdgeStep(su, uv.X, sU), hv = 0.5 * EdgeStep(sv, uv.Y, sV);
        // Points more than half an edge cell outside the bounds are rejected. With the range −6 to
        // 18 and spacing 3, u = 19 passes and u = 19.6 does not.
        if (uv.X < u0 - hu || uv.X > u1 + hu || uv.Y < v0 - hv || uv.Y > v1 + hv) return false;
        // With lines, SnapAxis clamps to the end lines. Without them, the rounded multiple is
        // clamped into the bounds, so u = 19 snaps to 18.
        double u = su != null ? SnapAxis(uv.X, su, sU) : Math.Min(u1, Math.Max(u0, Math.Round(uv.X / sU) * sU));
        double v = sv != null ? SnapAxis(uv.Y, sv, sV) : Math.Min(v1, Math.Max(v0, Math.Round(uv.Y / sV) * sV));
        snapped = new PointD(u, v);
        return true;
    }

    /// <summary>The size of the pattern's edge cell on the side of <paramref name="x"/>; the
    /// spacing when there is no pattern.</summary>
    private static double EdgeStep(double[]? lines, double x, double spacing)
    {
        if (lines == null || lines.Length < 2) return spacing;
        int last = lines.Length - 1;
        // The midpoint of the pattern picks the side. Lines [0, 5, 8, 11] give 5 for x = −1 and 3
        // for x = 12.
        return x < (lines[0] + lines[last]) / 2.0
            ? lines[1] - lines[0] : lines[last] - lines[last - 1];
    }

    /// <summary>Nearest pattern line for a coordinate: outside the pattern the nearest line is
    /// an endpoint. Without a pattern, the nearest multiple of the spacing.</summary>
    private static double SnapAxis(double x, double[]? lines, double spacing)
    {
        if (lines == null) return Math.Round(x / spacing) * spacing;
        // BinarySearch needs ascending lines, which positive distances give. An exact match
        // returns that line.
        int i = Array.BinarySearch(lines, x);
        if (i >= 0) return lines[i];
        // The complement is the index of the first line above x.
        i = ~i;
        if (i == 0) return lines[0];
        if (i >= lines.Length) return lines[^1];
        // Ties go to the lower line. In [0, 5, 8, 11], x = 6.4 lies 1.4 above 5 and 1.6 below 8,
        // so it snaps to 5.
        return x - lines[i - 1] <= lines[i] - x ? lines[i - 1] : lines[i];
    }

    /// <summary>Deep-copies the plane, lists included, so editing the copy's grid does not
    /// change the original.</summary>
    public WorkPlane Clone()
    {
        // MemberwiseClone alone would leave both planes sharing the same distance lists.
        var c = (WorkPlane)MemberwiseClone();
        c.DistancesU = DistancesU != null ? new List<double>(DistancesU) : null;
        c.DistancesV = DistancesV != null ? new List<double>(DistancesV) : null;
        return c;
    }

    /// <summary>Moves the whole plane by a transform of the origin point and both axis
    /// vectors. The Normal follows from the axes.</summary>
    internal void Transform(PointTransform3D f)
    {
        // The origin and the axis tips are mapped and then subtracted, so any translation in f
        // moves the origin but cancels out of the axes.
        var o = f.Apply(_origin);
        var u = f.Apply(_origin + _u) - o;
        var v = f.Apply(_origin + _v) - o;
        // SetAxes re-normalises the mapped axes, removing any scale. Its result is not checked, so
        // if the axes collapse the plane keeps its old frame.
        SetAxes(o, u, v);
    }

    public string Describe() =>
        $"{Name}: origin {Origin}, u {U}, v {V}";

    public override string ToString() => Name;

    /// <summary>
    /// Invariant culture and up to three decimals keep plane names the same in every locale.
    /// </summary>
    private static string Num(double v) => v.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>A fresh uniform grid list of <see cref="DefaultCount"/> cells of
    /// <see cref="DefaultSpacing"/>.</summary>
    private static List<double> DefaultGrid()
    {
        var list = new List<double>();
        // Each call returns a new list, so the default planes never share a pattern.
        for (int i = 0; i < DefaultCount; i++) list.Add(DefaultSpacing);
        return list;
    }

    /// <summary>The three standard planes: plan view (Z = 0), the front and side elevations,
    /// each with the default grid.</summary>
    public static List<WorkPlane> Defaults()
    {
        var list = new List<WorkPlane>
        {
            PlanXY(0, "XY (plan)"),
            ElevationXZ(0, "XZ (front)"),
            ElevationYZ(0, "YZ (side)")
        };
        for (int i = 0; i < list.Count; i++)
        {
            // Ids run 1 to 3 in list order. GridSpacing is set to the default cell so the uniform
            // fallback agrees with the pattern.
            list[i].Id = i + 1;
            list[i].GridSpacing = DefaultSpacing;
            list[i].DistancesU = DefaultGrid();
            list[i].DistancesV = DefaultGrid();
        }
        return list;
    }
}
