/*
 * Factors the free-free block of a SparseSym once into L·Lᵀ and then solves for any number of
 * right-hand sides. The free DOFs are renumbered by reverse Cuthill–McKee when that narrows the
 * band, and each row of L is kept from its first nonzero column to the diagonal (a variable band),
 * so internal member nodes numbered after the model nodes do not widen the whole band. The
 * factorisation is the Cholesky of Cholesky.Factor, worked row by row inside the band. A pivot
 * that is not positive, or is lost to round-off against its own diagonal, marks a mechanism or
 * buckling: FailedAt then holds its index into the free list and Solve must not be called.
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
                var lc = _l[c]; int fc = _first[c], k0 = Math.Max(fr, fc);
                lr[c - fr] = (lr[c - fr] - Dot(lr, k0 - fr, lc, k0 - fc, c - k0)) / lc[c - fc];
            }
            double a = lr[r - fr], d = a;
            for (int k = fr; k < r; k++) d -= lr[k - fr] * lr[k - fr];
            if (!(d > PivotTolerance * Math.Abs(a))) { FailedAt = _perm[r]; return; }
            lr[r - fr] = Math.Sqrt(d);
        }
    }

    // a[ia..ia+n) · b[ib..ib+n), four products at a time
    private static double Dot(double[] a, int ia, double[] b, int ib, int n)
    {
        double s0 = 0, s1 = 0, s2 = 0, s3 = 0;
        int end = ia + n, d = ib - ia, i = ia;
        for (; i + 3 < end; i += 4)
        {
            s0 += a[i] * b[i + d];
            s1 += a[i + 1] * b[i + 1 + d];
            s2 += a[i + 2] * b[i + 2 + d];
            s3 += a[i + 3] * b[i + 3 + d];
        }
        for (; i < end; i++) s0 += a[i] * b[i + d];
        return s0 + s1 + s2 + s3;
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

    // Breadth-first through each connected part from a DOF at the far end of it (a
    // pseudo-peripheral one), neighbours by rising degree, and the whole order reversed.
    private static int[] ReverseCuthillMcKee(List<int>[] adj)
    {
        int n = adj.Length;
        var order = new List<int>(n);
        var seen = new bool[n];
        var depth = new int[n];
        var byDegree = new int[n];
        for (int i = 0; i < n; i++) byDegree[i] = i;
        Comparison<int> degree = (a, b) => adj[a].Count != adj[b].Count ? adj[a].Count.CompareTo(adj[b].Count) : a.CompareTo(b);
        Array.Sort(byDegree, degree);
        var next = new List<int>();
        foreach (int first in byDegree)
        {
            if (seen[first]) continue;
            int start = FarEnd(adj, first, depth);
            seen[start] = true;
            int head = order.Count;
            order.Add(start);
            while (head < order.Count)
            {
                int v = order[head++];
                next.Clear();
                foreach (int w in adj[v]) if (!seen[w]) { seen[w] = true; next.Add(w); }
                next.Sort(degree);
                order.AddRange(next);
            }
        }
        order.Reverse();
        return order.ToArray();
    }

    // From a DOF, the least-connected DOF of the deepest breadth-first level, again from there
    // while the depth grows (George and Liu). depth is scratch, −1 outside the current search.
    private static int FarEnd(List<int>[] adj, int from, int[] depth)
    {
        var visited = new List<int>();
        int best = from, reach = -1;
        while (true)
        {
            foreach (int v in visited) depth[v] = 0;
            visited.Clear();
            visited.Add(best);
            depth[best] = 1;
            for (int head = 0; head < visited.Count; head++)
                foreach (int w in adj[visited[head]])
                    if (depth[w] == 0) { depth[w] = depth[visited[head]] + 1; visited.Add(w); }
            int last = depth[visited[visited.Count - 1]], pick = best;
            foreach (int v in visited)
                if (depth[v] == last && (pick == best || adj[v].Count < adj[pick].Count)) pick = v;
            if (last <= reach) { foreach (int v in visited) depth[v] = 0; return best; }
            reach = last;
            best = pick;
        }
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
