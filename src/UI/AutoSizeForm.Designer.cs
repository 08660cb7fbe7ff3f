using System.ComponentModel;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class AutoSizeForm
    {
        private IContainer components = null;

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
            this.familyLabel = new System.Windows.Forms.Label();
            this.familyCombo = new System.Windows.Forms.ComboBox();
            this.ratioLabel = new System.Windows.Forms.Label();
            this.ratioBox = new System.Windows.Forms.TextBox();
            this.reanalyseCheck = new System.Windows.Forms.CheckBox();
            this.warnLabel = new System.Windows.Forms.Label();
            this.noteLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tips = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // familyLabel / familyCombo
            this.familyLabel.AutoSize = true;
            this.familyLabel.Location = new System.Drawing.Point(12, 15);
            this.familyLabel.Name = "familyLabel";
            this.familyLabel.Size = new System.Drawing.Size(50, 15);
            this.familyLabel.Text = "Family";
            this.familyCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.familyCombo.Location = new System.Drawing.Point(100, 12);
            this.familyCombo.Name = "familyCombo";
            this.familyCombo.Size = new System.Drawing.Size(220, 23);
            // ratioLabel / ratioBox
            this.ratioLabel.AutoSize = true;
            this.ratioLabel.Location = new System.Drawing.Point(12, 47);
            this.ratioLabel.Name = "ratioLabel";
            this.ratioLabel.Size = new System.Drawing.Size(80, 15);
            this.ratioLabel.Text = "Target Ratio";
            this.ratioBox.Location = new System.Drawing.Point(100, 44);
            this.ratioBox.Name = "ratioBox";
            this.ratioBox.Size = new System.Drawing.Size(80, 23);
            this.ratioBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // reanalyseCheck
            this.reanalyseCheck.AutoSize = true;
            this.reanalyseCheck.Location = new System.Drawing.Point(14, 78);
            this.reanalyseCheck.Name = "reanalyseCheck";
            this.reanalyseCheck.Size = new System.Drawing.Size(87, 19);
            this.reanalyseCheck.Text = "Reanalyse";
            this.reanalyseCheck.UseVisualStyleBackColor = true;
            // warnLabel
            this.warnLabel.Location = new System.Drawing.Point(12, 104);
            this.warnLabel.Name = "warnLabel";
            this.warnLabel.Size = new System.Drawing.Size(308, 32);
            this.warnLabel.Text = "";
            // noteLabel (long descriptions move to the F1 popup)
            this.noteLabel.Location = new System.Drawing.Point(12, 120);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(200, 15);
            this.noteLabel.Visible = false;
            // okButton
            this.okButton.Location = new System.Drawing.Point(148, 142);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 27);
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // cancelButton
            this.cancelButton.Location = new System.Drawing.Point(240, 142);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 27);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.tips.AutoPopDelay = 15000;
            this.tips.InitialDelay = 400;
            this.tips.ReshowDelay = 100;
            // form
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(332, 181);
            this.Controls.Add(this.familyLabel);
            this.Controls.Add(this.familyCombo);
            this.Controls.Add(this.ratioLabel);
            this.Controls.Add(this.ratioBox);
            this.Controls.Add(this.reanalyseCheck);
            this.Controls.Add(this.warnLabel);
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoSizeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Auto Size";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label familyLabel;
        private System.Windows.Forms.ComboBox familyCombo;
        private System.Windows.Forms.Label ratioLabel;
        private System.Windows.Forms.TextBox ratioBox;
        private System.Windows.Forms.CheckBox reanalyseCheck;
        private System.Windows.Forms.Label warnLabel;
        private System.Windows.Forms.Label noteLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ToolTip tips;
    }
}
