using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

partial class DesignParametersForm
{
	private System.Windows.Forms.RadioButton rbAll;
	private System.Windows.Forms.RadioButton rbSelected;
	private System.Windows.Forms.Label lblHint;
	private System.Windows.Forms.DataGridView dgv;
	private System.Windows.Forms.DataGridViewTextBoxColumn colMember;
	private System.Windows.Forms.DataGridViewTextBoxColumn colMaterial;
	private System.Windows.Forms.DataGridViewTextBoxColumn colSection;
	private System.Windows.Forms.DataGridViewTextBoxColumn colLength;
	private System.Windows.Forms.DataGridViewCheckBoxColumn colDesign;
	private System.Windows.Forms.DataGridViewComboBoxColumn colRole;
	private System.Windows.Forms.DataGridViewTextBoxColumn colKx;
	private System.Windows.Forms.DataGridViewTextBoxColumn colKy;
	private System.Windows.Forms.DataGridViewTextBoxColumn colLx;
	private System.Windows.Forms.DataGridViewTextBoxColumn colLy;
	private System.Windows.Forms.DataGridViewTextBoxColumn colLb;
	private System.Windows.Forms.DataGridViewTextBoxColumn colCb;
	private System.Windows.Forms.DataGridViewTextBoxColumn colCm;
	private System.Windows.Forms.DataGridViewTextBoxColumn colAnAg;
	private System.Windows.Forms.DataGridViewTextBoxColumn colU;
	private System.Windows.Forms.DataGridViewTextBoxColumn colDefl;
	private System.Windows.Forms.DataGridViewTextBoxColumn colDeflLive;
	private System.Windows.Forms.DataGridViewTextBoxColumn colConn;
	private System.Windows.Forms.DataGridViewTextBoxColumn colLDefZ;
	private System.Windows.Forms.DataGridViewTextBoxColumn colLDefY;
	private System.Windows.Forms.DataGridViewCheckBoxColumn colDefRel;
	private System.Windows.Forms.DataGridViewTextBoxColumn colDriftWind;
	private System.Windows.Forms.DataGridViewTextBoxColumn colDriftSeismic;

	private System.Windows.Forms.GroupBox grpBulk;
	private System.Windows.Forms.Label lblSet;
	private System.Windows.Forms.ComboBox cboBulkColumn;
	private System.Windows.Forms.Label lblTo;
	private System.Windows.Forms.TextBox txtBulkValue;
	private System.Windows.Forms.Button btnApplySelected;
	private System.Windows.Forms.Button btnApplyAll;
	private System.Windows.Forms.Button btnOk;
	private System.Windows.Forms.Button btnCancel;

	private System.ComponentModel.IContainer components = null;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		rbAll = new RadioButton();
		rbSelected = new RadioButton();
		lblHint = new Label();
		dgv = new DataGridView();
		colMember = new DataGridViewTextBoxColumn();
		colMaterial = new DataGridViewTextBoxColumn();
		colSection = new DataGridViewTextBoxColumn();
		colLength = new DataGridViewTextBoxColumn();
		colDesign = new DataGridViewCheckBoxColumn();
		colRole = new DataGridViewComboBoxColumn();
		colKx = new DataGridViewTextBoxColumn();
		colKy = new DataGridViewTextBoxColumn();
		colLx = new DataGridViewTextBoxColumn();
		colLy = new DataGridViewTextBoxColumn();
		colLb = new DataGridViewTextBoxColumn();
		colCb = new DataGridViewTextBoxColumn();
		colCm = new DataGridViewTextBoxColumn();
		colAnAg = new DataGridViewTextBoxColumn();
		colU = new DataGridViewTextBoxColumn();
		colDefl = new DataGridViewTextBoxColumn();
		colDeflLive = new DataGridViewTextBoxColumn();
		colLDefZ = new DataGridViewTextBoxColumn();
		colLDefY = new DataGridViewTextBoxColumn();
		colDefRel = new DataGridViewCheckBoxColumn();
		colDriftWind = new DataGridViewTextBoxColumn();
		colDriftSeismic = new DataGridViewTextBoxColumn();
		colConn = new DataGridViewTextBoxColumn();
		grpBulk = new GroupBox();
		lblSet = new Label();
		cboBulkColumn = new ComboBox();
		lblTo = new Label();
		txtBulkValue = new TextBox();
		btnApplySelected = new Button();
		btnApplyAll = new Button();
		btnOk = new Button();
		btnCancel = new Button();
		((System.ComponentModel.ISupportInitialize)dgv).BeginInit();
		grpBulk.SuspendLayout();
		SuspendLayout();
		// rbAll
		rbAll.AutoSize = true;
		rbAll.Location = new Point(12, 12);
		rbAll.Name = "rbAll";
		rbAll.Size = new Size(92, 19);
		rbAll.TabIndex = 0;
		rbAll.Text = "All members";
		rbAll.UseVisualStyleBackColor = true;
		rbAll.CheckedChanged += Scope_CheckedChanged;
		// rbSelected
		rbSelected.AutoSize = true;
		rbSelected.Location = new Point(120, 12);
		rbSelected.Name = "rbSelected";
		rbSelected.Size = new Size(150, 19);
		rbSelected.TabIndex = 1;
		rbSelected.Text = "Selected members only";
		rbSelected.UseVisualStyleBackColor = true;
		rbSelected.CheckedChanged += Scope_CheckedChanged;
		// lblHint
		lblHint.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		lblHint.ForeColor = SystemColors.GrayText;
		lblHint.Location = new Point(300, 8);
		lblHint.Name = "lblHint";
		lblHint.Size = new Size(768, 34);
		lblHint.TabIndex = 2;
		lblHint.Text = "x-x = major axis of the section, y-y = minor axis. Effective lengths Kx·Lx and Ky·Ly; Lb = unbraced length of the compression flange (lateral-torsional / beam stability). 0 = default (member length; Lb = Ly; Cb, Cm computed).";
		// dgv
		dgv.AllowUserToAddRows = false;
		dgv.AllowUserToDeleteRows = false;
		dgv.AllowUserToResizeRows = false;
		dgv.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		dgv.BackgroundColor = SystemColors.Window;
		dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		dgv.Columns.AddRange([colMember, colMaterial, colSection, colLength, colDesign, colRole, colKx, colKy, colLx, colLy, colLb, colCb, colCm, colAnAg, colU, colDefl, colDeflLive, colLDefZ, colLDefY, colDefRel, colDriftWind, colDriftSeismic, colConn]);
		dgv.Location = new Point(12, 46);
		dgv.Name = "dgv";
		dgv.RowHeadersWidth = 24;
		dgv.Size = new Size(1056, 400);
		dgv.TabIndex = 3;
		dgv.CellValidating += Dgv_CellValidating;
		dgv.CurrentCellDirtyStateChanged += Dgv_CurrentCellDirtyStateChanged;
		dgv.CellValueChanged += Dgv_CellValueChanged;
		dgv.DataError += Dgv_DataError;
		// colMember
		colMember.Frozen = true;
		colMember.HeaderText = "Member";
		colMember.Name = "colMember";
		colMember.ReadOnly = true;
		colMember.Width = 60;
		// colMaterial
		colMaterial.HeaderText = "Material";
		colMaterial.Name = "colMaterial";
		colMaterial.ReadOnly = true;
		colMaterial.Width = 120;
		// colSection
		colSection.HeaderText = "Section";
		colSection.Name = "colSection";
		colSection.ReadOnly = true;
		colSection.Width = 120;
		// colLength
		colLength.HeaderText = "L";
		colLength.Name = "colLength";
		colLength.ReadOnly = true;
		colLength.Width = 60;
		// colDesign
		colDesign.HeaderText = "Design";
		colDesign.Name = "colDesign";
		colDesign.Width = 50;
		// colRole
		colRole.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
		colRole.HeaderText = "Role";
		colRole.Items.AddRange(["Auto", "Beam", "Column", "Brace"]);
		colRole.Name = "colRole";
		colRole.Width = 75;
		// colKx
		colKx.HeaderText = "Kx";
		colKx.Name = "colKx";
		colKx.Width = 50;
		// colKy
		colKy.HeaderText = "Ky";
		colKy.Name = "colKy";
		colKy.Width = 50;
		// colLx
		colLx.HeaderText = "Lx";
		colLx.Name = "colLx";
		colLx.Width = 60;
		// colLy
		colLy.HeaderText = "Ly";
		colLy.Name = "colLy";
		colLy.Width = 60;
		// colLb
		colLb.HeaderText = "Lb";
		colLb.Name = "colLb";
		colLb.Width = 60;
		// colCb
		colCb.HeaderText = "Cb";
		colCb.Name = "colCb";
		colCb.Width = 50;
		// colCm
		colCm.HeaderText = "Cm";
		colCm.Name = "colCm";
		colCm.Width = 50;
		// colAnAg
		colAnAg.HeaderText = "An/Ag";
		colAnAg.Name = "colAnAg";
		colAnAg.ToolTipText = "Tension rupture: net area An (less the bolt holes) / gross area Ag. 1 = no holes.";
		colAnAg.Width = 55;
		// colU
		colU.HeaderText = "U";
		colU.Name = "colU";
		colU.ToolTipText = "Tension rupture: shear lag factor U (AISC Table D3.1). Ae = U·An. 1 = all elements connected.";
		colU.Width = 45;
		// colDefl
		colDefl.HeaderText = "Total L /";
		colDefl.Name = "colDefl";
		colDefl.Width = 65;
		// colDeflLive
		colDeflLive.HeaderText = "Live L /";
		colDeflLive.Name = "colDeflLive";
		colDeflLive.Width = 65;
		// colLDefZ
		colLDefZ.HeaderText = "LDefZ";
		colLDefZ.Name = "colLDefZ";
		colLDefZ.ToolTipText = "Deflection length in the major-axis plane (local y): L of L/limit, measured over the whole member. 0 = automatic spans.";
		colLDefZ.Width = 75;
		// colLDefY
		colLDefY.HeaderText = "LDefY";
		colLDefY.Name = "colLDefY";
		colLDefY.ToolTipText = "Deflection length in the minor-axis plane (local z): L of L/limit, measured over the whole member. 0 = automatic spans.";
		colLDefY.Width = 75;
		// colDefRel
		colDefRel.HeaderText = "Relative Δ";
		colDefRel.Name = "colDefRel";
		colDefRel.ToolTipText = "Off (default): the total deflection of the member is checked, the movement of its end nodes included. On: the deflection relative to the chord between its ends.";
		colDefRel.Width = 65;
		// colDriftWind
		colDriftWind.HeaderText = "Wind H /";
		colDriftWind.Name = "colDriftWind";
		colDriftWind.ToolTipText = "Columns only: allowed drift under service combinations with wind = height / this value (0 = no check).";
		colDriftWind.Width = 65;
		// colDriftSeismic
		colDriftSeismic.HeaderText = "Seismic H /";
		colDriftSeismic.Name = "colDriftSeismic";
		colDriftSeismic.ToolTipText = "Columns only: allowed drift under service combinations with seismic load = height / this value (0 = no check).";
		colDriftSeismic.Width = 70;
		// colConn
		colConn.HeaderText = "Connectors";
		colConn.Name = "colConn";
		colConn.ToolTipText = "Built-up sections (double angles, double channels, star angles, double C): intermediate connectors along the member (equal panels).";
		colConn.Width = 75;
		// grpBulk
		grpBulk.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		grpBulk.Controls.Add(lblSet);
		grpBulk.Controls.Add(cboBulkColumn);
		grpBulk.Controls.Add(lblTo);
		grpBulk.Controls.Add(txtBulkValue);
		grpBulk.Controls.Add(btnApplySelected);
		grpBulk.Controls.Add(btnApplyAll);
		grpBulk.Location = new Point(12, 452);
		grpBulk.Name = "grpBulk";
		grpBulk.Size = new Size(860, 58);
		grpBulk.TabIndex = 4;
		grpBulk.TabStop = false;
		grpBulk.Text = "Set many members at once";
		// lblSet
		lblSet.AutoSize = true;
		lblSet.Location = new Point(12, 26);
		lblSet.Name = "lblSet";
		lblSet.Size = new Size(23, 15);
		lblSet.TabIndex = 0;
		lblSet.Text = "Set";
		// cboBulkColumn
		cboBulkColumn.DropDownStyle = ComboBoxStyle.DropDownList;
		cboBulkColumn.Location = new Point(42, 22);
		cboBulkColumn.Name = "cboBulkColumn";
		cboBulkColumn.Size = new Size(200, 23);
		cboBulkColumn.TabIndex = 1;
		// lblTo
		lblTo.AutoSize = true;
		lblTo.Location = new Point(252, 26);
		lblTo.Name = "lblTo";
		lblTo.Size = new Size(19, 15);
		lblTo.TabIndex = 2;
		lblTo.Text = "to";
		// txtBulkValue
		txtBulkValue.Location = new Point(278, 22);
		txtBulkValue.Name = "txtBulkValue";
		txtBulkValue.Size = new Size(90, 23);
		txtBulkValue.TabIndex = 3;
		// btnApplySelected
		btnApplySelected.Location = new Point(380, 20);
		btnApplySelected.Name = "btnApplySelected";
		btnApplySelected.Size = new Size(190, 27);
		btnApplySelected.TabIndex = 4;
		btnApplySelected.Text = "Apply to highlighted rows";
		btnApplySelected.UseVisualStyleBackColor = true;
		btnApplySelected.Click += BtnApplySelected_Click;
		// btnApplyAll
		btnApplyAll.Location = new Point(576, 20);
		btnApplyAll.Name = "btnApplyAll";
		btnApplyAll.Size = new Size(150, 27);
		btnApplyAll.TabIndex = 5;
		btnApplyAll.Text = "Apply to all rows";
		btnApplyAll.UseVisualStyleBackColor = true;
		btnApplyAll.Click += BtnApplyAll_Click;
		// btnOk
		btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnOk.Location = new Point(898, 480);
		btnOk.Name = "btnOk";
		btnOk.Size = new Size(82, 27);
		btnOk.TabIndex = 5;
		btnOk.Text = "OK";
		btnOk.UseVisualStyleBackColor = true;
		btnOk.Click += BtnOk_Click;
		// btnCancel
		btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(986, 480);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(82, 27);
		btnCancel.TabIndex = 6;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = true;
		// DesignParametersForm
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(1080, 520);
		Controls.Add(rbAll);
		Controls.Add(rbSelected);
		Controls.Add(lblHint);
		Controls.Add(dgv);
		Controls.Add(grpBulk);
		Controls.Add(btnOk);
		Controls.Add(btnCancel);
		MinimizeBox = false;
		MinimumSize = new Size(900, 400);
		Name = "DesignParametersForm";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Design parameters";
		((System.ComponentModel.ISupportInitialize)dgv).EndInit();
		grpBulk.ResumeLayout(false);
		grpBulk.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
