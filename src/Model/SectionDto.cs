/*
 * Converts working sections to a flat serialisable record and back. From reads each shape's values
 * through the section helper types, then lets the library entry and, after it, any values kept
 * from import overwrite the fields. ToSection picks the section type from the taper ids, the shape
 * name or the library family, and copies back only the fields that type has. Whatever it has no
 * field for goes into FileValues, so the next From writes it out again. Cold-formed sections saved
 * with a library entry but no lip are then refilled from the library by name.
 */
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>
/// The serialised form of a section property.
/// </summary>
public sealed class SectionDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public int MaterialId { get; set; }
    public string? Shape { get; set; }
    public double B { get; set; }
    public double H { get; set; }
    public double D { get; set; }
    public double T { get; set; }
    public double Tw { get; set; }
    public double Tf { get; set; }
    public double A { get; set; }
    public double I { get; set; }
    public double Iy { get; set; }
    public double J { get; set; }
    public bool MinorAxis { get; set; }
    /// <summary>
    /// Null when the section has no library entry; ToSection then builds no table either.
    /// </summary>
    public SectionTableDto? Table { get; set; }

    /// <summary>
    /// Ids of the end sections; ToSection builds a tapered section only when both this and TaperEnd
    /// are above zero.
    /// </summary>
    public int TaperStart { get; set; }

    public int TaperEnd { get; set; }
    public string? TaperLaw { get; set; }
    public string? Fabrication { get; set; }
    /// <summary>
    /// Optional values are written as null when they hold the default, so files only carry them
    /// when they are set.
    /// </summary>
    public double? RootRadius { get; set; }
    public double? CoverMm { get; set; }
    public double? RhoColumnPct { get; set; }
    public string? Arrangement { get; set; }
    public double? Gap { get; set; }
    public bool? ShortLegsBackToBack { get; set; }

    /// <summary>Builds the serialised form of a section.</summary>
    public static SectionDto From(Section s)
    {
        GeneralSection g = GeneralSection.Of(s);
        TaperedSection t = TaperedSection.Of(s);
        var d = new SectionDto
        {
            Id = s.Id,
            Name = s.Name,
            Shape = s.Shape.ToString(),
            B = Section.BOf(s),
            H = Section.HOf(s),
            D = RoundSection.Of(s).D,
            T = Section.TOf(s),
            Tw = FlangedSection.Of(s).Tw,
            Tf = FlangedSection.Of(s).Tf,
            A = g.GeneralA,
            I = g.GeneralIx,
            Iy = g.GeneralIy,
            J = g.GeneralJ,
            MaterialId = s.MaterialId,
            TaperStart = t.TaperStartId,
            TaperEnd = t.TaperEndId,
        };
        // The law is only written for tapered sections, and ToSection falls back to Linear when it
        // is missing or unreadable.
        d.TaperLaw = s.IsTapered ? t.TaperLaw.ToString() : null;
        d.Fabrication = FabricationOf(s);
        d.RootRadius = s.RootRadius > 0 ? s.RootRadius : null;
        d.CoverMm = s.CoverMm;
        d.RhoColumnPct = s.RhoColumnPct;
        // Single is the default arrangement, so it and its gap are left out of the file.
        d.Arrangement = s.Arrangement == SectionArrangement.Single ? null : s.Arrangement.ToString();
        d.Gap = s.Arrangement == SectionArrangement.Single ? null : s.Gap;
        d.ShortLegsBackToBack = s.ShortLegsBackToBack ? true : null;

        // A section with a library entry takes its properties from the entry;
        // a General section's properties are edited directly and round-trip as they are.
        if (s is not GeneralSection && s.Table is not null && !s.IsTapered)
        {
            d.A = s.Table.A;
            d.I = s.Table.Ix;
            d.Iy = s.Table.Iy;
        }

        // Values the importer found that this session doesn't use go back out untouched, rather than being dropped.
        if (s.FileValues != null)
            foreach (var kv in s.FileValues)
            {
                // Numeric keys whose text doesn't parse with the invariant culture keep the value
                // already set above; Shape and Fabrication are taken as text.
                bool num = double.TryParse(kv.Value,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double v);
                switch (kv.Key)
                {
                    case "Shape":       d.Shape = kv.Value; break;
                    case "Fabrication": d.Fabrication = kv.Value; break;
                    case "B": if (num) d.B = v; break;
                    case "H": if (num) d.H = v; break;
                    case "D": if (num) d.D = v; break;
                    case "T": if (num) d.T = v; break;
                    case "Tw": if (num) d.Tw = v; break;
                    case "Tf": if (num) d.Tf = v; break;
                    case "A": if (num) d.A = v; break;
                    case "I": if (num) d.I = v; break;
                    case "Iy": if (num) d.Iy = v; break;
                    case "J": if (num) d.J = v; break;
                }
            }

        // The entry is written after the overrides, so its own A, Ix and Iy are always the
        // library's values even when the top-level fields came from the file.
        if (s.Table is { } e)
            d.Table = new SectionTableDto
            {
                Family = e.Family,
                A = e.A,
                Ix = e.Ix,
                Iy = e.Iy,
                Sx = e.Sx,
                Sy = e.Sy,
                J = e.J,
                R = e.R,
                C = e.C > 0 ? e.C : null,
                Mass = e.MassPerMetre,
                Lip = e.Lip > 0 ? e.Lip : null,
                Custom = e.Custom ? true : null,
            };

        return d;
    }

    /// <summary>The section's values this session has no field for.</summary>
    private Dictionary<string, string>? UnusedValues(Section sec)
    {
        var u = new Dictionary<string, string>();
        // Works from the type ToSection actually built, so the same file gives different leftovers
        // for different section types. For a GeneralSection, A, I, Iy and J are not kept, because
        // the section holds them itself.
        bool profile = sec is ProfileSection or ColdFormedSection;
        if (!profile)
        {
            Put("B", B);
            Put("H", H);
        }
        if (sec is not RoundSection) Put("D", D);
        if (sec is not (PipeSection or TubeSection or AngleSection or ColdFormedSection)) Put("T", T);
        if (sec is not FlangedSection)
        {
            Put("Tw", Tw);
            Put("Tf", Tf);
            if (Fabrication != null) u["Fabrication"] = Fabrication;
        }
        if (sec is not GeneralSection)
        {
            Put("A", A);
            Put("I", I); Put("Iy", Iy); Put("J", J);
        }

        if (sec is TaperedSection && Shape != null) u["Shape"] = Shape;

        // Null rather than an empty map when nothing is left over, so From skips the loop.
        return u.Count > 0 ? u : null;

        // The round-trip format with the invariant culture lets the value parse back to the same
        // double in From.
        void Put(string name, double v) => u[name] = v.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string? FabricationOf(Section s)
    {
        // A flanged section reports its own flag; any other section counts as welded when it has
        // no library entry or is tapered.
        bool? welded = s is FlangedSection f ? f.IsWelded : s.Table == null || s.IsTapered;
        return welded == true ? "Welded" : "HotRolled";
    }

    private static bool? WeldedFromText(string? text)
    {
        if (text == null) return null;
        string t = text.Trim();
        if (t == "Welded") return true;
        if (t == "HotRolled") return false;
        // Any other text is read as an integer, where nonzero means welded, so "1" gives true and
        // "0" gives false; text that is not a number gives null.
        return int.TryParse(t, out int n) ? n != 0 : null;
    }

    /// <summary>Rebuilds a working section from its serialised form.</summary>
    public Section ToSection()
    {
        Section s;
        if (TaperStart > 0 && TaperEnd > 0)
            s = new TaperedSection { TaperStartId = TaperStart, TaperEndId = TaperEnd,
                TaperLaw = Enum.TryParse(TaperLaw, out TaperLaw law) ? law : SOLLAVIK.Frame3D.Sections.TaperLaw.Linear };
        else
        {
            var shape = ParseShape(Shape);
            // An unreadable or missing shape together with a library entry asks
            // ColdFormedSection.ForFamily for a section. When that gives null, Section.Create
            // builds the section for General.
            s = (shape == SectionShape.General && Table != null ? ColdFormedSection.ForFamily(Table.Family) : null)
                ?? Section.Create(shape);
        }
        s.Id = Id;
        s.Name = Name ?? "";
        s.MaterialId = MaterialId;
        switch (s)
        {
            case ProfileSection p: p.B = B; p.H = H; break;
            case RoundSection r: r.D = D; break;
        }
        Section.SetT(s, T);
        if (s is FlangedSection fl) { fl.Tw = Tw; fl.Tf = Tf; }
        if (s is ColdFormedSection cf) { cf.B = B; cf.H = H; }
        if (s is GeneralSection gs)
        {
            gs.GeneralA = A;
            gs.GeneralIx = I;
            // Missing stiffnesses get fallbacks. With I = 8e-5, Iy = 0 and J = 0, Iy becomes 8e-5
            // and J becomes 0.1 × min(8e-5, 8e-5) = 8e-6.
            gs.GeneralIy = Iy > 0 ? Iy : I;
            gs.GeneralJ = J > 0 ? J : Math.Min(gs.GeneralIx, gs.GeneralIy) * 0.1;
        }
        if (Table != null)
            s.Table = new SectionTable
            {
                Family = Table.Family ?? "",
                A = Table.A,
                Ix = Table.Ix,
                Iy = Table.Iy,
                Sx = Table.Sx,
                Sy = Table.Sy,
                J = Table.J,
                R = Table.R,
                C = Table.C ?? 0,
                MassPerMetre = Table.Mass,
                Lip = Table.Lip ?? 0,
                Custom = Table.Custom ?? false
            };
        // Fabrication text wins; without readable text a flanged section counts as welded only
        // when it has no library entry.
        if (s is FlangedSection fs) fs.IsWelded = WeldedFromText(Fabrication) ?? Table == null;
        // The root radius falls back to the entry's R, then to 0.
        s.RootRadius = RootRadius ?? Table?.R ?? 0;
        s.CoverMm = CoverMm;
        s.RhoColumnPct = RhoColumnPct;
        s.Arrangement = Arrangement != null && Enum.TryParse(Arrangement, out SectionArrangement arr)
            ? arr : SectionArrangement.Single;
        s.Gap = Gap ?? 0;
        s.ShortLegsBackToBack = ShortLegsBackToBack ?? false;
        // Runs after every field is set and before the library refill below, so the leftovers come
        // from the saved values, not from the library's.
        s.FileValues = UnusedValues(s);

        // A cold-formed section saved with a library entry but no lip re-reads its dimensions and lip from the library.
        if (s is ColdFormedSection cold)
        {
            // A null Lip marks a file saved without one; a zero Lip does not trigger the re-read.
            // In the J check below, a missing table makes the lifted comparison false, so that
            // replacement needs an entry with J at or below zero.
            bool reread = Table != null && Table.Lip == null;
            ColdFormedFromLibrary(cold, reread);

            // A J still at the placeholder value is replaced by the value built up from the section's pieces.
            if (cold.Table?.J <= 0 && cold.T > 0 && Math.Abs(cold.GeneralJ - 1e-5) < 1e-15)
                cold.GeneralJ = cold.PieceJ();
        }
        return s;
    }

    /// <summary>Takes H, B, T and the lip from the cold-formed library entry with the section's name, converted from millimetres.</summary>
    private static void ColdFormedFromLibrary(ColdFormedSection sec, bool noLip)
    {
        // Nothing changes without a library entry, when the file had a lip, or when the entry was
        // sized by hand.
        if (sec.Table is not { } tb || !noLip || tb.Custom) return;
        LibrarySection? found = null;
        // The first entry whose name matches the section's name, ignoring case, is used.
        foreach (var e in SectionLibrary.In("Cold-formed sections"))
            if (string.Equals(e.Name, sec.Name, StringComparison.OrdinalIgnoreCase)) { found = e; break; }
        // A missing entry, or one with a non-positive H, B or T, leaves the saved dimensions as
        // they are.
        if (found is not { H: > 0, B: > 0, T: > 0 }) return;

        // Multiplying by 1.0e-3 turns 200 mm into 0.2; the lip is copied even when the entry's lip
        // is zero.
        sec.H = found.H * 1.0e-3;
        sec.B = found.B * 1.0e-3;
        sec.T = found.T * 1.0e-3;
        tb.Lip = found.Lip * 1.0e-3;
    }

    /// <summary>The saved shape name as the enum it names. "Pipe" and "ISection" are accepted
    /// alongside the enum's own names.</summary>
    internal static SectionShape ParseShape(string? name)
        => name == "Pipe" ? SectionShape.HollowCircle
            : name == "ISection" ? SectionShape.WideFlange
            : Enum.TryParse(name, out SectionShape v) ? v : SectionShape.General;
}
