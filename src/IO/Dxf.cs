/*
 * Converts a structural model to and from ASCII DXF text. Export first scans members and areas for
 * layer names. It then writes the HEADER, TABLES, an empty BLOCKS section and ENTITIES through
 * DxfWriter, scaling every coordinate from metres into the chosen unit. Import runs in two stages.
 * Read splits the text into code/value pairs, finds the units and walks the ENTITIES section into
 * flat Piece records in world coordinates. Import then maps each piece onto the chosen plane and
 * unit and builds nodes, lines, arcs and areas. The OCS helpers and BulgeMid serve both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.IO;

/// <summary>AutoCAD DXF (ASCII) support. The reader turns the ENTITIES section into model nodes,
/// lines, arcs and areas. The writer uses R12 (AC1009).
///
/// Units. The file's $INSUNITS is reported when present, else the "units = ..." comment that our
/// own export writes. The unit actually applied on import comes from the import options.
///
/// Plane. Entities with a non-default extrusion are taken from their OCS to WCS with the
/// arbitrary-axis algorithm, then mapped onto the chosen drawing plane.</summary>
public static class Dxf
{
    /// <summary>
    /// Number text built or parsed in this class goes through the invariant culture, so a
    /// decimal-comma system locale does not change what is written or read.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Metres in one of the given unit.</summary>
    public static double MetresPer(DxfUnit u) => u switch
    {
        DxfUnit.Millimetres => 0.001,
        DxfUnit.Centimetres => 0.01,
        DxfUnit.Inches => 0.0254,
        DxfUnit.Feet => 0.3048,
        _ => 1.0,
    };

    // ---------------------------------------------------------------- plane maths
    /// <summary>Arbitrary-axis algorithm (1/64 threshold on the normal's X and Y parts): the OCS
    /// X and Y axes expressed in WCS.</summary>
    public static void OcsAxes(Point3D n, out Point3D ax, out Point3D ay)
    {
        n = n.Normalized(Point3D.UnitZ);
        // Near the Z axis the X axis is built from world Y instead of world Z, because the cross
        // product with Z would be nearly zero there. Example: n = +Z gives ax = Y × Z = +X.
        if (Math.Abs(n.X) < 1 / 64.0 && Math.Abs(n.Y) < 1 / 64.0)
            ax = Point3D.Cross(Point3D.UnitY, n).Normalized();
        else
            ax = Point3D.Cross(Point3D.UnitZ, n).Normalized();
        // ay completes a right-handed frame with n and ax, so (ax, ay, n) is orthonormal. That is
        // why WcsToOcs can invert the transform with three dot products. Example: n = +Z gives ay
        // = Z × X = +Y.
        ay = Point3D.Cross(n, ax).Normalized();
    }

    static Point3D OcsToWcs(Point3D p, Point3D n)
    {
        // For the default +Z extrusion the OCS axes come out as the world axes, so the point is
        // returned unchanged without building them.
        if (Math.Abs(n.X) < 1e-12 && Math.Abs(n.Y) < 1e-12 && n.Z > 0) return p;  // free: no axes needed
        OcsAxes(n, out Point3D a, out Point3D b);
        // The OCS coordinates weight the three WCS axes; p.Z is the elevation along the normal.
        return a * p.X + b * p.Y + n.Normalized() * p.Z;
    }

    static Point3D WcsToOcs(Point3D p, Point3D n)
    {
        // No +Z shortcut is needed here: with n = +Z the axes are the world axes and the dot
        // products return p unchanged.
        OcsAxes(n, out Point3D a, out Point3D b);
        return new Point3D(Point3D.Dot(p, a), Point3D.Dot(p, b), Point3D.Dot(p, n.Normalized()));
    }

    /// <summary>Bulge mid point (DXF: bulge = tan(θ/4), positive CCW) lifted off the chord.</summary>
    static Point3D BulgeMid(Point3D a, Point3D b, double bulge, Point3D n)
    {
        Point3D chord = b - a;
        // The sagitta of a bulge is bulge × |chord| / 2. Example: a = (0,0,0), b = (2,0,0) and
        // bulge 1 (a half circle) give sag 1. With n = +Z, perp = Z × X = +Y, so the midpoint is
        // (1,−1,0), below the chord as a counter-clockwise path from a to b requires.
        double sag = bulge * chord.Length / 2;                       // signed perpendicular offset
        // perp lies in the arc plane at right angles to the chord. The minus sign in the return
        // puts positive bulges on the right of a→b, as seen from the normal's tip.
        Point3D perp = Point3D.Cross(n.Normalized(), chord).Normalized(Point3D.UnitY);
        return (a + b) * 0.5 - perp * sag;
    }

    /// <summary>
    /// These lower-case names are written into the export comment and matched back by prefix in
    /// Read, so the two uses must stay in step.
    /// </summary>
    public static string UnitName(DxfUnit u) => u switch
    {
        DxfUnit.Millimetres => "millimetres",
        DxfUnit.Centimetres => "centimetres",
        DxfUnit.Inches => "inches",
        DxfUnit.Feet => "feet",
        _ => "metres",
    };

    // ---------------------------------------------------------------- writer

    /// <summary>Layer of a model item: its <c>Group</c>, else a member-kind default
    /// ("TRUSS"/"MEMBERS"), else "AREAS".</summary>
    static string LayerOf(Entity e)
    {
        Member? m = e as Member;
        // A member's Group wins. An area's Group is used only when the item is not a member.
        string g = m?.Group ?? (e is AreaElement a ? a.Group : "");
        // Group names pass through Clean so they become valid layer table names.
        if (g.Length > 0) return Clean(g);
        // With no group, areas go to "AREAS" and members go to "TRUSS" or "MEMBERS" by kind.
        return m == null ? "AREAS" : m.Kind == LineElementKind.Truss ? "TRUSS" : "MEMBERS";
    }

    /// <summary>Upper-case table name of A–Z, 0–9, '_', '-' and '$' (any other character becomes
    /// '_'), trimmed of '_' and capped at 31 characters; "MEMBERS" when nothing is left.</summary>
    public static string Clean(string s)
    {
        var sb = new StringBuilder();
        // Null becomes empty, and case is folded with the invariant culture so the result does not
        // depend on locale.
        string raw = (s ?? "").Trim().ToUpperInvariant();
        for (int i = 0; i < raw.Length; i++)
        {
            char c = raw[i];
            // Only ASCII letters, digits and the three symbols survive; spaces, dots and accented
            // letters all become '_'. Example: "Beam lvl.2" gives "BEAM_LVL_2".
            sb.Append(c is >= 'A' and <= 'Z' or >= '0' and <= '9' or '_' or '-' or '$' ? c : '_');
        }
        // Trimming after replacement also removes underscores produced by leading or trailing
        // punctuation, so "(roof)" becomes "ROOF".
        string t = sb.ToString().Trim('_');
        if (t.Length > 31) t = t.Substring(0, 31);
        // The "MEMBERS" fallback keeps a name made only of symbols from producing an empty layer
        // name.
        return t.Length == 0 ? "MEMBERS" : t;
    }

    /// <summary>
    /// Returns the complete DXF text and leaves the model unchanged. Layers must be known before
    /// the LAYER table is written, so members and areas are scanned once for layer names and again
    /// for entities.
    /// </summary>
    public static string Export(DrawingModel model, DxfUnit unit)
    {
        // Example: for millimetres MetresPer is 0.001, so k = 1000 and a 2.5 m member end is
        // written at 2500.
        double k = 1.0 / MetresPer(unit);        // internal metres → output unit
        var w = new DxfWriter();

        // The set of layers used: members by group/kind, areas, supports.
        var layers = new List<string>();
        // Layers keep first-seen order, so the same model always produces the same table.
        foreach (Member m in model.Members())
        {
            string l = LayerOf(m);
            if (!layers.Contains(l)) layers.Add(l);
        }
        foreach (AreaElement a in model.Areas())
        {
            string l = LayerOf(a);
            if (!layers.Contains(l)) layers.Add(l);
        }
        // These three are declared even when empty, because the entity loop writes to them by
        // fixed name.
        foreach (string need in new[] { "OPENINGS", "NODES", "SUPPORTS" })
            if (!layers.Contains(need)) layers.Add(need);

        Box3D box = model.Extents();
        // An empty model gets a unit square as its extents, so the view and limits below never
        // collapse.
        Point3D min = box.IsEmpty ? Point3D.Zero : box.Min * k, max = box.IsEmpty ? new Point3D(1, 1, 0) : box.Max * k;

        // ---- HEADER
        w.Pair(999, "SOLLAVIK.Frame 3D DXF export, units = " + UnitName(unit));
        // The 999 comment above is what Read falls back to for units when no $INSUNITS is present,
        // so its "units = " wording must match what Read searches for.
        w.Pair(0, "SECTION");
        w.Pair(2, "HEADER");
        w.Pair(9, "$ACADVER");
        w.Pair(1, "AC1009");
        w.Pair(9, "$DWGCODEPAGE");
        w.Pair(3, "ANSI_1252");
        w.Pair(9, "$INSBASE");
        w.Number(10, 0);
        w.Number(20, 0);
        w.Number(30, 0);
        w.Pair(9, "$EXTMIN");
        w.Number(10, min.X);
        w.Number(20, min.Y);
        w.Number(30, min.Z);
        w.Pair(9, "$EXTMAX");
        w.Number(10, max.X);
        w.Number(20, max.Y);
        w.Number(30, max.Z);
        w.Pair(9, "$LIMMIN");
        w.Number(10, min.X);
        w.Number(20, min.Y);
        w.Pair(9, "$LIMMAX");
        w.Number(10, max.X);
        w.Number(20, max.Y);
        w.Pair(9, "$CLAYER");
        w.Pair(8, "0");
        w.Pair(9, "$LUNITS");   // decimal linear units
        w.Pair(70, "2");
        w.Pair(9, "$HANDLING");
        w.Pair(70, "0");
        w.Pair(0, "ENDSEC");

        // ---- TABLES: VPORT, LTYPE, LAYER, STYLE, VIEW, UCS, APPID
        w.Pair(0, "SECTION");
        w.Pair(2, "TABLES");
        // VPORT *ACTIVE: the initial view, centred on the drawing's extents.
        double viewHeight = Math.Max(Math.Max(max.Y - min.Y, (max.X - min.X) / 1.5), 1e-6) * 1.1;
        w.Pair(0, "TABLE");
        w.Pair(2, "VPORT");
        w.Pair(70, "1");
        w.Pair(0, "VPORT");
        w.Pair(2, "*ACTIVE");
        w.Pair(70, "0");
        w.Number(10, 0.0);
        w.Number(20, 0.0);                       // lower-left
        w.Number(11, 1.0);
        w.Number(21, 1.0);                       // upper-right
        w.Number(12, (min.X + max.X) / 2);
        w.Number(22, (min.Y + max.Y) / 2);        // view centre
        w.Number(13, 0.0);
        w.Number(23, 0.0);
        w.Number(14, 1.0);
        w.Number(24, 1.0);                       // snap base / spacing
        w.Number(15, 1.0);
        w.Number(25, 1.0);                       // grid spacing
        w.Number(16, 0.0);
        w.Number(26, 0.0);
        w.Number(36, 1.0);                       // view direction (looking down +Z)
        w.Number(17, 0.0);
        w.Number(27, 0.0);
        w.Number(37, 0.0);
        // viewHeight is the larger of the extents' height and their width divided by the 1.5
        // aspect ratio at code 41, plus a 10% margin. Example: extents 30 wide and 10 tall give
        // max(10, 20) × 1.1 = 22, so the whole width fits.
        w.Number(40, viewHeight);
        w.Number(41, 1.5);
        w.Number(42, 50.0);
        w.Number(43, 0.0);
        w.Number(44, 0.0);
        w.Number(50, 0.0);
        w.Number(51, 0.0);
        w.Pair(71, "0");
        w.Pair(72, "100");
        w.Pair(73, "1");
        w.Pair(74, "1");
        w.Pair(75, "0");
        w.Pair(76, "0");
        w.Pair(77, "0");
        w.Pair(78, "0");
        w.Pair(0, "ENDTAB");

        w.Pair(0, "TABLE");
        w.Pair(2, "LTYPE");
        w.Pair(70, "1");
        w.Pair(0, "LTYPE");
        w.Pair(2, "CONTINUOUS");
        w.Pair(70, "0");
        w.Pair(3, "Solid line");
        w.Pair(72, "65");
        w.Pair(73, "0");
        w.Number(40, 0.0);
        w.Pair(0, "ENDTAB");

        w.Pair(0, "TABLE");
        w.Pair(2, "LAYER");
        // The count includes layer 0, which is written first and is not in the layers list.
        w.Pair(70, (layers.Count + 1).ToString(Inv));
        w.Pair(0, "LAYER");          // layer 0 always exists and must be listed first
        w.Pair(2, "0");
        w.Pair(70, "0");
        w.Pair(62, "7");
        w.Pair(6, "CONTINUOUS");
        int ci = 1;
        foreach (string l in layers)
        {
            // The four standard layers get fixed colours. Other layers cycle through colours 2–6
            // and then 1. ci advances only for them, because the conditional chain stops at the
            // first matching test. Example: the first three group layers get 2, 3 and 4.
            int color = l == "NODES" ? 8 : l == "SUPPORTS" ? 3 : l == "OPENINGS" ? 6 : l == "AREAS" ? 4 : 1 + ci++ % 6;
            w.Pair(0, "LAYER");
            w.Pair(2, l);
            w.Pair(70, "0");
            w.Pair(62, color.ToString(Inv));
            w.Pair(6, "CONTINUOUS");
        }
        w.Pair(0, "ENDTAB");

        w.Pair(0, "TABLE");
        w.Pair(2, "STYLE");
        w.Pair(70, "1");
        w.Pair(0, "STYLE");
        w.Pair(2, "STANDARD");
        w.Pair(70, "0");
        w.Number(40, 0.0);
        w.Number(41, 1.0);
        w.Number(50, 0.0);
        w.Pair(71, "0");
        w.Number(42, 2.5);
        w.Pair(3, "txt");
        w.Pair(4, "");
        w.Pair(0, "ENDTAB");

        w.Pair(0, "TABLE");
        w.Pair(2, "VIEW");
        w.Pair(70, "0");
        w.Pair(0, "ENDTAB");

        w.Pair(0, "TABLE");
        w.Pair(2, "UCS");
        w.Pair(70, "0");
        w.Pair(0, "ENDTAB");

        w.Pair(0, "TABLE");
        w.Pair(2, "APPID");
        w.Pair(70, "1");
        w.Pair(0, "APPID");
        w.Pair(2, "ACAD");
        w.Pair(70, "0");
        w.Pair(0, "ENDTAB");

        w.Pair(0, "ENDSEC");

        // ---- BLOCKS (empty)
        w.Pair(0, "SECTION");
        w.Pair(2, "BLOCKS");
        w.Pair(0, "ENDSEC");

        // ---- ENTITIES
        w.Pair(0, "SECTION");
        w.Pair(2, "ENTITIES");
        // Members are written in model order. Bulged arcs become a 2D polyline carrying one bulge,
        // other curves become a sampled 3D polyline, and everything else becomes a LINE.
        foreach (Member m in model.Members())
        {
            string layer = LayerOf(m);
            Point3D a = m.N1.Position * k, b = m.N2.Position * k;
            ArcElement? arc = m as ArcElement;
            // An arc whose Bulge is within 1e-12 of zero skips both curve branches and is written
            // as a LINE.
            if (arc != null && Math.Abs(arc.Bulge) > 1e-12)
            {
                // An arc is written as a two-vertex 2D polyline in its own OCS, the first vertex
                // carrying the bulge.
                Point3D n = arc.PlaneNormal.Normalized(Point3D.UnitZ);
                Point3D mid = arc.PointAtFraction(0.5) * k;
                // The factor 2 turns the model's bulge, which Import builds as sag over chord,
                // into DXF's sag over half the chord. Example: a half circle on a 2 m chord has
                // sag 1, model bulge 0.5 and DXF bulge 1.
                double bulge = 2 * Math.Abs(arc.Bulge);          // sign picked by the side the midpoint lies on
                // Whichever signed bulge puts BulgeMid closer to the arc's true midpoint is kept,
                // so the written arc curves to the same side as the model's.
                if ((BulgeMid(a, b, +bulge, n) - mid).Length > (BulgeMid(a, b, -bulge, n) - mid).Length)
                    bulge = -bulge;
                // For an arc lying in its plane, oa.Z and ob.Z agree. The header's code 30 carries
                // oa.Z as the polyline elevation.
                Point3D oa = WcsToOcs(a, n), ob = WcsToOcs(b, n);    // DXF 2D-polyline bulges live in the OCS
                w.Pair(0, "POLYLINE");
                w.Pair(8, layer);
                // Code 66 = 1 announces that VERTEX entities follow, ended by SEQEND.
                w.Pair(66, "1");
                w.Number(10, 0);
                w.Number(20, 0);
                w.Number(30, oa.Z);
                w.Pair(70, "0");      // open: the arc defines the pair's curve, not a closing chord
                w.Number(210, n.X);
                w.Number(220, n.Y);
                w.Number(230, n.Z);
                w.Pair(0, "VERTEX");
                w.Pair(8, layer);
                w.Number(10, oa.X);
                w.Number(20, oa.Y);
                w.Number(30, oa.Z);
                // Only the first vertex carries the bulge; a bulge describes the segment from its
                // vertex to the next.
                w.Number(42, bulge);
                w.Pair(0, "VERTEX");
                w.Pair(8, layer);
                w.Number(10, ob.X);
                w.Number(20, ob.Y);
                w.Number(30, ob.Z);
                w.Pair(0, "SEQEND");
                w.Pair(8, layer);
            }
            else if (m is CurveMember && arc == null)
            {
                // Curves other than arcs are approximated by the points from Sample(32), scaled
                // and written as an open 3D polyline.
                Poly3D(w, layer, Scale(m.Sample(32), k), closed: false);
            }
            else
            {
                w.Pair(0, "LINE");
                w.Pair(8, layer);
                w.Number(10, a.X);
                w.Number(20, a.Y);
                w.Number(30, a.Z);
                w.Number(11, b.X);
                w.Number(21, b.Y);
                w.Number(31, b.Z);
            }
        }

        // Areas as 3DFACE (3 or 4 corners) or closed 3D polylines (otherwise).
        foreach (AreaElement a in model.Areas())
        {
            var P = a.Corners;
            // Three or four corners fit a 3DFACE. Any other count goes out as a closed 3D
            // polyline, which Read turns back into a face when it has no bulges.
            if (P.Length == 3 || P.Length == 4)
            {
                w.Pair(0, "3DFACE");
                w.Pair(8, LayerOf(a));
                for (int i = 0; i < 4; i++)
                {
                    // Indices past the last corner repeat it, so a triangle is written with its
                    // third corner twice; Read drops that repeat again.
                    Point3D c = (P[Math.Min(i, P.Length - 1)]) * k;    // 3DFACE wants 4 corners
                    w.Number(10 + i, c.X);
                    w.Number(20 + i, c.Y);
                    w.Number(30 + i, c.Z);
                }
            }
            else
            {
                Poly3D(w, LayerOf(a), Scale(new List<Point3D>(P), k), closed: true);
            }
        }

        // Openings always go to the OPENINGS layer, whatever their group.
        foreach (OpeningElement o in model.Openings())
            Poly3D(w, "OPENINGS", Scale(new List<Point3D>(o.Corners), k), closed: true);

        foreach (Node node in model.Nodes)
        {
            w.Pair(0, "POINT");
            // Every node is written, including member ends. Supported nodes go to SUPPORTS and the
            // rest to NODES.
            w.Pair(8, node.HasSupport ? "SUPPORTS" : "NODES");
            w.Number(10, node.X * k);
            w.Number(20, node.Y * k);
            w.Number(30, node.Z * k);
        }
        w.Pair(0, "ENDSEC");
        w.Pair(0, "EOF");
        return w.ToString();
    }

    /// <summary>
    /// Returns a new list; the input list is left unchanged.
    /// </summary>
    static List<Point3D> Scale(List<Point3D> pts, double k)
    {
        var r = new List<Point3D>();
        foreach (Point3D p in pts) r.Add(p * k);
        return r;
    }

    /// <summary>A 3D POLYLINE with its VERTEX entities and SEQEND.</summary>
    static void Poly3D(DxfWriter w, string layer, List<Point3D> pts, bool closed)
    {
        w.Pair(0, "POLYLINE");
        w.Pair(8, layer);
        w.Pair(66, "1");
        w.Number(10, 0);
        w.Number(20, 0);
        w.Number(30, 0);
        // Flag 8 marks a 3D polyline and bit 1 closes it, giving 9 for closed and 8 for open.
        w.Pair(70, closed ? "9" : "8");     // 8 = 3D polyline, 1 = closed
        foreach (Point3D p in pts)
        {
            w.Pair(0, "VERTEX");
            w.Pair(8, layer);
            w.Number(10, p.X);
            w.Number(20, p.Y);
            w.Number(30, p.Z);
            // Flag 32 marks a 3D polyline vertex, so its coordinates are world coordinates rather
            // than OCS.
            w.Pair(70, "32");               // 3D polyline vertex
        }
        w.Pair(0, "SEQEND");
        w.Pair(8, layer);
    }

    // ---------------------------------------------------------------- reader

    static double Num(string? s) => double.TryParse(s,
        NumberStyles.Float, Inv, out double d) ? d : 0.0;

    /// <summary>
    /// Order matters in Read's fallback scan: the last unit whose name starts the comment word
    /// wins.
    /// </summary>
    static readonly DxfUnit[] AllUnits = new[]
    {
        DxfUnit.Millimetres, DxfUnit.Centimetres, DxfUnit.Metres, DxfUnit.Inches, DxfUnit.Feet
    };

    /// <summary>Entity extrusion from codes 210/220/230. DXF default +Z when absent.</summary>
    static Point3D Extrusion(DxfEntity e)
    {
        string? x = e.Get(210), y = e.Get(220), z = e.Get(230);
        if (x == null && y == null && z == null) return Point3D.UnitZ;
        // Missing parts read as 0 through Num, which also gives 0 for unparsable text. Z is the
        // exception and defaults to 1, so a file giving only X and Y still yields a usable normal.
        return new Point3D(Num(x), Num(y), z != null ? Num(z) : 1.0).Normalized(Point3D.UnitZ);
    }

    /// <summary>
    /// One primitive after reading, in world coordinates and file units, before plane mapping and
    /// scaling.
    /// </summary>
    internal sealed class Piece
    {
        /// <summary>
        /// Import switches on exactly these strings: "LINE", "POINT", "ARC" and "FACE".
        /// </summary>
        public string Kind = "";                 // LINE POINT ARC FACE
        public List<Point3D> P = new();
        /// <summary>
        /// Set only for ARC pieces: the plane normal, and a point halfway along the arc that
        /// decides which side the arc bulges to.
        /// </summary>
        public Point3D Normal, Mid;
        public string Layer = "";
        /// <summary>
        /// Marks a FACE built from a closed polyline, so Import can fall back to its outline as
        /// lines when it is not taken as an area.
        /// </summary>
        public bool FromPolyline;
    }

    /// <summary>
    /// Returns the ENTITIES pieces in file order. It also sets the units and counts unsupported
    /// entity types in skipped by name. FileUnits and Import both go through it.
    /// </summary>
    internal static List<Piece> Read(string text, out DxfUnit? units, Dictionary<string, int> skipped)
    {
        // Every line-ending style becomes '\n' before splitting, so CRLF, LF and bare CR files
        // read the same.
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var pairs = new List<DxfPair>();
        for (int i = 0; i + 1 < lines.Length; i += 2)
        {
            // A code line that is not an integer advances the loop by one line instead of two (i--
            // then i += 2), which lets the pairing realign on the next line.
            if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, Inv, out int code)) { i--; continue; }
            pairs.Add(new DxfPair(code, lines[i + 1].Trim()));
        }

        // $INSUNITS is searched across all pairs and the last valid match wins. Values that
        // DxfUnit does not define are ignored.
        units = null;
        for (int i = 0; i + 1 < pairs.Count; i++)
            if (pairs[i].Code == 9 && pairs[i].Value == "$INSUNITS" && pairs[i + 1].Code == 70
                && int.TryParse(pairs[i + 1].Value, out int u) && Enum.IsDefined(typeof(DxfUnit), u))
                units = (DxfUnit)u;
        // Without $INSUNITS, fall back to the "units = ..." comment our own exports write.
        if (units == null)
            foreach (var p in pairs)
                if (p.Code == 999)
                {
                    // The text after "units =" is matched by prefix against each UnitName, so
                    // "units = millimetres" sets Millimetres; any trailing words are ignored.
                    int k = p.Value.IndexOf("units =", StringComparison.OrdinalIgnoreCase);
                    if (k < 0) continue;
                    string word = p.Value.Substring(k + 7).Trim().ToLowerInvariant();
                    foreach (DxfUnit u in AllUnits)
                        if (word.StartsWith(UnitName(u))) units = u;
                }

        var pieces = new List<Piece>();
        int eStart = -1;
        for (int i = 0; i + 1 < pairs.Count; i++)
            if (pairs[i].Code == 0 && pairs[i].Value == "SECTION" && pairs[i + 1].Code == 2 && pairs[i + 1].Value == "ENTITIES")
            { eStart = i + 2; break; }
        // A file without an ENTITIES section gives no pieces, but its units are still reported.
        if (eStart < 0) return pieces;

        // This reader is shared with the POLYLINE case, which pulls its VERTEX entities from it
        // directly.
        var r = new DxfEntityReader(pairs, eStart);
        DxfEntity? e;
        while ((e = r.Next()) != null)
        {
            if (e.Type == "ENDSEC" || e.Type == "EOF") break;
            // Entities without a layer go to layer 0, which Import never turns into a group.
            string layer = e.Get(8) ?? "0";
            // The extrusion is read for every entity but applied only to ARC, LWPOLYLINE and 2D
            // POLYLINE coordinates. LINE, POINT and 3DFACE are taken as already in world
            // coordinates.
            Point3D n = Extrusion(e);

            switch (e.Type)
            {
                case "LINE":
                    pieces.Add(new Piece { Kind = "LINE", Layer = layer, P = { new Point3D(e.Number(10), e.Number(20), e.Number(30)), new Point3D(e.Number(11), e.Number(21), e.Number(31)) } });
                    break;

                case "POINT":
                    pieces.Add(new Piece { Kind = "POINT", Layer = layer, P = { new Point3D(e.Number(10), e.Number(20), e.Number(30)) } });
                    break;

                case "3DFACE":
                {
                    var piece = new Piece { Kind = "FACE", Layer = layer };
                    for (int c = 0; c < 4; c++)
                    {
                        var v = new Point3D(e.Number(10 + c), e.Number(20 + c), e.Number(30 + c));
                        // A corner is kept only when it differs from the previous kept corner, and
                        // the fourth corner also from the first. This removes a triangle's
                        // repeated corner: A, B, C, C gives A, B, C.
                        if (piece.P.Count == 0 || (v - piece.P[piece.P.Count - 1]).Length > 1e-12
                            && (c < 3 || (v - piece.P[0]).Length > 1e-12))
                            piece.P.Add(v);
                    }
                    // Faces that collapse to fewer than three distinct corners are dropped without
                    // being counted.
                    if (piece.P.Count >= 3) pieces.Add(piece);
                    break;
                }

                case "ARC":
                {
                    double cx = e.Number(10), cy = e.Number(20), cz = e.Number(30), rr = e.Number(40);
                    // Angles are in degrees, counter-clockwise in the OCS. The sweep is wrapped
                    // into (0, 2π], so equal angles mean a full circle. Example: 350° to 10° gives
                    // −340°, wrapped to 20°.
                    double a0 = e.Number(50) * Math.PI / 180, a1 = e.Number(51) * Math.PI / 180, sweep = a1 - a0;
                    while (sweep <= 0) sweep += 2 * Math.PI;
                    // Each piece spans at most 180°, so its ends and midpoint fix it, and a full
                    // circle becomes two half circles with distinct ends. Example: 0° to 270°
                    // gives two 135° pieces with midpoints at 67.5° and 202.5°.
                    int parts = sweep > Math.PI + 1e-9 ? 2 : 1;      // arcs over 180° are split in two
                    for (int p = 0; p < parts; p++)
                    {
                        double s = a0 + sweep * p / parts, q = a0 + sweep * (p + 1) / parts, mid = (s + q) / 2;
                        // Arc points are built in the OCS around the centre at elevation cz, then
                        // turned into world coordinates with the entity's extrusion.
                        Func<double, Point3D> ArcPt = (double t) =>
                            OcsToWcs(new Point3D(cx + rr * Math.Cos(t), cy + rr * Math.Sin(t), cz), n);
                        pieces.Add(new Piece { Kind = "ARC", Layer = layer, P = { ArcPt(s), ArcPt(q) }, Mid = ArcPt(mid), Normal = n });
                    }
                    break;
                }

                case "LWPOLYLINE":
                {
                    // Bit 1 of code 70 closes the polyline; code 38 is the elevation shared by all
                    // vertices.
                    bool closed = ((int)e.Number(70) & 1) != 0;
                    double elev = e.Number(38);
                    var raw = new List<double[]>();    // x, y, bulge
                    // Each code 10 opens a new vertex, and later 20 and 42 codes fill the most
                    // recent vertex's Y and bulge. Codes 20 and 42 that come before the first 10
                    // are ignored.
                    foreach (DxfPair p in e.Data)
                    {
                        if (p.Code == 10) raw.Add(new[] { Num(p.Value), 0.0, 0.0 });
                        else if (p.Code == 20 && raw.Count > 0) raw[raw.Count - 1][1] = Num(p.Value);
                        else if (p.Code == 42 && raw.Count > 0) raw[raw.Count - 1][2] = Num(p.Value);
                    }
                    var pts = new List<Point3D>(); var bulges = new List<double>();
                    foreach (double[] v in raw)
                    {
                        pts.Add(OcsToWcs(new Point3D(v[0], v[1], elev), n));
                        bulges.Add(v[2]);
                    }
                    AddPolyline(pieces, pts, bulges, closed, n, layer);
                    break;
                }

                case "POLYLINE":
                {
                    int f = (int)e.Number(70);
                    // Bit 8 marks a 3D polyline, whose vertices carry their own world Z and no
                    // bulge. Bits 16 and 64 (80 together) mark polygon and polyface meshes, which
                    // are not imported.
                    bool closed = (f & 1) != 0, mesh3 = (f & 8) != 0, poly = (f & 80) != 0;
                    // For a 2D polyline, the header's code 30 is the elevation used for every
                    // vertex.
                    double elev = e.Number(30);
                    var pts = new List<Point3D>(); var bulges = new List<double>();
                    DxfEntity? v;
                    // Vertices are pulled until the first non-VERTEX entity, which this loop
                    // consumes too.
                    while ((v = r.Next()) != null && v.Type == "VERTEX")
                    {
                        int vf = (int)v.Number(70);
                        // Vertex flag 16 marks a spline frame control point, which does not lie on
                        // the curve and is skipped.
                        if ((vf & 16) != 0) continue;    // spline frame control point
                        Point3D p = new Point3D(v.Number(10), v.Number(20), mesh3 ? v.Number(30) : elev);
                        pts.Add(mesh3 ? p : OcsToWcs(p, n));
                        bulges.Add(mesh3 ? 0 : v.Number(42));
                    }
                    // The vertices are read before this check so that the main loop resumes after
                    // the whole mesh, which counts once as skipped.
                    if (poly) { Count(skipped, "polygon mesh / polyface"); break; }
                    AddPolyline(pieces, pts, bulges, closed, n, layer);
                    break;
                }

                // These arrive here only when no POLYLINE loop took them; they are ignored without
                // being counted.
                case "SEQEND": case "VERTEX": case "ATTRIB": case "VIEWPORT":
                    break;                              // consumed with their owner

                default:
                    Count(skipped, e.Type);
                    break;
            }
        }
        return pieces;
    }

    /// <summary>
    /// Adds one to the count for key, starting at 1 for a new key.
    /// </summary>
    static void Count(Dictionary<string, int> d, string key) => d[key] = d.TryGetValue(key, out int c) ? c + 1 : 1;

    /// <summary>
    /// Turns a polyline's world points and per-vertex bulges into pieces. A closed, straight
    /// polygon of at least three points gives one FACE; otherwise each segment becomes one LINE or
    /// ARC.
    /// </summary>
    static void AddPolyline(List<Piece> pieces, List<Point3D> pts, List<double> bulges, bool closed, Point3D n, string layer)
    {
        int count = pts.Count;
        // An empty list or a single point gives nothing.
        if (count < 2) return;
        bool hasBulge = false;
        foreach (double b in bulges) if (Math.Abs(b) > 1e-9) hasBulge = true;
        // A closed polyline with any bulge is kept as segments, because FACE pieces have only
        // straight edges.
        if (closed && !hasBulge && count >= 3)
        {
            var f = new Piece { Kind = "FACE", Layer = layer, FromPolyline = true };
            f.P.AddRange(pts);
            pieces.Add(f);
            return;
        }
        // Segment i joins pts[i] → pts[i+1] (wrapping when closed), carrying bulge i.
        int last = closed ? count : count - 1;
        for (int i = 0; i < last; i++)
        {
            Point3D a = pts[i], b = pts[(i + 1) % count];
            double bu = bulges[i];
            // Bulges under 1e-9 count as straight. Others become ARC pieces whose Mid comes from
            // BulgeMid with the extrusion normal, which Import uses to choose the side.
            if (Math.Abs(bu) < 1e-9)
                pieces.Add(new Piece { Kind = "LINE", Layer = layer, P = { a, b } });
            else
                pieces.Add(new Piece { Kind = "ARC", Layer = layer, P = { a, b }, Normal = n, Mid = BulgeMid(a, b, bu, n) });
        }
    }

    /// <summary>
    /// FrontXZ sends drawing X to model X, Y to Z and Z to −Y; SideYZ sends X to Y, Y to Z and Z to
    /// X. Both are rotations, so normals mapped the same way keep the arcs' turning sense. Example:
    /// FrontXZ with k = 0.001 maps (2000, 3000, 0) to (2, 0, 3).
    /// </summary>
    static Point3D Map(Point3D p, DxfPlane plane, double k) => plane switch
    {
        DxfPlane.FrontXZ => new Point3D(p.X, -p.Z, p.Y) * k,
        DxfPlane.SideYZ => new Point3D(p.Z, p.X, p.Y) * k,
        _ => p * k,
    };

    /// <summary>Units declared by the file ($INSUNITS, else the unit comment of our own export);
    /// null when none is found.</summary>
    public static DxfUnit? FileUnits(string text)
    {
        // The whole file is parsed and its pieces discarded; only the units are kept.
        Read(text, out DxfUnit? u, new Dictionary<string, int>());
        return u;
    }

    /// <summary>
    /// Adds to the model as it stands. Every point goes through the model's GetOrCreateNode with
    /// the merge tolerance, so pieces meeting at one point share a node.
    /// </summary>
    public static DxfImportResult Import(DrawingModel model, string text, DxfImportOptions opt)
    {
        var res = new DxfImportResult();
        // The unit found in the file is only reported; scaling always uses opt.Unit.
        List<Piece> pieces = Read(text, out DxfUnit? u, res.Skipped);
        res.FileUnit = u;
        // k converts file units to metres, for example 0.001 for millimetres.
        double k = MetresPer(opt.Unit);
        // The tolerance is applied to scaled points, so it is in metres; it is kept at least 1e-9.
        double tol = Math.Max(1e-9, opt.MergeTolerance);
        // res.Nodes is later taken as the growth of this count, so it counts only nodes created
        // here.
        int beforeNodes = model.Nodes.Count;
        var NodeAt = new Func<Point3D, Node>((Point3D p) => model.GetOrCreateNode(p, tol));

        foreach (Piece pc in pieces)
        {
            var P = new List<Point3D>();
            foreach (Point3D p in pc.P) P.Add(Map(p, opt.Plane, k));
            // Layer 0, or LayersAsGroups turned off, gives an empty group.
            string grp = opt.LayersAsGroups && pc.Layer != "0" ? pc.Layer : "";

            switch (pc.Kind)
            {
                case "POINT":
                    // With opt.Points off, POINT pieces are counted as skipped instead.
                    if (opt.Points) NodeAt(P[0]);   // a free node
                    else Count(res.Skipped, "POINT");
                    break;

                case "LINE":
                    AddLine(model, res, NodeAt(P[0]), NodeAt(P[1]), grp, tol);
                    break;

                case "ARC":
                {
                    Node a = NodeAt(P[0]), b = NodeAt(P[1]);
                    // Ends that merge into one node within the tolerance give no member and are
                    // not counted.
                    if (a == b) continue;               // zero-length arc
                    // The normal goes through the same plane mapping, without scaling, so it stays
                    // consistent with the mapped points.
                    Point3D mid = Map(pc.Mid, opt.Plane, k), n = Map(pc.Normal, opt.Plane, 1.0);
                    Point3D nn = n.Normalized(Point3D.UnitZ);
                    // Chord and sag are measured on the merged node positions, which may differ
                    // slightly from the file's ends.
                    double chord = (b.Position - a.Position).Length;
                    double sag = (mid - (a.Position + b.Position) * 0.5).Length;
                    // A sag below a millionth of the chord is treated as straight, and the piece
                    // becomes a line.
                    if (sag < 1e-6 * chord)
                    {
                        AddLine(model, res, a, b, grp, tol);   // straight arc / collinear pieces
                        break;
                    }
                    // Example: a half circle on a 2 m chord has a 1 m sag, so bulge 0.5, which
                    // Export doubles back to DXF's 1.
                    double bulge = sag / chord;
                    // Pick the side the DXF arc actually bulges to (it is planar, so one of the
                    // two candidates sits at the recorded midpoint).
                    if ((ArcElement.PointOnArc(a.Position, b.Position, bulge, nn, 0.5) - mid).Length >
                        (ArcElement.PointOnArc(a.Position, b.Position, -bulge, nn, 0.5) - mid).Length)
                        bulge = -bulge;
                    var arc = model.AddArc(a, b, bulge, nn);
                    arc.Group = grp;
                    res.Members.Add(arc);
                    break;
                }

                case "FACE":
                {
                    // Planarity is tested in metres with the merge tolerance. A non-planar closed
                    // polyline still arrives as lines, while a non-planar 3DFACE is only counted
                    // as skipped.
                    bool planar = Planar(P, tol);
                    if (opt.Areas && planar)
                    {
                        var nodes = new List<Node>();
                        foreach (Point3D p in P)
                        {
                            Node nd = NodeAt(p);
                            // Consecutive corners that merge into one node are kept once, and a
                            // last node equal to the first is dropped below. A face can lose
                            // corners this way but never gain them.
                            if (nodes.Count == 0 || nodes[nodes.Count - 1] != nd) nodes.Add(nd);
                        }
                        if (nodes.Count > 1 && nodes[0] == nodes[nodes.Count - 1]) nodes.RemoveAt(nodes.Count - 1);
                        // Faces left with fewer than three nodes are dropped without being
                        // counted.
                        if (nodes.Count < 3) continue;
                        AreaElement ar = model.AddArea(nodes);
                        // Every imported area gets the same thickness from the options.
                        ar.Thickness = opt.Thickness;
                        ar.Group = grp;
                        res.Areas.Add(ar);
                    }
                    else if (pc.FromPolyline)
                    {
                        // A closed polyline that isn't taken as an area keeps its outline as lines.
                        for (int kI = 0; kI < P.Count; kI++)
                            AddLine(model, res, NodeAt(P[kI]), NodeAt(P[(kI + 1) % P.Count]), grp, tol);
                    }
                    else Count(res.Skipped, planar ? "3DFACE" : "3DFACE (not plane)");
                    break;
                }
            }
        }
        res.Nodes = model.Nodes.Count - beforeNodes;
        // Runs once after all pieces, whether or not any area was added.
        model.EnsureShellSections();
        return res;
    }

    /// <summary>
    /// Adds a straight member unless both ends are the same node, or a LineElement already joins
    /// the two nodes in either direction. A duplicate only increments res.Duplicates; every call
    /// scans all members.
    /// </summary>
    static void AddLine(DrawingModel model, DxfImportResult res, Node a, Node b, string? group, double tol)
    {
        if (a == b) return;
        foreach (Member m in model.Members())
            if (m is LineElement && ((m.N1 == a && m.N2 == b) || (m.N1 == b && m.N2 == a)))
            { res.Duplicates++; return; }
        LineElement line = model.AddLine(a, b);
        // An empty group from Import means no group.
        line.Group = group;
        res.Members.Add(line);
    }

    /// <summary>Newell normal + per-ring planarity. Rings with ≤3 points are trivially planar.</summary>
    static bool Planar(List<Point3D> P, double tol)
    {
        // Three or fewer points always share a plane, so no normal is computed for them.
        if (P.Count <= 3) return true;
        double nx = 0, ny = 0, nz = 0;
        Point3D c = Point3D.Zero;
        for (int i = 0; i < P.Count; i++)
        {
            Point3D u = P[i], v = P[(i + 1) % P.Count];
            // Newell's sums give a normal whose length is twice the polygon's area. Example: the
            // square (0,0,0), (1,0,0), (1,1,0), (0,1,0) gives (0,0,2).
            nx += (u.Y - v.Y) * (u.Z + v.Z);
            ny += (u.Z - v.Z) * (u.X + v.X);
            nz += (u.X - v.X) * (u.Y + v.Y);
            c += u;
        }
        Point3D n = new Point3D(nx, ny, nz);
        // A zero normal, for example from points that all lie on one line, counts as not planar.
        if (n.Length < 1e-15) return false;
        n = n.Normalized();
        // The plane passes through the centroid, and each point's distance from it must stay
        // within max(tol, 1e-6).
        c *= 1.0 / P.Count;
        foreach (Point3D p in P)
            if (Math.Abs(Point3D.Dot(p - c, n)) > Math.Max(tol, 1e-6)) return false;
        return true;
    }
}
