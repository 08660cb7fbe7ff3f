/*
 * Runs one modal load-entry dialog driven by a Spec that the calling command fills in. Ask calls
 * Fill, which copies the Spec into the controls and shows or hides the case row, each value group,
 * the position section and the ticks. OnLoad then lines up the rows and shrinks the form to what
 * is shown. OK reads and checks every shown box, builds a fresh Spec for the caller's Validate,
 * and only if that returns null writes the answers back into the caller's Spec and closes with OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>One dialog for applying a load: a point load, a point torsion, a moment, or a
    /// uniform load along a member. Two groups of three values, two more
    /// <see cref="CheckBox"/>es and where along the member it goes. The group captions, the
    /// rows and which parts show are asked by the command, in the form of a
    /// <see cref="Spec"/>.</summary>
    public partial class LoadForm : Form
    {
        // ============================================================
        //  The ask
        // ============================================================

        /// <summary>What to ask, and the answer filled in afterwards.</summary>
        public sealed class Spec
        {
            public string Title;
            public string Note;
            public bool ShowCase = true;
            public string[] Cases;
            /// <summary>
            /// Index into Cases; after OK it holds the combo's SelectedIndex, which is -1 when no
            /// case was selected.
            /// </summary>
            public int Case;

            // ---- first group, e.g. Force / Torsion / Load (null group: not shown) --------------
            public string UnitA;            // e.g. kN, kN, kN/m
            public string HeadA;
            public string[] RowsA;          // up to three rows; null ones are not shown
            public string[] TipsA;          // a tip for each shown row
            public UnitKind KindA;
            /// <summary>
            /// Holds the values in the units that DisplayUnits.Out converts from for KindA; index i
            /// belongs to row i of RowsA.
            /// </summary>
            public double[] A = new double[3];

            // ---- second group, e.g. Moment / Torsion / Load ------------------------------------
            public string UnitB;
            public string HeadB;
            public string[] RowsB;
            public string[] TipsB;
            public UnitKind KindB;
            public double[] B = new double[3];

            public bool ShowPosition;       // the "Position" group and the two distances
            public bool ShowEnd;            // also a second distance (a uniform load)
            public bool ShowAtClick;        // the "At Click Point" box
            public string StartText = "Start Distance";
            public string StartTip, EndTip, RelativeTip;   // tips for the labels and boxes
            public string RelativeText = "Relative Distances";
            /// <summary>
            /// Fill converts Start to display length units only when it is not Relative.
            /// </summary>
            public double Start;            // in m, or a share of the length when Relative
            public double End;
            public bool Relative;
            public bool AtClick;
            public bool FixedFractions;     // always relative, the Relative tick hidden
            public bool ShowLocal;
            public bool Local;              // local axes, else global
            public bool Add;                // to the load case, else replacing
            public string AddTip = "Adds to the loads already there. Unticked: replaces them.";
            /// <summary>
            /// Gets a new Spec holding only the answers (Case, A, B, Start, End, Relative, AtClick,
            /// Local, Add, ShowPosition, ShowEnd), so captions, Cases and tips are unset there; a
            /// non-null return is shown as a warning and keeps the dialog open.
            /// </summary>
            public Func<Spec, string> Validate;     // null: accept whatever is filled in
        }

        // ============================================================

        private Spec _spec;
        /// <summary>
        /// Element i of each array is row i of its group, the same index used for RowsA/RowsB and
        /// A/B.
        /// </summary>
        private Label[] _aLabel, _aUnit, _bLabel, _bUnit;
        private TextBox[] _aBox, _bBox;

        public LoadForm()
        {
            InitializeComponent();
            _aLabel = new[] { a1Label, a2Label, a3Label };
            _aBox = new[] { a1Box, a2Box, a3Box };
            _aUnit = new[] { a1Unit, a2Unit, a3Unit };
            _bLabel = new[] { b1Label, b2Label, b3Label };
            _bBox = new[] { b1Box, b2Box, b3Box };
            _bUnit = new[] { b1Unit, b2Unit, b3Unit };

            // Only the unit caption changes between "(0–1)" and the length symbol; the typed
            // number is not converted.
            relCheck.CheckedChanged += (_, __) => ShowPositionUnits();
            // While At Click Point is ticked the start row is disabled, because the click position
            // is used instead of the typed distance.
            clickCheck.CheckedChanged += (_, __) =>
                startLabel.Enabled = startUnit.Enabled = startBox.Enabled = !clickCheck.Checked;
        }

        /// <summary>
        /// Fill must run before ShowDialog so that OnLoad finds _spec; the caller's Spec is changed
        /// in place, and only when this returns true.
        /// </summary>
        public static bool Ask(IWin32Window owner, Spec spec)
        {
            using (var form = new LoadForm())
            {
                form.Fill(spec);
                return form.ShowDialog(owner) == DialogResult.OK;
            }
        }

        // ============================================================
        private static string Num(double v) => v.ToString("0.######", CultureInfo.CurrentCulture);

        /// <summary>
        /// An empty box counts as 0 and succeeds; the current culture is tried first, then the
        /// invariant one, so under a comma-decimal culture "1.5" fails the first parse and the
        /// second returns 1.5.
        /// </summary>
        private static bool TryNum(string s, out double v)
        {
            s = s.Trim();
            if (s.Length == 0) { v = 0; return true; }
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

        // ============================================================
        private void Fill(Spec s)
        {
            // Kept for OnLoad, Relayout and the OK handler, which all read the caller's Spec.
            _spec = s;
            Text = s.Title;
            noteLabel.Text = s.Note ?? "";
            FormHelp.Attach(this, noteLabel, false);

            caseCombo.Items.Clear();
            // Cases must not be null, because foreach over it would throw.
            foreach (string c in s.Cases) caseCombo.Items.Add(c);
            // An out-of-range Case leaves the combo with no selection.
            if (s.Case >= 0 && s.Case < caseCombo.Items.Count) caseCombo.SelectedIndex = s.Case;
            tips.SetToolTip(caseCombo, "The load case the load goes into (it becomes the active one).");
            caseLabel.Visible = caseCombo.Visible = s.ShowCase;

            FillGroup(aGroup, s.HeadA, s.RowsA, s.TipsA, s.KindA, s.A,
                _aLabel, _aBox, _aUnit, s.UnitA);
            FillGroup(bGroup, s.HeadB, s.RowsB, s.TipsB, s.KindB, s.B,
                _bLabel, _bBox, _bUnit, s.UnitB);

            // Forcing Relative on the caller's Spec before the boxes are filled makes the
            // distances appear as fractions.
            if (s.FixedFractions) s.Relative = true;
            posGroup.Visible = s.ShowPosition;
            startLabel.Text = s.StartText;
            relCheck.Text = s.RelativeText;
            relCheck.Visible = !s.FixedFractions;
            endLabel.Visible = endBox.Visible = endUnit.Visible = s.ShowEnd;

            // Tips the command asked for go on the distance rows and the Relative tick.
            if (s.StartTip != null) { tips.SetToolTip(startLabel, s.StartTip); tips.SetToolTip(startBox, s.StartTip); }
            if (s.EndTip != null) { tips.SetToolTip(endLabel, s.EndTip); tips.SetToolTip(endBox, s.EndTip); }
            if (s.RelativeTip != null) tips.SetToolTip(relCheck, s.RelativeTip);
            tips.SetToolTip(clickCheck, "Puts the load where you click the member, instead of at the distance above.");

            clickCheck.Visible = s.ShowAtClick;
            relCheck.Checked = s.Relative;
            clickCheck.Checked = s.AtClick;
            startBox.Text = Num(s.Relative ? s.Start : DisplayUnits.Out(s.Start, UnitKind.Length));
            endBox.Text = Num(s.Relative ? s.End : DisplayUnits.Out(s.End, UnitKind.Length));
            // Called directly because assigning relCheck.Checked raises CheckedChanged only when
            // the value actually changes.
            ShowPositionUnits();
            // Repeats the clickCheck handler's rule, but keeps the start row enabled when the
            // click box is hidden, even if AtClick is true.
            startLabel.Enabled = startUnit.Enabled = startBox.Enabled = !s.ShowAtClick || !s.AtClick;

            localCheck.Visible = s.ShowLocal;
            addCheck.Checked = s.Add;
            tips.SetToolTip(addCheck, s.AddTip);
            localCheck.Checked = s.Local;
            tips.SetToolTip(localCheck,
                "x along the member (start → end), y and z the section axes. Unticked: global axes (Z up, negative = down).");
        }

        protected override void OnLoad(EventArgs e)
        {
            // Line up the shown rows of each group, then shut the gaps of what is hidden.
            base.OnLoad(e);
            // Guards against a form that was shown without Fill, where there is nothing to lay
            // out.
            if (_spec == null) return;
            AlignRows(_spec.RowsA, _aLabel, _aBox, _aUnit);
            AlignRows(_spec.RowsB, _bLabel, _bBox, _bUnit);
            Relayout();
        }

        // A row is shown when the command passes a caption for it.
        private static bool Shown(string[] rows, int i) => rows != null && i < rows.Length && rows[i] != null;

        // A design pixel as it comes out on this screen, rounded. The screen's DPI is read through
        // a Graphics of the form (as InputForm does), which every runtime offers.
        private int Gap(int px)
        {
            using var g = CreateGraphics();
            return (int)Math.Round(px * (double)g.DpiX / 96);
        }

        // Show or hide a group and fill its rows.
        private void FillGroup(GroupBox g, string head, string[] rows, string[] tipsText, UnitKind kind, double[] v,
            Label[] lab, TextBox[] box, Label[] unit, string unitText)
        {
            g.Visible = head != null;
            if (head == null) return;
            g.Text = head;
            for (int i = 0; i < 3; i++)
            {
                // A null or short RowsA hides the remaining rows; for example, a two-element array
                // shows rows 0 and 1 only.
                bool shown = Shown(rows, i);
                lab[i].Visible = box[i].Visible = unit[i].Visible = shown;
                if (!shown) continue;

                lab[i].Text = rows[i];
                // Values are shown after DisplayUnits.Out converts them for the group's kind.
                box[i].Text = Num(DisplayUnits.Out(v[i], kind));
                // A null unitText falls back to the unit symbol for the kind.
                unit[i].Text = unitText ?? DisplayUnits.Sym(kind);
                if (tipsText != null && i < tipsText.Length && tipsText[i] != null)
                { tips.SetToolTip(lab[i], tipsText[i]); tips.SetToolTip(box[i], tipsText[i]); }
            }
        }

        /// <summary>
        /// Lines up the shown rows of a group: they take the row places from the top in order, so
        /// hidden rows leave no gap, and the boxes and units start after the widest shown caption.
        /// The group shrinks to its rows and widens to its units; the B group is kept to the right
        /// of the A group, and the form to the right of both.
        /// </summary>
        private void AlignRows(string[] rows, Label[] lab, TextBox[] box, Label[] unit)
        {
            int[] labTop = { lab[0].Top, lab[1].Top, lab[2].Top };
            int[] boxTop = { box[0].Top, box[1].Top, box[2].Top };
            int[] unitTop = { unit[0].Top, unit[1].Top, unit[2].Top };
            int labelRight = 0;
            for (int i = 0; i < 3; i++) if (Shown(rows, i)) labelRight = Math.Max(labelRight, lab[i].Right);
            int shift = Math.Max(0, labelRight + Gap(6) - box[0].Left);
            int k = 0, bottom = 0, right = 0;
            for (int i = 0; i < 3; i++)
            {
                if (!Shown(rows, i)) continue;
                lab[i].Top = labTop[k]; box[i].Top = boxTop[k]; unit[i].Top = unitTop[k];
                box[i].Left += shift; unit[i].Left += shift;
                bottom = box[i].Bottom; right = unit[i].Right;
                k++;
            }
            if (k == 0) return;
            var g = (GroupBox)box[0].Parent;
            g.Height = bottom + Gap(12);
            g.Width = Math.Max(g.Width, right + Gap(10));
            if (bGroup.Left < aGroup.Right + Gap(10)) bGroup.Left = aGroup.Right + Gap(10);
            int need = Math.Max(posGroup.Right, bGroup.Visible ? bGroup.Right : aGroup.Right) + Gap(12);
            if (ClientSize.Width < need) ClientSize = new Size(need, ClientSize.Height);
        }

        /// <summary>
        /// Reads the shown boxes of a group into v, converted from the display units of the kind; an
        /// empty box counts as 0. False (with a warning) at the first box that is not a number.
        /// </summary>
        private bool ReadGroup(string[] rows, UnitKind kind, TextBox[] box, double[] v)
        {
            for (int i = 0; i < 3; i++)
            {
                if (!Shown(rows, i)) continue;
                if (!TryNum(box[i].Text, out double x)) { Bad(box[i], "Type a number."); return false; }
                v[i] = DisplayUnits.In(x, kind);
            }
            return true;
        }

        private void ShowPositionUnits()
        {
            string u = relCheck.Checked ? "(0–1)" : DisplayUnits.Sym(UnitKind.Length);
            startUnit.Text = endUnit.Text = u;
        }

        // Rows hidden shut their gap, and they are given back to the OK row.
        private void Relayout()
        {
            Spec s = _spec;
            bool hasA = s.HeadA != null, hasB = s.HeadB != null;
            if (!s.ShowCase)
            {
                // With no case row, both groups move up by the design gap between the combo top
                // and the group top (46 − 12 = 34 design pixels, as scaled).
                int shut = aGroup.Top - caseCombo.Top;
                aGroup.Top -= shut; bGroup.Top -= shut;
            }
            // Layout runs from the top down: y is where the next section starts, below the groups
            // or, when both are hidden, below the combo.
            int y = hasA || hasB ? aGroup.Bottom + Gap(8) : caseCombo.Bottom + Gap(12);
            // A lone A group is stretched to the Position group's right edge, so it spans the full
            // width.
            if (hasA && !hasB) aGroup.Width = posGroup.Right - aGroup.Left;
            if (s.ShowPosition)
            {
                posGroup.Top = y;
                if (!s.ShowEnd)
                {
                    // Without an end row, the two ticks move up to just below where the end row
                    // sits, and the group's height is set to fit them.
                    relCheck.Top = clickCheck.Top = endBox.Top + Gap(3);
                    posGroup.Height = relCheck.Bottom + Gap(12);
                }
                // With both ticks hidden, the group ends just under the last shown distance box;
                // these are coordinates inside the group.
                if (s.FixedFractions && !s.ShowAtClick)
                    posGroup.Height = (s.ShowEnd ? endBox.Bottom : startBox.Bottom) + Gap(12);
                y = posGroup.Bottom + Gap(8);
            }
            // With no Local Axes tick, the "Add to Existing" tick takes its place, under the section.
            localCheck.Top = addCheck.Top = y + Gap(2);
            if (!s.ShowLocal) addCheck.Left = localCheck.Left;
            cancelButton.Top = okButton.Top = localCheck.Bottom + Gap(12);
            // Only the height changes; the form shrinks to end just under the buttons.
            ClientSize = new Size(ClientSize.Width, okButton.Bottom + Gap(12));
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Spec s = _spec;
            bool hasA = s.HeadA != null, hasB = s.HeadB != null;
            var a = new double[3];
            var b = new double[3];
            // A hidden group passes null rows; reading stops at the first failure, and because
            // DialogResult stays unset the dialog stays open.
            if (!ReadGroup(hasA ? s.RowsA : null, s.KindA, _aBox, a)) return;
            if (!ReadGroup(hasB ? s.RowsB : null, s.KindB, _bBox, b)) return;

            // Without a Position section, the caller's Start and End pass through unchanged.
            double start = s.Start, end = s.End;
            bool rel = relCheck.Checked;
            if (s.ShowPosition)
            {
                if (!ReadDistance(startBox, rel, out start)) return;
                if (s.ShowEnd && !ReadDistance(endBox, rel, out end)) return;
            }

            var r = new Spec
            {
                Case = caseCombo.SelectedIndex, A = a, B = b,
                Start = start, End = end, Relative = rel, AtClick = clickCheck.Checked,
                Local = localCheck.Checked, Add = addCheck.Checked,
                ShowPosition = s.ShowPosition, ShowEnd = s.ShowEnd,
            };
            // Validate runs only after every box has parsed, so it always sees numbers.
            string why = s.Validate?.Invoke(r);
            if (why != null)
            {
                MessageBox.Show(this, why, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            s.Case = r.Case;
            // Values are copied into the caller's own arrays, which must hold at least three
            // elements; a hidden group keeps its old values.
            if (hasA) Array.Copy(a, s.A, 3);
            if (hasB) Array.Copy(b, s.B, 3);
            s.Start = start;
            s.End = end;
            s.Relative = rel;
            s.AtClick = r.AtClick;
            s.Local = r.Local;
            s.Add = r.Add;
            // Setting DialogResult on a modal form closes it, so Ask returns true.
            DialogResult = DialogResult.OK;
        }

        private bool ReadDistance(TextBox box, bool rel, out double v)
        {
            // Negative values are rejected and an empty box counts as 0; there is no upper limit
            // here, so a relative 1.5 passes this check.
            if (!TryNum(box.Text, out v) || v < 0) { Bad(box, "Type a distance ≥ 0."); v = 0; return false; }
            // Absolute distances go back to stored length units through DisplayUnits.In, while
            // fractions are kept as typed.
            v = rel ? v : DisplayUnits.In(v, UnitKind.Length);
            return true;
        }

        private void Bad(TextBox box, string text)
        {
            MessageBox.Show(this, text, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Focusing the bad box and selecting its text lets the user type over it straight
            // away.
            box.Focus(); box.SelectAll();
        }

        // ============================================================
        //  Dispose + InitializeComponent
        // ============================================================

        private Label caseLabel;
        private ComboBox caseCombo;
        private GroupBox aGroup;
        private Label a1Label; private TextBox a1Box; private Label a1Unit;
        private Label a2Label; private TextBox a2Box; private Label a2Unit;
        private Label a3Label; private TextBox a3Box; private Label a3Unit;
        private GroupBox bGroup;
        private Label b1Label; private TextBox b1Box; private Label b1Unit;
        private Label b2Label; private TextBox b2Box; private Label b2Unit;
        private Label b3Label; private TextBox b3Box; private Label b3Unit;
        private GroupBox posGroup;
        private Label startLabel; private TextBox startBox; private Label startUnit;
        private Label endLabel; private TextBox endBox; private Label endUnit;
        private CheckBox relCheck, clickCheck;
        private CheckBox localCheck;
        private CheckBox addCheck;
        private Label noteLabel;
        private Button okButton;
        private Button cancelButton;
        /// <summary>
        /// Created with the components container, so Dispose releases it together with the form.
        /// </summary>
        private ToolTip tips;

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Disposes the components container, which holds the tooltip, before the base form cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        { if (disposing && (components != null)) components.Dispose(); base.Dispose(disposing); }

        /// <summary>
        /// The positions here are the design layout at 96 DPI, which Relayout later moves and
        /// resizes for the chosen Spec.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            caseLabel = new Label();
            caseCombo = new ComboBox();
            aGroup = new GroupBox();
            a1Label = new Label(); a1Box = new TextBox(); a1Unit = new Label();
            a2Label = new Label(); a2Box = new TextBox(); a2Unit = new Label();
            a3Label = new Label(); a3Box = new TextBox(); a3Unit = new Label();
            bGroup = new GroupBox();
            b1Label = new Label(); b1Box = new TextBox(); b1Unit = new Label();
            b2Label = new Label(); b2Box = new TextBox(); b2Unit = new Label();
            b3Label = new Label(); b3Box = new TextBox(); b3Unit = new Label();
            posGroup = new GroupBox();
            startLabel = new Label(); startBox = new TextBox(); startUnit = new Label();
            endLabel = new Label(); endBox = new TextBox(); endUnit = new Label();
            relCheck = new CheckBox(); clickCheck = new CheckBox();
            localCheck = new CheckBox();
            addCheck = new CheckBox();
            noteLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            aGroup.SuspendLayout();
            bGroup.SuspendLayout();
            posGroup.SuspendLayout();
            SuspendLayout();
            // 
            // caseLabel
            // 
            caseLabel.AutoSize = true;
            caseLabel.Location = new Point(12, 16);
            caseLabel.Name = "caseLabel";
            caseLabel.Size = new Size(58, 15);
            caseLabel.Text = "Load Case";
            // 
            // caseCombo
            // 
            caseCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            caseCombo.Location = new Point(90, 12);
            caseCombo.Name = "caseCombo";
            caseCombo.Size = new Size(332, 23);
            // 
            // aGroup
            // 
            aGroup.Location = new Point(12, 46);
            aGroup.Name = "aGroup";
            aGroup.Size = new Size(200, 120);
            aGroup.TabStop = false;
            aGroup.Text = "Force";
            // 
            // a1Label / a1Box / a1Unit
            // 
            a1Label.AutoSize = true;
            a1Label.Location = new Point(10, 27);
            a1Label.Name = "a1Label";
            a1Label.Size = new Size(30, 15);
            a1Label.Text = "Fx";   // the command re-fills its rows
            a1Box.Location = new Point(48, 24);
            a1Box.Name = "a1Box";
            a1Box.Size = new Size(80, 23);
            a1Box.TextAlign = HorizontalAlignment.Center;
            a1Unit.AutoSize = true;
            a1Unit.Location = new Point(132, 27);
            a1Unit.Name = "a1Unit";
            a1Unit.Size = new Size(40, 15);
            a1Unit.Text = "kN";
            // 
            // a2Label / a2Box / a2Unit
            // 
            a2Label.AutoSize = true;
            a2Label.Location = new Point(10, 59);
            a2Label.Name = "a2Label";
            a2Label.Size = new Size(30, 15);
            a2Label.Text = "Fy";   // the command re-fills its rows
            a2Box.Location = new Point(48, 56);
            a2Box.Name = "a2Box";
            a2Box.Size = new Size(80, 23);
            a2Box.TextAlign = HorizontalAlignment.Center;
            a2Unit.AutoSize = true;
            a2Unit.Location = new Point(132, 59);
            a2Unit.Name = "a2Unit";
            a2Unit.Size = new Size(40, 15);
            a2Unit.Text = "kN";
            // 
            // a3Label / a3Box / a3Unit
            // 
            a3Label.AutoSize = true;
            a3Label.Location = new Point(10, 91);
            a3Label.Name = "a3Label";
            a3Label.Size = new Size(30, 15);
            a3Label.Text = "Fz";   // the command re-fills its rows
            a3Box.Location = new Point(48, 88);
            a3Box.Name = "a3Box";
            a3Box.Size = new Size(80, 23);
            a3Box.TextAlign = HorizontalAlignment.Center;
            a3Unit.AutoSize = true;
            a3Unit.Location = new Point(132, 91);
            a3Unit.Name = "a3Unit";
            a3Unit.Size = new Size(40, 15);
            a3Unit.Text = "kN";
            // 
            // bGroup
            // 
            bGroup.Location = new Point(222, 46);
            bGroup.Name = "bGroup";
            bGroup.Size = new Size(200, 120);
            bGroup.TabStop = false;
            bGroup.Text = "Moment";
            // 
            // b1Label / b1Box / b1Unit
            // 
            b1Label.AutoSize = true;
            b1Label.Location = new Point(10, 27);
            b1Label.Name = "b1Label";
            b1Label.Size = new Size(30, 15);
            b1Label.Text = "Mx";   // the command re-fills its rows
            b1Box.Location = new Point(48, 24);
            b1Box.Name = "b1Box";
            b1Box.Size = new Size(80, 23);
            b1Box.TextAlign = HorizontalAlignment.Center;
            b1Unit.AutoSize = true;
            b1Unit.Location = new Point(132, 27);
            b1Unit.Name = "b1Unit";
            b1Unit.Size = new Size(40, 15);
            b1Unit.Text = "kN";
            // 
            // b2Label / b2Box / b2Unit
            // 
            b2Label.AutoSize = true;
            b2Label.Location = new Point(10, 59);
            b2Label.Name = "b2Label";
            b2Label.Size = new Size(30, 15);
            b2Label.Text = "My";   // the command re-fills its rows
            b2Box.Location = new Point(48, 56);
            b2Box.Name = "b2Box";
            b2Box.Size = new Size(80, 23);
            b2Box.TextAlign = HorizontalAlignment.Center;
            b2Unit.AutoSize = true;
            b2Unit.Location = new Point(132, 59);
            b2Unit.Name = "b2Unit";
            b2Unit.Size = new Size(40, 15);
            b2Unit.Text = "kN";
            // 
            // b3Label / b3Box / b3Unit
            // 
            b3Label.AutoSize = true;
            b3Label.Location = new Point(10, 91);
            b3Label.Name = "b3Label";
            b3Label.Size = new Size(30, 15);
            b3Label.Text = "Mz";   // the command re-fills its rows
            b3Box.Location = new Point(48, 88);
            b3Box.Name = "b3Box";
            b3Box.Size = new Size(80, 23);
            b3Box.TextAlign = HorizontalAlignment.Center;
            b3Unit.AutoSize = true;
            b3Unit.Location = new Point(132, 91);
            b3Unit.Name = "b3Unit";
            b3Unit.Size = new Size(40, 15);
            b3Unit.Text = "kN";
            // 
            // posGroup
            // 
            posGroup.Location = new Point(12, 174);
            posGroup.Name = "posGroup";
            posGroup.Size = new Size(410, 118);
            posGroup.TabStop = false;
            posGroup.Text = "Position";
            // 
            // startLabel / startBox / startUnit
            // 
            startLabel.AutoSize = true;
            startLabel.Location = new Point(10, 27);
            startLabel.Name = "startLabel";
            startLabel.Size = new Size(90, 15);
            startLabel.Text = "Start Distance";   // the command re-fills its text
            startBox.Location = new Point(110, 24);
            startBox.Name = "startBox";
            startBox.Size = new Size(80, 23);
            startBox.TextAlign = HorizontalAlignment.Center;
            startUnit.AutoSize = true;
            startUnit.Location = new Point(194, 27);
            startUnit.Name = "startUnit";
            startUnit.Size = new Size(30, 15);
            startUnit.Text = "m";
            // 
            // endLabel / endBox / endUnit
            // 
            endLabel.AutoSize = true;
            endLabel.Location = new Point(10, 59);
            endLabel.Name = "endLabel";
            endLabel.Size = new Size(90, 15);
            endLabel.Text = "End Distance";
            endBox.Location = new Point(110, 56);
            endBox.Name = "endBox";
            endBox.Size = new Size(80, 23);
            endBox.TextAlign = HorizontalAlignment.Center;
            endUnit.AutoSize = true;
            endUnit.Location = new Point(194, 59);
            endUnit.Name = "endUnit";
            endUnit.Size = new Size(30, 15);
            endUnit.Text = "m";
            // 
            // relCheck
            // 
            relCheck.AutoSize = true;
            relCheck.Location = new Point(10, 88);
            relCheck.Name = "relCheck";
            relCheck.Size = new Size(120, 19);
            relCheck.Text = "Relative Distances";
            relCheck.UseVisualStyleBackColor = true;
            // 
            // clickCheck
            // 
            clickCheck.AutoSize = true;
            clickCheck.Location = new Point(200, 88);
            clickCheck.Name = "clickCheck";
            clickCheck.Size = new Size(120, 19);
            clickCheck.Text = "At Click Point";
            clickCheck.UseVisualStyleBackColor = true;
            // 
            // localCheck (and addCheck, in its place when local is off)
            // 
            localCheck.AutoSize = true;
            localCheck.Location = new Point(14, 302);
            localCheck.Name = "localCheck";
            localCheck.Size = new Size(120, 19);
            localCheck.Text = "Local Axes";
            localCheck.UseVisualStyleBackColor = true;
            addCheck.AutoSize = true;
            addCheck.Location = new Point(150, 302);
            addCheck.Name = "addCheck";
            addCheck.Size = new Size(120, 19);
            addCheck.Text = "Add to Existing";
            addCheck.UseVisualStyleBackColor = true;
            // 
            // noteLabel
            // 
            noteLabel.Location = new Point(12, 330);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new Size(200, 15);
            noteLabel.Visible = false;
            // 
            // okButton
            // 
            okButton.Location = new Point(250, 334);
            okButton.Name = "okButton";
            okButton.Size = new Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OkButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.Location = new Point(342, 334);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;
            // 
            // the rows into their groups
            //
            aGroup.Controls.Add(a1Label); aGroup.Controls.Add(a1Box); aGroup.Controls.Add(a1Unit);
            aGroup.Controls.Add(a2Label); aGroup.Controls.Add(a2Box); aGroup.Controls.Add(a2Unit);
            aGroup.Controls.Add(a3Label); aGroup.Controls.Add(a3Box); aGroup.Controls.Add(a3Unit);
            bGroup.Controls.Add(b1Label); bGroup.Controls.Add(b1Box); bGroup.Controls.Add(b1Unit);
            bGroup.Controls.Add(b2Label); bGroup.Controls.Add(b2Box); bGroup.Controls.Add(b2Unit);
            bGroup.Controls.Add(b3Label); bGroup.Controls.Add(b3Box); bGroup.Controls.Add(b3Unit);
            posGroup.Controls.Add(startLabel); posGroup.Controls.Add(startBox); posGroup.Controls.Add(startUnit);
            posGroup.Controls.Add(endLabel); posGroup.Controls.Add(endBox); posGroup.Controls.Add(endUnit);
            posGroup.Controls.Add(relCheck); posGroup.Controls.Add(clickCheck);
            tips.AutoPopDelay = 15000; tips.InitialDelay = 400; tips.ReshowDelay = 100;
            // 
            // LoadForm
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(434, 373);
            Controls.Add(caseLabel);
            Controls.Add(caseCombo);
            Controls.Add(aGroup);
            Controls.Add(bGroup);
            Controls.Add(posGroup);
            Controls.Add(localCheck);
            Controls.Add(addCheck);
            Controls.Add(noteLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoadForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Point Load";   // the command re-fills its title
            aGroup.ResumeLayout(false);
            aGroup.PerformLayout();
            bGroup.ResumeLayout(false);
            bGroup.PerformLayout();
            posGroup.ResumeLayout(false);
            posGroup.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
