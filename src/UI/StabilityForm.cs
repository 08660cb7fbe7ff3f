/*
 * Shows a modal two-row chooser for the steel stability method and returns the user's choice. Pick
 * builds the form, replaces the row captions and notes, preselects a row from the current method
 * and shows its note before display. Afterwards row 1 maps to effective length and any other row
 * to direct analysis.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Picks how AISC 360-22 design for stability is applied to the steel design.
/// </summary>
public class StabilityForm : Form
{
    private ListBox methodList;
    private Label infoLabel;
    private FlowLayoutPanel buttonPanel;
    private Button cancelButton;
    private Button okButton;
    /// <summary>
    /// Notes indexed by list row, so entry 0 belongs to row 0; Pick replaces this array.
    /// </summary>
    private string[] _info = new string[2];
    private System.ComponentModel.IContainer? components = null;

    public StabilityForm()
    {
        InitializeComponent();
    }

    /// <summary>Shows the method chooser; returns the picked method, or null when cancelled.</summary>
    /// <param name="current">Method to preselect.</param>
    /// <param name="title">Dialog title.</param>
    /// <param name="items">The two method rows.</param>
    /// <param name="direct">Note shown under the Direct Analysis Method.</param>
    /// <param name="effective">Note shown under the Effective Length Method.</param>
    public static SteelStabilityMethod? Pick(IWin32Window? owner, SteelStabilityMethod current,
        string title, string[] items, string direct, string effective)
    {
        using var f = new StabilityForm();
        f.Text = title;
        // Copies only as many captions as both arrays allow, so a short array keeps the built-in
        // captions.
        for (int i = 0; i < items.Length && i < f.methodList.Items.Count; i++) f.methodList.Items[i] = items[i];
        f._info = new[] { direct, effective };
        f.methodList.SelectedIndex = current == SteelStabilityMethod.EffectiveLength ? 1 : 0;
        f.ShowInfo();
        // Cancel, Esc or closing the window gives null.
        return f.ShowDialog(owner) == DialogResult.OK
            ? (f.methodList.SelectedIndex == 1 ? SteelStabilityMethod.EffectiveLength : SteelStabilityMethod.DirectAnalysis)
            : null;
    }

    private void MethodList_SelectedIndexChanged(object? sender, EventArgs e) => ShowInfo();

    private void MethodList_DoubleClick(object? sender, EventArgs e)
    {
        // Setting DialogResult closes the modal dialog as OK; a double-click with no selection
        // does nothing.
        if (methodList.SelectedIndex >= 0) DialogResult = DialogResult.OK;
    }

    private void ShowInfo()
    {
        int i = methodList.SelectedIndex;
        // With no selection (index -1) or no matching note, the label is cleared instead of
        // throwing.
        infoLabel.Text = i >= 0 && i < _info.Length ? _info[i] : "";
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        methodList = new ListBox();
        infoLabel = new Label();
        buttonPanel = new FlowLayoutPanel();
        cancelButton = new Button();
        okButton = new Button();
        buttonPanel.SuspendLayout();
        SuspendLayout();

        methodList.Dock = DockStyle.Top;
        methodList.IntegralHeight = false;
        methodList.Items.AddRange(new object[] {
            "Direct Analysis Method (Chapter C) – recommended",
            "Effective Length Method (Appendix 7.2) – K as entered"});
        methodList.Location = new Point(10, 10);
        methodList.Name = "methodList";
        methodList.Size = new Size(500, 44);
        methodList.TabIndex = 0;
        methodList.SelectedIndexChanged += MethodList_SelectedIndexChanged;
        methodList.DoubleClick += MethodList_DoubleClick;

        infoLabel.BorderStyle = BorderStyle.FixedSingle;
        infoLabel.Dock = DockStyle.Fill;
        infoLabel.Location = new Point(10, 54);
        infoLabel.Name = "infoLabel";
        infoLabel.Padding = new Padding(6);
        infoLabel.Size = new Size(500, 196);
        infoLabel.TabIndex = 1;

        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.FlowDirection = FlowDirection.RightToLeft;
        buttonPanel.Location = new Point(10, 250);
        buttonPanel.Name = "buttonPanel";
        buttonPanel.Padding = new Padding(0, 8, 0, 0);
        buttonPanel.Size = new Size(500, 40);
        buttonPanel.TabIndex = 2;

        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(80, 27);
        cancelButton.TabIndex = 1;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;

        okButton.DialogResult = DialogResult.OK;
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.TabIndex = 0;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;

        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(520, 300);
        Controls.Add(infoLabel);
        Controls.Add(methodList);
        Controls.Add(buttonPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "StabilityForm";
        Padding = new Padding(10);
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "AISC 360-22: design for stability";
        buttonPanel.ResumeLayout(false);
        ResumeLayout(false);
    }
}
