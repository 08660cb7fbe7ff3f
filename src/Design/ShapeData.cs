/*
 * Converts a modelled cross-section, or a cold-formed geometry, into one mutable set of millimetre
 * dimensions and properties for the design checks. From does the work in order: it scales the
 * section's properties by powers of the model's length-to-mm factor, sets the fillet distance, and
 * integrates the outline in strips for the plastic moduli. It then adds torsion and warping
 * constants per shape and lets BuiltUp overwrite piece dimensions and pair constants last. Checks
 * read the axis views (I, S, Z, R, Depth) chosen by Minor, and WithStability or OtherAxis hand out
 * shallow clones that leave the original untouched.
 */
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

// Section dimensions and properties (in mm) used by the design checks, taken from a 3D section
// or from a cold-formed geometry.
public sealed class ShapeData
{
    public SectionShape Shape;
    /// <summary>
    /// Once filled by From or FromColdFormed, lengths are in mm, areas in mm², moduli in mm³,
    /// inertias and J in mm⁴ and Cw in mm⁶; Sx always equals the smaller of SxTop and SxBottom.
    /// </summary>
    public double A, Ix, Iy, Sx, Sy, Zx, Zy, Rx, Ry, J, Cw, H, B, D, T, Tf, Tw, SxTop, SxBottom;
    public double C;             // fillet distance clear of flanges (k1), mm
    public bool Welded, RolledWithoutC, Minor;  // welded section / hot-rolled with no k1 in the table
    public SectionArrangement Built;            // None: a single shape, not built-up
    public double Ri, Gap, Yo, R1, R2, Rz;      // built-up: piece radius / gap / centroid offset (mm); R1,R2: star principal radii of gyration (mm)
    public int Parts = 1;                   // pieces in the arrangement (angles in double angle, channels)
    public string PieceName = "";           // display name of the pieces ("angles" / "channels")
    /// <summary>
    /// -1 means not set, so until WithStability runs IxSection and IySection fall back to Ix and
    /// Iy.
    /// </summary>
    private double _ixOwn = -1, _iyOwn = -1;        // section's own Ix/Iy, kept for the presentation
    /// <summary>
    /// d − 2c is used only when c exceeds the flange thickness and leaves a positive web, e.g. H =
    /// 300, C = 30 gives 240; a welded shape keeps C = 0 and gets H − 2·Tf.
    /// </summary>
    public double HWeb => C > Tf && C * 2 < H ? H - 2 * C : H - 2 * Tf;   // straight part of the web: d − 2c
    /// <summary>
    /// HWebDef picks its text with the same test as HWeb, so the printed formula always matches the
    /// value.
    /// </summary>
    public string HWebText => HWebDef("h", true);
    // sym: the symbol to print; kind: whether a welded section is tagged as such
    public string HWebDef(string sym, bool kind)
        => C > Tf && C * 2 < H
            ? $"{sym} = d − 2c = {DesignFormat.Mm(HWeb)} (hot-rolled, c = {DesignFormat.Mm(C)}: fillets excluded)"
            // root radius unpublished: fillets NOT excluded — conservative
            : RolledWithoutC
                ? $"{sym} = d − 2tf = {DesignFormat.Mm(HWeb)} (hot-rolled, root radius not given: fillets not excluded, conservative)"
                : $"{sym} = d − 2tf = {DesignFormat.Mm(HWeb)}{(kind && Welded ? " (welded)" : "")}";

    /// <summary>
    /// When Tw or the web height is not positive it falls back to the 0.76 bound; e.g. HWeb/Tw =
    /// 100 gives 4/10 = 0.4, HWeb/Tw = 16 gives 1.0 clamped to 0.76, and ratios above about 130 hit
    /// the 0.35 floor.
    /// </summary>
    public double Kc => Tw > 0 && HWeb > 0 ? Math.Clamp(4.0 / Math.Sqrt(HWeb / Tw), 0.35, 0.76) : 0.76;

    public double IxSection => _ixOwn >= 0 ? _ixOwn : Ix;
    public double IySection => _iyOwn >= 0 ? _iyOwn : Iy;
    /// <summary>
    /// Still reports the section's own inertia about the checked axis after WithStability has
    /// replaced Ix and Iy.
    /// </summary>
    public double ISection => Minor ? IySection : IxSection;
    /// <summary>
    /// Returns a shallow clone whose Rx and Ry are recomputed over the unchanged area, so a zero A
    /// yields infinite or NaN radii; a second call on the clone keeps the first own Ix and Iy
    /// because IxSection already returns them.
    /// </summary>
    public ShapeData WithStability(double ixMin, double iyMin, double jMin, double cwMin, ShapeData dimsFrom = null)
    {
        var c = (ShapeData)MemberwiseClone();
        c._ixOwn = IxSection; c._iyOwn = IySection;
        c.Ix = ixMin; c.Iy = iyMin; c.J = jMin; c.Cw = cwMin;
        c.Rx = Math.Sqrt(ixMin / A); c.Ry = Math.Sqrt(iyMin / A);
        // optionally take the section depth/width/diameter from another shape
        if (dimsFrom != null) { c.H = dimsFrom.H; c.B = dimsFrom.B; c.D = dimsFrom.D; }
        return c;
    }
    /// <summary>The same wide-flange shape read about its other planar axis (∥ to the flanges).</summary>
    public ShapeData OtherAxis() { var c = (ShapeData)MemberwiseClone(); c.Minor = !Minor; return c; }

    // The axis the bending check runs about, from the shape and section orientation (AISC strong axis)
    public double I => Minor ? Iy : Ix;
    /// <summary>
    /// On the strong axis the smaller extreme-fibre modulus governs, so an unsymmetric shape is
    /// checked at its weaker fibre.
    /// </summary>
    public double S => Minor ? Sy : Math.Min(SxTop, SxBottom);
    public double Z => Minor ? Zy : Zx;
    public double R => Minor ? Ry : Rx;
    public double ROut => Minor ? Rx : Ry;            // the other planar axis (Rx for the strong one, Ry for the weak one)
    public double Depth => IsRound ? D : (Minor ? B : H);
    public double Width => IsRound ? D : (Minor ? H : B);
    public bool IsRound => Shape == SectionShape.Circle || Shape == SectionShape.HollowCircle;
    public bool IsHollow => Shape == SectionShape.HollowCircle || Shape == SectionShape.HollowRect;

    /// <summary>
    /// Gives the shear stress for T = 1, so callers multiply by the actual torque, and how receives
    /// the report text; e.g. a hollow rectangle 100 × 200 × 10 gives Ao = 90·190 = 17100 mm² and
    /// 1/(2·17100·10) ≈ 2.92e-6 per N·mm.
    /// </summary>
    public double TorsionStressPerUnit(out string how)   // τ per unit torsion (T = 1)
    {
        switch (Shape)
        {
            case SectionShape.HollowRect:
                double ao = (B - T) * (H - T);
                how = "τ = T/(2·Ao·t), Ao = (B − t)(H − t) = " + DesignFormat.Mm2(ao);
                return 1 / (2 * ao * T);
            case SectionShape.Circle: case SectionShape.HollowCircle:
                how = "τ = T·r/J"; return D / 2 / J;
            case SectionShape.Rectangle:
                double t = Math.Min(B, H);
                how = "τ = T·t/J with t = " + DesignFormat.Mm(t) + " (conservative for a solid section)"; return t / J;
            case SectionShape.Angle:
                how = "τ = T·t/J with t = " + DesignFormat.Mm(T); return T / J;
            default:
                double th = Math.Max(Tf, Tw);
                how = "τ = T·t/J with t = max(tf, tw) = " + DesignFormat.Mm(th) + " (St. Venant torsion; warping stresses not included)";
                return th / J;
        }
    }

    // A cold-formed generic shape whose properties were computed elsewhere: missing elastic moduli
    // are derived from the inertias, and the plastic moduli are taken equal to the elastic ones.
    public static ShapeData FromColdFormed(ColdFormedGeometry g)
    {
        var d = new ShapeData();
        d.Shape = SectionShape.General;
        d.A = g.A; d.Ix = g.Ix; d.Iy = g.Iy;
        // Zero or negative moduli are derived from the inertias, Sx with the extreme fibre at half
        // depth, e.g. Ix = 8e6 mm⁴ and H = 200 give 8e4 mm³.
        d.Sx = g.Sx > 0 ? g.Sx : g.Ix / (g.H / 2);
        d.Sy = g.Sy > 0 ? g.Sy : g.Iy / g.B;
        d.SxTop = d.SxBottom = d.Sx; d.Zx = d.Sx; d.Zy = d.Sy;
        d.Rx = Math.Sqrt(g.Ix / g.A); d.Ry = Math.Sqrt(g.Iy / g.A);
        d.H = g.H; d.B = g.B; d.T = g.T; d.Tw = g.T; d.Tf = g.T;      // outer depth/width, constant thickness
        d.J = g.J; d.Cw = g.Cw;
        return d;
    }

    // One 3D section converted for the design checks. Null when its properties failed or the
    // shape is a general one.
    public static ShapeData From(Section s, Model.UnitSystem u)
    {
        var p = s.Properties;                       // computed in the model's units (Imperial: in, in3, in4)
        if (p.Error != null || s.Shape == SectionShape.General) return null;
        // k scales lengths and its powers scale areas, moduli and inertias; e.g. with k = 25.4, 1
        // in⁴ becomes 25.4⁴ = 416231.4256 mm⁴.
        double k = u.LengthToMm, k2 = k * k, k3 = k2 * k, k4 = k3 * k;

        var d = new ShapeData();
        d.Shape = s.Shape; d.Minor = false;     // orientation comes from the member (per check)
        d.A = p.A * k2; d.Ix = p.Ix * k4; d.Iy = p.Iy * k4;
        d.SxTop = p.SxTop * k3; d.SxBottom = p.SxBottom * k3; d.Sy = p.Sy * k3;
        d.Rx = p.Rx * k; d.Ry = p.Ry * k;
        d.H = Section.HOf(s) * k; d.B = Section.BOf(s) * k; d.D = RoundSection.Of(s).D * k;
        d.T = Section.TOf(s) * k; d.Tf = FlangedSection.Of(s).Tf * k; d.Tw = FlangedSection.Of(s).Tw * k;
        // Sx must hold the governing fibre modulus before the plastic moduli are scaled against it
        // below.
        d.Sx = Math.Min(d.SxTop, d.SxBottom);

        // k1 (fillet distance clear of the flanges): from the table, or estimated as tf + the root
        // radius when the table omits it
        if (s.Shape == SectionShape.WideFlange || s.Shape == SectionShape.Channel)
        {
            // Welded sections leave C at 0, so HWeb uses H − 2·Tf; the estimate adds tf and root
            // radius in model units before scaling by k, and RolledWithoutC switches HWebDef to
            // its conservative note.
            if (FlangedSection.Of(s).IsWelded) d.Welded = true;
            else if (s.Table != null && s.Table.C > 0) d.C = s.Table.C * k;
            else if (s.RootRadius > 0) d.C = (FlangedSection.Of(s).Tf + s.RootRadius) * k;
            else d.RolledWithoutC = true;
        }

        // Zx/Zy: computed for every shape (mm^3 = model^3 x k3)
        d.Zx = PlasticModulus(s, true) * k3; d.Zy = PlasticModulus(s, false) * k3;
        // For tabulated sections the outline-based Z is multiplied by S/S_geo to follow the
        // table's elastic moduli, e.g. table Sx = 1000 against geometric 980 raises Zx by about 2
        // %; a zero geometric modulus leaves Z unscaled.
        if (s.Table != null)
        {
            // Scale the computed plastic moduli by the ratio of the section's elastic moduli to the
            // purely geometric ones.
            var gp = s.GeometricProperties;
            double sxGeo = Math.Min(gp.SxTop, gp.SxBottom) * k3, syGeo = gp.Sy * k3;
            if (sxGeo > 0) d.Zx *= d.Sx / sxGeo;
            if (syGeo > 0) d.Zy *= d.Sy / syGeo;
        }
        // These locals shadow the converted mm values, so every formula below works in mm.
        double H = d.H, B = d.B, T = d.T, tf = d.Tf, tw = d.Tw;
        switch (s.Shape)
        {
            case SectionShape.WideFlange:   // Vlasov
                // Sum of b·t³/3 over two flanges of width B and a web running H − tf between
                // flange mid-planes; Cw uses the same mid-plane distance.
                d.J = (2 * B * Math.Pow(tf, 3) + (H - tf) * Math.Pow(tw, 3)) / 3;
                d.Cw = d.Iy * Math.Pow(H - tf, 2) / 4;
                break;
            case SectionShape.Channel:      // Boresi
                d.J = (2 * B * Math.Pow(tf, 3) + (H - tf) * Math.Pow(tw, 3)) / 3;
                double xc = B - tw / 2, dd = H - tf;    // flange width to the web centre; distance between flange mid-planes
                d.Cw = tf * Math.Pow(xc, 3) * dd * dd / 12 * (3 * xc * tf + 2 * dd * tw) / (6 * xc * tf + dd * tw);
                break;
            case SectionShape.HollowRect:
                // Written with centreline sides a = B − T and b = H − T, so 2·t·a²·b²/(a + b);
                // e.g. 100 × 200 × 10 gives 2·10·8100·36100/280 ≈ 2.09e7 mm⁴.
                d.J = 2 * T * Math.Pow(B - T, 2) * Math.Pow(H - T, 2) / (B + H - 2 * T);
                break;
            case SectionShape.HollowCircle:
                d.J = d.Ix + d.Iy;
                break;
            case SectionShape.Circle:
                d.J = Math.PI * Math.Pow(d.D, 4) / 32;
                break;
            case SectionShape.Rectangle:
                double sh = Math.Max(B, H), lo = Math.Min(B, H);
                // sh is the longer side and lo the shorter; e.g. a 100 × 100 square gives
                // 100·100³·(1/3 − 0.21·(1 − 1/12)) ≈ 1.41e7 mm⁴.
                d.J = sh * lo * lo * lo * (1.0 / 3 - 0.21 * lo / sh * (1 - Math.Pow(lo / sh, 4) / 12));
                break;
            case SectionShape.Tee:          // half I-beam (Boresi)
                d.J = (B * Math.Pow(tf, 3) + (H - tf / 2) * Math.Pow(tw, 3)) / 3;
                break;
            // B + H − T is the sum of the two leg centreline lengths.
            case SectionShape.Angle: d.J = (B + H - T) * T * T * T / 3; break;   // Roark, equal legs
        }
        // This runs before BuiltUp, which replaces J again for pairs.
        if (s.Table != null && s.Table.J > 0) d.J = s.Table.J * k4;   // published J is more accurate than the thin-wall formula

        // Built-up pairs take the piece's dimensions and pair properties; a single angle keeps the
        // piece's minimum radius of gyration.
        if (s.IsBuiltUp) BuiltUp(d, s, p, k);
        else if (s.Shape == SectionShape.Angle) d.Rz = s.PieceMinRadius() * k;
        return d;
    }

    /// <summary>
    /// Mutates d in place and must run after the single-shape conversion. It replaces H, B, T and J
    /// with piece-based values and always sets two parts. A, inertias and moduli stay as converted
    /// from the arrangement's properties.
    /// </summary>
    static void BuiltUp(ShapeData d, Section s, SectionProperties p, double k)
    {
        Section piece = s.Piece();
        double k4 = k * k * k * k;
        d.Built = s.Arrangement;
        d.Parts = 2;
        d.Gap = s.Gap * k;
        d.Ri = s.PieceMinRadius() * k;
        d.J = 2 * s.PieceJ() * k4;                 // two identical pieces
        d.H = Section.HOf(piece) * k; d.B = Section.BOf(piece) * k; d.T = Section.TOf(piece) * k;
        if (s.Shape == SectionShape.Angle)
        {
            d.PieceName = "angles";
            d.Cw = 0;                                            // warping constant neglected for angles
            if (s.Arrangement == SectionArrangement.BackToBack) d.Yo = p.Cy * k - d.T / 2;  // centroid offset less half the leg thickness
            if (s.Arrangement == SectionArrangement.Star)
            {
                // The star's principal inertias are divided by the pair area in model units, and
                // the resulting radius is then scaled by k.
                s.Principal(out double i1, out double i2, out _);
                d.R1 = Math.Sqrt(i1 / p.A) * k;
                d.R2 = Math.Sqrt(i2 / p.A) * k;
            }
        }
        else
        {
            d.PieceName = "channels";
            d.Shape = SectionShape.WideFlange;     // the channel pair is checked as a wide-flange shape
            d.B = 2 * Section.BOf(piece) * k;      // pair width
            // Cw of the pair: flanges of both channels from gap/2 to gap/2 + piece width off the centre
            double gc = d.Gap / 2, xL = Section.BOf(piece) * k, hc = d.H - d.Tf;
            // Integral of x²·tf from gc to gc + xL, times 2; e.g. gap 10, width 100, tf 10 gives
            // 2·10·(105³ − 5³)/3 ≈ 7.72e6 mm⁴.
            double iFlange = 2 * d.Tf * (Math.Pow(gc + xL, 3) - Math.Pow(gc, 3)) / 3;   // flange inertia about the pair's axis
            d.Cw = iFlange * hc * hc / 2;
        }
    }

    // Plastic modulus Z = area x |distance between the two equal-area halves|, about one axis.
    // The section is cut into thin strips whose widths are summed (holes subtract by winding),
    // so it handles channels, T-sections, angles, built-up and round shapes alike.
    static double PlasticModulus(Section s, bool aboutX)
    {
        var o = s.Outline();
        var polys = o.Polygons;
        var circles = o.Circles;
        // Finds the outline's extent along the cut direction; an empty or zero-height outline
        // returns 0.
        double lo = double.MaxValue, hi = double.MinValue;
        foreach (var poly in polys) foreach (var pt in poly)
        { lo = Math.Min(lo, Along(pt, aboutX)); hi = Math.Max(hi, Along(pt, aboutX)); }
        foreach (var (c, r, _) in circles) { lo = Math.Min(lo, Along(c, aboutX) - r); hi = Math.Max(hi, Along(c, aboutX) + r); }
        if (hi <= lo) return 0;
        // Equal strips sampled at their centres, e.g. a 300 mm depth gives 0.075 mm strips.
        const int n = 4000;
        double step = (hi - lo) / n;
        var width = new double[n];
        for (int i = 0; i < n; i++)
        {
            double c = lo + (i + 0.5) * step;
            double w = 0;
            foreach (var poly in polys)
            {
                // Twice the signed shoelace area, of which only the sign is used:
                // counter-clockwise rings add width, clockwise rings subtract it, and a degenerate
                // ring adds nothing.
                double winding = 0;
                for (int j = 0; j < poly.Length; j++)
                {
                    var p = poly[j]; var q = poly[(j + 1) % poly.Length];
                    winding += p.X * q.Y - q.X * p.Y;
                }
                var xs = new List<double>();
                for (int j = 0; j < poly.Length; j++)
                {
                    var p = poly[j]; var q = poly[(j + 1) % poly.Length];
                    double pa = Along(p, aboutX), qa = Along(q, aboutX);
                    // The half-open test counts a vertex lying exactly on c once and skips edges
                    // parallel to the cut, which also keeps qa − pa from being zero.
                    if ((pa <= c && qa > c) || (qa <= c && pa > c))
                        xs.Add(Across(p, aboutX) + (c - pa) / (qa - pa) * (Across(q, aboutX) - Across(p, aboutX)));
                }
                xs.Sort();
                for (int j = 0; j + 1 < xs.Count; j += 2) w += Math.Sign(winding) * Math.Abs(xs[j + 1] - xs[j]);
            }
            // circles add (+1) or remove (-1) their chord width
            foreach (var (ctr, r, kind) in circles) { double dd = c - Along(ctr, aboutX); if (Math.Abs(dd) < r) w += kind * 2 * Math.Sqrt(r * r - dd * dd); }
            // Clamped so overlapping holes cannot give a negative width.
            width[i] = Math.Max(0, w);
        }
        double total = 0;
        for (int i = 0; i < n; i++) total += width[i];
        // half holds the whole area; the loop stops where the running area first reaches half of
        // it and interpolates inside that strip to place the neutral axis pos.
        double half = total * step, run = 0, pos = lo;
        for (int i = 0; i < n; i++)
        {
            double cell = width[i] * step;
            if (run + cell >= half / 2)
            {
                pos = lo + i * step + (cell > 0 ? (half / 2 - run) / cell * step : 0);
                break;
            }
            run += cell;
        }
        double z = 0;
        // First moment of both halves about the neutral axis; e.g. a 100 × 200 rectangle about X
        // puts pos at mid-depth and gives Z = 100·200²/4 = 1.0e6 mm³.
        for (int i = 0; i < n; i++) z += Math.Abs(lo + (i + 0.5) * step - pos) * width[i] * step;
        return z;
    }

    /// <summary>
    /// About X, strips are cut at constant Y and widths are measured in X; about Y the roles swap.
    /// </summary>
    static double Along(Geometry.PointD p, bool aboutX) => aboutX ? p.Y : p.X;
    static double Across(Geometry.PointD p, bool aboutX) => aboutX ? p.X : p.Y;
}
