/*
 * Supplies a stable merge sort, used for coordinate and name ordering in the model, plus minimum,
 * maximum and largest-magnitude scans that return a caller-chosen value for an empty list.
 * StableSort copies the list into an array, sorts it with MergeSort through one buffer, and then
 * writes the result back into the same List instance.
 */
namespace SOLLAVIK.Frame3D.Model;
/// <summary>
/// Small list helpers shared across the model code, including
/// a stable sort (equal elements keep their original relative order) via merge sort.
/// </summary>
public static class ListUtil
{
    /// <summary>Stable sort by the given comparison.</summary>
    public static void StableSort<T>(this List<T> list, Comparison<T> compare)
    {
        if (list.Count < 2) return;
        var arr = list.ToArray();
        // One buffer of the full length is allocated once and reused at every level of the
        // recursion.
        var buf = new T[arr.Length];
        MergeSort(arr, buf, 0, arr.Length, compare);
        // The sorted order is written back element by element, so the caller's List object is
        // reordered in place.
        for (int i = 0; i < arr.Length; i++) list[i] = arr[i];
    }

    /// <summary>The maximum value, or <paramref name="ifEmpty"/> for an empty list.</summary>
    public static double Max(List<double> values, double ifEmpty)
    {
        if (values.Count == 0) return ifEmpty;
        double m = values[0];
        for (int i = 1; i < values.Count; i++) if (values[i] > m) m = values[i];
        return m;
    }

    /// <summary>The minimum value, or <paramref name="ifEmpty"/> for an empty list.</summary>
    public static double Min(List<double> values, double ifEmpty)
    {
        if (values.Count == 0) return ifEmpty;
        double m = values[0];
        for (int i = 1; i < values.Count; i++) if (values[i] < m) m = values[i];
        return m;
    }

    /// <summary>The largest absolute value, or <paramref name="ifEmpty"/> for an empty list.</summary>
    public static double MaxAbs(List<double> values, double ifEmpty)
    {
        if (values.Count == 0) return ifEmpty;
        // Returns the magnitude, not the signed value: [−5, 3] gives 5.
        double m = Math.Abs(values[0]);
        for (int i = 1; i < values.Count; i++) if (Math.Abs(values[i]) > m) m = Math.Abs(values[i]);
        return m;
    }

    /// <summary>Recursive merge sort core: takes from the left half on ties → stable.</summary>
    private static void MergeSort<T>(T[] a, T[] buf, int lo, int hi, Comparison<T> compare)
    {
        if (hi - lo < 2) return;
        // The range is half-open, [lo, hi), so the halves are [lo, mid) and [mid, hi).
        int mid = (lo + hi) / 2;
        MergeSort(a, buf, lo, mid, compare);
        MergeSort(a, buf, mid, hi, compare);
        // merge a[lo..mid) and a[mid..hi) via buf, take from the left half on ties → stable
        int i = lo, j = mid, k = lo;
        while (i < mid && j < hi)
        {
            // The right element is taken only when it is strictly smaller, so equal elements keep
            // their original relative order.
            if (compare(a[j], a[i]) < 0) buf[k++] = a[j++];
            else buf[k++] = a[i++];
        }
        while (i < mid) buf[k++] = a[i++];
        while (j < hi) buf[k++] = a[j++];
        for (k = lo; k < hi; k++) a[k] = buf[k];
    }
}
