/*
 * Places one concentrated force-and-moment record on members in the active load case, at a
 * position taken from the clicked point, from a fraction of the length, or from an absolute
 * distance that is turned into a fraction of each member's length. The values live in the static
 * MemberPointLoadSettings, so they persist between uses of the tool. Configure fills the LoadForm
 * dialog from those settings, writes the answers back, and can apply them to the current selection
 * at once. ApplyTo then reads the same settings for every member it is given.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>
/// Puts a concentrated force <b>and</b> moment at a point along the selected members – "member
/// point load" (concentrated load). Click on a member (the point is where the cursor lands) or drag
/// a box over several, shift to remove; Enter gives the force, moment and position typed by hand.
/// </summary>
public sealed class MemberPointLoadTool : AssignTool
{
    /// <summary>
    /// Counts members that ApplyTo skipped because the absolute distance is longer than they are.
    /// Only Configure resets it, so the count keeps growing across clicks and boxes, and the prompt
    /// reports it.
    /// </summary>
    private int _skipped;

    public MemberPointLoadTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Member point load";

    /// <summary>
    /// AtClick takes precedence over Relative. For example, Relative with Distance 0.25 gives "at
    /// 0.25 L".
    /// </summary>
    private static string Where() =>
        MemberPointLoadSettings.AtClick ? "at the clicked point"
        : MemberPointLoadSettings.Relative ? $"at {MemberPointLoadSettings.Distance:0.###} L"
        : "at " + DisplayUnits.Text(MemberPointLoadSettings.Distance, UnitKind.Length);

    public override string Prompt
    {
        get
        {
            var forces = new List<string>();
            // Only nonzero components are listed. Indices 0–2 are forces and 3–5 are moments, in
            // the same order as Names. If all six are zero, the prompt shows "zero".
            for (int k = 0; k < 6; k++)
                if (MemberPointLoadSettings.Values[k] != 0)
                    forces.Add(Names[k] + "=" + DisplayUnits.Text(MemberPointLoadSettings.Values[k], k < 3 ? UnitKind.Force : UnitKind.Moment));

            string head = $"Load case {ActiveCaseName} – member point load " +
                          $"[{(forces.Count > 0 ? string.Join(", ", forces) : "zero")}, {Where()}" +
                          $"{(MemberPointLoadSettings.Axes == LoadAxes.Local ? ", local" : "")}" +
                          $"{(MemberPointLoadSettings.Add ? ", add" : ", replace")}]: ";
            string tail = "click members or drag a box. Shift+click / Shift+drag = remove. Enter = change values. Right-click / Esc = done.";
            string warn = _skipped > 0 ? $"  ({_skipped} member(s) shorter than the distance were skipped.)" : "";
            return head + tail + warn;
        }
    }

    protected override bool OnNodes => false;

    protected override void ApplyTo(IModelItem item)
    {
        var m = (Member)item;
        double position;
        // The click position is used only for a single click with a known screen point. A box
        // operation falls through to the relative or absolute branch, even when AtClick is set.
        if (MemberPointLoadSettings.AtClick && !IsBoxOperation && ClickScreen.HasValue)
        {
            // Where the cursor sits along the member (a snap point on the member is preferred).
            MemberHit hit = C.MemberAt(ClickScreen.Value);
            // A snap point is used only if it lies within the model's geometry tolerance of this
            // member. Otherwise the hit point is used if the hit is this same member; failing
            // both, the load goes at midspan.
            Point3D p = C.LastSnap.Kind != SnapKind.None &&
                        m.DistanceTo(C.LastSnap.World) <= C.Model.GeometryTolerance
                ? C.LastSnap.World
                : hit != null && hit.Member == m ? hit.Point : m.PointAtFraction(0.5);
            position = m.Nearest(p).Fraction;
            // Fractions within 1e-6 of an end are set to exactly 0 or 1, so loads at member ends
            // sit exactly on the end.
            if (position < 1e-6) position = 0; else if (position > 1 - 1e-6) position = 1;
        }
        else if (MemberPointLoadSettings.Relative)
            position = Math.Clamp(MemberPointLoadSettings.Distance, 0, 1);
        else
        {
            double length = m.Length;
            // The 1e-9 relative slack accepts a distance equal to the length despite rounding.
            // With length 4, a distance of 4.000000001 passes and clamps to 1, while a distance of
            // 5 is skipped. A skipped member keeps its existing loads, even in replace mode.
            if (MemberPointLoadSettings.Distance > length * (1 + 1e-9)) { _skipped++; return; }
            // A zero-length member gets position 0. For example, a distance of 1.5 on a 6-long
            // member gives 0.25.
            position = length > 0 ? Math.Clamp(MemberPointLoadSettings.Distance / length, 0, 1) : 0;
        }

        List<MemberPointLoad> loads = m.PointLoadsForWrite();
        // In replace mode every point load on the member is removed first, so the member ends up
        // with exactly this one.
        if (!MemberPointLoadSettings.Add) loads.Clear();
        double[] v = MemberPointLoadSettings.Values;
        loads.Add(new MemberPointLoad
        {
            Position = position,
            Px = v[0], Py = v[1], Pz = v[2], Mx = v[3], My = v[4], Mz = v[5],
            Axes = MemberPointLoadSettings.Axes
        });
    }

    /// <summary>
    /// Removes every point load on the member, whatever its position or axes.
    /// </summary>
    protected override void ClearOn(IModelItem item) => ((Member)item).PointLoadsForWrite().Clear();

    public override bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection)
    {
        // v is the settings array itself, so the writes after the dialog update the stored values
        // in place.
        double[] v = MemberPointLoadSettings.Values;
        LoadForm.Spec spec = NewSpec("Member Point Load",
            "Concentrated force and moment at a point along the member. Global axes: Pz negative = downward. " +
            "Local axes: Px along the member (start→end), Py along local y, Pz along local z; moments about those " +
            "axes (right-hand rule). Distance is measured from the member's start node along its length." +
            (applyToSelection && C.SelectedMembers().Count > 0 ? " It will also be applied to the selected members now." : ""));
        spec.HeadA = "Force";
        spec.RowsA = new[] { "Px", "Py", "Pz" };
        spec.KindA = UnitKind.Force;
        spec.A = new[] { v[0], v[1], v[2] };
        spec.TipsA = new[] { "Along x: global X, or along the member with Local Axes.", "Along y: global Y, or the section's local y.", "Along z: global Z (negative = downward), or the section's local z." };
        spec.HeadB = "Moment";
        spec.RowsB = new[] { "Mx", "My", "Mz" };
        spec.KindB = UnitKind.Moment;
        spec.B = new[] { v[3], v[4], v[5] };
        spec.TipsB = new[] { "About x (right-hand rule).", "About y (right-hand rule).", "About z (right-hand rule)." };
        spec.ShowPosition = true;
        spec.ShowAtClick = true;
        spec.StartText = "Distance";
        spec.RelativeText = "Relative Distance";
        spec.Start = MemberPointLoadSettings.Distance;
        spec.Relative = MemberPointLoadSettings.Relative;
        spec.AtClick = MemberPointLoadSettings.AtClick;
        spec.StartTip = "From the member's start, along its length.";
        spec.RelativeTip = "The distance as a fraction of the length: 0 = start, 1 = end, 0.5 = midspan.";
        spec.ShowLocal = true;
        spec.Local = MemberPointLoadSettings.Axes == LoadAxes.Local;
        spec.Add = MemberPointLoadSettings.Add;
        spec.AddTip = "Adds to the point loads already on the member. Unticked: replaces them.";
        // Relative distances above 1 are rejected here; ApplyTo clamps relative values into 0..1
        // in any case.
        spec.Validate = t => t.Relative && t.Start > 1 ? "A relative distance must be between 0 and 1 (0.5 = midspan)." : null;
        // On cancel nothing is stored and the selection is left untouched.
        if (!LoadForm.Ask(owner, spec)) return false;

        // The settings are stored before ApplyToSelection runs, so the selection receives the
        // newly typed values.
        UseLoadCase(spec.Case);
        for (int i = 0; i < 3; i++) { v[i] = spec.A[i]; v[i + 3] = spec.B[i]; }
        MemberPointLoadSettings.Distance = spec.Start;
        MemberPointLoadSettings.Relative = spec.Relative;
        MemberPointLoadSettings.AtClick = spec.AtClick;
        MemberPointLoadSettings.Axes = spec.Local ? LoadAxes.Local : LoadAxes.Global;
        MemberPointLoadSettings.Add = spec.Add;
        // The skip warning restarts with each new set of values.
        _skipped = 0;
        if (applyToSelection) ApplyToSelection();
        return true;
    }

    /// <summary>
    /// This order must match the indices of MemberPointLoadSettings.Values used in the prompt and
    /// in ApplyTo.
    /// </summary>
    private static readonly string[] Names = { "Px", "Py", "Pz", "Mx", "My", "Mz" };
}
