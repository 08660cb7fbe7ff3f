namespace SOLLAVIK.Frame3D.UI;

partial class InputForm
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
        this.noteLabel = new System.Windows.Forms.Label();
        this.fieldsTable = new System.Windows.Forms.TableLayoutPanel();
        this.unitPanel = new System.Windows.Forms.FlowLayoutPanel();
        this.unitLabel = new System.Windows.Forms.Label();
        this.unitCombo = new System.Windows.Forms.ComboBox();
        this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
        this.cancelButton = new System.Windows.Forms.Button();
        this.okButton = new System.Windows.Forms.Button();
        this.pickButton = new System.Windows.Forms.Button();
        this.unitPanel.SuspendLayout();
        this.buttonPanel.SuspendLayout();
        this.SuspendLayout();
        //
        // noteLabel
        //
        this.noteLabel.AutoSize = true;
        this.noteLabel.Dock = System.Windows.Forms.DockStyle.Top;
        this.noteLabel.Location = new System.Drawing.Point(10, 10);
        this.noteLabel.MaximumSize = new System.Drawing.Size(330, 0);
        this.noteLabel.Name = "noteLabel";
        this.noteLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
        this.noteLabel.Size = new System.Drawing.Size(0, 25);
        this.noteLabel.TabIndex = 3;
        //
        // fieldsTable
        //
        this.fieldsTable.AutoSize = true;
        this.fieldsTable.ColumnCount = 2;
        this.fieldsTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.fieldsTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(
            System.Windows.Forms.SizeType.Absolute, 330F));
        this.fieldsTable.Dock = System.Windows.Forms.DockStyle.Top;
        this.fieldsTable.Location = new System.Drawing.Point(10, 70);
        this.fieldsTable.Name = "fieldsTable";
        this.fieldsTable.Size = new System.Drawing.Size(330, 0);
        this.fieldsTable.TabIndex = 0;
        //
        // unitPanel  — shown only when a unit-bearing value is among the prompts
        //
        this.unitPanel.AutoSize = true;
        this.unitPanel.Controls.Add(this.unitLabel);
        this.unitPanel.Controls.Add(this.unitCombo);
        this.unitPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.unitPanel.Location = new System.Drawing.Point(10, 35);
        this.unitPanel.Name = "unitPanel";
        this.unitPanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
        this.unitPanel.Size = new System.Drawing.Size(330, 35);
        this.unitPanel.TabIndex = 2;
        this.unitPanel.Visible = false;
        //
        // unitLabel
        //
        this.unitLabel.AutoSize = true;
        this.unitLabel.Location = new System.Drawing.Point(3, 7);
        this.unitLabel.Margin = new System.Windows.Forms.Padding(3, 7, 10, 3);
        this.unitLabel.Name = "unitLabel";
        this.unitLabel.Size = new System.Drawing.Size(64, 15);
        this.unitLabel.TabIndex = 0;
        this.unitLabel.Text = "Input units";
        //
        // unitCombo
        //
        this.unitCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.unitCombo.Location = new System.Drawing.Point(80, 3);
        this.unitCombo.Name = "unitCombo";
        this.unitCombo.Size = new System.Drawing.Size(120, 23);
        this.unitCombo.TabIndex = 0;
        this.unitCombo.SelectedIndexChanged += new System.EventHandler(this.UnitCombo_SelectedIndexChanged);
        //
        // buttonPanel
        //
        this.buttonPanel.Controls.Add(this.cancelButton);
        this.buttonPanel.Controls.Add(this.okButton);
        this.buttonPanel.Controls.Add(this.pickButton);
        this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        this.buttonPanel.Location = new System.Drawing.Point(10, 70);
        this.buttonPanel.Name = "buttonPanel";
        this.buttonPanel.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
        this.buttonPanel.Size = new System.Drawing.Size(330, 44);
        this.buttonPanel.TabIndex = 1;
        //
        // cancelButton
        //
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(247, 13);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(80, 27);
        this.cancelButton.TabIndex = 0;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        //
        // okButton
        //
        this.okButton.Location = new System.Drawing.Point(161, 13);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(80, 27);
        this.okButton.TabIndex = 1;
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.OkButton_Click);
        //
        // pickButton — "Pick on Model": answer this question by drawing instead of typing
        //
        this.pickButton.DialogResult = System.Windows.Forms.DialogResult.Retry;
        this.pickButton.Location = new System.Drawing.Point(25, 13);
        this.pickButton.Name = "pickButton";
        this.pickButton.Size = new System.Drawing.Size(130, 27);
        this.pickButton.TabIndex = 2;
        this.pickButton.Text = "Pick on Model";
        this.pickButton.UseVisualStyleBackColor = true;
        this.pickButton.Visible = false;
        //
        // InputForm
        //
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(350, 120);
        this.Controls.Add(this.buttonPanel);
        this.Controls.Add(this.fieldsTable);
        this.Controls.Add(this.unitPanel);
        this.Controls.Add(this.noteLabel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "InputForm";
        this.Padding = new System.Windows.Forms.Padding(10);
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Input";
        this.Shown += new System.EventHandler(this.InputForm_Shown);
        this.unitPanel.ResumeLayout(false);
        this.unitPanel.PerformLayout();
        this.buttonPanel.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
