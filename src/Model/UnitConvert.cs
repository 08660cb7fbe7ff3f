/*
 * Converts values between unit systems by expressing each quantity kind as a multiple of N and mm,
 * then dividing the source factor by the target factor. Symbol builds matching labels from the
 * same force and length names, and Common lists the systems offered.
 */
namespace SOLLAVIK.Frame3D.Model;

/// <summary>Conversion helpers between UnitSystems. All routines go through the base units
/// (N and mm) exposed by UnitSystem, so there is one set of factors to keep consistent.</summary>
public static class UnitConvert
{
    /// <summary>How many base units one unit of quantity <paramref name="k"/> is.</summary>
    public static double ToBase(this UnitSystem u, UnitKind k)
    {
        double N = u.ForceToN;
        double mm = u.LengthToMm;
        // Each kind combines the force and length factors by its dimension. For kN and m, a Moment
        // is 1000 × 1000 = 1e6 N·mm and a Stress is 1000 / 1e6 = 0.001 N/mm². Unknown kinds give
        // 1, so they pass through unconverted.
        return k switch
        {
            UnitKind.Length         => mm,
            UnitKind.Force          => N,
            UnitKind.Moment         => N * mm,
            UnitKind.LineLoad       => N / mm,
            UnitKind.Stress         => N / (mm * mm),
            UnitKind.UnitWeight     => N / (mm * mm * mm),
            UnitKind.Area           => mm * mm,
            UnitKind.Inertia        => mm * mm * mm * mm,
            UnitKind.SectionModulus => mm * mm * mm,
            _                       => 1
        };
    }

    /// <summary>
    /// Example: Length from kN·m to kN·mm is 1000 / 1 = 1000, so 2.5 m becomes 2500 mm. The reverse
    /// direction gets the reciprocal factor.
    /// </summary>
    public static double Factor(UnitSystem from, UnitSystem to, UnitKind k) =>
        from.ToBase(k) / to.ToBase(k);

    public static string Symbol(this UnitSystem u, UnitKind k)
    {
        string F = u.ForceName, L = u.LengthName;
        return k switch
        {
            UnitKind.Length         => L,
            UnitKind.Force          => F,
            UnitKind.Moment         => F + "·" + L,
            UnitKind.LineLoad       => F + "/" + L,
            UnitKind.Stress         => F + "/" + L + "²",
            UnitKind.UnitWeight     => F + "/" + L + "³",
            UnitKind.Area           => L + "²",
            UnitKind.Inertia        => L + "⁴",
            UnitKind.SectionModulus => L + "³",
            _                       => ""
        };
    }

    /// <summary>
    /// Only the unit enums are compared, so two distinct instances with the same units count as the
    /// same.
    /// </summary>
    public static bool Same(UnitSystem a, UnitSystem b) => a.Force == b.Force && a.Length == b.Length;

    /// <summary>The systems offered in Options.</summary>
    public static readonly UnitSystem[] Common =
    [
        new() { Force = ForceUnit.kN, Length = LengthUnit.m  },
        new() { Force = ForceUnit.kN, Length = LengthUnit.mm },
        new() { Force = ForceUnit.N,  Length = LengthUnit.mm },
        new() { Force = ForceUnit.N,  Length = LengthUnit.m  },
        new() { Force = ForceUnit.kip, Length = LengthUnit.ft },
        new() { Force = ForceUnit.kip, Length = LengthUnit.inch },
        new() { Force = ForceUnit.lbf, Length = LengthUnit.ft },
        new() { Force = ForceUnit.lbf, Length = LengthUnit.inch }
    ];
}
