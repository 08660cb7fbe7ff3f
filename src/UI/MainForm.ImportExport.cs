/*
 * Holds the main window's file exchange commands and a set of selection and local-axis commands.
 * Every import follows the same path: a file dialog picks the file, the active document or a new
 * one is the target, and the canvas undo state is captured as a snapshot before the importer
 * writes straight into the model. On failure that snapshot is loaded back into the model. On
 * success the same snapshot is pushed as one undo step and the canvas, load case combo and
 * property grid are refreshed. Exports read the active model, hand it to the format writers, and
 * report write errors in a message box. The selection and axis commands work on the active
 * canvas's selection, switch to the Select tool where needed, and wrap every edit in a snapshot
 * followed by EndChange.
 */
using System;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.IO;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using OpenTK.WinForms;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>Main window: ribbon, document tabs with a canvas each, and the property grid.</summary>
    public partial class MainForm : Form, IRibbonCommandHost
    {
        /// <summary>Import a DXF drawing into the active model (or a new one): lines, arcs and polylines become members, plane faces become areas.</summary>
        private void ImportDxf()
        {
            // Both are declared outside the using block so they are still available after the
            // dialog is disposed.
            string text, path;
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "DXF drawing (*.dxf)|*.dxf|All files (*.*)|*.*" })
            {
                // Cancelling returns before any document is created or changed.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                path = dlg.FileName;
                try
                {
                    // The whole file is read up front; a read error is reported and nothing else
                    // happens.
                    text = File.ReadAllText(path);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(this, ex.Message, "Import DXF", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // A file that starts with this header is refused before the options dialog is shown or
            // a document is chosen.
            if (text.StartsWith("AutoCAD Binary DXF"))
            {
                MessageBox.Show(this,
                    "This is a binary DXF file. Save it from the CAD program as an ASCII DXF (any version) and import that.",
                    "Import DXF", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // FileUnits gives null when the file does not state a unit, which decides both the
            // preselected entry and the wording of the prompt.
            DxfUnit? fileUnit = Dxf.FileUnits(text);
            // Array.IndexOf gives -1 for a unit that is not in DxfUnits; the preselection below is
            // clamped to 0 with Math.Max.
            int unitIndex = fileUnit.HasValue ? Array.IndexOf(DxfUnits, fileUnit.Value) : ShownDxfUnit();
            // Ask returns null on cancel, otherwise the dialog's values by position: 0 unit index,
            // 1 plane, 2 merge distance, 3 layers-as-groups flag, 4 areas flag, 5 thickness, 6
            // points flag.
            double[]? v = DxfImportForm.Ask(this,
                (fileUnit.HasValue
                    ? "The file says its drawing unit is " + DxfUnitNames[unitIndex].ToLowerInvariant() + ". "
                    : "The file does not say its drawing unit: choose it. ") +
                "LINEs, ARCs and polylines become members (end points closer than the merge distance share a node); 3DFACEs and closed polylines that are plane become shell areas. " +
                "Blocks, splines, circles and text are not read. For an elevation drawn flat, choose the front or side view so that the drawing's Y becomes the height (Z).",
                DxfUnitNames, Math.Max(0, unitIndex));
            if (v is null) return;
            // The import goes into the active document, or into a new one when none is open; if no
            // document results, nothing happens.
            DocumentForm? doc = ActiveDoc ?? NewDocument();
            if (doc is null) return;
            DrawingCanvas c = doc.Canvas;
            // The flags are stored as doubles, so any non-zero value such as 1 counts as true.
            DxfImportOptions options = new DxfImportOptions
            {
                Unit = DxfUnits[(int)v[0]],
                Plane = (DxfPlane)(int)v[1],
                MergeTolerance = v[2],
                LayersAsGroups = v[3] != 0,
                Areas = v[4] != 0,
                Thickness = v[5],
                Points = v[6] != 0
            };
            // The snapshot must be taken before Dxf.Import, because the import adds to c.Model
            // directly and the snapshot is the only way back.
            string snap = c.Undo.Snapshot();
            DxfImportResult result;
            try
            {
                result = Dxf.Import(c.Model, text, options);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is ArgumentException)
            {
                // Loading the snapshot back removes whatever the import had already added before
                // it failed.
                c.Model.LoadJson(snap);
                MessageBox.Show(this, "The file could not be read as a DXF drawing: " + ex.Message, "Import DXF",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // When the importer found nothing, no undo step is pushed. The skipped keys, when
            // there are any, name what the file held instead.
            if (result.Members.Count == 0 && result.Areas.Count == 0 && result.Nodes == 0)
            {
                MessageBox.Show(this,
                    "Nothing was imported: the file has no lines, arcs, polylines, faces or points in its ENTITIES section" +
                    (result.Skipped.Count > 0 ? " (only " + string.Join(", ", result.Skipped.Keys) + ")" : "") + ".",
                    "Import DXF", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The pre-import snapshot is pushed only now, so a single Undo removes the whole
            // import.
            c.Undo.Push(snap);
            c.OnModelEdited(false);
            // The selection is replaced by exactly the new members and areas, so they can be given
            // sections and materials at once; OnSelectionChanged is raised once after the bulk
            // add.
            c.Selection.Clear();
            foreach (Member m in result.Members) c.Selection.Add(m);
            foreach (AreaElement a in result.Areas) c.Selection.Add(a);
            c.OnSelectionChanged();
            c.ZoomExtents();
            UpdatePropertyGrid();
            promptLabel.Text = $"DXF imported from {Path.GetFileName(path)}: {result.Summary}. The new items are selected – give them sections and materials in the property panel; supports and loads are not in a DXF.";
        }

        /// <summary>Import a SAF workbook or a SAP2000 text file into the active model (or a new one).</summary>
        private void ImportOther(bool saf)
        {
            string title = saf ? "Import SAF" : "Import SAP2000";
            string path;
            using (OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = saf
                    ? "SAF workbook (*.xlsx)|*.xlsx|All files (*.*)|*.*"
                    : "SAP2000 text file (*.s2k;*.$2k)|*.s2k;*.$2k|All files (*.*)|*.*"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                path = dlg.FileName;
            }
            // The target is the same as for DXF: the active document, or a new one when none is
            // open.
            DocumentForm? doc = ActiveDoc ?? NewDocument();
            if (doc is null) return;
            DrawingCanvas c = doc.Canvas;
            string snap = c.Undo.Snapshot();
            ExchangeResult result;
            try
            {
                // The finally block restores the cursor on every path, including the early return
                // from the catch.
                Cursor = Cursors.WaitCursor;
                if (saf)
                {
                    using FileStream stream = File.OpenRead(path);
                    result = Saf.Import(c.Model, stream);
                }
                else result = Sap2000.Import(c.Model, File.ReadAllText(path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException
                                       || ex is System.Xml.XmlException || ex is InvalidDataException)
            {
                // Besides restoring the snapshot, OnModelEdited is called so that the canvas
                // redraws the restored model.
                c.Model.LoadJson(snap);
                c.OnModelEdited(false);
                MessageBox.Show(this, ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // The library check runs on the imported model before the load case check below.
            c.Model.EnsureLibraries();
            // If the active load case id no longer names a case after the import, the first load
            // case becomes active, so the rest of the window never points at a missing case.
            if (c.Model.GetLoadCase(c.Model.ActiveLoadCaseId) is null) c.Model.ActiveLoadCaseId = c.Model.LoadCases[0].Id;
            c.Undo.Push(snap);
            c.OnModelEdited(false);
            c.ZoomExtents();
            // The load case combo is refreshed because the import may have added or replaced load
            // cases.
            RefreshLoadCaseCombo();
            UpdatePropertyGrid();
            promptLabel.Text = $"{(saf ? "SAF" : "SAP2000")} model imported from {Path.GetFileName(path)}: {result.Summary}.";
            // The details box appears only when there are warnings or skipped items; otherwise the
            // status line is the only report.
            if (result.Warnings.Count > 0 || result.Skipped.Count > 0)
            {
                List<string> lines = new List<string>(result.Warnings);
                foreach (KeyValuePair<string, int> skipped in result.Skipped)
                    lines.Add($"Not taken over: {skipped.Key} ({skipped.Value}).");
                // Only the text before the first ';' of the summary is shown here, so a summary
                // "A; B" is reported as "Imported: A.".
                MessageBox.Show(this, "Imported: " + result.Summary.Split(';')[0] + ".\n\n" + string.Join("\n", lines),
                    title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>Import a STAAD.Pro input file into the active model if it is untouched, otherwise into a new one.</summary>
        private void ImportStaad()
        {
            string path;
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "STAAD.Pro input file (*.std)|*.std|All files (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                path = dlg.FileName;
            }
            // Unlike the other imports, an existing document is reused only while it is pristine;
            // any other case, including no open document, gets a new one.
            DocumentForm? doc = ActiveDoc is not null && ActiveDoc.IsPristine ? ActiveDoc : NewDocument();
            if (doc is null) return;
            DrawingCanvas c = doc.Canvas;
            string snap = c.Undo.Snapshot();
            ExchangeResult result;
            try
            {
                Cursor = Cursors.WaitCursor;
                // A model with no members, areas or nodes is cleared before the import, so the
                // import starts from Clear's state and not from whatever else the empty model
                // held.
                if (c.Model.Members().Count == 0 && c.Model.Areas().Count == 0 && c.Model.Nodes.Count == 0) c.Model.Clear();
                result = Staad.Import(c.Model, File.ReadAllText(path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException)
            {
                c.Model.LoadJson(snap);
                c.OnModelEdited(false);
                MessageBox.Show(this, ex.Message, "Import STAAD.Pro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            c.Model.EnsureLibraries();
            if (c.Model.GetLoadCase(c.Model.ActiveLoadCaseId) is null) c.Model.ActiveLoadCaseId = c.Model.LoadCases[0].Id;
            c.Undo.Push(snap);
            c.OnModelEdited(false);
            c.ZoomExtents();
            RefreshLoadCaseCombo();
            UpdatePropertyGrid();
            // This import also refreshes the ribbon, which the SAF and SAP2000 path does not do.
            RefreshRibbon();
            promptLabel.Text = $"STAAD.Pro model imported from {Path.GetFileName(path)}: {result.Summary}.";
            List<string> lines = new List<string>(result.Warnings);
            foreach (KeyValuePair<string, int> skipped in result.Skipped)
                lines.Add($"Not taken over: {skipped.Key} ({skipped.Value}).");
            // This report is always shown, even with no warnings or skipped items.
            MessageBox.Show(this,
                "Imported: " + result.Summary.Split(';')[0] + "." + (lines.Count > 0 ? "\n\n" + string.Join("\n", lines) : ""),
                "Import STAAD.Pro", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Write the active model as a SAF workbook or a SAP2000 text file.</summary>
        private void ExportOther(bool saf)
        {
            DocumentForm? doc = ActiveDoc;
            if (doc is null) return;
            string title = saf ? "Export SAF" : "Export SAP2000";
            // TrimEnd removes the trailing '*' and spaces from the tab name, so "Frame *" gives
            // "Frame" before BaseName is applied.
            string baseName = AppInfo.BaseName(doc.DisplayName.TrimEnd('*', ' '));
            using SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = saf ? "SAF workbook (*.xlsx)|*.xlsx" : "SAP2000 text file (*.s2k)|*.s2k",
                FileName = baseName + (saf ? " SAF.xlsx" : ".s2k")
            };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // The SAF writer fills an open stream, while the SAP2000 writer returns the whole
                // file as a string.
                if (saf)
                {
                    using FileStream stream = File.Create(dlg.FileName);
                    Saf.Export(doc.Canvas.Model, stream);
                }
                else File.WriteAllText(dlg.FileName, Sap2000.Export(doc.Canvas.Model));
                promptLabel.Text = (saf
                    ? "SAF workbook written (open it in RISA-3D with File → Import → SAF): "
                    : "SAP2000 text file written (open it in SAP2000 with File → Import → SAP2000 .s2k Text File): ") + dlg.FileName;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, "The file could not be written (is it open in another program?)\n\n" + ex.Message,
                    title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Write the active model as an ASCII DXF drawing in the chosen unit.</summary>
        private void ExportDxf()
        {
            DocumentForm? doc = ActiveDoc;
            if (doc is null) return;
            DrawingModel model = doc.Canvas.Model;
            // Ask returns the chosen index into DxfUnits, or a negative number when the dialog is
            // cancelled.
            int unit = DxfExportForm.Ask(this,
                "Members as LINEs (arcs as arcs, splines as 3D polylines), areas as 3DFACEs or closed 3D polylines, openings and nodes on layers of their own (supports on SUPPORTS); one layer per member group. " +
                "The file is ASCII DXF R12, which every CAD program opens.",
                DxfUnitNames, ShownDxfUnit());
            if (unit < 0) return;
            using SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "DXF drawing (*.dxf)|*.dxf",
                FileName = AppInfo.BaseName(doc.DisplayName.TrimEnd('*', ' ')) + ".dxf"
            };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // The unit chosen in the dialog is passed to the writer, and the status line
                // repeats it in lower case.
                File.WriteAllText(dlg.FileName, Dxf.Export(model, DxfUnits[unit]));
                promptLabel.Text = "DXF written (" + DxfUnitNames[unit].ToLowerInvariant() + "): " + dlg.FileName;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, "The file could not be written (is it open in the CAD program?)\n\n" + ex.Message,
                    "Export DXF", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Write the results (without mode shapes) to an Excel workbook and open it; analyses first if needed.</summary>
        private void ExportExcel()
        {
            DocumentForm? doc = ActiveDoc;
            if (doc is null) return;
            DrawingCanvas c = doc.Canvas;
            // With no results the analysis is run first; the second check stops the command if
            // there are still none, for example when the analysis did not complete.
            if (c.ResultSets.Count == 0) RunAnalysis();
            if (c.ResultSets.Count == 0) return;
            string name = doc.DisplayName.TrimEnd('*', ' ');
            using SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "Excel workbook (*.xlsx)|*.xlsx",
                FileName = AppInfo.BaseName(name) + " results.xlsx"
            };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                ResultStore store = c.ResultSets;
                // Mode shape results are left out, so the workbook holds only the static and
                // envelope results.
                IReadOnlyList<AnalysisResult> results = store.Subset(i => !store.IsModeShape(i));
                ResultsExport.Workbook(c.Model, results, name).Save(dlg.FileName);
                promptLabel.Text = "Excel workbook written: " + dlg.FileName;
                try
                {
                    // The workbook is opened with the program Windows associates with .xlsx. Any
                    // failure here is ignored, because the file has already been written.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
                }
                catch
                {
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, "The file could not be written (is it open in Excel?)\n\n" + ex.Message,
                    "Export to Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Write the model and its single-case results as an exchange JSON file; analyses first if needed.</summary>
        private void ExportExchangeJson()
        {
            DocumentForm? doc = ActiveDoc;
            if (doc is null) return;
            DrawingCanvas c = doc.Canvas;
            // Unlike the Excel export, this goes on without results, and the file then holds the
            // model only.
            if (c.ResultSets.Count == 0) RunAnalysis();
            using SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "JSON (*.json)|*.json",
                FileName = AppInfo.BaseName(doc.DisplayName.TrimEnd('*', ' ')) + " exchange.json"
            };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            ResultStore store = c.ResultSets;
            // Envelopes and mode shapes are excluded. When nothing remains, null is passed, so the
            // writer gets no results.
            IReadOnlyList<AnalysisResult> results = store.Subset(i => !store.Info(i).IsEnvelope && !store.IsModeShape(i));
            // new UTF8Encoding(false) writes UTF-8 without a byte order mark.
            try
            {
                File.WriteAllText(dlg.FileName, ResultsExport.ExchangeJson(c.Model, results.Count > 0 ? results : null), new UTF8Encoding(false));
                promptLabel.Text = "Exchange file written: " + dlg.FileName +
                                   " (model in kN and m with E, G, A, Iyy, Izz, J and local axes per member, loads per case, combinations and results).";
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, "The file could not be written (is it open in another program?)\n\n" + ex.Message,
                    "Export exchange file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void tabFile_Click(object? sender, EventArgs e)
        {

        }

        // ---- The same command surface for the ribbon (in the main window) and the dockable panels ----

        /// <summary>The member groups of the active model.</summary>
        private List<string> ActiveGroupNames() =>
            Canvas is null ? new List<string>() : MemberGroups.Names(Canvas.Model);

        private void ActivateDocument(Form doc) => doc.Activate();

        private void CloseDocument(Form doc) => doc.Close();

        /// <summary>
        /// Used for messages during long work on the UI thread.
        /// </summary>
        private void ShowProgress(string message)
        {
            promptLabel.Text = message;
            // Refresh repaints the status strip at once, so the message appears before the long
            // work blocks the message loop.
            statusStrip.Refresh();
        }

        /// <summary>Step the node and member labels to the next or previous text size.</summary>
        private void ChangeTextSize(int step)
        {
            // The current scale may fall between entries of TextSizes, so the nearest entry is
            // found first and the step is taken from there.
            double current = OverlayPainter.TextScale;
            int nearest = 0;
            for (int i = 0; i < TextSizes.Length; i++)
                if (Math.Abs(TextSizes[i] - current) < Math.Abs(TextSizes[nearest] - current)) nearest = i;
            // The result is clamped to the ends of the list. With sizes 0.8, 1 and 1.25 and a
            // current scale of 1.1, the nearest entry is 1; a step of +1 gives 1.25, and a further
            // +1 stays at 1.25.
            int chosen = Math.Max(0, Math.Min(TextSizes.Length - 1, nearest + step));
            OverlayPainter.TextScale = TextSizes[chosen];
            // The new scale is applied to every open canvas, not only the active one.
            ApplyViewSettingsToAll();
            // The scale is shown as a percentage, so 1.25 reads "125 %".
            promptLabel.Text = $"Text size {TextSizes[chosen] * 100:0} % (node and member numbers, result values).";
        }

        /// <summary>Which click targets are on, as a line in the status bar; loads only when the arrows are drawn.</summary>
        private void ShowPickFilter()
        {
            // When no pick flag is set, the list stays empty and the filter counts as off.
            List<string> what = new List<string>();
            if (_pickNodes) what.Add("nodes");
            if (_pickMembers) what.Add("beams");
            if (_pickAreas) what.Add("shells");
            if (_pickLoads) what.Add("loads (of the active load case; a box picks the loads on what it holds)");
            promptLabel.Text = what.Count == 0
                ? "Selection filter off: the mouse selects everything."
                : "Selection filter: the mouse selects only " + string.Join(" and ", what) + ".";
            DrawingCanvas? filterCanvas = Canvas;
            // The extra hint appears only when loads are meant to be picked but the active canvas
            // cannot pick them at the moment.
            if (_pickLoads && filterCanvas is not null && !filterCanvas.LoadsPickable)
                promptLabel.Text += " Loads are hidden or results are shown: show the loads (Annotate → Loads) and the model to pick them.";
        }

        /// <summary>Does the entity run parallel to the axis (within about 0.5°), either way?</summary>
        private static bool IsParallel(Entity e, Point3D axis)
        {
            // Only line elements can be parallel; anything else, and a member whose two nodes
            // coincide, gives false.
            if (e is not LineElement m) return false;
            Point3D dir = m.Nodes[1].Position - m.Nodes[0].Position;
            if (dir.Length == 0) return false;
            // The absolute value of the dot product counts opposite directions as parallel. The
            // test compares the dot product with cos 0.5°, about 0.99996, so the axis must be of
            // unit length.
            return Math.Abs(Point3D.Dot(dir.Normalized(), axis)) > Math.Cos(0.5 * Math.PI / 180);
        }

        /// <summary>Select parallel: every straight beam parallel to the selected beams, with the Select tool.</summary>
        private void SelectParallel(DrawingCanvas? c)
        {
            if (c is null) return;
            // ParallelTo uses the same 0.5° tolerance and gives an empty list when no straight
            // beam is selected.
            List<Member> found = c.Model.ParallelTo(c.Selection, 0.5);
            if (found.Count == 0)
            {
                promptLabel.Text = "Select parallel: first select a straight beam (click it), then click Parallel – every beam parallel to it is selected.";
                return;
            }
            int picked = 0;
            // Only line elements in the selection are counted, and only for the wording of the
            // message.
            foreach (IModelItem s in c.Selection) if (s is LineElement) picked++;
            if (_currentTool != "select") SetTool("select", false);
            c.Focus();
            // The hash set makes the membership test inside the SelectWhere predicate cheap for
            // large models.
            HashSet<Member> set = new HashSet<Member>(found);
            // SelectWhere returns how many entities it selected, and that number is reported.
            int added = c.SelectWhere(e => e is Member m && set.Contains(m));
            promptLabel.Text = $"{added} members parallel to the {(picked == 1 ? "selected beam" : picked + " selected beams")} selected.";
        }

        /// <summary>Select all beams, all shells, all supports or all loads of the model (of the active load case).</summary>
        private void SelectKind(DrawingCanvas? c, string what, Func<Entity, bool> test)
        {
            if (c is null) return;
            // Whole-model selections always end with the Select tool active, so the result can be
            // edited at once.
            if (_currentTool != "select") SetTool("select", false);
            c.Focus();
            // A count of 0 means the model holds none of that kind, and a different message is
            // shown.
            int n = c.SelectWhere(test);
            promptLabel.Text = n == 0 ? "There are no " + what + " in this model." : $"{n} {what} selected.";
        }

        /// <summary>The selected members, or a hint to select some first.</summary>
        private List<Member>? SelectedMembersOrHint(DrawingCanvas c, string title)
        {
            // Returns null, after a message, when no member is selected; callers stop on null.
            List<Member> members = c.SelectedMembers();
            if (members.Count > 0) return members;
            MessageBox.Show(this,
                "Select one or more members first (Select tool, S). Their local axes are then shown: x red (along the member), y green (section depth), z blue.",
                title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        /// <summary>
        /// Maps any angle into the range (-180, 180]. The C# % operator keeps the sign of the
        /// dividend, so 370 gives 10, 190 gives -170, -370 gives -10, and -180 gives 180. A tiny
        /// remainder below 1e-9 is snapped to exactly 0.
        /// </summary>
        private static double NormalizeAngle(double deg)
        {
            deg %= 360;
            if (deg > 180) deg -= 360;
            if (deg <= -180) deg += 360;
            return Math.Abs(deg) < 1e-9 ? 0 : deg;
        }

        /// <summary>Turn the local axes of the selected members about their own local x (the member axis) by <paramref name="deg"/>.</summary>
        private void TurnSections(double deg)
        {
            DrawingCanvas? c = Canvas;
            if (c is null) return;
            List<AreaElement> areas = c.SelectedAreas();
            // When areas are selected, the member list may be empty and no hint appears, so a
            // selection of areas alone can still be turned.
            List<Member>? members = areas.Count > 0 ? c.SelectedMembers() : SelectedMembersOrHint(c, "Turn local axes");
            if (members is null) return;
            string snap = c.Undo.Snapshot();
            // Members turn about their axis by changing β, and areas turn about their normal by
            // changing their angle; both are normalized so that repeated turns stay within ±180°.
            foreach (Member m in members) m.BetaDeg = NormalizeAngle(m.BetaDeg + deg);
            foreach (AreaElement a in areas) a.AngleDeg = NormalizeAngle(a.AngleDeg + deg);
            // The one snapshot covers both loops, so a single Undo reverses the whole turn.
            EndChange(c, snap);
            UpdatePropertyGrid();
            // The format "+0;-0" always shows the sign, so a turn of 90 reads "+90°" and one of
            // -90 reads "-90°".
            promptLabel.Text = $"Local axes turned by {deg:+0;-0}°: {members.Count} member(s) about their axis"
                + (members.Count == 1 ? $" (β = {members[0].BetaDeg:0.###}°)" : "")
                + $", {areas.Count} area(s) about their normal"
                + (areas.Count == 1 ? $" (angle = {areas[0].AngleDeg:0.###}°)." : ".");
        }

        /// <summary>
        /// With only areas selected, the area axes command runs instead; otherwise it works on the
        /// selected members, or shows a hint when there are none.
        /// </summary>
        private void SetMemberAxes()
        {
            DrawingCanvas? c = Canvas;
            if (c is null) return;
            if (c.SelectedAreas().Count > 0 && c.SelectedMembers().Count == 0)
            {
                SetAreaAxes(c);
                return;
            }
            List<Member>? members = SelectedMembersOrHint(c, "Member axes");
            if (members is null) return;
            WorkPlane plane = c.Plane;
            // The dialog is filled with the members' shared β when they all agree, and with 0
            // otherwise.
            bool sameBeta = members.TrueForAll(m => Math.Abs(m.BetaDeg - members[0].BetaDeg) < 1e-9);
            double[]? v;
            using (MemberAxesForm dlg = new MemberAxesForm())
            {
                // The dialog returns three values: 0 the choice, 1 an angle, 2 a flag that makes
                // the angle relative; null means cancelled.
                v = dlg.Ask(this,
                    "Local x runs along the member. Local y is the section's depth direction (bending about local z uses Ix); the angle β turns y and z about x. " +
                    "β = 0: y in the vertical plane through the member, pointing up (columns: y = global X). Aligning turns each member so that y points as nearly as possible in the chosen direction.",
                    new double[] { s_alignChoice, sameBeta ? members[0].BetaDeg : 0, 0 });
            }
            if (v is null) return;
            int choice = (int)v[0];
            // The choice is kept in a static field, so the next call opens with the same option.
            s_alignChoice = choice;
            // The index matches the dialog choice: 0 is unused because choice 0 sets β directly, 1
            // to 3 are the global axes, and 4 to 6 are the work plane's normal, U and V. Choice 7
            // is handled before this array is indexed, because it has only seven entries.
            Point3D[] targets = { Point3D.Zero, Point3D.UnitX, Point3D.UnitY, Point3D.UnitZ, plane.Normal, plane.U, plane.V };
            string snap = c.Undo.Snapshot();
            int unaligned = 0;
            foreach (Member m in members)
            {
                // With the relative flag set, β = 30 and an angle of 15 give 45; without it, β
                // becomes 15. Choice 7 resets β to 0. When AlignLocalY returns false, the member
                // is counted as left unchanged.
                if (choice == 0) m.BetaDeg = NormalizeAngle(v[2] != 0 ? m.BetaDeg + v[1] : v[1]);
                else if (choice == 7) m.BetaDeg = 0;
                else if (!m.AlignLocalY(targets[choice])) unaligned++;
            }
            // One snapshot covers all the members, so the whole change is undone in a single step.
            EndChange(c, snap);
            UpdatePropertyGrid();
            // The count reported subtracts the members that could not be aligned, and those are
            // named separately.
            promptLabel.Text = $"Local axes of {members.Count - unaligned} member(s) updated." +
                               (unaligned > 0 ? $" {unaligned} member(s) run along that direction, so it cannot orient them; they were left as they were." : "");
        }
    }
}
