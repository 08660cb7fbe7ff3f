/*
 * Catalogues named material grades, each carrying its elastic constants, unit weight and
 * grade-specific strengths, and copies one onto a model Material in that model's unit system. The
 * factory methods fill the fields and fixed defaults for each material family. The static All
 * array is built once, in declaration order, and lists every entry the editor offers.
 * StandardMaterials walks the Standard label table, looks each grade up in All by name, creates a
 * fresh material of the preset's type, applies the preset and returns the results in table order.
 * Find gives the same name lookup, restricted to one type.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Materials;

// ── editor material catalogue ────────────────────────────────────────────────
// Moduli and strengths are stored here in MPa, unit weights in kN/m³.
public sealed class MaterialPreset
{
    // 1 psi in MPa.
    private const double Psi = .00689475729;

    /// <summary>
    /// Chooses which Material subclass StandardMaterials creates through Material.Create.
    /// </summary>
    public MaterialType Type   { get; set; }
    /// <summary>
    /// Matched with exact, case-sensitive string equality by StandardMaterials and Find, so a label
    /// row in Standard must repeat it character for character.
    /// </summary>
    public string Name         { get; set; } = "";

    // elastic
    public double E  { get; set; }
    /// <summary>
    /// For composite presets this slot holds ν12, because Composite stores its nu12 argument here.
    /// </summary>
    public double Nu { get; set; }
    public double Gamma { get; set; }      // kN/m³
    public double Alpha { get; set; }
    public double Fy { get; set; }
    public double Fu { get; set; }

    // aluminium
    public double Ftu { get; set; }
    public double Fty { get; set; }
    public double Fcy { get; set; }
    public double Fsu { get; set; }
    public double FtuW { get; set; }
    public double FtyW { get; set; }
    public double FcyW { get; set; }
    public double FsuW { get; set; }

    // timber
    public double Fb { get; set; }
    public double Ft { get; set; }
    public double Fv { get; set; }
    public double Fc { get; set; }
    public double Emin { get; set; }
    public bool Glulam { get; set; }
    // when set, ApplyTo copies CF into the material.
    public bool SetsCF { get; set; }
    public double CF { get; set; }

    // concrete
    public double Fc28 { get; set; }
    public double FyRebar { get; set; }

    // composite
    public double E2 { get; set; }
    public double G12 { get; set; }
    public double G13 { get; set; }
    public double G23 { get; set; }
    public double E3 { get; set; }
    public double Nu13 { get; set; }
    public double Nu23 { get; set; }
    // composite strengths
    public double Xt { get; set; }
    public double Xc { get; set; }
    public double Yt { get; set; }
    public double Yc { get; set; }
    public double S12 { get; set; }
    public double S13 { get; set; }

    /// <summary>
    /// Delegates to Material.Round4, so converted moduli and unit weights are rounded the same way
    /// FillAutomaticValues rounds derived ones.
    /// </summary>
    static double Round4(double v) => Material.Round4(v);

    /// <summary>
    /// Copies the preset onto an existing material. Moduli and unit weight are converted from MPa
    /// and kN/m³ through u and rounded, while Poisson's ratios and Alpha go across as they are. The
    /// type switch then copies the family's strengths in MPa without conversion; fields this preset
    /// has no value for are left untouched, apart from the fixed flags the switch sets.
    /// </summary>
    public void ApplyTo(Material m, UnitSystem u)
    {
        // E is held in MPa and u.FromMPa converts it to the model's stress unit; for example, the
        // Douglas Fir-Larch No.2 entry carries 1600 × Psi × 1000 ≈ 11032 MPa before conversion.
        m.E = Round4(u.FromMPa(E));
        m.Nu = Nu;
        // Gamma needs its own converter because it is a force per volume, not a stress.
        m.UnitWeight = Round4(u.UnitWeightFromKNm3(Gamma));
        m.Alpha = Alpha;

        // Matches on the material's runtime type, not on the preset's Type, so a target with no
        // case here gets only the four shared values above.
        switch (m)
        {
            case SteelMaterial s: s.Fy = Fy; s.Fu = Fu; break;
            case AluminumMaterial a:
                a.Ftu = Ftu; a.Fty = Fty; a.Fcy = Fcy; a.Fsu = Fsu;
                // Every aluminium preset marks the material artificially aged, overwriting
                // whatever the material held before.
                a.ArtificiallyAged = true; a.FtuW = FtuW; a.FtyW = FtyW;
                a.FcyW = FcyW; a.FsuW = FsuW; break;
            case TimberMaterial t:
                t.Fb = Fb; t.Ft = Ft; t.Fv = Fv; t.Fc = Fc; t.Emin = Emin; t.Glulam = Glulam;
                // Without SetsCF the material keeps its current size factor; a new TimberMaterial
                // keeps its default of 1.
                if (SetsCF) t.CF = CF;
                break;
            case ConcreteMaterial c:
                c.Fc28 = Fc28; c.FyRebar = FyRebar;
                // Lambda is reset to 1 by every concrete preset.
                c.Lambda = 1; break;
            case CompositeMaterial cp:
                // The extra moduli get the same MPa conversion and rounding as E, while Nu13, Nu23
                // and the strengths are copied raw.
                cp.E2 = Round4(u.FromMPa(E2)); cp.E3 = Round4(u.FromMPa(E3));
                cp.G12 = Round4(u.FromMPa(G12)); cp.G13 = Round4(u.FromMPa(G13));
                cp.G23 = Round4(u.FromMPa(G23));
                cp.Nu13 = Nu13; cp.Nu23 = Nu23;
                cp.Xt = Xt; cp.Xc = Xc; cp.Yt = Yt; cp.Yc = Yc; cp.S12 = S12; cp.S13 = S13;
                break;
        }
        // Runs last so that any constant still unset is derived from the values just copied. For a
        // TimberMaterial this call does nothing, because that class overrides it with an empty
        // body.
        m.FillAutomaticValues();
    }

    // ── factories ──
    public static MaterialPreset Steel(string name, double fy, double fu) => new()
    {
        Type = MaterialType.Steel, Name = name,
        E = 200000, Nu = 0.3, Gamma = 77, Alpha = 1.17e-5, Fy = fy, Fu = fu
    };

    // ECP presets use ECP's elastic constants.
    public static MaterialPreset EcpSteel(string name, double fy, double fu)
    {
        // Starts from the generic steel entry and overrides only E and Alpha, so Nu, Gamma and the
        // strengths match Steel.
        var p = Steel(name, fy, fu);
        p.E = 205000;
        p.Alpha = 1.2e-5;
        return p;
    }

    /// <summary>
    /// Every aluminium grade shares these elastic constants; only the eight strengths differ, and
    /// the second four are the W variants.
    /// </summary>
    public static MaterialPreset Aluminum(string name, double ftu, double fty, double fcy, double fsu,
        double ftuW, double ftyW, double fcyW, double fsuW) => new()
        {
            Type = MaterialType.Aluminum, Name = name,
            E = 69600, Nu = 0.33, Gamma = 26.6, Alpha = 2.34e-5,
            Ftu = ftu, Fty = fty, Fcy = fcy, Fsu = fsu,
            FtuW = ftuW, FtyW = ftyW, FcyW = fcyW, FsuW = fsuW
        };

    // Timber design values are given in MPa; CF starts at 1.
    public static MaterialPreset Timber(string name, double e, double gamma,
        double fb, double ft, double fv, double fc, double emin, bool glulam, bool setsCF) => new()
        {
            Type = MaterialType.Timber, Name = name,
            E = e, Nu = 0.3, Gamma = gamma, Alpha = 4e-6,
            Fb = fb, Ft = ft, Fv = fv, Fc = fc, Emin = emin, Glulam = glulam,
            SetsCF = setsCF, CF = 1
        };

    // A composite's allowables go in through WithStrengths() and change
    // nothing else about the entry.
    public static MaterialPreset Composite(string name, double e1, double e2, double e3,
        double nu12, double nu13, double nu23, double g12, double g13, double g23, double gamma) => new()
        {
            Type = MaterialType.Composite, Name = name,
            E = e1, E2 = e2, E3 = e3,
            Nu = nu12, Nu13 = nu13, Nu23 = nu23,
            G12 = g12, G13 = g13, G23 = g23,
            Gamma = gamma, Alpha = 1e-5
        };

    // Strengths pass through to the material unconverted.
    public MaterialPreset WithStrengths(double xt, double xc, double yt, double yc,
        double s12, double s13) { Xt = xt; Xc = xc; Yt = yt; Yc = yc; S12 = s12; S13 = s13; return this; }

    /// <summary>
    /// E follows 4700·√f'c with f'c in MPa; fc28 = 25 gives 4700 × 5 = 23500 MPa, and fc28 = 30
    /// gives about 25743 MPa.
    /// </summary>
    public static MaterialPreset Concrete(string name, double fc28, double fyRebar) => new()
    {
        Type = MaterialType.Concrete, Name = name,
        E = 4700 * Math.Sqrt(fc28), Nu = 0.2, Gamma = 23.6, Alpha = 1e-5,
        Fc28 = fc28, FyRebar = fyRebar
    };

    // ── the buttons the editor has always offered ──
    // (name, e, gamma, fb, ft, fv, fc, emin, glulam, setsCF)
    public static readonly MaterialPreset[] All =
    [
        Steel("ASTM A36 (Fy 36 ksi)", 250, 400),
        Steel("ASTM A992 (Fy 50 ksi)", 345, 450),
        Steel("ASTM A572 Gr.42 (Fy 42 ksi)", 290, 415),
        Steel("ASTM A572 Gr.50", 345, 450),
        Steel("ASTM A572 Gr.55 (Fy 55 ksi)", 380, 485),
        Steel("ASTM A572 Gr.60 (Fy 60 ksi)", 415, 520),
        Steel("ASTM A572 Gr.65 (Fy 65 ksi)", 450, 550),
        Steel("ASTM A529 Gr.50 (Fy 50 ksi)", 345, 450),
        Steel("ASTM A529 Gr.55 (Fy 55 ksi)", 380, 485),
        Steel("ASTM A588 Weathering (Fy 50 ksi, t ≤ 4 in)", 345, 485),
        Steel("ASTM A500 Gr.B Rectangular HSS (Fy 46 ksi)", 317, 400),
        Steel("ASTM A500 Gr.B Round HSS (Fy 42 ksi)", 290, 400),
        Steel("ASTM A500 Gr.C Rectangular HSS (Fy 50 ksi)", 345, 427),
        Steel("ASTM A500 Gr.C Round HSS (Fy 46 ksi)", 317, 427),
        Steel("EN S235", 235, 360),
        Steel("EN S275", 275, 430),
        Steel("EN S355", 355, 490),
        EcpSteel("ECP S235 (t ≤ 16 mm)", 235, 360),
        EcpSteel("ECP S275 (t ≤ 16 mm)", 275, 430),
        EcpSteel("ECP S355 (t ≤ 16 mm)", 355, 510),
        EcpSteel("ECP S460 (t ≤ 16 mm)", 460, 550),
        EcpSteel("ECP S500 (t ≤ 16 mm)", 500, 580),

        Aluminum("6061-T6 Extrusion", 38 * Psi * 1000, 35 * Psi * 1000, 35 * Psi * 1000,
            24 * Psi * 1000, 24 * Psi * 1000, 15 * Psi * 1000, 15 * Psi * 1000, 15 * Psi * 1000),
        Aluminum("6063-T6 Extrusion", 30 * Psi * 1000, 25 * Psi * 1000, 25 * Psi * 1000,
            19 * Psi * 1000, 17 * Psi * 1000, 8 * Psi * 1000, 8 * Psi * 1000, 10 * Psi * 1000),
        Aluminum("6005A-T61 Extrusion", 38 * Psi * 1000, 35 * Psi * 1000, 35 * Psi * 1000,
            24 * Psi * 1000, 24 * Psi * 1000, 13 * Psi * 1000, 13 * Psi * 1000, 15 * Psi * 1000),

        Timber("Douglas Fir-Larch No.2 (Dimension Lumber)", 1600 * Psi * 1000, 5.3,
            900 * Psi, 575 * Psi, 180 * Psi, 1350 * Psi, 580 * Psi * 1000, false, false),
        Timber("Douglas Fir-Larch No.1 (Dimension Lumber)", 1700 * Psi * 1000, 5.3,
            1000 * Psi, 675 * Psi, 180 * Psi, 1500 * Psi, 620 * Psi * 1000, false, false),
        Timber("Southern Pine No.2 2x8", 1400 * Psi * 1000, 5.7,
            925 * Psi, 500 * Psi, 175 * Psi, 1350 * Psi, 510 * Psi * 1000, false, true),
        Timber("Glulam 24F-V4 DF (Bending)", 1800 * Psi * 1000, 5.3,
            2400 * Psi, 1100 * Psi, 265 * Psi, 1650 * Psi, 950 * Psi * 1000, true, true),
        Timber("SPF No.1/No.2 (CLT Lamella)", 1400 * Psi * 1000, 4.5,
            875 * Psi, 450 * Psi, 135 * Psi, 1150 * Psi, 510 * Psi * 1000, false, false),

        Composite("Glass/Epoxy UD (E-Glass, Vf 0.55)", 39.0e3, 8.6e3, 8.6e3, 0.28, 0.28, 0.4, 3.8e3, 3.8e3, 3.07e3, 20)
            .WithStrengths(1.08e3, 0.62e3, 39, 128, 89, 89),
        Composite("Carbon/Epoxy UD (T300/5208)", 181e3, 10.3e3, 10.3e3, 0.28, 0.28, 0.47, 7.17e3, 7.17e3, 3.5e3, 15.7)
            .WithStrengths(1.5e3, 1.5e3, 40, 246, 68, 68),
        Composite("Glass/Epoxy Woven Fabric (Balanced)", 25e3, 25e3, 10e3, 0.12, 0.3, 0.3, 4e3, 3.5e3, 3.5e3, 19),
        Composite("Aramid/Epoxy UD (Kevlar 49)", 76e3, 5.5e3, 5.5e3, 0.34, 0.34, 0.4, 2.3e3, 2.3e3, 1.96e3, 13.6)
            .WithStrengths(1.4e3, 0.235e3, 12, 53, 34, 34),
        Composite("Plywood Veneer (Douglas Fir)", 12.4e3, 0.62e3, 0.843e3, 0.449, 0.292, 0.374,
            0.967e3, 0.794e3, 0.087e3, 5),

        Concrete("Concrete f'c 4000 psi, Grade 60 Bars", 27.6, 420),
        Concrete("Concrete f'c 5000 psi, Grade 60 Bars", 34.5, 420),
        Concrete("Concrete f'c 30 MPa, fy 420 MPa", 30, 420),
        Concrete("Concrete C25/30, B500 Bars", 25, 500),
        Concrete("Concrete C30/37, B500 Bars", 30, 500)
    ];

    // panel-label → catalogue entry, for the "Standard" join box
    public static readonly string[,] Standard =
    {
        {"Steel A36", "ASTM A36 (Fy 36 ksi)"}, {"Steel A992", "ASTM A992 (Fy 50 ksi)"},
        {"Steel A572 Gr.50", "ASTM A572 Gr.50"}, {"Steel A529 Gr.50", "ASTM A529 Gr.50 (Fy 50 ksi)"},
        {"Steel A588", "ASTM A588 Weathering (Fy 50 ksi, t ≤ 4 in)"}, {"Steel A500 HSS", "ASTM A500 Gr.C Rectangular HSS (Fy 50 ksi)"},
        {"Steel A500 Round HSS", "ASTM A500 Gr.C Round HSS (Fy 46 ksi)"},
        {"Concrete 4000 psi", "Concrete f'c 4000 psi, Grade 60 Bars"},
        {"Concrete 5000 psi", "Concrete f'c 5000 psi, Grade 60 Bars"}, {"Concrete C30/37", "Concrete C30/37, B500 Bars"},
        {"Aluminum 6061-T6", "6061-T6 Extrusion"}, {"Timber DF-L No.2", "Douglas Fir-Larch No.2 (Dimension Lumber)"},
        {"Glulam 24F-V4", "Glulam 24F-V4 DF (Bending)"}, {"CLT Lamella SPF", "SPF No.1/No.2 (CLT Lamella)"},
        {"Glass/Epoxy UD", "Glass/Epoxy UD (E-Glass, Vf 0.55)"}, {"Carbon/Epoxy UD", "Carbon/Epoxy UD (T300/5208)"}
    };

    // the join-box catalogue, in order: one reusable material per panel label
    public static List<Material> StandardMaterials(UnitSystem u)
    {
        // Builds new Material objects on every call, so callers can edit the returned list without
        // touching the catalogue entries.
        var list = new List<Material>();
        // Walks Standard row by row: column 0 is the panel label and column 1 is the catalogue
        // name to look up in All.
        for (var i = 0; i < Standard.GetLength(0); i++)
        {
            MaterialPreset? p = null;
            // Linear scan with no early exit, so if two entries ever shared a name, the later one
            // would be used.
            foreach (var q in All)
                if (q.Name == Standard[i, 1]) p = q;
            // A row whose catalogue name is missing from All is dropped silently, which leaves the
            // list shorter than Standard.
            if (p is null) continue;
            var m = Material.Create(p.Type);
            // The panel label becomes the material's name, and the full catalogue name is kept
            // through SetGradeText.
            m.Name = Standard[i, 0];
            // ApplyTo runs on the fresh material from Material.Create, so anything the preset
            // doesn't set keeps that type's construction defaults.
            p.ApplyTo(m, u);
            m.SetGradeText(p.Name);
            list.Add(m);
        }
        return list;
    }

    public static MaterialPreset? Find(MaterialType t, string name)
    {
        // Returns the first entry that matches both type and exact name, or null; the type check
        // stops a name from matching a preset of another family.
        foreach (var p in All) if (p.Type == t && p.Name == name) return p;
        return null;
    }
}
