/*
 * Renders one brace gusset-plate connection design as HTML: Build writes a complete standalone
 * page (head with the embedded stylesheet, a header with the status tag and summary cards, a
 * disclaimer) and calls Body for the content. Body can also be called on its own to append the two
 * numbered sections to a larger document, with the caller choosing the heading element and
 * starting number. Design text always goes through H for HTML encoding, and numbers go through F
 * or Inv, so the output does not depend on the user's locale. Ratio bars and the collapsible
 * worked-step rows come from DesignReport.
 */
using System;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.IO;

/// <summary>
/// The HTML design sheet of a brace connection (a gusset plate).
/// </summary>
public static class BraceSheet
{
    /// <summary>
    /// Product name shown in the page subtitle and in the closing disclaimer.
    /// </summary>
    private const string Product = "SOLLAVIK.Frame 3D";

    /// <summary>
    /// Stylesheet embedded in every page, so the sheet renders without external files; its print
    /// rules show the step lists even when their details element is collapsed, so a printed sheet
    /// includes the worked steps.
    /// </summary>
    private const string Css = "\n:root{--ink:#1d2433;--muted:#5d6779;--line:#dfe3ea;--ok:#1f8a4c;--bad:#c62828;--accent:#2457c5}\n*{box-sizing:border-box}body{margin:0;background:#f4f6f9;color:var(--ink);font:15px/1.5 'Segoe UI',system-ui,-apple-system,sans-serif}\nmain{max-width:1180px;margin:0 auto;padding:32px 28px 60px;background:#fff;min-height:100vh}\nh1{font-size:30px;margin:0 0 4px;letter-spacing:-.01em}.who{margin:2px 0 6px;font-size:16px}h2{font-size:21px;margin:42px 0 12px;padding-bottom:6px;border-bottom:2px solid var(--ink)}\nh3{font-size:16px;margin:26px 0 6px}.sub,.muted{color:var(--muted)}.sub{margin:0 0 18px}\n.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(190px,1fr));gap:12px;margin:12px 0}\n.card{border:1px solid var(--line);border-radius:8px;padding:12px 14px;color:var(--muted);font-size:13px}.card .big{font-size:22px;font-weight:700;color:var(--ink)}\n.card.ok .big{color:var(--ok)}.card.bad .big{color:var(--bad)}.codes{font-size:14px}\ntable{width:100%;border-collapse:collapse;margin:8px 0 14px;font-size:14px}th,td{padding:6px 8px;border-bottom:1px solid var(--line);text-align:left;vertical-align:top}\nth{background:#f0f2f6;font-weight:600}.r{text-align:right;white-space:nowrap}.mono{font-family:Consolas,monospace}\n.tag{display:inline-block;padding:1px 8px;border-radius:10px;font-size:12px;font-weight:700;color:#fff}.tag.ok{background:var(--ok)}.tag.bad{background:var(--bad)}.tag.na{background:#8a93a3}\n.ratio{display:inline-flex;align-items:center;gap:8px;font-variant-numeric:tabular-nums}.ratio.bad{color:var(--bad);font-weight:700}\n.barbg{display:inline-block;width:70px;height:8px;background:#e8ebf0;border-radius:4px;overflow:hidden}.bar{display:block;height:100%}\nfigure{margin:12px 0}figure img{width:100%;border-radius:6px;border:1px solid #c9ced8;display:block}figcaption{font-size:13px;color:var(--muted);margin-top:4px}\n.grid2{display:grid;grid-template-columns:1fr 1fr;gap:14px}@media(max-width:800px){.grid2{grid-template-columns:1fr}}\narticle{border-top:1px solid var(--line);padding-top:4px}details summary{cursor:pointer;font-weight:600}\nul.steps{margin:6px 0 2px;padding-left:18px;font-size:14px;color:#333;line-height:1.95}ul.steps li{margin:1px 0}\n.steps i{font-family:'Cambria Math',Cambria,'Times New Roman',serif;font-size:1.06em}.steps sub,.steps sup{font-size:.72em;line-height:0}\n.steps .lbl{font-weight:600;color:var(--ink)}.steps .res{color:var(--ink)}.steps .ref{float:right;margin-left:1.5em;color:var(--muted);font-size:12.5px}\n.frac{display:inline-flex;flex-direction:column;vertical-align:middle;text-align:center;font-size:.88em;line-height:1.2;margin:0 .12em}.frac>span{padding:0 .15em}.frac>span:first-child{border-bottom:1px solid currentColor}\n.rad{display:inline-flex;align-items:stretch;vertical-align:middle;margin-left:.08em}.rad-sign{display:inline-block;width:.62em;min-height:1.1em;font-size:inherit;color:transparent;overflow:hidden;background:url(\"data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 10 20' preserveAspectRatio='none'%3E%3Cpath d='M0.5 12.5 L2.5 11.3 L5 19.4 L9.6 0.5 L10 0.5' fill='none' stroke='%23333' stroke-width='1.1' vector-effect='non-scaling-stroke' stroke-linejoin='round'/%3E%3C/svg%3E\") no-repeat;background-size:100% 100%}.rad-in{display:inline-flex;align-items:center;border-top:1.1px solid #333;padding:.08em .12em 0 .1em}\ntd.subchk{padding-left:26px}tr.chkgrp td{background:#eef2f8;font-weight:700;padding-top:8px}td.ingrp{padding-left:22px}tr.grp td{border-bottom:0;padding-bottom:2px}tr.has-calc td{border-bottom:0;padding-bottom:2px}tr.calc td{padding:0 8px 8px 22px}tr.calc summary{font-size:12.5px;color:var(--muted);cursor:pointer;width:max-content}\ntr.calc ul.steps{margin-top:2px}ul.info{font-size:14px;margin:6px 0}\nul.notes{font-size:13px;color:var(--muted)}div.group{border-left:3px solid #9fb3cf;padding-left:12px;margin:18px 0}p.group-note{margin:2px 0 4px;padding:6px 10px;background:#eef3fa;border-radius:4px;font-size:14px}li.warn{color:#a15c00}.disclaimer{margin-top:20px;padding:10px 14px;border-left:4px solid #e0a000;background:#fff8e6;font-size:13px}\na{color:var(--accent)}\n@media print{body{background:#fff}main{padding:0}details{display:block}details>summary{list-style:none}details:not([open]) ul.steps{display:block}h2{break-after:avoid}figure,article{break-inside:avoid}}\nul.steps li.hd{list-style:none;margin-left:-18px;margin-top:6px}ul.steps li.hd .lbl{font-weight:700}\nul.steps li.sub{margin-left:18px;list-style:disc}ul.steps li.sub2{margin-left:42px;list-style:circle}\nul.steps li.tbl{list-style:none;margin-left:18px}table.steptbl{width:auto;border-collapse:collapse;margin:2px 0 4px}\ntable.steptbl th,table.steptbl td{padding:0 18px 0 0;border:none;text-align:left;font-size:14px;line-height:1.5}table.steptbl th{background:none;font-weight:700}\n";

    /// <summary>The standalone HTML sheet for the brace connection design <paramref name="c"/>: the header with
    /// the summary cards, followed by the input table and the detailed design.</summary>
    public static string Build(DrawingModel model, DesignResults d, BraceConnectionDesign c, string title)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        // The doubled braces in the extra style rule are literal CSS braces inside the
        // interpolated string.
        sb.Append($"<title>Brace connection, {H(c.Name)} – {H(title)}</title><style>{Css}th sub,td sub{{font-size:.75em}}</style></head><body><main>");

        // Supported is tested first, so an undesigned connection is tagged "not designed" whatever
        // Passes holds; otherwise Passes picks OK or FAILS.
        var tag = !c.Supported ? " <span class=\"tag na\">not designed</span>" : c.Passes ? " <span class=\"tag ok\">OK</span>" : " <span class=\"tag bad\">FAILS</span>";
        sb.Append($"<header><h1>Brace connection – {H(c.Name)}{tag}</h1>");
        // When no results object is given, the current time is printed; the invariant culture
        // keeps the month name and format the same on every machine.
        sb.Append($"<p class=\"sub\">{H(title)} · {(d?.Time ?? DateTime.Now).ToString("MMMM d, yyyy HH:mm", Inv)} · {Product} {AppInfo.Version}</p>");
        // Summary cards appear only for designed connections.
        if (c.Supported)
        {
            // The highest ratio is shown to three decimals (0.8734 gives "0.873"), green or red
            // through the ok/bad card class, followed by the governing check's name when one
            // exists.
            sb.Append($"<div class=\"cards\"><div class=\"card {(c.Passes ? "ok" : "bad")}\"><div class=\"big\">{c.MaxRatio.ToString("0.000", Inv)}</div><div>highest ratio{(c.Governing != null ? " – " + H(c.Governing.Name) : "")}</div></div>");
            // When no check governs, a dash stands in the combination card.
            sb.Append($"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(c.Governing != null ? c.Governing.Combination : "–")}</div><div>governing combination</div></div>");
            sb.Append($"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(c.Code)}</div><div>design code</div></div></div>");
        }
        sb.Append("</header>");

        Body(sb, model, c, 1);
        sb.Append($"<p class=\"disclaimer\">{H(Product)} – the sheet shows the results of the last design; check the input and the results before using them.</p>");
        sb.Append("</main></body></html>");
        return sb.ToString();
    }

    /// <summary>The input table and the detailed design of <paramref name="c"/>, each a <c>section</c> under a
    /// <paramref name="heading"/> element, numbered from <paramref name="first"/>.</summary>
    public static void Body(System.Text.StringBuilder sb, DrawingModel model, BraceConnectionDesign c, int first, string heading = "h2")
    {
        var conn = c.Connection;
        // Sections are numbered first and first + 1, so first = 1 gives "1 Connection" and "2
        // Detailed design".
        sb.Append($"<section><{heading}>{first}  Connection</{heading}><table><tbody>");
        // The support is called a column or a beam according to DesignEngine.IsColumn, and shown
        // as a dash when the connection has no support.
        Row(sb, "Brace / support", $"brace {c.Brace.Id} {H(c.BraceSection?.Name ?? "")}, gusset welded to {(c.Support != null ? (DesignEngine.IsColumn(c.Support) ? "column " : "beam ") + c.Support.Id + " " + H(c.SupportSection?.Name ?? "") : "–")}, node {c.Node.Id}");
        Row(sb, "Type", H(SOLLAVIK.Frame3D.Model.DescribedEnumConverter.Text(conn.Kind)));
        // A gusset width of zero or less is described as the Whitmore width instead of a number.
        Row(sb, "Gusset", $"t<sub>g</sub> = {F(conn.Thickness)} mm, width at the brace b<sub>g</sub> = {(conn.Width > 0 ? F(conn.Width) + " mm" : "the Whitmore width")}, free length L<sub>1</sub> = {F(conn.FreeLength)} mm, K = {F(conn.K)}; F<sub>y</sub> = {F(conn.Fy)}, F<sub>u</sub> = {F(conn.Fu)} MPa");
        if (conn.HasBolts())
        {
            // Counts below 1 are printed as 1, so Lines = 2 and BoltsPerLine = 3 give "6 × M…",
            // and Lines = 0 with BoltsPerLine = 4 gives 4; the gage appears only with more than
            // one line. When bolts exist but the kind is not bolted, the row label says they join
            // the knife plate to the gusset.
            Row(sb, conn.IsBolted() ? "Bolts" : "Bolts, knife plate to gusset", $"{Math.Max(1, conn.Lines) * Math.Max(1, conn.BoltsPerLine)} × M{F(conn.BoltDiameter)} (d<sub>b</sub> = {F(conn.BoltDiameter)} mm), {H(SOLLAVIK.Frame3D.Model.DescribedEnumConverter.Text(conn.Grade))}, threads {(conn.ThreadsExcluded ? "excluded (X)" : "included (N)")}; {Math.Max(1, conn.Lines)} line(s) of n = {Math.Max(1, conn.BoltsPerLine)}, s = {F(conn.Pitch)}{(conn.Lines > 1 ? ", g = " + F(conn.Gage) : "")}, L<sub>e</sub> = {F(conn.EndDistance)}, e<sub>2</sub> = {F(conn.EdgeDistance)} mm");
        }
        // Knife-plate rows are written only for kinds that are not bolted.
        if (!conn.IsBolted())
        {
            // A knife width of zero or less is described as the HSS depth plus 50 mm.
            Row(sb, "Knife plate", $"t<sub>k</sub> = {F(conn.KnifeThickness)} mm, b<sub>k</sub> = {(conn.KnifeWidth > 0 ? F(conn.KnifeWidth) + " mm" : "the HSS depth + 50 mm")}; four fillets to the HSS w = {F(conn.SlotWeld)} mm, l = {F(conn.SlotWeldLength)} mm each");
            // Any joint other than Bolted is described as lapped and welded with the lap-weld
            // sizes.
            Row(sb, "Knife plate to gusset", conn.Joint != KnifeJoint.Bolted ? $"lapped and welded, two fillets w = {F(conn.LapWeld)} mm, {F(conn.LapWeldLength)} mm each" : "lapped and bolted (the bolts above)");
        }
        Row(sb, "Gusset to support", $"two fillets w = {F(conn.SupportWeld)} mm, L = {F(conn.SupportWeldLength)} mm each; F<sub>EXX</sub> = {F(conn.Fexx)} MPa");
        sb.Append("</tbody></table>");
        // The info list is written only when there are entries, so no empty list appears.
        if (c.Info.Count > 0)
        {
            sb.Append("<ul class=\"info\">");
            foreach (var i in c.Info) sb.Append($"<li>{H(i)}</li>");
            sb.Append("</ul>");
        }

        sb.Append("</section>");

        sb.Append($"<section><{heading}>{first + 1}  Detailed design</{heading}>");
        // An undesigned connection gets its reason as a paragraph instead of the check table.
        if (!c.Supported)
        {
            sb.Append($"<p>{H(c.NotSupportedReason)}</p>");
        }
        else
        {
            sb.Append("<table><thead><tr><th>Check</th><th>Reference</th><th>Combination</th><th class=\"r\">Demand</th><th class=\"r\">Capacity</th><th class=\"r\">Ratio</th></tr></thead><tbody>");
            foreach (var k in c.Checks)
            {
                // A check with worked steps gets the has-calc class, which removes its bottom
                // border so that it and the steps row below read as one entry.
                bool withCalc = k.Steps.Count > 0;
                // The governs tag uses reference equality, so only the exact object held in
                // Governing is marked, even if another check has the same name and values.
                sb.Append($"<tr{(withCalc ? " class=\"has-calc\"" : "")}><td><b>{H(k.Name)}</b>{(ReferenceEquals(k, c.Governing) ? " <span class=\"tag na\" style=\"background:#5b6b85\">governs</span>" : "")}</td><td class=\"muted\">{H(k.Clause)}</td><td>{H(k.Combination)}</td>");
                // Informational checks show "info" instead of a ratio bar.
                sb.Append($"<td class=\"r\">{H(k.Demand)}</td><td class=\"r\">{H(k.Capacity)}</td><td class=\"r\">{(k.Informational ? "info" : DesignReport.Bar(k.Ratio))}</td></tr>");
                // The steps row is appended directly after its check row, which the has-calc
                // styling relies on.
                if (withCalc) sb.Append(DesignReport.CalcRow(k.Steps, 6, true));
            }
            sb.Append("</tbody></table>");
            // Notes are listed only when there are any, and only for designed connections.
            if (c.Notes.Count > 0)
            {
                sb.Append("<ul class=\"notes\">");
                foreach (var n in c.Notes) sb.Append($"<li>{H(n)}</li>");
                sb.Append("</ul>");
            }
        }

        sb.Append("</section>");
    }

    /// <summary>
    /// The name and value are inserted unencoded, so callers must encode any design text
    /// themselves; every caller here passes a literal name and builds the value with H and F.
    /// </summary>
    private static void Row(System.Text.StringBuilder sb, string name, string valueHtml) => sb.Append($"<tr><th style=\"width:30%\">{name}</th><td>{valueHtml}</td></tr>");

    /// <summary>
    /// Null text becomes an empty string before encoding.
    /// </summary>
    private static string H(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");
    /// <summary>
    /// Up to two decimals with trailing zeros dropped and a dot separator: 12.5 gives "12.5", 10.0
    /// gives "10", 3.456 gives "3.46".
    /// </summary>
    private static string F(double v) => v.ToString("0.##", Inv);
    /// <summary>
    /// Shared invariant culture for every number and date formatted on the sheet.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
}
