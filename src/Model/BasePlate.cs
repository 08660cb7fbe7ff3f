/*
 * Holds one column base plate's settings: plate size and steel, anchor-rod layout, concrete
 * bearing and shear transfer, welds and rib stiffeners. The category, name and description
 * attributes lay these out in the property grid, and JSON saving and loading go through the public
 * properties. The rod layout is kept as three text lists (RodRows, RowSpacing, RodPitch) that
 * Numbers parses and RodCount totals. Several hidden properties always read back as zero or None
 * and are left out when written, so they only act while a file is read, turning older fields into
 * the lists and rib counts. Because those setters read N, B and RodRows as they stand at that
 * moment, their result depends on those values being set first.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>A base (bearing) plate and its anchor rods.</summary>
/// <remarks>
/// The plate is <c>N</c> (column depth, local <b>y</b>) × <c>B</c> (along the flanges, local <b>z</b>) × <c>tp</c>,
/// on the column base. The rods are rows of <c>RodRows</c> rods across <c>B</c>; the rows are <c>RowSpacing</c>
/// apart and each row's rods are at <c>RodPitch</c>, each group centred on the plate.
/// </remarks>
public sealed class BasePlate
{
    /// <summary>Column node the plate is on.</summary>
    [Browsable(false)]
    public int NodeId { get; set; }

    /// <summary>f'c (AISC 360-22, ECP 205-2007) or fcu, the cube strength (ECP 205-2026, ECP 205-2001).</summary>
    [Category("3 Concrete and shear"), DisplayName("Concrete strength (MPa)"), Description("f'c (AISC 360-22, ECP 205-2007) or fcu, the cube strength (ECP 205-2026, ECP 205-2001).")]
    public double Concrete { get; set; } = 25;

    /// <summary>Shear transfer at the base.</summary>
    [Category("3 Concrete and shear"), DisplayName("Shear transfer"), Description("Anchor rods in shear, or friction under the compression."), TypeConverter(typeof(BaseShearConverter))]
    public BaseShear Shear { get; set; } = BaseShear.AnchorRods;
    /// <summary>
    /// Coefficient used with the friction option of Shear; it is kept, cloned and compared by
    /// SameAs whatever Shear is set to.
    /// </summary>
    [Category("3 Concrete and shear"), DisplayName("Friction μ"), Description("0.55 steel on grout, 0.70 steel on concrete (AISC Design Guide 1).")]
    public double Friction { get; set; } = 0.55;

    /// <summary>Stiffener size.</summary>
    [Category("5 Stiffeners"), DisplayName("Height h (mm)"), Description("Height of the ribs at the column face.")]
    public double StiffenerHeight { get; set; } = 200;
    /// <summary>
    /// Rib thickness, shown with the rib height in ToString when any ribs are set.
    /// </summary>
    [Category("5 Stiffeners"), DisplayName("Thickness ts (mm)"), Description("Thickness of the ribs.")]
    public double StiffenerThickness { get; set; } = 15;
    /// <summary>
    /// Weld leg for the ribs only, separate from Weld, which is the fillet between the column and
    /// the plate.
    /// </summary>
    [Category("5 Stiffeners"), DisplayName("Fillet weld (mm)"), Description("Leg size of the fillet welds on both sides of each rib (to the column and to the plate).")]
    public double StiffenerWeld { get; set; } = 6;

    /// <summary>Fillet weld to the column (on each flange and web).</summary>
    [Category("4 Weld"), DisplayName("Fillet weld s (mm)"), Description("Leg size of the fillet weld all round the column (both sides of flanges and web of an I).")]
    public double Weld { get; set; } = 8;

    /// <summary>Electrode strength FEXX (MPa).</summary>
    [Category("4 Weld"), DisplayName("FEXX (MPa)"), Description("Electrode strength: E70 = 490 MPa (AISC 360-22, ECP 205-2026). ECP 205-2007 and 2001 use the Fu of the base metal.")]
    public double Fexx { get; set; } = 490;

    /// <summary>
    /// LEGACY (v1 files): the same number of rods in every row. A number sets every group.
    /// Superseded by <see cref="RodRows"/>; reads as writes only.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault), Browsable(false)]
    public int RodsPerRow { get => 0; set { if (value > 0) RodRows = $"{value} {value}"; } }

    /// <summary>LEGACY (v1 files): the edge distance along N. A number sets the row spacing.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault), Browsable(false)]
    public double EdgeN { get => 0; set { if (value > 0) RowSpacing = (N - 2 * value).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture); } }

    /// <summary>LEGACY (v1 files): the edge distance along B. A number sets the rod pitch.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault), Browsable(false)]
    public double EdgeB
    {
        // Always reads zero, so JsonIgnore's WhenWritingDefault keeps it out of saved files.
        get => 0;
        // Turns an edge distance along B into one pitch, using the first row's rod count. For
        // example, B = 400, a value of 50 and RodRows "3 3" give (400 − 100) / 2 = "150".
        set
        {
            // Numbers gives null for text it cannot parse and an empty array for blank text; both
            // fall through to two rods in the next line.
            var rows = Numbers(RodRows);
            // Only the first row is read, so every row gets the same pitch. A row count that
            // rounds to 0 or 1 leaves RodPitch as it was.
            int gs = rows is { Length: > 0 } ? (int)Math.Round(rows[0]) : 2;
            // The gs > 1 test keeps the division away from zero. Invariant culture with "0.###"
            // writes a point decimal of at most three places, which Numbers reads back.
            if (value > 0 && gs > 1) RodPitch = ((B - 2 * value) / (gs - 1)).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The numbers of a list: space-, comma-, semicolon- or tab-separated; null when one is not a number.
    /// </summary>
    public static double[] Numbers(string text)
    {
        // Null, empty or all-space text gives an empty array rather than null, so callers can tell
        // "no rows" apart from "bad text".
        if (string.IsNullOrWhiteSpace(text)) return [];
        // Runs of separators count as one, so "4, 2;  2\t4" yields 4 2 2 4. Under the invariant
        // culture a comma always splits, so "1,5" becomes 1 and 5, not 1.5.
        var parts = text.Split([' ', ',', ';', '\t'], StringSplitOptions.RemoveEmptyEntries);
        // The array is filled in place by TryParse and is only returned if every part parses.
        var v = new double[parts.Length];
        // Float style accepts a sign, a decimal point and an exponent but no thousands separators.
        // One bad part makes the whole result null.
        for (int i = 0; i < parts.Length; i++)
            if (!double.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v[i])) return null;
        // Parts are returned in the order given; nothing here checks for symmetry, whole numbers
        // or signs, and RodCount does its own rounding and clamping.
        return v;
    }

    /// <summary>The number of anchor rods – the rods per row totalled.</summary>
    [Browsable(false), JsonIgnore]
    public int RodCount { get { int n = 0; var rows = Numbers(RodRows); if (rows != null) foreach (double r in rows) n += Math.Max(0, (int)Math.Round(r)); return n; } }

    /// <summary>LEGACY (v1 files): which stiffeners. Reads as writes only; prefer the two sets.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault), Browsable(false)]
    public BaseStiffeners Stiffeners { get => BaseStiffeners.None; set {
        // The flags, as far as the new sets hold them.
        switch (value) {
            // Max keeps any larger count already read, so the old flag can only raise the new
            // sets. WebRibs sets at least one flange rib, which the FlangeStiffeners description
            // places in line with the web.
            case BaseStiffeners.WebRibs: FlangeStiffeners = Math.Max(FlangeStiffeners, 1); break;
            // FlangeRibs sets at least two web ribs on each side.
            case BaseStiffeners.FlangeRibs: WebStiffenerCount = Math.Max(WebStiffenerCount, 2); break;
            // HollowAxes raises both counts to at least one, a single rib at the middle of each
            // face.
            case BaseStiffeners.HollowAxes: FlangeStiffeners = Math.Max(FlangeStiffeners, 1); WebStiffenerCount = Math.Max(WebStiffenerCount, 1); break;
            // HollowCorners raises both counts to at least two. None, and any value not listed,
            // changes nothing.
            case BaseStiffeners.HollowCorners: FlangeStiffeners = Math.Max(FlangeStiffeners, 2); WebStiffenerCount = Math.Max(WebStiffenerCount, 2); break;
        } } }

    /// <summary>
    /// A second hidden field that only reads back as None and can only raise WebStiffenerCount.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault), Browsable(false)]
    public WebStiffeners WebStiffeners { get => WebStiffeners.None; set {
        // One sets at least one web rib; a larger count already in place stays.
        if (value == WebStiffeners.One) WebStiffenerCount = Math.Max(WebStiffenerCount, 1);
        // Two sets at least two. None and other values leave the count alone.
        if (value == WebStiffeners.Two) WebStiffenerCount = Math.Max(WebStiffenerCount, 2); } }

    /// <summary>Whether there are any ribs at all – the set numbers.</summary>
    [Browsable(false), JsonIgnore]
    public bool HasStiffeners => FlangeStiffeners > 0 || WebStiffenerCount > 0;

    /// <summary>
    /// Memberwise copy, NodeId included. Every property is a number, an enum or an immutable
    /// string, so setting a property on the copy leaves the original unchanged.
    /// </summary>
    public BasePlate Clone() => (BasePlate)MemberwiseClone();

    /// <summary>True when every field but the node is the same.</summary>
    public bool SameAs(BasePlate o) => N == o.N && B == o.B && Tp == o.Tp && PlateFy == o.PlateFy && PlateFu == o.PlateFu
        && RodRows == o.RodRows && RowSpacing == o.RowSpacing && RodPitch == o.RodPitch && RodDiameter == o.RodDiameter
        && Grade == o.Grade && Concrete == o.Concrete && Fixity == o.Fixity && PedestalN == o.PedestalN && PedestalB == o.PedestalB
        && BearingStress == o.BearingStress && Shear == o.Shear && Friction == o.Friction && Weld == o.Weld
        && Fexx == o.Fexx && FlangeStiffeners == o.FlangeStiffeners
        && FlangePitch == o.FlangePitch && WebStiffenerCount == o.WebStiffenerCount && WebPitch == o.WebPitch
        && StiffenerHeight == o.StiffenerHeight && StiffenerThickness == o.StiffenerThickness && StiffenerWeld == o.StiffenerWeld;

    /// <summary>
    /// Uses the current culture for the numbers. With the defaults (500 × 400 × 25, "2 2", 24) it
    /// gives "PL 500×400×25, 4 M24", and the ribs part is added only when HasStiffeners is true.
    /// </summary>
    public override string ToString() => $"PL {N:0.#}×{B:0.#}×{Tp:0.#}, {RodCount} M{RodDiameter:0.#}" +
        (HasStiffeners ? $", ribs {StiffenerHeight:0.#}×{StiffenerThickness:0.#}" : "");

    /// <summary>Fixed base: the plate is designed for the column's axial force, shears and moments. Pinned: the moments are ignored – the axial force and the shears only.</summary>
    [Category("1 Plate"), DisplayName("Base type"), Description("Fixed: the plate is designed for the column's axial force, shears and moments. Pinned: the moments are ignored – the axial force and the shears only."), TypeConverter(typeof(DescribedEnumConverter))]
    public BaseFixity Fixity { get; set; } = BaseFixity.Fixed;

    /// <summary>Plate length along the column's section depth (local y).</summary>
    [Category("1 Plate"), DisplayName("N (mm)"), Description("Plate length along the column's section depth (local y).")]
    public double N { get; set; } = 500;

    /// <summary>Plate width along the flanges (local z).</summary>
    [Category("1 Plate"), DisplayName("B (mm)"), Description("Plate width along the flanges (local z).")]
    public double B { get; set; } = 400;

    /// <summary>Plate thickness.</summary>
    [Category("1 Plate"), DisplayName("tp (mm)"), Description("Plate thickness.")]
    public double Tp { get; set; } = 25;

    /// <summary>Fy and Fu of the plate: 0 = the column's.</summary>
    [Category("1 Plate"), DisplayName("Fy plate (MPa)"), Description("Yield stress of the plate; 0 = the column's material.")]
    public double PlateFy { get; set; }
    /// <summary>
    /// Like PlateFy, zero is a marker for the column's material, not a strength of zero.
    /// </summary>
    [Category("1 Plate"), DisplayName("Fu plate (MPa)"), Description("Tensile strength of the plate; 0 = the column's material.")]
    public double PlateFu { get; set; }

    /// <summary>The number of rods in each row, from one N edge to the other, e.g. <c>4 2 2 4</c>; the count of numbers is the number of rows. Rows run across <b>B</b>. Symmetric: the same read from either end. A row of 1 is on the column axis.</summary>
    [Category("2 Anchor rods"), DisplayName("Rods per row"), Description("The number of rods in each row, from one N edge to the other, e.g. 4 2 2 4; the count of numbers is the number of rows. Rows run across B. Symmetric: the same read from either end. A row of 1 is on the column axis.")]
    public string RodRows { get; set; } = "2 2";

    /// <summary>Distances between the rows along N, one fewer than the rows, e.g. <c>100 100 100</c>; one value = all the same. The rows are centred on the plate: the edge distance is (N − their sum)/2.</summary>
    [Category("2 Anchor rods"), DisplayName("Row spacing (mm)"), Description("Distances between the rows along N, one fewer than the rows, e.g. 100 100 100; one value = all the same. The rows are centred on the plate: the edge distance is (N − their sum)/2.")]
    public string RowSpacing { get; set; } = "400";

    /// <summary>The distance between the rods of each row along B, one value per row, e.g. <c>50 50 50 50</c>; one value = all rows. Each row is centred on the column axis: its edge distance is (B − (rods − 1) × pitch)/2.</summary>
    [Category("2 Anchor rods"), DisplayName("Rod pitch in the row (mm)"), Description("The distance between the rods of each row along B, one value per row, e.g. 50 50 50 50; one value = all rows. Each row is centred on the column axis: its edge distance is (B − (rods − 1) × pitch)/2.")]
    public string RodPitch { get; set; } = "300";

    /// <summary>Nominal rod diameter (M12 … M64).</summary>
    [Category("2 Anchor rods"), DisplayName("Diameter (mm)"), Description("Nominal rod diameter (M12 … M64).")]
    public double RodDiameter { get; set; } = 24;

    /// <summary>ISO property class or ASTM F1554 grade.</summary>
    [Category("2 Anchor rods"), DisplayName("Grade"), Description("ISO property class or ASTM F1554 grade."), TypeConverter(typeof(AnchorGradeConverter))]
    public AnchorGrade Grade { get; set; } = AnchorGrade.G4_6;

    /// <summary>Bearing area A2 = (N + Pedestal N)×(B + Pedestal B): the pedestal / footing the plate bears on (0 = the plate: A2 = A1).</summary>
    [Category("3 Concrete and shear"), DisplayName("Pedestal N (mm)"), Description("Pedestal / footing length along N for A2 (0 = the plate: A2 = A1).")]
    public double PedestalN { get; set; }
    /// <summary>
    /// With N = 500, PedestalN = 100, B = 400 and PedestalB = 100, A2 = 600 × 500 = 300000 mm²
    /// against A1 = 200000 mm², a ratio of 1.5.
    /// </summary>
    [Category("3 Concrete and shear"), DisplayName("Pedestal B (mm)"), Description("Pedestal / footing width along B for A2 (0 = the plate: A2 = A1).")]
    public double PedestalB { get; set; }

    /// <summary>On ECP 205-2001: allowable bearing stress used for the bearing check and the A2/A1 confinement factor, e.g. 7 MPa (70 kg/cm²) for C250, 10 MPa for C350. 0 = from fcu by ECP 205-2026 §10.11.</summary>
    [Category("3 Concrete and shear"), DisplayName("Allowable bearing stress (MPa)"), Description("ECP 205-2001: the allowable bearing stress of the concrete under the plate, e.g. 7 MPa (70 kg/cm²) for C250, 10 MPa for C350. 0 = from fcu by ECP 205-2026 §10.11 (0.67·fcu·√(A2/A1)/2.31). Not used by the other codes.")]
    public double BearingStress { get; set; }

    /// <summary>The number of ribs on each flange.</summary>
    [Category("5 Stiffeners"), DisplayName("Flange stiffeners (number)"), Description("Ribs on the outer face of each flange (box: each wall across N; tube: on the N side), perpendicular to it, out to the plate edge along N – the same on both flanges, symmetric about the web. 1 = in line with the web.")]
    public int FlangeStiffeners { get; set; }
    /// <summary>Distance between the flange stiffeners, 0 = automatic.</summary>
    [Category("5 Stiffeners"), DisplayName("Flange stiffeners: pitch (mm)"), Description("Distance between the flange stiffeners (along B). 0 = automatic: one at the middle; two or more spread over the flange width (box: the outer ones in line with the side walls).")]
    public double FlangePitch { get; set; }
    /// <summary>
    /// Together with FlangeStiffeners this decides HasStiffeners; zero in both means no ribs.
    /// </summary>
    [Category("5 Stiffeners"), DisplayName("Web stiffeners (number)"), Description("Ribs across the web on each side (I: between the flanges, from the web; box: on the outer face of each side wall; tube: on the B side), out to the plate edge along B – the same on both sides, symmetric about the middle. 1 = at the middle.")]
    public int WebStiffenerCount { get; set; }
    /// <summary>Distance between the web stiffeners, 0 = automatic.</summary>
    [Category("5 Stiffeners"), DisplayName("Web stiffeners: pitch (mm)"), Description("Distance between the web stiffeners (along N). 0 = automatic: one at the middle; I: equal panels between the flanges; box: the outer ones in line with the end walls.")]
    public double WebPitch { get; set; }
}
