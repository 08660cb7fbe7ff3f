// SOLLAVIK.Frame3D – ECP 205-2007 additions to the connection designer.

using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

public static partial class ConnectionDesigner
{
    // ==================================================================================
    // ECP 205 edition 2007 (LRFD). The connection follows Chapter 8 (bearing type /
    // slip-critical service per 8.6.3.2) and the panel zone Chapter 10.
    // ==================================================================================

    private static void EcpEndPlate07(DrawingModel model, ConnectionDesign d,
        List<AnalysisResult> sets, List<AnalysisResult> service, Member beam, Node n, ShapeData b,
        ShapeData? c, Material? cm, Member? col, UnitSystem u)
    {
        // P starts as the designer's own connection; the grade fallback below assigns its new
        // grade to the object returned by Clone() and never assigns d.Connection, so the stored
        // connection keeps the grade that was entered.
        BeamConnection P = d.Connection;
        if (!BoltGrades.Allowed(P.Grade, SteelDesignCode.Ecp205_2007))
        {
            var was = P.Grade;
            P = P.Clone();
            P.Grade = BoltGrades.Default(SteelDesignCode.Ecp205_2007);
            d.Notes.Add($"The bolt grade {BoltGrades.Short(was)} is not an ECP 205-2007 grade: " +
                $"designed with {BoltGrades.Short(P.Grade)} (Connections → Grade).");
        }
        // Whether the grade is pretensioned decides everything that follows: the clause text, the
        // service slip loop, and which notes are written.
        bool slip = BoltGrades.IsHsb(P.Grade);
        if (P.Grade == BoltGrade.Iso88)
        {
            // Clause 8.5.4b: a snug-tight bolt in tension where prying, or applied
            // tension, is involved (end plate in bending) must be at least Grade 8.8.
            d.Supported = false;
            d.NotSupportedReason = "Grade 8.8 is not allowed snug-tight in tension (ECP 205-2007 " +
                "§8.5.4b): the bolts of a moment end plate are in tension – choose 8.8 HSB or 10.9 " +
                "HSB (pretensioned), or 4.6 … 6.8.";
            // Returning here leaves d.Checks empty, so an unsupported design carries only the
            // reason text.
            return;
        }
        d.Code = "ECP 205-2007 (LRFD), " + (slip ? "§8.6, §8.8 (slip-critical)" : "§8.5 (bearing type)")
               + (c != null ? ", Ch. 10" : "");

        // One EcpCtx is shared by every check of this joint. The column Fy and Fu fall back to 240
        // and 360 when no column material is given, as in an apex joint.
        var x = new EcpCtx { P = P, B = b, C = c, FyC = cm != null ? SteelMaterial.Of(cm).Fy : 240,
                             FuC = cm != null ? SteelMaterial.Of(cm).Fu : 360,
                             F = new DesignFormat(DisplayUnits.Shown), Inc = 1 };
        // Mmax holds the absolute value of the largest end moment. atc holds the combination of
        // the first one reaching it, because the comparison is strict.
        double Mmax = 0; string atc = "";
        foreach (var set in sets)
        {
            var cFs = col != null ? MemberForces.AllFrom(set, col, u) : null;
            var bFs = MemberForces.AllFrom(set, beam, u);
            for (int k = 0; k < bFs.Count; k++)
            {
                var bf = bFs[k];
                // If the joint node is the beam's N1, station 0 is read; otherwise the last
                // station is read. With no stations and a node other than N1, s becomes −1 and the
                // combination is skipped.
                int s = ReferenceEquals(beam.N1, n) ? 0 : bf.X.Count - 1;
                if (s < 0) continue;
                double M = bf.M[s], V = Math.Abs(bf.V[s]), N = bf.N[s];
                // For an apex joint PlateSide replaces V and N by their components on the plate. M
                // is passed to the checks unchanged.
                PlateSide(d, beam, n, x, ref V, ref N, bf.V[s]);
                if (Math.Abs(M) > Mmax) { Mmax = Math.Abs(M); atc = bf.Combination; }
                double Pu = 0;
                if (cFs != null && cFs.Count > 0)
                {
                    // The k-th column result is paired with the k-th beam result. If the column
                    // has fewer results, the last one is reused, so Pu is always taken from an
                    // existing entry.
                    var cf = cFs[Math.Min(k, cFs.Count - 1)];
                    Pu = Math.Abs(cf.N[StationAt(col!, n, cf)]);
                }
                // Each check is tagged with the beam combination before d.Keep receives it.
                foreach (var ck in EcpChecks07(x, M, V, N, Pu)) { ck.Combination = bf.Combination; d.Keep(ck); }
            }
        }
        // Slip is checked only for pretensioned grades and only under the service combinations.
        // Without service combinations, no slip check exists and a note says so.
        if (slip)
            // Service combinations (inclusive of live load) per ECP 205-2007 §8.6.3.2;
            // Case II (cranes / dynamic effects) uses the lower factor of safety.
            foreach (var sv in service)
                foreach (var bf in MemberForces.AllFrom(sv, beam, u))
                {
                    int s = ReferenceEquals(beam.N1, n) ? 0 : bf.X.Count - 1;
                    if (s < 0) continue;
                    double V = Math.Abs(bf.V[s]), N = bf.N[s];
                    PlateSide(d, beam, n, x, ref V, ref N, bf.V[s]);
                    bool caseII = Ecp2001Designer.CaseII(model, sv.Loads?.Combination);
                    var slip07 = Slip07(x, bf.M[s], V, N, caseII);
                    // Slip07 returns null when no plate layout exists; nothing is then kept for
                    // that combination.
                    if (slip07 != null) { slip07.Combination = bf.Combination; d.Keep(slip07); }
                }

        // Same order as the LRFD printout (the service check last).
        string[] order = { "Bolt Tension", "Bolt Shear", "Bolt Slip (Service)", "Bolt Tension and Shear",
            "Bolt Bearing", "Bolt Spacing", "Plate Bending", "Rib Strength", "Plate Weld",
            "Flange Local Bending", "Web Local Yielding", "Web Crippling", "Panel Zone",
            "Column Stiffeners" };
        var cks = new List<DesignCheck>();
        // Checks are regrouped in the fixed order of names. Checks with the same name keep the
        // order in which they were kept.
        foreach (var nm in order) cks.AddRange(d.Checks.FindAll(k => k.Name == nm));
        // Checks whose name is not in the list are appended after the listed ones, in their
        // existing order.
        foreach (var k in d.Checks) if (!cks.Contains(k)) cks.Add(k);
        d.Checks.Clear();
        d.Checks.AddRange(cks);
        foreach (var ck in d.Checks)
        {
            // The spacing check is shown with a dash instead of a combination.
            if (ck.Name == "Bolt Spacing") ck.Combination = "—";
            // "Plate Weld" is tested before the "Plate" prefix so it lands in Welds. Every name
            // not matched (flange, web, panel zone, stiffeners or unknown) falls into Column.
            ck.Group = ck.Name.StartsWith("Bolt") ? "Bolts" : ck.Name == "Plate Weld" ? "Welds" :
                       ck.Name.StartsWith("Plate") ? "End Plate" : ck.Name.StartsWith("Rib") ? "Ribs" : "Column";
        }

        var MP = MomentPlateLayout(P, b, out string? plateErr);
        if (d.Apex)
        {
            // Math.Min caps the cosine at 1 so rounding slightly above 1 cannot give NaN from
            // Acos. For example, PlateCos = 0.9962 gives about 5.0°.
            double dAlpha = Math.Acos(Math.Min(1, d.PlateCos)) * 180 / Math.PI;
            d.Info.Add($"Beam {beam.Id} ({d.BeamSection?.Name}) to beam {d.Partner!.Id} at node " +
                $"{n.Id}: two end plates bolted together (apex / splice), no column");
            // Slopes of 0.05° or less are treated as a vertical beam and get no sloping-plate
            // note.
            if (dAlpha > 0.05)
                d.Info.Add($"Vertical plate: the beam slopes α = {Num(dAlpha, 3)}°, so on the plate it is d/cos α = " +
                    $"{Num(b.H, 4)} mm deep (flanges tf/cos α = {Num(b.Tf, 4)} mm); its N and V are resolved " +
                    "into the force normal to the plate and the vertical shear");
        }
        else
            d.Info.Add($"Beam {beam.Id} ({d.BeamSection?.Name}) to the flange of column {d.Column!.Id} " +
                $"({d.ColumnSection?.Name}) at node {n.Id}");
        // MP supplies the plate height, width and bolt count for this summary line.
        d.Info.Add($"Moment end plate h × B × t = {Num(MP.N, 4)} × {Num(MP.B, 4)} × {Num(P.Thickness, 4)} mm, Fy = {Num(P.Fy, 4)} MPa; " +
            $"{MP.Bolts} × M{Num(P.BoltDiameter, 4)} grade {BoltGrades.Short(P.Grade)}" +
            (slip ? $" pretensioned (slip-critical), μ = {Num(P.SlipFactor, 4)}" : " snug-tight (bearing type)") +
            (P.FlangeRibs > 0 ? $"; {P.FlangeRibs} rib(s) {Num(P.RibLength, 4)} × {Num(P.RibThickness, 4)} mm" : ""));
        d.Info.Add($"Largest factored end moment {x.F.Moment(Mmax)} ({atc}); each combination takes its own sign: M < 0 (hogging) the top flange in tension, M > 0 the bottom");
        d.Notes.Add("ECP 205-2007 (LRFD): factored loads for the strength checks" +
            (slip ? ", the service combinations for slip (§8.6.3.2)" : "") + "; the bolt forces from the stress of M and N on the contact area" +
            (slip ? " (strips down to the neutral axis) with prying by Eq. 8.27" : " (the virtual section, bolts Aeff = 0.7·Ab)") + ".");
        if (!slip)
            d.Notes.Add("Snug-tight bolts: the end plate bending (§8.8.4) is for pretensioned bolts and is not checked.");
        if (slip && service.Count == 0)
            d.Notes.Add("No service combination: the slip of the bolts (Eq. 8.15) is not checked.");
        d.Notes.Add("Not checked: the welds of the ribs to the beam flange" +
            (c != null ? ", web sidesway and vertical buckling (§10.5, §10.6), the stiffener welds." : "."));
    }

    // For the apex plate each combination's N and V are resolved into the force normal
    // to the plate and the component along it (the vertical shear).
    private static void PlateSide(ConnectionDesign d, Member beam, Node n, EcpCtx x,
        ref double V, ref double N, double vSigned)
    {
        // The note is cleared on every call because x is reused across combinations. A non-apex
        // joint therefore never shows text left from an earlier one.
        x.AppliedNote = "";
        if (!d.Apex) return;
        double Nraw = N;
        PlateForces(beam, n, Nraw, vSigned, out double Nrot, out double Vrot);
        x.AppliedNote = $" (on the vertical plate, from the beam's N = {x.F.Force(Nraw)}, V = " +
            $"{x.F.Force(vSigned)} at α = {Num(Math.Acos(Math.Min(1, d.PlateCos)) * 180 / Math.PI, 3)}°)";
        // Only the size of the plate shear is kept. N keeps its sign so tension and compression
        // stay distinct for the checks.
        N = Nrot; V = Math.Abs(Vrot);
    }

    // The column station at the joint node (for its axial force at the same station).
    private static int StationAt(Member m, Node n, MemberForces f)
    {
        // An empty force list returns station 0.
        if (f.X.Count == 0) return 0;
        if (ReferenceEquals(m.N1, n)) return 0;
        if (ReferenceEquals(m.N2, n)) return f.X.Count - 1;
        int k = 0;
        // For a node inside the column, the target position is the node's fraction of the length,
        // floored at 0, times L. For example, L = 6000 and a fraction of 0.5 give x0 = 3000. The
        // loop picks the station closest to it, and on a tie it keeps the earlier one.
        double x0 = Math.Max(0, Fraction(null, m, n)) * f.L;
        for (int i = 1; i < f.X.Count; i++)
            if (Math.Abs(f.X[i] - x0) < Math.Abs(f.X[k] - x0)) k = i;
        return k;
    }

    // Single-station ECP checks: the factored moment, the factored shear and the
    // bolts' tensile resultant directly.
    public static List<DesignCheck> Ecp07CheckForces(BeamConnection bc, ShapeData beam,
        ShapeData col, double fyCol, double M, double V, double N, double Pu)
    {
        // The context is built with a default UnitSystem and no column Fu or applied note, so
        // results use the default display units.
        var x = new EcpCtx { P = bc, B = beam, C = col, FyC = fyCol, F = new DesignFormat(new UnitSystem()), Inc = 1 };
        return EcpChecks07(x, M, Math.Abs(V), N, Pu);
    }

    /// <summary>
    /// A public single-station slip check. It takes the absolute shear and uses the default units,
    /// as Ecp07CheckForces does.
    /// </summary>
    public static DesignCheck? Ecp07SlipForces(BeamConnection bc, ShapeData beam,
        double M, double V, double N, bool caseII)
        => Slip07(new EcpCtx { P = bc, B = beam, F = new DesignFormat(new UnitSystem()), Inc = 1 },
            M, Math.Abs(V), N, caseII);

    // ECP 205-2007 slip of the pretensioned bolts under the service combinations:
    // Ps = μ·T/F.S (Eq. 8.8), reduced by the axial tension per bolt (Eq. 8.15).
    private static DesignCheck? Slip07(EcpCtx x, double Ms, double V, double N, bool caseII)
    {
        var P = x.P;
        var MP = MomentPlateLayout(P, x.B, out string? plateErr);
        if (plateErr != null || !BoltGrades.IsHsb(P.Grade)) return null;      // no layout or not pretensioned: no slip check
        int n = MP.Bolts;
        double d = P.BoltDiameter;
        // BoltAs also gives a note that is appended to the printed As line.
        double As = BoltAs(d, out _, out string? asNote);
        double Fyb = BoltGrades.Fyb(P.Grade);
        double T = 0.7 * Fyb * As;                                            // Eq. 8.7
        // The factor of safety is chosen from two choices: dynamic or ordinary structure, and Case
        // II or Case I. Case II gives the lower value in both branches.
        double phi = P.SlipKind == SlipStructure.Dynamic                      // Eq. 8.8 / §8.6.3.2
            ? (caseII ? 1.35 : 1.6) : (caseII ? 1.05 : 1.25);
        double Ps = P.SlipFactor * T / phi;
        // Compression is clamped to zero and so never increases the slip resistance. Tension is
        // shared equally among all n bolts.
        double Text = Math.Max(N, 0) / n;                                     // the tensile part (§8.6.6)
        double Qb = V / n;                                                    // per bolt, service
        // For example, Fyb = 640 MPa and As = 245 mm² give T = 109.76 kN. With μ = 0.4 and F.S =
        // 1.25, Ps = 35.12 kN. N = 40 kN over 8 bolts gives Text = 5 kN, so res = 35.12·(1 −
        // 5/109.76) ≈ 33.52 kN. Then Q = 80 kN gives Qb = 10 kN and a ratio of 0.298.
        double res = Ps * (1 - Text / T);                                     // Ps·(1 − Text,b/T)
        // If the tension per bolt reaches T, the resistance is zero or negative and the ratio is
        // set to infinity, so the check fails.
        double ratio = res > 0 ? Qb / res : double.PositiveInfinity;
        string head = $"# Service Forces: M = {Mf(x, Ms)}, Q = {Ff(x, V)}, " +
            $"N = {Ff(x, Math.Abs(N))}{(N > 0 ? " (tension)" : N < 0 ? " (compression)" : "")}{x.AppliedNote}";
        var steps = new List<string> {
            head,
            $"# Bolt Properties",
            $"  M{Num(d, 4)} grade {BoltGrades.Short(P.Grade)}: As = {Mm2(As)}{asNote}, Fyb = {Num(Fyb, 4)} MPa",
            $"  T = 0.7·Fyb·As = {Ff(x, T)} (Eq. 8.7)",
            $"  μ = {Num(P.SlipFactor, 4)}, F.S = {Num(phi, 4)} " +
            $"({(P.SlipKind == SlipStructure.Dynamic ? "cranes, dynamic" : "ordinary steel")}, Case {(caseII ? "II" : "I")})",
            $"  Ps = μ·T/F.S = {Ff(x, Ps)} (Eq. 8.8, one friction plane)",
            Text > 0 ? $"  Text,b = N/n = {Ff(x, Text)}; Ps·(1 − Text,b/T) = {Ff(x, res)} (Eq. 8.15)"
                  : "  No axial tension: the clamping force is unchanged by the moment (§8.6.6)",
            $"  Qb = Q/n = {Ff(x, Qb)} (n = {n} bolts)",
            $"# Ratio = Qb / {(Text > 0 ? "[Ps·(1 − Text,b/T)]" : "Ps")} = {Num(x.F.ForceValue(Qb), 4)} / {Num(x.F.ForceValue(res), 4)} = {Num(ratio, 3)} → {(ratio <= 1 ? "OK" : "not OK")}"
        };
        // The clause cited switches to Eq. 8.15 only when axial tension reduces the resistance.
        // Capacity falls back to an empty string if Ff returns null.
        return new DesignCheck
        {
            Name = "Bolt Slip (Service)", Clause = Text > 0 ? "Eq. 8.8, 8.15" : "Eq. 8.8, 8.13",
            Demand = "Qb = " + Ff(x, Qb), Capacity = Ff(x, res) ?? "", Ratio = ratio,
            Steps = steps
        };
    }
}
