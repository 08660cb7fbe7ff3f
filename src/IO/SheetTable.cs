/*
 * Wraps a sheet's rows as a table whose first row is the header and looks values up by column
 * name, giving empty text or a fallback number when the column or cell is absent.
 */
using System.Globalization;
namespace SOLLAVIK.Frame3D.IO;

/// <summary>One spreadsheet sheet read by <c>MiniXlsx</c>: the first row is the header, matched by name ignoring
/// case, spaces, underscores and a units suffix in brackets (<c>"Height[m]"</c> → <c>"Height"</c>).</summary>
internal sealed class SheetTable
{
    public readonly List<string> Headers;
    public readonly List<List<string>> Rows = new();
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public SheetTable(List<List<string>> rows)
    {
        Headers = rows.Count > 0 ? rows[0] : new List<string>();
        for (int i = 1; i < rows.Count; i++)
        {
            bool any = false;
            // Rows whose cells are all blank, or that have no cells, are dropped, so Rows indices
            // no longer match sheet row numbers.
            foreach (var v in rows[i]) if (v.Trim().Length > 0) { any = true; break; }
            if (any) Rows.Add(rows[i]);
        }
    }

    private static string Key(string h)
    {
        int b = h.IndexOf('[');
        // Keeps the text before the first [, then drops spaces and underscores and lowers case:
        // "Height [m]" and "height" both give "height".
        string baseName = b >= 0 ? h[..b] : h;
        return baseName.Replace(" ", "").Replace("_", "").ToLowerInvariant();
    }

    public int Col(string header)
    {
        // An exact trimmed match ignoring case is tried first, so it wins over an earlier column
        // that only matches loosely.
        for (int c = 0; c < Headers.Count; c++)
            if (string.Equals(Headers[c].Trim(), header, StringComparison.OrdinalIgnoreCase)) return c;
        // tolerance: ignore spaces/underscores and a [unit]
        string key = Key(header);
        for (int c = 0; c < Headers.Count; c++)
            if (Key(Headers[c]) == key) return c;
        return -1;
    }

    public string Text(List<string> row, string header)
    {
        int c = Col(header);
        // A missing column or a row too short to reach it gives empty text.
        return c >= 0 && c < row.Count ? row[c].Trim() : "";
    }

    public double Num(List<string> row, string header, double fallback = 0)
        => ParseNum(Text(row, header), fallback);

    public static double ParseNum(string s, double fallback = 0)
    {
        s = (s ?? "").Trim();
        if (s.Length == 0) return fallback;
        if (double.TryParse(s, NumberStyles.Float, Inv, out double v)) return v;
        // Comma as decimal point: "1,5" fails the first parse and becomes 1.5, while "1,234.5"
        // fails both and gives the fallback.
        if (double.TryParse(s.Replace(',', '.'), NumberStyles.Float, Inv, out v)) return v;
        return fallback;
    }
}
