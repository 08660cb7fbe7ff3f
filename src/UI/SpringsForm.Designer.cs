namespace SOLLAVIK.Frame3D.UI
{
    partial class SpringsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            grpNodes = new System.Windows.Forms.GroupBox();
            grpMembers = new System.Windows.Forms.GroupBox();
            lblKx = new System.Windows.Forms.Label();
            txtKx = new System.Windows.Forms.TextBox();
            lblKxUnit = new System.Windows.Forms.Label();
            lblKy = new System.Windows.Forms.Label();
            txtKy = new System.Windows.Forms.TextBox();
            lblKyUnit = new System.Windows.Forms.Label();
            lblKz = new System.Windows.Forms.Label();
            txtKz = new System.Windows.Forms.TextBox();
            lblKzUnit = new System.Windows.Forms.Label();
            lblKrx = new System.Windows.Forms.Label();
            txtKrx = new System.Windows.Forms.TextBox();
            lblKrxUnit = new System.Windows.Forms.Label();
            lblKry = new System.Windows.Forms.Label();
            txtKry = new System.Windows.Forms.TextBox();
            lblKryUnit = new System.Windows.Forms.Label();
            lblKrz = new System.Windows.Forms.Label();
            txtKrz = new System.Windows.Forms.TextBox();
            lblKrzUnit = new System.Windows.Forms.Label();
            lblStartMy = new System.Windows.Forms.Label();
            txtStartMy = new System.Windows.Forms.TextBox();
            lblStartMyUnit = new System.Windows.Forms.Label();
            lblStartMz = new System.Windows.Forms.Label();
            txtStartMz = new System.Windows.Forms.TextBox();
            lblStartMzUnit = new System.Windows.Forms.Label();
            lblEndMy = new System.Windows.Forms.Label();
            txtEndMy = new System.Windows.Forms.TextBox();
            lblEndMyUnit = new System.Windows.Forms.Label();
            lblEndMz = new System.Windows.Forms.Label();
            txtEndMz = new System.Windows.Forms.TextBox();
            lblEndMzUnit = new System.Windows.Forms.Label();
            lblNote = new System.Windows.Forms.Label();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            grpNodes.SuspendLayout();
            grpMembers.SuspendLayout();
            SuspendLayout();
            // 
            // grpNodes
            // 
            grpNodes.Controls.Add(lblKx);
            grpNodes.Controls.Add(txtKx);
            grpNodes.Controls.Add(lblKxUnit);
            grpNodes.Controls.Add(lblKy);
            grpNodes.Controls.Add(txtKy);
            grpNodes.Controls.Add(lblKyUnit);
            grpNodes.Controls.Add(lblKz);
            grpNodes.Controls.Add(txtKz);
            grpNodes.Controls.Add(lblKzUnit);
            grpNodes.Controls.Add(lblKrx);
            grpNodes.Controls.Add(txtKrx);
            grpNodes.Controls.Add(lblKrxUnit);
            grpNodes.Controls.Add(lblKry);
            grpNodes.Controls.Add(txtKry);
            grpNodes.Controls.Add(lblKryUnit);
            grpNodes.Controls.Add(lblKrz);
            grpNodes.Controls.Add(txtKrz);
            grpNodes.Controls.Add(lblKrzUnit);
            grpNodes.Location = new System.Drawing.Point(12, 10);
            grpNodes.Name = "grpNodes";
            grpNodes.Size = new System.Drawing.Size(536, 222);
            grpNodes.TabIndex = 0;
            grpNodes.TabStop = false;
            grpNodes.Text = "Spring supports";
            // 
            // grpMembers
            // 
            grpMembers.Controls.Add(lblStartMy);
            grpMembers.Controls.Add(txtStartMy);
            grpMembers.Controls.Add(lblStartMyUnit);
            grpMembers.Controls.Add(lblStartMz);
            grpMembers.Controls.Add(txtStartMz);
            grpMembers.Controls.Add(lblStartMzUnit);
            grpMembers.Controls.Add(lblEndMy);
            grpMembers.Controls.Add(txtEndMy);
            grpMembers.Controls.Add(lblEndMyUnit);
            grpMembers.Controls.Add(lblEndMz);
            grpMembers.Controls.Add(txtEndMz);
            grpMembers.Controls.Add(lblEndMzUnit);
            grpMembers.Location = new System.Drawing.Point(12, 240);
            grpMembers.Name = "grpMembers";
            grpMembers.Size = new System.Drawing.Size(536, 162);
            grpMembers.TabIndex = 1;
            grpMembers.TabStop = false;
            grpMembers.Text = "Semi-rigid member ends";
            // 
            // lblKx
            // 
            lblKx.Location = new System.Drawing.Point(14, 26);
            lblKx.Name = "lblKx";
            lblKx.Size = new System.Drawing.Size(220, 24);
            lblKx.TabIndex = 0;
            lblKx.Text = "kx (along X)";
            lblKx.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtKx
            // 
            txtKx.Location = new System.Drawing.Point(240, 26);
            txtKx.Name = "txtKx";
            txtKx.Size = new System.Drawing.Size(150, 23);
            txtKx.TabIndex = 1;
            // 
            // lblKxUnit
            // 
            lblKxUnit.Location = new System.Drawing.Point(396, 26);
            lblKxUnit.Name = "lblKxUnit";
            lblKxUnit.Size = new System.Drawing.Size(130, 24);
            lblKxUnit.TabIndex = 2;
            lblKxUnit.Text = "unit";
            lblKxUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblKy
            // 
            lblKy.Location = new System.Drawing.Point(14, 56);
            lblKy.Name = "lblKy";
            lblKy.Size = new System.Drawing.Size(220, 24);
            lblKy.TabIndex = 3;
            lblKy.Text = "ky (along Y)";
            lblKy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtKy
            // 
            txtKy.Location = new System.Drawing.Point(240, 56);
            txtKy.Name = "txtKy";
            txtKy.Size = new System.Drawing.Size(150, 23);
            txtKy.TabIndex = 4;
            // 
            // lblKyUnit
            // 
            lblKyUnit.Location = new System.Drawing.Point(396, 56);
            lblKyUnit.Name = "lblKyUnit";
            lblKyUnit.Size = new System.Drawing.Size(130, 24);
            lblKyUnit.TabIndex = 5;
            lblKyUnit.Text = "unit";
            lblKyUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblKz
            // 
            lblKz.Location = new System.Drawing.Point(14, 86);
            lblKz.Name = "lblKz";
            lblKz.Size = new System.Drawing.Size(220, 24);
            lblKz.TabIndex = 6;
            lblKz.Text = "kz (along Z)";
            lblKz.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtKz
            // 
            txtKz.Location = new System.Drawing.Point(240, 86);
            txtKz.Name = "txtKz";
            txtKz.Size = new System.Drawing.Size(150, 23);
            txtKz.TabIndex = 7;
            // 
            // lblKzUnit
            // 
            lblKzUnit.Location = new System.Drawing.Point(396, 86);
            lblKzUnit.Name = "lblKzUnit";
            lblKzUnit.Size = new System.Drawing.Size(130, 24);
            lblKzUnit.TabIndex = 8;
            lblKzUnit.Text = "unit";
            lblKzUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblKrx
            // 
            lblKrx.Location = new System.Drawing.Point(14, 116);
            lblKrx.Name = "lblKrx";
            lblKrx.Size = new System.Drawing.Size(220, 24);
            lblKrx.TabIndex = 9;
            lblKrx.Text = "kθx (about X)";
            lblKrx.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtKrx
            // 
            txtKrx.Location = new System.Drawing.Point(240, 116);
            txtKrx.Name = "txtKrx";
            txtKrx.Size = new System.Drawing.Size(150, 23);
            txtKrx.TabIndex = 10;
            // 
            // lblKrxUnit
            // 
            lblKrxUnit.Location = new System.Drawing.Point(396, 116);
            lblKrxUnit.Name = "lblKrxUnit";
            lblKrxUnit.Size = new System.Drawing.Size(130, 24);
            lblKrxUnit.TabIndex = 11;
            lblKrxUnit.Text = "unit";
            lblKrxUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblKry
            // 
            lblKry.Location = new System.Drawing.Point(14, 146);
            lblKry.Name = "lblKry";
            lblKry.Size = new System.Drawing.Size(220, 24);
            lblKry.TabIndex = 12;
            lblKry.Text = "kθy (about Y)";
            lblKry.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtKry
            // 
            txtKry.Location = new System.Drawing.Point(240, 146);
            txtKry.Name = "txtKry";
            txtKry.Size = new System.Drawing.Size(150, 23);
            txtKry.TabIndex = 13;
            // 
            // lblKryUnit
            // 
            lblKryUnit.Location = new System.Drawing.Point(396, 146);
            lblKryUnit.Name = "lblKryUnit";
            lblKryUnit.Size = new System.Drawing.Size(130, 24);
            lblKryUnit.TabIndex = 14;
            lblKryUnit.Text = "unit";
            lblKryUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblKrz
            // 
            lblKrz.Location = new System.Drawing.Point(14, 176);
            lblKrz.Name = "lblKrz";
            lblKrz.Size = new System.Drawing.Size(220, 24);
            lblKrz.TabIndex = 15;
            lblKrz.Text = "kθz (about Z)";
            lblKrz.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtKrz
            // 
            txtKrz.Location = new System.Drawing.Point(240, 176);
            txtKrz.Name = "txtKrz";
            txtKrz.Size = new System.Drawing.Size(150, 23);
            txtKrz.TabIndex = 16;
            // 
            // lblKrzUnit
            // 
            lblKrzUnit.Location = new System.Drawing.Point(396, 176);
            lblKrzUnit.Name = "lblKrzUnit";
            lblKrzUnit.Size = new System.Drawing.Size(130, 24);
            lblKrzUnit.TabIndex = 17;
            lblKrzUnit.Text = "unit";
            lblKrzUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStartMy
            // 
            lblStartMy.Location = new System.Drawing.Point(14, 26);
            lblStartMy.Name = "lblStartMy";
            lblStartMy.Size = new System.Drawing.Size(220, 24);
            lblStartMy.TabIndex = 0;
            lblStartMy.Text = "Start: about local y (My)";
            lblStartMy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtStartMy
            // 
            txtStartMy.Location = new System.Drawing.Point(240, 26);
            txtStartMy.Name = "txtStartMy";
            txtStartMy.Size = new System.Drawing.Size(150, 23);
            txtStartMy.TabIndex = 1;
            // 
            // lblStartMyUnit
            // 
            lblStartMyUnit.Location = new System.Drawing.Point(396, 26);
            lblStartMyUnit.Name = "lblStartMyUnit";
            lblStartMyUnit.Size = new System.Drawing.Size(130, 24);
            lblStartMyUnit.TabIndex = 2;
            lblStartMyUnit.Text = "unit";
            lblStartMyUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStartMz
            // 
            lblStartMz.Location = new System.Drawing.Point(14, 56);
            lblStartMz.Name = "lblStartMz";
            lblStartMz.Size = new System.Drawing.Size(220, 24);
            lblStartMz.TabIndex = 3;
            lblStartMz.Text = "Start: about local z (Mz)";
            lblStartMz.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtStartMz
            // 
            txtStartMz.Location = new System.Drawing.Point(240, 56);
            txtStartMz.Name = "txtStartMz";
            txtStartMz.Size = new System.Drawing.Size(150, 23);
            txtStartMz.TabIndex = 4;
            // 
            // lblStartMzUnit
            // 
            lblStartMzUnit.Location = new System.Drawing.Point(396, 56);
            lblStartMzUnit.Name = "lblStartMzUnit";
            lblStartMzUnit.Size = new System.Drawing.Size(130, 24);
            lblStartMzUnit.TabIndex = 5;
            lblStartMzUnit.Text = "unit";
            lblStartMzUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblEndMy
            // 
            lblEndMy.Location = new System.Drawing.Point(14, 86);
            lblEndMy.Name = "lblEndMy";
            lblEndMy.Size = new System.Drawing.Size(220, 24);
            lblEndMy.TabIndex = 6;
            lblEndMy.Text = "End: about local y (My)";
            lblEndMy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtEndMy
            // 
            txtEndMy.Location = new System.Drawing.Point(240, 86);
            txtEndMy.Name = "txtEndMy";
            txtEndMy.Size = new System.Drawing.Size(150, 23);
            txtEndMy.TabIndex = 7;
            // 
            // lblEndMyUnit
            // 
            lblEndMyUnit.Location = new System.Drawing.Point(396, 86);
            lblEndMyUnit.Name = "lblEndMyUnit";
            lblEndMyUnit.Size = new System.Drawing.Size(130, 24);
            lblEndMyUnit.TabIndex = 8;
            lblEndMyUnit.Text = "unit";
            lblEndMyUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblEndMz
            // 
            lblEndMz.Location = new System.Drawing.Point(14, 116);
            lblEndMz.Name = "lblEndMz";
            lblEndMz.Size = new System.Drawing.Size(220, 24);
            lblEndMz.TabIndex = 9;
            lblEndMz.Text = "End: about local z (Mz)";
            lblEndMz.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtEndMz
            // 
            txtEndMz.Location = new System.Drawing.Point(240, 116);
            txtEndMz.Name = "txtEndMz";
            txtEndMz.Size = new System.Drawing.Size(150, 23);
            txtEndMz.TabIndex = 10;
            // 
            // lblEndMzUnit
            // 
            lblEndMzUnit.Location = new System.Drawing.Point(396, 116);
            lblEndMzUnit.Name = "lblEndMzUnit";
            lblEndMzUnit.Size = new System.Drawing.Size(130, 24);
            lblEndMzUnit.TabIndex = 11;
            lblEndMzUnit.Text = "unit";
            lblEndMzUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblNote
            // 
            lblNote.ForeColor = System.Drawing.Color.DimGray;
            lblNote.Location = new System.Drawing.Point(14, 408);
            lblNote.Name = "lblNote";
            lblNote.Size = new System.Drawing.Size(360, 50);
            lblNote.TabIndex = 2;
            lblNote.Text = "0 = no spring. A spring replaces the fixity (node) or the hinge (member end) in its direction. Empty = keep the different values.";
            // 
            // btnOk
            // 
            btnOk.Location = new System.Drawing.Point(380, 426);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(80, 28);
            btnOk.TabIndex = 3;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += OkButton_Click;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(468, 426);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(80, 28);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // SpringsForm
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(560, 470);
            Controls.Add(grpNodes);
            Controls.Add(grpMembers);
            Controls.Add(lblNote);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            Font = new System.Drawing.Font("Segoe UI", 9F);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SpringsForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Springs";
            grpNodes.ResumeLayout(false);
            grpNodes.PerformLayout();
            grpMembers.ResumeLayout(false);
            grpMembers.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox grpNodes;
        private System.Windows.Forms.GroupBox grpMembers;
        private System.Windows.Forms.Label lblKx; private System.Windows.Forms.TextBox txtKx; private System.Windows.Forms.Label lblKxUnit;
        private System.Windows.Forms.Label lblKy; private System.Windows.Forms.TextBox txtKy; private System.Windows.Forms.Label lblKyUnit;
        private System.Windows.Forms.Label lblKz; private System.Windows.Forms.TextBox txtKz; private System.Windows.Forms.Label lblKzUnit;
        private System.Windows.Forms.Label lblKrx; private System.Windows.Forms.TextBox txtKrx; private System.Windows.Forms.Label lblKrxUnit;
        private System.Windows.Forms.Label lblKry; private System.Windows.Forms.TextBox txtKry; private System.Windows.Forms.Label lblKryUnit;
        private System.Windows.Forms.Label lblKrz; private System.Windows.Forms.TextBox txtKrz; private System.Windows.Forms.Label lblKrzUnit;
        private System.Windows.Forms.Label lblStartMy; private System.Windows.Forms.TextBox txtStartMy; private System.Windows.Forms.Label lblStartMyUnit;
        private System.Windows.Forms.Label lblStartMz; private System.Windows.Forms.TextBox txtStartMz; private System.Windows.Forms.Label lblStartMzUnit;
        private System.Windows.Forms.Label lblEndMy; private System.Windows.Forms.TextBox txtEndMy; private System.Windows.Forms.Label lblEndMyUnit;
        private System.Windows.Forms.Label lblEndMz; private System.Windows.Forms.TextBox txtEndMz; private System.Windows.Forms.Label lblEndMzUnit;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
