/*
 * Sets up a truss dialog on ValuesForm: span and depth are length boxes with lower bounds of 0.1
 * and 0.01, panels is an up-down count of 2 to 200, and each field gets a tooltip; Titled only
 * sets the caption.
 */
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Ask for a truss: a ValuesForm, so the dialog refuses a span under 0.1 or a
/// depth under 0.01.
/// </summary>
public partial class TrussForm : ValuesForm
{
    public TrussForm()
    {
        InitializeComponent();
        Setup(noteLabel, tips);

        Add(spanBox, SOLLAVIK.Frame3D.Model.UnitKind.Length, 0.1, double.PositiveInfinity, spanUnit);
        Add(panelsBox);
        Add(depthBox, SOLLAVIK.Frame3D.Model.UnitKind.Length, 0.01, double.PositiveInfinity, depthUnit);

        Tip("Length of the truss.", spanLabel, spanBox);
        Tip("Number of panels along the span.", panelsLabel, panelsBox);
        Tip("Distance between the chords.", depthLabel, depthBox);
    }

    public static TrussForm Titled(string title) => new() { Text = title };
}
