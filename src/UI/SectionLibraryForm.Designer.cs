namespace SOLLAVIK.Frame3D.UI;

partial class SectionLibraryForm
{
    private System.ComponentModel.IContainer? components = null;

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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SectionLibraryForm));
        familyList = new ListBox();
        familyHeader = new Label();
        libraryHeader = new Label();
        libraryCombo = new ComboBox();
        leftPanel = new Panel();
        rightPanel = new Panel();
        sectionView = new ListView();
        colName = new ColumnHeader();
        colDepth = new ColumnHeader();
        colWidth = new ColumnHeader();
        colThick = new ColumnHeader();
        colMass = new ColumnHeader();
        colA = new ColumnHeader();
        colIx = new ColumnHeader();
        colIy = new ColumnHeader();
        colSx = new ColumnHeader();
        colTf = new ColumnHeader();
        colR = new ColumnHeader();
        colC = new ColumnHeader();
        colSy = new ColumnHeader();
        colJ = new ColumnHeader();
        searchPanel = new Panel();
        searchBox = new TextBox();
        searchLabel = new Label();
        noteLabel = new Label();
        bottomPanel = new FlowLayoutPanel();
        cancelButton = new Button();
        addButton = new Button();
        countLabel = new Label();
        legsCombo = new ComboBox();
        legsLabel = new Label();
        gapUnitLabel = new Label();
        gapBox = new TextBox();
        gapLabel = new Label();
        arrangementCombo = new ComboBox();
        arrangementLabel = new Label();
        materialCombo = new ComboBox();
        materialLabel = new Label();
        leftPanel.SuspendLayout();
        rightPanel.SuspendLayout();
        searchPanel.SuspendLayout();
        bottomPanel.SuspendLayout();
        SuspendLayout();
        // 
        // familyList
        // 
        familyList.Dock = DockStyle.Fill;
        familyList.IntegralHeight = false;
        familyList.ItemHeight = 15;
        familyList.Location = new Point(8, 81);
        familyList.Name = "familyList";
        familyList.Size = new Size(208, 431);
        familyList.TabIndex = 4;
        familyList.SelectedIndexChanged += FamilyList_SelectedIndexChanged;
        // 
        // familyHeader
        // 
        familyHeader.Dock = DockStyle.Top;
        familyHeader.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        familyHeader.Location = new Point(8, 53);
        familyHeader.Name = "familyHeader";
        familyHeader.Size = new Size(208, 28);
        familyHeader.TabIndex = 3;
        familyHeader.Text = "Family";
        familyHeader.TextAlign = ContentAlignment.BottomLeft;
        // 
        // libraryHeader
        // 
        libraryHeader.Dock = DockStyle.Top;
        libraryHeader.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        libraryHeader.Location = new Point(8, 8);
        libraryHeader.Name = "libraryHeader";
        libraryHeader.Size = new Size(208, 28);
        libraryHeader.TextAlign = ContentAlignment.BottomLeft;
        libraryHeader.TabIndex = 1;
        libraryHeader.Text = "Library";
        // 
        // libraryCombo
        // 
        libraryCombo.Dock = DockStyle.Top;
        libraryCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        libraryCombo.Location = new Point(8, 30);
        libraryCombo.Name = "libraryCombo";
        libraryCombo.Size = new Size(208, 23);
        libraryCombo.TabIndex = 2;
        libraryCombo.SelectedIndexChanged += LibraryCombo_SelectedIndexChanged;
        // 
        // leftPanel
        // 
        leftPanel.Controls.Add(familyList);
        leftPanel.Controls.Add(familyHeader);
        leftPanel.Controls.Add(libraryCombo);
        leftPanel.Controls.Add(libraryHeader);
        leftPanel.Controls.Add(materialCombo);
        leftPanel.Controls.Add(materialLabel);
        leftPanel.Dock = DockStyle.Left;
        leftPanel.Location = new Point(0, 0);
        leftPanel.Name = "leftPanel";
        leftPanel.Padding = new Padding(8, 8, 4, 8);
        leftPanel.Size = new Size(220, 520);
        leftPanel.TabIndex = 0;
        // 
        // rightPanel
        // 
        rightPanel.Controls.Add(sectionView);
        rightPanel.Controls.Add(searchPanel);
        rightPanel.Dock = DockStyle.Fill;
        rightPanel.Location = new Point(220, 0);
        rightPanel.Name = "rightPanel";
        rightPanel.Padding = new Padding(4, 8, 8, 4);
        rightPanel.Size = new Size(1060, 520);
        rightPanel.TabIndex = 1;
        // 
        // sectionView
        // 
        sectionView.Columns.AddRange(new ColumnHeader[] { colName, colDepth, colWidth, colThick, colTf, colR, colC, colMass, colA, colIx, colIy, colSx, colSy, colJ });
        sectionView.Dock = DockStyle.Fill;
        sectionView.FullRowSelect = true;
        sectionView.GridLines = true;
        sectionView.Location = new Point(4, 42);
        sectionView.Name = "sectionView";
        sectionView.ShowItemToolTips = true;
        sectionView.Size = new Size(1048, 474);
        sectionView.TabIndex = 1;
        sectionView.UseCompatibleStateImageBehavior = false;
        sectionView.View = System.Windows.Forms.View.Details;
        sectionView.SelectedIndexChanged += SectionView_SelectedIndexChanged;
        sectionView.DoubleClick += SectionView_DoubleClick;
        // 
        // colName
        // 
        colName.Text = "Section";
        colName.Width = 150;
        // 
        // colDepth
        // 
        colDepth.Text = "h / D [mm]";
        colDepth.TextAlign = HorizontalAlignment.Right;
        colDepth.Width = 75;
        // 
        // colWidth
        // 
        colWidth.Text = "b [mm]";
        colWidth.TextAlign = HorizontalAlignment.Right;
        // 
        // colThick
        // 
        colThick.Text = "tw / t [mm]";
        colThick.TextAlign = HorizontalAlignment.Right;
        colThick.Width = 70;
        // 
        // colMass
        // 
        colMass.Text = "kg/m";
        colMass.TextAlign = HorizontalAlignment.Right;
        // 
        // colA
        // 
        colA.Text = "A [cm²]";
        colA.TextAlign = HorizontalAlignment.Right;
        colA.Width = 65;
        // 
        // colIx
        // 
        colIx.Text = "Ix [cm⁴]";
        colIx.TextAlign = HorizontalAlignment.Right;
        colIx.Width = 80;
        // 
        // colIy
        // 
        colIy.Text = "Iy [cm⁴]";
        colIy.TextAlign = HorizontalAlignment.Right;
        colIy.Width = 75;
        // 
        // colSx
        // 
        colSx.Text = "Sx [cm³]";
        colSx.TextAlign = HorizontalAlignment.Right;
        colSx.Width = 70;
        // 
        // colTf
        // 
        colTf.Text = "tf [mm]";
        colTf.TextAlign = HorizontalAlignment.Right;
        colTf.Width = 60;
        // 
        // colR
        // 
        colR.Text = "r [mm]";
        colR.TextAlign = HorizontalAlignment.Right;
        colR.Width = 55;
        // 
        // colC
        // 
        colC.Text = "c [mm]";
        colC.TextAlign = HorizontalAlignment.Right;
        colC.Width = 55;
        // 
        // colSy
        // 
        colSy.Text = "Sy [cm³]";
        colSy.TextAlign = HorizontalAlignment.Right;
        colSy.Width = 70;
        // 
        // colJ
        // 
        colJ.Text = "J [cm⁴]";
        colJ.TextAlign = HorizontalAlignment.Right;
        colJ.Width = 70;
        // 
        // searchPanel
        // 
        searchPanel.Controls.Add(searchBox);
        searchPanel.Controls.Add(searchLabel);
        searchPanel.Dock = DockStyle.Top;
        searchPanel.Location = new Point(4, 8);
        searchPanel.Name = "searchPanel";
        searchPanel.Size = new Size(1048, 34);
        searchPanel.TabIndex = 0;
        // 
        // searchBox
        // 
        searchBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        searchBox.Location = new Point(270, 2);
        searchBox.Name = "searchBox";
        searchBox.Size = new Size(778, 23);
        searchBox.TabIndex = 0;
        searchBox.TextChanged += SearchBox_TextChanged;
        // 
        // searchLabel
        // 
        searchLabel.AutoSize = true;
        searchLabel.Location = new Point(0, 6);
        searchLabel.Name = "searchLabel";
        searchLabel.Size = new Size(228, 15);
        searchLabel.TabIndex = 1;
        searchLabel.Text = "Search (e.g. 300, HEA 2, 100x6, all families)";
        // 
        // noteLabel
        // 
        noteLabel.Dock = DockStyle.Bottom;
        noteLabel.ForeColor = SystemColors.GrayText;
        noteLabel.Location = new Point(0, 520);
        noteLabel.Name = "noteLabel";
        noteLabel.Padding = new Padding(8, 0, 8, 0);
        noteLabel.Size = new Size(1280, 34);
        noteLabel.TabIndex = 2;
        noteLabel.Text = resources.GetString("noteLabel.Text");
        // 
        // bottomPanel
        // 
        bottomPanel.Controls.Add(cancelButton);
        bottomPanel.Controls.Add(addButton);
        bottomPanel.Controls.Add(countLabel);
        bottomPanel.Controls.Add(legsCombo);
        bottomPanel.Controls.Add(legsLabel);
        bottomPanel.Controls.Add(gapUnitLabel);
        bottomPanel.Controls.Add(gapBox);
        bottomPanel.Controls.Add(gapLabel);
        bottomPanel.Controls.Add(arrangementCombo);
        bottomPanel.Controls.Add(arrangementLabel);
        bottomPanel.Dock = DockStyle.Bottom;
        bottomPanel.FlowDirection = FlowDirection.RightToLeft;
        bottomPanel.Location = new Point(0, 554);
        bottomPanel.Name = "bottomPanel";
        bottomPanel.Padding = new Padding(8, 4, 8, 4);
        bottomPanel.Size = new Size(1280, 42);
        bottomPanel.TabIndex = 2;
        bottomPanel.Paint += bottomPanel_Paint;
        // 
        // cancelButton
        // 
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(1171, 7);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(90, 28);
        cancelButton.TabIndex = 1;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // addButton
        // 
        addButton.Enabled = false;
        addButton.Location = new Point(1035, 7);
        addButton.Name = "addButton";
        addButton.Size = new Size(130, 28);
        addButton.TabIndex = 0;
        addButton.Text = "Add selected";
        addButton.UseVisualStyleBackColor = true;
        addButton.Click += AddButton_Click;
        // 
        // legsCombo
        // 
        legsCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        legsCombo.FormattingEnabled = true;
        legsCombo.Items.AddRange(new object[] { "Long legs", "Short legs" });
        legsCombo.Margin = new Padding(3, 6, 16, 0);
        legsCombo.Name = "legsCombo";
        legsCombo.Size = new Size(100, 23);
        legsCombo.TabIndex = 9;
        // 
        // legsLabel
        // 
        legsLabel.AutoSize = true;
        legsLabel.Margin = new Padding(3, 9, 0, 0);
        legsLabel.Name = "legsLabel";
        legsLabel.Size = new Size(116, 15);
        legsLabel.TabIndex = 8;
        legsLabel.Text = "Against the gusset:";
        // 
        // gapUnitLabel
        // 
        gapUnitLabel.AutoSize = true;
        gapUnitLabel.Margin = new Padding(0, 9, 16, 0);
        gapUnitLabel.Name = "gapUnitLabel";
        gapUnitLabel.Size = new Size(29, 15);
        gapUnitLabel.TabIndex = 7;
        gapUnitLabel.Text = "mm";
        // 
        // gapBox
        // 
        gapBox.Margin = new Padding(3, 6, 3, 0);
        gapBox.Name = "gapBox";
        gapBox.Size = new Size(50, 23);
        gapBox.TabIndex = 6;
        gapBox.Text = "10";
        // 
        // gapLabel
        // 
        gapLabel.AutoSize = true;
        gapLabel.Margin = new Padding(3, 9, 0, 0);
        gapLabel.Name = "gapLabel";
        gapLabel.Size = new Size(97, 15);
        gapLabel.TabIndex = 5;
        gapLabel.Text = "Gusset thickness:";
        // 
        // arrangementCombo
        // 
        arrangementCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        arrangementCombo.FormattingEnabled = true;
        arrangementCombo.Items.AddRange(new object[] { "Single", "Double, back to back", "Star (two angles)" });
        arrangementCombo.Margin = new Padding(3, 6, 16, 0);
        arrangementCombo.Name = "arrangementCombo";
        arrangementCombo.Size = new Size(170, 23);
        arrangementCombo.TabIndex = 4;
        arrangementCombo.SelectedIndexChanged += ArrangementCombo_SelectedIndexChanged;
        // 
        // arrangementLabel
        // 
        arrangementLabel.AutoSize = true;
        arrangementLabel.Margin = new Padding(3, 9, 0, 0);
        arrangementLabel.Name = "arrangementLabel";
        arrangementLabel.Size = new Size(79, 15);
        arrangementLabel.TabIndex = 3;
        arrangementLabel.Text = "Arrangement:";
        // 
        // materialCombo
        // 
        materialCombo.Dock = DockStyle.Top;
        materialCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        materialCombo.FormattingEnabled = true;
        materialCombo.Location = new Point(8, 30);
        materialCombo.Name = "materialCombo";
        materialCombo.Size = new Size(208, 23);
        materialCombo.TabIndex = 0;
        // 
        // materialLabel
        // 
        materialLabel.Dock = DockStyle.Top;
        materialLabel.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        materialLabel.Location = new Point(8, 8);
        materialLabel.Name = "materialLabel";
        materialLabel.Size = new Size(208, 22);
        materialLabel.TabIndex = 0;
        materialLabel.Text = "Steel material";
        // 
        // countLabel
        // 
        countLabel.AutoSize = true;
        countLabel.Location = new Point(1020, 13);
        countLabel.Margin = new Padding(3, 9, 12, 0);
        countLabel.Name = "countLabel";
        countLabel.Size = new Size(0, 15);
        countLabel.TabIndex = 2;
        // 
        // SectionLibraryForm
        // 
        AcceptButton = addButton;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(1280, 596);
        Controls.Add(rightPanel);
        Controls.Add(leftPanel);
        Controls.Add(noteLabel);
        Controls.Add(bottomPanel);
        Font = new Font("Segoe UI", 9F);
        MinimizeBox = false;
        MinimumSize = new Size(700, 400);
        Name = "SectionLibraryForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Section library";
        leftPanel.ResumeLayout(false);
        rightPanel.ResumeLayout(false);
        searchPanel.ResumeLayout(false);
        searchPanel.PerformLayout();
        bottomPanel.ResumeLayout(false);
        bottomPanel.PerformLayout();
        ResumeLayout(false);
    }

    private Panel leftPanel;
    private Label familyHeader;
    private Label libraryHeader;
    private ComboBox libraryCombo;
    private ListBox familyList;
    private Panel rightPanel;
    private Panel searchPanel;
    private Label searchLabel;
    private TextBox searchBox;
    private ListView sectionView;
    private ColumnHeader colName;
    private ColumnHeader colDepth;
    private ColumnHeader colWidth;
    private ColumnHeader colThick;
    private ColumnHeader colMass;
    private ColumnHeader colA;
    private ColumnHeader colIx;
    private ColumnHeader colIy;
    private ColumnHeader colSx;
    private ColumnHeader colTf;
    private ColumnHeader colR;
    private ColumnHeader colC;
    private ColumnHeader colSy;
    private ColumnHeader colJ;
    private Label noteLabel;
    private FlowLayoutPanel bottomPanel;
    private Button cancelButton;
    private Button addButton;
    private Label countLabel;
    private ComboBox legsCombo;
    private Label legsLabel;
    private Label gapUnitLabel;
    private TextBox gapBox;
    private Label gapLabel;
    private ComboBox arrangementCombo;
    private Label arrangementLabel;
    private ComboBox materialCombo;
    private Label materialLabel;
}
