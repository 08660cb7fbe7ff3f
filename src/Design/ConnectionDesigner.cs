/*
 * Checks whether a beam-to-column shear connection can be built on the given beam and column, then
 * computes its bolt, bearing, plate, block-shear and weld strengths. Geometry returns the message
 * of the first failed rule, or null if every rule passes. The strength helpers take a Ctx that
 * carries the connection, the bolt and hole data, and the formatting. Each helper builds readable
 * step strings and hands the nominal strength with its φ and Ω to Make (welds use WeldCheck). That
 * produces a DesignCheck with the available strength and the demand-to-available ratio. The
 * end-plate cases use the beam depth and bolts centred on it, through PlateLength and PlateEdgeV.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Design of the bolted shear connection per AISC 360-22 Chapter J
/// (J3.6 bearing/tearout, J3.10 shear rupture, J4.2/J4.3 yielding/rupture/block
/// shear of the tabs and angles, J2.4 fillet welds) plus the beam web in shear
/// (G2.1). Standard holes assumed.
/// </summary>
public static partial class ConnectionDesigner
{
    /// <summary>
    /// Input-side validation: the data must be complete and physically buildable.
    /// Returns the error text or null.
    /// </summary>
    public static string? Geometry(BeamConnection p, ShapeData beam, ShapeData column, bool toFlange,
        bool anyLayout = false, bool ecp01 = false)
    {
        // Moment end plates are validated by a separate routine, so none of the shear rules below
        // apply to them.
        if (p.Type == ShearConnectionType.MomentEndPlate)
            return MomentGeometry(p, beam, column, toFlange, anyLayout);
        // Every later check divides by or subtracts these values, so a zero or negative input
        // stops validation here with a single message.
        if (p.Rows < 1 || p.BoltDiameter <= 0 || p.Thickness <= 0 || p.Pitch <= 0 || p.EdgeV <= 0 || p.EdgeH <= 0)
            return "Give the bolts, pitch, edge distances and thickness.";
        // The rules run in order and only the first failure is reported. With ecp01 set, the pitch
        // and edge minimums are skipped, but le = 1.5d is still used in the fit checks. For
        // example, M20 needs a pitch of at least 53.33 mm.
        if (!ecp01 && p.Rows > 1 && p.Pitch < 8.0 / 3 * p.BoltDiameter - 1e-6)
            return $"The pitch {Num(p.Pitch, 4)} mm is less than 2⅔d = {Num(8.0 / 3 * p.BoltDiameter, 4)} mm (AISC J3.3).";
        // For example, an M20 bolt gives le = 26 mm from Table J3.4, or 30 mm when ecp01 is set.
        double le = ecp01 ? 1.5 * p.BoltDiameter : MinEdge(p.BoltDiameter); // ECP 205-2001 §6.3.2: lv, lh ≥ 1.5d
        if (!ecp01 && (p.EdgeV < le - 1e-6 || p.EdgeH < le - 1e-6))
            return $"The edge distances must be at least {Num(le, 4)} mm for M{Num(p.BoltDiameter, 4)} (AISC Table J3.4).";

        // The clear web depth is the room between the flanges that the plate or angles must fit
        // into.
        double clearWeb = ClearWeb(beam);
        if (p.Type == ShearConnectionType.ShearEndPlate)
        {
            // the rows of bolts run up the plate along the web
            double need = (System.Math.Max(1, p.Rows) - 1) * p.Pitch + 2 * le;
            if (need > clearWeb + 1e-6)
                return $"End plate: the bolts ({System.Math.Max(1, p.Rows)} rows at {Num(p.Pitch, 4)} mm, with {Num(le, 4)} mm clear at each end = {Num(need, 4)} mm) must fit between the beam flanges ({Num(clearWeb, 4)} mm): fewer rows or a smaller pitch.";
        }
        else if (p.Length > clearWeb + 1e-6)
            return $"The {(p.Type == ShearConnectionType.ShearEndPlate ? "end plate" : p.Type == ShearConnectionType.ShearTab ? "plate" : "angles")} ({Num(p.Length, 4)} mm long) must fit the beam web between the flanges ({Num(clearWeb, 4)} mm): fewer rows or a smaller pitch.";
        // A weld size is required for tabs and end plates, for angles welded to the beam, and for
        // angles welded to the column. Only angles bolted on both sides may have no weld.
        if (p.Weld <= 0 && (!(p.Type == ShearConnectionType.DoubleAngle && p.BeamSide != AngleFastening.Welded) || p.ColumnSide == AngleFastening.Welded))
            return "Give the fillet weld size.";

        // For angles the footprint is 2·leg + tw whether there are one or two angles. A tab is
        // only as wide as its own thickness.
        double wide = p.Type == ShearConnectionType.ShearEndPlate ? PlateWidth(p, beam)
            : p.Type == ShearConnectionType.DoubleAngle ? (p.Angles == AngleCount.Double ? 2 * p.LegColumn + beam.Tw : p.LegColumn + beam.Tw / 2) * (p.Angles == AngleCount.Double ? 1 : 2)
            : p.Thickness;
        bool hss = column.Shape == SectionShape.HollowRect;
        // For a tube the usable face is the side less 3t. For an I-section it is the flange width
        // B, or the clear web HWeb when framing into the web.
        double flat = hss ? WallFlat(column, toFlange) : (toFlange ? column.B : column.HWeb);
        string face = hss ? "flat of the column wall (b − 3t)" : toFlange ? "column flange" : "column web between the flanges";
        // On a flange or a tube wall the bolts take g from the face.
        if (p.Type == ShearConnectionType.ShearEndPlate && (toFlange || hss))
        {
            // For example, a 200 mm flange with g = 140 mm leaves (200 − 140)/2 = 30 mm, which
            // passes for M20 (26 mm) but fails for M27 (34 mm).
            if ((flat - p.Gage) / 2 < le - 1e-6)
                return $"End plate: the bolts at g = {Num(p.Gage, 4)} mm do not land on the {face} ({Num(flat, 4)} mm) with the edge distance {Num(le, 4)} mm: (face − g)/2 = {Num((flat - p.Gage) / 2, 4)} mm – a smaller gage.";
        }
        else if (wide > flat + 1e-6)
            return $"The connection ({Num(wide, 4)} mm wide) does not fit the {face} ({Num(flat, 4)} mm).";
        // This branch applies only where bolts go through the column face, so it uses the gage g.
        if ((p.Type == ShearConnectionType.ShearEndPlate) ||
            (p.Type == ShearConnectionType.DoubleAngle && p.ColumnSide == AngleFastening.Bolted))
        {
            double fg = p.Type == ShearConnectionType.ShearEndPlate ? p.Gage : p.Gage; // same gage as the angles
            // The end plate is at least as wide as the beam flange (see PlateWidth), so its edge
            // distance is measured from that width.
            if (p.Type == ShearConnectionType.ShearEndPlate && (PlateWidth(p, beam) - p.Gage) / 2 < le - 1e-6)
                return $"End plate: the edge distance (B − g)/2 = {Num((PlateWidth(p, beam) - p.Gage) / 2, 4)} mm is less than {Num(le, 4)} mm.";
            // the web must be clear of the bolt holes on both sides
            if (fg < beam.Tw + 2 * (p.Type == ShearConnectionType.DoubleAngle ? p.Thickness : 0) + 2 * p.BoltDiameter)
                return $"The gage g = {Num(fg, 4)} mm leaves no room for the bolts beside the beam web.";
            // Each bolt sits (g − tw)/2 from the web face, and that distance must still leave the
            // minimum edge distance on the column leg.
            if (p.Type == ShearConnectionType.DoubleAngle && (fg - beam.Tw) / 2 > p.LegColumn - le + 1e-6)
                return $"Angles: the bolts at g/2 from the web do not fit the {Num(p.LegColumn, 4)} mm leg with the edge distance.";
        }
        // Bolted angle legs on the beam must hold two edge distances after the setback, for
        // example 2 × 26 = 52 mm for M20.
        if (p.Type == ShearConnectionType.DoubleAngle && p.BeamSide == AngleFastening.Bolted && (p.LegBeam - p.Setback) < 2 * le - 1e-6)
            return $"Angles: the leg on the beam ({Num(p.LegBeam, 4)} mm) leaves too little room for the bolts after the setback.";
        // The tab's bolt line sits a − setback from the beam end, and that distance must be at
        // least the minimum edge distance.
        if (p.Type == ShearConnectionType.ShearTab && (p.LegBeam - p.Setback) < le - 1e-6)
            return $"Shear tab: the bolts are a − setback = {Num(p.LegBeam, 4)} − {Num(p.Setback, 4)} = {Num(p.LegBeam - p.Setback, 4)} mm from the beam end, less than the edge distance {Num(le, 4)} mm for M{Num(p.BoltDiameter, 4)} ({(ecp01 ? "ECP 205-2001 §6.3.2: 1.5d" : "AISC Table J3.4")}) – a larger a.";
        return null;
    }

    // ---- plate geometry and bolt standards -----------------------------------

    public static double PlateLength(BeamConnection p, ShapeData? beam)
        => p.Type == ShearConnectionType.ShearEndPlate && beam is not null ? beam.H : p.Length;

    /// <summary>
    /// The bolt group is centred on the beam depth. For example, H = 300 with 3 rows at 70 gives
    /// (300 − 140)/2 = 80 mm.
    /// </summary>
    public static double PlateEdgeV(BeamConnection p, ShapeData? beam)
        => p.Type == ShearConnectionType.ShearEndPlate && beam is not null
            ? (beam.H - (System.Math.Max(1, p.Rows) - 1) * p.Pitch) / 2 : p.EdgeV;

    /// <summary>
    /// The plate is never narrower than the beam flange. Without a beam, only the leg value is
    /// used.
    /// </summary>
    public static double PlateWidth(BeamConnection p, ShapeData? beam)
        => beam is null ? p.LegColumn : System.Math.Max(p.LegColumn, beam.B);

    /// <summary>The flat of a steel tube wall along b or h: the side less 3t.</summary>
    public static double WallFlat(ShapeData c, bool toFlange) => (toFlange ? c.B : c.H) - 3 * c.T;

    /// <summary>The bolt standard: Table J3.4 end distance for the diameter (round values in mm). </summary>
    public static double MinEdge(double d)
    {
        // In inches each size steps up to the next table row. For example, a 3/4 in bolt (19.05
        // mm) gets 1 in = 25.4 mm, and sizes above 1 in get 1.25d.
        if (Imperial(d))
        {
            double inch = d / 25.4, floor = inch <= 0.501 ? 0.75 : inch <= 0.626 ? 0.875 : inch <= 0.751 ? 1.0
                : inch <= 0.876 ? 1.125 : inch <= 1.001 ? 1.25 : 1.25 * inch;
            return floor * 25.4;
        }
        // For metric sizes the value comes from the first band that holds d. For example, M20
        // gives 26 mm, and anything above M36 gives 1.25d.
        if (d <= 16) return 22;
        if (d <= 20) return 26;
        if (d <= 22) return 28;
        if (d <= 24) return 30;
        if (d <= 27) return 34;
        if (d <= 30) return 38;
        if (d <= 36) return 46;
        return 1.25 * d;
    }

    /// <summary>
    /// A diameter counts as an inch size when it is a whole number of eighths of an inch within
    /// 0.01 eighth and is over 12 mm. So 19.05 mm is treated as inches while 20 mm (6.30 eighths)
    /// is metric.
    /// </summary>
    private static bool Imperial(double d)
        => System.Math.Abs(d / 25.4 * 8 - System.Math.Round(d / 25.4 * 8)) < 0.01 && d > 12;

    /// <summary>Standard nominal hole diameter (mm): AISC J3.3 for English sizes, d + 2 up to M22 and d + 3 above for metric. </summary>
    public static double Hole(double d)
    {
        // Inch holes get 1/16 in of clearance below a 1 in bolt and 1/8 in from 1 in up. Metric
        // M22 gives 24 mm and M24 gives 27 mm.
        if (Imperial(d)) return d + (d / 25.4 < 0.999 ? 1.5875 : 3.175);
        return d <= 22 ? d + 2 : d + 3;
    }

    /// <summary>Specified tensile strength Fu of a bolt grade. </summary>
    public static double BoltFu(BoltGrade g) => BoltGrades.Fub(g);

    // ---- J3.6: bearing / tearout at a hole, per ply --------------------------

    /// <summary>J3.6 (Eq. J3-6a/c): tearout of an edge bolt, bearing of the others. </summary>
    private static double Bear(Ctx x, double lc, double t, double fu)
        => System.Math.Min(1.2 * System.Math.Max(0, lc) * t * fu, 2.4 * x.P.BoltDiameter * t * fu);

    // ---- one check ----------------------------------------------------------

    private static DesignCheck Make(Ctx x, string name, string clause, double demand, double rn,
        double phi, double omega, List<string> steps, bool force = true)
    {
        // The available strength comes from rn with φ or Ω as chosen by the Ctx. When force is
        // false, values are printed as plain numbers rather than forces.
        double avail = x.Avail(rn, phi, omega);
        steps.Add($"{x.AvName} = {(force ? x.F.Force(rn) : Num(rn, 4))} {x.Fac(phi, omega)} = {(force ? x.F.Force(avail) : Num(avail, 4))}");
        return new DesignCheck
        {
            Name = name, Clause = "AISC 360-22 " + clause,
            Demand = force ? x.F.Force(demand) : Num(demand, 4), Capacity = force ? x.F.Force(avail) : Num(avail, 4),
            Ratio = avail > 0 ? demand / avail : double.PositiveInfinity, Steps = steps
        };
    }

    // ---- the group of bolts: J3.6 vs J3.10, and the eccentric joint ---------

    private static DesignCheck BoltGroup(Ctx x, string name, double V, int nPerLine, int lines, int planes, List<Ply> plies,
        string where, double eccentric = 0)
    {
        // Per bolt, shearRn ends up as the smaller of the bolt shear and the weakest edge-bolt
        // bearing over all plies. bearOtherRn is the same for the inner bolts, so one weak ply
        // governs.
        var p = x.P;
        double ab = x.Fnv * x.Ab;
        var steps = new List<string>
        {
            $"{lines * nPerLine} bolt(s) M{Num(p.BoltDiameter, 4)} {(lines > 1 ? $"in {lines} lines of {nPerLine}" : "in one line")}, {where}",
            $"Shear: Fnv = {(p.ThreadsExcluded ? "0.563" : "0.450")}·Fu = {Num(x.Fnv, 4)} MPa ({(p.ThreadsExcluded ? "X" : "N")}), Ab = {Num(x.Ab, 4)} mm², rn = Fnv·Ab{(planes > 1 ? $" × {planes} planes" : "")} = {Num(planes * ab / 1000.0, 4)} kN per bolt (Eq. J3-1)",
            $"Holes: standard, dh = {Num(x.Dh, 4)} mm (Table J3.3)"
        };
        // J3.6: per bolt the smaller of its shear and the bearing it gives.
        double s = p.Pitch - x.Dh;
        // Both start at the bolt shear on all planes, so bearing only matters when it is the lower
        // value.
        double shearRn = planes * ab;
        double bearOtherRn = planes * ab;
        foreach (var ply in plies)
        {
            double lc = ply.Edge > 0 ? ply.Edge - x.Dh / 2 : double.PositiveInfinity; // the distance to the hole edge
            // An infinite lc makes the 1.2·lc term drop out, leaving the 2.4dtFu bearing limit.
            double bEdge = ply.Count * Bear(x, lc, ply.T, ply.Fu);
            // The inner bolts tear out over the clear distance between holes, s = pitch − dh. For
            // example, 70 − 22 = 48 mm for M20.
            double bRest = ply.Count * Bear(x, s, ply.T, ply.Fu);
            steps.Add($"Bearing / tearout on {ply.Name} (t = {Mm(ply.T)}{(ply.Count > 1 ? $" × {ply.Count}" : "")}, Fu = {Num(ply.Fu, 4)} MPa): "
                + $"{(ply.Edge > 0 ? $"edge bolt lc = {Num(lc, 4)} mm → {Num(bEdge / 1000, 4)} kN" : $"end bolt 2.4dtFu = {Num(bEdge / 1000, 4)} kN")}"
                + $"{(nPerLine > 1 ? $", others lc = s − dh = {Num(s, 4)} mm → {Num(bRest / 1000, 4)} kN" : "")} (Eq. J3-6a, J3-6c)");
            shearRn = System.Math.Min(shearRn, bEdge);
            bearOtherRn = System.Math.Min(bearOtherRn, bRest);
        }

        double rn;
        // The eccentric path is used only when there is an offset and more than one bolt per line.
        // A single bolt has no Σy² to share the moment.
        if (eccentric > 0 && nPerLine > 1)
        {
            // The elastic method: the edge bolt takes V/n directly plus the moment V·e
            // shared over Σy² of the bolts in the line.
            double sumY2 = 0.0;
            for (int i = 0; i < nPerLine; i++)
            {
                // The bolt offsets are measured from the centre of the line. For example, 3 bolts
                // at a 70 mm pitch sit at −70, 0 and 70, giving Σy² = 9800.
                double y = (i - (nPerLine - 1) / 2.0) * p.Pitch;
                sumY2 += y * y;
            }
            double yMax = (nPerLine - 1) / 2.0 * p.Pitch;
            // For example, with V = 100000 N, n = 3, one line, e = 50 and ymax = 70: rv = 33333 N
            // and rh = 100000 × 50 × 70 / 9800 = 35714 N.
            double rv = V / (nPerLine * lines), rh = V * eccentric * yMax / (lines * sumY2);
            // Continuing the example, r = √(33333² + 35714²) ≈ 48853 N, so C ≈ 2.05 effective
            // bolts out of 3. C does not depend on V.
            double r = System.Math.Sqrt(rv * rv + rh * rh);                       // the demand of the edge bolt
            double cFrac = V / r;                                  // kept un-rounded so the bearing is exact
            // On this path every effective bolt takes the weaker of the edge and inner strengths,
            // so edge and inner bolts are not summed separately.
            rn = cFrac * System.Math.Min(shearRn, bearOtherRn);                   // per bolt the smaller of shear and bearing
            steps.Add($"Eccentricity e = {Mm(eccentric)} (elastic method): edge bolt r = √((V/n)² + (V·e·ymax/Σy²)²) = {Num(r / 1000, 4)} kN → C = V/r = {Num(cFrac, 3)} effective bolts");
            steps.Add($"Rn = C · min(bolt, bearing) = {Num(cFrac, 3)} × {Num(System.Math.Min(shearRn, bearOtherRn) / 1000, 4)} kN");
        }
        else
        {
            // Each line has one edge bolt plus nPerLine − 1 inner bolts.
            rn = lines * (shearRn + (nPerLine - 1) * bearOtherRn);
            steps.Add($"Rn = {lines} × [{Num(shearRn / 1000, 4)} + {nPerLine - 1} × {Num(bearOtherRn / 1000, 4)}] kN (per bolt the smaller of its shear and the bearing)");
        }
        return Make(x, name, "§J3.6, §J3.10", V, rn, 0.75, 2.0, steps);
    }

    // ---- J4.2 / J4.3: tab, angles and plate ---------------------------------

    private static void PlyShear(Ctx x, List<DesignCheck> list, string what, double V, int k, double t, double fy, double fu,
        bool bolted, int nBolts, double eh)
    {
        var p = x.P;
        // For end plates, L is the beam depth and lev is the centred edge distance, so the checks
        // follow the real plate.
        double len = PlateLength(p, x.B), lev = PlateEdgeV(p, x.B);
        double agv = k * len * t;                                      // k tabs, or one leg of up to 2
        list.Add(Make(x, "Shear yielding of the " + what, "§J4.2(a)", V, 0.6 * fy * agv, 1.0, 1.50, new()
        {
            $"Agv = {k} × L × t = {k} × {Num(len, 4)} × {Num(t, 4)} = {Num(agv, 4)} mm²",
            $"Rn = 0.60·Fy·Agv = 0.60 × {Num(fy, 4)} × {Num(agv, 4)} (Eq. J4-3)"
        }));
        // Welded plies have no holes, so only gross shear yielding is checked for them.
        if (!bolted) return;
        // DhNet is the reduced hole width shown in the steps as dh + 2. Each of the n bolts in the
        // line removes one such width from L.
        double anv = k * (len - nBolts * x.DhNet) * t;                 // net section through the bolts
        list.Add(Make(x, "Shear rupture of the " + what, "§J4.2(b), §B4.3b", V, 0.6 * fu * anv, 0.75, 2.0, new()
        {
            $"Anv = {k} × (L − n·(dh + 2)) × t = {k} × ({Num(len, 4)} − {nBolts} × {Num(x.DhNet, 4)}) × {Num(t, 4)} = {Num(anv, 4)} mm²",
            $"Rn = 0.60·Fu·Anv = 0.60 × {Num(fu, 4)} × {Num(anv, 4)} (Eq. J4-4)"
        }));
        // J4.3: the block-shear prism tears along the line of bolts and across to the edge.
        double agvB = k * (len - lev) * t;
        // The top bolt sits lev below the edge, so the shear plane crosses n − ½ holes. For
        // example, L = 230, lev = 40, n = 3, DhNet = 24 and t = 10 give (230 − 40 − 60) × 10 =
        // 1300 mm².
        double anvB = k * (len - lev - (nBolts - 0.5) * x.DhNet) * t;
        // The tension face runs from the bolt line to the side edge eh and loses half a hole.
        double ant = k * (eh - 0.5 * x.DhNet) * t;                     // the tension face to the edge
        double rupW = 0.6 * fu * anvB + 1.0 * fu * ant;                // J4.3: shear rupture + tension rupture
        double yieldV = 0.6 * fy * agvB + 1.0 * fu * ant;              // J4.3: shear yield + tension rupture
        // Both equations use the same tension term, so the lower of shear rupture and gross shear
        // yielding governs.
        double rn = System.Math.Min(rupW, yieldV);
        list.Add(Make(x, "Block shear of the " + what, "§J4.3", V, rn, 0.75, 2.0, new()
        {
            $"Agv = {k} × (L − lev) × t = {Num(agvB, 4)} mm², Anv = {k} × (L − lev − (n − ½)(dh + 2)) × t = {Num(anvB, 4)} mm², Ant = {k} × (leh − ½(dh + 2)) × t = {Num(ant, 4)} mm², Ubs = 1",
            $"Rn = min(0.60·Fu·Anv + Ubs·Fu·Ant, 0.60·Fy·Agv + Ubs·Fu·Ant) = min({x.F.Force(rupW)}, {x.F.Force(yieldV)}) (Eq. J4-5)"
        }));
    }

    // ---- J2.4: fillet welds -------------------------------------------------

    /// <summary>The weld metal per mm of weld: rn/l = 0.6·FEXX·0.707·w (Eq. J2-4, without the directional increase). </summary>
    private static double WeldRn(Ctx x, double w = -1)
        => 0.6 * x.P.Fexx * 0.707 * (w > 0 ? w : x.P.Weld);

    /// <summary>
    /// A fillet weld per mm: the weld metal (J2.4) against the base metal it lands on
    /// (J4.2(b)), whose thickness is shared by the welds on that part.
    /// </summary>
    private static DesignCheck WeldCheck(Ctx x, string name, double f, string how, double baseT, double baseFu, int welds, string baseName,
        double size = -1, bool transverse = false)
    {
        double w = size > 0 ? size : x.P.Weld;
        // For example, FEXX = 490 MPa and w = 6 mm give 0.6 × 490 × 0.707 × 6 ≈ 1247 N/mm.
        double rn = WeldRn(x, w);                                      // N/mm of weld per leg (Eq. J2-4)
        // For longitudinal welds, the base metal shear 0.6·Fu·t is split among the welds on that
        // part. For a transverse weld, the leg w on the part is the fusion face instead.
        double agv = transverse ? 0.6 * baseFu * w : 0.6 * baseFu * baseT / welds; // w is across the welds then
        double wAvail = x.Avail(rn, 0.75, 2.0), bAvail = x.Avail(agv, 0.75, 2.0);
        // The capacity is the weaker of the weld metal and the base metal, so either one can
        // govern the ratio.
        double avail = System.Math.Min(wAvail, bAvail);

        // The weld demand f and all capacities are per millimetre of weld, not total forces.
        var steps = new List<string> { how, $"Weld: rn = 0.60·FEXX·0.707·w = 0.60 × {Num(x.P.Fexx, 4)} × 0.707 × {Num(w, 4)} = {Num(rn, 4)} N/mm (Eq. J2-4, without the directional increase) → {Num(wAvail, 4)} N/mm" };
        steps.Add(transverse
            ? $"Base metal ({baseName}; the force is across the weld, so the fusion face of the leg on it, w = {Mm(w)}): 0.60·Fu·w = 0.60 × {Num(baseFu, 4)} × {Num(w, 4)} = {Num(agv, 4)} N/mm (§J4.2(b)) → {Num(bAvail, 4)} N/mm"
            : $"Base metal ({baseName}, t = {Mm(baseT)}{(welds > 1 ? $", {welds} welds on it" : "")}): 0.60·Fu·t{(welds > 1 ? $"/{welds}" : "")} = {Num(agv, 4)} N/mm (§J4.2(b)) → {Num(bAvail, 4)} N/mm");
        steps.Add($"f / available = {Num(f, 4)} / {Num(avail, 4)} = {Num(f / avail, 3)}");
        return new DesignCheck
        {
            Name = name, Clause = "AISC 360-22 §J2.4, §J4.2",
            Demand = Num(f, 4) + " N/mm", Capacity = Num(avail, 4) + " N/mm",
            Ratio = f / avail, Steps = steps
        };
    }

    // ---- the design run: every beam connection of the model -------------------

    /// <summary>E of the steel in ECP 205-2026 (MPa).</summary>
    private const double E26 = 205000;
    /// <summary>E of the steel in ECP 205-2007, 2100 t/cm² (MPa).</summary>
    private const double E07 = 210000;

    /// <summary>Numbers in the steps: four significant figures unless asked for fewer.</summary>
    private static string Num(double v, int sig = 4) => DesignFormat.Num(v, sig);
    private static string Mm(double v) => DesignFormat.Mm(v);

    /// <summary>The clear height between the beam flanges that a plate or angles must fit into.</summary>
    private static double ClearWeb(ShapeData beam) => beam.HWeb;

    /// <summary>Designs every beam connection of the model that still meets its beam end, with the
    /// design's strength (and, for slip, service) analyses.</summary>
    public static void Run(DrawingModel model, DesignResults res, Action<string>? progress = null, string prefix = "Design")
    {
        res.Connections.Clear();
        int i = 0;
        foreach (BeamConnection bc in model.Connections)
        {
            i++;
            Member beam = model.MemberById(bc.MemberId);
            Node n = model.NodeById(bc.NodeId);
            // a connection whose beam or node was deleted, or no longer meet, is left out
            if (beam == null || n == null || (beam.N1 != n && beam.N2 != n)) continue;
            progress?.Invoke($"{prefix}: connection of beam {beam.Id} at node {n.Id} ({i} of {model.Connections.Count}) …");
            res.Connections.Add(Design(model, res.StrengthSets, res.ServiceSets, beam, n, bc));
        }
    }

    /// <summary>Whether an analysis has the combinations a connection is checked with: strength
    /// combinations, or allowable ones when steel is designed by ASD.</summary>
    public static bool HasCombinations(DrawingModel model, IReadOnlyList<AnalysisResult>? analysis)
    {
        if (analysis == null) return false;
        bool asd = DesignEngine.SteelAsd(model);
        foreach (AnalysisResult r in analysis)
            if (r != null && r.Envelope == null && r.Loads?.Combination is { } c
                && c.Type == (asd ? CombinationType.Allowable : CombinationType.Strength)) return true;
        return false;
    }

    /// <summary>The design of one connection.</summary>
    private static ConnectionDesign Design(DrawingModel model, IReadOnlyList<AnalysisResult> strength,
        IReadOnlyList<AnalysisResult> service, Member beam, Node n, BeamConnection bc)
    {
        UnitSystem u = model.Units;
        bool asd = DesignEngine.SteelAsd(model);
        SteelDesignCode code = model.SteelCode;
        var d = new ConnectionDesign { Beam = beam, Node = n, Connection = bc, BeamSection = BeamSectionAt(model, beam, n) };
        Member? col = ColumnAt(model, beam, n);
        d.Column = col;
        if (col != null)
        {
            d.ColumnSection = EndSection(model, col, n);
            d.ToFlange = FramesIntoFlange(beam, col, n);
        }
        else
        {
            d.Partner = ApexPartner(model, beam, n);
            if (d.Partner != null) d.PlateCos = SlopeCos(beam, n);
        }
        bool moment = bc.Type == ShearConnectionType.MomentEndPlate;
        d.Code = code switch
        {
            SteelDesignCode.Ecp205_2001 => "ECP 205-2001 (ASD)",
            SteelDesignCode.Ecp205_2007 => "ECP 205-2007 (LRFD)",
            SteelDesignCode.Ecp205 => "ECP 205-2026 " + (asd ? "(ASD)" : "(LRFD)"),
            _ => "AISC 360-22 " + (asd ? "(ASD)" : "(LRFD)") + " + AISC Manual Part 10"
        };
        Material? bm = model.MaterialOf(beam);
        Material? cm = col != null ? model.MaterialOf(col) : null;
        if (bm == null || bm.Type != MaterialType.Steel || (cm != null && cm.Type != MaterialType.Steel))
            return Refuse(d, "Connections are designed for steel beams and columns.");
        if (col == null && d.Partner == null)
            return Refuse(d, "No steel column (or, at an apex, no other beam) meets the beam at this node.");
        if (d.Apex && !(moment && (code == SteelDesignCode.Ecp205_2001 || code == SteelDesignCode.Ecp205_2007)))
            return Refuse(d, "Two beams without a column (apex or splice) are designed as moment end plates by ECP 205-2001 or 2007.");
        if (!moment && (code == SteelDesignCode.Ecp205 || code == SteelDesignCode.Ecp205_2007))
            return Refuse(d, (code == SteelDesignCode.Ecp205 ? "ECP 205-2026" : "ECP 205-2007") + ": shear connections are checked by AISC 360-22 and ECP 205-2001 for now – choose one in Design → Codes.");
        ShapeData? b = d.BeamSection != null ? ShapeData.From(d.BeamSection, u) : null;
        ShapeData? c = d.ColumnSection != null ? ShapeData.From(d.ColumnSection, u) : null;
        if (b == null || b.Shape != SectionShape.WideFlange)
            return Refuse(d, "The beam must be an I-section.");
        if (col != null && c == null)
            return Refuse(d, "The column has no section shape to connect to.");
        // the plate of an apex joint is vertical: the beam is cut on it
        ShapeData onPlate = d.Apex ? PlateShape(b, d.PlateCos) : b;
        bool anyLayout = code == SteelDesignCode.Ecp205_2001 || code == SteelDesignCode.Ecp205_2007;
        string? bad = c != null
            ? Geometry(bc, b, c, d.ToFlange, anyLayout, code == SteelDesignCode.Ecp205_2001)
            : MomentGeometry(bc, onPlate, null!, false, true);
        if (bad != null) return Refuse(d, bad);
        var sets = new List<AnalysisResult>();
        foreach (AnalysisResult r in strength) if (DesignEngine.IsAsd(r) == asd) sets.Add(r);
        if (sets.Count == 0)
            return Refuse(d, "There is no " + (asd ? "ASD" : "strength (LRFD)") + " load combination chosen for the design.");
        double scale = asd ? 1.0 / DesignEngine.AnalysisAlpha(model) : 1.0;
        switch (code)
        {
            case SteelDesignCode.Ecp205_2001:
                if (moment) EcpEndPlate(model, d, sets, beam, n, onPlate, c, cm, scale, u);
                else EcpShear01(model, d, sets, beam, n, b, c!, bm, cm, scale, u);
                return d;
            case SteelDesignCode.Ecp205_2007:
                EcpEndPlate07(model, d, sets, new List<AnalysisResult>(service), beam, n, onPlate, c, cm, col, u);
                return d;
            case SteelDesignCode.Ecp205:
                EcpEndPlate26(model, d, sets, beam, n, b, c!, bm, cm, col!, asd, scale, u);
                return d;
        }
        // AISC 360-22: the shear connection (or the moment end plate) for each end force
        var x = new Ctx(asd, bc, b, bm, c!, cm, d.ToFlange, new DesignFormat(DisplayUnits.Shown));
        double vMax = 0, nMax = 0, mMax = 0, voMax = 0;
        string mCombo = "";
        foreach (AnalysisResult r in sets)
            foreach (MemberForces mf in MemberForces.AllFrom(r, beam, u))
            {
                int k = ReferenceEquals(beam.N1, n) ? 0 : mf.X.Count - 1;
                if (k < 0) continue;
                var f = new ConnectionForces { V = Math.Abs(mf.V[k]) * scale, N = mf.N[k] * scale, M = mf.M[k] * scale, Combination = mf.Combination };
                vMax = Math.Max(vMax, f.V);
                nMax = Math.Max(nMax, Math.Abs(f.N));
                voMax = Math.Max(voMax, Math.Abs(mf.Vo[k]) * scale);
                if (Math.Abs(f.M) > mMax) { mMax = Math.Abs(f.M); mCombo = f.Combination; }
                foreach (DesignCheck k2 in Check(x, f)) { k2.Combination = f.Combination; d.Keep(k2); }
            }
        Finish(x, d, vMax, nMax, mMax, mCombo, voMax, beam, n);
        return d;
    }

    private static ConnectionDesign Refuse(ConnectionDesign d, string why)
    {
        d.Supported = false;
        d.NotSupportedReason = why;
        return d;
    }

    /// <summary>The steel column at a node (an end there or passing through it), other than the beam.</summary>
    private static Member? ColumnAt(DrawingModel model, Member beam, Node n)
    {
        foreach (Member o in model.Members())
        {
            if (ReferenceEquals(o, beam) || o.DesignRole == MemberRole.Brace || !DesignEngine.IsColumn(o)) continue;
            if (o.N1 != n && o.N2 != n && !PassesThrough(model, o, n)) continue;
            Material? mat = model.MaterialOf(o);
            if (mat != null && mat.Type == MaterialType.Steel) return o;
        }
        return null;
    }

    /// <summary>True when the beam meets the column's flanges (along its depth, local y), false
    /// when it meets the web.</summary>
    private static bool FramesIntoFlange(Member beam, Member col, Node n)
    {
        Point3D along = (ReferenceEquals(beam.N1, n) ? beam.N2.Position - beam.N1.Position : beam.N1.Position - beam.N2.Position).Normalized();
        Frame3 ax = col.ChordAxes;
        return Math.Abs(Point3D.Dot(along, ax.Ey)) >= Math.Abs(Point3D.Dot(along, ax.Ez));
    }

    /// <summary>Whether a member runs through a node on its inside and connects there.</summary>
    public static bool PassesThrough(DrawingModel model, Member m, Node n)
    {
        if (ReferenceEquals(m.N1, n) || ReferenceEquals(m.N2, n) || !DrawingModel.ConnectsInside(m)) return false;
        return model.NodesOn(m).Exists(o => ReferenceEquals(o.Node, n));
    }

    /// <summary>The section of a member at the end (or inside node) that meets a node: the end
    /// section of a tapered member there.</summary>
    public static Section? EndSection(DrawingModel model, Member m, Node n)
    {
        Section? s = model.GetSection(m.SectionId);
        if (s is not { IsTapered: true }) return s;
        if (ReferenceEquals(m.N1, n)) return TaperedSection.Of(s).TaperStart;
        if (ReferenceEquals(m.N2, n)) return TaperedSection.Of(s).TaperEnd;
        return model.SectionAt(m, Math.Max(0, Fraction(model, m, n)));
    }

    /// <summary>The beam's section at the connected end.</summary>
    public static Section? BeamSectionAt(DrawingModel model, Member beam, Node n) => EndSection(model, beam, n);

    /// <summary>The other steel beam ending at the node of a joint without a column (an apex or a
    /// splice), or null.</summary>
    public static Member? ApexPartner(DrawingModel model, Member beam, Node n)
    {
        foreach (Member o in model.Members())
        {
            if (ReferenceEquals(o, beam) || (o.N1 != n && o.N2 != n)) continue;
            if (o.DesignRole == MemberRole.Brace || DesignEngine.IsColumn(o)) continue;
            Material? mat = model.MaterialOf(o);
            if (mat != null && mat.Type == MaterialType.Steel) return o;
        }
        return null;
    }

    /// <summary>cos α of the beam's slope: 1 for a level beam.</summary>
    public static double SlopeCos(Member beam, Node n)
    {
        Point3D d = beam.N2.Position - beam.N1.Position;
        double len = d.Length;
        return len > 0 ? Math.Sqrt(d.X * d.X + d.Y * d.Y) / len : 1;
    }

    /// <summary>A beam cut on a vertical plate at slope α: its depth and flanges d/cos α and tf/cos α.</summary>
    public static ShapeData PlateShape(ShapeData b, double cos)
    {
        ShapeData s = b.OtherAxis().OtherAxis();
        if (cos > 1e-6 && cos < 1)
        {
            s.H = b.H / cos;
            s.Tf = b.Tf / cos;
        }
        return s;
    }

    /// <summary>The beam's end force (N along it, V across it) as the force normal to a vertical
    /// plate and the vertical shear on it.</summary>
    private static void PlateForces(Member beam, Node n, double N, double V, out double nPerp, out double vPlate)
    {
        Frame3 ax = beam.LocalAxesAt(ReferenceEquals(beam.N1, n) ? 0 : 1);
        Point3D h = new Point3D(ax.Ex.X, ax.Ex.Y, 0);
        if (h.Length < 1e-9) { nPerp = N; vPlate = V; return; }
        h = h.Normalized();
        nPerp = N * Point3D.Dot(ax.Ex, h) + V * Point3D.Dot(ax.Ey, h);
        vPlate = N * ax.Ex.Z + V * ax.Ey.Z;
    }

    /// <summary>Where a node lies along a member (0 at N1, 1 at N2), −1 when it is not on it.</summary>
    private static double Fraction(DrawingModel? model, Member m, Node n)
    {
        if (ReferenceEquals(m.N1, n)) return 0;
        if (ReferenceEquals(m.N2, n)) return 1;
        if (model != null)
            foreach (NodeOnMember o in model.NodesOn(m))
                if (ReferenceEquals(o.Node, n)) return o.Fraction;
        Point3D a = m.N1.Position, d = m.N2.Position - a;
        double l2 = d.LengthSquared;
        if (l2 <= 0) return -1;
        double t = Point3D.Dot(n.Position - a, d) / l2;
        return t >= -1e-9 && t <= 1 + 1e-9 && (a + d * t).DistanceTo(n.Position) <= 1e-6 * Math.Sqrt(l2) ? t : -1;
    }
}
