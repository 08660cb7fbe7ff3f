/*
 * Applies a static lateral-force procedure to the model and writes its result back as seismic load
 * cases. It solves the mass source to get each node's downward load, groups the nodes above the
 * lowest support into levels by elevation, sums their weights, derives the period, Cs and base
 * shear per direction, and spreads the shear over the levels by wx·hx^k. It adds an accidental
 * torsional moment per level, then places each level's force on a diaphragm master node or on the
 * level's nodes in proportion to their tributary weight. It then solves each generated case for
 * story drifts and the stability ratio, and writes a text report. The level list, the per-level
 * node lists and the tributary weights are built once and shared by every step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis
{
    /// <summary>The effective-seismic-weight distribution of one level (ASCE 7-22 §12.8.2–12.8.6).</summary>
    public sealed class ElfLevel
    {
        /// <summary>Elevation z (m).</summary>
        public double Z;
        /// <summary>hx = z − base (m).</summary>
        public double Hx;
        /// <summary>wx = the weight of the level (kN): the downward load of the mass source
        /// at the nodes nearest to this level.</summary>
        public double Wx;
        /// <summary>wx·hx^k.</summary>
        public double WxHk;
        /// <summary>Cvx = wx·hx^k / Σ(wi·hi^k).</summary>
        public double Cvx;
        /// <summary>Px (kN) = Σ of wi over this and all levels above (§12.8.7).</summary>
        public double Px;
        /// <summary>hsx = this level minus the one below (m).</summary>
        public double Hsx;
        /// <summary>The lateral force of the level in each direction (kN), unscaled.</summary>
        public double[] Fx = new double[2];
        /// <summary>The story shear of the level in each direction (kN), unscaled.</summary>
        public double[] Vx = new double[2];
        /// <summary>The transverse width of the level in each direction (m); Mta = Fx·0.05·width (§12.8.4.2).</summary>
        public double[] Width = new double[2];
        /// <summary>The accidental torsional moment of the level in each direction (kN·m).</summary>
        public double[] Mta = new double[2];
        /// <summary>The story drift between the level and the one below (m) and its ratio to hsx, per direction (§12.8.6).</summary>
        public double[] Drift = new double[2];
        public double[] DriftRatio = new double[2];
        /// <summary>The stability ratio θ of the level (§12.8.7).</summary>
        public double[] Theta = new double[2];
        /// <summary>True when a diaphragm master (CM) node takes the lateral forces of the level.</summary>
        public bool Master;
    }

    /// <summary>
    /// The result of the ELF procedure: the numbers behind the generated scenarios
    /// (so the report, the tests and any later caller can read them), one report line
    /// per level, and the scenarios themselves.
    /// </summary>
    public sealed class ElfResult
    {
        /// <summary>W (kN) and hn (m): the effective seismic weight above the base and the height of the highest level.</summary>
        public double W, Hn;
        /// <summary>Ta (s) from the Table 12.8-2 coefficients (§12.8.2.1).</summary>
        public double Ta;
        /// <summary>Cu·Ta (s), the upper bound of the fundamental period (§12.8.2.1).</summary>
        public double CuTa;
        /// <summary>The eigenvalue periods per direction (s), 0 when the eigenvalue analysis was not run.</summary>
        public double[] TModal = new double[2];
        /// <summary>The design period per direction (s): the modal period, limited to Cu·Ta (§12.8.2).</summary>
        public double[] T = new double[2];
        /// <summary>The Cs of the direction, its basis of computation, and the base shear V.</summary>
        public double[] Cs = new double[2];
        /// <summary>
        /// Filled through the out parameter of SeismicSettings.Cs, one text per direction.
        /// </summary>
        public string[] CsHow = new string[] { "", "" };
        public double[] V = new double[2];
        /// <summary>The exponent k per direction (§12.8.3).</summary>
        public double[] K = new double[2];
        public double K0;
        /// <summary>The distribution, bottom level first.</summary>
        public List<ElfLevel> Levels { get; } = new List<ElfLevel>();
        /// <summary>The generated load cases (forces × ρ).</summary>
        public List<LoadCase> Cases { get; } = new List<LoadCase>();
        /// <summary>The report.</summary>
        public string Report = "";
        /// <summary>The largest story-drift ratio of the load (§12.8.6).</summary>
        public double MaxDriftRatio;
    }

    /// <summary>
    /// The static equivalent lateral force procedure of ASCE 7-22 §12.8 (ELF). The base
    /// shear, its vertical distribution (Fx = Cvx·V, with k = 1 for T ≤ 0.5 s, 2 for
    /// T ≥ 2.5 s and linear between), the accidental torsion (Mta = Fx·0.05·B), the
    /// application at the floor levels, the story drifts with the Cd/Ie factor and the
    /// stability ratio θ, all from the numbers of the Seismic tab. The generated
    /// seismic load cases carry the Tag as Description and are replaced by the next
    /// generation.
    /// </summary>
    public static class EquivalentLateralForce
    {
        /// <summary>The tag of the ELF load cases (Description of a generated load case).</summary>
        public const string Tag = "Equivalent lateral force (ASCE 7-22 §12.8)";

        /// <summary>
        /// Runs the procedure on the current model: the weight from the mass source,
        /// the period (from an eigenvalue analysis on request), and the scenarios, which
        /// are added to the model as load cases, replacing earlier generations. Drifts
        /// pair each level node with the node one level below at the same plan position
        /// (within GeometryTolerance).
        /// </summary>
        public static ElfResult Generate(DrawingModel model, bool modalPeriod, Action<string> progress = null)
        {
            SeismicSettings s = model.Seismic;
            ElfResult res = new ElfResult();
            // Generate needs a mass source with at least one factor; otherwise it stops before
            // solving.
            LoadSet mass = ResponseSpectrum.MassSource(model);
            if (mass.Factors.Count == 0)
                throw new AnalysisException("ELF: there is no mass source – define a dead load case (with self-weight) or choose the mass source.");
            // KeepSystem makes the solver keep FSystem, the nodal load vector read below.
            AnalysisOptions opts = new AnalysisOptions { KeepSystem = true, MinPieces = 1 };
            AnalysisResult run = FrameSolver.Run(model, mass, opts);
            // f holds six entries per node, and entry 6i+2 is read as the vertical one. Downward
            // loads are negative, so an entry of −12.5 gives w = 12.5.
            double[] f = run.FSystem;
            int n = f.Length / 6;

            // The levels: the lowest support gives the base; every node above it fixes
            // a level (elevations within 1 mm are one level).
            double baseZ = double.MaxValue;
            // The base is the elevation of the lowest supported node.
            foreach (Node node in model.Nodes)
                if (node.HasSupport) baseZ = Math.Min(baseZ, node.Position.Z);
            if (baseZ == double.MaxValue) throw new AnalysisException("ELF: the model has no supports.");
            List<double> zs = new List<double>();
            foreach (Node node in model.Nodes)
            {
                double z = node.Position.Z;
                // Nodes within 1 mm of the base or below it form no level.
                if (z <= baseZ + 1e-3) continue;
                // Elevations within 1 mm merge into one level, kept at the first elevation seen.
                // For example, 3.0000 and 3.0005 become one level.
                if (!zs.Exists(delegate(double l) { return Math.Abs(l - z) <= 1e-3; })) zs.Add(z);
            }
            zs.Sort();
            if (zs.Count == 0) throw new AnalysisException("ELF: all nodes are at the base level.");
            // Returns the index of the nearest level. On a tie, the lower level wins because the
            // comparison is strict.
            Func<double, int> levelOf = delegate(double z)
            {
                int best = -1;
                double bd = double.MaxValue;
                for (int l = 0; l < zs.Count; l++)
                {
                    double d = Math.Abs(zs[l] - z);
                    if (d < bd) { bd = d; best = l; }
                }
                return best;
            };
            // After the sort, Levels is ordered from the bottom up, with hx measured from the
            // base.
            foreach (double z in zs) res.Levels.Add(new ElfLevel { Z = z, Hx = z - baseZ });

            // wx: the downward load of the mass source at each node goes to the nearest level
            // and to the nearest unsupported node of that level (its tributary mass).
            Dictionary<Node, double> mw = new Dictionary<Node, double>();
            List<Node>[] atLevel = new List<Node>[zs.Count];
            for (int l = 0; l < zs.Count; l++) atLevel[l] = new List<Node>();
            foreach (Node node in model.Nodes)
            {
                // Only unsupported nodes within 1 mm of a level elevation receive lateral loads. A
                // node between levels still adds its weight to the nearest level, through the loop
                // below.
                if (node.Position.Z <= baseZ + 1e-3 || node.HasSupport) continue;
                int l = levelOf(node.Position.Z);
                if (Math.Abs(zs[l] - node.Position.Z) <= 1e-3) atLevel[l].Add(node);
            }
            double W = 0;
            // The index runs over f and NodePositions together and stops at the shorter of the
            // two.
            for (int i = 0; i < n && i < run.NodePositions.Count; i++)
            {
                double w = Math.Max(0, -f[6 * i + 2]);
                if (w <= 0) continue;
                Point3D p = run.NodePositions[i];
                if (p.Z <= baseZ + 1e-3) continue;
                int l = levelOf(p.Z);
                // Wx and W include every downward load above the base, also loads at supported
                // nodes and at nodes between levels.
                res.Levels[l].Wx += w;
                W += w;
                Node near = null;
                double nd = double.MaxValue;
                foreach (Node t in atLevel[l])
                {
                    double d = Math.Pow(t.Position.X - p.X, 2) + Math.Pow(t.Position.Y - p.Y, 2);
                    if (d < nd) { nd = d; near = t; }
                }
                // The weight is carried by the nearest loadable node of the level in plan. If the
                // level has none, the weight counts in Wx but in no tributary share.
                if (near != null) { double v; mw[near] = (mw.TryGetValue(near, out v) ? v : 0) + w; }
            }
            if (W <= 0) throw new AnalysisException(
                "ELF: the mass source " + mass.Name + " has no downward load above the base, so W = 0.");
            res.W = W;
            double Ct, x;
            s.PeriodCoefficients(out Ct, out x);
            res.Hn = zs[zs.Count - 1] - baseZ;
            // Ta = Ct·hn^x. For example, Ct = 0.02, x = 0.75 and hn = 16 give 0.02·8 = 0.16 s.
            res.Ta = Ct * Math.Pow(res.Hn, x);
            res.CuTa = s.Cu * res.Ta;
            res.T[0] = res.T[1] = res.Ta;
            if (modalPeriod)
            {
                // The period per direction is that of the mode with the largest mass ratio
                // in it: T = min(T_mode, Cu·Ta). If the eigenvalue analysis fails, Ta stands.
                if (progress != null) progress("ELF: modal analysis for the period …");
                try
                {
                    // At least six modes are requested, so that a dominant mode can be found in
                    // each direction.
                    EigenResult er = EigenAnalysis.Modal(model, mass,
                        Math.Max(6, s.Modes), true, 1, null);
                    for (int d = 0; d < 2; d++)
                    {
                        EigenMode best = null;
                        foreach (EigenMode m in er.Modes)
                            if (best == null || (d == 0 ? m.MassRatioX : m.MassRatioY) > (d == 0 ? best.MassRatioX : best.MassRatioY)) best = m;
                        // The modal period is capped by Cu·Ta. A modal 1.2 s with Cu·Ta = 0.9 s
                        // gives T = 0.9 s.
                        if (best != null) { res.TModal[d] = best.Period; res.T[d] = Math.Min(best.Period, res.CuTa); }
                    }
                }
                catch (AnalysisException) { /* the approximate period stands */ }
            }
            for (int d = 0; d < 2; d++)
            {
                res.Cs[d] = s.Cs(res.T[d], out res.CsHow[d]);
                res.V[d] = res.Cs[d] * W;
                double T = res.T[d];
                // k is 1 up to 0.5 s, 2 from 2.5 s, and linear between. T = 1.5 s gives 1 + 1/2 =
                // 1.5.
                res.K[d] = T <= 0.5 ? 1 : (T >= 2.5 ? 2 : 1 + (T - 0.5) / 2);
            }

            // Cvx and the forces Fx = Cvx·V;
            // Vx accumulates from the top down; Mta = Fx·0.05·width.
            for (int d = 0; d < 2; d++)
            {
                double sum = 0;
                // The denominator Σ wi·hi^k uses the k of this direction.
                foreach (ElfLevel lv in res.Levels) sum += lv.Wx * Math.Pow(lv.Hx, res.K[d]);
                double above = 0;
                // Levels are walked top down so that above accumulates the story shear. Forces of
                // 30 at the top and 20 below give Vx of 30 and 50.
                for (int l = res.Levels.Count - 1; l >= 0; l--)
                {
                    ElfLevel lv = res.Levels[l];
                    double who = lv.Wx * Math.Pow(lv.Hx, res.K[d]);
                    // WxHk and Cvx are stored for the X direction only.
                    if (d == 0) { lv.WxHk = who; lv.Cvx = sum > 0 ? who / sum : 0; }
                    lv.Fx[d] = sum > 0 ? who / sum * res.V[d] : 0;
                    above += lv.Fx[d];
                    lv.Vx[d] = above;
                    double y0 = double.MaxValue, y1 = double.MinValue;
                    foreach (Node t in atLevel[l])
                    {
                        // The width for a force in X is the spread of the Y coordinates, and the
                        // reverse for Y.
                        double y = d == 0 ? t.Position.Y : t.Position.X;
                        y0 = Math.Min(y0, y); y1 = Math.Max(y1, y);
                    }
                    // With one node, or none, y1 > y0 fails, so the width and Mta are 0.
                    lv.Width[d] = y1 > y0 ? y1 - y0 : 0;
                    lv.Mta[d] = s.AccidentalTorsion ? lv.Fx[d] * 0.05 * lv.Width[d] : 0;
                }
            }

            // Px (the weight at and above the level) and hsx.
            for (int l = 0; l < res.Levels.Count; l++)
            {
                double px = 0;
                // Px sums Wx over this level and every level above it.
                for (int i = l; i < res.Levels.Count; i++) px += res.Levels[i].Wx;
                res.Levels[l].Px = px;
                // The lowest level's story height is measured from the base.
                res.Levels[l].Hsx = l == 0 ? res.Levels[l].Hx : res.Levels[l].Z - res.Levels[l - 1].Z;
            }
            // The scenarios: 100 % in one direction, with the accidental torsion of either sign.
            string[] names = s.AccidentalTorsion
                ? new string[] { "ELF X+e", "ELF X-e", "ELF Y+e", "ELF Y-e" }
                : new string[] { "ELF X", "ELF Y" };
            // Tagged cases whose names are not in the current set are deleted; switching torsion
            // off, for example, removes the four ±e cases. Cases that match keep their Id and are
            // refilled.
            foreach (LoadCase old in model.LoadCases.FindAll(delegate(LoadCase c) { return c.Description == Tag && Array.IndexOf(names, c.Name) < 0; }))
                model.DeleteLoadCase(old.Id);
            for (int c = 0; c < names.Length; c++)
            {
                int d = s.AccidentalTorsion ? c / 2 : c;
                double sign = s.AccidentalTorsion && c % 2 == 1 ? -1 : 1;
                LoadCase lc = model.LoadCases.Find(delegate(LoadCase l) { return l.Name == names[c]; });
                if (lc == null)
                {
                    // A new case takes an Id one above the largest present, and at least 1.
                    int id = 1;
                    foreach (LoadCase l in model.LoadCases) id = Math.Max(id, l.Id + 1);
                    lc = new LoadCase { Id = id, Name = names[c], Type = LoadCaseType.Seismic };
                    model.LoadCases.Add(lc);
                }
                lc.Type = LoadCaseType.Seismic;
                lc.SelfWeight = 0;
                lc.Spectrum = SpectrumDirection.None;
                lc.Description = Tag;
                // Earlier loads of this case are removed from every node, member and area first,
                // so regenerating does not add onto them.
                foreach (Node node in model.Nodes) node.Loads.Remove(lc.Id);
                foreach (Member m in model.Members()) m.Loads.Remove(lc.Id);
                foreach (AreaElement a in model.Areas()) a.Loads.Remove(lc.Id);
                for (int l = 0; l < res.Levels.Count; l++)
                {
                    ElfLevel lv = res.Levels[l];
                    // Applied forces and moments are scaled by ρ; the drift step divides ρ back
                    // out.
                    double f1 = lv.Fx[d] * s.Rho;
                    double m1 = sign * lv.Mta[d] * s.Rho;
                    if (f1 == 0) continue;
                    Node master = null;
                    // If several master nodes lie at the level, the last one found takes the load.
                    foreach (Node node in model.Nodes) if (node.DiaphragmMaster && Math.Abs(node.Position.Z - lv.Z) <= 1e-3) master = node;
                    if (master != null)
                    {
                        lv.Master = true;
                        // The master takes the whole level force in component d and the torsional
                        // moment in component 5.
                        NodalLoad m = LoadFor(master, lc.Id);
                        m.F[d] += f1;
                        m.F[5] += m1;
                        continue;
                    }
                    List<Node> at = atLevel[l];
                    if (at.Count == 0) continue;
                    double[] w = new double[at.Count];
                    double W0 = 0;
                    // Nodes share the force by tributary weight; if all those weights are zero,
                    // they share equally.
                    for (int i = 0; i < at.Count; i++) { double v; w[i] = mw.TryGetValue(at[i], out v) ? v : 0; W0 += w[i]; }
                    if (W0 <= 0) { for (int i = 0; i < at.Count; i++) w[i] = 1; W0 = at.Count; }
                    double cx = 0, cy = 0;
                    // The centroid is weighted by the same shares, so the torsion forces below add
                    // up to zero net force.
                    for (int i = 0; i < at.Count; i++) { cx += w[i] * at[i].Position.X; cy += w[i] * at[i].Position.Y; }
                    cx /= W0; cy /= W0;
                    // The torsional moment polar-distributed over the nodes (about their own centroid).
                    double j = 0;
                    // j = Σ w·r², the weighted polar moment of the nodes about their centroid.
                    for (int i = 0; i < at.Count; i++) j += w[i] * (Math.Pow(at[i].Position.X - cx, 2) + Math.Pow(at[i].Position.Y - cy, 2));
                    for (int i = 0; i < at.Count; i++)
                    {
                        NodalLoad m = LoadFor(at[i], lc.Id);
                        m.F[d] += f1 * w[i] / W0;
                        if (m1 != 0 && j > 0)
                        {
                            // Each node gets a force mi·(−(y−cy), x−cx) at right angles to its
                            // radius, and these forces sum to m1. For two nodes of weight 1 at x =
                            // ±2 with m1 = 8: j = 8, mi = 1, Fy = ±2, and each gives a moment of
                            // 4.
                            double mi = m1 * w[i] / j;
                            m.F[0] += -(at[i].Position.Y - cy) * mi;
                            m.F[1] += (at[i].Position.X - cx) * mi;
                        }
                    }
                }
                // Cases are added in the order of names, which the drift loop uses to recover each
                // case's direction.
                res.Cases.Add(lc);
            }

            // The story drifts and the P-Δ stability ratio (§12.8.6, §12.8.7): per case the
            // largest difference in the direction of the case between a level node and a node
            // one level below at the same plan position (the first level against the base).
            // Δ = Cd·δxe/Ie with ρ divided out of δxe, the ratio against hsx;
            // θ = Px·Δ·Ie/(Vx·hsx·Cd) with the Vx of the level and direction.
            if (progress != null) progress("ELF: drifts …");
            // Nodes are paired in plan within the model tolerance, never less than 1e-6.
            double gtol = Math.Max(1e-6, model.GeometryTolerance);
            foreach (LoadCase lc in res.Cases)
            {
                // Recovers the direction from the case's position, with the same mapping as in the
                // generation loop.
                int d = s.AccidentalTorsion ? res.Cases.IndexOf(lc) / 2 : res.Cases.IndexOf(lc);
                // Each case is solved on its own, as its own load set.
                AnalysisResult u = FrameSolver.Run(model, LoadSet.ForCase(lc));
                for (int l = 0; l < res.Levels.Count; l++)
                {
                    ElfLevel lv = res.Levels[l];
                    double below = l == 0 ? baseZ : res.Levels[l - 1].Z;
                    double d0 = 0;
                    // Every node at the level is compared with every node at the level below that
                    // shares its plan position. Nodes not in the solution are skipped, and with no
                    // matching pair the drift stays 0.
                    foreach (Node top in model.Nodes)
                    {
                        if (Math.Abs(top.Position.Z - lv.Z) > 1e-3 || !u.NodeIndex.ContainsKey(top)) continue;
                        foreach (Node bot in model.Nodes)
                        {
                            if (Math.Abs(bot.Position.Z - below) > 1e-3 || !u.NodeIndex.ContainsKey(bot)) continue;
                            if (Math.Abs(bot.Position.X - top.Position.X) > gtol || Math.Abs(bot.Position.Y - top.Position.Y) > gtol) continue;
                            d0 = Math.Max(d0, Math.Abs(u.Displacement(top).U[d] - u.Displacement(bot).U[d]));
                        }
                    }
                    // Δ = Cd·δ/ρ/Ie. Cd = 4, δ = 5 mm, ρ = 1.3 and Ie = 1 give about 15.4 mm.
                    double drift = s.Cd * d0 / s.Rho / s.Ie;
                    // Per level and direction, the case with the larger drift (+e or −e) supplies
                    // the drift, the ratio and θ.
                    if (drift > lv.Drift[d])
                    {
                        lv.Drift[d] = drift;
                        lv.DriftRatio[d] = lv.Hsx > 0 ? drift / lv.Hsx : 0;
                        // θ = Px·Δ·Ie/(Vx·hsx·Cd), with the unscaled story shear; it is 0 when Vx
                        // or hsx is zero.
                        lv.Theta[d] = lv.Vx[d] > 0 && lv.Hsx > 0 ? lv.Px * drift * s.Ie / (lv.Vx[d] * lv.Hsx * s.Cd) : 0;
                    }
                    // The largest ratio is taken over all levels and both directions.
                    res.MaxDriftRatio = Math.Max(res.MaxDriftRatio, lv.DriftRatio[d]);
                }
            }

            res.Report = Report(model, res, mass.Name, modalPeriod);
            return res;
        }

        /// <summary>
        /// Returns the node's load for the case, creating it if absent, so callers add to it.
        /// </summary>
        private static NodalLoad LoadFor(Node n, int caseId)
        {
            NodalLoad l;
            if (!n.Loads.TryGetValue(caseId, out l)) n.Loads[caseId] = l = new NodalLoad();
            return l;
        }

        private static string Report(DrawingModel model, ElfResult res, string massName, bool modal)
        {
            SeismicSettings s = model.Seismic;
            double Ct, x;
            // Ct and x are read again from the settings, as in Generate.
            s.PeriodCoefficients(out Ct, out x);
            string[] dir = { "X", "Y" };
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("EQUIVALENT LATERAL FORCE PROCEDURE – ASCE 7-22 §12.8");
            sb.AppendLine(string.Format(
                "SDS = {0:0.###} g, SD1 = {1:0.###} g, S1 = {2:0.###} g, TL = {3:0.#} s;  R = {4:0.##}, Cd = {5:0.##}, Ie = {6:0.##}, ρ = {7:0.##}",
                s.SDS, s.SD1, s.S1, s.TL, s.R, s.Cd, s.Ie, s.Rho));
            sb.AppendLine(string.Format(
                "Effective seismic weight W = {0:0.##} kN (mass source: {1}, the weight above the base)", res.W, massName));
            sb.AppendLine(string.Format(
                "hn = {0:0.###} m;  Ta = Ct·hn^x = {1}·{0:0.###}^{2} = {3:0.####} s (§12.8.2.1);  Cu = {4:0.##} → Cu·Ta = {5:0.####} s",
                res.Hn, Ct, x, res.Ta, s.Cu, res.CuTa));
            for (int d = 0; d < 2; d++)
                sb.AppendLine(string.Format(
                    "{0}: {1};  {2};  V = Cs·W = {3:0.#####} × {4:0.##} = {5:0.##} kN;  k = {6:0.###}",
                    dir[d], modal && res.TModal[d] > 0
                        ? string.Format("modal T = {0:0.####} s → T = min(T, Cu·Ta) = {1:0.####} s", res.TModal[d], res.T[d])
                        : string.Format("T = Ta = {0:0.####} s", res.T[d]),
                    res.CsHow[d], res.Cs[d], res.W, res.V[d], res.K[d]));
            sb.AppendLine();
            sb.AppendLine("Vertical distribution (§12.8.3): Fx = Cvx·V, Cvx = wx·hx^k / Σ wi·hi^k" + (s.AccidentalTorsion ? "; accidental torsion Mta = Fx·0.05·B (§12.8.4.2)" : ""));
            sb.Append("Level z (m)   hx (m)   wx (kN)   Cvx X    Fx X (kN)   Vx X (kN)   Fx Y (kN)   Vx Y (kN)");
            sb.Append(s.AccidentalTorsion ? "   Mta X (kN·m)   Mta Y (kN·m)" : "");
            sb.AppendLine("   applied at");
            // Rows are printed top level first.
            for (int i = res.Levels.Count - 1; i >= 0; i--)
            {
                ElfLevel lv = res.Levels[i];
                double sum = 0;
                // Cvx is recomputed here with the X-direction k, matching the stored value.
                foreach (ElfLevel k in res.Levels) sum += k.Wx * Math.Pow(k.Hx, res.K[0]);
                sb.AppendLine(string.Format(
                    "{0,11:0.###}   {1,6:0.###}   {2,7:0.#}   {3,6:0.####}   {4,9:0.##}   {5,9:0.##}   {6,9:0.##}   {7,9:0.##}",
                    lv.Z, lv.Hx, lv.Wx, sum > 0 ? lv.Wx * Math.Pow(lv.Hx, res.K[0]) / sum : 0, lv.Fx[0], lv.Vx[0], lv.Fx[1], lv.Vx[1])
                    + (s.AccidentalTorsion ? string.Format("   {0,12:0.##}   {1,12:0.##}", lv.Mta[0], lv.Mta[1]) : "")
                    + "   " + (lv.Master ? "diaphragm master (CM)" : "nodes, by mass"));
            }
            sb.AppendLine();
            sb.AppendLine("Load cases: "
                + string.Join(", ", res.Cases.ConvertAll(delegate(LoadCase c) { return c.Name; }).ToArray())
                + " (seismic; forces × ρ"
                + (s.AccidentalTorsion ? "; +e / −e = the torsion with either sign" : "") + ").");
            sb.AppendLine("The ASCE 7-22 combinations add and subtract them: (1.2 + 0.2SDS)D ± E + L (+ 0.2S) and (0.9 − 0.2SDS)D ± E.");
            sb.AppendLine();
            sb.AppendLine(string.Format(
                "Story drifts (§12.8.6): Δ = Cd·δxe/Ie (δxe without ρ), allowable Δa = {0:0.###}·hsx;  stability θ = Px·Δ·Ie/(Vx·hsx·Cd) (§12.8.7), θmax = {1:0.###}",
                s.DriftLimit, Math.Min(0.25, 0.5 / s.Cd)));
            sb.AppendLine("Level z (m)   hsx (m)   Px (kN)   Δ X (mm)   Δ/hsx X    θ X      Δ Y (mm)   Δ/hsx Y    θ Y");
            // θmax = min(0.25, 0.5/Cd). Cd = 4 gives 0.125.
            double thetaMax = Math.Min(0.25, 0.5 / s.Cd);
            for (int i = res.Levels.Count - 1; i >= 0; i--)
            {
                ElfLevel lv = res.Levels[i];
                // " !" marks a drift ratio above the limit.
                Func<int, string> over = delegate(int d) { return lv.DriftRatio[d] > s.DriftLimit ? " !" : "  "; };
                sb.AppendLine(string.Format(
                    "{0,11:0.###}   {1,7:0.###}   {2,7:0.#}   {3,8:0.##}   {4,8:0.#####}{5}  {6,6:0.####}   {7,8:0.##}   {8,8:0.#####}{9}  {10,6:0.####}",
                    lv.Z, lv.Hsx, lv.Px, lv.Drift[0] * 1000, lv.DriftRatio[0], over(0), lv.Theta[0], lv.Drift[1] * 1000, lv.DriftRatio[1], over(1), lv.Theta[1]));
            }
            sb.AppendLine(string.Format(
                "Largest drift ratio {0:0.#####} {1} {2:0.###}{3}",
                res.MaxDriftRatio, res.MaxDriftRatio <= s.DriftLimit ? "≤" : ">", s.DriftLimit,
                res.Levels.Exists(delegate(ElfLevel l) { return l.Theta[0] > 0.10 || l.Theta[1] > 0.10; })
                    ? ";  θ > 0.10 somewhere: P-Δ must be included (§12.8.7) – turn P-Δ on." : ";  θ ≤ 0.10: P-Δ effects need not be considered (§12.8.7)."));
            if (res.Levels.Exists(delegate(ElfLevel l) { return l.Theta[0] > thetaMax || l.Theta[1] > thetaMax; }))
                sb.AppendLine(string.Format(
                    "θ > θmax = {0:0.###}: the structure is potentially unstable and must be redesigned (§12.8.7).", thetaMax));
            sb.AppendLine();
            sb.AppendLine("Notes: the torsional amplification Ax (§12.8.4.3) is taken as 1; the orthogonal 30 % rule (§12.5.3.1) is not applied to ELF; the ELF procedure is permitted for the structures of Table 12.6-1 – check its limits (height, irregularities, T < 3.5·TS).");
            return sb.ToString();
        }
    }

    /// <summary>Raised when an analysis cannot be carried out.</summary>
    public sealed class AnalysisException : Exception
    {
        public AnalysisException(string message) : base(message) { }
    }
}
