/*
 * A dialog that edits one length, the position of the work plane along its axis, built on
 * ValuesForm. The constructor gives the base its note label and tooltip, then passes atBox with
 * UnitKind.Length, infinite bounds on both sides and atUnit. For(axis) then sets the title, the
 * field label and the tooltip for the chosen axis.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Drawing-plane editor: the position of the work plane along its axis.
    /// </summary>
    public class GlobalPlaneForm : ValuesForm
    {
        private System.Windows.Forms.Label atLabel;
        private System.Windows.Forms.TextBox atBox;
        private System.Windows.Forms.Label atUnit;
        private System.Windows.Forms.Label noteLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ToolTip tips;
        private System.ComponentModel.IContainer components = null;

        public GlobalPlaneForm()
        {
            InitializeComponent();
            Setup(noteLabel, tips);
            Add(atBox, UnitKind.Length, double.NegativeInfinity, double.PositiveInfinity, atUnit);
        }
        /// <summary>
        /// Axis 0 gives the XY plane set at Z, 1 gives XZ at Y, and any other value gives YZ at X.
        /// </summary>
        public static GlobalPlaneForm For(int axis)
        {
            GlobalPlaneForm f = new GlobalPlaneForm();
            f.Text = axis == 0 ? "Work Plane XY" : axis == 1 ? "Work Plane XZ" : "Work Plane YZ";
            f.atLabel.Text = axis == 0 ? "At Z" : axis == 1 ? "At Y" : "At X";
            f.Tip(axis == 0 ? "Height Z of the plane." : axis == 1 ? "Coordinate Y of the plane." : "Coordinate X of the plane.",
                  f.atLabel, f.atBox);
            return f;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel closes the dialog through its DialogResult. OK has no DialogResult and relies on
        /// OkButton_Click. The note label starts hidden and has no text set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.atLabel = new System.Windows.Forms.Label();
            this.atBox = new System.Windows.Forms.TextBox();
            this.atUnit = new System.Windows.Forms.Label();
            this.noteLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tips = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // atLabel
            // 
            this.atLabel.AutoSize = true;
            this.atLabel.Location = new System.Drawing.Point(12, 15);
            this.atLabel.Name = "atLabel";
            this.atLabel.Size = new System.Drawing.Size(70, 15);
            this.atLabel.Text = "At Z";
            // 
            // atBox
            // 
            this.atBox.Location = new System.Drawing.Point(100, 12);
            this.atBox.Name = "atBox";
            this.atBox.Size = new System.Drawing.Size(100, 23);
            this.atBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // atUnit
            // 
            this.atUnit.AutoSize = true;
            this.atUnit.Location = new System.Drawing.Point(206, 15);
            this.atUnit.Name = "atUnit";
            this.atUnit.Size = new System.Drawing.Size(40, 15);
            this.atUnit.Text = "m";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(116, 48);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 27);
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(208, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 27);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // noteLabel
            // 
            this.noteLabel.Location = new System.Drawing.Point(12, 36);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(200, 15);
            this.noteLabel.Visible = false;
            // 
            // tips
            // 
            this.tips.AutoPopDelay = 15000;
            this.tips.InitialDelay = 400;
            this.tips.ReshowDelay = 100;
            // 
            // GlobalPlaneForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(300, 87);
            this.Controls.Add(this.atLabel);
            this.Controls.Add(this.atBox);
            this.Controls.Add(this.atUnit);
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GlobalPlaneForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Work Plane XY";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
