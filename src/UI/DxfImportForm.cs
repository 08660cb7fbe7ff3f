/*
 * Collects the DXF import settings in a modal dialog and returns them as one array of doubles,
 * with list choices as indices and check boxes as 1 or 0. Ask fills the lists and defaults.
 * OkButton_Click parses the two lengths into private fields, and Ask copies them into the result
 * only after OK.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>How a DXF file becomes a model: the length unit it was drawn in, which plane it
/// is read as, how nearby ends become one node, and whether layers become groups, faces areas
/// and points nodes.</summary>
public class DxfImportForm : Form
{
    /// <summary>
    /// Written by OkButton_Click only after both reads succeed, and read by Ask once the dialog has
    /// closed.
    /// </summary>
    private double _merge, _thickness;

    private Label unitLabel;
    private ComboBox unitCombo;
    private Label viewLabel;
    private ComboBox viewCombo;
    private Label mergeLabel;
    private TextBox mergeBox;
    private Label mergeUnit;
    private CheckBox layersCheck;
    private CheckBox facesCheck;
    private Label thickLabel;
    private TextBox thickBox;
    private Label thickUnit;
    private CheckBox pointsCheck;
    private Label noteLabel;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;
    private System.ComponentModel.IContainer components = null;

    public DxfImportForm()
    {
        InitializeComponent();
        // Enables the thickness row only while faces become areas. Ask later sets Checked to true,
        // which raises this handler, so the row starts in step with the box.
        facesCheck.CheckedChanged += (o, e) =>
            thickLabel.Enabled = thickBox.Enabled = thickUnit.Enabled = facesCheck.Checked;
    }

    /// <summary>Asks how to import a DXF file. Returns {unit, view, merge, layers, faces,
    /// thickness, points}, or null when cancelled.</summary>
    public static double[] Ask(IWin32Window owner, string note, string[] units, int unit)
    {
        using (var f = new DxfImportForm())
        {
            f.noteLabel.Text = note;
            FormHelp.Attach(f, f.noteLabel, false);
            f.unitCombo.Items.AddRange(units);
            f.unitCombo.SelectedIndex = Math.Max(0, Math.Min(units.Length - 1, unit));
            f.viewCombo.Items.AddRange(new object[]
            {
                "3D / Plan", "Front Elevation", "Side Elevation"
            });
            f.viewCombo.SelectedIndex = 0;
            var sym = DisplayUnits.Sym(UnitKind.Length);
            f.mergeBox.Text = DialogText.Num(0.001, UnitKind.Length);
            f.mergeUnit.Text = sym;
            f.thickBox.Text = DialogText.Num(0.2, UnitKind.Length);
            f.thickUnit.Text = sym;
            f.layersCheck.Checked = true;
            f.facesCheck.Checked = true;
            f.pointsCheck.Checked = false;
            f.Tip(f.unitLabel, f.unitCombo, "The length unit the drawing was made in.");
            f.Tip(f.viewLabel, f.viewCombo, "3D / Plan: X, Y, Z as drawn. Front " +
                "Elevation: drawing Y becomes the height Z, in the XZ plane. Side " +
                "Elevation: drawing X becomes Y, drawing Y becomes Z.");
            f.Tip(f.mergeLabel, f.mergeBox, "End points closer than this share one node.");
            f.tips.SetToolTip(f.layersCheck, "Each layer name becomes a member / area group.");
            f.tips.SetToolTip(f.facesCheck, "3DFACEs and closed plane polylines become shell areas.");
            f.Tip(f.thickLabel, f.thickBox, "Thickness of those shell areas.");
            f.tips.SetToolTip(f.pointsCheck, "Each POINT becomes a node.");
            if (f.ShowDialog(owner) != DialogResult.OK) return null;
            // Index layout is 0 unit, 1 view (0 plan, 1 front, 2 side), 2 merge, 3 layers, 4
            // faces, 5 thickness and 6 points. For example, {2, 1, 0.001, 1, 1, 0.2, 0} is unit 2
            // read as a front elevation.
            return new[]
            {
                f.unitCombo.SelectedIndex, f.viewCombo.SelectedIndex, f._merge,
                f.layersCheck.Checked ? 1 : 0, f.facesCheck.Checked ? 1 : 0,
                f._thickness, f.pointsCheck.Checked ? 1 : 0
            };
        }
    }

    /// <summary>Same wording on the two rows (label and field) of a setting.</summary>
    private void Tip(Control a, Control b, string text)
    {
        tips.SetToolTip(a, text);
        tips.SetToolTip(b, text);
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // If the merge read fails, the method returns without setting DialogResult, so the dialog
        // stays open. The bounds passed are 0 and positive infinity.
        if (!DialogText.Read(this, mergeBox, UnitKind.Length, 0, double.PositiveInfinity,
            out var merge)) return;
        // Thickness is read only when faces are imported. Otherwise the 0.2 default is returned
        // and the disabled box's text is ignored.
        var thickness = 0.2;
        if (facesCheck.Checked && !DialogText.Read(this, thickBox, UnitKind.Length, 0,
            double.PositiveInfinity, out thickness)) return;
        // Both fields are assigned only after every needed read passes, so a half-valid entry
        // never reaches Ask.
        _merge = merge;
        _thickness = thickness;
        DialogResult = DialogResult.OK;
    }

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
        components = new System.ComponentModel.Container();
        unitLabel = new Label();
        unitCombo = new ComboBox();
        viewLabel = new Label();
        viewCombo = new ComboBox();
        mergeLabel = new Label();
        mergeBox = new TextBox();
        mergeUnit = new Label();
        layersCheck = new CheckBox();
        facesCheck = new CheckBox();
        thickLabel = new Label();
        thickBox = new TextBox();
        thickUnit = new Label();
        pointsCheck = new CheckBox();
        noteLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        SuspendLayout();
        // unitLabel
        unitLabel.AutoSize = true;
        unitLabel.Location = new Point(12, 15);
        unitLabel.Name = "unitLabel";
        unitLabel.Size = new Size(50, 15);
        unitLabel.Text = "Unit";
        // unitCombo
        unitCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        unitCombo.Location = new Point(110, 12);
        unitCombo.Name = "unitCombo";
        unitCombo.Size = new Size(178, 23);
        // viewLabel
        viewLabel.AutoSize = true;
        viewLabel.Location = new Point(12, 47);
        viewLabel.Name = "viewLabel";
        viewLabel.Size = new Size(50, 15);
        viewLabel.Text = "View";
        // viewCombo
        viewCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        viewCombo.Location = new Point(110, 44);
        viewCombo.Name = "viewCombo";
        viewCombo.Size = new Size(178, 23);
        // mergeLabel
        mergeLabel.AutoSize = true;
        mergeLabel.Location = new Point(12, 79);
        mergeLabel.Name = "mergeLabel";
        mergeLabel.Size = new Size(95, 15);
        mergeLabel.Text = "Merge Distance";
        // mergeBox
        mergeBox.Location = new Point(110, 76);
        mergeBox.Name = "mergeBox";
        mergeBox.Size = new Size(100, 23);
        mergeBox.TextAlign = HorizontalAlignment.Center;
        // mergeUnit
        mergeUnit.AutoSize = true;
        mergeUnit.Location = new Point(216, 79);
        mergeUnit.Name = "mergeUnit";
        mergeUnit.Size = new Size(40, 15);
        mergeUnit.Text = "m";
        // layersCheck
        layersCheck.AutoSize = true;
        layersCheck.Location = new Point(14, 110);
        layersCheck.Name = "layersCheck";
        layersCheck.Size = new Size(136, 19);
        layersCheck.Text = "Layers as Groups";
        layersCheck.UseVisualStyleBackColor = true;
        // facesCheck
        facesCheck.AutoSize = true;
        facesCheck.Location = new Point(14, 136);
        facesCheck.Name = "facesCheck";
        facesCheck.Size = new Size(122, 19);
        facesCheck.Text = "Faces as Areas";
        facesCheck.UseVisualStyleBackColor = true;
        // thickLabel
        thickLabel.AutoSize = true;
        thickLabel.Location = new Point(32, 165);
        thickLabel.Name = "thickLabel";
        thickLabel.Size = new Size(70, 15);
        thickLabel.Text = "Thickness";
        // thickBox
        thickBox.Location = new Point(110, 162);
        thickBox.Name = "thickBox";
        thickBox.Size = new Size(100, 23);
        thickBox.TextAlign = HorizontalAlignment.Center;
        // thickUnit
        thickUnit.AutoSize = true;
        thickUnit.Location = new Point(216, 165);
        thickUnit.Name = "thickUnit";
        thickUnit.Size = new Size(40, 15);
        thickUnit.Text = "m";
        // pointsCheck
        pointsCheck.AutoSize = true;
        pointsCheck.Location = new Point(14, 194);
        pointsCheck.Name = "pointsCheck";
        pointsCheck.Size = new Size(129, 19);
        pointsCheck.Text = "Points as Nodes";
        pointsCheck.UseVisualStyleBackColor = true;
        // noteLabel
        noteLabel.Location = new Point(12, 214);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;
        // okButton
        okButton.Location = new Point(116, 228);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // cancelButton
        cancelButton.Location = new Point(208, 228);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        // tips
        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;
        // DxfImportForm
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(300, 267);
        Controls.Add(unitLabel);
        Controls.Add(unitCombo);
        Controls.Add(viewLabel);
        Controls.Add(viewCombo);
        Controls.Add(mergeLabel);
        Controls.Add(mergeBox);
        Controls.Add(mergeUnit);
        Controls.Add(layersCheck);
        Controls.Add(facesCheck);
        Controls.Add(thickLabel);
        Controls.Add(thickBox);
        Controls.Add(thickUnit);
        Controls.Add(pointsCheck);
        Controls.Add(noteLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "DxfImportForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Import DXF";
        ResumeLayout(false);
        PerformLayout();
    }
}
