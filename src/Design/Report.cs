/*
 * Formats solver quantities held in N and mm for the design report, and holds small records that
 * feed it. DesignFormat's instance methods divide by the model unit system they were built with.
 * Its static helpers choose metric or US output from the displayed length unit. Num gives every
 * value its rounding. The other classes only carry capacities, moment-amplification factors and
 * deflection spans with their sample points.
 */
using System.Globalization;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>Formats values for the report in the displayed unit system; solver quantities are stored in N and mm.</summary>
public sealed class DesignFormat
{
    readonly UnitSystem _u;
    public DesignFormat(UnitSystem u) => _u = u;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    // small numbers keep their decimals, big ones keep their significant figures
    public static string Num(double v, int sig = 4)
    {
        if (double.IsNaN(v)) return "–";
        if (double.IsInfinity(v)) return "∞";
        double a = Math.Abs(v);
        // Magnitudes below 1e-9 print as 0, which also drops the sign of tiny negatives.
        if (a < 1e-9) return "0";
        if (a >= 1e6 || a < 1e-3) return v.ToString("0.###E+0", Inv);   // too big/small for a readable fixed-point form: use scientific notation
        // Keeps sig significant figures from the count of integer digits, capped at 6 decimals:
        // 12.3456 gives 2 decimals, 12.35; 1234.567 gives 0, 1235; 0.0123456 gives 5, 0.01235.
        int dec = Math.Max(0, sig - 1 - (int)Math.Floor(Math.Log10(a))); dec = Math.Min(dec, 6);
        // The '#' pattern drops trailing zeros, so 2.5 prints as 2.5.
        return Math.Round(v, dec).ToString("0." + new string('#', dec), Inv);
    }
    public string Force(double n) => Num(n / _u.ForceToN) + " " + _u.ForceName;
    public double ForceValue(double n) => n / _u.ForceToN;
    public string ForceName => _u.ForceName;
    /// <summary>
    /// Moments are stored in N·mm, so both the force and the length factors divide them.
    /// </summary>
    public string Moment(double nmm) => Num(nmm / (_u.ForceToN * _u.LengthToMm)) + " " + _u.MomentName;
    public string Length(double mm) => Num(mm / _u.LengthToMm) + " " + _u.LengthName;
    // the US unit system, judged from the displayed length unit (inch or ft)
    public static bool Us => DisplayUnits.Shown.Length == LengthUnit.inch
        || DisplayUnits.Shown.Length == LengthUnit.ft;
    // stresses in a section's own unit are MPa; convert once, in one place
    public static string Stress(double mpa) => Us ? Num(mpa / 6.894757) + " ksi" : Num(mpa) + " MPa (" + Num(mpa / 6.894757) + " ksi)";
    /// <summary>
    /// Divisors are powers of 25.4 mm per inch, and metric stresses also show ksi in brackets.
    /// </summary>
    public static string Mm(double mm) => Us ? Num(mm / 25.4) + " in" : Num(mm) + " mm";
    public static string Mm2(double mm2) => Us ? Num(mm2 / 645.16) + " in²" : Num(mm2) + " mm²";
    public static string Mm3(double v) => Us ? Num(v / 16387.064) + " in³" : Num(v) + " mm³";
    public static string Mm4(double v) => Us ? Num(v / 416231.4256) + " in⁴" : Num(v) + " mm⁴";
    public static string Mm6(double v) => Us ? Num(v / 268535866.5) + " in⁶" : Num(v) + " mm⁶";   // Cw: 1 in⁶ = 16387.064² mm⁶
    // A number already stated in a column header as being in these units
    public static string StressNum(double mpa) => Num(Us ? mpa / 6.894757 : mpa);
    /// <summary>
    /// The same conversions without a unit name, for cells whose column header states it.
    /// </summary>
    public static string MmNum(double mm) => Num(Us ? mm / 25.4 : mm);
    public static string Mm2Num(double mm2) => Num(Us ? mm2 / 645.16 : mm2);
}

/// <summary>
/// Read-only after construction, but Steps holds the caller's list by reference.
/// </summary>
public sealed class CapacityResult
{
    public double Value { get; private set; }
    public string Clause { get; private set; }
    public List<string> Steps { get; private set; }
    public CapacityResult(double value, string clause, List<string> steps) { Value = value; Clause = clause; Steps = steps; }
}
// the values behind B1's two factors (Cm and Pe1), for the drill-down
public sealed class B1Factor
{
    public double B1 { get; private set; }
    public double Cm { get; private set; }
    public double Pe1 { get; private set; }
    public B1Factor(double b1, double cm, double pe1) { B1 = b1; Cm = cm; Pe1 = pe1; }
}
// A deflection span: the bay between two restraint fixtures, or a short cantilever from the free end.
public sealed class DeflectionSpan
{
    public Member Member;
    public double F0, F1;                 // restraint fraction range along the member
    public Point3D A, B;                  // span end and intermediate fixtures (or the free tip)
    public double Length;
    public bool Cantilever;
    public int Index, Count;              // which bay of its member (1-based, for the title)
}
sealed class SpanPoint
{
    public double S;
    public Point3D P;
    public Point3D U;                     // the member's own displacement there
    public bool Free;                     // not a restraint point
    public SpanPoint(double s, Point3D p, Point3D u, bool free) { S = s; P = p; U = u; Free = free; }
}
