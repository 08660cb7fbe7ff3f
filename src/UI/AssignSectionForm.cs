/*
 * Lists the defined section names, with combos for element kind and design role. The caller fills
 * them through Setup, shows the dialog, and after OK reads SelectedIndex, Kind and Role. The last
 * item of each combo means 'keep each member's own' and maps to null in both directions. OK and
 * double-click close the dialog only when a section is selected, so an OK result always comes with
 * SelectedIndex ≥ 0.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Picks one of the defined sections to assign it, together with an element kind and a
/// design role (or 'keep each member's own').
/// </summary>
public class AssignSectionForm : Form
{
    private Label noteLabel = null!;
    private Label sectionLabel = null!;
    private ListBox sectionList = null!;
    private TableLayoutPanel optionsPanel = null!;
    private Label kindLabel = null!;
    private ComboBox kindCombo = null!;
    private Label roleLabel = null!;
    private ComboBox roleCombo = null!;
    private FlowLayoutPanel buttonPanel = null!;
    private Button okButton = null!;
    private Button cancelButton = null!;
    private System.ComponentModel.IContainer components = null!;

    /// <summary>Builds the dialog.</summary>
    public AssignSectionForm()
    {
        InitializeComponent();
    }

    /// <summary>The index of the section that was chosen.</summary>
    public int SelectedIndex => sectionList.SelectedIndex;

    /// <summary>The chosen element kind, or null for 'keep each member's own'.</summary>
    public LineElementKind? Kind =>
        kindCombo.SelectedIndex == 0 ? LineElementKind.Frame :
        kindCombo.SelectedIndex == 1 ? LineElementKind.Truss : null;

    /// <summary>The chosen design role, or null for 'keep each member's own'.</summary>
    public MemberRole? Role =>
        roleCombo.SelectedIndex == 0 ? MemberRole.Auto :
        roleCombo.SelectedIndex == 1 ? MemberRole.Beam :
        roleCombo.SelectedIndex == 2 ? MemberRole.Column :
        roleCombo.SelectedIndex == 3 ? MemberRole.Brace : null;

    /// <summary>Sets the note, the sections to choose from, the preselected one, and the
    /// element kind and design role shown (null for 'keep each member's own').</summary>
    public void Setup(string note, IReadOnlyList<string> items, int selected, LineElementKind? kind, MemberRole? role)
    {
        noteLabel.Text = note;
        FormHelp.Attach(this, noteLabel, false);
        sectionList.Items.Clear();
        foreach (string item in items) sectionList.Items.Add(item);
        // With an empty list nothing is selected, so OK cannot close the dialog. Otherwise an
        // out-of-range preselection is clamped: selected = 7 with 3 items selects index 2, and −1
        // selects 0.
        if (items.Count > 0) sectionList.SelectedIndex = Math.Clamp(selected, 0, items.Count - 1);
        // These indices must mirror the Kind and Role getters and the item order set in
        // InitializeComponent, with the last item standing for null. Any role other than Auto,
        // Beam or Column falls to index 3, Brace.
        kindCombo.SelectedIndex = kind is null ? 2 : kind == LineElementKind.Frame ? 0 : 1;
        roleCombo.SelectedIndex = role is null ? 4 :
            role == MemberRole.Auto ? 0 : role == MemberRole.Beam ? 1 : role == MemberRole.Column ? 2 : 3;
    }

    private void SectionList_DoubleClick(object sender, EventArgs e)
    {
        if (sectionList.SelectedIndex >= 0) DialogResult = DialogResult.OK;
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        if (sectionList.SelectedIndex >= 0) DialogResult = DialogResult.OK;
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        noteLabel = new Label();
        sectionLabel = new Label();
        sectionList = new ListBox();
        optionsPanel = new TableLayoutPanel();
        kindLabel = new Label();
        kindCombo = new ComboBox();
        roleLabel = new Label();
        roleCombo = new ComboBox();
        buttonPanel = new FlowLayoutPanel();
        okButton = new Button();
        cancelButton = new Button();
        optionsPanel.SuspendLayout();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        // 
        // noteLabel
        // 
        noteLabel.Dock = DockStyle.Top;
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(400, 40);
        noteLabel.Text = "Choose the section.";
        // 
        // sectionLabel
        // 
        sectionLabel.Dock = DockStyle.Top;
        sectionLabel.Name = "sectionLabel";
        sectionLabel.Size = new Size(400, 20);
        sectionLabel.Text = "Section:";
        // 
        // sectionList
        // 
        sectionList.Dock = DockStyle.Fill;
        sectionList.IntegralHeight = false;
        sectionList.Name = "sectionList";
        sectionList.Size = new Size(400, 170);
        sectionList.TabIndex = 0;
        sectionList.DoubleClick += SectionList_DoubleClick;
        // 
        // optionsPanel
        // 
        optionsPanel.ColumnCount = 2;
        optionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110f));
        optionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        optionsPanel.Controls.Add(kindLabel, 0, 0);
        optionsPanel.Controls.Add(kindCombo, 1, 0);
        optionsPanel.Controls.Add(roleLabel, 0, 1);
        optionsPanel.Controls.Add(roleCombo, 1, 1);
        optionsPanel.Dock = DockStyle.Bottom;
        optionsPanel.Name = "optionsPanel";
        optionsPanel.Padding = new Padding(0, 8, 0, 0);
        optionsPanel.RowCount = 2;
        optionsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
        optionsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
        optionsPanel.Size = new Size(400, 70);
        optionsPanel.TabIndex = 1;
        // 
        // kindLabel
        // 
        kindLabel.Anchor = AnchorStyles.Left;
        kindLabel.AutoSize = true;
        kindLabel.Name = "kindLabel";
        kindLabel.Text = "Element kind:";
        // 
        // kindCombo
        // 
        kindCombo.Dock = DockStyle.Fill;
        kindCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        kindCombo.Items.AddRange(new object[] { "Frame (N, V, M and T)", "Truss (axial force only, pinned ends)", "Keep each member's own" });
        kindCombo.Name = "kindCombo";
        kindCombo.TabIndex = 2;
        // 
        // roleLabel
        // 
        roleLabel.Anchor = AnchorStyles.Left;
        roleLabel.AutoSize = true;
        roleLabel.Name = "roleLabel";
        roleLabel.Text = "Design role:";
        // 
        // roleCombo
        // 
        roleCombo.Dock = DockStyle.Fill;
        roleCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        roleCombo.Items.AddRange(new object[] { "Auto (column if closer to vertical)", "Beam", "Column", "Brace", "Keep each member's own" });
        roleCombo.Name = "roleCombo";
        roleCombo.TabIndex = 3;
        // 
        // buttonPanel
        // 
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.FlowDirection = FlowDirection.RightToLeft;
        buttonPanel.Name = "buttonPanel";
        buttonPanel.Padding = new Padding(0, 8, 0, 0);
        buttonPanel.Size = new Size(400, 40);
        buttonPanel.TabIndex = 4;
        // 
        // okButton
        // 
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // AssignSectionForm
        // 
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        AcceptButton = okButton;
        CancelButton = cancelButton;
        ClientSize = new Size(420, 380);
        Controls.Add(sectionList);
        Controls.Add(sectionLabel);
        Controls.Add(noteLabel);
        Controls.Add(optionsPanel);
        Controls.Add(buttonPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AssignSectionForm";
        Padding = new Padding(10);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Assign section";
        optionsPanel.ResumeLayout(false);
        optionsPanel.PerformLayout();
        buttonPanel.ResumeLayout(false);
        buttonPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
