/*
 * One typed-in dimension of a section: its label and symbol, the power of length it carries
 * (1 = length, 2 = area, 4 = second moment), and how it is read from and written to a section.
 */
namespace SOLLAVIK.Frame3D.Sections;

public sealed class SectionField
{
    private readonly Func<Section, double> _get;
    private readonly Action<Section, double> _set;

    public SectionField(string label, string symbol, int power,
        Func<Section, double> get, Action<Section, double> set, string help = "")
    {
        Label = label; Symbol = symbol; Power = power; _get = get; _set = set; Help = help ?? "";
    }

    /// <summary>A plain length field (power 1).</summary>
    public static SectionField Length(string label, string symbol,
        Func<Section, double> get, Action<Section, double> set, string help = "")
        => new(label, symbol, 1, get, set, help);

    public string Label { get; }
    public string Symbol { get; }
    /// <summary>Power of the length unit: 1 length, 2 area, 4 second moment.</summary>
    public int Power { get; }
    /// <summary>Tooltip text.</summary>
    public string Help { get; }

    public double Get(Section s) => _get(s);
    public void Set(Section s, double v) => _set(s, v);
}
