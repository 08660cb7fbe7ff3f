using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class TrussForm
    {
        private System.ComponentModel.IContainer components = null;

        private Label spanLabel;
        private TextBox spanBox;
        private Label spanUnit;
        private Label panelsLabel;
        private NumericUpDown panelsBox;
        private Label depthLabel;
        private TextBox depthBox;
        private Label depthUnit;
        private Label noteLabel;
        private Button okButton, cancelButton;
        private ToolTip tips;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            spanLabel = new Label();
            spanBox = new TextBox();
            spanUnit = new Label();
            panelsLabel = new Label();
            panelsBox = new NumericUpDown();
            depthLabel = new Label();
            depthBox = new TextBox();
            depthUnit = new Label();
            noteLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            ((System.ComponentModel.ISupportInitialize)panelsBox).BeginInit();
            SuspendLayout();
            // spanLabel
            spanLabel.AutoSize = true;
            spanLabel.Location = new System.Drawing.Point(12, 15);
            spanLabel.Name = "spanLabel";
            spanLabel.Size = new System.Drawing.Size(70, 15);
            spanLabel.Text = "Span";
            // spanBox
            spanBox.Location = new System.Drawing.Point(110, 12);
            spanBox.Name = "spanBox";
            spanBox.Size = new System.Drawing.Size(100, 23);
            spanBox.TextAlign = HorizontalAlignment.Right;
            // spanUnit
            spanUnit.AutoSize = true;
            spanUnit.Location = new System.Drawing.Point(216, 15);
            spanUnit.Name = "spanUnit";
            spanUnit.Size = new System.Drawing.Size(40, 15);
            spanUnit.Text = "m";
            // panelsLabel
            panelsLabel.AutoSize = true;
            panelsLabel.Location = new System.Drawing.Point(12, 47);
            panelsLabel.Name = "panelsLabel";
            panelsLabel.Size = new System.Drawing.Size(70, 15);
            panelsLabel.Text = "Panels";
            // panelsBox
            panelsBox.Location = new System.Drawing.Point(110, 44);
            panelsBox.Maximum = new decimal(new int[] { 200, 0, 0, 0 });
            panelsBox.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            panelsBox.Name = "panelsBox";
            panelsBox.Size = new System.Drawing.Size(80, 23);
            panelsBox.TextAlign = HorizontalAlignment.Right;
            // depthLabel
            depthLabel.AutoSize = true;
            depthLabel.Location = new System.Drawing.Point(12, 79);
            depthLabel.Name = "depthLabel";
            depthLabel.Size = new System.Drawing.Size(70, 15);
            depthLabel.Text = "Depth";
            // depthBox
            depthBox.Location = new System.Drawing.Point(110, 76);
            depthBox.Name = "depthBox";
            depthBox.Size = new System.Drawing.Size(100, 23);
            depthBox.TextAlign = HorizontalAlignment.Right;
            // depthUnit
            depthUnit.AutoSize = true;
            depthUnit.Location = new System.Drawing.Point(216, 79);
            depthUnit.Name = "depthUnit";
            depthUnit.Size = new System.Drawing.Size(40, 15);
            depthUnit.Text = "m";
            // noteLabel
            noteLabel.Location = new System.Drawing.Point(12, 100);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new System.Drawing.Size(200, 15);
            noteLabel.Visible = false;
            // okButton
            okButton.Location = new System.Drawing.Point(116, 112);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new System.EventHandler(OkButton_Click);
            // cancelButton
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(208, 112);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // tips
            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;
            // TrussForm
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(300, 151);
            Controls.Add(spanLabel);
            Controls.Add(spanBox);
            Controls.Add(spanUnit);
            Controls.Add(panelsLabel);
            Controls.Add(panelsBox);
            Controls.Add(depthLabel);
            Controls.Add(depthBox);
            Controls.Add(depthUnit);
            Controls.Add(noteLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TrussForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Truss";
            ((System.ComponentModel.ISupportInitialize)panelsBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
