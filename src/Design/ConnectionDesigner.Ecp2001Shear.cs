/*
 * Turns the analysis forces at one beam end into connection checks and report text, under either
 * the American (AISC) path or the Egyptian allowable-stress path. EcpShear01 walks every result
 * set, sets the per-combination Sh01 state (Case II flag, the 1.2 stress increase, the slip factor
 * γ), then runs Shear01Checks for the chosen end's shear and tags each check with its combination.
 * Afterwards it sorts the kept checks into groups and writes the Info and Notes text. Finish does
 * that same reporting for the AISC path. Ecp01ShearForces runs the Egyptian checks for a single
 * force with no result sets. BoltGroup01, PlyShear01 and PlateBending01 each build their check
 * through Ck01, open its steps with Applied01 and judge its ratio with R3, all reading the shared
 * Sh01 state.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.Analysis;
using static SOLLAVIK.Frame3D.Design.ConnectionDesigner;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Designs a beam-column shear connection, with its plate type, under the LRFD specification
/// (AISC 360-22 and the AISC Manual's Part 10) – the bolt group by the instantaneous centre
/// of rotation method, the connection material (angles in bending and shear, welds to the
/// beam), and the supporting members: the beam's web where the bolts are, and the column's
/// web where the beam frames into it. Every bolt shear, bearing and block-shear limit and
/// every weld stress is shown step by step, one combination at a time.
/// </summary>
public static partial class ConnectionDesigner
{
    /// <summary>
    /// Writes the AISC report text for one end from the largest end shear, axial force, moment
    /// (with its combination) and minor-axis shear it is given; it adds no checks, only Info lines
    /// and Notes.
    /// </summary>
    private static void Finish(Ctx x, ConnectionDesign d, double vMax, double nMax,
        double mMax, string mCombo, double voMax,
        Member beam, Node n)
    {
        var a = x.P;
        d.Info.Add($"Beam {beam.Id} ({d.BeamSection?.Name}) to the {d.Face} of column {d.Column.Id} ({d.ColumnSection?.Name}) at node {n.Id}");

        // A moment end plate gets its own description and notes, then returns early, so none of
        // the shear-connection notes below apply to it.
        if (a.Type == ShearConnectionType.MomentEndPlate)
        {
            // MomentPlateLayout supplies the plate size, bolt count and rows printed below.
            var mz = MomentPlateLayout(a, x.B, out _);
            d.Info.Add($"Moment end plate N × B × t = {Num(mz.N)} × {Num(mz.B)} × {Num(a.Thickness)} mm, Fy = {Num(a.Fy)} MPa; {mz.Bolts} bolts in {mz.Rows.Count} rows ({a.BoltRows.Trim()})"
                + (a.FlangeRibs > 0 ? $"; {a.FlangeRibs} flange stiffener(s) per flange" : "")
                + (a.WebRibs > 0 ? $"; {a.WebRibs} web stiffener(s) per side" : "")
                + (a.ContinuityPlates ? "; column continuity plates t = " + Num(a.ContinuityThickness) : "")
                + (a.DoublerThickness > 0 ? "; doubler t = " + Num(a.DoublerThickness) : ""));
            d.Info.Add($"Largest end moment {x.F.Moment(mMax)} ({mCombo}), largest end shear {x.F.Force(vMax)}");
            // Warns when the moment is under 5 % of shear × beam depth: with V = 100 kN and H =
            // 400 mm the limit is 0.05 × 100 × 400 = 2000 kN·mm, so a smaller moment suggests the
            // end is modelled as pinned.
            if (mMax < 0.05 * vMax * x.B.H)
                d.Notes.Add("The analysis gives almost no moment at this end: is the end released (a pin)? A moment end plate is rigid – fix the end (no release of Mz) so the analysis matches the connection.");
            d.Notes.Add("Moment end plate as a base plate on the column flange: the bolt group turns " +
                "about the compression flange's centre (rows above it in tension in proportion to their " +
                "distance), or with net tension and a small moment all bolts as an elastic group; the end " +
                "plate and the column flange take each tension bolt's force spread at 45° to the nearest " +
                "support (beam flange, web, ribs; column web, continuity plates) as thick plates without " +
                "prying (φMp/1.11, AISC Design Guide 16); ribs by Design Guide 4; the " +
                "column by AISC 360-22 §J10 for the flange force M/(d − tf) ± N/2. Wind and gravity " +
                "moments – not for seismic (AISC 358).");
            // Leaving here keeps the pin-related notes for shear connections off a rigid moment
            // plate.
            return;
        }
        if (a.Type == ShearConnectionType.ShearEndPlate)
            d.Info.Add($"End plate B × d × t = {Num(PlateWidth(a, x.B))} × {Num(x.B.H)} × {Num(a.Thickness)} mm covering the beam end, welded all round; bolts centred on the beam depth, lev = {Mm(PlateEdgeV(a, x.B))}");
        d.Info.Add($"{a}: L = {Num(PlateLength(a, x.B))} mm, bolts M{Num(a.BoltDiameter)} {DescribedEnumConverter.Text(a.Grade)}, {(a.ThreadsExcluded ? "threads excluded (X)" : "threads included (N)")}");
        d.Info.Add("Largest end shear " + x.F.Force(vMax));
        // This is the reverse of the moment-plate test: a shear connection is a pin, so a moment
        // above 5 % of V·H means the analysis and the connection disagree.
        if (mMax > 0.05 * vMax * x.B.H)
            d.Notes.Add($"The analysis gives a moment of {x.F.Moment(mMax)} at this end ({mCombo}): a " +
                $"shear connection is a pin – release Mz at this end of the beam so the analysis matches the connection.");
        // Both tests must pass, a share of 5 % of the shear and an absolute value above 1, so
        // round-off axial forces at a lightly loaded end raise no note.
        if (nMax > 0.05 * vMax && nMax > 1)
            d.Notes.Add("The end has an axial force of up to " + x.F.Force(nMax) + ": it is not checked (shear connections are checked for the end shear only).");
        if (voMax > 0.05 * vMax && voMax > 1)
            d.Notes.Add("The end has a minor-axis shear of up to " + x.F.Force(voMax) + ": it is not checked.");
        d.Notes.Add("AISC 360-22 and the AISC Manual Part 10 models; bolts in standard holes, bearing-type " +
            "(snug-tight), deformation at the bolt holes considered (Eq. J3-6a, J3-6c). Coped beams, " +
            "the beam web block shear and the column's own checks (web yielding, local bending) are " +
            "not included.");
        // On a hollow rectangular column the wall thickness and its flat width are reported, and
        // the blind-bolt warning is added only when bolts go into the column.
        if (x.Box)
        {
            // Steel on a box column is placed on its wall – a flange of it or the side of the
            // tube; bolts on a closed side need through-bolts or blind bolts.
            var bolted = a.Type == ShearConnectionType.ShearEndPlate
                         || (a.Type == ShearConnectionType.DoubleAngle && a.ColumnSide == AngleFastening.Bolted);
            d.Notes.Add($"Box column: the connection is on a wall {Num(x.C.T)} mm thick (flat width b − 3t = {Num(WallFlat(x.C, x.Flange))} mm); the welds' base metal and the bolt bearing use the wall."
                + (bolted ? " Bolts into a closed box need through-bolts or blind bolts (e.g. flow-drill or expansion types): their strengths here are those of standard bolts – use the bolt maker's values for blind bolts." : ""));
        }
        if (a.Type == ShearConnectionType.ShearTab)
            d.Notes.Add("Shear tab: conventional configuration (one vertical line of bolts, a ≤ 89 mm (3½ in) as the Manual); the bolt group is taken with e = a/2 by the elastic method (conservative against the instantaneous centre of rotation).");
        if (a.Type == ShearConnectionType.DoubleAngle && a.Angles == AngleCount.Single)
            d.Notes.Add("Single angle: the bolts to the beam are taken with the eccentricity from the column face (elastic method) and the angle's beam leg in bending with shear (Manual Eq. 10-5); the twist of the beam is not checked.");
        if (a.Type == ShearConnectionType.DoubleAngle
                && (a.BeamSide == AngleFastening.Welded || a.ColumnSide == AngleFastening.Welded))
            d.Notes.Add("Welded angles: elastic method, conservative against the instantaneous centre of rotation tables of the Manual (Table 10-2).");
        // The small margin over 89 keeps a leg of exactly 89 mm, entered as 3½ in, from being
        // reported as extended.
        if (a.Type == ShearConnectionType.ShearTab && a.LegBeam > 89.000001)
            d.Notes.Add($"Shear tab: a = {Num(a.LegBeam)} mm is more than 3½ in (89 mm): an extended configuration – check the plate buckling and the bolts with e = a (Manual Part 10).");
    }
    // ------------------------------------------------------------------
    // The ECP 205-2001 code (Egyptian code, allowable stresses): the same bolt group as above –
    // one vertical line through the centre of the connection, taken by the elastic method where
    // the eccentricity of more than about 50 mm demands it – but the bolts of the group are
    // checked by the code's own rules (Chapter 6): a bolt of the BEARING type against its
    // shear Rsh and its bearing Rb on each connected plate, or a bolt of the FRICTION type
    // against its slip load Ps in each plane; then the plates by the code's shear equation
    // 2.2, bending equations and block shear §6.6. Allowable stresses per Chapter 2
    // (bending Fb = 0.58·Fy, shear 0.35·Fy).
    // ------------------------------------------------------------------
    public static double Hole01(double d) => d <= 14 ? d + 1 : d <= 24 ? d + 2 : d + 3;

    /// <summary>
    /// Ratios up to 1.000000001 pass, so a demand that equals its capacity within floating-point
    /// noise still reads OK.
    /// </summary>
    private static string R3(double r) => $"{Num(r, 3)} → {(r <= 1.000000001 ? "OK" : "not OK")}";

    private static DesignCheck Ck01(string name, string clause, string demand, string capacity,
        double ratio, List<string> st) => new()
        {
            Name = name, Clause = clause, Demand = demand, Capacity = capacity,
            Ratio = ratio, Steps = st,
        };

    /// <summary>
    /// Every Egyptian check starts its steps with this line; the Case II text goes with the ×1.2
    /// that x.Inc applies to the allowable stresses.
    /// </summary>
    private static string Applied01(Sh01 x, double V) => "# Applied Forces: Q = " + x.F.Force(V)
        + (x.CaseII ? " (Case II: wind or earthquake, allowable stresses × 1.2)" : " (Case I)");

    /// <summary>
    /// Full Egyptian-code design of one beam end: finds the largest forces over all result sets,
    /// runs the checks per combination, then writes the report text; d.Code, d.Checks, d.Info and
    /// d.Notes are filled here.
    /// </summary>
    private static void EcpShear01(DrawingModel model, ConnectionDesign d, List<AnalysisResult> sets,
        Member beam, Node n, ShapeData b, ShapeData c, Material bm, Material cm,
        double scale, UnitSystem u)
    {
        var a = d.Connection;
        // A grade that this code does not allow is swapped for the code's default before any check
        // runs, and the swap is reported in the notes.
        if (!BoltGrades.Allowed(a.Grade, SteelDesignCode.Ecp205_2001))
        {
            // A grade of another code: this code's equations use its own (ultimate stress, F10T).
            var was = a.Grade;
            // The replacement grade is set on the clone rather than on d.Connection, and every
            // later step here reads the clone through a.
            a = a.Clone();
            a.Grade = BoltGrades.Default(SteelDesignCode.Ecp205_2001);
            d.Notes.Add($"The bolt grade {BoltGrades.Short(was)} is not an ECP 205-2001 grade: designed with {BoltGrades.Short(a.Grade)} (Connections → Grade).");
        }
        // The grade decides the whole bolt path: friction type (slip load) or bearing type (shear
        // and bearing), here and in BoltGroup01.
        var hsb = BoltGrades.IsHsb(a.Grade);
        d.Code = "ECP 205-2001 (ASD), Chapter 6" + (hsb ? " (§6.5, friction type)" : " (§6.4, bearing type)");
        // Missing beam or column materials fall back to Fy = 240 and Fu = 360 MPa.
        var x = new Sh01
        {
            P = a, B = b, C = c, F = new DesignFormat(DisplayUnits.Shown),
            Flange = d.ToFlange, Box = c.Shape == SectionShape.HollowRect,
            FyB = bm != null ? SteelMaterial.Of(bm).Fy : 240, FuB = bm != null ? SteelMaterial.Of(bm).Fu : 360,
            FyC = cm != null ? SteelMaterial.Of(cm).Fy : 240, FuC = cm != null ? SteelMaterial.Of(cm).Fu : 360,
            Dh = Hole01(a.BoltDiameter),
        };
        // The connected column plate is the box wall for a hollow column, otherwise the flange or
        // the web, depending on which face the beam meets.
        x.Tcol = x.Box ? c.T : x.Flange ? c.Tf : c.Tw;

        double vMax = 0, nMax = 0, mMax = 0;
        var mCombo = "";
        foreach (var set in sets)
        {
            var combo = set.Loads?.Combination;
            // CaseII, Inc and Gamma are reset for each result set before its checks, because
            // Shear01Checks and BoltGroup01 read them from x.
            x.CaseII = Ecp2001Designer.CaseII(model, combo);
            x.Inc = x.CaseII ? 1.2 : 1.0;
            x.Gamma = a.SlipKind == SlipStructure.Dynamic ? (x.CaseII ? 1.35 : 1.6)
                                                          : (x.CaseII ? 1.05 : 1.25);
            foreach (var mf in MemberForces.AllFrom(set, beam, u))
            {
                // Station 0 is the beam's N1 end; otherwise the last station is used, the end at
                // n.
                var i = beam.N1 == n ? 0 : mf.X.Count - 1;
                // A force set with no stations gives index −1 and is skipped.
                if (i < 0) continue;
                var V = Math.Abs(mf.V[i]) * scale;
                vMax = Math.Max(vMax, V);
                nMax = Math.Max(nMax, Math.Abs(mf.N[i] * scale));
                // The combination that gave the largest moment is kept for the moment warning
                // below.
                if (Math.Abs(mf.M[i] * scale) > mMax) { mMax = Math.Abs(mf.M[i] * scale); mCombo = mf.Combination; }
                // Each check from this force is tagged with its combination before d.Keep receives
                // it.
                foreach (var k in Shear01Checks(x, V))
                {
                    k.Combination = mf.Combination;
                    d.Keep(k);
                }
            }
        }
        // The whole-group checks belong to no single combination, and shed theirs.
        foreach (var k in d.Checks)
        {
            // Bolt spacing does not depend on the force, so it shows a dash instead of a
            // combination.
            if (k.Name == "Bolt Spacing") k.Combination = "—";
            // Groups come from the check names, tested in order: "Bolt…" names, then names
            // containing "Weld", then "Beam…"; anything left belongs to the connection's plies,
            // named after the connection type.
            k.Group = k.Name.StartsWith("Bolt") ? "Bolts"
                    : k.Name.Contains("Weld") ? "Welds"
                    : k.Name.StartsWith("Beam") ? "Beam"
                    : a.Type == ShearConnectionType.DoubleAngle ? "Angles"
                    : a.Type == ShearConnectionType.ShearTab ? "Plate" : "End Plate";
        }

        d.Info.Add($"Beam {beam.Id} ({d.BeamSection?.Name}) to the {d.Face} of column {d.Column.Id} ({d.ColumnSection?.Name}) at node {n.Id}");
        if (a.Type == ShearConnectionType.ShearEndPlate)
            d.Info.Add($"End plate B × d × t = {Num(PlateWidth(a, b))} × {Num(b.H)} × {Num(a.Thickness)} mm covering the beam end; bolts centred on the beam depth, e1 = {Mm(PlateEdgeV(a, b))}");
        d.Info.Add($"{a}: L = {Num(PlateLength(a, b))} mm, Fy = {Num(a.Fy)}, Fu = {Num(a.Fu)} MPa; bolts M{Num(a.BoltDiameter)} grade {BoltGrades.Short(a.Grade)}"
            + (hsb ? " pretensioned (friction type), μ = " + Num(a.SlipFactor) : " (bearing type), " + (a.ThreadsExcluded ? "threads excluded from the shear plane" : "threads in the shear plane"))
            + $"; holes d + {Num(x.Dh - a.BoltDiameter)} = {Num(x.Dh)} mm");
        d.Info.Add("Largest end shear " + x.F.Force(vMax));
        // The same 5 % of V·H test as on the AISC path; mCombo names the combination with the
        // largest moment.
        if (mMax > 0.05 * vMax * b.H)
            d.Notes.Add($"The analysis gives a moment of {x.F.Moment(mMax)} at this end ({mCombo}): a shear " +
                "connection is a pin – release Mz at this end of the beam so the analysis matches the connection.");
        if (nMax > 0.05 * vMax && nMax > 1)
            d.Notes.Add("The end has an axial force of up to " + x.F.Force(nMax) + ": it is not checked (shear connections are checked for the end shear Q only).");
        d.Notes.Add("ECP 205-2001 (ASD), allowable stresses; Case II (combinations with wind or earthquake) × 1.2 (§1.4). "
            + (hsb
                ? "Pretensioned bolts of the friction type: the slip load Ps = μ·T/γ per friction plane (Eq. 6.10), γ = 1.25 / 1.05 (Case I / II) for ordinary steel work, 1.60 / 1.35 for dynamic loads. "
                : "Bolts of the bearing type: per bolt the smaller of the shear Rsh (Eq. 6.3) and the bearing Rb (Eq. 6.4). ")
            + "A bolt group with an eccentricity of more than about 50 mm is taken by the elastic method (the connections book §4-19-1); less is neglected.");
        d.Notes.Add("Not checked: coped beams, the beam web block shear, the column's own checks"
            + (x.Box ? ", the box column wall (slenderness, punching)" : "")
            + "; long joints (Eq. 6.21) do not apply to a beam web on a column (§6.7.2 ii).");
    }

    /// <summary>The ECP 205-2001 checks ONLY (bolts, plate shear/bending/block shear, single
    /// angle) for one beam end force magnitude – the clause chain of connection checking and
    /// the bolt test bench. Fy/Fu overrides as in the combined steps (the bench's side bars).</summary>
    public static List<DesignCheck> Ecp01ShearForces(BeamConnection bc,
        ShapeData beam, Material? beamMat, ShapeData col, Material? colMat,
        bool toFlange, double V, bool caseII)
    {
        var x = new Sh01
        {
            P = bc, B = beam, C = col, F = new DesignFormat(new UnitSystem()),
            Flange = toFlange, Box = col.Shape == SectionShape.HollowRect,
            FyB = beamMat != null ? SteelMaterial.Of(beamMat).Fy : 240,
            FuB = beamMat != null ? SteelMaterial.Of(beamMat).Fu : 360,
            FyC = colMat != null ? SteelMaterial.Of(colMat).Fy : 240,
            FuC = colMat != null ? SteelMaterial.Of(colMat).Fu : 360,
            Dh = Hole01(bc.BoltDiameter),
            CaseII = caseII,
            Inc = caseII ? 1.2 : 1.0,
            Gamma = bc.SlipKind == SlipStructure.Dynamic ? (caseII ? 1.35 : 1.6) : (caseII ? 1.05 : 1.25),
        };
        x.Tcol = x.Box ? col.T : (toFlange ? col.Tf : col.Tw);
        return Shear01Checks(x, Math.Abs(V));
    }

    /// <summary>
    /// One bolt-group check: bolt value R (slip load, or the smaller of shear and bearing), bolt
    /// demand R1 (direct, or direct plus eccentric), ratio R1/R.
    /// </summary>
    private static DesignCheck BoltGroup01(Sh01 x, string name, double V, int nPerLine, int lines,
        int planes, List<Ply01> plies, string where, double e)
    {
        var a = x.P;
        var d = a.BoltDiameter;
        // Ag is the shank area πd²/4; M20 gives 314 mm², used for shear when the threads are
        // excluded.
        var Ag = 3.141592653589793 * d * d / 4.0;
        var As = BoltAs(d, out _, out var asName);
        var fub = BoltGrades.Fub(a.Grade);
        var n = nPerLine * lines;
        var hsb = BoltGrades.IsHsb(a.Grade);
        var st = new List<string>
        {
            Applied01(x, V),
            "# Bolt Group",
            $"  {n} bolt(s) M{Num(d)} grade {BoltGrades.Short(a.Grade)}{(lines > 1 ? $" in {lines} lines of {nPerLine}" : " in one line")}, {where}",
        };
        double R, demand;
        string decline;
        if (hsb)
        {
            var Fyb = BoltGrades.Fyb(a.Grade);
            // Pretension T = 0.7·Fyb·As; with Fyb = 640 MPa and As = 245 mm² this is 109,760 N,
            // and with μ = 0.4, γ = 1.25 and one plane Ps = 0.4 × 109,760 / 1.25 = 35,123 N.
            var T = 0.7 * Fyb * As;
            var Ps = a.SlipFactor * T / x.Gamma * planes;
            st.Add("# Bolt Value (friction type, §6.5)");
            st.Add("  Fyb = proof stress, As = stress area, μ = slip factor, γ = slip safety factor, m = friction planes");
            st.Add($"  Fyb = {Num(Fyb)} MPa, As = {Mm2(As)}{asName}, μ = {Num(a.SlipFactor)}, γ = {Num(x.Gamma)} ({(x.CaseII ? "Case II" : "Case I")}{(a.SlipKind == SlipStructure.Dynamic ? ", dynamic loads" : "")}), m = {planes}");
            st.Add("  T = 0.7·Fyb·As = " + x.F.Force(T) + " (Eq. 6.9)");
            st.Add("  Ps = μ·T·m/γ = " + x.F.Force(Ps) + " (Eq. 6.10)");
            R = Ps; decline = "Ps";
        }
        else
        {
            var nu = BoltGrades.ShearFactor01(a.Grade);
            // x.Inc raises the allowable bolt shear stress by 1.2 in Case II, just as it does for
            // the plate stresses.
            var qb = nu * fub * x.Inc;
            var A = a.ThreadsExcluded ? Ag : As;
            var Rsh = qb * A * planes;
            st.Add("# Bolt Value (bearing type, §6.4)");
            st.Add("  qb = allowable shear stress, A = shear area, m = shear planes, Fb = α·Fu (α by the end distance e1, Table 6.2), Σt = the plies bearing one way");
            // The equation label follows the grade's shear factor: above 0.22 it prints Eq. 6.1,
            // otherwise Eq. 6.2.
            st.Add($"  qb = {Num(nu)}·Fub{x.IncT} = {Num(qb)} MPa (Eq. {(nu > 0.22 ? "6.1" : "6.2")}); A = {(a.ThreadsExcluded ? $"Ab = {Mm2(Ag)} (threads excluded)" : $"As = {Mm2(As)}{asName} (threads in the shear plane)")}");
            st.Add("  Rsh = qb·A·m = " + x.F.Force(Rsh) + " (Eq. 6.3)");
            R = Rsh; decline = "Rsh";
            foreach (var ply in plies)
            {
                var e1 = ply.E1;
                // α from the end distance e1 in multiples of d, with a small tolerance at each
                // limit: no end (e1 ≤ 0) or e1 ≥ 3d gives 1.2, ≥ 2.5d gives 1.0, ≥ 2d gives 0.8,
                // less gives 0.6; with d = 20 and e1 = 45, α = 0.8.
                var al = e1 <= 0 ? 1.2 : e1 >= 3 * d - 1e-6 ? 1.2 : e1 >= 2.5 * d - 1e-6 ? 1.0 : e1 >= 2 * d - 1e-6 ? 0.8 : 0.6;
                // Bearing on one ply counts all its layers, Count × T; R falls to the smallest Rb
                // and decline names the value that governs.
                var Rb = al * ply.Fu * x.Inc * d * ply.Count * ply.T;
                st.Add($"  {ply.Name}: Σt = {(ply.Count > 1 ? $"{ply.Count} × " : "")}{Mm(ply.T)}, Fu = {Num(ply.Fu)} MPa, {(e1 > 0 ? "e1 = " + Mm(e1) : "no end in the direction of the force")} → α = {Num(al)}; Rb = α·Fu·d·Σt{x.IncT} = {x.F.Force(Rb)} (Eq. 6.4, 6.5)");
                if (Rb < R) { R = Rb; decline = "Rb"; }
            }
            st.Add("  R = min(Rsh, Rb) = " + x.F.Force(R));
        }
        // One bolt's demand: R1 = Q/n; with an eccentricity, V1 = Q/n, H1 = Mt·ymax/Σr².
        st.Add("# Bolt Force");
        // The elastic method needs more than one bolt per line; with a single bolt Σy² would be
        // zero and H1 would divide by it.
        if (e > 50 && nPerLine > 1)
        {
            double sumR2 = 0;
            for (var j = 0; j < nPerLine; j++)
            {
                // Offsets are measured from the group's mid-height; with 3 bolts at a 75 mm pitch,
                // y = −75, 0, 75, so Σ = 11,250 mm² per line and ymax = 75 mm.
                var y = (j - (nPerLine - 1) / 2.0) * a.Pitch;
                // Σr² counts only vertical offsets, multiplied by the number of lines.
                sumR2 += lines * y * y;
            }
            var ymax = (nPerLine - 1) / 2.0 * a.Pitch;
            var v1 = V / n;
            var h1 = V * e * ymax / sumR2;
            // The vertical share V/n and the horizontal share from the torque Q·e are combined as
            // a vector resultant.
            demand = Math.Sqrt(v1 * v1 + h1 * h1);
            st.Add("  e = eccentricity, Mt = Q·e, ymax = the outer bolt from the centre of the group, Σr² = Σy²");
            st.Add($"  e = {Mm(e)} > 50 mm: Mt = {x.F.Moment(V * e)}, Σr² = {Num(sumR2)} mm², ymax = {Mm(ymax)}");
            st.Add($"  V1 = Q/n = {x.F.Force(v1)}, H1 = Mt·ymax/Σr² = {x.F.Force(h1)} (§4-19-2-1)");
            st.Add("  R1 = √(V1² + H1²) = " + x.F.Force(demand));
        }
        else
        {
            demand = V / n;
            st.Add(e > 0 ? $"  e = {Mm(e)} ≤ 50 mm: neglected (§4-19-1); R1 = Q/n = " + x.F.Force(demand)
                         : "  R1 = Q/n = " + x.F.Force(demand));
        }
        // The ratio is demand over the governing value, and decline labels which one was used in
        // the printed equation.
        var ratio = demand / R;
        st.Add($"# Ratio = R1 / {decline} = {Num(x.F.ForceValue(demand), 4)} / {Num(x.F.ForceValue(R), 4)} = {R3(ratio)}");
        return Ck01(name, hsb ? "Eq. 6.9, 6.10" : "Eq. 6.3, 6.4", "R1 = " + x.F.Force(demand),
            decline + " = " + x.F.Force(R), ratio, st);
    }

    /// <summary>
    /// Adds gross shear for every ply; for bolted plies it also adds net shear through the bolt
    /// line and block shear, all for k identical plies of thickness t.
    /// </summary>
    private static void PlyShear01(Sh01 x, List<DesignCheck> list, string what, double V, int k,
        double t, double fy, bool bolted, int nBolts, double eh)
    {
        var a = x.P;
        var L = PlateLength(a, x.B);
        var ev = PlateEdgeV(a, x.B);

        // Gross shear on the k plies, qall = 0.35·Fy (ECP 205-2001 allowable stresses, Chapter 2).
        var Ag = k * L * t;
        // q is averaged over the k plies' full length, with no holes taken out.
        var q = V / Ag;
        var qall = 0.35 * fy * x.Inc;
        var rg = q / qall;
        list.Add(Ck01("Gross Shear of the " + what, "Eq. 2.2", "q = " + Num(q) + " MPa",
            "qall = " + Num(qall) + " MPa", rg, new List<string>
            {
                Applied01(x, V),
                "  k = number of plies, L = length, t = thickness; Ag = k·L·t",
                $"  Ag = {k} × {Num(L)} × {Num(t)} = {Mm2(Ag)}",
                $"  q = Q/Ag = {Num(q)} MPa; qall = 0.35·Fy{x.IncT} = {Num(qall)} MPa (Fy = {Num(fy)} MPa)",
                $"# Ratio = q / qall = {Num(q)} / {Num(qall)} = {R3(rg)}",
            }));

        // A welded ply has no holes, so only the gross shear check applies.
        if (!bolted) return;

        // Net shear through the bolt line: qr = 0.4·Fy (Eq. 6.19).
        var h = x.Dh;
        // Net area: L = 230 mm, three 22 mm holes and t = 10 mm give 1 × (230 − 66) × 10 = 1640
        // mm² for one ply.
        var An = k * (L - nBolts * h) * t;
        var qn = V / An;
        var qar = 0.4 * fy * x.Inc;
        var rn = qn / qar;
        list.Add(Ck01("Net Shear of the " + what, "§6.6, Eq. 6.19", "q = " + Num(qn) + " MPa",
            "qr = " + Num(qar) + " MPa", rn, new List<string>
            {
                Applied01(x, V),
                "  n = bolts in the line, dh = hole diameter; Ash = k·(L − n·dh)·t",
                $"  Ash = {k} × ({Num(L)} − {nBolts} × {Num(h)}) × {Num(t)} = {Mm2(An)}",
                $"  q = Q/Ash = {Num(qn)} MPa; qr = 0.4·Fy{x.IncT} = {Num(qar)} MPa",
                $"# Ratio = q / qr = {Num(qn)} / {Num(qar)} = {R3(rn)}",
            }));

        // Block shear: the piece tears out along the bolt line (shear) and across to the
        // edge (tension, e2 − ½dh) (Eq. 6.19, 6.20).
        var Ashb = k * (L - ev - (nBolts - 0.5) * h) * t;
        // The tension path runs from the bolt line to the edge less half a hole: e2 = 40 and dh =
        // 22 give 29 mm, so 290 mm² at t = 10.
        var Atb = k * (eh - 0.5 * h) * t;
        var qar2 = 0.4 * fy * x.Inc;
        var Ftr = 0.725 * fy * x.Inc;
        // With Fy = 240 MPa in Case I: 96 × 1350 + 174 × 290 = 129,600 + 50,460 = 180,060 N.
        var R = qar2 * Ashb + Ftr * Atb;
        var rb = V / R;
        list.Add(Ck01("Block Shear of the " + what, "§6.6, Eq. 6.19, 6.20", "Q = " + x.F.Force(V),
            "R = " + x.F.Force(R), rb, new List<string>
            {
                Applied01(x, V),
                "  e1 = end distance of the top bolt, e2 = edge distance of the bolt line; the piece tears out along the bolt line (shear) and across to the edge (tension)",
                $"  Ash = k·(L − e1 − (n − ½)·dh)·t = {Mm2(Ashb)}; At = k·(e2 − ½·dh)·t = {Mm2(Atb)} (e1 = {Mm(ev)}, e2 = {Mm(eh)})",
                $"  qr = 0.4·Fy{x.IncT} = {Num(qar2)} MPa (Eq. 6.19); Ftr = 0.725·Fy{x.IncT} = {Num(Ftr)} MPa (Eq. 6.20)",
                "  R = qr·Ash + Ftr·At = " + x.F.Force(R),
                $"# Ratio = Q / R = {Num(x.F.ForceValue(V))} / {Num(x.F.ForceValue(R))} = {R3(rb)}",
            }));
    }

    /// <summary>The plate bending check (a cantilever of the plate, eccentricity e from the
    /// line of support), ECP 205-2001 stresses: bending Fb = 0.58·Fy ("Fb" of the ECP),
    /// shear Fv = 0.35·Fy ("Fv" of the ECP, Eq. 2.2).</summary>
    private static DesignCheck PlateBending01(Sh01 x, string name, double V, double e,
        double t, double fy, string where)
    {
        var a = x.P;
        var L = PlateLength(a, x.B);
        var M = V * e;
        // S = t·L²/6 of the whole plate depth; t = 10 mm and L = 230 mm give 10 × 52,900 / 6 =
        // 88,167 mm³, with no holes taken out.
        var S = t * L * L / 6;
        var fb = M / S;
        var q = V / (L * t);
        var Fb = 0.58 * fy * x.Inc;      // the ECP's "Fb"
        var Fv = 0.35 * fy * x.Inc;      // the ECP's "Fv"
        // The combined stress fe = √(fb² + 3q²) may reach 1.1·Fb, so a plate can pass each single
        // limit and still have a ratio set by fe.
        var fe = Math.Sqrt(fb * fb + 3 * q * q);
        // The check's ratio is the worst of fb/Fb, q/Fv and fe/(1.1·Fb), though its demand and
        // capacity text show only fe and 1.1·Fb.
        var r = Math.Max(Math.Max(fb / Fb, q / Fv), fe / (1.1 * Fb));
        return Ck01(name, "§2.6.5.5, Eq. 2.2, 2.39", "fe = " + Num(fe) + " MPa",
            "1.1·Fb = " + Num(1.1 * Fb) + " MPa", r, new List<string>
            {
                Applied01(x, V),
                "  e = " + where + "; S = t·L²/6 (the gross plate)",
                $"  M = Q·e = {x.F.Force(V)} × {Num(e)} mm = {x.F.Moment(M)}; S = {Num(t)} × {Num(L)}²/6 = {Num(S)} mm³",
                $"  fb = M/S = {Num(fb)} MPa; Fb = 0.58·Fy{x.IncT} = {Num(Fb)} MPa (§2.6.5.5)",
                $"  q = Q/(L·t) = {Num(q)} MPa; qall = 0.35·Fy{x.IncT} = {Num(Fv)} MPa (Eq. 2.2)",
                $"  fe = √(fb² + 3q²) = {Num(fe)} MPa; 1.1·Fb = {Num(1.1 * Fb)} MPa (Eq. 2.39)",
                $"# Ratio = max(fb/Fb, q/qall, fe/1.1Fb) = max({Num(fb / Fb, 3)}, {Num(q / Fv, 3)}, {Num(fe / (1.1 * Fb), 3)}) = {R3(r)}",
            });
    }
}
