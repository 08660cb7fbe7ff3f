/*
 * The assembled global stiffness: an N × N symmetric matrix kept as one dictionary of
 * (column, value) pairs per row. Both triangles are stored, since the assembly adds every (i, j)
 * and (j, i) term itself, so each row holds its full set of couplings.
 */
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Analysis;

internal sealed class SparseSym
{
    public int N { get; }
    public Dictionary<int, double>[] Rows { get; }

    public SparseSym(int n)
    {
        N = n;
        Rows = new Dictionary<int, double>[n];
        for (int i = 0; i < n; i++) Rows[i] = new Dictionary<int, double>();
    }

    public double this[int i, int j] => Rows[i].TryGetValue(j, out double v) ? v : 0;

    public void Add(int i, int j, double v)
    {
        var row = Rows[i];
        row.TryGetValue(j, out double old);
        row[j] = old + v;
    }

    /// <summary>Row i times x over the whole row, restrained columns included.</summary>
    public double RowDot(int i, double[] x)
    {
        double s = 0;
        foreach (var e in Rows[i]) s += e.Value * x[e.Key];
        return s;
    }
}
