/*
 * Shared base for the click-and-box assignment tools. Mouse down records the press point and
 * whether Shift is held, and mouse move tracks the cursor and repaints during a press. Mouse up
 * tells a click from a box by a 3-pixel threshold, gathers the accepted items and hands them to
 * Commit. Commit wraps every per-item ApplyTo or ClearOn of the concrete tool between one undo
 * snapshot and one push, so a whole box is a single undo step. The load-case helpers build dialog
 * lists from the model's cases and switch the active case that later assignments use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>
    /// Common click/drag assignment behaviour: plain click (or plain drag) assigns, Shift+click /
    /// Shift+drag removes. A box operation works like a box selection – toward the right it takes
    /// only the items fully inside, toward the left every item it touches. The accepted kind is
    /// decided by the concrete tool (nodes, members or areas).
    /// </summary>
    public abstract class AssignTool : Tool
    {
        /// <summary>
        /// _down is where the left button went down and _cur the latest cursor position, both in
        /// screen pixels; together they give the drawn box and the drag test.
        /// </summary>
        private System.Drawing.Point _down, _cur;
        /// <summary>
        /// Captured at mouse down, so pressing or releasing Shift during the drag does not change
        /// whether the operation removes.
        /// </summary>
        private bool _remove;
        /// <summary>
        /// None means no press is in progress; OnMouseMove, OnMouseUp and DrawOverlay all test it,
        /// and Cancel resets it to drop a half-done drag.
        /// </summary>
        private MouseButtons _button = MouseButtons.None;

        protected AssignTool(DrawingCanvas c) : base(c) { }

        /// <summary>True if the tool assigns to nodes, false if to members.</summary>
        protected abstract bool OnNodes { get; }

        /// <summary>True if the tool assigns to area elements.</summary>
        protected virtual bool OnAreas => false;

        /// <summary>
        /// Areas take precedence over OnNodes: an area tool accepts only AreaElement whatever
        /// OnNodes returns; otherwise the tool accepts only nodes or only members.
        /// </summary>
        protected bool Accepts(IModelItem item) =>
            OnAreas ? item is AreaElement : OnNodes ? item is Node : item is Member;

        /// <summary>
        /// Called once per item inside Commit's undo bracket, and only with items that Accepts
        /// returned true for, so implementations cast directly.
        /// </summary>
        protected abstract void ApplyTo(IModelItem item);
        protected abstract void ClearOn(IModelItem item);

        /// <summary>True when the last operation was a box drag or applied to the whole selection.</summary>
        protected bool IsBoxOperation { get; private set; }

        /// <summary>Where the click happened, or null for a box operation.</summary>
        protected System.Drawing.Point? ClickScreen { get; private set; }

        /// <summary>
        /// More than 3 pixels on either axis counts as a drag; e.g. down at (100,100) and up at
        /// (103,102) is a click, up at (104,100) a box.
        /// </summary>
        private bool Dragged => Math.Abs(_cur.X - _down.X) > 3 || Math.Abs(_cur.Y - _down.Y) > 3;

        public override void OnMouseDown(MouseEventArgs e)
        {
            // Other buttons leave _button at None, so their mouse up is ignored.
            if (e.Button != MouseButtons.Left) return;
            _down = _cur = e.Location;
            _button = e.Button;
            _remove = (Control.ModifierKeys & Keys.Shift) != 0;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            _cur = e.Location;
            // Repaints only during a press so the box overlay follows the cursor; plain hovering
            // causes no redraw.
            if (_button != MouseButtons.None) C.Invalidate();
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            // Ignores a release of a different button, or one with no accepted press before it,
            // e.g. after Cancel.
            if (e.Button != _button || _button == MouseButtons.None) return;
            IsBoxOperation = Dragged;
            ClickScreen = Dragged ? (System.Drawing.Point?)null : e.Location;
            List<IModelItem> accepted;
            // The flag passed is true when the release is left of the press, the leftward case
            // that the class summary describes as taking every touched item.
            if (Dragged) accepted = AcceptedOf(C.ItemsInScreenRect(RectOf(_down, e.Location), e.X < _down.X));
            else
            {
                IModelItem hit;
                if (OnAreas) hit = C.AreaAt(e.Location);
                else if (OnNodes) hit = C.NodeAt(e.Location, null);
                else hit = C.MemberAt(e.Location, null)?.Member;
                accepted = new List<IModelItem>();
                if (hit != null) accepted.Add(hit);
            }
            bool remove = _remove;
            // Cleared before Commit so the repaint that follows no longer draws the box.
            _button = MouseButtons.None;
            Commit(accepted, remove);
            C.Invalidate();
        }

        /// <summary>
        /// Applies (or removes) the tool's property on every given item and pushes one undo step.
        /// Load assignment also shows the loads briefly so they are seen at once.
        /// </summary>
        protected void Commit(List<IModelItem> items, bool remove)
        {
            // An empty pick, a click on nothing or an empty box, records no undo step and raises
            // no change notifications.
            if (items.Count == 0) return;
            // The snapshot is taken before any item changes and pushed after all of them, making
            // the whole batch one undo step.
            string snap = C.Undo.Snapshot();
            foreach (IModelItem item in items)
                if (remove) ClearOn(item); else ApplyTo(item);
            C.Undo.Push(snap);
            C.OnModelEdited();
            C.OnSelectionChanged();
            // Only the load tools show their loads briefly, and only when assigning, not when
            // removing.
            if (!remove && (this is PointLoadTool || this is DistributedLoadTool || this is MemberPointLoadTool || this is AreaLoadTool))
                C.ShowLoadsBriefly(5000);
        }

        /// <summary>Applies the tool's current property to the whole selection at once (no picking).</summary>
        protected void ApplyToSelection()
        {
            // Marked as a box operation with no click point, so tools that use the click position
            // treat the selection like a box.
            IsBoxOperation = true;
            ClickScreen = null;
            // Items of the selection this tool does not accept are filtered out; if none remain,
            // Commit does nothing.
            Commit(AcceptedOf(C.Selection), false);
        }

        /// <summary>The subset of the given items this tool can assign on.</summary>
        protected List<IModelItem> AcceptedOf(IEnumerable<IModelItem> items)
        {
            var accepted = new List<IModelItem>();
            foreach (IModelItem it in items) if (Accepts(it)) accepted.Add(it);
            return accepted;
        }

        /// <summary>Lists every load case in the model by name and type, with the shown one selected.</summary>
        protected InputField LoadCaseField()
        {
            List<LoadCase> cases = C.Model.LoadCases;
            var items = new string[cases.Count];
            // Stays at the first entry when no case matches the active id.
            int active = 0;
            for (int i = 0; i < cases.Count; i++)
            {
                items[i] = $"{cases[i].Name} – {cases[i].Type}";
                if (cases[i].Id == C.Model.ActiveLoadCaseId) active = i;
            }
            return new InputField("Load case", items, active);
        }

        /// <summary>The load-case list of a properties form, with the shown one selected.</summary>
        protected LoadForm.Spec NewSpec(string title, string note)
        {
            List<LoadCase> cases = C.Model.LoadCases;
            var spec = new LoadForm.Spec
            {
                Title = title,
                Note = note,
                Cases = new string[cases.Count]
            };
            for (int i = 0; i < cases.Count; i++)
            {
                spec.Cases[i] = $"{cases[i].Name} – {cases[i].Type}";
                // If no case matches, spec.Case keeps the value the new Spec starts with.
                if (cases[i].Id == C.Model.ActiveLoadCaseId) spec.Case = i;
            }
            return spec;
        }

        /// <summary>Sets the chosen load case as the one shown/assigned to, refreshing the canvas.</summary>
        protected void UseLoadCase(int index)
        {
            // An out-of-range index, e.g. -1, is ignored and the active case stays as it was.
            if (index < 0 || index >= C.Model.LoadCases.Count) return;
            if (C.Model.LoadCases[index].Id != C.Model.ActiveLoadCaseId)
            {
                C.Model.ActiveLoadCaseId = C.Model.LoadCases[index].Id;
                C.Invalidate();
            }
        }

        /// <summary>Reads the chosen load case out of a form's values and returns the rest of them.</summary>
        protected double[] UseChosenLoadCase(double[] v)
        {
            // v[0] carries the chosen case index as a double and the cast truncates it; v must
            // hold at least one element. E.g. {2, 5, -3} selects case 2 and returns {5, -3}.
            UseLoadCase((int)v[0]);
            var rest = new double[v.Length - 1];
            Array.Copy(v, 1, rest, 0, rest.Length);
            return rest;
        }

        /// <summary>
        /// Shows "?" when there is no active load case.
        /// </summary>
        protected string ActiveCaseName => C.Model.ActiveLoadCase?.Name ?? "?";

        public override void Cancel() { _button = MouseButtons.None; C.Invalidate(); }

        public override void DrawOverlay(DrawLayer d)
        {
            if (_button == MouseButtons.None || !Dragged) return;
            // Red box when removing, green when assigning; nothing is drawn until the drag passes
            // the threshold.
            DrawBox(d, _down, _cur, _remove ? System.Drawing.Color.FromArgb(255, 90, 90) : System.Drawing.Color.FromArgb(90, 220, 120));
        }

        /// <summary>Enter opens the input dialog for the tool's current property.</summary>
        public override bool OnKey(Keys key)
        {
            if (key != Keys.Enter) return false;
            // Passing false only updates the tool's settings; the new values take effect on the
            // next click or box.
            Configure(C.FindForm(), false);
            return true;
        }
    }
}
