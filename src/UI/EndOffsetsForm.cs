/*
 * Shows three mutually exclusive offset modes and, on OK, checks the typed text and hands the
 * result back through Mode, OffsetI, OffsetJ and RigidFactor. The caller calls Setup before
 * showing the dialog, so the fields hold the current values. Mode_CheckedChanged keeps exactly one
 * check box on, and UpdateMode then shows only the inputs that mode uses. Cancel closes the dialog
 * without writing any property.
 */
namespace SOLLAVIK.Frame3D.UI;

using SOLLAVIK.Frame3D.Model;

/// <summary>
/// Assigns the end offsets and the rigid-zone factor to the selected members - by hand, or
/// from the joint (half the connected members' depths).
/// </summary>
public class EndOffsetsForm : Form
{
    public enum OffsetMode
    {
        FromConnected = 0,
        Typed = 1,
        None = 2
    }

    /// <summary>The rigid-zone factor, 0..1 of each end offset.</summary>
    public double RigidFactor { get; private set; } = 1.0;

    public EndOffsetsForm()
    {
        InitializeComponent();

        lblStartUnit.Text = lblEndUnit.Text = DisplayUnits.Sym(UnitKind.Length);
        FormHelp.Attach(this, noteLabel, false);
        UpdateMode();
    }

    /// <summary>
    /// Worked out from the check boxes each time it is read, and chkAuto is never tested, so
    /// FromConnected is simply the case where neither of the other two is on.
    /// </summary>
    public OffsetMode Mode => chkTyped.Checked ? OffsetMode.Typed : (chkNone.Checked ? OffsetMode.None : OffsetMode.FromConnected);

    /// <summary>Metres at the start and end of the selection (0 when automatic - ignored then).</summary>
    public double OffsetI { get; private set; }

    public double OffsetJ { get; private set; }

    /// <summary>Shows the target description and fills in the current offsets and factor.</summary>
    public void Setup(string targets, double offsetI, double offsetJ, double factor)
    {
        lblTargets.Text = targets;
        txtStart.Text = DisplayUnits.Out(offsetI, UnitKind.Length).ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
        txtEnd.Text = DisplayUnits.Out(offsetJ, UnitKind.Length).ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
        // Any factor that is not 0 or above is shown as 1: 0.5 appears as "0.5", and 0 appears as
        // "0".
        txtFactor.Text = (factor >= 0 ? factor : 1.0).ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
        UpdateMode();
    }

    /// <summary>
    /// Set while Mode_CheckedChanged changes the other boxes, so the CheckedChanged events those
    /// changes raise return at once instead of running the handler again.
    /// </summary>
    private bool _switching;

    private void Mode_CheckedChanged(object? sender, EventArgs e)
    {
        if (_switching) return;
        var cb = (CheckBox)sender!;
        _switching = true;
        // Turning a box on clears the other two; turning off the last box that was on is undone
        // below.
        if (cb.Checked)
        {
            foreach (CheckBox other in new[] { chkAuto, chkTyped, chkNone })
                if (!ReferenceEquals(other, cb)) other.Checked = false;
        }
        else if (!chkAuto.Checked && !chkTyped.Checked && !chkNone.Checked)
        {
            cb.Checked = true;                  // a radio group - one is always on
        }
        _switching = false;
        UpdateMode();
    }

    private void UpdateMode()
    {
        pnlTyped.Visible = chkTyped.Checked;
        pnlFactor.Visible = !chkNone.Checked;
    }

    /// <summary>
    /// Tries the current culture first and then the invariant one, so on a comma-decimal system
    /// both "0,5" and "0.5" parse. A value outside min..max is rejected, and so is NaN, because its
    /// comparisons fail. On rejection the user sees a message and the box is focused and selected.
    /// A false return tells the caller to stop.
    /// </summary>
    private bool Read(TextBox box, string what, double min, double max, out double v)
    {
        var ci = System.Globalization.CultureInfo.CurrentCulture;
        if ((double.TryParse(box.Text, System.Globalization.NumberStyles.Float, ci, out v)
             || double.TryParse(box.Text, System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out v))
            && v >= min && v <= max) return true;
        // The message reads "from 0 up." when max is infinite and "from 0 to 1." otherwise.
        MessageBox.Show(this, what + ": type a number from " + min.ToString(ci)
            + (double.IsPositiveInfinity(max) ? " up." : " to " + max.ToString(ci) + "."),
            Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        box.Focus();
        box.SelectAll();
        return false;
    }

    private void OkButton_Click(object? sender, EventArgs e)
    {
        // These defaults cover the fields a mode skips: with None the factor stays 1, and outside
        // Typed both offsets stay 0.
        double factor = 1, ioff = 0, joff = 0;
        // The factor is read first, so a bad factor is reported before any offset.
        if (!chkNone.Checked && !Read(txtFactor, "Rigid-zone factor", 0d, 1d, out factor)) return;
        if (chkTyped.Checked)
        {
            if (!Read(txtStart, "Offset at the start", 0d, double.PositiveInfinity, out ioff)) return;
            if (!Read(txtEnd, "Offset at the end", 0d, double.PositiveInfinity, out joff)) return;
        }
        // The properties are written only after every read has succeeded, so a rejected entry
        // leaves the earlier values in place. The typed numbers go back through DisplayUnits.In,
        // mirroring the DisplayUnits.Out used in Setup.
        OffsetI = DisplayUnits.In(ioff, UnitKind.Length);
        OffsetJ = DisplayUnits.In(joff, UnitKind.Length);
        RigidFactor = factor;
        DialogResult = DialogResult.OK;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        mainFlow = new FlowLayoutPanel();
        noteLabel = new Label();
        lblTargets = new Label();
        chkAuto = new CheckBox();
        chkTyped = new CheckBox();
        pnlTyped = new TableLayoutPanel();
        lblStart = new Label();
        txtStart = new TextBox();
        lblStartUnit = new Label();
        lblEnd = new Label();
        txtEnd = new TextBox();
        lblEndUnit = new Label();
        chkNone = new CheckBox();
        pnlFactor = new FlowLayoutPanel();
        lblFactor = new Label();
        txtFactor = new TextBox();
        lblFactorHint = new Label();
        buttonPanel = new FlowLayoutPanel();
        okButton = new Button();
        cancelButton = new Button();
        mainFlow.SuspendLayout();
        pnlTyped.SuspendLayout();
        pnlFactor.SuspendLayout();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        // 
        // mainFlow
        // 
        mainFlow.AutoSize = true;
        mainFlow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        mainFlow.Controls.Add(noteLabel);
        mainFlow.Controls.Add(lblTargets);
        mainFlow.Controls.Add(chkAuto);
        mainFlow.Controls.Add(chkTyped);
        mainFlow.Controls.Add(pnlTyped);
        mainFlow.Controls.Add(chkNone);
        mainFlow.Controls.Add(pnlFactor);
        mainFlow.Controls.Add(buttonPanel);
        mainFlow.FlowDirection = FlowDirection.TopDown;
        mainFlow.Location = new Point(10, 10);
        mainFlow.Name = "mainFlow";
        mainFlow.Size = new Size(410, 300);
        mainFlow.TabIndex = 0;
        mainFlow.WrapContents = false;
        // 
        // noteLabel
        // 
        noteLabel.AutoSize = true;
        noteLabel.MaximumSize = new Size(400, 0);
        noteLabel.Name = "noteLabel";
        noteLabel.Size = new Size(400, 75);
        noteLabel.TabIndex = 0;
        noteLabel.Text = "An end offset is the length of a member inside a joint: half the column depth for a beam, half the beam depth for a column. The rigid-zone factor sets how much of it is rigid: 1 = the joint is rigid and the member is designed at the joint faces; 0.5 is common for concrete frames; 0 = centre-line model. Offsets are drawn as thick orange ends; F5 analyses with them.";
        // 
        // lblTargets
        // 
        lblTargets.AutoSize = true;
        lblTargets.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        lblTargets.MaximumSize = new Size(400, 0);
        lblTargets.Name = "lblTargets";
        lblTargets.Size = new Size(150, 15);
        lblTargets.TabIndex = 1;
        lblTargets.Text = "All members";
        // 
        // chkAuto
        // 
        chkAuto.AutoSize = true;
        chkAuto.Checked = true;
        chkAuto.CheckState = CheckState.Checked;
        chkAuto.Margin = new Padding(3, 8, 3, 3);
        chkAuto.Name = "chkAuto";
        chkAuto.Size = new Size(380, 19);
        chkAuto.TabIndex = 2;
        chkAuto.Text = "From the connected members (half their size, worked out for each end)";
        chkAuto.UseVisualStyleBackColor = true;
        chkAuto.CheckedChanged += Mode_CheckedChanged;
        // 
        // chkTyped
        // 
        chkTyped.AutoSize = true;
        chkTyped.Margin = new Padding(3, 8, 3, 3);
        chkTyped.Name = "chkTyped";
        chkTyped.Size = new Size(380, 19);
        chkTyped.TabIndex = 3;
        chkTyped.Text = "Typed in (the same at every selected member)";
        chkTyped.UseVisualStyleBackColor = true;
        chkTyped.CheckedChanged += Mode_CheckedChanged;
        // 
        // pnlTyped
        // 
        pnlTyped.AutoSize = true;
        pnlTyped.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        pnlTyped.ColumnCount = 3;
        pnlTyped.ColumnStyles.Add(new ColumnStyle());
        pnlTyped.ColumnStyles.Add(new ColumnStyle());
        pnlTyped.ColumnStyles.Add(new ColumnStyle());
        pnlTyped.Controls.Add(lblStart, 0, 0);
        pnlTyped.Controls.Add(txtStart, 1, 0);
        pnlTyped.Controls.Add(lblStartUnit, 2, 0);
        pnlTyped.Controls.Add(lblEnd, 0, 1);
        pnlTyped.Controls.Add(txtEnd, 1, 1);
        pnlTyped.Controls.Add(lblEndUnit, 2, 1);
        pnlTyped.Margin = new Padding(22, 0, 3, 3);
        pnlTyped.Name = "pnlTyped";
        pnlTyped.RowCount = 2;
        pnlTyped.RowStyles.Add(new RowStyle());
        pnlTyped.RowStyles.Add(new RowStyle());
        pnlTyped.Size = new Size(280, 58);
        pnlTyped.TabIndex = 4;
        pnlTyped.Visible = false;
        // 
        // lblStart
        // 
        lblStart.Anchor = AnchorStyles.Left;
        lblStart.AutoSize = true;
        lblStart.Name = "lblStart";
        lblStart.Size = new Size(160, 15);
        lblStart.TabIndex = 0;
        lblStart.Text = "Offset at the start (node i):";
        // 
        // lblEnd
        // 
        lblEnd.Anchor = AnchorStyles.Left;
        lblEnd.AutoSize = true;
        lblEnd.Name = "lblEnd";
        lblEnd.Size = new Size(160, 15);
        lblEnd.TabIndex = 3;
        lblEnd.Text = "Offset at the end (node j):";
        // 
        // txtStart
        // 
        txtStart.Name = "txtStart";
        txtStart.Size = new Size(80, 23);
        txtStart.TabIndex = 1;
        txtStart.Text = "0";
        // 
        // txtEnd
        // 
        txtEnd.Name = "txtEnd";
        txtEnd.Size = new Size(80, 23);
        txtEnd.TabIndex = 4;
        txtEnd.Text = "0";
        // 
        // lblStartUnit
        // 
        lblStartUnit.Anchor = AnchorStyles.Left;
        lblStartUnit.AutoSize = true;
        lblStartUnit.Name = "lblStartUnit";
        lblStartUnit.Size = new Size(18, 15);
        lblStartUnit.TabIndex = 2;
        lblStartUnit.Text = "m";
        // 
        // lblEndUnit
        // 
        lblEndUnit.Anchor = AnchorStyles.Left;
        lblEndUnit.AutoSize = true;
        lblEndUnit.Name = "lblEndUnit";
        lblEndUnit.Size = new Size(18, 15);
        lblEndUnit.TabIndex = 5;
        lblEndUnit.Text = "m";
        // 
        // chkNone
        // 
        chkNone.AutoSize = true;
        chkNone.Margin = new Padding(3, 8, 3, 3);
        chkNone.Name = "chkNone";
        chkNone.Size = new Size(300, 19);
        chkNone.TabIndex = 5;
        chkNone.Text = "None (remove the offsets: centre-line model)";
        chkNone.UseVisualStyleBackColor = true;
        chkNone.CheckedChanged += Mode_CheckedChanged;
        // 
        // pnlFactor
        // 
        pnlFactor.AutoSize = true;
        pnlFactor.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        pnlFactor.Controls.Add(lblFactor);
        pnlFactor.Controls.Add(txtFactor);
        pnlFactor.Controls.Add(lblFactorHint);
        pnlFactor.Margin = new Padding(3, 12, 3, 3);
        pnlFactor.Name = "pnlFactor";
        pnlFactor.Size = new Size(380, 29);
        pnlFactor.TabIndex = 6;
        pnlFactor.WrapContents = false;
        // 
        // lblFactor
        // 
        lblFactor.Anchor = AnchorStyles.Left;
        lblFactor.AutoSize = true;
        lblFactor.Name = "lblFactor";
        lblFactor.Size = new Size(110, 15);
        lblFactor.TabIndex = 0;
        lblFactor.Text = "Rigid-zone factor:";
        // 
        // txtFactor
        // 
        txtFactor.Name = "txtFactor";
        txtFactor.Size = new Size(60, 23);
        txtFactor.TabIndex = 1;
        txtFactor.Text = "1";
        // 
        // lblFactorHint
        // 
        lblFactorHint.Anchor = AnchorStyles.Left;
        lblFactorHint.AutoSize = true;
        lblFactorHint.ForeColor = SystemColors.GrayText;
        lblFactorHint.Name = "lblFactorHint";
        lblFactorHint.Size = new Size(170, 15);
        lblFactorHint.TabIndex = 2;
        lblFactorHint.Text = "0 … 1 (1 = fully rigid)";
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
        buttonPanel.TabIndex = 7;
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
        // EndOffsetsForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        CancelButton = cancelButton;
        ClientSize = new Size(430, 320);
        Controls.Add(mainFlow);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "EndOffsetsForm";
        Padding = new Padding(10);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "End offsets and rigid end zones";
        pnlTyped.ResumeLayout(false);
        pnlTyped.PerformLayout();
        pnlFactor.ResumeLayout(false);
        pnlFactor.PerformLayout();
        buttonPanel.ResumeLayout(false);
        buttonPanel.PerformLayout();
        mainFlow.ResumeLayout(false);
        mainFlow.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    private System.ComponentModel.IContainer? components = null;
    private FlowLayoutPanel mainFlow = null!;
    private Label noteLabel = null!;
    private Label lblTargets = null!;
    private CheckBox chkAuto = null!;
    private CheckBox chkTyped = null!;
    private TableLayoutPanel pnlTyped = null!;
    private Label lblStart = null!;
    private TextBox txtStart = null!;
    private Label lblStartUnit = null!;
    private Label lblEnd = null!;
    private TextBox txtEnd = null!;
    private Label lblEndUnit = null!;
    private CheckBox chkNone = null!;
    private FlowLayoutPanel pnlFactor = null!;
    private Label lblFactor = null!;
    private TextBox txtFactor = null!;
    private Label lblFactorHint = null!;
    private FlowLayoutPanel buttonPanel = null!;
    private Button okButton = null!;
    private Button cancelButton = null!;
}
