namespace SOLLAVIK.Frame3D.UI;

partial class ChoiceForm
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
        noteLabel = new Label();
        choiceList = new ListBox();
        buttonPanel = new FlowLayoutPanel();
        okButton = new Button();
        cancelButton = new Button();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        // 
        // noteLabel
        // 
        noteLabel.Dock = DockStyle.Top;
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(400, 40);
        noteLabel.Text = "Choose an item.";
        // 
        // choiceList
        // 
        choiceList.Dock = DockStyle.Fill;
        choiceList.IntegralHeight = false;
        choiceList.Name = "choiceList";
        choiceList.Size = new Size(400, 210);
        choiceList.TabIndex = 0;
        choiceList.DoubleClick += ChoiceList_DoubleClick;
        // 
        // buttonPanel
        // 
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.FlowDirection = FlowDirection.RightToLeft;
        buttonPanel.Name = "buttonPanel";
        buttonPanel.Padding = new Padding(0, 8, 0, 0);
        buttonPanel.Size = new Size(400, 40);
        buttonPanel.TabIndex = 1;
        // 
        // okButton
        // 
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // ChoiceForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        AcceptButton = okButton;
        CancelButton = cancelButton;
        ClientSize = new Size(420, 300);
        Controls.Add(choiceList);
        Controls.Add(noteLabel);
        Controls.Add(buttonPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ChoiceForm";
        Padding = new Padding(10);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Choose";
        buttonPanel.ResumeLayout(false);
        buttonPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    private Label noteLabel;
    private ListBox choiceList;
    private FlowLayoutPanel buttonPanel;
    private Button okButton;
    private Button cancelButton;
}
