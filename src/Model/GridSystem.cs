/*
 * Holds the model's X, Y and Z grid lines and the routines that set them out, keep them ordered,
 * query them and check them. Setting out runs from text to lines. TryParseDistances turns user
 * input into a list of distances, and FromDistances turns that list into labelled lines using
 * NextLabel. Distances and FormatDistances turn lines back into text the same parser can read.
 * Ordering always compares coordinates only. SortedByCoordinate, Validate and Distances work on
 * stable-sorted copies, so the caller's lists keep their order. Extents and Intersections read the
 * current lists and treat an axis with no lines as coordinate 0.
 */
using System.Globalization;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>
/// The model's grid system: three sets of <see cref="GridLine"/> (X, Y, and Z).
/// </summary>
/// <remarks>
/// The intersections of X and Y lines are the plan-layout points; Z lines are levels.
/// </remarks>
public sealed class GridSystem
{
    /// <summary>
    /// Nothing here keeps this list ordered as lines are added; Sort reorders it by coordinate, and
    /// the other members read it in whatever order it holds.
    /// </summary>
    public List<GridLine> X { get; } = new();

    public List<GridLine> Y { get; } = new();

    public List<GridLine> Z { get; } = new();

    /// <summary>Whether grid dimensions are drawn. On by default.</summary>
    public bool ShowDimensions { get; set; } = true;

    /// <summary>Whether the model has no grid lines at all.</summary>
    public bool IsEmpty => X.Count == 0 && Y.Count == 0 && Z.Count == 0;

    /// <summary>A deep copy.</summary>
    public GridSystem Clone()
    {
        // ShowDimensions is copied, and each line goes through GridLine.Clone instead of being
        // shared by reference between the two systems.
        var c = new GridSystem { ShowDimensions = ShowDimensions };
        foreach (GridLine l in X) c.X.Add(l.Clone());
        foreach (GridLine l in Y) c.Y.Add(l.Clone());
        foreach (GridLine l in Z) c.Z.Add(l.Clone());
        return c;
    }

    /// <summary>Replace this system's lines with copies of <paramref name="o"/>'s.</summary>
    public void CopyFrom(GridSystem o)
    {
        // Each list is cleared before it is refilled, so this system's lines are replaced rather
        // than merged with the other system's lines.
        X.Clear(); foreach (GridLine l in o.X) X.Add(l.Clone());
        Y.Clear(); foreach (GridLine l in o.Y) Y.Add(l.Clone());
        Z.Clear(); foreach (GridLine l in o.Z) Z.Add(l.Clone());
        ShowDimensions = o.ShowDimensions;
    }

    /// <summary>
    /// ShowDimensions goes back to true, the same value a newly constructed system has.
    /// </summary>
    public void Clear() { X.Clear(); Y.Clear(); Z.Clear(); ShowDimensions = true; }

    /// <summary>Re-sort the three lists by coordinate (after editing a coordinate in place).</summary>
    public void Sort()
    {
        // List.Sort is not stable, so lines with equal coordinates may change their relative order
        // here; SortedByCoordinate uses ListUtil.StableSort to avoid that.
        X.Sort(CompareCoordinates);
        Y.Sort(CompareCoordinates);
        Z.Sort(CompareCoordinates);
    }

    private static int CompareCoordinates(GridLine a, GridLine b) => a.Coordinate.CompareTo(b.Coordinate);

    /// <summary>A copy of <paramref name="lines"/> sorted by coordinate (stable for ties).</summary>
    public static List<GridLine> SortedByCoordinate(IEnumerable<GridLine> lines)
    {
        // The input is copied first, so the caller's sequence is never reordered, and lines with
        // equal coordinates keep their input order.
        var list = new List<GridLine>(lines);
        ListUtil.StableSort(list, CompareCoordinates);
        return list;
    }

    // ---- queries ----

    /// <summary>The bounding box of all the lines (<see cref="Box3D.Empty"/> if there are none).</summary>
    public Box3D Extents()
    {
        // An axis with no lines contributes 0 as both its minimum and its maximum, so the box is
        // flat on that axis; for example, X lines at 0 and 6 with no Y or Z lines give a box from
        // (0,0,0) to (6,0,0).
        if (IsEmpty) return Box3D.Empty;
        double minX = X.Count > 0 ? MinCoordinate(X) : 0;
        double maxX = X.Count > 0 ? MaxCoordinate(X) : minX;
        double minY = Y.Count > 0 ? MinCoordinate(Y) : 0;
        double maxY = Y.Count > 0 ? MaxCoordinate(Y) : minY;
        double minZ = Z.Count > 0 ? MinCoordinate(Z) : 0;
        double maxZ = Z.Count > 0 ? MaxCoordinate(Z) : minZ;
        return new Box3D(new Point3D(minX, minY, minZ), new Point3D(maxX, maxY, maxZ));
    }

    private static double MinCoordinate(List<GridLine> lines)
    {
        // Starts from the first element, so the list must not be empty; Extents checks Count
        // before calling this.
        double m = lines[0].Coordinate;
        foreach (GridLine l in lines) if (l.Coordinate < m) m = l.Coordinate;
        return m;
    }

    private static double MaxCoordinate(List<GridLine> lines)
    {
        double m = lines[0].Coordinate;
        foreach (GridLine l in lines) if (l.Coordinate > m) m = l.Coordinate;
        return m;
    }

    /// <summary>The plan-layout points: every combination of an X and a Y grid line, at each Z line's
    /// elevation (or at elevation 0 if there are no Z lines). If only X lines exist the Y value falls
    /// back to 0, and vice versa. Empty if there are neither X nor Y lines.</summary>
    public List<Point3D> Intersections()
    {
        var result = new List<Point3D>();
        var levels = new List<double>();
        foreach (GridLine z in Z) levels.Add(z.Coordinate);
        // With no Z lines, a single level at elevation 0 is used, so the plan points are still
        // produced.
        if (levels.Count == 0) levels.Add(0);
        var xs = new List<double>();
        var ys = new List<double>();
        foreach (GridLine x in X) xs.Add(x.Coordinate);
        foreach (GridLine y in Y) ys.Add(y.Coordinate);
        // The padding with 0 happens before the guard below, which therefore tests the original X
        // and Y counts and not xs and ys.
        if (xs.Count == 0) xs.Add(0);
        if (ys.Count == 0) ys.Add(0);
        if (X.Count == 0 && Y.Count == 0) return result;
        // Loops run level by level, then X, then Y. For example, X lines at 0 and 6, Y lines at 0,
        // 5 and 10, and Z lines at 0 and 3 give 2×2×3 = 12 points, starting (0,0,0), (0,5,0),
        // (0,10,0), (6,0,0).
        foreach (double z in levels)
            foreach (double x in xs)
                foreach (double y in ys) result.Add(new Point3D(x, y, z));
        return result;
    }

    /// <summary>The line in <paramref name="lines"/> whose coordinate is within
    /// <paramref name="tolerance"/> of <paramref name="v"/>, or null if there is none (the nearest
    /// one within the tolerance wins).</summary>
    public static GridLine? Nearest(IEnumerable<GridLine> lines, double v, double tolerance)
    {
        GridLine? best = null;
        // Starting the best distance at the tolerance means only lines within it can match, and a
        // negative tolerance never matches. For example, lines at 0 and 6 with v = 5.9 and
        // tolerance 0.2 return the line at 6.
        double bestD = tolerance;
        foreach (GridLine l in lines)
        {
            double d = Math.Abs(l.Coordinate - v);
            // The comparison uses <=, so when two lines are equally close, the one later in the
            // sequence wins.
            if (d <= bestD) { bestD = d; best = l; }
        }
        return best;
    }

    /// <summary>An empty string if <paramref name="lines"/> (one axis, named <paramref name="axis"/>, e.g.
    /// "X") are valid as a set — finite coordinates, no two at (nearly) the same position, distinct
    /// labels — or the first problem found.</summary>
    public static string Validate(IReadOnlyList<GridLine> lines, string axis)
    {
        // Coordinates are checked on a sorted copy so that near-duplicates sit next to each other.
        // The same-position test uses a fixed absolute gap of 1e-9, whatever the size of the
        // coordinates.
        List<GridLine> sorted = SortedByCoordinate(lines);
        for (int i = 0; i < sorted.Count; i++)
        {
            if (!double.IsFinite(sorted[i].Coordinate))
                return $"{axis}: grid line '{sorted[i].Label}' has an invalid coordinate.";
            if (i > 0 && Math.Abs(sorted[i].Coordinate - sorted[i - 1].Coordinate) < 1e-9)
                return $"{axis}: grid lines '{sorted[i - 1].Label}' and '{sorted[i].Label}' are at the same position.";
        }
        // Labels are compared ignoring case, so "a" and "A" count as a duplicate. Lines with empty
        // labels are skipped, so any number of them may be unlabelled.
        var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var labelOrder = new List<string>();
        foreach (GridLine l in lines)
        {
            if (l.Label.Length == 0) continue;
            if (seen.TryGetValue(l.Label, out int c)) seen[l.Label] = c + 1;
            else { seen[l.Label] = 1; labelOrder.Add(l.Label); }
        }
        // labelOrder holds labels in the order they were first met in the input, so the reported
        // duplicate is the first in input order, not in coordinate order.
        foreach (string label in labelOrder)
            if (seen[label] > 1) return $"{axis}: the label '{label}' is used more than once.";
        // An empty string means the set is valid; callers compare against it.
        return "";
    }

    // ---- construction helpers ----

    /// <summary>
    /// <paramref name="count"/> grid lines at equal distances along one axis:
    /// <paramref name="start"/>, <paramref name="start"/> + <paramref name="spacing"/>, … (none if
    /// <paramref name="count"/> is not positive). Labels start at <paramref name="firstLabel"/> and
    /// count like a spreadsheet: A, B, … Z, AA, AB, …
    /// </summary>
    public static List<GridLine> FromSpacing(int count, double spacing, double start,
        string firstLabel)
    {
        // count lines need count − 1 gaps, so a count of 1 gives a single line at start.
        if (count <= 0) return new List<GridLine>();
        var distances = new List<double>();
        for (int i = 0; i < count - 1; i++) distances.Add(spacing);
        return FromDistances(distances, start, firstLabel);
    }

    /// <summary>
    /// Grid lines at <paramref name="start"/>, <paramref name="start"/> + d1, + d2, … for each d in
    /// <paramref name="distances"/> — set-out distances along an axis — with labels starting at
    /// <paramref name="firstLabel"/> and counting like a spreadsheet: A, B, … Z, AA, AB, …
    /// </summary>
    public static List<GridLine> FromDistances(IEnumerable<double> distances, double start, string firstLabel)
    {
        var result = new List<GridLine>();
        // A blank first label becomes "A". A first line is always produced, even when distances is
        // empty. For example, distances [6, 4.5] from 0 with "A" give A at 0, B at 6 and C at
        // 10.5.
        string label = string.IsNullOrWhiteSpace(firstLabel) ? "A" : firstLabel.Trim();
        double v = start;
        result.Add(new GridLine(label, v));
        foreach (double d in distances) { v += d; label = NextLabel(label); result.Add(new GridLine(label, v)); }
        return result;
    }

    /// <summary>
    /// The distances between consecutive (sorted) lines: element i = coordinates[i+1] − coordinates[i],
    /// and the list has one fewer element than there are lines.
    /// </summary>
    public static List<double> Distances(IReadOnlyList<GridLine> lines)
    {
        List<GridLine> sorted = SortedByCoordinate(lines);
        var d = new List<double>();
        // Zero or one line gives an empty list.
        for (int i = 1; i < sorted.Count; i++) d.Add(sorted[i].Coordinate - sorted[i - 1].Coordinate);
        return d;
    }

    /// <summary>
    /// Parse a list of distances: tokens separated by whitespace or semicolons (and commas unless the
    /// comma is the decimal separator), each optionally "n*d" (or "n@d", "nxd") to repeat `d` n times.
    /// Returns false with <paramref name="error"/> set, e.g. on a non-positive or non-numeric token.
    /// </summary>
    public static bool TryParseDistances(string text, out List<double> distances, out string error)
    {
        distances = new List<double>();
        error = "";
        var culture = CultureInfo.CurrentCulture;
        // When the culture's decimal separator is a comma, the comma is not a separator, so "4,5"
        // stays one number rather than splitting into 4 and 5.
        char[] separators = culture.NumberFormat.NumberDecimalSeparator == "," ? new[] { ' ', '\t', ';', '\r', '\n' }
                                                                               : new[] { ' ', '\t', ';', ',', '\r', '\n' };
        const int MaxLines = 10000; // a grid line per distance — keep it bounded
        foreach (string raw in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
        {
            string tok = raw.Trim();
            int count = 1;
            // The repeat marker is the first of '*', '@', 'x' or 'X'; "3x6" reads as three sixes.
            // The test starAt > 0 requires something before the marker, so a token starting with
            // one goes straight to number parsing and fails there.
            int starAt = tok.IndexOfAny(new[] { '*', '@', 'x', 'X' });
            if (starAt > 0)
            {
                // The repeat count is always parsed as an invariant integer and must lie in
                // 1..MaxLines, which bounds a single token's expansion.
                if (!int.TryParse(tok[..starAt], NumberStyles.Integer, CultureInfo.InvariantCulture, out count) || count < 1 || count > MaxLines)
                { error = $"'{tok}': the repeat count before '{tok[starAt]}' must be a whole number ≥ 1."; return false; }
                tok = tok[(starAt + 1)..];
            }
            // The number is tried in the current culture first and then the invariant one. For
            // example, "3*6 4.5" produces [6, 6, 6, 4.5].
            if (!TryParseNumber(tok, out double d) || d <= 0)
            { error = $"'{raw}' is not a positive distance."; return false; }
            for (int k = 0; k < count; k++) distances.Add(d);
        }
        if (distances.Count == 0) { error = "Enter at least one distance, e.g. 6 6 4.5 or 3*6."; return false; }
        // The per-token bound limits one repeat, while this check limits the total across all
        // tokens. Several tokens that are each allowed can still add up past the limit.
        if (distances.Count > MaxLines) { error = "Too many grid lines (more than 10 000)."; return false; }
        return true;
    }

    /// <summary>The distances formatted as "6 6 4.5" or "3*6 2*4.5" (runs merged).</summary>
    public static string FormatDistances(IReadOnlyList<double> d)
    {
        var parts = new List<string>();
        int i = 0;
        while (i < d.Count)
        {
            int j = i;
            while (j + 1 < d.Count && Math.Abs(d[j + 1] - d[i]) < 1e-9 * Math.Max(1, Math.Abs(d[i]))) j++;
            int run = j - i + 1;
            // The number is written in the current culture. With a comma decimal separator this
            // gives "4,5", which TryParseDistances reads back because it then does not split on
            // commas.
            string num = FormatNumber(d[i]);
            parts.Add(run > 1 ? $"{run}*{num}" : num);
            i = j + 1;
        }
        return string.Join(" ", parts);
    }

    /// <summary>A compact string for summaries: round to ~5 sig. digits, then trim.</summary>
    public static string FormatShort(double v)
        => double.Parse(v.ToString("G5", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
              .ToString("0.#####", CultureInfo.CurrentCulture);

    /// <summary>A roundtrip-friendly number string for the grid-distance text fields.</summary>
    public static string FormatNumber(double v) => Math.Round(v, 6).ToString("0.######", CultureInfo.CurrentCulture);

    /// <summary>Parse a number that must be finite (rejects "NaN"/"Infinity" etc.).</summary>
    public static bool TryParseNumber(string s, out double v)
        => (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)
            || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
           && double.IsFinite(v);

    /// <summary>"A"→"B", "Z"→"AA", "AZ"→"BA", "9"→"10" — like spreadsheet column names — with any
    /// trailing non-letter/digit suffix kept as is. Used for setting out grid lines.</summary>
    public static string NextLabel(string label)
    {
        // Worked cases: "A" → "B", "A09" → "A10" (zero padding kept), "1Z" → "1AA", "ZZ" → "AAA",
        // "B-" → "C-".
        if (string.IsNullOrEmpty(label)) return "A";
        int end = label.Length;
        while (end > 0 && !char.IsLetterOrDigit(label[end - 1])) end--;
        // A label with no letters or digits at all, such as "-", just gets "1" appended: "-1".
        if (end == 0) return label + "1";
        string letters = label.Substring(0, end);
        string suffix = label.Substring(end);
        int i = letters.Length;
        while (i > 0 && char.IsDigit(letters[i - 1])) i--;
        if (i < letters.Length)
        {
            string num = letters.Substring(i);
            if (long.TryParse(num, out long n))
                return letters.Substring(0, i) + (n + 1).ToString(new string('0', num.Length)) + suffix;
        }
        // This is reached when the label ends in a letter. A trailing digit run too long to fit in
        // a long also falls through to here; the letter loop then does not run, and the result is
        // the label with "1" appended.
        var chars = letters.ToCharArray();
        int k = chars.Length - 1;
        while (k >= 0 && char.IsLetter(chars[k]))
        {
            bool up = char.IsUpper(chars[k]);
            char last = up ? 'Z' : 'z';
            char first = up ? 'A' : 'a';
            // Only a letter strictly below Z (or z) in its own case is incremented. Anything else
            // is reset to A (or a), and the carry moves one character to the left.
            if (chars[k] != last && chars[k] >= first && chars[k] < last) { chars[k]++; return new string(chars) + suffix; }
            chars[k] = first;
            k--;
            if (k < 0 || !char.IsLetter(chars[k]))
                return new string(chars, 0, k + 1) + first + new string(chars, k + 1, chars.Length - k - 1) + suffix;
        }
        return letters + "1" + suffix;
    }
}
