/*
 * Lets the user choose which of a beam's six local degrees of freedom it shares with the shell,
 * either from a preset list or with six check boxes, and returns the choice as a six-element bool
 * array. Edit fills the boxes from the current array and shows the dialog. It returns the ticks
 * only on OK. The preset list and the boxes keep each other in step: picking a preset writes the
 * boxes, and ticking a box finds the matching preset or Custom. The _syncing flag keeps each
 * update from setting off the other. After every change, ShowEffect rebuilds the explanation text.
 */
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Which of the beam's six degrees of freedom it shares with the shell along it,
    /// in local beam axes (x along the beam). An unticked direction is released: the
    /// beam still has its ends as usual, and at every mesh node along it the shell
    /// keeps it from that force or moment there. Ticking all six is the full internal
    /// connection.
    /// </summary>
    public partial class BeamShellForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Boxes in the order Ux, Uy, Uz, Rx, Ry, Rz, so index i here is index i of every bool[6]
        /// the form reads or writes.
        /// </summary>
        private readonly System.Windows.Forms.CheckBox[] _boxes;
        /// <summary>
        /// True while code sets the boxes or the preset list, so their change handlers return at
        /// once instead of feeding back.
        /// </summary>
        private bool _syncing;

        public BeamShellForm()
        {
            InitializeComponent();
            // The array is filled only after InitializeComponent, so the handlers check it for
            // null in case an event arrives before this line.
            _boxes = new[] { chkUx, chkUy, chkUz, chkRx, chkRy, chkRz };
            FormHelp.Attach(this, lblNote, true);
        }

        /// <summary>
        /// Returns a new array, never the one passed in, or null if the dialog was cancelled.
        /// </summary>
        public static bool[] Edit(System.Windows.Forms.IWin32Window owner, bool[] current)
        {
            using (var frm = new BeamShellForm())
            {
                frm.SetDofs(current);
                return frm.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? frm.Dofs() : null;
            }
        }

        private bool[] Dofs()
        {
            var d = new bool[6];
            for (int i = 0; i < 6; i++) d[i] = _boxes[i].Checked;
            return d;
        }

        private void SetDofs(bool[] dofs)
        {
            _syncing = true;
            // A null or wrong-length input ticks all six boxes, the full connection; for example,
            // a five-element array gives all true.
            for (int i = 0; i < 6; i++) _boxes[i].Checked = dofs == null || dofs.Length != 6 || dofs[i];
            // The preset is set while _syncing is true, so Preset_Changed returns early instead of
            // calling SetDofs again.
            cboPreset.SelectedIndex = PresetOf(Dofs());
            _syncing = false;
            ShowEffect();
        }

        private static int PresetOf(bool[] d)
        {
            for (int i = 0; i < Presets.Length; i++)
            {
                bool same = true;
                for (int j = 0; j < 6; j++) if (Presets[i][j] != d[j]) same = false;
                if (same) return i;
            }
            // Index 3 is the Custom item after the three presets; for example,
            // {true,true,false,true,true,true} matches no row and lands here.
            return Presets.Length;           // Custom
        }

        /// <summary>
        /// The row order must match the first three list items, because the list index is used as
        /// the row index.
        /// </summary>
        private static readonly bool[][] Presets = new[]
        {
            new[] { true, true, true, true, true, true },       // all six DOFs of the shell & beam match
            new[] { true, true, true, true, false, false },      // forces and torsion
            new[] { true, true, true, false, false, false }      // forces only
        };

        private void Preset_Changed(object sender, System.EventArgs e)
        {
            if (_syncing || _boxes == null) return;
            int i = cboPreset.SelectedIndex;
            // Choosing Custom leaves the boxes as they are.
            if (i < 0 || i >= Presets.Length) return;  // Custom
            SetDofs(Presets[i]);
        }

        private void Dof_Changed(object sender, System.EventArgs e)
        {
            if (_syncing || _boxes == null) return;
            // Without the guard, setting SelectedIndex would run Preset_Changed and rewrite the
            // boxes the user just ticked.
            _syncing = true;
            cboPreset.SelectedIndex = PresetOf(Dofs());
            _syncing = false;
            ShowEffect();
        }

        private void ShowEffect()
        {
            var d = Dofs();
            var s = new List<string>();
            bool forces = d[0] && d[1] && d[2];           // N, Vy, Vz
            bool all = forces && d[3] && d[4] && d[5];

            if (all)
                s.Add("The beam shares the mesh nodes with the shell: forces and moments are transferred. The moment diagram of the beam steps at every mesh node (the shell's nodal moments); a finer mesh makes the steps smaller.");
            else
            {
                // When both Ry and Rz are released they get one combined sentence; otherwise there
                // is one sentence for whichever is released.
                if (!d[4] && !d[5]) s.Add("No bending moment comes from the shell, so My and Mz of the beam are continuous at the mesh nodes.");
                else if (!d[4]) s.Add("No moment about local y comes from the shell: My of the beam is continuous at the mesh nodes.");
                else if (!d[5]) s.Add("No moment about local z comes from the shell: Mz of the beam is continuous at the mesh nodes.");
                if (!d[3]) s.Add("The shell does not twist the beam (no torsion from the slab), and the slab edge turns freely about the beam.");
                if (!d[0]) s.Add("No force along the beam comes from the shell (the axial force of the beam is constant between its ends).");
                // Released shear directions give a warning, combined when both local y and local z
                // are released.
                if (!d[1] && !d[2]) s.Add("Warning: no transverse force is transferred – the beam does not support the shell between its ends.");
                else if (!d[1]) s.Add("Warning: no force in local y is transferred – the beam does not support the shell in that direction between its ends.");
                else if (!d[2]) s.Add("Warning: no force in local z is transferred – the beam does not support the shell in that direction between its ends.");
            }

            // Sentences are joined with spaces; with only Rx released,
            // {true,true,true,false,true,true}, the torsion sentence is all that shows.
            lblEffect.Text = string.Join(" ", s);
        }
    }
}
