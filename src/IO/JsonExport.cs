/*
 * Builds the exchange JSON text. ExchangeJson assembles a tree of JsonObject nodes and
 * List<object> arrays for the header, units, nodes, materials, sections, members, load cases,
 * combinations and single-case results. It then hands the root to Write, which renders it as
 * indented text. MemberJson, LoadCaseJson and ResultJson each build one entry. Unlike the
 * workbook, all values stay in model units with no display conversion, keys keep their insertion
 * order, and any key whose value is null is left out of the output.
 */
using System.Text;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.IO
{
    /// <summary>Minimal in-memory JSON document tree used by the exchange writers.</summary>
    internal sealed class JsonObject : System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>
    {
        /// <summary>
        /// JsonObject is a plain list, so keys keep their insertion order and a repeated key is not
        /// merged: it would be written twice.
        /// </summary>
        public void Add(string key, object value) =>
            Add(new System.Collections.Generic.KeyValuePair<string, object>(key, value));
    }

    public static partial class ResultsExport
    {
        #region Exchange JSON
        /// <summary>
        /// Write treats only List&lt;object&gt; as an array, so points and arrays are copied into
        /// one; a bare double[] would fall through to Write's quoted ToString fallback.
        /// </summary>
        private static System.Collections.Generic.List<object> Vec(Point3D p) =>
            new System.Collections.Generic.List<object> { p.X, p.Y, p.Z };

        private static System.Collections.Generic.List<object> Arr(double[] a)
        {
            var list = new System.Collections.Generic.List<object>();
            foreach (double x in a) list.Add(x);
            return list;
        }

        /// <summary>
        /// The same copy for flag arrays such as Node.Fix, which come out as true/false literals.
        /// </summary>
        private static System.Collections.Generic.List<object> Arr(bool[] a)
        {
            var list = new System.Collections.Generic.List<object>();
            foreach (bool x in a) list.Add(x);
            return list;
        }

        /// <summary>
        /// Writes the whole model — geometry, materials, sections, released/splint members with full arc
        /// samples, supports, loads, combinations — plus the given results, as a human-readable JSON
        /// document: All quantities are in the model's
        /// base units (kN, m, rad, °C, kN/m2 for stresses); the program version and the author are
        /// recorded in the header. The file is meant as the exchange format.
        /// </summary>
        public static string ExchangeJson(DrawingModel model,
            System.Collections.Generic.IReadOnlyList<AnalysisResult> results)
        {
            var root = new JsonObject();
            root.Add("format", "FrameCraft3D exchange");
            root.Add("formatVersion", 1);
            root.Add("program", "SOLLAVIK.Frame 3D " + AppInfo.Version);
            root.Add("author", AppInfo.Author + ", " + AppInfo.Institution);
            root.Add("contact", AppInfo.Contact);
            root.Add("license", AppInfo.License);
            // The units are fixed strings, and every number below is written straight from the
            // model without DisplayUnits, so these labels hold only while the model stores these
            // base units.
            var u = new JsonObject();
            u.Add("force", "kN"); u.Add("length", "m"); u.Add("stress", "kN/m2");
            u.Add("rotation", "rad"); u.Add("temperature", "°C");
            root.Add("units", u);
            root.Add("conventions", "Global Z up; 6 values per node in the order Ux, Uy, Uz, Rx, Ry, Rz "
                + "(right-hand rule). Member local x from node 1 to node 2; localY / localZ are given per "
                + "member (Izz = bending about local z, the section's major axis; Iyy about local y). "
                + "Member forces N, Vy, Vz, T, My, Mz in local axes: N > 0 tension, Mz > 0 tension on the "
                + "−y face, My > 0 tension on the +z face. Loads in 'global' or 'local' axes; "
                + "distributed-load positions are fractions of the member length.");
            root.Add("secondOrder", model.PDelta);

            // nodes
            var nodes = new System.Collections.Generic.List<object>();
            foreach (Node n in model.Nodes)
            {
                var o = new JsonObject();
                o.Add("id", n.Id); o.Add("x", n.X); o.Add("y", n.Y); o.Add("z", n.Z);
                o.Add("fix", Arr(n.Fix));
                // A node without a spring gets null here, so the spring key is omitted rather than
                // written as null.
                o.Add("spring", n.HasSpring ? Arr(n.Spring) : null);
                nodes.Add(o);
            }
            root.Add("nodes", nodes);

            // materials
            var mats = new System.Collections.Generic.List<object>();
            foreach (Material m in model.Materials)
            {
                var o = new JsonObject();
                o.Add("id", m.Id); o.Add("name", m.Name); o.Add("type", m.Type.ToString());
                o.Add("E", m.E); o.Add("G", m.G); o.Add("nu", m.Nu); o.Add("unitWeight", m.UnitWeight); o.Add("alpha", m.Alpha);
                mats.Add(o);
            }
            root.Add("materials", mats);

            // sections
            var secs = new System.Collections.Generic.List<object>();
            foreach (Section s in model.Sections)
            {
                var o = new JsonObject();
                o.Add("id", s.Id); o.Add("name", s.Name); o.Add("shape", s.Shape.ToString());
                o.Add("materialId", s.MaterialId);
                // Imajor is written as Izz and Iminor as Iyy, matching the conventions text above.
                o.Add("A", s.A); o.Add("Izz", s.Imajor); o.Add("Iyy", s.Iminor); o.Add("J", s.J);
                o.Add("depth", s.Depth); o.Add("width", s.Width);
                secs.Add(o);
            }
            root.Add("sections", secs);

            // members
            var mems = new System.Collections.Generic.List<object>();
            foreach (Member m in model.Members())
                mems.Add(MemberJson(model, m));
            root.Add("members", mems);

            // loads
            var cases = new System.Collections.Generic.List<object>();
            // Load cases and combinations are written in model order; a combination term refers to
            // its case only by CaseId.
            foreach (LoadCase c in model.LoadCases) cases.Add(LoadCaseJson(model, c));
            root.Add("loadCases", cases);
            var combs = new System.Collections.Generic.List<object>();
            foreach (LoadCombination cb in model.Combinations)
            {
                var o = new JsonObject();
                o.Add("id", cb.Id); o.Add("name", cb.Name); o.Add("type", cb.Type.ToString());
                var terms = new System.Collections.Generic.List<object>();
                foreach (CombinationTerm t in cb.Terms)
                {
                    var to = new JsonObject(); to.Add("case", t.CaseId); to.Add("factor", t.Factor);
                    terms.Add(to);
                }
                o.Add("terms", terms);
                combs.Add(o);
            }
            root.Add("combinations", combs);

            // results
            if (results != null)
            {
                // Envelope results are skipped. When results is null, the results key is omitted
                // entirely, whereas an empty collection writes [].
                var rs = new System.Collections.Generic.List<object>();
                foreach (AnalysisResult r in results)
                    if (r.Envelope == null) rs.Add(ResultJson(model, r));
                root.Add("results", rs);
            }

            // The whole document is built in memory and returned as one string.
            var sb = new StringBuilder();
            Write(sb, root, 0);
            return sb.ToString();
        }

        /// <summary>
        /// Describes one member: its connectivity, its section and material properties, its local
        /// axes, releases and end springs and, for curved members, sampled geometry.
        /// </summary>
        private static JsonObject MemberJson(DrawingModel model, Member m)
        {
            Section sec = model.GetSection(m.SectionId);
            Material mat = model.MaterialOf(m);
            var o = new JsonObject();
            o.Add("id", m.Id); o.Add("type", m.Type);
            o.Add("n1", m.N1.Id); o.Add("n2", m.N2.Id);
            o.Add("length", m.Length);
            o.Add("sectionId", m.SectionId);
            o.Add("betaDeg", m.BetaDeg);
            // The local axes are taken once, at mid-length (fraction 0.5).
            Frame3 a = m.LocalAxesAt(0.5);
            o.Add("localY", Vec(a.Ey)); o.Add("localZ", Vec(a.Ez));
            // Boxing a double? that holds a value gives a plain boxed double, which Write prints;
            // a missing material or section gives null, and the key disappears from the output.
            o.Add("E", mat != null ? mat.E : (double?)null);
            o.Add("G", mat != null ? mat.G : (double?)null);
            o.Add("A", sec != null ? sec.A : (double?)null);
            o.Add("Izz", sec != null ? sec.Imajor : (double?)null);
            o.Add("Iyy", sec != null ? sec.Iminor : (double?)null);
            o.Add("J", sec != null ? sec.J : (double?)null);
            o.Add("truss", m.Kind == LineElementKind.Truss);
            o.Add("group", GroupOrNull(m));
            var rel = new JsonObject();
            rel.Add("order", "N, Vy, Vz, T, My, Mz");
            rel.Add("start", Arr(m.ReleaseI)); rel.Add("end", Arr(m.ReleaseJ));
            // The release block, with its order string, is written only when either end has a
            // release, and it then carries all six flags for each end.
            o.Add("release", (m.HasReleaseAtStart || m.HasReleaseAtEnd) ? rel : null);
            bool sp = false;
            // endSpring appears only if some end stiffness is positive; zero or negative values
            // alone leave the key out.
            for (int i = 0; i < 6; i++) if (m.SpringI[i] > 0 || m.SpringJ[i] > 0) sp = true;
            if (sp)
            {
                var sj = new JsonObject(); sj.Add("start", Arr(m.SpringI)); sj.Add("end", Arr(m.SpringJ));
                o.Add("endSpring", sj);
            }
            if (m is ArcElement arc) o.Add("riseOverChord", arc.Bulge);
            if (m is CurveMember cm)
            {
                o.Add("planeNormal", Vec(cm.PlaneNormal));
                var pts = new System.Collections.Generic.List<object>();
                // Curved members get 17 points at fractions 0, 1/16, … 1, both ends included, so a
                // reader can rebuild the shape without the curve formula.
                for (int i = 0; i <= 16; i++) pts.Add(Vec(m.PointAtFraction(i / 16.0)));
                o.Add("points", pts);
            }
            return o;
        }

        /// <summary>
        /// Writes one load case; only nodes and members with a non-zero load in that case appear.
        /// </summary>
        private static JsonObject LoadCaseJson(DrawingModel model, LoadCase c)
        {
            var o = new JsonObject();
            o.Add("id", c.Id); o.Add("name", c.Name); o.Add("type", c.Type.ToString());
            o.Add("selfWeightFactor", c.SelfWeight);
            var nl = new System.Collections.Generic.List<object>();
            foreach (Node n in model.Nodes)
            {
                NodalLoad l = n.LoadOf(c.Id);
                // Zero loads are skipped, so an unloaded node adds no entry; the force and
                // settlement arrays go out as stored.
                if (l.IsZero) continue;
                var e = new JsonObject(); e.Add("node", n.Id); e.Add("force", Arr(l.F)); e.Add("settlement", Arr(l.D));
                nl.Add(e);
            }
            o.Add("nodal", nl);
            var ml = new System.Collections.Generic.List<object>();
            foreach (Member m in model.Members())
            {
                MemberLoad l = m.LoadOf(c.Id);
                if (l.IsZero) continue;
                var e = new JsonObject(); e.Add("member", m.Id);
                // distributed loads may sit at fractional positions, so every patch is exported exactly
                var pd = new System.Collections.Generic.List<object>();
                foreach (DistributedPatch p in l.AllPatches())
                {
                    var d = new JsonObject();
                    // The axes are lowercased enum names, which the conventions text gives as
                    // 'global' or 'local'; start and end are fractions of the member length.
                    d.Add("axes", p.Axes.ToString().ToLowerInvariant());
                    d.Add("start", p.Start); d.Add("end", p.End);
                    d.Add("w1", Vec(p.W1)); d.Add("w2", Vec(p.W2));
                    pd.Add(d);
                }
                e.Add("distributed", pd);
                var pp = new System.Collections.Generic.List<object>();
                foreach (MemberPointLoad p in l.Points)
                {
                    var d = new JsonObject();
                    d.Add("axes", p.Axes.ToString().ToLowerInvariant());
                    d.Add("position", p.Position); d.Add("force", Vec(p.Force)); d.Add("moment", Vec(p.Moment));
                    pp.Add(d);
                }
                e.Add("point", pp);
                // The temperature change and the two gradients are written for every loaded
                // member, zero values included.
                e.Add("deltaT", l.DeltaT); e.Add("deltaTGradientY", l.DeltaTGradient); e.Add("deltaTGradientZ", l.DeltaTGradientZ);
                ml.Add(e);
            }
            o.Add("member", ml);
            return o;
        }

        /// <summary>
        /// Serialises one single-case result in model units.
        /// </summary>
        private static JsonObject ResultJson(DrawingModel model, AnalysisResult r)
        {
            var o = new JsonObject();
            o.Add("name", r.Title);
            // Only ids are written; a result with neither a combination nor a case gets both keys
            // omitted.
            object cmb = null, cse = null;
            if (r.Loads != null && r.Loads.Combination != null) cmb = r.Loads.Combination.Id;
            if (r.Loads != null && r.Loads.Case != null) cse = r.Loads.Case.Id;
            o.Add("combination", cmb); o.Add("loadCase", cse);
            var disp = new System.Collections.Generic.List<object>();
            foreach (Node n in model.Nodes)
            {
                // Each node gets its full six-value vector U, in the order stated in the
                // conventions.
                var e = new JsonObject(); e.Add("node", n.Id); e.Add("u", Arr(r.Displacement(n).U));
                disp.Add(e);
            }
            o.Add("displacements", disp);
            var rea = new System.Collections.Generic.List<object>();
            foreach (System.Collections.Generic.KeyValuePair<Node, Reaction> kv in r.Reactions)
            {
                var e = new JsonObject(); e.Add("node", kv.Key.Id);
                e.Add("r", Arr(kv.Value.R));
                rea.Add(e);
            }
            o.Add("reactions", rea);
            var fc = new System.Collections.Generic.List<object>();
            foreach (Member m in model.Members())
            {
                var e = new JsonObject(); e.Add("member", m.Id);
                var sec = new System.Collections.Generic.List<object>();
                // Uses the same 11 stations as the workbook, t = 0.0 to 1.0 in steps of 0.1,
                // sampled through At, with the ForceNames entries as keys.
                for (int s = 0; s < Stations; s++)
                {
                    double t = s / 10.0;
                    var st = new JsonObject(); st.Add("t", t);
                    double[] f = At(r, m, t);
                    for (int i = 0; i < 6; i++) st.Add(ForceNames[i], f[i]);
                    sec.Add(st);
                }
                e.Add("stations", sec);
                fc.Add(e);
            }
            o.Add("memberForces", fc);
            return o;
        }
        #endregion
    }
}
