namespace SOLLAVIK.Frame3D.UI
{
    partial class BeamShellForm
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
            this.lblNote = new System.Windows.Forms.Label();
            this.lblPreset = new System.Windows.Forms.Label();
            this.cboPreset = new System.Windows.Forms.ComboBox();
            this.grpForces = new System.Windows.Forms.GroupBox();
            this.chkUx = new System.Windows.Forms.CheckBox();
            this.chkUy = new System.Windows.Forms.CheckBox();
            this.chkUz = new System.Windows.Forms.CheckBox();
            this.grpMoments = new System.Windows.Forms.GroupBox();
            this.chkRx = new System.Windows.Forms.CheckBox();
            this.chkRy = new System.Windows.Forms.CheckBox();
            this.chkRz = new System.Windows.Forms.CheckBox();
            this.lblEffect = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpForces.SuspendLayout();
            this.grpMoments.SuspendLayout();
            this.SuspendLayout();
            //
            // lblNote
            //
            this.lblNote.Location = new System.Drawing.Point(12, 10);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(436, 150);
            this.lblNote.TabIndex = 0;
            this.lblNote.Text =
                "A beam along an edge of a shell area, or inside it, is divided at the shell mesh nodes. " +
                "These boxes choose what the beam takes from the shell at those nodes, in the local axes " +
                "of the beam (x along the beam). A ticked translation transfers the force in that direction; " +
                "a ticked rotation transfers the moment about that axis.\r\n\r\n" +
                "All six: the beam and the shell share the nodes (the usual finite element connection). " +
                "The shell then also hands bending moments to the beam at the nodes, which shows as steps " +
                "in the moment diagram.\r\n\r\n" +
                "Forces and torsion: the beam diagrams have no moment steps, and the slab still twists the beam. " +
                "With a fine mesh the results are the same as with all six.\r\n\r\n" +
                "The ends of a beam and the model nodes on it are always connected in full. The setting belongs to the model and is saved with it.";
            //
            // lblPreset
            //
            this.lblPreset.AutoSize = true;
            this.lblPreset.Location = new System.Drawing.Point(12, 173);
            this.lblPreset.Name = "lblPreset";
            this.lblPreset.Size = new System.Drawing.Size(60, 15);
            this.lblPreset.TabIndex = 1;
            this.lblPreset.Text = "Transfer";
            //
            // cboPreset
            //
            this.cboPreset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPreset.FormattingEnabled = true;
            this.cboPreset.Items.AddRange(new object[] {
            "All six DOF (shared nodes)",
            "Forces and torsion (Ux, Uy, Uz, Rx)",
            "Forces only (Ux, Uy, Uz)",
            "Custom"});
            this.cboPreset.Location = new System.Drawing.Point(90, 170);
            this.cboPreset.Name = "cboPreset";
            this.cboPreset.Size = new System.Drawing.Size(358, 23);
            this.cboPreset.TabIndex = 2;
            this.cboPreset.SelectedIndexChanged += new System.EventHandler(this.Preset_Changed);
            //
            // grpForces
            //
            this.grpForces.Controls.Add(this.chkUx);
            this.grpForces.Controls.Add(this.chkUy);
            this.grpForces.Controls.Add(this.chkUz);
            this.grpForces.Location = new System.Drawing.Point(12, 204);
            this.grpForces.Name = "grpForces";
            this.grpForces.Size = new System.Drawing.Size(436, 100);
            this.grpForces.TabIndex = 3;
            this.grpForces.TabStop = false;
            this.grpForces.Text = "Forces (translations)";
            //
            // chkUx
            //
            this.chkUx.AutoSize = true;
            this.chkUx.Checked = true;
            this.chkUx.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUx.Location = new System.Drawing.Point(14, 24);
            this.chkUx.Name = "chkUx";
            this.chkUx.Size = new System.Drawing.Size(240, 19);
            this.chkUx.TabIndex = 0;
            this.chkUx.Text = "Ux – along the beam (axial force N)";
            this.chkUx.UseVisualStyleBackColor = true;
            this.chkUx.CheckedChanged += new System.EventHandler(this.Dof_Changed);
            //
            // chkUy
            //
            this.chkUy.AutoSize = true;
            this.chkUy.Checked = true;
            this.chkUy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUy.Location = new System.Drawing.Point(14, 48);
            this.chkUy.Name = "chkUy";
            this.chkUy.Size = new System.Drawing.Size(240, 19);
            this.chkUy.TabIndex = 1;
            this.chkUy.Text = "Uy – local y of the beam (shear force Vy)";
            this.chkUy.UseVisualStyleBackColor = true;
            this.chkUy.CheckedChanged += new System.EventHandler(this.Dof_Changed);
            //
            // chkUz
            //
            this.chkUz.AutoSize = true;
            this.chkUz.Checked = true;
            this.chkUz.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUz.Location = new System.Drawing.Point(14, 72);
            this.chkUz.Name = "chkUz";
            this.chkUz.Size = new System.Drawing.Size(240, 19);
            this.chkUz.TabIndex = 2;
            this.chkUz.Text = "Uz – local z of the beam (shear force Vz)";
            this.chkUz.UseVisualStyleBackColor = true;
            this.chkUz.CheckedChanged += new System.EventHandler(this.Dof_Changed);
            //
            // grpMoments
            //
            this.grpMoments.Controls.Add(this.chkRx);
            this.grpMoments.Controls.Add(this.chkRy);
            this.grpMoments.Controls.Add(this.chkRz);
            this.grpMoments.Location = new System.Drawing.Point(12, 310);
            this.grpMoments.Name = "grpMoments";
            this.grpMoments.Size = new System.Drawing.Size(436, 100);
            this.grpMoments.TabIndex = 4;
            this.grpMoments.TabStop = false;
            this.grpMoments.Text = "Moments (rotations)";
            //
            // chkRx
            //
            this.chkRx.AutoSize = true;
            this.chkRx.Checked = true;
            this.chkRx.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRx.Location = new System.Drawing.Point(14, 24);
            this.chkRx.Name = "chkRx";
            this.chkRx.Size = new System.Drawing.Size(240, 19);
            this.chkRx.TabIndex = 0;
            this.chkRx.Text = "Rx – about the beam axis (torsion T)";
            this.chkRx.UseVisualStyleBackColor = true;
            this.chkRx.CheckedChanged += new System.EventHandler(this.Dof_Changed);
            //
            // chkRy
            //
            this.chkRy.AutoSize = true;
            this.chkRy.Checked = true;
            this.chkRy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRy.Location = new System.Drawing.Point(14, 48);
            this.chkRy.Name = "chkRy";
            this.chkRy.Size = new System.Drawing.Size(240, 19);
            this.chkRy.TabIndex = 1;
            this.chkRy.Text = "Ry – about local y (bending moment My)";
            this.chkRy.UseVisualStyleBackColor = true;
            this.chkRy.CheckedChanged += new System.EventHandler(this.Dof_Changed);
            //
            // chkRz
            //
            this.chkRz.AutoSize = true;
            this.chkRz.Checked = true;
            this.chkRz.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRz.Location = new System.Drawing.Point(14, 72);
            this.chkRz.Name = "chkRz";
            this.chkRz.Size = new System.Drawing.Size(240, 19);
            this.chkRz.TabIndex = 2;
            this.chkRz.Text = "Rz – about local z (bending moment Mz)";
            this.chkRz.UseVisualStyleBackColor = true;
            this.chkRz.CheckedChanged += new System.EventHandler(this.Dof_Changed);
            //
            // lblEffect
            //
            this.lblEffect.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblEffect.Location = new System.Drawing.Point(12, 418);
            this.lblEffect.Name = "lblEffect";
            this.lblEffect.Size = new System.Drawing.Size(436, 78);
            this.lblEffect.TabIndex = 5;
            this.lblEffect.Text = "The beam shares the mesh nodes with the shell.";
            //
            // btnOk
            //
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(278, 504);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(82, 27);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(366, 504);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(82, 27);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // BeamShellForm
            //
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(460, 543);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.lblPreset);
            this.Controls.Add(this.cboPreset);
            this.Controls.Add(this.grpForces);
            this.Controls.Add(this.grpMoments);
            this.Controls.Add(this.lblEffect);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BeamShellForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Beam–shell connection";
            this.grpForces.ResumeLayout(false);
            this.grpForces.PerformLayout();
            this.grpMoments.ResumeLayout(false);
            this.grpMoments.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.Label lblPreset;
        private System.Windows.Forms.ComboBox cboPreset;
        private System.Windows.Forms.GroupBox grpForces;
        private System.Windows.Forms.CheckBox chkUx;
        private System.Windows.Forms.CheckBox chkUy;
        private System.Windows.Forms.CheckBox chkUz;
        private System.Windows.Forms.GroupBox grpMoments;
        private System.Windows.Forms.CheckBox chkRx;
        private System.Windows.Forms.CheckBox chkRy;
        private System.Windows.Forms.CheckBox chkRz;
        private System.Windows.Forms.Label lblEffect;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
