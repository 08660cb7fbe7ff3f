using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

partial class DivideShellForm
{
    private System.ComponentModel.IContainer components = null;

    private Label xLabel;
    private NumericUpDown xBox;
    private Label yLabel;
    private NumericUpDown yBox;
    private Label noteLabel;
    private Button pickButton;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        xLabel = new Label();
        xBox = new NumericUpDown();
        yLabel = new Label();
        yBox = new NumericUpDown();
        noteLabel = new Label();
        pickButton = new Button();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        ((System.ComponentModel.ISupportInitialize)xBox).BeginInit();
        ((System.ComponentModel.ISupportInitialize)yBox).BeginInit();
        SuspendLayout();

        xLabel.AutoSize = true;
        xLabel.Location = new Point(12, 15);
        xLabel.Name = "xLabel";
        xLabel.Size = new Size(81, 15);
        xLabel.Text = "Divisions x";

        xBox.Location = new Point(100, 12);
        xBox.Maximum = new decimal(new int[] { 200, 0, 0, 0 });
        xBox.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        xBox.Name = "xBox";
        xBox.Size = new Size(80, 23);
        xBox.TextAlign = HorizontalAlignment.Right;

        yLabel.AutoSize = true;
        yLabel.Location = new Point(12, 47);
        yLabel.Name = "yLabel";
        yLabel.Size = new Size(81, 15);
        yLabel.Text = "Divisions y";

        yBox.Location = new Point(100, 44);
        yBox.Maximum = new decimal(new int[] { 200, 0, 0, 0 });
        yBox.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        yBox.Name = "yBox";
        yBox.Size = new Size(80, 23);
        yBox.TextAlign = HorizontalAlignment.Right;

        // Note below the division boxes.
        noteLabel.Location = new Point(12, 70);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;

        // Third choice: leave this dialog, cut by picked lines.
        pickButton.Location = new Point(12, 84);
        pickButton.Name = "pickButton";
        pickButton.Size = new Size(96, 27);
        pickButton.Text = "Cut by Line";
        pickButton.UseVisualStyleBackColor = true;
        pickButton.Click += PickButton_Click;

        okButton.Location = new Point(116, 84);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;

        cancelButton.Location = new Point(208, 84);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;

        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;

        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(300, 123);
        Controls.Add(xLabel);
        Controls.Add(xBox);
        Controls.Add(yLabel);
        Controls.Add(yBox);
        Controls.Add(noteLabel);
        Controls.Add(pickButton);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "DivideShellForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Divide Shell";
        ((System.ComponentModel.ISupportInitialize)xBox).EndInit();
        ((System.ComponentModel.ISupportInitialize)yBox).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
