/*
 * Builds a chain of line elements from successive left clicks: the first click stores a start
 * point, and each further click creates a member from the stored point to the snapped point, which
 * then becomes the next start. Cancel only forgets the start, so the chain ends without removing
 * anything already placed.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using SOLLAVIK.Frame3D.UI;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>Click two points (on the work plane, or onto an existing node / member) to create a line element.</summary>
public sealed class LineTool : Tool
{
    private Geometry.Point3D? _start;
    private Geometry.Point3D _cur;

    public LineTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Line";

    public override string Prompt => _start is null
        ? "Click the start point of the line element (on the work plane, or snap to a node / member anywhere)."
        : "Click the end point (Shift = along the plane's u or v axis). Keeps chaining – right-click or Esc = done (back to Select).";

    public override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        var snap = C.Snap(e.Location, orthoFrom: _start);
        var p = snap.World;
        if (_start is null) { _start = p; _cur = p; return; }
        // A click within 1e-9 of the start is ignored, and the chain keeps its start.
        if (p.DistanceTo(_start.Value) < 1e-9) return;              // zero-length line
        var before = C.Undo.Snapshot();
        var a = C.Model.GetOrCreateConnectedNode(_start.Value);
        var b = C.Model.GetOrCreateConnectedNode(p);            // a snap onto an existing node reuses it (no zero-length member)
        // When both points resolve to the same node, no member is added, but the undo entry is
        // still pushed.
        if (!ReferenceEquals(a, b)) C.Model.AddLine(a, b);
        C.Undo.Push(before);
        C.OnModelEdited();
        _start = p;                                                     // chain
    }

    public override void OnMouseMove(MouseEventArgs e)
    {
        // The preview end uses the same snap call as the click, so the drawn line ends where the
        // click would place the point.
        _cur = C.Snap(e.Location, orthoFrom: _start).World;
        C.Invalidate();
    }

    public override void Cancel()
    {
        _start = null;
        C.Invalidate();
    }

    public override void DrawOverlay(DrawLayer d)
    {
        if (_start is null) return;
        d.TopLine(_start.Value, _cur, Tool.PreviewColor, 1.5f, true);
        C.DrawDimension(d, _start.Value, _cur);
    }
}
