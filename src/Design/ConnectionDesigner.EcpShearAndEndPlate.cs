/*
 * Checks a beam-to-column connection in two ways: shear-only connections by allowable stresses,
 * and the moment end plate by ECP 205-2026 Chapter 10 at LRFD or ASD. Shear01Checks builds its
 * list in a fixed order: one bolt-spacing check, then the bolt groups, ply shear, bending and
 * welds chosen by connection type, and last the beam web shear; Weld01 supplies every fillet-weld
 * check it needs. EcpEndPlate26 goes through every result set and every beam force row, takes the
 * forces at the connected end, runs MomentChecks26 on them and keeps the checks. It then reorders
 * and groups those checks and reports the layout and notes. Ecp26CheckForces runs the same checks
 * on one given set of forces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>The shear-only connections checked by allowable stresses (welds at Fpw = 0.2·Fu, the beam web at 0.35·Fy), and the
/// ECP 205-2026 Chapter 10 moment end plate checked at LRFD/ASD.</summary>
public static partial class ConnectionDesigner
{
    /// <summary>
    /// Builds a step list for w fillets of leg s and length Lw carrying V at eccentricity e. For
    /// example, V = 100000, w = 2, s = 6, Lw = 212 and fu = 360 with x.Inc = 1 give Le = 200, q =
    /// 100000/(2·6·200) = 41.7 MPa, Fpw = 72 MPa and a ratio of 0.579 when e = 0.
    /// </summary>
    private static DesignCheck Weld01(Sh01 x, string name, double V, int w, double Lw, double s, double e, bool inPlane, double fu, string how)
    {
        // The floor of 1 keeps q and f finite when Lw ≤ 2s.
        double le = Math.Max(1.0, Lw - 2 * s);                       // end craters
        // Fpw is scaled by the same x.Inc factor that the beam web check applies to qall.
        double fpw = 0.2 * fu * x.Inc;                               // Eq. 5.2: Fpw = 0.2·Fu of weaker part joined
        double q = V / (w * s * le);
        // This is the bending stress from V·e on a section modulus of w·s·Le²/6; e ≤ 0 gives f =
        // 0, which selects the plain shear branch below.
        double f = e > 0 ? 6 * V * e / (w * s * le * le) : 0;
        var steps = new List<string> { Applied01(x, V),
            "  s = weld size (leg), Le = L − 2s (end craters), w = welds; Fpw = 0.2·Fu of the weaker part joined",
            "  " + how,
            $"  s = {Mm(s)}, L = {Mm(Lw)}, Le = {Mm(le)}, w = {w}; Fpw = 0.2 × {Num(fu, 4)}{x.IncT} = {Num(fpw)} MPa (Eq. 5.2)",
            "  q∥ = Q/(w·s·Le) = " + Num(q) + " MPa" };
        // av is the stress reported as the demand, and engR is the ratio the check carries.
        double engR, av; string avName;
        if (f <= 0)                                                // no eccentricity: q∥ ≤ Fpw
        { av = q; engR = q / fpw; avName = "Fpw = " + Num(fpw) + " MPa"; steps.Add($"# Ratio = q∥ / Fpw = {Num(q)} / {Num(fpw)} = {R3(engR)}"); }
        else if (inPlane)                                          // the moment in the plane of the welds: q = √(q∥² + q⊥²) ≤ Fpw
        { var qr = Math.Sqrt(q * q + f * f); av = qr; engR = qr / fpw; avName = "Fpw = " + Num(fpw) + " MPa";
          steps.Add($"  q⊥ = 6·Q·e/(w·s·Le²) = {Num(f)} MPa (e = {Mm(e)}, the moment in the plane of the welds)");
          steps.Add("  q = √(q∥² + q⊥²) = " + Num(qr) + " MPa");
          steps.Add($"# Ratio = q / Fpw = {Num(qr)} / {Num(fpw)} = {R3(engR)}"); }
        else                                                       // Eq. 5.3: the moment across the welds; 1.1·Fpw on the combined stress
        { var fr = Math.Sqrt(f * f + 3 * q * q); av = fr;
          // With f = 60, q = 30 and Fpw = 72: fe = √(3600 + 2700) = 79.4 against 1.1·Fpw = 79.2, a
          // ratio of 1.002. That governs over f/Fpw = 0.833 and q/Fpw = 0.417.
          avName = "1.1·Fpw = " + Num(1.1 * fpw) + " MPa"; engR = Math.Max(Math.Max(f / fpw, q / fpw), fr / (1.1 * fpw));
          steps.Add($"  f = 6·Q·e/(w·s·Le²) = {Num(f)} MPa (e = {Mm(e)}, the moment across the welds)");
          steps.Add($"  fe = √(f² + 3q∥²) = {Num(fr)} MPa; 1.1·Fpw = {Num(1.1 * fpw)} MPa (Eq. 5.3)");
          steps.Add("# Ratio = max(f/Fpw, q∥/Fpw, fe/1.1Fpw) = " + R3(engR)); }
        // Eq. 5.3 is cited only when the moment acts across the welds.
        return Ck01(name, f > 0 && !inPlane ? "Eq. 5.2, 5.3" : "Eq. 5.2", Num(av) + " MPa", avName, engR, steps);
    }

    /// <summary>The checks of a shear-only connection: the bolt spacing (§6.3), the bolt groups, the shear of every ply, the plate
    /// or angle bending, the welds and the beam web shear.</summary>
    private static List<DesignCheck> Shear01Checks(Sh01 x, double V)
    {
        var d = new List<DesignCheck>();
        var cn = x.P;
        double WeakerFu(double fu) => Math.Min(cn.Fu, fu);          // Fu of the weaker part joined
        ShapeData b = x.B;
        // With V ≤ 0 the list comes back empty, without even the beam web check.
        if (V <= 0) return d;
        // At least one row is assumed; the pitch rules below are applied only when there is more
        // than one row.
        int rows = Math.Max(1, cn.Rows);
        double thick = cn.Thickness, bd = cn.BoltDiameter;

        // e1 is the distance along the force, e2 across it.
        double e1v = PlateEdgeV(cn, b);
        string bearsR = x.Box ? "column wall" : x.Flange ? "column flange" : "column web";
        // e2 depends on the type. For an end plate it runs from the bolt line to the plate edge.
        // For angles bolted to the column but welded to the beam it runs from the column-leg bolt
        // line to the angle edge. Otherwise it is EdgeH.
        double e2v = cn.Type == ShearConnectionType.ShearEndPlate ? (PlateWidth(cn, b) - cn.Gage) / 2   // centre of the bolt line to the end plate's edge
            : cn.Type == ShearConnectionType.DoubleAngle && cn.ColumnSide == AngleFastening.Bolted && cn.BeamSide != AngleFastening.Bolted
            ? cn.LegColumn - (cn.Gage - b.Tw) / 2                                                              // the bolt line on the column leg to the angle's edge
            : cn.EdgeH;
        // t is the thinner of the connecting plate or angle and the part it is bolted to. That
        // part is the beam web for a shear tab or a bolted beam leg, and the column thickness Tcol
        // otherwise.
        double minDd = Math.Min(thick, cn.Type == ShearConnectionType.ShearTab || (cn.Type == ShearConnectionType.DoubleAngle && cn.BeamSide == AngleFastening.Bolted) ? b.Tw : x.Tcol);   // the thinner part
        // For d = 20 and t = 10 these limits are 1.5d = 30, 3d = 60, 12t = 120 and min(14t, 200) =
        // 140.
        double min36d = 1.5 * bd, d36 = 3 * bd, max36dd = 12 * minDd, max37d = Math.Min(14 * minDd, 200);
        bool ep = cn.Type == ShearConnectionType.ShearEndPlate || (cn.Type == ShearConnectionType.DoubleAngle && cn.ColumnSide == AngleFastening.Bolted && cn.Angles == AngleCount.Double);
        // Every spacing rule folds into one ratio, where above 1 fails. Minimum rules enter as
        // limit/actual and maximum rules as actual/limit. For example, e1 = 35 and e2 = 30 with
        // 1.5d = 30 give max(30/35, 30/30) = 1.0.
        double v37d = Math.Max(min36d / e1v, min36d / e2v);
        if (rows > 1) v37d = Math.Max(v37d, Math.Max(d36 / cn.Pitch, cn.Pitch / max37d));   // both pitch rules
        // The gage rule is applied only to the shear end plate, even though ep is also true for
        // two angles bolted to the column.
        if (ep && cn.Type == ShearConnectionType.ShearEndPlate) v37d = Math.Max(v37d, d36 / cn.Gage);
        // Only the larger of e1 and e2 is held to the 12t maximum.
        v37d = Math.Max(v37d, Math.Max(e1v, e2v) / max36dd);
        var b37d = new List<string> { "# Bolt Spacing (§6.3)",
        "  e1 = end distance (along the force), e2 = edge distance, s = pitch, g = gage, t = the thinner part (" + Mm(minDd) + ")" };
        b37d.Add($"  e1 = {Mm(e1v)}, e2 = {Mm(e2v)} ≥ 1.5d = {Mm(min36d)} (§6.3.2, 6.3.3); ≤ 12t = {Mm(max36dd)} (§6.3.4)");
        if (rows > 1) b37d.Add($"  s = {Mm(cn.Pitch)}: ≥ 3d = {Mm(d36)} (§6.3.5), ≤ min(14t, 200) = {Mm(max37d)} (§6.3.6)");
        if (ep && cn.Type == ShearConnectionType.ShearEndPlate) b37d.Add($"  g = {Mm(cn.Gage)} ≥ 3d = {Mm(d36)} (§6.3.5)");
        b37d.Add("# Ratio = " + R3(v37d));
        // angles welded on both sides have no bolts to space
        if (!(cn.Type == ShearConnectionType.DoubleAngle && cn.BeamSide != AngleFastening.Bolted && cn.ColumnSide != AngleFastening.Bolted)) d.Add(Ck01("Bolt Spacing", "§6.3", $"e1 = {Mm(e1v)}, e2 = {Mm(e2v)}" + (rows > 1 ? ", s = " + Mm(cn.Pitch) : ""), "≥ " + Mm(min36d) + (rows > 1 ? ", " + Mm(d36) : ""), v37d, b37d));

        // Each case adds its checks after the spacing check; a type not listed adds nothing here.
        switch (cn.Type)
        {
            case ShearConnectionType.DoubleAngle:
            {
                // na is the number of angles sharing V; each weld check below gets V/na.
                bool two = cn.Angles == AngleCount.Double; int na = two ? 2 : 1;
                string angName = two ? "Angles" : "Angle";
                // eA is the leg on the beam less the edge distance, which is the lever arm passed
                // to the beam-side bolt group.
                double eA = cn.LegBeam - cn.EdgeH;                                              // the column face to the bolt line on the beam web
                if (cn.BeamSide == AngleFastening.Bolted)
                {
                    // Two angles put the bolts in double shear with the beam web between them, and
                    // the angles appear as one ply entry with 2 in its last field; a single angle
                    // is in single shear.
                    d.Add(BoltGroup01(x, "Bolts to the Beam Web", V, rows, 1, two ? 2 : 1,
                        two ? [new ("the beam web", b.Tw, x.FuB, 0, 1), new ("the angles", cn.Thickness, cn.Fu, e1v, 2)]
                            : [new ("the angle", cn.Thickness, cn.Fu, e1v, 1), new ("the beam web", b.Tw, x.FuB, 0, 1)],
                        two ? "double shear through the two angles and the beam web; the bolt line e = " + Mm(eA) + " from the column face"
                            : "single shear; the bolt line e = " + Mm(eA) + " from the column face", eA));
                    PlyShear01(x, d, angName + " (Beam Leg)", V, na, cn.Thickness, cn.Fy, true, rows, cn.EdgeH);
                }
                else
                {
                    double eAw = cn.LegBeam - cn.Setback;                                        // the column face to the weld on the beam web
                    // The weld on each angle takes V/na with the moment in the plane of the weld.
                    // Its Fu is the weaker of the angle and the beam.
                    d.Add(Weld01(x, "Welds to the Beam Web", V / na, 1, PlateLength(cn, b), cn.Weld, eAw, true, WeakerFu(x.FuB), (two ? "Each angle takes Q/2" : "The angle takes Q") + " on a weld along its toe on the beam web, e = leg − setback = " + Mm(eAw) + " from the column face"));
                    PlyShear01(x, d, angName + " (Beam Leg)", V, na, cn.Thickness, cn.Fy, false, rows, cn.EdgeH);
                }
                if (cn.ColumnSide == AngleFastening.Bolted)
                {
                    d.Add(BoltGroup01(x, "Bolts to the Column", V, rows, na, 1,
                        [new ("the " + angName.ToLower(), cn.Thickness, cn.Fu, e1v, 1), new ("the " + bearsR, x.Tcol, x.FuC, 0, 1)],
                        two ? "single shear, a line in each angle at gage g = " + Mm(cn.Gage) : "single shear, one line at g/2 = " + Mm(cn.Gage / 2) + " from the beam web",
                        0));
                    PlyShear01(x, d, angName + " (Column Leg)", V, na, cn.Thickness, cn.Fy, true, rows, cn.LegColumn - (cn.Gage - b.Tw) / 2);
                }
                else
                {
                    // On the column side the lever arm is the whole column leg, and the moment
                    // acts across the weld, so Weld01 takes its Eq. 5.3 branch.
                    d.Add(Weld01(x, "Welds to the Column", V / na, 1, PlateLength(cn, b), cn.Weld, cn.LegColumn, false, WeakerFu(x.FuC), (two ? "Each angle takes Q/2" : "The angle takes Q") + " on a weld along its toe on the " + bearsR + ", e = the leg on the column = " + Mm(cn.LegColumn)));
                    PlyShear01(x, d, angName + " (Column Leg)", V, na, cn.Thickness, cn.Fy, false, rows, 0);
                }
                // a single angle is bent by the eccentric load; not checked for two angles
                if (!two)
                {
                    // The bending lever matches the eccentricity used on the beam side: eA when
                    // bolted, leg − setback when welded.
                    double holeEccAngle = cn.BeamSide == AngleFastening.Bolted ? eA : cn.LegBeam - cn.Setback;
                    d.Add(PlateBending01(x, "Angle Bending", V, holeEccAngle, cn.Thickness, cn.Fy, cn.BeamSide == AngleFastening.Bolted ? "the column face to the bolt line" : "the column face to the weld"));
                }
                break;
            }
            case ShearConnectionType.ShearTab:
            {
                // The bolt group, the plate bending and the column weld all use this same lever a.
                double a = cn.LegBeam;                                                           // the weld line to the bolt line, the eccentricity
                d.Add(BoltGroup01(x, "Bolts to the Beam Web", V, rows, 1, 1, [new ("the plate", cn.Thickness, cn.Fu, e1v, 1), new ("the beam web", b.Tw, x.FuB, 0, 1)], "single shear; the bolt line a = " + Mm(a) + " from the weld line", a));
                PlyShear01(x, d, "Plate", V, 1, cn.Thickness, cn.Fy, true, rows, cn.EdgeH);
                d.Add(PlateBending01(x, "Plate Bending", V, a, cn.Thickness, cn.Fy, "a, the weld line to the bolt line"));
                double plW = PlateLength(cn, b);
                // A CJP weld is checked as plate metal on the section L × t. Any other weld kind
                // is checked as two fillets through Weld01.
                if (cn.ColumnWeldKind == WeldKind.CJP)
                {
                    // a full-penetration weld has the strength of the plate: the shear V and the moment V·a on the plate section L × t
                    double avPl = V / (plW * cn.Thickness);
                    // For V = 100000, a = 60, t = 10 and L = 200: q = 50 MPa, fb =
                    // 6000000/(10·200²/6) = 90 MPa and fe = √(8100 + 7500) = 124.9 MPa, checked
                    // against 1.1 × 0.58·Fy·Inc.
                    double fbp = V * a / (cn.Thickness * plW * plW / 6), faP = 0.58 * cn.Fy * x.Inc, fepr = Math.Sqrt(fbp * fbp + 3 * avPl * avPl);
                    d.Add(Ck01("Weld to the Column (CJP)", "§5.6.2, Eq. 2.39", "fe = " + Num(fepr) + " MPa", "1.1·Fb = " + Num(1.1 * faP) + " MPa", fepr / (1.1 * faP),
                        [Applied01(x, V), "  A full-penetration butt weld with matching electrodes has the strength of the plate it joins",
                         $"  fb = Q·a/(t·L²/6) = {Num(fbp)} MPa, q = Q/(L·t) = {Num(avPl)} MPa; fe = √(fb² + 3q²) = {Num(fepr)} MPa; 1.1·Fb = 1.1 × 0.58·Fy{x.IncT} = {Num(1.1 * faP)} MPa",
                         "# Ratio = fe / 1.1Fb = " + R3(fepr / (1.1 * faP))]));
                }
                else
                {
                    // Passing inPlane = false means Weld01 checks the moment V·a across the two
                    // fillets.
                    d.Add(Weld01(x, "Welds to the Column", V, 2, plW, cn.Weld, a, false, WeakerFu(x.FuC), $"Two fillets, one on each side of the plate, along L = {Mm(plW)}; the moment Q·a at the weld line (a = {Mm(a)})"));
                }
                break;
            }
            case ShearConnectionType.ShearEndPlate:
            {
                // ph is the clear web depth between the flanges and sets the weld length. pw sets
                // the edge distance of the plate shear check.
                double pw = PlateWidth(cn, b), ph = b.H - 2 * b.Tf;
                d.Add(BoltGroup01(x, "Bolts to the Column", V, rows, 2, 1, [new ("the end plate", cn.Thickness, cn.Fu, e1v, 1), new ("the " + bearsR, x.Tcol, x.FuC, 0, 1)], "single shear, two lines at gage g = " + Mm(cn.Gage), 0));
                // Two bolt lines share the plate shear, and the edge distance is measured from the
                // bolt line to the plate edge.
                PlyShear01(x, d, "End Plate", V, 2, cn.Thickness, cn.Fy, true, rows, (pw - cn.Gage) / 2);   // the bolt line to the end plate's edge
                // the shear is taken by the two fillets along the web between the flanges, h = d − 2tf
                d.Add(Weld01(x, "Welds to the Beam Web", V, 2, ph, cn.Weld, 0, true, Math.Min(cn.Fu, x.FuB), "The end plate is welded all round the beam end; the shear is taken by the two fillets along the web between the flanges, h = d − 2tf = " + Mm(ph)));
                break;
            }
        }
        // the rolled shape's own web
        double webA = b.H * b.Tw, q = V / webA, qall = 0.35 * x.FyB * x.Inc;
        d.Add(Ck01("Beam Web Shear", "Eq. 2.2", "q = " + Num(q) + " MPa", "qall = " + Num(qall) + " MPa", q / qall,
        [Applied01(x, V),
            $"  Aw = d·tw (rolled shape, §2.6.3.1) = {Num(b.H)} × {Num(b.Tw)} = {Mm2(webA)}",
            $"  q = Q/Aw = {Num(q)} MPa; qall = 0.35·Fy{x.IncT} = {Num(qall)} MPa (Fy = {Num(x.FyB)} MPa)",
            $"# Ratio = q / qall = {Num(q)} / {Num(qall)} = {R3(q / qall)}"]));
        return d;
    }

    // ─────────────────────────────────────── ECP 205-2026 Chapter 10: the end-plate moment connection ───

    /// <summary>One ECP 205-2026 demand→strength check on a nominal strength and its Φ (LRFD) or Ω (ASD) divisor. The
    /// demand and the two values are in the project's force unit unless <paramref name="force"/> is false.</summary>
    private static DesignCheck Make26(Ctx x, string name, string clause, double demand, double rn, double phi, double omega, List<string> steps, bool force = true)
    {
        // Every check goes through x.Avail, so the Φ or Ω choice is made there. The step line
        // shows rn, the factor text from x.Fac and the resulting available value.
        double av = x.Avail(rn, phi, omega);
        steps.Add($"{x.AvName} = {(force ? x.F.Force(rn) : Num(rn))} {x.Fac(phi, omega)} = {(force ? x.F.Force(av) : Num(av))}");
        // A zero or negative available strength gives an infinite ratio, so such a check always
        // fails.
        return new DesignCheck { Name = name, Clause = "ECP 205-2026 " + clause, Demand = force ? x.F.Force(demand) : Num(demand), Capacity = force ? x.F.Force(av) : Num(av), Ratio = av > 0 ? demand / av : double.PositiveInfinity, Steps = steps };
    }

    /// <summary>An ECP 205-2026 fillet-weld check: the filler metal (Eq. 10.3) and the base metal it is welded onto (Eq. 10.21),
    /// the weaker of the two governing, both at Φ = 0.75, Ω = 2.00.</summary>
    private static DesignCheck WeldCheck26(Ctx x, string name, double f, string how, double baseT, double baseFu, int welds, string baseName, double size = -1, bool transverse = false)
    {
        // The default size of −1 means the connection's own weld size is used.
        double s = size > 0 ? size : x.P.Weld;
        // For example, FEXX = 490 and s = 8 give 0.42·490·8 = 1646.4 N/mm.
        double fw = 0.42 * x.P.Fexx * s;                               // Eq. 10.3: 0.70·s × 0.6·FEXX = 0.42·FEXX·s (N/mm)
        double bm = transverse ? 0.6 * baseFu * s                      // Eq. 10.21 on the weld's leg,
                               : 0.6 * baseFu * baseT / welds;         // or on the part's thickness shared by its welds
        // Both strengths pass through x.Avail with Φ = 0.75 and Ω = 2.00, and the smaller governs.
        // In the first example the base metal at 1080 governs over the weld at 1646.4.
        double avW = x.Avail(fw, 0.75, 2), avB = x.Avail(bm, 0.75, 2), av = Math.Min(avW, avB);
        var how2 = new List<string> { how,
            $"Weld: s = {Mm(s)}, FEXX = {Num(x.P.Fexx)} MPa; Rnw = 0.70·Fnw·s, Fnw = 0.6·FEXX: Rnw = {Num(fw)} N/mm (Eq. 10.3) → {Num(avW)} N/mm",
                transverse
                ? $"Base metal ({baseName}, the leg on it): Rn = 0.6·Fu·s = {Num(bm)} N/mm (Eq. 10.21) → {Num(avB)} N/mm"
                : $"Base metal ({baseName}, t = {Mm(baseT)}{(welds > 1 ? $", {welds} welds on it" : "")}): Rn = 0.6·Fu·t{(welds > 1 ? $"/{welds}" : "")} = {Num(bm)} N/mm (Eq. 10.21) → {Num(avB)} N/mm",
            $"# Ratio = f / available = {Num(f)} / {Num(av)} = {Num(f / av, 3)} → {(f <= av ? "OK" : "not OK")}" };
        return new DesignCheck { Name = name, Clause = "ECP 205-2026 §10.3.2.5, §10.6", Demand = Num(f) + " N/mm", Capacity = Num(av) + " N/mm", Ratio = f / av, Steps = how2 };
    }

    /// <summary>The ECP 205-2026 Chapter 10 design of a beam's moment end plate on a column flange: the checks of every end force
    /// of every result set are kept, ordered and grouped, and the layout, the largest end forces and the notes are reported.</summary>
    private static void EcpEndPlate26(DrawingModel model, ConnectionDesign d, List<AnalysisResult> sets,
        Member beam, Node n, ShapeData beamB, ShapeData c, Material beamM, Material cm, Member col, bool asd,
        double scale, UnitSystem u)
    {
        BeamConnection cps = d.Connection;
        // a bolt grade ECP 205-2026 does not allow is replaced by its default grade
        if (!BoltGrades.Allowed(cps.Grade, SteelDesignCode.Ecp205))
        {
            // The design continues with the code's default grade, and a note records the replaced
            // grade.
            var was = cps.Grade; cps = cps.Clone(); cps.Grade = BoltGrades.Default(SteelDesignCode.Ecp205);
            d.Notes.Add("The bolt grade " + BoltGrades.Short(was) + " is not an ECP 205-2026 grade: designed with " +
                BoltGrades.Short(cps.Grade) + " (Connections → Grade).");
        }
        // A grade that is not HSB ends the design here, with the reason set and d.Code never
        // assigned.
        if (!BoltGrades.IsHsb(cps.Grade))
        {
            d.Supported = false;
            d.NotSupportedReason = "ECP 205-2026 §10.4.2.1(i): bolts in tension in moment connections are pretensioned – choose " +
                "8.8 HSB or 10.9 HSB (grade " + BoltGrades.Short(cps.Grade) + " is snug-tight).";
            return;
        }
        d.Code = "ECP 205-2026 " + (asd ? "(ASD)" : "(LRFD)") + ", Chapter 10";
        // One context serves every combination below.
        var X = new Ctx(asd, cps, beamB, beamM, c, cm, true, new DesignFormat(DisplayUnits.Shown));
        // The largest |M|, together with its combination, and the largest V are tracked only for
        // the summary line.
        double maxM = 0, maxV = 0; string gridM = "";
        foreach (AnalysisResult res in sets)
        {
            // Column forces are read only when a column is given; otherwise the column axial load
            // stays 0.
            List<MemberForces> colF = col != null ? MemberForces.AllFrom(res, col, u) : null;
            List<MemberForces> beamF = MemberForces.AllFrom(res, beam, u);
            for (int wi = 0; wi < beamF.Count; wi++)
            {
                MemberForces mf = beamF[wi];
                // The connected end is station 0 when n is the beam's N1, and the last station
                // otherwise.
                int stn = beam.N1 == n ? 0 : mf.X.Count - 1;   // the support is the i-end or the j-end of the beam
                // A force row with no stations gives −1 and is skipped.
                if (stn < 0) continue;
                // Shear is taken as its absolute value, while N and M keep their signs; all three
                // are scaled by the same factor.
                var cf = new ConnectionForces { V = Math.Abs(mf.V[stn]) * scale, N = mf.N[stn] * scale, M = mf.M[stn] * scale, Combination = mf.Combination };   // user force units for the checks below
                if (Math.Abs(cf.M) > maxM) { maxM = Math.Abs(cf.M); gridM = cf.Combination; }
                maxV = Math.Max(maxV, cf.V);
                double colN = 0;                    // the column axial load at the connection
                if (colF != null && colF.Count > 0)
                {
                    // Rows are matched by index. When the column has fewer rows, its last row is
                    // reused.
                    var colRow = colF[Math.Min(wi, colF.Count - 1)];               // the column's forces of the same combination
                    colN = Math.Abs(colRow.N[StationAt(col, n, colRow)]) * scale;
                }
                // Each check is tagged with its combination before it is handed to d.Keep.
                foreach (DesignCheck k in MomentChecks26(X, cf, colN))
                {
                    k.Combination = cf.Combination;
                    d.Keep(k);
                }
            }
        }
        // One row per checked item in this order, the rest after it.
        string[] order = ["Bolt tension (with prying)", "Bolt shear", "Bolt tension and shear", "Bolt bearing and tearout",
            "End plate (fitting)", "Column flange (fitting)",
            "Beam flange force", "Flange welds", "Flange welds (CJP)", "Web welds", "Web welds (CJP)",
            "Stiffeners: thickness", "Flange stiffener: shape", "Flange stiffener welds",
            "Web stiffener: width-thickness", "Web stiffener welds",
            "Column web local yielding", "Column web crippling", "Continuity plates", "Continuity plates: size", "Continuity plate welds", "Column panel zone shear"];
        // Checks whose names appear in the order list come first, in that order, keeping their
        // relative order within a name. Any check not named follows in its existing order.
        var kept = new List<DesignCheck>();
        foreach (string nm in order)
            kept.AddRange(d.Checks.FindAll(z => z.Name == nm));
        foreach (DesignCheck z in d.Checks)
            if (!kept.Contains(z)) kept.Add(z);
        d.Checks.Clear();
        d.Checks.AddRange(kept);
        // the shape and size checks do not depend on a combination
        foreach (DesignCheck z in d.Checks)
            if (z.Name.EndsWith(": thickness") || z.Name.EndsWith(": shape") || z.Name.EndsWith(": width-thickness") || z.Name.EndsWith(": size")) z.Combination = "—";
        // the design-table group of every check: bolts, end plate, welds, ribs, beam, column
        foreach (DesignCheck z in d.Checks) z.Group = z.Name.StartsWith("Bolt") ? "Bolts"
            : z.Name.StartsWith("End plate") ? "End Plate" : z.Name.Contains("weld") ? "Welds"
            : z.Name.StartsWith("Stiffener") || z.Name.StartsWith("Flange stiffener") || z.Name.StartsWith("Web stiffener") ? "Ribs"
            : z.Name.StartsWith("Beam") ? "Beam" : "Column";

        // The layout is built from cps, which carries any replaced grade, so the reported plate
        // and bolts match the checks.
        MomentLayout l = MomentPlateLayout(cps, beamB, out string plateNote);
        d.Info.Add($"Beam {beam.Id} ({d.BeamSection?.Name}) to the flange of column {d.Column.Id} ({d.ColumnSection?.Name}) at node {n.Id}");
        d.Info.Add($"Moment end plate N × B × t = {Num(l.N)} × {Num(l.B)} × {Num(cps.Thickness)} mm, Fy = {Num(cps.Fy)}, Fu = {Num(cps.Fu)} MPa; " +
            $"{l.Bolts} × M{Num(cps.BoltDiameter)} grade {BoltGrades.Short(cps.Grade)} pretensioned (Category C) in {l.Rows.Count} rows" +
            (cps.FlangeRibs > 0 ? $"; {cps.FlangeRibs} flange stiffener(s) per flange" : "") +
            (cps.WebRibs > 0 ? $"; {cps.WebRibs} web stiffener(s) per side" : "") +
            (cps.ContinuityPlates ? "; column continuity plates t = " + Num(cps.ContinuityThickness) : "") +
            (cps.DoublerThickness > 0 ? "; doubler t = " + Num(cps.DoublerThickness) : ""));
        // These maxima come from the scaled end forces of all the sets.
        d.Info.Add($"Largest end moment {X.F.Moment(maxM)} ({gridM}), largest end shear {X.F.Force(maxV)}");
        // The notes are added once per design, whatever the number of combinations.
        d.Notes.Add("ECP 205-2026 Chapter 10, on the AISC 360-22 design: the bolt group turns about the centre of the compression flange; the end plate and the column flange are fittings (§10.14): no prying when t ≥ tnp, otherwise the prying force qr is added to the bolt tension and t ≥ tmin is required.");
        d.Notes.Add("Pretensioned bearing-type bolts (Category C): no slip check (Category B, slip-critical, is not needed for a moment connection). Ribs by AISC Design Guide 4 and the weld minimum by Design Guide 39 (ECP 205-2026 gives no rule).");
        d.Notes.Add("Not checked: the column-end reductions (§10.13.1(c), Eq. 10.41, 10.43), web sidesway and compression buckling (§10.13.4, 10.13.5), the other beam at an interior column (Eq. 10.50).");
    }

    /// <summary>The ECP 205-2026 Chapter 10 checks of one set of forces (the beam moment and shear, the axial force and the column
    /// axial load at the connection), for the review grids.</summary>
    public static List<DesignCheck> Ecp26CheckForces(BeamConnection bc, ShapeData beam, Material beamMat,
        ShapeData col, Material colMat, bool asd, double M, double V, double N, double Pr)
    {
        // A default UnitSystem is used, so the given M, V, N and Pr go straight into the checks
        // with no scaling.
        var X = new Ctx(asd, bc, beam, beamMat, col, colMat, true, new DesignFormat(new UnitSystem()));   // grid checks are metres/SI internally
        // V is made positive as in the per-combination path, while M and N keep their signs; Pr is
        // the column axial load.
        return MomentChecks26(X, new ConnectionForces { M = M, V = Math.Abs(V), N = N }, Pr);
    }
}
