/*
 * Reads a workbook's sheet grid into a drawing model, and writes a model back out as one sheet per
 * object family. Import runs in a fixed order. Materials come first, then sections, which look up
 * materials by name. Nodes are created only when something references them, then members,
 * surfaces, supports, releases, load cases, combinations and loads, each resolving earlier objects
 * through name dictionaries. Export builds every sheet as a header row plus data rows in memory
 * and hands the whole list to the workbook writer in one call. Unit conversions on export mirror
 * those on import: MN to kN, mm to m, mass to weight, and the local y/z swap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.IO;

/// <summary>
/// Exchange in SAF format: one workbook with a sheet per object family (points, curve members, 2D
/// members, supports, hinges, load cases, combinations and loads). Families that cannot be carried
/// are reported as skipped.
/// </summary>
public static class Saf
{
    /// <summary>Files that do not match the template surface as a <see cref="FormatException"/> naming the
    /// missing sheet.</summary>
    public static ExchangeResult Import(DrawingModel model, Stream xlsx)
    {
        // An unreadable archive is rethrown as a FormatException, so callers handle unreadable
        // files and files missing a required sheet through the same exception type.
        Dictionary<string, List<List<string>>> sheets;
        try { sheets = MiniXlsx.Read(xlsx); }
        catch (InvalidDataException e) { throw new FormatException($"The file could not be read as an Excel workbook: {e.Message}"); }
        // The stream overload only parses; all model building happens in the grid overload.
        return Import(model, sheets);
    }

    /// <summary>Same, over the sheet grid.</summary>
    public static ExchangeResult Import(DrawingModel model,
        IDictionary<string, List<List<string>>> sheets)
    {
        // The sheets are copied into a case-insensitive dictionary so that sheet names match
        // whatever their case. Sheet returns null for an absent sheet, and every optional family
        // below checks for that null.
        var book = new Dictionary<string, List<List<string>>>(StringComparer.OrdinalIgnoreCase);
        foreach (var kv in sheets) book[kv.Key] = kv.Value;
        SheetTable Sheet(string name) => book.TryGetValue(name, out var g) ? new SheetTable(g) : null;

        // The point sheet is the only required one; every other family is optional.
        SheetTable nodeSheet = Sheet("StructuralPointConnection")
            ?? throw new FormatException("This is not a SAF file: it has no sheet \"StructuralPointConnection\".");
        var res = new ExchangeResult { Program = "SAF" };
        // Emptiness is tested before anything is added, because the load-case step below needs to
        // know whether the model held user content before this import.
        bool empty = ExchangeUtil.IsEmpty(model);

        // ---- materials (by name — the curve members reference them that way) ----
        var mats = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
        // Material rows are always added as new materials with fresh ids, never merged with
        // existing ones of the same name; the dictionary keeps the last row of a repeated name.
        var matSh = Sheet("StructuralMaterial");
        if (matSh != null)
            foreach (var r in matSh.Rows)
            {
                string name = matSh.Text(r, "Name");
                string type = matSh.Text(r, "Type").ToLowerInvariant();
                // The type is chosen by prefix of the lower-cased text, so "Steel S355" gives
                // Steel and any unrecognised text gives Other.
                Material m = Material.Create(type.StartsWith("concrete") ? MaterialType.Concrete
                    : type.StartsWith("steel") ? MaterialType.Steel
                    : type.StartsWith("alumin") ? MaterialType.Aluminum
                    : type.StartsWith("timber") ? MaterialType.Timber : MaterialType.Other);
                m.Id = ExchangeUtil.NextMaterialId(model);
                m.Name = name;
                // Each numeric column falls back to a sentinel when blank: 0 for E, mass and
                // expansion, and -1 for Poisson. A sentinel leaves the default from
                // Material.Create in place.
                double E = matSh.Num(r, "E modulus [MPa]", 0);              // MPa == N/mm²
                double nu = matSh.Num(r, "Poisson Coefficient", -1);
                double gamma = matSh.Num(r, "Unit mass [kg/m3]", 0);        // mass per unit volume
                double alpha = matSh.Num(r, "Thermal expansion [1/K]", 0);
                // The stored modulus is 1000 times the MPa value, so 210000 MPa becomes 210000000;
                // export divides by 1000 to restore it.
                if (E > 0) m.E = E * 1000;
                if (nu >= 0) m.Nu = nu;
                else
                {
                    double G = matSh.Num(r, "G modulus [MPa]", 0);
                    // Without a Poisson column, nu is recovered from E = 2G(1+nu) and clamped to
                    // [0, 0.49]. For example, E 210000 and G 81000 give 210000/162000 - 1 ≈ 0.296.
                    if (E > 0 && G > 0) m.Nu = Math.Max(0, Math.Min(0.49, E / (2 * G) - 1));
                }
                // For example, 7850 kg/m³ × 9.80665 / 1000 ≈ 76.98 kN/m³.
                if (gamma > 0) m.UnitWeight = gamma * Analysis.EigenAnalysis.G / 1000;       // mass → self weight in kN/m³ (force/volume)
                if (alpha > 0) m.Alpha = alpha;
                string grade = matSh.Text(r, "Quality");
                // The strength parsers return 0 for an unrecognised grade, and 0 keeps the default
                // yield or concrete strength.
                if (m is SteelMaterial st) { double fy = Grade(grade, 'S'); if (fy > 0) st.Fy = fy; }
                if (m is ConcreteMaterial cm) { double fc = ConcreteGrade(grade); if (fc > 0) cm.Fc28 = fc; }
                model.Materials.Add(m);
                mats[name] = m;
                res.Materials++;
            }
        // The fallback material is the first in the whole model. That may be a material that
        // existed before the import, and it is null when the model has none at all.
        Material defMat = model.Materials.Count > 0 ? model.Materials[0] : null;
        Material MatOf(string name)
        {
            // Only the text before the first ';' is used as the material name, so "S235; extra"
            // resolves to "S235". An unknown or null name falls back to the default material.
            if (name != null && mats.TryGetValue(name.Split(';')[0].Trim(), out var m)) return m;
            return defMat;
        }

        // ---- cross sections ----
        var sections = new Dictionary<string, Section>(StringComparer.OrdinalIgnoreCase);
        var secSh = Sheet("StructuralCrossSection");
        if (secSh != null)
            foreach (var r in secSh.Rows)
            {
                string name = secSh.Text(r, "Name");
                Material m = MatOf(secSh.Text(r, "Material"));
                // When no material resolves, the section is bound to material id 1.
                Section s = SectionFrom(secSh, r, name, m != null ? m.Id : 1, res);
                s.Id = ExchangeUtil.NextSectionId(model);
                model.Sections.Add(s);
                sections[name] = s;
                res.Sections++;
            }

        // ---- nodes ----
        var nodes = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
        // Coordinates are collected up front, but a model node is only made when a member,
        // surface, support or load names the point. Points that nothing references never enter the
        // model.
        var points = new Dictionary<string, Point3D>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in nodeSheet.Rows)
            points[nodeSheet.Text(r, "Name")] = new Point3D(nodeSheet.Num(r, "Coordinate X [m]", 0),
                nodeSheet.Num(r, "Coordinate Y [m]", 0), nodeSheet.Num(r, "Coordinate Z [m]", 0));
        // Resolves a point name to a node, caching by the trimmed name. It returns null for names
        // missing from the point sheet, and callers treat that null as a missing node.
        Node Node(string name)
        {
            name = name.Trim();
            if (nodes.TryGetValue(name, out var n)) return n;
            if (!points.TryGetValue(name, out var p)) return null;      // undefined reference
            int before = model.Nodes.Count;
            // Points within 1e-9 of an existing node reuse that node. The count rises only when
            // the node list actually grew, so merged points are not counted as imported nodes.
            n = model.GetOrCreateNode(p, 1e-9);
            if (model.Nodes.Count > before) res.Nodes++;
            return nodes[name] = n;
        }

        // ---- members ----
        var members = new Dictionary<string, Member>(StringComparer.OrdinalIgnoreCase);
        var lineSh = Sheet("StructuralCurveMember");
        if (lineSh != null)
            foreach (var r in lineSh.Rows)
            {
                string name = lineSh.Text(r, "Name");
                // The polyline vertices are in "Nodes" (begin, segment vertices, end) and the per-piece
                // type in "Segments" ("Line" / "Circular Arc"); without vertices the begin and end nodes are used.
                List<string> verts = List(lineSh.Text(r, "Nodes"));
                string begin = lineSh.Text(r, "Begin node"), end = lineSh.Text(r, "End node");
                // Fewer than two listed vertices falls back to the begin and end columns, even
                // when one of those is blank.
                if (verts.Count < 2) verts = new List<string> { begin, end };
                List<string> segs = List(lineSh.Text(r, "Segments"));

                var made = new List<Member>();
                // The arc path is taken only for exactly one "Circular…" segment over exactly
                // three vertices: begin, midpoint, end. Every other combination goes through the
                // straight-piece loop.
                bool arcPoly = segs.Count == 1 && segs[0].StartsWith("Circular", StringComparison.OrdinalIgnoreCase) && verts.Count == 3;
                if (arcPoly)
                {
                    Node a = Node(verts[0]), b = Node(verts[2]);
                    // The middle vertex is read from the raw coordinates and is not made into a
                    // model node; only the two ends become nodes.
                    if (a == null || b == null || !points.TryGetValue(verts[1], out var mid))
                    {
                        res.Skip("members with missing nodes", 1); continue;
                    }
                    // A circular arc given by begin, midpoint and end: the bulge is the sagitta over the
                    // chord, with the sign that puts the arc's midpoint nearest the given one.
                    Point3D plane = Point3D.Cross(mid - a.Position, b.Position - a.Position);
                    // Three collinear points give a zero cross product, so the arc degenerates to
                    // a straight line.
                    if (plane.Length < 1e-12) made.Add(model.AddLine(a, b));
                    else
                    {
                        plane = plane.Normalized();
                        double chord = (b.Position - a.Position).Length;
                        // Worked example: ends (0,0,0) and (10,0,0) with the given point (5,2,0)
                        // give chord 10, s = 2 and bulge 0.2. Both signs are evaluated at fraction
                        // 0.5, and the one whose point lands nearer (5,2,0) is kept.
                        double s = (mid - (a.Position + b.Position) * 0.5).Length;
                        double bulge0 = s / chord, posSide = Math.Abs((ArcElement.PointOnArc(a.Position, b.Position, bulge0, plane, 0.5) - mid).Length),
                            negSide = Math.Abs((ArcElement.PointOnArc(a.Position, b.Position, -bulge0, plane, 0.5) - mid).Length);
                        made.Add((ArcElement)model.AddArc(a, b, negSide < posSide ? -bulge0 : bulge0, plane));
                    }
                }
                else
                {
                    if (segs.Exists(x => !x.StartsWith("Line", StringComparison.OrdinalIgnoreCase)))
                        res.Warn($"Member {name}: curved segments other than one circular arc come in as straight pieces between their nodes.");
                    for (int i = 0; i + 1 < verts.Count; i++)
                    {
                        Node a = Node(verts[i]), b = Node(verts[i + 1]);
                        // Pieces between a missing node or two names that resolve to the same node
                        // are dropped silently; only a row that yields no pieces at all is counted
                        // as skipped.
                        if (a == null || b == null || a == b) continue;
                        made.Add(model.AddLine(a, b));
                    }
                }
                if (made.Count == 0) { res.Skip("members with missing nodes", 1); continue; }

                string lcs = lineSh.Text(r, "LCS").ToLowerInvariant();
                // These coordinates are the reference vector or point for the member's local axes,
                // read once per row and shared by all of its pieces.
                Point3D ref_ = new Point3D(lineSh.Num(r, "Coordinate X [m]", 0), lineSh.Num(r, "Coordinate Y [m]", 0), lineSh.Num(r, "Coordinate Z [m]", 0));
                double angle = lineSh.Num(r, "LCS Rotation [deg]", 0);
                string behaviour = lineSh.Text(r, "Behaviour in analysis").ToLowerInvariant();
                string layer = lineSh.Text(r, "Layer");
                // The four end eccentricities are only tested for being nonzero. They are reported
                // as skipped once per row and never applied to the member.
                bool havePros = Math.Abs(lineSh.Num(r, "Analysis Y Eccentricity of Beg Node [mm]", 0)) + Math.Abs(lineSh.Num(r, "Analysis Z Eccentricity of Beg Node [mm]", 0))
                    + Math.Abs(lineSh.Num(r, "Analysis Y Eccentricity of End Node [mm]", 0)) + Math.Abs(lineSh.Num(r, "Analysis Z Eccentricity of End Node [mm]", 0)) > 0;
                if (havePros) res.Skip("member eccentricities", 1);

                foreach (var m in made)
                {
                    // A section name not found in the section sheet leaves the member's section id
                    // unchanged.
                    if (sections.TryGetValue(lineSh.Text(r, "Cross section"), out var s)) m.SectionId = s.Id;
                    // The file's rotation angle is added to the angle implied by the reference
                    // vector before normalising, so each piece of a polyline gets its own beta
                    // from its own direction.
                    m.BetaDeg = Normalise(SafBeta(m, lcs, ref_) + angle);
                    // Any behaviour text containing "axial" or "only", such as "Axial force only",
                    // turns the piece into a truss element.
                    if (behaviour.Contains("axial") || behaviour.Contains("only")) m.Kind = LineElementKind.Truss;
                    if (layer.Length > 0) m.Group = layer;
                    res.Members++;
                }

                // The first piece is keyed by the row name and later pieces by name#1, name#2 and
                // so on. Releases and loads that name the row therefore reach only the first
                // piece.
                members[name] = made[0];
                if (made.Count > 1) for (int i = 1; i < made.Count; i++) members[name + "#" + i] = made[i];
                string type = lineSh.Text(r, "Type").ToLowerInvariant();
                // "column" is tested before the beam words. A type containing none of them keeps
                // whatever design role the member already had.
                foreach (var m in made)
                    m.DesignRole = type.Contains("column") ? MemberRole.Column
                        : type.Contains("beam") || type.Contains("rafter") || type.Contains("purlin") ? MemberRole.Beam
                        : m.DesignRole;
            }

        // ---- surfaces (2D members) ----
        var areas = new Dictionary<string, AreaElement>(StringComparer.OrdinalIgnoreCase);
        var surfSh = Sheet("StructuralSurfaceMember");
        if (surfSh != null)
            foreach (var r in surfSh.Rows)
            {
                // Corners may create nodes for earlier vertices before failing on an undefined
                // one. The surface is then skipped, but those nodes stay in the model.
                List<Node> ring = Corners(surfSh.Text(r, "Nodes"), List(surfSh.Text(r, "Edges")), Node, res);
                if (ring == null || ring.Count < 3) { res.Skip("2D members with fewer than 3 nodes", 1); continue; }
                AreaElement a = model.AddArea(ring);
                // The thickness keeps only the text before the first ';'. When the cell contains
                // ':', the part after the colon is used, so "0:250; 1:300" reads 250. A blank cell
                // reads 200. The value in mm is divided by 1000 below.
                double t = SheetTable.ParseNum(surfSh.Text(r, "Thickness [mm]").Split(';')[0].Split(':')[surfSh.Text(r, "Thickness [mm]").Contains(":") ? 1 : 0], 200);
                if (!surfSh.Text(r, "Thickness type").StartsWith("Constant", StringComparison.OrdinalIgnoreCase) && surfSh.Text(r, "Thickness type").Length > 0)
                    res.Skip("variable thickness (the first value is used)", 1);
                a.Thickness = t / 1000;
                Material m = MatOf(surfSh.Text(r, "Material"));
                if (m != null) a.MaterialId = m.Id;
                string behaviour = surfSh.Text(r, "Behavior in analysis").ToLowerInvariant();
                if (behaviour.StartsWith("membrane")) a.Kind = ShellKind.Membrane;
                else if (behaviour.StartsWith("orthotropic") || behaviour.StartsWith("press")) res.Skip("orthotropic / press-only 2D members (read as isotropic)", 1);
                if (surfSh.Text(r, "Layer").Length > 0) a.Group = surfSh.Text(r, "Layer");
                Point3D origin = new Point3D(surfSh.Num(r, "Coordinate X [m]", 0), surfSh.Num(r, "Coordinate Y [m]", 0), surfSh.Num(r, "Coordinate Z [m]", 0));
                string lcsType = surfSh.Text(r, "LCS Type").ToLowerInvariant();
                // Only the "x by vector" form with a nonzero vector sets an angle; every other LCS
                // type keeps the area's default axes.
                if (origin.Length > 1e-9 && lcsType.StartsWith("x by vector"))
                {
                    var f = a.LocalAxes;
                    // The vector is projected onto the plate plane by removing its normal
                    // component, and the angle is measured from local x toward local y. A vector
                    // along the plate's Ey gives 90° before the file rotation is added.
                    Point3D ex = origin - f.Ez * Point3D.Dot(origin, f.Ez);
                    if (ex.Length > 1e-9)
                        a.AngleDeg = Normalise(Math.Atan2(Point3D.Dot(ex, f.Ey), Point3D.Dot(ex, f.Ex)) * 180 / Math.PI + surfSh.Num(r, "LCS Rotation [deg]", 0));
                }
                // As with members, a nonzero eccentricity is only reported as skipped, never
                // applied.
                if (Math.Abs(surfSh.Num(r, "Analysis Z Eccentricity [mm]", 0)) > 0) res.Skip("2D member eccentricities", 1);
                areas[surfSh.Text(r, "Name")] = a;
                res.Areas++;
            }
        var openSh = Sheet("StructuralSurfaceMemberOpening");
        if (openSh != null)
            foreach (var r in openSh.Rows)
            {
                List<Node> ring = Corners(openSh.Text(r, "Nodes"), List(openSh.Text(r, "Edges")), Node, res);
                if (ring == null || ring.Count < 3) { res.Skip("openings with fewer than 3 nodes", 1); continue; }
                // Openings are added to the model without naming a host surface, so the 2D Member
                // column is not read.
                model.AddOpening(ring);
                res.Openings++;
            }

        // ---- point supports ----
        var supSh = Sheet("StructuralPointSupport");
        if (supSh != null)
            foreach (var r in supSh.Rows)
            {
                Node n = Node(supSh.Text(r, "Node"));
                if (n == null) continue;
                string[] dof = { "ux", "uy", "uz", "fix", "fiy", "fiz" };
                string[] moa = { "Stiffness X [MN/m]", "Stiffness Y [MN/m]", "Stiffness Z [MN/m]", "Stiffness Fix [MNm/rad]", "Stiffness Fiy [MNm/rad]", "Stiffness Fiz [MNm/rad]" };
                for (int d = 0; d < 6; d++)
                {
                    string v = supSh.Text(r, dof[d]).ToLowerInvariant();
                    // Rigid fixes the direction. Compression- or tension-only values, which
                    // contain "only" and do not start with "flexible", are also fixed and reported
                    // as skipped.
                    n.Fix[d] = v.StartsWith("rigid") || (v.Contains("only") && !v.StartsWith("flexible"));
                    // A spring is set only for flexible or "non…" values. Other values leave any
                    // spring already on the node untouched. A stiffness of 5 MN/m becomes 5000.
                    if (v.StartsWith("flexible") || v.StartsWith("non")) n.Spring[d] = supSh.Num(r, moa[d], 0) * 1000;   // MN|MNm → kN|kN·m
                    // The skip is counted once per affected direction, not once per support.
                    if (v.Contains("only")) res.Skip("compression / tension-only supports (read as rigid)", 1);
                }
                res.Supports++;
            }

        // ---- hinge releases (per-end) ----
        var relSh = Sheet("RelConnectsStructuralMember");
        if (relSh != null)
            foreach (var r in relSh.Rows)
            {
                // Rows naming an unknown member are ignored without being reported. A split member
                // matches only its first piece.
                if (!members.TryGetValue(relSh.Text(r, "Member"), out var m)) continue;
                string pos = relSh.Text(r, "Position").ToLowerInvariant();
                // The file's y and z column names sit at swapped positions so that they land in
                // the model's own direction order, where the file's local z is the model's local
                // y. Export writes them back with the inverse mapping.
                string[] dof = { "ux", "uz", "uy", "fix", "fiz", "fiy" };   // indices 0..5 in our own Dof order
                for (int d = 0; d < 6; d++)
                {
                    string v = relSh.Text(r, dof[d]).ToLowerInvariant();
                    bool free = v.StartsWith("free");
                    bool flexible = v.StartsWith("flexible");
                    if (flexible) res.Skip("flexible member hinges (read as free)", 1);
                    // A position of "end" touches only the j end and "begin" only the i end; any
                    // other text applies the release to both ends. Non-free values overwrite an
                    // earlier release with false.
                    if (pos != "end") m.ReleaseI[d] = free || flexible;
                    if (pos != "begin") m.ReleaseJ[d] = free || flexible;
                }
            }

        // ---- load cases then combinations ----
        SheetTable caseSh = Sheet("StructuralLoadCase");
        // Replace the default load cases of an empty model when the file carries some.
        if (empty && caseSh != null && caseSh.Rows.Count > 0) { model.LoadCases.Clear(); model.Combinations.Clear(); }
        var cases = new Dictionary<string, LoadCase>(StringComparer.OrdinalIgnoreCase);
        if (caseSh != null)
            foreach (var r in caseSh.Rows)
            {
                string name = caseSh.Text(r, "Name");
                string action = caseSh.Text(r, "Action type").ToLowerInvariant();
                string load = caseSh.Text(r, "Load type").ToLowerInvariant();
                // The load type wins over the action type, so a wind case marked Permanent is
                // still typed Wind. Only when the load type names none of wind, snow or seismic
                // does the action decide between Dead, Live and Other.
                var type = load.Contains("wind") ? LoadCaseType.Wind
                    : load.Contains("snow") ? LoadCaseType.Snow
                    : load.Contains("seismic") ? LoadCaseType.Seismic
                    : action.StartsWith("permanent") ? LoadCaseType.Dead
                    : action.StartsWith("variable") ? LoadCaseType.Live : LoadCaseType.Other;
                LoadCase c = ExchangeUtil.CaseNamed(model, name, type, res);
                c.Type = type;
                // Self weight is switched on, but never off, for a load type starting "self".
                if (load.StartsWith("self")) c.SelfWeight = 1;
                c.Description = caseSh.Text(r, "Description");
                cases[name] = c;
            }
        // The model always leaves import with at least one load case and with an active case that
        // exists.
        if (model.LoadCases.Count == 0) model.LoadCases.Add(new LoadCase { Id = 1, Name = "D", Type = LoadCaseType.Dead, SelfWeight = 1 });
        if (model.GetLoadCase(model.ActiveLoadCaseId) == null) model.ActiveLoadCaseId = model.LoadCases[0].Id;
        // Resolves a case name used by combinations and loads. An unknown name creates a new case
        // of type Other, and a blank name creates one called "LC". The result is cached under the
        // name as written, so every blank reference shares one case.
        LoadCase CaseByName(string name)
        {
            if (cases.TryGetValue(name, out var c)) return c;
            c = ExchangeUtil.CaseNamed(model, name.Length > 0 ? name : "LC", LoadCaseType.Other, res);
            return cases[name] = c;
        }

        var combSh = Sheet("StructuralLoadCombination");
        if (combSh != null)
            foreach (var r in combSh.Rows)
            {
                string cat = combSh.Text(r, "Category").ToLowerInvariant();
                // "According to national standard" rows hold no terms of their own; they are generated
                // in the drawing instead (Load cases → Combinations).
                if (cat.StartsWith("according"))
                {
                    res.Skip("combinations 'according to national standard' (generate them in Load cases → Combinations)", 1);
                    continue;
                }
                var combo = new LoadCombination
                {
                    Id = ExchangeUtil.NextComboId(model), Name = combSh.Text(r, "Name"),
                    Type = cat.StartsWith("sls") ? CombinationType.Service : CombinationType.Strength,
                };
                // Term columns are probed from 1 up to 99. A blank cell in an existing column
                // moves on to the next index. The loop stops at the first index for which neither
                // "Load case name i" nor "Load case i" is a column at all.
                for (int i = 1; i <= 99; i++)
                {
                    string caseName = combSh.Text(r, "Load case name " + i);
                    if (caseName.Length == 0) caseName = combSh.Text(r, "Load case " + i);
                    if (caseName.Length == 0)
                    {
                        if (combSh.Col("Load case name " + i) < 0 && combSh.Col("Load case " + i) < 0) break;
                        continue;
                    }
                    // Factor and multiplier each default to 1 when blank and are multiplied. A
                    // factor of 1.35 with multiplier 0.7 gives 0.945.
                    double factor = combSh.Num(r, "Load factor " + i, 1) * combSh.Num(r, "Multiplier " + i, 1);
                    combo.Terms.Add(new CombinationTerm(CaseByName(caseName).Id, factor));
                }
                // A combination with no terms is not added.
                if (combo.Terms.Count > 0) { model.Combinations.Add(combo); res.Combinations++; }
            }

        // ---- loads ----
        var pointSh = Sheet("StructuralPointAction");
        if (pointSh != null)
            foreach (var r in pointSh.Rows)
            {
                LoadCase c = CaseByName(pointSh.Text(r, "Load case"));
                Point3D v = Vector(pointSh, r, "Direction", "Value [kN]", "Vector (X;Y;Z) [kN]");
                bool local = pointSh.Text(r, "Coordinate system").StartsWith("local", StringComparison.OrdinalIgnoreCase);
                if (pointSh.Text(r, "Force action").StartsWith("on beam", StringComparison.OrdinalIgnoreCase))
                {
                    // The member is looked up by "Reference member" first and then by "Member";
                    // rows naming neither are dropped uncounted.
                    if (!members.TryGetValue(pointSh.Text(r, "Reference member"), out var m)) m = members.TryGetValue(pointSh.Text(r, "Member"), out var m2) ? m2 : null;
                    if (m == null) continue;
                    double t = Position(pointSh, r, "Position x [m]", m.Length, 0.5);
                    // Local vectors are remapped from the file's axes to the model's: file (x, y,
                    // z) becomes (x, z, -y). Export applies the inverse.
                    if (local) v = new Point3D(v.X, v.Z, -v.Y);                            // file local z is our local y
                    int times = Math.Max(1, (int)pointSh.Num(r, "Repeat (n)", 1));
                    // The spacing is turned into a fraction of the length. For example, a start of
                    // 0.25 on an 8 m member with delta 2 m and n = 3 puts loads at 0.25, 0.5 and
                    // 0.75. Any position past the ends is clamped to 0 or 1.
                    double step = pointSh.Num(r, "Delta x [m]", 0) / Math.Max(1e-12, m.Length);
                    for (int i = 0; i < times; i++)
                        ExchangeUtil.MemberLoadFor(m, c.Id).Points.Add(new MemberPointLoad
                        {
                            Position = Math.Max(0, Math.Min(1, t + i * step)),
                            Px = v.X, Py = v.Y, Pz = v.Z,
                            Axes = local ? LoadAxes.Local : LoadAxes.Global,
                        });
                }
                else
                {
                    Node n = Node(pointSh.Text(r, "Reference node").Length > 0 ? pointSh.Text(r, "Reference node") : pointSh.Text(r, "Node"));
                    if (n == null) continue;
                    var load = ExchangeUtil.NodeLoadFor(n, c.Id);
                    // Node loads are accumulated into the case's existing nodal load and added as
                    // given; the row's coordinate system is not consulted.
                    load.F[0] += v.X; load.F[1] += v.Y; load.F[2] += v.Z;
                }
                res.Loads++;
            }
        var momentSh = Sheet("StructuralPointMoment");
        if (momentSh != null && momentSh.Rows.Count > 0)
            foreach (var r in momentSh.Rows)
            {
                LoadCase c = CaseByName(momentSh.Text(r, "Load case"));
                Point3D v = Vector(momentSh, r, "Direction", "Value [kNm]", "Vector (X;Y;Z) [kNm]");
                Node n = Node(momentSh.Text(r, "Reference node").Length > 0 ? momentSh.Text(r, "Reference node") : momentSh.Text(r, "Node"));
                // Moments are applied only at nodes. A missing node or an "on beam" moment is
                // reported as skipped.
                if (n == null || momentSh.Text(r, "Force action").StartsWith("on beam", StringComparison.OrdinalIgnoreCase)) { res.Skip("point moments on members", 1); continue; }
                var load = ExchangeUtil.NodeLoadFor(n, c.Id);
                load.F[3] += v.X; load.F[4] += v.Y; load.F[5] += v.Z;
                res.Loads++;
            }
        var curveSh = Sheet("StructuralCurveAction");
        if (curveSh != null)
            foreach (var r in curveSh.Rows)
            {
                // Line loads that are not on a beam (e.g. on a 2D member's edge) are skipped.
                if (!curveSh.Text(r, "Force action").StartsWith("on beam", StringComparison.OrdinalIgnoreCase))
                { res.Skip("line loads on 2D member edges", 1); continue; }
                if (!members.TryGetValue(curveSh.Text(r, "Member"), out var m)) continue;
                LoadCase c = CaseByName(curveSh.Text(r, "Load case"));
                bool trapez = curveSh.Text(r, "Distribution").StartsWith("trapez", StringComparison.OrdinalIgnoreCase);
                Point3D w1 = Vector(curveSh, r, "Direction", "Value 1 [kN/m]", "Vector 1(X;Y;Z) [kN/m]");
                Point3D w2 = trapez ? Vector(curveSh, r, "Direction", "Value 2 [kN/m]", "Vector 2(X;Y;Z) [kN/m]") : w1;
                bool local = curveSh.Text(r, "Coordinate system").StartsWith("local", StringComparison.OrdinalIgnoreCase);
                // The same file-to-model remap as point loads is applied to both end intensities.
                if (local) { w1 = new Point3D(w1.X, w1.Z, -w1.Y); w2 = new Point3D(w2.X, w2.Z, -w2.Y); }
                // Projection is applied only to global loads. Each global component is scaled by
                // the sine of the angle between its axis and the member. For example, a vertical
                // 10 kN/m on a member along (4, 0, 3), length 5, becomes 10 × 4/5 = 8 kN/m.
                bool projected = curveSh.Text(r, "Location").StartsWith("projection", StringComparison.OrdinalIgnoreCase) && !local;
                if (projected)
                {
                    Point3D d = m.N2.Position - m.N1.Position; double L = Math.Max(1e-12, d.Length);
                    Func<Point3D, Point3D> shadow = W => new Point3D(
                        W.X * Math.Sqrt(d.Y * d.Y + d.Z * d.Z) / L,
                        W.Y * Math.Sqrt(d.X * d.X + d.Z * d.Z) / L,
                        W.Z * Math.Sqrt(d.X * d.X + d.Y * d.Y) / L);
                    w1 = shadow(w1); w2 = shadow(w2);
                }
                // Start and end default to the whole member. A reversed pair is swapped together
                // with its intensities, and both are clamped to [0, 1] when stored.
                double a = Position(curveSh, r, "Start point [m]", m.Length, 0.0), b = Position(curveSh, r, "End point [m]", m.Length, 1.0);
                if (b < a) { (a, b) = (b, a); (w1, w2) = (w2, w1); }
                ExchangeUtil.MemberLoadFor(m, c.Id).Patches.Add(new DistributedPatch
                {
                    Start = Math.Max(0, a), End = Math.Min(1, b),
                    Axes = local ? LoadAxes.Local : LoadAxes.Global,
                    Wx1 = w1.X, Wy1 = w1.Y, Wz1 = w1.Z, Wx2 = w2.X, Wy2 = w2.Y, Wz2 = w2.Z,
                });
                res.Loads++;
            }
        var surfSA = Sheet("StructuralSurfaceAction");
        if (surfSA != null)
            foreach (var r in surfSA.Rows)
            {
                // Rows not "on 2D member", rows mentioning a region, and rows whose 2D member name
                // is not among the imported areas are all reported under the same skip.
                string form = surfSA.Text(r, "Force action");
                // Only loads on a whole 2D member are read; loads on regions are skipped.
                if (!(form.StartsWith("on 2d member", StringComparison.OrdinalIgnoreCase) && !form.ToLowerInvariant().Contains("region")) ||
                    !areas.TryGetValue(surfSA.Text(r, "2D Member"), out var area)) { res.Skip("surface loads on regions / distributions", 1); continue; }
                LoadCase c = CaseByName(surfSA.Text(r, "Load case"));
                double value = surfSA.Num(r, "Value [kN/m2]", 0);
                string dir = surfSA.Text(r, "Direction").ToUpperInvariant();
                var load = ExchangeUtil.AreaLoadFor(area, c.Id);
                // In local axes only the normal (Z) direction becomes pressure. Globally X and Y
                // go to Gx and Gy, and any other direction text is taken as Z.
                if (surfSA.Text(r, "Coordinate system").StartsWith("local", StringComparison.OrdinalIgnoreCase))
                {
                    // In local axes only the load along the plate's normal is read; in-plane local
                    // directions are skipped.
                    if (dir == "Z") load.Pressure += value;
                    else { res.Skip("in-plane surface loads in local axes", 1); continue; }
                }
                else if (dir == "X") load.Gx += value;
                else if (dir == "Y") load.Gy += value;
                else load.Gz += value;
                // A global Z load on the projected area already holds the full value in Gz. Adding
                // value × (n - 1) leaves value × |Ez.Z| in total, so -1 kN/m² on a plate whose
                // normal has Z component 0.8 contributes -0.8.
                if (surfSA.Text(r, "Location").StartsWith("projection", StringComparison.OrdinalIgnoreCase) && dir == "Z")
                {
                    double n = Math.Abs(area.LocalAxes.Ez.Z);
                    if (!surfSA.Text(r, "Coordinate system").StartsWith("local", StringComparison.OrdinalIgnoreCase))
                        load.Gz += value * (n - 1);
                }
                res.Loads++;
            }

        // ---- skipped families ----
        foreach (string extra in new[] { "StructuralCurveMemberVarying", "StructuralCurveMemberRib", "StructuralSurfaceMemberRegion", "StructuralCurveConnection", "StructuralSurfaceConnection", "StructuralEdgeConnection", "RelConnectsSurfaceEdge", "RelConnectsRigidCross", "RelConnectsRigidLink", "RelConnectsRigidMember", "StructuralCurveActionThermal", "StructuralSurfaceActionThermal", "StructuralSurfaceActionFree", "StructuralProxyElement" })
        {
            // Families that are never read are reported with their row counts so the result lists
            // what was left out.
            var sh = Sheet(extra);
            if (sh != null && sh.Rows.Count > 0) res.Skip(extra, sh.Rows.Count);
        }
        // Called once at the end, after every area has been created.
        model.EnsureShellSections();
        return res;
    }

    // ---------------------------------------------------------------------
    // Export
    // ---------------------------------------------------------------------

    public static void Export(DrawingModel model, Stream output)
    {
        // Each entry is a sheet name with its rows, header first. Sheets are written in the order
        // they are added.
        var sheets = new List<KeyValuePair<string, List<object[]>>>();
        void Add(string name, object[] head, List<object[]> rows)
        {
            var rs = new List<object[]> { head };
            rs.AddRange(rows);
            sheets.Add(new KeyValuePair<string, List<object[]>>(name, rs));
        }
        // Node references in every sheet are "N" plus the node id. Extra arc and sample points use
        // "NA" names so they cannot collide with these.
        string Ref(Node n) => "N" + n.Id;

        // ---- StructuralMaterial ----
        var matRows = new List<object[]>();
        foreach (var m in model.Materials)
        {
            string type = m.Type == MaterialType.Concrete ? "Concrete"
                : m.Type == MaterialType.Steel ? "Steel"
                : m.Type == MaterialType.Aluminum ? "Aluminium"
                : m.Type == MaterialType.Timber ? "Timber" : "Other";
            // An explicit grade is written as is. Otherwise steel gets "Fy" plus its yield
            // strength, concrete gets "f'c" plus its strength, and others get the material name.
            // The import's grade parsers do not recognise these generated texts, so those
            // strengths come back as defaults.
            string grade = !string.IsNullOrEmpty(m.Grade) ? m.Grade
                : m.Type == MaterialType.Steel ? "Fy " + SteelMaterial.Of(m).Fy.ToString("0")
                : m.Type == MaterialType.Concrete ? "f'c " + ConcreteMaterial.Of(m).Fc28.ToString("0.#")
                : m.Name;
            // These are the inverses of the import conversions. For example, E 210000000 with nu
            // 0.3 is written as 210000 MPa and G = 210000 / 2.6 ≈ 80769 MPa, and a unit weight of
            // 76.98 kN/m³ becomes about 7850 kg/m³.
            matRows.Add(new object[] { m.Name, type, grade, m.UnitWeight * 1000 / Analysis.EigenAnalysis.G,
                m.E / 1000, m.E / 1000 / (2 * (1 + m.Nu)), m.Nu, m.Alpha });
        }
        Add("StructuralMaterial", new object[] { "Name", "Type", "Quality", "Unit mass [kg/m3]",
            "E modulus [MPa]", "G modulus [MPa]", "Poisson Coefficient", "Thermal expansion [1/K]" }, matRows);

        // ---- StructuralCrossSection ----
        var secRows = new List<object[]>();
        // Tapers are resolved before sections are read, so At(0.5) below yields the mid-length
        // section of a tapered beam.
        model.ResolveTapers();                                  // tapered beams: the mid section is exported
        foreach (var s in model.Sections)
        {
            Section ex = s.IsTapered ? s.At(0.5) : s;
            Material m = model.GetMaterial(s.MaterialId);
            string mName = m != null ? m.Name : model.Materials.Count > 0 ? model.Materials[0].Name : "";
            string ctype = "Parametric", shape = "", @params = "", profile = "";
            object formVal = null;
            // Converts metres to millimetres with at most three decimals and invariant separators,
            // so 0.3 gives "300" and 0.0125 gives "12.5".
            Func<double, string> n = v => (v * 1000).ToString("0.###", CultureInfo.InvariantCulture);
            // A section counts as a library profile when it carries a table whose family is not
            // the one excluded here. Such flanged shapes are written as manufactured profiles by
            // name instead of as parameters.
            bool pooled = ex.Table != null && ex.Table.Family != "SAP2000";
            // Built-up sections are always treated as General and so fall to the default branch.
            switch (ex.IsBuiltUp ? SectionShape.General : ex.Shape)
            {
                case SectionShape.Rectangle:
                    shape = "Rectangle";
                    @params = n(Section.HOf(ex)) + "; " + n(Section.BOf(ex));
                    break;
                case SectionShape.Circle:
                    shape = "Circle";
                    @params = n(RoundSection.Of(ex).D);
                    break;
                case SectionShape.HollowCircle:
                    shape = "Pipe";
                    @params = n(RoundSection.Of(ex).D) + "; " + n(Section.TOf(ex));
                    break;
                case SectionShape.HollowRect:
                    shape = "Box";
                    // The box is written as H; T; B; T; T, the order the importer reads back with
                    // H from the first value, B from the third and the smaller of the second and
                    // fourth as thickness.
                    @params = n(Section.HOf(ex)) + "; " + n(Section.TOf(ex)) + "; " + n(Section.BOf(ex)) + "; " + n(Section.TOf(ex)) + "; " + n(Section.TOf(ex));
                    break;
                case SectionShape.WideFlange:
                    if (pooled) { ctype = "Manufactured"; profile = s.Name.Replace(" ", ""); formVal = 1; }
                    else { shape = "I Section"; @params = $"{n(Section.HOf(ex))}; {n(Section.BOf(ex))}; {n(Section.BOf(ex))}; {n(FlangedSection.Of(ex).Tf)}; {n(FlangedSection.Of(ex).Tf)}; {n(FlangedSection.Of(ex).Tw)}"; }
                    break;
                case SectionShape.Tee:
                    shape = "T Section";
                    @params = $"{n(Section.HOf(ex))}; {n(Section.BOf(ex))}; {n(FlangedSection.Of(ex).Tf)}; {n(FlangedSection.Of(ex).Tw)}";
                    break;
                case SectionShape.Angle:
                    if (pooled) { ctype = "Manufactured"; profile = s.Name.Replace(" ", ""); formVal = 4; }
                    else { shape = "L Section"; @params = $"{n(Section.HOf(ex))}; {n(Section.BOf(ex))}; {n(Section.TOf(ex))}; {n(Section.TOf(ex))}"; }
                    break;
                case SectionShape.Channel:
                    if (pooled) { ctype = "Manufactured"; profile = s.Name.Replace(" ", ""); formVal = 5; }
                    else { shape = "U Section"; @params = $"{n(Section.HOf(ex))}; {n(Section.BOf(ex))}; {n(FlangedSection.Of(ex).Tf)}; {n(FlangedSection.Of(ex).Tw)}"; }
                    break;
                default:
                    // Any shape without a parametric form is written as a manufactured profile
                    // under the section's own name, with no parameters.
                    ctype = "Manufactured"; profile = s.Name; formVal = 0;
                    break;
            }
            // The analysis properties are always written from the exported (mid) section. A file
            // reader that cannot resolve the shape can then fall back to them, as this importer
            // does.
            secRows.Add(new object[] { s.Name, mName, ctype, shape.Length > 0 ? shape : null,
                @params.Length > 0 ? @params : null, profile.Length > 0 ? profile : null, formVal,
                ex.A, ex.Imajor, ex.Iminor, ex.J });
        }
        Add("StructuralCrossSection", new object[] { "Name", "Material", "Cross-section type", "Shape", "Parameters [mm]",
            "Profile", "Form code", "A [m2]", "Iy [m4]", "Iz [m4]", "It [m4]" }, secRows);

        // ---- StructuralPointConnection ----
        var ptRows = new List<object[]>();
        foreach (var n in model.Nodes) ptRows.Add(new object[] { Ref(n), n.X, n.Y, n.Z });
        // Counter for the extra points created for arc midpoints and curve samples, shared across
        // all members.
        int cn = 0;
        // ---- StructuralCurveMember ----
        var lmRows = new List<object[]>();
        // Member rows are built before the point sheet is added, because arcs and curves append
        // extra points to ptRows while they are processed.
        foreach (var m in model.Members())
        {
            var sec = model.GetSection(m.SectionId);
            string role = DesignRoleName(m);
            // The local axes at mid-length supply the "z by vector" reference. The model's local y
            // is written as the file's z vector, matching the axis swap used on import.
            Frame3 axes = m.LocalAxesAt(m.ParamAtFraction(0.5));
            var arc = m as ArcElement;
            var verts = new List<string> { Ref(m.N1) };
            string segs;
            // Bulged members are written as a polyline through their midpoint with one circular segment.
            if (arc != null && Math.Abs(arc.Bulge) > 1e-12)
            {
                // The arc midpoint becomes a three-vertex polyline with a single "Circular Arc"
                // segment. That is exactly the pattern the importer turns back into an arc.
                var mid = arc.PointAtFraction(0.5);
                string nodeName = "NA" + (++cn); ptRows.Add(new object[] { nodeName, mid.X, mid.Y, mid.Z });
                verts.Add(nodeName);
                segs = "Circular Arc";
            }
            // Curved members: straight pieces through sampled points.
            else if (m is CurveMember)
            {
                // Only the interior samples become extra points; the ends reuse the member's own
                // nodes. There is one "Line" segment per gap between consecutive samples.
                var pts = m.Sample(16);
                var segNames = new List<string>();
                for (int i = 1; i < pts.Count - 1; i++)
                {
                    string nodeName = "NA" + (++cn); ptRows.Add(new object[] { nodeName, pts[i].X, pts[i].Y, pts[i].Z });
                    verts.Add(nodeName);
                }
                for (int i = 0; i + 1 < pts.Count; i++) segNames.Add("Line");
                segs = string.Join("; ", segNames);
            }
            else segs = "Line";
            verts.Add(Ref(m.N2));
            var resultsRow = new object[] { "B" + m.Id, role, sec != null ? sec.Name : "",
                string.Join("; ", verts), segs, Ref(m.N1), Ref(m.N2),
                m.Length, "z by vector", 0.0,
                axes.Ey.X, axes.Ey.Y, axes.Ey.Z, "Centre", 0.0, 0.0, 0.0, 0.0,
                m.Group.Length > 0 ? m.Group : null,
                m.Kind == LineElementKind.Truss ? "Axial force only" : "Standard" };
            lmRows.Add(resultsRow);
        }
        // Added only now, after every extra point has been appended by the member loop.
        Add("StructuralPointConnection", new object[] { "Name", "Coordinate X [m]", "Coordinate Y [m]", "Coordinate Z [m]" }, ptRows);
        Add("StructuralCurveMember", new object[] { "Name", "Type", "Cross section", "Nodes", "Segments",
            "Begin node", "End node", "Length [m]", "LCS", "LCS Rotation [deg]",
            "Coordinate X [m]", "Coordinate Y [m]", "Coordinate Z [m]", "System line",
            "Analysis Y Eccentricity of Beg Node [mm]", "Analysis Z Eccentricity of Beg Node [mm]",
            "Analysis Y Eccentricity of End Node [mm]", "Analysis Z Eccentricity of End Node [mm]",
            "Layer", "Behaviour in analysis" }, lmRows);

        // ---- surfaces ----
        var surfRows = new List<object[]>();
        var areas = model.Areas();
        foreach (var a in areas)
        {
            Material m = model.GetMaterial(a.MaterialId);
            var vertexNames = new List<string>();
            var edgeNames = new List<string>();
            foreach (var corner in a.FlipNormal ? a.Nodes.Reverse() : a.Nodes) { vertexNames.Add(Ref(corner)); edgeNames.Add("Line"); }
            Frame3 f = a.LocalAxes;
            // A plate whose normal lies more than 45° from vertical, with |Ez.Z| below √0.5, is
            // labelled a wall.
            bool wall = Math.Abs(f.Ez.Z) < Math.Sqrt(0.5);
            // The local x axis is written as an "x by vector" reference with zero rotation and
            // zero eccentricity, and the thickness is converted from metres to mm text.
            surfRows.Add(new object[] { "S" + a.Id, wall ? "Wall" : "Plate", m != null ? m.Name : "", "Constant",
                (a.Thickness * 1000).ToString("0.###", CultureInfo.InvariantCulture), "Centre", string.Join("; ", vertexNames),
                string.Join("; ", edgeNames), a.Group.Length > 0 ? a.Group : null, "x by vector",
                f.Ex.X, f.Ex.Y, f.Ex.Z, 0.0, 0.0,
                a.Kind == ShellKind.Membrane ? "Membrane" : "Isotropic" });
        }
        if (areas.Count > 0) Add("StructuralSurfaceMember", new object[] { "Name", "Type", "Material", "Thickness type",
            "Thickness [mm]", "System plane at", "Nodes", "Edges", "Layer", "LCS Type",
            "Coordinate X [m]", "Coordinate Y [m]", "Coordinate Z [m]", "LCS Rotation [deg]",
            "Analysis Z Eccentricity [mm]", "Behavior in analysis" }, surfRows);
        // ---- openings ----
        var openRows = new List<object[]>();
        var openings = model.Openings();
        if (openings.Count > 0)
        {
            foreach (var o in openings)
            {
                AreaElement host = null;
                // The host is the first area containing the opening's first corner within 1e-6.
                // With no match, the 2D Member cell is blank.
                foreach (var area in areas) if (area.Contains(o.Corners[0], 1e-6)) { host = area; break; }
                var vs = new List<string>();
                var es = new List<string>();
                foreach (var c in o.Nodes) { vs.Add(Ref(c)); es.Add("Line"); }
                openRows.Add(new object[] { "O" + o.Id, host != null ? "S" + host.Id : "", string.Join("; ", vs), string.Join("; ", es) });
            }
            Add("StructuralSurfaceMemberOpening", new object[] { "Name", "2D Member", "Nodes", "Edges" }, openRows);
        }

        // ---- supports ----
        var supRows = new List<object[]>();
        foreach (var n in model.Nodes)
        {
            bool any = false;
            // Only nodes with at least one fixed direction or a positive spring get a support row.
            for (int d = 0; d < 6; d++) any |= n.Fix[d] || n.Spring[d] > 0;
            if (!any) continue;
            var row = new object[16];
            row[0] = "Sn" + n.Id;
            row[1] = n.Support == SupportType.Fixed ? "Fixed" : n.Support == SupportType.Pinned ? "Hinged" : "Custom";
            row[2] = Ref(n);
            for (int d = 0; d < 6; d++)
            {
                row[3 + d] = n.Fix[d] ? "Rigid" : n.Spring[d] > 0 ? "Flexible" : "Free";
                // Stiffness cells are filled only for directions that are springs and not fixed;
                // all other stiffness cells and the Id cell stay null.
                if (!n.Fix[d] && n.Spring[d] > 0) row[9 + d] = n.Spring[d] / 1000;      // kN|kN·m → MN|MNm
            }
            row[15] = null;
            supRows.Add(row);
        }
        Add("StructuralPointSupport", new object[] { "Name", "Type", "Node", "ux", "uy", "uz", "fix", "fiy", "fiz",
            "Stiffness X [MN/m]", "Stiffness Y [MN/m]", "Stiffness Z [MN/m]", "Stiffness Fix [MNm/rad]", "Stiffness Fiy [MNm/rad]", "Stiffness Fiz [MNm/rad]", "Id" }, supRows);

        // ---- hinge releases ----
        var relRows = new List<object[]>();
        foreach (var m in model.Members())
            for (int end = 0; end < 2; end++)
            {
                var rel = end == 0 ? m.ReleaseI : m.ReleaseJ;
                // A truss member always gets rows for both ends, even with no releases set.
                bool any = m.Kind == LineElementKind.Truss;
                foreach (var v in rel) any |= v;
                if (!any) continue;
                // The release array is cloned, so forcing the truss end rotations free changes
                // only the written row and not the member.
                var r = (bool[])rel.Clone();
                if (m.Kind == LineElementKind.Truss) { r[4] = r[5] = true; }        // a truss member is always hinged
                Func<bool, string> f = b => b ? "Free" : "Rigid";
                // The columns go out in file order ux, uy, uz, fix, fiy, fiz. That takes model
                // indices 0, 2, 1, 3, 5, 4, the inverse of the import mapping.
                relRows.Add(new object[] { "H" + m.Id + (end == 0 ? "b" : "e"), "B" + m.Id, end == 0 ? "Begin" : "End",
                    f(r[0]), f(r[2]), f(r[1]), f(r[3]), f(r[5]), f(r[4]) });
            }
        if (relRows.Count > 0) Add("RelConnectsStructuralMember", new object[] { "Name", "Member", "Position", "ux", "uy", "uz", "fix", "fiy", "fiz" }, relRows);

        // ---- load cases ----
        var subRows = new List<object[]>();
        var loadRows = new List<object[]>();
        var subsUsed = new HashSet<string>();
        foreach (var c in model.LoadCases)                                        // response spectrum cases are not exported
        {
            // Response-spectrum cases are left out of cases, combination terms and loads alike.
            if (c.Spectrum != SpectrumDirection.None) continue;
            string act, loadType, sub, subType;
            switch (c.Type)
            {
                case LoadCaseType.Dead: act = "Permanent"; loadType = c.SelfWeight > 0 ? "Self weight" : "Standard"; sub = "LG_D"; subType = "Permanent"; break;
                case LoadCaseType.Wind: act = "Variable"; loadType = "Wind"; sub = "LG_W"; subType = "Variable"; break;
                case LoadCaseType.Snow: act = "Variable"; loadType = "Snow"; sub = "LG_S"; subType = "Variable"; break;
                case LoadCaseType.Seismic: act = "Accidental"; loadType = "Seismic"; sub = "LG_E"; subType = "Seismic"; break;
                case LoadCaseType.Other: act = "Variable"; loadType = "Static"; sub = "LG_O"; subType = "Variable"; break;
                // Live, roof-live, rain and any other remaining types are written as variable
                // static cases, with the group name distinguishing them.
                default: act = "Variable"; loadType = "Static"; sub = "LG_" + (c.Type == LoadCaseType.RoofLive ? "Lr" : c.Type == LoadCaseType.Rain ? "R" : "L"); subType = "Variable"; break;
            }
            // One group row is written per distinct group name, the first time a case uses it.
            // Variable groups carry a load type, and other groups leave it null.
            if (subsUsed.Add(sub)) subRows.Add(new object[] { sub, subType, "Standard",
                subType == "Variable" ? (c.Type == LoadCaseType.Wind ? "Wind" : c.Type == LoadCaseType.Snow ? "Snow" : c.Type == LoadCaseType.RoofLive ? "Roofs" : "Domestic") : null });
            loadRows.Add(new object[] { c.Name, c.Description, act, sub, loadType, "Short" });
        }
        Add("StructuralLoadGroup", new object[] { "Name", "Load group type", "Relation", "Load type" }, subRows);
        Add("StructuralLoadCase", new object[] { "Name", "Description", "Action type", "Load group", "Load type", "Duration" }, loadRows);

        // ---- combinations ----
        if (model.Combinations.Count > 0)
        {
            int maxTerms = 0;
            foreach (var c in model.Combinations) maxTerms = Math.Max(maxTerms, c.Terms.Count);
            var comboHead = new List<object> { "Name", "Description", "Category" };
            // Term columns are sized for the combination with the most terms. Shorter rows simply
            // end early, which the importer handles by skipping blank cells.
            for (int i = 1; i <= maxTerms; i++) { comboHead.Add("Load case name " + i); comboHead.Add("Load factor " + i); comboHead.Add("Multiplier " + i); }
            var comboRows = new List<object[]>();
            foreach (var c in model.Combinations)
            {
                var row = new List<object> { c.Name, c.Formula(model.LoadCases), c.Type == CombinationType.Service ? "SLS" : "ULS" };
                foreach (var t in c.Terms)
                {
                    LoadCase lc = model.GetLoadCase(t.CaseId);
                    // Terms whose case is missing or is a spectrum case are dropped, so a row can
                    // carry fewer terms than the combination has.
                    if (lc == null || lc.Spectrum != SpectrumDirection.None) continue;
                    row.Add(lc.Name); row.Add(t.Factor); row.Add(1.0);
                }
                comboRows.Add(row.ToArray());
            }
            Add("StructuralLoadCombination", comboHead.ToArray(), comboRows);
        }

        // ---- loads ----
        var pointRows = new List<object[]>();
        var pointMomentRows = new List<object[]>();
        var curveLoadRows = new List<object[]>();
        var surfActionRows = new List<object[]>();
        // Running counters that give every load row a unique name within its sheet, across all
        // cases.
        int pN = 0, pM = 0, pC = 0, pS = 0;
        string[] dirOrder = { "X", "Y", "Z" };
        foreach (var c in model.LoadCases)
        {
            if (c.Spectrum != SpectrumDirection.None) continue;
            foreach (var n in model.Nodes)
            {
                NodalLoad load = n.LoadOf(c.Id);
                // Each nonzero force component becomes its own row at the node; moments go to the
                // separate moment sheet. Components that are exactly zero produce no row.
                for (int d = 0; d < 3; d++) if (!(load.F[d] == 0)) pointRows.Add(new object[] { "F" + (++pN), "Standard", dirOrder[d],
                    "In node", Ref(n), null, load.F[d], c.Name, "Global", null, null, null, null });
                for (int d = 0; d < 3; d++) if (!(load.F[3 + d] == 0)) pointMomentRows.Add(new object[] { "M" + (++pM), "Standard", dirOrder[d],
                    "In node", Ref(n), load.F[3 + d], c.Name, "Global" });
            }
            foreach (var m in model.Members())
            {
                var load = m.LoadOf(c.Id);
                // The uniform load goes first, as a full-length patch.
                var patches = new List<DistributedPatch>();
                // The member's uniform load is written as a full-length patch ahead of its
                // explicit patches.
                if (load.HasUniform) patches.Add(new DistributedPatch { Start = 0, End = 1, Axes = load.Axes, Wx1 = load.Wx, Wy1 = load.Wy, Wz1 = load.Wz, Wx2 = load.Wx, Wy2 = load.Wy, Wz2 = load.Wz });
                patches.AddRange(load.Patches);
                foreach (var p in patches)
                {
                    if (p.IsZero) continue;
                    bool local = p.Axes == LoadAxes.Local;
                    Point3D w1 = p.W1, w2 = p.W2;
                    // Local intensities are remapped from model to file axes: model (x, y, z)
                    // becomes file (x, -z, y), the inverse of the import remap. A local model y of
                    // 5 therefore goes out as file z 5.
                    if (local) { w1 = new Point3D(w1.X, -w1.Z, w1.Y); w2 = new Point3D(w2.X, -w2.Z, w2.Y); }
                    double[] d1 = { w1.X, w1.Y, w1.Z }, d2 = { w2.X, w2.Y, w2.Z };
                    for (int d = 0; d < 3; d++)
                    {
                        if (d1[d] == 0 && d2[d] == 0) continue;
                        // Each direction gets its own row, marked trapezoidal only when its two
                        // end values differ by more than 1e-12.
                        bool trapez = Math.Abs(d1[d] - d2[d]) > 1e-12;
                        curveLoadRows.Add(new object[] { "LF" + (++pC), "Standard", "On beam",
                            trapez ? "Trapez" : "Uniform", dirOrder[d], d1[d], d2[d], "B" + m.Id, c.Name,
                            local ? "Local" : "Global", "Length", "Relative", "From start", "Full", p.Start, p.End, 0.0, 0.0 });
                    }
                }
                foreach (var pt in load.Points)
                {
                    if (pt.IsZero) continue;
                    bool local = pt.Axes == LoadAxes.Local;
                    Point3D pt_ = pt.Force;
                    // Point forces get the same model-to-file axis remap as the patches.
                    if (local) pt_ = new Point3D(pt_.X, -pt_.Z, pt_.Y);
                    double[] pv = { pt_.X, pt_.Y, pt_.Z };
                    for (int d = 0; d < 3; d++)
                        if (!(pv[d] == 0))
                            pointRows.Add(new object[] { "F" + (++pN), "Standard", dirOrder[d],
                                "On beam", null, "B" + m.Id, pv[d], c.Name,
                                local ? "Local" : "Global", "From start", "Relative", pt.Position, 1 });
                }
            }
            foreach (var area in areas)
            {
                AreaLoad load = area.LoadOf(c.Id);
                // Local pressure goes out as a local Z row, and global components as one row per
                // nonzero direction.
                if (load.Pressure != 0)
                {
                    surfActionRows.Add(new object[] { "SF" + (++pS), "Z", "Standard", "On 2D member",
                        load.Pressure, "S" + area.Id, c.Name, "Local", "Length" });
                }
                double[] g = { load.Gx, load.Gy, load.Gz };
                for (int d = 0; d < 3; d++)
                {
                    if (g[d] == 0) continue;
                    surfActionRows.Add(new object[] { "SF" + (++pS), dirOrder[d], "Standard", "On 2D member",
                        g[d], "S" + area.Id, c.Name, "Global", "Length" });
                }
            }
        }
        // Load sheets are written only when they have rows. The case and point sheets, by
        // contrast, are always written, even when empty.
        if (pointRows.Count > 0) Add("StructuralPointAction", new object[] { "Name", "Type", "Direction",
            "Force action", "Reference node", "Reference member", "Value [kN]", "Load case", "Coordinate system",
            "Origin", "Coordinate definition", "Position x [m]", "Repeat (n)" }, pointRows);
        if (pointMomentRows.Count > 0) Add("StructuralPointMoment", new object[] { "Name", "Type", "Direction",
            "Force action", "Reference node", "Value [kNm]", "Load case", "Coordinate system" }, pointMomentRows);
        if (curveLoadRows.Count > 0) Add("StructuralCurveAction", new object[] { "Name", "Type", "Force action",
            "Distribution", "Direction", "Value 1 [kN/m]", "Value 2 [kN/m]", "Member", "Load case", "Coordinate system",
            "Location", "Coordinate definition", "Origin", "Extent", "Start point [m]", "End point [m]",
            "Eccentricity ey [mm]", "Eccentricity ez [mm]" }, curveLoadRows);
        if (surfActionRows.Count > 0) Add("StructuralSurfaceAction", new object[] { "Name", "Direction", "Type",
            "Force action", "Value [kN/m2]", "2D Member", "Load case", "Coordinate system", "Location" }, surfActionRows);

        // All sheets are written to the stream in one call, after every row has been built.
        MiniXlsx.Write(output, sheets);
    }

    private static string DesignRoleName(Member m)
    {
        // Truss elements are always labelled as diagonals; all other members are labelled column
        // or beam by the design engine's test.
        if (m.Kind == LineElementKind.Truss) return "TrussDiagonal";
        return DesignEngine.IsColumn(m) ? "Column" : "Beam";
    }

    /// <summary>Angle in degrees brought into (-180, 180], rounded to 6 places, with near-zero as 0.</summary>
    private static double Normalise(double deg)
    {
        // Worked values: 270 gives -90, 540 gives 180, and -180 gives 180, because the lower bound
        // is excluded.
        deg %= 360; if (deg > 180) deg -= 360; if (deg <= -180) deg += 360;
        return Math.Abs(deg) < 1e-9 ? 0 : Math.Round(deg, 6);
    }

    private static double SafBeta(Member m, string lcs, Point3D v)
    {
        // Unit tangent from the first node to the second.
        var t = (m.N2.Position - m.N1.Position).Normalized(Point3D.UnitX);
        Point3D z;
        // For "z by vector" the reference is the z axis itself. For "y by vector" the z axis is
        // tangent × vector. For "…by point" the vector from the first node to the point is used
        // the same way, according to whether the text starts with z.
        if (v.Length > 1e-9 && lcs.StartsWith("z by vector")) z = v;
        else if (v.Length > 1e-9 && lcs.StartsWith("y by vector")) z = Point3D.Cross(t, v);
        else if (lcs.Contains("by point") && v.Length > 1e-9)
        {
            var d = v - m.N1.Position;
            z = lcs.StartsWith("z") ? d : Point3D.Cross(t, d);
        }
        else { var r = Math.Abs(t.Z) > 0.999 ? Point3D.UnitY : Point3D.Cross(Point3D.UnitZ, t).Normalized(Point3D.UnitY); z = Point3D.Cross(t, r); }
        return ExchangeUtil.BetaFor(m, z);
    }

    private static List<string> List(string s)
    {
        var result = new List<string>();
        // Splits on ';', trims each part and drops blanks, so "N1; ;N2;" gives [N1, N2] and null
        // gives an empty list.
        foreach (var part in (s ?? "").Split(';'))
        {
            string t = part.Trim();
            if (t.Length > 0) result.Add(t);
        }
        return result;
    }

    /// <summary>Boundary of a 2D member from its vertex list, without repeated nodes; null when a vertex
    /// is undefined. Curved edges only raise a warning.</summary>
    private static List<Node> Corners(string nodes, List<string> edges, Func<string, Node> node, ExchangeResult res)
    {
        List<string> names = List(nodes);
        // The warning is issued at most once per call, however many curved edges there are.
        if (edges.Exists(e => !e.StartsWith("Line", StringComparison.OrdinalIgnoreCase)))
            res.Warn("Curved edges of 2D members come in as straight edges between their nodes.");
        var ring = new List<Node>();
        foreach (var name in names)
        {
            Node n = node(name);
            if (n == null) return null;
            // Repeated nodes are dropped while first-seen order is kept, so a closed list
            // "N1;N2;N3;N1" becomes a three-node ring.
            if (!ring.Contains(n)) ring.Add(n);
        }
        return ring;
    }

    /// <summary>A load from the Direction column: X / Y / Z with the value column, or Vector with the
    /// vector column ("(0;0;-5,8)").</summary>
    private static Point3D Vector(SheetTable t, List<string> r, string dirCol, string valueCol, string vectorCol)
    {
        string dir = t.Text(r, dirCol).ToUpperInvariant();
        if (dir == "VECTOR")
        {
            // The vector text has its brackets and spaces trimmed and is split on ';'. Anything
            // other than exactly three parts yields a zero vector.
            string[] p = t.Text(r, vectorCol).Trim('(', ')', ' ').Split(';');
            return p.Length == 3 ? new Point3D(SheetTable.ParseNum(p[0], 0), SheetTable.ParseNum(p[1], 0), SheetTable.ParseNum(p[2], 0)) : Point3D.Zero;
        }
        double v = t.Num(r, valueCol, 0);
        // Any direction other than X, Y or VECTOR, including a blank one, is taken as Z.
        return dir == "X" ? new Point3D(v, 0, 0) : dir == "Y" ? new Point3D(0, v, 0) : new Point3D(0, 0, v);
    }

    /// <summary>An acting point as a fraction of the length: an absolute coordinate or a relative one
    /// (a fraction, or a percentage above 1), measured from the start or from the end.</summary>
    private static double Position(SheetTable t, List<string> r, string col, double L, double fallback = 0.5)
    {
        // A missing value (the NaN default) returns the caller's fallback.
        double v = t.Num(r, col, double.NaN);
        if (double.IsNaN(v)) return fallback;
        double absolute = t.Text(r, "Coordinate definition").StartsWith("relative", StringComparison.OrdinalIgnoreCase)
            ? (v > 1.000000001 ? v / 100 : v) : v / Math.Max(1e-12, L);
        // Measured from the end, 0.25 becomes 0.75.
        if (t.Text(r, "Origin").StartsWith("from end", StringComparison.OrdinalIgnoreCase)) absolute = 1 - absolute;
        return absolute;
    }

    private static double Grade(string q, char prefix)
    {
        q = (q ?? "").ToUpperInvariant().Replace(" ", "");
        if (q.StartsWith("S") && q.Length > 1)
        {
            // Only the digits directly after S are read, so "S355J2" gives 355. Values of 100 or
            // less fall through to the fixed designations below.
            double v = SheetTable.ParseNum(new string(q.Substring(1).TakeWhile(char.IsDigit).ToArray()), 0);
            if (v > 100) return v;
        }
        if (q.StartsWith("A992") || q.StartsWith("A572")) return 345;
        if (q.StartsWith("A36")) return 250;
        if (q.StartsWith("A500")) return 317;
        return 0;
    }

    private static double ConcreteGrade(string q)
    {
        q = (q ?? "").ToUpperInvariant().Replace(" ", "");
        // "C30/37" yields the text between C and '/', that is 30.
        if (q.StartsWith("C") && q.Contains("/")) return SheetTable.ParseNum(q.Substring(1, q.IndexOf('/') - 1), 0);
        // Every digit in the text is joined and converted from psi to MPa, so "4000 psi" gives
        // about 27.58.
        if (q.Contains("PSI")) { double psi = SheetTable.ParseNum(new string(q.Where(char.IsDigit).ToArray()), 0); return psi * 0.006894757; }
        return 0;
    }

    private static Section SectionFrom(SheetTable t, List<string> r, string name, int materialId, ExchangeResult res)
    {
        string type = t.Text(r, "Cross-section type").ToLowerInvariant();
        string shape = t.Text(r, "Shape").ToLowerInvariant();
        string profile = t.Text(r, "Profile");                  // library name, looked up before the section name
        var ds = new List<double>();
        foreach (var part in t.Text(r, "Parameters [mm]").Split(';'))
            if (part.Trim().Length > 0) ds.Add(SheetTable.ParseNum(part, 0) / 1000);   // mm → m
        // The section starts as a General section carrying the name and material. Each recognised
        // shape converts it, and the fallback at the end converts it back to General.
        Section local = new GeneralSection { Name = name, MaterialId = materialId };

        // Manufactured sections first, by profile or section name.
        var libSec = ExchangeUtil.Library(profile.Length > 0 ? profile : name);
        // A library hit is used only for manufactured rows. A manufactured row not found in the
        // library falls through to the General fallback, as does a parametric row with an
        // unrecognised shape or too few parameters.
        if (type.StartsWith("manufactured") && libSec != null)
        {
            Section same = libSec.ToSection(0, materialId);
            same.Name = name;
            return same;
        }
        if (type.StartsWith("parametric") && ds.Count > 0)
        {
            if (shape.StartsWith("rectangle") && ds.Count >= 2)
            {
                local = local.ConvertTo(SectionShape.Rectangle);
                Section.SetH(local, ds[0]); Section.SetB(local, ds[1]); return local;
            }
            if (shape.StartsWith("circle"))
            {
                local = local.ConvertTo(SectionShape.Circle);
                ((RoundSection)local).D = ds[0]; return local;
            }
            if ((shape.StartsWith("pipe") || shape.StartsWith("tube")) && ds.Count >= 2)
            {
                local = local.ConvertTo(SectionShape.HollowCircle);
                ((RoundSection)local).D = ds[0]; Section.SetT(local, ds[1]); return local;
            }
            if (shape.StartsWith("box") && ds.Count >= 4)
            {
                local = local.ConvertTo(SectionShape.HollowRect);
                Section.SetH(local, ds[0]); Section.SetB(local, ds[2]);
                Section.SetT(local, Math.Min(ds[1], ds[3])); return local;
            }
            if (shape == "i section" && ds.Count >= 6)
            {
                local = local.ConvertTo(SectionShape.WideFlange);
                Section.SetH(local, ds[0]); Section.SetB(local, Math.Max(ds[1], ds[2]));
                ((FlangedSection)local).Tf = (ds[3] + ds[4]) / 2; ((FlangedSection)local).Tw = ds[5]; return local;
            }
            if (shape.StartsWith("t section") && ds.Count >= 4)
            {
                local = local.ConvertTo(SectionShape.Tee);
                Section.SetH(local, ds[0]); Section.SetB(local, ds[1]); ((FlangedSection)local).Tf = ds[2]; ((FlangedSection)local).Tw = ds[3]; return local;
            }
            if (shape.StartsWith("l section") && ds.Count >= 4)
            {
                local = local.ConvertTo(SectionShape.Angle);
                Section.SetH(local, ds[0]); Section.SetB(local, ds[1]); Section.SetT(local, Math.Max(ds[2], ds[3])); return local;
            }
            if (shape.StartsWith("u section") && ds.Count >= 4)
            {
                local = local.ConvertTo(SectionShape.Channel);
                Section.SetH(local, ds[0]); Section.SetB(local, ds[1]); ((FlangedSection)local).Tf = ds[2]; ((FlangedSection)local).Tw = ds[3]; return local;
            }
        }
        // Otherwise a General section: the analysis properties decide.
        double A = t.Num(r, "A [m2]", 0), I2 = t.Num(r, "Iy [m4]", 0), I3 = t.Num(r, "Iz [m4]", 0), J = t.Num(r, "It [m4]", 0);
        // A General section is filled only with positive properties; zero or blank columns keep
        // the defaults.
        local = local.ConvertTo(SectionShape.General);
        if (A > 0) ((GeneralSection)local).GeneralA = A;
        if (I2 > 0) ((GeneralSection)local).GeneralIx = I2;
        if (I3 > 0) ((GeneralSection)local).GeneralIy = I3;
        if (J > 0) ((GeneralSection)local).GeneralJ = J;
        // Both outcomes warn. The wording depends on whether area and Iy were given, and the label
        // shows the profile name, or the shape when there is no profile.
        res.Warn(A > 0 && I2 > 0
            ? $"Section {name} ({(profile.Length > 0 ? profile : shape)}) is not in the library: it came in as a General section with its A, Iy, Iz and It."
            : $"Section {name} ({(profile.Length > 0 ? profile : shape)}) is not in the library and the file gives no properties: check it (Analysis → Sections).");
        return local;
    }
}
