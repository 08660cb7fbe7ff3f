/*
 * Keeps generated framing members in step with stud-wall areas and derives sheathing stiffness for
 * those walls. Update groups existing members by HostAreaId and asks Plan for the layout each stud
 * wall should carry. Same decides whether the owned members already match; if not, they are
 * deleted and Build adds nodes and line elements from the plan. Plan works in a 2D frame of s
 * (horizontal distance along the wall) and z, cutting columns with Spans and Inside and getting
 * multi-stud sections from BuiltUp. RoleOf and PositionAlong read the same frame back for the bulk
 * edit.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// Stud walls: a wall area whose shell section is marked as a stud wall carries
    /// generated studs, end posts and plates. They are laid out from the stud section,
    /// the stud spacing and the number of built-up end studs, and rebuilt whenever the
    /// wall no longer matches what it owns.
    /// </summary>
    public static class StudWalls
    {
        private const double Inch = 0.0254;

        /// <summary>
        /// Unbraced length given to generated studs, posts and plates for their weak axis
        /// and lateral-torsional buckling (12 inches).
        /// </summary>
        public const double WeakAxisBracing = 0.3048; // 12 inches

        /// <summary>
        /// Listed by the GUI as the roles a stud can take, for the bulk edit.
        /// </summary>
        public static readonly string[] Roles =
            { "Posts", "Studs", "Top Plates", "Bottom Plates" };

        /// <summary>True when this area is a built-up stud wall.</summary>
        public static bool IsStudWall(DrawingModel model, AreaElement a)
        {
            // An area with no shell section counts as not a stud wall.
            ShellSection sec = model.ShellSectionOf(a);
            return sec != null && sec.StudWall;
        }

        /// <summary>The wall a stud or plate belongs to, null when it is standalone.</summary>
        public static AreaElement HostOf(DrawingModel model, Member m)
        {
            // A HostAreaId of zero or less marks a standalone member. The scan is linear, so an id
            // that names no current area also gives null.
            if (m == null || m.HostAreaId <= 0) return null;
            foreach (AreaElement a in model.Areas()) if (a.Id == m.HostAreaId) return a;
            return null;
        }

        /// <summary>
        /// Brings every stud wall up to date with its section. A wall whose members already
        /// match its layout keeps them; any other stud wall has its members rebuilt, and the
        /// members of areas that are no longer stud walls are deleted.
        /// </summary>
        public static bool Update(DrawingModel model)
        {
            // Reports any edit, including the clearing of a group name on otherwise unchanged
            // members.
            bool changed = false;

            // What each wall owns now.
            var owned = new Dictionary<int, List<Member>>();
            // Members with no host never enter this map, so Update never touches them.
            foreach (Member m in model.Members())
            {
                if (m.HostAreaId <= 0) continue;
                if (!owned.TryGetValue(m.HostAreaId, out List<Member> list))
                    owned[m.HostAreaId] = list = new List<Member>();
                list.Add(m);
            }

            var keep = new HashSet<int>();
            foreach (AreaElement a in model.Areas())
            {
                ShellSection sec = model.ShellSectionOf(a);
                if (sec == null || !sec.StudWall) continue;
                List<Planned> plan = Plan(model, a, sec);
                // A stud wall that Plan cannot lay out is not added to keep, so its existing
                // members are deleted below as orphans.
                if (plan == null) continue;
                keep.Add(a.Id);

                owned.TryGetValue(a.Id, out List<Member> have);
                // Same compares only sections and end points, so matching members are kept as they
                // are, with their other properties untouched.
                if (have != null && Same(have, plan))
                {
                    // Nothing to rebuild; generated members carry no group.
                    foreach (Member m in have)
                        if (m.Group.Length > 0) { m.Group = ""; changed = true; }
                    continue;
                }
                // The old members go before Build runs. Build's node lookup may still find nodes
                // at the same positions and reuse them.
                if (have != null) model.Delete(have.ConvertAll<IModelItem>(m => m));
                Build(model, a, sec, plan);
                changed = true;
            }

            // A stud whose wall stopped being one.
            var orphan = new List<IModelItem>();
            // Any host id not in keep loses all its members: the area is gone, is no longer a stud
            // wall, or could not be planned.
            foreach (KeyValuePair<int, List<Member>> kv in owned)
            {
                if (keep.Contains(kv.Key)) continue;
                foreach (Member m in kv.Value) if (model.Contains(m)) orphan.Add(m);
            }
            if (orphan.Count > 0) { model.Delete(orphan); changed = true; }
            return changed;
        }

        /// <summary>What a member is, for the bulk edit: the wall plus how it runs.</summary>
        public static string RoleOf(DrawingModel model, Member m)
        {
            // The role is read back from geometry and sections, not from a stored value.
            AreaElement wall = HostOf(model, m);
            if (wall == null || m.Nodes.Count < 2) return null;
            Point3D a = m.Nodes[0].Position, b = m.Nodes[m.Nodes.Count - 1].Position;
            // This tolerance is at least 1e-4 and four times the model tolerance, looser than the
            // one Plan uses.
            double tol = Math.Max(1e-4, 4 * model.GeometryTolerance);
            double zMin = double.MaxValue; foreach (Point3D c in wall.Corners) zMin = Math.Min(zMin, c.Z);
            bool horiz = Math.Abs(a.Z - b.Z) < tol;
            // A plate along a sloping edge is not horizontal, so it falls through to the checks
            // below.
            if (horiz) return Math.Abs(a.Z - zMin) < tol ? "Bottom Plates" : "Top Plates";
            ShellSection sec = model.ShellSectionOf(wall);
            // With EndStuds of 1, posts use the stud section itself, so only lying at either end
            // of the wall marks them as posts. A post beside an opening then reads as Studs.
            if (sec != null && m.SectionId != sec.StudSectionId) return "Posts";
            // For example, a normal of (0, 1, 0) gives along = (-1, 0, 0).
            Point3D along = Point3D.Cross(Point3D.UnitZ, wall.GeometricNormal).Normalized();
            double s = Point3D.Dot(a - wall.Corners[0], along), sMin = double.MaxValue, sMax = double.MinValue;
            foreach (Point3D c in wall.Corners)
            { double t = Point3D.Dot(c - wall.Corners[0], along); sMin = Math.Min(sMin, t); sMax = Math.Max(sMax, t); }
            bool end = Math.Abs(s - sMin) < tol || Math.Abs(s - sMax) < tol;
            return end ? "Posts" : "Studs";
        }

        /// <summary>Position along the wall, for the bulk edit.</summary>
        public static double PositionAlong(DrawingModel model, Member m)
        {
            AreaElement wall = HostOf(model, m);
            if (wall == null || m.Nodes.Count == 0) return 0;
            Point3D along = Point3D.Cross(Point3D.UnitZ, wall.GeometricNormal).Normalized();
            // The offset is measured from the lowest-s corner, not the first corner. Example:
            // corners at s = 0 and s = -4, member at s = -1, result -1 - (-4) = 3.
            double s = Point3D.Dot(m.Nodes[0].Position - wall.Corners[0], along), sMin = double.MaxValue;
            foreach (Point3D c in wall.Corners) sMin = Math.Min(sMin, Point3D.Dot(c - wall.Corners[0], along));
            return s - sMin;
        }

        // ---------------------------------------------------------------------
        // Sheathing stiffness
        // ---------------------------------------------------------------------

        /// <summary>
        /// The wall's material with its shear modulus taken from the sheathing: the
        /// sheathing's shear stiffness per face, times the number of sheathed faces,
        /// spread over the shell thickness. Returns the material unchanged when the area
        /// is not a sheathed stud wall.
        /// </summary>
        public static Material SheathingMaterial(DrawingModel model, AreaElement a, Material mat)
        {
            ShellSection sec = model.ShellSectionOf(a);
            // Any missing input, a non-positive Ga or a zero thickness returns mat as given.
            if (sec == null || !sec.StudWall || sec.Ga <= 0 || mat == null || a.Thickness <= 0)
                return mat;
            // A SheathedFaces of zero or less still counts as one face.
            double faces = Math.Max(1, sec.SheathedFaces);
            double perWidth = sec.Ga * faces;
            // Shear modulus over the shell thickness.
            double eff = perWidth / a.Thickness;
            // E chosen so that G = E / (2 (1 + nu)) equals that shear modulus.
            Material m = mat.Clone();
            // Example: Ga 5000 per face on two faces over thickness 0.1 gives eff 100000. With nu
            // 0.25, E = 2 × 1.25 × 100000 = 250000.
            m.E = 2 * (1 + mat.Nu) * eff;
            return m;
        }

        // ---------------------------------------------------------------------
        // Layout
        // ---------------------------------------------------------------------

        private sealed class Planned
        {
            /// <summary>
            /// A and B are in model coordinates. Build compares Role as a string.
            /// </summary>
            public Point3D A, B;
            public int SectionId;
            public string Role;
            public double Tol;
        }

        /// <summary>The studs this wall should carry, or null when it can't be read as a wall.</summary>
        private static List<Planned> Plan(DrawingModel model, AreaElement a, ShellSection sec)
        {
            Section stud = model.GetSection(sec.StudSectionId);
            // A null plan makes Update treat the wall as unplannable.
            if (stud == null || sec.StudSpacing <= 0) return null;
            Point3D[] c4 = a.Corners;
            if (c4.Length < 3) return null;
            Point3D n = a.GeometricNormal;
            // The wall must be near vertical; any area whose normal has a large Z component is
            // rejected here.
            if (Math.Abs(n.Z) > 0.05) return null;               // a roof or a floor is not a stud wall
            // Positions are measured horizontally along the wall from its first corner.
            Point3D along = Point3D.Cross(Point3D.UnitZ, n).Normalized();
            Point3D origin = c4[0];
            // S projects a point onto the horizontal along direction from the first corner. P maps
            // (s, z) back, keeping z absolute.
            Func<Point3D, double> S = p => Point3D.Dot(p - origin, along);
            Func<double, double, Point3D> P = (s, z) => new Point3D(origin.X + along.X * s, origin.Y + along.Y * s, z);

            double tol = Math.Max(1e-6, model.GeometryTolerance);
            double sMin = double.MaxValue, sMax = double.MinValue, zBot = double.MaxValue, zTop = double.MinValue;
            foreach (Point3D p in c4)
            {
                sMin = Math.Min(sMin, S(p)); sMax = Math.Max(sMax, S(p));
                zBot = Math.Min(zBot, p.Z); zTop = Math.Max(zTop, p.Z);
            }
            // A wall narrower or lower than four tolerances is not laid out.
            if (sMax - sMin < 4 * tol || zTop - zBot < 4 * tol) return null;

            // Openings standing in this wall, as their extent along it.
            var openings = new List<double[]>();            // s0, s1
            // The same openings as outlines, for knowing which studs run through one.
            var openingPolys = new List<List<double[]>>();  // points as (s, z)
            foreach (OpeningElement op in model.Openings())
            {
                bool inside = true;
                // Only openings with every corner inside the area are used; one that pokes out is
                // ignored entirely.
                foreach (Point3D p in op.Corners) if (!a.Contains(p, tol)) { inside = false; break; }
                if (!inside) continue;
                var poly = new List<double[]>();
                double s0 = double.MaxValue, s1 = double.MinValue;
                foreach (Point3D p in op.Corners)
                {
                    double s = S(p);
                    poly.Add(new double[] { s, p.Z });
                    s0 = Math.Min(s0, s); s1 = Math.Max(s1, s);
                }
                // The s extents decide where opening posts go; the outlines are used only to cut
                // field studs.
                openings.Add(new[] { s0, s1 });
                openingPolys.Add(poly);
            }

            // The wall as a polygon in (s, z), so a stud length can be read off it
            // rather than assumed to run floor to ceiling.
            var wallPoly = new List<double[]>();
            foreach (Point3D p in c4) wallPoly.Add(new double[] { S(p), p.Z });

            // EndStuds is clamped to 1..3. One means posts use the plain stud section; more means
            // a built-up section named n-studname.
            int post = Math.Max(1, Math.Min(3, sec.EndStuds));
            int postId = (post == 1) ? stud.Id : BuiltUp(model, stud, post).Id;
            var plan = new List<Planned>();

            // A column at a given offset, but only where the wall is there to be that
            // tall: Inside returns nothing where the offset misses the outline.
            Action<double, int, string, bool> Column = (s, id, role, cut) =>
            {
                // The clamp keeps the probe line strictly inside the outline, so a column at a
                // wall end still meets the edge crossings. The member itself is placed at the
                // unclamped s.
                double sc = Math.Min(Math.Max(s, sMin + tol), sMax - tol);
                foreach (double[] span in Inside(wallPoly, sc, cut ? openingPolys : null, tol))
                {
                    // Slivers no taller than four tolerances, for example above or below an
                    // opening, are dropped.
                    if (span[1] - span[0] <= 4 * tol) continue;
                    plan.Add(new Planned { A = P(s, span[0]), B = P(s, span[1]), SectionId = id, Role = role, Tol = tol });
                }
            };

            // End studs at both ends, then at every opening face.
            Column(sMin, postId, "post", false);
            Column(sMax, postId, "post", false);
            // taken holds every post position, so a face shared by two openings within four
            // tolerances gets only one post.
            var taken = new List<double> { sMin, sMax };
            foreach (double[] o in openings)
                foreach (double s in new[] { o[0], o[1] })
                {
                    if (taken.Exists(q => Math.Abs(q - s) < 4 * tol)) continue;
                    // Opening posts are not cut by openings; they run the full wall height beside
                    // the opening.
                    Column(s, postId, "post", false);
                    taken.Add(s);
                }

            // The field studs, between them, cut where they pass through an opening.
            double sp = sec.StudSpacing;
            // Example: a wall from s 0 to 3.1 at spacing 0.6 gives candidates 0.6 to 3.0. The one
            // at 3.0 lies within 0.15 (a quarter spacing) of the end post and is skipped.
            for (int i = 1; sMin + i * sp < sMax; i++)
            {
                double s = sMin + i * sp;
                // Skip a stud that would sit close to an end stud.
                if (taken.Exists(q => Math.Abs(q - s) < 0.25 * sp)) continue;
                // Field studs are not added to taken. Each span left between openings becomes its
                // own planned member.
                Column(s, stud.Id, "stud", true);
            }

            // Plates along the wall's edges: a single bottom plate, a doubled top plate.
            if (sec.Plates)
            {
                // The top plate uses a two-stud built-up section; the bottom plate uses the single
                // stud.
                int plateId = BuiltUp(model, stud, 2).Id;
                for (int i = 0; i < c4.Length; i++)
                {
                    Point3D p1 = c4[i], p2 = c4[(i + 1) % c4.Length];
                    // Edges with no horizontal extent, such as the vertical sides, carry no plate.
                    if (Math.Abs(S(p1) - S(p2)) < 4 * tol) continue;
                    // Only an edge with both ends at the lowest z is a bottom plate; raised or
                    // sloping edges become top plates.
                    bool bottom = Math.Abs(p1.Z - zBot) < 4 * tol && Math.Abs(p2.Z - zBot) < 4 * tol;
                    plan.Add(new Planned { A = p1, B = p2, Tol = tol,
                        SectionId = bottom ? stud.Id : plateId,
                        Role = bottom ? "bottom plate" : "top plate" });
                }
            }
            return plan;
        }

        /// <summary>
        /// The portions of a vertical line at section s that lie inside a polygon in
        /// (s, z), and outside any given holes.
        /// </summary>
        private static List<double[]> Inside(List<double[]> wall, double s, List<List<double[]>> holes, double tol)
        {
            // Each hole's spans are removed from every wall span. Example: wall span [0, 3] and
            // hole span [1, 2.2] leave [0, 1] and [2.2, 3].
            List<double[]> spans = Spans(wall, s, tol);
            if (holes == null) return spans;
            foreach (List<double[]> hole in holes)
            {
                List<double[]> inHole = Spans(hole, s, tol), kept = new List<double[]>();
                foreach (double[] span in spans)
                {
                    var bits = new List<double[]> { span };
                    foreach (double[] h in inHole)
                    {
                        var next = new List<double[]>();
                        foreach (double[] b in bits)
                        {
                            // A hole piece clear of this bit keeps it whole; otherwise only the
                            // parts below and above the hole survive.
                            if (h[1] <= b[0] || h[0] >= b[1]) { next.Add(b); continue; }
                            if (h[0] > b[0]) next.Add(new[] { b[0], h[0] });
                            if (h[1] < b[1]) next.Add(new[] { h[1], b[1] });
                        }
                        bits = next;
                    }
                    kept.AddRange(bits);
                }
                spans = kept;
            }
            return spans;
        }

        /// <summary>The (s, z) segments where a vertical line at section s crosses a polygon.</summary>
        private static List<double[]> Spans(List<double[]> poly, double s, double tol)
        {
            var hits = new List<double>();
            for (int i = 0; i < poly.Count; i++)
            {
                double[] a = poly[i], b = poly[(i + 1) % poly.Count];
                double s0 = a[0], s1 = b[0];
                // The half-open test counts a vertex shared by two edges only once. Vertical edges
                // never cross, so t never divides by zero.
                bool crosses = (s0 <= s && s < s1) || (s1 <= s && s < s0);
                if (!crosses) continue;
                double t = (s - s0) / (s1 - s0);
                hits.Add(a[1] + t * (b[1] - a[1]));
            }
            hits.Sort();
            var spans = new List<double[]>();
            // Sorted crossings pair up as enter and leave; an odd leftover is ignored.
            for (int i = 0; i + 1 < hits.Count; i += 2) spans.Add(new[] { hits[i], hits[i + 1] });
            return spans;
        }

        // ---------------------------------------------------------------------
        // Built-up studs: n studs side by side as one rectangular section.
        // ---------------------------------------------------------------------

        private static Section BuiltUp(DrawingModel model, Section stud, int n)
        {
            string name = $"{n}-{stud.Name}";
            // Reuse by name and material means repeated updates add no duplicate sections.
            foreach (Section s in model.Sections)
                if (s.Name == name && s.MaterialId == stud.MaterialId) return s;
            // A stud of any other shape is converted to a rectangle first.
            RectangleSection built = stud is RectangleSection r ? (RectangleSection)r.Clone()
                : (RectangleSection)stud.ConvertTo(SectionShape.Rectangle);
            built.Table = null;
            // Example: a stud width of 0.038 with n = 3 gives B = 0.114.
            built.B = stud.Width * n;
            built.H = stud.Depth;
            built.Name = name;
            // The new section gets an id one above the highest existing one.
            int id = 0; foreach (Section s in model.Sections) id = Math.Max(id, s.Id);
            built.Id = id + 1;
            model.Sections.Add(built);
            return built;
        }

        // ---------------------------------------------------------------------
        // Rebuild
        // ---------------------------------------------------------------------

        private static bool Same(List<Member> have, List<Planned> plan)
        {
            if (have.Count != plan.Count) return false;
            // Each planned member must claim a distinct existing member with the same section, in
            // either end order.
            var pool = new List<Member>(have);
            foreach (Planned p in plan)
            {
                int i = pool.FindIndex(m => m.SectionId == p.SectionId &&
                    ((Near(m.N1.Position, p.A, p.Tol) && Near(m.N2.Position, p.B, p.Tol)) ||
                     (Near(m.N1.Position, p.B, p.Tol) && Near(m.N2.Position, p.A, p.Tol))));
                if (i < 0) return false;
                pool.RemoveAt(i);
            }
            return true;
        }

        /// <summary>True when the points lie within the tolerance that Build reuses nodes at.</summary>
        private static bool Near(Point3D a, Point3D b, double tol) => a.DistanceTo(b) <= tol;

        private static void Build(DrawingModel model, AreaElement wall, ShellSection sec, List<Planned> plan)
        {
            double tol = Math.Max(1e-6, model.GeometryTolerance);
            Point3D n = wall.GeometricNormal;
            int studs = 0;
            // Planned pieces are counted, so a stud cut in two by an opening counts twice.
            foreach (Planned p in plan) if (p.Role == "stud") studs++;
            // Studs at 24 inches or closer, with at least three of them, count as braced.
            bool braced = sec.StudSpacing <= 0.6096 + 1e-9 && studs >= 3;
            foreach (Planned p in plan)
            {
                // Nodes already at a planned point, from another wall or the frame, are reused
                // within tol.
                Node a = model.FindNode(p.A, tol), b = model.FindNode(p.B, tol);
                bool newA = a == null, newB = b == null;
                if (newA) a = model.AddNode(p.A);
                if (newB) b = model.AddNode(p.B);
                // Studs and posts run from their lower node to their upper node; plates keep the
                // corner order.
                if (p.Role != "top plate" && p.Role != "bottom plate" && a.Z > b.Z)
                { Node t = a; a = b; b = t; }
                LineElement m = model.AddLine(a, b);
                m.HostAreaId = wall.Id;
                m.SectionId = p.SectionId;
                m.Kind = LineElementKind.Frame;
                m.Group = "";
                // The member's local y axis is aligned with the wall normal.
                m.AlignLocalY(n);
                if (p.Role == "stud" || p.Role == "post")
                {
                    // Moment releases at both ends.
                    m.ReleaseI[5] = m.ReleaseI[4] = true;
                    m.ReleaseJ[5] = m.ReleaseJ[4] = true;
                    m.DesignLy = WeakAxisBracing;
                    m.DesignLb = WeakAxisBracing;
                    // Only field studs get DesignCr, and only when the wall counts as braced;
                    // posts never get it.
                    if (p.Role == "stud" && braced) m.DesignCr = 1.15;
                }
                else m.DesignLy = WeakAxisBracing;
                m.DesignLb = WeakAxisBracing;
            }
        }

        /// <summary>A one-line description of the stud wall: stud, spacing and sheathed faces.</summary>
        public static string Describe(DrawingModel model, ShellSection s)
        {
            // Returns an empty string for a null section or one that is not a stud wall.
            if (s == null || !s.StudWall) return "";
            Section stud = model.GetSection(s.StudSectionId);
            // Gives the stud name, or "no stud", then the spacing in display units with up to
            // three decimals and the face count. The face word is plural for every count except
            // one, including zero.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0} @ {1}, {2} face{3}", stud != null ? stud.Name : "no stud",
                DisplayUnits.Text(s.StudSpacing, UnitKind.Length, "0.###"),
                s.SheathedFaces, s.SheathedFaces == 1 ? "" : "s");
        }
    }
}
