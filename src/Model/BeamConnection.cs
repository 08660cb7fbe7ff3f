/*
 * Holds the settings of one beam-to-column connection and shows them in a property grid through
 * ICustomTypeDescriptor. When the grid asks for properties, GetProperties keeps only the fields
 * that Uses accepts for the current Type, AtApex, Code and sub-choices. It relabels a few fields
 * through Label and wraps each one in a Shown descriptor, whose category and sort key come from
 * Layout. Fields marked RefreshProperties.All make the grid fetch the properties again after an
 * edit, so the filtering reruns. SameAs compares the stored settings, Clone copies them, and
 * ToString builds a one-line summary from Length or, for moment end plates, from the row counts in
 * BoltRows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>How to tie a beam to the column flange or web: angles, a shear tab, or a shear or moment end plate.</summary>
public sealed class BeamConnection : ICustomTypeDescriptor
{
    /// <summary>The beam whose end the group ties to the column.</summary>
    [Browsable(false)]
    public int MemberId { get; set; }

    /// <summary>The joint node the group attaches to.</summary>
    [Browsable(false)]
    public int NodeId { get; set; }

    /// <summary>
    /// Hidden from the grid; SameAs does not compare it and ToString does not print it.
    /// </summary>
    [Browsable(false)]
    public string Group { get; set; }

    /// <summary>X: the threads are excluded from the shear planes (AISC Table J3.2); otherwise the threads
    /// included (N).</summary>
    [Category("2 Bolts"), DisplayName("Threads excluded (X)")]
    [Description("Threads excluded from the shear planes (AISC Table J3.2, X); otherwise included (N).")]
    public bool ThreadsExcluded { get; set; }

    /// <summary>
    /// Shown only for moment end plates. When it is Fillet, Uses also shows the FlangeWeld size.
    /// FlangesCjp counts the flanges as CJP when this is CJP or when FlangeWeld is zero or less.
    /// </summary>
    [Category("4 Welds"), DisplayName("Flange welds"), TypeConverter(typeof(WeldKindConverter))]
    [Description("Moment end plate, beam flanges to the plate: fillets on both faces, or full-penetration (CJP) groove welds with matching filler metal – as strong as the flange (AISC 360-22 Table J2.5).")]
    [RefreshProperties(RefreshProperties.All)]
    public WeldKind FlangeWeldKind { get; set; }

    /// <summary>
    /// Shown only for moment end plates. Setting it to CJP makes Uses hide the fillet size Weld for
    /// that type.
    /// </summary>
    [Category("4 Welds"), DisplayName("Web welds"), TypeConverter(typeof(WeldKindConverter))]
    [Description("Moment end plate, beam web to the plate: fillets on both sides, or a full-penetration (CJP) groove weld with matching filler metal – as strong as the web (AISC 360-22 Table J2.5).")]
    [RefreshProperties(RefreshProperties.All)]
    public WeldKind WebWeldKind { get; set; }

    /// <summary>How the shear tab is welded to the column: fillets or a CJP groove weld.</summary>
    [Category("4 Welds"), DisplayName("Weld to the column"), TypeConverter(typeof(WeldKindConverter))]
    [Description("Shear tab to the column: fillets on both sides of the plate, or a full-penetration (CJP) groove weld with matching filler metal – as strong as the plate (AISC 360-22 Table J2.5).")]
    [RefreshProperties(RefreshProperties.All)]
    public WeldKind ColumnWeldKind { get; set; }

    /// <summary>The flange welds are CJP (groove, matching filler), i.e. consume no fillet weld quantity.</summary>
    public bool FlangesCjp() => FlangeWeldKind == WeldKind.CJP || FlangeWeld <= 0;

    /// <summary>Plate height along the beam depth [mm]; 0 = the beam depth + the two extensions.</summary>
    [Category("5 Moment end plate"), DisplayName("Plate height N (mm)")]
    [Description("Along the beam depth; 0 = the beam depth + the extensions above and below. A height: the plate centred on the beam (the extensions not used).")]
    [RefreshProperties(RefreshProperties.All)]
    public double PlateHeight { get; set; }

    /// <summary>
    /// Unlike BoltRows and BoltRowSpacing, Uses shows this for every moment end plate, including
    /// one at the apex.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Row 1 from the top edge (mm)")]
    [Description("The distance from the top edge of the plate to the first (top) row; 0 = the rows centred on the plate.")]
    public double FirstRowEdge { get; set; }

    /// <summary>
    /// Shown only while FlangeRibs is above zero, so a plate without flange ribs does not offer a
    /// side.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Flange stiffeners at"), TypeConverter(typeof(RibSidesConverter))]
    [Description("The flanges with stiffeners on their extension: both, the top only or the bottom only (a flush side has none).")]
    public RibSides FlangeRibSides { get; set; }

    /// <summary>Ribs on the plate extension (the AISC Design Guide 4 "4ES" stiffener): outside each beam
    /// flange, welded to the flange and to the plate, perpendicular to it. 0 = none.</summary>
    [Category("5 Moment end plate"), DisplayName("Flange stiffeners (number)")]
    [Description("Ribs on the extension, outside each beam flange, welded to the flange and the plate, perpendicular to it – the same at each flange chosen (Flange stiffeners at), symmetric about the web. 1 = in line with the web (the 4ES rib).")]
    [RefreshProperties(RefreshProperties.All)]
    public int FlangeRibs { get; set; }

    /// <summary>Spacing of the flange stiffeners across the plate [mm]; 0 = one in line with the web (the
    /// 4ES rib) or, with more, spread evenly over the plate width.</summary>
    [Category("5 Moment end plate"), DisplayName("Flange stiffeners: pitch (mm)")]
    [Description("Distance between the flange stiffeners across the plate; 0 = automatic (one in line with the web; more spread over the flange width).")]
    public double FlangeRibPitch { get; set; }

    /// <summary>Ribs along the beam between the beam flanges, on both sides of the web, welded to the web
    /// and the plate – the AISC Design Guide 4 web stiffener. 0 = none.</summary>
    [Category("5 Moment end plate"), DisplayName("Web stiffeners (number)")]
    [Description("Ribs across the plate between the beam flanges, on both sides of the web, welded to the web and the plate – symmetric about the beam's mid-depth. 1 = at mid-depth.")]
    [RefreshProperties(RefreshProperties.All)]
    public int WebRibs { get; set; }

    /// <summary>Spacing of the web stiffeners along the beam depth [mm]; 0 = equal spaces between the
    /// flanges.</summary>
    [Category("5 Moment end plate"), DisplayName("Web stiffeners: pitch (mm)")]
    [Description("Distance between the web stiffeners along the beam depth; 0 = automatic (equal spaces between the flanges).")]
    public double WebRibPitch { get; set; }

    /// <summary>Whether the column carries continuity plates in line with the beam flanges.</summary>
    [Category("6 Column"), DisplayName("Continuity plates")]
    [Description("Stiffeners across the column web in line with the beam flanges (both sides of the web), taking what the column flange and web cannot.")]
    [RefreshProperties(RefreshProperties.All)]
    public bool ContinuityPlates { get; set; }

    /// <summary>A doubler plate on the column web in the panel zone [mm]; 0 = none.</summary>
    [Category("6 Column"), DisplayName("Doubler plate (mm)")]
    [Description("A plate on the column web in the panel zone for its shear; 0 = none.")]
    public double DoublerThickness { get; set; }

    /// <summary>A connection at the apex joint (of a gable): the plate has no extensions over the apex.</summary>
    [Browsable(false)][JsonIgnore]
    public bool AtApex { get; set; }

    /// <summary>The steel code of this connection's run (decides which fields are filled); null shows all.</summary>
    [Browsable(false)][JsonIgnore]
    public SteelDesignCode? Code { get; set; }

    /// <summary>The length of the group along the beam [mm].</summary>
    [Browsable(false)][JsonIgnore]
    public double Length => (Math.Max(1, Rows) - 1) * Pitch + 2 * EdgeV;

    /// <summary>
    /// MemberwiseClone copies every property, including the JSON-ignored AtApex and Code, so the
    /// copy filters grid fields the same way; the string fields are shared, which is harmless
    /// because strings are immutable.
    /// </summary>
    public BeamConnection Clone() => (BeamConnection)MemberwiseClone();

    /// <summary>Whether the property grid shows a field in the current state of the connection.</summary>
    public bool Uses(string property)
    {
        // These flags compare only against the named types; a Type outside these four leaves all
        // of them false.
        bool ang = Type == ShearConnectionType.DoubleAngle;
        bool tab = Type == ShearConnectionType.ShearTab;
        bool ep = Type == ShearConnectionType.ShearEndPlate;
        bool mep = Type == ShearConnectionType.MomentEndPlate;
        // This first switch decides fields whose rule is the same for every type; names it does
        // not match fall through to the type-specific rules below.
        switch (property)
        {
            // Plate geometry, bolt layout, flange ribs and column plates apply to a moment end
            // plate only away from the apex; with AtApex true they are hidden even for a moment
            // end plate.
            case "PlateHeight" or "BoltRows" or "BoltRowSpacing" or "BoltRowPitch" or "FlangeRibs" or "FlangeRibPitch" or "ContinuityPlates" or "DoublerThickness":
                return mep && !AtApex;
            case "WebRibs" or "WebRibPitch" or "FlangeWeldKind" or "WebWeldKind" or "FirstRowEdge":
                return mep;
            case "SlipFactor" or "SlipKind":
                // With no Code, both slip fields show for any moment end plate. Otherwise they
                // show only under ECP 205-2001 or 2007 with a grade BoltGrades.IsHsb accepts.
                // Example: ECP 205-2007 with a grade it rejects hides them. Grade refreshes the
                // grid, so changing it updates this.
                return mep && (Code is null || ((Code is SteelDesignCode.Ecp205_2001 or SteelDesignCode.Ecp205_2007) && BoltGrades.IsHsb(Grade)));
            case "ExtensionTop" or "ExtensionBottom":
                // A positive PlateHeight centres the plate on the beam and ignores the extensions,
                // so their fields show only while the height is automatic (0 or less).
                return mep && PlateHeight <= 0;
            case "FlangeRibSides":
                return mep && FlangeRibs > 0;
            case "FlangeWeld": return mep && FlangeWeldKind == WeldKind.Fillet;
            case "ColumnWeldKind": return tab;
            // The shared rib sizes show as soon as either rib count is non-zero; both counts
            // refresh the grid.
            case "RibLength" or "RibThickness" or "RibWeld":
                return mep && (FlangeRibs > 0 || WebRibs > 0);
            // The thickness and weld of the continuity plates follow the ContinuityPlates
            // checkbox, which refreshes the grid when ticked.
            case "ContinuityThickness" or "ContinuityWeld": return mep && ContinuityPlates && !AtApex;
        }
        // A moment end plate has no single bolt line, so the shear-type bolt and leg fields are
        // hidden. LegColumn stays, because Label turns it into the plate width B.
        if (mep)
        {
            switch (property)
            {
                case "Angles" or "BeamSide" or "ColumnSide" or "Rows" or "Pitch" or "EdgeV" or "EdgeH"
                        or "Gage" or "LegBeam" or "Setback":
                    return false;
                case "LegColumn": return true;   // the plate width (B)
            }
        }

        // bolted means bolts through the beam web (always for a tab); column means bolts on the
        // column; welded means at least one weld somewhere.
        bool bolted = tab || (ang && BeamSide == AngleFastening.Bolted);
        bool column = ep || (ang && ColumnSide == AngleFastening.Bolted);
        bool welded = tab || ep || mep || (ang && (BeamSide == AngleFastening.Welded || ColumnSide == AngleFastening.Welded));
        switch (property)
        {
            case "Angles" or "BeamSide" or "ColumnSide": return ang;
            case "Gage": return column;                                  // bolt line on the column
            case "EdgeH": return bolted || (ang && column);              // bolt line to the free edge
            case "LegColumn": return ang || ep;                          // angle leg or the plate width B
            case "LegBeam": return ang || tab;                           // angle leg or distance a (shear tab)
            case "Setback": return !ep;
            case "EdgeV": return !ep;                                    // the shear end plate spans the beam depth
            // The fillet size is hidden where the weld it would size is a CJP groove weld.
            // Example: a shear tab with ColumnWeldKind CJP returns false here, and so does a
            // moment end plate with WebWeldKind CJP.
            case "Weld": return welded && !(mep && WebWeldKind == WeldKind.CJP) && !(tab && ColumnWeldKind == WeldKind.CJP);
            case "Fexx": return welded;
        }
        // Any name matched above has already returned; every other name, including one not listed
        // anywhere, is shown.
        return true; // Type, Thickness, Fy, Fu, BoltDiameter, Grade, ThreadsExcluded, Rows, Pitch
    }

    /// <summary>The properly formatted label of a property in the grid.</summary>
    private void Label(string property, ref string name, ref string help)
    {
        // name and help come in holding the attribute values and change only in these cases; every
        // other property keeps its DisplayName and Description.
        switch (property)
        {
            case "Type": name = "Connection"; break;
            case "Angles": name = "Angles: single or double"; break;
            case "LegBeam":
                // On a shear tab the LegBeam value is the distance a from the weld line to the
                // bolt line, not an angle leg.
                if (Type == ShearConnectionType.ShearTab) { name = "Distance a (mm)"; help = "From the weld line at the column face to the bolt line; the plate is a + leh wide. Conventional configuration: a ≤ 89 mm (3½ in)."; } else name = "Leg on the beam (mm)"; break;
            case "LegColumn":
                // On both end plates LegColumn holds the plate width, so it gets the width label
                // and help; only angles keep the leg label.
                if (Type == ShearConnectionType.MomentEndPlate) { name = "Plate width B (mm)"; help = "Width of the moment end plate: at least the beam flange width bf (a smaller value is taken as bf). It may be wider than the column flange; its bolts must land on it."; } else if (Type == ShearConnectionType.ShearEndPlate) { name = "Plate width B (mm)"; help = "Width of the end plate, which covers the beam end: at least the beam flange width bf (a smaller value is taken as bf); its height is the beam depth d. The horizontal edge distance of the bolts is (B − g)/2."; } else name = "Leg on the column (mm)";
                break;
            case "Thickness": name = Type != ShearConnectionType.DoubleAngle ? "Plate thickness t (mm)" : "Angle thickness t (mm)"; break;
            // Only moment end plates rename the fillet size, because there it sizes the web welds;
            // the flange welds have their own FlangeWeld field.
            case "Weld": if (Type == ShearConnectionType.MomentEndPlate) { name = "Web welds w (mm)"; help = "Fillet welds on both sides of the beam web to the plate."; } break;
            // A single angle has one bolt line on the column, so the gage is measured from the web
            // centre at g/2; all other cases keep the attribute label.
            case "Gage": if (Type == ShearConnectionType.DoubleAngle && Angles == AngleCount.Single) { name = "Gage g (mm)"; help = "Single angle: the bolt line on the column is at g/2 from the centre of the beam web."; } break;
        }
    }

    /// <summary>The grid categories in order: the heading first, then the property names of its rows.</summary>
    private string[][] Layout() => Type == ShearConnectionType.MomentEndPlate
        ? new[]
        {
            new[] { "1 Type", "Type" },
            new[] { "2 Plate", "PlateHeight", "ExtensionTop", "ExtensionBottom", "LegColumn", "Thickness", "Fy", "Fu" },
            new[] { "3 Bolts", "BoltDiameter", "Grade", "ThreadsExcluded", "SlipFactor", "SlipKind", "BoltRows", "BoltRowSpacing", "FirstRowEdge", "BoltRowPitch" },
            new[] { "4 Stiffeners", "FlangeRibs", "FlangeRibSides", "FlangeRibPitch", "WebRibs", "WebRibPitch", "RibLength", "RibThickness", "RibWeld" },
            new[] { "5 Welds", "FlangeWeldKind", "FlangeWeld", "WebWeldKind", "Weld", "Fexx" },
            new[] { "6 Column", "ContinuityPlates", "ContinuityThickness", "ContinuityWeld", "DoublerThickness" }
        }
        : new[] {
            new[] { "1 Type", "Type", "Angles", "BeamSide", "ColumnSide" },
            new[] { Type == ShearConnectionType.DoubleAngle ? "2 Angles" : "2 Plate", "Thickness", "LegBeam", "LegColumn", "Fy", "Fu", "Setback" },
            new[] { "3 Bolts", "BoltDiameter", "Grade", "ThreadsExcluded", "Rows", "Pitch", "EdgeV", "EdgeH", "Gage" },
            new[] { "4 Welds", "ColumnWeldKind", "Weld", "Fexx" } };

    /// <summary>The property name behind a grid row name (which is prefixed "group|name" to keep the order –
    /// see <see cref="GetProperties"/>).</summary>
    public static string PropertyName(string gridName) => gridName is null ? "" : gridName[(gridName.IndexOf('|') + 1)..];

    /// <summary>
    /// The result depends on the current state, so the grid must ask again after each refreshing
    /// edit to see fields appear and disappear.
    /// </summary>
    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
    {
        // Passing true for noCustomTypeDesc reads the reflected properties directly, without
        // calling back into this ICustomTypeDescriptor, which would recurse.
        PropertyDescriptorCollection all = TypeDescriptor.GetProperties(this, attributes, true);
        var list = new List<PropertyDescriptor>();
        foreach (PropertyDescriptor p in all)
        {
            // Filtered on the live state: the same object yields different rows once Type, AtApex
            // or a sub-choice changes.
            if (!Uses(p.Name)) continue;
            string name = p.DisplayName, help = p.Description;
            Label(p.Name, ref name, ref help);
            string category = null, key = null;
            // Layout depends on Type, so the categories and their order differ between moment end
            // plates and the other types.
            string[][] layout = Layout();
            // The search starts at index 1, so the heading in slot 0 never matches a property
            // name.
            for (int g = 0, i; g < layout.Length; g++)
                if ((i = Array.IndexOf(layout[g], p.Name, 1)) >= 0)
                {
                    category = layout[g][0];
                    // An earlier row gets more leading tabs, and a tab sorts before printable
                    // text, so a grid sorting rows by display name keeps the layout order.
                    // Example: in the non-moment "3 Bolts" list of 9 entries, BoltDiameter (i = 1)
                    // gets 8 tabs and Gage (i = 8) gets 1.
                    name = new string('\t', layout[g].Length - i) + name;   // the tabs order the rows of a category
                    // Example: Rows in group g = 2 at i = 4 gives "0304|Rows". A property missing
                    // from the layout keeps a null key and category, and Shown then falls back to
                    // its own name and category.
                    key = $"{g + 1:D2}{i:D2}|{p.Name}";
                    break;
                }
            list.Add(new Shown(p, name, help, category, key));
        }
        return new PropertyDescriptorCollection(list.ToArray());
    }

    /// <summary>
    /// The parameterless overload is the same filtered list with no attribute filter.
    /// </summary>
    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => ((ICustomTypeDescriptor)this).GetProperties(null);
    /// <summary>
    /// The remaining members pass noCustomTypeDesc as true, so they return the plain reflected
    /// metadata without re-entering this descriptor.
    /// </summary>
    AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);
    string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);
    string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);
    TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);
    EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
    PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);
    object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
    EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);
    EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
    /// <summary>
    /// Every property belongs to this object itself, so edits go straight to it.
    /// </summary>
    object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;

    /// <summary>Whether another connection has the same settings.</summary>
    public bool SameAs(BeamConnection o) => o != null && Type == o.Type && Angles == o.Angles
        && BeamSide == o.BeamSide && ColumnSide == o.ColumnSide && Rows == o.Rows
        && BoltDiameter == o.BoltDiameter && Grade == o.Grade && ThreadsExcluded == o.ThreadsExcluded
        && Pitch == o.Pitch && EdgeV == o.EdgeV && EdgeH == o.EdgeH
        && Gage == o.Gage && Thickness == o.Thickness && LegBeam == o.LegBeam
        && LegColumn == o.LegColumn && Fy == o.Fy && Fu == o.Fu && Setback == o.Setback
        && Weld == o.Weld && Fexx == o.Fexx && FlangeWeld == o.FlangeWeld
        && FlangeWeldKind == o.FlangeWeldKind && WebWeldKind == o.WebWeldKind
        && ColumnWeldKind == o.ColumnWeldKind
        && PlateHeight == o.PlateHeight
        && BoltRows == o.BoltRows
        && BoltRowSpacing == o.BoltRowSpacing && BoltRowPitch == o.BoltRowPitch
        && FlangeRibs == o.FlangeRibs
        && FlangeRibPitch == o.FlangeRibPitch && WebRibs == o.WebRibs && WebRibPitch == o.WebRibPitch
        && RibLength == o.RibLength && RibThickness == o.RibThickness && RibWeld == o.RibWeld
        && ContinuityPlates == o.ContinuityPlates && ContinuityThickness == o.ContinuityThickness
        && ContinuityWeld == o.ContinuityWeld && DoublerThickness == o.DoublerThickness
        && SlipFactor == o.SlipFactor && SlipKind == o.SlipKind
        && ExtensionTop == o.ExtensionTop && ExtensionBottom == o.ExtensionBottom
        && FirstRowEdge == o.FirstRowEdge
        && FlangeRibSides == o.FlangeRibSides;

    /// <summary>
    /// Builds the one-line summary; it reads only the fields that matter for the current Type.
    /// </summary>
    public override string ToString()
    {
        // Rows below 1 print as 1, as in Length. Example: 3 rows of 20 mm bolts give "3 × M20";
        // 22.2 prints as "M22.2".
        string b = $"{Math.Max(1, Rows)} × M{BoltDiameter:0.#}";
        switch (Type)
        {
            case ShearConnectionType.ShearTab:
                // Example with the defaults: (3 − 1) × 75 + 2 × 35 = 220, giving "Shear tab PL
                // 220×10, 3 × M20".
                return $"Shear tab PL {Length:0}×{Thickness:0.#}, {b}";
            case ShearConnectionType.ShearEndPlate:
                // The "2 ×" counts the two bolt lines on the end plate, one on each side of the
                // web.
                return $"End plate t = {Thickness:0.#} over the beam end, 2 × {b}";
            case ShearConnectionType.MomentEndPlate:
                // Each value returned for BoltRows is rounded and added up as a bolt count; a null
                // result gives 0. Example: if it yields 2, 2, 2, 2, the summary reads "8 × M20".
                double[] rw = BasePlate.Numbers(BoltRows);
                int bolts = 0; if (rw != null) foreach (double c in rw) bolts += (int)Math.Round(c);
                return $"Moment end plate t = {Thickness:0.#}, {bolts} × M{BoltDiameter:0.#}"
                    + (FlangeRibs + WebRibs > 0 ? ", ribs" : "")
                    + (ContinuityPlates ? ", continuity plates" : "");
            // Angles and any type not listed above land here.
            default:
                string f = (BeamSide == AngleFastening.Bolted ? "bolted" : "welded") + " / "
                         + (ColumnSide == AngleFastening.Bolted ? "bolted" : "welded");
                // Example with the defaults (single angle, welded to the beam, bolted to the
                // column): "L 90×90×10×220 (welded / bolted), 3 × M20".
                return $"{(Angles == AngleCount.Double ? "2L" : "L")} {LegBeam:0}×{LegColumn:0}×{Thickness:0.#}×{Length:0} ({f}), {b}";
        }
    }

    /// <summary>
    /// Type drives Uses, Label and Layout, so changing it rebuilds the whole grid through
    /// RefreshProperties.
    /// </summary>
    [Category("1 Type"), DisplayName("Connection"), TypeConverter(typeof(ShearConnectionTypeConverter))]
    [Description("Angles (single or double, each leg bolted or welded), a shear tab (single plate) or a shear end plate.")]
    [RefreshProperties(RefreshProperties.All)]
    public ShearConnectionType Type { get; set; } = ShearConnectionType.DoubleAngle;

    /// <summary>
    /// Also decides the Gage label: Single switches it to the g/2 wording.
    /// </summary>
    [Category("1 Type"), DisplayName("Angles: single or double"), TypeConverter(typeof(AngleCountConverter))]
    [Description("Angles: one angle on one side of the beam web, or two angles, one on each side.")]
    [RefreshProperties(RefreshProperties.All)]
    public AngleCount Angles { get; set; } = AngleCount.Single;

    /// <summary>
    /// Bolted on the beam side makes the connection count as bolted in Uses, which shows EdgeH;
    /// Welded makes it count as welded, which shows Weld and Fexx.
    /// </summary>
    [Category("1 Type"), DisplayName("Angles: to the beam"), TypeConverter(typeof(AngleSideConverter))]
    [Description("Angles: the legs on the beam web bolted or welded.")]
    [RefreshProperties(RefreshProperties.All)]
    public AngleFastening BeamSide { get; set; } = AngleFastening.Welded;

    /// <summary>
    /// Bolted on the column side shows Gage and EdgeH; Welded shows the weld fields.
    /// </summary>
    [Category("1 Type"), DisplayName("Angles: to the column"), TypeConverter(typeof(AngleSideConverter))]
    [Description("Angles: the legs on the column bolted or welded.")]
    [RefreshProperties(RefreshProperties.All)]
    public AngleFastening ColumnSide { get; set; } = AngleFastening.Bolted;

    /// <summary>
    /// Length and ToString treat 0 or a negative value as one row; hidden for moment end plates,
    /// which use BoltRows.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Rows n")]
    [Description("Bolts in the vertical line (each line of bolts).")]
    public int Rows { get; set; } = 3;

    /// <summary>
    /// Printed with at most one decimal after "M" in ToString.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Diameter d (mm)")]
    [Description("Bolt diameter: M16 … M30, or 19.05 (3/4 in), 22.2 (7/8 in), 25.4 (1 in).")]
    public double BoltDiameter { get; set; } = 20;

    /// <summary>
    /// Refreshes the grid because it decides, together with Code, whether the slip fields show.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Grade"), TypeConverter(typeof(BoltGradeConverter))]
    [Description("The bolt grade; the list follows the steel code. ECP 205-2001 / 2007: 4.6 … 10.9 snug-tight (bearing type) or 8.8 / 10.9 HSB pretensioned (friction type).")]
    [RefreshProperties(RefreshProperties.All)]
    public BoltGrade Grade { get; set; } = BoltGrade.GroupA;

    /// <summary>
    /// Shown only under the slip rule in Uses (a moment end plate with no Code, or ECP 205 with an
    /// HSB grade).
    /// </summary>
    [Category("2 Bolts"), DisplayName("Slip factor μ")]
    [Description("Pretensioned (HSB) bolts: the friction factor of the contact surfaces (Eq. 6.10).")]
    public double SlipFactor { get; set; } = 0.4;

    /// <summary>
    /// Same visibility rule as SlipFactor.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Slip safety γ"), TypeConverter(typeof(SlipStructureConverter))]
    [Description("ECP 205-2001: the slip safety factor γ by the kind of structure; Case II (wind or earthquake in the combination) takes the lower value.")]
    public SlipStructure SlipKind { get; set; } = SlipStructure.Ordinary;

    /// <summary>
    /// Feeds Length: each row after the first adds one pitch.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Pitch s (mm)")]
    [Description("Vertical spacing of the bolts (≥ 2⅔d, AISC J3.3; 3d preferred).")]
    public double Pitch { get; set; } = 75;

    /// <summary>
    /// Counted twice in Length, once at the top and once at the bottom; hidden for both end plates.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Vertical edge lev (mm)")]
    [Description("From the top and bottom bolts to the top and bottom edges of the angles or plate.")]
    public double EdgeV { get; set; } = 35;

    /// <summary>
    /// Shown when bolts pass through the beam web, or on angles bolted to the column.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Horizontal edge leh (mm)")]
    [Description("From the bolt line to the free edge of the angle leg or plate.")]
    public double EdgeH { get; set; } = 35;

    /// <summary>
    /// Shown only when bolts sit on the column: a shear end plate, or angles bolted to the column.
    /// </summary>
    [Category("2 Bolts"), DisplayName("Gage g (mm)")]
    [Description("Shear end plate and double angles to the column: the distance between the two bolt lines on the column.")]
    public double Gage { get; set; } = 100;

    /// <summary>
    /// Shown for every type; Label calls it an angle thickness only for DoubleAngle.
    /// </summary>
    [Category("3 Angles / plate"), DisplayName("Thickness t (mm)")]
    [Description("Angle thickness, shear tab thickness or end plate thickness.")]
    public double Thickness { get; set; } = 10;

    /// <summary>
    /// Shown for angles and shear tabs; for a tab, Label relabels it as distance a.
    /// </summary>
    [Category("3 Angles / plate"), DisplayName("Leg on the beam / a (mm)")]
    [Description("Double angles: leg on the beam web. Shear tab: distance a from the weld line to the bolt line.")]
    public double LegBeam { get; set; } = 90;

    /// <summary>
    /// For both end plates this is the plate width B, per Label.
    /// </summary>
    [Category("3 Angles / plate"), DisplayName("Leg on the column (mm)")]
    [Description("Double angles: leg on the column. Shear end plate: plate width.")]
    public double LegColumn { get; set; } = 90;

    /// <summary>
    /// Shown for every type, since Uses never names it.
    /// </summary>
    [Category("3 Angles / plate"), DisplayName("Fy (MPa)")]
    [Description("Yield stress of the angles or plate (A36: 250).")]
    public double Fy { get; set; } = 250;

    /// <summary>
    /// Shown for every type, like Fy.
    /// </summary>
    [Category("3 Angles / plate"), DisplayName("Fu (MPa)")]
    [Description("Tensile strength of the angles or plate (A36: 400).")]
    public double Fu { get; set; } = 400;

    /// <summary>
    /// Hidden for both end plates, and shown for angles and shear tabs.
    /// </summary>
    [Category("3 Angles / plate"), DisplayName("Setback (mm)")]
    [Description("Gap between the beam end and the column face.")]
    public double Setback { get; set; } = 12;

    /// <summary>
    /// Hidden where the weld it sizes is CJP; on a moment end plate it sizes the web welds.
    /// </summary>
    [Category("4 Welds"), DisplayName("Fillet weld w (mm)")]
    [Description("Leg size of the fillet welds (each side).")]
    public double Weld { get; set; } = 8;

    /// <summary>
    /// Zero or less counts as CJP in FlangesCjp even when FlangeWeldKind is Fillet.
    /// </summary>
    [Category("4 Welds"), DisplayName("Flange welds w (mm)")]
    [Description("Moment end plate: fillet welds on both faces of each beam flange to the plate (0, in older files: CJP).")]
    public double FlangeWeld { get; set; } = 12;

    /// <summary>
    /// Used only while PlateHeight is automatic and the plate is not at the apex.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Extension above the top flange (mm)")]
    [Description("How far the plate goes beyond the top flange; 0 = flush (the plate ends at the flange).")]
    public double ExtensionTop { get; set; } = 100;

    /// <summary>
    /// Same visibility rule as ExtensionTop.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Extension below the bottom flange (mm)")]
    [Description("How far the plate goes beyond the bottom flange; 0 = flush (the plate ends at the flange).")]
    public double ExtensionBottom { get; set; } = 100;

    /// <summary>
    /// A space-separated list of counts per row; ToString sums it for the bolt total.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Bolts per row")]
    [Description("The bolts in each row across the plate, from the top to the bottom, e.g. 2 2 2 2 (four rows of two). AISC 360-22: symmetric (the same read from either end); ECP 205-2001: any.")]
    public string BoltRows { get; set; } = "2 2 2 2";

    /// <summary>
    /// An empty string is the default, so the spacing comes from the rule in this field's own
    /// description.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Row spacing (mm)")]
    [Description("Distances between the rows from the top, one fewer than the rows, e.g. 110 330 110 (one value = all); placed by Row 1 from the top edge (0: centred on the plate). Empty with 4 rows: one row 50 mm outside and one 50 mm inside each flange.")]
    public string BoltRowSpacing { get; set; } = "";

    /// <summary>
    /// A single value applies to every row, as the description states.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Bolt pitch in the row (mm)")]
    [Description("The distance between the bolts of a row across the plate (the gage for rows of two), one value per row or one for all; each row is centred on the beam web.")]
    public string BoltRowPitch { get; set; } = "100";

    /// <summary>
    /// Shown only when some flange or web rib exists.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Stiffeners: length along the beam (mm)")]
    [Description("How far the ribs run along the beam (the flange stiffener: at least its height on the plate / tan 30°, AISC Design Guide 4).")]
    public double RibLength { get; set; } = 200;

    /// <summary>
    /// Same visibility rule as RibLength.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Stiffeners: thickness (mm)")]
    [Description("Thickness of the ribs (at least the beam web thickness × Fy beam / Fy rib).")]
    public double RibThickness { get; set; } = 10;

    /// <summary>
    /// Same visibility rule as RibLength.
    /// </summary>
    [Category("5 Moment end plate"), DisplayName("Stiffeners: fillet weld (mm)")]
    [Description("Fillet welds on both sides of each rib, to the plate and to the beam.")]
    public double RibWeld { get; set; } = 6;

    /// <summary>
    /// Shown only with ContinuityPlates ticked and not at the apex.
    /// </summary>
    [Category("6 Column"), DisplayName("Continuity plates: thickness (mm)")]
    [Description("Thickness of the continuity plates.")]
    public double ContinuityThickness { get; set; } = 12;

    /// <summary>
    /// Same visibility rule as ContinuityThickness.
    /// </summary>
    [Category("6 Column"), DisplayName("Continuity plates: fillet weld (mm)")]
    [Description("Fillet welds on both faces of each continuity plate, to the column flange and to the column web (the plates clipped 20 mm at the corners).")]
    public double ContinuityWeld { get; set; } = 8;

    /// <summary>
    /// Shown wherever any weld exists, including a CJP-only case in which Weld is hidden.
    /// </summary>
    [Category("4 Welds"), DisplayName("FEXX (MPa)")]
    [Description("Electrode strength: E70 = 482 MPa (E49: 490).")]
    public double Fexx { get; set; } = 482;

    /// <summary>Shows a connection field in the grid with a properly formatted name and help.</summary>
    private sealed class Shown : PropertyDescriptor
    {
        /// <summary>
        /// Wraps one reflected descriptor with the grid label, help, category and sort key chosen
        /// in GetProperties.
        /// </summary>
        private readonly PropertyDescriptor _p; private readonly string _name, _help, _category, _key;

        /// <summary>
        /// The new Category, DisplayName and Description attributes are added to the wrapped
        /// descriptor's own. A null category falls back to the property's attribute category, and a
        /// null help becomes an empty description attribute.
        /// </summary>
        public Shown(PropertyDescriptor p, string name, string help, string category, string key)
            : base(p, new Attribute[] { new CategoryAttribute(category ?? p.Category), new DisplayNameAttribute(name), new DescriptionAttribute(help ?? "") })
        { _p = p; _name = name; _help = help; _category = category ?? p.Category; _key = key; }

        /// <summary>
        /// The grid sees the ordered key "GGII|Name" as the row name, and PropertyName strips the
        /// prefix; outside the layout the plain property name is used.
        /// </summary>
        public override string Name => _key ?? _p.Name;
        public override string Category => _category;
        public override string DisplayName => _name;
        public override string Description => _help;
        public override Type ComponentType => _p.ComponentType;
        public override bool IsReadOnly => _p.IsReadOnly;
        public override Type PropertyType => _p.PropertyType;
        public override bool CanResetValue(object component) => _p.CanResetValue(component);
        /// <summary>
        /// Reads, writes and resets go through the wrapped reflected descriptor, so edits change
        /// the real property on the connection.
        /// </summary>
        public override object GetValue(object component) => _p.GetValue(component);
        public override void ResetValue(object component) => _p.ResetValue(component);
        public override void SetValue(object component, object value) => _p.SetValue(component, value);
        public override bool ShouldSerializeValue(object component) => _p.ShouldSerializeValue(component);
        /// <summary>
        /// Keeping the original converter preserves the enum converters declared on the properties,
        /// such as WeldKindConverter.
        /// </summary>
        public override TypeConverter Converter => _p.Converter;
    }
}
