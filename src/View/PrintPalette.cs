/*
 * Recolours a draw list in place for white paper. Apply sets a white background and the Print
 * flag, then walks each layer, reading every line, marker, text and rectangle entry. It passes
 * each colour through Ink, or through Paper for rectangle fills, and stores the entry back at its
 * index. Because the change is in place, running Apply twice on one list would re-invert near-gray
 * inks and add dim alpha again.
 */
namespace SOLLAVIK.Frame3D.View;

/// <summary>
/// Print mode: recolours a draw list for white paper before it is rendered — a white
/// background, a denser dim sheet, inks darkened or inverted by <see cref="Ink"/> and
/// gray box fills mapped to light grays by <see cref="Paper"/>.
/// </summary>
public static class PrintPalette
{
    /// <summary>On by default.</summary>
    public static bool Enabled = true;

    public static readonly Color BoxFill = Color.FromArgb(230, 255, 255, 255); // deformed-overlay context box (#ffffffe6)
    public static readonly Color BoxBorder = Color.FromArgb(175, 180, 190);    // (#afb4be)

    /// <summary>
    /// Apply does not read Enabled itself.
    /// </summary>
    public static void Apply(DrawList list)
    {
        list.Background = Color.White;
        list.Print = true;
        foreach (DrawLayer d in list.Layers)
        {
            // the translucent dim sheet turns white and denser: +20 alpha, capped at 255
            if (d.Dim.A > 0)
                d.Dim = Color.FromArgb(Math.Min(255, d.Dim.A + 20), 255, 255, 255);
            Lines(d.Lines);
            Lines(d.TopLines);
            for (int i = 0; i < d.Markers.Count; i++)
            {
                Marker3 m = d.Markers[i];
                m.Color = Ink(m.Color);
                d.Markers[i] = m;
            }
            for (int i = 0; i < d.Texts.Count; i++)
            {
                Text3 t = d.Texts[i];
                t.Color = Ink(t.Color);
                d.Texts[i] = t;
            }
            for (int i = 0; i < d.ScreenTexts.Count; i++)
            {
                ScreenText t = d.ScreenTexts[i];
                t.Color = Ink(t.Color);
                d.ScreenTexts[i] = t;
            }
            for (int i = 0; i < d.ScreenLines.Count; i++)
            {
                ScreenLine l = d.ScreenLines[i];
                l.Color = Ink(l.Color);
                d.ScreenLines[i] = l;
            }
            for (int i = 0; i < d.ScreenRects.Count; i++)
            {
                ScreenRect r = d.ScreenRects[i];
                r.Fill = Paper(r.Fill);
                r.Border = Ink(r.Border);
                d.ScreenRects[i] = r;
            }
        }
    }

    private static void Lines(List<Line3> lines)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            Line3 l = lines[i];
            l.Color = Ink(l.Color);
            lines[i] = l;
        }
    }

    /// <summary>The print correspondence of one ink: a near-gray ink takes white minus its
    /// luminance, clamped to 25…215; a chromatic ink whose luminance exceeds 0.6 is scaled
    /// down to that luminance; darker chromatic inks stay.</summary>
    public static Color Ink(Color c)
    {
        // Fully transparent colours pass unchanged; alpha is always kept.
        if (c.A == 0)
            return c;
        int mx = Math.Max(c.R, Math.Max(c.G, c.B)), mn = Math.Min(c.R, Math.Min(c.G, c.B));
        // Channels within 40 of each other count as near-gray; black becomes 215 and white 25, so
        // dark strokes print light and light ones dark.
        if (mx - mn < 40)
        {
            double luma = (.299 * c.R + .587 * c.G + .114 * c.B);
            int v = (int)Math.Round(Math.Max(25, Math.Min(215, 255 - luma)));
            return Color.FromArgb(c.A, v, v, v);
        }
        double d = (.299 * c.R + .587 * c.G + .114 * c.B) / 255;
        const double PinThreshold = .6;
        if (d <= PinThreshold)
            return c;
        // E.g. yellow (255, 255, 0) has luminance about .886, so k ≈ .677 gives (172, 172, 0);
        // pure red, at .299, is kept.
        double k = PinThreshold / d;
        return Color.FromArgb(c.A, (int)(c.R * k), (int)(c.G * k), (int)(c.B * k));
    }

    /// <summary>Near-gray fills take white minus their luminance, clamped to 200…250;
    /// chromatic ones stay.</summary>
    private static Color Paper(Color c)
    {
        if (c.A == 0)
            return c;
        int mx = Math.Max(c.R, Math.Max(c.G, c.B)), mn = Math.Min(c.R, Math.Min(c.G, c.B));
        if (mx - mn >= 40)
            return c;
        double luma = .299 * c.R + .587 * c.G + .114 * c.B;
        // Only very dark grays land inside the range: any fill with luminance above 55 maps to
        // 200, and black maps to 250.
        int v = (int)Math.Round(Math.Max(200, Math.Min(250, 255 - luma)));
        return Color.FromArgb(c.A, v, v, v);
    }
}
