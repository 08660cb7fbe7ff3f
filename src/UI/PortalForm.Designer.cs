namespace SOLLAVIK.Frame3D.UI
{
    public partial class PortalForm
    {
        private System.Windows.Forms.Label framesLabel;
        private System.Windows.Forms.NumericUpDown framesBox;
        private System.Windows.Forms.Label spacingLabel;
        private System.Windows.Forms.TextBox spacingBox;
        private System.Windows.Forms.Label spacingUnit;
        private System.Windows.Forms.Label spanLabel;
        private System.Windows.Forms.TextBox spanBox;
        private System.Windows.Forms.Label spanUnit;
        private System.Windows.Forms.Label eaveLabel;
        private System.Windows.Forms.TextBox eaveBox;
        private System.Windows.Forms.Label eaveUnit;
        private System.Windows.Forms.Label apexLabel;
        private System.Windows.Forms.TextBox apexBox;
        private System.Windows.Forms.Label apexUnit;
        private System.Windows.Forms.CheckBox fixedCheck;
        private System.Windows.Forms.Label noteLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ToolTip tips;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.framesLabel = new System.Windows.Forms.Label();
            this.framesBox = new System.Windows.Forms.NumericUpDown();
            this.spacingLabel = new System.Windows.Forms.Label();
            this.spacingBox = new System.Windows.Forms.TextBox();
            this.spacingUnit = new System.Windows.Forms.Label();
            this.spanLabel = new System.Windows.Forms.Label();
            this.spanBox = new System.Windows.Forms.TextBox();
            this.spanUnit = new System.Windows.Forms.Label();
            this.eaveLabel = new System.Windows.Forms.Label();
            this.eaveBox = new System.Windows.Forms.TextBox();
            this.eaveUnit = new System.Windows.Forms.Label();
            this.apexLabel = new System.Windows.Forms.Label();
            this.apexBox = new System.Windows.Forms.TextBox();
            this.apexUnit = new System.Windows.Forms.Label();
            this.fixedCheck = new System.Windows.Forms.CheckBox();
            this.noteLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tips = new System.Windows.Forms.ToolTip(this.components);

            ((System.ComponentModel.ISupportInitialize)(this.framesBox)).BeginInit();
            this.SuspendLayout();

            // labels
            this.framesLabel.AutoSize = true; this.framesLabel.Location = new System.Drawing.Point(12, 15); this.framesLabel.Name = "framesLabel"; this.framesLabel.Size = new System.Drawing.Size(70, 15); this.framesLabel.Text = "Frames";
            this.spacingLabel.AutoSize = true; this.spacingLabel.Location = new System.Drawing.Point(12, 47); this.spacingLabel.Name = "spacingLabel"; this.spacingLabel.Size = new System.Drawing.Size(70, 15); this.spacingLabel.Text = "Spacing";
            this.spanLabel.AutoSize = true; this.spanLabel.Location = new System.Drawing.Point(12, 79); this.spanLabel.Name = "spanLabel"; this.spanLabel.Size = new System.Drawing.Size(70, 15); this.spanLabel.Text = "Span";
            this.eaveLabel.AutoSize = true; this.eaveLabel.Location = new System.Drawing.Point(12, 111); this.eaveLabel.Name = "eaveLabel"; this.eaveLabel.Size = new System.Drawing.Size(90, 15); this.eaveLabel.Text = "Eave Height";
            this.apexLabel.AutoSize = true; this.apexLabel.Location = new System.Drawing.Point(12, 143); this.apexLabel.Name = "apexLabel"; this.apexLabel.Size = new System.Drawing.Size(70, 15); this.apexLabel.Text = "Apex Rise";

            const int boxX = 110, unitX = 216;

            this.framesBox.Location = new System.Drawing.Point(boxX, 12); this.framesBox.Name = "framesBox"; this.framesBox.Size = new System.Drawing.Size(80, 23);
            this.framesBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.framesBox.Maximum = 100; this.framesBox.Minimum = 1;

            this.spacingBox.Location = new System.Drawing.Point(boxX, 44); this.spacingBox.Name = "spacingBox"; this.spacingBox.Size = new System.Drawing.Size(100, 23);
            this.spacingBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.spacingUnit.AutoSize = true; this.spacingUnit.Location = new System.Drawing.Point(unitX, 47); this.spacingUnit.Name = "spacingUnit"; this.spacingUnit.Size = new System.Drawing.Size(40, 15); this.spacingUnit.Text = "m";

            this.spanBox.Location = new System.Drawing.Point(boxX, 76); this.spanBox.Name = "spanBox"; this.spanBox.Size = new System.Drawing.Size(100, 23);
            this.spanBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.spanUnit.AutoSize = true; this.spanUnit.Location = new System.Drawing.Point(unitX, 79); this.spanUnit.Name = "spanUnit"; this.spanUnit.Size = new System.Drawing.Size(40, 15); this.spanUnit.Text = "m";

            this.eaveBox.Location = new System.Drawing.Point(boxX, 108); this.eaveBox.Name = "eaveBox"; this.eaveBox.Size = new System.Drawing.Size(100, 23);
            this.eaveBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.eaveUnit.AutoSize = true; this.eaveUnit.Location = new System.Drawing.Point(unitX, 111); this.eaveUnit.Name = "eaveUnit"; this.eaveUnit.Size = new System.Drawing.Size(40, 15); this.eaveUnit.Text = "m";

            this.apexBox.Location = new System.Drawing.Point(boxX, 140); this.apexBox.Name = "apexBox"; this.apexBox.Size = new System.Drawing.Size(100, 23);
            this.apexBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.apexUnit.AutoSize = true; this.apexUnit.Location = new System.Drawing.Point(unitX, 143); this.apexUnit.Name = "apexUnit"; this.apexUnit.Size = new System.Drawing.Size(40, 15); this.apexUnit.Text = "m";

            this.fixedCheck.AutoSize = true; this.fixedCheck.Location = new System.Drawing.Point(14, 174); this.fixedCheck.Name = "fixedCheck"; this.fixedCheck.Size = new System.Drawing.Size(101, 19);
            this.fixedCheck.Text = "Fixed Bases"; this.fixedCheck.UseVisualStyleBackColor = true;

            this.noteLabel.Location = new System.Drawing.Point(12, 194); this.noteLabel.Name = "noteLabel"; this.noteLabel.Size = new System.Drawing.Size(200, 15);
            this.noteLabel.Visible = false;

            this.okButton.Location = new System.Drawing.Point(116, 206); this.okButton.Name = "okButton"; this.okButton.Size = new System.Drawing.Size(80, 27);
            this.okButton.Text = "OK"; this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);

            this.cancelButton.Location = new System.Drawing.Point(208, 206); this.cancelButton.Name = "cancelButton"; this.cancelButton.Size = new System.Drawing.Size(80, 27);
            this.cancelButton.Text = "Cancel"; this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            this.tips.AutoPopDelay = 15000;
            this.tips.InitialDelay = 400;
            this.tips.ReshowDelay = 100;

            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(300, 245);
            this.Controls.Add(this.framesLabel);
            this.Controls.Add(this.framesBox);
            this.Controls.Add(this.spacingLabel);
            this.Controls.Add(this.spacingBox);
            this.Controls.Add(this.spacingUnit);
            this.Controls.Add(this.spanLabel);
            this.Controls.Add(this.spanBox);
            this.Controls.Add(this.spanUnit);
            this.Controls.Add(this.eaveLabel);
            this.Controls.Add(this.eaveBox);
            this.Controls.Add(this.eaveUnit);
            this.Controls.Add(this.apexLabel);
            this.Controls.Add(this.apexBox);
            this.Controls.Add(this.apexUnit);
            this.Controls.Add(this.fixedCheck);
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortalForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Portal Shed";

            ((System.ComponentModel.ISupportInitialize)(this.framesBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
