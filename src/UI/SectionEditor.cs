/*
 * Lists a frame model's sections in a form where they can be edited, added, duplicated, deleted or
 * added from the library, with a preview and property text for the one selected. It opens in one
 * of two modes. Edit runs it as a modal dialog over cloned sections and hands the edited list back
 * to the caller. Open shows it as a floating window tied to a Host, whose callbacks push edits
 * into the model, highlight and count members, and assign sections. Every change to the working
 * list ends in ReloadList, which rebuilds the list box and refreshes the preview and status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>The section library: every line section of the model (and a library to add sections from), edited here.</summary>
public class SectionEditor : Form
{
    /// <summary>The sections live in the model: show their members, apply edits, select them, finish.</summary>
    public sealed class Host
    {
        /// <summary>
        /// Receives fresh clones of the working list, so the model and the form never share section
        /// objects.
        /// </summary>
        public Action<List<Section>> ApplySections;
        /// <summary>
        /// Gets the selected section's id to highlight its members; 0 is sent when nothing is
        /// selected and when the form closes.
        /// </summary>
        public Action<int> ShowMembersOf;
        public Func<int, LineElementKind?, MemberRole?, int> AssignToSelection;   // -> members changed
        public Action<int, LineElementKind?, MemberRole?> StartClickAssign;       // next member clicks get this section
        /// <summary>
        /// Read when the form opens and again after every apply or assignment, so delete checks and
        /// status counts follow the model.
        /// </summary>
        public Func<Dictionary<int, int>> Usage;
        /// <summary>
        /// Called from FormClosed, after the member highlight has been cleared with
        /// ShowMembersOf(0).
        /// </summary>
        public Action Closed;
    }

    private Panel leftPanel;
    private Label listHeader;
    private ListBox sectionList;
    private FlowLayoutPanel listButtons;
    private Button editButton;
    private Button addButton;
    private Button duplicateButton;
    private Button deleteButton;
    private Button libraryButton;
    private Panel rightPanel;
    private SectionPreview preview;
    private Label propsLabel;
    private Panel bottomPanel;
    private Label noteLabel;
    private CheckBox assignCheck;
    private Label kindLabel;
    private ComboBox kindCombo;
    private Label roleLabel;
    private ComboBox roleCombo;
    private Button assignButton;
    private Label statusLabel;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;
    private IContainer components = null;

    /// <summary>
    /// Replaced in the constructor by the caller's list of clones, so the list Edit returns is this
    /// same object with all adds and deletes applied.
    /// </summary>
    private readonly List<Section> _items = new();            // the working copy being edited
    private Dictionary<int, int> _usage = new();              // section id -> member count (the session's model)
    /// <summary>
    /// Only used to name materials in the list and to pass to the section and library dialogs.
    /// </summary>
    private readonly List<Material> _materials = new();

    /// <summary>
    /// Decides the mode of CancelButton_Click, OkButton_Click, AssignButton_Click and ShowMembers.
    /// </summary>
    private Host _host;   // null: a modal dialog over its own list; a host: the model's sections, edited live
    /// <summary>
    /// Null when the list has no selection or an index past the end of _items, so callers only need
    /// a null check.
    /// </summary>
    private Section Saved => sectionList.SelectedIndex < 0 || sectionList.SelectedIndex >= _items.Count ? null : _items[sectionList.SelectedIndex];

    /// <summary>
    /// True only for a catalogue shape: it has a table that is not marked custom and it is not
    /// tapered.
    /// </summary>
    private static bool IsLibrary(Section s) => s != null && s.Table != null && !s.Table.Custom && !s.IsTapered;

    /// <summary>Open over a model as a floating window: a copy of the model's sections; Edit…/Add…/Add from Library
    /// change the list here, OK applies it to the model and, with "Assign on OK", gives the chosen section and element
    /// type to the selected members and then to the members clicked afterwards.</summary>
    public static SectionEditor Open(IWin32Window owner, IEnumerable<Section> sections, IEnumerable<Material> materials,
        int selectId, Host host)
    {
        // Clones are edited, so the model's own sections change only through ApplySections.
        List<Section> items = new();
        foreach (Section s in sections) items.Add(s.Clone());
        SectionEditor form = new(items, new List<Material>(materials), host.Usage());
        form._host = host;
        // Index 2 of kindCombo and index 4 of roleCombo are "Unchanged", so Kind and Role give
        // null and members keep their own type and role.
        form.kindCombo.SelectedIndex = 2;   // keep unchanged
        form.roleCombo.SelectedIndex = 4;
        form.StartPosition = FormStartPosition.Manual;
        if (owner is Form of)
            form.Location = new Point(System.Math.Max(of.Left, of.Right - form.Width - 40), of.Top + 120);
        Section pick = items.Find(x => x.Id == selectId);
        // The constructor has already selected the first item; this moves the selection only when
        // selectId is found.
        if (pick != null) form.ReloadList(pick);
        form.FormClosed += (_, _) => { host.ShowMembersOf(0); host.Closed(); };
        form.Show(owner);
        // Runs after Show, so the first selection is highlighted in the model as soon as the
        // window appears.
        form.ShowMembers();
        return form;
    }

    /// <summary>
    /// Maps roleCombo by index; "Unchanged" (index 4) and no selection (-1) both give null.
    /// </summary>
    private MemberRole? Role => roleCombo.SelectedIndex switch
    {
        0 => MemberRole.Auto,
        1 => MemberRole.Beam,
        2 => MemberRole.Column,
        3 => MemberRole.Brace,
        _ => null,
    };

    /// <summary>
    /// Maps kindCombo by index; "Unchanged" (index 2) and no selection both give null.
    /// </summary>
    private LineElementKind? Kind => kindCombo.SelectedIndex switch
    {
        0 => LineElementKind.Frame,
        1 => LineElementKind.Truss,
        _ => null,
    };

    private void ShowMembers()
    {
        // Only the floating window has a model to highlight members in.
        if (_host == null) return;
        Section s = Saved;
        _host.ShowMembersOf(s?.Id ?? 0);
        statusLabel.Text = s == null ? "" : UsageOf(s.Id) == 0 ? "No member has this section."
            : $"{UsageOf(s.Id)} member(s) have this section (highlighted).";
    }

    /// <summary>
    /// Stops at the first section whose computed properties carry an error, selects it so the user
    /// sees it, and shows the error; null means every section is valid.
    /// </summary>
    private Section FirstBad()
    {
        foreach (Section s in _items)
            if (s.Properties.Error != null)
            {
                sectionList.SelectedIndex = _items.IndexOf(s);
                MessageBox.Show(this, s.Name + ": " + s.Properties.Error, "Sections", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return s;
            }
        return null;
    }

    private void ApplyToModel()
    {
        // Each apply sends new clones, so later edits in the form don't reach the model until the
        // next apply.
        List<Section> copies = new();
        foreach (Section s in _items) copies.Add(s.Clone());
        _host.ApplySections(copies);
        // Refreshed in place from the host, because the apply can change which ids exist.
        _usage.Clear();
        foreach (var pair in _host.Usage()) _usage[pair.Key] = pair.Value;
    }

    private void AssignButton_Click(object sender, EventArgs e)
    {
        Section s = Saved;
        // The sections are applied before the assignment, so a section added here already exists
        // in the model when members are given its id.
        if (_host == null || s == null || FirstBad() != null) return;
        ApplyToModel();
        int changed = _host.AssignToSelection(s.Id, Kind, Role);
        _usage.Clear();
        foreach (var pair in _host.Usage()) _usage[pair.Key] = pair.Value;
        _host.ShowMembersOf(s.Id);
        // A count of 0 is taken to mean nothing was selected in the model.
        statusLabel.Text = changed == 0 ? "Select members in the model first (the form can stay open)."
            : $"{s.Name} given to {changed} member(s); {UsageOf(s.Id)} member(s) have it now.";
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        // The modal dialog closes through the button's DialogResult; a window opened with Show is
        // not closed that way, so it is closed here.
        if (_host != null) Close();
    }

    /// <summary>Open the section library as a dialog: returns the edited sections (null on Cancel).
    /// <paramref name="selectId"/> starts on that section (0: the first). <paramref name="usage"/>: member count per
    /// section id. If the user ticked "Assign on OK", <paramref name="assignId"/> is the chosen section (0: none) — the
    /// caller then runs the assignment.</summary>
    public static List<Section> Edit(IWin32Window owner, IEnumerable<Section> sections, IEnumerable<Material> materials,
        Dictionary<int, int> usage) => Edit(owner, sections, materials, usage, 0, out _);

    public static List<Section> Edit(IWin32Window owner, IEnumerable<Section> sections, IEnumerable<Material> materials,
        Dictionary<int, int> usage, int selectId, out int assignId)
    {
        // Stays 0 on Cancel, when "Assign on OK" is unticked, or when nothing is selected.
        assignId = 0;
        List<Section> items = new();
        foreach (Section s in sections) items.Add(s.Clone());
        using SectionEditor form = new(items, new List<Material>(materials), usage);
        Section pick = items.Find(x => x.Id == selectId);
        if (pick != null) form.ReloadList(pick);
        form.kindCombo.SelectedIndex = 2;   // nothing is forced: the member keeps its own kind and role
        form.roleCombo.SelectedIndex = 4;
        // The dialog has no live model to assign to, so only the "Assign on OK" route is offered.
        form.assignButton.Visible = false;
        if (form.ShowDialog(owner) != DialogResult.OK) return null;
        if (form.assignCheck.Checked && form.Saved != null) assignId = form.Saved.Id;
        // The same list object the form edited, so it holds every edit, addition and deletion.
        return items;
    }

    public SectionEditor()
    {
        InitializeComponent();
        // Must run after InitializeComponent, because noteLabel exists only after that call.
        FormHelp.Attach(this, noteLabel, false);
        tips.SetToolTip(editButton, "Opens the selected section: name, material, shape and dimensions (also a double click or Enter).");
        tips.SetToolTip(addButton, "Opens a new section; Cancel there adds nothing.");
        tips.SetToolTip(libraryButton, "Adds sections from the section library (published shapes).");
        tips.SetToolTip(kindCombo, "Frame: axial force, shear, bending and torsion.\nTruss: axial force only, pinned ends.\nUnchanged: each member keeps its own.");
        tips.SetToolTip(roleCombo, "The design role of the members.\nAuto: a column if closer to vertical, otherwise a beam.\nUnchanged: each member keeps its own.");
        tips.SetToolTip(assignButton, "Gives the selected section, element type and design role to the members selected in the model now. The form stays open.");
        tips.SetToolTip(assignCheck, "On OK: the selected members get the section, then each member you click (or box). Esc to finish.");
    }

    private SectionEditor(List<Section> items, List<Material> materials, Dictionary<int, int> usage) : this()
    {
        _items = items;
        // A null usage is treated as "no section is used", so every delete passes the usage check.
        _usage = usage ?? new Dictionary<int, int>();
        _materials = materials;
        // Tapered sections refer to their end sections by id, so they are resolved against this
        // list here and again after every edit or add.
        foreach (Section s in _items) s.ResolveTaper(_items);
        ReloadList(null);
    }

    /// <summary>Rebuild the list and start at <paramref name="select"/> (the first item if null).</summary>
    private void ReloadList(Section select)
    {
        sectionList.BeginUpdate();
        sectionList.Items.Clear();
        foreach (Section s in _items) sectionList.Items.Add(ListText(s));
        sectionList.EndUpdate();
        // A select that is missing from the list gives IndexOf -1, clamped to 0, so the first item
        // is selected.
        if (_items.Count > 0) sectionList.SelectedIndex = select == null ? 0 : System.Math.Max(0, _items.IndexOf(select));
        // Also runs when the list is empty and no index was set, which clears the preview and
        // property text.
        ShowSelected();
    }

    private string ListText(Section s)
    {
        Material m = MaterialById(s.MaterialId);
        // For example "IPE 200  – S355", or "no material" when the id matches no material in the
        // list.
        return $"{s}  – {m?.Name ?? "no material"}";
    }

    private Material MaterialById(int id)
    {
        foreach (Material m in _materials) if (m.Id == id) return m;
        return null;
    }

    private int UsageOf(int id) => _usage.TryGetValue(id, out int c) ? c : 0;

    private Section TaperUserOf(Section s)
    {
        // Returns the first tapered section that uses s as its start or end, or null if none does.
        foreach (Section x in _items)
            if (x.IsTapered && (TaperedSection.Of(x).TaperStartId == s.Id || TaperedSection.Of(x).TaperEndId == s.Id)) return x;
        return null;
    }

    private int NextId()
    {
        // The highest id plus one, so ids 3 and 7 give 8 and an empty list gives 1; deleted ids
        // are not reused.
        int id = 0;
        foreach (Section s in _items) id = System.Math.Max(id, s.Id);
        return id + 1;
    }

    private void ShowSelected()
    {
        Section s = Saved;
        // Uses the unit last chosen in SectionEditForm, falling back to DefaultUnit when that is
        // negative, and never below 0.
        int unit = System.Math.Max(0, SectionEditForm.LastUnit < 0 ? DefaultUnit() : SectionEditForm.LastUnit);
        if (s == null)
        {
            propsLabel.Text = "";
            preview.Set(null, SectionEditForm.UnitFactorOf(unit), SectionEditForm.UnitNameOf(unit));
        }
        else
        {
            // A tapered section is previewed through the section At(0) returns, not through the
            // tapered section itself.
            preview.Set(s.IsTapered ? s.At(0) : s, SectionEditForm.UnitFactorOf(unit), SectionEditForm.UnitNameOf(unit));
            propsLabel.Text = SectionEditForm.Describe(s, unit);
            // Changed only while a section is selected, so with nothing selected the button keeps
            // its previous text.
            editButton.Text = IsLibrary(s) ? "Edit…  (Library Section)" : "Edit…";
        }
    }

    /// <summary>The unit a new floating window starts displaying lengths in: inch for US models, else mm.</summary>
    private static int DefaultUnit()
    {
        LengthUnit u = DisplayUnits.Shown.Length;
        return (DisplayUnits.Shown.IsUS || u == LengthUnit.ft || u == LengthUnit.inch) ? 3 : 0;
    }

    private void SectionList_SelectedIndexChanged(object sender, EventArgs e) { ShowSelected(); ShowMembers(); }
    private void SectionList_DoubleClick(object sender, EventArgs e) => EditSelected();

    private void SectionList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Enter) return;
        // The key is marked handled and its key press is suppressed, so Enter does nothing further
        // after opening the editor.
        e.Handled = e.SuppressKeyPress = true;
        EditSelected();
    }

    private void EditButton_Click(object sender, EventArgs e) => EditSelected();

    private void EditSelected()
    {
        int i = sectionList.SelectedIndex;
        if (i < 0 || i >= _items.Count) return;
        // The editor gets the whole list and the index, and returns a replacement section or null
        // on Cancel.
        Section s = SectionEditForm.Edit(this, _items, i, _materials, false);
        if (s == null) return;
        _items[i] = s;
        // The replacement is a new object, so tapered sections are resolved again against the
        // updated list.
        foreach (Section x in _items) x.ResolveTaper(_items);
        ReloadList(s);
    }

    private void AddButton_Click(object sender, EventArgs e)
    {
        // Takes the selected section's material, else the first material, else id 1 when there are
        // no materials.
        Section s = new RectangleSection { Id = NextId(), Name = "New section",
            MaterialId = Saved != null ? Saved.MaterialId : (_materials.Count > 0 ? _materials[0].Id : 1) };
        s.ApplyTypicalDimensions();
        // A temporary list lets the editor see the new section among the others while _items stays
        // unchanged if the user cancels.
        List<Section> working = new(_items) { s };
        Section made = SectionEditForm.Edit(this, working, working.Count - 1, _materials, true);
        if (made == null) return;
        _items.Add(made);
        foreach (Section x in _items) x.ResolveTaper(_items);
        ReloadList(made);
    }

    private void LibraryButton_Click(object sender, EventArgs e)
    {
        // Passed by ref, so the library dialog can return a different material, which all picked
        // shapes then get.
        int mat = Saved?.MaterialId ?? 0;
        var picked = SectionLibraryForm.Pick(this, _materials, ref mat, out SectionArrangement arr, out double gap, out bool btb, out string gapNote);
        if (picked.Count == 0) return;
        Section added = null;
        foreach (LibrarySection ls in picked)
        {
            // Id 0 is only provisional; a real id is given below if the shape is added.
            var s = ls.ToSection(0, mat);
            if (arr != SectionArrangement.Single && s.Allows(arr))   // a built-up pair: same name + material means the same pair
            {
                s.Arrangement = arr;
                // The gap is divided by the model's length-to-mm factor to give model length
                // units.
                s.Gap = gap / DisplayUnits.Model.LengthToMm;
                s.ShortLegsBackToBack = btb;
                s.Name = Section.BuiltUpName(ls.Name, arr, gapNote);
            }
            Section dupe = null;
            foreach (Section existing in _items)
                if (existing.Name == s.Name && existing.MaterialId == mat) { dupe = existing; break; }
            // A section with the same name and material is reused rather than added twice; either
            // way the last picked shape ends up selected.
            if (dupe != null) added = dupe;
            else { s.Id = NextId(); added = s; _items.Add(s); }
        }
        ReloadList(added);
    }

    private void DuplicateButton_Click(object sender, EventArgs e)
    {
        if (Saved == null) return;
        Section copy = Saved.Clone();
        copy.Id = NextId();
        copy.Name += " (copy)";
        // A copy never stays a published shape: a cold-formed table is copied and marked custom,
        // and dropped if Recompute returns non-null; any other library table is dropped at once.
        if (IsLibrary(copy) && ColdFormedGeometry.IsColdFormed(copy))
        {
            copy.Table = copy.Table.Copy();   // may rename from the copy; the published one stays
            copy.Table.Custom = true;         // the copy isn't a published section
            if (ColdFormedGeometry.Recompute(copy) != null) copy.Table = null;   // dims no longer match → plain custom
        }
        else if (IsLibrary(copy)) copy.Table = null;
        _items.Add(copy);
        ReloadList(copy);
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
        Section current = Saved;
        if (current == null) return;
        // Deletion is refused in three cases, checked in turn: it is the last section, it is an
        // end of a tapered section, or members still use it.
        if (_items.Count == 1)
        {
            MessageBox.Show(this, "The library must contain at least one section.", "Sections");
            return;
        }
        Section taperUser = TaperUserOf(current);
        if (taperUser != null)
        {
            MessageBox.Show(this, $"'{current.Name}' is an end of the tapered section '{taperUser.Name}'. Change that section first.", "Sections");
            return;
        }
        // In the floating window this count comes from the model as of the last apply; in the
        // dialog it is the caller's usage.
        int users = UsageOf(current.Id);
        if (users > 0)
        {
            MessageBox.Show(this, $"'{current.Name}' is used by {users} member(s). Assign them another section first.", "Sections");
            return;
        }
        _items.Remove(current);
        ReloadList(null);
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        if (_host != null)
        {
            // Read before FirstBad, which can move the selection onto a section with an error.
            Section assign = Saved;
            if (FirstBad() != null) return;
            ApplyToModel();
            if (assignCheck.Checked && assign != null)
            {
                _host.AssignToSelection(assign.Id, Kind, Role);
                // After the current selection is assigned, the host keeps giving the section to
                // members clicked later.
                _host.StartClickAssign(assign.Id, Kind, Role);    // members are chosen with more clicks afterwards
            }
            // Closing triggers the FormClosed handler from Open, which clears the highlight and
            // calls Closed.
            Close();
            return;
        }

        // The dialog checks the same condition as FirstBad, selecting the first section with an
        // error and warning about it.
        Section bad = null;
        foreach (Section s in _items) if (s.Properties.Error != null) { bad = s; break; }
        if (bad != null)
        {
            sectionList.SelectedIndex = _items.IndexOf(bad);
            MessageBox.Show(this, bad.Name + ": " + bad.Properties.Error, "Sections", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // In a modal dialog, setting DialogResult closes the form and makes ShowDialog return OK.
        base.DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Docked controls are laid out from the last one added, so bottomPanel claims the bottom strip
    /// first, leftPanel takes the left side above it, and rightPanel fills the rest. Neither combo
    /// box gets a selected index here, so Kind and Role stay null until Open or Edit sets them.
    /// "Assign on OK" starts ticked.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        leftPanel = new Panel();
        sectionList = new ListBox();
        listHeader = new Label();
        listButtons = new FlowLayoutPanel();
        editButton = new Button();
        addButton = new Button();
        duplicateButton = new Button();
        deleteButton = new Button();
        libraryButton = new Button();
        rightPanel = new Panel();
        preview = new SectionPreview();
        propsLabel = new Label();
        bottomPanel = new Panel();
        noteLabel = new Label();
        assignCheck = new CheckBox();
        kindLabel = new Label();
        kindCombo = new ComboBox();
        roleLabel = new Label();
        roleCombo = new ComboBox();
        assignButton = new Button();
        statusLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        leftPanel.SuspendLayout();
        listButtons.SuspendLayout();
        rightPanel.SuspendLayout();
        bottomPanel.SuspendLayout();
        SuspendLayout();
        // 
        // leftPanel
        // 
        leftPanel.Controls.Add(sectionList);
        leftPanel.Controls.Add(listHeader);
        leftPanel.Controls.Add(listButtons);
        leftPanel.Dock = DockStyle.Left;
        leftPanel.Location = new Point(0, 0);
        leftPanel.Name = "leftPanel";
        leftPanel.Padding = new Padding(8);
        leftPanel.Size = new Size(300, 476);
        leftPanel.TabIndex = 0;
        // 
        // sectionList
        // 
        sectionList.Dock = DockStyle.Fill;
        sectionList.IntegralHeight = false;
        sectionList.ItemHeight = 15;
        sectionList.Location = new Point(8, 28);
        sectionList.Name = "sectionList";
        sectionList.Size = new Size(284, 334);
        sectionList.TabIndex = 0;
        sectionList.SelectedIndexChanged += SectionList_SelectedIndexChanged;
        sectionList.DoubleClick += SectionList_DoubleClick;
        sectionList.KeyDown += SectionList_KeyDown;
        // 
        // listHeader
        // 
        listHeader.Dock = DockStyle.Top;
        listHeader.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        listHeader.Location = new Point(8, 8);
        listHeader.Name = "listHeader";
        listHeader.Size = new Size(284, 20);
        listHeader.TabIndex = 1;
        listHeader.Text = "Sections";
        // 
        // listButtons
        // 
        listButtons.AutoSize = true;
        listButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        listButtons.Controls.Add(editButton);
        listButtons.Controls.Add(addButton);
        listButtons.Controls.Add(duplicateButton);
        listButtons.Controls.Add(deleteButton);
        listButtons.Controls.Add(libraryButton);
        listButtons.Dock = DockStyle.Bottom;
        listButtons.Location = new Point(8, 362);
        listButtons.Name = "listButtons";
        listButtons.Padding = new Padding(0, 6, 0, 0);
        listButtons.Size = new Size(284, 106);
        listButtons.TabIndex = 2;
        // 
        // editButton
        // 
        editButton.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        editButton.Location = new Point(3, 9);
        editButton.Name = "editButton";
        editButton.Size = new Size(276, 30);
        editButton.TabIndex = 0;
        editButton.Text = "Edit…";
        editButton.UseVisualStyleBackColor = true;
        editButton.Click += EditButton_Click;
        // 
        // addButton
        // 
        addButton.Location = new Point(3, 45);
        addButton.Name = "addButton";
        addButton.Size = new Size(86, 27);
        addButton.TabIndex = 1;
        addButton.Text = "Add…";
        addButton.UseVisualStyleBackColor = true;
        addButton.Click += AddButton_Click;
        // 
        // duplicateButton
        // 
        duplicateButton.Location = new Point(95, 45);
        duplicateButton.Name = "duplicateButton";
        duplicateButton.Size = new Size(92, 27);
        duplicateButton.TabIndex = 2;
        duplicateButton.Text = "Duplicate";
        duplicateButton.UseVisualStyleBackColor = true;
        duplicateButton.Click += DuplicateButton_Click;
        // 
        // deleteButton
        // 
        deleteButton.Location = new Point(193, 45);
        deleteButton.Name = "deleteButton";
        deleteButton.Size = new Size(86, 27);
        deleteButton.TabIndex = 3;
        deleteButton.Text = "Delete";
        deleteButton.UseVisualStyleBackColor = true;
        deleteButton.Click += DeleteButton_Click;
        // 
        // libraryButton
        // 
        libraryButton.Location = new Point(3, 78);
        libraryButton.Name = "libraryButton";
        libraryButton.Size = new Size(276, 27);
        libraryButton.TabIndex = 4;
        libraryButton.Text = "Add from Library…";
        libraryButton.UseVisualStyleBackColor = true;
        libraryButton.Click += LibraryButton_Click;
        // 
        // rightPanel
        // 
        rightPanel.Controls.Add(preview);
        rightPanel.Controls.Add(propsLabel);
        rightPanel.Dock = DockStyle.Fill;
        rightPanel.Location = new Point(300, 0);
        rightPanel.Name = "rightPanel";
        rightPanel.Padding = new Padding(8);
        rightPanel.Size = new Size(460, 476);
        rightPanel.TabIndex = 1;
        // 
        // preview
        // 
        preview.BackColor = Color.White;
        preview.BorderStyle = BorderStyle.FixedSingle;
        preview.Dock = DockStyle.Fill;
        preview.Location = new Point(8, 8);
        preview.Name = "preview";
        preview.Size = new Size(444, 190);
        preview.TabIndex = 0;
        // 
        // propsLabel
        // 
        propsLabel.BackColor = Color.FromArgb(248, 248, 250);
        propsLabel.BorderStyle = BorderStyle.FixedSingle;
        propsLabel.Dock = DockStyle.Bottom;
        propsLabel.Font = new Font("Courier New", 9f);
        propsLabel.Location = new Point(8, 198);
        propsLabel.Name = "propsLabel";
        propsLabel.Padding = new Padding(8);
        propsLabel.Size = new Size(444, 270);
        propsLabel.TabIndex = 1;
        // 
        // bottomPanel
        // 
        bottomPanel.Controls.Add(kindLabel);
        bottomPanel.Controls.Add(kindCombo);
        bottomPanel.Controls.Add(roleLabel);
        bottomPanel.Controls.Add(roleCombo);
        bottomPanel.Controls.Add(assignButton);
        bottomPanel.Controls.Add(statusLabel);
        bottomPanel.Controls.Add(assignCheck);
        bottomPanel.Controls.Add(noteLabel);
        bottomPanel.Controls.Add(okButton);
        bottomPanel.Controls.Add(cancelButton);
        bottomPanel.Dock = DockStyle.Bottom;
        bottomPanel.Location = new Point(0, 412);
        bottomPanel.Name = "bottomPanel";
        bottomPanel.Size = new Size(760, 108);
        bottomPanel.TabIndex = 2;
        // 
        // noteLabel
        // 
        noteLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        noteLabel.ForeColor = Color.DimGray;
        noteLabel.Location = new Point(12, 4);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(550, 38);
        noteLabel.TabIndex = 0;
        noteLabel.Text = "Double-click a section (or Edit…) to change its name, material, shape and dimensions. Add… opens a new one.";
        // 
        // kindLabel
        // 
        kindLabel.AutoSize = true;
        kindLabel.Location = new Point(12, 13);
        kindLabel.Name = "kindLabel";
        kindLabel.Size = new Size(77, 15);
        kindLabel.TabIndex = 4;
        kindLabel.Text = "Element Type";
        // 
        // kindCombo
        // 
        kindCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        kindCombo.Items.AddRange(new object[] { "Frame", "Truss", "Unchanged" });
        kindCombo.Location = new Point(100, 9);
        kindCombo.Name = "kindCombo";
        kindCombo.Size = new Size(130, 23);
        kindCombo.TabIndex = 5;
        // 
        // roleLabel
        // 
        roleLabel.AutoSize = true;
        roleLabel.Location = new Point(250, 13);
        roleLabel.Name = "roleLabel";
        roleLabel.Size = new Size(70, 15);
        roleLabel.TabIndex = 6;
        roleLabel.Text = "Design Role";
        // 
        // roleCombo
        // 
        roleCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        roleCombo.Items.AddRange(new object[] { "Auto", "Beam", "Column", "Brace", "Unchanged" });
        roleCombo.Location = new Point(330, 9);
        roleCombo.Name = "roleCombo";
        roleCombo.Size = new Size(130, 23);
        roleCombo.TabIndex = 7;
        // 
        // assignButton
        // 
        assignButton.Location = new Point(12, 42);
        assignButton.Name = "assignButton";
        assignButton.Size = new Size(140, 27);
        assignButton.TabIndex = 8;
        assignButton.Text = "Assign to Selected";
        assignButton.UseVisualStyleBackColor = true;
        assignButton.Click += AssignButton_Click;
        // 
        // statusLabel
        // 
        statusLabel.AutoEllipsis = true;
        statusLabel.ForeColor = Color.DimGray;
        statusLabel.Location = new Point(162, 47);
        statusLabel.Name = "statusLabel";
        statusLabel.Size = new Size(586, 20);
        statusLabel.TabIndex = 9;
        // 
        // assignCheck
        // 
        assignCheck.AutoSize = true;
        assignCheck.Checked = true;
        assignCheck.CheckState = CheckState.Checked;
        assignCheck.Location = new Point(12, 79);
        assignCheck.Name = "assignCheck";
        assignCheck.Size = new Size(420, 19);
        assignCheck.TabIndex = 3;
        assignCheck.Text = "Assign on OK";
        assignCheck.UseVisualStyleBackColor = true;
        // 
        // okButton
        // 
        okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        okButton.Location = new Point(580, 75);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.TabIndex = 1;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(668, 75);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.TabIndex = 2;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += CancelButton_Click;
        // 
        // SectionEditor
        // 
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(760, 584);
        Controls.Add(rightPanel);
        Controls.Add(leftPanel);
        Controls.Add(bottomPanel);
        MinimizeBox = false;
        MinimumSize = new Size(780, 560);
        Name = "SectionEditor";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Sections";
        leftPanel.ResumeLayout(false);
        leftPanel.PerformLayout();
        listButtons.ResumeLayout(false);
        rightPanel.ResumeLayout(false);
        bottomPanel.ResumeLayout(false);
        ResumeLayout(false);
    }
}
