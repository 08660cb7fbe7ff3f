/*
 * Sizes each member group by walking a lightest-first list of library sections from one family and
 * keeping the first section under which every member of the group meets the target ratio. Setup
 * builds one work record per group, holding its candidates, present index, material and any skip
 * reason. Run and RunOnResults then change member SectionIds in place on the model, getting each
 * candidate's model section from TrialSections. Both end in Finish, which fills the group results,
 * removes trial sections no member uses and writes the text report. Run re-analyses every round
 * and then trims groups; RunOnResults checks strength only, against one fixed set of forces.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// Auto-size: choose, for every member group, the lightest library section of a family
    /// for which every member of the group passes the design checks (ratio at or below the target).
    /// Trial sections are added to the model while sizing; those that no member uses at the end
    /// are removed again.
    /// </summary>
    public static class AutoSize
    {
        /// <summary>Size the groups by repeated analysis. Every round analyses the frame, then for each
        /// group tries the library classes from the lightest (or from its present class once the group
        /// grows only) and keeps the first for which every member passes; if none passes, the heaviest.
        /// A group that comes back to a class it picked before grows only from then on. Stops when a
        /// round changes nothing or the round limit is reached. If the final analysis passes, each group
        /// is trimmed one class lighter at a time while the whole frame still passes after re-analysis.
        /// <paramref name="fraction"/> reports the progress of the current frame analysis (0 … 1).</summary>
        public static AutoSizeResult Run(DrawingModel model, List<MemberGroup> groups, AutoSizeOptions opt,
            Action<string>? progress = null, Action<double>? fraction = null)
        {
            var trials = new TrialSections(model);
            var work = Setup(model, groups, opt);
            int iterations = 0;
            var log = new List<string>();
            // Builds the analysis progress callback: a short prefix ending in ": " (found before
            // index 12) is replaced by head, so "Solve: step 3" with head "Auto-size: round 2 – "
            // becomes "Auto-size: round 2 – step 3". With no progress sink it returns null, so the
            // analysis gets no callback.
            Action<string>? lp(string head)
                => progress == null ? null : s => { int k = s.IndexOf(": ", StringComparison.Ordinal); progress(head + (k >= 0 && k < 12 ? s.Substring(k + 2) : s)); };
            // Starts true so the first round always runs; if it is still true after the loop, the
            // round limit ended the search, which the report states.
            bool changed = true;
            while (changed && iterations < opt.MaxIterations)
            {
                iterations++;
                changed = false;
                progress?.Invoke($"Auto-size: round {iterations} – analysing …");
                // One analysis per round: every group in the round is judged against these forces,
                // even after groups earlier in the same round have already changed section.
                DesignResults r = DesignEngine.Analyse(model, lp($"Auto-size: round {iterations} – "), fraction);

                foreach (var w in work)
                {
                    var g = w.G;
                    var cands = w.Cands;
                    int current = w.Index;
                    // A skipped group keeps its sections, and its Index stays as Setup set it.
                    if (g.Skipped != null) continue;

                    int picked = -1;
                    // from the lightest class, or from the present one once the group grows only
                    int first = w.GrowOnly ? current : 0;
                    for (int i = first; i < cands.Count; i++)
                    {
                        progress?.Invoke($"Auto-size: group {g.Name} – trying {cands[i].Name} …");
                        // The members are switched to the trial before DesignMember, so the check
                        // uses that section's properties against the round's forces r.
                        Section trial = trials.For(cands[i], w.MaterialId);
                        foreach (var mb in g.Members) mb.SectionId = trial.Id;

                        bool ok = true;
                        foreach (var mb in g.Members)
                        {
                            MemberDesign d = DesignEngine.DesignMember(model, r, mb);
                            // The negated form also fails a NaN ratio, and the 1e-9 tolerance lets
                            // a ratio equal to the target pass despite rounding.
                            if (!d.Supported || !(d.MaxRatio <= opt.TargetRatio + 1e-9)) { ok = false; break; }
                        }
                        if (ok) { picked = i; break; }
                    }
                    // A group left on the heaviest class is reported by Finish as failing.
                    if (picked < 0) picked = cands.Count - 1;   // no class is enough under this case → the biggest one

                    // a class picked before: grow only from now on, never below the present class
                    if (picked != current && w.Picked.Contains(picked))
                    {
                        w.GrowOnly = true;
                        picked = Math.Max(picked, current);
                    }
                    w.Picked.Add(picked);

                    Section chosen = trials.For(cands[picked], w.MaterialId);
                    foreach (var mb in g.Members) mb.SectionId = chosen.Id;
                    // changed is set only on a real class change, so a round in which every group
                    // keeps its index ends the loop.
                    if (picked != current) { changed = true; log.Add($"round {iterations}: {g.Name} {cands[current].Name} → {cands[picked].Name}"); }
                    w.Index = picked;
                }
            }

            // analysis and design check with the final sections
            progress?.Invoke("Auto-size: final design check …");
            // Result with the sections the rounds left; the report uses it unless an accepted trim
            // replaces it.
            DesignResults final = DesignEngine.Run(model, lp("Auto-size: final design check – "), fraction);

            // Trimming runs only if everything already passes; otherwise the sections stay as the
            // rounds left them.
            if (AllPass(final, work, opt.TargetRatio))
            {
                // try each group one class lighter at a time; keep it if the whole frame still passes after re-analysis
                bool tryMore = true;
                // Each pass tries every group once more; a pass repeats only if some trim was
                // accepted, and each accepted trim lowers an index that cannot go below 0, so the
                // loop ends.
                while (tryMore)
                {
                    tryMore = false;
                    foreach (var w in work)
                    {
                        var g = w.G;
                        var cands = w.Cands;
                        int cur = w.Index;
                        if (g.Skipped != null || cur == 0) continue;
                        progress?.Invoke($"Auto-size: group {g.Name} – trying the lighter {cands[cur - 1].Name} …");
                        // The members' present IDs are saved so that a rejected trim puts back
                        // exactly what they had.
                        var savedIds = new List<int>();
                        foreach (var mb in g.Members) savedIds.Add(mb.SectionId);
                        Section trial = trials.For(cands[cur - 1], w.MaterialId);
                        foreach (var mb in g.Members) mb.SectionId = trial.Id;
                        // Every lighter trial costs a full re-analysis, and AllPass then judges
                        // every group, because one group's section changes the forces in the whole
                        // frame.
                        DesignResults rt = DesignEngine.Run(model, lp($"Auto-size: group {g.Name} – {cands[cur - 1].Name}: "), fraction);
                        if (AllPass(rt, work, opt.TargetRatio))
                        {
                            w.Index = cur - 1;
                            log.Add($"trim: {g.Name} {cands[cur].Name} → {cands[cur - 1].Name} (passes after re-analysis)");
                            // final follows the last accepted trim, so Finish reports on the
                            // sections actually in place.
                            final = rt;
                            tryMore = true;
                        }
                        else
                        {
                            // w.Index is left unchanged here; the unused trial section is removed
                            // later in Finish.
                            for (int i = 0; i < g.Members.Count; i++) g.Members[i].SectionId = savedIds[i];   // restore the previous sections
                        }
                    }
                }
            }

            return Finish(model, work, trials, final, opt, log, $"{iterations} round(s) of analysis{(changed ? " (stopped at the round limit)" : "")}",
                "Every round re-analyses the frame with the new sections (self-weight and stiffness change the forces). " +
                "Members without a group are sized one by one.");
        }

        /// <summary>
        /// Size from the results of the last design analysis: those forces are the demand basis and do NOT follow the new sections.
        /// STRENGTH ONLY: only the strength checks choose the section; the deflection checks are left out.
        /// Run the analysis and design check again afterwards to confirm and to get the deflections of the new sections.
        /// </summary>
        public static AutoSizeResult RunOnResults(DrawingModel model, List<MemberGroup> groups, AutoSizeOptions opt,
            DesignResults basis, out DesignResults final, Action<string>? progress = null, Action<double>? fraction = null)
        {
            var trials = new TrialSections(model);
            var work = Setup(model, groups, opt);

            progress?.Invoke("Auto-size: reading the last design analysis …");
            // r is derived once from the basis results and stays fixed, so a group's trials never
            // change the demand on another group.
            DesignResults r = DesignRecheck.Run(model, basis, null, fraction);
            var log = new List<string>();

            foreach (var w in work)
            {
                var g = w.G;
                var cands = w.Cands;
                if (g.Skipped != null) continue;
                int cur = w.Index;

                int picked = -1;
                // A single pass from the lightest class, with no rounds or grow-only rule, because
                // the forces do not change.
                for (int i = 0; i < cands.Count; i++)   // class by class up from the lightest
                {
                    progress?.Invoke($"Auto-size: group {g.Name} – trying {cands[i].Name} …");
                    Section trial = trials.For(cands[i], w.MaterialId);
                    foreach (var mb in g.Members) mb.SectionId = trial.Id;
                    bool ok = true;
                    foreach (var mb in g.Members)
                    {
                        MemberDesign d = DesignEngine.DesignMember(model, r, mb);
                        // StrengthRatio leaves deflection out; an unsupported design gives
                        // infinity and fails here anyway.
                        if (!d.Supported || !(StrengthRatio(d) <= opt.TargetRatio + 1e-9)) { ok = false; break; }
                    }
                    if (ok) { picked = i; break; }
                }
                if (picked < 0) picked = cands.Count - 1;

                Section chosen = trials.For(cands[picked], w.MaterialId);
                foreach (var mb in g.Members) mb.SectionId = chosen.Id;
                // cur is the index Setup found, so the log shows the change from the group's
                // starting class.
                if (picked != cur) log.Add($"{g.Name}: {cands[cur].Name} → {cands[picked].Name}");
                w.Index = picked;
            }

            progress?.Invoke("Auto-size: design check with the new sections …");
            // Design check of the new sections, again with the fixed basis forces.
            final = DesignRecheck.Run(model, r, null, fraction);
            return Finish(model, work, trials, final, opt, log,
                "no analysis – the forces of the last design analysis; STRENGTH ONLY (deflections not sized)",
                "Strength-based auto-size only: the sections are chosen by the strength checks with the forces of the last design analysis. " +
                "Deflections are NOT sized (they are those of the sections analysed and do not follow a new section), and the new sections' " +
                "self-weight and stiffness are not in the forces. Run the analysis (F5) and Design → Check (F6) to check deflections and confirm, " +
                "or Auto-size with repeated analysis. Members without a group are sized one by one.", strengthOnly: true);
        }

        /// <summary>
        /// Judges each group from final with the same ratio the sizing used (strength only when
        /// strengthOnly), clears unused trial sections, and formats the report.
        /// </summary>
        private static AutoSizeResult Finish(DrawingModel model, List<AutoSizeWork> work, TrialSections trials,
            DesignResults final, AutoSizeOptions opt, List<string> log, string how, string note, bool strengthOnly = false)
        {
            foreach (var w in work)
            {
                var g = w.G;
                // A skipped group reports its Before names as After, with no ratio or governing
                // check.
                if (g.Skipped != null) { g.After = g.Before; continue; }

                g.After = w.Cands[w.Index].Name;
                var ds = new List<MemberDesign>();
                foreach (var mb in g.Members)
                {
                    MemberDesign? d = final.Of(mb);
                    // Members with no design in final are left out; if none has one, the group
                    // passes with ratio 0 and no governing check.
                    if (d != null) ds.Add(d);
                }
                g.Passes = true;
                MemberDesign? worst = null;
                Func<MemberDesign, double> rat = d => strengthOnly ? StrengthRatio(d) : d.MaxRatio;
                foreach (MemberDesign d in ds)
                {
                    // In strength-only mode an unsupported design has ratio infinity, so it also
                    // becomes the worst.
                    if (!d.Supported || !(rat(d) <= opt.TargetRatio + 1e-9)) g.Passes = false;
                    if (worst == null || rat(d) > rat(worst)) worst = d;
                }
                g.Ratio = worst != null ? rat(worst) : 0;
                DesignCheck? gov = worst == null ? null : strengthOnly ? StrengthGoverning(worst) : worst.Governing;
                // gov is non-null only when worst is.
                g.Governing = gov != null ? $"{gov.Name} (member {worst!.Member.Id})" : "";
            }

            // trial sections that no member uses anymore → back out of the model
            foreach (var sec in trials.Added)
            {
                bool used = false;
                // Every model member is scanned, not only grouped ones, so a trial section any
                // member still uses stays in the model.
                foreach (Member mb in model.Members()) if (mb.SectionId == sec.Id) used = true;
                if (!used) model.Sections.Remove(sec);
            }

            var sb = new StringBuilder();
            sb.AppendLine("AUTO-SIZE – lightest library section (by mass per metre) for which every member of the group passes every design check");
            sb.AppendLine($"Target: design ratio ≤ {opt.TargetRatio:0.###}; family: {(opt.Family ?? "the family of each group's present section")}; {how}.");
            sb.AppendLine();
            // Header widths match the row formats below.
            sb.AppendLine($"{"Group",-24} {"Members",-16} {"Before",-18} {"After",-14} {"Ratio",6}  Governing");
            var result = new List<AutoSizeGroup>();
            foreach (var w in work)
            {
                var g = w.G;
                result.Add(g);
                var members = new List<string>();
                foreach (Member mb in g.Members) members.Add(mb.Id.ToString());
                string ms = string.Join(",", members);
                // A long member list is cut to 13 characters plus "...": "1,2,3,4,5,6,7,8,9" (17
                // characters) becomes "1,2,3,4,5,6,7...".
                if (ms.Length > 16) ms = ms.Substring(0, 13) + "...";
                if (g.Skipped != null)
                    sb.AppendLine($"{g.Name,-24} {ms,-16} {g.Before,-18} skipped: {g.Skipped}");
                else
                    sb.AppendLine($"{g.Name,-24} {ms,-16} {g.Before,-18} {g.After,-14} {g.Ratio,6:0.00}  {g.Governing}{(g.Passes ? "" : "   ← FAILS even with the heaviest section")}");
            }
            if (log.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Changes:");
                foreach (string l in log) sb.AppendLine("  " + l);
            }
            sb.AppendLine();
            sb.AppendLine(note);
            sb.AppendLine("Check the result: the lightest section is not always the most practical (depth limits, connections, repeated sizes).");
            return new AutoSizeResult(result, sb.ToString());
        }

        // Per group: the family (the option's, else that of the first member's library table), the reason
        // to skip it (no section, tapered, no family, not steel or aluminum, no candidates), the family's
        // candidates sorted by weight, and the index of the present section among them (0 if not there).
        private static List<AutoSizeWork> Setup(DrawingModel model, List<MemberGroup> groups, AutoSizeOptions opt)
        {
            IReadOnlyList<LibrarySection> all = SectionLibrary.All;
            var work = new List<AutoSizeWork>();
            foreach (var grp in groups)
            {
                List<Member> ms = grp.Members;
                var g = new AutoSizeGroup();
                g.Name = grp.Name;
                g.Members = ms;

                // The first member's section stands for the whole group: its family, material,
                // skip reason and starting index.
                Section? gsec = model.GetSection(ms[0].SectionId);   // the group's present section
                var seen = new List<string>();
                foreach (Member mb in ms)
                {
                    Section? m = model.GetSection(mb.SectionId);
                    string sn = m != null ? m.Name : "?";
                    // Before lists the distinct section names in member order, with "?" for a
                    // missing section.
                    if (!seen.Contains(sn)) seen.Add(sn);
                }
                g.Before = string.Join(", ", seen);
                string? family = opt.Family;
                // A family set in the options overrides the one from the group's table.
                if (family == null && gsec != null && gsec.Table != null) family = gsec.Table.Family;
                Material? gm2 = gsec != null ? model.GetMaterial(gsec.MaterialId) : null;
                bool steel = gm2 != null && (gm2.Type == MaterialType.Steel || gm2.Type == MaterialType.Aluminum);
                // The first matching reason wins, in this order.
                if (gsec == null) g.Skipped = "no section";
                else if (gsec.IsTapered) g.Skipped = "tapered section";
                else if (family == null) g.Skipped = "its section is not from the library – choose a family";
                else if (!steel) g.Skipped = "the library sections are metal shapes; the material is not steel or aluminum";

                var cands = new List<LibrarySection>();
                if (family != null)
                {
                    foreach (var ent in all)
                        if (ent.Family == family && ent.Shape != SectionShape.HollowCircle) cands.Add(ent);
                    // Sorted lightest first by CompareWeight, the order every search walks.
                    ListUtil.StableSort(cands, CompareWeight);
                }
                if (g.Skipped == null && cands.Count == 0) g.Skipped = "no designable sections in the family \"" + family + "\"";
                g.Family = family ?? "";
                // If the present section is not among the candidates (for example under another
                // family), the group starts as if it were at class 0, while Before still shows the
                // real name.
                int idx = 0;                     // where the group stands now: its present section's class
                if (gsec != null)
                    for (int i = 0; i < cands.Count; i++) if (cands[i].Name == gsec.Name) { idx = i; break; }

                var wi = new AutoSizeWork();
                wi.G = g;
                wi.Cands = cands;
                // Material 0 occurs only when there is no present section, and then the group is
                // skipped.
                wi.MaterialId = gsec != null ? gsec.MaterialId : 0;
                wi.Index = idx;
                work.Add(wi);
            }

            return work;
        }

        /// <summary>
        /// Deflection checks are those that DesignEngine.IsServiceCheck marks as service checks.
        /// </summary>
        private static bool IsDeflection(DesignCheck c) => DesignEngine.IsServiceCheck(c);

        /// <summary>Strength-only ratio of one member design: the non-informational checks other than deflection.</summary>
        public static double StrengthRatio(MemberDesign d)
        {
            // Infinity guarantees that an unsupported design never meets any target.
            if (!d.Supported) return double.PositiveInfinity;
            // Starting from 0, a design with only informational or deflection checks gives ratio
            // 0.
            double r = 0;
            foreach (var c in d.Checks)
                if (!c.Informational && !IsDeflection(c)) r = Math.Max(r, c.Ratio);
            return r;
        }

        private static DesignCheck? StrengthGoverning(MemberDesign d)
        {
            // Returns the non-informational, non-deflection check with the largest ratio (the
            // first one on a tie), or null if there is none.
            DesignCheck? best = null;
            foreach (var c in d.Checks)
                if (!c.Informational && !IsDeflection(c) && (best == null || c.Ratio > best.Ratio)) best = c;
            return best;
        }

        // lighter first (mass per metre, then area) – the order the search walks
        private static int CompareWeight(LibrarySection a, LibrarySection b)
        {
            // Sections of equal mass are ordered by area, the smaller first.
            int c = a.Mass.CompareTo(b.Mass);
            return c != 0 ? c : a.A.CompareTo(b.A);
        }

        // every member of the groups not skipped is designed and passes the full design check
        private static bool AllPass(DesignResults r, List<AutoSizeWork> work, double target)
        {
            foreach (var w in work)
            {
                if (w.G.Skipped != null) continue;
                foreach (Member mb in w.G.Members)
                {
                    MemberDesign? d = r.Of(mb);
                    // Unlike Finish, a member with no design counts as a failure here, and the
                    // full MaxRatio, deflection included, is used.
                    if (d == null || !d.Supported || !(d.MaxRatio <= target + 1e-9)) return false;
                }
            }
            return true;
        }
    }
}
