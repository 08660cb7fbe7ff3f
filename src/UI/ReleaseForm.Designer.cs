using System;
using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    partial class ReleaseForm
    {
        private GroupBox startGroup;
        private GroupBox endGroup;
        private CheckBox sMzCheck;
        private TextBox sMzBox;
        private Label sMzUnit;
        private CheckBox sMyCheck;
        private TextBox sMyBox;
        private Label sMyUnit;
        private CheckBox sTCheck;
        private TextBox sTBox;
        private Label sTUnit;
        private CheckBox sNCheck;
        private TextBox sNBox;
        private Label sNUnit;
        private CheckBox sVyCheck;
        private TextBox sVyBox;
        private Label sVyUnit;
        private CheckBox sVzCheck;
        private TextBox sVzBox;
        private Label sVzUnit;
        private CheckBox eMzCheck;
        private TextBox eMzBox;
        private Label eMzUnit;
        private CheckBox eMyCheck;
        private TextBox eMyBox;
        private Label eMyUnit;
        private CheckBox eTCheck;
        private TextBox eTBox;
        private Label eTUnit;
        private CheckBox eNCheck;
        private TextBox eNBox;
        private Label eNUnit;
        private CheckBox eVyCheck;
        private TextBox eVyBox;
        private Label eVyUnit;
        private CheckBox eVzCheck;
        private TextBox eVzBox;
        private Label eVzUnit;
        private Label noteLabel;
        private Button okButton;
        private Button cancelButton;
        private ToolTip tips;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.startGroup = new System.Windows.Forms.GroupBox();
            this.endGroup = new System.Windows.Forms.GroupBox();
            this.sMzCheck = new System.Windows.Forms.CheckBox();
            this.sMzBox = new System.Windows.Forms.TextBox();
            this.sMzUnit = new System.Windows.Forms.Label();
            this.sMyCheck = new System.Windows.Forms.CheckBox();
            this.sMyBox = new System.Windows.Forms.TextBox();
            this.sMyUnit = new System.Windows.Forms.Label();
            this.sTCheck = new System.Windows.Forms.CheckBox();
            this.sTBox = new System.Windows.Forms.TextBox();
            this.sTUnit = new System.Windows.Forms.Label();
            this.sNCheck = new System.Windows.Forms.CheckBox();
            this.sNBox = new System.Windows.Forms.TextBox();
            this.sNUnit = new System.Windows.Forms.Label();
            this.sVyCheck = new System.Windows.Forms.CheckBox();
            this.sVyBox = new System.Windows.Forms.TextBox();
            this.sVyUnit = new System.Windows.Forms.Label();
            this.sVzCheck = new System.Windows.Forms.CheckBox();
            this.sVzBox = new System.Windows.Forms.TextBox();
            this.sVzUnit = new System.Windows.Forms.Label();
            this.eMzCheck = new System.Windows.Forms.CheckBox();
            this.eMzBox = new System.Windows.Forms.TextBox();
            this.eMzUnit = new System.Windows.Forms.Label();
            this.eMyCheck = new System.Windows.Forms.CheckBox();
            this.eMyBox = new System.Windows.Forms.TextBox();
            this.eMyUnit = new System.Windows.Forms.Label();
            this.eTCheck = new System.Windows.Forms.CheckBox();
            this.eTBox = new System.Windows.Forms.TextBox();
            this.eTUnit = new System.Windows.Forms.Label();
            this.eNCheck = new System.Windows.Forms.CheckBox();
            this.eNBox = new System.Windows.Forms.TextBox();
            this.eNUnit = new System.Windows.Forms.Label();
            this.eVyCheck = new System.Windows.Forms.CheckBox();
            this.eVyBox = new System.Windows.Forms.TextBox();
            this.eVyUnit = new System.Windows.Forms.Label();
            this.eVzCheck = new System.Windows.Forms.CheckBox();
            this.eVzBox = new System.Windows.Forms.TextBox();
            this.eVzUnit = new System.Windows.Forms.Label();
            this.noteLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tips = new System.Windows.Forms.ToolTip(this.components);
            this.startGroup.SuspendLayout();
            this.endGroup.SuspendLayout();
            this.SuspendLayout();
            //
            // startGroup
            //
            this.startGroup.Controls.Add(this.sMzCheck);
            this.startGroup.Controls.Add(this.sMzBox);
            this.startGroup.Controls.Add(this.sMzUnit);
            this.startGroup.Controls.Add(this.sMyCheck);
            this.startGroup.Controls.Add(this.sMyBox);
            this.startGroup.Controls.Add(this.sMyUnit);
            this.startGroup.Controls.Add(this.sTCheck);
            this.startGroup.Controls.Add(this.sTBox);
            this.startGroup.Controls.Add(this.sTUnit);
            this.startGroup.Controls.Add(this.sNCheck);
            this.startGroup.Controls.Add(this.sNBox);
            this.startGroup.Controls.Add(this.sNUnit);
            this.startGroup.Controls.Add(this.sVyCheck);
            this.startGroup.Controls.Add(this.sVyBox);
            this.startGroup.Controls.Add(this.sVyUnit);
            this.startGroup.Controls.Add(this.sVzCheck);
            this.startGroup.Controls.Add(this.sVzBox);
            this.startGroup.Controls.Add(this.sVzUnit);
            this.startGroup.Location = new System.Drawing.Point(12, 12);
            this.startGroup.Name = "startGroup";
            this.startGroup.Size = new System.Drawing.Size(300, 212);
            this.startGroup.TabIndex = 0;
            this.startGroup.TabStop = false;
            this.startGroup.Text = "Start";
            //
            // sMz
            //
            this.sMzCheck.AutoSize = true;
            this.sMzCheck.Location = new System.Drawing.Point(12, 28);
            this.sMzCheck.Name = "sMzCheck";
            this.sMzCheck.Size = new System.Drawing.Size(130, 19);
            this.sMzCheck.TabIndex = 0;
            this.sMzCheck.Text = "Mz (Major Moment)";
            this.sMzCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.sMzCheck, "Moment about the local z axis (major axis). Mz + My = moment hinge.");
            this.sMzBox.Enabled = false;
            this.sMzBox.Location = new System.Drawing.Point(148, 26);
            this.sMzBox.Name = "sMzBox";
            this.sMzBox.Size = new System.Drawing.Size(70, 23);
            this.sMzBox.TabIndex = 1;
            this.sMzBox.Text = "0";
            this.sMzBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.sMzBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.sMzUnit.AutoSize = true;
            this.sMzUnit.Enabled = false;
            this.sMzUnit.Location = new System.Drawing.Point(222, 30);
            this.sMzUnit.Name = "sMzUnit";
            this.sMzUnit.Size = new System.Drawing.Size(60, 15);
            this.sMzUnit.TabIndex = 20;
            this.sMzUnit.Text = "kN·m/rad";
            this.sMyCheck.AutoSize = true;
            this.sMyCheck.Location = new System.Drawing.Point(12, 58);
            this.sMyCheck.Name = "sMyCheck";
            this.sMyCheck.Size = new System.Drawing.Size(130, 19);
            this.sMyCheck.TabIndex = 2;
            this.sMyCheck.Text = "My (Minor Moment)";
            this.sMyCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.sMyCheck, "Moment about the local y axis (minor axis). Mz + My = moment hinge.");
            this.sMyBox.Enabled = false;
            this.sMyBox.Location = new System.Drawing.Point(148, 56);
            this.sMyBox.Name = "sMyBox";
            this.sMyBox.Size = new System.Drawing.Size(70, 23);
            this.sMyBox.TabIndex = 3;
            this.sMyBox.Text = "0";
            this.sMyBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.sMyBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.sMyUnit.AutoSize = true;
            this.sMyUnit.Enabled = false;
            this.sMyUnit.Location = new System.Drawing.Point(222, 60);
            this.sMyUnit.Name = "sMyUnit";
            this.sMyUnit.Size = new System.Drawing.Size(60, 15);
            this.sMyUnit.TabIndex = 20;
            this.sMyUnit.Text = "kN·m/rad";
            this.sTCheck.AutoSize = true;
            this.sTCheck.Location = new System.Drawing.Point(12, 88);
            this.sTCheck.Name = "sTCheck";
            this.sTCheck.Size = new System.Drawing.Size(130, 19);
            this.sTCheck.TabIndex = 4;
            this.sTCheck.Text = "T (Torsion)";
            this.sTCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.sTCheck, "Torsion. With Mz + My = ball joint.");
            this.sTBox.Enabled = false;
            this.sTBox.Location = new System.Drawing.Point(148, 86);
            this.sTBox.Name = "sTBox";
            this.sTBox.Size = new System.Drawing.Size(70, 23);
            this.sTBox.TabIndex = 5;
            this.sTBox.Text = "0";
            this.sTBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.sTBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.sTUnit.AutoSize = true;
            this.sTUnit.Enabled = false;
            this.sTUnit.Location = new System.Drawing.Point(222, 90);
            this.sTUnit.Name = "sTUnit";
            this.sTUnit.Size = new System.Drawing.Size(60, 15);
            this.sTUnit.TabIndex = 20;
            this.sTUnit.Text = "kN·m/rad";
            this.sNCheck.AutoSize = true;
            this.sNCheck.Location = new System.Drawing.Point(12, 118);
            this.sNCheck.Name = "sNCheck";
            this.sNCheck.Size = new System.Drawing.Size(130, 19);
            this.sNCheck.TabIndex = 6;
            this.sNCheck.Text = "N (Axial)";
            this.sNCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.sNCheck, "Axial force. Do not release it at both ends unless the member is held otherwise.");
            this.sNBox.Enabled = false;
            this.sNBox.Location = new System.Drawing.Point(148, 116);
            this.sNBox.Name = "sNBox";
            this.sNBox.Size = new System.Drawing.Size(70, 23);
            this.sNBox.TabIndex = 7;
            this.sNBox.Text = "0";
            this.sNBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.sNBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.sNUnit.AutoSize = true;
            this.sNUnit.Enabled = false;
            this.sNUnit.Location = new System.Drawing.Point(222, 120);
            this.sNUnit.Name = "sNUnit";
            this.sNUnit.Size = new System.Drawing.Size(60, 15);
            this.sNUnit.TabIndex = 20;
            this.sNUnit.Text = "kN/m";
            this.sVyCheck.AutoSize = true;
            this.sVyCheck.Location = new System.Drawing.Point(12, 148);
            this.sVyCheck.Name = "sVyCheck";
            this.sVyCheck.Size = new System.Drawing.Size(130, 19);
            this.sVyCheck.TabIndex = 8;
            this.sVyCheck.Text = "Vy (Shear y)";
            this.sVyCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.sVyCheck, "Shear along the local y axis. Do not release it at both ends unless the member is held otherwise.");
            this.sVyBox.Enabled = false;
            this.sVyBox.Location = new System.Drawing.Point(148, 146);
            this.sVyBox.Name = "sVyBox";
            this.sVyBox.Size = new System.Drawing.Size(70, 23);
            this.sVyBox.TabIndex = 9;
            this.sVyBox.Text = "0";
            this.sVyBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.sVyBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.sVyUnit.AutoSize = true;
            this.sVyUnit.Enabled = false;
            this.sVyUnit.Location = new System.Drawing.Point(222, 150);
            this.sVyUnit.Name = "sVyUnit";
            this.sVyUnit.Size = new System.Drawing.Size(60, 15);
            this.sVyUnit.TabIndex = 20;
            this.sVyUnit.Text = "kN/m";
            this.sVzCheck.AutoSize = true;
            this.sVzCheck.Location = new System.Drawing.Point(12, 178);
            this.sVzCheck.Name = "sVzCheck";
            this.sVzCheck.Size = new System.Drawing.Size(130, 19);
            this.sVzCheck.TabIndex = 10;
            this.sVzCheck.Text = "Vz (Shear z)";
            this.sVzCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.sVzCheck, "Shear along the local z axis. Do not release it at both ends unless the member is held otherwise.");
            this.sVzBox.Enabled = false;
            this.sVzBox.Location = new System.Drawing.Point(148, 176);
            this.sVzBox.Name = "sVzBox";
            this.sVzBox.Size = new System.Drawing.Size(70, 23);
            this.sVzBox.TabIndex = 11;
            this.sVzBox.Text = "0";
            this.sVzBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.sVzBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.sVzUnit.AutoSize = true;
            this.sVzUnit.Enabled = false;
            this.sVzUnit.Location = new System.Drawing.Point(222, 180);
            this.sVzUnit.Name = "sVzUnit";
            this.sVzUnit.Size = new System.Drawing.Size(60, 15);
            this.sVzUnit.TabIndex = 20;
            this.sVzUnit.Text = "kN/m";
            //
            // endGroup
            //
            this.endGroup.Controls.Add(this.eMzCheck);
            this.endGroup.Controls.Add(this.eMzBox);
            this.endGroup.Controls.Add(this.eMzUnit);
            this.endGroup.Controls.Add(this.eMyCheck);
            this.endGroup.Controls.Add(this.eMyBox);
            this.endGroup.Controls.Add(this.eMyUnit);
            this.endGroup.Controls.Add(this.eTCheck);
            this.endGroup.Controls.Add(this.eTBox);
            this.endGroup.Controls.Add(this.eTUnit);
            this.endGroup.Controls.Add(this.eNCheck);
            this.endGroup.Controls.Add(this.eNBox);
            this.endGroup.Controls.Add(this.eNUnit);
            this.endGroup.Controls.Add(this.eVyCheck);
            this.endGroup.Controls.Add(this.eVyBox);
            this.endGroup.Controls.Add(this.eVyUnit);
            this.endGroup.Controls.Add(this.eVzCheck);
            this.endGroup.Controls.Add(this.eVzBox);
            this.endGroup.Controls.Add(this.eVzUnit);
            this.endGroup.Location = new System.Drawing.Point(324, 12);
            this.endGroup.Name = "endGroup";
            this.endGroup.Size = new System.Drawing.Size(300, 212);
            this.endGroup.TabIndex = 1;
            this.endGroup.TabStop = false;
            this.endGroup.Text = "End";
            //
            // eMz
            //
            this.eMzCheck.AutoSize = true;
            this.eMzCheck.Location = new System.Drawing.Point(12, 28);
            this.eMzCheck.Name = "eMzCheck";
            this.eMzCheck.Size = new System.Drawing.Size(130, 19);
            this.eMzCheck.TabIndex = 0;
            this.eMzCheck.Text = "Mz (Major Moment)";
            this.eMzCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.eMzCheck, "Moment about the local z axis (major axis). Mz + My = moment hinge.");
            this.eMzBox.Enabled = false;
            this.eMzBox.Location = new System.Drawing.Point(148, 26);
            this.eMzBox.Name = "eMzBox";
            this.eMzBox.Size = new System.Drawing.Size(70, 23);
            this.eMzBox.TabIndex = 1;
            this.eMzBox.Text = "0";
            this.eMzBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.eMzBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.eMzUnit.AutoSize = true;
            this.eMzUnit.Enabled = false;
            this.eMzUnit.Location = new System.Drawing.Point(222, 30);
            this.eMzUnit.Name = "eMzUnit";
            this.eMzUnit.Size = new System.Drawing.Size(60, 15);
            this.eMzUnit.TabIndex = 20;
            this.eMzUnit.Text = "kN·m/rad";
            this.eMyCheck.AutoSize = true;
            this.eMyCheck.Location = new System.Drawing.Point(12, 58);
            this.eMyCheck.Name = "eMyCheck";
            this.eMyCheck.Size = new System.Drawing.Size(130, 19);
            this.eMyCheck.TabIndex = 2;
            this.eMyCheck.Text = "My (Minor Moment)";
            this.eMyCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.eMyCheck, "Moment about the local y axis (minor axis). Mz + My = moment hinge.");
            this.eMyBox.Enabled = false;
            this.eMyBox.Location = new System.Drawing.Point(148, 56);
            this.eMyBox.Name = "eMyBox";
            this.eMyBox.Size = new System.Drawing.Size(70, 23);
            this.eMyBox.TabIndex = 3;
            this.eMyBox.Text = "0";
            this.eMyBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.eMyBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.eMyUnit.AutoSize = true;
            this.eMyUnit.Enabled = false;
            this.eMyUnit.Location = new System.Drawing.Point(222, 60);
            this.eMyUnit.Name = "eMyUnit";
            this.eMyUnit.Size = new System.Drawing.Size(60, 15);
            this.eMyUnit.TabIndex = 20;
            this.eMyUnit.Text = "kN·m/rad";
            this.eTCheck.AutoSize = true;
            this.eTCheck.Location = new System.Drawing.Point(12, 88);
            this.eTCheck.Name = "eTCheck";
            this.eTCheck.Size = new System.Drawing.Size(130, 19);
            this.eTCheck.TabIndex = 4;
            this.eTCheck.Text = "T (Torsion)";
            this.eTCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.eTCheck, "Torsion. With Mz + My = ball joint.");
            this.eTBox.Enabled = false;
            this.eTBox.Location = new System.Drawing.Point(148, 86);
            this.eTBox.Name = "eTBox";
            this.eTBox.Size = new System.Drawing.Size(70, 23);
            this.eTBox.TabIndex = 5;
            this.eTBox.Text = "0";
            this.eTBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.eTBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.eTUnit.AutoSize = true;
            this.eTUnit.Enabled = false;
            this.eTUnit.Location = new System.Drawing.Point(222, 90);
            this.eTUnit.Name = "eTUnit";
            this.eTUnit.Size = new System.Drawing.Size(60, 15);
            this.eTUnit.TabIndex = 20;
            this.eTUnit.Text = "kN·m/rad";
            this.eNCheck.AutoSize = true;
            this.eNCheck.Location = new System.Drawing.Point(12, 118);
            this.eNCheck.Name = "eNCheck";
            this.eNCheck.Size = new System.Drawing.Size(130, 19);
            this.eNCheck.TabIndex = 6;
            this.eNCheck.Text = "N (Axial)";
            this.eNCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.eNCheck, "Axial force. Do not release it at both ends unless the member is held otherwise.");
            this.eNBox.Enabled = false;
            this.eNBox.Location = new System.Drawing.Point(148, 116);
            this.eNBox.Name = "eNBox";
            this.eNBox.Size = new System.Drawing.Size(70, 23);
            this.eNBox.TabIndex = 7;
            this.eNBox.Text = "0";
            this.eNBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.eNBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.eNUnit.AutoSize = true;
            this.eNUnit.Enabled = false;
            this.eNUnit.Location = new System.Drawing.Point(222, 120);
            this.eNUnit.Name = "eNUnit";
            this.eNUnit.Size = new System.Drawing.Size(60, 15);
            this.eNUnit.TabIndex = 20;
            this.eNUnit.Text = "kN/m";
            this.eVyCheck.AutoSize = true;
            this.eVyCheck.Location = new System.Drawing.Point(12, 148);
            this.eVyCheck.Name = "eVyCheck";
            this.eVyCheck.Size = new System.Drawing.Size(130, 19);
            this.eVyCheck.TabIndex = 8;
            this.eVyCheck.Text = "Vy (Shear y)";
            this.eVyCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.eVyCheck, "Shear along the local y axis. Do not release it at both ends unless the member is held otherwise.");
            this.eVyBox.Enabled = false;
            this.eVyBox.Location = new System.Drawing.Point(148, 146);
            this.eVyBox.Name = "eVyBox";
            this.eVyBox.Size = new System.Drawing.Size(70, 23);
            this.eVyBox.TabIndex = 9;
            this.eVyBox.Text = "0";
            this.eVyBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.eVyBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.eVyUnit.AutoSize = true;
            this.eVyUnit.Enabled = false;
            this.eVyUnit.Location = new System.Drawing.Point(222, 150);
            this.eVyUnit.Name = "eVyUnit";
            this.eVyUnit.Size = new System.Drawing.Size(60, 15);
            this.eVyUnit.TabIndex = 20;
            this.eVyUnit.Text = "kN/m";
            this.eVzCheck.AutoSize = true;
            this.eVzCheck.Location = new System.Drawing.Point(12, 178);
            this.eVzCheck.Name = "eVzCheck";
            this.eVzCheck.Size = new System.Drawing.Size(130, 19);
            this.eVzCheck.TabIndex = 10;
            this.eVzCheck.Text = "Vz (Shear z)";
            this.eVzCheck.UseVisualStyleBackColor = true;
            this.tips.SetToolTip(this.eVzCheck, "Shear along the local z axis. Do not release it at both ends unless the member is held otherwise.");
            this.eVzBox.Enabled = false;
            this.eVzBox.Location = new System.Drawing.Point(148, 176);
            this.eVzBox.Name = "eVzBox";
            this.eVzBox.Size = new System.Drawing.Size(70, 23);
            this.eVzBox.TabIndex = 11;
            this.eVzBox.Text = "0";
            this.eVzBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tips.SetToolTip(this.eVzBox, "Spring stiffness. 0 = full release; a value > 0 = partial fixity (a spring instead of the release).");
            this.eVzUnit.AutoSize = true;
            this.eVzUnit.Enabled = false;
            this.eVzUnit.Location = new System.Drawing.Point(222, 180);
            this.eVzUnit.Name = "eVzUnit";
            this.eVzUnit.Size = new System.Drawing.Size(60, 15);
            this.eVzUnit.TabIndex = 20;
            this.eVzUnit.Text = "kN/m";
            //
            // noteLabel
            //
            this.noteLabel.Location = new System.Drawing.Point(12, 236);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(10, 10);
            this.noteLabel.TabIndex = 4;
            this.noteLabel.Visible = false;
            //
            // okButton
            //
            this.okButton.Location = new System.Drawing.Point(458, 236);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 27);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(544, 236);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 27);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // tips
            //
            this.tips.AutoPopDelay = 15000;
            this.tips.InitialDelay = 400;
            this.tips.ReshowDelay = 100;
            //
            // form
            //
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(636, 275);
            this.Controls.Add(this.startGroup);
            this.Controls.Add(this.endGroup);
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReleaseForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Member Releases";
            this.startGroup.ResumeLayout(false);
            this.startGroup.PerformLayout();
            this.endGroup.ResumeLayout(false);
            this.endGroup.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
