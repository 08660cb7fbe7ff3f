/*
 * Keeps a list of member groups in step with the model and the current selection, and sends every
 * edit through Do so the owning window can wrap it. The owner calls Setup first with the model and
 * selection, then SetSelection whenever the selection changes; until Setup runs, _model is null.
 * Each edit or auto-grouping rewrites the members' Group strings, after which Fill rebuilds the
 * list, reselects a group by name and refreshes the buttons and the highlighting. Names are
 * matched ignoring case through SameName and ExistingGroup, so a typed name takes on an existing
 * group's spelling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Lists the members' groups, moves members between them and assigns a group to the
/// current selection. Edits go through the main window and the
/// window stays open to keep working after each change. Group names are compared ignoring
/// case; assigning an existing group's name (in another case) reuses that group.
/// </summary>
public class GroupsForm : Form
{
    /// <summary>
    /// Null until Setup runs; the many `_model!` uses below rely on Setup having been called first.
    /// </summary>
    private DrawingModel? _model;
    /// <summary>
    /// A private copy of the selection, replaced on each SetSelectionText call; Fill uses it to
    /// count "k selected" and the assign and remove buttons act on it.
    /// </summary>
    private List<Member> _selected = new();

    private readonly ComboBox autoBy = new();
    private readonly Button autoButton = new();

    /// <summary>
    /// Set by Do after any edit and never reset here, so it reports whether anything was edited
    /// while the window was open.
    /// </summary>
    public bool Changed { get; private set; }

    /// <summary>Runs a list edit through the main window; assigned by it.</summary>
    public Action<Action>? Change { get; set; }

    /// <summary>Selects the given members in the model; assigned by the main window.</summary>
    public Action<List<Member>>? SelectInView { get; set; }

    /// <summary>Tints the given members in the model; assigned by the main window.</summary>
    public Action<List<Member>>? HighlightInView { get; set; }

    /// <summary>
    /// With no group selected it passes an empty list rather than skipping the call.
    /// </summary>
    private void HighlightCurrent()
    {
        if (HighlightInView is null || _model is null) return;
        string? name = Current;
        HighlightInView(name is null ? new List<Member>() : MemberGroups.Members(_model, name));
    }

    public GroupsForm()
    {
        InitializeComponent();
        FormHelp.Attach(this, noteLabel, false);
        closeButton.Click += (s, e) => Close();
        var autoLabel = new Label
        {
            Text = "Auto group by:",
            AutoSize = true,
            Margin = new Padding(3, 14, 3, 0)
        };
        autoBy.DropDownStyle = ComboBoxStyle.DropDownList;
        // Width and size are copied from selectButton, which InitializeComponent has already
        // sized, so the added controls line up with the designer buttons in the panel.
        autoBy.Width = selectButton.Width;
        autoBy.Items.AddRange(new object[] { "Section", "Material", "Role", "Type", "Length", "Radius" });
        autoBy.SelectedIndex = 0;
        autoButton.Text = "Auto Group";
        autoButton.Size = selectButton.Size;
        autoButton.Click += AutoButton_Click;
        // Added after the designer controls, so the top-down panel places them below the member
        // buttons.
        rightPanel.Controls.Add(autoLabel);
        rightPanel.Controls.Add(autoBy);
        rightPanel.Controls.Add(autoButton);
        // room for the auto group controls below the member buttons
        ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height + 96);
        new ToolTip().SetToolTip(autoButton, "Puts the selected members (all members when none is selected) into groups by the property chosen above: one group per section, material, role, type (frame / truss / curve), length or radius.");
    }

    /// <summary>
    /// Builds the group name for one member under the chosen criterion, or null for an unknown one.
    /// A missing section, or a missing section or material, gives "none". The arc test sits inside
    /// the curve test, so arcs read "Arc", other curves "Curve", and straight members use their
    /// element kind. Members with the same formatted length share a group because the "0.##" format
    /// rounds to two decimals. Non-arcs and arcs with an infinite or NaN radius all share "R =
    /// straight".
    /// </summary>
    private string? AutoName(Member m, string by) => by switch
    {
        "Section" => "Section " + (_model!.GetSection(m.SectionId)?.Name ?? "none"),
        "Material" => "Material " + ((_model!.GetSection(m.SectionId) is { } section ? _model.GetMaterial(section.MaterialId) : null)?.Name ?? "none"),
        "Role" => "Role " + m.DesignRole.ToString(),
        // curves first
        "Type" => "Type " + (m is CurveMember ? m is ArcElement ? "Arc" : "Curve" : ElementKindText.Of(m.Kind)),
        "Length" => "L = " + DisplayUnits.Text(m.Length, UnitKind.Length, "0.##"),
        "Radius" => m is ArcElement a && !double.IsInfinity(a.Radius) && !double.IsNaN(a.Radius)
            ? "R = " + DisplayUnits.Text(a.Radius, UnitKind.Length, "0.##") : "R = straight",
        _ => null
    };

    /// <summary>
    /// Works out every member's target group first and only writes after the user confirms, so
    /// Cancel leaves the model untouched.
    /// </summary>
    private void AutoButton_Click(object? sender, EventArgs e)
    {
        if (_model is null) return;
        string by = (autoBy.SelectedItem as string) ?? "Section";
        // An empty selection means the whole model.
        List<Member> members = _selected.Count > 0 ? new List<Member>(_selected) : _model.Members();
        if (members.Count == 0)
        {
            MessageBox.Show(this, "The model has no members.", Text, MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }
        var to = new Dictionary<Member, string>();
        // Compares names ignoring case, so its count in the prompt matches the groups that will
        // exist.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int moved = 0;
        foreach (Member m in members)
        {
            // An unknown criterion turns into an empty name.
            string name = AutoName(m, by) ?? "";
            string? existing = ExistingGroup(name);
            // Adopts an existing group's casing, e.g. "section ipe200" becomes "Section IPE200"
            // when that group exists.
            if (existing is not null) name = existing;
            to[m] = name;
            names.Add(name);
            // Counts only members that are in a named group other than their target; members in no
            // group, or already in the target (ignoring case), are not counted.
            if (!string.IsNullOrWhiteSpace(m.Group) && !SameName(m.Group, name)) moved++;
        }
        string scope = _selected.Count > 0 ? $"the {members.Count} selected member(s)" : $"all {members.Count} members";
        if (MessageBox.Show(this, $"Put {scope} into {names.Count} group(s) by {by.ToLowerInvariant()}?" +
                (moved > 0 ? $"\n\n{moved} of them are in another group now and move to the new one." : ""), Text,
            MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
        Do(() =>
        {
            foreach (KeyValuePair<Member, string> kv in to) kv.Key.Group = kv.Value;
        });
        string? keep = null;
        // Keeps whichever name the set gives first, so the list shows one of the new groups
        // afterwards.
        foreach (string n in names) { keep = n; break; }
        Fill(keep);
    }

    public void Setup(DrawingModel model, IEnumerable<Member> selected)
    {
        _model = model;
        SetSelectionText(selected);
        Fill(null);
        // Offers a free name such as "Group 1" when the model has no groups yet and the box is
        // empty.
        if (groupList.Items.Count == 0 && nameBox.Text.Trim().Length == 0) nameBox.Text = NewName();
    }

    /// <summary>The selection changed while the window is open: update the label and buttons without losing the name text.</summary>
    private void SetSelectionText(IEnumerable<Member> selected)
    {
        _selected = new List<Member>(selected);
        selectionLabel.Text = _selected.Count == 0
            ? "No members selected: select members in the Model (the window stays open)."
            : $"{_selected.Count} member(s) selected – name a group, then Put selected members in it.";
    }

    public void SetSelection(IEnumerable<Member> selected)
    {
        if (_model is null || IsDisposed) return;
        // Fill changes the list selection, and the SelectedIndexChanged handler copies the group
        // name into the box, so the typed text is saved here and put back afterwards.
        var name = nameBox.Text;
        SetSelectionText(selected);
        Fill(Current);
        nameBox.Text = name;
        UpdateButtons();
    }

    /// <summary>
    /// Lets the main window run the edit when it provides Change; otherwise the edit runs directly.
    /// Either way Changed is set.
    /// </summary>
    private void Do(Action a)
    {
        if (Change is not null) Change(a); else a();
        Changed = true;
    }

    /// <summary>
    /// Null when the list is empty or nothing in it is selected.
    /// </summary>
    private string? Current => (groupList.SelectedItem as GroupItem)?.Name;

    private static bool SameName(string? a, string? b) =>
        string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The name of a group identical to <paramref name="name"/> when ignoring case; otherwise null.</summary>
    private string? ExistingGroup(string name)
    {
        // Returns the model's own spelling, e.g. "beams" finds "Beams".
        foreach (string n in MemberGroups.Names(_model!)) if (SameName(n, name)) return n;
        return null;
    }

    /// <summary>"Group 1" and up: the first not used yet.</summary>
    private string NewName()
    {
        // With "Group 1" and "Group 2" taken (in any case), it returns "Group 3".
        for (int i = 1; ; i++)
        {
            string name = "Group " + i;
            if (ExistingGroup(name) is null) return name;
        }
    }

    /// <summary>
    /// Fills the list and selects <paramref name="keep"/> (by name), else the first group.
    /// </summary>
    private void Fill(string? keep)
    {
        groupList.BeginUpdate();
        groupList.Items.Clear();
        foreach (string n in MemberGroups.Names(_model!))
        {
            List<Member> ms = MemberGroups.Members(_model!, n);
            int sel = 0;
            // Counts how many of the group's members are in the current selection, for the "k
            // selected" part of the entry.
            foreach (Member m in ms) if (_selected.Contains(m)) sel++;
            groupList.Items.Add(new GroupItem(n, ms.Count, sel));
        }
        groupList.EndUpdate();
        // Finds keep ignoring case, falls back to the first entry, and sets -1 when the list is
        // empty so no group is current.
        int pick = -1;
        if (keep is not null)
            for (int i = 0; i < groupList.Items.Count; i++)
                if (SameName(((GroupItem)groupList.Items[i]).Name, keep)) { pick = i; break; }
        if (pick < 0 && groupList.Items.Count > 0) pick = 0;
        groupList.SelectedIndex = pick;
        // Called explicitly because setting SelectedIndex may not raise the change event.
        UpdateButtons();
        HighlightCurrent();
    }

    private void UpdateButtons()
    {
        bool hasGroup = Current is not null;
        bool hasSel = _selected.Count > 0;
        assignButton.Enabled = hasSel;
        removeButton.Enabled = hasSel && hasGroup;
        // Renaming is allowed only to a non-blank name that differs from the current one by more
        // than case; with "Beams" current, typing "beams" keeps the button disabled.
        renameButton.Enabled = hasGroup && nameBox.Text.Trim().Length > 0 && !string.Equals(nameBox.Text.Trim(), Current, StringComparison.OrdinalIgnoreCase);
        deleteButton.Enabled = hasGroup;
        selectButton.Enabled = hasGroup;
    }

    private void GroupList_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // browsing the list shows what the assign buttons would act on
        if (Current is not null) nameBox.Text = Current;
        // Runs after the name box is filled so that the rename button sees the new text.
        UpdateButtons();
        HighlightCurrent();
    }

    private void NameBox_TextChanged(object? sender, EventArgs e) => UpdateButtons();

    private void AssignButton_Click(object? sender, EventArgs e)
    {
        string name = nameBox.Text.Trim();
        // The button is also disabled without a selection; a blank name is replaced by the next
        // free "Group n" and shown in the box.
        if (_selected.Count == 0) return;
        if (name.Length == 0)
        {
            name = NewName();
            nameBox.Text = name;
        }
        // reuse an existing group's name up to case
        if (ExistingGroup(name) is string existing) name = existing;
        Do(() =>
        {
            foreach (Member m in _selected) m.Group = name;
        });
        // Fill selects the group that was just assigned.
        Fill(name);
    }

    private void RemoveButton_Click(object? sender, EventArgs e)
    {
        string? name = Current;
        if (name is null) return;
        Do(() =>
        {
            // Clears the group only on selected members that belong to the current group; selected
            // members of other groups keep theirs.
            foreach (Member m in _selected) if (SameName(m.Group, name)) m.Group = "";
        });
        Fill(name);
    }

    private void RenameButton_Click(object? sender, EventArgs e)
    {
        string? old = Current;
        if (old is null) return;
        string name = nameBox.Text.Trim();
        if (name.Length == 0) return;
        // Because UpdateButtons rules out a name that differs only in case, a match here means
        // another group, and going ahead merges into it.
        if (ExistingGroup(name) is not null &&
            MessageBox.Show(this, $"A group \"{name}\" exists already. Merge \"{old}\" into it?", Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        Do(() => MemberGroups.Rename(_model!, old, name));
        Fill(name);
    }

    private void DeleteButton_Click(object? sender, EventArgs e)
    {
        string? name = Current;
        if (name is null) return;
        // Deleting renames the group to an empty name, which is the same empty Group value that
        // taking members out leaves, so the members themselves stay in the model.
        Do(() => MemberGroups.Rename(_model!, name, ""));
        // Passes no name, so Fill selects the first remaining group.
        Fill(null);
    }

    private void SelectButton_Click(object? sender, EventArgs e)
    {
        string? name = Current;
        if (name is null) return;
        // Passes the members from the model, not the dialog's current selection.
        SelectInView?.Invoke(MemberGroups.Members(_model!, name));
    }

    /// <summary>Double-click selects the members of the group.</summary>
    private void GroupList_DoubleClick(object? sender, EventArgs e) => SelectButton_Click(sender, e);

    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Designer

    private System.ComponentModel.IContainer? components = null;

    /// <summary>Shows "name (n members, k selected)" in the list.</summary>
    private sealed class GroupItem
    {
        public string Name { get; private set; }
        public int Count { get; private set; }
        public int Selected { get; private set; }
        public GroupItem(string name, int count, int selected) { Name = name; Count = count; Selected = selected; }
        /// <summary>
        /// Name "Beams", Count 1, Selected 0 gives "Beams   (1 member)"; Count 3, Selected 2 gives
        /// "Beams   (3 members, 2 selected)".
        /// </summary>
        public override string ToString() =>
            $"{Name}   ({Count} member{(Count == 1 ? "" : "s")}{(Selected > 0 ? $", {Selected} selected" : "")})";
    }

    private Label noteLabel = new Label();
    private ListBox groupList = new();
    private FlowLayoutPanel rightPanel = new();
    private Label nameLabel = new();
    private TextBox nameBox = new();
    private Button assignButton = new();
    private Button removeButton = new();
    private Button renameButton = new();
    private Button deleteButton = new();
    private Button selectButton = new();
    private Label selectionLabel = new Label();
    private FlowLayoutPanel buttonPanel = new(); private Button closeButton = new();

    /// <summary>
    /// Creates and lays out the controls. The docked controls are added with groupList first, and
    /// WinForms docks controls added later first, so the right panel, note, selection label and
    /// button row take their edges and groupList fills the space that remains.
    /// </summary>
    private void InitializeComponent()
    {
        noteLabel = new System.Windows.Forms.Label();
        groupList = new System.Windows.Forms.ListBox();
        rightPanel = new System.Windows.Forms.FlowLayoutPanel();
        nameLabel = new System.Windows.Forms.Label();
        nameBox = new System.Windows.Forms.TextBox();
        assignButton = new System.Windows.Forms.Button();
        removeButton = new System.Windows.Forms.Button();
        renameButton = new System.Windows.Forms.Button();
        deleteButton = new System.Windows.Forms.Button();
        selectButton = new System.Windows.Forms.Button();
        selectionLabel = new System.Windows.Forms.Label();
        buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
        closeButton = new System.Windows.Forms.Button();
        rightPanel.SuspendLayout();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        //
        // noteLabel
        //
        noteLabel.Dock = System.Windows.Forms.DockStyle.Top;
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new System.Drawing.Size(520, 36);
        noteLabel.Text = "Members in a group can be selected together (then the property panel and Design parameters edit all of them) and get one section in Design → Auto-size.";
        //
        // groupList
        //
        groupList.Dock = System.Windows.Forms.DockStyle.Fill;
        groupList.IntegralHeight = false;
        groupList.Name = "groupList";
        groupList.Size = new System.Drawing.Size(330, 230);
        groupList.TabIndex = 0;
        groupList.SelectedIndexChanged += GroupList_SelectedIndexChanged;
        groupList.DoubleClick += GroupList_DoubleClick;
        //
        // rightPanel
        //
        rightPanel.Controls.Add(nameLabel);
        rightPanel.Controls.Add(nameBox);
        rightPanel.Controls.Add(assignButton);
        rightPanel.Controls.Add(removeButton);
        rightPanel.Controls.Add(renameButton);
        rightPanel.Controls.Add(deleteButton);
        rightPanel.Controls.Add(selectButton);
        rightPanel.Dock = System.Windows.Forms.DockStyle.Right;
        rightPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
        rightPanel.Name = "rightPanel";
        rightPanel.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
        rightPanel.Size = new System.Drawing.Size(200, 230);
        rightPanel.TabIndex = 1;
        rightPanel.WrapContents = false;
        //
        // nameLabel
        //
        nameLabel.AutoSize = true;
        nameLabel.Name = "nameLabel";
        nameLabel.Text = "Group name:";
        //
        // nameBox
        //
        nameBox.Name = "nameBox";
        nameBox.Size = new System.Drawing.Size(186, 23);
        nameBox.TabIndex = 0;
        nameBox.TextChanged += NameBox_TextChanged;
        //
        // assignButton
        //
        assignButton.Name = "assignButton";
        assignButton.Size = new System.Drawing.Size(186, 27);
        assignButton.TabIndex = 1;
        assignButton.Text = "Put selected members in it";
        assignButton.UseVisualStyleBackColor = true;
        assignButton.Click += AssignButton_Click;
        //
        // removeButton
        //
        removeButton.Name = "removeButton";
        removeButton.Size = new System.Drawing.Size(186, 27);
        removeButton.TabIndex = 2;
        removeButton.Text = "Take selected members out";
        removeButton.UseVisualStyleBackColor = true;
        removeButton.Click += RemoveButton_Click;
        //
        // renameButton
        //
        renameButton.Name = "renameButton";
        renameButton.Size = new System.Drawing.Size(186, 27);
        renameButton.TabIndex = 3;
        renameButton.Text = "Rename to the name above";
        renameButton.UseVisualStyleBackColor = true;
        renameButton.Click += RenameButton_Click;
        //
        // deleteButton
        //
        deleteButton.Name = "deleteButton";
        deleteButton.Size = new System.Drawing.Size(186, 27);
        deleteButton.TabIndex = 4;
        deleteButton.Text = "Delete group (keeps members)";
        deleteButton.UseVisualStyleBackColor = true;
        deleteButton.Click += DeleteButton_Click;
        //
        // selectButton
        //
        selectButton.Name = "selectButton";
        selectButton.Size = new System.Drawing.Size(186, 27);
        selectButton.TabIndex = 5;
        selectButton.Text = "Select its members";
        selectButton.UseVisualStyleBackColor = true;
        selectButton.Click += SelectButton_Click;
        //
        // selectionLabel
        //
        selectionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
        selectionLabel.Name = "selectionLabel";
        selectionLabel.Size = new System.Drawing.Size(520, 24);
        selectionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        //
        // buttonPanel
        //
        buttonPanel.Controls.Add(closeButton);
        buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        buttonPanel.Name = "buttonPanel";
        buttonPanel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
        buttonPanel.Size = new System.Drawing.Size(520, 40);
        buttonPanel.TabIndex = 2;
        closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        closeButton.Name = "closeButton";
        closeButton.Size = new System.Drawing.Size(80, 27);
        closeButton.Text = "Close";
        closeButton.UseVisualStyleBackColor = true;
        //
        // GroupsForm
        //
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = closeButton;
        ClientSize = new System.Drawing.Size(560, 360);
        Controls.Add(groupList);
        Controls.Add(rightPanel);
        Controls.Add(noteLabel);
        Controls.Add(selectionLabel);
        Controls.Add(buttonPanel);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "GroupsForm";
        Padding = new System.Windows.Forms.Padding(10);
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Member groups";
        rightPanel.ResumeLayout(false);
        rightPanel.PerformLayout();
        buttonPanel.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
