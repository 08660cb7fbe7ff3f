/*
 * Keeps the ribbon's result, mode-shape, slab-view, unit and other-force combo boxes in step with
 * the active canvas, and turns the user's picks in them back into canvas state: the selected
 * result index, the result view, the slab component and the shown units. Every refill raises
 * _syncingCombos so the SelectedIndexChanged handlers ignore the changes made by code, and the
 * index lists _resultSetMap, _modeMap and _areaViews turn a combo row into the canvas value it
 * stands for. The design commands edit codes, load cases, combinations and member parameters; each
 * takes an undo snapshot before it changes the model, pushes it after, then tells the canvas. The
 * Check run caches a DesignCheckState per canvas, asks for a stability method when P-Δ is on, and
 * may switch to the Direct Analysis Method and run again. A timer animates a mode shape by writing
 * a cosine phase into the canvas.
 */
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI {
    /// <summary>The main window.</summary>
    public partial class MainForm : Form, IRibbonCommandHost {

        #region Design

        /// <summary>The result-set lists: the static results (combinations marked Service / ASD, load cases) in the Results combo, the mode shapes in the Analyses combo.</summary>
        private void RefreshResultSetCombo() {
            // Splits the canvas's result sets between two combos by IsModeShape. _resultSetMap and
            // _modeMap hold, for each combo row, the result-set index it stands for. Example: sets
            // 0 and 2 static and set 1 a mode give _resultSetMap = [0, 2] and _modeMap = [1], so
            // row 1 of cboResultSet means result set 2.
            var c = Canvas;
            // Raised for the whole refill because Clear and the SelectedIndex assignments fire
            // SelectedIndexChanged, and the handlers would otherwise write a half-built selection
            // back to the canvas. The finally lowers it even when the refill throws.
            _syncingCombos = true;
            try {
                cboResultSet.BeginUpdate(); cboAnalysisModes.BeginUpdate();
                cboResultSet.Items.Clear(); cboAnalysisModes.Items.Clear();
                _resultSetMap.Clear(); _modeMap.Clear();
                if (c != null) {
                    for (int i = 0; i < c.ResultSets.Count; i++) {
                        var e = c.ResultSets.Info(i);
                        var title = c.ResultSets.Title(i);
                        // A mode shape goes only into the Analyses combo; continue skips the
                        // static labelling below.
                        if (e.IsModeShape) { _modeMap.Add(i); cboAnalysisModes.Items.Add(title); continue; }
                        _resultSetMap.Add(i);
                        var lc = e.Loads?.Combination;
                        // A combination row is prefixed by its type ("Service ", "ASD ", or
                        // nothing for any other type), a load case row by "Load case ", and any
                        // other set shows its bare title.
                        if (lc != null)
                            cboResultSet.Items.Add((lc.Type == CombinationType.Service ? "Service " : lc.Type == CombinationType.Allowable ? "ASD " : "") + title);
                        else if (e.Loads?.Case != null)
                            cboResultSet.Items.Add("Load case " + title);
                        else cboResultSet.Items.Add(title);
                    }
                }
                // With no canvas cur is -1, which neither map contains, so both combos end up with
                // nothing selected.
                int cur = c?.SelectedResultIndex ?? -1;
                // Only a static index updates _lastStaticIndex; when a mode is current, the last
                // static choice stays recorded.
                if (_resultSetMap.Contains(cur)) _lastStaticIndex = cur;
                // IndexOf gives -1 when the current result belongs to the other list, so the combo
                // that does not hold the current result shows no selection.
                cboResultSet.SelectedIndex = _resultSetMap.IndexOf(cur);
                cboAnalysisModes.SelectedIndex = _modeMap.IndexOf(cur);
                cboResultSet.EndUpdate(); cboAnalysisModes.EndUpdate();
                // An empty list is disabled rather than left blank and clickable.
                cboResultSet.Enabled = _resultSetMap.Count > 0;
                cboAnalysisModes.Enabled = _modeMap.Count > 0;
            } finally { _syncingCombos = false; }
        }
        /// <summary>
        /// Ignores refills and rows outside the map, then makes the picked static result current.
        /// From no result view or the design view it switches to MomentZ so that a result is drawn;
        /// any other result view is kept and shows the new set. The refill afterwards clears the
        /// mode combo's selection.
        /// </summary>
        private void CboResultSet_SelectedIndexChanged(object sender, EventArgs e) {
            var c = Canvas;
            if (_syncingCombos || c == null || cboResultSet.SelectedIndex < 0 || cboResultSet.SelectedIndex >= _resultSetMap.Count) return;
            c.SelectedResultIndex = _resultSetMap[cboResultSet.SelectedIndex];
            if (c.ResultView == ResultView.None || c.ResultView == ResultView.Design)
                { c.ResultView = ResultView.MomentZ; RefreshRibbon(); }
            RefreshResultSetCombo();
            c.Focus();
        }
        /// <summary>
        /// Picking a mode always forces the Deformed view. The refill then clears the static
        /// combo's selection, because the current index is no longer in _resultSetMap.
        /// </summary>
        private void CboAnalysisModes_SelectedIndexChanged(object sender, EventArgs e) {
            var c = Canvas;
            if (_syncingCombos || c == null || cboAnalysisModes.SelectedIndex < 0 || cboAnalysisModes.SelectedIndex >= _modeMap.Count) return;
            c.SelectedResultIndex = _modeMap[cboAnalysisModes.SelectedIndex];
            c.ResultView = ResultView.Deformed;
            RefreshResultSetCombo(); RefreshRibbon(); c.Invalidate();
            c.Focus();
        }

        /// <summary>The slab-component list of the area views: refilled when the canvas or its design changes.</summary>
        private void RefreshAreaViews(DrawingCanvas c) {
            // The canvas and its design object are cached and compared by reference. A design
            // replaced by a new object therefore always refills, even if it has the same contents.
            object basis = c == null ? null : c.Design;
            if (c == _areaViewsCanvas && basis == _areaViewsDesign) return;
            _areaViewsCanvas = c; _areaViewsDesign = basis;
            var views = SlabComponents.Available(c?.Design);
            // A slab component the new design does not offer is reset to None and redrawn, so the
            // canvas never keeps a component that the list cannot show.
            if (c != null && !views.Contains(c.SlabComponent)) { c.SlabComponent = SlabComponent.Ratio; c.Invalidate(); }
            // Same count and the same entries in the same positions mean the combo's items are
            // already right. They are left untouched, which keeps the current selection.
            bool same = views.Count == _areaViews.Count && views.TrueForAll(v => _areaViews[views.IndexOf(v)] == v);
            if (!same) {
                _syncingCombos = true;
                try {
                    _areaViews.Clear(); _areaViews.AddRange(views);
                    cboDesignSlabs.BeginUpdate();
                    cboDesignSlabs.Items.Clear();
                    foreach (var v in views) cboDesignSlabs.Items.Add(SlabComponents.Name(v));
                    cboDesignSlabs.EndUpdate();
                    // With no canvas the first row is chosen; otherwise the canvas's component, or
                    // row 0 when it is missing (IndexOf -1 becomes 0 through Max).
                    cboDesignSlabs.SelectedIndex = c == null ? 0 : Math.Max(0, _areaViews.IndexOf(c.SlabComponent));
                } finally { _syncingCombos = false; }
            }
            // Runs even when the list was unchanged, because the selection may have moved.
            AreaViewHint();
        }
        /// <summary>The combo shows the short name; the tooltip the description of what the view draws.</summary>
        private void AreaViewHint() {
            // A -1 or out-of-range selection gets an empty tooltip.
            int i = cboDesignSlabs.SelectedIndex;
            _areaViewHint.SetToolTip(cboDesignSlabs, i >= 0 && i < _areaViews.Count ? SlabComponents.Description(_areaViews[i]) : "");
        }
        /// <summary>
        /// Owner-drawn rows: the short name is drawn with an ellipsis, and with NoPrefix so an
        /// '&amp;' shows literally instead of becoming a mnemonic underline.
        /// </summary>
        private void CboDesignSlabs_DrawItem(object sender, DrawItemEventArgs e) {
            e.DrawBackground();
            // The floating tip appears only for the selected row of the open list, never for the
            // edit box (ComboBoxEdit). It is placed 4 px right of the wider of the combo and its
            // dropdown, and at the row's Y below the edit box, so it lines up with the highlighted
            // row.
            if (e.Index >= 0 && e.Index < cboDesignSlabs.Items.Count) {
                bool sel = (e.State & DrawItemState.Selected) != 0;
                // Selected rows use the highlight text colour over the highlight background that
                // DrawBackground painted.
                TextRenderer.DrawText(e.Graphics, cboDesignSlabs.Items[e.Index].ToString(), e.Font, e.Bounds,
                    sel ? SystemColors.HighlightText : cboDesignSlabs.ForeColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                // The highlighted item in the open list: tooltips don't work over a dropped list, so float the description beside it.
                if (sel && cboDesignSlabs.DroppedDown && (e.State & DrawItemState.ComboBoxEdit) == 0 && e.Index < _areaViews.Count)
                    _areaViewTip.Show(SlabComponents.Description(_areaViews[e.Index]), cboDesignSlabs,
                        Math.Max(cboDesignSlabs.Width, cboDesignSlabs.DropDownWidth) + 4, cboDesignSlabs.Height + e.Bounds.Y);
            }
            e.DrawFocusRectangle();
        }
        /// <summary>
        /// The tip is shown without a duration, so it stays until hidden; closing the list is what
        /// removes it.
        /// </summary>
        private void CboDesignSlabs_DropDownClosed(object sender, EventArgs e) { _areaViewTip.Hide(cboDesignSlabs); }
        /// <summary>
        /// With a design present, choosing a component switches to the Design view so it is drawn.
        /// Without a design the choice is only stored on the canvas.
        /// </summary>
        private void CboDesignSlabs_SelectedIndexChanged(object sender, EventArgs e) {
            var c = Canvas;
            if (_syncingCombos || c == null || cboDesignSlabs.SelectedIndex < 0 || cboDesignSlabs.SelectedIndex >= _areaViews.Count) return;
            c.SlabComponent = _areaViews[cboDesignSlabs.SelectedIndex];
            AreaViewHint();
            if (c.Design != null && c.ResultView != ResultView.Design) { c.ResultView = ResultView.Design; RefreshRibbon(); }
            c.Invalidate();
        }

        /// <summary>Design → Codes: the steel design code, method, stability check and composite factors, edited together – the steel members' deflection limits follow the code.</summary>
        private void EditDesignCodes() {
            var c = Canvas;
            if (c == null) return;
            var m = c.Model;
            // Returns null when the dialog is cancelled.
            var r = DesignCodesForm.Pick(this, m.SteelCode, m.SteelMethod, m.SteelStability, m.CompositeFactors);
            if (r == null) return;
            // Composite factors count as changed only when the dialog returned some and SameAs
            // finds them different; a null Composite keeps the model's factors.
            bool comp = r.Composite != null && !r.Composite.SameAs(m.CompositeFactors);
            // Nothing changed: return before any snapshot, so no empty undo step is recorded.
            if (r.Code == m.SteelCode && r.Method == m.SteelMethod && r.Stability == m.SteelStability && !comp) return;
            bool stab = r.Stability != m.SteelStability;
            bool meth = r.Method != m.SteelMethod;
            // Taken before the deflection limits are retuned, so one undo restores the code, the
            // method and the limits together.
            string snap = c.Undo.Snapshot();
            // Retune the steel members' deflection limits to the new code's; members of another material keep theirs.
            int limits = 0;
            foreach (var mb in m.Members()) {
                Materials.Material mm = m.MaterialOf(mb);
                // A member whose material is null is treated as steel and retuned; only a known
                // non-steel material is skipped.
                if (mm != null && mm.Type != MaterialType.Steel) continue;
                // ApplyDefaults receives the old code from m.SteelCode, which is overwritten only
                // below, so this loop must run first. Only the members it reports as changed are
                // counted.
                if (ServiceLimits.ApplyDefaults(mb, m.SteelCode, r.Code)) limits++;
            }
            m.SteelCode = r.Code;
            m.SteelMethod = r.Method;
            m.SteelStability = r.Stability;
            if (comp) m.CompositeFactors = r.Composite.Clone();
            c.Undo.Push(snap);
            c.OnDesignSettingsEdited();
            UpdatePropertyGrid();
            RefreshRibbon();
            // Any code not matched here is labelled AISC 360-22.
            string codeName = r.Code == SteelDesignCode.Ecp205 ? "ECP 205-2026" : r.Code == SteelDesignCode.Ecp205_2007 ? "ECP 205-2007" : r.Code == SteelDesignCode.Ecp205_2001 ? "ECP 205-2001" : "AISC 360-22";
            string nameC = codeName + (r.Method == SteelDesignMethod.Asd ? " (ASD)" : " (LRFD)");
            // ASD is checked with the ASD combinations: none yet means there is nothing to check with, so offer them.
            var asd = m.Combinations.Exists(k => k.Type == CombinationType.Allowable);
            // The notice appears only when ASD is chosen and the model has no ASD combination;
            // OfferCombinations may add them.
            if (r.Method == SteelDesignMethod.Asd && !asd) {
                MessageBox.Show(this, "Steel by " + nameC + " is checked with the ASD load combinations, and there are none yet.", "Design codes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                OfferCombinations(c);
            }
            // Built from parts. It asks for a new analysis only when LRFD/ASD changed, names the
            // stability method only when it changed under AISC 360-22, and reports limits only
            // when some members were retuned. Example: ECP205_01 with 3 members retuned adds the
            // count, the total and live limits, and the live-load-only note when LiveOnly is true.
            promptLabel.Text = "Steel design code: " + nameC + ". "
                + (meth ? "LRFD / ASD changed: run the analysis (F5), then Check (F6). " : "Check (F6) checks the steel members with it. ")
                + (stab && r.Code == SteelDesignCode.Aisc360 ? "Stability: " + StabilityName(r.Stability) + ". " : "")
                + "Load cases → Generate makes the " + LoadCasesForm.GenerateText(m) + " combinations."
                + (limits > 0 ? $" Deflection limits of {limits} steel member(s) set to the code's: L/{ServiceLimits.Total(r.Code):0} total, L/{ServiceLimits.Live(r.Code):0} live." : "")
                + (ServiceLimits.LiveOnly(r.Code) ? " ECP 205-2001 §9.1.3: beam deflection under live load only." : "");
        }

        /// <summary>Results and Display → Analyses → View mode / Animate mode: apply the selected mode's shape (toggling it off), or animate it.</summary>
        private void ShowModeShape() {
            // A toggle. If a mode shape is already shown deformed, results are hidden (None);
            // otherwise the current index is made a mode, using the Analyses combo's row, or row 0
            // when that combo has no selection (-1 becomes 0 through Max).
            var c = Canvas;
            if (c == null || _modeMap.Count == 0) return;
            if (c.Results != null && IsModeShape(c.Results) && c.ResultView == ResultView.Deformed)
                c.ResultView = ResultView.None;
            else {
                if (_modeMap.IndexOf(c.SelectedResultIndex) < 0)
                    c.SelectedResultIndex = _modeMap[Math.Max(0, cboAnalysisModes.SelectedIndex)];
                c.ResultView = ResultView.Deformed;
            }
            RefreshResultSetCombo(); RefreshRibbon(); c.Invalidate();
        }
        private void AnimateModeShape() {
            // A running animation makes this command stop it.
            if (_animTimer != null && _animTimer.Enabled) { StopAnimation(); RefreshRibbon(); return; }
            var c = Canvas;
            if (c == null || _modeMap.Count == 0) return;
            // When no mode shape is shown deformed, one is chosen as ShowModeShape does, and the
            // combos are refilled so they show it.
            if (!(c.Results != null && IsModeShape(c.Results)) || c.ResultView != ResultView.Deformed) {
                if (_modeMap.IndexOf(c.SelectedResultIndex) < 0)
                    c.SelectedResultIndex = _modeMap[Math.Max(0, cboAnalysisModes.SelectedIndex)];
                c.ResultView = ResultView.Deformed;
                RefreshResultSetCombo();
            }
            // One full oscillation every 1.6 s, redrawn every 40 ms.
            if (_animTimer == null) { _animTimer = new System.Windows.Forms.Timer { Interval = 40 }; _animTimer.Tick += AnimTimer_Tick; }
            // Ties the animation to this canvas; the tick stops it as soon as another canvas
            // becomes active.
            _animCanvas = c;
            // The phase comes from elapsed wall time, not from the number of ticks, so late or
            // dropped ticks do not slow the oscillation.
            _animStart = DateTime.Now;
            _animTimer.Start();
            RefreshRibbon();
            promptLabel.Text = "Animating the mode shape – click Animate again (or choose another view) to stop.";
        }
        private void AnimTimer_Tick(object sender, EventArgs e) {
            var c = _animCanvas;
            // Stops on any of these: the canvas was disposed, another canvas is active, the
            // results are no longer a mode shape, or another view was chosen. This check is how
            // choosing another view ends the animation.
            if (c == null || c.IsDisposed || c != Canvas || !(c.Results != null && IsModeShape(c.Results)) || c.ResultView != ResultView.Deformed)
                { StopAnimation(); RefreshRibbon(); return; }
            // cos(2π·t/1.6): t = 0 gives 1, t = 0.4 s gives 0, t = 0.8 s gives -1, and t = 1.6 s
            // gives 1 again.
            c.AnimationPhase = Math.Cos(2 * Math.PI * (DateTime.Now - _animStart).TotalSeconds / 1.6);
            c.Invalidate();
        }
        private void StopAnimation() {
            if (_animTimer != null) _animTimer.Stop();
            // Leaves the canvas at phase 1, the value the animation starts from at t = 0, and
            // redraws it.
            if (_animCanvas != null && !_animCanvas.IsDisposed) { _animCanvas.AnimationPhase = 1; _animCanvas.Invalidate(); }
            _animCanvas = null;
        }

        /// <summary>Design → Load cases: the dialog's load cases and combinations replace the model's as one undo step.</summary>
        private void EditLoadCases(bool combinations) {
            var c = Canvas;
            if (c == null) return;
            // Null when cancelled; otherwise it holds the full new lists and the ids of the
            // deleted cases.
            var res = LoadCasesForm.Edit(this, c.Model, combinations);
            if (res == null) return;
            string snap = c.Undo.Snapshot();
            var m = c.Model;
            // Deleted ids go to DeleteLoadCase while those cases are still in m.LoadCases, before
            // the list is replaced.
            foreach (int id in res.DeletedCases) m.DeleteLoadCase(id);
            m.LoadCases.Clear(); m.LoadCases.AddRange(res.Cases);
            m.Combinations.Clear(); m.Combinations.AddRange(res.Combinations);
            m.EnsureLibraries();
            // If the active case was deleted, the first case becomes active. Indexing [0] relies
            // on at least one load case being present after EnsureLibraries.
            if (m.GetLoadCase(m.ActiveLoadCaseId) == null) m.ActiveLoadCaseId = m.LoadCases[0].Id;
            c.Undo.Push(snap);
            c.OnModelEdited(false); UpdatePropertyGrid();
            promptLabel.Text = $"{m.LoadCases.Count} load case(s), {m.Combinations.Count} combination(s).";
        }

        #endregion


        #region Results & Display

        private void EditUnits() {
            var c = Canvas;
            if (c == null) return;
            // Null when cancelled; ChangeUnits also returns at once when the units are the same.
            Model.UnitSystem v = UnitsForm.Edit(this, c.Model.ShownUnits);
            if (v != null) ChangeUnits(v);
        }

        /// <summary>Load the shown units (the model's, or the display default) into the form's combo boxes.</summary>
        private void RefreshUnitCombos() {
            // The model's shown units win over the display default. Writing them back keeps
            // DisplayUnits.Shown and material presets in step with the active model.
            var u = Canvas != null && Canvas.Model.ShownUnits != null ? Canvas.Model.ShownUnits : DisplayUnits.Shown;
            DisplayUnits.Shown = u;
            Materials.Material.PresetUnits = DisplayUnits.Model;
            ShowSpacing();
            _syncingCombos = true;
            try {
                // The home pair and the Results-tab pair always show the same units. A unit
                // missing from the choice arrays gives -1, which leaves the combo blank.
                cboResultsForceUnit.SelectedIndex = cboForceUnit.SelectedIndex = Array.IndexOf(ForceChoices, u.Force);
                cboResultsLengthUnit.SelectedIndex = cboLengthUnit.SelectedIndex = Array.IndexOf(LengthChoices, u.Length);
                cboResultsForceUnit.Enabled = cboForceUnit.Enabled = cboResultsLengthUnit.Enabled = cboLengthUnit.Enabled = Canvas != null;
            } finally { _syncingCombos = false; }
        }
        /// <summary>
        /// A new UnitSystem is built from whichever pair raised the event; ChangeUnits then refills
        /// both pairs through RefreshUnitCombos.
        /// </summary>
        private void UnitCombo_SelectedIndexChanged(object sender, EventArgs e) {
            if (_syncingCombos || Canvas == null) return;
            bool results = sender == cboResultsForceUnit || sender == cboResultsLengthUnit;      // read the pair of combos that changed
            var fc = results ? cboResultsForceUnit : cboForceUnit;
            var lc = results ? cboResultsLengthUnit : cboLengthUnit;
            // Either combo of the pair blank means no complete unit system, so nothing changes.
            if (fc.SelectedIndex < 0 || lc.SelectedIndex < 0) return;
            ChangeUnits(new Model.UnitSystem { Force = ForceChoices[fc.SelectedIndex], Length = LengthChoices[lc.SelectedIndex] });
        }

        /// <summary>The Results-tab "Other" force list: pick a force the group has no button for – the displayed forces and values switch to it.</summary>
        private void CboResultsOther_SelectedIndexChanged(object sender, EventArgs e) {
            // Row k of the list shows OtherForceViews[k].
            if (_syncingCombos || cboResultsOther.SelectedIndex < 0) return;
            SetResultView(OtherForceViews[cboResultsOther.SelectedIndex]);
        }

        /// <summary>The Results-tab "Shell other" list: show the picked shell result component (the list starts at component 2).</summary>
        private void CboResultsShellOther_SelectedIndexChanged(object sender, EventArgs e) {
            if (_syncingCombos || cboResultsShellOther.SelectedIndex < 0) return;
            // Row 0 is component 2, so row k sends "shell." + (k + 2); row 1 sends "shell.3".
            ExecuteCommand("shell." + (2 + cboResultsShellOther.SelectedIndex));
        }

        /// <summary>Reflect the view's Other-forces pick in the Results tab's combo (or clear it when a fixed tab button is the active force) so it shows what is displayed.</summary>
        private void SyncOtherForcesCombo() {
            var c = Canvas;
            // -1 when the view is not one of the Other forces, which clears the combo while a
            // fixed tab button is the active force.
            int fIdx = c == null ? -1 : Array.IndexOf(OtherForceViews, c.ResultView);
            // Undoes the offset in CboResultsShellOther: component 4 maps to row 2. Anything
            // outside the list becomes -1.
            int sIdx = c != null && c.ResultView == ResultView.Shell ? (int)c.ShellComponent - 2 : -1;
            if (sIdx < 0 || sIdx >= cboResultsShellOther.Items.Count) sIdx = -1;
            _syncingCombos = true;
            try {
                // An open dropdown is left alone so the user's browsing is not disturbed, and only
                // an index that differs is assigned.
                if (!cboResultsOther.DroppedDown && cboResultsOther.SelectedIndex != fIdx) cboResultsOther.SelectedIndex = fIdx;
                if (!cboResultsShellOther.DroppedDown && cboResultsShellOther.SelectedIndex != sIdx) cboResultsShellOther.SelectedIndex = sIdx;
            } finally { _syncingCombos = false; }
        }

        /// <summary>Set the model's shown units to 'to'; the model's numbers never change.</summary>
        private void ChangeUnits(Model.UnitSystem to) {
            var c = Canvas;
            if (c == null) return;
            // Cloned before ShownUnits is replaced, so the comparison sees the old values.
            Model.UnitSystem from = c.Model.ShownUnits.Clone();
            if (Model.UnitConvert.Same(from, to)) return;
            // Cloned, so the model never shares the caller's object.
            c.Model.ShownUnits = to.Clone();
            DisplayUnits.Shown = c.Model.ShownUnits;
            // A change of shown units counts as a document change.
            if (ActiveDoc != null) ActiveDoc.MarkDirty();
            // Keep the drawing's scale: each grid spacing goes to the closest "nice" number of the new unit.
            _gridSpacing = DisplayUnits.In(NiceNumber(DisplayUnits.Out(_gridSpacing, UnitKind.Length)), UnitKind.Length);
            _gridSpacingY = DisplayUnits.In(NiceNumber(DisplayUnits.Out(_gridSpacingY, UnitKind.Length)), UnitKind.Length);
            // Runs after DisplayUnits.Shown is set, so the combos and material presets read the
            // new units.
            RefreshUnitCombos();
            ApplyViewSettingsToAll();
            UpdatePropertyGrid();
            UpdateAll();
            c.Invalidate();
            promptLabel.Text = $"Input and output units: {to}. The model and the analysis stay in kN, m, so the results did not change.";
        }

        /// <summary>Undo/Redo across a unit change: the snapshot restores the model's own units, so put the ones the user had chosen back afterwards.</summary>
        private void UndoKeepingUnits(bool undo) {
            var c = Canvas;
            if (c == null) return;
            // Captured before the undo or redo, because the restored snapshot brings back the
            // model's earlier units; the capture is reassigned afterwards.
            Model.UnitSystem shown = c.Model.ShownUnits.Clone();
            if (undo) c.DoUndo(); else c.DoRedo();
            c.Model.ShownUnits = shown;
        }
        /// <summary>The closest "nice" (1-2-5 × 10ⁿ) number — keeps the drawing's scale through a unit change.</summary>
        private static double NiceNumber(double v) {
            // Zero, negative, NaN (!(v > 0) is true for NaN) and infinity all give 1.
            if (!(v > 0) || double.IsInfinity(v)) return 1;
            // p is the power of ten not above v, so f lies in [1, 10). Example: v = 0.0042 gives p
            // = 0.001 and f = 4.2, which rounds to 5, returning 0.005; v = 8 gives 10.
            double p = Math.Pow(10, Math.Floor(Math.Log10(v))), f = v / p;
            return (f < 1.5 ? 1 : f < 3.5 ? 2 : f < 7.5 ? 5 : 10) * p;
        }

        /// <summary>Design → Load combinations: pick which combinations the design uses.</summary>
        private void EditDesignCombinations() {
            var c = Canvas;
            if (c == null) return;
            var m = c.Model;
            if (m.Combinations.Count == 0) {
                MessageBox.Show(this, "There are no load combinations yet.", "Design load combinations", MessageBoxButtons.OK, MessageBoxIcon.Information);
                OfferCombinations(c);       // still none → nothing to pick from
                if (m.Combinations.Count == 0) return;
            }
            var picked = DesignCombosForm.Pick(this, m.Combinations, m.LoadCases);
            if (picked == null) return;
            bool changed = false;
            // picked is matched to m.Combinations by position. If no flag differs, the method
            // returns without an undo step.
            for (int i = 0; i < picked.Length; i++) if (m.Combinations[i].UseInDesign != picked[i]) changed = true;
            if (!changed) return;
            string snap = c.Undo.Snapshot();
            for (int i = 0; i < picked.Length; i++) m.Combinations[i].UseInDesign = picked[i];
            c.Undo.Push(snap);
            c.OnDesignSettingsEdited();
            int fStrength = 0, fService = 0;
            // Service combinations are counted apart; every other type counts as strength / ASD.
            foreach (var k in m.Combinations) if (k.UseInDesign) { if (k.Type == CombinationType.Service) fService++; else fStrength++; }
            promptLabel.Text = $"The design uses {fStrength} strength / ASD and {fService} service combination(s) of {m.Combinations.Count}. Press Check (F6) to design with them.";
        }

        /// <summary>Edit the members' design parameters; the dialog gets the selected members.</summary>
        private void EditDesignParameters() {
            var c = Canvas;
            if (c == null) return;
            if (c.Model.Members().Count == 0) { MessageBox.Show(this, "There are no members yet.", "Design parameters"); return; }
            // The dialog receives the whole model and the current selection; it returns null on
            // cancel.
            var rows = DesignParametersForm.Edit(this, c.Model, c.SelectedMembers());
            if (rows == null) return;
            string snap = c.Undo.Snapshot();
            // Each row writes its values to its own member.
            foreach (var r in rows) r.ApplyTo(r.Member);
            c.Undo.Push(snap);
            c.OnDesignSettingsEdited();
            UpdatePropertyGrid();
            promptLabel.Text = "Design parameters updated. Design → Check (F6) checks again with the last design analysis (the forces do not change).";
        }

        /// <summary>Design-check cache state: which members changed, the stamp/design objects seen, and whether any load-case analysis has run – so the Check commands agree on what Check will do, and the state isn't recomputed each time.</summary>
        private static bool AnalysedNow(DrawingCanvas c) { return c.ResultSets.Count > 0 && c.ResultSets.Exists(i => !c.ResultSets.IsModeShape(i)); }
        /// <summary>
        /// Returns the cached state while the canvas, the stamp, both design objects and the
        /// analysed flag are unchanged. AnalysedNow is true only when at least one result set is
        /// not a mode shape, so a model with mode shapes only counts as not analysed.
        /// </summary>
        private DesignCheckState DesignCheckFor(DrawingCanvas c) {
            bool analysed = AnalysedNow(c);
            if (_designCheck != null && _designCheckCanvas == c && _designCheckStampSeen == _designCheckStamp
                && _designCheckDesign == c.Design && _designCheckLast == c.LastDesign && _designCheckAnalysed == analysed) return _designCheck;
            var st = new DesignCheckState();
            var m = c.Model;
            // Nothing to design: Check is disabled with that reason.
            if (m.Members().Count == 0 && m.Areas().Count == 0) { st.Mode = DesignCheckMode.Disabled; st.Why = "there are no members or areas to design"; }
            else {
                string why;
                // Tries to recheck on the current design, else the last one. Reuse wins; otherwise
                // any static result means FromAnalysis; otherwise Disabled, with "not analysed"
                // when there is no design at all, or CanRecheck's own reason.
                bool recheck = DesignRecheck.CanRecheck(m, c.Design ?? c.LastDesign, out var changed, out why);
                st.Changed = changed;
                if (recheck) st.Mode = DesignCheckMode.Reuse;
                else if (analysed) st.Mode = DesignCheckMode.FromAnalysis;
                else { st.Mode = DesignCheckMode.Disabled; st.Why = (c.Design ?? c.LastDesign) == null ? "the model has not been analysed" : why; }
            }
            // Records everything the cache test above compares, so the next call can reuse this
            // state.
            _designCheck = st; _designCheckCanvas = c; _designCheckStampSeen = _designCheckStamp; _designCheckDesign = c.Design; _designCheckLast = c.LastDesign; _designCheckAnalysed = analysed;
            // The button's own tooltip is saved once, on the first call, so it can be put back
            // whenever Check is enabled again.
            if (_designRunTip == null) _designRunTip = btnDesignRun.ToolTipText;
            btnDesignRun.ToolTipText = st.Mode == DesignCheckMode.Disabled ? "Check is off: " + st.Why + ". Run the analysis (F5) first; Check (F6) then designs with its results." : _designRunTip;
            return st;
        }

        /// <summary>The "Check" design run: reuses the last design where it can, or first makes a design basis from the analysis results, then checks.</summary>
        private void RunDesign() {
            var c = Canvas;
            if (c == null) return;
            var m = c.Model;
            _analysesListed = false;
            if (m.Members().Count == 0 && m.Areas().Count == 0) { MessageBox.Show(this, "There are no members or areas to design.", "Design check"); return; }
            // Only Service combinations are ignored; any other type makes a design possible.
            bool anyDesign = false; foreach (var k in m.Combinations) if (k.Type != CombinationType.Service) anyDesign = true;
            if (!anyDesign) {
                MessageBox.Show(this, "The design uses the strength (LRFD) or ASD load combinations, and there are none yet.", "Design check", MessageBoxButtons.OK, MessageBoxIcon.Information);
                OfferCombinations(c);
                // Counted again after OfferCombinations, which may have added some.
                anyDesign = false; foreach (var k in m.Combinations) if (k.Type != CombinationType.Service) anyDesign = true;
                if (!anyDesign) return;
            }
            // P-Δ on: ask which steel stability check the design uses; cancelling stops the run.
            bool stabOk = !(m.PDelta && DesignEngine.StabilityChoiceSteel(m) && !AskStability(c));
            if (!stabOk) return;
            {
                // Computed after the stability choice, which may have changed the design settings.
                var check = DesignCheckFor(c);
                if (check.Mode == DesignCheckMode.Disabled) {
                    MessageBox.Show(this, "Check designs with the results of the analysis (F5), and there are none for the model as it is now: " + check.Why + ".\n\nRun the analysis (F5), then Check (F6).", "Design check", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // FromAnalysis first builds a design basis from the results, and a false return
                // stops the run; Reuse goes straight to the check.
                bool ok = check.Mode != DesignCheckMode.FromAnalysis || MakeDesignBasis(c);
                _analysesListed = false;
                if (!ok) return;
                CheckWithLastAnalysis(c, check.Changed);
                // Δ2/Δ1 > 1.5: the Effective Length Method is not permitted — after the result, offer the Direct Analysis Method, then check again.
                var lengthKey = c.Design;
                // Offered only after the result is shown. Yes changes the setting as an undo step
                // and runs the whole check again from the top.
                if (lengthKey != null && lengthKey.EffectiveLengthNotPermitted
                    && MessageBox.Show(this, $"The Effective Length Method is not permitted for this frame: Δ(second order)/Δ(first order) = {lengthKey.DriftRatio:0.###} > 1.5 "
                        + $"({lengthKey.DriftRatioOf}; {DesignEngine.EffectiveLengthLimitClause(c.Model.SteelCode)}). Every steel member shows the failed limit.\n\n"
                        + "Yes = switch to the Direct Analysis Method (Design → Codes → Stability) and check again.   No = keep this design.",
                        "Design check", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                { SetStability(c, SteelStabilityMethod.DirectAnalysis); RunDesign(); }
            }
        }

        /// <summary>The name of a steel stability check, for the prompt.</summary>
        private static string StabilityName(SteelStabilityMethod s) { return s == SteelStabilityMethod.DirectAnalysis ? "Direct Analysis Method" : s == SteelStabilityMethod.EffectiveLength ? "Effective Length Method" : "asked at the Check with P-Δ on"; }
        /// <summary>
        /// Unchanged: return, so no empty undo step is recorded.
        /// </summary>
        private void SetStability(DrawingCanvas c, SteelStabilityMethod s) {
            if (c.Model.SteelStability == s) return;
            string snap = c.Undo.Snapshot();
            c.Model.SteelStability = s;
            c.Undo.Push(snap);
            c.OnDesignSettingsEdited();
        }
        /// <summary>Ask which steel stability check the Check run uses: the Direct Analysis Method (recommended) or the Effective Length Method; false when cancelled.</summary>
        private bool AskStability(DrawingCanvas c) {
            var m = c.Model;
            // Only ECP205_26 gets its own clause labels; every other code is offered the AISC
            // 360-22 wording.
            bool cur = m.SteelCode == SteelDesignCode.Ecp205;
            var res = StabilityForm.Pick(this, m.SteelStability, cur ? "ECP 205-2026: design for stability" : "AISC 360-22: design for stability",
                new[] { "Direct Analysis Method (" + (cur ? "§3.5.1" : "Chapter C") + ") – recommended", "Effective Length Method (" + (cur ? "§3.5.2" : "Appendix 7.2") + ") – K as entered" },
                StabilityText(m, SteelStabilityMethod.DirectAnalysis), StabilityText(m, SteelStabilityMethod.EffectiveLength));
            // Null means the dialog was cancelled.
            if (!res.HasValue) return false;                   // the run was cancelled
            SetStability(c, res.Value);
            _analysesListed = true;
            promptLabel.Text = (cur ? "ECP 205-2026" : "AISC 360-22") + " stability: " + StabilityName(m.SteelStability) + " (Design → Codes → Stability changes it).";
            return true;
        }

        #endregion

    }
}
