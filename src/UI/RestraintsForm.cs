/*
 * Edits a joint's six support directions, in order Ux, Uy, Uz, Rx, Ry, Rz, each as a held flag
 * plus a spring stiffness. The caller fills the dialog through Setup, which converts stored
 * springs into display units. Checkbox changes and preset buttons then run UpdateEnabled, which
 * greys out the spring box of every held direction. OK parses every spring box, stops at the first
 * bad one, converts the values back from display units, and only then writes Fix and Spring and
 * closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>Support restraints: which global directions a joint (or a selection) is supported in.
/// Presets pick the usual support kinds.</summary>
public class RestraintsForm : Form
{
    /// <summary>
    /// The three control arrays share index d, so _fix[d], _spring[d] and _unit[d] describe the
    /// same direction, and that order must match Kind.
    /// </summary>
    private readonly CheckBox[] _fix;      // Ux Uy Uz Rx Ry Rz
    private readonly TextBox[] _spring;
    private readonly Label[] _unit;
    /// <summary>
    /// While Setup loads the checkboxes, each CheckedChanged skips UpdateEnabled; Setup then runs
    /// it once.
    /// </summary>
    private bool _loading;

    private Label noteLabel;
    private FlowLayoutPanel presetPanel;
    private Label presetLabel;
    private Button btnFixed;
    private Button btnPinned;
    private Button btnRoller;
    private Button btnFree;
    private TableLayoutPanel dofTable;
    private Label hdrDof;
    private Label hdrSpring;
    private CheckBox chkUx;
    private TextBox txtKx;
    private Label lblUx;
    private CheckBox chkUy;
    private TextBox txtKy;
    private Label lblUy;
    private CheckBox chkUz;
    private TextBox txtKz;
    private Label lblUz;
    private CheckBox chkRx;
    private TextBox txtKrx;
    private Label lblRx;
    private CheckBox chkRy;
    private TextBox txtKry;
    private Label lblRy;
    private CheckBox chkRz;
    private TextBox txtKrz;
    private Label lblRz;
    private FlowLayoutPanel buttonPanel;
    private Button okButton;
    private Button cancelButton;

    /// <summary>
    /// The caller reads these after DialogResult.OK; they are written only when all six spring
    /// boxes pass validation.
    /// </summary>
    public bool[] Fix { get; } = new bool[6];
    public double[] Spring { get; } = new double[6];

    private System.ComponentModel.IContainer? components = null;

    public RestraintsForm()
    {
        InitializeComponent();
        // The arrays are built after InitializeComponent, because the controls are null until it
        // runs.
        _fix = new[] { chkUx, chkUy, chkUz, chkRx, chkRy, chkRz };
        _spring = new[] { txtKx, txtKy, txtKz, txtKrx, txtKry, txtKrz };
        _unit = new[] { lblUx, lblUy, lblUz, lblRx, lblRy, lblRz };
        for (int d = 0; d < 6; d++)
        {
            _fix[d].CheckedChanged += (_, _) => UpdateEnabled();
            // Rotational rows append " /rad" to the Moment unit symbol.
            _unit[d].Text = DisplayUnits.Sym(Kind(d)) + (d < 3 ? "" : " /rad");
        }
        FormHelp.Attach(this, noteLabel, false);
    }

    // DOF 0-2 translation, 3-5 rotation.
    private static UnitKind Kind(int dof) => dof < 3 ? UnitKind.LineLoad : UnitKind.Moment;

    /// <summary>Show the form filled with the current restraints of the selection (fix + spring).</summary>
    public void Setup(bool[] fix, double[] spring)
    {
        _loading = true;
        for (int d = 0; d < 6; d++)
        {
            _fix[d].Checked = fix[d];
            _spring[d].Text = DisplayUnits.Out(spring[d], Kind(d)).ToString("0.######", System.Globalization.CultureInfo.CurrentCulture);
        }
        _loading = false;
        UpdateEnabled();
    }

    // A spring only matters where the direction is free.
    private void UpdateEnabled()
    {
        if (_loading) return;
        for (int d = 0; d < 6; d++) _spring[d].Enabled = !_fix[d].Checked;
    }

    /// <summary>
    /// Only the checkboxes change here; their CheckedChanged handlers update the spring boxes.
    /// Spring text stays as typed.
    /// </summary>
    private void Preset(SupportType t)
    {
        var f = SupportTypes.FlagsOf(t);
        for (int d = 0; d < 6; d++) _fix[d].Checked = f[d];
    }

    private void BtnFixed_Click(object? sender, EventArgs e) => Preset(SupportType.Fixed);
    private void BtnPinned_Click(object? sender, EventArgs e) => Preset(SupportType.Pinned);
    private void BtnRoller_Click(object? sender, EventArgs e) => Preset(SupportType.RollerZ);
    private void BtnFree_Click(object? sender, EventArgs e)
    {
        Preset(SupportType.Free);
        // The Free preset also resets every spring to 0, which means no spring.
        foreach (var t in _spring) t.Text = "0";
    }

    private void OkButton_Click(object? sender, EventArgs e)
    {
        var spring = new double[6];
        for (int d = 0; d < 6; d++)
        {
            // Entered number in the current display units; converted below.
            double v = 0; string t = _spring[d].Text.Trim();
            // Text that fails to parse or is negative turns the box pink and gives it focus. The
            // dialog stays open with Fix and Spring unchanged, and boxes on held directions are
            // checked too.
            if (t.Length > 0 && (!GridSystem.TryParseNumber(t, out v) || v < 0))
            {
                _spring[d].BackColor = Color.MistyRose; _spring[d].Focus();
                return;
            }
            // Clears the pink left by an earlier failed attempt.
            _spring[d].BackColor = SystemColors.Window;
            spring[d] = DisplayUnits.In(v, Kind(d));
        }
        // This is a separate loop so that Fix and Spring change only after all six boxes are
        // valid.
        for (int d = 0; d < 6; d++)
        {
            Fix[d] = _fix[d].Checked;
            Spring[d] = _fix[d].Checked ? 0 : spring[d];   // a fixed direction carries no spring
        }
        // okButton has no DialogResult of its own, so the modal dialog closes only when this line
        // is reached.
        DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        noteLabel = new Label();
        presetPanel = new FlowLayoutPanel();
        presetLabel = new Label();
        btnFixed = new Button();
        btnPinned = new Button();
        btnRoller = new Button();
        btnFree = new Button();
        dofTable = new TableLayoutPanel();
        hdrDof = new Label();
        hdrSpring = new Label();
        chkUx = new CheckBox();
        txtKx = new TextBox();
        lblUx = new Label();
        chkUy = new CheckBox();
        txtKy = new TextBox();
        lblUy = new Label();
        chkUz = new CheckBox();
        txtKz = new TextBox();
        lblUz = new Label();
        chkRx = new CheckBox();
        txtKrx = new TextBox();
        lblRx = new Label();
        chkRy = new CheckBox();
        txtKry = new TextBox();
        lblRy = new Label();
        chkRz = new CheckBox();
        txtKrz = new TextBox();
        lblRz = new Label();
        buttonPanel = new FlowLayoutPanel();
        okButton = new Button();
        cancelButton = new Button();
        presetPanel.SuspendLayout();
        dofTable.SuspendLayout();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        //
        // noteLabel
        //
        noteLabel.Dock = DockStyle.Top;
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(420, 48);
        noteLabel.Text = "Tick the directions the support holds (global axes). A free direction can have an elastic spring (0 = none). The restraint is given to the selected nodes now and to the nodes you click or box next.";
        //
        // presetPanel
        //
        presetPanel.Controls.Add(presetLabel);
        presetPanel.Controls.Add(btnFixed);
        presetPanel.Controls.Add(btnPinned);
        presetPanel.Controls.Add(btnRoller);
        presetPanel.Controls.Add(btnFree);
        presetPanel.Dock = DockStyle.Top;
        presetPanel.Name = "presetPanel";
        presetPanel.Size = new Size(420, 36);
        presetPanel.TabIndex = 0;
        //
        // presetLabel
        //
        presetLabel.AutoSize = true;
        presetLabel.Margin = new Padding(0, 8, 6, 0);
        presetLabel.Name = "presetLabel";
        presetLabel.Text = "Preset:";
        //
        // btnFixed
        //
        btnFixed.Name = "btnFixed";
        btnFixed.Size = new Size(90, 27);
        btnFixed.Text = "Fixed";
        btnFixed.UseVisualStyleBackColor = true;
        btnFixed.Click += BtnFixed_Click;
        //
        // btnPinned
        //
        btnPinned.Name = "btnPinned";
        btnPinned.Size = new Size(90, 27);
        btnPinned.Text = "Pinned";
        btnPinned.UseVisualStyleBackColor = true;
        btnPinned.Click += BtnPinned_Click;
        //
        // btnRoller
        //
        btnRoller.Name = "btnRoller";
        btnRoller.Size = new Size(90, 27);
        btnRoller.Text = "Roller (Uz)";
        btnRoller.UseVisualStyleBackColor = true;
        btnRoller.Click += BtnRoller_Click;
        //
        // btnFree
        //
        btnFree.Name = "btnFree";
        btnFree.Size = new Size(90, 27);
        btnFree.Text = "Free";
        btnFree.UseVisualStyleBackColor = true;
        btnFree.Click += BtnFree_Click;
        //
        // dofTable
        //
        dofTable.ColumnCount = 3;
        dofTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
        dofTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
        dofTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        dofTable.Controls.Add(hdrDof, 0, 0);
        dofTable.Controls.Add(hdrSpring, 1, 0);
        dofTable.Controls.Add(chkUx, 0, 1);
        dofTable.Controls.Add(txtKx, 1, 1);
        dofTable.Controls.Add(lblUx, 2, 1);
        dofTable.Controls.Add(chkUy, 0, 2);
        dofTable.Controls.Add(txtKy, 1, 2);
        dofTable.Controls.Add(lblUy, 2, 2);
        dofTable.Controls.Add(chkUz, 0, 3);
        dofTable.Controls.Add(txtKz, 1, 3);
        dofTable.Controls.Add(lblUz, 2, 3);
        dofTable.Controls.Add(chkRx, 0, 4);
        dofTable.Controls.Add(txtKrx, 1, 4);
        dofTable.Controls.Add(lblRx, 2, 4);
        dofTable.Controls.Add(chkRy, 0, 5);
        dofTable.Controls.Add(txtKry, 1, 5);
        dofTable.Controls.Add(lblRy, 2, 5);
        dofTable.Controls.Add(chkRz, 0, 6);
        dofTable.Controls.Add(txtKrz, 1, 6);
        dofTable.Controls.Add(lblRz, 2, 6);
        dofTable.Dock = DockStyle.Fill;
        dofTable.Name = "dofTable";
        dofTable.RowCount = 7;
        dofTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        dofTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        dofTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        dofTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        dofTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        dofTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        dofTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        dofTable.TabIndex = 1;
        //
        // hdrDof
        //
        hdrDof.Anchor = AnchorStyles.Left;
        hdrDof.AutoSize = true;
        hdrDof.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        hdrDof.Name = "hdrDof";
        hdrDof.Text = "Fixed direction";
        //
        // hdrSpring
        //
        hdrSpring.Anchor = AnchorStyles.Left;
        hdrSpring.AutoSize = true;
        hdrSpring.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        hdrSpring.Name = "hdrSpring";
        hdrSpring.Text = "Spring (if free)";
        //
        // chkUx
        //
        chkUx.Anchor = AnchorStyles.Left;
        chkUx.AutoSize = true;
        chkUx.Name = "chkUx";
        chkUx.TabIndex = 0;
        chkUx.Text = "Ux  (Translation X)";
        chkUx.UseVisualStyleBackColor = true;
        //
        // txtKx
        //
        txtKx.Dock = DockStyle.Fill;
        txtKx.Name = "txtKx";
        txtKx.TabIndex = 1;
        txtKx.Text = "0";
        //
        // lblUx
        //
        lblUx.Anchor = AnchorStyles.Left;
        lblUx.AutoSize = true;
        lblUx.Name = "lblUx";
        lblUx.Text = "unit";
        //
        // chkUy
        //
        chkUy.Anchor = AnchorStyles.Left;
        chkUy.AutoSize = true;
        chkUy.Name = "chkUy";
        chkUy.TabIndex = 2;
        chkUy.Text = "Uy  (Translation Y)";
        chkUy.UseVisualStyleBackColor = true;
        //
        // txtKy
        //
        txtKy.Dock = DockStyle.Fill;
        txtKy.Name = "txtKy";
        txtKy.TabIndex = 3;
        txtKy.Text = "0";
        //
        // lblUy
        //
        lblUy.Anchor = AnchorStyles.Left;
        lblUy.AutoSize = true;
        lblUy.Name = "lblUy";
        lblUy.Text = "unit";
        //
        // chkUz
        //
        chkUz.Anchor = AnchorStyles.Left;
        chkUz.AutoSize = true;
        chkUz.Name = "chkUz";
        chkUz.TabIndex = 4;
        chkUz.Text = "Uz  (Translation Z)";
        chkUz.UseVisualStyleBackColor = true;
        //
        // txtKz
        //
        txtKz.Dock = DockStyle.Fill;
        txtKz.Name = "txtKz";
        txtKz.TabIndex = 5;
        txtKz.Text = "0";
        //
        // lblUz
        //
        lblUz.Anchor = AnchorStyles.Left;
        lblUz.AutoSize = true;
        lblUz.Name = "lblUz";
        lblUz.Text = "unit";
        //
        // chkRx
        //
        chkRx.Anchor = AnchorStyles.Left;
        chkRx.AutoSize = true;
        chkRx.Name = "chkRx";
        chkRx.TabIndex = 6;
        chkRx.Text = "Rx  (Rotation about X)";
        chkRx.UseVisualStyleBackColor = true;
        //
        // txtKrx
        //
        txtKrx.Dock = DockStyle.Fill;
        txtKrx.Name = "txtKrx";
        txtKrx.TabIndex = 7;
        txtKrx.Text = "0";
        //
        // lblRx
        //
        lblRx.Anchor = AnchorStyles.Left;
        lblRx.AutoSize = true;
        lblRx.Name = "lblRx";
        lblRx.Text = "unit";
        //
        // chkRy
        //
        chkRy.Anchor = AnchorStyles.Left;
        chkRy.AutoSize = true;
        chkRy.Name = "chkRy";
        chkRy.TabIndex = 8;
        chkRy.Text = "Ry  (Rotation about Y)";
        chkRy.UseVisualStyleBackColor = true;
        //
        // txtKry
        //
        txtKry.Dock = DockStyle.Fill;
        txtKry.Name = "txtKry";
        txtKry.TabIndex = 9;
        txtKry.Text = "0";
        //
        // lblRy
        //
        lblRy.Anchor = AnchorStyles.Left;
        lblRy.AutoSize = true;
        lblRy.Name = "lblRy";
        lblRy.Text = "unit";
        //
        // chkRz
        //
        chkRz.Anchor = AnchorStyles.Left;
        chkRz.AutoSize = true;
        chkRz.Name = "chkRz";
        chkRz.TabIndex = 10;
        chkRz.Text = "Rz  (Rotation about Z)";
        chkRz.UseVisualStyleBackColor = true;
        //
        // txtKrz
        //
        txtKrz.Dock = DockStyle.Fill;
        txtKrz.Name = "txtKrz";
        txtKrz.TabIndex = 11;
        txtKrz.Text = "0";
        //
        // lblRz
        //
        lblRz.Anchor = AnchorStyles.Left;
        lblRz.AutoSize = true;
        lblRz.Name = "lblRz";
        lblRz.Text = "unit";
        //
        // buttonPanel
        //
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.FlowDirection = FlowDirection.RightToLeft;
        buttonPanel.Name = "buttonPanel";
        buttonPanel.Padding = new Padding(0, 8, 0, 0);
        buttonPanel.Size = new Size(420, 40);
        buttonPanel.TabIndex = 2;
        //
        // okButton
        //
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        //
        // cancelButton
        //
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        //
        // RestraintsForm
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        AcceptButton = okButton;
        CancelButton = cancelButton;
        ClientSize = new Size(440, 380);
        Controls.Add(dofTable);
        Controls.Add(presetPanel);
        Controls.Add(noteLabel);
        Controls.Add(buttonPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RestraintsForm";
        Padding = new Padding(10);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Support restraints";
        presetPanel.ResumeLayout(false);
        presetPanel.PerformLayout();
        dofTable.ResumeLayout(false);
        dofTable.PerformLayout();
        buttonPanel.ResumeLayout(false);
        ResumeLayout(false);
    }
}
