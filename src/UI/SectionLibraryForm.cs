/*
 * Runs a modal dialog that lists the built-in steel sections and returns the ones picked, together
 * with how they should be built up. The library combo drives the family list, and the family list
 * and search box both rebuild the section list through Fill. Fill refreshes the buttons, and that
 * in turn enables or falls back the arrangement controls. Pick builds the form, optionally fills a
 * steel-material picker, shows the dialog and reads every choice back before the form is disposed.
 * The chosen library is remembered in static fields, so the next dialog reopens on it.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using System.Globalization;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Dialog for adding steel sections (profiles) from the built-in libraries
/// (European and American steel codes) to the Model: a library by family,
/// or find a section by designation.
/// </summary>
public partial class SectionLibraryForm : Form
{
    /// <summary>
    /// Always item 0 of the family list, so family item i maps to _families[i - 1].
    /// </summary>
    private const string AllFamilies = "(all families)";
    private const string AllLibraries = "All libraries";
    /// <summary>
    /// Null means the "All libraries" entry is selected and Fill applies no library filter.
    /// </summary>
    private string? _library;
    /// <summary>
    /// Static, so it outlives the form and is shared by every dialog opened in the process.
    /// </summary>
    private static string? _lastLibrary;
    private static bool _lastChosen;      // restore the previous choice (incl. "All libraries") next time
    private bool _arranging;              // SelectedIndexChanged guard for the arrangement controls
    /// <summary>
    /// The sections currently listed, in the same order as the list view rows, so a selected row
    /// index is also an index here.
    /// </summary>
    private List<LibrarySection> _shown = new();
    private List<string> _families = new();

    /// <summary>
    /// Setting libraryCombo.SelectedIndex fires LibraryCombo_SelectedIndexChanged, which fills the
    /// families and sections, so the list is populated before the gap and arrangement defaults are
    /// set.
    /// </summary>
    public SectionLibraryForm()
    {
        InitializeComponent();
        if (DesignMode) return;   // the Windows Forms designer must not run the LIBRARIES catalogue

        foreach (string library in SectionLibrary.Libraries)
            libraryCombo.Items.Add($"{library}  ({SectionLibrary.In(library).Count})");
        libraryCombo.Items.Add(AllLibraries);
        string? wanted = _lastChosen ? _lastLibrary : (DisplayUnits.Shown.IsUS ? "American (AISC 16.0)" : "European (EN)");
        // Null selects the "All libraries" entry, which was appended after the libraries at index
        // Libraries.Length; a remembered name that is no longer in the list gives -1 and falls
        // back to 0.
        int want = wanted == null ? SectionLibrary.Libraries.Length : Array.IndexOf(SectionLibrary.Libraries, wanted);
        libraryCombo.SelectedIndex = want < 0 ? 0 : want;

        gapUnitLabel.Text = DisplayUnits.Shown.IsUS ? "in" : "mm";
        if (DisplayUnits.Shown.IsUS) gapBox.Text = "0.375";   // a 3/8 in gusset
        arrangementCombo.SelectedIndex = 0;                    // Single
        legsCombo.SelectedIndex = 0;                           // long legs against the gusset

        ToolTip tips = new();
        tips.SetToolTip(arrangementCombo, "Angles, channels and cold-formed C can be added as two pieces with a gusset between them: back to back, or (angles) crossed in an X (star). Other shapes are added single.");
        tips.SetToolTip(gapBox, "Thickness of the gusset (or spacer) between the two pieces; 0 = in contact.");
        tips.SetToolTip(materialCombo, "The steel material of the sections added (only steel materials are listed).");
        tips.SetToolTip(legsCombo, "Unequal angles: which legs are against the gusset (the long legs by default).");
    }

    /// <summary>Enable the arrangement controls only when a selected section can be built
    /// either way: the gusset controls go grey if none of the selected sections supports a
    /// built-up arrangement, and the legs choice is only enabled when at least one selected
    /// section is an angle with unequal legs. An arrangement the selection does not allow
    /// falls back ('Star' to 'Double', and to 'Single' if no double is possible).</summary>
    private void UpdateArrangement()
    {
        // Changing arrangementCombo.SelectedIndex below raises its SelectedIndexChanged event,
        // which calls back into this method; the flag stops that re-entry.
        if (_arranging) return;
        _arranging = true;
        bool anyDouble = false, anyStar = false, anyUnequalAngle = false;
        foreach (int i in sectionView.SelectedIndices)
        {
            // Skips indices that have no entry in _shown.
            if (i < 0 || i >= _shown.Count) continue;
            LibrarySection s = _shown[i];
            // A throw-away Section is built only to ask which arrangements it allows.
            Section sec = s.ToSection(0, 1);
            anyDouble |= sec.Allows(SectionArrangement.BackToBack);
            anyStar |= sec.Allows(SectionArrangement.Star);
            // An angle counts as unequal when H and B differ by more than 1e-9, e.g. 100 x 50; a
            // 100 x 100 angle does not count.
            anyUnequalAngle |= s.Shape == SectionShape.Angle && Math.Abs(s.H - s.B) > 1e-9;
        }
        // Combo indices follow the designer items: 0 Single, 1 Double, 2 Star. The fallback runs
        // before the enabling so that 'pieces' sees the corrected index.
        if (!anyDouble) arrangementCombo.SelectedIndex = 0;
        else if (arrangementCombo.SelectedIndex == 2 && !anyStar) arrangementCombo.SelectedIndex = 1;
        bool arr = anyDouble;
        arrangementLabel.Enabled = arrangementCombo.Enabled = arr;
        bool pieces = arr && arrangementCombo.SelectedIndex > 0;
        gapLabel.Enabled = gapUnitLabel.Enabled = gapBox.Enabled = pieces;
        legsLabel.Enabled = legsCombo.Enabled = pieces && anyUnequalAngle;
        _arranging = false;
    }

    private void ArrangementCombo_SelectedIndexChanged(object? sender, EventArgs e) => UpdateArrangement();

    private void LibraryCombo_SelectedIndexChanged(object? sender, EventArgs e)
    {
        int s = libraryCombo.SelectedIndex;
        // Any index past the library names is the "All libraries" entry and gives null.
        _library = s >= 0 && s < SectionLibrary.Libraries.Length ? SectionLibrary.Libraries[s] : null;
        // Any selection, including the constructor's own, marks the choice as remembered for the
        // next dialog.
        _lastLibrary = _library;
        _lastChosen = true;
        _families = new List<string>(SectionLibrary.FamiliesOf(_library));
        familyList.BeginUpdate();
        familyList.Items.Clear();
        familyList.Items.Add(AllFamilies);
        foreach (string f in _families)
        {
            int n = 0;
            foreach (LibrarySection s2 in SectionLibrary.All) if (s2.Family == f) n++;
            familyList.Items.Add($"{f}  ({n})");
        }
        familyList.EndUpdate();
        // Headers are switched before the refill so they always match the units of the values Fill
        // writes.
        SetColumnUnits();
        // select the first family (or refill if it is already selected)
        if (familyList.SelectedIndex == (familyList.Items.Count > 1 ? 1 : 0)) Fill(); else familyList.SelectedIndex = familyList.Items.Count > 1 ? 1 : 0;
    }

    /// <summary>The American (AISC) library keeps its native US-customary dimensions and designations.</summary>
    private bool UsUnits => _library == "American (AISC 16.0)";

    /// <summary>
    /// Units follow the selected library only, not DisplayUnits, so "All libraries" shows metric
    /// headers even in US display mode.
    /// </summary>
    private void SetColumnUnits()
    {
        bool us = UsUnits;
        colDepth.Text = us ? "d / OD [in]" : "h / D [mm]";
        colWidth.Text = us ? "bf / b [in]" : "b [mm]";
        colThick.Text = us ? "tw / t [in]" : "tw / t [mm]";
        colTf.Text = us ? "tf [in]" : "tf [mm]";
        colR.Text = us ? "r [in]" : "r [mm]";
        colC.Text = us ? "kdes [in]" : "c [mm]";
        colSy.Text = us ? "Sy [in³]" : "Sy [cm³]";
        colJ.Text = us ? "J [in⁴]" : "J [cm⁴]";
        colMass.Text = us ? "lb/ft" : "kg/m";
        colA.Text = us ? "A [in²]" : "A [cm²]";
        colIx.Text = us ? "Ix [in⁴]" : "Ix [cm⁴]";
        colIy.Text = us ? "Iy [in⁴]" : "Iy [cm⁴]";
        colSx.Text = us ? "Sx [in³]" : "Sx [cm³]";
        searchLabel.Text = us ? "Search (e.g. W14, W14X90, HSS6X4, L4X4, W360)" : "Search (e.g. 300, HEA 2, 100x6, all families)";
    }

    /// <summary>Ask for sections from the built-in library. Returns the chosen sections (one,
    /// or several selected in the list) plus, for a built-up pick, the arrangement (double back
    /// to back, or a star of two angles) with the gusset thickness (in mm, and as text in the
    /// display unit), and whether the angle pieces put their short legs against the gusset;
    /// empty if cancelled.</summary>
    public static List<LibrarySection> Pick(IWin32Window? owner, out SectionArrangement arrangement, out double gapMm, out bool shortLegs, out string gapText)
    {
        // The material id is a dummy; with null materials the picker stays hidden and the id is
        // never read back.
        int materialId = 0;
        return Pick(owner, null, ref materialId, out arrangement, out gapMm, out shortLegs, out gapText);
    }

    /// <summary>As <see cref="Pick(IWin32Window?, out SectionArrangement, out double, out bool, out string)"/>, but the dialog also has a steel-material picker
    /// (the model's steel materials): pass the materials and the id of the currently
    /// selected one, and on return it holds the id of the material to use - so new sections
    /// pick up the chosen material instead of the first steel one in the model.</summary>
    public static List<LibrarySection> Pick(IWin32Window? owner, IList<Material>? materials, ref int materialId,
        out SectionArrangement arrangement, out double gapMm, out bool shortLegs, out string gapText)
    {
        // These defaults are what the caller gets on cancel or on the no-steel early return.
        arrangement = SectionArrangement.Single;
        gapMm = 0;
        shortLegs = false;
        gapText = "0 mm";
        using SectionLibraryForm form = new();
        List<Material> steel = new();
        if (materials != null)
            foreach (Material m in materials)
                if (m.Type == MaterialType.Steel) steel.Add(m);
        // A material list with no steel at all stops before the dialog is shown and returns an
        // empty list. A null list only hides the picker.
        if (materials != null && steel.Count == 0)
        {
            MessageBox.Show(owner, "There is no steel material in the Model. Add one (Analysis → Materials, e.g. A992 or S355) and then add the library sections.",
                "Section library", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return new List<LibrarySection>();
        }
        form.materialCombo.Visible = form.materialLabel.Visible = materials != null;
        foreach (Material m in steel) form.materialCombo.Items.Add(m.ToString());
        if (steel.Count > 0)
        {
            int want = materialId;
            // An id not found among the steel materials selects the first steel one.
            int idx = steel.FindIndex(m => m.Id == want);
            form.materialCombo.SelectedIndex = idx >= 0 ? idx : 0;
        }

        if (form.ShowDialog(owner) != DialogResult.OK) return new List<LibrarySection>();
        // Math.Max keeps an index of -1 (nothing selected) from indexing outside the list.
        if (steel.Count > 0) materialId = steel[Math.Max(0, form.materialCombo.SelectedIndex)].Id;
        arrangement = form.arrangementCombo.SelectedIndex switch
        {
            1 => SectionArrangement.BackToBack,   // back to back
            2 => SectionArrangement.Star,     // two angles, crossed in an X
            _ => SectionArrangement.Single
        };
        // Current culture is tried first, then invariant, so "0.375" still parses under a
        // comma-decimal culture. Text that neither accepts becomes 0.
        if (!double.TryParse(form.gapBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double g)
            && !double.TryParse(form.gapBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out g)) g = 0;
        g = Math.Max(0.0, g);
        // The gap unit follows DisplayUnits, the same test the constructor used for the unit
        // label, not the library shown.
        bool us = DisplayUnits.Shown.IsUS;
        // For example 0.375 in becomes 9.525 mm.
        gapMm = us ? g * 25.4 : g;   // mm, whichever unit was in the box
        gapText = g.ToString("0.###", CultureInfo.CurrentCulture) + (us ? " in" : " mm");
        shortLegs = form.legsCombo.SelectedIndex == 1;
        // Read while the form is still alive; the using declaration disposes it only after this
        // return.
        return form.Selected();
    }

    /// <summary>
    /// Null for the "(all families)" item and for any index with no family behind it.
    /// </summary>
    private string? Family => familyList.SelectedIndex > 0 && familyList.SelectedIndex <= _families.Count ? _families[familyList.SelectedIndex - 1] : null;

    private void FamilyList_SelectedIndexChanged(object? sender, EventArgs e) => Fill();

    private void SearchBox_TextChanged(object? sender, EventArgs e) => Fill();

    private void SectionView_SelectedIndexChanged(object? sender, EventArgs e) => UpdateButtons();

    private void SectionView_DoubleClick(object? sender, EventArgs e)
    {
        // A double-click on empty space with nothing selected does not close the dialog.
        if (sectionView.SelectedIndices.Count > 0) AddButton_Click(sender, e);
    }

    private void AddButton_Click(object? sender, EventArgs e)
    {
        // Setting DialogResult is what Pick checks after ShowDialog returns.
        DialogResult = DialogResult.OK;
        Close();
    }

    private List<LibrarySection> Selected()
    {
        List<LibrarySection> result = new();
        // Row indices map straight into _shown because Fill adds the rows in _shown order.
        foreach (int i in sectionView.SelectedIndices) result.Add(_shown[i]);
        return result;
    }

    /// <summary>
    /// Called after every refill as well as on selection changes, so the count label and the
    /// arrangement controls never lag behind the list.
    /// </summary>
    private void UpdateButtons()
    {
        int n = sectionView.SelectedIndices.Count;
        addButton.Enabled = n > 0;
        addButton.Text = n > 1 ? $"Add {n} sections" : "Add selected";
        countLabel.Text = $"{_shown.Count} section(s) listed";
        UpdateArrangement();
    }

    /// <summary>
    /// Every word must occur in the lower-cased name plus metric name, either as written or with
    /// spaces removed. For example "hea200" matches "HEA 200" through the flat form, and "hea 2"
    /// matches through both words. With no words, every section matches.
    /// </summary>
    private static bool Matches(LibrarySection s, string[] words)
    {
        string name = (s.Name + " " + s.MetricName).ToLowerInvariant().Replace('×', 'x');
        string flat = name.Replace(" ", "");
        foreach (string w in words) if (!name.Contains(w) && !flat.Contains(w)) return false;
        return true;
    }

    /// <summary>
    /// Values of zero or below show as blank. Formatting: 1234.5 gives "1235", 45.678 gives
    /// "45.68", 6.35 gives "6.35".
    /// </summary>
    private static string N(double v) => v <= 0 ? "" : v.ToString(v >= 1000 ? "0" : v < 10 ? "0.###" : "0.##", CultureInfo.CurrentCulture);

    private void Fill()
    {
        // Lower-cased and with × turned into x, just like the names in Matches, so the two sides
        // compare alike.
        string[] words = searchBox.Text.ToLowerInvariant().Replace('×', 'x').Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string? family = words.Length == 0 ? Family : null;   // a search covers all families of the library
        // A new list rather than clearing the old one. _shown and the rows are rebuilt together,
        // keeping their indices aligned.
        _shown = new List<LibrarySection>();
        foreach (LibrarySection s in SectionLibrary.All)
            if ((_library == null || s.Library == _library) && (family == null || s.Family == family) && Matches(s, words)) _shown.Add(s);
        // the American library: show its values in US-customary units
        bool us = UsUnits;
        // Library values are held in mm, cm², cm³, cm⁴ and kg/m. These factors are multipliers,
        // and every factor is 1 outside the American library.
        double len = us ? 1 / 25.4 : 1;                        // depth/width/thickness: mm -> in
        double area = us ? 1 / 6.4516 : 1;                     // cm² -> in²
        double inertia = us ? 1 / (2.54 * 2.54 * 2.54 * 2.54) : 1;   // cm⁴ -> in⁴
        double modulus = us ? 1 / (2.54 * 2.54 * 2.54) : 1;   // cm³ -> in³
        double mass = us ? 1 / 1.4881639435695537 : 1;         // kg/m -> lb/ft
        sectionView.BeginUpdate();
        sectionView.Items.Clear();
        foreach (LibrarySection s in _shown)
        {
            ListViewItem item = new(new[] {
                s.Name,
                N(s.Depth * len),
                N(s.B * len),
                N(s.Thickness * len),
                N(s.Tf * len),
                N(s.R * len),
                N(s.WebC * len),
                N(s.Mass * mass),
                N(s.A * area),
                N(s.Ix * inertia),
                N(s.Iy * inertia),
                N(s.Sx * modulus),
                N(s.Sy * modulus),
                N(s.J * inertia) })
            {
                // No tooltip when the section has no metric name.
                ToolTipText = s.MetricName.Length > 0 ? $"{s.Name} = {s.MetricName} (metric)" : ""
            };
            sectionView.Items.Add(item);
        }
        sectionView.EndUpdate();
        // Selecting the first row raises the list's selection event. The explicit UpdateButtons
        // below still covers an empty result, where Add must be disabled.
        if (sectionView.Items.Count > 0)
        {
            sectionView.Items[0].Selected = true;
            sectionView.Items[0].Focused = true;   // so that Home/End works immediately after Esc
            sectionView.EnsureVisible(0);
        }
        UpdateButtons();
    }

    private void bottomPanel_Paint(object? sender, PaintEventArgs e)
    {
    }
}
