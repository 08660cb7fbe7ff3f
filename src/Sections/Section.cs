/*
 * The base of every frame cross-section. A subclass gives its shape, its typed-in fields, its
 * outline and its torsion constant; this class works out the properties from them: the outline's
 * polygons and circles are integrated for area, centroid, second moments and moduli, library
 * (table) values take precedence where given, and a built-up pair (two angles or channels back to
 * back, or two angles in a star) is put together from its piece by the parallel-axis rule.
 * Units are the model's; outlines start at the origin, x to the right and y up (the depth).
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;

namespace SOLLAVIK.Frame3D.Sections;

public abstract class Section
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int MaterialId { get; set; }

    public abstract SectionShape Shape { get; }
    protected abstract double ShapeWidth { get; }
    protected abstract double ShapeDepth { get; }
    /// <summary>The dimensions the section editor asks for.</summary>
    public abstract IReadOnlyList<SectionField> InputFields { get; }
    /// <summary>The outline of one piece, starting at the origin.</summary>
    public abstract SectionOutline ShapeOutline();
    /// <summary>St. Venant torsion constant of one piece from its dimensions.</summary>
    public abstract double ShapeTorsion();
    /// <summary>Why the dimensions make no valid shape, or null.</summary>
    protected virtual string? ShapeProblem() => null;
    /// <summary>Resets the dimensions to a typical size of the shape.</summary>
    public abstract void ApplyTypicalDimensions();

    /// <summary>Overall width and depth of one piece.</summary>
    public double Width => ShapeWidth;
    public double Depth => ShapeDepth;

    /// <summary>Published values (library section), or null for a section sized by hand.</summary>
    public SectionTable? Table { get; set; }
    /// <summary>Values read from a file that this section has no field for; written back unchanged.</summary>
    public Dictionary<string, string>? FileValues { get; set; }
    /// <summary>Root radius of a hot-rolled shape (0 = not known).</summary>
    public double RootRadius { get; set; }
    /// <summary>Concrete cover to the bar centre (mm) and column reinforcement ratio (%); null = the material's.</summary>
    public double? CoverMm { get; set; }
    public double? RhoColumnPct { get; set; }
    public SectionArrangement Arrangement { get; set; } = SectionArrangement.Single;
    /// <summary>Gusset (or spacer) thickness between the two pieces of a built-up section.</summary>
    public double Gap { get; set; }
    /// <summary>Unequal angles in a pair: the short legs are against the gusset (else the long ones).</summary>
    public bool ShortLegsBackToBack { get; set; }

    public virtual bool IsTapered => false;
    /// <summary>Connects a tapered section to its end sections; nothing to do for others.</summary>
    public virtual void ResolveTaper(IEnumerable<Section> all) { }
    /// <summary>The section at a fraction along the member; the section itself unless tapered.</summary>
    public virtual Section At(double f) => this;

    /// <summary>Two pieces with a gusset between them.</summary>
    public bool IsBuiltUp => Arrangement != SectionArrangement.Single;

    /// <summary>Whether the shape can be put together in the given arrangement: angles back to back
    /// or in a star, channels and cold-formed C back to back, anything single.</summary>
    public bool Allows(SectionArrangement a) => a switch
    {
        SectionArrangement.Single => true,
        SectionArrangement.BackToBack => Shape == SectionShape.Angle || Shape == SectionShape.Channel
                                         || this is ColdFormedSection { CanBeDoubled: true },
        SectionArrangement.Star => Shape == SectionShape.Angle,
        _ => false,
    };

    public double A => Properties.A;
    /// <summary>Second moment about the major (x) axis, bending about the member's local z.</summary>
    public double Imajor => Properties.Ix;
    public double Iminor => Properties.Iy;

    /// <summary>St. Venant torsion constant: the table's, else the shape's; twice a piece's for a pair.</summary>
    public virtual double J => IsBuiltUp ? 2.0 * PieceJ() : Table is { J: > 0 } t ? t.J : ShapeTorsion();

    /// <summary>Torsion constant of one piece: the table's where given, for cold-formed shapes the
    /// thin-walled Σ b·t³/3 over the centre line, else the shape's own.</summary>
    public double PieceJ()
    {
        Section p = IsBuiltUp ? Piece() : this;
        if (p.Table is { J: > 0 } t) return t.J;
        if (p is ColdFormedSection c)
        {
            double lip = c.Table != null && c.Table.Lip > c.T ? c.Table.Lip - c.T / 2 : 0;
            double length = Math.Max(0, c.H - c.T) + 2 * Math.Max(0, c.B - c.T / 2) + 2 * lip;
            return length * Math.Pow(c.T, 3) / 3.0;
        }
        return p.ShapeTorsion();
    }

    /// <summary>The properties used by analysis and design: the geometric ones with the table's
    /// values where the section has a table; for a pair, its piece's put together.</summary>
    public virtual SectionProperties Properties
    {
        get
        {
            if (IsBuiltUp) return Combine(p => p.Properties);
            SectionProperties g = GeometricProperties;
            return Table == null || g.Error != null ? g : WithTable(g, Table);
        }
    }

    /// <summary>The properties worked out from the outline alone (for a general section, from its
    /// typed-in values).</summary>
    public SectionProperties GeometricProperties => IsBuiltUp ? Combine(p => p.GeometricProperties) : OwnProperties();

    /// <summary>The outline as drawn: one piece, or both pieces of a pair.</summary>
    public SectionOutline Outline()
    {
        if (!IsBuiltUp) return ShapeOutline();
        Section p = Piece();
        SectionOutline one = PieceOutline(p), o = new();
        for (int k = 0; k < 2; k++)
        {
            foreach (PointD[] poly in one.Polygons)
            {
                var q = new PointD[poly.Length];
                for (int i = 0; i < poly.Length; i++) q[i] = Place(k, poly[i]);
                if (Mirrored(k)) Array.Reverse(q);      // a mirror image runs the other way round
                o.Polygons.Add(q);
            }
            foreach (var (c, r, sign) in one.Circles) o.Circles.Add((Place(k, c), r, sign));
        }
        PointD shift = PairOrigin(p);
        foreach (PointD[] poly in o.Polygons)
            for (int i = 0; i < poly.Length; i++) poly[i] = poly[i] - shift;
        for (int i = 0; i < o.Circles.Count; i++)
            o.Circles[i] = (o.Circles[i].Center - shift, o.Circles[i].Radius, o.Circles[i].Sign);
        return o;
    }

    /// <summary>One piece of a pair, with the leg against the gusset as its depth (H); the section
    /// itself (a copy) when single.</summary>
    public Section Piece()
    {
        Section p = Clone();
        p.Arrangement = SectionArrangement.Single;
        p.Gap = 0;
        p.ShortLegsBackToBack = false;
        p.Name = BaseName(Name);
        if (IsBuiltUp && p is AngleSection a && Math.Abs(a.H - a.B) > 1e-12
            && (ShortLegsBackToBack ? a.H > a.B : a.H < a.B))
        {
            (a.H, a.B) = (a.B, a.H);
            if (a.Table is { } t) { (t.Ix, t.Iy) = (t.Iy, t.Ix); (t.Sx, t.Sy) = (t.Sy, t.Sx); }
        }
        return p;
    }

    /// <summary>Principal second moments (i1 ≥ i2) and the angle of the major one from x, degrees.</summary>
    public void Principal(out double i1, out double i2, out double angleDeg)
    {
        SectionProperties p = Properties;
        double avg = (p.Ix + p.Iy) / 2, half = (p.Ix - p.Iy) / 2;
        double r = Math.Sqrt(half * half + p.Ixy * p.Ixy);
        i1 = avg + r; i2 = avg - r;
        angleDeg = 0.5 * Math.Atan2(-2 * p.Ixy, p.Ix - p.Iy) * 180.0 / Math.PI;
    }

    /// <summary>Principal radii of gyration (r1 ≥ r2).</summary>
    public void PrincipalRadii(out double r1, out double r2)
    {
        Principal(out double i1, out double i2, out _);
        double a = Properties.A;
        r1 = a > 0 ? Math.Sqrt(Math.Max(0, i1) / a) : 0;
        r2 = a > 0 ? Math.Sqrt(Math.Max(0, i2) / a) : 0;
    }

    /// <summary>Smallest radius of gyration of one piece (an angle's rz).</summary>
    public double PieceMinRadius()
    {
        Piece().PrincipalRadii(out _, out double r2);
        return r2;
    }

    /// <summary>Cover to the bar centre (mm): the section's, else the material's.</summary>
    public double CoverFor(Material? m) => CoverMm ?? (m != null ? ConcreteMaterial.Of(m).CoverMm : 40);
    /// <summary>Column reinforcement ratio (%): the section's, else the material's.</summary>
    public double RhoFor(Material? m) => RhoColumnPct ?? (m != null ? ConcreteMaterial.Of(m).RhoColumnPct : 1.5);

    /// <summary>A copy with its own table and file values.</summary>
    public Section Clone()
    {
        var c = (Section)MemberwiseClone();
        c.Table = Table?.Copy();
        c.FileValues = FileValues == null ? null : new Dictionary<string, string>(FileValues);
        return c;
    }

    /// <summary>A section of another shape at its typical size, keeping the id, name, material and
    /// the concrete and built-up settings. A general section keeps the present properties.</summary>
    public Section ConvertTo(SectionShape shape)
    {
        Section n = Create(shape);
        n.ApplyTypicalDimensions();
        n.Id = Id; n.Name = Name; n.MaterialId = MaterialId;
        n.CoverMm = CoverMm; n.RhoColumnPct = RhoColumnPct;
        n.Arrangement = Arrangement; n.Gap = Gap; n.ShortLegsBackToBack = ShortLegsBackToBack;
        if (n is GeneralSection g && Properties is { Error: null } p && p.A > 0)
        {
            Section one = IsBuiltUp ? Piece() : this;
            SectionProperties q = one.Properties;
            g.GeneralA = q.A; g.GeneralIx = q.Ix; g.GeneralIy = q.Iy; g.GeneralJ = one.J;
        }
        return n;
    }

    /// <summary>A new section of the shape (a general one for General and unknown shapes).</summary>
    public static Section Create(SectionShape shape) => shape switch
    {
        SectionShape.Rectangle => new RectangleSection(),
        SectionShape.Circle => new CircleSection(),
        SectionShape.WideFlange => new IShapeSection(),
        SectionShape.Channel => new ChannelSection(),
        SectionShape.HollowRect => new TubeSection(),
        SectionShape.HollowCircle => new PipeSection(),
        SectionShape.Angle => new AngleSection(),
        SectionShape.Tee => new TeeSection(),
        _ => new GeneralSection(),
    };

    /// <summary>The section a new model starts with: the library's hot-rolled IPE 300, in metres.</summary>
    public static Section DefaultIpe300() => Model.SectionLibrary.Find("IPE 300")!.ToSection(1, 1);

    public static string ShapeName(SectionShape shape) => shape switch
    {
        SectionShape.Rectangle => "Rectangle",
        SectionShape.Circle => "Circle",
        SectionShape.WideFlange => "Wide flange (I)",
        SectionShape.Channel => "Channel",
        SectionShape.HollowRect => "Hollow rectangle",
        SectionShape.HollowCircle => "Hollow circle (pipe)",
        SectionShape.Angle => "Angle",
        SectionShape.Tee => "Tee",
        SectionShape.ColdFormed => "Cold-formed",
        _ => "General",
    };

    public static string ArrangementText(SectionArrangement a) => a switch
    {
        SectionArrangement.BackToBack => "Double, back to back",
        SectionArrangement.Star => "Double, crossed in a star",
        _ => "Single",
    };

    /// <summary>The name of a pair made of the named piece, e.g. "2× L 100x10 (double, back to back, gap 10 mm)".</summary>
    public static string BuiltUpName(string name, SectionArrangement a, string gapNote)
        => a == SectionArrangement.Single ? name
            : $"2× {BaseName(name)} ({ArrangementText(a).ToLowerInvariant()}, gap {gapNote})";

    /// <summary>The piece's name in a pair's name (see <see cref="BuiltUpName"/>); any other name as it is.</summary>
    public static string BaseName(string name)
    {
        if (name == null || !name.StartsWith("2× ", StringComparison.Ordinal)) return name ?? "";
        string rest = name.Substring(3);
        int open = rest.LastIndexOf(" (", StringComparison.Ordinal);
        return open > 0 && rest.EndsWith(")", StringComparison.Ordinal) ? rest.Substring(0, open) : rest;
    }

    /// <summary>The section's name, as lists show it (e.g. "IPE 200").</summary>
    public override string ToString() => Name;

    // ---- dimension access for the field lists and the design checks ----

    public static double BOf(Section s) => s is ColdFormedSection c ? c.B : s.ShapeWidth;
    public static double HOf(Section s) => s is ColdFormedSection c ? c.H : s.ShapeDepth;
    /// <summary>The single wall or leg thickness, 0 for shapes without one.</summary>
    public static double TOf(Section s) => s switch
    {
        AngleSection a => a.T,
        TubeSection t => t.T,
        PipeSection p => p.T,
        ColdFormedSection c => c.T,
        TaperedSection { TaperStart: { } ts } => TOf(ts),
        _ => 0,
    };
    public static void SetB(Section s, double v)
    {
        if (s is ProfileSection p) p.B = v;
        else if (s is ColdFormedSection c) c.B = v;
    }
    public static void SetH(Section s, double v)
    {
        if (s is ProfileSection p) p.H = v;
        else if (s is ColdFormedSection c) c.H = v;
    }
    public static void SetT(Section s, double v)
    {
        switch (s)
        {
            case AngleSection a: a.T = v; break;
            case TubeSection t: t.T = v; break;
            case PipeSection p: p.T = v; break;
            case ColdFormedSection c: c.T = v; break;
        }
    }

    /// <summary>A polygon from x, y pairs.</summary>
    public static PointD[] P(params double[] xy)
    {
        var p = new PointD[xy.Length / 2];
        for (int i = 0; i < p.Length; i++) p[i] = new PointD(xy[2 * i], xy[2 * i + 1]);
        return p;
    }

    /// <summary>A counter-clockwise rectangle.</summary>
    public static PointD[] Rect(double x, double y, double w, double h) => P(x, y, x + w, y, x + w, y + h, x, y + h);

    // ---- the computation ----

    /// <summary>Properties of a single piece: integrated from the outline, or the typed-in values of
    /// a general section (with the extent and centroid of a cold-formed outline where there is one).</summary>
    private SectionProperties OwnProperties()
    {
        var r = new SectionProperties();
        foreach (SectionField f in InputFields)
            if (!(f.Get(this) > 0)) { r.Error = "Every dimension must be greater than zero."; return r; }
        r.Error = ShapeProblem();
        if (r.Error != null) return r;

        if (this is GeneralSection g)
        {
            r.A = g.GeneralA; r.Ix = g.GeneralIx; r.Iy = g.GeneralIy;
            if (g is ColdFormedSection cf && cf.ColdFormedOutline(out double w, out double d, out double cx, out double cy) is { } ring)
            {
                r.Width = w; r.Height = d; r.Cx = cx; r.Cy = cy;
                var sh = new SectionOutline();
                sh.Polygons.Add(ring);
                Integrate(sh, out double a, out _, out _, out _, out _, out double ixy0);
                if (a > 0) r.Ixy = (ixy0 - a * cx * cy) / a * r.A;   // the outline's shape, scaled to the catalogue area
            }
            Moduli(r, 0, r.Height, 0, r.Width);
            return r;
        }

        SectionOutline o = ShapeOutline();
        Integrate(o, out double area, out double qx, out double qy, out double ixx, out double iyy, out double ixyO);
        if (!(area > 0)) { r.Error = "The section has no area."; return r; }
        r.A = area;
        r.Cx = qy / area; r.Cy = qx / area;
        r.Ix = ixx - area * r.Cy * r.Cy;
        r.Iy = iyy - area * r.Cx * r.Cx;
        r.Ixy = ixyO - area * r.Cx * r.Cy;
        Extent(o, out double minX, out double maxX, out double minY, out double maxY);
        r.Width = maxX - minX; r.Height = maxY - minY;
        Moduli(r, minY, maxY, minX, maxX);
        return r;
    }

    /// <summary>Elastic moduli from the extreme fibres.</summary>
    private static void Moduli(SectionProperties r, double minY, double maxY, double minX, double maxX)
    {
        double top = maxY - r.Cy, bottom = r.Cy - minY, side = Math.Max(maxX - r.Cx, r.Cx - minX);
        r.SxTop = top > 0 ? r.Ix / top : 0;
        r.SxBottom = bottom > 0 ? r.Ix / bottom : 0;
        r.Sy = side > 0 ? r.Iy / side : 0;
    }

    /// <summary>The geometric properties with the table's values where it gives them; the moduli keep
    /// the ratio of the two fibres and the table's value at the governing one.</summary>
    private static SectionProperties WithTable(SectionProperties g, SectionTable t)
    {
        SectionProperties c = g.Copy();
        if (t.A > 0) c.A = t.A;
        if (t.Ix > 0) c.Ix = t.Ix;
        if (t.Iy > 0) c.Iy = t.Iy;
        double small = Math.Min(g.SxTop, g.SxBottom);
        double kx = t.Sx > 0 ? (small > 0 ? t.Sx / small : double.NaN) : (g.Ix > 0 ? c.Ix / g.Ix : 1);
        if (double.IsNaN(kx)) { c.SxTop = c.SxBottom = t.Sx; }
        else { c.SxTop = g.SxTop * kx; c.SxBottom = g.SxBottom * kx; }
        c.Sy = t.Sy > 0 ? t.Sy : g.Iy > 0 ? g.Sy * c.Iy / g.Iy : g.Sy;
        return c;
    }

    // Piece k of a pair: k = 0 is the piece as it is, right of the gusset; k = 1 is its mirror
    // (back to back) or its half-turn (star), left of the gusset. The gusset's centre is the origin.
    private bool Mirrored(int k) => k == 1 && Arrangement != SectionArrangement.Star;

    private PointD Place(int k, PointD p)
    {
        double g = Gap / 2;
        if (k == 0) return new PointD(p.X + g, p.Y);
        return Arrangement == SectionArrangement.Star ? new PointD(-p.X - g, -p.Y) : new PointD(-p.X - g, p.Y);
    }

    /// <summary>Lower-left corner of the pair's extent, which becomes the outline's origin.</summary>
    private PointD PairOrigin(Section piece)
    {
        SectionProperties p = piece.GeometricProperties;
        double minX = double.MaxValue, minY = double.MaxValue;
        for (int k = 0; k < 2; k++)
            foreach (PointD c in new[] { new PointD(0, 0), new PointD(p.Width, 0), new PointD(0, p.Height), new PointD(p.Width, p.Height) })
            {
                PointD q = Place(k, c);
                minX = Math.Min(minX, q.X); minY = Math.Min(minY, q.Y);
            }
        return new PointD(minX, minY);
    }

    /// <summary>A pair from its piece's properties: both centroids placed, second moments moved to
    /// the pair's centroid (the mirror turns the sign of Ixy).</summary>
    private SectionProperties Combine(Func<Section, SectionProperties> of)
    {
        Section piece = Piece();
        SectionProperties p = of(piece);
        var r = new SectionProperties { Error = p.Error };
        if (r.Error != null) return r;
        if (Gap < 0) { r.Error = "The gap cannot be negative."; return r; }
        double ixyPiece = piece.GeometricProperties.Ixy;
        PointD origin = PairOrigin(piece);
        var c = new PointD[2];
        for (int k = 0; k < 2; k++) c[k] = Place(k, new PointD(p.Cx, p.Cy)) - origin;
        r.A = 2 * p.A;
        r.Cx = (c[0].X + c[1].X) / 2; r.Cy = (c[0].Y + c[1].Y) / 2;
        for (int k = 0; k < 2; k++)
        {
            double dx = c[k].X - r.Cx, dy = c[k].Y - r.Cy;
            r.Ix += p.Ix + p.A * dy * dy;
            r.Iy += p.Iy + p.A * dx * dx;
            r.Ixy += (Mirrored(k) ? -ixyPiece : ixyPiece) + p.A * dx * dy;
        }
        r.Width = 2 * p.Width + Gap;
        r.Height = Arrangement == SectionArrangement.Star ? 2 * p.Height : p.Height;
        Moduli(r, 0, r.Height, 0, r.Width);
        // Back to back, x is the piece's own axis, so a table's moduli carry over doubled.
        if (Arrangement != SectionArrangement.Star && p.SxTop > 0 && p.SxBottom > 0)
        { r.SxTop = 2 * p.SxTop; r.SxBottom = 2 * p.SxBottom; }
        return r;
    }

    /// <summary>The piece's outline; a cold-formed piece takes its catalogue outline.</summary>
    private static SectionOutline PieceOutline(Section p)
    {
        if (p is ColdFormedSection c && c.ColdFormedOutline(out _, out _, out _, out _) is { } ring)
        {
            var o = new SectionOutline();
            o.Polygons.Add(ring);
            return o;
        }
        return p.ShapeOutline();
    }

    /// <summary>Area, first moments (about x: ∫y dA, about y: ∫x dA) and second moments about the
    /// origin of an outline; clockwise polygons and negative circles count as holes, and an outline
    /// traced all clockwise is turned round.</summary>
    private static void Integrate(SectionOutline o, out double a, out double qx, out double qy,
        out double ixx, out double iyy, out double ixy)
    {
        a = qx = qy = ixx = iyy = ixy = 0;
        foreach (PointD[] poly in o.Polygons)
            for (int i = 0; i < poly.Length; i++)
            {
                PointD p = poly[i], q = poly[(i + 1) % poly.Length];
                double cr = p.X * q.Y - q.X * p.Y;
                a += cr / 2;
                qx += (p.Y + q.Y) * cr / 6;
                qy += (p.X + q.X) * cr / 6;
                ixx += (p.Y * p.Y + p.Y * q.Y + q.Y * q.Y) * cr / 12;
                iyy += (p.X * p.X + p.X * q.X + q.X * q.X) * cr / 12;
                ixy += (p.X * q.Y + 2 * p.X * p.Y + 2 * q.X * q.Y + q.X * p.Y) * cr / 24;
            }
        foreach (var (c, r, sign) in o.Circles)
        {
            double ca = Math.Sign(sign) * Math.PI * r * r;
            a += ca; qx += ca * c.Y; qy += ca * c.X;
            ixx += ca * (r * r / 4 + c.Y * c.Y);
            iyy += ca * (r * r / 4 + c.X * c.X);
            ixy += ca * c.X * c.Y;
        }
        if (a < 0) { a = -a; qx = -qx; qy = -qy; ixx = -ixx; iyy = -iyy; ixy = -ixy; }
    }

    private static void Extent(SectionOutline o, out double minX, out double maxX, out double minY, out double maxY)
    {
        minX = minY = double.MaxValue; maxX = maxY = double.MinValue;
        foreach (PointD[] poly in o.Polygons)
            foreach (PointD p in poly)
            {
                minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
            }
        foreach (var (c, r, _) in o.Circles)
        {
            minX = Math.Min(minX, c.X - r); maxX = Math.Max(maxX, c.X + r);
            minY = Math.Min(minY, c.Y - r); maxY = Math.Max(maxY, c.Y + r);
        }
    }
}
