/*
 * Converts at the text boundary between stored metres and the chosen display length unit. Fmt
 * formats a stored value, while Parse and ParseDistances parse displayed text and convert it to
 * stored values. On failure they return false with 0 or an empty list.
 */
namespace SOLLAVIK.Frame3D.UI;

using SOLLAVIK.Frame3D.Model;

public partial class GridAxisEditor
{
    // stored metres <-> display length unit
    private static string Fmt(double stored) => GridSystem.FormatNumber(DisplayUnits.Out(stored, UnitKind.Length));

    private static bool Parse(string? text, out double stored)
    {
        // Null text is parsed as an empty string.
        bool ok = GridSystem.TryParseNumber(text ?? "", out double display);
        stored = ok ? DisplayUnits.In(display, UnitKind.Length) : 0;
        return ok;
    }

    private static bool ParseDistances(string? text, out List<double> stored, out string error)
    {
        bool ok = GridSystem.TryParseDistances(text, out List<double> display, out error);
        stored = [];
        if (ok)
            foreach (double v in display) stored.Add(DisplayUnits.In(v, UnitKind.Length));
        return ok;
    }
}
