/*
 * Moves or copies the selected model items, by clicking a base point and a target or by typing an
 * offset. TransformStep subclasses turn one rigid transformation into the transform for copy k.
 * TransformTool runs a small state machine: picking items, waiting for a base point (Base null),
 * then waiting for a target. Clicks or the offset dialog lead to Execute, which snapshots for
 * undo, transforms or copies, merges coincident nodes and notifies the canvas. MoveTool and
 * CopyTool supply the prompts, the preview and how clicks or typed offsets become steps, and they
 * keep their last offset and count in statics between activations.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;
using WinControl = System.Windows.Forms.Control;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>One rigid transformation of the selection, parameterised by the copy index.</summary>
public abstract class TransformStep
{
    /// <summary>
    /// Returns the transform for copy k. Execute calls it with 1 for a move and with 1 through the
    /// copy count when copying.
    /// </summary>
    public abstract PointTransform3D For(int k);
}

/// <summary>A translation by a fixed offset; copy <c>k</c> is displaced by <c>k</c> times it.</summary>
public sealed class MoveStep : TransformStep
{
    private readonly Point3D _offset;

    public MoveStep(Point3D offset) => _offset = offset;

    /// <summary>
    /// Copy k moves by k times the offset. For example, offset (0, 0, 3) with k = 4 gives (0, 0,
    /// 12).
    /// </summary>
    public override PointTransform3D For(int k) => DrawingModel.Translation(_offset * k);
}

/// <summary>A rotation about a fixed axis; copy <c>k</c> turns by <c>k</c> times the given angle.</summary>
public sealed class RotateStep : TransformStep
{
    private readonly Point3D _pivot;
    private readonly Point3D _axis;
    private readonly double _angleDeg;

    public RotateStep(Point3D pivot, Point3D axis, double angleDeg)
    {
        _pivot = pivot;
        _axis = axis;
        _angleDeg = angleDeg;
    }

    /// <summary>
    /// The angle scales with k. For example, 90° with k = 2 turns by 180° about the same pivot and
    /// axis.
    /// </summary>
    public override PointTransform3D For(int k) => DrawingModel.Rotation(_pivot, _axis, _angleDeg * k);
}

/// <summary>A reflection; every copy is the reflection itself.</summary>
public sealed class MirrorStep : TransformStep
{
    private readonly Point3D _point;
    private readonly Point3D _normal;

    public MirrorStep(Point3D point, Point3D normal)
    {
        _point = point;
        _normal = normal;
    }

    public override PointTransform3D For(int k) => DrawingModel.Mirror(_point, _normal);
}

/// <summary>
/// Shared machinery for move / copy: rubber-band preview from a base point to the cursor,
/// numeric entry of the offset, and the model edit itself with merging of the touched nodes.
/// </summary>
public abstract class TransformTool : Tool
{
    /// <summary>
    /// Base stays null until the first point is clicked. Cur holds the latest snapped cursor and
    /// feeds both the preview and Apply.
    /// </summary>
    protected Point3D? Base;
    protected Point3D Cur;
    private bool _picking;
    /// <summary>
    /// Static and shared by every transform tool, so Move and Copy remember the same frame choice.
    /// Only OffsetFrom writes it.
    /// </summary>
    protected static bool s_planeAxes;

    protected abstract void Apply(bool ctrl);

    protected abstract TransformTool.NumericResult NumericInput(bool offerPick);

    protected TransformTool(DrawingCanvas c) : base(c) { }

    protected bool Picking => _picking || C.Selection.Count == 0;

    public override bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection)
    {
        if (C.Selection.Count == 0) return true;   // nothing to act on yet: just switch modes
        _picking = false;
        // Returns true only when the dialog's Pick button was used. An applied or cancelled dialog
        // returns false.
        return NumericInput(offerPick: true) == NumericResult.Pick;
    }

    public override string Prompt => Picking
        ? Verb + ": click items to add/remove them, then press Enter to type the values (or pick points). Right-click / Esc = back to Select."
        : Base == null ? BasePrompt + "  Enter = type values." : TargetPrompt + "  Enter = type values.";

    protected abstract string Verb { get; }
    protected abstract string BasePrompt { get; }
    protected abstract string TargetPrompt { get; }

    public override void OnActivated()
    {
        Base = null;
        // Each activation forgets the base point and starts in picking mode when nothing is
        // selected.
        _picking = C.Selection.Count == 0;
    }

    public override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
    {
        if (Picking)
        {
            // Latches picking, so selecting items does not leave picking mode; only Enter does.
            _picking = true;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                IModelItem? item = C.PickAt(e.Location);
                if (item != null)
                {
                    // Toggles the item: Remove returns false when the item was not selected, and
                    // then it is added.
                    if (!C.Selection.Remove(item)) C.Selection.Add(item);
                    C.OnSelectionChanged();
                }
            }
            C.Invalidate();
            return;
        }
        if (e.Button != System.Windows.Forms.MouseButtons.Left) return;

        Cur = SnapCursor(e.Location);
        if (Base == null)
        {
            // The first left click only fixes the base point; the next one applies the transform.
            Base = Cur;
            return;
        }
        // Ctrl is read at the moment of the second click.
        Apply(ctrl: (WinControl.ModifierKeys & System.Windows.Forms.Keys.Control) != 0);
        C.Invalidate();
    }

    public override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
    {
        Cur = SnapCursor(e.Location);
        C.Invalidate();
    }

    /// <summary>Where the cursor snaps to.</summary>
    protected virtual Point3D SnapCursor(System.Drawing.Point screen) => C.Snap(screen, Base).World;

    public override bool OnKey(System.Windows.Forms.Keys key)
    {
        if (key != System.Windows.Forms.Keys.Enter) return false;

        if (Picking)
        {
            // Enter with an empty selection does nothing. Otherwise the dialog opens: choosing
            // Pick keeps the tool for clicking points, and applying or cancelling exits it.
            if (C.Selection.Count > 0)
            {
                _picking = false;
                C.Invalidate();
                if (NumericInput(offerPick: true) != NumericResult.Pick) C.RequestExitTool();
            }
        }
        else
        {
            // Once points are being picked, the dialog opens without a Pick button and the tool
            // stays active whatever the result.
            NumericInput(offerPick: false);
        }
        C.Invalidate();
        // Enter is always consumed here; every other key is passed on.
        return true;
    }

    public override void Cancel()
    {
        // Only the base point is dropped; the selection and the picking state stay.
        Base = null;
        C.Invalidate();
    }

    protected void Execute(TransformStep step, int copies)
    {
        // Works on a copy, because the selection may change during the edit (pruning,
        // notifications).
        var sources = new List<IModelItem>(C.Selection);
        // Taken before any change and pushed after merging, so a single undo reverts the whole
        // operation.
        string before = C.Undo.Snapshot();

        // A copy count of zero or less means a move.
        if (copies <= 0)
        {
            // Moving: nodes connected along a selected member move with it ...
            var moving = new List<IModelItem>(sources);
            foreach (IModelItem item in sources)
            {
                // Nodes lying on a selected member that ConnectsInside are added, so an interior
                // node travels with its member. Contains stops a node from being added twice.
                if (item is not Member selectedMember
                    || !DrawingModel.ConnectsInside(selectedMember))
                    continue;
                foreach (NodeOnMember hostRef in C.Model.NodesOn(selectedMember))
                    if (!moving.Contains(hostRef.Node)) moving.Add(hostRef.Node);
            }
            C.Model.TransformItems(moving, step.For(1));
        }
        else   // ... copying duplicates everything and stacks the copies up
        {
            // Every copy starts from the original sources with growing k. For example, 4 copies
            // with offset (0, 0, 3) land at 3, 6, 9 and 12.
            for (int k = 1; k <= copies; k++)
                C.Model.CopyItems(sources, step.For(k));
        }

        // Merging can remove nodes that are selected, so the selection is pruned only when
        // something merged.
        if (C.Model.MergeCoincidentNodes(C.Model.GeometryTolerance) > 0) C.PruneSelection();
        C.Undo.Push(before);
        C.OnModelEdited();
        C.OnSelectionChanged();
    }

    public override void DrawOverlay(DrawLayer d)
    {
        // The ghost appears only after a base point is set and outside picking mode.
        if (Picking || Base == null) return;
        DrawGhost(d, PreviewTransform());
        DrawExtras(d);
    }

    protected abstract PointTransform3D PreviewTransform();

    /// <summary>Extra overlay (e.g. a dimension line) drawn by subclasses.</summary>
    protected virtual void DrawExtras(DrawLayer d)
    {
    }

    /// <summary>Ghost-draws the selected members and nodes through the transform in the
    /// application preview colour.</summary>
    protected void DrawGhost(DrawLayer d, PointTransform3D f)
    {
        foreach (Member member in C.SelectedMembers())
        {
            var samples = new List<Point3D>();
            // A LineElement is sampled with 1 and any other member with 32, and each sample is
            // mapped through the transform.
            foreach (Point3D p in member.Sample(member is LineElement ? 1 : 32))
                samples.Add(f.Apply(p));
            d.Polyline(samples, PreviewColor, 1.5f, top: true);
        }
        foreach (Node n in DrawingModel.NodesOf(C.Selection))
            d.Marker(f.Apply(n.Position), MarkerShape.Square, 7, PreviewColor);
    }

    protected System.Windows.Forms.IWin32Window? Owner => C.FindForm();

    /// <summary>Centre of the bounds of every selected node and entity.</summary>
    protected Point3D SelectionCentre()
    {
        // The box covers node positions and entity bounds. An empty selection gives the origin.
        Box3D box = Box3D.Empty;
        foreach (Node n in DrawingModel.NodesOf(C.Selection)) box = box.Include(n.Position);
        foreach (IModelItem item in C.Selection)
            if (item is Entity e) box = box.Union(e.Bounds);
        return box.IsEmpty ? Point3D.Zero : box.Center;
    }

    /// <summary>Builds the offset from a <see cref="MoveForm"/> triple at <paramref name="at"/>,
    /// taken at face value in the chosen frame (remembered for next time).</summary>
    protected Point3D OffsetFrom(double[] v, int at)
    {
        // v[at] is a flag, with values above 0.5 meaning work-plane axes, and it also updates the
        // remembered frame. For example, [1, 2, 0, 0] gives 2·U.
        s_planeAxes = v[at] > 0.5;
        if (!s_planeAxes) return new Point3D(v[at + 1], v[at + 2], v[at + 3]);
        WorkPlane p = C.Plane;
        return p.U * v[at + 1] + p.V * v[at + 2] + p.Normal * v[at + 3];
    }

    /// <summary>
    /// The shared Move/Copy dialog for an offset ΔX, ΔY, ΔZ along the global axes or Δu, Δv, Δw
    /// along the work plane's axes. Returns null when cancelled.
    /// </summary>
    protected Point3D? AskOffset(bool copy, string note, bool offerPick, Point3D remembered,
        ref int copies, out bool picked)
    {
        WorkPlane plane = C.Plane;
        bool planeAxes = s_planeAxes;

        // The remembered offset is shown in the current frame: projected onto the plane's U, V and
        // Normal, or as raw X, Y, Z.
        double[] rows = planeAxes
            ? new[] { Clean(Point3D.Dot(remembered, plane.U)), Clean(Point3D.Dot(remembered, plane.V)), Clean(Point3D.Dot(remembered, plane.Normal)) }
            : new[] { Clean(remembered.X), Clean(remembered.Y), Clean(remembered.Z) };

        // rows is read back after the dialog, so edits reach OffsetFrom through that array.
        // planeAxes and copies come back by reference.
        System.Windows.Forms.DialogResult result = MoveForm.Ask(Owner, copy, plane.Name, note, offerPick, ref planeAxes,
            rows, ref copies);
        picked = result == System.Windows.Forms.DialogResult.Retry;   // the [Pick] button was used
        if (result != System.Windows.Forms.DialogResult.OK) return null;    // cancelled
        // The frame flag is packed into slot 0 to match OffsetFrom's layout.
        return OffsetFrom(new[] { planeAxes ? 1.0 : 0, rows[0], rows[1], rows[2] }, 0);
    }

    /// <summary>
    /// Zeroes round-off from the projections, such as 1e-17, so the dialog shows a clean 0.
    /// </summary>
    private static double Clean(double x) => Math.Abs(x) < 1e-12 ? 0 : x;

    protected enum NumericResult { Applied, Pick, Cancelled }
}

/// <summary>
/// Move: click a base point, then the destination – the selection is rigidly translated.
/// Shift restricts the motion to the plane's u or v axis; Ctrl keeps the original and places
/// a copy; Enter types ΔX, ΔY, ΔZ (global axes) or Δu, Δv, Δw (work-plane axes) by hand.
/// </summary>
public sealed class MoveTool : TransformTool
{
    /// <summary>
    /// A copy count of 0 means a plain move, so a typed move keeps no original until the user asks
    /// for copies.
    /// </summary>
    private static Point3D s_last = new(1, 0, 0);
    private static int s_lastCopies;

    public MoveTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Move";
    protected override string Verb => "Move";
    protected override string BasePrompt => "Move: click the base point (e.g. a line end).";
    protected override string TargetPrompt => "Move: click the destination (Shift = along the plane's u or v, Ctrl+click = keep original). Right-click / Esc = back to Select.";

    protected override PointTransform3D PreviewTransform() => DrawingModel.Translation(Cur - Base!.Value);

    protected override void Apply(bool ctrl)
    {
        // Ctrl turns the move into a single copy. Base is cleared, so the next move needs a new
        // base point.
        Execute(new MoveStep(Cur - Base!.Value), ctrl ? 1 : 0);
        Base = null;
    }

    protected override NumericResult NumericInput(bool offerPick)
    {
        // Prefills the dialog with the rubber-band offset if a base point is set, and otherwise
        // with the last typed offset.
        Point3D remembered = Base != null ? Cur - Base.Value : s_last;

        int copies = s_lastCopies;
        Point3D? offset = AskOffset(
            copy: false,
            note: "Move the selection by ΔX, ΔY, ΔZ along the global axes, or by Δu, Δv, Δw along the work plane (" +
                  $"{C.Plane.Name}: u, v in the plane, w normal to it) – e.g. along a sloping plane. " +
                  "With copies > 0 the original stays and copy k is placed at k × the offset.",
            offerPick, remembered, ref copies, out bool picked);
        if (picked) return NumericResult.Pick;
        if (offset == null) return NumericResult.Cancelled;

        Point3D v = offset.Value;
        // The offset and count are remembered only when something is applied.
        s_last = v;
        s_lastCopies = copies;
        Execute(new MoveStep(v), copies);
        Base = null;
        return NumericResult.Applied;
    }

    protected override void DrawExtras(DrawLayer d)
    {
        d.TopLine(Base!.Value, Cur, Color.FromArgb(160, 255, 120, 0));
        C.DrawDimension(d, Base!.Value, Cur);
    }
}

/// <summary>
/// Copy: click a base point, then one or more targets – a duplicate of the selection is
/// placed at each, offset from the same base point. Shift restricts to the plane's u or v axis. Enter
/// types the offset (ΔX, ΔY, ΔZ along the global axes, or Δu, Δv, Δw along the work plane) by hand.
/// </summary>
public sealed class CopyTool : TransformTool
{
    private static Point3D s_last = new(0, 0, 3);
    private static int s_lastCount = 1;

    public CopyTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Copy";
    protected override string Verb => "Copy";
    protected override string BasePrompt => "Copy: click the base point.";
    protected override string TargetPrompt => "Copy: click to place a copy – keep clicking for more copies (Shift = along u or v). Right-click / Esc = done (back to Select).";

    protected override PointTransform3D PreviewTransform() => DrawingModel.Translation(Cur - Base!.Value);

    protected override void Apply(bool ctrl)
    {
        Point3D delta = Cur - Base!.Value;
        // A zero offset would stack a duplicate on the original, so the click is ignored.
        if (delta.Length < 1e-12) return;
        // Base is kept, so each further click copies the selection again from the same base point.
        Execute(new MoveStep(delta), 1);
    }

    protected override NumericResult NumericInput(bool offerPick)
    {
        Point3D remembered = Base != null ? Cur - Base.Value : s_last;

        int copies = s_lastCount;
        Point3D? offset = AskOffset(
            copy: true,
            note: "Each copy is offset from the previous one by ΔX, ΔY, ΔZ along the global axes, or by Δu, Δv, Δw along the work plane (" +
                  $"{C.Plane.Name}: u, v in the plane, w normal to it) – e.g. 4 copies with ΔZ = 3 m add four stories; " +
                  "on a sloping plane Δu copies along the slope.",
            offerPick, remembered, ref copies, out bool picked);
        if (picked) return NumericResult.Pick;
        if (offset == null) return NumericResult.Cancelled;
        // A zero offset counts as cancelled and is not remembered.
        if (offset.Value.Length < 1e-12) return NumericResult.Cancelled;

        s_last = offset.Value;
        s_lastCount = copies;
        Execute(new MoveStep(offset.Value), copies);
        Base = null;
        return NumericResult.Applied;
    }

    protected override void DrawExtras(DrawLayer d)
    {
        d.TopLine(Base!.Value, Cur, Color.FromArgb(160, 255, 120, 0));
        C.DrawDimension(d, Base!.Value, Cur);
    }
}
