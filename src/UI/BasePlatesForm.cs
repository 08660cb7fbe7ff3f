/*
 * Lets the user edit base plates for the supported column-base nodes of a model on working copies,
 * and hands them back only when the dialog is confirmed. The static Edit builds the form, which
 * clones the model's plates into a dictionary keyed by node id and lists the candidate nodes in id
 * order. Selection in the list drives the property grid, the buttons and the preview through
 * SelectionChanged; grid edits and the add, remove and copy actions all end in RefreshRows, which
 * rechecks each plate. Check results come from the design results or, failing that, the analysis,
 * and are cached per node until the plate changes.
 */
namespace SOLLAVIK.Frame3D.UI;

using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;

/// <summary>
/// The base plates of the steel columns at their bases – one place for all of them and for all their
/// node settings. The node list (left) holds the supported nodes of the columns (nodes with a
/// support where a steel column ends); the property grid (top right) shows the settings of all the
/// selected nodes together, and the preview (bottom right) the selected node's plate with the
/// column's cross-section and (if there is one) its current design. Add creates a plate sized for
/// the column; remove deletes it.
/// </summary>
public class BasePlatesForm : Form
{
    private Label hintLabel;
    private SplitContainer mainSplit;
    private ListView nodeList;
    private ColumnHeader colNode;
    private ColumnHeader colColumn;
    private ColumnHeader colSupport;
    private ColumnHeader colPlate;
    private ColumnHeader colDesign;
    private SplitContainer rightSplit;
    private PropertyGrid grid;
    private BasePlatePreview preview;
    private Panel bottomPanel;
    private FlowLayoutPanel buttonsFlow;
    private Button addButton;
    private Button removeButton;
    private Button copyButton;
    private Button sheetButton;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;
    private IContainer? components = null;

    /// <summary>
    /// Working copies of the plates, keyed by node id; the grid edits these objects directly, and a
    /// node without an entry has no plate.
    /// </summary>
    private readonly Dictionary<int, BasePlate> _plates = new();
    private readonly List<Node> _nodes = new();
    /// <summary>
    /// Rows in the order they were picked; Selected puts these first, so the first pick becomes the
    /// copy source.
    /// </summary>
    private readonly List<ListViewItem> _picked = new();
    /// <summary>
    /// Last check per node id; Result reuses an entry only while its plate is still SameAs the
    /// edited one.
    /// </summary>
    private readonly Dictionary<int, BasePlateDesign> _results = new();
    private readonly DrawingModel _model;
    private readonly DesignResults _design;
    private readonly IReadOnlyList<AnalysisResult> _analysis;
    private readonly System.Action<BasePlateDesign>? _sheet;

    public BasePlatesForm()
    {
        InitializeComponent();
        tips.SetToolTip(addButton, "Add a base plate sized for the column at the selected nodes that have none");
        tips.SetToolTip(removeButton, "Remove the base plates of the selected nodes");
        tips.SetToolTip(copyButton, "Give every selected node the plate of the one picked first (shown in bold)");
        // Removing before adding moves a re-picked row to the end, and a deselected row simply
        // drops out.
        nodeList.ItemSelectionChanged += (s, e) =>             // remembers the order in which the rows were picked
        {
            _picked.Remove(e.Item);
            if (e.IsSelected) _picked.Add(e.Item);
        };
        tips.SetToolTip(sheetButton, "Open the design sheet of the selected base plate");
    }

    private BasePlatesForm(DrawingModel model, DesignResults design, IReadOnlyList<AnalysisResult> analysis,
        ICollection<Node>? selected, System.Action<BasePlateDesign>? sheet)
        : this()
    {
        _model = model;
        _design = design;
        _sheet = sheet;
        // The analysis is kept only when there are no design results and it has load combinations,
        // so Result never has both to choose from.
        _analysis = design == null && BasePlateDesigner.HasCombinations(model, analysis) ? analysis : null;
        // The plates are cloned, so Cancel leaves the model's plates untouched.
        foreach (var plate in model.BasePlates) _plates[plate.NodeId] = plate.Clone();
        foreach (var node in BasePlateDesigner.Candidates(model)) _nodes.Add(node);
        // Without this, Edit would drop a plate whose node is not a candidate, because it returns
        // only plates of listed nodes.
        foreach (var plate in model.BasePlates)            // a plate may be left on a node we do not show
        {
            var node = model.NodeById(plate.NodeId);
            if (node != null && !_nodes.Contains(node)) _nodes.Add(node);
        }
        // This order is the order Edit returns the plates in.
        _nodes.Sort((a, b) => a.Id.CompareTo(b.Id));
        hintLabel.Text = "Supported nodes where a steel column ends. Add a base plate (sized for the column), then edit it on the right – " +
            "select several nodes to edit them together. " + (design != null
                ? "The plates are checked at once with the reactions of the last design analysis (" + CodeText(model) + ")."
                : _analysis != null
                    ? "The plates are checked at once with the support reactions of the analysis (F5) – no design check is needed (" + CodeText(model) + ")."
                    : "Analyse (F5) with the load combinations to check the plates here, or Design → Check (" + CodeText(model) + ").");
        foreach (var node in _nodes)
        {
            // Five cells, one per column, left blank here and filled in by RefreshRows; Tag
            // carries the node for every lookup.
            var item = new ListViewItem(new[] { node.Id.ToString(), "", "", "", "" }) { Tag = node };
            nodeList.Items.Add(item);
            if (selected != null && selected.Contains(node)) item.Selected = true;
        }
        RefreshRows();
        // With nothing preselected the first row is chosen, so the grid and preview are never
        // empty at the start.
        if (nodeList.SelectedItems.Count == 0 && nodeList.Items.Count > 0) nodeList.Items[0].Selected = true;
        // Fills the grid, buttons and preview for the starting selection.
        SelectionChanged();
    }

    protected override void OnLoad(System.EventArgs e)
    {
        base.OnLoad(e);
        var area = Screen.FromControl(Owner ?? this).WorkingArea;     // the 600 px in the designer is too high on small screens
        if (Width > area.Width - 20) Width = System.Math.Max(MinimumSize.Width, area.Width - 20);
        if (Height > area.Height - 20) Height = System.Math.Max(MinimumSize.Height, area.Height - 20);
        // Keeps the window on screen: with a working area from 0 to 1366 and a width of 1000, a
        // Left of 500 becomes min(500, 366) = 366.
        Left = System.Math.Max(area.Left, System.Math.Min(Left, area.Right - Width));
        Top = System.Math.Max(area.Top, System.Math.Min(Top, area.Bottom - Height));
    }

    private void NodeList_SelectedIndexChanged(object sender, System.EventArgs e) => SelectionChanged();

    private void NodeList_DoubleClick(object sender, System.EventArgs e)       // the plate's own sheet, when there is one
    {
        if (sheetButton.Enabled) OpenSheet();
    }

    private void Grid_PropertyValueChanged(object? s, PropertyValueChangedEventArgs e)
    {
        RefreshRows();
        UpdateButtons();
        UpdatePreview();
    }

    /// <summary>
    /// The preview marks the part of the plate that the selected grid row's property names; no
    /// selected row clears it.
    /// </summary>
    private void Grid_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e) =>
        // pick the member of the preview that the selected row controls
        preview.Highlight = e.NewSelection?.PropertyDescriptor?.Name ?? "";

    private void AddButton_Click(object sender, System.EventArgs e) => AddPlates();

    private void RemoveButton_Click(object sender, System.EventArgs e) => RemovePlates();

    private void CopyButton_Click(object sender, System.EventArgs e) => CopyFirst();

    private void SheetButton_Click(object sender, System.EventArgs e) => OpenSheet();

    /// <summary>
    /// Text of the steel code for the hint; any code not listed falls to the last case.
    /// </summary>
    private static string CodeText(DrawingModel m) => m.SteelCode switch
    {
        SteelDesignCode.Ecp205 => "ECP 205-2026, AISC Design Guide 1",
        SteelDesignCode.Ecp205_2007 => "ECP 205-2007, AISC Design Guide 1",
        SteelDesignCode.Ecp205_2001 => "ECP 205-2001, AISC Design Guide 1",
        _ => "AISC 360-22 and Design Guide 1"
    };

    /// <summary>Asks for the base plates; returns the plates to set, in node order, or null when cancelled.</summary>
    public static List<BasePlate>? Edit(System.Windows.Forms.IWin32Window owner, DrawingModel model, DesignResults design,
        IReadOnlyList<AnalysisResult> analysis, ICollection<Node>? selected, System.Action<BasePlateDesign>? sheet)
    {
        // Returns null both when there are no nodes to show (after telling the user) and when the
        // dialog is cancelled; a node whose plate was removed is simply missing from the list.
        using var f = new BasePlatesForm(model, design, analysis, selected, sheet);
        if (f._nodes.Count == 0)
        {
            MessageBox.Show(owner, "There is no supported node where a steel column ends. Give the column bases a support (Analysis → Supports) first.",
                "Base plates", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }
        if (f.ShowDialog(owner) != DialogResult.OK) return null;
        var result = new List<BasePlate>();
        foreach (var node in f._nodes) if (f._plates.TryGetValue(node.Id, out var plate)) result.Add(plate);
        return result;
    }

    /// <summary>The selected nodes, in the order they were pointed to (the picked ones lead); the rest in node order.</summary>
    private List<Node> Selected()
    {
        var list = new List<Node>();
        // Rows still selected come first in pick order; the second loop adds selected rows missing
        // from _picked, in list order.
        foreach (var item in _picked) { if (item.Selected) list.Add((Node)item.Tag!); }
        foreach (ListViewItem item in nodeList.SelectedItems) if (!list.Contains((Node)item.Tag!)) list.Add((Node)item.Tag!);
        return list;
    }

    /// <summary>The first picked node that has a plate – "same as first picked" copies it.</summary>
    private int Source(List<Node> sel)
    {
        // Returns an index into sel, not a node id, or -1 when no selected node has a plate.
        for (int i = 0; i < sel.Count; i++) if (_plates.ContainsKey(sel[i].Id)) return i;
        return -1;
    }

    /// <summary>Bolds the list row that other rows are matched against (only while there is a choice).</summary>
    private void MarkSource()
    {
        var sel = Selected();
        // With one or no selected row there is nothing to copy, so no row is bold.
        var src = sel.Count > 1 ? Source(sel) : -1;
        nodeList.BeginUpdate();
        foreach (ListViewItem item in nodeList.Items)
        {
            bool bold = src >= 0 && item.Tag == sel[src];
            // A new font is made only when the bold state changes, not on every call.
            if (item.Font.Bold != bold) item.Font = new Font(nodeList.Font, bold ? FontStyle.Bold : FontStyle.Regular);
        }
        nodeList.EndUpdate();
    }

    private BasePlateDesign? Result(Node n)
    {
        // No result without design results or analysis, or when the node has no plate.
        if (_design == null && _analysis == null || !_plates.TryGetValue(n.Id, out var plate)) return null;
        if (_results.TryGetValue(n.Id, out var r) && r.Plate.SameAs(plate)) return r;   // not redone for every property event
        try
        {
            // The designer gets a clone, so it cannot alter the plate being edited.
            r = _design != null
                ? BasePlateDesigner.Design(_model, _design, n, plate.Clone())
                : BasePlateDesigner.DesignWithAnalysis(_model, _analysis!, n, plate.Clone());
        }
        catch { r = null; }
        // A failed check is not cached, so the next call tries again; the row then shows "not
        // checked".
        if (r != null) _results[n.Id] = r; else _results.Remove(n.Id);
        return r;
    }

    private void RefreshRows()
    {
        foreach (ListViewItem item in nodeList.Items)
        {
            var n = (Node)item.Tag!;
            var column = BasePlateDesigner.ColumnAt(_model, n);
            var section = column != null ? _model.GetSection(column.SectionId) : null;
            _plates.TryGetValue(n.Id, out var plate);
            var r = Result(n);
            item.SubItems[1].Text = column != null ? $"{column.Id}: {section?.Name ?? "?"}" : "–";
            // A node is shown as fixed only when Fix[3] and Fix[4] are both set.
            item.SubItems[2].Text = !n.HasSupport ? "none" : n.Fix[3] && n.Fix[4] ? "fixed" : "pinned";
            item.SubItems[3].Text = plate != null ? plate.ToString() : "—";
            // A ratio of 0.8734 that passes shows as "0.873 OK"; a result that is not Supported
            // shows "not designed".
            item.SubItems[4].Text = plate == null ? "" : r == null ? "not checked" : r.Supported ? $"{r.MaxRatio:0.000} {(r.Passes ? "OK" : "FAILS")}" : "not designed";
            item.ForeColor = r is { Supported: true, Passes: false } ? Color.Firebrick
                : plate == null ? SystemColors.GrayText : SystemColors.WindowText;
        }
    }

    private void SelectionChanged()
    {
        var picked = new List<object>();
        foreach (var node in Selected()) if (_plates.TryGetValue(node.Id, out var plate)) picked.Add(plate);
        // Only selected nodes with plates reach the grid, and an empty array clears it; several
        // plates are edited together.
        grid.SelectedObjects = picked.ToArray();
        UpdateButtons();
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        BasePlate? plate = null;
        ShapeData? post = null;
        string name = "";
        foreach (var n in Selected())
        {
            // A failed TryGetValue leaves plate null, so a selection with no plate shows an empty
            // preview.
            if (!_plates.TryGetValue(n.Id, out plate)) continue;
            var col = BasePlateDesigner.ColumnAt(_model, n);
            var sec = col != null ? BasePlateDesigner.BaseSectionOf(_model, col, n) : null;
            post = sec != null ? ShapeData.From(sec, _model.Units) : null;
            var s = col != null ? _model.GetSection(col.SectionId) : null;
            name = s?.Name ?? "";
            break;                                        // the first selected node with a plate decides
        }
        preview.Show(plate, post, name);
    }

    private void UpdateButtons()
    {
        var sel = Selected();
        int plated = 0;
        foreach (var n in sel) if (_plates.ContainsKey(n.Id)) plated++;
        // Add is enabled while some selected node lacks a plate: three selected with one plated
        // gives 3 > 1.
        addButton.Enabled = sel.Count > plated;
        removeButton.Enabled = plated > 0;
        var src = Source(sel);
        copyButton.Enabled = sel.Count > 1 && src >= 0;
        tips.SetToolTip(copyButton, copyButton.Enabled
            ? $"Give the other {sel.Count - 1} selected nodes the plate of node {sel[src!].Id} (picked first, shown in bold)"
            : "Pick the node to copy first, then add the others with Ctrl or Shift");
        MarkSource();
        // The sheet needs the callback, exactly one selected node and a check result for it.
        sheetButton.Enabled = _sheet != null && sel.Count == 1 && Result(sel[0]) != null;
    }

    private void AddPlates()
    {
        foreach (var n in Selected())
            if (!_plates.ContainsKey(n.Id)) _plates[n.Id] = BasePlateDesigner.Suggest(_model, n);
        RefreshRows();
        SelectionChanged();
    }

    private void RemovePlates()
    {
        foreach (var n in Selected()) _plates.Remove(n.Id);
        RefreshRows();
        // Reloads the grid, which loses the removed plates.
        SelectionChanged();
    }

    /// <summary>
    /// "Same as first picked": every other selected node gets a copy of the plate of the first node
    /// that already has one (the same plate on all the columns of one pier).
    /// </summary>
    private void CopyFirst()
    {
        var sel = Selected();
        int src = Source(sel);
        if (sel.Count < 2 || src < 0) return;
        var template = _plates[sel[src].Id];
        for (int i = 0; i < sel.Count; i++)
        {
            if (i == src) continue;
            // Each node gets its own clone with its own NodeId, so later edits of one plate do not
            // change the others; plates the other nodes already had are replaced. Picking 12, then
            // 14 and 15, gives 14 and 15 copies of 12's plate.
            var plate = template.Clone();
            plate.NodeId = sel[i].Id;
            _plates[sel[i].Id] = plate;
        }
        RefreshRows();
        SelectionChanged();
    }

    private void OpenSheet()
    {
        var sel = Selected();
        if (sel.Count != 1) return;
        var r = Result(sel[0]);
        // The sheet is opened by the caller's callback with the cached or new check.
        if (r != null && _sheet != null) _sheet(r);
    }

    protected override void Dispose(bool disposing)
    {
        // components owns the tooltip.
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout: hint on top, node list left, grid over preview right, buttons below; OK
    /// and Cancel close the dialog through their DialogResult values.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        hintLabel = new Label();
        mainSplit = new SplitContainer();
        nodeList = new ListView();
        colNode = new ColumnHeader();
        colColumn = new ColumnHeader();
        colSupport = new ColumnHeader();
        colPlate = new ColumnHeader();
        colDesign = new ColumnHeader();
        rightSplit = new SplitContainer();
        grid = new PropertyGrid();
        preview = new BasePlatePreview();
        bottomPanel = new Panel();
        buttonsFlow = new FlowLayoutPanel();
        addButton = new Button();
        removeButton = new Button();
        copyButton = new Button();
        sheetButton = new Button();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        ((ISupportInitialize)mainSplit).BeginInit();
        mainSplit.Panel1.SuspendLayout();
        mainSplit.Panel2.SuspendLayout();
        mainSplit.SuspendLayout();
        ((ISupportInitialize)rightSplit).BeginInit();
        rightSplit.Panel1.SuspendLayout();
        rightSplit.Panel2.SuspendLayout();
        rightSplit.SuspendLayout();
        bottomPanel.SuspendLayout();
        buttonsFlow.SuspendLayout();
        SuspendLayout();
        // 
        // hintLabel
        // 
        hintLabel.Dock = DockStyle.Top;
        hintLabel.Location = new Point(0, 0);
        hintLabel.Name = "hintLabel";
        hintLabel.Padding = new Padding(8, 6, 8, 0);
        hintLabel.Size = new Size(1000, 40);
        hintLabel.TabIndex = 0;
        hintLabel.Text = "Supported nodes where a steel column ends. Add a base plate (sized for the column), then edit it on the right – select several nodes to edit them together.";
        // 
        // mainSplit
        // 
        mainSplit.Dock = DockStyle.Fill;
        mainSplit.Location = new Point(0, 40);
        mainSplit.Name = "mainSplit";
        mainSplit.Panel1.Controls.Add(nodeList);
        mainSplit.Panel2.Controls.Add(rightSplit);
        mainSplit.Size = new Size(1000, 516);
        mainSplit.SplitterDistance = 440;
        mainSplit.TabIndex = 1;
        // 
        // nodeList
        // 
        nodeList.Columns.AddRange(new ColumnHeader[] { colNode, colColumn, colSupport, colPlate, colDesign });
        nodeList.Dock = DockStyle.Fill;
        nodeList.FullRowSelect = true;
        nodeList.HideSelection = false;
        nodeList.Location = new Point(0, 0);
        nodeList.Name = "nodeList";
        nodeList.Size = new Size(440, 516);
        nodeList.TabIndex = 0;
        nodeList.UseCompatibleStateImageBehavior = false;
        nodeList.View = View.Details;
        nodeList.SelectedIndexChanged += NodeList_SelectedIndexChanged;
        nodeList.DoubleClick += NodeList_DoubleClick;
        // 
        // colNode
        // 
        colNode.Text = "Node";
        colNode.Width = 55;
        // 
        // colColumn
        // 
        colColumn.Text = "Column";
        colColumn.Width = 140;
        // 
        // colSupport
        // 
        colSupport.Text = "Support";
        colSupport.Width = 65;
        // 
        // colPlate
        // 
        colPlate.Text = "Base plate";
        colPlate.Width = 190;
        // 
        // colDesign
        // 
        colDesign.Text = "Design";
        colDesign.Width = 100;
        // 
        // rightSplit
        // 
        rightSplit.Dock = DockStyle.Fill;
        rightSplit.Location = new Point(0, 0);
        rightSplit.Name = "rightSplit";
        rightSplit.Orientation = Orientation.Horizontal;
        rightSplit.Panel1.Controls.Add(grid);
        rightSplit.Panel2.Controls.Add(preview);
        rightSplit.Size = new Size(556, 516);
        rightSplit.SplitterDistance = 250;
        rightSplit.TabIndex = 0;
        // 
        // grid
        // 
        grid.Dock = DockStyle.Fill;
        grid.Location = new Point(0, 0);
        grid.Name = "grid";
        grid.Size = new Size(556, 250);
        grid.TabIndex = 0;
        grid.ToolbarVisible = false;
        grid.PropertyValueChanged += Grid_PropertyValueChanged;
        grid.SelectedGridItemChanged += Grid_SelectedGridItemChanged;
        // 
        // preview
        // 
        preview.BackColor = Color.White;
        preview.Dock = DockStyle.Fill;
        preview.Location = new Point(0, 0);
        preview.Name = "preview";
        preview.Size = new Size(556, 262);
        preview.TabIndex = 0;
        // 
        // bottomPanel
        // 
        bottomPanel.Controls.Add(buttonsFlow);
        bottomPanel.Controls.Add(okButton);
        bottomPanel.Controls.Add(cancelButton);
        bottomPanel.Dock = DockStyle.Bottom;
        bottomPanel.Location = new Point(0, 556);
        bottomPanel.Name = "bottomPanel";
        bottomPanel.Size = new Size(1000, 44);
        bottomPanel.TabIndex = 2;
        // 
        // buttonsFlow
        // 
        buttonsFlow.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        buttonsFlow.Controls.Add(addButton);
        buttonsFlow.Controls.Add(removeButton);
        buttonsFlow.Controls.Add(copyButton);
        buttonsFlow.Controls.Add(sheetButton);
        buttonsFlow.Location = new Point(6, 4);
        buttonsFlow.Name = "buttonsFlow";
        buttonsFlow.Size = new Size(796, 38);
        buttonsFlow.TabIndex = 0;
        // 
        // addButton
        // 
        addButton.Location = new Point(3, 3);
        addButton.Name = "addButton";
        addButton.Size = new Size(100, 30);
        addButton.TabIndex = 0;
        addButton.Text = "Add plate";
        addButton.UseVisualStyleBackColor = true;
        addButton.Click += AddButton_Click;
        // 
        // removeButton
        // 
        removeButton.Location = new Point(109, 3);
        removeButton.Name = "removeButton";
        removeButton.Size = new Size(90, 30);
        removeButton.TabIndex = 1;
        removeButton.Text = "Remove";
        removeButton.UseVisualStyleBackColor = true;
        removeButton.Click += RemoveButton_Click;
        // 
        // copyButton
        // 
        copyButton.Location = new Point(205, 3);
        copyButton.Name = "copyButton";
        copyButton.Size = new Size(140, 30);
        copyButton.TabIndex = 2;
        copyButton.Text = "Same as first picked";
        copyButton.UseVisualStyleBackColor = true;
        copyButton.Click += CopyButton_Click;
        // 
        // sheetButton
        // 
        sheetButton.Location = new Point(321, 3);
        sheetButton.Name = "sheetButton";
        sheetButton.Size = new Size(90, 30);
        sheetButton.TabIndex = 3;
        sheetButton.Text = "Sheet…";
        sheetButton.UseVisualStyleBackColor = true;
        sheetButton.Click += SheetButton_Click;
        // 
        // okButton
        // 
        okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(816, 7);
        okButton.Name = "okButton";
        okButton.Size = new Size(84, 30);
        okButton.TabIndex = 1;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        // 
        // cancelButton
        // 
        cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(906, 7);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(84, 30);
        cancelButton.TabIndex = 2;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // BasePlatesForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(1000, 600);
        Controls.Add(mainSplit);
        Controls.Add(bottomPanel);
        Controls.Add(hintLabel);
        MinimizeBox = false;
        MinimumSize = new Size(720, 460);
        Name = "BasePlatesForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Base plates";
        mainSplit.Panel1.ResumeLayout(false);
        mainSplit.Panel2.ResumeLayout(false);
        ((ISupportInitialize)mainSplit).EndInit();
        mainSplit.ResumeLayout(false);
        rightSplit.Panel1.ResumeLayout(false);
        rightSplit.Panel2.ResumeLayout(false);
        ((ISupportInitialize)rightSplit).EndInit();
        rightSplit.ResumeLayout(false);
        bottomPanel.ResumeLayout(false);
        buttonsFlow.ResumeLayout(false);
        ResumeLayout(false);
    }
}
