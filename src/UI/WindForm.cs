/*
 * Edits a Values object in place through a fixed modal dialog. Ask copies each field into its
 * control, formats lengths with the length unit kind, fills the two combos, attaches tooltips and
 * shows the form. OK reads the eight text boxes in order with range checks. It stops at the first
 * failure and leaves Values untouched, writing all fields back together only when every read
 * passes. Cancel or closing the window leaves Values as it was, and Ask's result tells the caller
 * which happened.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

// Inputs for ASCE 7-22 MWFRS wind. Every factor is explicit and editable; the values in
// Values are only the starting defaults.
public class WindForm : Form
{
    /// <summary>
    /// Holds the dialog's inputs; V is in whichever unit Mph selects.
    /// </summary>
    public sealed class Values
    {
        public double V = 50, Kzt = 1, Ke = 1, Kd = 0.85, G = 0.85, GCpi = 0.18;
        public double Width = 6, Length = 30;
        public bool Mph;
        public int Exposure = 1;    // index into the exposure combo: 0 = B, 1 = C, 2 = D
        /// <summary>
        /// Uses the exact mph factor, e.g. V = 100 with Mph set gives 44.704; with Mph clear V
        /// passes through unchanged.
        /// </summary>
        public double VInMetresPerSecond => Mph ? V * 0.44704 : V;
    }

    /// <summary>
    /// The object given to Ask; OkButton_Click writes into it directly.
    /// </summary>
    private Values _v;

    public static bool Ask(IWin32Window owner, string note, Values v)
    {
        using var f = new WindForm();
        f._v = v;
        f.noteLabel.Text = note;
        FormHelp.Attach(f, f.noteLabel, false);
        f.vBox.Text = DialogText.Num(v.V);
        // Item order matters: index 1 is mph here, and OK maps index 1 back to Mph.
        f.vUnitCombo.Items.AddRange(["m/s", "mph"]);
        f.vUnitCombo.SelectedIndex = v.Mph ? 1 : 0;
        f.exposureCombo.Items.AddRange(["B – Urban", "C – Open", "D – Flat / Water"]);
        // An out-of-range Exposure is clamped, e.g. 7 shows D and -1 shows B, and OK then stores
        // the clamped index.
        f.exposureCombo.SelectedIndex = Math.Max(0, Math.Min(2, v.Exposure));
        f.kztBox.Text = DialogText.Num(v.Kzt);
        f.keBox.Text = DialogText.Num(v.Ke);
        f.kdBox.Text = DialogText.Num(v.Kd);
        f.gBox.Text = DialogText.Num(v.G);
        f.gcpiBox.Text = DialogText.Num(v.GCpi);
        // Both length rows show the same unit symbol.
        var gu = DisplayUnits.Sym(UnitKind.Length);
        f.widthBox.Text = DialogText.Num(v.Width, UnitKind.Length);
        f.widthUnit.Text = gu;
        f.lengthBox.Text = DialogText.Num(v.Length, UnitKind.Length);
        f.lengthUnit.Text = gu;
        f.Tip(f.vLabel,        f.vBox,        "Basic wind speed (ASCE 7-22 maps).");
        f.Tip(f.exposureLabel, f.exposureCombo,
              "Exposure category (§26.7). B: urban, suburban and wooded areas. C: open terrain with " +
              "scattered obstructions. D: flat, unobstructed areas and water surfaces.");
        f.Tip(f.kztLabel,      f.kztBox,      "Topographic factor (§26.8).");
        f.Tip(f.keLabel,       f.keBox,       "Ground elevation factor (Table 26.9-1).");
        f.Tip(f.kdLabel,       f.kdBox,       "Directionality factor (Table 26.6-1).");
        f.Tip(f.gLabel,        f.gBox,        "Gust effect factor (§26.11).");
        f.Tip(f.gcpiLabel,     f.gcpiBox,     "Internal pressure coefficient, used as + and − (Table 26.13-1).");
        // The group box gets its tooltip straight from the ToolTip because the Tip helper needs a
        // label and input pair.
        f.tips.SetToolTip(f.frameGroup, "Used only when a direction has a single frame (no neighbours to take the width from).");
        f.Tip(f.widthLabel,    f.widthBox,    "Tributary width of the single frame.");
        f.Tip(f.lengthLabel,   f.lengthBox,   "Building length B, across the wind.");
        return f.ShowDialog(owner) == DialogResult.OK;
    }

    /// <summary>
    /// Puts one text on both the label and its input so hovering either shows it.
    /// </summary>
    private void Tip(Control a, Control b, string text) { tips.SetToolTip(a, text); tips.SetToolTip(b, text); }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // Each read returns early on failure, so no field of Values changes unless all eight pass;
        // V must be at least 1 in whichever unit is chosen.
        if (!DialogText.Read(this, vBox,     UnitKind.None,   min: 1,   max: double.PositiveInfinity, v: out var v))      return;
        if (!DialogText.Read(this, kztBox,   UnitKind.None,   min: 0.5, max: 5,   v: out var kzt))    return;
        if (!DialogText.Read(this, keBox,    UnitKind.None,   min: 0.5, max: 1,   v: out var ke))     return;
        if (!DialogText.Read(this, kdBox,    UnitKind.None,   min: 0.5, max: 1,   v: out var kd))     return;
        if (!DialogText.Read(this, gBox,     UnitKind.None,   min: 0.5, max: 2,   v: out var g))      return;
        if (!DialogText.Read(this, gcpiBox,  UnitKind.None,   min: 0,   max: 1,   v: out var gcpi))   return;
        // Width may be zero, while Length must be at least 0.1.
        if (!DialogText.Read(this, widthBox, UnitKind.Length, min: 0,   max: double.PositiveInfinity, v: out var w))      return;
        if (!DialogText.Read(this, lengthBox,UnitKind.Length, min: 0.1, max: double.PositiveInfinity, v: out var l))      return;
        // Only the unit choice is stored; V is not converted, so it keeps the number as typed.
        _v.V = v; _v.Mph = vUnitCombo.SelectedIndex == 1; _v.Exposure = exposureCombo.SelectedIndex;
        _v.Kzt = kzt; _v.Ke = ke; _v.Kd = kd; _v.G = g; _v.GCpi = gcpi;
        _v.Width = w; _v.Length = l;
        // Closes the form and makes Ask return true.
        DialogResult = DialogResult.OK;
    }

    // -----------------------------------------------------------------------
    // Designer-generated controls below.
    // -----------------------------------------------------------------------

    private System.ComponentModel.IContainer components = null;
    private Label vLabel;
    private TextBox vBox;
    private ComboBox vUnitCombo;
    private Label exposureLabel;
    private ComboBox exposureCombo;
    private GroupBox factorGroup;
    private Label kztLabel;
    private TextBox kztBox;
    private Label keLabel;
    private TextBox keBox;
    private Label kdLabel;
    private TextBox kdBox;
    private Label gLabel;
    private TextBox gBox;
    private Label gcpiLabel;
    private TextBox gcpiBox;
    private GroupBox frameGroup;
    private Label widthLabel;
    private TextBox widthBox;
    private Label widthUnit;
    private Label lengthLabel;
    private TextBox lengthBox;
    private Label lengthUnit;
    private Label noteLabel;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;

    public WindForm()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// OK has no DialogResult of its own, so the form closes on OK only when OkButton_Click sets
    /// one. Cancel closes directly, and AcceptButton and CancelButton map Enter and Esc to these
    /// buttons.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.vLabel = new Label();
        this.vBox = new TextBox();
        this.vUnitCombo = new ComboBox();
        this.exposureLabel = new Label();
        this.exposureCombo = new ComboBox();
        this.factorGroup = new GroupBox();
        this.kztLabel = new Label();
        this.kztBox = new TextBox();
        this.keLabel = new Label();
        this.keBox = new TextBox();
        this.kdLabel = new Label();
        this.kdBox = new TextBox();
        this.gLabel = new Label();
        this.gBox = new TextBox();
        this.gcpiLabel = new Label();
        this.gcpiBox = new TextBox();
        this.frameGroup = new GroupBox();
        this.widthLabel = new Label();
        this.widthBox = new TextBox();
        this.widthUnit = new Label();
        this.lengthLabel = new Label();
        this.lengthBox = new TextBox();
        this.lengthUnit = new Label();
        this.noteLabel = new Label();
        this.okButton = new Button();
        this.cancelButton = new Button();
        this.tips = new ToolTip(this.components);
        this.factorGroup.SuspendLayout();
        this.frameGroup.SuspendLayout();
        this.SuspendLayout();

        this.vLabel.AutoSize = true;
        this.vLabel.Location = new System.Drawing.Point(12, 15);
        this.vLabel.Name = "vLabel";
        this.vLabel.Size = new System.Drawing.Size(20, 15);
        this.vLabel.Text = "V";

        this.vBox.Location = new System.Drawing.Point(100, 12);
        this.vBox.Name = "vBox";
        this.vBox.Size = new System.Drawing.Size(80, 23);
        this.vBox.TextAlign = HorizontalAlignment.Center;

        this.vUnitCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        this.vUnitCombo.Location = new System.Drawing.Point(186, 12);
        this.vUnitCombo.Name = "vUnitCombo";
        this.vUnitCombo.Size = new System.Drawing.Size(70, 23);

        this.exposureLabel.AutoSize = true;
        this.exposureLabel.Location = new System.Drawing.Point(12, 47);
        this.exposureLabel.Name = "exposureLabel";
        this.exposureLabel.Size = new System.Drawing.Size(60, 15);
        this.exposureLabel.Text = "Exposure";

        this.exposureCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        this.exposureCombo.Location = new System.Drawing.Point(100, 44);
        this.exposureCombo.Name = "exposureCombo";
        this.exposureCombo.Size = new System.Drawing.Size(156, 23);

        this.factorGroup.Location = new System.Drawing.Point(12, 78);
        this.factorGroup.Name = "factorGroup";
        this.factorGroup.Size = new System.Drawing.Size(276, 184);
        this.factorGroup.TabStop = false;
        this.factorGroup.Text = "Factors";

        this.kztLabel.AutoSize = true;
        this.kztLabel.Location = new System.Drawing.Point(12, 27);
        this.kztLabel.Name = "kztLabel";
        this.kztLabel.Size = new System.Drawing.Size(60, 15);
        this.kztLabel.Text = "Kzt";

        this.kztBox.Location = new System.Drawing.Point(88, 24);
        this.kztBox.Name = "kztBox";
        this.kztBox.Size = new System.Drawing.Size(100, 23);
        this.kztBox.TextAlign = HorizontalAlignment.Center;

        this.keLabel.AutoSize = true;
        this.keLabel.Location = new System.Drawing.Point(12, 59);
        this.keLabel.Name = "keLabel";
        this.keLabel.Size = new System.Drawing.Size(60, 15);
        this.keLabel.Text = "Ke";

        this.keBox.Location = new System.Drawing.Point(88, 56);
        this.keBox.Name = "keBox";
        this.keBox.Size = new System.Drawing.Size(100, 23);
        this.keBox.TextAlign = HorizontalAlignment.Center;

        this.kdLabel.AutoSize = true;
        this.kdLabel.Location = new System.Drawing.Point(12, 91);
        this.kdLabel.Name = "kdLabel";
        this.kdLabel.Size = new System.Drawing.Size(60, 15);
        this.kdLabel.Text = "Kd";

        this.kdBox.Location = new System.Drawing.Point(88, 88);
        this.kdBox.Name = "kdBox";
        this.kdBox.Size = new System.Drawing.Size(100, 23);
        this.kdBox.TextAlign = HorizontalAlignment.Center;

        this.gLabel.AutoSize = true;
        this.gLabel.Location = new System.Drawing.Point(12, 123);
        this.gLabel.Name = "gLabel";
        this.gLabel.Size = new System.Drawing.Size(60, 15);
        this.gLabel.Text = "G";

        this.gBox.Location = new System.Drawing.Point(88, 120);
        this.gBox.Name = "gBox";
        this.gBox.Size = new System.Drawing.Size(100, 23);
        this.gBox.TextAlign = HorizontalAlignment.Center;

        this.gcpiLabel.AutoSize = true;
        this.gcpiLabel.Location = new System.Drawing.Point(12, 155);
        this.gcpiLabel.Name = "gcpiLabel";
        this.gcpiLabel.Size = new System.Drawing.Size(60, 15);
        this.gcpiLabel.Text = "GCpi";

        this.gcpiBox.Location = new System.Drawing.Point(88, 152);
        this.gcpiBox.Name = "gcpiBox";
        this.gcpiBox.Size = new System.Drawing.Size(100, 23);
        this.gcpiBox.TextAlign = HorizontalAlignment.Center;

        this.frameGroup.Location = new System.Drawing.Point(12, 270);
        this.frameGroup.Name = "frameGroup";
        this.frameGroup.Size = new System.Drawing.Size(276, 88);
        this.frameGroup.TabStop = false;
        this.frameGroup.Text = "One Frame Only";

        this.widthLabel.AutoSize = true;
        this.widthLabel.Location = new System.Drawing.Point(12, 27);
        this.widthLabel.Name = "widthLabel";
        this.widthLabel.Size = new System.Drawing.Size(60, 15);
        this.widthLabel.Text = "Width";

        this.widthBox.Location = new System.Drawing.Point(88, 24);
        this.widthBox.Name = "widthBox";
        this.widthBox.Size = new System.Drawing.Size(100, 23);
        this.widthBox.TextAlign = HorizontalAlignment.Center;

        this.widthUnit.AutoSize = true;
        this.widthUnit.Location = new System.Drawing.Point(194, 27);
        this.widthUnit.Name = "widthUnit";
        this.widthUnit.Size = new System.Drawing.Size(40, 15);
        this.widthUnit.Text = "m";

        this.lengthLabel.AutoSize = true;
        this.lengthLabel.Location = new System.Drawing.Point(12, 59);
        this.lengthLabel.Name = "lengthLabel";
        this.lengthLabel.Size = new System.Drawing.Size(60, 15);
        this.lengthLabel.Text = "Length B";

        this.lengthBox.Location = new System.Drawing.Point(88, 56);
        this.lengthBox.Name = "lengthBox";
        this.lengthBox.Size = new System.Drawing.Size(100, 23);
        this.lengthBox.TextAlign = HorizontalAlignment.Center;

        this.lengthUnit.AutoSize = true;
        this.lengthUnit.Location = new System.Drawing.Point(194, 59);
        this.lengthUnit.Name = "lengthUnit";
        this.lengthUnit.Size = new System.Drawing.Size(40, 15);
        this.lengthUnit.Text = "m";

        this.noteLabel.Location = new System.Drawing.Point(12, 362);
        this.noteLabel.Name = "noteLabel";
        this.noteLabel.Size = new System.Drawing.Size(200, 15);
        this.noteLabel.Visible = false;

        this.okButton.Location = new System.Drawing.Point(116, 370);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(80, 27);
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.OkButton_Click);

        this.cancelButton.Location = new System.Drawing.Point(208, 370);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(80, 27);
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.DialogResult = DialogResult.Cancel;

        this.factorGroup.Controls.Add(this.kztLabel);
        this.factorGroup.Controls.Add(this.kztBox);
        this.factorGroup.Controls.Add(this.keLabel);
        this.factorGroup.Controls.Add(this.keBox);
        this.factorGroup.Controls.Add(this.kdLabel);
        this.factorGroup.Controls.Add(this.kdBox);
        this.factorGroup.Controls.Add(this.gLabel);
        this.factorGroup.Controls.Add(this.gBox);
        this.factorGroup.Controls.Add(this.gcpiLabel);
        this.factorGroup.Controls.Add(this.gcpiBox);
        this.frameGroup.Controls.Add(this.widthLabel);
        this.frameGroup.Controls.Add(this.widthBox);
        this.frameGroup.Controls.Add(this.widthUnit);
        this.frameGroup.Controls.Add(this.lengthLabel);
        this.frameGroup.Controls.Add(this.lengthBox);
        this.frameGroup.Controls.Add(this.lengthUnit);

        this.tips.AutoPopDelay = 15000;
        this.tips.InitialDelay = 400;
        this.tips.ReshowDelay = 100;

        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(300, 409);
        this.Controls.Add(this.vLabel);
        this.Controls.Add(this.vBox);
        this.Controls.Add(this.vUnitCombo);
        this.Controls.Add(this.exposureLabel);
        this.Controls.Add(this.exposureCombo);
        this.Controls.Add(this.factorGroup);
        this.Controls.Add(this.frameGroup);
        this.Controls.Add(this.noteLabel);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "WindForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Wind Load (ASCE 7-22)";
        this.factorGroup.ResumeLayout(false);
        this.factorGroup.PerformLayout();
        this.frameGroup.ResumeLayout(false);
        this.frameGroup.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
