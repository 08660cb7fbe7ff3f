/*
 * Turns the text of a keyword-driven frame-analysis input file into objects of a DrawingModel, and
 * returns an ExchangeResult that counts what came in and collects skip notes and warnings. Import
 * first rebuilds the raw text into whole statements, then walks them once. Header commands set the
 * current block, the unit factors and the axis and plane flags; every other line goes to the
 * reader for that block. All parsing state lives in one Reader: maps from the file's joint,
 * member, plate and load numbers to model objects, plus pending materials and section factories.
 * Sections, plate materials and combination types are settled only in Finish, after the last
 * statement, and values are converted as they are read, so UNIT and SET lines govern only the
 * lines after them.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.IO;

/// <summary>The <c>.std</c> text input of STAAD.Pro: commands run by keyword, lines continue with a dash, semicolons end commands, and
/// <c>*</c> starts a comment.</summary>
public static class Staad
{
    /// <summary>
    /// Every number is parsed with the invariant culture, so a decimal point reads the same on any
    /// machine; commas are already treated as separators by Tokens.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Reads every statement once, top to bottom, into the given model and returns the tally.
    /// Throws FormatException before the model is touched when either required heading is absent;
    /// otherwise unreadable lines are reported through the result instead of failing.
    /// </summary>
    public static ExchangeResult Import(DrawingModel model, string text)
    {
        var result = new ExchangeResult { Program = "STAAD.Pro" };
        var lines = Statements(text);
        // Both headings only have to start some statement somewhere in the text; their order is
        // not checked here.
        if (!lines.Exists(s => Up(s).StartsWith("STAAD", StringComparison.Ordinal))
            || !lines.Exists(s => Up(s).StartsWith("JOINT COORD", StringComparison.Ordinal)))
            throw new FormatException("This is not a STAAD.Pro input file: it needs a STAAD command and JOINT COORDINATES (STAAD.Pro → File → Save, the .std file).");

        // File numbers become model ids only when the model reports itself empty and has no nodes;
        // otherwise joints go through GetOrCreateNode by position and members through AddLine.
        var r = new Reader { M = model, Res = result, KeepIds = ExchangeUtil.IsEmpty(model) && model.Nodes.Count == 0 };
        if (r.KeepIds)
        {
            // With file ids kept, the model's existing cases and combinations are cleared so the
            // file's own are the only ones; Finish adds one dead case back if the file defines
            // none.
            model.LoadCases.Clear();
            model.Combinations.Clear();
        }

        // The current block of the file: header lines set it and every other line goes to the
        // reader for it. An empty value means no block is open, and a data line then is only
        // reported as skipped.
        string section = "";
        for (int n = 0; n < lines.Count; n++)
        {
            string line = lines[n].Trim();
            if (line.Length == 0) continue;
            string up = Up(line);
            // Tokens keep the original case for names and titles; kw, the first upper-case word,
            // is only used to spot a numbered LOAD heading.
            var toks = Tokens(line);
            string kw = Head(up);

            // ---- the document sections ----
            if (up.StartsWith("STAAD", StringComparison.Ordinal))
            {
                // PLANE makes Joint restrain each joint read afterwards out of plane, and TRUSS
                // makes MemberIncidence create truss members; both flags are reset by each such
                // statement.
                r.Plane = up.Contains(" PLANE");
                r.Truss = up.Contains(" TRUSS");
                if (up.Contains(" FLOOR")) result.Warn("STAAD FLOOR (grid) structure: read as a space frame.");
                section = "";
            }
            else if (up.StartsWith("UNIT", StringComparison.Ordinal))
            {
                // The new factors apply only to lines read afterwards; values already read keep
                // the factors of their time.
                Units(r, toks);
            }
            else if (up.StartsWith("START JOB", StringComparison.Ordinal) || up.StartsWith("END JOB", StringComparison.Ordinal))
            {
                section = "SKIP";
            }
            else if (up.StartsWith("SET", StringComparison.Ordinal))
            {
                // Z UP makes P and Dof pass directions through unchanged; joints read before this
                // line keep the Y-up mapping.
                if (up.Contains("Z UP")) r.ZUp = true;
            }
            else if (up.StartsWith("JOINT COORD", StringComparison.Ordinal))
            {
                section = "JOINT";
                // The heading is still accepted, and its lines are then read as Cartesian x, y, z
                // values.
                if (up.Contains("CYL")) result.Warn("Cylindrical joint coordinates are not read.");
            }
            else if (up.StartsWith("MEMBER INCID", StringComparison.Ordinal))
            {
                section = "MEMBER";
            }
            else if (up.StartsWith("ELEMENT INCID", StringComparison.Ordinal))
            {
                // A SOLID incidence block is ignored line by line; any other ELEMENT INCIDENCES
                // block is read as plates.
                section = up.Contains("SOLID") ? "SKIP" : "PLATE";
                if (up.Contains("SOLID")) result.Skip("solid elements");
            }
            else if (up.StartsWith("START GROUP", StringComparison.Ordinal)) { section = "GROUP"; r.GroupKind = ""; }
            else if (up.StartsWith("END GROUP", StringComparison.Ordinal)) section = "";
            else if (up.StartsWith("DEFINE MATERIAL", StringComparison.Ordinal)) section = "MATDEF";
            else if (up.StartsWith("END DEFINE MATERIAL", StringComparison.Ordinal)) section = "";
            else if (up.StartsWith("ISOTROPIC", StringComparison.Ordinal))
            {
                // An ISOTROPIC line both opens the material block and makes its named material the
                // one the following E, DENSITY and similar lines change; without a name the
                // material is called MATERIAL.
                section = "MATDEF";
                r.MatDef = NewMaterial(r, toks.Count > 1 ? toks[1] : "MATERIAL");
            }
            else if (up.StartsWith("MEMBER PROP", StringComparison.Ordinal)) section = "PROP";
            else if (up.StartsWith("ELEMENT PROP", StringComparison.Ordinal)) section = "EPROP";
            else if (up.StartsWith("CONSTANT", StringComparison.Ordinal)) section = "CONST";
            else if (up.StartsWith("SUPPORT", StringComparison.Ordinal)) section = "SUPPORT";
            else if (up.StartsWith("MEMBER RELEASE", StringComparison.Ordinal)) section = "RELEASE";
            else if (up.StartsWith("MEMBER OFFSET", StringComparison.Ordinal)) section = "OFFSET";
            else if (up.StartsWith("MEMBER TRUSS", StringComparison.Ordinal)) { section = "TRUSS"; if (toks.Count > 2) MemberTruss(r, toks.GetRange(2, toks.Count - 2)); }
            else if (up.StartsWith("MEMBER TENSION", StringComparison.Ordinal)) { section = "TENSION"; if (toks.Count > 2) MemberTension(r, toks.GetRange(2, toks.Count - 2)); }
            else if (up.StartsWith("MEMBER CABLE", StringComparison.Ordinal) || up.StartsWith("MEMBER COMPRESSION", StringComparison.Ordinal))
            {
                // Cable members are read as a block of both truss and tension-only statements, so
                // the block becomes CABLE after the skip note; compression-only lines stay in SKIP
                // and those members remain ordinary.
                section = "SKIP";
                result.Skip(up.StartsWith("MEMBER CABLE") ? "cable members (read as tension-only truss members, no pretension)" : "compression-only members (read as normal members)");
                if (up.StartsWith("MEMBER CABLE")) section = "CABLE";
            }
            else if (up.StartsWith("LOAD COMB", StringComparison.Ordinal))
            {
                // NewCombination makes the combination current and clears the current case, so the
                // following number/factor lines are read by ComboLine.
                section = "COMB";
                NewCombination(r, toks);
            }
            else if (kw == "LOAD" && toks.Count > 1 && IsNum(toks[1]))
            {
                // A LOAD heading needs a number right after LOAD, which tells it apart from LOAD
                // LIST and LOAD GENERATION; NewCase makes that case current for every load block
                // that follows.
                section = "LOAD";
                NewCase(r, toks, line);
            }
            else if (up.StartsWith("LOAD LIST", StringComparison.Ordinal) || up.StartsWith("LOAD GENERATION", StringComparison.Ordinal))
            {
                // Lines after LOAD LIST or LOAD GENERATION are passed over until the next heading;
                // only the generation is reported.
                section = "SKIP";
                if (up.StartsWith("LOAD GENERATION")) result.Skip("moving-load generation");
            }
            else if (up.StartsWith("TITLE", StringComparison.Ordinal) && r.Case != null && section != "COMB")
                r.Case.Description = line.Substring(5).Trim();
            else if (up.StartsWith("LOADTYPE", StringComparison.Ordinal) && r.Case != null)
                r.Case.Type = CaseType(toks.Count > 1 ? string.Join(" ", toks.GetRange(1, toks.Count - 1)) : "", r.Case.Name);
            else if (up.StartsWith("SELFWEIGHT", StringComparison.Ordinal))
                SelfWeight(r, toks);
            else if (up.StartsWith("JOINT LOAD", StringComparison.Ordinal)) section = "JLOAD";
            else if (up.StartsWith("MEMBER LOAD", StringComparison.Ordinal)) section = "MLOAD";
            else if (up.StartsWith("ELEMENT LOAD", StringComparison.Ordinal)) section = "ELOAD";
            else if (up.StartsWith("FLOOR LOAD", StringComparison.Ordinal) || up.StartsWith("ONEWAY LOAD", StringComparison.Ordinal))
            {
                // The whole area-load block is ignored until the next heading and reported as
                // skipped.
                section = "SKIP";
                result.Skip("floor loads (use Loads → Area load)");
            }
            else if (up.StartsWith("TEMPERATURE LOAD", StringComparison.Ordinal) || up.StartsWith("SUPPORT DISPLACEMENT", StringComparison.Ordinal))
            {
                section = "SKIP";
                result.Skip(up.StartsWith("TEMPERATURE") ? "temperature loads" : "support displacements");
            }
            else if (up.StartsWith("WIND LOAD", StringComparison.Ordinal) || up.StartsWith("DEFINE WIND", StringComparison.Ordinal)
                     || up.StartsWith("DEFINE MOVING", StringComparison.Ordinal) || up.StartsWith("DEFINE UBC", StringComparison.Ordinal)
                     || up.StartsWith("DEFINE IBC", StringComparison.Ordinal) || up.StartsWith("DEFINE 1893", StringComparison.Ordinal)
                     || up.StartsWith("DEFINE REFERENCE", StringComparison.Ordinal) || up.StartsWith("SPECTRUM", StringComparison.Ordinal)
                     || up.StartsWith("DEFINE TIME", StringComparison.Ordinal))
            {
                // Every wind, seismic, moving-load and spectrum definition block is dropped as a
                // whole, so loads that depend on it are never built.
                section = "SKIP";
                result.Skip("generated loads (wind, seismic, moving, spectrum definitions)");
            }
            else if (up.StartsWith("REPEAT LOAD", StringComparison.Ordinal))
            {
                // The REPEAT LOAD lines are dropped; loads written under later JOINT LOAD or
                // MEMBER LOAD headings of the same case are still read.
                section = "SKIP";
                result.Skip("REPEAT LOAD (use a load combination)");
            }
            else if (up.StartsWith("PARAMETER", StringComparison.Ordinal)) section = "PARAM";
            else if (up.StartsWith("CHECK CODE", StringComparison.Ordinal) || up.StartsWith("SELECT", StringComparison.Ordinal))
            {
                // AnyCheck is set even when the list is empty, and Finish then clears Designed on
                // every member not listed. CHECK CODE lists start after two words and SELECT lists
                // after one; the clamped GetRange gives an empty list for a bare word.
                r.AnyCheck = true;
                MarkChecked(r, toks.GetRange(Math.Min(toks.Count, up.StartsWith("CHECK") ? 2 : 1), Math.Max(0, toks.Count - (up.StartsWith("CHECK") ? 2 : 1))));
            }
            else if (up.StartsWith("PERFORM", StringComparison.Ordinal) || up.StartsWith("PRINT", StringComparison.Ordinal)
                     || up.StartsWith("FINISH", StringComparison.Ordinal) || up.StartsWith("PDELTA", StringComparison.Ordinal)
                     || up.StartsWith("MODAL", StringComparison.Ordinal) || up.StartsWith("CUT OFF", StringComparison.Ordinal)
                     || up.StartsWith("INPUT", StringComparison.Ordinal) || up.StartsWith("PAGE", StringComparison.Ordinal)
                     || up.StartsWith("END", StringComparison.Ordinal) || up.StartsWith("SECTION", StringComparison.Ordinal)
                     || up.StartsWith("LOAD LIST", StringComparison.Ordinal) || up.StartsWith("ANALYSIS", StringComparison.Ordinal)
                     || up.StartsWith("JOB", StringComparison.Ordinal) || up.StartsWith("ENGINEER", StringComparison.Ordinal)
                     || up.StartsWith("DATE", StringComparison.Ordinal) || up.StartsWith("COMMENT", StringComparison.Ordinal)
                     || up.StartsWith("SAVE", StringComparison.Ordinal) || up.StartsWith("STEEL", StringComparison.Ordinal)
                     || up.StartsWith("TAKE OFF", StringComparison.Ordinal) || up.StartsWith("SET", StringComparison.Ordinal))
            {
                // Analysis and output commands close the current block; a P-Δ request only
                // produces a warning.
                if (up.StartsWith("PDELTA", StringComparison.Ordinal)) result.Warn("The STAAD file analyses with P-Δ: switch P-Δ on (Analysis tab) to do the same.");
                if (!up.StartsWith("SET", StringComparison.Ordinal)) section = "";
            }
            else
            {
                // Data lines: the current block decides which reader gets the tokens, and each
                // reader converts with the current Lk and Fk and looks file numbers up in the
                // Reader maps.
                switch (section)
                {
                    case "JOINT": Joint(r, toks); break;
                    case "MEMBER": MemberIncidence(r, toks); break;
                    case "PLATE": Plate(r, toks); break;
                    case "GROUP": GroupLine(r, toks); break;
                    case "MATDEF": MaterialLine(r, toks); break;
                    case "PROP": Property(r, toks); break;
                    case "EPROP": PlateProperty(r, toks); break;
                    case "CONST": Constant(r, toks); break;
                    case "SUPPORT": Support(r, toks); break;
                    case "RELEASE": Release(r, toks); break;
                    case "OFFSET": Offset(r, toks); break;
                    case "TRUSS": MemberTruss(r, toks); break;
                    case "TENSION": MemberTension(r, toks); break;
                    // A cable list makes each member both a truss member and tension-only; no
                    // pretension is read.
                    case "CABLE": MemberTruss(r, toks); MemberTension(r, toks); break;
                    case "JLOAD": JointLoad(r, toks); break;
                    case "MLOAD": MemberLoadLine(r, toks); break;
                    case "ELOAD": PlateLoad(r, toks); break;
                    case "COMB": ComboLine(r, toks); break;
                    case "PARAM": Parameter(r, toks); break;
                    case "LOAD":
                        // A loose line inside a load case, before any load block, serves as the
                        // case description unless TITLE or a long title already gave one.
                        if (r.Case != null && r.Case.Description == "") r.Case.Description = line;
                        break;
                    case "SKIP": break;
                    default: result.Skip("other STAAD commands"); break;
                }
            }
        }

        // Finish runs after the last statement because sections, plate thicknesses and design
        // flags depend on data that can appear anywhere in the file.
        Finish(r);
        return result;
    }

    // ------------------------------------------------------------------ reading commands
    /// <summary>The commands, joined at the dashes, split at the semicolons, comments gone.</summary>
    private static List<string> Statements(string text)
    {
        // Builds one entry per command. A line ending in a space and a dash, or a lone dash, is
        // held in pending without its dash and joined to the next line, and a comment line in
        // between is dropped without ending the join. Example: "MEMBER LOAD -" then "1 UNI GY -5"
        // gives "MEMBER LOAD  1 UNI GY -5", whose double space Up and Tokens both absorb.
        var result = new List<string>();
        string pending = "";
        foreach (string raw in text.Replace("\r", "").Split('\n'))
        {
            string line = raw.TrimEnd();
            string t = line.TrimStart();
            // Only a star at the start of the trimmed line marks a comment; a star later in a line
            // stays part of the text.
            if (t.StartsWith("*", StringComparison.Ordinal)) continue;
            // A trailing negative number such as "FX -5" does not continue the line, since the
            // dash must follow a space or stand alone.
            if (t.EndsWith(" -", StringComparison.Ordinal) || t == "-")
            {
                pending += t.Substring(0, t.Length - 1) + " ";
                continue;
            }
            line = pending + t;
            pending = "";
            // Semicolons are split after joining, so several commands may share one physical line
            // and one continued command may hold several.
            foreach (string statement in line.Split(';'))
                if (statement.Trim().Length > 0) result.Add(statement.Trim());
        }
        // An unfinished continuation at the end of the text is still kept as a last statement.
        if (pending.Trim().Length > 0) result.Add(pending.Trim());
        return result;
    }

    /// <summary>
    /// Upper-case, trimmed, with every run of white space reduced to one space, so header tests
    /// such as "JOINT COORD" match however the words are spaced.
    /// </summary>
    private static string Up(string s) => Regex.Replace(s.Trim().ToUpperInvariant(), @"\s+", " ");
    /// <summary>
    /// Commas count as blanks, so "1,2,3" and "1 2 3" give the same tokens; empty entries are
    /// removed.
    /// </summary>
    private static List<string> Tokens(string s) => new(s.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries));
    /// <summary>
    /// First word of an already upper-cased line, or the whole line when it has no space.
    /// </summary>
    private static string Head(string u)
    {
        int i = u.IndexOf(' ');
        return i < 0 ? u : u.Substring(0, i);
    }
    private static bool IsNum(string s) => double.TryParse(s, NumberStyles.Float, Inv, out _);
    /// <summary>
    /// Num returns 0 for text that is not a number, so an absent or wrong value reads as zero
    /// instead of failing; callers that must tell the two apart test IsNum first.
    /// </summary>
    private static double Num(string s) => double.TryParse(s, NumberStyles.Float, Inv, out var d) ? d : 0;

    /// <summary>A spec matches a word exactly or by their first four letters.</summary>
    private static bool Is(string token, params string[] words)
    {
        // Example: "THICK" matches "THICKNESS" because both start with "THIC"; "TH" matches only
        // the word TH itself, and any two words of four or more letters sharing their first four
        // letters match whatever follows.
        string t = token.ToUpperInvariant();
        foreach (string w in words)
            if (t == w || (w.Length >= 4 && t.Length >= 4 && w.StartsWith(t.Substring(0, 4), StringComparison.Ordinal) && t.StartsWith(w.Substring(0, 4), StringComparison.Ordinal))) return true;
        return false;
    }

    // ------------------------------------------------------------------ UNIT, SET
    private static void Units(Reader r, List<string> tk)
    {
        // Each recognised word sets Lk, metres per file length unit, or Fk, kilonewtons per file
        // force unit; unknown words are ignored and a line naming only one kind keeps the other
        // factor. Example: UNIT FEET KIP gives Lk 0.3048 and Fk 4.4482216, so a later member load
        // of 1 kip/ft becomes 4.4482216 / 0.3048 ≈ 14.59 kN/m.
        for (int i = 1; i < tk.Count; i++)
        {
            switch (tk[i].ToUpperInvariant())
            {
                // length
                case "METER": case "METERS": case "METRE": case "M": r.Lk = 1; break;
                case "MMS": case "MM": case "MILLIMETER": case "MILLIMETERS": r.Lk = 0.001; break;
                case "CM": case "CMS": case "CENTIMETER": case "CENTIMETERS": r.Lk = 0.01; break;
                case "KM": r.Lk = 1000; break;
                case "DM": case "DME": r.Lk = 0.1; break;
                case "FEET": case "FOOT": case "FT": r.Lk = 0.3048; break;
                case "INCHES": case "INCH": case "IN": r.Lk = 0.0254; break;
                // force
                case "KN": case "KNS": r.Fk = 1; break;
                case "MN": case "MNS": r.Fk = 1000; break;
                case "NEWTON": case "NEWTONS": case "N": case "NEW": r.Fk = 0.001; break;
                case "KIP": case "KIPS": r.Fk = 4.4482216; break;
                case "POUND": case "POUNDS": case "LB": case "LBS": r.Fk = 0.0044482216; break;
                case "KG": case "KGS": case "KILOGRAM": r.Fk = 0.00980665; break;
                case "MTON": case "MTONS": case "TON": case "TONS": case "MT": r.Fk = 9.80665; break;
                case "DAN": r.Fk = 0.01; break;
            }
        }
    }

    // ------------------------------------------------------------------ geometry
    /// <summary>A STAAD point x, y, z stays as it is with Z up, and becomes x, −z, y with Y up (the default).</summary>
    private static Point3D P(Reader r, double x, double y, double z)
        => r.ZUp ? new Point3D(x, y, z) : new Point3D(x, -z, y);

    /// <summary>The six STAAD directions, 0 Fx … 5 Mz, in Frame3D's order.</summary>
    private static int Dof(Reader r, int staad)
    {
        // With Z up the file's directions already match the model. Otherwise index 1 swaps with 2
        // and 4 with 5, so the file's Fy or My lands on the model's vertical; only the index moves
        // and no sign changes, which suits the fixity flags and spring stiffnesses it is used for.
        if (r.ZUp) return staad;
        int[] map = { 0, 2, 1, 3, 5, 4 };
        return map[staad];
    }

    /// <summary>
    /// Maps a direction word to 0–5 in the file's own order; any other word gives −1, which callers
    /// use to pass over tokens such as BUT.
    /// </summary>
    private static int DofOf(string t) => t.ToUpperInvariant() switch { "FX" => 0, "FY" => 1, "FZ" => 2, "MX" => 3, "MY" => 4, "MZ" => 5, _ => -1 };

    // ------------------------------------------------------------------ lists
    /// <summary>A member, joint or element list: numbers, ranges (TO, BY) and groups (_name or GROUP name).</summary>
    private static List<int> List(Reader r, List<string> tk, ref int i, IEnumerable<int> all)
    {
        // Reads tokens from i onward and leaves i on the first token it cannot use, where callers
        // expect the keyword after the list, such as FIXED or UNI. Entity words are passed over,
        // ALL (and BEAM as the last token) adds every id in all, and _name adds the members of a
        // group read earlier. Duplicates are kept, and ids are not checked here; callers skip
        // those they cannot find.
        var result = new List<int>();
        while (i < tk.Count)
        {
            string t = tk[i].ToUpperInvariant();
            if (t == "MEMB" || t == "MEMBER" || t == "JOINT" || t == "JOI" || t == "ELEM" || t == "ELEMENT" || t == "PLA" || t == "PLATE") { i++; continue; }
            if (t == "ALL" || (t == "BEAM" && i == tk.Count - 1)) { result.AddRange(all); i++; continue; }
            if (t.StartsWith("_", StringComparison.Ordinal))
            {
                if (r.Groups.TryGetValue(t.Substring(1), out var g)) result.AddRange(g);
                else r.Res.Warn("Group " + t + " is not defined.");
                i++; continue;
            }
            // TO needs a number before and after it; the start is the last id already listed, so
            // it is not added twice. Example: "1 TO 7 BY 2" gives 1, then a = 1, b = 7, by = 2 and
            // adds 3, 5 and 7; a BY of 0 or less counts as 1.
            if (t == "TO" && result.Count > 0 && i + 1 < tk.Count && IsNum(tk[i + 1]))
            {
                int a = result[result.Count - 1], b = (int)Num(tk[i + 1]), by = 1;
                i += 2;
                if (i + 1 < tk.Count && tk[i].ToUpperInvariant() == "BY" && IsNum(tk[i + 1]))
                {
                    by = Math.Max(1, (int)Num(tk[i + 1]));
                    i += 2;
                }
                // A range no longer than the model is listed number by number; a longer one lists the ids the model has in it.
                long steps = ((long)b - a) / by;
                // A range with more steps than known ids is filtered from the known ids instead,
                // so a huge upper bound does not build a huge list, and the long counter keeps a
                // bound near int.MaxValue from wrapping. A reversed range such as 9 TO 3 adds
                // nothing on either path.
                if (steps <= all.Count())
                {
                    for (long m = (long)a + by; m <= b; m += by) result.Add((int)m);
                }
                else
                {
                    var inRange = new List<int>();
                    foreach (int m in all)
                        if (m > a && m <= b && ((long)m - a) % by == 0) inRange.Add(m);
                    inRange.Sort();
                    result.AddRange(inRange);
                }
                continue;
            }
            // Only whole numbers are taken; a token such as 2.5 or any keyword ends the list.
            if (double.TryParse(t, NumberStyles.Integer, Inv, out double v)) { result.Add((int)v); i++; continue; }
            break;
        }
        return result;
    }

    // ------------------------------------------------------------------ joints and members
    private static void Joint(Reader r, List<string> tk)
    {
        // Needs a number and at least two coordinates; an absent or non-numeric z reads as 0.
        // Lines starting with REPEAT are reported and dropped, so joints they would generate never
        // exist and members using them are later skipped.
        if (tk.Count < 3 || !IsNum(tk[0]))
        {
            if (tk.Count > 0 && Is(tk[0], "REPEAT")) r.Res.Skip("REPEAT / REPEAT ALL joint generation");
            return;
        }
        int id = (int)Num(tk[0]);
        // Coordinates are scaled to metres before P maps the axes. Example with UNIT MMS and Y up:
        // "5 1000 3000 500" becomes the point (1, −0.5, 3).
        double x = Num(tk[1]) * r.Lk, y = Num(tk[2]) * r.Lk, z = tk.Count > 3 && IsNum(tk[3]) ? Num(tk[3]) * r.Lk : 0;
        var p = P(r, x, y, z);
        Node node;
        // With file ids kept, a new number becomes a node with exactly that id even when another
        // joint sits at the same place; a repeated number, or an import into a non-empty model,
        // goes through GetOrCreateNode, and the tally rises only when the node list grew.
        if (r.KeepIds && !r.Joints.ContainsKey(id) && r.M.NodeById(id) == null)
        {
            node = r.M.NewNode(id, p);
            r.M.NodeList.Add(node);
            r.Res.Nodes++;
        }
        else
        {
            int before = r.M.Nodes.Count;
            node = r.M.GetOrCreateNode(p, r.M.GeometryTolerance);
            if (r.M.Nodes.Count > before) r.Res.Nodes++;
        }
        if (r.Plane)
        {
            // PLANE: the frame is the XZ plane and every joint is held against Y, RX and RZ, as STAAD does.
            node.Fix[1] = node.Fix[3] = node.Fix[5] = true;
        }
        // A later line with the same number replaces the mapping, so members and loads read after
        // it use the newer node.
        r.Joints[id] = node;
        // Eight or more tokens with a fifth number is the generation form; only its first joint
        // has been read.
        if (tk.Count > 7 && IsNum(tk[4])) r.Res.Skip("joint generation (id x y z id x y z n)");
    }

    /// <summary>
    /// Joins two earlier joints by their file numbers. The line is rejected when either joint is
    /// unknown or both numbers lead to one node, which also happens when GetOrCreateNode merged two
    /// coincident joints.
    /// </summary>
    private static void MemberIncidence(Reader r, List<string> tk)
    {
        if (tk.Count < 3 || !IsNum(tk[0])) return;
        int id = (int)Num(tk[0]), a = (int)Num(tk[1]), b = (int)Num(tk[2]);
        if (!r.Joints.TryGetValue(a, out var n1) || !r.Joints.TryGetValue(b, out var n2) || ReferenceEquals(n1, n2))
        {
            r.Res.Skip("members with missing joints");
            return;
        }
        LineElement line;
        // With kept ids a repeated member number takes the AddLine path, and the map then points
        // at the newer member; the tally counts every accepted line.
        if (r.KeepIds && !r.Members.ContainsKey(id))
        {
            line = new LineElement(n1, n2) { Id = id, Cursor = r.M.CursorRef };
            r.M.EntityList.Add(line);
        }
        else line = r.M.AddLine(n1, n2);
        // The TRUSS flag acts at creation; MEMBER TRUSS blocks can change the kind later.
        if (r.Truss) line.Kind = LineElementKind.Truss;
        r.Members[id] = line;
        r.Res.Members++;
        // A fourth number marks the generation form; only the member written out was created.
        if (tk.Count > 3 && IsNum(tk[3])) r.Res.Skip("member generation (id a b id2 inc incJ)");
    }

    private static void Plate(Reader r, List<string> tk)
    {
        // Takes up to four joint numbers after the element number, drops unknown and repeated
        // ones, and needs three distinct nodes left. Example: "7 1 2 3 3" keeps 1, 2 and 3 and
        // makes a triangle. Thickness and material are set in Finish.
        if (tk.Count < 4 || !IsNum(tk[0])) return;
        var nodes = new List<Node>();
        for (int i = 1; i < tk.Count && i <= 4; i++)
        {
            if (IsNum(tk[i]) && r.Joints.TryGetValue((int)Num(tk[i]), out var n) && !nodes.Contains(n)) nodes.Add(n);
        }
        if (nodes.Count < 3)
        {
            r.Res.Skip("plates with fewer than 3 joints");
            return;
        }
        var area = r.M.AddArea(nodes);
        r.Plates[(int)Num(tk[0])] = area;
        r.Res.Areas++;
    }

    // ------------------------------------------------------------------ groups and materials
    private static void GroupLine(Reader r, List<string> tk)
    {
        // Only lines whose first token starts with an underscore define a group; the name is
        // stored without it and compared without case. A repeated name appends to the same list,
        // and a member already in a group keeps its first group name.
        if (tk.Count == 0) return;
        string name = tk[0];
        if (!name.StartsWith("_", StringComparison.Ordinal))
        {
            // A JOINT or ELEMENT line makes the following groups joint or element groups; any
            // other such line returns to member groups.
            string head = name.ToUpperInvariant();
            r.GroupKind = head.StartsWith("JOI", StringComparison.Ordinal) ? "JOINT" : head.StartsWith("ELEM", StringComparison.Ordinal) ? "ELEMENT" : "";
            return;
        }
        int i = 1;
        // Ids are read against the numbers of the current group kind, members unless a JOINT or
        // ELEMENT line came first, so ALL in a group line means every one read so far.
        IEnumerable<int> all = r.GroupKind == "JOINT" ? (IEnumerable<int>)r.Joints.Keys : r.GroupKind == "ELEMENT" ? r.Plates.Keys : r.Members.Keys;
        var members = List(r, tk, ref i, all);
        if (!r.Groups.TryGetValue(name.Substring(1), out var list)) r.Groups[name.Substring(1)] = list = new List<int>();
        list.AddRange(members);
        if (r.GroupKind == "")
            foreach (int id in members)
                if (r.Members.TryGetValue(id, out var m) && m.Group.Length == 0) m.Group = name.Substring(1);
    }

    /// <summary>
    /// Returns the material already made under this name, compared without case, so repeated
    /// references share one object. A new one gets its type from Guess, the next free material id
    /// and the built-in values; file values read later overwrite them.
    /// </summary>
    private static Material NewMaterial(Reader r, string name)
    {
        if (r.Mats.TryGetValue(name, out var m)) return m;
        m = Material.Create(Guess(name));
        m.Id = ExchangeUtil.NextMaterialId(r.M);
        m.Name = name;
        BuiltIn(m);
        r.M.Materials.Add(m);
        r.Mats[name] = m;
        r.Res.Materials++;
        return m;
    }

    /// <summary>The material type from its name: concrete, aluminum, wood or timber, anything else is steel.</summary>
    private static MaterialType Guess(string name)
    {
        // Tests run in order, so a name containing both CONCRETE and ALUM counts as concrete;
        // names such as "STEEL-S355" or "MAT1" both become steel.
        string n = name.ToUpperInvariant();
        if (n.Contains("CONCRETE")) return MaterialType.Concrete;
        if (n.Contains("ALUM")) return MaterialType.Aluminum;
        if (n.Contains("WOOD") || n.Contains("TIMBER")) return MaterialType.Timber;
        return MaterialType.Steel;
    }

    /// <summary>The built-in properties of concrete, aluminum and steel, in kN and m.</summary>
    private static void BuiltIn(Material m)
    {
        // Gives every new material complete values before any E, DENSITY or STRENGTH line arrives,
        // so a material named only in CONSTANTS is still usable. Any type other than concrete and
        // aluminum takes the default values, and strengths there are set only when the object is a
        // SteelMaterial.
        switch (m.Type)
        {
            case MaterialType.Concrete:
                m.E = 21_718_500; m.Nu = 0.17; m.UnitWeight = 23.5616; m.Alpha = 1.0e-5;
                ((ConcreteMaterial)m).Fc28 = 27.6; ((ConcreteMaterial)m).FyRebar = 420;
                break;
            case MaterialType.Aluminum:
                m.E = 68_947_600; m.Nu = 0.33; m.UnitWeight = 26.6018; m.Alpha = 2.3e-5;
                break;
            default:
                m.E = 205_000_000; m.Nu = 0.30; m.UnitWeight = 76.8195; m.Alpha = 1.2e-5;
                if (m is SteelMaterial s) { s.Fy = 250; s.Fu = 400; }
                break;
        }
    }

    /// <summary>
    /// Each line inside a material block changes the current material, r.MatDef; lines before any
    /// ISOTROPIC line are ignored. Values are converted with the factors in force at that line.
    /// </summary>
    private static void MaterialLine(Reader r, List<string> tk)
    {
        if (tk.Count == 0) return;
        string kw = tk[0].ToUpperInvariant();
        if (kw == "ISOTROPIC")
        {
            r.MatDef = NewMaterial(r, tk.Count > 1 ? tk[1] : "MATERIAL");
            return;
        }
        var m = r.MatDef;
        if (m == null) return;
        double v = tk.Count > 1 ? Num(tk[1]) : 0;
        // stress turns file force per area into kN/m². Example: UNIT KIP INCH and "E 29000" give
        // 29000 × 4.4482216 / 0.0254² ≈ 1.9995e8 kN/m².
        double stress = r.Fk / (r.Lk * r.Lk);
        switch (kw)
        {
            case "E": m.E = v * stress; break;
            case "POISSON": m.Nu = v; break;
            // Density is force per volume, hence Lk cubed, and the result is kN/m³.
            case "DENSITY": m.UnitWeight = v * r.Fk / (r.Lk * r.Lk * r.Lk); break;
            case "ALPHA": m.Alpha = v; break;
            // A TYPE that differs from the guessed one replaces the object: the converted material
            // takes the old slot in the model list, the name map and MatDef, so later lines and
            // CONSTANTS references reach the new object.
            case "TYPE":
                if (tk.Count > 1)
                {
                    var t = Guess(tk[1]);
                    if (t != m.Type)
                    {
                        var converted = m.ConvertTo(t);
                        int at = r.M.Materials.IndexOf(m);
                        if (at >= 0) r.M.Materials[at] = converted;
                        r.Mats[m.Name] = converted;
                        r.MatDef = converted;
                        m = converted;
                    }
                }
                break;
            case "STRENGTH":
                // STRENGTH is scanned token by token and each recognised key takes the token after
                // it; values in between never match a key. Dividing kN/m² by 1000 gives MPa, so FY
                // 50 under KIP INCH gives about 344.7 MPa.
                for (int i = 1; i + 1 < tk.Count; i++)
                {
                    // Design strengths are kept in MPa.
                    string kind = tk[i].ToUpperInvariant();
                    double pa = Num(tk[i + 1]) * stress / 1000.0;
                    if (kind == "FY" && m is SteelMaterial s) s.Fy = pa;
                    else if (kind == "FU" && m is SteelMaterial s2) s2.Fu = pa;
                    else if ((kind == "FCU" || kind == "FC") && m is ConcreteMaterial c) c.Fc28 = pa;
                }
                break;
        }
    }

    private static void Constant(Reader r, List<string> tk)
    {
        // CONSTANTS lines need a keyword and a value. MATERIAL records the material name for each
        // listed member, creating the material from its name when no material block made it;
        // Finish turns the name into each member's section material.
        if (tk.Count < 2) return;
        string kw = tk[0].ToUpperInvariant();
        if (kw.StartsWith("MATERIAL", StringComparison.Ordinal) || kw == "MATE")
        {
            string name = tk[1];
            var m = NewMaterial(r, name);
            int i = 2;
            foreach (int id in List(r, tk, ref i, r.Members.Keys)) r.MemberMat[id] = m.Name;
        }
        else if (kw == "BETA")
        {
            // BETA angles are stored in degrees as read; a later BETA line for the same member
            // overwrites the earlier one.
            double angle = Num(tk[1]);
            int i = 2;
            foreach (int id in List(r, tk, ref i, r.Members.Keys))
                if (r.Members.TryGetValue(id, out var m)) m.BetaDeg = angle;
        }
        else if (kw == "E" || kw == "DENSITY" || kw == "POISSON" || kw == "ALPHA" || kw == "G")
        {
            // A bare value: it changes the material of the members that come next.
            double value = Num(tk[1]);
            // A material name in place of the number gives that material's value of the property.
            Material? source = null;
            if (!IsNum(tk[1]) && !r.Mats.TryGetValue(tk[1], out source)) { source = Material.Create(Guess(tk[1])); BuiltIn(source); }
            int i = 2;
            var ids = List(r, tk, ref i, r.Members.Keys);
            // All bare constants share one material, and a member already given another material
            // by name keeps it, so an explicit MATERIAL line wins whichever order the two come in.
            string matName = "STAAD constants";
            var m = NewMaterial(r, matName);
            double stress = r.Fk / (r.Lk * r.Lk);
            // E and DENSITY are converted with the current factors; POISSON and ALPHA are taken as
            // read.
            if (kw == "E") m.E = source?.E ?? value * stress;
            else if (kw == "DENSITY") m.UnitWeight = source?.UnitWeight ?? value * r.Fk / (r.Lk * r.Lk * r.Lk);
            else if (kw == "POISSON") m.Nu = source?.Nu ?? value;
            else if (kw == "ALPHA") m.Alpha = source?.Alpha ?? value;
            foreach (int id in ids) if (!r.MemberMat.ContainsKey(id) || r.MemberMat[id] == matName) r.MemberMat[id] = matName;
        }
        else r.Res.Skip("other CONSTANTS");
    }

    // ------------------------------------------------------------------ member properties
    /// <summary>One <c>MEMBER PROPERTIES</c> line: <c>PRISMATIC</c> / <c>PRI</c> dimensions in the current units, a
    /// <c>TABLE ST</c> library section, or a <c>TAPERED</c> plate girder in the current units.</summary>
    private static void Property(Reader r, List<string> tk)
    {
        // Reads the member list, then one of three property forms; any other word is reported and
        // those members get nothing. No section is built here: each form yields a key, a display
        // name and a factory taking a material id, and Finish calls the factory once per key and
        // material.
        int i = 0;
        var ids = List(r, tk, ref i, r.Members.Keys);
        if (ids.Count == 0 || i >= tk.Count) return;
        string kw = tk[i].ToUpperInvariant();
        double lk = r.Lk;

        // The section name is the same for every member that shares it.
        string key, name;
        Func<int, Section> make;
        if (kw == "TABLE" || kw == "TAB")
        {
            // A TABLE line without a table word assumes ST; other table types are read as the
            // single section they name.
            string table = i + 1 < tk.Count ? tk[i + 1].ToUpperInvariant() : "ST";
            string size = i + 2 < tk.Count ? tk[i + 2] : "";
            if (table != "ST") r.Res.Warn($"TABLE {table} {size}: only single sections (ST) are read – it came in as the single section.");
            // The size is tried as written and then with spaces around each X, so "W12X26" is also
            // looked up as "W12 X 26".
            var found = ExchangeUtil.Library(size) ?? ExchangeUtil.Library(Regex.Replace(size, "X", " X ", RegexOptions.IgnoreCase));
            if (found == null)
            {
                // An unknown size leaves the members without a property, so Finish also warns
                // about each of them.
                r.Res.Warn("Section " + size + " is not in the library: those members have no section.");
                r.Res.Skip("sections not in the library");
                return;
            }
            key = "TAB " + found.Name;
            name = found.Name;
            make = matId => found.ToSection(0, matId);
        }
        else if (kw.StartsWith("PRI", StringComparison.Ordinal))
        {
            var v = new Dictionary<string, double>();
            // Values come as name/value pairs after the PRIS word; a trailing name without a value
            // is ignored and a repeated name keeps its last value.
            for (int p = i + 1; p + 1 < tk.Count; p += 2) v[tk[p].ToUpperInvariant()] = Num(tk[p + 1]);
            // The key holds the raw words and the length factor, so the same words under another
            // UNIT give a separate section.
            key = "PRIS " + string.Join(" ", tk.GetRange(i + 1, tk.Count - i - 1)) + "@" + lk.ToString(Inv);
            v.TryGetValue("YD", out double yd);
            v.TryGetValue("ZD", out double zd);
            // YD with ZD makes a rectangle of depth YD and width ZD, YD alone a circle of that
            // diameter, and without YD the area and inertias are set directly. Example: UNIT METER
            // and "PRIS YD 0.5 ZD 0.3" give H 0.5 m, B 0.3 m and the name "Rect 500x300".
            if (yd > 0 && zd > 0)
            {
                name = $"Rect {yd * lk * 1000:0}x{zd * lk * 1000:0}";
                make = matId => { var s = new RectangleSection { MaterialId = matId }; s.ApplyTypicalDimensions(); s.H = yd * lk; s.B = zd * lk; return s; };
            }
            else if (yd > 0)
            {
                name = $"Round {yd * lk * 1000:0}";
                make = matId => { var s = new CircleSection { MaterialId = matId }; s.ApplyTypicalDimensions(); s.D = yd * lk; return s; };
            }
            else
            {
                v.TryGetValue("AX", out double a);
                v.TryGetValue("IX", out double ix);
                v.TryGetValue("IY", out double iy);
                v.TryGetValue("IZ", out double iz);
                // Areas scale by Lk squared and inertias by Lk to the fourth; IZ fills GeneralIx,
                // IY GeneralIy and IX GeneralJ, and a zero or absent value keeps what
                // ApplyTypicalDimensions set.
                double k4 = Math.Pow(lk, 4);
                name = $"PRIS A {a * lk * lk:0.####}";
                make = matId => { var s = new GeneralSection { MaterialId = matId }; s.ApplyTypicalDimensions(); if (a > 0) s.GeneralA = a * lk * lk; if (iz > 0) s.GeneralIx = iz * k4; if (iy > 0) s.GeneralIy = iy * k4; if (ix > 0) s.GeneralJ = ix * k4; return s; };
            }
        }
        else if (kw.StartsWith("TAP", StringComparison.Ordinal))
        {
            // TAPERED: the depth at the start, the web thickness, the depth at the end, then the top flange width and
            // thickness, and the bottom flange when it differs from the top. Equal end depths make a plain plate girder.
            var parts = new List<double>();
            // Numbers are collected up to the first word and converted to metres at once.
            for (int p = i + 1; p < tk.Count && IsNum(tk[p]); p++) parts.Add(Num(tk[p]) * lk);
            if (parts.Count < 5)
            {
                r.Res.Skip("tapered properties with fewer than 5 values");
                return;
            }
            // A zero third value means the end depth equals the start depth.
            double d1 = parts[0], tw = parts[1], d2 = parts.Count > 2 && parts[2] > 0 ? parts[2] : parts[0], b = parts[3], tf = parts[4];
            // && binds before ||, so the warning shows when a sixth value differs from the top
            // width or a seventh from the top flange thickness.
            if (parts.Count > 5 && Math.Abs(parts[5] - b) > 1e-9 || parts.Count > 6 && Math.Abs(parts[6] - tf) > 1e-9)
                r.Res.Warn("Tapered members with different top and bottom flanges come in with the top flange on both sides.");
            key = $"TAP {d1:R} {tw:R} {d2:R} {b:R} {tf:R}";
            // Example: 600 8 400 200 12 under UNIT MMS give d1 0.6, tw 0.008, d2 0.4, b 0.2, tf
            // 0.012 and the name "TP 600-400x8 - 200x12"; equal depths give a "BU" name instead.
            name = Math.Abs(d1 - d2) < 1e-9 ? PlateName(d1, tw, b, tf) : $"TP {d1 * 1000:0}-{d2 * 1000:0}x{tw * 1000:0} - {b * 1000:0}x{tf * 1000:0}";
            // The tapered section keeps the two end shapes: each of them is built into the drawing as a plain I section.
            Func<int, Section> taper = matId =>
            {
                // PlateSection adds each end shape to the model at once with its own id; Finish
                // keeps a returned section already in the list as it is and only adds a new
                // TaperedSection.
                var one = PlateSection(r, d1, tw, b, tf, matId);
                if (Math.Abs(d1 - d2) < 1e-9) return one;
                var two = PlateSection(r, d2, tw, b, tf, matId);
                return new TaperedSection { MaterialId = matId, TaperStartId = one.Id, TaperEndId = two.Id };
            };
            make = taper;
        }
        else { r.Res.Skip("member properties " + kw); return; }

        // A later line with the same key replaces the factory and name; members point at keys, so
        // every member sharing a key gets the final definition.
        r.PropMaker[key] = make;
        r.PropName[key] = name;
        foreach (int id in ids) r.MemberProp[id] = key;
    }

    /// <summary>
    /// Sizes are written in millimetres rounded to whole numbers, and PlateSection finds sections
    /// by this name, so two girders that round to the same millimetres share one section.
    /// </summary>
    private static string PlateName(double d, double tw, double b, double tf)
        => $"BU {d * 1000:0}x{tw * 1000:0} - {b * 1000:0}x{tf * 1000:0}";

    /// <summary>A flange plate girder: two tip flanges of <paramref name="b"/> × <paramref name="tf"/> and one web of depth
    /// <paramref name="d"/> × <paramref name="tw"/> between them.</summary>
    private static Section PlateSection(Reader r, double d, double tw, double b, double tf, int matId)
    {
        string name = PlateName(d, tw, b, tf);
        var existing = r.M.Sections.Find(x => x.Name == name && x.MaterialId == matId && !x.IsTapered);
        if (existing != null) return existing;
        existing = new IShapeSection { Id = ExchangeUtil.NextSectionId(r.M), Name = name, MaterialId = matId, H = d, Tw = tw, B = b, Tf = tf, IsWelded = true };
        r.M.Sections.Add(existing);
        r.Res.Sections++;
        return existing;
    }

    /// <summary>
    /// Only a THICKNESS value is read, scaled to metres; other element property words are ignored.
    /// The value waits in PlateThick until Finish, and a zero or absent value leaves the plate's
    /// own thickness.
    /// </summary>
    private static void PlateProperty(Reader r, List<string> tk)
    {
        int i = 0;
        var ids = List(r, tk, ref i, r.Plates.Keys);
        if (i < tk.Count && Is(tk[i], "THICKNESS", "TH"))
        {
            double t = i + 1 < tk.Count ? Num(tk[i + 1]) * r.Lk : 0;
            foreach (int id in ids) r.PlateThick[id] = t;
        }
    }

    // ------------------------------------------------------------------ supports, releases, offsets
    private static void Support(Reader r, List<string> tk)
    {
        // Reads the joint list and a spec word. PIN restrains the three translations only; FIXED
        // restrains all six, then frees each named direction, and a K name with a value frees that
        // direction and stores its spring. Words such as BUT match nothing and are passed over.
        int i = 0;
        var ids = List(r, tk, ref i, r.Joints.Keys);
        if (ids.Count == 0 || i >= tk.Count) return;
        var fixity = new bool[6];
        var kv = new double[6];
        string spec = tk[i].ToUpperInvariant();
        if (spec.StartsWith("PIN", StringComparison.Ordinal))
        {
            fixity[0] = fixity[1] = fixity[2] = true;
        }
        else if (spec.StartsWith("FIX", StringComparison.Ordinal))
        {
            for (int k = 0; k < 6; k++) fixity[k] = true;
            for (int t = i + 1; t < tk.Count; t++)
            {
                string d = tk[t].ToUpperInvariant();
                int dof = DofOf(d);
                if (dof >= 0) { fixity[dof] = false; continue; }
                if (d.Length == 3 && d[0] == 'K' && DofOf(d.Substring(1)) >= 0 && t + 1 < tk.Count)
                {
                    int dof2 = DofOf(d.Substring(1));
                    fixity[dof2] = false;
                    // Translational springs convert to kN/m with Fk / Lk, rotational ones with Fk
                    // × Lk. Example: UNIT KIP FEET and "KFY 100" give 100 × 4.4482216 / 0.3048 ≈
                    // 1459.4 kN/m, stored under model Z when Y is up.
                    kv[dof2] = Num(tk[t + 1]) * (dof2 < 3 ? r.Fk / r.Lk : r.Fk * r.Lk);
                    t++;
                }
            }
        }
        else
        {
            if (spec.StartsWith("ENF", StringComparison.Ordinal)) r.Res.Skip("enforced supports");
            else r.Res.Skip("supports " + spec);
            return;
        }
        // Each listed joint takes the flags through Dof; a restrained flag is set and a free one
        // cleared, so a later SUPPORT line for the same joint overrides the earlier one. The tally
        // counts joints, not lines.
        foreach (int id in ids)
        {
            if (!r.Joints.TryGetValue(id, out var node)) continue;
            for (int k = 0; k < 6; k++)
            {
                int dof = Dof(r, k);
                if (fixity[k])
                    node.Fix[dof] = true;
                else if (!r.Plane || (dof != 1 && dof != 3 && dof != 5))
                    node.Fix[dof] = false;     // a free direction is released, except the out-of-plane ones of a PLANE frame
                // A zero stiffness leaves any spring already stored.
                if (kv[k] > 0) node.Spring[dof] = kv[k];
            }
            r.Res.Supports++;
        }
    }

    private static void Release(Reader r, List<string> tk)
    {
        // The word after the list picks the end by its prefix, START, END or BOTH; any other word
        // releases nothing. Directions are stored by their file index, without the Dof swap used
        // for supports.
        int i = 0;
        var ids = List(r, tk, ref i, r.Members.Keys);
        if (ids.Count == 0 || i >= tk.Count) return;
        string end = tk[i].ToUpperInvariant();
        bool both = end.StartsWith("BOTH", StringComparison.Ordinal);
        bool atStart = both || end.StartsWith("START", StringComparison.Ordinal);
        bool atEnd = both || end.StartsWith("END", StringComparison.Ordinal);
        var dofs = new bool[6];
        for (int t = i + 1; t < tk.Count; t++)
        {
            string d = tk[t].ToUpperInvariant();
            // Partial and spring releases are reported, and their value token is skipped so it is
            // not read as a direction.
            if (d == "MP" || d == "KMX" || d == "KMY" || d == "KMZ" || d == "KFX" || d == "KFY" || d == "KFZ")
            {
                r.Res.Skip("partial / spring releases");
                t++;
                continue;
            }
            int dof = DofOf(d);
            if (dof >= 0) dofs[dof] = true;
        }
        foreach (int id in ids)
        {
            if (!r.Members.TryGetValue(id, out var m)) continue;
            for (int k = 0; k < 6; k++)
                if (dofs[k])
                {
                    if (atStart) m.ReleaseI[k] = true;
                    if (atEnd) m.ReleaseJ[k] = true;
                }
        }
    }

    private static void Offset(Reader r, List<string> tk)
    {
        // Any word not starting with START counts as the end; numbers are scaled to metres and
        // absent ones count as zero.
        int i = 0;
        var ids = List(r, tk, ref i, r.Members.Keys);
        if (ids.Count == 0 || i >= tk.Count) return;
        bool start = tk[i].ToUpperInvariant().StartsWith("START", StringComparison.Ordinal);
        var parts = new List<double>();
        bool local = false;
        for (int t = i + 1; t < tk.Count; t++)
        {
            if (IsNum(tk[t])) parts.Add(Num(tk[t]) * r.Lk);
            else if (tk[t].ToUpperInvariant().StartsWith("LOC")) local = true;
        }
        while (parts.Count < 3) parts.Add(0);
        foreach (int id in ids)
        {
            if (!r.Members.TryGetValue(id, out var m)) continue;
            var axis = m.N2.Position - m.N1.Position;
            if (axis.Length < 1e-12) continue;
            // u is the unit vector from the first node to the second; zero-length members are left
            // alone.
            var u = axis * (1 / axis.Length);
            // GLOBAL offsets are positive away from the joint; local ones are along the member and across it.
            double along, across;
            if (local)
            {
                along = parts[0];
                across = Math.Sqrt(parts[1] * parts[1] + parts[2] * parts[2]);
                if (!start) along = -along;
            }
            else
            {
                // A global offset is mapped through P and split into its part along u and the
                // rest. Example: a member from (0,0,0) to (5,0,0) with END offset X −0.3: along is
                // −0.3, negated for the end to 0.3, so EndOffsetJ becomes 0.3 m.
                var offset = P(r, parts[0], parts[1], parts[2]);
                along = Point3D.Dot(offset, u);
                across = (offset - u * along).Length;
                if (!start) along = -along;
            }
            // Any sideways part above 1e-6 m drops the whole offset for that member.
            if (across > 1e-6)
            {
                r.Res.Skip("member offsets across the member (eccentric)");
                continue;
            }
            // A zero offset, or one pointing out beyond the joint, is ignored.
            if (along <= 0) continue;
            if (start) m.EndOffsetI = along; else m.EndOffsetJ = along;
            // Frame3D's offsets are rigid arms; STAAD's are rigid too.
            m.RigidZoneFactor = 1;
        }
    }

    // ------------------------------------------------------------------ member type statements
    private static void MemberTruss(Reader r, List<string> tk)
    {
        // Members not yet read are ignored, so the statement takes effect only after MEMBER
        // INCIDENCES; the same holds for MemberTension.
        int i = 0;
        foreach (int id in List(r, tk, ref i, r.Members.Keys))
            if (r.Members.TryGetValue(id, out var m)) m.Kind = LineElementKind.Truss;
    }

    private static void MemberTension(Reader r, List<string> tk)
    {
        int i = 0;
        foreach (int id in List(r, tk, ref i, r.Members.Keys))
            if (r.Members.TryGetValue(id, out var m)) m.TensionOnly = true;
    }

    // ------------------------------------------------------------------ load cases
    private static LoadCaseType CaseType(string loadType, string title)
    {
        // A LOADTYPE decides first: its start picks the type, and any other non-empty text gives
        // Other. Only without it is the title searched.
        string lt = (loadType ?? "").ToUpperInvariant();
        if (lt.StartsWith("DEAD")) return LoadCaseType.Dead;
        if (lt.StartsWith("ROOF")) return LoadCaseType.RoofLive;
        if (lt.StartsWith("LIVE")) return LoadCaseType.Live;
        if (lt.StartsWith("WIND")) return LoadCaseType.Wind;
        if (lt.StartsWith("SEIS") || lt.StartsWith("EARTH")) return LoadCaseType.Seismic;
        if (lt.StartsWith("SNOW")) return LoadCaseType.Snow;
        if (lt.StartsWith("RAIN")) return LoadCaseType.Rain;
        if (lt.StartsWith("CRANE")) return LoadCaseType.Crane1;
        if (lt.Length > 0) return LoadCaseType.Other;
        // No LOADTYPE: the title gives it away.
        string t = " " + Regex.Replace((title ?? "").ToUpperInvariant(), @"[^A-Z0-9]+", " ") + " ";
        if (t.Contains(" DEAD") || t.Contains(" DL ") || t.Contains(" SELF")) return LoadCaseType.Dead;
        if (t.Contains(" ROOF")) return LoadCaseType.RoofLive;
        if (t.Contains(" LIVE") || t.Contains(" LL ")) return LoadCaseType.Live;
        if (t.Contains(" WIND") || t.Contains(" WL") || t.Contains(" WR") || t.Contains(" W ")) return LoadCaseType.Wind;
        if (t.Contains(" SEIS") || t.Contains(" EQ") || t.Contains(" EARTHQ")) return LoadCaseType.Seismic;
        if (t.Contains(" SNOW")) return LoadCaseType.Snow;
        return LoadCaseType.Other;
    }

    private static void NewCase(Reader r, List<string> tk, string text)
    {
        // Example: "LOAD 3 LOADTYPE Live REDUCIBLE TITLE FLOOR LL" gives number 3, type "Live" and
        // title "FLOOR LL"; REDUCIBLE is passed over.
        int number = (int)Num(tk[1]);
        string type = "", title = "";
        int p = 2;
        if (p < tk.Count && tk[p].ToUpperInvariant() == "LOADTYPE")
        {
            p++;
            var type2 = new List<string>();
            while (p < tk.Count && tk[p].ToUpperInvariant() != "TITLE" && tk[p].ToUpperInvariant() != "REDUCIBLE") type2.Add(tk[p++]);
            type = string.Join(" ", type2);
            while (p < tk.Count && tk[p].ToUpperInvariant() == "REDUCIBLE") p++;
        }
        if (p < tk.Count && tk[p].ToUpperInvariant() == "TITLE") p++;
        if (p < tk.Count) title = string.Join(" ", tk.GetRange(p, tk.Count - p));
        // The title becomes the case name only with 1 to 16 characters; otherwise the name is LC
        // plus the number, and a longer title becomes the description.
        string name = title.Length > 0 && title.Length <= 16 ? title : "LC" + number;
        var kind = CaseType(type, title);
        if (kind == LoadCaseType.Crane1)
        {
            // STAAD says CRANE for any crane load case; keep the first three distinguishable.
            int found = 0;
            // Only crane cases read from this file are counted, so the fourth and later ones
            // become Other.
            foreach (var other in r.Cases.Values) if (LoadCases.IsCrane(other.Type)) found++;
            kind = found switch { 0 => LoadCaseType.Crane1, 1 => LoadCaseType.Crane2, 2 => LoadCaseType.Crane3, _ => LoadCaseType.Other };
            if (found >= 3) r.Res.Warn("More than three crane load cases: the others came in as Other.");
        }
        var lc = ExchangeUtil.CaseNamed(r.M, name, kind, r.Res);
        if (title.Length > 16) lc.Description = title;
        // STAAD applies the self weight with a SELFWEIGHT line.
        lc.SelfWeight = 0;
        // A repeated load number takes over the map entry, so combinations read later refer to the
        // later case.
        r.Cases[number] = lc;
        r.Case = lc;
        // A case and a combination are never current together, so TITLE and loose lines go to the
        // right one.
        r.Combo = null;
    }

    private static void SelfWeight(Reader r, List<string> tk)
    {
        // Needs an open load case; the direction defaults to Y and the factor to −1.
        if (r.Case == null) return;
        string axis = tk.Count > 1 ? tk[1].ToUpperInvariant() : "Y";
        double factor = tk.Count > 2 ? Num(tk[2]) : -1;     // STAAD's default factor is -1: downward
        // Only the file's vertical axis is taken: Y by default, Z after SET Z UP.
        bool vertical = r.ZUp ? axis == "Z" : axis == "Y";
        if (!vertical) { r.Res.Skip("selfweight in a horizontal direction"); return; }
        if (factor > 0) r.Res.Warn("SELFWEIGHT pointing up was read as downward.");
        // Magnitudes add up, so two "SELFWEIGHT Y -1" lines in one case give 2; an upward sign is
        // only warned about.
        r.Case.SelfWeight += Math.Abs(factor);
        if (tk.Count > 3 && !Is(tk[3], "ALL")) r.Res.Warn("SELFWEIGHT on a list of members applies to all members here.");
        r.Res.Loads++;
    }

    // ------------------------------------------------------------------ joint loads
    private static void JointLoad(Reader r, List<string> tk)
    {
        // Reads the joint list, then direction/value pairs in any order, adding repeated
        // directions. Forces convert with Fk and moments with Fk × Lk, and both vectors go through
        // P, so with Y up the file's FY lands on model Z and FZ on −Y.
        if (r.Case == null) return;
        int i = 0;
        var ids = List(r, tk, ref i, r.Joints.Keys);
        var f = new double[6];
        for (int t = i; t + 1 < tk.Count; t++)
        {
            int dof = DofOf(tk[t]);
            if (dof < 0) continue;
            f[dof] += Num(tk[t + 1]) * (dof < 3 ? r.Fk : r.Fk * r.Lk);
            t++;
        }
        var force = P(r, f[0], f[1], f[2]);
        var moment = P(r, f[3], f[4], f[5]);
        foreach (int id in ids)
        {
            if (!r.Joints.TryGetValue(id, out var node)) continue;
            // Values are added to the joint's load for the current case, so several lines on one
            // joint accumulate.
            var load = ExchangeUtil.NodeLoadFor(node, r.Case.Id);
            load.F[0] += force.X; load.F[1] += force.Y; load.F[2] += force.Z;
            load.F[3] += moment.X; load.F[4] += moment.Y; load.F[5] += moment.Z;
            r.Res.Loads++;
        }
    }

    // ------------------------------------------------------------------ member loads
    /// <summary>X, Y and Z are the member's local axes. GX, GY and GZ are the global directions; PX, PY and PZ are those
    /// directions with the load scaled to its part across the member.</summary>
    private static bool Direction(Reader r, string d, Member m, out Point3D dir, out bool local, out double proj)
    {
        // Local X, Y and Z stay in member axes without any axis mapping; global and projected
        // words go through P.
        dir = Point3D.Zero; local = false; proj = 1;
        string u = d.ToUpperInvariant();
        switch (u)
        {
            case "X": dir = new Point3D(1, 0, 0); local = true; return true;
            case "Y": dir = new Point3D(0, 1, 0); local = true; return true;
            case "Z": dir = new Point3D(0, 0, 1); local = true; return true;
            case "GX": case "PX": dir = P(r, 1, 0, 0); break;
            case "GY": case "PY": dir = P(r, 0, 1, 0); break;
            case "GZ": case "PZ": dir = P(r, 0, 0, 1); break;
            default: return false;
        }
        if (u[0] == 'P')
        {
            var axis = m.N2.Position - m.N1.Position;
            double len = axis.Length;
            // The direction's component along the member; the factor is the part across it.
            double along = len > 0 ? Point3D.Dot(axis, dir) / len : 0;
            proj = Math.Sqrt(Math.Max(0, 1 - along * along));
        }
        return true;
    }

    private static void MemberLoadLine(Reader r, List<string> tk)
    {
        // Needs an open case, a member list, a load word, a direction word and at least one
        // number. Each member is handled on its own because its length, projection and position
        // fractions differ.
        if (r.Case == null) return;
        int i = 0;
        var ids = List(r, tk, ref i, r.Members.Keys);
        if (ids.Count == 0 || i + 1 >= tk.Count) return;
        string kind = tk[i].ToUpperInvariant();
        string dirText = tk[i + 1];
        // The numbers after the direction: load values and distances.
        var nums = new List<double>();
        for (int t = i + 2; t < tk.Count && IsNum(tk[t]); t++) nums.Add(Num(tk[t]));
        if (nums.Count == 0) return;
        foreach (int id in ids)
        {
            if (!r.Members.TryGetValue(id, out var m)) continue;
            if (!Direction(r, dirText, m, out var dir, out bool local, out double proj))
            {
                r.Res.Skip("member loads with an unknown direction");
                continue;
            }
            double L = m.Length;
            var ml = ExchangeUtil.MemberLoadFor(m, r.Case.Id);
            var axes = local ? LoadAxes.Local : LoadAxes.Global;
            // STAAD gives distances in length units; they become fractions of the span, clamped to the member.
            Func<double, double> pos = x => L > 0 ? Math.Max(0, Math.Min(1, x * r.Lk / L)) : 0;
            switch (kind)
            {
                case "UNI": case "UNIFORM":
                {
                    // Example: UNIT METER KN, a 6 m member and "UNI GY -10 1 4" give −10 kN/m
                    // along P(0,1,0), model Z with Y up, from 1/6 to 4/6 of the span. A zero or
                    // absent d2 runs to the end; a d3 is only reported and the load is still
                    // added.
                    double w = nums[0] * r.Fk / r.Lk * proj;
                    double a = nums.Count > 1 ? pos(nums[1]) : 0, b = nums.Count > 2 && nums[2] > 0 ? pos(nums[2]) : 1;
                    if (nums.Count > 3 && nums[3] != 0) r.Res.Skip("member loads with a perpendicular eccentricity (d3)");
                    ml.Patches.Add(Patch(dir * w, dir * w, Math.Min(a, b), Math.Max(a, b), axes));
                    break;
                }
                case "LIN": case "LINEAR":
                {
                    // A LIN line with a non-zero third value is dropped for that member; otherwise
                    // w1 and w2 act over the whole span, and a single value gives a uniform load.
                    if (nums.Count >= 3 && nums[2] != 0) { r.Res.Skip("LIN loads with a mid-span value (w3)"); break; }
                    double w1 = nums[0] * r.Fk / r.Lk * proj, w2 = (nums.Count > 1 ? nums[1] : nums[0]) * r.Fk / r.Lk * proj;
                    ml.Patches.Add(Patch(dir * w1, dir * w2, 0, 1, axes));
                    break;
                }
                case "TRAP": case "TRAPEZOIDAL":
                {
                    double w1 = nums[0] * r.Fk / r.Lk * proj, w2 = (nums.Count > 1 ? nums[1] : nums[0]) * r.Fk / r.Lk * proj;
                    // TRAP takes w1, w2, then d1 and d2; start and end are sorted so a reversed
                    // pair covers the same stretch.
                    double a = nums.Count > 2 ? pos(nums[2]) : 0, b = nums.Count > 3 && nums[3] > 0 ? pos(nums[3]) : 1;
                    ml.Patches.Add(Patch(dir * w1, dir * w2, Math.Min(a, b), Math.Max(a, b), axes));
                    break;
                }
                case "CON": case "CONCENTRATED":
                {
                    // Point forces and moments are not scaled by proj, and without a distance they
                    // sit at mid-span.
                    var force = dir * (nums[0] * r.Fk);
                    double position = nums.Count > 1 ? pos(nums[1]) : 0.5;
                    ml.Points.Add(new MemberPointLoad { Position = position, Px = force.X, Py = force.Y, Pz = force.Z, Axes = axes });
                    break;
                }
                case "CMOM":
                {
                    var moment = dir * (nums[0] * r.Fk * r.Lk);
                    double position = nums.Count > 1 ? pos(nums[1]) : 0.5;
                    ml.Points.Add(new MemberPointLoad { Position = position, Mx = moment.X, My = moment.Y, Mz = moment.Z, Axes = axes });
                    break;
                }
                // An unknown load word moves on to the next member without counting a load.
                default: r.Res.Skip("member loads " + kind); continue;
            }
            r.Res.Loads++;
        }
    }

    /// <summary>
    /// Stores start and end intensity per component between the span fractions a and b, in the
    /// given axes.
    /// </summary>
    private static DistributedPatch Patch(Point3D w1, Point3D w2, double a, double b, LoadAxes axes)
        => new DistributedPatch { Start = a, End = b, Wx1 = w1.X, Wy1 = w1.Y, Wz1 = w1.Z, Wx2 = w2.X, Wy2 = w2.Y, Wz2 = w2.Z, Axes = axes };

    // ------------------------------------------------------------------ element loads
    private static void PlateLoad(Reader r, List<string> tk)
    {
        // Only words starting with PR, taken as PRESSURE, are read. An optional direction word may
        // sit between it and the value, which converts to kN/m² with Fk / Lk².
        if (r.Case == null) return;
        int i = 0;
        var ids = List(r, tk, ref i, r.Plates.Keys);
        if (ids.Count == 0 || i >= tk.Count || !tk[i].ToUpperInvariant().StartsWith("PR"))
        {
            r.Res.Skip("plate loads other than pressure");
            return;
        }
        // PRESSURE, PRESSURE with a local axis, or PRESSURE GX/GY/GZ.
        string axis = i + 1 < tk.Count && !IsNum(tk[i + 1]) ? tk[i + 1].ToUpperInvariant() : "";
        int k = axis.Length > 0 ? i + 2 : i + 1;
        if (k >= tk.Count) return;
        double v = Num(tk[k]) * r.Fk / (r.Lk * r.Lk);       // kN/m²
        foreach (int id in ids)
        {
            if (!r.Plates.TryGetValue(id, out var area)) continue;
            var al = ExchangeUtil.AreaLoadFor(area, r.Case.Id);
            // No direction gives a normal pressure; a local Z word in a Y-up file is taken as the
            // file's global Z, which P turns into model −Y. GX, GY and GZ map through P, and other
            // words, including Z when Z is up, are reported and skipped. Example: "PRESSURE GY -5"
            // in KN METER with Y up adds −5 to Gz.
            if (axis == "" || (axis == "Z" && !r.ZUp))
            {
                if (axis == "") al.Pressure += v;
                else { var g = P(r, 0, 0, v); al.Gx += g.X; al.Gy += g.Y; al.Gz += g.Z; }
            }
            else if (axis == "GX" || axis == "GY" || axis == "GZ")
            {
                var g = axis == "GX" ? P(r, v, 0, 0) : axis == "GY" ? P(r, 0, v, 0) : P(r, 0, 0, v);
                al.Gx += g.X; al.Gy += g.Y; al.Gz += g.Z;
            }
            else { r.Res.Skip("plate pressures in local X / Y or projected"); continue; }
            r.Res.Loads++;
        }
    }

    // ------------------------------------------------------------------ load combinations
    private static void NewCombination(Reader r, List<string> tk)
    {
        // LOAD COMBINATION 12 or LOAD COMB 12 followed by the title; the case number / factor pairs come on the next lines.
        int p = 2;
        // A word in the third place names a combination method; it is reported and passed over,
        // and the factors are still summed linearly.
        if (p < tk.Count && !IsNum(tk[p]))
        {
            // A named combination system: read as a linear sum.
            r.Res.Skip(tk[p].ToUpperInvariant() + " combinations (read as linear)");
            p++;
        }
        // Without a number the combination still exists, under COMB 0 when it also has no title;
        // the title is the rest of the line.
        int number = p < tk.Count ? (int)Num(tk[p]) : 0;
        string name = p + 1 < tk.Count ? string.Join(" ", tk.GetRange(p + 1, tk.Count - p - 1)) : "";
        // Every combination starts as Strength; Finish revises the type once all factors are
        // known.
        var combo = new LoadCombination { Id = ExchangeUtil.NextComboId(r.M), Name = name.Length > 0 ? name : "COMB " + number, Type = CombinationType.Strength };
        r.M.Combinations.Add(combo);
        r.Res.Combinations++;
        r.Combo = combo;
        // Clearing the case keeps later TITLE and loose lines from changing the last load case.
        r.Case = null;
    }

    private static void ComboLine(Reader r, List<string> tk)
    {
        // Reads case-number/factor pairs until a pair is not numeric. A number that is no load
        // case read earlier, such as another combination, is left out with a warning.
        if (r.Combo == null) return;
        int n = 0;
        while (n + 1 < tk.Count)
        {
            if (!IsNum(tk[n]) || !IsNum(tk[n + 1]))
            {
                if (tk[n].ToUpperInvariant() == "ALL") r.Res.Skip("LOAD COMBINATION … ALL");
                return;     // not a number pair: the list ends here
            }
            int number = (int)Num(tk[n]);
            if (!r.Cases.TryGetValue(number, out var lc))
            {
                r.Res.Warn($"Combination {r.Combo.Name}: load {tk[n]} is a combination or missing – left out.");
            }
            else
            {
                // A case listed twice gets the sum of its factors; its term is removed and added
                // again, so it moves to the end. Example: "1 1.2 2 1.6 1 0.2" leaves the terms 2 ×
                // 1.6 and 1 × 1.4.
                var term = r.Combo.Terms.Find(t => t.CaseId == lc.Id);
                if (term != null) r.Combo.Terms.Remove(term);
                r.Combo.Terms.Add(new CombinationTerm(lc.Id, (term?.Factor ?? 0) + Num(tk[n + 1])));
            }
            n += 2;
        }
    }

    // ------------------------------------------------------------------ design parameters
    private static void Parameter(Reader r, List<string> tk)
    {
        // CODE and METHOD are stored for Finish. Every other parameter needs a number, then an
        // optional member list, and an empty list means every member read so far.
        if (tk.Count == 0) return;
        string kw = tk[0].ToUpperInvariant();
        if (kw == "CODE")
        {
            r.DesignCode = string.Join(" ", tk.GetRange(1, tk.Count - 1)).ToUpperInvariant();
            return;
        }
        if (kw == "METHOD")
        {
            r.Method = tk.Count > 1 ? tk[1].ToUpperInvariant() : "";
            return;
        }
        if (tk.Count < 2 || !IsNum(tk[1])) return;
        double v = Num(tk[1]);
        int i = 2;
        var ids = List(r, tk, ref i, r.Members.Keys);
        if (ids.Count == 0) ids.AddRange(r.Members.Keys);
        foreach (int id in ids)
        {
            if (!r.Members.TryGetValue(id, out var m)) continue;
            switch (kw)
            {
                case "KZ": m.DesignKx = v; break;
                case "KY": m.DesignKy = v; break;
                case "LZ": m.DesignLx = v * r.Lk; break;
                case "LY": m.DesignLy = v * r.Lk; break;
                // Unbraced lengths keep the largest of UNB, UNT and any earlier value.
                case "UNB": case "UNT": m.DesignLb = Math.Max(m.DesignLb, v * r.Lk); break;
                case "CB": m.DesignCb = v; break;
                case "NSF":
                    // Only a net-area factor up to one is kept.
                    if (v > 0 && v <= 1) m.DesignNetRatio = v;
                    break;
                case "DFF": if (v > 0) m.DeflectionLimit = v; break;
                case "FYLD":
                    // Strengths are kept in MPa.
                    if (r.MemberMat.TryGetValue(id, out string? ym) && r.Mats.TryGetValue(ym, out var mm) && mm is SteelMaterial sym) sym.Fy = v * r.Fk / (r.Lk * r.Lk) / 1000;
                    break;
                // FYLD and FU change the Fy or Fu, in MPa, of the steel material assigned to the
                // member by name, so every member sharing that material sees the change; members
                // without an assigned material are left alone.
                case "FU":
                    if (r.MemberMat.TryGetValue(id, out string? um) && r.Mats.TryGetValue(um, out var mu) && mu is SteelMaterial su) su.Fu = v * r.Fk / (r.Lk * r.Lk) / 1000;
                    break;
            }
        }
        // Unknown parameters are only reported, and the loop above changed nothing for them.
        if (kw != "KZ" && kw != "KY" && kw != "LZ" && kw != "LY" && kw != "UNB" && kw != "UNT" && kw != "CB" && kw != "NSF" && kw != "DFF" && kw != "FYLD" && kw != "FU")
            r.Res.Skip("design parameter " + kw);
    }

    private static void MarkChecked(Reader r, List<string> tk)
    {
        // Adds the listed member numbers to Checked; Finish uses the set only when AnyCheck is
        // true.
        int i = 0;
        foreach (int id in List(r, tk, ref i, r.Members.Keys)) r.Checked.Add(id);
    }

    // ------------------------------------------------------------------ last words
    private static void Finish(Reader r)
    {
        // Runs in order: materials exist before sections are built, sections are built before
        // unused ones are pruned, and pruning happens before the ids are reset and tapers
        // resolved.
        var m = r.M;
        // A file with no material still gets a steel one, so every member and plate has a
        // material.
        if (r.Mats.Count == 0 && m.Materials.Count == 0) NewMaterial(r, "STEEL");
        // The fallback is the first entry of Mats as it enumerates, or the model's first material
        // when this file created none.
        var fallback = r.Mats.Count > 0 ? new List<Material>(r.Mats.Values)[0] : m.Materials[0];

        // Every distinct member property becomes a section in the library, one per material the members using it have.
        var made = new Dictionary<string, Section>();
        foreach (var kv in r.MemberProp)
        {
            if (!r.Members.TryGetValue(kv.Key, out var member)) continue;
            // A member's material comes from its CONSTANTS MATERIAL name; without one, or with a
            // name not in Mats, it uses the fallback.
            Material matl = r.MemberMat.TryGetValue(kv.Key, out string? mn) && r.Mats.TryGetValue(mn, out var mm) ? mm : fallback;
            // One section per property key and material id, so the same PRIS size on steel and
            // concrete members gives two sections, named with the material in brackets whenever
            // this file created more than one material.
            string key = kv.Value + "|" + matl.Id;
            if (!made.TryGetValue(key, out var sec))
            {
                sec = r.PropMaker[kv.Value](matl.Id);
                // A factory can return a section already in the model, as PlateSection does; that
                // section keeps its id and name.
                if (sec.Id <= 0 || !m.Sections.Contains(sec))
                {
                    sec.Id = ExchangeUtil.NextSectionId(m);
                    sec.Name = r.PropName[kv.Value] + (r.Mats.Count > 1 ? " (" + matl.Name + ")" : "");
                    sec.MaterialId = matl.Id;
                    m.Sections.Add(sec);
                    r.Res.Sections++;
                }
                made[key] = sec;
            }
            member.SectionId = sec.Id;
        }
        // Members without any property keep the section id they were created with, and each is
        // named in a warning.
        foreach (var kv in r.Members) if (!r.MemberProp.ContainsKey(kv.Key)) r.Res.Warn($"Member {kv.Key} has no MEMBER PROPERTY: it keeps the default section.");
        foreach (var kv in r.Plates)
        {
            if (r.PlateThick.TryGetValue(kv.Key, out double th) && th > 0) kv.Value.Thickness = th;
            // Every plate takes the fallback material whatever CONSTANTS said; its thickness
            // changes only when a positive THICKNESS was read.
            kv.Value.MaterialId = fallback.Id;
        }

        // A CHECK CODE statement names the chosen members; when it exists, the others are only analysed.
        foreach (var kv in r.Members)
        {
            var mb = kv.Value;
            // Without any CHECK CODE or SELECT statement every member keeps its Designed flag.
            if (r.AnyCheck && !r.Checked.Contains(kv.Key)) mb.Designed = false;
        }

        // The design code: CODE IS … in a PARAMETER block selects the code, the rest the method.
        string code = r.DesignCode;
        // Code text with EGYPT or ECP picks one code and text with AISC the other; any other text
        // leaves the model's code as it was.
        if (code.Contains("EGYPT") || code.Contains("ECP")) m.SteelCode = SteelDesignCode.Ecp205;
        else if (code.Length > 0 && code.Contains("AISC")) m.SteelCode = SteelDesignCode.Aisc360;
        // ASD applies when METHOD starts with ASD, when the code text is exactly AISC, or when it
        // contains ASD.
        bool asd = r.Method.StartsWith("ASD") || code == "AISC" || code.Contains("ASD");
        // Factored means some combination has a factor above one, with a small tolerance. Example:
        // only 1.0 factors and no ASD flag make every combination not named as service Allowable;
        // 1.2 and 1.6 factors without an ASD flag keep them Strength.
        bool factored = m.Combinations.Exists(c => c.Terms.Exists(t => t.Factor > 1.000000001));
        foreach (var combo in m.Combinations)
        {
            string name = combo.Name.ToUpperInvariant();
            // Names containing SERV or DEFL make service combinations whatever the factors.
            if (name.Contains("SERV") || name.Contains("DEFL")) combo.Type = CombinationType.Service;
            else if (!factored || asd) combo.Type = CombinationType.Allowable;
        }
        // One allowable combination is enough to switch the model to ASD and to word the warning
        // that way.
        if (m.Combinations.Exists(c => c.Type == CombinationType.Allowable)) { m.SteelMethod = SteelDesignMethod.Asd; asd = true; }
        if (m.Combinations.Count > 0) r.Res.Warn(asd
            ? "The STAAD combinations came in as ASD combinations (Design → Codes: ASD); check their types under Load cases."
            : "The STAAD combinations came in as strength (LRFD) combinations; check their types under Load cases.");

        // STAAD PLANE frames lie in the XZ plane; Y-up files are turned to Z up.
        if (r.Plane) r.Res.Warn("STAAD PLANE: the frame lies in the XZ plane, and every joint is held against out-of-plane movement (Uy, Rx, Rz), as in STAAD.");
        if (!r.ZUp) r.Res.Warn("STAAD's vertical axis Y became Z (a STAAD point x, y, z is x, −z, y here).");

        // With kept ids, sections no member or taper end uses are removed, then materials no
        // section or plate uses, and the next ids are recomputed. Each removal runs only when
        // something uses them, so an empty result does not wipe the lists.
        if (r.KeepIds)
        {
            var usedSec = new HashSet<int>();
            foreach (var mb in m.Members()) usedSec.Add(mb.SectionId);
            foreach (var s in m.Sections) if (s.IsTapered) { usedSec.Add(TaperedSection.Of(s).TaperStartId); usedSec.Add(TaperedSection.Of(s).TaperEndId); }
            if (m.Members().Count > 0) m.Sections.RemoveAll(x => !usedSec.Contains(x.Id));
            var usedMat = new HashSet<int>();
            foreach (var s in m.Sections) usedMat.Add(s.MaterialId);
            foreach (var a in m.Areas()) usedMat.Add(a.MaterialId);
            if (usedMat.Count > 0) m.Materials.RemoveAll(x => !usedMat.Contains(x.Id));
            m.SetNextIds();
        }
        m.ResolveTapers();
        // A file without LOAD headings still ends with one dead case carrying self weight, and the
        // active case moves to the first case when it no longer exists.
        if (m.LoadCases.Count == 0) m.LoadCases.Add(new LoadCase { Id = 1, Name = "D", Type = LoadCaseType.Dead, SelfWeight = 1 });
        if (m.GetLoadCase(m.ActiveLoadCaseId) == null) m.ActiveLoadCaseId = m.LoadCases[0].Id;
        m.EnsureShellSections();
    }

    // ------------------------------------------------------------------ reading state
    private sealed class Reader
    {
        /// <summary>
        /// ZUp, Plane and Truss are switched by SET and by the first statement, and affect only
        /// lines read after them.
        /// </summary>
        public bool ZUp;
        public bool Plane;
        public bool Truss;
        /// <summary>
        /// Set once in Import before any line is read; null! only silences the nullable check.
        /// </summary>
        public DrawingModel M = null!;
        public ExchangeResult Res = null!;
        public bool KeepIds;
        /// <summary>
        /// The open load case and open combination; at most one of them is set at a time.
        /// </summary>
        public LoadCase? Case;
        public LoadCombination? Combo;
        public bool AnyCheck;
        /// <summary>
        /// The kind of the groups being defined: JOINT, ELEMENT, or empty for member groups.
        /// </summary>
        public string GroupKind = "";
        /// <summary>
        /// Target of the lines in a material block; a TYPE conversion replaces it.
        /// </summary>
        public Material? MatDef;
        /// <summary>
        /// Lk is metres per file length unit and Fk kilonewtons per file force unit; both start at
        /// 1, so values read before any UNIT line count as metres and kilonewtons.
        /// </summary>
        public double Lk = 1;
        public double Fk = 1;
        /// <summary>
        /// Maps from the file's own joint, member and plate numbers to model objects; every later
        /// reference goes through them, never through model ids.
        /// </summary>
        public Dictionary<int, Node> Joints = new();
        public Dictionary<int, Member> Members = new();
        public Dictionary<int, AreaElement> Plates = new();
        /// <summary>
        /// Group and material names compare without case, as the file's keywords are read.
        /// </summary>
        public Dictionary<string, List<int>> Groups = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Material> Mats = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// MemberMat holds material names, resolved through Mats by Finish and by FYLD and FU.
        /// </summary>
        public Dictionary<int, string> MemberMat = new();
        public Dictionary<int, double> PlateThick = new();
        /// <summary>
        /// MemberProp maps a member number to a property key; PropMaker and PropName hold the
        /// factory and display name for each key.
        /// </summary>
        public Dictionary<int, string> MemberProp = new();
        public Dictionary<string, Func<int, Section>> PropMaker = new();
        public Dictionary<string, string> PropName = new();
        /// <summary>
        /// Load cases by the file's LOAD number, used to resolve combination terms.
        /// </summary>
        public Dictionary<int, LoadCase> Cases = new();
        /// <summary>
        /// Member numbers listed by CHECK CODE or SELECT.
        /// </summary>
        public HashSet<int> Checked = new();
        /// <summary>
        /// Raw CODE and METHOD text from the PARAMETER block, upper-cased.
        /// </summary>
        public string DesignCode = "";
        public string Method = "";
    }
}
