/*
 * Runs the main window's report, picture, editing and design-file commands on the active
 * document's drawing canvas, and each one returns early when there is no canvas. Model edits share
 * one pattern: an undo snapshot is taken before the change, pushed once the change is made, and
 * the canvas is then told the model was edited. Report writing and result views start an analysis
 * or design on demand when none exists. While drawing, they borrow the canvas's load case, slab
 * component and result view and restore them afterwards. Designs are written beside a saved .sc3d
 * model and reopened with it, and an edit that would clear analysis results can be undone so the
 * results are kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.Tools;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class MainForm : Form, IRibbonCommandHost
    {
        /// <summary>
        /// Builds the design report for the whole design or only for the selected members and
        /// areas, running the design first when none exists. The report callback draws each picture
        /// by switching the active load case and slab component for a moment, so both are put back
        /// after every picture and again at the end, together with the result view.
        /// </summary>
        void WriteDesignReport()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            // RunDesign can leave Design null, so it is checked again before going on.
            if (c.Design == null) RunDesign();
            if (c.Design == null) return;
            DocumentForm doc = ActiveDoc;
            DesignResults previous = c.Design;
            List<Member> selMembers = c.SelectedMembers();
            List<AreaElement> selAreas = c.SelectedAreas();
            // whatSelected stays null when nothing is selected. For 1 member and 3 areas it reads
            // "1 member and 3 areas".
            string whatSelected = null;
            if (selMembers.Count > 0 || selAreas.Count > 0)
            {
                List<string> parts = new List<string>();
                if (selMembers.Count > 0) parts.Add(selMembers.Count + " member" + (selMembers.Count == 1 ? "" : "s"));
                if (selAreas.Count > 0) parts.Add(selAreas.Count + " area" + (selAreas.Count == 1 ? "" : "s"));
                whatSelected = string.Join(" and ", parts);
            }
            bool wasSelection;
            // The second argument tells the dialog whether area or punching results exist. When
            // wasSelection comes back true, the report is narrowed below.
            ReportOptions options = ReportOptionsForm.Ask(this, whatSelected,
                c.Design.Areas.Count > 0 || c.Design.Punching.Count > 0, out wasSelection);
            // A null options ends the command before any canvas state has been touched.
            if (options == null) return;
            if (wasSelection)
            {
                List<string> picked = new List<string>();
                foreach (Member m in selMembers) picked.Add(m.Id.ToString());
                // Member ids go into the title only for 1 to 12 selected members. Thirteen
                // members, or areas alone, give no list.
                string ids = selMembers.Count > 0 && selMembers.Count <= 12
                    ? " (" + string.Join(", ", picked) + ")" : "";
                // The ReferenceEquals tests below give the title its selection wording only when
                // Subset returns an object other than c.Design.
                previous = c.Design.Subset(new HashSet<Member>(selMembers), new HashSet<AreaElement>(selAreas),
                    "the selected " + whatSelected + ids);
            }
            string projectName = AppInfo.BaseName(doc.DisplayName) +
                (!ReferenceEquals(previous, c.Design) ? " design report (selection)" : " design report");
            // Kept before anything changes, so the finally block can put back the load case and
            // view whatever the report did.
            int keepCase = c.Model.ActiveLoadCaseId;
            ResultView keepView = c.ResultView;
            try
            {
                Cursor = Cursors.WaitCursor;
                Progress(options.Pictures ? "Report: drawing the pictures …" : "Report: writing …");
                SlabComponent keepSlab = c.SlabComponent;
                int pictures = 0;
                // DesignReport.Build calls this delegate once for each picture it needs, passing a
                // view, a result, an optional load case and a slab component. Every picture is
                // rendered at 1200 × 760.
                string report = DesignReport.Build(c.Model, previous, doc.DisplayName, (view, result, caseId, slab) =>
                {
                    Progress("Report: drawing picture " + (++pictures) + " (" + PictureName(view, result, c) + ") …");
                    // Without a case id, the picture uses the currently active case.
                    if (caseId.HasValue) c.Model.ActiveLoadCaseId = caseId.Value;
                    c.SlabComponent = slab;
                    // The inner finally restores the case and slab right after each picture, so a
                    // failed render does not leave the next picture, or the screen, on another
                    // case.
                    try { return c.RenderPicture(new Size(1200, 760), view, result, true); }
                    finally { c.Model.ActiveLoadCaseId = keepCase; c.SlabComponent = keepSlab; }
                }, options, Progress);
                promptLabel.Text = "Design report ready.";
                ReportViewerForm.ShowReport(this, report, projectName,
                    "Design report – " + doc.DisplayName + (!ReferenceEquals(previous, c.Design) ? " (selection)" : ""));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only file errors are shown here. Other exceptions pass up, while the outer
                // finally still restores the canvas.
                MessageBox.Show(this, ex.Message, "Design report", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                EndProgress();
                // Restored again here because the report can fail before any picture's own restore
                // runs, and the result view has no per-picture restore.
                c.Model.ActiveLoadCaseId = keepCase;
                c.ResultView = keepView;
                Cursor = Cursors.Default;
                c.Invalidate();
            }
        }
        /// <summary>
        /// Renders the current view at the canvas size. A missing canvas, or one narrower than 16
        /// pixels, gives null, which the callers treat as nothing to copy or save.
        /// </summary>
        Bitmap Picture()
        {
            DrawingCanvas c = Canvas; if (c == null || c.ViewSize.Width < 16) return null;
            return c.RenderPicture(c.ViewSize, null, null, false);
        }
        void CopyPicture()
        {
            using (Bitmap bmp = Picture())
            {
                // A null bitmap is allowed in a using, and the early return handles it.
                if (bmp == null) return;
                System.Windows.Forms.Clipboard.SetImage(bmp);
                promptLabel.Text = "Picture copied to the clipboard (" + bmp.Width + " × " + bmp.Height + "). Paste it into Word, PowerPoint, e-mail…";
            }
        }
        void SavePicture()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            // The suggested name is the document's base name plus "model", or the result view's
            // name in lower case, for example "<base name> deformed.png" for the Deformed view.
            using (SaveFileDialog sfd = new SaveFileDialog
            {
                Title = "Save picture",
                Filter = "PNG image (*.png)|*.png|JPEG image (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp",
                FileName = AppInfo.BaseName(ActiveDoc.DisplayName) + " " + (c.ResultView == ResultView.None ? "model" : c.ResultView.ToString().ToLowerInvariant()) + ".png"
            })
            {
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                // The picture is rendered only after the dialog closes, so it shows the view as it
                // is at that moment.
                using (Bitmap bmp = Picture())
                {
                    if (bmp == null) return;
                    System.Drawing.Imaging.ImageFormat fmt = System.Drawing.Imaging.ImageFormat.Png;
                    // FilterIndex is 1-based and follows the filter order: 1 is PNG, 2 is JPEG, 3
                    // is BMP, and any other value keeps PNG. The format follows the chosen filter,
                    // not the extension the user typed.
                    if (sfd.FilterIndex == 2) fmt = System.Drawing.Imaging.ImageFormat.Jpeg;
                    else if (sfd.FilterIndex == 3) fmt = System.Drawing.Imaging.ImageFormat.Bmp;
                    bmp.Save(sfd.FileName, fmt);
                    promptLabel.Text = "Picture saved: " + sfd.FileName;
                }
            }
        }
        /// <summary>
        /// Switches the shown result and clears any influence display. A view other than Model
        /// starts an analysis only when there are no results and none has been run on this canvas.
        /// </summary>
        void SetResultView(ResultView v)
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            c.ResultView = v; c.Influence = null; RefreshRibbon();
            if (v != ResultView.None && c.Results == null && !c.HasRunAnalysis) RunAnalysis();
            c.Invalidate();
        }
        /// <summary>
        /// A factor of zero resets the current scale to 1, and any other factor multiplies it, so 2
        /// doubles it and 0.5 halves it. The deformed view has its own factor, separate from the
        /// diagram factor every other view uses.
        /// </summary>
        void ScaleResults(double factor)
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            if (c.ResultView == ResultView.Deformed)
            {
                c.DeformFactor = factor == 0 ? 1 : c.DeformFactor * factor;
            }
            else
            {
                c.DiagramFactor = factor == 0 ? 1 : c.DiagramFactor * factor;
            }
            c.Invalidate();
        }
        /// <summary>
        /// Runs the analysis when no results exist, and opens a modeless results window only if
        /// results are then present.
        /// </summary>
        void ShowReport()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            if (c.Results == null) RunAnalysis();
            if (c.Results == null) return;
            new ResultsReportForm("Results – " + ActiveDoc.DisplayName, ResultRenderer.Report(c.Model, c.Results)).Show(this);
        }
        void EditMaterials()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            // Material.PresetUnits is a static setting, set to the model's display units before
            // every edit.
            Material.PresetUnits = DisplayUnits.Model;
            Dictionary<int, int> usage = new Dictionary<int, int>();
            // Counts how many sections use each material id before the counts go to the editor;
            // two sections on material 3 give usage[3] = 2.
            foreach (Section s in c.Model.Sections) usage[s.MaterialId] = usage.ContainsKey(s.MaterialId) ? usage[s.MaterialId] + 1 : 1;
            List<Material> result = MaterialEditor.Edit(this, c.Model.Materials, usage, c.Model.Units); if (result == null) return;
            // The snapshot is taken only after the editor returns a list, so a null result leaves
            // no undo entry.
            string before = c.Undo.Snapshot();
            // The list is replaced in place, so the model keeps the same list object.
            c.Model.Materials.Clear(); c.Model.Materials.AddRange(result);
            c.Undo.Push(before); c.OnModelEdited(false); UpdatePropertyGrid();
        }
        void EditGridLines()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            // The edited grid is copied into the model's existing grid object, and grid display is
            // switched on in all views if it was off.
            GridSystem result = GridSystemForm.Edit(this, c.Model.Grid, c.Model);
            if (result == null) return;
            // Read before CopyFrom, which would otherwise make it describe the new grid.
            bool wasEmpty = c.Model.Grid.IsEmpty;
            string before = c.Undo.Snapshot();
            c.Model.Grid.CopyFrom(result); c.Undo.Push(before);
            if (!_showGridLines) { _showGridLines = true; ApplyViewSettingsToAll(); }
            c.OnModelEdited(false);
            // a first grid on a model with no axes: bring the whole grid into view
            if (wasEmpty && !result.IsEmpty) c.ZoomExtents();
        }
        /// <summary>
        /// Opens the section editor as a single modeless window, and a second call only brings the
        /// open one forward. The editor works through the Host callbacks, which act on the canvas
        /// captured here, and each edit makes its own undo step.
        /// </summary>
        void EditSections()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            if (_sectionsForm != null && !_sectionsForm.IsDisposed) { _sectionsForm.Activate(); return; }
            // The select tool is set first. The click-assign tool is started later, from
            // StartClickAssign.
            if (_currentTool != "select") SetTool("select", false);
            Section selected = null;
            // Only the first selected member's section is preselected. With no selected member, 0
            // is passed.
            foreach (Member m in c.SelectedMembers()) { selected = c.Model.GetSection(m.SectionId); break; }
            SectionEditor.Host host = new SectionEditor.Host
            {
                Usage = () =>
                {
                    // Usage is counted again on every call, so it follows the edits made while the
                    // editor is open.
                    Dictionary<int, int> usage = new Dictionary<int, int>();
                    foreach (Member m in c.Model.Members())
                        usage[m.SectionId] = usage.ContainsKey(m.SectionId) ? usage[m.SectionId] + 1 : 1;
                    return usage;
                },
                ApplySections = list =>
                {
                    // The whole section list is replaced, and the tapers are resolved before the
                    // undo push so the step holds both.
                    string before = c.Undo.Snapshot();
                    c.Model.Sections.Clear(); c.Model.Sections.AddRange(list);
                    c.Model.ResolveTapers();                 // keep the tapers with the edit
                    c.Undo.Push(before); c.OnModelEdited(false); UpdatePropertyGrid();
                },
                ShowMembersOf = id =>
                {
                    // The editor can still call after the canvas is gone, and this guard stops
                    // work on a disposed canvas.
                    if (c.IsDisposed) return;
                    c.Highlighted.Clear();
                    // An id of 0 or less only clears the highlight.
                    if (id > 0)
                    {
                        foreach (Member m in c.Model.Members())
                            if (m.SectionId == id) c.Highlighted.Add(m);
                    }
                    c.Invalidate();
                },
                // give the selected members the section; role/kind only where the user chose one
                AssignToSelection = (id, kind, role) =>
                {
                    List<Member> sel = c.SelectedMembers();
                    // With no selection nothing changes, no undo step is pushed, and 0 is
                    // returned.
                    if (sel.Count == 0) return 0;
                    string before = c.Undo.Snapshot();
                    foreach (Member m in sel)
                    {
                        m.SectionId = id;
                        // A null kind or role leaves that member value as it was.
                        if (kind != null) m.Kind = kind.Value;
                        if (role != null) m.DesignRole = role.Value;
                    }
                    c.Undo.Push(before); c.OnModelEdited(false); c.OnSelectionChanged(); UpdatePropertyGrid();
                    return sel.Count;
                },
                StartClickAssign = (id, kind, role) =>
                {
                    DocumentForm doc = ActiveDoc;
                    // Ignored when another document has become active since the editor opened, so
                    // the tool is never set on the wrong canvas.
                    if (doc == null || doc.Canvas != c) return;
                    // The cast needs the document's "section" tool to be an AssignSectionTool.
                    // Preset hands it the section, kind and role to apply on each click.
                    SetTool("section", false);
                    ((AssignSectionTool)doc.Tools["section"]).Preset(id, kind, role);
                    UpdateStatus();
                },
                Closed = () => _sectionsForm = null
            };
            // Held in _sectionsForm until the Closed callback sets it back to null.
            _sectionsForm = SectionEditor.Open(this, c.Model.Sections, c.Model.Materials, selected != null ? selected.Id : 0, host);
            SectionEditor owned = _sectionsForm;
            // owned is captured so this handler closes this window even if _sectionsForm later
            // points to another one.
            c.Disposed += (s, e) => { if (!owned.IsDisposed) owned.Close(); };
        }
        void EditShellSections()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            DrawingModel m = c.Model;
            List<AreaElement> shells = new List<AreaElement>();
            // Only area elements in the selection are collected, and every other selected item is
            // ignored.
            foreach (IModelItem item in c.Selection)
                if (item is AreaElement a) shells.Add(a);

            ShellSectionsForm.Result result = ShellSectionsForm.Edit(this, m, shells.Count);
            if (result == null) return;

            string before = c.Undo.Snapshot();
            m.ShellSections.Clear(); m.ShellSections.AddRange(result.Sections);
            // An AssignId of 0 or less gives no section to the selected areas, but the new list is
            // still stored.
            if (result.AssignId > 0)
                foreach (AreaElement a in shells) a.ShellSectionId = result.AssignId;
            // Applied after both the list and the assignments change, and before the undo push.
            m.ApplyShellSections();
            c.Undo.Push(before); c.OnModelEdited(false); UpdatePropertyGrid();

            ShellSection given = m.GetShellSection(result.AssignId);
            // When no section was given, or its id is not found, the message falls back to the
            // section count and a hint.
            promptLabel.Text = given != null
                ? "Shell section " + given.Name + " given to " + shells.Count + " area(s): " +
                  DisplayUnits.Text(given.Thickness, UnitKind.Length, "0.###") + ", " + given.ReinforcementText + "."
                : m.ShellSections.Count + " shell section(s). Select areas and use Shell sections → OK and give it …, " +
                  "or set Shell section ID in the property panel.";
        }
        void FlipMembers()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            List<Member> sel = c.SelectedMembers();
            if (sel.Count == 0) { MessageBox.Show(this, "Select the members to flip first.", "Flip members"); return; }
            string before = c.Undo.Snapshot();
            int done = 0, skipped = 0;
            foreach (Member m in sel)
                if (m.Reverse()) done++; else skipped++;
            // An undo step is pushed only when at least one member was flipped. The edit and
            // selection refresh run either way.
            if (done > 0) c.Undo.Push(before);
            c.OnModelEdited(false); c.OnSelectionChanged();
            promptLabel.Text = done + " member(s) flipped (start ↔ end; a tapered section now starts at the other end)." +
                (skipped > 0 ? " " + skipped + " spline(s) cannot be flipped." : "");
            if (skipped > 0)
                MessageBox.Show(this, skipped + " spline member(s) cannot be flipped. Draw them again from the other end.", "Flip members");
        }
        void ConnectMembers()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            List<Member> sel = c.SelectedMembers();
            string before = c.Undo.Snapshot();
            // with a selection, only those members are given joints
            int added = c.Model.ConnectIntersections(sel.Count > 0 ? (IEnumerable<Member>)sel : null);
            // When no joint is added, the snapshot is dropped and nothing is refreshed, so the
            // undo history is unchanged.
            if (added == 0)
            {
                promptLabel.Text = "Connect: no crossing members without a joint" + (sel.Count > 0 ? " (selected members)." : ".");
                return;
            }
            c.Undo.Push(before);
            c.OnModelEdited(false); c.OnSelectionChanged();
            promptLabel.Text = "Connect: " + added + " joint node(s) added where members cross; the members are connected there " +
                "but stay whole" + (sel.Count > 0 ? " (selected members)." : " (whole model).");
        }
        void MergeNodes()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            string before = c.Undo.Snapshot();
            // The tolerance is the larger of a millionth of the grid spacing and the model's
            // geometry tolerance. Spacing 5 with tolerance 0.001 gives max(0.000005, 0.001) =
            // 0.001.
            int merged = c.Model.MergeCoincidentNodes(Math.Max(c.Plane.GridSpacing * 1e-6, c.Model.GeometryTolerance));
            // Pruned right after the merge and before the selection-changed call, so the refresh
            // sees only what the merge left.
            c.PruneSelection();
            // An undo step is pushed even when no node was merged.
            c.Undo.Push(before);
            c.OnModelEdited(false); c.OnSelectionChanged();
            MessageBox.Show(this, merged + " node(s) merged.", "Merge nodes", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Renumbers the model as one undoable step and refreshes the views and the selection.
        /// </summary>
        void Renumber()
        {
            DrawingCanvas c = Canvas; if (c == null) return;
            string before = c.Undo.Snapshot();
            c.Model.Renumber();
            c.Undo.Push(before);
            c.OnModelEdited(false); c.OnSelectionChanged();
        }

        /// <summary>
        /// Returns true when the document may be closed: it is clean, the user answers No, or the
        /// user answers Yes and the save succeeds. Cancel, or a failed save after Yes, returns
        /// false.
        /// </summary>
        bool ConfirmDiscard(DocumentForm doc)
        {
            if (!doc.Dirty) return true;
            doc.Activate();
            DialogResult r = MessageBox.Show(this,
                "Save changes to " + doc.DisplayName + "?", "SOLLAVIK.Frame 3D",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (r == DialogResult.Cancel) return false;
            return !(r == DialogResult.Yes && !Save(doc, false));
        }

        void OpenFile()
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = OpenFilter, Multiselect = true })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                foreach (string f in dlg.FileNames) OpenPath(f);
            }
        }

        /// <summary>
        /// Returning true agrees to clear the analysis results. With changeMade the edit is already
        /// applied, so No undoes it through RestoreResultsModel. Otherwise, for a move or copy not
        /// yet made, No only keeps the results.
        /// </summary>
        bool Canvas_ResultsAboutToClear(DrawingCanvas c, bool changeMade)
        {
            int kept = 0;
            // Mode-shape sets are left out of the count in the title, so 3 sets of which 1 is a
            // mode shape show as 2.
            for (int i = 0; i < c.ResultSets.Count; i++) if (!c.ResultSets.IsModeShape(i)) kept++;
            string message = changeMade
                ? "This change makes the analysis results out of date: the old results will be cleared.\n\n" +
                  "Yes = keep the change and clear the results (run the analysis again with F5).\n" +
                  "No = undo the change and keep the results."
                : "Moving or copying changes the model: the old analysis results will be cleared.\n\n" +
                  "Yes = clear the results; then drag again.\n" +
                  "No = keep the results (nothing is moved).";
            DialogResult a = MessageBox.Show(this, message,
                "Analysis results (" + kept + " result set(s))", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (a == DialogResult.Yes)
            {
                promptLabel.Text = "The analysis results were cleared. Press F5 to analyse again.";
                return true;                               // the canvas clears them
            }
            if (changeMade) RestoreResultsModel(c);
            return false;
        }

        /// <summary>The change made before a confirmation would clear the results is undone: the model is the one the last analysis used
        /// again, and the results are the same ones — rebound to the restored model, so they keep working.</summary>
        void RestoreResultsModel(DrawingCanvas c)
        {
            ResultStore previous = c.ResultSets;
            string previousJson = c.ResultsModelJson;
            // The shown set is remembered by title, not by index, and its index is found again
            // after rebinding.
            string showingTitle = c.SelectedResultIndex >= 0 && c.SelectedResultIndex < previous.Count
                ? previous.Title(c.SelectedResultIndex) : null;
            ResultView showingView = c.ResultView;

            // Escape runs first. Without a saved results model, nothing more is done.
            c.Escape();
            if (previousJson == null) return;
            // The model is reloaded from the JSON the last analysis used, then AfterModelReplaced
            // lets the canvas catch up before rebinding.
            c.Model.LoadJson(previousJson);
            c.AfterModelReplaced();

            string notKept;
            // If Rebind fails or leaves no sets, the results are dropped, and notKept, or the note
            // about mode shapes, explains why.
            if (!previous.Rebind(c.Model, out notKept) || previous.Count == 0)
            {
                c.SetResultStore(null, 0, false);
                promptLabel.Text = "The change was undone, but the results could not be kept (" +
                                   (notKept ?? "only mode shapes were shown; they are not kept") + "). Press F5.";
            }
            else
            {
                // A negative IndexOf result becomes 0, the first result set.
                int shown = Math.Max(0, previous.IndexOf(showingTitle));
                c.SetResultStore(previous, shown, true);
                c.ResultView = showingView;
                promptLabel.Text = "The change was undone; the analysis results are kept.";
            }
            UpdatePropertyGrid();
            UpdateAll();
        }

        /// <summary>Designs with the forces of the last analysis, without solving (nothing changed in the model).</summary>
        void CheckWithLastAnalysis(DrawingCanvas c, List<Member> changed)
        {
            // The basis is the current design or, when there is none, the last design kept on the
            // canvas.
            DesignResults basis = c.Design ?? c.LastDesign;
            bool emptyBasis = basis != null && basis.Members.Count == 0 && basis.Areas.Count == 0;
            // lastRun is also true when there is no basis at all. It only chooses which warning is
            // shown afterwards.
            bool lastRun = c.Design == null && !emptyBasis;
            try
            {
                Cursor = Cursors.WaitCursor;
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                // The progress range is set to 1000 before DesignRecheck reports through Progress
                // and DesignProgress.
                BeginProgress(1000);
                DesignResults result = DesignRecheck.Run(c.Model, basis, Progress, DesignProgress);
                sw.Stop();
                c.Design = result;
                // The design is written beside the model before the view switches, and the
                // returned text is added at the end of the status line.
                string saved = SaveDesignAfterRun(c, result);
                c.ResultView = ResultView.Design; RefreshRibbon(); c.Invalidate();
                int supported = 0, failed = 0; double maxRatio = 0;
                // Only supported members count toward passes and failures. Unsupported areas are
                // left out of the highest ratio, while every punching check counts.
                foreach (MemberDesign d in result.Members)
                {
                    if (!d.Supported) continue;
                    supported++;
                    if (!d.Passes) failed++;
                    maxRatio = Math.Max(maxRatio, d.MaxRatio);
                }
                foreach (AreaDesign a in result.Areas)
                    if (a.Supported) maxRatio = Math.Max(maxRatio, a.MaxRatio);
                foreach (PunchingCheck p in result.Punching)
                    maxRatio = Math.Max(maxRatio, p.Ratio);
                // A non-null _designBasisLine replaces the standard wording, which shows only the
                // part of the method title before the first '–'. It is cleared right after use and
                // again in finally, so it never reaches the next check.
                string basisText = _designBasisLine != null
                    ? "Designed (" + _designBasisLine + "; check " + sw.ElapsedMilliseconds + " ms): "
                    : "Checked again with the design forces of the last Check (nothing solved; " +
                      DesignEngine.MethodTitle(c.Model, result.Method).Split('–')[0].Trim() +
                      "; " + sw.ElapsedMilliseconds + " ms): ";
                _designBasisLine = null;
                promptLabel.Text = basisText +
                    (failed == 0 ? "all " + supported + " members pass"
                     : failed + " of " + supported + " members FAIL") +
                    BasePlateSummary(result) + ConnectionSummary(result) +
                    ", highest member ratio " + maxRatio.ToString("0.00") + "." +
                    (changed.Count > 0
                        ? " " + changed.Count + " member(s) have another section than analysed – their forces are approximate; run the analysis (F5) and Check (F6) for exact forces."
                        : "") + saved;
                if (changed.Count > 0)
                    MessageBox.Show(this, result.Warnings[0] + "\n\nFor exact forces: run the analysis (F5), then Check (F6).",
                        "Design check", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else if (lastRun)
                    MessageBox.Show(this, "Checked with the last analysis: no new analysis was made.\n\n" +
                        "The forces are those of the last design analysis. That is exact for changes of design parameters and material strengths, " +
                        "which do not change the forces.", "Design check", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (AnalysisException ex) { MessageBox.Show(this, ex.Message, "Design check", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { EndProgress(); Cursor = Cursors.Default; _designBasisLine = null; }
        }



        // ================= design (.sc3d.des) =================

        /// <summary>After a design run on a saved model, writes the design next to the model (`model.sc3d.des`).</summary>
        string SaveDesignAfterRun(DrawingCanvas c, DesignResults d)
        {
            DocumentForm doc = ActiveDoc;
            string path = doc != null ? doc.FilePath : null;
            // Unsaved models, and paths not ending in .sc3d in any letter case, keep the design
            // only in memory. Every returned text starts with a space so it can be added to the
            // status line.
            if (path == null || !path.EndsWith(".sc3d", StringComparison.OrdinalIgnoreCase)) return " Save the model to keep the design with it.";
            // CanSave supplies the reason text when the design cannot be stored.
            if (!SOLLAVIK.Frame3D.Design.DesignFile.CanSave(d, out string why)) return " The design is not kept in a file (" + why + ").";
            try
            {
                Progress("Design: writing the design file …");
                bool frozen = !doc.Dirty && File.Exists(path);   // the design agrees with the model on disk: keep them together
                // When the file on disk is current, its saved text is stored with the design.
                // Otherwise the current model JSON is used, and the message asks the user to save
                // the model.
                string json = frozen ? File.ReadAllText(path) : c.Model.ToJson();
                string desPath = SOLLAVIK.Frame3D.Design.DesignFile.PathFor(path);
                if (!SOLLAVIK.Frame3D.Design.DesignFile.Save(desPath, c.Model, d, json))
                    return " The design could not be written next to the model; it is kept until the Model is closed.";
                return " Design written to " + Path.GetFileName(desPath) + (frozen ? "." : " – save the model so that it goes with it.");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only file errors become messages, and other exceptions pass up.
                return " The design could not be written next to the model (" + ex.Message + ").";
            }
        }

        /// <summary>
        /// Opens the design stored beside path for the model loaded from json, and does nothing if
        /// that file does not exist. Each outcome except the catch-all is added to the existing
        /// status text instead of replacing it.
        /// </summary>
        void LoadSavedDesign(DrawingCanvas c, string path, string json)
        {
            string desPath = SOLLAVIK.Frame3D.Design.DesignFile.PathFor(path);
            if (!File.Exists(desPath)) return;
            string why;
            try
            {
                DesignResults d = SOLLAVIK.Frame3D.Design.DesignFile.Open(desPath, c.Model, json, out why);
                string w = promptLabel.Text;
                // A null design means it was not taken, and why holds the reason.
                if (d == null) { promptLabel.Text = (w.Length > 0 ? w + " " : "") + "Saved design not used: " + why + " Run Design → Check (F6)."; return; }
                if (d.OldRules)
                {
                    c.Design = d; c.Design = null;           // OldRules: ask about the upgrade later
                    promptLabel.Text = (w.Length > 0 ? w + " " : "") + why;
                    return;
                }
                c.Design = d;   // with ResultView unchanged (results or mode shapes): use Design → Show
                promptLabel.Text = (w.Length > 0 ? w + " " : "") + "Saved design opened (" + d.Members.Count + " members" +
                    (d.Areas.Count > 0 ? ", " + d.Areas.Count + " areas" : "") + ", " + d.Time.ToString("g") + ") – " +
                    "Design → Show, Report.";
            }
            catch (Exception ex)
            {
                promptLabel.Text = "Saved design not used: " + ex.Message;
            }
        }

        /// <summary>
        /// Writes the current design beside the saved model, with json as the model text stored
        /// with it.
        /// </summary>
        void SaveDesign(DrawingCanvas c, string path, string json)
        {
            string desPath = SOLLAVIK.Frame3D.Design.DesignFile.PathFor(path);
            try
            {
                DesignResults d = c.Design;
                string why;
                bool saved = d != null && SOLLAVIK.Frame3D.Design.DesignFile.CanSave(d, out why) &&
                             SOLLAVIK.Frame3D.Design.DesignFile.Save(desPath, c.Model, d, json);
                // When nothing was saved, a leftover design file is deleted unless it is the file
                // the current design came from, compared by full path with letter case ignored.
                if (!saved && File.Exists(desPath) &&
                    (d == null || d.Store == null || !string.Equals(Path.GetFullPath(d.Store.FilePath), Path.GetFullPath(desPath), StringComparison.OrdinalIgnoreCase)))
                    File.Delete(desPath);   // an old design of another model: do not mix them
            }
            catch (Exception ex)
            {
                // Any exception here is only a warning, because the model itself has already been
                // saved.
                MessageBox.Show(this, "The model was saved, but its design could not be:\n" + ex.Message, "Save", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
