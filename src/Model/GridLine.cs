/*
 * A grid line holds only a label and a coordinate. Clone returns a separate copy that carries both
 * values.
 */
namespace SOLLAVIK.Frame3D.Model;

/// <summary>A named grid line along one global axis (a plane of constant
/// <see cref="Coordinate"/>).</summary>
public sealed class GridLine
{
    public string Label { get; set; } = "";
    public double Coordinate { get; set; }

    public GridLine() { }
    public GridLine(string label, double coordinate) { Label = label; Coordinate = coordinate; }

    public GridLine Clone() => new(Label, Coordinate);
}
