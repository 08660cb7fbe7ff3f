/*
 * Adds the nine orthotropic elastic constants to a Material, with E1 and ν12 aliasing the base E
 * and Nu. Constants() merges the stored values with derived defaults, and ElasticProblem()
 * validates that merged set. FillAutomaticValues() writes the derived values back into any field
 * that is unset. Subclasses change the defaults through Stored() and the Automatic hooks.
 */
namespace SOLLAVIK.Frame3D.Materials;

public abstract class OrthotropicMaterial : Material
{
    // E1 is the existing Material.E and X-axis modulus.
    public double E1 { get => E; set => E = value; }
    public double E2 { get; set; }
    public double E3 { get; set; }
    public double Nu12 { get => Nu; set => Nu = value; }
    public double Nu13 { get; set; }
    public double Nu23 { get; set; }
    public double G12 { get; set; }
    public double G13 { get; set; }
    public double G23 { get; set; }

    protected virtual double AutomaticE2() => E;
    /// <summary>
    /// Uses the isotropic relation G = E / (2(1 + ν)); for example, E = 200000 and ν = 0.3 give
    /// about 76923.
    /// </summary>
    protected virtual double AutomaticG12() => E / (2 * (1 + Nu));
    protected virtual double AutomaticG23(double g12) => g12;
    protected virtual double AutomaticNu23(double e2, double g23)
    {
        // Inverts that relation for ν. A result outside (0, 0.5), including one produced by g23 =
        // 0 or by NaN, falls back to 0.3.
        var nu = e2 / (2 * g23) - 1;
        return nu > 0 && nu < .5 ? nu : .3;
    }

    protected virtual OrthotropicConstants Stored() => new()
    {
        E2 = E2, E3 = E3, Nu13 = Nu13, Nu23 = Nu23, G12 = G12, G13 = G13, G23 = G23
    };

    /// <summary>
    /// A stored value that isn't positive, NaN included, counts as unset. The fallbacks chain in
    /// this order: E3 copies E2, G13 copies G12, and Nu23 is derived from the final E2 and G23; for
    /// E = 200000, ν = 0.3 with nothing stored, Nu23 comes out as 0.3.
    /// </summary>
    public override OrthotropicConstants Constants()
    {
        var c = Stored();
        var automatic = new OrthotropicConstants
        {
            E1 = E,
            Nu12 = Nu,
            E2 = c.E2 > 0 ? c.E2 : AutomaticE2()
        };
        automatic.E3 = c.E3 > 0 ? c.E3 : automatic.E2;
        automatic.G12 = c.G12 > 0 ? c.G12 : AutomaticG12();
        automatic.G13 = c.G13 > 0 ? c.G13 : automatic.G12;
        automatic.G23 = c.G23 > 0 ? c.G23 : AutomaticG23(automatic.G12);
        automatic.Nu13 = c.Nu13 > 0 ? c.Nu13 : Nu;
        automatic.Nu23 = c.Nu23 > 0 ? c.Nu23 : AutomaticNu23(automatic.E2, automatic.G23);
        return automatic;
    }

    public override string? ElasticProblem()
    {
        if (!(E > 0)) return "E must be more than 0.";
        var c = Constants();
        if (!(c.E2 > 0 && c.E3 > 0 && c.G12 > 0 && c.G13 > 0 && c.G23 > 0))
            return "Every E and G must be more than 0.";
        // Reciprocal ratios from the symmetry νij/Ei = νji/Ej.
        var nu21 = c.Nu12 * c.E2 / c.E1;
        var nu31 = c.Nu13 * c.E3 / c.E1;
        var nu32 = c.Nu23 * c.E3 / c.E2;
        if (c.Nu12 * nu21 >= 1) return "ν12² must be less than E1/E2.";
        if (c.Nu13 * nu31 >= 1) return "ν13² must be less than E1/E3.";
        if (c.Nu23 * nu32 >= 1) return "ν23² must be less than E2/E3.";
        // This determinant must stay positive for the compliance matrix to be invertible. The
        // checks run in order and the first failure's message is returned; null means the
        // constants are valid.
        var determinant = 1 - c.Nu12 * nu21 - c.Nu23 * nu32 - c.Nu13 * nu31 -
                          2 * nu21 * nu32 * c.Nu13;
        return determinant > 0 ? null :
            "The Poisson's ratios are too large together (1 − ν12ν21 − ν23ν32 − ν13ν31 − 2ν21ν32ν13 ≤ 0).";
    }

    public override void FillAutomaticValues()
    {
        // Writes nothing when E is not positive, since every default is built from E.
        if (!(E > 0)) return;
        var c = Constants();
        if (E2 <= 0) E2 = Round4(c.E2);
        if (E3 <= 0) E3 = Round4(c.E3);
        if (G12 <= 0) G12 = Round4(c.G12);
        if (G13 <= 0) G13 = Round4(c.G13);
        if (G23 <= 0) G23 = Round4(c.G23);
        // Poisson's ratios are rounded to three decimals rather than through Round4.
        if (Nu13 <= 0) Nu13 = Math.Round(c.Nu13, 3);
        if (Nu23 <= 0) Nu23 = Math.Round(c.Nu23, 3);
    }
}
