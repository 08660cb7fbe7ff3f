/*
 * Builds a modal dialog from a list of field descriptions, turning each into a checkbox, a
 * fixed-choice combo box or a number box, and returns the answers as one array of doubles in field
 * order. InputDialog creates the form, calls Setup once to build the rows, pick the input units
 * and size the window, then shows it modally. Setup must run before the form is shown, because the
 * Shown, OK and units handlers all read the rows it builds. Numbers are displayed in the shown
 * unit system and converted back to the model system on OK, after a parse and range check that
 * keeps the dialog open when it fails. OK hands results back through Values with DialogResult.OK,
 * while the pick button closes with Retry and leaves Values null, which ShowWithPick reports
 * through its out flag.
 */
using System.Globalization;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Modal prompt for direct value entry: a label and an input per field, OK and
/// Cancel. Enter accepts, Escape cancels.
/// </summary>
public partial class InputForm : Form
{
    /// Fixed widths for the label and box columns, so every field lines up. The
    /// label width is the *unzoomed* size — the layout scales it by the monitor's
    /// DPI so the text still fits when the display is zoomed (see Setup).
    private const int MaxLabel = 330, BoxWidth = 120, MinWidth = 360;

    private Label noteLabel;
    private TableLayoutPanel fieldsTable;
    private FlowLayoutPanel unitPanel, buttonPanel;
    private Label unitLabel;
    private ComboBox unitCombo;
    private Button okButton, cancelButton, pickButton;

    /// The entered values as canonical SI (or 1/0 for checkboxes), index-aligned
    /// with the <see cref="InputField"/>s passed to <see cref="Setup"/>. Null if
    /// cancelled.
    public double[] Values { get; private set; }

    /// <summary>
    /// _fields and _inputs are rebuilt together by Setup and stay index-aligned, which
    /// OkButton_Click relies on when it reads _inputs[i] for field i.
    /// </summary>
    private InputField[] _fields = [];
    private readonly List<Control> _inputs = [];     // per field: CheckBox | ComboBox | TextBox
    /// <summary>
    /// Because checkbox fields get no label, this list is not aligned with _fields, so the units
    /// handler keeps its own counter into it.
    /// </summary>
    private readonly List<Label> _labels = [];        // one per non-check field, whatever its input
    /// <summary>
    /// _model is the system values arrive in and are returned in, and _shown is the system the user
    /// types in; both are replaced by clones in Setup.
    /// </summary>
    private UnitSystem _model = new(), _shown = new();
    /// <summary>
    /// Setting unitCombo.SelectedIndex in Setup raises SelectedIndexChanged, so this flag makes
    /// that handler return instead of converting values mid-build.
    /// </summary>
    private bool _settingUnits;                      // guards the units combo while populating
    /// <summary>
    /// Index-aligned with unitCombo's items, so a selected index maps straight to a unit system.
    /// </summary>
    private readonly List<UnitSystem> _unitChoices = [];

    public InputForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Lays the form out for these fields: rebuilds the label/text-box rows and
    /// sizes the form to fit the longest prompt, so nothing is truncated.
    /// </summary>
    /// <remarks>The row count and the form width are both measured in screen
    /// pixels, but WinForms layout runs in device-independent units — on a
    /// zoomed display the two differ, and sizing by raw pixels left every row
    /// under the buttons. So we measure the label/ButtonRow heights and widths at
    /// the monitor's actual DPI ratio and scale them back into layout units.</remarks>
    public void Setup(string title, string note, InputField[] fields, UnitSystem modelUnits = null, string pickText = null)
    {
        // The pick button only appears when the caller offers a way to draw a length instead.
        pickButton.Visible = pickText != null;
        if (pickText != null) pickButton.Text = pickText;
        // With no modelUnits given, values are taken to be in DisplayUnits.Model.
        _model = (modelUnits ?? DisplayUnits.Model).Clone();
        _shown = DisplayUnits.Shown.Clone();
        Text = title;
        _fields = fields;
        noteLabel.Text = note ?? "";
        FormHelp.Attach(this, noteLabel, false);

        // At 144 DPI the scale is 1.5, so the label cap becomes 495 and the box column 180.
        float dpiScale;
        using (var g = CreateGraphics())
            dpiScale = g.DpiX / 96f;
        int maxLabel = (int)(MaxLabel * dpiScale);
        int boxWidth = (int)(BoxWidth * dpiScale);

        fieldsTable.SuspendLayout();
        // Clearing first removes any rows left by an earlier Setup before new ones are added.
        fieldsTable.Controls.Clear();
        _inputs.Clear();
        _labels.Clear();
        fieldsTable.ColumnStyles.Clear();
        // The first column sizes to the widest label and the second stays at the scaled box width.
        fieldsTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        fieldsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, boxWidth));
        fieldsTable.RowStyles.Clear();
        fieldsTable.RowCount = fields.Length;

        foreach (var f in fields)
        {
            // Check wins over Choices and Kind, so a checked field never gets a combo or a number
            // box.
            if (f.Check)
            {
                // A checkbox both states the prompt and carries the yes/no answer: one wide
                // control, no separate label, so the answer is respoken in full.
                var box = new CheckBox
                {
                    Text = f.Label,
                    Checked = f.Value != 0,
                    AutoSize = true,
                    Margin = new Padding(3, 8, 3, 3),
                    MaximumSize = new Size(maxLabel + boxWidth, 0)
                };
                fieldsTable.Controls.Add(box);
                // With no label beside it, the checkbox fills both cells of its row.
                fieldsTable.SetColumnSpan(box, 2);
                _inputs.Add(box);
                continue;
            }

            var lbl = new Label
            {
                Text = LabelText(f),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(3, 6, 10, 3),
                MaximumSize = new Size(maxLabel, 0)
            };
            fieldsTable.Controls.Add(lbl);
            _labels.Add(lbl);

            if (f.Choices is { } choices)
            {
                // A combo box, not a text box: the answer is one of a fixed set of words
                // that the caller maps back to a value.
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                foreach (string c in choices) combo.Items.Add(c);
                // A Value of -1 or one past the list leaves nothing selected, and OK then reports
                // -1; a fractional Value is truncated, so 1.7 selects entry 1.
                if (f.Value >= 0 && f.Value < combo.Items.Count) combo.SelectedIndex = (int)f.Value;
                combo.Dock = DockStyle.Fill;
                fieldsTable.Controls.Add(combo);
                _inputs.Add(combo);
                continue;
            }

            var box2 = new TextBox();
            // Integer fields are written as a truncated whole number, so 3.7 shows as 3.
            if (f.Integer)
                box2.Text = ((long)f.Value).ToString(CultureInfo.CurrentCulture);
            else
            {
                // Shown in the current input units for its dimension.
                double show = f.Kind == UnitKind.None ? f.Value : Math.Round(f.Value * UnitConvert.Factor(_model, _shown, f.Kind), 9);
                box2.Text = show.ToString("0.######", CultureInfo.CurrentCulture);
            }
            box2.Dock = DockStyle.Fill;
            fieldsTable.Controls.Add(box2);
            _inputs.Add(box2);
        }

        // Offer the input-units dropdown only when there is a unit-bearing dimension to serve.
        bool anyUnit = false;
        // Checkbox fields never call for the dropdown, whatever their Kind.
        foreach (var f in fields) if (!f.Check && f.Kind != UnitKind.None) anyUnit = true;
        unitPanel.Visible = anyUnit;
        if (anyUnit)
        {
            _settingUnits = true;
            _unitChoices.Clear();
            _unitChoices.AddRange(UnitConvert.Common);
            // When the shown system is not among the common ones, a clone is put first so the
            // selection below always finds a match.
            if (IndexOfShown() < 0) _unitChoices.Insert(0, _shown.Clone());
            unitCombo.Items.Clear();
            foreach (var c in _unitChoices)
                unitCombo.Items.Add(c + (UnitConvert.Same(c, DisplayUnits.Shown) ? "  (Home tab)" : ""));
            unitCombo.SelectedIndex = IndexOfShown();
            _settingUnits = false;
        }

        // Width: the widest prompt, plus the box column, plus trim — and never narrower
        // than the button row. The label is capped at its fixed width and word-wrapped;
        // text boxes can take no more.
        int labelCol = 0;
        for (int r = 0; r < _labels.Count; r++)
        {
            var lbl = _labels[r];
            // Each label counts at most the cap plus its margins, so a prompt preferring 400 px
            // against a 330 cap counts as 330 + 13.
            int labelW = Math.Min(maxLabel, lbl.PreferredSize.Width) + lbl.Margin.Horizontal;
            if (r == 0 || labelW > labelCol) labelCol = labelW;
        }
        int checkCol = 0; bool anyCheck = false;
        foreach (var c in _inputs)
        {
            if (c is not CheckBox box) continue;
            // A checkbox may use both columns, so its cap is the label cap plus the box width.
            int w = Math.Min(maxLabel + boxWidth, box.PreferredSize.Width) + box.Margin.Horizontal;
            if (!anyCheck || w > checkCol) checkCol = w;
            anyCheck = true;
        }
        // With labelCol 200, boxWidth 120 and no checkboxes, the content is 320 plus the table
        // margin and 4; anything under 360 is raised to 360 before the form padding of 20 is
        // added.
        int formWidth = Math.Max(
            (int)(MinWidth * dpiScale),
            Math.Max(labelCol + boxWidth, checkCol) + fieldsTable.Margin.Horizontal + 4)
            + Padding.Horizontal;      // the margin between the form's edge and its controls
        // The width is set before layout so the docked controls wrap at the final width.
        ClientSize = new Size(formWidth, ClientSize.Height);
        // The note wraps inside the client area instead of widening the form.
        noteLabel.MaximumSize = new Size(formWidth - Padding.Horizontal, 0);

        fieldsTable.ResumeLayout();
        PerformLayout();
        // The height is only known after layout, from the bottom of the button row, which sits
        // last in the stack of top-docked panels.
        ClientSize = new Size(formWidth, buttonPanel.Bottom + Padding.Bottom);
    }

    private void InputForm_Shown(object sender, EventArgs e)
    {
        // Focuses and selects the first number box, so typing replaces its default; forms with
        // only checkboxes or combos keep the default focus.
        foreach (var c in _inputs) if (c is TextBox box) { box.Focus(); box.SelectAll(); break; }
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        var vals = new double[_fields.Length];
        for (int i = 0; i < _fields.Length; i++)
        {
            var f = _fields[i];
            // Checkboxes return 1 or 0, and combos return their selected index, or -1 when nothing
            // is selected.
            if (_inputs[i] is CheckBox check) { vals[i] = check.Checked ? 1 : 0; continue; }
            if (_inputs[i] is ComboBox combo) { vals[i] = combo.SelectedIndex; continue; }
            var box = (TextBox)_inputs[i];
            // The first field that fails to parse, is not whole when it must be, or lies outside
            // Min..Max stops the loop: a warning is shown, the box is refocused and the form stays
            // open with Values unchanged.
            bool parsed = TryParse(box.Text, out double v);
            // typed in the shown input-unit system -> canonical SI for this dimension
            double inModel = f.Kind == UnitKind.None ? v : v * UnitConvert.Factor(_shown, _model, f.Kind);
            if (!parsed || (f.Integer && v != Math.Floor(v)) || inModel < f.Min || inModel > f.Max)
            {
                // Unbounded sides are left out, so Min 0 with no Max reads "must be a number ≥ 0".
                double toShown = f.Kind == UnitKind.None ? 1 : UnitConvert.Factor(_model, _shown, f.Kind);
                string needLo = double.IsInfinity(f.Min) ? "" : $" ≥ {Math.Round(f.Min * toShown, 9)}";
                string needHi = double.IsInfinity(f.Max) ? "" : $" ≤ {Math.Round(f.Max * toShown, 9)}";
                MessageBox.Show(this, $"'{f.Label}' must be {(f.Integer ? "a whole number" : "a number")}{needLo}{needHi}.", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                box.Focus(); box.SelectAll();
                return;
            }
            vals[i] = inModel;
        }
        Values = vals;
        // Setting DialogResult is what closes the modal form; the OK button itself carries no
        // result.
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Unitless fields keep their plain label, and the rest get the shown system's symbol in
    /// brackets.
    /// </summary>
    private string LabelText(InputField f) => f.Kind == UnitKind.None ? f.Label
                                            : f.Label + "  [" + UnitConvert.Symbol(_shown, f.Kind) + "]";

    /// Re-displays every open value in the chosen units (the entered number is
    /// unchanged; the units are what it is read in).
    private void UnitCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Ignores the change raised while Setup fills the combo, and the -1 index seen while it
        // has no selection.
        if (_settingUnits || unitCombo.SelectedIndex < 0) return;
        var newShown = _unitChoices[unitCombo.SelectedIndex];
        // The old system is kept so the text already in each box can be converted from it.
        var oldShown = _shown;
        _shown = newShown.Clone();

        int r = 0;
        for (int i = 0; i < _fields.Length; i++)
        {
            var f = _fields[i];
            if (f.Check) continue;
            var lbl = _labels[r++];
            if (_inputs[i] is TextBox box)
            {
                // Text that does not parse is left as typed and only its label changes; converted
                // values are rounded to 8 places to clear floating-point tails.
                if (f.Kind != UnitKind.None && TryParse(box.Text, out double v))
                    box.Text = Math.Round(v * UnitConvert.Factor(oldShown, newShown, f.Kind), 8)
                        .ToString("0.########", CultureInfo.CurrentCulture);
                lbl.Text = LabelText(f);
            }
        }
    }

    /// <summary>
    /// Returns -1 when no choice equals the shown system.
    /// </summary>
    private int IndexOfShown()
    {
        for (int i = 0; i < _unitChoices.Count; i++)
            if (UnitConvert.Same(_unitChoices[i], _shown)) return i;
        return -1;
    }

    /// Parses a number in the current culture, falling back to the invariant one.
    private static bool TryParse(string s, out double v) =>
        double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)
        || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
}

/// <summary>
/// A parameterized prompt for the models' setup boxes: a label and a text box,
/// plus the range it is validated against and whether it must be a whole number.
/// </summary>
public sealed class InputField
{
    public string Label { get; private set; }
    public double Value { get; private set; }
    public bool Integer { get; private set; }
    public double Min { get; private set; }
    public double Max { get; private set; }
    /// A checkbox instead of a number box; <see cref="Value"/> is then 1 (checked) or 0,
    /// and the full <see cref="Label"/> sits beside the box so the screen reader respeaks
    /// what the box means in either state.
    public bool Check { get; private set; }
    /// What dimension this number is, so the dialog can offer those units and
    /// convert the entered number. A number left as <see cref="UnitKind.None"/>
    /// is a plain count or a ratio.
    public UnitKind Kind { get; private set; }
    /// Non-null makes this field a combo box instead of a text box;
    /// <see cref="Value"/> then carries the index of the chosen entry, or -1.
    public string[] Choices { get; private set; }

    /// <summary>
    /// For number and checkbox fields, where leaving min and max out means no bound is checked.
    /// </summary>
    public InputField(string label, double value, bool integer = false,
        double min = double.NegativeInfinity, double max = double.PositiveInfinity,
        bool check = false, UnitKind kind = UnitKind.None)
    {
        Label = label; Value = value; Integer = integer; Min = min; Max = max;
        Check = check; Kind = kind;
    }

    /// <summary>
    /// For a pick-from-list field, with Value holding the starting index and Integer and Check left
    /// false.
    /// </summary>
    public InputField(string label, string[] choices, int selected)
    {
        Label = label; Choices = choices; Value = selected;
        Kind = UnitKind.None;
        Min = double.NegativeInfinity; Max = double.PositiveInfinity;
    }
}

/// <summary>Static entry point for <see cref="InputForm"/>.</summary>
public static class InputDialog
{
    /// <summary>
    /// Prompts for values. <paramref name="fields"/> supplies a label, a default,
    /// and a validity rule per value. The default is pre-filled and selected, so
    /// Enter keeps it and an accidental keystroke replaces it cleanly. Returns the
    /// parsed values (same order as <paramref name="fields"/>), or null if the
    /// user cancels.
    /// </summary>
    public static double[] Show(IWin32Window owner, string title, string note, params InputField[] fields)
    {
        // The form is disposed on leaving, after Values has been read.
        using var form = new InputForm();
        form.Setup(title, note, fields);
        // Cancel, Escape or closing the window gives null.
        return form.ShowDialog(owner) == DialogResult.OK ? form.Values : null;
    }

    /// <summary>
    /// Like <see cref="Show"/>, for a question the user may prefer to answer on the
    /// model. When <paramref name="picked"/> is true the values are unset and the
    /// caller is expected to take its answer from the view.
    /// </summary>
    public static double[] ShowWithPick(IWin32Window owner, string title, string note, string pickText, out bool picked,
        params InputField[] fields)
    {
        using var form = new InputForm();
        form.Setup(title, note, fields, pickText: pickText);
        var result = form.ShowDialog(owner);
        // Only the pick button closes with Retry, and Values is then null.
        picked = result == DialogResult.Retry;
        return result == DialogResult.OK ? form.Values : null;
    }
}
