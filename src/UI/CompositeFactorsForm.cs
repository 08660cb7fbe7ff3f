/*
 * Edits a copy of a composite design factor set in a modal dialog. Edit clones the given set,
 * ShowValues fills the boxes, and OK runs Read, which checks each entry and writes it into the
 * copy. The dialog closes with OK, and the copy is returned, only when Read finds no problem;
 * otherwise Edit returns null. Fields pairs each box with its property, so display and reading
 * stay in step.
 */
using System;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// The composite panel factors: the resistance, time and environment factors
/// for the laminate plies, with the failure criterion.
/// </summary>
public partial class CompositeFactorsForm : Form
{
    /// <summary>
    /// The clone made by Edit; Read writes into it, and Edit returns it only after OK.
    /// </summary>
    private CompositeDesignFactors _f;
    /// <summary>
    /// True while ShowValues fills the boxes, so Field_Changed ignores the TextChanged events those
    /// assignments raise.
    /// </summary>
    private bool _loading;

    public CompositeFactorsForm()
    {
        InitializeComponent();
        FormHelp.Attach(this, noteLabel, true);
    }

    public static CompositeDesignFactors Edit(IWin32Window owner, CompositeDesignFactors factors)
    {
        using var form = new CompositeFactorsForm();
        // A null argument starts from a new default set.
        form._f = (factors ?? new CompositeDesignFactors()).Clone();
        form.ShowValues();
        return form.ShowDialog(owner) == DialogResult.OK ? form._f : null;
    }

    // The resistance/time/environment factors, paired with their entry boxes.
    private (TextBox Box, Func<CompositeDesignFactors, double> Get, Action<CompositeDesignFactors, double> Set)[] Fields()
    {
        return new (TextBox, Func<CompositeDesignFactors, double>, Action<CompositeDesignFactors, double>)[]
        {
            (txtPhiFibreTension,       f => f.PhiFibreTension,       (f, v) => f.PhiFibreTension = v),
            (txtPhiFibreCompression,   f => f.PhiFibreCompression,   (f, v) => f.PhiFibreCompression = v),
            (txtPhiMatrix,             f => f.PhiMatrix,             (f, v) => f.PhiMatrix = v),
            (txtPhiShear,              f => f.PhiShear,              (f, v) => f.PhiShear = v),
            (txtPhiInterlaminar,       f => f.PhiInterlaminar,       (f, v) => f.PhiInterlaminar = v),
            (txtOmegaFibreTension,     f => f.OmegaFibreTension,     (f, v) => f.OmegaFibreTension = v),
            (txtOmegaFibreCompression, f => f.OmegaFibreCompression, (f, v) => f.OmegaFibreCompression = v),
            (txtOmegaMatrix,           f => f.OmegaMatrix,           (f, v) => f.OmegaMatrix = v),
            (txtOmegaShear,            f => f.OmegaShear,            (f, v) => f.OmegaShear = v),
            (txtOmegaInterlaminar,     f => f.OmegaInterlaminar,     (f, v) => f.OmegaInterlaminar = v),
            (txtLambdaPermanent,       f => f.LambdaPermanent,       (f, v) => f.LambdaPermanent = v),
            (txtLambdaVariable,        f => f.LambdaVariable,        (f, v) => f.LambdaVariable = v),
            (txtLambdaShortTerm,       f => f.LambdaShortTerm,       (f, v) => f.LambdaShortTerm = v),
            (txtEnvFibre,              f => f.EnvironmentFibre,      (f, v) => f.EnvironmentFibre = v),
            (txtEnvMatrixEnv,          f => f.EnvironmentMatrix,     (f, v) => f.EnvironmentMatrix = v),
        };
    }

    private void ShowValues()
    {
        _loading = true;
        txtName.Text = _f.Name;
        // The enum value is the combo index, so the enum order must match the three items added in
        // InitializeComponent.
        cboCriterion.SelectedIndex = (int)_f.Criterion;
        foreach (var row in Fields())
            row.Box.Text = row.Get(_f).ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);
        _loading = false;
        errorLabel.Text = "";
    }

    private string Read()
    {
        if (txtName.Text.Trim().Length == 0) return "Give the factor set a name.";
        _f.Name = txtName.Text.Trim();
        // An index of -1 (nothing selected) is read as the first criterion.
        _f.Criterion = (CompositeCriterion)Math.Max(0, cboCriterion.SelectedIndex);
        foreach (var row in Fields())
        {
            // !(v > 0) rejects zero, negatives and NaN, which plain v <= 0 would let through.
            if (!double.TryParse(row.Box.Text, System.Globalization.NumberStyles.Float,
                                 System.Globalization.CultureInfo.CurrentCulture, out double v) || !(v > 0))
            {
                // Rows before this one are already written into _f.
                row.Box.Focus();
                return "Every factor must be a number greater than 0.";
            }
            row.Set(_f, v);
        }
        // The set's own check; null means no problem and lets OK close the dialog.
        return _f.Problem();
    }

    private void Field_Changed(object sender, EventArgs e)
    {
        if (_loading) return;
        errorLabel.Text = "";
    }

    private void BtnOk_Click(object sender, EventArgs e)
    {
        var problem = Read();
        // DialogResult is left unset, so the dialog stays open for correction.
        if (problem != null) { errorLabel.Text = problem; System.Media.SystemSounds.Beep.Play(); return; }
        DialogResult = DialogResult.OK;
    }
}
