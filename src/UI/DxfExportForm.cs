/*
 * Shows a modal dialog where the user picks one of the caller's unit names, and returns that
 * name's index, or -1 when the dialog is not accepted. Ask fills the list, clamps the starting
 * choice and reads the selection back after the dialog closes.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>Chooses the length unit an exported DXF file is written in.</summary>
public class DxfExportForm : Form
{
    private Label unitLabel;
    private ComboBox unitCombo;
    private Label noteLabel;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;
    private System.ComponentModel.IContainer components = null;

    public DxfExportForm()
    {
        InitializeComponent();
    }

    /// <summary>Asks for the unit of an exported DXF.</summary>
    public static int Ask(IWin32Window owner, string note, string[] units, int unit)
    {
        using (var f = new DxfExportForm())
        {
            f.noteLabel.Text = note;
            FormHelp.Attach(f, f.noteLabel, false);
            f.unitCombo.Items.AddRange(units);
            // Clamps the caller's index into the list, so unit 7 with three names selects index 2
            // and -1 selects 0.
            f.unitCombo.SelectedIndex = Math.Max(0, Math.Min(units.Length - 1, unit));
            f.tips.SetToolTip(f.unitCombo, "The length unit of the DXF file.");
            f.tips.SetToolTip(f.unitLabel, "The length unit of the DXF file.");
            // Cancel, Escape or closing the window all leave DialogResult other than OK, which
            // gives -1.
            return f.ShowDialog(owner) == DialogResult.OK ? f.unitCombo.SelectedIndex : -1;
        }
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // Setting DialogResult closes the modal dialog, and ShowDialog in Ask then returns OK.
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
        // noteLabel
        noteLabel.Location = new Point(12, 40);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;
        // okButton
        okButton.Location = new Point(116, 50);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // cancelButton
        cancelButton.Location = new Point(208, 50);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        // tips
        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;
        // DxfExportForm
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(300, 89);
        Controls.Add(unitLabel);
        Controls.Add(unitCombo);
        Controls.Add(noteLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "DxfExportForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Export DXF";
        ResumeLayout(false);
        PerformLayout();
    }
}
