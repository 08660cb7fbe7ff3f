/*
 * Converts between the SAP2000 .s2k text format and a DrawingModel, in both directions. On import,
 * Parse splits the text into named tables of key=value rows. Import then reads those tables in
 * dependency order: units, joints, supports, materials, sections, frames, areas, load patterns,
 * loads and combinations. Each step fills name-to-object dictionaries that later steps look up by
 * the file's names, and every table or value it cannot carry over is recorded through
 * ExchangeResult.Skip or Warn. Export walks the model once to build joint, frame and load row
 * lists. It splits subdivided members into several frames and then emits the tables in kN and m,
 * in a form Import reads back.
 */
namespace SOLLAVIK.Frame3D.IO;

using System.Globalization;
using System.Text;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

/// <summary>
/// SAP2000 (.s2k) bridge: the text model (File ▸ Export ▸ SAP2000 .s2k Text File) is a flat list of
/// <b>tables</b>, <c>TABLE:  "NAME"</c> followed by indented <c>key=value</c> rows until <c>END TABLE DATA</c>.
/// Keys and values contain no spaces (whitespace separates the pairs, double quotes delimit a value with a space).
/// A value a row leaves out keeps SAP2000's default, so a missing key is normal.
/// </summary>
/// <remarks>
/// Vocabulary: JOINT COORDINATES / JOINT RESTRAINT ASSIGNMENTS / JOINT SPRING ASSIGNMENTS 1 - UNCOUPLED /
/// JOINT LOADS - FORCE / JOINT DISPLACEMENTS / CONNECTIVITY - FRAME / FRAME SECTION ASSIGNMENTS / FRAME LOADS -
/// DISTRIBUTED / FRAME LOADS - POINT / FRAME LOADS - TEMPERATURE / FRAME RELEASE ASSIGNMENTS 1 - GENERAL / FRAME
/// END LENGTH OFFSETS / FRAME LOCAL AXES ASSIGNMENTS 1 - TYPICAL / FRAME PROPERTY MODIFIERS / FRAME INSERTION
/// POINT ASSIGNMENTS / CONNECTIVITY - AREA / AREA SECTION ASSIGNMENTS / AREA LOADS - UNIFORM / AREA LOADS -
/// UNIFORM TO FRAME / AREA LOADS - SURFACE PRESSURE / MATERIAL PROPERTIES 01 - GENERAL / MATERIAL PROPERTIES
/// 02/03A/03B/03E / FRAME SECTION PROPERTIES 01 - GENERAL / AREA SECTION PROPERTIES / PROGRAM CONTROL / LOAD
/// PATTERN DEFINITIONS / LOAD CASE DEFINITIONS / CASE - STATIC 1 - LOAD ASSIGNMENTS / CASE - RESPONSE SPECTRUM
/// 1 - GENERAL / COMBINATION DEFINITIONS / CONSTRAINT DEFINITIONS - DIAPHRAGM. Imported: every resistance level
/// the material block carries, the shape types SAP2000 names (I/Wide Flange, Channel, Tee, Angle, Rectangular,
/// Circle, Box/Tube, Pipe, General) as built-in sections (the General shape as a free section with its A, I33,
/// I22 and J), joint and spring support, joint loads, frame gravity / global / local-axis distributed and point
/// loads, end offsets with rigid zones, releases, local orientations, shell areas (shell-thick / membrane /
/// plate-thick) with their section's thickness, angle and material, the load patterns (response-spectrum
/// marked Skip), and the LINEAR combinations (Linear Add, recursive over other combinations; non-linear and
/// envelope children become Skip).
/// </remarks>
public static class Sap2000
{
    /// <summary>
    /// Every number is parsed and formatted with the invariant culture, so a decimal point is read
    /// and written the same way whatever the machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ------------------------------ Import ------------------------------

    /// <summary>One parsed table: its name and its rows, in the order SAP2000 wrote them.</summary>
    internal sealed class Table
    {
        public string Name = "";
        /// <summary>
        /// Rows from a repeated TABLE header with the same name are appended here, after the rows
        /// already read.
        /// </summary>
        public List<Dictionary<string, string>> Rows = new();
    }

    /// <summary>Parses the text into tables (name → rows), keeping duplicates as separate rows in order.</summary>
    internal static Dictionary<string, Table> Parse(string text)
    {
        // Table names are matched case-insensitively, so callers can look a table up by its
        // upper-case name whatever case the file uses.
        var tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        Table? cur = null;
        // Continuation lines end in " _"; those rows are joined before parsing.
        var pending = new StringBuilder();
        // Line endings are normalised to a bare '\n' first, so CRLF, CR and LF files split into
        // the same lines.
        foreach (var raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            var l = raw.TrimEnd();
            // A continuation line has its trailing " _" cut off and a space added, so its pairs
            // stay separated from the next line's pairs. The joined text is parsed only once a
            // line without the marker arrives.
            if (l.EndsWith(" _"))
            {
                pending.Append(l[..^2]).Append(' ');
                continue;
            }
            pending.Append(l);
            var row = pending.ToString().Trim();
            pending.Clear();
            // Blank rows and rows starting with '$' carry no data and are dropped.
            if (row.Length == 0 || row.StartsWith("$")) continue;

            if (row.StartsWith("TABLE:", StringComparison.OrdinalIgnoreCase))
            {
                // The table name is the rest of the row after "TABLE:", with surrounding spaces
                // and double quotes removed. For example, TABLE:  "JOINT COORDINATES" gives JOINT
                // COORDINATES.
                var n = row[6..].Trim().Trim('"');
                // A second header with a name already seen reuses the existing Table, so its rows
                // continue that table instead of replacing it.
                if (!tables.TryGetValue(n, out cur)) tables[n] = cur = new Table { Name = n };
                continue;
            }
            // Parsing stops at the first END TABLE DATA. Anything after it is ignored, and the
            // rest of the text is not scanned.
            if (row.StartsWith("END TABLE DATA", StringComparison.OrdinalIgnoreCase)) break;
            // Rows before the first TABLE header have no table to go to and are dropped.
            if (cur == null) continue;           // something before any table
            var d = Fields(row);
            // A row that yields no key=value pair, such as a free-text title line, is not stored.
            if (d.Count > 0) cur.Rows.Add(d);
        }
        return tables;
    }

    /// <summary>
    /// Splits one row into pairs. The key is everything from the current position up to the next
    /// '=', trimmed. The value is either the text up to the closing double quote, or the run of
    /// characters up to the next whitespace. For example, Joint=4 Name="Top chord" gives Joint→4
    /// and Name→Top chord.
    /// </summary>
    private static Dictionary<string, string> Fields(string l)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int i = 0;
        while (i < l.Length)
        {
            while (i < l.Length && char.IsWhiteSpace(l[i])) i++;
            int eq = l.IndexOf('=', i);
            if (eq < 0) break;
            string key = l[i..eq].Trim();
            i = eq + 1;
            string val;
            if (i < l.Length && l[i] == '"')
            {
                int q = l.IndexOf('"', i + 1);
                // An opening quote with no closing quote takes the rest of the row as the value.
                if (q < 0) q = l.Length;
                val = l[(i + 1)..q];
                i = q + 1;
            }
            else
            {
                int s = i;
                while (i < l.Length && !char.IsWhiteSpace(l[i])) i++;
                val = l[s..i];
            }
            // A key that appears twice in a row keeps its last value. An empty key, from a row
            // beginning with '=', is dropped.
            if (key.Length > 0) d[key] = val;
        }
        return d;
    }

    /// <summary>
    /// Returns the raw string for a key. When the key is absent it returns the fallback, which
    /// callers use to supply SAP2000's default for an omitted field.
    /// </summary>
    private static string S(Dictionary<string, string> r, string k, string fallback = "") =>
        r.TryGetValue(k, out var v) ? v : fallback;

    /// <summary>
    /// Returns the fallback both when the key is missing and when its value is not a number in
    /// invariant format.
    /// </summary>
    private static double N(Dictionary<string, string> r, string k, double fallback = 0) =>
        r.TryGetValue(k, out var v) && double.TryParse(v, NumberStyles.Float, Inv, out var d) ? d : fallback;

    /// <summary>
    /// Only the word Yes, in any letter case, counts as true. A missing key or any other value
    /// reads as false.
    /// </summary>
    private static bool Yes(Dictionary<string, string> r, string k) =>
        string.Equals(S(r, k, ""), "Yes", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A table the file does not contain gives an empty list, so every loop over it simply runs
    /// zero times.
    /// </summary>
    private static List<Dictionary<string, string>> Rows(Dictionary<string, Table> t, string name) =>
        t.TryGetValue(name, out var x) ? x.Rows : new List<Dictionary<string, string>>();

    /// <summary>The current system (PROGRAM CONTROL) as force / length multipliers to this model's kN, m.</summary>
    private static void Units(string? cur, out double force, out double length)
    {
        // e.g. "KN, m, C", "Kip, in, F", "Kgf, mm, C"
        force = 1; length = 1;
        // Only the first two comma-separated parts, force and length, are used. The temperature
        // unit is ignored. With fewer than two parts, both multipliers stay at 1, meaning kN and
        // m.
        var p = (cur ?? "").Split(',');
        if (p.Length < 2) return;
        // Each factor converts one file force unit to kN. For example, "Kip, in, F" gives force =
        // 4.4482216152605 and length = 0.0254. An unknown force name falls back to 1, so its
        // values are read as if they were kN.
        force = p[0].Trim().ToLowerInvariant() switch
        {
            "n" => 1e-3, "kn" => 1, "lb" => 0.0044482216152605, "kip" => 4.4482216152605,
            "kgf" => 0.00980665, "tonf" => 9.80665, _ => 1
        };
        // An unknown length name falls back to 1, so its coordinates and lengths are taken as
        // metres.
        length = p[1].Trim().ToLowerInvariant() switch
        {
            "m" => 1, "mm" => 1e-3, "cm" => 0.01, "in" => 0.0254, "ft" => 0.3048, _ => 1
        };
    }

    /// <summary>SAP2000 DesignType → SOLLAVIK.Frame3D load-case type.</summary>
    private static LoadCaseType PatternType(string design) => design.Trim().ToUpperInvariant() switch
    {
        "DEAD" or "SUPER DEAD" => LoadCaseType.Dead,
        "LIVE" or "REDUCE LIVE" => LoadCaseType.Live,
        "ROOF LIVE" => LoadCaseType.RoofLive,
        "SNOW" => LoadCaseType.Snow,
        "RAIN" => LoadCaseType.Rain,
        "WIND" => LoadCaseType.Wind,
        "QUAKE" => LoadCaseType.Seismic,
        _ => LoadCaseType.Other
    };

    /// <summary>
    /// Fills the model from the file's tables and returns the counts and notes in an
    /// ExchangeResult. Objects are added to the model as each table is read, so a failure partway
    /// through leaves what was read so far in the model.
    /// </summary>
    public static ExchangeResult Import(DrawingModel model, string text)
    {
        var res = new ExchangeResult { Program = "SAP2000" };
        var t = Parse(text);
        // JOINT COORDINATES is the one table required. Without it, the text is rejected before
        // anything is added to the model.
        if (!t.ContainsKey("JOINT COORDINATES"))
            throw new FormatException("This is not a SAP2000 text file: it has no table \"JOINT COORDINATES\". " +
                "In SAP2000 use File → Export → SAP2000 .s2k Text File.");

        double force = 1, length = 1;
        // If several PROGRAM CONTROL rows exist, the last one sets the units. A row without
        // CurrUnits is read as kN, m.
        foreach (var r in Rows(t, "PROGRAM CONTROL")) Units(S(r, "CurrUnits", "KN, m, C"), out force, out length);
        double E = force / (length * length);        // file force / area → kN/m²
        // Emptiness is checked before any joint is added. This lets the later load-case step know
        // whether the model held anything before the import began.
        bool blank = ExchangeUtil.IsEmpty(model);

        // ---- joints ----
        var byName = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in Rows(t, "JOINT COORDINATES"))
        {
            string name = S(r, "Joint");
            double x, y, z;
            // GlobalX/GlobalY/GlobalZ, when present, are used directly. Otherwise, CoordType
            // decides between Cartesian and cylindrical fields.
            if (r.ContainsKey("GlobalX")) { x = N(r, "GlobalX"); y = N(r, "GlobalY"); z = N(r, "GlobalZ"); }
            else if (S(r, "CoordType", "Cartesian").StartsWith("Cart", StringComparison.OrdinalIgnoreCase))
            { x = N(r, "XorR"); y = N(r, "Y"); z = N(r, "Z"); }
            else
            {
                // Cylindrical joints take a radius from XorR and an angle in degrees from T. For
                // example, XorR=2 and T=90 give x≈0 and y=2.
                double rr = N(r, "XorR"), th = N(r, "T") * Math.PI / 180;
                x = rr * Math.Cos(th); y = rr * Math.Sin(th); z = N(r, "Z");
                res.Warn("Joints in cylindrical coordinates were converted with Theta from field T.");
            }
            // GetOrCreateNode may return an existing node within the geometry tolerance. Comparing
            // the node count before and after counts only newly created nodes, while byName still
            // maps every joint name, including merged ones.
            int before = model.Nodes.Count;
            var n = model.GetOrCreateNode(new Point3D(x * length, y * length, z * length), model.GeometryTolerance);
            byName[name] = n;
            if (model.Nodes.Count > before) res.Nodes++;
        }

        // ---- restraints ----
        foreach (var r in Rows(t, "JOINT RESTRAINT ASSIGNMENTS"))
        {
            if (!byName.TryGetValue(S(r, "Joint"), out var n)) continue;
            string[] keys = { "U1", "U2", "U3", "R1", "R2", "R3" };
            // All six restraint flags are overwritten from the row. A DOF the row leaves out
            // therefore becomes free.
            for (int i = 0; i < 6; i++) n.Fix[i] = Yes(r, keys[i]);
            res.Supports++;
        }
        foreach (var r in Rows(t, "JOINT SPRING ASSIGNMENTS 1 - UNCOUPLED"))
        {
            if (!byName.TryGetValue(S(r, "Joint"), out var n)) continue;
            if (!S(r, "CoordSys", "GLOBAL").Equals("GLOBAL", StringComparison.OrdinalIgnoreCase)) { res.Skip("springs in a local system"); continue; }
            string[] keys = { "U1", "U2", "U3", "R1", "R2", "R3" };
            // Translational stiffness scales by force/length and rotational stiffness by
            // force×length. With "KN, mm, C", a U1 of 5 kN/mm becomes 5000 kN/m, and an R1 of 5
            // kN·mm/rad becomes 0.005 kN·m/rad.
            for (int i = 0; i < 6; i++) n.Spring[i] = N(r, keys[i]) * (i < 3 ? force / length : force * length);
            res.Supports++;
        }

        // ---- materials ----
        var mats = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in Rows(t, "MATERIAL PROPERTIES 01 - GENERAL"))
        {
            string name = S(r, "Material");
            string type = S(r, "Type", "").ToLowerInvariant();
            // The material kind is chosen by a prefix of Type. Rebar, tendon and cold-formed
            // materials are created as steel, and any unrecognised type becomes Other.
            Material m = type.StartsWith("concrete")
                ? Material.Create(MaterialType.Concrete)
                : type.StartsWith("alum") ? Material.Create(MaterialType.Aluminum)
                : type.StartsWith("steel") || type.StartsWith("coldformed") || type.StartsWith("rebar") || type.StartsWith("tendon")
                    ? Material.Create(MaterialType.Steel) : Material.Create(MaterialType.Other);
            // Every file material is added as a new model material with a fresh Id. Existing model
            // materials of the same name are not merged.
            m.Id = ExchangeUtil.NextMaterialId(model);
            m.Name = name;
            model.Materials.Add(m);
            mats[name] = m;
            res.Materials++;
        }
        foreach (var r in Rows(t, "MATERIAL PROPERTIES 02 - BASIC MECHANICAL PROPERTIES"))
        {
            if (!mats.TryGetValue(S(r, "Material"), out var m)) continue;
            // Each property is changed only when the row has its key. Otherwise, the default from
            // Material.Create stays. E1 goes through the force/area factor to kN/m².
            if (r.ContainsKey("E1")) m.E = N(r, "E1") * E;
            if (r.ContainsKey("U12")) m.Nu = N(r, "U12");
            // Unit weight is force per volume, so it takes one force factor and three length
            // factors.
            if (r.ContainsKey("UnitWeight")) m.UnitWeight = N(r, "UnitWeight") * force / (length * length * length);
            if (r.ContainsKey("A1")) m.Alpha = N(r, "A1");
        }
        double hStrength = E / 1000;        // kN/m² → N/mm² for strengths
        foreach (var r in Rows(t, "MATERIAL PROPERTIES 03A - STEEL DATA"))
        {
            if (!mats.TryGetValue(S(r, "Material"), out var m)) continue;
            // Steel data is applied only when the material object is a SteelMaterial. Rows for
            // materials created with another type are passed over.
            if (m is not SteelMaterial st) continue;
            if (r.ContainsKey("Fy")) st.Fy = N(r, "Fy") * hStrength;
            if (r.ContainsKey("Fu")) st.Fu = N(r, "Fu") * hStrength;
        }
        foreach (var r in Rows(t, "MATERIAL PROPERTIES 03B - CONCRETE DATA"))
        {
            if (!mats.TryGetValue(S(r, "Material"), out var m)) continue;
            // Fc is applied only to ConcreteMaterial objects.
            if (r.ContainsKey("Fc") && m is ConcreteMaterial c) c.Fc28 = N(r, "Fc") * hStrength;
        }
        foreach (var r in Rows(t, "MATERIAL PROPERTIES 03E - REBAR DATA"))
        {
            // A row without Fy gives 0 and is ignored. Because the first positive Fy fills every
            // concrete material with none, later rebar rows no longer change those materials.
            double fy = N(r, "Fy") * hStrength;
            // A rebar material's Fy becomes the reinforcing strength of the concrete materials that have none yet.
            if (fy > 0) foreach (var m in mats.Values)
                    if (m is ConcreteMaterial c && c.FyRebar <= 0) c.FyRebar = fy;
        }

        // The fallback material is the model's first material, which may be one that existed
        // before the import. It is null only when the model has no materials at all.
        Material? defMat = model.Materials.Count > 0 ? model.Materials[0] : null;
        // MatOf returns the fallback for a null name and for a name not in the file's material
        // table.
        Material? MatOf(string? name) =>
            name != null && mats.TryGetValue(name, out var m) ? m : defMat;

        // ---- sections ----
        var secs = new Dictionary<string, Section>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in Rows(t, "FRAME SECTION PROPERTIES 01 - GENERAL"))
        {
            string name = S(r, "SectionName");
            Material? m = MatOf(S(r, "Material", null));
            // A section whose material cannot be found gets material Id 1 when the model has no
            // materials.
            var s = SectionFrom(r, name, m != null ? m.Id : 1, length, res);
            s.Id = ExchangeUtil.NextSectionId(model);
            model.Sections.Add(s);
            secs[name] = s;
            res.Sections++;
        }
        var areaSec = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        // Area section rows are stored raw by name, with a later duplicate winning. They are read
        // when an area refers to them.
        foreach (var r in Rows(t, "AREA SECTION PROPERTIES")) areaSec[S(r, "Section")] = r;

        var members = new Dictionary<string, Member>(StringComparer.OrdinalIgnoreCase);
        var secUsed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);  // Frame → section name
        // The analysis section (AnalSect) is preferred over SectionName when a row gives both.
        foreach (var r in Rows(t, "FRAME SECTION ASSIGNMENTS"))
            secUsed[S(r, "Frame")] = S(r, "AnalSect", S(r, "SectionName"));

        // ---- frames ----
        foreach (var r in Rows(t, "CONNECTIVITY - FRAME"))
        {
            // A frame is skipped if either end joint is unknown, or if both joints merged into the
            // same node, which would make a zero-length line.
            if (!byName.TryGetValue(S(r, "JointI"), out var a) || !byName.TryGetValue(S(r, "JointJ"), out var b) || a == b)
            { res.Skip("frames with missing joints"); continue; }
            if (Yes(r, "IsCurved")) res.Warn("Curved frames come in straight (between their end joints).");
            var ln = model.AddLine(a, b);
            // A frame with no assignment, or one naming an unknown section, keeps whatever section
            // AddLine gave it.
            if (secUsed.TryGetValue(S(r, "Frame"), out var sName) && secs.TryGetValue(sName, out var s)) ln.SectionId = s.Id;
            members[S(r, "Frame")] = (Member)ln;
            res.Members++;
        }
        foreach (var r in Rows(t, "FRAME RELEASE ASSIGNMENTS 1 - GENERAL"))
        {
            if (!members.TryGetValue(S(r, "Frame"), out var m)) continue;
            string[] keys = { "P", "V2", "V3", "T", "M2", "M3" };
            for (int i = 0; i < 6; i++)
            {
                // Keys combine the component with the end, for example M3I and M3J. Any flag not
                // given as Yes is set to not released.
                m.ReleaseI[i] = Yes(r, keys[i] + "I");
                m.ReleaseJ[i] = Yes(r, keys[i] + "J");
            }
        }
        foreach (var r in Rows(t, "FRAME LOCAL AXES ASSIGNMENTS 1 - TYPICAL"))
        {
            if (!members.TryGetValue(S(r, "Frame"), out var m)) continue;
            // The local-axis angle is read in degrees as the member's beta. A missing Angle sets
            // it to 0.
            m.BetaDeg = N(r, "Angle");
        }
        foreach (var r in Rows(t, "FRAME PROPERTY MODIFIERS"))
            res.Skip("frame property modifiers");
        foreach (var r in Rows(t, "FRAME INSERTION POINT ASSIGNMENTS"))
            res.Skip("insertion points / offsets");
        foreach (var r in Rows(t, "FRAME END LENGTH OFFSETS"))
        {
            if (!members.TryGetValue(S(r, "Frame"), out var m)) continue;
            // OffsetType defaults to User. Automatic offsets are left at their current values, and
            // the user is pointed to the app's own offset command.
            if (S(r, "OffsetType", "User").StartsWith("Auto", StringComparison.OrdinalIgnoreCase))
            { res.Warn("Automatic end offsets: use Analysis → Offsets (from the connected members)."); continue; }
            m.EndOffsetI = N(r, "LengthI") * length;
            m.EndOffsetJ = N(r, "LengthJ") * length;
            // RZ is tried first, then RigidFactor. If neither is present, the rigid-zone factor
            // becomes 0.
            m.RigidZoneFactor = N(r, "RZ", N(r, "RigidFactor"));     // SAP2000: RigidFactor is the older name
        }

        // ---- areas ----
        var areas = new Dictionary<string, AreaElement>(StringComparer.OrdinalIgnoreCase);
        var areaUsed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in Rows(t, "AREA SECTION ASSIGNMENTS")) areaUsed[S(r, "Area")] = S(r, "Section");
        foreach (var r in Rows(t, "CONNECTIVITY - AREA"))
        {
            // Joints are read from Joint1 upward and stop at the first missing key. At least four
            // keys are tried, so a row without NumJoints still reads a quadrilateral. Unknown
            // joint names are passed over, and repeated nodes, for example after tolerance
            // merging, are kept only once.
            int nj = (int)N(r, "NumJoints");
            var pts = new List<Node>();
            for (int i = 1; i <= Math.Max(nj, 4); i++)
            {
                string key = "Joint" + i;
                if (!r.ContainsKey(key)) break;
                if (byName.TryGetValue(S(r, key), out var nn) && !pts.Contains(nn)) pts.Add(nn);
            }
            // After dropping unknown and repeated joints, fewer than three nodes cannot form a
            // face, so the area is skipped.
            if (pts.Count < 3) { res.Skip("areas with fewer than 3 joints"); continue; }
            var a = model.AddArea(pts);
            if (areaUsed.TryGetValue(S(r, "Area"), out var secName) && areaSec.TryGetValue(secName, out var sr))
            {
                // Thickness is tried first, then BendThick, then a default of 0.2 in file units
                // divided by the length factor. That default always ends up as 0.2 m: with mm,
                // 0.2/0.001 = 200, and 200 × 0.001 = 0.2.
                double th = N(sr, "Thickness", N(sr, "BendThick", 0.2 / length)) * length;
                if (th > 0) a.Thickness = th;
                var m = MatOf(S(sr, "Material", null));
                if (m != null) a.MaterialId = m.Id;
                string type = S(sr, "Type", "").ToLowerInvariant();
                // The section Type prefix picks the shell kind. For example, Plate-Thick becomes
                // Plate, Membrane becomes Membrane, and Shell-Thick or anything else becomes
                // Shell.
                a.Kind = type.StartsWith("membrane") ? ShellKind.Membrane
                       : type.StartsWith("plate") ? ShellKind.Plate : ShellKind.Shell;
                // A section whose AreaType is anything but exactly "Shell" is still imported as a
                // shell, with a note saying so.
                if (S(sr, "AreaType", "Shell") != "Shell") res.Skip("plane / solid area sections (read as shells)");
                a.AngleDeg = N(sr, "MatAngle", 0);
                // Shell sections are shared by name. The first area using a name creates the
                // ShellSection from its own thickness, material and kind, and later areas with
                // that name reuse it unchanged.
                var ss = model.ShellSections.Find(q => q.Name == secName);
                if (ss == null)
                {
                    // The new Id is one above the largest existing shell section Id, and at least
                    // 1.
                    int id = 1; foreach (var q in model.ShellSections) id = Math.Max(id, q.Id + 1);
                    ss = new ShellSection { Id = id, Name = secName!, Thickness = a.Thickness, MaterialId = a.MaterialId, Kind = a.Kind, Reinforced = false };
                    model.ShellSections.Add(ss);
                }
                a.ShellSectionId = ss.Id;
            }
            areas[S(r, "Area")] = a;
            res.Areas++;
        }

        // ---- load cases ----
        if (blank && Rows(t, "LOAD PATTERN DEFINITIONS").Count > 0)
        {
            model.LoadCases.Clear();
            model.Combinations.Clear();
        }
        var pats = new Dictionary<string, LoadCase>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in Rows(t, "LOAD PATTERN DEFINITIONS"))
        {
            string name = S(r, "LoadPat");
            // The SAP2000 DesignType picks the case type. SelfWtMult becomes the self-weight
            // factor, and a missing value gives 0, meaning no self weight.
            var lc = ExchangeUtil.CaseNamed(model, name, PatternType(S(r, "DesignType", "OTHER")), res);
            lc.SelfWeight = N(r, "SelfWtMult");
            pats[name] = lc;
        }
        // A model left without any load case gets a dead case "D" with self weight 1, so loads and
        // the active case always have a case to refer to.
        if (model.LoadCases.Count == 0) model.LoadCases.Add(new LoadCase { Id = 1, Name = "D", Type = LoadCaseType.Dead, SelfWeight = 1 });
        // If the active case Id no longer exists, for example after the clear above, the first
        // case becomes active.
        if (model.GetLoadCase(model.ActiveLoadCaseId) == null) model.ActiveLoadCaseId = model.LoadCases[0].Id;
        // Resolves a pattern name used by a load or combination. A name not defined in LOAD
        // PATTERN DEFINITIONS is created as an Other case and cached, so later rows with the same
        // name reuse it.
        LoadCase PatOf(string name)
        {
            if (pats.TryGetValue(name, out var lc)) return lc;
            lc = ExchangeUtil.CaseNamed(model, name, LoadCaseType.Other, res);
            pats[name] = lc;
            return lc;
        }

        // ---- load assignments ----
        foreach (var r in Rows(t, "JOINT LOADS - FORCE"))
        {
            if (!byName.TryGetValue(S(r, "Joint"), out var n)) continue;
            if (!S(r, "CoordSys", "GLOBAL").Equals("GLOBAL", StringComparison.OrdinalIgnoreCase)) { res.Skip("joint loads in a local system"); continue; }
            var nl = ExchangeUtil.NodeLoadFor(n, PatOf(S(r, "LoadPat")).Id);
            string[] keys = { "F1", "F2", "F3", "M1", "M2", "M3" };
            // Values are added to the joint's existing load for that case, so several rows for the
            // same joint and pattern accumulate. Moments take force×length scaling.
            for (int i = 0; i < 6; i++) nl.F[i] += N(r, keys[i]) * (i < 3 ? force : force * length);
            res.Loads++;
        }
        foreach (var r in Rows(t, "JOINT DISPLACEMENTS"))
            res.Skip("ground displacements");
        foreach (var r in Rows(t, "FRAME LOADS - DISTRIBUTED"))
        {
            if (!members.TryGetValue(S(r, "Frame"), out var m)) continue;
            // Type defaults to Force. Distributed moments (Type=Moment) are not represented and
            // are skipped.
            if (!S(r, "Type", "Force").Equals("Force", StringComparison.OrdinalIgnoreCase)) { res.Skip("distributed moments on frames"); continue; }
            // Absolute distances are converted to fractions of the member length in model metres.
            // For example, AbsDistA=1500 in mm on a 6 m member gives 1.5/6 = 0.25.
            double L = m.Length;
            double t0, t1;
            if (S(r, "DistType", "RelDist").StartsWith("Abs", StringComparison.OrdinalIgnoreCase))
            { t0 = N(r, "AbsDistA") * length / L; t1 = N(r, "AbsDistB") * length / L; }
            else { t0 = N(r, "RelDistA"); t1 = N(r, "RelDistB", 1); }
            double w0 = N(r, "FOverLA") * force / length, w1 = N(r, "FOverLB") * force / length;
            // The direction helper gives a unit vector and a scale. A negative scale marks a
            // direction that cannot be applied, and such a load is skipped before anything is
            // added.
            double dirScale = Direction(S(r, "Dir", "Gravity"), m, out var dir, out bool local);
            if (dirScale < 0) { res.Skip("frame loads with an unknown direction"); continue; }
            // The patch is clamped to the member and always runs from the smaller fraction to the
            // larger. For example, RelDistA=0.8 and RelDistB=0.2 give Start=0.2 and End=0.8.
            var p = new DistributedPatch
            {
                Start = Math.Max(0, Math.Min(t0, t1)), End = Math.Min(1, Math.Max(t0, t1)),
                Axes = local ? LoadAxes.Local : LoadAxes.Global
            };
            // When the ends were given in reverse, the intensities are swapped with them. In the
            // example above, FOverLA=5 and FOverLB=10 become 10 at 0.2 and 5 at 0.8.
            if (t1 < t0) (w0, w1) = (w1, w0);
            // Each end intensity becomes a vector along the load direction, reduced by the
            // projection scale. For local directions this is a vector in member axes.
            var w0v = dir * (w0 * dirScale); var w1v = dir * (w1 * dirScale);
            p.Wx1 = w0v.X; p.Wy1 = w0v.Y; p.Wz1 = w0v.Z;
            p.Wx2 = w1v.X; p.Wy2 = w1v.Y; p.Wz2 = w1v.Z;
            ExchangeUtil.MemberLoadFor(m, PatOf(S(r, "LoadPat")).Id).Patches.Add(p);
            res.Loads++;
        }
        foreach (var r in Rows(t, "FRAME LOADS - POINT"))
        {
            if (!members.TryGetValue(S(r, "Frame"), out var m)) continue;
            bool isMoment = S(r, "Type", "Force").Equals("Moment", StringComparison.OrdinalIgnoreCase);
            // A point load's position is a fraction of member length. It comes from AbsDist
            // divided by the length, or from RelDist, which defaults to mid-span at 0.5. It is
            // then clamped to 0 to 1.
            double pos = S(r, "DistType", "RelDist").StartsWith("Abs", StringComparison.OrdinalIgnoreCase)
                ? N(r, "AbsDist") * length / m.Length : N(r, "RelDist", 0.5);
            double dirScale = Direction(S(r, "Dir", "Gravity"), m, out var dir, out bool local);
            if (dirScale < 0) { res.Skip("frame loads with an unknown direction"); continue; }
            // A moment's value is read from Moment, or from Force when Moment is absent, and
            // scaled by force×length. A force is scaled by force alone.
            double mag = isMoment ? N(r, "Moment", N(r, "Force")) * force * length : N(r, "Force") * force;
            var v = dir * mag;
            var pl = new MemberPointLoad { Position = Math.Max(0, Math.Min(1, pos)), Axes = local ? LoadAxes.Local : LoadAxes.Global };
            if (isMoment) { pl.Mx = v.X; pl.My = v.Y; pl.Mz = v.Z; }
            else { pl.Px = v.X; pl.Py = v.Y; pl.Pz = v.Z; }
            ExchangeUtil.MemberLoadFor(m, PatOf(S(r, "LoadPat")).Id).Points.Add(pl);
            res.Loads++;
        }
        foreach (var r in Rows(t, "FRAME LOADS - TEMPERATURE"))
            res.Skip("frame temperature loads");
        foreach (var r in Rows(t, "AREA LOADS - UNIFORM"))
        {
            if (!areas.TryGetValue(S(r, "Area"), out var a)) continue;
            // A uniform area load is force per area, so it takes one force factor and two length
            // factors.
            double w = N(r, "UnifLoad") * force / (length * length);
            var l = ExchangeUtil.AreaLoadFor(a, PatOf(S(r, "LoadPat")).Id);
            string dir = S(r, "Dir", "Gravity").ToUpperInvariant();
            // Gravity is a downward load, so it is subtracted from Gz, while Z adds with its own
            // sign. Local direction 3 becomes normal pressure. Any other direction is skipped and
            // is not counted as a load.
            switch (dir)
            {
                case "GRAVITY": l.Gz -= w; break;
                case "X": l.Gx += w; break;
                case "Y": l.Gy += w; break;
                case "Z": l.Gz += w; break;
                case "3": l.Pressure += w; break;
                default: res.Skip("area loads in local 1 / 2 or projected"); continue;
            }
            res.Loads++;
        }
        foreach (var r in Rows(t, "AREA LOADS - UNIFORM TO FRAME"))
            res.Skip("area loads to frames (one-way / two-way) – use Loads → Area load");
        foreach (var r in Rows(t, "AREA LOADS - SURFACE PRESSURE"))
            res.Skip("area surface pressure");

        // ---- combinations ----
        var caseOf = new Dictionary<string, List<KeyValuePair<LoadCase, double>>>(StringComparer.OrdinalIgnoreCase);
        // Maps each static case name to its list of pattern/scale pairs. Rows whose LoadType is
        // not a load pattern are ignored, and LoadSF defaults to 1.
        foreach (var r in Rows(t, "CASE - STATIC 1 - LOAD ASSIGNMENTS"))
        {
            if (!S(r, "LoadType", "Load pattern").StartsWith("Load pattern", StringComparison.OrdinalIgnoreCase)) continue;
            string cname = S(r, "Case");
            if (!caseOf.TryGetValue(cname, out var list)) caseOf[cname] = list = new List<KeyValuePair<LoadCase, double>>();
            list.Add(new KeyValuePair<LoadCase, double>(PatOf(S(r, "LoadName")), N(r, "LoadSF", 1)));
        }
        var combos = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
        var comboOrder = new List<string>();
        var comboType = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Rows are grouped by ComboName, keeping the order in which names first appear. ComboType
        // is taken from whichever row of the group carries it, and a later one wins.
        foreach (var r in Rows(t, "COMBINATION DEFINITIONS"))
        {
            string name = S(r, "ComboName");
            if (!combos.ContainsKey(name)) { combos[name] = new List<Dictionary<string, string>>(); comboOrder.Add(name); }
            if (r.ContainsKey("ComboType")) comboType[name] = S(r, "ComboType");
            combos[name].Add(r);
        }
        foreach (var name in comboOrder)
        {
            comboType.TryGetValue(name, out var ct);
            // A combination with no ComboType on any row is treated as Linear Add. Any other type,
            // such as an envelope, is skipped as a whole.
            if (ct != null && !ct.Equals("Linear Add", StringComparison.OrdinalIgnoreCase))
            { res.Skip(ct.ToLowerInvariant() + " combinations"); continue; }
            var terms = new Dictionary<int, double>();
            // The combination is added only when expansion succeeds and produces at least one
            // term. A failure partway through drops the partial terms.
            if (!Expand(name, 1, combos, comboType, caseOf, PatOf, terms, 0, res) || terms.Count == 0) continue;
            var combo = new LoadCombination { Id = ExchangeUtil.NextComboId(model), Name = name,
                Type = name.IndexOf("SERV", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("DEFL", StringComparison.OrdinalIgnoreCase) >= 0
                    ? CombinationType.Service : CombinationType.Strength };
            // Terms whose factors sum to exactly zero, for example +1 and −1 on the same pattern,
            // are left out.
            foreach (var kv in terms) if (kv.Value != 0) combo.Terms.Add(new CombinationTerm(kv.Key, kv.Value));
            model.Combinations.Add(combo);
            res.Combinations++;
        }
        if (Rows(t, "FUNCTION - RESPONSE SPECTRUM - USER").Count > 0 ||
            Rows(t, "CASE - RESPONSE SPECTRUM 1 - GENERAL").Count > 0)
            res.Skip("response-spectrum cases (use Analysis → Spectrum)");
        if (Rows(t, "CONSTRAINT DEFINITIONS - DIAPHRAGM").Count > 0)
            res.Skip("diaphragm constraints (use Loads & BCs → Diaphragm)");

        // Called last, after every area and shell section has been set.
        model.EnsureShellSections();
        return res;
    }

    /// <summary>Adds a linear combination's contribution (multiplied by <paramref name="factor"/>) to the
    /// basic-case factors. False on a non-linear / envelope child.</summary>
    private static bool Expand(string name, double factor,
        Dictionary<string, List<Dictionary<string, string>>> combos, Dictionary<string, string> comboType,
        Dictionary<string, List<KeyValuePair<LoadCase, double>>> caseOf, Func<string, LoadCase> pat,
        Dictionary<int, double> into, int depth, ExchangeResult res)
    {
        // Nesting deeper than ten levels returns false. This also stops endless recursion when
        // combinations refer to each other in a cycle.
        if (depth > 10) return false;
        foreach (var r in combos[name])
        {
            string child = S(r, "CaseName");
            if (child.Length == 0) continue;
            // Factors multiply down the nesting. For example, if A = 1.5×B and B = 1.2×D, then
            // pattern D gets 1.8 in A.
            double f = N(r, "ScaleFactor", 1) * factor;
            string type = S(r, "CaseType", "Linear Static");
            // A child is expanded as a combination when its CaseType says Response Combo, or when
            // its name is a combination and not a static case. A static case with the same name as
            // a combination is therefore read as the case.
            if (type.StartsWith("Response Combo", StringComparison.OrdinalIgnoreCase)
                || (combos.ContainsKey(child) && !caseOf.ContainsKey(child)))
            {
                // A child that is not defined as a combination, or whose type is not Linear Add,
                // makes the whole parent fail.
                if (!combos.ContainsKey(child)
                    || (comboType.TryGetValue(child, out var ct) && !ct.Equals("Linear Add", StringComparison.OrdinalIgnoreCase)))
                { res.Skip("combinations that use other non-linear combinations"); return false; }
                if (!Expand(child, f, combos, comboType, caseOf, pat, into, depth + 1, res)) return false;
            }
            else if (!type.StartsWith("Linear Static", StringComparison.OrdinalIgnoreCase))
            { res.Skip("combinations with " + type.ToLowerInvariant() + " cases"); return false; }
            else
            {
                // A Linear Static child is expanded through its load assignments. When the case
                // has none, the child name is taken as a pattern with factor 1. Each pattern's
                // factor is added to what earlier children gave it. For example, if DL = 1×Dead +
                // 1×SDead, then 1.2×DL adds 1.2 to both.
                if (!caseOf.TryGetValue(child, out var list)) list = new List<KeyValuePair<LoadCase, double>> { new KeyValuePair<LoadCase, double>(pat(child), 1) };
                foreach (var kv in list)
                    into[kv.Key.Id] = (into.TryGetValue(kv.Key.Id, out var v) ? v : 0) + f * kv.Value;
            }
        }
        return true;
    }

    /// <summary>Direction per SAP2000 frame-load directions: the unit vector to load along, with the
    /// projected-load scale (Gravity Projected etc.). -1 when the direction can't be applied here.</summary>
    private static double Direction(string dir, Member m, out Point3D d, out bool local)
    {
        local = false;
        d = Point3D.Zero;
        // The member's chord from N1 to N2 gives the lengths that the projected directions use.
        // Its length is floored at 1e-12 so a zero-length member cannot divide by zero.
        var axis = m.N2.Position - m.N1.Position;
        double len = Math.Max(1e-12, axis.Length);
        switch (dir.Trim().ToUpperInvariant())
        {
            case "GRAVITY": d = new Point3D(0, 0, -1); return 1;
            // A projected load acts on the member's projection perpendicular to the load
            // direction, so the intensity is scaled by that projection over the true length. For
            // example, a chord of (4, 0, 3) with length 5 under Gravity Projected gives 4/5 = 0.8.
            case "GRAVITY PROJECTED": d = new Point3D(0, 0, -1); return Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y) / len;
            case "X": d = Point3D.UnitX; return 1;
            case "Y": d = Point3D.UnitY; return 1;
            case "Z": d = Point3D.UnitZ; return 1;
            case "X PROJECTED": d = Point3D.UnitX; return Math.Sqrt(axis.Y * axis.Y + axis.Z * axis.Z) / len;
            case "Y PROJECTED": d = Point3D.UnitY; return Math.Sqrt(axis.X * axis.X + axis.Z * axis.Z) / len;
            case "Z PROJECTED": d = Point3D.UnitZ; return Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y) / len;
            // Directions 1, 2 and 3 are the member's local axes. The vector is returned in local
            // terms, and local is set so that the caller marks the load as local.
            case "1": local = true; d = Point3D.UnitX; return 1;
            case "2": local = true; d = Point3D.UnitY; return 1;
            case "3": local = true; d = Point3D.UnitZ; return 1;
            default: return -1;
        }
    }

    /// <summary>The SOLLAVIK.Frame3D section a FRAME SECTION PROPERTIES 01 row describes.</summary>
    private static Section SectionFrom(Dictionary<string, string> r, string name, int materialId, double lk, ExchangeResult res)
    {
        // Dimensions t3 (depth), t2 (width), tf and tw are read in file units and scaled to
        // metres. A missing dimension reads as 0.
        string shape = S(r, "Shape", "").ToLowerInvariant();
        double h3 = N(r, "t3") * lk, h2 = N(r, "t2") * lk;
        double tf = N(r, "tf") * lk, tw = N(r, "tw") * lk;
        Section s = new GeneralSection { Name = name, MaterialId = materialId };
        var lib = ExchangeUtil.Library(name);
        // When ExchangeUtil.Library returns a section for this name, that section is used under
        // the file's name, and the row's shape, dimensions and properties are not read.
        if (lib != null) { var ls = lib.ToSection(0, materialId); ls.Name = name; return ls; }
        if (shape.StartsWith("i/wide") || shape == "i")
        { s = s.ConvertTo(SectionShape.WideFlange); Section.SetH(s, h3); Section.SetB(s, Math.Max(h2, N(r, "t2b") * lk))
            ; ((FlangedSection)s).Tf = tf; ((FlangedSection)s).Tw = tw; }
        else if (shape.StartsWith("rect"))
        { s = s.ConvertTo(SectionShape.Rectangle); Section.SetH(s, h3); Section.SetB(s, h2); }
        else if (shape.StartsWith("circle"))
        { s = s.ConvertTo(SectionShape.Circle); ((RoundSection)s).D = h3; }
        else if (shape.StartsWith("box"))
        { s = s.ConvertTo(SectionShape.HollowRect); Section.SetH(s, h3); Section.SetB(s, h2); Section.SetT(s, Math.Min(tf > 0 ? tf : tw, tw > 0 ? tw : tf)); }
        else if (shape.StartsWith("pipe"))
        { s = s.ConvertTo(SectionShape.HollowCircle); ((RoundSection)s).D = h3; Section.SetT(s, tw > 0 ? tw : tf); }
        else if (shape.StartsWith("channel"))
        { s = s.ConvertTo(SectionShape.Channel); Section.SetH(s, h3); Section.SetB(s, h2); ((FlangedSection)s).Tf = tf; ((FlangedSection)s).Tw = tw; }
        else if (shape.StartsWith("angle"))
        { s = s.ConvertTo(SectionShape.Angle); Section.SetH(s, h3); Section.SetB(s, h2); Section.SetT(s, Math.Max(tf, tw)); }
        else if (shape.StartsWith("tee"))
        { s = s.ConvertTo(SectionShape.Tee); Section.SetH(s, h3); Section.SetB(s, h2); ((FlangedSection)s).Tf = tf; ((FlangedSection)s).Tw = tw; }
        else
        { s = s.ConvertTo(SectionShape.General);
          // A shape not matched above becomes a General section. A warning is given only when the
          // file named a shape other than General.
          if (shape.Length > 0 && shape != "general") res.Warn("Section " + name + " (" + S(r, "Shape", "") + ") came in as a General section with its A, I33, I22 and J."); }
        // The section's own A / I22 / I33 / J win over the dims, so export can round-trip the exact numbers.
        // A General section carries them raw.
        double A = N(r, "Area") * lk * lk, I22 = N(r, "I22") * Math.Pow(lk, 4), I33 = N(r, "I33") * Math.Pow(lk, 4);
        double J = N(r, "TorsConst") * Math.Pow(lk, 4);
        // For a General section, each of A, I33, I22 and J replaces the stored value only when the
        // file gives a positive number. I33 is stored as GeneralIx and I22 as GeneralIy.
        if (s is GeneralSection g)
        { g.GeneralA = A > 0 ? A : g.GeneralA; g.GeneralIx = I33 > 0 ? I33 : g.GeneralIx;
          g.GeneralIy = I22 > 0 ? I22 : g.GeneralIy; g.GeneralJ = J > 0 ? J : g.GeneralJ; }
        else if (A > 0 && I33 > 0 && I22 > 0 && (s.Shape == SectionShape.WideFlange || s.Shape == SectionShape.Channel || s.Shape == SectionShape.Angle || s.Shape == SectionShape.Tee))
        {
            // Section moduli scale with length cubed. S33 and S22 fall back to S33Top and S22Left
            // when absent.
            double k = Math.Pow(lk, 3);
            s.Table = new SectionTable { Family = "SAP2000", A = A, Ix = I33, Iy = I22, J = J,
                Sx = N(r, "S33", N(r, "S33Top")) * k, Sy = N(r, "S22", N(r, "S22Left")) * k };
        }
        return s;
    }

    // ------------------------------ Export ------------------------------

    private static string F(double v) => (Math.Abs(v) < 1e-14 ? 0 : v).ToString("0.##########", Inv);
    /// <summary>
    /// Inner double quotes become single quotes, because Fields would end a quoted value at the
    /// next double quote.
    /// </summary>
    private static string Q(string? s) => "\"" + (s ?? "").Replace("\"", "'") + "\"";
    private static string Name(string? s)
    {
        s = (s ?? "").Trim();
        // An empty name becomes X. A name with a space, quote or '=' is quoted so Fields reads it
        // back as one value.
        return s.Length == 0 ? "X" : s.IndexOfAny(new[] { ' ', '"', '=' }) >= 0 ? Q(s) : s;
    }
    /// <summary>
    /// The export counterpart of PatternType. Crane cases are written as Live, and the caller
    /// upper-cases the result, so PatternType reads the same category back.
    /// </summary>
    private static string DesignType(LoadCaseType t) => t switch
    {
        LoadCaseType.Dead => "Dead",
        LoadCaseType.Live or LoadCaseType.Crane1 or LoadCaseType.Crane2 or LoadCaseType.Crane3 => "Live",
        LoadCaseType.RoofLive => "Roof Live",
        LoadCaseType.Snow => "Snow",
        LoadCaseType.Rain => "Rain",
        LoadCaseType.Wind => "Wind",
        LoadCaseType.Seismic => "Quake",
        _ => "Other"
    };

    /// <summary>Exports the drawing as a SAP2000 .s2k text file (units kN, m, °C).</summary>
    public static string Export(DrawingModel model)
    {
        var sb = new StringBuilder();
        // The header line has no key=value pair, so Parse skips it on import.
        sb.AppendLine($"File exported by {AppInfo.Name} {AppInfo.Version} on {DateTime.Now.ToString("yyyy-MM-dd HH:mm", Inv)}");
        sb.AppendLine();

        void Table(string n) { sb.AppendLine(); sb.AppendLine($"TABLE:  \"{n}\""); }
        void Row(string l) => sb.AppendLine("   " + l);

        Table("PROGRAM CONTROL");
        Row("ProgramName=SAP2000   Version=24.0.0   CurrUnits=\"KN, m, C\"   ModelDatum=0");

        // Joint names: SOLLAVIK.Frame3D ids kept (nodes keep their Id; subdivision points use fresh ids).
        var nodeName = new Dictionary<Node, int>();
        // nextJoint starts at the largest node Id. Subdivision joints are numbered after it, so
        // they cannot collide with a node's Id.
        int nextJoint = 0; foreach (var n in model.Nodes) nextJoint = Math.Max(nextJoint, n.Id);

        // Frames: one per element, split at the subdivision points.
        var jcoord = new List<string>();
        foreach (var n in model.Nodes)
        {
            // A node's Id is its joint name, so area connectivity and joint tables can refer to
            // nodes by Id.
            nodeName[n] = n.Id;
            jcoord.Add($"Joint={n.Id}   CoordSys=GLOBAL   CoordType=Cartesian   XorR={F(n.X)}   Y={F(n.Y)}   Z={F(n.Z)}   SpecialJt=No");
        }
        var frames = new List<string>();
        var frameSec = new List<string>();
        var frameRel = new List<string>();
        var frameOff = new List<string>();
        var frameAxes = new List<string>();
        var frameLoads = new List<string>();
        var pointLoads = new List<string>();
        // Subdivision points get new joint names continuing past the largest node id;
        // the extra frames continue past the largest member id.
        var splits = new Dictionary<Member, List<int>>();
        int nextFrame = 0;
        // nextFrame starts at the largest member Id. A member's first segment keeps the member's
        // Id, and further segments are numbered after it across all members.
        foreach (var m in model.Members()) nextFrame = Math.Max(nextFrame, m.Id);
        foreach (var m in model.Members())
        {
            // The member's polyline points are its end nodes plus any interior points. Each
            // interior point becomes a new joint. For example, a polyline of four points gives two
            // new joints and three frames.
            var pts = ExchangeUtil.Polyline(m);
            var names = new List<int> { nodeName[m.N1] };
            for (int i = 1; i < pts.Count - 1; i++)
            {
                int jn = ++nextJoint;
                jcoord.Add($"Joint={jn}   CoordSys=GLOBAL   CoordType=Cartesian   XorR={F(pts[i].X)}   Y={F(pts[i].Y)}   Z={F(pts[i].Z)}   SpecialJt=No");
                names.Add(jn);
            }
            names.Add(nodeName[m.N2]);
            var split = new List<int>();
            for (int i2 = 0; i2 + 1 < names.Count; i2++)
            {
                int fn = i2 == 0 ? m.Id : ++nextFrame;
                split.Add(fn);
                frames.Add($"Frame={fn}   JointI={names[i2]}   JointJ={names[i2 + 1]}   IsCurved=No");
                var sec = model.GetSection(m.SectionId);
                string sName = sec != null ? Name(sec.Name) : "FSEC1";
                frameSec.Add($"Frame={fn}   SectionType=Other   AutoSelect=N.A.   AnalSect={sName}   DesignSect={sName}   MatProp=Default");
                // A curved member's beta is taken from its local y axis at each segment's
                // mid-fraction. For example, segment 1 of 4 samples (1 + 0.5)/4 = 0.375. A
                // straight member writes its own beta on every segment.
                double beta = m is CurveMember cur
                    ? ExchangeUtil.BetaFor(m, cur.LocalAxesAt(cur.ParamAtFraction((i2 + 0.5) / (names.Count - 1))).Ey)
                    : m.BetaDeg;
                // Zero angles are not written, since SAP2000's default of 0 covers them.
                if (Math.Abs(beta) > 1e-9) frameAxes.Add($"Frame={fn}   Angle={F(beta)}   AdvanceAxes=No");
                // Releases ride the end subdivisions only.
                bool first = i2 == 0, last = i2 + 2 == names.Count;
                string[] keys = { "P", "V2", "V3", "T", "M2", "M3" };
                var rel = new StringBuilder($"Frame={fn}");
                bool any = false;
                for (int k = 0; k < 6; k++)
                {
                    bool ri = first && m.ReleaseI[k]; any |= ri;
                    rel.Append($"   {keys[k]}I={(ri ? "Yes" : "No")}");
                }
                for (int k = 0; k < 6; k++)
                {
                    bool rj = last && m.ReleaseJ[k]; any |= rj;
                    rel.Append($"   {keys[k]}J={(rj ? "Yes" : "No")}");
                }
                // A truss member's row is replaced by one releasing M2 and M3 at both ends of
                // every segment, whatever its own releases are.
                if (m.Kind == LineElementKind.Truss)
                {
                    any = true;
                    rel = new StringBuilder($"Frame={fn}   PI=No   V2I=No   V3I=No   TI=No   M2I=Yes   M3I=Yes" +
                        $"   PJ=No   V2J=No   V3J=No   TJ=No   M2J=Yes   M3J=Yes");
                }
                // A release row is written only when some flag is Yes, so unreleased frames keep
                // the default.
                if (any) frameRel.Add((rel.ToString() + "   PartialFix=No"));
            }
            splits[m] = split;
        }
        Table("JOINT COORDINATES"); foreach (var s in jcoord) Row(s);
        Table("CONNECTIVITY - FRAME"); foreach (var s in frames) Row(s);

        // Areas.
        var areas = model.Areas();
        if (areas.Count > 0)
        {
            Table("CONNECTIVITY - AREA");
            foreach (var a in areas)
            {
                var sb2 = new StringBuilder($"Area={a.Id}   NumJoints={a.Nodes.Count}");
                // With FlipNormal set, the joints are listed in reverse order. For example, [a, b,
                // c, d] becomes d, c, b, a, which reverses the face normal that follows from the
                // joint order.
                for (int i = 0; i < a.Nodes.Count; i++) sb2.Append($"   Joint{i + 1}={nodeName[a.Nodes[a.FlipNormal ? a.Nodes.Count - 1 - i : i]]}");
                Row(sb2.ToString());
            }
        }

        // Joint support data.
        bool anyFix = false, anySpring = false;
        // Restraint and spring tables are written only when some node needs them, and each carries
        // rows only for nodes with at least one fixed DOF or positive spring.
        foreach (var n in model.Nodes) { foreach (var f in n.Fix) anyFix |= f; foreach (var s in n.Spring) anySpring |= s > 0; }
        if (anyFix)
        {
            Table("JOINT RESTRAINT ASSIGNMENTS");
            foreach (var n in model.Nodes)
            {
                bool has = false; foreach (var f in n.Fix) has |= f;
                if (has) Row($"Joint={n.Id}   U1={YN(n.Fix[0])}   U2={YN(n.Fix[1])}   U3={YN(n.Fix[2])}   R1={YN(n.Fix[3])}   R2={YN(n.Fix[4])}   R3={YN(n.Fix[5])}");
            }
        }
        if (anySpring)
        {
            Table("JOINT SPRING ASSIGNMENTS 1 - UNCOUPLED");
            foreach (var n in model.Nodes)
            {
                bool has = false; foreach (var s in n.Spring) has |= s > 0;
                if (has) Row($"Joint={n.Id}   CoordSys=GLOBAL   U1={F(n.Spring[0])}   U2={F(n.Spring[1])}   U3={F(n.Spring[2])}   R1={F(n.Spring[3])}   R2={F(n.Spring[4])}   R3={F(n.Spring[5])}");
            }
        }

        // Materials.
        Table("MATERIAL PROPERTIES 01 - GENERAL");
        foreach (var m in model.Materials)
            Row($"Material={Name(m.Name)}   Type={(m.Type == MaterialType.Concrete ? "Concrete" : (m.Type == MaterialType.Aluminum ? "Aluminum" : (m.Type == MaterialType.Steel ? "Steel" : "Other")))}   SymType=Isotropic   TempDepend=No");
        Table("MATERIAL PROPERTIES 02 - BASIC MECHANICAL PROPERTIES");
        // UnitMass is unit weight divided by the gravity constant from EigenAnalysis. G12 follows
        // the isotropic relation E/(2(1+ν)); for example, E=200e6 and ν=0.3 give about 76.9e6.
        foreach (var m in model.Materials)
            Row($"Material={Name(m.Name)}   UnitWeight={F(m.UnitWeight)}   UnitMass={F(m.UnitWeight / Analysis.EigenAnalysis.G)}   E1={F(m.E)}   " +
                $"G12={F(m.E / (2 * (1 + m.Nu)))}   U12={F(m.Nu)}   A1={F(m.Alpha)}");
        if (model.Materials.Exists(x => x.Type == MaterialType.Steel))
        {
            Table("MATERIAL PROPERTIES 03A - STEEL DATA");
            // Strengths are stored in N/mm² and written in kN/m² by multiplying by 1000, the
            // inverse of the import's factor. EffFy and EffFu are set to 1.1 times Fy and Fu.
            foreach (var m in model.Materials)
                if (m.Type == MaterialType.Steel)
                    Row($"Material={Name(m.Name)}   Fy={F(SteelMaterial.Of(m).Fy * 1000)}   Fu={F(SteelMaterial.Of(m).Fu * 1000)}   EffFy={F(1.1 * SteelMaterial.Of(m).Fy * 1000)}   EffFu={F(1.1 * SteelMaterial.Of(m).Fu * 1000)}");
        }
        if (model.Materials.Exists(x => x.Type == MaterialType.Concrete))
        {
            Table("MATERIAL PROPERTIES 03B - CONCRETE DATA");
            foreach (var m in model.Materials)
                if (m.Type == MaterialType.Concrete)
                    Row($"Material={Name(m.Name)}   Fc={F(ConcreteMaterial.Of(m).Fc28 * 1000)}   LtWtConc=No");
        }

        // Frame sections (tapered ones written as their mid-length prismatic shape).
        Table("FRAME SECTION PROPERTIES 01 - GENERAL");
        // Tapers are resolved before any section is read, because a tapered section is written
        // through its mid-length shape At(0.5).
        model.ResolveTapers();
        foreach (var s0 in model.Sections)
        {
            var s = s0.IsTapered ? s0.At(0.5) : s0;
            var m = model.GetMaterial(s0.MaterialId);
            string matName = m != null ? Name(m.Name) : "Default";
            string shape; string dims;
            // A built-up section is always written as General, whatever its nominal shape.
            switch (s.IsBuiltUp ? SectionShape.General : s.Shape)
            {
                case SectionShape.WideFlange: shape = "I/Wide Flange";
                    dims = $"t3={F(Section.HOf(s))}   t2={F(Section.BOf(s))}   tf={F(FlangedSection.Of(s).Tf)}   tw={F(FlangedSection.Of(s).Tw)}   t2b={F(Section.BOf(s))}   tfb={F(FlangedSection.Of(s).Tf)}"; break;
                case SectionShape.Rectangle: shape = "Rectangular"; dims = $"t3={F(Section.HOf(s))}   t2={F(Section.BOf(s))}"; break;
                case SectionShape.Circle: shape = "Circle"; dims = $"t3={F(RoundSection.Of(s).D)}"; break;
                case SectionShape.HollowRect: shape = "Box/Tube";
                    dims = $"t3={F(Section.HOf(s))}   t2={F(Section.BOf(s))}   tf={F(Section.TOf(s))}   tw={F(Section.TOf(s))}"; break;
                case SectionShape.HollowCircle: shape = "Pipe"; dims = $"t3={F(RoundSection.Of(s).D)}   tw={F(Section.TOf(s))}"; break;
                case SectionShape.Channel: shape = "Channel";
                    dims = $"t3={F(Section.HOf(s))}   t2={F(Section.BOf(s))}   tf={F(FlangedSection.Of(s).Tf)}   tw={F(FlangedSection.Of(s).Tw)}"; break;
                case SectionShape.Angle: shape = "Angle"; dims = $"t3={F(Section.HOf(s))}   t2={F(Section.BOf(s))}   tf={F(Section.TOf(s))}   tw={F(Section.TOf(s))}"; break;
                case SectionShape.Tee: shape = "Tee";
                    dims = $"t3={F(Section.HOf(s))}   t2={F(Section.BOf(s))}   tf={F(FlangedSection.Of(s).Tf)}   tw={F(FlangedSection.Of(s).Tw)}"; break;
                // For General, t3 and t2 are the depths of a rectangle with the same area and
                // inertia, sqrt(12·I/A). For example, A=0.02 and Imajor=1.2e-4 give t3≈0.268. A is
                // floored at 1e-12 to avoid division by zero.
                default: shape = "General"; dims = "t3=" + F(Math.Sqrt(12 * s.Imajor / Math.Max(1e-12, s.A))) + "   t2=" + F(Math.Sqrt(12 * s.Iminor / Math.Max(1e-12, s.A))); break;
            }
            // Always the section's own A / J / I values: exact round trip.
            Row($"SectionName={Name(s0.Name)}   Material={matName}   Shape={Q(shape)}   {dims}" +
                $"   Area={F(s.A)}   TorsConst={F(s.J)}   I33={F(s.Imajor)}   I22={F(s.Iminor)}   I23=0");
        }
        Table("FRAME SECTION ASSIGNMENTS");
        foreach (var s in frameSec) Row(s);
        if (frameRel.Count > 0)
        {
            Table("FRAME RELEASE ASSIGNMENTS 1 - GENERAL"); foreach (var s in frameRel) Row(s);
        }
        // End offsets, only for members that were not split.
        var offs = new List<string>();
        foreach (var m in model.Members())
        {
            // Members without offsets are left out. A subdivided member gets no offset row,
            // because its end offsets would not apply to one segment.
            if (m.EndOffsetI <= 0 && m.EndOffsetJ <= 0) continue;
            var split = splits[m];
            if (split.Count == 1)
                offs.Add($"Frame={split[0]}   OffsetType=User   LengthI={F(m.EndOffsetI)}   LengthJ={F(m.EndOffsetJ)}   RZ={F(m.RigidZoneFactor)}");
        }
        if (offs.Count > 0) { Table("FRAME END LENGTH OFFSETS"); foreach (var s in offs) Row(s); }
        if (frameAxes.Count > 0) { Table("FRAME LOCAL AXES ASSIGNMENTS 1 - TYPICAL"); foreach (var s in frameAxes) Row(s); }

        // Area (shell) sections.
        if (areas.Count > 0)
        {
            var areaSecNames = new Dictionary<string, string>();
            Table("AREA SECTION PROPERTIES");
            var rows = new List<string>();
            foreach (var a in areas)
            {
                Material? m = model.GetMaterial(a.MaterialId);
                string type = a.Kind == ShellKind.Membrane ? "Membrane" : a.Kind == ShellKind.Plate ? "Plate-Thick" : "Shell-Thick";
                var ss = model.ShellSectionOf(a);
                // Area sections are shared per distinct combination of shell section name,
                // material, thickness, kind and angle. Each distinct combination writes one AREA
                // SECTION PROPERTIES row.
                string key = (ss != null ? ss.Name : "") + "|" + (m != null ? m.Name : "") + "|" + a.Thickness + "|" + type + "|" + a.AngleDeg;
                if (!areaSecNames.TryGetValue(key, out var secName))
                {
                    // The shell section's own name is used if no earlier combination took it.
                    // Otherwise, the name is ASEC plus a running count. For example, two
                    // thicknesses under shell section S1 give S1 and then ASEC2.
                    secName = ss != null && !areaSecNames.ContainsValue(Name(ss.Name)) ? Name(ss.Name) : "ASEC" + (areaSecNames.Count + 1);
                    areaSecNames[key] = secName;
                    Row($"Section={secName}   Material={(m != null ? Name(m.Name) : "Default")}   MatAngle={F(a.AngleDeg)}" +
                        $"   AreaType=Shell   Type={type}   DrillDOF=Yes   Thickness={F(a.Thickness)}   BendThick={F(a.Thickness)}");
                }
                rows.Add($"Area={a.Id}   Section={secName}   MatProp=Default");
            }
            Table("AREA SECTION ASSIGNMENTS"); foreach (var s in rows) Row(s);
        }

        // Load cases / patterns.
        Table("LOAD PATTERN DEFINITIONS");
        // Response-spectrum cases are not written as patterns, load cases or assignments. Every
        // other case becomes a pattern, a linear static case of the same name, and one assignment
        // of that pattern with scale 1. This is why Import can expand a combination by the case
        // name.
        foreach (var lc in model.LoadCases)
            if (lc.Spectrum == SpectrumDirection.None)
                Row($"LoadPat={Name(lc.Name)}   DesignType={Q(DesignType(lc.Type).ToUpperInvariant())}   SelfWtMult={F(lc.SelfWeight)}");
        Table("LOAD CASE DEFINITIONS");
        foreach (var lc in model.LoadCases)
            if (lc.Spectrum == SpectrumDirection.None)
                Row($"Case={Name(lc.Name)}   Type=LinStatic   InitialCond=Zero   DesignType={Q(DesignType(lc.Type).ToUpperInvariant())}" +
                    $"   AutoType=None   RunCase=Yes");
        Table("CASE - STATIC 1 - LOAD ASSIGNMENTS");
        foreach (var lc in model.LoadCases)
            if (lc.Spectrum == SpectrumDirection.None)
                Row($"Case={Name(lc.Name)}   LoadType={Q("Load pattern")}   LoadName={Name(lc.Name)}   LoadSF=1");

        // Load assignments per load case.
        var jl = new List<string>(); var fd = new List<string>(); var fp = new List<string>(); var ad = new List<string>();
        // Loads are gathered per case into four lists, so each load table is written once, after
        // all cases.
        foreach (var lc in model.LoadCases)
        {
            string pn = Name(lc.Name);
            foreach (var n in model.Nodes)
            {
                var nl = n.LoadOf(lc.Id);
                bool has = false; foreach (var v in nl.F) has |= v != 0;
                if (has) jl.Add($"Joint={n.Id}   LoadPat={pn}   CoordSys=GLOBAL   F1={F(nl.F[0])}   F2={F(nl.F[1])}   F3={F(nl.F[2])}   M1={F(nl.F[3])}   M2={F(nl.F[4])}   M3={F(nl.F[5])}");
            }
            foreach (var m in model.Members())
            {
                var ml = m.LoadOf(lc.Id);
                var split = splits[m];
                var patches = new List<DistributedPatch>();
                // A member's uniform load is turned into a full-length patch, so it is split
                // across segments in the same way as the partial patches.
                if (ml.HasUniform) patches.Add(new DistributedPatch { Start = 0, End = 1, Axes = ml.Axes, Wx1 = ml.Wx, Wy1 = ml.Wy, Wz1 = ml.Wz, Wx2 = ml.Wx, Wy2 = ml.Wy, Wz2 = ml.Wz });
                patches.AddRange(ml.Patches);
                foreach (var p in patches)
                {
                    if (p.IsZero) continue;
                    for (int i = 0; i < split.Count; i++)
                    {
                        // Segment i covers fractions i/n to (i+1)/n. The patch is clipped to it,
                        // and its end intensities are taken at the clip points. These are then
                        // converted to distances relative to the segment. For example, with n=2
                        // and a patch from 0.25 to 1, segment 0 gets RelDist 0.5 to 1 and segment
                        // 1 gets 0 to 1.
                        double t0 = (double)i / split.Count, t1 = (double)(i + 1) / split.Count;
                        double a0 = Math.Max(t0, p.Start), a1 = Math.Min(t1, p.End);
                        if (a1 <= a0 + 1e-12) continue;
                        var w0 = p.At(a0); var w1 = p.At(a1);
                        double r0 = (a0 - t0) / (t1 - t0), r1 = (a1 - t0) / (t1 - t0);
                        string[] axn = p.Axes == LoadAxes.Local ? new[] { "1", "2", "3" } : new[] { "X", "Y", "Z" };
                        var c0 = new[] { w0.X, w0.Y, w0.Z }; var c1 = new[] { w1.X, w1.Y, w1.Z };
                        // Each nonzero component gets its own row. Local patches use directions 1,
                        // 2 and 3, and global patches use X, Y and Z.
                        for (int d = 0; d < 3; d++)
                            if (c0[d] != 0 || c1[d] != 0)
                                fd.Add($"Frame={split[i]}   LoadPat={pn}   CoordSys={(p.Axes == LoadAxes.Local ? "Local" : "GLOBAL")}   Type=Force   Dir={axn[d]}" +
                                    $"   DistType=RelDist   RelDistA={F(r0)}   RelDistB={F(r1)}   FOverLA={F(c0[d])}   FOverLB={F(c1[d])}");
                    }
                }
                foreach (var pl in ml.Points)
                {
                    if (pl.IsZero) continue;
                    // The segment index is floor(position × n), clamped to the last segment. The
                    // remainder becomes the relative position within that segment. For example, a
                    // position of 1 with n=3 gives segment 2 at RelDist 1, and 0.5 with n=2 gives
                    // segment 1 at RelDist 0.
                    int idx = Math.Min(split.Count - 1, (int)Math.Floor(pl.Position * split.Count));
                    double pos = pl.Position * split.Count - idx;
                    string[] axn = pl.Axes == LoadAxes.Local ? new[] { "1", "2", "3" } : new[] { "X", "Y", "Z" };
                    var f0 = new[] { pl.Px, pl.Py, pl.Pz }; var m0 = new[] { pl.Mx, pl.My, pl.Mz };
                    for (int d = 0; d < 3; d++)
                    {
                        if (f0[d] != 0)
                            fp.Add($"Frame={split[idx]}   LoadPat={pn}   CoordSys={(pl.Axes == LoadAxes.Local ? "Local" : "GLOBAL")}   Type=Force   Dir={axn[d]}" +
                                $"   DistType=RelDist   RelDist={F(pos)}   Force={F(f0[d])}");
                        if (m0[d] != 0)
                            fp.Add($"Frame={split[idx]}   LoadPat={pn}   CoordSys={(pl.Axes == LoadAxes.Local ? "Local" : "GLOBAL")}   Type=Moment   Dir={axn[d]}" +
                                $"   DistType=RelDist   RelDist={F(pos)}   Moment={F(m0[d])}");
                    }
                }
            }
            foreach (var a in areas)
            {
                var al = a.LoadOf(lc.Id);
                // Global components are written as signed X, Y or Z loads, which Import adds back
                // with the same sign. Pressure goes out as local direction 3.
                if (al.Gx != 0) ad.Add($"Area={a.Id}   LoadPat={pn}   CoordSys=GLOBAL   Dir=X   UnifLoad={F(al.Gx)}");
                if (al.Gy != 0) ad.Add($"Area={a.Id}   LoadPat={pn}   CoordSys=GLOBAL   Dir=Y   UnifLoad={F(al.Gy)}");
                if (al.Gz != 0) ad.Add($"Area={a.Id}   LoadPat={pn}   CoordSys=GLOBAL   Dir=Z   UnifLoad={F(al.Gz)}");
                if (al.Pressure != 0) ad.Add($"Area={a.Id}   LoadPat={pn}   CoordSys=Local   Dir=3   UnifLoad={F(al.Pressure)}");
            }
        }
        if (jl.Count > 0) { Table("JOINT LOADS - FORCE"); foreach (var s in jl) Row(s); }
        if (fd.Count > 0) { Table("FRAME LOADS - DISTRIBUTED"); foreach (var s in fd) Row(s); }
        if (fp.Count > 0) { Table("FRAME LOADS - POINT"); foreach (var s in fp) Row(s); }
        if (ad.Count > 0) { Table("AREA LOADS - UNIFORM"); foreach (var s in ad) Row(s); }

        // Combinations (linear only – the model's own combinations).
        if (model.Combinations.Count > 0)
        {
            Table("COMBINATION DEFINITIONS");
            // Terms naming a missing or spectrum case are dropped. The first term written carries
            // ComboType and the design flags, and later rows carry only the case and factor. A
            // combination with no writable term produces no row at all.
            foreach (var c in model.Combinations)
            {
                bool first = true;
                foreach (var t in c.Terms)
                {
                    var lc = model.GetLoadCase(t.CaseId); if (lc == null || lc.Spectrum != SpectrumDirection.None) continue;
                    if (first)
                        Row($"ComboName={Name(c.Name)}   ComboType={Q("Linear Add")}   AutoDesign=No   CaseType={Q("Linear Static")}" +
                            $"   CaseName={Name(lc.Name)}   ScaleFactor={F(t.Factor)}   SteelDesign={(c.Type == CombinationType.Strength ? "Strength" : "None")}" +
                            $"   ConcDesign={(c.Type == CombinationType.Strength ? "Strength" : "None")}");
                    else
                        Row($"ComboName={Name(c.Name)}   CaseType={Q("Linear Static")}   CaseName={Name(lc.Name)}   ScaleFactor={F(t.Factor)}");
                    first = false;
                }
            }
        }

        sb.AppendLine();
        // Closes the file. Parse stops reading at this line.
        sb.AppendLine("END TABLE DATA");
        return sb.ToString();
    }

    /// <summary>
    /// Formats a restraint flag as the Yes/No text that Yes() reads back on import.
    /// </summary>
    private static string YN(bool b) => b ? "Yes" : "No";
}
