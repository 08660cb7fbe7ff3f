/*
 * Shows each load combination as a checkable row labelled with its kind, pre-ticked from its
 * UseInDesign flag, and returns the ticked states to the caller. Pick builds the dialog, runs it
 * modally and, on OK, reads one bool per combination in the original list order. Applying the
 * result is left to the caller. The quick-selection buttons reset every tick through one
 * predicate, and a count label is refreshed after each change. OK is refused until at least one
 * non-service combination is ticked.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Ticks the load combinations the design uses. Strength combinations
    /// drive the member, slab and punching checks; service combinations the
    /// deflection checks. Every combination is still analysed with F5; this
    /// only says which are checked.
    /// </summary>
    public partial class DesignCombosForm : Form
    {
        /// <summary>
        /// Kept in the same order as the list items, so index i in both refers to the same
        /// combination.
        /// </summary>
        private readonly List<LoadCombination> _combos = new();
        private readonly List<LoadCase> _cases = new();

        public DesignCombosForm() => InitializeComponent();

        private DesignCombosForm(List<LoadCombination> combos,
            IReadOnlyList<LoadCase> cases) : this()
        {
            _combos.AddRange(combos);
            _cases.AddRange(cases);

            foreach (var c in combos)
            {
                // Any type other than Strength or Asd is shown as Service.
                string kind = c.Type == CombinationType.Strength ? "Strength"
                    : c.Type == CombinationType.Allowable ? "ASD" : "Service";
                lstCombos.Items.Add($"{kind,-9}  {c.Label(cases)}",
                    c.UseInDesign);
            }

            UpdateCount();
        }

        /// <summary>Returns the ticked state per combination, or null on Cancel.</summary>
        public static bool[]? Pick(IWin32Window? owner,
            List<LoadCombination> combos, IReadOnlyList<LoadCase> cases)
        {
            using var dlg = new DesignCombosForm(combos, cases);
            // The check states are read before the using block disposes the dialog. On Cancel
            // nothing is returned.
            if (dlg.ShowDialog(owner) != DialogResult.OK) return null;
            var ticked = new bool[combos.Count];
            for (int i = 0; i < combos.Count; i++)
                ticked[i] = dlg.lstCombos.GetItemChecked(i);
            return ticked;
        }

        /// <summary>
        /// BeginInvoke needs a window handle, so changes made before the form exists are skipped.
        /// The constructor counts once itself.
        /// </summary>
        private void LstCombos_ItemCheck(object? sender, ItemCheckEventArgs e)
        {
            // The check state updates just after this event.
            if (IsHandleCreated) BeginInvoke(new Action(UpdateCount));
        }

        private void BtnAll_Click(object? sender, EventArgs e)
            => SetAll(c => true);

        private void BtnNone_Click(object? sender, EventArgs e)
            => SetAll(c => false);

        /// <summary>
        /// ASD counts with strength here, as it does in the OK check and the count label.
        /// </summary>
        private void BtnStrength_Click(object? sender, EventArgs e)
            => SetAll(c => c.Type != CombinationType.Service);

        private void BtnGravity_Click(object? sender, EventArgs e)
            => SetAll(c => !HasLateral(c));

        private void BtnOk_Click(object? sender, EventArgs e)
        {
            bool any = false;
            for (int i = 0; i < _combos.Count; i++)
                if (lstCombos.GetItemChecked(i)
                    && _combos[i].Type != CombinationType.Service)
                    any = true;
            if (!any)
            {
                MessageBox.Show(this,
                    "Tick at least one strength combination: the member "
                    + "checks need one.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Setting DialogResult closes the modal dialog, and the early return above keeps it
            // open. Because btnOk has no DialogResult of its own, pressing Enter through
            // AcceptButton also goes through this check.
            DialogResult = DialogResult.OK;
        }

        /// <summary>True when the combination has wind or earthquake in it.</summary>
        private bool HasLateral(LoadCombination c)
        {
            foreach (var term in c.Terms)
            {
                // Zero-factor terms are ignored, so a combination with a 0.0 wind term counts as
                // gravity. A term whose case id matches no case is also ignored.
                if (term.Factor == 0) continue;
                foreach (var case_ in _cases)
                    if (case_.Id == term.CaseId
                        && (case_.Type == LoadCaseType.Wind
                            || case_.Type == LoadCaseType.Seismic))
                        return true;
            }
            return false;
        }

        /// <summary>Sets each item's check state from the predicate.</summary>
        private void SetAll(Func<LoadCombination, bool> on)
        {
            for (int i = 0; i < _combos.Count; i++)
                lstCombos.SetItemChecked(i, on(_combos[i]));
            // SetItemChecked also raises ItemCheck, but that count is deferred, so this call
            // updates the label at once.
            UpdateCount();
        }

        private void UpdateCount()
        {
            int strength = 0;
            int service = 0;
            // Stops at the shorter of the two lists, so the index never runs past either one.
            for (int i = 0; i < _combos.Count
                && i < lstCombos.Items.Count; i++)
            {
                if (!lstCombos.GetItemChecked(i)) continue;
                if (_combos[i].Type != CombinationType.Service) strength++;
                else service++;
            }
            lblCount.Text = $"{strength} strength, {service} service";
        }
    }
}
