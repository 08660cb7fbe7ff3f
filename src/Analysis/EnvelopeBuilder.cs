/*
 * Collects, run by run, the largest and smallest element end forces, support reactions and node
 * displacements into one envelope. The first Add fixes the layout: the element list, the support
 * nodes, the node index and the sampling points. Each later run is mapped onto that layout through
 * each element's source member and position along it. When a run carries spectrum results, its
 * amplitudes widen the range equally up and down. Finish must come after at least one Add; it
 * wraps the collected ranges in a result that holds no real load vector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis
{
    /// <summary>
    /// Builds the MAXIMA/MINIMA envelope of a series of runs one at a time (Add…, then
    /// Finish()). It keeps no AnalysisResult, only the ranges of the element forces,
    /// reactions and displacements over the elements and nodes of the first run.
    /// </summary>
    public sealed class EnvelopeBuilder
    {
        /// <summary>The number of runs added to the envelope.</summary>
        public int Count { get; private set; }

        /// <summary>
        /// Everything below except _warnings and _nodeIndex is set from the first run; later runs
        /// are read against these lists.
        /// </summary>
        private readonly string _title;
        private EnvelopeData _env;
        private List<AnalysisElement> _elements;
        private List<Node> _reactionNodes;
        private Dictionary<Node, int> _nodeIndex = new Dictionary<Node, int>();
        private List<Point3D> _positions;
        private List<string> _warnings = new List<string>();
        private int _uLength, _freeDofs;

        public EnvelopeBuilder(string title)
        {
            _title = title;
        }

        /// <summary>Adds a combination run to the envelope.
        /// release = true frees the stiffness matrices of the elements after the first run;
        /// the default keeps them.</summary>
        public void Add(AnalysisResult r, bool release = false)
        {
            // 21 sampling points per element. X[p] = L·p/20, so an element of L = 6 has points 0.3
            // apart.
            int npts = 21;
            // The first run creates the range arrays; later runs only compare against them.
            if (Count == 0)
            {
                _env = new EnvelopeData();
                _elements = new List<AnalysisElement>(r.Elements);
                _reactionNodes = new List<Node>(r.Reactions.Keys);
                foreach (KeyValuePair<Node, int> kvp in r.NodeIndex) _nodeIndex[kvp.Key] = kvp.Value;
                _positions = new List<Point3D>(r.NodePositions);
                _uLength = r.U.Length;
                _freeDofs = r.FreeDofs;
                foreach (AnalysisElement e in _elements)
                {
                    EnvelopeElement env = new EnvelopeElement { Element = e };
                    env.X = new double[npts];
                    env.Max = new double[6, npts];
                    env.Min = new double[6, npts];
                    env.MaxAt = new int[6, npts];
                    env.MinAt = new int[6, npts];
                    for (int i = 0; i < 6; i++)
                        for (int p = 0; p < npts; p++)
                        {
                            // These starting values make the first comparison at each point always
                            // replace them.
                            env.Max[i, p] = double.MinValue;
                            env.Min[i, p] = double.MaxValue;
                        }
                    for (int p = 0; p < npts; p++) env.X[p] = e.L * p / (npts - 1);
                    _env.Elements.Add(env);
                }
                foreach (Node n in _reactionNodes) _env.Reactions[n] = new ReactionRange();
                foreach (Node n in _nodeIndex.Keys) _env.Displacements[n] = new DisplacementRange();
            }

            _env.Sources.Add(r.Title);
            // On the first run the stored elements are the run's own elements, so no member lookup
            // is needed.
            Dictionary<Member, List<AnalysisElement>> parts = Count == 0 ? null : Envelope.ElementsByMember(r);
            bool dyn = r.Spectrum.Count > 0;

            foreach (EnvelopeElement env in _env.Elements)
            {
                AnalysisElement e = env.Element;
                for (int p = 0; p < npts; p++)
                {
                    // t is the position along the source member, between the element's T0 and T1.
                    // For example, T0 = 0.25, T1 = 0.5 and p = 10 give t = 0.375.
                    double t = e.T0 + (e.T1 - e.T0) * p / (npts - 1);
                    AnalysisElement ae;
                    double x;
                    if (Count == 0) { ae = e; x = env.X[p]; }
                    else
                    {
                        // The two flags mark the element's end points, so Locate can treat those
                        // positions as ends.
                        ElementPoint ep = Envelope.Locate(parts, e.Source, t, p == 0, p == npts - 1);
                        ae = ep.Element; x = ep.X;
                    }
                    // A point with no matching element in this run keeps its earlier range.
                    if (ae == null) continue;
                    for (int i = 0; i < 6; i++)
                    {
                        double f = ae.Force((EndForce)i, x);
                        // The spectrum amplitude is added for the maximum and subtracted for the
                        // minimum. f = 10 and ag = 3 give a candidate maximum of 13 and a minimum
                        // of 7.
                        double ag = dyn ? r.SpectrumForce(e.Source, t, i) : 0;
                        // MaxAt and MinAt store Count, which during Add is the zero-based index of
                        // this run in Sources.
                        if (f + ag > env.Max[i, p]) { env.Max[i, p] = f + ag; env.MaxAt[i, p] = Count; }
                        if (f - ag < env.Min[i, p]) { env.Min[i, p] = f - ag; env.MinAt[i, p] = Count; }
                    }
                }
            }
            foreach (Node n in _reactionNodes)
            {
                ReactionRange rr = _env.Reactions[n];
                Reaction reaction;
                // A support node missing from this run's reactions counts as all six components
                // zero.
                double[] v = r.Reactions.TryGetValue(n, out reaction) ? reaction.R : new double[6];
                for (int i = 0; i < 6; i++)
                {
                    double ag = dyn ? r.SpectrumReaction(n, i) : 0;
                    // On the first run the range is set outright instead of compared with its
                    // starting values.
                    if (Count == 0 || v[i] + ag > rr.Max[i]) rr.Max[i] = v[i] + ag;
                    if (Count == 0 || v[i] - ag < rr.Min[i]) rr.Min[i] = v[i] - ag;
                }
            }
            foreach (Node n in _nodeIndex.Keys)
            {
                DisplacementRange dr = _env.Displacements[n];
                // Only the first three components of U are enveloped.
                NodeDisplacement d = r.Displacement(n);
                for (int i = 0; i < 3; i++)
                {
                    double ag = dyn ? r.SpectrumDisplacement(n, i) : 0;
                    if (Count == 0 || d.U[i] + ag > dr.Max[i]) dr.Max[i] = d.U[i] + ag;
                    if (Count == 0 || d.U[i] - ag < dr.Min[i]) dr.Min[i] = d.U[i] - ag;
                }
            }
            // Warnings are kept once each, in the order they first appear.
            foreach (string w in r.Warnings)
                if (!_warnings.Contains(w)) _warnings.Add(w);

            // Matrices are released only once, after the first run, on the elements this builder
            // holds.
            if (Count == 0 && release)
                foreach (AnalysisElement e in _elements) e.ReleaseMatrices();
            // Count goes up last, so every step above saw the index of the current run.
            Count++;
        }

        /// <summary>
        /// Builds the AnalysisResult around the EnvelopeData (or null when no run
        /// was added). Loads carries only the title; U is a zero vector of the runs' length.
        /// </summary>
        public AnalysisResult Finish()
        {
            // With no runs there is no layout to return.
            if (Count == 0) return null;
            AnalysisResult env = new AnalysisResult();
            env.Envelope = _env;
            env.Loads = new LoadSet();
            env.Loads.Name = _title;
            env.Elements.AddRange(_elements);
            foreach (KeyValuePair<Node, int> kvp in _nodeIndex) env.NodeIndex[kvp.Key] = kvp.Value;
            env.NodePositions.AddRange(_positions);
            // U has the length of the first run's vector but stays all zero; the ranges live only
            // in Envelope.
            env.U = new double[_uLength];
            env.Warnings.AddRange(_warnings);
            env.FreeDofs = _freeDofs;
            return env;
        }
    }
}
