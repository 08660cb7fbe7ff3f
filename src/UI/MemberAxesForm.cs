/*
 * Asks how the local axes of members are set: β typed (set or added), local y aligned to a global
 * axis or a work-plane direction, or β reset to 0. The three inputs are registered with the
 * ValuesForm helpers in the order the caller reads them: the choice, the angle, the add flag.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>Orientation of the member local axes: the angle β or the direction local y should point to.</summary>
public class MemberAxesForm : ValuesForm
{
    private readonly Label alignLabel = new() { AutoSize = true, Location = new Point(12, 15), Text = "Local y" };
    private readonly ComboBox alignCombo = new() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(100, 12), Size = new Size(188, 23) };
    private readonly Label angleLabel = new() { AutoSize = true, Location = new Point(12, 47), Text = "Angle β" };
    private readonly TextBox angleBox = new() { Location = new Point(100, 44), Size = new Size(80, 23), TextAlign = HorizontalAlignment.Center };
    private readonly Label angleUnit = new() { AutoSize = true, Location = new Point(186, 47), Text = "°" };
    private readonly CheckBox addCheck = new() { AutoSize = true, Location = new Point(100, 76), Text = "Add to Present" };
    private readonly Label noteLabel = new() { Location = new Point(12, 98), Size = new Size(200, 15), Visible = false };
    private readonly Button okButton = new() { Location = new Point(116, 110), Size = new Size(80, 27), Text = "OK" };
    private readonly Button cancelButton = new() { Location = new Point(208, 110), Size = new Size(80, 27), Text = "Cancel", DialogResult = DialogResult.Cancel };
    private readonly ToolTip tips = new() { AutoPopDelay = 15000, InitialDelay = 400, ReshowDelay = 100 };

    public MemberAxesForm()
    {
        Text = "Member Local Axes";
        Font = SystemFonts.MessageBoxFont;
        ClientSize = new Size(300, 149);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = ShowIcon = ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        okButton.Click += OkButton_Click;
        AcceptButton = okButton;
        CancelButton = cancelButton;
        Controls.AddRange(new Control[] { alignLabel, alignCombo, angleLabel, angleBox, angleUnit, addCheck, noteLabel, okButton, cancelButton });
        Setup(noteLabel, tips);
        // The order is the caller's choice index: 0 the angle, 1–3 the global axes, 4–6 the work
        // plane's normal, u and v, 7 the reset.
        alignCombo.Items.AddRange(new object[] { "Angle β", "Global X", "Global Y", "Global Z", "Plane normal", "Plane u", "Plane v", "Reset (β = 0)" });
        Add(alignCombo);
        Add(angleBox);
        Add(addCheck);
        alignCombo.SelectedIndexChanged += (_, _) => ShowAngle();
        Tip("Adds the angle to the present β. Unticked: sets it.", addCheck);
        Tip("Turns each member so that local y points as nearly as possible in this direction. Angle: use the angle below.", alignLabel, alignCombo);
        Tip("Turns local y and z about local x.", angleLabel, angleBox);
    }

    protected override void OnValuesShown() => ShowAngle();

    private void ShowAngle()
    {
        bool byAngle = alignCombo.SelectedIndex == 0;
        angleBox.Enabled = angleUnit.Enabled = angleLabel.Enabled = addCheck.Enabled = byAngle;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) tips.Dispose();
        base.Dispose(disposing);
    }
}
