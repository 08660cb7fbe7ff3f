/*
 * Shows a modal grid of release checkboxes and stiffness boxes for both member ends, and maps it
 * to and from the caller's per-DOF arrays. Ask loads the arrays into the grid through RowDof,
 * which turns a visual row into a DOF index, then shows the dialog. OkButton_Click parses each
 * checked box, converts it to internal units and stores it in _k. The dialog closes only when
 * every checked value passes. Ask then copies the checks and _k back, so the caller's arrays
 * change only on OK.
 */
using System;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class ReleaseForm : Form
    {
        // Grid rows by DOF in a fixed visual order (top→bottom): Mz, My, T, N, Vy, Vz.
        private static readonly int[] RowDof = { 5, 4, 3, 0, 1, 2 };

        private readonly CheckBox[,] _check; // [end, row]
        private readonly TextBox[,] _box;
        private readonly Label[,] _unit;
        /// <summary>
        /// Written per grid row by OkButton_Click and read back by Ask with the same row index,
        /// which maps it through RowDof.
        /// </summary>
        private readonly double[,] _k = new double[2, 6]; // result stiffness [end, dof] (0 = full release)

        public ReleaseForm()
        {
            InitializeComponent();

            _check = new[,] { { sMzCheck, sMyCheck, sTCheck, sNCheck, sVyCheck, sVzCheck },
                              { eMzCheck, eMyCheck, eTCheck, eNCheck, eVyCheck, eVzCheck } };
            _box = new[,] { { sMzBox, sMyBox, sTBox, sNBox, sVyBox, sVzBox },
                            { eMzBox, eMyBox, eTBox, eNBox, eVyBox, eVzBox } };
            _unit = new[,] { { sMzUnit, sMyUnit, sTUnit, sNUnit, sVyUnit, sVzUnit },
                             { eMzUnit, eMyUnit, eTUnit, eNUnit, eVyUnit, eVzUnit } };

            // Stiffness units depend on DOF kind (rotational vs. translational).
            string force = DisplayUnits.Sym(UnitKind.LineLoad);
            string rotU = DisplayUnits.Sym(UnitKind.Moment) + "/rad";
            for (int e = 0; e < 2; e++)
            {
                for (int r = 0; r < 6; r++)
                {
                    // DOFs 3 to 5 are rotational: row 0 maps to DOF 5 and gets the
                    // moment-per-radian unit, while row 3 maps to DOF 0 and gets the force-per-length unit.
                    _unit[e, r].Text = RowDof[r] >= 3 ? rotU : force;
                    // Per-iteration copies are needed because a C# for loop shares one variable,
                    // so the lambdas would otherwise all see e = 2 and r = 6.
                    int ee = e, rr = r;
                    _check[e, r].CheckedChanged += (o, a) => Enable(ee, rr);
                }
            }
        }

        private void Enable(int e, int r)
        {
            bool on = _check[e, r].Checked;
            _box[e, r].Enabled = _unit[e, r].Enabled = on;
        }

        private static UnitKind Kind(int dof) => dof >= 3 ? UnitKind.Moment : UnitKind.LineLoad;

        private void OkButton_Click(object sender, EventArgs e)
        {
            for (int end = 0; end < 2; end++)
            for (int r = 0; r < 6; r++)
            {
                // Reset first, so an unchecked row always returns 0.
                _k[end, r] = 0;
                if (!_check[end, r].Checked) continue;
                string txt = _box[end, r].Text.Trim();
                double v;
                // An empty box counts as 0, a full release.
                if (txt.Length == 0) v = 0;
                else if (!double.TryParse(txt, System.Globalization.NumberStyles.Float,
                             System.Globalization.CultureInfo.CurrentCulture, out v)
                         && !double.TryParse(txt, System.Globalization.NumberStyles.Float,
                             System.Globalization.CultureInfo.InvariantCulture, out v))
                    v = double.NaN;
                // Text that fails under both the current and the invariant culture becomes NaN and
                // is rejected here, as are negative values.
                if (double.IsNaN(v) || v < 0)
                {
                    MessageBox.Show(this, "Type a stiffness ≥ 0 (0 = full release).", Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _box[end, r].Focus();
                    _box[end, r].SelectAll();
                    // Returning without setting DialogResult keeps the dialog open. Ask ignores _k
                    // unless the result is OK.
                    return;
                }
                _k[end, r] = DisplayUnits.In(v, Kind(RowDof[r]));
            }
            DialogResult = DialogResult.OK;
        }

        // relI/relJ indexed by DOF (0 Fx … 5 Mz); kI/kJ = spring stiffness per DOF (0 = full release).
        public static bool Ask(IWin32Window owner, string note,
                               bool[] relI, double[] kI, bool[] relJ, double[] kJ)
        {
            using (var f = new ReleaseForm())
            {
                f.noteLabel.Text = note;
                FormHelp.Attach(f, f.noteLabel, false);
                bool[][] rel = { relI, relJ };
                double[][] kk = { kI, kJ };
                for (int e = 0; e < 2; e++)
                    for (int r = 0; r < 6; r++)
                    {
                        int dof = RowDof[r];
                        f._check[e, r].Checked = rel[e][dof];
                        // An unreleased DOF always shows 0, whatever stiffness the caller stored
                        // for it.
                        f._box[e, r].Text = DisplayUnits.Out(rel[e][dof] ? kk[e][dof] : 0,
                                Kind(dof)).ToString("0.######", System.Globalization.CultureInfo.CurrentCulture);
                        // Called explicitly because CheckedChanged fires only when Checked
                        // actually changes.
                        f.Enable(e, r);
                    }
                // On cancel, the caller's arrays are left untouched.
                if (f.ShowDialog(owner) != DialogResult.OK) return false;
                for (int e = 0; e < 2; e++)
                    for (int r = 0; r < 6; r++)
                    {
                        int dof = RowDof[r];
                        // Writes into the caller's own arrays by DOF, so each one needs at least
                        // six elements.
                        rel[e][dof] = f._check[e, r].Checked;
                        kk[e][dof] = f._k[e, r];
                    }
                return true;
            }
        }
    }
}
