using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class TributaryForm
    {
        private System.ComponentModel.IContainer components = null;

        private Label qLabel;
        private TextBox qBox;
        private Label qUnit;
        private Label widthLabel;
        private TextBox widthBox;
        private Label widthUnit;
        private CheckBox twoWayCheck, planCheck, replaceCheck;
        private Label noteLabel;
        private Button okButton;
        private Button cancelButton;
        private ToolTip tips;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            qLabel = new Label();
            qBox = new TextBox();
            qUnit = new Label();
            widthLabel = new Label();
            widthBox = new TextBox();
            widthUnit = new Label();
            twoWayCheck = new CheckBox();
            planCheck = new CheckBox();
            replaceCheck = new CheckBox();
            noteLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            SuspendLayout();
            // 
            // qLabel
            //
            qLabel.AutoSize = true;
            qLabel.Location = new System.Drawing.Point(12, 15);
            qLabel.Name = "qLabel";
            qLabel.Size = new System.Drawing.Size(60, 15);
            qLabel.Text = "Load q";
            // 
            // qBox
            //
            qBox.Location = new System.Drawing.Point(100, 12);
            qBox.Name = "qBox";
            qBox.Size = new System.Drawing.Size(100, 23);
            qBox.TextAlign = HorizontalAlignment.Right;
            // 
            // qUnit
            //
            qUnit.AutoSize = true;
            qUnit.Location = new System.Drawing.Point(206, 15);
            qUnit.Name = "qUnit";
            qUnit.Size = new System.Drawing.Size(40, 15);
            qUnit.Text = "m";
            // 
            // widthLabel
            //
            widthLabel.AutoSize = true;
            widthLabel.Location = new System.Drawing.Point(12, 47);
            widthLabel.Name = "widthLabel";
            widthLabel.Size = new System.Drawing.Size(60, 15);
            widthLabel.Text = "Width";
            // 
            // widthBox
            //
            widthBox.Location = new System.Drawing.Point(100, 44);
            widthBox.Name = "widthBox";
            widthBox.Size = new System.Drawing.Size(100, 23);
            widthBox.TextAlign = HorizontalAlignment.Right;
            // 
            // widthUnit
            //
            widthUnit.AutoSize = true;
            widthUnit.Location = new System.Drawing.Point(206, 47);
            widthUnit.Name = "widthUnit";
            widthUnit.Size = new System.Drawing.Size(40, 15);
            widthUnit.Text = "m";
            // 
            // twoWayCheck
            //
            twoWayCheck.AutoSize = true;
            twoWayCheck.Location = new System.Drawing.Point(14, 80);
            twoWayCheck.Name = "twoWayCheck";
            twoWayCheck.Size = new System.Drawing.Size(115, 19);
            twoWayCheck.Text = "Two-Way (45°)";
            twoWayCheck.UseVisualStyleBackColor = true;
            // 
            // planCheck
            //
            planCheck.AutoSize = true;
            planCheck.Location = new System.Drawing.Point(14, 106);
            planCheck.Name = "planCheck";
            planCheck.Size = new System.Drawing.Size(115, 19);
            planCheck.Text = "Per Plan Area";
            planCheck.UseVisualStyleBackColor = true;
            // 
            // replaceCheck
            //
            replaceCheck.AutoSize = true;
            replaceCheck.Location = new System.Drawing.Point(14, 132);
            replaceCheck.Name = "replaceCheck";
            replaceCheck.Size = new System.Drawing.Size(136, 19);
            replaceCheck.Text = "Replace Existing";
            replaceCheck.UseVisualStyleBackColor = true;
            // 
            // noteLabel
            //
            noteLabel.Location = new System.Drawing.Point(12, 150);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new System.Drawing.Size(200, 15);
            noteLabel.Visible = false;
            // 
            // okButton
            //
            okButton.Location = new System.Drawing.Point(116, 164);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new System.EventHandler(OkButton_Click);
            // 
            // cancelButton
            //
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(208, 164);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // tips
            //
            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;
            // 
            // TributaryForm
            //
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(300, 203);
            Controls.Add(qLabel);
            Controls.Add(qBox);
            Controls.Add(qUnit);
            Controls.Add(widthLabel);
            Controls.Add(widthBox);
            Controls.Add(widthUnit);
            Controls.Add(twoWayCheck);
            Controls.Add(planCheck);
            Controls.Add(replaceCheck);
            Controls.Add(noteLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TributaryForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Tributary Load";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
