/*
 * Shows a modal dialog for an area load q and a tributary width, filled from a Values object that
 * the caller owns. Ask formats both numbers in the current display units, sets the three options
 * and shows the dialog. On OK, both boxes are read back, and only when both parse does the handler
 * copy them and the checkbox states into that same Values object and close. Cancel never touches
 * Values, so the caller checks Ask's result before using it.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Create floor/roof load from area: one load q and one width. The width is the
/// tributary width each member carries (beam spacing, or half the spans on both sides).
/// </summary>
public partial class TributaryForm : Form
{
    /// <summary>
    /// Ask assigns this before ShowDialog, and the OK handler writes the result into it, so it must
    /// be set before the dialog is shown.
    /// </summary>
    private Values _v;

    public TributaryForm()
    {
        InitializeComponent();
    }

    /// <summary>Ask for q and width together. False: cancelled.</summary>
    public static bool Ask(IWin32Window owner, string note, Values v)
    {
        using var f = new TributaryForm();
        f._v = v;
        f.noteLabel.Text = note;
        FormHelp.Attach(f, f.noteLabel, false);
        f.qBox.Text = DialogText.Num(v.Q, UnitKind.Stress);
        f.qUnit.Text = DisplayUnits.Sym(UnitKind.Stress);
        f.widthBox.Text = DialogText.Num(v.Width, UnitKind.Length);
        f.widthUnit.Text = DisplayUnits.Sym(UnitKind.Length);
        f.twoWayCheck.Checked = v.TwoWay;
        f.planCheck.Checked = v.PerPlan;
        f.replaceCheck.Checked = v.Replace;

        f.tips.SetToolTip(f.qBox, "Force per area, acting downward (−Z).");
        f.tips.SetToolTip(f.widthBox, "Width of floor or roof each member carries: the beam " +
                                      "spacing, or half the spans on both sides.");
        f.tips.SetToolTip(f.twoWayCheck, "Trapezoid / triangle from 45° lines, like a two-way slab. " +
                                         "Unticked: uniform (one-way).");
        f.tips.SetToolTip(f.planCheck, "Per horizontal projection: on for snow and live load. " +
                                       "Unticked: per member length (self-weight).");
        f.tips.SetToolTip(f.replaceCheck, "Removes these members' loads in this load case first. " +
                                          "Unticked: adds to them.");

        return f.ShowDialog(owner) == DialogResult.OK;
    }

    private void OkButton_Click(object sender, System.EventArgs e)
    {
        // A failed read returns without setting DialogResult, which keeps the dialog open for
        // correction; the width is limited to zero or more, while no range is given here for q.
        if (!DialogText.Read(this, qBox, UnitKind.Stress, out double q)) return;
        if (!DialogText.Read(this, widthBox, UnitKind.Length, 0, double.PositiveInfinity,
                out double width)) return;
        // Nothing is copied until both reads have succeeded, so a rejected entry leaves the
        // caller's Values unchanged.
        _v.Q = q; _v.Width = width;
        _v.TwoWay = twoWayCheck.Checked;
        _v.PerPlan = planCheck.Checked;
        _v.Replace = replaceCheck.Checked;
        // Setting DialogResult closes the modal dialog, and Ask then returns true.
        DialogResult = DialogResult.OK;
    }

    /// <summary>The values the dialog shows and, on OK, writes back.</summary>
    public sealed class Values
    {
        public bool TwoWay, Replace;
        /// <summary>
        /// These are the defaults a freshly created Values shows.
        /// </summary>
        public double Q = 5.0, Width = 6.0;
        public bool PerPlan = true;
    }
}
