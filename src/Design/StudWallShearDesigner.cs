/*
 * Designs one vertical stud-wall area. It rejects sections that are not stud walls and walls that
 * are not vertical, checks in-plane sheathing shear against the LRFD combinations when nominal
 * capacities are given, then regroups the per-member results of the wall's framing into one
 * governing check per role and check name. ShearCheck cuts the wall's shell elements into
 * horizontal rows, sums each row's shear flow per combination and keeps the worst row for wind and
 * for all other combinations separately, with HasWind choosing the capacity. Framing only reads
 * member designs already present in the results. Every check, note and info line is appended to
 * the single AreaDesign that DesignArea returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design
{
    // ========================================================================
    // Stud wall in-plane shear (shear wall) – AWC SDPWS 2021 §4.3.3 (LRFD,
    // the strength load combinations): v ≤ φ vs (seismic) or φ vw (wind),
    // φ = 0.5, vs/vw from the shell section's nominal unit shear capacities
    // (Table 4.3A). For vertical walls only.
    // ========================================================================
    public static class StudWallShearDesigner
    {
        /// <summary>
        /// Resistance factor applied to both vs and vw; the capacity compared is φ times the
        /// nominal value times the number of sheathed faces.
        /// </summary>
        public const double PhiD = 0.5;   // φ (Chapter 4 LRFD capacities)
        /// <summary>
        /// Turns a unit shear already in N/mm into plf; used only by the plf formatter in
        /// ShearCheck for report text.
        /// </summary>
        private const double PlfPerNmm = 68.5217659;

        /// <summary>
        /// Shared by the sheathing checks and by the "not checked" placeholder, so both land in the
        /// same report group.
        /// </summary>
        public const string SheathingGroup = "Shear Wall (SDPWS 2021 LRFD)";

        // One horizontal sheathing row: the elements whose vertical span
        // contains the height z, and their horizontal (wall-axis) widths.
        sealed class Cut
        {
            /// <summary>
            /// Height of the cut, one of the distinct element mid-heights.
            /// </summary>
            public double Z;
            /// <summary>
            /// Sum of W and the divisor turning the row's total shear into unit shear; rows whose B
            /// is not above the tolerance are dropped.
            /// </summary>
            public double B;                              // total sheathed width
            /// <summary>
            /// Cells and W are parallel lists: W[i] is the horizontal extent along the wall of
            /// Cells[i].
            /// </summary>
            public List<SlabCell> Cells = new List<SlabCell>();
            public List<double> W = new List<double>();
        }

        /// <summary>
        /// Worst row found so far for one capacity kind: wind, or seismic together with every
        /// combination without wind.
        /// </summary>
        sealed class Governing
        {
            /// <summary>
            /// Starts below any real ratio so the first row always replaces it; still negative
            /// after the loop means no set of this kind was found, and no check is reported for it.
            /// </summary>
            public double Ratio = -1;
            public string Combination = "";
            /// <summary>
            /// V is the signed static sum, Vspec the spectrum part, Vabs = |V| + Vspec, v = Vabs /
            /// B, and Cap the factored capacity v was compared with.
            /// </summary>
            public double V, Vspec, Vabs, v, Cap;         // force [force], unit shear [force/length]
            public Cut Cut;
        }

        /// <summary>
        /// Returns early with Supported = false when the section is missing or not a stud wall, or
        /// when the wall is not vertical; otherwise both the sheathing check and the framing
        /// summary are attempted.
        /// </summary>
        public static AreaDesign DesignArea(DrawingModel model, DesignResults res, AreaElement a)
        {
            var sec = model.ShellSectionOf(a);
            var ad = new AreaDesign
            {
                Area = a, Material = model.GetMaterial(a.MaterialId),
                IsStudWall = true, IsWall = true, Section = sec,
            };
            string secName = sec != null ? sec.Name : "?";
            if (sec == null || !sec.StudWall)
            {
                ad.Supported = false;
                ad.NotSupportedReason = "The area's shell section is not a stud wall.";
                return ad;
            }
            // A vertical wall has a horizontal normal; a vertical normal component above 0.05
            // marks the wall as sloped.
            if (Math.Abs(a.GeometricNormal.Z) > 0.05)
            {
                ad.Supported = false;
                ad.NotSupportedReason = "Only vertical stud walls are checked for in-plane shear.";
                return ad;
            }

            // --- Shear wall (in-plane shear), AWC SDPWS 2021 §4.3.3 -------
            string shearBlock = null;
            // Both capacities are required even if only one kind of combination exists, because a
            // combination's kind is decided only inside ShearCheck.
            if (sec.NominalShearSeismic <= 0 || sec.NominalShearWind <= 0)
                shearBlock = "Enter the nominal unit shear capacities vs (seismic) and vw (wind) of one face from AWC SDPWS Table 4.3A in shell section "
                           + secName + " (Properties → Shell Sections) to check the sheathing.";
            // Only LRFD result sets that carry shell results can supply sheathing forces; sets
            // without shells are dropped here.
            var lrfd = DesignEngine.LrfdSets(res).FindAll(r => r.Shells.Count > 0);
            if (shearBlock == null && lrfd.Count == 0)
                shearBlock = "There is no strength (LRFD) load combination – Load Cases → Generate, or Design → Combinations.";
            // ShearCheck is reached only with vs and vw above zero and at least one set, so its
            // factored capacity is always positive.
            if (shearBlock == null) ShearCheck(model, a, sec, lrfd, ad);
            else
            {
                ad.Checks.Add(new DesignCheck
                {
                    Name = "In-Plane Shear", Clause = "§4.3.3", Group = SheathingGroup,
                    Demand = "not checked", Capacity = sec.NominalShearSeismic <= 0 || sec.NominalShearWind <= 0
                        ? "vs, vw not given" : "no LRFD combination",
                });
                // Lower-cases the first letter of the reason so it reads on after the dash;
                // shearBlock is never empty on this branch.
                ad.Notes.Add("Sheathing not checked – " + char.ToLowerInvariant(shearBlock[0]) + shearBlock.Substring(1));
            }

            // --- studs / posts as frame members of the stud group ---------
            Framing(model, res, ad);

            // An area left with only informational checks, or none, is reported as unsupported,
            // giving the sheathing reason when there is one.
            if (!ad.Checks.Exists(c => !c.Informational))
            {
                ad.Supported = false;
                ad.NotSupportedReason = shearBlock ?? "The wall has no designed studs and no sheathing check.";
            }
            return ad;
        }

        /// <summary>
        /// Splits the wall's shell elements into horizontal rows at each distinct element
        /// mid-height, projects each element's membrane forces onto the along-wall and vertical
        /// directions, sums shear times width per row and divides by the sheathed width. Element
        /// indices come from sets[0] and are reused to read forces in every other set.
        /// </summary>
        static void ShearCheck(DrawingModel model, AreaElement a, ShellSection sec,
                               List<AnalysisResult> sets, AreaDesign ad)
        {
            var u = model.Units;
            var secName = sec.Name;

            // local axes of the wall: along = horizontal in-plane, up
            Point3D normal = a.GeometricNormal;
            // Horizontal unit vector lying in the wall plane; it would collapse for a vertical
            // normal, which DesignArea excludes.
            Point3D along = Point3D.Cross(Point3D.UnitZ, normal).Normalized();
            var fr = a.LocalAxes;                    // Ex = along, Ey = up
            double cEx = Point3D.Dot(along, fr.Ex), cEy = Point3D.Dot(along, fr.Ey);
            double zEx = Point3D.Dot(Point3D.UnitZ, fr.Ex), zEy = Point3D.Dot(Point3D.UnitZ, fr.Ey);
            // Coefficients of a·N·b with a = along and b = up, written in the element's Ex/Ey
            // frame: Nsz = q11·Nx + q22·Ny + q12·Nxy. Example: Ex along and Ey up give cEx = 1,
            // zEy = 1 and the others 0, so q11 = q22 = 0, q12 = 1 and Nsz = Nxy. The result does
            // not depend on how the local axes are turned in the plane.
            double q11 = cEx * zEx, q22 = cEy * zEy, q12 = cEx * zEy + cEy * zEx;
            Point3D origin = a.Corners[0];
            // Distance along the wall from the first corner; only differences of it are used, for
            // widths and wall length.
            Func<Point3D, double> along0 = p => Point3D.Dot(p - origin, along);

            // elements: horizontal span (wall axis) and vertical height band
            var band = new List<double[]>();   // rows: tMin, tMax, zMin, zMax
            // Only elements of this area are kept, but i stays the index into the full shell list
            // so it can address forces in the other sets.
            for (int i = 0; i < sets[0].Shells.Count; i++)
            {
                if (sets[0].Shells[i].Area != a) continue;
                var n = new Point3D[4];
                double tMin = double.MaxValue, tMax = double.MinValue, zMin = double.MaxValue, zMax = double.MinValue;
                for (int k = 0; k < 4; k++)
                {
                    // Each element is read as four-noded; tMin..tMax is its horizontal extent and
                    // zMin..zMax its height band.
                    n[k] = sets[0].NodePositions[sets[0].Shells[i].Nodes[k]];
                    double t = along0(n[k]); tMin = Math.Min(tMin, t); tMax = Math.Max(tMax, t);
                    zMin = Math.Min(zMin, n[k].Z); zMax = Math.Max(zMax, n[k].Z);
                }
                // ad.Cells[i] and band[i] describe the same element; the later loops rely on this
                // pairing.
                ad.Cells.Add(new SlabCell { Index = i, Corners = n, Centre = sets[0].Shells[i].Centre });
                band.Add(new[] { tMin, tMax, zMin, zMax });
            }
            if (ad.Cells.Count == 0)
            {
                ad.Notes.Add("Sheathing not checked: the area has no shell elements in the analysis.");
                return;
            }

            // horizontal cuts: the element mid-heights, ordered
            double tol = Math.Max(1e-4, model.GeometryTolerance);
            var cuts = new List<double>();
            for (int i = 0; i < ad.Cells.Count; i++)
            {
                // A row is cut at each distinct mid-height, merged within tol, so a regular mesh
                // gives one row per element layer.
                double zc = (band[i][2] + band[i][3]) / 2;           // the element's height
                if (!cuts.Exists(h => Math.Abs(h - zc) < tol)) cuts.Add(zc);
            }
            cuts.Sort();

            var rows = new List<Cut>();
            foreach (var z0 in cuts)
            {
                var row = new Cut { Z = z0 };
                for (int i = 0; i < ad.Cells.Count; i++)
                {
                    // An element joins the row only if the cut lies inside its height band by more
                    // than tol/2; one whose top or bottom sits on the cut is left out. Example:
                    // bands 0–1 and 1–2 give cuts 0.5 and 1.5, each row holding only its own
                    // layer.
                    if (z0 <= band[i][2] + tol / 2 || z0 >= band[i][3] - tol / 2) continue;   // not spanning the cut
                    // Width is the element's projected extent along the wall.
                    double w = band[i][1] - band[i][0];
                    if (w <= 0) continue;
                    row.Cells.Add(ad.Cells[i]);
                    row.W.Add(w);
                    row.B += w;
                }
                if (row.B > tol) rows.Add(row);
            }

            // SheathedFaces is clamped: zero or a negative value counts as one face, anything
            // above 2 as two.
            int faces = Math.Max(1, Math.Min(2, sec.SheathedFaces));
            double vsc = sec.NominalShearSeismic * faces, vwc = sec.NominalShearWind * faces;

            var gov = new Governing();
            var govSpec = new Governing();
            foreach (var set in sets)
            {
                // Sets with a different element count are skipped because the indices taken from
                // sets[0] would not address the same elements.
                if (set.Shells.Count != sets[0].Shells.Count) continue;
                bool spec = set.Spectrum.Count > 0;
                // Spectrum sets are never treated as wind; they, like every combination without
                // wind or with any seismic case, are checked against vs in the seismic record.
                bool wind = !spec && HasWind(set.Loads != null ? set.Loads.Combination : null, model.LoadCases);
                double cap = (wind ? vwc : vsc) * PhiD;
                var gv = wind ? gov : govSpec;
                foreach (var row in rows)
                {
                    double v = 0, vS = 0;
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        int idx = row.Cells[i].Index;
                        var f = set.Shells[idx].Forces;
                        // Signed shear flow times width, so opposite flows within a row cancel;
                        // only the sum's magnitude is used below.
                        v += (q11 * f[5] + q22 * f[6] + q12 * f[7]) * row.W[i];
                        if (spec)
                        {
                            double sEx = 0, sEy = 0, sXy = 0;
                            foreach (var term in set.Spectrum)
                            {
                                sEx += Math.Abs(term.Factor) * term.Result.ShellForce(idx, 5, -1, term.Direction);
                                sEy += Math.Abs(term.Factor) * term.Result.ShellForce(idx, 6, -1, term.Direction);
                                sXy += Math.Abs(term.Factor) * term.Result.ShellForce(idx, 7, -1, term.Direction);
                            }
                            // Spectrum forces carry no sign, so factors and coefficients are taken
                            // in absolute value, giving a sum added on top of |v|. Example: q12 =
                            // 1, w = 2 and Σ|factor|·Nxy = 3 add 6 to vS.
                            vS += (Math.Abs(q11) * sEx + Math.Abs(q22) * sEy + Math.Abs(q12) * sXy) * row.W[i];
                        }
                    }
                    // Example: v = −10 and vS = 6 give vTot = 16; over b = 4 the unit shear is 4,
                    // and against a capacity of 8 the ratio is 0.5.
                    double vTot = Math.Abs(v) + vS;
                    double vRow = vTot / row.B;
                    double ratio = cap > 0 ? vRow / cap : double.PositiveInfinity;
                    // Each element keeps the highest ratio of any row and set it takes part in.
                    foreach (var cell in row.Cells)
                        if (ratio > cell.WallShearRatio) cell.WallShearRatio = ratio;
                    // Strictly greater, so among equal ratios the first set and the lowest row are
                    // kept.
                    if (ratio > gv.Ratio)
                    {
                        gv.Ratio = ratio; gv.V = v; gv.Vspec = vS; gv.Vabs = vTot;
                        gv.v = vRow; gv.Cap = cap; gv.Combination = set.Title; gv.Cut = row;
                    }
                }
            }

            // wall geometry
            double li = double.MaxValue, lj = double.MinValue, zi = double.MaxValue, zj = double.MinValue;
            foreach (var p in a.Corners)
            {
                li = Math.Min(li, along0(p)); lj = Math.Max(lj, along0(p));
                zi = Math.Min(zi, p.Z); zj = Math.Max(zj, p.Z);
            }
            // Extents of the area's corners; used only for the info text and the h/b value.
            double length = lj - li, height = zj - zi;
            int openings = 0;
            foreach (var op in model.Openings())
            {
                bool inside = true;
                // An opening counts only if all its corners lie in this area; it changes only a
                // note, never the computed shear.
                foreach (var p in op.Corners) if (!a.Contains(p, Math.Max(1e-6, model.GeometryTolerance))) { inside = false; break; }
                if (inside) openings++;
            }

            string group = SheathingGroup;
            string sx = u.LengthName, sv = u.LineLoadName;
            // Converts from model units to N/mm, then to plf, for the report text.
            Func<double, string> plf = x => DesignFormat.Num(x * u.ForceToN / u.LengthToMm * PlfPerNmm, 4) + " plf";
            // Wind is reported before seismic; a kind with no matching set is skipped.
            foreach (bool wind in new[] { true, false })
            {
                var gv = wind ? gov : govSpec;
                if (gv.Ratio < 0) continue;
                string tag = wind ? "vw" : "vs";
                double cap0 = wind ? sec.NominalShearWind : sec.NominalShearSeismic;
                var c = new DesignCheck
                {
                    Name = wind ? "In-Plane Shear (Wind)" : "In-Plane Shear (Seismic)",
                    Clause = $"§4.3.3, v ≤ φD·{tag}", Combination = gv.Combination, Group = group,
                    Demand = $"v = {DesignFormat.Num(gv.v, 4)} {sv}",
                    Capacity = $"φD·{tag} = {DesignFormat.Num(gv.Cap, 4)} {sv}",
                    Ratio = gv.Ratio,
                };
                var cut = gv.Cut;
                var st = c.Steps;
                st.Add($"Governing height: z = {DesignFormat.Num(cut.Z, 4)} {sx}, the horizontal cut through {cut.Cells.Count} element{(cut.Cells.Count == 1 ? "" : "s")} of the sheathing.");
                st.Add("Shear flow of the sheathing along the wall and up: Nsz = a·N·b from Nx, Ny, Nxy in the local axes (a = along the wall, b = up); story shear at the cut V = Σ Nsz·w, w = the element's width along the wall" + (gv.Vspec > 0 ? "; response spectrum: + Σ |Nsz|·w." : "."));
                st.Add($"Forces ({gv.Combination}): V = {DesignFormat.Num(Math.Abs(gv.V), 4)} {u.ForceName}" + (gv.Vspec > 0 ? $" + {DesignFormat.Num(gv.Vspec, 4)} {u.ForceName} (spectrum) = {DesignFormat.Num(gv.Vabs, 4)} {u.ForceName}" : "") + $"; sheathed length b = Σ w = {DesignFormat.Num(cut.B, 4)} {sx}.");
                st.Add($"Unit shear v = V / b = {DesignFormat.Num(gv.Vabs, 4)} / {DesignFormat.Num(cut.B, 4)} = {DesignFormat.Num(gv.v, 4)} {sv} ({plf(gv.v)}).");
                st.Add($"Nominal unit shear capacity, {(wind ? "wind" : "seismic")} (SDPWS Table 4.3A): {tag} = {DesignFormat.Num(cap0, 4)} {sv} ({plf(cap0)}) per face" + (faces == 2 ? $" × 2 faces (§4.3.3.2) = {DesignFormat.Num(cap0 * 2, 4)} {sv}" : "") + $"; φD = {DesignFormat.Num(PhiD, 2)}: φD·{tag} = {DesignFormat.Num(gv.Cap, 4)} {sv} ({plf(gv.Cap)}).");
                st.Add($"Ratio = v / (φD·{tag}) = {DesignFormat.Num(gv.v, 4)} / {DesignFormat.Num(gv.Cap, 4)} = {DesignFormat.Num(gv.Ratio, 3)}");
                ad.Checks.Add(c);
            }

            ad.Info.Add($"Shear wall, shell section {secName}: sheathing {(ad.Material != null ? ad.Material.Name : "?")}, {faces} face{(faces == 1 ? "" : "s")} × {DesignFormat.Num(sec.SheathingThickness * u.LengthToMm, 3)} mm; length {DesignFormat.Num(length, 4)} {sx}, height {DesignFormat.Num(height, 4)} {sx} (h/b = {DesignFormat.Num(length > 0 ? height / length : 0, 3)}).");
            ad.Info.Add($"AWC SDPWS 2021 §4.3.3, LRFD (the strength combinations): v ≤ φD·vs (seismic and combinations without wind) or φD·vw (combinations with wind), φD = {DesignFormat.Num(PhiD, 2)}; vs = {DesignFormat.Num(sec.NominalShearSeismic, 4)}, vw = {DesignFormat.Num(sec.NominalShearWind, 4)} {sv} per face ({plf(sec.NominalShearSeismic)}, {plf(sec.NominalShearWind)}).");
            if (openings > 0)
                ad.Notes.Add($"The wall has {openings} opening{(openings == 1 ? "" : "s")}: the unit shear at each height is taken over the sheathed length beside the openings (the analysis distributes the shear between the piers). The perforated shear wall method (Co, §4.3.3.5) and the force-transfer design around openings are not checked.");
            ad.Notes.Add("Not checked: the aspect-ratio limits and the reduction for narrow walls (§4.3.4), the hold-downs, the shear-wall deflection (§4.3.2), the nailing and the anchorage to the foundation.");
        }

        /// <summary>
        /// Collects the member designs hosted by this area, groups them by role, and for each role
        /// and check name reports the single worst supported member's check, copied under a group
        /// label naming the role's sections and codes.
        /// </summary>
        static void Framing(DrawingModel model, DesignResults res, AreaDesign ad)
        {
            var u = model.Units;
            var byRole = new Dictionary<string, List<MemberDesign>>();
            foreach (var d in res.Members)
            {
                // Members not hosted by this area, or with no stud-wall role, are ignored.
                if (d.Member == null || d.Member.HostAreaId != ad.Area.Id) continue;
                string role = StudWalls.RoleOf(model, d.Member);
                if (role == null) continue;
                List<MemberDesign> list;
                if (!byRole.TryGetValue(role, out list)) byRole[role] = list = new List<MemberDesign>();
                list.Add(d);
            }
            // Iterating StudWalls.Roles fixes the report order; a role outside that list is never
            // reported.
            foreach (string role in StudWalls.Roles)
            {
                List<MemberDesign> ms;
                if (!byRole.TryGetValue(role, out ms)) continue;
                var done = ms.FindAll(m => m.Supported);
                // Tells how many members of the role were not designed, quoting only the first
                // one's reason.
                if (done.Count < ms.Count)
                    ad.Notes.Add($"{role}: {ms.Count - done.Count} of {ms.Count} not designed – {ms.Find(m => !m.Supported).NotSupportedReason}");
                if (done.Count == 0) continue;

                // one group per member type – the most heavily stressed of
                // them governs; the position is given per member type (the
                // plate, the stud, the post).
                var secNames = new List<string>();
                var codes = new List<string>();
                foreach (var m in done)
                {
                    string sn = m.Section != null ? m.Section.Name : "?";
                    if (!secNames.Contains(sn)) secNames.Add(sn);
                    // Parentheses are stripped and blank codes dropped, so each distinct code
                    // appears once inside the group's own parentheses.
                    string code = (m.Code ?? "").Replace("(", "").Replace(")", "").Trim();
                    if (code.Length > 0 && !codes.Contains(code)) codes.Add(code);
                }
                string group = $"{role} – {string.Join(", ", secNames)} ({string.Join(", ", codes)})";
                var names = new List<string>();
                foreach (var m in done)
                    foreach (var c in m.Checks)
                        if (!c.Informational && !names.Contains(c.Name)) names.Add(c.Name);
                // Names are gathered across all members first, so a check present on only some
                // members is still reported.
                foreach (string name in names)
                {
                    MemberDesign worst = null;
                    DesignCheck wc = null;
                    // Ties keep the first member found.
                    foreach (var m in done)
                        foreach (var c in m.Checks)
                            if (c.Name == name && !c.Informational && (wc == null || c.Ratio > wc.Ratio)) { worst = m; wc = c; }
                    // Checks whose worst ratio is practically zero are omitted.
                    if (wc == null || wc.Ratio < 1e-6) continue;
                    var cc = new DesignCheck
                    {
                        Name = wc.Name, Clause = wc.Clause, Combination = wc.Combination, Group = group,
                        Demand = wc.Demand, Capacity = wc.Capacity, Force = wc.Force, Analysis = wc.Analysis,
                        Ratio = wc.Ratio,
                    };
                    // TrimEnd('s') removes every trailing s, singularising other role names by
                    // dropping them.
                    string noun = role == "Studs" ? "stud" : role == "Posts" ? "post" : role.ToLowerInvariant().TrimEnd('s');
                    // Studs and posts always get the critical member's position along the wall;
                    // other roles get only a count, and only when there is more than one member.
                    if (done.Count > 1 || role == "Studs" || role == "Posts")
                        cc.Steps.Add(role == "Studs" || role == "Posts"
                            ? $"Critical {noun}: at {DesignFormat.Num(StudWalls.PositionAlong(model, worst.Member), 4)} {u.LengthName} from the start of the wall ({done.Count} {role.ToLowerInvariant()})."
                            : $"Critical {noun}: {done.Count} {role.ToLowerInvariant()}.");
                    cc.Steps.AddRange(wc.Steps);
                    ad.Checks.Add(cc);
                }
            }
        }

        /// <summary>True when the combination has a wind case of non-zero
        /// factor and no seismic case – only such combinations govern vw; a
        /// combination without wind is checked against vs (SDPWS 4.3.3).</summary>
        static bool HasWind(LoadCombination c, IReadOnlyList<LoadCase> cases)
        {
            // A missing combination counts as not wind, so its sets are checked against vs.
            if (c == null) return false;
            bool wind = false;
            foreach (var t in c.Terms)
            {
                // Zero-factor terms make a combination neither wind nor seismic.
                if (t.Factor == 0) continue;
                foreach (var lc in cases)
                {
                    if (lc.Id != t.CaseId) continue;
                    // Any seismic case ends the search, so a combination with both wind and
                    // seismic counts as seismic; a term whose case id matches no case is ignored.
                    if (lc.Type == LoadCaseType.Seismic) return false;
                    if (lc.Type == LoadCaseType.Wind) wind = true;
                    break;
                }
            }
            return wind;
        }
    }
}
