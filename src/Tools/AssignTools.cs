/*
 * Support tools for nodes. SupportTool and RemoveSupportTool plug into AssignTool's click and box
 * flow, while SupportLineTool runs its own two-click flow that supports or frees every node within
 * tolerance of a segment. All of them read the shared support choice from AssignSettings: either a
 * ribbon support type, or Other with per-direction fix flags and spring values edited in the
 * restraint dialog. SupportTool.Assign and RemoveSupportTool.MakeFree are the static per-node
 * operations the line tool reuses, so click, box and line leave nodes in the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>
    /// Assigns the current support setting to clicked or boxed nodes; Shift removes it and leaves
    /// the node free with no springs.
    /// </summary>
    public sealed class SupportTool : AssignTool
    {
        public SupportTool(DrawingCanvas c) : base(c) { }
        public override string Name => "Support";

        public override string Prompt =>
            "Support [" + Describe() + "] (change type in the ribbon list): click nodes or drag a box to assign. "
            + "Shift+click / Shift+drag = remove. "
            + "Enter = choose the directions (Other). Right-click / Esc = done.";

        protected override bool OnNodes => true;

        /// <summary>
        /// Builds the prompt text. A named type is shown as it is; for Other, the fixed directions
        /// are listed, then the free ones with a positive spring. E.g. Ux, Uy and Uz fixed with a
        /// spring only on Rz gives "Other: Ux Uy Uz, springs kRz".
        /// </summary>
        internal static string Describe()
        {
            if (AssignSettings.Support != SupportType.Custom)
                return SupportTypes.Text(AssignSettings.Support);
            string[] names = { "Ux", "Uy", "Uz", "Rx", "Ry", "Rz" };
            var fixedNames = new List<string>();
            var springNames = new List<string>();
            // A fixed direction is listed only as fixed even if it also holds a spring value,
            // matching Assign, which zeroes that spring.
            for (int i = 0; i < 6; i++)
                if (AssignSettings.CustomFix[i]) fixedNames.Add(names[i]);
                else if (AssignSettings.CustomSpring[i] > 0) springNames.Add("k" + names[i]);
            return "Other: " + (fixedNames.Count > 0 ? string.Join(" ", fixedNames) : "none fixed")
                 + (springNames.Count > 0 ? ", springs " + string.Join(" ", springNames) : "");
        }

        protected override void ApplyTo(IModelItem item) { Assign((Node)item); }

        /// <summary>Applies the current support setting (the ribbon list or the Other dialog) to a node.</summary>
        internal static void Assign(Node node)
        {
            if (AssignSettings.Support != SupportType.Custom)
            {
                SupportTypes.ApplyTo(node, AssignSettings.Support);
                return;
            }
            // Other overwrites all six directions, so no fix or spring from an earlier support is
            // kept.
            for (int i = 0; i < 6; i++)
            {
                node.Fix[i] = AssignSettings.CustomFix[i];
                // A fixed direction gets a zero spring; a spring applies only to a free direction.
                node.Spring[i] = AssignSettings.CustomFix[i] ? 0 : AssignSettings.CustomSpring[i];
            }
        }
        protected override void ClearOn(IModelItem item)
        {
            var n = (Node)item;
            SupportTypes.ApplyTo(n, SupportType.Free);
            // Springs are zeroed as well, leaving the same state as RemoveSupportTool.MakeFree.
            for (int i = 0; i < 6; i++) n.Spring[i] = 0;
        }

        /// <summary>
        /// With the Other type the restraint grid is asked for first; the property is then
        /// applied to the selection if asked.
        /// </summary>
        public override bool Configure(IWin32Window owner, bool applyToSelection)
        {
            // Cancelling the Other dialog returns false and applies nothing to the selection.
            if (AssignSettings.Support == SupportType.Custom && !ChooseRestraints(owner)) return false;
            if (applyToSelection) ApplyToSelection();
            return true;
        }

        /// <summary>
        /// Shows the restraint/spring grid in check-boxes mode, seeded with the current
        /// <see cref="AssignSettings"/> values; on OK stores them and sets the support type to Other.
        /// </summary>
        public static bool ChooseRestraints(IWin32Window owner)
        {
            using var form = new RestraintsForm();
            form.Setup(AssignSettings.CustomFix, AssignSettings.CustomSpring);
            if (form.ShowDialog(owner) != DialogResult.OK) return false;

            for (int i = 0; i < 6; i++)
            {
                AssignSettings.CustomFix[i] = form.Fix[i];
                AssignSettings.CustomSpring[i] = form.Spring[i];
            }
            // The type becomes Other even if a ribbon type was chosen before, since the dialog
            // only produces a custom restraint set.
            AssignSettings.Support = SupportType.Custom;
            return true;
        }

        /// <summary>Enter re-opens the Other grid for editing without dropping back to the ribbon type list.</summary>
        public override bool OnKey(Keys key)
        {
            if (key != Keys.Enter) return false;
            // Unlike the base Enter handling, the selection is never changed here; only
            // subscribers are told that the type is now Other.
            if (ChooseRestraints(C.FindForm()))
            {
                RaiseSupportChanged();
            }
            return true;
        }

        /// <summary>Raised when the Enter dialog has set the support type to Other.</summary>
        public static event EventHandler SupportChanged;
        /// <summary>
        /// The sender is null because the event is static.
        /// </summary>
        private static void RaiseSupportChanged() => SupportChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Support line: the first click picks the line's start, the second its end; every existing node
    /// lying on it gets the selected support. Over areas the shell-mesh nodes on the line are created
    /// first, so the support lands on the mesh. Shift+click = free the nodes on the line.
    /// </summary>
    public sealed class SupportLineTool : Tool
    {
        /// <summary>
        /// Null until the first click; the second click uses it as the line's start and resets it.
        /// </summary>
        private Geometry.Point3D? _start;
        /// <summary>
        /// Follows the snapped cursor for the preview line and its dimension.
        /// </summary>
        private Geometry.Point3D _cur;

        public SupportLineTool(DrawingCanvas c) : base(c) { }
        public override string Name => "Support line";

        public override string Prompt => _start.HasValue
            ? "Click the second point: every node on the line gets the support (the stud ends "
              + "of walls included). Shift+click = free them. Right-click / Esc = done."
            : "Support line [" + SupportTool.Describe() + "] (change type in the ribbon list): "
              + "click the first point of the line, e.g. a corner of a wall's base.";

        public override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            // The start is passed as the reference for snapping, so the second point can snap
            // relative to the first.
            Geometry.Point3D p = C.Snap(e.Location, _start).World;
            if (!_start.HasValue) { _start = p; _cur = p; C.Invalidate(); return; }
            // A second click on the first point is ignored and the start is kept, so the user can
            // click elsewhere.
            if (p.DistanceTo(_start.Value) < 1e-9) return;
            var from = _start.Value;
            // Cleared before the edit so the next click begins a new line.
            _start = null; C.Invalidate();

            bool remove = (Control.ModifierKeys & Keys.Shift) != 0;
            string snap = C.Undo.Snapshot();
            // Mesh nodes are created only when assigning; freeing works on the nodes that already
            // exist.
            if (!remove) MakeMeshNodes(from, p);
            List<Node> nodes = NodesOn(from, p);
            // With no node on the line an undo step is still pushed, but OnModelEdited is not
            // called.
            if (nodes.Count == 0) { C.Undo.Push(snap); return; }
            foreach (Node n in nodes)
            {
                if (remove) RemoveSupportTool.MakeFree(n); else SupportTool.Assign(n);
            }
            C.Undo.Push(snap); C.OnModelEdited();
        }

        /// <summary>
        /// Creates a node at every shell-mesh position lying on the line, so a support over an area
        /// lands on its mesh.
        /// </summary>
        private void MakeMeshNodes(Geometry.Point3D a, Geometry.Point3D b)
        {
            if (C.Model.Areas().Count == 0) return;
            // The tolerance never drops below 1e-6, even if the model's tolerance is smaller or
            // zero.
            double tol = Math.Max(1e-6, C.Model.GeometryTolerance);
            // The mesh is rebuilt from the whole model on each call; only indices in Owner are
            // considered, and those in Orphans are skipped.
            ShellMesh mesh = ShellMesher.Build(C.Model);
            foreach (int idx in mesh.Owner.Keys)
            {
                if (mesh.Orphans.Contains(idx)) continue;
                Geometry.Point3D p = mesh.Positions[idx];
                // Uses the distance to the segment, not to the infinite line, so positions beyond
                // either end are left out.
                if (GeoMath3.DistanceToSegment(p, a, b) <= tol) C.Model.GetOrCreateNode(p, tol);
            }
        }

        /// <summary>Existing nodes lying on the line (within tolerance).</summary>
        private List<Node> NodesOn(Geometry.Point3D a, Geometry.Point3D b)
        {
            double tol = Math.Max(1e-6, C.Model.GeometryTolerance);
            var list = new List<Node>();
            // Scans every node with the same tolerance as MakeMeshNodes, so nodes just created
            // there are found.
            foreach (Node n in C.Model.Nodes)
                if (GeoMath3.DistanceToSegment(n.Position, a, b) <= tol) list.Add(n);
            return list;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            _cur = C.Snap(e.Location, _start).World;
            if (_start.HasValue) C.Invalidate();
        }

        public override void Cancel() { _start = null; C.Invalidate(); }

        public override void DrawOverlay(DrawLayer d)
        {
            if (!_start.HasValue) return;
            // The dashed preview and its dimension are drawn only once the first point is set.
            d.TopLine(_start.Value, _cur, PreviewColor, 2f, dashed: true);
            C.DrawDimension(d, _start.Value, _cur);
        }

        /// <summary>The ribbon type list decides; Other opens the restraint/spring grid (shared dialog).</summary>
        public override bool Configure(IWin32Window owner, bool applyToSelection)
            => AssignSettings.Support != SupportType.Custom || SupportTool.ChooseRestraints(owner);
    }

    /// <summary>
    /// Frees nodes: their restraints and springs are removed, by click or box.
    /// </summary>
    public sealed class RemoveSupportTool : AssignTool
    {
        public RemoveSupportTool(DrawingCanvas c) : base(c) { }
        public override string Name => "Remove support";
        public override string Prompt =>
            "Remove support: click nodes or drag a box – they become free (restraints and springs removed). "
            + "Right-click / Esc = done.";

        protected override bool OnNodes => true;

        /// <summary>
        /// Shared by click, box and the Shift-click of the line tool, so all of them leave the node
        /// free with zero springs.
        /// </summary>
        internal static void MakeFree(Node n)
        {
            SupportTypes.ApplyTo(n, SupportType.Free);
            for (int i = 0; i < 6; i++) n.Spring[i] = 0;
        }
        protected override void ApplyTo(IModelItem item) { MakeFree((Node)item); }
        /// <summary>
        /// Shift-removal does the same as assigning with this tool: both free the node.
        /// </summary>
        protected override void ClearOn(IModelItem item) { MakeFree((Node)item); }

        /// <summary>No values to ask for – frees the selection if asked.</summary>
        public override bool Configure(IWin32Window owner, bool applyToSelection)
        {
            // There is nothing to ask for, so without applyToSelection the call only reports
            // success.
            if (applyToSelection) ApplyToSelection();
            return true;
        }
    }
}
