namespace SOLLAVIK.Frame3D.UI;

partial class ElfForm
{
    private System.ComponentModel.IContainer components = null;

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
        this.components = new System.ComponentModel.Container();
        this.siteGroup = new System.Windows.Forms.GroupBox();
        this.sdsLabel = new System.Windows.Forms.Label();
        this.sdsBox = new System.Windows.Forms.TextBox();
        this.sdsUnit = new System.Windows.Forms.Label();
        this.sd1Label = new System.Windows.Forms.Label();
        this.sd1Box = new System.Windows.Forms.TextBox();
        this.sd1Unit = new System.Windows.Forms.Label();
        this.s1Label = new System.Windows.Forms.Label();
        this.s1Box = new System.Windows.Forms.TextBox();
        this.s1Unit = new System.Windows.Forms.Label();
        this.tlLabel = new System.Windows.Forms.Label();
        this.tlBox = new System.Windows.Forms.TextBox();
        this.tlUnit = new System.Windows.Forms.Label();
        this.systemGroup = new System.Windows.Forms.GroupBox();
        this.rLabel = new System.Windows.Forms.Label();
        this.rBox = new System.Windows.Forms.TextBox();
        this.cdLabel = new System.Windows.Forms.Label();
        this.cdBox = new System.Windows.Forms.TextBox();
        this.ieLabel = new System.Windows.Forms.Label();
        this.ieBox = new System.Windows.Forms.TextBox();
        this.rhoLabel = new System.Windows.Forms.Label();
        this.rhoBox = new System.Windows.Forms.TextBox();
        this.periodLabel = new System.Windows.Forms.Label();
        this.periodCombo = new System.Windows.Forms.ComboBox();
        this.massLabel = new System.Windows.Forms.Label();
        this.massCombo = new System.Windows.Forms.ComboBox();
        this.driftLabel = new System.Windows.Forms.Label();
        this.driftBox = new System.Windows.Forms.TextBox();
        this.driftUnit = new System.Windows.Forms.Label();
        this.optionsGroup = new System.Windows.Forms.GroupBox();
        this.torsionCheck = new System.Windows.Forms.CheckBox();
        this.modalCheck = new System.Windows.Forms.CheckBox();
        this.noteLabel = new System.Windows.Forms.Label();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.tips = new System.Windows.Forms.ToolTip(this.components);
        this.siteGroup.SuspendLayout();
        this.systemGroup.SuspendLayout();
        this.optionsGroup.SuspendLayout();
        this.SuspendLayout();
        // siteGroup
        this.siteGroup.Location = new System.Drawing.Point(12, 12);
        this.siteGroup.Name = "siteGroup";
        this.siteGroup.Size = new System.Drawing.Size(200, 152);
        this.siteGroup.TabStop = false;
        this.siteGroup.Text = "Site";
        // sdsLabel / sdsBox / sdsUnit
        this.sdsLabel.AutoSize = true;
        this.sdsLabel.Location = new System.Drawing.Point(12, 27);
        this.sdsLabel.Name = "sdsLabel";
        this.sdsLabel.Size = new System.Drawing.Size(40, 15);
        this.sdsLabel.Text = "SDS";
        this.sdsBox.Location = new System.Drawing.Point(60, 24);
        this.sdsBox.Name = "sdsBox";
        this.sdsBox.Size = new System.Drawing.Size(80, 23);
        this.sdsBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.sdsUnit.AutoSize = true;
        this.sdsUnit.Location = new System.Drawing.Point(146, 27);
        this.sdsUnit.Name = "sdsUnit";
        this.sdsUnit.Size = new System.Drawing.Size(40, 15);
        this.sdsUnit.Text = "g";
        // sd1Label / sd1Box / sd1Unit
        this.sd1Label.AutoSize = true;
        this.sd1Label.Location = new System.Drawing.Point(12, 59);
        this.sd1Label.Name = "sd1Label";
        this.sd1Label.Size = new System.Drawing.Size(40, 15);
        this.sd1Label.Text = "SD1";
        this.sd1Box.Location = new System.Drawing.Point(60, 56);
        this.sd1Box.Name = "sd1Box";
        this.sd1Box.Size = new System.Drawing.Size(80, 23);
        this.sd1Box.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.sd1Unit.AutoSize = true;
        this.sd1Unit.Location = new System.Drawing.Point(146, 59);
        this.sd1Unit.Name = "sd1Unit";
        this.sd1Unit.Size = new System.Drawing.Size(40, 15);
        this.sd1Unit.Text = "g";
        // s1Label / s1Box / s1Unit
        this.s1Label.AutoSize = true;
        this.s1Label.Location = new System.Drawing.Point(12, 91);
        this.s1Label.Name = "s1Label";
        this.s1Label.Size = new System.Drawing.Size(40, 15);
        this.s1Label.Text = "S1";
        this.s1Box.Location = new System.Drawing.Point(60, 88);
        this.s1Box.Name = "s1Box";
        this.s1Box.Size = new System.Drawing.Size(80, 23);
        this.s1Box.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.s1Unit.AutoSize = true;
        this.s1Unit.Location = new System.Drawing.Point(146, 91);
        this.s1Unit.Name = "s1Unit";
        this.s1Unit.Size = new System.Drawing.Size(40, 15);
        this.s1Unit.Text = "g";
        // tlLabel / tlBox / tlUnit
        this.tlLabel.AutoSize = true;
        this.tlLabel.Location = new System.Drawing.Point(12, 123);
        this.tlLabel.Name = "tlLabel";
        this.tlLabel.Size = new System.Drawing.Size(40, 15);
        this.tlLabel.Text = "TL";
        this.tlBox.Location = new System.Drawing.Point(60, 120);
        this.tlBox.Name = "tlBox";
        this.tlBox.Size = new System.Drawing.Size(80, 23);
        this.tlBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.tlUnit.AutoSize = true;
        this.tlUnit.Location = new System.Drawing.Point(146, 123);
        this.tlUnit.Name = "tlUnit";
        this.tlUnit.Size = new System.Drawing.Size(40, 15);
        this.tlUnit.Text = "s";
        // systemGroup
        this.systemGroup.Location = new System.Drawing.Point(222, 12);
        this.systemGroup.Name = "systemGroup";
        this.systemGroup.Size = new System.Drawing.Size(200, 152);
        this.systemGroup.TabStop = false;
        this.systemGroup.Text = "System";
        // rLabel / rBox
        this.rLabel.AutoSize = true;
        this.rLabel.Location = new System.Drawing.Point(12, 27);
        this.rLabel.Name = "rLabel";
        this.rLabel.Size = new System.Drawing.Size(40, 15);
        this.rLabel.Text = "R";
        this.rBox.Location = new System.Drawing.Point(60, 24);
        this.rBox.Name = "rBox";
        this.rBox.Size = new System.Drawing.Size(80, 23);
        this.rBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // cdLabel / cdBox
        this.cdLabel.AutoSize = true;
        this.cdLabel.Location = new System.Drawing.Point(12, 59);
        this.cdLabel.Name = "cdLabel";
        this.cdLabel.Size = new System.Drawing.Size(40, 15);
        this.cdLabel.Text = "Cd";
        this.cdBox.Location = new System.Drawing.Point(60, 56);
        this.cdBox.Name = "cdBox";
        this.cdBox.Size = new System.Drawing.Size(80, 23);
        this.cdBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // ieLabel / ieBox
        this.ieLabel.AutoSize = true;
        this.ieLabel.Location = new System.Drawing.Point(12, 91);
        this.ieLabel.Name = "ieLabel";
        this.ieLabel.Size = new System.Drawing.Size(40, 15);
        this.ieLabel.Text = "Ie";
        this.ieBox.Location = new System.Drawing.Point(60, 88);
        this.ieBox.Name = "ieBox";
        this.ieBox.Size = new System.Drawing.Size(80, 23);
        this.ieBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // rhoLabel / rhoBox
        this.rhoLabel.AutoSize = true;
        this.rhoLabel.Location = new System.Drawing.Point(12, 123);
        this.rhoLabel.Name = "rhoLabel";
        this.rhoLabel.Size = new System.Drawing.Size(40, 15);
        this.rhoLabel.Text = "ρ";
        this.rhoBox.Location = new System.Drawing.Point(60, 120);
        this.rhoBox.Name = "rhoBox";
        this.rhoBox.Size = new System.Drawing.Size(80, 23);
        this.rhoBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // periodLabel / periodCombo
        this.periodLabel.AutoSize = true;
        this.periodLabel.Location = new System.Drawing.Point(12, 177);
        this.periodLabel.Name = "periodLabel";
        this.periodLabel.Size = new System.Drawing.Size(50, 15);
        this.periodLabel.Text = "Period";
        this.periodCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.periodCombo.Location = new System.Drawing.Point(90, 174);
        this.periodCombo.Name = "periodCombo";
        this.periodCombo.Size = new System.Drawing.Size(332, 23);
        // massLabel / massCombo
        this.massLabel.AutoSize = true;
        this.massLabel.Location = new System.Drawing.Point(12, 209);
        this.massLabel.Name = "massLabel";
        this.massLabel.Size = new System.Drawing.Size(50, 15);
        this.massLabel.Text = "Mass";
        this.massCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.massCombo.Location = new System.Drawing.Point(90, 206);
        this.massCombo.Name = "massCombo";
        this.massCombo.Size = new System.Drawing.Size(332, 23);
        // driftLabel / driftBox / driftUnit
        this.driftLabel.AutoSize = true;
        this.driftLabel.Location = new System.Drawing.Point(12, 241);
        this.driftLabel.Name = "driftLabel";
        this.driftLabel.Size = new System.Drawing.Size(70, 15);
        this.driftLabel.Text = "Drift Limit";
        this.driftBox.Location = new System.Drawing.Point(90, 238);
        this.driftBox.Name = "driftBox";
        this.driftBox.Size = new System.Drawing.Size(80, 23);
        this.driftBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.driftUnit.AutoSize = true;
        this.driftUnit.Location = new System.Drawing.Point(176, 241);
        this.driftUnit.Name = "driftUnit";
        this.driftUnit.Size = new System.Drawing.Size(40, 15);
        this.driftUnit.Text = "Δa / hsx";
        // optionsGroup
        this.optionsGroup.Location = new System.Drawing.Point(12, 272);
        this.optionsGroup.Name = "optionsGroup";
        this.optionsGroup.Size = new System.Drawing.Size(410, 56);
        this.optionsGroup.TabStop = false;
        this.optionsGroup.Text = "Options";
        // torsionCheck
        this.torsionCheck.AutoSize = true;
        this.torsionCheck.Location = new System.Drawing.Point(12, 24);
        this.torsionCheck.Name = "torsionCheck";
        this.torsionCheck.Size = new System.Drawing.Size(150, 19);
        this.torsionCheck.Text = "Accidental Torsion";
        this.torsionCheck.UseVisualStyleBackColor = true;
        // modalCheck
        this.modalCheck.AutoSize = true;
        this.modalCheck.Location = new System.Drawing.Point(200, 24);
        this.modalCheck.Name = "modalCheck";
        this.modalCheck.Size = new System.Drawing.Size(108, 19);
        this.modalCheck.Text = "Modal Period";
        this.modalCheck.UseVisualStyleBackColor = true;
        // noteLabel
        this.noteLabel.Location = new System.Drawing.Point(12, 336);
        this.noteLabel.Name = "noteLabel";
        this.noteLabel.Size = new System.Drawing.Size(200, 15);
        this.noteLabel.Visible = false;
        // okButton / cancelButton
        this.okButton.Location = new System.Drawing.Point(250, 342);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(80, 27);
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.OkButton_Click);
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(342, 342);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(80, 27);
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // group contents
        this.siteGroup.Controls.Add(this.sdsLabel);
        this.siteGroup.Controls.Add(this.sdsBox);
        this.siteGroup.Controls.Add(this.sdsUnit);
        this.siteGroup.Controls.Add(this.sd1Label);
        this.siteGroup.Controls.Add(this.sd1Box);
        this.siteGroup.Controls.Add(this.sd1Unit);
        this.siteGroup.Controls.Add(this.s1Label);
        this.siteGroup.Controls.Add(this.s1Box);
        this.siteGroup.Controls.Add(this.s1Unit);
        this.siteGroup.Controls.Add(this.tlLabel);
        this.siteGroup.Controls.Add(this.tlBox);
        this.siteGroup.Controls.Add(this.tlUnit);
        this.systemGroup.Controls.Add(this.rLabel);
        this.systemGroup.Controls.Add(this.rBox);
        this.systemGroup.Controls.Add(this.cdLabel);
        this.systemGroup.Controls.Add(this.cdBox);
        this.systemGroup.Controls.Add(this.ieLabel);
        this.systemGroup.Controls.Add(this.ieBox);
        this.systemGroup.Controls.Add(this.rhoLabel);
        this.systemGroup.Controls.Add(this.rhoBox);
        this.optionsGroup.Controls.Add(this.torsionCheck);
        this.optionsGroup.Controls.Add(this.modalCheck);
        // tips
        this.tips.AutoPopDelay = 15000;
        this.tips.InitialDelay = 400;
        this.tips.ReshowDelay = 100;
        // form
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(434, 381);
        this.Controls.Add(this.siteGroup);
        this.Controls.Add(this.systemGroup);
        this.Controls.Add(this.periodLabel);
        this.Controls.Add(this.periodCombo);
        this.Controls.Add(this.massLabel);
        this.Controls.Add(this.massCombo);
        this.Controls.Add(this.driftLabel);
        this.Controls.Add(this.driftBox);
        this.Controls.Add(this.driftUnit);
        this.Controls.Add(this.optionsGroup);
        this.Controls.Add(this.noteLabel);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ElfForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Equivalent Lateral Force (ASCE 7-22)";
        this.siteGroup.ResumeLayout(false);
        this.siteGroup.PerformLayout();
        this.systemGroup.ResumeLayout(false);
        this.systemGroup.PerformLayout();
        this.optionsGroup.ResumeLayout(false);
        this.optionsGroup.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private System.Windows.Forms.GroupBox siteGroup;
    private System.Windows.Forms.Label sdsLabel;
    private System.Windows.Forms.TextBox sdsBox;
    private System.Windows.Forms.Label sdsUnit;
    private System.Windows.Forms.Label sd1Label;
    private System.Windows.Forms.TextBox sd1Box;
    private System.Windows.Forms.Label sd1Unit;
    private System.Windows.Forms.Label s1Label;
    private System.Windows.Forms.TextBox s1Box;
    private System.Windows.Forms.Label s1Unit;
    private System.Windows.Forms.Label tlLabel;
    private System.Windows.Forms.TextBox tlBox;
    private System.Windows.Forms.Label tlUnit;
    private System.Windows.Forms.GroupBox systemGroup;
    private System.Windows.Forms.Label rLabel;
    private System.Windows.Forms.TextBox rBox;
    private System.Windows.Forms.Label cdLabel;
    private System.Windows.Forms.TextBox cdBox;
    private System.Windows.Forms.Label ieLabel;
    private System.Windows.Forms.TextBox ieBox;
    private System.Windows.Forms.Label rhoLabel;
    private System.Windows.Forms.TextBox rhoBox;
    private System.Windows.Forms.Label periodLabel;
    private System.Windows.Forms.ComboBox periodCombo;
    private System.Windows.Forms.Label massLabel;
    private System.Windows.Forms.ComboBox massCombo;
    private System.Windows.Forms.Label driftLabel;
    private System.Windows.Forms.TextBox driftBox;
    private System.Windows.Forms.Label driftUnit;
    private System.Windows.Forms.GroupBox optionsGroup;
    private System.Windows.Forms.CheckBox torsionCheck;
    private System.Windows.Forms.CheckBox modalCheck;
    private System.Windows.Forms.Label noteLabel;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.ToolTip tips;
}
