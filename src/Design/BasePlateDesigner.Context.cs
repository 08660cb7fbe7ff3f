/*
 * Gathers the shared inputs and the report text for base-plate design under four codes (AISC and
 * three ECP editions). A Ctx is built from the code, the ASD flag, the plate, the column section
 * and the column material. It settles the plate steel, the rod strengths and areas, and the
 * bearing areas A1 and A2 with their capped root, and other code reads these fields instead of
 * working them out again. Finish writes the design's Info lines from the inputs and adds method
 * Notes only where the code, the rod grade, the rod layout, a box column or stiffeners call for
 * them. The nested classes carry intermediate results: per-axis rod geometry, a bearing solution,
 * plate panels and ribs, a linear bearing-stress plane and rib load cases.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Steel column base-plate design after AISC Design Guide 1 (3rd ed.) and the
/// ECP 205 codes (2001, 2007, 2026).
///
/// What is checked is listed in <c>Info</c> and <c>Notes</c>.
/// </summary>
public static partial class BasePlateDesigner
{
    /// <summary>The code the method follows.</summary>
    private enum Code { Aisc, Ecp26, Ecp07, Ecp01 }

    /// <summary>Tensile stress areas of metric rods: diameter (mm), As (mm²).</summary>
    private static readonly double[,] StressArea =
    {
        { 12, 84.3 }, { 14, 115 }, { 16, 157 }, { 18, 192 }, { 20, 245 }, { 22, 303 },
        { 24, 353 }, { 27, 459 }, { 30, 561 }, { 33, 694 }, { 36, 817 }, { 39, 976 },
        { 42, 1120 }, { 45, 1310 }, { 48, 1470 }, { 52, 1760 }, { 56, 2030 },
        { 60, 2360 }, { 64, 2680 }
    };

    /// <summary>Lists the check of the base plate.</summary>
    private static readonly string[] Order01 =
    {
        "Concrete Bearing", "Anchor Rod", "Shear by friction", "Bearing Side",
        "Tension Side", "Stiffener Strength", "Slenderness", "Plate Weld", "Stiffener Weld"
    };

    /// <summary>Plate panels already solved, by key.</summary>
    private static readonly Dictionary<string, PlatePanel> PanelPool = new();

    /// <summary>
    /// One context per design: every field except PanelCache and Inc is fixed in the constructor,
    /// so the material, rod and area values must be final before the Ctx is built.
    /// </summary>
    private sealed class Ctx
    {
        public readonly Code Code;
        public readonly bool Asd;
        public readonly BasePlate P;
        public readonly ShapeData S;
        public readonly DesignFormat F;

        // The plate steel; the section's material where the plate gives none.
        public readonly double Fy;
        public readonly double Fu;

        /// <summary>The lesser of the plate's and the column steel's Fu.</summary>
        public readonly double FuBase;
        /// <summary>
        /// Fub and Fyb come from RodStrength for the plate's rod grade; Ab is the gross area from
        /// the nominal diameter and As is the tensile stress area.
        /// </summary>
        public readonly double Fub, Fyb, Ab, As;

        public readonly double A1;
        /// <summary>The concrete support area (AISC J8).</summary>
        public readonly double A2;
        /// <summary>
        /// Equals the pedestal enlargement ratio capped at 2, because A2/A1 is that ratio squared.
        /// </summary>
        public readonly double Root;
        /// <summary>
        /// Set by the RodStressArea call in the constructor, together with As.
        /// </summary>
        public readonly bool AsTable;

        /// <summary>The design of the plate with ribs (null for the plain plate).</summary>
        public List<Panel>? PanelCache;

        /// <summary>
        /// Gates the stiffener Info line and Notes in Finish.
        /// </summary>
        public bool Stiffened => P.HasStiffeners;

        /// <summary>The allowable stress increase for secondary loads (Case II).</summary>
        public double Inc = 1;

        public Ctx(Code code, bool asd, BasePlate p, ShapeData s,
            SOLLAVIK.Frame3D.Materials.Material mat, DesignFormat f)
        {
            Code = code; Asd = asd; P = p; S = s; F = f;
            // A zero or negative plate Fy means none was given, so the column material's Fy is
            // used; Fu on the next line follows the same rule.
            Fy = p.PlateFy > 0 ? p.PlateFy : SOLLAVIK.Frame3D.Materials.SteelMaterial.Of(mat).Fy;
            Fu = p.PlateFu > 0 ? p.PlateFu : SOLLAVIK.Frame3D.Materials.SteelMaterial.Of(mat).Fu;
            // Compares against the material's Fu even when the plate gives its own Fu; with no
            // plate Fu both sides are the same value.
            FuBase = Math.Min(Fu, SOLLAVIK.Frame3D.Materials.SteelMaterial.Of(mat).Fu);
            RodStrength(p.Grade, out Fub, out Fyb);
            // Gross area from the nominal diameter, for example M20 gives π·20²/4 ≈ 314.2 mm².
            Ab = Math.PI * p.RodDiameter * p.RodDiameter / 4;
            As = RodStressArea(p.RodDiameter, out AsTable);
            // A1 is the full plan area of the plate, N × B.
            A1 = p.N * p.B;
            // The enlargement of the support (AISC J8, eq. J8-2).
            double ratioN = p.PedestalN > 0 ? p.PedestalN / p.N : 1;
            double ratioB = p.PedestalB > 0 ? p.PedestalB / p.B : 1;
            // The smaller ratio governs and it is never below 1, so a missing or smaller pedestal
            // leaves A2 = A1. Example: a 400 × 300 plate on a 600 × 600 pedestal gives ratios 1.5
            // and 2, ratio 1.5, and A2 = 2.25·A1.
            double ratio = Math.Max(1, Math.Min(ratioN, ratioB));
            A2 = A1 * ratio * ratio;
            // In the example above sqrt(2.25) gives Root = 1.5; a pedestal three times the plate
            // would give 3, which is capped to 2.
            Root = Math.Min(2, Math.Sqrt(A2 / A1));
        }

        public int Rods => P.RodCount;

        /// <summary>A clause by code.</summary>
        public string Cl(string aisc, string e26, string e07, string e01) => Code switch
        {
            Code.Ecp26 => "ECP 205-2026 " + e26,
            Code.Ecp07 => "ECP 205-2007 " + e07,
            Code.Ecp01 => "ECP 205-2001 " + e01,
            _ => "AISC 360-22 " + aisc
        };

        /// <summary>
        /// Empty unless Inc has been raised above its default of 1; the suffix is appended to
        /// printed allowable-stress formulas.
        /// </summary>
        public string IncText => Inc > 1 ? " × 1.2 (Case II, §2.2.3)" : "";
    }

    /// <summary>
    /// Writes the report lines for a finished design: Info in a fixed order (section, plate, rods,
    /// base type, concrete), then Notes that depend on the code, the rod grade, the rod layout and
    /// any stiffeners.
    /// </summary>
    private static void Finish(Ctx c, BasePlateDesign d, Node n)
    {
        var P = c.P;
        ShapeData S = c.S;
        // M supplies m and n for the plate line; N supplies the rod count, the outer-rod distance
        // f and the rod line positions tested below.
        Dir M = Major(c), N = Minor(c);

        // A tapered column is designed with its section at the base.
        if (d.Section != null && d.Section.IsTapered)
            d.Info.Add($"Tapered column {d.Section.Name}: the section at the base is used (d = {DesignFormat.Mm(S.H)}).");
        // The support is reported as fixed only when both Fix[3] and Fix[4] are set, otherwise as
        // pinned; tubes print D, other shapes print d and bf.
        d.Info.Add($"Column {d.BaseSection?.Name} ({(S.Shape == SectionShape.HollowCircle ? "D = " + DesignFormat.Mm(S.D) : "d = " + DesignFormat.Mm(S.H) + ", bf = " + DesignFormat.Mm(S.B))}), member {d.Column.Id}; support at node {n.Id} ({((n.Fix[3] && n.Fix[4]) ? "fixed" : "pinned")})");
        d.Info.Add($"Plate N × B × tp = {DesignFormat.Num(P.N, 4)} × {DesignFormat.Num(P.B, 4)} × {DesignFormat.Num(P.Tp, 4)} mm, Fy = {DesignFormat.Num(c.Fy, 4)} MPa, Fu = {DesignFormat.Num(c.Fu, 4)} MPa; m = {DesignFormat.Mm(M.m)}, n = {DesignFormat.Mm(M.n)}");
        // The outer-rod distance is printed only when the minor direction has rods.
        d.Info.Add($"Anchor rods: {c.Rods} × M{DesignFormat.Num(P.RodDiameter, 4)} {GradeName(P.Grade)} in {RodText(P)}" + (N.Rods > 0 ? $"; outer rods at z = ±{DesignFormat.Mm(N.f)}" : ""));
        d.Info.Add(P.Fixity == BaseFixity.Pinned
            ? "Base type: pinned – the column's moments are ignored; the plate is designed for the axial force and the shears only"
            : "Base type: fixed – the plate is designed for the column's axial force, shears and moments");
        // ECP 2026 and 2001 label the concrete strength fcu, and AISC and ECP 2007 label it f'c.
        d.Info.Add($"Concrete {DesignFormat.Num(P.Concrete, 4)} MPa ({(c.Code is Code.Ecp26 or Code.Ecp01 ? "fcu" : "f'c")}), A2/A1 = {DesignFormat.Num(c.A2 / c.A1, 3)}; shear by {(P.Shear == BaseShear.Friction ? "friction μ = " + DesignFormat.Num(P.Friction, 4) : "the anchor rods")}; fillet weld s = {DesignFormat.Mm(P.Weld)}");

        d.Notes.Add("AISC Design Guide 1 (3rd ed.) method: a uniform bearing stress block under the plate, the plate as cantilevers m and n (λn' for I columns), and T·x/B on the tension side. The moment about each axis is checked with the full axial force; the corner rod takes the tension of both axes.");
        if (IsBox(S)) d.Notes.Add("Box column: the plate inside the box is a panel held by the four walls (thin-plate theory, edges simply supported) under the bearing where it acts – Design Guide 1 covers only the plate outside the column.");
        d.Notes.Add("Not checked: the anchorage of the rods in the concrete (breakout, pull-out, pry-out, side blow-out – ECP 203 / ACI 318 Chapter 17), shear lugs, grout, the pedestal reinforcement.");
        if (c.Code == Code.Ecp01)
            d.Notes.Add("ECP 205-2001: the concrete bearing and the anchor rods by the cracked elastic section (n = 15), with the allowable bearing stress given with the plate (0: ECP 205-2026 §10.11, Ωc = 2.31), × 1.2 for secondary loads (Case II). The plate bending uses Fb = 0.72Fy on S = tp²/6.");
        if (c.Code == Code.Ecp07)
            d.Notes.Add("ECP 205-2007: Fc' is the concrete strength of Eq. 8.41/8.42; the plate bending uses φb = 0.85 on Z = tp²/4; grades 8.8 and 10.9 in tension as pretensioned rods (Eq. 8.14).");
        // Relies on the enum's declaration order: every grade declared at or after F1554Gr36 gets
        // this note, and only under an ECP code.
        if (P.Grade >= AnchorGrade.F1554_36 && c.Code != Code.Aisc)
            d.Notes.Add("ASTM F1554 rods with an ECP code: Fub of the grade with the ECP rules of grade 4.6 (Gr. 36, 55) or 10.9 (Gr. 105).");
        // With no rods off the minor axis, the lever arm for My is zero.
        if (N.Rods == 0)
            d.Notes.Add("All rods are on the minor axis (one rod per row): they give no lever arm for My.");

        // More than two lines of rods in either direction.
        if (M.Pos.Length > 2 || N.Pos.Length > 2)
            d.Notes.Add("Several lines of rods on the tension side: their forces grow in proportion to their distance from the end of the bearing block (plane sections), found with the bearing block from equilibrium; with one line this is Design Guide 1 exactly. Rods within the column's outline (beside an I web) bend the plate at 45° to the nearest steel.");
        // The stiffener Info line is added after all other Info lines, so it always comes last in
        // the report.
        if (c.Stiffened)
        {
            d.Info.Add($"Stiffeners: {StiffenerText(P, S)}, h × ts = {DesignFormat.Num(P.StiffenerHeight, 4)} × {DesignFormat.Num(P.StiffenerThickness, 4)} mm, fillet welds {DesignFormat.Mm(P.StiffenerWeld)} both sides");
            d.Notes.Add("Stiffened plate: the plate is cut along the column faces and the rib lines into panels; cells with nothing between them are joined, an edge is supported where supports cover at least half of it, and panels on a symmetry line are mirrored over it. Each panel's largest moment comes from thin-plate theory (Ritz method, ν = 0.3, supported edges simply supported) under the bearing stress where DG1 puts it; a panel with one supported edge is a cantilever; none is taken worse than Design Guide 1 for the plate without ribs (m, n, λn'). On the tension side each rod's force spreads at 45° to the nearest support (column face or rib). Each rib is a cantilever from the column face carrying the bearing on its share of the plate, or the tension of the rod next to it.");
            if (S.Shape == SectionShape.HollowCircle)
                d.Notes.Add("Tube: the faces of the column are taken as a square of 0.8D (as DG1).");
        }
    }

    // --------------------------------------------------------------- bearings

    private sealed class Dir
    {
        public string Name = "";
        /// <summary>The global direction of this moment axis.</summary>
        public string Axis = "";
        /// <summary>Plate dimensions in this direction (mm).</summary>
        public double L, W;
        /// <summary>Distance of each outer rod line from the centreline (mm).</summary>
        public double f;
        /// <summary>
        /// Finish prints m and n on the plate line.
        /// </summary>
        public double m, n, x;
        public int Rods;
        /// <summary>Signed positions of the rod lines from the centreline (mm).</summary>
        public double[] Pos = Array.Empty<double>();
        /// <summary>Rods per line.</summary>
        public int[] Cnt = Array.Empty<int>();
        /// <summary>The column face the plate bends from (mm from the centreline).</summary>
        public double Face;

        /// <summary>
        /// Total rod count in this direction, summed over all rod lines.
        /// </summary>
        public int Total => Cnt.Sum();

        /// <summary>The index of a control line, or -1.</summary>
        public int Line(double u)
        {
            // Returns the first line within 0.01 mm of u, which absorbs rounding in computed
            // coordinates.
            for (int k = 0; k < Pos.Length; k++) if (Math.Abs(Pos[k] - u) < 0.01) return k;
            return -1;
        }
    }

    /// <summary>
    /// Holds one bearing solution; Steps collects its printed working in order.
    /// </summary>
    private sealed class Bear
    {
        public double Y, q, fp, T, e, ecrit;
        public bool Uplift, NoSolution, Pure, Large;
        /// <summary>The force each rod line carries.</summary>
        public double[] RodT = Array.Empty<double>();
        public string[] RodHow = Array.Empty<string>();
        public bool NoRods;
        public double Need;
        public List<string> Steps = new();
    }

    /// <summary>A row of anchor rods.</summary>
    public sealed class RodRow
    {
        /// <summary>The x coordinate of the row (mm).</summary>
        public double X;
        /// <summary>The z coordinates of the rods in this row (mm).</summary>
        public double[] Z = Array.Empty<double>();
    }

    private sealed class Panel
    {
        public string Name = "";
        public string Supports = "";
        public int Number;
        public string Held = "";
        public string Free = "";
        public double X0, X1, Z0, Z1;
        public PlatePanel? Plate;
        public bool AlongX;
        public bool Reversed;
        public bool CapOnly;
        public double YieldLine;
        public bool CapMFace;
        public bool CapNFace;

        /// <summary>
        /// Width from the bounds; it is negative if X1 is below X0, so the bounds must be stored
        /// low to high.
        /// </summary>
        public double Lx => X1 - X0;
        public double Lz => Z1 - Z0;

        /// <summary>
        /// NaN until assigned; every comparison with NaN is false, so an unset cap never wins a max
        /// or min test.
        /// </summary>
        public double CapM = double.NaN;
        public double CapN = double.NaN;
    }

    private sealed class Rib
    {
        public string Name = "";
        public int Count;
        public double X0, X1, Z0, Z1;
        public double Face;
        public double Edge;
        public double Lever;
        public bool AlongX;

        /// <summary>
        /// Distance from the column face to the rib's edge, which is positive only when Edge lies
        /// beyond Face.
        /// </summary>
        public double Lr => Edge - Face;
    }

    private sealed class Cell
    {
        public double X0, X1, Z0, Z1;
    }

    public sealed class PanelOutline
    {
        public int Number;
        public string Name = "";
        public double X0, X1, Z0, Z1;
    }

    /// <summary>
    /// Holds a linear bearing-stress plane σ = S0 + Bx·x + Bz·z together with the rod forces and
    /// region points that go with it.
    /// </summary>
    private sealed class Elastic
    {
        public double S0, Bx, Bz;
        public double P, Mz, My;
        public double FcMax;
        public double C, Cx, Cz;
        public double Ac;
        public bool Ok;
        public bool Cracked;
        public int Iterations;

        public double MaxT
        {
            get
            {
                double max = 0;
                // Reads element 3 of each rod array, so every entry needs at least four values;
                // the result is 0 for an empty list and never negative.
                foreach (double[] rod in Rods) max = Math.Max(max, rod[3]);
                return max;
            }
        }

        /// <summary>
        /// Example: S0 = 2, Bx = 0.01, Bz = 0, x = 100 gives σ = 3.
        /// </summary>
        public double Sigma(double x, double z) => S0 + Bx * x + Bz * z;

        public List<double[]> Rods = new();
        public List<double[]> Region = new();
    }

    private sealed class StiffCase
    {
        public bool Flange;
        public string Label = "";
        public double L;
        public double O;
        public string Ax = "";
        public double F1, F2;
        public double Lt;
        public double Ft, Et;
        public double Fb, Eb;
        public double Ab;
        public double Tx, Tz;

        /// <summary>
        /// The case with the larger moment F·E governs, and a tie goes to the T case. Example: Ft =
        /// 10, Et = 50 (500) against Fb = 20, Eb = 20 (400) picks T, so M = 500.
        /// </summary>
        public bool UseT => Ft * Et >= Fb * Eb;
        public double F => UseT ? Ft : Fb;
        public double E => UseT ? Et : Eb;
        public double M => F * E;
    }

    private struct Load
    {
        public double Fp;
        public double X0, X1, Z0, Z1;
        /// <summary>
        /// Null in a default-constructed Load, because a struct field initialiser is not run there.
        /// </summary>
        public string Text;
    }
}
