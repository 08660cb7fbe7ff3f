/*
 * Lets the engineer pick the steel design code and method, the stability method and the composite
 * panel factors, and hands them back as a Choice. Pick builds the dialog from the current settings
 * and shows it modally, then reads the steel selection through the parallel Codes and Methods
 * arrays. UpdateNotes runs whenever the steel selection or the composite factors change. It
 * rewrites the explanatory labels and the cold-formed entry, and it enables the stability chooser
 * only where that setting applies. The aluminum, timber and concrete boxes each hold one fixed
 * entry and are never read back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// "Design → Codes" — the codes Check (F6) uses for every member and area of each
    /// material. Each material has one chosen code: any AISC/ECP ASD or LRFD pair for
    /// steel, AISI S100-24 for cold-formed steel, ADM 2020 for aluminum, NDS 2024 for
    /// timber and ACI 318-25 for concrete. Saved with the Model.
    /// </summary>
    public class DesignCodesForm : Form
    {
        /// <summary>
        /// Codes and Methods are parallel to the items of cboSteel. Entry i of both arrays
        /// describes combo item i, so adding a steel option means inserting at the same index in
        /// all three lists.
        /// </summary>
        private static readonly SteelDesignCode[] Codes =
            { SteelDesignCode.Aisc360, SteelDesignCode.Aisc360, SteelDesignCode.Ecp205,
              SteelDesignCode.Ecp205, SteelDesignCode.Ecp205_2007, SteelDesignCode.Ecp205_2001 };
        private static readonly SteelDesignMethod[] Methods =
            { SteelDesignMethod.Lrfd, SteelDesignMethod.Asd, SteelDesignMethod.Lrfd,
              SteelDesignMethod.Asd, SteelDesignMethod.Lrfd, SteelDesignMethod.Asd };

        private Label lblIntro;
        private Label lblSteel;
        private ComboBox cboSteel;
        private Label lblSteelNote;
        private Label lblStability;
        private ComboBox cboStability;
        private Label lblColdFormed;
        private ComboBox cboColdFormed;
        private Label lblAluminum;
        private ComboBox cboAluminum;
        private Label lblTimber;
        private ComboBox cboTimber;
        private Label lblConcrete;
        private ComboBox cboConcrete;
        private Label lblComposite;
        private Button btnComposite;
        private Label lblCompositeNote;
        private Label lblOthers;
        private Label lblCombos;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// Working copy of the composite factors, replaced by the result of each accepted edit and
        /// returned in Choice when OK is pressed.
        /// </summary>
        private CompositeDesignFactors _composite = new CompositeDesignFactors();
        private System.ComponentModel.IContainer components = null;

        /// <summary>What the user chose (null from Pick when Cancel was pressed).</summary>
        public sealed class Choice
        {
            public SteelDesignCode Code;
            public SteelDesignMethod Method;
            public SteelStabilityMethod Stability;
            public CompositeDesignFactors Composite;
        }

        public DesignCodesForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finds the combo index for a stored code and method: first the exact pair, then the first
        /// entry with the same code, else 0. For example, Ecp205_2007 with Asd has no exact pair
        /// and gives 4, the LRFD entry.
        /// </summary>
        private static int IndexOf(SteelDesignCode code, SteelDesignMethod method)
        {
            for (int i = 0; i < Codes.Length; i++)
                if (Codes[i] == code && Methods[i] == method) return i;
            for (int i = 0; i < Codes.Length; i++)
                if (Codes[i] == code) return i;
            return 0;
        }

        private DesignCodesForm(SteelDesignCode steel, SteelDesignMethod method,
                                SteelStabilityMethod stability, CompositeDesignFactors composite) : this()
        {
            // A null argument becomes default factors, and this must be set before the selection
            // lines below because they trigger UpdateNotes, which reads _composite.
            _composite = (composite ?? new CompositeDesignFactors()).Clone();
            // Relies on the SteelStabilityMethod values matching the order of the three
            // cboStability items.
            cboStability.SelectedIndex = (int)stability;
            // Changing SelectedIndex from -1 raises SelectedIndexChanged, so UpdateNotes already
            // runs here.
            cboSteel.SelectedIndex = IndexOf(steel, method);
            // The single-entry boxes are shown with their only item selected.
            cboColdFormed.SelectedIndex = 0;
            cboAluminum.SelectedIndex = 0;
            cboTimber.SelectedIndex = 0;
            cboConcrete.SelectedIndex = 0;
            // Runs again so the notes are filled even when no selection-change event was raised.
            UpdateNotes();
        }

        /// <summary>
        /// Shows the dialog with the given current choice and returns the user's
        /// choice, or null when Cancel was pressed.
        /// </summary>
        public static Choice Pick(IWin32Window owner, SteelDesignCode steel, SteelDesignMethod method,
                                  SteelStabilityMethod stability, CompositeDesignFactors composite)
        {
            using (DesignCodesForm f = new DesignCodesForm(steel, method, stability, composite))
            {
                // Any result other than OK, including closing the window, yields null, and the
                // caller's settings stay as they were.
                if (f.ShowDialog(owner) != DialogResult.OK) return null;
                // Math.Max turns a -1 (no selection) into the first entry, AISC 360 LRFD.
                int i = Math.Max(0, f.cboSteel.SelectedIndex);
                return new Choice
                {
                    Code = Codes[i],
                    Method = Methods[i],
                    Stability = (SteelStabilityMethod)Math.Max(0, f.cboStability.SelectedIndex),
                    Composite = f._composite
                };
            }
        }

        private void CboSteel_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateNotes();
        }

        private void BtnComposite_Click(object sender, EventArgs e)
        {
            // Edit returns null when that dialog is cancelled, and then the current factors are
            // kept.
            var cf = CompositeFactorsForm.Edit(this, _composite);
            if (cf == null) return;
            _composite = cf;
            UpdateNotes();
        }

        private void UpdateNotes()
        {
            // Clamped the same way as in Pick so the arrays are never indexed with -1.
            int i = Math.Max(0, cboSteel.SelectedIndex);
            lblCompositeNote.Text = $"\"{_composite.Name}\", {CompositeDesignFactors.CriterionName(_composite.Criterion)}, "
                + (Methods[i] == SteelDesignMethod.Asd ? "ASD (Ω)" : "LRFD (φ)")
                + " as the steel method"
                + (_composite.AllFactorsOne ? " – factors not set (all 1.0)" : "");
            // The stability chooser applies only to AISC 360 and ECP 205-2026.
            cboStability.Enabled = lblStability.Enabled =
                Codes[i] == SteelDesignCode.Aisc360 || Codes[i] == SteelDesignCode.Ecp205;

            // These flags choose between the four steel note texts and the combination code names
            // below.
            bool ecp2026 = Codes[i] == SteelDesignCode.Ecp205;
            bool ecp2007 = Codes[i] == SteelDesignCode.Ecp205_2007;
            bool ecp2001 = Codes[i] == SteelDesignCode.Ecp205_2001;
            bool asd = Methods[i] == SteelDesignMethod.Asd;
            string methodNote = asd
                ? "ASD: Rn/Ω with the ASD combinations (second-order analysis at 1.6 × the ASD loads)"
                : "LRFD: φRn with the strength combinations";
            // Only AISC 360 and ECP 205-2026 add stability guidance to the method note; the older
            // ECP codes get none.
            if (Codes[i] == SteelDesignCode.Aisc360) methodNote += ". Design needs a P-Δ analysis (Analysis tab); Stability below: Direct Analysis or Effective Length Method";
            else if (Codes[i] == SteelDesignCode.Ecp205) methodNote += ". With P-Δ on, Stability below: Direct Analysis (§3.5.1) or Effective Length Method (§3.5.2); with P-Δ off the multiplier A of §3.6.2.1";
            lblSteelNote.Text = ecp2001
                ? "Egyptian Code of Practice for Steel Construction, Allowable Stress Design, Ministerial Decree 279-2001 (2008 edition). Actual stresses against the allowable stresses: Ft = 0.58Fy, qall = 0.35Fy, Fc of Eq. 2.11/2.15, Fb = 0.64 / 0.72 / 0.58Fy with lateral torsional buckling; Case II (wind, earthquake) + 20%. Analysis at the working loads. ASD only."
                : ecp2007
                    ? "Egyptian Code of Practice for Steel Construction, LRFD, Ministerial Decree 359-2007 (2008 edition). Compact, noncompact and slender sections (Table 2.12); φ = 0.85 tension yielding / 0.70 fracture, 0.80 compression, 0.85 bending and shear; slenderness limits of Table 2.3. LRFD only."
                    : (ecp2026
                        ? "Egyptian Code of Practice for Steel Construction, July 2026 edition. Compact, noncompact and slender sections; slenderness limits of Table 3.1; E = 205,000 MPa (presets ECP S235 … S500). "
                        : "AISC Specification for Structural Steel Buildings. Compact, noncompact and slender sections. ")
                    + methodNote + ".";

            // For example, ECP 205-2026 with ASD gives §2.3.2 (ASD), and AISC 360 with LRFD gives
            // ASCE 7-22 §2.3 (LRFD).
            string ccCode = ecp2001 ? "ECP 205-2001 §2.2 (ASD, Case I / Case II)"
                : ecp2007 ? "ECP 205-2007 §1.4.1 (LRFD)"
                : ecp2026 ? (asd ? "ECP 205-2026 §2.3.2 (ASD)" : "ECP 205-2026 §2.3.1 (LRFD)")
                : (asd ? "ASCE 7-22 §2.4 (ASD)" : "ASCE 7-22 §2.3 (LRFD)");
            // The cold-formed code follows the steel code: ECP 205-2026 Chapter 17,
            // ECP 205-2007 Chapter 13, ECP 205-2001 Chapter 11 (allowable stresses),
            // AISI S100-24 for the AISC codes.
            cboColdFormed.Items[0] = ecp2001
                ? "ECP 205-2001 Chapter 11 (ASD, as the steel code)"
                : ecp2007
                    ? "ECP 205-2007 Chapter 13 (LRFD, as the steel code)"
                    : (ecp2026 ? "ECP 205-2026 Chapter 17 " : "AISI S100-24 ") + (asd ? "(ASD, as the steel code)" : "(LRFD, as the steel code)");
            // Makes sure the only item is selected again after its text has been replaced.
            if (cboColdFormed.SelectedIndex < 0) cboColdFormed.SelectedIndex = 0;
            // For ASD the text also says that LRFD combinations are added for the other materials
            // and for areas.
            lblCombos.Text = "Load combinations: Load cases → Generate makes the " + ccCode + " combinations"
                + (asd ? " (plus LRFD ones when concrete, aluminum, timber or areas are designed)" : "")
                + ". Combinations already in the Model are not changed.";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of the cboSteel items must match Codes and Methods, and the order of the
        /// cboStability items must match the SteelStabilityMethod values.
        /// </summary>
        private void InitializeComponent()
        {
            lblIntro = new Label();
            lblSteel = new Label();
            cboSteel = new ComboBox();
            lblSteelNote = new Label();
            lblStability = new Label();
            cboStability = new ComboBox();
            lblColdFormed = new Label();
            cboColdFormed = new ComboBox();
            lblAluminum = new Label();
            cboAluminum = new ComboBox();
            lblTimber = new Label();
            cboTimber = new ComboBox();
            lblConcrete = new Label();
            cboConcrete = new ComboBox();
            lblComposite = new Label();
            btnComposite = new Button();
            lblCompositeNote = new Label();
            lblOthers = new Label();
            lblCombos = new Label();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();

            lblIntro.Location = new Point(12, 10);
            lblIntro.Name = "lblIntro";
            lblIntro.Size = new Size(496, 34);
            lblIntro.TabIndex = 0;
            lblIntro.Text = "The codes Design → Check (F6) uses for the members and areas of each material. They are saved with the Model; changing them keeps the analysis results.";

            lblSteel.AutoSize = true;
            lblSteel.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            lblSteel.Location = new Point(12, 57);
            lblSteel.Name = "lblSteel";
            lblSteel.Size = new Size(36, 15);
            lblSteel.TabIndex = 1;
            lblSteel.Text = "Steel";

            cboSteel.DropDownStyle = ComboBoxStyle.DropDownList;
            cboSteel.FormattingEnabled = true;
            cboSteel.Items.AddRange(new object[] { "AISC 360-22 (LRFD)", "AISC 360-22 (ASD)", "ECP 205-2026 (LRFD)", "ECP 205-2026 (ASD)", "ECP 205-2007 (LRFD)", "ECP 205-2001 (ASD)" });
            cboSteel.Location = new Point(110, 54);
            cboSteel.Name = "cboSteel";
            cboSteel.Size = new Size(398, 23);
            cboSteel.TabIndex = 2;
            cboSteel.SelectedIndexChanged += CboSteel_SelectedIndexChanged;

            lblSteelNote.ForeColor = SystemColors.GrayText;
            lblSteelNote.Location = new Point(110, 81);
            lblSteelNote.Name = "lblSteelNote";
            lblSteelNote.Size = new Size(398, 80);
            lblSteelNote.TabIndex = 3;

            lblStability.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            lblStability.Location = new Point(12, 167);
            lblStability.Name = "lblStability";
            lblStability.Size = new Size(95, 20);
            lblStability.TabIndex = 16;
            lblStability.Text = "Stability";

            cboStability.DropDownStyle = ComboBoxStyle.DropDownList;
            cboStability.FormattingEnabled = true;
            cboStability.Items.AddRange(new object[] { "Ask at the Check with P-Δ on", "Direct Analysis Method (AISC Chapter C / ECP §3.5.1)", "Effective Length Method (AISC Appendix 7.2 / ECP §3.5.2)" });
            cboStability.Location = new Point(110, 164);
            cboStability.Name = "cboStability";
            cboStability.Size = new Size(398, 23);
            cboStability.TabIndex = 17;

            lblColdFormed.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            lblColdFormed.Location = new Point(12, 197);
            lblColdFormed.Name = "lblColdFormed";
            lblColdFormed.Size = new Size(95, 34);
            lblColdFormed.TabIndex = 14;
            lblColdFormed.Text = "Cold-formed steel";

            cboColdFormed.DropDownStyle = ComboBoxStyle.DropDownList;
            cboColdFormed.FormattingEnabled = true;
            cboColdFormed.Items.AddRange(new object[] { "AISI S100-24 (LRFD / ASD as the steel code)" });
            cboColdFormed.Location = new Point(110, 199);
            cboColdFormed.Name = "cboColdFormed";
            cboColdFormed.Size = new Size(398, 23);
            cboColdFormed.TabIndex = 15;

            lblAluminum.AutoSize = true;
            lblAluminum.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            lblAluminum.Location = new Point(12, 235);
            lblAluminum.Name = "lblAluminum";
            lblAluminum.Size = new Size(64, 15);
            lblAluminum.TabIndex = 4;
            lblAluminum.Text = "Aluminum";

            cboAluminum.DropDownStyle = ComboBoxStyle.DropDownList;
            cboAluminum.FormattingEnabled = true;
            cboAluminum.Items.AddRange(new object[] { "ADM 2020 Specification for Aluminum Structures (LRFD)" });
            cboAluminum.Location = new Point(110, 232);
            cboAluminum.Name = "cboAluminum";
            cboAluminum.Size = new Size(398, 23);
            cboAluminum.TabIndex = 5;

            lblTimber.AutoSize = true;
            lblTimber.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            lblTimber.Location = new Point(12, 268);
            lblTimber.Name = "lblTimber";
            lblTimber.Size = new Size(47, 15);
            lblTimber.TabIndex = 6;
            lblTimber.Text = "Timber";

            cboTimber.DropDownStyle = ComboBoxStyle.DropDownList;
            cboTimber.FormattingEnabled = true;
            cboTimber.Items.AddRange(new object[] { "NDS 2024 (LRFD)" });
            cboTimber.Location = new Point(110, 265);
            cboTimber.Name = "cboTimber";
            cboTimber.Size = new Size(398, 23);
            cboTimber.TabIndex = 7;

            lblConcrete.AutoSize = true;
            lblConcrete.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            lblConcrete.Location = new Point(12, 301);
            lblConcrete.Name = "lblConcrete";
            lblConcrete.Size = new Size(59, 15);
            lblConcrete.TabIndex = 8;
            lblConcrete.Text = "Concrete";

            cboConcrete.DropDownStyle = ComboBoxStyle.DropDownList;
            cboConcrete.FormattingEnabled = true;
            cboConcrete.Items.AddRange(new object[] { "ACI 318-25" });
            cboConcrete.Location = new Point(110, 298);
            cboConcrete.Name = "cboConcrete";
            cboConcrete.Size = new Size(398, 23);
            cboConcrete.TabIndex = 9;

            lblComposite.Location = new Point(12, 331);
            lblComposite.Name = "lblComposite";
            lblComposite.Size = new Size(95, 34);
            lblComposite.Text = "Composite panels";

            btnComposite.Location = new Point(110, 330);
            btnComposite.Name = "btnComposite";
            btnComposite.Size = new Size(90, 27);
            btnComposite.TabIndex = 10;
            btnComposite.Text = "Factors…";
            btnComposite.UseVisualStyleBackColor = true;
            btnComposite.Click += BtnComposite_Click;

            lblCompositeNote.ForeColor = SystemColors.GrayText;
            lblCompositeNote.Location = new Point(206, 328);
            lblCompositeNote.Name = "lblCompositeNote";
            lblCompositeNote.Size = new Size(302, 34);
            lblCompositeNote.TextAlign = ContentAlignment.MiddleLeft;

            lblOthers.ForeColor = SystemColors.GrayText;
            lblOthers.Location = new Point(110, 369);
            lblOthers.Name = "lblOthers";
            lblOthers.Size = new Size(398, 20);
            lblOthers.TabIndex = 10;
            lblOthers.Text = "Cold-formed steel, aluminum, timber and concrete have one code each in this version.";

            lblCombos.Location = new Point(12, 398);
            lblCombos.Name = "lblCombos";
            lblCombos.Size = new Size(496, 34);
            lblCombos.TabIndex = 11;

            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(352, 443);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 27);
            btnOk.TabIndex = 12;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;

            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(433, 443);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 27);
            btnCancel.TabIndex = 13;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;

            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(520, 482);
            Controls.Add(lblIntro);
            Controls.Add(lblSteel);
            Controls.Add(cboSteel);
            Controls.Add(lblSteelNote);
            Controls.Add(lblStability);
            Controls.Add(cboStability);
            Controls.Add(lblColdFormed);
            Controls.Add(cboColdFormed);
            Controls.Add(lblAluminum);
            Controls.Add(cboAluminum);
            Controls.Add(lblTimber);
            Controls.Add(cboTimber);
            Controls.Add(lblConcrete);
            Controls.Add(cboConcrete);
            Controls.Add(lblComposite);
            Controls.Add(btnComposite);
            Controls.Add(lblCompositeNote);
            Controls.Add(lblOthers);
            Controls.Add(lblCombos);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DesignCodesForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Design codes";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
