/*
 * The choices of the connection, base plate and composite design settings. The property grid shows
 * them through DescribedEnumConverter, so a member whose name does not read as plain text carries a
 * [Description]; files store the names.
 */
using System.ComponentModel;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>How a beam is tied to the column.</summary>
public enum ShearConnectionType
{
    [Description("Angles")] DoubleAngle,
    [Description("Shear tab")] ShearTab,
    [Description("Shear end plate")] ShearEndPlate,
    [Description("Moment end plate")] MomentEndPlate,
}

/// <summary>One angle on one side of the beam web, or one on each side.</summary>
public enum AngleCount { Single, Double }

/// <summary>How an angle leg is fastened.</summary>
public enum AngleFastening { Bolted, Welded }

/// <summary>Fillet welds or a full-penetration (CJP) groove weld.</summary>
public enum WeldKind
{
    [Description("Fillet welds")] Fillet,
    [Description("CJP groove weld")] CJP,
}

/// <summary>The flanges of a moment end plate that carry extension stiffeners.</summary>
public enum RibSides
{
    [Description("Both flanges")] Both,
    [Description("Top flange only")] Top,
    [Description("Bottom flange only")] Bottom,
}

/// <summary>The kind of structure that sets the slip safety factor γ of pretensioned bolts.</summary>
public enum SlipStructure
{
    [Description("Ordinary steel")] Ordinary,
    [Description("Bridges, cranes, dynamic loads")] Dynamic,
}

/// <summary>Bolt grades: the AISC groups, the ISO classes and the ECP 205 bearing and HSB grades.</summary>
public enum BoltGrade
{
    [Description("Group A")] GroupA,
    [Description("Group B")] GroupB,
    [Description("8.8")] Iso88,
    [Description("10.9")] Iso109,
    [Description("4.6")] G46,
    [Description("4.8")] G48,
    [Description("5.6")] G56,
    [Description("5.8")] G58,
    [Description("6.8")] G68,
    [Description("8.8 HSB")] Hsb88,
    [Description("10.9 HSB")] Hsb109,
}

/// <summary>Anchor rod grades: ISO property classes and ASTM F1554 grades.</summary>
public enum AnchorGrade
{
    [Description("4.6")] G4_6,
    [Description("5.6")] G5_6,
    [Description("8.8")] G8_8,
    [Description("10.9")] G10_9,
    [Description("F1554 Gr. 36")] F1554_36,
    [Description("F1554 Gr. 55")] F1554_55,
    [Description("F1554 Gr. 105")] F1554_105,
}

/// <summary>A fixed or a pinned column base.</summary>
public enum BaseFixity { Fixed, Pinned }

/// <summary>How the base shear is carried.</summary>
public enum BaseShear
{
    [Description("Anchor rods")] AnchorRods,
    Friction,
}

/// <summary>The stiffener set of older base plate files.</summary>
public enum BaseStiffeners { None, WebRibs, FlangeRibs, HollowAxes, HollowCorners }

/// <summary>The web stiffener count of older base plate files.</summary>
public enum WebStiffeners { None, One, Two }

/// <summary>The brace section a brace connection is detailed for.</summary>
public enum BraceKind
{
    Angle,
    [Description("Double angle")] DoubleAngle,
    Channel,
    [Description("Double channel")] DoubleChannel,
    [Description("I-section")] ISection,
    [Description("HSS")] Hss,
}

/// <summary>The member a gusset is welded to where a beam and a column both meet the brace.</summary>
public enum BraceSupport
{
    [Description("Automatic")] Auto,
    Beam,
    Column,
}

/// <summary>How an HSS knife plate is joined to the gusset.</summary>
public enum KnifeJoint { Welded, Bolted }

/// <summary>The failure criterion of composite panels, in the order of the criterion combo.</summary>
public enum CompositeCriterion
{
    Hashin,
    [Description("Tsai–Wu")] TsaiWu,
    [Description("Maximum Stress")] MaximumStress,
}
