/*
 * Lets a subclass register input controls in order with Add, then Ask fills them by position from
 * a start array and shows the dialog modally. On OK, OkButton_Click reads every control back into
 * a double array at the same positions. It stops at the first text box that fails DialogText.Read,
 * which keeps the dialog open. Ask returns that array, or null when the dialog closes any other
 * way. Tip uses the ToolTip passed to Setup, so Setup must run before Tip.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>Minimal values dialog — column of rows, OK/Cancel, an optional note line, and
/// tooltips attached by control.</summary>
public class ValuesForm : Form
{
    /// <summary>
    /// One registered input: the control plus the unit kind and range, which only text boxes use
    /// for formatting and parsing.
    /// </summary>
    private sealed class Field
    {
        public Control C;
        public UnitKind Kind;
        public double Min = double.NegativeInfinity, Max = double.PositiveInfinity;
    }

    private readonly List<Field> _fields = [];
    private Label _note;
    private ToolTip _tips;
    /// <summary>
    /// _start keeps the caller's array so disabled text boxes can hand it back; _values is set only
    /// by a successful OK.
    /// </summary>
    private double[] _values, _start;

    protected void Setup(Label note, ToolTip tips) { _note = note; _tips = tips; }

    /// <summary>A numeric <b>text box</b>, read back through <see cref="DialogText.Read"/>.
    /// <paramref name="unit"/>, if given, is set to that unit's symbol.</summary>
    protected void Add(TextBox box, UnitKind kind = UnitKind.None,
                       double min = double.NegativeInfinity, double max = double.PositiveInfinity,
                       Label unit = null)
    {
        _fields.Add(new Field { C = box, Kind = kind, Min = min, Max = max });
        if (unit != null && kind != UnitKind.None) unit.Text = DisplayUnits.Sym(kind);
    }

    /// <summary>A <see cref="NumericUpDown"/>, a <see cref="ComboBox"/> or a <see cref="CheckBox"/> —
    /// they carry their <b>index</b> (for the combo), value (for the spinner) or 1/0 (for the check box).</summary>
    protected void Add(Control c) => _fields.Add(new Field { C = c });

    protected void Tip(string text, params Control[] controls)
    { foreach (var c in controls) _tips.SetToolTip(c, text); }

    /// <summary><b>Null</b> means cancelled; the array's length is <see cref="_fields"/>'s.</summary>
    public double[] Ask(IWin32Window owner, string note, params double[] start)
    {
        _start = start;
        // Fields and start values pair by index, and extras on either side are skipped, so a short
        // start array leaves later controls at their designer values.
        for (var i = 0; i < _fields.Count && i < start.Length; i++)
        {
            // A combo's index is truncated and clamped into its item range, e.g. 5 with three
            // items selects 2 and -1 selects 0.
            var c = _fields[i].C; var v = start[i];
            if (c is TextBox b) b.Text = DialogText.Num(v, _fields[i].Kind);
            else if (c is NumericUpDown n) DialogText.Set(n, (int)Math.Round(v));
            else if (c is ComboBox o && o.Items.Count > 0) o.SelectedIndex = Math.Max(0, Math.Min(o.Items.Count - 1, (int)v));
            else if (c is CheckBox ck) ck.Checked = v != 0;
        }
        if (_note != null) { _note.Text = note ?? ""; FormHelp.Attach(this, _note, false); }
        // Runs after the controls hold their start values, so a subclass can enable or disable
        // them based on those values.
        OnValuesShown();
        return ShowDialog(owner) == DialogResult.OK ? _values : null;
    }

    /// <summary>Hook for subclasses to enable/disable controls before the dialog is shown.</summary>
    protected virtual void OnValuesShown() { }

    protected void OkButton_Click(object sender, EventArgs e)
    {
        var v = new double[_fields.Count];
        for (var i = 0; i < _fields.Count; i++)
        {
            var f = _fields[i];
            if (f.C is TextBox b)
            {
                // Disabled fields pass through their existing value unchanged — callers
                // that wired an OnValuesShown enablement expect Ask() to return the
                // caller-supplied start for those fields.
                if (!f.C.Enabled) { v[i] = i < _start.Length ? _start[i] : 0; continue; }
                // A failed read returns before _values or DialogResult is set, so the dialog stays
                // open and values read so far are dropped.
                if (!DialogText.Read(this, b, f.Kind, f.Min, f.Max, out v[i])) return;
            }
            else if (f.C is NumericUpDown n) v[i] = (double)n.Value;
            else if (f.C is ComboBox o) v[i] = o.SelectedIndex;
            else if (f.C is CheckBox ck) v[i] = ck.Checked ? 1 : 0;
        }
        // Setting DialogResult closes the modal dialog, letting Ask return v.
        _values = v; DialogResult = DialogResult.OK;
    }
}
