/*
 * Turns every plate and wall area of the model into quadrilateral shell elements that share nodes
 * with the model and with each other. Build checks areas and openings, finds members that cut
 * through each area, and finds model nodes that lie on an outline or inside an area. It then fixes
 * one division count per outline side: a union-find links the opposite sides of structured quads
 * and all sides of triangles, each linked group takes its largest request, and some groups are
 * made even. A cached edge function then creates each side's nodes once, so neighbouring areas
 * reuse them. Each area is filled by Patch or passed to FreeMesher, and every generated node is
 * appended to the shared positions list and given an owning area.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// Quadrilateral mesh for shell elements.
///
/// A regular four-sided area is a single transfinite patch; a regular triangle is
/// split from its mid-sides to its centroid into three patches. Areas with openings,
/// irregular outlines or members crossing their interior are free-meshed. Side
/// divisions follow the mesh size and are refined where nodes lie on a side, so
/// adjacent areas share the same side nodes.
/// </summary>
public static class ShellMesher
{
    /// <summary>Hard cap on divisions per quad side (protects the solver from absurd meshes).</summary>
    public const int MaxDivisions = 200;

    /// <summary>
    /// Key for the side between two node indices that does not depend on their order: the smaller
    /// index goes in the high 32 bits and the larger, cast to uint, in the low ones. Key(7, 3) and
    /// Key(3, 7) both give (3 &lt;&lt; 32) | 7, so the two areas beside a side find the same entry.
    /// </summary>
    private static long Key(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

    /// <summary>Builds a standalone mesh (own node list). Used by tests and previews.</summary>
    public static ShellMesh Build(DrawingModel model)
    {
        // Model nodes get indices 0 to Count − 1 in model order, and generated nodes are appended
        // after them.
        var nodeIndex = new Dictionary<Node, int>();
        var positions = new List<Point3D>();
        foreach (Node n in model.Nodes)
        {
            nodeIndex[n] = positions.Count;
            positions.Add(n.Position);
        }
        return Build(model, nodeIndex, positions);
    }

    /// <summary>
    /// Meshes every area against <c>nodeIndex</c>/<c>positions</c> (<c>positions</c> is
    /// extended in place with the generated nodes). The caller is responsible for the
    /// mesh-affected mapping.
    /// </summary>
    public static ShellMesh Build(
        DrawingModel model,
        Dictionary<Node, int> nodeIndex,
        List<Point3D> positions)
    {
        // The mesh holds the caller's list itself, so every node added below also grows positions.
        var mesh = new ShellMesh { Positions = positions };

        // Areas to mesh, in the order the model defines them.
        var ordered = new List<AreaElement>();
        foreach (AreaElement a in model.Areas())
        {
            // An area with a geometry error or no thickness stops the whole build before anything
            // is meshed.
            string bad = a.GeometryError;
            if (bad != null)
                throw new AnalysisException($"Area {a.Id} cannot be meshed: {bad}.");
            if (a.Thickness <= 0)
                throw new AnalysisException($"Area {a.Id} needs a thickness > 0.");
            ordered.Add(a);
        }

        double tol = model.GeometryTolerance;
        var openingsWithoutArea = new List<OpeningElement>();
        var byArea = model.OpeningsByArea(openingsWithoutArea);
        // An opening that lies in no area is an error only when there are areas; a model with no
        // areas returns the empty mesh instead.
        if (openingsWithoutArea.Count > 0 && ordered.Count > 0)
            throw new AnalysisException(
                $"Opening {openingsWithoutArea[0].Id} does not lie inside an area: all its corners " +
                "must be in the plane of one area and inside its outline. Move or delete it.");
        if (ordered.Count == 0)
            return mesh;

        CheckOpenings(byArea, tol);
        // Node indices at or above this count are treated as generated nodes when owners are
        // assigned at the end.
        int n = model.Nodes.Count;

        // The outlines of every area (a hole is a second outline of its area).
        // Areas with a hole or an irregular outline are free-meshed.
        var loopsOf = new Dictionary<AreaElement, List<IReadOnlyList<Node>>>();
        var needsFreeMesh = new HashSet<AreaElement>();
        foreach (AreaElement a in ordered)
        {
            // The outline list itself is the first loop, and later code compares loops with
            // a.Nodes by reference to tell the outline from the holes.
            var loops = new List<IReadOnlyList<Node>> { a.Nodes };
            if (byArea.TryGetValue(a, out var holes))
                foreach (OpeningElement h in holes) loops.Add(h.Nodes);
            loopsOf[a] = loops;
            if (loops.Count > 1 || !a.IsRegular) needsFreeMesh.Add(a);
        }

        // Members that run through the interior of an area: the area is free-meshed
        // so that the mesh follows them, and their end nodes must be mesh nodes.
        var severing = new Dictionary<AreaElement, List<Member>>();
        var coarseRequired = new HashSet<Node>();
        foreach (Member b in model.Members())
        {
            // Walls, members that are not line elements, and members whose two ends are the same
            // node never cut an area.
            if (b is not LineElement || b.IsGenerated || b.N1 == b.N2) continue;
            Point3D p = b.N1.Position, q = b.N2.Position;
            foreach (AreaElement a in ordered)
            {
                var box = a.Bounds;
                // The box test only screens out distant areas cheaply; the containment tests that
                // follow decide.
                box = box.Inflate(tol);
                if (!box.Intersects(b.Bounds)) continue;
                if (!a.Contains(p, tol) || !a.Contains(q, tol)) continue;

                // A member cuts the area only if it stays inside it, off its holes,
                // and does not run entirely along its outline.
                bool interior = true;
                bool overHole = true;
                // Nineteen points at s/20 for s = 1 to 19 are sampled. interior fails at the first
                // sample that lies outside the area or strictly inside a hole, because the
                // negative tolerance shrinks the hole. overHole stays true only while every sample
                // is within tol of some loop edge, which is the case of a member lying along the
                // outline.
                for (int s = 1; s < 20 && interior; s++)
                {
                    var m = Point3D.Lerp(p, q, s / 20.0);
                    if (!a.Contains(m, tol)) interior = false;
                    if (byArea.TryGetValue(a, out var hs))
                        foreach (OpeningElement h in hs)
                            if (h.Contains(m, -tol)) interior = false;
                    bool onLoop = false;
                    foreach (var lp in loopsOf[a])
                        for (int i = 0; i < lp.Count && !onLoop; i++)
                            if (GeoMath3.DistanceToSegment(m, lp[i].Position, lp[(i + 1) % lp.Count].Position) <= tol)
                                onLoop = true;
                    if (!onLoop) overHole = false;
                }
                if (!interior || overHole) continue;

                if (!severing.TryGetValue(a, out var list))
                    severing[a] = list = new List<Member>();
                list.Add(b);
                needsFreeMesh.Add(a);
                // Both ends join coarseRequired; on an outline side these nodes later take even
                // slots and force extra divisions.
                coarseRequired.Add(b.N1);
                coarseRequired.Add(b.N2);
                // A member is assigned to the first area it cuts and is not tested against later
                // areas.
                break;
            }
        }

        // Nodes lying on an area's outline are recorded per outline edge; nodes
        // inside the area (and not in one of its holes) are recorded per area.
        var onBoundary = new Dictionary<AreaElement, List<Node>>();
        // onEdge is shared by all areas, so a node on a side common to two areas is stored under
        // the same key for both.
        var onEdge = new Dictionary<long, List<Node>>();    // mesh-edge key → nodes lying on it
        foreach (AreaElement a in ordered)
        {
            var list = new List<Node>();
            var bb = a.Bounds;
            var box = bb.Inflate(tol);
            var loops = loopsOf[a];
            byArea.TryGetValue(a, out var holes);
            foreach (Node mn in model.Nodes)
            {
                Point3D m = mn.Position;
                if (!box.Intersects(new Box3D(m, m))) continue;
                // Corners of the outline or of a hole are already mesh nodes and are skipped.
                bool isCorner = false;
                foreach (var lp in loops)
                    foreach (Node c in lp) if (c == mn) isCorner = true;
                if (isCorner || !a.Contains(m, tol)) continue;

                Node first = null, second = null;
                // If the node is within tol of several segments, the last segment found wins.
                foreach (var lp in loops)
                    for (int i = 0; i < lp.Count; i++)
                        if (GeoMath3.DistanceToSegment(m, lp[i].Position, lp[(i + 1) % lp.Count].Position) <= tol)
                        {
                            first = lp[i]; second = lp[(i + 1) % lp.Count];
                        }
                if (first is null)
                {
                    // Nodes inside a hole are ignored; nodes in the interior are
                    // interior mesh nodes.
                    bool onHole = false;
                    if (holes != null)
                        foreach (OpeningElement h in holes)
                            if (h.Contains(m, tol)) onHole = true;
                    if (!onHole) list.Add(mn);
                    continue;
                }
                long key = Key(nodeIndex[first], nodeIndex[second]);
                if (!onEdge.TryGetValue(key, out var nodesOn))
                    onEdge[key] = nodesOn = new List<Node>();
                // Contains keeps a node found again from a second area from being counted twice,
                // which would raise that side's division count.
                if (!nodesOn.Contains(mn)) nodesOn.Add(mn);
            }
            onBoundary[a] = list;
        }

        // Divisions of every outline edge: from the mesh size, at least one more than
        // the nodes lying on it (twice that where a crossing member ends on it), the
        // largest any area asks for. Sides of a structured area are linked so that
        // they share one division.
        var divOf = new Dictionary<long, int>();
        var parent = new Dictionary<long, long>();
        var freeEdges = new HashSet<long>();
        Func<long, long> find = null;
        // find is a recursive lookup with path compression. It must be declared as null first so
        // the lambda can call itself, and every key is put into parent before find is called on
        // it.
        find = k => parent[k] == k ? k : parent[k] = find(parent[k]);
        foreach (AreaElement a in ordered)
        {
            // A mesh size set on the area overrides the model's shell mesh size.
            double h = a.MeshSize > 0 ? a.MeshSize : model.ShellMeshSize;
            var loops = loopsOf[a];
            bool free = needsFreeMesh.Contains(a);

            var boundaryEdges = new List<long>();
            foreach (var loop in loops)
                for (int i = 0; i < loop.Count; i++)
                {
                    var x = loop[i].Position;
                    var y = loop[(i + 1) % loop.Count].Position;
                    long e = Key(nodeIndex[loop[i]], nodeIndex[loop[(i + 1) % loop.Count]]);
                    // Only sides of the outline itself, not of holes, are collected, in outline
                    // order, for the linking below.
                    if (loop == a.Nodes) boundaryEdges.Add(e);

                    // The division count is length over size, rounded up and clamped to 1 to
                    // MaxDivisions. The 1e-9 keeps an exact multiple from going one higher through
                    // rounding error: a 5 m side with size 1 gives 5, and a 5.2 m side gives 6.
                    int d = (int)Math.Clamp(Math.Ceiling(x.DistanceTo(y) / h - 1e-9), 1, MaxDivisions);

                    if (onEdge.TryGetValue(e, out var nodes))
                    {
                        // For example, two nodes on a side ask for at least 3 divisions, and at
                        // least 6 if one of them is a member end.
                        d = Math.Max(d, nodes.Count + 1);
                        // A member ending on the side needs room for an even slot.
                        foreach (Node nd in nodes)
                            if (coarseRequired.Contains(nd))
                            {
                                d = Math.Max(d, 2 * (nodes.Count + 1));
                                break;
                            }
                    }
                    // A structured area with nodes inside needs at least two
                    // divisions per side, so its mesh has interior nodes to take them.
                    if (!free && onBoundary[a].Count > 0) d = Math.Max(d, 2);
                    // A side shared by two areas keeps the larger of their requests.
                    divOf[e] = divOf.TryGetValue(e, out int ed) ? Math.Max(ed, d) : d;
                    if (!parent.ContainsKey(e)) parent[e] = e;
                }

            if (free)
            {
                // Free-meshed areas keep the divisions of their sides independent.
                continue;
            }

            // Opposite sides of a quad (0↔2 and 1↔3) share one division, all sides of
            // a triangle share one; the sides are merged with a union-find.
            if (boundaryEdges.Count == 4)
            {
                // boundaryEdges holds the sides in outline order, so 0 and 2 are opposite. Linking
                // is transitive, so a row of structured quads that share sides ends up in one
                // group.
                parent[find(boundaryEdges[0])] = find(boundaryEdges[2]);
                parent[find(boundaryEdges[1])] = find(boundaryEdges[3]);
            }
            else
            {
                // Linking 0 with 1 and 1 with 2 puts all three sides of a triangle in one group,
                // because its three patches need equal halves.
                parent[find(boundaryEdges[0])] = find(boundaryEdges[1]);
                parent[find(boundaryEdges[1])] = find(boundaryEdges[2]);
            }
        }

        // Sides of free-meshed areas and of triangles (split at their mid-sides)
        // need an even number of divisions.
        foreach (AreaElement a in ordered)
        {
            // For a triangle, marking one side is enough, since its three sides share a root.
            if (needsFreeMesh.Contains(a))
            {
                foreach (var loop in loopsOf[a])
                    for (int i = 0; i < loop.Count; i++)
                        freeEdges.Add(find(Key(nodeIndex[loop[i]], nodeIndex[loop[(i + 1) % loop.Count]])));
            }
            else if (a.IsTriangle)
                freeEdges.Add(find(Key(
                   nodeIndex[a.Nodes[0]], nodeIndex[a.Nodes[1]])));
        }

        // Every edge takes the finest division of the sides it is linked with.
        var divOfRoot = new Dictionary<long, int>();
        foreach (var pair in divOf)
        {
            // Each group's division count is the largest request of any side in it.
            long root = find(pair.Key);
            divOfRoot[root] = divOfRoot.TryGetValue(root, out int rd) ? Math.Max(rd, pair.Value) : pair.Value;
        }
        foreach (long e in new List<long>(divOf.Keys))
        {
            long root = find(e);
            int d = divOfRoot[root];
            // Evenness is applied per root, so a group is raised once and all its sides stay
            // equal; a group at 5 becomes 6.
            if (freeEdges.Contains(root) && d % 2 == 1) d++;
            mesh.EdgeDivisions[e] = d;
        }

        var edgeNodes = new Dictionary<long, int[]>();
        // Returns the node indices of a side from a to b. The array is built once per side, from
        // the lower to the higher index, and cached, so an area walking the side the other way
        // gets a reversed copy of the same nodes. It reads mesh.EdgeDivisions, so it may only be
        // called after those are filled.
        Func<int, int, int[]> edge = (a, b) =>
        {
            long k = Key(a, b);
            if (!edgeNodes.TryGetValue(k, out var direct))
            {
                int lo = Math.Min(a, b), hi = Math.Max(a, b);
                int divs = mesh.EdgeDivisions[k];
                direct = new int[divs + 1];
                direct[0] = lo;
                direct[divs] = hi;
                for (int i = 1; i < divs; i++)
                {
                    // New lattice nodes are evenly spaced on the straight line between the two
                    // corners and appended to positions.
                    direct[i] = positions.Count;
                    positions.Add(Point3D.Lerp(positions[lo], positions[hi], (double)i / divs));
                }
                // Where a crossing member ends on the side, the nodes on it take
                // lattice slots (even ones for member ends) and the lattice nodes
                // between them are spaced evenly.
                bool severed = false;
                // sev holds the model nodes recorded on this side and is null when the side has
                // none.
                if (onEdge.TryGetValue(k, out var sev))
                    foreach (Node sn in sev)
                        if (coarseRequired.Contains(sn)) severed = true;
                if (severed)
                {
                    Point3D o = positions[lo];
                    Point3D dir = positions[hi] - o;
                    var nds = new List<Node>(sev);
                    // Nodes in order along the side.
                    nds.Sort((x, y) => Point3D.Dot(x.Position - o, dir)
                        .CompareTo(Point3D.Dot(y.Position - o, dir)));
                    var divIdx = new int[nds.Count];
                    int prev = 0;
                    bool free = true;
                    for (int q = 0; q < nds.Count; q++)
                    {
                        // s is the node's fraction along the side, found by projecting it on the
                        // side's direction.
                        double s = Point3D.Dot(nds[q].Position - o, dir) / dir.LengthSquared;
                        bool end = coarseRequired.Contains(nds[q]);
                        int d = (int)Math.Round(s * divs);
                        // A member end rounds to the nearest even slot. Math.Round rounds ties to
                        // even by default.
                        if (end) d = 2 * (int)Math.Round(s * divs / 2);
                        // Each slot must come after the previous one and must be even for a member
                        // end. It must also leave one slot for each node still to come before
                        // divs; otherwise free turns false. For example, with divs 6, an end at s
                        // = 0.3 and a node at s = 0.7 take slots 2 and 4.
                        int lead = prev + 1;
                        if (end && lead % 2 == 1) lead++;
                        if (d < lead) d = lead;
                        int after = nds.Count - 1 - q;
                        if (d > divs - 1 - after) free = false;
                        divIdx[q] = d;
                        prev = d;
                    }
                    if (!free)
                        for (int q = 0; q < nds.Count; q++)
                        {
                            // In the fallback, nodes are spread at (q + 1)·divs/(count + 1), and
                            // member ends are rounded down to even; two nodes with divs 6 take
                            // slots 2 and 4.
                            int d = (q + 1) * divs / (nds.Count + 1);
                            divIdx[q] = coarseRequired.Contains(nds[q]) ? d - d % 2 : d;
                        }
                    var dots = new List<int> { 0 };
                    for (int q = 0; q < nds.Count; q++)
                    {
                        // A node whose slot does not rise past the last slot taken, or reaches the
                        // far corner, is not placed on the side.
                        if (divIdx[q] <= dots[^1] || divIdx[q] >= divs) continue;
                        direct[divIdx[q]] = nodeIndex[nds[q]];
                        dots.Add(divIdx[q]);
                    }
                    dots.Add(divs);
                    // Lattice nodes between two fixed points (corners or placed model nodes) are
                    // moved to equal spacing. With fixed slots 0, 2, 4 and 6, the nodes at 1, 3
                    // and 5 sit midway.
                    for (int d = 0; d + 1 < dots.Count; d++)
                    {
                        int i0 = dots[d], i1 = dots[d + 1];
                        for (int i = i0 + 1; i < i1; i++)
                            positions[direct[i]] = Point3D.Lerp(
                                positions[direct[i0]], positions[direct[i1]],
                                (double)(i - i0) / (i1 - i0));
                    }
                }
                else if (sev != null)
                {
                    // Other nodes on the side replace the nearest lattice node; the
                    // side is then put in order along its direction again.
                    var snapped = new HashSet<int>();
                    // Each node takes the nearest interior lattice slot not yet taken.
                    foreach (Node sn in sev)
                    {
                        int best = -1; double bd = double.MaxValue;
                        for (int i = 1; i < divs; i++)
                        {
                            if (snapped.Contains(i)) continue;
                            double d = positions[direct[i]].DistanceTo(sn.Position);
                            if (d < bd) { bd = d; best = i; }
                        }
                        if (best < 0) continue;
                        snapped.Add(best);
                        direct[best] = nodeIndex[sn];
                    }
                    Point3D o = positions[lo];
                    Point3D dir = positions[hi] - o;
                    // Snapping can leave the indices out of order along the side, so the whole
                    // array, corners included, is sorted by projection on the side's direction.
                    Array.Sort(direct, (x, y) =>
                        Point3D.Dot(positions[x] - o, dir).CompareTo(Point3D.Dot(positions[y] - o, dir)));
                }
                edgeNodes[k] = direct;
            }
            // For a < b the cached array itself is returned, so callers must not change it; the
            // reversed case gets a copy.
            if (a < b) return direct;
            var reversed = (int[])direct.Clone();
            Array.Reverse(reversed);
            return reversed;
        };

        foreach (AreaElement a in ordered)
        {
            // placeOfNode holds the model indices of the corners. FlipNormal reverses them, which
            // reverses the winding of every quad built from them.
            var placeOfNode = new int[a.CornerCount];
            for (int j = 0; j < placeOfNode.Length; j++)
                placeOfNode[j] = nodeIndex[a.Nodes[j]];
            if (a.FlipNormal) Array.Reverse(placeOfNode);

            var generated = new List<int>();
            // firstNew marks where this area's quads start, so replacing a node below touches only
            // this area's quads.
            int firstNew = mesh.Quads.Count;
            if (needsFreeMesh.Contains(a))
            {
                severing.TryGetValue(a, out var crossing);
                FreeMesh(mesh, a, loopsOf[a], onBoundary[a], nodeIndex, edge,
                    a.MeshSize > 0 ? a.MeshSize : model.ShellMeshSize, generated, crossing, tol);
                foreach (int id in generated) mesh.Owner[id] = a;
            }
            else
            {
                if (placeOfNode.Length == 4)
                {
                    // bottom runs 0→1, right 1→2, top 3→2 and left 0→3, so top runs the same way
                    // as bottom and left the same way as right, as Patch expects. Opposite sides
                    // have equal lengths because they were linked.
                    Patch(mesh, a,
                        edge(placeOfNode[0], placeOfNode[1]), edge(placeOfNode[1], placeOfNode[2]),
                        edge(placeOfNode[3], placeOfNode[2]), edge(placeOfNode[0], placeOfNode[3]),
                        generated);
                }
                else
                {
                    // A triangle is split into three patches, from its mid-sides to
                    // its centroid.
                    var e0 = edge(placeOfNode[0], placeOfNode[1]);
                    var e1 = edge(placeOfNode[1], placeOfNode[2]);
                    var e2 = edge(placeOfNode[2], placeOfNode[0]);
                    // k is the triangle's division count, made even above, so m = k/2 is the
                    // mid-side slot. All three sides have k divisions because they share one
                    // group.
                    int k = e0.Length - 1, m = k / 2;
                    int centre = positions.Count;
                    positions.Add((positions[placeOfNode[0]] + positions[placeOfNode[1]] +
                        positions[placeOfNode[2]]) * (1.0 / 3.0));
                    generated.Add(centre);
                    int m0 = e0[m], m1 = e1[m], m2 = e2[m];
                    int[] c0 = Line(positions, m0, centre, m, generated);
                    int[] c1 = Line(positions, m1, centre, m, generated);
                    int[] c2 = Line(positions, m2, centre, m, generated);
                    // Each patch has its corners at one triangle corner, the two neighbouring
                    // mid-sides and the centroid. The first one runs from corner 0 to the middle
                    // of side 0 and on to the centroid, and from corner 0 to the middle of side 2
                    // along the reversed second half of e2.
                    Patch(mesh, a, Sub(e0, 0, m), c0, c2, Reverse(Sub(e2, m, k)), generated);
                    Patch(mesh, a, Sub(e1, 0, m), c1, c0, Reverse(Sub(e0, m, k)), generated);
                    Patch(mesh, a, Sub(e2, 0, m), c2, c1, Reverse(Sub(e1, m, k)), generated);
                }
                foreach (int id in generated) mesh.Owner[id] = a;

                // Nodes inside a structured area take the place of the nearest
                // generated node.
                var positioned = new HashSet<int>();
                // Only nodes generated inside this area are candidates (patch interiors, spokes
                // and the centroid), never side nodes, and each is used once. A quad with 2
                // divisions per side has a single interior node, so a second node inside gets the
                // warning.
                foreach (Node nd in onBoundary[a])
                {
                    int best = -1;
                    double bestDist = double.MaxValue;
                    foreach (int idx in generated)
                    {
                        if (positioned.Contains(idx)) continue;
                        double d = positions[idx].DistanceTo(nd.Position);
                        if (d < bestDist) { bestDist = d; best = idx; }
                    }
                    if (best < 0)
                    {
                        mesh.Warnings.Add($"Node {nd.Id} lies inside area {a.Id} but could not be connected to its mesh (use a smaller mesh size).");
                        continue;
                    }
                    positioned.Add(best);
                    int placeId = nodeIndex[nd];
                    // The model node replaces the chosen generated node in this area's quads. The
                    // generated index then loses its owner and is listed in Orphans.
                    for (int q = firstNew; q < mesh.Quads.Count; q++)
                        for (int c = 0; c < 4; c++)
                            if (mesh.Quads[q].Nodes[c] == best) mesh.Quads[q].Nodes[c] = placeId;
                    mesh.Owner.Remove(best);
                    mesh.Orphans.Add(best);
                }
            }
        }
        // Side lattice nodes are in no area's generated list; each takes as owner the area of the
        // first quad that uses it.
        foreach (MeshQuad q in mesh.Quads)
            foreach (int node in q.Nodes)
                if (node >= n && !mesh.Owner.ContainsKey(node)) mesh.Owner[node] = q.Area;
        foreach (AreaElement a in ordered)
        {
            // For example, an area of 25 m² gives size 5, so warping above 0.0005 is reported.
            double size = Math.Sqrt(a.Area);
            if (a.Warp > 1e-4 * size)
                mesh.Warnings.Add($"Area {a.Id} is not flat (its corners are up to {a.Warp:0.###} m out of plane); its elements are slightly warped.");
        }
        return mesh;
    }

    /// <summary>
    /// Turns the area's loops into closed chains of side-node indices, sets up an in-plane frame,
    /// collects crossing members to follow, and passes everything to FreeMesher.Mesh with target
    /// size 2·h. The quads come back as arrays of node indices and are added to the mesh under this
    /// area.
    /// </summary>
    private static void FreeMesh(ShellMesh mesh, AreaElement a, List<IReadOnlyList<Node>> loops,
        List<Node> inside, Dictionary<Node, int> nodeIndex, Func<int, int, int[]> edge, double h,
        List<int> interior, List<Member> beams, double tol)
    {
        var positions = mesh.Positions;
        var loops2d = new List<int[]>();
        foreach (var loop in loops)
        {
            var chain = new List<int>();
            for (int i = 0; i < loop.Count; i++)
            {
                int[] side = edge(nodeIndex[loop[i]], nodeIndex[loop[(i + 1) % loop.Count]]);
                // Each side's last node is the next side's first, so it is dropped to keep every
                // node once in the closed chain.
                for (int j = 0; j + 1 < side.Length; j++) chain.Add(side[j]);
            }
            loops2d.Add(chain.ToArray());
        }

        // Two-dimensional coordinates: x along the longest in-plane edge.
        var nz = a.LocalAxes.Ez;
        Point3D ex = Point3D.Zero;
        double longest = 0;
        var corners = a.Corners;
        for (int i = 0; i < corners.Length; i++)
        {
            // Each outline side is passed through Perpendicular(nz), and the longest result
            // becomes the x axis.
            Point3D v = (corners[(i + 1) % corners.Length] - corners[i]).Perpendicular(nz);
            if (v.Length > longest) { longest = v.Length; ex = v; }
        }
        ex = ex.Normalized();
        // ey = nz × ex completes a right-handed in-plane frame with the normal.
        Point3D ey = Point3D.Cross(nz, ex);

        var insideIds = new List<int>();
        foreach (Node nd in inside) insideIds.Add(nodeIndex[nd]);

        // Crossing members whose two ends are nodes of the region are passed on
        // as lines the mesh has to follow.
        List<int[]> connect = null;
        if (beams != null)
        {
            var nodesInRegion = new HashSet<int>(insideIds);
            foreach (var chain in loops2d)
                for (int i = 0; i < chain.Length; i += 2) nodesInRegion.Add(chain[i]);
            connect = new List<int[]>();
            foreach (Member m in beams)
            {
                int ia = nodeIndex[m.N1], ib = nodeIndex[m.N2];
                // A crossing member with an end that is not a region node is not passed on.
                if (!nodesInRegion.Contains(ia) || !nodesInRegion.Contains(ib)) continue;
                connect.Add(new[] { ia, ib });
            }
        }

        List<int[]> quads;
        try
        {
            quads = FreeMesher.Mesh(positions, loops2d, insideIds, corners[0], ex, ey,
                2 * h, interior, connect, tol);
        }
        catch (InvalidOperationException e)
        {
            // Mesher failures are reported with the area id; other exceptions pass through
            // unchanged.
            throw new AnalysisException($"Area {a.Id} cannot be meshed: {e.Message}.");
        }
        foreach (int[] q in quads) mesh.Quads.Add(new MeshQuad { Area = a, Nodes = q });
    }

    /// <summary>Checks each opening's geometry, then — per area — each opening against
    /// the area's outline and against the area's other openings.</summary>
    private static void CheckOpenings(Dictionary<AreaElement, List<OpeningElement>> openings, double tol)
    {
        foreach (var pair in openings)
        {
            var a = pair.Key;
            // Corners are projected on the area's plane axes relative to its first outline node,
            // so all tests run in two dimensions.
            a.PlaneAxes(out var ex, out var ey);
            var o = a.Nodes[0].Position;
            Func<PolygonEntity, double[][]> uv = p =>
            {
                var corners = new double[p.CornerCount][];
                for (int i = 0; i < corners.Length; i++)
                {
                    var d = p.Nodes[i].Position - o;
                    corners[i] = new[] { Point3D.Dot(d, ex), Point3D.Dot(d, ey) };
                }
                return corners;
            };
            Func<double[][], double[][], bool> edgesMeet = (p, q) =>
            {
                for (int i = 0; i < p.Length; i++)
                    for (int j = 0; j < q.Length; j++)
                    {
                        var p0 = p[i];
                        var p1 = p[(i + 1) % p.Length];
                        var q0 = q[j];
                        var q1 = q[(j + 1) % q.Length];
                        // Any pair of segments that meet within tol counts.
                        if (Triangulation.SegmentsMeet(p0[0], p0[1], p1[0], p1[1],
                            q0[0], q0[1], q1[0], q1[1], tol)) return true;
                    }
                return false;
            };

            var outline = uv(a);
            var done = new List<double[][]>();
            foreach (OpeningElement h in pair.Value)
            {
                string bad = h.GeometryError;
                if (bad != null)
                    throw new AnalysisException($"Opening {h.Id} cannot be used: {bad}.");
                var corners = uv(h);
                if (edgesMeet(corners, outline))
                    throw new AnalysisException(
                        $"Opening {h.Id} touches or crosses the outline of area {a.Id}. " +
                        "Keep openings inside the area (for a notch at the edge, draw the " +
                        "outline of the area around it instead).");
                // done[i] holds the projected corners of pair.Value[i], because openings are added
                // to done in list order and a failing one throws before it is added. Containment
                // is tested with the first corner of each opening only.
                for (int i = 0; i < done.Count; i++)
                {
                    var h2 = pair.Value[i];
                    // One opening lying inside another meets none of its edges, so
                    // containment is checked as well.
                    if (edgesMeet(corners, done[i]) ||
                        h2.Contains(h.Nodes[0].Position, tol) ||
                        h.Contains(h2.Nodes[0].Position, tol))
                        throw new AnalysisException(
                            $"Openings {h2.Id} and {h.Id} in area {a.Id} overlap or touch. " +
                            "Draw them as one opening or move them apart.");
                }
                done.Add(corners);
            }
        }
    }

    /// <summary>
    /// Copies entries from to to inclusive, so Sub(e, 0, 3) returns four indices spanning three
    /// divisions.
    /// </summary>
    private static int[] Sub(int[] a, int from, int to)
    {
        var r = new int[to - from + 1];
        Array.Copy(a, from, r, 0, r.Length);
        return r;
    }

    /// <summary>
    /// Returns a reversed copy, so cached side arrays from the edge function are never reversed in
    /// place.
    /// </summary>
    private static int[] Reverse(int[] a)
    {
        var r = (int[])a.Clone();
        Array.Reverse(r);
        return r;
    }

    /// <summary>Nodes of a straight line from <paramref name="a"/> to <paramref name="b"/> in <paramref name="k"/> divisions.</summary>
    private static int[] Line(List<Point3D> pos, int a, int b, int k, List<int> created)
    {
        int[] line = new int[k + 1];
        line[0] = a;
        line[k] = b;
        // Only the k − 1 inner points are new, and they are added to created; the two ends are
        // existing nodes.
        for (int i = 1; i < k; i++)
        {
            line[i] = pos.Count;
            pos.Add(Point3D.Lerp(pos[a], pos[b], (double)i / k));
            created.Add(line[i]);
        }
        return line;
    }

    /// <summary>Cumulative normalised length (0 to 1) at each node of a mesh edge.</summary>
    private static double[] Params(List<Point3D> pos, int[] side)
    {
        // For example, segments of length 1, 1 and 2 give 0, 0.25, 0.5 and 1; a side of zero total
        // length stays all zero.
        var d = new double[side.Length];
        for (int i = 1; i < side.Length; i++)
            d[i] = d[i - 1] + pos[side[i]].DistanceTo(pos[side[i - 1]]);
        double total = d[^1];
        if (total > 0) for (int i = 0; i < d.Length; i++) d[i] /= total;
        return d;
    }

    /// <summary>
    /// Transfinite (Coons) patch between four existing edges. The edges share corners;
    /// interior nodes are interpolated from the four sides.
    /// </summary>
    private static void Patch(ShellMesh mesh, AreaElement area,
        int[] bottom, int[] right, int[] top, int[] left, List<int> interior)
    {
        var positions = mesh.Positions;
        int nu = bottom.Length - 1, nv = left.Length - 1;
        // Opposite sides must have equal node counts to form a grid.
        if (top.Length != bottom.Length || right.Length != left.Length)
            throw new AnalysisException($"Area {area.Id}: the mesh divisions of opposite sides do not match.");

        // In grid[i, j], i runs along bottom and top and j along left and right. Corner cells are
        // written twice and rely on the sides sharing their corners.
        var grid = new int[nu + 1, nv + 1];
        for (int i = 0; i <= nu; i++)
        {
            grid[i, 0] = bottom[i];
            grid[i, nv] = top[i];
        }
        for (int j = 0; j <= nv; j++)
        {
            grid[0, j] = left[j];
            grid[nu, j] = right[j];
        }

        Point3D p00 = positions[bottom[0]], p10 = positions[bottom[nu]];
        Point3D p01 = positions[top[0]], p11 = positions[top[nu]];
        double[] xb = Params(positions, bottom), xt = Params(positions, top);
        double[] yl = Params(positions, left), yr = Params(positions, right);
        for (int i = 1; i < nu; i++)
            for (int j = 1; j < nv; j++)
            {
                // u and v average the parameters of the two opposite sides, so uneven spacing on a
                // side carries into the interior.
                double u = (xb[i] + xt[i]) / 2, v = (yl[j] + yr[j]) / 2;
                // The two ruled surfaces between opposite sides are added and the bilinear blend
                // of the four corners is subtracted, so the result matches all four sides at the
                // border of the grid.
                Point3D fromBoundary =
                    Point3D.Lerp(positions[bottom[i]], positions[top[i]], v) +
                    Point3D.Lerp(positions[left[j]], positions[right[j]], u) -
                    (p00 * ((1 - u) * (1 - v)) + p10 * (u * (1 - v)) + p01 * ((1 - u) * v) + p11 * (u * v));
                grid[i, j] = positions.Count;
                positions.Add(fromBoundary);
                interior.Add(grid[i, j]);
            }

        // This makes nu × nv quads, each listed as (i,j), (i+1,j), (i+1,j+1), (i,j+1), so all
        // quads of a patch share one winding.
        for (int i = 0; i < nu; i++)
            for (int j = 0; j < nv; j++)
            {
                var quad = new MeshQuad { Area = area };
                quad.Nodes[0] = grid[i, j];
                quad.Nodes[1] = grid[i + 1, j];
                quad.Nodes[2] = grid[i + 1, j + 1];
                quad.Nodes[3] = grid[i, j + 1];
                mesh.Quads.Add(quad);
            }
    }
}
