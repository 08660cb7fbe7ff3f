/*
 * Holds the stored, JSON-ready form of a 3D frame model and copies member design settings and
 * materials between that form and the live model. Most classes are plain property bags that
 * System.Text.Json fills through their default constructors, so property initializers act as
 * defaults for any key missing from the stored data. Only MemberDesignDto and MaterialDto carry
 * logic: a static From that reads a live object and an apply or build method that writes one back.
 * Several optional fields are written as null when the live value equals its default, and reading
 * them back restores that default, so the two directions have to keep the same default values.
 */
namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// Stored form of one line member. N1 and N2 hold node ids and SectionId holds a section id,
    /// all kept as plain integers and not checked here, so they must match ids stored elsewhere in
    /// the same model.
    /// </summary>
    public sealed class MemberDto3D
    {
        public int Id { get; set; }
        public int N1 { get; set; }
        public int N2 { get; set; }
        public int SectionId { get; set; }
        public LineElementKind Kind { get; set; }
        public double Beta { get; set; }
        public int Mesh { get; set; }
        public string? Group { get; set; }
        public int? Host { get; set; }
        /// <summary>
        /// Defaults to "Line", so stored data without this key reads back as a line member.
        /// </summary>
        public string Type { get; set; } = "Line";
        public double Bulge { get; set; }
        public double[]? Normal { get; set; }
        public List<double>? FitPoints { get; set; }
        public bool[]? ReleaseI { get; set; }
        public bool[]? ReleaseJ { get; set; }
        public double[]? SpringI { get; set; }
        public double[]? SpringJ { get; set; }
        public double? OffsetI { get; set; }
        public double? OffsetJ { get; set; }
        public double? RigidFactor { get; set; }
        public bool? TensionOnly { get; set; }
        public List<MemberLoadDto3D>? Loads { get; set; }
        /// <summary>
        /// Filled through MemberDesignDto.From when saving and applied with MemberDesignDto.ApplyTo
        /// when loading.
        /// </summary>
        public MemberDesignDto? Design { get; set; }
    }

    public sealed class OpeningDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Starts as an empty list, so an opening built in code or read without this key always has
        /// a list to add to.
        /// </summary>
        public List<int> Nodes { get; set; } = new();
    }

    public sealed class AreaDto
    {
        public int Id { get; set; }
        public List<int> Nodes { get; set; } = new();
        public double Thickness { get; set; }
        public int MaterialId { get; set; }
        public ShellKind Kind { get; set; }
        public double Mesh { get; set; }
        public double Angle { get; set; }
        public bool Flip { get; set; }
        public string? Group { get; set; }
        public int? ShellSection { get; set; }
        public List<AreaLoadDto>? Loads { get; set; }
    }

    public sealed class AreaLoadDto
    {
        public int Case { get; set; }
        public double Pressure { get; set; }
        /// <summary>
        /// G is an optional array kept alongside the scalar Pressure, and both are carried for the
        /// load case named by Case.
        /// </summary>
        public double[]? G { get; set; }
    }

    public sealed class MemberLoadDto3D
    {
        public int Case { get; set; }
        public double Wx { get; set; }
        public double Wy { get; set; }
        public double Wz { get; set; }
        public LoadAxes Axes { get; set; }
        public List<PatchDto3D>? Patches { get; set; }
        public List<PointLoadDto3D>? Points { get; set; }
        public double DeltaT { get; set; }
        public double DeltaTGradient { get; set; }
        public double DeltaTGradientZ { get; set; }
    }

    public sealed class PatchDto3D
    {
        public double Start { get; set; }
        /// <summary>
        /// End defaults to 1.0 while Start defaults to 0, so a patch stored without either key runs
        /// from 0 to 1.
        /// </summary>
        public double End { get; set; } = 1.0;
        public double[]? W1 { get; set; }
        public double[]? W2 { get; set; }
        public LoadAxes Axes { get; set; }
    }

    public sealed class PointLoadDto3D
    {
        public double Position { get; set; }
        public double[]? P { get; set; }
        public double[]? M { get; set; }
        public LoadAxes Axes { get; set; }
    }

    public sealed class WorkPlaneDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public WorkPlaneKind Kind { get; set; }
        public double[]? Origin { get; set; }
        public double[]? U { get; set; }
        public double[]? V { get; set; }
        public double GridSpacing { get; set; }
        public double GridSpacingV { get; set; }
        public double GridExtent { get; set; }
        public double[]? GridLinesU { get; set; }
        public double[]? GridLinesV { get; set; }
    }

    public sealed class GridDto3D
    {
        public List<GridLineDto>? X { get; set; }
        public List<GridLineDto>? Y { get; set; }
        public List<GridLineDto>? Z { get; set; }
        /// <summary>
        /// Defaults to true, so dimensions stay on when the key is missing.
        /// </summary>
        public bool ShowDimensions { get; set; } = true;
    }

    public sealed class UnitsDto
    {
        /// <summary>
        /// Force and Length default to kN and m when the stored data has no units.
        /// </summary>
        public ForceUnit Force { get; set; } = ForceUnit.kN;
        public LengthUnit Length { get; set; } = LengthUnit.m;
    }

    public sealed class LoadCaseDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public LoadCaseType Type { get; set; }
        public double SelfWeight { get; set; }
        public string? Description { get; set; }
        public string? Spectrum { get; set; }
    }

    public sealed class CombinationDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public CombinationType Type { get; set; }
        public double TimeEffect { get; set; }
        public List<TermDto>? Terms { get; set; }
        /// <summary>
        /// Nullable, so older or minimal data without this key reads back as null and not as false.
        /// </summary>
        public bool? NotInDesign { get; set; }
    }

    public sealed class TermDto
    {
        public int Case { get; set; }
        public double Factor { get; set; }
    }

    public sealed class GridLineDto
    {
        public string? Label { get; set; }
        public double Coordinate { get; set; }
    }

    /// <summary>
    /// Member design settings in stored form. Several fields are nullable so that From can leave
    /// out values that equal their defaults.
    /// </summary>
    public sealed class MemberDesignDto
    {
        public double K { get; set; }
        public double Kx { get; set; }
        public double Ky { get; set; }
        public double Lx { get; set; }
        public double Ly { get; set; }
        public double Lb { get; set; }
        public double Cb { get; set; }
        public double Cm { get; set; }
        public double? AnAg { get; set; }
        public double? U { get; set; }
        /// <summary>
        /// A new instance starts at 240, and ApplyTo copies this value as it is, with no null
        /// fallback, unlike the other limits.
        /// </summary>
        public double DeflectionLimit { get; set; } = 240;
        public double? LiveDeflectionLimit { get; set; }
        public double? DriftWind { get; set; }
        public double? DriftSeismic { get; set; }
        public double? LDefZ { get; set; }
        public double? LDefX { get; set; }
        public double? LDefY { get; set; }
        public bool? DefRelative { get; set; }
        public MemberRole Role { get; set; }
        public bool? Designed { get; set; }
        public double CM { get; set; }
        public double Ct { get; set; }
        public double Ci { get; set; }
        public double Cr { get; set; }
        public double CF { get; set; }
        public double CoverMm { get; set; }
        public double RhoPct { get; set; }
        public double BetaDns { get; set; }
        public bool Welded { get; set; }
        public int? Connectors { get; set; }

        /// <summary>
        /// Builds the stored design settings from a live member, turning values that equal their
        /// ApplyTo defaults into null. For example, DesignU of 1.0 becomes a null U, DriftLimitWind
        /// of 400 becomes null, and DesignConnectors of 2 becomes null. K and LDefX are never set
        /// here, so saved data always takes the Kx branch of ApplyTo whenever Kx is positive.
        /// </summary>
        public static MemberDesignDto From(Member m) =>
            new()
            {
                Kx = m.DesignKx, Ky = m.DesignKy, Lx = m.DesignLx, Ly = m.DesignLy,
                Lb = m.DesignLb, Cb = m.DesignCb, Cm = m.DesignCm,
                AnAg = m.DesignNetRatio == 1.0 ? null : m.DesignNetRatio,
                U = m.DesignU == 1.0 ? null : m.DesignU,
                DeflectionLimit = m.DeflectionLimit,
                LiveDeflectionLimit = m.LiveDeflectionLimit,
                Role = m.DesignRole,
                Designed = m.Designed,
                DriftWind = m.DriftLimitWind == 400 ? null : m.DriftLimitWind,
                DriftSeismic = m.DriftLimitSeismic == 200 ? null : m.DriftLimitSeismic,
                CM = m.DesignCM, Ct = m.DesignCt, Ci = m.DesignCi, Cr = m.DesignCr, CF = m.DesignCF,
                CoverMm = m.DesignCoverMm, RhoPct = m.DesignRhoPct, BetaDns = m.DesignBetaDns,
                Welded = m.DesignWelded,
                Connectors = m.DesignConnectors == 2 ? null : m.DesignConnectors,
                LDefZ = m.DeflectionLengthZ > 0 ? m.DeflectionLengthZ : null,
                LDefY = m.DeflectionLengthY > 0 ? m.DeflectionLengthY : null,
                DefRelative = m.DeflectionRelative ? true : null,
            };

        /// <summary>
        /// Writes the stored settings onto a live member. Every nullable field falls back to a
        /// fixed value, so a missing key resets the member to that value and does not keep the
        /// member's current setting.
        /// </summary>
        public void ApplyTo(Member m)
        {
            // A positive Kx selects the full set of per-axis values. A zero Ky then becomes 1.0,
            // so Kx 1.2 with Ky 0 gives DesignKy 1.0.
            if (Kx > 0)
            {
                m.DesignKx = Kx;
                m.DesignKy = Ky > 0 ? Ky : 1.0;
                m.DesignLx = Lx; m.DesignLy = Ly; m.DesignLb = Lb;
            }
            else
            {
                // When Kx is zero or negative, only K and Lb are read. DesignKx takes K, or 1.0 if
                // K is not positive; DesignLy and DesignLb both take Lb; DesignKy and DesignLx
                // keep whatever the member already had.
                m.DesignKx = K > 0 ? K : 1.0; m.DesignLy = Lb; m.DesignLb = Lb;
            }
            m.DesignCb = Cb; m.DesignCm = Cm;
            m.DeflectionLimit = DeflectionLimit;
            // These null fallbacks match the values that From turns into null, so saving and then
            // loading gives back the same numbers.
            m.DesignNetRatio = AnAg ?? 1.0;
            m.DesignU = U ?? 1.0;
            // LiveDeflectionLimit falls back to 360.0 when null. From writes this limit without
            // turning it into null, so the fallback only applies when the key is missing from the
            // stored data.
            m.LiveDeflectionLimit = LiveDeflectionLimit ?? 360.0;
            m.DriftLimitWind = DriftWind ?? 400.0;
            m.DriftLimitSeismic = DriftSeismic ?? 200.0;
            m.DesignRole = Role;
            // A missing Designed flag reads back as true.
            m.Designed = Designed ?? true;
            m.DesignCM = CM; m.DesignCt = Ct; m.DesignCi = Ci; m.DesignCr = Cr; m.DesignCF = CF;
            m.DesignCoverMm = CoverMm; m.DesignRhoPct = RhoPct; m.DesignBetaDns = BetaDns;
            m.DesignWelded = Welded;
            m.DesignConnectors = Connectors ?? 2;
            // LDefZ wins. If it is null, LDefX is used, and if both are missing the length is 0.0.
            // From only writes LDefZ, and only when the length is above zero.
            m.DeflectionLengthZ = LDefZ ?? LDefX ?? 0.0;
            m.DeflectionLengthY = LDefY ?? 0.0;
            // From writes true or null and never false, so a missing key means false.
            m.DeflectionRelative = DefRelative ?? false;
        }
    }

    /// <summary>
    /// Stored form of a material. It holds the properties of every material family in one flat
    /// record, and Type decides which of them ToMaterial reads back.
    /// </summary>
    public sealed class MaterialDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public double E { get; set; }
        public double Nu { get; set; }
        public double UnitWeight { get; set; }
        public double Alpha { get; set; }
        public SOLLAVIK.Frame3D.Materials.MaterialType? Type { get; set; }
        public string? Grade { get; set; }
        public double Fy { get; set; }
        public double Fu { get; set; }
        public double Ftu { get; set; }
        public double Fty { get; set; }
        public double Fcy { get; set; }
        public double Fsu { get; set; }
        public bool ArtificiallyAged { get; set; }
        public double Fb { get; set; }
        public double Ft { get; set; }
        public double Fv { get; set; }
        public double Fc { get; set; }
        public double Emin { get; set; }
        public bool Glulam { get; set; }
        public double CF { get; set; }
        public double CM { get; set; }
        public double Ct { get; set; }
        public double Cr { get; set; }
        public double Ci { get; set; }
        public double Fc28 { get; set; }
        public double FyRebar { get; set; }
        public double Lambda { get; set; }
        public double CoverMm { get; set; }
        public double RhoColumnPct { get; set; }
        public double FtuW { get; set; }
        public double FtyW { get; set; }
        public double FcyW { get; set; }
        public double FsuW { get; set; }
        public double BetaDns { get; set; }
        public double E2 { get; set; }
        public double G12 { get; set; }
        public double G13 { get; set; }
        public double G23 { get; set; }
        public double E3 { get; set; }
        public double Nu13 { get; set; }
        public double Nu23 { get; set; }
        /// <summary>
        /// The composite strength values are left out of the JSON when null, so materials that are
        /// not composite store no such keys.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public double? Xt { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public double? Xc { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public double? Yt { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public double? Yc { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public double? S12 { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public double? S13 { get; set; }

        /// <summary>
        /// Reads every family's properties through each family's Of accessor, whatever Type the
        /// material has, and stores them all in one record.
        /// </summary>
        public static MaterialDto From(SOLLAVIK.Frame3D.Materials.Material m)
        {
            var s = SOLLAVIK.Frame3D.Materials.SteelMaterial.Of(m);
            var a = SOLLAVIK.Frame3D.Materials.AluminumMaterial.Of(m);
            var tm = SOLLAVIK.Frame3D.Materials.TimberMaterial.Of(m);
            var c = SOLLAVIK.Frame3D.Materials.ConcreteMaterial.Of(m);
            // cm is null unless the material is a CompositeMaterial. In that case the composite
            // stiffness fields store 0 and the strength fields stay null, so they are left out of
            // the JSON.
            var cm = m as SOLLAVIK.Frame3D.Materials.CompositeMaterial;
            return new MaterialDto
            {
                Id = m.Id, Name = m.Name, E = m.E, Nu = m.Nu, UnitWeight = m.UnitWeight, Alpha = m.Alpha,
                Type = m.Type, Grade = m.Grade, Fy = s.Fy, Fu = s.Fu,
                Ftu = a.Ftu, Fty = a.Fty, Fcy = a.Fcy, Fsu = a.Fsu, ArtificiallyAged = a.ArtificiallyAged,
                FtuW = a.FtuW, FtyW = a.FtyW, FcyW = a.FcyW, FsuW = a.FsuW,
                Fb = tm.Fb, Ft = tm.Ft, Fv = tm.Fv, Fc = tm.Fc, Emin = tm.Emin, Glulam = tm.Glulam,
                CF = tm.CF, CM = tm.CM, Ct = tm.Ct, Cr = tm.Cr, Ci = tm.Ci,
                Fc28 = c.Fc28, FyRebar = c.FyRebar, Lambda = c.Lambda, CoverMm = c.CoverMm,
                RhoColumnPct = c.RhoColumnPct, BetaDns = c.BetaDns,
                E2 = cm?.E2 ?? 0, G12 = cm?.G12 ?? 0, G13 = cm?.G13 ?? 0, G23 = cm?.G23 ?? 0,
                E3 = cm?.E3 ?? 0, Nu13 = cm?.Nu13 ?? 0, Nu23 = cm?.Nu23 ?? 0,
                Xt = cm?.Xt, Xc = cm?.Xc, Yt = cm?.Yt, Yc = cm?.Yc, S12 = cm?.S12, S13 = cm?.S13,
            };
        }

        /// <summary>
        /// Rebuilds a live material. It creates it from Type, copies the shared properties, then
        /// sets only the properties of the family the created object belongs to.
        /// </summary>
        public SOLLAVIK.Frame3D.Materials.Material ToMaterial()
        {
            // A null Type creates the material for the enum's default value.
            var m = SOLLAVIK.Frame3D.Materials.Material.Create(Type.GetValueOrDefault());
            m.Id = Id; m.Name = Name ?? ""; m.E = E; m.Nu = Nu; m.UnitWeight = UnitWeight; m.Alpha = Alpha;
            // With no Type stored, the method returns after the shared properties. It skips the
            // grade text, the family properties and FillAutomaticValues.
            if (!Type.HasValue) return m;
            // The grade text is applied before the family properties, so the stored numeric values
            // below are written after it.
            m.SetGradeText(Grade);
            switch (m)
            {
                case SOLLAVIK.Frame3D.Materials.SteelMaterial s:
                    s.Fy = Fy; s.Fu = Fu; break;
                case SOLLAVIK.Frame3D.Materials.AluminumMaterial a:
                    a.Ftu = Ftu; a.Fty = Fty; a.Fcy = Fcy; a.Fsu = Fsu; a.ArtificiallyAged = ArtificiallyAged;
                    // The welded values are copied only when FtuW is positive. Otherwise they stay
                    // as Create and SetGradeText left them.
                    if (FtuW > 0) { a.FtuW = FtuW; a.FtyW = FtyW; a.FcyW = FcyW; a.FsuW = FsuW; }
                    break;
                case SOLLAVIK.Frame3D.Materials.TimberMaterial tm:
                    tm.Fb = Fb; tm.Ft = Ft; tm.Fv = Fv; tm.Fc = Fc; tm.Emin = Emin; tm.Glulam = Glulam;
                    tm.CF = CF; tm.CM = CM; tm.Ct = Ct; tm.Cr = Cr; tm.Ci = Ci; break;
                case SOLLAVIK.Frame3D.Materials.ConcreteMaterial c:
                    c.Fc28 = Fc28; c.FyRebar = FyRebar; c.Lambda = Lambda; c.CoverMm = CoverMm;
                    // BetaDns is copied only when positive, so a stored 0 keeps the value the
                    // material already had.
                    c.RhoColumnPct = RhoColumnPct; if (BetaDns > 0) c.BetaDns = BetaDns; break;
                case SOLLAVIK.Frame3D.Materials.CompositeMaterial cm:
                    cm.E2 = E2; cm.G12 = G12; cm.G13 = G13; cm.G23 = G23; cm.E3 = E3; cm.Nu13 = Nu13; cm.Nu23 = Nu23;
                    // Missing composite strengths become 0 in the live material.
                    cm.Xt = Xt ?? 0; cm.Xc = Xc ?? 0; cm.Yt = Yt ?? 0; cm.Yc = Yc ?? 0;
                    cm.S12 = S12 ?? 0; cm.S13 = S13 ?? 0; break;
            }
            // Runs last, after every stored value has been copied in.
            m.FillAutomaticValues();
            return m;
        }
    }
}
