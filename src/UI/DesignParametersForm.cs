/*
 * Copies every model member into a Row working copy, shows the rows for the chosen scope (all or
 * selected members) in the grid, and keeps the copies in step as cells are validated or committed.
 * The bulk controls write one typed value into many rows and then rebuild the grid from the
 * copies. The _filling flag stops the grid handlers from firing while rows are rebuilt. Edit
 * returns the whole list of copies on OK. The members change only when a caller runs ApplyTo,
 * which converts the lengths back to model units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Bulk view of per-member design options. It grids the parameters that matter across
/// a whole structure, edits them in place, and pushes a column to a number of rows in
/// one step. The scope is all members or only the selected ones; <b>Apply to highlighted
/// rows</b> targets the rows highlighted in the grid, <b>Apply to all rows</b> every shown row.
/// </summary>
public partial class DesignParametersForm : Form
{
	/// <summary>Working copy of one member's design options.</summary>
	public sealed class Row
	{
		public Member Member = null!;
		public bool Designed;
		public MemberRole Role;
		public bool DefRel;
		public double Kx;
		public double Ky;
		public double Lx;     // model units
		public double Ly;     // model units
		public double Lb;     // model units
		public double Cb;
		public double Cm;
		/// <summary>Net-area ratio An/Ag (1 = no holes).</summary>
		public double AnAg;
		/// <summary>Shear-lag factor U for the net section (1 = all elements connected).</summary>
		public double U;
		public double Defl;
		public double DeflLive;
		public double LDefZ;  // model units
		public double LDefY;  // model units
		/// <summary>Intermediate connectors of a built-up section (0 = none).</summary>
		public double Connectors;
		/// <summary>Allowed drift under wind and seismic service combinations (height / value, 0 = no check).</summary>
		public double DriftWind;
		public double DriftSeismic;

		// The grid shows lengths in the display unit; the member keeps model units.
		private static double Out(double v) => DisplayUnits.Out(v, UnitKind.Length);
		private static double In(double v) => DisplayUnits.In(v, UnitKind.Length);

		/// <summary>
		/// Lengths are converted to the display unit here, so the Row length fields hold display
		/// values until ApplyTo converts them back.
		/// </summary>
		public static Row From(Member m) => new()
		{
			Member = m,
			Designed = m.Designed,
			Role = m.DesignRole,
			Kx = m.DesignKx,
			Ky = m.DesignKy,
			Lx = Out(m.DesignLx),
			Ly = Out(m.DesignLy),
			Lb = Out(m.DesignLb),
			Cb = m.DesignCb,
			Cm = m.DesignCm,
			AnAg = m.DesignNetRatio,
			U = m.DesignU,
			Defl = m.DeflectionLimit,
			DeflLive = m.LiveDeflectionLimit,
			Connectors = m.DesignConnectors,
			LDefZ = Out(m.DeflectionLengthZ),
			LDefY = Out(m.DeflectionLengthY),
			DefRel = m.DeflectionRelative,
			DriftWind = m.DriftLimitWind,
			DriftSeismic = m.DriftLimitSeismic,
		};

		/// <summary>
		/// Any field without its own arm falls to the default, which returns DeflLive; Set mirrors
		/// this.
		/// </summary>
		public double Get(DesignField f) => f switch
		{
			DesignField.Kx => Kx,
			DesignField.Ky => Ky,
			DesignField.Lx => Lx,
			DesignField.Ly => Ly,
			DesignField.Lb => Lb,
			DesignField.Cb => Cb,
			DesignField.Cm => Cm,
			DesignField.AnAg => AnAg,
			DesignField.U => U,
			DesignField.Defl => Defl,
			DesignField.LDefZ => LDefZ,
			DesignField.LDefY => LDefY,
			DesignField.Connectors => Connectors,
			DesignField.DriftWind => DriftWind,
			DesignField.DriftSeismic => DriftSeismic,
			_ => DeflLive,
		};

		/// <summary>
		/// Only a few fields are adjusted on the way in. AnAg and U are capped at 1 (1.2 becomes
		/// 1). Connectors is rounded with Math.Round's default to-even rule (2.5 becomes 2, 3.5
		/// becomes 4).
		/// </summary>
		public void Set(DesignField f, double v)
		{
			switch (f)
			{
				case DesignField.Kx: Kx = v; break;
				case DesignField.Ky: Ky = v; break;
				case DesignField.Lx: Lx = v; break;
				case DesignField.Ly: Ly = v; break;
				case DesignField.Lb: Lb = v; break;
				case DesignField.Cb: Cb = v; break;
				case DesignField.Cm: Cm = v; break;
				case DesignField.AnAg: AnAg = Math.Min(1, v); break;
				case DesignField.U: U = Math.Min(1, v); break;
				case DesignField.Defl: Defl = v; break;
				case DesignField.LDefZ: LDefZ = v; break;
				case DesignField.LDefY: LDefY = v; break;
				case DesignField.Connectors: Connectors = Math.Round(v); break;
				case DesignField.DriftWind: DriftWind = v; break;
				case DesignField.DriftSeismic: DriftSeismic = v; break;
				default: DeflLive = v; break;
			}
		}

		/// <summary>
		/// A zero or negative AnAg or U is written as 1. Connectors is clamped to 0..1000 and then
		/// truncated, so 1500 is stored as 1000 and -3 as 0.
		/// </summary>
		public void ApplyTo(Member m)
		{
			m.Designed = Designed;
			m.DesignRole = Role;
			m.DesignKx = Kx;
			m.DesignKy = Ky;
			m.DesignLx = In(Lx);
			m.DesignLy = In(Ly);
			m.DesignLb = In(Lb);
			m.DesignCb = Cb;
			m.DesignCm = Cm;
			m.DesignNetRatio = AnAg > 0 ? AnAg : 1;
			m.DesignU = U > 0 ? U : 1;
			m.DeflectionLimit = Defl;
			m.LiveDeflectionLimit = DeflLive;
			m.DeflectionLengthZ = In(LDefZ);
			m.DeflectionLengthY = In(LDefY);
			m.DeflectionRelative = DefRel;
			m.DriftLimitWind = DriftWind;
			m.DriftLimitSeismic = DriftSeismic;
			m.DesignConnectors = (int)Math.Max(0, Math.Min(1000, Connectors));
		}
	}

	/// <summary>
	/// Null only when the parameterless constructor is used; Fill then shows "?" for material and
	/// section.
	/// </summary>
	private readonly DrawingModel? _model;
	/// <summary>
	/// One row per model member, in model order; Edit returns this full list, including rows hidden
	/// by the scope.
	/// </summary>
	private readonly List<Row> _all = [];
	private readonly HashSet<Member> _selected = [];
	/// <summary>
	/// Grid row i always maps to _shown[i]. Fill rebuilds the two together, and every handler
	/// indexes through this list.
	/// </summary>
	private List<Row> _shown = [];
	/// <summary>
	/// True while the grid or the scope radios are being filled, so the change and validation
	/// handlers ignore those events.
	/// </summary>
	private bool _filling;
	/// <summary>
	/// The order of this array sets the bulk combo items from index 2 onward; Apply maps a combo
	/// index back with col - 2.
	/// </summary>
	private NumericColumn[] _num = [];

	public DesignParametersForm()
	{
		InitializeComponent();
		FormHelp.Attach(this, lblHint, false);
	}

	private DesignParametersForm(DrawingModel model, IEnumerable<Member> selected) : this()
	{
		_model = model;
		foreach (var m in model.Members())
		{
			_all.Add(Row.From(m));
		}
		foreach (var m in selected)
		{
			_selected.Add(m);
		}
		// Only the column HEADERS show the unit; the grid cells stay bare numbers.
		var lu = DisplayUnits.Sym(UnitKind.Length);
		colLength.HeaderText = $"L [{lu}]";
		colLx.HeaderText = $"Lx [{lu}]";
		colLy.HeaderText = $"Ly [{lu}]";
		colLb.HeaderText = $"Lb [{lu}]";
		colLDefZ.HeaderText = $"LDefZ [{lu}]";
		colLDefY.HeaderText = $"LDefY [{lu}]";
		// The last argument marks fields where 0 is rejected (Kx, Ky, AnAg, U). The other fields
		// accept 0, which the hint label describes as the default.
		_num =
		[
			new NumericColumn(colKx, DesignField.Kx, 0, true),
			new NumericColumn(colKy, DesignField.Ky, 0, true),
			new NumericColumn(colLx, DesignField.Lx, 0, false),
			new NumericColumn(colLy, DesignField.Ly, 0, false),
			new NumericColumn(colLb, DesignField.Lb, 0, false),
			new NumericColumn(colCb, DesignField.Cb, 0, false),
			new NumericColumn(colCm, DesignField.Cm, 0, false),
			new NumericColumn(colAnAg, DesignField.AnAg, 0, true),
			new NumericColumn(colU, DesignField.U, 0, true),
			new NumericColumn(colDefl, DesignField.Defl, 0, false),
			new NumericColumn(colDeflLive, DesignField.DeflLive, 0, false),
			new NumericColumn(colLDefZ, DesignField.LDefZ, 0, false),
			new NumericColumn(colLDefY, DesignField.LDefY, 0, false),
			new NumericColumn(colDriftWind, DesignField.DriftWind, 0, false),
			new NumericColumn(colDriftSeismic, DesignField.DriftSeismic, 0, false),
			new NumericColumn(colConn, DesignField.Connectors, 0, false),
		];
		// Combo layout: 0 is Design, 1 is Role, then one item per numeric column, then Relative Δ
		// last. Apply depends on these positions. Index 2 preselects the first numeric column, Kx.
		cboBulkColumn.Items.Add("Design (1 = yes, 0 = no)");
		cboBulkColumn.Items.Add("Role (Auto / Beam / Column / Brace)");
		foreach (var n in _num)
		{
			cboBulkColumn.Items.Add(n.Column.HeaderText);
		}
		cboBulkColumn.Items.Add("Relative Δ (1 = yes, 0 = no)");
		cboBulkColumn.SelectedIndex = 2;
		txtBulkValue.Text = "1";
		// Setting a radio raises Scope_CheckedChanged; the flag suppresses that call so the grid
		// is filled only once, by the Fill below.
		_filling = true;
		if (_selected.Count > 0)
		{
			rbSelected.Checked = true;
		}
		else
		{
			rbAll.Checked = true;
			rbSelected.Enabled = false;
		}
		_filling = false;
		Fill();
	}

	/// <summary>Shows the dialog. Returns the working copy to apply, or null on cancel.</summary>
	public static List<Row>? Edit(IWin32Window owner, DrawingModel model, IEnumerable<Member> selected)
	{
		using var f = new DesignParametersForm(model, selected);
		// Cancel returns null. Since the rows are copies, the members are left untouched on
		// cancel.
		return f.ShowDialog(owner) == DialogResult.OK ? f._all : null;
	}

	/// <summary>
	/// Formats with up to four decimals in the current culture: 1.23456 shows as "1.2346" and 2.0
	/// as "2".
	/// </summary>
	private static string N(double v) => v.ToString("0.####", CultureInfo.CurrentCulture);

	private void Fill()
	{
		_filling = true;
		dgv.Rows.Clear();
		_shown = [];
		foreach (var r in _all)
		{
			if (rbSelected.Checked && !_selected.Contains(r.Member))
			{
				continue;
			}
			_shown.Add(r);
		}
		foreach (var r in _shown)
		{
			var m = r.Member;
			var mat = _model?.MaterialOf(m);
			var sec = _model?.GetSection(m.SectionId);
			var row = dgv.Rows[dgv.Rows.Add()];
			row.Cells[colMember.Index].Value = m.Id;
			row.Cells[colMaterial.Index].Value = mat?.Name ?? "?";
			row.Cells[colSection.Index].Value = sec?.Name ?? "?";
			// The member length is read-only and shown converted; it never passes through a Row.
			row.Cells[colLength.Index].Value = N(DisplayUnits.Out(m.Length, UnitKind.Length));
			row.Cells[colDesign.Index].Value = r.Designed;
			row.Cells[colRole.Index].Value = r.Role.ToString();
			foreach (var n in _num)
			{
				row.Cells[n.Column.Index].Value = N(r.Get(n.Field));
			}
			row.Cells[colDefRel.Index].Value = r.DefRel;
		}
		_filling = false;
	}

	private void Scope_CheckedChanged(object? sender, EventArgs e)
	{
		// Switching scope raises CheckedChanged on both radios. The unchecked one is skipped so
		// the grid is rebuilt once. EndEdit commits a pending cell edit before the grid rows are
		// cleared.
		if (_filling || sender is RadioButton rb && !rb.Checked)
		{
			return;
		}
		dgv.EndEdit();
		Fill();
	}

	/// <summary>Commits a check-box or combo change at once (no click on elsewhere needed).</summary>
	private void Dgv_CurrentCellDirtyStateChanged(object? sender, EventArgs e)
	{
		// Check-box and combo cells commit at once, so CellValueChanged updates the row without
		// the user leaving the cell.
		if (dgv.IsCurrentCellDirty && dgv.CurrentCell is DataGridViewCheckBoxCell or DataGridViewComboBoxCell)
		{
			dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
		}
	}

	/// <summary>Keeps the working copy in step as cells are committed.</summary>
	private void Dgv_CellValueChanged(object? sender, DataGridViewCellEventArgs e)
	{
		// Only the Design, Relative Δ and Role columns are handled here; numeric cells are copied
		// in Dgv_CellValidating.
		if (_filling || e.RowIndex < 0 || e.RowIndex >= _shown.Count)
		{
			return;
		}
		var r = _shown[e.RowIndex];
		var v = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
		if (e.ColumnIndex == colDesign.Index)
		{
			r.Designed = v is true;
		}
		else if (e.ColumnIndex == colDefRel.Index)
		{
			r.DefRel = v is true;
		}
		else if (e.ColumnIndex == colRole.Index && Enum.TryParse(Convert.ToString(v), out MemberRole role))
		{
			r.Role = role;
		}
	}

	/// <summary>
	/// Stops the grid from throwing on values it cannot format or parse, such as a role string
	/// missing from the combo items.
	/// </summary>
	private void Dgv_DataError(object? sender, DataGridViewDataErrorEventArgs e) => e.ThrowException = false;

	/// <summary>Validates a typed cell against its column's domain.</summary>
	private void Dgv_CellValidating(object? sender, DataGridViewCellValidatingEventArgs e)
	{
		if (_filling || e.RowIndex < 0 || e.RowIndex >= _shown.Count)
		{
			return;
		}
		var r = _shown[e.RowIndex];
		// Any earlier error on the row is cleared before the new value is checked, so only the
		// latest failure is shown.
		dgv.Rows[e.RowIndex].ErrorText = "";
		var col = dgv.Columns[e.ColumnIndex];
		var s = Convert.ToString(e.FormattedValue) ?? "";
		if (col == colDesign)
		{
			r.Designed = e.FormattedValue is true;
			return;
		}
		if (col == colDefRel)
		{
			r.DefRel = e.FormattedValue is true;
			return;
		}
		if (col == colRole)
		{
			if (Enum.TryParse(s, out MemberRole role))
			{
				r.Role = role;
			}
			return;
		}
		foreach (var n in _num)
		{
			if (col != n.Column)
			{
				continue;
			}
			// Setting Cancel keeps focus in the cell. For example, "0" in Kx is rejected, while
			// "0" in Lx passes. Values that pass are stored through Set, so its caps apply here
			// too.
			if (!GridSystem.TryParseNumber(s, out var v) || v < n.Min || n.Positive && v <= 0)
			{
				dgv.Rows[e.RowIndex].ErrorText = col.HeaderText + " must be a number " + (n.Positive ? "greater than 0" : "≥ 0 (0 = default)") + ".";
				e.Cancel = true;
				return;
			}
			r.Set(n.Field, v);
			return;
		}
	}

	/// <summary>Applies the bulk column to a set of rows.</summary>
	private void Apply(IEnumerable<int> rows)
	{
		// Commits any open cell edit first, so the bulk value is not overwritten by a later
		// commit.
		dgv.EndEdit();
		var col = cboBulkColumn.SelectedIndex;
		var raw = txtBulkValue.Text.Trim();
		foreach (var i in rows)
		{
			if (i < 0 || i >= _shown.Count)
			{
				continue;
			}
			var r = _shown[i];
			// Anything other than "0", "no" or "false" (case-insensitive) counts as yes; for
			// example "1", "yes" and "2" all set the flag.
			var yes = raw != "0" && !_no(raw);
			if (col == 0)
			{
				r.Designed = yes;
			}
			else if (col == 1 + _num.Length + 1)
			{
				r.DefRel = yes;
			}
			else if (col == 1)
			{
				// Unlike the grid, this parse ignores case. The raw text is the same for every
				// row, so a bad value stops at the first valid row, before any row has changed.
				if (!Enum.TryParse(raw, true, out MemberRole role))
				{
					MessageBox.Show(this, "Type Auto, Beam, Column or Brace.", Text);
					return;
				}
				r.Role = role;
			}
			else
			{
				// Combo index 2 maps to _num[0] (Kx), and index 17 maps to _num[15] (Connectors).
				var n = _num[col - 2];
				if (!GridSystem.TryParseNumber(raw, out var v) || v < n.Min || n.Positive && v <= 0)
				{
					MessageBox.Show(this, n.Column.HeaderText + " must be a number " + (n.Positive ? "greater than 0" : "≥ 0") + ".", Text);
					return;
				}
				r.Set(n.Field, v);
			}
		}
		// The current row index is kept across the rebuild. The caret is restored to the first
		// cell of that row if the row still exists; with no current cell it defaults to row 0.
		var cur = dgv.CurrentCell?.RowIndex ?? 0;
		Fill();
		if (cur < dgv.Rows.Count)
		{
			dgv.CurrentCell = dgv.Rows[cur].Cells[0];
		}

		static bool _no(string s) => s.Equals("no", StringComparison.OrdinalIgnoreCase)
			|| s.Equals("false", StringComparison.OrdinalIgnoreCase);
	}

	private void BtnApplySelected_Click(object? sender, EventArgs e)
	{
		var rows = new List<int>();
		// Several highlighted cells in one row give that row only once. Row order follows the
		// grid's SelectedCells enumeration.
		foreach (DataGridViewCell c in dgv.SelectedCells)
		{
			if (!rows.Contains(c.RowIndex))
			{
				rows.Add(c.RowIndex);
			}
		}
		if (rows.Count == 0)
		{
			MessageBox.Show(this, "Highlight one or more rows first (click and drag over the table).", Text);
			return;
		}
		Apply(rows);
	}

	private void BtnApplyAll_Click(object? sender, EventArgs e)
	{
		var rows = new List<int>();
		for (var i = 0; i < _shown.Count; i++)
		{
			rows.Add(i);
		}
		Apply(rows);
	}

	private void BtnOk_Click(object? sender, EventArgs e)
	{
		// Validate runs the focused cell's CellValidating. If that cell holds an invalid value,
		// the dialog stays open.
		if (!Validate())
		{
			return;
		}
		dgv.EndEdit();
		DialogResult = DialogResult.OK;
		Close();
	}
}
