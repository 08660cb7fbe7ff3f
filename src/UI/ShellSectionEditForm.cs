/*
 * Edits a copy of one shell section in a dialog and writes it back onto the original only when OK
 * passes validation. The type radio buttons drive ShowType, which shows the matching panel, fills
 * the material list and loads the copy's values into the boxes while _loading keeps change events
 * quiet. After that, every edit goes through Field_Changed to Store, which reads the boxes back
 * into the copy and then refreshes the error line, the property text and the preview. Standard
 * stud sections are made up front but are added to the model only by Edit after OK, and
 * PropertiesText is static so that it also serves outside the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.UI
{
	// One dialog for every shell section: isotropic plate / laminate / reinforced concrete
	// / timber stud wall. The type is the switch (radio buttons with drawn icons).
	public class ShellSectionEditForm : Form
	{
		/// <summary>
		/// Inch is metres per inch and Ksi is kN/m² per ksi; lengths in metres and moduli in kN/m²
		/// are divided by them for US display.
		/// </summary>
		const double Inch = 0.0254, Ksi = 6894.757, Pcf = 0.15708746;
		const double KipPerInch = 175.1268346456693, Plf = 0.014593902887139106;  // stud wall: Ga (kN/m) and shear (kN/m)

		/// <summary>
		/// The model supplies the materials and sections to choose from; it is changed only in
		/// Edit, after OK.
		/// </summary>
		readonly DrawingModel _model;
		/// <summary>
		/// The working copy that every box writes into; the caller's section is not touched until
		/// Edit copies this back.
		/// </summary>
		readonly ShellSection _s;
		/// <summary>
		/// True when the shown length unit is ft-in or inch; it picks in, kip/in, plf and ksi over
		/// mm, kN/mm, kN/m and MPa.
		/// </summary>
		readonly bool _us;
		/// <summary>
		/// While true, Store and the grid handlers return at once, so programmatic filling of
		/// controls does not write half-loaded values back.
		/// </summary>
		bool _loading;
		readonly bool _isNew;
		/// <summary>
		/// The name the dialog itself gave a new section; NewDefaults renames only while the name
		/// box still holds exactly this text, so a typed name survives type changes.
		/// </summary>
		string _autoName;
		// The standard stud sections made by the dialog: only the chosen one goes into the drawing on OK.
		readonly List<Sections.Section> _pending = new List<Sections.Section>();

		/// <summary>
		/// Kept in step with studSection.Items: index i of the combo is _studs[i], which Store and
		/// ShowType rely on.
		/// </summary>
		readonly List<Sections.Section> _studs = new List<Sections.Section>();   // rectangles that can be the stud
		/// <summary>
		/// Kept in step with materialCombo.Items in the same way, and rebuilt by ShowType for each
		/// type.
		/// </summary>
		readonly List<Materials.Material> _materials = new List<Materials.Material>();  // the materials of the current type (combo items)
		/// <summary>
		/// The four bar layers by index: 0 +z along x, 1 +z along y, 2 −z along x, 3 −z along y,
		/// the order Bar(q), Spacing(q) and As(q) use.
		/// </summary>
		ComboBox[] _bar;
		TextBox[] _sp;
		Label[] _as;
		/// <summary>
		/// What rcCoverTop currently holds: true for the cover to the outer bars (CoverTop), false
		/// for the cover to the bar centre (CoverMm).
		/// </summary>
		bool _coverBars;

		System.ComponentModel.IContainer components = null;
		Panel middlePanel;
		Label errorLabel;
		Panel pnlStud;
		Label hdrStuds;
		Label lblstudSection;
		ComboBox studSection;
		Label lblstudSpacing;
		TextBox studSpacing;
		Label unitstudSpacing;
		Label lblstudEnd;
		ComboBox studEnd;
		CheckBox chkPlates;
		Label hdrSheathing;
		Label lblstudSheathing;
		TextBox studSheathing;
		Label unitstudSheathing;
		Label lblstudFaces;
		ComboBox studFaces;
		Label lblstudGa;
		TextBox studGa;
		Label unitstudGa;
		Label lblstudVs;
		TextBox studVs;
		Label unitstudVs;
		Label lblstudVw;
		TextBox studVw;
		Label unitstudVw;
		Panel pnlLam;
		Label hdrPlies;
		Button btnAddPly;
		Button btnRemovePly;
		Button btnPlyUp;
		Button btnPlyDown;
		Button btnMirror;
		GroupBox grpLamProps;
		Label lamSummary;
		TableLayoutPanel lamTable;
		Label lamShear;
		Label lamHdrUnit;
		Label lamHdrEx;
		Label lamHdrEy;
		Label lamHdrGxy;
		Label lamHdrNu;
		Label lamRowInPlane;
		Label lamInPlaneEx;
		Label lamInPlaneEy;
		Label lamInPlaneGxy;
		Label lamInPlaneNu;
		Label lamRowBending;
		Label lamBendingEx;
		Label lamBendingEy;
		Label lamBendingGxy;
		Label lamBendingNu;
		Panel pnlRc;
		Label hdrRcThickness;
		Label lblrcThickness;
		TextBox rcThickness;
		Label unitrcThickness;
		Label hdrBars;
		CheckBox chkBars;
		Label lblrcCoverTop;
		TextBox rcCoverTop;
		Label unitrcCoverTop;
		Label lblrcCoverBottom;
		TextBox rcCoverBottom;
		Label unitrcCoverBottom;
		Label lblrcOuter;
		ComboBox rcOuter;
		Label hdrBar;
		Label hdrSpacing;
		Label lblLayerTopX;
		ComboBox cboBarTopX;
		TextBox txtSpacingTopX;
		Label lblAsTopX;
		Label lblLayerTopY;
		ComboBox cboBarTopY;
		TextBox txtSpacingTopY;
		Label lblAsTopY;
		Label lblLayerBottomX;
		ComboBox cboBarBottomX;
		TextBox txtSpacingBottomX;
		Label lblAsBottomX;
		Label lblLayerBottomY;
		ComboBox cboBarBottomY;
		TextBox txtSpacingBottomY;
		Label lblAsBottomY;
		Panel pnlIso;
		Label hdrIsoThickness;
		Label lblisoThickness;
		TextBox isoThickness;
		Label unitisoThickness;
		ComboBox behaviourCombo;
		Label behaviourHeader;
		ComboBox materialCombo;
		Label materialHeader;
		FlowLayoutPanel typeFlow;
		RadioButton rbIsotropic;
		RadioButton rbLaminated;
		RadioButton rbReinforcedConcrete;
		RadioButton rbStudWall;
		Label typeHeader;
		TextBox nameBox;
		Label nameHeader;
		Panel rightPanel;
		ShellSectionPreview preview;
		Label propsLabel;
		DataGridView lamGrid;
		Panel bottomPanel;
		Label noteLabel;
		Button okButton;
		Button cancelButton;
		ToolTip tips;

		/// <summary>
		/// Builds the controls only; the model-bound constructor below chains to this one and fills
		/// them.
		/// </summary>
		public ShellSectionEditForm()
		{
			InitializeComponent();
			FormHelp.Attach(this, noteLabel, false);
			foreach (var b in TypeButtons) b.Image = TypeIcon((string)b.Tag);
		}

		/// <summary>
		/// Fills everything with _loading set, so that setting Items, Checked and Text raises no
		/// Store; ShowType at the end then loads the type's fields and calls Store once.
		/// </summary>
		ShellSectionEditForm(DrawingModel model, ShellSection section, bool isNew) : this()
		{
			_model = model;
			_s = section.Clone();
			_isNew = isNew;
			if (isNew) _autoName = section.Name;
			// Works out the US flag here and again in PropertiesText.
			var l = DisplayUnits.Shown.Length;
			_us = l == LengthUnit.ft || l == LengthUnit.inch;
			Text = isNew ? "New shell section" : "Shell section – " + _s.Name;

			preview.Model = model;
			preview.SectionOf = StudOf;
			// SectionOf lets the preview find a standard stud that exists only in _pending.
			preview.Section = _s;

			_loading = true;
			behaviourCombo.Items.AddRange(new object[] { "Shell (In-Plane Forces and Bending)", "Membrane (In-Plane Forces Only)", "Plate (Bending Only)" });
			rcOuter.Items.AddRange(new object[] { "Bars Along x Outside", "Bars Along y Outside" });
			_bar = new[] { cboBarTopX, cboBarTopY, cboBarBottomX, cboBarBottomY };
			_sp = new[] { txtSpacingTopX, txtSpacingTopY, txtSpacingBottomX, txtSpacingBottomY };
			_as = new[] { lblAsTopX, lblAsTopY, lblAsBottomX, lblAsBottomY };
			// The empty first item lets a layer have no bars.
			foreach (var c in _bar) { c.Items.Add(""); c.Items.AddRange(RebarSizes.Names); }
			// A section that can be the stud: a timber rectangle (Sawn Lumber, Glulam, CLT or user type).
			foreach (var q in model.Sections)
			{
				var m = model.GetMaterial(q.MaterialId);
				var n = q.Name ?? "";
				if (q.Shape == SectionShape.Rectangle && m != null && m.Type == MaterialType.Timber
					&& !n.StartsWith("2-") && !n.StartsWith("3-"))
				{
					// The name goes into the combo at the same index as the section goes into
					// _studs.
					_studs.Add(q); studSection.Items.Add(n);
				}
			}
			// Must run after the model's studs are listed: it skips sizes already there and takes
			// their timber.
			AddStandardStuds(model);
			studEnd.Items.AddRange(new object[] { "Single", "Double", "Triple" });
			studFaces.Items.AddRange(new object[] { "One Face", "Both Faces" });
			unitisoThickness.Text = unitrcThickness.Text = DisplayUnits.Sym(UnitKind.Length);
			unitstudSpacing.Text = unitstudSheathing.Text = _us ? "in" : "mm";
			unitstudGa.Text = _us ? "kip/in" : "kN/mm";
			unitstudVs.Text = unitstudVw.Text = _us ? "plf" : "kN/m";
			BuildGridColumns();
			nameBox.Text = _s.Name;
			// Checking a button here raises TypeRadio_CheckedChanged, which returns because
			// _loading is still true.
			var t = _s.TypeOf(model.GetMaterial(_s.MaterialId));
			foreach (var b in TypeButtons) b.Checked = (string)b.Tag == t.ToString();
			if (!isNew)
			{
				// An existing section keeps its type: only its own button stays enabled.
				foreach (var b in TypeButtons) b.Enabled = b.Checked;
				tips.SetToolTip(typeFlow, "The type of a section cannot be changed. Add a new section for another type.");
				typeHeader.Text = "Type (Fixed)";
			}
			_loading = false;
			ShowType(t);
		}

		/// <summary>
		/// Returns false on Cancel and leaves both section and model as they were. On OK, every
		/// readable and writable property of the dialog's copy is copied onto the caller's object,
		/// the Id is restored afterwards so the section keeps its identity, and the plies get a
		/// list separate from the copy's.
		/// </summary>
		public static bool Edit(IWin32Window owner, DrawingModel model, ShellSection section, bool isNew)
		{
			using (var f = new ShellSectionEditForm(model, section, isNew))
			{
				if (f.ShowDialog(owner) != DialogResult.OK) return false;
				// A standard stud section chosen in the dialog: registered in the model only now, so that
				// cancelling the dialog leaves the model untouched.
				if (f._s.StudWall)
				{
					var stud = f._pending.Find(q => q.Id == f._s.StudSectionId);
					// Added only if no section with that Id is in the model yet, so choosing an
					// existing stud adds nothing.
					if (stud != null && model.GetSection(stud.Id) == null) model.Sections.Add(stud);
				}
				var id = section.Id;
				foreach (var p in typeof(ShellSection).GetProperties())
					if (p.CanRead && p.CanWrite) p.SetValue(section, p.GetValue(f._s));
				section.Plies = f._s.Clone().Plies;  // a list of its own, not the one the dialog's copy holds
				section.Id = id;
				return true;
			}
		}

		/// <summary>
		/// Parses the checked button's Tag, so each Tag must be spelled like a ShellSectionType
		/// member; with no button checked it falls back to Isotropic.
		/// </summary>
		ShellSectionType Type
		{
			get
			{
				foreach (var b in TypeButtons) if (b.Checked) return (ShellSectionType)Enum.Parse(typeof(ShellSectionType), (string)b.Tag);
				return ShellSectionType.Isotropic;
			}
		}

		void TypeRadio_CheckedChanged(object sender, EventArgs e)
		{
			var r = (RadioButton)sender;
			// Unchecking also raises this event; only the newly checked button acts.
			if (_loading || !r.Checked) return;
			ShowType(Type);
		}

		/// <summary>
		/// Switches the visible panel and loads the copy's values for type t. Defaults apply only
		/// to a new section whose stored type differs from t, so reopening the current type keeps
		/// its values. It ends with Store so that the error line, the property text and the preview
		/// match the new type.
		/// </summary>
		void ShowType(ShellSectionType t)
		{
			_loading = true;
			if (_isNew && _s.Type != t) NewDefaults(t);
			_s.Type = t;
			SuspendLayout();
			pnlIso.Visible = t == ShellSectionType.Isotropic;
			pnlRc.Visible = t == ShellSectionType.ReinforcedConcrete;
			pnlLam.Visible = t == ShellSectionType.Laminated;
			pnlStud.Visible = t == ShellSectionType.StudWall;
			materialHeader.Visible = materialCombo.Visible = t != ShellSectionType.Laminated;
			behaviourHeader.Visible = behaviourCombo.Visible = t != ShellSectionType.StudWall;
			materialHeader.Text = t == ShellSectionType.StudWall ? "Sheathing Material"
				: t == ShellSectionType.ReinforcedConcrete ? "Concrete" : "Material";
			lamGrid.Visible = t == ShellSectionType.Laminated;
			propsLabel.Visible = t != ShellSectionType.Laminated;

			_materials.Clear();
			materialCombo.Items.Clear();
			foreach (var m in _model.Materials)
				if (t != ShellSectionType.ReinforcedConcrete || m.Type == MaterialType.Concrete)
				{ _materials.Add(m); materialCombo.Items.Add(m.ToString()); }
			// When the stored material is not offered for this type, a stud wall takes the first
			// timber material and any other type takes the first listed one; with no materials at
			// all the id is left as it is and the combo shows no selection.
			if (!_materials.Exists(m => m.Id == _s.MaterialId) && _materials.Count > 0)
				_s.MaterialId = ((t == ShellSectionType.StudWall ? _materials.Find(m => m.Type == MaterialType.Timber) : null) ?? _materials[0]).Id;
			materialCombo.SelectedIndex = _materials.FindIndex(m => m.Id == _s.MaterialId);
			// Relies on the behaviour items being in ShellKind's value order.
			behaviourCombo.SelectedIndex = (int)_s.Kind;

			switch (t)
			{
				case ShellSectionType.Isotropic:
					isoThickness.Text = Num(DisplayUnits.Out(_s.Thickness, UnitKind.Length));
					break;
				case ShellSectionType.ReinforcedConcrete:
					rcThickness.Text = Num(DisplayUnits.Out(_s.Thickness, UnitKind.Length));
					chkBars.Checked = _s.Reinforced;
					_coverBars = _s.Reinforced;
					// Without bars the box shows the cover to the bar centre that CoverFor gives
					// for the chosen concrete.
					rcCoverTop.Text = Num(_coverBars ? _s.CoverTop : _s.CoverFor(_model.GetMaterial(_s.MaterialId)));
					rcCoverBottom.Text = Num(_s.CoverBottom);
					rcOuter.SelectedIndex = _s.OuterX ? 0 : 1;
					for (int q = 0; q < 4; q++) { _bar[q].Text = _s.Bar(q) ?? ""; _sp[q].Text = Num(_s.Spacing(q)); }
					break;
				case ShellSectionType.Laminated:
					// A new laminate starts with a symmetric 0/90/0 stack of three plies, not as an empty panel.
					if ((_s.Plies == null || _s.Plies.Count == 0) && PlyMaterials().Count > 0)
					{
						_s.Plies = new List<Ply>();
						foreach (var a in new double[] { 0, 90, 0 })
							_s.Plies.Add(new Ply { MaterialId = PlyMaterials()[0].Id, Angle = a, Thickness = 0.035 });
					}
					FillGrid();
					break;
				case ShellSectionType.StudWall:
					// A stud wall without a stud takes the first entry, which may be a pending
					// standard stud.
					if (_s.StudSectionId == 0 && _studs.Count > 0) _s.StudSectionId = _studs[0].Id;   // the first stud
					studSection.SelectedIndex = _studs.FindIndex(x => x.Id == _s.StudSectionId);
					studSpacing.Text = Num(Small(_s.StudSpacing));
					// Clamps to 1..3 before turning it into an index: an EndStuds of 0 shows
					// Single and 5 shows Triple.
					studEnd.SelectedIndex = Math.Max(1, Math.Min(3, _s.EndStuds)) - 1;
					studSheathing.Text = Num(Small(_s.SheathingThickness));
					studFaces.SelectedIndex = _s.SheathedFaces < 2 ? 0 : 1;
					// Ga is held in kN/m, so SI shows it divided by 1000 as kN/mm; US divides by
					// KipPerInch.
					studGa.Text = Num(_s.Ga / (_us ? KipPerInch : 1000));   // kip/in (US) / kN/mm (SI)
					studVs.Text = Num(_s.NominalShearSeismic / (_us ? Plf : 1));  // plf (US) / kN/m (SI)
					studVw.Text = Num(_s.NominalShearWind / (_us ? Plf : 1));
					chkPlates.Checked = _s.Plates;
					break;
			}
			ResumeLayout(true);
			_loading = false;
			Store();
		}

		/// <summary>
		/// For a new section only: renames it if the name is still automatic, and sets a thickness
		/// in metres for isotropic and concrete types; the laminate takes its thickness from the
		/// plies and a stud wall from its sheathing.
		/// </summary>
		void NewDefaults(ShellSectionType t)
		{
			var name = t == ShellSectionType.Laminated ? "CLT 105" : t == ShellSectionType.ReinforcedConcrete ? "Slab 200" : t == ShellSectionType.StudWall ? "Stud Wall" : "Plate " + _s.Id;
			if (nameBox.Text.Trim() == _autoName) { nameBox.Text = name; _s.Name = name; _autoName = name; }
			if (t == ShellSectionType.ReinforcedConcrete) _s.Thickness = 0.2;
			if (t == ShellSectionType.Isotropic) _s.Thickness = 0.01;
		}

		void Field_Changed(object sender, EventArgs e) { if (!_loading) Store(); }
		/// <summary>
		/// Validates the values that Store has just read; on failure the dialog stays open and
		/// shows the message.
		/// </summary>
		void OkButton_Click(object sender, EventArgs e)
		{
			Store();
			var problem = Problem();
			if (problem != null) { errorLabel.Text = problem; SystemSounds.Beep.Play(); }
			else DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Reads every visible box into _s. Unparsable, zero or negative entries leave the previous
		/// value in place (Ga, vs and vw accept 0), so a half-typed number does not wipe a setting.
		/// Reinforced is cleared first and set again only by StoreConcrete, so it is false for
		/// every other type.
		/// </summary>
		void Store()
		{
			if (_loading) return;
			double v;
			var t = Type;
			if (nameBox.Text.Trim().Length > 0) _s.Name = nameBox.Text.Trim();
			if (materialCombo.Visible && materialCombo.SelectedIndex >= 0) _s.MaterialId = _materials[materialCombo.SelectedIndex].Id;
			if (behaviourCombo.Visible && behaviourCombo.SelectedIndex >= 0) _s.Kind = (ShellKind)behaviourCombo.SelectedIndex;
			_s.Reinforced = false;
			switch (t)
			{
				case ShellSectionType.Isotropic:
					if (TryNum(isoThickness.Text, out v) && v > 0) _s.Thickness = DisplayUnits.In(v, UnitKind.Length);
					break;
				case ShellSectionType.ReinforcedConcrete:
					StoreConcrete();
					break;
				case ShellSectionType.Laminated:
					double total = 0;
					// Negative ply thicknesses count as zero; with a total of 0 the old thickness
					// stays.
					foreach (var p in _s.Plies) total += Math.Max(0, p.Thickness);
					if (total > 0) _s.Thickness = total;
					ShowLaminateProperties();
					break;
				case ShellSectionType.StudWall:
					if (studSection.SelectedIndex >= 0) _s.StudSectionId = _studs[studSection.SelectedIndex].Id;
					// SmallIn turns mm or in back into metres: 406 mm gives 0.406 m, 16 in gives
					// 0.4064 m.
					if (TryNum(studSpacing.Text, out v) && v > 0) _s.StudSpacing = SmallIn(v);
					_s.EndStuds = studEnd.SelectedIndex + 1;
					if (TryNum(studSheathing.Text, out v) && v > 0) _s.SheathingThickness = SmallIn(v);
					_s.SheathedFaces = studFaces.SelectedIndex + 1;
					if (TryNum(studGa.Text, out v) && v >= 0) _s.Ga = v * (_us ? KipPerInch : 1000);  // the input unit back to kN/m
					if (TryNum(studVs.Text, out v) && v >= 0) _s.NominalShearSeismic = v * (_us ? Plf : 1);
					if (TryNum(studVw.Text, out v) && v >= 0) _s.NominalShearWind = v * (_us ? Plf : 1);
					_s.Plates = chkPlates.Checked;
					// Thickness is faces × sheathing: two faces of 12 mm give 0.024 m;
					// SheathedFaces below 1 still counts as one face.
					_s.Thickness = Math.Max(1, _s.SheathedFaces) * _s.SheathingThickness;
					_s.Kind = ShellKind.Shell;
					break;
			}
			_s.StudWall = t == ShellSectionType.StudWall;
			errorLabel.Text = Problem() ?? "";
			propsLabel.Text = Properties();
			preview.Section = _s;
		}

		/// <summary>
		/// Reads the thickness, the covers, the outer layer and the four bar layers, then refreshes
		/// each layer's area label and the controls that depend on whether bars are given.
		/// </summary>
		void StoreConcrete()
		{
			double v;
			if (TryNum(rcThickness.Text, out v) && v > 0) _s.Thickness = DisplayUnits.In(v, UnitKind.Length);
			_s.Reinforced = chkBars.Checked;
			if (TryNum(rcCoverTop.Text, out v) && v >= 0)
			{
				// Bars given: the cover to the outer bars; no bars: the cover to the bar centre (d = h − cover).
				if (_coverBars) _s.CoverTop = v; else if (v > 0) _s.CoverMm = v;
			}
			if (TryNum(rcCoverBottom.Text, out v) && v >= 0) _s.CoverBottom = v;
			_s.OuterX = rcOuter.SelectedIndex != 1;
			for (int q = 0; q < 4; q++) 
			{
				var bar = _bar[q].Text.Trim();
				// A blank or invalid spacing is stored as 0.
				var spacing = TryNum(_sp[q].Text, out v) && v > 0 ? v : 0;
				switch (q) { case 0: _s.BarTopX=bar; _s.SpacingTopX=spacing; break; case 1: _s.BarTopY=bar; _s.SpacingTopY=spacing; break; case 2: _s.BarBottomX=bar; _s.SpacingBottomX=spacing; break; case 3: _s.BarBottomY=bar; _s.SpacingBottomY=spacing; break; }
			}
			var reinforced = _s.Reinforced;
			for (int q = 0; q < 4; q++)
			{
				var c = _bar[q];
				_sp[q].Enabled = c.Enabled = reinforced;
				// Shows blank without bars, "–" for an empty size, "?" for a size RebarSizes gives
				// no area for, otherwise the area per metre, e.g. "565 mm²/m".
				_as[q].Text = !reinforced ? "" : RebarSizes.Area(_s.Bar(q)) <= 0 ? (_s.Bar(q).Length > 0 ? "?" : "–") : $"{_s.As(q):0} mm²/m";
			}
			rcCoverBottom.Enabled = rcOuter.Enabled = reinforced;
			lblrcCoverTop.Text = reinforced ? "Cover, +z Face" : "Cover to Bar Centre";

			// The meaning of the Cover, +z Face box changed: what the cover to the bars is, or the cover to the bar centre.
			if (reinforced != _coverBars)
			{
				_coverBars = reinforced;
				var saved = _loading;
				_loading = true;
				rcCoverTop.Text = Num(reinforced ? _s.CoverTop : _s.CoverFor(_model.GetMaterial(_s.MaterialId)));
				_loading = saved;
			}
		}

		/// <summary>
		/// Returns the first failing check as a message for the user, or null when the section can
		/// be saved; the order of checks decides which message is shown.
		/// </summary>
		string Problem()
		{
			if (string.IsNullOrWhiteSpace(nameBox.Text)) return "Type a name.";
			switch (Type)
			{
				case ShellSectionType.Isotropic:
					if (materialCombo.SelectedIndex < 0) return "Choose the material.";
					return _s.Thickness > 0 ? null : "Type the thickness.";
				case ShellSectionType.ReinforcedConcrete:
					if (_materials.Count == 0) return "There is no concrete material: add one in Properties → Materials first.";
					if (materialCombo.SelectedIndex < 0) return "Choose the concrete.";
					return _s.Thickness > 0 ? null : "Type the thickness.";
				case ShellSectionType.Laminated:
					if (PlyMaterials().Count == 0) return "There is no material: add one in Properties → Materials.";
					if (_s.Plies.Count == 0) return "Add at least one ply.";
					for (int i = 0; i < _s.Plies.Count; i++)
					{
						var ply = _s.Plies[i];
						var mat = _model.GetMaterial(ply.MaterialId);
						if (mat == null) return $"Ply {i + 1}: choose its material.";
						// Written as a negation so that a NaN thickness also fails.
						if (!(ply.Thickness > 0)) return $"Ply {i + 1}: the thickness must be more than 0.";
						var problem = mat.ElasticProblem();
						if (problem != null) return "Material " + mat.Name + ": " + problem;
					}
					return null;
				case ShellSectionType.StudWall:
					// The combo also holds the generated standard studs, so this fires only when
					// none could be made either, that is when the model has no timber material.
					if (_studs.Count == 0) return "There is no timber rectangle in Properties → Sections: add a stud section (e.g. 2X6) first.";
					if (studSection.SelectedIndex < 0) return "Choose the stud section.";
					if (materialCombo.SelectedIndex < 0) return "Choose the sheathing material.";
					return _s.StudSpacing > 0 && _s.SheathingThickness > 0 ? null : "Type the spacing and the sheathing thickness.";
			}
			return null;
		}

		string Properties()
		{
			return PropertiesText(_model, _s, StudOf);
		}
		/// <summary>
		/// Looks in _pending first, so a standard stud not yet in the model still resolves; other
		/// ids go to the model.
		/// </summary>
		Sections.Section StudOf(int id)
		{
			var pending = _pending.Find(x => x.Id == id);
			return pending ?? _model.GetSection(id);
		}

		// Two-by lumber is nominal 2 in; the dressed size is what the section holds. Returns the dressed dimension in
		// inches, or 0 when the nominal is not standard.
		static double Dressed(int nominal)
		{
			switch (nominal)
			{
				case 2: return 1.5;
				case 3: return 2.5;
				case 4: return 3.5;
				case 5: return 4.5;
				case 6: return 5.5;
				case 8: return 7.25;
				case 10: return 9.25;
				case 12: return 11.25;
				case 14: return 13.25;
				case 16: return 15.25;
				default: return 0;
			}
		}

		// Reads "2x4", "2X6 LVL" and similar as nominal dimensions in inches.
		static bool Nominal(string name, out int a, out int b)
		{
			a = b = 0;
			var m = System.Text.RegularExpressions.Regex.Match(name ?? "", @"^\s*(\d{1,2})\s*[xX×]\s*(\d{1,2})\b");
			return m.Success && int.TryParse(m.Groups[1].Value, out a) && int.TryParse(m.Groups[2].Value, out b) && Dressed(a) > 0 && Dressed(b) > 0;
		}

		// The standard stud sections are not in a new drawing: a 2x3, 2x4, 2x6 and 2x8 are offered, in the timber of the
		// existing studs, or else in the most usual timber (sawn lumber). A size already among the studs is not offered again.
		void AddStandardStuds(DrawingModel model)
		{
			Materials.Material common = null;
			foreach (var q in model.Materials)
			{
				if (q.Type != MaterialType.Timber) continue;
				var n = q.Name ?? "";
				var sawn = n.IndexOf("Glulam", StringComparison.OrdinalIgnoreCase) < 0 && n.IndexOf("CLT", StringComparison.OrdinalIgnoreCase) < 0 && n.IndexOf("Lamella", StringComparison.OrdinalIgnoreCase) < 0;
				if (common == null || sawn && !SawnName(common.Name)) common = q;
			}
			foreach (var q in _studs)
			{
				var m = model.GetMaterial(q.MaterialId);
				if (m != null && m.Type == MaterialType.Timber) { common = m; break; }
			}
			if (common == null) return;
			int id = 1;
			// New ids start above the highest id in the model, so the pending studs cannot clash
			// with an existing section.
			foreach (var q in model.Sections) id = Math.Max(id, q.Id + 1);
			// 2x3, 2x4, 2x6 and 2x8.
			foreach (var nominal in new[] { 3, 4, 6, 8 })
			{
				var width = 1.5 * Inch;
				var depth = Dressed(nominal) * Inch;
				// Compares both orientations to within 1 mm: a 38 × 89 mm stud matches the 2x4's
				// 0.0381 × 0.0889 m.
				if (_studs.Exists(s => (Math.Abs(s.Width - width) < 1e-3 && Math.Abs(s.Depth - depth) < 1e-3) || (Math.Abs(s.Width - depth) < 1e-3 && Math.Abs(s.Depth - width) < 1e-3))) continue;
				var name = $"2x{nominal}";
				// A name already used keeps " (standard)" appended, e.g. "2x4 (standard)".
				if (model.Sections.Exists(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))) name += " (standard)";
				var stud = (RectangleSection)Sections.Section.Create(SectionShape.Rectangle);
				stud.Id = id++;
				stud.Name = name;
				stud.MaterialId = common.Id;
				stud.B = width;
				stud.H = depth;
				_pending.Add(stud);
				// Added to _studs and studSection.Items together, keeping the two indices in step.
				_studs.Add(stud);
				// The SI label shows the depth rounded to mm: 2x6 is 5.5 in = 0.1397 m, shown as
				// 140.
				studSection.Items.Add(name + " – standard, " + (_us ? $"1.5 × {Dressed(nominal):0.##} in" : $"38 × {Math.Round(depth * 1000):0} mm"));
			}
		}
		static bool SawnName(string n)
		{
			n = n ?? "";
			return n.IndexOf("Glulam", StringComparison.OrdinalIgnoreCase) < 0 && n.IndexOf("CLT", StringComparison.OrdinalIgnoreCase) < 0 && n.IndexOf("Lamella", StringComparison.OrdinalIgnoreCase) < 0;
		}

		// The section and the equivalent plate it gives, for Object Info, in the current length unit.
		public static string PropertiesText(DrawingModel model, ShellSection s, Func<int, Sections.Section> sectionOf = null)
		{
			var l = DisplayUnits.Shown.Length;
			var us = l == LengthUnit.ft || l == LengthUnit.inch;
			// Lengths in metres become mm (×1000) or in (÷Inch); moduli in kN/m² become MPa
			// (÷1000) or ksi (÷Ksi).
			Func<double, string> len = (v) => Num(us ? v / Inch : v * 1000) + (us ? " in" : " mm");
			Func<double, string> mod = (v) => Num(us ? v / Ksi : v / 1000) + (us ? " ksi" : " MPa");
			var mat = model.GetMaterial(s.MaterialId);
			var r = new List<string>();
			Action<string, string> row = (k, v) => r.Add(k.PadRight(20) + v);
			row("Name", s.Name);
			row("Thickness t", DisplayUnits.Text(s.Thickness, UnitKind.Length, "0.###"));
			switch (s.TypeOf(mat))
			{
				case ShellSectionType.Isotropic:
				case ShellSectionType.ReinforcedConcrete:
					if (mat == null) break;
					double t = s.Thickness;
					row(s.TypeOf(mat) == ShellSectionType.ReinforcedConcrete ? "Concrete" : "Material", mat.Name);
					row("E, ν", mod(mat.E) + ", " + mat.Nu.ToString("0.###", CultureInfo.InvariantCulture));
					row("Weight per area", DisplayUnits.Text(mat.UnitWeight * t, UnitKind.Stress, "0.###"));
					// D = E·t³ / (12·(1 − ν²)); for E = 30 000 000 kN/m², t = 0.2 m and ν = 0.2
					// this gives 240 000 / 11.52 ≈ 20 833 per unit width.
					row("Bending D", DisplayUnits.Text(mat.E * t * t * t / (12 * (1 - mat.Nu * mat.Nu)), UnitKind.Moment, "0.###") + " /width");
					if (s.TypeOf(mat) == ShellSectionType.ReinforcedConcrete)
					{
						if (!s.Reinforced) row("Bars", $"not given (d = h − {s.CoverFor(mat):0.#} mm)");
						else
						{
							string[] face = { "+z x", "+z y", "−z x", "−z y" };
							for (int q = 0; q < 4; q++)
								row("Bars " + face[q], RebarSizes.Area(s.Bar(q)) > 0 && s.Spacing(q) > 0 ? $"{s.Bar(q)} @ {s.Spacing(q):0}, d = {s.EffectiveDepth(q):0} mm" : "none");
							double tmm = s.Thickness * 1000;
							// As is mm² per metre, so dividing by a 1000 mm strip times the
							// thickness in mm gives the ratio: 565 + 565 mm²/m in a 200 mm slab
							// gives 1130 / 200 000 = 0.00565.
							row("ρx, ρy", ((s.As(0) + s.As(2)) / (1000 * tmm)).ToString("0.#####", CultureInfo.InvariantCulture)
								+ ", " + ((s.As(1) + s.As(3)) / (1000 * tmm)).ToString("0.#####", CultureInfo.InvariantCulture));
						}
					}
					break;
				case ShellSectionType.Laminated:
					if (s.Plies == null || s.Plies.Count == 0) break;
					var k = LaminateStiffness.Of(model, s.Plies);
					row("Plies", $"{s.Plies.Count}, {(k.Symmetric ? "symmetric" : "NOT symmetric")}");
					row("Weight per area", DisplayUnits.Text(k.WeightPerArea, UnitKind.Stress, "0.###"));
					row("In-plane Ex, Ey", mod(k.MembraneEx) + ", " + mod(k.MembraneEy));
					row("In-plane Gxy, νxy", mod(k.MembraneGxy) + ", " + k.MembraneNuxy.ToString("0.###", CultureInfo.InvariantCulture));
					row("Bending Ex, Ey", mod(k.BendingEx) + ", " + mod(k.BendingEy));
					row("Bending Gxy, νxy", mod(k.BendingGxy) + ", " + k.BendingNuxy.ToString("0.###", CultureInfo.InvariantCulture));
					row("Shear Gxz, Gyz", mod(k.Gxz) + ", " + mod(k.Gyz));
					for (int q = s.Plies.Count - 1; q >= 0; q--)   // +z first
					{
						var p = s.Plies[q];
						var m = model.GetMaterial(p.MaterialId);
						r.Add($"  {q + 1,2}: {(m != null ? m.Name : "?"),-16} {len(p.Thickness),9}  θ {p.Angle,4:0.#}°");
					}
					r.Add("  (first: +z face)   Designed as a composite panel when every ply is a composite with its ply strengths (Design → Codes → Composite Panels).");
					break;
				case ShellSectionType.StudWall:
					// The dialog passes StudOf so that pending studs resolve; other callers read
					// the model directly.
					var stud = sectionOf != null ? sectionOf(s.StudSectionId) : model.GetSection(s.StudSectionId);
					// Ga is given per face, so G = Ga × faces / t: 17 500 kN/m on two 12 mm faces
					// gives 35 000 / 0.024 ≈ 1 458 000 kN/m², about 1458 MPa.
					var gUnit = s.Thickness > 0 ? s.Ga * Math.Max(1, s.SheathedFaces) / s.Thickness : 0;   // shell G = Ga / t
					row("Sheathing", $"{(mat != null ? mat.Name : "?")}, {s.SheathedFaces} × {len(s.SheathingThickness)}");
					row("Ga (one face)", us ? Num(s.Ga / KipPerInch) + " kip/in" : Num(s.Ga / 1000) + " kN/mm");
					row("Shell G = Ga/t", gUnit > 0 ? mod(gUnit) : "material E");
					row("vs / vw (one face)", s.NominalShearSeismic > 0 && s.NominalShearWind > 0
						? (us ? Num(s.NominalShearSeismic / Plf) + " / " + Num(s.NominalShearWind / Plf) + " plf"
							: Num(s.NominalShearSeismic) + " / " + Num(s.NominalShearWind) + " kN/m")
						: "not given (in-plane shear not checked)");
					if (mat != null) row("Weight per area", DisplayUnits.Text(mat.UnitWeight * s.Thickness, UnitKind.Stress, "0.###"));
					if (stud != null)
					{
						row("Stud", stud.Name + " @ " + len(s.StudSpacing));
						row("Stud b × d", len(stud.Width) + " × " + len(stud.Depth));
						int nom1, nom2;
						if (Nominal(stud.Name, out nom1, out nom2))
						{
							var d1 = Dressed(nom1) * Inch;
							var d2 = Dressed(nom2) * Inch;
							// Compares within 1 mm in either orientation, the same tolerance
							// AddStandardStuds uses.
							var match = (Math.Abs(stud.Width - d1) < 1e-3 && Math.Abs(stud.Depth - d2) < 1e-3)
								|| (Math.Abs(stud.Width - d2) < 1e-3 && Math.Abs(stud.Depth - d1) < 1e-3);
							if (!match) r.Add($"⚠ A {nom1}x{nom2} is {Dressed(nom1):0.##} × {Dressed(nom2):0.##} in ({Math.Round(d1 * 1000):0} × {Math.Round(d2 * 1000):0} mm); this section is {len(stud.Width)} × {len(stud.Depth)}.");
						}
						row("End posts", s.EndStuds + "-" + stud.Name + (s.Plates ? ", plates" : ""));
						// Spacings up to 24 in, with a tiny tolerance for rounding from metres,
						// show 1.15.
						row("Cr (NDS 4.3.9)", s.StudSpacing <= 24 * Inch + 1e-9 ? "1.15" : "1.0");
						row("Weak axis braced", "every " + len(12 * Inch));
					}
					break;
			}
			row("Behaviour", s.Kind == ShellKind.Membrane ? "membrane" : (s.Kind == ShellKind.Plate ? "plate" : "shell"));
			return string.Join("\n", r);
		}

		// ---- laminate table ------------------------------------------------------------------

		void BuildGridColumns()
		{
			Action<string, string, float> col = (name, header, weight) =>
				lamGrid.Columns.Add(new DataGridViewTextBoxColumn
				{
					Name = name,
					HeaderText = header,
					FillWeight = weight,
					SortMode = DataGridViewColumnSortMode.NotSortable,
					DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleCenter }
				});
			col("No", "Ply", 40);
			col("T", "Thickness [" + (_us ? "in" : "mm") + "]", 90);
			col("Angle", "Angle [°]", 70);
			var sheet = new DataGridViewComboBoxColumn
			{
				Name = "Name",
				HeaderText = "Material",
				FillWeight = 200,
				SortMode = DataGridViewColumnSortMode.NotSortable,
				DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox,
				FlatStyle = FlatStyle.Flat
			};
			foreach (var m in PlyMaterials()) sheet.Items.Add(m.ToString());
			lamGrid.Columns.Add(sheet);
			lamGrid.Columns["No"].ReadOnly = true;
			// A combo choice is committed at once, so that it applies without leaving the cell.
			lamGrid.CurrentCellDirtyStateChanged += (s, e) =>
			{
				if (lamGrid.IsCurrentCellDirty && lamGrid.CurrentCell is DataGridViewComboBoxCell)
					lamGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
			};
			// Only the material column is handled here, because the combo commits without leaving
			// the cell; the text columns change through CellEndEdit.
			lamGrid.CellValueChanged += (s, e) => { if (!_loading && e.RowIndex >= 0 && lamGrid.Columns[e.ColumnIndex].Name == "Name") LamGrid_CellEndEdit(s, e); };
			lamGrid.DataError += (s, e) => { e.ThrowException = false; };  // text the combo cannot match: ignored
		}

		/// <summary>
		/// Rebuilds every row from _s.Plies, top ply first. When select is in range, the current
		/// cell moves to that ply in the column being edited, or the thickness column if the
		/// read-only number column was current. It ends with Store so that the totals and
		/// properties follow.
		/// </summary>
		void FillGrid(int select = -1)
		{
			var saved = _loading;
			_loading = true;
			// Read before the rows are cleared, which removes the current cell.
			var editingColumn = lamGrid.CurrentCell != null ? lamGrid.CurrentCell.ColumnIndex : 1;
			lamGrid.Rows.Clear();
			// The last ply (at the +z face) is shown first, going down towards the −z face.
			for (int q = _s.Plies.Count - 1; q >= 0; q--)
			{
				var p = _s.Plies[q];
				var m = _model.GetMaterial(p.MaterialId);
				lamGrid.Rows.Add(q + 1, Num(Small(p.Thickness)), Num(p.Angle), m?.ToString());
			}
			if (select >= 0 && select < _s.Plies.Count)
				lamGrid.CurrentCell = lamGrid.Rows[_s.Plies.Count - 1 - select].Cells[Math.Max(1, editingColumn)];
			_loading = saved;
			Store();
		}

		/// <summary>
		/// Converts the current row back to a ply index: with three plies, row 0 is ply 2. Returns
		/// −1 with no current cell.
		/// </summary>
		int SelectedPly()
		{
			if (lamGrid.CurrentCell == null) return -1;
			return _s.Plies.Count - 1 - lamGrid.CurrentCell.RowIndex;
		}

		void LamGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			if (_loading || e.RowIndex < 0) return;
			// Rows run from +z down, so row r is ply Count − 1 − r.
			var ply = _s.Plies[_s.Plies.Count - 1 - e.RowIndex];
			var col = lamGrid.Columns[e.ColumnIndex].Name;
			var text = Convert.ToString(lamGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value, CultureInfo.InvariantCulture) ?? "";
			double v;
			if (col == "Name")
			{
				// The cell holds the material's display text, so it is matched back by ToString.
				var m = PlyMaterials().Find(x => x.ToString() == text);
				if (m != null) ply.MaterialId = m.Id;
			}
			else if (TryNum(text, out v))
			{
				// Non-positive thicknesses are ignored; any angle is accepted.
				if (col == "T" && v > 0) ply.Thickness = SmallIn(v);
				if (col == "Angle") ply.Angle = v;
			}
			// The rebuild runs after this event returns, and it reselects the same ply by
			// reference even if the list changed.
			BeginInvoke((Action)(() => FillGrid(_s.Plies.IndexOf(ply))));
		}

		void BtnAddPly_Click(object sender, EventArgs e)
		{
			// The last ply in the list is the one at the +z face.
			var t = _s.Plies.Count > 0 ? _s.Plies[_s.Plies.Count - 1] : null;   // the top ply, at the +z face
			if (t == null && PlyMaterials().Count == 0) { errorLabel.Text = Problem(); return; }
			var p = t != null ? t.Clone() : new Ply { MaterialId = PlyMaterials()[0].Id };
			// An angle of 0 gives 90 and any other angle gives 0, so a 45° top ply is followed by
			// a 0° one.
			if (t != null) p.Angle = t.Angle == 0 ? 90 : 0;   // orthogonal ply (for a fibre material), not a copy
			_s.Plies.Add(p);
			FillGrid(_s.Plies.Count - 1);
		}

		void BtnRemovePly_Click(object sender, EventArgs e)
		{
			int q = SelectedPly();
			if (q < 0) return;
			_s.Plies.RemoveAt(q);
			// Selects the ply that took the removed one's place, or the new last ply; with none
			// left the index is −1 and nothing is selected.
			FillGrid(Math.Min(q, _s.Plies.Count - 1));
		}

		void BtnPlyUp_Click(object sender, EventArgs e) { MovePly(+1); }
		void BtnPlyDown_Click(object sender, EventArgs e) { MovePly(-1); }
		/// <summary>
		/// Swaps the selected ply with its neighbour at index + step; Up is +1 because higher
		/// indices lie nearer the +z face. Moves past either end are ignored.
		/// </summary>
		void MovePly(int step)
		{
			int q = SelectedPly(), r = q + step;
			if (q < 0 || r < 0 || r >= _s.Plies.Count) return;
			var p = _s.Plies[q];
			_s.Plies[q] = _s.Plies[r];
			_s.Plies[r] = p;
			FillGrid(r);
		}
		// Mirror about the mid-plane: symmetric stacking. The laminate ends up twice as thick.
		void BtnMirror_Click(object sender, EventArgs e)
		{
			int n = _s.Plies.Count;
			// Plies [A, B, C] become [A, B, C, C, B, A] with copies of the plies, so a later edit
			// to one ply does not change its mirror.
			for (int q = n - 1; q >= 0; q--) _s.Plies.Add(_s.Plies[q].Clone());
			FillGrid();
		}

		// ---- laminate properties of the panel ------------------------------------------------

		// The equivalent moduli of the laminate, in the table of the properties group.
		void ShowLaminateProperties()
		{
			var cells = new[] { lamInPlaneEx, lamInPlaneEy, lamInPlaneGxy, lamInPlaneNu,
				lamBendingEx, lamBendingEy, lamBendingGxy, lamBendingNu };
			var unit = _us ? "ksi" : "MPa";
			lamHdrUnit.Text = unit;

			// With no plies the table is cleared rather than computed.
			if (_s.Plies.Count == 0)
			{
				lamSummary.Text = "Add the plies.";
				foreach (var c in cells) c.Text = "";
				lamShear.Text = "";
				return;
			}
			var k = LaminateStiffness.Of(_model, _s.Plies);
			lamSummary.Text = $"{_s.Plies.Count} {(_s.Plies.Count == 1 ? "Ply" : "Plies")}" +
				$"  ·  {Num(Small(k.Thickness))} {(_us ? "in" : "mm")}" +
				$"  ·  {DisplayUnits.Text(k.WeightPerArea, UnitKind.Stress, "0.###")}" +
				"  ·  " + (k.Symmetric ? "Symmetric (B = 0)" : "Not Symmetric (B ≠ 0)");
			tips.SetToolTip(lamSummary, k.Symmetric
				? "Symmetric laminate: stretching and bending are not coupled (B = 0)."
				: "Not symmetric: stretching makes the laminate bend and bending makes it stretch (B ≠ 0). Use Make Symmetric to avoid it.");

			lamInPlaneEx.Text = Modulus(k.MembraneEx); lamInPlaneEy.Text = Modulus(k.MembraneEy);
			lamInPlaneGxy.Text = Modulus(k.MembraneGxy); lamInPlaneNu.Text = Ratio(k.MembraneNuxy);
			lamBendingEx.Text = Modulus(k.BendingEx); lamBendingEy.Text = Modulus(k.BendingEy);
			lamBendingGxy.Text = Modulus(k.BendingGxy); lamBendingNu.Text = Ratio(k.BendingNuxy);
			lamShear.Text = $"Transverse Shear:  Gxz {Modulus(k.Gxz)}  ·  Gyz {Modulus(k.Gyz)} {unit}";
		}

		/// <summary>
		/// Zero or negative moduli show "–"; others are rounded with thousands separators, e.g. 11
		/// 000 000 kN/m² shows "11,000" MPa.
		/// </summary>
		string Modulus(double kNm2) { return kNm2 > 0 ? Mod(kNm2).ToString("#,0", CultureInfo.InvariantCulture) : "–"; }
		static string Ratio(double v) { return v.ToString("0.000", CultureInfo.InvariantCulture); }

		// Every material of the model can be a ply.
		List<Materials.Material> PlyMaterials() { return new List<Materials.Material>(_model.Materials); }

		// An icon for each type: an isotropic plate, a stack of plies, a slab with its bars, a framed wall.
		static Bitmap TypeIcon(string type)
		{
			// A 44 × 34 bitmap that the caller owns; a tag not listed below gives an empty image.
			var image = new Bitmap(44, 34);
			using (var g = Graphics.FromImage(image))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				var fill = Color.FromArgb(90, 140, 210);
				var edge = Color.FromArgb(30, 70, 140);
				using (var p = new Pen(edge, 1.2f))
				{
					switch (type)
					{
						case "Isotropic":
							using (var b = new SolidBrush(fill)) g.FillRectangle(b, 3, 12, 38, 10);
							g.DrawRectangle(p, 3, 12, 38, 10);
							break;
						case "Laminated":
							var plies = new[] { Color.FromArgb(236, 214, 170), Color.FromArgb(200, 165, 115), Color.FromArgb(236, 214, 170) };
							for (int q = 0; q < plies.Length; q++)
							{
								using (var b = new SolidBrush(plies[q])) g.FillRectangle(b, 3, 8 + q * 6, 38, 6);
								g.DrawRectangle(p, 3, 8 + q * 6, 38, 6);
							}
							break;
						case "ReinforcedConcrete":
							using (var b = new SolidBrush(Color.FromArgb(205, 205, 200))) g.FillRectangle(b, 3, 9, 38, 16);
							g.DrawRectangle(p, 3, 9, 38, 16);
							for (int x = 8; x < 40; x += 8) { g.FillEllipse(Brushes.SaddleBrown, x - 2, 11, 4, 4); g.FillEllipse(Brushes.SaddleBrown, x - 2, 19, 4, 4); }
							break;
						case "StudWall":
							// a plate on top of three studs
							using (var b = new SolidBrush(Color.FromArgb(225, 200, 150))) g.FillRectangle(b, 3, 8, 38, 4);
							g.DrawRectangle(p, 3, 8, 38, 4);
							using (var b = new SolidBrush(Color.FromArgb(200, 165, 115)))
								foreach (var x in new[] { 3, 20, 37 })
								{ g.FillRectangle(b, x, 12, 4, 14); g.DrawRectangle(Pens.SaddleBrown, x, 12, 4, 14); }
							break;
					}
				}
			}
			return image;
		}

		/// <summary>
		/// Metres to the small display unit: 0.035 m shows 35 mm or about 1.378 in.
		/// </summary>
		double Small(double m) { return _us ? m / Inch : m * 1000; }
		double SmallIn(double v) { return _us ? v * Inch : v / 1000; }
		/// <summary>
		/// kN/m² to ksi or MPa; Modulus formats its result.
		/// </summary>
		double Mod(double kNm2) { return _us ? kNm2 / Ksi : kNm2 / 1000; }
		double ModIn(double v) { return _us ? v * Ksi : v * 1000; }
		// Numbers in the boxes: up to four decimals, in the invariant culture.
		static string Num(double v) { return v.ToString("0.####", CultureInfo.InvariantCulture); }
		/// <summary>
		/// Accepts a fraction "a/b" as well as a plain number, e.g. "15/32" gives 0.46875. A
		/// leading '/' or a zero denominator is not read as a fraction, and the whole text then
		/// goes to the plain parse.
		/// </summary>
		static bool TryNum(string t, out double v)
		{
			t = (t ?? "").Trim();
			// a fraction, e.g. 15/32
			int d = t.IndexOf('/');
			double a, b;
			if (d > 0 && GridSystem.TryParseNumber(t.Substring(0, d), out a) && GridSystem.TryParseNumber(t.Substring(d + 1), out b) && b != 0)
			{ v = a / b; return true; }
			return GridSystem.TryParseNumber(t, out v);
		}

		/// <summary>
		/// The radio buttons inside typeFlow, in the order they were added.
		/// </summary>
		IEnumerable<RadioButton> TypeButtons
		{
			get
			{
				foreach (Control c in typeFlow.Controls)
					if (c is RadioButton rb) yield return rb;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates every control, then lays them out with local helpers; each text box, list and
		/// checkbox is wired to Field_Changed, so any edit ends in Store. Controls docked Top are
		/// stacked in reverse of the order they are added, so the name header, added last, sits at
		/// the top of the middle column and the error label, added first, sits at the bottom.
		/// </summary>
		void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			middlePanel = new Panel();
			errorLabel = new Label();
			pnlStud = new Panel();
			hdrStuds = new Label();
			lblstudSection = new Label();
			studSection = new ComboBox();
			lblstudSpacing = new Label();
			studSpacing = new TextBox();
			unitstudSpacing = new Label();
			lblstudEnd = new Label();
			studEnd = new ComboBox();
			chkPlates = new CheckBox();
			hdrSheathing = new Label();
			lblstudSheathing = new Label();
			studSheathing = new TextBox();
			unitstudSheathing = new Label();
			lblstudFaces = new Label();
			studFaces = new ComboBox();
			lblstudGa = new Label();
			studGa = new TextBox();
			unitstudGa = new Label();
			lblstudVs = new Label();
			studVs = new TextBox();
			unitstudVs = new Label();
			lblstudVw = new Label();
			studVw = new TextBox();
			unitstudVw = new Label();
			pnlLam = new Panel();
			hdrPlies = new Label();
			btnAddPly = new Button();
			btnRemovePly = new Button();
			btnPlyUp = new Button();
			btnPlyDown = new Button();
			btnMirror = new Button();
			grpLamProps = new GroupBox();
			lamSummary = new Label();
			lamTable = new TableLayoutPanel();
			lamShear = new Label();
			lamHdrUnit = new Label();
			lamHdrEx = new Label();
			lamHdrEy = new Label();
			lamHdrGxy = new Label();
			lamHdrNu = new Label();
			lamRowInPlane = new Label();
			lamInPlaneEx = new Label();
			lamInPlaneEy = new Label();
			lamInPlaneGxy = new Label();
			lamInPlaneNu = new Label();
			lamRowBending = new Label();
			lamBendingEx = new Label();
			lamBendingEy = new Label();
			lamBendingGxy = new Label();
			lamBendingNu = new Label();
			pnlRc = new Panel();
			hdrRcThickness = new Label();
			lblrcThickness = new Label();
			rcThickness = new TextBox();
			unitrcThickness = new Label();
			hdrBars = new Label();
			chkBars = new CheckBox();
			lblrcCoverTop = new Label();
			rcCoverTop = new TextBox();
			unitrcCoverTop = new Label();
			lblrcCoverBottom = new Label();
			rcCoverBottom = new TextBox();
			unitrcCoverBottom = new Label();
			lblrcOuter = new Label();
			rcOuter = new ComboBox();
			hdrBar = new Label();
			hdrSpacing = new Label();
			lblLayerTopX = new Label();
			cboBarTopX = new ComboBox();
			txtSpacingTopX = new TextBox();
			lblAsTopX = new Label();
			lblLayerTopY = new Label();
			cboBarTopY = new ComboBox();
			txtSpacingTopY = new TextBox();
			lblAsTopY = new Label();
			lblLayerBottomX = new Label();
			cboBarBottomX = new ComboBox();
			txtSpacingBottomX = new TextBox();
			lblAsBottomX = new Label();
			lblLayerBottomY = new Label();
			cboBarBottomY = new ComboBox();
			txtSpacingBottomY = new TextBox();
			lblAsBottomY = new Label();
			pnlIso = new Panel();
			hdrIsoThickness = new Label();
			lblisoThickness = new Label();
			isoThickness = new TextBox();
			unitisoThickness = new Label();
			behaviourCombo = new ComboBox();
			behaviourHeader = new Label();
			materialCombo = new ComboBox();
			materialHeader = new Label();
			typeFlow = new FlowLayoutPanel();
			rbIsotropic = new RadioButton();
			rbLaminated = new RadioButton();
			rbReinforcedConcrete = new RadioButton();
			rbStudWall = new RadioButton();
			typeHeader = new Label();
			nameBox = new TextBox();
			nameHeader = new Label();
			rightPanel = new Panel();
			preview = new ShellSectionPreview();
			propsLabel = new Label();
			lamGrid = new DataGridView();
			bottomPanel = new Panel();
			noteLabel = new Label();
			okButton = new Button();
			cancelButton = new Button();
			tips = new ToolTip(components);
			middlePanel.SuspendLayout();
			pnlStud.SuspendLayout();
			pnlLam.SuspendLayout();
			grpLamProps.SuspendLayout();
			lamTable.SuspendLayout();
			pnlRc.SuspendLayout();
			pnlIso.SuspendLayout();
			typeFlow.SuspendLayout();
			rightPanel.SuspendLayout();
			bottomPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)lamGrid).BeginInit();
			SuspendLayout();

			// A bold header at the top of a panel.
			void SetHeader(Label l, string name, string text, int y)
			{
				l.Name = name;
				l.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
				l.Location = new Point(0, y);
				l.Size = new Size(347, 22);
				l.Text = text;
				l.TextAlign = ContentAlignment.BottomLeft;
			}
			// A bold header docked in the middle column.
			void SetTopHeader(Label l, string name, string text)
			{
				l.Name = name;
				l.Dock = DockStyle.Top;
				l.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
				l.Size = new Size(347, 26);
				l.Text = text;
				l.TextAlign = ContentAlignment.BottomLeft;
			}
			void SetCaption(Label l, string name, string text, int x, int y)
			{
				l.Name = name;
				l.AutoSize = true;
				l.Location = new Point(x, y);
				l.Text = text;
			}
			void SetBox(TextBox b, string name, int x, int y, int width, string tip)
			{
				b.Name = name;
				b.Location = new Point(x, y);
				b.Size = new Size(width, 23);
				b.TextAlign = HorizontalAlignment.Center;
				b.TextChanged += Field_Changed;
				tips.SetToolTip(b, tip);
			}
			void SetList(ComboBox c, string name, int x, int y, int width, string tip)
			{
				c.Name = name;
				c.Location = new Point(x, y);
				c.Size = new Size(width, 23);
				c.DropDownStyle = ComboBoxStyle.DropDownList;
				c.SelectedIndexChanged += Field_Changed;
				tips.SetToolTip(c, tip);
			}
			void SetButton(Button b, string name, string text, int x, int y, int width, EventHandler click, string tip)
			{
				b.Name = name;
				b.Location = new Point(x, y);
				b.Size = new Size(width, 27);
				b.Text = text;
				b.UseVisualStyleBackColor = true;
				b.Click += click;
				tips.SetToolTip(b, tip);
			}
			void SetCell(Label l, string name, string text, ContentAlignment align, bool shaded, bool bold, string tip)
			{
				l.Name = name;
				l.Dock = DockStyle.Fill;
				l.Margin = new Padding(0);
				l.Padding = new Padding(4, 0, 4, 0);
				l.TextAlign = align;
				l.Text = text;
				if (shaded) l.BackColor = SystemColors.Control;
				if (bold) l.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
				if (tip != null) tips.SetToolTip(l, tip);
			}
			void SetBarRow(Label layer, ComboBox bar, TextBox spacing, Label area, string suffix, string text, int y)
			{
				SetCaption(layer, "lblLayer" + suffix, text, 0, y + 3);
				bar.Name = "cboBar" + suffix;
				bar.Location = new Point(120, y);
				bar.Size = new Size(84, 23);
				bar.DropDownStyle = ComboBoxStyle.DropDown;
				bar.TextChanged += Field_Changed;
				bar.SelectedIndexChanged += Field_Changed;
				tips.SetToolTip(bar, "Bar size (#4, No. 13, Ø12 …); empty = no bars in this layer.");
				SetBox(spacing, "txtSpacing" + suffix, 210, y, 70, "Bar spacing, centre to centre (mm).");
				area.Name = "lblAs" + suffix;
				area.AutoSize = true;
				area.Location = new Point(288, y + 3);
				area.ForeColor = Color.DimGray;
			}
			void SetTypeButton(RadioButton r, string name, string tag, string text, string tip)
			{
				r.Name = name;
				r.Appearance = Appearance.Button;
				r.ImageAlign = ContentAlignment.TopCenter;
				r.Margin = new Padding(2);
				r.Size = new Size(80, 64);
				r.Tag = tag;
				r.Text = text;
				r.TextAlign = ContentAlignment.BottomCenter;
				r.TextImageRelation = TextImageRelation.ImageAboveText;
				r.UseVisualStyleBackColor = true;
				r.CheckedChanged += TypeRadio_CheckedChanged;
				tips.SetToolTip(r, tip);
			}

			// middle column
			middlePanel.Name = "middlePanel";
			middlePanel.AutoScroll = true;
			middlePanel.Dock = DockStyle.Left;
			middlePanel.Padding = new Padding(8);
			middlePanel.Size = new Size(380, 556);
			middlePanel.Controls.Add(errorLabel);
			middlePanel.Controls.Add(pnlStud);
			middlePanel.Controls.Add(pnlLam);
			middlePanel.Controls.Add(pnlRc);
			middlePanel.Controls.Add(pnlIso);
			middlePanel.Controls.Add(behaviourCombo);
			middlePanel.Controls.Add(behaviourHeader);
			middlePanel.Controls.Add(materialCombo);
			middlePanel.Controls.Add(materialHeader);
			middlePanel.Controls.Add(typeFlow);
			middlePanel.Controls.Add(typeHeader);
			middlePanel.Controls.Add(nameBox);
			middlePanel.Controls.Add(nameHeader);

			errorLabel.Name = "errorLabel";
			errorLabel.Dock = DockStyle.Top;
			errorLabel.ForeColor = Color.Firebrick;
			errorLabel.Size = new Size(347, 40);

			// stud wall
			pnlStud.Name = "pnlStud";
			pnlStud.Dock = DockStyle.Top;
			pnlStud.Size = new Size(347, 306);
			pnlStud.Controls.AddRange(new Control[] { hdrStuds, lblstudSection, studSection, lblstudSpacing, studSpacing, unitstudSpacing,
				lblstudEnd, studEnd, chkPlates, hdrSheathing, lblstudSheathing, studSheathing, unitstudSheathing, lblstudFaces, studFaces,
				lblstudGa, studGa, unitstudGa, lblstudVs, studVs, unitstudVs, lblstudVw, studVw, unitstudVw });
			SetHeader(hdrStuds, "hdrStuds", "Studs", 0);
			SetCaption(lblstudSection, "lblstudSection", "Stud", 0, 30);
			SetList(studSection, "studSection", 120, 26, 200, "The section of one stud: a timber rectangle from Properties → Sections (e.g. 2X6).");
			SetCaption(lblstudSpacing, "lblstudSpacing", "Spacing", 0, 60);
			SetBox(studSpacing, "studSpacing", 120, 56, 100, "Stud spacing, centre to centre (typically 16 or 24 in).");
			SetCaption(unitstudSpacing, "unitstudSpacing", "in", 226, 60);
			SetCaption(lblstudEnd, "lblstudEnd", "End Posts", 0, 90);
			SetList(studEnd, "studEnd", 120, 86, 100, "Studs at each end of the wall and beside each opening, made as one built-up post.");
			chkPlates.Name = "chkPlates";
			chkPlates.AutoSize = true;
			chkPlates.Location = new Point(120, 116);
			chkPlates.Text = "Bottom and Top Plates";
			chkPlates.UseVisualStyleBackColor = true;
			chkPlates.CheckedChanged += Field_Changed;
			tips.SetToolTip(chkPlates, "Make a bottom plate and a double top plate along the wall.");
			SetHeader(hdrSheathing, "hdrSheathing", "Sheathing", 142);
			SetCaption(lblstudSheathing, "lblstudSheathing", "Thickness", 0, 172);
			SetBox(studSheathing, "studSheathing", 120, 168, 100, "Thickness of the sheathing panel on one face (15/32 is accepted).");
			SetCaption(unitstudSheathing, "unitstudSheathing", "in", 226, 172);
			SetCaption(lblstudFaces, "lblstudFaces", "Faces", 0, 202);
			SetList(studFaces, "studFaces", 120, 198, 100, "Sheathing on one face or both. The shell thickness is faces × sheathing.");
			SetCaption(lblstudGa, "lblstudGa", "Ga", 0, 228);
			SetBox(studGa, "studGa", 120, 224, 100, "Apparent shear stiffness of one sheathed face, AWC SDPWS Table 4.3A (panel and nailing). 0 = use the material E.");
			SetCaption(unitstudGa, "unitstudGa", "kip/in", 226, 228);
			SetCaption(lblstudVs, "lblstudVs", "vs Seismic", 0, 254);
			SetBox(studVs, "studVs", 120, 250, 100, "Nominal unit shear capacity of one sheathed face for seismic, vs, AWC SDPWS Table 4.3A (panel, nailing, framing). With vw it checks the wall's in-plane shear; 0 = not checked.");
			SetCaption(unitstudVs, "unitstudVs", "plf", 226, 254);
			SetCaption(lblstudVw, "lblstudVw", "vw Wind", 0, 280);
			SetBox(studVw, "studVw", 120, 276, 100, "Nominal unit shear capacity of one sheathed face for wind, vw, AWC SDPWS Table 4.3A. Used for the combinations with wind; 0 = not checked.");
			SetCaption(unitstudVw, "unitstudVw", "plf", 226, 280);

			// laminate
			pnlLam.Name = "pnlLam";
			pnlLam.Dock = DockStyle.Top;
			pnlLam.Size = new Size(347, 222);
			pnlLam.Controls.AddRange(new Control[] { hdrPlies, btnAddPly, btnRemovePly, btnPlyUp, btnPlyDown, btnMirror, grpLamProps });
			SetHeader(hdrPlies, "hdrPlies", "Plies", 0);
			SetButton(btnAddPly, "btnAddPly", "Add Ply", 0, 26, 86, BtnAddPly_Click, "Add a ply on top (at the +z face): a copy of the top ply turned 90°. Choose its material in the Ply column of the table.");
			SetButton(btnRemovePly, "btnRemovePly", "Remove", 92, 26, 80, BtnRemovePly_Click, "Remove the selected ply.");
			SetButton(btnPlyUp, "btnPlyUp", "Up", 178, 26, 50, BtnPlyUp_Click, "Move the selected ply towards the +z face.");
			SetButton(btnPlyDown, "btnPlyDown", "Down", 234, 26, 56, BtnPlyDown_Click, "Move the selected ply towards the −z face.");
			SetButton(btnMirror, "btnMirror", "Make Symmetric", 0, 58, 150, BtnMirror_Click, "Add the plies again in reverse order: a symmetric laminate (no bending–stretching coupling).");

			grpLamProps.Name = "grpLamProps";
			grpLamProps.Text = "Equivalent Properties";
			grpLamProps.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			grpLamProps.Location = new Point(0, 92);
			grpLamProps.Size = new Size(347, 126);
			grpLamProps.Controls.Add(lamSummary);
			grpLamProps.Controls.Add(lamTable);
			grpLamProps.Controls.Add(lamShear);
			tips.SetToolTip(grpLamProps, "The moduli of one homogeneous plate of the same thickness that stretches, or bends, like the laminate. They describe the laminate; the analysis uses its A, B, D and shear stiffness.");

			lamSummary.Name = "lamSummary";
			lamSummary.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lamSummary.Location = new Point(8, 20);
			lamSummary.Size = new Size(331, 18);
			lamSummary.Text = "Add the plies.";

			lamTable.Name = "lamTable";
			lamTable.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lamTable.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
			lamTable.BackColor = SystemColors.Window;
			lamTable.Location = new Point(8, 40);
			lamTable.Size = new Size(331, 64);
			lamTable.ColumnCount = 5;
			lamTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 24f));
			lamTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));
			lamTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));
			lamTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));
			lamTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16f));
			lamTable.RowCount = 3;
			lamTable.RowStyles.Add(new RowStyle(SizeType.Percent, 33.3f));
			lamTable.RowStyles.Add(new RowStyle(SizeType.Percent, 33.3f));
			lamTable.RowStyles.Add(new RowStyle(SizeType.Percent, 33.4f));
			lamTable.Controls.Add(lamHdrUnit, 0, 0);
			lamTable.Controls.Add(lamHdrEx, 1, 0);
			lamTable.Controls.Add(lamHdrEy, 2, 0);
			lamTable.Controls.Add(lamHdrGxy, 3, 0);
			lamTable.Controls.Add(lamHdrNu, 4, 0);
			lamTable.Controls.Add(lamRowInPlane, 0, 1);
			lamTable.Controls.Add(lamInPlaneEx, 1, 1);
			lamTable.Controls.Add(lamInPlaneEy, 2, 1);
			lamTable.Controls.Add(lamInPlaneGxy, 3, 1);
			lamTable.Controls.Add(lamInPlaneNu, 4, 1);
			lamTable.Controls.Add(lamRowBending, 0, 2);
			lamTable.Controls.Add(lamBendingEx, 1, 2);
			lamTable.Controls.Add(lamBendingEy, 2, 2);
			lamTable.Controls.Add(lamBendingGxy, 3, 2);
			lamTable.Controls.Add(lamBendingNu, 4, 2);

			SetCell(lamHdrUnit, "lamHdrUnit", "MPa", ContentAlignment.MiddleLeft, true, false, null);
			lamHdrUnit.ForeColor = Color.DimGray;
			SetCell(lamHdrEx, "lamHdrEx", "Ex", ContentAlignment.MiddleRight, true, true, "Equivalent Young's modulus along the area's local x: in-plane 1/(t·a11), bending 12/(t³·d11), from [A B; B D]⁻¹.");
			SetCell(lamHdrEy, "lamHdrEy", "Ey", ContentAlignment.MiddleRight, true, true, "Equivalent Young's modulus along local y: in-plane 1/(t·a22), bending 12/(t³·d22).");
			SetCell(lamHdrGxy, "lamHdrGxy", "Gxy", ContentAlignment.MiddleRight, true, true, "Equivalent in-plane shear modulus: in-plane 1/(t·a66), bending 12/(t³·d66).");
			SetCell(lamHdrNu, "lamHdrNu", "νxy", ContentAlignment.MiddleRight, true, true, "Equivalent Poisson's ratio νxy: in-plane −a12/a11, bending −d12/d11.");
			SetCell(lamRowInPlane, "lamRowInPlane", "In-Plane", ContentAlignment.MiddleLeft, true, true, "One homogeneous plate of the same thickness that stretches like the laminate.");
			SetCell(lamInPlaneEx, "lamInPlaneEx", "", ContentAlignment.MiddleRight, false, false, null);
			SetCell(lamInPlaneEy, "lamInPlaneEy", "", ContentAlignment.MiddleRight, false, false, null);
			SetCell(lamInPlaneGxy, "lamInPlaneGxy", "", ContentAlignment.MiddleRight, false, false, null);
			SetCell(lamInPlaneNu, "lamInPlaneNu", "", ContentAlignment.MiddleRight, false, false, null);
			SetCell(lamRowBending, "lamRowBending", "Bending", ContentAlignment.MiddleLeft, true, true, "One homogeneous plate of the same thickness that bends like the laminate.");
			SetCell(lamBendingEx, "lamBendingEx", "", ContentAlignment.MiddleRight, false, false, null);
			SetCell(lamBendingEy, "lamBendingEy", "", ContentAlignment.MiddleRight, false, false, null);
			SetCell(lamBendingGxy, "lamBendingGxy", "", ContentAlignment.MiddleRight, false, false, null);
			SetCell(lamBendingNu, "lamBendingNu", "", ContentAlignment.MiddleRight, false, false, null);

			lamShear.Name = "lamShear";
			lamShear.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lamShear.Location = new Point(8, 104);
			lamShear.Size = new Size(331, 18);
			lamShear.TextAlign = ContentAlignment.MiddleLeft;
			tips.SetToolTip(lamShear, "Equivalent transverse shear moduli: Gxz = S11/(5/6·t), Gyz = S22/(5/6·t).");

			// reinforced concrete
			pnlRc.Name = "pnlRc";
			pnlRc.Dock = DockStyle.Top;
			pnlRc.Size = new Size(347, 300);
			pnlRc.Controls.AddRange(new Control[] { hdrRcThickness, lblrcThickness, rcThickness, unitrcThickness, hdrBars, chkBars,
				lblrcCoverTop, rcCoverTop, unitrcCoverTop, lblrcCoverBottom, rcCoverBottom, unitrcCoverBottom, lblrcOuter, rcOuter,
				hdrBar, hdrSpacing, lblLayerTopX, cboBarTopX, txtSpacingTopX, lblAsTopX, lblLayerTopY, cboBarTopY, txtSpacingTopY, lblAsTopY,
				lblLayerBottomX, cboBarBottomX, txtSpacingBottomX, lblAsBottomX, lblLayerBottomY, cboBarBottomY, txtSpacingBottomY, lblAsBottomY });
			SetHeader(hdrRcThickness, "hdrRcThickness", "Thickness", 0);
			SetCaption(lblrcThickness, "lblrcThickness", "Thickness", 0, 30);
			SetBox(rcThickness, "rcThickness", 120, 26, 100, "Thickness of the slab or wall.");
			SetCaption(unitrcThickness, "unitrcThickness", "m", 226, 30);
			SetHeader(hdrBars, "hdrBars", "Reinforcement", 54);
			chkBars.Name = "chkBars";
			chkBars.AutoSize = true;
			chkBars.Location = new Point(0, 80);
			chkBars.Text = "Bars Given";
			chkBars.UseVisualStyleBackColor = true;
			chkBars.CheckedChanged += Field_Changed;
			tips.SetToolTip(chkBars, "Tick to give the bars of the two faces: the design then checks them. Untick: the design reports the reinforcement needed.");
			SetCaption(lblrcCoverTop, "lblrcCoverTop", "Cover, +z Face", 0, 108);
			SetBox(rcCoverTop, "rcCoverTop", 120, 104, 100, "With bars: clear cover to the outer bars of the +z face. Without bars: the cover to the bar centre (d = h − cover).");
			SetCaption(unitrcCoverTop, "unitrcCoverTop", "mm", 226, 108);
			SetCaption(lblrcCoverBottom, "lblrcCoverBottom", "Cover, −z Face", 0, 138);
			SetBox(rcCoverBottom, "rcCoverBottom", 120, 134, 100, "Clear cover to the outer bars of the −z face.");
			SetCaption(unitrcCoverBottom, "unitrcCoverBottom", "mm", 226, 138);
			SetCaption(lblrcOuter, "lblrcOuter", "Outer Layer", 0, 168);
			SetList(rcOuter, "rcOuter", 120, 164, 220, "Which bars are outside (nearer the face) at both faces.");
			SetCaption(hdrBar, "hdrBar", "Bar", 120, 194);
			SetCaption(hdrSpacing, "hdrSpacing", "Spacing [mm]", 210, 194);
			SetBarRow(lblLayerTopX, cboBarTopX, txtSpacingTopX, lblAsTopX, "TopX", "+z, Along x", 212);
			SetBarRow(lblLayerTopY, cboBarTopY, txtSpacingTopY, lblAsTopY, "TopY", "+z, Along y", 234);
			SetBarRow(lblLayerBottomX, cboBarBottomX, txtSpacingBottomX, lblAsBottomX, "BottomX", "−z, Along x", 256);
			SetBarRow(lblLayerBottomY, cboBarBottomY, txtSpacingBottomY, lblAsBottomY, "BottomY", "−z, Along y", 278);

			// isotropic
			pnlIso.Name = "pnlIso";
			pnlIso.Dock = DockStyle.Top;
			pnlIso.Size = new Size(347, 56);
			pnlIso.Controls.AddRange(new Control[] { hdrIsoThickness, lblisoThickness, isoThickness, unitisoThickness });
			SetHeader(hdrIsoThickness, "hdrIsoThickness", "Thickness", 0);
			SetCaption(lblisoThickness, "lblisoThickness", "Thickness", 0, 30);
			SetBox(isoThickness, "isoThickness", 120, 26, 100, "Thickness of the shell.");
			SetCaption(unitisoThickness, "unitisoThickness", "m", 226, 30);

			// behaviour, material, type, name
			behaviourCombo.Name = "behaviourCombo";
			behaviourCombo.Dock = DockStyle.Top;
			behaviourCombo.Size = new Size(347, 23);
			behaviourCombo.SelectedIndexChanged += Field_Changed;
			tips.SetToolTip(behaviourCombo, "Shell: in-plane forces and bending. Membrane: in-plane forces only (e.g. a wall in its plane). Plate: bending only.");
			behaviourCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			SetTopHeader(behaviourHeader, "behaviourHeader", "Behaviour");

			materialCombo.Name = "materialCombo";
			materialCombo.Dock = DockStyle.Top;
			materialCombo.Size = new Size(347, 23);
			materialCombo.SelectedIndexChanged += Field_Changed;
			tips.SetToolTip(materialCombo, "The material (Properties → Materials). Reinforced concrete: a concrete; stud wall: the sheathing panels (weight; the stiffness comes from Ga).");
			materialCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			SetTopHeader(materialHeader, "materialHeader", "Material");

			typeFlow.Name = "typeFlow";
			typeFlow.AutoSize = true;
			typeFlow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			typeFlow.Dock = DockStyle.Top;
			typeFlow.Size = new Size(347, 68);
			typeFlow.Controls.Add(rbIsotropic);
			typeFlow.Controls.Add(rbLaminated);
			typeFlow.Controls.Add(rbReinforcedConcrete);
			typeFlow.Controls.Add(rbStudWall);
			SetTypeButton(rbIsotropic, "rbIsotropic", "Isotropic", "Isotropic", "One material and a thickness (steel plate, plain concrete, …).");
			SetTypeButton(rbLaminated, "rbLaminated", "Laminated", "Laminated", "A stack of orthotropic plies: CLT, plywood, glass or carbon fibre composites.");
			SetTypeButton(rbReinforcedConcrete, "rbReinforcedConcrete", "ReinforcedConcrete", "Concrete", "Reinforced concrete: the bars of the two faces; the slab / wall design checks them.");
			SetTypeButton(rbStudWall, "rbStudWall", "StudWall", "Stud Wall", "Timber stud wall: the area is the sheathing; the studs are made automatically.");
			SetTopHeader(typeHeader, "typeHeader", "Type");

			nameBox.Name = "nameBox";
			nameBox.Dock = DockStyle.Top;
			nameBox.Size = new Size(347, 23);
			nameBox.TextChanged += Field_Changed;
			tips.SetToolTip(nameBox, "The name of the section in the lists.");
			SetTopHeader(nameHeader, "nameHeader", "Name");

			// right column
			rightPanel.Name = "rightPanel";
			rightPanel.Dock = DockStyle.Fill;
			rightPanel.Padding = new Padding(8);
			rightPanel.Size = new Size(490, 556);
			rightPanel.Controls.Add(preview);
			rightPanel.Controls.Add(propsLabel);
			rightPanel.Controls.Add(lamGrid);

			preview.Name = "preview";
			preview.BackColor = Color.White;
			preview.BorderStyle = BorderStyle.FixedSingle;
			preview.Dock = DockStyle.Fill;
			preview.Size = new Size(474, 270);

			propsLabel.Name = "propsLabel";
			propsLabel.BackColor = Color.FromArgb(248, 248, 250);
			propsLabel.BorderStyle = BorderStyle.FixedSingle;
			propsLabel.Dock = DockStyle.Bottom;
			propsLabel.Font = new Font("Courier New", 9f);
			propsLabel.Padding = new Padding(8);
			propsLabel.Size = new Size(474, 270);

			lamGrid.Name = "lamGrid";
			lamGrid.Dock = DockStyle.Bottom;
			lamGrid.Size = new Size(474, 270);
			lamGrid.AllowUserToAddRows = false;
			lamGrid.AllowUserToDeleteRows = false;
			lamGrid.AllowUserToResizeRows = false;
			lamGrid.RowHeadersVisible = false;
			lamGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
			lamGrid.MultiSelect = false;
			lamGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			lamGrid.BackgroundColor = Color.FromArgb(248, 248, 250);
			lamGrid.Visible = false;
			lamGrid.CellEndEdit += LamGrid_CellEndEdit;
			tips.SetToolTip(lamGrid, "The plies, +z face in the first row. Angle θ: fibre direction from the area's local x towards y. Type in the cells to change them.");

			// bottom bar
			bottomPanel.Name = "bottomPanel";
			bottomPanel.Dock = DockStyle.Bottom;
			bottomPanel.Size = new Size(870, 44);
			bottomPanel.Controls.Add(noteLabel);
			bottomPanel.Controls.Add(okButton);
			bottomPanel.Controls.Add(cancelButton);

			noteLabel.Name = "noteLabel";
			noteLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			noteLabel.ForeColor = Color.DimGray;
			noteLabel.Location = new Point(12, 4);
			noteLabel.Size = new Size(660, 38);
			noteLabel.Text = "Isotropic: one material and a thickness. Laminated: plies from the −z face to the +z face, each orthotropic (E1 along the fibres, E2 across, G12, ν12, the transverse shear moduli G13 and G23) and turned by its angle θ from the area's local x; the analysis uses the laminate's A, B, D and shear stiffness (classical laminate theory with transverse shear); laminated areas whose plies are all composites with their ply strengths are designed as composite panels (ply failure and interlaminar shear, Design → Codes → Composite Panels). Reinforced Concrete: the bars of the two faces; the slab / wall design checks them, or reports the reinforcement needed. Timber Stud Wall: the area is the sheathing (thickness = faces × panel, stiffness from Ga, AWC SDPWS 4.3.2) and the program makes the studs, end posts and plates as members designed to NDS; they cannot be selected (click the wall).";

			okButton.Name = "okButton";
			okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			okButton.Location = new Point(690, 9);
			okButton.Size = new Size(80, 27);
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OkButton_Click;

			cancelButton.Name = "cancelButton";
			cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(778, 9);
			cancelButton.Size = new Size(80, 27);
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;

			tips.AutoPopDelay = 15000;
			tips.InitialDelay = 400;
			tips.ReshowDelay = 100;

			// form
			AutoScaleDimensions = new SizeF(7f, 15f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size(870, 600);
			MinimizeBox = false;
			MinimumSize = new Size(850, 560);
			Name = "ShellSectionEditForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Shell Section";
			Controls.Add(rightPanel);
			Controls.Add(middlePanel);
			Controls.Add(bottomPanel);

			middlePanel.ResumeLayout(false);
			middlePanel.PerformLayout();
			pnlStud.ResumeLayout(false);
			pnlStud.PerformLayout();
			lamTable.ResumeLayout(false);
			grpLamProps.ResumeLayout(false);
			pnlLam.ResumeLayout(false);
			pnlLam.PerformLayout();
			pnlRc.ResumeLayout(false);
			pnlRc.PerformLayout();
			pnlIso.ResumeLayout(false);
			pnlIso.PerformLayout();
			typeFlow.ResumeLayout(false);
			typeFlow.PerformLayout();
			rightPanel.ResumeLayout(false);
			rightPanel.PerformLayout();
			bottomPanel.ResumeLayout(false);
			bottomPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)lamGrid).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
    }
}
