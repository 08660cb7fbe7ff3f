using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class UnitsForm
    {
        private System.ComponentModel.IContainer components = null;

        private Label lblNote, lblForce, lblLength, lblDerived;
        private ComboBox cboForce, cboLength;
        private Button btnOk, btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblNote = new Label();
            lblForce = new Label();
            cboForce = new ComboBox();
            lblLength = new Label();
            cboLength = new ComboBox();
            lblDerived = new Label();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // lblNote
            lblNote.Location = new System.Drawing.Point(12, 10);
            lblNote.Name = "lblNote";
            lblNote.Size = new System.Drawing.Size(376, 64);
            lblNote.TabIndex = 0;
            lblNote.Text = "Units you type values in and read results in (coordinates, loads, E, unit weight, forces, moments, deflections). The model and the analysis always work in kN and m, so changing these does not change the model or the results (the same as the Units lists on the Home tab).";
            // lblForce
            lblForce.AutoSize = true;
            lblForce.Location = new System.Drawing.Point(12, 85);
            lblForce.Name = "lblForce";
            lblForce.Size = new System.Drawing.Size(36, 15);
            lblForce.TabIndex = 1;
            lblForce.Text = "Force";
            // cboForce
            cboForce.DropDownStyle = ComboBoxStyle.DropDownList;
            cboForce.FormattingEnabled = true;
            cboForce.Items.AddRange(new object[] { "N", "kN", "kip", "lbf" });
            cboForce.Location = new System.Drawing.Point(90, 82);
            cboForce.Name = "cboForce";
            cboForce.Size = new System.Drawing.Size(100, 23);
            cboForce.TabIndex = 2;
            cboForce.SelectedIndexChanged += new System.EventHandler(Units_Changed);
            // lblLength
            lblLength.AutoSize = true;
            lblLength.Location = new System.Drawing.Point(12, 116);
            lblLength.Name = "lblLength";
            lblLength.Size = new System.Drawing.Size(44, 15);
            lblLength.TabIndex = 3;
            lblLength.Text = "Length";
            // cboLength
            cboLength.DropDownStyle = ComboBoxStyle.DropDownList;
            cboLength.FormattingEnabled = true;
            cboLength.Items.AddRange(new object[] { "mm", "m", "in", "ft" });
            cboLength.Location = new System.Drawing.Point(90, 113);
            cboLength.Name = "cboLength";
            cboLength.Size = new System.Drawing.Size(100, 23);
            cboLength.TabIndex = 4;
            cboLength.SelectedIndexChanged += new System.EventHandler(Units_Changed);
            // lblDerived
            lblDerived.ForeColor = System.Drawing.SystemColors.GrayText;
            lblDerived.Location = new System.Drawing.Point(12, 146);
            lblDerived.Name = "lblDerived";
            lblDerived.Size = new System.Drawing.Size(376, 40);
            lblDerived.TabIndex = 5;
            lblDerived.Text = "E and stresses: kN/m²; line loads: kN/m; moments: kN·m";
            // btnOk
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new System.Drawing.Point(218, 196);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(82, 27);
            btnOk.TabIndex = 6;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            // btnCancel
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(306, 196);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(82, 27);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // UnitsForm
            AcceptButton = btnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(400, 235);
            Controls.Add(lblNote);
            Controls.Add(lblForce);
            Controls.Add(cboForce);
            Controls.Add(lblLength);
            Controls.Add(cboLength);
            Controls.Add(lblDerived);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UnitsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Model units";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
