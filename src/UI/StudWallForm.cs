/*
 * Edits a shell section's stud wall settings in a modal dialog. The private constructor lists the
 * model's rectangular timber sections as stud choices. It then fills every control from the
 * section in the display's small unit: inches when lengths are shown in inches or feet, otherwise
 * millimetres. While _loading is set, validation is held off. Each control change runs
 * UpdateState, which greys the inputs, checks them through Problem and enables OK. Only when the
 * dialog closes with OK does Edit call Store, which converts the fields back to metres and kN/m
 * and writes them, with the derived shell thickness, into the section.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.Materials;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// A timber stud wall (AWC SDPWS Section 4.3.2): the shell stiffness comes from
    /// the sheathing (Ga) and the studs are made as members of the model.
    /// The area is the sheathing: its thickness (faces × sheathing) and its stiffness
    /// (Ga) stay on the shell section, and the studs carry the gravity load.
    /// </summary>
    public partial class StudWallForm : Form
    {
        /// <summary>
        /// Metres per inch; Small and SmallIn divide or multiply by it, so 16 in of spacing is
        /// stored as 0.4064 m.
        /// </summary>
        const double Inch = 0.0254;
        /// <summary>
        /// Ga is stored in kN/m but shown in kip/in or kN/mm: 20 kip/in is stored as about 3502.5
        /// kN/m, and 3.5 kN/mm as 3500 kN/m.
        /// </summary>
        const double KipPerInch = 175.1268346456693;   // kN/m per kip/in

        /// <summary>
        /// Changed in place and only by Store after OK, so Cancel leaves the section as it was.
        /// </summary>
        readonly ShellSection _section;
        readonly bool _us;
        bool _loading;
        /// <summary>
        /// Kept in the same order as cboStud's items, so a combo index picks the stud section
        /// directly.
        /// </summary>
        readonly List<Section> _studs = new List<Section>();

        public StudWallForm()
        {
            InitializeComponent();
        }

        StudWallForm(DrawingModel model, ShellSection section) : this()
        {
            _section = section;
            var unit = DisplayUnits.Shown.Length;
            // A feet display counts as US too, so its small unit is inches.
            _us = unit == LengthUnit.inch || unit == LengthUnit.ft;
            // Every control set below fires Field_Changed; this flag keeps UpdateState from
            // running on half-filled fields until the single call at the end.
            _loading = true;

            // Wood studs are rectangular timber sections; built-up posts are left out.
            foreach (var s in model.Sections)
            {
                var m = model.GetMaterial(s.MaterialId);
                // Sections whose material cannot be found are skipped, as are names starting with
                // "2-" or "3-".
                if (s.Shape == SectionShape.Rectangle && m != null && m.Type == MaterialType.Timber && !IsBuiltUpName(s.Name))
                {
                    _studs.Add(s);
                    cboStud.Items.Add(s.Name);
                }
            }
            cboEndStuds.Items.AddRange(new object[] { "Single", "Double", "Triple" });
            cboFaces.Items.AddRange(new object[] { "One face", "Both faces" });

            unitSpacing.Text = unitSheathing.Text = _us ? "in" : "mm";
            unitGa.Text = _us ? "kip/in" : "kN/mm";
            unitStud.Text = unitEndStuds.Text = unitFaces.Text = "";

            chkStudWall.Checked = section.StudWall;
            // FindIndex gives -1 when the stored stud section is not in the list, which clears the
            // selection; the next line then falls back to the first stud.
            cboStud.SelectedIndex = _studs.FindIndex(s => s.Id == section.StudSectionId);
            if (cboStud.SelectedIndex < 0 && _studs.Count > 0) cboStud.SelectedIndex = 0;
            txtSpacing.Text = Num(Small(section.StudSpacing));
            // Clamps EndStuds to 1..3 before turning it into an index: a stored 0 shows Single,
            // and 5 shows Triple.
            cboEndStuds.SelectedIndex = Math.Max(1, Math.Min(3, section.EndStuds)) - 1;
            txtSheathing.Text = Num(Small(section.SheathingThickness));
            // Any count of two or more shows as both faces.
            cboFaces.SelectedIndex = section.SheathedFaces < 2 ? 0 : 1;
            // Converts the stored kN/m back to the shown unit: 3500 kN/m shows as 3.5 kN/mm.
            txtGa.Text = Num(section.Ga / (_us ? KipPerInch : 1000));
            chkPlates.Checked = section.Plates;

            _loading = false;
            FormHelp.Attach(this, noteLabel, false);
            UpdateState();
        }

        /// <summary>Edit the shell section as a stud wall.</summary>
        public static bool Edit(IWin32Window owner, DrawingModel model, ShellSection section)
        {
            using var form = new StudWallForm(model, section);
            if (form.ShowDialog(owner) != DialogResult.OK) return false;
            form.Store();
            return true;
        }

        void Field_Changed(object sender, EventArgs e)
        {
            if (!_loading) UpdateState();
        }

        /// <summary>Greys out the stud fields while the section is not a stud wall.</summary>
        void UpdateState()
        {
            bool studwall = chkStudWall.Checked;
            foreach (Control c in new Control[] { cboStud, txtSpacing, cboEndStuds, txtSheathing, cboFaces, txtGa, chkPlates })
                c.Enabled = studwall;

            string problem = Problem();
            // OK stays available while the box is unchecked, even if the fields are invalid, so a
            // section can always be turned back into an ordinary shell.
            okButton.Enabled = problem == null || !studwall;
            if (!studwall)
            {
                infoLabel.Text = "Not a stud wall: the section is an ordinary shell.";
                return;
            }
            if (problem != null) { infoLabel.Text = problem; return; }

            // With 15/32 on both faces, 0.46875 in becomes about 0.0119 m, is doubled to about
            // 0.0238 m, and is shown as 0.9375 in.
            double thickness = SmallIn(Value(txtSheathing)) * (cboFaces.SelectedIndex + 1);
            infoLabel.Text = $"Shell thickness {Num(Small(thickness))} {(_us ? "in" : "mm")} " +
                $"({cboFaces.SelectedIndex + 1} × sheathing). " +
                "Studs are made when you press OK.";
        }

        /// <summary>The thing that keeps this form from working, or null when it can.</summary>
        string Problem()
        {
            if (_studs.Count == 0) return "No timber rectangle in Sections: add a stud section (e.g. 2X6) first.";
            if (cboStud.SelectedIndex < 0) return "Choose the stud section.";
            // Written as !(x > 0) so that a NaN from an unreadable field also fails, since every
            // comparison with NaN is false.
            if (!(Value(txtSpacing) > 0)) return "Type the stud spacing.";
            if (!(Value(txtSheathing) > 0)) return "Type the sheathing thickness.";
            // Zero is accepted here, unlike spacing and thickness.
            if (!(Value(txtGa) >= 0)) return "Type Ga (0 = use the material E).";
            return null;
        }

        void Store()
        {
            _section.StudWall = chkStudWall.Checked;
            // Unchecking keeps the earlier stud values on the section and leaves its thickness and
            // kind untouched.
            if (!_section.StudWall) return;

            // The index is valid here because OK is enabled for a stud wall only when Problem
            // finds a selected stud.
            _section.StudSectionId = _studs[cboStud.SelectedIndex].Id;
            _section.StudSpacing = SmallIn(Value(txtSpacing));
            _section.EndStuds = cboEndStuds.SelectedIndex + 1;
            _section.SheathingThickness = SmallIn(Value(txtSheathing));
            _section.SheathedFaces = cboFaces.SelectedIndex + 1;
            _section.Ga = Value(txtGa) * (_us ? KipPerInch : 1000);
            _section.Plates = chkPlates.Checked;

            // The shell is the panel (the studs are written from this).
            _section.Thickness = _section.SheathedFaces * _section.SheathingThickness;
            _section.Kind = ShellKind.Membrane;
        }

        /// <summary>Metres → the small unit in use (inches or millimetres).</summary>
        double Small(double m) => _us ? m / Inch : m * 1000;

        /// <summary>The small unit in use (inches or millimetres) → metres.</summary>
        double SmallIn(double v) => _us ? v * Inch : v / 1000;

        /// <summary>
        /// Reads a field as a plain number or a fraction n/d, giving NaN when neither can be read.
        /// </summary>
        static double Value(TextBox box)
        {
            // 15/32 is a sheathing thickness; a fraction is a number.
            string s = (box.Text ?? "").Trim();
            int slash = s.IndexOf('/');
            // A leading slash, a zero denominator or an unreadable half falls through to parsing
            // the whole text.
            if (slash > 0 &&
                GridSystem.TryParseNumber(s.Substring(0, slash), out double n) &&
                GridSystem.TryParseNumber(s.Substring(slash + 1), out double d) && d != 0)
                return n / d;
            return GridSystem.TryParseNumber(s, out double v) ? v : double.NaN;
        }

        /// <summary>
        /// Uses invariant culture and up to four decimals with trailing zeros dropped, so 16.0
        /// shows as "16".
        /// </summary>
        static string Num(double v) => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>True for a built-up section's name (2-… or 3-…), which is not a single stud.</summary>
        static bool IsBuiltUpName(string name) =>
            name != null && name.Length > 2 && (name.StartsWith("2-") || name.StartsWith("3-"));
    }
}
