/*
 * Defines the contract for a design evaluator. The engine calls Supports to see whether a designer
 * handles a member's shape, runs Check once per load combination to get that combination's checks,
 * and calls Finish once those checks are accumulated into the member's design.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// A per-shape design evaluator for one code provision. The engine runs every designer
/// that <see cref="Supports"/> the member's shape.
/// </summary>
public interface IMemberDesigner
{
    /// <summary>Provision text shown in the report.</summary>
    string Code { get; }

    bool Supports(MemberContext c, out string reason);

    /// <summary>Capacities and checks of the member under one combination's forces.</summary>
    List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo);

    /// <summary>Hook run after the checks of <paramref name="d"/> are accumulated.</summary>
    void Finish(MemberContext c, MemberDesign d);
}

/// <summary>
/// Fallback designer that never supports a member, so it produces no checks and reports only the
/// reason.
/// </summary>
internal sealed class NoDesigner : IMemberDesigner
{
    public string Code => "–";
    public bool Supports(MemberContext c, out string reason)
    { reason = "Material type 'Other' has no design code. Set the material type to steel, " +
               "aluminum, timber or concrete."; return false; }
    public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo) => new();
    public void Finish(MemberContext c, MemberDesign d) { }
}
