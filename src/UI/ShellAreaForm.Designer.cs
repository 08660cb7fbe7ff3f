using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

public partial class ShellAreaForm
{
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
        sectionLabel = new Label();
        sectionCombo = new ComboBox();
        thicknessLabel = new Label();
        thicknessBox = new TextBox();
        thicknessUnit = new Label();
        materialLabel = new Label();
        materialCombo = new ComboBox();
        noteLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        SuspendLayout();
        // 
        // sectionLabel
        // 
        sectionLabel.AutoSize = true;
        sectionLabel.Location = new Point(12, 15);
        sectionLabel.Name = "sectionLabel";
        sectionLabel.Size = new Size(60, 15);
        sectionLabel.Text = "Section";
        // 
        // sectionCombo
        // 
        sectionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        sectionCombo.Location = new Point(100, 12);
        sectionCombo.Name = "sectionCombo";
        sectionCombo.Size = new Size(322, 23);
        // 
        // thicknessLabel
        // 
        thicknessLabel.AutoSize = true;
        thicknessLabel.Location = new Point(12, 47);
        thicknessLabel.Name = "thicknessLabel";
        thicknessLabel.Size = new Size(70, 15);
        thicknessLabel.Text = "Thickness";
        // 
        // thicknessBox
        // 
        thicknessBox.Location = new Point(100, 44);
        thicknessBox.Name = "thicknessBox";
        thicknessBox.Size = new Size(100, 23);
        thicknessBox.TextAlign = HorizontalAlignment.Center;
        // 
        // thicknessUnit
        // 
        thicknessUnit.AutoSize = true;
        thicknessUnit.Location = new Point(206, 47);
        thicknessUnit.Name = "thicknessUnit";
        thicknessUnit.Size = new Size(40, 15);
        thicknessUnit.Text = "m";
        // 
        // materialLabel
        // 
        materialLabel.AutoSize = true;
        materialLabel.Location = new Point(12, 79);
        materialLabel.Name = "materialLabel";
        materialLabel.Size = new Size(60, 15);
        materialLabel.Text = "Material";
        // 
        // materialCombo
        // 
        materialCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        materialCombo.Location = new Point(100, 76);
        materialCombo.Name = "materialCombo";
        materialCombo.Size = new Size(322, 23);
        // 
        // noteLabel
        // 
        noteLabel.Location = new Point(12, 100);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;
        // 
        // okButton
        // 
        okButton.Location = new Point(250, 112);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.Location = new Point(342, 112);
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
        // ShellAreaForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(434, 151);
        Controls.Add(sectionLabel);
        Controls.Add(sectionCombo);
        Controls.Add(thicknessLabel);
        Controls.Add(thicknessBox);
        Controls.Add(thicknessUnit);
        Controls.Add(materialLabel);
        Controls.Add(materialCombo);
        Controls.Add(noteLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ShellAreaForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Shell Area";
        ResumeLayout(false);
        PerformLayout();
    }
}
