/*
 * Designs the steel base plates entered in the model and proposes new ones from the column profile
 * at each supported node. Run walks the model's plates and sends each one to the private Design.
 * Design rejects unsupported cases one by one, gathers the analysis runs of the right kind and
 * turns each run's support reaction into base forces, adding four sign cases when a spectrum is
 * present. It checks those forces against a context built once per plate, then puts the kept
 * checks into report order. Bearing and PlateMoment give the code capacities, each with a worked
 * formula text for the report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// Base-plate design after AISC Design Guide 1, with ECP 205 (2026, 2007, 2001) or AISC 360: the plate sizing,
    /// the support reactions per combination, the concrete bearing and the plate flexure.
    /// </summary>
    public static partial class BasePlateDesigner
    {
        private const double Cover = 0.5;

        /// <summary>Modular ratio n = Es/Ec.</summary>
        public const double ModularRatio = 15.0;

        /// <summary>The stress area of a rod, mm², by its diameter; off the table 0.78·π·d²/4.</summary>
        public static double RodStressArea(double d, out bool table)
        {
            // Looks the diameter up in StressArea with a 0.01 mm tolerance; the first matching row
            // wins.
            for (int i = 0; i < StressArea.GetLength(0); i++)
                if (Math.Abs(StressArea[i, 0] - d) < 0.01) { table = true; return StressArea[i, 1]; }
            // A diameter with no row falls back to the formula; for example, if d = 24 matched no
            // row, the result would be 0.78·π·576/4 ≈ 352.9 mm². The out flag tells the caller
            // which route was taken.
            table = false;
            return 0.78 * Math.PI * d * d / 4.0;
        }

        /// <summary>The tensile strength Fu and the yield strength Fy (MPa) of a rod grade — the metric grades
        /// 4.6–10.9 and ASTM F1554 Gr. 36/55/105.</summary>
        public static void RodStrength(AnchorGrade g, out double fu, out double fy)
        {
            // Every grade not listed, including 4.6, falls to the default pair Fu = 400, Fy = 240.
            switch (g)
            {
                case AnchorGrade.G5_6:     fu = 500.0; fy = 300.0; break;
                case AnchorGrade.G8_8:     fu = 800.0; fy = 640.0; break;
                case AnchorGrade.G10_9:    fu = 1000.0; fy = 900.0; break;
                case AnchorGrade.F1554_36: fu = 400.0; fy = 248.0; break;
                case AnchorGrade.F1554_55: fu = 517.0; fy = 380.0; break;
                case AnchorGrade.F1554_105: fu = 862.0; fy = 724.0; break;
                default:                    fu = 400.0; fy = 240.0; break; // 4.6
            }
        }

        /// <summary>
        /// Gives the printed grade label; the default, as in RodStrength, is grade 4.6.
        /// </summary>
        private static string GradeName(AnchorGrade g)
        {
            switch (g)
            {
                case AnchorGrade.G5_6: return "grade 5.6";
                case AnchorGrade.G8_8: return "grade 8.8";
                case AnchorGrade.G10_9: return "grade 10.9";
                case AnchorGrade.F1554_36: return "F1554 Gr. 36";
                case AnchorGrade.F1554_55: return "F1554 Gr. 55";
                case AnchorGrade.F1554_105: return "F1554 Gr. 105";
                default: return "grade 4.6";
            }
        }

        /// <summary>The column (stub) that starts at the support node — steel material, end N1 or N2.
        /// Prefers a member whose type is Column; otherwise a bare-steel member at the node.</summary>
        public static Member ColumnAt(DrawingModel model, Node n)
        {
            // Keeps the best member found so far; it stays null when no steel member touches the
            // node.
            Member best = null;
            foreach (Member m in model.Members())
            {
                // Only a member that has this node object as one of its ends counts; nodes are
                // compared by reference, not by position.
                if (!ReferenceEquals(m.N1, n) && !ReferenceEquals(m.N2, n)) continue;
                Material mat = model.MaterialOf(m);
                if (mat == null || mat.Type != MaterialType.Steel) continue; // the plate model is bare-steel
                // a Column wins; otherwise the first bare-steel member at the node
                if (best == null || (!DesignEngine.IsColumn(best) && DesignEngine.IsColumn(m))) best = m;
            }
            return best;
        }

        /// <summary>The base nodes of the model — supported nodes with a stub column.</summary>
        public static List<Node> Candidates(DrawingModel model)
        {
            List<Node> list = new List<Node>();
            // Unlike ColumnAt alone, a plain steel member at a support is not enough: the stub
            // must itself be a Column, so beams or braces ending at supports are skipped.
            foreach (Node n in model.Nodes)
            {
                if (!n.HasSupport) continue;
                Member c = ColumnAt(model, n);
                if (c != null && DesignEngine.IsColumn(c)) list.Add(n);
            }
            return list;
        }

        /// <summary>Suggest a base plate for the column at the node: N = d + 200, B = bf + 100 (rounded up to 10 mm),
        /// the row spacing N − 100 and the rod pitch B − 100, the plate 1.5× the flange (min 20, rounded up to 5),
        /// the weld 0.7× the web (6 to 12); AISC 360 takes F1554 Gr. 36 rods and f'c = 28 MPa.
        /// </summary>
        public static BasePlate Suggest(DrawingModel model, Node n)
        {
            // Without a usable column section the plate keeps only its node id and the defaults of
            // BasePlate.
            BasePlate bp = new BasePlate { NodeId = n.Id };
            Member col = ColumnAt(model, n);
            Section sec = col != null ? BaseSectionOf(model, col, n) : null;
            ShapeData s = sec != null ? ShapeData.From(sec, model.Units) : null;
            if (s != null)
            {
                // a round pipe takes its diameter both ways
                double d = s.Shape == SectionShape.HollowCircle ? s.D : s.H, b = s.Shape == SectionShape.HollowCircle ? s.D : s.B;
                // Worked example for an I-section with H = 300 and B = 150: N = ceil(500/10)·10 =
                // 500 and B = ceil(250/10)·10 = 250, so the row spacing is 400 and the rod pitch
                // 150.
                bp.N = Math.Ceiling((d + 200.0) / 10.0) * 10.0;
                bp.B = Math.Ceiling((b + 100.0) / 10.0) * 10.0;
                // the rods 50 mm in from each plate edge
                bp.RowSpacing = (bp.N - 100.0).ToString(CultureInfo.InvariantCulture);
                bp.RodPitch = (bp.B - 100.0).ToString(CultureInfo.InvariantCulture);
                // Uses the larger of Tf and T. With Tf = 10.7, 1.5 × 10.7 = 16.05, which rounds up
                // to 20 in 5 mm steps; the 20 mm floor also holds.
                bp.Tp = Math.Max(20.0, Math.Ceiling(Math.Max(s.Tf, s.T) * 1.5 / 5.0) * 5.0);
                // With Tw = 7.1, 0.7 × 7.1 = 4.97 rounds up to 5 and is lifted to the 6 mm
                // minimum; values above 12 are cut to 12.
                bp.Weld = Math.Max(6.0, Math.Min(12.0, Math.Ceiling(0.7 * Math.Max(s.Tw, s.T))));
            }
            // For AISC 360 the US rod grade and concrete strength replace the defaults, whether or
            // not a section was found.
            if (model.SteelCode == SteelDesignCode.Aisc360)
            {
                bp.Grade = AnchorGrade.F1554_36;
                bp.Concrete = 28.0;
            }
            return bp;
        }

        /// <summary>The column's section at its base end (joint 0 at N1, 1 at N2).</summary>
        public static Section BaseSectionOf(DrawingModel model, Member col, Node n)
        {
            // Any node other than N1 is treated as the N2 end, so the caller must pass one of the
            // member's own end nodes.
            return model.SectionAt(col, ReferenceEquals(col.N1, n) ? 0 : 1);
        }

        /// <summary>Design every base plate of the model → res.BasePlates.
        /// <paramref name="progress"/> reports which base plate is being checked now.</summary>
        public static void Run(DrawingModel model, DesignResults res, Action<string> progress = null, string prefix = "Design")
        {
            // Earlier results are dropped, so res.BasePlates holds only this run's designs.
            res.BasePlates.Clear();
            // k counts every plate in the model, including ones skipped for a missing node, so the
            // progress text "k of Count" tracks the position in the model's list.
            int k = 0;
            foreach (BasePlate bp in model.BasePlates)
            {
                k++;
                Node n = model.NodeById(bp.NodeId);
                if (n == null) continue;
                if (progress != null)
                    progress(prefix == "Base plates" ? string.Format("Base plates: node {0} ({1} of {2}) …", n.Id, k, model.BasePlates.Count)
                                                     : string.Format("{0}: base plate at node {1} ({2} of {3}) …", prefix, n.Id, k, model.BasePlates.Count));
                // Design can return a record marked not supported; it is still added, so every
                // plate with a valid node appears in the results.
                res.BasePlates.Add(Design(model, res, n, bp));
            }
        }

        /// <summary>One base plate of an existing design session — the checks run off its strength sets.</summary>
        public static BasePlateDesign Design(DrawingModel model, DesignResults res, Node n, BasePlate bp)
        {
            // Design runs pass fromDesign = true, so ASD runs are rescaled by 1/AnalysisAlpha and
            // every run of the design's own kind is used.
            return Design(model, res.StrengthSets, true, n, bp);
        }

        /// <summary>One base plate from the analysis (F5) — no design needed: the support reactions come from
        /// the usable combination analyses of <paramref name="analysis"/>, unscaled.</summary>
        public static BasePlateDesign DesignWithAnalysis(DrawingModel model, IReadOnlyList<AnalysisResult> analysis, Node n, BasePlate bp)
        {
            // With fromDesign = false the scale stays 1, and only combination runs that pass
            // Usable are taken.
            return Design(model, analysis, false, n, bp);
        }

        /// <summary>Whether the analysis set offers combination analyses of the model's kind (ASD or strength).</summary>
        public static bool HasCombinations(DrawingModel model, IReadOnlyList<AnalysisResult> analysis)
        {
            // A null set has nothing to offer; otherwise the method stops at the first usable run.
            if (analysis == null) return false;
            bool asd = DesignEngine.SteelAsd(model);
            foreach (AnalysisResult r in analysis) if (Usable(r, asd)) return true;
            return false;
        }

        /// <summary>
        /// A run is usable only when it is not an envelope and carries a combination whose type
        /// (ASD or strength) matches the requested kind.
        /// </summary>
        private static bool Usable(AnalysisResult r, bool asd)
        {
            return r != null && r.Envelope == null && r.Loads != null && r.Loads.Combination != null
                && r.Loads.Combination.Type == (asd ? Frame3D.Model.CombinationType.Allowable : Frame3D.Model.CombinationType.Strength);
        }

        private static BasePlateDesign Design(DrawingModel model, IReadOnlyList<AnalysisResult> all, bool fromDesign,
                                              Node n, BasePlate bp)
        {
            UnitSystem u = model.Units;
            // Records are written in the shown units (N, mm, MPa), whatever the model units are.
            DesignFormat F = new DesignFormat(DisplayUnits.Shown); // shown values (N, mm, MPa) in the records
            BasePlateDesign d = new BasePlateDesign { Node = n, Plate = bp };
            Code code = CodeOf(model);
            // ECP 205-2001 forces ASD and ECP 205-2007 forces LRFD; the other codes follow the
            // model's own ASD setting.
            bool asd = code == Code.Ecp01 ? true : (code == Code.Ecp07 ? false : DesignEngine.SteelAsd(model)); // ECP 205-2001 → ASD, ECP 205-2007 → LRFD
            d.Code = CodeName(code, asd);

            // Each rejection below sets Supported = false, gives a reason and returns with no
            // checks, in this order: support, column, shape, ASD or LRFD mismatch, geometry.
            if (!n.HasSupport) { d.Supported = false; d.NotSupportedReason = "The node has no support: a base plate needs the support reactions."; return d; }
            Member col = ColumnAt(model, n);
            if (col == null) { d.Supported = false; d.NotSupportedReason = "No steel member ends at this node."; return d; }

            d.Column = col;
            // colSec is the member's assigned section and is used for the record; sec is the
            // section at this base end and is used for every calculation.
            Section colSec = model.GetSection(col.SectionId);             // the member's own section (record)
            Section sec = BaseSectionOf(model, col, n);                   // the stub's section at THIS node
            Material mat = model.MaterialOf(col);
            d.Section = colSec; d.BaseSection = sec; d.Material = mat;
            ShapeData s = sec != null ? ShapeData.From(sec, u) : null;
            // only I / H, rectangular hollow and round hollow columns that are not built up
            bool shapeOk = s != null && !sec.IsBuiltUp
                && (s.Shape == SectionShape.WideFlange || s.Shape == SectionShape.HollowRect || s.Shape == SectionShape.HollowCircle);
            if (!shapeOk) { d.Supported = false; d.NotSupportedReason = "Base plates are designed for I / H, rectangular hollow and round hollow columns."; return d; }
            if ((code == Code.Ecp07 && DesignEngine.SteelAsd(model)) || (code == Code.Ecp01 && !DesignEngine.SteelAsd(model))) { d.Supported = false; d.NotSupportedReason = code == Code.Ecp07 ? "ECP 205-2007 is LRFD only." : "ECP 205-2001 is ASD only."; return d; }
            string geomProblem = Geometry(bp, s);
            if (geomProblem != null) { d.Supported = false; d.NotSupportedReason = geomProblem; return d; }

            bool geomAsd = DesignEngine.SteelAsd(model);
            // The scale uses the model's ASD flag, not the code-forced one. Only design runs under
            // ASD are divided by DesignEngine.AnalysisAlpha; analysis runs and LRFD runs are used
            // as they are.
            double scale = geomAsd && fromDesign ? 1.0 / DesignEngine.AnalysisAlpha(model) : 1.0;
            List<AnalysisResult> runs = new List<AnalysisResult>();
            // Design runs are filtered only by their ASD flag; analysis runs must also pass
            // Usable, which drops envelopes and non-combination loads.
            if (all != null) foreach (AnalysisResult r in all) if (fromDesign ? (r != null && DesignEngine.IsAsd(r) == geomAsd) : Usable(r, geomAsd)) runs.Add(r);
            if (runs.Count == 0) { d.Supported = false; d.NotSupportedReason = fromDesign ? "There is no " + (asd ? "ASD" : "strength (LRFD)") + " load combination chosen for the design." : "The analysis has no " + (geomAsd ? "ASD (allowable)" : "strength (LRFD)") + " load combination: add them (Load combinations → Generate) and analyse (F5)."; return d; }

            // The context is built once per plate and shared by all runs; only its Inc is changed
            // per run below.
            Ctx c = new Ctx(code, asd, bp, s, mat, F);
            Frame3 fr = col.LocalAxesAt(ReferenceEquals(col.N1, n) ? 0 : 1); // the column's axes at its base
            // The unit axis points from the base node toward the column's other end, so a reaction
            // pushing up the column gives a positive P.
            Point3D axis = (ReferenceEquals(col.N1, n) ? col.N2.Position : col.N1.Position) - n.Position;
            axis = axis.Normalized();

            foreach (AnalysisResult r in runs)
            {
                Reaction re;
                // A run with no reaction stored at this node adds nothing.
                if (!r.Reactions.TryGetValue(n, out re)) continue;
                // Inc is 1.2 only for ECP 205-2001 runs whose combination counts as Case II; it
                // must be set before the checks of that run are made.
                c.Inc = code == Code.Ecp01 && Ecp2001Designer.CaseII(model, r.Loads != null ? r.Loads.Combination : null) ? 1.2 : 1.0;
                foreach (BaseForces f in Forces(r, n, re, fr, axis, u, scale))
                {
                    foreach (DesignCheck chk in Check(c, f))
                    { chk.Combination = f.Combination; d.Keep(chk); }
                }
            }
            // Organize runs before Finish, so the kept checks are already in report order when
            // Finish is called.
            Organize(d.Checks);
            Finish(c, d, n);
            d.Info.Add(fromDesign ? "Support reactions from the design analyses (" + runs.Count + " combination analyses)."
                                  : "Support reactions from the analysis (F5): " + runs.Count + " " + (geomAsd ? "allowable" : "strength") + " combination(s) – Design → Check uses the design analyses (with notional loads and reduced stiffness).");
            return d;
        }

        /// <summary>The checks of one set of base forces under the model's steel code; <paramref name="caseII"/>
        /// raises the ECP 205-2001 allowables by 1.2.</summary>
        public static List<DesignCheck> CheckForces(DrawingModel model, BasePlate bp, ShapeData s, Material mat, BaseForces f, bool caseII = false)
        {
            Code code = CodeOf(model);
            // Uses the same code-forced ASD or LRFD choice as Design, so a standalone check
            // matches a full design of the same model.
            bool asd = code == Code.Ecp01 ? true : (code == Code.Ecp07 ? false : DesignEngine.SteelAsd(model));
            // This context formats values with a default UnitSystem, unlike Design, which uses the
            // shown display units.
            Ctx c = new Ctx(code, asd, bp, s, mat, new DesignFormat(new UnitSystem()))
            {
                Inc = code == Code.Ecp01 && caseII ? 1.2 : 1.0   // the earthquake increase of the 2001 bearing / plate-bending values
            };
            List<DesignCheck> checks = Check(c, f);
            Organize(checks);   // the printing order
            return checks;
        }

        /// <summary>Move the checks to the report order by name (the Order01 list, then the rest). Lists without a
        /// grouped check, a concrete-bearing or an anchor-rod check keep their order.</summary>
        private static void Organize(List<DesignCheck> l)
        {
            // Lists with no group and no bearing or anchor-rod check are left exactly as they
            // came.
            if (!l.Exists(x => x.Group != null || x.Name == "Concrete Bearing" || x.Name == "Anchor Rod")) return;
            List<DesignCheck> ordered = new List<DesignCheck>();
            foreach (string name in Order01)
            {
                // Checks are collected name by name in Order01 order; checks sharing a name keep
                // their relative order.
                ordered.AddRange(l.FindAll(x => x.Name == name));
            }
            // Checks whose names are not in Order01 follow in their original order, and Contains
            // stops them from being added twice.
            foreach (DesignCheck x in l) if (!ordered.Contains(x)) ordered.Add(x);   // any check not in the list — last
            // The list is refilled in place, so a caller holding the same list, such as d.Checks,
            // sees the new order.
            l.Clear();
            l.AddRange(ordered);
            // one global slenderness check per plate — no combination
            foreach (DesignCheck x in l) if (x.Name == "Slenderness") x.Combination = "—";
        }

        /// <summary>Rename the plate-bending checks for printing and group the checks under 'Base Plate',
        /// 'Stiffener' and 'Welds Design'.</summary>
        private static void Name01(List<DesignCheck> l)
        {
            // Only the five names below are changed; any other check keeps its name and group.
            foreach (DesignCheck x in l)
            {
                switch (x.Name)
                {
                    case "Plate bending (bearing side)": x.Name = "Bearing Side"; x.Group = "Base Plate"; break;
                    case "Plate bending (tension side)": x.Name = "Tension Side"; x.Group = "Base Plate"; break;
                    case "Stiffener Strength":
                    case "Slenderness": x.Group = "Stiffener"; break;
                    case "Plate Weld":
                    case "Stiffener Weld": x.Group = "Welds Design"; break;
                }
            }
        }

        /// <summary>The base-plate code from the model's steel code; AISC 360 otherwise.</summary>
        private static Code CodeOf(DrawingModel model)
        {
            // Any steel code not listed here, including AISC 360, maps to Code.Aisc.
            switch (model.SteelCode)
            {
                case SteelDesignCode.Ecp205: return Code.Ecp26;
                case SteelDesignCode.Ecp205_2007: return Code.Ecp07;
                case SteelDesignCode.Ecp205_2001: return Code.Ecp01;
                default: return Code.Aisc;
            }
        }

        /// <summary>
        /// The ECP 2007 and 2001 labels are fixed because those codes force LRFD and ASD; the other
        /// two labels show the asd flag.
        /// </summary>
        private static string CodeName(Code c, bool asd)
        {
            switch (c)
            {
                case Code.Ecp26: return "ECP 205-2026 " + (asd ? "(ASD)" : "(LRFD)") + " + AISC Design Guide 1";
                case Code.Ecp07: return "ECP 205-2007 (LRFD) + AISC Design Guide 1";
                case Code.Ecp01: return "ECP 205-2001 (ASD) + AISC Design Guide 1";
                default: return "AISC 360-22 " + (asd ? "(ASD)" : "(LRFD)") + " + Design Guide 1";
            }
        }

        /// <summary>The plate-vs-column geometry problem — null when fine, else the message.</summary>
        public static string GeometryProblem(BasePlate bp, ShapeData s)
        {
            return Geometry(bp, s);
        }

        /// <summary>The plate-vs-column geometry problem, if any: the plate larger than the column, the plate,
        /// rod and concrete given, then the rod and the stiffener geometry. Null when fine.</summary>
        private static string Geometry(BasePlate bp, ShapeData s)
        {
            // A round pipe is measured by D in both directions.
            double depth = s.Shape == SectionShape.HollowCircle ? s.D : s.H;
            double width = s.Shape == SectionShape.HollowCircle ? s.D : s.B;
            // The plate must be strictly larger in both directions: a 300 mm plate on a 300 mm
            // deep column fails, while 500 × 250 on 300 × 150 passes.
            if (bp.N <= depth || bp.B <= width)
                return "The plate (" + DesignFormat.Num(bp.N, 4) + " × " + DesignFormat.Num(bp.B, 4) + " mm) must be larger than the column ("
                       + DesignFormat.Num(depth, 4) + " × " + DesignFormat.Num(width, 4) + " mm).";
            if (bp.Tp <= 0.0 || bp.RodDiameter <= 0.0 || bp.Concrete <= 0.0) return "Give the plate thickness, the rod diameter and the concrete strength.";
            // Rod geometry is tried first; the stiffener geometry is tried only when the rods are
            // fine, so one message at most is returned.
            return RodGeometry(bp, s) ?? StiffenerGeometry(bp, s);
        }

        /// <summary>The base forces of one analysis in N and N·mm, scaled by <paramref name="scale"/>.
        /// <paramref name="axis"/> is the unit vector from the base node up the column; P is along it, the shears
        /// and moments about the column's axes. With a spectrum, the four sign combinations of the spectrum
        /// reactions (±Σ|component·reaction|) are added to the static forces.</summary>
        public static List<BaseForces> Forces(AnalysisResult r, Node n, Reaction re, Frame3 fr, Point3D axis, UnitSystem u, double scale)
        {
            // Forces go to N and moments to N·mm, both multiplied by the run scale.
            double kN = u.ForceToN * scale, kNm = u.ForceToN * u.LengthToMm * scale;
            // The reaction vectors are projected onto the column's axis and on its local Ey and Ez
            // axes.
            Point3D fv = re.Force, mv = re.Moment;
            BaseForces dead = new BaseForces
            {
                P = Point3D.Dot(fv, axis) * kN, Vy = Point3D.Dot(fv, fr.Ey) * kN, Vz = Point3D.Dot(fv, fr.Ez) * kN,
                Mz = Point3D.Dot(mv, fr.Ez) * kNm, My = Point3D.Dot(mv, fr.Ey) * kNm,
                Combination = r.Title
            };
            List<BaseForces> list = new List<BaseForces>();
            // With no spectrum, the single static set is returned under the run's title.
            if (r.Spectrum.Count == 0) { list.Add(dead); return list; }
            double[] sp = new double[6];
            // Indices 0–2 are taken as the force components and 3–5 as the moment components,
            // matching the offsets 0 and 3 used below.
            for (int i = 0; i < 6; i++) sp[i] = r.SpectrumReaction(n, i);
            // the spectrum value along a direction = Σ|direction component|·spectrum reaction
            Func<Point3D, int, double>     E = (v, o) => Math.Abs(v.X) * sp[o] + Math.Abs(v.Y) * sp[o + 1] + Math.Abs(v.Z) * sp[o + 2];
            // Worked example: with axis (0, 0, 1) and spectrum force reactions (4, 6, 50), px =
            // 50; with Ey = (0.6, 0.8, 0), pyF = 0.6·4 + 0.8·6 = 7.2, before the unit factors are
            // applied.
            double px = E(axis, 0) * kN, pyF = E(fr.Ey, 0) * kN, pzF = E(fr.Ez, 0) * kN,
                   mzF = E(fr.Ez, 3) * kNm, myF = E(fr.Ey, 3) * kNm;
            // sign flips only the spectrum axial force; tor flips all shears and moments together,
            // which gives four sets per run.
            foreach (int sign in new int[] { +1, -1 })
            foreach (int tor in new int[] { +1, -1 })
                list.Add(new BaseForces
                {
                    P = dead.P + sign * px, Vy = dead.Vy + tor * pyF, Vz = dead.Vz + tor * pzF,
                    Mz = dead.Mz + tor * mzF, My = dead.My + tor * myF,
                    Combination = r.Title + " (N" + (sign > 0 ? "+" : "−") + "E, M" + (tor > 0 ? "+" : "−") + "E)"
                });
            // Each spectrum set's title adds its two signs, so the checks can be traced back to
            // the case that governs.
            return list;
        }

        /// <summary>The design concrete bearing stress, MPa — ECP 205 (Eq. 10.38), ECP 205-2007 (Eq. 8.41, 8.42) or
        /// AISC 360 J8 (Eq. J8-2); for ECP 205-2001 a given bearing stress wins.</summary>
        private static double Bearing(Ctx c, out string how)
        {
            // c.Root is used as √(A2/A1) and is taken straight from the context.
            BasePlate bp = c.P;
            double fu = bp.Concrete;   // ECP Fcu = AISC f'c
            // For ECP 205-2001 a given bearing stress replaces the formula; for example, 8 MPa
            // under Case II gives 8 × 1.2 = 9.6 MPa.
            if (c.Code == Code.Ecp01 && bp.BearingStress > 0.0)
            {
                double ecpRaw = bp.BearingStress * c.Inc;
                how = c.Inc > 1.0
                    ? "fp = " + DesignFormat.Num(bp.BearingStress, 4) + " × 1.2 = " + DesignFormat.Num(ecpRaw, 4) + " MPa (given; × 1.2 for secondary loads, Case II §2.2.3)"
                    : "fp = " + DesignFormat.Num(ecpRaw, 4) + " MPa (given)";
                return ecpRaw;
            }
            double raw;
            switch (c.Code)
            {
                case Code.Ecp26:
                case Code.Ecp01:
                {
                    // Pp/A1 = 0.67·Fcu·√(A2/A1) ≤ 1.34·Fcu; ASD Ωc = 2.31, LRFD φc = 0.65; ECP 205-2001 takes the Case II increase
                    double pp = 0.67 * fu * c.Root;
                    // For fu = 30 and Root = 2: pp = 40.2 MPa, giving 40.2/2.31 ≈ 17.40 under ASD
                    // or 0.65 × 40.2 ≈ 26.13 under LRFD. ECP 205-2001 always takes the ASD branch
                    // because its Asd is forced true.
                    raw = c.Asd ? pp / 2.31 : 0.65 * pp;
                    // The 2001 Case II increase applies here only; ECP 205-2026 values are not
                    // raised.
                    if (c.Code == Code.Ecp01) raw *= c.Inc;
                    how = "Pp/A1 = 0.67·Fcu·√(A2/A1) ≤ 1.34·Fcu = 0.67 × " + DesignFormat.Num(fu, 4) + " × " + DesignFormat.Num(c.Root, 3)
                          + " = " + DesignFormat.Num(pp, 4) + " MPa (Eq. 10.38); "
                          + (c.Asd
                              ? "Pp/(Ωc·A1) = " + DesignFormat.Num(pp, 4) + " / 2.31" + c.IncText + " = " + DesignFormat.Num(raw, 4) + " MPa"
                              : "φc·Pp/A1 = 0.65 × " + DesignFormat.Num(pp, 4) + " = " + DesignFormat.Num(raw, 4) + " MPa")
                          + (c.Code == Code.Ecp01 ? " (ECP 205-2001 has no bearing rule: ECP 205-2026 §10.11 with Ωc = 2.31)" : "");
                    break;
                }
                case Code.Ecp07:
                {
                    // Eq. 8.41, 8.42: Pp/A1 = 0.85·Fc'·√(A2/A1) ≤ 1.7·Fc', φ = 0.6
                    double pp = 0.85 * fu * c.Root;
                    // The 2007 code has a single LRFD factor, so c.Asd is not read here.
                    raw = 0.6 * pp;
                    how = "Pp/A1 = 0.85·Fc'·√(A2/A1) ≤ 1.7·Fc' = 0.85 × " + DesignFormat.Num(fu, 4) + " × " + DesignFormat.Num(c.Root, 3)
                          + " = " + DesignFormat.Num(pp, 4) + " MPa (Eq. 8.41, 8.42); φ·Pp/A1 = 0.6 × " + DesignFormat.Num(pp, 4)
                          + " = " + DesignFormat.Num(raw, 4) + " MPa";
                    break;
                }
                default:
                {
                    // AISC 360 J8: Eq. (J8-2) — Pp = 0.85·f'c·√(A2/A1) ≤ 1.7·f'c; ASD Ωc = 2.31, LRFD φc = 0.65
                    double pp = 0.85 * fu * c.Root;
                    // For f'c = 28 and Root = 1: pp = 23.8 MPa, giving 0.65 × 23.8 ≈ 15.47 MPa
                    // under LRFD or 23.8/2.31 ≈ 10.30 MPa under ASD.
                    raw = c.Asd ? pp / 2.31 : 0.65 * pp;
                    how = "Pp/A1 = 0.85·f'c·√(A2/A1) ≤ 1.7·f'c = 0.85 × " + DesignFormat.Num(fu, 4) + " × " + DesignFormat.Num(c.Root, 3)
                          + " = " + DesignFormat.Num(pp, 4) + " MPa (Eq. J8-2); "
                          + (c.Asd
                              ? "Pp/(Ωc·A1) = " + DesignFormat.Num(pp, 4) + " / 2.31 = " + DesignFormat.Num(raw, 4) + " MPa"
                              : "φc·Pp/A1 = 0.65 × " + DesignFormat.Num(pp, 4) + " = " + DesignFormat.Num(raw, 4) + " MPa");
                    break;
                }
            }
            return raw;
        }

        /// <summary>Flexural strength of the plate per unit width, N·mm/mm — ECP 205-2001 (allowable Fb = 0.72·Fy,
        /// with the Case II increase), ECP 205-2007 (φb = 0.85), otherwise Fy·tp²/4 with Ωb = 1.67 or φb = 0.90.</summary>
        private static double PlateMoment(Ctx c, out string how)
        {
            // The capacity is per millimetre of plate width, taken from the plate thickness and
            // the Fy held in the context.
            double t = c.P.Tp, fy = c.Fy;
            double raw;
            switch (c.Code)
            {
                case Code.Ecp01:
                    // Mall = Fb·tp²/6 with Fb = 0.72·Fy, times the Case II increase
                    raw = 0.72 * fy * t * t / 6.0 * c.Inc;
                    how = "Mall = Fb·tp²/6 = 0.72·Fy·tp²/6 = 0.72 × " + DesignFormat.Num(fy, 4) + " × " + DesignFormat.Num(t, 4) + "² / 6"
                          + c.IncText
                          + " = " + DesignFormat.Num(raw, 4) + " N·mm/mm (Fb of Eq. 2.19, plate bent about its minor axis)";
                    break;
                case Code.Ecp07:
                    // LRFD: φb·Mn = 0.85·Fy·tp²/4
                    raw = 0.85 * fy * t * t / 4.0;
                    how = "φb·Mn = 0.85·Fy·tp²/4 = 0.85 × " + DesignFormat.Num(fy, 4) + " × " + DesignFormat.Num(t, 4)
                          + "² / 4 = " + DesignFormat.Num(raw, 4) + " N·mm/mm";
                    break;
                default:
                    // Mn = Fy·tp²/4, ASD Mn/Ωb = Fy·tp²/(4 × 1.67), LRFD φb·Mn = 0.90·Fy·tp²/4
                    raw = c.Asd ? fy * t * t / 4.0 / 1.67 : 0.9 * fy * t * t / 4.0;
                    how = c.Asd
                        ? "Mn/Ωb = Fy·tp²/(4 × 1.67) = " + DesignFormat.Num(fy, 4) + " × " + DesignFormat.Num(t, 4) + "² / 6.68 = " + DesignFormat.Num(raw, 4) + " N·mm/mm"
                        : "φb·Mn = 0.90·Fy·tp²/4 = 0.90 × " + DesignFormat.Num(fy, 4) + " × " + DesignFormat.Num(t, 4) + "² / 4 = " + DesignFormat.Num(raw, 4) + " N·mm/mm";
                    break;
            }
            return raw;
        }
    }
}
