/*
 * Shows a modal dialog that loads saved report options, lets the user pick scope, header text,
 * pictures and a two-level tree of sections, then returns and saves the choice. The constructor
 * fills the controls from the loaded options, and every later change runs UpdateState. UpdateState
 * greys out dropped items, and enables OK only when Result yields at least one section. The
 * _setting flag stops AfterCheck from cascading while code sets checkboxes, so those writes must
 * be wrapped in it.
 */
using SOLLAVIK.Frame3D.Design;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>Asks which parts the design report should contain, writes the header, and remembers the choice.</summary>
public class ReportOptionsForm : Form
{
    /// <summary>Items named by their path, as in <see cref="ReportOptions.Off"/>.</summary>
    private static readonly HashSet<string> Modifiers = new(ReportOptions.OffByDefault);

    /// <summary>
    /// True while code sets checkboxes; AfterCheck then only refreshes the state and does not
    /// cascade to parents or children.
    /// </summary>
    private bool _setting;

    // Designer
    private GroupBox grpScope = null!;
    private RadioButton rbSelection = null!;
    private RadioButton rbWhole = null!;
    private GroupBox grpHeader = null!;
    private Label lblProject = null!;
    private TextBox txtProject = null!;
    private Label lblEngineer = null!;
    private TextBox txtEngineer = null!;
    private Label lblDate = null!;
    private TextBox txtDate = null!;
    private Button btnToday = null!;
    private GroupBox grpContents = null!;
    private CheckBox chkPictures = null!;
    private TreeView tvContents = null!;
    private Button btnAll = null!;
    private Button btnNone = null!;
    private Button btnExpand = null!;
    private Button btnCollapse = null!;
    private Label lblHint = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private bool _hasSlabs = true;
    private System.ComponentModel.IContainer? components = null;

    public ReportOptionsForm() => InitializeComponent();

    private ReportOptionsForm(ReportOptions o, string? selection, bool hasSlabs) : this()
    {
        // Set before any checkbox changes, because the CheckedChanged and AfterCheck handlers call
        // UpdateState, which reads this flag.
        _hasSlabs = hasSlabs;
        txtProject.Text = o.Project;
        txtEngineer.Text = o.Engineer;
        txtDate.Text = string.IsNullOrWhiteSpace(o.Date) ? Today() : o.Date;

        chkPictures.Checked = o.Pictures;
        // Build the tree while neither AfterCheck nor the picture switch is live.
        _setting = true;
        // A node is ticked unless its path is in Off; the saved set stores only what was unticked.
        foreach (TreeNode node in AllNodes())
            node.Checked = !o.Off.Contains(node.Name);
        _setting = false;

        // The narrowing modifiers are off at first; their tooltip says so.
        foreach (TreeNode node in AllNodes())
            if (Modifiers.Contains(node.Name))
                node.ToolTipText = "Narrows the section down; off at first.";

        // The indexer looks nodes up by Name, the path key given in InitializeComponent, and
        // yields null if no chapter has it.
        TreeNode? slabs = tvContents.Nodes["slabs"];
        if (!hasSlabs && slabs is not null)
            slabs.Text += "  (none in the model)";

        if (selection is not null)
        {
            rbSelection.Text = "The selection – " + selection;
            rbSelection.Checked = true;
        }
        else
        {
            // With nothing selected the radio cannot be picked, so Ask always reports
            // selectionOnly as false.
            rbSelection.Enabled = false;
            rbSelection.Text = "The selection (nothing is selected)";
            rbWhole.Checked = true;
        }

        foreach (TreeNode p in tvContents.Nodes)
        {
            bool some = false;

            foreach (TreeNode child in p.Nodes)
                if (child.Checked == Modifiers.Contains(child.Name)) some = true;
            if (some && p.Checked) p.Expand();
        }

        // Runs once more so the OK button and the hint match the loaded options before the dialog
        // opens.
        UpdateState();
    }

    /// <summary>Shows the dialog; <c>null</c> when it is cancelled.</summary>
    public static ReportOptions? Ask(IWin32Window? owner, string? selection, bool hasSlabs, out bool selectionOnly)
    {
        // The out value must be set before the cancel path returns.
        selectionOnly = false;
        using var form = new ReportOptionsForm(ReportOptions.Load(), selection, hasSlabs);
        if (form.ShowDialog(owner) != DialogResult.OK) return null;

        ReportOptions result = form.Result();
        // Options are saved only when the user confirms.
        result.Save();
        // The form is still undisposed inside the using block, so its radio state can be read
        // here.
        selectionOnly = form.rbSelection.Checked;
        return result;
    }

    /// <summary>
    /// The invariant culture keeps the month name in English whatever the user's locale.
    /// </summary>
    private static string Today() => DateTime.Today.ToString("MMMM d, yyyy", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Yields each chapter just before its own items, going two levels deep; deeper nodes are never
    /// visited.
    /// </summary>
    private IEnumerable<TreeNode> AllNodes()
    {
        foreach (TreeNode p in tvContents.Nodes)
        {
            yield return p;
            foreach (TreeNode child in p.Nodes) yield return child;
        }
    }

    private ReportOptions Result()
    {
        var result = new ReportOptions
        {
            Project = txtProject.Text.Trim(),
            Engineer = txtEngineer.Text.Trim(),
            Date = txtDate.Text.Trim(),
            Pictures = chkPictures.Checked,
        };
        // Emptied first so that Off holds exactly the unticked nodes, whatever the new object
        // starts with.
        result.Off.Clear();
        foreach (TreeNode node in AllNodes())
            if (!node.Checked) result.Off.Add(node.Name);
        return result;
    }

    /// <summary>Greys out what the current settings drop, and says so.</summary>
    private void UpdateState()
    {
        var pictures = new HashSet<string>(ReportOptions.PictureItems);
        foreach (TreeNode node in AllNodes())
        {
            // The && parts bind before ||, so an item is dropped for either reason on its own.
            bool dropped = !chkPictures.Checked && pictures.Contains(node.Name)
                           || !_hasSlabs && (node.Name == "slabs" || node.Name.StartsWith("slabs.", StringComparison.Ordinal));
            node.ForeColor = dropped ? SystemColors.GrayText : SystemColors.WindowText;
        }

        // Builds a throwaway result just to test whether any section remains.
        ReportOptions result = Result();
        btnOk.Enabled = result.AnySection;
        lblHint.Text = result.AnySection
            ? !chkPictures.Checked
                ? "Without pictures the report is quicker to make and much smaller (grey items are left out)."
                : ""
            : "Tick at least one section.";
    }

    private void TvContents_AfterCheck(object? sender, TreeViewEventArgs e)
    {
        // Unknown marks a change made by code; only clicks and keystrokes cascade.
        if (_setting || e.Action == TreeViewAction.Unknown) { UpdateState(); return; }

        _setting = true;
        try
        {
            if (e.Node!.Parent is null)
                // A chapter: its items follow, except the narrowing ones, which are opt-in.
                foreach (TreeNode child in e.Node.Nodes)
                {
                    if (Modifiers.Contains(child.Name)) continue;
                    // Setting child checkboxes raises AfterCheck again, but _setting makes those
                    // calls only refresh.
                    child.Checked = e.Node.Checked;
                }
            else if (e.Node.Checked)
                // Picking an item picks the chapter too.
                e.Node.Parent.Checked = true;
        }
        finally { _setting = false; }

        UpdateState();
    }

    private void ChkPictures_CheckedChanged(object? sender, EventArgs e) => UpdateState();

    private void BtnAll_Click(object? sender, EventArgs e) => SetAll(true);
    private void BtnNone_Click(object? sender, EventArgs e) => SetAll(false);

    private void SetAll(bool on)
    {
        // All also turns pictures on, while None leaves the pictures checkbox as it is.
        if (on) chkPictures.Checked = true;
        _setting = true;
        // "All" keeps the narrowing modifiers off: they are opt-in, and a checkbox ticked without being asked reads as a mistake, not a choice.
        foreach (TreeNode node in AllNodes())
            node.Checked = on && !Modifiers.Contains(node.Name);
        _setting = false;
        UpdateState();
    }

    private void BtnExpand_Click(object? sender, EventArgs e) => tvContents.ExpandAll();
    private void BtnCollapse_Click(object? sender, EventArgs e) => tvContents.CollapseAll();

    private void BtnToday_Click(object? sender, EventArgs e) => txtDate.Text = Today();

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Each node's Name is its path key, which Off, Modifiers and the slab checks compare against;
    /// Text is only the visible label.
    /// </summary>
    private void InitializeComponent()
    {
        static TreeNode Node(string name, string text, params TreeNode[] children) =>
            new TreeNode(text, children) { Name = name };

        TreeNode groupsNode = Node("members.groups", "Groups: governing member of each section and material (table of all)");
        groupsNode.ToolTipText = "Members in a group: a table of every member, and the full calculation only of the member with the highest ratio of each section and material in the group.";

        TreeNode[] chapters =
        {
            Node("summary", "Summary",
                Node("summary.cards", "Status cards at the top (pass / fail, highest ratio)"),
                Node("summary.table", "Member table – governing check and ratio"),
                Node("summary.notdesigned", "Members not designed, with the reason")),
            Node("model", "Model and design ratios",
                Node("model.ratios", "Picture: members coloured by design ratio"),
                Node("model.model", "Picture: the model, supports and loads")),
            Node("loads", "Loads",
                Node("loads.cases", "Load case table"),
                Node("loads.combos", "Load combination table"),
                Node("loads.pictures", "Picture of each load case")),
            Node("forces", "Internal forces (governing combination)",
                Node("forces.mz", "Bending moment Mz"),
                Node("forces.my", "Bending moment My"),
                Node("forces.vy", "Shear force Vy"),
                Node("forces.n", "Axial force N"),
                Node("forces.t", "Torsion T"),
                Node("forces.reactions", "Support reactions"),
                Node("forces.deformed", "Deformed shape (service combination)")),
            Node("materials", "Materials and sections",
                Node("materials.materials", "Material table"),
                Node("materials.sections", "Section table")),
            Node("members", "Member checks",
                Node("members.info", "Design information (lengths, factors, …)"),
                Node("members.steps", "Calculation steps of every check"),
                Node("members.notes", "Notes"),
                Node("members.governingonly", "Governing check only (one line per member)"),
                Node("members.failonly", "Only the members that fail"),
                groupsNode),
            Node("slabs", "Slabs and walls",
                Node("slabs.picture", "Picture: ratio of each element"),
                Node("slabs.table", "Table: ratio and required reinforcement"),
                Node("slabs.rebar", "Pictures: required reinforcement (4)"),
                Node("slabs.details", "Checks of each slab and wall"),
                Node("slabs.punching", "Punching shear at columns")),
            Node("assumptions", "Assumptions and limitations",
                Node("assumptions.method", "Analysis method"),
                Node("assumptions.notional", "Notional loads per combination"),
                Node("assumptions.general", "What the demands are, what is not checked"),
                Node("assumptions.warnings", "Warnings")),
        };

        grpScope = new GroupBox();
        rbSelection = new RadioButton();
        rbWhole = new RadioButton();
        grpHeader = new GroupBox();
        lblProject = new Label();
        txtProject = new TextBox();
        lblEngineer = new Label();
        txtEngineer = new TextBox();
        lblDate = new Label();
        txtDate = new TextBox();
        btnToday = new Button();
        grpContents = new GroupBox();
        chkPictures = new CheckBox();
        tvContents = new TreeView();
        btnAll = new Button();
        btnNone = new Button();
        btnExpand = new Button();
        btnCollapse = new Button();
        lblHint = new Label();
        btnOk = new Button();
        btnCancel = new Button();
        grpScope.SuspendLayout();
        grpHeader.SuspendLayout();
        grpContents.SuspendLayout();
        SuspendLayout();

        // grpScope
        grpScope.Controls.Add(rbSelection);
        grpScope.Controls.Add(rbWhole);
        grpScope.Location = new Point(10, 8);
        grpScope.Name = "grpScope";
        grpScope.Size = new Size(460, 76);
        grpScope.TabIndex = 0;
        grpScope.Text = "Report for";

        rbSelection.AutoEllipsis = true;
        rbSelection.Location = new Point(14, 22);
        rbSelection.Name = "rbSelection";
        rbSelection.Size = new Size(436, 22);
        rbSelection.TabIndex = 0;
        rbSelection.Text = "The selection";

        rbWhole.Location = new Point(14, 46);
        rbWhole.Name = "rbWhole";
        rbWhole.Size = new Size(436, 22);
        rbWhole.TabIndex = 1;
        rbWhole.Text = "The whole model";

        // grpHeader
        grpHeader.Controls.Add(lblProject);
        grpHeader.Controls.Add(txtProject);
        grpHeader.Controls.Add(lblEngineer);
        grpHeader.Controls.Add(txtEngineer);
        grpHeader.Controls.Add(lblDate);
        grpHeader.Controls.Add(txtDate);
        grpHeader.Controls.Add(btnToday);
        grpHeader.Location = new Point(10, 90);
        grpHeader.Name = "grpHeader";
        grpHeader.Size = new Size(460, 112);
        grpHeader.TabIndex = 1;
        grpHeader.Text = "Header";

        lblProject.AutoSize = true;
        lblProject.Location = new Point(14, 25);
        lblProject.Name = "lblProject";
        lblProject.Size = new Size(60, 15);
        lblProject.TabIndex = 0;
        lblProject.Text = "Project:";

        txtProject.Location = new Point(84, 22);
        txtProject.Name = "txtProject";
        txtProject.Size = new Size(362, 23);
        txtProject.TabIndex = 1;

        lblEngineer.AutoSize = true;
        lblEngineer.Location = new Point(14, 53);
        lblEngineer.Name = "lblEngineer";
        lblEngineer.Size = new Size(60, 15);
        lblEngineer.TabIndex = 2;
        lblEngineer.Text = "Engineer:";

        txtEngineer.Location = new Point(84, 50);
        txtEngineer.Name = "txtEngineer";
        txtEngineer.Size = new Size(362, 23);
        txtEngineer.TabIndex = 3;

        lblDate.AutoSize = true;
        lblDate.Location = new Point(14, 81);
        lblDate.Name = "lblDate";
        lblDate.Size = new Size(60, 15);
        lblDate.TabIndex = 4;
        lblDate.Text = "Date:";

        txtDate.Location = new Point(84, 78);
        txtDate.Name = "txtDate";
        txtDate.Size = new Size(280, 23);
        txtDate.TabIndex = 5;

        btnToday.Location = new Point(370, 77);
        btnToday.Name = "btnToday";
        btnToday.Size = new Size(76, 25);
        btnToday.TabIndex = 6;
        btnToday.Text = "Today";
        btnToday.UseVisualStyleBackColor = true;
        btnToday.Click += BtnToday_Click;

        // grpContents
        grpContents.Controls.Add(chkPictures);
        grpContents.Controls.Add(tvContents);
        grpContents.Controls.Add(btnAll);
        grpContents.Controls.Add(btnNone);
        grpContents.Controls.Add(btnExpand);
        grpContents.Controls.Add(btnCollapse);
        grpContents.Location = new Point(10, 208);
        grpContents.Name = "grpContents";
        grpContents.Size = new Size(460, 372);
        grpContents.TabIndex = 2;
        grpContents.Text = "Contents";

        chkPictures.AutoSize = true;
        chkPictures.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        chkPictures.Location = new Point(14, 22);
        chkPictures.Name = "chkPictures";
        chkPictures.Size = new Size(340, 19);
        chkPictures.TabIndex = 0;
        chkPictures.Text = "Pictures (model, loads, diagrams, slab reinforcement)";
        chkPictures.UseVisualStyleBackColor = true;
        chkPictures.CheckedChanged += ChkPictures_CheckedChanged;

        tvContents.CheckBoxes = true;
        tvContents.HideSelection = false;
        tvContents.ShowNodeToolTips = true;
        tvContents.Location = new Point(14, 48);
        tvContents.Name = "tvContents";
        tvContents.Size = new Size(342, 312);
        tvContents.TabIndex = 1;
        tvContents.Nodes.AddRange(chapters);
        tvContents.AfterCheck += TvContents_AfterCheck;

        btnAll.Location = new Point(366, 48);
        btnAll.Name = "btnAll";
        btnAll.Size = new Size(80, 25);
        btnAll.TabIndex = 2;
        btnAll.Text = "All";
        btnAll.UseVisualStyleBackColor = true;
        btnAll.Click += BtnAll_Click;

        btnNone.Location = new Point(366, 78);
        btnNone.Name = "btnNone";
        btnNone.Size = new Size(80, 25);
        btnNone.TabIndex = 3;
        btnNone.Text = "None";
        btnNone.UseVisualStyleBackColor = true;
        btnNone.Click += BtnNone_Click;

        btnExpand.Location = new Point(366, 118);
        btnExpand.Name = "btnExpand";
        btnExpand.Size = new Size(80, 25);
        btnExpand.TabIndex = 4;
        btnExpand.Text = "Expand";
        btnExpand.UseVisualStyleBackColor = true;
        btnExpand.Click += BtnExpand_Click;

        btnCollapse.Location = new Point(366, 148);
        btnCollapse.Name = "btnCollapse";
        btnCollapse.Size = new Size(80, 25);
        btnCollapse.TabIndex = 5;
        btnCollapse.Text = "Collapse";
        btnCollapse.UseVisualStyleBackColor = true;
        btnCollapse.Click += BtnCollapse_Click;

        // lblHint
        lblHint.ForeColor = Color.DimGray;
        lblHint.Location = new Point(12, 588);
        lblHint.Name = "lblHint";
        lblHint.Size = new Size(270, 36);
        lblHint.TabIndex = 3;
        lblHint.Text = "";

        // btnOk
        btnOk.DialogResult = DialogResult.OK;
        btnOk.Location = new Point(290, 592);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 28);
        btnOk.TabIndex = 4;
        btnOk.Text = "Write report";
        btnOk.UseVisualStyleBackColor = true;

        // btnCancel
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(384, 592);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(86, 28);
        btnCancel.TabIndex = 5;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;

        // ReportOptionsForm
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(480, 632);
        Controls.Add(grpScope);
        Controls.Add(grpHeader);
        Controls.Add(grpContents);
        Controls.Add(lblHint);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ReportOptionsForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Design report – contents";
        grpScope.ResumeLayout(false);
        grpScope.PerformLayout();
        grpHeader.ResumeLayout(false);
        grpHeader.PerformLayout();
        grpContents.ResumeLayout(false);
        grpContents.PerformLayout();
        ResumeLayout(false);
    }
}
