/*
 * The beam connection editor: a modeless window beside the model. Its rows are the beam ends that
 * can carry a connection (the ends of the members selected when it opened, where another member
 * meets them, and every end that already has one). The fields of the selected rows are edited in a
 * property grid on copies, and ConnectionPreview draws the first selected one. Brace connections
 * are edited through the brace dialog. Selecting rows selects their members in the view, and a
 * selection made in the view selects the rows. On close the host gets OK or Cancel with the edited
 * lists; the model is only changed by the host.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

public sealed class ConnectionsForm : Form
{
    private readonly DrawingModel _model;
    private readonly DesignResults? _design;
    private readonly IReadOnlyList<AnalysisResult>? _analysis;
    private readonly Action<ConnectionDesign>? _sheet;
    private readonly Action<BraceConnectionDesign>? _braceSheet;
    private readonly Action<IEnumerable<IModelItem>>? _selectInView;
    private readonly Action<bool, List<BeamConnection>, List<BraceConnection>> _closed;

    private readonly List<KeyValuePair<Member, Node>> _ends = new();
    private readonly Dictionary<string, BeamConnection> _conns = new();
    private readonly HashSet<string> _edited = new();
    private List<BraceConnection> _braces;
    private bool _ok, _fromView, _pending;
    /// <summary>The members whose rows are selected, as the view last knows them.</summary>
    private readonly HashSet<Member> _sent = new();

    private readonly ListView _list = new();
    private readonly PropertyGrid _grid = new();
    private readonly ConnectionPreview _preview = new();
    private readonly Label _hint = new();
    private readonly ToolTip _tips = new();

    private ConnectionsForm(DrawingModel model, DesignResults? design, IReadOnlyList<AnalysisResult>? analysis,
        ICollection<Member> selected, Action<ConnectionDesign>? sheet, Action<BraceConnectionDesign>? braceSheet,
        Action<IEnumerable<IModelItem>>? selectInView, Action<bool, List<BeamConnection>, List<BraceConnection>> closed)
    {
        _model = model; _design = design; _analysis = analysis;
        _sheet = sheet; _braceSheet = braceSheet; _selectInView = selectInView; _closed = closed;
        _braces = model.BraceConnections.ConvertAll(b => b.Clone());

        foreach (BeamConnection bc in model.Connections)
            if (model.ConnectionValid(bc))
            {
                var e = new KeyValuePair<Member, Node>(model.MemberById(bc.MemberId), model.NodeById(bc.NodeId));
                _conns[Key(e)] = bc.Clone();
                AddEnd(e);
            }
        // The ends of the selected members where another member meets them.
        foreach (Member m in selected)
            foreach (Node n in new[] { m.N1, m.N2 })
                if (model.Members().Exists(o => o != m && (o.N1 == n || o.N2 == n))) AddEnd(new KeyValuePair<Member, Node>(m, n));
        _ends.Sort((a, b) => a.Key.Id != b.Key.Id ? a.Key.Id.CompareTo(b.Key.Id) : a.Value.Id.CompareTo(b.Value.Id));

        BuildLayout();
        // The rows of the members selected in the view start selected; the view is not told.
        _fromView = true;
        _list.BeginUpdate();
        foreach (KeyValuePair<Member, Node> e in _ends)
        {
            var item = new ListViewItem(new[] { "", e.Value.Id.ToString(), "", "" }) { Tag = e };
            _list.Items.Add(item);
            if (selected.Contains(e.Key)) { item.Selected = true; _sent.Add(e.Key); }
        }
        _list.EndUpdate();
        _fromView = false;
        RefreshRows();
        SelectionChanged();
        FormClosed += (s, e) => _closed(_ok, Result(), _braces);
    }

    private void AddEnd(KeyValuePair<Member, Node> e)
    {
        if (!_ends.Exists(x => ReferenceEquals(x.Key, e.Key) && ReferenceEquals(x.Value, e.Value))) _ends.Add(e);
    }

    private static string Key(KeyValuePair<Member, Node> e) => e.Key.Id + "@" + e.Value.Id;

    /// <summary>
    /// Opens the window over the owner; null (and nothing opened) when there is no beam end to
    /// connect. closed gets (ok, beam connections, brace connections) when the window closes.
    /// </summary>
    public static ConnectionsForm? Open(IWin32Window owner, DrawingModel model, DesignResults? design,
        IReadOnlyList<AnalysisResult>? analysis, ICollection<Member> selected, Action<ConnectionDesign>? sheet,
        Action<BraceConnectionDesign>? braceSheet, Action<IEnumerable<IModelItem>>? selectInView,
        Action<bool, List<BeamConnection>, List<BraceConnection>> closed)
    {
        var f = new ConnectionsForm(model, design, analysis, selected, sheet, braceSheet, selectInView, closed);
        if (f._ends.Count == 0 && model.BraceConnections.Count == 0 && BraceConnectionDesigner.Candidates(model).Count == 0)
        {
            f.Dispose();
            MessageBox.Show(owner, "Select the beams to connect (their ends must meet another member), then open Connections.",
                "Connections", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }
        f.Show(owner);
        return f;
    }

    /// <summary>Selects the rows of the members selected in the view.</summary>
    public void SelectFromView(IEnumerable<IModelItem> items)
    {
        var members = new HashSet<IModelItem>(items);
        _fromView = true;
        _list.BeginUpdate();
        try
        {
            _sent.Clear();
            foreach (ListViewItem item in _list.Items)
            {
                Member m = ((KeyValuePair<Member, Node>)item.Tag!).Key;
                item.Selected = members.Contains(m);
                if (item.Selected) _sent.Add(m);
            }
        }
        finally { _list.EndUpdate(); _fromView = false; }
        SelectionChanged();
    }

    private void BuildLayout()
    {
        Text = "Connections";
        Font = SystemFonts.MessageBoxFont;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = false;
        Size = new Size(1200, 780);

        _hint.Dock = DockStyle.Top;
        _hint.Height = 40;
        _hint.Padding = new Padding(8, 6, 8, 4);
        _hint.Text = "Beam ends and their connections to the member they meet. Add a connection, then edit it on the right – select several rows to edit them together."
            + (_design != null ? " They are checked with the last design when you click OK." : " Design → Check (F6) checks them.");

        _list.View = System.Windows.Forms.View.Details;
        _list.FullRowSelect = true;
        _list.HideSelection = false;
        _list.Dock = DockStyle.Fill;
        _list.Columns.Add("Beam", 160);
        _list.Columns.Add("Node", 60);
        _list.Columns.Add("Connection", 260);
        _list.Columns.Add("Design", 110);
        // A selection change of many rows raises this once per row: the update is made once, after them.
        _list.SelectedIndexChanged += (s, e) =>
        {
            if (_fromView || _pending || !IsHandleCreated) return;
            _pending = true;
            BeginInvoke(new Action(() => { _pending = false; SelectionChanged(); SelectInView(); }));
        };
        _list.DoubleClick += (s, e) => OpenSheet();

        _grid.Dock = DockStyle.Fill;
        _grid.ToolbarVisible = false;
        _grid.PropertySort = PropertySort.Categorized;
        _grid.PropertyValueChanged += (s, e) =>
        {
            foreach (var end in Selected()) _edited.Add(Key(end));
            BeginInvoke(new Action(() => { RefreshRows(); UpdatePreview(); }));
        };
        _grid.SelectedGridItemChanged += (s, e) => _preview.Highlight = e.NewSelection?.PropertyDescriptor != null
            ? BeamConnection.PropertyName(e.NewSelection.PropertyDescriptor!.Name) : "";
        _preview.Dock = DockStyle.Fill;

        var split = new SplitContainer { Dock = DockStyle.Fill };
        split.Panel1.Controls.Add(_list);
        var side = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        side.Panel1.Controls.Add(_grid);
        side.Panel2.Controls.Add(_preview);
        split.Panel2.Controls.Add(side);
        // The splits are set once the window has its size: the list and the fields side by side,
        // the fields above the picture.
        Load += (s, e) =>
        {
            try
            {
                split.SplitterDistance = Math.Max(300, (int)(split.Width * 0.45));
                side.SplitterDistance = Math.Max(150, (int)(side.Height * 0.45));
            }
            catch (InvalidOperationException) { }
        };

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Left, AutoSize = true, Padding = new Padding(6), WrapContents = false };
        var right = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, Padding = new Padding(6), FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
        buttons.Controls.Add(MakeButton("Add connection", (s, e) => AddConnections(), "Add a connection at the selected beam ends that have none"));
        buttons.Controls.Add(MakeButton("Remove", (s, e) => RemoveConnections(), "Remove the connections of the selected beam ends"));
        buttons.Controls.Add(MakeButton("Sheet…", (s, e) => OpenSheet(), "Open the design sheet of the selected connection"));
        buttons.Controls.Add(MakeButton("Brace connections…", (s, e) => EditBraces(), "Gusset connections at the brace ends"));
        right.Controls.Add(MakeButton("Cancel", (s, e) => { _ok = false; Close(); }, null));
        right.Controls.Add(MakeButton("OK", (s, e) => { _ok = true; Close(); }, null));
        var bar = new Panel { Dock = DockStyle.Bottom, Height = 48 };
        bar.Controls.Add(buttons);
        bar.Controls.Add(right);

        Controls.Add(split);
        Controls.Add(bar);
        Controls.Add(_hint);
    }

    private Button MakeButton(string text, EventHandler click, string? tip)
    {
        var b = new Button { Text = text, AutoSize = true, MinimumSize = new Size(96, 30), Margin = new Padding(4) };
        b.Click += click;
        if (tip != null) _tips.SetToolTip(b, tip);
        return b;
    }

    private List<KeyValuePair<Member, Node>> Selected()
    {
        var list = new List<KeyValuePair<Member, Node>>();
        foreach (ListViewItem item in _list.SelectedItems) list.Add((KeyValuePair<Member, Node>)item.Tag!);
        return list;
    }

    /// <summary>The design of an end from the design the window opened with, while its connection is unedited.</summary>
    private ConnectionDesign? DesignOf(KeyValuePair<Member, Node> e)
    {
        if (_design == null || _edited.Contains(Key(e))) return null;
        return _design.Connections.Find(d => d.Beam == e.Key && d.Node == e.Value);
    }

    private void RefreshRows()
    {
        _list.BeginUpdate();
        foreach (ListViewItem item in _list.Items)
        {
            var e = (KeyValuePair<Member, Node>)item.Tag!;
            _conns.TryGetValue(Key(e), out BeamConnection? bc);
            ConnectionDesign? d = bc != null ? DesignOf(e) : null;
            item.SubItems[0].Text = $"{e.Key.Id}: {_model.GetSection(e.Key.SectionId)?.Name ?? "?"}";
            item.SubItems[2].Text = bc != null ? bc.ToString() : "—";
            item.SubItems[3].Text = bc == null ? "" : d == null ? "not checked" : d.Supported ? $"{d.MaxRatio:0.000} {(d.Passes ? "OK" : "FAILS")}" : "not designed";
        }
        _list.EndUpdate();
    }

    private void SelectionChanged()
    {
        var objs = new List<object>();
        foreach (var e in Selected()) if (_conns.TryGetValue(Key(e), out BeamConnection bc)) objs.Add(bc);
        _grid.SelectedObjects = objs.ToArray();
        UpdatePreview();
    }

    private void SelectInView()
    {
        var members = new HashSet<Member>();
        foreach (var e in Selected()) members.Add(e.Key);
        if (members.SetEquals(_sent)) return;
        _sent.Clear();
        _sent.UnionWith(members);
        _selectInView?.Invoke(members);
    }

    private void UpdatePreview()
    {
        var sel = Selected();
        if (sel.Count == 0 || !_conns.TryGetValue(Key(sel[0]), out BeamConnection bc)) { _preview.Show(null, null, null, true, ""); return; }
        var e = sel[0];
        // The member it meets: the first other member at the node.
        Member? other = _model.Members().Find(o => o != e.Key && (o.N1 == e.Value || o.N2 == e.Value));
        var beamSec = _model.GetSection(e.Key.SectionId);
        var colSec = other != null ? _model.GetSection(other.SectionId) : null;
        _preview.Show(bc, beamSec != null ? ShapeData.From(beamSec, _model.Units) : null,
            colSec != null ? ShapeData.From(colSec, _model.Units) : null, true, $"Beam {e.Key.Id} at node {e.Value.Id}");
    }

    private void AddConnections()
    {
        foreach (var e in Selected())
            if (!_conns.ContainsKey(Key(e)))
            {
                _conns[Key(e)] = new BeamConnection { MemberId = e.Key.Id, NodeId = e.Value.Id };
                _edited.Add(Key(e));
            }
        RefreshRows();
        SelectionChanged();
    }

    private void RemoveConnections()
    {
        foreach (var e in Selected()) { _conns.Remove(Key(e)); _edited.Add(Key(e)); }
        RefreshRows();
        SelectionChanged();
    }

    private void OpenSheet()
    {
        var sel = Selected();
        ConnectionDesign? d = sel.Count == 1 && _conns.ContainsKey(Key(sel[0])) ? DesignOf(sel[0]) : null;
        if (d == null)
        {
            MessageBox.Show(this, "Select one checked connection. An edited connection is checked when you click OK.", "Connections",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        _sheet?.Invoke(d);
    }

    private void EditBraces()
    {
        var selected = new HashSet<Member>();
        foreach (var e in Selected()) selected.Add(e.Key);
        // The brace dialog edits a copy of the model's lists; the result stays here until OK.
        List<BraceConnection> saved = _model.BraceConnections.ConvertAll(b => b);
        _model.BraceConnections.Clear();
        _model.BraceConnections.AddRange(_braces);
        List<BraceConnection>? edited;
        try { edited = BraceConnectionsForm.Edit(this, _model, _design, _analysis, selected, _braceSheet); }
        finally { _model.BraceConnections.Clear(); _model.BraceConnections.AddRange(saved); }
        if (edited != null) _braces = edited;
    }

    /// <summary>The connections in row order (ends without one left out).</summary>
    private List<BeamConnection> Result()
    {
        var list = new List<BeamConnection>();
        foreach (var e in _ends) if (_conns.TryGetValue(Key(e), out BeamConnection bc)) list.Add(bc);
        return list;
    }
}
