/*
 * Shows a section as a scaled drawing in a panel. Set stores the section and unit and asks for a
 * repaint. OnPaint then takes one of five paths: a plain polygon for cold-formed outlines, a text
 * note for general sections, the properties' error message, or a drawing through DrawShape with
 * overall dimensions only for built-up sections or full dimensions for other shapes. DrawShape
 * fits the section into a box and returns a ShapeMap, which OnPaint reuses to place the centroid
 * axes and the thickness leaders so they line up with the drawn shape. Every dimension string goes
 * through D, which divides by the unit factor.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// The cross-section drawing, dimensioned like a technical drawing: <c>x</c> horizontal,
/// <c>y</c> vertical; the red cross marks the centroid.
/// </summary>
[ToolboxItem(true)]
public class SectionPreview : Panel
{
    /// <summary>
    /// The section to display; while it is null, OnPaint draws only the background.
    /// </summary>
    private Section? _s;

    /// <summary>Fills and outlines <paramref name="s"/> inside <paramref name="box"/> and returns the drawn bounds in pixels.</summary>
    public static RectangleF DrawShape(Graphics g, Section s, RectangleF box, Brush fill, Pen outline, out ShapeMap map)
    {
        // Round and tube sections fit by their diameter in both directions, and other shapes by B
        // and H.
        var shape = s.Outline();
        bool round = s.Shape == SectionShape.Circle || s.Shape == SectionShape.HollowCircle;
        double w = round ? RoundSection.Of(s).D : Section.BOf(s);
        double h = round ? RoundSection.Of(s).D : Section.HOf(s);
        // For built-up sections the overall width and height come from the computed properties and
        // replace the single-shape values.
        if (s.IsBuiltUp)
        {
            var p = s.Properties;
            w = p.Width;
            h = p.Height;
        }

        // Takes the smaller ratio so the whole shape fits; the 1e-12 floor avoids dividing by
        // zero. Example: a 200x100 px box with w = 0.2 and h = 0.4 gives ratios 1000 and 250, so
        // scale = 250 and the drawing is 50x100 px.
        double scale = Math.Min(box.Width / Math.Max(w, 1e-12), box.Height / Math.Max(h, 1e-12));
        // Centres the drawing; oy is the bottom baseline because section y points up. In the
        // example, ox = box.X + 75 and oy = box.Bottom.
        float ox = box.X + (float)((box.Width - w * scale) / 2);
        float oy = box.Bottom - (float)((box.Height - h * scale) / 2);
        map = new ShapeMap(ox, oy, scale);
        var toS = map;

        // With the alternate fill mode, an outline nested inside another, such as a tube's inner
        // circle, stays unfilled as a hole.
        using var path = new GraphicsPath(FillMode.Alternate);
        foreach (var polygon in shape.Polygons)
        {
            var pts = new PointF[polygon.Length];
            for (int i = 0; i < polygon.Length; i++)
            {
                pts[i] = toS.ToScreen(polygon[i]);
            }

            path.AddPolygon(pts);
        }

        foreach (var (center, radius, _) in shape.Circles)
        {
            var c = toS.ToScreen(center);
            float r = (float)(radius * scale);
            // A zero or negative radius adds no ellipse.
            if (r > 0) { path.AddEllipse(c.X - r, c.Y - r, 2 * r, 2 * r); }
        }

        g.FillPath(fill, path);
        g.DrawPath(outline, path);
        // The pixel bounds of the section's 0..w by 0..h extent; the top edge is oy − h·scale.
        return new RectangleF(ox, oy - (float)(h * scale), (float)(w * scale), (float)(h * scale));
    }

    /// <summary>
    /// The unit divisor and label for all displayed lengths; the defaults of 1 and "m" show stored
    /// values unchanged.
    /// </summary>
    private double _f = 1;
    private string _unit = "m";

    public SectionPreview()
    {
        // Double buffering prevents flicker, and ResizeRedraw repaints on every resize because the
        // whole layout depends on the panel size.
        DoubleBuffered = true;
        BackColor = Color.White;
        BorderStyle = BorderStyle.FixedSingle;
        ResizeRedraw = true;
    }

    /// <summary>Displays <paramref name="s"/> with its dimensions divided by <paramref name="unitFactor"/> and labelled in <paramref name="unit"/>.</summary>
    public void Set(Section? s, double unitFactor, string unit)
    {
        _s = s;
        _f = unitFactor;
        _unit = unit;
        // Only invalidates; the drawing happens in the next OnPaint.
        Invalidate();
    }

    /// <summary>
    /// The principal radii for the caption of the star-arranged sections.
    /// </summary>
    private string StarRadii(Section s)
    {
        // These radii go only into the caption of the star-back arrangement.
        s.PrincipalRadii(out double r1, out double r2);
        return "; principal axes at about 45°: r1 = " + D(r1) + ", r2 = " + D(r2);
    }

    /// <summary>
    /// Divides by the unit factor and formats to five significant digits in the current culture.
    /// Example: v = 0.25, _f = 0.001 and unit "mm" give "250 mm".
    /// </summary>
    private string D(double v)
        => (v / _f).ToString("G5", System.Globalization.CultureInfo.CurrentCulture) + " " + _unit;

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        var s = _s;
        if (s == null) { return; }
        using var font = new Font("Segoe UI", 9f);

        // cold-formed profiles (angles, channels, pipes ...)
        if (ColdFormedSection.OutlineOf(s, out double ow, out double oh, out _, out _)
            is { } pts)
        {
            // Cold-formed profiles use their own fit, with 30 px margins and extra room at the
            // bottom for the caption. Max(10, …) keeps the box positive on a tiny panel. No
            // ShapeMap is made, so no axes or dimensions follow.
            var rect = new RectangleF(30, 30, Math.Max(10, Width - 60), Math.Max(10, Height - 80));
            double f = Math.Min(rect.Width / ow, rect.Height / oh);
            float ox = rect.X + (float)((rect.Width - ow * f) / 2);
            float oyy = rect.Bottom - (float)((rect.Height - oh * f) / 2);
            var pf = new PointF[pts.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                // Same mapping as ShapeMap: x grows right from ox, and y is subtracted from the
                // baseline oyy.
                pf[i] = new PointF(ox + (float)(pts[i].X * f), oyy - (float)(pts[i].Y * f));
            }

            using (var b = new SolidBrush(Color.FromArgb(200, 210, 225))) { g.FillPolygon(b, pf); }
            using (var outline = new Pen(Color.FromArgb(40, 60, 90), 1.5f)) { g.DrawPolygon(outline, pf); }
            g.DrawString(s.Name + "  (cold-formed; A, Ix, Iy from the table)", font, Brushes.DimGray,
                10, Height - 30);
            // Returns so that the general drawing below never runs for cold-formed sections.
            return;
        }

        // Only a non-built-up general section lacks geometry; built-up general sections go on to
        // be drawn.
        if (s.Shape == SectionShape.General && !s.IsBuiltUp)
        {
            g.DrawString("General section: A, Ix and Iy are entered directly.\nNo drawing is available.", font,
                Brushes.DimGray, 20, 20);
            return;
        }

        // When the properties carry an error, the message replaces the drawing, because the
        // centroid and dimensions below depend on those properties.
        if (s.Properties.Error != null)
        {
            g.DrawString(s.Properties.Error, font, Brushes.Firebrick, 20, 20);
            return;
        }

        // The margins leave 110 px on the left for vertical dimensions and about 120 px on the
        // right for the column of notes at bg.Right + 50.
        var box = new RectangleF(110, 40, ClientSize.Width - 230, ClientSize.Height - 110);
        using var fill = new SolidBrush(Color.FromArgb(150, 185, 230));
        using var outline2 = new Pen(Color.FromArgb(30, 70, 140), 1.6f);
        // bg (pixel bounds) and map feed every axis, dimension and leader below.
        var bg = DrawShape(g, s, box, fill, outline2, out var map);
        var p = s.Properties;
        var toS = map;

        // the centroidal axes (red, dash-dot)
        var c = toS.ToScreen(new PointD(p.Cx, p.Cy));
        // The centroid axes run 30 px beyond the shape horizontally and 25 px vertically.
        using (var axis = new Pen(Color.FromArgb(200, 60, 60), 1f) { DashStyle = DashStyle.DashDot })
        {
            g.DrawLine(axis, bg.Left - 30, c.Y, bg.Right + 30, c.Y);
            g.DrawLine(axis, c.X, bg.Top - 25, c.X, bg.Bottom + 25);
        }

        g.DrawString("x", font, Brushes.Firebrick, bg.Right + 32, c.Y - 9);
        g.DrawString("y", font, Brushes.Firebrick, c.X + 3, bg.Top - 30);
        g.FillEllipse(Brushes.Firebrick, c.X - 3, c.Y - 3, 6, 6);

        using var dim = new Pen(Color.DimGray, 1f) { StartCap = LineCap.ArrowAnchor, EndCap = LineCap.ArrowAnchor };
        using var ext = new Pen(Color.Silver);
        var dd = new DimensionPainter(g, font, dim, ext, ClientSize.Width);
        // The shared x for the right-hand dimension and notes; Note pulls its text back inside the
        // panel if this is too far right.
        float right = bg.Right + 50;

        // Built-up sections get only the overall dimensions and an arrangement caption, and they
        // return before the per-shape switch.
        if (s.IsBuiltUp)
        {
            var pr = s.Properties;
            dd.Horizontal(bg.Left, bg.Right, bg.Bottom + 22, "overall " + D(pr.Width));
            dd.Vertical(bg.Top, bg.Bottom, right, D(pr.Height));
            // Principal radii are added only for the star-back arrangement.
            string txt = Section.ArrangementText(s.Arrangement) + ", gusset " + D(s.Gap)
                + (s.Arrangement == SectionArrangement.Star ? StarRadii(s) : "");
            g.DrawString(txt, font, Brushes.DimGray, 10, ClientSize.Height - 24);
            return;
        }

        // the overall dimensions and thicknesses by shape
        switch (s.Shape)
        {
            // Shapes not listed here get a drawing and axes but no dimensions.
            case SectionShape.Circle:
                dd.Horizontal(bg.Left, bg.Right, bg.Bottom + 22, "D = " + D(RoundSection.Of(s).D));
                break;
            case SectionShape.HollowCircle:
                dd.Horizontal(bg.Left, bg.Right, bg.Bottom + 22, "D = " + D(RoundSection.Of(s).D));
                // The leader point is the middle of the right wall at half height, (D − t/2, D/2).
                // With D = 0.2 and t = 0.01 it is (0.195, 0.1).
                dd.Note(toS.ToScreen(new PointD(RoundSection.Of(s).D - Section.TOf(s) / 2, RoundSection.Of(s).D / 2)),
                    new PointF(right, bg.Top + bg.Height * 0.25f), "t = " + D(Section.TOf(s)));
                break;
            case SectionShape.Rectangle:
                dd.Horizontal(bg.Left, bg.Right, bg.Bottom + 22, "b = " + D(Section.BOf(s)));
                dd.Vertical(bg.Top, bg.Bottom, bg.Left - 22, "h = " + D(Section.HOf(s)));
                break;
            case SectionShape.HollowRect:
                dd.Horizontal(bg.Left, bg.Right, bg.Bottom + 22, "b = " + D(Section.BOf(s)));
                dd.Vertical(bg.Top, bg.Bottom, bg.Left - 22, "h = " + D(Section.HOf(s)));
                // The leader point is the middle of the right wall, at 70 % of the height.
                dd.Note(toS.ToScreen(new PointD(Section.BOf(s) - Section.TOf(s) / 2, Section.HOf(s) * 0.7)),
                    new PointF(right, bg.Top + bg.Height * 0.2f), "t = " + D(Section.TOf(s)));
                break;
            case SectionShape.WideFlange:
            case SectionShape.Channel:
            case SectionShape.Tee:
            {
                bool wide = s.Shape == SectionShape.WideFlange;
                bool tee = s.Shape == SectionShape.Tee;
                dd.Horizontal(bg.Left, bg.Right, bg.Bottom + 22, "bf = " + D(Section.BOf(s)));
                dd.Vertical(bg.Top, bg.Bottom, bg.Left - 22, "h = " + D(Section.HOf(s)));
                // The tf leader points at 92 % of the flange width, halfway through the top
                // flange's thickness.
                dd.Note(toS.ToScreen(new PointD(Section.BOf(s) * 0.92, Section.HOf(s) - FlangedSection.Of(s).Tf / 2)),
                    new PointF(right, bg.Top + 6), "tf = " + D(FlangedSection.Of(s).Tf));
                // The web leader's x is wx + Tw/2, which is Tw for Wide and B/2 + Tw/2 for Channel
                // and Tee. Its height is 35 % of h − tf for Tee and 40 % of h otherwise.
                double wx = wide ? FlangedSection.Of(s).Tw / 2 : Section.BOf(s) / 2;
                double wy = tee ? (Section.HOf(s) - FlangedSection.Of(s).Tf) * 0.35 : Section.HOf(s) * 0.4;
                dd.Note(toS.ToScreen(new PointD(wx + FlangedSection.Of(s).Tw / 2, wy)),
                    new PointF(right, bg.Top + bg.Height * 0.62f), "tw = " + D(FlangedSection.Of(s).Tw));
                break;
            }

            case SectionShape.Angle:
                dd.Horizontal(bg.Left, bg.Right, bg.Bottom + 22, "b = " + D(Section.BOf(s)));
                dd.Vertical(bg.Top, bg.Bottom, bg.Left - 22, "h = " + D(Section.HOf(s)));
                // The leader points halfway through the vertical leg's thickness, at 85 % of the
                // height.
                dd.Note(toS.ToScreen(new PointD(Section.TOf(s) / 2, Section.HOf(s) * 0.85)),
                    new PointF(right, bg.Top + 10), "t = " + D(Section.TOf(s)));
                break;
        }
    }
}
