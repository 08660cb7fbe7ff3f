/*
 * Factors the free-free block of a SparseSym once into L·Lᵀ and then solves for any number of
 * right-hand sides. The free DOFs are renumbered by reverse Cuthill–McKee when that narrows the
 * band, and each row of L is kept from its first nonzero column to the diagonal (a variable band),
 * so internal member nodes numbered after the model nodes do not widen the whole band. The
 * factorisation is the same row-by-row Cholesky as Cholesky.Factor. A pivot that is not positive,
 * or is lost to round-off against its own diagonal, marks a mechanism or buckling: FailedAt then
 * holds its index into the free list and Solve must not be called.
 */
using System;
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Analysis;

internal sealed class BandedSolver
{
    /// <summary>A pivot at or below this fraction of its diagonal counts as lost (singular).</summary>
    private const double PivotTolerance = 1e-11;
    private readonly int _n;
    private readonly int[] _perm;        // factor row -> index into free
    private readonly int[] _first;       // first column kept in each factor row
    private readonly double[][] _l;      // row r of L, columns _first[r]..r

    /// <summary>Index into the free list of the failed pivot, or −1 after a full factorisation.</summary>
    public int FailedAt { get; } = -1;
    /// <summary>Largest distance of a kept entry from the diagonal, after renumbering.</summary>
    public int Bandwidth { get; }

    public BandedSolver(SparseSym K, int[] free)
    {
        int n = _n = free.Length;
        var pos = new int[K.N];
        for (int i = 0; i < pos.Length; i++) pos[i] = -1;
        for (int i = 0; i < n; i++) pos[free[i]] = i;
        // the free-free couplings of each free DOF
        var adj = new List<int>[n];
        for (int i = 0; i < n; i++)
        {
            adj[i] = new List<int>();
            foreach (var e in K.Rows[free[i]])
            {
                int j = e.Key < pos.Length ? pos[e.Key] : -1;
                if (j >= 0 && j != i && e.Value != 0) adj[i].Add(j);
            }
        }
        var natural = new int[n];
        for (int i = 0; i < n; i++) natural[i] = i;
        int[] rcm = ReverseCuthillMcKee(adj);
        _perm = Profile(adj, rcm) < Profile(adj, natural) ? rcm : natural;
        var inv = new int[n];
        for (int r = 0; r < n; r++) inv[_perm[r]] = r;

        _first = new int[n];
        for (int r = 0; r < n; r++)
        {
            int f = r;
            foreach (int j in adj[_perm[r]]) if (inv[j] < f) f = inv[j];
            _first[r] = f;
            Bandwidth = Math.Max(Bandwidth, r - f);
        }
        _l = new double[n][];
        for (int r = 0; r < n; r++)
        {
            var row = _l[r] = new double[r - _first[r] + 1];
            foreach (var e in K.Rows[free[_perm[r]]])
            {
                int j = e.Key < pos.Length ? pos[e.Key] : -1;
                if (j < 0 || e.Value == 0) continue;
                int c = inv[j];
                if (c <= r) row[c - _first[r]] += e.Value;
            }
        }

        for (int r = 0; r < n; r++)
        {
            var lr = _l[r]; int fr = _first[r];
            for (int c = fr; c < r; c++)
            {
                var lc = _l[c]; int fc = _first[c];
                double s = lr[c - fr];
                for (int k = Math.Max(fr, fc); k < c; k++) s -= lr[k - fr] * lc[k - fc];
                lr[c - fr] = s / lc[c - fc];
            }
            double a = lr[r - fr], d = a;
            for (int k = fr; k < r; k++) d -= lr[k - fr] * lr[k - fr];
            if (!(d > PivotTolerance * Math.Abs(a))) { FailedAt = _perm[r]; return; }
            lr[r - fr] = Math.Sqrt(d);
        }
    }

    /// <summary>Solves the factored system for one right-hand side given in free-list order.</summary>
    public double[] Solve(double[] b)
    {
        int n = _n;
        var y = new double[n];
        for (int r = 0; r < n; r++)
        {
            var lr = _l[r]; int fr = _first[r];
            double s = b[_perm[r]];
            for (int k = fr; k < r; k++) s -= lr[k - fr] * y[k];
            y[r] = s / lr[r - fr];
        }
        // Back substitution with Lᵀ: row r of L is column r of Lᵀ, so each solved value is
        // taken out of the rows above it.
        for (int r = n - 1; r >= 0; r--)
        {
            var lr = _l[r]; int fr = _first[r];
            double x = y[r] /= lr[r - fr];
            for (int k = fr; k < r; k++) y[k] -= lr[k - fr] * x;
        }
        var u = new double[n];
        for (int r = 0; r < n; r++) u[_perm[r]] = y[r];
        return u;
    }

    // Breadth-first from a least-connected DOF of each connected part, neighbours by rising
    // degree, and the whole order reversed.
    private static int[] ReverseCuthillMcKee(List<int>[] adj)
    {
        int n = adj.Length;
        var order = new List<int>(n);
        var seen = new bool[n];
        var byDegree = new int[n];
        for (int i = 0; i < n; i++) byDegree[i] = i;
        Array.Sort(byDegree, (a, b) => adj[a].Count != adj[b].Count ? adj[a].Count.CompareTo(adj[b].Count) : a.CompareTo(b));
        var next = new List<int>();
        foreach (int start in byDegree)
        {
            if (seen[start]) continue;
            seen[start] = true;
            int head = order.Count;
            order.Add(start);
            while (head < order.Count)
            {
                int v = order[head++];
                next.Clear();
                foreach (int w in adj[v]) if (!seen[w]) { seen[w] = true; next.Add(w); }
                next.Sort((a, b) => adj[a].Count != adj[b].Count ? adj[a].Count.CompareTo(adj[b].Count) : a.CompareTo(b));
                order.AddRange(next);
            }
        }
        order.Reverse();
        return order.ToArray();
    }

    // the number of entries a variable band keeps for this order
    private static long Profile(List<int>[] adj, int[] perm)
    {
        var inv = new int[perm.Length];
        for (int r = 0; r < perm.Length; r++) inv[perm[r]] = r;
        long p = 0;
        for (int r = 0; r < perm.Length; r++)
        {
            int f = r;
            foreach (int j in adj[perm[r]]) if (inv[j] < f) f = inv[j];
            p += r - f + 1;
        }
        return p;
    }
}
