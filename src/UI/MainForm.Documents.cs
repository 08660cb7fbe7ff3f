/*
 * Connects the shell's controls to the MDI drawing documents. NewDocument wires each canvas's
 * events, and those handlers let only the active canvas update the status bar, property grid,
 * combos and prompt. Global shortcuts map to tools or commands, and the spacing boxes feed the
 * active work plane. View-option fields are copied onto every canvas. Model-changing commands
 * (plane turns, divide, spectrum setup) take an undo snapshot before the edit and hand it back
 * afterwards. _currentTool, _gridSpacing/_gridSpacingY and the static s_divide* dialog defaults
 * are state shared across methods and documents.
 */
using System.Diagnostics;
using System.Globalization;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Tools;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// The main frame window: an MDI parent like the MFC one, with the drawing-tool toolbar, the status bar
/// (pointer coordinates in the 3D work plane, zoom, item counts) and the Display options dialog.
/// </summary>
public partial class MainForm : Form, IRibbonCommandHost
{
    // ---------------------------------------------------------------- event handlers

    void SpacingBox_Leave(object? sender, EventArgs e) => ApplySpacing();

    /// <summary>Read the Spacing box ("1", "1 0.5", "0.5 1@0.5", …) into the active work plane.</summary>
    void ApplySpacing()
    {
        // Both boxes are always parsed, and each axis is applied only if its own text parsed, so a
        // valid U entry still takes effect when the V entry is rejected.
        DrawingCanvas? c = Canvas;
        // Static local that converts typed display-unit values into internal lengths; it is handed
        // to the parser so both the spacing and any explicit line distances come out internal.
        static double From(double x) => DisplayUnits.In(x, UnitKind.Length);
        // A non-null list means the box held explicit lines rather than a plain spacing; the
        // prompt logic below relies on that.
        bool du = WorkPlane.TryParseGrid(spacingBox!.Text, From, out double gu, out List<double>? lu, out string errU);
        bool dv = WorkPlane.TryParseGrid(spacingBoxY!.Text, From, out double gv, out List<double>? lv, out string errV);
        // The remembered spacings are updated even with no document open, because ShowSpacing
        // falls back to them when there is no canvas.
        if (du)
            _gridSpacing = gu;
        if (dv)
            _gridSpacingY = gv;
        if (c is not null)
        {
            WorkPlane plane = c.Plane;
            if (du)
            {
                // GridSpacing is set before the V branch runs, so the comparison on the V side
                // uses the new U value.
                plane.GridSpacing = gu;
                // Assigning a null list clears any lines defined earlier, so typing a plain
                // spacing replaces them.
                plane.DistancesU = lu;
            }

            if (dv)
            {
                plane.DistancesV = lv;
                // A V spacing equal to U within a relative 1e-12 is stored as 0 instead of a copy
                // of U. With U = 1, a V of 1 stores 0 and a V of 0.5 stores 0.5.
                plane.GridSpacingV = Math.Abs(gv - plane.GridSpacing) > 1e-12 * plane.GridSpacing ? gv : 0;
            }

            // The extent is only ever grown, to at least one step along either axis. With an
            // extent of 10 and a new spacing of 12, it becomes 12.
            plane.GridExtent = Math.Max(plane.GridExtent, Math.Max(plane.SpacingV, plane.SpacingU));
        }

        // Shows U's error when U failed and V's otherwise, so if both fail only U's message
        // appears.
        if (!du || !dv)
            promptLabel!.Text = "Grid: " + (!du ? errU : errV) + "  Type a spacing (e.g. 1) or lines from the plane origin (e.g. 10@1 or 3@6 2@4.5).";
        else if (lu is not null || lv is not null)
            promptLabel!.Text = "Grid: defined lines from the plane origin"
                + (lu is not null ? $" – {lu.Count + 1} along the first axis" : "")
                + (lv is not null ? $" – {lv.Count + 1} along the second axis" : "") + ".";
        // Rewrites the boxes from the plane, which normalises what was typed, then re-applies view
        // settings to every canvas so they redraw.
        ShowSpacing();
        ApplyViewSettingsToAll();
    }

    /// <summary>
    /// Writes the active plane's grid back into the two boxes. A box that has focus is left alone,
    /// so text the user is typing is not overwritten.
    /// </summary>
    void ShowSpacing()
    {
        DrawingCanvas? c = Canvas;
        if (c is not null)
        {
            // With a canvas open, the fields are resynced from the plane, so switching documents
            // shows that document's spacing. V is read from SpacingV, not GridSpacingV.
            _gridSpacing = c.Plane.GridSpacing;
            _gridSpacingY = c.Plane.SpacingV;
        }

        Func<double, double> show = x => DisplayUnits.Out(x, UnitKind.Length);
        var du = c?.Plane.DistancesU;
        var dv = c?.Plane.DistancesV;
        if (!spacingBox!.Focused)
            spacingBox.Text = du is not null ? WorkPlane.FormatGrid(du, show) : show(_gridSpacing).ToString("G6", CultureInfo.CurrentCulture);
        if (!spacingBoxY!.Focused)
            spacingBoxY.Text = dv is not null ? WorkPlane.FormatGrid(dv, show) : show(_gridSpacingY).ToString("G6", CultureInfo.CurrentCulture);
    }

    DocumentForm NewDocument()
    {
        // _untitled is pre-incremented, so every new document gets the next number.
        DocumentForm child = new(++_untitled, ToolDefs) { MdiParent = this };
        // Decided before Show, because showing the child makes it the active document. The new
        // window is maximised when nothing is open or the current one is maximised.
        bool activateNew = ActiveDoc is null || ActiveDoc.WindowState == FormWindowState.Maximized;
        DrawingCanvas c = child.Canvas;
        c.Model.AddStandardMaterials();      // CONCRETE4000… (DXF-loaded models bring their own materials).
        ApplyViewSettings(c);
        // HotKey and ResultsAboutToClear are single delegates that are assigned; the rest are
        // events that are subscribed.
        c.HotKey = HandleHotKey;             // global shortcuts (only when the canvas does not handle the key itself).
        c.ResultsAboutToClear = Canvas_ResultsAboutToClear;
        c.SelectionChanged += Canvas_SelectionChanged;
        c.ModelEdited += Canvas_ModelEdited;
        c.StatusChanged += Canvas_StatusChanged;
        // Unlike the other handlers, view messages from any canvas go straight to the prompt
        // without the active-canvas check.
        c.ViewMessage += (s, msg) => promptLabel!.Text = msg;
        c.ExitToolRequested += Canvas_ExitToolRequested;
        c.ResultsChanged += Canvas_ResultsChanged;
        c.MemberDoubleClicked += Canvas_MemberDoubleClicked;
        child.FormClosing += Document_FormClosing;
        child.FormClosed += Document_FormClosed;
        if (activateNew)
            child.WindowState = FormWindowState.Maximized;
        child.Show();
        return child;
    }

    /// <summary>A canvas raised an event: only the active document's canvas drives the shell's UI.</summary>
    void Canvas_SelectionChanged(object? sender, EventArgs e)
    {
        // Events from documents in the background are ignored, so only the active canvas drives
        // the property grid.
        if (sender != Canvas) return;
        UpdatePropertyGrid();
    }

    void Canvas_ModelEdited(object? sender, EventArgs e)
    {
        // The stamp is bumped for edits in every document, before the active-only check.
        _designCheckStamp++;
        if (sender == Canvas)
            UpdateAll();
    }

    void Canvas_StatusChanged(object? sender, EventArgs e)
    {
        if (sender == Canvas)
            UpdateStatus();
    }

    void Canvas_ExitToolRequested(object? sender, EventArgs e)
    {
        if (sender != Canvas) return;
        // Passed as not user-initiated, so the select tool is not asked to Configure.
        SetTool("select", false);
        Canvas.Focus();
    }

    void Canvas_ResultsChanged(object? sender, EventArgs e)
    {
        if (sender != Canvas) return;
        UpdateStatus();
        RefreshResultSetCombo();
    }

    void Document_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // Closing is cancelled when the user declines to discard the document's changes.
        if (!ConfirmDiscard((DocumentForm)sender!))
            e.Cancel = true;
    }

    void Document_FormClosed(object? sender, FormClosedEventArgs e)
    {
        // The closing form can still be listed in Docs at this point, so it is excluded. The shell
        // refreshes only once no other document remains.
        if (!Docs.Any(d => d != sender)) // last document closed.
            OnDocumentActivated();
    }

    // ---------------------------------------------------------------- document activation & display options

    void OnDocumentActivated()
    {
        DrawingCanvas? c = Canvas;
        if (c is not null)
            c.Tool = ActiveDoc!.Tools[_currentTool]; // each document owns its own tool instances (sharing one broke it in MDI).
        UpdatePropertyGrid();
        UpdateAll();
    }

    void ApplyViewSettings(DrawingCanvas c)
    {
        // Copies the shell-wide option fields onto one canvas and redraws it.
        c.Options.ShowGrid = _showGrid;
        c.Options.ShowLocalAxes = _showLocalAxes;
        c.Options.ShowMesh = _showMesh;
        c.Options.ShowNodeIds = _showNodeIds;
        c.Options.ShowEntityIds = _showMemberIds;
        c.Options.ShowExtruded = _showExtruded;
        c.Options.ShowSectionNames = _showSectionNames;
        c.Options.ShowMaterialNames = _showMaterialNames;
        c.Options.ShowLoads = _showLoads;
        c.SnapToGrid = _snapGrid;
        c.SnapToNodes = _snapNode;
        c.Options.ShowGridLines = _showGridLines;
        c.SnapToGridLines = _snapGridLines;
        c.SnapToMidpoints = _snapMid;
        c.PickOnlyNodes = _pickNodes;
        c.PickOnlyMembers = _pickMembers;
        c.PickOnlyAreas = _pickAreas;
        c.PickOnlyLoads = _pickLoads;
        c.Options.ShowUndeformed = _showUndeformed;
        // ResultRenderer's settings are static, so the same values are written again for each
        // canvas.
        ResultRenderer.ShowValues = _showResultValues;
        ResultRenderer.AverageAtShellNodes = _averageAtShellNodes;
        ResultRenderer.HideRigidZones = _hideRigidZones;
        c.SnapToMembers = _snapMembers;
        c.Invalidate();
    }

    void ApplyViewSettingsToAll()
    {
        foreach (DocumentForm child in Docs)
            ApplyViewSettings(child.Canvas);
        RefreshRibbon();
    }

    // ---------------------------------------------------------------- tools, global shortcuts

    /// <summary>userInitiated: the Section tool is meant for double-clicking in a plane or for Edit → Sections….</summary>
    void SetTool(string id, bool userInitiated)
    {
        // The id and ribbon are updated even with no document open, so OnDocumentActivated can
        // install this tool when a document appears.
        _currentTool = id;
        RefreshRibbon();
        DocumentForm? child = ActiveDoc;
        if (child is null)
            return;
        // Choosing the Section tool directly falls back to select and opens the sections editor
        // instead.
        if (id == "section" && userInitiated)
        {
            SetTool("select", false);
            EditSections();
        }
        else
        {
            Tool tool = child.Tools[id];
            child.Canvas.Tool = tool;
            // If Configure returns false, the canvas reverts to select. That inner call is not
            // user-initiated, so it recurses only once.
            if (userInitiated && !tool.Configure(this, true))
            {
                SetTool("select", false);    // cancel gesture → no 2nd tool active.
            }
            else
            {
                // Focus goes back to the canvas so the next keystrokes reach it.
                child.Canvas.Focus();
                UpdateStatus();
            }
        }
    }

    /// <summary>
    /// Global key map: tool shortcuts switch tools, I divides, G toggles the grid, F3 / F4 / F7 / F8 / F9
    /// toggle the snaps, Shift+G the grid lines, and the arrows and Ctrl+Left / Right turn the work plane.
    /// </summary>
    bool HandleHotKey(Keys k)
    {
        // The tool-shortcut table is checked first, so a key listed there takes precedence over
        // the cases below.
        if (_toolKeys.TryGetValue(k, out string? id))
        {
            SetTool(id, true);
            return true;
        }

        switch (k)
        {
            case Keys.I:
                ExecuteCommand("divide");
                return true;
            case Keys.G:
                ExecuteCommand("toggle.grid");
                return true;
            case Keys.F9:
                ExecuteCommand("toggle.snapgrid");
                return true;
            case Keys.F3:
                ExecuteCommand("toggle.snapnode");
                return true;
            case Keys.F4:
                ExecuteCommand("toggle.snapgridlines");
                return true;
            case Keys.F8:
                ExecuteCommand("toggle.snapmid");
                return true;
            case Keys.F7:
                ExecuteCommand("toggle.snapmember");
                return true;
            // Modifier combinations are distinct Keys values, so plain G and Shift+G reach
            // different cases.
            case Keys.G | Keys.Shift:
                ExecuteCommand("toggle.gridlines");
                return true;
            // -- work-plane turns: arrows about x and y, Ctrl+Left / Right about z --
            case Keys.Up:
                TurnWorkPlane(axis: 0, 90);
                return true;
            case Keys.Down:
                TurnWorkPlane(axis: 0, -90);
                return true;
            case Keys.Right:
                TurnWorkPlane(axis: 1, 90);
                return true;
            case Keys.Left:
                TurnWorkPlane(axis: 1, -90);
                return true;
            case Keys.Left | Keys.Control:
                TurnWorkPlane(axis: 2, 90);
                return true;
            case Keys.Right | Keys.Control:
                TurnWorkPlane(axis: 2, -90);
                return true;
        }

        // Returning false leaves the key unhandled for the caller.
        return false;
    }

    /// <summary>Turn the active plane about an axis and put the result on screen.</summary>
    void TurnWorkPlane(int axis, double deg)
    {
        DrawingCanvas? c = Canvas;
        if (c is null)
            return;
        // Up and Down turn about the x axis, Left and Right about y, Ctrl+Left and Ctrl+Right about z.
        WorkPlane current = c.Plane;
        // The turned plane is a new value computed from the current one, and the current plane
        // itself is not changed.
        WorkPlane turned = axis switch
        {
            0 => current.RotatedAboutU(deg),
            1 => current.RotatedAboutV(deg),
            _ => current.RotatedAboutNormal(deg),
        };

        // The turn lands on an orientation already defined → show THAT plane
        // (Y-Z → the Global 1 (YZ) plane), not a new "Turned plane …" one.
        WorkPlane? existing = c.Model.WorkPlanes.Find(q => q.SameAxes(turned));
        // A turn that matches an existing plane's axes activates that plane, so no duplicate is
        // added.
        if (existing is not null)
        {
            ActivatePlane(c, existing, false);
        }
        else
        {
            WorkPlane? turnedOld = c.Model.WorkPlanes.Find(q => q.Name == TurnedPlaneName);
            if (turnedOld is null)     // first turn → create a "Turned plane".
            {
                // On the first turn, the computed plane itself is named and passed to
                // ActivatePlane.
                turned.Name = TurnedPlaneName;
                ActivatePlane(c, turned, true);
            }
            else
            {
                // Later turns re-use the same plane (and keep the spacing the user
                // set on it), so the plane combo does not collect one entry per turn.
                string before = c.Undo.Snapshot();
                // When turning from a different plane, the grid is copied from it. When the turned
                // plane is already current, its own spacing is kept.
                if (!ReferenceEquals(turnedOld, current))
                    turnedOld.CopyGridFrom(current);
                turnedOld.SetAxes(turned.Origin, turned.U, turned.V);
                turnedOld.Kind = WorkPlaneKind.Custom;
                c.Model.ActiveWorkPlaneId = turnedOld.Id;
                // The snapshot from before the edits is pushed only after the axes, kind and
                // active id have all changed, so one Ctrl+Z undoes the whole turn.
                c.Undo.Push(before);
                c.Model.NotifyChanged();
                c.Invalidate();
                ShowSpacing();
                RefreshPlaneCombo();
            }
        }

        // Read again after activation, so the message names the plane now shown.
        WorkPlane p = c.Plane;
        // Math.Abs makes a -90 turn read as 90°. The axis value (0 to 2) indexes PlaneAxisNames.
        promptLabel!.Text = $"Work plane turned {Math.Abs(deg):0}° about {PlaneAxisNames[axis]}: {p.Name} (u {p.U}, v {p.V}). "
            + "Arrows: Up / Down about x, Left / Right about y, Ctrl+Left / Right about z. Shift+arrows pan. Ctrl+Z undoes.";
    }

    /// <summary>Update the status bar, the plane combo and the property grid after a view change.</summary>
    void UpdateAll()
    {
        RefreshUnitCombos();
        UpdateStatus();
        RefreshPlaneCombo();
        ShowSpacing();
        RefreshLoadCaseCombo();
        RefreshResultSetCombo();
        RefreshRibbon();
        // The property grid is refreshed only when something is selected.
        if (propertyGrid!.SelectedObjects is { Length: > 0 })
            propertyGrid.Refresh();
    }

    void UpdateStatus()
    {
        DrawingCanvas? c = Canvas;
        if (c is null)
        {
            // The chained assignment clears all three labels.
            coordLabel!.Text = zoomLabel!.Text = countsLabel!.Text = "";
            promptLabel!.Text = "No model open – File → New Model, or Open.";
            return;
        }

        Point3D world = c.PointerWorld;
        UnitSystem u = DisplayUnits.Shown;   // coordinates in the units chosen for the model (DXF · units).
        string fmt = "0.###";                // general notation; fewer decimals for finer units.
        // Decimals depend on the unit: millimetres get "0.#", inches "0.##" and every other unit
        // "0.###".
        if (u.Length == LengthUnit.mm) fmt = "0.#"; else if (u.Length == LengthUnit.inch) fmt = "0.##";
        // The pointer's world point is projected into the plane's own u, v coordinates.
        PointD pt = c.Plane.ToPlane(world);
        coordLabel!.Text = $"X = {Coordinate(world.X, fmt)}   Y = {Coordinate(world.Y, fmt)}   Z = {Coordinate(world.Z, fmt)} {u.LengthName}      "
            + $"plane {c.Plane.Name}: u = {Coordinate(pt.X, fmt)}, v = {Coordinate(pt.Y, fmt)}";
        double s = c.Camera.Scale;
        // A scale in the range 0.01 (inclusive) to 1e6 (exclusive) is shown in fixed notation;
        // anything else uses exponent form, so 0.005 shows as 5E-3 and 2.5e6 as 2.5E+6.
        zoomLabel!.Text = "Zoom: " + (s is >= 0.01 and < 1e6
            ? s.ToString("0.###", CultureInfo.CurrentCulture)
            : s.ToString("0.##E+0", CultureInfo.CurrentCulture)) + " px/unit   " + c.Camera.Describe() + "   [" + c.GraphicsInfo + "]";
        countsLabel!.Text = $"Nodes: {c.Model.Nodes.Count}   Members: {c.Model.Members().Count}   Areas: {c.Model.Areas().Count}";
        promptLabel!.Text = "[" + c.Tool.Name + "]  " + c.Tool.Prompt;
    }

    static string Coordinate(double v, string fmt)
    {
        // Converts to display units, then shows values under 1e-9 in magnitude as exactly 0. A
        // tiny negative like -1e-12 would otherwise format as "-0".
        v = DisplayUnits.Out(v, UnitKind.Length);
        return (Math.Abs(v) < 1e-9 ? 0 : v).ToString(fmt, CultureInfo.CurrentCulture);
    }

    // ---------------------------------------------------------------- property grid, divide, analysis

    void UpdatePropertyGrid()
    {
        DrawingCanvas? c = Canvas;
        var items = new List<object>();
        if (c is not null)
            foreach (IModelItem item in c.Selection)
                items.Add(item);
        object[] sel = items.ToArray();
        // The static converter gets the current model before SelectedObjects is set, so the
        // Section row lists this model's sections.
        SectionIdConverter.CurrentModel = c?.Model;   // the Section row offers the model's sections.
        propertyGrid!.SelectedObjects = sel;
        // The snapshot taken when the selection changes is kept in _propsBefore; it is empty when
        // no document is open.
        _propsBefore = c?.Undo.Snapshot() ?? "";
        if (c is null)
            selectionLabel!.Text = "";
        else if (sel.Length == 0)
            selectionLabel!.Text = "Nothing selected";
        else if (sel.Length == 1)
            selectionLabel!.Text = Convert.ToString(sel[0]);
        else
        {
            bool sameKinds = true;
            // Any item whose type differs from the first switches the label to "common
            // properties".
            foreach (object o in sel)
                if (o.GetType() != sel[0].GetType())
                    sameKinds = false;
            selectionLabel!.Text = $"{sel.Length} items selected" + (sameKinds ? " (" + sel[0].GetType().Name + ")" : " (common properties)");
        }
    }

    /// <summary>Divide dialog → split the selected members at n points (undoable). MFC: d_Divide.cpp.</summary>
    void DivideMembers()
    {
        DrawingCanvas? c = Canvas;
        if (c is null)
            return;
        List<Member> sel = c.SelectedMembers();
        if (sel.Count == 0)
        {
            MessageBox.Show(this, "Select one or more lines, arcs or splines first (Select tool, S), then choose Divide (I).", "Divide", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The dialog is told whether any curved members are selected.
        bool hasCurves = false;
        foreach (Member m in sel)
            if (m is CurveMember)
                hasCurves = true;
        bool byNumber, repeat, keepCurved = false;
        int count;
        List<double> lengths;
        DivideFrom from;
        using (var dlg = new DivideForm())
        {
            // Pre-filled from static fields, so the last choices carry over between calls and
            // between documents.
            dlg.Setup(sel.Count, s_divideByNumber, s_divideCount, s_divideLengths, s_divideFrom, s_divideRepeat, hasCurves);
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            byNumber = dlg.ByNumber;
            count = dlg.Count;
            lengths = dlg.Lengths;
            from = dlg.From;
            repeat = dlg.Repeat;
            keepCurved = dlg.KeepCurved;
            s_divideByNumber = byNumber;
            s_divideCount = count;
            // The raw lengths text is remembered, not the parsed list, so the dialog shows exactly
            // what was typed.
            s_divideLengths = dlg.LengthsText;
            s_divideFrom = from;
            s_divideRepeat = repeat;
        }

        // The snapshot is taken only after OK, so a cancelled dialog leaves undo untouched.
        string before = c.Undo.Snapshot();
        var newItems = new List<Member>();
        int untouched = 0;
        foreach (Member m in sel)
        {
            List<Member> parts = byNumber ? c.Model.DivideMember(m, count, keepCurved) : c.Model.DivideMemberByLengths(m, lengths, from, repeat, keepCurved);
            // A member returned alone and unchanged counts as untouched. It is still added to
            // newItems, so it stays selected and is counted in the total. For example, two members
            // divided by number 3 give six items.
            if (parts.Count == 1 && ReferenceEquals(parts[0], m))
                untouched++;
            newItems.AddRange(parts);
        }

        // The selection is emptied first so that only the resulting members end up selected.
        c.Selection.Clear(); // d_split.cpp: cr_workLayer->UnselectAll() before selecting the results.
        foreach (Member m in newItems)
            c.Selection.Add(m);
        // The snapshot is pushed before the edit and selection notifications go out.
        c.Undo.Push(before);
        c.OnModelEdited(false);
        c.OnSelectionChanged();
        promptLabel!.Text = $"Divided into {newItems.Count} member(s)."
            + (untouched > 0 ? $" {untouched} member(s) unchanged: the first length reaches past their end." : "");
        c.Focus();
    }

    /// <summary>
    /// Modal analysis (buckling=false) / elastic buckling (true) for a load case or combination:
    /// the mode shapes are adopted as deformed result cases, shown with the deformed result view,
    /// and a report lists the modes. MFC d_eigen.cpp dialog parameters.
    /// </summary>
    void RunEigen(bool buckling)
    {
        DrawingCanvas? c = Canvas;
        if (c is null)
            return;
        DrawingModel model = c.Model;
        var sets = AllLoadSets(model);
        if (sets.Count == 0)
            return;
        int defaultIdx = 0;
        // Walking backwards lets the lowest-index match win. Buckling looks for a strength
        // combination and modal analysis for a dead-type load case; with no match, index 0 is
        // used.
        for (int i = sets.Count - 1; i >= 0; i--) // prefer a strength combination / dead-load case as the default.
        {
            LoadSet t = sets[i];
            if (buckling ? t.Combination is { Type: CombinationType.Strength } : t.Case is { Type: LoadCaseType.Dead })
                defaultIdx = i;
        }

        var labels = new List<string>();
        foreach (LoadSet t in sets)
            labels.Add(t.Combination?.Label(model.LoadCases) ?? "Load Case " + t.Name);
        int sel = defaultIdx;
        // Default mode counts are 3 for buckling and 6 for modal; EigenForm.Ask may change both
        // sel and k.
        int k = buckling ? 3 : 6;
        if (!EigenForm.Ask(this, buckling, labels, ref sel, ref k))
            return;
        int? resultCaseId = sel;
        // The chosen count travels in a one-element array and is cast back to int for both
        // analyses.
        var bucklingK = new double[] { k };
        try
        {
            Cursor = Cursors.WaitCursor;
            var sw = Stopwatch.StartNew();
            EigenResult er = buckling
                ? EigenAnalysis.Buckling(model, sets[resultCaseId.Value], (int)bucklingK[0], Progress)
                : EigenAnalysis.Modal(model, sets[resultCaseId.Value], (int)bucklingK[0], false, 8, Progress);
            List<EigenMode> modes = er.Modes;
            string report = er.Report;
            sw.Stop();
            ResultStore store = c.ResultSets;
            // Earlier mode shapes are removed first, so before counts only the remaining result
            // sets.
            store.RemoveModeShapes(); // replacing a previous modal/buckling run.
            int before = store.Count;
            foreach (EigenMode md in modes)
                store.AddInMemory(md.Shape);
            // The new shapes start at index before.
            c.SetResultStore(store, before, before > 0); // only the mode shapes are kept in memory.
            c.ResultView = ResultView.Deformed;
            RefreshRibbon();
            promptLabel!.Text = $"{(buckling ? "Buckling" : "Modal")} analysis: {modes.Count} mode(s) in {sw.ElapsedMilliseconds} ms. "
                + "Analysis tab → Modes: pick a mode in the list to see its shape.";
            // The report opens as a modeless window owned by the main form.
            new ResultsReportForm(buckling ? "Buckling Analysis" : "Modal Analysis", report).Show(this);
        }
        catch (AnalysisException ex)
        {
            MessageBox.Show(this, ex.Message, buckling ? "Buckling Analysis" : "Modal Analysis", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            EndProgress();
            Cursor = Cursors.Default;
        }

        // Runs after a caught failure as well.
        c.Invalidate();
    }

    /// <summary>
    /// The design response spectrum of ASCE 7-22 §11.4.6 & §12.9.1: edit the seismic settings, add the
    /// load cases EX and EY (response in X/Y) if missing, run the spectrum analysis and show its report,
    /// offer combinations with the spectrum cases, then analyse and show the EX forces.
    /// </summary>
    void SetUpSpectrum()
    {
        DrawingCanvas? c = Canvas;
        if (c is null)
            return;
        DrawingModel model = c.Model;
        // The dialog edits a clone, so cancelling leaves the model's seismic settings untouched.
        SeismicSettings draft = model.Seismic.Clone();
        var labels = new List<string> { "All Dead Load Cases (D)" };
        // ids runs parallel to labels: 0 means all dead load cases, a positive value is a load
        // case id, and a negative value is a combination id negated. Existing spectrum cases are
        // left out.
        var ids = new List<int> { 0 };
        foreach (LoadCase lc in model.LoadCases)
            if (lc.Spectrum == SpectrumDirection.None)
            {
                labels.Add("Load Case " + lc.Name);
                ids.Add(lc.Id);
            }

        foreach (LoadCombination combo in model.Combinations)
        {
            labels.Add(combo.Label(model.LoadCases));
            ids.Add(-combo.Id);
        }

        if (!SpectrumForm.Ask(this, "Design response spectrum of ASCE 7-22 §11.4.6 (SDS, SD1, TL from the site data), modal analysis with CQC combination, results reduced by R/Ie (forces also × ρ) and scaled up to the ELF base shear V = Cs·W with T ≤ Cu·Ta (§12.9.1.4). Two load cases EX and EY are created; combinations with them give the static part ± the spectrum response. The modes use the horizontal mass only (vertical modes do not take part in EX and EY).", draft, labels, ids))
            return;
        // The snapshot is taken after OK, before the settings and any new cases are written.
        string undo = c.Undo.Snapshot();
        model.Seismic = draft;
        bool added = false;
        foreach (SpectrumDirection dir in new[] { SpectrumDirection.X, SpectrumDirection.Y })
        {
            if (!model.LoadCases.Exists(x => x.Spectrum == dir))
            {
                // A new id is one more than the highest existing id, with a minimum of 1; ids 1, 2
                // and 5 give 6.
                int id = 1;
                foreach (LoadCase x in model.LoadCases)
                    id = Math.Max(id, x.Id + 1);
                string name = dir == SpectrumDirection.X ? "EX" : "EY";
                // Clashing names get apostrophes appended: if EX is taken the case is named EX',
                // then EX''.
                while (model.LoadCases.Exists(x => x.Name == name))
                    name += "'";
                model.LoadCases.Add(new LoadCase
                {
                    Id = id,
                    Name = name,
                    Type = LoadCaseType.Seismic,
                    Spectrum = dir,
                    Description = $"Response spectrum in {dir} (ASCE 7-22 §12.9.1)",
                });
                added = true;
            }
        }

        // The change is closed with the snapshot taken before the edits, and the case combo then
        // picks up any new cases.
        EndChange(c, undo);
        RefreshLoadCaseCombo();
        try
        {
            Cursor = Cursors.WaitCursor;
            Progress("Response spectrum: modal analysis …");
            SpectrumResult sp = ResponseSpectrum.Get(model, Progress);
            ShowReport("Response Spectrum (ASCE 7-22)", sp.Report);
            // V[0] and V[1] are the X and Y base shears.
            promptLabel!.Text = $"Response spectrum: {sp.Modes.Count} modes, V = {sp.V[0]:0.#} kN (X), {sp.V[1]:0.#} kN (Y); largest design drift ratio {sp.MaxDriftRatio:0.####}."
                + " Load cases EX and EY are in the load case list; F5 analyses the combinations with them.";
        }
        catch (AnalysisException ex)
        {
            MessageBox.Show(this, ex.Message, "Response Spectrum (ASCE 7-22)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // A failed analysis returns early, skipping the combinations and the analysis run. The
            // settings and cases added above stay in the model.
            return;
        }
        finally
        {
            EndProgress();
            Cursor = Cursors.Default;
        }

        // New spectrum cases, or no combination uses a spectrum case yet → offer to create them, then run.
        if (added || !model.Combinations.Exists(k => k.Terms.Exists(t => model.GetLoadCase(t.CaseId) is { Spectrum: not SpectrumDirection.None })))
            OfferCombinations(c);
        RunAnalysis();
        // The first result set for a plain X spectrum case, not a combination, is selected and
        // shown as Z moments. If there is none, the view is left as it was.
        for (int ri = 0; ri < c.ResultSets.Count; ri++)
        {
            LoadSet? ls = c.ResultSets.Info(ri).Loads;
            if (ls?.Case is { Spectrum: SpectrumDirection.X } && ls.Combination is null)
            {
                c.SelectedResultIndex = ri; // display the spectrum (EX) forces.
                c.ResultView = ResultView.MomentZ;
                RefreshRibbon();
                return;
            }
        }
    }
}
