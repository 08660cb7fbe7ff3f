/*
 * Ask fills a RotateForm from the caller's values, shows it modally, and on OK writes angle, axis
 * and copies back through its ref parameters. The pivot array is overwritten in place by the OK
 * handler. OK reads the angle and then each pivot coordinate, and leaves the dialog open at the
 * first entry that fails to read. Pick Pivot closes the dialog with Abort so the caller can pick
 * in the view and call Ask again.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Dialog for Rotate — the rotated selection, about an axis through a pivot.
/// </summary>
public class RotateForm : Form
{
    /// <summary>
    /// Pivot boxes in X, Y, Z order, so box i pairs with pivot[i].
    /// </summary>
    private readonly TextBox[] _box;                  // pivot X|Y|Z
    /// <summary>
    /// The caller's own array, kept by reference so OK can overwrite its values.
    /// </summary>
    private          double[]  _pivot;
    private          double    _angle;

    private Label angleLabel;
    private TextBox angleBox;
    private Label angleUnit;
    private Label axisLabel;
    private ComboBox axisCombo;
    private GroupBox pivotGroup;
    private Label p1Label;
    private TextBox p1Box;
    private Label p1Unit;
    private Label p2Label;
    private TextBox p2Box;
    private Label p2Unit;
    private Label p3Label;
    private TextBox p3Box;
    private Label p3Unit;
    private Label copiesLabel;
    private NumericUpDown copiesBox;
    private Label noteLabel;
    private Button pickButton;
    private Button okButton;
    private Button cancelButton;
    private ToolTip tips;
    private System.ComponentModel.IContainer components = null;

    public RotateForm()
    {
        InitializeComponent();
        // Must follow InitializeComponent, because the boxes are null until it runs.
        _box = new[] { p1Box, p2Box, p3Box };
    }

    /// <summary>
    /// Shows the dialog — all values in display units, angle in degrees. Returns Cancel,
    /// OK, or Abort (Pick Pivot — the caller runs the viewport pick and asks again).
    /// </summary>
    public static DialogResult Ask(
        IWin32Window owner, string planeName, string note, bool offerPick,
        ref double angle, ref int axis, double[] pivot, ref int copies)
    {
        using var f = new RotateForm();
        f.noteLabel.Text = note;
        FormHelp.Attach(f, f.noteLabel, false);                   // info note, no help link

        f.angleBox.Text = DialogText.Num(angle, UnitKind.None);
        f.tips.SetToolTip(f.angleBox, "Degrees, counterclockwise about the axis (right-hand rule).");

        f.axisCombo.Items.AddRange(new object[]
            { "Work Plane Normal", "Global Z", "Global X", "Global Y" });
        // Clamps axis to 0..3: for example, 7 becomes 3 (Global Y) and -1 becomes 0.
        f.axisCombo.SelectedIndex = Math.Max(0, Math.Min(3, axis));
        f.tips.SetToolTip(f.axisCombo, "The axis through the pivot. Work Plane Normal: the normal of plane " + planeName + ".");

        f._pivot = pivot;
        for (int i = 0; i < 3; i++) f._box[i].Text = DialogText.Num(pivot[i], UnitKind.Length);
        f.p1Unit.Text = f.p2Unit.Text = f.p3Unit.Text = DisplayUnits.Sym(UnitKind.Length);
        f.tips.SetToolTip(f.pivotGroup, "The point the axis passes through (default: the centre of the selection).");

        DialogText.Set(f.copiesBox, copies);
        f.tips.SetToolTip(f.copiesBox, "0 = rotate only. Otherwise the original stays and copy k is rotated k × the angle.");

        f.pickButton.Visible = offerPick;
        f.tips.SetToolTip(f.pickButton, "Pick the pivot and the angle in the model.");

        var r = f.ShowDialog(owner);
        // On Cancel or Abort the ref values keep their input values.
        if (r == DialogResult.OK) { angle = f._angle; axis = f.axisCombo.SelectedIndex; copies = (int)f.copiesBox.Value; }
        return r;
    }

    // ── handlers ────────────────────────────────────────────────────────────────

    private void PickButton_Click(object sender, EventArgs e) { DialogResult = DialogResult.Abort; }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // When Read returns false, DialogResult stays unset and the form remains open.
        if (!DialogText.Read(this, angleBox, UnitKind.None, out double a)) return;

        var pv = new double[3];
        for (int i = 0; i < 3; i++)
            if (!DialogText.Read(this, _box[i], UnitKind.Length, out pv[i])) return;

        // Nothing is stored until all four fields read, so a bad Z leaves _angle and the pivot
        // untouched.
        _angle = a;
        Array.Copy(pv, _pivot, 3);
        DialogResult = DialogResult.OK;
    }

    // ── designer ────────────────────────────────────────────────────────────────

    protected override void Dispose(bool disposing)
    {
        // components owns the tooltip, so disposing it releases the tips.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        angleLabel = new Label();
        angleBox = new TextBox();
        angleUnit = new Label();
        axisLabel = new Label();
        axisCombo = new ComboBox();
        pivotGroup = new GroupBox();
        p1Label = new Label();
        p1Box = new TextBox();
        p1Unit = new Label();
        p2Label = new Label();
        p2Box = new TextBox();
        p2Unit = new Label();
        p3Label = new Label();
        p3Box = new TextBox();
        p3Unit = new Label();
        copiesLabel = new Label();
        copiesBox = new NumericUpDown();
        noteLabel = new Label();
        pickButton = new Button();
        okButton = new Button();
        cancelButton = new Button();
        tips = new ToolTip(components);
        pivotGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)copiesBox).BeginInit();
        SuspendLayout();
        //
        // angleLabel
        //
        angleLabel.AutoSize = true;
        angleLabel.Location = new Point(12, 15);
        angleLabel.Name = "angleLabel";
        angleLabel.Size = new Size(39, 15);
        angleLabel.Text = "Angle";
        //
        // angleBox
        //
        angleBox.Location = new Point(100, 12);
        angleBox.Name = "angleBox";
        angleBox.Size = new Size(100, 23);
        angleBox.TextAlign = HorizontalAlignment.Center;
        //
        // angleUnit
        //
        angleUnit.AutoSize = true;
        angleUnit.Location = new Point(206, 15);
        angleUnit.Name = "angleUnit";
        angleUnit.Size = new Size(20, 15);
        angleUnit.Text = "°";
        //
        // axisLabel
        //
        axisLabel.AutoSize = true;
        axisLabel.Location = new Point(12, 47);
        axisLabel.Name = "axisLabel";
        axisLabel.Size = new Size(32, 15);
        axisLabel.Text = "Axis";
        //
        // axisCombo
        //
        axisCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        axisCombo.Location = new Point(100, 44);
        axisCombo.Name = "axisCombo";
        axisCombo.Size = new Size(188, 23);
        //
        // pivotGroup
        //
        pivotGroup.Location = new Point(12, 78);
        pivotGroup.Name = "pivotGroup";
        pivotGroup.Size = new Size(276, 120);
        pivotGroup.TabStop = false;
        pivotGroup.Text = "Pivot";
        //
        // p1Label
        //
        p1Label.AutoSize = true;
        p1Label.Location = new Point(12, 27);
        p1Label.Name = "p1Label";
        p1Label.Size = new Size(40, 15);
        p1Label.Text = "X";
        //
        // p1Box
        //
        p1Box.Location = new Point(60, 24);
        p1Box.Name = "p1Box";
        p1Box.Size = new Size(120, 23);
        p1Box.TextAlign = HorizontalAlignment.Center;
        //
        // p1Unit
        //
        p1Unit.AutoSize = true;
        p1Unit.Location = new Point(186, 27);
        p1Unit.Name = "p1Unit";
        p1Unit.Size = new Size(40, 15);
        p1Unit.Text = "m";
        //
        // p2Label
        //
        p2Label.AutoSize = true;
        p2Label.Location = new Point(12, 59);
        p2Label.Name = "p2Label";
        p2Label.Size = new Size(40, 15);
        p2Label.Text = "Y";
        //
        // p2Box
        //
        p2Box.Location = new Point(60, 56);
        p2Box.Name = "p2Box";
        p2Box.Size = new Size(120, 23);
        p2Box.TextAlign = HorizontalAlignment.Center;
        //
        // p2Unit
        //
        p2Unit.AutoSize = true;
        p2Unit.Location = new Point(186, 59);
        p2Unit.Name = "p2Unit";
        p2Unit.Size = new Size(40, 15);
        p2Unit.Text = "m";
        //
        // p3Label
        //
        p3Label.AutoSize = true;
        p3Label.Location = new Point(12, 91);
        p3Label.Name = "p3Label";
        p3Label.Size = new Size(40, 15);
        p3Label.Text = "Z";
        //
        // p3Box
        //
        p3Box.Location = new Point(60, 88);
        p3Box.Name = "p3Box";
        p3Box.Size = new Size(120, 23);
        p3Box.TextAlign = HorizontalAlignment.Center;
        //
        // p3Unit
        //
        p3Unit.AutoSize = true;
        p3Unit.Location = new Point(186, 91);
        p3Unit.Name = "p3Unit";
        p3Unit.Size = new Size(40, 15);
        p3Unit.Text = "m";
        //
        // copiesLabel
        //
        copiesLabel.AutoSize = true;
        copiesLabel.Location = new Point(12, 215);
        copiesLabel.Name = "copiesLabel";
        copiesLabel.Size = new Size(46, 15);
        copiesLabel.Text = "Copies";
        //
        // copiesBox
        //
        copiesBox.Location = new Point(100, 212);
        copiesBox.Maximum = 1000;
        copiesBox.Minimum = 0;
        copiesBox.Name = "copiesBox";
        copiesBox.Size = new Size(80, 23);
        copiesBox.TextAlign = HorizontalAlignment.Center;
        //
        // noteLabel
        //
        noteLabel.Location = new Point(12, 232);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(200, 15);
        noteLabel.Visible = false;
        //
        // pickButton
        //
        pickButton.Location = new Point(12, 248);
        pickButton.Name = "pickButton";
        pickButton.Size = new Size(96, 27);
        pickButton.Text = "Pick Pivot";
        pickButton.UseVisualStyleBackColor = true;
        pickButton.Click += PickButton_Click;
        //
        // okButton
        //
        okButton.Location = new Point(116, 248);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        //
        // cancelButton
        //
        cancelButton.Location = new Point(208, 248);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        //
        // pivotGroup controls
        //
        pivotGroup.Controls.Add(p1Label);
        pivotGroup.Controls.Add(p1Box);
        pivotGroup.Controls.Add(p1Unit);
        pivotGroup.Controls.Add(p2Label);
        pivotGroup.Controls.Add(p2Box);
        pivotGroup.Controls.Add(p2Unit);
        pivotGroup.Controls.Add(p3Label);
        pivotGroup.Controls.Add(p3Box);
        pivotGroup.Controls.Add(p3Unit);
        //
        // tips
        //
        tips.AutoPopDelay = 15000;
        tips.InitialDelay = 400;
        tips.ReshowDelay = 100;
        //
        // RotateForm
        //
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(300, 287);
        Controls.Add(angleLabel);
        Controls.Add(angleBox);
        Controls.Add(angleUnit);
        Controls.Add(axisLabel);
        Controls.Add(axisCombo);
        Controls.Add(pivotGroup);
        Controls.Add(copiesLabel);
        Controls.Add(copiesBox);
        Controls.Add(noteLabel);
        Controls.Add(pickButton);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RotateForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Rotate";
        ((System.ComponentModel.ISupportInitialize)copiesBox).EndInit();
        pivotGroup.ResumeLayout(false);
        pivotGroup.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
