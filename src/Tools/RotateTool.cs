/*
 * Two work-plane transform tools built on TransformTool: one rotates the selection about an axis
 * through a pivot, the other reflects it in a plane. Each one supplies its prompts and a preview
 * transform built from the clicked base point and the live cursor. Its Apply turns the second
 * click into a RotateStep or MirrorStep handed to Execute, and its NumericInput offers a dialog
 * route to the same step. The second argument of Execute is a copy count: 0 when the original
 * goes, 1 when Ctrl+click or the keep option keeps it. Static fields carry the last dialog choices
 * across tool instances, and clearing Base after each apply makes the tool wait for a new first
 * point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>Rotate the selection in the work plane: click the pivot, then click (or type) the angle. The angle is measured in the
    /// plane from the work-plane u axis.</summary>
    public sealed class RotateTool : TransformTool
    {
        /// <summary>
        /// Static, so the last dialog angle, axis choice and copy count survive when the tool is
        /// closed and opened again; the angle starts at 90.
        /// </summary>
        static double s_lastAngle = 90;
        static int s_lastAxis;
        static int s_lastCopies;

        public RotateTool(DrawingCanvas c) : base(c) { }
        public override string Name { get { return "Rotate"; } }
        protected override string Verb { get { return "Rotate"; } }
        protected override string BasePrompt { get { return "Rotate in the work plane: click the pivot point."; } }
        protected override string TargetPrompt
        { get { return "Rotate: click to set the angle, measured from the plane's u axis (Shift = 15° steps, Ctrl+click = keep original). Right-click / Esc = back to Select."; } }

        double Angle
        {
            get
            {
                if (Base == null)
                    return 0;
                // The cursor offset from the pivot is projected onto the plane's u and v axes, so
                // any out-of-plane part is ignored.
                Point3D d = Cur - Base.Value;
                double a = Point3D.Dot(d, C.Plane.U), b = Point3D.Dot(d, C.Plane.V);
                // A cursor on the pivot has no direction, so the angle falls back to 0, which
                // Apply treats as nothing to do.
                if (Math.Sqrt(a * a + b * b) < 1e-12)
                    return 0;
                // Atan2 gives degrees in the range -180 to 180 measured from u towards v; for
                // example a = 1 and b = 1 give 45.
                double ang = Math.Atan2(b, a) * 180.0 / Math.PI;
                if ((Control.ModifierKeys & Keys.Shift) != 0)
                    ang = Math.Round(ang / 15.0) * 15.0; // 15 deg steps
                return ang;
            }
        }

        protected override Point3D SnapCursor(System.Drawing.Point screen) { return C.Snap(screen).World; }
        protected override PointTransform3D PreviewTransform()
        { return DrawingModel.Rotation(Base.Value, C.Plane.Normal, Angle); }
        protected override void Apply(bool ctrl)
        {
            double ang = Angle;
            // A zero angle would only duplicate or leave the selection in place, so the click is
            // ignored and the pivot stays set.
            if (Math.Abs(ang) < 1e-12)
                return;
            Execute(new RotateStep(Base.Value, C.Plane.Normal, ang), ctrl ? 1 : 0);
            Base = null;
        }

        protected override NumericResult NumericInput(bool offerPick)
        {
            // Without a clicked pivot the dialog opens at the centre of the selection; p is filled
            // in by the dialog and read back afterwards.
            Point3D pivot = Base != null ? Base.Value : SelectionCentre();
            // A live angle from the pointer is preferred; otherwise the last angle typed into the
            // dialog is offered again.
            double ang = (Base != null && Math.Abs(Angle) > 1e-9) ? Angle : s_lastAngle;
            int axis = s_lastAxis;

            int copies = s_lastCopies;
            double[] p = { pivot.X, pivot.Y, pivot.Z };
            DialogResult r = RotateForm.Ask(Owner, C.Plane.Name,
                "Angle in degrees by the right-hand rule about the chosen axis through the pivot (default: centre of the selection). " +
                "With copies > 0 the original stays and copy k is rotated k × angle (polar array).", offerPick,
                ref ang, ref axis, p, ref copies);
            // Abort is the dialog's pick button: the caller goes back to clicking points instead.
            if (r == DialogResult.Abort)
                return NumericResult.Pick;
            if (r != DialogResult.OK)
                return NumericResult.Cancelled;
            // A zero angle is treated as cancelled and, because this return comes first, is not
            // stored as the last angle.
            if (Math.Abs(ang) < 1e-12)
                return NumericResult.Cancelled;

            // Axis codes: 1 is global Z, 2 is global X, 3 is global Y, and any other value uses
            // the work-plane normal.
            Point3D n = axis == 1 ? Point3D.UnitZ : (axis == 2 ? Point3D.UnitX : (axis == 3 ? Point3D.UnitY : C.Plane.Normal));
            Point3D o = new Point3D(p[0], p[1], p[2]);

            s_lastAngle = ang; s_lastAxis = axis;
            s_lastCopies = copies;
            Execute(new RotateStep(o, n, ang), copies);
            Base = null;
            return NumericResult.Applied;
        }

        protected override void DrawExtras(DrawLayer d)
        {
            WorkPlane wp = C.Plane;
            // The reference arms are 60 pixels long at the pivot's depth, so they keep the same
            // screen size when zooming.
            double len = 60 * C.Camera.WorldPerPixel(Base.Value);
            double a = Angle * Math.PI / 180;
            Color col = Color.FromArgb(160, 255, 120, 0);
            // One arm lies along u as the zero reference and the other is turned by the current
            // angle within the plane, showing the sweep between them.
            d.TopLine(Base.Value, Base.Value + wp.U * len, col, 1, true);
            d.TopLine(Base.Value, Base.Value + (wp.U * Math.Cos(a) + wp.V * Math.Sin(a)) * len, col, 1, true);
            d.Marker(Base.Value, MarkerShape.Circle, 8, Color.DarkOrange, 1.5f);
            C.DrawHint(d, string.Format("θ = {0:0.##}° about the plane normal", Angle), Cur);
        }
    }

    /// <summary>Mirror the selection across a plane, or across a line in the work plane: the original can be kept
    /// or replaced.</summary>
    public sealed class MirrorTool : TransformTool
    {
        /// <summary>
        /// Dialog memory: the last global plane choice, and keep (1) or replace (0), which starts
        /// as keep.
        /// </summary>
        static int s_plane, s_keep = 1;

        public MirrorTool(DrawingCanvas c) : base(c) { }
        public override string Name { get { return "Mirror"; } }
        protected override string Verb { get { return "Mirror"; } }
        protected override string BasePrompt { get { return "Mirror: click the first point of the mirror line (in the work plane)."; } }
        protected override string TargetPrompt
        { get { return "Mirror: click the second point of the mirror line (Shift = along u or v; Ctrl+click = keep the original). Right-click / Esc = back to Select."; } }

        Point3D LineNormal()
        {
            // The base-to-cursor offset is reduced with the plane normal, and crossing the normal
            // with it gives the in-plane direction at right angles to the mirror line, which is
            // the mirror plane's normal.
            Point3D along = (Cur - Base.Value).Perpendicular(C.Plane.Normal);
            Point3D n = Point3D.Cross(C.Plane.Normal, along);
            // Zero is the fallback when the two points coincide, and the callers test for it.
            return n.Normalized(Point3D.Zero);
        }

        protected override PointTransform3D PreviewTransform()
        {
            Point3D n = LineNormal();
            // With no usable line the preview is a zero translation, so the selection is drawn
            // unmoved.
            return n == Point3D.Zero ? DrawingModel.Translation(Point3D.Zero) : DrawingModel.Mirror(Base.Value, n);
        }
        protected override void Apply(bool ctrl)
        {
            Point3D n = LineNormal();
            if (n == Point3D.Zero)
                return; // the two mirror-line points coincide
            Execute(new MirrorStep(Base.Value, n), ctrl ? 1 : 0);
            Base = null;
        }

        protected override NumericResult NumericInput(bool offerPick)
        {
            Point3D pivot = SelectionCentre();
            int plane = s_plane;
            double offset = 0;
            bool keep = s_keep != 0;
            DialogResult r = MirrorForm.Ask(Owner, C.Plane.Name,
                "Mirrors the selection in a plane. For a global plane give its coordinate, e.g. the YZ plane at X = 6. " +
                "\"Pick Line\" lets you click two points of a mirror line in the work plane instead.", offerPick,
                ref plane, ref offset, ref keep);
            if (r == DialogResult.Retry)
                return NumericResult.Pick;
            if (r != DialogResult.OK)
                return NumericResult.Cancelled;

            Point3D pt, n;
            // Plane 0 is the YZ plane at X = offset, 1 is XZ at Y = offset, 2 is XY at Z = offset;
            // any other value mirrors in the work plane itself through its origin.
            if (plane == 0) { pt = new Point3D(offset, 0, 0); n = Point3D.UnitX; }
            else if (plane == 1) { pt = new Point3D(0, offset, 0); n = Point3D.UnitY; }
            else if (plane == 2) { pt = new Point3D(0, 0, offset); n = Point3D.UnitZ; }
            else { pt = C.Plane.Origin; n = C.Plane.Normal; }

            s_plane = plane;
            s_keep = keep ? 1 : 0;
            // Keep maps to one copy, so the original stays beside its mirror image.
            Execute(new MirrorStep(pt, n), keep ? 1 : 0);
            Base = null;
            return NumericResult.Applied;
        }

        protected override void DrawExtras(DrawLayer d)
        {
            // Only the segment between the two clicked points is drawn as the mirror line.
            d.TopLine(Base.Value, Cur, Color.FromArgb(200, 120, 220, 255), 1.5f, true);
            C.DrawHint(d, "mirror line", Cur);
        }
    }
}
