/*
 * Runs the main form's commands that edit area local axes and normals, shell and member mesh sizes
 * and the beam–shell link, creates and switches work planes, sets the view orientation and manages
 * the ribbon's right-click menu and hidden groups. Model edits follow one order: take an undo
 * snapshot of the model, change it, then hand the snapshot to EndChange or push it to the undo
 * stack, and then refresh the property grid and the prompt. Each work-plane command builds a
 * WorkPlane, gives it a unique name and passes it to ActivatePlane, which records the change and
 * resynchronises the plane combo. View and ribbon choices are kept in small per-user text files,
 * and a file that cannot be read leaves the defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;

// Work planes, local axes and meshes of the model, the view orientation and the ribbon groups
// of the main form.

namespace SOLLAVIK.Frame3D.UI
{
    public partial class MainForm
    {
        // ---------- Area axes, normal, internal mesh ----------

        /// <summary>The local axes of the selected areas: the angle that turns them, or aligning
        /// their x axis with a global direction.</summary>
        private void SetAreaAxes(DrawingCanvas c)
        {
            // Works on the canvas passed in; the selection is read once and used both for the
            // dialog's starting values and for the edit.
            List<AreaElement> areas = c.SelectedAreas();
            WorkPlane p = c.Plane;
            double[] r;
            // Show the first area's current angle only when the selection agrees on it.
            bool sameAngle = areas.TrueForAll(a => Math.Abs(a.AngleDeg - areas[0].AngleDeg) < 1e-9);
            // The dialog returns three numbers: r[0] the alignment choice, r[1] the angle and r[2]
            // a flag that makes the angle relative. It opens on the alignment used last time
            // (s_areaAlign is static) and with the relative flag off.
            using (var dlg = new AreaAxesForm())
                r = dlg.Ask(this, "Local z is the normal of the area (Flip normal reverses it). " +
                    "Local x and y lie in the area; the angle turns them about the normal. Angle 0: x is " +
                    "global X projected onto the area (global Y for an area perpendicular to X). Shell " +
                    "forces (Mxx, Myy, Nxx …) are reported in these axes, so turn them to the direction " +
                    "you need, e.g. along the reinforcement.",
                    new double[] { s_areaAlign, sameAngle ? areas[0].AngleDeg : 0d, 0d });
            // A null result means the dialog was cancelled, so nothing is changed and no undo
            // entry is made.
            if (r == null) return;
            int align = (int)r[0];
            // Remembered for the next call, including the reset and direction choices.
            s_areaAlign = align;
            // Indexed by the alignment choice: 1 to 3 are global X, Y and Z, 4 and 5 the active
            // work plane's U and V. Entry 0 is never used as a direction because choice 0 means
            // "use the angle", and choice 6 means "reset".
            var axes = new[] { Point3D.Zero, Point3D.UnitX, Point3D.UnitY, Point3D.UnitZ, p.U, p.V };
            // The snapshot is taken before any area changes so that one undo restores them all.
            string snapshot = c.Undo.Snapshot();
            int skipped = 0;
            foreach (AreaElement a in areas)
            {
                // With the relative flag each area keeps its own angle and adds r[1], so areas at
                // 30° and 50° with r[1] = 20 become 50° and 70°. Without it they all get r[1].
                if (align == 0) a.AngleDeg = NormalizeAngle(r[2] != 0 ? a.AngleDeg + r[1] : r[1]);
                else if (align == 6) a.AngleDeg = 0;
                else if (!a.AlignLocalX(axes[align])) skipped++;   // perpendicular to that direction
            }
            EndChange(c, snapshot);
            UpdatePropertyGrid();
            // The count excludes the skipped areas. For example, 5 selected with 2 skipped reports
            // 3 updated.
            promptLabel.Text = $"Local axes of {areas.Count - skipped} area(s) updated."
                + (skipped > 0 ? $" {skipped} area(s) are perpendicular to that direction and were left as they were." : "");
        }

        /// <summary>Reverses the normal of the selected areas.</summary>
        private void FlipAreas()
        {
            DrawingCanvas c = Canvas;
            if (c == null) return;
            List<AreaElement> areas = c.SelectedAreas();
            // With nothing selected there is nothing to flip, so the user gets a hint instead of
            // an empty undo step.
            if (areas.Count == 0)
            {
                MessageBox.Show(this, "Select one or more areas first. A selected area shows " +
                    "its local axes: the blue z axis is the normal.", "Flip normal",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string snapshot = c.Undo.Snapshot();
            // This only toggles the flag, so flipping the same areas twice restores them.
            foreach (AreaElement a in areas) a.FlipNormal = !a.FlipNormal;
            EndChange(c, snapshot);
            UpdatePropertyGrid();
            promptLabel.Text = $"Normal of {areas.Count} area(s) reversed (pressure loads and the sign of the moments follow local z).";
        }

        /// <summary>
        /// Sets the model-wide shell mesh size and, in the same dialog, the mesh size of the
        /// selected areas, then shows the mesh and reports how many shell elements it gives.
        /// </summary>
        private void EditShellMesh()
        {
            DrawingCanvas c = Canvas;
            if (c == null) return;
            List<AreaElement> areas = c.SelectedAreas();
            // The dialog shows the selection's own size only when all selected areas agree. An
            // empty or mixed selection shows 0.
            bool sameSelected = areas.Count > 0 && areas.TrueForAll(a => a.MeshSize == areas[0].MeshSize);
            double current = sameSelected ? areas[0].MeshSize : 0;
            double[] r;
            // The dialog is chosen by the number of selected areas. r[0] is the model-wide size
            // and r[1] the size for the selected areas.
            using (ShellMeshForm dlg = ShellMeshForm.For(areas.Count))
                r = dlg.Ask(this, "Each area is meshed inside the analysis into four-node shell " +
                    "elements of about this size. The area stays one object in the model. Areas that " +
                    "share an edge share the nodes along it (the finer size decides), and beams along " +
                    "area edges are divided at the same nodes automatically. Nodes lying on or inside " +
                    "an area (a column under a slab) become mesh nodes. Triangular areas are meshed " +
                    "with quadrilaterals too. Smaller elements give more accurate results and take " +
                    "longer; Show Mesh displays the mesh.",
                    new double[] { c.Model.ShellMeshSize, current });
            if (r == null) return;
            double size = r[0];
            // Only the model-wide size is checked here. A zero or negative value stops the command
            // before the undo snapshot, so the model is untouched.
            if (size <= 0)
            {
                MessageBox.Show(this, "The mesh size must be larger than 0.", "Shell Mesh",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string snapshot = c.Undo.Snapshot();
            c.Model.ShellMeshSize = size;
            // Every selected area gets the same r[1], even if their sizes differed before.
            if (areas.Count > 0) foreach (AreaElement a in areas) a.MeshSize = r[1];
            EndChange(c, snapshot);
            UpdatePropertyGrid();
            // The display is switched on only once. If the mesh is already shown, the view
            // settings are not reapplied.
            if (!_showMesh)
            {
                _showMesh = true;          // asking for the mesh size means you want to see the mesh
                ApplyViewSettingsToAll();
            }
            int count = 0;
            // The mesh is built only to count its quadrilaterals. If the mesher raises
            // AnalysisException the count stays 0 and the edit is still kept.
            try { count = ShellMesher.Build(c.Model).Quads.Count; } catch (AnalysisException) { }
            promptLabel.Text = $"Shell mesh size {DisplayUnits.Text(c.Model.ShellMeshSize, UnitKind.Length, "0.###")}: {count} shell element(s). Press F5 to analyse.";
        }

        /// <summary>How beams take up the shell's own degrees of freedom where they meet an area.</summary>
        private void EditBeamShell()
        {
            DrawingCanvas c = Canvas;
            if (c == null) return;
            // The dialog returns six flags, one per degree of freedom, or null when cancelled.
            bool[] r = BeamShellForm.Edit(this, c.Model.BeamShellDofs);
            if (r == null) return;
            bool same = true;
            // All six flags are compared with the model's, so an unchanged OK adds no undo entry
            // and no prompt.
            for (int k = 0; k < 6; k++) if (r[k] != c.Model.BeamShellDofs[k]) same = false;
            if (same) return;
            string snapshot = c.Undo.Snapshot();
            // The model stores the new set through its setter rather than by having the array's
            // entries written here.
            c.Model.SetBeamShellDofs(r);
            EndChange(c, snapshot);
            promptLabel.Text = "Beam–shell connection: beams take " + DrawingModel.BeamShellDofsText(r)
                + " from the shell at its mesh nodes. Press F5 to analyse.";
        }

        /// <summary>The analysis mesh size of the selected members.
        /// One member stays one member in the model and the results; only the solver divides it.</summary>
        private void EditMemberMesh()
        {
            DrawingCanvas c = Canvas;
            if (c == null) return;
            List<Member> members = c.SelectedMembers();
            bool sameSelected = members.Count > 0 && members.TrueForAll(m => m.MeshElements == members[0].MeshElements);
            // As with areas, the selection's own count is shown only when all selected members
            // agree; otherwise the dialog shows 0.
            int current = sameSelected ? members[0].MeshElements : 0;
            double[] r;
            using (MemberMeshForm dlg = MemberMeshForm.For(members.Count))
                r = dlg.Ask(this, "Every frame member is divided into at least this many analysis elements " +
                    "inside the solver. The member stays one member in the model: its loads, section " +
                    "and results belong to the whole member, and no nodes are added to the Model. Members are always cut " +
                    "where they need it (point loads, ends of partial loads, nodes lying on them; " +
                    "curves into many pieces; P-Δ at least 4). For static analysis the results are exact " +
                    "with 1; more elements matter for P-Δ and for later modal / buckling analyses. " +
                    "Truss bars are always one element.",
                    new double[] { c.Model.MemberMeshElements, current });
            if (r == null) return;
            string snapshot = c.Undo.Snapshot();
            // The cast truncates toward zero, so an entry of 2.7 is stored as 2.
            c.Model.MemberMeshElements = (int)r[0];
            // Every selected member gets the same count, whatever it had before.
            if (members.Count > 0) foreach (Member m in members) m.MeshElements = (int)r[1];
            EndChange(c, snapshot);
            UpdatePropertyGrid();
            promptLabel.Text = $"Internal mesh: at least {c.Model.MemberMeshElements} element(s) per member. Press F5 to analyse.";
        }

        // ---------- The work-plane combo ----------

        private void RefreshPlaneCombo()
        {
            // The combo may not exist yet when this is called early, so nothing is done then.
            if (planeCombo == null) return;
            DrawingCanvas c = Canvas;
            // While this flag is set, PlaneCombo_SelectedIndexChanged ignores the combo's events,
            // so filling it here does not activate a plane and make undo entries. The finally
            // block clears the flag even if filling fails.
            _syncingPlanes = true;
            try
            {
                var names = new List<string>();
                // The value stays -1 with no canvas or when no plane has the active id, and that
                // index clears the combo's selection.
                int active = -1;
                if (c != null)
                    for (int i = 0; i < c.Model.WorkPlanes.Count; i++)
                    {
                        names.Add(c.Model.WorkPlanes[i].Name);
                        if (c.Model.WorkPlanes[i].Id == c.Model.ActiveWorkPlaneId) active = i;
                    }
                // The items are rebuilt only when the names or their order differ. A plain change
                // of the active plane therefore keeps the list as it is.
                bool same = names.Count == planeCombo.Items.Count;
                for (int i = 0; same && i < names.Count; i++) same = (string)planeCombo.Items[i] == names[i];
                if (!same)
                {
                    planeCombo.BeginUpdate();
                    planeCombo.Items.Clear();
                    foreach (string n in names) planeCombo.Items.Add(n);
                    planeCombo.EndUpdate();
                }
                // While the list is dropped down the user is choosing, so the selection is not
                // moved under them.
                if (planeCombo.SelectedIndex != active && !planeCombo.DroppedDown) planeCombo.SelectedIndex = active;
                planeCombo.Enabled = c != null;
            }
            finally { _syncingPlanes = false; }
        }

        private void PlaneCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            DrawingCanvas c = Canvas;
            // The index is checked against the model's list in case the combo and the model have
            // drifted apart.
            if (!_syncingPlanes && c != null && planeCombo.SelectedIndex >= 0 && planeCombo.SelectedIndex < c.Model.WorkPlanes.Count)
            {
                ActivatePlane(c, c.Model.WorkPlanes[planeCombo.SelectedIndex], false);
                // Focus goes back to the canvas so that keyboard input reaches the drawing again.
                c.Focus();
            }
        }

        /// <summary>
        /// Makes a plane active. A new plane is first given the current grid and added to the
        /// model; an existing one only has its id made active. Either way the change is one undo
        /// step.
        /// </summary>
        private void ActivatePlane(DrawingCanvas c, WorkPlane p, bool isNew)
        {
            // The snapshot must be taken before the plane is added or activated, or undo would
            // restore the new state.
            string snapshot = c.Undo.Snapshot();
            if (isNew)
            {
                // The new plane takes the grid of the current one, so it looks like what you were
                // working on.
                p.CopyGridFrom(c.Plane);
                c.Model.AddWorkPlane(p, true);
            }
            else c.Model.ActiveWorkPlaneId = p.Id;
            // The change is pushed straight to the undo stack, and then the model, the canvas, the
            // spacing display and the combo are refreshed one by one.
            c.Undo.Push(snapshot);
            c.Model.NotifyChanged();
            c.Invalidate();
            ShowSpacing();
            RefreshPlaneCombo();
            promptLabel.Text = "Work plane: " + p.Name + ". New points are drawn on it; \"Look at\" turns the view square to it.";
        }

        // ---------- New work planes ----------

        /// <summary>A work plane parallel to a global plane: its level comes from the global axis,
        /// its grid from the current plane, which is not changed.</summary>
        private void NewGlobalPlane(int axis)
        {
            // Axis 0 gives a plan parallel to XY at a Z level, 1 an elevation parallel to XZ at a
            // Y level and 2 one parallel to YZ at an X level.
            DrawingCanvas c = Canvas;
            if (c == null) return;
            // The selected node's coordinate is the usual level to start from.
            double seed = 0;
            List<Node> sel = c.SelectedNodes();
            // Only the first selected node is used, and it supplies the coordinate across the new
            // plane: Z for axis 0, Y for 1 and X for 2.
            if (sel.Count > 0) seed = axis == 0 ? sel[0].Z : axis == 1 ? sel[0].Y : sel[0].X;
            double[] r;
            using (var dlg = GlobalPlaneForm.For(axis))
                r = dlg.Ask(this, "A new work plane parallel to a global plane. Select a node first " +
                    "to start from its coordinate. Lines, arcs and splines are then drawn on this plane.",
                    new double[] { seed });
            if (r == null) return;
            WorkPlane p = axis == 0 ? WorkPlane.PlanXY(r[0])
                        : axis == 1 ? WorkPlane.ElevationXZ(r[0])
                        : WorkPlane.ElevationYZ(r[0]);
            string lvl = DisplayUnits.Text(r[0], UnitKind.Length, "0.###");
            // The name records the plane and its level in display units, so the same level entered
            // twice gets the same base name and UniquePlaneName numbers the second one.
            p.Name = axis == 0 ? "XY @ Z = " + lvl
                   : axis == 1 ? "XZ @ Y = " + lvl
                   : "YZ @ X = " + lvl;
            ActivatePlane(c, UniquePlaneName(c, p), true);
        }

        /// <summary>
        /// Appends " (2)", " (3)" and so on until no plane in the model has the name. If "A" and "A
        /// (2)" exist, the result is "A (3)". The plane passed in is renamed and returned.
        /// </summary>
        private static WorkPlane UniquePlaneName(DrawingCanvas c, WorkPlane p)
        {
            string baseName = p.Name;
            string name = baseName;
            for (int k = 2; c.Model.WorkPlanes.Exists(q => q.Name == name); k++) name = baseName + " (" + k + ")";
            p.Name = name;
            return p;
        }

        /// <summary>A plane from three selected nodes: node 1 is the origin, node 2 the end of the
        /// local u axis (origin to node 2) and node 3 a point in the plane.</summary>
        private void NewPlaneFromThreeNodes()
        {
            DrawingCanvas c = Canvas;
            if (c == null) return;
            List<Node> sel = c.SelectedNodes();
            // The arc or spline is used only when no nodes are selected; any selected node takes
            // precedence.
            if (sel.Count == 0)
            {
                // No nodes selected: a selected arc or spline defines its own plane.
                foreach (Member mem in c.SelectedMembers())
                {
                    // Straight members have no plane of their own and are skipped. The first
                    // curved member found decides, and the command ends there.
                    if (!(mem is CurveMember cm)) continue;
                    WorkPlane cp = cm.Plane;
                    cp.Name = "Plane of member " + cm.Id;
                    ActivatePlane(c, UniquePlaneName(c, cp), true);
                    return;
                }
            }
            // Fewer than three nodes: the nodes of the selected model objects.
            if (sel.Count < 3)
            {
                List<Node> owners = DrawingModel.NodesOf(c.Selection);
                if (owners.Count >= 3) sel = owners;
            }
            if (sel.Count < 3)
            {
                MessageBox.Show(this, "Select three nodes that are not on one line (Select tool, " +
                    "Shift+click): the first is the origin of the plane, the second gives the direction " +
                    "of its u axis and the third a point in the plane. Two members that meet, or one arc / " +
                    "spline, also define a plane.",
                    "Work plane by 3 nodes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Sorting by id makes the result independent of the order of selection: the lowest id
            // is the origin and the next the u direction.
            sel.Sort((a, b) => a.Id.CompareTo(b.Id));
            WorkPlane p = null;
            // FromThreePoints returns null for three points on one line, so each later node is
            // tried as the third point until one gives a plane.
            for (int k = 2; k < sel.Count && p == null; k++)   // skip a third node that lies on the line
                p = WorkPlane.FromThreePoints(sel[0].Position, sel[1].Position, sel[k].Position);
            // A null plane here means every candidate third node was on the line through the first
            // two.
            if (p == null)
            {
                MessageBox.Show(this, "The selected nodes lie on one line, so they do not define a plane.",
                    "Work plane by 3 nodes", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            p.Name = $"Plane through nodes {sel[0].Id}, {sel[1].Id}, {sel[2].Id}";
            ActivatePlane(c, UniquePlaneName(c, p), true);
        }

        private void OffsetWorkPlane()
        {
            DrawingCanvas c = Canvas;
            if (c == null) return;
            // The distance along the normal, then the angles about the new plane's own u and v axes.
            double[] cur;
            // The dialog opens with a distance of 3 and both angles 0. Its three results are the
            // distance and the angles about u and v.
            using (var dlg = new OffsetPlaneForm())
                cur = dlg.Ask(this, $"A new work plane parallel to \"{c.Plane.Name}\". The distance is measured " +
                    $"along its normal ({c.Plane.Normal}); negative = the other side. " +
                    "The angles turn the new plane about its own u and v axes (0 = parallel).",
                    new double[] { 3d, 0d, 0d });
            if (cur == null) return;
            // The offset comes first and the turns are applied after it, about u and then about v.
            // Swapping the two turns would give a differently oriented plane.
            WorkPlane p = c.Plane.Offset(cur[0]);
            if (cur[1] != 0) p = p.RotatedAboutU(cur[1]);
            if (cur[2] != 0) p = p.RotatedAboutV(cur[2]);
            // A plane that was only offset keeps the name Offset gave it; a turned one is renamed.
            if (cur[1] != 0 || cur[2] != 0) p.Name = c.Plane.Name + " (offset, turned)";
            ActivatePlane(c, UniquePlaneName(c, p), true);
        }

        private void ManageWorkPlanes()
        {
            DrawingCanvas c = Canvas;
            if (c == null) return;
            // The snapshot is taken before the dialog opens because the dialog edits the model
            // directly. It is both the undo entry and the way to throw the edits away.
            string snapshot = c.Undo.Snapshot();
            using (var dlg = new WorkPlanesForm(c.Model))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    // On cancel the model is rebuilt from the snapshot and the selection is
                    // cleared, so that nothing stays selected from before the reload.
                    c.Model.LoadJson(snapshot);     // the dialog's edits are thrown away
                    c.Selection.Clear();
                    c.OnSelectionChanged();
                    return;
                }
            }
            // On OK the pre-dialog state becomes one undo step, and the view and the combo are
            // refreshed for the edited list.
            c.Undo.Push(snapshot);
            c.Model.NotifyChanged();
            c.Invalidate();
            ShowSpacing();
            RefreshPlaneCombo();
        }

        // ---------- The global view's vertical axis and isometric corner ----------

        // Only the drawing changes: the model, its coordinates and the gravity load are untouched.
        // Remembered, per user.
        private static string ViewSettingsFile => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FrameCraft3D", "view.txt");

        /// <summary>
        /// Reads key=value lines. A line that does not split into exactly two parts at '=' is
        /// skipped, as are unknown keys and values that do not parse, so each setting either loads
        /// or keeps its default.
        /// </summary>
        private void LoadViewOrientation()
        {
            try
            {
                if (System.IO.File.Exists(ViewSettingsFile))
                    foreach (string line in System.IO.File.ReadAllLines(ViewSettingsFile))
                    {
                        string[] kv = line.Split('=');
                        if (kv.Length != 2) continue;
                        // Enum names are matched as saved by SaveViewOrientation, which writes
                        // each enum's ToString().
                        if (kv[0].Trim() == "Up" && Enum.TryParse(kv[1].Trim(), out VerticalAxis u)) Camera3D.Vertical = u;
                        if (kv[0].Trim() == "IsoCorner" && Enum.TryParse(kv[1].Trim(), out IsoCorner c)) Camera3D.DefaultIsoCorner = c;
                        if (kv[0].Trim() == "AnchorGrid" && bool.TryParse(kv[1].Trim(), out bool anchorGrid)) WorkPlane.AnchorGrid = anchorGrid;
                        if (kv[0].Trim() == "PrintPictures" && bool.TryParse(kv[1].Trim(), out bool pictures)) PrintPalette.Enabled = pictures;
                    }
            }
            catch (Exception) { }          // a bad file just leaves the defaults
            // The tooltips are updated whether or not the file exists, so they always describe the
            // current orientation.
            UpdateViewTooltips();
        }

        /// <summary>
        /// Writes all four settings each time, so changing one keeps the others. Booleans are
        /// written as True or False, which bool.TryParse reads back. A failed write is ignored and
        /// the session keeps its values.
        /// </summary>
        private static void SaveViewOrientation()
        {
            try
            {
                // The settings folder may not exist on first use, so it is created before writing.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ViewSettingsFile));
                System.IO.File.WriteAllLines(ViewSettingsFile, new[] {
                    "Up=" + Camera3D.Vertical,
                    "IsoCorner=" + Camera3D.DefaultIsoCorner,
                    "AnchorGrid=" + WorkPlane.AnchorGrid,
                    "PrintPictures=" + PrintPalette.Enabled });
            }
            catch (Exception) { }
        }

        private void ShowOrientationMenu()
        {
            // The menu is built anew on each click so that the check marks reflect the current
            // orientation.
            var m = new ContextMenuStrip();
            m.Items.Add(new ToolStripLabel("Vertical Axis") { Font = new Font(m.Font, FontStyle.Bold) });
            foreach (VerticalAxis up in new[] { VerticalAxis.Z, VerticalAxis.Y })
            {
                // Each item's click handler captures its own axis.
                VerticalAxis u = up;
                var item = new ToolStripMenuItem(up == VerticalAxis.Z ? "Z Up" : "Y Up")
                {
                    ToolTipText = up == VerticalAxis.Z ? "X and Y horizontal." : "X and Z horizontal.",
                    Checked = Camera3D.Vertical == up
                };
                item.Click += (s, e) => SetViewOrientation(u, Camera3D.DefaultIsoCorner);
                m.Items.Add(item);
            }
            m.Items.Add(new ToolStripSeparator());
            m.Items.Add(new ToolStripLabel("Isometric From") { Font = new Font(m.Font, FontStyle.Bold) });
            // One item per IsoCorner value. CornerNames is indexed by the enum's integer value, so
            // the two must stay in the same order.
            foreach (IsoCorner corner in Enum.GetValues(typeof(IsoCorner)))
            {
                IsoCorner c = corner;
                var item = new ToolStripMenuItem(CornerNames[(int)corner] + "  (" + Camera3D.CornerText(corner) + ")")
                {
                    Checked = Camera3D.DefaultIsoCorner == corner
                };
                item.Click += (s, e) => SetViewOrientation(Camera3D.Vertical, c);
                m.Items.Add(item);
            }
            // Disposal is posted rather than done inside Closed, so the menu is not disposed while
            // its own event is still running.
            m.Closed += (s, e) => BeginInvoke(new Action(m.Dispose));
            // The menu drops down from the button's lower-left corner.
            m.Show(btnViewOrientation, new Point(0, btnViewOrientation.Height));
        }

        /// <summary>
        /// The new orientation is stored, saved to the user's file and shown in the tooltips. Then
        /// every open document is set to the isometric view so that the change is visible at once.
        /// </summary>
        private void SetViewOrientation(VerticalAxis up, IsoCorner corner)
        {
            Camera3D.Vertical = up;
            Camera3D.DefaultIsoCorner = corner;
            SaveViewOrientation();
            UpdateViewTooltips();
            foreach (DocumentForm d in Docs) d.Canvas.SetStandardView(StandardView.Isometric);
            promptLabel.Text = $"View orientation: {(up == VerticalAxis.Z ? "Z" : "Y")} up, isometric view from the {CornerNames[(int)corner].ToLowerInvariant()} " +
                $"({Camera3D.CornerText(corner)}). This changes the view only: gravity and the loads stay in −Z.";
        }

        /// <summary>
        /// The view buttons' tooltips depend on the vertical axis and on the chosen iso corner, so
        /// they are rewritten after every change.
        /// </summary>
        private void UpdateViewTooltips()
        {
            bool yUp = Camera3D.Vertical == VerticalAxis.Y;
            btnViewIso.ToolTipText = $"Isometric view from {CornerNames[(int)Camera3D.DefaultIsoCorner].ToLowerInvariant()} ({Camera3D.CornerText(Camera3D.DefaultIsoCorner)}) – change it with Orientation";
            btnViewTop.ToolTipText = yUp
                ? "Plan view from +Y (looking down, X to the right, −Z up on screen)"
                : "Plan view (looking down, X to the right, Y up)";
            btnViewFront.ToolTipText = yUp
                ? "Elevation from +Z (X to the right, Y up)"
                : "Elevation from −Y (X to the right, Z up)";
            btnViewRight.ToolTipText = yUp
                ? "Elevation from +X (−Z to the right, Y up)"
                : "Elevation from +X (Y to the right, Z up)";
            btnViewOrientation.ToolTipText = $"Orientation: {(yUp ? "Y" : "Z")} up; isometric from the {CornerNames[(int)Camera3D.DefaultIsoCorner].ToLowerInvariant()}. Click to change.";
        }

        // ---------- The ribbon groups ----------

        // The hidden groups, one "tab | group" key per line, per user.
        private static string RibbonSettingsFile => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FrameCraft3D", "ribbon.txt");

        /// <summary>
        /// Gives the ribbon one shared right-click menu, collects each tab's groups in tab-index
        /// order and hides the groups listed in the user's ribbon file.
        /// </summary>
        private void InitRibbonGroups()
        {
            // One right-click menu for the whole ribbon.
            _ribbonMenu = new ContextMenuStrip();
            // The menu's items are rebuilt each time it opens. If there is nothing to show, the
            // opening is cancelled so that no empty menu appears.
            _ribbonMenu.Opening += (s, e) => { FillRibbonMenu(); e.Cancel = _ribbonMenu.Items.Count == 0; };
            ribbon.ContextMenuStrip = _ribbonMenu;   // the blank strip behind the button rows too
            foreach (TabPage tab in ribbon.TabPages)
            {
                var groups = new List<RibbonGroup>();
                // The groups of the tab, in tab-index order.
                foreach (Control c in tab.Controls) if (c is RibbonGroup g) groups.Add(g);
                // A stable sort keeps groups with equal tab indexes in control order. GroupKey
                // numbers repeated names by this order, so it must be the same on every start.
                ListUtil.StableSort(groups, RibbonGroup.CompareTabIndex);
                if (groups.Count == 0) continue;
                // Tabs without groups are not recorded and never laid out here.
                _ribbonGroups[tab] = groups;
                tab.ContextMenuStrip = _ribbonMenu;   // the strip between the groups
                foreach (RibbonGroup g in groups) SetMenu(g);
            }
            // A key per line. A missing or unreadable file leaves every group shown.
            var hidden = new HashSet<string>();
            try
            {
                if (System.IO.File.Exists(RibbonSettingsFile))
                    foreach (string line in System.IO.File.ReadAllLines(RibbonSettingsFile))
                        if (line.Trim().Length > 0) hidden.Add(line.Trim());
            }
            catch (Exception) { }
            foreach (var t in _ribbonGroups)
            {
                for (int k = 0; k < t.Value.Count; k++)
                    if (hidden.Contains(GroupKey(t.Key, t.Value, k))) t.Value[k].Hidden = true;
                // Each tab is re-laid out once after its groups' hidden flags are applied.
                LayoutGroups(t.Key);
            }
        }

        /// <summary>
        /// Sets the shared menu on a control and recursively on all its children, so a right-click
        /// anywhere in a group opens it.
        /// </summary>
        private void SetMenu(Control c)
        {
            // Text boxes and combo boxes, together with their children, keep their own menu.
            if (c is TextBox || c is ComboBox) return;   // they keep their own edit menu
            c.ContextMenuStrip = _ribbonMenu;
            foreach (Control k in c.Controls) SetMenu(k);
        }

        /// <summary>The key of a group: the tab's text, the group's text and, when the tab holds
        /// the same group name more than once, its occurrence number.</summary>
        private static string GroupKey(TabPage tab, List<RibbonGroup> groups, int index)
        {
            // Counts earlier groups in the tab with the same text. The first occurrence gets no
            // number and later ones get 2, 3 and so on. For groups "Lines", "Planes", "Lines" in
            // tab "Draw", index 2 gives "Draw | Lines | 2" and index 0 gives "Draw | Lines".
            int dup = 0;
            for (int k = 0; k < index; k++) if (groups[k].Text == groups[index].Text) dup++;
            return tab.Text.Trim() + " | " + groups[index].Text.Trim() + (dup > 0 ? " | " + (dup + 1) : "");
        }

        /// <summary>Re-flows the groups' buttons after one was hidden or shown.</summary>
        private void LayoutGroups(TabPage tab)
        {
            // The tab is laid out again so the groups close up or open around the hidden or shown
            // one, and then it and its children are repainted.
            tab.PerformLayout();
            tab.Invalidate(true);
        }

    }
}
