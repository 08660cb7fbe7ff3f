/*
 * Holds one frame node: position, six restraint flags, six spring stiffnesses and a map of nodal
 * loads keyed by load case id. The flag and spring properties are views onto two fixed arrays
 * indexed Ux, Uy, Uz, Rx, Ry, Rz. Support is computed from those flags through SupportTypes and
 * writes them back. Force and settlement properties go through Get and Set to the load of the case
 * named by Cursor.ActiveId. Reading never adds to Loads, while writing creates that case's entry
 * on first use.
 */
using System.ComponentModel;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>
/// A model node: position, six DOF fixity flags, optional elastic supports per
/// restrained direction, and one load vector per load case.
/// </summary>
[TypeConverter(typeof(UnitLabelConverter))]
public sealed class Node : IModelItem
{
    /// <summary>Degree-of-freedom restraint flags in global axes: Ux Uy Uz Rx Ry Rz.</summary>
    [Browsable(false)]
    public bool[] Fix { get; } = new bool[6];

    /// <summary>
    /// Elastic support stiffness per DOF: springs kx,ky,kz (force/length) for translations and
    /// kθx,kθy,kθz (moment/rad) for rotations; only applied on unrestrained DOFs. 0 = none.
    /// </summary>
    [Browsable(false)]
    public double[] Spring { get; } = new double[6];

    /// <summary>Loads per load case for this node.</summary>
    [Browsable(false)]
    public Dictionary<int, NodalLoad> Loads { get; } = new();

    /// <summary>Which load case the nodal-load and settlement properties read and write.</summary>
    internal LoadCaseCursor Cursor { get; set; } = LoadCaseCursor.Default;

    /// <summary>
    /// Internal, so nodes are only created inside this assembly; the id set here is what the rest
    /// of the model refers to.
    /// </summary>
    internal Node(int id, double x, double y, double z)
    {
        Id = id;
        X = x;
        Y = y;
        Z = z;
    }

    [Category("Identity")]
    [ReadOnly(true)]
    public int Id { get; internal set; }

    [Category("Geometry")]
    [Unit(UnitKind.Length)]
    public double X { get; set; }

    [Category("Geometry")]
    [Unit(UnitKind.Length)]
    public double Y { get; set; }

    [Category("Geometry")]
    [Unit(UnitKind.Length)]
    [Description("Height (global Z is up).")]
    public double Z { get; set; }

    [Category("Support")]
    [DisplayName("Diaphragm")]
    [Description(
        "Rigid floor diaphragm number (0 = none). Nodes with the same number move together in plan (Ux, Uy, Rz); Uz, Rx and Ry stay free.")]
    public int Diaphragm { get; set; }

    /// <summary>
    /// Read-only in the property grid, though code can still set it.
    /// </summary>
    [Category("Support")]
    [DisplayName("Diaphragm master (centre of mass)")]
    [Description(
        "This node is the master of its rigid diaphragm, at the floor's centre of mass. Its Ux, Uy, Rz are the floor's movement; loads on it act on the whole floor.")]
    [ReadOnly(true)]
    public bool DiaphragmMaster { get; set; }

    /// <summary>The support scheme matching the fix flags. <c>Custom</c> is reported while the
    /// flags match none of the schemes; setting it changes nothing.</summary>
    [Category("Boundary conditions")]
    [DisplayName("Support type")]
    [Description("Sets the restraint flags below. Custom = a combination that isn't one of the standard types.")]
    public SupportType Support
    {
        // Recomputed from Fix on every read, so changing a single flag can turn the reported type
        // into Custom.
        get => SupportTypes.FromFlags(Fix);
        // Choosing Custom leaves the flags alone; any named type overwrites all six.
        set { if (value != SupportType.Custom) SupportTypes.ApplyTo(this, value); }
    }

    [Category("Boundary conditions")]
    [DisplayName("Fix Ux")]
    public bool FixX
    {
        get => Fix[0];
        set => Fix[0] = value;
    }

    [Category("Boundary conditions")]
    [DisplayName("Fix Uy")]
    public bool FixY
    {
        get => Fix[1];
        set => Fix[1] = value;
    }

    [Category("Boundary conditions")]
    [DisplayName("Fix Uz")]
    public bool FixZ
    {
        get => Fix[2];
        set => Fix[2] = value;
    }

    [Category("Boundary conditions")]
    [DisplayName("Fix Rx")]
    public bool FixRx
    {
        get => Fix[3];
        set => Fix[3] = value;
    }

    [Category("Boundary conditions")]
    [DisplayName("Fix Ry")]
    public bool FixRy
    {
        get => Fix[4];
        set => Fix[4] = value;
    }

    [Category("Boundary conditions")]
    [DisplayName("Fix Rz")]
    public bool FixRz
    {
        get => Fix[5];
        set => Fix[5] = value;
    }

    [Category("Boundary conditions – springs")]
    [DisplayName("Spring kx")]
    [Unit(UnitKind.LineLoad)]
    [Description("Elastic support in X (force per length), used when X is not fixed. 0 = none.")]
    public double SpringX
    {
        get => Spring[0];
        set => Spring[0] = value;
    }

    [Category("Boundary conditions – springs")]
    [DisplayName("Spring ky")]
    [Unit(UnitKind.LineLoad)]
    [Description("Elastic support in Y (force per length), used when Y is not fixed. 0 = none.")]
    public double SpringY
    {
        get => Spring[1];
        set => Spring[1] = value;
    }

    [Category("Boundary conditions – springs")]
    [DisplayName("Spring kz")]
    [Unit(UnitKind.LineLoad)]
    [Description("Elastic support in Z (force per length), used when Z is not fixed. 0 = none.")]
    public double SpringZ
    {
        get => Spring[2];
        set => Spring[2] = value;
    }

    [Category("Boundary conditions – springs")]
    [DisplayName("Spring kθx (per rad)")]
    [Unit(UnitKind.Moment)]
    [Description("Rotational spring about X (moment per radian). 0 = none.")]
    public double SpringRx
    {
        get => Spring[3];
        set => Spring[3] = value;
    }

    [Category("Boundary conditions – springs")]
    [DisplayName("Spring kθy (per rad)")]
    [Unit(UnitKind.Moment)]
    [Description("Rotational spring about Y (moment per radian). 0 = none.")]
    public double SpringRy
    {
        get => Spring[4];
        set => Spring[4] = value;
    }

    [Category("Boundary conditions – springs")]
    [DisplayName("Spring kθz (per rad)")]
    [Unit(UnitKind.Moment)]
    [Description("Rotational spring about Z (moment per radian). 0 = none.")]
    public double SpringRz
    {
        get => Spring[5];
        set => Spring[5] = value;
    }

    [Browsable(false)]
    public bool HasSpring
    {
        // Only positive stiffness on an unrestrained direction counts. With Spring[2] = 5000 and
        // Fix[2] true this gives false, because the fixed direction makes that spring unused.
        get
        {
            for (int i = 0; i < 6; i++)
                if (Spring[i] > 0 && !Fix[i]) return true;

            return false;
        }
    }

    /// <summary>
    /// Null when the active case has no entry, which Get reads as zero.
    /// </summary>
    private NodalLoad? ActiveLoad =>
        Loads.TryGetValue(Cursor.ActiveId, out var l) ? l : null;

    private NodalLoad ActiveLoadForWrite()
    {
        // Any write, even of 0, adds an entry for the active case, so Loads can hold cases that
        // are all zero.
        if (!Loads.TryGetValue(Cursor.ActiveId, out var l)) Loads[Cursor.ActiveId] = l = new NodalLoad();

        return l;
    }

    /// <summary>Load on this node in a given case (zero when none recorded).</summary>
    public NodalLoad LoadOf(int caseId)
        => Loads.TryGetValue(caseId, out var l) ? l : new NodalLoad();

    /// <summary>
    /// Index 0 to 5 picks the direction; settle picks the imposed displacement array D instead of
    /// the force array F.
    /// </summary>
    private double Get(int i, bool settle)
    {
        var l = ActiveLoad;
        return l == null ? 0 : settle ? l.D[i] : l.F[i];
    }

    private void Set(int i, bool settle, double v)
    {
        var l = ActiveLoadForWrite();
        if (settle) l.D[i] = v; else l.F[i] = v;
    }

    [Category("Loads (active load case)")]
    [DisplayName("Force X")]
    [Unit(UnitKind.Force)]
    public double Fx
    {
        get => Get(0, false);
        set => Set(0, false, value);
    }

    [Category("Loads (active load case)")]
    [DisplayName("Force Y")]
    [Unit(UnitKind.Force)]
    public double Fy
    {
        get => Get(1, false);
        set => Set(1, false, value);
    }

    [Category("Loads (active load case)")]
    [DisplayName("Force Z")]
    [Unit(UnitKind.Force)]
    [Description("Negative = downward.")]
    public double Fz
    {
        get => Get(2, false);
        set => Set(2, false, value);
    }

    [Category("Loads (active load case)")]
    [DisplayName("Moment X")]
    [Unit(UnitKind.Moment)]
    [Description("Right-hand rule about global X.")]
    public double Mx
    {
        get => Get(3, false);
        set => Set(3, false, value);
    }

    [Category("Loads (active load case)")]
    [DisplayName("Moment Y")]
    [Unit(UnitKind.Moment)]
    public double My
    {
        get => Get(4, false);
        set => Set(4, false, value);
    }

    [Category("Loads (active load case)")]
    [DisplayName("Moment Z")]
    [Unit(UnitKind.Moment)]
    public double Mz
    {
        get => Get(5, false);
        set => Set(5, false, value);
    }

    [Category("Loads (active load case) – settlements")]
    [DisplayName("Settlement X")]
    [Unit(UnitKind.Length)]
    [Description("Imposed displacement (X must be fixed).")]
    public double SettleX
    {
        get => Get(0, true);
        set => Set(0, true, value);
    }

    [Category("Loads (active load case) – settlements")]
    [DisplayName("Settlement Y")]
    [Unit(UnitKind.Length)]
    public double SettleY
    {
        get => Get(1, true);
        set => Set(1, true, value);
    }

    [Category("Loads (active load case) – settlements")]
    [DisplayName("Settlement Z")]
    [Unit(UnitKind.Length)]
    [Description("Negative = settles down (Z must be fixed).")]
    public double SettleZ
    {
        get => Get(2, true);
        set => Set(2, true, value);
    }

    [Category("Loads (active load case) – settlements")]
    [DisplayName("Imposed rotation X (rad)")]
    public double SettleRx
    {
        get => Get(3, true);
        set => Set(3, true, value);
    }

    [Category("Loads (active load case) – settlements")]
    [DisplayName("Imposed rotation Y (rad)")]
    public double SettleRy
    {
        get => Get(4, true);
        set => Set(4, true, value);
    }

    [Category("Loads (active load case) – settlements")]
    [DisplayName("Imposed rotation Z (rad)")]
    public double SettleRz
    {
        get => Get(5, true);
        set => Set(5, true, value);
    }

    /// <summary>
    /// Clones each load so that later edits to either node don't reach the other; any loads this
    /// node had are dropped first.
    /// </summary>
    internal void CopyLoadsFrom(Node o)
    {
        Loads.Clear();
        foreach (var kv in o.Loads) Loads[kv.Key] = kv.Value.Clone();
    }

    /// <summary>
    /// Copies element by element, because Fix and Spring can't be replaced. Loads are not copied.
    /// </summary>
    internal void CopySupportFrom(Node o)
    {
        for (int i = 0; i < 6; i++)
        {
            Fix[i] = o.Fix[i];
            Spring[i] = o.Spring[i];
        }
    }

    [Browsable(false)]
    public Point3D Position
    {
        // Returns a new point each time; the setter copies its three values into X, Y and Z.
        get => new(X, Y, Z);
        set
        {
            X = value.X;
            Y = value.Y;
            Z = value.Z;
        }
    }

    /// <summary>
    /// Looks only at the fix flags, so a node held by springs alone has no support here.
    /// </summary>
    [Browsable(false)] public bool HasSupport => Array.Exists(Fix, f => f);

    /// <summary>
    /// Checks only the active load case; loads in other cases don't count.
    /// </summary>
    [Browsable(false)] public bool HasLoad => ActiveLoad is { IsZero: false };

    public override string ToString() => $"Node {Id}";
}
