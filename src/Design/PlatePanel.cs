/*
 * Computes the largest principal bending moment in a rectangular plate, with any mix of supported
 * and free edges, under a uniform unit load on a sub-rectangle. The constructor builds polynomial
 * span functions for each direction and assembles the Ritz stiffness matrix from separable
 * one-dimensional integrals. It factorizes that matrix once and tabulates the functions and their
 * first two derivatives on the sampling grid. Each MaxMoment call then only integrates the span
 * functions over the loaded rectangle, back-substitutes for the series coefficients and scans the
 * grid for the largest principal moment, so one instance can serve many load patches. All internal
 * coordinates are normalized to [0, 1] per span.
 */
using System;
using System.Linq;

namespace SOLLAVIK.Frame3D.Design;

// ============================================================================
// Kirchhoff plate under a uniform unit load on a rectangle, solved by the
// Rayleigh–Ritz method.  The deflection is a double series of span functions
// (shifted Legendre polynomials on [0, 1], multiplied by x and/or 1 - x so
// that w vanishes on the supported edges).  The bending stiffness matrix is
// factorized once; the principal moment is then sampled on a Grid x Grid mesh.
// ============================================================================
public sealed class PlatePanel
{
    /// <summary>
    /// Used directly in the stiffness and moment formulas; the twisting factors 1.4 and 0.7 further
    /// down equal 2(1 - Nu) and 1 - Nu at this value.
    /// </summary>
    public const double Nu = 0.3;   // Poisson's ratio

    /// <summary>
    /// With 11 terms per direction the system has 121 unknowns, so the stiffness matrix is 121 x
    /// 121.
    /// </summary>
    private const int Terms = 11;      // polynomial terms per direction
    /// <summary>
    /// 40 intervals give 41 sample points per direction, edges included, so each call evaluates 41
    /// x 41 = 1681 points.
    /// </summary>
    private const int Grid  = 40;      // grid intervals per span where the moment is sampled

    /// <summary>
    /// Spans in model units; the span functions work on normalized coordinates, so these scale
    /// derivatives and integrals back to physical values.
    /// </summary>
    private readonly double _lx, _ly;       // x along Lx (length), y along Ly (width)
    /// <summary>
    /// Each function is a polynomial coefficient array, lowest power first.
    /// </summary>
    private readonly double[][] _px, _py;   // span functions p_i(x), p_i(y)

    // Cholesky factor of the bending stiffness matrix, so the load vector of a
    // load shape is only back-substituted.
    private readonly double[,] _L;

    // span functions and their first two derivatives at every grid point
    private readonly double[][] _fx0, _fx1, _fx2, _gy0, _gy1, _gy2;

    /// <summary>
    /// The flags mark supported edges: left and right at x = 0 and x = lx, bottom and top at y = 0
    /// and y = ly.
    /// </summary>
    public PlatePanel(double lx, double ly, bool left, bool right, bool bottom, bool top)
    {
        int n = Terms;
        _lx = lx; _ly = ly;
        _px = Basis(n, left, right);      // zero on the supported edges
        _py = Basis(n, bottom, top);

        // separated per-direction integrals: the energy double sum factorizes
        // into these
        double[,,,] ix = Integrals(_px);
        double[,,,] iy = Integrals(_py);

        // Rayleigh–Ritz stiffness matrix in global order K = i*Terms + j
        int k2 = n * n;
        var A = new double[k2, k2];
        // A derivative in normalized x is f'/lx, so a second derivative scales by 1/lx² and its
        // square in the energy by 1/lx⁴, which is d11*d11; the mixed terms scale by 1/(lx²·ly²).
        double d11 = lx * lx, d22 = ly * ly;
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++)
                for (int p = 0; p < n; p++)
                    for (int q = 0; q < n; q++)
                    {
                        // Bending energy at unit rigidity: w_xx², w_yy², the Poisson coupling
                        // 2·Nu·w_xx·w_yy split into two symmetric halves, and the twist term with
                        // factor 1.4.
                        double v =   ix[2, 2, i, p] * iy[0, 0, j, q] / (d11 * d11)
                                   + ix[0, 0, i, p] * iy[2, 2, j, q] / (d22 * d22)
                                   + Nu * (ix[2, 0, i, p] * iy[0, 2, j, q]
                                         + ix[0, 2, i, p] * iy[2, 0, j, q]) / (d11 * d22)
                                   + 1.4 * ix[1, 1, i, p] * iy[1, 1, j, q] / (d11 * d22);
                        // The lx*ly factor is the Jacobian of the change to normalized
                        // coordinates.
                        A[i * n + j, p * n + q] = v * lx * ly;
                    }
        // Factorized once here, so every load patch needs only two triangular solves.
        _L = Cholesky(A);

        _fx0 = new double[Grid + 1][]; _fx1 = new double[Grid + 1][]; _fx2 = new double[Grid + 1][];
        _gy0 = new double[Grid + 1][]; _gy1 = new double[Grid + 1][]; _gy2 = new double[Grid + 1][];
        for (int i = 0; i <= Grid; i++)
        {
            // Both the x and the y tables use the same normalized point i/Grid, because both bases
            // live on [0, 1].
            double x = i / (double)Grid;
            _fx0[i] = new double[n]; _fx1[i] = new double[n]; _fx2[i] = new double[n];
            _gy0[i] = new double[n]; _gy1[i] = new double[n]; _gy2[i] = new double[n];
            for (int j = 0; j < n; j++)
            {
                _fx0[i][j] = Eval(_px[j], x, 0); _fx1[i][j] = Eval(_px[j], x, 1); _fx2[i][j] = Eval(_px[j], x, 2);
                _gy0[i][j] = Eval(_py[j], x, 0); _gy1[i][j] = Eval(_py[j], x, 1); _gy2[i][j] = Eval(_py[j], x, 2);
            }
        }
    }

    /// <summary>
    /// Unit load over the whole plate.
    /// </summary>
    public double MaxMoment() => MaxMoment(0.0, _lx, 0.0, _ly);

    /// <summary>Max principal moment of the plate under a unit load on a rectangle given in global coordinates.</summary>
    public double MaxMoment(double x0, double x1, double y0, double y1)
    {
        // Global coordinates are divided by the spans and clamped, so a patch reaching past the
        // plate is cut at its edges; for example, lx = 4, x0 = 1, x1 = 6 gives 0.25 to 1.
        double x0l = Math.Clamp(x0 / _lx, 0.0, 1.0), x1l = Math.Clamp(x1 / _lx, 0.0, 1.0);
        double y0l = Math.Clamp(y0 / _ly, 0.0, 1.0), y1l = Math.Clamp(y1 / _ly, 0.0, 1.0);
        // A patch that is empty or inverted after clamping carries no load and gives 0.
        if (x1l <= x0l || y1l <= y0l) return 0.0;
        int n = Terms;
        var X = new double[n]; var Y = new double[n];
        for (int j = 0; j < n; j++) { X[j] = Int(_px[j], x0l, x1l); Y[j] = Int(_py[j], y0l, y1l); }

        // load vector of a unit load q = 1 over the rectangle
        var Bhat = new double[n * n];
        // Each entry is ∫∫ q·p_i(x)·p_j(y) dx dy with q = 1, which separates into X[i]·Y[j], times
        // lx·ly for the normalized coordinates.
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++)
                Bhat[i * n + j] = _lx * _ly * X[i] * Y[j];
        // Solves K·C = Bhat with the stored factor, giving the series coefficients of w.
        var C = Back(_L, Bhat);

        double d11 = _lx * _lx, d22 = _ly * _ly;
        double M = 0;
        for (int i = 0; i <= Grid; i++)
            for (int j = 0; j <= Grid; j++)
            {
                // Accumulates w_xx, w_yy and w_xy at this grid point, still in normalized
                // derivatives.
                double Mx = 0.0, My = 0.0, Mxy = 0.0;
                var fx2 = _fx2[i]; var fx1 = _fx1[i]; var fx0 = _fx0[i];
                var gy2 = _gy2[j]; var gy1 = _gy1[j]; var gy0 = _gy0[j];
                for (int k = 0; k < n; k++)
                    for (int p = 0; p < n; p++)
                    {
                        double c = C[k * n + p];
                        Mx  += c * fx2[k] * gy0[p];
                        My  += c * fx0[k] * gy2[p];
                        Mxy += c * fx1[k] * gy1[p];
                    }
                // Converts to physical curvatures by dividing by the span products.
                double kxx = Mx / d11, kyy = My / d22, kxy = Mxy / (_lx * _ly);
                // Moments per unit rigidity: Mx = -(kxx + Nu·kyy), My likewise, and twisting Mxy =
                // -(1 - Nu)·kxy.
                double xnx = -(kxx + Nu * kyy), xny = -(kyy + Nu * kxx), xs = -0.7 * kxy;
                // Mohr's circle gives the principal moments as mid ± rad.
                double mid = (xnx + xny) / 2, rad = Math.Sqrt((xnx - xny) * (xnx - xny) / 4 + xs * xs);
                // Keeps the largest magnitude, so the result is never negative and the sign
                // (sagging or hogging) is dropped.
                M = Math.Max(M, Math.Max(Math.Abs(mid + rad), Math.Abs(mid - rad)));
            }
        return M;
    }

    /// <summary>
    /// One-shot form for a full-plate load; it rebuilds and refactorizes the panel on every call.
    /// </summary>
    public static double MaxMoment(double lx, double ly, bool left, bool right, bool bottom, bool top)
        => new PlatePanel(lx, ly, left, right, bottom, top).MaxMoment();

    // span functions: shifted Legendre polynomials multiplied by x on a
    // supported edge at 0 and by (1 - x) on a supported edge at 1
    private static double[][] Basis(int n, bool atZero, bool atOne)
    {
        // body is the edge factor every span function carries: x for a supported edge at 0, 1 - x
        // for one at 1, and both when the span is supported at each end.
        double[] body = new[] { 1.0 };
        if (atZero) body = Mul(body, new[] { 0.0, 1.0 });
        if (atOne)  body = Mul(body, new[] { 1.0, -1.0 });
        var b = new double[n][];
        // Multiplying by Legendre degrees 0 to n-1 gives n independent polynomials that all vanish
        // wherever body does.
        for (int i = 0; i < n; i++) b[i] = Mul(body, Legendre(i));
        return b;
    }

    private static double[] Legendre(int i)
    {
        var l0 = new[] { 1.0 }; var l1 = new[] { -1.0, 2.0 };   // 1, 2*xi-1
        if (i == 0) return l0; if (i == 1) return l1;
        var p = l0; var c = l1;
        // Uses the recurrence (k+1)P_{k+1} = (2k+1)(2x-1)P_k - k·P_{k-1}; for i = 2 it gives (3(1
        // - 4x + 4x²) - 1)/2 = 1 - 6x + 6x².
        for (int k = 1; k < i; k++)
        {
            var two = Mul(c, new[] { -1.0, 2.0 });
            // two has degree k+1 and p has degree k-1, so two always sets the length.
            var next = new double[Math.Max(two.Length, p.Length)];
            for (int t = 0; t < two.Length; t++) next[t] += (2 * k + 1) * two[t];
            for (int t = 0; t < p.Length; t++)   next[t] -= k * p[t];
            for (int t = 0; t < next.Length; t++) next[t] /= k + 1;
            p = c; c = next;
        }
        return c;
    }

    private static double[] Mul(double[] a, double[] b)
    {
        // Coefficient convolution; the product has degree deg a + deg b.
        var r = new double[a.Length + b.Length - 1];
        for (int i = 0; i < a.Length; i++) for (int j = 0; j < b.Length; j++) r[i + j] += a[i] * b[j];
        return r;
    }

    private static double[] Deriv(double[] a, int d)
    {
        for (int k = 0; k < d; k++)
        {
            // Differentiating a constant yields the zero polynomial [0], so callers always get a
            // nonempty array.
            if (a.Length <= 1) return new double[1];
            var r = new double[a.Length - 1];
            for (int i = 1; i < a.Length; i++) r[i - 1] = i * a[i];
            a = r;
        }
        return a;
    }

    private static double Eval(double[] a, double x, int d)
    {
        a = Deriv(a, d);
        double s = 0;
        // Horner evaluation, starting from the highest coefficient.
        for (int i = a.Length - 1; i >= 0; i--) s = s * x + a[i];
        return s;
    }

    // integral of p over [0, 1]
    private static double Int(double[] a)
    {
        double s = 0;
        for (int i = 0; i < a.Length; i++) s += a[i] / (i + 1);
        return s;
    }

    /// <summary>Integrals over [0, 1] of products of the functions and their
    /// derivatives (index 0=f, 1=f', 2=f''): entry [d1,d2,i,j] = ∫ B_i^(d1) B_j^(d2).</summary>
    private static double[,,,] Integrals(double[][] b)
    {
        int n = b.Length;
        var r = new double[3, 3, n, n];
        for (int d1 = 0; d1 < 3; d1++)
            for (int d2 = 0; d2 < 3; d2++)
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        r[d1, d2, i, j] = Int(Mul(Deriv(b[i], d1), Deriv(b[j], d2)));
        return r;
    }

    private static double[] Integral1(double[][] b)
    {
        var r = new double[b.Length];
        for (int i = 0; i < b.Length; i++) r[i] = Int(b[i]);
        return r;
    }

    // integral of p over [x0, x1]
    private static double Int(double[] a, double x0, double x1)
    {
        double s = 0;
        for (int i = 0; i < a.Length; i++)
            s += a[i] / (i + 1) * (Math.Pow(x1, i + 1) - Math.Pow(x0, i + 1));
        return s;
    }

    // Cholesky factor of a symmetric positive-definite matrix (row-major n x n)
    private static double[,] Cholesky(double[,] A)
    {
        int n = A.GetLength(0);
        var L = new double[n, n];
        // scale is the largest diagonal magnitude and sets the pivot floor.
        double scale = 0; for (int i = 0; i < n; i++) scale = Math.Max(scale, Math.Abs(A[i, i]));
        for (int i = 0; i < n; i++)
            for (int j = 0; j <= i; j++)
            {
                double s = A[i, j];
                for (int t = 0; t < j; t++) s -= L[i, t] * L[j, t];
                // A pivot at or below 1e-14·scale is raised to that floor, so the square root and
                // the later divisions by L[j, j] stay finite when rounding leaves a pivot near
                // zero or negative.
                if (i == j) L[i, i] = Math.Sqrt(Math.Max(s, 1e-14 * scale));
                else        L[i, j] = s / L[j, j];
            }
        return L;
    }

    private static double[] Back(double[,] L, double[] b)
    {
        int n = b.Length;
        var y = new double[n];
        // Forward substitution solves L·y = b.
        for (int i = 0; i < n; i++)
        {
            double s = b[i];
            for (int j = 0; j < i; j++) s -= L[i, j] * y[j];
            y[i] = s / L[i, i];
        }
        var x = new double[n];
        // Backward substitution with the transpose reads L[j, i], so L^T is never formed.
        for (int i = n - 1; i >= 0; i--)
        {
            double s = y[i];
            for (int j = i + 1; j < n; j++) s -= L[j, i] * x[j];
            x[i] = s / L[i, i];
        }
        return x;
    }
}
