/*
 * Derives the section geometry of single and back-to-back cold-formed C and Z profiles in
 * millimetres from a section's model-unit dimensions and table. From scales the table values,
 * calls Compute for the thin-wall constants, and then uses the table's J when it has one.
 * CentreLine builds the sharp-cornered mid-wall polyline that Compute integrates.
 * RoundedCentreLine fillets that polyline, and RoundedProperties integrates the result to give
 * area, second moments and moduli for a given bend radius. Recompute, SetBendRadius and MakeCustom
 * write those results back into the section table in model units.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

public sealed class ColdFormedGeometry
{
    public bool IsZ;
    public bool Lips45;
    /// <summary>
    /// Set by From in mm and powers of mm. A, Ix, Iy, Sx and Sy are the table values scaled; Ixy,
    /// Cw and Xo come from Compute, and J comes from Compute unless the table has a positive J.
    /// </summary>
    public double H, B, D, T, R, A,
                  Ix, Iy, Sx, Sy, J, Cw, Ixy, Xo;
    /// <summary>
    /// Flat widths between bends, never below T for the web and flange, filled only by Compute.
    /// </summary>
    public double WWeb, WFlange, WLip;
    /// <summary>
    /// Centre-line lengths of web, flange and lip, refreshed on every CentreLine call.
    /// </summary>
    public double AWeb, BFlange, CLip;

    public bool HasLips => D > 0;
    public bool IsDouble;
    public double Gap;
    /// <summary>
    /// Piece holds the single-profile geometry a doubled section was built from; Ri is that piece's
    /// radius of gyration about its y axis.
    /// </summary>
    public ColdFormedGeometry? Piece;
    public double Ri;

    public static bool IsColdFormed(Section s) => s is ColdFormedSection { IsColdFormed: true };
    public static bool IsCustom(Section s) => IsColdFormed(s) && s.Table.Custom;

    /// <summary>
    /// Creates a custom section from scratch: a lipped C with default sheet dimensions,
    /// its properties computed from them.
    /// </summary>
    public static ColdFormedSection MakeCustom(Section from)
    {
        // Turns the millimetre defaults into model units: with LengthToMm = 1000 the depth becomes
        // 0.2.
        double k = 1.0 / DisplayUnits.Model.LengthToMm;
        var section = new LippedCSection
        {
            Id = from.Id, Name = from.Name, MaterialId = from.MaterialId,
            CoverMm = from.CoverMm, RhoColumnPct = from.RhoColumnPct,
            Arrangement = SectionArrangement.Single, Gap = 0
        };
        section.H = 200 * k;
        section.B = 70  * k;
        section.T = 2  * k;
        section.Table = new SectionTable
        {
            Family = section.StandardFamily,
            Lip = 20 * k, R = 3 * k, Custom = true
        };
        section.RootRadius = section.Table.R;
        // The defaults pass every Recompute check with R + t = 5 mm: the depth 200 exceeds 10, the
        // flange 70 exceeds 10 and the lip 20 exceeds 5.
        Recompute(section);
        return section;
    }

    /// <summary>
    /// Re-derives a custom section's properties from its current H, B, t, lip and
    /// inside radius, integrating the rounded centre-line. Returns a validation
    /// message, or null when applied.
    /// </summary>
    public static string? Recompute(Section s)
    {
        if (!IsCustom(s)) return "Not a user-defined cold-formed section.";
        // Everything below works in mm, so the model-unit table values are multiplied by k going
        // in and divided by powers of k coming out.
        double k = DisplayUnits.Model.LengthToMm;
        double h = Section.HOf(s) * k, b = Section.BOf(s) * k, t = Section.TOf(s) * k;
        double lip = s.Table.Lip * k, r = s.Table.R * k;
        bool isZ = s is ZSection;
        bool hasLips = s is LippedCSection || (isZ && lip > 0);

        // The checks run in this order and the first failure is returned with the table untouched.
        // The depth always needs room for two bends of R + t; the flange needs two bends with lips
        // and one without.
        if (t <= 0) return "The thickness t must be positive.";
        if (r < 0)  return "The inside radius R cannot be negative.";
        if (h - 2 * (r + t) <= 0)     return $"The depth H must be more than 2(R + t) = {2 * (r + t):0.##} mm.";
        if (hasLips && b - 2 * (r + t) <= 0) return $"The flange width B must be more than 2(R + t) = {2 * (r + t):0.##} mm.";
        if (!hasLips && b - (r + t) <= 0)    return $"The flange width B must be more than R + t = {r + t:0.##} mm.";
        if (hasLips && lip - (r + t) <= 0)   return $"The lip D must be more than R + t = {r + t:0.##} mm (or choose a type without lips).";

        // A plain C keeps no lip. A Z without lips already has a lip of zero or less, since
        // hasLips is otherwise true for a Z.
        if (!hasLips && !isZ) s.Table.Lip = 0;
        double mm2 = k * k, mm3 = mm2 * k, mm4 = mm3 * k;
        // Builds the mm geometry of the profile; From can still reject it, for example when 2t is
        // not less than both H and B.
        var g = From(s.Piece(), DisplayUnits.Model);
        if (g == null) return "These dimensions do not make a cold-formed section.";
        // Uses the unclamped radius r rather than the clamped g.R, so the properties belong to the
        // radius the user entered.
        g.RoundedProperties(r, out double ar, out double ix, out double iy, out double ixy,
                            out double sx, out double sy);
        s.Table = s.Table.Copy();
        s.Table.A  = ar / mm2;
        s.Table.Ix = ix / mm4;  s.Table.Iy = iy / mm4;
        s.Table.Sx = sx / mm3;  s.Table.Sy = sy / mm3;
        s.Table.J  = 0;          // the thin-wall J is wrong as the corners round off
        // For an area of 700 mm², 700 × 1e-6 × 7850 gives 5.495 kg/m.
        s.Table.MassPerMetre = ar * 1e-6 * 7850;             // kg/m, steel
        s.RootRadius = s.Table.R;
        // The cast assumes every custom section is a GeneralSection; otherwise it throws
        // InvalidCastException after the table has already been rewritten.
        var gsec = (GeneralSection)s;
        gsec.GeneralA = s.Table.A;  gsec.GeneralIx = s.Table.Ix;  gsec.GeneralIy = s.Table.Iy;
        gsec.GeneralJ = s.PieceJ();
        return null;
    }

    public int Parts => IsDouble ? 2 : 1;
    public string KindName => IsZ ? (Lips45 ? "Z with 45° lips" : "Z with 90° lips")
                          : HasLips ? "lipped C" : "plain C";

    /// <summary>
    /// Whether a section's inside radius is still the value the library/standard
    /// supplied, so its library properties still belong to that radius. A custom
    /// radius fails this check and the properties are recomputed for it.
    /// </summary>
    public static bool IsPublishedRadius(Section s)
    {
        // Returns true for anything with no cold-formed table, so callers leave it alone. A custom
        // section always returns false. A section with no library entry counts as published.
        if (s == null || s.Table == null || s is not ColdFormedSection) return true;
        if (s.Table.Custom) return false;
        var lib = SectionLibrary.Find(Section.BaseName(s.Name));
        // Compares in mm, with the section's radius scaled from model units.
        return lib == null || Math.Abs(lib.R - s.Table.R * DisplayUnits.Model.LengthToMm) < 1e-6;
    }

    /// <summary>
    /// Geometry of a section, read from its own dimensions and its own table.
    /// </summary>
    public static ColdFormedGeometry? From(Section s, UnitSystem u)
    {
        // A built-up general section is handled by Doubled, which calls back here for its single
        // piece.
        if (s is { IsBuiltUp: true, Shape: SectionShape.General }) return Doubled(s, u);
        if (s is not ColdFormedSection cf || cf.Table == null) return null;
        double k = u.LengthToMm;
        var g = new ColdFormedGeometry
        {
            H = Section.HOf(s) * k, B = Section.BOf(s) * k, T = Section.TOf(s) * k,
            D = cf.Table.Lip * k, R = cf.Table.R * k
        };
        // Rejects sizes that are not positive, or where the wall fills the smaller of H and B,
        // before any division by these values.
        if (g.H <= 0 || g.B <= 0 || g.T <= 0 || 2 * g.T >= Math.Min(g.H, g.B)) return null;
        // A lip no longer than the wall thickness is treated as no lip at all.
        if (g.D <= g.T) g.D = 0;
        if (cf is ZSection z) { g.IsZ = true; g.Lips45 = z.Lips45; }
        else if (cf is PlainCSection) g.D = 0;
        // Clamps R so that two bends plus walls fit inside the smaller of H and B and a bend fits
        // within the lip. The 1e-6 keeps the flat width strictly positive. With H 200, B 70 and T
        // 2, rMax is just under 33.
        double rMax = Math.Min(g.H, g.B) / 2 - g.T - 1e-6;
        if (g.HasLips) rMax = Math.Min(rMax, g.D - g.T - 1e-6);
        g.R = Math.Max(0, Math.Min(g.R, rMax));
        double mm2 = k * k, mm3 = mm2 * k, mm4 = mm3 * k;
        var tb = s.Table;
        g.A = tb.A * mm2;
        g.Ix = tb.Ix * mm4;  g.Iy = tb.Iy * mm4;
        g.Sx = tb.Sx > 0 ? tb.Sx * mm3 : 0;  g.Sy = tb.Sy > 0 ? tb.Sy * mm3 : 0;
        // Compute runs after the table scaling because it overwrites J. Table values are used
        // afterwards only where they are better.
        g.Compute();                                 // gives Cw, Xo and the thin-wall J
        // Recompute stores J = 0, so a custom section keeps the thin-wall J from Compute.
        if (tb.J > 0) g.J = tb.J * mm4;              // the table's J is better
        return g;
    }

    /// <summary>
    /// A double section: two of the piece back to back, their webs together or a
    /// gap apart, built here from the piece. The twisting constant J doubles with
    /// the area; A and I come from the section's properties, and the section is
    /// symmetric about both axes.
    /// </summary>
    private static ColdFormedGeometry? Doubled(Section s, UnitSystem u)
    {
        var one = From(s.Piece(), u);
        // Only C pieces can be doubled; a Z piece or a piece that failed yields null.
        if (one == null || one.IsZ) return null;
        var props = s.Properties;
        if (props.Error != null) return null;
        double k = u.LengthToMm, mm3 = k * k * k, mm4 = mm3 * k;
        // The shallow clone carries H, B, D, T, R, the flat widths and the kind flags from the
        // piece. The lines below overwrite only the whole-section values.
        var g = (ColdFormedGeometry)one.MemberwiseClone();
        g.IsDouble = true; g.Piece = one; g.Gap = s.Gap * k;
        // Radius of gyration of one piece about its own y axis, e.g. sqrt(200000 / 700) ≈ 16.9 mm.
        g.Ri = Math.Sqrt(one.Iy / one.A);
        g.A = 2 * one.A;
        g.Ix = props.Ix * mm4;  g.Iy = props.Iy * mm4;
        // Takes the smaller of the top and bottom moduli so the stress check uses the extreme
        // fibre that governs.
        g.Sx = Math.Min(props.SxTop, props.SxBottom) * mm3;  g.Sy = props.Sy * mm3;
        g.J = 2 * one.J;
        g.Ixy = 0; g.Xo = 0;                 // the built-up section is symmetric
        double h = g.H - g.T;
        // h = H − T is the centre-line distance between the flanges. For an Iy of 2e6 mm⁴ and h =
        // 198 mm, Cw = 2e6 × 198² / 4 ≈ 1.96e10 mm⁶.
        g.Cw = g.Iy * h * h / 4;             // two channels, parallel webs
        return g;
    }

    /// <summary>
    /// Centre-line of the cross-section through the middle of the wall, as corner
    /// points. The first coordinate runs along the flanges, the second along the web.
    /// </summary>
    public List<double[]> CentreLine()
    {
        double t = T;
        double web    = H - t;
        // With lips both flange ends sit at wall mid-planes, so a full t is removed; a free flange
        // end is the sheet edge, so only t/2 is removed.
        double flange = HasLips ? B - t : B - t / 2;
        double lip    = HasLips ? D - t / 2 : 0;
        // With H 200, B 70, D 20 and t 2, the lengths are web 198, flange 68 and lip 19. A lipped
        // C then runs (68,19), (68,0), (0,0), (0,198), (68,198), (68,179).
        AWeb = web;  BFlange = flange;  CLip = lip;

        var p = new List<double[]>();
        if (!IsZ)                                  // C section
        {
            // The points go from one lip tip round to the other, and Compute and Sectorial depend
            // on that single unbranched order.
            if (HasLips) p.Add(new[] { flange, lip });
            p.Add(new[] { flange, 0.0 });
            p.Add(new[] { 0.0,    0.0 });
            p.Add(new[] { 0.0,    web });
            p.Add(new[] { flange, web });
            if (HasLips) p.Add(new[] { flange, web - lip });
        }
        else                                       // Z section
        {
            // A 45° lip of length 19 splits into 13.4 inward along the flange and 13.4 along the
            // web direction; a 90° lip has no inward part.
            double base_ = Lips45 ? lip * Math.Sqrt(0.5) : 0;
            double tip   = Lips45 ? lip * Math.Sqrt(0.5) : lip;
            // The flanges of a Z point in opposite directions, so the bottom one runs to negative
            // x, giving the point-symmetric shape.
            if (HasLips) p.Add(new[] { -flange + base_, tip });
            p.Add(new[] { -flange, 0.0 });
            p.Add(new[] { 0.0,     0.0 });
            p.Add(new[] { 0.0,     web });
            p.Add(new[] { flange,  web });
            if (HasLips) p.Add(new[] { flange - base_, web - tip });
        }
        return p;
    }

    /// <summary>
    /// Properties of the thin-walled open section: Ixy, J, the shear centre,
    /// the warping constant Cw, and the flat widths of web, flange and lip,
    /// computed here from the centre-line.
    /// </summary>
    private void Compute()
    {
        double t = T;
        var p = CentreLine();
        int n = p.Count;

        // centroid: thickness times centre-line through the middle of each flat
        double area = 0, xw = 0, yw = 0;
        // Each flat counts as length × t with its centroid at the midpoint of its end points.
        for (int i = 0; i < n - 1; i++)
        {
            double L = Len(p[i], p[i + 1]);
            area += L * t;
            xw += L * t * (p[i][0] + p[i + 1][0]) / 2;
            yw += L * t * (p[i][1] + p[i + 1][1]) / 2;
        }
        double xg = xw / area, yg = yw / area;

        // second moments and the torsion constant on the centroidal axes
        double iix = 0, iiy = 0, iixy = 0, j = 0;
        for (int i = 0; i < n - 1; i++)
        {
            double L = Len(p[i], p[i + 1]);
            double a1 = p[i][0] - xg, a2 = p[i][1] - yg;
            double b1 = p[i + 1][0] - xg, b2 = p[i + 1][1] - yg;
            // Lin integrates the square of the linearly varying offset along the flat. The
            // through-thickness t³ terms are dropped here; RoundedProperties includes them.
            iix  += Lin(a2, b2, a2, b2) * L * t;
            iiy  += Lin(a1, b1, a1, b1) * L * t;
            iixy += Lin(a1, b1, a2, b2) * L * t;
            // Open thin-wall torsion constant, Σ L t³ / 3: 198 × 8 / 3 = 528 mm⁴ for the 198 web
            // at t 2.
            j    += L * t * t * t / 3;
        }
        Ixy = iixy;  J = j;

        // sectorial area about the centroid, then about the shear centre
        double[] sl = Sectorial(p, xg, yg);
        double psx = 0, psy = 0;
        for (int i = 0; i < n - 1; i++)
        {
            double L = Len(p[i], p[i + 1]);
            psx += Lin(sl[i], sl[i + 1], p[i][0] - xg, p[i + 1][0] - xg) * L * t;
            psy += Lin(sl[i], sl[i + 1], p[i][1] - yg, p[i + 1][1] - yg) * L * t;
        }
        double det = iix * iiy - iixy * iixy;
        // Solves the 2×2 system of second moments against the sectorial products to get the
        // shear-centre offset from the centroid. det is zero only when the section is degenerate.
        double dx = (iiy * psy - iixy * psx) / det;
        double dy = (iixy * psy - iix * psx) / det;
        // Re-poled at the shear centre, then shifted by its area-weighted mean so that the
        // integral of ω is zero before squaring.
        double[] w = Sectorial(p, xg + dx, yg + dy);
        double wAv = 0;
        for (int i = 0; i < n - 1; i++) wAv += (w[i] + w[i + 1]) / 2 * Len(p[i], p[i + 1]) * t;
        wAv /= area;
        double cw = 0;
        for (int i = 0; i < n - 1; i++)
        {
            double w1 = w[i] - wAv, w2 = w[i + 1] - wAv;
            cw += Lin(w1, w2, w1, w2) * Len(p[i], p[i + 1]) * t;
        }
        Cw = Math.Abs(cw);

        // shear centre offset from the centroid: zero for a Z
        Xo = IsZ ? 0 : dx;

        // flat widths between the bends
        double d = R + t;
        WWeb    = Math.Max(t, H - 2 * d);
        WFlange = Math.Max(t, HasLips ? B - 2 * d : B - d);
        WLip    = HasLips ? Math.Max(t, D - d) : 0;
    }

    private static double Len(double[] a, double[] b)
        => Math.Sqrt(Math.Pow(b[0] - a[0], 2) + Math.Pow(b[1] - a[1], 2));

    /// <summary>
    /// Centre-line with each bend rounded on the mid-surface for the clear inside
    /// radius rInside, each arc drawn with perArc segments.
    /// </summary>
    public List<double[]> RoundedCentreLine(double rInside, int perArc = 24)
    {
        var pts = CentreLine();
        var outPts = new List<double[]> { pts[0] };
        // The arc follows the mid-wall, so its radius is the inside radius plus t/2: 3 + 1 = 4 mm.
        double rMid = Math.Max(0, rInside) + T / 2;

        for (int i = 1; i < pts.Count - 1; i++)
        {
            double l1 = Len(pts[i - 1], pts[i]), l2 = Len(pts[i], pts[i + 1]);
            double dx1 = (pts[i][0] - pts[i - 1][0]) / l1, dz1 = (pts[i][1] - pts[i - 1][1]) / l1;
            double dx2 = (pts[i + 1][0] - pts[i][0]) / l2, dz2 = (pts[i + 1][1] - pts[i][1]) / l2;
            // theta is the turn angle between the incoming and outgoing directions; the clamp
            // stops rounding pushing the cosine past ±1.
            double theta = Math.Acos(Math.Clamp(dx1 * dx2 + dz1 * dz2, -1.0, 1.0));
            if (theta < 1e-9 || rInside <= 0) { outPts.Add(pts[i]); continue; }   // sharp corner
            double tanHalf = Math.Tan(theta / 2);
            // For a 90° turn, tan 45° = 1, so each tangent point sits 4 mm back from the corner.
            double tangent = rMid * tanHalf;
            // An end segment belongs to one bend only and may be used whole. A shared segment
            // gives each bend half, so adjacent arcs cannot overlap. A shortened tangent also
            // shrinks the radius on the next line.
            double maxTangent = Math.Min(i == 1 ? l1 : l1 / 2,
                                         i == pts.Count - 2 ? l2 : l2 / 2);
            tangent = Math.Min(tangent, maxTangent * 0.999);
            double radius = tangent / tanHalf;
            double tx = pts[i][0] - dx1 * tangent, tz = pts[i][1] - dz1 * tangent;
            // The sign of the cross product tells a left turn from a right turn. It sets the side
            // the arc centre lies on and the sweep direction.
            double cross = dx1 * dz2 - dz1 * dx2;
            double sgn = cross > 0 ? 1 : -1;
            double cx = tx - sgn * dz1 * radius, cz = tz + sgn * dx1 * radius;
            double a0 = Math.Atan2(tz - cz, tx - cx);
            // perArc + 1 points run from the first tangent point round to the second, and the
            // sharp corner itself is dropped.
            for (int k = 0; k <= perArc; k++)
            {
                double ang = a0 + sgn * theta * k / perArc;
                outPts.Add(new[] { cx + radius * Math.Cos(ang), cz + radius * Math.Sin(ang) });
            }
        }
        outPts.Add(pts[^1]);
        return outPts;
    }

    /// <summary>
    /// Cross-section properties for a clear inside radius, by walking the rounded
    /// centre-line and integrating each straight segment exactly, including its own
    /// 1/12 term about its own middle.
    /// </summary>
    public void RoundedProperties(double rInside, out double a, out double ix, out double iy,
                                  out double ixy, out double sx, out double sy)
    {
        double t = T;
        var pts = RoundedCentreLine(rInside);
        int n = pts.Count;
        double ar = 0, xw = 0, yw = 0;
        for (int i = 0; i < n - 1; i++)
        {
            double l = Len(pts[i], pts[i + 1]);
            ar += l * t;
            xw += l * t * (pts[i][0] + pts[i + 1][0]) / 2;
            yw += l * t * (pts[i][1] + pts[i + 1][1]) / 2;
        }
        double xg = xw / ar, yg = yw / ar;
        double iix = 0, iiy = 0, iixy = 0, yMax = 0, xMax = 0;
        for (int i = 0; i < n - 1; i++)
        {
            double l = Len(pts[i], pts[i + 1]);
            double a1 = pts[i][0] - xg, a2 = pts[i][1] - yg;
            double b1 = pts[i + 1][0] - xg, b2 = pts[i + 1][1] - yg;
            double dx = (pts[i + 1][0] - pts[i][0]) / l, dy = (pts[i + 1][1] - pts[i][1]) / l;
            // The line integral is the thin-strip term. The t³/12 term is the strip's own
            // rectangle about its middle, and it applies in full to Ix only for a strip running
            // along x (dx = 1).
            iix  += Lin(a2, b2, a2, b2) * l * t + l * t * t * t * dx * dx / 12;
            iiy  += Lin(a1, b1, a1, b1) * l * t + l * t * t * t * dy * dy / 12;
            iixy += Lin(a1, b1, a2, b2) * l * t - l * t * t * t * dx * dy / 12;
            foreach (double off in new[] { -t / 2, t / 2 })
            {
                // The faces lie ±t/2 along the normal (−dy, dx), so the moduli use the outermost
                // face fibre rather than the centre-line.
                yMax = Math.Max(yMax, Math.Max(Math.Abs(a2 + off * dx), Math.Abs(b2 + off * dx)));
                xMax = Math.Max(xMax, Math.Max(Math.Abs(a1 - off * dy), Math.Abs(b1 - off * dy)));
            }
        }
        a = ar;  ix = iix;  iy = iiy;  ixy = iixy;
        // Dividing by the largest distance gives the smaller, governing modulus.
        sx = iix / yMax;  sy = iiy / xMax;
    }

    /// <summary>
    /// Sets the inside bend radius. A custom section is recomputed; otherwise the
    /// library values are used when they belong to the radius, or the properties
    /// are computed for it. Returns a validation message, or null when applied.
    /// </summary>
    public static string? SetBendRadius(Section s, double rModel)
    {
        if (s == null || s.Table == null) return "Not a cold-formed section.";
        // A built-up section takes its radius limits from its single piece.
        Section src = s.IsBuiltUp ? s.Piece() : s;
        var g = From(src, DisplayUnits.Model);
        if (g == null || g.IsDouble) return "Not a cold-formed section.";
        double k = DisplayUnits.Model.LengthToMm;
        double rMm = rModel * k;
        // Unlike From, this limit does not subtract 1e-6, and the comparison below rejects
        // equality.
        double rLimit = Math.Min(g.H, g.B) / 2 - g.T;
        if (g.HasLips) rLimit = Math.Min(rLimit, g.D - g.T);
        if (rMm < 0 || rMm >= rLimit)
            return $"The inside radius must be between 0 and {rLimit:0.#} mm (half the flange or the lip, less t).";

        // custom sections: just change it, and redo the derived properties
        if (s.Table.Custom)
        {
            // On failure the old radius is put back, but the copied table stays in place.
            s.Table = s.Table.Copy();
            double old = s.Table.R;
            s.Table.R = rModel;
            string? err = Recompute(s);
            if (err != null) s.Table.R = old;
            return err;
        }

        double mm2 = k * k, mm3 = mm2 * k, mm4 = mm3 * k;
        s.Table = s.Table.Copy();
        var lib = SectionLibrary.Find(Section.BaseName(s.Name));
        // Library values are reused only when both the radius and the thickness match the
        // publication; any other case is integrated.
        if (lib != null && Math.Abs(lib.R - rMm) < 1e-6 && Math.Abs(lib.T - g.T) < 1e-6)
        {
            // publication exists: rescale the library values
            var t = lib.ToSection(0, 0).Table;
            s.Table.A = t.A;  s.Table.Ix = t.Ix;  s.Table.Iy = t.Iy;
            s.Table.Sx = t.Sx;  s.Table.Sy = t.Sy;  s.Table.MassPerMetre = t.MassPerMetre;
            // Scales each length power by 1000 / k; with the model in mm (k = 1) the area is
            // multiplied by 10⁶ and Ix by 10¹².
            double pin1 = 1000.0 / k;
            s.Table.A *= pin1 * pin1;
            s.Table.Ix *= Math.Pow(pin1, 4);  s.Table.Iy *= Math.Pow(pin1, 4);
            s.Table.Sx *= Math.Pow(pin1, 3);  s.Table.Sy *= Math.Pow(pin1, 3);
        }
        else
        {
            g.RoundedProperties(rMm, out double ar, out double ix, out double iy, out double ixy,
                                out double sx, out double sy);
            s.Table.A  = ar / mm2;
            s.Table.Ix = ix / mm4;  s.Table.Iy = iy / mm4;
            s.Table.Sx = sx / mm3;  s.Table.Sy = sy / mm3;
            s.Table.MassPerMetre = ar * 1e-6 * 7850;             // kg/m, steel
        }
        s.Table.R = rModel;
        s.RootRadius = rModel;
        // J is not touched here, so a general section keeps its earlier GeneralJ.
        if (s is GeneralSection gs)
        {
            gs.GeneralA = s.Table.A;
            gs.GeneralIx = s.Table.Ix;  gs.GeneralIy = s.Table.Iy;
        }
        return null;
    }

    /// <summary>
    /// Exact integral over a unit length of the product of two linear functions, e.g. f = g = (0,
    /// 1) gives 2/6 = 1/3; callers multiply by length and thickness.
    /// </summary>
    private static double Lin(double f1, double f2, double g1, double g2)
        => (2 * f1 * g1 + f1 * g2 + f2 * g1 + 2 * f2 * g2) / 6;

    /// <summary>
    /// Cumulative sectorial coordinate: each flat adds the cross product of its end vectors from
    /// the pole, which is twice the triangle it sweeps.
    /// </summary>
    private static double[] Sectorial(List<double[]> p, double px, double py)
    {
        var w = new double[p.Count];
        for (int i = 0; i < p.Count - 1; i++)
        {
            double a1 = p[i][0] - px, a2 = p[i][1] - py;
            double b1 = p[i + 1][0] - px, b2 = p[i + 1][1] - py;
            w[i + 1] = w[i] + (a1 * b2 - b1 * a2);
        }
        return w;
    }

    /// <summary>
    /// Principal moments from Mohr's circle, with i1 ≥ i2. For Ix 100, Iy 20 and Ixy 30, r = 50, so
    /// i1 = 110 and i2 = 10.
    /// </summary>
    public void Principal(out double i1, out double i2)
    {
        double avg = (Ix + Iy) / 2;
        double r = Math.Sqrt(Math.Pow((Ix - Iy) / 2, 2) + Ixy * Ixy);
        i1 = avg + r;  i2 = avg - r;
    }
}
