/*
 * Collects the auto-size settings in a modal dialog and returns them through ref parameters. Ask
 * fills the controls from the caller's values and hides the warning strip when there is none. It
 * then runs the form and copies the results back only on OK. OkButton_Click checks the ratio and
 * stores it in _ratio before closing, so Ask reads the parsed number rather than the box's text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>The Auto Size dialog (Frame Design &gt; Auto Size): the library
    /// family to choose from — or the present family of the section assigned
    /// (design.md §3.4) — the largest design ratio (§3.4 F2), and whether to
    /// re-analyse after each change (§3.4 F4).</summary>
    public partial class AutoSizeForm : Form
    {
        /// <summary>
        /// Set only by OkButton_Click, so it has a meaning only after the dialog closes with OK.
        /// </summary>
        private double _ratio;

        public AutoSizeForm()
        {
            InitializeComponent();
        }

        /// <summary>Runs the dialog; on OK returns the chosen family (0 = the
        /// present family) and fills ratio and re-analyse.</summary>
        public static bool Ask(IWin32Window owner, string note, string warning,
            List<string> families, ref int family, ref double ratio,
            ref bool reanalyse)
        {
            using (var form = new AutoSizeForm())
            {
                form.noteLabel.Text = note;
                FormHelp.Attach(form, form.noteLabel, false);

                // Index 0 is reserved, so families[i] sits at combo index i + 1, and the returned
                // family uses the same offset.
                form.familyCombo.Items.Add("Present Family");
                foreach (string name in families)
                    form.familyCombo.Items.Add(name);
                // Clamps the incoming index to 0..families.Count. For example, with 3 families a
                // value of 7 selects index 3, and -2 selects 0 (Present Family).
                form.familyCombo.SelectedIndex =
                    Math.Max(0, Math.Min(families.Count, family));

                form.ratioBox.Text = DialogText.Num(ratio, UnitKind.None);
                form.reanalyseCheck.Checked = reanalyse;

                form.warnLabel.Text = warning ?? "";
                form.warnLabel.ForeColor = Color.FromArgb(190, 90, 0);

                const string familyHint =
                    "The library family to choose from. Present Family: each "
                    + "group keeps the family of its present section.";
                form.tips.SetToolTip(form.familyLabel, familyHint);
                form.tips.SetToolTip(form.familyCombo, familyHint);
                const string ratioHint =
                    "The largest design ratio a section may have "
                    + "(0.3 – 1.0).";
                form.tips.SetToolTip(form.ratioLabel, ratioHint);
                form.tips.SetToolTip(form.ratioBox, ratioHint);
                form.tips.SetToolTip(form.reanalyseCheck,
                    "Analyses the frame again after every change and sizes "
                    + "for strength AND deflection (slower). Unticked: "
                    + "strength only, with the forces of the last design "
                    + "check.");

                // With no warning, the label's height is removed: both buttons move up and the
                // client area shrinks, e.g. 181 - 32 = 149 at the designer sizes.
                if (warning == null)
                {
                    int shrink = form.warnLabel.Height;
                    form.warnLabel.Visible = false;
                    form.okButton.Top -= shrink;
                    form.cancelButton.Top -= shrink;
                    form.ClientSize = new Size(
                        form.ClientSize.Width,
                        form.ClientSize.Height - shrink);
                }

                // On Cancel or close, every ref argument is left as the caller passed it.
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return false;
                family = form.familyCombo.SelectedIndex;
                ratio = form._ratio;
                reanalyse = form.reanalyseCheck.Checked;
                return true;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            double value;
            // The 0.3–1.0 range is checked here. When Read returns false, DialogResult stays unset
            // and the dialog remains open.
            if (!DialogText.Read(this, ratioBox, UnitKind.None,
                0.3, 1.0, out value))
                return;
            _ratio = value;
            // Setting DialogResult closes the modal form, which makes ShowDialog in Ask return OK.
            DialogResult = DialogResult.OK;
        }
    }
}
