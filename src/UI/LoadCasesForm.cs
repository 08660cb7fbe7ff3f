/*
 * Runs a modal editor over cloned copies of a model's load cases and combinations, so the model
 * itself stays unchanged until a caller applies the Result that Edit returns on OK. Edits in the
 * two grids and the combination panel write straight into the working lists _cases and _combos.
 * Every grid and list is rebuilt from those lists, with row index equal to list index. The
 * _filling flag is raised during each rebuild so the change handlers ignore the events the rebuild
 * itself raises. Deleting a case strips its terms from all combinations and records its id in
 * _deleted. OK is refused while a case name is blank or repeated, or while a combination has no
 * terms.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

public class LoadCasesForm : Form
{
    /// <summary>
    /// Carries the dialog's working lists out of Edit; the caller decides how to apply them to the
    /// model.
    /// </summary>
    public sealed class Result
    {
        public System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCase> Cases { get; private set; }
        public System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCombination> Combinations { get; private set; }
        /// <summary>
        /// Ids of the cases removed during this session; BtnAddCase_Click skips these ids so a new
        /// case never takes an id listed here.
        /// </summary>
        public System.Collections.Generic.HashSet<int> DeletedCases { get; private set; }
        public Result(System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCase> cases, System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCombination> combinations, System.Collections.Generic.HashSet<int> deletedCases) { Cases = cases; Combinations = combinations; DeletedCases = deletedCases; }
    }

    /// <summary>
    /// Enum values in declaration order; colCaseType gets its items in this same order, so Types[i]
    /// and the i-th type text always belong together.
    /// </summary>
    private static readonly SOLLAVIK.Frame3D.Model.LoadCaseType[] Types = (SOLLAVIK.Frame3D.Model.LoadCaseType[])System.Enum.GetValues(typeof(SOLLAVIK.Frame3D.Model.LoadCaseType));

    /// <summary>
    /// Returns the value's Description attribute text when it has one, otherwise the enum name; the
    /// cases grid shows and compares this text, not the enum.
    /// </summary>
    private static string TypeText(SOLLAVIK.Frame3D.Model.LoadCaseType t)
    {
        var fi = typeof(SOLLAVIK.Frame3D.Model.LoadCaseType).GetField(t.ToString());
        if (fi != null)
            foreach (object o in fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false))
                if (o is System.ComponentModel.DescriptionAttribute a && a.Description != null)
                    return a.Description;
        return t.ToString();
    }

    /// <summary>
    /// Reverse of TypeText: finds the enum index whose display text equals the cell text. The first
    /// match wins, and -1 means no value matched, which the caller ignores.
    /// </summary>
    private static int TypeIndex(string text)
    {
        for (int i = 0; i < Types.Length; i++)
            if (TypeText(Types[i]) == text) return i;
        return -1;
    }

    /// <summary>
    /// Number of loaded nodes and members in the case; this is 0 when the form has no model.
    /// </summary>
    private int LoadCount(int caseId)
        => _model == null ? 0 : _model.LoadCountIn(caseId);

    /// <summary>
    /// Opens with no cases, no combinations and no model, so every load count shows 0 and the
    /// generate choice starts at index 0.
    /// </summary>
    public LoadCasesForm() : this(new List<LoadCase>(), new List<LoadCombination>(), null)
    {
    }

    private readonly System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCase> _cases = new System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCase>();
    private readonly System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCombination> _combos = new System.Collections.Generic.List<SOLLAVIK.Frame3D.Model.LoadCombination>();
    private readonly System.Collections.Generic.HashSet<int> _deleted = new System.Collections.Generic.HashSet<int>();
    private readonly SOLLAVIK.Frame3D.Model.DrawingModel _model;
    /// <summary>
    /// Set while code refills a grid, list or the detail panel, so the CellValueChanged,
    /// SelectedIndexChanged and TextChanged handlers don't write half-filled control values back
    /// into the lists.
    /// </summary>
    private bool _filling;

    private LoadCasesForm(System.Collections.Generic.IEnumerable<SOLLAVIK.Frame3D.Model.LoadCase> cases, System.Collections.Generic.IEnumerable<SOLLAVIK.Frame3D.Model.LoadCombination> combos, SOLLAVIK.Frame3D.Model.DrawingModel model)
    {
        // The controls must exist before the ToolTip, the type items and the fills below touch
        // them.
        InitializeComponent();
        FormHelp.Attach(this, lblCasesHint, true);
        _model = model;
        cboGenerateFor.SelectedIndex = model == null ? 0 : DefaultGenerate(model);
        new System.Windows.Forms.ToolTip().SetToolTip(chkWindSeparate, "On – each wind case is used once (define one case per wind direction / pressure pattern; a reversed pressure pattern is no real wind). Off – each wind case also with the opposite sign (±W). For ASCE 7 and ECP. Seismic cases always get ±E.");
        // The type items are added before FillCases, so every type text put in a combo cell is one
        // of its items.
        foreach (SOLLAVIK.Frame3D.Model.LoadCaseType t in Types) colCaseType.Items.Add(TypeText(t));
        // Clones keep Cancel harmless: only the copies in _cases and _combos are edited.
        foreach (SOLLAVIK.Frame3D.Model.LoadCase c in cases) _cases.Add(c.Clone());
        foreach (SOLLAVIK.Frame3D.Model.LoadCombination k in combos) _combos.Add(k.Clone());
        // The checkbox starts as the opposite of WindBothSignsDefault for the cloned cases.
        chkWindSeparate.Checked = !SOLLAVIK.Frame3D.Model.LoadCases.WindBothSignsDefault(_cases);
        FillCases();
        FillCombos(0);
    }

    /// <summary>
    /// Picks the cboGenerateFor index: 6 for ECP 205-2007 (LRFD), 7 for ECP 205-2001 (ASD), otherwise a base of 0
    /// (ASCE) or 3 (ECP 2026) plus an offset. The offset is 0 unless the method is Asd; then it is
    /// 2 when ForDesignHasLrfd holds, else 1. Example: Ecp205 (2026), Asd, with LRFD gives 3 + 2 = 5,
    /// the "LRFD + ASD + service" entry.
    /// </summary>
    private static int DefaultGenerate(SOLLAVIK.Frame3D.Model.DrawingModel model) =>
        model.SteelCode == SOLLAVIK.Frame3D.Model.SteelDesignCode.Ecp205_2007 ? 6
        : model.SteelCode == SOLLAVIK.Frame3D.Model.SteelDesignCode.Ecp205_2001 ? 7
        : (model.SteelCode == SOLLAVIK.Frame3D.Model.SteelDesignCode.Ecp205 ? 3 : 0)
          + (model.SteelMethod == SOLLAVIK.Frame3D.Model.SteelDesignMethod.Asd
             ? (SOLLAVIK.Frame3D.Model.LoadCases.ForDesignHasLrfd(model) ? 2 : 1)
             : 0);

    /// <summary>
    /// Text for the same choice DefaultGenerate makes as an index, built by the same branching, so
    /// the two must be changed together.
    /// </summary>
    internal static string GenerateText(SOLLAVIK.Frame3D.Model.DrawingModel model) =>
        model.SteelCode == SOLLAVIK.Frame3D.Model.SteelDesignCode.Ecp205_2007 ? "ECP 205-2007 LRFD + service"
        : model.SteelCode == SOLLAVIK.Frame3D.Model.SteelDesignCode.Ecp205_2001
          ? (SOLLAVIK.Frame3D.Model.LoadCases.ForDesignHasLrfd(model) ? "ECP 205-2001 ASD + ECP 205-2007 LRFD + service" : "ECP 205-2001 ASD + service")
        : (model.SteelCode == SOLLAVIK.Frame3D.Model.SteelDesignCode.Ecp205 ? "ECP 205-2026" : "ASCE 7-22")
          + (model.SteelMethod != SOLLAVIK.Frame3D.Model.SteelDesignMethod.Asd ? " LRFD + service"
             : SOLLAVIK.Frame3D.Model.LoadCases.ForDesignHasLrfd(model) ? " LRFD + ASD + service" : " ASD + service");

    /// <summary>
    /// Asks for the live load factor. Cancel gives null and callers abort; Yes gives 1.0 and No
    /// gives 0.5. The flag selects the ECP 205-2007 wording instead of the 2026 one.
    /// </summary>
    internal static double? AskOmega1(System.Windows.Forms.IWin32Window owner, bool ecp2007 = false)
    {
        DialogResult r = ecp2007
            ? MessageBox.Show(owner,
                "ECP 205-2007 §1.4.1: the factor of the live load L in the combinations with roof live, wind or seismic loads is\n\n" +
                "    1.0 for garages, places of public assembly and live loads above 500 kg/m²\n" +
                "    0.5 otherwise\n\n" +
                "Is the live load more than 500 kg/m² (or a garage / place of public assembly)?\n\n" +
                "Yes = 1.0,  No = 0.5",
                "ECP 205-2007 load combinations", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)
            : MessageBox.Show(owner,
                "ECP 205-2026 §2.3.1: the live load factor ω1 in the combinations with wind, snow / rain or seismic loads is\n\n" +
                "    ω1 = 1.0 when the live load L ≥ 5 kN/m²\n" +
                "    ω1 = 0.5 when L < 5 kN/m²\n\n" +
                "Is the live load 5 kN/m² or more?\n\n" +
                "Yes = ω1 1.0,  No = ω1 0.5",
                "ECP 205 load combinations", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        return r == DialogResult.Cancel ? (double?)null : r == DialogResult.Yes ? 1.0 : 0.5;
    }

    /// <summary>
    /// Shows the dialog, optionally on the combinations tab. It returns null unless BtnOk_Click
    /// closed it with OK; otherwise it hands over the form's own working lists.
    /// </summary>
    public static Result Edit(System.Windows.Forms.IWin32Window owner, SOLLAVIK.Frame3D.Model.DrawingModel model, bool showCombinations = false)
    {
        using (LoadCasesForm f = new LoadCasesForm(model.LoadCases, model.Combinations, model))
        {
            if (showCombinations) f.tabs.SelectedTab = f.tabCombos;
            if (f.ShowDialog(owner) != DialogResult.OK) return null;
            return new Result(f._cases, f._combos, f._deleted);
        }
    }

    // ----------------------------------------------------------------- cases

    private static string Num(double v) => v.ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// Rebuilds one row per case in _cases order; the handlers rely on row index == case index.
    /// </summary>
    private void FillCases()
    {
        _filling = true;
        dgvCases.Rows.Clear();
        foreach (SOLLAVIK.Frame3D.Model.LoadCase c in _cases)
            dgvCases.Rows.Add(c.Name, TypeText(c.Type), Num(c.SelfWeight), c.Description, LoadCount(c.Id));
        _filling = false;
    }

    /// <summary>
    /// A combo cell's choice stays uncommitted until the cell is left; committing on every dirty
    /// change makes CellValueChanged, and so the type update, happen as soon as a type is picked.
    /// </summary>
    private void DgvCases_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        if (dgvCases.IsCurrentCellDirty && dgvCases.CurrentCell is DataGridViewComboBoxCell)
            dgvCases.CommitEdit(DataGridViewDataErrorContexts.Commit);
    }

    /// <summary>
    /// Writes one edited cell back into its case. Names are trimmed. Type text that matches no enum
    /// is ignored. Self-weight changes only when TryParseNumber succeeds, so a bad entry keeps the
    /// old value.
    /// </summary>
    private void DgvCases_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        if (_filling || e.RowIndex < 0 || e.RowIndex >= _cases.Count) return;
        LoadCase c = _cases[e.RowIndex];
        string v = Convert.ToString(dgvCases.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";

        if (e.ColumnIndex == colCaseName.Index) c.Name = v.Trim();
        else if (e.ColumnIndex == colCaseType.Index)
        {
            int i = TypeIndex(v);
            if (i >= 0) c.Type = Types[i];
        }
        else if (e.ColumnIndex == colCaseSelfWeight.Index && SOLLAVIK.Frame3D.Model.GridSystem.TryParseNumber(v, out double sw))
            c.SelfWeight = sw;
        else if (e.ColumnIndex == colCaseDescription.Index) c.Description = v;

        // Combination labels and term rows show case names, so they are rebuilt after any case
        // edit.
        RefreshComboDetails();
    }

    private void BtnAddCase_Click(object sender, EventArgs e)
    {
        // nextId becomes the highest existing Id + 1; the i == 0 test lets the first case set it
        // whatever its Id. It is 1 when there are no cases. Example: ids 1 and 2 with 3 deleted
        // give 3, then the loop below moves it to 4.
        int nextId = 1;
        for (int i = 0; i < _cases.Count; i++) if (i == 0 || _cases[i].Id + 1 > nextId) nextId = _cases[i].Id + 1;
        while (_deleted.Contains(nextId)) nextId++;

        // Names compare ignoring case, the same rule BtnOk_Click uses for duplicates.
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (LoadCase c in _cases) used.Add(c.Name);
        string name = "Case" + nextId;
        // The first standard symbol not yet used becomes the name; if all six are taken the case
        // is called "Case" + id. The type below follows the chosen symbol.
        foreach (string n in new[] { "L", "Lr", "S", "W", "E", "R" })
            if (!used.Contains(n)) { name = n; break; }

        LoadCaseType type = name == "L" ? LoadCaseType.Live
            : name == "Lr" ? LoadCaseType.RoofLive
            : name == "S" ? LoadCaseType.Snow
            : name == "W" ? LoadCaseType.Wind
            : name == "E" ? LoadCaseType.Seismic
            : name == "R" ? LoadCaseType.Rain
            : LoadCaseType.Other;

        _cases.Add(new SOLLAVIK.Frame3D.Model.LoadCase { Id = nextId, Name = name, Type = type });
        FillCases();
        // Puts the cursor on the new case's row, which is the last row because the case was
        // appended.
        dgvCases.CurrentCell = dgvCases.Rows[dgvCases.Rows.Count - 1].Cells[0];
        RefreshComboDetails();
    }

    private void BtnDeleteCase_Click(object sender, EventArgs e)
    {
        int i = dgvCases.CurrentCell?.RowIndex ?? -1;
        if (i < 0 || i >= _cases.Count) return;
        // At least one case must remain.
        if (_cases.Count == 1)
        {
            MessageBox.Show(this, "The model needs at least one load case.", Text);
            return;
        }
        SOLLAVIK.Frame3D.Model.LoadCase c = _cases[i];
        int used = LoadCount(c.Id);
        // Asks only when the case carries loads; declining leaves everything unchanged.
        if (used > 0 && MessageBox.Show(this, $"Load case '{c.Name}' has loads on {used} node(s) / member(s). Delete the case and its loads?",
            Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;

        _cases.RemoveAt(i);
        _deleted.Add(c.Id);
        // A combination whose only term was this case is left with no terms, and BtnOk_Click will
        // then refuse to close.
        foreach (var k in _combos) RemoveTerms(k, c.Id);
        FillCases();
        RefreshComboDetails();
    }

    private static void RemoveTerms(SOLLAVIK.Frame3D.Model.LoadCombination k, int caseId)
    {
        // Walks backwards so RemoveAt does not shift the terms still to be checked.
        for (int i = k.Terms.Count - 1; i >= 0; i--)
            if (k.Terms[i].CaseId == caseId) k.Terms.RemoveAt(i);
    }

    // -------------------------------------------------------------- combos

    private int NextComboId()
    {
        // Highest combination Id + 1, or 1 when the list is empty. Unlike cases, combination ids
        // are not checked against deleted ones.
        int nextId = 1;
        for (int i = 0; i < _combos.Count; i++) if (i == 0 || _combos[i].Id + 1 > nextId) nextId = _combos[i].Id + 1;
        return nextId;
    }

    /// <summary>
    /// The combination selected in lstCombos, or null when nothing is selected.
    /// </summary>
    private SOLLAVIK.Frame3D.Model.LoadCombination Current =>
        lstCombos.SelectedIndex >= 0 && lstCombos.SelectedIndex < _combos.Count ? _combos[lstCombos.SelectedIndex] : null;

    /// <summary>
    /// Strength combinations get no prefix; Service and Allowable ones are tagged in the list.
    /// </summary>
    private string ComboText(SOLLAVIK.Frame3D.Model.LoadCombination c)
        => (c.Type == SOLLAVIK.Frame3D.Model.CombinationType.Service ? "[service] "
            : c.Type == SOLLAVIK.Frame3D.Model.CombinationType.Allowable ? "[ASD] " : "")
           + c.Label(_cases);

    /// <summary>
    /// Refills the list under _filling, then selects select clamped into range. After Items.Clear
    /// leaves nothing selected, this selection raises SelectedIndexChanged and so LoadComboDetails.
    /// Example: deleting index 2 of 3 calls FillCombos(2); with 2 left it selects 1. An empty list
    /// raises no selection event, so the panel is cleared directly.
    /// </summary>
    private void FillCombos(int select)
    {
        _filling = true;
        lstCombos.Items.Clear();
        foreach (SOLLAVIK.Frame3D.Model.LoadCombination k in _combos) lstCombos.Items.Add(ComboText(k));
        _filling = false;
        if (_combos.Count > 0) lstCombos.SelectedIndex = Math.Clamp(select, 0, _combos.Count - 1);
        else LoadComboDetails();
    }

    private void LstCombos_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!_filling) LoadComboDetails();
    }

    /// <summary>
    /// Fills the detail panel from Current under _filling, so ComboField_Changed doesn't write the
    /// values back while they load. The panel is disabled when nothing is selected.
    /// </summary>
    private void LoadComboDetails()
    {
        var k = Current;
        grpCombo.Enabled = k != null;
        _filling = true;
        txtComboName.Text = k == null || k.Name == null ? "" : k.Name;
        // The CombinationType value is used as the item index, so cboComboType's items must stay
        // in the enum's order.
        cboComboType.SelectedIndex = k == null ? -1 : (int)k.Type;
        // A TimeEffect of 0 or less is shown as an empty box.
        txtTimeEffect.Text = k == null || k.TimeEffect <= 0 ? "" : Num(k.TimeEffect);

        dgvTerms.Rows.Clear();
        // One term row per case in _cases order, so DgvTerms_CellValueChanged can map a row index
        // to its case.
        foreach (SOLLAVIK.Frame3D.Model.LoadCase c in _cases)
            dgvTerms.Rows.Add(c.Name + "  –  " + TypeText(c.Type), k == null ? "0" : Num(k.FactorOf(c.Id)));
        lblFormula.Text = k == null ? "" : k.Formula(_cases);
        _filling = false;
    }

    private void RefreshComboDetails()
    {
        // Rebuilding the list keeps the same selection; it refreshes list texts and reloads the
        // panel.
        int keep = lstCombos.SelectedIndex;
        FillCombos(keep);
    }

    /// <summary>
    /// One handler serves name, type and time effect, and it rewrites all three from the controls
    /// on each change. A time effect that doesn't parse or isn't positive is stored as 0.
    /// </summary>
    private void ComboField_Changed(object sender, EventArgs e)
    {
        if (_filling) return;
        SOLLAVIK.Frame3D.Model.LoadCombination k = Current;
        if (k == null) return;
        k.Name = txtComboName.Text.Trim();
        if (cboComboType.SelectedIndex >= 0) k.Type = (CombinationType)cboComboType.SelectedIndex;
        k.TimeEffect = SOLLAVIK.Frame3D.Model.GridSystem.TryParseNumber(txtTimeEffect.Text, out double te) && te > 0 ? te : 0;
        UpdateListItem();
    }

    private void DgvTerms_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        // Only the factor column is editable; other cells and rows beyond the case list are
        // ignored.
        if (_filling || e.RowIndex < 0 || e.RowIndex >= _cases.Count || e.ColumnIndex != colTermFactor.Index) return;
        SOLLAVIK.Frame3D.Model.LoadCombination k = Current;
        if (k == null) return;
        LoadCase c = _cases[e.RowIndex];
        string v = Convert.ToString(dgvTerms.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";

        // A value that doesn't parse leaves the combination unchanged and marks the row with an
        // error.
        if (!SOLLAVIK.Frame3D.Model.GridSystem.TryParseNumber(v, out double f))
        {
            dgvTerms.Rows[e.RowIndex].ErrorText = "Enter a number";
            return;
        }
        dgvTerms.Rows[e.RowIndex].ErrorText = "";

        // Replaces any term for this case; a factor of 0 therefore removes the case from the
        // combination.
        RemoveTerms(k, c.Id);
        if (f != 0) k.Terms.Add(new SOLLAVIK.Frame3D.Model.CombinationTerm(c.Id, f));
        // Terms are kept sorted by TermOrder for the current cases, so the formula and label read
        // in a fixed order.
        var order = new TermOrder(_cases);
        k.Terms.Sort(order.Compare);
        lblFormula.Text = k.Formula(_cases);
        UpdateListItem();
    }

    /// <summary>
    /// Rewrites just the selected list entry. The guard keeps any selection event raised by the
    /// replacement from reloading the panel during an edit.
    /// </summary>
    private void UpdateListItem()
    {
        int i = lstCombos.SelectedIndex;
        if (i < 0 || i >= _combos.Count) return;
        _filling = true;
        lstCombos.Items[i] = ComboText(_combos[i]);
        _filling = false;
    }

    private void BtnGenerate_Click(object sender, EventArgs e)
    {
        // Flags by index. withLrfd is true for 0, 2, 3, 5 and 6, and for 7 only when
        // OtherThanSteelNeedsLrfd holds. alsoAsd is true for 1, 2, 4, 5 and 7. ecp covers 3 to 5.
        // Example: index 4 gives ecp, no LRFD, ASD.
        int forDesign = Math.Max(0, cboGenerateFor.SelectedIndex);
        bool forLrfd = forDesign == 7;
        bool forRc = forDesign == 6;
        bool ecp = forDesign >= 3 && !forRc && !forLrfd;
        bool withLrfd = forLrfd ? SOLLAVIK.Frame3D.Model.LoadCases.OtherThanSteelNeedsLrfd(_model)
                        : forRc || forDesign % 3 != 1;
        bool alsoAsd = !forRc && (forLrfd || forDesign % 3 != 0);
        double omega1 = 1.0;
        // ω1 is asked for 3, 5 and 6, and for 7 when LRFD is added, with the 2007 wording for 6
        // and 7. Cancel stops before anything changes.
        if ((ecp && withLrfd || forRc) || (forLrfd && withLrfd))
        {
            double? o = AskOmega1(this, forRc || forLrfd);
            if (o == null) return;
            omega1 = o.Value;
        }
        bool windOnce = !chkWindSeparate.Checked;
        var generated = forLrfd ? SOLLAVIK.Frame3D.Model.LoadCases.Generate2001(_model, _cases, omega1, withLrfd, windOnce)
            : SOLLAVIK.Frame3D.Model.LoadCases.Generate(_model, _cases, ecp, withLrfd, alsoAsd, omega1, forRc, windOnce);
        if (forLrfd && withLrfd)
            MessageBox.Show(this,
                "ECP 205-2001 is ASD only. The Model has slabs / walls or concrete, aluminum or timber members, which are designed by LRFD: the ECP 205-2007 LRFD strength combinations (U…) are generated with the ECP 205-2001 ASD ones (A…).",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        if (forLrfd && _cases.Exists(x => x.Type == SOLLAVIK.Frame3D.Model.LoadCaseType.Seismic))
            MessageBox.Show(this,
                "ECP 205-2001 combinations: the seismic load cases are taken with the factor 1 in Case II (allowable stresses + 20%). Give them at the working level (where ECP 201's seismic loads are ultimate loads, divide them by 1.4).",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        if (ecp && alsoAsd && _cases.Exists(x => x.Type == SOLLAVIK.Frame3D.Model.LoadCaseType.Seismic))
            MessageBox.Show(this,
                "ECP 205-2026 §2.3.2 has no seismic ASD combination: its wind combinations are repeated with each seismic case in place of the wind (D ± EQ, D + 0.75L ± 0.75EQ, 0.6D ± EQ), with the factor 1. Give the seismic cases at the working level (where ECP 201's seismic loads are ultimate loads, divide them by 1.4).",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        // These notes show before this check, so they appear even when nothing is generated; an
        // empty result leaves the existing combinations untouched.
        if (generated.Count == 0)
        {
            MessageBox.Show(this, "Add a load case of type Dead first.", Text);
            return;
        }

        // The replace or add question is asked only when combinations already exist. Cancel keeps
        // the list as it is.
        if (_combos.Count > 0)
        {
            DialogResult r = MessageBox.Show(this, "Replace the existing combinations with the generated ones?\n\nYes = replace, No = add to the list.",
                Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (r == DialogResult.Cancel) return;
            if (r == DialogResult.Yes) _combos.Clear();
        }
        // Ids are taken after a possible Clear, so replacing restarts them at 1 while adding
        // continues after the highest id.
        int nextId = NextComboId();
        foreach (SOLLAVIK.Frame3D.Model.LoadCombination k in generated)
        {
            k.Id = nextId++;
            _combos.Add(k);
        }
        FillCombos(0);
    }

    /// <summary>
    /// A new Strength combination starts with factor 1 on the first Dead case, or on the first case
    /// when there is none. This gives it a term, which OK requires.
    /// </summary>
    private void BtnAddCombo_Click(object sender, EventArgs e)
    {
        int nextId = NextComboId();
        var k = new SOLLAVIK.Frame3D.Model.LoadCombination { Id = nextId, Name = "C" + nextId, Type = CombinationType.Strength };

        LoadCase preferred = null;
        foreach (LoadCase c in _cases) if (c.Type == LoadCaseType.Dead) { preferred = c; break; }
        if (preferred == null && _cases.Count > 0) preferred = _cases[0];
        if (preferred != null) k.Terms.Add(new SOLLAVIK.Frame3D.Model.CombinationTerm(preferred.Id, 1));

        _combos.Add(k);
        FillCombos(_combos.Count - 1);
        txtComboName.Focus();
    }

    /// <summary>
    /// The copy gets a fresh id and a " (copy)" suffix and is appended and selected; the original
    /// stays as it is.
    /// </summary>
    private void BtnCopyCombo_Click(object sender, EventArgs e)
    {
        var k = Current;
        if (k == null) return;
        var copy = k.Clone();
        copy.Id = NextComboId();
        copy.Name += " (copy)";
        _combos.Add(copy);
        FillCombos(_combos.Count - 1);
    }

    /// <summary>
    /// Reselecting index i lands on the next item, or on the new last one after FillCombos clamps.
    /// </summary>
    private void BtnDeleteCombo_Click(object sender, EventArgs e)
    {
        int i = lstCombos.SelectedIndex;
        if (i < 0 || i >= _combos.Count) return;
        _combos.RemoveAt(i);
        FillCombos(i);
    }

    /// <summary>
    /// Stops the grids from throwing on cell value errors, such as a type cell whose text is not
    /// among colCaseType's items.
    /// </summary>
    private void Grid_DataError(object sender, DataGridViewDataErrorEventArgs e) => e.ThrowException = false;

    private void BtnOk_Click(object sender, EventArgs e)
    {
        // Commits any cell still being edited, so its CellValueChanged runs before the checks read
        // the lists.
        dgvCases.EndEdit();
        dgvTerms.EndEdit();

        var names = new System.Collections.Generic.List<string>();
        foreach (LoadCase c in _cases) names.Add(c.Name);
        foreach (string n in names)
            if (string.IsNullOrWhiteSpace(n))
            {
                MessageBox.Show(this, "Every load case needs a name.", Text);
                return;
            }
        string dup = null;
        // Pairwise case-insensitive check. The break leaves the inner loop, and dup != null then
        // ends the outer one, so the first duplicate found is reported.
        for (int i = 0; i < names.Count && dup == null; i++)
            for (int j = i + 1; j < names.Count; j++)
                if (string.Equals(names[i], names[j], StringComparison.OrdinalIgnoreCase))
                { dup = names[i]; break; }
        if (dup != null)
        {
            MessageBox.Show(this, "The load case name '" + dup + "' is used twice.", Text);
            return;
        }

        // Combination names are not checked; only a combination with no terms blocks OK.
        LoadCombination empty = null;
        foreach (LoadCombination k in _combos)
            if (k.Terms.Count == 0) { empty = k; break; }
        if (empty != null)
        {
            MessageBox.Show(this, "Combination '" + empty.Name + "' has no load cases.", Text);
            tabs.SelectedTab = tabCombos;
            return;
        }

        // Edit reads this OK result to decide whether to return a Result.
        DialogResult = DialogResult.OK;
        Close();
    }

    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        tabs = new System.Windows.Forms.TabControl();
        tabCases = new System.Windows.Forms.TabPage();
        lblCasesHint = new System.Windows.Forms.Label();
        dgvCases = new System.Windows.Forms.DataGridView();
        colCaseName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colCaseType = new System.Windows.Forms.DataGridViewComboBoxColumn();
        colCaseSelfWeight = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colCaseDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colCaseLoads = new System.Windows.Forms.DataGridViewTextBoxColumn();
        btnAddCase = new System.Windows.Forms.Button();
        btnDeleteCase = new System.Windows.Forms.Button();
        tabCombos = new System.Windows.Forms.TabPage();
        lstCombos = new System.Windows.Forms.ListBox();
        cboGenerateFor = new System.Windows.Forms.ComboBox();
        btnGenerate = new System.Windows.Forms.Button();
        chkWindSeparate = new System.Windows.Forms.CheckBox();
        btnAddCombo = new System.Windows.Forms.Button();
        btnCopyCombo = new System.Windows.Forms.Button();
        btnDeleteCombo = new System.Windows.Forms.Button();
        grpCombo = new System.Windows.Forms.GroupBox();
        lblComboName = new System.Windows.Forms.Label();
        txtComboName = new System.Windows.Forms.TextBox();
        lblComboType = new System.Windows.Forms.Label();
        cboComboType = new System.Windows.Forms.ComboBox();
        lblTimeEffect = new System.Windows.Forms.Label();
        txtTimeEffect = new System.Windows.Forms.TextBox();
        lblTimeEffectHint = new System.Windows.Forms.Label();
        dgvTerms = new System.Windows.Forms.DataGridView();
        colTermCase = new System.Windows.Forms.DataGridViewTextBoxColumn();
        colTermFactor = new System.Windows.Forms.DataGridViewTextBoxColumn();
        lblFormula = new System.Windows.Forms.Label();
        btnOk = new System.Windows.Forms.Button();
        btnCancel = new System.Windows.Forms.Button();
        tabs.SuspendLayout();
        tabCases.SuspendLayout();
        (dgvCases as System.ComponentModel.ISupportInitialize).BeginInit();
        tabCombos.SuspendLayout();
        grpCombo.SuspendLayout();
        (dgvTerms as System.ComponentModel.ISupportInitialize).BeginInit();
        SuspendLayout();
        // 
        // tabs
        // 
        tabs.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        tabs.Controls.Add(tabCases);
        tabs.Controls.Add(tabCombos);
        tabs.Location = new System.Drawing.Point(10, 10);
        tabs.Name = "tabs";
        tabs.SelectedIndex = 0;
        tabs.Size = new System.Drawing.Size(860, 470);
        tabs.TabIndex = 0;
        // 
        // tabCases
        // 
        tabCases.Controls.Add(lblCasesHint);
        tabCases.Controls.Add(dgvCases);
        tabCases.Controls.Add(btnAddCase);
        tabCases.Controls.Add(btnDeleteCase);
        tabCases.Location = new System.Drawing.Point(4, 24);
        tabCases.Name = "tabCases";
        tabCases.Padding = new System.Windows.Forms.Padding(6);
        tabCases.Size = new System.Drawing.Size(852, 442);
        tabCases.TabIndex = 0;
        tabCases.Text = "Load cases";
        tabCases.UseVisualStyleBackColor = true;
        // 
        // lblCasesHint
        // 
        lblCasesHint.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        lblCasesHint.ForeColor = System.Drawing.SystemColors.GrayText;
        lblCasesHint.Location = new System.Drawing.Point(8, 6);
        lblCasesHint.Name = "lblCasesHint";
        lblCasesHint.Size = new System.Drawing.Size(836, 34);
        lblCasesHint.TabIndex = 0;
        lblCasesHint.Text = "Every load you draw belongs to the active load case (Loads tab). The type decides how a case enters the combinations; Crane 1 / 2 / 3: one group per crane position – its cases act together, the groups never. Self-weight = multiplier on unit weight × A (usually 1 in the dead load case).";
        // 
        // dgvCases
        // 
        dgvCases.AllowUserToAddRows = false;
        dgvCases.AllowUserToDeleteRows = false;
        dgvCases.AllowUserToResizeRows = false;
        dgvCases.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        dgvCases.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        dgvCases.BackgroundColor = System.Drawing.SystemColors.Window;
        dgvCases.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvCases.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { colCaseName, colCaseType, colCaseSelfWeight, colCaseDescription, colCaseLoads });
        dgvCases.Location = new System.Drawing.Point(8, 44);
        dgvCases.MultiSelect = false;
        dgvCases.Name = "dgvCases";
        dgvCases.RowHeadersWidth = 28;
        dgvCases.Size = new System.Drawing.Size(836, 354);
        dgvCases.TabIndex = 1;
        dgvCases.CellValueChanged += DgvCases_CellValueChanged;
        dgvCases.CurrentCellDirtyStateChanged += DgvCases_CurrentCellDirtyStateChanged;
        dgvCases.DataError += Grid_DataError;
        // 
        // colCaseName
        // 
        colCaseName.FillWeight = 60F;
        colCaseName.HeaderText = "Name";
        colCaseName.Name = "colCaseName";
        // 
        // colCaseType
        // 
        colCaseType.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
        colCaseType.FillWeight = 80F;
        colCaseType.HeaderText = "Type";
        colCaseType.Name = "colCaseType";
        // 
        // colCaseSelfWeight
        // 
        colCaseSelfWeight.FillWeight = 55F;
        colCaseSelfWeight.HeaderText = "Self-weight ×";
        colCaseSelfWeight.Name = "colCaseSelfWeight";
        // 
        // colCaseDescription
        // 
        colCaseDescription.FillWeight = 150F;
        colCaseDescription.HeaderText = "Description";
        colCaseDescription.Name = "colCaseDescription";
        // 
        // colCaseLoads
        // 
        colCaseLoads.FillWeight = 45F;
        colCaseLoads.HeaderText = "Loaded items";
        colCaseLoads.Name = "colCaseLoads";
        colCaseLoads.ReadOnly = true;
        // 
        // btnAddCase
        // 
        btnAddCase.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnAddCase.Location = new System.Drawing.Point(8, 405);
        btnAddCase.Name = "btnAddCase";
        btnAddCase.Size = new System.Drawing.Size(110, 27);
        btnAddCase.TabIndex = 2;
        btnAddCase.Text = "Add load case";
        btnAddCase.UseVisualStyleBackColor = true;
        btnAddCase.Click += BtnAddCase_Click;
        // 
        // btnDeleteCase
        // 
        btnDeleteCase.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnDeleteCase.Location = new System.Drawing.Point(124, 405);
        btnDeleteCase.Name = "btnDeleteCase";
        btnDeleteCase.Size = new System.Drawing.Size(110, 27);
        btnDeleteCase.TabIndex = 3;
        btnDeleteCase.Text = "Delete";
        btnDeleteCase.UseVisualStyleBackColor = true;
        btnDeleteCase.Click += BtnDeleteCase_Click;
        // 
        // tabCombos
        // 
        tabCombos.Controls.Add(lstCombos);
        tabCombos.Controls.Add(cboGenerateFor);
        tabCombos.Controls.Add(chkWindSeparate);
        tabCombos.Controls.Add(btnGenerate);
        tabCombos.Controls.Add(btnAddCombo);
        tabCombos.Controls.Add(btnCopyCombo);
        tabCombos.Controls.Add(btnDeleteCombo);
        tabCombos.Controls.Add(grpCombo);
        tabCombos.Location = new System.Drawing.Point(4, 24);
        tabCombos.Name = "tabCombos";
        tabCombos.Padding = new System.Windows.Forms.Padding(6);
        tabCombos.Size = new System.Drawing.Size(852, 442);
        tabCombos.TabIndex = 1;
        tabCombos.Text = "Load combinations";
        tabCombos.UseVisualStyleBackColor = true;
        // 
        // lstCombos
        // 
        lstCombos.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        lstCombos.FormattingEnabled = true;
        lstCombos.HorizontalScrollbar = true;
        lstCombos.IntegralHeight = false;
        lstCombos.ItemHeight = 15;
        lstCombos.Location = new System.Drawing.Point(8, 8);
        lstCombos.Name = "lstCombos";
        lstCombos.Size = new System.Drawing.Size(330, 298);
        lstCombos.TabIndex = 0;
        lstCombos.SelectedIndexChanged += LstCombos_SelectedIndexChanged;
        // 
        // cboGenerateFor
        // 
        cboGenerateFor.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        cboGenerateFor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboGenerateFor.DropDownWidth = 330;
        cboGenerateFor.FormattingEnabled = true;
        cboGenerateFor.Items.AddRange(new object[] { "ASCE 7-22 – LRFD + service", "ASCE 7-22 – ASD + service", "ASCE 7-22 – LRFD + ASD + service", "ECP 205-2026 – LRFD + service", "ECP 205-2026 – ASD + service", "ECP 205-2026 – LRFD + ASD + service", "ECP 205-2007 – LRFD + service", "ECP 205-2001 – ASD + service" });
        cboGenerateFor.Location = new System.Drawing.Point(8, 340);
        cboGenerateFor.Name = "cboGenerateFor";
        cboGenerateFor.Size = new System.Drawing.Size(330, 23);
        cboGenerateFor.TabIndex = 7;
        // 
        // chkWindSeparate
        // 
        chkWindSeparate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        chkWindSeparate.AutoSize = true;
        chkWindSeparate.Location = new System.Drawing.Point(10, 314);
        chkWindSeparate.Name = "chkWindSeparate";
        chkWindSeparate.Size = new System.Drawing.Size(281, 19);
        chkWindSeparate.TabIndex = 8;
        chkWindSeparate.Text = "Wind cases are separate directions (no ±W)";
        chkWindSeparate.UseVisualStyleBackColor = true;
        // 
        // btnGenerate
        // 
        btnGenerate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnGenerate.Location = new System.Drawing.Point(8, 371);
        btnGenerate.Name = "btnGenerate";
        btnGenerate.Size = new System.Drawing.Size(330, 27);
        btnGenerate.TabIndex = 1;
        btnGenerate.Text = "Generate the combinations chosen above";
        btnGenerate.UseVisualStyleBackColor = true;
        btnGenerate.Click += BtnGenerate_Click;
        // 
        // btnAddCombo
        // 
        btnAddCombo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnAddCombo.Location = new System.Drawing.Point(8, 405);
        btnAddCombo.Name = "btnAddCombo";
        btnAddCombo.Size = new System.Drawing.Size(106, 27);
        btnAddCombo.TabIndex = 2;
        btnAddCombo.Text = "Add";
        btnAddCombo.UseVisualStyleBackColor = true;
        btnAddCombo.Click += BtnAddCombo_Click;
        // 
        // btnCopyCombo
        // 
        btnCopyCombo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnCopyCombo.Location = new System.Drawing.Point(120, 405);
        btnCopyCombo.Name = "btnCopyCombo";
        btnCopyCombo.Size = new System.Drawing.Size(106, 27);
        btnCopyCombo.TabIndex = 3;
        btnCopyCombo.Text = "Copy";
        btnCopyCombo.UseVisualStyleBackColor = true;
        btnCopyCombo.Click += BtnCopyCombo_Click;
        // 
        // btnDeleteCombo
        // 
        btnDeleteCombo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnDeleteCombo.Location = new System.Drawing.Point(232, 405);
        btnDeleteCombo.Name = "btnDeleteCombo";
        btnDeleteCombo.Size = new System.Drawing.Size(106, 27);
        btnDeleteCombo.TabIndex = 4;
        btnDeleteCombo.Text = "Delete";
        btnDeleteCombo.UseVisualStyleBackColor = true;
        btnDeleteCombo.Click += BtnDeleteCombo_Click;
        // 
        // grpCombo
        // 
        grpCombo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        grpCombo.Controls.Add(lblComboName);
        grpCombo.Controls.Add(txtComboName);
        grpCombo.Controls.Add(lblComboType);
        grpCombo.Controls.Add(cboComboType);
        grpCombo.Controls.Add(lblTimeEffect);
        grpCombo.Controls.Add(txtTimeEffect);
        grpCombo.Controls.Add(lblTimeEffectHint);
        grpCombo.Controls.Add(dgvTerms);
        grpCombo.Controls.Add(lblFormula);
        grpCombo.Location = new System.Drawing.Point(348, 2);
        grpCombo.Name = "grpCombo";
        grpCombo.Size = new System.Drawing.Size(496, 430);
        grpCombo.TabIndex = 5;
        grpCombo.TabStop = false;
        grpCombo.Text = "Selected combination";
        // 
        // lblComboName
        // 
        lblComboName.AutoSize = true;
        lblComboName.Location = new System.Drawing.Point(12, 27);
        lblComboName.Name = "lblComboName";
        lblComboName.Size = new System.Drawing.Size(39, 15);
        lblComboName.TabIndex = 0;
        lblComboName.Text = "Name";
        // 
        // txtComboName
        // 
        txtComboName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        txtComboName.Location = new System.Drawing.Point(110, 24);
        txtComboName.Name = "txtComboName";
        txtComboName.Size = new System.Drawing.Size(372, 23);
        txtComboName.TabIndex = 1;
        txtComboName.TextChanged += ComboField_Changed;
        // 
        // lblComboType
        // 
        lblComboType.AutoSize = true;
        lblComboType.Location = new System.Drawing.Point(12, 58);
        lblComboType.Name = "lblComboType";
        lblComboType.Size = new System.Drawing.Size(32, 15);
        lblComboType.TabIndex = 2;
        lblComboType.Text = "Type";
        // 
        // cboComboType
        // 
        cboComboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboComboType.FormattingEnabled = true;
        cboComboType.Items.AddRange(new object[] { "Strength (LRFD) – used by the design checks", "Service – used for deflection checks", "Allowable (ASD) – steel checks by ASD" });
        cboComboType.Location = new System.Drawing.Point(110, 55);
        cboComboType.Name = "cboComboType";
        cboComboType.Size = new System.Drawing.Size(280, 23);
        cboComboType.TabIndex = 3;
        cboComboType.SelectedIndexChanged += ComboField_Changed;
        // 
        // lblTimeEffect
        // 
        lblTimeEffect.AutoSize = true;
        lblTimeEffect.Location = new System.Drawing.Point(12, 89);
        lblTimeEffect.Name = "lblTimeEffect";
        lblTimeEffect.Size = new System.Drawing.Size(92, 15);
        lblTimeEffect.TabIndex = 4;
        lblTimeEffect.Text = "Timber λ (NDS)";
        // 
        // txtTimeEffect
        // 
        txtTimeEffect.Location = new System.Drawing.Point(110, 86);
        txtTimeEffect.Name = "txtTimeEffect";
        txtTimeEffect.Size = new System.Drawing.Size(90, 23);
        txtTimeEffect.TabIndex = 5;
        txtTimeEffect.TextChanged += ComboField_Changed;
        // 
        // dgvTerms
        // 
        dgvTerms.AllowUserToAddRows = false;
        dgvTerms.AllowUserToDeleteRows = false;
        dgvTerms.AllowUserToResizeRows = false;
        dgvTerms.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        dgvTerms.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        dgvTerms.BackgroundColor = System.Drawing.SystemColors.Window;
        dgvTerms.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvTerms.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { colTermCase, colTermFactor });
        dgvTerms.Location = new System.Drawing.Point(12, 120);
        dgvTerms.Name = "dgvTerms";
        dgvTerms.RowHeadersVisible = false;
        dgvTerms.Size = new System.Drawing.Size(470, 258);
        dgvTerms.TabIndex = 6;
        dgvTerms.CellValueChanged += DgvTerms_CellValueChanged;
        dgvTerms.DataError += Grid_DataError;
        // 
        // colTermCase
        // 
        colTermCase.FillWeight = 140F;
        colTermCase.HeaderText = "Load case";
        colTermCase.Name = "colTermCase";
        colTermCase.ReadOnly = true;
        // 
        // colTermFactor
        // 
        colTermFactor.HeaderText = "Factor (0 = not included)";
        colTermFactor.Name = "colTermFactor";
        // 
        // lblFormula
        // 
        lblFormula.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        lblFormula.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
        lblFormula.Location = new System.Drawing.Point(12, 386);
        lblFormula.Name = "lblFormula";
        lblFormula.Size = new System.Drawing.Size(470, 36);
        lblFormula.TabIndex = 7;
        lblFormula.Text = "1.2 D + 1.6 L";
        // 
        // btnOk
        // 
        btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnOk.Location = new System.Drawing.Point(698, 490);
        btnOk.Name = "btnOk";
        btnOk.Size = new System.Drawing.Size(82, 27);
        btnOk.TabIndex = 1;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += BtnOk_Click;
        // 
        // btnCancel
        // 
        btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(788, 490);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(82, 27);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;
        // 
        // LoadCasesForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(880, 527);
        Controls.Add(tabs);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        MinimizeBox = false;
        MinimumSize = new System.Drawing.Size(760, 480);
        Name = "LoadCasesForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Load cases and combinations";
        tabs.ResumeLayout(false);
        tabCases.ResumeLayout(false);
        (dgvCases as System.ComponentModel.ISupportInitialize).EndInit();
        tabCombos.ResumeLayout(false);
        grpCombo.ResumeLayout(false);
        grpCombo.PerformLayout();
        (dgvTerms as System.ComponentModel.ISupportInitialize).EndInit();
        ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.TabControl tabs;
    private System.Windows.Forms.TabPage tabCases;
    private System.Windows.Forms.Label lblCasesHint;
    /// <summary>
    /// Rows mirror _cases one-to-one in order.
    /// </summary>
    private System.Windows.Forms.DataGridView dgvCases;
    private System.Windows.Forms.DataGridViewTextBoxColumn colCaseName;
    private System.Windows.Forms.DataGridViewComboBoxColumn colCaseType;
    private System.Windows.Forms.DataGridViewTextBoxColumn colCaseSelfWeight;
    private System.Windows.Forms.DataGridViewTextBoxColumn colCaseDescription;
    private System.Windows.Forms.DataGridViewTextBoxColumn colCaseLoads;
    private System.Windows.Forms.Button btnAddCase;
    private System.Windows.Forms.Button btnDeleteCase;
    private System.Windows.Forms.TabPage tabCombos;
    private System.Windows.Forms.ListBox lstCombos;
    /// <summary>
    /// Item order is what DefaultGenerate returns and BtnGenerate_Click decodes; inserting an item
    /// shifts both.
    /// </summary>
    private System.Windows.Forms.ComboBox cboGenerateFor;
    private System.Windows.Forms.Button btnGenerate;
    /// <summary>
    /// Its state is given to the generators as the windOnce argument, inverted.
    /// </summary>
    private System.Windows.Forms.CheckBox chkWindSeparate;
    private System.Windows.Forms.Button btnAddCombo;
    private System.Windows.Forms.Button btnCopyCombo;
    private System.Windows.Forms.Button btnDeleteCombo;
    private System.Windows.Forms.GroupBox grpCombo;
    private System.Windows.Forms.Label lblComboName;
    private System.Windows.Forms.TextBox txtComboName;
    private System.Windows.Forms.Label lblComboType;
    /// <summary>
    /// Items must stay in CombinationType order, because the selected index is cast to and from the
    /// enum.
    /// </summary>
    private System.Windows.Forms.ComboBox cboComboType;
    private System.Windows.Forms.Label lblTimeEffect;
    private System.Windows.Forms.TextBox txtTimeEffect;
    private System.Windows.Forms.Label lblTimeEffectHint;
    /// <summary>
    /// One row per case in _cases order, with a factor of 0 meaning the case is not in the
    /// combination.
    /// </summary>
    private System.Windows.Forms.DataGridView dgvTerms;
    private System.Windows.Forms.DataGridViewTextBoxColumn colTermCase;
    private System.Windows.Forms.DataGridViewTextBoxColumn colTermFactor;
    private System.Windows.Forms.Label lblFormula;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
}
