/*
 * The small value types of the model: quantity kinds and units, load axes and parts, support
 * schemes, element and area kinds, load case and combination types, analysis and steel design
 * settings, work plane kinds, template choices and a few dialog choices. Where a dialog casts a
 * combo index to one of them, the members follow that combo's order. Files store them by name.
 */
namespace SOLLAVIK.Frame3D.Model;

/// <summary>The kind of quantity a value holds, which decides how UnitConvert scales and labels it.
/// None is a plain number (ratios, factors, angles, counts): never converted.</summary>
public enum UnitKind
{
    None,
    Length,
    Force,
    Moment,
    LineLoad,
    Stress,
    UnitWeight,
    Area,
    Inertia,
    SectionModulus,
}

/// <summary>Force units, in the order of the unit combos (N, kN, kip, lbf); the name is the label.</summary>
public enum ForceUnit { N, kN, kip, lbf }

/// <summary>Length units, in the order of the unit combos (mm, m, in, ft); the name is the label, except inch.</summary>
public enum LengthUnit { mm, m, inch, ft }

/// <summary>The axes a member load is given in.</summary>
public enum LoadAxes { Global, Local }

/// <summary>The named support schemes of <see cref="SupportTypes"/>; Custom is any other set of flags.</summary>
public enum SupportType { Free, Fixed, Pinned, RollerX, RollerY, RollerZ, PinnedNoTwist, RotationsFixed, Custom }

/// <summary>What a member carries: a frame element (axial, shear, bending, torsion) or a truss element (axial only).</summary>
public enum LineElementKind { Frame, Truss }

/// <summary>Shows <see cref="LineElementKind"/> in the property grid.</summary>
public sealed class LineElementKindConverter() : DescribedEnumConverter(typeof(LineElementKind));

/// <summary>The element kind as the tables and labels name it.</summary>
public static class ElementKindText
{
    public static string Of(LineElementKind k) => DescribedEnumConverter.Text(k);
}

/// <summary>How an area carries load: in-plane forces and bending, in-plane forces only, or bending only.</summary>
public enum ShellKind { Shell, Membrane, Plate }

/// <summary>The type of a load case; the combination generators pick cases by it.</summary>
public enum LoadCaseType { Dead, Live, RoofLive, Snow, Rain, Wind, Seismic, Crane1, Crane2, Crane3, Other }

/// <summary>The use of a load combination, in the order of the combination type combo.</summary>
public enum CombinationType { Strength, Service, Allowable }

/// <summary>The direction a response-spectrum load case acts in; None for an ordinary case.</summary>
public enum SpectrumDirection { None, X, Y }

/// <summary>The analysis a set of results comes from.</summary>
public enum AnalysisMethod { FirstOrder, PDelta, SecondOrderElastic, DirectAnalysis }

/// <summary>The steel design code of the model: AISC 360-22, ECP 205-2026, ECP 205-2007, ECP 205-2001.</summary>
public enum SteelDesignCode { Aisc360, Ecp205, Ecp205_2007, Ecp205_2001 }

/// <summary>LRFD (φ) or ASD (Ω).</summary>
public enum SteelDesignMethod { Lrfd, Asd }

/// <summary>The stability design method, in the order of the stability combo: asked at the check, Direct
/// Analysis, Effective Length.</summary>
public enum SteelStabilityMethod { Ask, DirectAnalysis, EffectiveLength }

/// <summary>The design role of a member: decided by the checks (Auto) or forced.</summary>
public enum MemberRole { Auto, Beam, Column, Brace }

/// <summary>Where divisions by length start: at the start node, at the end node, or equal pieces.</summary>
public enum DivideFrom { Start, End, Equal }

/// <summary>How a work plane was made.</summary>
public enum WorkPlaneKind { XY, XZ, YZ, ThreePoints, Custom }

/// <summary>ASCE 7 exposure category, in the order of the wind dialog (B, C, D).</summary>
public enum WindExposure { B, C, D }

/// <summary>What a load belongs to.</summary>
public enum LoadOwnerKind { Node, Member, Area }

/// <summary>Which part of an item's load in one case a <see cref="LoadRef"/> points at.</summary>
public enum LoadPart { Nodal, Uniform, Patch, Point, Temperature, Area }

/// <summary>The generated structures of <see cref="FrameTemplates"/>.</summary>
public enum TemplateKind { Building, PortalShed, Truss }

/// <summary>Truss web patterns, in the order of the template list (Pratt, Howe, Warren, Warren with verticals).</summary>
public enum TrussPattern { Pratt, Howe, Warren, WarrenWithVerticals }

/// <summary>The structural system for the approximate period Ta = Ct·hn^x, in the order of the period combo.</summary>
public enum PeriodSystem { SteelMomentFrame, ConcreteMomentFrame, BracedEbfBrbf, Other }
