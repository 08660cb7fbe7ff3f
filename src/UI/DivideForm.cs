/*
 * Collects how to split the selected members. Setup fills the controls while _switching is set,
 * and the check box handlers keep the two modes and the three start choices mutually exclusive.
 * Each handler then calls UpdateMode to show the matching panel. On OK the typed lengths are
 * parsed and converted to the internal unit. The caller reads ByNumber, Count, Lengths, From,
 * Repeat and KeepCurved after the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;
using U = SOLLAVIK.Frame3D.Model.DisplayUnits;

namespace SOLLAVIK.Frame3D.UI
{
	/// <summary>
	/// Dialog behind "Divide selected members": either into a number of equal parts, or into pieces
	/// of the lengths the user types (measured along each selected member, from its start or its
	/// end). Lengths are typed in the display unit for lengths, through `U`.
	/// </summary>
	public class DivideForm : System.Windows.Forms.Form
	{
		// while the check boxes are switched around in code, their change events must do nothing
		private bool _switching;
		// whether the selection given to Setup contains curved members
		private bool _anyCurve;

		private Label noteLabel;
		private FlowLayoutPanel mainFlow;
		private CheckBox chkByNumber;
		private FlowLayoutPanel pnlNumber;
		private Label lblCount;
		private NumericUpDown numCount;
		private CheckBox chkByLength;
		private FlowLayoutPanel pnlLengths;
		private FlowLayoutPanel rowLengths;
		private Label lblLengths;
		private TextBox txtLengths;
		private Label lblUnit;
		private Label lblHint;
		private CheckBox chkFromStart;
		private CheckBox chkFromEnd;
		private CheckBox chkEqual;
		private CheckBox chkRepeat;
		private CheckBox chkKeepCurved;
		private FlowLayoutPanel buttonPanel;
		private Button okButton;
		private Button cancelButton;
		private System.ComponentModel.IContainer components = null;

		/// <summary>True when dividing into a number of equal parts.</summary>
		public bool ByNumber => chkByNumber.Checked;
		/// <summary>
		/// The NumericUpDown limits this to 2–10000.
		/// </summary>
		public int Count => (int) numCount.Value;
		/// <summary>The accepted lengths in metres, in the order they were typed.</summary>
		public List<double>? Lengths { get; private set; }
		/// <summary>The lengths as typed, including a repeat count ("4*1.5" for four pieces of 1.5).</summary>
		public string LengthsText => txtLengths.Text;
		/// <summary>Measure from the start of the member, from its end or split it into equal parts.</summary>
		public DivideFrom From => chkEqual.Checked ? DivideFrom.Equal : chkFromEnd.Checked ? DivideFrom.End : DivideFrom.Start;
		public bool Repeat => chkRepeat.Checked;
		/// <summary>
		/// This is false whenever the selection has no curves, even if the box was left checked, so a selection
		/// without curves never reports keeping curves.
		/// </summary>
		public bool KeepCurved => _anyCurve && chkKeepCurved.Checked;

		public DivideForm()
		{
			InitializeComponent();
			lblUnit.Text = U.Sym(UnitKind.Length);
			FormHelp.Attach(this, noteLabel, false);
			UpdateMode();
		}

		/// <summary>
		/// Gives the dialog its starting values. <paramref name="anyCurve"/> makes the
		/// "Keep curves curved" box appear, since it only means something when the selection
		/// contains curved members.
		/// </summary>
		public void Setup(int memberCount, bool byNumber, int count, string lengths, DivideFrom from, bool repeat, bool anyCurve)
		{
			// Without the flag, each assignment below would fire Exclusive or From_CheckedChanged.
			// For example, clearing chkByLength while chkByNumber is still unchecked would check
			// it again.
			_switching = true;
			chkByNumber.Checked = byNumber;
			chkByLength.Checked = !byNumber;
			// Setting Value outside Minimum..Maximum throws, so the count is clamped first: 0
			// becomes 2 and 20000 becomes 10000.
			numCount.Value = Math.Max(numCount.Minimum, Math.Min(numCount.Maximum, count));
			// A blank value keeps the text already in the box, which starts as "2 3".
			if (!string.IsNullOrWhiteSpace(lengths)) txtLengths.Text = lengths;
			chkFromStart.Checked = from == DivideFrom.Start;
			chkFromEnd.Checked = from == DivideFrom.End;
			chkEqual.Checked = from == DivideFrom.Equal;
			chkRepeat.Checked = repeat;
			_switching = false;
			_anyCurve = anyCurve;
			chkKeepCurved.Visible = anyCurve;
			// With 1 member the title is "Divide 1 member"; with 3 it is "Divide 3 members".
			Text = $"Divide {memberCount} member{(memberCount == 1 ? "" : "s")}";
			UpdateMode();
		}

		private void ChkByNumber_CheckedChanged(object sender, EventArgs e) => Exclusive(chkByNumber, chkByLength);
		private void ChkByLength_CheckedChanged(object sender, EventArgs e) => Exclusive(chkByLength, chkByNumber);

		/// <summary>Makes two check boxes act as radio buttons: checking one clears the other, and the last one can't be cleared.</summary>
		private void Exclusive(CheckBox changed, CheckBox other)
		{
			if (_switching) return;
			_switching = true;
			// Example: the user unchecks chkByNumber while chkByLength is clear, so chkByNumber is
			// checked again. Because _switching is still set, that re-check does not run this
			// method again.
			if (changed.Checked) other.Checked = false; else if (!other.Checked) changed.Checked = true;
			_switching = false;
			UpdateMode();
		}

		/// <summary>The three start-point choices act as radio buttons: checking one clears the others, and the last one can't be cleared.</summary>
		private void From_CheckedChanged(object sender, EventArgs e)
		{
			if (_switching) return;
			var box = (CheckBox) sender;
			_switching = true;
			if (box.Checked) { foreach (var b in new[] { chkFromStart, chkFromEnd, chkEqual }) if (b != box) b.Checked = false; }
			else if (!chkFromStart.Checked && !chkFromEnd.Checked && !chkEqual.Checked) box.Checked = true;
			_switching = false;
			UpdateMode();
		}

		private void UpdateMode()
		{
			pnlNumber.Visible = chkByNumber.Checked;
			pnlLengths.Visible = chkByLength.Checked;
			// repeating a single length is what "equal" already means
			chkRepeat.Enabled = !chkEqual.Checked;
			lblLengths.Text = chkEqual.Checked ? "Piece length:" : "Piece lengths:";
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			if (chkByLength.Checked)
			{
				// A null result means the text was rejected. The dialog stays open with the focus
				// on the text box, and Lengths keeps its previous value.
				List<double> parsed = DrawingModel.ParseLengths(txtLengths.Text, out string message);
				if (parsed == null)
				{
					MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
					txtLengths.Focus();
					return;
				}
				var internalLengths = new List<double>();
				// The values are typed in the display length unit and stored in the internal unit.
				foreach (double v in parsed) internalLengths.Add(U.In(v, UnitKind.Length));
				Lengths = internalLengths;
			}
			// In number mode Lengths is not set here.
			DialogResult = DialogResult.OK; Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			noteLabel = new Label();
			mainFlow = new FlowLayoutPanel();
			chkByNumber = new CheckBox();
			pnlNumber = new FlowLayoutPanel();
			lblCount = new Label();
			numCount = new NumericUpDown();
			chkByLength = new CheckBox();
			pnlLengths = new FlowLayoutPanel();
			rowLengths = new FlowLayoutPanel();
			lblLengths = new Label();
			txtLengths = new TextBox();
			lblUnit = new Label();
			lblHint = new Label();
			chkFromStart = new CheckBox();
			chkFromEnd = new CheckBox();
			chkEqual = new CheckBox();
			chkRepeat = new CheckBox();
			chkKeepCurved = new CheckBox();
			buttonPanel = new FlowLayoutPanel();
			okButton = new Button();
			cancelButton = new Button();
			mainFlow.SuspendLayout();
			pnlNumber.SuspendLayout();
			pnlLengths.SuspendLayout();
			rowLengths.SuspendLayout();
			buttonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize) numCount).BeginInit();
			SuspendLayout();
			//
			// mainFlow
			//
			mainFlow.AutoSize = true;
			mainFlow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			mainFlow.Controls.Add(noteLabel);
			mainFlow.Controls.Add(chkByNumber);
			mainFlow.Controls.Add(pnlNumber);
			mainFlow.Controls.Add(chkByLength);
			mainFlow.Controls.Add(pnlLengths);
			mainFlow.Controls.Add(chkKeepCurved);
			mainFlow.Controls.Add(buttonPanel);
			mainFlow.FlowDirection = FlowDirection.TopDown;
			mainFlow.Location = new Point(10, 10);
			mainFlow.Name = "mainFlow";
			mainFlow.Size = new Size(410, 330);
			mainFlow.TabIndex = 0;
			mainFlow.WrapContents = false;
			//
			// noteLabel
			//
			noteLabel.AutoSize = true;
			noteLabel.MaximumSize = new Size(400, 0);
			noteLabel.Name = "noteLabel";
			noteLabel.Size = new Size(400, 60);
			noteLabel.TabIndex = 0;
			noteLabel.Text = "Splits the selected members. By number: equal segments. By lengths: pieces of the lengths you type, measured along the member from its start (or from its end); the last piece takes what is left, and lengths that reach past the end are skipped. New nodes lie exactly on the member; member loads are copied to every piece.";
			//
			// chkByNumber
			//
			chkByNumber.AutoSize = true;
			chkByNumber.Checked = true;
			chkByNumber.CheckState = CheckState.Checked;
			chkByNumber.Margin = new Padding(3, 8, 3, 3);
			chkByNumber.Name = "chkByNumber";
			chkByNumber.Size = new Size(220, 19);
			chkByNumber.TabIndex = 1;
			chkByNumber.Text = "Divide into a number of equal segments";
			chkByNumber.UseVisualStyleBackColor = true;
			chkByNumber.CheckedChanged += ChkByNumber_CheckedChanged;
			//
			// pnlNumber
			//
			pnlNumber.AutoSize = true;
			pnlNumber.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			pnlNumber.Controls.Add(lblCount);
			pnlNumber.Controls.Add(numCount);
			pnlNumber.Margin = new Padding(22, 0, 3, 3);
			pnlNumber.Name = "pnlNumber";
			pnlNumber.Size = new Size(220, 29);
			pnlNumber.TabIndex = 2;
			pnlNumber.WrapContents = false;
			//
			// lblCount
			//
			lblCount.Anchor = AnchorStyles.Left;
			lblCount.AutoSize = true;
			lblCount.Name = "lblCount";
			lblCount.Size = new Size(120, 15);
			lblCount.TabIndex = 0;
			lblCount.Text = "Number of segments:";
			//
			// numCount
			//
			numCount.Maximum = 10000;
			numCount.Minimum = 2;
			numCount.Name = "numCount";
			numCount.Size = new Size(80, 23);
			numCount.TabIndex = 1;
			numCount.Value = 2;
			//
			// chkByLength
			//
			chkByLength.AutoSize = true;
			chkByLength.Margin = new Padding(3, 8, 3, 3);
			chkByLength.Name = "chkByLength";
			chkByLength.Size = new Size(220, 19);
			chkByLength.TabIndex = 3;
			chkByLength.Text = "Divide into pieces of given lengths";
			chkByLength.UseVisualStyleBackColor = true;
			chkByLength.CheckedChanged += ChkByLength_CheckedChanged;
			//
			// pnlLengths
			//
			pnlLengths.AutoSize = true;
			pnlLengths.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			pnlLengths.Controls.Add(rowLengths);
			pnlLengths.Controls.Add(lblHint);
			pnlLengths.Controls.Add(chkFromStart);
			pnlLengths.Controls.Add(chkFromEnd);
			pnlLengths.Controls.Add(chkEqual);
			pnlLengths.Controls.Add(chkRepeat);
			pnlLengths.FlowDirection = FlowDirection.TopDown;
			pnlLengths.Margin = new Padding(22, 0, 3, 3);
			pnlLengths.Name = "pnlLengths";
			pnlLengths.Size = new Size(380, 170);
			pnlLengths.TabIndex = 4;
			pnlLengths.Visible = false;
			pnlLengths.WrapContents = false;
			//
			// rowLengths
			//
			rowLengths.AutoSize = true;
			rowLengths.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			rowLengths.Controls.Add(lblLengths);
			rowLengths.Controls.Add(txtLengths);
			rowLengths.Controls.Add(lblUnit);
			rowLengths.Margin = new Padding(0);
			rowLengths.Name = "rowLengths";
			rowLengths.Size = new Size(330, 29);
			rowLengths.TabIndex = 0;
			rowLengths.WrapContents = false;
			//
			// lblLengths
			//
			lblLengths.Anchor = AnchorStyles.Left;
			lblLengths.AutoSize = true;
			lblLengths.Name = "lblLengths";
			lblLengths.Size = new Size(80, 15);
			lblLengths.TabIndex = 0;
			lblLengths.Text = "Piece lengths:";
			//
			// txtLengths
			//
			txtLengths.Name = "txtLengths";
			txtLengths.Size = new Size(190, 23);
			txtLengths.TabIndex = 1;
			txtLengths.Text = "2 3";
			//
			// lblUnit
			//
			lblUnit.Anchor = AnchorStyles.Left;
			lblUnit.AutoSize = true;
			lblUnit.Name = "lblUnit";
			lblUnit.Size = new Size(18, 15);
			lblUnit.TabIndex = 2;
			lblUnit.Text = "m";
			//
			// lblHint
			//
			lblHint.AutoSize = true;
			lblHint.ForeColor = SystemColors.GrayText;
			lblHint.MaximumSize = new Size(370, 0);
			lblHint.Name = "lblHint";
			lblHint.Size = new Size(360, 30);
			lblHint.TabIndex = 1;
			lblHint.Text = "e.g. 2 3, or 4*1.5 for four pieces of 1.5. The last piece takes what is left; lengths past the end are skipped.";
			//
			// chkFromStart
			//
			chkFromStart.AutoSize = true;
			chkFromStart.Checked = true;
			chkFromStart.CheckState = CheckState.Checked;
			chkFromStart.Name = "chkFromStart";
			chkFromStart.Size = new Size(250, 19);
			chkFromStart.TabIndex = 2;
			chkFromStart.Text = "Measured from the start of the member";
			chkFromStart.UseVisualStyleBackColor = true;
			chkFromStart.CheckedChanged += From_CheckedChanged;
			//
			// chkFromEnd
			//
			chkFromEnd.AutoSize = true;
			chkFromEnd.Name = "chkFromEnd";
			chkFromEnd.Size = new Size(250, 19);
			chkFromEnd.TabIndex = 3;
			chkFromEnd.Text = "Measured from the end of the member";
			chkFromEnd.UseVisualStyleBackColor = true;
			chkFromEnd.CheckedChanged += From_CheckedChanged;
			//
			// chkEqual
			//
			chkEqual.AutoSize = true;
			chkEqual.Name = "chkEqual";
			chkEqual.Size = new Size(250, 19);
			chkEqual.TabIndex = 4;
			chkEqual.Text = "Equal pieces as close as possible to the first length";
			chkEqual.UseVisualStyleBackColor = true;
			chkEqual.CheckedChanged += From_CheckedChanged;
			//
			// chkRepeat
			//
			chkRepeat.AutoSize = true;
			chkRepeat.Name = "chkRepeat";
			chkRepeat.Size = new Size(250, 19);
			chkRepeat.TabIndex = 5;
			chkRepeat.Text = "Repeat the lengths up to the other end";
			chkRepeat.UseVisualStyleBackColor = true;
			//
			// chkKeepCurved
			//
			chkKeepCurved.AutoSize = true;
			chkKeepCurved.Margin = new Padding(3, 8, 3, 3);
			chkKeepCurved.Name = "chkKeepCurved";
			chkKeepCurved.Size = new Size(300, 19);
			chkKeepCurved.TabIndex = 5;
			chkKeepCurved.Text = "Keep curves curved (otherwise straight elements)";
			chkKeepCurved.UseVisualStyleBackColor = true;
			//
			// buttonPanel
			//
			buttonPanel.AutoSize = true;
			buttonPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			buttonPanel.Controls.Add(cancelButton);
			buttonPanel.Controls.Add(okButton);
			buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			buttonPanel.Margin = new Padding(220, 12, 3, 3);
			buttonPanel.Name = "buttonPanel";
			buttonPanel.Size = new Size(180, 33);
			buttonPanel.TabIndex = 6;
			buttonPanel.WrapContents = false;
			//
			// okButton
			//
			okButton.Name = "okButton";
			okButton.Size = new Size(80, 27);
			okButton.TabIndex = 0;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OkButton_Click;
			//
			// cancelButton
			//
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(80, 27);
			cancelButton.TabIndex = 1;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			//
			// DivideForm
			//
			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(7F, 15F);
			AutoScaleMode = AutoScaleMode.Font;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			CancelButton = cancelButton;
			ClientSize = new Size(430, 350);
			Controls.Add(mainFlow);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DivideForm";
			Padding = new Padding(10);
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Divide";
			((System.ComponentModel.ISupportInitialize) numCount).EndInit();
			rowLengths.ResumeLayout(false);
			rowLengths.PerformLayout();
			pnlLengths.ResumeLayout(false);
			pnlLengths.PerformLayout();
			pnlNumber.ResumeLayout(false);
			pnlNumber.PerformLayout();
			buttonPanel.ResumeLayout(false);
			buttonPanel.PerformLayout();
			mainFlow.ResumeLayout(false);
			mainFlow.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}

}
