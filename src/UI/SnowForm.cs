/*
 * Modal dialog that edits a caller-owned Values object holding roof snow inputs. Ask copies each
 * value into the form's boxes and checkboxes, sets unit labels and tooltips, then shows the form.
 * OkButton_Click parses and range-checks the five numeric boxes in order and writes back only if
 * all pass. Cancel closes without touching the object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// ASCE 7-22 snow parameters (Chapter 7.3).
    /// </summary>
    public class SnowForm : Form
    {
        /// <summary>
        /// Caller-owned settings that the dialog edits in place; the field initializers are the
        /// defaults for a new instance.
        /// </summary>
        public sealed class Values
        {
            public double Pg = 1.0, Ce = 1.0, Ct = 1.1, PmMax = 0.96, Width = 6.0;
            public bool Slippery, Replace = true;
        }

        /// <summary>
        /// Must be set before OK is clicked, because OkButton_Click writes into it; Ask sets it.
        /// </summary>
        Values _v;

        Label pgLabel;
        TextBox pgBox;
        Label pgUnit;
        GroupBox factorGroup;
        Label ceLabel;
        TextBox ceBox;
        Label ctLabel;
        TextBox ctBox;
        Label pmLabel;
        TextBox pmBox;
        Label pmUnit;
        CheckBox slipperyCheck;
        Label widthLabel;
        TextBox widthBox;
        Label widthUnit;
        CheckBox replaceCheck;
        Label noteLabel;
        Button okButton;
        Button cancelButton;
        ToolTip tips;
        System.ComponentModel.IContainer components = null;

        public SnowForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only after OK passed validation and v was updated; on false, v keeps its
        /// original values.
        /// </summary>
        public static bool Ask(System.Windows.Forms.IWin32Window owner, string note, Values v)
        {
            using (var dlg = new SnowForm())
            {
                dlg._v = v;
                dlg.noteLabel.Text = note;
                FormHelp.Attach(dlg, dlg.noteLabel, false);

                // These symbols replace the "m" placeholder text that InitializeComponent puts on
                // the unit labels.
                string u = Model.DisplayUnits.Sym(Model.UnitKind.Length);
                string s = Model.DisplayUnits.Sym(Model.UnitKind.Stress);
                dlg.pgBox.Text = DialogText.Num(v.Pg, Model.UnitKind.Stress);
                dlg.pgUnit.Text = s;
                dlg.ceBox.Text = DialogText.Num(v.Ce, Model.UnitKind.None);
                dlg.ctBox.Text = DialogText.Num(v.Ct, Model.UnitKind.None);
                dlg.pmBox.Text = DialogText.Num(v.PmMax, Model.UnitKind.Stress);
                dlg.pmUnit.Text = s;
                dlg.widthBox.Text = DialogText.Num(v.Width, Model.UnitKind.Length);
                dlg.widthUnit.Text = u;
                dlg.slipperyCheck.Checked = v.Slippery;
                dlg.replaceCheck.Checked = v.Replace;

                dlg.Tip(dlg.pgLabel, dlg.pgBox, "Ground snow load of the risk category (ASCE 7-22 maps).");
                dlg.Tip(dlg.ceLabel, dlg.ceBox, "Exposure factor, Table 7.3-1.");
                dlg.Tip(dlg.ctLabel, dlg.ctBox, "Thermal factor, Tables 7.3-2 and 7.3-3.");
                dlg.Tip(dlg.pmLabel, dlg.pmBox, "Upper limit of the minimum roof load, Table 7.3-4.");
                dlg.Tip(dlg.widthLabel, dlg.widthBox,
                    "Tributary width of the selected roof members, or of a single frame.");
                dlg.tips.SetToolTip(dlg.slipperyCheck,
                    "Unobstructed slippery roof surface (slope factor Cs, Fig. 7.4-1).");
                dlg.tips.SetToolTip(dlg.replaceCheck,
                    "Removes the roof's loads in the snow load case first. Unticked: adds to them.");

                // The using block disposes the dialog after ShowDialog returns; v has already been
                // written by then.
                return dlg.ShowDialog(owner) == DialogResult.OK;
            }
        }

        /// <summary>
        /// Both controls get the same text, so hovering over either the label or its box shows the
        /// tip.
        /// </summary>
        void Tip(Control a, Control b, string text)
        {
            tips.SetToolTip(a, text);
            tips.SetToolTip(b, text);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // Each failed Read returns early, which leaves DialogResult unset and the dialog open,
            // and the first invalid box in this order stops the rest. Ce and Ct are checked
            // against 0.5 to 1.5, so a Ce of 1.6 is rejected; the other values are checked from 0
            // up.
            if (!DialogText.Read(this, pgBox, Model.UnitKind.Stress, 0.0, double.PositiveInfinity,
                    out double pg)) return;
            if (!DialogText.Read(this, ceBox, Model.UnitKind.None, 0.5, 1.5, out double ce)) return;
            if (!DialogText.Read(this, ctBox, Model.UnitKind.None, 0.5, 1.5, out double ct)) return;
            if (!DialogText.Read(this, pmBox, Model.UnitKind.Stress, 0.0, double.PositiveInfinity,
                    out double pm)) return;
            if (!DialogText.Read(this, widthBox, Model.UnitKind.Length, 0.0, double.PositiveInfinity,
                    out double width)) return;
            // These writes run only after all five reads succeed, so a partly valid entry never
            // reaches _v.
            _v.Pg = pg;
            _v.Ce = ce;
            _v.Ct = ct;
            _v.PmMax = pm;
            _v.Width = width;
            _v.Slippery = slipperyCheck.Checked;
            _v.Replace = replaceCheck.Checked;
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// components owns the ToolTip, so disposing it also frees the tips.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel closes through its DialogResult with no handler, while OK needs its Click handler
        /// to validate first; AcceptButton and CancelButton map Enter and Esc to these two buttons.
        /// </summary>
        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            pgLabel = new Label();
            pgBox = new TextBox();
            pgUnit = new Label();
            factorGroup = new GroupBox();
            ceLabel = new Label();
            ceBox = new TextBox();
            ctLabel = new Label();
            ctBox = new TextBox();
            pmLabel = new Label();
            pmBox = new TextBox();
            pmUnit = new Label();
            slipperyCheck = new CheckBox();
            widthLabel = new Label();
            widthBox = new TextBox();
            widthUnit = new Label();
            replaceCheck = new CheckBox();
            noteLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            factorGroup.SuspendLayout();
            SuspendLayout();

            pgLabel.AutoSize = true;
            pgLabel.Location = new Point(12, 15);
            pgLabel.Name = "pgLabel";
            pgLabel.Size = new Size(60, 15);
            pgLabel.Text = "pg";

            pgBox.Location = new Point(100, 12);
            pgBox.Name = "pgBox";
            pgBox.Size = new Size(100, 23);
            pgBox.TextAlign = HorizontalAlignment.Center;

            pgUnit.AutoSize = true;
            pgUnit.Location = new Point(206, 15);
            pgUnit.Name = "pgUnit";
            pgUnit.Size = new Size(40, 15);
            pgUnit.Text = "m";

            factorGroup.Location = new Point(12, 46);
            factorGroup.Name = "factorGroup";
            factorGroup.Size = new Size(276, 120);
            factorGroup.TabStop = false;
            factorGroup.Text = "Factors";

            ceLabel.AutoSize = true;
            ceLabel.Location = new Point(12, 27);
            ceLabel.Name = "ceLabel";
            ceLabel.Size = new Size(60, 15);
            ceLabel.Text = "Ce";

            ceBox.Location = new Point(88, 24);
            ceBox.Name = "ceBox";
            ceBox.Size = new Size(100, 23);
            ceBox.TextAlign = HorizontalAlignment.Center;

            ctLabel.AutoSize = true;
            ctLabel.Location = new Point(12, 59);
            ctLabel.Name = "ctLabel";
            ctLabel.Size = new Size(60, 15);
            ctLabel.Text = "Ct";

            ctBox.Location = new Point(88, 56);
            ctBox.Name = "ctBox";
            ctBox.Size = new Size(100, 23);
            ctBox.TextAlign = HorizontalAlignment.Center;

            pmLabel.AutoSize = true;
            pmLabel.Location = new Point(12, 91);
            pmLabel.Name = "pmLabel";
            pmLabel.Size = new Size(60, 15);
            pmLabel.Text = "pm,max";

            pmBox.Location = new Point(88, 88);
            pmBox.Name = "pmBox";
            pmBox.Size = new Size(100, 23);
            pmBox.TextAlign = HorizontalAlignment.Center;

            pmUnit.AutoSize = true;
            pmUnit.Location = new Point(194, 91);
            pmUnit.Name = "pmUnit";
            pmUnit.Size = new Size(40, 15);
            pmUnit.Text = "m";

            slipperyCheck.AutoSize = true;
            slipperyCheck.Location = new Point(14, 176);
            slipperyCheck.Name = "slipperyCheck";
            slipperyCheck.Size = new Size(115, 19);
            slipperyCheck.Text = "Slippery Roof";
            slipperyCheck.UseVisualStyleBackColor = true;

            widthLabel.AutoSize = true;
            widthLabel.Location = new Point(12, 207);
            widthLabel.Name = "widthLabel";
            widthLabel.Size = new Size(60, 15);
            widthLabel.Text = "Width";

            widthBox.Location = new Point(100, 204);
            widthBox.Name = "widthBox";
            widthBox.Size = new Size(100, 23);
            widthBox.TextAlign = HorizontalAlignment.Center;

            widthUnit.AutoSize = true;
            widthUnit.Location = new Point(206, 207);
            widthUnit.Name = "widthUnit";
            widthUnit.Size = new Size(40, 15);
            widthUnit.Text = "m";

            replaceCheck.AutoSize = true;
            replaceCheck.Location = new Point(14, 240);
            replaceCheck.Name = "replaceCheck";
            replaceCheck.Size = new Size(136, 19);
            replaceCheck.Text = "Replace Existing";
            replaceCheck.UseVisualStyleBackColor = true;

            noteLabel.Location = new Point(12, 258);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new Size(200, 15);
            noteLabel.Visible = false;

            okButton.Location = new Point(116, 272);
            okButton.Name = "okButton";
            okButton.Size = new Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OkButton_Click;

            cancelButton.Location = new Point(208, 272);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;

            factorGroup.Controls.Add(ceLabel);
            factorGroup.Controls.Add(ceBox);
            factorGroup.Controls.Add(ctLabel);
            factorGroup.Controls.Add(ctBox);
            factorGroup.Controls.Add(pmLabel);
            factorGroup.Controls.Add(pmBox);
            factorGroup.Controls.Add(pmUnit);

            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;

            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(300, 311);
            Controls.Add(pgLabel);
            Controls.Add(pgBox);
            Controls.Add(pgUnit);
            Controls.Add(factorGroup);
            Controls.Add(slipperyCheck);
            Controls.Add(widthLabel);
            Controls.Add(widthBox);
            Controls.Add(widthUnit);
            Controls.Add(replaceCheck);
            Controls.Add(noteLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SnowForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Snow Load (ASCE 7-22)";
            factorGroup.ResumeLayout(false);
            factorGroup.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
