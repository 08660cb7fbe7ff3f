/*
 * Holds the connection detail of one brace end and presents it in a property grid through
 * ICustomTypeDescriptor. GetProperties asks Uses which properties the current Kind, Joint, Lines,
 * Grade and Code need, and drops the rest. It wraps each remaining property in a Shown descriptor
 * that sets its category, prefixes its label with tabs and gives it a sort key from the Layout
 * table. Properties marked RefreshProperties.All make the grid ask again after an edit, so the
 * rows shown follow the values. Code is not saved, and the owner must set it before the grid reads
 * the object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text.Json.Serialization;
using SOLLAVIK.Frame3D.IO;

namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// Binds the shared DescribedEnumConverter to the BraceSupport enum for the Support row;
    /// KnifeJointConverter below does the same for Joint.
    /// </summary>
    public sealed class BraceSupportConverter : DescribedEnumConverter
    {
        public BraceSupportConverter() : base(typeof(BraceSupport)) { }
    }

    public sealed class KnifeJointConverter : DescribedEnumConverter
    {
        public KnifeJointConverter() : base(typeof(KnifeJoint)) { }
    }

    /// <summary>
    /// The bracing detail of one node (an X brace or a chevron leg): the gusset the brace is end-welded
    /// to and, when the brace is an HSS, the knife plate that goes into it. The property grid shows
    /// only the properties the brace end uses.
    /// </summary>
    public sealed class BraceConnection : ICustomTypeDescriptor
    {
        /// <summary>
        /// Identity of the brace end. It is hidden from the grid and left out of SameAs, so two
        /// ends with the same detail compare equal.
        /// </summary>
        [Browsable(false)]
        public int MemberId { get; set; }
        [Browsable(false)]
        public int NodeId { get; set; }
        [Browsable(false)]
        public BraceKind Kind { get; set; }
        [Browsable(false)]
        public string Group { get; set; }

        // 1 Support
        [Category("1 Support")]
        [DisplayName("Gusset welded to")]
        [TypeConverter(typeof(BraceSupportConverter))]
        [Description("Where a beam and a column both meet the brace at this node: the member the " +
                     "gusset is welded to.")]
        public BraceSupport Support { get; set; }

        // 2 Gusset
        [Category("2 Gusset")]
        [DisplayName("Thickness tg (mm)")]
        public double Thickness { get; set; } = 12;
        [Category("2 Gusset")]
        [DisplayName("Width at the brace bg (mm)")]
        [Description("Width of the gusset across the brace at the end of the bolts (or of the knife " +
                     "plate joint): the Whitmore width is not taken larger. 0 = the Whitmore width.")]
        public double Width { get; set; }
        [Category("2 Gusset")]
        [DisplayName("Free length L1 (mm)")]
        [Description("Unbraced length of the gusset in compression: from the brace end (last bolt " +
                     "line, or the knife plate) to the support, along the brace.")]
        public double FreeLength { get; set; } = 150;
        [Category("2 Gusset")]
        [DisplayName("Effective length factor K")]
        [Description("Gusset buckling: K·L1/r with r = t/√12 (0.65 is usual for a gusset fixed at the " +
                     "support, 1.2 for a long unstiffened edge).")]
        public double K { get; set; } = 0.65;
        [Category("2 Gusset")]
        [DisplayName("Fy (MPa)")]
        public double Fy { get; set; } = 250;
        [Category("2 Gusset")]
        [DisplayName("Fu (MPa)")]
        public double Fu { get; set; } = 400;

        // 3 Bolts
        [Category("3 Bolts")]
        [DisplayName("Diameter d (mm)")]
        public double BoltDiameter { get; set; } = 20;
        /// <summary>
        /// Changing the grade makes the grid rebuild its rows, because Uses shows the slip rows
        /// only for an HSB grade.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Category("3 Bolts")]
        [DisplayName("Grade")]
        [TypeConverter(typeof(BoltGradeConverter))]
        [Description("The bolt grade; the list follows the steel code. ECP 205-2001: 4.6 … 10.9 " +
                     "snug-tight (bearing type) or 8.8 / 10.9 HSB pretensioned (friction type).")]
        public BoltGrade Grade { get; set; }
        /// <summary>
        /// Not serialized. Uses reads it to show the slip rows only under ECP 205-2001, so while
        /// Code is null those rows stay hidden.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public SteelDesignCode? Code { get; set; }
        [Category("3 Bolts")]
        [DisplayName("Slip factor μ")]
        [Description("Pretensioned (HSB) bolts: the friction factor of the contact surfaces " +
                     "(ECP 205-2001 Eq. 6.10).")]
        public double SlipFactor { get; set; } = 0.40;
        [Category("3 Bolts")]
        [DisplayName("Slip safety γ")]
        [TypeConverter(typeof(SlipStructureConverter))]
        [Description("ECP 205-2001: the slip safety factor γ by the kind of structure; Case II " +
                     "(wind or earthquake in the combination) takes the lower value.")]
        public SlipStructure SlipKind { get; set; } = SlipStructure.Ordinary;
        [Category("3 Bolts")]
        [DisplayName("Threads excluded (X)")]
        public bool ThreadsExcluded { get; set; }
        [Category("3 Bolts")]
        [DisplayName("Bolts per line n")]
        [Description("Bolts in each line along the brace.")]
        public int BoltsPerLine { get; set; } = 3;
        /// <summary>
        /// Refreshes the grid because Gage is shown only with two lines or more.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Category("3 Bolts")]
        [DisplayName("Lines across")]
        [Description("Lines of bolts side by side across the leg or the web.")]
        public int Lines { get; set; } = 1;
        [Category("3 Bolts")]
        [DisplayName("Pitch s (mm)")]
        [Description("Spacing of the bolts along the brace.")]
        public double Pitch { get; set; } = 70;
        [Category("3 Bolts")]
        [DisplayName("Gage between lines g (mm)")]
        [Description("Spacing of the lines across (with two lines or more).")]
        public double Gage { get; set; } = 60;
        [Category("3 Bolts")]
        [DisplayName("End distance Le (mm)")]
        [Description("From the last bolt to the end of the brace, and to the end of the gusset (along " +
                     "the force).")]
        public double EndDistance { get; set; } = 40;
        [Category("3 Bolts")]
        [DisplayName("Edge distance across e2 (mm)")]
        [Description("From the outer bolt line to the edge across: the leg toe (angles), the flange " +
                     "or the far edge of the web (channels, I), the edge of the knife plate (HSS) " +
                     "and the edge of the gusset – for block shear.")]
        public double EdgeDistance { get; set; } = 35;

        // 4 Knife plate (HSS)
        [Category("4 Knife plate (HSS)")]
        [DisplayName("Thickness tk (mm)")]
        [Description("The plate fitted in the slot at the end of the HSS (slot = tk + 3 mm).")]
        public double KnifeThickness { get; set; } = 12;
        [Category("4 Knife plate (HSS)")]
        [DisplayName("Width bk (mm)")]
        [Description("Width of the knife plate (at least the HSS depth in the plane of the plate); " +
                     "0 = the HSS depth + 2 × 25 mm.")]
        public double KnifeWidth { get; set; }
        [Category("4 Knife plate (HSS)")]
        [DisplayName("Weld to the HSS w (mm)")]
        [Description("The four fillet welds of the HSS walls to the knife plate.")]
        public double SlotWeld { get; set; } = 6;
        [Category("4 Knife plate (HSS)")]
        [DisplayName("Weld length l (mm)")]
        [Description("Length of each of the four welds (the lap of the HSS on the plate). Shear lag " +
                     "needs l ≥ the HSS depth for U = 1 − x̄/l.")]
        public double SlotWeldLength { get; set; } = 200;
        /// <summary>
        /// Refreshes the grid because the lap weld rows depend on the joint, and so do all the bolt
        /// rows through HasBolts.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Category("4 Knife plate (HSS)")]
        [DisplayName("Joint to the gusset")]
        [TypeConverter(typeof(KnifeJointConverter))]
        [Description("The knife plate laps the gusset: fillet welded along the two edges of the lap, " +
                     "or bolted (the bolts under 3 Bolts).")]
        public KnifeJoint Joint { get; set; }
        [Category("4 Knife plate (HSS)")]
        [DisplayName("Welds to the gusset w (mm)")]
        [Description("The knife plate laps the gusset and is welded to it: the two fillet welds along " +
                     "the edges of the lap.")]
        public double LapWeld { get; set; } = 8;
        [Category("4 Knife plate (HSS)")]
        [DisplayName("Weld length to the gusset (mm)")]
        [Description("The length of each of the two fillet welds of the knife plate to the gusset " +
                     "(the lap).")]
        public double LapWeldLength { get; set; } = 150;

        // 5 Welds
        [Category("5 Welds")]
        [DisplayName("Gusset to support w (mm)")]
        [Description("Fillet welds on both faces of the gusset along the support.")]
        public double SupportWeld { get; set; } = 8;
        [Category("5 Welds")]
        [DisplayName("Gusset to support length (mm)")]
        [Description("Length of the gusset edge welded to the support (each of the two welds).")]
        public double SupportWeldLength { get; set; } = 300;
        [Category("5 Welds")]
        [DisplayName("FEXX (MPa)")]
        [Description("Electrode strength (E70: 482 MPa).")]
        public double Fexx { get; set; } = 482;

        /// <summary>
        /// Shallow copy. Every property is a value type or a string, so the copy shares nothing
        /// that can change.
        /// </summary>
        public BraceConnection Clone() => (BraceConnection)MemberwiseClone();

        /// <summary>A bolted brace (not an HSS).</summary>
        public bool IsBolted() => Kind != BraceKind.Hss;
        /// <summary>The brace has bolts in this layout (bolted brace, or HSS with the bolted knife plate).</summary>
        public bool HasBolts() => Kind != BraceKind.Hss || Joint == KnifeJoint.Bolted;

        /// <summary>
        /// Compares every detail property using exact double equality, but not MemberId, NodeId,
        /// Group or Code; a null argument gives false. A new property must be added here, or two
        /// ends that differ only in it will count as the same.
        /// </summary>
        public bool SameAs(BraceConnection o) =>
            o != null && Kind == o.Kind && Support == o.Support && Thickness == o.Thickness
            && Width == o.Width && FreeLength == o.FreeLength && K == o.K && Fy == o.Fy && Fu == o.Fu
            && BoltDiameter == o.BoltDiameter && Grade == o.Grade && ThreadsExcluded == o.ThreadsExcluded
            && SlipFactor == o.SlipFactor && SlipKind == o.SlipKind
            && BoltsPerLine == o.BoltsPerLine
            && Lines == o.Lines && Pitch == o.Pitch && Gage == o.Gage && EndDistance == o.EndDistance
            && EdgeDistance == o.EdgeDistance
            && KnifeThickness == o.KnifeThickness && KnifeWidth == o.KnifeWidth && SlotWeld == o.SlotWeld
            && SlotWeldLength == o.SlotWeldLength && Joint == o.Joint && LapWeld == o.LapWeld
            && LapWeldLength == o.LapWeldLength && SupportWeld == o.SupportWeld
            && SupportWeldLength == o.SupportWeldLength && Fexx == o.Fexx;

        public override string ToString()
        {
            string g = "gusset t = " + Num(Thickness);
            if (Kind == BraceKind.Hss)
                return Joint == KnifeJoint.Bolted
                    ? $"Knife plate t = {Num(KnifeThickness)}, " +
                      $"{System.Math.Max(1, Lines) * System.Math.Max(1, BoltsPerLine)} × M{Num(BoltDiameter)} " +
                      $"to the gusset, {g}"
                    : "Knife plate t = " + Num(KnifeThickness) + " welded to the gusset, " + g;
            return $"{System.Math.Max(1, Lines) * System.Math.Max(1, BoltsPerLine)} × M{Num(BoltDiameter)}, {g}";
        }
        /// <summary>
        /// Formats with at most two decimals in invariant culture: 12 gives "12" and 12.5 gives
        /// "12.5".
        /// </summary>
        static string Num(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>Whether the property is used by the selected brace end.</summary>
        public bool Uses(string property)
        {
            // Property names are matched as strings, so renaming a property means changing this
            // switch and Layout with it. Any name not listed, such as the gusset, support and weld
            // rows, is always shown.
            bool hss = Kind == BraceKind.Hss;
            switch (property)
            {
                case "BoltDiameter": case "Grade": case "ThreadsExcluded": case "BoltsPerLine":
                case "Lines": case "Pitch": case "EndDistance": case "EdgeDistance":
                    return HasBolts();
                // With a single line there is no spacing across, so Gage stays hidden even when
                // there are bolts.
                case "Gage": return HasBolts() && Lines > 1;
                case "SlipFactor": case "SlipKind":
                    // Only the exact ECP 205-2001 code shows the slip rows; ECP 205 and ECP
                    // 205-2007 never do, even with an HSB grade.
                    return HasBolts() && Code == SteelDesignCode.Ecp205_2001 && BoltGrades.IsHsb(Grade);
                // The knife plate rows belong to an HSS brace only. An HSS with a bolted joint
                // also shows the bolt rows through HasBolts.
                case "KnifeThickness": case "KnifeWidth": case "SlotWeld": case "SlotWeldLength": case "Joint":
                    return hss;
                case "LapWeld": case "LapWeldLength":
                    return hss && Joint == KnifeJoint.Welded;
                default: return true;
            }
        }

        /// <summary>
        /// Each row starts with its category name and then lists its properties in display order.
        /// GetProperties uses the row number and the position in the row to build the label prefix
        /// and the sort key.
        /// </summary>
        static readonly string[][] Layout =
        {
            new[] { "1 Support", "Support" },
            new[] { "2 Gusset", "Thickness", "Width", "FreeLength", "K", "Fy", "Fu" },
            new[] { "3 Bolts", "BoltDiameter", "Grade", "SlipFactor", "SlipKind", "ThreadsExcluded",
                    "BoltsPerLine", "Lines", "Pitch", "Gage", "EndDistance", "EdgeDistance" },
            new[] { "4 Knife plate (HSS)", "KnifeThickness", "KnifeWidth", "SlotWeld", "SlotWeldLength",
                    "Joint", "LapWeld", "LapWeldLength" },
            new[] { "5 Welds", "SupportWeld", "SupportWeldLength", "Fexx" },
        };

        /// <summary>The property name behind a name of the grid.</summary>
        public static string PropertyName(string gridName) => BeamConnection.PropertyName(gridName);

        /// <summary>A property shown under its group, named by its sort key.</summary>
        sealed class Shown : PropertyDescriptor
        {
            readonly PropertyDescriptor _p;
            readonly string _name;
            readonly string _key;
            /// <summary>
            /// Replaces the wrapped property's category, display name and description. A null
            /// category keeps the original one, and a null help becomes an empty description.
            /// </summary>
            public Shown(PropertyDescriptor p, string name, string help, string category, string key) :
                base(p, new Attribute[] { new CategoryAttribute(category ?? p.Category),
                    new DisplayNameAttribute(name), new DescriptionAttribute(help ?? "") })
            { _p = p; _name = name; _key = key; }
            /// <summary>
            /// The sort key stands in as the name, so code reading Name gets keys such as
            /// "0301|BoltDiameter", and PropertyName maps a grid name back. Without a key, the real
            /// name is used.
            /// </summary>
            public override string Name => _key ?? _p.Name;
            public override string DisplayName => _name;
            public override System.Type ComponentType => _p.ComponentType;
            public override bool IsReadOnly => _p.IsReadOnly;
            public override System.Type PropertyType => _p.PropertyType;
            public override bool CanResetValue(object component) => _p.CanResetValue(component);
            /// <summary>
            /// Reads and writes go straight to the wrapped descriptor, so grid edits land on the
            /// real property.
            /// </summary>
            public override object GetValue(object component) => _p.GetValue(component);
            public override void ResetValue(object component) => _p.ResetValue(component);
            public override void SetValue(object component, object value) => _p.SetValue(component, value);
            public override bool ShouldSerializeValue(object component) => _p.ShouldSerializeValue(component);
            public override TypeConverter Converter => _p.Converter;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // Passing true reads the declared properties without coming back through this custom
            // descriptor, which would recurse; the attribute filter is applied here.
            var all = TypeDescriptor.GetProperties(this, attributes, true);
            var list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor p in all)
            {
                // Rows the current brace end does not use are left out entirely, not just made
                // read-only.
                if (!Uses(p.Name)) continue;
                string label = p.DisplayName;
                string group = null;
                string key = null;
                for (int g = 0; g < Layout.Length; g++)
                {
                    // Searching from index 1 skips the category name held in slot 0.
                    int col = System.Array.IndexOf(Layout[g], p.Name, 1);
                    if (col < 0) continue;
                    group = Layout[g][0];
                    // Tabs stay invisible, and more of them sort earlier in a name-ordered list.
                    // In the 3 Bolts row of 12 entries, BoltDiameter at position 1 gets 11 tabs
                    // and EdgeDistance at 11 gets one, which keeps the Layout order.
                    label = new string('\t', Layout[g].Length - col) + label;
                    // Two-digit row and position numbers make keys that sort in Layout order:
                    // BoltDiameter, in the third row at position 1, gives "0301|BoltDiameter".
                    key = $"{g + 1:D2}{col:D2}|{p.Name}";
                    break;
                }
                // A property missing from Layout keeps its own category and label, and gets a null
                // key.
                list.Add(new Shown(p, label, p.Description, group, key));
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }

        /// <summary>
        /// The call without a filter uses the same filtering and ordering.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() =>
            ((ICustomTypeDescriptor)this).GetProperties(null);

        /// <summary>
        /// These members pass true to TypeDescriptor so they return the default, attribute-based
        /// answers instead of calling back into this descriptor.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);
        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);
        object ICustomTypeDescriptor.GetEditor(System.Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        /// <summary>
        /// The object itself owns every property, so the Shown descriptors get and set values on
        /// this instance.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;
    }
}
