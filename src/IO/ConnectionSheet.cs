/*
 * Renders one designed beam connection as a self-contained HTML page with inline CSS and inline
 * SVG. Build writes the document head, the status header and summary cards, then calls Body, and
 * closes with a disclaimer. Body can also write into a caller's StringBuilder with its own
 * starting section number. Body lists the connection's data through Row, then draws a sketch:
 * MomentFront for moment end plates, Elevation for every other type. Last, it writes the table of
 * checks. Both sketches get their geometry from ConnectionDesigner and scale millimetres to
 * fixed-size SVG canvases. Every number goes through F and every free text through H.
 */
using System.Globalization;
using System.Net;
using System.Text;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.IO;

/// <summary>The HTML calculation sheet of one beam connection.</summary>
public static class ConnectionSheet
{
    /// <summary>
    /// Shown in the subtitle after the title and date, and again in the closing disclaimer.
    /// </summary>
    const string Product = "SOLLAVIK.Frame 3D";

    /// <summary>
    /// Shared page stylesheet. It styles the status tags, cards, ratio bars and formula step lists,
    /// and builds fractions and radicals with CSS alone. The print rules show the step lists even
    /// inside closed details elements, so a printed sheet always includes every calculation.
    /// </summary>
    const string BaseCss = "\n:root{--ink:#1d2433;--muted:#5d6779;--line:#dfe3ea;--ok:#1f8a4c;--bad:#c62828;--accent:#2457c5}\n*{box-sizing:border-box}body{margin:0;background:#f4f6f9;color:var(--ink);font:15px/1.5 'Segoe UI',system-ui,-apple-system,sans-serif}\nmain{max-width:1180px;margin:0 auto;padding:32px 28px 60px;background:#fff;min-height:100vh}\nh1{font-size:30px;margin:0 0 4px;letter-spacing:-.01em}.who{margin:2px 0 6px;font-size:16px}h2{font-size:21px;margin:42px 0 12px;padding-bottom:6px;border-bottom:2px solid var(--ink)}\nh3{font-size:16px;margin:26px 0 6px}.sub,.muted{color:var(--muted)}.sub{margin:0 0 18px}\n.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(190px,1fr));gap:12px;margin:12px 0}\n.card{border:1px solid var(--line);border-radius:8px;padding:12px 14px;color:var(--muted);font-size:13px}.card .big{font-size:22px;font-weight:700;color:var(--ink)}\n.card.ok .big{color:var(--ok)}.card.bad .big{color:var(--bad)}.codes{font-size:14px}\ntable{width:100%;border-collapse:collapse;margin:8px 0 14px;font-size:14px}th,td{padding:6px 8px;border-bottom:1px solid var(--line);text-align:left;vertical-align:top}\nth{background:#f0f2f6;font-weight:600}.r{text-align:right;white-space:nowrap}.mono{font-family:Consolas,monospace}\n.tag{display:inline-block;padding:1px 8px;border-radius:10px;font-size:12px;font-weight:700;color:#fff}.tag.ok{background:var(--ok)}.tag.bad{background:var(--bad)}.tag.na{background:#8a93a3}\n.ratio{display:inline-flex;align-items:center;gap:8px;font-variant-numeric:tabular-nums}.ratio.bad{color:var(--bad);font-weight:700}\n.barbg{display:inline-block;width:70px;height:8px;background:#e8ebf0;border-radius:4px;overflow:hidden}.bar{display:block;height:100%}\nfigure{margin:12px 0}figure img{width:100%;border-radius:6px;border:1px solid #c9ced8;display:block}figcaption{font-size:13px;color:var(--muted);margin-top:4px}\n.grid2{display:grid;grid-template-columns:1fr 1fr;gap:14px}@media(max-width:800px){.grid2{grid-template-columns:1fr}}\narticle{border-top:1px solid var(--line);padding-top:4px}details summary{cursor:pointer;font-weight:600}\nul.steps{margin:6px 0 2px;padding-left:18px;font-size:14px;color:#333;line-height:1.95}ul.steps li{margin:1px 0}\n.steps i{font-family:'Cambria Math',Cambria,'Times New Roman',serif;font-size:1.06em}.steps sub,.steps sup{font-size:.72em;line-height:0}\n.steps .lbl{font-weight:600;color:var(--ink)}.steps .res{color:var(--ink)}.steps .ref{float:right;margin-left:1.5em;color:var(--muted);font-size:12.5px}\n.frac{display:inline-flex;flex-direction:column;vertical-align:middle;text-align:center;font-size:.88em;line-height:1.2;margin:0 .12em}.frac>span{padding:0 .15em}.frac>span:first-child{border-bottom:1px solid currentColor}\n.rad{display:inline-flex;align-items:stretch;vertical-align:middle;margin-left:.08em}.rad-sign{display:inline-block;width:.62em;min-height:1.1em;font-size:inherit;color:transparent;overflow:hidden;background:url(\"data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 10 20' preserveAspectRatio='none'%3E%3Cpath d='M0.5 12.5 L2.5 11.3 L5 19.4 L9.6 0.5 L10 0.5' fill='none' stroke='%23333' stroke-width='1.1' vector-effect='non-scaling-stroke' stroke-linejoin='round'/%3E%3C/svg%3E\") no-repeat;background-size:100% 100%}.rad-in{display:inline-flex;align-items:center;border-top:1.1px solid #333;padding:.08em .12em 0 .1em}\ntd.subchk{padding-left:26px}tr.chkgrp td{background:#eef2f8;font-weight:700;padding-top:8px}td.ingrp{padding-left:22px}tr.grp td{border-bottom:0;padding-bottom:2px}tr.has-calc td{border-bottom:0;padding-bottom:2px}tr.calc td{padding:0 8px 8px 22px}tr.calc summary{font-size:12.5px;color:var(--muted);cursor:pointer;width:max-content}\ntr.calc ul.steps{margin-top:2px}ul.info{font-size:14px;margin:6px 0}\nul.notes{font-size:13px;color:var(--muted)}div.group{border-left:3px solid #9fb3cf;padding-left:12px;margin:18px 0}p.group-note{margin:2px 0 4px;padding:6px 10px;background:#eef3fa;border-radius:4px;font-size:14px}li.warn{color:#a15c00}.disclaimer{margin-top:20px;padding:10px 14px;border-left:4px solid #e0a000;background:#fff8e6;font-size:13px}\na{color:var(--accent)}\n@media print{body{background:#fff}main{padding:0}details{display:block}details>summary{list-style:none}details:not([open]) ul.steps{display:block}h2{break-after:avoid}figure,article{break-inside:avoid}}\nul.steps li.hd{list-style:none;margin-left:-18px;margin-top:6px}ul.steps li.hd .lbl{font-weight:700}\nul.steps li.sub{margin-left:18px;list-style:disc}ul.steps li.sub2{margin-left:42px;list-style:circle}\nul.steps li.tbl{list-style:none;margin-left:18px}table.steptbl{width:auto;border-collapse:collapse;margin:2px 0 4px}\ntable.steptbl th,table.steptbl td{padding:0 18px 0 0;border:none;text-align:left;font-size:14px;line-height:1.5}table.steptbl th{background:none;font-weight:700}\n";

    /// <summary>
    /// Appended after BaseCss in the style element, so its tr.grp and td.ingrp rules override the
    /// base ones of equal specificity. It also adds the .plan frame used by both SVG sketches.
    /// </summary>
    private const string Css = "\ntr.grp td{background:#eef2f8;font-weight:700;font-size:15px;padding-top:8px}\ntd.ingrp{padding-left:22px}\n.plan{display:block;margin:4px 0 6px;border:1px solid var(--line);border-radius:6px;background:#fff}\nth sub,td sub{font-size:.75em}\n";

    /// <summary>
    /// Numbers and the date use invariant formatting. Decimals therefore always use a point and
    /// month names are English, whatever the Windows locale, and SVG coordinates stay valid.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Encodes free text for HTML, and turns null into an empty string. Values that already hold
    /// markup, such as the sub tags built in Body, are passed around this on purpose.
    /// </summary>
    private static string H(string? s) => WebUtility.HtmlEncode(s ?? "");

    /// <summary>
    /// Looks up the section's material by id. It yields null when there is no section or no
    /// material with that id, and callers then leave the strength text out.
    /// </summary>
    private static Material? MaterialOfSection(DrawingModel model, Section? s) =>
        s == null ? null : model.Materials.Find(m => m.Id == s.MaterialId);

    /// <summary>
    /// Prints at most two decimals and drops trailing zeros, so 10.0 becomes "10" and 3.14159
    /// becomes "3.14". It is used for both table text and SVG coordinates.
    /// </summary>
    private static string F(double v) => v.ToString("0.##", Inv);

    /// <summary>The whole sheet as a standalone HTML page.</summary>
    public static string Build(DrawingModel model, DesignResults? d, ConnectionDesign c, string title)
    {
        // The page is built in one buffer and returned as a single string with no external files,
        // so it can be saved or shown as is.
        var sb = new StringBuilder();
        sb.Append("<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        sb.Append($"<title>Connection, {H(c.Name)} – {H(title)}</title><style>{BaseCss}{Css}</style></head><body><main>");
        // A connection that was not designed gets the grey tag whatever Passes holds. Only
        // designed connections show OK or FAILS.
        string status = !c.Supported ? " <span class=\"tag na\">not designed</span>"
            : c.Passes ? " <span class=\"tag ok\">OK</span>" : " <span class=\"tag bad\">FAILS</span>";
        sb.Append($"<header><h1>Connection – {H(c.Name)}{status}</h1>");
        // Uses the time of the stored design results when there are any, and otherwise the current
        // time, in a long invariant format.
        string when = (d != null ? d.Time : DateTime.Now).ToString("MMMM d, yyyy HH:mm", Inv);
        sb.Append($"<p class=\"sub\">{H(title)} · {when} · {Product} {AppInfo.Version}</p>");
        // The summary cards need a ratio and a governing check, so they are skipped for
        // unsupported connections.
        if (c.Supported)
        {
            // The first card is coloured by Passes, not by the ratio, and shows the highest ratio
            // to three decimals, followed by the governing check's name when there is one.
            sb.Append($"<div class=\"cards\"><div class=\"card {(c.Passes ? "ok" : "bad")}\"><div class=\"big\">{c.MaxRatio.ToString("0.000", Inv)}</div><div>highest ratio{(c.Governing != null ? " – " + H(c.Governing.Name) : "")}</div></div>");
            sb.Append($"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(c.Governing != null ? c.Governing.Combination : "–")}</div><div>governing combination</div></div>");
            sb.Append($"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(c.Code)}</div><div>design code</div></div></div>");
        }
        sb.Append("</header>");
        // Starts numbering at 1, which gives the sections "1 Connection" and "2 Detailed design".
        Body(sb, model, c, 1, "h2");
        sb.Append($"<p class=\"disclaimer\">{H(Product)} – the sheet shows the results of the last design; check the input and the results before using them.</p>");
        sb.Append("</main></body></html>");
        return sb.ToString();
    }

    /// <summary>The connection's data table, sketch and design checks, numbered from <paramref name="first"/>.</summary>
    public static void Body(StringBuilder sb, DrawingModel model, ConnectionDesign c, int first, string heading = "h2")
    {
        var a = c.Connection;
        // Beam dimensions are taken in the model's units. When the beam has no section, b stays
        // null: the moment plate rows and the sketch are then skipped, and the generic shear rows
        // run with a null shape.
        var b = c.BeamSection != null ? ShapeData.From(c.BeamSection, model.Units) : null;
        // For an apex or splice, the beam shape is replaced by its shape cut on the vertical
        // plate, using PlateCos. The note built further down says d and tf are divided by cos α
        // there.
        if (c.Apex && b != null) b = ConnectionDesigner.PlateShape(b, c.PlateCos);

        // Both sections are numbered from first, so a caller that embeds several connections can
        // keep its own numbering running.
        sb.Append($"<section><{heading}>{first}  Connection</{heading}><div class=\"grid2\"><div><table><tbody>");
        if (c.Apex)
        {
            // The partner beam's section at the shared node. It becomes an empty string when there
            // is no partner or no section is found.
            string partnerSection = c.Partner == null ? "" : ConnectionDesigner.EndSection(model, c.Partner, c.Node)?.Name ?? "";
            // The slope is only mentioned when PlateCos is below 0.999999, which means the beam is
            // not level. For example, PlateCos = 0.866 gives acos ≈ 0.5236 rad, shown as α = 30°.
            string angle = c.PlateCos < 0.999999
                ? ", vertical plate, the beam at α = " + F(Math.Acos(c.PlateCos) * 180d / Math.PI) + "°" : "";
            Row(sb, "Beam / beam",
                $"beam {c.Beam.Id} {H(c.BeamSection != null ? c.BeamSection.Name : "")} to beam {c.Partner.Id} {H(partnerSection)}, node {c.Node.Id}: two end plates bolted together (apex / splice){angle}");
        }
        else
        {
            // A dash stands in the text when no column is assigned.
            string column = c.Column != null ? c.Column.Id.ToString(Inv) : "–";
            Row(sb, "Beam / column",
                $"beam {c.Beam.Id} {H(c.BeamSection != null ? c.BeamSection.Name : "")} to the {H(c.Face)} of column {column} {H(c.ColumnSection != null ? c.ColumnSection.Name : "")}, node {c.Node.Id}");
        }

        // For angles the row shows the angle count text instead of the type, and then says how
        // each side is fastened.
        bool angles = a.Type == ShearConnectionType.DoubleAngle;
        Row(sb, "Type",
            H(angles ? DescribedEnumConverter.Text(a.Angles) : DescribedEnumConverter.Text(a.Type))
            + (angles
                ? " – to the beam " + (a.BeamSide == AngleFastening.Bolted ? "bolted" : "welded")
                  + ", to the column " + (a.ColumnSide == AngleFastening.Bolted ? "bolted" : "welded")
                : ""));

        // The moment end plate branch needs the beam shape, because the plate layout is derived
        // from it.
        if (a.Type == ShearConnectionType.MomentEndPlate && b != null)
        {
            // The layout supplies the plate size N × B, the plate edges Top and Bottom measured
            // from the beam axis, the bolt rows and count, and the stiffener positions and flags.
            // Its out value is not needed here.
            var layout = ConnectionDesigner.MomentPlateLayout(a, b, out _);
            var beamSteel = MaterialOfSection(model, c.BeamSection);
            var columnSteel = MaterialOfSection(model, c.ColumnSection);
            var col = c.ColumnSection != null ? ShapeData.From(c.ColumnSection, model.Units) : null;

            string beam = $"d = {F(b.H)}, b<sub>f</sub> = {F(b.B)}, t<sub>f</sub> = {F(b.Tf)}, t<sub>w</sub> = {F(b.Tw)} mm";
            string sloped = c.Apex && c.PlateCos < 0.999999 ? " (d and t<sub>f</sub> on the vertical plate: / cos α)" : "";
            string beamFy = beamSteel == null ? ""
                : $"; F<sub>yb</sub> = {F(SteelMaterial.Of(beamSteel).Fy)}, F<sub>ub</sub> = {F(SteelMaterial.Of(beamSteel).Fu)} MPa";
            Row(sb, "Beam", beam + sloped + beamFy);

            if (col != null)
            {
                // k_c is printed as the larger of C and the flange thickness, so it never shows
                // less than tf.
                string colText = $"d<sub>c</sub> = {F(col.H)}, b<sub>cf</sub> = {F(col.B)}, t<sub>cf</sub> = {F(col.Tf)}, t<sub>cw</sub> = {F(col.Tw)}, k<sub>c</sub> = {F(Math.Max(col.C, col.Tf))} mm";
                string colFy = columnSteel == null ? ""
                    : $"; F<sub>yc</sub> = {F(SteelMaterial.Of(columnSteel).Fy)}, F<sub>uc</sub> = {F(SteelMaterial.Of(columnSteel).Fu)} MPa";
                Row(sb, "Column section", colText + colFy);
            }

            // The extensions are measured from the plate edges to the flange faces. With d = 400,
            // Top = 300 and Bottom = −300, the row reads 100 above and 100 below.
            Row(sb, "Plate",
                $"N × B × t<sub>p</sub> = {F(layout.N)} × {F(layout.B)} × {F(a.Thickness)} mm (beyond the flanges: {F(layout.Top - b.H / 2d)} above, {F(-b.H / 2d - layout.Bottom)} below), F<sub>yp</sub> = {F(a.Fy)} MPa, F<sub>up</sub> = {F(a.Fu)} MPa");

            string bolts = $"{layout.Bolts} × M{F(a.BoltDiameter)} (d<sub>b</sub> = {F(a.BoltDiameter)} mm), {H(DescribedEnumConverter.Text(a.Grade))}, threads {(a.ThreadsExcluded ? "excluded (X)" : "included (N)")}; rows {H(a.BoltRows.Trim())}";
            // An empty spacing entry means the layout places the rows itself, which the text
            // describes as 50 mm from the flanges.
            string spacing = a.BoltRowSpacing.Trim().Length > 0 ? ", spacing " + H(a.BoltRowSpacing.Trim()) : " (automatic: 50 mm from the flanges)";
            Row(sb, "Bolts", string.Concat(bolts, spacing, ", pitch in the row g = ", H(a.BoltRowPitch.Trim()), " mm"));

            // The stiffener row appears only when at least one flange or web stiffener is
            // requested.
            if (a.FlangeRibs + a.WebRibs > 0)
            {
                // Where flange stiffeners sit comes from the layout flags, not from the count. A
                // positive count with neither flag set reads "none (no extension)".
                string flangeRibs = a.FlangeRibs <= 0 ? ""
                    : $"{a.FlangeRibs} flange stiffener(s) per flange, "
                      + (layout.RibTop && layout.RibBottom ? "at both flanges"
                          : layout.RibTop ? "at the top flange"
                          : layout.RibBottom ? "at the bottom flange"
                          : "none (no extension)")
                      + (c.Apex ? ", on both beams" : "");
                // The semicolon is added only when both kinds are present, so a single kind reads
                // without a stray separator.
                string separator = a.FlangeRibs > 0 && a.WebRibs > 0 ? "; " : "";
                string webRibs = a.WebRibs <= 0 ? "" : $"{a.WebRibs} web stiffener(s) per side";
                string ribs = $": L<sub>s</sub> = {F(a.RibLength)} mm long, t<sub>s</sub> = {F(a.RibThickness)} mm, fillets w<sub>s</sub> = {F(a.RibWeld)} mm both sides; F<sub>ys</sub> = {F(a.Fy)} MPa (the plate's steel)";
                Row(sb, "Stiffeners", flangeRibs + separator + webRibs + ribs);
            }

            // Flanges are fillet welded unless FlangesCjp says otherwise. The web follows its own
            // WebWeldKind, and one F_EXX applies to all welds.
            Row(sb, "Welds",
                (!a.FlangesCjp() ? "flanges: fillets w<sub>f</sub> = " + F(a.FlangeWeld) + " mm both faces" : "flanges: full penetration (CJP)")
                + (a.WebWeldKind == WeldKind.CJP ? "; web: full penetration (CJP)" : "; web: fillets w = " + F(a.Weld) + " mm both sides")
                + "; F<sub>EXX</sub> = " + F(a.Fexx) + " MPa");

            string continuity = !a.ContinuityPlates ? "no continuity plates"
                : $"continuity plates t<sub>cp</sub> = {F(a.ContinuityThickness)} mm, fillets w<sub>cp</sub> = {F(a.ContinuityWeld)} mm both faces";
            string doubler = a.DoublerThickness > 0d ? "; doubler plate t<sub>d</sub> = " + F(a.DoublerThickness) + " mm" : "; no doubler plate";
            // The column's yield strength is printed only when something is welded to the column,
            // meaning continuity plates or a doubler, and its material is known.
            string columnFy = columnSteel != null && (a.ContinuityPlates || a.DoublerThickness > 0d)
                ? " (the column's steel, F<sub>y</sub> = " + F(SteelMaterial.Of(columnSteel).Fy) + " MPa)" : "";
            Row(sb, "Column", continuity + doubler + columnFy);
        }
        else
        {
            string size;
            // The size text differs by type. A shear tab's width is LegBeam + EdgeH, so LegBeam 75
            // and EdgeH 40 give 115 × L × t, with a = 75 being the distance to the bolt line.
            if (angles)
                size = $"{(a.Angles == AngleCount.Double ? "2L" : "L")} {F(a.LegBeam)} × {F(a.LegColumn)} × {F(a.Thickness)} mm, L = {F(a.Length)} mm";
            else if (a.Type == ShearConnectionType.ShearTab)
                size = $"{F(a.LegBeam + a.EdgeH)} × {F(a.Length)} × {F(a.Thickness)} mm, a = {F(a.LegBeam)} mm";
            else
                size = $"{F(ConnectionDesigner.PlateWidth(a, b))} × {F(ConnectionDesigner.PlateLength(a, b))} × {F(a.Thickness)} mm (B × d × t: covers the beam end, welded all round)";
            Row(sb, angles ? "Angles" : "Plate", size);

            Row(sb, "Plate steel", $"F<sub>y</sub> = {F(a.Fy)} MPa, F<sub>u</sub> = {F(a.Fu)} MPa");

            // At least one bolt row is reported even if Rows is zero or negative. An end plate's
            // bolt group is centred on the beam depth, so no horizontal edge distance is shown for
            // it.
            string bolts = $"{Math.Max(1, a.Rows)} rows × M{F(a.BoltDiameter)}, {H(DescribedEnumConverter.Text(a.Grade))}, threads {(a.ThreadsExcluded ? "excluded (X)" : "included (N)")}; s = {F(a.Pitch)}, l<sub>ev</sub> = {F(ConnectionDesigner.PlateEdgeV(a, b))}"
                + (a.Type == ShearConnectionType.ShearEndPlate ? " (centred on the beam depth)" : ", l<sub>eh</sub> = " + F(a.EdgeH));
            // A shear tab has a single vertical bolt line, so its gage is left out.
            Row(sb, "Bolts", bolts + (a.Type != ShearConnectionType.ShearTab ? ", g = " + F(a.Gage) : "") + " mm");

            // The weld row is left out only for angles bolted on both sides, where nothing is
            // welded.
            if (!angles || a.BeamSide == AngleFastening.Welded || a.ColumnSide == AngleFastening.Welded)
            {
                // A shear tab with a CJP weld to the column shows matching filler metal instead of
                // a fillet size.
                string welds = a.Type == ShearConnectionType.ShearTab && a.ColumnWeldKind == WeldKind.CJP
                    ? "to the column: full penetration (CJP), matching filler metal (F<sub>EXX</sub> = " + F(a.Fexx) + " MPa)"
                    : $"fillet w = {F(a.Weld)} mm, F<sub>EXX</sub> = {F(a.Fexx)} MPa";
                Row(sb, "Welds", welds);
            }
            // An end plate bears directly on the beam end, so setback only applies to the other
            // types.
            if (a.Type != ShearConnectionType.ShearEndPlate) Row(sb, "Setback", F(a.Setback) + " mm");
        }
        sb.Append("</tbody></table>");

        // Extra information lines from the design sit under the data table, in the same grid
        // column.
        if (c.Info.Count > 0)
        {
            sb.Append("<ul class=\"info\">");
            foreach (string line in c.Info) sb.Append($"<li>{H(line)}</li>");
            sb.Append("</ul>");
        }
        sb.Append("</div><div>");
        // The sketch goes into the right-hand grid column, and only when beam dimensions are
        // known. A missing column section is passed as null, which simply drops the column
        // outline.
        if (b != null)
            sb.Append(a.Type == ShearConnectionType.MomentEndPlate
                ? MomentFront(a, b, c.ColumnSection != null ? ShapeData.From(c.ColumnSection, model.Units) : null)
                : Elevation(a, b));
        sb.Append("</div></div></section>");

        sb.Append($"<section><{heading}>{first + 1}  Detailed design</{heading}>");
        // An unsupported connection shows only the reason, with no checks table.
        if (!c.Supported)
        {
            sb.Append($"<p>{H(c.NotSupportedReason)}</p>");
        }
        else
        {
            sb.Append("<table><thead><tr><th>Check</th><th>Reference</th><th>Combination</th><th class=\"r\">Demand</th><th class=\"r\">Capacity</th><th class=\"r\">Ratio</th></tr></thead><tbody>");
            // A group header row is written each time the group differs from that of the previous
            // check. Checks of one group must therefore come one after another, or the header
            // repeats. A change back to null writes no header.
            string? group = null;
            foreach (var check in c.Checks)
            {
                bool hasCalc = check.Steps.Count > 0;
                if (check.Group != group)
                {
                    group = check.Group;
                    if (group != null) sb.Append($"<tr class=\"grp\"><td colspan=\"6\">{H(group)}</td></tr>");
                }
                // The governing mark is matched by reference, so only the exact check object
                // picked as governing is tagged, not another check that happens to be equal.
                string governs = ReferenceEquals(check, c.Governing)
                    ? " <span class=\"tag na\" style=\"background:#5b6b85\">governs</span>" : "";
                // The has-calc class removes the row's bottom border, so the calculation row that
                // follows reads as part of the same check.
                sb.Append($"<tr{(hasCalc ? " class=\"has-calc\"" : "")}><td{(check.Group != null ? " class=\"ingrp\"" : "")}><b>{H(check.Name)}</b>{governs}</td><td class=\"muted\">{H(check.Clause)}</td><td>{H(check.Combination)}</td>");
                // Informational checks show "info" in place of a ratio bar. Their ratio is not
                // displayed.
                sb.Append($"<td class=\"r\">{H(check.Demand)}</td><td class=\"r\">{H(check.Capacity)}</td><td class=\"r\">{(check.Informational ? "info" : DesignReport.Bar(check.Ratio))}</td></tr>");
                // The calculation steps take a row of their own spanning all 6 columns of the
                // table.
                if (hasCalc) sb.Append(DesignReport.CalcRow(check.Steps, 6, true));
            }
            sb.Append("</tbody></table>");
            if (c.Notes.Count > 0)
            {
                sb.Append("<ul class=\"notes\">");
                foreach (string note in c.Notes) sb.Append($"<li>{H(note)}</li>");
                sb.Append("</ul>");
            }
        }
        sb.Append("</section>");
    }

    /// <summary>Front view of a moment end plate: plate, beam section, stiffeners, bolts and dimensions.</summary>
    public static string MomentFront(BeamConnection p, ShapeData b, ShapeData? col)
    {
        // Computes the same layout as Body, so the sketch and the data table cannot disagree.
        var layout = ConnectionDesigner.MomentPlateLayout(p, b, out _);
        double colWidth = col != null ? col.B : layout.B;
        // The scale fits the wider of the plate and the column flange into 268 px, and the plate
        // height into 288 px. For B = 200, a 300 mm column and N = 600, k = min(0.893, 0.48) =
        // 0.48 px per mm.
        double k = Math.Min(268d / Math.Max(layout.B, colWidth), 288d / layout.N);
        // The centre of the 340 × 360 canvas. The plate is drawn around this point.
        double cx = 170d, cy = 180d;
        // The plate's mid-height is moved to cy, so a plate that extends on one side only still
        // sits centred in the canvas.
        double ym = (layout.Top + layout.Bottom) / 2d;
        Func<double, double> X = z => cx + z * k;
        // The vertical axis is flipped because SVG y grows downward, while layout y grows upward
        // from the beam axis.
        Func<double, double> Y = y => cy - (y - ym) * k;

        var sb = new StringBuilder();
        sb.Append($"<svg class=\"plan\" width=\"{F(340d)}\" height=\"{F(360d)}\" viewBox=\"0 0 {F(340d)} {F(360d)}\" xmlns=\"http://www.w3.org/2000/svg\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"11\">");
        // The dashed column flange runs 8 mm beyond the plate at each end (N + 16), so its outline
        // shows past the plate.
        if (col != null)
            sb.Append($"<rect x=\"{F(X(-colWidth / 2d))}\" y=\"{F(Y(layout.Top + 8d))}\" width=\"{F(colWidth * k)}\" height=\"{F((layout.N + 16d) * k)}\" fill=\"none\" stroke=\"#8a96a8\" stroke-dasharray=\"5 3\"/>");
        sb.Append($"<rect x=\"{F(X(-layout.B / 2d))}\" y=\"{F(Y(layout.Top))}\" width=\"{F(layout.B * k)}\" height=\"{F(layout.N * k)}\" fill=\"#e8edf4\" stroke=\"#4a5a75\" stroke-width=\"1.4\"/>");

        string steel = "fill=\"#9fb3cf\" stroke=\"#2c3e5c\" stroke-width=\"0.8\"";
        // The flanges are at least 1.5 px thick and the web at least 1 px, so thin parts stay
        // visible at small scales. The bottom flange's rectangle starts at −H/2 + Tf, because
        // rectangles are drawn from their top edge.
        sb.Append($"<rect x=\"{F(X(-b.B / 2d))}\" y=\"{F(Y(b.H / 2d))}\" width=\"{F(b.B * k)}\" height=\"{F(Math.Max(1.5, b.Tf * k))}\" {steel}/>");
        sb.Append($"<rect x=\"{F(X(-b.B / 2d))}\" y=\"{F(Y(-b.H / 2d + b.Tf))}\" width=\"{F(b.B * k)}\" height=\"{F(Math.Max(1.5, b.Tf * k))}\" {steel}/>");
        sb.Append($"<rect x=\"{F(X(-b.Tw / 2d))}\" y=\"{F(Y(b.H / 2d - b.Tf))}\" width=\"{F(Math.Max(1d, b.Tw * k))}\" height=\"{F((b.H - 2d * b.Tf) * k)}\" {steel}/>");

        // The stiffener thickness is raised to 1.5 px at the current scale (1.5 / k mm) when the
        // real thickness would draw thinner than that.
        double rib = Math.Max(p.RibThickness, 1.5 / k);
        // Flange stiffeners fill the plate extension beyond each flange, from Top down to the top
        // flange or from the bottom flange down to Bottom, and only on the sides the layout flags.
        foreach (double z in layout.FlangeRibZ)
            foreach (int side in new[] { 1, -1 })
                if (side > 0 ? layout.RibTop : layout.RibBottom)
                    sb.Append($"<rect x=\"{F(X(z - rib / 2d))}\" y=\"{F(Y(side > 0 ? layout.Top : -b.H / 2d))}\" width=\"{F(rib * k)}\" height=\"{F((side > 0 ? layout.Top - b.H / 2d : -b.H / 2d - layout.Bottom) * k)}\" fill=\"#7896c3\" stroke=\"#2c3e5c\" stroke-width=\"0.6\"/>");
        // Web stiffeners are drawn as horizontal bars across the full plate width, one at each
        // layout y.
        foreach (double y in layout.WebRibY)
            sb.Append($"<rect x=\"{F(X(-layout.B / 2d))}\" y=\"{F(Y(y + rib / 2d))}\" width=\"{F(layout.B * k)}\" height=\"{F(rib * k)}\" fill=\"#7896c3\" stroke=\"#2c3e5c\" stroke-width=\"0.6\"/>");
        // Each bolt hole is a circle with a radius of at least 2.5 px, so small bolts remain
        // visible.
        foreach (var row in layout.Rows)
            foreach (double z in row.Z)
                sb.Append($"<circle cx=\"{F(X(z))}\" cy=\"{F(Y(row.Y))}\" r=\"{F(Math.Max(2.5, p.BoltDiameter / 2d * k))}\" fill=\"#fff\" stroke=\"#c0392b\" stroke-width=\"1.4\"/>");

        // The width dimension sits 16 px below the plate. The height chain sits 14 px left of the
        // wider outline, so it clears the column.
        double dimY = Y(layout.Bottom) + 16d;
        double dimX = X(-Math.Max(layout.B, colWidth) / 2d) - 14d;
        sb.Append($"<line x1=\"{F(X(-layout.B / 2d))}\" y1=\"{F(dimY)}\" x2=\"{F(X(layout.B / 2d))}\" y2=\"{F(dimY)}\" stroke=\"#555\"/><text x=\"{F(cx)}\" y=\"{F(dimY + 13d)}\" text-anchor=\"middle\">B = {F(layout.B)}</text>");

        // Chains dimensions from the plate top through each bolt row to the plate bottom,
        // labelling each step from − to. With rows listed top down, Top 300, rows at 250 and 150,
        // and Bottom −300 give 50, 100 and 450.
        double from = layout.Top;
        var stops = new List<double>();
        foreach (var row in layout.Rows) stops.Add(row.Y);
        stops.Add(layout.Bottom);
        foreach (double to in stops)
        {
            double mid = (from + to) / 2d;
            sb.Append($"<line x1=\"{F(dimX)}\" y1=\"{F(Y(from))}\" x2=\"{F(dimX)}\" y2=\"{F(Y(to))}\" stroke=\"#555\"/><line x1=\"{F(dimX - 3d)}\" y1=\"{F(Y(to))}\" x2=\"{F(dimX + 3d)}\" y2=\"{F(Y(to))}\" stroke=\"#555\"/>");
            sb.Append($"<text x=\"{F(dimX - 4d)}\" y=\"{F(Y(mid) + 4d)}\" text-anchor=\"end\" font-size=\"10\">{F(from - to)}</text>");
            from = to;
        }
        // A note in the top right gives the plate height, and the column flange width when a
        // column is drawn.
        sb.Append($"<text x=\"{F(334d)}\" y=\"14\" text-anchor=\"end\" fill=\"#666\">N = {F(layout.N)}{(col != null ? "; column flange bf = " + F(colWidth) + " (dashed)" : "")}</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>Side elevation of a shear connection: column face, beam end, plate or angles, bolts and welds.</summary>
    public static string Elevation(BeamConnection p, ShapeData b)
    {
        bool endPlate = p.Type == ShearConnectionType.ShearEndPlate;
        // The horizontal extent shown is the connecting part's width plus half a beam depth of
        // beam. The column stub is 0.2 H wide.
        double reach = (endPlate ? p.Thickness : p.LegBeam + (p.Type == ShearConnectionType.ShearTab ? p.EdgeH : 0d)) + 0.5 * b.H;
        double column = 0.2 * b.H;
        // The scale fits column plus reach into 260 px and 1.08 H into 220 px. For a shear tab
        // with H = 400, LegBeam 75 and EdgeH 40, reach = 315 and column = 80, so k = min(0.658,
        // 0.509) = 0.509.
        double k = Math.Min(260d / (reach + column), 220d / (b.H * 1.08));
        // x = 0 is the column face. The column stub lies to its left, starting 40 px from the
        // canvas edge.
        double x0 = 40d + column * k;
        double cy = 150d;
        Func<double, double> X = x => x0 + x * k;
        Func<double, double> Y = y => cy - y * k;

        var sb = new StringBuilder();
        sb.Append($"<svg class=\"plan\" width=\"{F(340d)}\" height=\"{F(300d)}\" viewBox=\"0 0 {F(340d)} {F(300d)}\" xmlns=\"http://www.w3.org/2000/svg\" font-family=\"Segoe UI, Arial, sans-serif\" font-size=\"11\">");
        // The column is drawn 8% taller than the beam (0.54 H on each side of the axis), so it
        // reads as the continuous member.
        double half = b.H * 0.54;
        sb.Append($"<rect x=\"{F(X(-column))}\" y=\"{F(Y(half))}\" width=\"{F(column * k)}\" height=\"{F(2d * half * k)}\" fill=\"#c9d5e6\" stroke=\"#2c3e5c\"/>");
        // A beam welded to an end plate starts at the plate's back face. Otherwise it starts after
        // the setback gap from the column face.
        double start = endPlate ? p.Thickness : p.Setback;
        sb.Append($"<rect x=\"{F(X(start))}\" y=\"{F(Y(b.H / 2d))}\" width=\"{F((reach - start) * k)}\" height=\"{F(b.H * k)}\" fill=\"#eef1f6\" stroke=\"#2c3e5c\"/>");
        sb.Append($"<rect x=\"{F(X(start))}\" y=\"{F(Y(b.H / 2d))}\" width=\"{F((reach - start) * k)}\" height=\"{F(Math.Max(1.5, b.Tf * k))}\" fill=\"#9fb3cf\"/>");
        sb.Append($"<rect x=\"{F(X(start))}\" y=\"{F(Y(-b.H / 2d + b.Tf))}\" width=\"{F((reach - start) * k)}\" height=\"{F(Math.Max(1.5, b.Tf * k))}\" fill=\"#9fb3cf\"/>");

        double length = ConnectionDesigner.PlateLength(p, b);
        double edgeV = ConnectionDesigner.PlateEdgeV(p, b);
        double width = p.Type == ShearConnectionType.DoubleAngle ? p.LegBeam
            : p.Type == ShearConnectionType.ShearTab ? p.LegBeam + p.EdgeH : p.Thickness;
        // The plate or angle leg is drawn from the column face, centred on the beam axis, with the
        // length PlateLength gives.
        sb.Append($"<rect x=\"{F(X(0d))}\" y=\"{F(Y(length / 2d))}\" width=\"{F(width * k)}\" height=\"{F(length * k)}\" fill=\"#cddaee\" stroke=\"#2c3e5c\" stroke-width=\"1.3\"/>");

        int rows = Math.Max(1, p.Rows);
        // Bolts through the beam web show as circles. Bolts into the column are seen side-on and
        // are drawn as lines through the column face.
        bool boltedToBeam = p.Type == ShearConnectionType.ShearTab
            || p.Type == ShearConnectionType.DoubleAngle && p.BeamSide == AngleFastening.Bolted;
        bool boltedToColumn = endPlate
            || p.Type == ShearConnectionType.DoubleAngle && p.ColumnSide == AngleFastening.Bolted;
        // On a shear tab the bolt line is LegBeam from the column face, with EdgeH beyond it. For
        // angles it sits EdgeH back from the leg's toe.
        double boltX = p.Type == ShearConnectionType.ShearTab ? p.LegBeam : p.LegBeam - p.EdgeH;
        double radius = Math.Max(2.5, p.BoltDiameter / 2d * k);
        for (int i = 0; i < rows; i++)
        {
            // The top row lies edgeV below the plate's top edge, and each later row one pitch
            // lower. With length 230, edgeV 40 and pitch 75, three rows sit at y = 75, 0 and −75.
            double y = length / 2d - edgeV - i * p.Pitch;
            if (boltedToBeam)
                sb.Append($"<circle cx=\"{F(X(boltX))}\" cy=\"{F(Y(y))}\" r=\"{F(radius)}\" fill=\"#fff\" stroke=\"#c0392b\" stroke-width=\"1.4\"/>");
            if (boltedToColumn)
                sb.Append($"<line x1=\"{F(X(-column * 0.5))}\" y1=\"{F(Y(y))}\" x2=\"{F(X(p.Thickness) + 4d)}\" y2=\"{F(Y(y))}\" stroke=\"#c0392b\" stroke-width=\"2\"/>");
        }

        string weld = "stroke=\"#333\" stroke-width=\"3\"";
        // A column-side weld runs along the column face for shear tabs and for angles welded to
        // the column.
        if (p.Type == ShearConnectionType.ShearTab || p.Type == ShearConnectionType.DoubleAngle && p.ColumnSide == AngleFastening.Welded)
            sb.Append($"<line x1=\"{F(X(0d) + 1.5)}\" y1=\"{F(Y(length / 2d))}\" x2=\"{F(X(0d) + 1.5)}\" y2=\"{F(Y(-length / 2d))}\" {weld}/>");
        // Angles welded to the beam get their weld at the toe of the beam leg.
        if (p.Type == ShearConnectionType.DoubleAngle && p.BeamSide == AngleFastening.Welded)
            sb.Append($"<line x1=\"{F(X(p.LegBeam))}\" y1=\"{F(Y(length / 2d))}\" x2=\"{F(X(p.LegBeam))}\" y2=\"{F(Y(-length / 2d))}\" {weld}/>");
        // An end plate's weld to the beam is drawn on the plate's beam-side face.
        if (endPlate)
            sb.Append($"<line x1=\"{F(X(p.Thickness) + 1.5)}\" y1=\"{F(Y(length / 2d))}\" x2=\"{F(X(p.Thickness) + 1.5)}\" y2=\"{F(Y(-length / 2d))}\" {weld}/>");

        // The length dimension sits 10 px past the drawn end of the beam.
        double dimX = X(reach) + 10d;
        sb.Append($"<line x1=\"{F(dimX)}\" y1=\"{F(Y(length / 2d))}\" x2=\"{F(dimX)}\" y2=\"{F(Y(-length / 2d))}\" stroke=\"#555\"/><text x=\"{F(dimX + 4d)}\" y=\"{F(cy + 4d)}\">L = {F(length)}</text>");
        sb.Append($"<text x=\"{F(170d)}\" y=\"{F(292d)}\" text-anchor=\"middle\" fill=\"#666\">{rows} rows, s = {F(p.Pitch)}, lev = {F(edgeV)} mm</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Writes one label and value row. The label is not encoded and the value is taken as ready
    /// HTML, so callers must pass any free text through H first.
    /// </summary>
    private static void Row(StringBuilder sb, string name, string valueHtml)
    {
        sb.Append($"<tr><th style=\"width:30%\">{name}</th><td>{valueHtml}</td></tr>");
    }
}
