/*
 * Represents flat areas bounded by a closed loop of corner nodes. PolygonEntity holds the shared
 * node array and works out area, normal, warp, convexity, validity, containment and triangles from
 * the corner positions on every read, so nothing is cached and moved nodes take effect at once.
 * Most geometric queries flatten the corners onto in-plane axes built from the normal and then
 * work in 2D about the first corner. OpeningElement adds only copying. AreaElement adds shell
 * settings, local axes and surface loads kept per load case, and its load properties read and
 * write whichever case Cursor marks active.
 */
namespace SOLLAVIK.Frame3D.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using SOLLAVIK.Frame3D.Geometry;

    /// <summary>
    /// An area given by 3 or more corner nodes: the shared base of shell areas
    /// and openings.
    /// </summary>
    public abstract class PolygonEntity : Entity
    {
        // The corner nodes, in their order around the outline.
        private protected readonly Node[] _n;
        private protected PolygonEntity(System.Collections.Generic.IReadOnlyList<Node> corners)
        {
            // Rejecting fewer than 3 corners here means every instance has at least 3, which
            // AreaVector, Warp and the triangle shortcuts rely on.
            if (corners.Count < 3)
                throw new System.ArgumentException("An area needs at least 3 corner nodes.");
            // The corners are copied into a private array, so later changes to the caller's list
            // do not reach this entity; afterwards only ReplaceNode swaps nodes.
            _n = new Node[corners.Count];
            for (int i = 0; i < _n.Length; i++)
                _n[i] = corners[i];
        }

        [Browsable(false)]
        public override System.Collections.Generic.IReadOnlyList<Node> Nodes
        {
            get
            {
                // Hands out the internal array itself as a read-only list, with no copy.
                return _n;
            }
        }

        [Category("Connectivity"),
         DisplayName("Corner nodes"),
         ReadOnly(true)]
        public string CornerText
        {
            get
            {
                // Lists node ids in outline order, so a quad on nodes 3, 7, 12 and 9 shows "3, 7,
                // 12, 9".
                System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
                foreach (Node n in _n)
                    ids.Add(n.Id.ToString());
                return string.Join(", ", ids);
            }
        }

        [Browsable(false)]
        public int CornerCount
        {
            get
            {
                return _n.Length;
            }
        }

        [Browsable(false)]
        public Point3D[] Corners
        {
            get
            {
                // A new array is built on each read, so callers may change it without touching the
                // entity.
                Point3D[] p = new Point3D[_n.Length];
                for (int i = 0; i < p.Length; i++)
                    p[i] = _n[i].Position;
                return p;
            }
        }

        [Browsable(false)]
        public Point3D Centre
        {
            get
            {
                // This is the plain mean of the corners, not the area centroid: corners (0,0,0),
                // (2,0,0), (2,2,0) and (0,2,0) give (1,1,0).
                Point3D sum = Point3D.Zero;
                foreach (Node n in _n)
                    sum += n.Position;
                return sum * (1.0 / _n.Length);
            }
        }

        // Twice the area vector: the fan of cross products about the first corner.
        // Exact for planar corner sets; a warped one averages the spread.
        private Point3D AreaVector
        {
            get
            {
                // Worked example for a unit square (0,0,0), (1,0,0), (1,1,0), (0,1,0): the two
                // cross products are each (0,0,1), the sum is (0,0,2), its length is 2, and Area
                // halves that to 1.
                Point3D o = _n[0].Position;
                Point3D v = Point3D.Zero;
                for (int i = 1; i + 1 < _n.Length; i++)
                    v += Point3D.Cross(_n[i].Position - o, _n[i + 1].Position - o);
                return v;
            }
        }

        [Browsable(false)]
        public Point3D GeometricNormal
        {
            get
            {
                // The corner order sets the sign: listing the same corners in reverse gives the
                // opposite normal.
                return AreaVector.Normalized(Point3D.UnitZ);
            }
        }

        [Category("Geometry"),
         ReadOnly(true),
         Unit(UnitKind.Area)]
        public double Area
        {
            get
            {
                return AreaVector.Length / 2.0;
            }
        }

        /// <summary>How far the corners stray from their own plane (zero for a triangle).</summary>
        [Browsable(false)]
        public double Warp
        {
            get
            {
                if (_n.Length == 3)
                    return 0.0;
                Point3D c = Centre;
                Point3D n = GeometricNormal;
                double w = 0.0;
                foreach (Node nd in _n)
                    w = System.Math.Max(w, System.Math.Abs(Point3D.Dot(nd.Position - c, n)));
                return w;
            }
        }

        /// <summary>A pair of in-plane axes (x, y) spanning the area's geometric plane; z is its normal.</summary>
        public void PlaneAxes(out Point3D ex, out Point3D ey)
        {
            // ey = n × ex completes a right-handed set with the normal, so flattened coordinates
            // keep the outline's turning sense about n.
            Point3D n = GeometricNormal;
            ex = n.AnyPerpendicular().Normalized();
            ey = Point3D.Cross(n, ex);
        }

        /// <summary>The corners flattened (in plane coordinates about the first corner).</summary>
        private void Flat(Point3D ex, Point3D ey, out double[] x, out double[] y)
        {
            // Coordinates are relative to the first corner, so corner 0 always maps to (0, 0).
            x = new double[_n.Length];
            y = new double[_n.Length];
            Point3D o = _n[0].Position;
            for (int i = 0; i < _n.Length; i++)
            {
                Point3D d = _n[i].Position - o;
                x[i] = Point3D.Dot(d, ex);
                y[i] = Point3D.Dot(d, ey);
            }
        }

        /// <summary>True when the corners already run convexly around.</summary>
        [Browsable(false)]
        public bool IsConvex
        {
            get
            {
                Point3D n = GeometricNormal;
                Point3D[] p = Corners;
                // Scale is the longest edge, which makes the turn threshold follow the model's
                // units.
                double scale = 0.0;
                for (int i = 0; i < p.Length; i++)
                    scale = System.Math.Max(scale, p[i].DistanceTo(p[(i + 1) % p.Length]));
                for (int i = 0; i < p.Length; i++)
                {
                    // For a convex outline every corner's turn vector points along the normal
                    // built from the same corners, so the dot is positive; a reflex corner gives a
                    // negative dot, and three corners on one line give about zero, which also
                    // fails the 1e-9·scale² test.
                    Point3D turn = Point3D.Cross(p[(i + 1) % p.Length] - p[i], p[(i + 2) % p.Length] - p[(i + 1) % p.Length]);
                    if (Point3D.Dot(turn, n) <= 1e-9 * scale * scale)
                        return false;
                }
                return true;
            }
        }

        /// <summary>Reason the outline is not a valid polygon, null if it is.</summary>
        [Browsable(false)]
        public string GeometryError
        {
            get
            {
                Point3D[] p = Corners;
                double scale = 0.0;
                for (int i = 0; i < p.Length; i++)
                    scale = System.Math.Max(scale, p[i].DistanceTo(p[(i + 1) % p.Length]));
                // The area must reach 1e-9·scale²: with a longest edge of 4 the minimum is 1.6e-8.
                // The scale test also catches all corners sitting at one point.
                if (Area < 1e-9 * scale * scale || scale < 1e-12)
                    return "its corners are on one line (no area)";
                if (p.Length == 3)
                    return null;
                // The allowed warp is 2% of the longest edge, so an area whose longest edge is 5
                // may warp by up to 0.1.
                if (Warp > 0.02 * scale)
                    return "its corners are not in one plane";
                Point3D ex, ey;
                PlaneAxes(out ex, out ey);
                double[] x, y;
                Flat(ex, ey, out x, out y);
                int m = p.Length;
                double tol = 1e-9 * scale;
                // Each edge a→a2 is checked for zero length, then against every non-adjacent edge.
                // b starts at a+2 to skip the next edge, and the b2 == a test skips the closing
                // edge, which meets edge 0.
                for (int a = 0; a < m; a++)
                {
                    int a2 = (a + 1) % m;
                    if (System.Math.Sqrt((x[a] - x[a2]) * (x[a] - x[a2]) + (y[a] - y[a2]) * (y[a] - y[a2])) < 1e-9 * scale)
                        return "two of its corners are at the same point";
                    for (int b = a + 2; b < m; b++)
                    {
                        int b2 = (b + 1) % m;
                        if (b2 == a)
                            continue;
                        if (Triangulation.SegmentsMeet(x[a], y[a], x[a2], y[a2], x[b], y[b], x[b2], y[b2], tol))
                            return "its outline crosses or touches itself";
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Is the point within the area (to the given distance)? A negative
        /// tolerance requires the point to lie inside the outline and more than
        /// -tol away from its edges.
        /// </summary>
        public bool Contains(Point3D q, double tol)
        {
            Point3D n = GeometricNormal;
            Point3D c = Centre;
            // The off-plane allowance is tol plus the warp, so the corners of a slightly warped
            // quad still pass.
            if (System.Math.Abs(Point3D.Dot(q - c, n)) > tol + Warp)
                return false;
            // Even-odd crossing count around the outline.
            Point3D ex = n.AnyPerpendicular().Normalized();
            Point3D ey = Point3D.Cross(n, ex);
            double[] x, y;
            Flat(ex, ey, out x, out y);
            Point3D d = q - _n[0].Position;
            double qx = Point3D.Dot(d, ex);
            double qy = Point3D.Dot(d, ey);
            // Boundary points count as inside.
            bool inside = false;
            for (int i = 0, j = x.Length - 1; i < x.Length; j = i++)
            {
                if (tol >= 0)
                {
                    // With a non-negative tolerance, any edge within tol returns true at once,
                    // before the crossing count has finished.
                    double pd = Triangulation.PointSegment(qx, qy, x[i], y[i], x[j], y[j]);
                    if (pd <= tol)
                        return true;
                }
                // An edge counts when one end is strictly above qy and the other is not, and its
                // crossing lies right of qx; this straddle also keeps the division away from y[j]
                // == y[i]. For the unit square and q = (0.5, 0.5), only the right edge (x = 1)
                // crosses to the right, so inside ends true.
                if ((y[i] > qy) != (y[j] > qy) && qx < (x[j] - x[i]) * (qy - y[i]) / (y[j] - y[i]) + x[i])
                    inside = !inside;
            }
            if (tol < 0 && inside)
            {
                // Inside must also stay clear of the outline by more than -tol.
                for (int i = 0, j = x.Length - 1; i < x.Length; j = i++)
                    if (Triangulation.PointSegment(qx, qy, x[i], y[i], x[j], y[j]) < -tol)
                        return false;
            }
            return inside;
        }

        /// <summary>Where the ray hits the area's plane; false if parallel or the hit is off the polygon.</summary>
        public bool Intersect(Point3D origin, Point3D dir, out Point3D hit)
        {
            Point3D n = GeometricNormal;
            Point3D c = Centre;
            hit = Point3D.Zero;
            // A near-zero den means dir is almost parallel to the plane; the 1e-9 limit is
            // absolute, so it depends on dir's length.
            double den = Point3D.Dot(dir, n);
            if (System.Math.Abs(den) < 1e-9)
                return false;
            // t solves Dot(origin + dir·t − c, n) = 0 and is not limited to positive values.
            double t = Point3D.Dot(c - origin, n) / den;
            hit = origin + dir * t;
            // The tolerance grows with the square root of the area but never falls below 1e-9: an
            // area of 100 gives 1e-8.
            return Contains(hit, 1e-9 * System.Math.Max(1.0, System.Math.Sqrt(Area)));
        }

        /// <summary>
        /// The corner outline split into planar triangles: one for a triangle,
        /// two (corners 1-2-3 and 1-3-4) for a convex quad without holes.
        /// Any other outline, and every outline with holes, is triangulated as a
        /// region (see <see cref="Triangulation.Region"/>) with the holes cut out.
        /// </summary>
        public System.Collections.Generic.List<Point3D[]> Triangles(System.Collections.Generic.IReadOnlyList<PolygonEntity> holes = null)
        {
            System.Collections.Generic.List<Point3D[]> result = new System.Collections.Generic.List<Point3D[]>();
            Point3D[] p = Corners;
            bool noHoles = holes == null || holes.Count == 0;
            // A lone triangle is returned as the Corners array itself.
            if (noHoles && p.Length == 3)
            {
                result.Add(p);
                return result;
            }
            if (noHoles && p.Length == 4 && IsConvex)
            {
                // The diagonal from corner 0 to corner 2 stays inside only for a convex quad,
                // which is why this shortcut requires IsConvex.
                result.Add(new Point3D[3] { p[0], p[1], p[2] });
                result.Add(new Point3D[3] { p[0], p[2], p[3] });
                return result;
            }
            // The outline's corners first, then each hole's corners, as index loops.
            System.Collections.Generic.List<Point3D> verts = new System.Collections.Generic.List<Point3D>(p);
            System.Collections.Generic.List<int[]> loops = new System.Collections.Generic.List<int[]>();
            int[] outline = new int[p.Length];
            for (int i = 0; i < outline.Length; i++)
                outline[i] = i;
            loops.Add(outline);
            if (holes != null)
            {
                foreach (PolygonEntity h in holes)
                {
                    int[] ring = new int[h.CornerCount];
                    for (int i = 0; i < ring.Length; i++)
                    {
                        // Hole indices continue after the outline's: an outline of 4 corners with
                        // a 3-corner hole gives the ring {4, 5, 6}.
                        ring[i] = verts.Count;
                        verts.Add(h._n[i].Position);
                    }
                    loops.Add(ring);
                }
            }
            // Hole corners are flattened with this area's axes about its first corner, so they are
            // projected onto the outline's plane.
            Point3D ex, ey;
            PlaneAxes(out ex, out ey);
            double[] x = new double[verts.Count];
            double[] y = new double[verts.Count];
            for (int i = 0; i < verts.Count; i++)
            {
                Point3D d = verts[i] - p[0];
                x[i] = Point3D.Dot(d, ex);
                y[i] = Point3D.Dot(d, ey);
            }
            try
            {
                // Region works on indices into verts, and each index triple is turned back into
                // the 3D corner points.
                foreach (int[] t in Triangulation.Region(x, y, loops, null))
                    result.Add(new Point3D[3] { verts[t[0]], verts[t[1]], verts[t[2]] });
            }
            catch (System.InvalidOperationException)
            {
                // A region that cannot be triangulated keeps the triangles found so far.
            }
            return result;
        }

        [Browsable(false)]
        public override Box3D Bounds
        {
            get
            {
                Box3D b = Box3D.Empty;
                foreach (Node n in _n)
                    b = b.Include(n.Position);
                return b;
            }
        }

        public override double DistanceTo(Point3D p)
        {
            // Projection may miss the area itself: fall back on its outline.
            Point3D n = GeometricNormal;
            // Drops p onto the area's plane through Centre along the normal.
            Point3D projected = p - n * Point3D.Dot(p - Centre, n);
            // A zero tolerance still counts points on the edges as inside, so the perpendicular
            // distance is used for them.
            if (Contains(projected, 0.0))
                return p.DistanceTo(projected);
            double d = double.MaxValue;
            Point3D[] c = Corners;
            for (int i = 0; i < c.Length; i++)
                d = System.Math.Min(d, GeoMath3.DistanceToSegment(p, c[i], c[(i + 1) % c.Length]));
            return d;
        }

        public override System.Collections.Generic.List<Point3D> Sample(int segments)
        {
            System.Collections.Generic.List<Point3D> pts = new System.Collections.Generic.List<Point3D>(Corners);
            // segments is not used: the outline is closed by repeating the first corner, so a
            // triangle gives 4 points.
            pts.Add(pts[0]);
            return pts;
        }

        internal override void ReplaceNode(Node o, Node n)
        {
            // Every occurrence is replaced, compared by reference, since one node may appear more
            // than once.
            for (int i = 0; i < _n.Length; i++)
                if (ReferenceEquals(_n[i], o))
                    _n[i] = n;
        }

        /// <summary>True if two corners are the same node.</summary>
        [Browsable(false)]
        public bool IsDegenerate
        {
            get
            {
                // Compares corners pairwise by reference; two different nodes at the same position
                // are not found here, and GeometryError reports them only when they are adjacent.
                for (int i = 0; i < _n.Length; i++)
                    for (int j = i + 1; j < _n.Length; j++)
                        if (ReferenceEquals(_n[i], _n[j]))
                            return true;
                return false;
            }
        }

        // Copies keep the cyclic order; a mirrored copy's corners are reversed.
        private protected System.Collections.Generic.List<Node> MappedCorners(NodeCopier map)
        {
            System.Collections.Generic.List<Node> c = new System.Collections.Generic.List<Node>();
            foreach (Node n in _n)
                c.Add(map.Map(n));
            // Reversing the order also reverses the area vector, and with it GeometricNormal.
            if (map.Mirrors)
                c.Reverse();
            return c;
        }
    }

    /// <summary>A hole or void in an area.</summary>
    public sealed class OpeningElement : PolygonEntity
    {
        internal OpeningElement(System.Collections.Generic.IReadOnlyList<Node> corners)
            : base(corners)
        {
        }

        internal override Entity CloneWith(NodeCopier map)
        {
            // An opening's copy carries only its mapped corners.
            return new OpeningElement(MappedCorners(map));
        }

        public override string ToString()
        {
            return $"Opening {Id}";
        }
    }

    /// <summary>A membrane/plate/shell area on 3 or more corner nodes.</summary>
    public sealed class AreaElement : PolygonEntity
    {
        internal AreaElement(System.Collections.Generic.IReadOnlyList<Node> corners)
            : base(corners)
        {
        }

        [Browsable(false)]
        public int MaterialId { get; set; } = 1;

        // Behaviour comes with the shell section; a standalone area is a
        // full (membrane + bending) shell.
        [Category("Analysis"),
         DisplayName("Behaviour (of the shell section)"),
         ReadOnly(true),
         Description("Set by the shell section. Shell = in-plane forces and bending; Membrane = in-plane forces only; Plate = bending only.")]
        public ShellKind Kind { get; set; } = ShellKind.Shell;

        private string _group = "";

        [Browsable(false)]
        public bool IsTriangle
        {
            get
            {
                return _n.Length == 3;
            }
        }

        [Browsable(false)]
        public bool IsRegular
        {
            get
            {
                // These are the outlines Triangles splits directly when there are no holes; &&
                // binds tighter than ||.
                return _n.Length == 3 || _n.Length == 4 && IsConvex;
            }
        }

        private int _shellSec = 0;               // 0 = none

        [Category("Analysis"),
         DisplayName("Shell section ID"),
         Description("The shell section (Analysis → Shell sections) gives the area its thickness, material, behaviour and reinforcement. Every area has one.")]
        public int ShellSectionId
        { get { return _shellSec; } set { _shellSec = System.Math.Max(0, value); } }

        // The thickness is whatever the shell section says it is.
        private double _t = 0.2;

        [Category("Analysis"),
         DisplayName("Thickness (of the shell section)"),
         Unit(UnitKind.Length),
         ReadOnly(true),
         Description("Set by the shell section: change the section (Analysis → Shell sections) or give the area another one.")]
        public double Thickness
        { get { return _t; } set { _t = System.Math.Max(0.0, value); } }

        // Target size of the shell elements this area is meshed into for
        // analysis; zero defers to the model's shell-mesh setting.
        private double _mesh;

        [Category("Analysis"),
         DisplayName("Mesh size (0 = model setting)"),
         Unit(UnitKind.Length),
         Description("Target size of the shell elements this area is meshed into internally. 0 = the model's setting (Analysis → Shell mesh). The area stays one object in the model.")]
        public double MeshSize
        { get { return _mesh; } set { _mesh = System.Math.Max(0.0, value); } }

        // Local axes: z follows the normal (flippable); x/y are chosen by
        // rotating about z from a reference direction, or aligned numerically
        // (AlignLocalX).
        [Category("Local axes"),
         DisplayName("Angle about the normal (deg)"),
         Description("Turns local x and y about the normal (local z). 0 = local x is global X projected onto the area (global Y for an area perpendicular to X).")]
        public double AngleDeg { get; set; }

        [Category("Local axes"),
         DisplayName("Flip normal"),
         Description("Reverses local z (the normal): the other face becomes the +z face. Changes the direction of pressure loads and the sign of moments.")]
        public bool FlipNormal { get; set; }

        [Category("Analysis"),
         DisplayName("Group"),
         TypeConverter(typeof(GroupNameConverter))]
        public string Group
        {
            get
            {
                return _group;
            }
            set
            {
                // A null group becomes empty and surrounding spaces are trimmed, so " A " and "A"
                // are the same group.
                _group = value == null ? "" : value.Trim();
            }
        }

        // Surface loads, per load case id.
        [Browsable(false)]
        public System.Collections.Generic.Dictionary<int, AreaLoad> Loads { get; } =
            new System.Collections.Generic.Dictionary<int, AreaLoad>();

        // The load fields below read and write the active load case: pressure
        // along local z, LoadX/Y/Z in global axes.
        internal LoadCaseCursor Cursor { get; set; } = LoadCaseCursor.Default;

        AreaLoad ActiveLoad
        {
            get
            {
                AreaLoad l;
                // Reading never creates an entry, so the getters below report 0 for a case with no
                // load.
                return Loads.TryGetValue(Cursor.ActiveId, out l) ? l : null;
            }
        }

        AreaLoad ActiveLoadForWrite()
        {
            AreaLoad l;
            // The first write to a case creates its entry, even when the value written is 0.
            if (!Loads.TryGetValue(Cursor.ActiveId, out l))
                Loads[Cursor.ActiveId] = l = new AreaLoad();
            return l;
        }

        public AreaLoad LoadOf(int caseId)
        {
            AreaLoad l;
            // A case without an entry gets a new AreaLoad that is not added to Loads, so changes
            // to it are not kept.
            return Loads.TryGetValue(caseId, out l) ? l : new AreaLoad();
        }

        [Category("Loads (active load case)"),
         DisplayName("Pressure (local z)"),
         Unit(UnitKind.Stress),
         Description("Force per unit area along the normal (local z). Positive = in the +z direction.")]
        public double Pressure
        {
            get
            {
                AreaLoad l = ActiveLoad;
                return l != null ? l.Pressure : 0.0;
            }
            set
            {
                ActiveLoadForWrite().Pressure = value;
            }
        }

        [Category("Loads (active load case)"),
         DisplayName("Area load global X"), Unit(UnitKind.Stress)]
        public double LoadX
        {
            get
            {
                AreaLoad l = ActiveLoad;
                return l != null ? l.Gx : 0.0;
            }
            set
            {
                ActiveLoadForWrite().Gx = value;
            }
        }

        [Category("Loads (active load case)"),
         DisplayName("Area load global Y"), Unit(UnitKind.Stress)]
        public double LoadY
        {
            get
            {
                AreaLoad l = ActiveLoad;
                return l != null ? l.Gy : 0.0;
            }
            set
            {
                ActiveLoadForWrite().Gy = value;
            }
        }

        [Category("Loads (active load case)"),
         DisplayName("Area load global Z"), Unit(UnitKind.Stress),
         Description("Force per unit area of the surface in global Z. Negative = downward (floor loads).")]
        public double LoadZ
        {
            get
            {
                AreaLoad l = ActiveLoad;
                return l != null ? l.Gz : 0.0;
            }
            set
            {
                ActiveLoadForWrite().Gz = value;
            }
        }

        [Browsable(false)]
        public bool HasLoad
        {
            get
            {
                AreaLoad l = ActiveLoad;
                // An entry whose four values are all 0 counts as no load.
                return l != null && !l.IsZero;
            }
        }

        // x/y/z directions derived from the local orientation.
        [Browsable(false)]
        public Frame3 LocalAxes
        {
            get
            {
                Point3D n = GeometricNormal;
                // The flip is applied before x is chosen, so y = n × x turns over along with z.
                if (FlipNormal)
                    n = -n;
                Point3D tmp = Point3D.UnitX.Perpendicular(n);
                // For an area perpendicular to global X the in-plane part of X nearly vanishes
                // (length under 0.001), so global Y is used instead.
                if (tmp.Length < 0.001)
                    tmp = Point3D.UnitY.Perpendicular(n);
                tmp = tmp.Normalized();
                Point3D x = tmp;
                Point3D y = Point3D.Cross(n, x);
                if (AngleDeg != 0.0)
                {
                    double a = AngleDeg * System.Math.PI / 180.0;
                    // Turns x within the plane by the angle: at 90° the new x is the old y, and
                    // the new y = n × x is the old −x.
                    Point3D x2 = x * System.Math.Cos(a) + y * System.Math.Sin(a);
                    y = Point3D.Cross(n, x2);
                    x = x2;
                }
                return new Frame3(x, y, n);
            }
        }

        /// <summary>
        /// Rotate the axes about the normal until local x lies along the given
        /// direction (numerically exact, to the nearest 1e-9 deg). False when the
        /// direction is parallel with the normal and there is no in-plane x to
        /// disturb — nothing is changed then.
        /// </summary>
        public bool AlignLocalX(Point3D direction)
        {
            // The in-plane part of the direction, in the axes as they are now.
            double old = AngleDeg;
            // The angle is zeroed for a moment so LocalAxes returns the reference axes the angle
            // is measured from, and it is restored before either return.
            AngleDeg = 0.0;
            Frame3 f = LocalAxes;
            AngleDeg = old;
            Point3D d = direction.Perpendicular(f.Ez);
            // The threshold is relative to the direction's length; the 1e-300 floor makes a zero
            // direction fail the test and return false.
            if (d.Length < 1e-6 * System.Math.Max(direction.Length, 1e-300))
                return false;
            // A direction along the reference y gives Atan2(1, 0), that is 90°; results lie
            // between −180 and 180.
            double deg = System.Math.Atan2(Point3D.Dot(d, f.Ey), Point3D.Dot(d, f.Ex)) * 180.0 / System.Math.PI;
            // Values below 1e-9 are set to exactly 0 and others are rounded to 9 decimals.
            AngleDeg = System.Math.Abs(deg) < 1e-9 ? 0.0 : System.Math.Round(deg, 9);
            return true;
        }

        internal override Entity CloneWith(NodeCopier map)
        {
            AreaElement a = new AreaElement(MappedCorners(map));
            a.Thickness = Thickness;
            a.MaterialId = MaterialId;
            a.Kind = Kind;
            a.MeshSize = MeshSize;
            a.ShellSectionId = ShellSectionId;
            a.AngleDeg = AngleDeg;
            // A mirrored copy toggles FlipNormal, alongside MappedCorners reversing the corner
            // order.
            a.FlipNormal = map.Mirrors ? !FlipNormal : FlipNormal;
            a.Group = Group;
            a.Cursor = Cursor;
            foreach (System.Collections.Generic.KeyValuePair<int, AreaLoad> kv in Loads)
                a.Loads[kv.Key] = kv.Value.Clone();
            return a;
        }

        // The same area (thickness, material, kind, axes, group, loads) on a
        // new set of corners.
        internal AreaElement CopyOnto(System.Collections.Generic.IReadOnlyList<Node> corners)
        {
            // Unlike CloneWith, the corners are used as given and FlipNormal is never toggled.
            AreaElement a = new AreaElement(corners);
            a.Thickness = Thickness;
            a.MaterialId = MaterialId;
            a.Kind = Kind;
            a.MeshSize = MeshSize;
            a.ShellSectionId = ShellSectionId;
            a.AngleDeg = AngleDeg;
            a.FlipNormal = FlipNormal;
            a.Group = Group;
            a.Cursor = Cursor;
            foreach (System.Collections.Generic.KeyValuePair<int, AreaLoad> kv in Loads)
                a.Loads[kv.Key] = kv.Value.Clone();
            return a;
        }

        public override string ToString()
        {
            return $"Area {Id}";
        }
    }
}
