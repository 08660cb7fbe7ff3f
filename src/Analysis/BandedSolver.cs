/*
 * Factors the free-free block of a SparseSym once into L·Lᵀ and then solves for any number of
 * right-hand sides. The free DOFs are renumbered node by node (the DOFs 6k to 6k + 5 of a node stay
 * together) in minimum-degree order, which keeps the factor of a shell mesh or a many-storey frame
 * small where a band would grow with the width of the whole structure. L is kept sparse: its
 * pattern comes from the elimination tree, and runs of columns that share one pattern below them
 * (supernodes) are held as dense panels, factored in turn as in Cholesky.Factor and then taken out
 * of the later panels they reach. A pivot that is not positive, or is lost to round-off against its
 * own diagonal, marks a mechanism or buckling: FailedAt then holds its index into the free list and
 * Solve must not be called.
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
    private readonly int[] _first;       // supernode s holds the factor columns _first[s] .. _first[s + 1] − 1
    private readonly int[][] _rows;      // its rows of L, those columns first
    private readonly double[][] _panel;  // L on those rows and columns, row by row

    /// <summary>Index into the free list of the failed pivot, or −1 after a full factorisation.</summary>
    public int FailedAt { get; } = -1;
    /// <summary>
    /// The entries kept of L per row, less one: the half-bandwidth of a band holding as many (the
    /// callers reckon the factor's memory as 8·n·(Bandwidth + 1) bytes).
    /// </summary>
    public int Bandwidth { get; }

    public BandedSolver(SparseSym K, int[] free)
    {
        int n = _n = free.Length;
        var pos = new int[K.N];
        for (int i = 0; i < pos.Length; i++) pos[i] = -1;
        for (int i = 0; i < n; i++) pos[free[i]] = i;

        // the nodes of the free DOFs, and the graph of their free-free couplings
        var nodeOf = new int[K.N / 6 + 1];
        for (int i = 0; i < nodeOf.Length; i++) nodeOf[i] = -1;
        var node = new int[n];
        var dofsOf = new List<List<int>>();
        for (int i = 0; i < n; i++)
        {
            int g = nodeOf[free[i] / 6];
            if (g < 0) { g = nodeOf[free[i] / 6] = dofsOf.Count; dofsOf.Add(new List<int>()); }
            node[i] = g;
            dofsOf[g].Add(i);
        }
        int nodes = dofsOf.Count;
        var xadj = new int[nodes + 1];
        var adj = new List<int>();
        var mark = new int[nodes];
        for (int g = 0; g < nodes; g++) mark[g] = -1;
        for (int g = 0; g < nodes; g++)
        {
            mark[g] = g;
            foreach (int i in dofsOf[g])
                foreach (var e in K.Rows[free[i]])
                {
                    int j = pos[e.Key];
                    if (j < 0 || e.Value == 0 || mark[node[j]] == g) continue;
                    mark[node[j]] = g;
                    adj.Add(node[j]);
                }
            xadj[g + 1] = adj.Count;
        }
        _perm = new int[n];
        int next = 0;
        foreach (int g in MinimumDegree(xadj, adj.ToArray())) foreach (int i in dofsOf[g]) _perm[next++] = i;
        var inv = new int[n];
        for (int r = 0; r < n; r++) inv[_perm[r]] = r;

        // row k of the renumbered matrix up to the diagonal, which comes last
        var ap = new int[n + 1];
        var cols = new List<int>();
        var vals = new List<double>();
        var diag = new double[n];
        for (int k = 0; k < n; k++)
        {
            foreach (var e in K.Rows[free[_perm[k]]])
            {
                int j = pos[e.Key];
                if (j < 0 || e.Value == 0) continue;
                int c = inv[j];
                if (c < k) { cols.Add(c); vals.Add(e.Value); }
                else if (c == k) diag[k] = e.Value;
            }
            cols.Add(k); vals.Add(diag[k]);
            ap[k + 1] = cols.Count;
        }
        int[] ai = cols.ToArray();
        double[] ax = vals.ToArray();

        // the elimination tree, and from each row's reach in it the count of every column of L
        var parent = new int[n];
        var ancestor = new int[n];
        for (int k = 0; k < n; k++)
        {
            parent[k] = ancestor[k] = -1;
            for (int p = ap[k]; p < ap[k + 1] - 1; p++)
                for (int i = ai[p], up; i != -1 && i < k; i = up)
                {
                    up = ancestor[i];
                    ancestor[i] = k;
                    if (up == -1) parent[i] = k;
                }
        }
        var stack = new int[n];
        var seen = new int[n];
        for (int k = 0; k < n; k++) seen[k] = -1;
        var count = new int[n];
        for (int k = 0; k < n; k++)
        {
            count[k]++;
            for (int top = Reach(k, ap, ai, parent, seen, stack); top < n; top++) count[stack[top]]++;
        }

        // supernodes: runs of columns, each the parent of the one before with one entry fewer,
        // kept as a dense panel of their rows
        var first = new List<int>();
        for (int k = 0; k < n; k++)
            if (k == 0 || parent[k - 1] != k || count[k - 1] != count[k] + 1) first.Add(k);
        first.Add(n);
        _first = first.ToArray();
        int ns = _first.Length - 1;
        _rows = new int[ns][];
        _panel = new double[ns][];
        var superOf = new int[n];
        var filled = new int[ns];
        long entries = 0;
        for (int s = 0; s < ns; s++)
        {
            int c0 = _first[s], w = _first[s + 1] - c0;
            _rows[s] = new int[count[c0]];
            _panel[s] = new double[count[c0] * w];
            entries += count[c0] * w;
            for (int c = 0; c < w; c++) { superOf[c0 + c] = s; _rows[s][c] = c0 + c; }
            filled[s] = w;
        }
        Bandwidth = n == 0 ? 0 : (int)((entries + n - 1) / n) - 1;
        for (int k = 0; k < n; k++) seen[k] = -1;
        for (int k = 0; k < n; k++)
            for (int top = Reach(k, ap, ai, parent, seen, stack); top < n; top++)
            {
                int s = superOf[stack[top]];
                if (stack[top] == _first[s + 1] - 1) _rows[s][filled[s]++] = k;
            }
        for (int k = 0; k < n; k++)
            for (int p = ap[k]; p < ap[k + 1]; p++)
            {
                int c = ai[p], s = superOf[c], c0 = _first[s];
                _panel[s][Array.BinarySearch(_rows[s], k) * (_first[s + 1] - c0) + c - c0] += ax[p];
            }

        // each supernode factored, then taken out of the later ones its rows reach
        var rel = new int[n];
        for (int s = 0; s < ns; s++)
        {
            int c0 = _first[s], w = _first[s + 1] - c0;
            int[] R = _rows[s];
            double[] P = _panel[s];
            int m = R.Length;
            for (int c = 0; c < w; c++)
            {
                double d = P[c * w + c] - Dot(P, c * w, P, c * w, c);
                if (!(d > PivotTolerance * Math.Abs(diag[c0 + c]))) { FailedAt = _perm[c0 + c]; return; }
                double l = P[c * w + c] = Math.Sqrt(d);
                for (int r = c + 1; r < m; r++) P[r * w + c] = (P[r * w + c] - Dot(P, r * w, P, c * w, c)) / l;
            }
            for (int q = w; q < m;)
            {
                // the rows q .. end − 1 fall on the columns of supernode t, whose rows hold all from q on
                int t = superOf[R[q]], t0 = _first[t], wt = _first[t + 1] - t0, end = q;
                while (end < m && R[end] < t0 + wt) end++;
                int[] RT = _rows[t];
                double[] PT = _panel[t];
                for (int r = q, j = 0; r < m; r++) { while (RT[j] != R[r]) j++; rel[r] = j; }
                for (int c = q; c < end; c++)
                    for (int r = c, col = R[c] - t0; r < m; r++) PT[rel[r] * wt + col] -= Dot(P, r * w, P, c * w, w);
                q = end;
            }
        }
    }

    // The columns of L that row k reaches, in an order that solves them in turn, left in
    // stack[top..n): each coupling of row k walks up the elimination tree to a column already seen.
    private static int Reach(int k, int[] ap, int[] ai, int[] parent, int[] seen, int[] stack)
    {
        int n = parent.Length, top = n;
        seen[k] = k;
        for (int p = ap[k]; p < ap[k + 1] - 1; p++)
        {
            int len = 0;
            for (int i = ai[p]; seen[i] != k; i = parent[i]) { stack[len++] = i; seen[i] = k; }
            while (len > 0) stack[--top] = stack[--len];
        }
        return top;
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
        for (int r = 0; r < n; r++) y[r] = b[_perm[r]];
        // L·y = b panel by panel, then Lᵀ·x = y backwards: column c of L is row c of Lᵀ.
        for (int s = 0; s < _rows.Length; s++)
        {
            int c0 = _first[s], w = _first[s + 1] - c0;
            int[] R = _rows[s];
            double[] P = _panel[s];
            for (int c = 0; c < w; c++)
            {
                double v = y[c0 + c];
                for (int t = 0; t < c; t++) v -= P[c * w + t] * y[c0 + t];
                y[c0 + c] = v / P[c * w + c];
            }
            for (int r = w; r < R.Length; r++)
            {
                double v = 0;
                for (int c = 0; c < w; c++) v += P[r * w + c] * y[c0 + c];
                y[R[r]] -= v;
            }
        }
        for (int s = _rows.Length - 1; s >= 0; s--)
        {
            int c0 = _first[s], w = _first[s + 1] - c0;
            int[] R = _rows[s];
            double[] P = _panel[s];
            for (int c = w - 1; c >= 0; c--)
            {
                double v = y[c0 + c];
                for (int r = w; r < R.Length; r++) v -= P[r * w + c] * y[R[r]];
                for (int t = c + 1; t < w; t++) v -= P[t * w + c] * y[c0 + t];
                y[c0 + c] = v / P[c * w + c];
            }
        }
        var u = new double[n];
        for (int r = 0; r < n; r++) u[_perm[r]] = y[r];
        return u;
    }

    // Minimum-degree order of a graph given by adjacency lists (xadj, adj), on its quotient graph:
    // an eliminated vertex becomes an element standing for the clique of its remaining neighbours,
    // absorbs the elements it touched, and the degree of each of those neighbours is counted again
    // over its own neighbours and elements.
    private static int[] MinimumDegree(int[] xadj, int[] adj)
    {
        int n = xadj.Length - 1;
        var vars = new List<int>[n];          // neighbours not yet eliminated, less those an element covers
        var elems = new List<int>[n];         // elements next to a vertex
        var members = new int[n][];           // the vertices of an element
        var gone = new bool[n];
        var absorbed = new bool[n];
        var degree = new int[n];
        var head = new int[n + 1];            // vertices by degree, in doubly linked lists
        var after = new int[n];
        var before = new int[n];
        for (int d = 0; d <= n; d++) head[d] = -1;
        void Insert(int v, int d)
        {
            degree[v] = d; before[v] = -1; after[v] = head[d];
            if (head[d] >= 0) before[head[d]] = v;
            head[d] = v;
        }
        void Remove(int v)
        {
            if (before[v] >= 0) after[before[v]] = after[v]; else head[degree[v]] = after[v];
            if (after[v] >= 0) before[after[v]] = before[v];
        }
        for (int v = n - 1; v >= 0; v--)
        {
            vars[v] = new List<int>(xadj[v + 1] - xadj[v]);
            for (int p = xadj[v]; p < xadj[v + 1]; p++) vars[v].Add(adj[p]);
            elems[v] = new List<int>();
            Insert(v, vars[v].Count);
        }
        var inElement = new int[n];
        var counted = new int[n];
        int stamp = 0, min = 0;
        var order = new int[n];
        var lp = new List<int>();
        for (int k = 0; k < n; k++)
        {
            while (head[min] < 0) min++;
            int pv = head[min];
            Remove(pv);
            gone[pv] = true;
            order[k] = pv;
            // the new element: the remaining neighbours of pv and of the elements next to it
            inElement[pv] = ++stamp;
            lp.Clear();
            foreach (int v in vars[pv]) if (!gone[v] && inElement[v] != stamp) { inElement[v] = stamp; lp.Add(v); }
            foreach (int e in elems[pv])
            {
                foreach (int v in members[e]) if (!gone[v] && inElement[v] != stamp) { inElement[v] = stamp; lp.Add(v); }
                absorbed[e] = true;
                members[e] = null!;
            }
            members[pv] = lp.ToArray();
            vars[pv] = elems[pv] = null!;
            int element = stamp;
            foreach (int i in lp)
            {
                elems[i].RemoveAll(e => absorbed[e]);
                elems[i].Add(pv);
                vars[i].RemoveAll(v => gone[v] || inElement[v] == element);
            }
            foreach (int i in lp)
            {
                counted[i] = ++stamp;
                int d = 0;
                foreach (int v in vars[i]) if (counted[v] != stamp) { counted[v] = stamp; d++; }
                foreach (int e in elems[i])
                    foreach (int v in members[e]) if (!gone[v] && counted[v] != stamp) { counted[v] = stamp; d++; }
                Remove(i);
                Insert(i, d);
                min = Math.Min(min, d);
            }
        }
        return order;
    }
}
