/*
 * Edits which force and length units are displayed. Edit turns each enum value into a combo index,
 * so the enum order must match the item order (N, kN, kip, lbf and mm, m, in, ft). It returns a
 * new UnitSystem on OK and null on cancel.
 */
using System;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Edit the model's unit system: display only. The model and the analysis always
    /// work in kN and m, so changing these reinterprets numbers, not the structure
    /// (the same lists as the Home tab's Units box).
    /// </summary>
    public partial class UnitsForm : Form
    {
        public UnitsForm()
        {
            InitializeComponent();
            FormHelp.Attach(this, lblNote, true);
        }

        /// <summary>Returns the edited system, or null when the user cancelled.</summary>
        public static UnitSystem Edit(IWin32Window owner, UnitSystem current)
        {
            using var f = new UnitsForm();
            // Changing SelectedIndex raises SelectedIndexChanged, so the derived-units preview is
            // filled in before the dialog appears.
            f.cboForce.SelectedIndex = (int)current.Force;
            f.cboLength.SelectedIndex = (int)current.Length;
            return f.ShowDialog(owner) == DialogResult.OK ? f.Current() : null;
        }

        /// <summary>
        /// Math.Max maps an index of -1 (nothing selected) to the first item, N or mm, so the cast
        /// always gives a listed unit.
        /// </summary>
        private UnitSystem Current() => new UnitSystem
        {
            Force = (ForceUnit)Math.Max(0, cboForce.SelectedIndex),
            Length = (LengthUnit)Math.Max(0, cboLength.SelectedIndex)
        };

        // Preview the derived forms so the reader sees what the pick implies.
        private void Units_Changed(object sender, EventArgs e)
        {
            // The preview is rebuilt from a fresh UnitSystem each time either list changes.
            var u = Current();
            lblDerived.Text = $"E and stresses: {u.StressName};  line loads: {u.LineLoadName};  " +
                              $"moments: {u.MomentName};  unit weight: {u.ForceName}/{u.LengthName}³";
        }
    }
}
