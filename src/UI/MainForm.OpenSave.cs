/*
 * Opens, saves and exports models for the document windows, and runs the dialogs and tool windows
 * that edit springs, show member forces and manage member groups. Opening reads the model JSON
 * into a pristine or new document and then restores the results and design files stored beside it.
 * Saving writes the JSON first and hands that same string to both of those files, so on reopening
 * they can be checked against the model they were made for. Edits made through dialogs take an
 * undo snapshot before the change and push it afterwards. The member results window and the groups
 * window each allow one instance, tied to one canvas, and release their hooks when closed.
 */
using System.ComponentModel;
using System.Text;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.IO;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>Main window: ribbon + document windows with a synchronized property panel.</summary>
public partial class MainForm : Form, IRibbonCommandHost
{
    /// <summary>
    /// Restore the saved results for the model whose JSON file is <paramref name="json"/>, if the saved
    /// results still belong to this model; otherwise say why and wait for a fresh F5. Without a results
    /// file it is silent.
    /// </summary>
    void LoadSavedResults(DrawingCanvas c, string path, string json)
    {
        // The results file path comes from the model path alone, so SaveResults and this method
        // always agree on it; with no such file the method returns before the wait cursor is set.
        string file = ResultsFile.PathFor(path);
        if (!File.Exists(file)) return;
        try
        {
            // The finally block resets the cursor on every exit, including the early return when
            // the results are rejected.
            Cursor = Cursors.WaitCursor;
            // Open gets both the loaded model and the exact JSON text read from disk to judge
            // whether the stored results belong to it; it returns null with a reason when they do
            // not, and reports the previously selected set's title through selected.
            var set = ResultStore.Open(file, c.Model, json, out string? selected, out string reason);
            if (set is null)
            {
                promptLabel.Text = "Saved analysis results not used: " + reason + " Press F5 to analyse.";
                return;
            }
            // A negative index, from a missing or unknown selected title, falls back to the first
            // set: for example -1 becomes 0.
            int at = Math.Max(0, set.IndexOf(selected));
            c.SetResultStore(set, at, sameModel: false);
            // No diagram is drawn after opening; the prompt tells the user to pick one on the
            // Results tab.
            c.ResultView = ResultView.None;
            promptLabel.Text = $"Saved analysis results opened ({set.Count} result set(s)) – choose a diagram on the Results tab.";
        }
        catch (Exception ex)
        {
            // Any failure while reading results ends up only in the prompt, so OpenPath still
            // finishes opening the model itself.
            promptLabel.Text = "Saved analysis results not used: " + ex.Message;
        }
        finally { Cursor = Cursors.Default; }
    }

    /// <summary>Write the document's results next to its .sc3d, or remove a stale file when there are none.</summary>
    void SaveResults(DrawingCanvas c, string path, string json)
    {
        string file = ResultsFile.PathFor(path);
        try
        {
            var set = c.ResultSets;
            // A title is passed only when the selected index lies inside the current sets; -1 or a
            // stale index larger than the count gives null.
            string? title = c.SelectedResultIndex >= 0 && c.SelectedResultIndex < set.Count ? set.Title(c.SelectedResultIndex) : null;
            // SaveAs gets the same JSON string that Save just wrote to the model file;
            // LoadSavedResults later hands the JSON read from that file to ResultStore.Open. When
            // there is nothing to save, an existing file is deleted so an older one is not paired
            // with the new model.
            if (set.CanSave) set.SaveAs(file, json, title);
            else if (File.Exists(file)) File.Delete(file);        // no results for this model any more
        }
        catch (Exception ex)
        {
            // The .sc3d itself was saved; the results are a convenience on top of it.
            MessageBox.Show(this, "The model was saved, but its analysis results could not be:\n" + ex.Message, "Save", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    // ---------- file IO ----------

    void OpenPath(string path)
    {
        // A file already open in a window is only brought to the front, never loaded twice; the
        // path comparison ignores case, as Windows file names do.
        foreach (var d in Docs)
            if (string.Equals(d.FilePath, path, StringComparison.OrdinalIgnoreCase)) { d.Activate(); return; }
        try
        {
            string json = File.ReadAllText(path);
            // An untouched active document is reused for the file; otherwise the model goes into a
            // new window.
            var doc = (ActiveDoc is not null && ActiveDoc.IsPristine) ? ActiveDoc : NewDocument();
            var c = doc.Canvas;
            c.Model.LoadJson(json);
            // Clearing undo and selection after the load keeps Undo from stepping back into the
            // previous model and drops references to objects that no longer exist.
            c.Undo.Clear();
            c.Selection.Clear();
            doc.SetSaved(path);
            c.OnSelectionChanged();
            // Results and design are restored with the JSON text just read, after SetSaved has
            // recorded the path.
            LoadSavedResults(c, path, json);
            LoadSavedDesign(c, path, json);
            // Models imported from 2D lie in the XZ plane, so the front view shows them flat; any
            // other model is fitted to the view.
            if (c.Model.ImportedFrom2D) c.SetStandardView(StandardView.Front); else c.ZoomExtents();
            UpdateAll();
            if (c.Model.ImportedFrom2D)
                promptLabel.Text = "2D model opened in the XZ plane (2D x → X, 2D y → Z). Its out-of-plane directions (Uy, Rx, Rz) are held at every node, so it gives the 2D results. Save stores it as a 3D file (.sc3d).";
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Could not open " + Path.GetFileName(path) + ":\n" + ex.Message, "Open", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Returns true once the model file is written and false when the dialog is cancelled or
    /// writing the model fails. A failure in SaveResults shows only a warning, so the save still
    /// counts as done.
    /// </summary>
    bool Save(DocumentForm doc, bool saveAs)
    {
        string? path = doc.FilePath;
        // A path that is not .sc3d, such as an opened .sc2d, forces the dialog so a 3D file is
        // never written over it silently.
        if (path is not null && !path.EndsWith(".sc3d", StringComparison.OrdinalIgnoreCase)) saveAs = true;
        if (saveAs || path is null)
        {
            // Any other file keeps its name when converted: "Gravity model.sc2d" saves as "Gravity model.sc3d".
            string name = path is not null ? AppInfo.BaseName(path) : doc.DisplayName.Replace(' ', '_');
            // Dropping a non-.sc3d path leaves InitialDirectory empty, so the dialog picks its own
            // folder instead of the 2D file's.
            if (path is not null && !path.EndsWith(".sc3d", StringComparison.OrdinalIgnoreCase)) path = null;   // no such file in the 3D world
            // DefaultExt takes the extension without its dot, so "sc3d" is passed here.
            using var dlg = new SaveFileDialog { Filter = SaveFilter, FileName = name + ".sc3d",
                DefaultExt = ".sc3d".TrimStart('.'), AddExtension = true,
                InitialDirectory = path is not null ? Path.GetDirectoryName(path) : "" };
            if (dlg.ShowDialog(this) != DialogResult.OK) return false;
            path = dlg.FileName;
        }
        try
        {
            // The JSON is built once and reused for the model file and both companion files, so
            // all three describe the same model text.
            string json = doc.Canvas.Model.ToJson();
            File.WriteAllText(path!, json);
            SaveResults(doc.Canvas, path!, json);
            SaveDesign(doc.Canvas, path!, json);
            // The document is marked saved under the new path only after all writes have run
            // without an exception.
            doc.SetSaved(path!);
            UpdateAll();
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Could not save file:\n" + ex.Message, "Save", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }

    void ExportCsv()
    {
        var doc = ActiveDoc;
        if (doc is null) return;
        // Only the active document is exported; the suggested file name is its base name with
        // .csv.
        using var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = AppInfo.BaseName(doc.DisplayName) + ".csv" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var model = doc.Canvas.Model;
        // All numbers use invariant culture, so the decimal separator is always a point and cannot
        // clash with the comma that separates fields.
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        var sb = new StringBuilder();
        sb.AppendLine("# SOLLAVIK.Frame 3D model export – values in kN and m (the units the model is stored and analysed in); loads of the active load case");
        sb.AppendLine("# Developed by Example Author, Example University – freeware for teaching purposes. Contact: " + AppInfo.Email);
        sb.AppendLine("# NODES");
        sb.AppendLine("id,x,y,z,support,fixUx,fixUy,fixUz,fixRx,fixRy,fixRz,Fx,Fy,Fz,Mx,My,Mz");
        // Support fixities are written as 1 or 0 per direction, in the column order of the header
        // above.
        foreach (var n in model.Nodes)
            sb.AppendLine(string.Join(",", n.Id, n.X.ToString(inv), n.Y.ToString(inv), n.Z.ToString(inv), n.Support,
                n.FixX ? 1 : 0, n.FixY ? 1 : 0, n.FixZ ? 1 : 0, n.FixRx ? 1 : 0, n.FixRy ? 1 : 0, n.FixRz ? 1 : 0,
                n.Fx.ToString(inv), n.Fy.ToString(inv), n.Fz.ToString(inv), n.Mx.ToString(inv), n.My.ToString(inv), n.Mz.ToString(inv)));
        sb.AppendLine();
        sb.AppendLine("# MEMBERS (curved members: divide them into straight elements for other programs)");
        sb.AppendLine("id,type,kind,n1,n2,material,section,betaDeg,length,riseOverChord,wx,wy,wz,loadAxes,releaseStart(N Vy Vz T My Mz),releaseEnd");
        foreach (var m in model.Members())
        {
            // A member whose section is not found gets material 0, because the material is read
            // from the section.
            var sec = model.GetSection(m.SectionId);
            // Only arcs fill the riseOverChord column with their bulge; other members leave it
            // empty, which keeps the column count the same.
            var arc = m as ArcElement;
            sb.AppendLine(string.Join(",", m.Id, m.Type, m.Kind, m.N1.Id, m.N2.Id, sec?.MaterialId ?? 0, m.SectionId,
                m.BetaDeg.ToString(inv), m.Length.ToString(inv), arc is not null ? arc.Bulge.ToString(inv) : "",
                m.Wx.ToString(inv), m.Wy.ToString(inv), m.Wz.ToString(inv), m.LoadAxes, Flags(m.ReleaseI), Flags(m.ReleaseJ)));
        }
        sb.AppendLine();
        sb.AppendLine("# PARTIAL / TRAPEZOIDAL MEMBER LOADS (start and end as fractions of the member length)");
        sb.AppendLine("member,loadCase,start,end,wx1,wy1,wz1,wx2,wy2,wz2,axes");
        // Load patches are written for every load case in each member's load table, keyed by case,
        // and all-zero patches are skipped; the nodal and uniform member loads above come from the
        // member and node fields themselves.
        foreach (var m in model.Members())
            foreach (var kv in m.Loads)
                foreach (var pt in kv.Value.Patches)
                    if (!pt.IsZero)
                        sb.AppendLine(string.Join(",", m.Id, kv.Key, pt.Start.ToString(inv), pt.End.ToString(inv),
                            pt.Wx1.ToString(inv), pt.Wy1.ToString(inv), pt.Wz1.ToString(inv),
                            pt.Wx2.ToString(inv), pt.Wy2.ToString(inv), pt.Wz2.ToString(inv), pt.Axes));
        sb.AppendLine();
        sb.AppendLine("# MATERIALS");
        sb.AppendLine("id,name,E,nu,unitWeight");
        foreach (var mat in model.Materials)
            sb.AppendLine(string.Join(",", mat.Id, mat.Name.Replace(',', ' '), mat.E.ToString(inv), mat.Nu.ToString(inv), mat.UnitWeight.ToString(inv)));
        sb.AppendLine();
        sb.AppendLine("# SECTIONS (Ix: major axis, bending about local z; Iy: minor axis, bending about local y)");
        sb.AppendLine("id,name,shape,A,Ix,Iy,J");
        foreach (var s in model.Sections)
            sb.AppendLine(string.Join(",", s.Id, s.Name.Replace(',', ' '), s.Shape, s.A.ToString(inv), s.Imajor.ToString(inv), s.Iminor.ToString(inv), s.J.ToString(inv)));
        // The file is written in one call, only after the whole text has been built.
        try { File.WriteAllText(dlg.FileName, sb.ToString()); }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            MessageBox.Show(this, "The file could not be written (is it open in another program?)\n\n" + ex.Message,
                "Export CSV", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Writes one character per flag in array order, for example {true,false,false,false,true,true}
    /// gives "100011", matching the N Vy Vz T My Mz order named in the CSV header.
    /// </summary>
    static string Flags(bool[] f)
    {
        var sb = new StringBuilder();
        foreach (var v in f) sb.Append(v ? '1' : '0');
        return sb.ToString();
    }

    /// <summary>
    /// The current culture is tried first and then the invariant one. With a comma-decimal culture,
    /// "2,5" parses as 2.5 on the first try, and "2.5" fails there because Float does not allow
    /// group separators, then parses as 2.5 on the second try.
    /// </summary>
    static bool TryParse(string s, out double v) =>
        double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out v) ||
        double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);

    // ---------- help ----------

    void ShowHelp()
    {
        // The whole help text is a single modal message box built from fixed text plus the name,
        // version, developer and contact values from AppInfo.
        MessageBox.Show(this,
            AppInfo.Name + " " + AppInfo.Version + " – 3D frame and shell modelling, analysis and design\n" +
            AppInfo.Author + ". Contact: " + AppInfo.Email + "\n\n" +
            "3D VIEW  (global Z is up)\n" +
            "  Right-drag or Alt+left-drag (off the items) = orbit.  Middle-drag, Space+drag or Shift+arrows = pan.  Wheel = zoom at the cursor.  F = zoom extents.\n" +
            "  View tab → Isometric / Top / Front / Right, Perspective.  Annotate tab → Local axes (x red, y green, z blue), Extruded sections.\n\n" +
            "WORK PLANES  (Draw tab → Work plane)\n" +
            "  Everything you draw lies on the active work plane (the light grid). The cursor snaps to its grid.\n" +
            "  XY at Z / XZ at Y / YZ at X = a plane parallel to a global plane.   3 nodes = an inclined plane through three selected nodes\n" +
            "  (also: two members that meet, or one selected arc / spline).   Offset = parallel to the active plane, optionally turned.\n" +
            "  Look at = turn the view square to the plane, so you draw on it as in 2D.   The list picks the active plane; Planes… edits them.\n" +
            "  Arrow keys turn the active plane 90° about its own axes: Up / Down about x (u), Left / Right about y (v), Ctrl+Left / Right about z (normal).\n" +
            "  Snapping to an existing node, a member or a grid intersection works anywhere in space, also off the plane.\n" +
            "  The Spacing / Size boxes on the Draw tab set the grid of the active work plane.\n\n" +
            "DRAWING\n" +
            "  S  Select / move     N  Node     L  Line (chains; Esc / right-click to stop)\n" +
            "  A  Arc: start → end → a point on the arc          B  Spline: click points; Enter / double-click to finish\n" +
            "  Arcs and splines are flat curves in the work plane and remember that plane. Shift while drawing = along the plane's u or v axis.\n" +
            "  Select a curve and drag its pink handles to reshape it (the handle stays in the curve's plane).\n\n" +
            "EDITING\n" +
            "  Click = select, Ctrl+click or Shift+click = add/remove (Ctrl / Shift + box adds), drag = move parallel to the work plane.  Drag on empty space: left→right = window, right→left = crossing.\n" +
            "  Del = delete, Ctrl+Z / Ctrl+Y = undo / redo, Ctrl+A = select all.  The panel on the right edits coordinates, supports, loads and properties.\n\n" +
            "MODIFY  (work on the selection; exact values in a dialog, or pick points)\n" +
            "  M  Move (ΔX, ΔY, ΔZ)     O  Copy (e.g. ΔZ = story height, n copies)     T  Rotate (about the plane normal or a global axis)\n" +
            "  E  Mirror (global plane, work plane, or a line picked in the work plane)     I  Divide     Connect = joint nodes where members cross\n\n" +
            "SUPPORTS & LOADS\n" +
            "  U  Support – Fixed / Pinned / Roller … in the list; the six directions Ux … Rz individually in the property panel.  Springs = 6 spring supports.\n" +
            "  P  Nodal load (Fx, Fy, Fz, Mx, My, Mz)     W  Distributed member load (wx, wy, wz; global or local axes; uniform, partial, trapezoidal)\n" +
            "  J  Point load on members.   Shift+click / Shift+drag removes.  Enter = change the values.  Loads go to the active load case.\n" +
            "  With the Select tool a drawn load is an object: click its arrows or its value to select it (Ctrl+click adds), Del deletes it, drag it onto another\n" +
            "  member / node / area to move it (Ctrl+drag copies; a point load lands where it is dropped), Ctrl+C then Ctrl+V and clicks place copies.\n\n" +
            "MEMBERS\n" +
            "  Local axes: x from start to end; y = the section's depth direction (vertical plane, up; for columns: global X); z = x × y.\n" +
            "  Section angle β (property panel) turns the section about the member.  Ix bends about local z (major), Iy about local y (minor), J twists.\n" +
            "  C = assign section.   H = end releases (N, Vy, Vz, T, My, Mz; default a moment hinge My + Mz).   Element kind Truss = axial force only.\n\n" +
            "SELECT TAB  (after View)\n" +
            "  Selection filter (third column of Select): Nodes, Beams, Shells. While one or more are on, clicking and window selection\n" +
            "  pick only those kinds; with all three off everything can be selected.\n" +
            "  Select: All, Beams (all members), Shell (all areas), Beam ∥ X / Y / Z (straight members along a global axis).\n" +
            "  Snap: to the grid, the grid lines, nodes, mid-points and members while drawing.\n\n" +
            "GRID\n" +
            "  Grid X / Grid Y: spacing of the work plane's snap grid along its u and v axes (X and Y in a plan). The size of the drawn grid\n" +
            "  is set under Planes… (Home tab), where the work planes are made and chosen.\n\n" +
            "ANNOTATE → TEXT & RESULTS\n" +
            "  Larger / Smaller: size of the node and member numbers and of the result values.  Values: show or hide the numbers on the result\n" +
            "  diagrams.  Undeformed: show or hide the model drawn under the results.\n\n" +
            "MODAL AND BUCKLING\n" +
            "  Analysis → Modal: frequencies and mode shapes, mass = downward loads of a load case or combination / g (in X, Y, Z).\n" +
            "  Analysis → Buckling: load factors λ with the member axial forces and the shell membrane forces.\n" +
            "  Analysis → Modes: pick a mode in the list (Mode shape shows it; the Results tab lists only the static results).\n" +
            "  Loads & BCs → Diaphragm: rigid floor diaphragms (nodes of a floor move together in plan: Ux, Uy, Rz), drawn as dashed outlines, with a\n" +
            "  master node ⊕ at each floor's centre of mass: loads on it act on the whole floor, its displacement is the floor's.\n" +
            "  Analysis → Spectrum: ASCE 7-22 response spectrum (SDS, SD1, TL, R, Cd, Ie, ρ). Creates load cases EX and EY; a combination with them\n" +
            "  gives the static part ± the CQC response (an envelope). Forces scaled to V = Cs·W; report with modes, base shear, drifts and θ.\n\n" +
            "TEMPLATES AND LOAD GENERATORS\n" +
            "  Draw → Templates: building frame (bays in X and Y, stories, slabs, bracing), shed (portal frames along Y with eave / ridge beams), trusses.\n" +
            "  Loads & BCs → Generate: Area load on selected members (tributary width), Snow (ASCE 7-22, on the roof slabs or the roof members of the frames),\n" +
            "  Wind (ASCE 7-22 MWFRS, on the frames in vertical planes along X or Y; tributary width from the frame positions).\n\n" +
            "SHELL AREAS\n" +
            "  Q  Area: click 3 or 4 corners (3 clicks + Enter for a triangle). Enter before the first click = thickness and material.\n" +
            "  F  Polygon area: any number of corners (re-entrant corners allowed); Enter, right-click or a click on the first corner closes it.\n" +
            "  D  Opening: click its corners inside an area. It is its own object (select, move, copy, delete); it must stay clear of the\n" +
            "     outline of the area and of other openings. Polygon areas and areas with openings get a free mesh of quadrilaterals.\n" +
            "  An area is one object. The analysis meshes it internally (Shell mesh = element size, for the model or for selected areas).\n" +
            "  Areas that share an edge share its nodes, beams along area edges are divided to follow the shell mesh, and nodes on or inside an area\n" +
            "  (column tops, supports) become mesh nodes – all automatically. Show mesh displays the mesh and the beam divisions (orange dots).\n" +
            "  Local axes: z = normal (blue), x and y in the area. Turn +90° / −90° and Set axes… turn x, y about the normal; Flip normal reverses z.\n" +
            "  K  Area load: global X, Y, Z per unit area, or pressure along local z.  Results tab: Mxx, Myy, Mxy, Qx, Qy, Nxx, Nyy, Nxy, von Mises.\n" +
            "  Moments are per unit width in the area's local axes; positive = tension on the +z face.\n\n" +
            "ANALYSIS\n" +
            "  F5 = analyse every load case and combination (P-Δ switch on the Analysis tab for second-order analysis).\n" +
            "  Results tab: deformed shape, N, Vy, Vz, T, My, Mz (drawn in the member's local planes), reactions, envelopes.  Ctrl+R = results table.\n" +
            "  A 3D model needs support against all six rigid-body movements; the message names the node and direction when it is unstable.\n\n" +
            "RIBBON\n" +
            "  Right-click the ribbon (or Annotate → Ribbon groups) to hide or show the groups of the current tab. The choice is remembered.\n\n" +
            "FILES\n" +
            "  Models are saved as .sc3d. StruCraft 2D files (.sc2d) open as 3D models in the XZ plane with their out-of-plane directions held.\n" +
            "  Import DXF: lines, arcs and polylines → members, 3DFACEs and closed plane polylines → areas (plan, 3D or elevation drawings).\n" +
            "  Export DXF: members, areas, openings and nodes as an R12 DXF, one layer per group.\n\n" +
            "DESIGN (Design tab)\n" +
            "  Codes: the design codes of the Model, a list per material – steel AISC 360-22 or ECP 205-2026 (both LRFD; ECP: column curve of §5.3, R-factor flexure of §6.2,\n" +
            "  slender flanges and webs, slenderness limits of Table 3.1). Load cases → Generate then makes the ECP 205 combinations (§2.3.1).\n" +
            "  Check (F6): AISC 360-22 or ECP 205-2026 steel, ADM 2020 aluminum, NDS 2024 timber and ACI 318-25 concrete members over the strength combinations,\n" +
            "  with bending about both axes, shear in both directions, torsion and deflection (service combinations). Check takes the design forces\n" +
            "  from the analysis (F5); when the design needs other forces it says why and runs the design analyses first (kept for the next Check):\n" +
                        "  P-Δ on = Direct Analysis Method (0.8EA, 0.8τbEI, notional loads, K = 1);\n" +
            "  P-Δ off = first order with each code's method – ECP 205-2001 K and A1, ECP 205-2026 multiplier A (§3.6.2.1), AISC App. 7.3\n" +
            "  (notional loads 2.1α(Δ/L)Yi ≥ 0.0042Yi, B1, K = 1); ECP 205-2007, cold-formed, aluminum and concrete: B1 only, without sway – P-Δ on for them.\n" +
            "  Ratios: members coloured by their demand / capacity.  Parameters: K, unbraced lengths, Cb, Cm, deflection limits, role.\n" +
            "  Groups + Auto-size: the lightest library section per group that passes.  Report: HTML report with the calculations.\n" +
            "  Slabs and walls (concrete areas): required As per face and direction (Wood–Armer), shear, wall checks and punching at columns;\n" +
            "  the Slabs / walls list chooses what the design view shows.\n\n" +
            "ANALYSIS EXTRAS\n" +
            "  Modes: Mode shape and Animate.  Results → Influence: influence lines along selected members, with a moving vehicle.\n" +
            "  ELF: ASCE 7-22 §12.8 base shear, level forces, accidental torsion, load cases and drifts.  Offsets: rigid end zones of the members.",
            AppInfo.Name + " " + AppInfo.Version + " – Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // ---------- aggregate member operations ----------

    void EndChange(DrawingCanvas c, string before)
    {
        // The caller must take the snapshot before changing the model; pushing it afterwards makes
        // the completed edit one undo step.
        c.Undo.Push(before);
        c.OnModelEdited(false);
        UpdatePropertyGrid();
    }

    void EditSprings()
    {
        var c = Canvas;
        if (c is null) return;
        var nodes = c.SelectedNodes();
        var members = c.SelectedMembers();
        // With nothing selected the dialog is not opened at all, only a hint is shown.
        if (nodes.Count == 0 && members.Count == 0)
        {
            MessageBox.Show(this, "Select the nodes that get a spring support and / or the members that get semi-rigid ends, then click Springs.", "Springs", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // The snapshot is taken before the dialog opens and nothing is copied back after OK, so
        // Undo returns to the state from before the dialog.
        string before = c.Undo.Snapshot();
        using var form = new SpringsForm();
        form.Setup(nodes, members);
        // On Cancel nothing is pushed and the model is not reported as edited.
        if (form.ShowDialog(this) != DialogResult.OK) return;
        c.Undo.Push(before);
        c.OnModelEdited(false);
        UpdatePropertyGrid();
        promptLabel.Text = "Springs updated (Undo to go back). Press F5 to analyse.";
    }

    void ShowReport(string title, string text)
    {
        // The report window is modeless and owned by the main form, so it stays above it while the
        // user keeps working.
        var f = new ResultsReportForm(title, text);
        f.Show(this);
    }

    // ---------- member results ----------

    void SetHideRigidZones(bool hide)
    {
        // The setting is stored first so that ApplyViewSettingsToAll and an open member results
        // window both read the new value.
        _hideRigidZones = hide;
        ApplyViewSettingsToAll();
        if (_memberResultsWin is not null) _memberResultsWin.HideRigidZones = hide;
        RefreshRibbon();
        promptLabel.Text = hide
            ? "Hide offsets on: the force diagrams start at the face of the support (the member end offsets / rigid zones are left out, as in the design)."
            : "Hide offsets off: the force diagrams are drawn from node to node, through the end offsets / rigid zones.";
    }

    void Canvas_MemberDoubleClicked(object? sender, MemberHit hit)
    {
        var member = hit.Member;
        // Double-clicks are handled only when they come from the active document's canvas.
        if (sender is not DrawingCanvas c || !ReferenceEquals(c, Canvas)) return;
        // Without any result sets there is nothing to plot, so only a prompt is shown.
        if (c.ResultSets.Count == 0)
        {
            promptLabel.Text = $"Member {member.Id}: run the analysis first, then double-click a member to see its forces and deflections along it.";
            return;
        }
        // The window is bound to one canvas; closing it raises FormClosed, whose handler clears
        // the field, so the next test creates a fresh window for this canvas.
        if (_memberResultsWin is not null && !ReferenceEquals(_memberResultsWin.Canvas, c)) _memberResultsWin.Close();
        if (_memberResultsWin is null)
        {
            var f = new MemberResultsForm(c) { HideRigidZones = _hideRigidZones };
            f.HideRigidZonesChanged = SetHideRigidZones;
            // The reference check keeps a window that closes late from clearing the field after a
            // newer window has taken it.
            f.FormClosed += (_, _) => { if (ReferenceEquals(_memberResultsWin, f)) _memberResultsWin = null; };
            var wa = Screen.FromControl(this).WorkingArea;
            // The window is placed 40 px inside the main form's right edge and kept within the
            // screen's work area. For example, with a work area 0 to 1920, Right = 1900 and width
            // 500, x = min(1360, 1420) = 1360.
            f.Location = new Point(Math.Max(wa.Left, Math.Min(Right - f.Width - 40, wa.Right - f.Width)),
                                   Math.Max(wa.Top, Math.Min(Top + 140, wa.Bottom - f.Height)));
            _memberResultsWin = f;
            f.Show(this);
        }
        // The window opens at the point along the member where the double-click hit, given as a
        // fraction of its length.
        _memberResultsWin.ShowMember(member, hit.Fraction);
        _memberResultsWin.Activate();
        promptLabel.Text = $"Member {member.Id} results: move the slider, click or drag on the diagrams, or use the mouse wheel / arrow keys to read the forces along the member. Double-click another member to show it.";
    }

    // ---------- member groups ----------

    void EditGroups()
    {
        // Only one groups window exists; asking again just brings it forward.
        if (_groupsWin is not null) { _groupsWin.Activate(); return; }
        var c = Canvas;
        if (c is null) return;
        var f = new GroupsForm();
        // Each group edit runs between a snapshot and a push, so every change is one undo step,
        // and it reports a design-settings change rather than a model edit. A disposed canvas
        // ignores the call.
        f.Change = act =>
        {
            if (c.IsDisposed) return;
            string before = c.Undo.Snapshot();
            act();
            c.Undo.Push(before);
            c.OnDesignSettingsEdited();
            UpdatePropertyGrid();
            RefreshRibbon();
        };
        // Showing a group replaces the whole selection, selected loads included, so later panel
        // edits apply to exactly the group's members.
        f.SelectInView = ms =>
        {
            if (c.IsDisposed) return;
            c.Selection.Clear();
            c.SelectedLoads.Clear();
            foreach (var m in ms) c.Selection.Add(m);
            c.OnSelectionChanged();
            c.Invalidate();
            promptLabel.Text = $"{ms.Count} member(s) of the group selected: the property panel, Design parameters and Assign section now work on all of them.";
        };
        // Highlighting uses a set separate from the selection; it is cleared when the window
        // closes.
        f.HighlightInView = ms =>
        {
            if (c.IsDisposed) return;
            c.Highlighted.Clear();
            foreach (var m in ms) c.Highlighted.Add(m);
            c.Invalidate();
        };
        // The window starts from the members already selected in the view.
        f.Setup(c.Model, c.SelectedMembers());
        // These two handlers are kept in local variables so the same delegates can be unsubscribed
        // when the window closes.
        EventHandler follow = (_, _) => { if (_groupsWin is not null) _groupsWin.SetSelection(c.SelectedMembers()); };
        EventHandler gone = (_, _) => { if (_groupsWin is not null) _groupsWin.Close(); };
        c.SelectionChanged += follow;
        c.Disposed += gone;
        // Handlers are removed and the highlight cleared only while the canvas is still alive;
        // once it is disposed there is nothing left to detach from or redraw.
        f.FormClosed += (_, _) =>
        {
            _groupsWin = null;
            if (!c.IsDisposed)
            {
                c.SelectionChanged -= follow;
                c.Disposed -= gone;
                c.Highlighted.Clear();
                c.Invalidate();
            }
        };
        _groupsWin = f;
        // A manual start position makes the Location set below take effect when the form is shown.
        f.StartPosition = FormStartPosition.Manual;
        var wa = Screen.FromControl(this).WorkingArea;
        f.Location = new Point(Math.Max(wa.Left, Math.Min(Right - f.Width - 40, wa.Right - f.Width)),
                               Math.Max(wa.Top, Math.Min(Top + 160, wa.Bottom - f.Height)));
        f.Show(this);
        promptLabel.Text = "Member groups: select members in the Model (click, box, Ctrl+click) – the window follows the selection; each change can be undone.";
    }
}
