/*
 * Builds lists of factored load combinations from a project's load cases for several design rule
 * sets. Each generator sorts the cases by type and returns nothing when there is no dead case. It
 * adds labelled lines through a CombinationBuilder, which drops empty and duplicate term sets.
 * WithCranes wraps a generator: it runs it once without crane cases, then once per crane type with
 * those cases treated as live, keeps only new gravity-only lines, puts the real live case names in
 * place of the L symbol and renumbers names per combination type. Generate, Generate2001 and
 * ForDesign choose the generators from the model's code and method, merge the strength, allowable
 * and service sets and give every line a sequential Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SOLLAVIK.Frame3D.Model
{
    // ════════════════════════════════════════════════════════════════════════
    //  الأحمال والتراكيب
    //  توليد تلقائي لتراكيب الأحمال وفق ASCE 7 والكود المصري ECP205
    //  (مقاومة LRFD، إجهادات مسموحة ASD، خدمة)، مع نسخ الرافعات.
    // ════════════════════════════════════════════════════════════════════════
    public static class LoadCases
    {
        /// <summary>رمز مختصر لنوع الحالة.</summary>
        public static string ShortName(LoadCaseType t) => t switch
        {
            LoadCaseType.Dead => "D",
            LoadCaseType.Live => "L",
            LoadCaseType.RoofLive => "Lr",
            LoadCaseType.Snow => "S",
            LoadCaseType.Rain => "R",
            LoadCaseType.Wind => "W",
            LoadCaseType.Seismic => "E",
            LoadCaseType.Crane1 => "C1",
            LoadCaseType.Crane2 => "C2",
            LoadCaseType.Crane3 => "C3",
            _ => "Other"
        };

        /// <summary>حالات تحميل قياسية: وزن ذاتي ×1.0 (D) + حي (L).</summary>
        public static List<LoadCase> Defaults() => new()
        {
            new LoadCase { Id = 1, Name = "D", Type = LoadCaseType.Dead,
                           SelfWeight = 1.0, Description = "Dead load incl. self-weight" },
            new LoadCase { Id = 2, Name = "L", Type = LoadCaseType.Live,
                           Description = "Live load" }
        };

        // ═══════════════ توافقيات ASCE 7-22 LRFD  RuleSet.Asce7Lrfd ═════════
        //  الزلازل E بمعامل 1.0 مع معامل الميت 1.2+0.2·SDS و0.9−0.2·SDS،
        //  والخدمة D + L (+ السقف) و L و D ± 0.6W
        /// <summary>توافقيات ASCE 7-22 LRFD.</summary>
        public static List<LoadCombination> Asce7Lrfd(IReadOnlyList<LoadCase> cases, double sds = 0, bool windBothSigns = false)
        {
            // Wind lines use the sign +1 only, unless both signs are requested; then every wind
            // line is emitted twice, positive first.
            var sgn = windBothSigns ? new[] { 1.0, -1.0 } : new[] { 1.0 };
            var dead = OfType(cases, LoadCaseType.Dead);
            var live = OfType(cases, LoadCaseType.Live);
            // The roof list holds roof live, snow and rain cases in that order, and each gets its
            // own combinations below instead of being summed into one term.
            var roof = new List<LoadCase>();
            roof.AddRange(OfType(cases, LoadCaseType.RoofLive));
            roof.AddRange(OfType(cases, LoadCaseType.Snow));
            roof.AddRange(OfType(cases, LoadCaseType.Rain));
            // Snow is also kept on its own because the seismic lines add 0.2 of all snow cases
            // together in a single term.
            var snow = OfType(cases, LoadCaseType.Snow);
            var wind = OfType(cases, LoadCaseType.Wind);
            var seis = OfType(cases, LoadCaseType.Seismic);
            var cb = new CombinationBuilder();
            // Every combination needs dead load, so without a dead case the caller gets an empty
            // list.
            if (dead.Count == 0) return cb.List;

            // roofs is roof plus a null placeholder when there are no roof cases, so loops over it
            // still run once. One(null) yields no cases and Plus(null) an empty label, so that
            // pass adds the plain line.
            var roofs = new List<LoadCase>(roof);
            if (roofs.Count == 0) roofs.Add(null);

            // The builder numbers strength lines in the order they are added, so 1.4D is U1 here.
            cb.Add("1.4D", CombinationType.Strength, new Term(dead, 1.4));
            // One 1.2D + 1.6L line per roof case, each with 0.5 of that case. With no live case
            // and no roof case this reduces to 1.2D, which is kept because its factor differs from
            // 1.4D. When run through WithCranes, NameLive then strips the L text.
            foreach (var r in roofs)
                cb.Add("1.2D + 1.6L" + Plus(r, 0.5), CombinationType.Strength,
                    new Term(dead, 1.2), new Term(live, 1.6), new Term(One(r), 0.5));
            // Roof-governed lines take 1.6 of one roof case with full live, then the same roof
            // case with 0.5 of each wind case times the sign.
            foreach (var r in roof)
            {
                cb.Add("1.2D + 1.6" + r.Name + " + L", CombinationType.Strength,
                    new Term(dead, 1.2), new Term(One(r), 1.6), new Term(live, 1.0));
                foreach (var wc in wind)
                    foreach (var s in sgn)
                        cb.Add($"1.2D + 1.6{r.Name} {Sign(s)} 0.5{wc.Name}", CombinationType.Strength,
                            new Term(dead, 1.2), new Term(One(r), 1.6), new Term(One(wc), 0.5 * s));
            }
            // Wind-governed lines take the wind case at full factor with its sign, full live, and
            // 0.5 of each roof case in turn, or none through the placeholder.
            foreach (var wc in wind)
                foreach (var s in sgn)
                {
                    foreach (var r in roofs)
                        cb.Add($"1.2D {Sign(s)} {wc.Name} + L" + Plus(r, 0.5), CombinationType.Strength,
                            new Term(dead, 1.2), new Term(One(wc), s), new Term(live, 1.0), new Term(One(r), 0.5));
                }
            // Reduced dead load against each wind case and sign.
            foreach (var wc in wind)
                foreach (var s in sgn)
                    cb.Add("0.9D " + Sign(s) + " " + wc.Name, CombinationType.Strength,
                        new Term(dead, .9), new Term(One(wc), s));

            // ─── جملات الزلازل (ASCE 7-22) ───
            var d12 = Math.Round(1.2 + 0.2 * sds, 3);   // D معامل 1.0E = 1.2+0.2·SDS
            // Both seismic dead factors move with sds and are rounded to three decimals: sds = 1.0
            // gives 1.4 and 0.7, while sds = 0 leaves 1.2 and 0.9. Labels print them with 0.###,
            // so 1.400 shows as 1.4.
            var d09 = Math.Round(0.9 - 0.2 * sds, 3);   // 0.9−0.2·SDS
            foreach (var e in seis)
            {
                // The positive pair for each seismic case is the additive line, with full live and
                // 0.2 of all snow cases (S appears in the label only when snow exists), and the
                // counteracting line with reduced dead.
                cb.Add((d12).ToString("0.###") + "D + " + e.Name + " + L" + (snow.Count > 0 ? " + 0.2S" : ""),
                    CombinationType.Strength, new Term(dead, d12), new Term(One(e), 1.0),
                    new Term(live, 1.0), new Term(snow, 0.2));
                cb.Add((d09).ToString("0.###") + "D + " + e.Name, CombinationType.Strength,
                    new Term(dead, d09), new Term(One(e), 1.0));
                // The negative pair is added only for cases whose Spectrum is X or Y (a response-spectrum case); other
                // seismic cases stay one-sided.
                if (e.Spectrum == SpectrumDirection.None)
                    continue;
                cb.Add((d12).ToString("0.###") + "D − " + e.Name + " + L" + (snow.Count > 0 ? " + 0.2S" : ""),
                    CombinationType.Strength, new Term(dead, d12), new Term(One(e), -1.0),
                    new Term(live, 1.0), new Term(snow, 0.2));
                cb.Add((d09).ToString("0.###") + "D − " + e.Name, CombinationType.Strength,
                    new Term(dead, d09), new Term(One(e), -1.0));
            }

            // ─── تراكيب الخدمة ───
            cb.Number = 1;
            // Number was reset just above, so service names restart at S1. The first service line
            // sums dead, live and every roof case at 1.0 and names each roof case in its label.
            var roofNames = new List<string>();
            foreach (var r in roof) roofNames.Add(r.Name);
            cb.Add("D + L" + (roof.Count > 0 ? " + " + string.Join(" + ", roofNames) : ""), CombinationType.Service,
                new Term(dead, 1.0), new Term(live, 1.0), new Term(roof, 1.0));
            // The live-only service line is made only when a live case exists.
            if (live.Count > 0) cb.Add("L", CombinationType.Service, new Term(live, 1.0));
            // Service wind uses 0.6 of each wind case per sign.
            foreach (var wc in wind)
                foreach (var s in sgn)
                    cb.Add("D " + Sign(s) + " 0.6" + wc.Name, CombinationType.Service,
                        new Term(dead, 1.0), new Term(One(wc), 0.6 * s));

            // Ids run 1..n across strength and service lines together, independent of the per-type
            // names.
            for (int i = 0; i < cb.List.Count; i++) cb.List[i].Id = i + 1;
            return cb.List;
        }

        // ═══════════════════ ECP205 2007 LRFD  RuleSet.Ecp2007Lrfd ═══════════
        //  ψ1 = 0.5 افتراضياً.
        //   • الرياح 1.3W في 1.2D و0.9D، و0.8W مع أحمال السقف، و1.0W في الخدمة
        //   • الزلازل E بمعامل 1.0 في 1.2D و0.9D
        /// <summary>توافقيات ECP205 2007 LRFD.</summary>
        public static List<LoadCombination> Ecp2007Lrfd(IReadOnlyList<LoadCase> cases,
            double omega1 = 0.5, bool windBothSigns = true)
        {
            var dead = OfType(cases, LoadCaseType.Dead);
            var live = OfType(cases, LoadCaseType.Live);
            // OfType returns a fresh list, so adding snow and rain here changes no other
            // collection. Roof ends as roof live, snow, rain.
            var roof = OfType(cases, LoadCaseType.RoofLive);
            roof.AddRange(OfType(cases, LoadCaseType.Snow));
            roof.AddRange(OfType(cases, LoadCaseType.Rain));
            var wind = OfType(cases, LoadCaseType.Wind);
            var seis = OfType(cases, LoadCaseType.Seismic);    // ★ زلازل (2007: بدل الرياح في 1.2D)
            var cb = new CombinationBuilder();
            if (dead.Count == 0) return cb.List;

            // psi labels the live term with ψ formatted 0.##; omega1 = 0.5 gives "0.5L".
            string psi = $"{omega1:0.##}L";
            var roofs = new List<LoadCase>(roof);
            if (roofs.Count == 0) roofs.Add(null);
            // oneEighty always holds both signs. The seismic loops use it directly, so
            // windBothSigns never limits seismic lines.
            double[] oneEighty = { 1.0, -1.0 };
            var sgn = windBothSigns ? oneEighty : new[] { 1.0 };

            cb.Add("1.4D", CombinationType.Strength, new Term(dead, 1.4));
            foreach (var r in roofs)
                cb.Add("1.2D + 1.6L" + Plus(r, 0.5), CombinationType.Strength,
                    new Term(dead, 1.2), new Term(live, 1.6), new Term(One(r), 0.5));
            foreach (var r in roof)
            {
                // Roof-governed line: 1.6 of the roof case with ψ times live, and the ψL text only
                // when a live case exists. Its wind variants take 0.8W per sign and no live term.
                cb.Add("1.2D + 1.6" + r.Name + (live.Count > 0 ? " + " + psi : ""), CombinationType.Strength,
                    new Term(dead, 1.2), new Term(One(r), 1.6), new Term(live, omega1));
                foreach (var wc in wind)
                    foreach (var s in sgn)
                        cb.Add($"1.2D + 1.6{r.Name} {Sign(s)} 0.8{wc.Name}", CombinationType.Strength,
                            new Term(dead, 1.2), new Term(One(r), 1.6), new Term(One(wc), 0.8 * s));
            }
            // Wind-governed lines take 1.3W with its sign, ψ times live, and 0.5 of each roof case
            // in turn.
            foreach (var wc in wind)
                foreach (var s in sgn)
                {
                    foreach (var r in roofs)
                        cb.Add("1.2D " + Sign(s) + " 1.3" + wc.Name + (live.Count > 0 ? " + " + psi : "") + Plus(r, 0.5),
                            CombinationType.Strength, new Term(dead, 1.2), new Term(One(wc), 1.3 * s),
                            new Term(live, omega1), new Term(One(r), 0.5));
                }
            // ★ 2007: الزلازل في "1.2D" — معامل الزلزال 1.0، والإشارة السالبة عند Spectrum ≠ None فقط
            foreach (var e in seis)
                foreach (var s in oneEighty)
                {
                    // Negative seismic lines are skipped unless the case's Spectrum is X or Y (a response-spectrum case).
                    // These go with 1.2D and ψL, without snow.
                    if (s < 0 && e.Spectrum == SpectrumDirection.None)
                        continue;
                    cb.Add("1.2D " + Sign(s) + " " + e.Name + (live.Count > 0 ? " + " + psi : ""),
                        CombinationType.Strength, new Term(dead, 1.2), new Term(One(e), s),
                        new Term(live, omega1));
                }
            // Reduced dead with 1.3 of each wind case per sign.
            foreach (var wc in wind)
                foreach (var s in sgn)
                    cb.Add("0.9D " + Sign(s) + " 1.3" + wc.Name, CombinationType.Strength,
                        new Term(dead, .9), new Term(One(wc), 1.3 * s));
            // ★ 2007: الزلازل في "0.9D" — معامل الزلزال 1.0
            foreach (var e in seis)
                foreach (var s in oneEighty)
                {
                    // Same spectrum rule for 0.9D with the seismic case at 1.0.
                    if (s < 0 && e.Spectrum == SpectrumDirection.None)
                        continue;
                    cb.Add("0.9D " + Sign(s) + " " + e.Name, CombinationType.Strength,
                        new Term(dead, .9), new Term(One(e), 1.0 * s));
                }

            // Service names restart at S1. Service wind here is D ± W at full factor, and this set
            // has no seismic service lines.
            cb.Number = 1;
            var roofNames = new List<string>();
            foreach (var r in roof) roofNames.Add(r.Name);
            cb.Add("D + L" + (roof.Count > 0 ? " + " + string.Join(" + ", roofNames) : ""), CombinationType.Service,
                new Term(dead, 1.0), new Term(live, 1.0), new Term(roof, 1.0));
            if (live.Count > 0) cb.Add("L", CombinationType.Service, new Term(live, 1.0));
            foreach (var wc in wind)
                foreach (var s in sgn)
                    cb.Add("D " + Sign(s) + " " + wc.Name, CombinationType.Service,
                        new Term(dead, 1.0), new Term(One(wc), s));

            // Ids run 1..n across the whole list.
            for (int i = 0; i < cb.List.Count; i++) cb.List[i].Id = i + 1;
            return cb.List;
        }

        // ═══════════════════ ECP205 LRFD  RuleSet.Ecp205Lrfd ═══════════
        //  ψ1 = 1.0 افتراضياً. الرياح 1.6W في 1.2D و0.9D و0.8W مع أحمال السقف،
        //  الزلازل E بمعامل 1.0 مع 0.2S، والخدمة D ± W و D ± E.
        /// <summary>توافقيات ECP205 LRFD.</summary>
        public static List<LoadCombination> Ecp205Lrfd(IReadOnlyList<LoadCase> cases,
            double omega1 = 1.0, bool windBothSigns = true)
        {
            var dead = OfType(cases, LoadCaseType.Dead);
            var live = OfType(cases, LoadCaseType.Live);
            // Roof live joins the live list here, so it takes 1.6 in 1.2D + 1.6L and ψ in the
            // other lines. Only snow and rain count as roof cases.
            live.AddRange(OfType(cases, LoadCaseType.RoofLive));
            var roof = new List<LoadCase>();
            roof.AddRange(OfType(cases, LoadCaseType.Snow));
            roof.AddRange(OfType(cases, LoadCaseType.Rain));
            // Separate snow list for the 0.2S term in the seismic lines.
            var snow = OfType(cases, LoadCaseType.Snow);
            var wind = OfType(cases, LoadCaseType.Wind);
            var seis = OfType(cases, LoadCaseType.Seismic);
            var cb = new CombinationBuilder();
            if (dead.Count == 0) return cb.List;

            string psi = $"{omega1:0.##}L";
            var roofs = new List<LoadCase>(roof);
            if (roofs.Count == 0) roofs.Add(null);
            double[] oneEighty = { 1.0, -1.0 };
            var sgn = windBothSigns ? oneEighty : new[] { 1.0 };

            cb.Add("1.4D", CombinationType.Strength, new Term(dead, 1.4));
            foreach (var r in roofs)
                cb.Add("1.2D + 1.6L" + Plus(r, 0.5), CombinationType.Strength,
                    new Term(dead, 1.2), new Term(live, 1.6), new Term(One(r), 0.5));
            foreach (var r in roof)
            {
                // The label always carries ψL. With no live case the live term is empty, and when
                // run through WithCranes, NameLive strips the L text.
                cb.Add("1.2D + 1.6" + r.Name + " + " + psi, CombinationType.Strength,
                    new Term(dead, 1.2), new Term(One(r), 1.6), new Term(live, omega1));
                foreach (var wc in wind)
                    foreach (var s in sgn)
                        cb.Add($"1.2D + 1.6{r.Name} {Sign(s)} 0.8{wc.Name}", CombinationType.Strength,
                            new Term(dead, 1.2), new Term(One(r), 1.6), new Term(One(wc), 0.8 * s));
            }
            // Wind-governed lines use 1.6W with its sign, ψ times live, and 0.5 of each roof case
            // in turn.
            foreach (var wc in wind)
                foreach (var s in sgn)
                {
                    foreach (var r in roofs)
                        cb.Add("1.2D " + Sign(s) + " 1.6" + wc.Name + (live.Count > 0 ? " + " + psi : "") + Plus(r, 0.5),
                            CombinationType.Strength, new Term(dead, 1.2), new Term(One(wc), 1.6 * s),
                            new Term(live, omega1), new Term(One(r), 0.5));
                }
            // Reduced dead with 1.6 of each wind case per sign.
            foreach (var wc in wind)
                foreach (var s in sgn)
                    cb.Add("0.9D " + Sign(s) + " 1.6" + wc.Name, CombinationType.Strength,
                        new Term(dead, .9), new Term(One(wc), 1.6 * s));
            foreach (var e in seis)
                foreach (var s in oneEighty)
                {
                    // Each seismic case gives 1.2D ± E + ψL + 0.2S and 0.9D ± E; the minus pair is
                    // added only for response-spectrum cases.
                    if (s < 0 && e.Spectrum == SpectrumDirection.None)
                        continue;
                    cb.Add("1.2D " + Sign(s) + " " + e.Name + (live.Count > 0 ? " + " + psi : "") + (snow.Count > 0 ? " + 0.2S" : ""),
                        CombinationType.Strength, new Term(dead, 1.2), new Term(One(e), 1.0 * s),
                        new Term(live, omega1), new Term(snow, 0.2));
                    cb.Add("0.9D " + Sign(s) + " " + e.Name, CombinationType.Strength,
                        new Term(dead, .9), new Term(One(e), 1.0 * s));
                }

            // Service names restart at S1. Unlike the other LRFD sets, this one also adds D ± E
            // per seismic case, below, with the same spectrum rule.
            cb.Number = 1;
            var roofNames = new List<string>();
            foreach (var r in roof) roofNames.Add(r.Name);
            cb.Add("D + L" + (roof.Count > 0 ? " + " + string.Join(" + ", roofNames) : ""), CombinationType.Service,
                new Term(dead, 1.0), new Term(live, 1.0), new Term(roof, 1.0));
            if (live.Count > 0) cb.Add("L", CombinationType.Service, new Term(live, 1.0));
            foreach (var wc in wind)
                foreach (var s in sgn)
                    cb.Add("D " + Sign(s) + " " + wc.Name, CombinationType.Service,
                        new Term(dead, 1.0), new Term(One(wc), s));
            // زلازل الخدمة: D ± E
            foreach (var e in seis)
                foreach (var s in oneEighty)
                {
                    if (s < 0 && e.Spectrum == SpectrumDirection.None)
                        continue;
                    cb.Add("D " + Sign(s) + " " + e.Name, CombinationType.Service,
                        new Term(dead, 1.0), new Term(One(e), s));
                }

            for (int i = 0; i < cb.List.Count; i++) cb.List[i].Id = i + 1;
            return cb.List;
        }

        // ═══════════════════ ASCE 7 ASD  RuleSet.Asce7Asd ═══════════
        //  وفق ASCE 7-22 §2.4: D+0.45W → D+0.525E+0.75L+0.525S ، و0.6D+W → 0.6D+0.7E
        /// <summary>توافقيات ASCE 7 ASD.</summary>
        public static List<LoadCombination> Asce7Asd(IReadOnlyList<LoadCase> cases,
            double sds = 0, bool windBothSigns = false)
        {
            var sgn = windBothSigns ? new[] { 1.0, -1.0 } : new[] { 1.0 };
            var dead = OfType(cases, LoadCaseType.Dead);
            var live = OfType(cases, LoadCaseType.Live);
            // Each roof case is paired with the factor it carries in allowable lines: 1.0 for roof
            // live and rain, 0.7 for snow. Every roof factor below multiplies that pair value.
            var roof = new List<KeyValuePair<LoadCase, double>>();
            foreach (var c in OfType(cases, LoadCaseType.RoofLive)) roof.Add(new KeyValuePair<LoadCase, double>(c, 1.0));
            foreach (var c in OfType(cases, LoadCaseType.Snow)) roof.Add(new KeyValuePair<LoadCase, double>(c, 0.7));
            foreach (var c in OfType(cases, LoadCaseType.Rain)) roof.Add(new KeyValuePair<LoadCase, double>(c, 1.0));
            // Snow on its own feeds the 0.525S term of the seismic lines.
            var snow = OfType(cases, LoadCaseType.Snow);
            var wind = OfType(cases, LoadCaseType.Wind);
            var seis = OfType(cases, LoadCaseType.Seismic);
            var cb = new CombinationBuilder();
            if (dead.Count == 0) return cb.List;

            var roofs = new List<KeyValuePair<LoadCase, double>>(roof);
            // With no roof case, a (null, 0) placeholder lets the roof loops run once and add no
            // roof term.
            if (roofs.Count == 0) roofs.Add(new KeyValuePair<LoadCase, double>(null, 0));

            // Sh builds the label piece for a roof pair scaled by f. It is empty for the
            // placeholder, the bare name when the product is exactly 1.0, and otherwise the
            // product to three decimals; a snow case S with f = 0.75 gives " + 0.525S".
            string Sh(KeyValuePair<LoadCase, double> rr, double f) => rr.Key == null ? ""
                : (f * rr.Value == 1.0 ? " + " + rr.Key.Name : $" + {f * rr.Value:0.###}{rr.Key.Name}");

            // D alone, and D + L only when a live case exists.
            cb.Add("D", CombinationType.Allowable, new Term(dead, 1));
            if (live.Count > 0) cb.Add("D + L", CombinationType.Allowable, new Term(dead, 1), new Term(live, 1));
            foreach (var r in roof)
            {
                // Each roof case with D at its pair factor, and, with live, 0.75L plus 0.75 of the
                // pair factor.
                cb.Add("D" + Sh(r, 1), CombinationType.Allowable,
                    new Term(dead, 1), new Term(One(r.Key), r.Value));
                if (live.Count > 0)
                    cb.Add("D + 0.75L" + Sh(r, 0.75), CombinationType.Allowable,
                        new Term(dead, 1), new Term(live, 0.75), new Term(One(r.Key), 0.75 * r.Value));
            }
            foreach (var wc in wind)
                foreach (var s in sgn)
                {
                    // For each wind case and sign: D ± 0.6W, then D ± 0.45W + 0.75L with 0.75 of
                    // each roof pair in turn, then 0.6D ± 0.6W.
                    cb.Add("D " + Sign(s) + " 0.6" + wc.Name, CombinationType.Allowable,
                        new Term(dead, 1), new Term(One(wc), 0.6 * s));
                    foreach (var r in roofs)
                        cb.Add("D " + Sign(s) + " 0.45" + wc.Name + (live.Count > 0 ? " + 0.75L" : "") + Sh(r, 0.75),
                            CombinationType.Allowable, new Term(dead, 1), new Term(One(wc), 0.45 * s),
                            new Term(live, .75), new Term(One(r.Key), .75 * r.Value));
                    cb.Add("0.6D " + Sign(s) + " 0.6" + wc.Name, CombinationType.Allowable,
                        new Term(dead, .6), new Term(One(wc), 0.6 * s));
                }
            // زلازل ASD:
            //   D + 0.7E ، D + 0.525E + 0.75L + 0.525S ، 0.6D + 0.7E
            var dE = Math.Round(1.0 + 0.14 * sds, 3);    // 1.0 + 0.14·SDS
            // Seismic dead factors are rounded to three decimals: sds = 1.0 gives 1.14, 1.105 and
            // 0.46. With sds = 0 they are 1, 1 and 0.6, and 0.### prints the first two as "1D".
            var dL = Math.Round(1.0 + 0.105 * sds, 3);  // 1.0 + 0.105·SDS
            var d06 = Math.Round(0.6 - 0.14 * sds, 3);  // 0.6 − 0.14·SDS
            // Seismic lines always try both signs, whatever windBothSigns is.
            var allAxes = new[] { 1.0, -1.0 };
            foreach (var e in seis)
                foreach (var s in allAxes)
                {
                    // The negative sign is kept only for response-spectrum cases.
                    if (s < 0 && e.Spectrum == SpectrumDirection.None)
                        continue;
                    cb.Add(dE.ToString("0.###") + "D " + Sign(s) + " 0.7" + e.Name,
                        CombinationType.Allowable, new Term(dead, dE), new Term(One(e), 0.7 * s));
                    // The middle line is added only when live or snow exists; its label names
                    // 0.75L and 0.525S only for those present.
                    if (live.Count > 0 || snow.Count > 0)
                        cb.Add(dL.ToString("0.###") + "D " + Sign(s) + " 0.525" + e.Name +
                               (live.Count > 0 ? " + 0.75L" : "") + (snow.Count > 0 ? " + 0.525S" : ""),
                            CombinationType.Allowable, new Term(dead, dL),
                            new Term(One(e), 0.525 * s), new Term(live, 0.75), new Term(snow, 0.525));
                    cb.Add(d06.ToString("0.###") + "D " + Sign(s) + " 0.7" + e.Name,
                        CombinationType.Allowable, new Term(dead, d06), new Term(One(e), 0.7 * s));
                }

            // This set has no service lines; Generate takes service lines from the LRFD set
            // instead.
            for (int i = 0; i < cb.List.Count; i++) cb.List[i].Id = i + 1;
            return cb.List;
        }

        // ═══════════════════ ECP205 2001 — مقاومة الخدمة RuleSet.Ecp2001Asd ═══════════
        //  ★ ECP205-2001: تراكيب بمعاملات 1.0: D ، D + L ، ومعهما الرياح والزلازل ±.
        /// <summary>توافقيات ECP205 2001 ASD.</summary>
        public static List<LoadCombination> Ecp2001Asd(IReadOnlyList<LoadCase> cases,
            bool windBothSigns = true)
        {
            var dead = OfType(cases, LoadCaseType.Dead);
            var live = OfType(cases, LoadCaseType.Live);
            // Roof live, snow and rain all join the live list, so every gravity case other than
            // dead is taken at 1.0 in one L term.
            live.AddRange(OfType(cases, LoadCaseType.RoofLive));
            live.AddRange(OfType(cases, LoadCaseType.Snow));
            live.AddRange(OfType(cases, LoadCaseType.Rain));
            var wind = OfType(cases, LoadCaseType.Wind);
            var seis = OfType(cases, LoadCaseType.Seismic);
            var cb = new CombinationBuilder();
            if (dead.Count == 0) return cb.List;

            double[] oneEighty = { 1.0, -1.0 };
            var sgn = windBothSigns ? oneEighty : new[] { 1.0 };
            // U8: 1.0D
            cb.Add("D", CombinationType.Allowable, new Term(dead, 1.0));
            // U9: 1.0D + 1.0L [+1.0W ± أو +1.0EQ ±]
            if (live.Count > 0) cb.Add("D + L", CombinationType.Allowable, new Term(dead, 1.0), new Term(live, 1.0));
            // For each wind case and sign: D + L ± W when live exists, then D ± W.
            foreach (var wc in wind)
                foreach (var s in sgn)
                {
                    if (live.Count > 0)
                        cb.Add("D + L " + Sign(s) + " " + wc.Name, CombinationType.Allowable,
                            new Term(dead, 1.0), new Term(live, 1.0), new Term(One(wc), s));
                    cb.Add("D " + Sign(s) + " " + wc.Name, CombinationType.Allowable,
                        new Term(dead, 1.0), new Term(One(wc), s));
                }
            // Seismic lines follow the same pattern, with both signs only for response-spectrum cases.
            foreach (var e in seis)
                foreach (var s in oneEighty)
                {
                    if (s < 0 && e.Spectrum == SpectrumDirection.None)
                        continue;
                    if (live.Count > 0)
                        cb.Add("D + L " + Sign(s) + " " + e.Name, CombinationType.Allowable,
                            new Term(dead, 1.0), new Term(live, 1.0), new Term(One(e), s));
                    cb.Add("D " + Sign(s) + " " + e.Name, CombinationType.Allowable,
                        new Term(dead, 1.0), new Term(One(e), s));
                }

            for (int i = 0; i < cb.List.Count; i++) cb.List[i].Id = i + 1;
            return cb.List;
        }

        /// <summary>تراكيب ECP205 2001: مقاومة 2007 (عند الطلب) + تراكيب 1.0 + تراكيب الخدمة، مع الرافعات.</summary>
        public static List<LoadCombination> Generate2001(DrawingModel model,
            IReadOnlyList<LoadCase> cases, double omega1, bool lrfd, bool? windBothSigns = null)
        { bool wb = windBothSigns ?? WindBothSignsDefault(cases);   // الرياح ± في الحلّالات وقفاً للكود والمعطيات
            // wb comes from the caller or, when null, from WindBothSignsDefault. The liveTypes
            // array tells NameLive which case types the L symbol stands for: here only Live,
            // because Ecp2007Lrfd keeps roof cases apart.
            var resistance = WithCranes(cases, cs => Ecp2007Lrfd(cs, omega1, wb),
                                        new[] { LoadCaseType.Live });
            // Strength lines from the 2007 set are kept only when lrfd is true. Its service lines
            // are always dropped in favour of Ecp2001Service.
            var raw = new List<LoadCombination>();
            if (lrfd)
                foreach (var c in resistance)
                    if (c.Type == CombinationType.Strength) raw.Add(c);
            // Here L stands for live, roof live, snow and rain, matching how Ecp2001Asd and
            // Ecp2001Service pool them.
            raw.AddRange(WithCranes(cases, cs => Ecp2001Asd(cs, wb),
                                    new[] { LoadCaseType.Live, LoadCaseType.RoofLive,
                                            LoadCaseType.Snow, LoadCaseType.Rain }));
            raw.AddRange(WithCranes(cases, cs => Ecp2001Service(cs, wb),
                                    new[] { LoadCaseType.Live, LoadCaseType.RoofLive,
                                            LoadCaseType.Snow, LoadCaseType.Rain }));
            // Each WithCranes call numbers its own types from 1. Each call contributes one
            // combination type here, so names stay unique. Ids are renumbered across the merged
            // list.
            for (int i = 0; i < raw.Count; i++) raw[i].Id = i + 1;
            return raw;
        }

        /// <summary>تراكيب الخدمة لـ ECP205 2001: D + L ، L ، D ± W.</summary>
        public static List<LoadCombination> Ecp2001Service(IReadOnlyList<LoadCase> cases, bool windBothSigns = true)
        {
            var dead = OfType(cases, LoadCaseType.Dead);
            var live = OfType(cases, LoadCaseType.Live);
            // Roof live, snow and rain pool with live, as in Ecp2001Asd.
            live.AddRange(OfType(cases, LoadCaseType.RoofLive));
            live.AddRange(OfType(cases, LoadCaseType.Snow));
            live.AddRange(OfType(cases, LoadCaseType.Rain));
            var wind = OfType(cases, LoadCaseType.Wind);
            var cb = new CombinationBuilder();
            if (dead.Count == 0) return cb.List;
            var sgn = windBothSigns ? new[] { 1.0, -1.0 } : new[] { 1.0 };
            // With no live case only wind lines are made; with neither live nor wind the list is
            // empty.
            if (live.Count > 0)
            {
                cb.Add("D + L", CombinationType.Service, new Term(dead, 1.0), new Term(live, 1.0));
                cb.Add("L", CombinationType.Service, new Term(live, 1.0));
            }
            foreach (var wc in wind)
                foreach (var s in sgn)
                    cb.Add("D " + Sign(s) + " " + wc.Name, CombinationType.Service,
                        new Term(dead, 1.0), new Term(One(wc), s));
            for (int i = 0; i < cb.List.Count; i++) cb.List[i].Id = i + 1;
            return cb.List;
        }

        // ═══════════════════ ECP205 ASD  RuleSet.Ecp205Asd ═══════════
        //  D ، D + L ، D + S/R ، D + 0.75L + 0.75S/R ، D ± W/E ،
        //  D + 0.75L ± 0.75W/E (+0.75S/R) ، 0.6D ± W/E
        /// <summary>توافقيات ECP205 ASD.</summary>
        public static List<LoadCombination> Ecp205Asd(IReadOnlyList<LoadCase> cases, bool windBothSigns = true)
        {
            var dead = OfType(cases, LoadCaseType.Dead);
            var live = OfType(cases, LoadCaseType.Live);
            // Roof live is pooled with live, while snow and rain are kept as separate roof cases.
            live.AddRange(OfType(cases, LoadCaseType.RoofLive));
            var roof = new List<LoadCase>();
            roof.AddRange(OfType(cases, LoadCaseType.Snow));
            roof.AddRange(OfType(cases, LoadCaseType.Rain));
            var wind = OfType(cases, LoadCaseType.Wind);
            var seis = OfType(cases, LoadCaseType.Seismic);
            var cb = new CombinationBuilder();
            if (dead.Count == 0) return cb.List;

            var roofs = new List<LoadCase>(roof);
            if (roofs.Count == 0) roofs.Add(null);
            double[] oneEighty = { 1.0, -1.0 };
            var sgn = windBothSigns ? oneEighty : new[] { 1.0 };

            cb.Add("D", CombinationType.Allowable, new Term(dead, 1.0));
            if (live.Count > 0) cb.Add("D + L", CombinationType.Allowable, new Term(dead, 1.0), new Term(live, 1.0));
            // Each roof case with D at 1.0, and with 0.75L plus 0.75 of the roof case when live
            // exists.
            foreach (var r in roof)
            {
                cb.Add("D + " + r.Name, CombinationType.Allowable,
                    new Term(dead, 1.0), new Term(One(r), 1.0));
                if (live.Count > 0)
                    cb.Add("D + 0.75L + 0.75" + r.Name, CombinationType.Allowable,
                        new Term(dead, 1.0), new Term(live, 0.75), new Term(One(r), 0.75));
            }
            // For each wind case and sign: D ± W, then D + 0.75L ± 0.75W with 0.75 of each roof
            // case in turn, then 0.6D ± W. With no live case the 0.75L text is left out and its
            // term is empty.
            foreach (var wc in wind)
                foreach (var s in sgn)
                {
                    cb.Add("D " + Sign(s) + " " + wc.Name, CombinationType.Allowable,
                        new Term(dead, 1.0), new Term(One(wc), s));
                    foreach (var r in roofs)
                        cb.Add("D" + (live.Count > 0 ? " + 0.75L" : "") + " " + Sign(s) + " 0.75" + wc.Name + Plus(r, 0.75),
                            CombinationType.Allowable, new Term(dead, 1.0), new Term(live, 0.75),
                            new Term(One(wc), 0.75 * s), new Term(One(r), 0.75));
                    cb.Add("0.6D " + Sign(s) + " " + wc.Name, CombinationType.Allowable,
                        new Term(dead, .6), new Term(One(wc), s));
                }
            // Seismic lines repeat the wind pattern at the same factors, with both signs only for
            // response-spectrum cases.
            foreach (var e in seis)
                foreach (var s in oneEighty)
                {
                    if (s < 0 && e.Spectrum == SpectrumDirection.None)
                        continue;
                    cb.Add("D " + Sign(s) + " " + e.Name, CombinationType.Allowable,
                        new Term(dead, 1.0), new Term(One(e), s));
                    foreach (var r in roofs)
                        cb.Add("D" + (live.Count > 0 ? " + 0.75L" : "") + " " + Sign(s) + " 0.75" + e.Name + Plus(r, 0.75),
                            CombinationType.Allowable, new Term(dead, 1.0), new Term(live, 0.75),
                            new Term(One(e), 0.75 * s), new Term(One(r), 0.75));
                    cb.Add("0.6D " + Sign(s) + " " + e.Name, CombinationType.Allowable,
                        new Term(dead, .6), new Term(One(e), s));
                }

            for (int i = 0; i < cb.List.Count; i++) cb.List[i].Id = i + 1;
            return cb.List;
        }

        /// <summary>
        /// Builds the design list for the US, current Egyptian and 2007 Egyptian sets. ecp2007
        /// overrides both ecp and asd: it always uses Ecp2007Lrfd and keeps its strength lines even
        /// when lrfd is false. Service lines always come from the LRFD generator, because Asce7Asd
        /// and Ecp205Asd make none.
        /// </summary>
        public static List<LoadCombination> Generate(DrawingModel model,
            IReadOnlyList<LoadCase> cases, bool ecp, bool lrfd, bool asd, double omega1 = 1,
            bool ecp2007 = false, bool? windBothSigns = null)
        { bool wb = windBothSigns ?? WindBothSignsDefault(cases);   // الرياح ± في الحلّالات وقفاً للكود والمعطيات
            // sds is the model's SDS only when a spectrum is defined, and 0 otherwise, which
            // leaves the US seismic dead factors at their base values. The Egyptian generators do
            // not take it.
            double sds = (model != null && model.HasSpectrum) ? model.Seismic.SDS : 0;
            // L covers live and roof live for the current Egyptian set, matching how Ecp205Lrfd
            // pools them; otherwise L covers live alone.
            var res = WithCranes(cases, cs => ecp2007 ? Ecp2007Lrfd(cs, omega1, wb)
                                : (ecp ? Ecp205Lrfd(cs, omega1, wb) : Asce7Lrfd(cs, sds, wb)),
                                 (ecp && !ecp2007) ? new[] { LoadCaseType.Live, LoadCaseType.RoofLive }
                                                   : new[] { LoadCaseType.Live });
            var raw = new List<LoadCombination>();
            // Only strength lines are taken from the LRFD run here; its service lines are appended
            // after any allowable lines.
            if (lrfd || ecp2007)   // ★ تصميم 2007 يستهلك تراكيب المقاومة فقط (حتى لو الخيار ASD)
                foreach (var c in res)
                    if (c.Type == CombinationType.Strength) raw.Add(c);
            // Allowable lines get their own WithCranes run with the matching live types.
            if (asd && !ecp2007)
                raw.AddRange(WithCranes(cases, cs => ecp ? Ecp205Asd(cs, wb) : Asce7Asd(cs, sds, wb),
                    ecp ? new[] { LoadCaseType.Live, LoadCaseType.RoofLive } : new[] { LoadCaseType.Live }));
            foreach (var c in res)
                if (c.Type == CombinationType.Service) raw.Add(c);

            // Ids run 1..n over strength, then allowable, then service lines.
            for (int i = 0; i < raw.Count; i++) raw[i].Id = i + 1;
            return raw;
        }

        /// <summary>هل يحتاج التصميم تراكيب LRFD: دائماً لغير ASD في الفولاذ،
        /// أو عند وجود مساحات أو عناصر غير فولاذية.</summary>
        public static bool ForDesignHasLrfd(DrawingModel model)
        {
            // Any steel method other than ASD needs strength lines outright; ASD steel needs them
            // only for areas or non-steel members.
            if (model.SteelMethod != SteelDesignMethod.Asd) return true;
            return OtherThanSteelNeedsLrfd(model);
        }

        public static bool OtherThanSteelNeedsLrfd(DrawingModel model)
        {
            // A null model counts as needing nothing.
            if (model == null) return false;
            // Any area at all requires strength lines.
            if (model.Areas().Count > 0) return true;
            foreach (var m in model.Members())
            {
                // Members whose material is not found do not count.
                var mat = model.MaterialOf(m);
                if (mat != null && mat.Type != SOLLAVIK.Frame3D.Materials.MaterialType.Steel) return true;
            }
            return false;
        }

        public static List<LoadCombination> ForDesign(DrawingModel model,
            IReadOnlyList<LoadCase> cases, double omega1 = 1.0, bool keepLrfd = false,
            bool? windBothSigns = null)
        {
            bool asd = model.SteelMethod == SteelDesignMethod.Asd;
            // The 2007 code gets the strength set only, whatever the steel method. ecp is passed
            // false, but the ecp2007 flag selects the generator.
            if (model.SteelCode == SteelDesignCode.Ecp205_2007)
                return Generate(model, cases, ecp: false, lrfd: true, asd: false,
                                omega1, ecp2007: true, windBothSigns: windBothSigns);
            if (model.SteelCode == SteelDesignCode.Ecp205_2001)
                return Generate2001(model, cases, omega1, keepLrfd || ForDesignHasLrfd(model), windBothSigns);
            // Other codes: strength lines when the method is not ASD, when keepLrfd is set, or
            // when the model needs them; allowable lines when the method is ASD.
            return Generate(model, cases, ecp: model.SteelCode == SteelDesignCode.Ecp205,
                            lrfd: !asd || keepLrfd || ForDesignHasLrfd(model), asd: asd,
                            omega1: omega1, windBothSigns: windBothSigns);
        }

        /// <summary>إشارتا الرياح ± افتراضياً إن وُجدت حالة رياح واحدة على الأكثر.</summary>
        public static bool WindBothSignsDefault(IReadOnlyList<LoadCase> cases)
        {
            int n = 0;
            foreach (var c in cases) if (c.Type == LoadCaseType.Wind) n++;
            // Zero or one wind case gets both signs; two or more get only the positive sign.
            return n <= 1;
        }

        /// <summary>
        /// These three crane types are left out of WithCranes' base run and rerun one type at a
        /// time.
        /// </summary>
        public static bool IsCrane(LoadCaseType t) => t == LoadCaseType.Crane1 || t == LoadCaseType.Crane2 || t == LoadCaseType.Crane3;

        /// <summary>يولّد التراكيب دون حالات الرافعة، ثم لكل نوع رافعة يعامل حالاته كحمل حي
        /// ويضيف التراكيب الجديدة الخالية من الرياح والزلازل، ثم يعيد الترقيم لكل نوع تركيب.</summary>
        internal static List<LoadCombination> WithCranes(IReadOnlyList<LoadCase> cases,
            Func<IReadOnlyList<LoadCase>, List<LoadCombination>> gen, LoadCaseType[] liveTypes)
        {
            var baseCases = new List<LoadCase>();
            // The base run excludes every crane case.
            foreach (var c in cases) if (!IsCrane(c.Type)) baseCases.Add(c);
            var liveIds = new HashSet<int>();
            // liveIds holds the base case Ids whose type is in liveTypes; these are the names
            // NameLive may put in place of L.
            foreach (var c in baseCases) if (Array.IndexOf(liveTypes, c.Type) >= 0) liveIds.Add(c.Id);
            var names = new Dictionary<int, string>();
            // Names are taken from all cases, cranes included, so crane names can appear in
            // labels. A repeated Id keeps the last name.
            foreach (var c in cases) names[c.Id] = c.Name;
            var lateral = new HashSet<int>();
            // Wind and seismic Ids mark the lines that crane reruns must not keep.
            foreach (var c in cases) if (c.Type == LoadCaseType.Wind || c.Type == LoadCaseType.Seismic) lateral.Add(c.Id);

            var all = new List<LoadCombination>();
            foreach (var comb in gen(baseCases))
            {
                // Base lines get their L text renamed and are all kept unfiltered.
                NameLive(comb, liveIds, names);
                all.Add(comb);
            }

            foreach (var craneType in new[] { LoadCaseType.Crane1, LoadCaseType.Crane2, LoadCaseType.Crane3 })
            {
                var withCrane = new List<LoadCase>(baseCases);
                var group = new HashSet<int>();
                var live = new HashSet<int>(liveIds);
                foreach (var c in cases)
                    if (c.Type == craneType)
                    {
                        // Each crane case is copied as a Live case with the same Id, so the
                        // generator factors it like live load while its terms still point to the
                        // crane case. The original case objects stay unchanged.
                        withCrane.Add(new LoadCase { Id = c.Id, Name = c.Name, Type = LoadCaseType.Live,
                            SelfWeight = c.SelfWeight, Spectrum = c.Spectrum, Description = c.Description });
                        group.Add(c.Id);
                        live.Add(c.Id);
                    }
                // Crane types without cases add nothing.
                if (group.Count == 0) continue;
                foreach (var comb in gen(withCrane))
                {
                    // A rerun line is kept only if it has a nonzero term for this crane type, no
                    // wind or seismic term, and no repeat of a same-type term set already kept.
                    // Example with D, L and C1 under Asce7Lrfd: 1.4D lacks C1 and is dropped; 1.2D
                    // + 1.6L now holds 1.6×C1 and becomes "1.2D + 1.6(L + C1)"; wind lines are
                    // dropped.
                    if (!comb.Terms.Exists(x => group.Contains(x.CaseId) && x.Factor != 0)) continue;
                    if (comb.Terms.Exists(x => lateral.Contains(x.CaseId) && x.Factor != 0)) continue;
                    if (all.Exists(o => o.Type == comb.Type && SameTerms(o, comb))) continue;
                    // NameLive uses the live set extended with this crane type's Ids.
                    NameLive(comb, live, names);
                    all.Add(comb);
                }
            }

            var types = new List<CombinationType>();
            // Types are listed in order of first appearance, and the result is grouped in that
            // order.
            foreach (var comb in all) if (!types.Contains(comb.Type)) types.Add(comb.Type);
            var result = new List<LoadCombination>();
            foreach (var type in types)
            {
                int n = 1;
                foreach (var comb in all)
                {
                    if (comb.Type != type) continue;
                    // The old "U3: " style head is stripped and the number restarts per type.
                    // Crane strength lines therefore follow the base strength lines and come
                    // before any service lines; for example, five base lines plus two crane lines
                    // become U1..U7.
                    int colon = comb.Name.IndexOf(": ", StringComparison.Ordinal);
                    string label = colon >= 0 ? comb.Name.Substring(colon + 2) : comb.Name;
                    string prefix = type switch
                    {
                        CombinationType.Strength => "U",
                        CombinationType.Allowable => "A",
                        _ => "S"
                    };
                    comb.Name = prefix + (n++).ToString() + ": " + label;
                    result.Add(comb);
                }
            }
            // Ids follow the regrouped order.
            for (int i = 0; i < result.Count; i++) result[i].Id = i + 1;
            return result;
        }

        /// <summary>يستبدل الرمز L في اسم التركيب بأسماء الحالات الحية الفعلية، أو يحذفه إن لم توجد.</summary>
        private static void NameLive(LoadCombination c, HashSet<int> live, Dictionary<int, string> names)
        {
            // Names of live cases with nonzero terms in this line are collected in term order,
            // once per name.
            var liveNames = new List<string>();
            foreach (var t in c.Terms)
                if (t.Factor != 0 && live.Contains(t.CaseId) && names.TryGetValue(t.CaseId, out var name) && !liveNames.Contains(name))
                    liveNames.Add(name);
            // The "U2: " head is split off so only the formula body is rewritten.
            int colon = c.Name.IndexOf(": ", StringComparison.Ordinal);
            string head = colon >= 0 ? c.Name.Substring(0, colon + 2) : "";
            string body = colon >= 0 ? c.Name.Substring(colon + 2) : c.Name;
            if (liveNames.Count == 0)
            {
                // With no live term, the L token is removed: first any " + 1.6L" piece, then a
                // leading "L + ". L must not be followed by a letter, digit or underscore, so
                // names such as Lr or L2 are left alone. For example, "1.2D + 1.6L + 0.5S" becomes
                // "1.2D + 0.5S".
                body = Regex.Replace(body, @"\s*[+]\s*(?<![A-Za-z_])((?:\d+(?:\.\d+)?)?)L(?![A-Za-z0-9_])", "");
                body = Regex.Replace(body, @"^(?<![A-Za-z_])((?:\d+(?:\.\d+)?)?)L(?![A-Za-z0-9_])\s*[+]\s*", "");
            }
            else
            {
                // A single name replaces L directly. Several names are put in parentheses so the
                // factor covers all of them, turning 1.6L into 1.6(L + C1). A factor written as
                // "1" is dropped, so "1L" becomes the bare name.
                string what = liveNames.Count == 1 ? liveNames[0] : "(" + string.Join(" + ", liveNames) + ")";
                body = Regex.Replace(body, @"(?<![A-Za-z_])((?:\d+(?:\.\d+)?)?)L(?![A-Za-z0-9_])",
                    m => (m.Groups[1].Value == "1" ? "" : m.Groups[1].Value) + what);
            }
            body = body.Trim();
            // A body that is only the parenthesised group, as in the service line L, loses its
            // parentheses and becomes L + C1.
            if (liveNames.Count > 1 && body == "(" + string.Join(" + ", liveNames) + ")")
                body = string.Join(" + ", liveNames);
            c.Name = head + body;
        }

        /// <summary>
        /// The sign only affects labels; negative factors already carry their own sign in the
        /// terms.
        /// </summary>
        private static string Sign(double s) => s < 0 ? "−" : "+";

        private static List<LoadCase> OfType(IReadOnlyList<LoadCase> cases, LoadCaseType t)
        {
            // A new list is returned each time, so callers may extend it with AddRange.
            var list = new List<LoadCase>();
            foreach (var c in cases) if (c.Type == t) list.Add(c);
            return list;
        }

        private static List<LoadCase> One(LoadCase c)
        {
            var list = new List<LoadCase>();
            // A null case gives an empty list, which is how the roof placeholder contributes no
            // terms.
            if (c != null) list.Add(c);
            return list;
        }

        /// <summary>
        /// The factor is formatted 0.##, so Plus(S, 0.5) gives " + 0.5S" and a null case gives "".
        /// </summary>
        private static string Plus(LoadCase c, double f) => c == null ? "" : $" + {f:0.##}{c.Name}";

        private static bool SameTerms(LoadCombination a, LoadCombination b)
        {
            // Compares the per-case maps that LoadSet.SumByCase builds: the same count, and every
            // key present in the other map with a value within 1e-12. Names and term order are
            // ignored.
            var sa = LoadSet.SumByCase(a);
            var sb = LoadSet.SumByCase(b);
            if (sa.Count != sb.Count) return false;
            foreach (var kv in sa)
                if (!sb.TryGetValue(kv.Key, out var v) || Math.Abs(v - kv.Value) >= 1e-12) return false;
            return true;
        }

        /// <summary>معامل زمن التأثير: القيمة المحددة في التركيب إن وُجدت، وإلا 1.0 مع الرياح أو الزلازل،
        /// و0.6 للحمل الميت وحده، و0.8 فيما عدا ذلك.</summary>
        public static double TimeEffectFactor(LoadCombination c, IReadOnlyList<LoadCase> cases)
        {
            // A positive stored value always wins.
            if (c.TimeEffect > 0) return c.TimeEffect;
            var types = new HashSet<LoadCaseType>();
            // Collects the types of nonzero terms; an Id not found among the cases counts as
            // Other.
            foreach (var t in c.Terms)
            {
                if (t.Factor == 0) continue;
                var type = LoadCaseType.Other;
                foreach (var lc in cases)
                    if (lc.Id == t.CaseId) { type = lc.Type; break; }
                types.Add(type);
            }
            // Wind or seismic gives 1.0. Otherwise any non-dead type, including Other and crane
            // types, gives 0.8, and only dead, or no nonzero term, gives 0.6. For example, 1.4D
            // gives 0.6, 1.2D + 1.6L gives 0.8, and 0.9D + W gives 1.0.
            if (types.Contains(LoadCaseType.Wind) || types.Contains(LoadCaseType.Seismic)) return 1.0;
            foreach (var type in types) if (type != LoadCaseType.Dead) return 0.8;
            return 0.6;
        }

        /// <summary>
        /// One factor shared by a list of cases; Add turns it into one CombinationTerm per case, so
        /// an empty list contributes nothing.
        /// </summary>
        private sealed class Term
        {
            public readonly List<LoadCase> Cases;
            public readonly double Factor;
            public Term(List<LoadCase> cases, double factor)
            {
                Cases = cases;
                Factor = factor;
            }
        }

        /// <summary>
        /// Number is the next label number. It is shared across types until a generator resets it
        /// to 1 before its service lines.
        /// </summary>
        private sealed class CombinationBuilder
        {
            public readonly List<LoadCombination> List = new List<LoadCombination>();
            public int Number = 1;

            /// <summary>
            /// Builds a combination from the terms, names it with the type prefix and the current
            /// number, and stores it unless it is empty or repeats an existing line.
            /// </summary>
            public void Add(string label, CombinationType type, params Term[] terms)
            {
                var comb = new LoadCombination { Type = type };
                // Terms with a zero factor are skipped.
                foreach (var t in terms)
                    foreach (var lc in t.Cases)
                        if (t.Factor != 0) comb.Terms.Add(new CombinationTerm(lc.Id, t.Factor));
                // A line with no terms is not stored and uses no number.
                if (comb.Terms.Count == 0) return;
                string prefix = type switch
                {
                    CombinationType.Strength => "U",
                    CombinationType.Allowable => "A",
                    _ => "S"
                };
                comb.Name = prefix + Number.ToString() + ": " + label;
                // A line whose term set matches a stored line of the same type is dropped before
                // Number advances, so the numbers stay without gaps.
                foreach (var existing in List)
                    if (existing.Type == comb.Type && SameTerms(existing, comb)) return;
                Number++;
                List.Add(comb);
            }
        }
    }
}
