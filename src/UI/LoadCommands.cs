/*
 * Turns user actions on loads into changes that can be undone. Each editing command takes an undo
 * snapshot first, calls LoadObjects to change the model, and pushes the snapshot only if something
 * changed. It then tells the canvas the model was edited and selects or reveals the result. Copy
 * and paste share the static Clipboard, which CopyToClipboard fills and PasteFromClipboard hands
 * to a placement tool. ShowMenu builds a right-click menu whose items call these same commands or
 * start placement tools. Edit fills a LoadForm.Spec for the clicked load's part, shows the dialog
 * and writes the values back.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Tools;

namespace SOLLAVIK.Frame3D.UI;

// Commands on loads: copying and pasting, deleting, moving or copying them to other objects or
// load cases, the right-click menu and the editing of their values.
internal static class LoadCommands
{
    /// <summary>
    /// Static, so every canvas shares one clipboard; it stays null until the first successful copy.
    /// </summary>
    public static LoadClipboard? Clipboard { get; private set; }

    // Copies the valid selected loads to the load clipboard.
    public static bool CopyToClipboard(DrawingCanvas c)
    {
        var refs = c.ValidSelectedLoads();
        // An empty selection returns false before Capture runs, so the previous clipboard is kept
        // rather than replaced with nothing.
        if (refs.Count == 0) return false;
        Clipboard = LoadObjects.Capture(refs);
        return true;
    }

    // Arms placement of the copied loads on another object; nothing is copied until the target is
    // chosen.
    public static bool PasteFromClipboard(DrawingCanvas c)
    {
        // Both a null clipboard (no copy yet) and an empty one are refused, so the placement tool
        // never starts without loads to place.
        if (Clipboard == null || Clipboard.Count == 0) return false;
        // The tool gets the clipboard object itself, so it places the loads captured at copy time,
        // not the current selection.
        c.Tool = new LoadPlaceTool(c, Clipboard);
        return true;
    }

    // Deletes the selected loads and records an undo step.
    public static void Delete(DrawingCanvas c, List<LoadRef> refs)
    {
        if (refs.Count == 0) return;
        // The snapshot is taken before the deletion so undo can restore the loads. It is pushed
        // only once Delete reports at least one removed load, so a deletion that removes nothing
        // leaves the undo history and the selection unchanged.
        string? snap = c.Undo.Snapshot();
        if (LoadObjects.Delete(refs) == 0) return;
        c.Undo.Push(snap);
        // The deleted loads no longer exist, so the selection and hover references to them are
        // dropped before the canvas is notified.
        c.SelectedLoads.Clear();
        c.HoverLoad = null;
        c.OnModelEdited(false);
        c.OnSelectionChanged();
    }

    // Moves/copies loads to a target object and/or load case. Returns how many loads were placed.
    public static int Transfer(DrawingCanvas c, List<LoadRef> refs, IModelItem? target,
        int? caseId, bool move, double? position = null)
    {
        // Uses the same snapshot-then-push order as Delete: nothing is pushed when no load was
        // placed, and the returned 0 lets the caller tell that case apart.
        string? snap = c.Undo.Snapshot();
        // The load case menu items pass a null target with a case id; move chooses whether
        // LoadObjects moves the loads or copies them.
        var placed = LoadObjects.Transfer(refs, target, caseId, move, position);
        if (placed.Count == 0) return 0;
        c.Undo.Push(snap);
        c.OnModelEdited(false);
        c.ShowLoadsBriefly(5000);
        // Show what now lies in the active case, so the result is visible.
        var active = placed.FindAll(r => r.CaseId == c.Model.ActiveLoadCaseId);
        c.SelectLoads(active);
        return placed.Count;
    }

    // Places the clipboard loads on the target object in the active load case.
    public static int Paste(DrawingCanvas c, LoadClipboard clip, IModelItem target)
    {
        string? snap = c.Undo.Snapshot();
        // The target case is always the active load case.
        var placed = LoadObjects.Paste(clip, target, c.Model.ActiveLoadCaseId);
        if (placed.Count == 0) return 0;
        c.Undo.Push(snap);
        c.OnModelEdited(false);
        c.ShowLoadsBriefly(5000);
        // Unlike Transfer, every placed load is selected, since all of them lie in the active
        // case.
        c.SelectLoads(placed);
        return placed.Count;
    }

    // ---- Context menu (right-click) ---------------------------------------------------------

    public static void ShowMenu(DrawingCanvas c, System.Drawing.Point screen, LoadRef clicked)
    {
        // Works on the whole valid selection, not only the clicked load; the clicked load only
        // decides the owner kind and the part used by some items. Nothing is shown when no valid
        // load is selected.
        var sel = c.ValidSelectedLoads();
        if (sel.Count == 0) return;
        var kind = clicked.OwnerKind;
        // Only loads on the same kind of owner as the clicked one go to the Copy to and Move to
        // placement tools, while Delete and the load case items act on the whole selection.
        var same = sel.FindAll(r => r.OwnerKind == kind);
        DrawingModel model = c.Model;
        ContextMenuStrip menu = new();
        // Disposal is posted with BeginInvoke so it runs after the Closed event has returned, not
        // while the menu is still closing.
        menu.Closed += (_, __) => menu.BeginInvoke((Action)menu.Dispose);
        // The header names the load when one is selected and only counts them when several are.
        var header = new ToolStripLabel(
            sel.Count == 1 ? LoadObjects.Describe(sel[0], model) : $"{sel.Count} Loads");
        header.Font = new System.Drawing.Font(menu.Font, System.Drawing.FontStyle.Bold);
        menu.Items.Add(header);
        menu.Items.Add(new ToolStripSeparator());

        // Editing values is offered only for a single load, because Edit works on one LoadRef.
        if (sel.Count == 1) menu.Items.Add("Edit Values…", null, (_, __) => Edit(c, sel[0]));

        var erase = new ToolStripMenuItem(sel.Count == 1 ? "Delete" : $"Delete ({sel.Count})",
            null, (_, __) => Delete(c, sel)) { ShortcutKeyDisplayString = "Del" };
        menu.Items.Add(erase);
        menu.Items.Add(new ToolStripSeparator());

        var copyLoad = new ToolStripMenuItem("Copy", null, (_, __) => CopyToClipboard(c))
        {
            ShortcutKeyDisplayString = "Ctrl+C",
        };
        menu.Items.Add(copyLoad);
        // The placement tool is created only when the item is clicked; this item passes move as
        // false and the Move item below passes true.
        var copy = new ToolStripMenuItem("Copy to " + Title(LoadObjects.KindName(kind, true)) + "…",
            null, (_, __) => c.Tool = new LoadPlaceTool(c, same, kind, false))
        {
            ToolTipText = "Then click the " + LoadObjects.KindName(kind, true)
                          + " to copy the load(s) to.",
        };
        menu.Items.Add(copy);
        var move = new ToolStripMenuItem("Move to " + Title(LoadObjects.KindName(kind, false)) + "…",
            null, (_, __) => c.Tool = new LoadPlaceTool(c, same, kind, true))
        {
            ToolTipText = "Then click the " + LoadObjects.KindName(kind, false)
                          + " to move the load(s) to.",
        };
        menu.Items.Add(move);

        // Moves or copies the loads into another load case that is not a spectrum case.
        var into = new ToolStripMenuItem("Move to Load Case");
        var intoCopy = new ToolStripMenuItem("Copy to Load Case");
        foreach (var c2 in model.LoadCases)
        {
            // The active case is left out because the loads already lie there.
            if (c2.Id == model.ActiveLoadCaseId || c2.Spectrum != SpectrumDirection.None) continue;
            // The id is copied into a local so each lambda keeps the id of its own case.
            int id = c2.Id;
            string label = c2.Name + " (" + LoadCases.ShortName(c2.Type) + ")";
            into.DropDownItems.Add(label, null, (_, __) => Transfer(c, sel, null, id, true));
            intoCopy.DropDownItems.Add(label, null, (_, __) => Transfer(c, sel, null, id, false));
        }
        // When the model holds only the active case and spectrum cases, both submenus stay empty
        // and are shown disabled.
        into.Enabled = into.DropDownItems.Count > 0;
        intoCopy.Enabled = intoCopy.DropDownItems.Count > 0;
        menu.Items.Add(into);
        menu.Items.Add(intoCopy);

        // Every load of the same part as the clicked one in the active load case.
        menu.Items.Add(new ToolStripSeparator());
        // The part is read from the clicked load, so with a mixed selection Select Similar follows
        // the clicked one.
        var part = clicked.Part;
        var similar = new ToolStripMenuItem("Select Similar", null, (_, __) =>
            c.SelectLoads(LoadObjects.InCase(model, model.ActiveLoadCaseId)
                .FindAll(r => r.Part == part)))
        {
            ToolTipText = "Selects every " + LoadObjects.PartName(part).ToLowerInvariant()
                          + " in this load case.",
        };
        menu.Items.Add(similar);
        // Replaces the selected loads with the objects that carry them.
        var jump = new ToolStripMenuItem("Select " + Title(
            LoadObjects.KindName(kind, sel.Count > 1)), null, (_, __) =>
        {
            // The load selection is cleared first so the canvas switches from selected loads to
            // selected objects.
            c.SelectedLoads.Clear();
            c.Selection.Clear();
            foreach (var r2 in sel)
                c.Selection.Add(r2.Owner);
            c.OnSelectionChanged();
        })
        {
            ToolTipText = "Selects the " + LoadObjects.KindName(kind, sel.Count > 1)
                          + " that carry the load(s); the property panel shows them.",
        };
        menu.Items.Add(jump);

        menu.Show(c, screen);
    }

    /// <summary>
    /// Capitalizes only the first character, e.g. "member" becomes "Member"; null or empty input is
    /// returned unchanged.
    /// </summary>
    private static string Title(string s)
        => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);

    // Tips for the rows of a line load, shared by the member load and patch editors.
    private static readonly string[] LineTips =
    {
        "Along x: global X, or along the member with Local Axes.",
        "Along y: global Y, or the section's local y.",
        "Along z: global Z (negative = downward), or the section's local z.",
    };

    // Fills the first column with three force components.
    private static void Force(LoadForm.Spec f, string x, string y, string z,
        double a, double b, double c)
    {
        // Force also sets TipsA to global-axis tips, and callers whose loads can use local axes
        // replace them afterwards, as the point load editor does.
        f.HeadA = "Force";
        f.RowsA = new[] { x, y, z };
        f.KindA = UnitKind.Force;
        f.A = new[] { a, b, c };
        f.TipsA = new[]
        {
            "Along global X.", "Along global Y.",
            "Along global Z (up): negative = downward.",
        };
    }

    private static void Moment(LoadForm.Spec f, double a, double b, double c)
    {
        // Fills the second column in the same row order as the forces, so B[i] is the moment about
        // the axis of A[i].
        f.HeadB = "Moment";
        f.RowsB = new[] { "Mx", "My", "Mz" };
        f.KindB = UnitKind.Moment;
        f.B = new[] { a, b, c };
        f.TipsB = new[]
        {
            "About x (right-hand rule).", "About y (right-hand rule).", "About z (right-hand rule).",
        };
    }

    public static void Edit(DrawingCanvas c, LoadRef r)
    {
        // A reference whose load is no longer in the model ends the edit before any dialog or
        // snapshot.
        if (!LoadObjects.Exists(r, c.Model)) return;
        var owner = c.FindForm();
        string title = LoadObjects.Describe(r, c.Model);
        // The snapshot is taken before the dialog, and the values are written straight into the
        // model objects, so pushing it afterwards lets undo return to the values before the edit.
        // A cancelled dialog returns early and pushes nothing.
        string? snap = c.Undo.Snapshot();
        // No case list is shown, so this dialog never changes which case a load is in; that is
        // done with Transfer.
        LoadForm.Spec spec = new() { Title = title, Cases = System.Array.Empty<string>(),
            ShowCase = false };
        switch (r.Part)
        {
            case LoadPart.Nodal:
            {
                // F holds six values: forces at 0 to 2 and moments at 3 to 5.
                NodalLoad nl = r.Node!.Loads[r.CaseId];
                spec.Note = "Forces and moments in global axes (Fz negative = downward). Settlements stay as they are (property panel of the node).";
                Force(spec, "Fx", "Fy", "Fz", nl.F[0], nl.F[1], nl.F[2]);
                Moment(spec, nl.F[3], nl.F[4], nl.F[5]);
                if (!LoadForm.Ask(owner, spec)) return;
                // Writes both columns back in one pass; for example, i = 1 sets F[1] from A[1]
                // (Fy) and F[4] from B[1] (My).
                for (int i = 0; i < 3; i++) { nl.F[i] = spec.A[i]; nl.F[i + 3] = spec.B[i]; }
                // When IsZero reports the load as empty, its case entry is removed from the node
                // instead of being kept.
                if (nl.IsZero) r.Node.Loads.Remove(r.CaseId);
                break;
            }
            case LoadPart.Area:
            {
                AreaLoad al = r.Area!.Loads[r.CaseId];
                spec.Note = "Per unit area: pressure along the area's local z, and components in global X, Y, Z (Z negative = downward).";
                spec.HeadA = "Global";
                spec.RowsA = new[] { "X", "Y", "Z" };
                spec.KindA = UnitKind.Stress;
                spec.A = new[] { al.Gx, al.Gy, al.Gz };
                spec.TipsA = new[]
                {
                    "Force per area along global X.", "Force per area along global Y.",
                    "Force per area along global Z: negative = downward.",
                };
                spec.HeadB = "Pressure";
                // The pressure column has a single row; the two null rows and the padding zeros in
                // B keep it three entries long like column A, and only B[0] is written back.
                spec.RowsB = new[] { "Local z", null, null };
                spec.KindB = UnitKind.Stress;
                spec.B = new[] { al.Pressure, 0, 0 };
                spec.TipsB = new[] { "Along the area's normal (blue z axis); positive = +z.",
                    null, null };
                if (!LoadForm.Ask(owner, spec)) return;
                al.Gx = spec.A[0]; al.Gy = spec.A[1]; al.Gz = spec.A[2];
                al.Pressure = spec.B[0];
                if (al.IsZero) r.Area.Loads.Remove(r.CaseId);
                break;
            }
            case LoadPart.Uniform:
            {
                MemberLoad ml = r.Member!.Loads[r.CaseId];
                spec.Note = "Load per unit length over the whole member.";
                spec.HeadA = "Load";
                spec.RowsA = new[] { "wx", "wy", "wz" };
                spec.KindA = UnitKind.LineLoad;
                spec.A = new[] { ml.Wx, ml.Wy, ml.Wz };
                spec.TipsA = LineTips;
                spec.ShowLocal = true;
                // The Local check box starts from the stored axes and is written back as Local or
                // Global.
                spec.Local = ml.Axes == LoadAxes.Local;
                if (!LoadForm.Ask(owner, spec)) return;
                ml.Wx = spec.A[0]; ml.Wy = spec.A[1]; ml.Wz = spec.A[2];
                ml.Axes = spec.Local ? LoadAxes.Local : LoadAxes.Global;
                break;
            }
            case LoadPart.Patch:
            {
                MemberLoad ml = r.Member!.Loads[r.CaseId];
                // r.Index picks the patch within this case's member load, so the index must still
                // match the list when the dialog closes.
                DistributedPatch p = ml.Patches[r.Index];
                spec.Note = "Load per unit length, varying linearly from the start to the end of the loaded part; start and end as fractions of the member length.";
                spec.HeadA = "At Start";
                spec.RowsA = new[] { "wx", "wy", "wz" };
                spec.KindA = UnitKind.LineLoad;
                spec.A = new[] { p.Wx1, p.Wy1, p.Wz1 };
                spec.TipsA = LineTips;
                spec.HeadB = "At End";
                spec.RowsB = new[] { "wx", "wy", "wz" };
                spec.KindB = UnitKind.LineLoad;
                spec.B = new[] { p.Wx2, p.Wy2, p.Wz2 };
                spec.TipsB = new[] { "Equal to the start = uniform; 0 at one end = triangular.",
                    null, null };
                spec.ShowPosition = true;
                spec.ShowEnd = true;
                spec.FixedFractions = true;
                spec.StartText = "Start";
                spec.Start = p.Start;
                spec.End = p.End;
                spec.StartTip = spec.EndTip = "Fraction of the member length: 0 = start node, 1 = end node.";
                spec.ShowLocal = true;
                spec.Local = p.Axes == LoadAxes.Local;
                // Validate returns an error message, or null when the values are accepted. For
                // example, start 0.4 with end 0.4 gives the end-after-start message, and start 0.2
                // with end 1.3 gives the fraction message.
                spec.Validate = t => t.Start > 1 || t.End > 1
                    ? "Start and end are fractions between 0 and 1."
                    : t.End <= t.Start ? "The end must be after the start." : null;
                if (!LoadForm.Ask(owner, spec)) return;
                p.Wx1 = spec.A[0]; p.Wy1 = spec.A[1]; p.Wz1 = spec.A[2];
                p.Wx2 = spec.B[0]; p.Wy2 = spec.B[1]; p.Wz2 = spec.B[2];
                p.Start = spec.Start;
                p.End = spec.End;
                p.Axes = spec.Local ? LoadAxes.Local : LoadAxes.Global;
                // A patch left all zero is taken out of the list; if that empties the member load,
                // the check after the switch removes the case entry as well.
                if (p.IsZero) ml.Patches.RemoveAt(r.Index);
                break;
            }
            case LoadPart.Point:
            {
                MemberLoad ml = r.Member!.Loads[r.CaseId];
                MemberPointLoad p = ml.Points[r.Index];
                spec.Note = "Concentrated force and moment at a point of the member (position as a fraction of its length from the start node).";
                Force(spec, "Px", "Py", "Pz", p.Px, p.Py, p.Pz);
                // Replaces the global-only tips set by Force, because a point load can also use
                // local axes.
                spec.TipsA = new[]
                {
                    "Along x: global X, or along the member with Local Axes.",
                    "Along y: global Y, or the section's local y.",
                    "Along z: global Z (negative = downward), or the section's local z.",
                };
                Moment(spec, p.Mx, p.My, p.Mz);
                spec.ShowPosition = true;
                spec.FixedFractions = true;
                spec.StartText = "Distance";
                // The dialog's Start field carries the position; no end field is shown for a point
                // load.
                spec.Start = p.Position;
                spec.StartTip = "Fraction of the member length: 0 = start node, 1 = end node, 0.5 = midspan.";
                spec.ShowLocal = true;
                spec.Local = p.Axes == LoadAxes.Local;
                spec.Validate = t => t.Start > 1
                    ? "The distance is a fraction between 0 and 1 (0.5 = midspan)." : null;
                if (!LoadForm.Ask(owner, spec)) return;
                p.Position = spec.Start;
                p.Px = spec.A[0]; p.Py = spec.A[1]; p.Pz = spec.A[2];
                p.Mx = spec.B[0]; p.My = spec.B[1]; p.Mz = spec.B[2];
                p.Axes = spec.Local ? LoadAxes.Local : LoadAxes.Global;
                if (p.IsZero) ml.Points.RemoveAt(r.Index);
                break;
            }
            // Every part not matched above is edited as the member's temperature changes.
            default: // thermal
            {
                MemberLoad ml = r.Member!.Loads[r.CaseId];
                spec.Note = "Temperature changes in °C: uniform, and the difference between the +y and −y faces and between the +z and −z faces.";
                spec.HeadA = "Temperature";
                spec.RowsA = new[] { "Uniform", "Gradient y", "Gradient z" };
                spec.KindA = UnitKind.None;
                spec.UnitA = "°C";
                spec.A = new[] { ml.DeltaT, ml.DeltaTGradient, ml.DeltaTGradientZ };
                spec.TipsA = new[] { "Change of the whole section.", "+y face minus −y face.",
                    "+z face minus −z face." };
                if (!LoadForm.Ask(owner, spec)) return;
                ml.DeltaT = spec.A[0]; ml.DeltaTGradient = spec.A[1];
                ml.DeltaTGradientZ = spec.A[2];
                break;
            }
        }
        // An edit may leave the member with nothing in it.
        if (r.Member != null && r.Member.Loads.TryGetValue(r.CaseId, out var ml2) && ml2.IsZero)
            r.Member.Loads.Remove(r.CaseId);
        // Every cancel returns earlier, so this push only ever follows a confirmed edit.
        c.Undo.Push(snap);
        c.OnModelEdited(false);
        c.OnSelectionChanged();
        c.ShowLoadsBriefly(5000);
    }
}
