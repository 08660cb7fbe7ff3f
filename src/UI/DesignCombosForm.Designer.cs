namespace SOLLAVIK.Frame3D.UI
{
    partial class DesignCombosForm
    {
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.CheckedListBox lstCombos;
        private System.Windows.Forms.FlowLayoutPanel pnlQuick;
        private System.Windows.Forms.Button btnAll;
        private System.Windows.Forms.Button btnNone;
        private System.Windows.Forms.Button btnStrength;
        private System.Windows.Forms.Button btnGravity;
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.IContainer? components = null;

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
            lblNote = new Label();
            lstCombos = new CheckedListBox();
            pnlQuick = new FlowLayoutPanel();
            btnAll = new Button();
            btnNone = new Button();
            btnStrength = new Button();
            btnGravity = new Button();
            lblCount = new Label();
            pnlButtons = new Panel();
            btnOk = new Button();
            btnCancel = new Button();
            pnlQuick.SuspendLayout();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblNote
            // 
            lblNote.Dock = DockStyle.Top;
            lblNote.Location = new Point(0, 0);
            lblNote.Name = "lblNote";
            lblNote.Padding = new Padding(10, 8, 10, 0);
            lblNote.Size = new Size(560, 54);
            lblNote.TabIndex = 0;
            lblNote.Text =
                "Tick the combinations the design uses. Strength (LRFD) "
                + "combinations give the member, slab and punching checks; "
                + "service combinations the deflection checks. Combinations "
                + "not ticked are still analysed with F5.";
            // 
            // lstCombos
            // 
            lstCombos.CheckOnClick = true;
            lstCombos.Dock = DockStyle.Fill;
            lstCombos.FormattingEnabled = true;
            lstCombos.HorizontalScrollbar = true;
            lstCombos.IntegralHeight = false;
            lstCombos.Location = new Point(0, 54);
            lstCombos.Name = "lstCombos";
            lstCombos.Size = new Size(560, 322);
            lstCombos.TabIndex = 1;
            lstCombos.ItemCheck += LstCombos_ItemCheck;
            // 
            // pnlQuick
            // 
            pnlQuick.Controls.Add(btnAll);
            pnlQuick.Controls.Add(btnNone);
            pnlQuick.Controls.Add(btnStrength);
            pnlQuick.Controls.Add(btnGravity);
            pnlQuick.Controls.Add(lblCount);
            pnlQuick.Dock = DockStyle.Bottom;
            pnlQuick.Location = new Point(0, 376);
            pnlQuick.Name = "pnlQuick";
            pnlQuick.Padding = new Padding(6, 6, 6, 0);
            pnlQuick.Size = new Size(560, 40);
            pnlQuick.TabIndex = 2;
            // 
            // btnAll
            // 
            btnAll.Location = new Point(9, 9);
            btnAll.Name = "btnAll";
            btnAll.Size = new Size(70, 27);
            btnAll.TabIndex = 0;
            btnAll.Text = "All";
            btnAll.UseVisualStyleBackColor = true;
            btnAll.Click += BtnAll_Click;
            // 
            // btnNone
            // 
            btnNone.Location = new Point(85, 9);
            btnNone.Name = "btnNone";
            btnNone.Size = new Size(70, 27);
            btnNone.TabIndex = 1;
            btnNone.Text = "None";
            btnNone.UseVisualStyleBackColor = true;
            btnNone.Click += BtnNone_Click;
            // 
            // btnStrength
            // 
            btnStrength.Location = new Point(161, 9);
            btnStrength.Name = "btnStrength";
            btnStrength.Size = new Size(100, 27);
            btnStrength.TabIndex = 2;
            btnStrength.Text = "Strength only";
            btnStrength.UseVisualStyleBackColor = true;
            btnStrength.Click += BtnStrength_Click;
            // 
            // btnGravity
            // 
            btnGravity.Location = new Point(267, 9);
            btnGravity.Name = "btnGravity";
            btnGravity.Size = new Size(100, 27);
            btnGravity.TabIndex = 3;
            btnGravity.Text = "Gravity only";
            btnGravity.UseVisualStyleBackColor = true;
            btnGravity.Click += BtnGravity_Click;
            // 
            // lblCount
            // 
            lblCount.AutoSize = true;
            lblCount.ForeColor = Color.DimGray;
            lblCount.Location = new Point(378, 13);
            lblCount.Margin = new Padding(8, 7, 3, 0);
            lblCount.Name = "lblCount";
            lblCount.Size = new Size(110, 15);
            lblCount.TabIndex = 4;
            lblCount.Text = "0 strength, 0 service";
            // 
            // pnlButtons
            // 
            pnlButtons.Controls.Add(btnOk);
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Location = new Point(0, 416);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new Size(560, 44);
            pnlButtons.TabIndex = 3;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOk.Location = new Point(378, 8);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(82, 27);
            btnOk.TabIndex = 0;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += BtnOk_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(466, 8);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(82, 27);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // DesignCombosForm
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(560, 460);
            Controls.Add(lstCombos);
            Controls.Add(pnlQuick);
            Controls.Add(pnlButtons);
            Controls.Add(lblNote);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(440, 340);
            Name = "DesignCombosForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Design load combinations";
            pnlQuick.ResumeLayout(false);
            pnlQuick.PerformLayout();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
