/*
 * A dialog that chooses a shell section for areas. For fills the section and material lists.
 * ShowNew treats the last section entry as the new-section choice and enables the thickness and
 * material fields only then; it reruns on every selection change and when the values are shown.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Changes the section of selected shell areas; "New Section" asks for a thickness
/// and a material too.
/// </summary>
public partial class ShellAreaForm : ValuesForm
{
    private System.Windows.Forms.Label sectionLabel;
    private System.Windows.Forms.ComboBox sectionCombo;
    private System.Windows.Forms.Label thicknessLabel;
    private System.Windows.Forms.TextBox thicknessBox;
    private System.Windows.Forms.Label thicknessUnit;
    private System.Windows.Forms.Label materialLabel;
    private System.Windows.Forms.ComboBox materialCombo;
    private System.Windows.Forms.Label noteLabel;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.ToolTip tips;
    private System.ComponentModel.IContainer components = null;

    public ShellAreaForm()
    {
        InitializeComponent();
        Setup(noteLabel, tips);
        Add(sectionCombo);
        Add(thicknessBox, UnitKind.Length, 0, double.PositiveInfinity, thicknessUnit);
        Add(materialCombo);
        // Keeps the field states in step with the selection as the user changes it.
        sectionCombo.SelectedIndexChanged += (o, e) => ShowNew();
        Tip("The shell section of the new areas (thickness, material, behaviour). New Section: the thickness and material below.",
            sectionLabel, sectionCombo);
        Tip("Thickness of the new section.", thicknessLabel, thicknessBox);
        Tip("Material of the new section.", materialLabel, materialCombo);
    }

    /// <summary>A dialog for the sections and materials currently in the model.</summary>
    public static ShellAreaForm For(IEnumerable<string> sections, IEnumerable<string> materials)
    {
        var form = new ShellAreaForm();
        // The caller must put the new-section entry last, because ShowNew compares the index with
        // Count − 1.
        foreach (string s in sections) { form.sectionCombo.Items.Add(s); }
        foreach (string m in materials) { form.materialCombo.Items.Add(m); }
        return form;
    }

    /// <summary>
    /// Syncs the field states when the values are shown, which also covers a selection that never
    /// raised a change event.
    /// </summary>
    protected override void OnValuesShown() => ShowNew();

    private void ShowNew()
    {
        // With an empty list, the unselected index −1 equals Count − 1, so the fields are enabled.
        // With items present and nothing selected, they are disabled.
        bool isNew = sectionCombo.SelectedIndex == sectionCombo.Items.Count - 1;
        materialLabel.Enabled = materialCombo.Enabled = thicknessLabel.Enabled = thicknessBox.Enabled
            = thicknessUnit.Enabled = isNew;
    }
}
