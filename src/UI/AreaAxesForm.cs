/*
 * Lets the user choose how local x of shell areas is set: by an angle about the normal, by
 * aligning it to a global axis or a work-plane direction, or by resetting it to 0°. The
 * constructor fills the direction list and passes the three inputs, the note and the tooltip to
 * the ValuesForm helpers. It then ties whether the angle inputs are enabled to the list choice,
 * and ShowAngle refreshes this on every change and again when the values are shown.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Orientation of the local axes of shell surface elements: pick the direction x should point to.
/// </summary>
public class AreaAxesForm : ValuesForm
{
    private Label alignLabel = null!;
    private ComboBox alignCombo = null!;
    private Label angleLabel = null!;
    private TextBox angleBox = null!;
    private Label angleUnit = null!;
    private CheckBox addCheck = null!;
    private Label noteLabel = null!;
    private Button okButton = null!;
    private Button cancelButton = null!;
    private ToolTip tips = null!;
    private System.ComponentModel.IContainer components = null!;

    /// <summary>Builds the dialog.</summary>
    public AreaAxesForm()
    {
        InitializeComponent();
        Setup(noteLabel, tips);
        alignCombo.Items.AddRange(new object[] { "Angle", "Global X", "Global Y", "Global Z", "Plane u", "Plane v", "Reset (0°)" });
        Add(alignCombo);
        Add(angleBox);
        Add(addCheck);
        alignCombo.SelectedIndexChanged += (_, _) => ShowAngle();
        Tip("Adds the angle to the present one. Unticked: sets it.", addCheck);
        Tip("Turns local x of each area as nearly as possible to this direction (Plane = the work plane). Angle: use the angle below.", alignLabel, alignCombo);
        Tip("Turns local x and y about the normal (local z). 0: x is global X projected onto the area.", angleLabel, angleBox);
    }

    /// <inheritdoc />
    protected override void OnValuesShown() => ShowAngle();

    private void ShowAngle()
    {
        // Only index 0, 'Angle', uses the typed angle and the add option, so the item order in the
        // list matters. For any other choice, or with nothing selected (−1), those inputs are
        // greyed out.
        bool byAngle = alignCombo.SelectedIndex == 0;
        angleBox.Enabled = angleUnit.Enabled = addCheck.Enabled = byAngle;
        angleLabel.Enabled = byAngle;
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) { components.Dispose(); }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        alignLabel = new Label();
        alignCombo = new ComboBox();
        angleLabel = new Label();
        angleBox = new TextBox();
        angleUnit = new Label();
        addCheck = new CheckBox();
        noteLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        SuspendLayout();
        // 
        // alignLabel
        // 
        alignLabel.AutoSize = true;
        alignLabel.Location = new Point(12, 15);
        alignLabel.Name = "alignLabel";
        alignLabel.Size = new Size(60, 15);
        alignLabel.Text = "Local x";
        // 
        // alignCombo
        // 
        alignCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        alignCombo.Location = new Point(100, 12);
        alignCombo.Name = "alignCombo";
        alignCombo.Size = new Size(188, 23);
        // 
        // angleLabel
        // 
        angleLabel.AutoSize = true;
        angleLabel.Location = new Point(12, 47);
        angleLabel.Name = "angleLabel";
        angleLabel.Size = new Size(70, 15);
        angleLabel.Text = "Angle";
        // 
        // angleBox
        // 
        angleBox.Location = new Point(100, 44);
        angleBox.Name = "angleBox";
        angleBox.Size = new Size(80, 23);
        angleBox.TextAlign = HorizontalAlignment.Center;
        // 
        // angleUnit
        // 
        angleUnit.AutoSize = true;
        angleUnit.Location = new Point(186, 47);
        angleUnit.Name = "angleUnit";
        angleUnit.Size = new Size(40, 15);
        angleUnit.Text = "°";
        // 
        // addCheck
        // 
        addCheck.AutoSize = true;
        addCheck.Location = new Point(100, 78);
        addCheck.Name = "addCheck";
        addCheck.Size = new Size(122, 19);
        addCheck.Text = "Add to Present";
        addCheck.UseVisualStyleBackColor = true;
        // 
        // noteLabel
        // 
        noteLabel.Location = new Point(12, 98);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;
        // 
        // okButton
        // 
        okButton.Location = new Point(116, 110);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.Location = new Point(208, 110);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        // 
        // tips
        // 
        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;
        // 
        // AreaAxesForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(300, 149);
        Controls.Add(alignLabel);
        Controls.Add(alignCombo);
        Controls.Add(angleLabel);
        Controls.Add(angleBox);
        Controls.Add(angleUnit);
        Controls.Add(addCheck);
        Controls.Add(noteLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AreaAxesForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Area Local Axes";
        ResumeLayout(false);
        PerformLayout();
    }
}
