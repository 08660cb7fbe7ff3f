/*
 * One code check of a member, area, base plate or connection: its name, clause, the combination
 * and group it came from, the demand and capacity as report text, the ratio between them and the
 * calculation steps. A NaN ratio marks a check that only informs and never governs.
 */
namespace SOLLAVIK.Frame3D.Design;

/// <summary>A demand/capacity check as the report prints it.</summary>
public sealed class DesignCheck
{
    public string Name { get; set; } = "";
    public string Clause { get; set; } = "";
    /// <summary>The load combination the check was made under.</summary>
    public string Combination { get; set; } = "";
    /// <summary>The heading the check is listed under (null when it stands alone).</summary>
    public string? Group { get; set; }
    public string Demand { get; set; } = "";
    public string Capacity { get; set; } = "";
    /// <summary>The design force of the check as text (its own, when it carries one).</summary>
    public string Force { get; set; } = "";
    /// <summary>The analysed load effect the check used, as text.</summary>
    public string Analysis { get; set; } = "";
    public double Ratio { get; set; }
    public List<string> Steps { get; set; } = new();
    /// <summary>A check that informs only (NaN ratio): it never governs.</summary>
    public bool Informational => double.IsNaN(Ratio);
}
