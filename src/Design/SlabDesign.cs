/*
 * Holds the result records of area design and the labels the viewer shows for them. SlabComponent
 * names every quantity that can be drawn. SlabComponents gives its display order, name and
 * description, maps composite failure modes onto SlabCell.Modes, and decides from an AreaDesign's
 * kind flags and cell data whether a component means anything for that element. SlabCell carries
 * per-cell ratios and steel amounts and answers Value for a chosen component. AreaDesign gathers
 * cells, checks and element-wide steel figures into an overall pass status, and PunchingCheck
 * records one column-against-slab punching check; setters are internal, so these records are
 * filled inside the assembly and only read outside it.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>The components of an area design that can be shown in the viewer.</summary>
    public enum SlabComponent
    {
        /// <summary>
        /// The enum order carries meaning: IsAs needs AsTopX to AsBottomY to be consecutive, and
        /// ModeIndex needs PlyFailure to InPlaneShear to be consecutive and in the order of
        /// SlabCell.Modes, so inserting a member inside either run shifts those mappings.
        /// </summary>
        Ratio, AsTopX, AsTopY, AsBottomX, AsBottomY, Shear, Reinforcement,
        PlyFailure, FiberTension, FiberCompression, MatrixTension, MatrixCompression,
        InPlaneShear, Interaction, Interlaminar, Sheathing
    }

    public static class SlabComponents
    {
        /// <summary>The order in which the components appear in the viewer.</summary>
        public static readonly SlabComponent[] Order =
        {
            SlabComponent.Ratio, SlabComponent.AsTopX, SlabComponent.AsTopY,
            SlabComponent.AsBottomX, SlabComponent.AsBottomY, SlabComponent.Shear,
            SlabComponent.Reinforcement,
            SlabComponent.PlyFailure, SlabComponent.FiberTension, SlabComponent.FiberCompression,
            SlabComponent.MatrixTension, SlabComponent.MatrixCompression, SlabComponent.InPlaneShear,
            SlabComponent.Interaction, SlabComponent.Interlaminar, SlabComponent.Sheathing
        };

        /// <summary>
        /// Ratio, and any value not listed, falls to the default label "Design Ratio".
        /// </summary>
        public static string Name(SlabComponent c) => c switch
        {
            SlabComponent.AsTopX => "As Top x",
            SlabComponent.AsTopY => "As Top y",
            SlabComponent.AsBottomX => "As Bottom x",
            SlabComponent.AsBottomY => "As Bottom y",
            SlabComponent.Shear => "One-Way Shear",
            SlabComponent.Reinforcement => "Reinforcement",
            SlabComponent.PlyFailure => "Ply Failure",
            SlabComponent.FiberTension => "Fiber Tension",
            SlabComponent.FiberCompression => "Fiber Compression",
            SlabComponent.MatrixTension => "Matrix Tension",
            SlabComponent.MatrixCompression => "Matrix Compression",
            SlabComponent.InPlaneShear => "In-Plane Shear",
            SlabComponent.Interaction => "Interaction",
            SlabComponent.Interlaminar => "Interlaminar Shear",
            SlabComponent.Sheathing => "Sheathing Shear",
            _ => "Design Ratio"
        };

        /// <summary>
        /// Same fallback as Name: Ratio gets the description of the overall ratio.
        /// </summary>
        public static string Description(SlabComponent c) => c switch
        {
            SlabComponent.AsTopX => "Concrete (ACI 318-25): required reinforcement As, top (+z) face, along local x (mm²/m)",
            SlabComponent.AsTopY => "Concrete (ACI 318-25): required reinforcement As, top (+z) face, along local y (mm²/m)",
            SlabComponent.AsBottomX => "Concrete (ACI 318-25): required reinforcement As, bottom (−z) face, along local x (mm²/m)",
            SlabComponent.AsBottomY => "Concrete (ACI 318-25): required reinforcement As, bottom (−z) face, along local y (mm²/m)",
            SlabComponent.Shear => "Concrete (ACI 318-25 §22.5): one-way shear ratio Vu / φVc",
            SlabComponent.Reinforcement => "Concrete: required / provided reinforcement (shell sections with bars)",
            SlabComponent.PlyFailure => "Composite panels: the highest ply failure ratio of the criterion",
            SlabComponent.FiberTension => "Composite panels: fiber tension ratio (σ1 ≥ 0)",
            SlabComponent.FiberCompression => "Composite panels: fiber compression ratio (σ1 < 0)",
            SlabComponent.MatrixTension => "Composite panels: matrix tension ratio (σ2 ≥ 0)",
            SlabComponent.MatrixCompression => "Composite panels: matrix compression ratio (σ2 < 0)",
            SlabComponent.InPlaneShear => "Composite panels: in-plane shear ratio |τ12| / S12 (maximum stress)",
            SlabComponent.Interaction => "Composite panels: Tsai–Wu interaction ratio",
            SlabComponent.Interlaminar => "Composite panels: interlaminar shear ratio τ / S13",
            SlabComponent.Sheathing => "Shear walls (SDPWS 2021 §4.3.3): in-plane shear ratio of the sheathing v / φD·vn",
            _ => "The highest design ratio of each element"
        };

        public static int ModeIndex(SlabComponent c)
        {
            // Offset from PlyFailure: FiberTension gives 1 and InPlaneShear gives 5, while
            // components before PlyFailure give negative values.
            int i = (int)c - (int)SlabComponent.PlyFailure;
            // Only the six ply modes map to a Modes slot; Interaction, at offset 6, and Ratio, at
            // a negative offset, both give -1.
            return i >= 0 && i < 6 ? i : -1;
        }

        /// <summary>
        /// Relies on the four As members being consecutive in the enum.
        /// </summary>
        public static bool IsAs(SlabComponent c) => c is >= SlabComponent.AsTopX and <= SlabComponent.AsBottomY;

        /// <summary>Does the component mean anything for this element?</summary>
        public static bool AppliesTo(AreaDesign ad, SlabComponent c)
        {
            // The overall ratio exists for every element kind.
            if (c == SlabComponent.Ratio) return true;
            if (IsAs(c) || c == SlabComponent.Shear) return ad.IsConcrete;
            // A null Section fails the property pattern, so a concrete element without a shell
            // section reports no reinforcement ratio.
            if (c == SlabComponent.Reinforcement) return ad.IsConcrete && ad.Section is {Reinforced: true};
            if (c == SlabComponent.Sheathing) return ad.IsStudWall;
            // Every remaining component is composite-only.
            if (!ad.IsComposite) return false;
            int m = ModeIndex(c);
            // A ply-mode component applies only when some cell actually evaluated it (non-NaN);
            // Interaction and Interlaminar have no mode slot and so always apply to composites.
            return m < 0 || ad.Cells.Exists(x => !double.IsNaN(x.Modes[m]));
        }

        /// <summary>The components that exist for the designed elements.</summary>
        public static List<SlabComponent> Available(DesignResults? res)
        {
            var list = new List<SlabComponent>();
            // Walks Order, so the list keeps viewer order; Ratio is always listed, even for null
            // results, and elements with Supported false never add components.
            foreach (SlabComponent c in Order)
                if (c == SlabComponent.Ratio || (res != null && res.Areas.Exists(a => a.Supported && AppliesTo(a, c))))
                    list.Add(c);
            return list;
        }
    }

    /// <summary>One cell of a slab design (the cells tile the element).</summary>
    public sealed class SlabCell
    {
        public int Index { get; internal set; }
        /// <summary>The corners, for display.</summary>
        public Point3D[] Corners { get; internal set; }
        public Point3D Centre { get; internal set; }
        /// <summary>One-way shear ratio Vu / phiVc.</summary>
        public double ShearRatio { get; internal set; }
        /// <summary>SDPWS §4.3.3 in-plane shear ratio of a shear wall.</summary>
        public double WallShearRatio { get; internal set; }
        /// <summary>Compression ratio of a shear wall.</summary>
        public double CompressionRatio { get; internal set; }
        /// <summary>Ductility ratio of a shear wall.</summary>
        public double DuctilityRatio { get; internal set; }
        /// <summary>Concrete reinforcement ratio (required / provided).</summary>
        public double ReinforcementRatio { get; internal set; }
        /// <summary>The composite criterion's maximum ply failure ratio.</summary>
        public double PlyRatio { get; internal set; }
        public double InterlaminarRatio { get; internal set; }
        /// <summary>Required steel per face and direction:
        /// [0] As top x, [1] As top y, [2] As bottom x, [3] As bottom y (mm²/m).</summary>
        public double[] As { get; } = new double[4];
        /// <summary>The total factored moment, per unit width, behind each As.</summary>
        public double[] AsForces { get; } = new double[4];
        /// <summary>Composite failure mode ratios:
        /// [0] ply failure, [1] fiber tension, [2] fiber compression,
        /// [3] matrix tension, [4] matrix compression, [5] in-plane shear (NaN = not evaluated).</summary>
        public double[] Modes { get; } = { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };

        /// <summary>
        /// Largest of the scalar ratios, skipping NaN; because it starts at 0, a cell with no
        /// evaluated ratio reports 0. The As amounts and the Modes array are not included, so ply
        /// modes count only through PlyRatio.
        /// </summary>
        public double MaxRatio
        {
            get
            {
                double m = 0;
                foreach (double r in new[]
                         { ShearRatio, WallShearRatio, CompressionRatio, DuctilityRatio,
                           ReinforcementRatio, PlyRatio, InterlaminarRatio })
                    if (!double.IsNaN(r)) m = Math.Max(m, r);
                return m;
            }
        }

        /// <summary>The value of one component ratio for this cell (NaN = none).</summary>
        public double Value(SlabComponent c) => c switch
        {
            SlabComponent.AsTopX => As[0],
            SlabComponent.AsTopY => As[1],
            SlabComponent.AsBottomX => As[2],
            SlabComponent.AsBottomY => As[3],
            SlabComponent.Shear => ShearRatio,
            SlabComponent.Reinforcement => ReinforcementRatio,
            SlabComponent.PlyFailure => PlyRatio,
            SlabComponent.Interlaminar => InterlaminarRatio,
            SlabComponent.Sheathing => WallShearRatio,
            SlabComponent.Ratio => MaxRatio,
            _ => SlabComponents.ModeIndex(c) is int m && m >= 0 ? Modes[m] : MaxRatio
        };
    }

    /// <summary>
    /// Design result for one area element: its kind flags, per-cell results, checks, and
    /// element-wide minimum, provided and governing steel.
    /// </summary>
    public sealed class AreaDesign
    {
        /// <summary>
        /// Non-nullable but starts as null, so whoever builds the design must assign Area and
        /// Material before they are read.
        /// </summary>
        public AreaElement Area { get; internal set; } = null!;
        public Material Material { get; internal set; } = null!;
        public bool IsWall { get; internal set; }
        /// <summary>A composite panel, checked ply by ply against its failure criterion.</summary>
        public bool IsComposite { get; internal set; }
        /// <summary>A wood-framed shear wall.</summary>
        public bool IsStudWall { get; internal set; }
        /// <summary>A concrete slab or wall.</summary>
        public bool IsConcrete => !IsComposite && !IsStudWall;
        /// <summary>
        /// Composite takes precedence over stud wall, and stud wall over wall; a concrete element
        /// is named "Wall" or "Slab" by IsWall.
        /// </summary>
        public string KindName => IsComposite ? "Composite panel" : IsStudWall ? "Shear wall" : IsWall ? "Wall" : "Slab";
        /// <summary>
        /// Has no initializer, so it stays null until set.
        /// </summary>
        public string NotSupportedReason { get; internal set; }
        public double D { get; internal set; }
        public double H { get; internal set; }
        public string VerticalAxis { get; internal set; } = "";
        public ShellSection? Section { get; internal set; }
        /// <summary>
        /// Starts true; an element set to false is left out of Available and reports "Not
        /// designed".
        /// </summary>
        public bool Supported { get; internal set; } = true;

        public List<SlabCell> Cells { get; } = new();
        /// <summary>
        /// These checks alone drive MaxRatio and therefore Passes.
        /// </summary>
        public List<DesignCheck> Checks { get; } = new();
        public List<string> Info { get; } = new();
        public List<string> Notes { get; } = new();
        /// <summary>Minimum steel: [0] x (local-1) direction, [1] y; mm²/m.</summary>
        public double[] AsMin { get; } = new double[2];
        /// <summary>Depths of the reinforcement layers, one per face entry (mm).</summary>
        public double[] DLayer { get; } = new double[4];
        /// <summary>The steel provided on each face, same order and units as <see cref="SlabCell.As"/> (mm²/m).</summary>
        public double[] Provided { get; } = new double[4];
        /// <summary>The largest As each face takes over the whole element (mm²/m).</summary>
        public double[] AsMax { get; } = new double[]{0, 0, 0, 0};
        /// <summary>The combination behind each face's AsMax ("" = none).</summary>
        public string[] AsMaxCombo { get; } = new[]{"", "", "", ""};
        /// <summary>
        /// Only checks not flagged Informational count, and cell ratios are not consulted; with no
        /// such checks the ratio is 0 and the element passes.
        /// </summary>
        public double MaxRatio
        {
            get
            {
                double m = 0;
                foreach (DesignCheck ck in Checks) if (!ck.Informational) m = Math.Max(m, ck.Ratio);
                return m;
            }
        }
        /// <summary>
        /// The 1e-9 tolerance lets a ratio that is 1 up to rounding pass: 1.0000000005 passes and
        /// 1.000001 fails; an unsupported element never passes.
        /// </summary>
        public bool Passes => Supported && MaxRatio <= 1.0 + 1e-9;
        /// <summary>
        /// "Not designed" takes precedence over any ratio.
        /// </summary>
        public string Status => !Supported ? "Not designed" : Passes ? "OK" : "FAILS";
    }

    /// <summary>One slab-node punching check: a column against a slab.</summary>
    public sealed class PunchingCheck
    {
        /// <summary>
        /// Same null-forgiving convention: the node, column and slab must be assigned by whoever
        /// builds the check.
        /// </summary>
        public Node Node { get; internal set; } = null!;
        public Member Column { get; internal set; } = null!;
        public AreaElement Slab { get; internal set; } = null!;
        public double B0 { get; internal set; }
        public double D { get; internal set; }
        public double B1 { get; internal set; }
        public double B2 { get; internal set; }
        public double Vu { get; internal set; }
        public double Mua { get; internal set; }
        public double Mub { get; internal set; }
        public double StressU { get; internal set; }
        public double PhiVc { get; internal set; }
        public double Ratio { get; internal set; }
        /// <summary>
        /// Position and Combination start empty rather than null.
        /// </summary>
        public string Position { get; internal set; } = "";
        public string Combination { get; internal set; } = "";
        /// <summary>The critical section, as polylines.</summary>
        public List<Point3D[]> Sides { get; } = new();
        /// <summary>
        /// Text lines of the check, kept in the order they were added.
        /// </summary>
        public List<string> Steps { get; } = new();
    }
}
