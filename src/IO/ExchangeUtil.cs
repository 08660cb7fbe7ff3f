/*
 * Helpers the import adapters share while filling a DrawingModel: the next free id per collection,
 * section-name matching against the library, a member's roll angle from a wanted local y
 * direction, and get-or-create slots for load cases and per-case loads.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
namespace SOLLAVIK.Frame3D.IO;

/// <summary>Id allocation / lookup / load-slot helpers shared by the import adapters.</summary>
internal static class ExchangeUtil
{
    /// <summary>
    /// Each returns the largest existing id plus one, so ids 1 and 5 give 6 and an empty list gives
    /// 1; gaps are never reused.
    /// </summary>
    public static int NextSectionId(DrawingModel m) { int id = 0; foreach (var s in m.Sections) id = Math.Max(id, s.Id); return id + 1; }
    public static int NextMaterialId(DrawingModel m) { int id = 0; foreach (var s in m.Materials) id = Math.Max(id, s.Id); return id + 1; }
    public static int NextCaseId(DrawingModel m) { int id = 0; foreach (var l in m.LoadCases) id = Math.Max(id, l.Id); return id + 1; }
    public static int NextComboId(DrawingModel m) { int id = 0; foreach (var c in m.Combinations) id = Math.Max(id, c.Id); return id + 1; }

    /// <summary>True when the model has no members and no areas.</summary>
    public static bool IsEmpty(DrawingModel m) => m.Members().Count == 0 && m.Areas().Count == 0;

    /// <summary>
    /// Angle in degrees that points local y along wantY once its component along f.Ex is removed; 0
    /// when the member has zero length or nothing of wantY is left after that.
    /// </summary>
    public static double BetaFor(Member m, Point3D wantY)
    {
        var d = m.N2.Position - m.N1.Position;
        if (d.Length < 1e-12) return 0;
        var f = Frame3.ForMember(d, 0);
        var proj = wantY - f.Ex * Point3D.Dot(wantY, f.Ex);
        if (proj.Length < 1e-9) return 0;
        // Atan2 of the f.Ez and f.Ey components, so a projection with no f.Ey part and a positive
        // f.Ez part gives 90.
        double a = Math.Atan2(Point3D.Dot(proj, f.Ez), Point3D.Dot(proj, f.Ey)) * 180 / Math.PI;
        // Rounding to six decimals and snapping near-zero results to 0 keeps round-off out of the
        // stored angle.
        a = Math.Round(a, 6);
        return Math.Abs(a) < 1e-9 ? 0 : a;
    }

    /// <summary>Finds a library section by name, comparing only letters, digits and dots (so "HEA 200", "HEA200"
    /// and "HEA-200" match), and also accepts the "HE 200 A" spelling.</summary>
    public static LibrarySection Library(string name)
    {
        string target = Norm(name);
        if (target.Length == 0) return null;
        // An exact match after normalising wins before the HE-spelling pass is tried.
        foreach (var l in SectionLibrary.All) if (Norm(l.Name) == target) return l;
        foreach (var l in SectionLibrary.All)
        {   // "HE 200 A" style: profiles like HEA200 → compare skeletons
            string n = Norm(l.Name);
            // For library name HEB300, n[3..] is "300" and n[2] is 'B', so "HE300B", which "HE 300
            // B" normalises to, matches.
            if (n.Length > 3 && (n.StartsWith("HEA") || n.StartsWith("HEB") || n.StartsWith("HEM"))
                && ("HE" + n[3..] + n[2] == target)) return l;
        }
        return null;
    }

    private static string Norm(string s)
    {
        if (s == null) return "";
        var sb = new System.Text.StringBuilder();
        foreach (char c in s.ToUpperInvariant())
            if (char.IsLetterOrDigit(c) || c == '.') sb.Append(c == '×' ? 'X' : c);
        return sb.ToString();
    }

    public static MemberLoad MemberLoadFor(Member m, int caseId)
    {
        // The new load is stored before it is returned, so later calls for the same case edit the
        // same instance.
        if (!m.Loads.TryGetValue(caseId, out var ld)) m.Loads[caseId] = ld = new MemberLoad();
        return ld;
    }
    public static NodalLoad NodeLoadFor(Node n, int caseId)
    {
        if (!n.Loads.TryGetValue(caseId, out var ld)) n.Loads[caseId] = ld = new NodalLoad();
        return ld;
    }
    public static AreaLoad AreaLoadFor(AreaElement a, int caseId)
    {
        if (!a.Loads.TryGetValue(caseId, out var ld)) a.Loads[caseId] = ld = new AreaLoad();
        return ld;
    }

    /// <summary>
    /// Matches names ignoring case and returns an existing case unchanged, even if its type
    /// differs; only a newly created case is counted in res.
    /// </summary>
    public static LoadCase CaseNamed(DrawingModel m, string name, LoadCaseType type, ExchangeResult res)
    {
        foreach (var lc in m.LoadCases)
            if (string.Equals(lc.Name, name, StringComparison.OrdinalIgnoreCase)) return lc;
        var lc2 = new LoadCase { Id = NextCaseId(m), Name = name, Type = type };
        m.LoadCases.Add(lc2);
        res.LoadCases++;
        return lc2;
    }

    /// <summary>Points along a member: sampled for a curved member, the two end nodes otherwise.</summary>
    public static List<Point3D> Polyline(Member m, int pieces = 8)
        => m is CurveMember ? m.Sample(pieces) : new List<Point3D> { m.N1.Position, m.N2.Position };
}
