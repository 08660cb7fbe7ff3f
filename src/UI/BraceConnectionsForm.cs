/*
 * Lets the user edit the gusset connections at brace ends in a dialog, working on cloned copies so
 * the model is only changed through the list that Edit returns after OK. The constructor gathers
 * the brace ends (member and node pairs), the valid stored connections keyed by "member@node", and
 * the results source: the design results, or else analysis results that contain load combinations.
 * After any selection or edit, RefreshRows redesigns every row and caches the outcome in _results,
 * and SelectionChanged feeds the property grid, the buttons and the preview. UpdateButtons,
 * ShowPreview and OpenSheet read that cache instead of designing again.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Brace connections (gusset / knife plate) of the model's steel braces: every
/// brace end that meets a steel beam or column, with a list of brace ends on the
/// left and the connection fields on the right (groups of fields can be edited
/// together). With design or analysis results each connection is checked at once.
/// </summary>
public sealed class BraceConnectionsForm : Form
{
    private readonly DrawingModel _model;
    private readonly DesignResults? _design;
    private readonly IReadOnlyList<AnalysisResult>? _analysis;
    private readonly Action<BraceConnectionDesign>? _sheet;

    private readonly Dictionary<string, BraceConnection> _conns = new();
    private readonly List<KeyValuePair<Member, Node>> _ends = new();
    private readonly Dictionary<string, BraceConnectionDesign> _results = new();

    private readonly ListView _list = new();
    private readonly PropertyGrid _grid = new();
    private readonly BracePreview _preview = new();
    private readonly Label _hint = new();
    private readonly Button _add = new();
    private readonly Button _remove = new();
    private readonly Button _copy = new();
    private readonly Button _sheetButton = new();
    private readonly Button _ok = new();
    private readonly Button _cancel = new();
    private readonly ToolTip _tips = new();

    /// <summary>The rows in the order the user selected them (the first picked is the
    /// source of the copy button).</summary>
    private readonly List<ListViewItem> _picked = new();

    private BraceConnectionsForm(DrawingModel model, DesignResults? design,
        IReadOnlyList<AnalysisResult>? analysis, ICollection<Member>? selected,
        Action<BraceConnectionDesign>? sheet)
    {
        _model = model;
        _design = design;
        _sheet = sheet;
        // Analysis results are only kept when there is no design and they contain load
        // combinations, so at most one of _design and _analysis is non-null and Result prefers the
        // design.
        _analysis = design == null && ConnectionDesigner.HasCombinations(model, analysis)
            ? analysis : null;

        BuildLayout();

        // the stored connections (valid for the current ends)
        foreach (BraceConnection bc in model.BraceConnections)
            if (model.BraceConnectionValid(bc)) _conns[Key(bc.MemberId, bc.NodeId)] = bc.Clone();

        // Stored connections whose end is not among the candidates are added below so they still
        // appear and can be edited or removed. The ends are matched by object reference, so the
        // same Member and Node instances must be used.
        _ends.AddRange(BraceConnectionDesigner.Candidates(model));
        foreach (BraceConnection bc in model.BraceConnections)
        {
            if (!model.BraceConnectionValid(bc)) continue;
            Member m = model.MemberById(bc.MemberId);
            Node n = model.NodeById(bc.NodeId);
            if (!_ends.Exists(e => ReferenceEquals(e.Key, m) && ReferenceEquals(e.Value, n)))
                _ends.Add(new KeyValuePair<Member, Node>(m, n));
        }
        // Sorts by member id, then node id. For example, (3,7), (3,2) and (1,9) become (1,9),
        // (3,2), (3,7). Edit returns the connections in this order.
        _ends.Sort((a, b) => a.Key.Id != b.Key.Id ? a.Key.Id.CompareTo(b.Key.Id) : a.Value.Id.CompareTo(b.Value.Id));
        foreach (KeyValuePair<Member, Node> e in _ends)
        {
            // the kind of an existing connection follows the brace section
            if (_conns.TryGetValue(Key(e), out BraceConnection bc))
                if (BraceConnectionDesigner.KindOf(model.GetSection(e.Key.SectionId)) is { } kind) bc.Kind = kind;
        }

        _hint.Text = "Brace ends (HSS, angles, channels, I-sections) that meet a steel beam or column. The " +
                     "gusset is welded to that member; HSS braces have a knife plate in a slot, the others are " +
                     "bolted to the gusset. Add a connection, then edit it on the right – select several to edit " +
                     "them together. " + (model.SteelCode != SteelDesignCode.Aisc360 && model.SteelCode != SteelDesignCode.Ecp205_2001
                         ? "Brace connections are checked by AISC 360-22: choose it in Design → Codes."
                         : design != null ? "They are checked at once with the axial forces of the last design analysis."
                         : (_analysis != null ? "They are checked at once with the axial forces of the analysis (F5)."
                             : "Analyse (F5) with the load combinations and they are checked here at once."));
        foreach (KeyValuePair<Member, Node> e in _ends)
        {
            // Only the node column is filled here. RefreshRows fills the other five columns. The
            // Tag holds the end, and every handler casts it back.
            ListViewItem item = new(new[] { "", e.Value.Id.ToString(), "", "", "", "" }) { Tag = e };
            _list.Items.Add(item);
            // Brace ends whose member was selected in the model start selected, so both ends of
            // one brace can start selected.
            if (selected != null && selected.Contains(e.Key)) item.Selected = true;
        }
        RefreshRows();
        // When nothing was preselected, the first row is selected so the grid and preview have
        // something to show. SelectionChanged is then called directly so the buttons and preview
        // are set even if no selection event fired.
        if (_list.SelectedItems.Count == 0 && _list.Items.Count > 0) _list.Items[0].Selected = true;
        SelectionChanged();
    }

    private void BuildLayout()
    {
        Text = "Brace connections";
        Font = SystemFonts.MessageBoxFont;
        StartPosition = FormStartPosition.CenterParent;   // centred over the owner
        MinimizeBox = false;
        ShowInTaskbar = false;
        Size = new Size(1360, 860);
        MinimumSize = new Size(900, 500);

        _hint.Dock = DockStyle.Top;
        _hint.AutoSize = false;
        _hint.Height = 52;
        _hint.Padding = new Padding(8, 6, 8, 4);

        _list.View = System.Windows.Forms.View.Details;
        _list.FullRowSelect = true;
        _list.HideSelection = false;
        _list.Dock = DockStyle.Fill;
        _list.Columns.Add("Brace", 150);
        _list.Columns.Add("Node", 50);
        _list.Columns.Add("Kind", 170);
        _list.Columns.Add("Gusset on", 170);
        _list.Columns.Add("Connection", 220);
        _list.Columns.Add("Design", 100);
        _list.SelectedIndexChanged += (_, _) => SelectionChanged();
        // Keeps _picked in the order rows were selected. A row is removed, then appended again if
        // it is now selected, so selecting a row again moves it to the end. Deselected rows drop
        // out.
        _list.ItemSelectionChanged += (_, ie) =>
        {
            _picked.Remove(ie.Item);
            if (ie.IsSelected) _picked.Add(ie.Item);
        };
        _list.DoubleClick += (_, _) => OpenSheet();

        _grid.Dock = DockStyle.Fill;
        _grid.ToolbarVisible = false;
        _grid.PropertySort = PropertySort.Categorized;
        // BeginInvoke queues the refresh on the message loop, so it runs after the grid has
        // finished handling the edit. Rows, buttons and preview are then rebuilt from the
        // committed value.
        _grid.PropertyValueChanged += (_, _) => BeginInvoke(new Action(() => { RefreshRows(); UpdateButtons(); UpdatePreview(); }));
        // Passes the name of the grid property in focus to the preview so it can mark that
        // dimension. It passes an empty string when a category row has no descriptor.
        _grid.SelectedGridItemChanged += (_, e) => _preview.Highlight = e.NewSelection?.PropertyDescriptor != null
            ? BraceConnection.PropertyName(e.NewSelection.PropertyDescriptor!.Name) : "";
        _preview.Dock = DockStyle.Fill;

        SplitContainer split = new() { Dock = DockStyle.Fill };
        split.Panel1.Controls.Add(_list);
        SplitContainer side = new() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        side.Panel1.Controls.Add(_grid);
        side.Panel2.Controls.Add(_preview);
        split.Panel2.Controls.Add(side);
        Load += (_, _) =>
        {
            try
            {
                // Splits at 48% of the current size, with at least 300 and 150 pixels. For
                // example, a split 1300 pixels wide gets 624. SplitterDistance throws
                // InvalidOperationException when the value does not fit the panel minimums, and
                // that case keeps the default split.
                split.SplitterDistance = Math.Max(300, (int)(split.Width * 0.48));
                side.SplitterDistance = Math.Max(150, (int)(side.Height * 0.48));
            }
            catch (InvalidOperationException) { }
        };

        FlowLayoutPanel buttons = new() { Dock = DockStyle.Left, AutoSize = true, Padding = new Padding(6), WrapContents = false };
        FlowLayoutPanel right = new() { Dock = DockStyle.Right, AutoSize = true, Padding = new Padding(6), FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false };
        Setup(_add, "Add connection", AddButton_Click, "Add a connection at the selected brace ends that have none");
        Setup(_remove, "Remove", RemoveButton_Click, "Remove the connections of the selected brace ends");
        Setup(_copy, "Same as first picked", CopyButton_Click, "Give every selected brace end the connection of the one picked first (shown in bold)");
        Setup(_sheetButton, "Sheet…", (_, _) => OpenSheet(), "Open the design sheet of the selected connection");
        Setup(_ok, "OK", null, null);
        _ok.DialogResult = DialogResult.OK;
        Setup(_cancel, "Cancel", null, null);
        _cancel.DialogResult = DialogResult.Cancel;
        buttons.Controls.AddRange(new Control[] { _add, _remove, _copy, _sheetButton });
        right.Controls.AddRange(new Control[] { _cancel, _ok });
        Panel bar = new() { Dock = DockStyle.Bottom, Height = 48 };
        bar.Controls.Add(buttons);
        bar.Controls.Add(right);

        AcceptButton = _ok;
        CancelButton = _cancel;
        // Windows Forms docks the last added control first, so _hint takes the top and bar takes
        // the bottom before split fills what is left. Changing this order changes the layout.
        Controls.Add(split);
        Controls.Add(bar);
        Controls.Add(_hint);
    }

    /// <summary>
    /// Buttons with no click handler (OK and Cancel) close the dialog through DialogResult instead.
    /// </summary>
    private void Setup(Button b, string text, EventHandler? click, string? tip)
    {
        b.Text = text;
        b.AutoSize = true;
        b.MinimumSize = new Size(96, 30);
        b.Margin = new Padding(4);
        if (click != null) b.Click += click;
        if (tip != null) _tips.SetToolTip(b, tip);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Shrinks the dialog to the working area less 20 pixels, but not below MinimumSize, and
        // then moves it inside the working area. For example, on a 1280×720 working area the
        // 1360×860 default becomes 1260×700.
        Rectangle area = Screen.FromControl(Owner ?? this).WorkingArea;
        if (Width > area.Width - 20) Width = Math.Max(MinimumSize.Width, area.Width - 20);
        if (Height > area.Height - 20) Height = Math.Max(MinimumSize.Height, area.Height - 20);
        Left = Math.Max(area.Left, Math.Min(Left, area.Right - Width));
        Top = Math.Max(area.Top, Math.Min(Top, area.Bottom - Height));
    }

    /// <summary>
    /// The dictionary key of a brace end. For example, member 12 at node 7 gives "12@7".
    /// </summary>
    private static string Key(int member, int node) => member + "@" + node;
    private static string Key(KeyValuePair<Member, Node> e) => Key(e.Key.Id, e.Value.Id);

    /// <summary>
    /// Edits the brace connections of the model; returns the resulting list of
    /// connections (possibly empty) or null when cancelled.
    /// </summary>
    public static List<BraceConnection>? Edit(IWin32Window owner, DrawingModel model,
        DesignResults? design, IReadOnlyList<AnalysisResult>? analysis, ICollection<Member>? selected,
        Action<BraceConnectionDesign>? sheet)
    {
        using BraceConnectionsForm form = new(model, design, analysis, selected, sheet);
        if (form._ends.Count == 0)
        {
            MessageBox.Show(owner, "No brace end meets a steel beam or column.\n\n" +
                BraceConnectionDesigner.WhyNone(model), "Brace connections", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }
        // Returns the dialog's clones in sorted end order. Ends without a connection are left out,
        // so removing every connection gives an empty list rather than null.
        if (form.ShowDialog(owner) != DialogResult.OK) return null;
        List<BraceConnection> result = new();
        foreach (KeyValuePair<Member, Node> e in form._ends)
            if (form._conns.TryGetValue(Key(e), out BraceConnection bc))
                result.Add(bc);
        return result;
    }

    /// <summary>The selected rows, in the order they were selected (first = source),
    /// followed by any selected row that was not picked.</summary>
    private List<KeyValuePair<Member, Node>> Selected()
    {
        List<KeyValuePair<Member, Node>> result = new();
        // Rows that were picked but are no longer selected are skipped. The second loop adds
        // selected rows that never raised a selection event. Contains uses the struct's default
        // equality, so duplicates are not added twice.
        foreach (ListViewItem item in _picked)
            if (item.Selected) result.Add((KeyValuePair<Member, Node>)item.Tag!);
        foreach (ListViewItem item in _list.SelectedItems)
        {
            KeyValuePair<Member, Node> e = (KeyValuePair<Member, Node>)item.Tag!;
            if (!result.Contains(e)) result.Add(e);
        }
        return result;
    }

    /// <summary>
    /// Designs one end and updates the _results cache. The cache entry is removed when the end has
    /// no connection or the design fails or throws, so the buttons and sheet never use a stale
    /// result. A clone is passed so the designer cannot change the connection being edited. It
    /// returns null without design or analysis results.
    /// </summary>
    private BraceConnectionDesign? Result(KeyValuePair<Member, Node> e)
    {
        if (!_conns.TryGetValue(Key(e), out BraceConnection bc)) { _results.Remove(Key(e)); return null; }
        if (_design == null && _analysis == null) return null;
        BraceConnectionDesign? r;
        try
        {
            r = _design != null
                ? BraceConnectionDesigner.Design(_model, _design, e.Key, e.Value, bc.Clone())
                : BraceConnectionDesigner.DesignWithAnalysis(_model, _analysis!, e.Key, e.Value, bc.Clone());
        }
        catch (Exception) { r = null; }
        if (r != null) _results[Key(e)] = r; else _results.Remove(Key(e));
        return r;
    }

    private void RefreshRows()
    {
        _list.BeginUpdate();
        foreach (ListViewItem item in _list.Items)
        {
            KeyValuePair<Member, Node> e = (KeyValuePair<Member, Node>)item.Tag!;
            SOLLAVIK.Frame3D.Sections.Section? section = _model.GetSection(e.Key.SectionId);
            _conns.TryGetValue(Key(e), out BraceConnection? bc);
            BraceKind? kind = BraceConnectionDesigner.KindOf(section);
            // With no connection yet the support is chosen automatically, so the "Gusset on"
            // column still shows the member a new connection would use.
            Member? gusset = BraceConnectionDesigner.SupportAt(_model, e.Key, e.Value, bc?.Support ?? BraceSupport.Auto);
            SOLLAVIK.Frame3D.Sections.Section? gussetSection = gusset != null ? ConnectionDesigner.EndSection(_model, gusset, e.Value) : null;
            BraceConnectionDesign? r = Result(e);

            item.SubItems[0].Text = $"{e.Key.Id}: {section?.Name ?? "?"}";
            item.SubItems[2].Text = kind != null ? DescribedEnumConverter.Text(kind.Value) : "not designed (section)";
            item.SubItems[3].Text = gusset == null ? "–" : $"{(DesignEngine.IsColumn(gusset) ? "column" : "beam")} {gusset.Id}: {gussetSection?.Name ?? "?"}";
            item.SubItems[4].Text = bc != null ? bc.ToString() : "—";
            // The Design column shows nothing without a connection. It shows "not checked" when
            // there is no result, the highest ratio with its verdict when supported (for example
            // "0.874 OK" or "1.120 FAILS"), and otherwise "not designed".
            item.SubItems[5].Text = bc == null ? "" : (r == null ? "not checked" : (r.Supported ? $"{r.MaxRatio:0.000} {(r.Passes ? "OK" : "FAILS")}" : "not designed"));
            // Failing rows are drawn in red and rows without a connection in grey.
            item.ForeColor = r != null && r.Supported && !r.Passes ? Color.Firebrick : (bc == null ? SystemColors.GrayText : SystemColors.WindowText);
            if (r != null && !r.Supported) item.ToolTipText = r.NotSupportedReason;
        }
        _list.EndUpdate();
        _list.ShowItemToolTips = true;
    }

    /// <summary>
    /// Returns the index in the selection order of the first selected end that has a connection, or
    /// -1. It is the copy source, so an earlier pick with no connection is passed over.
    /// </summary>
    private int Source(List<KeyValuePair<Member, Node>> selected)
    {
        for (int i = 0; i < selected.Count; i++) if (_conns.ContainsKey(Key(selected[i]))) return i;
        return -1;
    }

    private void UpdateButtons()
    {
        List<KeyValuePair<Member, Node>> selected = Selected();
        bool any = false, anyWithout = false;
        foreach (KeyValuePair<Member, Node> e in selected)
        {
            if (_conns.ContainsKey(Key(e))) any = true; else anyWithout = true;
        }
        // Add needs at least one selected end without a connection, and Remove needs at least one
        // with a connection.
        _add.Enabled = anyWithout;
        _remove.Enabled = any;
        int source = Source(selected);
        _copy.Enabled = selected.Count > 1 && source >= 0;
        // The sheet button needs a cached supported result for a single selected end, the same
        // condition OpenSheet checks.
        _sheetButton.Enabled = _sheet != null && selected.Count == 1 && _results.TryGetValue(Key(selected[0]), out BraceConnectionDesign? r) && r.Supported;

        _list.BeginUpdate();                                       // the source of the copy in bold
        foreach (ListViewItem item in _list.Items)
        {
            bool bold = selected.Count > 1 && source >= 0 && ((KeyValuePair<Member, Node>)item.Tag!).Equals(selected[source]);
            // A new font is created only when the bold state changes, so rows are not given a
            // fresh font on every refresh.
            if (item.Font.Bold != bold) item.Font = new Font(_list.Font, bold ? FontStyle.Bold : FontStyle.Regular);
        }
        _list.EndUpdate();
    }

    private void SelectionChanged()
    {
        // Only ends that have a connection go to the grid. With several objects, the PropertyGrid
        // shows their common properties, and a change applies to all of them.
        List<object> objects = new();
        foreach (KeyValuePair<Member, Node> e in Selected())
            if (_conns.TryGetValue(Key(e), out BraceConnection? bc)) objects.Add(bc);
        _grid.SelectedObjects = objects.ToArray();
        UpdateButtons();
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        try { ShowPreview(); }
        catch (Exception ex)
        {
            // A drawing failure is shown as text in the preview instead of reaching the dialog.
            _preview.Empty = "The drawing could not be made: " + ex.GetType().Name + ": " + ex.Message;
            _preview.Show(null, null, null, null, false, "", 45, null);
        }
    }

    private void ShowPreview()
    {
        List<KeyValuePair<Member, Node>> selected = Selected();
        // Draws the first selected end in selection order that has a connection. Ends without one
        // are passed over.
        foreach (KeyValuePair<Member, Node> e in selected)
        {
            if (!_conns.TryGetValue(Key(e), out BraceConnection? bc)) continue;   // preview the selected connection
            SOLLAVIK.Frame3D.Sections.Section? section = _model.GetSection(e.Key.SectionId);
            if (section is not { } || BraceConnectionDesigner.KindOf(section) is not { })
            {
                _preview.Empty = $"Brace {e.Key.Id}: its section {section?.Name} is not an HSS, angle, channel or I-section – nothing to draw.";
                _preview.Show(null, null, null, null, false, "", 45, null);
                return;
            }
            ShapeData braceShape;
            if (section.IsBuiltUp)
            {
                // A built-up section is cloned and set to Single, so the drawing shows one piece
                // and the model's section is not changed.
                SOLLAVIK.Frame3D.Sections.Section single = section.Clone();    // draw the piece the brace is made of
                single.Arrangement = SOLLAVIK.Frame3D.Sections.SectionArrangement.Single;
                braceShape = ShapeData.From(single, _model.Units);
            }
            else braceShape = ShapeData.From(section, _model.Units);
            Member? gusset = BraceConnectionDesigner.SupportAt(_model, e.Key, e.Value, bc.Support);
            SOLLAVIK.Frame3D.Sections.Section? gussetSection = gusset != null ? ConnectionDesigner.EndSection(_model, gusset, e.Value) : null;
            ShapeData? gussetShape = gussetSection != null ? ShapeData.From(gussetSection, _model.Units) : null;
            double angle = 45;
            if (gusset != null)
            {
                Geometry.Point3D u = (e.Key.N2.Position - e.Key.N1.Position).Normalized();
                Geometry.Point3D g = (gusset.N2.Position - gusset.N1.Position).Normalized();
                // The angle between the brace and gusset member lines, folded into 0–90° by the
                // absolute dot product. Min(1) keeps rounding above 1 from making Acos return NaN.
                // For example, a dot product of 0.7071 gives 45°. Without a gusset, the default of
                // 45 is used.
                angle = Math.Acos(Math.Min(1, Math.Abs(Geometry.Point3D.Dot(u, g)))) * 180 / Math.PI;
            }
            // The not-supported reason is drawn only when the cached result names a support
            // member.
            string? reason = _results.TryGetValue(Key(e), out BraceConnectionDesign? r) && r != null && !r.Supported && r.Support != null
                ? r.NotSupportedReason : null;
            // Sets the kind from the brace section again, changing the connection being edited so
            // it matches what is drawn.
            bc.Kind = BraceConnectionDesigner.KindOf(section)!.Value;
            _preview.Empty = "";
            _preview.Show(bc, section, braceShape, gussetShape,
                gusset != null && DesignEngine.IsColumn(gusset),
                gusset == null ? "–" : $"{gusset.Id}: {gussetSection?.Name ?? "?"}",
                angle, reason);
            return;
        }
        _preview.Empty = selected.Count == 0 ? "Select a brace end in the list to see its connection here."
            : "The selected brace end has no connection yet: click Add connection to see it here.";
        _preview.Show(null, null, null, null, false, "", 45, null);
    }

    private void AddButton_Click(object? sender, EventArgs e)
    {
        // Each selected end without a connection gets the suggested connection. Ends whose section
        // has no brace kind are skipped without a message.
        foreach (KeyValuePair<Member, Node> m in Selected())
            if (!_conns.ContainsKey(Key(m)) && BraceConnectionDesigner.KindOf(_model.GetSection(m.Key.SectionId)) != null)
                _conns[Key(m)] = BraceConnectionDesigner.Suggest(_model, m.Key, m.Value);
        RefreshRows();
        SelectionChanged();
    }

    private void RemoveButton_Click(object? sender, EventArgs e)
    {
        // Removing an end without a connection does nothing. Its cached result is dropped by the
        // next Result call in RefreshRows.
        foreach (KeyValuePair<Member, Node> m in Selected()) _conns.Remove(Key(m));
        RefreshRows();
        SelectionChanged();
    }

    /// <summary>New connections from the selected one picked first, to those picked after it.</summary>
    private void CopyButton_Click(object? sender, EventArgs e)
    {
        List<KeyValuePair<Member, Node>> selected = Selected();
        int source = Source(selected);
        if (selected.Count < 2 || source < 0) return;
        BraceConnection template = _conns[Key(selected[source])];
        int skipped = 0;
        // Every selected end except the source gets a clone of the template with its own member,
        // node and kind, overwriting any connection it had.
        for (int i = 0; i < selected.Count; i++)
        {
            if (i == source) continue;
            BraceKind? kind = BraceConnectionDesigner.KindOf(_model.GetSection(selected[i].Key.SectionId));
            // an HSS knife plate does not fit an open section's bolted one (and the other way around)
            if (kind is not { } || kind.Value == BraceKind.Hss != (template.Kind == BraceKind.Hss)) { skipped++; continue; }
            // A target keeps its own group when it already has a connection, and otherwise takes
            // the template's group. For example, copying group "A" onto an end already in group
            // "B" leaves it in "B".
            string group = _conns.TryGetValue(Key(selected[i]), out BraceConnection? keep) ? keep.Group : template.Group;
            BraceConnection copy = template.Clone();
            copy.MemberId = selected[i].Key.Id;
            copy.NodeId = selected[i].Value.Id;
            copy.Kind = kind.Value;
            copy.Group = group;
            _conns[Key(selected[i])] = copy;
        }
        RefreshRows();
        SelectionChanged();
        if (skipped > 0)
            MessageBox.Show(this, skipped + " brace end(s) were left as they were: an HSS connection (knife plate) and a bolted one do not fit each other's braces.",
                "Brace connections", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>Opens the design sheet of the selected one-brace connection.</summary>
    private void OpenSheet()
    {
        // Reached from the double-click and the sheet button. It only hands over a cached
        // supported result for a single selected end.
        List<KeyValuePair<Member, Node>> selected = Selected();
        if (_sheet != null && selected.Count == 1 && _results.TryGetValue(Key(selected[0]), out BraceConnectionDesign? r) && r.Supported)
            _sheet(r);
    }
}
