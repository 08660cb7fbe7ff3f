/*
 * A user control that keeps a private list of grid lines for one axis and lets the user rebuild
 * it, extend it or edit it through the generator fields and the table. Every change to the list
 * goes through one path in the event handlers: the list is sorted by coordinate, the table is
 * refilled and LinesChanged is raised. Callers read and write the lines only as clones through
 * Lines, and setting Lines does not raise LinesChanged.
 */
namespace SOLLAVIK.Frame3D.UI;

using System.ComponentModel;
using SOLLAVIK.Frame3D.Model;

/// <summary>The X / Y grid-line editor for the "Grid lines" dialog (plan view in metres):
/// generate lines from distances, view, add, clear and edit them directly.
/// Every change can be read through <see cref="LinesChanged" />.</summary>
public partial class GridAxisEditor : UserControl
{
    /// <summary>
    /// The editor's own list, kept in ascending coordinate order so that list index and table row
    /// index stay the same.
    /// </summary>
    private readonly List<GridLine> _lines = [];
    /// <summary>
    /// True while Fill rewrites the table, so the cell-validation and end-edit handlers ignore
    /// those rows.
    /// </summary>
    private bool _filling;

    public event EventHandler? LinesChanged;

    public GridAxisEditor()
    {
        InitializeComponent();
        // Sets the enabled state of the generator inputs to match the radio button checked in the
        // designer.
        UpdateMode();
    }

    /// <summary>"X" (vertical lines, coordinate x) or "Y" (horizontal lines, coordinate y).
    /// The caption of the second column and the error messages use this.</summary>
    [Category("Grid"), DefaultValue("X"), Description("Axis name used in captions: X (vertical lines) or Y (horizontal lines).")]
    public string AxisName
    {
        get => _axis;
        set
        {
            // A null or empty name falls back to "X".
            _axis = string.IsNullOrEmpty(value) ? "X" : value;
            // For example, "Y" gives the header "y ordinate [" followed by the length unit symbol.
            colCoordinate.HeaderText = _axis.ToLowerInvariant() + " ordinate [" + DisplayUnits.Sym(UnitKind.Length) + "]";
        }
    }
    private string _axis = "X";

    /// <summary>Presets for the generator fields.</summary>
    public void SetDefaults(int count, double spacing, string distances, string firstLabel)
    {
        // Clamped to the spin box range (1 to 1000 from the designer), because setting
        // NumericUpDown.Value outside that range throws.
        nudCount.Value = Math.Clamp(count, (int)nudCount.Minimum, (int)nudCount.Maximum);
        txtSpacing.Text = GridSystem.FormatNumber(spacing);
        txtDistances.Text = distances;
        txtFirstLabel.Text = firstLabel;
    }

    /// <summary>A copy of the lines; setting it also fills the generator fields from the given lines.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<GridLine> Lines
    {
        get
        {
            // Clones are handed out so that changes made by a caller cannot reach the internal
            // list.
            var copy = new List<GridLine>();
            foreach (GridLine line in _lines) copy.Add(line.Clone());
            return copy;
        }
        set
        {
            _lines.Clear();
            // A null value leaves the list empty.
            if (value != null)
                foreach (GridLine line in value) _lines.Add(line.Clone());
            SortLines();
            Fill();
            // With two or more lines, the generator is switched to distance mode and filled from
            // the current lines. The distances are converted to the display unit first, because
            // the text box is read back through ParseDistances, which converts to stored units.
            if (_lines.Count > 1)
            {
                rbDistances.Checked = true;
                var display = new List<double>();
                foreach (double d in GridSystem.Distances(_lines)) display.Add(DisplayUnits.Out(d, UnitKind.Length));
                txtDistances.Text = GridSystem.FormatDistances(display);
                txtStart.Text = Fmt(_lines[0].Coordinate);
                txtFirstLabel.Text = _lines[0].Label;
            }
        }
    }

    /// <summary>
    /// Records the line object and column of the last cell edit so that AfterCellEdit can select it
    /// again after the re-sort.
    /// </summary>
    private GridLine? _editedLine;
    private int _editedColumn;

    private Label lblCount, lblSpacing, lblDistHint, lblStart, lblFirstLabel, lblInfo;
}
