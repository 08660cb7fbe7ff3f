/*
 * Factors a symmetric positive-definite matrix in place into its lower Cholesky factor L, then
 * solves L·Lᵀx = b by forward and back substitution. Factor must run before Solve, and only the
 * lower triangle is read or written.
 */
using System;
namespace SOLLAVIK.Frame3D.Analysis;

internal static class Cholesky
{
    public static int Factor(double[,] a)
    {
        int n = a.GetLength(0);
        for (var k = 0; k < n; k++)
        {
            var d = a[k, k];
            for (var j = 0; j < k; j++) d -= a[k, j] * a[k, j];
            // A pivot at or below zero means the matrix is not positive definite; the failing row
            // is returned and rows before it stay factored.
            if (d <= 0) return k;
            var diag = Math.Sqrt(d);
            a[k, k] = diag;
            for (var i = k + 1; i < n; i++)
            {
                var s = a[i, k];
                for (var j = 0; j < k; j++) s -= a[i, j] * a[k, j];
                a[i, k] = s / diag;
            }
        }
        return -1;
    }
    public static double[] Solve(double[,] l, double[] b)
    {
        int n = b.Length;
        var y = new double[n];
        for (var i = 0; i < n; i++)
        {
            var s = b[i];
            for (var j = 0; j < i; j++) s -= l[i, j] * y[j];
            y[i] = s / l[i, i];
        }
        var x = new double[n];
        for (var i = n - 1; i >= 0; i--)
        {
            var s = y[i];
            // Column i of L serves as row i of its transpose, so no transposed copy is built.
            for (var j = i + 1; j < n; j++) s -= l[j, i] * x[j];
            x[i] = s / l[i, i];
        }
        return x;
    }
}
