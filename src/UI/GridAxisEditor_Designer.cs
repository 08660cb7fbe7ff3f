/*
 * Builds the layout: a generator group with two radio buttons, one for a count with equal spacing
 * and one for a list of distances, then the start and first-label fields and the Generate and
 * Append buttons. Below it sit a three-column table of lines and the Add, Delete and Clear buttons
 * next to a status label. Each control's events are wired to the handlers in the events part.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

partial class GridAxisEditor : System.Windows.Forms.UserControl
{
    /// <summary> Required designer variable. </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> Clean up any resources being used. </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> Required method for Designer support — do not modify the contents. </summary>
    private void InitializeComponent()
    {
            grpGenerate = new GroupBox();
            rbSpacing = new RadioButton();
            lblCount = new Label();
            nudCount = new NumericUpDown();
            lblSpacing = new Label();
            txtSpacing = new TextBox();
            rbDistances = new RadioButton();
            txtDistances = new TextBox();
            lblDistHint = new Label();
            lblStart = new Label();
            txtStart = new TextBox();
            lblFirstLabel = new Label();
            txtFirstLabel = new TextBox();
            btnGenerate = new Button();
            btnAppend = new Button();
            dgvLines = new DataGridView();
            colLabel = new DataGridViewTextBoxColumn();
            colCoordinate = new DataGridViewTextBoxColumn();
            colDistance = new DataGridViewTextBoxColumn();
            btnAdd = new Button();
            btnDelete = new Button();
            btnClear = new Button();
            lblInfo = new Label();
            grpGenerate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudCount).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dgvLines).BeginInit();
            SuspendLayout();
            // 
            // grpGenerate
            // 
            grpGenerate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpGenerate.Controls.Add(rbSpacing);
            grpGenerate.Controls.Add(lblCount);
            grpGenerate.Controls.Add(nudCount);
            grpGenerate.Controls.Add(lblSpacing);
            grpGenerate.Controls.Add(txtSpacing);
            grpGenerate.Controls.Add(rbDistances);
            grpGenerate.Controls.Add(txtDistances);
            grpGenerate.Controls.Add(lblDistHint);
            grpGenerate.Controls.Add(lblStart);
            grpGenerate.Controls.Add(txtStart);
            grpGenerate.Controls.Add(lblFirstLabel);
            grpGenerate.Controls.Add(txtFirstLabel);
            grpGenerate.Controls.Add(btnGenerate);
            grpGenerate.Controls.Add(btnAppend);
            grpGenerate.Location = new Point(6, 6);
            grpGenerate.Name = "grpGenerate";
            grpGenerate.Size = new Size(418, 208);
            grpGenerate.TabIndex = 0;
            grpGenerate.TabStop = false;
            grpGenerate.Text = "Generate grid lines";
            // 
            // rbSpacing
            // 
            rbSpacing.AutoSize = true;
            rbSpacing.Checked = true;
            rbSpacing.Location = new Point(12, 22);
            rbSpacing.Name = "rbSpacing";
            rbSpacing.Size = new Size(223, 19);
            rbSpacing.TabIndex = 0;
            rbSpacing.TabStop = true;
            rbSpacing.Text = "Number of lines with equal spacing";
            rbSpacing.UseVisualStyleBackColor = true;
            rbSpacing.CheckedChanged += Mode_CheckedChanged;
            // 
            // lblCount
            // 
            lblCount.AutoSize = true;
            lblCount.Location = new Point(30, 51);
            lblCount.Name = "lblCount";
            lblCount.Size = new Size(93, 15);
            lblCount.TabIndex = 1;
            lblCount.Text = "Number of lines";
            // 
            // nudCount
            // 
            nudCount.Location = new Point(132, 48);
            nudCount.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            nudCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudCount.Name = "nudCount";
            nudCount.Size = new Size(70, 23);
            nudCount.TabIndex = 2;
            nudCount.Value = new decimal(new int[] { 4, 0, 0, 0 });
            // 
            // lblSpacing
            // 
            lblSpacing.AutoSize = true;
            lblSpacing.Location = new Point(220, 51);
            lblSpacing.Name = "lblSpacing";
            lblSpacing.Size = new Size(49, 15);
            lblSpacing.TabIndex = 3;
            lblSpacing.Text = "Spacing";
            // 
            // txtSpacing
            // 
            txtSpacing.Location = new Point(280, 48);
            txtSpacing.Name = "txtSpacing";
            txtSpacing.Size = new Size(80, 23);
            txtSpacing.TabIndex = 4;
            txtSpacing.Text = "6";
            // 
            // rbDistances
            // 
            rbDistances.AutoSize = true;
            rbDistances.Location = new Point(12, 80);
            rbDistances.Name = "rbDistances";
            rbDistances.Size = new Size(158, 19);
            rbDistances.TabIndex = 5;
            rbDistances.Text = "Distances between lines";
            rbDistances.UseVisualStyleBackColor = true;
            rbDistances.CheckedChanged += Mode_CheckedChanged;
            // 
            // txtDistances
            // 
            txtDistances.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtDistances.Location = new Point(30, 104);
            txtDistances.Name = "txtDistances";
            txtDistances.Size = new Size(374, 23);
            txtDistances.TabIndex = 6;
            txtDistances.Text = "6 6 4.5";
            txtDistances.TextChanged += TxtDistances_TextChanged;
            // 
            // lblDistHint
            // 
            lblDistHint.AutoSize = true;
            lblDistHint.ForeColor = SystemColors.GrayText;
            lblDistHint.Location = new Point(30, 130);
            lblDistHint.Name = "lblDistHint";
            lblDistHint.Size = new Size(300, 15);
            lblDistHint.TabIndex = 7;
            lblDistHint.Text = "e.g.  6 6 4.5   or   3*6 4.5   (3*6 = three spaces of 6)";
            // 
            // lblStart
            // 
            lblStart.AutoSize = true;
            lblStart.Location = new Point(12, 161);
            lblStart.Name = "lblStart";
            lblStart.Size = new Size(72, 15);
            lblStart.TabIndex = 8;
            lblStart.Text = "First line at";
            // 
            // txtStart
            // 
            txtStart.Location = new Point(90, 158);
            txtStart.Name = "txtStart";
            txtStart.Size = new Size(60, 23);
            txtStart.TabIndex = 9;
            txtStart.Text = "0";
            // 
            // lblFirstLabel
            // 
            lblFirstLabel.AutoSize = true;
            lblFirstLabel.Location = new Point(160, 161);
            lblFirstLabel.Name = "lblFirstLabel";
            lblFirstLabel.Size = new Size(61, 15);
            lblFirstLabel.TabIndex = 10;
            lblFirstLabel.Text = "First label";
            // 
            // txtFirstLabel
            // 
            txtFirstLabel.Location = new Point(226, 158);
            txtFirstLabel.Name = "txtFirstLabel";
            txtFirstLabel.Size = new Size(44, 23);
            txtFirstLabel.TabIndex = 11;
            txtFirstLabel.Text = "A";
            // 
            // btnGenerate
            // 
            btnGenerate.Location = new Point(280, 145);
            btnGenerate.Name = "btnGenerate";
            btnGenerate.Size = new Size(124, 27);
            btnGenerate.TabIndex = 12;
            btnGenerate.Text = "Generate (replace)";
            btnGenerate.UseVisualStyleBackColor = true;
            btnGenerate.Click += BtnGenerate_Click;
            // 
            // btnAppend
            // 
            btnAppend.Location = new Point(280, 175);
            btnAppend.Name = "btnAppend";
            btnAppend.Size = new Size(124, 27);
            btnAppend.TabIndex = 13;
            btnAppend.Text = "Add after last line";
            btnAppend.UseVisualStyleBackColor = true;
            btnAppend.Click += BtnAppend_Click;
            // 
            // dgvLines
            // 
            dgvLines.AllowUserToAddRows = false;
            dgvLines.AllowUserToDeleteRows = false;
            dgvLines.AllowUserToResizeRows = false;
            dgvLines.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvLines.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvLines.BackgroundColor = SystemColors.Window;
            dgvLines.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgvLines.Columns.AddRange([colLabel, colCoordinate, colDistance]);
            dgvLines.Location = new Point(6, 222);
            dgvLines.Name = "dgvLines";
            dgvLines.RowHeadersWidth = 28;
            dgvLines.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dgvLines.Size = new Size(418, 206);
            dgvLines.TabIndex = 1;
            dgvLines.CellEndEdit += DgvLines_CellEndEdit;
            dgvLines.CellValidating += DgvLines_CellValidating;
            // 
            // colLabel
            // 
            colLabel.FillWeight = 60F;
            colLabel.HeaderText = "Label";
            colLabel.Name = "colLabel";
            colLabel.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // colCoordinate
            // 
            colCoordinate.HeaderText = "Ordinate";
            colCoordinate.Name = "colCoordinate";
            colCoordinate.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // colDistance
            // 
            colDistance.HeaderText = "Distance to next";
            colDistance.Name = "colDistance";
            colDistance.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // btnAdd
            // 
            btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnAdd.Location = new Point(6, 436);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(84, 27);
            btnAdd.TabIndex = 2;
            btnAdd.Text = "Add line";
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += BtnAdd_Click;
            // 
            // btnDelete
            // 
            btnDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnDelete.Location = new Point(94, 436);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new Size(84, 27);
            btnDelete.TabIndex = 3;
            btnDelete.Text = "Delete";
            btnDelete.UseVisualStyleBackColor = true;
            btnDelete.Click += BtnDelete_Click;
            // 
            // btnClear
            // 
            btnClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnClear.Location = new Point(182, 436);
            btnClear.Name = "btnClear";
            btnClear.Size = new Size(84, 27);
            btnClear.TabIndex = 4;
            btnClear.Text = "Clear";
            btnClear.UseVisualStyleBackColor = true;
            btnClear.Click += BtnClear_Click;
            // 
            // lblInfo
            // 
            lblInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            lblInfo.Location = new Point(272, 436);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(152, 27);
            lblInfo.TabIndex = 5;
            lblInfo.Text = "No lines";
            lblInfo.TextAlign = ContentAlignment.MiddleRight;
            // 
            // GridAxisEditor
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(grpGenerate);
            Controls.Add(dgvLines);
            Controls.Add(btnAdd);
            Controls.Add(btnDelete);
            Controls.Add(btnClear);
            Controls.Add(lblInfo);
            Name = "GridAxisEditor";
            Size = new Size(430, 470);
            grpGenerate.ResumeLayout(false);
            grpGenerate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nudCount).EndInit();
            ((System.ComponentModel.ISupportInitialize)dgvLines).EndInit();
            ResumeLayout(false);
    }

    #endregion

    private GroupBox grpGenerate;
    private RadioButton rbSpacing, rbDistances;
    private NumericUpDown nudCount;
    private TextBox txtSpacing, txtDistances, txtStart, txtFirstLabel;
    private Button btnGenerate, btnAppend;
    /// <summary>
    /// Users cannot add or delete rows and the columns cannot be sorted, so each table row keeps
    /// mapping to the _lines entry with the same index.
    /// </summary>
    private DataGridView dgvLines;
    private DataGridViewTextBoxColumn colLabel, colCoordinate, colDistance;
    private Button btnAdd, btnDelete, btnClear;
}
