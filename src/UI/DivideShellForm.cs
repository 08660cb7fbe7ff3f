/*
 * Shows a modal dialog that asks how many pieces to split area shells into along their local x and
 * y, or offers a cut by a picked line instead. Ask fills the boxes from the caller's counts, shows
 * the form and copies the counts back only when OK closes it.
 */
using System;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Asks how many pieces to divide an area shell into along its local
/// x and y.
/// </summary>
public partial class DivideShellForm : Form
{
    public DivideShellForm()
    {
        InitializeComponent();
    }

    /// <summary>Ask for divisions. Returns an OK result only when confirmed;
    /// DialogResult.Yes signals "pick a line to cut by" from the selection.</summary>
    public static DialogResult Ask(IWin32Window owner, string note, bool offerPick, ref int nx, ref int ny)
    {
        using var form = new DivideShellForm();
        form.noteLabel.Text = note;
        FormHelp.Attach(form, form.noteLabel, false);
        DialogText.Set(form.xBox, nx);
        DialogText.Set(form.yBox, ny);
        form.tips.SetToolTip(form.xBox, "Pieces along each area's local x.");
        form.tips.SetToolTip(form.yBox, "Pieces along each area's local y.");
        form.pickButton.Visible = offerPick;
        form.tips.SetToolTip(form.pickButton,
            "Pick two points of a line: every selected area it crosses is cut in two.");
        DialogResult result = form.ShowDialog(owner);
        if (result == DialogResult.OK)
        {
            // On Yes or Cancel, nx and ny keep the caller's values; the designer limits both boxes
            // to whole numbers from 1 to 200.
            nx = (int)form.xBox.Value;
            ny = (int)form.yBox.Value;
        }
        return result;
    }

    private void PickButton_Click(object? sender, EventArgs e)
    {
        // Setting DialogResult closes the modal form, so ShowDialog in Ask returns Yes.
        DialogResult = DialogResult.Yes;
    }

    private void OkButton_Click(object? sender, EventArgs e)
    {
        DialogResult = DialogResult.OK;
    }
}
