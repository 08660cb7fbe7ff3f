/*
 * Turns left-button gestures on the canvas into selection, box selection, move or copy drags,
 * curve-handle reshaping and load transfers, all driven by the single _mode state machine.
 * MouseDown picks what lies under the cursor and chooses the mode: Grip, LoadPending, Pending or
 * Box. MouseMove turns a pending click into a drag once the pointer has moved more than 3 pixels,
 * and it updates positions live. MouseUp commits the gesture, pushing the undo snapshot taken when
 * it began, and always returns to Idle. Every move frame and every Esc works from the node start
 * positions captured in _origPositions when the move began.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using SOLLAVIK.Frame3D.UI;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>
/// Default tool: click to select (Ctrl / Shift adds), box-drag to select (left→right window, right→left crossing),
/// drag a selected item to move (Alt) or copy (Ctrl) it parallel to the work plane. Dropping a node onto another node merges
/// them. Copy = duplicate + immediately move the copy; the copies are removed again on Esc or when not moved.
/// Grips: dragging a control point of the selected curve reshapes the curve, the handle staying in the curve's plane.
/// Loads can be selected and dragged onto another member / node / area to move (or, with Ctrl, copy) them.
/// </summary>
public sealed class SelectTool : Tool
{
    /// <summary>
    /// Set on MouseDown from the modifiers and read when a Pending click becomes a drag; None means
    /// the drag turns into a box select instead.
    /// </summary>
    private enum DragKind { None, Move, Copy }
    /// <summary>
    /// Pending and LoadPending last only until the pointer moves more than 3 pixels or the button
    /// comes up; MouseUp and Cancel always end in Idle.
    /// </summary>
    private enum Mode { Idle, Pending, Moving, Box, Grip, LoadPending, LoadDrag }        // Pending = clicked on an item, waiting for drag vs click

    private Mode _mode = Mode.Idle;
    /// <summary>
    /// Screen positions of the press and of the latest pointer; their X order decides between
    /// window and crossing box.
    /// </summary>
    private System.Drawing.Point _downScreen, _curScreen;
    /// <summary>
    /// Anchor of a free move: the pressed node's position, the picked member point, or the
    /// work-plane point under the cursor.
    /// </summary>
    private Geometry.Point3D _downWorld;
    private IModelItem? _downItem;
    private Node? _dragNode;                                                // the node under the cursor at MouseDown (if any) – for merge / grid-snap logic
    /// <summary>
    /// Start position of every node the move touches; each frame sets Position = start + delta, so
    /// deltas never pile up and Cancel can restore the nodes exactly.
    /// </summary>
    private Dictionary<Node, Geometry.Point3D> _origPositions = new();
    /// <summary>
    /// Pushed on MouseUp; for a copy it is taken before the duplication, so one undo removes the
    /// copies, and RemoveCopies reloads the model from it.
    /// </summary>
    private string? _before;                                                // snapshot before the whole gesture
    private DragKind _drag;
    private bool _copying;
    private bool _toggleItemOffOnUp;        // Ctrl-click on an already-selected thing → remove it from the selection at MouseUp (unless it turns into a drag)
    /// <summary>
    /// Last applied translation; a copy whose delta stayed below 1e-9 counts as a click and is
    /// removed.
    /// </summary>
    private Geometry.Point3D _lastDelta;

    // grip editing (one curve selected)
    private CurveMember? _gripCurve;
    private int _gripIndex;
    /// <summary>
    /// Handle position before the grip drag, which Cancel writes back.
    /// </summary>
    private Geometry.Point3D _gripOrig;

    // dragging a load onto another item; shared by pending and dropping
    private LoadRef? _downLoad;
    private bool _toggleOffOnUp;            // Ctrl/Shift-click on an already-selected load → remove it from the selection at MouseUp (so you can select several, then move/copy them together)
    private IModelItem? _dropTarget;        // hovered member / node / area while dragging a load
    /// <summary>
    /// Null when the target is not a member; only a single dragged point load uses it.
    /// </summary>
    private double? _dropFraction;          // 0..1 along a member, snapped to 1/20
    private Geometry.Point3D _dropPoint;    // where the load would land

    public SelectTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Select";

    public override string Prompt => _mode switch
    {
        Mode.Grip => "Reshaping curve – release to place the handle (it stays in the curve's plane).",
        Mode.LoadDrag => $"Dragging {(C.SelectedLoads.Count == 1 ? "the load" : $"{C.SelectedLoads.Count} loads")} – release on a {LoadObjects.KindName(_downLoad!.OwnerKind)} to move "
                         + $"(hold Ctrl to copy). A point load lands where it is dropped. Esc cancels.",
        Mode.Moving => (_copying ? "Copying" : "Moving") + " parallel to the work plane – release to place (snaps to the plane grid / nodes; dropping a node on "
                       + "another merges them). Esc cancels.",
        Mode.Box => _curScreen.X >= _downScreen.X ? "Window select: items fully inside" : "Crossing select: items touching box",
        _ => C.HoverLoad is not null ? LoadObjects.Describe(C.HoverLoad, C.Model) + " – click to select it, drag it onto another item to move it (Ctrl: copy)."
            : C.SelectedLoads.Count > 0 ? "Load selected: Del deletes it, drag it onto another member / node / area to move it (Ctrl+drag copies), Ctrl+C then Ctrl+V and clicks place copies."
            : "Click to select, Ctrl+click or Shift+click to add/remove, Alt+drag to move, Ctrl+drag to copy, drag for box select (Ctrl / Shift: add to the selection). "
              + "Loads can be clicked too. Right-drag = orbit, middle-drag = pan, wheel = zoom. Del deletes."
    };

    /// <summary>
    /// Chooses the gesture from what is under the cursor, in this order: a curve handle (only
    /// without Ctrl or Shift), then a load (unless a node was picked), then an item; empty space
    /// starts a box.
    /// </summary>
    public override void OnMouseDown(MouseEventArgs e)
    {
        // Other buttons are ignored by this tool.
        if (e.Button != MouseButtons.Left) return;
        _downScreen = _curScreen = e.Location;
        _downItem = C.PickAt(e.Location);
        var toggling = (Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0;   // Ctrl or Shift held → the click toggles membership / starts a copy, never grabs a grip
        var grip = toggling ? null : C.HandleAt(e.Location);                 // dragging a curve control point reshapes the curve (when exactly one is selected)
        if (grip is not null)
        {
            _gripCurve = grip.Curve; _gripIndex = grip.Index; _gripOrig = grip.Curve.Handles[grip.Index];
            // Taken before the first SetHandle so that MouseUp can push the whole reshape as one
            // undo step.
            _before = C.Undo.Snapshot();
            _mode = Mode.Grip;
        }
        else
        {
            // a click on a load: select it and wait for the drag (move/copy onto another item) or, on a plain click, leave it selected
            if (_downItem is not Node)
            {
                var l = C.LoadAt(e.Location);
                if (l is not null)
                {
                    C.Selection.Clear();                // a member and a load are never selected together
                    var alreadyOn = C.SelectedLoads.Contains(l);
                    if (!toggling && !alreadyOn) C.SelectedLoads.Clear();   // plain click → select just this load
                    C.SelectedLoads.Add(l);                                  // Ctrl/Shift → add it to the selection of loads
                    _toggleOffOnUp = toggling && alreadyOn;                  // …unless it was already there – then remove it at MouseUp (so a plain click can still select without losing the rest)
                    C.OnSelectionChanged();
                    // A load drag leaves the model untouched until MouseUp, so no snapshot is
                    // taken here.
                    _downLoad = l; _mode = Mode.LoadPending;
                    return;
                }
            }

            if (C.SelectedLoads.Count > 0) { C.SelectedLoads.Clear(); C.OnSelectionChanged(); }   // clicking a member (or empty space) drops the load selection
            // Clears the state left over from the previous press.
            _drag = DragKind.None; _copying = false; _toggleItemOffOnUp = false;
            if (_downItem is not null)
            {
                var copyMod = (Control.ModifierKeys & Keys.Control) != 0;
                var moveMod = (Control.ModifierKeys & Keys.Alt) != 0;
                // Reached with Shift and no Ctrl: the toggle happens at once and the mode stays
                // Idle, so neither a drag nor a box follows.
                if (toggling && !copyMod)
                {
                    // Shift-click removes / adds an item without starting a drag (Ctrl stays free for copy-drag)
                    if (!C.Selection.Remove(_downItem)) C.Selection.Add(_downItem);
                    C.OnSelectionChanged();
                    _mode = Mode.Idle;
                }
                else
                {
                    if (copyMod)
                    {
                        // Ctrl adds the item and copy-drags the selection – an item that was already selected is removed again at MouseUp unless it is dragged
                        _toggleItemOffOnUp = C.Selection.Contains(_downItem);
                        if (!_toggleItemOffOnUp) { C.Selection.Add(_downItem); C.OnSelectionChanged(); }
                        _drag = DragKind.Copy;
                    }
                    else
                    {
                        // A plain press on an unselected item replaces the selection; on an item
                        // already selected it keeps the whole selection so that all of it can be
                        // dragged together.
                        if (!C.Selection.Contains(_downItem))
                        {
                            C.Selection.Clear();
                            C.Selection.Add(_downItem);
                            C.OnSelectionChanged();
                        }
                        // Without Alt or Ctrl, _drag stays None, and dragging from the item turns
                        // into a box select.
                        if (moveMod) _drag = DragKind.Move;
                    }
                    var node = _downItem as Node;
                    // MemberAt is queried only when no node was picked; its point anchors the drag
                    // on the member rather than on the work plane.
                    var memberHit = node is null ? C.MemberAt(e.Location) : null;
                    _downWorld = node?.Position ?? memberHit?.Point ?? C.PlanePoint(e.Location);
                    _mode = Mode.Pending;
                }
            }
            else _mode = Mode.Box;
        }
    }

    /// <summary>
    /// Runs on every pointer move, pressed or not; the same 3-pixel threshold separates clicks from
    /// drags for items and loads alike.
    /// </summary>
    public override void OnMouseMove(MouseEventArgs e)
    {
        _curScreen = e.Location;
        if (_mode == Mode.Pending && Distance(_downScreen, e.Location) > 3)
        {
            _toggleItemOffOnUp = false;         // the Ctrl-click turned into a drag – the item stays selected
            // a move / copy drag would outdate the analysis results → ask instead of dragging
            if (_drag != DragKind.None && C.ResultSets.Count > 0)
            {
                C.ConfirmEdit();                // the drag is dropped – the selection stays
                _mode = Mode.Idle;
                return;
            }
            // BeginMove and BeginCopy switch _mode to Moving, so the Moving block further down
            // already applies the first frame in this same call.
            if (_drag == DragKind.Move) BeginMove(false);
            else if (_drag == DragKind.Copy) BeginCopy();
            else _mode = Mode.Box;
        }

        if (_mode == Mode.LoadPending && Distance(_downScreen, e.Location) > 3)
        {
            _mode = Mode.LoadDrag;              // release starts the move/copy (Ctrl = copy), which re-parents the load to the item it lands on
            _toggleOffOnUp = false;             // the Ctrl-click turned into a drag – the click already selected it
        }

        if (_mode == Mode.LoadDrag)
        {
            C.HoverLoad = null;                 // the drop target highlight takes over from the one the pick would show
            FindDropTarget(e.Location);
            C.Invalidate();
        }
        else
        {
            if (_mode == Mode.Grip && _gripCurve is not null)
            {
                // The handle is projected onto the curve's own plane; when PointOnPlane fails, the
                // handle keeps its last position.
                if (C.Camera.PointOnPlane(e.X, e.Y, _gripCurve.Plane, out var p))
                {
                    _gripCurve.SetHandle(_gripIndex, p);
                    // Edits go straight into the model on every frame; the undo entry is pushed
                    // only at MouseUp.
                    C.OnModelEdited();
                }
            }

            if (_mode == Mode.Moving)
            {
                Geometry.Point3D delta;
                // When the drag grabbed a node, that node follows the snap (the moving nodes are
                // excluded so it cannot snap onto itself), and the rest of the set gets the same
                // delta.
                if (_dragNode is not null)
                {
                    var res = C.Snap(e.Location, exclude: _origPositions.Keys);
                    var target = res.World;
                    // a grid / plane snap is replaced by the point on the work-plane parallel through the node's start point, grid-snapped there
                    if (res.Kind == SnapKind.Grid || res.Kind == SnapKind.Plane) target = MoveTarget(e.Location, _origPositions[_dragNode], true);
                    // Example: a node starting at (2,0,0) that snaps to a node at (5,1,0) gives
                    // delta (3,1,0), and every moved node shifts by that amount.
                    delta = target - _origPositions[_dragNode];
                }
                else
                {
                    delta = MoveTarget(e.Location, _downWorld) - _downWorld;           // free selections: one translation for everything → rigidity preserved
                    if (C.SnapToGrid) delta = C.SnapVectorToGrid(delta);               // keep the displacement on the plane grid
                }
                // Positions are always recomputed from the captured originals, so dragging back to
                // the start restores them exactly.
                foreach (var kv in _origPositions) kv.Key.Position = kv.Value + delta;
                _lastDelta = delta;
                C.OnModelEdited();
            }
            C.Invalidate();
        }
    }

    /// <summary>Target position of a drag: on the plane parallel to the work plane through <paramref name="from"/>, optionally snapped to the work plane's grid</summary>
    private Geometry.Point3D MoveTarget(System.Drawing.Point screen, Geometry.Point3D from, bool snapGrid = false)
    {
        // The drag plane is the work plane offset by DistanceTo(from), so the dragged point keeps
        // the same offset from the work plane as it had at the start.
        var basePlane = C.Plane;
        var plane = basePlane.Offset(basePlane.DistanceTo(from));
        // When the cursor ray misses the drag plane, returning from gives a zero delta for this
        // frame.
        if (!C.Camera.PointOnPlane(screen.X, screen.Y, plane, out var target)) return from;
        if (snapGrid && C.SnapToGrid && basePlane.GridSpacing > 0)
        {
            var local = basePlane.ToPlane(target);
            var camLocal = basePlane.ToPlane(C.Camera.Target);
            Geometry.PointD ij = default;
            // The snapped grid point lies on the work plane itself; adding Normal times the same
            // distance lifts it back onto the drag plane.
            if (basePlane.TrySnapToGrid(local, camLocal, out ij)) target = basePlane.ToWorld(ij) + basePlane.Normal * basePlane.DistanceTo(from);
        }
        return target;
    }

    /// <summary>
    /// Duplicates the selection in place with a zero translation, selects the copies and starts
    /// moving them, so the originals stay put and only the copies follow the pointer.
    /// </summary>
    private void BeginCopy()
    {
        // Taken before CopyItems; BeginMove overwrites _before with a later snapshot, which is why
        // this one is written back after it.
        var before = C.Undo.Snapshot();
        var sources = new List<IModelItem>(C.Selection);
        var copies = C.Model.CopyItems(sources, DrawingModel.Translation(Geometry.Point3D.Zero));  // copies right on the originals
        // if the drag started on a node: drag the copy of that node
        Node? down = _downItem is Node n0 ? n0 : null;
        Node? copyNode = null;
        if (down is not null)
        {
            foreach (var it in copies)
                if (it is Node cn && !ReferenceEquals(cn, down) && cn.Position.DistanceTo(down.Position) < 1e-12) copyNode = cn;
        }
        C.Selection.Clear(); foreach (var it in copies) C.Selection.Add(it);
        // BeginMove reads _downItem to set _dragNode, so it has to point at the copy before that
        // call.
        _downItem = copyNode;
        BeginMove(copying: true);
        _before = before;   // before the copy, so undo removes it
        C.OnSelectionChanged();
    }

    /// <summary>
    /// Collects the nodes to move and their start positions: the selected nodes first, then the
    /// nodes of every selected entity, each one added only once.
    /// </summary>
    private void BeginMove(bool copying)
    {
        _mode = Mode.Moving; _copying = copying; _lastDelta = Geometry.Point3D.Zero;
        // For a copy, BeginCopy replaces this snapshot after the call returns.
        _before = C.Undo.Snapshot();
        _origPositions = new Dictionary<Node, Geometry.Point3D>();
        foreach (var item in C.Selection)
        {
            // selected nodes first
            if (item is Node n && !_origPositions.ContainsKey(n)) _origPositions.Add(n, n.Position);
        }
        foreach (var item in C.Selection)
        {
            if (item is not Entity ent) continue;
            foreach (var n in ent.Nodes)
                if (!_origPositions.ContainsKey(n)) _origPositions.Add(n, n.Position);
        }
        // a member dragged (not copied): the nodes lying on it move along, when the member connects inside the moved set
        if (!copying)
        {
            foreach (var m in C.SelectedMembers())
            {
                // Members for which ConnectsInside is false are skipped, so the nodes lying on
                // them stay where they are.
                if (!DrawingModel.ConnectsInside(m)) continue;
                foreach (var nom in C.Model.NodesOn(m))
                    if (!_origPositions.ContainsKey(nom.Node)) _origPositions.Add(nom.Node, nom.Node.Position);
            }
        }
        // Null when the press was on a member, or when the pressed node found no copy; the move
        // then uses the free plane delta.
        _dragNode = _downItem as Node;
    }

    /// <summary>Hovered target while dragging a load: a member point (snapped to 1/20), a node, or an area</summary>
    private void FindDropTarget(System.Drawing.Point screen)
    {
        // Reset on every call, so a target is kept only while the cursor is over an item that
        // suits the load's owner kind.
        _dropTarget = null; _dropFraction = null;
        // Default anchor for the hint and marker when nothing suitable is hovered; an area drop
        // keeps this plane point.
        _dropPoint = C.PlanePoint(screen);
        // Only items of the dragged load's owner kind are looked for; a member load, for example,
        // never finds a node as its target.
        switch (_downLoad!.OwnerKind)
        {
            case LoadOwnerKind.Node:
                {
                    var node = C.NodeAt(screen);
                    if (node is not null) { _dropTarget = node; _dropPoint = node.Position; }
                    break;
                }
            case LoadOwnerKind.Member:
                {
                    var hit = C.MemberAt(screen);
                    if (hit is not null)
                    {
                        _dropTarget = hit.Member;
                        // Rounded to the nearest twentieth, so a hit at 0.337 gives
                        // Math.Round(6.74) / 20 = 7 / 20 = 0.35.
                        _dropFraction = Math.Round(hit.Fraction * 20) / 20;
                        _dropPoint = hit.Member.PointAtFraction(_dropFraction.Value);
                    }
                    break;
                }
            default:
                {
                    var area = C.AreaAt(screen);
                    if (area is not null) _dropTarget = area;
                    break;
                }
        }
    }

    /// <summary>True when exactly one point load is selected and it is the dragged one – only then the drop position is used</summary>
    private bool DropsOnePointLoad
    {
        get
        {
            // Counts the point loads among all selected loads; with two or more, the drop fraction
            // is not used and the transfer gets null.
            var count = 0;
            foreach (var r in C.SelectedLoads) if (r.Part == LoadPart.Point) count++;
            return count == 1 && _downLoad?.Part == LoadPart.Point;
        }
    }

    /// <summary>
    /// Commits or finishes the gesture of the current mode; the shared reset at the end leaves
    /// every mode Idle, even after an empty box.
    /// </summary>
    public override void OnMouseUp(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        switch (_mode)
        {
            case Mode.LoadPending:              // a plain Ctrl/Shift-click already toggled membership on MouseDown – only the drag below moves / copies the selected loads
                // Set only when Ctrl or Shift was pressed on a load already selected and the
                // pointer never moved more than 3 pixels.
                if (_toggleOffOnUp) { C.SelectedLoads.Remove(_downLoad!); C.OnSelectionChanged(); }
                break;

            case Mode.Pending:                  // plain click on an item → selection already changed in MouseDown; a Ctrl-click on an already-selected item removes it now
                if (_toggleItemOffOnUp && _downItem is not null) { C.Selection.Remove(_downItem); C.OnSelectionChanged(); }
                break;

            case Mode.LoadDrag:
                // dropping a load onto another member / node / area of the same kind (Ctrl = copy) – a single point load lands where dropped
                FindDropTarget(e.Location);
                if (_dropTarget is not null)
                {
                    var copy = (Control.ModifierKeys & Keys.Control) != 0;
                    var ownLoads = C.ValidSelectedLoads().FindAll(r => r.OwnerKind == _downLoad!.OwnerKind);   // a selection mixing owners transfers the part of it the drop target can carry
                    // !copy chooses moving over copying; the fraction is passed only when
                    // DropsOnePointLoad holds, and null otherwise.
                    LoadCommands.Transfer(C, ownLoads, _dropTarget, null, !copy, DropsOnePointLoad ? _dropFraction : null);
                }
                // Releasing over no suitable target transfers nothing, and the loads stay on their
                // owners.
                _dropTarget = null;
                break;

            case Mode.Grip:
                // Pushes the snapshot taken when the grip was pressed, so the whole reshape undoes
                // in one step.
                C.Undo.Push(_before!);
                C.OnModelEdited();
                C.OnSelectionChanged();
                _gripCurve = null;
                break;

            case Mode.Moving:
                if (_copying && _lastDelta.Length < 1e-9)       // copy with no actual move (simple click / drag back to the same plane spot) → the copy is removed
                {
                    RemoveCopies();
                }
                else
                {
                    // The merge runs before the undo push, so a single undo reverts both the move
                    // and the merge; the selection is pruned only when nodes were merged.
                    if (C.Model.MergeCoincidentNodes(C.Model.GeometryTolerance) > 0) C.PruneSelection();   // a node dropped on another → merged
                    C.Undo.Push(_before!);
                    C.OnModelEdited();
                    C.OnSelectionChanged();
                }
                break;

            case Mode.Box:
                // Ctrl or Shift at release, not at press, decides whether the box adds to the
                // selection.
                var addBox = (Control.ModifierKeys & Keys.Control) != 0 || (Control.ModifierKeys & Keys.Shift) != 0;
                if (!addBox) C.Selection.Clear();
                // A release within 3 pixels of the press boxes nothing, so a plain click on empty
                // space only clears the selection (unless Ctrl or Shift is held).
                if (Distance(_downScreen, e.Location) > 3)
                {
                    var rect = RectOf(_downScreen, e.Location);
                    var crossing = e.Location.X < _downScreen.X;
                    // Loads are boxed only when PickOnlyLoads is on; when that finds none, items
                    // are boxed instead.
                    var loadsHit = C.PickOnlyLoads ? C.LoadsInScreenRect(rect, crossing) : new List<LoadRef>();
                    if (loadsHit.Count > 0)                            // pick-only-loads mode – a selection holds one kind of item at a time
                    {
                        C.Selection.Clear();
                        if (!addBox) C.SelectedLoads.Clear();
                        foreach (var r in loadsHit) if (!C.SelectedLoads.Contains(r)) C.SelectedLoads.Add(r);
                    }
                    else
                    {
                        var hit = C.ItemsInScreenRect(rect, crossing);
                        foreach (var it in hit) C.Selection.Add(it);
                    }
                }
                C.OnSelectionChanged();
                break;
        }
        // Runs for every mode, including those the switch does not handle, such as Idle.
        _mode = Mode.Idle;
        _before = null; _copying = false; _toggleItemOffOnUp = false;
        C.Invalidate();
    }

    /// <summary>Removes the copies of a Ctrl+copy-drag: puts the model back as it was before the copy and clears the selection</summary>
    private void RemoveCopies()
    {
        // Reloads the whole model from the snapshot taken before CopyItems, which drops the
        // copies; the originals never moved.
        C.Model.LoadJson(_before!);
        C.Selection.Clear();
        _origPositions.Clear();
        _copying = false;
        C.OnModelEdited(); C.OnSelectionChanged();
    }

    public override void Deactivate()
    {
        // Called when switching tools; when the mode is Idle, Cancel is not called, so the
        // selection is kept, and load drags and boxes end without any effect.
        if (_mode is Mode.Moving or Mode.Grip) Cancel();    // a move / grip edit in progress → roll it back
        _dropTarget = null;
        _mode = Mode.Idle; C.Invalidate();
    }

    /// <summary>Esc: cancels a move / copy (copies removed) or a grip edit, and clears the selection otherwise</summary>
    public override void Cancel()
    {
        // A copy is undone by reloading the snapshot, while a plain move puts every node back from
        // _origPositions.
        if (_mode == Mode.Moving && _copying) RemoveCopies();
        else if (_mode == Mode.Moving)
        {
            foreach (var kv in _origPositions) kv.Key.Position = kv.Value;
            C.OnModelEdited();
        }
        else if (_mode == Mode.Grip && _gripCurve is not null)
        {
            _gripCurve.SetHandle(_gripIndex, _gripOrig);
            _gripCurve = null;
            C.OnModelEdited();
        }
        else if (_mode is Mode.LoadDrag or Mode.LoadPending)
        {
            _dropTarget = null;                 // nothing was moved yet – Esc just ends the drag
        }
        else if (_mode == Mode.Idle && (C.Selection.Count > 0 || C.SelectedLoads.Count > 0))
        {
            C.Selection.Clear();
            C.SelectedLoads.Clear();
            C.OnSelectionChanged();
        }
        _mode = Mode.Idle;
        C.Invalidate();
    }

    /// <summary>
    /// Draws only during a load drag (target highlight and hint) or a box; moves and grip edits
    /// show through the edited model itself.
    /// </summary>
    public override void DrawOverlay(DrawLayer d)
    {
        if (_mode == Mode.LoadDrag)
        {
            // Ctrl is read on every redraw, so the hint switches between move and copy as the key
            // changes.
            var copy = (Control.ModifierKeys & Keys.Control) != 0;
            if (_dropTarget is null)
            {
                C.DrawHint(d, "Drop on a " + LoadObjects.KindName(_downLoad!.OwnerKind) + (copy ? " (copy)" : ""), _dropPoint);
            }
            else
            {
                if (_dropTarget is Member dm)
                {
                    var pts = dm.Sample(dm is LineElement ? 1 : 32);                                // line → chord, curved → resampled
                    for (var i = 0; i + 1 < pts.Count; i++) d.TopLine(pts[i], pts[i + 1], Renderer.HoverColor, 4f);
                }
                else if (_dropTarget is Node dn)
                    d.Marker(dn.Position, MarkerShape.Ring, 16, Renderer.HoverColor, 2.5f);
                else if (_dropTarget is AreaElement da)
                {
                    var np = da.Nodes;
                    // The modulo closes the outline by joining the last node back to the first.
                    for (var i = 0; i < np.Count; i++) d.TopLine(np[i].Position, np[(i + 1) % np.Count].Position, Renderer.HoverColor, 3f);
                }
                // A single point load dropped at 7/20 of a member shows " at 0.35 L".
                var frac = DropsOnePointLoad && _dropFraction is not null ? $" at {_dropFraction.Value:0.##} L" : "";
                C.DrawHint(d, (copy ? "Copy to " : "Move to ") + LoadObjects.KindName(_downLoad!.OwnerKind) + " " + _dropTarget.Id + frac, _dropPoint);
                if (DropsOnePointLoad) d.Marker(_dropPoint, MarkerShape.FilledSquare, 8, Renderer.HoverColor, 1.5f);
            }
        }
        else if (_mode == Mode.Box)
        {
            var crossing = _curScreen.X < _downScreen.X;            // standard convention: drag right→left = crossing; left→right = window
            Tool.DrawBox(d, _downScreen, _curScreen, crossing ? Color.FromArgb(70, 210, 90) : Color.FromArgb(80, 150, 255));
        }
    }
}
