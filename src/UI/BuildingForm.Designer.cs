namespace SOLLAVIK.Frame3D.UI;

partial class BuildingForm
{
    #region Windows Form Designer generated code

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
        components = new System.ComponentModel.Container();
        xGroup = new System.Windows.Forms.GroupBox();
        baysXLabel = new System.Windows.Forms.Label();
        baysXBox = new System.Windows.Forms.NumericUpDown();
        bayXLabel = new System.Windows.Forms.Label();
        bayXBox = new System.Windows.Forms.TextBox();
        bayXUnit = new System.Windows.Forms.Label();
        yGroup = new System.Windows.Forms.GroupBox();
        baysYLabel = new System.Windows.Forms.Label();
        baysYBox = new System.Windows.Forms.NumericUpDown();
        bayYLabel = new System.Windows.Forms.Label();
        bayYBox = new System.Windows.Forms.TextBox();
        bayYUnit = new System.Windows.Forms.Label();
        zGroup = new System.Windows.Forms.GroupBox();
        storiesLabel = new System.Windows.Forms.Label();
        storiesBox = new System.Windows.Forms.NumericUpDown();
        storyHeightLabel = new System.Windows.Forms.Label();
        storyHeightBox = new System.Windows.Forms.TextBox();
        storyHeightUnit = new System.Windows.Forms.Label();
        optionGroup = new System.Windows.Forms.GroupBox();
        slabLabel = new System.Windows.Forms.Label();
        slabBox = new System.Windows.Forms.TextBox();
        slabUnit = new System.Windows.Forms.Label();
        fixedCheck = new System.Windows.Forms.CheckBox();
        bracingCheck = new System.Windows.Forms.CheckBox();
        noteLabel = new System.Windows.Forms.Label();
        okButton = new System.Windows.Forms.Button();
        cancelButton = new System.Windows.Forms.Button();
        tips = new System.Windows.Forms.ToolTip(components);
        xGroup.SuspendLayout();
        yGroup.SuspendLayout();
        zGroup.SuspendLayout();
        optionGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)baysXBox).BeginInit();
        ((System.ComponentModel.ISupportInitialize)baysYBox).BeginInit();
        ((System.ComponentModel.ISupportInitialize)storiesBox).BeginInit();
        SuspendLayout();
        // 
        // xGroup
        // 
        xGroup.Controls.Add(baysXLabel);
        xGroup.Controls.Add(baysXBox);
        xGroup.Controls.Add(bayXLabel);
        xGroup.Controls.Add(bayXBox);
        xGroup.Controls.Add(bayXUnit);
        xGroup.Location = new System.Drawing.Point(12, 12);
        xGroup.Name = "xGroup";
        xGroup.Size = new System.Drawing.Size(200, 88);
        xGroup.TabStop = false;
        xGroup.Text = "Along X";
        // 
        // baysXLabel
        // 
        baysXLabel.AutoSize = true;
        baysXLabel.Location = new System.Drawing.Point(12, 27);
        baysXLabel.Name = "baysXLabel";
        baysXLabel.Size = new System.Drawing.Size(70, 15);
        baysXLabel.Text = "Bays";
        // 
        // baysXBox
        // 
        baysXBox.Location = new System.Drawing.Point(70, 24);
        baysXBox.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
        baysXBox.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        baysXBox.Name = "baysXBox";
        baysXBox.Size = new System.Drawing.Size(80, 23);
        baysXBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // bayXLabel
        // 
        bayXLabel.AutoSize = true;
        bayXLabel.Location = new System.Drawing.Point(12, 59);
        bayXLabel.Name = "bayXLabel";
        bayXLabel.Size = new System.Drawing.Size(70, 15);
        bayXLabel.Text = "Width";
        // 
        // bayXBox
        // 
        bayXBox.Location = new System.Drawing.Point(70, 56);
        bayXBox.Name = "bayXBox";
        bayXBox.Size = new System.Drawing.Size(80, 23);
        bayXBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // bayXUnit
        // 
        bayXUnit.AutoSize = true;
        bayXUnit.Location = new System.Drawing.Point(156, 59);
        bayXUnit.Name = "bayXUnit";
        bayXUnit.Size = new System.Drawing.Size(40, 15);
        bayXUnit.Text = "m";
        // 
        // yGroup
        // 
        yGroup.Controls.Add(baysYLabel);
        yGroup.Controls.Add(baysYBox);
        yGroup.Controls.Add(bayYLabel);
        yGroup.Controls.Add(bayYBox);
        yGroup.Controls.Add(bayYUnit);
        yGroup.Location = new System.Drawing.Point(222, 12);
        yGroup.Name = "yGroup";
        yGroup.Size = new System.Drawing.Size(200, 88);
        yGroup.TabStop = false;
        yGroup.Text = "Along Y";
        // 
        // baysYLabel
        // 
        baysYLabel.AutoSize = true;
        baysYLabel.Location = new System.Drawing.Point(12, 27);
        baysYLabel.Name = "baysYLabel";
        baysYLabel.Size = new System.Drawing.Size(70, 15);
        baysYLabel.Text = "Bays";
        // 
        // baysYBox
        // 
        baysYBox.Location = new System.Drawing.Point(70, 24);
        baysYBox.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
        baysYBox.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        baysYBox.Name = "baysYBox";
        baysYBox.Size = new System.Drawing.Size(80, 23);
        baysYBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // bayYLabel
        // 
        bayYLabel.AutoSize = true;
        bayYLabel.Location = new System.Drawing.Point(12, 59);
        bayYLabel.Name = "bayYLabel";
        bayYLabel.Size = new System.Drawing.Size(70, 15);
        bayYLabel.Text = "Width";
        // 
        // bayYBox
        // 
        bayYBox.Location = new System.Drawing.Point(70, 56);
        bayYBox.Name = "bayYBox";
        bayYBox.Size = new System.Drawing.Size(80, 23);
        bayYBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // bayYUnit
        // 
        bayYUnit.AutoSize = true;
        bayYUnit.Location = new System.Drawing.Point(156, 59);
        bayYUnit.Name = "bayYUnit";
        bayYUnit.Size = new System.Drawing.Size(40, 15);
        bayYUnit.Text = "m";
        // 
        // zGroup
        // 
        zGroup.Controls.Add(storiesLabel);
        zGroup.Controls.Add(storiesBox);
        zGroup.Controls.Add(storyHeightLabel);
        zGroup.Controls.Add(storyHeightBox);
        zGroup.Controls.Add(storyHeightUnit);
        zGroup.Location = new System.Drawing.Point(12, 108);
        zGroup.Name = "zGroup";
        zGroup.Size = new System.Drawing.Size(200, 88);
        zGroup.TabStop = false;
        zGroup.Text = "Stories";
        // 
        // storiesLabel
        // 
        storiesLabel.AutoSize = true;
        storiesLabel.Location = new System.Drawing.Point(12, 27);
        storiesLabel.Name = "storiesLabel";
        storiesLabel.Size = new System.Drawing.Size(70, 15);
        storiesLabel.Text = "Stories";
        // 
        // storiesBox
        // 
        storiesBox.Location = new System.Drawing.Point(70, 24);
        storiesBox.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
        storiesBox.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        storiesBox.Name = "storiesBox";
        storiesBox.Size = new System.Drawing.Size(80, 23);
        storiesBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // storyHeightLabel
        // 
        storyHeightLabel.AutoSize = true;
        storyHeightLabel.Location = new System.Drawing.Point(12, 59);
        storyHeightLabel.Name = "storyHeightLabel";
        storyHeightLabel.Size = new System.Drawing.Size(70, 15);
        storyHeightLabel.Text = "Height";
        // 
        // storyHeightBox
        // 
        storyHeightBox.Location = new System.Drawing.Point(70, 56);
        storyHeightBox.Name = "storyHeightBox";
        storyHeightBox.Size = new System.Drawing.Size(80, 23);
        storyHeightBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // storyHeightUnit
        // 
        storyHeightUnit.AutoSize = true;
        storyHeightUnit.Location = new System.Drawing.Point(156, 59);
        storyHeightUnit.Name = "storyHeightUnit";
        storyHeightUnit.Size = new System.Drawing.Size(40, 15);
        storyHeightUnit.Text = "m";
        // 
        // optionGroup
        // 
        optionGroup.Controls.Add(slabLabel);
        optionGroup.Controls.Add(slabBox);
        optionGroup.Controls.Add(slabUnit);
        optionGroup.Controls.Add(fixedCheck);
        optionGroup.Location = new System.Drawing.Point(222, 108);
        optionGroup.Name = "optionGroup";
        optionGroup.Size = new System.Drawing.Size(200, 88);
        optionGroup.TabStop = false;
        optionGroup.Text = "Options";
        // 
        // slabLabel
        // 
        slabLabel.AutoSize = true;
        slabLabel.Location = new System.Drawing.Point(12, 27);
        slabLabel.Name = "slabLabel";
        slabLabel.Size = new System.Drawing.Size(70, 15);
        slabLabel.Text = "Slab";
        // 
        // slabBox
        // 
        slabBox.Location = new System.Drawing.Point(70, 24);
        slabBox.Name = "slabBox";
        slabBox.Size = new System.Drawing.Size(80, 23);
        slabBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // slabUnit
        // 
        slabUnit.AutoSize = true;
        slabUnit.Location = new System.Drawing.Point(156, 27);
        slabUnit.Name = "slabUnit";
        slabUnit.Size = new System.Drawing.Size(40, 15);
        slabUnit.Text = "m";
        // 
        // fixedCheck
        // 
        fixedCheck.AutoSize = true;
        fixedCheck.Location = new System.Drawing.Point(12, 56);
        fixedCheck.Name = "fixedCheck";
        fixedCheck.Size = new System.Drawing.Size(101, 19);
        fixedCheck.Text = "Fixed Bases";
        fixedCheck.UseVisualStyleBackColor = true;
        // 
        // bracingCheck
        // 
        bracingCheck.AutoSize = true;
        bracingCheck.Location = new System.Drawing.Point(14, 206);
        bracingCheck.Name = "bracingCheck";
        bracingCheck.Size = new System.Drawing.Size(73, 19);
        bracingCheck.Text = "Bracing";
        bracingCheck.UseVisualStyleBackColor = true;
        // 
        // noteLabel
        // 
        noteLabel.Location = new System.Drawing.Point(12, 228);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new System.Drawing.Size(200, 15);
        noteLabel.Visible = false;
        // 
        // okButton
        // 
        okButton.Location = new System.Drawing.Point(250, 240);
        okButton.Name = "okButton";
        okButton.Size = new System.Drawing.Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        cancelButton.Location = new System.Drawing.Point(342, 240);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new System.Drawing.Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // tips
        // 
        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;
        // 
        // BuildingForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new System.Drawing.Size(434, 279);
        Controls.Add(xGroup);
        Controls.Add(yGroup);
        Controls.Add(zGroup);
        Controls.Add(optionGroup);
        Controls.Add(bracingCheck);
        Controls.Add(noteLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "BuildingForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Building Frame";
        xGroup.ResumeLayout(false);
        xGroup.PerformLayout();
        yGroup.ResumeLayout(false);
        yGroup.PerformLayout();
        zGroup.ResumeLayout(false);
        zGroup.PerformLayout();
        optionGroup.ResumeLayout(false);
        optionGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)baysXBox).EndInit();
        ((System.ComponentModel.ISupportInitialize)baysYBox).EndInit();
        ((System.ComponentModel.ISupportInitialize)storiesBox).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    private System.Windows.Forms.GroupBox xGroup;
    private System.Windows.Forms.Label baysXLabel;
    private System.Windows.Forms.NumericUpDown baysXBox;
    private System.Windows.Forms.Label bayXLabel;
    private System.Windows.Forms.TextBox bayXBox;
    private System.Windows.Forms.Label bayXUnit;
    private System.Windows.Forms.GroupBox yGroup;
    private System.Windows.Forms.Label baysYLabel;
    private System.Windows.Forms.NumericUpDown baysYBox;
    private System.Windows.Forms.Label bayYLabel;
    private System.Windows.Forms.TextBox bayYBox;
    private System.Windows.Forms.Label bayYUnit;
    private System.Windows.Forms.GroupBox zGroup;
    private System.Windows.Forms.Label storiesLabel;
    private System.Windows.Forms.NumericUpDown storiesBox;
    private System.Windows.Forms.Label storyHeightLabel;
    private System.Windows.Forms.TextBox storyHeightBox;
    private System.Windows.Forms.Label storyHeightUnit;
    private System.Windows.Forms.GroupBox optionGroup;
    private System.Windows.Forms.Label slabLabel;
    private System.Windows.Forms.TextBox slabBox;
    private System.Windows.Forms.Label slabUnit;
    private System.Windows.Forms.CheckBox fixedCheck;
    private System.Windows.Forms.CheckBox bracingCheck;
    private System.Windows.Forms.Label noteLabel;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.ToolTip tips;

    #endregion
}
