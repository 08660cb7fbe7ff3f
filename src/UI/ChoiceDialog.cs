/*
 * Shows a modal list for picking one string. ChoiceDialog.Show builds a ChoiceForm, fills it
 * through Setup, and returns the chosen index, or null on cancel or when nothing is selected.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// List-selection dialog: a title, a note, and one list.
/// Double-clicking an item accepts the dialog.
/// </summary>
public partial class ChoiceForm : Form
{
    public ChoiceForm()
    {
        InitializeComponent();
    }

    /// <summary>Selected index; -1 if none.</summary>
    public int SelectedIndex => choiceList.SelectedIndex;

    public void Setup(string title, string note, IReadOnlyList<string> items, int selected)
    {
        Text = title;
        noteLabel.Text = note;
        FormHelp.Attach(this, noteLabel, false);
        choiceList.Items.Clear();
        foreach (string item in items) choiceList.Items.Add(item);
        // An empty list leaves the index at -1. Otherwise an out-of-range start is clamped:
        // selected 7 with 3 items selects index 2, and -1 selects 0.
        if (items.Count > 0)
            choiceList.SelectedIndex = Math.Clamp(selected, 0, items.Count - 1);
    }

    private void ChoiceList_DoubleClick(object? sender, EventArgs e)
    {
        if (choiceList.SelectedIndex >= 0) DialogResult = DialogResult.OK;
    }

    private void OkButton_Click(object? sender, EventArgs e)
    {
        // With no row selected, OK leaves the dialog open.
        if (choiceList.SelectedIndex >= 0) DialogResult = DialogResult.OK;
    }
}

/// <summary>Modal helper for ChoiceForm.</summary>
public static class ChoiceDialog
{
    public static int? Show(IWin32Window owner, string title, string note, IReadOnlyList<string> items, int selected)
    {
        using var form = new ChoiceForm();
        form.Setup(title, note, items, selected);
        return form.ShowDialog(owner) == DialogResult.OK && form.SelectedIndex >= 0 ? form.SelectedIndex : null;
    }
}
