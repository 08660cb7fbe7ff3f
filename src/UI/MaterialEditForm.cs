/*
 * Edits one material of the Materials dialog on a clone, which Edit returns on OK. A new material
 * also gets the behaviour (isotropic or orthotropic) and the type; changing the type converts the
 * clone and loads the first preset grade of that type. Picking a grade loads the preset values.
 * The value rows are rebuilt from the clone whenever the type or the grade changes: the elastic
 * values in the display units, the orthotropic constants of a composite (0 = automatic), and the
 * material's design values, whose stresses are in MPa (ksi with US units). OK reads every row,
 * refusing a field that is not a number, and then runs the material's own elastic check.
 */
using System.Globalization;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>The dialog of one material: name, grade and values (and, for a new one, its type).</summary>
public sealed class MaterialEditForm : Form
{
	private const double KsiInMPa = 6.894757;

	/// <summary>One value row: its box and how the read value is written into the material.</summary>
	private sealed class Field
	{
		public Control Box = null!;
		public UnitKind Kind;
		public bool Ksi;
		public Action<Material, double>? SetNumber;
		public Action<Material, bool>? SetFlag;
	}

	private Material _m;
	private readonly bool _isNew;
	private readonly bool _us;
	private bool _loading;
	/// <summary>True while the name box holds the name made from the grade, so a new grade renames it.</summary>
	private bool _autoName;
	private readonly List<Field> _fields = [];

	private readonly RadioButton _iso = new() { Text = "Isotropic", AutoSize = true };
	private readonly RadioButton _ortho = new() { Text = "Orthotropic", AutoSize = true };
	private readonly ComboBox _type = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
	private readonly ComboBox _grade = new() { DropDownStyle = ComboBoxStyle.DropDown, Width = 330 };
	private readonly TextBox _name = new() { Width = 330 };
	private readonly TableLayoutPanel _values = new() { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top };
	private readonly Button _ok = new() { Text = "OK", Size = new Size(80, 27) };
	private readonly Button _cancel = new() { Text = "Cancel", Size = new Size(80, 27), DialogResult = DialogResult.Cancel };

	private MaterialEditForm(Material m, bool isNew)
	{
		_m = m;
		_isNew = isNew;
		// US stresses go with a US length unit, as in the Materials dialog.
		var lu = DisplayUnits.Shown.Length;
		_us = lu == LengthUnit.inch || lu == LengthUnit.ft;
		_autoName = isNew;
		BuildLayout();
		_loading = true;
		_ortho.Checked = m.IsOrthotropic;
		_iso.Checked = !m.IsOrthotropic;
		FillTypes();
		_name.Text = m.Name;
		_loading = false;
		FillGrades();
		FillValues();
	}

	/// <summary>
	/// Shows the dialog on a copy of the material. Returns the edited copy on OK, or null when
	/// cancelled.
	/// </summary>
	public static Material? Edit(IWin32Window? owner, Material m, bool isNew)
	{
		using var form = new MaterialEditForm(m.Clone(), isNew);
		return form.ShowDialog(owner) == DialogResult.OK ? form._m : null;
	}

	// ---- the rows ----

	private void FillTypes()
	{
		_type.Items.Clear();
		foreach (var t in Material.TypesOf(_ortho.Checked))
			_type.Items.Add(t);
		_type.SelectedItem = _m.Type;
		if (_type.SelectedIndex < 0 && _type.Items.Count > 0) _type.SelectedIndex = 0;
	}

	private void FillGrades()
	{
		_loading = true;
		_grade.Items.Clear();
		foreach (var p in MaterialPreset.All)
			if (p.Type == _m.Type) _grade.Items.Add(p.Name);
		_grade.Text = _m.Grade;
		_loading = false;
	}

	private void FillValues()
	{
		_values.SuspendLayout();
		_values.Controls.Clear();
		_fields.Clear();
		string stress = DisplayUnits.Sym(UnitKind.Stress);
		Number("E (" + stress + ")", _m.E, UnitKind.Stress, false, (m, v) => m.E = v);
		Number("ν (Poisson's ratio)", _m.Nu, UnitKind.None, false, (m, v) => m.Nu = v);
		Number("γ (" + DisplayUnits.Sym(UnitKind.UnitWeight) + ")", _m.UnitWeight, UnitKind.UnitWeight, false, (m, v) => m.UnitWeight = v);
		Number("α (1/°C)", _m.Alpha, UnitKind.None, false, (m, v) => m.Alpha = v);
		if (_m is CompositeMaterial c)
		{
			Heading("Orthotropic constants (0 = automatic)");
			Number("E2 (" + stress + ")", c.E2, UnitKind.Stress, false, (m, v) => ((CompositeMaterial)m).E2 = v);
			Number("E3 (" + stress + ")", c.E3, UnitKind.Stress, false, (m, v) => ((CompositeMaterial)m).E3 = v);
			Number("G12 (" + stress + ")", c.G12, UnitKind.Stress, false, (m, v) => ((CompositeMaterial)m).G12 = v);
			Number("G13 (" + stress + ")", c.G13, UnitKind.Stress, false, (m, v) => ((CompositeMaterial)m).G13 = v);
			Number("G23 (" + stress + ")", c.G23, UnitKind.Stress, false, (m, v) => ((CompositeMaterial)m).G23 = v);
			Number("ν13", c.Nu13, UnitKind.None, false, (m, v) => ((CompositeMaterial)m).Nu13 = v);
			Number("ν23", c.Nu23, UnitKind.None, false, (m, v) => ((CompositeMaterial)m).Nu23 = v);
		}
		else if (_m.IsOrthotropic)
		{
			// Timber derives its other constants from E every time.
			var k = _m.Constants();
			Heading($"Across the grain (from E): E2 = {DialogText.Num(k.E2, UnitKind.Stress)}, G12 = {DialogText.Num(k.G12, UnitKind.Stress)} {stress}");
		}
		var design = _m.DesignValues();
		if (design.Count > 0) Heading("Design values");
		for (int i = 0; i < design.Count; i++)
		{
			int index = i;
			var (label, value, isStress) = design[i];
			if (value is bool b)
				Flag(label, b, (m, v) => SetDesignValue(m, index, v));
			else
				Number(isStress ? label + (_us ? " (ksi)" : " (MPa)") : label, Convert.ToDouble(value, CultureInfo.InvariantCulture),
					UnitKind.None, isStress && _us, (m, v) => SetDesignValue(m, index, v));
		}
		_values.ResumeLayout(true);
	}

	private void Heading(string text)
	{
		var l = new Label { Text = text, AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(3, 10, 3, 3) };
		_values.Controls.Add(l);
		_values.SetColumnSpan(l, 2);
	}

	private void Number(string label, double value, UnitKind kind, bool ksi, Action<Material, double> set)
	{
		var box = new TextBox { Width = 140, Text = ksi ? DialogText.Num(value / KsiInMPa) : DialogText.Num(value, kind) };
		_values.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
		_values.Controls.Add(box);
		_fields.Add(new Field { Box = box, Kind = kind, Ksi = ksi, SetNumber = set });
	}

	private void Flag(string label, bool value, Action<Material, bool> set)
	{
		var box = new CheckBox { Text = label, Checked = value, AutoSize = true };
		_values.Controls.Add(box);
		_values.SetColumnSpan(box, 2);
		_fields.Add(new Field { Box = box, SetFlag = set });
	}

	/// <summary>
	/// Writes the design value at the given place of <see cref="Material.DesignValues"/> back into
	/// its property.
	/// </summary>
	private static void SetDesignValue(Material m, int index, object v)
	{
		double d = v is double x ? x : 0;
		switch (m)
		{
			case SteelMaterial s:
				if (index == 0) s.Fy = d; else s.Fu = d;
				break;
			case ConcreteMaterial c:
				switch (index) { case 0: c.Fc28 = d; break; case 1: c.FyRebar = d; break; case 2: c.Lambda = d; break; default: c.BetaDns = d; break; }
				break;
			case AluminumMaterial a:
				switch (index)
				{
					case 0: a.Ftu = d; break;
					case 1: a.Fty = d; break;
					case 2: a.Fcy = d; break;
					case 3: a.Fsu = d; break;
					case 4: a.ArtificiallyAged = v is true; break;
					case 5: a.FtuW = d; break;
					case 6: a.FtyW = d; break;
					case 7: a.FcyW = d; break;
					default: a.FsuW = d; break;
				}
				break;
			case TimberMaterial t:
				switch (index)
				{
					case 0: t.Fb = d; break;
					case 1: t.Ft = d; break;
					case 2: t.Fv = d; break;
					case 3: t.Fc = d; break;
					case 4: t.Emin = d; break;
					case 5: t.Glulam = v is true; break;
					case 6: t.CF = d; break;
					case 7: t.CM = d; break;
					case 8: t.Ct = d; break;
					case 9: t.Cr = d; break;
					default: t.Ci = d; break;
				}
				break;
			case CompositeMaterial k:
				switch (index)
				{
					case 0: k.Xt = d; break;
					case 1: k.Xc = d; break;
					case 2: k.Yt = d; break;
					case 3: k.Yc = d; break;
					case 4: k.S12 = d; break;
					default: k.S13 = d; break;
				}
				break;
		}
	}

	// ---- the events ----

	private void Behaviour_CheckedChanged(object? sender, EventArgs e)
	{
		if (_loading || sender is RadioButton { Checked: false }) return;
		FillTypes();
	}

	private void Type_SelectedIndexChanged(object? sender, EventArgs e)
	{
		if (_loading || _type.SelectedItem is not MaterialType t || t == _m.Type) return;
		_m = _m.ConvertTo(t);
		// A new type starts from its first preset grade, as a new steel does.
		foreach (var p in MaterialPreset.All)
		{
			if (p.Type != t) continue;
			_m.Grade = p.Name;
			break;
		}
		if (_autoName && _m.Grade.Length > 0) SetName(_m.Grade);
		FillGrades();
		FillValues();
	}

	private void Grade_SelectedIndexChanged(object? sender, EventArgs e)
	{
		if (!_loading && _grade.SelectedItem is string g) ApplyGrade(g);
	}

	private void Grade_Leave(object? sender, EventArgs e)
	{
		if (!_loading) ApplyGrade(_grade.Text.Trim());
	}

	/// <summary>Sets the grade; a preset grade loads all its values into the rows.</summary>
	private void ApplyGrade(string grade)
	{
		if (grade == _m.Grade) return;
		_m.Grade = grade;
		if (_autoName && grade.Length > 0) SetName(grade);
		FillValues();
	}

	private void SetName(string name)
	{
		_loading = true;
		_name.Text = name;
		_loading = false;
	}

	private void Name_TextChanged(object? sender, EventArgs e)
	{
		if (!_loading) _autoName = false;
	}

	private void Ok_Click(object? sender, EventArgs e)
	{
		string name = _name.Text.Trim();
		if (name.Length == 0)
		{
			MessageBox.Show(this, "Type a name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			_name.Focus();
			return;
		}
		// Read into a copy, so a refused field leaves the shown material as it was.
		var m = _m.Clone();
		foreach (var f in _fields)
		{
			if (f.Box is CheckBox cb)
			{
				f.SetFlag!(m, cb.Checked);
				continue;
			}
			if (!DialogText.Read(this, (TextBox)f.Box, f.Kind, out var v)) return;
			f.SetNumber!(m, f.Ksi ? v * KsiInMPa : v);
		}
		m.Name = name;
		if (_grade.Text.Trim() != m.Grade) m.SetGradeText(_grade.Text.Trim());
		var reason = m.ElasticProblem();
		if (reason != null)
		{
			MessageBox.Show(this, reason, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}
		_m = m;
		DialogResult = DialogResult.OK;
	}

	// ---- the text of the Materials dialog ----

	/// <summary>
	/// The properties of a material as lines of label and value, for a fixed-width font: the elastic
	/// values in the display units and the design values (stresses in ksi when <paramref name="us"/>).
	/// </summary>
	public static string PropertiesText(Material m, bool us)
	{
		var sb = new System.Text.StringBuilder();
		void Line(string label, string value) => sb.Append(label.Length < 22 ? label.PadRight(22) : label + " ").Append(value).Append('\n');
		Line("Name", m.Name);
		Line("Type", m.Type + (m.IsOrthotropic ? " (orthotropic)" : " (isotropic)"));
		if (m.Grade.Length > 0) Line("Grade", m.Grade);
		Line("E", DisplayUnits.Text(m.E, UnitKind.Stress, "0.#"));
		Line("ν", m.Nu.ToString("0.###", CultureInfo.CurrentCulture));
		Line("G", DisplayUnits.Text(m.G, UnitKind.Stress, "0.#"));
		Line("γ", DisplayUnits.Text(m.UnitWeight, UnitKind.UnitWeight));
		Line("α", m.Alpha.ToString("0.###E+0", CultureInfo.CurrentCulture) + " 1/°C");
		if (m.IsOrthotropic)
		{
			var c = m.Constants();
			Line("E2 / E3", DisplayUnits.Text(c.E2, UnitKind.Stress, "0.#") + " / " + DisplayUnits.Text(c.E3, UnitKind.Stress, "0.#"));
			Line("G12 / G13 / G23", DisplayUnits.Text(c.G12, UnitKind.Stress, "0.#") + " / " + DisplayUnits.Text(c.G13, UnitKind.Stress, "0.#")
				+ " / " + DisplayUnits.Text(c.G23, UnitKind.Stress, "0.#"));
			Line("ν13 / ν23", c.Nu13.ToString("0.###", CultureInfo.CurrentCulture) + " / " + c.Nu23.ToString("0.###", CultureInfo.CurrentCulture));
		}
		foreach (var (label, value, isStress) in m.DesignValues())
		{
			string text = value switch
			{
				bool b => b ? "yes" : "no",
				double d when isStress => (us ? d / KsiInMPa : d).ToString("0.##", CultureInfo.CurrentCulture) + (us ? " ksi" : " MPa"),
				double d => d.ToString("0.###", CultureInfo.CurrentCulture),
				_ => Convert.ToString(value, CultureInfo.CurrentCulture) ?? "",
			};
			Line(label, text);
		}
		return sb.ToString().TrimEnd('\n');
	}

	// ---- the layout ----

	private void BuildLayout()
	{
		var top = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(8, 8, 8, 0) };
		var behaviour = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
		behaviour.Controls.Add(_iso);
		behaviour.Controls.Add(_ortho);
		behaviour.Controls.Add(_type);
		top.Controls.Add(new Label { Text = "Type", AutoSize = true, Anchor = AnchorStyles.Left });
		top.Controls.Add(behaviour);
		top.Controls.Add(new Label { Text = "Grade", AutoSize = true, Anchor = AnchorStyles.Left });
		top.Controls.Add(_grade);
		top.Controls.Add(new Label { Text = "Name", AutoSize = true, Anchor = AnchorStyles.Left });
		top.Controls.Add(_name);
		// The type stays for an edited material; only a new one chooses it.
		_iso.Enabled = _ortho.Enabled = _type.Enabled = _isNew;

		_values.Padding = new Padding(8, 0, 8, 0);
		_values.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260));
		_values.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		// The rows keep their own height; the panel around them scrolls when they are many.
		var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
		scroll.Controls.Add(_values);

		var bottom = new Panel { Dock = DockStyle.Bottom, Height = 44 };
		var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(0, 6, 8, 0) };
		buttons.Controls.Add(_cancel);
		buttons.Controls.Add(_ok);
		var hint = new Label
		{
			Text = "A preset grade fills in all the values. Stresses of the design values in " + (_us ? "ksi." : "MPa."),
			ForeColor = Color.DimGray, Dock = DockStyle.Fill, Padding = new Padding(8, 6, 0, 0),
		};
		bottom.Controls.Add(hint);
		bottom.Controls.Add(buttons);

		_iso.CheckedChanged += Behaviour_CheckedChanged;
		_ortho.CheckedChanged += Behaviour_CheckedChanged;
		_type.SelectedIndexChanged += Type_SelectedIndexChanged;
		_grade.SelectedIndexChanged += Grade_SelectedIndexChanged;
		_grade.Leave += Grade_Leave;
		_name.TextChanged += Name_TextChanged;
		_ok.Click += Ok_Click;

		AutoScaleDimensions = new SizeF(7f, 15f);
		AutoScaleMode = AutoScaleMode.Font;
		AcceptButton = _ok;
		CancelButton = _cancel;
		ClientSize = new Size(496, 560);
		MinimumSize = new Size(480, 400);
		MaximizeBox = MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = _isNew ? "New Material" : "Material";
		Controls.Add(scroll);
		Controls.Add(top);
		Controls.Add(bottom);
	}
}
