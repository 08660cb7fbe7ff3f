/*
 * Models one structural member between two nodes. It holds the section, element kind, end releases
 * and springs, rigid end zones, mesh count and design settings, all exposed to a property grid
 * through their attributes. Loads are kept per load case in a dictionary. The shared Cursor picks
 * the active case, so the grid's load properties read that case's entry, or zero when it has none,
 * and create the entry on first write. Reverse and ReplaceNode rewire the ends, and the geometry
 * helpers all sample the subclass's PointAt. DesignMaterial and CopyPropsTo/CopyDesignTo carry the
 * per-member settings onto a material copy or onto another member.
 */
using System.ComponentModel;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>
/// A member between two nodes: a line element (a beam or a column) or a cable. Each member carries a
/// section *id* into the model's section table (<see cref="Model.Sections"/>) and a *kind*: a frame /
/// beam element takes axial, shear, bending and torsion; a truss element takes axial force only
/// (both ends pinned); a cable (a subclass) carries tension only.
/// </summary>
public abstract class Member : Entity
{
    /// <summary>
    /// Only the RigidZoneFactor setter writes this field, and it clamps the value, so it always
    /// stays within 0 … 1. It starts at 1, which gives fully rigid zones by default.
    /// </summary>
    private double _rzf = 1;   // rigid-zone factor (0 … 1)
    /// <summary>
    /// Never null: the Group setter stores "" for null and trims everything else.
    /// </summary>
    private string _group = "";
    /// <summary>This member's load per load case, keyed by the case id. A case without an entry
    /// carries no load on the member.</summary>
    [Browsable(false)] public Dictionary<int, MemberLoad> Loads { get; } = new();

    // Cursor into the model's load cases. The member forwards its Wx/Wy/Wz/Axes/DeltaT/…/Patches/
    // PointLoads/PointLoadsText to the active case's entry.
    internal LoadCaseCursor Cursor { get; set; } = LoadCaseCursor.Default;

    /// <summary>
    /// End node references. Reverse swaps them and ReplaceNode rebinds them; StartNode/EndNode,
    /// N1/N2, Nodes and Chord all read them.
    /// </summary>
    protected Node _n1, _n2;

    /// <summary>
    /// Stores the two node references as given. Nothing here checks them for null or for both ends
    /// being the same node.
    /// </summary>
    protected Member(Node n1, Node n2)
    {
        _n1 = n1; _n2 = n2;
    }

    /// <summary>
    /// Abstract because each subclass measures its own curve. PositionText, PointLoadsText and
    /// EffLx/EffLy/EffLb all convert fractions or defaults through this value.
    /// </summary>
    [Category("Geometry"), ReadOnly(true), Unit(UnitKind.Length)]
    public abstract double Length { get; }

    /// <summary>
    /// Takes the curve parameter t, where 0 is the start node and 1 is the end. TangentAt clamps
    /// its probes into 0..1, and Sample, Nearest and Bounds call it through ParamAtFraction or
    /// directly.
    /// </summary>
    public abstract Point3D PointAt(double t);

    internal abstract Member SubMember(double t0, double t1, Node a, Node b);

    /// <summary>
    /// Defaults to 1. Nothing here checks that the id exists in the model's section table.
    /// </summary>
    [Category("Analysis"), DisplayName("Section"), TypeConverter(typeof(SectionIdConverter)),
     Description("The member's section: pick one of the model's sections (Define → Sections adds more).")]
    public int SectionId { get; set; } = 1;

    /// <summary>
    /// Defaults to a frame/beam element. TensionOnly is a separate flag that can be combined with
    /// either kind.
    /// </summary>
    [Category("Analysis"), DisplayName("Element kind"), TypeConverter(typeof(LineElementKindConverter)),
     Description("Frame: axial force, shear, bending and torsion. Truss: axial force only (pinned ends).")]
    public LineElementKind Kind { get; set; } = LineElementKind.Frame;

    // ---- Design ----

    [Category("Design"), DisplayName("Design this member"),
     Description("Clear to leave this member out of the design checks.")]
    public bool Designed { get; set; } = true;

    /// <summary>
    /// Auto leaves the choice to the design checks. Beam and Column force the matching concrete
    /// check.
    /// </summary>
    [Category("Design"), DisplayName("Role"),
     Description("Auto: decided from the geometry and forces. Beam / Column / Brace force the concrete beam or column check and label the member in the report.")]
    public MemberRole DesignRole { get; set; } = MemberRole.Auto;

    /// <summary>
    /// Multiplies the unbraced length. For example, K = 0.7 with EffLx = 5 gives an effective
    /// length of 3.5. Nothing here stops zero or negative values.
    /// </summary>
    [Category("Design"), DisplayName("K major (about local z)"),
     Description("Effective length factor for buckling about the section's major axis (x-x, the member's local z). Effective length = K × L.")]
    public double DesignKx { get; set; } = 1;

    [Category("Design"), DisplayName("K minor (about local y)"),
     Description("Effective length factor for buckling about the section's minor axis (y-y, the member's local y).")]
    public double DesignKy { get; set; } = 1;

    /// <summary>
    /// Not clamped here. 1 means no holes; a value such as 0.85 reduces the area used for rupture
    /// to 85 % of the gross area.
    /// </summary>
    [Category("Design"), DisplayName("An/Ag net area ratio"),
     Description("Tension rupture: net area An (the gross area less the bolt holes) over the gross area Ag. 1 = no holes.")]
    public double DesignNetRatio { get; set; } = 1;

    /// <summary>
    /// Combined with DesignNetRatio as Ae = U · An. For example, U = 0.9 with An/Ag = 0.85 leaves
    /// 0.765 of the gross area.
    /// </summary>
    [Category("Design"), DisplayName("U shear lag factor"),
     Description("Tension rupture: shear lag factor U (AISC 360-22 Table D3.1, ECP 205). Ae = U·An. 1 = every element of the section connected.")]
    public double DesignU { get; set; } = 1;

    /// <summary>
    /// Divisor of the span. For example, a 6 m span with 240 allows 6 / 240 = 0.025 m. 0 switches
    /// the check off.
    /// </summary>
    [Category("Design"), DisplayName("Deflection limit, total: L /"),
     Description("Allowed deflection under service combinations that include dead load: span / this value. 0 = no check.")]
    public double DeflectionLimit { get; set; } = 240;

    /// <summary>
    /// With 360 the same 6 m span allows about 0.0167 m, so this limit is stricter than the
    /// total-load default of 240.
    /// </summary>
    [Category("Design"), DisplayName("Deflection limit, live: L /"),
     Description("Allowed deflection under service combinations without dead load: span / this value. 0 = no check.")]
    public double LiveDeflectionLimit { get; set; } = 360;

    /// <summary>
    /// Divisor of the column height. For example, a 3.2 m column with 400 allows 0.008 m of
    /// relative top movement under wind.
    /// </summary>
    [Category("Design"), DisplayName("Drift limit, wind: H /"),
     Description("Columns only: allowed drift (horizontal movement of the top end relative to the bottom end) under service combinations with wind: height / this value. 0 = no check.")]
    public double DriftLimitWind { get; set; } = 400;

    /// <summary>
    /// Looser by default than the wind limit: the same 3.2 m column with 200 allows 0.016 m.
    /// </summary>
    [Category("Design"), DisplayName("Drift limit, seismic: H /"),
     Description("Columns only: allowed drift (horizontal movement of the top end relative to the bottom end) under service combinations with seismic load: height / this value. 0 = no check.")]
    public double DriftLimitSeismic { get; set; } = 200;

    /// <summary>
    /// Per its description, n connectors split the member into equal panels. With the default 2 on
    /// a 6 m member, that is three panels with a = 2 m.
    /// </summary>
    [Category("Design"), DisplayName("Connectors (built-up sections)"),
     Description("Built-up sections (double angles, double channels, star angles, double cold-formed C): the number of intermediate connectors (stitch plates, bolts or welds) along the member. They divide the member into equal panels; the panel length is the connector spacing a of the design checks.")]
    public int DesignConnectors { get; set; } = 2;

    /// <summary>
    /// Get-only, so the array itself is never replaced; only its six entries change. The RelI*
    /// properties, ReleaseStart and HasReleaseAtStart all read or write these entries by index.
    /// </summary>
    [Browsable(false)] public bool[] ReleaseI { get; } = new bool[6];   // [0] N, [1] Vy, [2] Vz, [3] T, [4] My, [5] Mz (hinge = release)

    /// <summary>
    /// Same index layout as ReleaseI. Reverse swaps the two arrays entry by entry.
    /// </summary>
    [Browsable(false)] public bool[] ReleaseJ { get; } = new bool[6];   // same, at the end node j

    /// <summary>
    /// Semi-rigid connections, optional: translational/rotational stiffness (N/m or N·m/rad) at the
    /// start / end joint, in the six directions like ReleaseI/ReleaseJ.
    /// </summary>
    [Browsable(false)] public double[] SpringI { get; } = new double[6];
    /// <summary>
    /// All six entries are stored, swapped by Reverse and copied by CopyPropsTo. Only indices 4 and
    /// 5 have grid properties (SprIMy/SprIMz, SprJMy/SprJMz).
    /// </summary>
    [Browsable(false)] public double[] SpringJ { get; } = new double[6];


    // ---- Connectivity ----

    [Category("Connectivity"), DisplayName("Start node"), ReadOnly(true)]
    public int StartNode => _n1.Id;

    /// <summary>
    /// Reads the current end node, so after Reverse or ReplaceNode this reports the new id.
    /// </summary>
    [Category("Connectivity"), DisplayName("End node"), ReadOnly(true)]
    public int EndNode => _n2.Id;

    /// <summary>Swaps the start and the end of the member, together with its end offsets, releases,
    /// springs and the direction-dependent parts of its loads.</summary>
    public virtual bool Reverse()
    {
        (_n1, _n2) = (_n2, _n1);
        (_offI, _offJ) = (_offJ, _offI);
        // The release and spring arrays are get-only, so the ends are exchanged entry by entry
        // instead of swapping the array references.
        for (int i = 0; i < 6; i++)
        {
            (ReleaseI[i], ReleaseJ[i]) = (ReleaseJ[i], ReleaseI[i]);
            (SpringI[i], SpringJ[i]) = (SpringJ[i], SpringI[i]);
        }
        // Runs over every load case in Loads, not just the active one, so all stored loads follow
        // the new direction.
        foreach (var load in Loads.Values)
        {
            // Global-axis loads do not depend on which end comes first and stay as they are. For
            // local-axis loads the code treats local x and z as flipped by the reversal and local
            // y as unchanged, so only Wx and Wz change sign.
            if (load.Axes == LoadAxes.Local) { load.Wx = -load.Wx; load.Wz = -load.Wz; }
            // The z-face gradient changes sign whatever the load axes. The uniform ΔT and the
            // y-face gradient are left as they are, matching the local y axis being kept.
            load.DeltaTGradientZ = -load.DeltaTGradientZ;
            // Each patch mirrors itself along the member.
            foreach (var p in load.Patches) p.Reverse();
            foreach (var p in load.Points)
            {
                // Positions are fractions of the length, so mirroring is 1 − position. For
                // example, a load at 0.25 moves to 0.75 and stays at the same physical point.
                p.Position = 1 - p.Position;
                // Follows the same rule as the uniform loads: local x and z components flip sign,
                // while Py and My keep theirs.
                if (p.Axes == LoadAxes.Local) { p.Px = -p.Px; p.Pz = -p.Pz; p.Mx = -p.Mx; p.Mz = -p.Mz; }
            }
        }
        // This base version always succeeds. The method is virtual, so a subclass override may
        // report false.
        return true;
    }

    /// <summary>The start node.</summary>
    [Browsable(false)] public Node N1 => _n1;
    /// <summary>
    /// The end node; paired with N1 and swapped by Reverse.
    /// </summary>
    [Browsable(false)] public Node N2 => _n2;

    /// <summary>True for a brace, rod or cable that cannot take compression: the analysis repeats until no
    /// member changes, switching off(shortened) members between passes. Cables are tension-only by type;
    /// this flag makes a frame or truss member tension-only. The design then checks the member in tension only.</summary>
    [Category("Analysis"), DisplayName("Tension only"),
     Description("A brace, rod or cable that cannot take compression: each analysis is repeated, switching the member off whenever it would shorten, until no member changes (the load cases and combinations are solved one by one). The design then checks it in tension only, with the slenderness limit of tension members.")]
    public bool TensionOnly { get; set; }


    // ---- Analysis properties ----

    /// <summary>Turns the section (local y and z) about the member axis. 0 = local y in the chord plane.</summary>
    [Category("Analysis"), DisplayName("Section angle β (deg)"),
     Description("Turns the section (local y and z) about the member axis. 0 = local y (depth) in the vertical plane, pointing up; for vertical members local y = global X.")]
    public double BetaDeg { get; set; }

    /// <summary>
    /// Never negative, because both setters clamp at 0. Reverse swaps the fields directly, and
    /// there is no upper bound against the member length.
    /// </summary>
    private double _offI, _offJ;       // rigid-zone (end) offsets

    /// <summary>
    /// A negative input is stored as 0. For example, −0.1 becomes 0.
    /// </summary>
    [Category("Rigid end zones"), DisplayName("End offset at the start"), Unit(UnitKind.Length),
     Description("Length of the member at its start that lies inside the joint (e.g. half the column depth for a beam). Analysis → End offsets fills it in from the connected members.")]
    public double EndOffsetI { get => _offI; set => _offI = Math.Max(0, value); }

    /// <summary>
    /// Same clamping as EndOffsetI: negative values become 0.
    /// </summary>
    [Category("Rigid end zones"), DisplayName("End offset at the end"), Unit(UnitKind.Length),
     Description("Length of the member at its end that lies inside the joint.")]
    public double EndOffsetJ { get => _offJ; set => _offJ = Math.Max(0, value); }

    /// <summary>Part of the end offsets that is rigid: 1 = fully rigid joint zones, 0 = no effect
    /// (centre-line model). The member is analysed on the part of its length outside the zones.</summary>
    [Category("Rigid end zones"), DisplayName("Rigid-zone factor (0 … 1)"),
     Description("Part of the end offsets that is rigid: 1 = fully rigid joint zones (forces at the joint faces), 0.5 = half rigid, 0 = the offsets have no effect (centre-line model).")]
    public double RigidZoneFactor { get => _rzf; set => _rzf = Math.Clamp(value, 0, 1); }

    /// <summary>
    /// Needs both a non-zero factor and at least one non-zero offset. For example, offsets of 0.2
    /// with factor 0 give false, and so does factor 1 with both offsets 0.
    /// </summary>
    [Browsable(false)] public bool HasRigidZones => RigidZoneFactor > 0 && (EndOffsetI > 0 || EndOffsetJ > 0);

    /// <summary>
    /// Written only through MeshElements, which clamps it to 0 … 500. For example, 800 is stored as
    /// 500 and −3 as 0.
    /// </summary>
    private int _mesh;   // analysis elements inside this member; 0 = the model setting

    /// <summary>
    /// How many straight analysis elements this member is divided into internally: the member stays
    /// one member (selection, loads, design and the displayed results are all whole-member), but the
    /// numbers reported and drawn along it — bending moments, deflections, stresses, internal forces —
    /// follow the member's bending. 0 = the model setting (Analysis → Internal mesh).
    /// </summary>
    [Category("Analysis"), DisplayName("Internal elements (0 = model setting)"),
     Description("Smallest number of analysis elements this member is divided into internally. The member stays one member in the model; results are shown for the whole member. 0 = the model's setting (Analysis → Internal mesh).")]
    public int MeshElements { get => _mesh; set => _mesh = Math.Clamp(value, 0, 500); }

    // ---- Rotating the cross-section ----

    /// <summary>Writes an angle β (about the member axis) so the local y axis points along
    /// <paramref name="direction"/> as closely as possible, keeping the member axis
    /// (X for a vertical member, otherwise that points up in global Z). Returns false when
    /// <paramref name="direction"/> is parallel to the member axis.</summary>
    public bool AlignLocalY(Point3D direction)
    {
        // LocalAxesAt reads BetaDeg, so β is set to 0 to get the reference frame and then
        // restored. The result is therefore measured from β = 0, not added to the current angle.
        // If the method returns false, BetaDeg keeps its old value.
        double old = BetaDeg;
        BetaDeg = 0;                                          // reference frame (section at zero angle)
        Frame3 f = LocalAxesAt(0.5);
        BetaDeg = old;
        // This leaves the part of the direction lying in the section plane, so any component along
        // the member axis is ignored.
        var d = direction.Perpendicular(f.Ex);               // the part of the direction within the cross-section plane
        // The tolerance is relative to the input length. The 1e-300 floor keeps the threshold from
        // being exactly zero, so a zero vector also returns false.
        if (d.Length < 1e-6 * Math.Max(direction.Length, 1e-300)) return false;
        // The angle of d is measured from the reference local y toward the reference local z and
        // lies in −180 … 180. For example, d along Ez gives 90 and d along −Ey gives 180.
        double angle = Math.Atan2(Point3D.Dot(d, f.Ez), Point3D.Dot(d, f.Ey)) * 180.0 / Math.PI;
        // Tiny results become exactly 0 and the rest are rounded to 9 decimals, which keeps
        // floating-point noise out of the stored angle.
        BetaDeg = Math.Abs(angle) < 1e-9 ? 0 : Math.Round(angle, 9);
        return true;
    }

    /// <summary>Id of the wall/slab (<see cref="Area"/>) whose auto-generated mesh this member is
    /// one piece of. 0 = an ordinary, user-made member.</summary>
    [Browsable(false)] public int HostAreaId { get; set; }

    /// <summary>True for a member of a mesh generated on an area, while a member the user drew by hand
    /// has <see cref="HostAreaId"/> = 0.</summary>
    [Browsable(false)] public bool IsGenerated => HostAreaId > 0;


    // ---- Groups ----

    [Category("Analysis"), DisplayName("Group"),
     TypeConverter(typeof(GroupNameConverter)),
     Description("Member group, e.g. \"Columns L1\". Type a new name or pick an existing one. Modify → Groups selects a whole group.")]
    public string Group
    {
        // Reads the stored name, which is already trimmed and never null.
        get => _group;
        // For example, "  Columns L1 " is stored as "Columns L1" and null as "". Two inputs that
        // differ only in outer spaces therefore land in the same group.
        set => _group = value is null ? "" : value.Trim();
    }


    // ---- Loads (the user moves and rotates the whole vector; axes are global or member-local) ----

    private MemberLoad ActiveLoad => Loads.TryGetValue(Cursor.ActiveId, out var l) ? l : null;
    /// <summary>
    /// This is the only place that adds entries to Loads. Reading through ActiveLoad never creates
    /// one, so unloaded cases stay absent until something is written, even if the value written is
    /// zero.
    /// </summary>
    private MemberLoad ActiveLoadForWrite()
    {
        // Creates an empty MemberLoad under the active case id on first use, then returns the
        // stored instance so callers modify it in place.
        if (!Loads.TryGetValue(Cursor.ActiveId, out var l)) Loads[Cursor.ActiveId] = l = new MemberLoad();
        return l;
    }

    /// <summary>This member's load in one load case (empty if the member carries none there).</summary>
    public MemberLoad LoadOf(int caseId) => Loads.TryGetValue(caseId, out var l) ? l : new MemberLoad();

    /// <summary>
    /// Reads 0 when the active case has no entry. Writing any value creates the entry; Wy and Wz
    /// below behave the same way.
    /// </summary>
    [Category("Loads (active load case)"), DisplayName("Distributed wx"), Unit(UnitKind.LineLoad),
     Description("Uniform load per unit length over the whole member, X component (in the chosen axes).")]
    public double Wx { get => ActiveLoad?.Wx ?? 0; set => ActiveLoadForWrite().Wx = value; }

    [Category("Loads (active load case)"), DisplayName("Distributed wy"), Unit(UnitKind.LineLoad),
     Description("Uniform load per unit length, Y component (in the chosen axes).")]
    public double Wy { get => ActiveLoad?.Wy ?? 0; set => ActiveLoadForWrite().Wy = value; }

    [Category("Loads (active load case)"), DisplayName("Distributed wz"), Unit(UnitKind.LineLoad),
     Description("Uniform load per unit length, Z component (in the chosen axes). Negative = downward in global axes.")]
    public double Wz { get => ActiveLoad?.Wz ?? 0; set => ActiveLoadForWrite().Wz = value; }

    /// <summary>
    /// With no entry for the active case this reads Global. Setting it creates the entry, just as
    /// the load setters do.
    /// </summary>
    [Category("Loads (active load case)"), DisplayName("Load axes")]
    public LoadAxes LoadAxes { get => ActiveLoad?.Axes ?? LoadAxes.Global; set => ActiveLoadForWrite().Axes = value; }

    /// <summary>Partial and/or trapezoidal distributed loads along the member, on top of Wx/Wy/Wz.</summary>
    [Browsable(false)] public IReadOnlyList<DistributedPatch> Patches => (IReadOnlyList<DistributedPatch>)ActiveLoad?.Patches ?? Array.Empty<DistributedPatch>();

    /// <summary>
    /// Returns the live list inside the stored load, creating the case entry if needed. Items added
    /// to it go straight into the active case.
    /// </summary>
    internal List<DistributedPatch> PatchesForWrite() => ActiveLoadForWrite().Patches;

    [Category("Loads (active load case)"), DisplayName("Partial / trapezoidal loads"), ReadOnly(true),
     Description("Distributed loads that vary linearly and / or cover part of the member, in the active load case.")]
    public string PatchesText
    {
        get
        {
            // The numbers come through DisplayUnits.Out, and these are the matching unit symbols
            // written once per patch.
            string us = DisplayUnits.Sym(UnitKind.LineLoad), ul = DisplayUnits.Sym(UnitKind.Length);
            var parts = new List<string>();
            foreach (var p in Patches)
            {
                // All-zero patches are left out. If every patch is zero, or there are none, the
                // text is "none".
                if (p.IsZero) continue;
                var comp = new List<string>();
                AddPart(comp, "wx", p.Wx1, p.Wx2);
                AddPart(comp, "wy", p.Wy1, p.Wy2);
                AddPart(comp, "wz", p.Wz1, p.Wz2);
                // Only local-axis patches are tagged; global is the unmarked default.
                string loc = p.Axes == LoadAxes.Local ? " local" : "";
                // Start and End are length fractions turned into display lengths. For example, on
                // an 8 m member a patch from 0 to 0.25 reads "from 0 to 2" followed by the length
                // symbol.
                parts.Add($"{string.Join(", ", comp)} {us}{loc} from {PositionText(p.Start)} to {PositionText(p.End)} {ul}");
            }
            // Patches are separated by a semicolon and two spaces.
            return parts.Count == 0 ? "none" : string.Join(";  ", parts);
        }
    }

    private static void AddPart(List<string> parts, string name, double a, double b)
    {
        // A component that is zero at both ends is not listed.
        if (a == 0 && b == 0) return;
        // For example, 2 and 2 give "wy 2", while 2 and 4 give "wy 2→4", both in display units
        // with up to three decimals.
        parts.Add(a == b ? name + " " + LineLoadText(a) : $"{name} {LineLoadText(a)}→{LineLoadText(b)}");
    }

    /// <summary>Concentrated loads at points along the member, on top of Wx/Wy/Wz and the patches.</summary>
    [Browsable(false)] public IReadOnlyList<MemberPointLoad> PointLoads => (IReadOnlyList<MemberPointLoad>)ActiveLoad?.Points ?? Array.Empty<MemberPointLoad>();

    internal List<MemberPointLoad> PointLoadsForWrite() => ActiveLoadForWrite().Points;

    [Category("Loads (active load case)"), DisplayName("Point loads"), ReadOnly(true),
     Description("Concentrated loads on this member in the active load case (Loads → Member point load).")]
    public string PointLoadsText
    {
        get
        {
            // Read once, because PointLoads looks up the active case each time.
            var pts = PointLoads;
            if (pts.Count == 0) return "none";
            var parts = new List<string>();
            foreach (var p in pts)
            {
                var f = new List<string>();
                var m = new List<string>();
                if (p.Px != 0) f.Add("Px " + ForceText(p.Px));
                if (p.Py != 0) f.Add("Py " + ForceText(p.Py));
                if (p.Pz != 0) f.Add("Pz " + ForceText(p.Pz));
                // Moments are formatted one by one through DisplayUnits.Text, while the force
                // components below share one unit symbol appended after the list.
                if (p.Mx != 0) m.Add("Mx " + DisplayUnits.Text(p.Mx, UnitKind.Moment, "0.###"));
                if (p.My != 0) m.Add("My " + DisplayUnits.Text(p.My, UnitKind.Moment, "0.###"));
                if (p.Mz != 0) m.Add("Mz " + DisplayUnits.Text(p.Mz, UnitKind.Moment, "0.###"));
                var what = new List<string>();
                if (f.Count > 0) what.Add(string.Join(", ", f) + " " + DisplayUnits.Sym(UnitKind.Force));
                if (m.Count > 0) what.Add(string.Join(", ", m));
                string loc = p.Axes == LoadAxes.Local ? " local" : "";
                // The position is a fraction of the length. For example, 0.25 on an 8 m member is
                // shown as 2 in display length units.
                parts.Add(string.Join(", ", what) + loc + " at " + DisplayUnits.Text(p.Position * Length, UnitKind.Length, "0.###"));
            }
            return string.Join(";  ", parts);
        }
    }

    /// <summary>
    /// Converts to display units and keeps up to three decimals. For example, 1.23456 shows as
    /// 1.235.
    /// </summary>
    private static string LineLoadText(double v) => DisplayUnits.Out(v, UnitKind.LineLoad).ToString("0.###");

    /// <summary>
    /// Same conversion and format as LineLoadText, for forces.
    /// </summary>
    private static string ForceText(double v) => DisplayUnits.Out(v, UnitKind.Force).ToString("0.###");

    /// <summary>
    /// Turns a length fraction into a display length using the current Length.
    /// </summary>
    private string PositionText(double fraction) => DisplayUnits.Out(fraction * Length, UnitKind.Length).ToString("0.###");

    /// <summary>
    /// False both when the active case has no entry and when its entry is all zero.
    /// </summary>
    [Browsable(false)] public bool HasLoad => ActiveLoad is { IsZero: false };

    /// <summary>True for a UNIFORM load — any plain distributed load or a temperature change.</summary>
    [Browsable(false)] public bool HasUniformLoad => ActiveLoad is { HasUniform: true };

    /// <summary>True for a NON-uniform load — point loads or partial/trapezoidal patches.</summary>
    [Browsable(false)] public bool HasDistributedLoad => ActiveLoad is { HasDistributed: true };

    /// <summary>
    /// When the active case has no entry this returns a new MemberLoad that is not stored, so
    /// changes made to it are lost. LoadOf behaves the same for any case id. To store a change, use
    /// the setters or the ForWrite methods.
    /// </summary>
    [Browsable(false)] public MemberLoad ActiveMemberLoad => ActiveLoad ?? new MemberLoad();

    /// <summary>Unbraced length for the major-axis buckling (Lx); 0 = the member length.</summary>
    [Category("Design"), DisplayName("L major unbraced (0 = L)"), Unit(UnitKind.Length),
     Description("Unbraced length for buckling about the major axis. 0 = the member length.")]
    public double DesignLx { get; set; }

    /// <summary>Unbraced length for the minor-axis buckling (Ly); 0 = the member length.</summary>
    [Category("Design"), DisplayName("L minor unbraced (0 = L)"), Unit(UnitKind.Length),
     Description("Unbraced length for buckling about the minor axis. 0 = the member length.")]
    public double DesignLy { get; set; }

    /// <summary>Unbraced length for the lateral-torsional buckling (Lb); 0 = Ly (no torsional bracing between).</summary>
    [Category("Design"), DisplayName("Lb lateral-torsional (0 = L minor)"), Unit(UnitKind.Length),
     Description("Unbraced length of the compression flange for lateral-torsional buckling.")]
    public double DesignLb { get; set; }

    /// <summary>Lateral-torsional buckling modification factor Cb; 0 = computed from the moment diagram (AISC Eq. F1-1), 1 = none.</summary>
    [Category("Design"), DisplayName("Cb (0 = auto)"),
     Description("Lateral-torsional buckling modification factor. 0 = computed from the moment diagram (AISC Eq. F1-1).")]
    public double DesignCb { get; set; }

    /// <summary>Moment-gradient factor for the B1 amplification; 0 = from the end moments (or 1.0 with transverse loading).</summary>
    [Category("Design"), DisplayName("Cm (0 = auto)"),
     Description("Moment-gradient factor for the B1 amplification. 0 = from the end moments, or 1.0 with transverse loading.")]
    public double DesignCm { get; set; }

    /// <summary>A given length L of the deflection limits (L / total, L / live) in the plane of
    /// major-axis bending (local y): the deflection is measured relative to the member's chord and
    /// allowed span / limit. 0 = automatic spans (Design → Defl. spans).</summary>
    [Category("Design"), DisplayName("Deflection length LDefZ (0 = auto)"), Unit(UnitKind.Length),
     Description("Length L of the deflection limits (L / total, L / live) in the plane of major-axis bending (local y, e.g. a beam's vertical sag). Given: the deflection is measured relative to the member's chord (its two end nodes) and allowed L/limit. 0 = automatic spans (Design → Defl. spans).")]
    public double DeflectionLengthZ { get; set; }

    /// <summary>A given length L of the deflection limits in the plane of minor-axis bending (local z,
    /// sideways); see <see cref="DeflectionLengthZ"/>. 0 = automatic spans.</summary>
    [Category("Design"), DisplayName("Deflection length LDefY (0 = auto)"), Unit(UnitKind.Length),
     Description("Length L of the deflection limits in the plane of minor-axis bending (local z, sideways). Given: measured relative to the member's chord, allowed L/limit. 0 = automatic spans.")]
    public double DeflectionLengthY { get; set; }

    /// <summary>Off (default) = the total deflection of the member (its displacement perpendicular to
    /// the member, including the movement of its end nodes); on = the deflection relative to the
    /// straight line between its ends (the bending of the member itself).</summary>
    [Category("Design"), DisplayName("Deflection relative to chord"),
     Description("Off (default): the total deflection of the member is checked – its displacement perpendicular to the member, including the movement of its end nodes (e.g. a rafter piece dropping with the apex). On: the deflection relative to the straight line between its ends (the bending of the member itself).")]
    public bool DeflectionRelative { get; set; }

    /// <summary>
    /// A value of 0 or less falls back to the member length. For example, DesignLx = 0 on a 6 m
    /// member gives 6.
    /// </summary>
    [Browsable(false)] public double EffLx => DesignLx > 0 ? DesignLx : Length;
    /// <summary>
    /// Same rule as EffLx: 0 or less falls back to the member length.
    /// </summary>
    [Browsable(false)] public double EffLy => DesignLy > 0 ? DesignLy : Length;
    /// <summary>
    /// Falls back to EffLy, not straight to Length. For example, DesignLb = 0 with DesignLy = 3
    /// gives 3, and with both at 0 the result is the member length.
    /// </summary>
    [Browsable(false)] public double EffLb => DesignLb > 0 ? DesignLb : EffLy;


    // ---- Per-member design parameters (0 = the material's value / the section's rho) ----

    [Category("Design – timber (0 = material)"), DisplayName("CM wet service")] public double DesignCM { get; set; }
    /// <summary>
    /// Like the other timber factors, this is applied by DesignMaterial only when greater than 0,
    /// so 0 or a negative value keeps the material's own value.
    /// </summary>
    [Category("Design – timber (0 = material)"), DisplayName("Ct temperature")] public double DesignCt { get; set; }
    [Category("Design – timber (0 = material)"), DisplayName("Ci incising")] public double DesignCi { get; set; }
    [Category("Design – timber (0 = material)"), DisplayName("Cr repetitive member")] public double DesignCr { get; set; }
    [Category("Design – timber (0 = material)"), DisplayName("CF size")] public double DesignCF { get; set; }
    /// <summary>
    /// Applied to ConcreteMaterial.CoverMm only when greater than 0.
    /// </summary>
    [Category("Design – concrete (0 = section)"), DisplayName("Cover to bar centre (mm)")] public double DesignCoverMm { get; set; }
    /// <summary>
    /// Applied to the material's RhoColumnPct when greater than 0, for example 1.5 for 1.5 %.
    /// </summary>
    [Category("Design – concrete (0 = section)"), DisplayName("ρg (%)")] public double DesignRhoPct { get; set; }
    /// <summary>
    /// Applied to BetaDns only when greater than 0.
    /// </summary>
    [Category("Design – concrete (0 = material)"), DisplayName("βdns")] public double DesignBetaDns { get; set; }

    /// <summary>Use the welded strengths of the material instead of the basic ones.</summary>
    [Category("Design – aluminum")]
    [DisplayName("Welded"), Description("The member has welds: the welded strengths of the material are used for the whole cross-section.")]
    public bool DesignWelded { get; set; }

    /// <summary>The material for this member: a copy of <paramref name="mat"/> with the non-zero
    /// per-member design parameters applied (timber Cm/Ct/Ci/Cr/CF, concrete cover/ρg/βdns,
    /// aluminium welded strengths).</summary>
    public Materials.Material DesignMaterial(Materials.Material mat)
    {
        // All overrides are written to the object returned by mat.Clone(), so the material passed
        // in is never modified here.
        var m = mat.Clone();
        // Each timber factor is replaced only when its member value is greater than 0. For
        // example, DesignCM = 0.85 with DesignCt = 0 changes CM and keeps the material's Ct.
        if (m is Materials.TimberMaterial t)
        {
            if (DesignCM > 0) t.CM = DesignCM;
            if (DesignCt > 0) t.Ct = DesignCt;
            if (DesignCi > 0) t.Ci = DesignCi;
            if (DesignCr > 0) t.Cr = DesignCr;
            if (DesignCF > 0) t.CF = DesignCF;
        }
        // Tested separately from the timber case, so the two override blocks do not depend on each
        // other.
        if (m is Materials.ConcreteMaterial c)
        {
            if (DesignCoverMm > 0) c.CoverMm = DesignCoverMm;
            if (DesignRhoPct > 0) c.RhoColumnPct = DesignRhoPct;
            if (DesignBetaDns > 0) c.BetaDns = DesignBetaDns;
        }
        // Has an effect only for aluminium. Welded replaces all four basic strengths with the
        // material's welded values at once.
        if (DesignWelded && m is Materials.AluminumMaterial a)
        {
            a.Ftu = a.FtuW;
            a.Fty = a.FtyW;
            a.Fcy = a.FcyW;
            a.Fsu = a.FsuW;
        }
        return m;
    }

    /// <summary>
    /// Copies only the design settings listed here: section, kind, loads, releases and geometry are
    /// not touched. CopyPropsTo calls this as its last step.
    /// </summary>
    public void CopyDesignTo(Member m)
    {
        m.Designed = Designed;
        m.DesignRole = DesignRole;
        m.DesignKx = DesignKx; m.DesignKy = DesignKy;
        m.DesignLx = DesignLx; m.DesignLy = DesignLy; m.DesignLb = DesignLb;
        m.DesignCb = DesignCb; m.DesignCm = DesignCm; m.DesignNetRatio = DesignNetRatio;
        m.DesignU = DesignU; m.DeflectionLimit = DeflectionLimit; m.LiveDeflectionLimit = LiveDeflectionLimit;
        m.DriftLimitWind = DriftLimitWind; m.DriftLimitSeismic = DriftLimitSeismic;
        m.DeflectionLengthZ = DeflectionLengthZ; m.DeflectionLengthY = DeflectionLengthY; m.DeflectionRelative = DeflectionRelative;
        m.DesignCM = DesignCM; m.DesignCt = DesignCt; m.DesignCi = DesignCi; m.DesignCr = DesignCr; m.DesignCF = DesignCF;
        m.DesignCoverMm = DesignCoverMm; m.DesignRhoPct = DesignRhoPct; m.DesignBetaDns = DesignBetaDns;
        m.DesignWelded = DesignWelded; m.DesignConnectors = DesignConnectors;
    }


    // ---- Releases at the ends (local-axes joint conditions) ----

    [Category("Releases – start"), DisplayName("Release N")]  public bool RelIN  { get => ReleaseI[0]; set => ReleaseI[0] = value; }
    /// <summary>
    /// Each of these grid properties reads and writes a single ReleaseI entry, using the index
    /// layout given on ReleaseI.
    /// </summary>
    [Category("Releases – start"), DisplayName("Release Vy")] public bool RelIVy { get => ReleaseI[1]; set => ReleaseI[1] = value; }
    [Category("Releases – start"), DisplayName("Release Vz")] public bool RelIVz { get => ReleaseI[2]; set => ReleaseI[2] = value; }
    [Category("Releases – start"), DisplayName("Release T (torsion)")] public bool RelIT { get => ReleaseI[3]; set => ReleaseI[3] = value; }
    [Category("Releases – start"), DisplayName("Release My (minor)")] public bool RelIMy { get => ReleaseI[4]; set => ReleaseI[4] = value; }
    [Category("Releases – start"), DisplayName("Release Mz (major)")] public bool RelIMz { get => ReleaseI[5]; set => ReleaseI[5] = value; }

    /// <summary>
    /// Only the two rotational springs have grid properties. Indices 0–3 of SpringI can be set only
    /// through the array itself.
    /// </summary>
    [Category("Releases – start"), DisplayName("Spring My (per rad)"), Unit(UnitKind.Moment),
     Description("Semi-rigid connection about local y: moment per radian of relative rotation. 0 = rigid (or the release).")]
    public double SprIMy { get => SpringI[4]; set => SpringI[4] = value; }

    /// <summary>
    /// Writes SpringI[5], the major-axis rotational spring at the start.
    /// </summary>
    [Category("Releases – start"), DisplayName("Spring Mz (per rad)"), Unit(UnitKind.Moment),
     Description("Semi-rigid connection about local z: moment per radian of relative rotation. 0 = rigid (or the release).")]
    public double SprIMz { get => SpringI[5]; set => SpringI[5] = value; }

    /// <summary>
    /// The end-node counterparts of the start releases; each maps to one ReleaseJ entry.
    /// </summary>
    [Category("Releases – end"), DisplayName("Release N")]  public bool RelJN  { get => ReleaseJ[0]; set => ReleaseJ[0] = value; }
    [Category("Releases – end"), DisplayName("Release Vy")] public bool RelJVy { get => ReleaseJ[1]; set => ReleaseJ[1] = value; }
    [Category("Releases – end"), DisplayName("Release Vz")] public bool RelJVz { get => ReleaseJ[2]; set => ReleaseJ[2] = value; }
    [Category("Releases – end"), DisplayName("Release T (torsion)")] public bool RelJT { get => ReleaseJ[3]; set => ReleaseJ[3] = value; }
    [Category("Releases – end"), DisplayName("Release My (minor)")] public bool RelJMy { get => ReleaseJ[4]; set => ReleaseJ[4] = value; }
    [Category("Releases – end"), DisplayName("Release Mz (major)")] public bool RelJMz { get => ReleaseJ[5]; set => ReleaseJ[5] = value; }

    /// <summary>
    /// Writes SpringJ[4].
    /// </summary>
    [Category("Releases – end"), DisplayName("Spring My (per rad)"), Unit(UnitKind.Moment)]
    public double SprJMy { get => SpringJ[4]; set => SpringJ[4] = value; }

    /// <summary>
    /// Writes SpringJ[5].
    /// </summary>
    [Category("Releases – end"), DisplayName("Spring Mz (per rad)"), Unit(UnitKind.Moment)]
    public double SprJMz { get => SpringJ[5]; set => SpringJ[5] = value; }

    /// <summary>
    /// True only when both bending releases are set. For example, with ReleaseI[4] set and
    /// ReleaseI[5] clear it reads false. Setting it writes both entries at once and leaves the
    /// other four as they are.
    /// </summary>
    [Browsable(false)] public bool ReleaseStart
    {
        get => ReleaseI[4] && ReleaseI[5];                  // legacy: both bending releases at a pin
        set => ReleaseI[4] = ReleaseI[5] = value;
    }

    /// <summary>
    /// Same two-entry rule as ReleaseStart, applied to ReleaseJ[4] and ReleaseJ[5].
    /// </summary>
    [Browsable(false)] public bool ReleaseEnd
    {
        get => ReleaseJ[4] && ReleaseJ[5];
        set => ReleaseJ[4] = ReleaseJ[5] = value;
    }

    /// <summary>
    /// True if any of the six start releases is set, including axial and shear releases.
    /// </summary>
    [Browsable(false)] public bool HasReleaseAtStart { get { foreach (bool b in ReleaseI) if (b) return true; return false; } }
    /// <summary>
    /// Same test as HasReleaseAtStart over ReleaseJ.
    /// </summary>
    [Browsable(false)] public bool HasReleaseAtEnd { get { foreach (bool b in ReleaseJ) if (b) return true; return false; } }

    /// <summary>
    /// Reads 0 when the active case has no entry. Reverse leaves the uniform ΔT unchanged.
    /// </summary>
    [Category("Loads (active load case)"), DisplayName(@"Temperature ΔT uniform (°C)"),
     Description("Uniform temperature change of the member in the active load case (uses the material's α). + = warmer.")]
    public double DeltaT { get => ActiveLoad?.DeltaT ?? 0; set => ActiveLoadForWrite().DeltaT = value; }

    /// <summary>
    /// Reverse keeps this value, in line with local y not changing direction.
    /// </summary>
    [Category("Loads (active load case)"), DisplayName(@"Temperature ΔT +y − −y face (°C)"),
     Description("Temperature difference between the local +y and −y faces, over the section depth.")]
    public double DeltaTGradient { get => ActiveLoad?.DeltaTGradient ?? 0; set => ActiveLoadForWrite().DeltaTGradient = value; }

    /// <summary>
    /// Reverse negates this value in every load case.
    /// </summary>
    [Category("Loads (active load case)"), DisplayName(@"Temperature ΔT +z − −z face (°C)"),
     Description("Temperature difference between the local +z and −z faces, over the section width.")]
    public double DeltaTGradientZ { get => ActiveLoad?.DeltaTGradientZ ?? 0; set => ActiveLoadForWrite().DeltaTGradientZ = value; }


    // ---- Geometry ----

    /// <summary>Unit tangent (in the direction of increasing the curve parameter t, 0..1).</summary>
    public Point3D TangentAt(double t)
    {
        // Probe step in t. At an end the probe is one-sided: t = 0 uses PointAt(0) and
        // PointAt(1e-4).
        const double h = 1e-4;
        var a = PointAt(Math.Max(0, t - h));
        var b = PointAt(Math.Min(1, t + h));
        var d = b - a;
        // Uses a central difference over at most 2·h in t.
        return d.Normalized((_n2.Position - _n1.Position).Normalized()); // chord fallback
    }

    /// <summary>
    /// Virtual, so a subclass can build its frame another way. This version uses the tangent at t
    /// and the current BetaDeg.
    /// </summary>
    public virtual Frame3 LocalAxesAt(double t) => Frame3.ForMember(TangentAt(t), BetaDeg);

    /// <summary>The local frame at the middle of the member.</summary>
    [Browsable(false)] public Frame3 ChordAxes => LocalAxesAt(0.5);

    /// <summary>UDL (N/m) at fraction f along the member in the active load case, the side-face maximum;
    /// local-axes loads are resolved in the local frame at that point.</summary>
    public Point3D LoadAtFraction(double f) => LoadAtFraction(ActiveLoad ?? new MemberLoad(), f);

    /// <summary>UDL (N/m) at fraction f along the member, the side-face maximum, for any stored load.</summary>
    public Point3D LoadAtFraction(MemberLoad load, double f, int side = 0)
    {
        // With side 0 the method evaluates both one-sided values and keeps the larger in
        // magnitude. For example, if patch A (0 … 0.5) gives 10 and patch B (0.5 … 1) gives 4 at f
        // = 0.5, side −1 keeps A, side +1 keeps B, and the result is 10.
        if (side == 0)
        {
            var a = LoadAtFraction(load, f, -1);
            var b = LoadAtFraction(load, f, +1);
            return a.Length >= b.Length ? a : b;
        }
        var g = Point3D.Zero;
        var l = Point3D.Zero;
        foreach (var p in load.AllPatches())
        {
            // Skips patches that begin at or after f. The Start > 1e-12 guard keeps a patch that
            // starts at the member start, so it still counts at f = 0.
            if (side < 0 && f <= p.Start + 1e-12 && p.Start > 1e-12) continue;   // the right-side load only
            // Skips patches that end at or before f, but keeps a patch that runs to the member
            // end, so it still counts at f = 1.
            if (side > 0 && f >= p.End - 1e-12 && p.End < 1 - 1e-12) continue;   // the left-side load only

            var v = p.At(f);
            // Global parts are summed directly. Local parts are summed first and then rotated once
            // below.
            if (p.Axes == LoadAxes.Global) g += v; else l += v;
        }
        // f is a length fraction while LocalAxesAt takes the curve parameter, so it is mapped
        // through ParamAtFraction before the frame is built.
        if (l != Point3D.Zero) g += LocalAxesAt(ParamAtFraction(f)).ToGlobal(l);
        return g;
    }

    /// <summary>
    /// Builds a new two-node array on each read, in start-then-end order.
    /// </summary>
    [Browsable(false)] public override IReadOnlyList<Node> Nodes => new[] { _n1, _n2 };

    /// <summary>
    /// Steps evenly in the curve parameter t and includes both ends, giving segments + 1 points.
    /// For example, 4 segments sample t = 0, 0.25, 0.5, 0.75 and 1.
    /// </summary>
    public override List<Point3D> Sample(int segments)
    {
        var list = new List<Point3D>(segments + 1);
        for (int i = 0; i <= segments; i++) list.Add(PointAt(i / (double)segments));
        return list;
    }

    /// <summary>
    /// The curve parameter t at a fraction of the member's length; the fraction itself unless a
    /// subclass maps it differently.
    /// </summary>
    public virtual double ParamAtFraction(double fraction) => fraction;

    /// <summary>
    /// Goes from a length fraction to a point, using the subclass's mapping between fraction and
    /// curve parameter.
    /// </summary>
    public Point3D PointAtFraction(double fraction) => PointAt(ParamAtFraction(fraction));

    /// <summary>
    /// Two stages. First a coarse scan of 97 fractions (step 1/96) finds the best sample. Then a
    /// golden-section search refines it inside one step on either side.
    /// </summary>
    public virtual NearestPoint Nearest(Point3D p)
    {
        double best = 0, bestD = double.MaxValue;
        for (int i = 0; i <= 96; i++)
        {
            double f = i / 96.0;
            double d = PointAtFraction(f).DistanceTo(p);
            if (d < bestD) { bestD = d; best = f; }
        }
        // The search interval is clamped to 0 … 1. For example, a best sample at 0 gives the
        // interval 0 … 1/96.
        double lo = Math.Max(0, best - 1.0 / 96), hi = Math.Min(1, best + 1.0 / 96);
        // The reciprocal of the golden ratio. Each iteration shrinks the interval to about 61.8 %
        // and reuses one of the two previous distance evaluations.
        const double gr = 0.6180339887498949;
        double x1 = hi - gr * (hi - lo), x2 = lo + gr * (hi - lo);
        double f1 = PointAtFraction(x1).DistanceTo(p), f2 = PointAtFraction(x2).DistanceTo(p);
        // The 1e-13 stop is reached after about 55 iterations: starting from a 2/96 interval, each
        // pass multiplies the width by 0.618.
        for (int it = 0; it < 60 && hi - lo > 1e-13; it++)
        {
            // Keeps the half of the interval around the smaller distance and computes only one new
            // point per pass.
            if (f1 < f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - gr * (hi - lo); f1 = PointAtFraction(x1).DistanceTo(p); }
            else { lo = x1; x1 = x2; f1 = f2; x2 = lo + gr * (hi - lo); f2 = PointAtFraction(x2).DistanceTo(p); }
        }
        // The midpoint of the final interval becomes the refined answer.
        double f0 = (lo + hi) / 2;
        var at = PointAtFraction(f0);
        // The refined point is kept only if it is no farther than the best coarse sample, so a
        // non-unimodal distance cannot make the result worse than the scan.
        return at.DistanceTo(p) <= bestD ? new NearestPoint(f0, at) : new NearestPoint(best, PointAtFraction(best));
    }

    [Browsable(false)] public override Box3D Bounds
    {
        get
        {
            // Covers 65 sampled points. For a straight member this is exact, since both ends are
            // included; for a curved one, parts of the curve between samples can lie outside the
            // box.
            var b = Box3D.Empty;
            foreach (var p in Sample(64)) b = b.Include(p);
            return b;
        }
    }

    public override double DistanceTo(Point3D p)
    {
        // Measures the distance to a 128-segment polyline, which is exact for a straight member
        // and approximate for a curved one.
        var pts = Sample(128);
        double best = double.MaxValue;
        for (int i = 0; i < pts.Count - 1; i++)
            best = Math.Min(best, Geometry.GeoMath3.DistanceToSegment(p, pts[i], pts[i + 1]));
        return best;
    }

    /// <summary>
    /// Compares node references, not ids. If both ends refer to o, both are replaced by n.
    /// </summary>
    internal override void ReplaceNode(Node o, Node n)
    {
        if (ReferenceEquals(_n1, o)) _n1 = n;
        if (ReferenceEquals(_n2, o)) _n2 = n;
    }

    /// <summary>
    /// Copies everything except the end nodes onto m and returns the same m typed as T. Section,
    /// kind, flags, geometry settings, loads, cursor, end conditions and design settings are all
    /// carried over.
    /// </summary>
    internal T CopyPropsTo<T>(T m) where T : Member
    {
        m.SectionId = SectionId; m.Kind = Kind;
        m.TensionOnly = TensionOnly; m.Group = Group;
        m.BetaDeg = BetaDeg; m.MeshElements = MeshElements; m.EndOffsetI = EndOffsetI; m.EndOffsetJ = EndOffsetJ; m.RigidZoneFactor = RigidZoneFactor;
        // Clears the target's own loads first, so afterwards it holds exactly this member's load
        // cases.
        m.Loads.Clear();
        // Each case's load is stored as kv.Value.Clone() under the same case id, so later load
        // edits on the target go to those cloned objects.
        foreach (var kv in Loads) m.Loads[kv.Key] = kv.Value.Clone();
        // The same Cursor value is assigned, so both members read and write loads for the same
        // active case.
        m.Cursor = Cursor;
        // Copies element by element, because the target's arrays are get-only and cannot be
        // reassigned.
        for (int i = 0; i < 6; i++) { m.ReleaseI[i] = ReleaseI[i]; m.ReleaseJ[i] = ReleaseJ[i]; m.SpringI[i] = SpringI[i]; m.SpringJ[i] = SpringJ[i]; }
        // The design settings are copied last, through the same method used to copy them on their
        // own.
        CopyDesignTo(m);
        return m;
    }

    /// <summary>The vector from the start node to the end node.</summary>
    protected Point3D Chord => _n2.Position - _n1.Position;
}
