/*
 * Splits shell areas into smaller areas in one of two ways: by x and y counts chosen in a dialog,
 * or by cutting along a line from two clicked points. A picking mode comes first when no areas are
 * selected; clicks toggle areas in the selection and Enter moves on to the dialog. Both routes
 * take an undo snapshot before editing, collect the resulting pieces (or the untouched area when
 * the model refuses), and pass them to Finish, which makes exactly those pieces the selection and
 * pushes the snapshot only when something changed. Areas that cannot be processed are reported
 * together in one warning after the edit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>Divides the area(s) selected when the tool is started into smaller areas (<see cref="UI.DivideShellForm"/>): a four-corner area along
    /// its own edges, any other shape by lines parallel to the local axes. "Cut by Line" instead takes two clicked points of a line and cuts every
    /// selected area it crosses in two along it. Every piece of a selected area stays selected.</summary>
    public sealed class DivideShellTool : Tool
    {
        /// <summary>
        /// Static, so the counts last chosen are offered again the next time the dialog opens in
        /// this session.
        /// </summary>
        static int s_nx = 2, s_ny = 2;        // last division counts used

        /// <summary>
        /// First point of the cutting line; null while waiting for the first click.
        /// </summary>
        Point3D? _a;
        /// <summary>
        /// True while areas are being chosen by clicking; the cutting line is then neither tracked
        /// nor drawn.
        /// </summary>
        bool _picking;
        /// <summary>
        /// Last snapped cursor position, the moving second end of the preview line.
        /// </summary>
        Point3D _cur;

        public DivideShellTool(DrawingCanvas c) : base(c) { }
        public override string Name { get { return "Divide Shell"; } }
        public override string Prompt
        {
            get
            {
                if (_picking)
                    return "Divide Shell: click shell areas to add / remove them, then press Enter. Right-click / Esc = back to Select.";
                return _a == null
                    ? "Divide Shell: click the first point of a cutting line (every selected area it crosses is cut in two). Enter = divisions in x and y. Right-click / Esc = back to Select."
                    : "Divide Shell: click the second point of the cutting line (Shift = along u or v).";
            }
        }

        /// <summary>With areas selected, shows the division dialog at once; otherwise starts by picking areas.</summary>
        public override bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection)
        {
            _a = null;
            // With nothing selected the tool stays active in picking mode; returning true keeps it
            // running.
            if (C.SelectedAreas().Count == 0)
            {
                _picking = true;
                return true;
            }
            _picking = false;
            // Otherwise the dialog opens at once, and its result decides whether the tool stays
            // active.
            return Dialog(true);
        }

        System.Windows.Forms.IWin32Window Owner { get { return C.FindForm(); } }

        public override void OnActivated()
        {
            _a = null;
            _picking = C.SelectedAreas().Count == 0;
        }

        bool Dialog(bool offerPick)
        {
            List<AreaElement> targets = C.SelectedAreas();
            string note = string.Format("Divides {0} selected shell area(s) into smaller areas, each with the properties and loads of its area. ",
                targets.Count)
                + "A four-corner area is divided along its own edges; other shapes by lines parallel to the local axes. "
                + (offerPick ? "\"Cut by Line\" lets you click two points of a line instead: every selected area it crosses is cut in two." : "");

            int nx = s_nx, ny = s_ny;
            DialogResult r = DivideShellForm.Ask(Owner, note, offerPick, ref nx, ref ny);
            // Yes is the "Cut by Line" button: no division is done and true keeps the tool
            // active for clicking a cutting line.
            if (r == DialogResult.Yes)
                return true;
            if (r != DialogResult.OK)
                return false;                          // OK / Cancel finishes the tool

            s_nx = nx; s_ny = ny;
            // The snapshot is taken before any area is touched, so a single undo restores every
            // target.
            string before = C.Undo.Snapshot();
            List<AreaElement> pieces = new List<AreaElement>();
            List<string> failed = new List<string>();
            foreach (AreaElement a in targets)
            {
                string reason;
                // A null result means the model refused this area; the reason goes into the
                // warning and the original area is kept among the pieces so it stays selected.
                List<AreaElement> parts = C.Model.DivideArea(a, s_nx, s_ny, out reason);
                if (parts == null)
                {
                    failed.Add(string.Format("Area {0}: {1}.", a.Id, reason));
                    pieces.Add(a);
                    continue;
                }
                pieces.AddRange(parts);
            }
            // Any success adds pieces, so the count rises above the target count; for example 2
            // targets where one becomes 2 × 2 = 4 and one fails give 5 pieces, which is more than
            // 2.
            Finish(before, pieces, pieces.Count > targets.Count);
            if (failed.Count > 0)
                System.Windows.Forms.MessageBox.Show(Owner, String.Join("\n", failed.ToArray()), "Divide Shell", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            // The dialog route always ends the tool after applying.
            return false;
        }

        /// <summary>Replace each target area by its pieces (which stay selected): one snapshot undo, then refresh.</summary>
        void Finish(string before, List<AreaElement> pieces, bool changed)
        {
            // The targets are replaced in the selection by their pieces, which include any area
            // that could not be processed.
            C.Selection.Clear();
            foreach (AreaElement p in pieces)
                C.Selection.Add(p);
            // With no change the undo snapshot is dropped, so a failed run leaves no empty undo
            // step.
            if (changed)
            {
                C.Undo.Push(before);
                C.OnModelEdited(false);
            }
            C.OnSelectionChanged();
            C.Invalidate();
        }

        public override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            if (_picking)
            {
                // Only areas can be toggled; other polygon hits give null and are ignored.
                AreaElement hit = C.PolygonAt(e.Location) as AreaElement; // areas only
                if (hit != null)
                {
                    // Remove returns false when the area was not selected, so the click adds it
                    // instead; each click toggles.
                    if (!C.Selection.Remove(hit))
                        C.Selection.Add(hit);
                    C.OnSelectionChanged();
                }
                C.Invalidate();
                return;
            }

            // The snap receives the first point, so the second point can be constrained relative
            // to it (Shift keeps it along u or v).
            _cur = C.Snap(e.Location, _a).World;
            if (_a == null)
            {
                _a = _cur;
                C.Invalidate();
                return;
            }

            // The second click cuts and resets, so the next click starts a new line.
            Cut(_a.Value, _cur);
            _a = null;
            C.Invalidate();
        }

        /// <summary>Cut every selected area crossed by the line pq into two. The result of SplitArea stays
        /// selected, so the cuts can be reworked at once.</summary>
        void Cut(Point3D p, Point3D q)
        {
            // Two coincident points define no line, so nothing is done.
            if (p.DistanceTo(q) < 1e-9)
                return;
            // When the edit is not confirmed, nothing changes and no snapshot is taken.
            if (!C.ConfirmEdit())
                return;

            List<AreaElement> targets = C.SelectedAreas();
            string before = C.Undo.Snapshot();
            List<AreaElement> pieces = new List<AreaElement>();
            List<string> failed = new List<string>();
            int cut = 0;
            foreach (AreaElement a in targets)
            {
                string reason;
                List<AreaElement> parts = C.Model.SplitArea(a, p, q, out reason);
                if (parts == null)
                {
                    pieces.Add(a);
                    // An area the line simply misses is not an error; only other reasons are
                    // reported, so a long line across many areas does not raise a warning for each
                    // miss.
                    if (reason != null && !reason.Contains("does not cross"))
                        failed.Add(string.Format("Area {0}: {1}.", a.Id, reason));
                    continue;
                }
                pieces.AddRange(parts);
                cut++;
            }
            // Only areas actually cut count as a change; misses and failures keep their original
            // area.
            Finish(before, pieces, cut > 0);
            if (failed.Count > 0)
                System.Windows.Forms.MessageBox.Show(Owner, String.Join("\n", failed.ToArray()), "Divide Shell", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            else if (cut == 0)
                System.Windows.Forms.MessageBox.Show(Owner, "The line does not cross any of the selected areas.", "Divide Shell", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        public override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (_picking)
                return;
            _cur = C.Snap(e.Location, _a).World;
            C.Invalidate();
        }

        public override bool OnKey(System.Windows.Forms.Keys key)
        {
            if (key != System.Windows.Forms.Keys.Enter)
                return false;
            if (_picking)
            {
                // Enter does nothing until at least one area is chosen, but the key is still
                // consumed.
                if (C.SelectedAreas().Count == 0)
                    return true; // nothing chosen yet
                _picking = false;
                C.Invalidate();
                // From picking, the dialog also offers "Cut by Line"; a false result ends the
                // tool.
                if (!Dialog(true))
                    C.RequestExitTool(); // back to Select
            }
            else if (!Dialog(false))
                C.RequestExitTool(); // back to Select
            C.Invalidate();
            return true;
        }

        public override void Cancel()
        {
            // Only the half-drawn line is dropped; the picking mode and the selection stay as they
            // are.
            _a = null;
            C.Invalidate();
        }

        public override void DrawOverlay(DrawLayer d)
        {
            // Nothing is drawn while picking or before the first click.
            if (_picking || _a == null)
                return;

            // The line being drawn through the two clicked points (extended far beyond them) and the part pq of it that cuts.
            Point3D dir = _cur - _a.Value;
            double len = dir.Length;
            if (len > 1e-12)
            {
                Point3D dn = dir * (1.0 / len);
                // The faint guide runs well beyond both ends, at least 1000 units each way; for
                // example len = 2 gives a reach of 2000 on each side, showing the whole infinite
                // line that SplitArea will use.
                double reach = 1000.0 * Math.Max(1.0, len);
                d.Line(_a.Value - dn * reach, _cur + dn * reach, Color.FromArgb(120, 255, 120, 0), 1, true);
            }
            // The strong segment is the clicked part, drawn on top of the model.
            d.TopLine(_a.Value, _cur, PreviewColor, 2, false);
            C.DrawHint(d, "cutting line", _cur);
        }
    }
}
