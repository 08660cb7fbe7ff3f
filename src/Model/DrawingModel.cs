/*
 * Keeps the frame model in one class: node and entity lists in creation order, libraries of
 * materials, sections, shell sections, connections, load cases and working planes, and the tools
 * that edit them. Area division and splitting cut outlines in plane coordinates with CutAll and
 * Cut, then Replace swaps the pieces in for the area; member division builds cut lists for
 * SplitMember. Node lookups, picking and intersection searches scale their tolerances from the
 * model extents or the item's own size. Nodes, members and areas share one LoadCaseCursor, and ids
 * come from two counters that Renumber, Clear and SetNextIds reset.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model.Legacy2D;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>The model: nodes, members, areas and the libraries they are built from. Entity subclasses (LineElement,
/// AreaElement, ...) live in their own files; this class holds the 3-D bookkeeping - nodes, picking and tolerance,
/// division, connections, renumbering, extents.</summary>
public sealed class DrawingModel
{
    /// <summary>The working plane the project opens on.</summary>
    public const int DefaultWorkPlaneId = 2;

    /// <summary>Divides an area into <paramref name="nx"/>×<paramref name="ny"/> pieces with lines drawn parallel to
    /// its sides - 1×1 leaves it as it is. The first piece keeps the area's id. Returns the new areas, or null with
    /// the reason in <paramref name="error"/>.</summary>
    public List<AreaElement> DivideArea(AreaElement a, int nx, int ny, out string error)
    {
        error = null;
        // Counts below 1 are raised to 1, so a request of 0×3 divides in one direction only.
        nx = Math.Max(1, nx);
        ny = Math.Max(1, ny);
        // These checks run before anything changes, so an error return leaves the model as it was.
        if (!_entities.Contains(a)) { error = "the area is not in the model"; return null; }
        if (a.GeometryError != null) { error = "area " + a.Id + ": " + a.GeometryError; return null; }
        // With nothing to divide, the area itself comes back, unchanged and still in the model.
        if (nx == 1 && ny == 1) return new List<AreaElement> { a };

        // Work in the plane of the area: (u, v) per corner.
        Frame3 f = a.LocalAxes;
        // Plane coordinates are measured from the first corner along LocalAxes Ex and Ey; Replace
        // maps them back with the same frame and origin, so f and o must stay paired.
        Point3D o = a.Nodes[0].Position;
        // Size, the longest side, scales every tolerance of the cutting and of the node merge in
        // Replace.
        double size = Size(a);
        List<List<CutCorner>> pieces;
        // A convex four-corner area is divided on a bilinear grid, so the dividing lines join
        // matching points on opposite sides even for a quad that is not a rectangle; any other
        // outline is cut by straight lines across its bounding box.
        if (a.CornerCount == 4 && a.IsConvex)
        {
            // Four corners: every new corner is bilinear in the original outline.
            pieces = new List<List<CutCorner>>();
            IReadOnlyList<Node> ns = a.Nodes;
            Point3D e1 = ns[1].Position - ns[0].Position;
            // Decides which count runs along side 0-1: nx is meant along local x, so when side 0-1
            // runs mostly along Ey the counts swap. Example: nx=3, ny=2 with side 0-1 along Ey
            // gives nu=2 along that side and nv=3 along side 0-3.
            bool along = Math.Abs(Point3D.Dot(e1, f.Ex)) >= Math.Abs(Point3D.Dot(e1, f.Ey));
            int nu = along ? nx : ny, nv = along ? ny : nx;
            var grid = new CutCorner[nu + 1, nv + 1];
            for (int i = 0; i <= nu; i++)
            for (int j = 0; j <= nv; j++)
            {
                // s runs along side 0-1 and r along side 0-3; at s = r = 0.5 the point is the
                // average of the four corners.
                double s = (double)i / nu, r = (double)j / nv;
                Point3D p = ns[0].Position * ((1 - s) * (1 - r)) + ns[1].Position * (s * (1 - r)) +
                            ns[2].Position * (s * r) + ns[3].Position * ((1 - s) * r);
                // Grid points at the four extremes reuse the original corner nodes; every other
                // point carries null and gets its node in Replace.
                Node corner = i == 0 && j == 0 ? ns[0] : i == nu && j == 0 ? ns[1] : i == nu && j == nv ? ns[2] :
                              i == 0 && j == nv ? ns[3] : null;
                Point3D q = p - o;
                grid[i, j] = new CutCorner(Point3D.Dot(q, f.Ex), Point3D.Dot(q, f.Ey), corner);
            }

            // Each grid cell becomes one four-corner piece, listed in the same turning order as
            // the original corners, giving nu×nv pieces.
            for (int i = 0; i < nu; i++)
                for (int j = 0; j < nv; j++)
                    pieces.Add(new List<CutCorner> { grid[i, j], grid[i + 1, j], grid[i + 1, j + 1], grid[i, j + 1] });
        }
        else
        {
            var whole = Outline(a, f, o);
            double minU = double.MaxValue, maxU = double.MinValue, minV = double.MaxValue, maxV = double.MinValue;
            // The bounding box of the outline in plane coordinates decides where the straight
            // dividing lines fall.
            foreach (CutCorner c in whole) { minU = Math.Min(minU, c.X); maxU = Math.Max(maxU, c.X); minV = Math.Min(minV, c.Y); maxV = Math.Max(maxV, c.Y); }

            pieces = new List<List<CutCorner>> { whole };
            // Each pass cuts every current piece by the line u = const, through (u,0) with
            // direction (0,1). Example: u from 0 to 6 with nx=3 cuts at u=2 and u=4.
            for (int i = 1; i < nx; i++)
            {
                pieces = CutAll(pieces, minU + (maxU - minU) * i / nx, 0, 0, 1, size, out error);
                // A null result means some piece was re-entrant on that line; CutAll has already
                // set error, and nothing in the model has changed yet.
                if (pieces == null) return null;
            }

            for (int j = 1; j < ny; j++)
            {
                // Lines v = const with direction (1,0) then cut the pieces already made, giving up
                // to nx×ny pieces; a piece a line misses passes through whole.
                pieces = CutAll(pieces, 0, minV + (maxV - minV) * j / ny, 1, 0, size, out error);
                if (pieces == null) return null;
            }
        }

        // Replace still runs the opening check and may refuse, with the reason in error.
        return Replace(a, pieces, f, o, size, out error);
    }

    /// <summary>Splits an area with the line through <paramref name="p"/> and <paramref name="q"/> - both on the area's
    /// plane. The line has to cross the outline exactly twice; a re-entrant outline the line crosses more than twice
    /// is refused with the reason, as it is refused for dividing.</summary>
    public List<AreaElement> SplitArea(AreaElement a, Point3D p, Point3D q, out string error)
    {
        error = null;
        if (!_entities.Contains(a)) { error = "the area is not in the model"; return null; }
        if (a.GeometryError != null) { error = "area " + a.Id + ": " + a.GeometryError; return null; }

        Frame3 f = a.LocalAxes;
        Point3D o = a.Nodes[0].Position;
        double size = Size(a);
        // p is projected into plane coordinates; any component of p or q off the plane is dropped.
        double up = Point3D.Dot(p - o, f.Ex), vp = Point3D.Dot(p - o, f.Ey);
        Point3D d = q - p;
        double du = Point3D.Dot(d, f.Ex), dv = Point3D.Dot(d, f.Ey);
        // len is the length of the line's projection onto the plane; the direction is normalized
        // before cutting so the signed values in Cut measure distance.
        double len = Math.Sqrt(du * du + dv * dv);
        if (len < 1e-9 * size) { error = "the line is perpendicular to the area (its two points fall on one point of the area)"; return null; }

        var pieces = CutAll(new List<List<CutCorner>> { Outline(a, f, o) }, up, vp, du / len, dv / len, size, out error);
        if (pieces == null) return null;
        // A line that misses the outline or only touches it leaves the single outline unchanged,
        // which is reported as not crossing.
        if (pieces.Count < 2) { error = "the line does not cross area " + a.Id; return null; }

        return Replace(a, pieces, f, o, size, out error);
    }

    // A size for the tolerances below, from the area's own corners.
    static double Size(AreaElement a)
    {
        Point3D[] c = a.Corners;
        double s = 0;
        // Longest side, wrapping from the last corner back to the first: a 6 by 4 rectangle gives
        // 6.
        for (int i = 0; i < c.Length; i++) s = Math.Max(s, c[i].DistanceTo(c[(i + 1) % c.Length]));
        // The floor keeps the tolerances built from this size positive for a degenerate area.
        return Math.Max(s, 1e-12);
    }

    // The outline in the plane's own coordinates, each point keeping the node it comes from.
    static List<CutCorner> Outline(AreaElement a, Frame3 f, Point3D o)
    {
        var outline = new List<CutCorner>();
        foreach (Node n in a.Nodes)
        {
            // Each outline point keeps its original node, so Replace reuses it rather than
            // creating one.
            Point3D rp = n.Position - o;
            outline.Add(new CutCorner(Point3D.Dot(rp, f.Ex), Point3D.Dot(rp, f.Ey), n));
        }

        return outline;
    }

    // Cuts every piece by the same line; null, with error said, if any piece has the same line crossing its outline
    // more than twice (a re-entrant outline) - so no division is half possible.
    static List<List<CutCorner>> CutAll(List<List<CutCorner>> pieces, double px, double py, double dx, double dy,
                                        double size, out string error)
    {
        error = null;
        var result = new List<List<CutCorner>>();
        foreach (List<CutCorner> piece in pieces)
        {
            // Each piece is cut separately by the same infinite line; one re-entrant piece stops
            // the whole pass, so a division never happens halfway.
            int crossings = Cut(piece, px, py, dx, dy, size, out List<CutCorner> left, out List<CutCorner> right);
            if (crossings < 0)
            {
                error = "the line crosses the area's outline more than twice (an area with re-entrant corners): " +
                        "divide it by single lines that cross it only twice";
                return null;
            }

            // A piece the line misses or only grazes stays as one piece.
            if (crossings == 0) result.Add(piece);
            else
            {
                result.Add(left);
                result.Add(right);
            }
        }

        return result;
    }

    /// <summary>Cuts a polygon by the line through the point (px,py) with direction (dx,dy) - both in plane
    /// coordinates. Returns 0 if the line does not cut the polygon into two parts, -1 if the line crosses the
    /// outline more than twice, and otherwise 1 with the two parts in left and right. Collinear corners are kept,
    /// not merged.</summary>
    static int Cut(List<CutCorner> poly, double px, double py, double dx, double dy, double size,
                   out List<CutCorner> left, out List<CutCorner> right)
    {
        left = right = null;
        // tol, 1e-9 of the area's size, decides when a corner counts as lying on the line.
        double tol = 1e-9 * size;
        int n = poly.Count;
        // S is the cross product of the direction with the corner's offset from the line point:
        // positive on the left, negative on the right. For the line x = 0.5 pointing up, corner
        // (0,0) gets +0.5 and (1,0) gets -0.5.
        Func<CutCorner, double> S = c => dx * (c.Y - py) - dy * (c.X - px);

        // Corner signs, with a new corner wherever a side goes from one side of the line to the other; without
        // corners on both sides there is no cut to make - return 0.
        var pts = new List<CutCorner>();
        var sg = new List<int>();
        for (int i = 0; i < n; i++)
        {
            CutCorner a = poly[i], b = poly[(i + 1) % n];
            double sa = S(a), sb = S(b);
            // Values within tol snap to sign 0, so a corner just off the line is treated as on it.
            int ia = Math.Abs(sa) <= tol ? 0 : Math.Sign(sa);
            int ib = Math.Abs(sb) <= tol ? 0 : Math.Sign(sb);
            pts.Add(a);
            sg.Add(ia);
            // Only a side going strictly from one side to the other gets a crossing point; a side
            // ending on the line already has its 0-signed corner.
            if (ia * ib < 0)
            {
                // t = sa/(sa − sb) is where S passes zero along the side: for the unit square cut
                // at x = 0.5, the bottom side gives t = 0.5 and the new corner (0.5,0), which has
                // no node yet.
                double t = sa / (sa - sb);
                pts.Add(new CutCorner(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, null));
                sg.Add(0);
            }
        }

        // With every corner on one side or on the line, the line misses or only touches the
        // polygon: 0.
        if (!sg.Contains(1) || !sg.Contains(-1)) return 0;

        // Runs of corners on the line where the outline passes from one side to the other. A simple cut has exactly
        // two; more is a re-entrant outline the line cuts more than twice - the caller's error.
        int m = pts.Count;
        // Scanning starts at a corner off the line, so every run of on-line points is seen whole,
        // with the sign before it known.
        int start = sg.FindIndex(s => s != 0);
        var runs = new List<int[]>();
        int signSt = sg[start];
        // A run of zero-sign points is recorded only when the sign after it differs from the sign
        // before it, a real crossing; a run where the outline touches the line and turns back is
        // skipped. For the unit square the points are (0,0)+, (0.5,0)0, (1,0)−, (1,1)−, (0.5,1)0,
        // (0,1)+, giving runs at indices 1 and 4.
        for (int k = 1; k <= m;)
        {
            int idx = (start + k) % m;
            if (sg[idx] == 0)
            {
                int from = idx, to = idx, z = 0;
                // z caps the extension of a run at one lap of the outline.
                while (sg[(to + 1) % m] == 0 && z < m)
                {
                    to = (to + 1) % m;
                    z++;
                }

                int ns = sg[(to + 1) % m];
                if (ns != signSt) runs.Add(new[] { from, to, signSt });
                signSt = ns;
                // k jumps past the whole run so no point of it is visited twice.
                k += z + 1;
            }
            else
            {
                signSt = sg[idx];
                k++;
            }
        }

        // One crossing cannot split the polygon; three or more mean the line enters and leaves
        // more than once.
        if (runs.Count != 2) return runs.Count < 2 ? 0 : -1;
        int[] r1 = runs[0], r2 = runs[1];
        // Each part runs from the end of one crossing run to the start of the other, so both hold
        // the on-line points that become the shared cut edge. For the unit square part A is
        // (0.5,1), (0,1), (0,0), (0.5,0) and part B is (0.5,0), (1,0), (1,1), (0.5,1).
        List<CutCorner> partA = Walk(pts, r2[1], r1[0]);
        List<CutCorner> partB = Walk(pts, r1[1], r2[0]);
        if (partA.Count < 3 || partB.Count < 3) return 0;
        // A part with area under 1e-9·size² is a sliver, not a real part, so the cut is reported
        // as not happening.
        if (Math.Abs(PolyArea(partA)) < tol * size || Math.Abs(PolyArea(partB)) < tol * size) return 0;
        left = partA;
        right = partB;
        return 1;
    }

    // The walk from index a to index b inclusive, stepping forward.
    static List<CutCorner> Walk(List<CutCorner> pts, int a, int b)
    {
        var outp = new List<CutCorner>();
        int m = pts.Count, guard = 0;
        for (int idx = a;;)
        {
            outp.Add(pts[idx]);
            // The guard stops after m+1 points, so an end index never met cannot loop forever.
            if (idx == b || ++guard > m) break;
            idx = (idx + 1) % m;
        }

        return outp;
    }

    /// <summary>
    /// Shoelace formula; the sign follows the turning order, so Cut compares only its absolute
    /// value. Example: (0,0), (1,0), (1,1), (0,1) gives 1.
    /// </summary>
    static double PolyArea(List<CutCorner> p)
    {
        double s = 0;
        for (int i = 0; i < p.Count; i++)
        {
            CutCorner a = p[i], b = p[(i + 1) % p.Count];
            s += a.X * b.Y - b.X * a.Y;
        }

        return s / 2.0;
    }

    // Point-in-polygon test - points on an edge count as inside, within a small tolerance.
    static bool Inside(List<CutCorner> p, double x, double y, double tol)
    {
        bool inside = false;
        for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
        {
            // When Triangulation.PointSegment gives at most tol for an edge, the point counts as
            // inside at once, so an opening corner lying on a dividing line passes.
            if (Triangulation.PointSegment(x, y, p[i].X, p[i].Y, p[j].X, p[j].Y) <= tol) return true;
            // Even-odd ray cast to the right: each edge straddling y whose crossing lies right of
            // x flips the state; the straddle test leaves out horizontal edges, so the division
            // never divides by zero.
            if (p[i].Y > y != p[j].Y > y && x < (p[j].X - p[i].X) * (y - p[i].Y) / (p[j].Y - p[i].Y) + p[i].X)
                inside = !inside;
        }

        return inside;
    }

    /// <summary>
    /// A corner in plane coordinates; Node is its original node, or null for a new point until
    /// Replace fills it in.
    /// </summary>
    private sealed class CutCorner
    {
        public double X, Y;
        public Node Node;
        public CutCorner(double x, double y, Node n) { X = x; Y = y; this.Node = n; }
    }

    // Replaces the area with the given pieces, in place, each new one a copy of the area onto its own corners.
    // Declines, naming the conflict, when an opening would be cut by a boundary.
    List<AreaElement> Replace(AreaElement a, List<List<CutCorner>> pieces, Frame3 f, Point3D o, double size,
                              out string error)
    {
        error = null;
        double tol = 1e-9 * size;
        // Openings are matched to areas before anything changes, so a refusal leaves the area and
        // the node list as they were.
        var placed = OpeningsByArea();
        if (placed.TryGetValue(a, out List<OpeningElement> under))
        {
            foreach (OpeningElement op in under)
            {
                bool kept = false;
                foreach (List<CutCorner> piece in pieces)
                {
                    bool all = true;
                    foreach (Node n in op.Nodes)
                    {
                        Point3D rp = n.Position - o;
                        // Every corner of the opening must lie in one and the same piece, within
                        // the larger of tol and 1e-6·size; an opening with corners in two pieces
                        // would straddle a dividing line.
                        if (!Inside(piece, Point3D.Dot(rp, f.Ex), Point3D.Dot(rp, f.Ey), Math.Max(tol, 1e-6 * size)))
                        { all = false; break; }
                    }

                    if (all) { kept = true; break; }
                }

                if (!kept) { error = "opening " + op.Id + " would be cut by a dividing line; move or delete it first, or divide the area another way"; return null; }
            }
        }

        // New corners shared by neighbouring pieces fall on the same point, so the first
        // GetOrCreateNode makes the node and the second finds it; the same call also snaps onto
        // any existing model node within mergeTol.
        double mergeTol = Math.Max(1e-6 * size, 1e-9);
        // The normal is read while the area is intact, for the facing check on each piece.
        Point3D front = a.GeometricNormal;
        foreach (List<CutCorner> piece in pieces)
            foreach (CutCorner c in piece)
                if (c.Node == null) c.Node = GetOrCreateNode(o + f.Ex * c.X + f.Ey * c.Y, mergeTol);

        // Pieces go in at the area's old index, in order, so the entity list keeps its order
        // around them.
        int at = _entities.IndexOf(a);
        _entities.RemoveAt(at);
        var fresh = new List<AreaElement>();
        foreach (List<CutCorner> piece in pieces)
        {
            var ns = new List<Node>();
            // Consecutive corners that landed on one node collapse into one, and a closing copy of
            // the first node is trimmed.
            foreach (CutCorner c in piece) if (ns.Count == 0 || ns[ns.Count - 1] != c.Node) ns.Add(c.Node);
            while (ns.Count > 1 && ns[0] == ns[ns.Count - 1]) ns.RemoveAt(ns.Count - 1);
            // A new corner that lies on the straight line between its neighbours changes nothing of the polygon and
            // is dropped; corners of the original area are kept.
            for (int k = 0; ns.Count > 3 && k < ns.Count;)
            {
                // The turn at ns[k] is compared with 1e-9·size times the longer adjoining side; k
                // advances only when the corner stays, so neighbours are checked again after a
                // removal.
                Point3D p0 = ns[(k + ns.Count - 1) % ns.Count].Position, p1 = ns[k].Position, p2 = ns[(k + 1) % ns.Count].Position;
                bool nodeOnFace = false;
                foreach (Node n in a.Nodes) if (n == ns[k]) { nodeOnFace = true; break; }
                if (!nodeOnFace && Point3D.Cross(p1 - p0, p2 - p1).Length <= 1e-9 * size * Math.Max((p1 - p0).Length, (p2 - p1).Length))
                    ns.RemoveAt(k);
                else
                    k++;
            }

            // A piece left with fewer than three corners is dropped.
            if (ns.Count < 3) continue;
            // CopyOnto gives the piece the area's own properties on the new corners.
            AreaElement fa = a.CopyOnto(ns);
            // The first piece kept takes the area's id, so references to the area by id land on
            // it; the others take fresh ids.
            fa.Id = fresh.Count == 0 ? a.Id : _nextEntityId++;
            // Keep each piece facing the same side as the area it came from.
            if (Point3D.Dot(fa.GeometricNormal, front) < 0) fa.FlipNormal = !fa.FlipNormal;
            _entities.Insert(at + fresh.Count, fa);
            fresh.Add(fa);
        }

        return fresh;
    }

    /// <summary>Every node, in creation order.</summary>
    public IReadOnlyList<Node> Nodes
    {
        // The live node list, handed out as a read-only view rather than a copy.
        get { return _nodes; }
    }

    /// <summary>Every line, in creation order.</summary>
    public IReadOnlyList<Entity> Entities
    {
        // The live entity list, members, areas and openings alike, as a read-only view.
        get { return _entities; }
    }

    /// <summary>The base plate fitted under a node, or null.</summary>
    public BasePlate BasePlateAt(Node n)
    {
        // The first plate whose NodeId matches; a null node gives null without searching.
        return n == null ? null : BasePlates.Find(p => p.NodeId == n.Id);
    }

    /// <summary>The beam connection of a beam at a node, or null.</summary>
    public BeamConnection ConnectionAt(Member beam, Node n)
    {
        if (beam == null || n == null) return null;
        return Connections.Find(c => c.MemberId == beam.Id && c.NodeId == n.Id);
    }

    /// <summary>True when the connection's member and node exist and the node is one of the member's ends.</summary>
    public bool ConnectionValid(BeamConnection c)
    {
        Member m = MemberById(c.MemberId);
        Node n = NodeById(c.NodeId);
        // Compares node objects, so a connection stays valid only while its node is still an end
        // of that member, after splits and merges too.
        return m != null && n != null && (m.N1 == n || m.N2 == n);
    }

    /// <summary>The brace connection of a brace at a node, or null.</summary>
    public BraceConnection BraceConnectionAt(Member brace, Node n)
    {
        if (brace == null || n == null) return null;
        return BraceConnections.Find(c => c.MemberId == brace.Id && c.NodeId == n.Id);
    }

    /// <summary>True when the connection's member and node exist and the node is one of the member's ends.</summary>
    public bool BraceConnectionValid(BraceConnection c)
    {
        Member m = MemberById(c.MemberId);
        Node n = NodeById(c.NodeId);
        return m != null && n != null && (m.N1 == n || m.N2 == n);
    }

    /// <summary>The member with the given id, or null.</summary>
    public Member MemberById(int id)
    {
        // Linear scan; only members count, so an area carrying the same id is passed over.
        foreach (Entity e in _entities)
            if (e is Member m && m.Id == id) return m;
        return null;
    }

    /// <summary>The node with the given id, or null.</summary>
    public Node NodeById(int id)
    {
        foreach (Node n in _nodes) if (n.Id == id) return n;
        return null;
    }

    /// <summary>The shell section with the given id, or null (also for ids of 0 or less).</summary>
    public ShellSection GetShellSection(int id)
    {
        if (id <= 0) return null;
        foreach (ShellSection s in ShellSections) if (s.Id == id) return s;
        return null;
    }

    /// <summary>The shell section an area names, or null.</summary>
    public ShellSection ShellSectionOf(AreaElement a)
    {
        return a != null ? GetShellSection(a.ShellSectionId) : null;
    }

    /// <summary>Completes every shell section (type, stud-wall flag, laminate plies and thickness) and gives every
    /// area a section - a matching existing one or a new one - taking the area's thickness, material and kind from
    /// it. Returns the number of sections added.</summary>
    public int EnsureShellSections()
    {
        // The count before is kept so the return value is the number of sections ShellSectionFor
        // added below.
        int before = ShellSections.Count;
        foreach (ShellSection s in ShellSections)
        {
            // A missing Type is derived from the section's material once and then kept.
            if (!s.Type.HasValue) s.Type = s.TypeOf(GetMaterial(s.MaterialId));
            // StudWall always follows Type, so setting Type alone changes it.
            s.StudWall = s.Type.GetValueOrDefault() == ShellSectionType.StudWall;
            if (s.Type.GetValueOrDefault() == ShellSectionType.Laminated && s.Plies != null && s.Plies.Count > 0)
            {
                foreach (Ply ply in s.Plies)
                {
                    // A ply whose material is missing takes the library's first timber or
                    // composite material; with none, its id stays.
                    if (GetMaterial(ply.MaterialId) != null) continue;
                    foreach (Material m in Materials)
                        if (m.Type == MaterialType.Timber || m.Type == MaterialType.Composite)
                        {
                            ply.MaterialId = m.Id;
                            break;
                        }
                }

                // A laminate's thickness is the sum of its plies, negatives counted as 0; a sum of
                // 0 leaves the stored thickness. Example: plies 0.02, 0.03, 0.02 give 0.07.
                double total = 0;
                foreach (Ply ply in s.Plies) total += Math.Max(0, ply.Thickness);
                if (total > 0) s.Thickness = total;
            }

            // Only reinforced-concrete sections may keep the Reinforced flag.
            if (s.Type.GetValueOrDefault() != ShellSectionType.ReinforcedConcrete) s.Reinforced = false;
        }

        foreach (Entity e in _entities)
        {
            if (!(e is AreaElement a)) continue;
            // An area with an unknown or non-positive section id gets a section matched or made
            // from its own thickness (0.2 when it has none), its material (the default area
            // material when its own is unknown) and its kind.
            ShellSection sec = a.ShellSectionId > 0 ? GetShellSection(a.ShellSectionId) : null;
            if (sec == null)
            {
                int materialId = GetMaterial(a.MaterialId) != null ? a.MaterialId : DefaultAreaMaterialId();
                sec = ShellSectionFor(a.Thickness > 0 ? a.Thickness : 0.2, materialId, a.Kind);
                a.ShellSectionId = sec.Id;
            }

            if (sec.StudWall)
            {
                // Stud walls are held to one or two sheathed faces, their thickness becomes faces
                // times sheathing thickness, two faces of 0.012 giving 0.024, and their kind
                // Shell; this runs per area, so a stud-wall section no area uses is not adjusted
                // here.
                sec.SheathedFaces = Math.Max(1, Math.Min(2, sec.SheathedFaces));
                if (sec.SheathingThickness > 0) sec.Thickness = sec.SheathedFaces * sec.SheathingThickness;
                sec.Kind = ShellKind.Shell;
            }

            // The section is the source of the area's thickness, material and kind; values set
            // directly on an area are overwritten on every call.
            a.Thickness = sec.Thickness;
            a.MaterialId = sec.MaterialId;
            a.Kind = sec.Kind;
        }

        return ShellSections.Count - before;
    }

    /// <summary>Applies the shell sections to the areas and updates the stud walls.</summary>
    public void ApplyShellSections()
    {
        // Sections are completed and applied to the areas first, so StudWalls.Update sees the
        // areas with their section values.
        EnsureShellSections();
        StudWalls.Update(this);
    }

    /// <summary>A shell section with the given thickness, material and kind - an existing plain one first, then an
    /// existing reinforced one, else a new one named after its kind, thickness and material.</summary>
    public ShellSection ShellSectionFor(double thickness, int materialId, ShellKind kind)
    {
        // Thickness matches within a relative 1e-9, never less than 1e-9; material and kind must
        // match exactly.
        double tol = 1e-9 * Math.Max(1.0, Math.Abs(thickness));
        ShellSection reinforced = null;
        foreach (ShellSection s in ShellSections)
        {
            if (Math.Abs(s.Thickness - thickness) > tol || s.MaterialId != materialId || s.Kind != kind) continue;
            // Laminated and stud-wall sections are never reused here, since EnsureShellSections
            // derives their thickness from plies or sheathing.
            if (s.Type.GetValueOrDefault() == ShellSectionType.Laminated || s.Type.GetValueOrDefault() == ShellSectionType.StudWall)
                continue;
            // A plain match returns at once; the first reinforced match in library order is kept
            // as the fallback.
            if (!s.Reinforced) return s;
            if (reinforced == null) reinforced = s;
        }

        if (reinforced != null) return reinforced;

        // A new id is one above the largest in use; an empty library gives 1.
        int maxId = 0;
        foreach (ShellSection s in ShellSections) maxId = Math.Max(maxId, s.Id);
        Material material = GetMaterial(materialId);
        string kindName = kind == ShellKind.Membrane ? "Membrane" : kind == ShellKind.Plate ? "Plate" : "Shell";
        // The name is the kind, the thickness times 1000 with at most one decimal, then the
        // material name: a shell of 0.25 gives "Shell 250" followed by the material's name.
        string name = kindName + " " + (thickness * 1000.0).ToString("0.#", CultureInfo.InvariantCulture) +
                      (material != null ? " " + material.Name : "");
        string unique = name;
        // A name already taken gets " (2)", " (3)" and so on until it is free.
        for (int n = 2; ShellSections.Exists(s => s.Name == unique); n++) unique = $"{name} ({n})";
        var created = new ShellSection { Id = maxId + 1, Name = unique, Thickness = thickness, MaterialId = materialId, Kind = kind };
        ShellSections.Add(created);
        return created;
    }

    /// <summary>The active working plane - the first one when the active id names none.</summary>
    public WorkPlane ActiveWorkPlane
    {
        get
        {
            WorkPlane p = GetWorkPlane(ActiveWorkPlaneId);
            if (p != null) return p;
            // EnsureLibraries adds the default planes when there are none and resets
            // ActiveWorkPlaneId when it names no plane, so index 0 exists; reading this property
            // can therefore change the model.
            EnsureLibraries();
            return WorkPlanes[0];
        }
    }

    /// <summary>The working plane with the given id, or null.</summary>
    public WorkPlane GetWorkPlane(int id)
    {
        foreach (WorkPlane p in WorkPlanes) if (p.Id == id) return p;
        return null;
    }

    /// <summary>Adds a working plane under a new id and, by default, makes it the active one.</summary>
    public WorkPlane AddWorkPlane(WorkPlane p, bool activate = true)
    {
        // Any id already on p is replaced by one above the largest in use, 1 for an empty list.
        int maxId = 0;
        foreach (WorkPlane w in WorkPlanes) maxId = Math.Max(maxId, w.Id);
        p.Id = maxId + 1;
        WorkPlanes.Add(p);
        if (activate) ActiveWorkPlaneId = p.Id;
        return p;
    }

    /// <summary>Whether analysis includes the P-Delta effect.</summary>
    public bool PDelta { get; set; }

    /// <summary>The steel stability method.</summary>
    public SteelStabilityMethod SteelStability { get; set; }

    /// <summary>The steel design code.</summary>
    public SteelDesignCode SteelCode { get; set; }

    /// <summary>The steel design method.</summary>
    public SteelDesignMethod SteelMethod { get; set; }

    /// <summary>True when any load case has a response spectrum.</summary>
    public bool HasSpectrum
    {
        get
        {
            // A case counts when its Spectrum differs from the default value of its type.
            foreach (LoadCase c in LoadCases) if (c.Spectrum != default) return true;
            return false;
        }
    }

    /// <summary>The analysis method the design runs on - P-Delta when <see cref="PDelta"/> is set.</summary>
    public AnalysisMethod DesignMethod
    {
        get { return PDelta ? AnalysisMethod.PDelta : AnalysisMethod.FirstOrder; }
    }

    /// <summary>The id of the active load case.</summary>
    public int ActiveLoadCaseId
    {
        // The id lives in the shared Cursor, so changing it changes the load every node, member
        // and area shows through its own Cursor reference.
        get { return Cursor.ActiveId; }
        set { Cursor.ActiveId = value; }
    }

    /// <summary>The active load case, or null.</summary>
    public LoadCase ActiveLoadCase
    {
        get { return GetLoadCase(Cursor.ActiveId); }
    }

    /// <summary>The load case with the given id, or null.</summary>
    public LoadCase GetLoadCase(int id)
    {
        foreach (LoadCase c in LoadCases) if (c.Id == id) return c;
        return null;
    }

    /// <summary>True when the node or entity is part of this model.</summary>
    public bool Contains(IModelItem item)
    {
        // Membership is by object reference in the node or entity list; other kinds of item are
        // never contained.
        if (item is Node n) return _nodes.Contains(n);
        if (item is Entity e) return _entities.Contains(e);
        return false;
    }

    /// <summary>Every member, in creation order.</summary>
    public List<Member> Members()
    {
        var list = new List<Member>();
        foreach (Entity e in _entities) if (e is Member m) list.Add(m);
        return list;
    }

    /// <summary>Every area, in creation order.</summary>
    public List<AreaElement> Areas()
    {
        var list = new List<AreaElement>();
        foreach (Entity e in _entities) if (e is AreaElement a) list.Add(a);
        return list;
    }

    /// <summary>
    /// Creation order in these lists is the order Renumber numbers by and the order the lookups and
    /// pickers scan in.
    /// </summary>
    readonly List<Node> _nodes = new List<Node>();
    readonly List<Entity> _entities = new List<Entity>();

    /// <summary>The material library - a member keeps its section and each section its material.</summary>
    public List<Material> Materials { get; } = new List<Material>();

    /// <summary>The section library.</summary>
    public List<Section> Sections { get; } = new List<Section>();

    /// <summary>The shell-section library - the thickness/material/kind a panel takes its properties from; a panel
    /// keeps the id of its section (see <see cref="EnsureShellSections">EnsureShellSections</see>).</summary>
    public List<ShellSection> ShellSections { get; } = new List<ShellSection>();

    /// <summary>The base plates of this model - one per node a plate is fitted under.</summary>
    public List<BasePlate> BasePlates { get; } = new List<BasePlate>();

    /// <summary>The beam connections of this model - one per (beam member, node) it is fitted under.</summary>
    public List<BeamConnection> Connections { get; } = new List<BeamConnection>();

    /// <summary>The brace connections of this model - one per (brace member, node) fitted under.</summary>
    public List<BraceConnection> BraceConnections { get; } = new List<BraceConnection>();

    /// <summary>The project's grid system - three sets of named lines; see <see cref="GridSystem"/>.</summary>
    public GridSystem Grid { get; } = new GridSystem();

    /// <summary>The named working planes of this project; the active one is what the tools work on.</summary>
    public List<WorkPlane> WorkPlanes { get; } = new List<WorkPlane>();

    /// <summary>The id of the active working plane.</summary>
    public int ActiveWorkPlaneId { get; set; } = DefaultWorkPlaneId;

    /// <summary>The composite-beam design settings of this project - see <see cref="CompositeDesignFactors"/>.</summary>
    public CompositeDesignFactors CompositeFactors { get; set; } = new CompositeDesignFactors();

    /// <summary>The earthquake-load settings of this project.</summary>
    public SeismicSettings Seismic { get; set; } = new SeismicSettings();

    /// <summary>How many elements a member is divided into for analysis - 1 (the default) up to 500.</summary>
    public int MemberMeshElements
    {
        get { return _memberMesh; }
        // Values are clamped, not refused: 0 becomes 1 and 800 becomes 500.
        set { _memberMesh = Math.Min(Math.Max(value, 1), 500); }
    }
    int _memberMesh = 1;

    /// <summary>Engineering units of this model.</summary>
    public UnitSystem Units { get; private set; } = new UnitSystem();

    /// <summary>The units results are shown in, independent of <see cref="Units"/>.</summary>
    public UnitSystem ShownUnits { get; set; } = new UnitSystem();

    /// <summary>The load cases a model's loads are held against.</summary>
    public List<LoadCase> LoadCases { get; } = new List<LoadCase>();

    /// <summary>The load combinations the results are checked against.</summary>
    public List<LoadCombination> Combinations { get; } = new List<LoadCombination>();

    /// <summary>The shared selection every entity's load rows filter through.</summary>
    internal readonly LoadCaseCursor Cursor = new LoadCaseCursor();

    /// <summary>One flag per element DOF - Ux, Uy, Uz, Rx, Ry, Rz - for what a beam node passes to a shell.</summary>
    public bool[] BeamShellDofs { get; } = { true, true, true, true, true, true };

    /// <summary>True when every flag of <see cref="BeamShellDofs"/> is set.</summary>
    public bool BeamShellAllDofs
    {
        get
        {
            foreach (bool on in BeamShellDofs) if (!on) return false;
            return true;
        }
    }

    /// <summary>Whether members are connected automatically.</summary>
    public bool AutoConnect { get; set; } = true;

    /// <summary>A new model with the default libraries.</summary>
    public DrawingModel()
    {
        // Every new model starts with a material, a section, the default load cases and the
        // default working planes.
        EnsureLibraries();
    }

    /// <summary>Makes sure there is at least one material, section, load case and working plane, and that the
    /// active load case and working plane exist.</summary>
    public void EnsureLibraries()
    {
        // Materials are filled first so the section check below can point sections at
        // Materials[0].
        if (Materials.Count == 0)
        {
            Material steel = new SteelMaterial();
            steel.Id = 1;
            steel.Name = "Steel";
            steel.E = 2.1e8;
            steel.Nu = 0.3;
            steel.UnitWeight = 78.5;
            Materials.Add(steel);
        }

        // After the default section is added, every section whose material id names no material is
        // pointed at the first material.
        if (Sections.Count == 0) Sections.Add(Section.DefaultIpe300());
        foreach (Section s in Sections)
            if (GetMaterial(s.MaterialId) == null) s.MaterialId = Materials[0].Id;
        if (LoadCases.Count == 0) LoadCases.AddRange(SOLLAVIK.Frame3D.Model.LoadCases.Defaults());
        // The active case and plane ids are repaired only after their lists are filled, so both
        // always name an existing entry.
        if (GetLoadCase(Cursor.ActiveId) == null) Cursor.ActiveId = LoadCases[0].Id;
        if (WorkPlanes.Count == 0) WorkPlanes.AddRange(WorkPlane.Defaults());
        if (GetWorkPlane(ActiveWorkPlaneId) == null) ActiveWorkPlaneId = WorkPlanes[0].Id;
    }

    /// <summary>Adds the standard materials whose names are not in the library yet; returns how many were added.</summary>
    public int AddStandardMaterials()
    {
        int added = 0;
        // The preset materials are built for the model's current Units.
        foreach (Material m in MaterialPreset.StandardMaterials(Units))
        {
            // Names compare without regard to case, so an existing "steel" keeps out a preset
            // called "Steel".
            if (Materials.Exists(x => string.Equals(x.Name, m.Name, StringComparison.OrdinalIgnoreCase))) continue;
            int maxId = 0;
            foreach (Material x in Materials) maxId = Math.Max(maxId, x.Id);
            // The largest id is recomputed for each addition, so successive added materials count
            // up one by one.
            m.Id = maxId + 1;
            Materials.Add(m);
            added++;
        }

        return added;
    }

    /// <summary>Deletes a load case with its loads and combination terms.</summary>
    public void DeleteLoadCase(int id)
    {
        // Removes every case with that id, then that id's entries from each node, member and area
        // load table and from every combination.
        for (int i = LoadCases.Count - 1; i >= 0; i--)
            if (LoadCases[i].Id == id) LoadCases.RemoveAt(i);
        foreach (Node n in _nodes) n.Loads.Remove(id);
        foreach (Member m in Members()) m.Loads.Remove(id);
        foreach (AreaElement a in Areas()) a.Loads.Remove(id);
        foreach (LoadCombination c in Combinations)
            for (int i = c.Terms.Count - 1; i >= 0; i--)
                if (c.Terms[i].CaseId == id) c.Terms.RemoveAt(i);
        // If the active case was deleted, EnsureLibraries selects the first remaining one, and
        // restores the defaults when none remain.
        EnsureLibraries();
    }

    /// <summary>How many nodes, members and areas carry a non-zero load in a load case.</summary>
    public int LoadCountIn(int caseId)
    {
        // Counts items, not load entries: each node, member or area adds at most 1 for the case.
        int count = 0;
        foreach (Node n in _nodes)
            if (n.Loads.TryGetValue(caseId, out NodalLoad l) && !l.IsZero) count++;
        foreach (Member m in Members())
            if (m.Loads.TryGetValue(caseId, out MemberLoad l) && !l.IsZero) count++;
        foreach (AreaElement a in Areas())
            if (a.Loads.TryGetValue(caseId, out AreaLoad l) && !l.IsZero) count++;
        return count;
    }

    /// <summary>The mesh size panels are meshed with; a value of 0 or less sets 1.0.</summary>
    public double ShellMeshSize
    {
        get { return _shellMesh; }
        // 0, negatives and NaN all become 1.0, since value > 0 is false for each of them.
        set { _shellMesh = value > 0 ? value : 1.0; }
    }
    double _shellMesh = 1.0;

    /// <summary>The element DOF names a <see cref="BeamShellDofs"/> flags apply to.</summary>
    public static readonly string[] BeamShellDofNames = { "Ux", "Uy", "Uz", "Rx", "Ry", "Rz" };

    /// <summary>Sets the flags from a truth table - a null table, or one that does not have six entries, sets all on.</summary>
    public void SetBeamShellDofs(bool[] dofs)
    {
        // dofs[i] is read only when the table has exactly six entries, so a short or null table
        // cannot throw and gives all on.
        for (int i = 0; i < 6; i++)
            BeamShellDofs[i] = dofs == null || dofs.Length != 6 || dofs[i];
    }

    /// <summary>The flags as the words the dialogs and the result tables show them, in DOF numbering.</summary>
    public static string BeamShellDofsText(bool[] dofs)
    {
        List<string> names = new List<string>();
        for (int i = 0; i < 6; i++)
            if (dofs[i]) names.Add(BeamShellDofNames[i]);
        // Example: Ux, Uy and Uz on with the rotations off gives "Ux, Uy, Uz". The table needs at
        // least six entries, as indices 0 to 5 are read.
        return names.Count == 6 ? "all six DOF" : names.Count == 0 ? "no DOF" : string.Join(", ", names);
    }

    /// <summary>The default material for a new panel: the first concrete material in the library, else its first
    /// material, else 1.</summary>
    public int DefaultAreaMaterialId()
    {
        // The first concrete material in library order wins; an empty library gives 1.
        foreach (Material m in Materials) if (m.Type == MaterialType.Concrete) return m.Id;
        return Materials.Count > 0 ? Materials[0].Id : 1;
    }

    /// <summary>Creates an area (a wall or slab) with the given corner nodes.</summary>
    public AreaElement AddArea(IReadOnlyList<Node> corners) { return Add(new AreaElement(corners)); }

    /// <summary>Creates an opening (a window/door hole in a wall) with the given corner nodes - see OpeningElement.</summary>
    public OpeningElement AddOpening(IReadOnlyList<Node> corners) { return Add(new OpeningElement(corners)); }

    /// <summary>Every opening in the model, in creation order.</summary>
    public List<OpeningElement> Openings()
    {
        var list = new List<OpeningElement>();
        foreach (Entity e in _entities) if (e is OpeningElement o) list.Add(o);
        return list;
    }

    /// <summary>Every opening grouped by the area it belongs to - the first area (in creation order) whose bounds
    /// meet it and whose plane contains its every corner, within the geometry tolerance. Openings that belong to
    /// none are appended to <paramref name="loose"/> when it is given.</summary>
    public Dictionary<AreaElement, List<OpeningElement>> OpeningsByArea(List<OpeningElement> loose = null)
    {
        // The dictionary is rebuilt on every call; Replace uses it to find the openings of the
        // area being cut.
        var by = new Dictionary<AreaElement, List<OpeningElement>>();
        List<OpeningElement> openings = Openings();
        if (openings.Count == 0) return by;
        List<AreaElement> areas = Areas();
        // One tolerance, from the model extents, serves both the box test and the corner test.
        double tol = GeometryTolerance;
        foreach (OpeningElement o in openings)
        {
            AreaElement home = null;
            Box3D bounds = o.Bounds;
            foreach (AreaElement a in areas)
            {
                // The cheap box test runs first; only areas whose grown box meets the opening's
                // box are checked corner by corner with AreaElement.Contains.
                Box3D near = a.Bounds.Inflate(tol);
                if (!near.Intersects(bounds)) continue;
                bool coplanar = true;
                foreach (Node n in o.Nodes)
                    if (!a.Contains(n.Position, tol)) { coplanar = false; break; }
                // The first area holding every corner wins, so an opening lying on two overlapping
                // coplanar areas goes to the earlier one.
                if (coplanar) { home = a; break; }
            }

            // Openings that fit no area are reported only when a list is passed.
            if (home == null) loose?.Add(o);
            else
            {
                if (!by.TryGetValue(home, out List<OpeningElement> list)) by[home] = list = new List<OpeningElement>();
                list.Add(o);
            }
        }

        return by;
    }

    /// <summary>The material of an area.</summary>
    public Material GetAreaMaterial(AreaElement a)
    {
        return GetMaterial(a.MaterialId);
    }

    /// <summary>Converts every dimension, load, stiffness and property of the model to the given units and makes
    /// them the model's units. Returns the length factor.</summary>
    public double ConvertUnits(UnitSystem to)
    {
        // Units is replaced only at the end, so every factor below relates the old system to the
        // target; a second call with the same target converts from the target to itself.
        UnitSystem from = Units;
        double length = UnitConvert.Factor(from, to, UnitKind.Length);
        double force = UnitConvert.Factor(from, to, UnitKind.Force);
        double moment = UnitConvert.Factor(from, to, UnitKind.Moment);
        double lineLoad = UnitConvert.Factor(from, to, UnitKind.LineLoad);

        foreach (Node n in _nodes)
        {
            n.X *= length;
            n.Y *= length;
            n.Z *= length;
            // Spring entries 0-2 are translational; their stiffness has the dimension of a line
            // load, force per length, so they take that factor, while entries 3-5 are rotational
            // and take the moment factor.
            for (int i = 0; i < 3; i++)
            {
                n.Spring[i] *= lineLoad;
                n.Spring[i + 3] *= moment;
            }

            // Nodal loads hold three forces then three moments in F; the first three entries of D
            // scale as lengths.
            foreach (NodalLoad l in n.Loads.Values)
                for (int i = 0; i < 3; i++)
                {
                    l.F[i] *= force;
                    l.F[i + 3] *= moment;
                    l.D[i] *= length;
                }
        }

        foreach (Member m in Members())
        {
            foreach (MemberLoad l in m.Loads.Values)
            {
                // Uniform and patch intensities are per length and take the line-load factor;
                // point loads split into forces and moments.
                l.Wx *= lineLoad;
                l.Wy *= lineLoad;
                l.Wz *= lineLoad;
                foreach (DistributedPatch p in l.Patches)
                {
                    p.Wx1 *= lineLoad;
                    p.Wy1 *= lineLoad;
                    p.Wz1 *= lineLoad;
                    p.Wx2 *= lineLoad;
                    p.Wy2 *= lineLoad;
                    p.Wz2 *= lineLoad;
                }

                foreach (MemberPointLoad p in l.Points)
                {
                    p.Px *= force;
                    p.Py *= force;
                    p.Pz *= force;
                    p.Mx *= moment;
                    p.My *= moment;
                    p.Mz *= moment;
                }
            }

            // Member end springs follow the same split as node springs: rotational entries 3-5 by
            // moment, translational entries 0-2 by line load.
            for (int i = 3; i < 6; i++)
            {
                m.SpringI[i] *= moment;
                m.SpringJ[i] *= moment;
            }

            for (int i = 0; i < 3; i++)
            {
                m.SpringI[i] *= lineLoad;
                m.SpringJ[i] *= lineLoad;
            }

            // Design lengths are plain lengths.
            m.DesignLx *= length;
            m.DesignLy *= length;
            m.DesignLb *= length;
            m.DeflectionLengthZ *= length;
            m.DeflectionLengthY *= length;
            m.EndOffsetI *= length;
            m.EndOffsetJ *= length;
        }

        foreach (Material mat in Materials)
        {
            // E and, for orthotropic materials, the other moduli and shear moduli are stresses;
            // unit weight has its own factor.
            double stressFactor = UnitConvert.Factor(from, to, UnitKind.Stress);
            mat.E *= stressFactor;
            if (mat is OrthotropicMaterial ortho)
            {
                ortho.E2 *= stressFactor;
                ortho.E3 *= stressFactor;
                ortho.G12 *= stressFactor;
                ortho.G13 *= stressFactor;
                ortho.G23 *= stressFactor;
            }

            mat.UnitWeight *= UnitConvert.Factor(from, to, UnitKind.UnitWeight);
        }

        foreach (Section s in Sections)
        {
            // B, H and T go through Section's static helpers; the round diameter and flange
            // thicknesses are scaled on their own types, and a general section's stored area and
            // inertias take the area and inertia factors.
            Section.SetB(s, Section.BOf(s) * length);
            Section.SetH(s, Section.HOf(s) * length);
            Section.SetT(s, Section.TOf(s) * length);
            if (s is RoundSection round) round.D *= length;
            if (s is FlangedSection flanged)
            {
                flanged.Tw *= length;
                flanged.Tf *= length;
            }

            s.RootRadius *= length;
            if (s is GeneralSection general)
            {
                general.GeneralA *= UnitConvert.Factor(from, to, UnitKind.Area);
                general.GeneralIx *= UnitConvert.Factor(from, to, UnitKind.Inertia);
                general.GeneralIy *= UnitConvert.Factor(from, to, UnitKind.Inertia);
                general.GeneralJ *= UnitConvert.Factor(from, to, UnitKind.Inertia);
            }
        }

        // Shell-section thicknesses, stud spacing and ply thicknesses are lengths; Ga takes the
        // line-load factor.
        double stress = UnitConvert.Factor(from, to, UnitKind.Stress);
        foreach (ShellSection s in ShellSections)
        {
            s.Thickness *= length;
            s.StudSpacing *= length;
            s.SheathingThickness *= length;
            s.Ga *= lineLoad;
            if (s.Plies != null)
                foreach (Ply ply in s.Plies) ply.Thickness *= length;
        }

        foreach (AreaElement a in Areas())
        {
            a.Thickness *= length;
            a.MeshSize *= length;
            foreach (AreaLoad l in a.Loads.Values)
            {
                // Area pressures and the Gx, Gy, Gz components are force per area and take the
                // stress factor.
                l.Pressure *= stress;
                l.Gx *= stress;
                l.Gy *= stress;
                l.Gz *= stress;
            }
        }

        // Mesh sizes, grid coordinates and every working-plane origin, spacing, extent and
        // distance are lengths.
        ShellMeshSize *= length;
        foreach (GridLine g in Grid.X) g.Coordinate *= length;
        foreach (GridLine g in Grid.Y) g.Coordinate *= length;
        foreach (GridLine g in Grid.Z) g.Coordinate *= length;
        foreach (WorkPlane p in WorkPlanes)
        {
            p.Origin = p.Origin * length;
            p.GridSpacing *= length;
            p.GridSpacingV *= length;
            p.GridExtent *= length;
            if (p.DistancesU != null)
                for (int i = 0; i < p.DistancesU.Count; i++) p.DistancesU[i] *= length;
            if (p.DistancesV != null)
                for (int i = 0; i < p.DistancesV.Count; i++) p.DistancesV[i] *= length;
        }

        // Stores a clone of the target, not the caller's object.
        Units = to.Clone();
        return length;
    }

    /// <summary>The material card with the given id, or null.</summary>
    public Material GetMaterial(int id)
    {
        foreach (Material m in Materials) { if (m.Id == id) return m; }
        return null;
    }

    /// <summary>The material a member is built from (its section's).</summary>
    public Material MaterialOf(Member m)
    {
        // A member has no material of its own: its section's material is returned, and null when
        // either the section or its material is missing.
        Section s = GetSection(m.SectionId);
        return s == null ? null : GetMaterial(s.MaterialId);
    }

    /// <summary>The cross-section card with the given id, or null.</summary>
    public Section GetSection(int id)
    {
        foreach (Section s in Sections) { if (s.Id == id) return s; }
        return null;
    }

    /// <summary>Resolves every tapered section in the library.</summary>
    public void ResolveTapers()
    {
        // Each section resolves against the whole library, so all tapers are refreshed together.
        foreach (Section s in Sections) s.ResolveTaper(Sections);
    }

    /// <summary>The cross-section of a member at fraction <paramref name="f"/> of its length - the member's
    /// own section when that is a prismatic one, the tapered section's own one at that fraction otherwise.</summary>
    public Section SectionAt(Member m, double f)
    {
        Section s = GetSection(m.SectionId);
        // Prismatic sections and unknown ids return at once without touching the tapers.
        if (s == null || !s.IsTapered) return s;
        // Resolve the taper again when its end sections are missing, stale or no longer in the library.
        if (TaperedSection.Of(s).TaperStart == null || TaperedSection.Of(s).TaperEnd == null ||
            TaperedSection.Of(s).TaperStart.Id != TaperedSection.Of(s).TaperStartId || TaperedSection.Of(s).TaperEnd.Id != TaperedSection.Of(s).TaperEndId ||
            !Sections.Contains(TaperedSection.Of(s).TaperStart) || !Sections.Contains(TaperedSection.Of(s).TaperEnd))
            ResolveTapers();
        // At interpolates from the end sections resolved above; f is a fraction of the member's
        // length.
        return s.At(f);
    }

    /// <summary>Raised whenever the model is modified.</summary>
    public event EventHandler Changed;

    /// <summary>Raises <see cref="Changed"/>.</summary>
    public void NotifyChanged()
    {
        // With no subscriber the null-conditional call does nothing.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Adds a free node at an exact position, without tolerance snapping - use GetOrCreateNode for that.</summary>
    public Node AddNode(Point3D p)
    {
        // Ids count up from a counter that does not reuse ids of deleted nodes until Renumber,
        // Clear or SetNextIds resets it.
        var n = new Node(_nextNodeId++, p.X, p.Y, p.Z);
        // Every node shares the model's Cursor, which selects the load it shows.
        n.Cursor = Cursor;
        _nodes.Add(n);
        return n;
    }
    int _nextNodeId = 1;
    int _nextEntityId = 1;

    /// <summary>Returns an existing node within <paramref name="tolerance"/>, or creates a new one.</summary>
    public Node GetOrCreateNode(Point3D p, double tolerance)
    {
        Node hit = FindNode(p, tolerance);
        // Snaps to the nearest node within tolerance; otherwise the new node sits exactly at p.
        return hit ?? AddNode(p);
    }

    /// <summary>The middle of any member - line, arc or spline - by arc length for a curved one.</summary>
    public static Point3D MidpointOf(Member m)
    {
        // Takes the parameter at half the length, so on a curved member the point lies halfway
        // along the curve, not at the middle parameter.
        return m.PointAt(m.ParamAtFraction(0.5));
    }

    /// <summary>An existing node at the point (within a tight tolerance), else a new node - at the nearest point of
    /// a member the point lies on the inside of, or at the point itself.</summary>
    public Node GetOrCreateConnectedNode(Point3D p)
    {
        // The match tolerance grows with the largest coordinate: a point at (2000, 5, 0) matches
        // within 2e-6, one near the origin within 1e-9.
        double tol = 1e-9 * Math.Max(1.0, Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z))));
        Node n = FindNode(p, tol);
        if (n != null) return n;

        // Otherwise the new node is moved onto the inside of the nearest member within the model
        // tolerance; that member is not split here.
        MemberHit hit = MemberThrough(p, GeometryTolerance);
        return hit != null ? AddNode(hit.Point) : AddNode(p);
    }

    /// <summary>An existing node near p, never one of <paramref name="exclude"/> - the nearest one, not the first
    /// one within tolerance, so the result does not depend on the order of the node list.</summary>
    public Node FindNode(Point3D p, double tolerance, IEnumerable<Node> exclude = null)
    {
        // Exclusions go into a set so each node is tested in constant time.
        HashSet<Node> skip = exclude == null ? null : new HashSet<Node>(exclude);
        Node best = null;
        double bestD = tolerance;
        foreach (Node n in _nodes)
        {
            if (skip != null && skip.Contains(n)) continue;
            double d = n.Position.DistanceTo(p);
            // Starting bestD at tolerance rejects farther nodes, and <= lets a later node at the
            // same distance replace an earlier one.
            if (d <= bestD)
            {
                bestD = d;
                best = n;
            }
        }

        return best;
    }

    /// <summary>A new straight line between two nodes.</summary>
    public LineElement AddLine(Node a, Node b)
    {
        return Add(new LineElement(a, b));
    }

    /// <summary>A new circular arc between two nodes with the given bulge, in the plane with the given normal.</summary>
    public ArcElement AddArc(Node a, Node b, double bulge, Point3D planeNormal)
    {
        return Add(new ArcElement(a, b, bulge, planeNormal));
    }

    /// <summary>A new spline between two nodes through the given fit points.</summary>
    public SplineElement AddSpline(Node a, Node b, IEnumerable<Point3D> fitPoints, Point3D planeNormal)
    {
        return Add(new SplineElement(a, b, fitPoints, planeNormal));
    }

    /// <summary>Adds any entity under a new id.</summary>
    public T AddEntity<T>(T e) where T : Entity
    {
        // As with every add, the entity gets a fresh id from the counter, whatever id it carried.
        return Add(e);
    }

    T Add<T>(T e) where T : Entity
    {
        // Ids always come from the counter, never from the entity.
        e.Id = _nextEntityId++;
        // Members and areas join the shared Cursor so their loads follow the active case.
        if (e is Member sm) sm.Cursor = Cursor;
        // A member still on the default deflection limits 240/360 gets the design code's service limits.
        if (e is Member m && m.DeflectionLimit == 240 && m.LiveDeflectionLimit == 360)
            ServiceLimits.ApplyDefaults(m, SteelDesignCode.Aisc360, SteelCode);
        if (e is AreaElement ma) ma.Cursor = Cursor;
        _entities.Add(e);
        return e;
    }

    /// <summary>Deletes the given items; an entity on a deleted node is deleted too, and so is a node no entity
    /// uses any more after its entity is deleted.</summary>
    public void Delete(IEnumerable<IModelItem> items)
    {
        // Items are gathered into sets first and removed in backward passes, so indices stay valid
        // while removing.
        var removedNodes = new HashSet<Node>();
        var removedEntities = new HashSet<Entity>();
        foreach (IModelItem it in items)
        {
            if (it is Node n) removedNodes.Add(n);
            if (it is Entity e) removedEntities.Add(e);
        }

        // Any entity using a deleted node goes too, since it cannot stand without that node.
        foreach (Entity e in _entities)
            foreach (Node n in e.Nodes)
                if (removedNodes.Contains(n)) { removedEntities.Add(e); break; }

        // Nodes of removed entities are candidates; only those no remaining entity uses are
        // dropped, while nodes no removed entity used stay unless selected.
        var orphaned = new List<Node>();
        foreach (Entity e in removedEntities)
            orphaned.AddRange(e.Nodes);

        for (int i = _entities.Count - 1; i >= 0; i--)
            if (removedEntities.Contains(_entities[i])) _entities.RemoveAt(i);

        var stillUsed = new HashSet<Node>();
        foreach (Entity e in _entities)
            foreach (Node n in e.Nodes)
                stillUsed.Add(n);

        foreach (Node n in orphaned)
            if (!stillUsed.Contains(n)) removedNodes.Add(n);

        // Base plates and connections are left alone here; Renumber drops those whose node or
        // member no longer exists.
        for (int i = _nodes.Count - 1; i >= 0; i--)
            if (removedNodes.Contains(_nodes[i])) _nodes.RemoveAt(i);
    }

    /// <summary>Empties the model and resets every setting to its default.</summary>
    public void Clear()
    {
        _nodes.Clear();
        _entities.Clear();
        Materials.Clear();
        Sections.Clear();
        ShellSections.Clear();
        BasePlates.Clear();
        Connections.Clear();
        BraceConnections.Clear();
        // The solver's cache is emptied with the model.
        Analysis.FreeDofSolver.ClearCache();
        LoadCases.Clear();
        Combinations.Clear();
        Units = new UnitSystem();
        ShownUnits = new UnitSystem();
        PDelta = false;
        SteelStability = SteelStabilityMethod.Ask;
        SteelCode = SteelDesignCode.Aisc360;
        SteelMethod = SteelDesignMethod.Lrfd;
        CompositeFactors = new CompositeDesignFactors();
        Seismic = new SeismicSettings();
        MemberMeshElements = 1;
        ShellMeshSize = 1.0;
        SetBeamShellDofs(null);
        WorkPlanes.Clear();
        ActiveWorkPlaneId = DefaultWorkPlaneId;
        // Libraries are refilled only after WorkPlanes is cleared and ActiveWorkPlaneId reset, so
        // the default planes come back fresh.
        EnsureLibraries();
        Grid.Clear();
        // Ids restart at 1, as both lists are now empty.
        _nextNodeId = 1;
        _nextEntityId = 1;
    }

    /// <summary>Merges nodes within <paramref name="tolerance"/> of each other into the earlier one, moving base
    /// plates and connections along, then drops members and polygons that collapsed. Returns the number of nodes
    /// merged away.</summary>
    public int MergeCoincidentNodes(double tolerance)
    {
        // Every pair of nodes is compared, so the cost grows with the square of the node count.
        int merged = 0;
        for (int i = 0; i < _nodes.Count; i++)
        {
            // j runs downward so RemoveAt(j) shifts only nodes this pass has already visited; i is
            // the earlier node and always kept. Example: with tolerance 1e-6, nodes at (0,0,0) and
            // (0,0,5e-7) merge into the first.
            for (int j = _nodes.Count - 1; j > i; j--)
            {
                // Each node is compared with node i only, so in a chain where each node is within
                // tolerance of the next, a node farther than tolerance from i stays.
                if (_nodes[i].Position.DistanceTo(_nodes[j].Position) > tolerance) continue;
                Node keep = _nodes[i];
                Node gone = _nodes[j];
                // Entities are moved onto the kept node before the merged node leaves the list.
                foreach (Entity e in _entities) e.ReplaceNode(gone, keep);
                BasePlate plate = BasePlateAt(gone);
                if (plate != null)
                {
                    // The plate moves to the kept node only when that node has none; otherwise the
                    // merged node's plate is removed, keeping one plate per node.
                    if (BasePlateAt(keep) == null) plate.NodeId = keep.Id;
                    else BasePlates.Remove(plate);
                }

                // Connections are moved by id, so they then name the kept node.
                foreach (BeamConnection c in Connections) if (c.NodeId == gone.Id) c.NodeId = keep.Id;
                foreach (BraceConnection c in BraceConnections) if (c.NodeId == gone.Id) c.NodeId = keep.Id;
                _nodes.RemoveAt(j);
                merged++;
            }
        }

        // After merging, members with both ends on one node and polygons whose IsDegenerate is
        // true are removed; these removals are not counted in the return value.
        for (int k = _entities.Count - 1; k >= 0; k--)
        {
            if (_entities[k] is Member m && m.N1 == m.N2) _entities.RemoveAt(k);
            else if (_entities[k] is PolygonEntity poly && poly.IsDegenerate) _entities.RemoveAt(k);
        }

        return merged;
    }

    /// <summary>The nodes of the items - selected nodes first, then the nodes of the selected entities, each once.</summary>
    public static List<Node> NodesOf(IEnumerable<IModelItem> items)
    {
        // The items are copied once because they are walked twice and may be a one-shot sequence.
        var all = new List<IModelItem>(items);
        var nodes = new List<Node>();
        var seen = new HashSet<Node>();
        foreach (IModelItem it in all)
            if (it is Node n && seen.Add(n)) nodes.Add(n);
        foreach (IModelItem it in all)
        {
            if (!(it is Entity e)) continue;
            foreach (Node n in e.Nodes) if (seen.Add(n)) nodes.Add(n);
        }

        return nodes;
    }

    /// <summary>A translation.</summary>
    public static PointTransform3D Translation(Point3D d)
    {
        return new TranslationTransform(d);
    }

    /// <summary>A rotation about an axis through a pivot.</summary>
    public static PointTransform3D Rotation(Point3D pivot, Point3D axis, double angleDeg)
    {
        return new RotationTransform(pivot, axis, angleDeg);
    }

    /// <summary>A mirror in a plane.</summary>
    public static PointTransform3D Mirror(Point3D point, Point3D normal)
    {
        return new MirrorTransform(point, normal);
    }

    /// <summary>Moves the items' nodes by the transform; every entity whose nodes all moved is told so.</summary>
    public void TransformItems(IEnumerable<IModelItem> items, PointTransform3D f)
    {
        // Each node moves once, even when several selected entities share it.
        List<Node> nodes = NodesOf(items);
        var moved = new HashSet<Node>(nodes);
        foreach (Node n in nodes) n.Position = f.Apply(n.Position);
        foreach (Entity e in _entities)
        {
            bool all = true;
            foreach (Node n in e.Nodes)
                if (!moved.Contains(n)) { all = false; break; }
            // Only entities whose every node moved are told through AfterTransform; an entity with
            // only some nodes moved just follows its nodes.
            if (all) e.AfterTransform(f);
        }
    }

    /// <summary>Copies the items through the transform; returns the copies.</summary>
    public List<IModelItem> CopyItems(IEnumerable<IModelItem> items, PointTransform3D f)
    {
        var all = new List<IModelItem>(items);
        // One copier serves every item, so entities and selected nodes are mapped through the same
        // instance.
        var copier = new NodeCopier(this, f);
        var copies = new List<IModelItem>();
        foreach (IModelItem it in all)
            if (it is Entity e) copies.Add(Add(e.CloneWith(copier)));
        foreach (IModelItem it in all)
        {
            if (!(it is Node n)) continue;
            Node copy = copier.Map(n);
            // A node copy already in the result is not added twice.
            if (!copies.Contains(copy)) copies.Add(copy);
        }

        return copies;
    }

    /// <summary>Divides a member into equal segments.</summary>
    public List<Member> DivideMember(Member m, int segments, bool keepCurved = false)
    {
        // Fewer than two segments, or a member not in the model, returns the member itself,
        // unchanged.
        if (segments < 2 || !_entities.Contains(m)) return new List<Member> { m };
        var cuts = new List<NodeOnMember>();
        for (int i = 1; i < segments; i++)
        {
            double f = (double)i / segments;
            // Cut points snap to an existing node within 1e-9, so a node already on the member is
            // reused. Example: 4 segments cut at fractions 0.25, 0.5 and 0.75.
            cuts.Add(new NodeOnMember(GetOrCreateNode(m.PointAtFraction(f), 1e-9), m, f));
        }

        return SplitMember(m, cuts, keepCurved, $"{segments}");
    }

    /// <summary>Divides a member into pieces of a given length, measured from its start or end, or into the
    /// number of equal pieces closest to that length.</summary>
    public List<Member> DivideMemberByLength(Member m, double length, DivideFrom from, bool keepCurved = false)
    {
        double total = m.Length;
        if (length <= 0 || total <= 0 || !_entities.Contains(m)) return new List<Member> { m };
        // Equal division rounds total/length to a count with Math.Round's default half-to-even:
        // total 10 with length 4 gives 2.5, rounded to 2 pieces; never fewer than 1.
        if (from == DivideFrom.Equal) return DivideMember(m, Math.Max(1, (int)Math.Round(total / length)), keepCurved);
        var cuts = new List<NodeOnMember>();
        // eps keeps a cut off the far end when the length divides the total exactly: 10 by 2.5
        // cuts at 2.5, 5 and 7.5, not at 10.
        double eps = 1e-6 * total;
        for (int i = 1; i * length < total - eps; i++)
        {
            double f = i * length / total;
            // From the end the same distances are measured back: length 3 on 10 gives fractions
            // 0.7, 0.4 and 0.1, which SplitMember sorts.
            if (from == DivideFrom.End) f = 1.0 - f;
            cuts.Add(new NodeOnMember(GetOrCreateNode(m.PointAtFraction(f), 1e-9), m, f));
        }

        return SplitMember(m, cuts, keepCurved);
    }

    /// <summary>Divides a member into pieces of the given lengths in turn, repeated when asked, measured from its
    /// start or end; for equal division the first length decides the number of pieces.</summary>
    public List<Member> DivideMemberByLengths(Member m, IList<double> lengths, DivideFrom from, bool repeat, bool keepCurved = false)
    {
        double total = m.Length;
        var steps = new List<double>();
        if (lengths != null)
            foreach (double l in lengths) if (l > 0) steps.Add(l);
        // Non-positive lengths are ignored; with none left, a member of no length or one not in
        // the model, the member comes back unchanged.
        if (steps.Count == 0 || total <= 0 || !_entities.Contains(m)) return new List<Member> { m };
        if (from == DivideFrom.Equal) return DivideMember(m, Math.Max(1, (int)Math.Round(total / steps[0])), keepCurved);
        var cuts = new List<NodeOnMember>();
        double eps = 1e-6 * total;
        double at = 0;
        // The cap bounds the number of steps when tiny lengths repeat along a long member.
        for (int i = 0; i < 100000; i++)
        {
            if (i >= steps.Count && !repeat) break;
            // Example: lengths 2 and 3 on a total of 10 cut at 2 and 5; with repeat at 2, 5 and 7,
            // where the next step reaching 10 stops the loop.
            at += steps[i % steps.Count];
            if (at >= total - eps) break;
            double f = at / total;
            if (from == DivideFrom.End) f = 1.0 - f;
            cuts.Add(new NodeOnMember(GetOrCreateNode(m.PointAtFraction(f), 1e-9), m, f));
        }

        return SplitMember(m, cuts, keepCurved);
    }

    /// <summary>Reads a list of lengths such as "2 3 4*1.5" in the current culture (or the invariant one); null
    /// with the reason in <paramref name="error"/> when it cannot.</summary>
    public static List<double> ParseLengths(string text, out string error)
    {
        error = null;
        var result = new List<double>();
        CultureInfo culture = CultureInfo.CurrentCulture;
        string decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
        // When the culture writes decimals with a comma, the comma is not a separator, so "1,5"
        // reads there as one length.
        char[] separators = decimalSeparator == "," ? new[] { ' ', ';', '\t' } : new[] { ' ', ',', ';', '\t' };
        foreach (string token in (text ?? "").Split(separators, StringSplitOptions.RemoveEmptyEntries))
        {
            string s = token.Trim();
            int count = 1;
            // The first *, ×, x or X after the first character splits a count from the length:
            // "4*1.5" gives four lengths of 1.5.
            int star = s.IndexOfAny(new[] { '*', '×', 'x', 'X' });
            if (star > 0)
            {
                // The count must be a whole number from 1 to 10000; one bad token aborts the whole
                // parse.
                if (!(int.TryParse(s.Substring(0, star), NumberStyles.Integer, culture, out count) && count >= 1) || count > 10000)
                {
                    error = "'" + s + "': write the count and the length as 4*1.5.";
                    return null;
                }

                s = s.Substring(star + 1);
            }

            // The current culture is tried first, then the invariant one, so "1.5" still reads
            // where the comma is the decimal separator.
            if (!double.TryParse(s, NumberStyles.Float, culture, out double value) &&
                !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                error = "'" + token + "' is not a length.";
                return null;
            }

            // !(value > 0) also rejects NaN; infinity is rejected separately.
            if (!(value > 0) || double.IsInfinity(value))
            {
                error = "'" + token + "': a length must be greater than 0.";
                return null;
            }

            for (int i = 0; i < count; i++) result.Add(value);
        }

        // Empty or blank input is an error, never an empty list.
        if (result.Count == 0)
        {
            error = "Type at least one length, e.g. 2 3 or 4*1.5.";
            return null;
        }

        return result;
    }

    /// <summary>Splits a member at the given nodes on it. The first piece keeps the member's id; end releases,
    /// springs and offsets stay only at the member's own ends, and point loads and patches go to the piece they
    /// fall on.</summary>
    public List<Member> SplitMember(Member m, IEnumerable<NodeOnMember> cuts, bool keepCurved = true, string tag = null)
    {
        // at is -1 for a member not in the model; the member then comes back unchanged after the
        // cuts are filtered.
        int at = _entities.IndexOf(m);
        var inside = new List<NodeOnMember>();
        foreach (NodeOnMember c in cuts)
            if (c.Fraction > 1e-12 && c.Fraction < 0.999999999999 && c.Node != m.N1 && c.Node != m.N2) inside.Add(c);
        // A stable sort keeps the given order among equal fractions, so of two cuts at one point
        // the first given is kept.
        ListUtil.StableSort(inside, CompareFraction);
        var kept = new List<NodeOnMember>();
        foreach (NodeOnMember c in inside)
        {
            if (kept.Count == 0)
            {
                kept.Add(c);
                continue;
            }

            NodeOnMember last = kept[kept.Count - 1];
            // A cut is dropped when it matches the previous kept cut in fraction or in node.
            if (c.Fraction - last.Fraction > 1e-12 && c.Node != last.Node) kept.Add(c);
        }

        if (at < 0 || kept.Count == 0) return new List<Member> { m };

        // n kept cuts give n+1 pieces, and fractions holds the n+2 boundaries from 0 to 1: cuts at
        // 0.25 and 0.5 give 0, 0.25, 0.5, 1.
        int count = kept.Count + 1;
        var fractions = new double[count + 1];
        fractions[0] = 0;
        fractions[count] = 1;
        for (int i = 0; i < kept.Count; i++) fractions[i + 1] = kept[i].Fraction;
        var pars = new double[fractions.Length];
        // Length fractions become curve parameters for SubMember; the end parameters are pinned to
        // exactly 0 and 1.
        for (int i = 0; i < fractions.Length; i++) pars[i] = m.ParamAtFraction(fractions[i]);
        pars[0] = 0;
        pars[pars.Length - 1] = 1;
        var nodes = new List<Node> { m.N1 };
        foreach (NodeOnMember c in kept) nodes.Add(c.Node);
        nodes.Add(m.N2);

        _entities.RemoveAt(at);
        var pieces = new List<Member>();
        for (int k = 0; k < count; k++)
        {
            // keepCurved with a curve member keeps curved pieces; otherwise each piece is a
            // straight LineElement carrying the member's properties.
            Member piece = keepCurved && m is CurveMember
                ? m.SubMember(pars[k], pars[k + 1], nodes[k], nodes[k + 1])
                : m.CopyPropsTo(new LineElement(nodes[k], nodes[k + 1]));
            // The first piece keeps the member's id; later pieces take fresh ids.
            piece.Id = k == 0 ? m.Id : _nextEntityId++;
            // Start releases, springs and offset remain only on the first piece and end ones only
            // on the last, so each inner joint is a plain continuous connection.
            if (k > 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    piece.ReleaseI[i] = false;
                    piece.SpringI[i] = 0;
                }

                piece.EndOffsetI = 0;
            }

            if (k < count - 1)
            {
                for (int i = 0; i < 6; i++)
                {
                    piece.ReleaseJ[i] = false;
                    piece.SpringJ[i] = 0;
                }

                piece.EndOffsetJ = 0;
            }

            double f0 = fractions[k], f1 = fractions[k + 1];
            foreach (KeyValuePair<int, MemberLoad> entry in m.Loads)
            {
                MemberLoad load = entry.Value;
                var points = new List<MemberPointLoad>();
                foreach (MemberPointLoad p in load.Points)
                {
                    // A point load goes to the piece with f0 ≤ position < f1, and the last piece
                    // also takes one at the very end; its position is rescaled to the piece, 0.75
                    // on a piece from 0.5 to 1 becoming 0.5.
                    if (p.Position >= f0 - 1e-12 && (p.Position < f1 - 1e-12 || k == count - 1))
                    {
                        MemberPointLoad copy = p.Clone();
                        copy.Position = Math.Clamp((p.Position - f0) / (f1 - f0), 0.0, 1.0);
                        points.Add(copy);
                    }
                }

                piece.Loads[entry.Key].Points = points;
                var patches = new List<DistributedPatch>();
                foreach (DistributedPatch p in load.Patches)
                {
                    // Each patch is sliced to the piece's range; a null slice is skipped.
                    DistributedPatch slice = p.Slice(f0, f1);
                    if (slice != null) patches.Add(slice);
                }

                piece.Loads[entry.Key].Patches = patches;
            }

            // Pieces go in at the member's old index, in order.
            _entities.Insert(at + k, piece);
            pieces.Add(piece);
        }

        return pieces;
    }

    static int CompareFraction(NodeOnMember a, NodeOnMember b)
    {
        return a.Fraction.CompareTo(b.Fraction);
    }

    internal int MaxSectionId()
    {
        int max = 0;
        // An empty library gives 0; otherwise the first id seeds the maximum, so a library of only
        // negative ids still gives its largest.
        for (int i = 0; i < Sections.Count; i++)
            if (i == 0 || Sections[i].Id > max) max = Sections[i].Id;
        return max;
    }

    /// <summary>The model's geometric tolerance - 1e-6 of its extent, at least 1e-6.</summary>
    public double GeometryTolerance
    {
        get
        {
            // Recomputed from the extents on every read, so its cost grows with the model; the
            // methods here read it once into a local. Example: a model 50 across gives 5e-5, an
            // empty one 1e-6.
            Box3D box = Extents();
            double size = box.IsEmpty ? 1.0 : box.Diagonal;
            return 1e-6 * Math.Max(1.0, size);
        }
    }

    /// <summary>The member whose inside passes nearest to p within <paramref name="tol"/>, not at its ends, skipping
    /// members on any of <paramref name="skipNodes"/>; null if none.</summary>
    public MemberHit MemberThrough(Point3D p, double tol, ICollection<Node> skipNodes = null)
    {
        MemberHit best = null;
        double bestD = tol;
        // A box around p grown by tol screens members cheaply before Nearest is called.
        Box3D probe = new Box3D(p, p).Inflate(tol);
        foreach (Member m in Members())
        {
            if (skipNodes != null && (skipNodes.Contains(m.N1) || skipNodes.Contains(m.N2))) continue;
            if (!LooseBounds(m, tol).Intersects(probe)) continue;
            // A point at either end is not on the member's inside, so members ending there are
            // skipped.
            if (m.N1.Position.DistanceTo(p) <= tol || m.N2.Position.DistanceTo(p) <= tol) continue;
            NearestPoint near = m.Nearest(p);
            double f = near.Fraction;
            Point3D q = near.Point;
            double d = q.DistanceTo(p);
            // The fraction must lie strictly inside, and the nearest member so far wins.
            if (d <= bestD && f > 1e-9 && f < 0.999999999)
            {
                bestD = d;
                best = new MemberHit(m, f, q);
            }
        }

        return best;
    }

    /// <summary>The nodes lying on the inside of a member, within the geometry tolerance, in order along it.</summary>
    public List<NodeOnMember> NodesOn(Member m)
    {
        return NodesOn(m, GeometryTolerance);
    }

    /// <summary>The nodes lying on the inside of a member, within <paramref name="tol"/>, in order along it.</summary>
    public List<NodeOnMember> NodesOn(Member m, double tol)
    {
        Box3D bounds = LooseBounds(m, tol);
        var result = new List<NodeOnMember>();
        foreach (Node n in _nodes)
        {
            if (n == m.N1 || n == m.N2) continue;
            Point3D p = n.Position;
            // Nodes outside the member's grown box are skipped before the exact nearest-point
            // test.
            if (!bounds.Intersects(new Box3D(p, p))) continue;
            if (m.N1.Position.DistanceTo(p) <= tol || m.N2.Position.DistanceTo(p) <= tol) continue;
            NearestPoint near = m.Nearest(p);
            double f = near.Fraction;
            Point3D q = near.Point;
            if (q.DistanceTo(p) <= tol && f > 1e-9 && f < 0.999999999) result.Add(new NodeOnMember(n, m, f));
        }

        // Sorted along the member, equal fractions keeping node-list order.
        ListUtil.StableSort(result, CompareFraction);
        return result;
    }

    /// <summary>True when a member connects to nodes on its inside - any member but a truss line.</summary>
    public static bool ConnectsInside(Member m)
    {
        // A LineElement of kind Truss does not connect at inner nodes; arcs, splines and frames
        // do.
        return m.Kind != LineElementKind.Truss || !(m is LineElement);
    }

    /// <summary>Adds a node at every crossing of two members that is inside both and has no node yet - of the
    /// given members with any member, or of all members. Returns the number of nodes added.</summary>
    public int ConnectIntersections(IEnumerable<Member> members = null)
    {
        double tol = GeometryTolerance;
        List<Member> all = Members();
        HashSet<Member> only = null;
        if (members != null)
        {
            only = new HashSet<Member>();
            // Given members that are not in the model are ignored.
            foreach (Member m in members) if (all.Contains(m)) only.Add(m);
        }

        int added = 0;
        for (int i = 0; i < all.Count; i++)
        {
            for (int j = i + 1; j < all.Count; j++)
            {
                Member a = all[i];
                Member b = all[j];
                // A pair is checked when at least one of its members is in the given set.
                if (only != null && !only.Contains(a) && !only.Contains(b)) continue;
                if (!LooseBounds(a, tol).Intersects(LooseBounds(b, tol))) continue;
                foreach (Point3D x in Crossings(a, b, tol))
                {
                    // Crossings within tol of an end of either member are skipped, since those are
                    // joints rather than crossings inside both.
                    bool insideA = a.N1.Position.DistanceTo(x) > tol && a.N2.Position.DistanceTo(x) > tol;
                    bool insideB = b.N1.Position.DistanceTo(x) > tol && b.N2.Position.DistanceTo(x) > tol;
                    if (!insideA || !insideB) continue;
                    // The new node is free: neither member is split here, and a node already at
                    // the crossing is not duplicated.
                    if (FindNode(x, tol) != null) continue;
                    AddNode(x);
                    added++;
                }
            }
        }

        return added;
    }

    /// <summary>The nodes lying on members that do not connect to nodes on their inside.</summary>
    public List<NodeOnMember> UnconnectedNodesOnMembers()
    {
        double tol = GeometryTolerance;
        var result = new List<NodeOnMember>();
        foreach (Member m in Members()) if (!ConnectsInside(m)) result.AddRange(NodesOn(m, tol));
        return result;
    }

    /// <summary>The nodes lying on members that connect to nodes on their inside.</summary>
    public List<NodeOnMember> InsideConnections()
    {
        double tol = GeometryTolerance;
        var result = new List<NodeOnMember>();
        foreach (Member m in Members()) if (ConnectsInside(m)) result.AddRange(NodesOn(m, tol));
        return result;
    }

    static Box3D LooseBounds(Member m, double tol)
    {
        Box3D box = m.Bounds;
        // Curved members get an extra 1% of their box diagonal on top of tol before any box test.
        double grow = tol + (m is CurveMember ? 0.01 * box.Diagonal : 0.0);
        return box.Inflate(grow);
    }

    // The points where two members cross within tol - exact for two straight lines, otherwise found on 64-piece
    // polylines and refined onto both curves.
    static List<Point3D> Crossings(Member a, Member b, double tol)
    {
        var result = new List<Point3D>();
        if (a is LineElement && b is LineElement)
        {
            // Two straight lines: closest parameters on their infinite lines, accepted only within
            // both segments up to a 1e-12 margin; the crossing is the midpoint of the two closest
            // points.
            if (!ClosestParams(a.N1.Position, a.N2.Position, b.N1.Position, b.N2.Position, out double s, out double t)) return result;
            if (s < -1e-12 || s > 1.000000000001 || t < -1e-12 || t > 1.000000000001) return result;
            Point3D pa = Point3D.Lerp(a.N1.Position, a.N2.Position, s);
            Point3D pb = Point3D.Lerp(b.N1.Position, b.N2.Position, t);
            if (pa.DistanceTo(pb) <= tol) result.Add((pa + pb) * 0.5);
            return result;
        }

        // Otherwise both members are sampled at 65 points by length fraction, giving 64 chords
        // each.
        var pa64 = new Point3D[65];
        var pb64 = new Point3D[65];
        for (int i = 0; i <= 64; i++)
        {
            pa64[i] = a.PointAtFraction(i / 64.0);
            pb64[i] = b.PointAtFraction(i / 64.0);
        }

        // step, the longest chord of either polyline, is how far apart two chords may be and still
        // be refined.
        double step = 0;
        for (int i = 0; i < 64; i++)
            step = Math.Max(step, Math.Max(pa64[i].DistanceTo(pa64[i + 1]), pb64[i].DistanceTo(pb64[i + 1])));

        for (int i = 0; i < 64; i++)
        {
            for (int j = 0; j < 64; j++)
            {
                if (!ClosestParams(pa64[i], pa64[i + 1], pb64[j], pb64[j + 1], out double s, out double t)) continue;
                // Parameters may overshoot a chord by 5%, so a crossing at a sample point is not
                // lost between neighbouring chords.
                if (s < -0.05 || s > 1.05 || t < -0.05 || t > 1.05) continue;
                Point3D x = Point3D.Lerp(pa64[i], pa64[i + 1], Math.Clamp(s, 0.0, 1.0));
                Point3D y = Point3D.Lerp(pb64[j], pb64[j + 1], Math.Clamp(t, 0.0, 1.0));
                if (x.DistanceTo(y) > step) continue;
                Point3D z = x;
                // Alternating projection: onto b, then back onto a, up to 60 times, stopping once
                // a step moves less than tol·1e-6; z always ends on a.
                for (int k = 0; k < 60; k++)
                {
                    Point3D onB = b.Nearest(z).Point;
                    Point3D onA = a.Nearest(onB).Point;
                    if (onA.DistanceTo(z) < tol * 1e-6)
                    {
                        z = onA;
                        break;
                    }

                    z = onA;
                }

                // A point is kept only when it also lies within tol of b; one within 10·tol of a
                // crossing already found counts as the same crossing.
                if (z.DistanceTo(b.Nearest(z).Point) > tol) continue;
                bool seen = false;
                foreach (Point3D q in result)
                    if (q.DistanceTo(z) <= tol * 10.0) { seen = true; break; }
                if (!seen) result.Add(z);
            }
        }

        return result;
    }

    // The parameters of the closest points of two segments' lines; false for a degenerate or near-parallel pair.
    static bool ClosestParams(Point3D p1, Point3D p2, Point3D q1, Point3D q2, out double s, out double t)
    {
        Point3D u = p2 - p1;
        Point3D v = q2 - q1;
        Point3D w = p1 - q1;
        double uu = Point3D.Dot(u, u);
        double vv = Point3D.Dot(v, v);
        double vw = Point3D.Dot(v, w);
        double uw = Point3D.Dot(u, w);
        double uv = Point3D.Dot(u, v);
        // den equals |u|²|v|² − (u·v)² = |u × v|², so den < 1e-14·|u|²|v|² means the sine of the
        // angle between them is under 1e-7, treated as parallel.
        double den = uu * vv - uv * uv;
        s = t = 0;
        // A segment of near-zero length is refused too.
        if (uu < 1e-24 || vv < 1e-24 || den < 1e-14 * uu * vv) return false;
        // s and t run along u and v, 0 and 1 at the segment ends; values outside [0,1] lie on the
        // extended lines.
        s = (uv * vw - uw * vv) / den;
        t = (uu * vw - uv * uw) / den;
        return true;
    }

    /// <summary>Numbers nodes and entities 1, 2, ... in list order, dropping base plates and connections that no
    /// longer point at a valid node/member and keeping the others pointing at theirs.</summary>
    public void Renumber()
    {
        // Links are captured as objects before renumbering, because the ids change below and
        // lookups by id would then fail.
        var plateNodes = new Dictionary<BasePlate, Node>();
        foreach (BasePlate p in BasePlates)
        {
            Node n = NodeById(p.NodeId);
            if (n != null) plateNodes[p] = n;
        }

        // Plates on missing nodes and connections failing the validity tests are dropped.
        BasePlates.RemoveAll(p => !plateNodes.ContainsKey(p));
        var beamEnds = new Dictionary<BeamConnection, KeyValuePair<Member, Node>>();
        foreach (BeamConnection c in Connections)
            if (ConnectionValid(c)) beamEnds[c] = new KeyValuePair<Member, Node>(MemberById(c.MemberId), NodeById(c.NodeId));
        Connections.RemoveAll(c => !beamEnds.ContainsKey(c));
        var braceEnds = new Dictionary<BraceConnection, KeyValuePair<Member, Node>>();
        foreach (BraceConnection c in BraceConnections)
            if (BraceConnectionValid(c)) braceEnds[c] = new KeyValuePair<Member, Node>(MemberById(c.MemberId), NodeById(c.NodeId));
        BraceConnections.RemoveAll(c => !braceEnds.ContainsKey(c));

        int id = 1;
        // Ids follow list order, the first node becoming 1; each counter continues one after the
        // last id.
        foreach (Node n in _nodes) n.Id = id++;
        foreach (KeyValuePair<BasePlate, Node> pair in plateNodes) pair.Key.NodeId = pair.Value.Id;
        _nextNodeId = id;
        id = 1;
        foreach (Entity e in _entities) e.Id = id++;
        _nextEntityId = id;
        // The captured objects give each connection its new member and node ids.
        foreach (KeyValuePair<BeamConnection, KeyValuePair<Member, Node>> pair in beamEnds)
        {
            pair.Key.MemberId = pair.Value.Key.Id;
            pair.Key.NodeId = pair.Value.Value.Id;
        }

        foreach (KeyValuePair<BraceConnection, KeyValuePair<Member, Node>> pair in braceEnds)
        {
            pair.Key.MemberId = pair.Value.Key.Id;
            pair.Key.NodeId = pair.Value.Value.Id;
        }
    }

    /// <summary>The box around every node and entity.</summary>
    public Box3D Extents()
    {
        Box3D box = Box3D.Empty;
        // An empty model gives Box3D.Empty, which GeometryTolerance treats as size 1.
        foreach (Node n in _nodes) box = box.Include(n.Position);
        foreach (Entity e in _entities) box = box.Union(e.Bounds);
        return box;
    }

    /// <summary>The node nearest p within tolerance, else the entity nearest p within tolerance, else null.</summary>
    public IModelItem Pick(Point3D p, double tolerance)
    {
        // A node within tolerance wins even when an entity is nearer, so nodes stay pickable where
        // members meet.
        Node node = FindNode(p, tolerance);
        if (node != null) return node;
        Entity best = null;
        double bestD = tolerance;
        Box3D probe = new Box3D(p, p).Inflate(tolerance);
        foreach (Entity e in _entities)
        {
            // Each entity's box, grown by tolerance, screens it before the exact distance.
            Box3D bounds = e.Bounds.Inflate(tolerance);
            if (!bounds.Intersects(probe)) continue;
            double d = e.DistanceTo(p);
            if (d <= bestD)
            {
                bestD = d;
                best = e;
            }
        }

        return best;
    }

    /// <summary>The member nearest p within tolerance, or null.</summary>
    public Member PickMember(Point3D p, double tolerance)
    {
        Member best = null;
        double bestD = tolerance;
        // Unlike Pick this ignores nodes and tests every member without a box check.
        foreach (Member m in Members())
        {
            double d = m.DistanceTo(p);
            if (d <= bestD)
            {
                bestD = d;
                best = m;
            }
        }

        return best;
    }

    /// <summary>The nodes inside a region, and the entities wholly inside it - or, for a crossing selection, any
    /// entity that touches it.</summary>
    public List<IModelItem> ItemsWhere(Func<Point3D, bool> inside, bool crossing, Func<Point3D, Point3D, bool> touches = null)
    {
        var result = new List<IModelItem>();
        // Nodes are tested by position; entities by their Sample(32) points.
        foreach (Node n in _nodes) if (inside(n.Position)) result.Add(n);
        foreach (Entity e in _entities)
        {
            List<Point3D> pts = e.Sample(32);
            // A window selection needs every sample inside; a crossing selection takes any sample
            // inside or any sample-to-sample segment that touches reports true.
            if (crossing ? Touches(pts, inside, touches) : pts.TrueForAll(p => inside(p))) result.Add(e);
        }

        return result;
    }

    /// <summary>The straight members parallel, within <paramref name="toleranceDeg"/>, to any straight line among
    /// the references.</summary>
    public List<Member> ParallelTo(IEnumerable<IModelItem> references, double toleranceDeg = 0.5)
    {
        // Reference directions are unit vectors kept once each; opposite directions count as the
        // same, since the dot product is taken absolute.
        var directions = new List<Point3D>();
        foreach (IModelItem r in references)
            if (Direction(r as Entity, out Point3D d) && !directions.Exists(x => Math.Abs(Point3D.Dot(x, d)) > 0.999999999999))
                directions.Add(d);
        var result = new List<Member>();
        if (directions.Count == 0) return result;
        // The tolerance becomes a cosine, 0.5 degrees giving about 0.99996; a member is kept when
        // its |cos| to any reference reaches it, so the references themselves are returned as
        // well.
        double cos = Math.Cos(toleranceDeg * Math.PI / 180.0);
        foreach (Entity e in _entities)
            if (Direction(e, out Point3D d) && directions.Exists(x => Math.Abs(Point3D.Dot(x, d)) >= cos))
                result.Add((Member)e);
        return result;
    }

    static bool Direction(Entity e, out Point3D d)
    {
        d = default;
        // Only LineElements have a direction here; arcs, splines and zero-length lines are
        // ignored.
        if (!(e is LineElement line)) return false;
        Point3D v = line.Nodes[1].Position - line.Nodes[0].Position;
        if (v.Length <= 0) return false;
        d = v.Normalized();
        return true;
    }

    /// <summary>True when any of the points is inside, or any segment between consecutive points touches.</summary>
    public static bool Touches(IList<Point3D> pts, Func<Point3D, bool> inside, Func<Point3D, Point3D, bool> touches)
    {
        // Points are tested before segments, and the segment test runs only when touches is given.
        foreach (Point3D p in pts) if (inside(p)) return true;
        if (touches != null)
            for (int i = 1; i < pts.Count; i++)
                if (touches(pts[i - 1], pts[i])) return true;
        return false;
    }

    /// <summary>True when the segment touches the rectangle (Liang-Barsky clipping).</summary>
    public static bool SegmentTouchesRect(double x1, double y1, double x2, double y2, double left, double top, double right, double bottom)
    {
        // t0 and t1 bound the part of the segment inside the rectangle, starting as the whole
        // segment.
        double t0 = 0, t1 = 1;
        double dx = x2 - x1, dy = y2 - y1;
        double[] p = { -dx, dx, -dy, dy };
        // top must be the smaller y and bottom the larger, as in screen coordinates; each p and q
        // pair tests the segment against one edge.
        double[] q = { x1 - left, right - x1, y1 - top, bottom - y1 };
        for (int i = 0; i < 4; i++)
        {
            if (p[i] == 0)
            {
                // A segment parallel to an edge can touch only when it lies on the inner side of
                // that edge.
                if (q[i] < 0) return false;
                continue;
            }

            double r = q[i] / p[i];
            // p < 0 enters across that edge and raises t0, p > 0 leaves and lowers t1; once they
            // cross the segment misses. Example: (0,0) to (10,0) against left 2, right 4, top -1,
            // bottom 1 ends with t0 0.2 and t1 0.4, so it touches.
            if (p[i] < 0)
            {
                if (r > t1) return false;
                if (r > t0) t0 = r;
            }
            else
            {
                if (r < t0) return false;
                if (r < t1) t1 = r;
            }
        }

        return true;
    }

    /// <summary>This model as a JSON model file.</summary>
    public string ToJson()
    {
        // Goes through ModelFile's DTO, written with JsonOpts.
        return JsonSerializer.Serialize(ModelFile.ToDto(this), JsonOpts);
    }

    /// <summary>Replaces this model's contents from a JSON model file - the 3-D format when the Format member says
    /// so, otherwise a 2-D project.</summary>
    public void LoadJson(string json)
    {
        using JsonDocument doc = JsonDocument.Parse(json);
        // The text is parsed once to read the Format member and deserialized again into the
        // matching DTO; malformed JSON throws from JsonDocument.Parse before the model changes.
        bool threeD = doc.RootElement.TryGetProperty("Format", out JsonElement fmt) &&
                      fmt.ValueKind == JsonValueKind.String && fmt.GetString() == "FrameCraft3D";
        if (threeD)
        {
            // A literal null document deserializes to null and is turned into
            // InvalidDataException.
            ModelDto3D dto = JsonSerializer.Deserialize<ModelDto3D>(json, JsonOpts)
                             ?? throw new InvalidDataException("Empty file");
            ModelFile.FromDto(this, dto);
        }
        else
        {
            // A 2-D project - read through the Legacy2D codec.
            Legacy2D.ModelDto2D d = JsonSerializer.Deserialize<Legacy2D.ModelDto2D>(json, JsonOpts)
                                    ?? throw new InvalidDataException("Empty file");
            // Anything without the 3-D format tag, including a missing or non-string Format
            // member, is read as a 2-D project.
            Legacy2D.Import2D.Into(this, d);
        }
    }

    /// <summary>True when this model was read from a 2-D project file.</summary>
    public bool ImportedFrom2D { get; internal set; }

    /// <summary>
    /// Raw mutable lists for the file codecs; changes made through them leave the id counters as
    /// they were, and SetNextIds brings those up to date.
    /// </summary>
    internal List<Node> NodeList { get { return _nodes; } }
    internal List<Entity> EntityList { get { return _entities; } }

    internal void SetNextIds()
    {
        _nextNodeId = 1;
        // Each counter becomes one above the largest id in its list, or 1 for an empty list, so
        // ids read from a file are not issued again.
        foreach (Node n in _nodes) _nextNodeId = Math.Max(_nextNodeId, n.Id + 1);
        _nextEntityId = 1;
        foreach (Entity n in _entities) _nextEntityId = Math.Max(_nextEntityId, n.Id + 1);
    }

    // Build hooks the graph codec needs - keeping every field assignment (and the next-id numbering) this side of
    // the boundary.
    internal Node NewNode(int id, Point3D p)
    {
        // Unlike AddNode this neither adds the node to the list nor uses the counter; it keeps the
        // given id and only joins the Cursor.
        var n = new Node(id, p.X, p.Y, p.Z);
        n.Cursor = Cursor;
        return n;
    }

    internal void SetUnits(UnitSystem u)
    {
        // Replaces the unit system without converting any value, unlike ConvertUnits.
        Units = u;
    }

    internal LoadCaseCursor CursorRef { get { return Cursor; } }

    /// <summary>Indented output, nulls left out, enums written by name.</summary>
    static readonly JsonSerializerOptions JsonOpts = CreateJsonOptions();

    static JsonSerializerOptions CreateJsonOptions()
    {
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };
        // Enums are written and read by name rather than by number.
        options.Converters.Add(new JsonStringEnumConverter());
        return options;
    }
}
