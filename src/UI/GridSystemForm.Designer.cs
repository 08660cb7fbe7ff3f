using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

partial class GridSystemForm {
	private System.ComponentModel.IContainer components = null;

	private System.Windows.Forms.TabControl tabAxes;
	private System.Windows.Forms.TabPage tabX;
	private GridAxisEditor xEditor;
	private System.Windows.Forms.TabPage tabY;
	private GridAxisEditor yEditor;
	private System.Windows.Forms.TabPage tabZ;
	private GridAxisEditor zEditor;
	private System.Windows.Forms.GroupBox grpPreview;
	private GridPreview preview;
	private System.Windows.Forms.CheckBox chkDimensions;
	private System.Windows.Forms.Label lblHint;
	private System.Windows.Forms.Button btnRemoveAll;
	private System.Windows.Forms.Button btnOk;
	private System.Windows.Forms.Button btnCancel;

	protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent() {
		tabAxes = new TabControl();
		tabX = new TabPage();
		xEditor = new GridAxisEditor();
		tabY = new TabPage();
		yEditor = new GridAxisEditor();
		grpPreview = new GroupBox();
		preview = new GridPreview();
		chkDimensions = new CheckBox();
		lblHint = new Label();
		btnRemoveAll = new Button();
		btnOk = new Button();
		btnCancel = new Button();
		tabAxes.SuspendLayout();
		tabX.SuspendLayout();
		tabY.SuspendLayout();
		grpPreview.SuspendLayout();
		SuspendLayout();
		// 
		// tabAxes
		// 
		tabAxes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
		tabAxes.Controls.Add(tabX);
		tabAxes.Controls.Add(tabY);
		tabAxes.Location = new Point(14, 17);
		tabAxes.Margin = new Padding(4, 5, 4, 5);
		tabAxes.Name = "tabAxes";
		tabAxes.SelectedIndex = 0;
		tabAxes.Size = new Size(637, 837);
		tabAxes.TabIndex = 0;
		// 
		// tabX
		// 
		tabX.Controls.Add(xEditor);
		tabX.Location = new Point(4, 34);
		tabX.Margin = new Padding(4, 5, 4, 5);
		tabX.Name = "tabX";
		tabX.Padding = new Padding(4, 5, 4, 5);
		tabX.Size = new Size(629, 799);
		tabX.TabIndex = 0;
		tabX.Text = "X grid lines (vertical)";
		tabX.UseVisualStyleBackColor = true;
		// 
		// xEditor
		// 
		xEditor.Dock = DockStyle.Fill;
		xEditor.Location = new Point(4, 5);
		xEditor.Margin = new Padding(6, 8, 6, 8);
		xEditor.Name = "xEditor";
		xEditor.Size = new Size(621, 789);
		xEditor.TabIndex = 0;
		xEditor.LinesChanged += Editor_LinesChanged;
		// 
		// tabY
		// 
		tabY.Controls.Add(yEditor);
		tabY.Location = new Point(4, 34);
		tabY.Margin = new Padding(4, 5, 4, 5);
		tabY.Name = "tabY";
		tabY.Padding = new Padding(4, 5, 4, 5);
		tabY.Size = new Size(629, 799);
		tabY.TabIndex = 1;
		tabY.Text = "Y grid lines (horizontal)";
		tabY.UseVisualStyleBackColor = true;
		// 
		// yEditor
		// 
		yEditor.AxisName = "Y";
		yEditor.Dock = DockStyle.Fill;
		yEditor.Location = new Point(4, 5);
		yEditor.Margin = new Padding(6, 8, 6, 8);
		yEditor.Name = "yEditor";
		yEditor.Size = new Size(621, 789);
		yEditor.TabIndex = 0;
		yEditor.LinesChanged += Editor_LinesChanged;
		// 
		// grpPreview
		// 
		grpPreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		grpPreview.Controls.Add(preview);
		grpPreview.Location = new Point(666, 17);
		grpPreview.Margin = new Padding(4, 5, 4, 5);
		grpPreview.Name = "grpPreview";
		grpPreview.Padding = new Padding(9, 10, 9, 10);
		grpPreview.Size = new Size(720, 743);
		grpPreview.TabIndex = 1;
		grpPreview.TabStop = false;
		grpPreview.Text = "Preview";
		// 
		// preview
		// 
		preview.BackColor = Color.White;
		preview.BorderStyle = BorderStyle.FixedSingle;
		preview.Dock = DockStyle.Fill;
		preview.Location = new Point(9, 34);
		preview.Margin = new Padding(4, 5, 4, 5);
		preview.Name = "preview";
		preview.Size = new Size(702, 699);
		preview.TabIndex = 0;
		// 
		// chkDimensions
		// 
		chkDimensions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		chkDimensions.AutoSize = true;
		chkDimensions.Checked = true;
		chkDimensions.CheckState = CheckState.Checked;
		chkDimensions.Location = new Point(671, 776);
		chkDimensions.Margin = new Padding(4, 5, 4, 5);
		chkDimensions.Name = "chkDimensions";
		chkDimensions.Size = new Size(339, 29);
		chkDimensions.TabIndex = 2;
		chkDimensions.Text = "Show the distances between grid lines";
		chkDimensions.UseVisualStyleBackColor = true;
		chkDimensions.CheckedChanged += ChkDimensions_CheckedChanged;
		// 
		// lblHint
		// 
		lblHint.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		lblHint.ForeColor = SystemColors.GrayText;
		lblHint.Location = new Point(671, 810);
		lblHint.Margin = new Padding(4, 0, 4, 0);
		lblHint.Name = "lblHint";
		lblHint.Size = new Size(714, 50);
		lblHint.TabIndex = 3;
		lblHint.Text = "While drawing, the cursor snaps to grid lines and their intersections (F4 turns this on / off). Lengths are in model units.";
		// 
		// btnRemoveAll
		// 
		btnRemoveAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		btnRemoveAll.Location = new Point(14, 872);
		btnRemoveAll.Margin = new Padding(4, 5, 4, 5);
		btnRemoveAll.Name = "btnRemoveAll";
		btnRemoveAll.Size = new Size(186, 45);
		btnRemoveAll.TabIndex = 4;
		btnRemoveAll.Text = "Remove all lines";
		btnRemoveAll.UseVisualStyleBackColor = true;
		btnRemoveAll.Click += BtnRemoveAll_Click;
		// 
		// btnOk
		// 
		btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnOk.Location = new Point(1143, 872);
		btnOk.Margin = new Padding(4, 5, 4, 5);
		btnOk.Name = "btnOk";
		btnOk.Size = new Size(117, 45);
		btnOk.TabIndex = 5;
		btnOk.Text = "OK";
		btnOk.UseVisualStyleBackColor = true;
		btnOk.Click += BtnOk_Click;
		// 
		// btnCancel
		// 
		btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(1269, 872);
		btnCancel.Margin = new Padding(4, 5, 4, 5);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(117, 45);
		btnCancel.TabIndex = 6;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = true;
		// 
		// GridSystemForm
		// 
		AutoScaleDimensions = new SizeF(10F, 25F);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(1400, 933);
		Controls.Add(tabAxes);
		Controls.Add(grpPreview);
		Controls.Add(chkDimensions);
		Controls.Add(lblHint);
		Controls.Add(btnRemoveAll);
		Controls.Add(btnOk);
		Controls.Add(btnCancel);
		Margin = new Padding(4, 5, 4, 5);
		MinimizeBox = false;
		MinimumSize = new Size(1219, 829);
		Name = "GridSystemForm";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Grid lines";
		tabAxes.ResumeLayout(false);
		tabX.ResumeLayout(false);
		tabY.ResumeLayout(false);
		grpPreview.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}
}
