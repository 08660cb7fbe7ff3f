/*
 * Runs a modal dialog that edits the equivalent lateral force seismic settings. The static Ask
 * method fills the fields from a SeismicSettings object and a list of mass sources, then shows the
 * form. When OK is pressed, OkButton_Click reads and range-checks every numeric field before it
 * assigns anything. Ask reports true only after that handler has set the dialog result to OK, and
 * only then copies the modal-period choice back to its caller.
 */
namespace SOLLAVIK.Frame3D.UI;

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SOLLAVIK.Frame3D.Model;

// Equivalent Lateral Force settings (ASCE 7-22 §12.8): the site spectrum,
// the system coefficients, the effective seismic weight and the drift limit.
public partial class ElfForm : Form
{
    /// <summary>
    /// The settings object passed to Ask; OkButton_Click assigns the checked values to its
    /// properties.
    /// </summary>
    private SeismicSettings _s;
    /// <summary>
    /// Set by OkButton_Click from the checkbox, and copied to Ask's ref parameter only when the
    /// result is OK.
    /// </summary>
    private bool _modal;
    /// <summary>
    /// Runs parallel to the mass combo's items, so combo index i selects the id _massIds[i].
    /// </summary>
    private List<int> _massIds;

    public ElfForm() { this.InitializeComponent(); }

    /// <summary>
    /// Returns false and leaves modal unchanged when the dialog is cancelled or closed; massLabels
    /// and massIds must have the same length and order.
    /// </summary>
    public static bool Ask(IWin32Window owner, string note, SeismicSettings s, List<string> massLabels, List<int> massIds, ref bool modal)
    {
        using var dlg = new ElfForm();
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

        // Items in the order of PeriodSystem's values.
        dlg.periodCombo.Items.AddRange(["Steel Moment Frame", "Concrete Moment Frame",
                "Steel EBF / BRBF", "Other Systems"]);
        // Clamps out-of-range enum values, so a stored System of 7 shows item 3 and a negative
        // value shows item 0.
        dlg.periodCombo.SelectedIndex = Math.Max(0, Math.Min(3, (int)s.System));
        foreach (var label in massLabels)
            dlg.massCombo.Items.Add(label);
        // IndexOf gives -1 when MassSource is not in massIds, and Math.Max turns that into the
        // first item.
        dlg.massCombo.SelectedIndex = Math.Max(0, massIds.IndexOf(s.MassSource));

        dlg.driftBox.Text = DialogText.Num(s.DriftLimit, UnitKind.None);
        dlg.torsionCheck.Checked = s.AccidentalTorsion;
        dlg.modalCheck.Checked = modal;

        // Mouse-over definitions (ASCE 7-22 §12.8 / §12.9 / Table 12.2-1).
        dlg.Tip(dlg.sdsLabel, dlg.sdsBox, "Design spectral acceleration at short periods (§11.4.5).");
        dlg.Tip(dlg.sd1Label, dlg.sd1Box, "Design spectral acceleration at 1 s (§11.4.5).");
        dlg.Tip(dlg.s1Label, dlg.s1Box, "Mapped acceleration at 1 s: used for the minimum Cs (Eq. 12.8-6).");
        dlg.Tip(dlg.tlLabel, dlg.tlBox, "Long-period transition period (Chapter 22 maps).");
        dlg.Tip(dlg.rLabel, dlg.rBox, "Response modification coefficient (Table 12.2-1).");
        dlg.Tip(dlg.cdLabel, dlg.cdBox, "Deflection amplification factor (Table 12.2-1).");
        dlg.Tip(dlg.ieLabel, dlg.ieBox, "Importance factor (Table 1.5-2).");
        dlg.Tip(dlg.rhoLabel, dlg.rhoBox, "Redundancy factor (§12.3.4): 1.0 or 1.3.");
        dlg.Tip(dlg.periodLabel, dlg.periodCombo, "For the approximate period Ta = Ct·hn^x (Table 12.8-2). Steel moment frame: Ct = 0.0724, x = 0.8; concrete moment frame: 0.0466, 0.9; steel EBF / BRBF: 0.0731, 0.75; other systems: 0.0488, 0.75.");
        dlg.Tip(dlg.massLabel, dlg.massCombo, "The effective seismic weight W: all dead load cases, one load case or a combination.");
        dlg.Tip(dlg.driftLabel, dlg.driftBox, "Allowable story drift ratio Δa / hsx (Table 12.12-1).");
        dlg.tips.SetToolTip(dlg.torsionCheck, "Accidental torsion ±0.05·B at every level (§12.8.4.2).");
        dlg.tips.SetToolTip(dlg.modalCheck, "Period from a modal analysis, limited to Cu·Ta (§12.8.2). Unticked: T = Ta.");

        // The OK button has no DialogResult of its own, so the result is OK only when
        // OkButton_Click sets it after every field passes.
        if (dlg.ShowDialog(owner) != DialogResult.OK)
            return false;
        modal = dlg._modal;
        return true;
    }

    // Apply the mouse-over text to both the label and its input field.
    private void Tip(Control label, Control input, string text)
    {
        this.tips.SetToolTip(label, text);
        this.tips.SetToolTip(input, text);
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // A failed Read returns without setting DialogResult, so the dialog stays open and no
        // setting is changed.
        if (!DialogText.Read(this, this.sdsBox, UnitKind.None, 0.01, 5.0, out double sds)) return;
        if (!DialogText.Read(this, this.sd1Box, UnitKind.None, 0.01, 5.0, out double sd1)) return;
        if (!DialogText.Read(this, this.s1Box, UnitKind.None, 0.00, 5.0, out double s1)) return;
        if (!DialogText.Read(this, this.tlBox, UnitKind.None, 1.0, 20.0, out double tl)) return;
        if (!DialogText.Read(this, this.rBox, UnitKind.None, 1.0, 10.0, out double r)) return;
        if (!DialogText.Read(this, this.cdBox, UnitKind.None, 1.0, 10.0, out double cd)) return;
        if (!DialogText.Read(this, this.ieBox, UnitKind.None, 1.0, 1.5, out double ie)) return;
        if (!DialogText.Read(this, this.rhoBox, UnitKind.None, 1.0, 1.3, out double rho)) return;
        if (!DialogText.Read(this, this.driftBox, UnitKind.None, 0.001, 0.100, out double drift)) return;

        // Assignments start only after all nine reads succeed, so a rejected field never leaves
        // the settings partly updated.
        SeismicSettings t = this._s;
        t.SDS = sds;
        t.SD1 = sd1;
        t.S1 = s1;
        t.TL = tl;
        t.R = r;
        t.Cd = cd;
        t.Ie = ie;
        t.Rho = rho;
        // The cast depends on the combo's item order (see the note where the items are added).
        t.System = (PeriodSystem)this.periodCombo.SelectedIndex;
        // Math.Max guards against a SelectedIndex of -1 when nothing is selected.
        t.MassSource = this._massIds[Math.Max(0, this.massCombo.SelectedIndex)];
        t.DriftLimit = drift;
        t.AccidentalTorsion = this.torsionCheck.Checked;
        this._modal = this.modalCheck.Checked;
        this.DialogResult = DialogResult.OK;
    }
}
