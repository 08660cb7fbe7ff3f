/*
 * Provides the three-click arc tool. ArcTool collects a start point and an end point, then takes a
 * third point, which the arc passes through, as a live cursor. CurvePlane gives a plane through
 * the chord, and the three points are mapped into that plane's 2D coordinates to find the bulge.
 * On the third click, the arc or line is added between nodes in one undo step. DrawOverlay repeats
 * the same plane and bulge calculation with the cursor, to preview the result.
 */
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>
/// A plane through a curve's chord: the given plane's normal made perpendicular to the chord
/// (the plane roll about the line). A zero-length chord gives back `work` unchanged.
/// </summary>
static class CurvePlane
{
    public static WorkPlane Through(Point3D a, Point3D b, WorkPlane work)
    {
        Point3D dir = (b - a).Normalized(Point3D.Zero);
        if (dir == Point3D.Zero) return work;
        // The chord becomes the u axis, and v is the cross product of n and the chord. If the work
        // plane's normal lies along the chord, any perpendicular is used instead.
        Point3D n = work.Normal.Perpendicular(dir).Normalized(Point3D.Zero);
        if (n == Point3D.Zero) n = dir.AnyPerpendicular();
        return new WorkPlane("curve", a, dir, Point3D.Cross(n, dir));
    }
}

/// <summary>
/// Draw → Arc — click the start point, then the end point, then any point the
/// arc passes through. The arc lies in the plane through the chord.
/// </summary>
public sealed class ArcTool : Tool
{
    Point3D? _start, _end;
    Point3D _cur;

    public ArcTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Arc";
    public override string Prompt => _start == null ? "Arc on the work plane: click the start point."
        : _end == null ? "Arc: click the end point (Shift = along the plane's u or v axis)."
        : "Arc: click a point the arc passes through. Right-click / Esc = cancel and go back to Select.";

    public override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        var world = SnapCursor(e.Location);
        // _cur is set too, so the overlay has a point to draw to before the mouse moves.
        if (_start == null) { _start = _cur = world; return; }
        if (_end == null) {
            // A second click on the start point is ignored, so the chord never has zero length.
            if (world.DistanceTo(_start.Value) > 1e-9) _end = world;
            return;
        }
        var plane = CurvePlane.Through(_start.Value, _end.Value, C.Plane);
        double bulge = ArcElement.BulgeThrough(plane.ToPlane(_start.Value), plane.ToPlane(_end.Value), plane.ToPlane(world));
        // The snapshot is taken before any node is created, so a single undo removes the nodes and
        // the element together.
        string snap = C.Undo.Snapshot();
        var n1 = C.Model.GetOrCreateConnectedNode(_start.Value);
        var n2 = C.Model.GetOrCreateConnectedNode(_end.Value);
        // When both points resolve to the same node, nothing is added, but the undo step is still
        // pushed.
        if (n1 != n2) {
            // A third point on the chord gives a bulge near 0, which is stored as a straight line.
            if (System.Math.Abs(bulge) < 1e-9) C.Model.AddLine(n1, n2);
            else C.Model.AddArc(n1, n2, bulge, plane.Normal);
        }
        C.Undo.Push(snap);
        C.OnModelEdited(false);
        _start = _end = null;
    }

    Point3D SnapCursor(Point s)
    {
        // The start point is passed as the snap reference only while the end point is being
        // picked, for Shift axis constraints; the third point snaps freely.
        return C.Snap(s, _end.HasValue ? null : _start, null).World;
    }

    public override void OnMouseMove(MouseEventArgs e) { _cur = SnapCursor(e.Location); C.Invalidate(); }

    public override void Cancel() { _start = _end = null; C.Invalidate(); }

    public override void DrawOverlay(DrawLayer d)
    {
        if (_start == null) return;
        if (_end == null) {
            d.TopLine(_start.Value, _cur, PreviewColor, 1.5f, true);
            C.DrawDimension(d, _start.Value, _cur);
        } else {
            var plane = CurvePlane.Through(_start.Value, _end.Value, C.Plane);
            double bulge = ArcElement.BulgeThrough(plane.ToPlane(_start.Value), plane.ToPlane(_end.Value), plane.ToPlane(_cur));
            d.Polyline(ArcElement.SampleArc(_start.Value, _end.Value, bulge, plane.Normal, 64), PreviewColor, 1.5f, true, true);
            double chord = _start.Value.DistanceTo(_end.Value);
            // The rise is bulge times chord; for example, a chord of 4 with a bulge of 0.25 shows
            // a rise of 1.
            C.DrawHint(d, $"rise = {DisplayUnits.Text(bulge * chord, UnitKind.Length, "0.###")}   rise/chord = {bulge:0.###}", _cur);
        }
    }
}
