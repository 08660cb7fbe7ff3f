namespace SOLLAVIK.Frame3D.UI
{
    partial class StudWallForm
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
            this.chkStudWall = new System.Windows.Forms.CheckBox();
            this.lblStud = new System.Windows.Forms.Label();
            this.cboStud = new System.Windows.Forms.ComboBox();
            this.unitStud = new System.Windows.Forms.Label();
            this.lblSpacing = new System.Windows.Forms.Label();
            this.txtSpacing = new System.Windows.Forms.TextBox();
            this.unitSpacing = new System.Windows.Forms.Label();
            this.lblEndStuds = new System.Windows.Forms.Label();
            this.cboEndStuds = new System.Windows.Forms.ComboBox();
            this.unitEndStuds = new System.Windows.Forms.Label();
            this.lblSheathing = new System.Windows.Forms.Label();
            this.txtSheathing = new System.Windows.Forms.TextBox();
            this.unitSheathing = new System.Windows.Forms.Label();
            this.lblFaces = new System.Windows.Forms.Label();
            this.cboFaces = new System.Windows.Forms.ComboBox();
            this.unitFaces = new System.Windows.Forms.Label();
            this.lblGa = new System.Windows.Forms.Label();
            this.txtGa = new System.Windows.Forms.TextBox();
            this.unitGa = new System.Windows.Forms.Label();
            this.chkPlates = new System.Windows.Forms.CheckBox();
            this.noteLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tips = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // chkStudWall
            // 
            this.chkStudWall.AutoSize = true;
            this.chkStudWall.Location = new System.Drawing.Point(12, 14);
            this.chkStudWall.Name = "chkStudWall";
            this.chkStudWall.Text = "Stud Wall";
            this.chkStudWall.UseVisualStyleBackColor = true;
            this.chkStudWall.CheckedChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.chkStudWall, "Make this section a timber stud wall: the area is the sheathing and the studs are made automatically.");
            // 
            // lblStud
            // 
            this.lblStud.AutoSize = true;
            this.lblStud.Location = new System.Drawing.Point(12, 49);
            this.lblStud.Name = "lblStud";
            this.lblStud.Text = "Stud";
            // 
            // cboStud
            // 
            this.cboStud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStud.Location = new System.Drawing.Point(110, 46);
            this.cboStud.Name = "cboStud";
            this.cboStud.Size = new System.Drawing.Size(170, 23);
            this.cboStud.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.cboStud, "The section of one stud (a rectangular timber section from Properties → Sections, e.g. 2X6).");
            // 
            // unitStud
            // 
            this.unitStud.AutoSize = true;
            this.unitStud.Location = new System.Drawing.Point(286, 49);
            this.unitStud.Name = "unitStud";
            this.unitStud.Text = "";
            // 
            // lblSpacing
            // 
            this.lblSpacing.AutoSize = true;
            this.lblSpacing.Location = new System.Drawing.Point(12, 81);
            this.lblSpacing.Name = "lblSpacing";
            this.lblSpacing.Text = "Spacing";
            // 
            // txtSpacing
            // 
            this.txtSpacing.Location = new System.Drawing.Point(110, 78);
            this.txtSpacing.Name = "txtSpacing";
            this.txtSpacing.Size = new System.Drawing.Size(170, 23);
            this.txtSpacing.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtSpacing.TextChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.txtSpacing, "Stud spacing, centre to centre (typically 16 or 24 in).");
            // 
            // unitSpacing
            // 
            this.unitSpacing.AutoSize = true;
            this.unitSpacing.Location = new System.Drawing.Point(286, 81);
            this.unitSpacing.Name = "unitSpacing";
            this.unitSpacing.Text = "";
            // 
            // lblEndStuds
            // 
            this.lblEndStuds.AutoSize = true;
            this.lblEndStuds.Location = new System.Drawing.Point(12, 113);
            this.lblEndStuds.Name = "lblEndStuds";
            this.lblEndStuds.Text = "End Posts";
            // 
            // cboEndStuds
            // 
            this.cboEndStuds.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboEndStuds.Location = new System.Drawing.Point(110, 110);
            this.cboEndStuds.Name = "cboEndStuds";
            this.cboEndStuds.Size = new System.Drawing.Size(170, 23);
            this.cboEndStuds.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.cboEndStuds, "Studs at each end of the wall and beside each opening, made as one built-up post.");
            // 
            // unitEndStuds
            // 
            this.unitEndStuds.AutoSize = true;
            this.unitEndStuds.Location = new System.Drawing.Point(286, 113);
            this.unitEndStuds.Name = "unitEndStuds";
            this.unitEndStuds.Text = "";
            // 
            // lblSheathing
            // 
            this.lblSheathing.AutoSize = true;
            this.lblSheathing.Location = new System.Drawing.Point(12, 145);
            this.lblSheathing.Name = "lblSheathing";
            this.lblSheathing.Text = "Sheathing";
            // 
            // txtSheathing
            // 
            this.txtSheathing.Location = new System.Drawing.Point(110, 142);
            this.txtSheathing.Name = "txtSheathing";
            this.txtSheathing.Size = new System.Drawing.Size(170, 23);
            this.txtSheathing.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtSheathing.TextChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.txtSheathing, "Thickness of the sheathing panel on one face (e.g. 15/32 in = 0.469 in).");
            // 
            // unitSheathing
            // 
            this.unitSheathing.AutoSize = true;
            this.unitSheathing.Location = new System.Drawing.Point(286, 145);
            this.unitSheathing.Name = "unitSheathing";
            this.unitSheathing.Text = "";
            // 
            // lblFaces
            // 
            this.lblFaces.AutoSize = true;
            this.lblFaces.Location = new System.Drawing.Point(12, 177);
            this.lblFaces.Name = "lblFaces";
            this.lblFaces.Text = "Faces";
            // 
            // cboFaces
            // 
            this.cboFaces.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFaces.Location = new System.Drawing.Point(110, 174);
            this.cboFaces.Name = "cboFaces";
            this.cboFaces.Size = new System.Drawing.Size(170, 23);
            this.cboFaces.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.cboFaces, "Sheathing on one face or on both faces. The shell thickness is faces × sheathing.");
            // 
            // unitFaces
            // 
            this.unitFaces.AutoSize = true;
            this.unitFaces.Location = new System.Drawing.Point(286, 177);
            this.unitFaces.Name = "unitFaces";
            this.unitFaces.Text = "";
            // 
            // lblGa
            // 
            this.lblGa.AutoSize = true;
            this.lblGa.Location = new System.Drawing.Point(12, 209);
            this.lblGa.Name = "lblGa";
            this.lblGa.Text = "Ga";
            // 
            // txtGa
            // 
            this.txtGa.Location = new System.Drawing.Point(110, 206);
            this.txtGa.Name = "txtGa";
            this.txtGa.Size = new System.Drawing.Size(170, 23);
            this.txtGa.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtGa.TextChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.txtGa, "Apparent shear stiffness of one sheathed face, AWC SDPWS Table 4.3A (depends on the panel and the nailing). 0 = use the material E.");
            // 
            // unitGa
            // 
            this.unitGa.AutoSize = true;
            this.unitGa.Location = new System.Drawing.Point(286, 209);
            this.unitGa.Name = "unitGa";
            this.unitGa.Text = "";
            // 
            // chkPlates
            // 
            this.chkPlates.AutoSize = true;
            this.chkPlates.Location = new System.Drawing.Point(110, 240);
            this.chkPlates.Name = "chkPlates";
            this.chkPlates.Text = "Plates";
            this.chkPlates.UseVisualStyleBackColor = true;
            this.chkPlates.CheckedChanged += new System.EventHandler(this.Field_Changed);
            this.tips.SetToolTip(this.chkPlates, "Make a bottom plate and a double top plate along the wall.");
            // 
            // infoLabel
            // 
            this.infoLabel.Location = new System.Drawing.Point(12, 270);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(330, 34);
            this.infoLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            // 
            // noteLabel
            // 
            this.noteLabel.Location = new System.Drawing.Point(12, 310);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(330, 15);
            this.noteLabel.Visible = false;
            this.noteLabel.Text = "A stud wall is a vertical area whose shell section is a stud wall. The area is the sheathing: its thickness is faces × sheathing, and its stiffness in the analysis comes from Ga (AWC SDPWS 4.3.2), so the studs carry the gravity load as in a real nailed wall. The program makes the studs every Spacing from the start of the wall, an end post at each end and beside each opening, and the plates, as members of the model. They are designed to NDS like any timber member: pinned at both ends, the sheathing braces their weak axis (12 in), and Cr = 1.15 when the spacing is 24 in or less. You cannot select them: click the wall instead. They are made again whenever the wall or this section changes. Wind on the wall: give the area a pressure. A new node on a wall edge whose two corners are supported gets the same supports (e.g. the whole bottom of a wall standing on supported corners).";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(170, 310);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 27);
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(260, 310);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 27);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // tips
            // 
            this.tips.AutoPopDelay = 15000;
            this.tips.InitialDelay = 400;
            this.tips.ReshowDelay = 100;
            // 
            // StudWallForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(354, 350);
            this.Controls.Add(this.chkStudWall);
            this.Controls.Add(this.chkPlates);
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.lblStud);
            this.Controls.Add(this.cboStud);
            this.Controls.Add(this.unitStud);
            this.Controls.Add(this.lblSpacing);
            this.Controls.Add(this.txtSpacing);
            this.Controls.Add(this.unitSpacing);
            this.Controls.Add(this.lblEndStuds);
            this.Controls.Add(this.cboEndStuds);
            this.Controls.Add(this.unitEndStuds);
            this.Controls.Add(this.lblSheathing);
            this.Controls.Add(this.txtSheathing);
            this.Controls.Add(this.unitSheathing);
            this.Controls.Add(this.lblFaces);
            this.Controls.Add(this.cboFaces);
            this.Controls.Add(this.unitFaces);
            this.Controls.Add(this.lblGa);
            this.Controls.Add(this.txtGa);
            this.Controls.Add(this.unitGa);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StudWallForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Stud Wall";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox chkStudWall;
        private System.Windows.Forms.ComboBox cboStud;
        private System.Windows.Forms.TextBox txtSpacing;
        private System.Windows.Forms.ComboBox cboEndStuds;
        private System.Windows.Forms.TextBox txtSheathing;
        private System.Windows.Forms.ComboBox cboFaces;
        private System.Windows.Forms.TextBox txtGa;
        private System.Windows.Forms.CheckBox chkPlates;
        private System.Windows.Forms.Label noteLabel;
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label lblStud;
        private System.Windows.Forms.Label unitStud;
        private System.Windows.Forms.Label lblSpacing;
        private System.Windows.Forms.Label unitSpacing;
        private System.Windows.Forms.Label lblEndStuds;
        private System.Windows.Forms.Label unitEndStuds;
        private System.Windows.Forms.Label lblSheathing;
        private System.Windows.Forms.Label unitSheathing;
        private System.Windows.Forms.Label lblFaces;
        private System.Windows.Forms.Label unitFaces;
        private System.Windows.Forms.Label lblGa;
        private System.Windows.Forms.Label unitGa;
        private System.Windows.Forms.ToolTip tips;
    }
}
