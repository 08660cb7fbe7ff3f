/*
 * Dialog that collects an influence-line request: either a member force at a fractional position
 * or a support reaction, plus up to three axle loads, two spacings and a lane load. The
 * constructor registers each input with the ValuesForm base through Add, giving a unit kind, an
 * allowed range and an optional unit label. ShowTarget enables either the member/position inputs
 * or the support input, depending on the selected response. It runs whenever the selection changes
 * and again when the values are shown.
 */
using SOLLAVIK.Frame3D.Model;
using System.Windows.Forms;
namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Influence analysis: the member force or support reaction wanted, and the moving vehicle's axle loads and spacings
    /// — all zero means just the influence line
    /// </summary>
    public class InfluenceForm : ValuesForm
    {
        private Label responseLabel;
        private ComboBox responseCombo;
        /// <summary>
        /// Holds both the member/position inputs and the support inputs, so the group itself stays
        /// enabled while ShowTarget switches which of those two sets can be edited.
        /// </summary>
        private GroupBox pointGroup;
        private Label memberLabel;
        private TextBox memberBox;
        private Label positionLabel;
        private TextBox positionBox;
        private Label positionUnit;
        private Label supportLabel;
        private TextBox supportBox;
        /// <summary>
        /// Holds the three axle loads, the two spacings and the lane load, which stay enabled for
        /// every response choice.
        /// </summary>
        private GroupBox vehicleGroup;
        private Label axle1Label;
        private TextBox axle1Box;
        private Label axle1Unit;
        private Label axle2Label;
        private TextBox axle2Box;
        private Label axle2Unit;
        private Label axle3Label;
        private TextBox axle3Box;
        private Label axle3Unit;
        private Label gap1Label;
        private TextBox gap1Box;
        private Label gap1Unit;
        private Label gap2Label;
        private TextBox gap2Box;
        private Label gap2Unit;
        private Label laneLabel;
        private TextBox laneBox;
        private Label laneUnit;
        /// <summary>
        /// Starts hidden in the designer and is handed to the base class through Setup.
        /// </summary>
        private Label noteLabel;
        /// <summary>
        /// This is the form's AcceptButton, so Enter triggers it, and its Click goes to
        /// OkButton_Click; unlike cancelButton it sets no DialogResult of its own.
        /// </summary>
        private Button okButton;
        /// <summary>
        /// It carries DialogResult.Cancel and is also the form's CancelButton, so either a click or
        /// Esc closes the dialog with Cancel.
        /// </summary>
        private Button cancelButton;
        private ToolTip tips;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The form; Influence.
        /// </summary>
        public InfluenceForm()
        {
            // Must run first: every control field is null until this call creates it, and Setup,
            // Add and Tip below all use those fields.
            InitializeComponent();
            Setup(noteLabel, tips);
            // Order matters: indices 0–5 are member forces and 6–11 are support reactions, which
            // is the split ShowTarget relies on.
            responseCombo.Items.AddRange(new object[]
            {
                "Member N", "Member Vy", "Member Vz", "Member T", "Member My", "Member Mz",
                "Support Rx", "Support Ry", "Support Rz", "Support Mx", "Support My", "Support Mz",
            });
            // Registered with no unit or range. The items are added just above, and the
            // DropDownList style limits the choice to those twelve strings.
            Add(responseCombo);
            // Member and support numbers start at 1 with no upper limit. The null means no unit
            // label is shown.
            Add(memberBox, UnitKind.None, 1, double.PositiveInfinity, null);
            // Position is a fraction of the member length, so 0 to 1 inclusive.
            Add(positionBox, UnitKind.None, 0, 1, null);
            // The support box is registered unconditionally, as are the member and position boxes,
            // so all three stay registered even while ShowTarget has disabled them.
            Add(supportBox, UnitKind.None, 1, double.PositiveInfinity, null);
            // The lower bound of 0 allows every axle to be zero, which is the influence-line-only
            // case.
            Add(axle1Box, UnitKind.Force, 0, double.PositiveInfinity, axle1Unit);
            Add(axle2Box, UnitKind.Force, 0, double.PositiveInfinity, axle2Unit);
            Add(axle3Box, UnitKind.Force, 0, double.PositiveInfinity, axle3Unit);
            Add(gap1Box, UnitKind.Length, 0, double.PositiveInfinity, gap1Unit);
            Add(gap2Box, UnitKind.Length, 0, double.PositiveInfinity, gap2Unit);
            Add(laneBox, UnitKind.LineLoad, 0, double.PositiveInfinity, laneUnit);
            // SelectedIndexChanged fires on every change of selection, including changes made from
            // code, so the enabled state is refreshed each time.
            responseCombo.SelectedIndexChanged += (o, e) => ShowTarget();
            // Each Tip call pairs one text with every label and box it names, so the label and its
            // input share the same hint.
            Tip("A member force at a point, or a support reaction.", responseLabel, responseCombo);
            Tip("The member (number) where the force is wanted.", memberLabel, memberBox);
            Tip("Position along that member: 0 = start, 1 = end, 0.5 = midspan.", positionLabel, positionBox);
            Tip("The support node (number) whose reaction is wanted.", supportLabel, supportBox);
            Tip("Axle loads, downward. All 0 = the influence line alone.", axle1Label, axle1Box,
                axle2Label, axle2Box, axle3Label, axle3Box);
            Tip("Distance between the axles.", gap1Label, gap1Box, gap2Label, gap2Box);
            Tip("Uniform lane load, put on the parts of the line with the same sign.", laneLabel, laneBox);
        }
        /// <inheritdoc/>
        protected override void OnValuesShown() => ShowTarget();
        /// <summary>
        /// For example, "Member Mz" at index 5 enables member and position and disables support,
        /// while "Support Mz" at index 11 does the reverse. The position unit label follows the
        /// member side because it belongs to the position box.
        /// </summary>
        private void ShowTarget()
        {
            // Any index below 6 counts as a member force. "Support Rx" is index 6, so member is
            // false. With no selection the index is -1, which also counts as a member force.
            bool member = responseCombo.SelectedIndex < 6;
            // The chained assignment gives all five controls the same enabled state.
            memberLabel.Enabled = memberBox.Enabled = positionLabel.Enabled
                = positionBox.Enabled = positionUnit.Enabled = member;
            // Support gets the opposite value, so exactly one of the two input sets is enabled at
            // any time.
            supportLabel.Enabled = supportBox.Enabled = !member;
        }
        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip. Managed parts are released only when disposing is true.
            if (disposing && (components != null))
                components.Dispose();
            // The base class is disposed whether or not disposing is true, and only after the
            // components container.
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer code.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            responseLabel = new Label();
            responseCombo = new ComboBox();
            pointGroup = new GroupBox();
            memberLabel = new Label();
            memberBox = new TextBox();
            positionLabel = new Label();
            positionBox = new TextBox();
            positionUnit = new Label();
            supportLabel = new Label();
            supportBox = new TextBox();
            vehicleGroup = new GroupBox();
            axle1Label = new Label();
            axle1Box = new TextBox();
            axle1Unit = new Label();
            axle2Label = new Label();
            axle2Box = new TextBox();
            axle2Unit = new Label();
            axle3Label = new Label();
            axle3Box = new TextBox();
            axle3Unit = new Label();
            gap1Label = new Label();
            gap1Box = new TextBox();
            gap1Unit = new Label();
            gap2Label = new Label();
            gap2Box = new TextBox();
            gap2Unit = new Label();
            laneLabel = new Label();
            laneBox = new TextBox();
            laneUnit = new Label();
            noteLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            pointGroup.SuspendLayout();
            vehicleGroup.SuspendLayout();
            SuspendLayout();

            // responseLabel
            responseLabel.AutoSize = true;
            responseLabel.Location = new System.Drawing.Point(12, 15);
            responseLabel.Name = "responseLabel";
            responseLabel.Size = new System.Drawing.Size(70, 15);
            responseLabel.Text = "Response";

            // responseCombo
            responseCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            responseCombo.Location = new System.Drawing.Point(100, 12);
            responseCombo.Name = "responseCombo";
            responseCombo.Size = new System.Drawing.Size(188, 23);

            // pointGroup
            pointGroup.Location = new System.Drawing.Point(12, 46);
            pointGroup.Name = "pointGroup";
            pointGroup.Size = new System.Drawing.Size(410, 88);
            pointGroup.TabStop = false;
            pointGroup.Text = @"Point";

            // memberLabel
            memberLabel.AutoSize = true;
            memberLabel.Location = new System.Drawing.Point(12, 27);
            memberLabel.Name = "memberLabel";
            memberLabel.Size = new System.Drawing.Size(70, 15);
            memberLabel.Text = "Member";

            // memberBox
            memberBox.Location = new System.Drawing.Point(80, 24);
            memberBox.Name = "memberBox";
            memberBox.Size = new System.Drawing.Size(70, 23);
            memberBox.TextAlign = HorizontalAlignment.Center;

            // positionLabel
            positionLabel.AutoSize = true;
            positionLabel.Location = new System.Drawing.Point(180, 27);
            positionLabel.Name = "positionLabel";
            positionLabel.Size = new System.Drawing.Size(60, 15);
            positionLabel.Text = "Position";

            // positionBox
            positionBox.Location = new System.Drawing.Point(250, 24);
            positionBox.Name = "positionBox";
            positionBox.Size = new System.Drawing.Size(70, 23);
            positionBox.TextAlign = HorizontalAlignment.Center;

            // positionUnit
            positionUnit.AutoSize = true;
            positionUnit.Location = new System.Drawing.Point(326, 27);
            positionUnit.Name = "positionUnit";
            positionUnit.Size = new System.Drawing.Size(40, 15);
            positionUnit.Text = "(0–1)";

            // supportLabel
            supportLabel.AutoSize = true;
            supportLabel.Location = new System.Drawing.Point(12, 59);
            supportLabel.Name = "supportLabel";
            supportLabel.Size = new System.Drawing.Size(70, 15);
            supportLabel.Text = "Support";

            // supportBox
            supportBox.Location = new System.Drawing.Point(80, 56);
            supportBox.Name = "supportBox";
            supportBox.Size = new System.Drawing.Size(70, 23);
            supportBox.TextAlign = HorizontalAlignment.Center;

            // vehicleGroup
            vehicleGroup.Location = new System.Drawing.Point(12, 142);
            vehicleGroup.Name = "vehicleGroup";
            vehicleGroup.Size = new System.Drawing.Size(410, 120);
            vehicleGroup.TabStop = false;
            vehicleGroup.Text = @"Vehicle";

            // axle1Label
            axle1Label.AutoSize = true;
            axle1Label.Location = new System.Drawing.Point(12, 27);
            axle1Label.Name = "axle1Label";
            axle1Label.Size = new System.Drawing.Size(70, 15);
            axle1Label.Text = "Axle 1";

            // axle1Box
            axle1Box.Location = new System.Drawing.Point(80, 24);
            axle1Box.Name = "axle1Box";
            axle1Box.Size = new System.Drawing.Size(80, 23);
            axle1Box.TextAlign = HorizontalAlignment.Center;

            // axle1Unit
            axle1Unit.AutoSize = true;
            axle1Unit.Location = new System.Drawing.Point(166, 27);
            axle1Unit.Name = "axle1Unit";
            axle1Unit.Size = new System.Drawing.Size(40, 15);
            axle1Unit.Text = "kN";

            // axle2Label
            axle2Label.AutoSize = true;
            axle2Label.Location = new System.Drawing.Point(12, 59);
            axle2Label.Name = "axle2Label";
            axle2Label.Size = new System.Drawing.Size(70, 15);
            axle2Label.Text = "Axle 2";

            // axle2Box
            axle2Box.Location = new System.Drawing.Point(80, 56);
            axle2Box.Name = "axle2Box";
            axle2Box.Size = new System.Drawing.Size(80, 23);
            axle2Box.TextAlign = HorizontalAlignment.Center;

            // axle2Unit
            axle2Unit.AutoSize = true;
            axle2Unit.Location = new System.Drawing.Point(166, 59);
            axle2Unit.Name = "axle2Unit";
            axle2Unit.Size = new System.Drawing.Size(40, 15);
            axle2Unit.Text = "kN";

            // axle3Label
            axle3Label.AutoSize = true;
            axle3Label.Location = new System.Drawing.Point(12, 91);
            axle3Label.Name = "axle3Label";
            axle3Label.Size = new System.Drawing.Size(70, 15);
            axle3Label.Text = "Axle 3";

            // axle3Box
            axle3Box.Location = new System.Drawing.Point(80, 88);
            axle3Box.Name = "axle3Box";
            axle3Box.Size = new System.Drawing.Size(80, 23);
            axle3Box.TextAlign = HorizontalAlignment.Center;

            // axle3Unit
            axle3Unit.AutoSize = true;
            axle3Unit.Location = new System.Drawing.Point(166, 91);
            axle3Unit.Name = "axle3Unit";
            axle3Unit.Size = new System.Drawing.Size(40, 15);
            axle3Unit.Text = "kN";

            // gap1Label
            gap1Label.AutoSize = true;
            gap1Label.Location = new System.Drawing.Point(205, 27);
            gap1Label.Name = "gap1Label";
            gap1Label.Size = new System.Drawing.Size(80, 15);
            gap1Label.Text = "Spacing 1–2";

            // gap1Box
            gap1Box.Location = new System.Drawing.Point(290, 24);
            gap1Box.Name = "gap1Box";
            gap1Box.Size = new System.Drawing.Size(70, 23);
            gap1Box.TextAlign = HorizontalAlignment.Center;

            // gap1Unit
            gap1Unit.AutoSize = true;
            gap1Unit.Location = new System.Drawing.Point(366, 27);
            gap1Unit.Name = "gap1Unit";
            gap1Unit.Size = new System.Drawing.Size(40, 15);
            gap1Unit.Text = "m";

            // gap2Label
            gap2Label.AutoSize = true;
            gap2Label.Location = new System.Drawing.Point(205, 59);
            gap2Label.Name = "gap2Label";
            gap2Label.Size = new System.Drawing.Size(80, 15);
            gap2Label.Text = "Spacing 2–3";

            // gap2Box
            gap2Box.Location = new System.Drawing.Point(290, 56);
            gap2Box.Name = "gap2Box";
            gap2Box.Size = new System.Drawing.Size(70, 23);
            gap2Box.TextAlign = HorizontalAlignment.Center;

            // gap2Unit
            gap2Unit.AutoSize = true;
            gap2Unit.Location = new System.Drawing.Point(366, 59);
            gap2Unit.Name = "gap2Unit";
            gap2Unit.Size = new System.Drawing.Size(40, 15);
            gap2Unit.Text = "m";

            // laneLabel
            laneLabel.AutoSize = true;
            laneLabel.Location = new System.Drawing.Point(205, 91);
            laneLabel.Name = "laneLabel";
            laneLabel.Size = new System.Drawing.Size(80, 15);
            laneLabel.Text = "Lane Load";

            // laneBox
            laneBox.Location = new System.Drawing.Point(290, 88);
            laneBox.Name = "laneBox";
            laneBox.Size = new System.Drawing.Size(70, 23);
            laneBox.TextAlign = HorizontalAlignment.Center;

            // laneUnit
            laneUnit.AutoSize = true;
            laneUnit.Location = new System.Drawing.Point(366, 91);
            laneUnit.Name = "laneUnit";
            laneUnit.Size = new System.Drawing.Size(40, 15);
            laneUnit.Text = "kN/m";

            // noteLabel
            noteLabel.Location = new System.Drawing.Point(12, 262);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new System.Drawing.Size(200, 15);
            noteLabel.Visible = false;

            // okButton
            okButton.Location = new System.Drawing.Point(250, 274);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OkButton_Click;

            // cancelButton
            cancelButton.Location = new System.Drawing.Point(342, 274);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;

            // Groups
            pointGroup.Controls.Add(memberLabel);
            pointGroup.Controls.Add(memberBox);
            pointGroup.Controls.Add(positionLabel);
            pointGroup.Controls.Add(positionBox);
            pointGroup.Controls.Add(positionUnit);
            pointGroup.Controls.Add(supportLabel);
            pointGroup.Controls.Add(supportBox);
            vehicleGroup.Controls.Add(axle1Label);
            vehicleGroup.Controls.Add(axle1Box);
            vehicleGroup.Controls.Add(axle1Unit);
            vehicleGroup.Controls.Add(axle2Label);
            vehicleGroup.Controls.Add(axle2Box);
            vehicleGroup.Controls.Add(axle2Unit);
            vehicleGroup.Controls.Add(axle3Label);
            vehicleGroup.Controls.Add(axle3Box);
            vehicleGroup.Controls.Add(axle3Unit);
            vehicleGroup.Controls.Add(gap1Label);
            vehicleGroup.Controls.Add(gap1Box);
            vehicleGroup.Controls.Add(gap1Unit);
            vehicleGroup.Controls.Add(gap2Label);
            vehicleGroup.Controls.Add(gap2Box);
            vehicleGroup.Controls.Add(gap2Unit);
            vehicleGroup.Controls.Add(laneLabel);
            vehicleGroup.Controls.Add(laneBox);
            vehicleGroup.Controls.Add(laneUnit);

            // tips
            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;

            // InfluenceForm
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(434, 313);
            Controls.Add(responseLabel);
            Controls.Add(responseCombo);
            Controls.Add(pointGroup);
            Controls.Add(vehicleGroup);
            Controls.Add(noteLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "InfluenceForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Influence Line";
            pointGroup.ResumeLayout(false);
            pointGroup.PerformLayout();
            vehicleGroup.ResumeLayout(false);
            vehicleGroup.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
