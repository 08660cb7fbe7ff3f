/*
 * Collects a mirror plane, a position and a keep-original flag through a modal dialogue. Ask fills
 * the controls from its ref arguments, shows the form and writes the values back only when the
 * result is OK. The plane index 0 to 3 picks YZ, XZ, XY or the work plane, and ShowPlane relabels
 * the At field and enables it only for the first three. OK checks At only for a coordinate plane,
 * while Pick Line closes with Retry and leaves the caller's values untouched.
 */
using System;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    // The Mirror command dialogue. The chosen plane decides which coordinate
    // the field At sets. For Work Plane the plane is the work plane itself and
    // At is not used.
    public class MirrorForm : Form
    {
        public MirrorForm()
        {
            InitializeComponent();
            planeCombo.SelectedIndexChanged += (o, e) => ShowPlane();
        }

        // Asks with Plane, At and Keep Original. `planeName` names the work
        // plane in the plane's tooltip; `note` is an optional note line;
        // `offerPick` shows Pick Line, which closes the dialogue with Retry.
        // Returns the dialogue's result.
        public static DialogResult Ask(IWin32Window owner, string planeName,
            string note, bool offerPick,
            ref int plane, ref double at, ref bool keep)
        {
            using (MirrorForm f = new MirrorForm())
            {
                f.noteLabel.Text = note;
                FormHelp.Attach(f, f.noteLabel, false);
                f.planeCombo.Items.AddRange(new object[] { "YZ", "XZ", "XY", "Work Plane" });
                // Out-of-range input is clamped, so 7 becomes 3 and -1 becomes 0. Because the
                // constructor already hooked SelectedIndexChanged, setting the index here also
                // runs ShowPlane.
                f.planeCombo.SelectedIndex = Math.Max(0, Math.Min(3, plane));
                f.tips.SetToolTip(f.planeCombo, "YZ: the plane X = At; XZ: Y = At;" +
                    " XY: Z = At. Work Plane: plane " + planeName + " itself.");
                f.atBox.Text = DialogText.Num(at, UnitKind.Length);
                f.atUnit.Text = DisplayUnits.Sym(UnitKind.Length);
                f.keepCheck.Checked = keep;
                f.tips.SetToolTip(f.keepCheck,
                    "Makes a mirrored copy. Unticked: moves the original to its mirror image.");
                f.pickButton.Visible = offerPick;
                f.tips.SetToolTip(f.pickButton,
                    "Pick two points of a mirror line in the work plane.");
                f.ShowPlane();
                DialogResult r = f.ShowDialog(owner);
                // Cancel and Retry skip this block, so the ref arguments keep the values they came
                // in with.
                if (r == DialogResult.OK)
                {
                    plane = f.planeCombo.SelectedIndex;
                    at = f._at;
                    keep = f.keepCheck.Checked;
                }
                return r;
            }
        }

        /// <summary>
        /// Written only by OkButton_Click and left at 0 when the work plane is chosen.
        /// </summary>
        double _at;

        Label planeLabel;
        ComboBox planeCombo;
        Label atLabel;
        TextBox atBox;
        Label atUnit;
        CheckBox keepCheck;
        Label noteLabel;
        Button pickButton;
        Button okButton;
        Button cancelButton;
        ToolTip tips;
        System.ComponentModel.IContainer components = null;

        void ShowPlane()
        {
            int pl = planeCombo.SelectedIndex;
            atLabel.Text = pl == 0 ? "At X" : pl == 1 ? "At Y" : pl == 2 ? "At Z" : "At";
            // Index 3 is the work plane, which has no coordinate to enter.
            bool on = pl < 3;
            atBox.Enabled = atUnit.Enabled = atLabel.Enabled = on;
            string tip = pl == 0 ? "The X of the plane."
                : pl == 1 ? "The Y of the plane."
                : pl == 2 ? "The Z of the plane."
                : "Not used for the work plane.";
            tips.SetToolTip(atLabel, tip);
            tips.SetToolTip(atBox, tip);
        }

        void PickButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form, and Ask then returns Retry without
            // copying anything back.
            DialogResult = DialogResult.Retry;
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            double at = 0;
            // When reading fails, the method returns before setting DialogResult, so the dialogue
            // stays open for correction. The work plane skips the read, and at stays 0.
            if (planeCombo.SelectedIndex < 3 && !DialogText.Read(this, atBox, UnitKind.Length, out at)) return;
            _at = at;
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the ToolTip, so disposing it here releases the tooltips as well.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            planeLabel = new Label();
            planeCombo = new ComboBox();
            atLabel = new Label();
            atBox = new TextBox();
            atUnit = new Label();
            keepCheck = new CheckBox();
            noteLabel = new Label();
            pickButton = new Button();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            SuspendLayout();

            planeLabel.AutoSize = true;
            planeLabel.Location = new System.Drawing.Point(12, 15);
            planeLabel.Name = "planeLabel";
            planeLabel.Size = new System.Drawing.Size(39, 15);
            planeLabel.Text = "Plane";

            planeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            planeCombo.Location = new System.Drawing.Point(100, 12);
            planeCombo.Name = "planeCombo";
            planeCombo.Size = new System.Drawing.Size(188, 23);

            atLabel.AutoSize = true;
            atLabel.Location = new System.Drawing.Point(12, 47);
            atLabel.Name = "atLabel";
            atLabel.Size = new System.Drawing.Size(32, 15);
            atLabel.Text = "At X";

            atBox.Location = new System.Drawing.Point(100, 44);
            atBox.Name = "atBox";
            atBox.Size = new System.Drawing.Size(100, 23);
            atBox.TextAlign = HorizontalAlignment.Center;

            atUnit.AutoSize = true;
            atUnit.Location = new System.Drawing.Point(206, 47);
            atUnit.Name = "atUnit";
            atUnit.Size = new System.Drawing.Size(40, 15);
            atUnit.Text = "m";

            keepCheck.AutoSize = true;
            keepCheck.Location = new System.Drawing.Point(100, 78);
            keepCheck.Name = "keepCheck";
            keepCheck.Size = new System.Drawing.Size(115, 19);
            keepCheck.Text = "Keep Original";
            keepCheck.UseVisualStyleBackColor = true;

            noteLabel.Location = new System.Drawing.Point(12, 100);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new System.Drawing.Size(200, 15);
            noteLabel.Visible = false;

            pickButton.Location = new System.Drawing.Point(12, 112);
            pickButton.Name = "pickButton";
            pickButton.Size = new System.Drawing.Size(96, 27);
            pickButton.Text = "Pick Line";
            pickButton.UseVisualStyleBackColor = true;
            pickButton.Click += new EventHandler(PickButton_Click);

            okButton.Location = new System.Drawing.Point(116, 112);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(OkButton_Click);

            cancelButton.Location = new System.Drawing.Point(208, 112);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;

            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;

            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(300, 151);
            Controls.Add(planeLabel);
            Controls.Add(planeCombo);
            Controls.Add(atLabel);
            Controls.Add(atBox);
            Controls.Add(atUnit);
            Controls.Add(keepCheck);
            Controls.Add(noteLabel);
            Controls.Add(pickButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MirrorForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Mirror";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
