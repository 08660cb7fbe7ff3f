/*
 * Builds the portal-shed dialog. After the designer code creates the controls, it passes the note
 * label and tooltip to the base form's Setup, registers each input with Add, and attaches tooltip
 * text to each label and input with Tip.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class PortalForm : ValuesForm
    {
        public PortalForm()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates noteLabel and tips; before that
            // call both fields are null.
            Setup(noteLabel, tips);

            Add(framesBox);
            Add(spacingBox, UnitKind.Length, 0.1, double.PositiveInfinity, spacingUnit);
            Add(spanBox, UnitKind.Length, 0.1, double.PositiveInfinity, spanUnit);
            Add(eaveBox, UnitKind.Length, 0.1, double.PositiveInfinity, eaveUnit);
            // Passes 0.0 where the other lengths pass 0.1, matching the tooltip's "0 = flat roof".
            Add(apexBox, UnitKind.Length, 0.0, double.PositiveInfinity, apexUnit);
            Add(fixedCheck);

            Tip("Number of portal frames.", framesLabel, framesBox);
            Tip("Distance between the frames, along Y.", spacingLabel, spacingBox);
            Tip("Span of each frame, along X.", spanLabel, spanBox);
            Tip("Height of the eaves.", eaveLabel, eaveBox);
            Tip("Rise of the apex above the eaves. 0 = flat roof.", apexLabel, apexBox);
            Tip("Fixed column bases. Unticked: pinned.", fixedCheck);
        }
    }
}
