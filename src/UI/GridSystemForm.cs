/*
 * Keeps one GridSystem, _grid, that is refilled from the three axis editors and the dimensions
 * checkbox whenever any of them changes, and is handed to the preview so each repaint shows the
 * current edits. Edit builds the dialog from the caller's grid and model, shows it modally, and
 * returns _grid.Clone() only when the dialog closes with OK. OK checks X, then Y, then Z, and
 * stops at the first axis that fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

// Editor for the three grid-line systems (X, Y, Z): a tab for each axis with its own table, a
// preview drawn to the industry standard conventions (X to the right, Y up, Z as storey levels)
// over the existing drawing, the distances between consecutive lines, and a "remove all" with confirmation.
public partial class GridSystemForm : Form {
	/// <summary>
	/// preview.Grid holds this same instance, so Rebuild refills it in place and then only needs to
	/// invalidate the preview.
	/// </summary>
	private readonly GridSystem _grid = new GridSystem();

	public GridSystemForm() {
		InitializeComponent();
		FormHelp.Attach(this, lblHint, false);
		// The Z tab is built here, next to the two designer tabs.
		tabZ = new TabPage { Text = "Z levels (stories)", Padding = tabX.Padding, UseVisualStyleBackColor = true };
		zEditor = new GridAxisEditor { AxisName = "Z", Dock = DockStyle.Fill };
		zEditor.LinesChanged += Editor_LinesChanged;
		tabZ.Controls.Add(zEditor);
		tabAxes.Controls.Add(tabZ);
		tabX.Text = "X grid lines";
		tabY.Text = "Y grid lines";
		xEditor.SetDefaults(4, 6, "6 6 6", "A");
		yEditor.SetDefaults(3, 5, "5 5", "1");
		zEditor.SetDefaults(4, 3.5, "4 3.5 3.5", "Story 0");
		preview.Grid = _grid;
	}

	private GridSystemForm(GridSystem current, DrawingModel model) : this() {
		xEditor.Lines = current.X;
		yEditor.Lines = current.Y;
		zEditor.Lines = current.Z;
		chkDimensions.Checked = current.ShowDimensions;
		preview.Model = model;
		// Rebuild is called explicitly here so _grid and the preview match the loaded editors
		// before the dialog is shown.
		Rebuild();
		if (current.X.Count == 0 && current.Y.Count > 0)
			tabAxes.SelectedTab = tabY;  // plane frame: start on the axis that is in use
	}

	// The new grid on OK, or null on cancel.
	public static GridSystem Edit(IWin32Window owner, GridSystem current, DrawingModel model) {
		using var dlg = new GridSystemForm(current, model);
		return dlg.ShowDialog(owner) == DialogResult.OK ? dlg._grid.Clone() : null;
	}

	private void Rebuild() {
		// Clear followed by AddRange keeps the list objects that the preview reads, instead of
		// replacing them.
		_grid.X.Clear(); _grid.X.AddRange(xEditor.Lines);
		_grid.Y.Clear(); _grid.Y.AddRange(yEditor.Lines);
		_grid.Z.Clear(); _grid.Z.AddRange(zEditor.Lines);
		_grid.ShowDimensions = chkDimensions.Checked;
		preview.Invalidate();
	}

	private void Editor_LinesChanged(object sender, EventArgs e) => Rebuild();
	private void ChkDimensions_CheckedChanged(object sender, EventArgs e) => Rebuild();

	private void BtnRemoveAll_Click(object sender, EventArgs e) {
		if (_grid.IsEmpty)
			return;
		if (MessageBox.Show(this, "Remove all grid lines and stories?", "Grid lines",
				MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			return;
		xEditor.Lines = new List<GridLine>();
		yEditor.Lines = new List<GridLine>();
		zEditor.Lines = new List<GridLine>();
		Rebuild();
	}

	// Checks one axis after the row text is committed; false (with a warning) if it is unusable.
	private bool CheckAxis(GridAxisEditor editor, TabPage tab) {
		string problem = editor.ValidationError();
		// An empty string from ValidationError means the axis has no problem.
		if (problem.Length == 0)
			return true;
		// Switches to the failing axis first, so the rows the warning refers to are on screen.
		tabAxes.SelectedTab = tab;
		MessageBox.Show(this, problem, "Grid lines", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		return false;
	}

	private void BtnOk_Click(object sender, EventArgs e) {
		// Refreshes _grid with the last editor contents, because _grid is what Edit returns.
		Rebuild();
		if (!CheckAxis(xEditor, tabX))
			return;
		if (!CheckAxis(yEditor, tabY))
			return;
		if (!CheckAxis(zEditor, tabZ))
			return;
		// Setting OK here makes ShowDialog in Edit return OK; any early return above leaves the
		// dialog open.
		DialogResult = DialogResult.OK;
		Close();
	}
}
