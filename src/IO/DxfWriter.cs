/*
 * Accumulates DXF text: each group code right-aligned to three characters, then its value, each on
 * its own CRLF-ended line.
 */
using System.Globalization;
using System.Text;
namespace SOLLAVIK.Frame3D.IO;
/// <summary>Collects DXF group-code/value pairs as text.</summary>
internal sealed class DxfWriter
{
    private readonly StringBuilder _sb = new();
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public void Pair(int code, string v) { _sb.Append(code.ToString(Inv).PadLeft(3)).Append("\r\n").Append(v).Append("\r\n"); }
    /// <summary>
    /// Magnitudes below 1e-13 print as 0 and at most ten decimals are kept, so 0.1 + 0.2 prints as
    /// 0.3.
    /// </summary>
    public void Number(int code, double v) => Pair(code, (Math.Abs(v) < 1e-13 ? 0 : v).ToString("0.##########", Inv));
    public override string ToString() => _sb.ToString();
}
