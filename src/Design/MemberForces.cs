/*
 * The internal forces of one member under one analysis, sampled at stations along it, in N, N·mm
 * and mm from the start node. A set is built about the major axis (V = Vy, M = Mz, with Vz and My
 * as the other axis's); Other swaps the two axes. AllFrom reads a result: one set for a static
 * analysis, four for a response-spectrum one (the axial force and the moments taking either sign
 * of the combined modal forces). Rigid end zones are left out, so the stations run between the
 * joint faces. Scale and NoCompression change a set in place; At gives one station of it and keeps
 * the whole member's end moments for the slenderness and Cm rules.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>Section properties taken at their smallest along an unbraced segment of a tapered member.</summary>
public enum StabilityProperty { Ix, Iy, J, Cw }

/// <summary>Forces along a member for the checks of one axis.</summary>
public sealed class MemberForces
{
    /// <summary>Sampling points per analysis element (its ends included).</summary>
    private const int Pieces = 8;

    /// <summary>Station positions from the start node, mm.</summary>
    public List<double> X { get; private set; } = new();
    /// <summary>Axial force, N (tension positive).</summary>
    public List<double> N { get; private set; } = new();
    /// <summary>Shear of this axis (Vy about the major axis), N.</summary>
    public List<double> V { get; private set; } = new();
    /// <summary>Moment of this axis (Mz about the major axis), N·mm.</summary>
    public List<double> M { get; private set; } = new();
    /// <summary>Shear of the other axis, N.</summary>
    public List<double> Vo { get; private set; } = new();
    /// <summary>Moment of the other axis, N·mm.</summary>
    public List<double> Mo { get; private set; } = new();
    /// <summary>Torsion, N·mm.</summary>
    public List<double> T { get; private set; } = new();

    /// <summary>Length of the member, mm.</summary>
    public double L { get; private set; }
    /// <summary>The combination these forces belong to (the spectrum sets name their signs).</summary>
    public string Combination { get; set; } = "";
    /// <summary>True when V and M are those of the minor axis.</summary>
    public bool IsMinor { get; private set; }
    /// <summary>Cb given with the forces (a tapered member's station), else null.</summary>
    public double? CbGiven { get; set; }
    /// <summary>Cm of this axis given with the forces, else null.</summary>
    public double? CmGiven { get; set; }
    /// <summary>Cm of the other axis given with the forces, else null.</summary>
    public double? CmGivenOther { get; set; }

    /// <summary>The whole member's forces behind a single station made by <see cref="At"/>.</summary>
    private MemberForces? _whole;

    public double MaxTension { get { double v = 0; foreach (double n in N) v = Math.Max(v, n); return v; } }
    public double MaxCompression { get { double v = 0; foreach (double n in N) v = Math.Max(v, -n); return v; } }
    public double MaxAbsM => MaxAbs(M);
    public double MaxAbsV => MaxAbs(V);
    public double MaxAbsT => MaxAbs(T);
    /// <summary>The largest positive (sagging) moment, 0 when there is none.</summary>
    public double MaxPositiveM { get { double v = 0; foreach (double m in M) v = Math.Max(v, m); return v; } }
    /// <summary>The largest negative (hogging) moment as a magnitude, 0 when there is none.</summary>
    public double MaxNegativeM { get { double v = 0; foreach (double m in M) v = Math.Max(v, -m); return v; } }
    /// <summary>Moment at the start station.</summary>
    public double M1 => M.Count > 0 ? M[0] : 0;
    /// <summary>Moment at the end station.</summary>
    public double M2 => M.Count > 0 ? M[M.Count - 1] : 0;
    /// <summary>The member's own end moments and largest moment (a station keeps those of its member).</summary>
    public double M1nt => (_whole ?? this).M1;
    public double M2nt => (_whole ?? this).M2;
    public double MaxAbsMnt => (_whole ?? this).MaxAbsM;

    private static double MaxAbs(List<double> l) { double v = 0; foreach (double x in l) v = Math.Max(v, Math.Abs(x)); return v; }

    /// <summary>The largest moment amplified by B1.</summary>
    public double AmplifiedMax(double b1) => b1 * MaxAbsM;

    /// <summary>Cm = 0.6 − 0.4·M1/M2 from the end moments (M1/M2 negative in single curvature);
    /// 1.0 with a transverse load between the ends (an inside moment above the larger end) or
    /// without end moments.</summary>
    public double CmFromEnds()
    {
        double a = M1, b = M2;
        double big = Math.Max(Math.Abs(a), Math.Abs(b));
        if (big < 1e-9 || MaxAbsM > 1.05 * big + 1e-9) return 1.0;
        double small = Math.Abs(a) < Math.Abs(b) ? a : b, large = Math.Abs(a) < Math.Abs(b) ? b : a;
        // Same-sign diagram ends bend the member in single curvature: M1/M2 = −small/large.
        return 0.6 + 0.4 * small / large;
    }

    /// <summary>Cb by Eq. F1-1 over the stations: 12.5·Mmax / (2.5·Mmax + 3·MA + 4·MB + 3·MC),
    /// at most 3; 1.0 without moment.</summary>
    public double Cb()
    {
        double max = MaxAbsM;
        if (max < 1e-9 || X.Count == 0) return 1.0;
        double x0 = X[0], len = X[X.Count - 1] - x0;
        double a = Math.Abs(Interp(M, x0 + 0.25 * len)), b = Math.Abs(Interp(M, x0 + 0.5 * len)), c = Math.Abs(Interp(M, x0 + 0.75 * len));
        return Math.Min(3.0, 12.5 * max / (2.5 * max + 3 * a + 4 * b + 3 * c));
    }

    /// <summary>Multiplies every force by <paramref name="s"/> (the ASD level); the set itself.</summary>
    public MemberForces Scale(double s)
    {
        foreach (List<double> l in new[] { N, V, M, Vo, Mo, T })
            for (int i = 0; i < l.Count; i++) l[i] *= s;
        _whole?.Scale(s);
        return this;
    }

    /// <summary>Drops the compression (a tension-only member); the set itself.</summary>
    public MemberForces NoCompression()
    {
        for (int i = 0; i < N.Count; i++) N[i] = Math.Max(0, N[i]);
        _whole?.NoCompression();
        return this;
    }

    /// <summary>The same forces for the other principal axis.</summary>
    public MemberForces Other() => new()
    {
        X = new List<double>(X), N = new List<double>(N), T = new List<double>(T),
        V = new List<double>(Vo), M = new List<double>(Mo), Vo = new List<double>(V), Mo = new List<double>(M),
        L = L, Combination = Combination, IsMinor = !IsMinor,
        CbGiven = CbGiven, CmGiven = CmGivenOther, CmGivenOther = CmGiven,
        _whole = _whole?.Other()
    };

    /// <summary>The forces at one point, <paramref name="fraction"/> of the length from the start.</summary>
    public MemberForces At(double fraction)
    {
        double x = X.Count > 0 ? X[0] + fraction * (X[X.Count - 1] - X[0]) : fraction * L;
        var a = new MemberForces
        {
            L = L, Combination = Combination, IsMinor = IsMinor,
            CbGiven = CbGiven, CmGiven = CmGiven, CmGivenOther = CmGivenOther,
            _whole = _whole ?? Other().Other()
        };
        a.X.Add(x);
        a.N.Add(Interp(N, x)); a.V.Add(Interp(V, x)); a.M.Add(Interp(M, x));
        a.Vo.Add(Interp(Vo, x)); a.Mo.Add(Interp(Mo, x)); a.T.Add(Interp(T, x));
        return a;
    }

    /// <summary>Linear interpolation of a station list at x (the end values outside).</summary>
    private double Interp(List<double> y, double x)
    {
        int n = Math.Min(X.Count, y.Count);
        if (n == 0) return 0;
        if (x <= X[0]) return y[0];
        for (int i = 1; i < n; i++)
            if (x <= X[i])
            {
                double dx = X[i] - X[i - 1];
                return dx < 1e-12 ? y[i] : y[i - 1] + (y[i] - y[i - 1]) * (x - X[i - 1]) / dx;
            }
        return y[n - 1];
    }

    /// <summary>The analysis elements of a member in a result, in order along it.</summary>
    public static List<AnalysisElement> ElementsOf(AnalysisResult r, Member m)
    {
        var list = new List<AnalysisElement>();
        foreach (AnalysisElement e in r.Elements)
            if (ReferenceEquals(e.Source, m)) list.Add(e);
        ListUtil.StableSort(list, (a, b) => a.T0.CompareTo(b.T0));
        return list;
    }

    /// <summary>Every force set of a member in a result, converted from the model units
    /// <paramref name="u"/> to N and mm: one set, or four with a response spectrum.</summary>
    public static List<MemberForces> AllFrom(AnalysisResult r, Member m, UnitSystem u)
    {
        var sets = new List<MemberForces>();
        List<AnalysisElement> els = ElementsOf(r, m);
        if (els.Count == 0) return sets;
        double fN = u.ForceToN, fL = u.LengthToMm, fM = fN * fL;
        var f = new MemberForces { Combination = r.Title };
        var ts = new List<double>();
        double along = 0;
        foreach (AnalysisElement e in els)
        {
            // rigid end zones carry no member forces to check: the stations run face to face
            if (!e.IsRigidZone)
                for (int k = 0; k <= Pieces; k++)
                {
                    double s = e.L * k / Pieces;
                    f.X.Add((along + s) * fL);
                    f.N.Add(e.N(s) * fN); f.V.Add(e.Vy(s) * fN); f.M.Add(e.Mz(s) * fM);
                    f.Vo.Add(e.Vz(s) * fN); f.Mo.Add(e.My(s) * fM); f.T.Add(e.T(s) * fM);
                    ts.Add(e.T0 + (e.T1 - e.T0) * k / Pieces);
                }
            along += e.L;
        }
        f.L = along * fL;
        if (r.Spectrum.Count == 0)
        {
            sets.Add(f);
            return sets;
        }
        // the seismic part: CQC magnitudes added to the static part with either sign
        int n = f.X.Count;
        var en = new double[n]; var ev = new double[n]; var em = new double[n];
        var evo = new double[n]; var emo = new double[n]; var et = new double[n];
        for (int i = 0; i < n; i++)
        {
            en[i] = r.SpectrumForce(m, ts[i], (int)EndForce.N) * fN;
            ev[i] = r.SpectrumForce(m, ts[i], (int)EndForce.Vy) * fN;
            em[i] = r.SpectrumForce(m, ts[i], (int)EndForce.Mz) * fM;
            evo[i] = r.SpectrumForce(m, ts[i], (int)EndForce.Vz) * fN;
            emo[i] = r.SpectrumForce(m, ts[i], (int)EndForce.My) * fM;
            et[i] = r.SpectrumForce(m, ts[i], (int)EndForce.T) * fM;
        }
        foreach (int sn in new[] { 1, -1 })
            foreach (int sm in new[] { 1, -1 })
            {
                var g = new MemberForces
                {
                    L = f.L, X = new List<double>(f.X),
                    Combination = $"{r.Title} (N {(sn > 0 ? "+" : "−")} E, M {(sm > 0 ? "+" : "−")} E)"
                };
                for (int i = 0; i < n; i++)
                {
                    g.N.Add(f.N[i] + sn * en[i]);
                    g.M.Add(f.M[i] + sm * em[i]);
                    g.Mo.Add(f.Mo[i] + sm * emo[i]);
                    // shears and torsion are checked by size: the seismic part adds to it
                    g.V.Add(f.V[i] + (f.V[i] < 0 ? -ev[i] : ev[i]));
                    g.Vo.Add(f.Vo[i] + (f.Vo[i] < 0 ? -evo[i] : evo[i]));
                    g.T.Add(f.T[i] + (f.T[i] < 0 ? -et[i] : et[i]));
                }
                sets.Add(g);
            }
        return sets;
    }
}
