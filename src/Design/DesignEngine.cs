using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// ECP 205 / AISC 360-22 / ACI 318 member design (descriptions of the codes).
    /// Analyses: first-order with P-Δ off (moments amplified by B1 on each axis), and
    /// second-order P-Δ with the nominal stiffness by the ECP 205-2026 §3.5.2 / AISC
    /// 360-22 Appendix 7 Effective Length Method – permitted while the ratio of the second-order
    /// to the first-order storey drift is <= 1.5; with P-Δ on and the Direct Analysis Method,
    /// second-order P-Δ + P-δ with the reduced stiffness (0.8EA, 0.8tbEI), notional loads and
    /// K = 1 (AISC 360-22 Chapter C); ECP 205-2007 §2.2.2 second-order elastic analyses
    /// (P-Δ + P-δ, nominal stiffness) with K for the axial checks.
    /// Aluminum (ADM 2020) and timber (NDS 2024) members get the analogous checks; a member with
    /// an unsupported material is reported rather than guessed.
    /// </summary>
    public static class DesignEngine
    {
        /// <summary>
        /// π², kept as a literal; B1 uses it for the Euler load Pe1 = π²·EI/Le² over the member's
        /// in-plane effective length.
        /// </summary>
        public const double Pi2 = 9.8696044010893586;

        /// <summary>Notional load ratio: 0.002·Yi, in the gravity-only combinations.</summary>
        public const double Notional = 0.002;

        /// <summary>Shown wherever tension-only members are analysed (Analysis → Tension only):
        /// such a member carries tension only, so no compression, ever – neither a buckling
        /// axial check nor any stability amplification (B1/KΔ/B2/Cm·A) applies to it.</summary>
        public const string TensionOnlyNote = "Tension-only member (Analysis → Tension only): the analysis switches it off whenever it would shorten, so it carries no compression – the compression checks do not apply, and the slenderness limit is that of tension members.";

        /// <summary>Shown when AISC 360-22 steel is checked off the first-order forces (P-Δ off).</summary>
        public const string NoSecondOrderWarning =
            "First-order forces – second-order effects not included (AISC 360-22 Chapter C not satisfied): no P-Δ, no notional loads, no sway amplification. Turn P-Δ on (Analysis tab), run the analysis (F5) and Check (F6) for the AISC 360-22 design.";

        /// <summary>Result of the ECP 205-2026 §3.5.2 / AISC 360-22 Appendix 7 Effective Length
        /// Method applicability check: the ratio of the (maximum, with the factored design loads)
        /// second-order drift to the first-order drift must not exceed 1.5.</summary>
        public const double EffectiveLengthDriftLimit = 1.5;

        /// <summary>ASD combination factor for the second-order analysis (AISC 360-22 §C2.2;
        /// ECP 205-2026 §3.5.5). The ASD combinations are analysed at 1.6 × their loads and
        /// the member forces divided by 1.6 for the code checks.</summary>
        public const double AsdAlpha = 1.6;

        /// <summary>First-order gap recorded for AISC 360-22 steel (the member checks then run
        /// off the first-order forces).</summary>
        public const string AiscGap = "AISC 360-22 steel (Chapter C needs a P-Δ analysis)";

        /// <summary>Stations along a tapered member the checks are run at.</summary>
        public const int TaperStations = 11;

        /// <summary>
        /// Per-model cache of the nodes that connect on the inside of members. ConditionalWeakTable
        /// lets an entry go when its model is collected, and the stored key lets InsideNodes tell
        /// whether the model changed since the set was built.
        /// </summary>
        private static readonly ConditionalWeakTable<DrawingModel, InsideCache> _inside =
            new ConditionalWeakTable<DrawingModel, InsideCache>();

        /// <summary>Runs all design analyses and checks.</summary>
        public static DesignResults Run(DrawingModel model,
            Action<string> progress = null, Action<double> fraction = null)
        {
            // Analyse fills the first 85% of the progress bar: its own fraction f is reported as
            // 0.85·f, so halfway through the analyses the bar shows 0.425. CheckAll then takes
            // 0.85 to 0.97 for the members and reports 1.0 once slabs, base plates and connections
            // are done.
            DesignResults res = Analyse(model, progress,
                fraction == null ? (Action<double>)null : f => fraction(f * 0.85));
            DesignRecheck.Remember(model, res);   // baseline for the comparisons while remodelling
            // CheckAll adds the member, slab, base plate and connection results to the same res
            // the analyses were stored in, and reads its strength and service results and its
            // Method.
            CheckAll(model, res, progress, fraction, 0.85, 0.12, "Design");
            return res;
        }

        /// <summary>Solves the design analyses only (the stage of Run that takes almost all the
        /// time) for the Check step, so it can run on a worker thread and report its fraction
        /// within the whole Check bar. Returns null when there is nothing to check (no design
        /// combinations, or an empty model).</summary>
        public static DesignResults AnalyseForCheck(DrawingModel model,
            Action<string> progress = null, Action<double> fraction = null, ResultStore f5 = null)
        {
            // Nothing for Check: no design combinations, or an empty model.
            if (!HasDesignCombinations(model) || (model.Members().Count == 0 && model.Areas().Count == 0)) return null;
            // Unlike Run, the fraction is passed on unscaled and the F5 results are offered, so
            // combinations already solved the same way on the Results tab can be rebuilt instead
            // of solved again. The member checks are left to a later CheckAll call.
            DesignResults res = Analyse(model, progress, fraction, f5);
            DesignRecheck.Remember(model, res);   // baseline for the comparisons while remodelling
            return res;
        }

        /// <summary>Design combinations the Check stage actually needs: a chosen strength
        /// combination (plus chosen ASD combinations for steel-by-ASD).</summary>
        public static bool HasDesignCombinations(DrawingModel model)
        {
            // Same filter as Analyse: a combination counts only when chosen for design, and an ASD
            // one only when steel is designed by ASD. Service combinations alone never make this
            // true, which matches the case in which Analyse throws for lack of strength and ASD
            // combinations.
            foreach (LoadCombination c in model.Combinations)
                if (c.UseInDesign && (c.Type == CombinationType.Strength
                    || (c.Type == CombinationType.Allowable && SteelAsd(model)))) return true;
            return false;
        }

        /// <summary>Checks every member of <paramref name="model"/> against
        /// <paramref name="res"/> (reports per-member progress), then the slabs, base plates
        /// and connections.</summary>
        internal static void CheckAll(DrawingModel model, DesignResults res,
            Action<string> progress, Action<double> fraction,
            double analysisPart, double memberPart, string prefix = "Design")
        {
            // The member list is read once, so the count in the progress text and in the fraction
            // stays fixed for the whole loop.
            List<Member> members = model.Members();
            int k = 0;
            // With 1200 members the text is updated for members 1, 11, 21 … and the last one; with
            // 500 members or fewer, every member is named.
            int step = members.Count > 500 ? 10 : 1;      // progress text every few members when the model is big
            foreach (Member m in members)
            {
                k++;
                // The bar moves on every 20th member and on the last one: with analysisPart 0.85,
                // memberPart 0.12 and 100 members, member 20 reports 0.85 + 0.12·20/100 = 0.874.
                if (fraction != null && (k % 20 == 0 || k == members.Count))
                    fraction(analysisPart + memberPart * k / Math.Max(1, members.Count));
                // Testing k − 1 against the step makes the first member always report, whatever
                // the step is.
                if (progress != null && ((k - 1) % step == 0 || k == members.Count))
                {
                    Section s = model.GetSection(m.SectionId);
                    progress(prefix + ": checking member " + k + " of " + members.Count
                        + " (member " + m.Id + (s != null ? ", " + s.Name : "") + ") …");
                }
                // DesignMember always returns a MemberDesign, also for members left out or not
                // supported, so every member appears in res.Members; LeadWithDemand returns at
                // once for the unsupported ones.
                var md = DesignMember(model, res, m);
                // Must come after DesignMember: it rearranges the steps of the finished checks so
                // that each note opens with its demand and closes with its ratio.
                LeadWithDemand(md);
                // Only supported members get the rigid-zone note; the offsets are shown in the
                // display units and the factor to two decimals.
                if (m.HasRigidZones && md.Supported)
                    md.Notes.Add("Rigid end zones (offsets " + DisplayUnits.Text(m.EndOffsetI, UnitKind.Length, "0.###") + " / " + DisplayUnits.Text(m.EndOffsetJ, UnitKind.Length, "0.###") + ", factor " + m.RigidZoneFactor.ToString("0.##") + "): the forces are checked between the joint faces.");
                res.Members.Add(md);
            }
            // Slabs, base plates, connections and brace connections are designed only when the
            // model has any, in this order and after every member, all writing into the same res.
            if (model.Areas().Count > 0)
            {
                SlabDesigner.Run(model, res, progress, prefix);
            }
            if (model.BasePlates.Count > 0)
            {
                BasePlateDesigner.Run(model, res, progress, prefix);
            }
            if (model.Connections.Count > 0)
            {
                ConnectionDesigner.Run(model, res, progress, prefix);
            }
            if (model.BraceConnections.Count > 0)
            {
                BraceConnectionDesigner.Run(model, res, progress, prefix);
            }
            // Completion is reported even when no area, plate or connection designer ran.
            if (fraction != null) fraction(1.0);
        }

        /// <summary>Letter of the load effects per code: "" for ECP 205-2001 and NDS,
        /// "u" for ECP 205-2007, ACI and ADM, "r" otherwise.</summary>
        internal static string Suffix(string code)
        {
            // A null code becomes empty, matches none of the prefixes and so gets "r". Prefix
            // matching lets any edition text follow the name: "NDS 2024" gives "" (axial force N),
            // "ACI 318-19" gives "u" (Pu, Muz), and "AISC 360-22" or "ECP 205-2026" give "r" (Pr,
            // Mrz).
            code = code ?? "";
            if (code.StartsWith("ECP 205-2001", StringComparison.Ordinal)
                || code.StartsWith("NDS", StringComparison.Ordinal)) return "";
            if (code.StartsWith("ECP 205-2007", StringComparison.Ordinal)
                || code.StartsWith("ACI", StringComparison.Ordinal)
                || code.StartsWith("ADM", StringComparison.Ordinal)) return "u";
            return "r";
        }

        /// <summary>Its own line of analysis for one check: which load effect was the
        /// demand and its value per axis, in the units the design checks show. Null when
        /// the check does not use an analysed load effect.</summary>
        /// <param name="code">The code key (<see cref="DesignChecks.Code"/>): sets the letter
        /// of the load effects (see <see cref="Suffix"/>).</param>
        internal static string AnalysisLine(MemberContext ctx, MemberForces f, DesignCheck chk, string code)
        {
            // A check without a name is handled as an empty name, which matches no case below and
            // returns null.
            string cn = chk.Name ?? "";
            string sfx = Suffix(code);
            // Axial symbol: plain N for the codes without a letter, otherwise P with the letter,
            // e.g. Pu or Pr.
            string P = sfx == "" ? "N" : "P" + sfx;
            DesignFormat q = ctx.F;
            // maj always holds the major-axis forces, whichever axis f was built for, and min the
            // other axis; the z labels below read maj and the y labels read min.
            MemberForces maj = f.IsMinor ? f.Other() : f;
            MemberForces min = maj.Other();
            // When the check's own steps carry an amplification line (B1 or A), the analysed
            // moment is not yet the design moment, so its label drops the code letter and reads
            // plain Mz or My.
            bool amp = chk.Steps.Exists(t => t.StartsWith("B1 = ", StringComparison.Ordinal)
                                             || t.StartsWith("A = ", StringComparison.Ordinal));
            Func<MemberForces, string, string> mom = (g, ax) =>
            {
                string label = amp ? "M" + ax : "M" + sfx + ax;
                // End moments are listed only when there are several stations and at least one end
                // moment exceeds 1e-6 of the largest moment (at least 1e-6 absolute). Ends of 0
                // and 0 with a largest moment of 50 show just "(largest along the member)"; a
                // single station says "(at this station)".
                bool shape = g.M.Count > 1
                             && Math.Max(Math.Abs(g.M1), Math.Abs(g.M2)) > 1e-6 * Math.Max(1, g.MaxAbsM);
                string along = g.M.Count <= 1 ? " (at this station)"
                    : shape ? " (largest along the member; ends "
                              + q.Moment(g.M1) + " and " + q.Moment(g.M2) + ")"
                    : " (largest along the member)";
                return label + " = " + q.Moment(g.MaxAbsM) + along;
            };
            // Axial text for the combined checks: compression is shown when present, tension only
            // when there is no compression, and "P = 0" (or "N = 0") when there is neither.
            Func<string> ten = () => maj.MaxCompression > 0
                ? P + " = " + q.Force(maj.MaxCompression) + " (compression)"
                : (maj.MaxTension > 0 ? P + " = " + q.Force(maj.MaxTension) + " (tension)" : P + " = 0");

            // Checks are matched by their names; a name not listed here returns null, and the
            // check then gets no analysis line.
            if (cn == "Compression") return P + " = " + q.Force(maj.MaxCompression) + " (compression)";
            if (cn == "Tension") return P + " = " + q.Force(maj.MaxTension) + " (tension)";
            // Flexure or bending checks whose name mentions the minor axis read the minor-axis
            // moments with the y label; all the others read the major axis with z.
            if (cn.StartsWith("Flexure (", StringComparison.Ordinal)
                || cn.StartsWith("Bending (", StringComparison.Ordinal))
                return cn.Contains("minor") ? mom(min, "y") : mom(maj, "z");
            // Vy comes from the major-axis force set and Vz from the minor-axis one, the same
            // pairing as for the moments.
            if (cn == "Shear (Vy)") return "V" + sfx + "y = " + q.Force(maj.MaxAbsV);
            if (cn == "Shear (Vz)") return "V" + sfx + "z = " + q.Force(min.MaxAbsV);
            if (cn == "Torsion") return "T" + sfx + " = " + q.Moment(maj.MaxAbsT);
            // Interaction and stress checks show the axial force and both largest moments
            // together; only the equivalent-stress check adds the major shear Vy. The station
            // remark follows the major-axis set.
            if (cn.StartsWith("Axial + flexure", StringComparison.Ordinal)
                || cn.StartsWith("Bending + ", StringComparison.Ordinal)
                || cn.StartsWith("Biaxial bending", StringComparison.Ordinal)
                || cn.StartsWith("Combined", StringComparison.Ordinal)
                || cn.StartsWith("Equivalent stress", StringComparison.Ordinal))
                return ten() + ", M" + sfx + "z = " + q.Moment(maj.MaxAbsM) + ", M" + sfx + "y = " + q.Moment(min.MaxAbsM)
                       + (cn.StartsWith("Equivalent", StringComparison.Ordinal) ? ", V" + sfx + "y = " + q.Force(maj.MaxAbsV) : "")
                       + (maj.M.Count <= 1 ? " (at this station)" : " (largest along the member)");
            // Null leaves the check's Analysis empty, which sends LeadWithDemand to its Force or
            // Demand heads instead.
            return null;
        }

        /// <summary>"Ratio = Demand / Capacity = x / y = 0.xxx" when the demand and capacity
        /// are each a single number; the full line otherwise.</summary>
        internal static string RatioLine(DesignCheck c)
        {
            // The ratio text always has three decimals in the invariant culture; anything below
            // 0.0005, negative values included, prints as 0.000.
            string ratio = c.Ratio < 0.0005 ? "0.000"
                : c.Ratio.ToString("0.000", CultureInfo.InvariantCulture);
            // The short form needs exactly one " = " and no comma in both the demand and the
            // capacity, i.e. one labelled number each. Demand "Mr = 120 kN·m" and capacity "φMn =
            // 200 kN·m" with Ratio 0.6 give "Ratio = Mr / φMn = 120 kN·m / 200 kN·m = 0.600".
            int i = c.Demand.IndexOf(" = ", StringComparison.Ordinal);
            int j = c.Capacity.IndexOf(" = ", StringComparison.Ordinal);
            if (i > 0 && j > 0
                && c.Demand.IndexOf(" = ", i + 3, StringComparison.Ordinal) < 0
                && c.Capacity.IndexOf(" = ", j + 3, StringComparison.Ordinal) < 0
                && c.Demand.IndexOf(',') < 0 && c.Capacity.IndexOf(',') < 0)
            {
                string cap = c.Capacity.Substring(0, j);
                // A capacity label with a space is bracketed so the division reads as one term:
                // "0.9 Pn" becomes "(0.9 Pn)".
                if (cap.IndexOf(' ') >= 0) cap = "(" + cap + ")";
                return "Ratio = " + c.Demand.Substring(0, i) + " / " + cap + " = "
                       + c.Demand.Substring(i + 3) + " / " + c.Capacity.Substring(j + 3) + " = " + ratio;
            }
            // Either way the number printed is c.Ratio as stored; it is never recomputed from the
            // texts.
            return "Ratio = " + c.Demand + " / " + c.Capacity + " = " + ratio;
        }

        /// <summary>Label of the analysed load effect of a check: a moment, a force or forces.</summary>
        internal static string AppliedLabel(string checkName)
        {
            // Uses the same name tests as AnalysisLine: flexure and torsion are one moment, axial
            // and shear checks one force, and anything else (interaction, stress) several forces.
            string cn = checkName ?? "";
            if (cn.StartsWith("Flexure (", StringComparison.Ordinal)
                || cn.StartsWith("Bending (", StringComparison.Ordinal)
                || cn == "Torsion") return "Applied moment: ";
            if (cn == "Compression" || cn == "Tension"
                || cn.StartsWith("Shear (", StringComparison.Ordinal)) return "Applied force: ";
            return "Applied forces: ";
        }

        /// <summary>The demand's own line: "Design moment/force/shear/torsion" first in the
        /// calculation steps, then its "Ratio = demand / capacity = x" (see RatioLine) — so the
        /// calculation note shows the comparison the ratio came from.</summary>
        public static void LeadWithDemand(MemberDesign d)
        {
            // Edits each check's Steps in place, by one of three paths. With an analysis line, the
            // applied load effect heads the note; with its own Force, the design force heads it;
            // otherwise a head is built from Demand and the code letter.
            if (d == null || !d.Supported) return;
            string code = d.Code ?? "";
            string sfx = Suffix(code);
            foreach (DesignCheck c in d.Checks)
            {
                // A check without demand text has nothing to head its note with and is left as it
                // is.
                if (string.IsNullOrEmpty(c.Demand)) continue;
                // A note that already opens with a Design or Applied line is skipped, so calling
                // this twice on the same member adds nothing the second time.
                if (c.Steps.Count > 0 && (c.Steps[0].StartsWith("Design ", StringComparison.Ordinal)
                                          || c.Steps[0].StartsWith("Applied ", StringComparison.Ordinal))) continue;

                string cn = c.Name ?? "";
                string head = null;
                // The load effect the check used, ahead of the design value derived from it.
                if (!string.IsNullOrEmpty(c.Analysis))
                {
                    // A tapered station's "Station x = …" line, put first by DesignTapered, stays
                    // first; the new lines go right after it.
                    int at = (c.Steps.Count > 0 && c.Steps[0].StartsWith("Station x = ", StringComparison.Ordinal)) ? 1 : 0;
                    if (cn.StartsWith("Flexure (", StringComparison.Ordinal)
                        || cn.StartsWith("Bending (", StringComparison.Ordinal))
                    {
                        // The amplification factor ("B1 = …" / "A = …") moves up, followed by
                        // the design moment it produced.
                        int bi = c.Steps.FindIndex(t => t.StartsWith("B1 = ", StringComparison.Ordinal)
                                                       || t.StartsWith("A = ", StringComparison.Ordinal));
                        // Three inserts at the same index stack in reverse order. The design
                        // moment goes in first, the amplification line then lands above it, and
                        // the Applied line at the next step lands above both. The note reads:
                        // Applied moment, B1 or A line, Design moment, then the other steps.
                        if (bi >= 0)
                        {
                            string f = c.Steps[bi];
                            c.Steps.RemoveAt(bi);
                            if (!f.Contains("→ M"))   // a redistributed demand keeps its own, derived line
                                c.Steps.Insert(at, "Design moment: M" + sfx + " = "
                                               + (f.StartsWith("A = ", StringComparison.Ordinal) ? "A·M" : "B1·M")
                                               + " = " + c.Demand);
                            c.Steps.Insert(at, f);
                        }
                    }
                    string lab = AppliedLabel(cn);
                    // Every check with an analysis line gets it here, behind AppliedLabel. A ratio
                    // line then closes the note, except for informational checks, a capacity
                    // written as plain 1.0, a last step that is already a /allowed comparison or a
                    // Ratio line, and slenderness checks.
                    c.Steps.Insert(at, lab + c.Analysis);
                    // The ratio closes the note; slenderness notes show the whole slenderness path instead.
                    if (!c.Informational
                        && !string.IsNullOrEmpty(c.Capacity) && c.Capacity != "1.0"
                        && !c.Steps[c.Steps.Count - 1].Contains("/allowed")
                        && !c.Steps[c.Steps.Count - 1].StartsWith("Ratio", StringComparison.Ordinal)
                        && !cn.StartsWith("Slenderness", StringComparison.Ordinal))
                        c.Steps.Add(RatioLine(c));
                    continue;
                }
                // Second path, for checks that carry their own section force: only axial, flexure,
                // shear and torsion names get a head; any other name is left unchanged.
                if (!string.IsNullOrEmpty(c.Force))   // the check carries its own section force
                {
                    string head2 = cn == "Compression" ? "Design force: " + c.Force + " (compression)"
                        : cn == "Tension" ? "Design force: " + c.Force + " (tension)"
                        : (cn.StartsWith("Flexure (", StringComparison.Ordinal)
                           || cn.StartsWith("Bending (", StringComparison.Ordinal)) ? "Design moment: " + c.Force
                        : cn.StartsWith("Shear (V", StringComparison.Ordinal) ? "Design shear: " + c.Force
                        : cn == "Torsion" ? "Design torsion: " + c.Force
                        : null;
                    if (head2 == null) continue;
                    c.Steps.Insert(0, head2);
                    // Here the ratio line is added without the slenderness and /allowed tests of
                    // the other two paths.
                    if (!c.Informational
                        && !string.IsNullOrEmpty(c.Capacity) && !c.Steps[c.Steps.Count - 1].StartsWith("Ratio", StringComparison.Ordinal))
                        c.Steps.Add(RatioLine(c));
                    continue;
                }
                // Third path: the head is built from Demand with the code letter, e.g. "Design
                // force: Pu = 850 kN (compression)" under ACI.
                if (cn == "Compression") head = "Design force: P" + sfx + " = " + c.Demand + " (compression)";
                else if (cn == "Tension") head = "Design force: P" + sfx + " = " + c.Demand + " (tension)";
                else if (cn.StartsWith("Flexure (", StringComparison.Ordinal)
                         || cn.StartsWith("Bending (", StringComparison.Ordinal))
                {
                    int b = c.Steps.FindIndex(t => t.StartsWith("B1 = ", StringComparison.Ordinal)
                                                   || t.StartsWith("A = ", StringComparison.Ordinal));
                    string note = "";
                    // The amplification line moves to the front and the head names it ("B1·M = "
                    // or "A·Mt = "). The head then goes in at 0 above it, so the note reads Design
                    // moment, then the B1 or A line.
                    if (b >= 0)
                    {
                        string f = c.Steps[b];
                        c.Steps.RemoveAt(b);
                        c.Steps.Insert(0, f);
                        note = f.StartsWith("A = ", StringComparison.Ordinal) ? "A·Mt = " : "B1·M = ";
                    }
                    head = "Design moment: M" + sfx + " = " + note + c.Demand;
                }
                else if (cn.StartsWith("Shear (V", StringComparison.Ordinal)) head = "Design shear: V" + sfx + " = " + c.Demand;
                else if (cn == "Torsion") head = "Design torsion: T" + sfx + " = " + c.Demand;
                else if (cn.StartsWith("Deflection", StringComparison.Ordinal)
                         || cn.StartsWith("Drift", StringComparison.Ordinal))
                    head = "Calculated deflection: Δ = " + c.Demand;
                else if (cn.StartsWith("Slenderness", StringComparison.Ordinal))
                    head = "Design slenderness: " + c.Demand;
                // Names outside these cases get neither a head nor a ratio line. Deflection and
                // drift checks take the "Calculated deflection" head, and slenderness checks a
                // "Design slenderness" head.
                if (head == null) continue;
                c.Steps.Insert(0, head);
                // The ratio is added unless the check is informational or a slenderness check, or
                // its last step is already the Δ/allowed line written by CheckDeflection or
                // CheckDrift, or a Ratio line.
                if (!c.Informational && !string.IsNullOrEmpty(c.Capacity)
                    && !cn.StartsWith("Slenderness", StringComparison.Ordinal)
                    && !c.Steps[c.Steps.Count - 1].Contains("/allowed")
                    && !c.Steps[c.Steps.Count - 1].StartsWith("Ratio", StringComparison.Ordinal))
                    c.Steps.Add(RatioLine(c));
            }
        }

        /// <summary>True when no wind or seismic load case has a non-zero factor — the
        /// gravity-only combinations that get notional loads.</summary>
        public static bool IsGravityOnly(DrawingModel model, LoadSet ls)
        {
            // Zero factors are skipped, so a wind case included at factor 0 still leaves the set
            // gravity-only. Load case ids not found in the model are ignored, and an empty factor
            // set counts as gravity-only.
            foreach (KeyValuePair<int, double> f in ls.Factors)
            {
                if (f.Value == 0) continue;
                LoadCase lc = model.GetLoadCase(f.Key);
                if (lc != null && (lc.Type == LoadCaseType.Wind || lc.Type == LoadCaseType.Seismic))
                    return false;
            }
            return true;
        }

        /// <summary>A column: vertical by its role, else by its geometry.</summary>
        public static bool IsColumn(Member m)
        {
            // The design role decides first: Column and Brace always count, Beam never. Without
            // one of these roles, a member is a column when its vertical projection exceeds its
            // horizontal one: dz = 3 with dx = dy = 2 (horizontal 2.83) is a column, while exactly
            // 45° is not.
            if (m.DesignRole == MemberRole.Column || m.DesignRole == MemberRole.Brace) return true;
            if (m.DesignRole == MemberRole.Beam) return false;
            Point3D d = m.N2.Position - m.N1.Position;
            return Math.Abs(d.Z) > Math.Sqrt(d.X * d.X + d.Y * d.Y);
        }

        /// <summary>AISC 360-22 is the steel code and the model has designed steel members.</summary>
        public static bool AiscSteel(DrawingModel model)
        {
            // Both parts are needed: the code setting alone does not make this true when no
            // designed member is steel.
            return model.SteelCode == SteelDesignCode.Aisc360 && HasSteel(model);
        }

        /// <summary>Steel members use the Effective Length Method (ECP 205-2026 §3.5.2 /
        /// AISC 360-22 Appendix 7.2): analyses with the nominal stiffness, notional loads in
        /// the gravity-only combinations, B1 (P-δ) on each axis, K from the design parameters.</summary>
        public static bool EffectiveLengthMethod(DrawingModel model)
        {
            // P-Δ must be on: with P-Δ off the design takes the first-order route, whatever
            // stability method is chosen.
            return model.PDelta && HasStabilityChoice(model.SteelCode)
                && model.SteelStability == SteelStabilityMethod.EffectiveLength;
        }

        /// <summary>ECP 205-2007 designs with the second-order elastic analysis of its §2.2.2
        /// (P-Δ and P-δ in the analysis, nominal stiffness) instead of AISC Chapter C.</summary>
        public static bool Ecp2007SecondOrder(DrawingModel model)
        {
            return model.PDelta && model.SteelCode == SteelDesignCode.Ecp205_2007;
        }

        /// <summary>The steel codes that let the design choose between the Direct Analysis
        /// Method and the Effective Length Method (Design → Codes → Stability): AISC 360-22
        /// (App. 7 / Ch. C) and ECP 205-2026 (§3.5.2 Effective Length Method). The other steel
        /// codes have a fixed approach.</summary>
        public static bool HasStabilityChoice(SteelDesignCode code)
        {
            return code == SteelDesignCode.Aisc360 || code == SteelDesignCode.Ecp205;
        }

        /// <summary>The stability option applies (a model with steel members and one of the
        /// procedures that has the choice, AISC 360-22 or ECP 205-2026).</summary>
        public static bool StabilityChoiceSteel(DrawingModel model)
        {
            return HasStabilityChoice(model.SteelCode) && HasSteel(model);
        }

        /// <summary>The Direct Analysis Method clause of the chosen steel code.</summary>
        public static string DirectAnalysisClause(SteelDesignCode code)
        {
            return code == SteelDesignCode.Ecp205 ? "ECP 205-2026 §3.5.1" : "AISC 360-22 Chapter C";
        }

        /// <summary>The Effective Length Method clause of the chosen steel code.</summary>
        public static string EffectiveLengthClause(SteelDesignCode code)
        {
            return code == SteelDesignCode.Ecp205 ? "ECP 205-2026 §3.5.2" : "AISC 360-22 Appendix 7.2";
        }

        /// <summary>The Effective Length Method clause of the ≤1.5 drift limit (App. 7.2.1(b)
        /// for AISC 360-22).</summary>
        public static string EffectiveLengthLimitClause(SteelDesignCode code)
        {
            return code == SteelDesignCode.Ecp205 ? "ECP 205-2026 §3.5.2" : "AISC 360-22 App. 7.2.1(b)";
        }

        /// <summary>AISC 360-22 steel checked on a first-order analysis (P-Δ off): the
        /// second-order effects of Chapter C are not included (only B1, P-δ).</summary>
        public static bool AiscWithoutSecondOrder(DrawingModel model)
        {
            // Unlike AiscSteel, this does not look for steel members; only the P-Δ switch and the
            // code are tested.
            return !model.PDelta && model.SteelCode == SteelDesignCode.Aisc360;
        }

        /// <summary>Stiffness factors of the design analyses per member.</summary>
        private static Dictionary<Member, MemberStiffnessFactors> BaseFactors(DrawingModel model, bool dam)
        {
            // Only members whose analysis stiffness differs from nominal get an entry: steel,
            // aluminum and timber only under the Direct Analysis Method, concrete always. Members
            // without material, or of other types, get none. An empty dictionary therefore means a
            // fully nominal model, which lets Analyse and AnalyseFirstOrder reuse the F5 results.
            var factors = new Dictionary<Member, MemberStiffnessFactors>();
            foreach (Member m in model.Members())
            {
                Material mat = model.MaterialOf(m);
                if (mat == null) continue;
                switch (mat.Type)
                {
                    case MaterialType.Steel:
                    case MaterialType.Aluminum:
                    case MaterialType.Timber:
                        // The Direct Analysis Method analyses the structure with 0.8·EA and
                        // 0.8·EI; the Effective Length Method keeps the nominal stiffness.
                        if (dam) factors[m] = new MemberStiffnessFactors(0.8, 0.8);
                        break;
                    case MaterialType.Concrete:
                        // Cracked stiffness (ACI 318-19 Table 6.6.3.1.1(a)): 0.70·Ig columns, 0.35·Ig beams.
                        factors[m] = new MemberStiffnessFactors(1.0, IsColumn(m) ? 0.7 : 0.35);
                        break;
                }
            }
            return factors;
        }

        /// <summary>Runs the design analyses of the chosen combinations.</summary>
        public static DesignResults Analyse(DrawingModel model,
            Action<string> progress = null, Action<double> fraction = null, ResultStore f5 = null)
        {
            var res = new DesignResults();
            var design = new List<LoadCombination>();
            var serviceCombs = new List<LoadCombination>();
            var allowableCombs = new List<LoadCombination>();
            int left = 0;
            // Each chosen combination lands in at most one list, by its type; unchosen ones are
            // only counted, for the error text and LeftOutCombinations. ASD combinations are
            // dropped unless steel is designed by ASD.
            foreach (LoadCombination c in model.Combinations)
            {
                if (!c.UseInDesign) { left++; continue; }
                if (c.Type == CombinationType.Strength) design.Add(c);
                if (c.Type == CombinationType.Service) serviceCombs.Add(c);
                // ASD combinations enter the design only when steel is designed by ASD.
                if (c.Type == CombinationType.Allowable && SteelAsd(model)) allowableCombs.Add(c);
            }
            // Service combinations alone are not enough to design. The message depends on whether
            // steel is by ASD, and on whether combinations exist but were left out (choose them)
            // or none exist (generate them).
            if (design.Count == 0 && allowableCombs.Count == 0)
                throw new AnalysisException(SteelAsd(model)
                    ? (left > 0
                        ? "No ASD or strength load combination is chosen for the design. Choose them on Design → Combinations."
                        : "There are no ASD load combinations for the steel members (Design → Codes: ASD). Open Load cases → Combinations and click Generate.")
                    : (left > 0
                        ? "No strength load combination is chosen for the design. Choose them on Design → Combinations."
                        : "There are no strength load combinations. Open Loads & BCs → Combinations and click 'Generate ASCE 7-22'."));
            res.LeftOutCombinations = left;

            // When true, every strength result is solved again first order after the loop below,
            // to get the drift ratio that limits the method.
            bool effectiveLength = EffectiveLengthMethod(model);
            bool ecp2007 = Ecp2007SecondOrder(model);
            // dam covers every P-Δ-on case that is neither the Effective Length Method nor ECP
            // 205-2007, so ECP 205-2001 with P-Δ on is also analysed this way.
            bool dam = model.PDelta && !effectiveLength && !ecp2007;  // Direct Analysis Method (Chapter C)
            string firstOrderGap = null;
            bool firstOrder = !model.PDelta;
            // Only the out text is used, for the "Not complete with P-Δ off" note further down;
            // the bool result is not read.
            if (firstOrder) FirstOrderDesign(model, out firstOrderGap);
            Dictionary<Member, MemberStiffnessFactors> factors = BaseFactors(model, dam);

            // The ASD combinations are analysed at α times their loads (AnalysisAlpha);
            // service combinations are never scaled.
            double alpha = AnalysisAlpha(model);
            int k = 0;
            // total counts the strength, ASD and service steps of the bar. design2 holds the
            // strength combinations, then the ASD ones, and k runs through both loops so the
            // fraction keeps rising.
            int total = design.Count + allowableCombs.Count + serviceCombs.Count;
            var design2 = new List<LoadCombination>(design);
            design2.AddRange(allowableCombs);
            // The first-order path solves all strength and ASD combinations in one call; k is set
            // past them so the service loop continues the same count.
            if (firstOrder)
            {
                AnalyseFirstOrder(model, res, design2, factors, progress, fraction, total, f5);
                k = design2.Count;
            }
            else foreach (LoadCombination c in design2)
            {
                // The fraction is reported before k is raised, so the first combination shows 0.
                if (fraction != null) fraction(k / (double)total);
                k++;
                if (ecp2007)
                {
                    // ECP 205-2007 §2.2.2: second-order elastic analysis (P-Δ and P-δ, nominal
                    // stiffness). A combination already analysed in F5 the same way is used as it is.
                    LoadSet staticLoads = ResponseSpectrum.StaticPart(model, LoadSet.ForCombination(c));
                    List<SpectrumTerm> staticTerms = ResponseSpectrum.TermsFor(model, LoadSet.ForCombination(c));
                    // The F5 result is reused only when no member has a stiffness factor and the
                    // combination has no spectrum terms. Since dam is false here, only concrete
                    // members have factors. FromF5 also needs an F5 entry solved with P-Δ on.
                    if (factors.Count == 0 && staticTerms.Count == 0)
                    {
                        AnalysisResult fr = FromF5(model, f5, c, staticLoads, 1, null);
                        if (fr != null)
                        {
                            fr.Method = AnalysisMethod.SecondOrderElastic;
                            res.Strength.Add(fr);
                            res.FromAnalysis++;
                            continue;
                        }
                    }
                    if (progress != null)
                        progress("Design: second-order elastic analysis of " + c.Name
                                 + " (" + k + " of " + design2.Count + ") …");
                    // ECP 205-2007 runs use the nominal second-order options with only the
                    // concrete cracked-stiffness factors, on the unscaled static part of the
                    // combination.
                    AnalysisOptions o2 = StructuralAnalysis.SecondOrderNominal;
                    o2.MemberFactors = factors;
                    o2.Label = "2nd order";
                    AnalysisResult r2;
                    try { r2 = FrameSolver.Run(model, staticLoads, o2); }
                    catch (AnalysisException ex)
                    { throw new AnalysisException("Design analysis (second-order elastic, ECP 205-2007 §2.2.2) of "
                                                  + staticLoads.Name + ": " + ex.Message); }
                    r2.Method = AnalysisMethod.SecondOrderElastic;
                    r2.Spectrum.AddRange(staticTerms);        // capacity checks include the seismic demand
                    res.Strength.Add(r2);
                    res.Solves++;
                    continue;
                }
                string batch = "Design: analysing " + c.Name;
                string sk = "(" + k + " of " + design2.Count + ")";
                LoadSet ls = LoadSet.ForCombination(c);
                string asdTag = "";
                // ASD loads are analysed at α times their factors, e.g. 1.0D + 1.0L becomes 1.6D +
                // 1.6L; SetsFor later divides the member forces by the same α. The keys are copied
                // first so the loop reads a fixed list while it writes the values.
                if (c.Type == CombinationType.Allowable)
                {
                    // Scale the ASD loads by α for the analysis
                    foreach (int id in new List<int>(ls.Factors.Keys)) ls.Factors[id] *= alpha;
                    // With α = 1 (ECP 205-2001) the title only marks ASD; otherwise it shows the
                    // 1.6 scaling.
                    asdTag = alpha == 1 ? " · ASD" : " · 1.6×ASD";
                }
                LoadSet statics = ResponseSpectrum.StaticPart(model, ls);
                List<SpectrumTerm> terms = ResponseSpectrum.TermsFor(model, ls);
                // The gravity-only test (no spectrum terms, no non-zero wind or seismic factor)
                // picks one of the three branches below. Gravity-only runs write their own
                // per-direction progress lines instead of this one.
                bool gravityOnly = terms.Count == 0 && IsGravityOnly(model, statics);
                if (progress != null && !gravityOnly)
                    progress(batch + (terms.Count > 0 ? ", static part (the spectrum is added to it)" : "")
                             + " " + sk + " …");
                // Counts four solves for a gravity-only combination, one per notional direction,
                // and one otherwise.
                res.Solves += terms.Count == 0 && IsGravityOnly(model, statics) ? 4 : 1;
                // A spectrum combination is solved once, static part only and without notional
                // loads; its terms travel with the result and are combined with it in the member
                // checks.
                if (terms.Count > 0)
                {
                    // The spectrum terms are added to the static part in the checks
                    AnalysisResult staticR = RunOne(model, statics, dam, factors, 0, 0, asdTag);
                    staticR.Spectrum.AddRange(terms);
                    res.Strength.Add(staticR);
                }
                else if (IsGravityOnly(model, statics))
                {
                    // Notional loads (AISC 360-22 Eq. A-7-2 = ECP 205-2026 Eq. 3.7): 4 directions
                    if (progress != null) progress(batch + ", notional loads +X " + sk + " …");
                    // Four separate analyses, with notional loads of 0.002·Yi in +X, −X, +Y and
                    // −Y. Each becomes its own strength result, so every member is checked against
                    // every direction.
                    res.Strength.Add(RunOne(model, statics, dam, factors, Notional, 0, asdTag + " · N+X"));
                    if (progress != null) progress(batch + ", notional loads −X " + sk + " …");
                    res.Strength.Add(RunOne(model, statics, dam, factors, -Notional, 0, asdTag + " · N−X"));
                    if (progress != null) progress(batch + ", notional loads +Y " + sk + " …");
                    res.Strength.Add(RunOne(model, statics, dam, factors, 0, Notional, asdTag + " · N+Y"));
                    if (progress != null) progress(batch + ", notional loads −Y " + sk + " …");
                    res.Strength.Add(RunOne(model, statics, dam, factors, 0, -Notional, asdTag + " · N−Y"));
                }
                else
                {
                    res.Strength.Add(RunOne(model, statics, dam, factors, 0, 0, asdTag));
                }
            }
            // ---- Effective Length Method applicability (ECP 205-2026 §3.5.2 / AISC 360-22
            //      App. 7.2.1(b)): largest second-order-to-first-order storey drift ratio ----
            if (effectiveLength) EffectiveLengthDrift(model, res, factors, progress);
            int svc = 0;
            foreach (LoadCombination c in serviceCombs)
            {
                if (fraction != null) fraction(k / (double)total);
                k++;
                svc++;
                LoadSet ls = LoadSet.ForCombination(c);
                // Service combinations are first order with the nominal stiffness, so an F5 result
                // solved with the same P-Δ setting and without spectrum terms is rebuilt instead
                // of solved again.
                AnalysisResult fr = FromF5(model, f5, c, ls, 1, null);
                if (fr != null)
                {
                    res.Service.Add(fr);            // deflections are first-order: identical
                    res.FromAnalysis++;
                    continue;
                }
                if (progress != null)
                    progress("Design: analysing the service combination " + c.Name + " (" + svc + " of " + serviceCombs.Count + ") …");
                // Solved without the design stiffness factors, so concrete members deflect with
                // their gross stiffness, as the concrete deflection step states.
                res.Service.Add(StructuralAnalysis.Run(model, ls));
                res.Solves++;
            }
            if (fraction != null) fraction(1.0);

            // Method drives the member notes and B1. PDelta here stands for the Effective Length
            // Method; the other three are the Direct Analysis Method, the ECP 205-2007
            // second-order elastic route and the first-order route.
            res.Method = firstOrder ? AnalysisMethod.FirstOrder
                : (dam ? AnalysisMethod.DirectAnalysis
                       : (ecp2007 ? AnalysisMethod.SecondOrderElastic : AnalysisMethod.PDelta));
            // The method notes follow the steel code's name.
            bool ecp = model.SteelCode == SteelDesignCode.Ecp205;
            bool ecpComp = model.SteelCode == SteelDesignCode.Ecp205_2007;
            if (ecp2007)
                res.MethodNotes.Add("Strength combinations: second-order elastic analysis (P-Δ and P-δ, nominal stiffness) –"
                    + " ECP 205-2007 §2.2.2; the analyses of F5 are used where they are the same."
                    + " No stiffness reduction and no notional loads (not ECP 205-2007 requirements); B1 = 1 (P-δ in the analysis); K as given for the axial strength.");
            else if (effectiveLength)
            {
                res.MethodNotes.Add("Strength combinations: second-order P-Δ analysis with the nominal stiffness –"
                    + " " + EffectiveLengthClause(model.SteelCode) + " Effective Length Method (chosen on Design → Codes);"
                    + " P-δ by B1 " + (ecp ? "(§3.6.2.2)" : "(Appendix 8)") + " on each axis; K as given for the axial strength.");
                res.MethodNotes.Add($"Notional loads {Notional}·Yi (Yi = the downward load at each node) in +X, −X, +Y and −Y, each as its own analysis, in the gravity-only strength combinations ({(ecp ? "§3.6.3" : "App. 7.2.2")}).");
                res.MethodNotes.Add(EffectiveLengthDriftNote(res, model.SteelCode));
            }
            else if (firstOrder)
            {
                FirstOrderNotes(model, res);
                if (firstOrderGap != null)
                    res.MethodNotes.Add("Not complete with P-Δ off: " + firstOrderGap
                        + " – these members are checked with the first-order forces and B1 (P-δ) only,"
                        + " without the sway amplification (P-Δ) their code asks for."
                        + " Switch P-Δ on (Analysis tab) for a complete design of them.");
            }
            else
            {
                res.MethodNotes.Add((dam
                    ? "Strength combinations: second-order analysis (P-Δ and P-δ, members cut into at least 4 elements) – "
                      + (ecp ? "ECP 205-2026 §3.5.1 Direct Analysis Method."
                             : (ecpComp ? "AISC 360-22 Chapter C Direct Analysis Method (ECP 205-2007 §2.2.2 permits a second-order elastic analysis)."
                                        : "AISC 360-22 Chapter C Direct Analysis Method."))
                    : "Strength combinations: second-order P-Δ analysis with the nominal stiffness – "
                      + (ecp ? "ECP 205-2026 §3.5.2 Effective Length Method; P-δ by B1 (§3.6.2.2) on each axis."
                             : (ecpComp ? "ECP 205-2007 §2.2.2: P-Δ in the analysis, P-δ by B1 (Eq. 2.9) on each axis."
                                        : "AISC 360-22 Appendix 7 Effective Length Method; P-δ by B1 (Appendix 8) on each axis."))));
                res.MethodNotes.Add($"Notional loads {Notional}·Yi (Yi = the downward load at each node)"
                    + $" in +X, −X, +Y and −Y, each as its own analysis, in the gravity-only strength combinations"
                    + $" ({(ecp ? "ECP 205-2026 §3.6.3.2" : "§C2.2b")}). "
                    + "Combinations with wind or seismic loads have no notional loads: this assumes Δ(second order)/Δ(first order) ≤ 1.7"
                    + (ecp ? "." : " (§C2.2b(d))."));
            }
            // One note per material type among the designed members, in the fixed order steel,
            // aluminum, timber, concrete. Empty notes, such as aluminum or concrete under first
            // order, are not added.
            var used = new List<MaterialType>();
            foreach (Member m in model.Members())
            {
                if (!m.Designed) continue;
                Material mt = model.MaterialOf(m);
                if (mt != null && !used.Contains(mt.Type)) used.Add(mt.Type);
            }
            var order = new[] { MaterialType.Steel, MaterialType.Aluminum, MaterialType.Timber, MaterialType.Concrete };
            foreach (MaterialType t in order)
                if (used.Contains(t))
                {
                    string note = MaterialMethodNote(t, res.Method, model.SteelCode);
                    if (note.Length > 0) res.MethodNotes.Add(note);
                }
            if (model.HasSpectrum)
                res.MethodNotes.Add("Seismic response spectrum (ASCE 7-22 §12.9.1): the CQC forces of the linear modal analysis are added to and subtracted from the static part of each combination,"
                    + " with the axial force and the moments taking either sign (four sets per combination)."
                    + " Second-order effects of the seismic part: see the stability coefficient θ of the spectrum report (§12.8.7).");
            if (model.Areas().Count > 0)
                res.MethodNotes.Add("Shell areas (slabs, walls) keep their full stiffness in the design analysis,"
                    + " and their in-plane forces do not reduce it (no geometric stiffness of the shells;"
                    + " use Analysis → Buckling to check slender walls and plates).");
            // Notices raised by the analyses, each once.
            var runs = new List<AnalysisResult>(res.Strength); runs.AddRange(res.Service);
            // Analysis warnings are gathered from all strength and service results, each text
            // once.
            foreach (AnalysisResult r in runs)
                foreach (string w in r.Warnings)
                    if (!res.Warnings.Contains(w)) res.Warnings.Add(w);
            if (serviceCombs.Count == 0)
                res.Warnings.Add("There are no service combinations, so deflections were not checked.");
            // Three ASD notes: first-order analysis at the ASD loads; ECP 205-2001 with P-Δ at the
            // working loads (α = 1); or the other codes, analysed at 1.6 times the loads and
            // divided back.
            if (allowableCombs.Count > 0 & firstOrder)
                res.MethodNotes.Add(model.SteelCode == SteelDesignCode.Ecp205_2001
                                    ? "ASD combinations (ECP 205-2001): first-order analysis at the working loads; the actual stresses are compared with the allowable stresses,"
                                    + " Case II (wind / earthquake) + 20% (§2.2.3), and P-δ is A1 of Eq. 2.35."
                                    : "ASD combinations (steel by ASD, Design → Codes): first-order analysis at the ASD loads –"
                                    + " the forces are linear in the loads, so they are not scaled by 1.6 and divided back; α = 1.6 is used where the code asks for it:"
                                    + " the amplifiers (αPr)" + (FirstOrderNotional(model)
                                        ? ", the limit αPr ≤ 0.5Py and the notional loads 2.1·α·(Δ/L)·Yi (App. 7.3)."
                                        : " and the limit αPr ≤ Pcr/3 (§3.6.2)."));
            else if (allowableCombs.Count > 0 && model.SteelCode == SteelDesignCode.Ecp205_2001)
                res.MethodNotes.Add("ASD combinations (ECP 205-2001): analysed at the working loads with P-Δ (and notional loads 0.002·Yi in the gravity-only combinations –"
                    + " not an ECP 205-2001 requirement, conservative); the actual stresses are compared with the allowable stresses,"
                    + " Case II (wind / earthquake) + 20% (§2.2.3), and P-δ is A1, A2 of Eq. 2.35.");
            else if (allowableCombs.Count > 0)
                res.MethodNotes.Add("ASD combinations (steel by ASD, Design → Codes): analysed at α = 1.6 times the ASD loads (notional loads 0.002·α·Yi,"
                    + " τb with αPr/Py), and the member forces divided by 1.6 for the checks"
                    + $" ({(model.SteelCode == SteelDesignCode.Ecp205 ? "ECP 205-2026 Ch. 3" : "AISC 360-22 §C2")}).");
            // The seismic load cases have no ASD combination under ECP 205-2026, so steel by ASD
            // is reported as unchecked for them.
            if (SteelAsd(model) && model.SteelCode == SteelDesignCode.Ecp205 && HasSteel(model)
                && model.LoadCases.Exists(x => x.Type == LoadCaseType.Seismic))
                res.Warnings.Add("ECP 205-2026 §2.3.2 has no seismic ASD combination: the steel members (by ASD) were not checked for the seismic load cases. Use LRFD (Design → Codes) to include them.");
            if (SteelAsd(model) && allowableCombs.Count == 0 && HasSteel(model))
                res.Warnings.Add("Steel is designed by ASD (Design → Codes) but no ASD combination is chosen: the steel members were not checked.");
            // Strength combinations matter for everything except steel designed by ASD; NeedsLrfd
            // tells whether any such member or any area exists.
            if (design.Count == 0 && NeedsLrfd(model))
                res.Warnings.Add("There are no strength (LRFD) combinations: concrete, aluminum and timber members, slabs and walls were not checked.");
            return res;
        }

        /// <summary>α (1.6) applied to the ASD loads — ECP 205-2001 §2.2.3 keeps the actual
        /// stresses on the ASD loads instead (α = 1).</summary>
        public static double AlphaFor(DrawingModel model)
        {
            // Used for the analysis scaling and for the first-order drift. ECP 205-2001 gives 1,
            // so its ASD loads are never scaled.
            return model.SteelCode == SteelDesignCode.Ecp205_2001 ? 1.0 : AsdAlpha;
        }

        /// <summary>α of the strength/ASD design analyses: AlphaFor only when P-Δ is on; with
        /// P-Δ off no α is applied to the analysis loads.</summary>
        public static double AnalysisAlpha(DrawingModel model)
        {
            // With P-Δ off the forces are linear in the loads, so scaling them up and back would
            // change nothing; α stays 1 and SetsFor divides by 1.
            return model.PDelta ? AlphaFor(model) : 1.0;
        }

        public static bool SteelAsd(DrawingModel model)
        {
            return model.SteelMethod == SteelDesignMethod.Asd;
        }

        /// <summary>An analysis result that belongs to an ASD load combination.</summary>
        public static bool IsAsd(AnalysisResult r)
        {
            return r != null && r.Loads != null && r.Loads.Combination != null
                && r.Loads.Combination.Type == CombinationType.Allowable;
        }
        /// <summary>LRFD set of the design strength results.</summary>
        public static List<AnalysisResult> LrfdSets(DesignResults res)
        {
            return res.Strength.FindAll(r => !IsAsd(r));
        }

        /// <summary>Design analysis sets for a member material; steel designed by ASD uses the
        /// ASD analyses, others the strength (LRFD) ones (<paramref name="scale"/> divides
        /// the member forces by α for ASD).</summary>
        internal static List<AnalysisResult> SetsFor(DrawingModel model, DesignResults res,
                                                    Material mat, out double scale)
        {
            // Only steel under ASD reads the ASD results, with scale = 1/α: 1/1.6 = 0.625 with P-Δ
            // on brings the forces of the 1.6× analyses back to the ASD level, and the scale is 1
            // with P-Δ off. Every other material reads the non-ASD results with scale 1.
            bool asd = mat != null && mat.Type == MaterialType.Steel && SteelAsd(model);
            scale = asd ? 1.0 / AnalysisAlpha(model) : 1.0;
            return res.Strength.FindAll(r => IsAsd(r) == asd);
        }

        private static bool HasSteel(DrawingModel model)
        {
            // Only designed members count: a steel member left out of the design does not make the
            // model a steel model.
            foreach (Member m in model.Members())
            {
                Material mat = model.MaterialOf(m);
                if (m.Designed && mat != null && mat.Type == MaterialType.Steel) return true;
            }
            return false;
        }

        private static bool NeedsLrfd(DrawingModel model)
        {
            // Areas always need strength combinations, and so does any designed member that is not
            // steel designed by ASD.
            if (model.Areas().Count > 0) return true;
            foreach (Member m in model.Members())
            {
                Material mat = model.MaterialOf(m);
                if (m.Designed && mat != null && !(mat.Type == MaterialType.Steel && SteelAsd(model))) return true;
            }
            return false;
        }

        private static AnalysisResult RunOne(DrawingModel model, LoadSet ls, bool dam,
                                             Dictionary<Member, MemberStiffnessFactors> factors,
                                             double nx, double ny, string tag)
        {
            // The Direct Analysis Method cuts each member into at least 4 elements and uses the
            // consistent geometric stiffness; the Effective Length run keeps one element per
            // member. Both are second order, with the base stiffness factors and the given
            // notional ratios.
            var options = new AnalysisOptions
            {
                PDelta = true,                           // second order effects
                ConsistentGeometric = dam,               // Direct Analysis Method: consistent bar geometry
                MinPieces = dam ? 4 : 1,                 // Chapter C: members cut into at least 4 elements
                MemberFactors = factors,
                NotionalX = nx,
                NotionalY = ny,
                Label = dam ? "DAM" : "ELM"
            };
            AnalysisResult r;
            try { r = FrameSolver.Run(model, ls, options); }
            catch (AnalysisException ex)
            {
                // The failure is rethrown naming the method, the combination and the tag, so a
                // failure in one of the four notional runs can be traced. Under the Direct
                // Analysis Method the message also points to the Effective Length Method.
                string strong = dam ? "Design analysis (Direct Analysis Method: 0.8·EA, 0.8·EI, P-Δ and P-δ"
                                    : "Design analysis (P-Δ";
                string with = (nx != 0 || ny != 0) ? ", with notional loads" : "";
                throw new AnalysisException(strong + with + ") of " + ls.Name + tag + ": " + ex.Message
                    + (dam ? "\n\nWith AISC 360-22, the Effective Length Method (Design → Codes → Stability)"
                           + " analyses with the nominal stiffness; its member checks show which members buckle"
                           + " (ratio ∞)." : ""));
            }
            if (dam)
            {
                // τb = 4α(1-α) while αPr/Py > 0.5, α = Pr/Py (the largest axial over the member);
                // recompute once with 0.8·τb·EI for those members.
                UnitSystem u = model.Units;
                // reduced stays null until some member needs τb, so the first solve stands when no
                // member passes αPr/Py = 0.5.
                Dictionary<Member, MemberStiffnessFactors> reduced = null;
                var tauNotes = new List<string>();
                foreach (Member m in model.Members())
                {
                    Material mat = model.MaterialOf(m);
                    Section sec = model.GetSection(m.SectionId);
                    if (mat == null || sec == null) continue;
                    // Only steel and aluminum members get τb, with Fy or Fcy as the yield stress.
                    if (mat.Type != MaterialType.Steel && mat.Type != MaterialType.Aluminum) continue;
                    double py = mat.Type == MaterialType.Steel
                        ? SteelMaterial.Of(mat).Fy
                        : AluminumMaterial.Of(mat).Fcy;
                    // The section area is converted to mm², and Py = yield stress × Ag; a zero
                    // area or stress leaves the member unreduced.
                    double ag = sec.Properties.A * u.LengthToMm * u.LengthToMm;   // mm²
                    double pyf = py * ag;                                         // compression yield
                    if (pyf <= 0) continue;
                    // the member's own axial force — from the fine stations
                    double pmax = 0;
                    // Largest compression at either end of each of the member's elements; a member
                    // in tension only (positive N) keeps pmax at 0.
                    foreach (AnalysisElement el in MemberForces.ElementsOf(r, m))
                        pmax = Math.Max(pmax, Math.Max(-el.N(0), -el.N(el.L)));   // N>0 tension
                    // For ASD runs the loads were already multiplied by α, so this ratio is
                    // αPr/Py. pr = 0.7 gives τb = 4·0.7·0.3 = 0.84 and an EI factor of 0.8·0.84 =
                    // 0.672; pr of 0.5 or less keeps 0.8.
                    double pr = pmax * u.ForceToN / pyf;
                    if (pr <= 0.5) continue;
                    // The floor of 0.01 keeps the stiffness positive when pr reaches 1 or more,
                    // where 4·pr·(1 − pr) would be zero or negative.
                    double tau = Math.Max(0.01, 4 * pr * (1 - pr));
                    // The base factors are copied when the first member needs reduction, so the
                    // dictionary shared by all runs is not changed.
                    if (reduced == null) reduced = new Dictionary<Member, MemberStiffnessFactors>(factors);
                    reduced[m] = new MemberStiffnessFactors(0.8, 0.8 * tau);
                    tauNotes.Add(m.Id + " (τb = " + tau.ToString("0.###") + ")");
                }
                if (reduced != null)
                {
                    // One re-solve with the reduced stiffness; the τb values come from the first
                    // solve's forces and are not iterated further.
                    options.MemberFactors = reduced;
                    try { r = FrameSolver.Run(model, ls, options); }
                    catch (AnalysisException ex)
                    { throw new AnalysisException("Design analysis (Direct Analysis Method with τb) of "
                                                  + ls.Name + tag + ": " + ex.Message); }
                    r.MethodNotes.Add("  τb < 1 (αPr/Py > 0.5) for member(s) " + string.Join(", ", tauNotes)
                                      + ": analysed with 0.8·τb·EI.");
                }
            }
            r.TitleSuffix = tag;
            // This is a second-order design analysis, not the Results view's first-order one
            r.Method = dam ? AnalysisMethod.DirectAnalysis : AnalysisMethod.PDelta;
            // The tag of the notional direction is read from the signs of nx and ny, X first; a
            // run has only one of them non-zero.
            if (nx != 0 || ny != 0)
                r.MethodNotes.Add("  notional loads " + (nx > 0 ? "+X" : nx < 0 ? "−X" : ny > 0 ? "+Y" : "−Y") + " (" + Notional + "·Yi)");
            return r;
        }

        /// <summary>Why the member's material has no first-order (P-Δ off) sway method here
        /// (second-order effects the checks do not include), or null when its code has one.</summary>
        public static string FirstOrderGap(DrawingModel model, Member m)
        {
            // Returns a short name of the missing first-order sway method. It returns null when
            // the member is not designed, lacks material or section, or its code has its own
            // first-order method.
            if (m == null || !m.Designed) return null;
            Material mat = model.MaterialOf(m);
            Section sec = model.GetSection(m.SectionId);
            if (mat == null || sec == null) return null;
            switch (mat.Type)
            {
                case MaterialType.Steel:
                    // A tapered member is judged by its start section, as elsewhere in the design.
                    if (sec.IsTapered)
                    {
                        Section cap = model.SectionAt(m, 0);
                        if (cap != null) sec = cap;
                    }
                    // Cold-formed steel is reported whatever the steel code, since this test comes
                    // before the code tests.
                    if (ColdFormedGeometry.From(sec, model.Units) != null)
                        return "cold-formed steel";
                    if (model.SteelCode == SteelDesignCode.Ecp205_2001)
                        return null;                        // ECP 205-2001 §2.2.3 (ASD)
                    if (model.SteelCode == SteelDesignCode.Ecp205_2007)
                        return "ECP 205-2007 (B2 of §2.2.2)";
                    if (model.SteelCode == SteelDesignCode.Aisc360)
                        return AiscGap;
                    return null;                            // ECP 205-2026 §3.6.2.1 (multiplier A)
                case MaterialType.Aluminum:
                    return "aluminum (ADM 2020)";
                case MaterialType.Concrete:
                    return "concrete (ACI 318 sway magnifier δs)";
                default:
                    return null;
            }
        }

        /// <summary>True when every designed member has a first-order (P-Δ off) design method;
        /// otherwise <paramref name="why"/> lists the gaps.</summary>
        public static bool FirstOrderDesign(DrawingModel model, out string why)
        {
            // Collects the distinct gaps of all members, e.g. "cold-formed steel, aluminum (ADM
            // 2020)", and returns true only when there is none.
            why = null;
            var names = new List<string>();
            foreach (Member m in model.Members())
            {
                string n = FirstOrderGap(model, m);
                if (n != null && !names.Contains(n)) names.Add(n);
            }
            if (names.Count == 0) return true;
            why = string.Join(", ", names);
            return false;
        }

        /// <summary>Identifies which design analysis procedure the model's settings give, so
        /// a result can be matched with the method behind it (<seealso cref="DesignRecheck"/>):
        /// "" with P-Δ on and the Direct Analysis Method.</summary>
        public static string AnalysisSignature(DrawingModel model)
        {
            // With P-Δ on, the text names the Effective Length Method or ECP 205-2007, and is
            // empty for the Direct Analysis Method; with P-Δ off it names the first-order route.
            if (model.PDelta)
                return EffectiveLengthMethod(model) ? "Effective Length Method"
                    : Ecp2007SecondOrder(model) ? "ECP 205-2007 second-order elastic" : "";
            return FirstOrderNotional(model) ? "first order + App. 7.3 notional loads" : "first order";
        }

        private static bool FirstOrderNotional(DrawingModel model)
        {
            // Returns false, so AnalyseFirstOrder solves each combination once without notional
            // loads, DesignAnalysisReasons skips its Appendix 7.3 branch, and the ASD note quotes
            // the αPr ≤ Pcr/3 limit.
            return false;
        }

        /// <summary>First-order design analyses (P-Δ off) of the strength / ASD combinations.</summary>
        private static void AnalyseFirstOrder(DrawingModel model, DesignResults res, List<LoadCombination> design,
            Dictionary<Member, MemberStiffnessFactors> factors, Action<string> progress, Action<double> fraction,
            int total, ResultStore f5 = null)
        {
            // One load set and one tag per combination, in the same order as design. ASD
            // combinations are tagged but not scaled, since α is 1 with P-Δ off.
            var sets = new List<LoadSet>();
            var tags = new List<string>();
            foreach (LoadCombination c in design)
            {
                LoadSet ls = LoadSet.ForCombination(c);
                string tag = "";
                if (c.Type == CombinationType.Allowable) tag = " · ASD";
                sets.Add(ls);
                tags.Add(tag);
            }
            bool notional = FirstOrderNotional(model);
            double n = 0;
            if (notional)
            {
                // Notional branch: every combination is solved once to find the largest column
                // drift ratio, ASD ones multiplied by α. Then n = max(0.0042, 2.1·drift): a drift
                // of 0.003 gives 0.0063, and a drift of 0.001 gives 0.0042.
                double drift = 0;
                for (int i = 0; i < sets.Count; i++)
                {
                    if (progress != null) progress($"Design: first-order drift of {design[i].Name} ({i + 1} of {sets.Count}) …");
                    AnalysisResult r = RunFirst(model, ResponseSpectrum.StaticPart(model, sets[i]), factors, 0, 0, tags[i]);
                    res.Solves++;
                    double a = design[i].Type == CombinationType.Allowable ? AlphaFor(model) : 1.0;
                    drift = Math.Max(drift, a * MaxColumnDriftRatio(model, r));
                }
                n = Math.Max(0.0042, 2.1 * drift);
                res.FirstOrderNotional = n;
                res.FirstOrderDrift = drift;
            }
            for (int i = 0; i < sets.Count; i++)
            {
                // Progress counts the strength and ASD combinations against the same total as
                // Analyse, whose service loop continues after them.
                if (fraction != null) fraction(i / (double)Math.Max(1, total));
                LoadCombination c = design[i];
                LoadSet statics = ResponseSpectrum.StaticPart(model, sets[i]);
                List<SpectrumTerm> terms = ResponseSpectrum.TermsFor(model, sets[i]);
                string sk = $"({i + 1} of {sets.Count})";
                if (!notional)
                {
                    // Reusing F5 needs no stiffness factors and no spectrum terms. The tag is
                    // passed, so FromF5 re-solves from the stored displacements with the design
                    // title.
                    if (factors.Count == 0 && terms.Count == 0)
                    {
                        AnalysisResult fr = FromF5(model, f5, c, statics, 1, tags[i]);
                        if (fr != null)
                        {
                            res.Strength.Add(fr);
                            res.FromAnalysis++;
                            continue;
                        }
                    }
                    if (progress != null) progress($"Design: first-order analysis of {c.Name} {sk} …");
                    AnalysisResult r = RunFirst(model, statics, factors, 0, 0, tags[i]);
                    res.Solves++;
                    // Spectrum terms travel with the static result and are combined with it in the
                    // member checks.
                    r.Spectrum.AddRange(terms);
                    res.Strength.Add(r);
                }
                else
                {
                    // When the branch is active, each combination gets four notional directions:
                    // +X, −X, +Y and −Y, each its own result.
                    for (int dir = 0; dir < 4; dir++)
                    {
                        double nx = dir == 0 ? n : dir == 1 ? -n : 0;
                        double ny = dir == 2 ? n : dir == 3 ? -n : 0;
                        string name = dir == 0 ? "N+X" : dir == 1 ? "N−X" : dir == 2 ? "N+Y" : "N−Y";
                        if (progress != null) progress($"Design: first-order analysis of {c.Name}, notional loads {name} {sk} …");
                        AnalysisResult r = RunFirst(model, statics, factors, nx, ny, tags[i] + " · " + name);
                        res.Solves++;
                        r.Spectrum.AddRange(terms);
                        res.Strength.Add(r);
                    }
                }
            }
        }

        /// <summary>The result of the F5 analysis of the same combination, rebuilt for the
        /// design, or null when there is none that can be used.</summary>
        private static AnalysisResult FromF5(DrawingModel model, ResultStore f5, LoadCombination c,
                                             LoadSet loads, double alpha, string tag)
        {
            // Only an F5 store of this same model object qualifies.
            if (f5 == null || f5.Model != model) return null;
            // A tagged rebuild is only made with P-Δ off, where FrameSolver recomputes the result
            // first order from the preset displacements.
            if (tag != null && model.PDelta) return null;
            // Combinations with spectrum terms are never reused, because the design needs the
            // static part apart.
            if (ResponseSpectrum.TermsFor(model, loads).Count > 0) return null;
            int index = model.Combinations.IndexOf(c);
            for (int g = 0; g < f5.Count; g++)
            {
                ResultStore.Entry e = f5.Info(g);
                // The entry must belong to this combination and be solved with the same P-Δ
                // setting; envelopes, mode shapes and reruns are skipped.
                if (e.CombinationIndex != index || e.IsEnvelope || e.IsModeShape || e.Rerun
                    || e.PDelta != model.PDelta) continue;
                try
                {
                    AnalysisResult r = f5[g];
                    // An unusable matching entry ends the search with null rather than trying
                    // later entries.
                    if (r == null || r.U == null || r.U.Length == 0 || r.Spectrum.Count > 0) return null;
                    // The displacements are cloned before any scaling by alpha, so the stored F5
                    // result keeps its own values.
                    double[] u = (double[])r.U.Clone();
                    if (alpha != 1)
                        for (int p = 0; p < u.Length; p++) u[p] *= alpha;
                    // Untagged reuse rebuilds the result from the displacements with the F5
                    // iteration count. Tagged reuse solves first order with the preset
                    // displacements and no stiffness factors, then sets the title and the method.
                    if (tag == null) return StructuralAnalysis.Rebuild(model, loads, u, e.Iterations);
                    var options = new AnalysisOptions
                    {
                        MemberFactors = new Dictionary<Member, MemberStiffnessFactors>(),
                        Label = "1st order",
                        PresetU = u
                    };
                    AnalysisResult fr = FrameSolver.Run(model, loads, options);
                    fr.TitleSuffix = tag;
                    fr.Method = AnalysisMethod.FirstOrder;
                    return fr;
                }
                catch (AnalysisException)
                {
                    // A failed rebuild returns null, so the caller solves the combination itself.
                    return null;
                }
            }
            return null;
        }

        /// <summary>Why the design solves analyses of its own instead of using those of the
        /// Results tab, and how many (<paramref name="solves"/>).</summary>
        public static List<string> DesignAnalysisReasons(DrawingModel model, out int solves)
        {
            // Mirrors the counting of Analyse to explain the extra solves; each reason adds its
            // own count to solves.
            var reasons = new List<string>();
            solves = 0;
            var strength = new List<LoadCombination>();
            var service = new List<LoadCombination>();
            foreach (LoadCombination c in model.Combinations)
            {
                if (!c.UseInDesign) continue;
                // Same filter as Analyse: ASD combinations count with the strength ones only when
                // steel is designed by ASD.
                if (c.Type == CombinationType.Strength || (c.Type == CombinationType.Allowable && SteelAsd(model))) strength.Add(c);
                else if (c.Type == CombinationType.Service) service.Add(c);
            }
            // Without strength or ASD combinations there is nothing to explain, and solves stays
            // 0.
            if (strength.Count == 0) return reasons;
            int spectra = 0;
            foreach (LoadCombination c in strength)
                if (ResponseSpectrum.TermsFor(model, LoadSet.ForCombination(c)).Count > 0) spectra++;
            int serviceSpectra = 0;
            foreach (LoadCombination c in service)
                if (ResponseSpectrum.TermsFor(model, LoadSet.ForCombination(c)).Count > 0) serviceSpectra++;
            // With P-Δ on (ECP 205-2007 excepted), runs counts four solves per gravity-only
            // combination and one otherwise: 3 gravity-only and 2 wind combinations give 3·4 + 2 =
            // 14.
            if (model.PDelta && !Ecp2007SecondOrder(model))
            {
                int runs = 0;
                foreach (LoadCombination c in strength)
                {
                    LoadSet ls = LoadSet.ForCombination(c);
                    runs += ResponseSpectrum.TermsFor(model, ls).Count == 0
                            && IsGravityOnly(model, ResponseSpectrum.StaticPart(model, ls)) ? 4 : 1;
                }
                bool ecp = model.SteelCode == SteelDesignCode.Ecp205;
                if (EffectiveLengthMethod(model))
                {
                    // The Effective Length Method doubles the count, one first-order re-solve per
                    // result for the drift limit, so 14 runs give 28 solves.
                    solves += 2 * runs;
                    reasons.Add("P-Δ is on and the Effective Length Method is chosen (" + EffectiveLengthClause(model.SteelCode)
                        + ", Design → Codes → Stability). Every strength" + (SteelAsd(model) ? " / ASD" : "")
                        + " combination is solved again, second order with the nominal stiffness, and the gravity-only combinations four times, with notional loads 0.002·Yi in +X, −X, +Y and −Y"
                        + (SteelAsd(model) ? "; the ASD combinations at 1.6 × their loads" : "")
                        + $" – {Counted(runs, "analysis")} for {Counted(strength.Count, "combination")} – and each once more first order for the method's limit Δ2/Δ1 ≤ 1.5 – {Counted(runs, "analysis")}.");
                }
                else
                {
                    solves += runs;
                    reasons.Add("P-Δ is on, so the design uses the Direct Analysis Method ("
                        + (ecp ? "ECP 205-2026 §3.5.1" : "AISC 360-22 Chapter C")
                        + "). Its forces are not those of the Results tab: every strength" + (SteelAsd(model) ? " / ASD" : "")
                        + " combination is solved again, second order, with the stiffness reduced to 0.8EA and 0.8τbEI, and the gravity-only combinations four times, with notional loads 0.002·Yi in +X, −X, +Y and −Y"
                        + (SteelAsd(model) ? "; the ASD combinations at 1.6 × their loads (second order is not linear, so the F5 result cannot be scaled)" : "")
                        + $" – {Counted(runs, "analysis")} for {Counted(strength.Count, "combination")}.");
                }
                // Service spectrum combinations are solved again in every case, to keep their
                // static part and spectrum apart.
                if (serviceSpectra > 0)
                {
                    solves += serviceSpectra;
                    reasons.Add(Counted(serviceSpectra, "service combination") + " with a response spectrum: the design keeps the static part and the spectrum apart (the Results tab shows them as an envelope).");
                }
                return reasons;
            }
            if (FirstOrderNotional(model))
            {
                // Five solves per combination: one for the drift, then four notional directions.
                solves += strength.Count * 5;
                reasons.Add("AISC 360-22 Appendix 7.3 (First-Order Analysis Method, P-Δ off) adds notional loads N = 2.1·α·(Δ/L)·Yi ≥ 0.0042·Yi to every combination, in +X, −X, +Y and −Y. "
                    + $"Δ/L is the largest first-order column drift, so each combination is solved once for it and then four times with the notional loads – {Counted(strength.Count * 5, "analysis")} for {Counted(strength.Count, "combination")}.");
            }
            else if (BaseFactors(model, false).Count > 0)
            {
                // Without the Direct Analysis factors, BaseFactors has entries only for concrete
                // members, whose cracked stiffness differs from that of the Results tab.
                solves += strength.Count;
                reasons.Add("The model has concrete members: the design uses the cracked stiffness (0.70·Ig for columns, 0.35·Ig for beams, ACI 318-19 Table 6.6.3.1.1(a)), while the Results tab uses the gross stiffness. The stiffness is different, so every strength combination is solved again – "
                    + Counted(strength.Count, "analysis") + ".");
            }
            else if (spectra > 0)
            {
                // Reached only with no concrete members; each spectrum combination needs its
                // static part solved on its own.
                solves += spectra;
                reasons.Add(Counted(spectra, "combination") + " with a response spectrum: the design needs the static part and the spectrum terms apart (the Results tab shows them combined, as an envelope), so the static part is solved again – "
                    + Counted(spectra, "analysis") + ".");
            }
            if (serviceSpectra > 0)
            {
                solves += serviceSpectra;
                reasons.Add(Counted(serviceSpectra, "service combination") + " with a response spectrum: solved again with the static part and the spectrum apart, for the deflection checks.");
            }
            return reasons;
        }

        private static AnalysisResult RunFirst(DrawingModel model, LoadSet ls,
                                               Dictionary<Member, MemberStiffnessFactors> factors,
                                               double nx, double ny, string tag)
        {
            // Plain first-order options: only the stiffness factors and any notional loads differ
            // from the F5 analysis.
            var options = new AnalysisOptions
            {
                MemberFactors = factors,
                NotionalX = nx,
                NotionalY = ny,
                Label = "1st order"
            };
            AnalysisResult r;
            try { r = FrameSolver.Run(model, ls, options); }
            catch (AnalysisException ex)
            { throw new AnalysisException("Design analysis (first order) of " + ls.Name + tag + ": " + ex.Message); }
            r.TitleSuffix = tag;
            r.Method = AnalysisMethod.FirstOrder;
            // The note shows the notional ratio without its sign, to 4 digits; the direction comes
            // from the signs.
            if (nx != 0 || ny != 0)
                r.MethodNotes.Add("  additional notional loads " + (nx > 0 ? "+X" : nx < 0 ? "−X" : ny > 0 ? "+Y" : "−Y")
                    + " (" + DesignFormat.Num(Math.Abs(nx != 0 ? nx : ny), 4) + "·Yi, AISC 360-22 Eq. A-7-2)");
            return r;
        }

        /// <summary>Largest horizontal drift / height of the single columns.</summary>
        public static double MaxColumnDriftRatio(DrawingModel model, AnalysisResult r)
        {
            double max = 0;
            foreach (Member m in model.Members())
            {
                // Each column member is taken on its own, braces excluded: horizontal drift
                // between its ends over its vertical height. dx = 6 mm and dy = 8 mm over 3000 mm
                // give 10/3000 = 0.0033; members with no height or missing displacements are
                // skipped.
                if (!IsColumn(m) || m.DesignRole == MemberRole.Brace) continue;
                double h = Math.Abs(m.N2.Position.Z - m.N1.Position.Z);
                if (h < 1e-9) continue;
                NodeDisplacement d1 = r.Displacement(m.N1);
                NodeDisplacement d2 = r.Displacement(m.N2);
                if (d1 == null || d2 == null) continue;
                double dx = d2.Ux - d1.Ux;
                double dy = d2.Uy - d1.Uy;
                max = Math.Max(max, Math.Sqrt(dx * dx + dy * dy) / h);
            }
            return max;
        }

        /// <summary>Largest ratio of the second-order to the first-order storey drift over the
        /// strength analyses (Effective Length Method limit).</summary>
        private static void EffectiveLengthDrift(DrawingModel model, DesignResults res,
                                                 Dictionary<Member, MemberStiffnessFactors> factors,
                                                 Action<string> progress)
        {
            // For each strength result, the same loads, notional loads and stiffness factors are
            // solved first order, and the ratio of the largest storey drift ratios is kept. For
            // example, 0.006 second order against 0.005 first order gives 1.2. Results without
            // loads or without first-order drift are skipped, and the worst ratio and its result
            // title go into res.
            double worst = 0;
            string worstOf = null;
            int k = 0;
            foreach (AnalysisResult r in res.Strength)
            {
                k++;
                if (r.Loads == null) continue;
                if (progress != null)
                    progress($"Design: first-order drift for the Effective Length Method limit ({k} of {res.Strength.Count}) …");
                // The notional loads of the second-order run are read back from its options; a
                // result without options gets none.
                AnalysisOptions o = r.Options ?? AnalysisOptions.FirstOrder;
                AnalysisResult first = RunFirst(model, r.Loads, factors, o.NotionalX, o.NotionalY, r.TitleSuffix);
                res.Solves++;
                double d1 = MaxStoryDriftRatio(model, first);
                double d2 = MaxStoryDriftRatio(model, r);
                if (d1 < 1e-12) continue;
                double ratio = d2 / d1;
                if (ratio > worst)
                {
                    worst = ratio;
                    worstOf = r.Title;
                }
            }
            res.DriftRatio = worst;
            res.DriftRatioOf = worstOf;
        }

        /// <summary>Largest horizontal drift / height of the storey columns, a column made of
        /// several collinear members counted as one.</summary>
        public static double MaxStoryDriftRatio(DrawingModel model, AnalysisResult r)
        {
            // Node-to-members map: a node where exactly two members meet is where a column may
            // continue.
            var byNode = new Dictionary<Node, List<Member>>();
            List<Member> members = model.Members();
            foreach (Member m in members)
            {
                foreach (Node n in new[] { m.N1, m.N2 })
                {
                    List<Member> list;
                    if (!byNode.TryGetValue(n, out list)) byNode[n] = list = new List<Member>();
                    list.Add(m);
                }
            }
            double max = 0;
            var done = new HashSet<Member>();
            // Each storey column is extended at both ends through collinear column members, so a
            // column split by intermediate nodes counts from its outermost ends. The done set puts
            // each member in one chain only.
            foreach (Member m in members)
            {
                if (!IsStoreyColumn(m) || done.Contains(m)) continue;
                done.Add(m);
                Node n1 = m.N1;
                Node n2 = m.N2;
                foreach (bool first in new[] { true, false })
                {
                    Member current = m;
                    Node end = first ? n1 : n2;
                    // The guard of 1000 steps bounds the walk along one chain.
                    for (int guard = 0; guard < 1000; guard++)
                    {
                        Member next = Continuation(current, end);
                        if (next == null || done.Contains(next)) break;
                        done.Add(next);
                        end = next.N1 == end ? next.N2 : next.N1;
                        current = next;
                    }
                    if (first) n1 = end; else n2 = end;
                }
                // Drift over the combined height: two members of 3 m each, with the top moving 12
                // mm relative to the bottom, give 12/6000 = 0.002.
                double h = Math.Abs(n2.Position.Z - n1.Position.Z);
                if (h < 1e-9) continue;
                NodeDisplacement d1 = r.Displacement(n1);
                NodeDisplacement d2 = r.Displacement(n2);
                if (d1 == null || d2 == null) continue;
                double dx = d2.Ux - d1.Ux;
                double dy = d2.Uy - d1.Uy;
                max = Math.Max(max, Math.Sqrt(dx * dx + dy * dy) / h);
            }
            return max;

            // Columns by IsColumn with braces excluded, the same rule as MaxColumnDriftRatio.
            static bool IsStoreyColumn(Member c)
            {
                return IsColumn(c) && c.DesignRole != MemberRole.Brace;
            }

            Member Continuation(Member c, Node n)
            {
                List<Member> at = byNode[n];
                // Continues only through a node with exactly two members, where the next member is
                // a storey column parallel to this one: |a×b| ≤ 1e-6·|a||b|, a sine of the angle
                // of at most 1e-6.
                if (at.Count != 2) return null;
                Member next = at[0] == c ? at[1] : at[0];
                if (!IsStoreyColumn(next)) return null;
                Point3D a = c.N2.Position - c.N1.Position;
                Point3D b = next.N2.Position - next.N1.Position;
                double cross = Point3D.Cross(a, b).Length;
                double norm = a.Length * b.Length;
                return norm > 0 && cross <= 1e-6 * norm ? next : null;
            }
        }

        /// <summary>Method note of the Effective Length Method drift limit.</summary>
        public static string EffectiveLengthDriftNote(DesignResults res, SteelDesignCode code = SteelDesignCode.Aisc360)
        {
            string clause = EffectiveLengthLimitClause(code);
            // A drift ratio of 0 means no column drifted in any design analysis, so the note says
            // so rather than judging the limit.
            if (res.DriftRatio <= 0)
                return "Effective Length Method limit (" + clause + "): Δ(second order)/Δ(first order) – no column drift in the design analyses.";
            string v = DesignFormat.Num(res.DriftRatio, 3);
            return res.DriftRatio <= EffectiveLengthDriftLimit
                ? $"Effective Length Method limit ({clause}): largest Δ(second order)/Δ(first order) = {v} ≤ {EffectiveLengthDriftLimit} ({res.DriftRatioOf}) – the method is permitted."
                : $"NOT PERMITTED: Δ(second order)/Δ(first order) = {v} > {EffectiveLengthDriftLimit} ({res.DriftRatioOf}). {clause} does not permit the Effective Length Method – "
                  + "choose the Direct Analysis Method (Design → Codes → Stability) and Check again.";
        }

        private static void FirstOrderNotes(DrawingModel model, DesignResults res)
        {
            // A code with its own approximate first-order method gets a description of it; AISC
            // 360-22 gets null and so the warning that second-order effects are missing.
            string method = model.SteelCode == SteelDesignCode.Ecp205_2001 ? "ECP 205-2001 (K and A1 of Eq. 2.35)"
                : model.SteelCode == SteelDesignCode.Ecp205 ? "ECP 205-2026 §3.5.2 with the multiplier A of §3.6.2.1"
                : model.SteelCode == SteelDesignCode.Ecp205_2007 ? "ECP 205-2007 §2.2.2: B1 (Eq. 2.9) only – the sway factor B2 is not included yet"
                : null;
            if (method == null)
            {
                res.MethodNotes.Add("WARNING – " + NoSecondOrderWarning);
                res.MethodNotes.Add("Strength combinations: first-order (linear) analysis with the nominal stiffness – the analysis of F5 with P-Δ off – the forces as they are;"
                    + " the steel checks use K as given and B1 (P-δ) on each axis, but no sway amplification (P-Δ) and no notional loads.");
                return;
            }
            res.MethodNotes.Add("Strength combinations: first-order (linear) analysis with the nominal stiffness – the analysis of F5 with P-Δ off;"
                + " second-order effects by the design code's approximate method: " + method + ". No P-Δ analysis is made.");
            // FirstOrderNotional is set only by the notional branch of AnalyseFirstOrder;
            // otherwise the note says why there are none.
            if (res.FirstOrderNotional > 0)
                res.MethodNotes.Add("Additional notional loads N = 2.1α(Δ/L)·Yi ≥ 0.0042·Yi (AISC 360-22 Eq. A-7-2) in every strength / ASD combination, in +X, −X, +Y and −Y, each as its own analysis: "
                    + "Δ/L = " + DesignFormat.Num(res.FirstOrderDrift, 4) + " (the largest first-order drift ratio of the columns, α included) → N = "
                    + DesignFormat.Num(res.FirstOrderNotional, 4) + "·Yi.");
            else
                res.MethodNotes.Add("No notional loads: " + (model.SteelCode == SteelDesignCode.Ecp205_2001
                    ? "ECP 205-2001 covers sway by the buckling length (K as given) and the amplification A1."
                    : model.SteelCode == SteelDesignCode.Ecp205
                        ? "the multiplier A takes the geometric imperfections into account (ECP 205-2026 §3.5.2)."
                        : "the design code's first-order method does not use them."));
        }

        /// <summary>The material the member is designed with: a tapered member's start section
        /// material, the section's concrete cover and reinforcement, the member's own design
        /// overrides.</summary>
        public static Material DesignMaterialOf(DrawingModel model, Member m)
        {
            Material mat = model.MaterialOf(m);
            Section sec = model.GetSection(m.SectionId);
            // Tapered members take the material of their start section, and that section supplies
            // the cover and ratio below.
            if (sec != null && sec.IsTapered)
            {
                Section start = model.SectionAt(m, 0);
                if (start != null)
                {
                    mat = model.GetMaterial(start.MaterialId);
                    sec = start;
                }
            }
            // When the section carries its own cover or reinforcement ratio, they are written on a
            // clone of the material (concrete only) rather than on the model's shared material.
            if (mat != null && sec != null && (sec.CoverMm.HasValue || sec.RhoColumnPct.HasValue))
            {
                Material copy = mat.Clone();
                ConcreteMaterial concrete = copy as ConcreteMaterial;
                if (concrete != null)
                {
                    concrete.CoverMm = sec.CoverFor(mat);
                    concrete.RhoColumnPct = sec.RhoFor(mat);
                }
                mat = copy;
            }
            // The member's own design overrides are applied last, over the section values.
            if (mat != null) mat = m.DesignMaterial(mat);
            return mat;
        }

        /// <summary>Checks one member against the design analyses.</summary>
        public static MemberDesign DesignMember(DrawingModel model, DesignResults res, Member m)
        {
            UnitSystem u = model.Units;
            var fmt = new DesignFormat(DisplayUnits.Shown);
            Section sec = model.GetSection(m.SectionId);
            Material mat = DesignMaterialOf(model, m);
            var d = new MemberDesign();
            d.Member = m;
            d.Material = mat;
            d.Section = sec;
            // Reasons are tested in order and the first one found is reported: left out, missing
            // material or section, then, after tapered members are handed off, non-steel built-up
            // sections, unknown shape, a designer refusal, and no load sets.
            if (!m.Designed)
            {
                d.Supported = false;
                d.NotSupportedReason = "Left out of the design (Design parameters → Design this member).";
                return d;
            }
            if (mat == null || sec == null)
            {
                d.Supported = false;
                d.NotSupportedReason = "Missing material or section.";
                return d;
            }
            // Tapered members are designed at stations by DesignTapered, which fills d itself.
            if (sec.IsTapered)
            {
                DesignTapered(model, res, d, m, mat, sec, u, fmt);
                return d;
            }
            if (sec.IsBuiltUp && mat.Type != MaterialType.Steel)
            {
                d.Supported = false;
                d.NotSupportedReason = "Built-up sections (double angles, double channels, star angles, double cold-formed C) are designed for steel only.";
                return d;
            }
            // Cold-formed geometry is looked for only for steel; when the normal shape data fail,
            // the cold-formed geometry supplies them.
            ShapeData shape = ShapeData.From(sec, u);
            ColdFormedGeometry cf = mat.Type == MaterialType.Steel ? ColdFormedGeometry.From(sec, u) : null;
            if (shape == null && cf != null) shape = ShapeData.FromColdFormed(cf);
            if (shape == null)
            {
                d.Supported = false;
                d.NotSupportedReason = sec.Shape == SectionShape.General
                    ? "General sections have only A and I; the design checks need the section shape and dimensions."
                    : "Invalid section dimensions.";
                return d;
            }
            if (m is CurveMember) d.Notes.Add("Curved member: checked with the straight-member rules over its arc length (curvature effects are not included).");
            if (m.Kind == LineElementKind.Truss && m is LineElement) d.Notes.Add("Truss member: axial force only.");
            var ctx = new MemberContext(m, mat, sec, shape, u, fmt, model);
            ctx.Method = res.Method;
            IMemberDesigner designer;
            // Hot-rolled shapes use the designer of their material; cold-formed steel gets the
            // cold-formed designer of the chosen steel code, or the generic ColdFormedDesigner
            // otherwise.
            if (cf == null) designer = DesignerFor(mat, model);
            else if (model.SteelCode == SteelDesignCode.Ecp205) designer = new EcpColdFormedDesigner(model.SteelMethod);
            else if (model.SteelCode == SteelDesignCode.Ecp205_2007) designer = new Ecp2007ColdFormedDesigner();
            else if (model.SteelCode == SteelDesignCode.Ecp205_2001) designer = new Ecp2001ColdFormedDesigner();
            else designer = new ColdFormedDesigner(model.SteelMethod);
            d.Code = designer.Code;
            string why;
            // The designer may refuse the member, giving its own reason.
            if (!designer.Supports(ctx, out why))
            {
                d.Supported = false;
                d.NotSupportedReason = why;
                return d;
            }
            double scale;
            List<AnalysisResult> sets = SetsFor(model, res, mat, out scale);
            if (sets.Count == 0)
            {
                d.Supported = false;
                d.NotSupportedReason = NoSetsReason(mat, model);
                return d;
            }
            // Every force set of every analysis is checked; AllFrom may give several per result,
            // such as the signed spectrum sets. Forces are scaled to the ASD level where needed,
            // and tension-only members lose their compression after scaling; each check then goes
            // to d.Keep.
            foreach (AnalysisResult r in sets)
                foreach (MemberForces f in MemberForces.AllFrom(r, m, u))
                    foreach (DesignCheck chk in designer.Check(ctx,
                                 m.TensionOnly ? f.Scale(scale).NoCompression() : f.Scale(scale),
                                 r.Loads != null ? r.Loads.Combination : null))
                    {
                        // Spectrum results are named by the force set's combination text, which
                        // tells the sign sets apart; the others by the result title.
                        chk.Combination = r.Spectrum.Count > 0 ? f.Combination : r.Title;
                        chk.Analysis = AnalysisLine(ctx, f, chk, designer.Code);
                        d.Keep(chk);
                    }
            // After the strength checks come the method note with its own checks, the tension-only
            // note, the designer's closing step, then the service deflection and drift checks.
            AddMethodNote(model, d, res.Method, res);
            if (m.TensionOnly) d.Notes.Add(TensionOnlyNote);
            designer.Finish(ctx, d);
            foreach (AnalysisResult r in res.Service) CheckService(ctx, r, d);
            return d;
        }

        private static string NoSetsReason(Material mat, DrawingModel model)
        {
            return mat.Type == MaterialType.Steel && SteelAsd(model)
                ? "Steel is designed by ASD (Design → Codes): there is no ASD load combination chosen for the design – Load cases → Generate, or Design → Combinations."
                : "There is no strength (LRFD) load combination chosen for the design – Load cases → Generate, or Design → Combinations.";
        }

        private static IMemberDesigner DesignerFor(Material mat, DrawingModel model)
        {
            switch (mat.Type)
            {
                case MaterialType.Steel:
                    if (model.SteelCode == SteelDesignCode.Ecp205_2007) return new Ecp2007Designer();
                    if (model.SteelCode == SteelDesignCode.Ecp205_2001) return new Ecp2001Designer();
                    return new SteelDesigner(model.SteelCode, model.SteelMethod);
                case MaterialType.Aluminum:
                    return new AluminumDesigner();
                case MaterialType.Timber:
                    return new TimberDesigner();
                case MaterialType.Concrete:
                    return new ConcreteDesigner();
                default:
                    return new NoDesigner();
            }
        }

        private static string CbEquation(DrawingModel model, Material mat)
        {
            if (mat == null || mat.Type != MaterialType.Steel) return "Eq. F1-1";
            switch (model.SteelCode)
            {
                case SteelDesignCode.Ecp205: return "ECP 205-2026 Eq. 6.1";
                case SteelDesignCode.Ecp205_2007: return "ECP 205-2007 Eq. 5.2";
                case SteelDesignCode.Ecp205_2001: return "ECP 205-2001 Eq. 2.28";
                default: return "AISC 360-22 Eq. F1-1";
            }
        }

        /// <summary>Checks a tapered member at <see cref="TaperStations"/> stations along it.</summary>
        private static void DesignTapered(DrawingModel model, DesignResults res, MemberDesign d, Member m,
                                          Material mat, Section sec, UnitSystem u, DesignFormat fmt)
        {
            // An invalid taper stops the design with the taper's own message.
            string error = TaperedSection.Of(sec).TaperError;
            if (error != null)
            {
                d.Supported = false;
                d.NotSupportedReason = "Tapered section: " + error;
                return;
            }
            var stations = new List<double>();
            // Stations at 0, 0.1, … 1.0 of the length, i.e. s/10 for the 11 stations.
            for (int s = 0; s < TaperStations; s++) stations.Add(s / 10.0);
            var sections = new List<Section>();
            foreach (double x in stations) sections.Add(model.SectionAt(m, x));
            var shapes = new List<ShapeData>();
            foreach (Section s in sections) shapes.Add(ShapeData.From(s, u));
            if (shapes.Contains(null))
            {
                d.Supported = false;
                d.NotSupportedReason = "Tapered section between different shapes (or General sections): only A and I are known along the member, so it is analysed but not designed. Use two sections of the same shape to design it.";
                return;
            }
            // The weakest station is found by I. Timber uses it for its stability properties, and
            // Finish runs on its context.
            ShapeData weakest = shapes[0];
            foreach (ShapeData s in shapes) if (s.I < weakest.I) weakest = s;
            bool timber = mat.Type == MaterialType.Timber;
            var fine = new List<ShapeData>();
            // 41 sections, one every 2.5% of the length, for the stability minima and the Cb
            // stresses.
            for (int i = 0; i < 41; i++) fine.Add(ShapeData.From(model.SectionAt(m, i / 40.0), u));
            double L0 = m.Length;
            var contexts = new List<MemberContext>();
            for (int i = 0; i < stations.Count; i++)
            {
                double x = stations[i];
                // Each station keeps its own section but takes the smallest stability properties
                // in the unbraced segment around it: Ix over Lx, Iy over Ly, and J and Cw over Lb.
                ShapeData local = shapes[i].WithStability(
                    MinIn(fine, L0, x, m.EffLx, StabilityProperty.Ix),
                    MinIn(fine, L0, x, m.EffLy, StabilityProperty.Iy),
                    MinIn(fine, L0, x, m.EffLb, StabilityProperty.J),
                    MinIn(fine, L0, x, m.EffLb, StabilityProperty.Cw),
                    timber ? weakest : null);
                var ctx = new MemberContext(m, mat, sections[i], local, u, fmt, model);
                ctx.Tapered = true;
                ctx.Method = res.Method;
                contexts.Add(ctx);
            }
            IMemberDesigner designer = DesignerFor(mat, model);
            d.Code = designer.Code;
            string why;
            // Both end sections must be accepted; the reason given is that of the first one
            // refused.
            if (!designer.Supports(contexts[0], out why) || !designer.Supports(contexts[contexts.Count - 1], out why))
            {
                d.Supported = false;
                d.NotSupportedReason = why;
                return;
            }
            TaperedSection ts = TaperedSection.Of(sec);
            d.Notes.Add($"Tapered member ({ts.TaperStart.Name} → {ts.TaperEnd.Name}): every check is made at {TaperStations} stations with the "
                + "local section and forces; buckling and lateral-torsional buckling use the smallest stiffness within the unbraced segment around each station"
                + " (Ix over Lx, Iy over Ly, J and Cw over Lb; buckling stress Pe,min / A). Cb from " + CbEquation(model, mat)
                + " with the flexural stresses M/Sx along the unbraced segment and Cm from the member's end moments"
                + " (the method for tapered members of AISC Design Guide 25, applied with this code's equations).");
            if (m is CurveMember) d.Notes.Add("Curved member: checked with the straight-member rules over its arc length (curvature effects are not included).");
            double lengthMm = m.Length * u.LengthToMm;
            double scale;
            List<AnalysisResult> sets = SetsFor(model, res, mat, out scale);
            if (sets.Count == 0)
            {
                d.Supported = false;
                d.NotSupportedReason = NoSetsReason(mat, model);
                return;
            }
            foreach (AnalysisResult r in sets)
            {
                foreach (MemberForces whole in MemberForces.AllFrom(r, m, u))
                {
                    // Scaled to the ASD level first, then compression is removed for tension-only
                    // members.
                    MemberForces f = whole.Scale(scale);
                    if (m.TensionOnly) f.NoCompression();
                    // Cm comes from the whole member's end moments and is the same at every
                    // station.
                    double cm = f.CmFromEnds();
                    double cmOther = f.Other().CmFromEnds();
                    for (int i = 0; i < stations.Count; i++)
                    {
                        MemberForces at = f.At(stations[i]);
                        // Cb is built per station from M/Sx over its Lb segment (see StressCb).
                        at.CbGiven = StressCb(f, stations[i], m.EffLb, L0, fine);
                        at.CmGiven = cm;
                        at.CmGivenOther = cmOther;
                        string where = $"Station x = {fmt.Length(stations[i] * lengthMm)} ({stations[i]:0%} of L): {SectionText(sections[i], shapes[i])}";
                        foreach (DesignCheck chk in designer.Check(contexts[i], at, r.Loads != null ? r.Loads.Combination : null))
                        {
                            chk.Combination = $"{(r.Spectrum.Count > 0 ? f.Combination : r.Title)} @ {stations[i]:0%} L";
                            chk.Analysis = AnalysisLine(contexts[i], at, chk, designer.Code);
                            // The station line goes first, where LeadWithDemand keeps it.
                            chk.Steps.Insert(0, where);
                            d.Keep(chk);
                        }
                    }
                }
            }
            // Finish works on the weakest station's context; the service checks below use the
            // start station's.
            int w = shapes.IndexOf(weakest);
            designer.Finish(contexts[w], d);
            AddMethodNote(model, d, res.Method, res);
            if (m.TensionOnly) d.Notes.Add(TensionOnlyNote);
            d.Info.Insert(0, $"Tapered: {ts.TaperStart.Name} at the start node {m.N1.Id} → {ts.TaperEnd.Name} at the end node {m.N2.Id}; "
                + $"weakest section at {stations[w]:0%} of L (Ix = {DesignFormat.Mm4(weakest.Ix)})");
            foreach (AnalysisResult r in res.Service) CheckService(contexts[0], r, d);
        }

        /// <summary>Smallest property within the unbraced segment around station <paramref name="f"/>.</summary>
        private static double MinIn(List<ShapeData> fineShapes, double L0, double f, double segLen, StabilityProperty prop)
        {
            int n = fineShapes.Count;
            // seg is the unbraced segment as a fraction of the length; a length of 0, or of at
            // least L0, makes it the whole member. With L0 = 10 and segLen = 4, seg = 0.4.
            double seg = segLen > 0 && segLen < L0 ? segLen / L0 : 1.0;
            // k is the segment holding station f, capped at the last segment so that f = 1 falls
            // in it. With seg = 0.5, f = 1 gives floor(2) = 2, capped to ceil(2) − 1 = 1; with seg
            // = 0.4 and f = 0.5, k = 1.
            int k = Math.Min((int)Math.Floor(f / seg + 1e-9), (int)Math.Ceiling(1.0 / seg - 1e-9) - 1);
            // The bounds get a 1e-9 margin so sections right on them count, and the last segment
            // is cut at 1.0. With seg = 0.4 and k = 1, the fine sections from 0.4 to 0.8 are
            // scanned.
            double lo = k * seg - 1e-9;
            double hi = Math.Min(1.0, (k + 1) * seg) + 1e-9;
            bool found = false;
            double min = 0;
            for (int i = 0; i < n; i++)
            {
                double x = i / (double)(n - 1);
                if (x < lo || x > hi) continue;
                double v = PropertyOf(fineShapes[i], prop);
                if (!found || v < min) min = v;
                found = true;
            }
            // If no fine section falls in the segment, the start section's value is used.
            return found ? min : PropertyOf(fineShapes[0], prop);
        }

        private static double PropertyOf(ShapeData s, StabilityProperty prop)
        {
            switch (prop)
            {
                case StabilityProperty.Ix: return s.Ix;
                case StabilityProperty.Iy: return s.Iy;
                case StabilityProperty.J: return s.J;
                default: return s.Cw;
            }
        }

        private static double SxAt(List<ShapeData> fineShapes, double f)
        {
            int n = fineShapes.Count;
            // Nearest fine section: with 41 sections, f = 0.33 gives round(13.2) = 13, the section
            // at 32.5% of the length.
            int i = (int)Math.Round(f * (n - 1));
            return fineShapes[Math.Clamp(i, 0, n - 1)].S;
        }

        private static double StressAt(MemberForces fa, double x, List<ShapeData> fineShapes)
        {
            // The first moment value of the force set at x is taken as the bending moment; an
            // empty list counts as 0.
            List<double> moments = fa.At(x).M;
            double mx = moments.Count > 0 ? moments[0] : 0;
            return Math.Abs(mx) / SxAt(fineShapes, x);
        }

        /// <summary>Cb of the unbraced segment around station <paramref name="f"/> from the
        /// flexural stresses M/Sx along it.</summary>
        private static double StressCb(MemberForces fa, double f, double effLb, double L0, List<ShapeData> fineShapes)
        {
            // Same segment rule as MinIn. Cb = 12.5·max/(2.5·max + 3·a + 4·b + 3·c) with M/Sx
            // stresses: max over 41 points, and a, b, c at the quarter points. The result is
            // capped at 3, and is 1 when the segment carries no stress.
            double seg = effLb > 0 && effLb < L0 ? effLb / L0 : 1.0;
            int k = Math.Min((int)Math.Floor(f / seg + 1e-9), (int)Math.Ceiling(1.0 / seg - 1e-9) - 1);
            double a = k * seg;
            double b = Math.Min(1.0, (k + 1) * seg);
            double max = 0;
            for (int j = 0; j <= 40; j++) max = Math.Max(max, StressAt(fa, a + (b - a) * j / 40.0, fineShapes));
            if (max < 1e-12) return 1.0;
            double sa = StressAt(fa, a + 0.25 * (b - a), fineShapes);
            double sb = StressAt(fa, a + 0.5 * (b - a), fineShapes);
            double sc = StressAt(fa, a + 0.75 * (b - a), fineShapes);
            // Uniform stress 10 gives 125/(25 + 30 + 40 + 30) = 1.0. Stress rising linearly from 0
            // to 10 gives quarter values 2.5, 5 and 7.5, and 125/(25 + 7.5 + 20 + 22.5) = 1.67.
            return Math.Min(3.0, 12.5 * max / (2.5 * max + 3 * sa + 4 * sb + 3 * sc));
        }

        private static string SectionText(Section s, ShapeData d)
        {
            switch (s.Shape)
            {
                case SectionShape.WideFlange:
                case SectionShape.Channel:
                case SectionShape.Tee:
                    return $"h = {DesignFormat.Mm(d.H)}, b = {DesignFormat.Mm(d.B)}, tw = {DesignFormat.Mm(d.Tw)}, tf = {DesignFormat.Mm(d.Tf)}";
                case SectionShape.Circle:
                case SectionShape.HollowCircle:
                    return "D = " + DesignFormat.Mm(d.D) + (d.T > 0 ? ", t = " + DesignFormat.Mm(d.T) : "");
                default:
                    return "h = " + DesignFormat.Mm(d.H) + ", b = " + DesignFormat.Mm(d.B) + (d.T > 0 ? ", t = " + DesignFormat.Mm(d.T) : "");
            }
        }

        public static MemberRole ServiceRole(Member m)
        {
            // The role is taken as set on the member, without the geometric fallback of IsColumn.
            // Only Beam members get deflection checks, and only Column members drift checks.
            return m.DesignRole;
        }

        public static bool IsServiceCheck(DesignCheck c)
        {
            // Deflection and drift checks are recognised by the names that CheckDeflection and
            // CheckDrift give them.
            return c.Name.StartsWith("Deflection", StringComparison.Ordinal)
                || c.Name.StartsWith("Drift", StringComparison.Ordinal);
        }

        private static void CheckService(MemberContext ctx, AnalysisResult r, MemberDesign d)
        {
            MemberRole role = ServiceRole(ctx.Member);
            if (role == MemberRole.Beam) CheckDeflection(ctx, r, d);
            else if (role == MemberRole.Column) CheckDrift(ctx, r, d);
        }

        /// <summary>Column drift under the wind / seismic service combinations.</summary>
        private static void CheckDrift(MemberContext ctx, AnalysisResult r, MemberDesign d)
        {
            Member m = ctx.Member;
            if (r.Loads == null) return;
            bool wind = false;
            bool seismic = false;
            // A combination is checked for drift only if a wind or seismic case has a non-zero
            // factor in it.
            foreach (KeyValuePair<int, double> f in r.Loads.Factors)
            {
                if (f.Value == 0) continue;
                LoadCase lc = ctx.Model.GetLoadCase(f.Key);
                if (lc == null) continue;
                if (lc.Type == LoadCaseType.Wind) wind = true;
                if (lc.Type == LoadCaseType.Seismic) seismic = true;
            }
            if (!wind && !seismic) return;
            // Bottom is the lower end and h the vertical height; a horizontal member gets no drift
            // check.
            Node bottom = m.N1.Z <= m.N2.Z ? m.N1 : m.N2;
            Node top = bottom == m.N1 ? m.N2 : m.N1;
            double h = top.Z - bottom.Z;
            if (h < 1e-9) return;
            bool relative = m.DeflectionRelative;
            NodeDisplacement db = r.Displacement(bottom);
            NodeDisplacement dt = r.Displacement(top);
            // Only horizontal movement counts; with Relative Δ the bottom's movement is
            // subtracted.
            Point3D move = new Point3D(dt.Ux, dt.Uy, 0) - (relative ? new Point3D(db.Ux, db.Uy, 0) : Point3D.Zero);
            Frame3 axes = m.ChordAxes;
            double toMm = ctx.U.LengthToMm;
            // Two horizontal directions, each with its own given height: local y with LDefZ and
            // local z with LDefY. A given height of 0 falls back to h.
            var dirs = new[]
            {
                new { Name = "local y", Axis = axes.Ey, Given = m.DeflectionLengthZ, Param = "LDefZ" },
                new { Name = "local z", Axis = axes.Ez, Given = m.DeflectionLengthY, Param = "LDefY" }
            };
            // A limit of 0 means no check; the seismic limit applies only with seismic load in the
            // combination, and the wind limit only with wind.
            var limits = new[]
            {
                new KeyValuePair<string, double>("seismic", seismic ? m.DriftLimitSeismic : 0),
                new KeyValuePair<string, double>("wind", wind ? m.DriftLimitWind : 0)
            };
            foreach (KeyValuePair<string, double> lim in limits)
            {
                double ratio = lim.Value;
                if (ratio <= 0) continue;
                DesignCheck worst = null;
                foreach (var dir in dirs)
                {
                    // The local axis is flattened to the horizontal and normalised; an axis with
                    // no horizontal part is skipped.
                    var axis = new Point3D(dir.Axis.X, dir.Axis.Y, 0);
                    if (axis.Length < 1e-6) continue;
                    axis *= 1.0 / axis.Length;
                    double delta = Math.Abs(Point3D.Dot(move, axis));
                    double height = dir.Given > 0 ? dir.Given : h;
                    // allowed = H/ratio: 3000 mm with a ratio of 400 gives 7.5 mm, so a drift of 6
                    // mm has a ratio of 0.8.
                    double allowed = height / ratio;
                    var c = new DesignCheck();
                    c.Name = "Drift (" + lim.Key + ")";
                    string source = DriftSource(ctx, lim.Key == "seismic");
                    c.Clause = source.Length > 0 ? $"{source}, H/{ratio:0}" : $"H/{ratio:0}";
                    c.Combination = r.Title;
                    c.Demand = ctx.F.Length(delta * toMm);
                    c.Capacity = ctx.F.Length(allowed * toMm);
                    c.Ratio = delta / allowed;
                    c.Steps.Add($"Column N{bottom.Id} (bottom) → N{top.Id} (top); combination with {lim.Key} load; drift along {dir.Name}");
                    c.Steps.Add(dir.Given > 0
                        ? $"H = {dir.Param} = {ctx.F.Length(height * toMm)} (given in the design parameters)"
                        : $"H = height between the column's ends = {ctx.F.Length(height * toMm)} ({dir.Param} = 0)");
                    c.Steps.Add(relative
                        ? $"Δ = horizontal movement of the top relative to the bottom, along {dir.Name} = {DesignFormat.Num(delta * toMm, 4)} mm (Relative Δ on)"
                        : $"Δ = total horizontal movement of the top, along {dir.Name} = {DesignFormat.Num(delta * toMm, 4)} mm");
                    c.Steps.Add($"allowed = H/{ratio:0} = {DesignFormat.Num(height * toMm, 5)}/{ratio:0} = {DesignFormat.Num(allowed * toMm, 4)} mm;  Δ/allowed = {DesignFormat.Num(delta / allowed, 3)}");
                    if (lim.Key == "seismic")
                        c.Steps.Add("Seismic: the drift of the service analysis (elastic); amplify (e.g. Cd/Ie in ASCE 7) through the combination factors if the code asks for it.");
                    // Of the two directions, only the larger ratio is kept, giving one check per
                    // limit.
                    if (worst == null || c.Ratio > worst.Ratio) worst = c;
                }
                if (worst != null) d.Keep(worst);
            }
        }

        internal static string DriftSource(MemberContext ctx, bool seismic = false)
        {
            // Only steel under the ECP codes names a table; other materials and AISC get the bare
            // H/ratio clause.
            if (ctx.Material.Type != MaterialType.Steel || ctx.Model == null) return "";
            switch (ctx.Model.SteelCode)
            {
                case SteelDesignCode.Ecp205_2001: return "ECP 205-2001 Table 9.1";
                case SteelDesignCode.Ecp205_2007: return "ECP 205-2007 Table 14.2";
                case SteelDesignCode.Ecp205: return seismic ? "ECP 201" : "ECP 205-2026 Table 12.2";
                default: return "";
            }
        }

        internal static string DeflectionSource(MemberContext ctx)
        {
            if (ctx.Material.Type == MaterialType.Steel && ctx.Model != null)
            {
                switch (ctx.Model.SteelCode)
                {
                    case SteelDesignCode.Ecp205_2001: return "ECP 205-2001 Table 9.1";
                    case SteelDesignCode.Ecp205_2007: return "ECP 205-2007 Table 14.1";
                    case SteelDesignCode.Ecp205: return "ECP 205-2026 Table 12.1";
                }
            }
            // Anything that is not steel under an ECP code falls back to the IBC table.
            return "IBC 2024 Table 1604.3";
        }

        /// <summary>Beam deflection over each span (or the given length) of the member.</summary>
        private static void CheckDeflection(MemberContext ctx, AnalysisResult r, MemberDesign d)
        {
            Member m = ctx.Member;
            bool dead = false;
            if (r.Loads != null)
            {
                // A positive dead factor makes the combination a total-load check, and a
                // combination without dead load a live-load check. A result without loads counts
                // as total.
                foreach (KeyValuePair<int, double> f in r.Loads.Factors)
                {
                    LoadCase lc = ctx.Model.GetLoadCase(f.Key);
                    if (f.Value > 0 && lc != null && lc.Type == LoadCaseType.Dead) dead = true;
                }
            }
            bool live = r.Loads != null && !dead;
            SteelDesignCode code = ctx.Model != null && ctx.Material.Type == MaterialType.Steel
                ? ctx.Model.SteelCode : SteelDesignCode.Aisc360;
            // Codes with live-only limits skip the total-load combinations.
            if (!live && ServiceLimits.LiveOnly(code)) return;
            double limit = live ? m.LiveDeflectionLimit : m.DeflectionLimit;
            if (limit <= 0) return;
            // The code's cantilever divisor; 0 means a cantilever gets twice the span limit
            // instead.
            double cantilever = ServiceLimits.Cantilever(code, live);
            List<AnalysisElement> els = MemberForces.ElementsOf(r, m);
            if (els.Count == 0) return;
            double length = 0;
            foreach (AnalysisElement el in els) length += el.L;
            if (length < 1e-12) return;
            var supports = new List<SpanPoint>();
            // The member ends take the displacement of the first and last element ends, and
            // whether that end is free. The supported or connected inside nodes take their nodal
            // displacements and are never free.
            List<KeyValuePair<double, Node>> points = DeflectionSpanPoints(ctx.Model, m);
            for (int i = 0; i < points.Count; i++)
            {
                Node n = points[i].Value;
                double fr = points[i].Key;
                if (i == 0)
                    supports.Add(new SpanPoint(0, m.N1.Position, els[0].DisplacementAt(0), IsFreeEnd(ctx.Model, m.N1, m)));
                else if (i == points.Count - 1)
                    supports.Add(new SpanPoint(length, m.N2.Position, els[els.Count - 1].DisplacementAt(els[els.Count - 1].L), IsFreeEnd(ctx.Model, m.N2, m)));
                else
                {
                    NodeDisplacement nd = r.Displacement(n);
                    supports.Add(new SpanPoint(fr * length, n.Position, new Point3D(nd.Ux, nd.Uy, nd.Uz), false));
                }
            }
            var fine = new List<SpanPoint>();
            double run = 0;
            // 17 samples per element, placed along the member by the running length s, each with
            // its position and displacement.
            foreach (AnalysisElement el in els)
            {
                for (int i = 0; i <= 16; i++)
                {
                    double x = el.L * i / 16.0;
                    fine.Add(new SpanPoint(run + x, el.PointAt(x), el.DisplacementAt(x), false));
                }
                run += el.L;
            }
            double lz = m.DeflectionLengthZ;
            double ly = m.DeflectionLengthY;
            Frame3 axes = m.ChordAxes;
            var dirs = new List<KeyValuePair<Point3D?, double>>();
            // Without given lengths, one check measures the deflection in both directions at once;
            // with them, each local axis gets its own length.
            if (lz <= 0 && ly <= 0) dirs.Add(new KeyValuePair<Point3D?, double>(null, 0));
            else
            {
                dirs.Add(new KeyValuePair<Point3D?, double>(axes.Ey, lz));
                dirs.Add(new KeyValuePair<Point3D?, double>(axes.Ez, ly));
            }
            double toMm = ctx.U.LengthToMm;
            bool relative = m.DeflectionRelative;
            string source = DeflectionSource(ctx);
            DesignCheck worst = null;
            foreach (KeyValuePair<Point3D?, double> dir in dirs)
            {
                Point3D? axis = dir.Key;
                double given = dir.Value;
                var spans = new List<KeyValuePair<SpanPoint, SpanPoint>>();
                // A given length checks the whole member as one span; otherwise each span between
                // consecutive span points is checked.
                if (given > 0) spans.Add(new KeyValuePair<SpanPoint, SpanPoint>(supports[0], supports[supports.Count - 1]));
                else
                    for (int i = 0; i + 1 < supports.Count; i++)
                        spans.Add(new KeyValuePair<SpanPoint, SpanPoint>(supports[i], supports[i + 1]));
                for (int k = 0; k < spans.Count; k++)
                {
                    SpanPoint p0 = spans[k].Key;
                    SpanPoint p1 = spans[k].Value;
                    Point3D chord = p1.P - p0.P;
                    double len = chord.Length;
                    if (len < 1e-9) continue;
                    Point3D t = chord * (1.0 / len);
                    bool free = p0.Free || p1.Free;
                    // A span free at both ends is not checked.
                    if (p0.Free && p1.Free) continue;
                    double delta = 0;
                    foreach (SpanPoint sp in fine)
                    {
                        if (sp.S < p0.S - 1e-9 || sp.S > p1.S + 1e-9) continue;
                        // x is the sample's position along the chord as a fraction, used to
                        // interpolate the chord's displacement.
                        double x = Point3D.Dot(sp.P - p0.P, chord) / (len * len);
                        // Absolute mode uses the total movement. Relative mode with a free end
                        // measures from the supported end; otherwise it measures from the chord,
                        // e.g. end movements 2 and 4 with x = 0.25 give a chord value of 2.5.
                        Point3D move = !relative ? sp.U
                            : free ? sp.U - (p0.Free ? p1.U : p0.U)
                            : sp.U - (p0.U * (1 - x) + p1.U * x);
                        // Only the part of the movement perpendicular to the span counts.
                        Point3D perp = move - t * Point3D.Dot(move, t);
                        delta = Math.Max(delta, !axis.HasValue ? perp.Length : Math.Abs(Point3D.Dot(perp, axis.Value)));
                    }
                    double L = given > 0 ? given : p1.S - p0.S;
                    bool cant = free && cantilever > 0;
                    // Spans between supports get L/limit, and a free end with a code cantilever
                    // divisor gets L/cantilever, otherwise 2L/limit. L = 6000 mm with limit 360
                    // gives 16.7 mm; a 2000 mm cantilever without a divisor gives 2·2000/360 =
                    // 11.1 mm.
                    double allowed = cant ? L / cantilever : (free ? 2 : 1) * L / limit;
                    bool multi = given <= 0 && spans.Count > 1;
                    var c = new DesignCheck();
                    c.Name = live ? "Deflection (live)" : "Deflection (total)";
                    c.Clause = cant ? $"{source}, cantilever L/{cantilever:0}"
                        : free ? $"{source}, cantilever 2L/{limit:0}"
                        : $"{source}, L/{limit:0}";
                    c.Combination = r.Title;
                    c.Demand = ctx.F.Length(delta * toMm);
                    c.Capacity = ctx.F.Length(allowed * toMm);
                    c.Ratio = delta / allowed;
                    if (given > 0)
                        c.Steps.Add($"L = {(axis.Value.Equals(axes.Ey) ? "LDefZ" : "LDefY")} = {ctx.F.Length(L * toMm)} (given in the design parameters); Δ measured over the whole member");
                    else if (multi)
                        c.Steps.Add($"Span {k + 1} of {spans.Count} (the member is connected on its inside), L = {ctx.F.Length(L * toMm)}");
                    string plane = !axis.HasValue ? "in both directions combined"
                        : axis.Value.Equals(axes.Ey) ? "in the major-axis plane, local y" : "in the minor-axis plane, local z";
                    if (!relative)
                        c.Steps.Add("Δ = largest total deflection perpendicular to the member " + plane + ", the movement of its ends included. Design parameters → Relative Δ measures it from the chord instead.");
                    else if (free)
                        c.Steps.Add("Δ = deflection of the free end relative to the supported end, perpendicular to the member " + plane);
                    else
                        c.Steps.Add($"Δ = largest deflection perpendicular to the member {plane}, relative to the chord between the {(multi ? "span" : "member")} ends");
                    double shown = cant ? cantilever : limit;
                    bool twice = free && !cant;
                    if (ServiceLimits.LiveOnly(code))
                        c.Steps.Add("ECP 205-2001 §9.1.3: the deflection due to live load only (live-load service combination, no total-load check)");
                    if (cant)
                        c.Steps.Add($"Cantilever: L/{cantilever:0} of {source} (the member's limit L/{limit:0} is for the spans between supports)");
                    c.Steps.Add($"Δ = {DesignFormat.Num(delta * toMm, 4)} mm;  allowed = {(twice ? "2·" : "")}L/{shown:0} = {(twice ? "2 × " : "")}{DesignFormat.Num(L * toMm, 5)}/{shown:0} = {DesignFormat.Num(allowed * toMm, 4)} mm;  "
                        + $"Δ/allowed = {DesignFormat.Num(delta * toMm, 4)}/{DesignFormat.Num(allowed * toMm, 4)} = {DesignFormat.Num(delta / allowed, 3)}");
                    if (ctx.Material.Type == MaterialType.Concrete)
                        c.Steps.Add("Concrete: gross-section stiffness of the service analysis (cracking and long-term effects not included).");
                    // One check is kept per member and combination: the largest ratio over all
                    // spans and directions.
                    if (worst == null || c.Ratio > worst.Ratio) worst = c;
                }
            }
            if (worst != null) d.Keep(worst);
        }

        /// <summary>The span ends of the member: its end nodes and the supported or connected
        /// nodes on it, by their fraction along it.</summary>
        internal static List<KeyValuePair<double, Node>> DeflectionSpanPoints(DrawingModel model, Member m)
        {
            var points = new List<KeyValuePair<double, Node>>();
            points.Add(new KeyValuePair<double, Node>(0, m.N1));
            // Inside nodes are span points only when the member connects on its inside, and only
            // if supported or the end of another member. The stable sort keeps nodes with equal
            // fractions in their found order.
            if (DrawingModel.ConnectsInside(m))
            {
                List<NodeOnMember> on = model.NodesOn(m);
                ListUtil.StableSort(on, (a, b) => a.Fraction.CompareTo(b.Fraction));
                foreach (NodeOnMember o in on)
                    if (o.Node.HasSupport || IsEndOfOtherMember(model, o.Node, m))
                        points.Add(new KeyValuePair<double, Node>(o.Fraction, o.Node));
            }
            points.Add(new KeyValuePair<double, Node>(1, m.N2));
            return points;
        }

        public static List<DeflectionSpan> DeflectionSpans(DrawingModel model, Member m)
        {
            var spans = new List<DeflectionSpan>();
            List<KeyValuePair<double, Node>> points = DeflectionSpanPoints(model, m);
            double length = m.Length;
            bool free1 = IsFreeEnd(model, m.N1, m);
            bool free2 = IsFreeEnd(model, m.N2, m);
            // Only the first and last spans can be cantilevers, and only at the member's own free
            // ends.
            for (int i = 0; i + 1 < points.Count; i++)
            {
                bool startFree = i == 0 && free1;
                bool endFree = i + 1 == points.Count - 1 && free2;
                if (startFree && endFree) continue;
                double f0 = points[i].Key;
                double f1 = points[i + 1].Key;
                // Zero-length spans are skipped before numbering, so Index and Count match the
                // spans kept.
                if ((f1 - f0) * length < 1e-9) continue;
                spans.Add(new DeflectionSpan
                {
                    Member = m,
                    F0 = f0,
                    F1 = f1,
                    A = m.PointAtFraction(f0),
                    B = m.PointAtFraction(f1),
                    Length = (f1 - f0) * length,
                    Cantilever = startFree || endFree
                });
            }
            for (int i = 0; i < spans.Count; i++)
            {
                spans[i].Index = i + 1;
                spans[i].Count = spans.Count;
            }
            return spans;
        }

        internal static bool IsFreeEnd(DrawingModel model, Node n, Member self)
        {
            // An end is free when nothing holds it: no support or spring, no other member's end,
            // no area node and no inside connection.
            return !n.HasSupport && !n.HasSpring && !IsEndOfOtherMember(model, n, self)
                && !OnArea(model, n) && !InsideNodes(model).Contains(n);
        }

        /// <summary>Nodes connected on the inside of members, cached per model state.</summary>
        internal static HashSet<Node> InsideNodes(DrawingModel model)
        {
            // The key combines the node count, the entity count, a sum over the member end ids
            // with a flag for inside connection, and a weighted sum of the node coordinates and
            // ids.
            var sb = new StringBuilder();
            double sum = 0;
            foreach (Node n in model.Nodes)
                sum += n.Position.X * 1.31 + n.Position.Y * 1.77 + n.Position.Z * 2.03 + n.Id;
            int entities = 0;
            long links = 0;
            foreach (Entity e in model.Entities)
            {
                entities++;
                Member m = e as Member;
                if (m != null) links += m.N1.Id * 7919L + m.N2.Id + (DrawingModel.ConnectsInside(m) ? 13 : 0);
            }
            // Round-trip formatting in the invariant culture keeps the key the same from call to
            // call, whatever the current culture.
            sb.Append(model.Nodes.Count).Append('|').Append(entities).Append('|').Append(links).Append('|')
              .Append(sum.ToString("R", CultureInfo.InvariantCulture));
            string key = sb.ToString();
            InsideCache cache;
            // An equal key returns the cached set; otherwise the inside connections are listed
            // again and the cache entry is replaced.
            if (_inside.TryGetValue(model, out cache) && cache.Key == key) return cache.Nodes;
            var nodes = new HashSet<Node>();
            foreach (NodeOnMember o in model.InsideConnections()) nodes.Add(o.Node);
            cache = new InsideCache { Key = key, Nodes = nodes };
            _inside.AddOrUpdate(model, cache);
            return nodes;
        }

        private static bool OnArea(DrawingModel model, Node n)
        {
            foreach (AreaElement a in model.Areas())
                foreach (Node an in a.Nodes)
                    if (an == n) return true;
            return false;
        }

        private static bool IsEndOfOtherMember(DrawingModel model, Node n, Member self)
        {
            foreach (Member m in model.Members())
                if (m != self && (m.N1 == n || m.N2 == n)) return true;
            return false;
        }

        /// <summary>The method note of P-Δ on (Direct Analysis Method) or off (Effective
        /// Length Method) for a material.</summary>
        public static string MaterialMethodNote(MaterialType t, bool pDelta,
                                                SteelDesignCode steel = SteelDesignCode.Aisc360)
        {
            // This overload maps P-Δ on to the Direct Analysis Method and off to the Effective
            // Length Method, never to the first-order notes.
            return MaterialMethodNote(t,
                pDelta ? AnalysisMethod.DirectAnalysis : AnalysisMethod.PDelta, steel);
        }

        /// <summary>Mechanism note of the design method per material and component:
        /// shows where the checks come from (first order, code P-Δ, notional loads,
        /// EA/EI reduction, K).</summary>
        public static string MaterialMethodNote(MaterialType t, AnalysisMethod method,
                                                SteelDesignCode steel)
        {
            bool ecp = steel == SteelDesignCode.Ecp205;          // steel code family of the model
            // Under ECP 205-2007's second-order elastic route only steel has its own note; the
            // other materials get their P-Δ notes.
            if (method == AnalysisMethod.SecondOrderElastic)
            {
                if (t == MaterialType.Steel)
                    return "Steel – ECP 205-2007 §2.2.2: second-order elastic analysis (P-Δ and P-δ with the"
                        + " nominal stiffness – the analysis of F5), so Pu and Mu include the second-order"
                        + " effects; no stiffness reduction and no notional loads (not ECP 205-2007 requirements);"
                        + " B1 = 1; K as given for the axial strength.";
                method = AnalysisMethod.PDelta;
            }
            // First order gives notes for steel by code and for timber; aluminum and concrete get
            // an empty note.
            if (method == AnalysisMethod.FirstOrder)
            {
                if (t == MaterialType.Steel && steel == SteelDesignCode.Ecp205_2001)
                    return "Steel – ECP 205-2001 (ASD): first-order analysis at the working loads"
                        + " (the code's own method); sway by the buckling length with K as given, and the bending"
                        + " stresses amplified by A1 = Cm/(1 − fca/FE) of Eq. 2.35 (FE = 7500/λ²).";
                if (t == MaterialType.Steel && ecp)
                    return "Steel – ECP 205-2026 §3.5.2 (Effective Length Method) with the approximate second-order"
                        + " analysis of §3.6.2.1: first-order analysis with the nominal stiffness, no notional"
                        + " loads (the multiplier A takes the imperfections into account, §3.5.2); Mr = A·Mt"
                        + " on each axis with A = Cm/(1 − αPr/Pcr) ≥ 1 (Eq. 3.13), Pcr = π²EI/(KL)² with K as"
                        + " given; permitted while αPr ≤ Pcr/3 (§3.6.2); K as given for the axial strength.";
                if (t == MaterialType.Steel)
                    return "Steel – AISC 360-22 with P-Δ off: the first-order forces as they are – no notional"
                        + " loads, no sway amplification (P-Δ); B1 = Cm/(1 − αPr/Pe1) on each axis (Appendix 8,"
                        + " K1 = 1) and K as given for the axial strength. Second-order effects are NOT"
                        + " included: not an AISC 360-22 design (turn P-Δ on).";
                if (t == MaterialType.Timber)
                    return "Timber – NDS 2024: first-order member forces; column stability Cp and the moment"
                        + " amplification 1/(1 − fc/FcE) of §3.9.2 with Ke as given (Kx, Ky).";
                return "";
            }
            bool dam = method == AnalysisMethod.DirectAnalysis;   // second-order analysis of Chapter C
            if (t == MaterialType.Steel && steel == SteelDesignCode.Ecp205_2001)
                return "Steel – ECP 205-2001 (ASD): the ASD combinations are analysed at the working loads with P-Δ"
                    + (dam ? " and P-δ (A1 = A2 = 1 would be justified; Eq. 2.35 still applies them – conservative)" : "")
                    + "; the bending stresses are amplified by A1 = Cm/(1 − fca/FE) of Eq. 2.35"
                    + " (FE = 7500/λ²); K as given for the buckling length.";
            if (t == MaterialType.Steel && steel == SteelDesignCode.Ecp205_2007)
                return dam
                    ? "Steel – ECP 205-2007 §2.2.2: second-order elastic analysis (P-Δ and P-δ in the analysis, B1 = 1)."
                      + " ECP 205-2007 has no Direct Analysis Method: the analysis uses AISC 360's (0.8·EA, 0.8·τb·EI, notional loads, K = 1)"
                      + " – a refinement of §2.2.2."
                    : "Steel – ECP 205-2007 §2.2.2: P-Δ (B2) by the second-order analysis with the nominal stiffness"
                      + " (its notional loads are not an ECP 205-2007 requirement – conservative);"
                      + " P-δ by B1 = Cm/(1 − Pu/Pe1) ≥ 1 on each axis (Eq. 2.9–2.11, K = 1); K as given for the axial strength.";
            if (t == MaterialType.Steel && steel == SteelDesignCode.Ecp205)
                return dam
                    ? "Steel – ECP 205-2026 §3.5.1 (Direct Analysis Method): 0.8·EA and 0.8·τb·EI (§3.6.4),"
                      + " notional loads 0.002·Yi in the gravity-only combinations (§3.6.3.2), K = 1"
                      + " about both axes, B1 = 1 (P-δ in the analysis)."
                    : "Steel – ECP 205-2026 §3.5.2 (Effective Length Method): P-Δ analysis with the nominal stiffness"
                      + " and notional loads in the gravity-only combinations; P-δ by B1 = Cm/(1 − Pr/Pe1) on"
                      + " each axis (§3.6.2.2, K1 = 1); K as given for the axial strength;"
                      + " permitted while Δ(second order)/Δ(first order) ≤ 1.5.";
            // Without dam, this is the Effective Length Method for the remaining codes.
            if (!dam)
                switch (t)
                {
                    case MaterialType.Steel:
                        return "Steel – AISC 360-22 Appendix 7.2 (Effective Length Method): P-Δ analysis with the nominal"
                            + " stiffness and notional loads in the gravity-only combinations; P-δ by B1 = Cm/(1 − Pr/Pe1)"
                            + " on each axis (K1 = 1); K as given for the axial strength; permitted while"
                            + " Δ(second order)/Δ(first order) ≤ 1.5.";
                    case MaterialType.Aluminum:
                        return "Aluminum – ADM 2020: P-Δ analysis with the nominal stiffness;"
                            + " P-δ by B1 on each axis (K1 = 1); K as given.";
                    case MaterialType.Timber:
                        return "Timber – NDS 2024: the member forces include the sway (P-Δ) effects of the"
                            + " analysis; column stability Cp with Ke as given (Kx, Ky).";
                    case MaterialType.Concrete:
                        return "Concrete – ACI 318-25 §6.6.4: sway effects from the P-Δ analysis with the cracked"
                            + " stiffness of §6.6.3.1.1 (0.70·Ig columns, 0.35·Ig beams); no-sway moment magnifier"
                            + " δns with (EI)eff = 0.4·Ec·Ig/(1 + βdns) and the minimum moment, about each axis.";
                    default:
                        return "";
                }
            switch (t)
            {
                case MaterialType.Steel:
                    return "Steel – AISC 360-22 Chapter C (Direct Analysis Method): 0.8·EA and 0.8·τb·EI,"
                        + " notional loads in the gravity-only combinations, K = 1 about both axes,"
                        + " B1 = 1 (P-δ in the analysis).";
                case MaterialType.Aluminum:
                    return "Aluminum – ADM 2020 Chapter C (direct analysis, as AISC): 0.8·EA and 0.8·τb·EI,"
                        + " notional loads; K = 1 about both axes, B1 = 1.";
                case MaterialType.Timber:
                    return "Timber – NDS 2024 has no direct analysis method: the member forces include the"
                        + " second-order effects of this analysis (0.8·EI and notional loads – conservative);"
                        + " column stability Cp with Ke = 1.";
                case MaterialType.Concrete:
                    return "Concrete – ACI 318-25 §6.7 second-order elastic analysis with EA and 0.70·Ig (columns)"
                        + " or 0.35·Ig (beams) (§6.6.3.1.1), P-δ included; no moment magnifier. The notional"
                        + " loads are not an ACI requirement (conservative).";
                default:
                    return "";
            }
        }

        /// <summary>Adds the design method note (and the method's own checks) to a member.</summary>
        /// <param name="res">The analysis outcome (carries the Effective Length drift check to
        /// the member checks).</param>
        private static void AddMethodNote(DrawingModel model, MemberDesign d, AnalysisMethod method,
                                          DesignResults res = null)
        {
            // A member without material gets neither a note nor a method check.
            if (d.Material == null) return;
            string lim = EffectiveLengthLimitClause(model.SteelCode);
            // Added for steel under a code with the stability choice, once the Effective Length
            // Method ran and a drift ratio exists. Ratio is NaN while within the limit; above it
            // the ratio is drift/1.5, so 1.8 gives 1.2.
            if (res != null && method == AnalysisMethod.PDelta && res.DriftRatio > 0
                && d.Material.Type == MaterialType.Steel && HasStabilityChoice(model.SteelCode))
                d.Checks.Add(new DesignCheck
                {
                    Name = "Effective Length Method limit",
                    Clause = lim,
                    Demand = "Δ2/Δ1 = " + DesignFormat.Num(res.DriftRatio, 3),
                    Capacity = "≤ " + EffectiveLengthDriftLimit,
                    Ratio = res.DriftRatio > EffectiveLengthDriftLimit ? res.DriftRatio / EffectiveLengthDriftLimit : double.NaN,
                    Combination = res.DriftRatioOf ?? "",
                    Steps = new List<string>
                    {
                        "The Effective Length Method may be used while the ratio of the largest second-order drift"
                        + " to the largest first-order drift is ≤ 1.5 (" + lim + "), both at the strength"
                        + " level (LRFD, or 1.6 × the ASD loads), with the nominal stiffness.",
                        "Each design analysis is solved again first order with the same loads: largest"
                        + " second-order storey drift / largest first-order storey drift of the columns"
                        + " = " + DesignFormat.Num(res.DriftRatio, 3) + " (" + res.DriftRatioOf + ").",
                        res.DriftRatio <= EffectiveLengthDriftLimit
                            ? DesignFormat.Num(res.DriftRatio, 3) + " ≤ 1.5: the Effective Length Method is permitted."
                            : DesignFormat.Num(res.DriftRatio, 3) + " > 1.5: the Effective Length Method is NOT permitted"
                              + " – choose the Direct Analysis Method (Design → Codes → Stability) and Check again.",
                    }
                });
            string m = MaterialMethodNote(d.Material.Type, method, model.SteelCode);
            // A gap is looked for only under the first-order method.
            string gap = method == AnalysisMethod.FirstOrder ? FirstOrderGap(model, d.Member) : null;
            // String equality picks out AISC steel: its warning goes to the top of the notes, and
            // a check records the missing second-order effects.
            if (gap == DesignEngine.AiscGap)
            {
                d.Notes.Insert(0, "WARNING – " + DesignEngine.NoSecondOrderWarning);
                d.Checks.Add(new DesignCheck
                {
                    Name = "Second-order effects not included",
                    Clause = "AISC 360-22 Chapter C",
                    Ratio = double.NaN,
                    Demand = "first order",
                    Capacity = "P-Δ on",
                    Steps = new List<string>
                    {
                        "P-Δ is off (Analysis tab): the forces are those of the first-order analysis, as they are.",
                        "AISC 360-22 Chapter C needs the second-order effects (P-Δ and P-δ), the initial imperfections"
                        + " (notional loads) and the reduced stiffness: only B1 (P-δ within the member) and K as given"
                        + " are included here, so this is not an AISC 360-22 design.",
                        "Turn P-Δ on (Analysis tab), run the analysis (F5) and Check (F6): the Direct Analysis Method"
                        + " or the Effective Length Method (Design → Codes → Stability)."
                    }
                });
                if (m.Length > 0) d.Notes.Add(MethodHead(method) + m);
            }
            else
            {
                // For any other gap, the material note is replaced by one on the missing sway
                // amplification, and a check states it.
                if (gap != null)
                {
                    // A material without a first-order sway method: the sway amplification is
                    // the part of the notice that applies here.
                    m = gap + " has no first-order sway method here: the forces are first"
                        + " order, B1 covers P-δ within the member, the sway amplification (P-Δ, B2)"
                        + " is NOT included.";
                    d.Checks.Add(new DesignCheck
                    {
                        Name = "Sway (P-Δ) not included",
                        Clause = gap,
                        Ratio = double.NaN,
                        Demand = "first order",
                        Capacity = "P-Δ on",
                        Steps = new List<string>
                        {
                            "P-Δ is off (Analysis tab): the design analyses are first order, as set.",
                            gap + " needs the sway amplification of the frame (P-Δ),"
                            + " which this program gives for it only with P-Δ on.",
                            "The checks of this member therefore leave out the sway (P-Δ) moments:"
                            + " switch P-Δ on and analyse again (F5) for a complete design."
                        }
                    });
                }
                if (m.Length > 0) d.Notes.Add(MethodHead(method) + m);
            }
        }

        /// <summary>Title of the design analysis procedure of a run, named after the steel code.</summary>
        public static string MethodTitle(DrawingModel model, AnalysisMethod method)
        {
            // Its stability terms follow the code chosen for steel.
            bool ecp = model.SteelCode == SteelDesignCode.Ecp205;
            bool ecpComp = model.SteelCode == SteelDesignCode.Ecp205_2007;
            bool ecp2001 = model.SteelCode == SteelDesignCode.Ecp205_2001;
            // The title names the steel code; the Direct Analysis title adds AISC 360-22 for the
            // two older ECP editions.
            string name = ecp ? "ECP 205-2026" : ecpComp ? "ECP 205-2007" : ecp2001 ? "ECP 205-2001" : "AISC 360-22";
            switch (method)
            {
                case AnalysisMethod.FirstOrder:
                    if (ecp2001) return "ECP 205-2001 – first-order analysis at the working loads (P-Δ off): sway by K as given, P-δ by A1 of Eq. 2.35";
                    if (ecp) return "ECP 205-2026 §3.5.2 Effective Length Method with the multiplier A of §3.6.2.1 – first-order analysis (P-Δ off): Mr = A·Mt, A = Cm/(1 − αPr/Pcr), K as given";
                    if (ecpComp) return "ECP 205-2007 §2.2.2 – first-order analysis (P-Δ off): B1 for P-δ, K as given; the sway factor B2 is not included (P-Δ on for the complete design)";
                    return "AISC 360-22 – first-order forces as they are (P-Δ off): second-order effects NOT included (Chapter C not satisfied); B1 for P-δ, K as given";
                case AnalysisMethod.SecondOrderElastic:
                    return "ECP 205-2007 §2.2.2 – second-order elastic analysis (P-Δ on): P-Δ and P-δ with the nominal stiffness, no notional loads, K as given";
                case AnalysisMethod.DirectAnalysis:
                    return name
                           + (ecpComp || ecp2001 ? " / AISC 360-22" : "")
                           + " Direct Analysis Method – second-order analysis (P-Δ on): 0.8·EA, 0.8·τb·EI, notional loads, K = 1";
                default:
                    return name
                           + (ecp2001 ? " – second-order P-Δ design analysis at the working loads (A1, A2 of Eq. 2.35 for P-δ, K as given)"
                              : ecpComp ? " §2.2.2 – second-order P-Δ design analysis (B1 for P-δ, K as given)"
                              : (ecp ? " §3.5.2" : " Appendix 7.2")
                                + " Effective Length Method – second-order P-Δ design analysis (P-Δ on): nominal stiffness, notional loads, B1 for P-δ, K as given");
            }
        }

        public static string MethodHead(AnalysisMethod method)
        {
            switch (method)
            {
                case AnalysisMethod.FirstOrder: return "First-order analysis (P-Δ off). ";
                case AnalysisMethod.DirectAnalysis: return "Second-order analysis (P-Δ on). ";
                case AnalysisMethod.SecondOrderElastic: return "Second-order elastic analysis (P-Δ on). ";
                default: return "Second-order P-Δ design analysis (P-Δ on, Effective Length Method). ";
            }
        }

        /// <summary>The B1 factor of the combination: B1 = max(1, Cm/(1 − Pu/Pe1)) with Pe1 = the
        /// Euler load of the effective length of its plane (ECP 205-2026 Eq. 3.15 / AISC 360-22
        /// Eq. A-8-3). Never below 1; 1 when P-δ is handled by the analysis itself.</summary>
        public static B1Factor B1(MemberContext c, MemberForces f, double EIeff, double Pr)
        {
            // Tension or zero axial force, or P-δ already in the analysis, gives B1 = 1 with an
            // infinite Pe1.
            if (Pr <= 0) return new B1Factor(1, 1, double.PositiveInfinity);
            if (c.PDeltaInAnalysis) return new B1Factor(1, 1, double.PositiveInfinity);

            double le = c.LInPlane;
            // Pe1 = π²·EI/Le², with Le the in-plane effective length given by the context.
            double pe1 = Pi2 * EIeff / (le * le);
            // Cm: the member's design override wins, then a given Cm (tapered stations), then one
            // from the end moments.
            double cm = f.CmGiven.HasValue ? f.CmGiven.Value : f.CmFromEnds();
            if (c.Member.DesignCm > 0) cm = c.Member.DesignCm;     // design parameters → Cm overrides
            // Pr at or above Pe1 gives an infinite B1, with the Cm and Pe1 still reported.
            if (Pr >= pe1) return new B1Factor(double.PositiveInfinity, cm, pe1);
            // Cm = 1 and Pr/Pe1 = 0.2 give 1/0.8 = 1.25; Cm = 0.6 with the same ratio gives 0.75,
            // which is raised to 1.
            return new B1Factor(Math.Max(1.0, cm / (1.0 - Pr / pe1)), cm, pe1);
        }

        internal static string Counted(int k, string one)
        {
            // Singular for 1; "analysis" becomes "analyses" and any other noun takes an s, so
            // Counted(3, "combination") is "3 combinations".
            return k.ToString() + " " + (k == 1 ? one : (one == "analysis" ? "analyses" : one + "s"));
        }

        /// <summary>
        /// Cache entry: the model fingerprint and the inside-node set built for it.
        /// </summary>
        private sealed class InsideCache
        {
            public string Key;
            public HashSet<Node> Nodes;
        }
    }
}
