/*
 * Implements IDrawBackend with GDI+ on a caller-owned Graphics, painting the layers in order. For
 * each layer it draws the Dim veil over everything painted so far, then the triangles and lines
 * sorted back to front, then the 2-D overlay. A later layer's veil covers earlier overlays
 * directly, so overlays are drawn at full opacity rather than through FadeOf.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SOLLAVIK.Frame3D.View;

/// <summary>
/// The drawing contract, so the rasterizer can be swapped (GDI+ or OpenGL)
/// without touching the model or camera logic.
/// </summary>
public interface IDrawBackend
{
    void Draw(DrawList list, Camera3D cam);
}

/// <summary>
/// GDI+ rasterizer: per-layer painter's sort of triangles and lines, solid filled triangles.
/// </summary>
public sealed class GdiBackend : IDrawBackend
{
    private readonly Graphics _g;
    private readonly Size _size;

    /// <summary>
    /// The Graphics is used but not disposed here; the size only bounds the dim rectangle.
    /// </summary>
    public GdiBackend(Graphics g, Size size)
    {
        _g = g;
        _size = size;
    }

    public void Draw(DrawList list, Camera3D cam)
    {
        Graphics g = _g;
        // Print output uses light text boxes.
        bool prevBoxes = OverlayPainter.LightBoxes;
        // Restored in finally, so an exception or a nested draw leaves the previous box setting in
        // place.
        OverlayPainter.LightBoxes = list.Print;
        try { DrawLayers(list, cam, g); }
        finally { OverlayPainter.LightBoxes = prevBoxes; }
    }

    private void DrawLayers(DrawList list, Camera3D cam, Graphics g)
    {
        g.Clear(list.Background);

        for (int li = 0; li < list.Layers.Count; li++)
        {
            DrawLayer layer = list.Layers[li];
            if (layer.Dim.A > 0)
                using (var dim = new SolidBrush(layer.Dim))
                    g.FillRectangle(dim, 0, 0, _size.Width, _size.Height);

            var items = new List<Item>(layer.Triangles.Count + layer.Lines.Count);
            for (int i = 0; i < layer.Triangles.Count; i++)
            {
                Tri3 t = layer.Triangles[i];
                // Sorting uses the mean vertex depth. The tiny bias makes a triangle sort slightly
                // farther than a line of equal depth, so the line is painted over it.
                double d = (cam.Project(t.A).Depth + cam.Project(t.B).Depth + cam.Project(t.C).Depth) / 3.0;
                items.Add(new Item { Depth = d + 1e-6, Index = i, IsLine = false });
            }
            for (int i = 0; i < layer.Lines.Count; i++)
            {
                Line3 l = layer.Lines[i];
                items.Add(new Item { Depth = (cam.Project(l.A).Depth + cam.Project(l.B).Depth) / 2.0, Index = i, IsLine = true });
            }
            // Descending depth puts the farthest items first, as in a painter's algorithm, because
            // a larger Depth is farther away.
            items.Sort((p, q) => q.Depth.CompareTo(p.Depth));

            g.SmoothingMode = SmoothingMode.AntiAlias;
            var v = new PointF[3];

            foreach (Item it in items)
            {
                if (it.IsLine)
                {
                    OverlayPainter.DrawLine(g, cam, layer.Lines[it.Index], 1.0);
                    continue;
                }

                Tri3 t = layer.Triangles[it.Index];
                ScreenPoint a = cam.Project(t.A), b = cam.Project(t.B), c = cam.Project(t.C);
                // A triangle with any hidden vertex is dropped whole, while lines go through
                // DrawLine, which clips them instead.
                if (!a.Visible || !b.Visible || !c.Visible) continue;
                // Never hand the rasterizer a vertex far off (or behind) screen.
                if (!OverlayPainter.OnScreenRange(a) || !OverlayPainter.OnScreenRange(b) || !OverlayPainter.OnScreenRange(c)) continue;

                v[0] = a.ToPointF(); v[1] = b.ToPointF(); v[2] = c.ToPointF();

                // Aliased fill: identical triangles tile with no hairline seam (a translucent + AA edge can't).
                g.SmoothingMode = SmoothingMode.None;
                using (var fill = new SolidBrush(t.Color))
                    g.FillPolygon(fill, v);
                g.SmoothingMode = SmoothingMode.AntiAlias;
            }

            // The overlay follows this layer's geometry and precedes the next layer's dim, so
            // TopLines here sit above this layer's faces only.
            OverlayPainter.Draw(g, layer, cam, 1.0, topLines: true);
        }
    }

    private struct Item
    {
        public double Depth;
        public int Index;
        public bool IsLine;
    }
}
