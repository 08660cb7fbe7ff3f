/*
 * Builds one self-contained HTML page that reports a structural design from a DesignResults object
 * and its DrawingModel. Build writes every part into a single StringBuilder in page order. Each
 * optional part is gated by keys in ReportOptions, and a section number is consumed only when the
 * part is actually written. Pictures come from the caller's PictureMaker delegate and are embedded
 * as base64 PNG data URIs, so the page needs no other files. The private helpers append into the
 * same builder: grouped member articles, connection groups, area details and collapsible
 * calculation rows. Sorting helpers fix the order of members, groups and checks.
 */
using System.Text;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.IO;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>The design report (HTML): a summary of the structural design – every check of every
/// member with the governing load combination, the pictures of the model with the demand/capacity
/// colours, of every load case and of the key result diagrams of the governing combination – in a
/// single page. The pictures are produced by the application (the 3D viewport) through
/// <see cref="PictureMaker" />, so the page matches what is on screen; everything else is table and
/// text.</summary>
public static class DesignReport
{
    /// <summary>Renders the report pictures: one view, or – for a loads page – one load case, or one
    /// slab reinforcement component.</summary>
    public delegate Bitmap PictureMaker(ResultView view, AnalysisResult result, int? loadCaseId,
                                        SlabComponent slab = SlabComponent.Ratio);

    /// <summary>
    /// Invariant culture, so ratios, factors and the date always print with '.' as the decimal
    /// separator and English month names, whatever the machine's locale.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>The whole page as one HTML string. Pictures are rendered only when
    /// <paramref name="picture" /> is given.</summary>
    public static string Build(DrawingModel model, DesignResults d, string title, PictureMaker picture,
                               ReportOptions? opt = null, Action<string>? progress = null)
    {
        // Without options, the defaults of a new ReportOptions apply.
        opt ??= new ReportOptions();
        // Without a delegate, pictures are switched off on the options object itself, so the
        // caller's instance is changed, not a copy. Every picture below is requested only behind a
        // Pic(...) test, and the calls use picture! on the assumption that the delegate is set.
        if (picture is null) opt.Pictures = false;
        // On tests whether a report part or sub-option is enabled. Both local functions read opt,
        // so they see the Pictures change made just above.
        bool On(string key) => opt.Has(key);
        // Pic tests whether a given picture is wanted; every picture call below sits behind it.
        bool Pic(string key) => opt.Picture(key);
        // Incremented with ++section only when a section is really written, so the headings never
        // skip a number. If Summary and Model are both off, Loads becomes section 1.
        int section = 0; // the numbers are assigned in page order (only for the sections shown)
        var sb = new StringBuilder();
        // The charset declaration matters because the page holds non-ASCII text such as –, →, ², φ
        // and ×.
        sb.Append("<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\">" +
                  "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        // The title is HTML-encoded; the style sheet is inlined so the saved file renders on its
        // own.
        sb.Append("<title>Design report – " + H(title) + "</title><style>" + Css + "</style></head><body><main>");

        // ---- counts, the highest ratio and the design codes for the header
        int supported = 0, failing = 0, skipped = 0;
        // The highest ratio over members, areas and punching checks, for the summary card. If
        // nothing is designed it stays 0 and the card shows 0.00.
        double worst = 0;
        // any makes the first ratio seen replace the starting 0 unconditionally; after that only
        // larger ratios replace it.
        bool any = false;
        // Design code names in first-seen order, without duplicates; they are joined with " · " in
        // the header.
        var codes = new List<string>();
        // Members flagged IsGenerated are left out of every count, table and article. A design
        // whose Member is null is kept by this filter.
        var modelMembers = d.Members.FindAll(x => x.Member is null || !x.Member.IsGenerated);
        // One pass counts designed, failing and not-designed members and gathers their codes.
        foreach (var m in modelMembers)
        {
            // A member that was not designed counts only as skipped. It never affects the failure
            // count or the highest ratio.
            if (!m.Supported) { skipped++; continue; }
            supported++;
            if (!m.Passes) failing++;
            // Example: ratios 0.42, 1.07, 0.88 leave worst = 1.07.
            if (!any || m.MaxRatio > worst) worst = m.MaxRatio;
            any = true;
            // Each member contributes its code once; several members on the same code add it only
            // once.
            if (!codes.Contains(m.Code)) codes.Add(m.Code);
        }
        // the designed areas: concrete slabs/walls, composite panels and shear walls
        int padC = 0, padComp = 0, padU = 0, padF = 0;
        // Areas that were not designed are ignored here altogether: they are neither counted nor
        // reported as skipped.
        foreach (var ad in d.Areas)
        {
            if (!ad.Supported) continue;
            // Composite is tested first, then stud wall; everything else designed counts as a
            // concrete slab or wall.
            if (ad.IsComposite) padComp++;
            else if (ad.IsStudWall) padU++;
            else padC++;
            // padF collects failing areas, and below also failing punching checks. Together with
            // the failing members it feeds the failure card.
            if (!ad.Passes) padF++;
            if (!any || ad.MaxRatio > worst) worst = ad.MaxRatio;
            any = true;
        }
        // Punching checks have no pass flag here and are judged by their ratio alone. They also
        // take part in the highest ratio.
        foreach (var pd in d.Punching)
        {
            // A ratio above 1 by more than 1e-9 fails, so a value like 1.0000000001 from rounding
            // still passes.
            if (pd.Ratio > 1 + 1e-9) padF++;
            if (!any || pd.Ratio > worst) worst = pd.Ratio;
            any = true;
        }
        // the concrete slab/wall and punching checks cite ACI 318-25
        if ((padC > 0 || d.Punching.Count > 0) && !codes.Contains("ACI 318-25")) codes.Add("ACI 318-25");
        // The composite line names the criterion, the ASD/LRFD method and the factor set used for
        // the panels.
        if (padComp > 0)
        {
            // A model without its own composite factors reports the defaults of a new
            // CompositeDesignFactors.
            var cfCodes = model.CompositeFactors ?? new CompositeDesignFactors();
            // ASD or LRFD follows DesignEngine.SteelAsd(model), the same test used in the
            // composite headings and notes below.
            codes.Add($"Composite panels: {CompositeDesignFactors.CriterionName(cfCodes.Criterion)} ({(DesignEngine.SteelAsd(model) ? "ASD" : "LRFD")}), factor set \"{cfCodes.Name}\"");
        }
        // Shear walls always cite the same fixed code text, whatever the model holds.
        if (padU > 0) codes.Add("Shear walls: AWC SDPWS 2021 (LRFD), framing NDS 2024 (LRFD)");
        // A dash keeps the header line from being empty when nothing at all was designed.
        if (codes.Count == 0) codes.Add("–");

        // A copy, so sorting never reorders d.Members itself.
        var ordered = new List<MemberDesign>(modelMembers);
        // Sorted by member Id. The sort is stable, so designs with equal Ids keep their original
        // relative order.
        ListUtil.StableSort(ordered, CompareMemberId);

        // ---- header
        sb.Append("<header><h1>Structural design report");
        // A non-null Scope means the design covered only a selection; the title says so.
        sb.Append(d.Scope is null ? "" : " – selection");
        sb.Append("</h1>");
        // the project header block (when filled in)
        var who = new List<string>();
        // Values are trimmed and HTML-encoded before they are shown.
        if (!string.IsNullOrWhiteSpace(opt.Project)) who.Add("<b>Project:</b> " + H(opt.Project!.Trim()));
        if (!string.IsNullOrWhiteSpace(opt.Engineer)) who.Add("<b>Engineer:</b> " + H(opt.Engineer!.Trim()));
        if (!string.IsNullOrWhiteSpace(opt.Date)) who.Add("<b>Date:</b> " + H(opt.Date!.Trim()));
        // The line is written only when at least one of the three fields is filled; the parts are
        // joined with a middle dot.
        if (who.Count > 0) sb.Append("<p class=\"who\">" + string.Join(" &nbsp;·&nbsp; ", who) + "</p>");
        // Subtitle: the title, the design time in invariant culture (for example "March 5, …
        // 14:30" in the MMMM d, yyyy HH:mm pattern), the program name with AppInfo.Version, and a
        // fixed credit and contact line.
        sb.Append("<p class=\"sub\">" + H(title) + " · " + d.Time.ToString("MMMM d, yyyy HH:mm", Inv) +
                  " · " + "SOLLAVIK.Frame 3D" + " " + AppInfo.Version + "<br>" +
                  H("Developed by Dr. Jane Doe, Example University – freeware for teaching purposes") + " · " +
                  H("Contact: jane.doe@university.example") + "</p>");
        // For a selection, the note explains that the pictures show the whole model while the
        // tables and calculations cover only the selection.
        if (d.Scope is not null)
            sb.Append("<p class=\"codes\"><b>This report covers " + H(d.Scope) +
                      " only.</b> The pictures show the whole model; the summary, the governing combination" +
                      " and the calculations are those of the selection.</p>");
        // summary cards (optional)
        if (On("summary.cards"))
        {
            // Rechecked means the checks reused the forces of the last analysis. The wording
            // depends on whether some members now carry another section than the one analysed.
            if (d.Rechecked)
                sb.Append("<p class=\"codes\"><b>Checked with the last analysis (no new analysis):</b> the " +
                          "forces are those of the last design analysis" +
                          (d.SectionChanged.Count > 0
                              ? $"; {d.SectionChanged.Count} member{(d.SectionChanged.Count == 1 ? " has" : "s have")} another section than analysed (see the notes of their checks) – run the analysis (F5), then Design → Check (F6), to confirm."
                              : " (design parameters or material strengths changed since; the forces are exact for those).") +
                          "</p>");
            // The summary cards: pass/fail, highest ratio, number of combinations and display
            // units.
            sb.Append("<div class=\"cards\">");
            // The parts that were checked, joined with commas into the small text of the first
            // card.
            var partsSummary = new List<string>();
            // The member count is shown when members were designed, or when no areas were
            // designed, so an empty design still reads "0 members".
            if (supported > 0 || padC + padComp + padU == 0) partsSummary.Add($"{supported} member{(supported == 1 ? "" : "s")}");
            if (padC > 0) partsSummary.Add($"{padC} slab{(padC == 1 ? "" : "s")} / wall{(padC == 1 ? "" : "s")}");
            if (padComp > 0) partsSummary.Add($"{padComp} composite panel{(padComp == 1 ? "" : "s")}");
            if (padU > 0) partsSummary.Add($"{padU} shear wall{(padU == 1 ? "" : "s")}");
            // Example: 2 failing members plus 1 failing slab and 1 failing punching check give
            // failSum = 4.
            int failSum = failing + padF;
            // When areas were designed the text counts every failure ("4 fail"). Otherwise it
            // speaks of members only ("2 members fail", or "All members pass").
            string okText = padC + padComp + padU != 0
                ? (failSum != 0 ? $"{failSum} fail" : "All pass")
                : (failing != 0 ? $"{failing} member{(failing == 1 ? "" : "s")} fail" : "All members pass");
            // The card colour follows failSum, which also counts punching failures. The count of
            // members not designed is appended to the small text.
            Card(sb, okText, failSum == 0 ? "ok" : "bad",
                String.Join(", ", partsSummary) + " checked" + (skipped > 0 ? $", {skipped} not designed" : ""));
            // Shown to two decimals; a highest ratio of exactly 1.00 still counts as "ok".
            Card(sb, worst.ToString("0.00", Inv), worst <= 1 ? "ok" : "bad", "highest demand / capacity ratio");
            // The numbers of strength and service result sets, written as "a + b".
            Card(sb, $"{d.StrengthSets.Count} + {d.ServiceSets.Count}", "", "strength + service combinations");
            // DisplayUnits.Shown is printed as the unit system of the tables; the note records
            // that the analysis itself works in kN and m.
            Card(sb, DisplayUnits.Shown.ToString(), "", "units (analysis in kN, m)");
            sb.Append("</div>");
        }
        // design codes and the load combinations
        sb.Append("<p class=\"codes\"><b>Design codes:</b> " + H(string.Join(" · ", codes)) +
                  " · loads: ASCE 7-22 combinations as defined in the model</p>");
        // The header ends here, before the first numbered section.
        sb.Append("</header>");

        // ---- 1. Summary (members)
        if (On("summary") && (On("summary.table") || (On("summary.notdesigned") && skipped > 0)))
        {
            // Two spaces separate the section number from the heading text.
            sb.Append($"<section><h2>{++section}  Summary</h2>");
            if (On("summary.table"))
            {
                // Seven columns; the Ratio column carries a colour bar made by Bar.
                sb.Append("<table><thead><tr><th>Member</th><th>Material</th><th>Section</th>" +
                          "<th>Governing check</th><th>Combination</th><th class=\"r\">Ratio</th>" +
                          "<th>Status</th></tr></thead><tbody>");
                // Members in Id order from the sorted copy.
                foreach (var m in ordered)
                {
                    // Only designed members appear in the main table; those not designed go to the
                    // separate table below.
                    if (!m.Supported) continue;
                    // The governing check may be null; H prints null as empty text, so the row
                    // still renders.
                    var gt = m.Governing;
                    var badge = !m.Supported ? "<span class=\"tag na\">not designed</span>"
                        : m.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>";
                    // The Id becomes a link to the member's article #m{Id} only when the member
                    // checks section is on and this member is listed there. With failures only,
                    // passing members get plain text. In grouped output the span ids added by the
                    // article for covered members make these links reach the representative's
                    // article.
                    sb.Append($"<tr><td>{(On("members") && ShownInChecks(m, opt) ? $"<a href=\"#m{m.Member.Id}\">{m.Member.Id}</a>" : m.Member.Id.ToString())}</td>" +
                              $"<td>{H(MaterialName(m.Material))}</td><td>{H(SectionName(m.Section))}</td>");
                    if (m.Supported)
                    {
                        // Governing check name with its clause in muted text, then its combination
                        // and the member's highest ratio as a bar.
                        sb.Append($"<td>{H(gt?.Name)} <span class=\"muted\">{H(gt?.Clause)}</span></td>" +
                                  $"<td>{H(gt?.Combination)}</td><td class=\"r\">{Bar(m.MaxRatio)}</td>");
                    }
                    else
                    {
                        sb.Append($"<td colspan=\"3\" class=\"muted\">{H(m.NotSupportedReason)}</td>");
                    }
                    // The status badge closes the row.
                    sb.Append($"<td>{badge}</td></tr>");
                }
                sb.Append("</tbody></table>");
            }
            // Members not designed get their own table with the reason, in Id order.
            if (On("summary.notdesigned") && skipped > 0)
            {
                // The heading carries the count, for example "Not designed (3)".
                sb.Append($"<h3>Not designed ({skipped})</h3><table><thead><tr><th>Member</th><th>Material</th>" +
                          "<th>Section</th><th>Reason</th></tr></thead><tbody>");
                foreach (var m in ordered)
                    if (!m.Supported)
                        sb.Append($"<tr><td>{m.Member.Id}</td><td>{H(MaterialName(m.Material))}</td>" +
                                  $"<td>{H(SectionName(m.Section))}</td><td class=\"muted\">{H(m.NotSupportedReason)}</td></tr>");
                sb.Append("</tbody></table>");
            }
            // Closes the Summary section.
            sb.Append("</section>");
        }

        // ---- 2. Model and ratios
        if (On("model") && (Pic("model.ratios") || Pic("model.model")))
        {
            // Written when at least one of the two model pictures is wanted.
            sb.Append($"<section><h2>{++section}  Model and design ratios</h2>");
            if (Pic("model.ratios"))
                Figure(sb, picture!(ResultView.Design, null, null), "Members coloured by their governing design ratio (blue → green → yellow → red above 1.0).");
            if (Pic("model.model"))
                Figure(sb, picture!(ResultView.None, null, null), "Model: nodes, members, supports, grid lines and the loads of the active load case.");
            sb.Append("</section>");
        }

        // ---- 3. Loads
        if (On("loads") && ((On("loads.cases") || On("loads.combos")) || Pic("loads.pictures")))
        {
            // The Loads section appears when a table or the pictures are wanted.
            sb.Append($"<section><h2>{++section}  Loads</h2>");
            if (On("loads.cases"))
            {
                sb.Append("<h3>Load cases</h3><table><thead><tr><th>Name</th><th>Type</th>" +
                          "<th class=\"r\">Self-weight ×</th><th>Description</th></tr></thead><tbody>");
                // Every load case of the model is listed, used in a combination or not.
                foreach (var lc in model.LoadCases)
                    sb.Append($"<tr><td><b>{H(lc.Name)}</b></td><td>{H(lc.Type.ToString())}</td>" +
                              $"<td class=\"r\">{lc.SelfWeight.ToString("0.##", Inv)}</td><td>{H(lc.Description)}</td></tr>");
                sb.Append("</tbody></table>");
            }
            if (On("loads.combos"))
            {
                sb.Append("<h3>Load combinations</h3><table><thead><tr><th>Name</th><th>Type</th>" +
                          "<th>Combination</th></tr></thead><tbody>");
                // Every combination of the model is listed with a type label.
                foreach (var ld in model.Combinations)
                    sb.Append($"<tr><td>{H(ld.Name)}</td><td>{(ld.Type == CombinationType.Strength ? "Strength (LRFD)" : (ld.Type == CombinationType.Allowable ? "Allowable (ASD)" : "Service"))}</td>" +
                              $"<td class=\"mono\">{H(ld.Formula(model.LoadCases))}</td></tr>");
                sb.Append("</tbody></table>");
            }
            if (Pic("loads.pictures"))
            {
                // grid2 places the pictures in two columns; the CSS drops to one column below 800
                // px.
                sb.Append("<div class=\"grid2\">");
                foreach (var lc in model.LoadCases)
                    Figure(sb, picture!(ResultView.None, null, lc.Id),
                           $"Load case {lc.Name} ({lc.Type})" + (lc.SelfWeight != 0 ? " – self-weight added in the analysis, not drawn" : ""));
                sb.Append("</div>");
            }
            sb.Append("</section>");
        }

        // ---- 4. Governing combination pictures (forces and reactions of the governing combination)
        var gAssign = GoverningCombination(d);
        // the result of the governing combination (its ratio across the members is the highest)
        AnalysisResult? force = null;
        // StrengthNotes is paired with StrengthSets by index: the Key of entry i names the
        // combination of set i, and the loop stops at the shorter list.
        var strNotes = d.StrengthNotes();
        // The first strength set whose key equals the governing combination, or begins it as a
        // tapered member's station ("… @ 50% L") or a spectrum sign set ("… (N + E, M − E)") does,
        // supplies the force pictures.
        for (int i = 0; i < strNotes.Count && i < d.StrengthSets.Count; i++)
            if (strNotes[i].Key == gAssign || gAssign != null && (gAssign.StartsWith(strNotes[i].Key + " @ ") || gAssign.StartsWith(strNotes[i].Key + " (N ")))
            { force = d.StrengthSets[i]; break; }
        // With no match, for example when no member has a governing check and gAssign is null, the
        // first strength set is used instead.
        if (force is null && d.StrengthSets.Count > 0) force = d.StrengthSets[0];
        // The picture keys of this section. It is written only if at least one of them is enabled
        // and a strength result exists.
        string[] forceKeys = { "forces.mz", "forces.my", "forces.vy", "forces.n", "forces.t", "forces.reactions", "forces.deformed" };
        if (force is not null && On("forces") && Array.Exists(forceKeys, k => Pic(k)))
        {
            // The combination formula, or null when the result carries no combination; H then
            // prints it as empty.
            string? combo = force.Loads?.Combination is null ? null : force.Loads.Combination.Formula(model.LoadCases);
            sb.Append($"<section><h2>{++section}  Internal forces – {H(force.Title)}</h2>");
            // The section heading uses the title of the result; the paragraph states the sign
            // conventions the diagrams follow.
            sb.Append("<p>Combination with the highest design ratio: <span class=\"mono\">" + H(combo) +
                      "</span>. Sign conventions: N &gt; 0 tension; Mz &gt; 0 tension on the −y face (sagging for a beam with local y up); " +
                      "diagrams drawn on the tension side.</p><div class=\"grid2\">");
            // Each diagram is drawn from the same governing result, one picture per enabled key.
            if (Pic("forces.mz")) Figure(sb, picture!(ResultView.MomentZ, force, null), "Bending moment Mz (major axis)");
            if (Pic("forces.my")) Figure(sb, picture!(ResultView.MomentY, force, null), "Bending moment My (minor axis)");
            if (Pic("forces.vy")) Figure(sb, picture!(ResultView.ShearY, force, null), "Shear force Vy");
            if (Pic("forces.n")) Figure(sb, picture!(ResultView.Axial, force, null), "Axial force N");
            if (Pic("forces.t")) Figure(sb, picture!(ResultView.Torsion, force, null), "Torsion T");
            if (Pic("forces.reactions")) Figure(sb, picture!(ResultView.Reactions, force, null), "Support reactions");
            // The grid closes before the deformed shape, so that picture spans the full width.
            sb.Append("</div>");
            // The deformed shape always comes from the first service set, not from the governing
            // strength set; with no service sets it is left out.
            var svc = d.ServiceSets.Count > 0 ? d.ServiceSets[0] : null;
            if (svc is not null && Pic("forces.deformed"))
                Figure(sb, picture!(ResultView.Deformed, svc, null), "Deformed shape under the service combination " + svc.Title + " (exaggerated)");
            // Closes the internal forces section.
            sb.Append("</section>");
        }

        // ---- 5. Materials and sections (used by at least one member or area)
        var usedMat = new HashSet<int>();
        var usedSec = new HashSet<int>();
        // resolve the tapered sections before collecting the sections in use
        model.ResolveTapers();
        // Only sections that members point to by SectionId count. A member whose section is not in
        // the list is skipped.
        foreach (var mm in model.Members())
        {
            var ss = model.Sections.Find(x => x.Id == mm.SectionId);
            if (ss is null) continue;
            // Each used section also marks its own material as used.
            usedSec.Add(ss.Id); usedMat.Add(ss.MaterialId);
            // A tapered section also marks both end sections and their materials, so the ends get
            // rows in the section table even if no member uses them directly.
            if (ss.IsTapered)
                foreach (var end in new[] { TaperedSection.Of(ss).TaperStart, TaperedSection.Of(ss).TaperEnd })
                    if (end is not null) { usedSec.Add(end.Id); usedMat.Add(end.MaterialId); }
        }
        // Area materials count as used, as do the materials carried by member and area designs,
        // which may differ from the section material.
        foreach (var ar in model.Areas()) usedMat.Add(ar.MaterialId);
        foreach (var md in d.Members) if (md.Material is not null) usedMat.Add(md.Material.Id);
        foreach (var ad in d.Areas) if (ad.Material is not null) usedMat.Add(ad.Material.Id);
        // The section is written when either of its two tables is wanted.
        if (On("materials") && (On("materials.materials") || On("materials.sections")))
        {
        sb.Append($"<section><h2>{++section}  Materials and sections</h2>");
        if (On("materials.materials"))
        {
            sb.Append("<table><thead><tr><th>Material</th><th>Type</th><th>Grade</th><th>Design strengths</th>" +
                      "<th class=\"r\">E</th></tr></thead><tbody>");
            // Materials in model order, filtered to those in use.
            foreach (var mat in model.Materials)
            {
                if (!usedMat.Contains(mat.Id)) continue;
                // The strengths per material type are always printed in MPa with fixed formats;
                // only E, in the last column, goes through the display units. An unknown type
                // shows a dash.
                string props = mat switch
                {
                    SteelMaterial s => $"Fy = {s.Fy:0.#} MPa, Fu = {s.Fu:0.#} MPa",
                    AluminumMaterial a => $"Ftu = {a.Ftu:0.#}, Fty = {a.Fty:0.#}, Fcy = {a.Fcy:0.#}, Fsu = {a.Fsu:0.#} MPa" +
                                          (a.ArtificiallyAged ? ", artificially aged" : ""),
                    TimberMaterial t => $"Fb = {t.Fb:0.##}, Ft = {t.Ft:0.##}, Fv = {t.Fv:0.##}, Fc = {t.Fc:0.##}, Emin = {t.Emin:0} MPa" +
                                        (t.Glulam ? ", glulam" : ""),
                    ConcreteMaterial c => $"f'c = {c.Fc28:0.#} MPa, fy = {c.FyRebar:0} MPa, λ = {c.Lambda:0.##}",
                    _ => "–"
                };
                // E is converted to the display stress unit and its symbol is appended.
                sb.Append($"<tr><td>{H(mat.Name)}</td><td>{mat.Type}</td><td>{H(mat.Grade)}</td><td>{H(props)}</td>" +
                          $"<td class=\"r\">{DesignFormat.Num(DisplayUnits.Out(mat.E, UnitKind.Stress), 4)} {H(DisplayUnits.Sym(UnitKind.Stress))}</td></tr>");
            }
            sb.Append("</tbody></table>");
        }
        if (On("materials.sections"))
        {
            sb.Append("<table><thead><tr><th>Section</th><th>Material</th><th>Shape</th><th>Dimensions</th>" +
                      "<th class=\"r\">A</th><th class=\"r\">Ix / Iy</th></tr></thead><tbody>");
            // Sections in model order, filtered to those in use.
            foreach (var s in model.Sections)
            {
                if (!usedSec.Contains(s.Id)) continue;
                // A tapered section gets a row of its own that shows the two end sections and how
                // the properties vary between them.
                if (s.IsTapered)
                {
                    string symT = DisplayUnits.Sym(UnitKind.Length);
                    // When either end is missing, the dimensions read "(missing end section)".
                    string dimsT = (TaperedSection.Of(s).TaperStart is not null && TaperedSection.Of(s).TaperEnd is not null)
                        ? TaperedSection.Of(s).TaperStart!.Name + " → " + TaperedSection.Of(s).TaperEnd!.Name
                        : "(missing end section)";
                    string lawT = TaperedSection.Of(s).TaperByDimensions
                        ? "dimensions vary linearly"
                        : "A linear, I " + TaperedSection.Of(s).TaperLaw.ToString().ToLowerInvariant();
                    // the properties of the two ends; between the ends they vary along the length
                    var startSec = s.At(0.0);
                    // At takes a position along the length from 0 (start) to 1 (end); the A and
                    // Imajor columns show start → end.
                    var endSec = s.At(1.0);
                    sb.Append($"<tr><td>{H(s.Name)}</td><td>{H(MaterialName(model.GetMaterial(s.MaterialId)))}</td>" +
                              $"<td>Tapered</td><td>{H(dimsT)} ({H(lawT)})</td>" +
                              $"<td class=\"r\">{DesignFormat.Num(DisplayUnits.Out(startSec.A, UnitKind.Area), 4)} → " +
                              $"{DesignFormat.Num(DisplayUnits.Out(endSec.A, UnitKind.Area), 4)} {H(symT)}²</td>" +
                              $"<td class=\"r\">{DesignFormat.Num(DisplayUnits.Out(startSec.Imajor, UnitKind.Inertia), 4)} → " +
                              $"{DesignFormat.Num(DisplayUnits.Out(endSec.Imajor, UnitKind.Inertia), 4)} {H(symT)}⁴</td></tr>");
                    // The regular row below is skipped for tapered sections.
                    continue;
                }
                // dimensions + the built-up arrangement and the cover (concrete)
                var parts = new List<string>();
                // Every input field of the shape is listed as "symbol = value". Its power of
                // length picks the unit kind through KindOf (2 area, 4 inertia, otherwise length).
                // Only area and inertia values get their own unit symbol; the length unit is added
                // once at the end of the row. Example: "h = 300, b = 150, t = 8" followed by "
                // mm".
                foreach (var f in Section.Create(s.Shape).InputFields)
                    parts.Add(f.Symbol + " = " + DesignFormat.Num(DisplayUnits.Out(f.Get(s), KindOf(f.Power)), 4) +
                              (f.Power == 1 ? "" : " " + DisplayUnits.Sym(KindOf(f.Power))));
                string dims = string.Join(", ", parts);
                string sym = DisplayUnits.Sym(UnitKind.Length);
                string shapeName = Section.ShapeName(s.Shape);
                // A built-up section shows the dimensions of one piece, the gusset gap and the
                // arrangement in lower case.
                if (s.IsBuiltUp)
                {
                    // For cold-formed C pieces the field list is replaced by h, b and t taken
                    // through Section.HOf, BOf and TOf.
                    if (s.Shape == SectionShape.General)
                        dims = $"h = {DesignFormat.Num(DisplayUnits.Out(Section.HOf(s), UnitKind.Length), 4)}, " +
                               $"b = {DesignFormat.Num(DisplayUnits.Out(Section.BOf(s), UnitKind.Length), 4)}, " +
                               $"t = {DesignFormat.Num(DisplayUnits.Out(Section.TOf(s), UnitKind.Length), 4)}";
                    dims += " (each piece); gusset = " + DesignFormat.Num(DisplayUnits.Out(s.Gap, UnitKind.Length), 4);
                    shapeName = (s.Shape == SectionShape.General ? "Cold-formed C" : shapeName) +
                                " – " + Section.ArrangementText(s.Arrangement).ToLowerInvariant();
                }
                // The material is looked up again, to tell concrete sections apart.
                var sm = model.GetMaterial(s.MaterialId);
                // Concrete sections add the cover to the bar centre (mm) and ρg (%), both from the
                // section for that material.
                bool concrete = sm is not null && sm.Type == MaterialType.Concrete;
                // Because the cover follows, the length symbol is put right after the dimensions
                // here (except for cold-formed C shapes), and the trailing symbol below is
                // suppressed.
                if (concrete)
                    dims += (s.Shape == SectionShape.General ? "" : " " + sym) +
                            $"; cover to bar centre {s.CoverFor(sm):0.#} mm, ρg {s.RhoFor(sm):0.##} %";
                // The trailing length symbol is added only for non-concrete sections that are not
                // a plain, single cold-formed C. A and Ix / Iy are converted to the display units.
                sb.Append($"<tr><td>{H(s.Name)}</td><td>{H(MaterialName(model.GetMaterial(s.MaterialId)))}</td>" +
                          $"<td>{H(shapeName)}</td><td>{H(dims)}" +
                          ((s.Shape != SectionShape.General || s.IsBuiltUp) && !concrete ? " " + H(sym) : "") +
                          "</td>" +
                          $"<td class=\"r\">{DesignFormat.Num(DisplayUnits.Out(s.A, UnitKind.Area), 4)} {H(sym)}²</td>" +
                          $"<td class=\"r\">{DesignFormat.Num(DisplayUnits.Out(s.Imajor, UnitKind.Inertia), 4)} / " +
                          $"{DesignFormat.Num(DisplayUnits.Out(s.Iminor, UnitKind.Inertia), 4)} {H(sym)}⁴</td></tr>");
            }
            // Closes the sections table.
            sb.Append("</tbody></table>");
        }
        sb.Append("</section>");
        }

        // ---- 6. Member checks (detail)
        if (On("members") && ordered.Exists(m => ShownInChecks(m, opt)))
        {
            // Written only when at least one member passes the ShownInChecks filter.
            sb.Append($"<section><h2>{++section}  Member checks</h2>");
            // With failures only, the section says so at its top.
            if (On("members.failonly")) sb.Append("<p class=\"muted\">Only the members that fail are shown.</p>");
            // Writes one member's article into sb. groupText adds a note below the heading. cover
            // lists the members the article stands for: each of them gets an empty span with its
            // own anchor, so links to #m{Id} reach this article.
            Action<MemberDesign, string?, List<Member>?> article = (m, groupText, cover) =>
            {
                var mm = m.Member;
                sb.Append($"<article id=\"m{mm.Id}\">");
                if (cover is not null)
                    foreach (var other in cover)
                        if (!ReferenceEquals(other, mm)) sb.Append($"<span id=\"m{other.Id}\"></span>");
                // "Element" is removed from the type name, so a type "XElement" shows as "X". The
                // heading also shows the end nodes and the length in display units.
                sb.Append($"<h3>Member {mm.Id} <span class=\"muted\">– {H(mm.Type.Replace("Element", ""))}, " +
                          $"nodes {mm.N1.Id} → {mm.N2.Id}, L = {H(DisplayUnits.Text(mm.Length, UnitKind.Length, "0.###"))}</span> ");
                sb.Append(!m.Supported ? "<span class=\"tag na\">not designed</span>"
                    : m.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>");
                sb.Append("</h3>");
                if (groupText is not null) sb.Append($"<p class=\"group-note\">{groupText}</p>");
                sb.Append($"<p class=\"muted\">{H(MaterialName(m.Material))} · {H(SectionName(m.Section))} · {H(m.Code)}</p>");
                // A member not designed shows only its reason; the article is closed here and the
                // lambda returns.
                if (!m.Supported)
                {
                    sb.Append($"<p>{H(m.NotSupportedReason)}</p></article>");
                    return;
                }
                // Information lines are shown only with the members.info option; StepHtml.Plain
                // renders each line.
                if (m.Info.Count > 0 && On("members.info"))
                {
                    sb.Append("<ul class=\"info\">");
                    foreach (var st in m.Info) sb.Append("<li>" + StepHtml.Plain(st) + "</li>");
                    sb.Append("</ul>");
                }
                sb.Append("<table><thead><tr><th>Check</th><th>Reference</th><th>Combination</th>" +
                          "<th class=\"r\">Demand</th><th class=\"r\">Capacity</th><th class=\"r\">Ratio</th></tr></thead><tbody>");
                // the rows of the table: only the governing check, or all checks grouped
                var rows = On("members.governingonly")
                    ? new List<CheckRow> { new() { Check = m.Governing, Label = m.Governing?.Name ?? "" } }
                    : GroupChecks(m.Checks);
                foreach (var row in rows)
                {
                    var r = row.Check;
                    // Rows without a check are the header rows that GroupChecks adds; they can
                    // only occur in the grouped listing.
                    if (r is null)
                    {
                        // a grouping header without a check of its own
                        if (!On("members.governingonly"))
                            sb.Append($"<tr class=\"grp\"><td colspan=\"6\"><b>{H(row.Label)}</b></td></tr>");
                        continue;
                    }
                    // A calculation row follows only when steps are enabled and the check has any.
                    // The has-calc class removes the bottom border, so the two rows read as one.
                    bool hasCalc = On("members.steps") && r.Steps.Count > 0;
                    // governs is false, so no "governs" mark appears in this table.
                    sb.Append($"<tr{(hasCalc ? " class=\"has-calc\"" : "")}>" +
                              CheckLabelCell(row, false) +
                              $"<td class=\"muted\">{H(r.Clause)}</td><td>{H(r.Combination)}</td>" +
                              $"<td class=\"r\">{H(r.Demand)}</td><td class=\"r\">{H(r.Capacity)}</td>" +
                              $"<td class=\"r\">{(r.Informational ? "info" : Bar(r.Ratio))}</td></tr>");
                    // Six columns, to match the table's header.
                    if (hasCalc) sb.Append(CalcRow(r.Steps, 6));
                }
                sb.Append("</tbody></table>");
                // Notes only with the members.notes option; StepHtml.Plain renders each one.
                if (m.Notes.Count > 0 && On("members.notes"))
                {
                    sb.Append("<ul class=\"notes\">");
                    foreach (var nt in m.Notes) sb.Append("<li>" + StepHtml.Plain(nt) + "</li>");
                    sb.Append("</ul>");
                }
                sb.Append("</article>");
            };
            // the members of one group stay together: a table of the group’s members, then
            // the full calculation of the governing member (the highest ratio) of each section
            // and material in it – the other members of the group are within it.
            bool byGroup = On("members.groups");
            // The explanation appears only when some member actually has a group.
            if (byGroup && ordered.Exists(m => m.Member.Group.Length > 0))
                sb.Append("<p class=\"muted\">Members in a group: a table of every member of the group, and the full calculation of the governing member (highest ratio) of each section and material in it. Members without a group are shown one by one.</p>");

            // Group names compare ignoring case: "Beams" and "beams" form one group.
            var groupsDone = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Counts the members visited, for the progress text.
            int done = 0;
            foreach (var m in ordered)
            {
                done++;
                // Up to 500 members, every member is reported. Beyond that, only every tenth,
                // starting at the first (1, 11, 21 …).
                if (progress is not null && (ordered.Count <= 500 || done % 10 == 1))
                    {
                        progress($"Report: writing member {done} of {ordered.Count} …");
                    }
                // A null group counts as no group.
                var g = m.Member.Group ?? "";
                if (byGroup && g.Length > 0)
                {
                    // A group is written once, at its first member in Id order; later members of
                    // the same group skip here.
                    if (!groupsDone.Add(g)) continue; // the group is already written
                    // All members of the group, taken from the Id-sorted list; the group is
                    // written only if at least one of them is shown.
                    var members = ordered.FindAll(x => string.Equals(x.Member.Group, g, StringComparison.OrdinalIgnoreCase));
                    if (!members.Exists(ms => ShownInChecks(ms, opt))) continue;
                    GroupArticles(sb, model, g, members, opt, article);
                }
                else
                {
                    // Members outside groups, or all members when grouping is off, are written one
                    // by one.
                    if (!ShownInChecks(m, opt)) continue; // the passing members of a failures-only report
                    article(m, null, null);
                }
            }
            sb.Append("</section>");
        }

        // ---- 7. Slabs and walls (ACI 318-25) and punching shear
        bool anyConcrete = d.Areas.Exists(a => a.Supported && a.IsConcrete);
        bool anyComposite = d.Areas.Exists(a => a.Supported && a.IsComposite);
        bool anyStudWall = d.Areas.Exists(a => a.IsStudWall);
        // The slab section needs designed concrete and at least one of its parts enabled.
        bool showSlabs = anyConcrete && (Pic("slabs.picture") || On("slabs.table") || Pic("slabs.rebar") || On("slabs.details"));
        // Punching is shown whenever there are punching results and the option is on, even without
        // designed slabs.
        bool showPunching = d.Punching.Count > 0 && On("slabs.punching");
        if (On("slabs") && (showSlabs || showPunching))
        {
            // The heading is the same whether the section holds slabs, punching or both.
            sb.Append($"<section><h2>{++section}  Slabs and walls (ACI 318-25)</h2>");
            if (anyConcrete)
            {
                // The same Design view as the model picture. The caption mentions the dashed
                // punching perimeters only when punching results exist.
                if (Pic("slabs.picture"))
                    Figure(sb, picture!(ResultView.Design, null, null), "Slabs and walls coloured by the highest ratio of each element" +
                        (d.Punching.Count > 0 ? "; punching perimeters dashed around the columns." : "."));
                if (On("slabs.table"))
                {
                    sb.Append("<table><thead><tr><th>Area</th><th>Type</th><th>Shell section</th>" +
                              "<th class=\"r\">h / d</th><th class=\"r\">As +z, x</th><th class=\"r\">As +z, y</th>" +
                              "<th class=\"r\">As −z, x</th><th class=\"r\">As −z, y</th>" +
                              "<th class=\"r\">Ratio</th><th>Status</th></tr></thead><tbody>");
                    // Every concrete area is listed, including those not designed.
                    foreach (var a in d.Areas)
                    {
                        if (!a.IsConcrete) continue;
                        var badge = !a.Supported ? "<span class=\"tag na\">not designed</span>"
                            : a.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>";
                        // The Area Id links to its detail article #a{Id}. A section without bars
                        // is marked "(no bars)".
                        sb.Append($"<tr><td><a href=\"#a{a.Area.Id}\">{a.Area.Id}</a></td><td>{a.KindName}</td>" +
                                  $"<td>{H(a.Section is null ? "–" : a.Section.Name + (a.Section.Reinforced ? "" : " (no bars)"))}</td>");
                        if (!a.Supported)
                        {
                            // Six columns (h / d, the four As layers and the ratio) hold the
                            // reason; the badge fills the status column.
                            sb.Append($"<td colspan=\"6\" class=\"muted\">{H(a.NotSupportedReason)}</td><td>{badge}</td></tr>");
                            continue;
                        }
                        // the largest requirement of the cells per layer
                        var maxAs = new double[4]; // index 0..3 = the four reinforcement layers
                        // Each layer's maximum is taken on its own, so layers may come from
                        // different cells. Example: cells {200, 0, 150, 0} and {180, 90, 0, 0}
                        // give {200, 90, 150, 0} mm²/m. The start value 0 keeps negative values
                        // out.
                        foreach (var c in a.Cells)
                            for (int layer = 0; layer < 4; layer++)
                                maxAs[layer] = Math.Max(maxAs[layer], c.As[layer]);
                        // Thickness and effective depth in mm, rounded to whole numbers.
                        sb.Append($"<td class=\"r\">{a.H:0} / {a.D:0} mm</td>");
                        for (int layer = 0; layer < 4; layer++)
                            sb.Append($"<td class=\"r\">{maxAs[layer]:0} mm²/m</td>");
                        sb.Append($"<td class=\"r\">{Bar(a.MaxRatio)}</td><td>{badge}</td></tr>");
                    }
                    sb.Append("</tbody></table>");
                }
                if (Pic("slabs.rebar"))
                {
                    // one figure per reinforcement layer
                    foreach (var slabView in new[] { SlabComponent.AsTopX, SlabComponent.AsTopY, SlabComponent.AsBottomX, SlabComponent.AsBottomY })
                    {
                        // The delegate may return null for a component; that component then has no
                        // figure.
                        var img2 = picture!(ResultView.Design, null, null, slabView);
                        if (img2 is not null)
                            Figure(sb, img2, "Required reinforcement As, " + DesignRenderer.SlabName(slabView) + " (mm²/m, minimum included).");
                    }
                }
                // Details for every concrete area; AreaDetails itself writes nothing for areas not
                // designed.
                if (On("slabs.details"))
                    foreach (var a in d.Areas) if (a.IsConcrete) AreaDetails(sb, a);
            }
            if (showPunching)
            {
                sb.Append("<h3>Punching shear at columns (§22.6, §8.4.4.2)</h3><table><thead><tr><th>Node</th><th>Column</th>" +
                          "<th>Slab</th><th>Position</th><th class=\"r\">b0 / d</th><th>Combination</th>" +
                          "<th class=\"r\">vu</th><th class=\"r\">φvc</th><th class=\"r\">Ratio</th></tr></thead><tbody>");
                // One row per punching check, with b0 and d in mm and the stresses in MPa to three
                // decimals.
                foreach (var pp in d.Punching)
                {
                    // A calculation row follows when the check has steps.
                    bool hasCalcP = pp.Steps.Count > 0;
                    sb.Append($"<tr{(hasCalcP ? " class=\"has-calc\"" : "")}><td>{pp.Node.Id}</td><td>{pp.Column.Id}</td>" +
                              $"<td>{pp.Slab.Id}</td><td>{H(pp.Position)}</td><td class=\"r\">{pp.B0:0} / {pp.D:0} mm</td>" +
                              $"<td>{H(pp.Combination)}</td><td class=\"r\">{pp.StressU.ToString("0.###", Inv)} MPa</td>" +
                              $"<td class=\"r\">{pp.PhiVc.ToString("0.###", Inv)} MPa</td><td class=\"r\">{Bar(pp.Ratio)}</td></tr>");
                    // Nine columns, to match the punching table.
                    if (hasCalcP) sb.Append(CalcRow(pp.Steps, 9));
                }
                // A fixed note on how Vu and the unbalanced moments were taken and what is not
                // designed.
                sb.Append("</tbody></table><ul class=\"notes\">" +
                          "<li>Vu and the unbalanced moments are the forces the slab gives to the column(s) at the node " +
                          "(both directions added at the critical corner, conservative); the load inside the critical " +
                          "section is not deducted. No shear reinforcement (studs, stirrups) is designed; openings near " +
                          "the column are not taken into account.</li></ul>");
            }
            sb.Append("</section>");
        }
        // ---- 8. Composite panels
        if (On("slabs") && anyComposite && ((Pic("slabs.picture") || On("slabs.table")) || On("slabs.details")))
        {
            // The default factors are used when the model has none, as in the header.
            var cf = model.CompositeFactors ?? new CompositeDesignFactors();
            string cLabel = CompositeDesignFactors.CriterionName(cf.Criterion);
            sb.Append($"<section><h2>{++section}  Composite panels ({H(cLabel)}, {(DesignEngine.SteelAsd(model) ? "ASD" : "LRFD")})</h2>");
            // The picture is added here only when the slab section has not already shown the same
            // Design view.
            if (Pic("slabs.picture") && !showSlabs)
                Figure(sb, picture!(ResultView.Design, null, null),
                    "Composite panels coloured by the highest utilization of each element (ply failure or interlaminar shear).");
            if (On("slabs.table"))
            {
                sb.Append("<table><thead><tr><th>Area</th><th>Shell section</th><th class=\"r\">Plies</th>" +
                          "<th class=\"r\">t</th><th>Laminate</th><th>Governing check</th><th>Combination</th>" +
                          "<th class=\"r\">Ratio</th><th>Status</th></tr></thead><tbody>");
                foreach (var a in d.Areas)
                {
                    if (!a.IsComposite) continue;
                    var badge = !a.Supported ? "<span class=\"tag na\">not designed</span>"
                        : a.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>";
                    // A panel without a section has an empty ply list: 0 plies, 0 mm, and
                    // "symmetric", since an empty list passes SymmetricPlies.
                    var plies = a.Section?.Plies ?? new List<Ply>();
                    double total = 0;
                    // Negative thicknesses count as zero. The sum is in model length units and is
                    // turned into mm by LengthToMm. Example: 4 plies of 0.002 with LengthToMm =
                    // 1000 print "8 mm".
                    foreach (var p in plies) total += Math.Max(0.0, p.Thickness);
                    sb.Append($"<tr><td><a href=\"#a{a.Area.Id}\">{a.Area.Id}</a></td><td>{H(a.Section?.Name ?? "–")}</td>" +
                              $"<td class=\"r\">{plies.Count}</td><td class=\"r\">{(total * model.Units.LengthToMm).ToString("0.##", Inv)} mm</td>" +
                              $"<td>{(SymmetricPlies(plies) ? "symmetric" : "not symmetric")}</td>");
                    if (!a.Supported)
                    {
                        sb.Append($"<td colspan=\"3\" class=\"muted\">{H(a.NotSupportedReason)}</td><td>{badge}</td></tr>");
                        continue;
                    }
                    DesignCheck? gc = null;
                    // The governing check is the non-informational check with the highest ratio;
                    // on a tie the first one stays, and it is null if there is none.
                    foreach (var ck in a.Checks) if (!ck.Informational && (gc is null || ck.Ratio > gc.Ratio)) gc = ck;
                    // the governing failure criterion of an interaction check
                    string criterion = gc?.Capacity is not null && gc.Capacity.StartsWith("interaction", StringComparison.Ordinal)
                        ? gc.Capacity.Split(';')[0] : "";
                    // The ratio column shows the area's MaxRatio, not the ratio of the check
                    // picked above.
                    sb.Append($"<td>{H(gc?.Name ?? "")}{(criterion.Length > 0 ? " <span class=\"muted\">(" + H(criterion) + ")</span>" : "")}</td>" +
                              $"<td>{H(gc?.Combination ?? "")}</td><td class=\"r\">{Bar(a.MaxRatio)}</td><td>{badge}</td></tr>");
                }
                sb.Append("</tbody></table>");
            }
            if (On("slabs.details"))
                foreach (var a in d.Areas) if (a.IsComposite) AreaDetails(sb, a);
            sb.Append("</section>");
        }

        // ---- 9. Shear walls (AWC SDPWS 2021, LRFD)
        if (On("slabs") && anyStudWall && ((Pic("slabs.picture") || On("slabs.table")) || On("slabs.details")))
        {
            // The model units supply the name of the line-load unit used for the capacities.
            var shUnits = model.Units;
            sb.Append($"<section><h2>{++section}  Shear walls (AWC SDPWS 2021, LRFD)</h2>");
            // The picture is shown here only when neither the slab section nor the composite
            // section has shown it, and at least one stud wall was designed.
            if (Pic("slabs.picture") && !showSlabs && !anyComposite && d.Areas.Exists(x => x.Supported && x.IsStudWall))
                Figure(sb, picture!(ResultView.Design, null, null),
                    "Stud walls coloured by the in-plane shear ratio v / (φD·vs or φD·vw) at each height.");
            if (On("slabs.table"))
            {
                sb.Append("<table><thead><tr><th>Area</th><th>Shell section</th><th class=\"r\">Faces</th>" +
                          "<th class=\"r\">vs / vw per face</th><th>Governing check</th><th>Combination</th>" +
                          "<th class=\"r\">Ratio</th><th>Status</th></tr></thead><tbody>");
                foreach (var a in d.Areas)
                {
                    if (!a.IsStudWall) continue;
                    var badge = !a.Supported ? "<span class=\"tag na\">not designed</span>"
                        : a.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>";
                    var ss = a.Section;
                    // The unit text is encoded once and reused in the capacity cell.
                    string unit = H(shUnits.LineLoadName);
                    // The capacities are shown only when the section has both the seismic and the
                    // wind nominal shear above zero; otherwise a dash.
                    string caps = ss is null || ss.NominalShearSeismic <= 0 || ss.NominalShearWind <= 0
                        ? "–" : $"{ss.NominalShearSeismic.ToString("0.##", Inv)} / {ss.NominalShearWind.ToString("0.##", Inv)} {unit}";
                    sb.Append($"<tr><td><a href=\"#a{a.Area.Id}\">{a.Area.Id}</a></td><td>{H(ss?.Name ?? "–")}</td>" +
                              $"<td class=\"r\">{(ss is null ? 0 : Math.Max(1, ss.SheathedFaces))}</td>" +
                              $"<td class=\"r\">{caps}</td>");
                    if (!a.Supported)
                    {
                        sb.Append($"<td colspan=\"3\" class=\"muted\">{H(a.NotSupportedReason)}</td><td>{badge}</td></tr>");
                        continue;
                    }
                    DesignCheck? gc = null;
                    // The same governing choice as for composite panels: highest non-informational
                    // ratio, first on ties.
                    foreach (var ck in a.Checks) if (!ck.Informational && (gc is null || ck.Ratio > gc.Ratio)) gc = ck;
                    sb.Append($"<td>{H(gc?.Name ?? "")}</td><td>{H(gc?.Combination ?? "")}</td>" +
                              $"<td class=\"r\">{Bar(a.MaxRatio)}</td><td>{badge}</td></tr>");
                }
                sb.Append("</tbody></table>");
            }
            if (On("slabs.details"))
                foreach (var a in d.Areas) if (a.IsStudWall) AreaDetails(sb, a);
            sb.Append("</section>");
        }

        // ---- 10. Column base plates
        if (d.BasePlates.Count > 0 && On("members") && On("members.baseplates"))
        {
            // One progress message for the whole section.
            if (progress is not null) progress("Report: writing the base plates …");
            sb.Append($"<section><h2>{++section}  Column base plates</h2>");
            sb.Append("<table><thead><tr><th>Node</th><th>Column</th><th>Plate</th><th>Governing check</th>" +
                      "<th>Combination</th><th class=\"r\">Ratio</th><th>Status</th></tr></thead><tbody>");
            foreach (var bd in d.BasePlates)
            {
                var badge = !bd.Supported ? "<span class=\"tag na\">not designed</span>"
                    : bd.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>";
                // The node Id links to the plate's article #bp{Node.Id}.
                sb.Append($"<tr><td><a href=\"#bp{bd.Node.Id}\">{bd.Node.Id}</a></td>" +
                          $"<td>{(bd.Column is null ? "–" : bd.Column.Id + " " + H(bd.Section?.Name ?? ""))}</td>" +
                          $"<td>{H(bd.Plate is null ? "" : bd.Plate.ToString()!)}</td>");
                // A plate not designed shows its reason over three columns and moves on to the
                // next.
                if (!bd.Supported) { sb.Append($"<td colspan=\"3\" class=\"muted\">{H(bd.NotSupportedReason)}</td><td>{badge}</td></tr>"); continue; }
                sb.Append($"<td>{H(bd.Governing?.Name ?? "–")}</td><td>{H(bd.Governing?.Combination ?? "")}</td>" +
                          $"<td class=\"r\">{Bar(bd.MaxRatio)}</td><td>{badge}</td></tr>");
            }
            sb.Append("</tbody></table>");
            // Articles are written only for designed plates, so only those anchors exist.
            foreach (var bd in d.BasePlates)
            {
                if (!bd.Supported) continue;
                sb.Append($"<article id=\"bp{bd.Node.Id}\"><h3>Base plate, node {bd.Node.Id} – {H(bd.Code)} " +
                          $"{(bd.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>")}</h3>");
                // BasePlateSheet.Body writes the plate calculation into the same builder, using h4
                // headings under the article's h3.
                BasePlateSheet.Body(sb, model, bd, 1, "h4");
                sb.Append("</article>");
            }
            sb.Append("</section>");
        }

        // ---- 11. Connections
        if (d.Connections.Count > 0 && On("members") && On("members.connections"))
        {
            if (progress is not null) progress("Report: writing the connections …");
            sb.Append($"<section><h2>{++section}  Beam-to-column connections</h2>");
            // Beam connections are grouped by the group of their Connection. The lambdas give
            // ConnectionGroups the names, ratios, anchors and body for each connection.
            ConnectionGroups(sb, d.Connections, c => c.Connection?.Group, c => c.Supported, c => c.Passes, c => c.MaxRatio,
                             c => $"{c.Beam.Id} @ {c.Node.Id}", c => c.Connection?.ToString() ?? "",
                             c => $"beam {c.Beam.Id} {c.BeamSection?.Name} at node {c.Node.Id}, " +
                                  (c.Apex ? $"to beam {c.Partner!.Id} (apex / splice, end plates)"
                                          : "column " + (c.Column is null ? "–" : c.Column.Id + " " + c.ColumnSection?.Name + " (" + c.Face + ")")),
                             c => c.Governing, c => c.NotSupportedReason, c => $"cn{c.Beam.Id}_{c.Node.Id}", c => c.Code,
                             c => ConnectionSheet.Body(sb, model, c, 1, "h4"),
                             "beam @ node");
            sb.Append("</section>");
        }

        // ---- 12. Brace connections
        if (d.BraceConnections.Count > 0 && On("members") && On("members.connections"))
        {
            if (progress is not null) progress("Report: writing the brace connections …");
            sb.Append($"<section><h2>{++section}  Brace connections</h2>");
            // The same grouping for braces, with "br{brace}_{node}" anchors and the gusset's
            // support member in the long name.
            ConnectionGroups(sb, d.BraceConnections, c => c.Connection?.Group, c => c.Supported, c => c.Passes, c => c.MaxRatio,
                             c => $"{c.Brace.Id} @ {c.Node.Id}", c => c.Connection?.ToString() ?? "",
                             c => $"brace {c.Brace.Id} {c.BraceSection?.Name} at node {c.Node.Id}, " +
                                  $"gusset on {(c.Support is null ? "–" : c.Support.Id + " " + c.SupportSection?.Name)}",
                             c => c.Governing, c => c.NotSupportedReason, c => $"br{c.Brace.Id}_{c.Node.Id}", c => c.Code,
                             c => BraceSheet.Body(sb, model, c, 1, "h4"),
                             "brace @ node");
            sb.Append("</section>");
        }

        // Without the assumptions section the page gets only the disclaimer and is closed and
        // returned here.
        if (!On("assumptions"))
        {
            sb.Append("<p class=\"disclaimer\">This report is produced by software for checking and education. " +
                      "The results must be reviewed and verified by a qualified engineer before they are used for construction.</p>");
            sb.Append("</main></body></html>");
            return sb.ToString();
        }
        // ---- 13. Assumptions and limitations
        sb.Append($"<section><h2>{++section}  Assumptions and limitations</h2><ul class=\"notes\">");
        // the method the analysis used and its notes
        if (On("assumptions.method"))
        {
            // The method title comes from DesignEngine.MethodTitle for this model and d.Method.
            sb.Append("<li><b>Design analysis: " + H(DesignEngine.MethodTitle(model, d.Method)) + ".</b> 3D frame " +
                      "and shell analysis by the direct stiffness method; members with 6 degrees of freedom per node, " +
                      "biaxial bending and torsion. The design uses the analyses made with the analysis (F5): Check does not analyse again.</li>");
            // Empty method notes are skipped.
            foreach (var note in d.MethodNotes)
            {
                if (note.Length > 0) sb.Append("<li>" + H(note) + "</li>");
            }
        }
        // the notional-load notes of the strength analyses (indented lines), listed when some exist
        bool notional = false;
        // The strength notes are read again. A line that starts with two spaces marks a
        // notional-load note, and the group Key names its analysis. The scan comes first, so the
        // nested list is never written empty.
        var strGroups = d.StrengthNotes();
        foreach (var g in strGroups)
            foreach (var n in g.Value)
                if (n.StartsWith("  ", StringComparison.Ordinal)) notional = true;
        if (notional && On("assumptions.notional"))
        {
            // τb is mentioned only for the direct analysis method.
            sb.Append("<li>Per strength analysis (notional loads" + (d.Method == AnalysisMethod.DirectAnalysis ? ", τb" : "") + "):<ul>");
            foreach (var grp in strGroups)
                foreach (var n in grp.Value)
                    if (n.StartsWith("  ", StringComparison.Ordinal))
                        sb.Append($"<li>{H(grp.Key)}: {H(n.Trim())}</li>");
            sb.Append("</ul></li>");
        }
        if (On("assumptions.general"))
        {
            // The general assumptions describe how demands were combined.
            sb.Append("<li>Demands are the maximum values along each member over all strength analyses; the axial " +
                      "force and the moment maxima about both axes are combined (conservative), except the concrete " +
                      "P–M check which uses the forces at each point (biaxial load contour).</li>");
            // Only designed composite panels and stud walls add their paragraphs below.
            bool comp = d.Areas.Exists(a => a.Supported && a.IsComposite);
            bool studs = d.Areas.Exists(a => a.Supported && a.IsStudWall);
            // The sentence on shell areas is added only when the model has areas at all.
            sb.Append("<li>Connections, bearing, stability bracing, fire, fatigue and vibration are not checked" +
                      (model.Areas().Count > 0 ? "; shell areas are designed when they are reinforced concrete (ACI 318-25), " +
                       "laminated with composite plies that have their ply strengths, or stud walls with their " +
                       "nominal unit shear capacities (AWC SDPWS 2021); other shell areas are not designed" : "") +
                      ".</li>");
            if (comp)
            {
                // The same default factor set as elsewhere when the model has none.
                var cf2 = model.CompositeFactors ?? new CompositeDesignFactors();
                sb.Append("<li>Composite panels: first-ply failure by " + H(CompositeDesignFactors.CriterionName(cf2.Criterion)) +
                          " at the bottom and top of every ply, and interlaminar shear, " +
                          "with the design strengths " + (DesignEngine.SteelAsd(model) ? "Ra = λ·C·Rk/Ω" : "Rd = φ·λ·C·Rk") + " of the factor set \"" + H(cf2.Name) + "\"" +
                          (cf2.AllFactorsOne ? " (all factors 1.0: no safety margin)" : "") +
                          ". Deflections and creep, buckling, free edges, holes, connections and sandwich cores are not checked.</li>");
            }
            if (studs) sb.Append("<li>Shear walls (stud walls): the unit shear v = V / b at every height, " +
                      "from the in-plane shear of the sheathing in the analysis, against φD·vs (seismic and combinations " +
                      "without wind) or φD·vw (with wind), φD = 0.50 (AWC SDPWS 2021 §4.3.3, LRFD); the capacities of " +
                      "two faces add up. The studs, posts and plates are designed to NDS 2024 and listed under their " +
                      "wall, each check at its critical member. Aspect-ratio limits, perforated walls, hold-downs, " +
                      "deflection and nailing are not checked.</li>");
        }
        // Warnings from the design are listed last, styled by the warn class.
        if (On("assumptions.warnings"))
            foreach (var w in d.Warnings) sb.Append("<li class=\"warn\">" + H(w) + "</li>");
        // The list closes, then the disclaimer, inside the assumptions section.
        sb.Append("</ul><p class=\"disclaimer\">This report is produced by software for checking and education. " +
                  "The results must be reviewed and verified by a qualified engineer before they are used for construction.</p></section>");

        sb.Append("</main></body></html>");
        return sb.ToString();
    }

    /// <summary>Result cards.</summary>
    private static void Card(StringBuilder sb, string big, string cls, string small)
    {
        // Both texts are encoded. cls "ok" or "bad" colours the big value through the CSS; an
        // empty cls keeps the default colour.
        sb.Append($"<div class=\"card {cls}\"><div class=\"big\">{H(big)}</div><div>{H(small)}</div></div>");
    }

    /// <summary>The detailed checks of one designed area (slab/wall, composite panel or shear wall).</summary>
    private static void AreaDetails(StringBuilder sb, AreaDesign a)
    {
        // An area that was not designed produces nothing here.
        if (!a.Supported) return;
        // Composite panels and stud walls show their section name when they have one, other areas
        // their material. The number of elements is left out for stud walls.
        sb.Append($"<article id=\"a{a.Area.Id}\"><h3>{a.KindName} {a.Area.Id} <span class=\"muted\">– " +
                  $"{H((a.IsComposite || a.IsStudWall) && a.Section is not null ? a.Section.Name : MaterialName(a.Material))}" +
                  $"{(a.IsStudWall ? "" : $", {a.Cells.Count} elements")}</span> ");
        sb.Append(a.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>");
        sb.Append("</h3>");
        // Area information lines are encoded as plain text, unlike the member lines, which go
        // through StepHtml.Plain.
        if (a.Info.Count > 0)
        {
            sb.Append("<ul class=\"info\">");
            foreach (var info in a.Info) sb.Append($"<li>{H(info)}</li>");
            sb.Append("</ul>");
        }
        sb.Append("<table><thead><tr><th>Check</th><th>Reference</th><th>Combination</th>" +
                  "<th class=\"r\">Demand</th><th class=\"r\">Capacity</th><th class=\"r\">Ratio</th></tr></thead><tbody>");
        // a group header row whenever the group of the checks changes
        string? group = null;
        foreach (var c in a.Checks)
        {
            bool hasCalc = c.Steps.Count > 0;
            // A header row is written each time the group changes from the previous check. A group
            // that returns after another one gets a second header. A change to no group writes no
            // header, and those rows lose the ingrp indent.
            if (c.Group != group)
            {
                group = c.Group;
                if (group is not null) sb.Append($"<tr class=\"chkgrp\"><td colspan=\"6\">{H(group)}</td></tr>");
            }
            sb.Append($"<tr{(hasCalc ? " class=\"has-calc\"" : "")}><td{(c.Group is not null ? " class=\"ingrp\"" : "")}><b>{H(c.Name)}</b></td>" +
                      $"<td class=\"muted\">{H(c.Clause)}</td><td>{H(c.Combination)}</td>" +
                      $"<td class=\"r\">{H(c.Demand)}</td><td class=\"r\">{H(c.Capacity)}</td>" +
                      $"<td class=\"r\">{(c.Informational ? "info" : Bar(c.Ratio))}</td></tr>");
            // Six columns, as in the member tables.
            if (hasCalc) sb.Append(CalcRow(c.Steps, 6));
        }
        sb.Append("</tbody></table>");
        // Area notes are encoded plain text.
        if (a.Notes.Count > 0)
        {
            sb.Append("<ul class=\"notes\">");
            foreach (var note in a.Notes) sb.Append($"<li>{H(note)}</li>");
            sb.Append("</ul>");
        }
        sb.Append("</article>");
    }

    /// <summary>Whether the plies are symmetric about the mid-plane (material, thickness and angle).</summary>
    private static bool SymmetricPlies(List<Ply> plies)
    {
        // Compares plies from both ends toward the middle. With an odd count the middle ply is
        // never compared, and an empty or single-ply list is symmetric. Example: [A 0°, B 90°, A
        // 0°] passes. Angles are compared as they are, so +45° and −45° differ. Thickness is
        // allowed a 1e-12 difference, angle 1e-9.
        for (int i = 0, j = plies.Count - 1; i < j; i++, j--)
            if (plies[i].MaterialId != plies[j].MaterialId ||
                Math.Abs(plies[i].Thickness - plies[j].Thickness) > 1e-12 ||
                Math.Abs(plies[i].Angle - plies[j].Angle) > 1e-9)
                return false;
        return true;
    }

    /// <summary>A group of structural members by their Group name, table then
    /// one calculation per section/material (the governing member of each)</summary>
    private static void GroupArticles(StringBuilder sb, DrawingModel model, string grp,
        List<MemberDesign> all, ReportOptions opt,
        Action<MemberDesign, string?, List<Member>?> article)
    {
        // The wrapper id is g plus the encoded group name. The count includes every member of the
        // group, not only those shown.
        sb.Append($"<div class=\"group\" id=\"g{H(grp)}\"><h3>Group “{H(grp)}” <span class=\"muted\">– {all.Count} member(s)</span></h3>");
        // subgroups by same section and material, in the order of the listing
        var subs = new List<string>();
        var members = new Dictionary<string, List<MemberDesign>>();
        foreach (var m in all)
        {
            // Subgroup key: section Id | material Id, with "-" for a missing one. Example: "12|3".
            string k = (m.Section is null ? "-" : m.Section.Id.ToString()) + "|" + (m.Material is null ? "-" : m.Material.Id.ToString());
            // subs keeps the keys in the order they first appear, which follows the Id order of
            // the caller's list.
            if (!members.TryGetValue(k, out var list)) { list = new List<MemberDesign>(); members[k] = list; subs.Add(k); }
            list.Add(m);
        }
        // the governing member of every subgroup = the most loaded supported one
        var gov = new Dictionary<MemberDesign, MemberDesign>(); // member → the representative of its group
        foreach (var k in subs)
        {
            MemberDesign? best = null;
            // The first member starts as best. A designed member then replaces an undesigned best,
            // or a designed best with a lower ratio. Example: [not designed, 0.40, 0.90] gives the
            // 0.90 member. With no designed member the first one stays.
            foreach (var m in members[k]) if (best is null || (m.Supported && (!best.Supported || m.MaxRatio > best.MaxRatio))) best = m;
            // Every member of the subgroup maps to the same representative.
            foreach (var m in members[k]) gov[m] = best!;
        }
        sb.Append("<table><thead><tr><th>Member</th><th>Section</th><th>Material</th><th class=\"r\">L</th>" +
                  "<th>Governing check</th><th>Combination</th><th class=\"r\">Ratio</th><th>Status</th><th>Calculation</th></tr></thead><tbody>");
        foreach (var m in all)
        {
            // The table shows only the members that pass ShownInChecks.
            if (!ShownInChecks(m, opt)) continue;
            // The representative of this member's subgroup, used for the Calculation column.
            var g = gov[m];
            string status = !m.Supported ? "<span class=\"tag na\">not designed</span>"
                : m.Passes ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>";
            // Each row shows the member's own section, material, length and result, so differences
            // within a subgroup stay visible.
            sb.Append($"<tr><td>{m.Member.Id}</td><td>{H(SectionName(m.Section))}</td><td>{H(MaterialName(m.Material))}</td><td class=\"r\">{H(DisplayUnits.Text(m.Member.Length, UnitKind.Length, "0.###"))}</td>");
            if (!m.Supported) sb.Append($"<td colspan=\"3\" class=\"muted\">{H(m.NotSupportedReason)}</td>");
            else sb.Append($"<td>{H(m.Governing?.Name ?? "–")}</td><td>{H(m.Governing?.Combination ?? "")}</td><td class=\"r\">{Bar(m.MaxRatio)}</td>");
            // The representative reads "shown below"; the others link to its anchor #m{Id}.
            sb.Append($"<td>{status}</td><td>{(ReferenceEquals(g, m) ? "<b>shown below</b>" : $"as member <a href=\"#m{g.Member.Id}\">{g.Member.Id}</a>")}</td></tr>");
        }
        sb.Append("</tbody></table>");
        foreach (var k in subs)
        {
            var list = members[k];
            // Any member of the list gives the same representative; the first is used.
            var g = gov[list[0]];
            // The members passed as cover, so each member's anchor lands on this article.
            var ms = list.ConvertAll(x => x.Member);
            var ids = ms.ConvertAll(x => x.Id.ToString());
            // whether all members of the subgroup share the design parameters of the governing one
            string idCtx = System.Text.Json.JsonSerializer.Serialize(Model.MemberDesignDto.From(g.Member));
            bool same = list.TrueForAll(x => System.Text.Json.JsonSerializer.Serialize(Model.MemberDesignDto.From(x.Member)) == idCtx);
            // The note names the representative and its ratio (three decimals, designed only), the
            // members it stands for, and a warning when their parameters differ.
            string text = $"Group “{H(grp)}” – {H(SectionName(g.Section))}, {H(MaterialName(g.Material))}: governing member {g.Member.Id}" +
                (g.Supported ? " (ratio " + g.MaxRatio.ToString("0.000", Inv) + ")" : "") +
                (list.Count > 1 ? ", stands for members " + string.Join(", ", ids) : "") +
                (list.Count > 1 && !same ? ". Their design parameters (K, unbraced lengths, Lb, Cb …) differ: each member's ratio is in the table above." : ".");
            // One article per subgroup, for its representative.
            article(g, text, ms);
        }
        sb.Append("</div>");
    }

    /// <summary>Whether a member is listed in the member checks (a failures-only report shows the failing ones).</summary>
    private static bool ShownInChecks(MemberDesign m, ReportOptions opt)
    {
        // With failures only, a member is listed only when it was designed and fails; members not
        // designed are left out too.
        return !opt.Has("members.failonly") || (m.Supported && !m.Passes);
    }

    /// <summary>Connections by group: a table with every group and its critical connection (the highest
    /// ratio), then the full calculation of each critical connection.</summary>
    private static void ConnectionGroups<T>(StringBuilder sb, List<T> all,
        Func<T, string?> group, Func<T, bool> supported, Func<T, bool> passes, Func<T, double> ratio,
        Func<T, string> shortName, Func<T, string> type, Func<T, string> longName, Func<T, DesignCheck?> governing,
        Func<T, string> reason, Func<T, string> anchor, Func<T, string> code, Action<T> body, string what)
    {
        // groups in the order of the first occurrence (model order), ungrouped ones last alone
        var keys = new List<KeyValuePair<string, List<T>>>();
        // Group names are trimmed and compared ignoring case.
        var byName = new Dictionary<string, List<T>>(StringComparer.OrdinalIgnoreCase);
        // Connections without a group are kept apart and added after sorting.
        var loose = new List<T>();
        foreach (var c in all)
        {
            string? g = group(c);
            // A blank or whitespace group counts as no group.
            if (string.IsNullOrWhiteSpace(g)) { loose.Add(c); continue; }
            if (!byName.TryGetValue(g.Trim(), out var list))
            {
                list = new List<T>();
                byName[g.Trim()] = list;
                // keys holds each named group once, with the list that collects its connections.
                keys.Add(new(g.Trim(), list));
            }
            list.Add(c);
        }
        // the groups in natural order: "box 2" before "box 10".
        // A connection without a group forms its own group at the end of the list
        keys.Sort((a, b) => NaturalCompare(a.Key, b.Key));
        // After the natural sort, each ungrouped connection becomes a group of its own with a null
        // key, in input order, at the end.
        foreach (var c in loose) keys.Add(new((string?)null, new List<T> { c }));

        // The critical connection of a list: the designed one with the highest ratio, the earliest
        // on ties. If none was designed, the first one is returned.
        T Worst(List<T> list)
        {
            T best = list[0];
            bool any = false;
            foreach (var c in list)
                if (supported(c) && (!any || ratio(c) > ratio(best))) { best = c; any = true; }
            return best;
        }
        sb.Append($"<table><thead><tr><th>Group</th><th>Connections ({H(what)})</th><th>Connection</th>" +
                  "<th>Critical</th><th>Governing check</th><th>Combination</th><th class=\"r\">Ratio</th>" +
                  "<th>Status</th></tr></thead><tbody>");
        foreach (var kv in keys)
        {
            // Critical connection, failure count and count not designed, per group.
            var crit = Worst(kv.Value);
            int fails = kv.Value.FindAll(c => supported(c) && !passes(c)).Count;
            int skipped = kv.Value.FindAll(c => !supported(c)).Count;
            // Status: "not designed" when even the critical one was not designed; "N FAIL" in a
            // group of several with failures, "FAILS" for a single connection; otherwise OK.
            string status = !supported(crit) ? "<span class=\"tag na\">not designed</span>"
                : fails > 0 ? "<span class=\"tag bad\">" + (kv.Value.Count > 1 ? fails + " FAIL" : "FAILS") + "</span>"
                : "<span class=\"tag ok\">OK</span>";
            // The count not designed is added beside a designed critical status.
            if (skipped > 0 && supported(crit)) status += $" <span class=\"muted\">{skipped} not designed</span>";
            // The short names of every connection in the group.
            string members = string.Join(", ", kv.Value.ConvertAll(c => shortName(c)));
            // An ungrouped entry shows a dash as its group; a group of several shows its count
            // before the names.
            sb.Append($"<tr><td><b>{H(kv.Key ?? "–")}</b></td>" +
                      $"<td>{(kv.Value.Count > 1 ? $"{kv.Value.Count}: " : "")}{H(members)}</td>" +
                      $"<td>{H(type(crit))}</td>");
            // An undesigned critical connection gets no link, since no article is written for it.
            if (!supported(crit))
                sb.Append($"<td>{H(shortName(crit))}</td><td colspan=\"3\" class=\"muted\">{H(reason(crit))}</td><td>{status}</td></tr>");
            else
            {
                var gt = governing(crit);
                // The critical connection links to its article through the anchor function.
                sb.Append($"<td><a href=\"#{anchor(crit)}\">{H(shortName(crit))}</a></td><td>{H(gt?.Name ?? "–")}</td>" +
                          $"<td>{H(gt?.Combination ?? "")}</td><td class=\"r\">{Bar(ratio(crit))}</td><td>{status}</td></tr>");
            }
        }
        sb.Append("</tbody></table>");
        sb.Append("<p class=\"muted\">For each group the critical connection (the highest ratio) is designed below; the others of the group are within it.</p>");
        // One article per group, for its designed critical connection only.
        foreach (var kv in keys)
        {
            var c = Worst(kv.Value);
            if (!supported(c)) continue;
            string badge = passes(c) ? "<span class=\"tag ok\">OK</span>" : "<span class=\"tag bad\">FAILS</span>";
            // Grouped articles start with "Group X – critical:"; an ungrouped one shows only the
            // long name, code and badge.
            sb.Append($"<article id=\"{anchor(c)}\"><h3>{(kv.Key is null ? "" : "Group " + H(kv.Key) + " – critical: ")}{H(longName(c))} – {H(code(c))} {badge}</h3>");
            // The body delegate writes the full calculation into the same builder the caller
            // passed.
            body(c);
            sb.Append("</article>");
        }
    }

    /// <summary>A natural-order comparison: numbers compare by value (so “box2” comes
    /// before “box10”), letters ignore case, the rest compares by its code.</summary>
    private static int NaturalCompare(string a, string b)
    {
        // i and j advance separately, since digit runs of different lengths are consumed at once.
        int i = 0, j = 0;
        while (i < a.Length && j < b.Length)
        {
            // When both sides are at a digit, the whole digit runs are compared as numbers.
            if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
            {
                int ia = i, ib = j;
                while (i < a.Length && char.IsDigit(a[i])) i++;
                while (j < b.Length && char.IsDigit(b[j])) j++;
                // Leading zeros are dropped, so "07" and "7" compare equal and the comparison goes
                // on. Two runs of zeros both become empty and count as equal too.
                string na = a[ia..i].TrimStart('0'), nb = b[ib..j].TrimStart('0');
                // The longer number without leading zeros is larger. Example: "box2" vs "box10":
                // after "box", "2" (length 1) is below "10" (length 2).
                if (na.Length != nb.Length) return na.Length.CompareTo(nb.Length); // by value
                // For equal lengths, ordinal order of the digits equals numeric order.
                int c0 = string.CompareOrdinal(na, nb);
                if (c0 != 0) return c0;
                continue;
            }
            // Other characters compare after upper-casing, so "a" and "A" tie. A digit facing a
            // letter compares by its code, which puts digits first.
            int c = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
            if (c != 0) return c;
            i++; j++;
        }
        // When one name is a prefix of the other, the shorter sorts first: "box" before "box1".
        return (a.Length - i).CompareTo(b.Length - j);
    }

    /// <summary>The steps of a calculation as a collapsible table row spanning all columns</summary>
    internal static string CalcRow(IEnumerable<string> steps, int columns, bool open = false)
    {
        // The table row spans columns cells; the steps sit in a details element, open only when
        // open is set.
        var sb = new StringBuilder();
        sb.Append($"<tr class=\"calc\"><td colspan=\"{columns}\"><details{(open ? " open" : "")}>" +
                  "<summary>Calculation</summary><ul class=\"steps\">");
        // Consecutive steps starting with '|' are collected into one run and written as one table.
        var table = new List<string>();
        foreach (var st in steps)
        {
            if (st.StartsWith("|"))
            {
                table.Add(st);
                continue;
            }
            // A non-table line flushes any pending table first, so the order of the steps is kept.
            if (table.Count > 0)
            {
                sb.Append(StepTable(table));
                table.Clear();
            }
            // headings “# title”, indented sub-lines and plain lines
            sb.Append(StepItem(st));
        }
        // A table run at the very end is flushed here.
        if (table.Count > 0) sb.Append(StepTable(table));
        sb.Append("</ul></details></td></tr>");
        return sb.ToString();
    }

    /// <summary>
    /// One calculation step as a list item: "# " headings get a bold label, four-space lines a
    /// deeper indent, two-space lines one indent, and other lines are formatted as they are.
    /// </summary>
    private static string StepItem(string st)
    {
        if (st.StartsWith("# "))
        {
            // the heading label stands out, the rest of the line is formatted
            string title = st[2..];
            // The label ends at the first " (" or " = ", whichever comes first.
            int p = title.IndexOf(" (", StringComparison.Ordinal);
            int q = title.IndexOf(" = ", StringComparison.Ordinal);
            int colon = title.IndexOf(':');
            // cut is -1 when neither occurs.
            int cut = p < 0 ? q : (q < 0 ? p : Math.Min(p, q));
            // A colon before that cut, or a colon with no cut, sends the whole line through
            // StepHtml.Format with its heading flag. Example: "# Flexure: …".
            if (colon >= 0 && (cut < 0 || colon < cut))
                return $"<li class=\"hd\">{StepHtml.Format(title, true)}</li>";
            // Otherwise the label before the cut is encoded, and the rest from the cut onward,
            // less its leading space, is formatted. Example: "# Vn = 120 kN" gives label "Vn" and
            // rest "= 120 kN". With no cut, or a cut at 0, the whole title becomes the label.
            return cut > 0
                ? $"<li class=\"hd\"><span class=\"lbl\">{System.Net.WebUtility.HtmlEncode(title[..cut])}</span> {StepHtml.Format(title[(cut + 1)..], true)}</li>"
                : "<li class=\"hd\"><span class=\"lbl\">" + System.Net.WebUtility.HtmlEncode(title) + "</span></li>";
        }
        // Four spaces are tested before two, since a four-space line also starts with two.
        if (st.StartsWith("    ")) return "<li class=\"sub2\">" + StepHtml.Format(st.TrimStart()) + "</li>";
        if (st.StartsWith("  ")) return "<li class=\"sub\">" + StepHtml.Format(st.TrimStart()) + "</li>";
        return "<li>" + StepHtml.Format(st) + "</li>";
    }

    /// <summary>A table from a run of '|'-separated rows: the first row is the header row,
    /// the cells of the other rows are formatted step text</summary>
    private static string StepTable(List<string> rows)
    {
        // The list item holds a compact table classed steptbl.
        var sb = new StringBuilder("<li class=\"tbl\"><table class=\"steptbl\">");
        for (int i = 0; i < rows.Count; i++)
        {
            // Each row is trimmed and its outer '|' removed before splitting. Example: "| a | b |"
            // gives the cells "a" and "b" after each one is trimmed.
            var cells = rows[i].Trim().Trim('|').Split('|');
            sb.Append("<tr>");
            // The first row's cells are encoded plain header text; later cells go through
            // StepHtml.Format.
            foreach (var c in cells)
                sb.Append(i == 0
                    ? "<th>" + System.Net.WebUtility.HtmlEncode(c.Trim()) + "</th>"
                    : "<td>" + StepHtml.Format(c.Trim()) + "</td>");
            sb.Append("</tr>");
        }
        sb.Append("</table></li>");
        return sb.ToString();
    }

    /// <summary>
    /// Orders member designs by the Id of their member.
    /// </summary>
    private static int CompareMemberId(MemberDesign a, MemberDesign b) => a.Member.Id.CompareTo(b.Member.Id);
    /// <summary>
    /// Null materials give null, which H prints as empty.
    /// </summary>
    private static string? MaterialName(Material? m) => m?.Name;
    /// <summary>
    /// Null sections give null in the same way.
    /// </summary>
    private static string? SectionName(Section? s) => s?.Name;
    /// <summary>The unit kind of a section input field by its power of length</summary>
    private static UnitKind KindOf(int power) => power == 2 ? UnitKind.Area : power == 4 ? UnitKind.Inertia : UnitKind.Length;

    /// <summary>The combination with the highest governing ratio over the designed members</summary>
    private static string? GoverningCombination(DesignResults d)
    {
        // Combination names in the order first met, so on equal ratios the earlier one wins.
        var groups = new List<string>();
        var maxRatio = new Dictionary<string, double>();
        // All designed members with a governing check count here, including those flagged
        // IsGenerated that Build leaves out of its tables.
        foreach (var m in d.Members)
        {
            if (!m.Supported || m.Governing is null) continue;
            string k = m.Governing.Combination;
            double r = m.MaxRatio;
            // Each combination keeps the highest MaxRatio of the members it governs. Example: A
            // 0.8, B 0.95, A 1.1 gives A = 1.1 and B = 0.95, so A is returned.
            if (!maxRatio.ContainsKey(k)) { groups.Add(k); maxRatio[k] = r; }
            else if (r > maxRatio[k]) maxRatio[k] = r;
        }
        // null when no member qualifies; Build then falls back to the first strength set.
        string? best = null;
        foreach (var k in groups)
            if (best is null || maxRatio[k] > maxRatio[best]) best = k;
        return best;
    }

    /// <summary>One member's checks, reordered and grouped: Compression, Tension, Flexure,
    /// Axial + flexure, Shear, the other checks, then deflection and drift last; a grouping
    /// header sits above its sub-lines</summary>
    internal static List<CheckRow> GroupChecks(IList<DesignCheck> checks)
    {
        // rows is the result. used makes each check appear only once.
        var rows = new List<CheckRow>();
        var used = new HashSet<DesignCheck>();

        // Finds the first unused check with the given name, ignoring case.
        DesignCheck? Find(string name)
        {
            foreach (var c in checks)
                if (!used.Contains(c) && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }
        // a group: its own check (if present) then its sub-checks (if any)
        void Add(string title, string? main, string[][] subs)
        {
            // main null means the group has no check of its own, only a header.
            var m = main is null ? null : Find(main);
            var s = new List<CheckRow>();
            foreach (var sub in subs)
            {
                var c2 = Find(sub[0]);
                // Missing sub-checks are left out.
                if (c2 is null) continue;
                // Sub-checks are marked used as they are found, so later lookups skip them.
                used.Add(c2);
                s.Add(new CheckRow { Check = c2, Label = sub[1], Sub = true });
            }
            // A group with neither its own check nor any sub-check adds nothing.
            if (m is null && s.Count == 0) return;
            if (m is not null)
            {
                used.Add(m);
                // The group's own check carries the group title as its label.
                rows.Add(new CheckRow { Check = m, Label = title });
            }
            else rows.Add(new CheckRow { Label = title });
            // Sub-rows follow their group row and are indented through Sub.
            rows.AddRange(s);
        }

        // Fixed order: compression, tension, flexure, axial + flexure, shear. Each sub-check
        // carries a short label, for example "Slenderness".
        Add("Compression", "Compression", new[] { new[] { "Slenderness (compression)", "Slenderness" } });
        Add("Tension", "Tension", new[] { new[] { "Slenderness (tension)", "Slenderness" } });
        // Flexure and Shear have no check of their own; they appear as a header with the axis
        // checks beneath.
        Add("Flexure", null, new[] { new[] { "Flexure (major, Mz)", "Major, Mz" }, new[] { "Flexure (minor, My)", "Minor, My" } });
        Add("Axial + flexure", "Axial + flexure", Array.Empty<string[]>());
        Add("Shear", null, new[] { new[] { "Shear (Vy)", "Vy" }, new[] { "Shear (Vz)", "Vz" } });

        // the remaining checks in their order; deflection and drift last, the total deflection first among them
        var rest = new List<DesignCheck>();
        // All other checks keep their input order, except the deflection and drift checks, which
        // are held back to go last.
        foreach (var c in checks)
        {
            if (used.Contains(c)) continue;
            if (c.Name.StartsWith("Deflection", StringComparison.Ordinal) || c.Name.StartsWith("Drift", StringComparison.Ordinal)) rest.Add(c);
            else { used.Add(c); rows.Add(new CheckRow { Check = c, Label = c.Name }); }
        }
        // Ordinal sort by name, with any "Deflection (total)…" name replaced by "0", which sorts
        // before every letter. Example: "Drift", "Deflection (live)", "Deflection (total)" become
        // total, live, Drift, since "De" sorts before "Dr".
        rest.Sort((a, b) => string.CompareOrdinal(
            a.Name.StartsWith("Deflection (total)", StringComparison.Ordinal) ? "0" : a.Name,
            b.Name.StartsWith("Deflection (total)", StringComparison.Ordinal) ? "0" : b.Name));
        // The held-back checks are added at the end with their own names as labels.
        foreach (var c in rest) rows.Add(new CheckRow { Check = c, Label = c.Name });
        return rows;
    }

    /// <summary>A Name cell for a check or grouping header: bold, indented for a sub-line;
    /// a small ‘governs’ mark on the governing check</summary>
    internal static string CheckLabelCell(CheckRow r, bool governs)
    {
        // The governs mark is a grey tag, coloured by an inline style.
        string mark = governs
            ? " <span class=\"tag na\" style=\"background:#5b6b85\">governs</span>" : "";
        // Sub-rows use the subchk class, which the CSS indents; other rows show the label in bold.
        return r.Sub ? "<td class=\"subchk\">" + H(r.Label) + mark + "</td>"
                     : $"<td><b>{H(r.Label)}</b>{mark}</td>";
    }

    /// <summary>One row of a member check table: a check or a grouping header, and how its
    /// name cell is shown.</summary>
    internal sealed class CheckRow
    {
        /// <summary>The check of the row; null for a grouping header without a check</summary>
        public DesignCheck? Check;
        /// <summary>
        /// The text of the Name cell: the group title, a short sub-label such as "Major, Mz", or
        /// the check name.
        /// </summary>
        public string Label = "";
        public bool Sub;            // a sub-line of a group
    }

    /// <summary>
    /// Null prints as empty. HTML-special characters such as &lt;, &gt; and &amp; are encoded.
    /// </summary>
    private static string H(string? s) => System.Net.WebUtility.HtmlEncode(s ?? "");

    /// <summary>With demand/capacity ratio: a colour bar and the value (the ratio = demand ÷ capacity)</summary>
    internal static string Bar(double r)
    {
        // An infinite or undefined ratio prints as ∞ in the failing style, with no bar.
        if (double.IsInfinity(r) || double.IsNaN(r)) return "<span class=\"ratio bad\">∞</span>";
        // The bar uses the same ratio colours as the 3D design view.
        var c = DesignRenderer.RatioColor(r);
        // Hex colour from the RGB components, for example #1F8A4C.
        string col = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        // The bar width is capped at 100 %. Example: 0.634 gives a 63 % bar and the text "0.634";
        // 1.5 gives a full bar, and the value "1.500" is shown bold red.
        double w = Math.Min(100, r * 100);
        return $"<span class=\"ratio{(r > 1 ? " bad" : "")}\"><span class=\"barbg\">" +
               $"<span class=\"bar\" style=\"width:{w.ToString("0", Inv)}%;background:{col}\"></span></span>" +
               $"{r.ToString("0.000", Inv)}</span>";
    }

    private static void Figure(StringBuilder sb, Bitmap? bmp, string caption)
    {
        // A null picture adds nothing.
        if (bmp is null) return;
        // Figure disposes the bitmap once it is encoded, so the caller must not use it afterwards.
        using (bmp)
        using (var ms = new MemoryStream())
        {
            // Saved as PNG to memory, then embedded as a base64 data URI, so the page needs no
            // image files.
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // The caption is encoded and used both as alt text and as the figcaption.
            sb.Append($"<figure><img alt=\"{H(caption)}\" src=\"data:image/png;base64,{Convert.ToBase64String(ms.ToArray())}\">" +
                      $"<figcaption>{H(caption)}</figcaption></figure>");
        }
    }

    /// <summary>
    /// The style sheet of the page, embedded in the head by Build. A doubled quote inside this
    /// verbatim string stands for one quote character. It defines the classes the code writes: tag,
    /// ratio, barbg, has-calc, calc, grp, chkgrp, steps and the others. For print, every details
    /// element is expanded, so all calculations appear on paper. The grid2 layout falls back to one
    /// column on narrow screens.
    /// </summary>
    internal const string Css = @"
:root{--ink:#1d2433;--muted:#5d6779;--line:#dfe3ea;--ok:#1f8a4c;--bad:#c62828;--accent:#2457c5}
*{box-sizing:border-box}body{margin:0;background:#f4f6f9;color:var(--ink);font:15px/1.5 'Segoe UI',system-ui,-apple-system,sans-serif}
main{max-width:1180px;margin:0 auto;padding:32px 28px 60px;background:#fff;min-height:100vh}
h1{font-size:30px;margin:0 0 4px;letter-spacing:-.01em}.who{margin:2px 0 6px;font-size:16px}h2{font-size:21px;margin:42px 0 12px;padding-bottom:6px;border-bottom:2px solid var(--ink)}
h3{font-size:16px;margin:26px 0 6px}.sub,.muted{color:var(--muted)}.sub{margin:0 0 18px}
.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(190px,1fr));gap:12px;margin:12px 0}
.card{border:1px solid var(--line);border-radius:8px;padding:12px 14px;color:var(--muted);font-size:13px}.card .big{font-size:22px;font-weight:700;color:var(--ink)}
.card.ok .big{color:var(--ok)}.card.bad .big{color:var(--bad)}.codes{font-size:14px}
table{width:100%;border-collapse:collapse;margin:8px 0 14px;font-size:14px}th,td{padding:6px 8px;border-bottom:1px solid var(--line);text-align:left;vertical-align:top}
th{background:#f0f2f6;font-weight:600}.r{text-align:right;white-space:nowrap}.mono{font-family:Consolas,monospace}
.tag{display:inline-block;padding:1px 8px;border-radius:10px;font-size:12px;font-weight:700;color:#fff}.tag.ok{background:var(--ok)}.tag.bad{background:var(--bad)}.tag.na{background:#8a93a3}
.ratio{display:inline-flex;align-items:center;gap:8px;font-variant-numeric:tabular-nums}.ratio.bad{color:var(--bad);font-weight:700}
.barbg{display:inline-block;width:70px;height:8px;background:#e8ebf0;border-radius:4px;overflow:hidden}.bar{display:block;height:100%}
figure{margin:12px 0}figure img{width:100%;border-radius:6px;border:1px solid #c9ced8;display:block}figcaption{font-size:13px;color:var(--muted);margin-top:4px}
.grid2{display:grid;grid-template-columns:1fr 1fr;gap:14px}@media(max-width:800px){.grid2{grid-template-columns:1fr}}
article{border-top:1px solid var(--line);padding-top:4px}details summary{cursor:pointer;font-weight:600}
ul.steps{margin:6px 0 2px;padding-left:18px;font-size:14px;color:#333;line-height:1.95}ul.steps li{margin:1px 0}
.steps i{font-family:'Cambria Math',Cambria,'Times New Roman',serif;font-size:1.06em}.steps sub,.steps sup{font-size:.72em;line-height:0}
.steps .lbl{font-weight:600;color:var(--ink)}.steps .res{color:var(--ink)}.steps .ref{float:right;margin-left:1.5em;color:var(--muted);font-size:12.5px}
.frac{display:inline-flex;flex-direction:column;vertical-align:middle;text-align:center;font-size:.88em;line-height:1.2;margin:0 .12em}.frac>span{padding:0 .15em}.frac>span:first-child{border-bottom:1px solid currentColor}
.rad{display:inline-flex;align-items:stretch;vertical-align:middle;margin-left:.08em}.rad-sign{display:inline-block;width:.62em;min-height:1.1em;font-size:inherit;color:transparent;overflow:hidden;background:url(""data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 10 20' preserveAspectRatio='none'%3E%3Cpath d='M0.5 12.5 L2.5 11.3 L5 19.4 L9.6 0.5 L10 0.5' fill='none' stroke='%23333' stroke-width='1.1' vector-effect='non-scaling-stroke' stroke-linejoin='round'/%3E%3C/svg%3E"") no-repeat;background-size:100% 100%}.rad-in{display:inline-flex;align-items:center;border-top:1.1px solid #333;padding:.08em .12em 0 .1em}
td.subchk{padding-left:26px}tr.chkgrp td{background:#eef2f8;font-weight:700;padding-top:8px}td.ingrp{padding-left:22px}tr.grp td{border-bottom:0;padding-bottom:2px}tr.has-calc td{border-bottom:0;padding-bottom:2px}tr.calc td{padding:0 8px 8px 22px}tr.calc summary{font-size:12.5px;color:var(--muted);cursor:pointer;width:max-content}
tr.calc ul.steps{margin-top:2px}ul.info{font-size:14px;margin:6px 0}
ul.notes{font-size:13px;color:var(--muted)}div.group{border-left:3px solid #9fb3cf;padding-left:12px;margin:18px 0}p.group-note{margin:2px 0 4px;padding:6px 10px;background:#eef3fa;border-radius:4px;font-size:14px}li.warn{color:#a15c00}.disclaimer{margin-top:20px;padding:10px 14px;border-left:4px solid #e0a000;background:#fff8e6;font-size:13px}
a{color:var(--accent)}
@media print{body{background:#fff}main{padding:0}details{display:block}details>summary{list-style:none}details:not([open]) ul.steps{display:block}h2{break-after:avoid}figure,article{break-inside:avoid}}
ul.steps li.hd{list-style:none;margin-left:-18px;margin-top:6px}ul.steps li.hd .lbl{font-weight:700}
ul.steps li.sub{margin-left:18px;list-style:disc}ul.steps li.sub2{margin-left:42px;list-style:circle}
ul.steps li.tbl{list-style:none;margin-left:18px}table.steptbl{width:auto;border-collapse:collapse;margin:2px 0 4px}
table.steptbl th,table.steptbl td{padding:0 18px 0 0;border:none;text-align:left;font-size:14px;line-height:1.5}table.steptbl th{background:none;font-weight:700}
";
}
