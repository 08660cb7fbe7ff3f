/*
 * Turns command ids from the ribbon, the application menu and keyboard shortcuts into actions on
 * the active document's canvas, on form-wide view flags and on the file list. RunCommand handles
 * prefixed ids first (tool., show., shell.) and then a switch of plain ids. CommandEnabled and
 * CommandChecked answer the same ids for the ribbon, and RefreshRibbon re-reads both on every idle
 * pass, so a flag flipped in RunCommand shows up on the buttons without further calls.
 * ProcessCmdKey decides whether a key belongs to a focused editor or to the model before
 * shortcuts, Escape or arrow keys are acted on. Property-grid edits and the P-Delta toggle capture
 * a snapshot before the change and push it afterwards, so each change becomes one undo step.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.View;
using SOLLAVIK.Frame3D.Tools;
using SOLLAVIK.Frame3D.Design;

namespace SOLLAVIK.Frame3D.UI;

//  The main window: ribbon commands, MDI documents, shortcuts.
//  Commands run through RunCommand.

public partial class MainForm : Form, IRibbonCommandHost
{
    /// <summary>
    /// Prefixed ids are tested before the switch and return early. A "show." id that FindResultView
    /// does not recognise falls through to the switch below, which is where ids such as
    /// "show.design" and "show.service" are handled.
    /// </summary>
    private void RunCommand(string id)
    {
        // The text after "tool." is the tool name, so "tool.support" selects the tool "support".
        if (id.StartsWith("tool.")) { SetTool(id.Substring(5), true); return; }
        if (id.StartsWith("show.") && FindResultView(id.Substring(5), out ResultView v))
        {
            // Show > a result while a mode shape is on screen = back to the static results
            var c = Canvas;
            // If a mode shape is on screen, choosing a result view first goes back to a static
            // result set: the last static index if _resultSetMap still holds it, otherwise the
            // first entry. Without mode shapes, choosing the view already shown switches it to
            // None, so the same button turns the view on and off.
            if (v != ResultView.None && c != null && c.Results != null && IsModeShape(c.Results)
                && _resultSetMap.Count > 0)
            { c.SelectedResultIndex = _resultSetMap.Contains(_lastStaticIndex) ? _lastStaticIndex : _resultSetMap[0]; }
            else if (v != ResultView.None && c != null && c.Results != null && c.ResultView == v) v = ResultView.None; // toggle off
            SetResultView(v); return;
        }
        if (id.StartsWith("shell."))
        {
            // Shell components need a document; without one the command does nothing, not even a
            // view change.
            if (Canvas == null) return;
            // The suffix is the numeric ShellForce value, so "shell.2" selects the component whose
            // enum value is 2. int.Parse throws if the suffix is not an integer.
            Canvas.ShellComponent = (ShellForce)int.Parse(id.Substring(6));
            SetResultView(ResultView.Shell); return;
        }
        switch (id)
        {
            case "new": NewDocument(); break;
            case "open": OpenFile(); break;
            case "save": Save(ActiveDoc, false); break;
            case "saveas": Save(ActiveDoc, true); break;
            case "close": ActiveDoc?.Close(); break;
            // Closes every open document window in turn.
            case "closeall": foreach (var d in Docs) d.Close(); break;
            case "export": ExportCsv(); break;
            case "exit": Close(); break;
            case "signout": SignOut(); break;

            // The argument picks the direction: true undoes, false redoes.
            case "undo": UndoKeepingUnits(true); break;
            case "redo": UndoKeepingUnits(false); break;
            case "delete": Canvas?.DeleteSelection(); break;
            // Focus is moved to the canvas before selecting, so keys pressed next go to the model.
            case "selectall": if (Canvas != null) { Canvas.Focus(); Canvas.SelectAll(); } break;
            case "select.members": SelectKind(Canvas, "members", e => e is Member); break;
            case "select.areas": SelectKind(Canvas, "shell areas", e => e is AreaElement); break;
            // The three axis filters share IsParallel and differ only in the unit vector compared
            // against.
            case "select.parx": SelectKind(Canvas, "members parallel to X", e => IsParallel(e, Point3D.UnitX)); break;
            case "select.pary": SelectKind(Canvas, "members parallel to Y", e => IsParallel(e, Point3D.UnitY)); break;
            case "select.parz": SelectKind(Canvas, "members parallel to Z", e => IsParallel(e, Point3D.UnitZ)); break;
            case "select.parallel": SelectParallel(Canvas); break;

            case "divide": DivideMembers(); break;
            case "flip": FlipMembers(); break;
            case "connect": ConnectMembers(); break;
            case "toggle.pdelta": TogglePDelta(); break;
            case "modal": RunEigen(false); break;
            case "spectrum": SetUpSpectrum(); break;
            case "diaphragm": AssignDiaphragms(); break;
            case "buckling": RunEigen(true); break;
            case "influence": RunInfluence(); break;
            case "elf": RunElf(); break;
            case "offsets": AssignEndOffsets(); break;
            case "groups": EditGroups(); break;
            case "template": AddTemplate(); break;
            case "load.area": GenerateAreaLoad(); break;
            case "load.snow": GenerateSnow(); break;
            case "load.wind": GenerateWind(); break;
            case "design.autosize": AutoSizeSections(); break;

            case "importdxf": ImportDxf(); break;
            case "exportdxf": ExportDxf(); break;
            case "importsap": ImportOther(false); break;
            case "exportsap": ExportOther(false); break;
            case "importsaf": ImportOther(true); break;
            case "importstaad": ImportStaad(); break;
            case "exportsaf": ExportOther(true); break;
            case "exportxlsx": ExportExcel(); break;
            case "exportjson": ExportExchangeJson(); break;
            case "merge": MergeNodes(); break;
            case "renumber": Renumber(); break;

            case "materials": EditMaterials(); break;
            case "sections": EditSections(); break;
            case "shellsections": EditShellSections(); break;
            case "run": RunAnalysis(); break;
            case "report": ShowReport(); break;

            case "scale.larger": ScaleResults(1.5); break;
            // 2/3 is the inverse of the 1.5 step, so one Larger followed by one Smaller returns to
            // the scale you started with (1.5 × 2/3 = 1).
            case "scale.smaller": ScaleResults(2d / 3d); break;
            // The auto command passes 0 instead of a factor.
            case "scale.auto": ScaleResults(0d); break;

            case "zoom.extents": Canvas?.ZoomExtents(); break;
            // 1.25 and 0.8 are reciprocals, so zooming in once and out once returns to the same
            // zoom (1.25 × 0.8 = 1).
            case "zoom.in": Canvas?.ZoomBy(1.25); break;
            case "zoom.out": Canvas?.ZoomBy(0.8); break;
            // The view flags are fields of the form, not of a document; ApplyViewSettingsToAll
            // copies them to every open canvas.
            case "toggle.grid": _showGrid = !_showGrid; ApplyViewSettingsToAll(); break;
            case "toggle.snapgrid": _snapGrid = !_snapGrid; ApplyViewSettingsToAll(); break;
            case "toggle.snapnode": _snapNode = !_snapNode; ApplyViewSettingsToAll(); break;
            case "gridlines": EditGridLines(); break;
            case "loadcases": EditLoadCases(false); break;
            case "units": EditUnits(); break;
            case "design.run": RunDesign(); break;
            case "design.params": EditDesignParameters(); break;
            case "design.combos": EditDesignCombinations(); break;
            case "design.codes": EditDesignCodes(); break;
            case "show.design": ShowDesign(false); break;
            case "show.service": ShowDesign(true); break;
            case "design.report": WriteDesignReport(); break;
            case "design.membersheet": ShowMemberSheet(); break;
            case "design.baseplates": EditBasePlates(); break;
            case "design.connections": EditConnections(); break;

            case "snapshot.copy": CopyPicture(); break;
            case "snapshot.save": SavePicture(); break;
            case "picture.print":
                // Only the flag and the prompt change here; the prompt explains that the flag
                // affects report pictures and the Copy and Save pictures, not the screen.
                PrintPalette.Enabled = !PrintPalette.Enabled;
                SaveViewOrientation();
                promptLabel.Text = PrintPalette.Enabled
                    ? "Print style on: report pictures and Picture → Copy / Save are drawn on a white background."
                    : "Print style off: report pictures and Picture → Copy / Save look like the screen (dark background).";
                break;
            case "toggle.gridlines":
                _showGridLines = !_showGridLines;
                ApplyViewSettingsToAll();
                break;
            case "toggle.anchorgrid":
                // AnchorGrid is one setting read by every document, so after the change each
                // canvas is also invalidated to redraw its grid.
                WorkPlane.AnchorGrid = !WorkPlane.AnchorGrid;
                SaveViewOrientation();
                ApplyViewSettingsToAll();
                foreach (var d in Docs) d.Canvas.Invalidate();
                promptLabel.Text = WorkPlane.AnchorGrid
                    ? "Grid anchored: a grid like 10@2 starts at the work plane origin and stays there."
                    : "Grid not anchored: a grid like 10@2 follows the view (its lines stay on multiples of the spacing from the origin).";
                break;
            case "toggle.snapgridlines":
                _snapGridLines = !_snapGridLines;
                ApplyViewSettingsToAll();
                break;
            case "toggle.snapmid":
                _snapMid = !_snapMid;
                ApplyViewSettingsToAll();
                break;
            // Pick filters also update the prompt through ShowPickFilter, so the user sees which
            // kinds of object can currently be picked.
            case "pick.nodes": _pickNodes = !_pickNodes; ApplyViewSettingsToAll(); ShowPickFilter(); break;
            case "mode.shape": ShowModeShape(); break;
            case "mode.animate": AnimateModeShape(); break;
            case "text.larger": ChangeTextSize(1); break;
            case "text.smaller": ChangeTextSize(-1); break;
            case "toggle.resultvalues": _showResultValues = !_showResultValues; ApplyViewSettingsToAll(); break;
            case "toggle.undeformed": _showUndeformed = !_showUndeformed; ApplyViewSettingsToAll(); break;
            case "toggle.shellaverage": _averageAtShellNodes = !_averageAtShellNodes; ApplyViewSettingsToAll(); break;
            // Unlike the neighbouring toggles, this one goes through SetHideRigidZones with the
            // new value instead of flipping the field here.
            case "toggle.rigidzones": SetHideRigidZones(!_hideRigidZones); break;
            case "pick.members": _pickMembers = !_pickMembers; ApplyViewSettingsToAll(); ShowPickFilter(); break;
            case "pick.areas": _pickAreas = !_pickAreas; ApplyViewSettingsToAll(); ShowPickFilter(); break;
            case "pick.loads": _pickLoads = !_pickLoads; ApplyViewSettingsToAll(); ShowPickFilter(); break;
            case "toggle.snapmember": _snapMembers = !_snapMembers; ApplyViewSettingsToAll(); break;
            case "toggle.nodeids": _showNodeIds = !_showNodeIds; ApplyViewSettingsToAll(); break;
            case "toggle.memberids": _showMemberIds = !_showMemberIds; ApplyViewSettingsToAll(); break;
            case "toggle.defspans":
                // Deflection spans belong to the active canvas rather than to the form, so only
                // that document changes and the others keep their own setting.
                if (Canvas != null)
                {
                    Canvas.ShowDeflectionSpans = !Canvas.ShowDeflectionSpans;
                    Canvas.Invalidate();
                    promptLabel.Text = Canvas.ShowDeflectionSpans
                        ? "Deflection spans shown: each span is checked against L/limit (cantilevers 2L/limit). Press again to hide them."
                        : "Deflection spans hidden.";
                }
                break;
            case "toggle.extruded": _showExtruded = !_showExtruded; ApplyViewSettingsToAll(); break;
            case "toggle.secnames": _showSectionNames = !_showSectionNames; ApplyViewSettingsToAll(); break;
            case "toggle.matnames": _showMaterialNames = !_showMaterialNames; ApplyViewSettingsToAll(); break;
            case "toggle.loads": _showLoads = !_showLoads; ApplyViewSettingsToAll(); break;

            case "window.cascade": LayoutMdi(MdiLayout.Cascade); break;
            case "window.tileh": LayoutMdi(MdiLayout.TileHorizontal); break;
            case "window.tilev": LayoutMdi(MdiLayout.TileVertical); break;

            case "help": ShowHelp(); break;
            case "about": ShowAbout(); break;
            case "springs": EditSprings(); break;
            case "view.iso": Canvas?.SetStandardView(StandardView.Isometric); break;
            case "view.top": Canvas?.SetStandardView(StandardView.Top); break;
            case "view.front": Canvas?.SetStandardView(StandardView.Front); break;
            case "view.right": Canvas?.SetStandardView(StandardView.Right); break;
            case "view.plane": Canvas?.LookAtWorkPlane(); break;
            case "view.orientation": ShowOrientationMenu(); break;
            case "toggle.perspective":
                // Perspective is stored on the active canvas's camera, so each document keeps its
                // own projection.
                if (Canvas != null) { Canvas.Camera.Perspective = !Canvas.Camera.Perspective; Canvas.Invalidate(); }
                break;
            case "toggle.localaxes": _showLocalAxes = !_showLocalAxes; ApplyViewSettingsToAll(); break;
            // The number selects the global plane: 0 for XY, 1 for XZ, 2 for YZ.
            case "plane.xy": NewGlobalPlane(0); break;
            case "plane.xz": NewGlobalPlane(1); break;
            case "plane.yz": NewGlobalPlane(2); break;
            case "plane.3pt": NewPlaneFromThreeNodes(); break;
            case "plane.offset": OffsetWorkPlane(); break;
            case "plane.manage": ManageWorkPlanes(); break;

            // Section axes turn in steps of plus or minus 90 degrees.
            case "axes.plus90": TurnSections(90); break;
            case "axes.minus90": TurnSections(-90); break;
            case "axes.set": SetMemberAxes(); break;
            case "mesh.members": EditMemberMesh(); break;
            case "ribbon.groups": ShowRibbonGroupsMenu(); break;
            case "labels.member": ShowMemberLabelMenu(); break;
            case "mesh.shells": EditShellMesh(); break;
            case "beamshell": EditBeamShell(); break;

            case "toggle.mesh": _showMesh = !_showMesh; ApplyViewSettingsToAll(); break;
            case "area.flip": FlipAreas(); break;
        }
    }

    /// <summary>
    /// Answers whether the ribbon button for an id may be pressed. The connection-editor gate is
    /// checked before everything else, so while that editor is open it can switch off even the
    /// commands that are otherwise always allowed.
    /// </summary>
    private bool CommandEnabled(string id)
    {
        var c = Canvas;
        // While connections are being edited, only the commands that editor allows run.
        if (_connEdit != null && !ConnectionEditAllows(id)) return false;
        switch (id)
        {
            // These commands work with no document open: they create, open or import one, or do
            // not touch the model.
            case "new": case "open": case "exit": case "importdxf": case "importsap": case "importsaf": case "importstaad": case "help": case "about":
            case "signout":
                return true;
            // Grid snapping is offered only while the grid is shown, and grid-line snapping only
            // while grid lines are shown. This matches the checked state, which reads the snap
            // flags on their own.
            case "toggle.snapgrid": return _showGrid;            // snapping needs the grid
            case "toggle.snapgridlines": return _showGridLines;  // needs the grid lines
            case "toggle.grid": case "toggle.snapnode": case "toggle.gridlines": case "toggle.snapmid":
            case "toggle.snapmember": case "toggle.anchorgrid": case "picture.print":
            case "pick.nodes": case "pick.members": case "pick.areas": case "pick.loads":
            case "text.larger": case "text.smaller":
            case "toggle.resultvalues": case "toggle.undeformed": case "toggle.shellaverage": case "toggle.rigidzones":
            case "toggle.nodeids": case "toggle.memberids": case "toggle.extruded": case "toggle.secnames":
            case "toggle.defspans": case "toggle.matnames": case "toggle.loads": case "toggle.localaxes":
            case "toggle.mesh":
                return true; // display options — on/off, harmless any time
            case "mode.shape":
            case "mode.animate":
                // mode shapes need a result set that is a mode shape
                return c != null && c.ResultSets.Exists(c.ResultSets.IsModeShape);
            case "design.run":
                // needs a design mode for the checked members
                return c != null && DesignCheckFor(c).Mode != DesignCheckMode.Disabled;
            case "design.membersheet":
                // a base plate column and a single stud wall (its worst stud) qualify as well
                return c != null && (c.SelectedMembers().Count == 1 || SelectedBasePlate(c) != null
                    || c.SelectedAreas().Count == 1 && StudWalls.IsStudWall(c.Model, c.SelectedAreas()[0]));
            case "undo": return c != null && c.Undo.CanUndo;
            case "redo": return c != null && c.Undo.CanRedo;
            // Any id not listed, including unknown ones, needs an open document and nothing more.
            default:
                return c != null;
        }
    }

    /// <summary>
    /// Answers whether a button shows as pressed. Ids that are not toggles fall to the default and
    /// are never checked.
    /// </summary>
    private bool CommandChecked(string id)
    {
        var c = Canvas;
        if (id.StartsWith("tool.")) return _currentTool == id.Substring(5);
        // A shell button is checked only while the Shell view is shown and its numeric suffix
        // equals the current ShellForce value, using the same parsing as in RunCommand.
        if (id.StartsWith("shell.")) return c != null && c.ResultView == ResultView.Shell && (int)c.ShellComponent == int.Parse(id.Substring(6));
        // The None view counts as checked whenever it is shown. Any other view counts only while
        // results exist, so a view left selected on a canvas without results does not look active.
        if (id.StartsWith("show.") && FindResultView(id.Substring(5), out ResultView v)) return c != null && c.ResultView == v && (v == ResultView.None || c.Results != null);
        switch (id)
        {
            case "toggle.pdelta": return c != null && c.Model.PDelta;
            // Design and Service share the Design view and differ only in the DesignServiceability
            // flag, so at most one of the two is checked.
            case "show.design": return c != null && c.ResultView == ResultView.Design && c.Design != null && !c.DesignServiceability;
            case "show.service": return c != null && c.ResultView == ResultView.Design && c.Design != null && c.DesignServiceability;
            case "toggle.grid": return _showGrid;
            case "toggle.snapgrid": return _snapGrid;
            case "toggle.snapnode": return _snapNode;
            case "toggle.gridlines": return _showGridLines;
            case "toggle.anchorgrid": return WorkPlane.AnchorGrid;
            case "picture.print": return PrintPalette.Enabled;
            case "toggle.snapgridlines": return _snapGridLines;
            case "toggle.snapmid": return _snapMid;
            case "pick.nodes": return _pickNodes;
            // Mode Shape is checked only while the current results are a mode shape and they are
            // drawn as the deformed view.
            case "mode.shape": return c != null && c.Results is { } results && IsModeShape(results) && c.ResultView == ResultView.Deformed;
            // Animate is checked while the animation timer exists and is running; a stopped timer
            // unchecks it.
            case "mode.animate": return _animTimer != null && _animTimer.Enabled;
            case "influence": return c != null && c.Influence != null;
            case "toggle.resultvalues": return _showResultValues;
            case "toggle.undeformed": return _showUndeformed;
            case "toggle.shellaverage": return _averageAtShellNodes;
            case "toggle.rigidzones": return _hideRigidZones;
            case "pick.members": return _pickMembers;
            case "pick.areas": return _pickAreas;
            case "pick.loads": return _pickLoads;
            case "toggle.snapmember": return _snapMembers;
            case "toggle.nodeids": return _showNodeIds;
            case "toggle.memberids": return _showMemberIds;
            case "toggle.defspans": return c != null && c.ShowDeflectionSpans;
            case "toggle.extruded": return _showExtruded;
            case "toggle.secnames": return _showSectionNames;
            case "toggle.matnames": return _showMaterialNames;
            case "toggle.loads": return _showLoads;
            case "toggle.localaxes": return _showLocalAxes;
            case "labels.member": return c != null && c.Options.MemberPropertyLabel != null;
            case "toggle.mesh": return _showMesh;
            case "toggle.perspective": return c != null && c.Camera.Perspective;
            default: return false;
        }
    }

    // Design: first click computes the design, again toggles the Design view off,
    // clicking Service switches the overlay to the Service comparison (same toggle rules for both).
    private void ShowDesign(bool service)
    {
        // With no document open, nothing happens.
        var c = Canvas;
        if (c == null) return;
        // The Design view is switched off only when a design exists, the Design view is shown and
        // its mode (service or strength) matches the button. Pressing the other button switches
        // the mode instead of switching the view off.
        if (c.Design != null && c.ResultView == ResultView.Design && c.DesignServiceability == service)
        {
            c.ResultView = ResultView.None;
            RefreshRibbon();
            c.Invalidate();
        }
        else
        {
            // The mode is set before RunDesign, so a new design comes up in the mode that was
            // asked for.
            c.DesignServiceability = service;
            if (c.Design == null) RunDesign();   // computes, then switches to the Design view
            else { c.ResultView = ResultView.Design; RefreshRibbon(); c.Invalidate(); }
        }
    }

    // message for a feature of a later version
    private void NotYet(string what) => MessageBox.Show(this, what + " will be available in a later " +
        "version of SOLLAVIK.Frame 3D (this first 3D version covers modelling, work planes, loads, the 3D frame analysis and " +
        "its results).", "SOLLAVIK.Frame 3D", MessageBoxButtons.OK, MessageBoxIcon.Information);

    private void ShowAbout()
    {
        // The dialog is modal to this form and is disposed when it closes.
        using var a = new AboutForm();
        a.ShowDialog(this);
    }

    /// <summary>
    /// Re-reads the enabled and checked state of every ribbon button from the command id it
    /// carries.
    /// </summary>
    private void RefreshRibbon()
    {
        foreach (var b in _ribbonButtons)
        {
            // Buttons with an empty command id are left alone.
            if (b.CommandId.Length == 0) continue;
            bool en = IsCommandEnabled(b.CommandId);
            // Enabled is written only when it differs, so an idle pass that changes nothing does
            // not assign the property again.
            if (b.Enabled != en) b.Enabled = en;
            b.Checked = IsCommandChecked(b.CommandId);
        }
        SyncOtherForcesCombo();
    }

    /// <summary>
    /// Handler that brings the ribbon, the load-case list, the slab-view list and the document tabs
    /// in line with the active canvas.
    /// </summary>
    private void OnIdle(object sender, EventArgs e)
    {
        RefreshRibbon();
        var c = Canvas;
        // The load-case list is rebuilt only when it is closed and not focused, so a choice the
        // user is making is not overwritten, and only when its selection differs from the model's
        // active case.
        if (c != null && !_syncingCombos && !cboLoadCase.DroppedDown && !cboLoadCase.Focused
            && cboLoadCase.SelectedIndex != ActiveCaseIndex(c.Model)) RefreshLoadCaseCombo();
        RefreshAreaViews(c);
        // IndexOf returns -1 when the canvas's SlabComponent is not among the area views; Math.Max
        // turns that into 0, the first entry. With no canvas the index is also 0.
        int vIdx = c != null ? Math.Max(0, _areaViews.IndexOf(c.SlabComponent)) : 0;
        // _syncingCombos is raised while the index is set here and lowered in finally even if the
        // assignment throws; it is the same flag that the load-case check above tests.
        if (!cboDesignSlabs.DroppedDown && !cboDesignSlabs.Focused && cboDesignSlabs.SelectedIndex != vIdx)
        { _syncingCombos = true; try { cboDesignSlabs.SelectedIndex = vIdx; } finally { _syncingCombos = false; } }
        docTabs.Sync(Docs, ActiveDoc);
    }

    // ---------- shortcuts ----------
    private readonly Dictionary<Keys, string> _shortcuts = new();

    private void BuildShortcuts()
    {
        // The keys include the modifier flags, so Ctrl+Shift+S and Ctrl+S are separate entries
        // ("saveas" and "save").
        _shortcuts[Keys.Control | Keys.N] = "new";
        _shortcuts[Keys.Control | Keys.O] = "open";
        _shortcuts[Keys.Control | Keys.S] = "save";
        _shortcuts[Keys.Control | Keys.Shift | Keys.S] = "saveas";
        _shortcuts[Keys.Control | Keys.W] = "close";
        _shortcuts[Keys.Control | Keys.Z] = "undo";
        _shortcuts[Keys.Control | Keys.Y] = "redo";
        _shortcuts[Keys.Control | Keys.A] = "selectall";
        _shortcuts[Keys.Control | Keys.R] = "report";
        _shortcuts[Keys.F5] = "run";
        _shortcuts[Keys.F6] = "design.run";
        _shortcuts[Keys.Control | Keys.Shift | Keys.C] = "snapshot.copy";
        _shortcuts[Keys.F1] = "help";
    }

    /// <summary>
    /// Keys are tested in order: shortcuts, then Escape, then arrow keys. Anything not handled goes
    /// on to the normal key processing.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        var focus = Control.FromHandle(msg.HWnd);                 // the control that actually owns the keyboard
        // Ctrl+A, Z, Y, C, V and X stay with a focused text box or combo box instead of running
        // Select All, Undo or Redo on the model. Other shortcuts, such as F5 or Ctrl+S, still run
        // from inside those controls.
        bool typing = focus is TextBoxBase or ComboBox
                      && (keyData == (Keys.Control | Keys.A) || keyData == (Keys.Control | Keys.Z) || keyData == (Keys.Control | Keys.Y)
                          || keyData == (Keys.Control | Keys.C) || keyData == (Keys.Control | Keys.V) || keyData == (Keys.Control | Keys.X));  // editing keys stay with text boxes
        // Shortcuts run through ExecuteCommand, the same path the application menu uses.
        if (!typing && _shortcuts.TryGetValue(keyData, out string? cmd))
        { ExecuteCommand(cmd); return true; }
        // Escape is sent to the canvas only when the canvas does not have focus, the focus is not
        // in a text box and no combo box list is open. When the canvas has focus, Escape is left
        // to the canvas's own handling.
        if (keyData == Keys.Escape && Canvas != null && !Canvas.ContainsFocus
            && focus is not TextBoxBase && !(focus is ComboBox cb && cb.DroppedDown))
        { Canvas.Escape(); return true; }
        // Arrow keys turn the work plane unless the focused control uses them itself.
        if (IsPlaneKey(keyData) && Canvas != null)
        {
            // HandleHotKey gets the arrow key when no focused editor uses it; returning true keeps
            // it from also moving focus between controls.
            if (!UsesArrowKeys(focus)) { HandleHotKey(keyData); return true; }
            // When a list or grid takes the arrow, the prompt names that control so the user knows
            // why the work plane did not turn. Inside text boxes the arrow just moves the cursor
            // and no message is shown.
            if (focus is not TextBoxBase)             // arrow keys inside text boxes edit text
                promptLabel.Text = "The arrow key went to " + FocusName(focus) +
                    ", not to the Model. Click the Model (or move the mouse over it) to turn the work plane with the arrows.";
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Walks up from the focused control so that an inner part of a property grid or combo box is
    /// still reported as the whole control. A control without a name falls back to its type name.
    /// </summary>
    private static string FocusName(Control? c)
    {
        for (var w = c; w != null; w = w.Parent)
        {
            if (w is PropertyGrid) return "the property panel";
            if (w is ComboBox) return "the list \"" + w.Name + "\"";
        }
        return c == null ? "another window" : string.IsNullOrEmpty(c.Name) ? c.GetType().Name : c.Name;
    }

    /// <summary>
    /// Plain arrows and Ctrl+Left or Ctrl+Right count as plane keys; Ctrl+Up and Ctrl+Down do not
    /// and pass through.
    /// </summary>
    private static bool IsPlaneKey(Keys k) => k is Keys.Up or Keys.Down or Keys.Left or Keys.Right
        || k == (Keys.Control | Keys.Left) || k == (Keys.Control | Keys.Right);

    // Controls that consume arrow keys themselves (lists, editors, scroll bars). Everything
    // else lets the arrow keys through to the model.
    private static bool UsesArrowKeys(Control? c)
    {
        // Walks from the focused control up through its parents. Reaching the canvas or a form
        // first means nothing on the way uses arrows. At each level the canvas or form test comes
        // before the editor test, and a null control returns false.
        for (var w = c; w != null; w = w.Parent)
        {
            if (w is DrawingCanvas or Form) return false;        // reached the model / dialog root
            if (w is TextBoxBase or ComboBox or ListControl or UpDownBase or TreeView
                or ListView or DataGridView or PropertyGrid or TrackBar or ScrollBar) return true;
        }
        return false;
    }

    // ---------- document lifecycle ----------
    private void MainForm_Load(object? sender, EventArgs e)
    {
        // A blank document is created before the startup files are opened, so the window never
        // starts with no document. Paths that no longer exist are skipped without a message.
        NewDocument();
        foreach (var f in StartupFiles)       // files handed over at launch
            if (File.Exists(f)) OpenPath(f);
        // keep the file association registered
        FileAssociation.EnsureRegistered();
        // results files that earlier runs left in the temporary folder
        ResultStore.CleanTemporaryFiles();
    }

    /// <summary>
    /// Runs OnDocumentActivated whenever the active document window changes.
    /// </summary>
    private void MainForm_MdiChildActivate(object? sender, EventArgs e) => OnDocumentActivated();

    //  Application-menu item: its Tag is the command id
    private void AppMenuItem_Click(object? sender, EventArgs e)
    {
        // Menu items whose Tag is not a string do nothing.
        if (sender is ToolStripItem { Tag: string cmd }) ExecuteCommand(cmd);
    }

    private void PropertyGrid_PropertyValueChanged(object? s, PropertyValueChangedEventArgs e)
    {
        var c = Canvas;
        // Edits with no active canvas are ignored and record no undo step.
        if (c == null) return;
        // ONE edit = one undo step: push the before-state captured earlier.
        c.Undo.Push(_propsBefore);
        _propsBefore = c.Undo.Snapshot();
        // A labelled member property edited on members becomes the member label.
        var changedName = e.ChangedItem?.PropertyDescriptor?.Name;
        // The label switches only when the edited property is one the renderer can show on members
        // and at least one selected object is a member. The prompt text comes from the same map.
        if (changedName != null && Renderer.LabelledMemberProperties.ContainsKey(changedName)
            && propertyGrid.SelectedObjects is { } selected && Array.Exists(selected, o => o is Member))
        {
            c.Options.MemberPropertyLabel = changedName;       // switches any other choice off
            promptLabel.Text = Renderer.LabelledMemberProperties[changedName] + " is shown on the members. Esc hides it.";
        }
        // Group and Design categories on members only recompute the design.
        var cat = e.ChangedItem?.PropertyDescriptor?.Category ?? "";
        // The cheaper design-only update is used only when every selected object is a member and
        // the edit is to Group or to a property in a category that starts with "Design". Mixed
        // selections and every other edit go through the full model update. A missing category is
        // treated as empty.
        if (propertyGrid.SelectedObjects is { Length: > 0 } so
            && Array.TrueForAll(so, o => o is Member)
            && (e.ChangedItem?.PropertyDescriptor?.Name == "Group"
                || cat.StartsWith("Design", StringComparison.Ordinal)))
            c.OnDesignSettingsEdited();
        else
            c.OnModelEdited(false);
        // The grid is refreshed after the update so values that depend on the changed property are
        // shown again.
        propertyGrid.Refresh();
    }

    // P-Delta on/off as one undo step; the prompt tells which method the design uses.
    private void TogglePDelta()
    {
        var c = Canvas;
        if (c == null) return;
        // The snapshot is taken before the flag is flipped and pushed after it, so undo restores
        // the previous P-Delta setting in one step.
        string before = c.Undo.Snapshot();
        c.Model.PDelta = !c.Model.PDelta;
        c.Undo.Push(before);
        c.OnModelEdited(false);
        // AISC 360-22 design needs P-Δ: warn at the moment the user turns it off.
        bool steel = c.Model.SteelCode == SteelDesignCode.Aisc360;
        // FirstOrderDesign fills this through out; when it returns false, the text it leaves is
        // appended after "Sway (P-Δ) not included for:".
        string? missing = null;
        promptLabel.Text = c.Model.PDelta
            ? "P-Δ on: second-order analysis (P-Δ and P-δ about both section axes); the design uses the " +
              (SOLLAVIK.Frame3D.Design.DesignEngine.HasStabilityChoice(c.Model.SteelCode)
                  ? "Direct Analysis or the Effective Length Method (Check asks). "
                  : "Direct Analysis Method. ") + "Press F5."
            : steel ? "P-Δ off: first-order analysis. AISC 360-22 design needs P-Δ: Check (F6) warns, and designs only with the first-order forces as they are if you choose so. Press F5."
                    : "P-Δ off: first-order analysis, also for the design – " +
                      SOLLAVIK.Frame3D.Design.DesignEngine.MethodTitle(c.Model, AnalysisMethod.FirstOrder) +
                      (SOLLAVIK.Frame3D.Design.DesignEngine.FirstOrderDesign(c.Model, out missing)
                          ? "" : ". Sway (P-Δ) not included for: " + missing) + ". Press F5.";
    }


    private void SupportCombo_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // The index is checked against the choice array, so a cleared selection (-1) or an index
        // past the end leaves the current support unchanged.
        if (supportCombo.SelectedIndex >= 0 && supportCombo.SelectedIndex < SupportChoices.Length)
            AssignSettings.Support = SupportChoices[supportCombo.SelectedIndex];
        // _syncingSupport is tested so that a Custom support set while the combo is being synced
        // does not switch tools. The support tool is opened only when a document is open;
        // otherwise the status line is updated.
        if (!_syncingSupport && AssignSettings.Support == SupportType.Custom && ActiveDoc != null)
        {
            // "Custom…": switch to the support tool
            SetTool("support", true);
        }
        else UpdateStatus();
    }

    private void SpacingBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Only Enter applies the spacing; other keys edit the box as usual.
        if (e.KeyCode != Keys.Enter) return;
        ApplySpacing();
        // Focus goes back to the canvas so the next arrow keys and Escape reach the model.
        if (Canvas != null) Canvas.Focus();
        // SuppressKeyPress keeps the Enter from being passed on to the text box as a key press.
        e.SuppressKeyPress = true;
    }
}
