/*
 * Draws the 3D scene into a DrawLayer as lines, quads, triangles, markers and text, through static
 * methods that the view calls with the camera, the model, the selection, the hovered item and the
 * render options. Anything meant to keep a constant size on screen is sized from
 * Camera3D.WorldPerPixel at the point being drawn, so arrows, supports and markers keep their
 * pixel size as the view zooms. Every pass picks an item's colour in the same order: selected,
 * then hovered, then its kind. Every pass also skips items reported by the shared Hidden set.
 * DrawModel and DrawAreas hand each member, node and area to private helpers for extruded
 * profiles, releases, supports, springs, loads and local axes, and every length or load label goes
 * through DisplayUnits so it reads in the chosen units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.View
{
    /// <summary>
    /// Everything visible in the 3D view: the work plane, the structural grid, the
    /// model (members colour-coded by kind, nodes with markers, supports and loads)
    /// and the global axes.
    /// </summary>
    public static class Renderer
    {
        /// <summary>
        /// Shared by every drawing pass. IsHidden consults it only when it is set and its Any is
        /// true, so a null or empty set means everything is drawn.
        /// </summary>
        public static HiddenItems? Hidden;

        /// <summary>The member property key → user-visible name for the labels dialog.</summary>
        public static readonly IReadOnlyDictionary<string, string> LabelledMemberProperties =
            new Dictionary<string, string>
            {
                ["SectionId"] = "Section",
                ["Kind"] = "Element Kind",
                ["BetaDeg"] = "Section Angle β",
                ["MeshElements"] = "Internal Elements",
                ["Group"] = "Group",
                ["DesignRole"] = "Design Role",
            };

        /// <summary>Canonical labelling order.</summary>
        public static readonly string[] LabelledMemberPropertyNames =
        {
            "SectionId", "Kind", "BetaDeg", "MeshElements", "Group", "DesignRole",
        };

        /// <summary>The raw property values of a member, in the order of
        /// <see cref="LabelledMemberPropertyNames"/>.</summary>
        public static string[] MemberPropertyValues(Member m) => new[]
        {
            m.SectionId.ToString(),
            m.Kind.ToString(),
            m.BetaDeg.ToString("R"),
            m.MeshElements.ToString(),
            m.Group ?? "",
            m.DesignRole.ToString(),
        };

        /// <summary>
        /// Builds the readable label for one key of the labels dialog; an unknown key gives null,
        /// and DrawModel then adds nothing for it. Unlike MemberPropertyValues, which returns raw
        /// values, this text explains the value: it flags a missing section, shows the model-wide
        /// mesh count and marks an empty group.
        /// </summary>
        private static string? MemberPropertyText(DrawingModel model, Member m, string property)
        {
            switch (property)
            {
                // A section id the model cannot resolve is still labelled with its number, so the
                // dangling reference is visible in the view.
                case "SectionId": { Section? s = model.GetSection(m.SectionId);
                    return s is null ? $"section {m.SectionId} (missing)" : s.Name; }
                case "Kind": return ElementKindText.Of(m.Kind);
                // The angle keeps at most two decimals: 12.3456 reads "β = 12.35°" and 30 reads "β
                // = 30°".
                case "BetaDeg": return $"β = {m.BetaDeg:0.##}°";
                case "MeshElements":
                    // A count of zero or less means the member follows the model-wide setting, so
                    // that count is shown instead, e.g. "model (4 el.)".
                    return m.MeshElements > 0 ? $"{m.MeshElements} el." : $"model ({model.MemberMeshElements} el.)";
                case "Group": return string.IsNullOrEmpty(m.Group) ? "(no group)" : m.Group;
                case "DesignRole":
                    // Auto resolves at design time (a horizontal member is a beam,
                    // a vertical one a column), so the auto value is worth saying.
                    return m.DesignRole != MemberRole.Auto ? m.DesignRole.ToString()
                        : m.Kind == LineElementKind.Truss && m is LineElement ? "Auto → truss"
                        : "Auto → " + (Design.DesignEngine.IsColumn(m) ? "column" : "beam");
                // Any other key has no text, and the member label then carries only the id,
                // section and material parts.
                default: return null;
            }
        }

        /// <summary>
        /// Both overloads return false at once when Hidden is null or reports no entries, so the
        /// common case does no per-item lookup.
        /// </summary>
        public static bool IsHidden(Entity e) => Hidden is { Any: true } && Hidden.Has(e);
        public static bool IsHidden(Node n) => Hidden is { Any: true } && Hidden.Has(n);

        /// <summary>A halo behind the selected and hovered entities, so the eye can
        /// see what a marquee caught. Hidden entities get no halo.</summary>
        public static void DrawSelectionHalo(DrawLayer d, DrawingModel model,
            ISet<IModelItem>? selection, IModelItem? hover)
        {
            // With nothing selected and nothing hovered there is no halo to draw, and the model is
            // not walked at all.
            if ((selection is null || selection.Count == 0) && hover is null) return;

            foreach (Member m in model.Members())
            {
                bool sel = selection is not null && selection.Contains(m);
                // Selection wins over hover, and hover is matched by reference, so an item that is
                // both selected and hovered gets only the selection halo.
                bool hov = !sel && hover is not null && ReferenceEquals(hover, m);
                if (!sel && !hov) continue;
                if (IsHidden(m)) continue;

                // A curve is sampled into 24 segments for its halo; every other member is drawn as
                // the straight line between its two end nodes.
                List<Point3D> poly = m is CurveMember
                    ? m.Sample(24)
                    : new List<Point3D> { m.N1.Position, m.N2.Position };
                // The halo is 9 pixels wide when selected and 8 when hovered, much wider than the
                // 2 to 3 pixel member lines, so it shows as a rim around the member.
                d.Polyline(poly, sel ? ResultSelectColor : HoverColor, sel ? 9f : 8f, false, false);
            }

            foreach (Node n in model.Nodes)
            {
                bool sel = selection is not null && selection.Contains(n);
                bool hov = !sel && hover is not null && ReferenceEquals(hover, n);
                if (!(sel || hov) || IsHidden(n)) continue;
                d.Marker(n.Position, MarkerShape.Ring, 14f,
                    sel ? ResultSelectColor : HoverColor, 2.5f);
            }

            // Areas and openings have no single axis line, so their halo is their corner polygon,
            // drawn by Outline only when the item is selected or hovered.
            foreach (AreaElement a in model.Areas())
                if (!IsHidden(a)) Outline(d, a, a.Corners, selection, hover);
            foreach (OpeningElement o in model.Openings())
                if (!IsHidden(o)) Outline(d, o, o.Corners, selection, hover);
        }

        /// <summary>
        /// Draws the closed corner polygon, with the modulo joining the last corner back to the
        /// first, 4 pixels wide when selected and 3 when hovered; items that are neither are
        /// skipped.
        /// </summary>
        private static void Outline(DrawLayer d, IModelItem item, Point3D[] p,
            ISet<IModelItem>? selection, IModelItem? hover)
        {
            bool sel = selection is not null && selection.Contains(item);
            bool hov = !sel && hover is not null && ReferenceEquals(hover, item);
            if (!sel && !hov) return;
            for (int i = 0; i < p.Length; i++)
                d.TopLine(p[i], p[(i + 1) % p.Length],
                    sel ? ResultSelectColor : HoverColor, sel ? 4f : 3f, false);
        }

        /// <summary>
        /// Draws an explicitly defined line set of the work plane, with positions in lines and
        /// spacings in dist, across the range from..to. When alongU is true each line sits at a
        /// constant u and runs in v; when false it sits at a constant v and runs in u.
        /// </summary>
        private static void DrawDefinedLines(DrawLayer d, WorkPlane p, double[] lines,
            List<double> dist, double from, double to, bool alongU)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                // IsMajor keeps the first and last lines major. It also marks a line major when
                // dist changes from entry i-1 to entry i by more than a relative 1e-9, and, on an
                // even set, when its position is a whole multiple of five spacings. Example with
                // spacing 2: the line at 10 gives round(5) and is major, the one at 8 gives 4 and
                // is minor. The i == 0 test comes first, so dist[i - 1] is never read for the
                // first line.
                Color c = IsMajor(i) ? GridMajor : GridMinor;
                if (alongU) d.Line(p.ToWorld(lines[i], from), p.ToWorld(lines[i], to), c);
                else        d.Line(p.ToWorld(from, lines[i]), p.ToWorld(to, lines[i]), c);
            }

            // Major lines: both ends of the set, each line where the spacing changes,
            // and on an even set every 5th line.
            bool IsMajor(int i) => i == 0 || i == lines.Length - 1
                || Math.Abs(dist[i] - dist[i - 1]) > 1e-9 * Math.Max(1, dist[i])
                || WorkPlane.IsEven(dist) && (long)Math.Round(lines[i] / dist[0]) % 5 == 0;
        }

        /// <summary>
        /// Draws the work plane as a translucent quad around the camera target, then its grid lines
        /// (defined sets or regular spacing), its edges, its u and v axes and its name. The plane
        /// moves with the view; the lines stay on fixed plane coordinates.
        /// </summary>
        public static void DrawWorkPlane(DrawLayer d, Camera3D cam, WorkPlane p)
        {
            double du = p.SpacingU, dv = p.SpacingV;
            // half is at least one spacing, so a tiny GridExtent still shows a cell. nu and nv cap
            // the regular lines at 200 on each side of the centre. Example: extent 50 with spacing
            // 0.1 would need 500 lines per side and is cut to 200.
            double half = Math.Max(p.GridExtent, Math.Max(du, dv));
            int nu = (int)Math.Min(200, Math.Ceiling(half / du));
            int nv = (int)Math.Min(200, Math.Ceiling(half / dv));

            // The camera target in plane coordinates. u0 and v0 snap it to the nearest grid line,
            // so the regular lines are laid out from a line position and do not slide as the
            // target moves.
            PointD c0 = p.ToPlane(cam.Target);
            double u0 = Math.Round(c0.X / du) * du;
            double v0 = Math.Round(c0.Y / dv) * dv;
            // A null result means that direction has no defined line set, and the regular spacing
            // is drawn instead further down.
            double[]? linesU = p.DrawnLinesU(c0.X);
            double[]? linesV = p.DrawnLinesV(c0.Y);
            // GridBounds gives the u and v range around the centre; the fill, the lines and the
            // edges all use this same range.
            p.GridBounds(c0, out double u1, out double u2, out double v1, out double v2);

            // Translucent plane.
            d.Quad(p.ToWorld(u1, v1), p.ToWorld(u2, v1), p.ToWorld(u2, v2), p.ToWorld(u1, v2), PlaneFill);

            // The minor lines are thinned out when they would come closer than 6 pixels.
            // Decided once per direction, not per line.
            int StepOf(double spacing) {
                double px = spacing * cam.Scale;
                // Example with spacing 0.5: a cam.Scale of 20 gives 10 px, so every line is drawn
                // (step 1). A scale of 4 gives 2 px; every 5th line is then 10 px apart, so the
                // step is 5. A scale of 1 leaves even every 10th line only 5 px apart, so the step
                // is 0 and no regular lines are drawn in that direction.
                return px >= 6 ? 1 : px * 5 >= 6 ? 5 : px * 10 >= 6 ? 10 : 0;
            }
            int sU = StepOf(du);
            int sV = StepOf(dv);

            // Grid lines, every 5th one emphasised.
            // Along U: lines are at constant u, spanning v.
            if (linesU is not null) DrawDefinedLines(d, p, linesU, p.DistancesU, v1, v2, true);
            else if (sU > 0)
                for (int i = -nu; i <= nu; i += sU)
                {
                    // Emphasis comes from the line's index n on the plane, not from the loop
                    // counter i, so the same lines stay major as the view moves. Example: du 1 and
                    // u0 3 with i = 2 give u = 5, n = 5, a major line.
                    long n = (long)Math.Round((u0 + i * du) / du);
                    d.Line(p.ToWorld(u0 + i * du, v1), p.ToWorld(u0 + i * du, v2),
                        n % 5 == 0 ? GridMajor : GridMinor);
                }
            // Along V: lines are at constant v, spanning u.
            if (linesV is not null) DrawDefinedLines(d, p, linesV, p.DistancesV, u1, u2, false);
            else if (sV > 0)
                for (int i = -nv; i <= nv; i += sV)
                {
                    // The same rule for the lines at constant v: n counts whole spacings from v =
                    // 0.
                    long n = (long)Math.Round((v0 + i * dv) / dv);
                    d.Line(p.ToWorld(u1, v0 + i * dv), p.ToWorld(u2, v0 + i * dv),
                        n % 5 == 0 ? GridMajor : GridMinor);
                }

            // Plane edges.
            Point3D[] corners =
            {
                p.ToWorld(u1, v1), p.ToWorld(u2, v1), p.ToWorld(u2, v2), p.ToWorld(u1, v2)
            };
            // The four edges close around the fill, with the modulo joining the last corner to the
            // first.
            for (int i = 0; i < 4; i++)
                d.Line(corners[i], corners[(i + 1) % 4], PlaneEdge);

            // The plane's own axes at its origin.
            double arrow = 46 * cam.WorldPerPixel(p.Origin);
            // The u and v arrows are 46 pixels long at the plane origin whatever the zoom, and are
            // drawn on top so the plane's fill never hides them.
            Arrow(d, cam, p.Origin, p.Origin + p.U * arrow, AxisX, 2f, true);
            Arrow(d, cam, p.Origin, p.Origin + p.V * arrow, AxisY, 2f, true);
            d.Text(p.Origin + p.U * arrow, "u", AxisX, 4, -8, true);
            d.Text(p.Origin + p.V * arrow, "v", AxisY, 4, -8, true);

            // The plane's name sits at the fourth corner, (u1, v2), lifted 18 pixels.
            d.Text(corners[3], $"Work plane: {p.Name}", PlaneEdge, 4, -18);
        }

        /// <summary>Structural grid lines, labelled at one end. They are planes in the
        /// structure, not the construction plane, so they stay where they are.</summary>
        public static void DrawGridLines(DrawLayer d, Camera3D cam, GridSystem grid)
        {
            // An empty grid draws nothing: no plan lines, no verticals, no level labels and no
            // dimensions.
            if (grid.IsEmpty) return;
            // The grid's bounding box fixes where the plan lines start and end and where the
            // vertical reference line stands.
            Box3D b = grid.Extents();

            // The plan lines are drawn at each Z level.
            var zs = new List<double>();
            foreach (GridLine l in grid.Z) zs.Add(l.Coordinate);
            if (zs.Count == 0) zs.Add(0);   // a plan grid keeps its lines at this level

            // Plan lines overrun the grid by 28 pixels each way, measured at the box centre, so
            // the end labels sit clear of the outermost crossing lines.
            double reach = 28 * cam.WorldPerPixel(b.Center);
            double xFrom = b.Min.X - reach, xTo = b.Max.X + reach;
            double yFrom = b.Min.Y - reach, yTo = b.Max.Y + reach;
            // With no lines in one direction, the box has no span for the other direction's lines
            // to cross. Those lines then run a short ±reach about zero instead. Example: a grid of
            // X lines only draws each one from y = −reach to y = reach.
            if (grid.X.Count == 0) { xFrom = -reach; xTo = reach; }
            if (grid.Y.Count == 0) { yFrom = -reach; yTo = reach; }

            for (int level = 0; level < zs.Count; level++)
            {
                double z = zs[level];
                // The first Z entry in list order is the plan level. It is drawn opaque and is the
                // only level that gets line labels; every other level is drawn with alpha 110.
                bool plan = level == 0;
                Color dash = plan ? GridLineColor : Color.FromArgb(110, GridLineColor);

                foreach (GridLine gx in grid.X)
                {
                    d.Line(new Point3D(gx.Coordinate, yFrom, z), new Point3D(gx.Coordinate, yTo, z),
                        dash, 1f, true);
                    // The label appears once: on the first level.
                    if (plan) d.Text(new Point3D(gx.Coordinate, yFrom, z), gx.Label,
                        GridLineColor, 0, 4, true, TextAlign.Center, true);
                }
                foreach (GridLine gy in grid.Y)
                {
                    d.Line(new Point3D(xFrom, gy.Coordinate, z), new Point3D(xTo, gy.Coordinate, z),
                        dash, 1f, true);
                    // Y labels sit at the low-X end of each line, right-aligned and pushed 6
                    // pixels left so the text ends before the line begins.
                    if (plan) d.Text(new Point3D(xFrom, gy.Coordinate, z), gy.Label,
                        GridLineColor, -6, -8, true, TextAlign.Right, true);
                }
            }

            // Vertical lines at the set's X and Y.
            double zLow = double.MaxValue, zHigh = double.MinValue;
            // The span of the levels. With a single level zHigh equals zLow, and the verticals
            // below are skipped.
            foreach (double z in zs) { zLow = Math.Min(zLow, z); zHigh = Math.Max(zHigh, z); }

            // Verticals are drawn only between at least two distinct levels, at every X/Y
            // crossing. A direction with no lines contributes the coordinate 0, so a grid with X
            // lines only still gets verticals at y = 0.
            if (zHigh - zLow > 1e-9)
            {
                var xs = new List<double>();  foreach (GridLine l in grid.X) xs.Add(l.Coordinate);
                var ys = new List<double>();  foreach (GridLine l in grid.Y) ys.Add(l.Coordinate);
                if (xs.Count == 0) xs.Add(0);
                if (ys.Count == 0) ys.Add(0);

                Color dash = Color.FromArgb(110, GridLineColor);
                foreach (double x in xs)
                    foreach (double y in ys)
                        d.Line(new Point3D(x, y, zLow), new Point3D(x, y, zHigh), dash, 1f, true);
            }

            // A vertical reference line through the levels, with each level labelled.
            if (grid.Z.Count > 0)
            {
                // The reference line stands at the grid's low X/Y corner, or at 0 in a direction
                // without lines, and runs over the box's Z range.
                Point3D o = new(grid.X.Count > 0 ? b.Min.X : 0,
                                grid.Y.Count > 0 ? b.Min.Y : 0, 0);
                d.Line(new Point3D(o.X, o.Y, b.Min.Z), new Point3D(o.X, o.Y, b.Max.Z),
                    GridLineColor, 1f, true);

                // Each level is labelled with its name and its height in the display length unit,
                // at the (xFrom, yFrom) corner, e.g. "L2  (Z = 3.5 m)".
                foreach (GridLine gz in grid.Z)
                    d.Text(new Point3D(xFrom, yFrom, gz.Coordinate),
                        gz.Label + "  (Z = " + DisplayUnits.Text(gz.Coordinate, UnitKind.Length) + ")",
                        GridLineColor, -6, -8, false, TextAlign.Right);
            }

            // Spacing dimensions along the plan grid: centre to centre, in the length unit.
            if (grid.ShowDimensions)
            {
                // Sorting first makes each label measure neighbouring lines even when the grid
                // lists them out of order. Example: X lines at 6, 0, 12 sort to 0, 6, 12, giving
                // the label 6 at x = 3 and the label 6 at x = 9, after conversion by
                // DisplayUnits.Out.
                List<GridLine> sx = GridSystem.SortedByCoordinate(grid.X);
                List<GridLine> sy = GridSystem.SortedByCoordinate(grid.Y);
                // Dimensions are placed on the plan level only, at the low-Y edge for X spacings
                // and at the low-X edge for Y spacings.
                double z = zs[0];
                for (int i = 0; i + 1 < sx.Count; i++)
                    d.Text(new Point3D((sx[i].Coordinate + sx[i + 1].Coordinate) / 2, yFrom, z),
                        GridSystem.FormatShort(DisplayUnits.Out(sx[i + 1].Coordinate - sx[i].Coordinate, UnitKind.Length)),
                        LabelColor, 0, 20, false, TextAlign.Center);
                for (int i = 0; i + 1 < sy.Count; i++)
                    d.Text(new Point3D(xFrom, (sy[i].Coordinate + sy[i + 1].Coordinate) / 2, z),
                        GridSystem.FormatShort(DisplayUnits.Out(sy[i + 1].Coordinate - sy[i].Coordinate, UnitKind.Length)),
                        LabelColor, -28, -8, false, TextAlign.Right);
            }
        }

        /// <summary>
        /// Draws the global X, Y and Z axes at the origin, 60 pixels long at the origin's depth,
        /// plus a fixed orientation glyph in the bottom-left corner of the viewport.
        /// </summary>
        public static void DrawAxes(DrawLayer d, Camera3D cam)
        {
            double wx = 60 * cam.WorldPerPixel(Point3D.Zero);
            Color[] colors = { AxisX, AxisY, AxisZ };
            string[] labels = { "X", "Y", "Z" };

            for (int i = 0; i < 3; i++)
            {
                d.Line(Point3D.Zero, GlobalAxis[i] * wx, colors[i], 2);
                d.Text(GlobalAxis[i] * wx, labels[i], colors[i], 3, -8, true);
            }

            // Corner glyph, fixed at the bottom left of the viewport (screen space).
            float ox = 46, oy = cam.Viewport.Height - 46, len = 30;
            // The glyph projects each global axis onto the camera's Right and Up vectors, with Up
            // negated because screen y grows downward. Example: an X axis facing the viewer's
            // right gives sx = 30 and sy = 0. An axis pointing straight along the view shrinks to
            // a point.
            for (int i = 0; i < 3; i++)
            {
                float sx = (float)Point3D.Dot(GlobalAxis[i], cam.Right) * len;
                float sy = -(float)Point3D.Dot(GlobalAxis[i], cam.Up) * len;
                d.SLine(ox, oy, ox + sx, oy + sy, colors[i], 2);
                // Labels sit 25% past each glyph tip, shifted so the text lands beside the tip
                // rather than on it.
                d.SText(ox + sx * 1.25f - 4, oy + sy * 1.25f - 8, labels[i],
                    colors[i], true, TextAlign.Left, false, false, false);
            }
        }

        /// <summary>
        /// Rigid diaphragm: joints held to one storey move as a rigid body. Each slab is drawn as its convex
        /// hull at the joints' mean height, with the master highlighted.
        /// </summary>
        public static void DrawDiaphragms(DrawLayer d, DrawingModel model)
        {
            // Groups nodes by diaphragm number; a number of zero or less means the node belongs to
            // no diaphragm and is left out.
            var groups = new Dictionary<int, List<Node>>();
            foreach (Node n in model.Nodes)
            {
                if (n.Diaphragm <= 0) continue;
                if (!groups.TryGetValue(n.Diaphragm, out List<Node>? g)) groups[n.Diaphragm] = g = new List<Node>();
                g.Add(n);
            }

            foreach (KeyValuePair<int, List<Node>> group in groups)
            {
                List<Node> nodes = group.Value;
                // Mean height and plan centroid of the group. A group only exists once a node is
                // added to it, so the divisions are never by zero.
                double z = 0, cx = 0, cy = 0;
                foreach (Node n in nodes) { z += n.Position.Z; cx += n.Position.X; cy += n.Position.Y; }
                z /= nodes.Count; cx /= nodes.Count; cy /= nodes.Count;

                // Convex hull of the footprint (drawn in its storey plane).
                List<Point3D> hull = Hull(nodes, z);
                // Two joints give a line closed back on itself, and a single joint gives no
                // outline at all.
                if (hull.Count >= 2)
                {
                    // Appending the first point closes the hull polygon for the polyline.
                    hull.Add(hull[0]);
                    d.Polyline(hull, System.Drawing.Color.FromArgb(170, DiaphragmColor), 1.5f, true, true);
                }

                // The first node flagged as master gets a circle with a cross and the label "D{n}
                // (CM)". Without a master, the plain label "D{n}" goes at the centroid.
                Node? master = nodes.Find(n => n.DiaphragmMaster);
                foreach (Node n in nodes)
                {
                    // The master is left out of the diamonds so that only its own mark shows at
                    // its position.
                    if (ReferenceEquals(n, master)) continue;
                    d.Marker(n.Position, MarkerShape.Diamond, 7, System.Drawing.Color.FromArgb(170, DiaphragmColor), 1.2f);
                }
                if (master is not null)
                {
                    d.Marker(master.Position, MarkerShape.Circle, 16f, DiaphragmColor, 2f);
                    d.Marker(master.Position, MarkerShape.Cross, 16f, DiaphragmColor, 1.5f);
                    d.Text(master.Position, $"D{group.Key} (CM)",
                        DiaphragmColor, 10, -20, true, TextAlign.Left, true);
                }
                else d.Text(new Point3D(cx, cy, z), "D" + group.Key, DiaphragmColor, 0, -6, true, TextAlign.Center, true);
            }
        }

        /// <summary>Convex hull (monotone chain) of the joints, at a storey height.</summary>
        private static List<Point3D> Hull(List<Node> nodes, double z)
        {
            // Every joint is flattened onto the storey height z, so only X and Y decide the hull.
            var pts = new List<Point3D>();
            foreach (Node n in nodes) pts.Add(new Point3D(n.Position.X, n.Position.Y, z));
            // Sorting by X and then by Y is the order the monotone chain needs.
            pts.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            // Fewer than three points cannot enclose anything and are returned as sorted.
            if (pts.Count < 3) return pts;

            var hull = new List<Point3D>();
            Func<Point3D, Point3D, Point3D, double> cross =
                (o, a, b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
            // Pass 0 walks left to right to build the lower chain, and pass 1 walks right to left
            // to build the upper chain. A point is popped while the last turn is not strictly
            // counter-clockwise (cross ≤ 1e-12), which also drops collinear points.
            for (int pass = 0; pass < 2; pass++)
            {
                // start keeps pass 1 from popping the points pass 0 already settled.
                int start = hull.Count;
                for (int i = 0; i < pts.Count; i++)
                {
                    Point3D p = pass == 0 ? pts[i] : pts[pts.Count - 1 - i];
                    while (hull.Count >= start + 2 && cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 1e-12)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                // Each chain's last point is the first point of the next chain, so it is dropped.
                // Example: the square (0,0),(1,0),(0,1),(1,1) sorts to (0,0),(0,1),(1,0),(1,1),
                // and the two passes leave (0,0),(1,0),(1,1),(0,1), counter-clockwise.
                hull.RemoveAt(hull.Count - 1);
            }
            return hull;
        }

        /// <summary>
        /// Diaphragms are drawn first. Each member then gets its line or extruded profile, its
        /// rigid end zones, releases, local axes, loads, label and curve handles. Each node follows
        /// with its marker, connection rings, id, support, springs and loads.
        /// </summary>
        public static void DrawModel(DrawLayer d, Camera3D cam, DrawingModel model,
            ISet<IModelItem>? selection, IModelItem? hover, RenderOptions opt)
        {
            // Drawn first so the members and nodes come out over the diaphragm outlines.
            DrawDiaphragms(d, model);

            // Nodes connected inside members, marked with a ring.
            var joined = new HashSet<Node>();
            foreach (NodeOnMember nom in model.InsideConnections()) joined.Add(nom.Node);
            // Nodes lying on members without being connected, marked with a red ring.
            var unbacked = new HashSet<Node>();
            foreach (NodeOnMember nom in model.UnconnectedNodesOnMembers()) unbacked.Add(nom.Node);

            // Built on first use.
            Dictionary<int, AreaElement>? areaById = null;

            foreach (Entity e in model.Entities)
            {
                // Only members are taken from the entity list here; nodes are drawn in the loop
                // below, and areas are drawn in DrawAreas.
                if (e is not Member m || IsHidden(m)) continue;

                bool sel = selection is not null && selection.Contains(m);
                bool hov = !sel && hover is not null && ReferenceEquals(hover, m);
                // Colour order: selected, hovered, curve, truss, and otherwise the plain line
                // colour.
                Color color = sel ? SelectColor
                    : hov ? HoverColor
                    : m is CurveMember ? CurveColor
                    : m.Kind == LineElementKind.Truss ? TrussColor
                    : LineColor;

                // A generated stud of a wall: drawn in the stud colour and
                // highlighted together with its wall.
                if (m.IsGenerated)
                {
                    // The area lookup by id is built only when the first generated member turns
                    // up, so a model without studs never builds it.
                    if (areaById is null)
                    {
                        areaById = new Dictionary<int, AreaElement>();
                        foreach (AreaElement a in model.Areas()) areaById[a.Id] = a;
                    }
                    // A stud whose host area is not found keeps the stud colour and is never
                    // highlighted.
                    areaById.TryGetValue(m.HostAreaId, out AreaElement? wall);
                    bool wallSel = wall is not null && selection is not null && selection.Contains(wall);
                    bool wallHov = wall is not null && hover is not null && ReferenceEquals(hover, wall);
                    // A wall's auto-generated studs are annotation, not physical
                    // members; the wall itself is the thing meant to be selected,
                    // and highlighting its studs too would read as two members.
                    sel = false; hov = false;
                    color = wallSel ? SelectColor : wallHov ? HoverColor : StudColor;
                }

                // A line element is sampled as just its two ends; any other member in 48 segments.
                List<Point3D> poly = m.Sample(m is LineElement ? 1 : 48);

                Section? sec = model.GetSection(m.SectionId);
                // With ShowExtruded off or no section found, nothing is extruded. DrawExtruded
                // also returns false for shapes it keeps as lines, which leaves the plain line
                // below. When highlighted, the profile takes the highlight colour; otherwise it
                // takes its material colour.
                bool extruded = opt.ShowExtruded && sec is not null && DrawExtruded(d, model, m, sec,
                    sel || hov ? color : MaterialColor(model, sec));

                if (extruded)
                {
                    // The profile shows its real cross-section; keep the axis as
                    // a thin translucent line so the member is still findable.
                    d.Polyline(poly, Color.FromArgb(130, color), 1f, true, sel || hov);
                }
                else
                {
                    d.Polyline(poly, color, sel ? 3 : 2, false);
                }
                // Selection halo drawn top-most so it reads through a fill.
                if (sel || hov) d.Polyline(poly, color, sel ? 3 : 2, false, true);

                // Rigid zones at the ends: the offset in grey, its rigid part in orange.
                if (m.EndOffsetI > 0 || m.EndOffsetJ > 0)
                {
                    // len is floored at 1e-12 so a zero-length member cannot divide by zero.
                    double len = Math.Max(1e-12, m.Length);
                    double k = m.RigidZoneFactor;
                    Color rigid = Color.FromArgb(235, 140, 30);
                    Color here = Color.FromArgb(150, 150, 150);
                    // Grey spans the offset as a fraction of the length, capped at a half. Orange
                    // spans RigidZoneFactor times the offset, capped at 0.45. Example: length 6,
                    // offset 0.3 and factor 0.5 give grey to fraction 0.05 and orange to 0.025.
                    if (m.EndOffsetI > 0)
                    {
                        d.Line(m.N1.Position, m.PointAtFraction(Math.Min(0.5, m.EndOffsetI / len)), here, 4);
                        if (k > 0) d.Line(m.N1.Position,
                            m.PointAtFraction(Math.Min(0.45, k * m.EndOffsetI / len)), rigid, 6);
                    }
                    if (m.EndOffsetJ > 0)
                    {
                        // The same marks at the J end, measured back from fraction 1.
                        d.Line(m.N2.Position, m.PointAtFraction(1 - Math.Min(0.5, m.EndOffsetJ / len)), here, 4);
                        if (k > 0) d.Line(m.N2.Position,
                            m.PointAtFraction(1 - Math.Min(0.45, k * m.EndOffsetJ / len)), rigid, 6);
                    }
                }

                // The pixel size at mid-span scales the release marks and the local axes of this
                // member.
                double wpp = cam.WorldPerPixel(m.PointAtFraction(0.5));
                // Release marks take the selection colour only when the member is selected; a
                // hovered member keeps them in the node colour.
                DrawReleases(d, m, wpp, sel ? SelectColor : NodeColor);

                // A selected member always shows its local axes, even with the option off.
                if (opt.ShowLocalAxes || sel) DrawLocalAxes(d, cam, m, wpp);
                if (opt.LoadsOnScreen) DrawMemberLoads(d, cam, m);

                // The member label, placed mid-span: its number (opt-in), the
                // chosen property, the section and the material.
                var labelParts = new List<string>();
                // The label is built from parts in a fixed order: id, chosen property, section
                // name, material name.
                if (opt.ShowEntityIds) labelParts.Add(m.Id.ToString());

                // The labels dialog: one chosen property, with what it means in words.
                string? propText = opt.MemberPropertyLabel is not null
                    ? MemberPropertyText(model, m, opt.MemberPropertyLabel) : null;
                if (propText is not null) labelParts.Add(propText);

                // The section name is skipped when the chosen property is already the section, so
                // it never appears twice.
                if (opt.ShowSectionNames && sec is not null && opt.MemberPropertyLabel != "SectionId")
                    labelParts.Add(sec.Name);
                if (opt.ShowMaterialNames && sec is not null)
                {
                    Materials.Material? mat = model.GetMaterial(sec.MaterialId);
                    if (mat is not null) labelParts.Add(mat.Name);
                }
                if (labelParts.Count > 0)
                {
                    // Parts are joined by a spaced middle dot, e.g. "12  ·  Auto → beam  ·
                    // (section)  ·  (material)".
                    string label = string.Join("  \u00b7  ", labelParts);
                    // The bare number wears the entity colour; anything else wears
                    // the section colour.
                    Color labelCol = opt.ShowEntityIds && labelParts.Count == 1
                        ? EntityLabelColor
                        : SectionLabelColor;
                    // The label is placed at mid-span, offset 6 pixels right and 4 down.
                    d.Text(m.PointAtFraction(0.5), label, labelCol, 6, 4);
                }

                // Curve handles while the curve is selected.
                if (sel && m is CurveMember cm)
                {
                    // Handles show only while the curve member is selected, so they can be picked
                    // and dragged.
                    foreach (Point3D h in cm.Handles)
                        d.Marker(h, MarkerShape.FilledSquare, 8, HandleColor, 1.5f);
                }
            }

            foreach (Node n in model.Nodes)
            {
                // A hidden node draws nothing at all, not even its support, springs or loads.
                if (IsHidden(n)) continue;

                bool sel = selection is not null && selection.Contains(n);
                bool hov = !sel && hover is not null && ReferenceEquals(hover, n);
                Color color = sel ? SelectColor : hov ? HoverColor : NodeColor;

                // Selected or hovered nodes grow from 6 to 8 pixels.
                d.Marker(n.Position, MarkerShape.FilledSquare, sel || hov ? 8 : 6, color, 1.5f);
                if (joined.Contains(n)) d.Marker(n.Position, MarkerShape.Ring, 12f, color, 1.5f);
                // A node can carry both rings; the red ring is wider, so it stays visible around
                // the ring for an inside connection.
                if (unbacked.Contains(n)) d.Marker(n.Position, MarkerShape.Ring, 14f, Color.FromArgb(255, 70, 70), 2f);

                if (opt.ShowNodeIds) d.Text(n.Position, n.Id.ToString(), LabelColor, 6, -16);

                // Supports, springs and loads are sized at the node's own pixel scale.
                double wppN = cam.WorldPerPixel(n.Position);
                if (n.HasSupport) DrawSupport(d, n, wppN);
                if (n.HasSpring) DrawSprings(d, n, wppN);
                // Nodal loads are drawn only with loads on screen and only when the node has one.
                if (opt.LoadsOnScreen && n.HasLoad) DrawNodalLoad(d, cam, n, wppN);
            }
        }

        /// <summary>Walls, floors and openings: shaded areas with their outlines,
        /// labels and loads, and optionally the analysis mesh.</summary>
        public static void DrawAreas(DrawLayer d, Camera3D cam, DrawingModel model,
            ISet<IModelItem>? selection, IModelItem? hover, RenderOptions opt,
            ShellMesh? mesh)
        {
            // Each wall's openings, built once for the frame.
            Dictionary<AreaElement, List<OpeningElement>> byArea =
                model.OpeningsByArea(null!);

            // Openings first, so a wall drawn over one still shows what is cut out.
            foreach (OpeningElement op in model.Openings())
            {
                // Hidden openings draw neither outline nor label.
                if (IsHidden(op)) continue;

                bool sel = selection is not null && selection.Contains(op);
                bool hov = !sel && hover is not null && ReferenceEquals(hover, op);
                Color col = sel ? SelectColor : hov ? HoverColor : OpeningColor;

                Point3D[] corners = op.Corners;
                // Highlighted outlines are drawn on top at width 2, and plain ones as ordinary 1.5
                // pixel lines.
                for (int i = 0; i < corners.Length; i++)
                {
                    if (sel || hov)
                        d.TopLine(corners[i], corners[(i + 1) % corners.Length], col, 2);
                    else
                        d.Line(corners[i], corners[(i + 1) % corners.Length], col, 1.5f);
                }
                Point3D c = op.Centre;
                // Spokes from the centre to each corner mark the opening as a cut-out, even where
                // no wall is drawn over it.
                foreach (Point3D k in corners) d.Line(c, k, Color.FromArgb(150, col));
                // An opening is filled, faintly at alpha 45, only while selected or hovered.
                if (sel || hov)
                    foreach (Point3D[] tri in op.Triangles(null)) d.Triangle(tri[0], tri[1], tri[2], Color.FromArgb(45, col));
                // Openings are labelled "O" plus their id, to tell them apart from areas.
                if (opt.ShowEntityIds) d.Text(c, "O" + op.Id.ToString(), EntityLabelColor, 6, 4);
            }

            foreach (AreaElement a in model.Areas())
            {
                if (IsHidden(a)) continue;

                bool sel = selection is not null && selection.Contains(a);
                bool hov = !sel && hover is not null && ReferenceEquals(hover, a);
                Color col = sel ? SelectColor : hov ? HoverColor : AreaColor;

                Point3D[] c = a.Corners;
                // The fill is more opaque when selected (90) or hovered (75) than at rest (55).
                var fillColor = Color.FromArgb(sel ? 90 : hov ? 75 : 55, col);

                List<OpeningElement>? holes;
                // An area with no openings leaves holes null and is triangulated whole.
                byArea.TryGetValue(a, out holes);
                // The areas are filled from the triangles that Triangles returns, with the area's
                // openings passed as holes.
                foreach (Point3D[] tri in a.Triangles(holes)) d.Triangle(tri[0], tri[1], tri[2], fillColor);

                for (int i = 0; i < c.Length; i++)
                {
                    if (sel || hov)
                        d.TopLine(c[i], c[(i + 1) % c.Length], col, 2);
                    else
                        d.Line(c[i], c[(i + 1) % c.Length], col, 1.5f);
                }

                Point3D centre = a.Centre;
                double wppA = cam.WorldPerPixel(centre);
                // Areas are labelled "A" plus their id; the thickness label sits 14 pixels below
                // it.
                if (opt.ShowEntityIds) d.Text(centre, "A" + a.Id.ToString(), EntityLabelColor, 6, 4);

                if (opt.ShowSectionNames)
                    d.Text(centre, "t = " + DisplayUnits.Text(a.Thickness, UnitKind.Length), SectionLabelColor, 6, 18);

                if (opt.ShowLocalAxes || sel)
                {
                    Frame3 f = a.LocalAxes;
                    // The local axes are drawn 30 pixels long at the area centre, on top.
                    double len = 30 * wppA;
                    d.TopLine(centre, centre + f.Ex * len, AxisX, 2);
                    d.TopLine(centre, centre + f.Ey * len, AxisY, 2);
                    d.TopLine(centre, centre + f.Ez * len, AxisZ, 2);
                    d.Text(centre + f.Ex * len, "x", AxisX, 2, -8);
                    d.Text(centre + f.Ey * len, "y", AxisY, 2, -8);
                    d.Text(centre + f.Ez * len, "z", AxisZ, 2, -8);
                }

                // Applied pressure and global area load of the active load case.
                if (opt.LoadsOnScreen && a.HasLoad)
                {
                    // Only the load of the active load case is shown.
                    AreaLoad load = a.LoadOf(model.ActiveLoadCaseId);
                    // The drawn direction is the global load plus the pressure along local z.
                    // Example: pressure 2 with Ez = (0,0,1) and no global load gives (0,0,2), so
                    // the arrows point along +Z and end on the surface.
                    Point3D vert = load.Global + a.LocalAxes.Ez * load.Pressure;
                    // A zero total draws neither arrows nor label.
                    if (vert.Length > 0)
                    {
                        Point3D dir = vert.Normalized();
                        // Arrow tails are 34 pixels long at the area centre.
                        double tail = 34 * wppA;
                        Arrow(d, cam, centre - dir * tail, centre, DistLoadColor, 1.5f);

                        foreach (Point3D p in c)
                        {
                            // Extra arrows stand 55% of the way from the centre to each corner, so
                            // the load reads as spread over the area.
                            Point3D q = Point3D.Lerp(centre, p, 0.55);
                            Arrow(d, cam, q - dir * tail, q, DistLoadColor, 1f);
                        }

                        var loadLines = new List<string>();
                        // The label lists the pressure and the global part, joined by " + " when
                        // both are present.
                        if (load.Pressure != 0)
                            loadLines.Add("p " + DisplayUnits.Text(load.Pressure, UnitKind.Stress));
                        if (load.Global.Length > 0)
                            loadLines.Add(LoadText(load.Global, UnitKind.Stress) + " "
                                + DisplayUnits.Sym(UnitKind.Stress));
                        d.Text(centre - dir * tail, string.Join(" + ", loadLines), DistLoadColor, 6, -16);
                    }
                }
            }

            // The analysis mesh (opt-in), drawn after the areas so it shows over them.
            if (opt.ShowMesh && mesh is not null)
            {
                // The mesh is drawn undisplaced, with no displacement vector and scale 0.
                DrawMesh(d, mesh, MeshColor, null, 0);
                DrawMemberTies(d, model, mesh);
            }
        }

        /// <summary>Mark the mesh nodes standing on a beam or column.</summary>
        /// <remarks>
        /// Those are the nodes that will share degrees of freedom with the member —
        /// the change a tie makes to the analysis, which the mesh alone cannot show.
        /// Each member only tests the mesh nodes inside its inflated bounding box.
        /// </remarks>
        private static void DrawMemberTies(DrawLayer d, DrawingModel model, ShellMesh mesh)
        {
            // Mesh nodes within the model's geometry tolerance of a member's axis count as tied.
            double tol = model.GeometryTolerance;
            int modelNodes = model.Nodes.Count;

            // Only mesh node indices at or above the model's node count are collected; the set
            // collapses nodes shared by several quads.
            var connected = new HashSet<int>();
            foreach (MeshQuad q in mesh.Quads)
                foreach (int n in q.Nodes)
                    if (n >= modelNodes) connected.Add(n);
            // Without such nodes there is nothing to mark.
            if (connected.Count == 0) return;

            Color tie = Color.FromArgb(255, 190, 60);
            foreach (Member m in model.Members())
            {
                // Only straight line elements that are not trusses are tested.
                if (!(m is LineElement) || m.Kind == LineElementKind.Truss) continue;
                Point3D p = m.N1.Position;
                Point3D q = m.N2.Position;
                // The inflated box rejects far nodes cheaply; only nodes inside it pay for the
                // exact distance to the segment.
                Box3D band = m.Bounds.Inflate(tol);

                foreach (int n in connected)
                {
                    Point3D pos = mesh.Positions[n];
                    if (pos.X < band.Min.X || pos.X > band.Max.X || pos.Y < band.Min.Y
                        || pos.Y > band.Max.Y || pos.Z < band.Min.Z || pos.Z > band.Max.Z)
                        continue;
                    if (GeoMath3.DistanceToSegment(pos, p, q) <= tol)
                        d.Marker(pos, MarkerShape.FilledCircle, 5f, tie, 1.5f);
                }
            }
        }

        /// <summary>Draw a shell mesh's quads as their edges, optionally displaced.</summary>
        public static void DrawMesh(DrawLayer d, ShellMesh mesh, Color c, double[]? u, double scale)
        {
            // The quads are flattened to node index arrays so the general overload below can draw
            // them.
            var quads = new List<int[]>(mesh.Quads.Count);
            foreach (MeshQuad q in mesh.Quads) quads.Add(q.Nodes);
            DrawMesh(d, mesh.Positions, quads, c, u, scale);
        }

        /// <summary>
        /// Draw a quad mesh as its edges, once per edge, however many
        /// elements share it.
        /// </summary>
        public static void DrawMesh(DrawLayer d, IReadOnlyList<Point3D> pos,
            IEnumerable<int[]> quads, Color c, double[]? u = null, double scale = 0,
            float width = 1f)
        {
            // Holds one key per edge already drawn.
            var drawn = new HashSet<long>();
            foreach (int[] q in quads)
            {
                for (int i = 0; i < 4; i++)
                {
                    int a = q[i], b = q[(i + 1) % 4];
                    // The smaller index goes in the high 32 bits and the larger one in the low
                    // bits, so both directions of an edge give one key. Example: the edges 3→7 and
                    // 7→3 both give (3 << 32) | 7. The cast to uint keeps b from spilling into the
                    // high bits.
                    long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                    if (!drawn.Add(key)) continue;

                    // Each new edge is drawn once, with both ends moved by the displacement field
                    // when one is given.
                    d.Line(Displaced(pos, u, scale, a), Displaced(pos, u, scale, b), c, width);
                }
            }
        }

        /// <summary>
        /// u holds six values per node, of which only the first three (translations) are used; the
        /// rotations are ignored. Example: node 2 reads u[12], u[13] and u[14], and scale 100 turns
        /// a 0.002 displacement into 0.2.
        /// </summary>
        public static Point3D Displaced(IReadOnlyList<Point3D> pos, double[]? u, double scale, int i)
            => u is null ? pos[i]
                : pos[i] + new Point3D(u[i * 6], u[i * 6 + 1], u[i * 6 + 2]) * scale;

        /// <summary>Fill colour of a section by its material type, with a default
        /// when the material is missing.</summary>
        private static Color MaterialColor(DrawingModel model, Section sec)
        {
            // A missing material falls back to a neutral grey.
            Materials.Material? mat = model.GetMaterial(sec.MaterialId);
            if (mat is null) return Color.FromArgb(150, 160, 175);
            switch (mat.Type)
            {
                case Materials.MaterialType.Timber: return Color.FromArgb(190, 145, 95);
                case Materials.MaterialType.Aluminum: return Color.FromArgb(185, 195, 205);
                case Materials.MaterialType.Concrete:
                    return Color.FromArgb(160, 160, 155);
                // Any type not listed here shares this default colour.
                default: return Color.FromArgb(120, 150, 190);
            }
        }

        /// <summary>
        /// Darkens a colour by how far its face turns from a fixed light, keeping the alpha. The
        /// absolute value lights both sides of a face alike. The factor runs from 0.55 (face
        /// edge-on to the light) to 1.0 (facing it), so a channel of 200 ranges from 110 to 200.
        /// </summary>
        public static Color Shade(Color c, Point3D normal)
        {
            // A normal that cannot be normalised falls back to +Z, so degenerate faces still get a
            // colour.
            Point3D n = normal.Normalized(Point3D.UnitZ);
            Point3D light = new(0.35, -0.5, 0.8);
            light = light.Normalized();
            double d = Math.Abs(Point3D.Dot(n, light));
            double f = 0.55 + 0.45 * d;
            return Color.FromArgb(c.A, (int)(c.R * f), (int)(c.G * f), (int)(c.B * f));
        }

        /// <summary>
        /// Extrudes the section profile along the member as shaded quads, with a faint outline at
        /// both ends. It returns false, drawing nothing, when the shape stays a line or when a
        /// station lacks a section, an outline or valid properties. Every station is built before
        /// the first quad is drawn, so a false result never leaves a half-drawn member.
        /// </summary>
        private static bool DrawExtruded(DrawLayer d, DrawingModel model, Member m,
            Section sec, Color color)
        {
            // This shape is only extruded when tapered, cold-formed or built up;
            // otherwise the member stays a line.
            if (sec.Shape == SectionShape.General && !sec.IsTapered
                && !IsColdFormed(sec) && !sec.IsBuiltUp) return false;

            // A line element is exactly straight: one slice. A curve is sampled
            // finely enough that the tube does not show the polyline around it.
            int steps = m is LineElement ? (sec.IsTapered ? 8 : 1) : 32;

            var slices = new List<List<Point3D[]>>();
            for (int i = 0; i <= steps; i++)
            {
                // t is a fraction of the length. ParamAtFraction turns it into the member's own
                // parameter for the frame and the point.
                double t = i / (double)steps;
                double param = m.ParamAtFraction(t);

                // A tapered section is looked up again at every station; a missing one aborts the
                // whole extrusion.
                Section? secAt = sec.IsTapered ? model.SectionAt(m, t) : sec;
                if (secAt is null) return false;

                Frame3 fr = m.LocalAxesAt(param);
                Point3D centre = m.PointAt(param);

                var polys = new List<Point3D[]>();

                // A general, not built-up section reaches this point only when tapered or
                // cold-formed. Its outline comes from ColdFormedSection, centred on bt and ht
                // rather than on the centroid.
                if (secAt.Shape == SectionShape.General && !secAt.IsBuiltUp)
                {
                    PointD[]? cffOutline = ColdFormedSection.OutlineOf(secAt, out _, out _, out double bt, out double ht);
                    // Without an outline the member falls back to a line.
                    if (cffOutline is null) return false;
                    polys.Add(To3D(cffOutline, bt, ht, fr, centre));
                    slices.Add(polys);
                    continue;
                }

                SectionProperties props = secAt.GeometricProperties;
                // A section whose geometric properties report an error is not extruded.
                if (props.Error is not null) return false;

                SectionOutline outline = secAt.Outline();
                foreach (PointD[] poly in outline.Polygons)
                    polys.Add(To3D(poly, props.Cx, props.Cy, fr, centre));

                // Circular parts of the outline become 20-sided polygons so they can be skinned
                // like any other polygon.
                foreach (var (c, r, _) in outline.Circles)
                {
                    const int n = 20;
                    var p = new PointD[n];
                    for (int j = 0; j < n; j++)
                    {
                        double a = 2 * Math.PI * j / n;
                        p[j] = new PointD(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));
                    }
                    polys.Add(To3D(p, props.Cx, props.Cy, fr, centre));
                }
                slices.Add(polys);
            }

            // The skin joins each pair of neighbouring stations, polygon by polygon in the same
            // order.
            for (int si = 0; si < steps; si++)
            {
                List<Point3D[]> a = slices[si];
                List<Point3D[]> b = slices[si + 1];
                for (int p = 0; p < a.Count && p < b.Count; p++)
                {
                    Point3D[] pa = a[p], pb = b[p];
                    // Polygons whose vertex counts differ between stations cannot be paired point
                    // to point and are skipped.
                    if (pa.Length != pb.Length) continue;
                    for (int k = 0; k < pa.Length; k++)
                    {
                        int k2 = (k + 1) % pa.Length;
                        // The normal is the cross product of a profile edge and the step along the
                        // member, and it drives the shading of that quad.
                        Point3D normal = Point3D.Cross(pa[k2] - pa[k], pb[k] - pa[k]);
                        d.Quad(pa[k], pa[k2], pb[k2], pb[k], Shade(color, normal));
                    }
                }
            }

            // A faint profile edge at both ends.
            foreach (int idx in new[] { 0, steps })
            {
                // The outlines at the first and last stations mark the member's ends.
                foreach (Point3D[] poly in slices[idx])
                {
                    for (int k = 0; k < poly.Length; k++)
                        d.Line(poly[k], poly[(k + 1) % poly.Length],
                            Color.FromArgb(200, 20, 22, 26));
                }
            }
            return true;
        }

        private static bool IsColdFormed(Section s)
            => ColdFormedSection.OutlineOf(s, out _, out _, out _, out _) is not null;

        /// <summary>Profile outline (section coordinates, about centroid)
        /// placed in the member frame at a station.</summary>
        private static Point3D[] To3D(PointD[] poly, double cx, double cy, Frame3 fr, Point3D centre)
        {
            // Maps section coordinates about (cx, cy) into the member frame: v goes along local y
            // and u along minus local z. Example: u = 0.1, v = 0 lands at centre − 0.1·Ez.
            var o = new Point3D[poly.Length];
            for (int i = 0; i < poly.Length; i++)
            {
                double u = poly[i].X - cx, v = poly[i].Y - cy;
                // Section (u,v) → member-local (y,z) → global through the frame.
                o[i] = centre + fr.Ey * v - fr.Ez * u;
            }
            return o;
        }

        /// <summary>
        /// The axes are taken at mid-span and drawn 26 pixels long, on top, labelled x, y and z.
        /// </summary>
        private static void DrawLocalAxes(DrawLayer d, Camera3D cam, Member m, double wpp)
        {
            Frame3 f = m.LocalAxesAt(m.ParamAtFraction(0.5));
            Point3D o = m.PointAtFraction(0.5);
            double len = 26 * wpp;
            d.TopLine(o, o + f.Ex * len, AxisX, 2);
            d.TopLine(o, o + f.Ey * len, AxisY, 2);
            d.TopLine(o, o + f.Ez * len, AxisZ, 2);
            d.Text(o + f.Ex * len, "x", AxisX, 2, -8);
            d.Text(o + f.Ey * len, "y", AxisY, 2, -8);
            d.Text(o + f.Ez * len, "z", AxisZ, 2, -8);
        }

        /// <summary>Hinge / partial-fixity marks near each releasing end.</summary>
        private static void DrawReleases(DrawLayer d, Member m, double wpp, Color c)
        {
            // Each end is checked separately; an end with neither a release nor a spring draws
            // nothing.
            for (int end = 0; end < 2; end++)
            {
                bool[] rel = end == 0 ? m.ReleaseI : m.ReleaseJ;
                double[] spr = end == 0 ? m.SpringI : m.SpringJ;
                bool any = false, spring = false;
                string tag = "";
                string[] names = { "N", "Vy", "Vz", "T", "My", "Mz" };
                bool fullHinge = false;
                for (int k = 0; k < 6; k++)
                {
                    // A release wins over a spring on the same direction, so each direction adds
                    // at most one tag: its name when released, or "k" plus its name when sprung.
                    // Example: released My and Mz with a spring on T give "kT My Mz".
                    if (rel[k]) { any = fullHinge = true; tag += (tag.Length > 0 ? " " : "") + names[k]; }
                    else if (spr[k] > 0) { any = spring = true; tag += (tag.Length > 0 ? " " : "") + "k" + names[k]; }
                }
                if (!any) continue;
                // Any release at the end turns the marker into a filled circle, even when springs
                // are present too.
                if (fullHinge) spring = false;

                // The mark sits 12 pixels in from the end, or a fifth of the length on a short
                // member. Example: length 5 at 0.01 world units per pixel gives min(0.12, 1) / 5 =
                // 0.024 of the length.
                double s = Math.Min(12 * wpp, m.Length * 0.2) / Math.Max(m.Length, 1e-12);
                Point3D p = m.PointAtFraction(end == 0 ? s : 1 - s);
                // Open circle = partial fixity (springs only), filled circle = release.
                d.Marker(p, spring ? MarkerShape.Circle : MarkerShape.FilledCircle,
                    9, c, 1.5f);
                // A pure bending pin (My and Mz released, nothing else) shows only its marker,
                // without text.
                bool bendingPin = rel[4] && rel[5] && !rel[0] && !rel[1] && !rel[2] && !rel[3];
                if (!bendingPin)
                    d.Text(p, tag, LabelColor, 8, 4);
            }
        }

        /// <summary>Boundary condition marker. A fully fixed joint is a box below the
        /// node; a joint fixed in all translations a pyramid below it. Otherwise each
        /// held direction is drawn on its own: a pin along each held translation and a
        /// small square along each held rotation, so the mark says which directions
        /// are actually held.</summary>
        private static void DrawSupport(DrawLayer d, Node n, double wpp)
        {
            // Sizes are in units of r, which is 14 pixels at the node.
            Point3D p = n.Position;
            double r = 14 * wpp;
            bool[] f = n.Fix;
            bool trans = f[0] && f[1] && f[2];
            bool rot = f[3] && f[4] && f[5];
            Color c = SupportColor;

            // Fixed in all six directions: a wireframe box whose top face touches the node. The
            // per-direction marks are skipped.
            if (trans && rot)
            {
                // Fully fixed joint: a box below the node.
                Point3D top = p - Point3D.UnitZ * r;
                // The three low bits of i pick the sign along X, Y and Z, so the eight corners
                // span 1.2r across and 2r deep, centred r below the node.
                var bx = new Point3D[8];
                for (int i = 0; i < 8; i++)
                    bx[i] = top + new Point3D(
                        ((i & 1) == 0 ? -1 : 1) * r * 0.6,
                        ((i & 2) == 0 ? -1 : 1) * r * 0.6,
                        ((i & 4) == 0 ? -1 : 1) * r);
                int[,] edges =
                {
                    {0,1},{1,3},{3,2},{2,0}, {4,5},{5,7},{7,6},{6,4}, {0,4},{1,5},{2,6},{3,7}
                };
                for (int e = 0; e < 12; e++)
                    d.Line(bx[edges[e, 0]], bx[edges[e, 1]], c, 1.5f);
            }
            else
            {
                // All translations held: a pyramid with its apex at the node and a 1.4r square
                // base, 1.5r below it. Held rotations are still drawn after it.
                if (trans)
                {
                    // A pyramid under the node for a translationally fixed joint.
                    double w = 1.5 * r;
                    var tri = new Point3D[4];
                    for (int i = 0; i < 4; i++)
                        tri[i] = p + new Point3D(
                            (i == 0 || i == 3 ? -1 : 1) * r * 0.7,
                            (i < 2 ? -1 : 1) * r * 0.7, -w);
                    for (int i = 0; i < 4; i++)
                    {
                        d.Line(p, tri[i], c, 1.5f);
                        d.Line(tri[i], tri[(i + 1) % 4], c, 1.5f);
                    }
                }
                const float sw = 1.5f;

                // Each held direction at its own global axis, so the drawing says
                // which directions are held.
                for (int pin = 0; pin < 3; pin++)
                {
                    Point3D axis = GlobalAxis[pin];
                    Point3D side = GlobalAxis[(pin + 1) % 3];
                    Point3D side2 = GlobalAxis[(pin + 2) % 3];

                    // A held translation gets a pin only when the pyramid is not already drawn.
                    // The pin runs 1.3r along the negative axis and ends in a cross of the two
                    // other axes.
                    if (f[pin] && !trans)
                    {
                        // A held translation: a stem with a cross at its end.
                        Point3D pinC = p - axis * (1.3 * r);
                        d.Line(p, pinC, c, sw);
                        d.Line(pinC - side * (0.6 * r), pinC + side * (0.6 * r), c, sw);
                        d.Line(pinC - side2 * (0.6 * r), pinC + side2 * (0.6 * r), c, sw);
                    }

                    // A held rotation is a square 0.7r wide, 0.9r along the positive axis, linked
                    // to the node.
                    if (f[pin + 3])
                    {
                        // A held rotation: a small square along the axis.
                        Point3D bk = p + axis * (0.9 * r);
                        double hk = 0.35 * r;
                        var box = new[]
                        {
                            bk - side * hk - side2 * hk, bk + side * hk - side2 * hk,
                            bk + side * hk + side2 * hk, bk - side * hk + side2 * hk
                        };
                        for (int i = 0; i < 4; i++)
                            d.Line(box[i], box[(i + 1) % 4], c, sw);
                        d.Line(p, bk, c);
                    }
                }
            }
        }

        /// <summary>Elastic springs, one per nonzero stiffness on a free direction:
        /// a coil along the global axis for a translation, a circle for a rotation.</summary>
        private static void DrawSprings(DrawLayer d, Node n, double wpp)
        {
            // Springs are sized from r, 14 pixels at the node.
            Point3D p = n.Position;
            double r = 14 * wpp;
            for (int i = 0; i < 6; i++)
            {
                // A direction that is fixed, or has no positive stiffness, gets no spring.
                if (n.Spring[i] <= 0 || n.Fix[i]) continue;
                Point3D axis = GlobalAxis[i % 3];
                Point3D side = GlobalAxis[(i % 3 + 1) % 3];
                if (i < 3)
                {
                    // Translational spring: a zigzag coil along the axis.
                    Point3D prev = p;
                    for (int k = 1; k <= 6; k++)
                    {
                        // Six segments step 0.3r each along the negative axis, alternating 0.35r
                        // to either side. The last point comes back onto the axis at 1.8r.
                        Point3D next = p - axis * (k * 0.3 * r) + side * ((k % 2 == 0 ? 1 : -1) * (k == 6 ? 0 : 0.35 * r));
                        d.Line(prev, next, SupportColor, 1.5f);
                        prev = next;
                    }
                    // A base bar 1.2r wide ends the coil.
                    d.Line(prev - side * (0.6 * r), prev + side * (0.6 * r), SupportColor, 1.5f);
                }
                else
                {
                    // Rotational spring: a circle with a label.
                    d.Marker(p + axis * (0.9 * r), MarkerShape.Circle, 9, SupportColor, 1.5f);
                    d.Text(p + axis * (0.9 * r), "kθ", SupportColor, 6, -6);
                }
            }
        }

        /// <summary>
        /// Draws a shaft from a to b with a head at b, sized 9 pixels at b. The head lies across
        /// the view so it faces the camera. When the view looks straight along the shaft, any
        /// perpendicular is used instead. A zero-length arrow draws only its shaft.
        /// </summary>
        public static void Arrow(DrawLayer d, Camera3D cam, Point3D a, Point3D b,
            Color c, float width = 1.5f, bool top = false, bool doubleHead = false)
        {
            if (top) d.TopLine(a, b, c, width); else d.Line(a, b, c, width);
            Point3D dir = (b - a).Normalized(Point3D.Zero);
            if (dir == Point3D.Zero) return;

            double head = 9 * cam.WorldPerPixel(b);
            Point3D side = Point3D.Cross(dir, cam.Forward).Normalized(Point3D.Zero);
            if (side == Point3D.Zero) side = dir.AnyPerpendicular();

            int heads = doubleHead ? 2 : 1;
            for (int k = 0; k < heads; k++)
            {
                // The second head of a double arrow sits 0.9 head lengths behind the tip.
                Point3D tip = b - dir * (k * head * 0.9);
                Point3D w1 = tip - dir * head + side * (head * 0.4);
                Point3D w2 = tip - dir * head - side * (head * 0.4);
                if (top) { d.TopLine(tip, w1, c, width); d.TopLine(tip, w2, c, width); }
                else { d.Line(tip, w1, c, width); d.Line(tip, w2, c, width); }
            }
        }

        /// <summary>
        /// Nodal forces and moments as global-axis vectors, each labelled with
        /// its magnitude in the display unit. Forces point at the node; moments
        /// start at the node and carry a double head.
        /// </summary>
        private static void DrawNodalLoad(DrawLayer d, Camera3D cam, Node n, double wpp)
        {
            // Each arrow is 48 pixels long at the node.
            Point3D p = n.Position;
            double len = 48 * wpp;
            double[] v = { n.Fx, n.Fy, n.Fz, n.Mx, n.My, n.Mz };
            string[] names = { "Fx", "Fy", "Fz", "Mx", "My", "Mz" };
            for (int i = 0; i < 6; i++)
            {
                if (v[i] == 0) continue;
                // The sign of the component picks the direction along the global axis. Example: Fz
                // = −10 puts the tail 48 pixels above the node and the head on it, pointing down.
                // The label shows the magnitude, 10.
                Point3D dir = GlobalAxis[i % 3] * Math.Sign(v[i]);
                bool moment = i >= 3;
                Point3D tail = moment ? p : p - dir * len;
                Point3D head = moment ? p + dir * len : p;
                Arrow(d, cam, tail, head, LoadColor, 2f, doubleHead: moment);
                d.Text(moment ? head : tail, names[i] + " "
                    + DisplayUnits.Text(Math.Abs(v[i]),
                        moment ? UnitKind.Moment : UnitKind.Force),
                    LoadColor, 6, -8);
            }

            // Settlement: the non-zero imposed displacements, listed at the node.
            double[] s = { n.SettleX, n.SettleY, n.SettleZ, n.SettleRx, n.SettleRy, n.SettleRz };
            var parts = new List<string>();
            string[] unit = { "Δx", "Δy", "Δz", "θx", "θy", "θz" };
            // Translations are shown in the display length unit and rotations in radians with up
            // to five decimals. The parts are joined into one line below the node.
            for (int i = 0; i < 6; i++)
            {
                if (s[i] == 0) continue;
                if (i < 3)
                    parts.Add(unit[i] + " "
                        + DisplayUnits.Text(s[i], UnitKind.Length));
                else
                    parts.Add($"{unit[i]} {s[i]:0.#####} rad");
            }
            if (parts.Count > 0)
                d.Text(p, "settlement: " + string.Join(", ", parts),
                    LoadColor, 8, 10);
        }

        private static void DrawMemberLoads(DrawLayer d, Camera3D cam, Member m)
        {
            // A zero member load draws nothing.
            MemberLoad load = m.ActiveMemberLoad;
            if (load.IsZero) return;
            double wpp = cam.WorldPerPixel(m.PointAtFraction(0.5));

            // Distributed load: arrows sampled along the member, their tails
            // joined, scaled so the largest intensity is 40 pixels long.
            if (load.HasDistributed)
            {
                const int samples = 24;
                double maxMag = 0;
                var samplesAt = new Point3D[samples + 1];
                for (int i = 0; i <= samples; i++)
                {
                    double s = i / (double)samples;
                    // The third argument is 1 at the first sample, −1 at the last and 0 in
                    // between.
                    samplesAt[i] = m.LoadAtFraction(load, s, i == 0 ? 1 : i == samples ? -1 : 0);
                    maxMag = Math.Max(maxMag, samplesAt[i].Length);
                }

                if (maxMag > 0)
                {
                    // One scale factor makes the largest intensity 40 pixels long. Example: a peak
                    // of 5 at 0.01 world units per pixel gives a factor of 0.08, so an intensity
                    // of 2.5 is 0.2 world units, or 20 pixels.
                    double maxLen = 40 * wpp / maxMag;
                    Point3D prevTip = Point3D.Zero;
                    bool hasPrev = false;
                    for (int i = 0; i <= samples; i++)
                    {
                        double s = i / (double)samples;
                        Point3D pos = m.PointAtFraction(s);
                        Point3D load3 = samplesAt[i];
                        // Samples with essentially no load draw nothing and break the line joining
                        // the tails.
                        if (load3.Length < 1e-12 * maxMag) { hasPrev = false; continue; }

                        Point3D tail = pos - load3 * maxLen;
                        // Heads go on every other sample only, 13 of the 25, while the tails are
                        // joined at every sample.
                        if (i % 2 == 0)
                            Arrow(d, cam, tail, pos, DistLoadColor, 1f);
                        if (hasPrev) d.Line(prevTip, tail, DistLoadColor);
                        prevTip = tail;
                        hasPrev = true;
                    }

                    // The start and end values label the ends of the diagram.
                    Point3D ltail = samplesAt[0];
                    Point3D rtail = samplesAt[samples];
                    string u = DisplayUnits.Sym(UnitKind.LineLoad);
                    if (ltail.Length > 0)
                        d.Text(m.PointAtFraction(0) - ltail * maxLen, LoadText(ltail, UnitKind.LineLoad) + " " + u,
                            DistLoadColor, 4, -16);
                    // The end label is added only when the end value differs from the start by
                    // more than 1e-9 of the peak, so a uniform load is labelled once.
                    if (rtail.Length > 0 && (rtail - ltail).Length > 1e-9 * maxMag)
                        d.Text(m.PointAtFraction(1) - rtail * maxLen, LoadText(rtail, UnitKind.LineLoad) + " " + u,
                            DistLoadColor, 4, -16);
                    else if (ltail.Length == 0 && rtail.Length > 0)
                        d.Text(m.PointAtFraction(1) - rtail * maxLen, LoadText(rtail, UnitKind.LineLoad) + " " + u,
                            DistLoadColor, 4, -16);
                }
            }

            // Concentrated loads: a full arrow at the point.
            foreach (MemberPointLoad p in load.Points)
            {
                // The point's position is a length fraction, turned into the member's parameter
                // for both the point and the frame.
                double t = m.ParamAtFraction(p.Position);
                Point3D at = m.PointAt(t);
                Point3D f = p.Force, mom = p.Moment;
                // Local forces and moments are turned into global vectors in the member frame at
                // that point before drawing.
                if (p.Axes == LoadAxes.Local)
                {
                    Frame3 fr = m.LocalAxesAt(t);
                    f = fr.ToGlobal(f);
                    mom = fr.ToGlobal(mom);
                }
                // Both arrows are 48 pixels long. A force ends at the point; a moment starts there
                // and carries a double head.
                double arrowLen = 48 * wpp;
                if (f.Length > 0)
                {
                    Point3D dir = f.Normalized();
                    Arrow(d, cam, at - dir * arrowLen, at, LoadColor, 2);
                    d.Text(at - dir * arrowLen, LoadText(f, UnitKind.Force) + " " + DisplayUnits.Sym(UnitKind.Force), LoadColor, 6, -8);
                }
                if (mom.Length > 0)
                {
                    Point3D dir = mom.Normalized();
                    Arrow(d, cam, at, at + dir * arrowLen, LoadColor, 2, doubleHead: true);
                    d.Text(at + dir * arrowLen, "M " + LoadText(mom, UnitKind.Moment) + " " + DisplayUnits.Sym(UnitKind.Moment), LoadColor, 6, -8);
                }
            }

            // Temperature change (uniform ΔT and through-depth gradient).
            if (load.HasTemperature)
            {
                // Only the non-zero temperature terms are listed, at 35% of the length.
                var parts = new List<string>();
                if (load.DeltaT != 0) parts.Add($"ΔT {load.DeltaT:0.##}°C");
                if (load.DeltaTGradient != 0) parts.Add($"ΔTy {load.DeltaTGradient:0.##}°C");
                if (load.DeltaTGradientZ != 0) parts.Add($"ΔTz {load.DeltaTGradientZ:0.##}°C");
                d.Text(m.PointAtFraction(0.35), string.Join(", ", parts), DistLoadColor, 6, 6);
            }
        }

        /// <summary>
        /// With at most one non-zero component, only the unsigned magnitude is printed; otherwise
        /// all three signed components are. Example: (0, 0, −3) reads "3", and (1, 0, −2) reads
        /// "(1, 0, -2)", after unit conversion.
        /// </summary>
        private static string LoadText(Point3D v, UnitKind k)
        {
            int n = (v.X != 0 ? 1 : 0) + (v.Y != 0 ? 1 : 0) + (v.Z != 0 ? 1 : 0);
            if (n <= 1) return Num(v.Length, k);
            return $"({Num(v.X, k)}, {Num(v.Y, k)}, {Num(v.Z, k)})";
        }

        /// <summary>
        /// Converts the value to the display unit and keeps at most three decimals, in the current
        /// culture's number format.
        /// </summary>
        private static string Num(double v, UnitKind k)
            => DisplayUnits.Out(v, k).ToString("0.###", CultureInfo.CurrentCulture);

        // ----------------------------------------------------------
        // Screen-space text: constant size, at the top left of the view.
        // ----------------------------------------------------------

        public static void Title(DrawLayer d, Camera3D cam, string text, Color c)
            => d.SText(12f, 8f, text, c, true, TextAlign.Left, false, true, false);

        /// <summary>
        /// The subtitle sits 22 pixels below the title, in a fixed light grey.
        /// </summary>
        public static void Subtitle(DrawLayer d, Camera3D cam, string text)
            => d.SText(12f, 30f, text, Color.FromArgb(190, 195, 205));

        // ---- Palette: dark, schematic viewer ----
        public static readonly Color Background = Color.FromArgb(18, 19, 23);
        private static readonly Color SectionLabelColor = Color.FromArgb(150, 210, 255);

        private static readonly Color GridMinor = Color.FromArgb(44, 48, 58);
        private static readonly Color GridMajor = Color.FromArgb(72, 78, 92);
        public static readonly Color AxisX = Color.FromArgb(225, 80, 80);
        public static readonly Color AxisY = Color.FromArgb(80, 200, 100);
        public static readonly Color AxisZ = Color.FromArgb(90, 140, 255);

        private static readonly Color LineColor = Color.FromArgb(110, 180, 255);
        private static readonly Color TrussColor = Color.FromArgb(120, 225, 215);
        private static readonly Color CurveColor = Color.FromArgb(205, 150, 255);
        private static readonly Color StudColor = Color.FromArgb(200, 165, 115);
        private static readonly Color NodeColor = Color.FromArgb(235, 235, 235);
        private static readonly Color LabelColor = Color.FromArgb(150, 155, 165);
        private static readonly Color EntityLabelColor = Color.FromArgb(120, 170, 255);

        public static readonly Color SelectColor = Color.FromArgb(255, 170, 0);
        public static readonly Color HoverColor = Color.FromArgb(0, 220, 245);
        /// <summary>Halo colour of the selected items in the selection halo; hovered
        /// items wear <see cref="HoverColor"/>.</summary>
        public static readonly Color ResultSelectColor = Color.White;
        public static readonly Color HandleColor = Color.FromArgb(255, 80, 220);
        private static readonly Color SupportColor = Color.FromArgb(90, 215, 110);
        private static readonly Color LoadColor = Color.FromArgb(255, 85, 75);
        private static readonly Color DistLoadColor = Color.FromArgb(255, 150, 70);
        private static readonly Color GridLineColor = Color.FromArgb(150, 135, 90);
        private static readonly Color PlaneFill = Color.FromArgb(26, 120, 170, 255);
        private static readonly Color PlaneEdge = Color.FromArgb(110, 150, 220);
        /// <summary>
        /// Index 0, 1 and 2 are X, Y and Z. Supports, springs and loads pick a direction by
        /// degree-of-freedom index modulo 3.
        /// </summary>
        public static readonly Point3D[] GlobalAxis ={
            Point3D.UnitX, Point3D.UnitY, Point3D.UnitZ
        };
        public static readonly Color DiaphragmColor = Color.FromArgb(120, 210, 255);

        private static readonly Color AreaColor = Color.FromArgb(120, 200, 170);
        private static readonly Color OpeningColor = Color.FromArgb(205, 110, 95);
        private static readonly Color MeshColor = Color.FromArgb(220, 90, 190, 165);

    }
}
