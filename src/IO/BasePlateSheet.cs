/*
 * Builds a stand-alone HTML sheet for one base plate design and returns it as a single string.
 * Build writes the document head, both stylesheets and a header with a pass/fail tag and summary
 * cards, then passes the same StringBuilder to Body. Body can also be called on its own to embed
 * the two numbered sections in a larger document under a chosen heading tag. Body fills a
 * particulars table from the plate input, puts the SVG layout from Plan beside it, and lists the
 * checks under group header rows with their calculation steps. All numbers go through F with the
 * invariant culture, and all text goes through H.
 */
using System.Collections.Generic; using System.Globalization; using System.Text;
using SOLLAVIK.Frame3D.Design; using SOLLAVIK.Frame3D.Model; using SOLLAVIK.Frame3D.Sections;
namespace SOLLAVIK.Frame3D.IO;
public static class BasePlateSheet
{ static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
  /// <summary>
  /// Page-wide stylesheet holding the classes that DesignReport.Bar and DesignReport.CalcRow output
  /// uses (ratio bars, steps, fractions, radicals); its print rules show collapsed calculation
  /// steps on paper as well.
  /// </summary>
  const string PageCss = "\n:root{--ink:#1d2433;--muted:#5d6779;--line:#dfe3ea;--ok:#1f8a4c;--bad:#c62828;--accent:#2457c5}\n*{box-sizing:border-box}body{margin:0;background:#f4f6f9;color:var(--ink);font:15px/1.5 'Segoe UI',system-ui,-apple-system,sans-serif}\nmain{max-width:1180px;margin:0 auto;padding:32px 28px 60px;background:#fff;min-height:100vh}\nh1{font-size:30px;margin:0 0 4px;letter-spacing:-.01em}.who{margin:2px 0 6px;font-size:16px}h2{font-size:21px;margin:42px 0 12px;padding-bottom:6px;border-bottom:2px solid var(--ink)}\nh3{font-size:16px;margin:26px 0 6px}.sub,.muted{color:var(--muted)}.sub{margin:0 0 18px}\n.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(190px,1fr));gap:12px;margin:12px 0}\n.card{border:1px solid var(--line);border-radius:8px;padding:12px 14px;color:var(--muted);font-size:13px}.card .big{font-size:22px;font-weight:700;color:var(--ink)}\n.card.ok .big{color:var(--ok)}.card.bad .big{color:var(--bad)}.codes{font-size:14px}\ntable{width:100%;border-collapse:collapse;margin:8px 0 14px;font-size:14px}th,td{padding:6px 8px;border-bottom:1px solid var(--line);text-align:left;vertical-align:top}\nth{background:#f0f2f6;font-weight:600}.r{text-align:right;white-space:nowrap}.mono{font-family:Consolas,monospace}\n.tag{display:inline-block;padding:1px 8px;border-radius:10px;font-size:12px;font-weight:700;color:#fff}.tag.ok{background:var(--ok)}.tag.bad{background:var(--bad)}.tag.na{background:#8a93a3}\n.ratio{display:inline-flex;align-items:center;gap:8px;font-variant-numeric:tabular-nums}.ratio.bad{color:var(--bad);font-weight:700}\n.barbg{display:inline-block;width:70px;height:8px;background:#e8ebf0;border-radius:4px;overflow:hidden}.bar{display:block;height:100%}\nfigure{margin:12px 0}figure img{width:100%;border-radius:6px;border:1px solid #c9ced8;display:block}figcaption{font-size:13px;color:var(--muted);margin-top:4px}\n.grid2{display:grid;grid-template-columns:1fr 1fr;gap:14px}@media(max-width:800px){.grid2{grid-template-columns:1fr}}\narticle{border-top:1px solid var(--line);padding-top:4px}details summary{cursor:pointer;font-weight:600}\nul.steps{margin:6px 0 2px;padding-left:18px;font-size:14px;color:#333;line-height:1.95}ul.steps li{margin:1px 0}\n.steps i{font-family:'Cambria Math',Cambria,'Times New Roman',serif;font-size:1.06em}.steps sub,.steps sup{font-size:.72em;line-height:0}\n.steps .lbl{font-weight:600;color:var(--ink)}.steps .res{color:var(--ink)}.steps .ref{float:right;margin-left:1.5em;color:var(--muted);font-size:12.5px}\n.frac{display:inline-flex;flex-direction:column;vertical-align:middle;text-align:center;font-size:.88em;line-height:1.2;margin:0 .12em}.frac>span{padding:0 .15em}.frac>span:first-child{border-bottom:1px solid currentColor}\n.rad{display:inline-flex;align-items:stretch;vertical-align:middle;margin-left:.08em}.rad-sign{display:inline-block;width:.62em;min-height:1.1em;font-size:inherit;color:transparent;overflow:hidden;background:url(\"data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 10 20' preserveAspectRatio='none'%3E%3Cpath d='M0.5 12.5 L2.5 11.3 L5 19.4 L9.6 0.5 L10 0.5' fill='none' stroke='%23333' stroke-width='1.1' vector-effect='non-scaling-stroke' stroke-linejoin='round'/%3E%3C/svg%3E\") no-repeat;background-size:100% 100%}.rad-in{display:inline-flex;align-items:center;border-top:1.1px solid #333;padding:.08em .12em 0 .1em}\ntd.subchk{padding-left:26px}tr.chkgrp td{background:#eef2f8;font-weight:700;padding-top:8px}td.ingrp{padding-left:22px}tr.grp td{border-bottom:0;padding-bottom:2px}tr.has-calc td{border-bottom:0;padding-bottom:2px}tr.calc td{padding:0 8px 8px 22px}tr.calc summary{font-size:12.5px;color:var(--muted);cursor:pointer;width:max-content}\ntr.calc ul.steps{margin-top:2px}ul.info{font-size:14px;margin:6px 0}\nul.notes{font-size:13px;color:var(--muted)}div.group{border-left:3px solid #9fb3cf;padding-left:12px;margin:18px 0}p.group-note{margin:2px 0 4px;padding:6px 10px;background:#eef3fa;border-radius:4px;font-size:14px}li.warn{color:#a15c00}.disclaimer{margin-top:20px;padding:10px 14px;border-left:4px solid #e0a000;background:#fff8e6;font-size:13px}\na{color:var(--accent)}\n@media print{body{background:#fff}main{padding:0}details{display:block}details>summary{list-style:none}details:not([open]) ul.steps{display:block}h2{break-after:avoid}figure,article{break-inside:avoid}}\nul.steps li.hd{list-style:none;margin-left:-18px;margin-top:6px}ul.steps li.hd .lbl{font-weight:700}\nul.steps li.sub{margin-left:18px;list-style:disc}ul.steps li.sub2{margin-left:42px;list-style:circle}\nul.steps li.tbl{list-style:none;margin-left:18px}table.steptbl{width:auto;border-collapse:collapse;margin:2px 0 4px}\ntable.steptbl th,table.steptbl td{padding:0 18px 0 0;border:none;text-align:left;font-size:14px;line-height:1.5}table.steptbl th{background:none;font-weight:700}\n";
  /// <summary>
  /// Sheet-specific rules, placed after PageCss in the same style element so they win over it where
  /// selectors tie; tr.grp here adds the shading to the earlier tr.grp rule.
  /// </summary>
  const string Css = "\n.cap{margin:10px 0 2px;color:#555;font-size:12px}\ntr.grp td{background:#eef2f8;font-weight:700;font-size:15px;padding-top:8px}\ntd.ingrp{padding-left:22px}\n.plan{display:block;margin:4px 0 6px;border:1px solid var(--line);border-radius:6px;background:#fff}\nth sub,td sub{font-size:.75em}\n";
  /// <summary>
  /// A null string becomes empty before encoding, so missing names print as nothing instead of
  /// reaching the encoder as null.
  /// </summary>
  static string H(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");
  /// <summary>
  /// At most two decimals with trailing zeros dropped, for example 300.0 gives "300", 12.5 gives
  /// "12.5" and 1/3 gives "0.33".
  /// </summary>
  static string F(double v) => v.ToString("0.##", Inv);

  // stand-alone HTML sheet for one base plate: header with the summary cards, then the design sections
  public static string Build(DrawingModel model, DesignResults d, BasePlateDesign b, string title)
  { var sb = new StringBuilder();
    sb.Append("<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
    sb.Append($"<title>Base plate, node {b.Node.Id} – {H(title)}</title><style>{PageCss}{Css}</style></head><body><main>");
    // Unsupported is tested first, so a plate that was not designed never shows OK or FAILS
    // whatever Passes holds.
    string tag = !b.Supported ? " <span class=\"tag na\">not designed</span>" : b.Passes ? " <span class=\"tag ok\">OK</span>" : " <span class=\"tag bad\">FAILS</span>";
    sb.Append($"<header><h1>Base plate – node {b.Node.Id}{tag}</h1>");
    // When no results object is passed, the current time is printed instead; the invariant culture
    // gives English month names.
    sb.Append($"<p class=\"sub\">{H(title)} · {(d?.Time ?? System.DateTime.Now).ToString("MMMM d, yyyy HH:mm", Inv)} · {AppInfo.Name} {AppInfo.Version}</p>");
    // Summary cards appear only for a designed plate; with no governing check, the name is omitted
    // and the combination card shows a dash.
    if (b.Supported)
    { sb.Append($"<div class=\"cards\"><div class=\"card {(b.Passes ? "ok" : "bad")}\"><div class=\"big\">{b.MaxRatio.ToString("0.000", Inv)}</div><div>highest ratio{(b.Governing != null ? " – " + H(b.Governing.Name) : "")}</div></div>");
      sb.Append($"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(b.Governing != null ? b.Governing.Combination : "–")}</div><div>governing combination</div></div>");
      sb.Append($"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(b.Code)}</div><div>design code</div></div></div>"); }
    sb.Append("</header>");
    // Sections are numbered from 1 under h2 headings here, so the sheet shows sections 1 and 2.
    Body(sb, model, b, 1);
    sb.Append($"<p class=\"disclaimer\">{H(AppInfo.Name)} – the sheet shows the results of the last design; check the input and the results before using them.</p>");
    sb.Append("</main></body></html>"); return sb.ToString(); }

  // the two design sections: particulars with the layout plan, then the detailed checks
  public static void Body(StringBuilder sb, DrawingModel model, BasePlateDesign b, int first, string heading = "h2")
  { var p = b.Plate; var col = b.Section;
    // The section drawn and described is the stored base section, otherwise the one BaseSectionOf
    // derives from the model for this column and node, otherwise the column section itself; it may
    // still be null.
    var bs = b.BaseSection ?? (b.Column != null ? BasePlateDesigner.BaseSectionOf(model, b.Column, b.Node) : col);
    // With no section, s stays null, and the stiffener text and Plan then get null shape data.
    var s = bs != null ? ShapeData.From(bs, model.Units) : null;
    sb.Append($"<section><{heading}>{first}  Base plate</{heading}><div class=\"grid2\"><div><table><tbody>");
    Row(sb, "Node / column", $"{b.Node.Id} / member {(b.Column != null ? b.Column.Id.ToString(Inv) : "–")}, {H(col?.Name ?? "–")}");
    // Only when both Fix[3] and Fix[4] are set is the support reported as fixed; every other
    // combination reads as pinned.
    Row(sb, "Support", b.Node.Fix[3] && b.Node.Fix[4] ? "fixed (moments from the analysis)" : "pinned");
    // A zero or negative PlateFy leaves the yield stress out of the row.
    Row(sb, "Plate N × B × t<sub>p</sub>", $"{F(p.N)} × {F(p.B)} × {F(p.Tp)} mm" + (p.PlateFy > 0 ? ", F<sub>y</sub> = " + F(p.PlateFy) + " MPa" : ""));
    Row(sb, "Anchor rods", $"{p.RodCount} × M{F(p.RodDiameter)}, {H(DescribedEnumConverter.Text(p.Grade))}; {H(BasePlateDesigner.RodText(p))}");
    // Either pedestal dimension being positive prints both of them; otherwise the row states that
    // A2 equals A1.
    Row(sb, "Concrete", F(p.Concrete) + " MPa" + (p.PedestalN > 0 || p.PedestalB > 0 ? $", pedestal {F(p.PedestalN)} × {F(p.PedestalB)} mm" : ", A<sub>2</sub> = A<sub>1</sub>"));
    Row(sb, "Shear", H(p.Shear == BaseShear.Friction ? $"friction, μ = {p.Friction:0.##}" : "anchor rods"));
    if (p.HasStiffeners) Row(sb, "Stiffeners", H(BasePlateDesigner.StiffenerText(p, s)) + $": h × t<sub>s</sub> = {F(p.StiffenerHeight)} × {F(p.StiffenerThickness)} mm, fillet s = {F(p.StiffenerWeld)} mm both sides");
    // F_EXX is listed only under the two codes whose fillet strength uses it (AISC 360, ECP 205-2026).
    Row(sb, "Weld", "fillet s = " + F(p.Weld) + " mm all round" + (model.SteelCode is SteelDesignCode.Aisc360 or SteelDesignCode.Ecp205 ? ", F<sub>EXX</sub> = " + F(p.Fexx) + " MPa" : ""));
    sb.Append("</tbody></table>");
    if (b.Info.Count > 0) { sb.Append("<ul class=\"info\">"); foreach (var n in b.Info) sb.Append($"<li>{H(n)}</li>"); sb.Append("</ul>"); }
    // The plan goes in the second grid column, beside the particulars table; the grid collapses to
    // one column below 800 px.
    sb.Append("</div><div>"); sb.Append(Plan(p, s)); sb.Append("</div></div></section>");

    sb.Append($"<section><{heading}>{first + 1}  Detailed design</{heading}>");
    // The panel plan is added only for a designed, stiffened plate with shape data and at least
    // one panel; Plan asks PanelOutlines for the same outlines again.
    if (b.Supported && p.HasStiffeners && s != null && BasePlateDesigner.PanelOutlines(p, s).Count > 0)
      sb.Append("<p class=\"cap\">Plate panels P1, P2 … (sizes in mm) as the plate bending check below numbers them; the same shade is the same panel mirrored about the axes.</p>" + Plan(p, s, panels: true));
    if (!b.Supported) sb.Append($"<p>{H(b.NotSupportedReason)}</p>");
    else
    { sb.Append("<table><thead><tr><th>Check</th><th>Reference</th><th>Combination</th><th class=\"r\">Demand</th><th class=\"r\">Capacity</th><th class=\"r\">Ratio</th></tr></thead><tbody>");
      // Holds the last group seen, so a header row is written only when the group changes. Checks
      // therefore need to arrive ordered by group, or a group appears twice. A null group writes
      // no header but still resets the tracker.
      string group = null;
      foreach (var ck in b.Checks)
      { bool has = ck.Steps.Count > 0;
        if (ck.Group != group) { group = ck.Group; if (group != null) sb.Append($"<tr class=\"grp\"><td colspan=\"6\">{H(group)}</td></tr>"); }
        // The governs badge compares by reference, so it marks only the very check object stored
        // as Governing.
        sb.Append($"<tr{(has ? " class=\"has-calc\"" : "")}><td{(ck.Group != null ? " class=\"ingrp\"" : "")}><b>{H(ck.Name)}</b>{(ck == b.Governing ? " <span class=\"tag na\" style=\"background:#5b6b85\">governs</span>" : "")}</td><td class=\"muted\">{H(ck.Clause)}</td><td>{H(ck.Combination)}</td>"
          + $"<td class=\"r\">{H(ck.Demand)}</td><td class=\"r\">{H(ck.Capacity)}</td><td class=\"r\">{(ck.Informational ? "info" : DesignReport.Bar(ck.Ratio))}</td></tr>");
        // The steps row spans six columns, matching the six header cells above.
        if (has) sb.Append(DesignReport.CalcRow(ck.Steps, 6, true)); }
      sb.Append("</tbody></table>");
      if (b.Notes.Count > 0) { sb.Append("<ul class=\"notes\">"); foreach (var n in b.Notes) sb.Append($"<li>{H(n)}</li>"); sb.Append("</ul>"); } }
    sb.Append("</section>"); }

  // plan of the plate with the column, the stiffeners and the rods; with panels, the plate split into
  // shaded, numbered panels as the bending check uses them, and no rods
  public static string Plan(BasePlate p, ShapeData s, bool panels = false)
  { double W = panels ? 520 : 340, H0 = panels ? 380 : 300, m = 46;
    // k is one scale in pixels per mm for both directions, the smaller of the two fits, so the
    // plate keeps its proportions. For example, N = 400 and B = 300 on the 340 × 300 canvas give
    // min(248/400, 208/300) = min(0.62, 0.693) = 0.62. The plate centre maps to the canvas centre.
    double k = System.Math.Min((W - 2 * m) / p.N, (H0 - 2 * m) / p.B), cx = W / 2, cy = H0 / 2;
    double ToX(double x) => cx + x * k;    // plan x → to the right
    double ToY(double y) => cy - y * k;    // plan y → up the page
    var sb = new StringBuilder();
    sb.Append($"<svg class=\"plan\" width=\"{F(W)}\" height=\"{F(H0)}\" viewBox=\"0 0 {F(W)} {F(H0)}\" xmlns=\"http://www.w3.org/2000/svg\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"11\">");
    // The top-left corner sits at (−N/2, +B/2), because plan y runs up the page.
    sb.Append($"<rect x=\"{F(ToX(-p.N / 2))}\" y=\"{F(ToY(p.B / 2))}\" width=\"{F(p.N * k)}\" height=\"{F(p.B * k)}\" fill=\"#e8edf4\" stroke=\"#4a5a75\" stroke-width=\"1.4\"/>");
    // Outlines are fetched only for the panel plan; otherwise the empty list skips both the
    // shading and the labels.
    var outlines = panels ? BasePlateDesigner.PanelOutlines(p, s) : new List<BasePlateDesigner.PanelOutline>();
    // each panel shaded in its four mirrored positions, once where two of them coincide
    string[] shades = { "#cfe8dc", "#e3dcf5", "#f7e3c8", "#d5e6f7", "#f5d5dc", "#e2ecc8" };
    foreach (var pn in outlines)
    { var seen = new HashSet<string>();
      foreach (var sx in new[] { 1, -1 })
        foreach (var sy in new[] { 1, -1 })
        { var x0 = System.Math.Min(sx * pn.X0, sx * pn.X1); var x1 = System.Math.Max(sx * pn.X0, sx * pn.X1);
          var z0 = System.Math.Min(sy * pn.Z0, sy * pn.Z1); var z1 = System.Math.Max(sy * pn.Z0, sy * pn.Z1);
          // The key is the rounded lower-left corner after mirroring. A panel centred on an axis,
          // such as X0 = −50 and X1 = 50, gives the same corner for both signs, so it is drawn
          // once.
          if (!seen.Add($"{System.Math.Round(x0)}|{System.Math.Round(z0)}")) continue;
          // The rectangle's top is z1 because of the flipped y axis; the shade cycles through six
          // colours by panel number, so panel 7 reuses panel 1's colour.
          sb.Append($"<rect x=\"{F(ToX(x0))}\" y=\"{F(ToY(z1))}\" width=\"{F((x1 - x0) * k)}\" height=\"{F((z1 - z0) * k)}\" fill=\"{shades[(pn.Number - 1) % shades.Length]}\" stroke=\"#8a96a8\" stroke-width=\"0.6\"/>"); } }
    if (s != null)
    { string st = "fill=\"#9fb3cf\" stroke=\"#2c3e5c\" stroke-width=\"1\"";
      // Shapes are centred on the plate, with depth H along plan x (the N direction) and width B
      // along plan y; shapes other than these three draw no outline.
      switch (s.Shape)
      { case SectionShape.WideFlange:
          sb.Append($"<rect x=\"{F(ToX(-s.H / 2))}\" y=\"{F(ToY(s.B / 2))}\" width=\"{F(s.Tf * k)}\" height=\"{F(s.B * k)}\" {st}/>");
          sb.Append($"<rect x=\"{F(ToX(s.H / 2 - s.Tf))}\" y=\"{F(ToY(s.B / 2))}\" width=\"{F(s.Tf * k)}\" height=\"{F(s.B * k)}\" {st}/>");
          // The web sits between the two flanges and is never thinner than 1 px, so a thin web
          // stays visible at small scales.
          sb.Append($"<rect x=\"{F(ToX(-s.H / 2 + s.Tf))}\" y=\"{F(ToY(s.Tw / 2))}\" width=\"{F((s.H - 2 * s.Tf) * k)}\" height=\"{F(System.Math.Max(1.0, s.Tw * k))}\" {st}/>");
          break;
        case SectionShape.HollowRect:
          // The box is drawn as one outlined rectangle whose stroke width is the wall thickness
          // scaled, at least 1.5 px.
          sb.Append($"<rect x=\"{F(ToX(-s.H / 2))}\" y=\"{F(ToY(s.B / 2))}\" width=\"{F(s.H * k)}\" height=\"{F(s.B * k)}\" fill=\"none\" stroke=\"#2c3e5c\" stroke-width=\"{F(System.Math.Max(1.5, s.T * k))}\"/>");
          break;
        case SectionShape.HollowCircle:
          // The radius uses the mid-wall diameter D − T, so a stroke one wall thick covers the
          // wall.
          sb.Append($"<circle cx=\"{F(cx)}\" cy=\"{F(cy)}\" r=\"{F((s.D - s.T) / 2 * k)}\" fill=\"none\" stroke=\"#2c3e5c\" stroke-width=\"{F(System.Math.Max(1.5, s.T * k))}\"/>");
          break; } }
    foreach (var q in BasePlateDesigner.StiffenerLines(p, s))
    { // each stiffener drawn as a strip of its thickness along its line
      // q holds the start and end points of a stiffener line in plan mm, as x0, y0, x1, y1.
      var dx = q[2] - q[0]; var dy = q[3] - q[1]; var len = System.Math.Sqrt(dx * dx + dy * dy);
      // The half-width is half the stiffener thickness, but never less than half of 1.5 px. A
      // zero-length line is skipped before its length is used as a divisor.
      var off = System.Math.Max(p.StiffenerThickness, 1.5 / k) / 2; if (len <= 0) continue;
      // (nx, ny) is the unit normal scaled to the half-width; adding and subtracting it gives the
      // strip's four corners.
      var nx = -dy / len * off; var ny = dx / len * off;
      sb.Append($"<polygon points=\"{F(ToX(q[0] + nx))},{F(ToY(q[1] + ny))} {F(ToX(q[2] + nx))},{F(ToY(q[3] + ny))} {F(ToX(q[2] - nx))},{F(ToY(q[3] - ny))} {F(ToX(q[0] - nx))},{F(ToY(q[1] - ny))}\" fill=\"#7896c3\" stroke=\"#2c3e5c\" stroke-width=\"0.8\"/>"); }
    // gx is the x of the last rod row and feeds the f label. It is taken before the panel plan
    // clears the rods, and it is 0 when there are no rows.
    var rows = BasePlateDesigner.RodLayout(p, out _); double gx = rows.Count > 0 ? rows[^1].X : 0;
    if (panels) rows.Clear();
    foreach (var rr in rows)
      foreach (var z in rr.Z) sb.Append($"<circle cx=\"{F(ToX(rr.X))}\" cy=\"{F(ToY(z))}\" r=\"{F(System.Math.Max(2.5, p.RodDiameter / 2 * k))}\" fill=\"#fff\" stroke=\"#c0392b\" stroke-width=\"1.4\"/>");
    // The dimension lines sit 18 px below and 18 px left of the plate edges.
    double dy2 = ToY(-p.B / 2) + 18; double dx2 = ToX(-p.N / 2) - 18;
    sb.Append($"<line x1=\"{F(ToX(-p.N / 2))}\" y1=\"{F(dy2)}\" x2=\"{F(ToX(p.N / 2))}\" y2=\"{F(dy2)}\" stroke=\"#555\"/><text x=\"{F(cx)}\" y=\"{F(dy2 + 13)}\" text-anchor=\"middle\">N = {F(p.N)}</text>");
    // The B label is rotated −90° about its own anchor point so it reads along the vertical line.
    sb.Append($"<line x1=\"{F(dx2)}\" y1=\"{F(ToY(p.B / 2))}\" x2=\"{F(dx2)}\" y2=\"{F(ToY(-p.B / 2))}\" stroke=\"#555\"/><text x=\"{F(dx2 - 4)}\" y=\"{F(cy)}\" text-anchor=\"middle\" transform=\"rotate(-90 {F(dx2 - 4)} {F(cy)})\">B = {F(p.B)}</text>");
    // The f label is drawn only for a positive last-row position and only on the plain plan.
    if (gx > 0 && !panels) sb.Append($"<text x=\"{F(ToX(gx))}\" y=\"{F(ToY(p.B / 2) - 6)}\" text-anchor=\"middle\" fill=\"#c0392b\">f = {F(gx)}</text>");
    if (!panels) sb.Append($"<text x=\"{F(W - 6)}\" y=\"14\" text-anchor=\"end\" fill=\"#666\">y (N) → major axis bending Mz</text>");
    foreach (var o in outlines)   // panel number and size
    { var mx = (System.Math.Max(0, o.X0) + o.X1) / 2; var mz = (System.Math.Max(0, o.Z0) + o.Z1) / 2;
      if (o.X0 < 0) mx = 0; if (o.Z0 < 0) mz = 0;   // a panel across an axis is labelled on that axis
      // w and h are the panel's size in pixels on the canvas, used only to decide whether the size
      // line fits.
      double w = (o.X1 - System.Math.Max(o.X0, o.X0 < 0 ? o.X0 : 0)) * k, h = (o.Z1 - o.Z0) * k;
      // The size line is added only when the panel exceeds 56 × 30 px; otherwise the number alone
      // is moved 4 px down to sit centred.
      bool two = w > 56 && h > 30;
      // The white stroke is painted under the fill, giving the number a halo that stays readable
      // over shading and stiffeners.
      sb.Append($"<text x=\"{F(ToX(mx))}\" y=\"{F(ToY(mz) + (two ? -1 : 4))}\" text-anchor=\"middle\" font-weight=\"600\" fill=\"#1d2b44\" stroke=\"#fff\" stroke-width=\"3\" paint-order=\"stroke\">P{o.Number}</text>");
      // The size printed is the panel's full extent in mm, X1 − X0 by Z1 − Z0, not the clipped
      // part used for placement.
      if (two) sb.Append($"<text x=\"{F(ToX(mx))}\" y=\"{F(ToY(mz) + 12)}\" text-anchor=\"middle\" font-size=\"9.5\" fill=\"#33415c\">{F(o.X1 - o.X0)} × {F(o.Z1 - o.Z0)}</text>"); }
    sb.Append("</svg>"); return sb.ToString(); }
  /// <summary>
  /// Both name and value are written without encoding, because labels carry sub markup; callers
  /// encode any plain text with H first.
  /// </summary>
  static void Row(StringBuilder sb, string name, string valueHtml) => sb.Append($"<tr><th style=\"width:42%\">{name}</th><td>{valueHtml}</td></tr>");
}
