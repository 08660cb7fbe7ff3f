/*
 * Supplies a section picker that shows a model's sections by name but stores their integer IDs,
 * and reads the built-in section libraries from embedded pipe-separated text files. The library
 * rows become Section objects whose dimensions and properties are scaled into the model's units.
 * SeismicSettings holds the design-spectrum inputs and works out spectral acceleration, the Cu
 * factor and the base-shear coefficient Cs, with a trace of which limit controlled. ShellSection
 * describes plate, slab, laminate and stud-wall sections with four reinforcement layers. Those
 * layers resolve bar names through RebarSizes to get steel area per metre and effective depth.
 */
namespace SOLLAVIK.Frame3D.Model;
using System;
using System.Collections.Generic;
using System.IO;
using SOLLAVIK.Frame3D.IO;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Sections;

/// <summary>The Section combo's converter: stores the section's real ID, shows its Name in the column.</summary>
public sealed class SectionIdConverter : System.ComponentModel.Int32Converter
{
    /// <summary>
    /// Shared by every converter instance and by ConvertTo/ConvertFrom. It must be set to the
    /// edited model before the grid asks for the list; while it is null, GetStandardValuesSupported
    /// reports false and values show as plain IDs.
    /// </summary>
    public static DrawingModel? CurrentModel { get; set; }

    /// <summary>What a section shows in the combo — its <see cref="Section.Name"/>, with its ID added only
    /// when another section has the same name.</summary>
    public static string Text(DrawingModel? model, int id)
    {
        // With no model there are no names to show, so the bare ID is written in invariant culture
        // and ConvertFrom can read it back.
        if (model == null) return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var section = model.GetSection(id);
        if (section == null) return $"(none: {id})";
        // The count includes the section itself, so same > 1 means another section shares the
        // name, ignoring case. For example, two "IPE 200" sections with IDs 3 and 7 show as "IPE
        // 200 (#3)" and "IPE 200 (#7)".
        int same = 0;
        foreach (Section s in model.Sections)
            if (string.Equals(s.Name, section.Name, System.StringComparison.OrdinalIgnoreCase)) same++;
        return same > 1 ? $"{section.Name} (#{section.Id})" : section.Name;
    }

    public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext? context)
        => CurrentModel != null;

    /// <summary>
    /// Exclusive, so the grid offers only the listed sections rather than free text.
    /// </summary>
    public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext? context)
        => true;

    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(
        System.ComponentModel.ITypeDescriptorContext? context)
    {
        var ids = new System.Collections.Generic.List<int>();
        if (CurrentModel != null)
        {
            var sections = new System.Collections.Generic.List<Section>(CurrentModel.Sections);
            // Sorted case-insensitively by name so the drop-down reads alphabetically; only the
            // IDs go into the collection, and ConvertTo turns them back into text.
            sections.Sort((a, b) => string.Compare(a.Name, b.Name, System.StringComparison.OrdinalIgnoreCase));
            foreach (Section section in sections) ids.Add(section.Id);
        }
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(ids);
    }

    public override object? ConvertTo(System.ComponentModel.ITypeDescriptorContext? context,
        System.Globalization.CultureInfo? culture, object? value, System.Type destinationType)
    {
        // Only int values become display text; anything else goes to Int32Converter's own
        // handling.
        if (destinationType == typeof(string) && value is int id) return Text(CurrentModel, id);
        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext? context, System.Type sourceType)
        => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    /// <summary>Accepts what <see cref="ConvertTo"/> produced, a section name, or a bare ID.</summary>
    public override object? ConvertFrom(System.ComponentModel.ITypeDescriptorContext? context,
        System.Globalization.CultureInfo? culture, object? value)
    {
        if (value is string s)
        {
            // Matched first against the exact display text, so a "Name (#id)" entry for a
            // duplicated name picks the right section. A plain name is matched next, ignoring
            // case; among duplicates the first section in model order wins.
            s = s.Trim();
            if (CurrentModel != null)
            {
                foreach (Section section in CurrentModel.Sections)
                    if (Text(CurrentModel, section.Id) == s) return section.Id;
                foreach (Section section in CurrentModel.Sections)
                    if (string.Equals(section.Name, s, System.StringComparison.OrdinalIgnoreCase)) return section.Id;
            }
            // Stripping a leading '#' lets both "7" and "#7" be read as ID 7. The parsed ID is
            // returned without checking that the model holds it.
            if (int.TryParse(s.TrimStart('#'), System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int id))
                return id;
            // Reached only when the text matches no section and is not an integer.
            throw new System.FormatException($"No section \"{s}\" in the model.");
        }
        return base.ConvertFrom(context, culture, value);
    }
}

/// <summary>One shape from a section library.</summary>
public sealed class LibrarySection
{
    public LibrarySection(string family, string name, SectionShape shape,
        double h, double b, double tw, double tf, double t, double d, double r,
        double a, double ix, double iy, double sx, double sy, double j, double mass,
        string library = SectionLibrary.European, string metricName = "",
        double c = 0, double lip = 0)
    {
        // A null library falls back to European and a null metric name to empty, so later string
        // comparisons never meet null.
        C = c; Lip = lip;
        Family = family; Name = name; Shape = shape;
        Library = library ?? SectionLibrary.European;
        MetricName = metricName ?? "";
        H = h; B = b; Tw = tw; Tf = tf; T = t; D = d; R = r;
        A = a; Ix = ix; Iy = iy; Sx = sx; Sy = sy; J = j; Mass = mass;
    }

    /// <summary>Which library it's from — "European (EN)", "American (AISC 16.0)" or "Cold-formed sections".</summary>
    public string Library { get; private set; }
    public string Family { get; private set; }
    public string Name { get; private set; }
    /// <summary>The name in the library it comes from; blank where the file gives none.</summary>
    public string MetricName { get; private set; }
    public SectionShape Shape { get; private set; }
    public double H { get; private set; }
    public double B { get; private set; }
    public double Tw { get; private set; }
    public double Tf { get; private set; }
    public double T { get; private set; }
    public double D { get; private set; }
    public double R { get; private set; }
    /// <summary>The file's own <c>c</c> column (in mm), 0 where it has none — see <see cref="WebC"/>.</summary>
    public double C { get; private set; }
    /// <summary>The edge stiffener depth (in mm), 0 for a section without one.</summary>
    public double Lip { get; private set; }
    /// <summary>The file's own <c>c</c> column where there is one, falling back to <c>tf+R</c> for the
    /// rolled I, channel and tee shapes.</summary>
    public double WebC => C > 0 ? C
        : ((Shape == SectionShape.WideFlange || Shape == SectionShape.Channel || Shape == SectionShape.Tee)
           && Tf > 0 && R > 0) ? Tf + R
        : 0;
    public double A { get; private set; }
    public double Ix { get; private set; }
    public double Iy { get; private set; }
    public double Sx { get; private set; }
    public double Sy { get; private set; }
    public double J { get; private set; }
    public double Mass { get; private set; }

    /// <summary>The single thickness value, where the library has one rather than two.</summary>
    public double Thickness => Tw > 0 ? Tw : T;
    /// <summary>
    /// Pipe rows carry their size in D, other shapes in H; whichever is positive wins.
    /// </summary>
    public double Depth => D > 0 ? D : H;

    /// <summary>Turn this into the <see cref="Section"/> it describes, with a section-table entry carrying
    /// the library's own properties.</summary>
    public Section ToSection(int id, int materialId)
    {
        Section section;
        // A cold-formed row first tries its family's own section object; if ForFamily gives none,
        // it falls back to a generic section for the shape, like every other row.
        if (Shape == SectionShape.ColdFormed && ColdFormedSection.ForFamily(Family) is { } cfs)
        {
            // A cold-formed family's own section.
            section = cfs;
        }
        else
        {
            section = Section.Create(Shape);
        }
        section.Id = id;
        section.Name = Name;
        section.MaterialId = materialId;
        // Typical dimensions are applied first and then overwritten below by the library's values.
        // Anything the library does not set keeps the typical value.
        section.ApplyTypicalDimensions();
        if (section is FlangedSection flanged)
        {
            // Library dimensions are in mm and the section stores metres; 0.001 turns, say, H =
            // 200 into 0.2.
            flanged.H = H * 0.001; flanged.B = B * 0.001;
            flanged.Tw = Tw * 0.001; flanged.Tf = Tf * 0.001;
            flanged.IsWelded = false;   // a rolled section, until it's changed
        }
        else if (section is AngleSection angle)
        {
            angle.H = H * 0.001; angle.B = B * 0.001; angle.T = T * 0.001;
        }
        else if (section is TubeSection tube)
        {
            tube.H = H * 0.001; tube.B = B * 0.001; tube.T = T * 0.001;
        }
        else if (section is PipeSection pipe)
        {
            pipe.D = D * 0.001; pipe.T = T * 0.001;
        }
        else if (section is GeneralSection general)
        {
            // Cold-formed sections are checked inside the general branch, so they get both
            // treatments. Their H, B and T are replaced only when all three are positive, so a row
            // with a missing dimension keeps the family's typical size.
            if (section is ColdFormedSection coldFormed && H > 0 && B > 0 && T > 0)
            { coldFormed.H = H * 0.001; coldFormed.B = B * 0.001; coldFormed.T = T * 0.001; }
            // The factors 1e-4 and 1e-8 match cm² and cm⁴ inputs going to m² and m⁴; the table
            // below uses the same scaling, plus 1e-6 for the section moduli.
            general.GeneralA = A * 0.0001;
            general.GeneralIx = Ix * 1e-8;
            general.GeneralIy = Iy * 1e-8;
        }
        section.RootRadius = R * 0.001;
        section.Table = new SectionTable
        {
            Family = Family,
            A = A * 0.0001,
            Ix = Ix * 1e-8,
            Iy = Iy * 1e-8,
            Sx = Sx * 1e-6,
            Sy = Sy * 1e-6,
            J = J * 1e-8,
            R = R * 0.001,
            C = WebC * 0.001,
            MassPerMetre = Mass,
            Lip = Lip * 0.001,
        };
        // Where the library gives no J, a cold-formed section takes its own from its pieces.
        if (section is ColdFormedSection cfsTorsion && J <= 0 && cfsTorsion.T > 0)
            cfsTorsion.GeneralJ = cfsTorsion.PieceJ();
        // Torsion J from the pieces is computed only after the dimensions above are set. A zero or
        // negative library J counts as absent.
        return section;
    }
}

/// <summary>The embedded section libraries, parsed once.</summary>
public static class SectionLibrary
{
    public const string European = "European (EN)";
    public const string American = "American (AISC 16.0)";
    /// <summary>The cold-formed sections, read from <c>ColdFormedSections.txt</c>.</summary>
    public const string ColdFormed = "Cold-formed sections";

    /// <summary>
    /// Filled on the first read of All and reused afterwards, so the three resources are read and
    /// parsed at most once per run unless two first reads overlap.
    /// </summary>
    static List<LibrarySection>? _all;
    public static IReadOnlyList<LibrarySection> All => _all ??= Load();

    /// <summary>Every family of every library, in the files' own order.</summary>
    public static IReadOnlyList<string> Families => FamiliesOf(null);

    /// <summary>The families of one library (<c>null</c> for all of them), in the file's own order.</summary>
    public static IReadOnlyList<string> FamiliesOf(string? library)
    {
        // Contains keeps each family once, at its first appearance, which preserves file order.
        // The scan is linear per row, so it is quadratic in the library size.
        var result = new List<string>();
        foreach (LibrarySection s in All)
            if ((library == null || s.Library == library) && !result.Contains(s.Family)) result.Add(s.Family);
        return result;
    }

    /// <summary>The shape named by a section — its full section name from the library.</summary>
    public static LibrarySection? Find(string name) => ExchangeUtil.Library(name);

    /// <summary>
    /// A null library returns every section, the same rule FamiliesOf uses.
    /// </summary>
    public static List<LibrarySection> In(string library)
    {
        var result = new List<LibrarySection>();
        foreach (LibrarySection s in All) if (library == null || s.Library == library) result.Add(s);
        return result;
    }

    public static readonly string[] Libraries = { European, American, ColdFormed };

    static List<LibrarySection> Load()
    {
        // Libraries are appended in a fixed order, European, then American, then cold-formed,
        // which sets the order of All and of the family lists.
        var result = Parse(ReadResource("SectionLibrary.txt"), European);
        result.AddRange(Parse(ReadResource("AiscShapes.txt"), American));
        result.AddRange(Parse(ReadResource("ColdFormedSections.txt"), ColdFormed));
        return result;
    }

    /// <summary>
    /// A resource whose embedded name ends with the file name counts as a match; the first such
    /// name wins. With no match, the empty string is returned, which Parse turns into an empty
    /// list.
    /// </summary>
    static string ReadResource(string file)
    {
        var asm = System.Reflection.Assembly.GetExecutingAssembly();
        // Matched by suffix rather than the exact embedded name.
        foreach (string name in asm.GetManifestResourceNames())
        {
            if (!name.EndsWith(file, StringComparison.OrdinalIgnoreCase)) continue;
            using Stream s = asm.GetManifestResourceStream(name)!;
            using var reader = new StreamReader(s);
            return reader.ReadToEnd();
        }
        return "";
    }

    /// <summary>Parse one library's text: <c>#</c> lines are comments, the first other line is a header,
    /// then one <c>|</c>-separated row per shape. Rows with fewer than seventeen columns or a shape that
    /// isn't a <see cref="SectionShape"/> are skipped.</summary>
    public static List<LibrarySection> Parse(string text, string library = SectionLibrary.European)
    {
        var result = new List<LibrarySection>();
        bool header = true;
        // Splitting on '\n' and then trimming also drops a trailing '\r', so files with either
        // line ending parse the same.
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // The first line that is neither blank nor a comment is treated as the column header
            // and skipped, whatever it contains.
            if (header) { header = false; continue; }
            string[] c = line.Split('|');
            // Seventeen columns, then optionally the metric name, the c column and the lip.
            if (c.Length < 17 || !Enum.TryParse(c[2], out SectionShape shape)) continue;
            // Columns 0–2 are family, name and shape. Columns 3–16 map in order to h, b, tw, tf,
            // t, d, r, a, ix, iy, sx, sy, j and mass. Family and name are used untrimmed; only the
            // metric name is trimmed.
            result.Add(new LibrarySection(
                c[0], c[1], shape,
                Num(c, 3), Num(c, 4), Num(c, 5), Num(c, 6), Num(c, 7), Num(c, 8), Num(c, 9),
                Num(c, 10), Num(c, 11), Num(c, 12), Num(c, 13), Num(c, 14), Num(c, 15), Num(c, 16),
                library, c.Length > 17 ? c[17].Trim() : "",
                c.Length > 18 ? Num(c, 18) : 0, c.Length > 19 ? Num(c, 19) : 0));
        }
        return result;
    }

    /// <summary>
    /// Blank or unreadable cells read as 0, so a shape without, say, a D value gets D = 0 rather
    /// than being skipped.
    /// </summary>
    static double Num(string[] c, int i)
        => double.TryParse(c[i], System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0;
}


/// <summary>Seismic design inputs (ASCE 7 §11.4, §12.8).</summary>
public sealed class SeismicSettings
{
    public bool Orthogonal { get; set; }
    public int MassSource { get; set; }
    /// <summary>Design spectral accelerations and the long-period transition period (ASCE 7 §11.4).</summary>
    public double SDS { get; set; } = 1.0;
    public double SD1 { get; set; } = 0.6;
    public double S1 { get; set; } = 0.6;
    public double TL { get; set; } = 8;
    public double R { get; set; } = 8;
    public double Cd { get; set; } = 5.5;
    public double Ie { get; set; } = 1.0;
    public double Rho { get; set; } = 1.0;
    /// <summary>Modal damping ratio ξ (e.g., 0.02 for steel, 0.05 for concrete).</summary>
    public double Damping { get; set; } = 0.05;
    /// <summary>Number of RSA modes to include.</summary>
    public int Modes { get; set; } = 12;
    public PeriodSystem System { get; set; } = PeriodSystem.Other;
    /// <summary>Allowable story drift/height ratio (ASCE 7 Table 12.12-1).</summary>
    public double DriftLimit { get; set; } = 0.02;
    public bool AutoModes { get; set; } = true;
    public bool AccidentalTorsion { get; set; } = true;
    public bool AmplifyTheta { get; set; } = true;

    /// <summary>
    /// Every property is a value type, so the shallow copy shares nothing with the original.
    /// </summary>
    public SeismicSettings Clone() => (SeismicSettings)MemberwiseClone();

    // ASCE 7 §11.4.6's spectrum corner periods.
    [System.Text.Json.Serialization.JsonIgnore]
    public double T0 => SDS > 0 ? 0.2 * SD1 / SDS : 0;
    /// <summary>
    /// With the defaults SDS = 1.0 and SD1 = 0.6, T0 = 0.12 s and TS = 0.6 s. A zero SDS gives 0
    /// for both rather than dividing by zero.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double TS => SDS > 0 ? SD1 / SDS : 0;

    /// <summary>
    /// Four branches: a linear rise from 0.4·SDS at T = 0 to SDS at T0, a plateau to TS, then SD1/T
    /// to TL, then SD1·TL/T². With the defaults, T = 1 s gives 0.6 and T = 10 s gives 0.6·8/100 =
    /// 0.048. The Math.Max guard keeps the rise finite when T0 is 0.
    /// </summary>
    public double Sa(double T)
    {
        if (T < T0) return SDS * (0.4 + 0.6 * T / Math.Max(T0, 1e-12));
        if (T <= TS) return SDS;
        if (T <= TL) return SD1 / T;
        return SD1 * TL / (T * T);
    }

    /// <summary>ASCE 7-22 Table 12.8-2's <c>Ct</c> and <c>x</c>, by the chosen structural system.</summary>
    public void PeriodCoefficients(out double ct, out double x)
    {
        // Any system without its own case, including Other, takes the last pair.
        switch (System)
        {
            case PeriodSystem.SteelMomentFrame:    ct = 0.0724; x = 0.8;  break;
            case PeriodSystem.ConcreteMomentFrame: ct = 0.0466; x = 0.9;  break;
            case PeriodSystem.BracedEbfBrbf:       ct = 0.0731; x = 0.75; break;
            default:                               ct = 0.0488; x = 0.75; break;   // all other systems
        }
    }

    /// <summary>§12.8.2's <c>Cu</c>, interpolated on <c>SD1</c> — Table 12.8-1.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double Cu
    {
        get
        {
            double sd1 = SD1;
            // Each band runs linearly between the table points and meets the next at its edge. SD1
            // = 0.25 gives 1.5 − 0.5·0.1 = 1.45, and SD1 = 0.125 gives 1.7 − 0.5·0.1 = 1.65. SD1
            // of 0.1 or below stays at 1.7.
            if (sd1 >= 0.3) return 1.4;
            if (sd1 >= 0.2) return 1.5 - (sd1 - 0.2) / 0.1 * 0.1;
            if (sd1 >= 0.15) return 1.6 - (sd1 - 0.15) / 0.05 * 0.1;
            if (sd1 >= 0.1) return 1.7 - (sd1 - 0.1) / 0.05 * 0.1;
            return 1.7;
        }
    }

    /// <summary>
    /// ASCE 7-22 §12.8.1(2) / Eq. 12.8-2, limited by Eq. 12.8-3 (Cs ≤ SD1/(T·R/Ie) for T ≤ TL, else
    /// SD1·TL/(T²·R/Ie)) and Eq. 12.8-5 (Cs ≥ 0.044·SDS·Ie ≥ 0.01), plus Eq. 12.8-6 (Cs ≥ 0.5·S1/(R/Ie))
    /// when S1 ≥ 0.6. <paramref name="how"/> reports which value won.
    /// </summary>
    public double Cs(double T, out string how)
    {
        // Example with the defaults (R/Ie = 8) and T = 1 s: SDS/r = 0.125 is capped to 0.6/8 =
        // 0.075. The floor is max(0.044, 0.01, 0.5·0.6/8 = 0.0375) = 0.044, so Cs = 0.075. At T =
        // 2 s the cap is 0.0375, which the floor raises to 0.044.
        double r = R / Ie;
        double cs = SDS / r;
        how = $"Cs = SDS/(R/Ie) = {cs:0.####}";
        // At T = 0 the cap is an infinite double rather than an exception, so no cap applies.
        double cap = T <= TL ? SD1 / (T * r) : SD1 * TL / (T * T * r);
        if (cap < cs) { cs = cap; how += $" → limited to {(T <= TL ? "SD1/(T·R/Ie)" : "SD1·TL/(T²·R/Ie)")} = {cs:0.####}"; }
        double floor = Math.Max(0.044 * SDS * Ie, 0.01);
        if (S1 >= 0.6) floor = Math.Max(floor, 0.5 * S1 / r);
        // The floor is applied after the cap, so when they conflict the floor wins.
        if (cs < floor) { cs = floor; how += $" → at least {floor:0.####} (Eq. 12.8-5{(S1 >= 0.6 ? "/12.8-6" : "")})"; }
        return cs;
    }
}

/// <summary>A plate/shell section of the model.</summary>
public sealed class ShellSection
{
    public int Id { get; set; }
    public string Name { get; set; } = "Slab 200";
    public int MaterialId { get; set; } = 1;
    /// <summary>Thickness, metres.</summary>
    public double Thickness { get; set; } = 0.2;
    public ShellKind Kind { get; set; } = ShellKind.Shell;
    /// <summary>The section's kind; <c>null</c> leaves it to <see cref="TypeOf"/>.</summary>
    public ShellSectionType? Type { get; set; }
    /// <summary>The resolved kind: <see cref="Type"/> if set, else a stud wall, a concrete slab or a plain shell.</summary>
    public ShellSectionType TypeOf(Materials.Material? material) =>
        Type ?? (StudWall ? ShellSectionType.StudWall
            : material?.Type == MaterialType.Concrete ? ShellSectionType.ReinforcedConcrete : ShellSectionType.Isotropic);
    /// <summary>A laminate with at least one ply.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsLaminate => Type == ShellSectionType.Laminated && Plies != null && Plies.Count > 0;
    /// <summary>
    /// Read only through IsLaminate, which also needs Type set to Laminated; plies on any other
    /// kind are kept but ignored there.
    /// </summary>
    public List<Ply> Plies { get; set; } = new List<Ply>();
    /// <summary>Whether the section carries the reinforcement layers described below.</summary>
    public bool Reinforced { get; set; }
    /// <summary>Cover to the bar centroids, mm. <c>null</c> falls back to the material's.</summary>
    public double? CoverMm { get; set; }
    /// <summary><see cref="CoverMm"/>, falling back to the material's own, or 40 mm without a material.</summary>
    public double CoverFor(Materials.Material? m) => CoverMm ?? (m != null ? Materials.ConcreteMaterial.Of(m).CoverMm : 40);
    /// <summary>Cover of the top and bottom layers, mm.</summary>
    public double CoverTop { get; set; } = 20;
    /// <summary>
    /// CoverTop and CoverBottom feed EffectiveDepth and the reinforcement text; CoverMm is the
    /// separate single cover used by CoverFor.
    /// </summary>
    public double CoverBottom { get; set; } = 20;
    /// <summary>Whether the x bars are the outer layer on each face.</summary>
    public bool OuterX { get; set; } = true;
    /// <summary>A stud wall rather than a plain shell.</summary>
    public bool StudWall { get; set; }
    /// <summary>The section the wall's studs use.</summary>
    public int StudSectionId { get; set; }
    /// <summary>The wall's nominal shear strength for seismic design.</summary>
    public double NominalShearSeismic { get; set; }
    /// <summary>The same, for wind.</summary>
    public double NominalShearWind { get; set; }
    public ShellSection Clone()
    {
        // MemberwiseClone would share the ply list, so a fresh list of cloned plies replaces it. A
        // null list becomes an empty one.
        var c = (ShellSection)MemberwiseClone();
        c.Plies = new List<Ply>();
        if (Plies != null) foreach (Ply p in Plies) c.Plies.Add(p.Clone());
        return c;
    }

    /// <summary>The bar size and spacing (mm) of each of the four layers: top x, top y, bottom x,
    /// bottom y — see <see cref="Bar"/>/<see cref="Spacing"/>.</summary>
    public string BarTopX { get; set; } = "No. 13";
    public string BarTopY { get; set; } = "No. 13";
    public string BarBottomX { get; set; } = "No. 13";
    public string BarBottomY { get; set; } = "No. 13";
    public double SpacingTopX { get; set; } = 200;
    public double SpacingTopY { get; set; } = 200;
    public double SpacingBottomX { get; set; } = 200;
    public double SpacingBottomY { get; set; } = 200;

    /// <summary>Layer 0–3's bar size: top x, top y, bottom x, bottom y.</summary>
    public string Bar(int layer) => layer switch
    {
        0 => BarTopX,
        1 => BarTopY,
        2 => BarBottomX,
        _ => BarBottomY,
    };

    /// <summary>Layer 0–3's bar spacing, mm.</summary>
    public double Spacing(int layer) => layer switch
    {
        0 => SpacingTopX,
        1 => SpacingTopY,
        2 => SpacingBottomX,
        _ => SpacingBottomY,
    };

    /// <summary>A layer's steel area, mm² per metre width; 0 where unreinforced or unreadable.</summary>
    public double As(int layer)
    {
        // Spacing is in mm, so area × 1000 / spacing gives mm² per metre. For example, No. 13 (129
        // mm²) at 200 mm gives 645 mm²/m. An unknown bar name or zero spacing yields 0.
        double area = RebarSizes.Area(Bar(layer));
        double spacing = Spacing(layer);
        return Reinforced && area > 0 && spacing > 0 ? area * 1000 / spacing : 0;
    }

    /// <summary>A layer's effective depth, mm, measured from the opposite face.</summary>
    public double EffectiveDepth(int layer)
    {
        // Layers 0–1 are the top face, 2–3 the bottom, and even layers run in x. The bar's own
        // layer sits under the perpendicular bar on the same face unless it is the outer one.
        double depth = Thickness * 1000;
        bool top = layer < 2;
        bool xLayer = layer % 2 == 0;
        double cover = top ? CoverTop : CoverBottom;
        double bar = RebarSizes.Diameter(Bar(layer));
        // The perpendicular layer on the same face: 0 pairs with 1, and 2 with 3.
        double other = RebarSizes.Diameter(Bar(top ? (xLayer ? 1 : 0) : (xLayer ? 3 : 2)));
        // A layer is outer when its direction matches OuterX. For example, a 200 mm slab with
        // cover 20 and No. 13 bars (12.7 mm): top x, outer, gives 200 − 20 − 6.35 = 173.65; top y,
        // inner, gives 200 − 20 − 12.7 − 6.35 = 160.95.
        bool outer = xLayer == OuterX;
        return depth - cover - (outer ? 0 : other) - bar / 2;
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string ReinforcementText
    {
        get
        {
            // Each layer shows as "bar @ spacing", or "–" when its name is unreadable or its
            // spacing is not positive.
            if (!Reinforced) return "reinforcement not given";
            string Layer(int k) => RebarSizes.Area(Bar(k)) > 0 && Spacing(k) > 0 ? $"{Bar(k)} @ {Spacing(k):0}" : "–";
            return $"+z: x {Layer(0)}, y {Layer(1)}; −z: x {Layer(2)}, y {Layer(3)} (mm); cover {CoverTop:0} / {CoverBottom:0} mm";
        }
    }

    /// <summary>Stud spacing, metres — 16 in o.c. by default.</summary>
    public double StudSpacing { get; set; } = 16 * 0.0254;
    /// <summary>Number of studs at each end of the wall.</summary>
    public int EndStuds { get; set; } = 2;
    /// <summary>Whether the wall has top and bottom tracks.</summary>
    public bool Plates { get; set; } = true;
    /// <summary>Number of sheathed faces.</summary>
    public int SheathedFaces { get; set; } = 1;
    /// <summary>Sheathing thickness, metres — 15/32 in by default.</summary>
    public double SheathingThickness { get; set; } = 0.01190625;
    /// <summary>Apparent shear stiffness of the sheathed wall.</summary>
    public double Ga { get; set; } = 2276.6488503937007;
}

/// <summary>Standard bar sizes by name, with nominal diameter (mm) and area (mm²).</summary>
public static class RebarSizes
{
    // US (#3 … #11), soft-metric (No. 10 … No. 36) and metric (Ø6 … Ø40) names, each mapped to its
    // nominal diameter (mm) and area (mm²).
    private static Dictionary<string, double[]> Build()
    {
        // (bar number, diameter, area) per US size.
        var us = new double[,]
        {
            { 3, 9.5, 71 }, { 4, 12.7, 129 }, { 5, 15.9, 199 }, { 6, 19.1, 284 },
            { 7, 22.2, 387 }, { 8, 25.4, 510 }, { 9, 28.7, 645 }, { 10, 32.3, 819 }, { 11, 35.8, 1006 },
        };
        // Paired by index with the US rows, so #3 and "No. 10" share one array. For example, #4,
        // "No. 13" and "No.13" all give 12.7 mm and 129 mm².
        var imperial = new[] { "10", "13", "16", "19", "22", "25", "29", "32", "36" };
        // Case-insensitive keys, so "no. 13" and "ø16" also resolve.
        var table = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < us.GetLength(0); i++)
        {
            double[] v = { us[i, 1], us[i, 2] };
            // The bar number is cast to int so the key is "#3", not a decimal form.
            table["#" + ((int)us[i, 0]).ToString()] = v;
            table["No. " + imperial[i]] = v;
            table["No." + imperial[i]] = v;
        }
        // Metric bars, area πd²/4.
        foreach (int m in new[] { 6, 8, 10, 12, 14, 16, 18, 20, 22, 25, 28, 32, 36, 40 })
            table["Ø" + m.ToString()] = new[] { m, Math.PI * m * m / 4 };
        return table;
    }

    /// <summary>
    /// Built once when the class is first used; every lookup reads this table.
    /// </summary>
    private static readonly Dictionary<string, double[]> Table = Build();

    /// <summary>
    /// The table accepts more names than this list holds: Ø18, Ø22, Ø28 and Ø36, and the "No.13"
    /// form without a space, are accepted but not listed.
    /// </summary>
    public static readonly string[] Names = { "#3", "#4", "#5", "#6", "#7", "#8", "#9", "#10", "#11", "No. 10", "No. 13", "No. 16", "No. 19", "No. 22", "No. 25", "No. 29", "No. 32", "No. 36", "Ø6", "Ø8", "Ø10", "Ø12", "Ø14", "Ø16", "Ø20", "Ø25", "Ø32", "Ø40" };

    /// <summary>A known name, else the name's digits read as a diameter in mm (4–60).</summary>
    private static double[]? Find(string name)
    {
        // Null or blank names return null, which Diameter and Area turn into 0.
        if (string.IsNullOrWhiteSpace(name)) return null;
        string key = name.Trim();
        if (Table.TryGetValue(key, out double[]? hit)) return hit;
        // Dropping spaces lets "# 4" find "#4" and "Ø 16" find "Ø16".
        if (Table.TryGetValue(key.Replace(" ", ""), out hit)) return hit;
        // Every digit and dot is kept, so "T16" reads as a 16 mm bar with area π·16²/4 ≈ 201 mm²,
        // and "#12", not in the table, reads as 12 mm. Strings with two dots fail to parse and
        // give null.
        string digits = "";
        foreach (char ch in key) if (char.IsDigit(ch) || ch == '.') digits += ch;
        if (digits.Length > 0 && double.TryParse(digits, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double d) && d is >= 4 and <= 60)
            return new[] { d, Math.PI * d * d / 4 };
        return null;
    }

    /// <summary>The bar's nominal diameter (mm), or 0 for an unreadable/unknown size name.</summary>
    public static double Diameter(string name) { double[]? b = Find(name); return b != null ? b[0] : 0; }
    /// <summary>The bar's area (mm²), or 0 for an unreadable/unknown size name.</summary>
    public static double Area(string name) { double[]? b = Find(name); return b != null ? b[1] : 0; }
}
