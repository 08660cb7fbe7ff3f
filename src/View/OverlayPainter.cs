/*
 * Paints the 2-D parts of a DrawLayer with GDI+: markers, projected model texts, screen-space
 * boxes, lines and texts, and optionally the layer's TopLines. Every colour passes through Fade,
 * which multiplies its alpha by a layer opacity. FadeOf computes that opacity from the Dim of
 * later layers when all overlays are drawn after the 3-D geometry. Projected points are dropped
 * when not visible or outside OnScreenRange, before any GDI+ call sees them. The TextScale setter
 * swaps the shared model-text fonts, and LightBoxes selects the callout box colours for the
 * drawing thread.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.View;

/// <summary>
/// Draws the 2-D layers of a <see cref="DrawList"/> with GDI+ on top of a GL frame.
/// The same layers drive the GDI backend too; only the rasterizer differs.
/// </summary>
public static class OverlayPainter
{
    /// <summary>
    /// Draws in a fixed order, so texts end up above boxes, boxes above markers and markers above
    /// top lines. Pass topLines false when the caller has already drawn the layer's TopLines
    /// itself.
    /// </summary>
    public static void Draw(Graphics g, DrawLayer layer, Camera3D cam, double fade, bool topLines)
    {
        g.SmoothingMode = SmoothingMode.AntiAlias;

        if (topLines)
            foreach (Line3 s in layer.TopLines)
                DrawLine(g, cam, s, fade);

        foreach (Marker3 m in layer.Markers)
            DrawMarker(g, cam, m, fade);

        foreach (ScreenRect r in layer.ScreenRects)
        {
            ScreenRect box = r;
            // A zero alpha skips the fill or the border, so a box can be outline-only or
            // fill-only.
            if (box.Fill.A > 0)
                using (var b = new SolidBrush(Fade(box.Fill, fade)))
                    g.FillRectangle(b, box.X, box.Y, box.W, box.H);
            if (box.Border.A > 0)
                using (var p = new Pen(Fade(box.Border, fade)))
                    g.DrawRectangle(p, box.X, box.Y, box.W, box.H);
        }

        foreach (ScreenLine l in layer.ScreenLines)
        {
            using var pen = new Pen(Fade(l.Color, fade), l.Width);
            if (l.Dashed) pen.DashStyle = DashStyle.Dash;
            g.DrawLine(pen, l.X1, l.Y1, l.X2, l.Y2);
        }

        foreach (Text3 t in layer.Texts)
        {
            // Model texts follow their projected anchor, and their pixel offsets Dx, Dy grow with
            // TextScale; e.g. Dy -18 at scale 2 lands 36 px above the anchor.
            ScreenPoint p = cam.Project(t.At);
            if (!p.Visible) continue;
            float s = (float)_textScale;
            DrawString(g, t.Text, (float)p.X + t.Dx * s, (float)p.Y + t.Dy * s, Fade(t.Color, fade),
                       t.Bold ? _modelBold : _modelNormal, t.Align, t.Boxed, fade);
        }

        // Screen texts use fixed fonts that ignore TextScale; if several flags are set, Large wins
        // over Medium and Medium over Bold.
        foreach (ScreenText t in layer.ScreenTexts)
            DrawString(g, t.Text, t.X, t.Y, Fade(t.Color, fade),
                t.Large ? Large : t.Medium ? Medium : t.Bold ? Bold : Normal, t.Align, t.Boxed, fade);
    }

    /// <summary>Font-size multiplier for all 3-D dimension texts (0.5–3.0).</summary>
    public static double TextScale
    {
        get => _textScale;
        set
        {
            // Clamps first, so 4.0 becomes 3.0 (a 25.5 pt font) and 0.2 becomes 0.5; an unchanged
            // value returns before any font is touched.
            double clamped = Math.Max(0.5, Math.Min(3.0, value));
            if (Math.Abs(clamped - _textScale) < 1e-9) return;
            _textScale = clamped;
            // Only fonts this setter created are disposed; the shared Normal and Bold fonts are
            // reused whenever the scale returns to 1.0.
            if (!ReferenceEquals(_modelNormal, Normal)) _modelNormal.Dispose();
            if (!ReferenceEquals(_modelBold, Bold)) _modelBold.Dispose();
            _modelNormal = Math.Abs(clamped - 1.0) < 1e-9 ? Normal : new Font("Segoe UI", (float)(8.5 * clamped));
            _modelBold = Math.Abs(clamped - 1.0) < 1e-9 ? Bold : new Font("Segoe UI", (float)(8.5 * clamped), FontStyle.Bold);
        }
    }

    private static readonly Font Normal = new("Segoe UI", 8.5f);
    private static readonly Font Bold = new("Segoe UI", 8.5f, FontStyle.Bold);
    private static readonly Font Large = new("Segoe UI", 11f, FontStyle.Bold);
    private static readonly Font Medium = new("Segoe UI", 10f, FontStyle.Bold);

    private static double _textScale = 1.0;
    private static Font _modelNormal = Normal;
    private static Font _modelBold = Bold;

    /// <summary>
    /// Per-thread, so a draw on one thread cannot switch the box colours of a draw on another;
    /// GdiBackend sets it around each Draw.
    /// </summary>
    [ThreadStatic]
    internal static bool LightBoxes;

    internal static Color Fade(Color c, double fade)
    {
        // Scales alpha only and keeps RGB; e.g. alpha 200 at fade 0.5 becomes 100, and a negative
        // fade gives full transparency.
        if (fade >= 1.0) return c;
        return Color.FromArgb((int)Math.Round(c.A * Math.Max(0.0, fade)), c);
    }

    internal static void DrawLine(Graphics g, Camera3D cam, Line3 l, double fade)
    {
        Point3D a = l.A, b = l.B;
        // ClipSegment shortens the segment in place and returns false when nothing of it remains
        // to draw.
        if (!cam.ClipSegment(ref a, ref b)) return;
        ScreenPoint pa = cam.Project(a);
        ScreenPoint pb = cam.Project(b);
        if (!OnScreenRange(pa) || !OnScreenRange(pb)) return; // never hand GDI a bad coordinate

        using var pen = new Pen(Fade(l.Color, fade), l.Width);
        if (l.Dashed) pen.DashStyle = DashStyle.Dash;
        g.DrawLine(pen, (float)pa.X, (float)pa.Y, (float)pb.X, (float)pb.Y);
    }

    /// <summary>True when the point is a number and lies within a range the rasterizers can handle.</summary>
    internal static bool OnScreenRange(ScreenPoint p)
        => Math.Abs(p.X) < 1.0e7 && Math.Abs(p.Y) < 1.0e7
            && !double.IsNaN(p.X) && !double.IsNaN(p.Y);

    private static void DrawMarker(Graphics g, Camera3D cam, Marker3 m, double fade)
    {
        ScreenPoint p = cam.Project(m.At);
        if (!p.Visible || !OnScreenRange(p)) return;
        // h is the half size, so SizePx is the full marker width and height, centred on the point.
        float x = (float)p.X, y = (float)p.Y, h = m.SizePx / 2f;
        Color c = Fade(m.Color, fade);

        using var pen = new Pen(c, m.Width);
        using var fill = new SolidBrush(c);
        switch (m.Shape)
        {
            case MarkerShape.Square:
                g.DrawRectangle(pen, x - h, y - h, h * 2, h * 2);
                break;
            case MarkerShape.FilledSquare:
                g.FillRectangle(fill, x - h, y - h, h * 2, h * 2);
                break;
            case MarkerShape.Circle:
            // Circle and Ring draw the same outlined ellipse here.
            case MarkerShape.Ring:
                g.DrawEllipse(pen, x - h, y - h, h * 2, h * 2);
                break;
            case MarkerShape.FilledCircle:
                g.FillEllipse(fill, x - h, y - h, h * 2, h * 2);
                break;
            case MarkerShape.Triangle:
                g.DrawPolygon(pen, new[] { new PointF(x, y - h), new PointF(x + h, y + h * 0.75f), new PointF(x - h, y + h * 0.75f) });
                break;
            case MarkerShape.Diamond:
                g.DrawPolygon(pen, new[] { new PointF(x, y - h), new PointF(x + h, y), new PointF(x, y + h), new PointF(x - h, y) });
                break;
            case MarkerShape.Hourglass:
                // two opposing triangles
                g.DrawPolygon(pen, new[] { new PointF(x - h, y - h), new PointF(x + h, y - h), new PointF(x - h, y + h), new PointF(x + h, y + h) });
                break;
            default: // a '+' mark
                g.DrawLine(pen, x - h, y, x + h, y);
                g.DrawLine(pen, x, y - h, x, y + h);
                break;
        }
    }

    private static void DrawString(Graphics g, string text, float x, float y, Color c, Font f, TextAlign align, bool boxed, double fade)
    {
        // Guard against extreme coordinates which GDI+ handles poorly.
        if (Math.Abs(x) > 1.0e6 || Math.Abs(y) > 1.0e6) return;

        // The measured size drives both the alignment shift and the box; e.g. a 40 px wide centred
        // text starts 20 px left of x.
        SizeF size = g.MeasureString(text, f);
        if (align == TextAlign.Center) x -= size.Width / 2f;
        else if (align == TextAlign.Right) x -= size.Width;

        if (boxed)
        {
            // The box is padded 2 px left and right and 1 px top and bottom. Its colours are faded
            // here, while the text colour arrives already faded from the caller.
            Color fill = LightBoxes ? PrintPalette.BoxFill : Color.FromArgb(225, 34, 36, 42);
            Color border = LightBoxes ? PrintPalette.BoxBorder : Color.FromArgb(90, 95, 105);
            using var box = new SolidBrush(Fade(fill, fade));
            using var outline = new Pen(Fade(border, fade));
            g.FillRectangle(box, x - 2, y - 1, size.Width + 4, size.Height + 2);
            g.DrawRectangle(outline, x - 2, y - 1, size.Width + 4, size.Height + 2);
        }

        using var brush = new SolidBrush(c);
        g.DrawString(text, f, brush, x, y);
    }

    /// <summary>
    /// Opacity left to the overlay of a layer after the dimming of every later layer.
    /// </summary>
    public static double FadeOf(DrawList list, int index)
    {
        // Multiplies the remaining opacity left by every later dimming layer; e.g. later Dim
        // alphas 128 and 64 give (127/255)·(191/255) ≈ 0.37. Layers without a dim leave it
        // unchanged, and the last layer always gets 1.0.
        double fade = 1.0;
        for (int i = index + 1; i < list.Layers.Count; i++)
            if (list.Layers[i].Dim.A > 0)
                fade *= 1.0 - list.Layers[i].Dim.A / 255.0;
        return fade;
    }
}
