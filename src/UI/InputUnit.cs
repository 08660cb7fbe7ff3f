/*
 * Pairs a unit name with its size in millimetres, so multiplying an entered value by Mm gives
 * millimetres.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>Unités de saisie : multiplicateurs relatifs au mm interne.</summary>
internal sealed class InputUnit
{
    public string Name;
    public double Mm; // 1 unité = Mm mm

    public InputUnit(string name, double mm)
    {
        Name = name;
        Mm = mm;
    }
}
