/*
 * Turns a planar region into a mesh of quadrilaterals for analysis; the region is given as an
 * outer outline and openings whose nodes lie in a 3D plane. Mesh projects the nodes onto the plane
 * axes and uses AddLines to split and subdivide internal member lines into constraint edges. It
 * then seeds a grid of interior points, triangulates and refines by circumcenter insertion, and
 * pairs triangles into quads with Join. Every element is then split into four-sided pieces, and
 * interior nodes are smoothed under a WorstCorner check. New nodes are appended to the shared pos
 * list and reported in created, and the returned elements use global node indices.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Analysis;

internal static class FreeMesher
{
    /// <summary>
    /// Order-independent edge key with the smaller index in the high 32 bits, so Key(5, 2) and
    /// Key(2, 5) both give (2 &lt;&lt; 32) | 5.
    /// </summary>
    private static long Key(int a, int b) => a < b
        ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

    /// <summary>
    /// The first loop is the outer outline and the rest are openings. pos is extended in place and
    /// later receives the smoothed positions of free nodes; malformed loops, too fine a grid,
    /// overlapping members or a failed triangulation throw InvalidOperationException.
    /// </summary>
    public static List<int[]> Mesh(List<Point3D> pos, List<int[]> loops, List<int> fixedNodes,
        Point3D origin, Point3D ex, Point3D ey, double size, List<int> created,
        List<int[]> lines = null, double tol = 1.0e-6)
    {
        // gid maps a local index to its global node and local maps back; X and Y hold each local
        // node's plane coordinates, and add and create keep all four in step.
        var gid = new List<int>();
        var X = new List<double>();
        var Y = new List<double>();
        var local = new Dictionary<int, int>();
        // Registers an existing global node once by projecting it onto ex and ey relative to
        // origin; repeated calls return the same local index.
        Func<int, int> add = g =>
        {
            if (local.TryGetValue(g, out var l)) return l;
            l = gid.Count; local[g] = l; gid.Add(g);
            var v = pos[g] - origin;
            X.Add(Point3D.Dot(v, ex)); Y.Add(Point3D.Dot(v, ey));
            return l;
        };
        // Appends a new node to pos at plane coordinates (u, v), records it in created and returns
        // its local index.
        Func<double, double, int> create = (u, v) =>
        {
            var newGlobal = pos.Count;
            pos.Add(origin + ex * u + ey * v);
            created.Add(newGlobal);
            var newLocal = gid.Count;
            local[newGlobal] = newLocal; gid.Add(newGlobal);
            X.Add(u); Y.Add(v);
            return newLocal;
        };
        var loopsL = new List<int[]>();
        var mid = new Dictionary<long, int>();
        var declared = new Dictionary<long, int>();
        var boundary = new List<int[]>();
        foreach (var loop in loops)
        {
            // Even positions hold corners and odd positions the node splitting the edge to the
            // next corner, so an odd length cannot be paired.
            if (loop.Length % 2 != 0) throw new InvalidOperationException("an edge has an odd number of divisions");
            var ring = new int[loop.Length / 2];
            for (var k = 0; k < ring.Length; k++) ring[k] = add(loop[2 * k]);
            if (ring.Length < 3) throw new InvalidOperationException("the outline has too few nodes");
            for (var k = 0; k < ring.Length; k++)
            {
                int a = ring[k], b = ring[(k + 1) % ring.Length];
                // The splitting node of each outline edge later becomes that edge's midpoint
                // during refinement.
                declared[Key(a, b)] = loop[2 * k + 1];
                boundary.Add(new[] { a, b });
            }
            loopsL.Add(ring);
        }

        var fixedL = new List<int>();
        // Fixed nodes already on a loop are skipped, so fixedL holds only the extra points the
        // grid must keep clear of.
        foreach (var g in fixedNodes)
            if (!local.ContainsKey(g)) fixedL.Add(add(g));
        var extra = new List<int[]>();
        var extraKey = new HashSet<long>();
        var wall = new List<double[]>();
        if (lines != null && lines.Count > 0)
            AddLines(lines, gid, X, Y, add, create, size, tol,
                boundary, out extra, out extraKey, out wall);
        // Every node registered so far, including member and crossing nodes, is bound: it is
        // neither jittered nor moved by smoothing.
        int boundaryEnd = gid.Count;
        var bound = new HashSet<int>();
        for (var k = 0; k < gid.Count; k++) bound.Add(k);
        double minX = double.MaxValue, minY = double.MaxValue;
        double maxX = double.MinValue, maxY = double.MinValue;
        foreach (var p in loopsL[0])
        {
            minX = Math.Min(minX, X[p]); maxX = Math.Max(maxX, X[p]);
            minY = Math.Min(minY, Y[p]); maxY = Math.Max(maxY, Y[p]);
        }
        // The 1e-9 offset keeps rounding from adding a division: a width of 10 with size 2.5 gives
        // exactly 4, and any width gives at least 1.
        int nx = (int)Math.Max(1, Math.Ceiling((maxX - minX) / size - 1e-9));
        int ny = (int)Math.Max(1, Math.Ceiling((maxY - minY) / size - 1e-9));
        if ((long)nx * ny > 250000) throw new InvalidOperationException("the mesh would be too fine (use a larger mesh size)");
        double dx = (maxX - minX) / nx, dy = (maxY - minY) / ny;
        // Grid points closer than half the smaller spacing to a boundary or member edge, or within
        // that box around a fixed node, are dropped so no sliver forms beside them.
        double keep = 0.5 * Math.Min(dx, dy);
        var xs = X.ToArray(); var ys = Y.ToArray();
        for (var i = 1; i < nx; i++)
            for (var j = 1; j < ny; j++)
            {
                var px = minX + i * dx;
                var py = minY + j * dy;
                if (!Triangulation.Inside(xs, ys, loopsL, px, py)) continue;
                var near = false;
                foreach (var e in boundary)
                    if (Triangulation.PointSegment(px, py, xs[e[0]], ys[e[0]], xs[e[1]], ys[e[1]]) < keep) { near = true; break; }
                if (!near)
                    foreach (var f2 in fixedL)
                        if (Math.Abs(xs[f2] - px) < keep && Math.Abs(ys[f2] - py) < keep) { near = true; break; }
                if (!near) create(px, py);
            }
        int n = gid.Count;
        var pxx = X.ToArray();
        var pyy = Y.ToArray();
        // Grid points get a deterministic offset of at most 1e-6·size per axis from a
        // multiplicative hash of the index (low 16 bits for x, high 16 for y), so they are no
        // longer exactly aligned when triangulated; only the copies pxx and pyy change, never X
        // and Y.
        for (var k = boundaryEnd; k < n; k++)
        {
            var h = (uint)(k * 2654435761L);
            pxx[k] += (((h & 0xFFFFu) / 65535.0) - 0.5) * 2e-6 * size;
            pyy[k] += ((((h >> 16) & 0xFFFFu) / 65535.0) - 0.5) * 2e-6 * size;
        }
        var list = Triangulation.Region(pxx, pyy, loopsL, extra);
        // Each pass inserts circumcenters of badly shaped triangles and retriangulates, stopping
        // after six passes, at 20000 nodes or when nothing is added.
        for (var pass = 0; pass < 6 && n < 20000; pass++)
        {
            var added = new List<double[]>();
            foreach (var t in list)
            {
                var ax = pxx[t[0]]; var ay = pyy[t[0]];
                var bx = pxx[t[1]] - ax; var by = pyy[t[1]] - ay;
                var cx = pxx[t[2]] - ax; var cy = pyy[t[2]] - ay;
                var d = 2.0 * (bx * cy - by * cx);
                // d is twice the signed area, so only counterclockwise triangles with positive
                // area are refined.
                if (d <= 0) continue;
                var b2 = bx * bx + by * by;
                var c2 = cx * cx + cy * cy;
                var ab2 = (cx - bx) * (cx - bx) + (cy - by) * (cy - by);
                // (ux, uy) is the circumcenter relative to vertex a, so rad is the circumradius.
                var ux = (cy * b2 - by * c2) / d;
                var uy = (bx * c2 - cx * b2) / d;
                var rad = Math.Sqrt(ux * ux + uy * uy);
                var short2 = Math.Sqrt(Math.Min(b2, Math.Min(c2, ab2)));
                // Refines only when the circumradius is at least 1.25 times the shortest edge; an
                // equilateral triangle has a ratio near 0.58 and is left alone.
                if (rad < 1.25 * short2) continue;
                var px = ax + ux;
                var py = ay + uy;
                if (!Triangulation.Inside(pxx, pyy, loopsL, px, py)) continue;
                var near = false;
                foreach (var f in boundary)
                {
                    var el = Math.Sqrt((pxx[f[0]] - pxx[f[1]]) * (pxx[f[0]] - pxx[f[1]]) + (pyy[f[0]] - pyy[f[1]]) * (pyy[f[0]] - pyy[f[1]]));
                    // Rejects a candidate lying within 0.6 times the longer of that edge and the
                    // triangle's shortest edge from any boundary or member edge.
                    if (Triangulation.PointSegment(px, py, pxx[f[0]], pyy[f[0]], pxx[f[1]], pyy[f[1]]) < 0.6 * Math.Max(el, short2)) { near = true; break; }
                }
                if (near) continue;
                // Candidates in one pass must be farther apart than the larger of their
                // circumradii, so neighbouring bad triangles do not insert nearly the same point.
                foreach (var q in added)
                    if ((q[0] - px) * (q[0] - px) + (q[1] - py) * (q[1] - py) < Math.Max(q[2], rad) * Math.Max(q[2], rad)) { near = true; break; }
                if (!near) added.Add(new[] { px, py, rad });
            }
            if (added.Count == 0) break;
            foreach (var q in added) create(q[0], q[1]);
            n = gid.Count;
            Array.Resize(ref pxx, n); Array.Resize(ref pyy, n);
            // New nodes enter the triangulation arrays at their exact coordinates, without jitter.
            for (var k = n - added.Count; k < n; k++) { pxx[k] = X[k]; pyy[k] = Y[k]; }
            list = Triangulation.Region(pxx, pyy, loopsL, extra);
        }
        // Triangle areas must add up to the outer area minus the opening areas within a relative
        // 1e-6; a 10 by 10 outline with a 2 by 2 opening must total 96.
        double sum = 0;
        for (var k = 0; k < loopsL.Count; k++) { var l = Math.Abs(Triangulation.LoopArea(pxx, pyy, loopsL[k])); sum += k == 0 ? l : -l; }
        double tsum = 0;
        foreach (var t in list) tsum += ((pxx[t[1]] - pxx[t[0]]) * (pyy[t[2]] - pyy[t[0]])
            - (pyy[t[1]] - pyy[t[0]]) * (pxx[t[2]] - pxx[t[0]])) / 2.0;
        if (list.Count == 0 || Math.Abs(tsum - sum) > 1e-6 * Math.Abs(sum))
            throw new InvalidOperationException("its outline and openings could not be triangulated");
        // Outline edge nodes and member edge midpoints are registered only after triangulation, so
        // they take no part in it; they fill the midpoint table and stay fixed when smoothing.
        foreach (var kv in declared)
        {
            var ml = add(kv.Value);
            mid[kv.Key] = ml; bound.Add(ml);
        }
        foreach (var w in wall)
        {
            var m = create(w[2], w[3]);
            mid[Key((int)w[0], (int)w[1])] = m; bound.Add(m);
        }
        // Maps each edge to the one or two triangles sharing it, with -1 marking an edge that has
        // a single triangle.
        var adj = new Dictionary<long, int[]>();
        for (var ti = 0; ti < list.Count; ti++)
            for (var k = 0; k < 3; k++)
            {
                var ek = Key(list[ti][k], list[ti][(k + 1) % 3]);
                if (!adj.TryGetValue(ek, out var o)) adj[ek] = new[] { ti, -1 };
                else o[1] = ti;
            }
        var pairs = new List<KeyValuePair<double, int[]>>();
        foreach (var info in adj.Values)
        {
            if (info[1] < 0) continue;
            var a = list[info[0]]; var b = list[info[1]];
            // Pairs sharing a member edge stay split, so the member remains an element edge.
            var blocked = false;
            for (var k = 0; k < 3 && !blocked; k++)
            {
                if (!extraKey.Contains(Key(a[k], a[(k + 1) % 3]))) continue;
                if (Array.IndexOf(b, a[k]) >= 0 && Array.IndexOf(b, a[(k + 1) % 3]) >= 0) blocked = true;
            }
            if (blocked) continue;
            var quad = Join(list[info[0]], list[info[1]]);
            if (quad == null) continue;
            var worst = 0.0;
            for (var k = 0; k < 4; k++)
            {
                // Angles run counterclockwise from the next edge to the previous one; zero or less
                // marks a flat or reflex corner and rejects the quad, otherwise the largest
                // deviation from 90 degrees is the score.
                var last = quad[(k + 3) % 4]; var v = quad[k]; var next = quad[(k + 1) % 4];
                var ax = X[last] - X[v]; var ay = Y[last] - Y[v];
                var bx = X[next] - X[v]; var by = Y[next] - Y[v];
                var angle = Math.Atan2(bx * ay - by * ax, ax * bx + ay * by) * 180.0 / Math.PI;
                if (angle <= 0) { worst = 999; break; }
                worst = Math.Max(worst, Math.Abs(angle - 90.0));
            }
            // Only quads with every corner between 35 and 145 degrees become candidates.
            if (worst <= 55.0)
                pairs.Add(new KeyValuePair<double, int[]>(worst,
                    new[] { info[0], info[1], quad[0], quad[1], quad[2], quad[3] }));
        }
        // Greedy matching, best score first: each triangle joins at most one quad, and unmatched
        // triangles stay triangles.
        pairs.Sort((a, b) => a.Key.CompareTo(b.Key));
        var used = new bool[list.Count];
        var quads = new List<int[]>();
        foreach (var pair in pairs)
        {
            var info = pair.Value;
            if (used[info[0]] || used[info[1]]) continue;
            used[info[0]] = used[info[1]] = true;
            quads.Add(new[] { info[2], info[3], info[4], info[5] });
        }
        for (var k = 0; k < list.Count; k++) if (!used[k]) quads.Add(list[k]);
        // Shares one midpoint per edge through mid, so neighbouring elements split a common edge
        // at the same node and outline and member edges reuse their fixed nodes.
        int addMid(int a, int b)
        {
            if (!mid.TryGetValue(Key(a, b), out var m))
                mid[Key(a, b)] = m = create((X[a] + X[b]) / 2, (Y[a] + Y[b]) / 2);
            return m;
        }
        var refined = new List<int[]>();
        // Each element of order 3 or 4 splits into that many quads about the average of its
        // corners, each made of a corner, its two adjacent edge midpoints and the center in the
        // same winding.
        foreach (var q in quads)
        {
            var order = q.Length;
            var cx = 0.0; var cy = 0.0;
            foreach (var v in q) { cx += X[v]; cy += Y[v]; }
            var edgeMid = new int[order];
            for (var k = 0; k < order; k++) edgeMid[k] = addMid(q[k], q[(k + 1) % order]);
            var center = create(cx / order, cy / order);
            for (var k = 0; k < order; k++)
                refined.Add(new[] { q[k], edgeMid[k], center, edgeMid[(k + order - 1) % order] });
        }
        var count = gid.Count;
        var neighbors = new List<int>[count];
        foreach (var q in refined)
            for (var k = 0; k < 4; k++)
            {
                var a = q[k]; var b = q[(k + 1) % 4];
                neighbors[a] ??= new List<int>();
                neighbors[b] ??= new List<int>();
                if (!neighbors[a].Contains(b)) neighbors[a].Add(b);
                if (!neighbors[b].Contains(a)) neighbors[b].Add(a);
            }
        var smoothX = X.ToArray(); var smoothY = Y.ToArray();
        var before = WorstCorner(refined, smoothX, smoothY);
        // Each free node moves to the average of its neighbours; updates are in place, so later
        // nodes in a round already see the moved ones.
        for (var round = 0; round < 6; round++)
        {
            for (var v = 0; v < count; v++)
            {
                if (bound.Contains(v) || neighbors[v] == null) continue;
                var sx = 0.0; var sy = 0.0;
                foreach (var nb in neighbors[v]) { sx += smoothX[nb]; sy += smoothY[nb]; }
                smoothX[v] = sx / neighbors[v].Count;
                smoothY[v] = sy / neighbors[v].Count;
            }
        }
        var after = WorstCorner(refined, smoothX, smoothY);
        // Smoothing is kept only if no corner is flat or inverted and the worst corner sine keeps
        // at least half its earlier value; otherwise pos keeps the unsmoothed positions.
        if (after > 0 && after >= 0.5 * before)
            for (var v = 0; v < count; v++)
                if (!bound.Contains(v))
                    pos[gid[v]] = origin + ex * smoothX[v] + ey * smoothY[v];
        var result = new List<int[]>();
        foreach (var q in refined)
            result.Add(new[] { gid[q[0]], gid[q[1]], gid[q[2]], gid[q[3]] });
        return result;
    }

    /* ===== Define Lines ===== */
    private static void AddLines(List<int[]> lines, List<int> gid, List<double> X,
        List<double> Y, Func<int, int> add,
        Func<double, double, int> create, double size, double tol,
        List<int[]> boundary, out List<int[]> extra, out HashSet<long> extraKey,
        out List<double[]> wall)
    {
        // Registers both ends of each member line and splits every line at existing nodes on it
        // and at crossings with other lines. It then subdivides each piece into edges no longer
        // than size, and returns each edge once in extra and extraKey, appended to boundary, and
        // in wall with its end indices and midpoint coordinates.
        extra = new List<int[]>();
        extraKey = new HashSet<long>();
        wall = new List<double[]>();
        var segs = new List<int[]>();
        foreach (var l in lines)
        {
            var a = add(l[0]); var b = add(l[1]);
            if (a != b) segs.Add(new[] { a, b });
        }
        var cuts = new List<List<KeyValuePair<double, int>>>();
        foreach (var s in segs) cuts.Add(new List<KeyValuePair<double, int>>());
        // Only nodes present before any crossing is created are tested as split points.
        int count = gid.Count;
        for (var k = 0; k < segs.Count; k++)
        {
            int a = segs[k][0]; int b = segs[k][1];
            double ax = X[b] - X[a]; double ay = Y[b] - Y[a]; double dd = ax * ax + ay * ay;
            for (var j = 0; j < count; j++)
            {
                if (j == a || j == b) continue;
                var u = ((X[j] - X[a]) * ax + (Y[j] - Y[a]) * ay) / dd;
                // Only nodes strictly between the ends and within tol of the line split it.
                if (u <= 1e-9 || u >= 1 - 1e-9) continue;
                if (Triangulation.PointSegment(X[j], Y[j], X[a], Y[a], X[b], Y[b]) <= tol)
                    cuts[k].Add(new KeyValuePair<double, int>(u, j));
            }
        }
        for (var i = 0; i < segs.Count; i++)
            for (var j = i + 1; j < segs.Count; j++)
            {
                int a1 = segs[i][0], a2 = segs[i][1];
                int b1 = segs[j][0], b2 = segs[j][1];
                double p = X[a2] - X[a1], q1 = Y[a2] - Y[a1];
                double r = X[b2] - X[b1], s2 = Y[b2] - Y[b1];
                double den = p * s2 - q1 * r;
                double la = Math.Sqrt(p * p + q1 * q1), lb = Math.Sqrt(r * r + s2 * s2);
                // Lines count as parallel when the sine of their angle is at most 1e-9; parallel
                // lines with both ends of one within tol of the other overlap, and other parallel
                // pairs are skipped.
                if (Math.Abs(den) <= 1e-9 * la * lb)
                {
                    if ((Triangulation.PointSegment(X[b1], Y[b1], X[a1], Y[a1], X[a2], Y[a2]) <= tol
                        && Triangulation.PointSegment(X[b2], Y[b2], X[a1], Y[a1], X[a2], Y[a2]) <= tol)
                        || (Triangulation.PointSegment(X[a1], Y[a1], X[b1], Y[b1], X[b2], Y[b2]) <= tol
                        && Triangulation.PointSegment(X[a2], Y[a2], X[b1], Y[b1], X[b2], Y[b2]) <= tol))
                        throw new InvalidOperationException("two members inside it overlap");
                    continue;
                }
                double u = ((X[b1] - X[a1]) * s2 - (Y[b1] - Y[a1]) * r) / den;
                double w2 = ((X[b1] - X[a1]) * q1 - (Y[b1] - Y[a1]) * p) / den;
                // u and w2 are the crossing's parameters along the two lines; crossings closer
                // than tol to an end of either line are ignored.
                if (u <= tol / la || u >= 1 - tol / la || w2 <= tol / lb || w2 >= 1 - tol / lb) continue;
                var x = X[a1] + u * p; var y = Y[a1] + u * q1;
                int node = -1;
                // An existing node within tol in both coordinates is reused, so three or more
                // lines crossing at one point share a node.
                for (var k = 0; k < gid.Count && node < 0; k++)
                    if (Math.Abs(X[k] - x) <= tol && Math.Abs(Y[k] - y) <= tol) node = k;
                if (node < 0) node = create(x, y);
                if (node == a1 || node == a2 || node == b1 || node == b2) continue;
                cuts[i].Add(new KeyValuePair<double, int>(u, node));
                cuts[j].Add(new KeyValuePair<double, int>(w2, node));
            }
        for (var k = 0; k < segs.Count; k++)
        {
            var list = cuts[k];
            list.Add(new KeyValuePair<double, int>(0, segs[k][0]));
            list.Add(new KeyValuePair<double, int>(1, segs[k][1]));
            list.Sort((p1, p2) => p1.Key.CompareTo(p2.Key));
            for (var i = 0; i + 1 < list.Count; i++)
            {
                int a = list[i].Value; int b = list[i + 1].Value;
                if (a == b) continue;
                double dx = X[b] - X[a]; double dy = Y[b] - Y[a];
                var span = Math.Sqrt(dx * dx + dy * dy);
                // A piece of length 5 with size 2 gets n = 3 equal edges of about 1.67.
                int n = (int)Math.Max(1, Math.Ceiling(span / size - 1e-9));
                var last = a;
                for (var j = 1; j <= n; j++)
                {
                    var node = j == n ? b
                        : create(X[a] + dx * j / n, Y[a] + dy * j / n);
                    // Edges already produced by another line are skipped, so each constraint edge
                    // and its wall entry appear once.
                    if (extraKey.Add(Key(last, node)))
                    {
                        extra.Add(new[] { last, node });
                        boundary.Add(new[] { last, node });
                        wall.Add(new double[] { last, node, (X[last] + X[node]) / 2, (Y[last] + Y[node]) / 2 });
                    }
                    last = node;
                }
            }
        }
    }

    /// <summary>
    /// Merges two triangles sharing an edge run a→b in t1 and b→a in t2 into the quad a, t2's
    /// opposite vertex, b, c in the same winding; returns null when there is no such edge.
    /// </summary>
    private static int[] Join(int[] t1, int[] t2)
    {
        for (var k = 0; k < 3; k++)
        {
            var a = t1[k]; var b = t1[(k + 1) % 3]; var c = t1[(k + 2) % 3];
            for (var m = 0; m < 3; m++)
                if (t2[m] == b && t2[(m + 1) % 3] == a)
                    return new[] { a, t2[(m + 2) % 3], b, c };
        }
        return null;
    }

    /// <summary>
    /// Smallest corner sine over all quads: the cross product over the product of edge lengths, 1
    /// at a right angle, zero or negative for flat or inverted corners, and 0 for a zero-length
    /// edge.
    /// </summary>
    private static double WorstCorner(List<int[]> quads, double[] x, double[] y)
    {
        var worst = double.MaxValue;
        foreach (var q in quads)
            for (var k = 0; k < 4; k++)
            {
                var last = q[(k + 3) % 4]; var v = q[k]; var next = q[(k + 1) % 4];
                var ax = x[next] - x[v]; var ay = y[next] - y[v];
                var bx = x[last] - x[v]; var by = y[last] - y[v];
                var cross = ax * by - ay * bx;
                var length = Math.Sqrt((ax * ax + ay * ay) * (bx * bx + by * by));
                worst = Math.Min(worst, length > 0 ? cross / length : 0);
            }
        return worst;
    }
}
