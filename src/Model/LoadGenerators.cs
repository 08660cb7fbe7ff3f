/*
 * Writes generated design loads into the model and returns a plain-text report of every value
 * used. AreaLoad turns a deck pressure into line-load patches on the chosen beams. Roof picks the
 * loaded roof surfaces: unshielded slabs, or unshielded members with a tributary width taken from
 * Frames. Snow and Wind then load those surfaces. Frames groups in-plane members into planar
 * frames and sorts their members into windward-side walls, leeward-side walls and roof, and Wind
 * uses that grouping for every case. Every generator appends to the loads already in the target
 * case, so running one twice in the same case doubles the load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model
{
    // Design-load generators: deck loads over the tributary width, roof snow (ASCE 7-22 Chapter 7) and wind per
    // ASCE 7-22 Chapter 27 (directional procedure). Each one writes ordinary MemberLoad patches (area loads for snow
    // on roof slabs) into the model, so the result is editable, listable and saveable like any other load.
    // Every code reference and simplification is repeated in the result text.
    public static class LoadGenerators
    {
        // Numbers in the reports: invariant culture, three decimals at most.
        static string F(double v, string fmt = "0.###") => v.ToString(fmt, CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns the member's load set for the case, creating and storing an empty one when
        /// missing, so new patches are always appended beside earlier loads of that case.
        /// </summary>
        static MemberLoad LoadFor(Member m, int caseId)
        {
            if (!m.Loads.TryGetValue(caseId, out var ml)) m.Loads[caseId] = ml = new MemberLoad();
            return ml;
        }

        static Point3D At(Member m, double f) => m.PointAtFraction(f);

        /// <summary>
        /// Plan length of the member: the X/Y distance between its end nodes, ignoring Z.
        /// </summary>
        static double Horizontal(Member m) { var d = m.N2.Position - m.N1.Position; return Math.Sqrt(d.X * d.X + d.Y * d.Y); }

        // Slope measured against the horizontal
        public static double SlopeDeg(Member m) => Math.Atan2(Math.Abs((m.N2.Position - m.N1.Position).Z), Horizontal(m)) * 180 / Math.PI;
        /// <summary>
        /// The angle of the plane normal from vertical equals the plane's slope from horizontal;
        /// Abs makes the result independent of which way the normal points, and Min(1, …) keeps
        /// rounding above 1 from making Acos return NaN.
        /// </summary>
        public static double SlopeDeg(AreaElement a) => Math.Acos(Math.Min(1, Math.Abs(a.GeometricNormal.Z))) * 180 / Math.PI;
        /// <summary>
        /// Members at 75° or steeper count as walls or columns throughout: they are never roof
        /// members and are the only candidates for wall loads.
        /// </summary>
        static bool Vertical(Member m) => SlopeDeg(m) >= 75;   // columns, posts, wall members
        static string Ids(IEnumerable<Entity> items) { var l = new List<string>(); foreach (var e in items) l.Add(e.Id.ToString()); return string.Join(", ", l); }

        // ===================================================================== area pressure onto beams
        // q per unit area of the deck, b = tributary width. One-way: uniform q·b. Two-way: 45° distribution, a triangle
        // or trapezoid with peak q·min(b, L). With projected, the magnitude is scaled by the horizontal projection over
        // the member length.
        public static string AreaLoad(DrawingModel model, IEnumerable<Member> members, int caseId, double q, double b, bool twoWay, bool projected)
        {
            // Rest of the report is one line per loaded member; members of zero length are skipped
            // without creating an empty load set.
            var s = new StringBuilder();
            s.AppendLine($"AREA LOAD  q = {DisplayUnits.Text(q, UnitKind.Stress)} on a tributary width of {DisplayUnits.Text(b, UnitKind.Length)}, {(twoWay ? "two-way (45° distribution)" : "one-way")}, {(projected ? "per horizontal projection" : "per length of the member")}, downward (global −Z)");
            foreach (var m in members)
            {
                double len = m.Length;
                if (len <= 0) continue;
                double hproj = (m.N2.Position - m.N1.Position).Length;
                // k is the plan length over the straight end-to-end length, i.e. the cosine of the
                // slope: a 30° rafter gets k ≈ 0.866 and a level beam k = 1; the 1e-12 floor keeps
                // a degenerate member from dividing by zero.
                double k = projected ? Horizontal(m) / Math.Max(1e-12, hproj) : 1;
                var ml = LoadFor(m, caseId);
                if (!twoWay)
                {
                    // One-way example: q = 5 kN/m², b = 3 m, level beam gives w = 15 kN/m over the
                    // whole length, stored negative because it acts downward.
                    double w = q * b * k;
                    ml.Patches.Add(new DistributedPatch { Start = 0, End = 1, Wz1 = -w, Wz2 = -w, Axes = LoadAxes.Global });
                    s.AppendLine($"  member {m.Id}: uniform {DisplayUnits.Text(-w, UnitKind.LineLoad)} (global Z)");
                }
                else
                {
                    // Example: len = 6 m, b = 3 m gives length = 3 m, peak = q·3 m, and r = 3 / 2
                    // / 6 = 0.25, so the ramps cover the first and last quarter (1.5 m each); with
                    // b ≥ len the cap makes r = 0.5.
                    double length = Math.Min(b, len);  // tributary width, capped at the member length
                    double peak = q * length * k;      // q·L
                    double r = length / 2 / len;       // ramp length as a fraction
                    // r reaches 0.5 when the width is at least the member length; then the two
                    // ramps meet at mid-length and a triangle is written instead of a trapezoid
                    // with an empty middle patch.
                    if (r >= 0.5 - 1e-9)
                    {
                        ml.Patches.Add(new DistributedPatch { Start = 0.0, End = 0.5, Wz1 = 0, Wz2 = -peak, Axes = LoadAxes.Global });
                        ml.Patches.Add(new DistributedPatch { Start = 0.5, End = 1.0, Wz1 = -peak, Wz2 = 0, Axes = LoadAxes.Global });
                        s.AppendLine($"  member {m.Id}: triangle, peak {DisplayUnits.Text(-peak, UnitKind.LineLoad)} at mid-length");
                    }
                    else
                    {
                        // Three patches: rising from zero to the peak, flat at the peak, and
                        // falling back to zero; their fractions always add up to 0 … 1.
                        ml.Patches.Add(new DistributedPatch { Start = 0.0, End = r, Wz1 = 0, Wz2 = -peak, Axes = LoadAxes.Global });
                        ml.Patches.Add(new DistributedPatch { Start = r, End = 1 - r, Wz1 = -peak, Wz2 = -peak, Axes = LoadAxes.Global });
                        ml.Patches.Add(new DistributedPatch { Start = 1 - r, End = 1, Wz1 = -peak, Wz2 = 0, Axes = LoadAxes.Global });
                        s.AppendLine($"  member {m.Id}: trapezoid, {DisplayUnits.Text(-peak, UnitKind.LineLoad)} with ramps of {DisplayUnits.Text(r * len, UnitKind.Length)}");
                    }
                }
            }
            return s.ToString();
        }

        // ===================================================================== roof
        public sealed class WindFrame
        {
            /// <summary>
            /// Coordinate across the wind shared by the frame's members; it is the
            /// across-coordinate of the first member that opened the frame.
            /// </summary>
            public double Offset;
            /// <summary>
            /// Width of loading for the frame: half the gap to each neighbouring frame, or the
            /// single-frame spacing.
            /// </summary>
            public double Tributary;
            /// <summary>
            /// Every member found in the frame plane, vertical or not.
            /// </summary>
            public List<Member> Members = new List<Member>();
            /// <summary>
            /// Left holds vertical members at the smallest along-wind coordinate, Right those at
            /// the largest, and Roof the non-vertical members with no other frame member above
            /// their midpoint.
            /// </summary>
            public List<Member> Left = new List<Member>(), Right = new List<Member>(), Roof = new List<Member>();
        }

        // Roof parts: sloping area elements and/or non-vertical members of an open roof. A part with an area element
        // or a member above it is skipped, and a member lying in an area element belongs to that slab.
        // `only` = the selected/visible subset; nothing means the whole model.
        public static RoofParts Roof(DrawingModel model, IEnumerable<Entity> only, double spacing)
        {
            // Returns areas when the whole model has unshielded sloping slabs; otherwise members
            // with a width per member in parts.Width.
            var parts = new RoofParts();
            var areas = model.Areas();
            var members = model.Members();
            var selection = only != null ? new HashSet<Entity>(only) : null;
            var eb = model.Extents();
            // Tolerances scale with the model's extent diagonal, floored at 1: for a 40 m
            // diagonal, tol = 0.00004 and near = 0.2 in model units.
            double scale = eb.IsEmpty ? 1 : Math.Max(1, eb.Diagonal);
            double tol = 1e-6 * scale;
            double near = 0.005 * scale;   // plan distance that still counts as "above"
            // A point counts as covered when a vertical ray from it hits another area under 89°
            // slope more than tol higher, or when the plan projection of another non-vertical
            // member passes within near of it, strictly between that member's ends, at a height
            // more than near above it; the tested element itself is ignored.
            Func<Point3D, Entity, bool> covered = (p, self) =>            // is there an element above p?
            {
                foreach (var a in areas)
                    if (!ReferenceEquals(a, self) && SlopeDeg(a) < 89 && a.Intersect(p, Point3D.UnitZ, out var h) && h.Z > p.Z + tol) return true;
                foreach (var m in members)                                 // non-vertical members directly above p
                {
                    if (ReferenceEquals(m, self) || Vertical(m)) continue; // "above" is about a roof, not a column
                    var a = m.N1.Position;
                    var b = m.N2.Position;
                    double dx = (b.X - a.X), dy = (b.Y - a.Y), l2 = dx * dx + dy * dy;
                    if (l2 <= 0) continue;
                    double f = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2;
                    if (f <= 0 || f >= 1) continue;
                    double ex = a.X + f * dx - p.X, ey = a.Y + f * dy - p.Y;   // within `near` in plan
                    if (Math.Sqrt(ex * ex + ey * ey) <= near && a.Z + f * (b.Z - a.Z) > p.Z + near) return true;
                }
                return false;
            };
            // Walls and facades (70° or steeper) never take snow; an area outside the selection,
            // when there is one, is also skipped.
            foreach (var a in areas)
            {
                if (selection != null && !selection.Contains(a)) continue;
                if (SlopeDeg(a) >= 70) continue;                  // snow on walls and facades? no.
                if (!covered(a.Centre, a)) parts.Areas.Add(a);
            }
            // With the whole model in scope and at least one roof slab found, only slabs are
            // returned and no members are added.
            if (selection == null && parts.Areas.Count > 0) return parts;   // roof slabs found: they carry the load
            // Loose members: the roof members of the frames, each with the tributary width of its frame.
            if (selection == null)
            {
                // No slabs: frames are built along X and along Y, and the direction with more
                // frames supplies the roof members; a tie picks X.
                List<WindFrame> xFrames = Frames(model, true, spacing), yFrames = Frames(model, false, spacing);
                var best = xFrames.Count >= yFrames.Count ? xFrames : yFrames;   // the direction with more frames
                // A member that is a roof member of its frame gets that frame's tributary width as
                // its snow width.
                foreach (var f in best) foreach (var m in f.Roof)
                { parts.Members.Add(m); parts.Width[m] = f.Tributary; }
                return parts;
            }
            // With a selection, each selected non-vertical member is taken unless it lies in an
            // area element or something is above its midpoint; its width is always the given
            // spacing, not a frame tributary.
            foreach (var m in members)
            {
                if (!selection.Contains(m)) continue;
                if (Vertical(m)) continue;
                var mid = At(m, 0.5);
                bool under = false;                                // lies in an area element
                // A member lies in an area only if its midpoint and both quarter points are all
                // inside the same area within the tolerance.
                foreach (var a in areas) if (a.Contains(mid, 1e-6 * scale) && a.Contains(At(m, 0.25), 1e-6 * scale) && a.Contains(At(m, 0.75), 1e-6 * scale)) { under = true; break; }
                if (under || covered(mid, m)) continue;
                parts.Members.Add(m);
                parts.Width[m] = spacing;
            }
            return parts;
        }

        // ================================================================= snow · ASCE 7-22 ch. 7
        // Balanced roof snow with the slope factor of Fig. 7.4-1; the rain-on-snow surcharge, unbalanced, drift and
        // sliding snow are not generated (stated in the result text).
        public static double SlopeFactor(double thetaDeg, double ct, bool slippery)
        {
            // θc, the slope where Cs starts to fall: for Ct up to 1.0 it is 5° slippery or 30°
            // otherwise, up to 1.1 it is 10° or 37.5°, and above that 15° or 45°.
            double thetaC = ct <= 1.0 + 1e-9 ? (slippery ? 5 : 30) : ct <= 1.1 + 1e-9 ? (slippery ? 10.0 : 37.5) : (slippery ? 15 : 45);
            // Cs is 1 up to θc, 0 from 70°, and linear in between: Ct = 1.0, non-slippery, θ = 50°
            // gives (70 − 50) / (70 − 30) = 0.5.
            return thetaDeg <= thetaC ? 1 : thetaDeg >= 70 ? 0.0 : (70 - thetaDeg) / (70 - thetaC);
        }

        // ps and the governing branch for one slope: pm is the minimum for slopes below 15° only.
        static double SnowPs(double th, SnowInput s, out double cs, out bool pmGoverns)
        {
            // Example: Ce = 0.8, Ct = 1.0, pg = 1.5 kN/m² gives pf = 0.84; with PmMax = 1.0, pm =
            // 1.0, and at θ = 10° (Cs = 1) pm governs over ps = 0.84.
            double pf = 0.7 * s.Ce * s.Ct * s.Pg;
            double pm = Math.Min(s.Pg, s.PmMax);
            cs = SlopeFactor(th, s.Ct, s.Slippery);
            double ps = cs * pf;
            // The minimum applies only below 15°; at 15° and steeper ps is returned even when it
            // is smaller than pm.
            pmGoverns = th < 15 && pm > ps;
            return pmGoverns ? pm : ps;
        }

        public static string Snow(DrawingModel model, RoofParts roof, int caseId, SnowInput s)
        {
            var t = new StringBuilder();
            // pf and pm are recomputed here only for the report and use the same formulas as
            // SnowPs, so the two must be changed together.
            double pf = 0.7 * s.Ce * s.Ct * s.Pg;
            double pm = Math.Min(s.Pg, s.PmMax);
            t.AppendLine("SNOW LOAD – ASCE 7-22 Chapter 7, balanced roof snow");
            t.AppendLine($"pf = 0.7·Ce·Ct·pg = 0.7 × {F(s.Ce)} × {F(s.Ct)} × {DisplayUnits.Text(s.Pg, UnitKind.Stress)} = {DisplayUnits.Text(pf, UnitKind.Stress)}   (Eq. 7.3-1)");
            t.AppendLine($"minimum for low-slope roofs (θ < 15°): pm = min(pg, pm,max) = {DisplayUnits.Text(pm, UnitKind.Stress)}   (§7.3.3)");
            t.AppendLine($"ps = Cs·pf, Cs from Figure 7.4-1 ({(s.Slippery ? "unobstructed slippery surface" : "all other surfaces")}, Ct = {F(s.Ct)}), on the horizontal projection, downward (global −Z)");
            foreach (var a in roof.Areas)
            {
                double th = SlopeDeg(a);
                double ps = SnowPs(th, s, out double cs, out bool pmGov);
                // ps acts on the horizontal projection; multiplying by cos θ spreads it over the
                // sloped area: ps = 1 kN/m² on a 30° slab becomes 0.866 kN/m² of slab.
                double perArea = ps * Math.Cos(th * Math.PI / 180);   // per unit roof area, resolved to global Z
                var al = a.Loads.TryGetValue(caseId, out var x) ? x : (a.Loads[caseId] = new AreaLoad());
                // Subtracting adds downward load to whatever Gz the case already holds on the
                // area.
                al.Gz -= perArea;
                t.AppendLine($"  area {a.Id}: θ = {F(th, "0.#")}°, Cs = {F(cs)}, ps = {DisplayUnits.Text(ps, UnitKind.Stress)}{(pmGov ? "  (pm governs)" : "")} → {DisplayUnits.Text(-perArea, UnitKind.Stress)} per unit area of the roof");
            }
            if (roof.Members.Count > 0) t.AppendLine("Roof members (no roof slab): load = ps × tributary width (frame spacing) on the horizontal projection");
            foreach (var m in roof.Members)
            {
                double th = SlopeDeg(m);
                double ps = SnowPs(th, s, out double cs, out bool pmGov);
                double l3 = (m.N2.Position - m.N1.Position).Length;
                // Width normally comes from Roof; a member missing from that map falls back to the
                // input spacing.
                double w = roof.Width.TryGetValue(m, out double wv) ? wv : s.Spacing;
                // Horizontal / l3 is cos θ, turning load per plan length into load per member
                // length: ps = 1 kN/m², w = 6 m, θ = 30° gives 5.196 kN/m along the rafter.
                double wz = ps * w * Horizontal(m) / Math.Max(1e-12, l3);     // plan pressure onto the slope length
                LoadFor(m, caseId).Patches.Add(new DistributedPatch { Start = 0, End = 1, Wz1 = -wz, Wz2 = -wz, Axes = LoadAxes.Global });
                t.AppendLine($"  member {m.Id}: θ = {F(th, "0.#")}°, Cs = {F(cs)}, ps = {DisplayUnits.Text(ps, UnitKind.Stress)}{(pmGov ? "  (pm governs)" : "")}, width {DisplayUnits.Text(w, UnitKind.Length)} → {DisplayUnits.Text(-wz, UnitKind.LineLoad)} per member length");
            }
            t.AppendLine("Not included: unbalanced, drift and sliding snow, rain-on-snow surcharge, and the separate treatment of pm as its own load case.");
            return t.ToString();
        }

        // ===================================================== wind · ASCE 7-22 ch. 27 (directional, MWFRS)
        // The enclosed building is split into frames in planes parallel to the wind (grouped by their offset across
        // the wind to 1e-4 of the building scale). Beams running along the wind are left out. Each frame is loaded
        // with its tributary width:
        //   • windward & leeward walls: p = q·Kd·G·Cp − qh·Kd·GCpi onto that width (Eq. 27.3-1);
        //   • roof: < 10° : divided at h/2, h, 2h from the windward edge (Cp −0.9/−0.5/−0.3, or −0.18);
        //           ≥ 10° : Figure 27.3-1 by slope & h/L;
        //   • internal pressure qh·Kd·GCpi: applied with the same sign on every surface of the frame.
        public static List<WindFrame> Frames(DrawingModel model, bool alongX, double singleSpacing, IEnumerable<Member> only = null)
        {
            Point3D wind = alongX ? Point3D.UnitX : Point3D.UnitY, across = alongX ? Point3D.UnitY : Point3D.UnitX;
            // Without a scope every member of the model is a candidate.
            var pool = only != null ? new List<Member>(only) : model.Members();
            var eb = model.Extents();
            double scale = eb.IsEmpty ? 1 : Math.Max(1, eb.Diagonal);
            // Frame planes are matched to 1e-4 of the model scale, looser than the 1e-6 used by
            // Roof.
            double tol = 1e-4 * scale;
            var frames = new List<WindFrame>();
            foreach (var m in pool)   // members in a plane parallel to the wind (beams along the wind are skipped)
            {
                double e1 = Point3D.Dot(m.N1.Position, across), e2 = Point3D.Dot(m.N2.Position, across);
                // Both ends and the midpoint must share the same across-wind coordinate, so only
                // members lying in a plane parallel to the wind and Z remain; members running
                // across the wind drop out here.
                if (Math.Abs(e1 - e2) > tol || Math.Abs(Point3D.Dot(At(m, 0.5), across) - e1) > tol) continue;
                // A non-vertical member whose along-wind extent is below tol is also dropped.
                if (!Vertical(m) && Math.Abs(Point3D.Dot(m.N2.Position - m.N1.Position, wind)) < tol) continue;   // no extent along the wind: not part of a frame
                WindFrame f = null;
                // A member joins the first frame whose offset lies within tol of its own;
                // otherwise it starts a new frame at its offset.
                foreach (var x in frames) if (Math.Abs(x.Offset - e1) <= tol) { f = x; break; }
                if (f == null) { f = new WindFrame { Offset = e1 }; frames.Add(f); }
                f.Members.Add(m);
            }
            // Planes holding only vertical members are no frames
            frames.RemoveAll(f => { foreach (var m in f.Members) if (!Vertical(m)) return false; return true; });
            // Sorting by offset puts neighbouring frames next to each other, which the tributary
            // widths below rely on.
            frames.Sort((x, y) => x.Offset.CompareTo(y.Offset));
            for (int i = 0; i < frames.Count; i++)
            {
                var f = frames[i];
                // Example: frames at 0, 6 and 12 m get 3, 6 and 3 m; a lone frame has no
                // neighbours and takes singleSpacing instead.
                if (frames.Count == 1) f.Tributary = singleSpacing;
                else
                {
                    double before = i > 0 ? (f.Offset - frames[i - 1].Offset) / 2 : 0;
                    double after = i + 1 < frames.Count ? (frames[i + 1].Offset - f.Offset) / 2 : 0;
                    f.Tributary = before + after;
                }
                Func<Point3D, double> u = p => Point3D.Dot(p, wind);
                double up = double.MaxValue, dn = double.MinValue;
                foreach (var m in f.Members) foreach (var p in new[] { m.N1.Position, m.N2.Position })
                { up = Math.Min(up, u(p)); dn = Math.Max(dn, u(p)); }
                // Wall tolerance grows with the frame: a frame 20 m long along the wind accepts
                // columns within 0.4 m (plus tol) of either end.
                double tolU = tol + 0.02 * (dn - up);
                foreach (var m in f.Members)
                {
                    if (!Vertical(m)) continue;
                    // Only vertical members with both ends near an end of the frame become walls;
                    // interior columns land in neither list and get no wind load.
                    if (Math.Abs(u(m.N1.Position) - up) < tolU && Math.Abs(u(m.N2.Position) - up) < tolU) f.Left.Add(m);
                    else if (Math.Abs(u(m.N1.Position) - dn) < tolU && Math.Abs(u(m.N2.Position) - dn) < tolU) f.Right.Add(m);
                }
                // Roof members: no other non-vertical member of the frame lies above the member's midpoint
                foreach (var m in f.Members)
                {
                    if (Vertical(m)) continue;
                    var mid = At(m, 0.5);
                    bool shielded = false;
                    foreach (var o in f.Members)
                    {
                        if (ReferenceEquals(o, m) || Vertical(o)) continue;
                        double u1 = u(o.N1.Position), u2 = u(o.N2.Position), um = u(mid);
                        // Another member can shield this one only if it spans strictly across the
                        // midpoint's along-wind coordinate; this also keeps the interpolation
                        // below from dividing by zero.
                        if (um <= Math.Min(u1, u2) + 1e-9 || um >= Math.Max(u1, u2) - 1e-9) continue;
                        // Height of the other member at the midpoint's along-wind position, by
                        // linear interpolation between its ends; a lower truss chord under the top
                        // chord is shielded this way.
                        double z = o.N1.Position.Z + (o.N2.Position.Z - o.N1.Position.Z) * (um - u1) / (u2 - u1);
                        if (z > mid.Z + 1e-6) { shielded = true; break; }
                    }
                    if (!shielded) f.Roof.Add(m);
                }
            }
            return frames;
        }

        public static string Wind(DrawingModel model, int[] caseIds, WindInput w, IEnumerable<Member> only = null)
        {
            var sb = new StringBuilder();
            if (model.Nodes.Count == 0) return "No nodes.";
            Point3D wind = w.AlongX ? Point3D.UnitX : Point3D.UnitY;
            string axisName = w.AlongX ? "X" : "Y";
            var frames = Frames(model, w.AlongX, w.Spacing, only);
            // geometry over the scope and frames
            double zBase = double.MaxValue; foreach (var n in model.Nodes) zBase = Math.Min(zBase, n.Position.Z);
            double uMin = double.MaxValue, uMax = double.MinValue, heel = 0, ridge = 0, pitch = 0;
            foreach (var f in frames)
            {
                foreach (var m in f.Members) foreach (var p in new[] { m.N1.Position, m.N2.Position })
                { uMin = Math.Min(uMin, Point3D.Dot(p, wind)); uMax = Math.Max(uMax, Point3D.Dot(p, wind)); }
            }
            foreach (var f in frames)
            {
                // Heel is the highest wall top above the base, ridge the highest roof-member
                // point, and pitch the steepest roof member of any frame.
                foreach (var m in f.Left) heel = Math.Max(heel, Math.Max(m.N1.Position.Z, m.N2.Position.Z) - zBase);
                foreach (var m in f.Right) heel = Math.Max(heel, Math.Max(m.N1.Position.Z, m.N2.Position.Z) - zBase);
                foreach (var m in f.Roof) { ridge = Math.Max(ridge, Math.Max(m.N1.Position.Z, m.N2.Position.Z) - zBase); pitch = Math.Max(pitch, SlopeDeg(m)); }
            }
            // Without wall members the roof height serves as eave, and without roof members the
            // ridge falls back to the eave.
            double eave = heel > 0 ? heel : ridge;
            if (ridge <= 0) ridge = eave;
            double length = uMax - uMin;
            // B is the distance from the first to the last frame; a single frame has no spread, so
            // the input building length is used.
            double building = frames.Count > 1 ? frames[frames.Count - 1].Offset - frames[0].Offset : w.BuildingLength;   // B = spread of the frames across the wind
            // For roofs up to 10° h is the eave height; for a 20° roof with eave 6 m and ridge 8
            // m, h = 7 m.
            double h = pitch <= 10 ? eave : (eave + ridge) / 2;   // eave for roofs ≤ 10°, else the mean roof height
            double qh = Qz(h, w);
            double hl = length > 0 ? h / length : 0.0;
            // Leeward wall Cp from L/B (Figure 27.3-1)
            double lb = building > 0 ? length / building : 1;
            double leeward = LeewardWallCp(lb);
            ExposureConstants(w.Exposure, out double alpha, out double zg);
            sb.AppendLine($"WIND LOAD – ASCE 7-22 Chapter 27, directional procedure (MWFRS), enclosed building, wind along global {axisName}");
            sb.AppendLine($"V = {F(w.V, "0.#")} m/s, exposure {w.Exposure} (α = {F(alpha, "0.0")}, zg = {F(zg, "0")} m), Kzt = {F(w.Kzt)}, Ke = {F(w.Ke)}, Kd = {F(w.Kd)}, G = {F(w.G)}, GCpi = ±{F(w.GCpi)}");
            sb.AppendLine($"Building: L = {DisplayUnits.Text(length, UnitKind.Length)} (along the wind), B = {DisplayUnits.Text(building, UnitKind.Length)}, eave {DisplayUnits.Text(eave, UnitKind.Length)}, " +
                          $"ridge {DisplayUnits.Text(ridge, UnitKind.Length)}, roof slope {F(pitch, "0.#")}°, mean roof height h = {DisplayUnits.Text(h, UnitKind.Length)}, h/L = {F(hl)}, L/B = {F(lb)}");
            sb.AppendLine($"qz = 0.613·Kz·Kzt·Ke·V²; Kz = 2.41(z/zg)^(2/α), z ≥ 4.57 m;  qh = {DisplayUnits.Text(qh, UnitKind.Stress)} (Kh = {F(Kz(h, w.Exposure))})");
            sb.AppendLine("p = q·Kd·G·Cp − qh·Kd·(GCpi) (Eq. 27.3-1), + toward the surface; line load = p × tributary width of the frame");
            sb.AppendLine($"{frames.Count} frame(s) found:");
            foreach (var f in frames)
                sb.AppendLine($"  frame at {(w.AlongX ? "Y" : "X")} = {DisplayUnits.Text(f.Offset, UnitKind.Length)}: tributary {DisplayUnits.Text(f.Tributary, UnitKind.Length)}; walls {Ids(f.Left)} | {Ids(f.Right)}; roof {Ids(f.Roof)}");
            if (frames.Count == 0) { sb.AppendLine($"No frames in planes parallel to the wind ({axisName}Z) found – nothing applied."); return sb.ToString(); }

            // caseIds[c] receives case c, so the array needs at least four ids, in the order W1 …
            // W4.
            var cards = WindCases(w.AlongX);
            for (int c = 0; c < cards.Length; c++)
            {
                var wc = cards[c];
                int caseId = caseIds[c];
                double sense = wc.Plus ? 1 : -1;                         // + along the wind direction
                // Variant A applies +GCpi and variant B −GCpi: qh = 0.8 kN/m², Kd = 0.85, GCpi =
                // 0.18 gives pi = ±0.1224 kN/m².
                double qhi = w.GCpi * (wc.VariantA ? 1 : -1);           // + = toward the surface
                double pi = qh * w.Kd * qhi;
                sb.AppendLine();
                sb.AppendLine($"{wc.Name}: {wc.Text}   internal pressure qh·Kd·GCpi = {DisplayUnits.Text(pi, UnitKind.Stress)}");
                foreach (var f in frames)
                {
                    double tributary = f.Tributary;
                    // Wind toward +axis strikes the Left wall (smallest coordinate) first; toward
                    // −axis it strikes Right.
                    var castOf = wc.Plus ? f.Left : f.Right;            // windward
                    var lee = wc.Plus ? f.Right : f.Left;               // leeward
                    // For the windward wall a0 works out to the wind direction times p·width, so
                    // positive pressure pushes downwind into the wall; for the leeward wall
                    // positive pressure pushes upwind into that wall, and suction pulls it
                    // downwind.
                    Point3D windDir = wind * -sense, leeDir = wind * sense;
                    foreach (var m in castOf)                           // windward wall, 4 strips with qz varying with height
                    {
                        var ml = LoadFor(m, caseId);
                        for (int q4 = 0; q4 < 4; q4++)
                        {
                            double f0 = q4 / 4.0, f1 = (q4 + 1) / 4.0;
                            // Each quarter of the column gets qz at its own end heights with the
                            // windward Cp of 0.8, so the strip is linear between those two values.
                            double p0 = Qz(At(m, f0).Z - zBase, w) * w.Kd * w.G * 0.8 - pi, p1 = Qz(At(m, f1).Z - zBase, w) * w.Kd * w.G * 0.8 - pi;
                            Point3D a0 = windDir * (-p0 * tributary), a1 = windDir * (-p1 * tributary);
                            var last = ml.Patches.Count > 0 ? ml.Patches[ml.Patches.Count - 1] : null;
                            // A strip is merged into the previous patch only if that patch is
                            // global, uniform, ends exactly where the strip starts and carries the
                            // same value as the uniform strip; below the 4.572 m floor of Kz the
                            // strips of a short column merge into a single patch.
                            if (last is DistributedPatch dp && Math.Abs(dp.End - f0) < 1e-12 && dp.Axes == LoadAxes.Global
                                && (dp.W1 - dp.W2).Length < 1e-12 && (dp.W2 - a0).Length < 1e-12 && (a0 - a1).Length < 1e-12)
                                dp.End = f1;   // identical uniform patches merge
                            else ml.Patches.Add(new DistributedPatch { Start = f0, End = f1, Wx1 = a0.X, Wy1 = a0.Y, Wz1 = a0.Z, Wx2 = a1.X, Wy2 = a1.Y, Wz2 = a1.Z, Axes = LoadAxes.Global });
                        }
                    }
                    foreach (var m in lee)                              // leeward wall, uniform
                    {
                        // The leeward wall is uniform over its height, using qh and the Cp from
                        // L/B.
                        double p = Qz(h, w) * w.Kd * w.G * leeward - pi;
                        var a = leeDir * (-p * tributary);
                        LoadFor(m, caseId).Patches.Add(new DistributedPatch { Start = 0, End = 1, Wx1 = a.X, Wy1 = a.Y, Wz1 = a.Z, Wx2 = a.X, Wy2 = a.Y, Wz2 = a.Z, Axes = LoadAxes.Global });
                    }
                    // Roof
                    foreach (var m in f.Roof)
                    {
                        double theta = SlopeDeg(m);
                        // Roof pressures act along the member's upward normal in the frame plane,
                        // not along global Z.
                        var n = UpNormal(m, wind);
                        var ml = LoadFor(m, caseId);
                        if (theta < 10)   // flat roof: zones divided at h/2, h, 2h from the windward edge
                        {
                            var cuts = new List<double> { 0, 1 };
                            double u0 = FromWindwardEdge(At(m, 0), wind, wc.Plus, uMin, uMax), u1 = FromWindwardEdge(At(m, 1), wind, wc.Plus, uMin, uMax);
                            // Cuts are placed where the member crosses h/2, h and 2h from the
                            // windward edge: h = 6 m and a member from 0 to 10 m gives cuts at 0.3
                            // and 0.6; 2h = 12 m lies beyond it and adds none.
                            foreach (double d in new[] { h / 2, h, 2 * h })
                            {
                                double fr = (d - u0) / (u1 - u0);
                                // The product is negative only when d lies strictly between the
                                // two end distances, so a zone edge exactly at a member end adds
                                // no cut.
                                double dist = (d - u0) * (d - u1);   // negative when d lies between the member ends
                                if (dist < 0 && !cuts.Contains(fr)) cuts.Add(fr);
                            }
                            cuts.Sort();
                            for (int p4 = 0; p4 + 1 < cuts.Count; p4++)
                            {
                                double mid = (cuts[p4] + cuts[p4 + 1]) / 2;
                                // Each piece takes the zone Cp at its own middle; variant B uses
                                // −0.18 over the whole member regardless of zone.
                                double cp = wc.VariantA ? FlatRoofCp(FromWindwardEdge(At(m, mid), wind, wc.Plus, uMin, uMax), h, hl) : -0.18;
                                AddRoofPiece(ml, n, cuts[p4], cuts[p4 + 1], qh * w.Kd * w.G * cp - pi, tributary);
                            }
                        }
                        else
                        {
                            // A slope is windward when its upward normal has a component against
                            // the wind's direction of travel, i.e. the surface faces upwind.
                            bool windward = Point3D.Dot(n, wind) * sense < 0;
                            double cp;
                            // Variant A takes the suction value of the windward table and variant
                            // B its positive value; leeward slopes have one value for both
                            // variants.
                            if (windward) { WindwardRoofCp(theta, hl, out double sbar, out double pos); cp = wc.VariantA ? sbar : pos; }
                            else cp = LeewardRoofCp(theta, hl);
                            AddRoofPiece(ml, n, 0, 1, qh * w.Kd * w.G * cp - pi, tributary);
                        }
                    }
                }
                sb.AppendLine($"  windward wall Cp = 0.8 (q varies with height), leeward wall Cp = {F(leeward)}, roof Cp from Figure 27.3-1 – applied to every frame × its tributary width");
            }
            sb.AppendLine();
            sb.AppendLine("Pressures act normal to the surfaces (+ = toward the surface). Not included: side walls (parallel to the wind),");
            sb.AppendLine("partially enclosed / open buildings, flexible buildings (Gf), torsional cases (Figure 27.3-8), overhangs, components & cladding,");
            sb.AppendLine("and wind on shell walls and roof slabs (add it as area pressure with the Area load tool).");
            return sb.ToString();
        }

        // Upward unit normal of a roof member in the vertical plane along the wind
        static Point3D UpNormal(Member m, Point3D wind)
        {
            // The member's direction is taken in the wind–Z plane only, and turned by 90° to get
            // the normal.
            var d = m.N2.Position - m.N1.Position;
            double x = Point3D.Dot(d, wind), z = d.Z, l = Math.Sqrt(x * x + z * z);
            double nx = -z / l, nz = x / l;
            // Flipping makes the normal point upward: a rafter rising downwind at 30° gets (−0.5
            // along the wind, 0.866 up), facing upwind.
            if (nz < 0) { nx = -nx; nz = -nz; }
            return wind * nx + Point3D.UnitZ * nz;
        }

        static void AddRoofPiece(MemberLoad ml, Point3D n, double f0, double f1, double p, double width)
        {
            // Positive pressure pushes against the upward normal, into the roof; suction (negative
            // p) lifts it.
            var a = n * (-p * width);
            ml.Patches.Add(new DistributedPatch { Start = f0, End = f1, Wx1 = a.X, Wy1 = a.Y, Wz1 = a.Z, Wx2 = a.X, Wy2 = a.Y, Wz2 = a.Z, Axes = LoadAxes.Global });
        }

        // Distance from the windward edge of the building, measured along the wind
        static double FromWindwardEdge(Point3D p, Point3D wind, bool plus, double minS, double maxS)
        {
            // Example: edges at 0 and 20 along the axis, point at 5: wind toward +axis gives 5,
            // toward −axis gives 15.
            double s = Point3D.Dot(p, wind);
            return plus ? s - minS : maxS - s;
        }

        // ============================================================= ASCE 7-22 constants & tables
        public static void ExposureConstants(WindExposure e, out double alpha, out double zg)
        {
            // Exposure B and C have their own α and zg; every other exposure value gets the third
            // pair.
            switch (e) { case WindExposure.B: alpha = 7.5; zg = 999.744; break; case WindExposure.C: alpha = 9.8; zg = 749.808; break; default: alpha = 11.5; zg = 589.788; break; }
        }

        // Kz = 2.41(z/zg)^(2/α), z not below 15 ft (4.572 m) and not above zg
        public static double Kz(double z, WindExposure e)
        {
            ExposureConstants(e, out double alpha, out double zg);
            // Heights below 4.572 m use the 4.572 m value and heights above zg use zg, so Kz stays
            // in that range.
            if (z < 4.572) z = 4.572;
            if (z > zg) z = zg;
            return 2.41 * Math.Pow(z / zg, 2 / alpha);
        }

        // Velocity pressure qz = 0.613·Kz·Kzt·Ke·V² in kN/m² (V in m/s)
        public static double Qz(double z, WindInput w) => 0.000613 * Kz(z, w.Exposure) * w.Kzt * w.Ke * w.V * w.V;

        // Figure 27.3-1 leeward wall Cp: −0.5 for L/B ≤ 1, −0.3 at L/B = 2, −0.2 for L/B ≥ 4
        public static double LeewardWallCp(double LoverB) => LoverB <= 1 ? -0.5 : LoverB <= 2 ? -0.5 + 0.2 * (LoverB - 1) : LoverB <= 4 ? -0.3 + 0.05 * (LoverB - 2) : -0.2;

        // Figure 27.3-1 roof tables: rows h/L = 0.25, 0.5, 1.0; columns by roof slope θ
        static readonly double[] RoofTheta = { 10, 15, 20, 25, 30, 35, 45, 60 };
        /// <summary>
        /// Rows of the three roof tables are these h/L values; columns of the windward tables
        /// follow RoofTheta.
        /// </summary>
        static readonly double[] RoofHL = { 0.25, 0.5, 1.0 };
        static readonly double[,] WindwardRoofSuction =
        {
            { -0.7, -0.5, -0.3, -0.2, -0.2, 0.0, 0.4, 0.6 },
            { -0.9, -0.7, -0.4, -0.3, -0.2, -0.2, 0.0, 0.6 },
            { -1.3, -1.0, -0.7, -0.5, -0.3, -0.2, 0.0, 0.6 },
        };
        static readonly double[,] WindwardRoofPressure =
        {
            { -0.18, 0.0, 0.2, 0.3, 0.3, 0.4, 0.4, 0.6 },
            { -0.18, -0.18, 0.0, 0.2, 0.2, 0.3, 0.4, 0.6 },
            { -0.18, -0.18, -0.18, 0.0, 0.2, 0.2, 0.3, 0.6 },
        };
        /// <summary>
        /// Leeward rows follow RoofHL, and its three columns are the slopes 10°, 15° and 20° used
        /// in LeewardRoofCp.
        /// </summary>
        static readonly double[,] LeewardRoof =
        {
            { -0.3, -0.5, -0.6 },
            { -0.5, -0.5, -0.6 },
            { -0.7, -0.6, -0.6 },
        };

        /// <summary>
        /// Piecewise-linear lookup with xs ascending; x outside the range is clamped to the first
        /// or last y instead of extrapolated.
        /// </summary>
        static double Lerp(double[] xs, double x, double[] ys)
        {
            if (x <= xs[0]) return ys[0];
            for (int i = 1; i < xs.Length; i++) if (x <= xs[i]) return ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / (xs[i] - xs[i - 1]);
            return ys[xs.Length - 1];
        }

        /// <summary>
        /// Copies one table column, i.e. the values for one slope across the h/L rows.
        /// </summary>
        static double[] Column(double[,] table, int column) { var c = new double[table.GetLength(0)]; for (int i = 0; i < c.Length; i++) c[i] = table[i, column]; return c; }

        // Table row at a given h/L: linear interpolation between the h/L = 0.25 / 0.5 / 1.0 rows
        static double[] AtHL(double[,] table, double hL)
        {
            // Interpolates every slope column at the given h/L, giving one row over the slopes:
            // h/L = 0.375 gives a windward suction of −0.8 at 10°, halfway between −0.7 and −0.9.
            var col = new double[table.GetLength(1)];
            for (int i = 0; i < col.Length; i++) col[i] = Lerp(RoofHL, hL, Column(table, i));
            return col;
        }

        // Figure 27.3-1, windward roof (normal): suction and positive-pressure values for θ and h/L
        public static void WindwardRoofCp(double theta, double hL, out double suction, out double pressure)
        {
            // At 60° and above both values are 0.01θ, e.g. 0.6 at 60°, the same as the table's
            // last column.
            if (theta >= 60) { suction = pressure = 0.01 * theta; return; }   // single value 0.01θ for both
            suction = Lerp(RoofTheta, theta, AtHL(WindwardRoofSuction, hL));
            pressure = Lerp(RoofTheta, theta, AtHL(WindwardRoofPressure, hL));
        }

        // Figure 27.3-1, leeward roof (normal)
        public static double LeewardRoofCp(double theta, double hL) => Lerp(new[] { 10.0, 15.0, 20.0 }, theta, AtHL(LeewardRoof, hL));

        // Flat roof with normal wind: zone from the distance x from the windward edge against h/2, h and 2h;
        // interpolated between h/L = 0.5 and ≥ 1.0.
        public static double FlatRoofCp(double x, double h, double hL)
        {
            // Edge value: −0.9 up to h from the windward edge, −0.5 up to 2h, −0.3 beyond;
            // interior value: −1.3 up to h/2, −0.7 beyond.
            double edge = (x <= h / 2 || x <= h) ? -0.9 : x <= 2 * h ? -0.5 : -0.3;
            double interior = x <= h / 2 ? -1.3 : -0.7;
            if (hL <= 0.5) return edge;
            if (hL >= 1) return interior;
            // Between h/L 0.5 and 1 the two are blended linearly: h/L = 0.75 at x = 0.4h gives
            // −0.9 + (−1.3 + 0.9) × 0.5 = −1.1.
            return edge + (interior - edge) * (hL - 0.5) / 0.5;
        }

        // The four standard cases for one wind axis
        public static WindCase[] WindCases(bool alongX)
        {
            // The two flags of each case are Plus (wind toward +axis) and VariantA (roof suction
            // with +GCpi); the array order defines which case id each case is written to.
            string a = alongX ? "X" : "Y";
            return new[]
            {
                new WindCase("W1", $"wind toward +{a}, roof suction, internal pressure +GCpi",  true,  true),
                new WindCase("W2", $"wind toward +{a}, roof Cp max, internal suction −GCpi",    true,  false),
                new WindCase("W3", $"wind toward −{a}, roof suction, internal pressure +GCpi",  false, true),
                new WindCase("W4", $"wind toward −{a}, roof Cp max, internal suction −GCpi",    false, false),
            };
        }
    }
}
