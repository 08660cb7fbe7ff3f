/*
 * Checks a beam's shear connection to a column by producing a list of design checks. Each check
 * holds a demand, a capacity, a ratio and the calculation steps as text. Check picks the branch
 * for the connection type in the shared context: double or single angles, a single plate, or a
 * shear end plate. Each branch adds bolt, weld and plate checks through the shared helpers. Moment
 * end plates are handed off whole to MomentChecks. For a box column, the wall checks from BoxWall
 * are added after the branch.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Design of a <see cref="BeamConnection"/> (AISC 360-22 and the AISC Manual).
/// The connection is checked for its bolts, its welds and the flexure and shear of the
/// angles or the plate. For a box column, the column wall is checked as well.
/// </summary>
public static partial class ConnectionDesigner {

    /// <summary>
    /// Builds the checks for one set of connection forces, using only the shear f.V. The order of
    /// checks in the list is the order in which they are added here.
    /// </summary>
    private static List<DesignCheck> Check(Ctx x, ConnectionForces f) {
        var res = new List<DesignCheck>();
        var c = x.P;
        double V = f.V;
        // This dispatch comes before the shear test, so moment end plates are handed to
        // MomentChecks even when V is zero or negative, and BoxWall never runs for them.
        if (c.Type == ShearConnectionType.MomentEndPlate) return MomentChecks(x, f);
        // Zero or negative shear returns an empty list, so no bolt, weld or box-wall check is
        // reported.
        if (V <= 0) return res;
        // Never fewer than one bolt row is passed on, even when c.Rows is zero or negative.
        int rows = Math.Max(1, c.Rows);
        double L = c.Length;
        double t = c.Thickness;
        // The box test comes first, so a box column is always labelled a wall, whatever x.Flange
        // says.
        string wall = x.Box ? "column wall" : x.Flange ? "column flange" : "column web";

        switch (c.Type) {

            // -------- angles : an outstanding leg on each side ---------------------------
            case ShearConnectionType.DoubleAngle: {
                bool dbl = c.Angles == AngleCount.Double;
                // Sets how many angles share V in the weld and plate checks: with two angles, each
                // takes V/2.
                int n = dbl ? 2 : 1;                                   // shear planes per connection
                string word = dbl ? "angles" : "angle";
                // Used only when the angle is single and bolted to the beam: it is passed to
                // BoltGroup and reused as e in the flexure check at the end of the case.
                double e1 = c.LegBeam - c.EdgeH;                       // the single angle is eccentric by this much

                // ---- beam side : bolts through the angle legs and the beam web
                if (c.BeamSide == AngleFastening.Bolted) {
                    if (dbl) res.Add(BoltGroup(x, "Bolts to the beam web", V, rows, 1, 2,
                        new List<Ply> { new Ply("the beam web", x.B.Tw, x.FuB, 0, 1),
                                        new Ply("the angles", t, c.Fu, c.EdgeV, 2) },
                        "double shear through the two angles and the beam web"));
                    else res.Add(BoltGroup(x, "Bolts to the beam web", V, rows, 1, 1,
                        new List<Ply> { new Ply("the angle", t, c.Fu, c.EdgeV, 1),
                                        new Ply("the beam web", x.B.Tw, x.FuB, 0, 1) },
                        "single shear; the single angle is eccentric: e = " + Mm(e1) + " from the column face to the bolt line", e1));
                    // The true argument marks the leg as bolted; c.EdgeH is passed as the last
                    // argument.
                    PlyShear(x, res, word + " (beam leg)", V, n, t, c.Fy, c.Fu, true, rows, c.EdgeH);
                } else {
                    // ---- beam side : an angle welded to the beam (each angle has its own welds)
                    double e = c.LegBeam - c.Setback;       // the toe of the angle stands off the setback
                    // Worked example: V = 100000 N, two angles, L = 200 mm, e = 50 mm gives wq =
                    // 50000 N and fva = 250 N/mm.
                    double wq = V / n, fva = wq / L;
                    // Continuing: fbv = 50000·50/(40000/6) = 375 N/mm. The two are added as
                    // vectors, so f2 = √(250² + 375²) ≈ 450.7 N/mm.
                    double fbv = wq * e / (L * L / 6);      // elastic: the weld group bends about the angle centroid
                    double f2 = Math.Sqrt(fva * fva + fbv * fbv);
                    res.Add(WeldCheck(x, "Welds to the beam web", f2,
                        (dbl ? "Each angle: V/2" : "The angle: V") + " on a weld " + Num(L, 4) +
                        " mm along its toe, eccentric e = leg − setback = " + Mm(e) + " (elastic, returns ignored): fv = " +
                        (dbl ? "V/(2L)" : "V/L") + " = " + Num(fva, 4) + " N/mm, fb = " + (dbl ? "(V/2)" : "V") +
                        "·e/(L²/6) = " + Num(fbv, 4) + " N/mm → f = " + Num(f2, 4) + " N/mm",
                        x.B.Tw, x.FuB, n, dbl ? "beam web, a weld on each side" : "beam web"));
                    // The false argument marks the leg as welded; rows and c.EdgeH are still
                    // passed.
                    PlyShear(x, res, word + " (beam leg)", V, n, t, c.Fy, c.Fu, false, rows, c.EdgeH);
                }

                // ---- column side : the leg stands off the column face by its own leg length
                if (c.ColumnSide == AngleFastening.Bolted) {
                    // The n argument gives one bolt line per angle: two lines for double angles,
                    // one for a single angle.
                    res.Add(BoltGroup(x, "Bolts to the column", V, rows, n, 1,
                        new List<Ply> { new Ply("the " + word, t, c.Fu, c.EdgeV, 1),
                                        new Ply("the " + wall, x.Tcol, x.FuC, 0, 1) },
                        dbl ? "single shear, a line in each angle at gage g = " + Mm(c.Gage)
                            : "single shear, one line at g/2 = " + Mm(c.Gage / 2) + " from the beam web"));
                    // The last argument is the leg length less the distance (g − tw)/2 from the
                    // heel to the bolt line. For example, leg 90, g 140, tw 10 gives 90 − 65 = 25
                    // mm.
                    PlyShear(x, res, word + " (column leg)", V, n, t, c.Fy, c.Fu, true, rows, c.LegColumn - (c.Gage - x.B.Tw) / 2);
                } else {
                    // Each angle is eccentric by its leg (e = leg length) from the column face.
                    double L2 = c.LegColumn;
                    // Worked example: V = 100000 N, n = 2, L = 200, L2 = 75 gives √(40000 + 72900)
                    // ≈ 336.0. Times 100000/80000 = 1.25, this makes about 420 N/mm.
                    double fvb = V / (n * L * L) * Math.Sqrt(L * L + 12.96 * L2 * L2);
                    res.Add(WeldCheck(x, "Welds to the column", fvb,
                        (dbl ? "Each angle" : "The angle") + " welded along its toe on the column (L = " + Num(L, 4) +
                        " mm), e = leg = " + Mm(L2) + ": f = " + (dbl ? "V/(2L²)" : "V/L²") + "·√(L² + 12.96e²) = " +
                        Num(fvb, 4) + " N/mm (AISC Manual elastic method, the angle bearing on the column at the top)",
                        x.Tcol, x.FuC, 1, wall));
                    // A welded column leg passes 0 as its last argument, where bolted legs pass an
                    // edge distance.
                    PlyShear(x, res, word + " (column leg)", V, n, t, c.Fy, c.Fu, false, rows, 0);
                }

                // ---- flexure + shear of the single angle ------------------------------------
                if (!dbl) {
                    // Matches the eccentricity used on the beam side: to the bolt line when
                    // bolted, and to the welded toe (leg − setback) when welded.
                    double e = c.BeamSide == AngleFastening.Bolted ? e1 : c.LegBeam - c.Setback;
                    // t·L²/4 is the plastic modulus of a t × L rectangle bending about its strong
                    // axis. For t = 10, L = 200, Z = 100000 mm³.
                    double M = V * e, Zc = t * L * L / 4, Mp = c.Fy * Zc;
                    double Vp = 0.60 * c.Fy * L * t;
                    // The φ/Ω pairs 0.9/1.67 for flexure and 1.0/1.5 for shear yielding go to
                    // x.Avail together with the nominal strengths.
                    double Mc = x.Avail(Mp, 0.9, 1.67);
                    double Vc = x.Avail(Vp, 1.0, 1.5);
                    // The ratio is a sum of squares, not a ratio of one demand to one capacity.
                    // For example, V/Vc = 0.6 and M/Mc = 0.5 give 0.36 + 0.25 = 0.61.
                    double ratio = Math.Pow(V / Vc, 2) + Math.Pow(M / Mc, 2);
                    res.Add(new DesignCheck {
                        Name = "Angle flexure with shear",
                        Clause = "AISC 360-22 §J4.5, Manual Eq. 10-5",
                        Demand = "Mu = " + x.F.Moment(M) + ", V = " + x.F.Force(V),
                        Capacity = x.F.Moment(Mc) + ", " + x.F.Force(Vc), Ratio = ratio,
                        Steps = new List<string> {
                            "M = V·e = " + x.F.Force(V) + " × " + Num(e, 4) + " mm = " + x.F.Moment(M) + " (" +
                                (c.BeamSide == AngleFastening.Bolted ? "column face to the bolt line" : "column face to the weld") + ")",
                            "Z = t·L²/4 = " + Num(Zc, 4) + " mm³, Mn = Fy·Z = " + x.F.Moment(Mp) + " → " + x.F.Moment(Mc) + " " + x.Fac(0.9, 1.67),
                            "Vn = 0.60·Fy·L·t = " + x.F.Force(Vp) + " → " + x.F.Force(Vc) + " " + x.Fac(1.0, 1.5),
                            "(V/Vc)² + (M/Mc)² = " + Num(Math.Pow(V / Vc, 2), 3) + " + " + Num(Math.Pow(M / Mc, 2), 3) + " = " + Num(ratio, 3) + " ≤ 1"
                        }});
                }
                break;
            }

            // -------- the single plate ------------------------------------------------------
            case ShearConnectionType.ShearTab: {
                // LegBeam is the plate's lever arm from the weld line to the bolt line. It drives
                // both the bolt eccentricity passed below and the moment M = V·a.
                double a = c.LegBeam;                                  // the bolt line stands off the weld line
                res.Add(BoltGroup(x, "Bolts to the beam web", V, rows, 1, 1,
                    new List<Ply> { new Ply("the plate", t, c.Fu, c.EdgeV, 1), new Ply("the beam web", x.B.Tw, x.FuB, 0, 1) },
                    "single shear", a / 2));
                PlyShear(x, res, "plate", V, 1, t, c.Fy, c.Fu, true, rows, c.EdgeH);

                // The plate is checked at the weld line with the same rectangle plastic modulus
                // and interaction as the single angle, using a as the lever arm.
                double M = V * a, Zp = t * L * L / 4, Mp = c.Fy * Zp, Vp = 0.60 * c.Fy * L * t;
                double Mc = x.Avail(Mp, 0.9, 1.67), Vc = x.Avail(Vp, 1.0, 1.5);
                double ratio = Math.Pow(V / Vc, 2) + Math.Pow(M / Mc, 2);
                res.Add(new DesignCheck {
                    Name = "Plate flexure with shear", Clause = "AISC 360-22 §J4.5, Manual Eq. 10-5",
                    Demand = "Mu = " + x.F.Moment(M) + ", V = " + x.F.Force(V), Capacity = x.F.Moment(Mc) + ", " + x.F.Force(Vc), Ratio = ratio,
                    Steps = new List<string> {
                        "M = V·a = " + x.F.Force(V) + " × " + Num(a, 4) + " mm = " + x.F.Moment(M) + " at the weld line",
                        "Z = t·L²/4 = " + Num(Zp, 4) + " mm³, Mn = Fy·Z = " + x.F.Moment(Mp) + " → " + x.F.Moment(Mc) + " " + x.Fac(0.9, 1.67),
                        "Vn = 0.60·Fy·L·t = " + x.F.Force(Vp) + " → " + x.F.Force(Vc) + " " + x.Fac(1.0, 1.5),
                        "(V/Vc)² + (M/Mc)² = " + Num(Math.Pow(V / Vc, 2), 3) + " + " + Num(Math.Pow(M / Mc, 2), 3) + " = " + Num(ratio, 3) + " ≤ 1"
                    }});

                // Splits V evenly over two fillets of length L. For example, V = 100000 N and L =
                // 200 mm give 250 N/mm.
                double fv = V / (2 * L);                               // the weld takes the shear alone
                // The CJP branch reuses Vp and Vc from the plate shear above. The weld capacity is
                // taken as the plate's own shear strength, so this check depends on those lines
                // coming first.
                if (c.ColumnWeldKind == WeldKind.CJP)
                    res.Add(new DesignCheck {
                        Name = "Weld to the column (CJP)", Clause = "AISC 360-22 Table J2.5",
                        Demand = "V = " + x.F.Force(V), Capacity = x.F.Force(Vc), Ratio = V / Vc,
                        Steps = new List<string>() {
                            "Full-penetration (CJP) groove weld with matching filler metal: the strength is that of the base metal (Table J2.5, shear: §J4.2) – it develops the plate",
                            "The plate at the weld: Rn = 0.60·Fy·L·t = 0.60 × " + Num(c.Fy, 4) + " × " + Num(L, 4) + " × " + Num(t, 4) + " = " +
                            x.F.Force(Vp) + " → " + x.F.Force(Vc) + " " + x.Fac(1.0, 1.5) }});
                else {
                    res.Add(WeldCheck(x, "Welds to the column", fv,
                        "Two fillets, L = " + Num(L, 4) + " mm, the shear only (conventional configuration: the plate yields before the weld): f = V/(2L) = " + Num(fv, 4) + " N/mm",
                        x.Tcol, x.FuC, 2, wall + ", a weld on each side of the plate"));
                    // The conventional configuration: the plate must yield before the weld ruptures –
                    // so the fillet leg is at least ⅝ of the plate thickness.
                    double plateMin = 0.625 * t;
                    res.Add(new DesignCheck {
                        Name = "Weld develops the plate (w ≥ ⅝t)", Clause = "AISC Manual Part 10, single-plate connections",
                        Demand = "⅝t = " + Mm(plateMin), Capacity = "w = " + Mm(c.Weld), Ratio = plateMin / c.Weld,
                        Steps = new List<string>() { "⅝·t = 0.625 × " + Num(t, 4) + " = " + Num(plateMin, 4) + " mm ≤ w = " + Num(c.Weld, 4) + " mm (the plate yields before the welds)" }});
                }

                // Rotation: the bolts bend; the plate must not be much thicker than the bolt.
                double thinPly = Math.Min(t, x.B.Tw), rotLimit = c.BoltDiameter / 2 + (Imperial(c.BoltDiameter) ? 1.5875 : 2);
                res.Add(new DesignCheck {
                    Name = "Plate or beam web thin enough (rotation)", Clause = "AISC Manual Part 10, conventional configuration",
                    Demand = "min(tp, tw) = " + Mm(thinPly), Capacity = "d/2 + 2 = " + Mm(rotLimit), Ratio = thinPly / rotLimit,
                    Steps = new List<string>() { "Either the plate or the beam web must be at most d/2 + 1/16 in = " + Num(rotLimit, 4) + " mm so the bolts can deform and the connection rotate" }});
                break;
            }

            // -------- the end plate ----------------------------------------------------------
            case ShearConnectionType.ShearEndPlate: {
                // lev: the top bolt row from the top of the plate.
                double lev = PlateEdgeV(c, x.B), plateW = PlateWidth(c, x.B);
                // The web height between the flanges is the weld length per side. For example, H =
                // 400 and Tf = 15 give 370 mm.
                double hw = x.B.H - 2 * x.B.Tf;                       // the web between the flanges
                res.Add(BoltGroup(x, "Bolts to the column", V, rows, 2, 1,
                    new List<Ply> { new Ply("the end plate", t, c.Fu, lev, 1), new Ply("the " + wall, x.Tcol, x.FuC, 0, 1) },
                    "single shear, two lines at gage g = " + Mm(c.Gage) + "; top bolt " + Mm(lev) + " from the top of the plate (lev = (d − (n − 1)·s)/2)"));
                // Two bolt lines share V. The last argument is the plate's edge outside each bolt
                // line: (plate width − gage)/2.
                PlyShear(x, res, "end plate", V, 2, t, c.Fy, c.Fu, true, rows, (plateW - c.Gage) / 2);

                // Only the two web fillets between the flanges carry the shear. The flange welds
                // are left out of f.
                double f2 = V / (2 * hw);
                res.Add(WeldCheck(x, "Welds to the beam web", f2,
                    "The end plate is welded all round the beam end; the shear is taken by the two fillets along the web between the flanges, h = d − 2tf = " +
                    Num(hw, 4) + " mm: f = V/(2h) = " + Num(f2, 4) + " N/mm",
                    x.B.Tw, x.FuB, 2, "beam web, a weld on each side"));
                // Web shear yielding over the full depth of the beam at the plate.
                double wy = 0.60 * x.FyB * x.B.Tw * x.B.H;
                res.Add(Make(x, "Beam web shear yielding at the plate", "§J4.2(a), §G2.1", V, wy, 1.0, 1.5,
                    new List<string>() {
                        "The beam web at the plate: Aw = d·tw; Rn = 0.60·Fy·d·tw = 0.60 × " + Num(x.FyB, 4) + " × " + Num(x.B.H, 4) + " × " + Num(x.B.Tw, 4) + " (Eq. J4-3)"
                    }, true));
                break;
            }
        }

        // Reached only for the angle, single-plate and shear end-plate cases with positive V. The
        // wall checks always come after the connection checks.
        if (x.Box) res.AddRange(BoxWall(x, V));
        return res;
    }

    /// <summary>Box column: slenderness of the wall (Table B4.1a) and, if the plate or the
    /// angle is welded to the wall, its punching (the plate yields before the wall).</summary>
    private static List<DesignCheck> BoxWall(Ctx x, double V) {
        var res = new List<DesignCheck>();
        var c = x.P;
        double bh = WallFlat(x.C, x.Flange), t = x.C.T;
        // 200000 is E in MPa. For Fy = 350 the limit is 1.40·√571.4 ≈ 33.5.
        double slender = 1.40 * Math.Sqrt(200000 / x.FyC);
        res.Add(new DesignCheck {
            Name = "Column wall slenderness (box)", Clause = "AISC Manual Part 10 (HSS walls), Table B4.1a",
            Demand = "b/t = " + Num(bh / t, 4), Capacity = Num(slender, 4), Ratio = bh / t / slender,
            Steps = new List<string>() {
                "Flat width of the wall: b = " + Num(x.Flange ? x.C.B : x.C.H, 4) + " − 3 × " + Num(t, 4) + " = " + Mm(bh) + "; b/t = " + Num(bh / t, 4),
                "Not slender: b/t ≤ 1.40·√(E/Fy) = 1.40 × √(200000 / " + Num(x.FyC, 4) + ") = " + Num(slender, 4) +
                " – a slender wall needs its own analysis (local distortion)"
            }});
        // && binds tighter than ||, so a single plate always gets the punching check. Angles get
        // it only when welded to the column, whether one or two.
        bool punch = c.Type == ShearConnectionType.ShearTab || c.Type == ShearConnectionType.DoubleAngle && c.ColumnSide == AngleFastening.Welded;
        if (punch) {
            string ply = c.Type == ShearConnectionType.ShearTab ? "plate" : "angle";
            // Both sides are per unit weld length in N/mm. For example, a 10 mm plate at Fy 350
            // gives 3500 against a 12 mm wall at Fu 450, which gives 5400, for a ratio of about
            // 0.65.
            double tpFy = c.Thickness * c.Fy, tFu = t * x.FuC;
            res.Add(new DesignCheck {
                Name = "Column wall punching (box)", Clause = "AISC Manual Part 10 (shear connections to HSS)",
                Demand = "tp·Fyp = " + Num(tpFy, 4) + " N/mm", Capacity = "t·Fu = " + Num(tFu, 4) + " N/mm", Ratio = tpFy / tFu,
                Steps = new List<string>() { "The " + ply + " welded to the wall must yield before the wall punches: tp·Fyp ≤ t·Fu",
                    "tp·Fyp = " + Num(c.Thickness, 4) + " × " + Num(c.Fy, 4) + " = " + Num(tpFy, 4) + " N/mm; t·Fu = " + Num(t, 4) + " × " + Num(x.FuC, 4) + " = " + Num(tFu, 4) + " N/mm" }});
        }
        return res;
    }
}
