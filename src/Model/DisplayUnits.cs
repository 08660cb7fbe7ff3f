/*
 * Stores all values in kN and m and converts them to and from the user-chosen Shown system through
 * UnitConvert factors.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.Globalization;

/// <summary>Converts between the model's storage units and the units shown to the user.</summary>
public static class DisplayUnits
{
    /// <summary>The units values are stored in.</summary>
    public static UnitSystem Model { get; } = new() { Force = ForceUnit.kN, Length = LengthUnit.m };

    /// <summary>The units values are shown in.</summary>
    public static UnitSystem Shown { get; set; } = new();

    /// <summary>
    /// Example: with Shown set to kN and mm, a stored length of 2 gives 2 × 1000 = 2000. In applies
    /// the inverse factor.
    /// </summary>
    public static double Out(double v, UnitKind k) => v * UnitConvert.Factor(Model, Shown, k);

    public static double In(double v, UnitKind k) => v * UnitConvert.Factor(Shown, Model, k);

    public static string Sym(UnitKind k) => Shown.Symbol(k);

    public static string Text(double stored, UnitKind k, string format = "0.###") =>
        Out(stored, k).ToString(format, CultureInfo.CurrentCulture) + " " + Sym(k);
}
