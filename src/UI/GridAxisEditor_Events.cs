/*
 * Handles the generator and table actions. Each handler changes _lines and then calls Changed,
 * which sorts, refills the table through Fill, shows validation or summary text and raises
 * LinesChanged. Generate and Append first read a list of distances in stored units from whichever
 * input mode is checked. Cell edits are applied to the line at once, but the refresh is posted to
 * run after the grid finishes its edit.
 */
namespace SOLLAVIK.Frame3D.UI;

using SOLLAVIK.Frame3D.Model;

public partial class GridAxisEditor
{
    // ===== events ==========================================================

    private void Mode_CheckedChanged(object? sender, EventArgs e) => UpdateMode();

    private void UpdateMode()
    {
        bool bySpacing = rbSpacing.Checked;
        // Only the inputs of the chosen mode are enabled; the start and first-label fields stay
        // enabled in both modes.
        lblCount.Enabled = lblSpacing.Enabled = nudCount.Enabled = txtSpacing.Enabled = bySpacing;
        lblDistHint.Enabled = txtDistances.Enabled = !bySpacing;
    }

    private void TxtDistances_TextChanged(object? sender, EventArgs e)
    {
        // The Focused check stops text set from code (Lines, SetDefaults) from switching the mode.
        if (txtDistances.Focused) rbDistances.Checked = true;   // typing there → by-distances mode
    }

    /// <summary>The distances currently described by the two text boxes, in metres (null if invalid).</summary>
    private List<double>? ReadDistances()
    {
        if (rbSpacing.Checked)
        {
            // The spacing is checked against 0 after conversion to stored units.
            if (!Parse(txtSpacing.Text, out double spacing) || spacing <= 0)
            {
                Warn("The spacing must be a number greater than 0.", txtSpacing);
                return null;
            }
            // N lines need N-1 gaps; for example, 4 lines with spacing 6 give [6, 6, 6], and 1
            // line gives an empty list.
            return Repeat(spacing, (int)nudCount.Value - 1);
        }
        if (!ParseDistances(txtDistances.Text, out List<double> list, out string error))
        {
            // The parser's own error text is shown as it is.
            Warn(error, txtDistances);
            return null;
        }
        return list;
    }

    private void BtnGenerate_Click(object? sender, EventArgs e)
    {
        List<double>? distances = ReadDistances();
        if (distances == null) return;
        // The start is checked only after the distances, so one click shows at most one warning.
        if (!Parse(txtStart.Text, out double start))
        {
            Warn("'First line at' must be a number.", txtStart);
            return;
        }
        _lines.Clear();
        _lines.AddRange(GridSystem.FromDistances(distances, start, txtFirstLabel.Text));
        Changed();
    }

    private void BtnAppend_Click(object? sender, EventArgs e)
    {
        // With no lines yet, appending works the same as generating.
        if (_lines.Count == 0) { BtnGenerate_Click(sender, e); return; }
        List<double>? distances = ReadDistances();
        if (distances == null) return;
        // In spacing mode the count here means lines to add, so N gaps are used instead of N-1.
        // ReadDistances has already validated the spacing, so this parse succeeds.
        if (rbSpacing.Checked && Parse(txtSpacing.Text, out double spacing))
            distances = Repeat(spacing, (int)nudCount.Value);   // append N lines
        GridLine last = _lines[^1];
        // Generation starts from the last line's coordinate and label, and the first generated
        // line, which repeats that last line, is skipped. For example, a last line at 12 with 2
        // lines of spacing 6 adds lines at 18 and 24.
        foreach (GridLine added in GridSystem.FromDistances(distances, last.Coordinate, last.Label).Skip(1))
        {
            // Each appended label is moved forward until it clashes with no existing label.
            added.Label = UniqueLabel(added.Label);
            _lines.Add(added);
        }
        Changed();
    }

    private void BtnAdd_Click(object? sender, EventArgs e)
    {
        if (_lines.Count == 0)
        {
            // The first line falls back to coordinate 0 if the start text does not parse, and to
            // label "A" if the label field is blank.
            if (!Parse(txtStart.Text, out double start)) start = 0;
            _lines.Add(new GridLine(string.IsNullOrWhiteSpace(txtFirstLabel.Text) ? "A" : txtFirstLabel.Text.Trim(), start));
        }
        else
        {
            // The new line repeats the last gap; for example, lines at 0 and 6 give a new line at
            // 12. With one line, the spacing field is used if it is positive, otherwise 1.0 in
            // stored units.
            double step = _lines.Count > 1
                ? _lines[^1].Coordinate - _lines[^2].Coordinate                          // the usual spacing
                : Parse(txtSpacing.Text, out double s) && s > 0 ? s : 1.0;
            GridLine last = _lines[^1];
            _lines.Add(new GridLine(UniqueLabel(GridSystem.NextLabel(last.Label)), last.Coordinate + step));
        }
        Changed();
        // Called after Changed, because Fill rebuilds the rows that SelectRow selects.
        SelectRow(_lines.Count - 1);
    }

    private void BtnDelete_Click(object? sender, EventArgs e)
    {
        var rows = new List<int>();
        // Gathers distinct, in-range row indexes from both the selected cells and the selected
        // rows.
        foreach (DataGridViewCell cell in dgvLines.SelectedCells)
            if (cell.RowIndex >= 0 && cell.RowIndex < _lines.Count && !rows.Contains(cell.RowIndex)) rows.Add(cell.RowIndex);
        foreach (DataGridViewRow row in dgvLines.SelectedRows)
            if (row.Index >= 0 && row.Index < _lines.Count && !rows.Contains(row.Index)) rows.Add(row.Index);
        rows.Sort();
        // Removing from the highest index down keeps the indexes still to be removed valid.
        rows.Reverse();                                          // highest index first
        // With nothing selected, the row of the current cell is deleted.
        if (rows.Count == 0 && dgvLines.CurrentCell != null) rows.Add(dgvLines.CurrentCell.RowIndex);
        foreach (int r in rows) _lines.RemoveAt(r);
        Changed();
    }

    private void BtnClear_Click(object? sender, EventArgs e)
    {
        _lines.Clear();
        Changed();
    }

    private void DgvLines_CellValidating(object? sender, DataGridViewCellValidatingEventArgs e)
    {
        // Rows written by Fill and rows outside the list are not checked.
        if (_filling || e.RowIndex < 0 || e.RowIndex >= _lines.Count) return;
        // The previous error is cleared so that it disappears once the entry is valid.
        dgvLines.Rows[e.RowIndex].ErrorText = "";
        string text = Convert.ToString(e.FormattedValue) ?? "";
        // Labels are never rejected. Coordinates must parse, and distances must parse and be
        // greater than 0, except on the last row, which is read-only.
        if (e.ColumnIndex == colCoordinate.Index)
        {
            // Cancelling keeps the cell in edit mode until the text is valid.
            if (!Parse(text, out _)) { dgvLines.Rows[e.RowIndex].ErrorText = "Enter a number."; e.Cancel = true; }
        }
        else if (e.ColumnIndex == colDistance.Index && e.RowIndex < _lines.Count - 1)
        {
            if (!Parse(text, out double d) || d <= 0) { dgvLines.Rows[e.RowIndex].ErrorText = "The distance must be greater than 0."; e.Cancel = true; }
        }
    }

    private void DgvLines_CellEndEdit(object? sender, DataGridViewCellEventArgs e)
    {
        if (_filling || e.RowIndex < 0 || e.RowIndex >= _lines.Count) return;
        string text = Convert.ToString(dgvLines.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";
        GridLine line = _lines[e.RowIndex];
        if (e.ColumnIndex == colLabel.Index)
        {
            // A trimmed label is stored as typed, without the uniqueness step used by Add and
            // Append.
            line.Label = text.Trim();
        }
        else if (e.ColumnIndex == colCoordinate.Index && Parse(text, out double value))
        {
            // Only this line moves; the re-sort in Changed may put it on another row.
            line.Coordinate = value;
        }
        else if (e.ColumnIndex == colDistance.Index && e.RowIndex < _lines.Count - 1
                 && Parse(text, out double distance) && distance > 0)
        {
            // keep the spacings between the others: move the next line and everything after it
            double shift = line.Coordinate + distance - _lines[e.RowIndex + 1].Coordinate;
            // For example, with lines at 0, 6 and 12, setting row 0's distance to 8 gives shift =
            // 0 + 8 - 6 = 2, so the lines end at 0, 8 and 14.
            for (int i = e.RowIndex + 1; i < _lines.Count; i++) _lines[i].Coordinate += shift;
        }
        // The line object is stored instead of its index, because sorting may change its row.
        _editedLine = line;
        _editedColumn = e.ColumnIndex;
        // Clearing rows or setting CurrentCell inside CellEndEdit makes DataGridView throw a
        // reentrant-call InvalidOperationException, so the refresh is queued on the message loop.
        BeginInvoke(new System.Windows.Forms.MethodInvoker(AfterCellEdit));   // after the grid has finished the edit
    }

    private void AfterCellEdit()
    {
        Changed();
        // IndexOf finds the edited line's row after the re-sort, and the same column is selected
        // again.
        SelectRow(_lines.IndexOf(_editedLine!), _editedColumn);
    }

    // ===== helpers ==========================================================

    private static List<double> Repeat(double value, int n)
    {
        // A count of 0 or less gives an empty list.
        var list = new List<double>();
        for (int i = 0; i < n; i++) list.Add(value);
        return list;
    }

    private void Changed()
    {
        // Sorting comes before Fill so the distance column and row indexes follow coordinate
        // order; listeners are told only after the table matches.
        SortLines();
        Fill();
        LinesChanged?.Invoke(this, EventArgs.Empty);
    }

    private void SortLines() => _lines.Sort(CompareCoordinate);

    /// <summary>
    /// Ascending by coordinate. List.Sort is not stable, so lines with equal coordinates can come
    /// out in either order.
    /// </summary>
    private static int CompareCoordinate(GridLine a, GridLine b) => a.Coordinate.CompareTo(b.Coordinate);

    private void Fill()
    {
        // The finally block clears the flag even if the refill throws, otherwise the cell handlers
        // would stay disabled.
        _filling = true;
        try
        {
            dgvLines.Rows.Clear();
            for (int i = 0; i < _lines.Count; i++)
            {
                GridLine l = _lines[i];
                // Each row shows the gap to the next line; the last row shows nothing.
                string dist = i < _lines.Count - 1 ? Fmt(_lines[i + 1].Coordinate - l.Coordinate) : "";
                int r = dgvLines.Rows.Add(l.Label, Fmt(l.Coordinate), dist);
                if (i == _lines.Count - 1)                       // the last line has no distance — cannot be edited
                {
                    DataGridViewCell cell = dgvLines.Rows[r].Cells[colDistance.Index];
                    cell.ReadOnly = true;
                    cell.Style.BackColor = SystemColors.Control;
                }
            }
        }
        finally { _filling = false; }
        // An empty string means the list is valid; any message replaces the summary and is shown
        // in red.
        string error = GridSystem.Validate(_lines, AxisName);
        if (error.Length > 0)
        {
            lblInfo.Text = "⚠ " + error;
            lblInfo.ForeColor = Color.Firebrick;
        }
        else
        {
            lblInfo.ForeColor = SystemColors.ControlText;
            // For example, lines at 0, 6 and 12 show "3 lines, total 12" in the display unit.
            lblInfo.Text = _lines.Count switch
            {
                0 => "No lines",
                1 => "1 line",
                _ => $"{_lines.Count} lines, total {Fmt(_lines[^1].Coordinate - _lines[0].Coordinate)}",
            };
        }
    }

    /// <summary>Selects a row (and a column) in the list.</summary>
    private void SelectRow(int row, int column = 0)
    {
        // Out-of-range rows are ignored, including -1 from IndexOf.
        if (row < 0 || row >= dgvLines.Rows.Count) return;
        // The column is clamped to the table's columns.
        dgvLines.CurrentCell = dgvLines.Rows[row].Cells[Math.Clamp(column, 0, dgvLines.ColumnCount - 1)];
    }

    /// <summary>Shifts the label upward until it matches no other label in the list.</summary>
    private string UniqueLabel(string label)
    {
        while (HasLabel(label)) label = GridSystem.NextLabel(label);
        return label;
    }

    private bool HasLabel(string label)
    {
        // The comparison ignores case, so "a" clashes with "A".
        foreach (GridLine line in _lines)
            if (string.Equals(line.Label, label, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>The reason the list is currently unusable for a dependent grid, or "" when it is fine.</summary>
    public string ValidationError() => GridSystem.Validate(_lines, AxisName);

    private void Warn(string message, Control focus)
    {
        // The message box is modal and owned by the containing form; focus then moves to the field
        // that failed.
        MessageBox.Show(FindForm(), message, "Grid lines", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        focus.Focus();
    }
}
