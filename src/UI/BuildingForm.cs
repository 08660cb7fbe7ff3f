/*
 * Wires the building-frame dialog's designer controls into the ValuesForm base: Setup receives the
 * note label and tooltip component, Add registers each input, with lower and upper bounds and a
 * unit label for text boxes, and Tip attaches help text to labels and their boxes.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Parameters of the generated building frame.
/// </summary>
public partial class BuildingForm : ValuesForm
{
    public BuildingForm()
    {
        InitializeComponent();
        // Must follow InitializeComponent, since noteLabel and tips are created there.
        Setup(noteLabel, tips);
        Add(baysXBox);
        Add(bayXBox, UnitKind.Length, 0.1, double.PositiveInfinity, bayXUnit);
        Add(baysYBox);
        Add(bayYBox, UnitKind.Length, 0.1, double.PositiveInfinity, bayYUnit);
        Add(storiesBox);
        Add(storyHeightBox, UnitKind.Length, 0.1, double.PositiveInfinity, storyHeightUnit);
        // The lower bound here is 0 rather than the 0.1 used above, so 0 stays a valid entry
        // meaning no slabs.
        Add(slabBox, UnitKind.Length, 0d, double.PositiveInfinity, slabUnit);
        Add(fixedCheck);
        Add(bracingCheck);

        Tip("Number of bays.", baysXLabel, baysXBox, baysYLabel, baysYBox);
        Tip("Width of each bay.", bayXLabel, bayXBox, bayYLabel, bayYBox);
        Tip("Number of stories.", storiesLabel, storiesBox);
        Tip("Height of each story.", storyHeightLabel, storyHeightBox);
        Tip("Slab thickness: one shell area per bay and floor. 0 = no slabs.", slabLabel, slabBox);
        Tip("Fixed column bases. Unticked: pinned.", fixedCheck);
        Tip("X-bracing (truss members) in the end bays of the outer walls.", bracingCheck);
    }
}
