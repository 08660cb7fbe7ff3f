/*
 * Fills a modal dialog from a SeismicSettings object, lets the user edit it, and copies the edited
 * values back only when every numeric field passes its range check. Ask is the only entry point:
 * it stores the settings and mass-source ids on the form, loads every control, attaches tooltips,
 * and then blocks in ShowDialog. The OK handler reads and validates all text boxes first and only
 * then writes every field. Cancel, Escape or closing the window leave the settings untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// The response-spectrum analysis: its own seismic hazard, period, masses,
/// limits and modes.
/// </summary>
public class SpectrumForm : Form
{
    /// <summary>
    /// The caller's settings object, edited in place; it is written only in OkButton_Click and only
    /// after all reads have succeeded.
    /// </summary>
    SeismicSettings _s;
    /// <summary>
    /// Ids parallel to the labels in massCombo, so a combo index maps directly to a mass-source id;
    /// both lists must have the same order and count.
    /// </summary>
    List<int> _massIds;

    GroupBox siteGroup;
    Label sdsLabel;
    TextBox sdsBox;
    Label sdsUnit;
    Label sd1Label;
    TextBox sd1Box;
    Label sd1Unit;
    Label s1Label;
    TextBox s1Box;
    Label s1Unit;
    Label tlLabel;
    TextBox tlBox;
    Label tlUnit;
    GroupBox systemGroup;
    Label rLabel;
    TextBox rBox;
    Label cdLabel;
    TextBox cdBox;
    Label ieLabel;
    TextBox ieBox;
    Label rhoLabel;
    TextBox rhoBox;
    Label periodLabel;
    ComboBox periodCombo;
    Label massLabel;
    ComboBox massCombo;
    Label driftLabel;
    TextBox driftBox;
    Label driftUnit;
    GroupBox modesGroup;
    Label modesLabel;
    NumericUpDown modesBox;
    Label dampingLabel;
    TextBox dampingBox;
    Label dampingUnit;
    CheckBox autoCheck;
    GroupBox optionsGroup;
    CheckBox orthoCheck;
    CheckBox torsionCheck;
    CheckBox thetaCheck;
    Label noteLabel;
    Button okButton;
    Button cancelButton;
    ToolTip tips;
    /// <summary>
    /// Owns the ToolTip, so disposing the form also releases it.
    /// </summary>
    IContainer components = null;

    public SpectrumForm()
    {
        InitializeComponent();
    }

    /// <summary>Shows the form and writes the answer into s.</summary>
    public static bool Ask(IWin32Window owner, string note, SeismicSettings s,
        List<string> massLabels, List<int> massIds)
    {
        // The using block disposes the form once ShowDialog returns; the results live on in s, not
        // on the form.
        using (var dlg = new SpectrumForm())
        {
            dlg._s = s;
            dlg._massIds = massIds;
            dlg.noteLabel.Text = note;
            FormHelp.Attach(dlg, dlg.noteLabel, false);

            dlg.sdsBox.Text = DialogText.Num(s.SDS, UnitKind.None);
            dlg.sd1Box.Text = DialogText.Num(s.SD1, UnitKind.None);
            dlg.s1Box.Text = DialogText.Num(s.S1, UnitKind.None);
            dlg.tlBox.Text = DialogText.Num(s.TL, UnitKind.None);
            dlg.rBox.Text = DialogText.Num(s.R, UnitKind.None);
            dlg.cdBox.Text = DialogText.Num(s.Cd, UnitKind.None);
            dlg.ieBox.Text = DialogText.Num(s.Ie, UnitKind.None);
            dlg.rhoBox.Text = DialogText.Num(s.Rho, UnitKind.None);
            dlg.periodCombo.Items.AddRange(new object[]
            {
                "Steel Moment Frame", "Concrete Moment Frame",
                "Steel EBF / BRBF", "Other Systems",
            });
            // Clamps the enum value so that an out-of-range value still selects an item, for
            // example 7 selects index 3 and -1 selects index 0. The item order must match
            // PeriodSystem, because OK casts the index straight back.
            dlg.periodCombo.SelectedIndex = Math.Max(0, Math.Min(3, (int)s.System));
            foreach (var label in massLabels) dlg.massCombo.Items.Add(label);
            // IndexOf returns -1 when the stored source is not among the ids, which falls back to
            // the first entry.
            dlg.massCombo.SelectedIndex = Math.Max(0, massIds.IndexOf(s.MassSource));
            dlg.driftBox.Text = DialogText.Num(s.DriftLimit, UnitKind.None);
            DialogText.Set(dlg.modesBox, s.Modes);
            // Damping is stored as a fraction but edited as a percent, so 0.05 shows as 5; the OK
            // handler divides by 100.
            dlg.dampingBox.Text = DialogText.Num(s.Damping * 100, UnitKind.None);
            dlg.autoCheck.Checked = s.AutoModes;
            dlg.orthoCheck.Checked = s.Orthogonal;
            dlg.torsionCheck.Checked = s.AccidentalTorsion;
            dlg.thetaCheck.Checked = s.AmplifyTheta;

            dlg.Tip(dlg.sdsLabel, dlg.sdsBox,
                "Design spectral acceleration at short periods (§11.4.5).");
            dlg.Tip(dlg.sd1Label, dlg.sd1Box,
                "Design spectral acceleration at 1 s (§11.4.5).");
            dlg.Tip(dlg.s1Label, dlg.s1Box,
                "Mapped acceleration at 1 s: used for the minimum Cs (Eq. 12.8-6).");
            dlg.Tip(dlg.tlLabel, dlg.tlBox,
                "Long-period transition period (Chapter 22 maps).");
            dlg.Tip(dlg.rLabel, dlg.rBox,
                "Response modification coefficient (Table 12.2-1).");
            dlg.Tip(dlg.cdLabel, dlg.cdBox,
                "Deflection amplification factor (Table 12.2-1).");
            dlg.Tip(dlg.ieLabel, dlg.ieBox,
                "Importance factor (Table 1.5-2).");
            dlg.Tip(dlg.rhoLabel, dlg.rhoBox,
                "Redundancy factor (§12.3.4): 1.0 or 1.3.");
            dlg.Tip(dlg.periodLabel, dlg.periodCombo,
                "For the approximate period Ta = Ct·hn^x (Table 12.8-2). Steel " +
                "moment frame: Ct = 0.0724, x = 0.8; concrete moment frame: " +
                "0.0466, 0.9; steel EBF / BRBF: 0.0731, 0.75; other systems: " +
                "0.0488, 0.75.");
            dlg.Tip(dlg.massLabel, dlg.massCombo,
                "The effective seismic weight W: all dead load cases, one load " +
                "case or a combination.");
            dlg.Tip(dlg.driftLabel, dlg.driftBox,
                "Allowable story drift ratio Δa / hsx (Table 12.12-1).");
            dlg.Tip(dlg.modesLabel, dlg.modesBox, "Number of modes in the analysis.");
            dlg.Tip(dlg.dampingLabel, dlg.dampingBox, "Modal damping ratio.");
            dlg.tips.SetToolTip(dlg.autoCheck,
                "Adds modes until 90 % of the mass takes part in each direction " +
                "(§12.9.1.1).");
            dlg.tips.SetToolTip(dlg.orthoCheck,
                "Each direction plus 30 % of the other (§12.5.3.1).");
            dlg.tips.SetToolTip(dlg.torsionCheck,
                "Accidental torsion ±0.05·B at every level (§12.8.4.2).");
            dlg.tips.SetToolTip(dlg.thetaCheck,
                "Multiplies by 1 / (1 − θ) where the stability coefficient " +
                "θ > 0.10 (§12.8.7).");

            // Returns true only when the OK handler has set DialogResult.OK. The Cancel button,
            // Escape and the close box all give another result.
            return dlg.ShowDialog(owner) == DialogResult.OK;
        }
    }

    /// <summary>
    /// Puts the same text on the label and its input, so hovering over either one shows the tip.
    /// </summary>
    void Tip(Control a, Control b, string text)
    {
        tips.SetToolTip(a, text);
        tips.SetToolTip(b, text);
    }

    /// <summary>
    /// Each Read returns false on bad or out-of-range input, and the handler then returns without
    /// setting DialogResult, so the dialog stays open. Because every read comes before any write, a
    /// rejected field leaves _s wholly unchanged. The damping range of 0.5–20 is in percent, which
    /// is 0.005–0.2 as a fraction.
    /// </summary>
    void OkButton_Click(object sender, EventArgs e)
    {
        if (!DialogText.Read(this, sdsBox, UnitKind.None, 0.01, 5.0, out double sds))
            return;
        if (!DialogText.Read(this, sd1Box, UnitKind.None, 0.01, 5.0, out double sd1))
            return;
        if (!DialogText.Read(this, s1Box, UnitKind.None, 0.0, 5.0, out double s1))
            return;
        if (!DialogText.Read(this, tlBox, UnitKind.None, 1.0, 20.0, out double tl))
            return;
        if (!DialogText.Read(this, rBox, UnitKind.None, 1.0, 10.0, out double r))
            return;
        if (!DialogText.Read(this, cdBox, UnitKind.None, 1.0, 10.0, out double cd))
            return;
        if (!DialogText.Read(this, ieBox, UnitKind.None, 1.0, 1.5, out double ie))
            return;
        if (!DialogText.Read(this, rhoBox, UnitKind.None, 1.0, 1.3, out double rho))
            return;
        if (!DialogText.Read(this, driftBox, UnitKind.None, 0.001, 0.1, out double drift))
            return;
        if (!DialogText.Read(this, dampingBox, UnitKind.None, 0.5, 20.0, out double damping))
            return;

        _s.SDS = sds;
        _s.SD1 = sd1;
        _s.S1 = s1;
        _s.TL = tl;
        _s.R = r;
        _s.Cd = cd;
        _s.Ie = ie;
        _s.Rho = rho;
        // Valid because periodCombo is a DropDownList that holds exactly the four items in enum
        // order, and Ask always selects one of them.
        _s.System = (PeriodSystem)periodCombo.SelectedIndex;
        // Max(0, …) turns a missing selection (-1) into the first mass source instead of an index
        // error.
        _s.MassSource = _massIds[Math.Max(0, massCombo.SelectedIndex)];
        _s.DriftLimit = drift;
        // modesBox limits its value to 1–300, so this cast always gives a whole number in that
        // range.
        _s.Modes = (int)modesBox.Value;
        _s.Damping = damping / 100.0;
        _s.AutoModes = autoCheck.Checked;
        _s.Orthogonal = orthoCheck.Checked;
        _s.AccidentalTorsion = torsionCheck.Checked;
        _s.AmplifyTheta = thetaCheck.Checked;
        // Setting DialogResult on a modal form closes it and ends ShowDialog in Ask.
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Disposes the component container, including the ToolTip, before the base form releases its
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the fixed layout. The OK button has no DialogResult of its own, so closing depends
    /// entirely on validation in its Click handler, while Cancel closes directly. noteLabel starts
    /// hidden, and Ask only fills its text.
    /// </summary>
    void InitializeComponent()
    {
        components = new Container();
        siteGroup = new GroupBox();
        sdsLabel = new Label();
        sdsBox = new TextBox();
        sdsUnit = new Label();
        sd1Label = new Label();
        sd1Box = new TextBox();
        sd1Unit = new Label();
        s1Label = new Label();
        s1Box = new TextBox();
        s1Unit = new Label();
        tlLabel = new Label();
        tlBox = new TextBox();
        tlUnit = new Label();
        systemGroup = new GroupBox();
        rLabel = new Label();
        rBox = new TextBox();
        cdLabel = new Label();
        cdBox = new TextBox();
        ieLabel = new Label();
        ieBox = new TextBox();
        rhoLabel = new Label();
        rhoBox = new TextBox();
        periodLabel = new Label();
        periodCombo = new ComboBox();
        massLabel = new Label();
        massCombo = new ComboBox();
        driftLabel = new Label();
        driftBox = new TextBox();
        driftUnit = new Label();
        modesGroup = new GroupBox();
        modesLabel = new Label();
        modesBox = new NumericUpDown();
        dampingLabel = new Label();
        dampingBox = new TextBox();
        dampingUnit = new Label();
        autoCheck = new CheckBox();
        optionsGroup = new GroupBox();
        orthoCheck = new CheckBox();
        torsionCheck = new CheckBox();
        thetaCheck = new CheckBox();
        noteLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        siteGroup.SuspendLayout();
        systemGroup.SuspendLayout();
        modesGroup.SuspendLayout();
        optionsGroup.SuspendLayout();
        ((ISupportInitialize)modesBox).BeginInit();
        SuspendLayout();

        siteGroup.Location = new Point(12, 12);
        siteGroup.Name = "siteGroup";
        siteGroup.Size = new Size(200, 152);
        siteGroup.TabStop = false;
        siteGroup.Text = "Site";

        sdsLabel.AutoSize = true;
        sdsLabel.Location = new Point(12, 27);
        sdsLabel.Name = "sdsLabel";
        sdsLabel.Size = new Size(40, 15);
        sdsLabel.Text = "SDS";

        sdsBox.Location = new Point(60, 24);
        sdsBox.Name = "sdsBox";
        sdsBox.Size = new Size(80, 23);
        sdsBox.TextAlign = HorizontalAlignment.Center;

        sdsUnit.AutoSize = true;
        sdsUnit.Location = new Point(146, 27);
        sdsUnit.Name = "sdsUnit";
        sdsUnit.Size = new Size(40, 15);
        sdsUnit.Text = "g";

        sd1Label.AutoSize = true;
        sd1Label.Location = new Point(12, 59);
        sd1Label.Name = "sd1Label";
        sd1Label.Size = new Size(40, 15);
        sd1Label.Text = "SD1";

        sd1Box.Location = new Point(60, 56);
        sd1Box.Name = "sd1Box";
        sd1Box.Size = new Size(80, 23);
        sd1Box.TextAlign = HorizontalAlignment.Center;

        sd1Unit.AutoSize = true;
        sd1Unit.Location = new Point(146, 59);
        sd1Unit.Name = "sd1Unit";
        sd1Unit.Size = new Size(40, 15);
        sd1Unit.Text = "g";

        s1Label.AutoSize = true;
        s1Label.Location = new Point(12, 91);
        s1Label.Name = "s1Label";
        s1Label.Size = new Size(40, 15);
        s1Label.Text = "S1";

        s1Box.Location = new Point(60, 88);
        s1Box.Name = "s1Box";
        s1Box.Size = new Size(80, 23);
        s1Box.TextAlign = HorizontalAlignment.Center;

        s1Unit.AutoSize = true;
        s1Unit.Location = new Point(146, 91);
        s1Unit.Name = "s1Unit";
        s1Unit.Size = new Size(40, 15);
        s1Unit.Text = "g";

        tlLabel.AutoSize = true;
        tlLabel.Location = new Point(12, 123);
        tlLabel.Name = "tlLabel";
        tlLabel.Size = new Size(40, 15);
        tlLabel.Text = "TL";

        tlBox.Location = new Point(60, 120);
        tlBox.Name = "tlBox";
        tlBox.Size = new Size(80, 23);
        tlBox.TextAlign = HorizontalAlignment.Center;

        tlUnit.AutoSize = true;
        tlUnit.Location = new Point(146, 123);
        tlUnit.Name = "tlUnit";
        tlUnit.Size = new Size(40, 15);
        tlUnit.Text = "s";

        systemGroup.Location = new Point(222, 12);
        systemGroup.Name = "systemGroup";
        systemGroup.Size = new Size(200, 152);
        systemGroup.TabStop = false;
        systemGroup.Text = "System";

        rLabel.AutoSize = true;
        rLabel.Location = new Point(12, 27);
        rLabel.Name = "rLabel";
        rLabel.Size = new Size(40, 15);
        rLabel.Text = "R";

        rBox.Location = new Point(60, 24);
        rBox.Name = "rBox";
        rBox.Size = new Size(80, 23);
        rBox.TextAlign = HorizontalAlignment.Center;

        cdLabel.AutoSize = true;
        cdLabel.Location = new Point(12, 59);
        cdLabel.Name = "cdLabel";
        cdLabel.Size = new Size(40, 15);
        cdLabel.Text = "Cd";

        cdBox.Location = new Point(60, 56);
        cdBox.Name = "cdBox";
        cdBox.Size = new Size(80, 23);
        cdBox.TextAlign = HorizontalAlignment.Center;

        ieLabel.AutoSize = true;
        ieLabel.Location = new Point(12, 91);
        ieLabel.Name = "ieLabel";
        ieLabel.Size = new Size(40, 15);
        ieLabel.Text = "Ie";

        ieBox.Location = new Point(60, 88);
        ieBox.Name = "ieBox";
        ieBox.Size = new Size(80, 23);
        ieBox.TextAlign = HorizontalAlignment.Center;

        rhoLabel.AutoSize = true;
        rhoLabel.Location = new Point(12, 123);
        rhoLabel.Name = "rhoLabel";
        rhoLabel.Size = new Size(40, 15);
        rhoLabel.Text = "ρ";

        rhoBox.Location = new Point(60, 120);
        rhoBox.Name = "rhoBox";
        rhoBox.Size = new Size(80, 23);
        rhoBox.TextAlign = HorizontalAlignment.Center;

        periodLabel.AutoSize = true;
        periodLabel.Location = new Point(12, 177);
        periodLabel.Name = "periodLabel";
        periodLabel.Size = new Size(50, 15);
        periodLabel.Text = "Period";

        periodCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        periodCombo.Location = new Point(90, 174);
        periodCombo.Name = "periodCombo";
        periodCombo.Size = new Size(332, 23);

        massLabel.AutoSize = true;
        massLabel.Location = new Point(12, 209);
        massLabel.Name = "massLabel";
        massLabel.Size = new Size(50, 15);
        massLabel.Text = "Mass";

        massCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        massCombo.Location = new Point(90, 206);
        massCombo.Name = "massCombo";
        massCombo.Size = new Size(332, 23);

        driftLabel.AutoSize = true;
        driftLabel.Location = new Point(12, 241);
        driftLabel.Name = "driftLabel";
        driftLabel.Size = new Size(70, 15);
        driftLabel.Text = "Drift Limit";

        driftBox.Location = new Point(90, 238);
        driftBox.Name = "driftBox";
        driftBox.Size = new Size(80, 23);
        driftBox.TextAlign = HorizontalAlignment.Center;

        driftUnit.AutoSize = true;
        driftUnit.Location = new Point(176, 241);
        driftUnit.Name = "driftUnit";
        driftUnit.Size = new Size(40, 15);
        driftUnit.Text = "Δa / hsx";

        modesGroup.Location = new Point(12, 272);
        modesGroup.Name = "modesGroup";
        modesGroup.Size = new Size(200, 118);
        modesGroup.TabStop = false;
        modesGroup.Text = "Modes";

        modesLabel.AutoSize = true;
        modesLabel.Location = new Point(12, 27);
        modesLabel.Name = "modesLabel";
        modesLabel.Size = new Size(50, 15);
        modesLabel.Text = "Modes";

        modesBox.Location = new Point(80, 24);
        modesBox.Maximum = 300;
        modesBox.Minimum = 1;
        modesBox.Name = "modesBox";
        modesBox.Size = new Size(80, 23);
        modesBox.TextAlign = HorizontalAlignment.Center;

        dampingLabel.AutoSize = true;
        dampingLabel.Location = new Point(12, 59);
        dampingLabel.Name = "dampingLabel";
        dampingLabel.Size = new Size(60, 15);
        dampingLabel.Text = "Damping";

        dampingBox.Location = new Point(80, 56);
        dampingBox.Name = "dampingBox";
        dampingBox.Size = new Size(80, 23);
        dampingBox.TextAlign = HorizontalAlignment.Center;

        dampingUnit.AutoSize = true;
        dampingUnit.Location = new Point(166, 59);
        dampingUnit.Name = "dampingUnit";
        dampingUnit.Size = new Size(40, 15);
        dampingUnit.Text = "%";

        autoCheck.AutoSize = true;
        autoCheck.Location = new Point(14, 88);
        autoCheck.Name = "autoCheck";
        autoCheck.Size = new Size(136, 19);
        autoCheck.Text = "Auto (90 % Mass)";
        autoCheck.UseVisualStyleBackColor = true;

        optionsGroup.Location = new Point(222, 272);
        optionsGroup.Name = "optionsGroup";
        optionsGroup.Size = new Size(200, 118);
        optionsGroup.TabStop = false;
        optionsGroup.Text = "Options";

        orthoCheck.AutoSize = true;
        orthoCheck.Location = new Point(12, 24);
        orthoCheck.Name = "orthoCheck";
        orthoCheck.Size = new Size(108, 19);
        orthoCheck.Text = "100 % + 30 %";
        orthoCheck.UseVisualStyleBackColor = true;

        torsionCheck.AutoSize = true;
        torsionCheck.Location = new Point(12, 54);
        torsionCheck.Name = "torsionCheck";
        torsionCheck.Size = new Size(150, 19);
        torsionCheck.Text = "Accidental Torsion";
        torsionCheck.UseVisualStyleBackColor = true;

        thetaCheck.AutoSize = true;
        thetaCheck.Location = new Point(12, 84);
        thetaCheck.Name = "thetaCheck";
        thetaCheck.Size = new Size(143, 19);
        thetaCheck.Text = "P-Δ Amplification";
        thetaCheck.UseVisualStyleBackColor = true;

        noteLabel.Location = new Point(12, 396);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;

        okButton.Location = new Point(250, 402);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;

        cancelButton.Location = new Point(342, 402);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;

        siteGroup.Controls.Add(sdsLabel);
        siteGroup.Controls.Add(sdsBox);
        siteGroup.Controls.Add(sdsUnit);
        siteGroup.Controls.Add(sd1Label);
        siteGroup.Controls.Add(sd1Box);
        siteGroup.Controls.Add(sd1Unit);
        siteGroup.Controls.Add(s1Label);
        siteGroup.Controls.Add(s1Box);
        siteGroup.Controls.Add(s1Unit);
        siteGroup.Controls.Add(tlLabel);
        siteGroup.Controls.Add(tlBox);
        siteGroup.Controls.Add(tlUnit);
        systemGroup.Controls.Add(rLabel);
        systemGroup.Controls.Add(rBox);
        systemGroup.Controls.Add(cdLabel);
        systemGroup.Controls.Add(cdBox);
        systemGroup.Controls.Add(ieLabel);
        systemGroup.Controls.Add(ieBox);
        systemGroup.Controls.Add(rhoLabel);
        systemGroup.Controls.Add(rhoBox);
        modesGroup.Controls.Add(modesLabel);
        modesGroup.Controls.Add(modesBox);
        modesGroup.Controls.Add(dampingLabel);
        modesGroup.Controls.Add(dampingBox);
        modesGroup.Controls.Add(dampingUnit);
        modesGroup.Controls.Add(autoCheck);
        optionsGroup.Controls.Add(orthoCheck);
        optionsGroup.Controls.Add(torsionCheck);
        optionsGroup.Controls.Add(thetaCheck);

        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;

        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(434, 441);
        Controls.Add(siteGroup);
        Controls.Add(systemGroup);
        Controls.Add(periodLabel);
        Controls.Add(periodCombo);
        Controls.Add(massLabel);
        Controls.Add(massCombo);
        Controls.Add(driftLabel);
        Controls.Add(driftBox);
        Controls.Add(driftUnit);
        Controls.Add(modesGroup);
        Controls.Add(optionsGroup);
        Controls.Add(noteLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SpectrumForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Response Spectrum (ASCE 7-22)";

        ((ISupportInitialize)modesBox).EndInit();
        siteGroup.ResumeLayout(false);
        siteGroup.PerformLayout();
        systemGroup.ResumeLayout(false);
        systemGroup.PerformLayout();
        modesGroup.ResumeLayout(false);
        modesGroup.PerformLayout();
        optionsGroup.ResumeLayout(false);
        optionsGroup.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
