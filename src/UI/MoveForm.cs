/*
 * Collects a displacement and a copy count for a move or copy, and a distance and two turns for
 * offsetting the work plane. The static Ask fills a MoveForm from the caller's values and shows it
 * modally. Ask itself writes the axis choice and copy count back through its ref parameters. The
 * OK handler copies the three distances into the caller's own array. Pick closes with Retry so
 * that the caller can run its own pick flow instead. OffsetPlaneForm leaves reading and checking
 * to ValuesForm and only registers its boxes, units, ranges and tips in its constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// “Move” / “Copy”: the displacement of the selected parts, along the global axes or the work
    /// plane's u, v, w, with an optional number of copies. The Pick button lets the caller take the
    /// base point and the destination from the model instead.
    /// </summary>
    public class MoveForm : Form
    {
        // One text box by axis; its value is read on OK only.
        private readonly TextBox[] _box;
        // The axis labels, so that the picked plane's names can replace X, Y, Z.
        private readonly Label[] _label;
        /// <summary>
        /// Holds the caller's array itself rather than a copy, so the Array.Copy on OK is how the
        /// typed distances reach the caller. Ask sets it before the dialog is shown.
        /// </summary>
        private double[] _d;
        private Label axesLabel;
        private ComboBox axesCombo;
        private GroupBox offsetGroup;
        private Label d1Label;
        private TextBox d1Box;
        private Label d1Unit;
        private Label d2Label;
        private TextBox d2Box;
        private Label d2Unit;
        private Label d3Label;
        private TextBox d3Box;
        private Label d3Unit;
        private Label copiesLabel;
        private NumericUpDown copiesBox;
        private Label noteLabel;
        private Button pickButton;
        private Button okButton;
        private Button cancelButton;
        private ToolTip tips;
        private IContainer components = null;

        public MoveForm()
        {
            InitializeComponent();
            // Built after InitializeComponent, since the controls exist only from then on; index
            // 0, 1, 2 is the same axis in both arrays.
            _box = new[] { d1Box, d2Box, d3Box };
            _label = new[] { d1Label, d2Label, d3Label };
            // Attached before Ask adds the items, so setting SelectedIndex in Ask already runs
            // ShowAxes, and each later change of axes renames the rows.
            axesCombo.SelectedIndexChanged += (o, e) => ShowAxes();
        }

        /// One dialog for move and copy. `copy` changes the words; `note` is shown as the dialog's
        /// help text; `offerPick` shows the Pick button, which closes the dialog with Retry. On OK,
        /// `d` holds the offset in the display's length units and `copies` the number of copies.
        public static DialogResult Ask(IWin32Window owner, bool copy, string planeName, string note,
            bool offerPick, ref bool planeAxes, double[] d, ref int copies)
        {
            using (var dialog = new MoveForm())
            {
                dialog.Text = copy ? "Copy" : "Move";
                dialog.noteLabel.Text = note;
                FormHelp.Attach(dialog, dialog.noteLabel, false);
                dialog.axesCombo.Items.AddRange(new object[] { "Global", "Work Plane" });
                // Index 1 is "Work Plane" because of the order added just above; ShowAxes and the
                // write-back after OK test the same index.
                dialog.axesCombo.SelectedIndex = planeAxes ? 1 : 0;
                dialog.tips.SetToolTip(dialog.axesCombo, "Global: X, Y, Z. Work Plane (" + planeName +
                    "): u, v along the plane, w along its normal.");
                // A copy asks for the spacing between copies, a move for the distance.
                dialog.offsetGroup.Text = copy ? "Spacing" : "Distance";
                dialog.tips.SetToolTip(dialog.offsetGroup,
                    copy ? "Between one copy and the next." : "From the present position.");
                dialog._d = d;
                // The caller's values are shown in the display's length units, and the OK handler
                // reads them back in those same units.
                for (var i = 0; i < 3; i++) dialog._box[i].Text = DialogText.Num(d[i], UnitKind.Length);
                dialog.d1Unit.Text = dialog.d2Unit.Text = dialog.d3Unit.Text =
                    DisplayUnits.Sym(UnitKind.Length);
                // A copy needs at least one copy; a move allows 0, which its tip calls move only.
                dialog.copiesBox.Minimum = copy ? 1 : 0;
                DialogText.Set(dialog.copiesBox, copies);
                dialog.tips.SetToolTip(dialog.copiesBox, copy
                    ? "Copy k is placed at k × the spacing."
                    : "0 = move only. Otherwise the original stays and copy k is placed at k × the distance.");
                dialog.pickButton.Visible = offerPick;
                dialog.tips.SetToolTip(dialog.pickButton, "Pick the base point and the destination in the model.");
                // Brings labels and tips in line with the chosen axes before the dialog first
                // appears.
                dialog.ShowAxes();
                var result = dialog.ShowDialog(owner);
                // On Cancel or Retry, planeAxes and copies keep the caller's values, and d is
                // untouched too, since only the OK handler writes it.
                if (result == DialogResult.OK)
                {
                    planeAxes = dialog.axesCombo.SelectedIndex == 1;
                    copies = (int)dialog.copiesBox.Value;
                }
                return result;
            }
        }

        private void ShowAxes()
        {
            // Index 1 means work-plane axes, so the rows read Δu, Δv, Δw; any other index gives
            // ΔX, ΔY, ΔZ.
            var names = axesCombo.SelectedIndex == 1 ? new[] { "Δu", "Δv", "Δw" } : new[] { "ΔX", "ΔY", "ΔZ" };
            var tip = axesCombo.SelectedIndex == 1
                ? new[] { "Along the work plane's u axis.", "Along the work plane's v axis.", "Along the work plane's normal w." }
                : new[] { "Along global X.", "Along global Y.", "Along global Z (up)." };
            for (var i = 0; i < 3; i++)
            {
                _label[i].Text = names[i];
                // On the row as well: its label is only as long as its letters.
                tips.SetToolTip(_label[i], tip[i]);
                tips.SetToolTip(_box[i], tip[i]);
            }
        }

        // Dismiss with the caller's own pick flow; the dialog is recognised by the result value.
        private void PickButton_Click(object sender, EventArgs e) { DialogResult = DialogResult.Retry; }

        // The three distances; an entry that cannot be read keeps the dialog open.
        private void OkButton_Click(object sender, EventArgs e)
        {
            // Reads into a temporary array first, so one bad entry leaves the caller's array
            // whole: if ΔY cannot be read, ΔX is not written either.
            var read = new double[3];
            for (var i = 0; i < 3; i++)
                if (!DialogText.Read(this, _box[i], UnitKind.Length, out read[i])) return;
            Array.Copy(read, _d, 3);
            // Set only after all three boxes have been read and copied, so a caller that sees OK
            // always finds the new values in d.
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the ToolTip created with it, so disposing it releases the
            // tooltips as well.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Copies range set here is 0 to 1000; Ask then sets the minimum for move or copy.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            axesLabel = new Label();
            axesCombo = new ComboBox();
            offsetGroup = new GroupBox();
            d1Label = new Label();
            d1Box = new TextBox();
            d1Unit = new Label();
            d2Label = new Label();
            d2Box = new TextBox();
            d2Unit = new Label();
            d3Label = new Label();
            d3Box = new TextBox();
            d3Unit = new Label();
            copiesLabel = new Label();
            copiesBox = new NumericUpDown();
            noteLabel = new Label();
            pickButton = new Button();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            offsetGroup.SuspendLayout();
            ((ISupportInitialize)copiesBox).BeginInit();
            SuspendLayout();
            // axesLabel
            axesLabel.AutoSize = true;
            axesLabel.Location = new Point(12, 15);
            axesLabel.Name = "axesLabel";
            axesLabel.Size = new Size(32, 15);
            axesLabel.Text = "Axes";
            // axesCombo
            axesCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            axesCombo.Location = new Point(100, 12);
            axesCombo.Name = "axesCombo";
            axesCombo.Size = new Size(188, 23);
            // offsetGroup
            offsetGroup.Location = new Point(12, 46);
            offsetGroup.Name = "offsetGroup";
            offsetGroup.Size = new Size(276, 120);
            offsetGroup.TabStop = false;
            offsetGroup.Text = "Distance";
            // d1Label
            d1Label.AutoSize = true;
            d1Label.Location = new Point(12, 27);
            d1Label.Name = "d1Label";
            d1Label.Size = new Size(40, 15);
            d1Label.Text = "ΔX";
            // d1Box
            d1Box.Location = new Point(60, 24);
            d1Box.Name = "d1Box";
            d1Box.Size = new Size(120, 23);
            d1Box.TextAlign = HorizontalAlignment.Center;
            // d1Unit
            d1Unit.AutoSize = true;
            d1Unit.Location = new Point(186, 27);
            d1Unit.Name = "d1Unit";
            d1Unit.Size = new Size(40, 15);
            d1Unit.Text = "m";
            // d2Label
            d2Label.AutoSize = true;
            d2Label.Location = new Point(12, 59);
            d2Label.Name = "d2Label";
            d2Label.Size = new Size(40, 15);
            d2Label.Text = "ΔY";
            // d2Box
            d2Box.Location = new Point(60, 56);
            d2Box.Name = "d2Box";
            d2Box.Size = new Size(120, 23);
            d2Box.TextAlign = HorizontalAlignment.Center;
            // d2Unit
            d2Unit.AutoSize = true;
            d2Unit.Location = new Point(186, 59);
            d2Unit.Name = "d2Unit";
            d2Unit.Size = new Size(40, 15);
            d2Unit.Text = "m";
            // d3Label
            d3Label.AutoSize = true;
            d3Label.Location = new Point(12, 91);
            d3Label.Name = "d3Label";
            d3Label.Size = new Size(40, 15);
            d3Label.Text = "ΔZ";
            // d3Box
            d3Box.Location = new Point(60, 88);
            d3Box.Name = "d3Box";
            d3Box.Size = new Size(120, 23);
            d3Box.TextAlign = HorizontalAlignment.Center;
            // d3Unit
            d3Unit.AutoSize = true;
            d3Unit.Location = new Point(186, 91);
            d3Unit.Name = "d3Unit";
            d3Unit.Size = new Size(40, 15);
            d3Unit.Text = "m";
            // copiesLabel
            copiesLabel.AutoSize = true;
            copiesLabel.Location = new Point(12, 183);
            copiesLabel.Name = "copiesLabel";
            copiesLabel.Size = new Size(46, 15);
            copiesLabel.Text = "Copies";
            // copiesBox
            copiesBox.Location = new Point(100, 180);
            copiesBox.Maximum = 1000;
            copiesBox.Minimum = 0;
            copiesBox.Name = "copiesBox";
            copiesBox.Size = new Size(80, 23);
            copiesBox.TextAlign = HorizontalAlignment.Center;
            // noteLabel
            noteLabel.Location = new Point(12, 200);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new Size(200, 15);
            noteLabel.Visible = false;
            // pickButton
            pickButton.Location = new Point(12, 216);
            pickButton.Name = "pickButton";
            pickButton.Size = new Size(90, 27);
            pickButton.Text = "Pick";
            pickButton.UseVisualStyleBackColor = true;
            pickButton.Click += PickButton_Click;
            // okButton
            okButton.Location = new Point(116, 216);
            okButton.Name = "okButton";
            okButton.Size = new Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OkButton_Click;
            // cancelButton
            cancelButton.Location = new Point(208, 216);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;
            offsetGroup.Controls.Add(d1Label);
            offsetGroup.Controls.Add(d1Box);
            offsetGroup.Controls.Add(d1Unit);
            offsetGroup.Controls.Add(d2Label);
            offsetGroup.Controls.Add(d2Box);
            offsetGroup.Controls.Add(d2Unit);
            offsetGroup.Controls.Add(d3Label);
            offsetGroup.Controls.Add(d3Box);
            offsetGroup.Controls.Add(d3Unit);
            // tips
            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;
            // MoveForm
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(300, 255);
            Controls.Add(axesLabel);
            Controls.Add(axesCombo);
            Controls.Add(offsetGroup);
            Controls.Add(copiesLabel);
            Controls.Add(copiesBox);
            Controls.Add(noteLabel);
            Controls.Add(pickButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MoveForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Move";
            ((ISupportInitialize)copiesBox).EndInit();
            offsetGroup.ResumeLayout(false);
            offsetGroup.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>
    /// “Offset Work Plane”: the plane's own numbers — how far along its normal and the two turns —
    /// in the same units as the plane dialog's readout.
    /// </summary>
    public class OffsetPlaneForm : ValuesForm
    {
        private Label distanceLabel;
        private TextBox distanceBox;
        private Label distanceUnit;
        private Label turnULabel;
        private TextBox turnUBox;
        private Label turnUUnit;
        private Label turnVLabel;
        private TextBox turnVBox;
        private Label turnVUnit;
        private Label noteLabel;
        private Button okButton;
        private Button cancelButton;
        private ToolTip tips;
        private IContainer components = null;

        /// <summary>
        /// Setup receives the note label and tooltip before any box is registered. Each Add then
        /// gives a box, its unit kind, its allowed range and its unit label.
        /// </summary>
        public OffsetPlaneForm()
        {
            InitializeComponent();
            Setup(noteLabel, tips);
            // Both bounds are infinite, so a negative distance, which the tip says puts the plane
            // on the other side, is accepted.
            Add(distanceBox, UnitKind.Length, double.NegativeInfinity, double.PositiveInfinity, distanceUnit);
            // No unit label is passed for either turn; their "°" text comes only from
            // InitializeComponent.
            Add(turnUBox, UnitKind.None, double.NegativeInfinity, double.PositiveInfinity, null);
            Add(turnVBox, UnitKind.None, double.NegativeInfinity, double.PositiveInfinity, null);
            Tip("Along the plane's normal; negative = the other side.", distanceLabel, distanceBox);
            Tip("Turns the new plane about its u axis (0 = parallel).", turnULabel, turnUBox);
            Tip("Turns the new plane about its v axis (0 = parallel).", turnVLabel, turnVBox);
        }

        protected override void Dispose(bool disposing)
        {
            // As in MoveForm, disposing the container also disposes the tooltip it holds.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK is wired to OkButton_Click, while Cancel closes through its own DialogResult without
        /// reading any box.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            distanceLabel = new Label();
            distanceBox = new TextBox();
            distanceUnit = new Label();
            turnULabel = new Label();
            turnUBox = new TextBox();
            turnUUnit = new Label();
            turnVLabel = new Label();
            turnVBox = new TextBox();
            turnVUnit = new Label();
            noteLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            SuspendLayout();
            // distanceLabel
            distanceLabel.AutoSize = true;
            distanceLabel.Location = new Point(12, 15);
            distanceLabel.Name = "distanceLabel";
            distanceLabel.Size = new Size(70, 15);
            distanceLabel.Text = "Distance";
            // distanceBox
            distanceBox.Location = new Point(100, 12);
            distanceBox.Name = "distanceBox";
            distanceBox.Size = new Size(100, 23);
            distanceBox.TextAlign = HorizontalAlignment.Center;
            // distanceUnit
            distanceUnit.AutoSize = true;
            distanceUnit.Location = new Point(206, 15);
            distanceUnit.Name = "distanceUnit";
            distanceUnit.Size = new Size(40, 15);
            distanceUnit.Text = "m";
            // turnULabel
            turnULabel.AutoSize = true;
            turnULabel.Location = new Point(12, 47);
            turnULabel.Name = "turnULabel";
            turnULabel.Size = new Size(85, 15);
            turnULabel.Text = "Turn about u";
            // turnUBox
            turnUBox.Location = new Point(100, 44);
            turnUBox.Name = "turnUBox";
            turnUBox.Size = new Size(100, 23);
            turnUBox.TextAlign = HorizontalAlignment.Center;
            // turnUUnit
            turnUUnit.AutoSize = true;
            turnUUnit.Location = new Point(206, 47);
            turnUUnit.Name = "turnUUnit";
            turnUUnit.Size = new Size(40, 15);
            turnUUnit.Text = "°";
            // turnVLabel
            turnVLabel.AutoSize = true;
            turnVLabel.Location = new Point(12, 79);
            turnVLabel.Name = "turnVLabel";
            turnVLabel.Size = new Size(85, 15);
            turnVLabel.Text = "Turn about v";
            // turnVBox
            turnVBox.Location = new Point(100, 76);
            turnVBox.Name = "turnVBox";
            turnVBox.Size = new Size(100, 23);
            turnVBox.TextAlign = HorizontalAlignment.Center;
            // turnVUnit
            turnVUnit.AutoSize = true;
            turnVUnit.Location = new Point(206, 79);
            turnVUnit.Name = "turnVUnit";
            turnVUnit.Size = new Size(40, 15);
            turnVUnit.Text = "°";
            // noteLabel
            noteLabel.Location = new Point(12, 100);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new Size(200, 15);
            noteLabel.Visible = false;
            // okButton
            okButton.Location = new Point(116, 112);
            okButton.Name = "okButton";
            okButton.Size = new Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OkButton_Click;
            // cancelButton
            cancelButton.Location = new Point(208, 112);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;
            // tips
            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;
            // OffsetPlaneForm
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(300, 151);
            Controls.Add(distanceLabel);
            Controls.Add(distanceBox);
            Controls.Add(distanceUnit);
            Controls.Add(turnULabel);
            Controls.Add(turnUBox);
            Controls.Add(turnUUnit);
            Controls.Add(turnVLabel);
            Controls.Add(turnVBox);
            Controls.Add(turnVUnit);
            Controls.Add(noteLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "OffsetPlaneForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Offset Work Plane";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
