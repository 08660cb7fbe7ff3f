/*
 * Draws dimension lines, extension ticks and leader notes onto a Graphics taken from a paint call.
 * It keeps the graphics, font and pens but disposes none of them, so the caller owns them and must
 * keep them alive while it draws.
 */
using System.Drawing;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Dimension lines (arrows at both ends, extension lines, a note at the side) for the
/// section drawings.
/// </summary>
internal sealed class DimensionPainter
{
    private readonly Graphics _g;
    private readonly Font _font;
    private readonly Pen _dim, _ext;
    private readonly int _clientWidth;

    public DimensionPainter(Graphics g, Font font, Pen dim, Pen ext, int clientWidth)
    {
        _g = g;
        _font = font;
        _dim = dim;
        _ext = ext;
        _clientWidth = clientWidth;
    }

    /// <summary>A horizontal dimension at height <paramref name="y"/>.</summary>
    public void Horizontal(float x1, float x2, float y, string text)
    {
        // The extension ticks run from 10 px above to 4 px below the dimension line. The text is
        // centred on the span just beneath the line.
        _g.DrawLine(_ext, x1, y - 10, x1, y + 4);
        _g.DrawLine(_ext, x2, y - 10, x2, y + 4);
        _g.DrawLine(_dim, x1, y, x2, y);
        var m = _g.MeasureString(text, _font);
        _g.DrawString(text, _font, Brushes.Black, (x1 + x2 - m.Width) / 2, y + 3);
    }

    /// <summary>A vertical dimension at abscissa <paramref name="x"/>.</summary>
    public void Vertical(float y1, float y2, float x, string text)
    {
        // The ticks reach 4 px left and 10 px right. The text ends 4 px left of the line and is
        // centred vertically on the span.
        _g.DrawLine(_ext, x - 4, y1, x + 10, y1);
        _g.DrawLine(_ext, x - 4, y2, x + 10, y2);
        _g.DrawLine(_dim, x, y1, x, y2);
        var m = _g.MeasureString(text, _font);
        _g.DrawString(text, _font, Brushes.Black, x - m.Width - 4, (y1 + y2 - m.Height) / 2);
    }

    /// <summary>A label with a leader from <paramref name="at"/> to a text placed at <paramref name="textAt"/>.</summary>
    public void Note(PointF at, PointF textAt, string text)
    {
        var m = _g.MeasureString(text, _font);
        // Clamps only x, so the text plus an 8 px margin stays inside the client width. Example:
        // width 400 and text 60 wide give x ≤ 332.
        textAt = new PointF(Math.Min(textAt.X, _clientWidth - m.Width - 8), textAt.Y);
        // The leader is drawn to the clamped point, so it still ends at the text.
        _g.DrawLine(Pens.Gray, at, textAt);
        _g.FillEllipse(Brushes.Gray, at.X - 2, at.Y - 2, 4, 4);
        _g.DrawString(text, _font, Brushes.Black, textAt.X + 2, textAt.Y - 8);
    }
}
