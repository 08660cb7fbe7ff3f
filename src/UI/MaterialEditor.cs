/*
 * Edits a cloned list of model materials in a modal dialog and returns that list only on OK. Edit
 * clones the materials, and the private constructor stores the clones, the per-id section counts
 * and the units, then fills the list box. Every command changes _list first and then calls Fill,
 * which rebuilds the item texts and selects a material. ShowSelected then refreshes the buttons,
 * the curve sketch and the properties text. The _loading flag mutes the selection handler while
 * Fill clears and refills the items.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// The Materials command of the Properties menu: the whole material library of the model –
/// add, edit and delete materials, and add the standard ones. A material in use by one or
/// more sections cannot be deleted (the sections must be given another material first –
/// otherwise they would end up with a missing material).
/// </summary>
public class MaterialEditor : Form
{
    /// <summary>
    /// True when the displayed length unit is inches or feet; it goes to the sketch and to the
    /// properties text.
    /// </summary>
    private readonly bool _us;
    private readonly List<Material> _list = [];
    /// <summary>
    /// Maps a material id to the number of sections using it. It is only read here, so an id
    /// missing from it counts as unused, which includes every newly added or duplicated material.
    /// </summary>
    private readonly Dictionary<int, int> _usage = [];
    private readonly UnitSystem _units = new();
    /// <summary>
    /// Set only inside Fill, so the selection handler ignores the index changes caused by clearing
    /// and refilling the items.
    /// </summary>
    private bool _loading;

    private Panel leftPanel;
    private ListBox materialList;
    private Label listHeader;
    private FlowLayoutPanel listButtons;
    private Button editButton;
    private Button addButton;
    private Button duplicateButton;
    private Button deleteButton;
    private Button standardButton;
    private Panel rightPanel;
    private MaterialPreview preview;
    private Label propsLabel;
    private Panel bottomPanel;
    private Label noteLabel;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;
    private System.ComponentModel.IContainer? components = null;

    public MaterialEditor()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Calling this() first runs InitializeComponent, so preview, noteLabel and materialList exist
    /// before they are used below.
    /// </summary>
    private MaterialEditor(List<Material> items, Dictionary<int, int>? usage, UnitSystem? units) : this()
    {
        _list = items;
        _usage = usage ?? [];
        if (units != null)
            _units = units;

        var lengthUnit = DisplayUnits.Shown.Length;
        _us = lengthUnit == LengthUnit.inch || lengthUnit == LengthUnit.ft;

        preview.Us = _us;
        FormHelp.Attach(this, noteLabel, false);
        // Selects the first material, or shows the empty state when the list has none.
        Fill(_list.Count > 0 ? _list[0] : null);
    }

    /// <summary>
    /// Shows the editor on a copy of the list. Returns the new list on OK, or null when
    /// cancelled.
    /// </summary>
    public static List<Material>? Edit(IWin32Window? owner, IEnumerable<Material> materials,
        Dictionary<int, int>? usage, UnitSystem? units = null)
    {
        var list = new List<Material>();
        foreach (var m in materials)
            list.Add(m.Clone());      // work on a copy: cancel keeps the old list

        using var form = new MaterialEditor(list, usage, units);
        // The returned list is the same clone list the dialog edited; closing by Cancel or Escape
        // gives null.
        return form.ShowDialog(owner) == DialogResult.OK ? form._list : null;
    }

    private Material? Selected
    {
        get
        {
            var i = materialList.SelectedIndex;
            // Guards against an index of -1 and against the list box and _list being out of step.
            return i >= 0 && i < _list.Count ? _list[i] : null;
        }
    }

    private void MaterialList_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!_loading)
            ShowSelected();
    }

    private void MaterialList_DoubleClick(object? sender, EventArgs e)
    {
        EditSelected();
    }

    private void MaterialList_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter)
        {
            EditSelected();
            // SuppressKeyPress also keeps the Enter from reaching the KeyPress stage.
            e.Handled = e.SuppressKeyPress = true;
        }
        else if (e.KeyCode == Keys.Delete)
        {
            DeleteSelected();
            e.Handled = true;
        }
    }

    private void EditButton_Click(object? sender, EventArgs e)
    {
        EditSelected();
    }

    private void AddButton_Click(object? sender, EventArgs e)
    {
        AddNew();
    }

    private void DuplicateButton_Click(object? sender, EventArgs e)
    {
        Duplicate();
    }

    private void DeleteButton_Click(object? sender, EventArgs e)
    {
        DeleteSelected();
    }

    private void OkButton_Click(object? sender, EventArgs e)
    {
        foreach (var m in _list)
        {
            // A null reason means the elastic values are acceptable. The first failing material is
            // selected and reported, and the dialog stays open.
            var reason = m.ElasticProblem();
            if (reason != null)
            {
                Fill(m);
                MessageBox.Show(this, m.Name + ": " + reason, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }
        // Setting DialogResult on a modal form closes it, so Edit sees OK.
        DialogResult = DialogResult.OK;
    }

    // ---- the list and the two panels ----

    private string ItemText(Material m)
    {
        _usage.TryGetValue(m.Id, out var used);
        // Example: id 3 named S355 of type Steel used by 2 sections gives "3: S355 – Steel (2
        // sections)". An unused material gets no suffix.
        return $"{m.Id}: {m.Name} – {m.Type}{(used > 0 ? $" ({used} section{(used == 1 ? "" : "s")})" : "")}";
    }

    /// <summary>
    /// Fills the list from the list of materials and selects the given one (or the first).
    /// </summary>
    private void Fill(Material? select)
    {
        _loading = true;
        materialList.Items.Clear();
        foreach (var m in _list)
            materialList.Items.Add(ItemText(m));
        _loading = false;

        // When select is null or not in _list, nothing is selected, because clearing the items
        // left the index at -1.
        var index = select != null ? _list.IndexOf(select) : -1;
        if (index >= 0)
            materialList.SelectedIndex = index;
        // Called in every case because the handler was muted during the refill and may not run
        // when no index is set.
        ShowSelected();
    }

    /// <summary>
    /// Shows the selected material: the panel of its properties, the sketch of its
    /// stress–strain curve, and how many sections use it.
    /// </summary>
    private void ShowSelected()
    {
        var m = Selected;
        // Edit, Duplicate and Delete need a selection; Add and the standard materials do not.
        editButton.Enabled = duplicateButton.Enabled = deleteButton.Enabled = m != null;

        preview.Material = m;
        string used;
        if (m != null && _usage.TryGetValue(m.Id, out var u) && u > 0)
            used = $"\nUsed by {u} section{(u == 1 ? "" : "s")}.";
        else
            used = "\nNot used yet.";

        propsLabel.Text = m == null
            ? "No material yet: click Add…"
            : MaterialEditForm.PropertiesText(m, _us) + used;
    }

    /// <summary>
    /// The next free material id (1 when the list is empty).
    /// </summary>
    private int NextId()
    {
        // Uses one more than the largest id, so gaps are never reused. For example, ids 1, 4 and 2
        // give 5.
        var id = 1;
        foreach (var m in _list)
            id = Math.Max(id, m.Id + 1);
        return id;
    }

    // ---- the commands ----

    private void EditSelected()
    {
        var m = Selected;
        if (m == null)
            return;

        // Material OK replaces the material by the edited one in the same place of the list.
        if (MaterialEditForm.Edit(this, m, false) is { } r)
        {
            // Writing at the old index keeps the list order and the position of the edited
            // material.
            _list[_list.IndexOf(m)] = r;
            Fill(r);
        }
    }

    private void AddNew()
    {
        // The new material starts as a steel with a free id and the grade of the first steel preset.
        var m = new SteelMaterial { Id = NextId() };
        // Takes the first steel preset in MaterialPreset.All; if there is none, Grade keeps its
        // initial value.
        foreach (var preset in MaterialPreset.All)
        {
            if (preset.Type != MaterialType.Steel)
                continue;
            m.Grade = preset.Name;
            break;
        }
        m.Name = m.Grade.Length > 0 ? m.Grade : $"Steel {m.Id}";

        if (MaterialEditForm.Edit(this, m, true) is { } r)
        {
            // The material is appended only when the sub-dialog returns one; cancelling it adds
            // nothing.
            _list.Add(r);
            Fill(r);
        }
    }

    private void Duplicate()
    {
        var m = Selected;
        if (m == null)
            return;

        // The clone gets a new id, so it starts with no section count, while the original keeps
        // its sections.
        var copy = m.Clone();
        copy.Id = NextId();
        copy.Name = m.Name + " copy";
        _list.Add(copy);
        Fill(copy);
    }

    private void DeleteSelected()
    {
        var m = Selected;
        if (m == null)
            return;

        // Deleting the only material is refused, so _list never becomes empty through this
        // command.
        if (_list.Count == 1)
        {
            MessageBox.Show(this, "The list must contain at least one material.", Text);
            return;
        }

        // The sections that use it keep the id: deleting the material would leave
        // them with a missing material – the sections must be given another material first.
        _usage.TryGetValue(m.Id, out var used);
        if (used > 0)
        {
            MessageBox.Show(this, $"{used} section(s) use {m.Name}. Give those sections another material first (Properties → Sections), then delete this one.",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var index = _list.IndexOf(m);
        _list.Remove(m);
        // Selects the item that took the deleted slot, or the new last one. For example, deleting
        // index 4 of 5 leaves 4 items and Min(4, 3) = 3.
        Fill(_list.Count > 0 ? _list[Math.Min(index, _list.Count - 1)] : null);
    }

    // ---- the standard materials ----

    private void StandardButton_Click(object? sender, EventArgs e)
    {
        // The presets with names that the list does not have yet, each with a free id.
        Material? first = null;
        foreach (var m in MaterialPreset.StandardMaterials(_units))
        {
            // Names are compared case-insensitively; a preset whose name is already in the list is
            // skipped.
            if (_list.Exists(x => string.Equals(x.Name, m.Name, StringComparison.OrdinalIgnoreCase)))
                continue;
            // NextId is called after each Add, so the added presets get consecutive ids above the
            // current largest.
            m.Id = NextId();
            _list.Add(m);
            // Keeps the first added preset so it can be selected after the loop.
            first ??= m;
        }

        if (first == null)
        {
            MessageBox.Show(this, "All the standard materials are already in the list.", Text);
            return;
        }
        Fill(first);
    }

    // ---- the layout ----

    protected override void Dispose(bool disposing)
    {
        // components owns the ToolTip, so disposing it also releases the tooltips.
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Docking is laid out from the last added control back to the first. bottomPanel takes the
    /// bottom strip, leftPanel takes the left side, and rightPanel fills the rest. Inside each
    /// panel, the top and bottom controls are placed before the filling one.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        leftPanel = new Panel();
        materialList = new ListBox();
        listHeader = new Label();
        listButtons = new FlowLayoutPanel();
        editButton = new Button();
        addButton = new Button();
        duplicateButton = new Button();
        deleteButton = new Button();
        standardButton = new Button();
        rightPanel = new Panel();
        preview = new MaterialPreview();
        propsLabel = new Label();
        bottomPanel = new Panel();
        noteLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        leftPanel.SuspendLayout();
        listButtons.SuspendLayout();
        rightPanel.SuspendLayout();
        bottomPanel.SuspendLayout();
        SuspendLayout();

        // leftPanel
        leftPanel.Name = "leftPanel";
        leftPanel.Dock = DockStyle.Left;
        leftPanel.Padding = new Padding(8);
        leftPanel.Size = new Size(300, 476);
        leftPanel.Controls.Add(materialList);
        leftPanel.Controls.Add(listHeader);
        leftPanel.Controls.Add(listButtons);

        // materialList
        materialList.Name = "materialList";
        materialList.Dock = DockStyle.Fill;
        materialList.IntegralHeight = false;
        materialList.ItemHeight = 15;
        materialList.Size = new Size(284, 334);
        materialList.SelectedIndexChanged += MaterialList_SelectedIndexChanged;
        materialList.DoubleClick += MaterialList_DoubleClick;
        materialList.KeyDown += MaterialList_KeyDown;

        // listHeader
        listHeader.Name = "listHeader";
        listHeader.Dock = DockStyle.Top;
        listHeader.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        listHeader.Size = new Size(284, 20);
        listHeader.Text = "Materials";

        // listButtons
        listButtons.Name = "listButtons";
        listButtons.AutoSize = true;
        listButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        listButtons.Dock = DockStyle.Bottom;
        listButtons.Padding = new Padding(0, 6, 0, 0);
        listButtons.Size = new Size(284, 73);
        listButtons.Controls.Add(editButton);
        listButtons.Controls.Add(addButton);
        listButtons.Controls.Add(duplicateButton);
        listButtons.Controls.Add(deleteButton);
        listButtons.Controls.Add(standardButton);

        // editButton
        editButton.Name = "editButton";
        editButton.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        editButton.Size = new Size(276, 30);
        editButton.Text = "Edit…";
        editButton.UseVisualStyleBackColor = true;
        editButton.Click += EditButton_Click;
        tips.SetToolTip(editButton, "Change the selected material: its name, grade and values (its type stays).");

        // addButton
        addButton.Name = "addButton";
        addButton.Size = new Size(86, 27);
        addButton.Text = "Add…";
        addButton.UseVisualStyleBackColor = true;
        addButton.Click += AddButton_Click;
        tips.SetToolTip(addButton, "A new material: choose isotropic or orthotropic, the type and a grade.");

        // duplicateButton
        duplicateButton.Name = "duplicateButton";
        duplicateButton.Size = new Size(92, 27);
        duplicateButton.Text = "Duplicate";
        duplicateButton.UseVisualStyleBackColor = true;
        duplicateButton.Click += DuplicateButton_Click;
        tips.SetToolTip(duplicateButton, "A copy of the selected material, to change.");

        // deleteButton
        deleteButton.Name = "deleteButton";
        deleteButton.Size = new Size(86, 27);
        deleteButton.Text = "Delete";
        deleteButton.UseVisualStyleBackColor = true;
        deleteButton.Click += DeleteButton_Click;
        tips.SetToolTip(deleteButton, "Delete the selected material (only when no section uses it).");

        // standardButton
        standardButton.Name = "standardButton";
        standardButton.Size = new Size(276, 27);
        standardButton.Text = "Add Standard Materials";
        standardButton.UseVisualStyleBackColor = true;
        standardButton.Click += StandardButton_Click;
        tips.SetToolTip(standardButton, "Adds the standard materials (steels, concretes, aluminum, timber, CLT lamella, composites) that the list does not have yet.");

        // rightPanel
        rightPanel.Name = "rightPanel";
        rightPanel.Dock = DockStyle.Fill;
        rightPanel.Padding = new Padding(8);
        rightPanel.Size = new Size(460, 476);
        rightPanel.Controls.Add(preview);
        rightPanel.Controls.Add(propsLabel);

        // preview
        preview.Name = "preview";
        preview.BackColor = Color.White;
        preview.Dock = DockStyle.Fill;
        preview.Size = new Size(444, 190);

        // propsLabel
        propsLabel.Name = "propsLabel";
        propsLabel.BackColor = Color.FromArgb(248, 248, 250);
        propsLabel.BorderStyle = BorderStyle.FixedSingle;
        propsLabel.Dock = DockStyle.Bottom;
        propsLabel.Font = new Font("Courier New", 9f);
        propsLabel.Padding = new Padding(8);
        propsLabel.Size = new Size(444, 250);

        // bottomPanel
        bottomPanel.Name = "bottomPanel";
        bottomPanel.Dock = DockStyle.Bottom;
        bottomPanel.Size = new Size(760, 48);
        bottomPanel.Controls.Add(noteLabel);
        bottomPanel.Controls.Add(okButton);
        bottomPanel.Controls.Add(cancelButton);

        // noteLabel
        noteLabel.Name = "noteLabel";
        noteLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        noteLabel.ForeColor = Color.DimGray;
        noteLabel.Location = new Point(12, 4);
        noteLabel.Size = new Size(560, 38);
        noteLabel.Text = "Double-click a material (or Edit…) to change it. Add… asks for the behaviour and the type: isotropic (steel, aluminum, concrete, other – E and ν) or orthotropic (timber – E along the grain; composite – 9 elastic constants for laminated shell plies). A preset grade fills in all the values. The drawing is a sketch of the stress–strain curve. Sections use the materials (Properties → Sections); a material in use cannot be deleted. Nothing changes in the model until OK.";

        // okButton
        okButton.Name = "okButton";
        okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        okButton.Location = new Point(580, 10);
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;

        // cancelButton
        cancelButton.Name = "cancelButton";
        cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(668, 10);
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;

        // tips
        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;

        // MaterialEditor
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(760, 554);
        MinimizeBox = false;
        MinimumSize = new Size(780, 520);
        Name = "MaterialEditor";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Materials";
        Controls.Add(rightPanel);
        Controls.Add(leftPanel);
        Controls.Add(bottomPanel);
        leftPanel.ResumeLayout(false);
        leftPanel.PerformLayout();
        listButtons.ResumeLayout(false);
        listButtons.PerformLayout();
        rightPanel.ResumeLayout(false);
        rightPanel.PerformLayout();
        bottomPanel.ResumeLayout(false);
        bottomPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
