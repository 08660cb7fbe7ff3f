/*
 * Draws a to-scale preview of a column base plate, with a plan on the left 60% of the control and
 * a section on the rest. Show supplies the plate, the column shape and a label, and Highlight
 * names the property being edited. Both trigger a repaint. OnPaint lays out the two views, and
 * each view fits its own scale factor k to its rectangle. Each view then draws through local
 * lambdas that map model coordinates to pixels, with Y flipped so that model up is screen up. Rod
 * positions and stiffener lines come from BasePlateDesigner in both views. A shared Hl check turns
 * the dimensions tied to the edited property orange.
 */
using System.Drawing.Drawing2D;
using System.Globalization;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Plan and section view of the selected node's base plate, drawn (not rendered) to dimension:
/// the plan shows the plate, the pedestal behind it, the anchor-bolt grid and its dimensions;
/// the section cuts through the centre rod — plate, pedestal, grout, bolt in embedment and the
/// column above — with the plate thickness dimensioned.
/// </summary>
public sealed class BasePlatePreview : Control
{
    /// <summary>
    /// Palette shared by every drawing method; Hot replaces the normal colour of whatever the
    /// current Highlight refers to.
    /// </summary>
    static readonly System.Drawing.Color Ink = System.Drawing.Color.FromArgb(45, 55, 72),
        Dim = System.Drawing.Color.FromArgb(90, 100, 115), Hot = System.Drawing.Color.FromArgb(230, 120, 20),
        PlateFill = System.Drawing.Color.FromArgb(220, 228, 240), SteelFill = System.Drawing.Color.FromArgb(150, 172, 205),
        RodColor = System.Drawing.Color.FromArgb(192, 57, 43), ConcreteFill = System.Drawing.Color.FromArgb(225, 225, 228),
        RibFill = System.Drawing.Color.FromArgb(120, 150, 195);

    /// <summary>
    /// Null until Show is called; OnPaint draws only a hint text while it is null, and the drawing
    /// methods dereference it with ! on that basis.
    /// </summary>
    BasePlate? _plate;
    /// <summary>
    /// Optional column shape; when null the column outline, rib lines and geometry check fall back
    /// or are skipped.
    /// </summary>
    ShapeData? _shape;
    /// <summary>
    /// Both kept non-null: Show and the Highlight setter turn null into "".
    /// </summary>
    string _sectionName = "", _highlight = "";

    /// <summary>
    /// DoubleBuffered avoids flicker, and ResizeRedraw is needed because every position and scale
    /// is derived from ClientSize.
    /// </summary>
    public BasePlatePreview()
    {
        DoubleBuffered = true;
        ResizeRedraw = true;
        BackColor = System.Drawing.Color.White;
        Font = new System.Drawing.Font("Segoe UI", 8.25f);
    }

    /// <summary>
    /// Replaces the whole displayed state at once and requests a repaint; nothing is drawn until
    /// the next paint.
    /// </summary>
    public void Show(BasePlate plate, ShapeData? shape, string sectionName)
    {
        _plate = plate;
        _shape = shape;
        _sectionName = sectionName ?? "";
        Invalidate();
    }

    /// <summary>The property whose value is being edited — its dimensions are drawn in orange.</summary>
    public string Highlight { get => _highlight; set { _highlight = value ?? ""; Invalidate(); } }

    /// <summary>
    /// True when any given property name equals the current highlight exactly (ordinal,
    /// case-sensitive); with an empty highlight no real property name matches.
    /// </summary>
    bool Hl(params string[] names)
    {
        foreach (string n in names) if (string.Equals(n, _highlight, StringComparison.Ordinal)) return true;
        return false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        g.Clear(BackColor);
        // Without a plate, neither view can be computed, so only the prompt is shown.
        if (_plate == null)
        {
            TextRenderer.DrawText(g, "Select a node with a base plate (or click Add plate) to see it here.",
                Font, ClientRectangle, Dim, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            return;
        }

        // Example: w = 500 gives plan = (4, 4, 292, h-8), plan.Right = 296, and section x = 304
        // with width 500-296-12 = 192.
        int w = ClientSize.Width, h = ClientSize.Height;
        var plan = new Rectangle(4, 4, (int)(w * 0.6) - 8, h - 8);
        var section = new Rectangle(plan.Right + 8, 4, w - plan.Right - 12, h - 8);
        DrawPlan(g, plan);
        DrawSection(g, section);

        // The geometry check needs the column shape, so with no shape no warning is shown; the
        // warning box is painted last, over the top of both views.
        string problem = _shape != null ? BasePlateDesigner.GeometryProblem(_plate, _shape) : null;
        if (problem != null)
        {
            var box = new Rectangle(8, 20, w - 16, 44);
            using var fill = new SolidBrush(System.Drawing.Color.FromArgb(235, 255, 240, 235));
            g.FillRectangle(fill, box);
            TextRenderer.DrawText(g, "Not designed: " + problem, Font, box, System.Drawing.Color.Firebrick,
                TextFormatFlags.WordBreak);
        }
    }

    /// <summary>The plan: the column, the plate and the centre-line bolt grid, with the
    /// dimensions between rows and lines and along the column.</summary>
    void DrawPlan(Graphics g, Rectangle r)
    {
        // pw and pb are the overall footprint, the larger of plate and pedestal in each direction,
        // so the scale fits whichever is bigger.
        BasePlate plate = _plate!;
        double pw = Math.Max(plate.N, plate.PedestalN), pb = Math.Max(plate.B, plate.PedestalB);
        // Pixel margins around the drawing area: west holds the B dimension, east the rod pitch
        // chain (plus room when a pedestal B dimension is added).
        const float marginW = 46;                                  
        float marginE = 52 + (plate.PedestalB > 0 ? 36 : 0);       
        // Despite the names, marginS is reserved above the drawing on screen (cy starts from r.Top
        // + marginS) and marginN below it, where the N dimension and the bolt and rib notes sit;
        // marginS grows when a pedestal N dimension is drawn up there.
        float marginS = 44 + (plate.PedestalN > 0 ? 22 : 0);    
        float marginN = 64;                                        // title
        // One uniform scale for both directions. Example: 202 px free width over pw = 400 gives
        // 0.505, and 142 px free height over pb = 400 gives 0.355, so k = 0.355 px per unit. A
        // rectangle too small for the margins gives k <= 0 and nothing is drawn.
        double k = Math.Min((r.Width - marginW - marginE) / pw,
                            (r.Height - marginS - marginN) / pb);
        if (k <= 0) return;
        float cx = r.Left + marginW + (r.Width - marginW - marginE) / 2;
        float cy = r.Top + marginS + (r.Height - marginS - marginN) / 2;
        // Model origin is the plate centre; x runs along N to the right, y along B upward, hence
        // the minus in Y.
        System.Func<double, float> X = x => (float)(cx + x * k), Y = y => (float)(cy - y * k);

        DrawTitle(g, r, "Plan");

        if (plate.PedestalN > 0 || plate.PedestalB > 0)
        {
            // A pedestal smaller than the plate in one direction is drawn at least plate size
            // there.
            double pedW = Math.Max(plate.N, plate.PedestalN), pedB = Math.Max(plate.B, plate.PedestalB);
            using var ped = new Pen(Hl("PedestalN", "PedestalB") ? Hot : Dim, 1.2f) { DashStyle = DashStyle.Dash };
            using var pf = new SolidBrush(ConcreteFill);
            var pr = new RectangleF(X(-pedW / 2), Y(pedB / 2), (float)(pedW * k), (float)(pedB * k));
            g.FillRectangle(pf, pr);
            g.DrawRectangle(ped, pr.X, pr.Y, pr.Width, pr.Height);
        }

        var plateRect = new RectangleF(X(-plate.N / 2), Y(plate.B / 2), (float)(plate.N * k), (float)(plate.B * k));
        using (var pf = new SolidBrush(PlateFill)) g.FillRectangle(pf, plateRect);
        using (var pen = new Pen(Hl("Tp", "PlateFy", "PlateFu") ? Hot : Ink, 1.6f))
            g.DrawRectangle(pen, plateRect.X, plateRect.Y, plateRect.Width, plateRect.Height);

        DrawColumnPlan(g, X, Y, k);
        string ribs = DrawRibsPlan(g, X, Y, k);

        string layoutNote = "";
        // Each row has an X offset and an array of Z positions along B; the plan dimensions below
        // read rows[0] and rows[^1] as the rows nearest each edge.
        var rows = BasePlateDesigner.RodLayout(plate, out layoutNote);
        // Rod radius in pixels, never under 3 so small rods stay visible at low scale.
        float dr = (float)Math.Max(3, plate.RodDiameter / 2 * k);
        bool hotRod = Hl("RodDiameter", "Grade", "RodRows", "RodPitch");
        using var rodP = new Pen(hotRod ? Hot : RodColor, hotRod ? 2 : 1.4f);
        using var holeB = new SolidBrush(System.Drawing.Color.White);
        int bolts = 0;
        // Each rod is a white hole, its circle and a cross at 60% of the radius; the count feeds
        // the bolt label at the bottom.
        foreach (var row in rows)
            foreach (double z in row.Z)
            {
                float x = X(row.X), y = Y(z);
                g.FillEllipse(holeB, x - dr, y - dr, 2 * dr, 2 * dr);
                g.DrawEllipse(rodP, x - dr, y - dr, 2 * dr, 2 * dr);
                g.DrawLine(rodP, x - dr * 0.6f, y, x + dr * 0.6f, y);
                g.DrawLine(rodP, x, y - dr * 0.6f, x, y + dr * 0.6f);
                bolts++;
            }

        // Dimensions of the plate (around it) …
        float plateBottom = Y(-pb / 2) + 16, plateLeft = X(-pw / 2) - 16;
        // The overall N and B dimensions sit outside the footprint (16 px past the larger of plate
        // and pedestal), left and below.
        DimH(g, X(-plate.N / 2), X(plate.N / 2), plateBottom, 12, "N = " + F(plate.N), Hl("N"));
        DimV(g, plateLeft, Y(plate.B / 2), Y(-plate.B / 2), -12, "B = " + F(plate.B), Hl("B"));

        // … and of the bolt grid (inside, so the two don't collide).
        float gridBottom = Y(plate.B / 2) - 12;
        if (rows.Count >= 2)
        {
            DimH(g, X(-plate.N / 2), X(rows[0].X), gridBottom, -10, F(plate.N / 2 + rows[0].X), Hl("RowSpacing", "N"));
            if (rows.Count <= 8)
            {
                for (int i = 1; i < rows.Count; i++)
                    DimH(g, X(rows[i - 1].X), X(rows[i].X), gridBottom, -10, F(rows[i].X - rows[i - 1].X), Hl("RowSpacing"));
                DimH(g, X(rows[^1].X), X(plate.N / 2), gridBottom, -10, F(plate.N / 2 - rows[^1].X), Hl("RowSpacing", "N"));
            }
            else DimH(g, X(rows[0].X), X(rows[^1].X), gridBottom, -10, $"{rows.Count - 1} spaces", Hl("RowSpacing"));
        }
        // The pitch chain along B is taken from the last row only and drawn 14 px right of the
        // plate. Example: B = 300, Z = -100, 0, 100 gives 50, 100, 100, 50 from top to bottom.
        // Past 6 rods the middle collapses to "n × pitch", using the first pitch.
        if (rows.Count > 0 && rows[^1].Z.Length >= 2)
        {
            var row = rows[^1];        // a worked row: its end rod and the pitches along the column
            float rightOut = X(plate.N / 2) + 14;
            double topZ = row.Z[^1];
            DimV(g, rightOut, Y(plate.B / 2), Y(topZ), 10, F(plate.B / 2 - topZ), Hl("RodPitch", "B"));
            if (row.Z.Length <= 6)
                for (int i = row.Z.Length - 1; i > 0; i--)
                    DimV(g, rightOut, Y(row.Z[i]), Y(row.Z[i - 1]), 10, F(row.Z[i] - row.Z[i - 1]), Hl("RodPitch"));
            else DimV(g, rightOut, Y(topZ), Y(row.Z[0]), 10, $"{row.Z.Length - 1} × {F(row.Z[1] - row.Z[0])}", Hl("RodPitch"));
            DimV(g, rightOut, Y(row.Z[0]), Y(-plate.B / 2), 10, F(plate.B / 2 + row.Z[0]), Hl("RodPitch", "B"));
        }

        // Dash-dot centre lines through the origin, inset 2 px so they stop inside the plate
        // outline.
        using (var axis = new Pen(System.Drawing.Color.FromArgb(170, 175, 185), 1) { DashStyle = DashStyle.DashDot })
        {
            g.DrawLine(axis, X(-plate.N / 2) + 2, cy, X(plate.N / 2) - 2, cy);
            g.DrawLine(axis, cx, Y(plate.B / 2) + 2, cx, Y(-plate.B / 2) - 2);
        }
        // The pedestal N dimension goes above the plate, at whichever is higher of just above the
        // pedestal and 20 px above the grid chain, so they don't overlap.
        if (plate.PedestalN > 0)
            DimH(g, X(-pw / 2), X(pw / 2), Math.Min(Y(pb / 2) - 6, gridBottom - 20), -12, "pedestal " + F(pw), Hl("PedestalN"));
        // The pedestal B dimension is kept at least 46 px right of the plate to clear the rod
        // pitch chain.
        if (plate.PedestalB > 0)
            DimV(g, Math.Max(X(pw / 2) + 6, X(plate.N / 2) + 46), Y(pb / 2), Y(-pb / 2), 12, "pedestal " + F(pb), Hl("PedestalB"));

        Text(g, "y (N) → Mz", r.Right - 2, r.Top, Dim, ContentAlignment.TopRight);
        Text(g, $"{bolts} × M{F(plate.RodDiameter)}  {DescribedEnumConverter.Text(plate.Grade)}",
            r.Left + r.Width / 2f, r.Bottom, hotRod ? Hot : RodColor, ContentAlignment.BottomCenter);
        // DrawRibsPlan returns null when no stiffener lines exist, so the rib note line is only
        // drawn when ribs were laid.
        if (ribs != null)
            Text(g, ribs, r.Left + r.Width / 2f, r.Bottom - 17, RibHot ? Hot : Dim, ContentAlignment.BottomCenter);
    }

    /// <summary>The column in plan — flanges left and right, web across the middle.</summary>
    void DrawColumnPlan(Graphics g, System.Func<double, float> X, System.Func<double, float> Y, double k)
    {
        // Shapes other than I, hollow rectangular and hollow circular draw no column, but the weld
        // highlight below still runs.
        ShapeData? s = _shape;
        if (s == null) return;
        using var st = new SolidBrush(SteelFill);
        using var ln = new Pen(Ink, 1);
        switch (s.Shape)
        {
            case SectionShape.WideFlange:
                // Column depth H runs along x, so the flanges stand at x = ±H/2 on the left and
                // right; pixel minimums (1.5 for flanges, 1.2 for web) keep thin parts visible.
                var fTop = new RectangleF(X(-s.H / 2), Y(s.B / 2), (float)Math.Max(1.5, s.Tf * k), (float)(s.B * k));
                var fBot = new RectangleF(X(s.H / 2 - s.Tf), Y(s.B / 2), (float)Math.Max(1.5, s.Tf * k), (float)(s.B * k));
                var web = new RectangleF(X(-s.H / 2 + s.Tf), Y(s.Tw / 2), (float)((s.H - 2 * s.Tf) * k), (float)Math.Max(1.2, s.Tw * k));
                foreach (var part in new[] { fTop, fBot, web })
                { g.FillRectangle(st, part); g.DrawRectangle(ln, part.X, part.Y, part.Width, part.Height); }
                break;
            case SectionShape.HollowRect:
                // The wall is drawn as one thick pen stroke along the wall's centre line, inset
                // T/2, so the stroke width T fills exactly from outer face inward; the outer
                // outline is drawn on top.
                using (var wt = new Pen(SteelFill, (float)Math.Max(2, s.T * k)))
                    g.DrawRectangle(wt, X(-s.H / 2 + s.T / 2), Y(s.B / 2 - s.T / 2),
                        (float)((s.H - s.T) * k), (float)((s.B - s.T) * k));
                g.DrawRectangle(ln, X(-s.H / 2), Y(s.B / 2), (float)(s.H * k), (float)(s.B * k));
                break;
            case SectionShape.HollowCircle:
                // rm is the radius to the mid-wall, (D - T) / 2, for the same centred-stroke
                // reason.
                float rm = (float)((s.D - s.T) / 2 * k);
                using (var wt = new Pen(SteelFill, (float)Math.Max(2, s.T * k)))
                    g.DrawEllipse(wt, X(0) - rm, Y(0) - rm, 2 * rm, 2 * rm);
                float ro = (float)(s.D / 2 * k);
                g.DrawEllipse(ln, X(0) - ro, Y(0) - ro, 2 * ro, 2 * ro);
                break;
        }
        if (Hl("Weld", "Fexx"))   // highlight the outline the fillet weld is laid on
        {
            using var hot = new Pen(Hot, 2);
            // For a circular hollow section both extents are D; otherwise H along x and B along y,
            // the outer outline the weld follows.
            double mo = s.Shape == SectionShape.HollowCircle ? s.D : s.H,
                   to = s.Shape == SectionShape.HollowCircle ? s.D : s.B;
            if (s.Shape == SectionShape.HollowCircle)
                g.DrawEllipse(hot, X(-mo / 2), Y(mo / 2), (float)(mo * k), (float)(mo * k));
            else
                g.DrawRectangle(hot, X(-mo / 2), Y(to / 2), (float)(mo * k), (float)(to * k));
        }
    }

    bool RibHot => Hl("FlangeStiffeners", "FlangePitch", "WebStiffenerCount", "WebPitch", "StiffenerHeight", "StiffenerThickness", "StiffenerWeld");

    /// <summary>The stiffeners in plan, drawn as squared-ended bars the thickness of the
    /// stiffener; their height is dimensioned in the section. Returns the note of what was
    /// laid, for the bottom line.</summary>
    string DrawRibsPlan(Graphics g, System.Func<double, float> X, System.Func<double, float> Y, double k)
    {
        BasePlate plate = _plate!;
        var lines = BasePlateDesigner.StiffenerLines(plate, _shape);
        if (lines.Count == 0) return null!;
        bool hot = RibHot;
        // Half the bar width in model units; the floor of 1.5 / k keeps bars at least 1.5 px wide
        // on screen.
        double half = Math.Max(plate.StiffenerThickness, 1.5 / k) / 2;
        using var fill = new SolidBrush(hot ? System.Drawing.Color.FromArgb(245, 170, 90) : RibFill);
        using var line = new Pen(hot ? Hot : Ink, hot ? 1.6f : 1);
        // Each line is {x1, y1, x2, y2} in plan; zero-length lines are skipped since they have no
        // direction to offset across.
        foreach (var l in lines)
        {
            double dx = l[2] - l[0], dy = l[3] - l[1], len = Math.Sqrt(dx * dx + dy * dy);
            if (len <= 0) continue;
            // Unit normal (-dy, dx) scaled by half. Example: a line from (0,0) to (100,0) gives px
            // = 0, py = half, so the quad is the line shifted ±half in y.
            double px = -dy / len * half, py = dx / len * half;     // across the bar, in plan
            var quad = new[]
            {
                new PointF(X(l[0] + px), Y(l[1] + py)), new PointF(X(l[2] + px), Y(l[3] + py)),
                new PointF(X(l[2] - px), Y(l[3] - py)), new PointF(X(l[0] - px), Y(l[1] - py)),
            };
            g.FillPolygon(fill, quad);
            g.DrawPolygon(line, quad);
        }
        return $"{lines.Count} ribs {F(plate.StiffenerHeight)} × {F(plate.StiffenerThickness)}, s = {F(plate.StiffenerWeld)}";
    }

    /// <summary>The cut through the plate's centre rod: pedestal, grout, plate, column.</summary>
    void DrawSection(Graphics g, Rectangle r)
    {
        BasePlate plate = _plate!;
        DrawTitle(g, r, "Section");

        // Column depth in the section is D for circular sections, otherwise H; without a shape a
        // nominal 0.6 N is used.
        double colH = _shape != null ? (_shape.Shape == SectionShape.HollowCircle ? _shape.D : _shape.H) : plate.N * 0.6;
        double pw = Math.Max(plate.N, plate.PedestalN) * 1.0;     // pedestal width that fits the sheet
        // Vertical extent: the column above, then plate, grout and pedestal.
        double zTop = 0.45 * plate.N, grout = 0.05 * plate.N, showSlab = 0.65 * plate.N;
        double pt = Math.Max(plate.Tp, 0.035 * plate.N);
        double total = zTop + pt + grout + showSlab;
        // 60 px of width and 54 px of height are left for labels and the title; k <= 0 aborts the
        // view.
        double k = Math.Min((r.Width - 60) / pw, (r.Height - 30 - 24) / total);
        if (k <= 0) return;
        float cx = r.Left + r.Width / 2f;
        float top = r.Top + 22;
        System.Func<double, float> X = x => (float)(cx + x * k);
        // Screen y of each layer boundary, top to bottom: slabTop (plate top), slabBot (plate
        // bottom), slabBotOuter (grout bottom), pedBot (pedestal bottom).
        float slabTop = top + (float)(zTop * k), slabBot = slabTop + (float)(pt * k),
              slabBotOuter = slabBot + (float)(grout * k), pedBot = slabBotOuter + (float)(showSlab * k);

        // Pedestal and grout drawn behind (they are bigger than the steel).
        using (var gr = new SolidBrush(ConcreteFill))
        using (var grOut = new Pen(Hl("Concrete", "PedestalN", "PedestalB") ? Hot : Dim, 1.2f))
        {
            var pedRect = new RectangleF(X(-pw / 2), slabBotOuter, (float)(pw * k), pedBot - slabBotOuter);
            g.FillRectangle(gr, pedRect);
            g.DrawRectangle(grOut, pedRect.X, pedRect.Y, pedRect.Width, pedRect.Height);
        }
        // Grout spans the plate width between plate underside and pedestal top.
        using (var hatch = new HatchBrush(HatchStyle.DottedGrid, System.Drawing.Color.FromArgb(170, 170, 175), System.Drawing.Color.FromArgb(240, 240, 242)))
            g.FillRectangle(hatch, X(-plate.N / 2), slabBot, (float)(plate.N * k), slabBotOuter - slabBot);
        Text(g, "grout", X(-plate.N / 2) - 3, (slabBot + slabBotOuter) / 2, Dim, ContentAlignment.MiddleRight);
        Text(g, "concrete " + F(plate.Concrete) + " MPa", cx, pedBot - 4, Hl("Concrete") ? Hot : Dim, ContentAlignment.BottomCenter);

        // Anchor rods, one per row, in embedment: the nut above the plate, the plate washer
        // near the bottom of the pedestal.
        string layoutNote = "";
        var rows = BasePlateDesigner.RodLayout(plate, out layoutNote);
        // Offset of the last row, used for the centre-to-row dimension at the end.
        double maxOffset = rows.Count > 0 ? rows[^1].X : 0;
        bool hotRod = Hl("RodDiameter", "Grade", "RodRows", "RowSpacing");
        float rodW = (float)Math.Max(2.5, plate.RodDiameter * k);
        // Rods are drawn before the plate so the plate covers their middle. Each rod runs from 1.4
        // rod widths above the plate down to 12% of the shown pedestal above its bottom, where the
        // washer sits.
        using (var rod = new SolidBrush(hotRod ? Hot : RodColor))
            foreach (var row in rows)
            {
                float rx = X(row.X);
                g.FillRectangle(rod, rx - rodW / 2, slabTop - rodW * 1.4f, rodW, (pedBot - slabTop - (float)(0.12 * showSlab * k)) + rodW * 1.4f);
                g.FillRectangle(rod, rx - rodW * 1.1f, slabTop - rodW * 0.9f, rodW * 2.2f, rodW * 0.9f);                 // nut
                g.FillRectangle(rod, rx - rodW * 1.3f, pedBot - (float)(0.12 * showSlab * k) - rodW * 0.8f, rodW * 2.6f, rodW * 0.8f); // plate washer
            }

        // The plate, drawn over the ends of the rods.
        bool hotPlate = Hl("Tp", "PlateFy", "PlateFu");
        using (var pf = new SolidBrush(PlateFill))
        using (var pen = new Pen(hotPlate ? Hot : Ink, hotPlate ? 2f : 1.4f))
        {
            var plateRect = new RectangleF(X(-plate.N / 2), slabTop, (float)(plate.N * k), slabBot - slabTop);
            g.FillRectangle(pf, plateRect);
            g.DrawRectangle(pen, plateRect.X, plateRect.Y, plateRect.Width, plateRect.Height);
        }

        // The column: two flanges above the plate, joined to it by the weld fillets.
        using (var sp = new SolidBrush(SteelFill))
        using (var sp2 = new Pen(Ink, 1.2f))
        {
            // Wall thickness is the larger of Tf and T (the shapes use one or the other), falling
            // back to 15 units, and never under 2.5 px; only the two outer walls are drawn.
            float webW = (float)Math.Max(2.5, (_shape != null ? Math.Max(_shape.Tf, _shape.T) : 15) * k);
            float colLeft = X(-colH / 2), colRight = X(colH / 2);
            g.FillRectangle(sp, colLeft, top, webW, slabTop - top);
            g.DrawRectangle(sp2, colLeft, top, webW, slabTop - top);
            g.FillRectangle(sp, colRight - webW, top, webW, slabTop - top);
            g.DrawRectangle(sp2, colRight - webW, top, webW, slabTop - top);
            if (_shape == null || _shape.Shape == SectionShape.WideFlange)
            {
                using var web = new Pen(System.Drawing.Color.FromArgb(120, Ink), 1) { DashStyle = DashStyle.Dash };
                g.DrawLine(web, cx, top, cx, slabTop);                                 // web of the I
            }

            bool weldHot = Hl("Weld", "Fexx"); // highlight the weld leg when editing it
            // Weld leg is drawn 1.6 times its scaled size, at least 4 px.
            float leg = (float)Math.Max(4, plate.Weld * k * 1.6);
            using var weld = new SolidBrush(weldHot ? Hot : Ink);
            // Each pair is {x, direction}: the outer faces get triangles pointing outward, the
            // inner faces inward, giving a fillet on both sides of each wall.
            foreach (var corner in new[] { new[] { colLeft, -1f }, new[] { colLeft + webW, 1f },
                                           new[] { colRight - webW, -1f }, new[] { colRight, 1f } })
                g.FillPolygon(weld, new[] { new PointF(corner[0], slabTop), new PointF(corner[0] + corner[1] * leg, slabTop),
                                            new PointF(corner[0], slabTop - leg) });
            Text(g, "s = " + F(plate.Weld), colRight + leg + 3, slabTop - leg - 2, weldHot ? Hot : Dim, ContentAlignment.BottomLeft);
        }

        // Ribs go last among the shapes so they sit over the column walls; the column top (top)
        // caps their height.
        DrawRibsSection(g, X, k, slabTop, top);

        Text(g, _sectionName, X(colH / 2) + 4, top + 2, Dim, ContentAlignment.TopLeft);

        // Plate thickness (Tp).
        DimV(g, X(plate.N / 2) + 8, slabTop, slabBot, 8, "tp = " + F(plate.Tp), hotPlate, false);
        // Centre to the outermost rod row.
        if (maxOffset > 0) DimH(g, X(0), X(maxOffset), slabBotOuter + 12, 0, "f = " + F(maxOffset), Hl("RowSpacing"));
    }

    /// <summary>The stiffener ribs in the section — a band along each flange and a bar for each
    /// rib up the web — with the height dimensioned beside the first.</summary>
    void DrawRibsSection(Graphics g, System.Func<double, float> X, double k, float yTop, float yMax)
    {
        BasePlate plate = _plate!;
        var lines = BasePlateDesigner.StiffenerLines(plate, _shape);
        if (lines.Count == 0) return;
        bool hot = RibHot;
        // Pixel height of the ribs, clipped to stop 2 px below the column top (yMax) so they never
        // rise past it.
        float h = (float)(plate.StiffenerHeight * k);
        float draw = Math.Min(h, yTop - yMax - 2);              // never above the column top
        float band = Math.Max(4, 0.3f * draw);                  // the band across the flange, drawn light

        using var fill = new SolidBrush(hot ? System.Drawing.Color.FromArgb(245, 170, 90) : RibFill);
        using var line = new Pen(hot ? Hot : Ink, hot ? 1.6f : 1);
        foreach (var l in lines)
        {
            double run = Math.Abs(l[2] - l[0]), rise = Math.Abs(l[3] - l[1]);
            // A line counts as a flange band when its x-run exceeds a fifth of its y-rise and one
            // unit. Example: (0,-100) to (0,100) has run 0, so it is drawn as a web rib bar at
            // X(0).
            if (run > 0.2 * rise && run > 1)      // along the flanges: a light band on each flange
            {                                     // (length along x, height up), squared ends
                // The band's left edge rises to full rib height and its right edge only to the
                // band height of at least 4 px.
                float left = X(l[0]), right = X(l[2]);
                var band_ = new[]
                {
                    new PointF(left, yTop), new PointF(left, yTop - draw),
                    new PointF(right, yTop - band), new PointF(right, yTop),   // top edge slopes to the band
                };
                g.FillPolygon(fill, band_);
                g.DrawPolygon(line, band_);
            }
            else                                  // up the web — the rib proper
            {
                float x = X(l[0]);
                float w = (float)Math.Max(2, plate.StiffenerThickness * k);
                g.FillRectangle(fill, x - w / 2, yTop - draw, w, draw);
                g.DrawRectangle(line, x - w / 2, yTop - draw, w, draw);
            }
        }

        // The height, to one side of the first rib, rising from the flange.
        double[] first = lines[0];
        // The height dimension is placed 6 px right of the first line's larger x end.
        float wx = X(Math.Max(first[0], first[2]));
        DimV(g, wx + 6, yTop - draw, yTop, 6, "h = " + F(plate.StiffenerHeight), hot);
    }
    /// <summary>
    /// Bold title at the top-left corner of a view's rectangle.
    /// </summary>
    void DrawTitle(Graphics g, Rectangle r, string t)
    {
        using var f = new System.Drawing.Font(Font, FontStyle.Bold);
        TextRenderer.DrawText(g, t, f, new System.Drawing.Point(r.Left + 2, r.Top), Ink);
    }

    /// <summary>
    /// Turns an anchor point plus alignment into a top-left corner. Example: BottomCenter at (150,
    /// 200) with text 40 × 14 px draws at (130, 186).
    /// </summary>
    void Text(Graphics g, string t, float x, float y, System.Drawing.Color c, ContentAlignment a)
    {
        Size s = TextRenderer.MeasureText(g, t, Font);
        float fx = a is ContentAlignment.TopRight or ContentAlignment.MiddleRight or ContentAlignment.BottomRight ? x - s.Width
                 : a is ContentAlignment.TopCenter or ContentAlignment.MiddleCenter or ContentAlignment.BottomCenter ? x - s.Width / 2f : x;
        float fy = a is ContentAlignment.MiddleLeft or ContentAlignment.MiddleRight or ContentAlignment.MiddleCenter ? y - s.Height / 2f
                 : a is ContentAlignment.BottomLeft or ContentAlignment.BottomRight or ContentAlignment.BottomCenter ? y - s.Height : y;
        TextRenderer.DrawText(g, t, Font, new System.Drawing.Point((int)fx, (int)fy), c);
    }

    /// <summary>A horizontal dimension line at height y, tick ends, value centred above or below.</summary>
    void DimH(Graphics g, float x1, float x2, float y, float off, string text, bool hot)
    {
        var col = hot ? Hot : Dim;
        // Short extension ticks (±4 px) mark both ends; arrow caps sit on the line itself.
        using (var p = new Pen(col, hot ? 1.6f : 1) { CustomStartCap = new AdjustableArrowCap(3, 4), CustomEndCap = new AdjustableArrowCap(3, 4) })
            g.DrawLine(p, x1, y, x2, y);
        using (var ext = new Pen(System.Drawing.Color.FromArgb(120, col), 0.8f))
        { g.DrawLine(ext, x1, y - 4, x1, y + 4); g.DrawLine(ext, x2, y - 4, x2, y + 4); }
        Text(g, text, (x1 + x2) / 2, off < 0 ? y - 1 : y + 1, col, off < 0 ? ContentAlignment.BottomCenter : ContentAlignment.TopCenter);
    }

    /// <summary>A vertical dimension line at x. The label is read vertically when the segment is
    /// long — as on a machine drawing — or horizontally where it is short.</summary>
    void DimV(Graphics g, float x, float y1, float y2, float off, string text, bool hot, bool vertical = true)
    {
        var col = hot ? Hot : Dim;
        using (var p = new Pen(col, hot ? 1.6f : 1))
        {
            // Arrow caps only when the span exceeds 8 px, so very short segments aren't filled by
            // arrowheads.
            if (Math.Abs(y2 - y1) > 8)
            { p.CustomStartCap = new AdjustableArrowCap(3, 4); p.CustomEndCap = new AdjustableArrowCap(3, 4); }
            g.DrawLine(p, x, y1, x, y2);
        }
        using (var ext = new Pen(System.Drawing.Color.FromArgb(120, col), 0.8f))
        { g.DrawLine(ext, x - 4, y1, x + 4, y1); g.DrawLine(ext, x - 4, y2, x + 4, y2); }
        float mid = (y1 + y2) / 2;
        // Text is rotated only when allowed and when the span is longer than the label's width
        // plus 6 px. Otherwise it is written horizontally beside the line, on the side given by
        // the sign of off.
        if (vertical && Math.Abs(y2 - y1) > TextRenderer.MeasureText(text, Font).Width + 6)
        {
            // The graphics state is saved and restored so the translate and rotate apply only to
            // this label.
            var state = g.Save();
            g.TranslateTransform(x + (off < 0 ? -3 : 3), mid);
            // Rotating by -90° makes the text read bottom to top; the label is centred on the
            // segment's midpoint.
            g.RotateTransform(-90);
            SizeF s = g.MeasureString(text, Font);
            using var b = new SolidBrush(col);
            g.DrawString(text, Font, b, -s.Width / 2, off < 0 ? -s.Height : 0);   // reads bottom-to-top
            g.Restore(state);
        }
        else Text(g, text, x + (off < 0 ? -4 : 4), mid, col, off < 0 ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft);
    }

    /// <summary>
    /// At most one decimal, always with a dot as separator whatever the UI culture. Example: 12.345
    /// gives "12.3" and 400 gives "400".
    /// </summary>
    static string F(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);
}
