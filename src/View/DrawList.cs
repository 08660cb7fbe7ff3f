/*
 * Records a frame as plain lists of primitives instead of drawing it straight away. Each DrawLayer
 * keeps separate lists for world-space triangles, lines, top lines, markers and texts, and for
 * screen-space rectangles, lines and texts. DrawList owns the ordered layers, keeps a reference to
 * the current one, and carries the background colour and the print flag.
 */
using System.Collections.Generic;
using System.Drawing;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.View;

/// <summary>One layer of a <see cref="DrawList"/> (see <see cref="DrawList"/>).</summary>
public sealed class DrawLayer
{
    /// <summary>A colour hook for the layer; Empty = none.</summary>
    public Color Dim = Color.Empty;

    /// <summary>
    /// Both this method and TopLine only add a record to a list. Nothing is drawn until another
    /// part of the program reads the lists.
    /// </summary>
    public void Line(Point3D a, Point3D b, Color c, float width = 1f, bool dashed = false)
        => Lines.Add(new Line3 { A = a, B = b, Color = c, Width = width, Dashed = dashed });

    /// <summary>A line kept in the layer's top-line list, apart from the ordinary lines.</summary>
    public void TopLine(Point3D a, Point3D b, Color c, float width = 1f, bool dashed = false)
        => TopLines.Add(new Line3 { A = a, B = b, Color = c, Width = width, Dashed = dashed });

    /// <summary>
    /// Adds one segment for each consecutive pair of points, so an open path has Count − 1 segments
    /// and fewer than two points add nothing. top sends them to TopLines instead of Lines.
    /// </summary>
    public void Polyline(System.Collections.Generic.IReadOnlyList<Point3D> pts, Color c,
                         float width = 1f, bool dashed = false, bool top = false)
    {
        for (int i = 0; i + 1 < pts.Count; i++)
            if (top) TopLine(pts[i], pts[i + 1], c, width, dashed); else Line(pts[i], pts[i + 1], c, width, dashed);
    }

    public void Triangle(Point3D a, Point3D b, Point3D c, Color col) =>
        Triangles.Add(new Tri3 { A = a, B = b, C = c, Color = col });

    /// <summary>A filled quad (two triangles).</summary>
    public void Quad(Point3D a, Point3D b, Point3D c, Point3D d, Color col)
    {
        // The two triangles share the a–c diagonal. The corners must be passed in order around the
        // quad, or the triangles cross.
        Triangle(a, b, c, col);
        Triangle(a, c, d, col);
    }

    public void Marker(Point3D at, MarkerShape shape, float sizePx, Color c, float width = 1.5f)
        => Markers.Add(new Marker3 { At = at, Shape = shape, SizePx = sizePx, Color = c, Width = width });

    public void Text(Point3D at, string text, Color c, float dx = 6f, float dy = -16f, bool bold = false,
                     TextAlign align = TextAlign.Left, bool boxed = false)
    {
        // Empty or null text is dropped here, so callers can pass optional labels without checking
        // them first.
        if (string.IsNullOrEmpty(text)) return;
        Texts.Add(new Text3 { At = at, Dx = dx, Dy = dy, Text = text, Color = c, Bold = bold, Align = align, Boxed = boxed });
    }

    public void SLine(float x1, float y1, float x2, float y2, Color c, float width = 1f, bool dashed = false)
        => ScreenLines.Add(new ScreenLine { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Color = c, Width = width, Dashed = dashed });

    public void SRect(float x, float y, float w, float h, Color fill, Color border)
        => ScreenRects.Add(new ScreenRect { X = x, Y = y, W = w, H = h, Fill = fill, Border = border });

    public void SText(float x, float y, string text, Color c, bool bold = false,
                      TextAlign align = TextAlign.Left, bool boxed = false, bool large = false,
                      bool medium = false)
    {
        // Screen text uses pixel coordinates, with no projection. Empty text is dropped, as in
        // Text.
        if (string.IsNullOrEmpty(text)) return;
        ScreenTexts.Add(new ScreenText { X = x, Y = y, Text = text, Color = c, Bold = bold, Align = align,
                                         Boxed = boxed, Large = large, Medium = medium });
    }

    /// <summary>
    /// The lists are readonly references, but their contents are open: callers add through the
    /// methods above and read them directly.
    /// </summary>
    public readonly List<Tri3> Triangles = new();
    public readonly List<Line3> Lines = new();
    public readonly List<Line3> TopLines = new();
    public readonly List<Marker3> Markers = new();
    public readonly List<Text3> Texts = new();
    public readonly List<ScreenRect> ScreenRects = new();
    public readonly List<ScreenLine> ScreenLines = new();
    public readonly List<ScreenText> ScreenTexts = new();
}

/// <summary>Backend-neutral scene: layers of world-space geometry and screen-space UI.</summary>
public sealed class DrawList
{
    public System.Drawing.Color Background = System.Drawing.Color.FromArgb(30, 32, 38);

    /// <summary>Set while a print/plot pass is running.</summary>
    public bool Print;

    public readonly List<DrawLayer> Layers = new();
    public DrawLayer Current { get; private set; }

    /// <summary>
    /// Creating the first layer in the constructor means Current is never null.
    /// </summary>
    public DrawList() => NewLayer();

    /// <summary>Starts a new layer and makes it the current one.</summary>
    public DrawLayer NewLayer()
    {
        // Earlier layers stay in Layers, but later drawing through Current goes only to the new
        // layer.
        Current = new DrawLayer();
        Layers.Add(Current);
        return Current;
    }
}
