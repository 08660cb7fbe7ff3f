/*
 * Provides four interactive drawing tools and a store of assignment defaults. Each tool collects
 * clicks from the canvas, snaps them to world points and draws a live preview. Only on finish does
 * it change the model, inside one undo step: an undo snapshot is taken, nodes are resolved or
 * created, the element is added, and the snapshot is pushed. Area and opening creation check the
 * new geometry and reload the snapshot on failure. The load tool drops captured loads onto
 * whatever node, member or area of the matching kind lies under the cursor.
 */
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Tools;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>Spline tool: a curve through clicked points. It lies in a plane through its first and last point that follows the work plane; its end points become nodes, two points make a straight line.</summary>
public sealed class SplineTool : Tool
{
    /// <summary>
    /// Clicked points in click order; the first and last become the end nodes and the rest are
    /// interior points of the curve.
    /// </summary>
    private readonly List<Point3D> _pts = [];
    private Point3D _cur;

    public SplineTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Spline";

    public override string Prompt => _pts.Count == 0
        ? "Spline on the work plane: click the start point."
        : "Spline: click points the curve passes through (Shift = along u or v). Enter / double-click = finish (last point is the end node); right-click = finish and go back to Select. Backspace = remove last point.";

    public override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        var p = SnapCursor(e.Location);
        // A click on the same point as the last one adds nothing, so the first click of a
        // double-click adds a point and the second one only finishes.
        if (_pts.Count > 0 && _pts[^1].DistanceTo(p) < 1e-9) return;
        _pts.Add(p);
        C.Invalidate();
    }

    public override void OnDoubleClick(MouseEventArgs e) => Finish();

    /// <summary>
    /// The last clicked point, or null before the first click, is handed to Snap as the reference
    /// for the new point.
    /// </summary>
    private Point3D SnapCursor(Point s) => C.Snap(s, _pts.Count > 0 ? _pts[^1] : null).World;

    public override void OnMouseMove(MouseEventArgs e) { _cur = SnapCursor(e.Location); C.Invalidate(); }

    public override bool OnKey(Keys key)
    {
        if (key == Keys.Enter) { Finish(); return true; }
        if (key == Keys.Back && _pts.Count > 0) { _pts.RemoveAt(_pts.Count - 1); C.Invalidate(); return true; }
        return false;
    }

    private void Finish()
    {
        var pts = new List<Point3D>();
        // Consecutive points closer than 1e-9 are merged, so A, A, B becomes A, B.
        for (int i = 0; i < _pts.Count; i++) if (i == 0 || _pts[i].DistanceTo(_pts[i - 1]) > 1e-9) pts.Add(_pts[i]);
        // The tool is reset before any check, so a refused curve also starts over with no points.
        _pts.Clear(); C.Invalidate();
        // Nothing is built from fewer than two distinct points, or when the curve would end where
        // it starts.
        if (pts.Count < 2 || pts[0].DistanceTo(pts[^1]) < 1e-9) return;
        var before = C.Undo.Snapshot();
        var a = C.Model.GetOrCreateConnectedNode(pts[0]);
        var b = C.Model.GetOrCreateConnectedNode(pts[^1]);
        // If both ends resolve to one node, no member is added.
        if (!ReferenceEquals(a, b))
        {
            // Two points give a straight line; with more, the interior points and the normal of
            // the plane through the end points and the work plane define the spline.
            if (pts.Count == 2) C.Model.AddLine(a, b);
            else C.Model.AddSpline(a, b, pts.GetRange(1, pts.Count - 2), CurvePlane.Through(pts[0], pts[^1], C.Plane).Normal);
        }
        C.Undo.Push(before);
        C.OnModelEdited(false);
    }

    public override void Cancel() { _pts.Clear(); C.Invalidate(); }

    public override void EndByRightClick() => Finish();

    public override void DrawOverlay(DrawLayer d)
    {
        if (_pts.Count == 0) return;
        var pts = new List<Point3D>(_pts);
        // The cursor is previewed as a trailing point unless it sits on the last clicked point.
        if (pts[^1].DistanceTo(_cur) > 1e-9) pts.Add(_cur);
        if (pts.Count >= 2)
        {
            // The preview is the same curve the model will get, drawn through the points.
            var plane = CurvePlane.Through(pts[0], pts[^1], C.Plane);
            var flat = new List<PointD>();
            foreach (var p in pts) flat.Add(plane.ToPlane(p));
            var curve = new List<Point3D>();
            // The sample count grows with the points but never falls below 32: 2 points give
            // max(32, 48) = 48 samples.
            foreach (var p in SplineElement.SampleThrough(flat, Math.Max(32, pts.Count * 24))) curve.Add(plane.ToWorld(p));
            d.Polyline(curve, PreviewColor, 1.5f, true, true);
        }
        foreach (var p in _pts) d.Marker(p, MarkerShape.Square, 7, Color.DarkOrange, 1.5f);
        C.DrawDimension(d, _pts[^1], _cur);
    }
}

/// <summary>
/// Draws shell areas or openings from clicked corners. Quick mode finishes by itself on the fourth
/// corner or with Enter on three. Polygon and Opening modes close on Enter, a right-click or a
/// click on the first corner.
/// </summary>
public sealed class AreaTool : Tool
{
    private readonly AreaToolMode _mode;
    private readonly List<Point3D> _pts = [];
    private Point3D _cur;
    /// <summary>
    /// The reason the last click or finish was refused; it is shown in the prompt and cleared by
    /// the next accepted corner.
    /// </summary>
    private string? _problem;

    /// <summary>The shell section a new area is built with: its thickness, material and behaviour all follow it.</summary>
    public static int ShellSectionId { get; set; }

    /// <summary>The section for the next area: the one chosen last, else the first in the list.</summary>
    private ShellSection? NewAreaSection()
    {
        // An id of zero or less means no choice yet; an id that no longer resolves also falls back
        // to the first section.
        var s = ShellSectionId > 0 ? C.Model.GetShellSection(ShellSectionId) : null;
        if (s is null && C.Model.ShellSections.Count > 0) s = C.Model.ShellSections[0];
        return s;
    }

    public AreaTool(DrawingCanvas c, AreaToolMode mode = AreaToolMode.Quick) : base(c) => _mode = mode;

    public override string Name => _mode == AreaToolMode.Opening ? "Opening" : _mode == AreaToolMode.Polygon ? "Polygon area" : "Area";

    public override string Prompt
    {
        get
        {
            var why = _problem is null ? "" : "  (" + _problem + ")";
            if (_mode == AreaToolMode.Opening)
                return _pts.Count == 0 ? "Opening: click its first corner inside a shell area (the work plane must be the plane of the area)." + why
                    : _pts.Count < 3 ? "Opening: click the next corner, going around the opening." + why
                    : "Opening: next corner – Enter, right-click or a click on the first corner closes it. Backspace = remove the last corner." + why;
            return _pts.Count == 0
                ? (NewAreaSection() is { } s ? Name + " [" + s.Name + "]: click the first corner (work plane, or any node). Enter = shell section." + why : Name + ": " + NoSection)
                : _pts.Count < 3 ? "Area: click the next corner, going around the area." + why
                : _mode == AreaToolMode.Polygon
                    ? "Polygon area: next corner – Enter, right-click or a click on the first corner closes it. Backspace = remove the last corner." + why
                    : "Area: click the fourth corner – or press Enter / right-click for a triangle. Backspace = remove the last corner." + why;
        }
    }

    private const string NoSection = "There is no shell section: add one in Properties → Shell Sections, or press Enter and choose New Section.";

    /// <summary>
    /// Returns false only when the section dialog is cancelled; in Opening mode it only shows
    /// guidance and has nothing to choose.
    /// </summary>
    public override bool Configure(IWin32Window owner, bool applyToSelection)
    {
        if (_mode == AreaToolMode.Opening)
        {
            if (applyToSelection) return true;
            MessageBox.Show(owner, "Click the corners of the opening inside a shell area, going around it; Enter, a right-click or a click on the first corner closes it.\n\n"
                + "The opening must lie in the plane of the area and clear of its outline and of other openings. It is an object of its own: select it to move, copy or delete it. The mesh of the area leaves it out, and beams along its edges follow the mesh.", "Opening",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }
        var types = C.Model.ShellSections;
        var mats = C.Model.Materials;
        // One slot more than there are sections holds "New Section"; current starts there and only
        // stays there when no section exists.
        var typeNames = new string[types.Count + 1];
        int current = types.Count;
        var area = ShellSectionId > 0 ? C.Model.GetShellSection(ShellSectionId) : null;
        if (area is null && types.Count > 0) area = types[0];
        for (int i = 0; i < types.Count; i++)
        {
            var m = C.Model.GetMaterial(types[i].MaterialId);
            typeNames[i] = $"{types[i].Id}: {types[i].Name} ({DisplayUnits.Text(types[i].Thickness, UnitKind.Length, "0.###")}{(m is null ? "" : ", " + m.Name)})";
            if (ReferenceEquals(types[i], area)) current = i;
        }
        typeNames[types.Count] = "New Section";
        var matNames = new string[mats.Count];
        // The material index preselected in the dialog stays 0 when the default area material is
        // not in the list.
        int concrete = 0, defaultMat = C.Model.DefaultAreaMaterialId();
        for (int i = 0; i < mats.Count; i++)
        {
            matNames[i] = $"{mats[i].Id}: {mats[i].Name}";
            if (mats[i].Id == defaultMat) concrete = i;
        }

        using var dialog = ShellAreaForm.For(typeNames, matNames);
        // The dialog starts with the current section index, its thickness (0.2 when there is none)
        // and the default material index.
        var values = dialog.Ask(owner, (_mode == AreaToolMode.Polygon
            ? "Click the corners, going around the area; Enter, a right-click or a click on the first corner closes it."
            : "Click 3 or 4 corners, going around the area (4 clicks, or 3 clicks and Enter). For more corners use Polygon area.")
            + " Every area has a shell section, which gives it its thickness, material and behaviour (Analysis → Shell sections). The area stays one object: the analysis meshes it internally and beams along its edges follow that mesh. Corners snap to nodes anywhere; other points lie on the work plane.",
            [current, area?.Thickness ?? 0.2, concrete]);
        if (values is null) return false;
        int choice = (int)values[0];
        // Choosing an existing section only records its id; the model is not changed.
        if (choice >= 0 && choice < types.Count) { ShellSectionId = types[choice].Id; return true; }

        // "New Section" with the material and thickness in the dialog: new areas take that section. A matching
        // section may already exist; then nothing is added and there is nothing to undo.
        int mat = (int)values[2];
        // A material index outside the list falls back to the default area material.
        int matId = mat >= 0 && mat < mats.Count ? mats[mat].Id : defaultMat;
        var before = C.Undo.Snapshot();
        int beforeCount = C.Model.ShellSections.Count;
        // A thickness of zero or less in the dialog becomes 0.2.
        ShellSectionId = C.Model.ShellSectionFor(values[1] > 0 ? values[1] : 0.2, matId, ShellKind.Shell).Id;
        if (C.Model.ShellSections.Count > beforeCount) { C.Undo.Push(before); C.OnModelEdited(false); }
        return true;
    }

    public override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        var p = C.Snap(e.Location, _pts.Count > 0 ? _pts[^1] : null).World;
        // Quick mode is left out, so a click on the first corner there is dropped as a repeated
        // corner by the loop below.
        if (_mode != AreaToolMode.Quick && _pts.Count >= 3 && _pts[0].DistanceTo(p) < 1e-9)   // clicking the first corner again closes a polygon area or an opening
        {
            Finish();
            C.Invalidate();
            return;
        }
        // A corner already clicked is a missed click (or a double-click); skip it.
        foreach (var existing in _pts) if (existing.DistanceTo(p) < 1e-9) return;
        // An area needs a shell section before its first corner is accepted; an opening does not.
        if (_mode != AreaToolMode.Opening && _pts.Count == 0 && NewAreaSection() is null)
        {
            _problem = NoSection;
            C.Invalidate();
            return;
        }
        _problem = null;
        _pts.Add(p);
        if (_mode == AreaToolMode.Quick && _pts.Count == 4) Finish();
        C.Invalidate();
    }

    /// <summary>
    /// In Quick mode only three corners can finish, because the fourth finishes at once; the other
    /// modes accept three or more.
    /// </summary>
    private bool CanFinish => _mode == AreaToolMode.Quick ? _pts.Count == 3 : _pts.Count >= 3;

    public override void OnDoubleClick(MouseEventArgs e) { if (CanFinish) Finish(); }

    public override void OnMouseMove(MouseEventArgs e) { _cur = C.Snap(e.Location, _pts.Count > 0 ? _pts[^1] : null).World; C.Invalidate(); }

    public override bool OnKey(Keys key)
    {
        if (key == Keys.Enter)
        {
            // With no corners, Enter opens the section dialog instead of finishing.
            if (CanFinish) Finish();
            else if (_pts.Count == 0) Configure(C.FindForm(), false);
            return true;
        }
        if (key == Keys.Back && _pts.Count > 0) { _pts.RemoveAt(_pts.Count - 1); C.Invalidate(); return true; }
        return false;
    }

    private void Finish()
    {
        // The corners are copied and the tool reset first, so a refused shape also starts fresh.
        var corners = new List<Point3D>(_pts);
        _pts.Clear();
        if (corners.Count < 3) return;
        var before = C.Undo.Snapshot();
        var nodes = new List<Node>();
        foreach (var c in corners)
        {
            var n = C.Model.GetOrCreateConnectedNode(c);
            // Corners that resolve to the same node are kept once, so four clicks onto three nodes
            // make a triangle.
            if (!nodes.Contains(n)) nodes.Add(n);
        }
        // Restoring the snapshot removes nodes created for the rejected corners.
        if (nodes.Count < 3) { Restore(before); _problem = "the corners must be different points"; return; }
        if (_mode == AreaToolMode.Opening)
        {
            var hole = C.Model.AddOpening(nodes);
            string? bad = hole.GeometryError;
            if (bad is null)
            {
                var host = new List<OpeningElement>();
                C.Model.OpeningsByArea(host);
                // An opening that OpeningsByArea puts in the list is refused with the message that
                // it must lie inside one shell area.
                if (host.Contains(hole)) bad = "an opening must lie inside one shell area, in its plane";
            }
            // The mesh cuts it out, and must accept the new hole together with the existing ones.
            if (bad is null)
                try { SOLLAVIK.Frame3D.Analysis.ShellMesher.Build(C.Model); }
                catch (SOLLAVIK.Frame3D.Analysis.AnalysisException err) { if (err.Message.Contains("pening")) bad = err.Message; }
            // Only mesher errors whose message contains that text refuse the opening; on refusal
            // the snapshot is reloaded, which also removes the opening.
            if (bad is not null) { Restore(before); _problem = "not created: " + bad; return; }
        }
        else
        {
            // The geometry is checked before the section is assigned, and either failure rolls the
            // whole creation back.
            var area = C.Model.AddArea(nodes);
            if (area.GeometryError is { } bad) { Restore(before); _problem = "not created: " + bad; return; }
            // The area takes its section's behaviour: its thickness, material and membrane/plate/shell kind.
            if (NewAreaSection() is not { } section) { Restore(before); _problem = "not created: " + NoSection; return; }
            area.ShellSectionId = section.Id;
            area.Thickness = section.Thickness;
            area.MaterialId = section.MaterialId;
            area.Kind = section.Kind;
        }
        // One undo step covers the new nodes and the element together.
        C.Undo.Push(before);
        C.OnModelEdited(false);
    }

    /// <summary>
    /// Reloads the model from the snapshot JSON; the selection is cleared because its items may no
    /// longer exist.
    /// </summary>
    private void Restore(string before)
    {
        C.Model.LoadJson(before);
        C.Selection.Clear();
        C.OnModelEdited(false);
        C.OnSelectionChanged();
    }

    public override void Cancel() { _pts.Clear(); C.Invalidate(); }

    /// <summary>
    /// A right-click with too few corners, or with four in Quick mode, discards the shape.
    /// </summary>
    public override void EndByRightClick() { if (CanFinish) Finish(); else Cancel(); }

    public override void DrawOverlay(DrawLayer d)
    {
        if (_pts.Count == 0) return;
        var pts = new List<Point3D>(_pts);
        pts.Add(_cur);
        // The loop closes back to the first point, so two corners plus the cursor draw a triangle
        // outline.
        for (int i = 0; i < pts.Count; i++) d.TopLine(pts[i], pts[(i + 1) % pts.Count], PreviewColor, 1.5f, true);
        if (pts.Count is >= 3 and <= 4 && _mode != AreaToolMode.Opening)   // a shaded preview of the area; an opening's is just its outline
        {
            var fill = Color.FromArgb(40, PreviewColor);
            d.Triangle(pts[0], pts[1], pts[2], fill);
            // A four-corner preview is shaded as two triangles split along the diagonal from
            // corner 0 to corner 2.
            if (pts.Count == 4) d.Triangle(pts[0], pts[2], pts[3], fill);
        }
        foreach (var p in _pts) d.Marker(p, MarkerShape.Square, 7, Color.DarkOrange, 1.5f);
        C.DrawDimension(d, _pts[^1], _cur);
    }
}

/// <summary>Places loads on another node, member or area: Move transfers the selected loads there and ends the tool; Copy stays in the
/// tool so the loads can be placed several times. The drop follows what is under the cursor — a node for nodal loads, a member
/// for member loads, an area for surface loads; each copy pastes the whole clipboard.</summary>
public sealed class LoadPlaceTool : Tool
{
    private readonly List<LoadRef> _refs;
    private readonly LoadClipboard _clip;
    private readonly bool _move;
    private readonly LoadOwnerKind _kind;
    private IModelItem? _target;     // what the next click would drop onto
    private Point3D _targetPoint;    // the drop point: the node, else where the member or area was hit
    private int _placed;             // drops made (copy mode), for the prompt

    public LoadPlaceTool(DrawingCanvas c, List<LoadRef> refs, LoadOwnerKind kind, bool move) : base(c)
    {
        // The tool keeps its own list of the selected loads, which a move transfers.
        _refs = new List<LoadRef>(refs);
        // The loads are captured once when the tool starts; every copy pastes from this capture.
        _clip = LoadObjects.Capture(refs);
        _kind = kind;
        _move = move;
    }

    public LoadPlaceTool(DrawingCanvas c, LoadClipboard clip) : base(c)
    {
        _refs = new List<LoadRef>();          // not tied to selected loads: everything on the clipboard is placed
        _clip = clip;
        // Starting from a clipboard, the drop target follows the clipboard's first load kind, and
        // the tool only copies.
        _kind = clip.FirstKind;
        _move = false;
    }

    public override string Name => _move ? "Move load" : "Copy load";

    public override string Prompt
    {
        get
        {
            string what = _clip.Count == 1 ? "the load" : $"the {_clip.Count} loads";
            return _move
                ? $"Click the {LoadObjects.KindName(_kind, false)} to move {what} to (in the active load case). Esc cancels."
                : $"Click {LoadObjects.KindName(_kind, true)} to copy {what} to – every click places a copy" + (_placed > 0 ? $" ({_placed} placed)" : "") + ". Esc or right-click: done.";
        }
    }

    /// <summary>The object a drop here would land on, for the matching load kind, and the drop point on it.</summary>
    private IModelItem? TargetAt(Point screen, out Point3D at)
    {
        // With nothing under the cursor, the drop point stays at Zero and null is returned.
        at = Point3D.Zero;
        switch (_kind)
        {
            case LoadOwnerKind.Node:
                var node = C.NodeAt(screen);
                if (node is not null) at = node.Position;
                return node;
            case LoadOwnerKind.Member:
                var hit = C.MemberAt(screen);
                if (hit is null) return null;
                at = hit.Point;
                return hit.Member;
            default:
                var area = C.AreaAt(screen);
                // For areas the drop point is the work-plane point under the cursor.
                if (area is not null) at = C.PlanePoint(screen);
                return area;
        }
    }

    public override void OnMouseMove(MouseEventArgs e)
    {
        // A hovered load is cleared so only the drop hint is drawn while placing.
        C.HoverLoad = null;
        _target = TargetAt(e.Location, out _targetPoint);
        C.Invalidate();
    }

    public override void OnMouseUp(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        // The target is looked up again at release, not taken from the last mouse move.
        var target = TargetAt(e.Location, out _);
        if (target is null) return;             // nothing placeable there; stay in the tool
        if (_move)
        {
            LoadCommands.Transfer(C, _refs, target, null, true);
            // A move places the loads once and then leaves the tool.
            C.RequestExitTool();
        }
        else
        {
            // The count shown in the prompt only goes up when Paste reports at least one load
            // placed.
            if (LoadCommands.Paste(C, _clip, target) > 0) _placed++;   // each click places a copy
            C.RaiseStatusChanged();
        }
    }

    public override void DrawOverlay(DrawLayer d)
    {
        // The hint appears only while the cursor is over a valid target.
        if (_target is null) return;
        C.DrawHint(d, (_move ? "Move to " : "Copy to ") + LoadObjects.KindName(_kind, false) + " " + _target.Id, _targetPoint);
    }
}

/// <summary>Support and load settings the assignment pickers keep between uses.</summary>
public static class AssignSettings
{
    public static SupportType Support { get; set; } = SupportType.Fixed;
    /// <summary>
    /// Each array holds six entries and is edited in place; by default the first three entries are
    /// fixed.
    /// </summary>
    public static bool[] CustomFix { get; } = { true, true, true, false, false, false };
    public static double[] CustomSpring { get; } = new double[6];
    /// <summary>
    /// The default nodal load is -10 in the third entry, with zeros elsewhere.
    /// </summary>
    public static double[] Nodal { get; } = { 0, 0, -10, 0, 0, 0 };
    public static bool AddNodalLoads { get; set; }
    public static Point3D W1 { get; set; } = new Point3D(0, 0, -5);
    public static Point3D W2 { get; set; } = new Point3D(0, 0, -5);
    /// <summary>
    /// Load positions are relative by default, with start and end both 0.
    /// </summary>
    public static bool LoadRelative { get; set; } = true;
    public static double LoadStart { get; set; }
    public static double LoadEnd { get; set; }
    public static bool AddMemberLoads { get; set; }
    public static LoadAxes MemberLoadAxes { get; set; }
}

/// <summary>What AreaTool draws: a 3- or 4-corner area, a polygon area, or an opening in an area.</summary>
public enum AreaToolMode
{
    Quick,
    Polygon,
    Opening,
}
