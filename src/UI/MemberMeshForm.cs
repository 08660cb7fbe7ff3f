/*
 * Asks for the analysis mesh of members: the least number of elements every member is divided
 * into, and the number for the selected members. For disables the selected row when nothing is
 * selected.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>Member mesh: elements per member for the whole model and for the selected members.</summary>
public class MemberMeshForm : ValuesForm
{
    private readonly Label modelLabel = new() { AutoSize = true, Location = new Point(12, 15), Text = "Model" };
    private readonly NumericUpDown modelBox = new() { Location = new Point(130, 12), Size = new Size(80, 23), Minimum = 1, Maximum = 1000, TextAlign = HorizontalAlignment.Center };
    private readonly Label selectedLabel = new() { AutoSize = true, Location = new Point(12, 47), Text = "Selected" };
    private readonly NumericUpDown selectedBox = new() { Location = new Point(130, 44), Size = new Size(80, 23), Minimum = 0, Maximum = 1000, TextAlign = HorizontalAlignment.Center };
    private readonly Label noteLabel = new() { Location = new Point(12, 68), Size = new Size(200, 15), Visible = false };
    private readonly Button okButton = new() { Location = new Point(116, 80), Size = new Size(80, 27), Text = "OK" };
    private readonly Button cancelButton = new() { Location = new Point(208, 80), Size = new Size(80, 27), Text = "Cancel", DialogResult = DialogResult.Cancel };
    private readonly ToolTip tips = new() { AutoPopDelay = 15000, InitialDelay = 400, ReshowDelay = 100 };

    public MemberMeshForm()
    {
        Text = "Member Mesh";
        Font = SystemFonts.MessageBoxFont;
        ClientSize = new Size(300, 119);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = ShowIcon = ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        okButton.Click += OkButton_Click;
        AcceptButton = okButton;
        CancelButton = cancelButton;
        Controls.AddRange(new Control[] { modelLabel, modelBox, selectedLabel, selectedBox, noteLabel, okButton, cancelButton });
        Setup(noteLabel, tips);
        Add(modelBox);
        Add(selectedBox);
        Tip("Every frame member is divided into at least this many analysis elements.", modelLabel, modelBox);
        Tip("Elements for the selected members. 0 = the model setting.", selectedLabel, selectedBox);
    }

    /// <summary>The dialog for the current selection of members.</summary>
    public static MemberMeshForm For(int selected)
    {
        var form = new MemberMeshForm();
        form.selectedLabel.Text = selected > 0 ? $"Selected ({selected})" : "Selected";
        form.selectedBox.Enabled = form.selectedLabel.Enabled = selected > 0;
        return form;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) tips.Dispose();
        base.Dispose(disposing);
    }
}
