/*
 * Assigns a uniform surface load to shell areas: a global force-per-area vector and a scalar
 * pressure along each area's local z. Both are kept in the static AreaLoadSettings, so they
 * persist between uses of the tool. ApplyTo either adds them to, or overwrites, the area's LoadX,
 * LoadY, LoadZ and Pressure, depending on Add, and ClearOn zeroes all four. Configure loads the
 * current settings into LoadForm, stores the answers, switches to the chosen load case and can
 * apply the values to the selection at once.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>Remembered pressure for the area load being placed.</summary>
public static class AreaLoadSettings
{
    /// <summary>Global force per unit area on an area: negative Z is downward.</summary>
    public static Point3D Global { get; set; } = new(0, 0, -5);

    /// <summary>Force per unit area applied along each area's local z axis.</summary>
    public static double Pressure { get; set; }

    /// <summary>True when added to anything already on the area; false to replace it.</summary>
    public static bool Add { get; set; }
}

/// <summary>
/// Puts a uniform global force per unit area – and/or a pressure along each area's local z
/// (<see cref="AreaElement.Pressure"/>) – on the selected shell areas; shift = remove,
/// Enter = type the values.
/// </summary>
public sealed class AreaLoadTool : AssignTool
{
    public AreaLoadTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Area load";

    public override string Prompt
    {
        get
        {
            Point3D g = AreaLoadSettings.Global;
            // Each global component is converted to display units and formatted to three decimals,
            // while the pressure uses the unit-labelled text.
            return $"Load case {ActiveCaseName} – area load " +
                   $"[global ({DisplayUnits.Out(g.X, UnitKind.Stress):0.###}, {DisplayUnits.Out(g.Y, UnitKind.Stress):0.###}, {DisplayUnits.Out(g.Z, UnitKind.Stress):0.###}), " +
                   $"pressure {DisplayUnits.Text(AreaLoadSettings.Pressure, UnitKind.Stress)}" +
                   $"{(AreaLoadSettings.Add ? ", add" : ", replace")}]: " +
                   "click areas or drag a box. Shift+click / Shift+drag = remove. Enter = change values. Right-click / Esc = done.";
        }
    }

    /// <summary>
    /// Limits the tool to areas: nodes are excluded and areas included, so the casts to AreaElement
    /// below rely on it.
    /// </summary>
    protected override bool OnNodes => false;
    protected override bool OnAreas => true;

    protected override void ApplyTo(IModelItem item)
    {
        var a = (AreaElement)item;
        Point3D g = AreaLoadSettings.Global;
        // Add mode sums component by component. For example, an existing LoadZ of −2 plus a
        // setting of −5 gives −7, and replace mode gives −5.
        if (AreaLoadSettings.Add)
        {
            a.LoadX += g.X;
            a.LoadY += g.Y;
            a.LoadZ += g.Z;
            a.Pressure += AreaLoadSettings.Pressure;
        }
        else
        {
            // Replace mode also overwrites Pressure, so applying a purely global load with
            // pressure 0 wipes any earlier pressure on the area.
            a.LoadX = g.X;
            a.LoadY = g.Y;
            a.LoadZ = g.Z;
            a.Pressure = AreaLoadSettings.Pressure;
        }
    }

    protected override void ClearOn(IModelItem item)
    {
        var a = (AreaElement)item;
        // Clearing zeroes both the global components and the pressure in one go.
        a.LoadX = a.LoadY = a.LoadZ = a.Pressure = 0;
    }

    public override bool Configure(System.Windows.Forms.IWin32Window? owner, bool applyToSelection)
    {
        Point3D g = AreaLoadSettings.Global;
        LoadForm.Spec spec = NewSpec("Area Load",
            "Uniform load on shell areas, as a force per unit area of the surface. " +
            "Global load: Z negative = downward (floor loads, finishes). Pressure acts along each area's " +
            "local z (its normal; select an area to see its blue z axis) – positive in the +z direction. " +
            "Self-weight comes from the load case's self-weight factor." +
            (applyToSelection && C.SelectedAreas().Count > 0 ? " It will also be applied to the selected areas now." : ""));
        spec.HeadA = "Global";
        spec.RowsA = new[] { "X", "Y", "Z" };
        spec.KindA = UnitKind.Stress;
        spec.A = new[] { g.X, g.Y, g.Z };
        spec.TipsA = new[] { "Force per area along global X.", "Force per area along global Y.", "Force per area along global Z: negative = downward (floor loads, finishes)." };
        spec.HeadB = "Pressure";
        // Only the first row of the second group is used for the pressure. The null rows hide the
        // other two, and spec.B[1] and spec.B[2] are never read back.
        spec.RowsB = new[] { "Local z", null, null };
        spec.KindB = UnitKind.Stress;
        spec.B = new[] { AreaLoadSettings.Pressure, 0, 0 };
        spec.TipsB = new[] { "Along each area's normal (blue z axis); positive = +z.", null, null };
        spec.Add = AreaLoadSettings.Add;
        // On cancel the settings stay as they were.
        if (!LoadForm.Ask(owner, spec)) return false;

        UseLoadCase(spec.Case);
        // The settings are stored before ApplyToSelection, so the selection gets the new values.
        AreaLoadSettings.Global = new Point3D(spec.A[0], spec.A[1], spec.A[2]);
        AreaLoadSettings.Pressure = spec.B[0];
        AreaLoadSettings.Add = spec.Add;
        if (applyToSelection) ApplyToSelection();
        return true;
    }
}
