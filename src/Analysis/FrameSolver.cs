/*
 * Computes one static solution of a frame and shell model for one factored set of load cases, as
 * first or second order theory. Run wraps RunOnce in an outer loop for tension-only members: it
 * scales their stiffness down and solves again until the switched-off set repeats. RunOnce cuts
 * every member into straight pieces and turns member loads into piece intensities or nodal forces.
 * It then assembles member, shell, link and spring stiffness into a sparse symmetric matrix,
 * applies supports, settlements and constraints, and solves; for second order it repeats the
 * solution with geometric stiffness from the mean axial forces. BuildLocal fills each element
 * once, SetGeometric rebuilds KLocal from the elastic KeLocal, and Condense runs on every assembly
 * and every recovery so that end releases are handled the same way each time.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Analysis {
    /// <summary>Turns a <see cref="DrawingModel"/> into displacements, forces and reactions.</summary>
    /// <remarks>
    /// Every member is cut into pieces between the given mesh nodes, kinks and load or offset
    /// points; a curved member is cut into many more pieces than a straight one.  A linear
    /// (first order) analysis solves K·u = F once; a second order one fills a geometric
    /// stiffness matrix from the member axial forces and solves again until the axial forces
    /// and displacements stop changing.
    /// </remarks>
    public static class FrameSolver {
        /// <summary>Factor on E and G of a piece that lies in a rigid end zone.</summary>
        public const double RigidZoneStiffness = 1e3;
        /// <summary>Multiplier on the piece stiffness for a link between a shell node and its copy.</summary>
        public const double LinkStiffness = 1e4;
        /// <summary>
        /// Node d-offsets are Ux, Uy, Uz, Rx, Ry, Rz, so global DOF index = 6·node + d; much of the
        /// code below writes the literal 6 for the same stride.
        /// </summary>
        public const int DofPerNode = 6;
        /// <summary>Factor on a member’s EA and EI while it is switched off.</summary>
        public const double TensionOffFactor = 1e-6;
        /// <summary>
        /// Upper limit on the number of RunOnce solutions in the tension-only loop of Run.
        /// </summary>
        public const int TensionMaxPasses = 30;

        /// <summary>The area of every mesh node, for messages.</summary>
        [System.ThreadStatic] private static Dictionary<int, AreaElement>? MeshOwner;

        /// <summary>
        /// Uses the active load case at factor 1 when one is set; otherwise it builds a one-entry
        /// LoadSet naming ActiveLoadCaseId at factor 1. Either way the analysis is first order.
        /// </summary>
        public static AnalysisResult Run(DrawingModel model) {
            return Run(model, model.ActiveLoadCase != null
                ? LoadSet.ForCase(model.ActiveLoadCase)
                : new LoadSet { Name = "Loads", Factors = new Dictionary<int, double> { [model.ActiveLoadCaseId] = 1 } });
        }

        /// <summary>Analyses the structure for one set of load cases.</summary>
        public static AnalysisResult Run(DrawingModel model, LoadSet loads) => Run(model, loads, AnalysisOptions.FirstOrder);

        /// <summary>
        /// Analyses the structure for one set of load cases, as first or second order theory.
        /// Tension-only members that would shorten are switched off and the structure is solved
        /// again until the set of switched-off members stops changing.
        /// </summary>
        public static AnalysisResult Run(DrawingModel model, LoadSet loads, AnalysisOptions opt) {
            // Stays null when the model has no tension-only member, which sends the call straight
            // to a single RunOnce below.
            List<Member>? off = null;
            foreach (Member m in model.Members())
                if (m.TensionOnly) (off ??= new()).Add(m);
            // One solution is enough when no member is tension-only, when the assembled system is
            // to be kept (it then holds every member at its normal stiffness), or when LoadScale
            // is zero, which scales every case load, temperature and settlement to zero.
            if (off == null || opt.KeepSystem || opt.LoadScale == 0) return RunOnce(model, loads, opt);

            // idx[n] equals the analysis node number of model node n, because RunOnce numbers the
            // model nodes first and in this same order; Shortened relies on that to read
            // translations at 6·idx.
            var idx = new Dictionary<Node, int>();
            for (int i = 0; i < model.Nodes.Count; i++) idx[model.Nodes[i]] = i;
            if (opt.PresetU != null) {
                // The saved displacements give the compression and tension state of every
                // tension-only member immediately; no second round is needed.
                var sh = Shortened(off, idx, opt.PresetU);
                // RunOnce receives PresetU in the options and takes it as the displacements
                // instead of solving; the switched-off members only change the element stiffness
                // used for the recovered forces.
                AnalysisResult r1 = RunOnce(model, loads, WithOff(opt, sh));
                // FindAll on off keeps the members in model order, not in set order.
                r1.TensionOff.AddRange(off.FindAll(sh.Contains));
                return r1;
            }
            // The first pass starts with an empty set, so every tension-only member is active in
            // the first solution.
            var caught = new HashSet<Member>();
            AnalysisResult last = null!;
            bool settled = false;
            int pass = 1;
            for (; pass <= TensionMaxPasses; pass++) {
                last = RunOnce(model, loads, WithOff(opt, caught));
                HashSet<Member> next = Shortened(off, idx, last.U);
                // The state settles when a solution shortens exactly the members that were off for
                // it. Example: pass 1 with {} shortens {A, B}; pass 2 with {A, B} off shortens
                // {B}; pass 3 with {B} off shortens {B}, so the loop stops after 3 solutions.
                if (next.SetEquals(caught)) { settled = true; break; }
                // From the 16th pass on, caught never loses a member, so the set can only grow
                // between passes.
                if (pass > 15) next.UnionWith(caught);   // a member that keeps switching stays off
                caught = next;
            }
            // After a full run without a break, pass is TensionMaxPasses + 1, so Min reports 30;
            // after a break it is the number of solutions made.
            last.TensionPasses = Math.Min(pass, TensionMaxPasses);
            last.TensionOff.AddRange(off.FindAll(caught.Contains));
            if (!settled)
                last.Warnings.Add($"{loads.Name}: the tension-only members did not settle in {TensionMaxPasses} solutions; the last state is used " +
                    $"({last.TensionOff.Count} of {off.Count} switched off).");
            // The method note is added in this looping path only; the PresetU path above and the
            // single-solution path add none.
            last.MethodNotes.Add(TensionNote(last.TensionOff, off.Count, last.TensionPasses));
            return last;
        }

        /// <summary>The method line: which members are switched off and how many solutions were needed.</summary>
        internal static string TensionNote(List<Member> off, int count, int passes) {
            // At most 20 member ids are listed; with 25 switched off the text shows 20 ids
            // followed by "…". The solution count is made singular for exactly one pass.
            var ids = new List<string>();
            foreach (Member m in off) {
                if (ids.Count == 20) { ids.Add("…"); break; }
                ids.Add(m.Id.ToString());
            }
            return off.Count == 0
                ? $"Tension-only members: all {count} in tension, none switched off ({passes} solution{(passes == 1 ? "" : "s")})."
                : $"Tension-only members: {off.Count} of {count} switched off (they would shorten): {string.Join(", ", ids)} – {passes} solution{(passes == 1 ? "" : "s")}.";
        }

        /// <summary>The tension-only members that the new displacements still shorten.</summary>
        private static HashSet<Member> Shortened(List<Member> members, Dictionary<Node, int> idx, double[] u) {
            // A member counts as shortened when the change in distance between its end nodes,
            // measured along the undeformed chord, is negative. Example: N1 at (0,0,0), N2 at
            // (4,0,0), Ux of N2 = −0.002 and N1 still: dl = (−0.002·4)/4 = −0.002, below −4e-12,
            // so the member is shortened. Only translations are read; rotations play no part.
            var res = new HashSet<Member>();
            foreach (Member m in members) {
                // An end that is not a model node is not in idx, and that member is then never
                // reported.
                if (!idx.TryGetValue(m.N1, out int a) || !idx.TryGetValue(m.N2, out int b)) continue;
                // A member whose end translations would fall outside u is skipped rather than read
                // out of range.
                if (6 * b + 2 >= u.Length || 6 * a + 2 >= u.Length) continue;
                Point3D d = m.N2.Position - m.N1.Position;
                double l = Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
                if (l <= 0) continue;
                double dl = ((u[6 * b] - u[6 * a]) * d.X + (u[6 * b + 1] - u[6 * a + 1]) * d.Y + (u[6 * b + 2] - u[6 * a + 2]) * d.Z) / l;
                // The limit scales with the length, so a change at rounding level of a long member
                // still counts as tension.
                if (dl < -1e-12 * l) res.Add(m);
            }
            return res;
        }

        /// <summary>The options with the given members still at <see cref="TensionOffFactor"/>.</summary>
        private static AnalysisOptions WithOff(AnalysisOptions opt, HashSet<Member> off) {
            // With nothing to switch off the caller's own options object comes back unchanged.
            if (off.Count == 0) return opt;
            // A new factor dictionary is filled, so the MemberFactors dictionary of opt itself is
            // not modified.
            AnalysisOptions o = opt.Clone();
            var mf = opt.MemberFactors != null ? new Dictionary<Member, MemberStiffnessFactors>(opt.MemberFactors) : new Dictionary<Member, MemberStiffnessFactors>();
            // A switched-off member replaces any user factor and keeps TensionOffFactor of its EA
            // and EI. It stays an element, so its end nodes stay connected to the rest of the
            // structure.
            foreach (Member m in off) mf[m] = new MemberStiffnessFactors(TensionOffFactor, TensionOffFactor);
            o.MemberFactors = mf;
            return o;
        }

        /// <summary>
        /// Steps run in a fixed order: nodes and shell mesh, member pieces and loads, nodal loads,
        /// element matrices (BuildLocal), supports and constraints, assembly, notional loads,
        /// stiffness-less DOF, solve, second-order loop, reactions and recovery. BuildLocal must
        /// run before the first assembly, and the reactions use the last assembled K and Ff.
        /// </summary>
        private static AnalysisResult RunOnce(DrawingModel model, LoadSet loads, AnalysisOptions opt) {
            var res = new AnalysisResult();
            res.Loads = loads;
            res.Options = opt;

            // Self weight factor of the combined load cases.
            double load = opt.LoadScale, selfWeight = 0;
            // Sums factor × SelfWeight of each case, and a case that does not exist adds 0.
            // Example: factors {1: 1.35, 2: 1.5}, where case 1 has SelfWeight 1 and case 2 has 0,
            // give 1.35.
            foreach (var kv in loads.Factors) selfWeight += kv.Value * (model.GetLoadCase(kv.Key)?.SelfWeight ?? 0);
            // zSelf is later multiplied by unit weight and area to give each piece a global −Z
            // load per length.
            double zSelf = load * selfWeight;

            // appliedSum collects the global resultant of the applied forces (moments are not
            // added) and becomes AppliedTotal.
            var appliedSum = Point3D.Zero;
            List<Member> members = model.Members();
            // Only a model with neither members nor areas stops here; a model with areas alone
            // goes on.
            if (members.Count == 0 && model.Areas().Count == 0) throw new AnalysisException("There are no members or areas to analyse.");
            double tol = model.GeometryTolerance;
            List<NodeOnMember> unconnected = model.UnconnectedNodesOnMembers();
            if (unconnected.Count > 0) {
                var tags = new List<string>();
                // At most five node–member pairs are named, with "…" after them when there are
                // more.
                for (int i = 0; i < unconnected.Count && i < 5; i++) tags.Add($"node {unconnected[i].Node.Id} on member {unconnected[i].Member.Id}");
                res.Warnings.Add($"{unconnected.Count} node(s) lie on a truss bar, which is not connected there (a truss bar only connects at its ends: " +
                    string.Join(", ", tags) + (unconnected.Count > 5 ? ", …" : "") + "). Make the member a beam or divide it.");
            }

            // Model nodes keep their numbers; the area mesh and every insertion point inside a
            // member get analysis nodes after them.
            foreach (Node n in model.Nodes) {
                // Model node i gets analysis node i, so the model nodes take the numbers 0 …
                // Nodes.Count−1.
                res.NodeIndex[n] = res.NodePositions.Count;
                res.NodePositions.Add(n.Position);
            }
            var posOwner = new Dictionary<int, Member>();   // analysis node -> member (for error messages)
            ShellMesh mesh = ShellMesher.Build(model, res.NodeIndex, res.NodePositions);
            res.Warnings.AddRange(mesh.Warnings);
            // The resultant of the shell loads comes back in shellForce and joins the applied
            // total.
            res.Shells.AddRange(ShellElement.BuildAll(model, mesh, loads, load, out Point3D shellForce));
            appliedSum += shellForce;
            // Set here for this thread so that NodeLabel can name mesh nodes in the messages of
            // this run.
            MeshOwner = mesh.Owner;
            // Mesh nodes of the areas that are not model nodes; a straight beam running through
            // them is tied to the shell there.
            var freeNodes = new List<int>();
            var inShells = new HashSet<int>();
            // Mesh numbers at or above the model node count are mesh-only nodes; inShells keeps
            // each of them once, in first-seen order.
            int usedNodes = model.Nodes.Count;
            foreach (MeshQuad q in mesh.Quads)
                foreach (int nn in q.Nodes)
                    if (nn >= usedNodes && inShells.Add(nn)) freeNodes.Add(nn);
            if (res.Shells.Count > 0 && opt.PDelta)
                res.MethodNotes.Add("Second-order analysis: the geometric stiffness of the frame members is included; that of the shell areas is not.");

            // Frame members.  Each beam-wise DOF that the areas replace (Analysis → Beam–shell)
            // is shared with the shell node; the others go to a copy of the node that is linked
            // to it.
            bool[] bs = model.BeamShellDofs;
            // A group is shared only when all three of its flags are set; if any is missing, a
            // copy node carries that group and links join it back to the shell node.
            bool bsTrans = bs[0] && bs[1] && bs[2], bsRot = bs[3] && bs[4] && bs[5];
            // One copy per shell node, reused by every piece and member that reaches the same
            // shell node.
            var tiedNode = new Dictionary<int, int>();   // shell node -> member piece node
            var forces = new List<NodeForce>();
            // These flags collect a single warning each after all members, instead of one per
            // member.
            bool trussLoadsMoved = false;
            bool tempOnPlainSection = false;
            foreach (Member m in members) {
                Section? sec = model.GetSection(m.SectionId);
                if (sec == null) throw new AnalysisException($"Member {m.Id} uses section {m.SectionId}, which does not exist (Analysis → Sections).");
                Material? mat = model.GetMaterial(sec.MaterialId);
                if (mat == null) throw new AnalysisException($"Section {sec.Id} ({sec.Name}) uses material {sec.MaterialId}, which does not exist (Analysis → Materials).");
                if (mat.E <= 0) throw new AnalysisException($"Material {mat.Id} ({mat.Name}) needs E > 0.");
                if (sec.IsTapered) model.SectionAt(m, 0);
                string? taperErr = Sections.TaperedSection.Of(sec).TaperError;
                if (taperErr != null) throw new AnalysisException($"Tapered section {sec.Id} ({sec.Name}): {taperErr} (Analysis → Sections)");
                string? sErr = sec.Shape != SectionShape.General && !sec.IsTapered ? sec.Properties.Error : null;
                if (sErr != null) throw new AnalysisException($"Section {sec.Id} ({sec.Name}): {sErr} (Analysis → Sections)");
                if (sec.A <= 0) throw new AnalysisException($"Section {sec.Id} ({sec.Name}) needs A > 0.");
                // A truss bar has no bending in it, so it is usable without Ix, Iy and J.
                bool truss = m.Kind == LineElementKind.Truss && m is LineElement;
                if (!truss && (sec.Imajor <= 0 || sec.Iminor <= 0)) throw new AnalysisException($"Section {sec.Id} ({sec.Name}) needs Ix > 0 and Iy > 0 for beam members.");
                if (!truss && sec.J <= 0) throw new AnalysisException($"Section {sec.Id} ({sec.Name}) needs a torsion constant J > 0 for beam members.");
                if (m.Kind == LineElementKind.Truss && m is CurveMember)
                    res.Warnings.Add($"Member {m.Id} is curved, so it is analysed as a curved beam with pinned ends rather than a truss bar.");

                int segments = 1;
                // An arc gets one piece per 2° of sweep, clamped to 24 … 180. Example: 90° gives
                // 45 pieces, 30° gives 15 and is raised to 24.
                if (m is ArcElement arc) segments = (int)Math.Clamp(Math.Ceiling(arc.SweepDeg / 2), 24, 180);
                else if (m is SplineElement spline) segments = Math.Clamp(24 * (spline.FitPointCount + 1), 32, 192);
                if (sec.IsTapered) segments = Math.Max(segments, 16);
                double fEA = opt.FactorEA, fEI = opt.FactorEI;
                // A member's own factors replace the global FactorEA and FactorEI; they are not
                // multiplied with them.
                if (opt.MemberFactors != null && opt.MemberFactors.TryGetValue(m, out MemberStiffnessFactors mf)) { fEA = mf.EA; fEI = mf.EI; }
                // A truss bar keeps its piece count (1 for a straight bar). A beam gets at least
                // MinPieces and its own MeshElements, or the model's MemberMeshElements when that
                // is 0.
                if (!truss)
                    segments = Math.Max(segments, Math.Max(opt.MinPieces, m.MeshElements > 0 ? m.MeshElements : model.MemberMeshElements));

                // Point and distributed loads of this member, factored by the load case factors
                // and the load scale.
                var pts = new List<FactoredPointLoad>();
                var patches = new List<FactoredPatch>();
                foreach (var kv in loads.Factors) {
                    double f = kv.Value;
                    // Cases with factor 0, and cases that have no loads on this member, are
                    // skipped.
                    if (f == 0 || !m.Loads.TryGetValue(kv.Key, out MemberLoad? ml)) continue;
                    // The point load position is clamped to 0 … 1, and the factor already includes
                    // the load scale.
                    foreach (MemberPointLoad p in ml.Points) pts.Add(new FactoredPointLoad(Math.Clamp(p.Position, 0, 1), p, f * load));
                    foreach (DistributedPatch p in ml.AllPatches()) patches.Add(new FactoredPatch(p, f * load));
                }
                // On a truss bar only a uniform full-length load stays on the element; partial
                // and trapezoidal loads are carried to its end nodes below.
                var matchTrussPatches = new List<FactoredPatch>();
                // Partial and trapezoidal loads on a truss bar move to matchTrussPatches, which
                // handles them after the pieces are built.
                if (truss) {
                    var kept = new List<FactoredPatch>();
                    foreach (FactoredPatch fp in patches) {
                        if (IsUniformFull(fp.Patch)) kept.Add(fp);
                        else matchTrussPatches.Add(fp);
                    }
                    patches = kept;
                }

                // Piece boundaries: mesh nodes, kinks and every load or offset position.
                var cuts = new List<double>();
                // Evenly spaced cuts i/segments; they include exactly 0 and 1.
                for (int i = 0; i <= segments; i++) cuts.Add((double)i / segments);
                // Nodes lying on the member become cuts only for a member that connects along its
                // length; for any other member they are left out.
                var inside = DrawingModel.ConnectsInside(m) ? model.NodesOn(m, tol) : new List<NodeOnMember>();
                foreach (NodeOnMember n in inside) cuts.Add(n.Fraction);
                var tied = new List<AnalysisNodeAt>();
                // Ties to the shell are looked for only on straight beams, and only when the mesh
                // has nodes of its own.
                if (freeNodes.Count > 0 && m is LineElement && !truss) {
                    Point3D p1 = m.N1.Position, v = m.N2.Position - p1;
                    double l2 = v.LengthSquared;
                    Box3D box = m.Bounds.Inflate(tol);
                    foreach (int si in freeNodes) {
                        Point3D sp = res.NodePositions[si];
                        // A quick bounding-box test rejects mesh nodes before the projection.
                        if (sp.X < box.Min.X || sp.X > box.Max.X || sp.Y < box.Min.Y || sp.Y > box.Max.Y || sp.Z < box.Min.Z || sp.Z > box.Max.Z) continue;
                        // f is the projection of the mesh node onto the member line. Example: p1 =
                        // (0,0,0), v = (10,0,0), sp = (2.5,0,0.0005) give f = 0.25, and the node
                        // is tied when 0.0005 ≤ tol.
                        double f = Point3D.Dot(sp - p1, v) / l2;
                        if (f <= 1e-9 || f >= 1 - 1e-9) continue;   // the ends are coupled by piece ends (plane contact)
                        if ((p1 + v * f).DistanceTo(sp) > tol) continue; // not on this straight member
                        tied.Add(new AnalysisNodeAt(f, si));
                    }
                    // A beam tied to the area at enough points is cut only at its ends, its
                    // nodes and the tie points.
                    if (tied.Count > 0 && !sec.IsTapered && tied.Count + 1 >= opt.MinPieces) {
                        cuts.Clear();
                        cuts.Add(0);
                        cuts.Add(1);
                        foreach (NodeOnMember n in inside) cuts.Add(n.Fraction);
                    }
                    // Tie fractions are cuts in both cases, so every tie point is a piece end.
                    foreach (AnalysisNodeAt nd in tied) cuts.Add(nd.Frac);
                }
                double frA = 0, frB = 1;
                if (!truss && m.HasRigidZones) {
                    double L = m.Length;
                    // Each zone is offset × RigidZoneFactor, capped at 0.45·L. Example: L = 5,
                    // EndOffsetI = 0.3 and factor 0.5 give 0.15, so frA = 0.03.
                    double starts = Math.Min(m.EndOffsetI * m.RigidZoneFactor, 0.45 * L), ends = Math.Min(m.EndOffsetJ * m.RigidZoneFactor, 0.45 * L);
                    if (m.EndOffsetI * m.RigidZoneFactor > 0.45 * L || m.EndOffsetJ * m.RigidZoneFactor > 0.45 * L)
                        res.Warnings.Add($"Member {m.Id}: the rigid end zones are longer than 45 % of the member each; they were shortened to that.");
                    frA = starts / L;
                    frB = 1 - ends / L;
                    // Zone borders are cuts, so every piece lies fully inside or fully outside a
                    // rigid zone.
                    if (frA > 1e-9) cuts.Add(frA);
                    if (frB < 1 - 1e-9) cuts.Add(frB);
                }
                if (opt.ExtraCuts != null && opt.ExtraCuts.TryGetValue(m, out var extra))
                    foreach (double c in extra) if (c > 1e-9 && c < 1 - 1e-9) cuts.Add(c);
                // Truss bars get no load cuts: their point loads and partial patches go to the end
                // nodes, and only uniform full-length patches stay on them.
                if (!truss) {
                    foreach (FactoredPointLoad p in pts) if (p.Pos > 1e-9 && p.Pos < 1 - 1e-9) cuts.Add(p.Pos);
                    foreach (FactoredPatch p in patches) {
                        if (p.Patch.Start > 1e-9 && p.Patch.Start < 1 - 1e-9) cuts.Add(p.Patch.Start);
                        if (p.Patch.End > 1e-9 && p.Patch.End < 1 - 1e-9) cuts.Add(p.Patch.End);
                    }
                }
                // Cuts closer than 1e-9 merge into one mark, and marks start at exactly 0.
                cuts.Sort();
                var marks = new List<double> { 0 };
                for (int i = 1; i < cuts.Count; i++) {
                    double c = cuts[i];
                    if (c - marks[^1] > 1e-9) { marks.Add(c); continue; }
                    // A cut at 1 within 1e-9 of the last mark moves that mark to 1, so the member
                    // still ends on exactly 1. Example: marks ending 0.9999999995 followed by cut
                    // 1 become a mark at 1.
                    if (c >= 1) marks[^1] = 1;           // one ULP short of an end: join at the end
                }
                // The last mark is forced to exactly 1; the last piece test below relies on it.
                marks[^1] = 1;
                // From here on, segments is the number of pieces between the merged marks.
                segments = marks.Count - 1;

                // Temperature of the member.
                double dT = 0, dTg = 0, dTgz = 0;
                // Temperature values use the same factor × load scale as the loads and are summed
                // over the cases.
                foreach (var kv in loads.Factors) {
                    double f = kv.Value;
                    if (f != 0 && m.Loads.TryGetValue(kv.Key, out MemberLoad? ml)) {
                        dT += f * load * ml.DeltaT;
                        dTg += f * load * ml.DeltaTGradient;
                        dTgz += f * load * ml.DeltaTGradientZ;
                    }
                }

                // Pieces in order from N1 to N2.
                int ni = res.NodeIndex[m.N1], rot = ni;
                double prevFrac = 0;
                // memNodeAt records the fraction and nodes of every piece end from N1 onwards; it
                // is later used to place the point loads of a beam.
                var memNodeAt = new List<AnalysisNodeAt> { new AnalysisNodeAt(0, ni) };
                for (int i = 0; i < segments; i++) {
                    bool last = i == segments - 1;
                    double ph1 = marks[i + 1];
                    // The last piece ends exactly at N2. Inner piece ends use the member point at
                    // the parameter for fraction ph1.
                    double pa1 = last ? 1 : m.ParamAtFraction(ph1);
                    // plen is the length of the piece along the member, which on a curved member
                    // is longer than the chord len0.
                    double plen = (ph1 - marks[i]) * m.Length;
                    Point3D pA = res.NodePositions[ni];
                    Point3D pB = last ? m.N2.Position : m.PointAt(pa1);
                    // The end of a piece is chosen in this order: N2 on the last piece, then a
                    // model node on the member, then a tied mesh node, then a new internal node
                    // owned by this member.
                    Node? joint = last ? null : NodeAtFraction(inside, marks[i + 1], 1e-9);
                    int origBias = last || joint != null ? -1 : TiedAtFraction(tied, marks[i + 1], 1e-9);
                    int nj;
                    if (last) nj = res.NodeIndex[m.N2];
                    else if (joint != null) { nj = res.NodeIndex[joint]; pB = joint.Position; }
                    else if (origBias >= 0) { nj = origBias; pB = res.NodePositions[origBias]; }
                    else { nj = res.NodePositions.Count; res.NodePositions.Add(pB); posOwner[nj] = m; }
                    // Where the beam shares only some DOF with the shell, a copy of the shell
                    // node carries the others.
                    int to = nj;
                    int sh = -1;
                    // With both groups shared there is no copy: the piece uses the shell node for
                    // all six DOF.
                    if (origBias >= 0 && !(bsTrans && bsRot)) {
                        if (!tiedNode.TryGetValue(origBias, out sh)) {
                            sh = res.NodePositions.Count;
                            res.NodePositions.Add(pB);
                            posOwner[sh] = m;
                            tiedNode[origBias] = sh;
                        }
                        // nj takes the translations and to the rotations. Example: translations
                        // shared and rotations not give nj = shell node and to = copy.
                        if (!bsTrans) nj = sh;
                        if (!bsRot) to = sh;
                    }
                    memNodeAt.Add(new AnalysisNodeAt(marks[i + 1], nj) { Rot = to });

                    double len0 = pA.DistanceTo(pB);
                    if (len0 < 1e-12) throw new AnalysisException($"Member {m.Id} has (nearly) zero length.");
                    // The member's axes at the middle parameter of the piece orient the piece.
                    Frame3 mem = m.LocalAxesAt((prevFrac + pa1) / 2);
                    Frame3 axes = PieceAxes(pB - pA, mem);
                    // Loads are given per length of the member, so on a curved piece they are
                    // scaled to the chord. Example: plen 1.00 and len0 0.99 give ratio ≈ 1.0101,
                    // so intensity·ratio·len0 equals intensity·plen.
                    double ratio = m is LineElement ? 1 : plen / len0;

                    // A tapered member takes the section at the piece's middle fraction; any other
                    // member uses one section throughout.
                    Section secHere = sec.IsTapered ? model.SectionAt(m, (marks[i] + marks[i + 1]) / 2) : sec;
                    // Self weight per unit length of the piece section.
                    Point3D swLocal = new Point3D(0, 0, -zSelf * mat.UnitWeight * secHere.A);
                    if ((dTg != 0 && secHere.Depth <= 0 || dTgz != 0 && secHere.Width <= 0) && !truss)
                        tempOnPlainSection = true;

                    // Load intensities at the two piece ends, in the piece axes.
                    Point3D startForce = PieceLoadAt(m, patches, marks[i], marks[i + 1], marks[i], swLocal, ratio, axes, mem);
                    Point3D endForce = PieceLoadAt(m, patches, marks[i], marks[i + 1], marks[i + 1], swLocal, ratio, axes, mem);
                    // The trapezoid resultant (q1 + q2)/2 · len0 is turned to global axes and
                    // added to the applied total.
                    appliedSum += axes.ToGlobal((startForce + endForce) * (len0 / 2));

                    bool curved = m.Kind == LineElementKind.Truss && m is CurveMember;
                    var el = new AnalysisElement {
                        Source = m, T0 = prevFrac, T1 = pa1,
                        Ni = ni, Nj = nj, Ri = rot, Rj = to,
                        A = pA, B = pB, L = len0, Axes = axes,
                        E = mat.E, G = mat.G,
                        // The factors scale the whole member: every piece keeps the member
                        // EA/EI.
                        Area = secHere.A * fEA, Iz = secHere.Imajor * fEI, Iy = secHere.Iminor * fEI,
                        J = secHere.J * fEI,
                        Qi = startForce, Qj = endForce, IsTruss = truss,
                        // A uniform temperature change gives an axial strain; a difference over
                        // the depth or width gives a curvature.
                        ThermalStrain = mat.Alpha * dT,
                        ThermalCurvatureY = truss || secHere.Depth <= 0 ? 0 : -mat.Alpha * dTg / secHere.Depth,
                        ThermalCurvatureZ = truss || secHere.Width <= 0 ? 0 : -mat.Alpha * dTgz / secHere.Width };
                    double pieceMid = (marks[i] + marks[i + 1]) / 2;
                    // Deciding by the piece middle is enough because the zone borders are cuts.
                    bool rigid = !truss && (pieceMid < frA || pieceMid > frB);
                    if (rigid) {
                        // A piece in a rigid end zone is made stiff and carries no temperature effects.
                        el.E *= RigidZoneStiffness;
                        el.G *= RigidZoneStiffness;
                        el.ThermalStrain = 0;
                        el.ThermalCurvatureY = 0;
                        el.ThermalCurvatureZ = 0;
                        el.IsRigidZone = true;
                    }
                    // Releases and springs apply only to the first piece at N1 and to the last
                    // piece at N2. A released DOF is a pure hinge (spring 0), an unreleased DOF
                    // with a positive spring becomes released with that spring, and a negative
                    // spring counts as 0.
                    if (!truss) {
                        if (i == 0)
                            for (int d = 0; d < 6; d++) {
                                // Local DOF 4 and 5 are the rotations about the local y and z
                                // axes; torsion (DOF 3) stays connected.
                                bool releasedI = m.ReleaseI[d] || (curved && d >= 4);   // a curved truss member is pinned at its ends
                                el.SpringI[d] = releasedI ? 0 : Math.Max(0, m.SpringI[d]);
                                el.ReleaseI[d] = releasedI || el.SpringI[d] > 0;
                            }
                        if (last)
                            for (int d = 0; d < 6; d++) {
                                bool releasedJ = m.ReleaseJ[d] || (curved && d >= 4);
                                el.SpringJ[d] = releasedJ ? 0 : Math.Max(0, m.SpringJ[d]);
                                el.ReleaseJ[d] = releasedJ || el.SpringJ[d] > 0;
                            }
                    }
                    res.Elements.Add(el);
                    // Links exist only where a copy node was made, which is at a tie point with a
                    // group that is not fully shared.
                    if (origBias >= 0 && !(bsTrans && bsRot)) {
                        // Links between the shell node and its copy, LinkStiffness times as stiff
                        // as the piece in translation and rotation.
                        double eIMax = el.E * Math.Max(el.Iz, el.Iy);
                        // kT = 1e4 × max(EA/L, 12EI/L³). Example: E = 2.1e8, A = 0.01 and L = 2
                        // give EA/L = 1.05e6; with I = 1e-4, 12EI/L³ = 31 500, so kT = 1.05e10.
                        double kT = LinkStiffness * Math.Max(el.E * el.Area / len0, 12 * eIMax / (len0 * len0 * len0));
                        // kR = 1e4 × max(4EI/L, GJ/L), matching the larger rotational stiffness of
                        // the piece.
                        double kR = LinkStiffness * Math.Max(4 * eIMax / len0, el.G * el.J / len0);
                        var axs = new[] { axes.Ex, axes.Ey, axes.Ez };
                        for (int d = 0; d < 3; d++) {
                            // bs[d] is read against the piece's local axis d. A direction whose
                            // flag is set but whose group is not fully shared is joined by a stiff
                            // spring; a direction whose flag is clear stays free between the shell
                            // node and its copy.
                            if (!bsTrans && bs[d]) res.Links.Add(new DofLink(origBias, sh, false, axs[d], kT));
                            if (!bsRot && bs[3 + d]) res.Links.Add(new DofLink(origBias, sh, true, axs[d], kR));
                        }
                    }
                    // The end of this piece becomes the start of the next, for both its
                    // translation and its rotation nodes.
                    ni = nj;
                    rot = to;
                    prevFrac = pa1;
                }

                // Partial and trapezoidal loads on a truss bar: each half of the load acts at its
                // third point and is split between the end nodes.
                foreach (FactoredPatch fp in matchTrussPatches) {
                    DistributedPatch p = fp.Patch;
                    double f = fp.Factor;
                    double L = m.Length;
                    double length = (p.End - p.Start) * L;
                    // A patch of zero or negative length adds nothing.
                    if (length <= 0) continue;
                    // Local load axes of a truss patch are taken at the middle of the member.
                    Frame3 f2 = m.LocalAxesAt(0.5);
                    Point3D w1 = p.Axes == LoadAxes.Global ? p.W1 : f2.ToGlobal(p.W1);
                    Point3D w2 = p.Axes == LoadAxes.Global ? p.W2 : f2.ToGlobal(p.W2);
                    // The trapezoid splits into two triangles: w1 over the length acts at one
                    // third and w2 at two thirds. Example: Start 0.2, End 0.8, L 10 give length 6
                    // and positions 0.4 and 0.6; w1 = 2 gives 6 split 3.6/2.4, and w2 = 4 gives 12
                    // split 4.8/7.2 between N1 and N2.
                    double pos1 = p.Start + length / 3 / L;
                    double pos2 = p.Start + 2 * length / 3 / L;
                    // f already holds the case factor × load scale.
                    AddToEnds(forces, res, m, w1 * (f * length / 2), Math.Clamp(pos1, 0, 1));
                    AddToEnds(forces, res, m, w2 * (f * length / 2), Math.Clamp(pos2, 0, 1));
                    appliedSum += (w1 + w2) * (f * length / 2);
                    trussLoadsMoved = true;
                }

                // A point load acts at the nearest analysis node of the member; on a truss bar it
                // goes to the end nodes.
                foreach (FactoredPointLoad pl in pts) {
                    double pos = pl.Pos;
                    double f = pl.Factor;
                    MemberPointLoad p = pl.Load;
                    Point3D force = p.Force, moment = p.Moment;
                    // A local load uses the member axes at the parameter of its own position
                    // before the factor is applied.
                    if (p.Axes == LoadAxes.Local) {
                        Frame3 f2 = m.LocalAxesAt(m.ParamAtFraction(pos));
                        force = f2.ToGlobal(force);
                        moment = f2.ToGlobal(moment);
                    }
                    force *= f; moment *= f;
                    // Only the force joins the applied total; moments are not summed there.
                    appliedSum += force;
                    if (truss) {
                        // A truss bar is pinned at both ends and carries no moment: the force is
                        // taken at the ends.
                        AddToEnds(forces, res, m, force, pos);
                        // The moment becomes a force couple perpendicular to the bar at its ends.
                        Point3D axis = m.N2.Position - m.N1.Position;
                        double len = axis.Length;
                        // The couple is M × a / |a|², with −c at N1 and +c at N2, whose moment is
                        // a × c. Example: a = (2,0,0) and M = (0,0,10) give c = (0,5,0), and a × c
                        // = (0,0,10). Any part of M along the bar is lost.
                        Point3D couple = Point3D.Cross(moment, axis) * (1 / (len * len));
                        forces.Add(new NodeForce(res.NodeIndex[m.N1], -couple, Point3D.Zero));
                        forces.Add(new NodeForce(res.NodeIndex[m.N2], couple, Point3D.Zero));
                        // The warning is raised only for a moment or an inner position; a load
                        // right at an end is already a nodal load.
                        if (moment != Point3D.Zero || (pos > 1e-9 && pos < 1 - 1e-9)) trussLoadsMoved = true;
                    } else {
                        // Load positions inside a beam are cuts, so the nearest piece end lies at
                        // the load itself, up to the 1e-9 merge. The moment goes to that node's
                        // rotation node.
                        AnalysisNodeAt nearest = NearestAnalysisNode(memNodeAt, pos);
                        forces.Add(new NodeForce(nearest.Index, force, moment) { RotIndex = nearest.Rot });
                    }
                }
            }

            // Total nodes = mesh nodes + inserted analysis nodes.
            int nodeCount = res.NodePositions.Count;
            // DOF covers model nodes, mesh nodes, internal nodes and shell copies alike.
            int DOF = 6 * nodeCount;

            // Nodal loads of each load case.
            var F = new double[DOF];
            foreach (Node node in model.Nodes) {
                int i = res.NodeIndex[node];
                foreach (var kv in loads.Factors) {
                    double f = kv.Value;
                    if (f == 0 || !node.Loads.TryGetValue(kv.Key, out NodalLoad? nl)) continue;
                    double sf = f * load;
                    // Nodal loads are scaled by case factor × load scale on all six DOF.
                    for (int d = 0; d < 6; d++) F[DofPerNode * i + d] += sf * nl.F[d];
                    appliedSum += new Point3D(nl.F[0], nl.F[1], nl.F[2]) * sf;
                }
            }
            if (trussLoadsMoved) res.Warnings.Add("Point loads and partial / trapezoidal loads on truss members are carried to their end nodes (a truss bar has no bending), so no local bending is shown for them.");
            // Each gathered force adds its force at Index and its moment at RotIndex, so a moment
            // at a tie point goes to the node that carries the beam's rotations.
            foreach (NodeForce nf in forces) {
                AddNodal(F, nf.Index, nf.F, Point3D.Zero);
                AddNodal(F, nf.RotIndex, Point3D.Zero, nf.M);
            }
            if (tiedNode.Count > 0)
                res.MethodNotes.Add("Beams along shell areas take " + DrawingModel.BeamShellDofsText(bs) + " from the shell at its mesh nodes (Analysis → Beam–shell).");
            // Extra nodal forces are keyed by model node and are applied as given, with no case
            // factor and no load scale; only forces, not moments.
            if (opt.ExtraNodalForces != null) {
                foreach (var kv in opt.ExtraNodalForces) {
                    AddNodal(F, res.NodeIndex[kv.Key], kv.Value, Point3D.Zero);
                    appliedSum += kv.Value;
                }
            }

            // The element matrices and equivalent loads must exist before the first assembly
            // below.
            foreach (AnalysisElement e in res.Elements) {
                BuildLocal(e);
            }
            if (tempOnPlainSection)
                res.Warnings.Add("A temperature difference over the depth or width is ignored on members with a General section (no dimensions).");

            // Boundary conditions.
            var fixed_ = new bool[DOF];
            var prescribed = new bool[DOF];
            var springK = new double[DOF];
            var settle = new double[DOF];
            bool settleOnFree = false;
            foreach (Node node in model.Nodes) {
                int i = res.NodeIndex[node];
                for (int d = 0; d < 6; d++) {
                    // A held DOF is both left out of the solve (fixed_) and reported as a support
                    // (prescribed). A spring is used only on a direction that is not held.
                    if (node.Fix[d]) fixed_[DofPerNode * i + d] = prescribed[DofPerNode * i + d] = true;
                    else if (node.Spring[d] > 0) springK[DofPerNode * i + d] = node.Spring[d];
                }
                foreach (var kv in loads.Factors) {
                    double f = kv.Value;
                    if (f == 0 || !node.Loads.TryGetValue(kv.Key, out NodalLoad? nl)) continue;
                    for (int d = 0; d < 6; d++) {
                        double D = nl.D[d];
                        if (D == 0) continue;
                        int dof = DofPerNode * i + d;
                        // Settlements are kept only on held directions, scaled like the loads; on
                        // a free direction they only raise the warning flag.
                        if (prescribed[dof]) settle[dof] += f * load * D; else settleOnFree = true;
                    }
                }
            }
            if (settleOnFree)
                res.Warnings.Add("A support settlement is given on a direction that is not fixed; it is ignored (fix that direction of the support).");
            DofConstraints? cons = DofConstraints.Build(model, res, tol);
            res.Constraints = cons;
            // Slave DOF are left out of the solve; Expand fills them from their masters
            // afterwards.
            if (cons != null) foreach (int i in cons.Slaves.Keys) fixed_[i] = true;   // carried by its master

            // K and Ff are the assembled system after reduction by the constraints, with element,
            // shell, link and spring contributions.
            AssembleReduced(res.Elements, res.Shells, res.Links, F, DOF, springK, cons, out SparseSym K, out double[] Ff);
            // Notional loads: horizontal loads of rx·|Fz| and ry·|Fz|, where Fz is the downward
            // load at each node.
            if (opt.NotionalX != 0 || opt.NotionalY != 0) {
                var notional = Point3D.Zero;
                for (int i = 0; i < DOF / DofPerNode; i++) {
                    // The downward load is −Fz of the assembled vector, so element equivalent
                    // loads and shell loads count too. Example: Fz = −100 and NotionalX = 0.005
                    // add +0.5 in X at that node; upward loads add nothing.
                    double Fd = Math.Max(0, -Ff[DofPerNode * i + 2]);
                    if (Fd == 0) continue;
                    F[DofPerNode * i] += opt.NotionalX * Fd;
                    F[DofPerNode * i + 1] += opt.NotionalY * Fd;
                    notional += new Point3D(opt.NotionalX * Fd, opt.NotionalY * Fd, 0);
                }
                appliedSum += notional;
                // The horizontal loads are added to the unreduced F, so the system is assembled
                // and reduced again.
                AssembleReduced(res.Elements, res.Shells, res.Links, F, DOF, springK, cons, out K, out Ff);
            }
            double scale = 0;
            // The largest diagonal sets the scale for the 1e-14 relative limit of the next step.
            for (int i = 0; i < DOF; i++) scale = Math.Max(scale, Math.Abs(K[i, i]));
            if (scale == 0) throw new AnalysisException("The structure has no stiffness.");

            // Degrees of freedom with no stiffness (no element or spring) must carry no load.
            var nodeOfAnalysisNode = new Dictionary<int, Node>();
            // Only model nodes are in this map; NodeLabel falls back to the other maps for
            // internal and mesh nodes.
            foreach (var kv in res.NodeIndex) nodeOfAnalysisNode.Add(kv.Value, kv.Key);
            for (int d = 0; d < DOF; d++) {
                // A DOF with neither a diagonal nor any row entry above 1e-14·scale is left out at
                // zero displacement. For example, the rotations of a node joined only by truss
                // bars or released ends get no element stiffness.
                if (fixed_[d] || Math.Abs(K[d, d]) > 1e-14 * scale) continue;
                if (HasEntryAbove(K.Rows[d], 1e-14 * scale)) continue;
                fixed_[d] = true;
                if (Ff[d] != 0)
                    res.Warnings.Add($"The load {DofName(d)} at {NodeLabel(d / 6, nodeOfAnalysisNode, posOwner)} is ignored: nothing resists it there " +
                        $"{(d % 6 >= 3 ? "(all members are pinned or truss bars at that node)." : "(the node is not connected to any member).")}");
            }
            var freeList = new List<int>();
            // The free DOF are listed in ascending global order.
            for (int i = 0; i < DOF; i++) if (!fixed_[i]) freeList.Add(i);
            int[] free = freeList.ToArray();
            res.FreeDofs = free.Length;

            var solver = new FreeDofSolver(res, free, fixed_, settle, loads.Name, nodeOfAnalysisNode, posOwner);
            bool preset = opt.PresetU != null;
            double[] u;
            if (preset) {
                // The saved vector must have one entry per DOF of this model; a count that does
                // not match stops the analysis.
                if (opt.PresetU!.Length != DOF) throw new AnalysisException($"{loads.Name}: the saved results do not fit the model ({opt.PresetU.Length / DofPerNode} saved nodes, {DOF / DofPerNode} now).");
                // The copy keeps res.U from sharing the array held by the options.
                u = (double[])opt.PresetU.Clone();
            } else {
                u = solver.Solve(K, Ff, false);
                // Slave DOF get their values from their masters.
                if (cons != null) cons.Expand(u);
            }

            // This recovery gives the first-order end forces, from which the second-order branches
            // take their starting axial forces.
            foreach (AnalysisElement e in res.Elements) {
                Recover(e, u);
            }
            res.AppliedTotal = appliedSum;

            if (opt.PDelta && preset) {
                // Saved displacements: the geometric stiffness is set from their axial forces;
                // the displacements themselves are not recomputed.
                for (int k = 0; k < 2; k++) {
                    double[] N0 = MeanAxialForces(res.Elements);
                    for (int i = 0; i < res.Elements.Count; i++) SetGeometric(res.Elements[i], N0[i], opt.ConsistentGeometric);
                    AssembleReduced(res.Elements, res.Shells, res.Links, F, DOF, springK, cons, out K, out Ff);
                    foreach (AnalysisElement e in res.Elements) {
                        Recover(e, u);
                    }
                }
                // The iteration count is taken from the options, since no iteration runs here.
                res.Iterations = opt.PresetIterations;
            } else if (opt.PDelta) {
                // N0 starts from the first-order forces. Each iteration sets the geometric
                // stiffness from N0, solves, recovers, then compares the new axial forces and
                // displacements with the previous ones.
                double[] N0 = MeanAxialForces(res.Elements);
                double start = 0, last = double.PositiveInfinity;
                BandedSolver? geo = null;
                int it = 1;
                for (; it <= 60; it++) {
                    for (int i = 0; i < res.Elements.Count; i++) SetGeometric(res.Elements[i], N0[i], opt.ConsistentGeometric);
                    AssembleReduced(res.Elements, res.Shells, res.Links, F, DOF, springK, cons, out K, out Ff);
                    double[] un;
                    if (geo == null) {
                        geo = solver.Factor(K, true);
                        un = solver.SolveWith(geo, K, Ff);
                    }
                    else un = solver.Correct(geo, K, Ff, u);   // only the difference to the last solution is applied
                    if (cons != null) cons.Expand(un);
                    foreach (AnalysisElement e in res.Elements) {
                        Recover(e, un);
                    }
                    double[] N = MeanAxialForces(res.Elements);
                    // The floors of 1e-9 and 1e-15 keep the relative tests meaningful when every
                    // force or displacement is zero.
                    double nDelta = 0, nRef = 1e-9, uDelta = 0, uRef = 1e-15;
                    for (int i = 0; i < N.Length; i++) {
                        nDelta = Math.Max(nDelta, Math.Abs(N[i] - N0[i]));
                        nRef = Math.Max(nRef, Math.Abs(N[i]));
                    }
                    for (int i = 0; i < DOF; i++) {
                        // In the first iteration u is the first-order solution, so uDelta is the
                        // full second-order change.
                        uDelta = Math.Max(uDelta, Math.Abs(un[i] - u[i]));
                        uRef = Math.Max(uRef, Math.Abs(un[i]));
                    }
                    if (it == 1) start = uRef;
                    // When the change of the displacements does not shrink fast enough, the
                    // factorization is rebuilt.
                    if (it > 1 && uDelta > 0.5 * last) geo = null;
                    last = uDelta;
                    u = un;
                    N0 = N;
                    // The limit is 1e6 times the first iteration's largest displacement. Example:
                    // a first maximum of 0.01 stops the analysis once any displacement exceeds
                    // 1e4.
                    if (uRef > 1e6 * Math.Max(start, 1e-12))
                        throw new AnalysisException($"Second-order analysis of {loads.Name}: the displacements grow without limit – the frame is unstable under these loads.");
                    // Both the axial forces and the displacements must change by at most 1e-6 of
                    // their largest values.
                    if (nDelta <= 1e-6 * nRef && uDelta <= 1e-6 * uRef) break;
                }
                // Without convergence the loop ends with it = 61, which the warning below tests.
                res.Iterations = it;
                if (it > 60) res.Warnings.Add($"Second-order analysis of {loads.Name}: did not fully converge in 60 iterations.");
            }
            res.U = u;

            // Reactions at points that are held or on a bedding.
            foreach (Node node in model.Nodes) {
                if (!node.HasSupport && !node.HasSpring) continue;
                int i = res.NodeIndex[node];
                var r6 = new double[6];
                for (int d = 0; d < 6; d++) {
                    int dof = DofPerNode * i + d;
                    // springK is set only on DOF that are not held, so a DOF takes one branch or
                    // the other; a DOF with neither keeps a reaction of 0.
                    if (springK[dof] > 0) r6[d] = -springK[dof] * u[dof];
                    else if (prescribed[dof]) r6[d] = K.RowDot(dof, u) - Ff[dof];
                }
                res.Reactions[node] = new Reaction(r6);
            }

            // Global forces and local functions for every element.
            foreach (AnalysisElement e in res.Elements) {
                // The element end forces are brought in line with the final res.U and KLocal in
                // every branch.
                Recover(e, u);
            }

            // Plate quantities, interpolated from the mesh nodes.
            foreach (ShellElement shl in res.Shells) {
                // Each shell is recovered before AverageToNodes, which needs all their results.
                shl.Recover(u);
            }
            ShellElement.AverageToNodes(res.Shells);
            WarnUntiedMembers(model, mesh, res, tol);

            if (opt.KeepSystem) {
                // The assembled system, the spring stiffness and the free DOF are kept for
                // later solutions.
                res.KSystem = K;
                res.FreeDofList = free;
                res.SpringK = springK;
                res.FSystem = Ff;
            }
            return res;
        }

        /// <summary>A warning for frame members that run through the inside of an area and are connected to it only at their ends.</summary>
        private static void WarnUntiedMembers(DrawingModel model, ShellMesh mesh, AnalysisResult res, double tol) {
            // A member is a candidate when its points at a quarter, at mid-length and at three
            // quarters all lie in one area, and it does not run along an edge of that area. It is
            // reported when it has fewer than two analysis pieces; only the first such area is
            // named for each member, and at most five are listed.
            List<AreaElement> areas = model.Areas();
            if (areas.Count == 0) return;
            var bad = new List<string>();
            foreach (Member m in model.Members()) {
                if (m is not LineElement || m.Kind == LineElementKind.Truss) continue; // a truss connects at its ends only
                Point3D p1 = m.N1.Position, p2 = m.N2.Position, mid = (p1 + p2) * 0.5;
                foreach (AreaElement area in areas) {
                    if (!area.Contains(mid, tol) || !area.Contains(Point3D.Lerp(p1, p2, 0.25), tol) || !area.Contains(Point3D.Lerp(p1, p2, 0.75), tol)) continue;
                    Point3D[] corners = area.Corners;
                    bool atEdge = false;
                    // Being along an edge means the middle and the quarter point lie within tol of
                    // the same outline segment.
                    for (int i = 0; i < corners.Length && !atEdge; i++)
                        atEdge = GeoMath3.DistanceToSegment(mid, corners[i], corners[(i + 1) % corners.Length]) <= tol &&
                                 GeoMath3.DistanceToSegment(Point3D.Lerp(p1, p2, 0.25), corners[i], corners[(i + 1) % corners.Length]) <= tol;
                    if (atEdge) continue;
                    int mn = 0;
                    foreach (AnalysisElement e in res.Elements) if (e.Source == m) mn++;
                    if (mn < 2) { bad.Add($"member {m.Id} in area {area.Id}"); break; }
                }
            }
            if (bad.Count == 0) return;
            res.Warnings.Add($"{bad.Count} member(s) run through the inside of an area and are connected to it only at their ends (" +
                string.Join(", ", bad.GetRange(0, Math.Min(5, bad.Count))) + (bad.Count > 5 ? ", …" : "") +
                "). A member inside an area is tied to it along its whole length when it lies in the plane of the area and both its ends are on the outline of the area or at nodes inside it: split the member where it crosses the outline.");
        }

        #region Building the members

        /// <summary>
        /// Forces go to the three translations and moments to the three rotations of one node.
        /// </summary>
        private static void AddNodal(double[] F, int node, Point3D f, Point3D m) {
            F[6 * node] += f.X;
            F[6 * node + 1] += f.Y;
            F[6 * node + 2] += f.Z;
            F[6 * node + 3] += m.X;
            F[6 * node + 4] += m.Y;
            F[6 * node + 5] += m.Z;
        }

        private static void AddToEnds(List<NodeForce> list, AnalysisResult res, Member m, Point3D force, double pos) {
            // Lever rule: N1 takes (1 − pos) and N2 takes pos. Example: a force of 8 at pos 0.25
            // gives 6 at N1 and 2 at N2.
            list.Add(new NodeForce(res.NodeIndex[m.N1], force * (1 - pos), Point3D.Zero));
            list.Add(new NodeForce(res.NodeIndex[m.N2], force * pos, Point3D.Zero));
        }

        /// <summary>Uniform load over the full length of the member.</summary>
        private static bool IsUniformFull(DistributedPatch p) {
            // The ends are tested with a 1e-12 tolerance, while the two intensities are compared
            // exactly.
            return p.Start <= 1e-12 && p.End >= 1 - 1e-12 && p.W1 == p.W2;
        }

        /// <summary>
        /// Local axes of one piece: parallel with the piece and turned with the piece of the
        /// member, so that a cross-section orientation angle keeps its direction along a
        /// curved or kinked member.
        /// </summary>
        private static Frame3 PieceAxes(Point3D dir, Frame3 member) {
            // ex runs along the chord of the piece. ey comes from the member's Ey made
            // perpendicular to ex; when that gives a zero vector, the member's Ez is used, and
            // then any perpendicular of ex. ez = ex × ey keeps the triad right-handed.
            Point3D ex = dir.Normalized();
            Point3D ey = member.Ey.Perpendicular(ex).Normalized(Point3D.Zero);
            if (ey == Point3D.Zero) ey = member.Ez.Perpendicular(ex).Normalized(ex.AnyPerpendicular());
            return new Frame3(ex, ey, Point3D.Cross(ex, ey));
        }

        /// <summary>
        /// Load on a member piece (global self weight and global and local patch loads, in the
        /// piece axes) at a position along the piece, scaled to the piece length.  A patch counts
        /// only if it covers the middle of the piece.
        /// </summary>
        private static Point3D PieceLoadAt(Member m, List<FactoredPatch> patches, double frStart, double frEnd,
                                           double frac, Point3D sw, double ratio, Frame3 axes, Frame3 memberAxes) {
            // Example: a patch over 0 … 1 with W1 = (0,0,−2) and W2 = (0,0,−6) gives t = 0.25 and
            // an intensity of (0,0,−3) at frac 0.25. A patch of zero length uses W1.
            Point3D global = sw;
            Point3D local = Point3D.Zero;
            double mid = (frStart + frEnd) / 2;
            foreach (FactoredPatch fp in patches) {
                DistributedPatch p = fp.Patch;
                if (mid < p.Start || mid > p.End) continue;
                double t = p.End > p.Start ? Math.Clamp((frac - p.Start) / (p.End - p.Start), 0, 1) : 0;
                Point3D w = (p.W1 + (p.W2 - p.W1) * t) * fp.Factor;
                if (p.Axes == LoadAxes.Global) global += w; else local += w;
            }
            // Local patch loads are in the member axes at the piece middle and are turned to
            // global before the sum is scaled by ratio and put into piece axes.
            Point3D force = (global + memberAxes.ToGlobal(local)) * ratio;
            return axes.ToLocal(force);
        }

        /// <summary>The analysis node at a fraction of a member, if a tied node of an area is there.</summary>
        private static int TiedAtFraction(List<AnalysisNodeAt> tied, double f, double tol) {
            // The first tied node within tol of the fraction wins; −1 means none.
            foreach (AnalysisNodeAt n in tied) if (Math.Abs(n.Frac - f) <= tol) return n.Index;
            return -1;
        }

        private static Node? NodeAtFraction(List<NodeOnMember> inside, double f, double tol) {
            // The first model node on the member within tol of the fraction wins; null means none.
            foreach (NodeOnMember n in inside) if (Math.Abs(n.Fraction - f) <= tol) return n.Node;
            return null;
        }

        private static AnalysisNodeAt NearestAnalysisNode(List<AnalysisNodeAt> nodeAt, double pos) {
            // On a tie the earlier node, the one nearer N1, is kept. Example: ends at 0, 0.5 and 1
            // with pos 0.25 give the node at 0.
            AnalysisNodeAt best = nodeAt[0];
            for (int i = 1; i < nodeAt.Count; i++)
                if (Math.Abs(nodeAt[i].Frac - pos) < Math.Abs(best.Frac - pos)) best = nodeAt[i];
            return best;
        }

        /// <summary>Whether a matrix row has an entry above the limit.</summary>
        private static bool HasEntryAbove(Dictionary<int, double> row, double limit) {
            // The diagonal counts too, so this repeats the diagonal test with the whole row.
            foreach (double v in row.Values) if (Math.Abs(v) > limit) return true;
            return false;
        }

        /// <summary>Mean axial force (start and end chord) of every element, in analysis order.</summary>
        private static double[] MeanAxialForces(List<AnalysisElement> elements) {
            var N = new double[elements.Count];
            // The mean of the axial forces at the two ends of each element, in the order of the
            // element list.
            for (int i = 0; i < elements.Count; i++) N[i] = (elements[i].NChord(0) + elements[i].NChord(elements[i].L)) / 2;
            return N;
        }
        #endregion

        #region Elements

        /// <summary>Elastic local stiffness matrix and equivalent nodal loads of an element without end releases.</summary>
        private static void BuildLocal(AnalysisElement e) {
            // Local DOF per end are u, v, w, θx, θy, θz, so 0–5 belong to the start and 6–11 to
            // the end. The bending terms are those of an Euler–Bernoulli beam.
            double L = e.L, E = e.E;
            var k = new double[12, 12];

            // Axial (DOF 0 and 6) works on a truss bar and a beam alike.
            double ea = E * e.Area / L;
            k[0, 0] = k[6, 6] = ea;
            k[0, 6] = k[6, 0] = -ea;

            // Torsion (DOF 3 and 9).
            if (!e.IsTruss) {
                double gj = e.G * e.J / L;
                k[3, 3] = k[9, 9] = gj;
                k[3, 9] = k[9, 3] = -gj;

                // Bending about local z: DOF 1,5 at the start, 7,11 at the end.
                double c1 = 12 * E * e.Iz / (L * L * L), c2 = 6 * E * e.Iz / (L * L);
                double c3 = 4 * E * e.Iz / L, c4 = 2 * E * e.Iz / L;
                Sym(k, 1, 1, c1);  Sym(k, 1, 5, c2);  Sym(k, 1, 7, -c1); Sym(k, 1, 11, c2);
                Sym(k, 5, 5, c3);  Sym(k, 5, 7, -c2); Sym(k, 5, 11, c4);
                Sym(k, 7, 7, c1);  Sym(k, 7, 11, -c2);
                Sym(k, 11, 11, c3);

                // Bending about local y: DOF 2,4 at the start, 8,10 at the end.
                c1 = 12 * E * e.Iy / (L * L * L); c2 = 6 * E * e.Iy / (L * L);
                c3 = 4 * E * e.Iy / L; c4 = 2 * E * e.Iy / L;
                // The y-bending couples w with θy, whose positive direction turns w the other way,
                // so the 6EI/L² terms change sign compared with z-bending.
                Sym(k, 2, 2, c1);  Sym(k, 2, 4, -c2);  Sym(k, 2, 8, -c1);  Sym(k, 2, 10, -c2);
                Sym(k, 4, 4, c3);  Sym(k, 4, 8, c2);   Sym(k, 4, 10, c4);
                Sym(k, 8, 8, c1);  Sym(k, 8, 10, c2);
                Sym(k, 10, 10, c3);
            }

            // KeLocal keeps the elastic matrix that SetGeometric starts from; KLocal is the matrix
            // used in assembly and recovery.
            e.KeLocal = k;
            e.KLocal = (double[,])k.Clone();
            e.GeometricN = 0;
            e.GeometricConsistent = false;
            // Member forces at the nodes (reaction of an element that is loaded between its
            // ends); sign chosen so that K·u + Feq is the nodal internal force vector.
            var feq = new double[12];
            Point3D q1 = e.Qi, q2 = e.Qj;
            // A linear axial load gives (2q1 + q2)L/6 and (q1 + 2q2)L/6; a uniform q gives qL/2 at
            // each end.
            feq[0] = L * (2 * q1.X + q2.X) / 6;
            feq[6] = L * (q1.X + 2 * q2.X) / 6;
            if (e.IsTruss) {
                // A truss bar: transverse loads go to the ends without end moments.
                feq[1] = L * (2 * q1.Y + q2.Y) / 6;
                feq[7] = L * (q1.Y + 2 * q2.Y) / 6;
                feq[2] = L * (2 * q1.Z + q2.Z) / 6;
                feq[8] = L * (q1.Z + 2 * q2.Z) / 6;
            } else {
                // Fixed-end values of a trapezoidal load: a uniform q gives qL/2 at each end and
                // moments of ±qL²/12.
                feq[1] = L * (7 * q1.Y + 3 * q2.Y) / 20;
                feq[7] = L * (3 * q1.Y + 7 * q2.Y) / 20;
                feq[5] = L * L * (3 * q1.Y + 2 * q2.Y) / 60;
                feq[11] = -L * L * (2 * q1.Y + 3 * q2.Y) / 60;
                feq[2] = L * (7 * q1.Z + 3 * q2.Z) / 20;
                feq[8] = L * (3 * q1.Z + 7 * q2.Z) / 20;
                feq[4] = -L * L * (3 * q1.Z + 2 * q2.Z) / 60;
                feq[10] = L * L * (2 * q1.Z + 3 * q2.Z) / 60;
                // Fixed end moments of the thermal curvatures.
                double momentA = E * e.Iz * e.ThermalCurvatureY, momentB = E * e.Iy * e.ThermalCurvatureZ;
                feq[5] -= momentA; feq[11] += momentA;
                feq[4] += momentB; feq[10] -= momentB;
            }
            // Example: E = 2.1e8, A = 0.01, α = 1.2e-5 and ΔT = 30 give nEq = 756.
            double nEq = E * e.Area * e.ThermalStrain;
            feq[0] -= nEq; feq[6] += nEq;
            e.FeqLocal = feq;
        }

        private static void Sym(double[,] k, int i, int j, double v) { k[i, j] = v; k[j, i] = v; }

        /// <summary>Stiffness with axial force N (compression positive).</summary>
        private static void SetGeometric(AnalysisElement e, double N, bool consistent) {
            // Starting from KeLocal means repeated calls do not add up; each call replaces the
            // previous geometric part.
            var k = (double[,])e.KeLocal.Clone();
            double L = e.L;
            // Only beams get the consistent matrix; a truss bar always takes the string terms on
            // its transverse translations.
            bool cons = consistent && !e.IsTruss;
            if (cons) {
                // The consistent matrix is N/(30L)·[36, 3L, 4L², −L², …]. The w/θy block flips the
                // signs of its 3L terms to match the y-bending convention of BuildLocal.
                double f = N / (30 * L);
                AddG(k, new[] { 1, 5, 7, 11 }, new[,] {
                    { 36.0, 3 * L, -36.0, 3 * L },
                    { 3 * L, 4 * L * L, -3 * L, -L * L },
                    { -36.0, -3 * L, 36.0, -3 * L },
                    { 3 * L, -L * L, -3 * L, 4 * L * L } }, f);
                AddG(k, new[] { 2, 4, 8, 10 }, new[,] {
                    { 36.0, -3 * L, -36.0, -3 * L },
                    { -3 * L, 4 * L * L, 3 * L, -L * L },
                    { -36.0, 3 * L, 36.0, 3 * L },
                    { -3 * L, -L * L, 3 * L, 4 * L * L } }, f);
            } else {
                // The string term N/L acts only on the two transverse translations at each end.
                double g = N / L;
                k[1, 1] += g; k[7, 7] += g; k[1, 7] -= g; k[7, 1] -= g;
                k[2, 2] += g; k[8, 8] += g; k[2, 8] -= g; k[8, 2] -= g;
            }
            e.KLocal = k;
            e.GeometricN = N;
            e.GeometricConsistent = cons;
        }

        /// <summary>
        /// Adds c·g into the 4 × 4 submatrix of k picked by idx.
        /// </summary>
        private static void AddG(double[,] k, int[] idx, double[,] g, double c) {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    k[idx[i], idx[j]] += c * g[i, j];
        }

        /// <summary>The released local DOF of both ends, in order.</summary>
        private static List<int> Released(AnalysisElement e) {
            var rel = new List<int>();
            for (int d = 0; d < 6; d++) {
                if (e.ReleaseI[d]) rel.Add(d);
                if (e.ReleaseJ[d]) rel.Add(6 + d);
            }
            // The loop interleaves start and end DOF, for example 6 then 1, so sorting is needed
            // to get 1, 6.
            rel.Sort();
            return rel;
        }

        /// <summary>
        /// Local DOF 0–5 read the start springs and 6–11 the end springs.
        /// </summary>
        private static double SpringOf(AnalysisElement e, int dof) { return dof < 6 ? e.SpringI[dof] : e.SpringJ[dof - 6]; }

        /// <summary>
        /// Condensed local stiffness and equivalent nodal forces of an element with end
        /// releases.  Each released DOF becomes an internal DOF, joined to its end by the end
        /// spring (if any), and the internal DOF are condensed out.
        /// </summary>
        private static void Condense(AnalysisElement e, out double[,] kc, out double[] fc, out double[,]? kiiInv, out List<int> rel) {
            // The element's side of each released DOF moves to an internal slot, so the node DOF
            // keeps only the spring coupling, or nothing for a hinge. The internal DOF are removed
            // by static condensation: kc = Kee − Kei·Kii⁻¹·Kie and fc = fe − Kei·Kii⁻¹·fi.
            double[,] k = e.KLocal;
            double[] f = e.FeqLocal;
            rel = Released(e);
            if (rel.Count == 0) {
                kc = k;
                fc = f;
                kiiInv = null;
                return;
            }
            int m = rel.Count;
            // Internal DOF (released forces) get the numbers 12 .. 12+m-1.
            var slot = new int[12];
            for (int i = 0; i < 12; i++) slot[i] = i;
            // Example: rel = [5, 11] gives slot[5] = 12 and slot[11] = 13.
            for (int j = 0; j < m; j++) slot[rel[j]] = 12 + j;
            int size = 12 + m;
            var ke = new double[size, size];
            var fe = new double[size];
            double kmax = 0;
            for (int i = 0; i < 12; i++) {
                // The entries of a released DOF land on its internal slot; its own row and column
                // in ke stay zero until a spring is added.
                fe[slot[i]] += f[i];
                for (int j = 0; j < 12; j++) ke[slot[i], slot[j]] += k[i, j];
            }
            for (int i = 0; i < 12; i++) kmax = Math.Max(kmax, Math.Abs(k[i, i]));
            for (int j = 0; j < m; j++) {
                int d = rel[j];
                int r = 12 + j;
                double kSpring = SpringOf(e, d);
                if (kSpring <= 0) continue;          // a hinge has no spring
                // A spring k between node DOF d and internal DOF r adds [k, −k; −k, k].
                ke[d, d] += kSpring;
                ke[r, r] += kSpring;
                ke[d, r] -= kSpring;
                ke[r, d] -= kSpring;
            }
            var kii = new double[m, m];
            for (int i = 0; i < m; i++)
                for (int j = 0; j < m; j++) kii[i, j] = ke[12 + i, 12 + j];
            // A pivot below 1e-12 of the largest elastic diagonal counts as singular.
            kiiInv = Invert(kii, 1e-12 * kmax);
            if (kiiInv == null) {
                // A mechanism: a tiny spring between each released DOF and its end keeps the
                // internal matrix invertible.
                double b = 1e-10 * Math.Max(kmax, 1e-30);
                for (int i = 0; i < m; i++) {
                    int d = rel[i];
                    int r = 12 + i;
                    ke[d, d] += b;
                    ke[r, r] += b;
                    ke[d, r] -= b;
                    ke[r, d] -= b;
                    kii[i, i] += b;
                }
                // With minPivot 0, only pivots at or below 1e-300 are still rejected.
                kiiInv = Invert(kii, 0);
                if (kiiInv == null) throw new AnalysisException($"Member {(e.Source != null ? e.Source.Id : 0)}: its end releases leave it with no stiffness.");
            }
            kc = new double[12, 12];
            fc = new double[12];
            for (int p = 0; p < 12; p++) {
                double afc = fe[p];
                for (int i = 0; i < m; i++) {
                    double t = 0;
                    for (int j = 0; j < m; j++) t += kiiInv![i, j] * fe[12 + j];
                    afc -= ke[p, 12 + i] * t;
                }
                fc[p] = afc;
                for (int q = 0; q < 12; q++) {
                    double val = ke[p, q];
                    for (int i = 0; i < m; i++) {
                        double t = 0;
                        for (int j = 0; j < m; j++) t += kiiInv![i, j] * ke[12 + j, q];
                        val -= ke[p, 12 + i] * t;
                    }
                    kc[p, q] = val;
                }
            }
            // The full expanded matrix and load are kept for Recover to solve the internal DOF.
            e.CondensedK = ke;
            e.CondensedF = fe;
        }

        private static void Condense(AnalysisElement e, out double[,] kc, out double[] fc) =>
            Condense(e, out kc, out fc, out _, out _);

        /// <summary>Assembles the stiffness matrix and load vector of the members alone.</summary>
        internal static void Assemble(List<AnalysisElement> elements, double[] F0, int n, double[]? springK,
                                      out SparseSym K, out double[] F) =>
            Assemble(elements, null, null, F0, n, springK, out K, out F);

        /// <summary>
        /// Assembles the structure's system and reduces it by the constraints.
        /// </summary>
        internal static void AssembleReduced(List<AnalysisElement> elements, List<ShellElement>? shells, List<DofLink>? links, double[] F0, int n,
                                             double[]? springK, DofConstraints? cons, out SparseSym K, out double[] F) {
            // The constraints reduce both K and F, after the full assembly.
            Assemble(elements, shells, links, F0, n, springK, out K, out F);
            if (cons == null) return;
            K = cons.Reduce(K);
            F = cons.Reduce(F);
        }

        internal static void Assemble(List<AnalysisElement> elements, List<ShellElement>? shells, List<DofLink>? links, double[] F0, int n, double[]? springK,
                                      out SparseSym K, out double[] F) {
            K = new SparseSym(n);
            // F starts as a copy of F0, so the caller's vector is not changed.
            F = (double[])F0.Clone();
            if (links != null) {
                foreach (DofLink l in links) {
                    // A link acts on the translation or the rotation block of nodes A and B and
                    // adds K·d·dᵀ. Example: Dir = (1,0,0) fills only the xx entries with ±K.
                    int a = 6 * l.A + (l.Rotation ? 3 : 0), b = 6 * l.B + (l.Rotation ? 3 : 0);
                    var dv = new[] { l.Dir.X, l.Dir.Y, l.Dir.Z };
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++) {
                            double v = l.K * dv[i] * dv[j];
                            if (v == 0) continue;
                            K.Add(a + i, a + j, v); K.Add(b + i, b + j, v);
                            K.Add(a + i, b + j, -v); K.Add(b + i, a + j, -v);
                        }
                }
            }
            if (shells != null) {
                foreach (ShellElement s in shells) {
                    // A shell maps 24 DOF, six for each of its four nodes.
                    int[] map = s.Map();
                    double[,] ks = s.KGlobal;
                    for (int i = 0; i < 24; i++) {
                        F[map[i]] += s.FGlobal[i];
                        for (int j = 0; j < 24; j++)
                            if (ks[i, j] != 0) K.Add(map[i], map[j], ks[i, j]);
                    }
                }
            }
            foreach (AnalysisElement e in elements) {
                // Every element is condensed on every assembly, so its current KLocal, including
                // any geometric part, is the one used.
                Condense(e, out double[,] kc, out double[] fc);
                double[,] R = e.Axes.Matrix();
                double[,] kg = TransformToGlobal(kc, R);
                double[] fg = VecToGlobal(fc, R);
                int[] map = Map(e);
                for (int i = 0; i < 12; i++) {
                    F[map[i]] += fg[i];
                    for (int j = 0; j < 12; j++)
                        if (kg[i, j] != 0) K.Add(map[i], map[j], kg[i, j]);
                }
            }
            // Support springs add only to the diagonal of their DOF.
            if (springK != null)
                for (int i = 0; i < n; i++)
                    if (springK[i] > 0) K.Add(i, i, springK[i]);
        }

        /// <summary>Assembles the structure stiffness matrix of the analysis nodes.</summary>
        internal static SparseSym AssembleStiffness(List<AnalysisElement> elements, int n, double[] springK) {
            // The zero load vector makes this a stiffness-only assembly.
            Assemble(elements, new double[n], n, springK, out SparseSym K, out _);   // the load is separate
            return K;
        }

        /// <summary>Global DOF index of the 12 element end DOF (rotations at the rotation nodes Ri and Rj where they are set).</summary>
        internal static int[] Map(AnalysisElement e) {
            var m = new int[12];
            // Rotations use Ri and Rj when they are set (≥ 0). Example: Ni = 3, Ri = −1, Nj = 7
            // and Rj = 12 give 18–23, 42–44 and 75–77.
            int ri = e.Ri >= 0 ? e.Ri : e.Ni, rj = e.Rj >= 0 ? e.Rj : e.Nj;
            for (int d = 0; d < 3; d++) {
                m[d] = 6 * e.Ni + d;            m[3 + d] = 6 * ri + 3 + d;
                m[6 + d] = 6 * e.Nj + d;        m[9 + d] = 6 * rj + 3 + d;
            }
            return m;
        }

        /// <summary>kg = Tᵀ · k · T where T holds the axis matrix R (rows ex, ey, ez) on its diagonal blocks.</summary>
        private static double[,] TransformToGlobal(double[,] k, double[,] R) {
            // T is block diagonal with R on each of the four 3 × 3 blocks: translations and
            // rotations at both ends.
            var a = new double[12, 12];
            // a = k·T, block by block.
            for (int i = 0; i < 12; i++)
                for (int g = 0; g < 4; g++)
                    for (int j = 0; j < 3; j++) {
                        double s = 0;
                        for (int m = 0; m < 3; m++) s += k[i, 3 * g + m] * R[m, j];
                        a[i, 3 * g + j] = s;
                    }
            var res = new double[12, 12];
            for (int g = 0; g < 4; g++)
                for (int j = 0; j < 3; j++)
                    for (int c2 = 0; c2 < 12; c2++) {
                        double s = 0;
                        for (int m = 0; m < 3; m++) s += R[m, j] * a[3 * g + m, c2];
                        res[3 * g + j, c2] = s;
                    }
            return res;
        }

        /// <summary>Forces (global v = Tᵀ·(local v)).</summary>
        private static double[] VecToGlobal(double[] f, double[,] R) {
            // Each block is multiplied by Rᵀ, the same T as in TransformToGlobal.
            var r = new double[12];
            for (int g = 0; g < 4; g++)
                for (int j = 0; j < 3; j++) {
                    double s = 0;
                    for (int m = 0; m < 3; m++) s += R[m, j] * f[3 * g + m];
                    r[3 * g + j] = s;
                }
            return r;
        }

        /// <summary>Local vector (local v = T·(global v)).</summary>
        private static double[] VecToLocal(double[] g, double[,] R) {
            // Each block is multiplied by R, which undoes VecToGlobal.
            var r = new double[12];
            for (int b = 0; b < 4; b++)
                for (int j = 0; j < 3; j++) {
                    double s = 0;
                    for (int m = 0; m < 3; m++) s += R[j, m] * g[3 * b + m];
                    r[3 * b + j] = s;
                }
            return r;
        }

        /// <summary>Local end displacements and end forces of an element from the global displacements.</summary>
        private static void Recover(AnalysisElement e, double[] u) {
            // Global end displacements are gathered and turned to local axes (f holds
            // displacements here). The element is condensed again so the current KLocal is used,
            // and the displacements of the released DOF on the element's side are solved from the
            // internal rows: x = Kii⁻¹·(fi − Kie·u).
            int[] m = Map(e);
            var ug = new double[12];
            for (int i = 0; i < 12; i++) ug[i] = u[m[i]];
            double[] f = VecToLocal(ug, e.Axes.Matrix());
            Condense(e, out double[,] kc, out double[] fc, out double[,]? kiiInv, out List<int> rel);
            double[] local = (double[])f.Clone();
            if (kiiInv != null) {                  // the released DOF follow from the internal equations
                double[,] ke = e.CondensedK!;
                double[] fe = e.CondensedF!;
                int m2 = rel.Count;
                var X = new double[m2];
                for (int i = 0; i < m2; i++) {
                    double s = fe[12 + i];
                    for (int j = 0; j < 12; j++) s -= ke[12 + i, j] * f[j];
                    X[i] = s;
                }
                for (int i = 0; i < m2; i++) {
                    double s = 0;
                    for (int j = 0; j < m2; j++) s += kiiInv[i, j] * X[j];
                    // The element's own value replaces the node value at a released DOF, so ULocal
                    // holds the element side and a hinge gets zero end moment in FLocal.
                    local[rel[i]] = s;
                }
            }
            for (int i = 0; i < 12; i++) e.ULocal[i] = local[i];
            for (int i = 0; i < 12; i++) {
                // End forces are KLocal·ULocal − FeqLocal, with the geometric part of KLocal
                // included after second order.
                double s = -e.FeqLocal[i];
                for (int j = 0; j < 12; j++) s += e.KLocal[i, j] * local[j];
                e.FLocal[i] = s;
            }
        }

        /// <summary>Recovers one element from the global displacements.</summary>
        internal static void RecoverElement(AnalysisElement e, double[] u) => Recover(e, u);

        /// <summary>
        /// Sets new displacements on an already analysed result and recovers its elements,
        /// without assembling or solving the stiffness matrix.  The reactions are dropped.
        /// </summary>
        internal static void ApplyDisplacements(AnalysisResult r, double[] u) {
            r.U = u;
            foreach (AnalysisElement e in r.Elements) Recover(e, u);
            // The reactions are cleared because they were computed from the previous
            // displacements.
            r.Reactions.Clear();
        }

        /// <summary>Geometric (initial stress) stiffness of the members with the mean axial forces of a solution.</summary>
        internal static SparseSym AssembleGeometric(List<AnalysisElement> elements, int n) {
            var g = new SparseSym(n);
            foreach (AnalysisElement e in elements) {
                // Each element's current state is saved; KeLocal is zeroed so SetGeometric yields
                // the pure geometric matrix, and the saved state is put back before the next
                // element.
                double N = (e.NChord(0) + e.NChord(e.L)) / 2;   // mean axial force
                double[,] k0 = e.KLocal, ke0 = e.KeLocal;
                double n0 = e.GeometricN;
                bool c0 = e.GeometricConsistent;
                e.KeLocal = new double[12, 12];
                // The consistent matrix is used only for beams without releases.
                SetGeometric(e, N, !e.IsTruss && Released(e).Count == 0);
                double[,] kg = TransformToGlobal(e.KLocal, e.Axes.Matrix());
                e.KLocal = k0; e.KeLocal = ke0; e.GeometricN = n0; e.GeometricConsistent = c0;
                int[] map = Map(e);
                for (int i = 0; i < 12; i++)
                    for (int j = 0; j < 12; j++)
                        if (kg[i, j] != 0) g.Add(map[i], map[j], kg[i, j]);
            }
            return g;
        }

        /// <summary>Adds the geometric stiffness of the shell areas into an assembled matrix.</summary>
        internal static void AddShellGeometric(SparseSym G, List<ShellElement> shells) {
            foreach (ShellElement s in shells) {
                // Each shell's 24 × 24 geometric matrix is added through its own DOF map.
                double[,] kg = s.GeometricGlobal();
                int[] map = s.Map();
                for (int i = 0; i < 24; i++)
                    for (int j = 0; j < 24; j++)
                        if (kg[i, j] != 0) G.Add(map[i], map[j], kg[i, j]);
            }
        }
        #endregion

        #region Matrix helpers

        /// <summary>Gauss–Jordan inversion of small matrices; null if the pivot is below minPivot.</summary>
        private static double[,]? Invert(double[,] a, double minPivot) {
            // Gauss–Jordan with partial pivoting, working on a copy of a. The 1e-300 floor rejects
            // an exact zero pivot even when minPivot is 0.
            int n = a.GetLength(0);
            var m = (double[,])a.Clone();
            var inv = new double[n, n];
            for (int i = 0; i < n; i++) inv[i, i] = 1;
            for (int k = 0; k < n; k++) {
                int p = k;
                for (int i = k + 1; i < n; i++) if (Math.Abs(m[i, k]) > Math.Abs(m[p, k])) p = i;
                if (Math.Abs(m[p, k]) <= Math.Max(minPivot, 1e-300)) return null;
                if (p != k) for (int j = 0; j < n; j++) {
                        double t = m[k, j]; m[k, j] = m[p, j]; m[p, j] = t;
                        t = inv[k, j]; inv[k, j] = inv[p, j]; inv[p, j] = t;
                    }
                double piv = m[k, k];
                for (int j = 0; j < n; j++) { m[k, j] /= piv; inv[k, j] /= piv; }
                for (int i = 0; i < n; i++) {
                    if (i == k || m[i, k] == 0) continue;
                    double f = m[i, k];
                    for (int j = 0; j < n; j++) { m[i, j] -= f * m[k, j]; inv[i, j] -= f * inv[k, j]; }
                }
            }
            return inv;
        }
        #endregion

        #region Reporting helpers

        private static readonly string[] DofNames = { "Ux", "Uy", "Uz", "Rx", "Ry", "Rz" };

        internal static string DofName(int d) {
            int n = d % DofPerNode;
            // Example: d = 14 gives n = 2, "a force in global Z (Uz)"; d = 17 gives n = 5, "a
            // moment about global Z (Rz)".
            return n < 3 ? $"a force in global {"XYZ"[n]} ({DofNames[n]})" : $"a moment about global {"XYZ"[n - 3]} ({DofNames[n]})";
        }

        internal static string NodeLabel(int analysisNode, Dictionary<int, Node> modelNodes, Dictionary<int, Member> internalOwner) {
            // Names are looked up as model node first, then a member's internal node or shell
            // copy, then an area mesh node of this thread's last run, and finally the bare
            // analysis number.
            if (modelNodes.TryGetValue(analysisNode, out Node? n)) return $"node {n.Id}";
            if (internalOwner.TryGetValue(analysisNode, out Member? m)) return $"a point inside member {m.Id}";
            if (MeshOwner != null && MeshOwner.TryGetValue(analysisNode, out AreaElement? a)) return $"a mesh node of area {a.Id}";
            return $"analysis node {analysisNode}";
        }
        #endregion
    }
}
