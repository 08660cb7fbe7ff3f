/*
 * Plane triangulation helpers for areas and shell meshes: point-to-segment distance, segment
 * contact, point-in-region (even-odd over an outline and its openings), loop area, and the
 * constrained Delaunay triangulation of a region. Region triangulates every point of the arrays
 * (incremental insertion with Lawson flips), then recovers the loop edges and the extra edges by
 * flipping the edges that cross them, and keeps the triangles inside the outline and outside the
 * openings, counter-clockwise.
 */
namespace SOLLAVIK.Frame3D.Geometry;

public static class Triangulation
{
    /// <summary>Distance from (px, py) to the segment (ax, ay)–(bx, by).</summary>
    public static double PointSegment(double px, double py, double ax, double ay, double bx, double by)
    {
        double dx = bx - ax, dy = by - ay, l2 = dx * dx + dy * dy;
        double t = l2 > 0 ? Math.Max(0, Math.Min(1, ((px - ax) * dx + (py - ay) * dy) / l2)) : 0;
        double ex = ax + t * dx - px, ey = ay + t * dy - py;
        return Math.Sqrt(ex * ex + ey * ey);
    }

    /// <summary>Whether two segments cross, or come within <paramref name="tol"/> of each other.</summary>
    public static bool SegmentsMeet(double ax, double ay, double bx, double by,
        double cx, double cy, double dx, double dy, double tol)
    {
        double o1 = Orient(ax, ay, bx, by, cx, cy), o2 = Orient(ax, ay, bx, by, dx, dy);
        double o3 = Orient(cx, cy, dx, dy, ax, ay), o4 = Orient(cx, cy, dx, dy, bx, by);
        if (((o1 > 0 && o2 < 0) || (o1 < 0 && o2 > 0)) && ((o3 > 0 && o4 < 0) || (o3 < 0 && o4 > 0))) return true;
        return PointSegment(ax, ay, cx, cy, dx, dy) <= tol || PointSegment(bx, by, cx, cy, dx, dy) <= tol
            || PointSegment(cx, cy, ax, ay, bx, by) <= tol || PointSegment(dx, dy, ax, ay, bx, by) <= tol;
    }

    /// <summary>Even-odd test of a point against all loops (the outline and its openings).</summary>
    public static bool Inside(double[] x, double[] y, IList<int[]> loops, double px, double py)
    {
        bool inside = false;
        foreach (int[] loop in loops)
            for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++)
            {
                double xi = x[loop[i]], yi = y[loop[i]], xj = x[loop[j]], yj = y[loop[j]];
                if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi) inside = !inside;
            }
        return inside;
    }

    /// <summary>Signed area of a loop (positive counter-clockwise).</summary>
    public static double LoopArea(double[] x, double[] y, int[] loop)
    {
        double a = 0;
        for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++)
            a += x[loop[j]] * y[loop[i]] - x[loop[i]] * y[loop[j]];
        return a / 2;
    }

    /// <summary>
    /// Constrained Delaunay triangulation of the region bounded by the first loop, less the other
    /// loops, through every point of x/y; the loop edges and the <paramref name="extra"/> edges
    /// (index pairs) are kept as triangle edges. Triangles are index triples, counter-clockwise.
    /// Throws InvalidOperationException when an edge cannot be recovered.
    /// </summary>
    public static List<int[]> Region(double[] x, double[] y, IList<int[]> loops, IList<int[]>? extra)
    {
        var mesh = new Mesh(x, y);
        var edges = new List<(int, int)>();
        foreach (int[] loop in loops)
            for (int i = 0; i < loop.Length; i++) edges.Add((loop[i], loop[(i + 1) % loop.Length]));
        if (extra != null) foreach (int[] e in extra) edges.Add((e[0], e[1]));
        foreach (var (a, b) in edges) mesh.Recover(a, b);

        var result = new List<int[]>();
        for (int t = 0; t < mesh.Count; t++)
        {
            int a = mesh.V[3 * t], b = mesh.V[3 * t + 1], c = mesh.V[3 * t + 2];
            if (a >= x.Length || b >= x.Length || c >= x.Length) continue;   // a corner of the enclosing triangle
            if (Orient(x[a], y[a], x[b], y[b], x[c], y[c]) <= 0) continue;    // flat
            if (Inside(x, y, loops, (x[a] + x[b] + x[c]) / 3, (y[a] + y[b] + y[c]) / 3)) result.Add(new[] { a, b, c });
        }
        return result;
    }

    private static double Orient(double ax, double ay, double bx, double by, double cx, double cy)
        => (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);

    /// <summary>A triangle mesh with neighbour links: triangle t has corners V[3t..3t+2]
    /// counter-clockwise and N[3t+i] the neighbour across the edge opposite corner i (−1 = none).</summary>
    private sealed class Mesh
    {
        private readonly double[] _x, _y;
        public readonly List<int> V = new(), N = new();
        private readonly HashSet<long> _edges = new();
        private readonly HashSet<long> _fixed = new();
        private int _last;
        public int Count => V.Count / 3;

        public Mesh(double[] x, double[] y)
        {
            int n = x.Length;
            _x = new double[n + 3]; _y = new double[n + 3];
            Array.Copy(x, _x, n); Array.Copy(y, _y, n);
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                minX = Math.Min(minX, x[i]); maxX = Math.Max(maxX, x[i]);
                minY = Math.Min(minY, y[i]); maxY = Math.Max(maxY, y[i]);
            }
            if (n == 0) { minX = minY = 0; maxX = maxY = 1; }
            double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2, r = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9) * 100;
            _x[n] = cx - 2 * r; _y[n] = cy - r;
            _x[n + 1] = cx + 2 * r; _y[n + 1] = cy - r;
            _x[n + 2] = cx; _y[n + 2] = cy + 2 * r;
            Add(n, n + 1, n + 2, -1, -1, -1);
            // Inserted in rows of a coarse grid, so each walk starts near its point.
            var order = new List<int>(n);
            for (int i = 0; i < n; i++) order.Add(i);
            double cell = Math.Max(maxX - minX, maxY - minY) / Math.Max(1, Math.Sqrt(n)) + 1e-300;
            order.Sort((i, j) =>
            {
                long ri = (long)((_y[i] - minY) / cell), rj = (long)((_y[j] - minY) / cell);
                if (ri != rj) return ri.CompareTo(rj);
                return (ri % 2 == 0 ? 1 : -1) * _x[i].CompareTo(_x[j]);
            });
            foreach (int p in order) Insert(p);
            _edges.Clear();
            for (int t = 0; t < Count; t++)
                for (int i = 0; i < 3; i++) _edges.Add(Key(V[3 * t + i], V[3 * t + (i + 1) % 3]));
        }

        private static long Key(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

        private double O(int a, int b, int c) => Orient(_x[a], _y[a], _x[b], _y[b], _x[c], _y[c]);

        private int Add(int a, int b, int c, int na, int nb, int nc)
        {
            V.Add(a); V.Add(b); V.Add(c); N.Add(na); N.Add(nb); N.Add(nc);
            return Count - 1;
        }

        private void Set(int t, int a, int b, int c, int na, int nb, int nc)
        {
            V[3 * t] = a; V[3 * t + 1] = b; V[3 * t + 2] = c;
            N[3 * t] = na; N[3 * t + 1] = nb; N[3 * t + 2] = nc;
        }

        private void Relink(int t, int old, int now)
        {
            if (t < 0) return;
            for (int k = 0; k < 3; k++) if (N[3 * t + k] == old) { N[3 * t + k] = now; return; }
        }

        /// <summary>The triangle holding p and, when p lies on one of its edges, that edge's index.</summary>
        private int Locate(int p, out int onEdge)
        {
            int t = _last < Count ? _last : 0;
            for (int steps = 0; steps < 4 * Count + 10; steps++)
            {
                int next = -1; onEdge = -1;
                for (int i = 0; i < 3 && next < 0; i++)
                {
                    double o = O(V[3 * t + (i + 1) % 3], V[3 * t + (i + 2) % 3], p);
                    if (o < 0) next = N[3 * t + i];
                    else if (o == 0) onEdge = i;
                }
                if (next < 0) return t;
                t = next;
            }
            for (t = 0; t < Count; t++)          // the walk went round in circles: search them all
            {
                onEdge = -1; bool ok = true;
                for (int i = 0; i < 3 && ok; i++)
                {
                    double o = O(V[3 * t + (i + 1) % 3], V[3 * t + (i + 2) % 3], p);
                    if (o < 0) ok = false; else if (o == 0) onEdge = i;
                }
                if (ok) return t;
            }
            throw new InvalidOperationException("a point lies outside the triangulation");
        }

        private void Insert(int p)
        {
            int t = Locate(p, out int e);
            for (int k = 0; k < 3; k++)
                if (_x[V[3 * t + k]] == _x[p] && _y[V[3 * t + k]] == _y[p]) return;   // a repeated point
            var stack = new Stack<int>();
            if (e < 0)
            {
                int a = V[3 * t], b = V[3 * t + 1], c = V[3 * t + 2];
                int na = N[3 * t], nb = N[3 * t + 1], nc = N[3 * t + 2];
                int t1 = Add(p, b, c, na, -1, -1), t2 = Add(p, c, a, nb, -1, -1);
                Set(t, p, a, b, nc, t1, t2);
                N[3 * t1 + 1] = t2; N[3 * t1 + 2] = t;
                N[3 * t2 + 1] = t; N[3 * t2 + 2] = t1;
                Relink(na, t, t1); Relink(nb, t, t2);
                stack.Push(t); stack.Push(t1); stack.Push(t2);
            }
            else
            {
                // On the edge opposite corner e: both triangles sharing it are split in two.
                int c = V[3 * t + e], a = V[3 * t + (e + 1) % 3], b = V[3 * t + (e + 2) % 3];
                int na = N[3 * t + (e + 1) % 3], nb = N[3 * t + (e + 2) % 3], u = N[3 * t + e];
                // t = (c, a, b) → (p, c, a) and (p, b, c)
                int t1 = Add(p, b, c, na, -1, -1);
                Set(t, p, c, a, nb, -1, -1);
                Relink(na, t, t1);
                stack.Push(t); stack.Push(t1);
                if (u >= 0)
                {
                    int j = 0; while (V[3 * u + j] == a || V[3 * u + j] == b) j++;
                    int d = V[3 * u + j];                        // u = (d, b, a)
                    int ua = N[3 * u + (j + 1) % 3], ub = N[3 * u + (j + 2) % 3];   // across (a, d) and (d, b)
                    int u1 = Add(p, d, b, ub, -1, -1);
                    Set(u, p, a, d, ua, -1, -1);
                    Relink(ub, u, u1);
                    // links: t (p,c,a) | u (p,a,d) | u1 (p,d,b) | t1 (p,b,c)
                    N[3 * t + 1] = u; N[3 * t + 2] = t1;
                    N[3 * u + 1] = u1; N[3 * u + 2] = t;
                    N[3 * u1 + 1] = t1; N[3 * u1 + 2] = u;
                    N[3 * t1 + 1] = t; N[3 * t1 + 2] = u1;
                    stack.Push(u); stack.Push(u1);
                }
                else
                {
                    N[3 * t + 1] = -1; N[3 * t + 2] = t1;
                    N[3 * t1 + 1] = t; N[3 * t1 + 2] = -1;
                }
            }
            _last = t;
            // Lawson: every new triangle (its corner 0 is p) is checked across the edge opposite p.
            while (stack.Count > 0)
            {
                int s = stack.Pop();
                int u = N[3 * s];
                if (u < 0) continue;
                int j = 0; while (V[3 * u + j] == V[3 * s + 1] || V[3 * u + j] == V[3 * s + 2]) j++;
                if (InCircle(V[3 * s], V[3 * s + 1], V[3 * s + 2], V[3 * u + j]))
                {
                    Flip(s, 0);
                    stack.Push(s); stack.Push(u);
                }
            }
        }

        private bool InCircle(int a, int b, int c, int d)
        {
            double adx = _x[a] - _x[d], ady = _y[a] - _y[d];
            double bdx = _x[b] - _x[d], bdy = _y[b] - _y[d];
            double cdx = _x[c] - _x[d], cdy = _y[c] - _y[d];
            double det = (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy)
                       - (bdx * bdx + bdy * bdy) * (adx * cdy - cdx * ady)
                       + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady);
            return det > 0;
        }

        /// <summary>Flips the edge opposite corner i of t. Afterwards t = (p, a, q) and its neighbour
        /// u = (p, q, b), both with p at corner 0, where t was (p, a, b) and q is u's far corner.</summary>
        private void Flip(int t, int i)
        {
            int p = V[3 * t + i], a = V[3 * t + (i + 1) % 3], b = V[3 * t + (i + 2) % 3];
            int u = N[3 * t + i];
            int tA = N[3 * t + (i + 1) % 3];     // across (b, p)
            int tB = N[3 * t + (i + 2) % 3];     // across (p, a)
            int j = 0; while (V[3 * u + j] == a || V[3 * u + j] == b) j++;
            int q = V[3 * u + j];                // u = (q, b, a)
            int uB = N[3 * u + (j + 1) % 3];     // across (a, q)
            int uA = N[3 * u + (j + 2) % 3];     // across (q, b)
            Set(t, p, a, q, uB, u, tB);
            Set(u, p, q, b, uA, tA, t);
            Relink(uB, u, t); Relink(tA, t, u);
            _edges.Remove(Key(a, b)); _edges.Add(Key(p, q));
        }

        /// <summary>Makes a–b an edge of the mesh: split at points lying on it, then the edges that
        /// cross it are flipped away (Sloan).</summary>
        public void Recover(int a, int b)
        {
            if (a == b) return;
            if (_edges.Contains(Key(a, b))) { _fixed.Add(Key(a, b)); return; }
            double len = Math.Sqrt((_x[b] - _x[a]) * (_x[b] - _x[a]) + (_y[b] - _y[a]) * (_y[b] - _y[a]));
            for (int c = 0; c < _x.Length - 3; c++)
            {
                if (c == a || c == b) continue;
                if (Math.Abs(O(a, b, c)) <= 1e-12 * len * len
                    && PointSegment(_x[c], _y[c], _x[a], _y[a], _x[b], _y[b]) <= 1e-12 * len
                    && (_x[c] - _x[a]) * (_x[b] - _x[a]) + (_y[c] - _y[a]) * (_y[b] - _y[a]) > 0
                    && (_x[c] - _x[b]) * (_x[a] - _x[b]) + (_y[c] - _y[b]) * (_y[a] - _y[b]) > 0)
                { Recover(a, c); Recover(c, b); return; }
            }
            var queue = new Queue<(int, int)>();
            for (int t = 0; t < Count; t++)
                for (int i = 0; i < 3; i++)
                {
                    int c = V[3 * t + (i + 1) % 3], d = V[3 * t + (i + 2) % 3];
                    if (c < d && Crosses(a, b, c, d)) queue.Enqueue((c, d));
                }
            int guard = 0, limit = 100 * (queue.Count + 10) * (queue.Count + 10);
            while (queue.Count > 0)
            {
                if (++guard > limit) throw new InvalidOperationException("an edge of the region could not be kept");
                var (c, d) = queue.Dequeue();
                if (!_edges.Contains(Key(c, d))) continue;
                if (!FindEdge(c, d, out int t, out int i)) continue;
                int u = N[3 * t + i];
                int p = V[3 * t + i];
                int j = 0; while (V[3 * u + j] == c || V[3 * u + j] == d) j++;
                int q = V[3 * u + j];
                int ea = V[3 * t + (i + 1) % 3], eb = V[3 * t + (i + 2) % 3];
                // The quad p, ea, q, eb must be strictly convex for the flip.
                if (O(p, ea, q) > 0 && O(p, q, eb) > 0)
                {
                    Flip(t, i);
                    if (Crosses(a, b, p, q)) queue.Enqueue((Math.Min(p, q), Math.Max(p, q)));
                }
                else queue.Enqueue((c, d));
            }
            if (!_edges.Contains(Key(a, b))) throw new InvalidOperationException("an edge of the region could not be kept");
            _fixed.Add(Key(a, b));
        }

        private bool Crosses(int a, int b, int c, int d)
        {
            if (c == a || c == b || d == a || d == b) return false;
            double o1 = O(a, b, c), o2 = O(a, b, d), o3 = O(c, d, a), o4 = O(c, d, b);
            return ((o1 > 0 && o2 < 0) || (o1 < 0 && o2 > 0)) && ((o3 > 0 && o4 < 0) || (o3 < 0 && o4 > 0));
        }

        private bool FindEdge(int c, int d, out int t, out int i)
        {
            for (t = 0; t < Count; t++)
                for (i = 0; i < 3; i++)
                {
                    int e1 = V[3 * t + (i + 1) % 3], e2 = V[3 * t + (i + 2) % 3];
                    if (((e1 == c && e2 == d) || (e1 == d && e2 == c)) && N[3 * t + i] >= 0) return true;
                }
            t = i = -1;
            return false;
        }
    }
}
