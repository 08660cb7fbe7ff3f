/*
 * Holds a force unit and a length unit and derives their factors to N and mm. Stress, moment and
 * unit-weight conversions are all built from those two factors.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.ComponentModel;

/// <summary>A force unit plus a length unit, with factors to the base units N and mm.</summary>
public sealed class UnitSystem
{
    [DisplayName("Force unit")]
    public ForceUnit Force { get; set; } = ForceUnit.kN;

    [DisplayName("Length unit")]
    public LengthUnit Length { get; set; } = LengthUnit.m;

    /// <summary>
    /// Any force unit without its own arm, lbf among those listed, takes the default factor.
    /// Likewise every length other than mm, m and inch takes the last arm.
    /// </summary>
    public double ForceToN => Force switch
    {
        ForceUnit.N   => 1d,
        ForceUnit.kN  => 1000d,
        ForceUnit.kip => 4448.2216152605,
        _             => 4.4482216152605
    };

    public double LengthToMm => Length switch
    {
        LengthUnit.mm   => 1d,
        LengthUnit.m    => 1000d,
        LengthUnit.inch => 25.4,
        _               => 304.8
    };

    public double StressToMPa => ForceToN / (LengthToMm * LengthToMm);
    public double MomentToKNm => ForceToN * LengthToMm / 1e6;

    public string ForceName => Force.ToString();
    /// <summary>
    /// The enum member is inch, but the label shows in.
    /// </summary>
    public string LengthName => Length == LengthUnit.inch ? "in" : Length.ToString();
    public string StressName => ForceName + "/" + LengthName + "²";
    public string MomentName => ForceName + "·" + LengthName;
    public string LineLoadName => ForceName + "/" + LengthName;

    public bool IsUS => Force == ForceUnit.kip || Force == ForceUnit.lbf;

    public UnitSystem Clone() => (UnitSystem)MemberwiseClone();

    public override string ToString() => ForceName + ", " + LengthName;

    public double FromMPa(double mpa) => mpa / StressToMPa;

    public double UnitWeightFromKNm3(double knm3)
    {
        // kN/m³ to N/mm³ is ×1000 / 1e9. Scaling by the length factor cubed over the force factor
        // then reaches this system, so 1 kN/m³ stays 1 for kN and m.
        double nPerMm3 = knm3 * 1000d / 1e9;
        return nPerMm3 * Math.Pow(LengthToMm, 3d) / ForceToN;
    }
}
