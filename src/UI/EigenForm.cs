/*
 * Asks for the load case or combination and the number of modes for a buckling or modal analysis.
 * The same dialog serves both, with its title, label, note and tips chosen by the buckling flag.
 * Ask takes the caller's current choices through ref parameters and writes the new ones back only
 * when OK closes the dialog, so Cancel leaves them unchanged.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>How many buckling or vibration modes to find, and for which load.</summary>
public class EigenForm : Form
{
    private Label setLabel;
    private ComboBox setCombo;
    private Label modesLabel;
    private NumericUpDown modesBox;
    private Label noteLabel;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;
    private System.ComponentModel.IContainer components = null;

    public EigenForm()
    {
        InitializeComponent();
    }

    /// <summary>Asks for a buckling analysis (the loads of a case or combination whose axial
    /// forces give the factor λ) or a modal one (its downward loads, over g, as the mass).
    /// Returns false on Cancel.</summary>
    public static bool Ask(IWin32Window owner, bool buckling, List<string> labels,
        ref int set, ref int modes)
    {
        using (var f = new EigenForm())
        {
            f.Text = buckling ? "Buckling Analysis" : "Modal Analysis";
            f.setLabel.Text = buckling ? "Loads" : "Mass";
            f.noteLabel.Text = buckling
                ? "Linear buckling: the factors λ by which the loads of the chosen load case "
                  + "or combination must be multiplied for the structure to buckle. It needs "
                  + "members (or shell areas) in compression, e.g. a strength combination such "
                  + "as 1.2D + 1.6L."
                : "Free vibration: the mass is the downward (−Z) loads of the chosen load case "
                  + "or combination divided by g, acting in X, Y and Z. Include the "
                  + "self-weight, e.g. the dead load case, or a combination such as D + 0.25L.";
            FormHelp.Attach(f, f.noteLabel, false);
            foreach (var l in labels) f.setCombo.Items.Add(l);
            // With no labels nothing is selected, and OkButton_Click then refuses OK. Otherwise
            // the index is clamped, so set 5 with three labels selects 2.
            if (labels.Count > 0) f.setCombo.SelectedIndex = Math.Max(0, Math.Min(labels.Count - 1, set));
            // The spinner's range is 1 to 50, as set in InitializeComponent.
            DialogText.Set(f.modesBox, modes);
            var setTip = buckling
                ? "The load case or combination whose axial forces are used; the result is "
                  + "the factor λ on these loads."
                : "The downward loads of this load case or combination ÷ g, acting in X, Y "
                  + "and Z. Include the self-weight (e.g. D, or D + 0.25L).";
            f.tips.SetToolTip(f.setLabel, setTip);
            f.tips.SetToolTip(f.setCombo, setTip);
            var modesTip = buckling
                ? "Number of buckling modes (the lowest factors λ)."
                : "Number of vibration modes (the lowest frequencies).";
            f.tips.SetToolTip(f.modesLabel, modesTip);
            f.tips.SetToolTip(f.modesBox, modesTip);
            if (f.ShowDialog(owner) != DialogResult.OK) return false;
            set = f.setCombo.SelectedIndex;
            // Value is a decimal, and the cast to int drops any fraction. The result lies between
            // 1 and 50.
            modes = (int)f.modesBox.Value;
            return true;
        }
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // No selection happens only when the labels list was empty. OK then does nothing, and the
        // user can only cancel.
        if (setCombo.SelectedIndex < 0) return;
        DialogResult = DialogResult.OK;
    }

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
        setLabel = new Label();
        setCombo = new ComboBox();
        modesLabel = new Label();
        modesBox = new NumericUpDown();
        noteLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        ((System.ComponentModel.ISupportInitialize)modesBox).BeginInit();
        SuspendLayout();
        // setLabel
        setLabel.AutoSize = true;
        setLabel.Location = new Point(12, 15);
        setLabel.Name = "setLabel";
        setLabel.Size = new Size(50, 15);
        setLabel.Text = "Mass";
        // setCombo
        setCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        setCombo.Location = new Point(90, 12);
        setCombo.Name = "setCombo";
        setCombo.Size = new Size(332, 23);
        // modesLabel
        modesLabel.AutoSize = true;
        modesLabel.Location = new Point(12, 47);
        modesLabel.Name = "modesLabel";
        modesLabel.Size = new Size(50, 15);
        modesLabel.Text = "Modes";
        // modesBox
        modesBox.Location = new Point(90, 44);
        modesBox.Maximum = 50;
        modesBox.Minimum = 1;
        modesBox.Name = "modesBox";
        modesBox.Size = new Size(80, 23);
        modesBox.TextAlign = HorizontalAlignment.Center;
        // noteLabel
        noteLabel.Location = new Point(12, 70);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;
        // okButton
        okButton.Location = new Point(250, 82);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // cancelButton
        cancelButton.Location = new Point(342, 82);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        // tips
        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;
        // EigenForm
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(434, 121);
        Controls.Add(setLabel);
        Controls.Add(setCombo);
        Controls.Add(modesLabel);
        Controls.Add(modesBox);
        Controls.Add(noteLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "EigenForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Modal Analysis";
        ((System.ComponentModel.ISupportInitialize)modesBox).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
