/*
 * Holds one load case: its name, numeric key, type, description, self-weight factor and spectrum
 * direction, with a member-wise copy and a "Name – Type" caption.
 */
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>A basic load case.</summary>
public sealed class LoadCase
{
    /// <summary>
    /// A new case starts as a dead case named D with a self-weight factor of 0.
    /// </summary>
    public string Name { get; set; } = "D";
    /// <summary>The model’s <b>identifier</b>: the key every load refers to.</summary>
    public int Id { get; set; }
    public LoadCaseType Type { get; set; } = LoadCaseType.Dead;
    public string Description { get; set; } = "";
    /// <summary>Self weight factor.</summary>
    public double SelfWeight { get; set; } = 0.0;

    /// <summary>Response-spectrum direction.</summary>
    public SpectrumDirection Spectrum { get; set; }

    public LoadCase Clone() => (LoadCase)MemberwiseClone();
    public override string ToString() => $"{Name} – {Type}";
}
