/*
 * Paints one beam-end connection from the current BeamConnection, beam shape and optional column
 * shape, with the beam running to the right of the column face. Show and Highlight only store
 * their values and invalidate, so all drawing happens in OnPaint. OnPaint picks two side-by-side
 * views by connection type, then asks ConnectionDesigner.Geometry for a rejection reason and lays
 * a banner over both views. Each view computes its own scale so its model extents fit its
 * rectangle, and maps model coordinates through local X and Y functions that turn y upward. A
 * single highlighted field name, matched by Hl, turns the matching parts and dimensions orange
 * through the Hot colour.
 */
namespace SOLLAVIK.Frame3D.UI;

using System;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;

/// <summary>The connection, drawn at the end of a beam: for a shear connection an elevation and a plan, for a
/// moment connection a side view and the plate seen along the beam. It is drawn from whatever is in the boxes,
/// and a banner says why when the geometry check rejects it. Highlight names a field, and the picture marks
/// that part.</summary>
public sealed class ConnectionPreview : Control
{
    /// <summary>
    /// Ink outlines parts, Dim draws secondary labels and dimensions, and Hot replaces either one
    /// wherever the highlight matches.
    /// </summary>
    private static readonly Color Ink = Color.FromArgb(45, 55, 72);
    private static readonly Color Dim = Color.FromArgb(90, 100, 115);
    private static readonly Color Hot = Color.FromArgb(230, 120, 20);
    /// <summary>
    /// The three fills separate the plate or fitting, the thick steel (flanges, column wall) and
    /// the lighter web areas, so overlapping parts stay readable.
    /// </summary>
    private static readonly Color PlateFill = Color.FromArgb(205, 218, 238);
    private static readonly Color SteelFill = Color.FromArgb(150, 172, 205);
    private static readonly Color WebFill = Color.FromArgb(228, 233, 241);
    private static readonly Color BoltColor = Color.FromArgb(192, 57, 43);
    private static readonly Color WeldColor = Color.FromArgb(60, 60, 60);

    /// <summary>
    /// OnPaint draws nothing but a hint while _c or _beam is null; a null _col is allowed, in which
    /// case the views fall back to fixed sizes and no banner is shown.
    /// </summary>
    private BeamConnection _c;
    private ShapeData _beam, _col;
    /// <summary>
    /// Chooses whether the shear views use the column's flange or its web thickness and width; it
    /// defaults to the flange.
    /// </summary>
    private bool _toFlange = true;
    private string _title = "";
    private string _highlight = "";

    /// <summary>Passed on to the geometry check that decides the warning banner.</summary>
    public bool AnyLayout { get; set; }
    /// <summary>Whether the joint is at the apex of a roof: the other beam's end and plate stand where the
    /// column would be.</summary>
    public bool Apex { get; set; }

    /// <summary>Whether the column it is set against is a box section.</summary>
    private bool Box => _col != null && _col.Shape == Sections.SectionShape.HollowRect;

    public ConnectionPreview()
    {
        // Double buffering stops flicker, and ResizeRedraw repaints the whole control on every
        // resize, which is needed because every view rescales to the client size.
        DoubleBuffered = true;
        ResizeRedraw = true;
        BackColor = Color.White;
        Font = new Font("Segoe UI", 8.25f);
    }

    /// <summary>What to draw: the connection (or null to clear), the beam and the column shapes, and whether
    /// the beam meets the column's flange rather than its web.</summary>
    public void Show(BeamConnection c, ShapeData beam, ShapeData col, bool toFlange, string title)
    {
        _c = c;
        _beam = beam;
        _col = col;
        _toFlange = toFlange;
        // A null title is stored as an empty string, and Invalidate schedules a repaint rather
        // than drawing now.
        _title = title ?? "";
        Invalidate();
    }

    /// <summary>Which part to point out — a field name on BeamConnection, or "" for none.</summary>
    public string Highlight
    {
        get => _highlight;
        // A null value is stored as an empty string, so Hl always compares against a string.
        set { _highlight = value ?? ""; Invalidate(); }
    }

    /// <summary>
    /// Returns true when any of the given names equals the highlighted field exactly; the
    /// comparison is ordinal, so case must match.
    /// </summary>
    private bool Hl(params string[] names)
    {
        foreach (string n in names) if (string.Equals(n, _highlight, StringComparison.Ordinal)) return true;
        return false;
    }

    /// <summary>
    /// Fields that light the bolts, the welds and the plate or angles in the two shear views.
    /// </summary>
    private bool BoltsHot => Hl("Rows", "BoltDiameter", "Grade", "ThreadsExcluded");
    private bool WeldHot => Hl("Weld", "Fexx");
    private bool PlateHot => Hl("Thickness", "Fy", "Fu", "Type", "Angles", "BeamSide", "ColumnSide");

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        // Antialiasing smooths the diagonal rib lines and the bolt circles, and ClearType grid
        // fitting keeps the small labels sharp.
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
        g.Clear(BackColor);
        // With no connection or no beam there is nothing to scale against, so only the centred,
        // word-wrapped hint is drawn.
        if (_c == null || _beam == null)
        {
            TextRenderer.DrawText(g, "Select a beam end with a connection (or click Add connection) to see it here.",
                Font, ClientRectangle, Dim, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            return;
        }

        // The left view takes about 56 percent of the width. For W = 500, left is x 4 with width
        // 272, and right starts at 284 with width 212, leaving 4 px at the far edge.
        int W = ClientSize.Width, H = ClientSize.Height;
        var left = new Rectangle(4, 4, (int)(W * 0.56) - 8, H - 8);
        var right = new Rectangle(left.Right + 8, 4, W - left.Right - 12, H - 8);
        // Only the moment type gets the side view and front plate view; every other type is drawn
        // as an elevation and a plan.
        if (_c.Type == ShearConnectionType.MomentEndPlate)
        {
            DrawMomentSide(g, left);
            DrawMomentFront(g, right);
        }
        else
        {
            DrawElevation(g, left);
            DrawPlan(g, right);
        }

        // The geometry check's reason, when it rejects the connection.
        string why = _col != null ? ConnectionDesigner.Geometry(_c, _beam, _col, _toFlange, AnyLayout, AnyLayout) : null;
        // The reason is asked for only when a column is set, and the same AnyLayout value is
        // passed for two arguments. The banner is painted after both views so it lies on top,
        // starting at y 22 so the view titles above it stay visible.
        if (why != null)
        {
            var banner = new Rectangle(8, 22, W - 16, 44);
            // The pale fill is slightly transparent (alpha 235), so the drawing beneath shows
            // faintly through the message.
            using (var bg = new SolidBrush(Color.FromArgb(235, 255, 240, 235))) g.FillRectangle(bg, banner);
            TextRenderer.DrawText(g, "Not designed: " + why, Font, banner, Color.Firebrick,
                TextFormatFlags.Left | TextFormatFlags.WordBreak);
        }
    }

    /// <summary>
    /// Shear elevation: model x is measured from the column face toward the beam, and model y from
    /// the beam's centre line, upward.
    /// </summary>
    private void DrawElevation(Graphics g, Rectangle r)
    {
        BeamConnection c = _c;
        ShapeData beam = _beam;
        DrawTitle(g, r, "Elevation");

        // The thickness drawn for the column is the box wall T, the flange Tf or the web Tw,
        // depending on what the beam meets; 15 is used when no column is set.
        double tc = _col != null ? (Box ? _col.T : _toFlange ? _col.Tf : _col.Tw) : 15;
        // The column zone is at least three thicknesses or a quarter of the beam depth, so a thin
        // flange still gets room. For tc = 12 and H = 400 it is max(36, 100) = 100.
        double lx = Math.Max(tc * 3, 0.25 * beam.H);                   // column drawn to the left
        // Only an end plate counts as located: the beam then starts behind the plate's thickness
        // instead of at the entered setback.
        bool located = c.Type == ShearConnectionType.ShearEndPlate;
        double setback = located ? c.Thickness : c.Setback;
        // How far right of the face the view reaches. For an end plate it is the thickness plus
        // 0.6 of the depth (t = 10, H = 400 gives 250); for other types it is the leg on the beam
        // plus half the depth.
        double platePos = located ? c.Thickness + 0.6 * beam.H : Math.Max(c.LegBeam, c.LegBeam) + 0.5 * beam.H;
        double x0 = lx + platePos;                                     // in from the face of the column
        // The vertical extent is 8 percent taller than the beam, leaving room for the column above
        // and below it.
        double wH = beam.H * 1.08;
        // 44 px of margin on each side holds the dimensions. With lx = 100, platePos = 250 (x0 =
        // 350), wH = 432 and a 272 × 292 rectangle, the scale is min(184/350, 190/432) =
        // min(0.526, 0.440) = 0.440.
        double scale = Math.Min((r.Width - 88) / x0, (r.Height - 88 - 14) / wH);     // 14 px headroom for the title
        // A rectangle too small for the margins gives a scale of zero or less; the view then stops
        // after its title.
        if (scale <= 0) return;
        // ox places model x = 0 at the column face, 44 px plus the scaled column zone from the
        // left, and Y subtracts because screen y grows downward.
        float ox = (float)(r.Left + 44 + lx * scale);                  // model x = 0 at the column face
        float oy = r.Top + 14 + (r.Height - 14) / 2f;                  // the beam's centre line
        Func<double, float> X = x => (float)(ox + x * scale);
        Func<double, float> Y = y => (float)(oy - y * scale);

        // The column first, so the connection reads over it.
        using (var fill = new SolidBrush(WebFill))
            g.FillRectangle(fill, X(-lx), Y(wH / 2), (float)((lx - tc) * scale), (float)(wH * scale));
        // The dark strip from -tc to the face is the flange or wall the beam bears on; the lighter
        // band to its left stands for the rest of the column.
        using (var fill = new SolidBrush(SteelFill))
            g.FillRectangle(fill, X(-tc), Y(wH / 2), (float)(tc * scale), (float)(wH * scale));
        using (var pen = new Pen(Ink, 1.2f))
            g.DrawLine(pen, X(0), Y(wH / 2), X(0), Y(-wH / 2));
        Text(g, Box ? "column wall (box)" : _toFlange ? "column flange" : "column web", X(-lx), Y(-wH / 2) + 3, Dim, ContentAlignment.TopLeft);

        // The beam end.
        double L = platePos;
        // The beam runs from the setback to the right edge of the view. The web fill covers its
        // full depth, then the two flange strips are at least 1.5 px tall, so thin flanges stay
        // visible at small scales.
        using (var fill = new SolidBrush(WebFill))
            g.FillRectangle(fill, X(setback), Y(beam.H / 2), (float)((L - setback) * scale), (float)(beam.H * scale));
        using (var fill = new SolidBrush(SteelFill))
        {
            g.FillRectangle(fill, X(setback), Y(beam.H / 2), (float)((L - setback) * scale), (float)Math.Max(1.5, beam.Tf * scale));
            // The bottom flange's top edge sits at -H/2 + Tf in model terms, so its strip ends on
            // the beam's bottom face.
            g.FillRectangle(fill, X(setback), Y(-beam.H / 2 + beam.Tf), (float)((L - setback) * scale), (float)Math.Max(1.5, beam.Tf * scale));
        }
        using (var pen = new Pen(Ink, 1f))
            g.DrawRectangle(pen, X(setback), Y(beam.H / 2), (float)((L - setback) * scale), (float)(beam.H * scale));

        // The plate or the angles, from the column face.
        double plateLen = ConnectionDesigner.PlateLength(c, beam);
        double q = plateLen / 2;
        double edgeV = ConnectionDesigner.PlateEdgeV(c, beam);
        // The fitting's horizontal size from the face: the angle leg on the beam, the tab's leg
        // plus its edge distance, or an end plate's thickness.
        double plateAt = c.Type switch
        {
            ShearConnectionType.DoubleAngle => c.LegBeam,
            ShearConnectionType.ShearTab => c.LegBeam + c.EdgeH,
            _ => c.Thickness,
        };
        // When rows, pitch or edge distance is highlighted, the plate-length dimension is also
        // coloured, since those fields set the length.
        bool rows = Hl("Rows", "Pitch", "EdgeV");
        using (var fill = new SolidBrush(PlateHot ? Color.FromArgb(250, 205, 150) : PlateFill))
        using (var pen = new Pen(PlateHot ? Hot : Ink, PlateHot ? 2f : 1.3f))
        {
            var plateRect = new RectangleF(X(0), Y(q), (float)(plateAt * scale), (float)(plateLen * scale));
            g.FillRectangle(fill, plateRect);
            g.DrawRectangle(pen, plateRect.X, plateRect.Y, plateRect.Width, plateRect.Height);
        }

        // Holes and bolts, at this plate's pitch, edge and rows of bolts.
        int rows1 = Math.Max(1, c.Rows);
        // At least one row is drawn even when Rows is zero or negative. The bolt radius is half
        // the diameter at scale, but never under 3 px.
        float bolt = (float)Math.Max(3, c.BoltDiameter / 2 * scale);
        // The first flag means there are bolts through the beam web (a shear tab, or angles bolted
        // to the beam); the second means there are bolts into the column (an end plate, or angles
        // bolted to the column).
        bool plateHasAngles = c.Type == ShearConnectionType.ShearTab || (c.Type == ShearConnectionType.DoubleAngle && c.BeamSide == AngleFastening.Bolted);
        bool angleHasAngles = c.Type == ShearConnectionType.ShearEndPlate || (c.Type == ShearConnectionType.DoubleAngle && c.ColumnSide == AngleFastening.Bolted);
        // The x of the holes through the web. A tab uses its leg; angles hold the hole EdgeH in
        // from the leg's toe, so LegBeam 90 with EdgeH 35 puts it at 55.
        double attachAt = c.Type == ShearConnectionType.ShearTab ? c.LegBeam : c.LegBeam - c.EdgeH;
        using (var pen = new Pen(BoltsHot ? Hot : BoltColor, BoltsHot ? 2f : 1.4f))
        using (var fill = new SolidBrush(Color.White))
            for (int i = 0; i < rows1; i++)
            {
                // Rows run downward from the plate's top edge. With q = 120, edgeV = 40 and pitch
                // 75, three rows sit at 80, 5 and -70.
                double yb = q - edgeV - i * c.Pitch;
                if (plateHasAngles)
                {
                    // A hole seen face-on: a white disc with an outline, then the cross drawn over
                    // it.
                    float hx = X(attachAt), hy = Y(yb);
                    g.FillEllipse(fill, hx - bolt, hy - bolt, 2 * bolt, 2 * bolt);
                    g.DrawEllipse(pen, hx - bolt, hy - bolt, 2 * bolt, 2 * bolt);
                    g.DrawLine(pen, hx - bolt * 0.6f, hy, hx + bolt * 0.6f, hy);   // the standard symbol: a cross
                    g.DrawLine(pen, hx, hy - bolt * 0.6f, hx, hy + bolt * 0.6f);
                }
                if (angleHasAngles)
                {
                    double half = c.Type == ShearConnectionType.ShearEndPlate ? c.Thickness : c.Thickness;
                    // A column-side bolt is seen edge-on as a line from behind the column face to
                    // past the fitting, with a tick at each end; dividing 4 by the scale keeps the
                    // overhang at 4 px at any zoom.
                    g.DrawLine(pen, X(-tc - 4 / scale), Y(yb), X(half + 4 / scale), Y(yb));       // a bolt through the column and the fitting
                    g.DrawLine(pen, X(-tc - 4 / scale), Y(yb) - bolt, X(-tc - 4 / scale), Y(yb) + bolt);
                    g.DrawLine(pen, X(half + 4 / scale), Y(yb) - bolt, X(half + 4 / scale), Y(yb) + bolt);
                }
            }

        // Welds.
        using (var pen = new Pen(WeldHot ? Hot : WeldColor, WeldHot ? 4f : 3f))
        {
            // Welds along the column face are offset 1.5 px right, so they show beside the face
            // line instead of covering it.
            if (c.Type == ShearConnectionType.ShearTab || (c.Type == ShearConnectionType.DoubleAngle && c.ColumnSide == AngleFastening.Welded))
                g.DrawLine(pen, X(0) + 1.5f, Y(q), X(0) + 1.5f, Y(-q));                       // to the column face
            if (c.Type == ShearConnectionType.DoubleAngle && c.BeamSide == AngleFastening.Welded)
                g.DrawLine(pen, X(c.LegBeam), Y(q), X(c.LegBeam), Y(-q));                     // to the beam web
            if (c.Type == ShearConnectionType.ShearEndPlate)
                g.DrawLine(pen, X(c.Thickness) + 1.5f, Y(q), X(c.Thickness) + 1.5f, Y(-q));    // the end plate to the beam
        }

        // Dimensions: the plate's length, the edge distance and the pitch.
        const float off = 10;
        // The plate-length dimension stands just past the right end of the beam, while the edge
        // distance and pitch are stacked left of the column.
        float xo = X(L) + off;
        DimV(g, xo, Y(q), Y(-q), 10f, "L = " + F(plateLen), rows);
        float xPlate = X(-tc) - 12;
        DimV(g, xPlate, Y(q), Y(q - edgeV), -10f, F(edgeV) ?? "", Hl("EdgeV", "Rows", "Pitch"));
        // The pitch is dimensioned only when there are at least two rows, between the first and
        // second row.
        if (rows1 > 1)
            DimV(g, xPlate, Y(q - edgeV), Y(q - edgeV - c.Pitch), -10f, "s = " + F(c.Pitch), Hl("Pitch"));
        // Horizontal dimensions run 14 px below the beam's bottom face.
        float yb2 = Y(-beam.H / 2) + 14;
        if (plateHasAngles)
        {
            // A tab's hole distance is labelled "a =" with its leg; for angles the label is the
            // computed distance from the face to the hole.
            DimH(g, X(0), X(attachAt), yb2, 10f, c.Type == ShearConnectionType.ShearTab ? "a = " + F(c.LegBeam) : F(attachAt), Hl("LegBeam"));
            DimH(g, X(attachAt), X(plateAt), yb2, 10f, F(c.EdgeH) ?? "", Hl("EdgeH"));
        }
        // The setback is dimensioned above the beam only for types other than an end plate, and
        // only when it is positive.
        if (!located && c.Setback > 0) DimH(g, X(0), X(c.Setback), Y(beam.H / 2) - 10, -8f, F(c.Setback) ?? "", Hl("Setback"));

        // The parts, in one line.
        int legCount = c.Angles == AngleCount.Double ? 2 : 1;
        // The one-line parts label. For an end plate the width comes from ConnectionDesigner and
        // the height is shown as the beam's depth.
        string got = c.Type switch
        {
            ShearConnectionType.DoubleAngle => $"{(legCount == 2 ? "2L" : "L")} {F(c.LegBeam)}×{F(c.LegColumn)}×{F(c.Thickness)}",
            ShearConnectionType.ShearTab => "PL " + F(c.LegBeam + c.EdgeH) + "×" + F(c.Thickness),
            _ => $"PL {F(ConnectionDesigner.PlateWidth(c, beam))}×{F(beam.H)}×{F(c.Thickness)} (covers the beam end)",
        };
        // Bolts per row are 1 for a tab and 2 for an end plate; for angles there is one through
        // the web when bolted to the beam plus one per angle when bolted to the column. Three rows
        // with two angles bolted on both sides give 3 × (1 + 2) = 9.
        int bolts = rows1 * (c.Type == ShearConnectionType.ShearTab ? 1 : c.Type == ShearConnectionType.ShearEndPlate ? 2 : (plateHasAngles ? 1 : 0) + (angleHasAngles ? legCount : 0));
        // The weld suffix is left off only for clip angles bolted on both sides; a tab with a
        // complete-joint column weld reads "CJP weld", and any other type gives the weld size. The
        // label turns Hot if the plate, the bolts or the welds are highlighted.
        Text(g,
            $"{got},  {bolts} × M{F(c.BoltDiameter)}" + (c.Type == ShearConnectionType.DoubleAngle && c.BeamSide != AngleFastening.Welded && c.ColumnSide != AngleFastening.Welded
                ? ""
                : (c.Type == ShearConnectionType.ShearTab && c.ColumnWeldKind == WeldKind.CJP ? ",  CJP weld" : ",  weld " + F(c.Weld))),
            r.Left + r.Width / 2f, r.Bottom, PlateHot || BoltsHot || WeldHot ? Hot : Dim,
            ContentAlignment.BottomCenter);
    }

    /// <summary>
    /// Plan view through a bolt row: x from the column face toward the beam, as in the elevation,
    /// and y across the beam web, which is centred on y = 0.
    /// </summary>
    private void DrawPlan(Graphics g, Rectangle r)
    {
        BeamConnection c = _c;
        ShapeData beam = _beam;
        DrawTitle(g, r, "Plan at a bolt row");
        double tc = _col != null ? (Box ? _col.T : _toFlange ? _col.Tf : _col.Tw) : 15;
        // The column's width across this view: for a box, B on the flange side and H otherwise;
        // for an I-shape, the flange width or HWeb; 200 when no column is set.
        double B = _col != null ? (Box ? (_toFlange ? _col.B : _col.H) : _toFlange ? _col.B : _col.HWeb) : 200;
        // The beam length shown covers the longest fitting or the setback, plus 60 more, so the
        // beam clearly runs on past the connection.
        double lx = c.Type == ShearConnectionType.ShearEndPlate ? c.Thickness : Math.Max(c.LegBeam + (c.Type == ShearConnectionType.ShearTab ? c.EdgeH : 0), c.Setback);
        lx += 60;                                                      // column to its left, beam to its right
        // A box wall or a column web needs a 60-unit band behind the face, for the side walls or
        // the flanges drawn there.
        bool compBand = Box || !_toFlange;
        // The widest part across the view sets the vertical extent: the end plate's width, the two
        // column legs either side of the web, or twice the web thickness.
        double maxPack = c.Type == ShearConnectionType.ShearEndPlate ? ConnectionDesigner.PlateWidth(c, beam)
                       : c.Type == ShearConnectionType.DoubleAngle ? 2 * (c.LegColumn + beam.Tw / 2)   // the angles' legs either side of the web
                       : 2 * beam.Tw;
        double col = tc + (compBand ? 60 : 0) + lx + (c.Type == ShearConnectionType.ShearEndPlate ? 30 : 0);
        double wV = Math.Max(B, maxPack) + 30;
        double scale = Math.Min((r.Width - 72) / col, (r.Height - 72 - 14) / wV);
        if (scale <= 0) return;
        // The face is placed after a 36 px margin and the scaled column thickness and band.
        float ox = (float)(r.Left + 36 + (tc + (compBand ? 60 : 0)) * scale);
        float oy = r.Top + 14 + (r.Height - 14) / 2f;
        Func<double, float> X = x => (float)(ox + x * scale);
        Func<double, float> Y = y => (float)(oy - y * scale);

        using (var fill = new SolidBrush(SteelFill))
        using (var pen = new Pen(Ink, 1f))
        {
            g.FillRectangle(fill, X(-tc), Y(B / 2), (float)(tc * scale), (float)(B * scale));
            g.DrawRectangle(pen, X(-tc), Y(B / 2), (float)(tc * scale), (float)(B * scale));
            // The box's side walls, or the column's flanges where the beam meets its web.
            if (Box && _col != null)
            {
                // The box's side walls lie inside the width B: the top wall runs from B/2 down by
                // T, and the bottom one runs from -B/2 + T down to -B/2. Both reach 60 units
                // behind the face.
                foreach (int s in new[] { -1, 1 })
                {
                    float y = s > 0 ? Y(B / 2) : Y(-B / 2 + _col.T);
                    g.FillRectangle(fill, X(-tc - 60), y, (float)(60 * scale), (float)(_col.T * scale));
                    g.DrawRectangle(pen, X(-tc - 60), y, (float)(60 * scale), (float)(_col.T * scale));
                }
            }
            else if (!_toFlange && _col != null)
            {
                foreach (int s in new[] { -1, 1 })
                {
                    // The flanges of a column met at its web lie outside B, above B/2 and below
                    // -B/2. Each reaches from 60 behind the face to 40 units in front of it, so
                    // the beam can be seen between them.
                    float y = s > 0 ? Y(B / 2 + _col.Tf) : Y(-B / 2);
                    g.FillRectangle(fill, X(-tc - 60), y, (float)((60 + tc + 40) * scale), (float)(_col.Tf * scale));
                    g.DrawRectangle(pen, X(-tc - 60), y, (float)((60 + tc + 40) * scale), (float)(_col.Tf * scale));
                }
            }
        }

        // The beam web is drawn from its start to the end of the view, one web thickness wide
        // (never under 1.5 px) and centred on y = 0.
        double setback = c.Type == ShearConnectionType.ShearEndPlate ? c.Thickness : c.Setback;
        using (var fill = new SolidBrush(SteelFill))
            g.FillRectangle(fill, X(setback), Y(beam.Tw / 2), (float)((lx - setback) * scale), (float)Math.Max(1.5, beam.Tw * scale));

        bool anyHot = PlateHot;
        using (var fill = new SolidBrush(anyHot ? Color.FromArgb(250, 205, 150) : PlateFill))
        using (var pen = new Pen(anyHot ? Hot : Ink, anyHot ? 2f : 1.2f))
        {
            // F is the fitting's thickness and bw half the web thickness; the fittings are placed
            // against the web face at ±bw.
            double F = c.Thickness, bw = beam.Tw / 2;
            switch (c.Type)
            {
                case ShearConnectionType.DoubleAngle:
                {
                    // Each angle: the leg against the column and the leg along the beam web.
                    foreach (int dir in c.Angles == AngleCount.Double ? new[] { -1, 1 } : new[] { 1 })
                    {
                        // The upper angle's column leg spans bw to bw + LegColumn and its beam leg
                        // spans bw to bw + F; the lower angle mirrors both below -bw. The top edge
                        // is given because a rectangle is drawn downward from it.
                        double y1 = dir > 0 ? bw + c.LegColumn : -bw, y2 = dir > 0 ? bw + F : -bw;
                        var vert = new RectangleF(X(0), Y(y1), (float)(F * scale), (float)(c.LegColumn * scale));
                        var horiz = new RectangleF(X(0), Y(y2), (float)(c.LegBeam * scale), (float)(F * scale));
                        g.FillRectangle(fill, vert); g.FillRectangle(fill, horiz);
                        g.DrawRectangle(pen, vert.X, vert.Y, vert.Width, vert.Height);
                        g.DrawRectangle(pen, horiz.X, horiz.Y, horiz.Width, horiz.Height);
                    }
                    break;
                }
                case ShearConnectionType.ShearTab:
                {
                    // A tab is drawn on one side of the web, from bw to bw + F, as long as its leg
                    // plus its edge distance.
                    var horiz = new RectangleF(X(0), Y(bw + F), (float)((c.LegBeam + c.EdgeH) * scale), (float)(F * scale));
                    g.FillRectangle(fill, horiz);
                    g.DrawRectangle(pen, horiz.X, horiz.Y, horiz.Width, horiz.Height);
                    break;
                }
                default:   // an end plate across the beam end
                {
                    // The end plate lies across the beam end, centred on the web, as wide as
                    // ConnectionDesigner's plate width.
                    double Apw = ConnectionDesigner.PlateWidth(c, beam);
                    var fit = new RectangleF(X(0), Y(Apw / 2), (float)(F * scale), (float)(Apw * scale));
                    g.FillRectangle(fill, fit);
                    g.DrawRectangle(pen, fit.X, fit.Y, fit.Width, fit.Height);
                    break;
                }
            }
        }

        using (var pen = new Pen(BoltsHot ? Hot : BoltColor, BoltsHot ? 2.4f : 1.8f))
        {
            bool plateHasAngles = c.Type == ShearConnectionType.ShearTab || (c.Type == ShearConnectionType.DoubleAngle && c.BeamSide == AngleFastening.Bolted);
            bool angleHasAngles = c.Type == ShearConnectionType.ShearEndPlate || (c.Type == ShearConnectionType.DoubleAngle && c.ColumnSide == AngleFastening.Bolted);
            double F = c.Thickness, bw = beam.Tw / 2;
            if (plateHasAngles)
            {
                // The hole line through the web is placed as in the elevation.
                double attachSeen = c.Type == ShearConnectionType.ShearTab ? c.LegBeam : c.LegBeam - c.EdgeH;
                // The bolt through the fitting and the beam web.
                bool openLegs = c.Type == ShearConnectionType.ShearTab || c.Angles == AngleCount.Single;
                // The web bolt runs from 5 px above the outer face of the upper fitting to 5 px
                // below the web's far face, or below the lower angle's face when there are two
                // angles.
                double length = bw + F, depth = openLegs ? -bw : -bw - F;
                g.DrawLine(pen, X(attachSeen), Y(length) - 5, X(attachSeen), Y(depth) + 5);
            }
            if (angleHasAngles)
            {
                // Column-side bolts sit at ±Gage/2; a single angle has only the +Gage/2 line.
                foreach (int s in c.Type == ShearConnectionType.DoubleAngle && c.Angles == AngleCount.Single ? new[] { 1 } : new[] { -1, 1 })
                    g.DrawLine(pen, X(-tc) - 5, Y(s * c.Gage / 2), X(F) + 5, Y(s * c.Gage / 2));
            }
        }

        // Welds, where each piece joins the column or the beam.
        using (var pen = new Pen(WeldHot ? Hot : WeldColor, WeldHot ? 4f : 3f))
        {
            double F = c.Thickness, bw = beam.Tw / 2;
            if (c.Type == ShearConnectionType.ShearTab)                                     // the plate to the column, both faces
            {
                // Short 3 px ticks at the tab's two faces, at the column face, stand for the welds
                // on both sides.
                g.DrawLine(pen, X(0) + 2, Y(bw + F) - 3, X(0) + 2, Y(bw + F));
                g.DrawLine(pen, X(0) + 2, Y(bw), X(0) + 2, Y(bw) + 3);
            }
            // The end plate's welds are short ticks just outside each web face, 1 to 5 px right of
            // the plate.
            if (c.Type == ShearConnectionType.ShearEndPlate)                                     // the plate to the web, both sides
                foreach (int s in new[] { -1, 1 })
                    g.DrawLine(pen, X(F) + 1, Y(s * bw) - s * 3, X(F) + 5, Y(s * bw) - s * 3);
            // Welded angles are joined at the toe of the leg against the column; welds to the beam
            // are at the toe of the leg along the web.
            if (c.Type == ShearConnectionType.DoubleAngle && c.ColumnSide == AngleFastening.Welded)
                foreach (int s in c.Angles == AngleCount.Double ? new[] { -1, 1 } : new[] { 1 })
                    g.DrawLine(pen, X(0) + 1, Y(s * (bw + c.LegColumn)), X(0) + 5, Y(s * (bw + c.LegColumn)));   // the leg's toe to the column
            if (c.Type == ShearConnectionType.DoubleAngle && c.BeamSide == AngleFastening.Welded)
                foreach (int s in c.Angles == AngleCount.Double ? new[] { -1, 1 } : new[] { 1 })
                    g.DrawLine(pen, X(c.LegBeam), Y(s * (bw + F)), X(c.LegBeam) + 4, Y(s * (bw + F)));          // the leg's toe to the beam web
        }

        // Dimensions: across, with the gage.
        bool legHoles = c.Type == ShearConnectionType.ShearEndPlate || (c.Type == ShearConnectionType.DoubleAngle && c.ColumnSide == AngleFastening.Bolted);
        if (legHoles)
        {
            // A single angle has one line of holes, so the dimension runs from the web's centre to
            // that line and is labelled g/2.
            if (c.Type == ShearConnectionType.DoubleAngle && c.Angles == AngleCount.Single)
                DimV(g, X(-tc) - 14, Y(c.Gage / 2), Y(0), -10f, "g/2 = " + F(c.Gage / 2), Hl("Gage"));   // one line of holes
            else
                DimV(g, X(-tc) - 14, Y(c.Gage / 2), Y(-c.Gage / 2), -10f, "g = " + F(c.Gage), Hl("Gage"));
        }
        // When LegColumn is narrower than the plate width (within 1e-6), the label reports the
        // width used as bf and names the entered value as too narrow.
        if (c.Type == ShearConnectionType.ShearEndPlate)
        {
            double Apw = ConnectionDesigner.PlateWidth(c, beam);
            DimV(g, X(lx) + 8, Y(Apw / 2), Y(-Apw / 2), 8f, c.LegColumn < Apw - 1e-6 ? $"B = {F(Apw)} (= bf; {F(c.LegColumn)} is too narrow)" : "B = " + F(Apw), Hl("LegColumn"));
        }
        // For angles, the column leg is dimensioned from the web face to its toe.
        if (c.Type == ShearConnectionType.DoubleAngle) DimV(g, X(c.Thickness) + 12, Y(beam.Tw / 2 + c.LegColumn), Y(beam.Tw / 2), 8f, F(c.LegColumn) ?? "", Hl("LegColumn"));

        // The thickness label goes at the bottom left of the fittings and the web thickness at the
        // bottom right, both just inside the view's lower edge.
        Text(g, "t = " + F(c.Thickness), X(0), Y(-wV / 2 + 6), PlateHot ? Hot : Dim, ContentAlignment.TopLeft);
        Text(g, "beam web tw = " + F(beam.Tw), X(lx), Y(-wV / 2 + 6), Dim, ContentAlignment.TopRight);
    }

    // ===================================================================================== the moment connection

    private bool MomentHot => Hl("PlateHeight", "ExtensionTop", "ExtensionBottom", "LegColumn", "Thickness", "Fy", "Fu");
    /// <summary>
    /// Fields that light the bolt rows and the ribs; the set for the plate itself is listed just
    /// above.
    /// </summary>
    private bool RowsHot => Hl("BoltRows", "BoltRowSpacing", "FirstRowEdge", "BoltRowPitch", "BoltDiameter", "Grade");
    private bool RibsHot => Hl("FlangeRibs", "FlangeRibSides", "FlangeRibPitch", "WebRibs", "WebRibPitch", "RibLength", "RibThickness", "RibWeld");

    /// <summary>
    /// Moment side view: x is measured from the column face (where the end plate meets it), and y
    /// from the beam's centre line, but the view is centred on the plate.
    /// </summary>
    private void DrawMomentSide(Graphics g, Rectangle r)
    {
        // The beam end from the side: the column flange (or, at an apex, the other beam's end), the plate,
        // the bolt rows and the ribs.
        BeamConnection c = _c;
        ShapeData beam = _beam;
        ShapeData column = _col;
        DrawTitle(g, r, "Side view");
        // The layout gives the plate's top, bottom, height N and width B, the bolt rows with their
        // y and z positions, the bolt count, and where the ribs go; its out value is not used
        // here.
        var lay = ConnectionDesigner.MomentPlateLayout(c, beam, out _);
        double tp = c.Thickness;
        // At an apex the other beam's end plate stands in for the column flange, so the
        // column-side thickness is the plate's own thickness.
        double tc = Apex ? tp : (column != null ? column.Tf : 15);
        // At an apex the left side must hold the other beam with its rib plus its plate; otherwise
        // it is a column flange zone of at least three thicknesses or a fifth of the depth.
        double lx = Apex ? Math.Max(c.RibLength * 1.3, 0.6 * beam.H) + tp
                         : Math.Max(3 * tc, 0.2 * beam.H);                  // column
        double bx = Math.Max(c.RibLength * 1.3, 0.6 * beam.H);              // beam
        double wL = lx + tp + bx;
        // The taller of the plate and the beam sets the vertical extent, with 6 percent more, so
        // an extended plate still fits.
        double wV = Math.Max(lay.N, beam.H) * 1.06;
        // Y subtracts mid, so the view centres on the plate's middle rather than the beam's centre
        // line; a plate extended only on top then still sits centred.
        double mid = (lay.Top + lay.Bottom) / 2;
        double scale = Math.Min((r.Width - 92) / wL, (r.Height - 92 - 14) / wV);
        if (scale <= 0) return;
        float ox = (float)(r.Left + 46 + lx * scale);
        float oy = r.Top + 14 + (r.Height - 14) / 2f;
        Func<double, float> X = x => (float)(ox + x * scale);
        Func<double, float> Y = y => (float)(oy - (y - mid) * scale);

        if (Apex)
        {
            // The other beam's end and its plate.
            using (var fill = new SolidBrush(WebFill))
                g.FillRectangle(fill, X(-lx), Y(beam.H / 2), (float)((lx - tp) * scale), (float)(beam.H * scale));
            // The other beam is drawn as a mirror of this one: its web and flanges end at -tp,
            // against its own plate.
            using (var fill = new SolidBrush(SteelFill))
            {
                g.FillRectangle(fill, X(-lx), Y(beam.H / 2), (float)((lx - tp) * scale), (float)Math.Max(1.5, beam.Tf * scale));
                g.FillRectangle(fill, X(-lx), Y(-beam.H / 2 + beam.Tf), (float)((lx - tp) * scale), (float)Math.Max(1.5, beam.Tf * scale));
            }
            if (c.FlangeRibs > 0)
                using (var fill = new SolidBrush(RibsHot ? Color.FromArgb(245, 170, 90) : PlateFill))
                using (var pen = new Pen(RibsHot ? Hot : Ink, 1f))
                    foreach (int s in new[] { 1, -1 })
                    {
                        // A rib is drawn only on the sides where the layout places one; the same
                        // test is used for this beam's ribs.
                        if (s > 0 ? !lay.RibTop : !lay.RibBottom) continue;
                        // A rib from the plate along the other beam's flange.
                        double length = Math.Min(c.RibLength, lx - tp);
                        // The rib triangle starts at the plate's end (the top or bottom of the
                        // plate), goes to the beam's outer flange face and then runs along it. Its
                        // length is cut to the beam that is drawn.
                        PointF[] tri = { new PointF(X(-tp), Y(s > 0 ? lay.Top : lay.Bottom)), new PointF(X(-tp), Y(s * beam.H / 2)), new PointF(X(-tp - length), Y(s * beam.H / 2)) };
                        g.FillPolygon(fill, tri); g.DrawPolygon(pen, tri);
                    }
            // The other plate has the same height and position as this one, from -tp to 0.
            using (var fill = new SolidBrush(PlateFill)) g.FillRectangle(fill, X(-tp), Y(lay.Top), (float)(tp * scale), (float)(lay.N * scale));
            using (var pen = new Pen(Ink, 1f)) g.DrawRectangle(pen, X(-tp), Y(lay.Top), (float)(tp * scale), (float)(lay.N * scale));
            Text(g, "other beam's end plate", X(-lx), Y(mid - wV / 2) + 3, Dim, ContentAlignment.TopLeft);
        }
        else
        {
            using (var fill = new SolidBrush(WebFill))
                g.FillRectangle(fill, X(-lx), Y(mid + wV / 2), (float)((lx - tc) * scale), (float)(wV * scale));

            // The column flange strip runs the full height of the view, ending at the face.
            using (var fill = new SolidBrush(SteelFill))
                g.FillRectangle(fill, X(-tc), Y(mid + wV / 2), (float)(tc * scale), (float)(wV * scale));

            // Continuity plates in the column, level with the beam flanges.
            if (c.ContinuityPlates)
                using (var fill = new SolidBrush(Hl("ContinuityPlates", "ContinuityThickness") ? Color.FromArgb(245, 170, 90) : SteelFill))
                    foreach (int s in new[] { 1, -1 })
                    {
                        // Continuity plates are centred on each beam flange's mid-thickness, at
                        // ±(H - Tf)/2, and are at least 1.5 px thick.
                        double yy = s * (beam.H - beam.Tf) / 2;
                        g.FillRectangle(fill, X(-lx), Y(yy + c.ContinuityThickness / 2), (float)((lx - tc) * scale), (float)Math.Max(1.5, c.ContinuityThickness * scale));
                    }

            Text(g, "column flange", X(-lx), Y(mid - wV / 2) + 3, Dim, ContentAlignment.TopLeft);
        }

        // This beam starts at the plate's back face tp and runs bx to the right, with the same 1.5
        // px minimum on the flanges.
        using (var fill = new SolidBrush(WebFill))
            g.FillRectangle(fill, X(tp), Y(beam.H / 2), (float)(bx * scale), (float)(beam.H * scale));
        using (var fill = new SolidBrush(SteelFill))
        {
            g.FillRectangle(fill, X(tp), Y(beam.H / 2), (float)(bx * scale), (float)Math.Max(1.5, beam.Tf * scale));
            g.FillRectangle(fill, X(tp), Y(-beam.H / 2 + beam.Tf), (float)(bx * scale), (float)Math.Max(1.5, beam.Tf * scale));
        }
        using (var pen = new Pen(Ink, 1f))
            g.DrawRectangle(pen, X(tp), Y(beam.H / 2), (float)(bx * scale), (float)(beam.H * scale));

        // Ribs from the plate along each beam flange, where the layout puts them.
        if (c.FlangeRibs > 0)
            using (var fill = new SolidBrush(RibsHot ? Color.FromArgb(245, 170, 90) : PlateFill))
            using (var pen = new Pen(RibsHot ? Hot : Ink, 1f))
                foreach (int s in new[] { 1, -1 })
                {
                    // Each rib runs from the plate's end to the beam's flange face, then RibLength
                    // along the flange.
                    if (s > 0 ? !lay.RibTop : !lay.RibBottom) continue;
                    var tri = new PointF[]
                    {
                        new PointF(X(tp), Y(s > 0 ? lay.Top : lay.Bottom)),
                        new PointF(X(tp), Y(s * beam.H / 2)),
                        new PointF(X(tp + c.RibLength), Y(s * beam.H / 2)),
                    };
                    g.FillPolygon(fill, tri);
                    g.DrawPolygon(pen, tri);
                }

        // The plate.
        using (var fill = new SolidBrush(MomentHot ? Color.FromArgb(250, 205, 150) : PlateFill))
        using (var pen = new Pen(MomentHot ? Hot : Ink, MomentHot ? 2f : 1.3f))
        {
            // The plate is drawn over the beam and the ribs, spanning 0 to tp and the layout's top
            // to bottom.
            var q = new RectangleF(X(0), Y(lay.Top), (float)(tp * scale), (float)(lay.N * scale));
            g.FillRectangle(fill, q);
            g.DrawRectangle(pen, q.X, q.Y, q.Width, q.Height);
        }

        // Bolts through the column flange and the plate, one per row.
        float bolt = (float)Math.Max(3, c.BoltDiameter / 2 * scale);
        // Each bolt row is seen edge-on, through the column flange and the plate, with a tick at
        // each end; the tick half-length follows the bolt radius.
        using (var pen = new Pen(RowsHot ? Hot : BoltColor, RowsHot ? 2f : 1.4f))
            foreach (ConnectionDesigner.BoltRow b in lay.Rows)
            {
                float y = Y(b.Y), hole = bolt;
                g.DrawLine(pen, X(-tc - 4 / scale), y, X(tp + 4 / scale), y);
                g.DrawLine(pen, X(-tc - 4 / scale), y - hole, X(-tc - 4 / scale), y + hole);
                g.DrawLine(pen, X(tp + 4 / scale), y - hole, X(tp + 4 / scale), y + hole);
            }

        // Welds: the beam web and flanges to the plate.
        using (var pen = new Pen(Hl("FlangeWeld", "Weld", "Fexx") ? Hot : WeldColor, 3f))
        {
            // The web weld runs between the flanges' inner faces; each flange weld covers its
            // thickness, inset 2 px at both ends.
            g.DrawLine(pen, X(tp) + 1.5f, Y(beam.H / 2 - beam.Tf), X(tp) + 1.5f, Y(-beam.H / 2 + beam.Tf));
            foreach (int s in new[] { 1, -1 })
                g.DrawLine(pen, X(tp) + 1.5f, Y(s * beam.H / 2) - 2, X(tp) + 1.5f, Y(s * (beam.H / 2 - beam.Tf)) + 2);
        }

        // Dimensions: the plate's height with its extensions, the bolt rows.
        DimV(g, X(tp + bx) + 10, Y(lay.Top), Y(lay.Bottom), 10f, "N = " + F(lay.N), Hl("PlateHeight", "ExtensionTop", "ExtensionBottom"));
        // A chain runs from the plate top to each row and then to the bottom, using prev - b.Y.
        // With top 250, rows at 200, 100 and -100 and bottom -250, it reads 50, 100, 200 and 150.
        float ax = X(-lx) - 6;
        double prev = lay.Top;
        foreach (ConnectionDesigner.BoltRow b in lay.Rows)
        {
            DimV(g, ax, Y(prev), Y(b.Y), -10f, F(prev - b.Y), Hl("BoltRowSpacing", "FirstRowEdge", "PlateHeight", "ExtensionTop"));
            prev = b.Y;
        }
        DimV(g, ax, Y(prev), Y(lay.Bottom), -10f, F(prev - lay.Bottom), Hl("BoltRowSpacing", "FirstRowEdge", "PlateHeight", "ExtensionBottom"));

        // The plate's thickness is labelled just above its top; the summary line sits at the
        // bottom centre and turns Hot for plate, row or rib fields.
        Text(g, "t = " + F(tp), X(0), Y(lay.Top) - 3, MomentHot ? Hot : Dim, ContentAlignment.BottomLeft);
        Text(g, $"PL {F(lay.N)}×{F(lay.B)}×{F(tp)},  {lay.Bolts} × M{F(c.BoltDiameter)}" +
            (c.FlangeRibs + c.WebRibs > 0 ? ",  ribs " + F(c.RibLength) + "×" + F(c.RibThickness) : ""),
            r.Left + r.Width / 2f, r.Bottom, MomentHot || RowsHot || RibsHot ? Hot : Dim, ContentAlignment.BottomCenter);
    }

    private void DrawMomentFront(Graphics g, Rectangle r)
    {
        // The plate seen along the beam: its outline, the beam's section over it, the ribs and the bolts.
        BeamConnection c = _c;
        // The plate seen along the beam: z runs across it, centred on the web, and y runs upward,
        // centred on the plate's middle as in the side view.
        ShapeData beam = _beam;
        ShapeData column = _col;
        DrawTitle(g, r, "The plate from the beam");
        var lay = ConnectionDesigner.MomentPlateLayout(c, beam, out _);
        // The column's flange width sets the horizontal extent, and the plate's width stands in
        // when no column is set.
        double heq = column != null ? column.B : lay.B;
        double wH = Math.Max(lay.B, heq) * 1.1;
        double wV = lay.N * 1.06;
        double mid = (lay.Top + lay.Bottom) / 2;
        // 110 px of horizontal margin leaves room for the column width label; the centre moves 10
        // px left.
        double scale = Math.Min((r.Width - 80 - 30) / wH, (r.Height - 80 - 14) / wV);
        if (scale <= 0) return;
        float cx = r.Left + r.Width / 2f - 10, cy = r.Top + 14 + (r.Height - 14) / 2f;
        Func<double, float> X = z => (float)(cx + z * scale);
        Func<double, float> Y = y => (float)(cy - (y - mid) * scale);

        // The column flange in dashes, except at an apex.
        if (!Apex)
            using (var pen = new Pen(Dim, 1f) { DashStyle = DashStyle.Dash })
                g.DrawRectangle(pen, X(-heq / 2), Y(mid + wV / 2), (float)(heq * scale), (float)(wV * scale));

        using (var fill = new SolidBrush(MomentHot ? Color.FromArgb(250, 205, 150) : PlateFill))
        using (var pen = new Pen(MomentHot ? Hot : Ink, MomentHot ? 2f : 1.3f))
        {
            // The plate's outline is drawn before the beam section, so the flanges and web lie
            // over it.
            var q = new RectangleF(X(-lay.B / 2), Y(lay.Top), (float)(lay.B * scale), (float)(lay.N * scale));
            g.FillRectangle(fill, q);
            g.DrawRectangle(pen, q.X, q.Y, q.Width, q.Height);
        }

        // The beam's flanges and web over the plate.
        using (var fill = new SolidBrush(SteelFill))
        using (var pen = new Pen(Ink, 1f))
        {
            foreach (int s in new[] { 1, -1 })
            {
                // Each flange is the beam's full width B, the top one down from H/2 and the bottom
                // one ending at -H/2.
                var f = new RectangleF(X(-beam.B / 2), Y(s > 0 ? beam.H / 2 : -beam.H / 2 + beam.Tf), (float)(beam.B * scale), (float)Math.Max(1.5, beam.Tf * scale));
                g.FillRectangle(fill, f);
                g.DrawRectangle(pen, f.X, f.Y, f.Width, f.Height);
            }
            var web = new RectangleF(X(-beam.Tw / 2), Y(beam.H / 2 - beam.Tf), (float)Math.Max(1.2, beam.Tw * scale), (float)((beam.H - 2 * beam.Tf) * scale));
            g.FillRectangle(fill, web);
            g.DrawRectangle(pen, web.X, web.Y, web.Width, web.Height);
        }

        // The ribs, where each one stands on the plate.
        using (var fill = new SolidBrush(RibsHot ? Color.FromArgb(245, 170, 90) : Color.FromArgb(120, 150, 195)))
        {
            // Ribs are at least 1.5 px thick on screen.
            double th = Math.Max(c.RibThickness, 1.5 / scale);
            // A flange rib stands at each z in FlangeRibZ, above the top flange from the plate top
            // down to H/2, or below the bottom flange from -H/2 down to the plate bottom, on the
            // sides the layout allows.
            foreach (double x in lay.FlangeRibZ)
                foreach (int s in new[] { 1, -1 })
                    if (s > 0 ? lay.RibTop : lay.RibBottom)
                        g.FillRectangle(fill, X(x - th / 2), Y(s > 0 ? lay.Top : -beam.H / 2), (float)(th * scale), (float)((s > 0 ? lay.Top - beam.H / 2 : -beam.H / 2 - lay.Bottom) * scale));
            // Web ribs are horizontal bands across the plate's full width, one at each y in
            // WebRibY.
            foreach (double y in lay.WebRibY)
                g.FillRectangle(fill, X(-lay.B / 2), Y(y + th / 2), (float)(lay.B * scale), (float)(th * scale));
        }

        // Bolts, each a hole cut by the standard cross.
        float bolt = (float)Math.Max(3, c.BoltDiameter / 2 * scale);
        // Every bolt of every row is drawn face-on at its z and the row's y, as a white disc with
        // the cross.
        using (var pen = new Pen(RowsHot ? Hot : BoltColor, RowsHot ? 2f : 1.4f))
        using (var fill = new SolidBrush(Color.White))
            foreach (ConnectionDesigner.BoltRow b in lay.Rows)
                foreach (double z in b.Z)
                {
                    float x = X(z), yy = Y(b.Y);
                    g.FillEllipse(fill, x - bolt, yy - bolt, 2 * bolt, 2 * bolt);
                    g.DrawEllipse(pen, x - bolt, yy - bolt, 2 * bolt, 2 * bolt);
                    g.DrawLine(pen, x - bolt * 0.6f, yy, x + bolt * 0.6f, yy);
                    g.DrawLine(pen, x, yy - bolt * 0.6f, x, yy + bolt * 0.6f);
                }

        // Dimensions: the plate's width, and the bolt pitches along a row.
        DimH(g, X(-lay.B / 2), X(lay.B / 2), Y(lay.Bottom) + 14, 10f, (c.LegColumn < lay.B - 1e-6 ? "B = " + F(lay.B) + " (= bf)" : "B = " + F(lay.B)), Hl("LegColumn"));
        // The pitches along a row are dimensioned only for the first row, and only when it has at
        // least two bolts, above the plate's top.
        if (lay.Rows.Count > 0 && lay.Rows[0].Z.Length > 1)
        {
            var row = lay.Rows[0];
            float by = Y(lay.Top) - 10;
            for (int i = 1; i < row.Z.Length; i++)
                DimH(g, X(row.Z[i - 1]), X(row.Z[i]), by, -8f, F(row.Z[i] - row.Z[i - 1]), Hl("BoltRowPitch"));
        }
        // The column flange width is labelled only when there is a column and the joint is not at
        // an apex.
        if (column != null && !Apex)
            Text(g, "column flange bf = " + F(heq), X(heq / 2), Y(mid + wV / 2) - 2, Dim, ContentAlignment.BottomRight);
    }

    /// <summary>A view's name, in bold at its top left.</summary>
    private void DrawTitle(Graphics g, Rectangle r, string t)
    {
        // A bold copy of the control's font is made and disposed for each title.
        using (var bold = new Font(Font, FontStyle.Bold))
            TextRenderer.DrawText(g, t, bold, new Point(r.Left + 2, r.Top), Ink);
    }

    /// <summary>A line of text, placed about the given point by its alignment.</summary>
    private void Text(Graphics g, string t, float x, float y, Color c, ContentAlignment a)
    {
        // Measures the text, then shifts it from the anchor by the alignment. For BottomCenter at
        // (100, 200) with text 60 × 14 px, it is drawn from (70, 186).
        Size s = TextRenderer.MeasureText(g, t, Font);
        float px = a is ContentAlignment.BottomRight or ContentAlignment.MiddleRight or ContentAlignment.TopRight ? x - s.Width
                 : a is ContentAlignment.BottomCenter or ContentAlignment.MiddleCenter or ContentAlignment.TopCenter ? x - s.Width / 2f : x;
        float py = a is ContentAlignment.BottomLeft or ContentAlignment.BottomCenter or ContentAlignment.BottomRight ? y - s.Height
                 : a is ContentAlignment.MiddleLeft or ContentAlignment.MiddleCenter or ContentAlignment.MiddleRight ? y - s.Height / 2f : y;
        TextRenderer.DrawText(g, t, Font, new Point((int)px, (int)py), c);
    }

    /// <summary>A horizontal dimension: the line with arrows, its ticks and its text.</summary>
    private void DimH(Graphics g, float x1, float x2, float y, float off, string text, bool hot)
    {
        // The sign of off picks the side: below zero the text sits above the line, otherwise below
        // it.
        Color ink = hot ? Hot : Dim;
        using (var pen = new Pen(ink, hot ? 1.6f : 1f))
        {
            // Arrowheads are added only when the line is longer than 8 px, so short dimensions are
            // not covered by their arrows; the end ticks use the same colour at alpha 120.
            if (Math.Abs(x2 - x1) > 8) { pen.CustomStartCap = new AdjustableArrowCap(3, 4); pen.CustomEndCap = new AdjustableArrowCap(3, 4); }
            g.DrawLine(pen, x1, y, x2, y);
        }
        using (var pen = new Pen(Color.FromArgb(120, ink), 0.8f))
        { g.DrawLine(pen, x1, y - 4, x1, y + 4); g.DrawLine(pen, x2, y - 4, x2, y + 4); }
        Text(g, text, (x1 + x2) / 2, off < 0 ? y - 1 : y + 1, ink, off < 0 ? ContentAlignment.BottomCenter : ContentAlignment.TopCenter);
    }

    /// <summary>A vertical dimension: the line with arrows, its ticks and its text.</summary>
    private void DimV(Graphics g, float x, float y1, float y2, float off, string text, bool hot)
    {
        // Below zero, off puts the text left of the line, aligned to its right; otherwise it goes
        // to the right, and in both cases it is centred between the two ends.
        Color ink = hot ? Hot : Dim;
        using (var pen = new Pen(ink, hot ? 1.6f : 1f))
        {
            if (Math.Abs(y2 - y1) > 8) { pen.CustomStartCap = new AdjustableArrowCap(3, 4); pen.CustomEndCap = new AdjustableArrowCap(3, 4); }
            g.DrawLine(pen, x, y1, x, y2);
        }
        using (var pen = new Pen(Color.FromArgb(120, ink), 0.8f))
        { g.DrawLine(pen, x - 4, y1, x + 4, y1); g.DrawLine(pen, x - 4, y2, x + 4, y2); }
        Text(g, text, x + (off < 0 ? -4 : 4), (y1 + y2) / 2, ink, off < 0 ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft);
    }

    /// <summary>
    /// Rounds to at most one decimal and always uses a dot as the separator, so 12.34 gives "12.3"
    /// and 8 gives "8", whatever the user's culture.
    /// </summary>
    private static string F(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);
}
