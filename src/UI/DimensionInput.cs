/*
 * Holds the section field being entered, its scale and the section, which may be null.
 */
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.UI;

internal sealed class DimensionInput
{
    public SectionField Field;
    public double Scale;
    public Section? Section;
}
