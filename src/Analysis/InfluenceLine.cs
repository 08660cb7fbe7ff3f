/*
 * Builds a travel chain from a set of members, then runs the frame solver once with LoadScale 0
 * and keeps its stiffness matrix. That matrix is factored once and solved for a unit downward load
 * at every station, and each solve yields one ordinate: the target's element force or support
 * reaction. The ordinates feed the trapezoid areas, a search of axle positions that reads them
 * through AxleEffect and Eta, and finally the text report. Chain must run first, since Compute
 * takes its result as the path. Compute throws AnalysisException on an empty path, mismatched
 * spacings, an unstable structure or an invalid target.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// Influence lines by direct stiffness: the system is factored once and solved for a unit downward
/// load at every station of the chain, and the target's response to that load is one ordinate of
/// the influence line.
///
/// The chain is the path the unit load travels along – one or several connected members. The target
/// is an element force or moment at a point of a member, or a support reaction in one direction.
/// For axial and shear forces the line steps at the end of the element holding the target, so two
/// ordinates are kept at that station.
///
/// Vehicles (a pattern of axle loads) are moved along the chain in both directions; the extremes are
/// searched over an even scan of lead-axle positions and over the positions that put an axle just to
/// either side of every ordinate. A lane load adds its intensity times the area of the sign sought.
/// </summary>
public static class InfluenceLine
{
    /// <summary>Stations per member used when the analysis cuts the chain for this computation.</summary>
    public const int Pieces = 40;

    /// <summary>Returns the members as a traversal chain, or null if they do not form one continuous
    /// path that starts and ends at a node (branching shapes, closed loops and a disconnected set all fail).</summary>
    public static List<ChainMember> Chain(IEnumerable<Member> members)
    {
        // Duplicates are dropped by list equality, so a member passed twice still appears once in
        // the chain.
        var unique = new List<Member>();
        foreach (var m in members)
            if (!unique.Contains(m)) unique.Add(m);
        if (unique.Count == 0) return null;

        // Every node the members touch has at most two of them leaving or arriving at it; the chain
        // starts at the end node that is left or arrives at only once.
        var degree = new Dictionary<Node, int>();
        // Each member adds one to the count of both end nodes; members A–B, B–C, C–D give A 1, B
        // 2, C 2, D 1, and any count above two means a branch.
        foreach (var m in unique)
        {
            degree[m.N1] = degree.TryGetValue(m.N1, out var a) ? a + 1 : 1;
            degree[m.N2] = degree.TryGetValue(m.N2, out var b) ? b + 1 : 1;
        }
        foreach (int d in degree.Values)
            if (d > 2) return null;

        // Among nodes counted once, the start is the one with the smallest X, then Y, then Z, with
        // a 1e-9 tolerance on X and Y; a closed loop has no such node, so start stays null.
        Node start = null;
        foreach (var kvp in degree)
        {
            if (kvp.Value != 1) continue;
            var n = kvp.Key;
            if (start == null || n.X < start.X - 1e-9 || (Math.Abs(n.X - start.X) <= 1e-9 && (n.Y < start.Y - 1e-9 || (Math.Abs(n.Y - start.Y) <= 1e-9 && n.Z < start.Z))))
                start = n;
        }
        if (start == null) return null;

        var chain = new List<ChainMember>();
        var atNode = start;
        // At each node the walk takes the first unused member touching it and leaves through its
        // other end; Forward records whether that member is travelled from N1 to N2.
        while (unique.Count > 0)
        {
            Member next = null;
            foreach (var m in unique)
                if (ReferenceEquals(m.N1, atNode) || ReferenceEquals(m.N2, atNode)) { next = m; break; }
            if (next == null) return null;   // this node has no unused member leaving it: the set is not one path
            bool forward = ReferenceEquals(next.N1, atNode);
            chain.Add(new ChainMember(next, forward));
            unique.Remove(next);
            atNode = forward ? next.N2 : next.N1;
        }
        return chain;
    }

    /// <summary>The analysis elements of <paramref name="m"/>, in order along the member.</summary>
    private static List<AnalysisElement> ElementsOf(AnalysisResult r, Member m)
    {
        // Elements are matched to the member by reference and ordered by T0; the stable sort keeps
        // their listed order where T0 values are equal.
        var list = new List<AnalysisElement>();
        foreach (var e in r.Elements)
            if (ReferenceEquals(e.Source, m)) list.Add(e);
        ListUtil.StableSort(list, (a, b) => a.T0.CompareTo(b.T0));
        return list;
    }

    /// <summary>Linear interpolation of the influence ordinates at distance s from the chain start.
    /// A station before the start or past the end of the chain has no effect.</summary>
    internal static double Eta(List<InfluencePoint> P, double length, double s)
    {
        // Finds the first ordinate at or past s and interpolates from the one before it: ordinates
        // 0 at s = 0 and 2 at s = 1 give 0.5 at s = 0.25. At a station holding two ordinates, s
        // exactly there or 1e-9 before gives the first of the pair and 1e-9 after gives the
        // second.
        if (P.Count == 0 || s < -1e-12 || s > length + 1e-12) return 0;
        int i = -1;
        for (int k = 0; k < P.Count; k++) if (P[k].S >= s) { i = k; break; }
        if (i < 0) return P[P.Count - 1].Value;   // past the last station computed: the chain's last station is the limit
        // A query at or before the first station takes that station's value.
        if (i == 0) return P[0].Value;
        double t = (s - P[i - 1].S) / Math.Max(1e-12, P[i].S - P[i - 1].S);
        return P[i - 1].Value + t * (P[i].Value - P[i - 1].Value);
    }

    /// <summary>Effect of the vehicle (wheel pattern) placed with its lead axle at distance
    /// <paramref name="lead"/> along the chain, travelling in the reversed direction if
    /// <paramref name="rev"/> is set.</summary>
    private static double AxleEffect(List<InfluencePoint> P, double length, double[] axles,
        List<double> offsets, double lead, bool rev)
    {
        double total = 0;
        // Forward travel puts axle i at lead minus its offset, reversed travel at lead plus it;
        // offsets 0, 4, 8 with lead 10 place forward axles at 10, 6 and 2, and any axle off the
        // chain adds nothing through Eta.
        for (int i = 0; i < axles.Length; i++)
            total += axles[i] * Eta(P, length, rev ? lead + offsets[i] : lead - offsets[i]);
        return total;
    }

    /// <summary>Computes an influence line by repeated solution: for every station of the chain the
    /// response is obtained with the unit load at that station, and the load's effect on the target
    /// is read from it.</summary>
    /// <param name="path">Traversal chain from <see cref="Chain"/>.</param>
    /// <param name="target">What the line measures: a section (with the force to take) or a support
    /// reaction (node and direction) – see <see cref="InfluenceTarget"/>.</param>
    /// <param name="axleLoads">Wheel or axle loads, in tonf, with positive magnitudes.
    /// Empty = no moving vehicle, only the line itself.</param>
    /// <param name="spacings">Distance from one axle to the next, in order along the vehicle;
    /// exactly one fewer entry than <paramref name="axleLoads"/> (empty if there is one axle).</param>
    /// <param name="laneLoad">Uniformly distributed load, in tonf/m, applied over all parts of the
    /// chain where the line has the sign sought.</param>
    public static InfluenceResult Compute(DrawingModel model, List<ChainMember> path,
        InfluenceTarget target, double[] axleLoads, double[] spacings, double laneLoad,
        Action<string> progress = null)
    {
        if (path == null || path.Count == 0)
            throw new AnalysisException("Influence line: choose the members the load moves along.");
        // Null axle and spacing arrays count as empty; with axles given, there must be one spacing
        // fewer, so three axles need two spacings.
        axleLoads = axleLoads ?? new double[0];
        spacings = spacings ?? new double[0];
        if (axleLoads.Length != 0 && spacings.Length != axleLoads.Length - 1)
            throw new AnalysisException($"Moving load: {axleLoads.Length} axle(s) need {Math.Max(0, axleLoads.Length - 1)} spacing(s).");

        // Cut the target member at the target point, so the force is read at an element end there.
        var extra = new Dictionary<Member, List<double>>();
        // A cut is added only strictly inside the member, since its ends are already element ends.
        if (target.Member != null && target.Fraction > 1e-9 && target.Fraction < 1 - 1e-9)
            extra[target.Member] = new List<double> { target.Fraction };

        // The run uses the first load case's loads or an empty set, with LoadScale 0, and
        // KeepSystem so that the stiffness matrix, free-DOF list and constraints come back for the
        // repeated solves below.
        var ls = model.LoadCases.Count > 0 ? LoadSet.ForCase(model.LoadCases[0]) : new LoadSet { Name = "IL" };
        var opts = new AnalysisOptions { LoadScale = 0, KeepSystem = true, MinPieces = Pieces, ExtraCuts = extra };
        var res = FrameSolver.Run(model, ls, opts);

        var K = res.KSystem; var free = res.FreeDofList; int n = res.U.Length;
        var con = res.Constraints;
        // The free part of the matrix is factored once here and reused for every station; a failed
        // factorisation is reported as an unstable structure.
        var bs = new BandedSolver(K, free);
        if (bs.FailedAt >= 0) throw new AnalysisException("Influence line: the structure is unstable.");
        var freeIndex = new Dictionary<int, int>();
        // Maps a global DOF to its place among the free DOFs; it is used only to tell whether a
        // reaction direction is free.
        for (int i = 0; i < free.Length; i++) freeIndex[free[i]] = i;

        // The chain, in analysis stations: the nodes of each member's elements in travel order, the
        // distances of member k continuing where member k-1 ends.
        var S = new List<double>();            // distance of each station from the chain start
        var pos = new List<Point3D>();
        var stationNode = new List<int>();     // analysis node of each station
        double offset = 0;
        foreach (var cm in path)
        {
            // On a reversed member the elements are taken last to first and entered at their Nj
            // ends, so the nodes still run in travel order.
            var seq = ElementsOf(res, cm.M);
            if (seq.Count == 0) throw new AnalysisException($"Influence line: member {cm.M.Id} is not in the analysis.");
            if (!cm.Forward) seq.Reverse();
            var nodes = new List<int> { cm.Forward ? seq[0].Ni : seq[0].Nj };
            foreach (var e in seq) nodes.Add(cm.Forward ? e.Nj : e.Ni);
            double len = 0;
            for (int k = 0; k < nodes.Count; k++)
            {
                if (k > 0) len += res.NodePositions[nodes[k - 1]].DistanceTo(res.NodePositions[nodes[k]]);
                if (stationNode.Count > 0 && stationNode[stationNode.Count - 1] == nodes[k])
                    continue;   // the node shared with the previous member
                S.Add(offset + len); pos.Add(res.NodePositions[nodes[k]]); stationNode.Add(nodes[k]);
            }
            // Distances on the next member continue from the last station so far, so S grows along
            // the whole chain and its final value is the chain length.
            offset = S[S.Count - 1];
        }
        double total = offset;

        // Where the target is measured.
        AnalysisElement host = null, neighbour = null;   // element holding the target and the one after it
        double hostL = 0;
        if (target.Member != null)
        {
            var seq = ElementsOf(res, target.Member);
            if (seq.Count == 0) throw new AnalysisException($"Influence line: member {target.Member.Id} is not in the analysis.");
            // tp is the target point as a member parameter, compared below with each element's T1.
            double tp = target.Member.ParamAtFraction(target.Fraction);
            // At the member's start the first element is read at its own start; otherwise the host
            // is the last element ending at or before tp, read at its end (hostL = its length),
            // where the extra cut put an element end.
            if (target.Fraction <= 1e-9)
            {
                host = seq[0];
                hostL = 0;
            }
            else
            {
                for (int i = seq.Count - 1; i >= 0; i--)
                    if (seq[i].T1 <= tp + 1e-9) { host = seq[i]; break; }
                if (host == null) host = seq[0];   // target coincides with a member's start
                hostL = host.L;
                int q = seq.IndexOf(host);
                // There is a neighbour only when the target is not at the member's far end, and
                // only then can a step be recorded.
                if (q + 1 < seq.Count) neighbour = seq[q + 1];
            }
        }
        int reactDof = -1;        // global constrained DOF of the selected reaction
        if (target.Node != null)
        {
            if (!target.Node.HasSupport && !target.Node.HasSpring)
                throw new AnalysisException($"Influence line: node {target.Node.Id} has no support.");
            // The direction is clamped to 0..5 and added to six DOFs per node: node index 3 with
            // Reaction 2 gives DOF 20.
            reactDof = 6 * res.NodeIndex[target.Node] + Math.Max(0, Math.Min(5, target.Reaction));
            // A direction on which the node is free carries no reaction.
            if (freeIndex.ContainsKey(reactDof) && (res.SpringK == null || res.SpringK[reactDof] <= 0))
                throw new AnalysisException($"Influence line: node {target.Node.Id} is free in that direction, so it has no reaction there.");
        }

        bool targetForward = false;
        // Stays false for a reaction target, for a target member not on the path and for one
        // travelled reversed.
        foreach (var cm in path) if (ReferenceEquals(cm.M, target.Member) && cm.Forward) { targetForward = true; }

        var result = new InfluenceResult { Target = target, Path = path, Length = total };
        // Progress is reported about a hundred times: with 850 stations, every 8th station plus
        // the last.
        int reportEvery = Math.Max(1, stationNode.Count / 100);
        for (int s = 0; s < stationNode.Count; s++)
        {
            if (progress != null && (s % reportEvery == 0 || s == stationNode.Count - 1))
                progress($"Influence line: unit load at position {s + 1} of {stationNode.Count} …");
            // The unit force goes on the third DOF of the station's analysis node, negative so it
            // acts downward.
            int load = 6 * stationNode[s] + 2;     // 1 tonf downward (–Z)
            var P = new double[n]; P[load] = -1;
            // With constraints, the load goes through Reduce before the free entries are taken and
            // the solution through Expand afterwards, so pf covers all DOFs.
            var prhs = con != null ? con.Reduce(P) : P;
            var pf = new double[n];
            var f = new double[free.Length];
            bool any = false;
            for (int i = 0; i < free.Length; i++) { f[i] = prhs[free[i]]; if (f[i] != 0) any = true; }
            // A load that falls only on restrained DOFs leaves every free entry zero, so the solve
            // is skipped and pf stays zero; for the Z reaction at that same support, 0 minus −1
            // then gives an ordinate of 1.
            if (any)
            {
                var fs = bs.Solve(f);
                for (int i = 0; i < free.Length; i++) pf[free[i]] = fs[i];
            }
            if (con != null) con.Expand(pf);

            double v;
            if (reactDof >= 0)
            {
                // Read where the support does its work: K·u for a spring (which is not in the
                // system) and the matrix row over the free DOFs otherwise.
                if (res.SpringK != null && res.SpringK[reactDof] > 0) v = -res.SpringK[reactDof] * pf[reactDof];
                else v = K.RowDot(reactDof, pf) - prhs[reactDof];
            }
            else
            {
                // The host's end forces are recovered from the full displacement vector before the
                // force is read at hostL.
                FrameSolver.RecoverElement(host, pf);
                v = host.Force(target.Force, hostL);
                // Axial and shear forces step at the end of the host element: with the load there,
                // the value at the start of the next element is kept as well.
                bool stepped = target.Force == EndForce.N || target.Force == EndForce.Vy || target.Force == EndForce.Vz;
                if (neighbour != null && stepped && stationNode[s] == host.Nj)
                {
                    FrameSolver.RecoverElement(neighbour, pf);
                    var behind = neighbour.Force(target.Force, 0);
                    // Two ordinates share this s. With the target member travelled forward, the
                    // neighbour's start value comes first and the host's end value second;
                    // otherwise the order is reversed. The continue skips the single ordinate
                    // added below.
                    result.Points.Add(new InfluencePoint(S[s], pos[s], targetForward ? behind : v));
                    result.Points.Add(new InfluencePoint(S[s], pos[s], targetForward ? v : behind));
                    continue;
                }
            }
            result.Points.Add(new InfluencePoint(S[s], pos[s], v));
        }

        // Areas under the ordinates, piecewise by the trapezoid rule.
        for (int i = 1; i < result.Points.Count; i++)
        {
            // A stepped pair has ds = 0, so the jump itself adds no area.
            double ds = result.Points[i].S - result.Points[i - 1].S;
            double a = result.Points[i - 1].Value, bv = result.Points[i].Value;
            if (a >= 0 && bv >= 0) result.AreaPositive += (a + bv) / 2 * ds;
            else if (a <= 0 && bv <= 0) result.AreaNegative += (a + bv) / 2 * ds;
            else
            {
                // sign change inside the segment: split at the zero crossing, straight line between
                double cut = ds * a / (a - bv);
                // cut is the distance from the left ordinate to the zero crossing: a = 2, bv = −1,
                // ds = 3 give cut 2, positive area 2·2/2 = 2 and negative area −1·1/2 = −0.5.
                result.AreaPositive += (a > 0 ? a * cut : bv * (ds - cut)) / 2;
                result.AreaNegative += (a < 0 ? a * cut : bv * (ds - cut)) / 2;
            }
        }

        // Vehicle position: an even scan of lead-axle positions in both travel directions, then every
        // position that puts an axle just to either side of an ordinate.
        var offsets = new List<double> { 0 };
        // offsets hold each axle's distance behind the lead axle; spacings 4 and 4 give 0, 4, 8
        // and a pattern length span of 8.
        foreach (double sp in spacings) offsets.Add(offsets[offsets.Count - 1] + sp);
        double span = offsets[offsets.Count - 1];
        // best and worst start at zero, so the axle maximum is never negative and the minimum
        // never positive, and without axles both stay zero.
        double best = 0, worst = 0, bestAt = 0, worstAt = 0;
        bool bestRev = false, worstRev = false;
        bool hasAxles = false;
        // Axles that are all zero do not count as a vehicle and skip the search.
        foreach (double a in axleLoads) if (a != 0) hasAxles = true;
        if (hasAxles)
        {
            var nudge = new[] { -1e-9, 1e-9 };
            foreach (bool rev in new[] { false, true })
            {
                for (int k = 0; k <= 2000; k++)
                {
                    // the scan starts and ends with the pattern partly off the chain
                    double lead = -span + (total + 2 * span) * k / 2000.0;
                    double eff = AxleEffect(result.Points, total, axleLoads, offsets, lead, rev);
                    if (eff > best) { best = eff; bestAt = lead; bestRev = rev; }
                    if (eff < worst) { worst = eff; worstAt = lead; worstRev = rev; }
                }
                foreach (var p in result.Points)                      // every ordinate
                    for (int a = 0; a < axleLoads.Length; a++)
                        foreach (double nu in nudge)
                        {
                            // The lead is chosen so that axle a lands exactly on the ordinate,
                            // then moved 1e-9 either way so Eta returns both values of a step.
                            double lead = (rev ? p.S - offsets[a] : p.S + offsets[a]) + nu;
                            double eff = AxleEffect(result.Points, total, axleLoads, offsets, lead, rev);
                            if (eff > best) { best = eff; bestAt = lead; bestRev = rev; }
                            if (eff < worst) { worst = eff; worstAt = lead; worstRev = rev; }
                        }
            }
        }
        // A lane load alone also marks a vehicle for the report.
        result.HasVehicle = hasAxles || laneLoad != 0;
        // The lane load multiplies only the area of the same sign as the axle extreme it is added
        // to; the positions and directions stored below refer to the axles alone.
        result.VehicleMax = best + laneLoad * result.AreaPositive;
        result.VehicleMin = worst + laneLoad * result.AreaNegative;
        result.VehicleMaxAt = bestAt;
        result.VehicleMinAt = worstAt;
        result.VehicleMaxReversed = bestRev;
        result.VehicleMinReversed = worstRev;

        result.Report = Report(result, axleLoads, spacings, laneLoad, hasAxles, best, worst);
        return result;
    }

    private static string Len(double v) => DisplayUnits.Text(v, UnitKind.Length, "0.###");

    private static string Report(InfluenceResult res, double[] axleLoads, double[] spacings,
        double laneLoad, bool truck, double best, double worst)
    {
        var target = res.Target; var unit = target.Unit;
        // find the max and min ordinates for the listing
        var max = res.Points[0]; var min = res.Points[0];
        foreach (var p in res.Points) { if (p.Value > max.Value) max = p; if (p.Value < min.Value) min = p; }
        var members = new List<string>(); foreach (var cm in res.Path) members.Add(cm.M.Id.ToString());

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"INFLUENCE LINE – {target.Label}");
        sb.AppendLine($"Unit load (1 {DisplayUnits.Sym(UnitKind.Force)} acting downward, −Z) moving along {res.Path.Count} member(s): {string.Join(" → ", members)}, length {Len(res.Length)}");
        sb.AppendLine($"Largest ordinate {max.Value:0.####} at s = {Len(max.S)};  smallest {min.Value:0.####} at s = {Len(min.S)}  (per unit load{(target.IsMoment ? "; moment per unit force = length" : "")})");
        sb.AppendLine($"Areas: positive {res.AreaPositive:0.####}, negative {res.AreaNegative:0.####} (× a uniform load per length gives its effect)");
        sb.AppendLine("Sign conventions as in the force diagrams (member local axes; reactions in global axes, positive along +X, +Y, +Z).");

        if (res.HasVehicle)
        {
            var axles = new List<string>(); foreach (double a in axleLoads) axles.Add(DisplayUnits.Text(a, UnitKind.Force, "0.###"));
            var span = new List<string>(); foreach (double s in spacings) span.Add(Len(s));
            sb.AppendLine();
            sb.AppendLine("MOVING LOAD – " + (axles.Count > 0 ? "axles " + string.Join(", ", axles) : "no axles")
                + (spacings.Length > 0 ? ", spacings " + string.Join(", ", span) : "")
                + (laneLoad != 0 ? ", lane load " + DisplayUnits.Text(laneLoad, UnitKind.LineLoad, "0.###") + " on the parts of the same sign" : ""));
            // truck gates the lead-axle detail, so a lane-only load prints just the totals.
            sb.AppendLine($"Maximum {DisplayUnits.Text(res.VehicleMax, unit, "0.###")}" +
                (truck ? $" (lead axle at s = {Len(res.VehicleMaxAt)}, travelling {(res.VehicleMaxReversed ? "backwards" : "forwards")}; axles alone {DisplayUnits.Text(best, unit, "0.###")})" : ""));
            sb.AppendLine($"Minimum {DisplayUnits.Text(res.VehicleMin, unit, "0.###")}" +
                (truck ? $" (lead axle at s = {Len(res.VehicleMinAt)}, travelling {(res.VehicleMinReversed ? "backwards" : "forwards")}; axles alone {DisplayUnits.Text(worst, unit, "0.###")})" : ""));
            sb.AppendLine("Static effect: no dynamic allowance, multiple presence or distribution factors are applied.");
        }

        sb.AppendLine();
        sb.AppendLine("s            ordinate");
        // Every step-th ordinate is listed: up to 159 ordinates all print, while 170 give step 2
        // and 85 rows.
        int step = Math.Max(1, res.Points.Count / 80);
        for (int i = 0; i < res.Points.Count; i += step)
            sb.AppendLine($"{DisplayUnits.Out(res.Points[i].S, UnitKind.Length),10:0.###}   {res.Points[i].Value,12:0.#####}");
        return sb.ToString();
    }
}
