/*
 * Turns an analysed model into an in-memory workbook in the current display units. At samples the
 * six member forces of a member at any fraction of its length by finding the analysis piece that
 * covers that fraction. Workbook calls At for every station and uses the small conversion and text
 * helpers for each cell. Sheets are added in a fixed order: Info, Nodes, Members, then the three
 * sheets shared by all single-case results, then one sheet per envelope result. Workbook only
 * reads the model and the results, and returns the XlsxWriter holding every sheet's rows.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.IO
{
    /// <summary>
    /// Export of results and of the whole model, in the units of the chosen display system.
    ///  * an Excel workbook (xlsx) with one sheet per result set (INFO, NODES, MEMBERS, DISPLACEMENTS,
    ///    REACTIONS, MEMBER FORCES, or one sheet per requested result of an envelope);
    ///  * a JSON exchange file with the complete model plus results.
    /// Conventions: global +Z up; rotations and moments with the right-hand rule about their global
    /// axis; member forces in the member's local axes (x along the member as modelled, y the section
    /// depth, z = x × y), with axial force defined positive for tension, Myy and Mzz positive tension
    /// on the local +z and local −y faces, Vz = −My', Vy = +Mz'.
    /// </summary>
    public static partial class ResultsExport
    {
        /// <summary>Stations at which member forces are tabulated.</summary>
        public const int Stations = 11;

        /// <summary>Member forces of a member at a fraction of its length (N, Vy, Vz, T, My, Mz;
        /// model units), piecewise over the analysis output pieces of the member.</summary>
        public static double[] At(AnalysisResult r, Member m, double t)
        {
            // Gathers every analysis piece produced from this member; a member may give several
            // pieces, each covering the fraction range T0..T1 of its length.
            var pieces = new System.Collections.Generic.List<AnalysisElement>();
            foreach (AnalysisElement a in r.Elements)
                if (a.Source == m) pieces.Add(a);
            // A stable sort by starting fraction lets the search below meet the pieces in order
            // along the member; pieces with equal T0 keep their order from r.Elements.
            ListUtil.StableSort(pieces, (a, b) => a.T0.CompareTo(b.T0));
            var f = new double[6];
            // A member with no analysis pieces in this result gets six zeros rather than an error.
            if (pieces.Count == 0) return f;
            AnalysisElement e = null;
            // The first piece whose range contains t, within a 1e-12 tolerance, wins. At a shared
            // boundary, such as t = 0.5 between pieces 0–0.5 and 0.5–1, the earlier piece is used,
            // so the value is that piece's end force.
            foreach (AnalysisElement a in pieces)
                if (t >= a.T0 - 1e-12 && t <= a.T1 + 1e-12) { e = a; break; }
            // If t lies outside every piece, the nearest end piece is taken: the first piece when
            // t is at or before its start, otherwise the last piece.
            if (e == null) e = t <= pieces[0].T0 ? pieces[0] : pieces[pieces.Count - 1];
            // Converts the member fraction into a distance along the chosen piece. Example: T0 =
            // 0.5, T1 = 1.0, L = 2.5 and t = 0.7 give 0.2 / 0.5 = 0.4, so xl = 1.0. The clamp
            // keeps a tolerance overshoot inside 0..L, and a piece with T1 ≤ T0 is sampled at its
            // start.
            double xl = e.T1 > e.T0 ? System.Math.Clamp((t - e.T0) / (e.T1 - e.T0), 0.0, 1.0) * e.L : 0.0;
            // The index is cast to EndForce, so f follows that enum's order; the summary and
            // ForceNames read it as N, Vy, Vz, T, My, Mz.
            for (int i = 0; i < 6; i++) f[i] = e.Force((EndForce)i, xl);
            return f;
        }

        // model→display conversions
        private static double OL(double v) => DisplayUnits.Out(v, UnitKind.Length);
        private static double OF(double v) => DisplayUnits.Out(v, UnitKind.Force);
        private static double OM(double v) => DisplayUnits.Out(v, UnitKind.Moment);
        /// <summary>
        /// Picks the unit by position in a six-value set: indices 0–2 are forces and 3–5 are
        /// moments, so O6(v, 4) converts My as a moment.
        /// </summary>
        private static double O6(double v, int i) => i < 3 ? OF(v) : OM(v);

        private static readonly string[] ForceNames = { "N", "Vy", "Vz", "T", "My", "Mz" };
        private static readonly string[] ReactionNames = { "Fx", "Fy", "Fz", "Mx", "My", "Mz" };
        /// <summary>
        /// Degree-of-freedom names in the order of Node.Fix, used only by FixText.
        /// </summary>
        private static readonly string[] DofNames = { "ux", "uy", "uz", "rx", "ry", "rz" };
        /// <summary>
        /// An empty group becomes null, which Write leaves out of JSON objects instead of writing
        /// an empty string.
        /// </summary>
        private static string GroupOrNull(Member m) => m.Group.Length > 0 ? m.Group : null;
        /// <summary>
        /// Lists the fixed directions by name. For example, Fix = {true, true, true, false, false,
        /// false} gives "ux uy uz", and a node with nothing fixed gives null.
        /// </summary>
        private static string FixText(Node n)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < 6; i++) if (n.Fix[i]) sb.Append(sb.Length > 0 ? " " : "").Append(DofNames[i]);
            return sb.Length > 0 ? sb.ToString() : null;
        }

        #region XLSX
        /// <summary>
        /// Builds the workbook for a model and a list of result sets. Single-case results get sheets
        /// DISPLACEMENTS, REACTIONS and MEMBER FORCES (named by the title); envelope results get one
        /// sheet per block with the requested outputs (max/min per station, node by node).
        /// </summary>
        public static XlsxWriter Workbook(DrawingModel model,
            System.Collections.Generic.IReadOnlyList<AnalysisResult> sets, string title)
        {
            var wb = new XlsxWriter();
            // The unit symbols are read once, for the headers only; the numeric cells are
            // converted separately through OL, OF and OM, so both rely on the same current display
            // system.
            string ul = DisplayUnits.Sym(UnitKind.Length), uf = DisplayUnits.Sym(UnitKind.Force),
                   um = DisplayUnits.Sym(UnitKind.Moment);
            // Result sets are split by index and keep their given order. Sets without envelope
            // data are tabulated together on shared sheets, and each envelope gets a sheet of its
            // own.
            var singles = new System.Collections.Generic.List<int>();
            var envelopes = new System.Collections.Generic.List<int>();
            for (int k = 0; k < sets.Count; k++)
            {
                if (sets[k].Envelope == null) singles.Add(k); else envelopes.Add(k);
            }

            // INFO
            var info = new System.Collections.Generic.List<object[]>();
            info.Add(new object[] { "Item", "Value" });
            info.Add(new object[] { "Program", "SOLLAVIK.Frame 3D " + AppInfo.Version });
            info.Add(new object[] { "Author", AppInfo.Author + ", " + AppInfo.Institution + " – " + AppInfo.License.ToLowerInvariant() });
            info.Add(new object[] { "Contact", AppInfo.Contact });
            info.Add(new object[] { "Model", title });
            info.Add(new object[] { "Written", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") });
            info.Add(new object[] { "Units", DisplayUnits.Shown + "  (length " + ul + ", force " + uf + ", moment " + um + "; rotations in rad)" });
            info.Add(new object[] { "Axes", "Global Z up; rotations, moments and reactions by the right-hand rule. Member forces in local axes (x along the member, y = section depth, z = x × y)." });
            info.Add(new object[] { "Sign conventions", "N > 0 tension; Mz > 0 tension on the local −y face; My > 0 tension on the local +z face; Vy = dMz/dx; Vz = −dMy/dx" });
            info.Add(new object[] { "Analysis", model.PDelta ? "second-order (P-Δ)" : "first-order" });
            foreach (var r in sets)
            {
                // A combination result is labelled through its combination and the model's load
                // cases; any other result, envelopes included, is labelled by its title.
                bool cmb = r.Loads != null && r.Loads.Combination != null;
                info.Add(new object[] { "Result set",
                    cmb ? r.Loads.Combination.Label(model.LoadCases) : r.Title });
            }
            wb.AddSheet("Info", info);

            // NODES and MEMBERS
            var nodes = new System.Collections.Generic.List<object[]>();
            nodes.Add(new object[] { "Node", "X [" + ul + "]", "Y [" + ul + "]", "Z [" + ul + "]",
                "Support", "Fixed directions", "Remark" });
            // Coordinates are converted into display length; the spring remark is the only extra
            // flag written per node.
            foreach (Node n in model.Nodes)
                nodes.Add(new object[] { n.Id, OL(n.X), OL(n.Y), OL(n.Z),
                    SupportTypes.Text(n.Support), FixText(n), n.HasSpring ? "spring support" : null });
            wb.AddSheet("Nodes", nodes);

            var mem = new System.Collections.Generic.List<object[]>();
            mem.Add(new object[] { "Member", "Type", "Kind", "Node 1", "Node 2", "Length [" + ul + "]",
                "Section", "Material", "β [deg]", "Group" });
            // Section and material lookups may return null; the name cells are then left null
            // rather than failing.
            foreach (Member m in model.Members())
            {
                var sec = model.GetSection(m.SectionId);
                var mat = model.MaterialOf(m);
                // Length is converted into display units, while β is written in degrees as stored.
                mem.Add(new object[] { m.Id, m.Type, ElementKindText.Of(m.Kind), m.N1.Id, m.N2.Id,
                    OL(m.Length), sec != null ? sec.Name : null, mat != null ? mat.Name : null,
                    m.BetaDeg, GroupOrNull(m) });
            }
            wb.AddSheet("Members", mem);

            // single-case results
            if (singles.Count > 0)
            {
                // All single-case results share these three tables, and the first column of each
                // row holds the result title. The sheets are added only when at least one such
                // result exists.
                var disp = new System.Collections.Generic.List<object[]>();
                disp.Add(new object[] { "Result set", "Node", "Ux [" + ul + "]", "Uy [" + ul + "]", "Uz [" + ul + "]",
                    "Rx [rad]", "Ry [rad]", "Rz [rad]" });
                var rea = new System.Collections.Generic.List<object[]>();
                rea.Add(new object[] { "Result set", "Node", "Fx [" + uf + "]", "Fy [" + uf + "]", "Fz [" + uf + "]",
                    "Mx [" + um + "]", "My [" + um + "]", "Mz [" + um + "]" });
                var fc = new System.Collections.Generic.List<object[]>();
                fc.Add(new object[] { "Result set", "Member", "Group", "Station (fraction)", "x [" + ul + "]",
                    "N [" + uf + "]", "Vy [" + uf + "]", "Vz [" + uf + "]", "T [" + um + "]",
                    "My [" + um + "]", "Mz [" + um + "]" });
                foreach (int s in singles)
                {
                    AnalysisResult r = sets[s];
                    foreach (Node n in model.Nodes)
                    {
                        // Every model node gets one row per result. Translations are converted
                        // into display length, while rotations stay in radians, as the header
                        // states.
                        NodeDisplacement d = r.Displacement(n);
                        disp.Add(new object[] { r.Title, n.Id, OL(d.Ux), OL(d.Uy), OL(d.Uz),
                            d.Rx, d.Ry, d.Rz });
                    }
                    // Only nodes present in the result's reaction map get rows, in that map's
                    // enumeration order.
                    foreach (System.Collections.Generic.KeyValuePair<Node, Reaction> kv in r.Reactions)
                        rea.Add(new object[] { r.Title, kv.Key.Id, OF(kv.Value.Fx), OF(kv.Value.Fy), OF(kv.Value.Fz),
                            OM(kv.Value.Mx), OM(kv.Value.My), OM(kv.Value.Mz) });
                    foreach (Member m in model.Members())
                        for (int s2 = 0; s2 < Stations; s2++)
                        {
                            // With Stations = 11, s2 / 10.0 steps through 0.0, 0.1, … 1.0. The
                            // divisor and the constant must change together, or the last station
                            // no longer falls on the member end.
                            double t = s2 / 10.0;
                            double[] f = At(r, m, t);
                            // x is the fraction times the member's full length; for example, t =
                            // 0.3 on a 6 m member gives 1.8 m before conversion. f[0..2] are
                            // converted as forces and f[3..5] as moments.
                            fc.Add(new object[] { r.Title, m.Id, GroupOrNull(m), t, OL(t * m.Length),
                                OF(f[0]), OF(f[1]), OF(f[2]), OM(f[3]), OM(f[4]), OM(f[5]) });
                        }
                }
                wb.AddSheet("Displacements", disp);
                wb.AddSheet("Reactions", rea);
                wb.AddSheet("Member forces", fc);
            }

            // envelope blocks
            foreach (int s in envelopes)
            {
                AnalysisResult r = sets[s];
                // Each envelope result carries its own per-piece station arrays, plus the Sources
                // list that its MaxAt and MinAt indices refer to.
                EnvelopeData e = r.Envelope;
                var rows = new System.Collections.Generic.List<object[]>();
                var hdr = new System.Collections.Generic.List<object>
                    { "Member", "Group", "Station (fraction)" };
                // The header has a max and a min column for each force component, with the unit
                // written only on the max column; the last two columns name the sources of the Mz
                // extremes.
                for (int k = 0; k < 6; k++)
                {
                    string u = k < 3 ? uf : um;
                    hdr.Add(ForceNames[k] + " max [" + u + "]"); hdr.Add(ForceNames[k] + " min");
                }
                hdr.Add("Mz max from"); hdr.Add("Mz min from");
                rows.Add(hdr.ToArray());
                // Rows follow the envelope's pieces, not the model members, so a member split into
                // several pieces gives several runs of rows.
                foreach (EnvelopeElement ee in e.Elements)
                {
                    for (int i = 0; i < ee.X.Length; i += 2)  // one row every two stations keeps the sheet light
                    {
                        Member m = ee.Element.Source;
                        // Maps station i of a piece back to a member fraction. Example: T0 = 0, T1
                        // = 0.5, X.Length = 11 and i = 4 give t = 0.2. With an odd station count,
                        // the step of two still reaches the last station.
                        double t = ee.Element.T0 + (ee.Element.T1 - ee.Element.T0) * i / (ee.X.Length - 1);
                        var row = new System.Collections.Generic.List<object> { m.Id, GroupOrNull(m), t };
                        for (int k = 0; k < 6; k++)
                        {
                            row.Add(O6(ee.Max[k, i], k));
                            row.Add(O6(ee.Min[k, i], k));
                        }
                        // MaxAt and MinAt hold, for each component and station, an index into
                        // e.Sources; row 5 is Mz, so these cells name the entries that produced
                        // the Mz extremes.
                        row.Add(e.Sources[ee.MaxAt[5, i]]);
                        row.Add(e.Sources[ee.MinAt[5, i]]);
                        rows.Add(row.ToArray());
                    }
                }
                // An empty row separates the force block from the reaction block on the same
                // sheet.
                rows.Add(new object[] { });
                // The two nulls after the label pad the Group and Station columns, so Fx max lines
                // up under N max.
                var rh = new System.Collections.Generic.List<object> { "Reactions", null, null };
                for (int k = 0; k < 6; k++) { rh.Add(ReactionNames[k] + " max"); rh.Add(ReactionNames[k] + " min"); }
                rows.Add(rh.ToArray());
                foreach (System.Collections.Generic.KeyValuePair<Node, ReactionRange> kv in e.Reactions)
                {
                    var row = new System.Collections.Generic.List<object> { "node " + kv.Key.Id, null, null };
                    for (int k = 0; k < 6; k++) { row.Add(O6(kv.Value.Max[k], k)); row.Add(O6(kv.Value.Min[k], k)); }
                    rows.Add(row.ToArray());
                }
                // The sheet name is the title shortened by the two replacements; a title without
                // those substrings is used unchanged.
                wb.AddSheet(r.Title.Replace("Envelope – ", "Env ").Replace(" combinations", ""), rows);
            }
            return wb;
        }
        #endregion
    }
}
