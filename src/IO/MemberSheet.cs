/*
 * Turns one member's model data and its last design results into a single HTML page built in a
 * StringBuilder. Build writes the page in order: a heading with the verdict, the member, section
 * and material tables beside a section sketch, the design settings, the envelope diagrams, and the
 * check table. Diagrams reads every chosen analysis, samples each force component at 61 fixed
 * stations and keeps the largest and smallest value at each station. It then hands each envelope
 * as a Curve to Diagram, which draws it as inline SVG. SectionSvg draws the section outline the
 * same way, so the page needs no image files. The helpers at the end format numbers with the
 * invariant culture, so decimals stay dots in SVG attributes and in numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.IO
{
    /// <summary>
    /// One self-contained HTML sheet of a single member – properties, section, the design parameters,
    /// every design check with its steps, and the internal-force and deformation diagrams (vector
    /// graphics, printable). There is no editing here – the sheet only documents the design.
    /// </summary>
    public static class MemberSheet
    {
        /// <summary>
        /// Styling for the member's own page – the per-case diagram figures and the section sketch, added
        /// to the calc document's look. Self-contained: no external resources, so the page works offline
        /// and prints cleanly.
        /// </summary>
        private const string Css = @"
.diag{margin:6px 0 2px}.diag svg{display:block;border:1px solid var(--line);border-radius:6px;background:#fff}
.secsvg{display:block;margin:4px 0 6px;border:1px solid var(--line);border-radius:6px;background:#fff}
th sub,td sub{font-size:.75em}
";

        /// <summary>
        /// Used for every number written into SVG coordinates and dates, so the output does not
        /// depend on the machine's regional settings.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Null-safe HTML encoding: null becomes an empty string. Every model-supplied name passes
        /// through here before it reaches the page.
        /// </summary>
        private static string H(string s) { return WebUtility.HtmlEncode(s ?? ""); }

        /// <summary>
        /// Defaults to four significant figures, which matches how the design checks print their
        /// numbers.
        /// </summary>
        private static string Num(double v, int sig = 4) { return DesignFormat.Num(v, sig); }

        /// <summary>The complete member sheet (self-contained HTML, viewport-aware, printable by the shared calc style).</summary>
        public static string Build(DrawingModel model, DesignResults d, Member m, string title)
        {
            // Model-unit factors: LengthToMm and ForceToN convert the model's own units to the N
            // and mm that the sheet's formatters expect.
            var u = model.Units;
            var fmt = new DesignFormat(DisplayUnits.Shown);
            // Null when no design has run (d is null). Later sections check md for null to choose
            // between a message and the results.
            var md = d?.Of(m);
            var sec = model.GetSection(m.SectionId);
            // A tapered section varies along the member, so its properties are read at position
            // 0.0, the start end. A prismatic section is used as it is.
            var midSec = sec != null && sec.IsTapered ? model.SectionAt(m, 0.0) : sec; // tapered: the start section
            var mat = DesignEngine.DesignMaterialOf(model, m);
            // Dimension data in mm for the section tables and properties. It stays null when the
            // member has no section, which switches the property table to the fallback branch.
            var sd = midSec != null ? ShapeData.From(midSec, u) : null;
            // Diagram positions are in mm. For example, a 6 m member in metre units gives Lmm =
            // 6000, and the 61 stations then fall 100 mm apart.
            double Lmm = m.Length * u.LengthToMm;                              // every diagram spans the whole member (its segments concatenated)
            var sb = new StringBuilder(32 * 1024);
            // The shared calc-document stylesheet comes first and this sheet's own Css last, so
            // the diagram and sketch rules are added after it.
            sb.Append("<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\">" +
                      "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">" +
                      $"<title>Member {m.Id} – {H(title)}</title><style>" +
                      "\n:root{--ink:#1d2433;--muted:#5d6779;--line:#dfe3ea;--ok:#1f8a4c;--bad:#c62828;--accent:#2457c5}\n*{box-sizing:border-box}body{margin:0;background:#f4f6f9;color:var(--ink);font:15px/1.5 'Segoe UI',system-ui,-apple-system,sans-serif}\nmain{max-width:1180px;margin:0 auto;padding:32px 28px 60px;background:#fff;min-height:100vh}\nh1{font-size:30px;margin:0 0 4px;letter-spacing:-.01em}.who{margin:2px 0 6px;font-size:16px}h2{font-size:21px;margin:42px 0 12px;padding-bottom:6px;border-bottom:2px solid var(--ink)}\nh3{font-size:16px;margin:26px 0 6px}.sub,.muted{color:var(--muted)}.sub{margin:0 0 18px}\n.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(190px,1fr));gap:12px;margin:12px 0}\n.card{border:1px solid var(--line);border-radius:8px;padding:12px 14px;color:var(--muted);font-size:13px}.card .big{font-size:22px;font-weight:700;color:var(--ink)}\n.card.ok .big{color:var(--ok)}.card.bad .big{color:var(--bad)}.codes{font-size:14px}\ntable{width:100%;border-collapse:collapse;margin:8px 0 14px;font-size:14px}th,td{padding:6px 8px;border-bottom:1px solid var(--line);text-align:left;vertical-align:top}\nth{background:#f0f2f6;font-weight:600}.r{text-align:right;white-space:nowrap}.mono{font-family:Consolas,monospace}\n.tag{display:inline-block;padding:1px 8px;border-radius:10px;font-size:12px;font-weight:700;color:#fff}.tag.ok{background:var(--ok)}.tag.bad{background:var(--bad)}.tag.na{background:#8a93a3}\n.ratio{display:inline-flex;align-items:center;gap:8px;font-variant-numeric:tabular-nums}.ratio.bad{color:var(--bad);font-weight:700}\n.barbg{display:inline-block;width:70px;height:8px;background:#e8ebf0;border-radius:4px;overflow:hidden}.bar{display:block;height:100%}\nfigure{margin:12px 0}figure img{width:100%;border-radius:6px;border:1px solid #c9ced8;display:block}figcaption{font-size:13px;color:var(--muted);margin-top:4px}\n.grid2{display:grid;grid-template-columns:1fr 1fr;gap:14px}@media(max-width:800px){.grid2{grid-template-columns:1fr}}\narticle{border-top:1px solid var(--line);padding-top:4px}details summary{cursor:pointer;font-weight:600}\nul.steps{margin:6px 0 2px;padding-left:18px;font-size:14px;color:#333;line-height:1.95}ul.steps li{margin:1px 0}\n.steps i{font-family:'Cambria Math',Cambria,'Times New Roman',serif;font-size:1.06em}.steps sub,.steps sup{font-size:.72em;line-height:0}\n.steps .lbl{font-weight:600;color:var(--ink)}.steps .res{color:var(--ink)}.steps .ref{float:right;margin-left:1.5em;color:var(--muted);font-size:12.5px}\n.frac{display:inline-flex;flex-direction:column;vertical-align:middle;text-align:center;font-size:.88em;line-height:1.2;margin:0 .12em}.frac>span{padding:0 .15em}.frac>span:first-child{border-bottom:1px solid currentColor}\n.rad{display:inline-flex;align-items:stretch;vertical-align:middle;margin-left:.08em}.rad-sign{display:inline-block;width:.62em;min-height:1.1em;font-size:inherit;color:transparent;overflow:hidden;background:url(\"data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 10 20' preserveAspectRatio='none'%3E%3Cpath d='M0.5 12.5 L2.5 11.3 L5 19.4 L9.6 0.5 L10 0.5' fill='none' stroke='%23333' stroke-width='1.1' vector-effect='non-scaling-stroke' stroke-linejoin='round'/%3E%3C/svg%3E\") no-repeat;background-size:100% 100%}.rad-in{display:inline-flex;align-items:center;border-top:1.1px solid #333;padding:.08em .12em 0 .1em}\ntd.subchk{padding-left:26px}tr.chkgrp td{background:#eef2f8;font-weight:700;padding-top:8px}td.ingrp{padding-left:22px}tr.grp td{border-bottom:0;padding-bottom:2px}tr.has-calc td{border-bottom:0;padding-bottom:2px}tr.calc td{padding:0 8px 8px 22px}tr.calc summary{font-size:12.5px;color:var(--muted);cursor:pointer;width:max-content}\ntr.calc ul.steps{margin-top:2px}ul.info{font-size:14px;margin:6px 0}\nul.notes{font-size:13px;color:var(--muted)}div.group{border-left:3px solid #9fb3cf;padding-left:12px;margin:18px 0}p.group-note{margin:2px 0 4px;padding:6px 10px;background:#eef3fa;border-radius:4px;font-size:14px}li.warn{color:#a15c00}.disclaimer{margin-top:20px;padding:10px 14px;border-left:4px solid #e0a000;background:#fff8e6;font-size:13px}\na{color:var(--accent)}\n@media print{body{background:#fff}main{padding:0}details{display:block}details>summary{list-style:none}details:not([open]) ul.steps{display:block}h2{break-after:avoid}figure,article{break-inside:avoid}}\nul.steps li.hd{list-style:none;margin-left:-18px;margin-top:6px}ul.steps li.hd .lbl{font-weight:700}\nul.steps li.sub{margin-left:18px;list-style:disc}ul.steps li.sub2{margin-left:42px;list-style:circle}\nul.steps li.tbl{list-style:none;margin-left:18px}table.steptbl{width:auto;border-collapse:collapse;margin:2px 0 4px}\ntable.steptbl th,table.steptbl td{padding:0 18px 0 0;border:none;text-align:left;font-size:14px;line-height:1.5}table.steptbl th{background:none;font-weight:700}\n" +
                      Css + "</style></head><body><main>");

            // --- heading + capability summary ---
            string verdict = md == null ? ""
                : !md.Supported ? " <span class=\"tag na\">not designed</span>"
                : md.Passes ? " <span class=\"tag ok\">OK</span>" : " <span class=\"tag bad\">FAILS</span>";
            // The verdict has three states. It is empty when nothing was designed, "not designed"
            // for an unsupported member, and otherwise OK or FAILS from md.Passes.
            sb.Append($"<header><h1>Member {m.Id}{verdict}</h1>");
            // The design run's time is shown when results exist; otherwise the current time. The
            // format uses the invariant culture, so month names are always English.
            sb.Append($"<p class=\"sub\">{H(title)} · {(d != null ? d.Time : DateTime.Now).ToString("MMMM d, yyyy HH:mm", Inv)} · " +
                      $"SOLLAVIK.Frame 3D {AppInfo.Version}</p>");
            // The summary cards appear only for a supported design. The card colour follows
            // Passes, and a missing governing check shows a dash in place of the combination.
            if (md != null && md.Supported)
                sb.Append($"<div class=\"cards\"><div class=\"card {(md.Passes ? "ok" : "bad")}\"><div class=\"big\">{md.MaxRatio.ToString("0.000", Inv)}</div>" +
                          $"<div>highest ratio{(md.Governing != null ? " – " + H(md.Governing.Name) : "")}</div></div>" +
                          $"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(md.Governing != null ? md.Governing.Combination : "–")}</div><div>governing combination</div></div>" +
                          $"<div class=\"card\"><div class=\"big\" style=\"font-size:16px\">{H(md.Code)}</div><div>design code</div></div></div>");
            sb.Append("</header>");

            // 1 – the member and its properties
            sb.Append("<section><h2>1  Member details</h2><div class=\"grid2\"><div>");
            sb.Append("<table><tbody>");
            // The element type name is shown with the word "Element" stripped from it. Truss
            // members get a note because only their axial diagram is drawn later.
            Row(sb, "Member", $"{m.Id} – {H(m.Type.Replace("Element", ""))}" + (m.Kind == LineElementKind.Truss ? " (truss: axial force only)" : ""));
            Row(sb, "Nodes", $"{m.N1.Id} {H(Pt(m.N1.Position))} → {m.N2.Id} {H(Pt(m.N2.Position))}");
            Row(sb, "Length L", H(DisplayUnits.Text(m.Length, UnitKind.Length, "0.###")));
            Row(sb, "Section angle β", Num(m.BetaDeg) + "°");
            // An automatic role is resolved through DesignEngine.IsColumn and labelled with the
            // rule it used. An explicit role prints its enum name in lower case.
            Row(sb, "Role", H(m.DesignRole == MemberRole.Auto
                ? (DesignEngine.IsColumn(m) ? "column (auto: closer to vertical)" : "beam (auto: closer to horizontal)")
                : m.DesignRole.ToString().ToLowerInvariant()));
            if (m.Group != null && m.Group.Length > 0) Row(sb, "Group", H(m.Group));
            sb.Append("</tbody></table>");

            sb.Append($"<h3>Section: {H(sec?.Name ?? "–")}</h3>");
            // TaperedSection.Of is read twice, once for each end. A missing end section shows "?"
            // and leaves the rest of the row intact.
            if (sec != null && sec.IsTapered)
                sb.Append($"<p class=\"muted\">Tapered: {H(TaperedSection.Of(sec).TaperStart?.Name ?? "?")} → {H(TaperedSection.Of(sec).TaperEnd?.Name ?? "?")}; " +
                          "the properties below are those of the start section.</p>");
            if (midSec != null)
            {
                sb.Append("<table><tbody>");
                // A non-null cold-formed geometry changes the Shape label and adds the h × b × t
                // row below it. Library sections and user-defined sections are told apart by
                // Table.Custom.
                var cf = ColdFormedGeometry.From(midSec, u);
                Row(sb, "Shape", (cf != null ? H("Cold-formed " + cf.KindName) : H(Section.ShapeName(midSec.Shape))) +
                    (midSec.Table != null
                        ? (midSec.Table.Custom ? " <span class=\"muted\">(cold-formed, user-defined: properties computed from the dimensions)</span>"
                                               : " <span class=\"muted\">(library: published properties)</span>")
                        : ""));
                // The double-angle leg note appears only when the legs differ: |h − b| > 1e-9.
                // With equal legs, "short" and "long" would mean the same thing.
                if (midSec.IsBuiltUp) Row(sb, "Arrangement", H(Section.ArrangementText(midSec.Arrangement) + ", gusset " + DisplayUnits.Text(midSec.Gap, UnitKind.Length, "0.###") +
                    (midSec.Arrangement == SectionArrangement.Star ? StarRadii(midSec) : "") +
                    (midSec.Shape == SectionShape.Angle && Math.Abs(Section.HOf(midSec) - Section.BOf(midSec)) > 1e-9
                        ? (midSec.ShortLegsBackToBack ? "; short legs" : "; long legs") + " against the gusset" : "")));
                if (cf != null)
                    Row(sb, "h × b × t" + (cf.HasLips ? ", lip" : "") + (cf.IsDouble ? " (each C)" : ""),
                        $"{DesignFormat.MmNum(cf.H)} × {DesignFormat.MmNum(cf.B)} × {DesignFormat.MmNum(cf.T)} {LenUnit}" +
                        (cf.HasLips ? ", " + DesignFormat.MmNum(cf.D) + " " + LenUnit : ""));
                if (sd != null)
                {
                    // A built-up section lists the dimensions of one piece, read from Piece(). A
                    // General shape passes null, so Dims returns "" and the Dimensions row is left
                    // out.
                    string dims = midSec.IsBuiltUp
                        ? Dims(midSec.Shape, midSec.Shape == SectionShape.General ? null : ShapeData.From(midSec.Piece(), u))
                        : Dims(midSec.Shape, sd);
                    if (midSec.IsBuiltUp && dims.Length > 0) dims += " (each piece)";
                    if (dims.Length > 0) Row(sb, "Dimensions", dims);
                    // FlangedSection is only consulted for Wide and Channel shapes, the two whose
                    // fabrication (welded or rolled) is shown.
                    if (midSec.Shape == SectionShape.WideFlange || midSec.Shape == SectionShape.Channel)
                        Row(sb, "Fabrication", FlangedSection.Of(midSec).IsWelded ? "welded (built-up)" : "hot-rolled");
                    // The power passed to Prop picks the unit exponent. For example, area is mm²,
                    // inertia and J are mm⁴, section moduli are mm³, and warping Cw is mm⁶.
                    Row(sb, "A", Prop(sd.A, 2));
                    Row(sb, "I<sub>x</sub> / I<sub>y</sub> (major / minor)", Prop(sd.Ix, 4) + " / " + Prop(sd.Iy, 4));
                    Row(sb, "S<sub>x</sub> / S<sub>y</sub> (elastic)", Prop(sd.Sx, 3) + " / " + Prop(sd.Sy, 3));
                    Row(sb, "Z<sub>x</sub> / Z<sub>y</sub> (plastic)", Prop(sd.Zx, 3) + " / " + Prop(sd.Zy, 3));
                    Row(sb, "r<sub>x</sub> / r<sub>y</sub>", $"{DesignFormat.MmNum(sd.Rx)} / {DesignFormat.MmNum(sd.Ry)} {LenUnit}");
                    Row(sb, "J", Prop(sd.J, 4));
                    // The warping constant is printed only when it is positive, so a zero value
                    // adds no row.
                    if (sd.Cw > 0) Row(sb, "C<sub>w</sub>", Prop(sd.Cw, 6));
                }
                else
                {
                    // Without ShapeData, the raw Properties are still in model units and are
                    // scaled here. Area takes L², inertia takes L²·L². For example, with metres
                    // (LengthToMm 1000), A = 0.01 becomes 10 000 mm².
                    var p = midSec.Properties; double L2 = u.LengthToMm * u.LengthToMm;
                    Row(sb, "A", Prop(p.A * L2, 2));
                    Row(sb, "I<sub>x</sub> / I<sub>y</sub>", Prop(p.Ix * L2 * L2, 4) + " / " + Prop(p.Iy * L2 * L2, 4));
                }
                sb.Append("</tbody></table>");
            }
            sb.Append("</div><div>");
            // The sketch sits in the right-hand column of the grid, above the material table.
            // SectionSvg returns "" when the outline cannot be drawn, so the column then holds
            // only the material.
            if (midSec != null) sb.Append(SectionSvg(midSec));
            sb.Append($"<h3>Material: {H(mat?.Name ?? "–")}</h3>");
            if (mat != null)
            {
                sb.Append("<table><tbody>");
                Row(sb, "Type", H(mat.Type.ToString()) + (mat.Grade.Length > 0 ? " – " + H(mat.Grade) : ""));
                // E is turned from model force per length² into N/mm². For example, 2e8 kN/m²
                // (ForceToN 1000, LengthToMm 1000) becomes 2e8·1000/1e6 = 200 000.
                double eP = mat.E * u.ForceToN / (u.LengthToMm * u.LengthToMm);   // same units as the cards
                Row(sb, "E", H(DesignFormat.Stress(eP)));
                // G is derived here, not read from the material: E/(2(1+ν)). For example, 200 000
                // with ν = 0.3 gives about 76 923.
                Row(sb, "ν / G", Num(mat.Nu, 3) + " / " + H(DesignFormat.Stress(eP / (2 * (1 + mat.Nu)))));
                Row(sb, "Unit weight", H(DisplayUnits.Text(mat.UnitWeight, UnitKind.UnitWeight, "0.###")));
                // Each design value comes as a tuple of label, value and stress flag. The switch
                // prints bools as yes/no and doubles as a stress or a plain number. Any other
                // value uses invariant-culture text.
                foreach (var (label, val, isStress) in mat.DesignValues())
                {
                    string txt = val switch
                    {
                        bool bv => bv ? "yes" : "no",
                        double dv => isStress ? DesignFormat.Stress(dv) : Num(dv),
                        _ => Convert.ToString(val, Inv)
                    };
                    Row(sb, H(label), H(txt));
                }
                sb.Append("</tbody></table>");
            }
            sb.Append("</div></div></section>");

            // 2 – design parameters
            sb.Append("<section><h2>2  Design code and parameters</h2><table><tbody>");
            // The steel method note is added only for steel materials. Other materials show the
            // code alone.
            Row(sb, "Design code", H(md != null && md.Code != null ? md.Code : "–") +
                (mat != null && mat.Type == MaterialType.Steel
                    ? $" <span class=\"muted\">(steel: {(model.SteelMethod == SteelDesignMethod.Asd ? "ASD, the ASD combinations" : "LRFD, the strength combinations")})</span>"
                    : ""));
            if (d != null) Row(sb, "Design analysis", H(DesignEngine.MethodTitle(model, d.Method)));
            Row(sb, "Designed", m.Designed ? "yes" : "no – left out (Design parameters)");
            // A DesignLx of zero or less means no length was entered, and the effective length is
            // the member's own length, as the suffix states.
            Row(sb, "K<sub>x</sub> · L<sub>x</sub> (major axis buckling)", Num(m.DesignKx) + " × " + H(DisplayUnits.Text(m.EffLx, UnitKind.Length, "0.###")) + (m.DesignLx > 0 ? "" : " (member length)"));
            Row(sb, "K<sub>y</sub> · L<sub>y</sub> (minor axis buckling)", Num(m.DesignKy) + " × " + H(DisplayUnits.Text(m.EffLy, UnitKind.Length, "0.###")) + (m.DesignLy > 0 ? "" : " (member length)"));
            // When no Lb is given, the displayed note says it equals L_y.
            Row(sb, "L<sub>b</sub> (lateral-torsional buckling)", H(DisplayUnits.Text(m.EffLb, UnitKind.Length, "0.###")) + (m.DesignLb > 0 ? "" : " (= L<sub>y</sub>)"));
            // A Cb or Cm of zero or less is shown as derived per combination rather than as a
            // number.
            Row(sb, "C<sub>b</sub>", m.DesignCb > 0 ? Num(m.DesignCb) : "from the moment diagram of each combination");
            Row(sb, "C<sub>m</sub>", m.DesignCm > 0 ? Num(m.DesignCm) : "from the end moments");
            // The pair (1, 1) is shown as the no-holes case. Any other combination prints both
            // numbers.
            Row(sb, "A<sub>n</sub>/A<sub>g</sub>, U", m.DesignNetRatio == 1 && m.DesignU == 1 ? "1, 1 (no holes)" : Num(m.DesignNetRatio) + ", " + Num(m.DesignU));
            Row(sb, "Drift limits (columns)", $"H/{Num(m.DriftLimitWind)} wind, H/{Num(m.DriftLimitSeismic)} seismic");
            Row(sb, "Deflection limits", $"L/{Num(m.DeflectionLimit)} total, L/{Num(m.LiveDeflectionLimit)} live" +
                ((m.DeflectionLengthZ > 0 || m.DeflectionLengthY > 0)
                    ? $"; L given: LDefZ = {(m.DeflectionLengthZ > 0 ? DisplayUnits.Text(m.DeflectionLengthZ, UnitKind.Length, "0.##") : "auto")}, LDefY = {(m.DeflectionLengthY > 0 ? DisplayUnits.Text(m.DeflectionLengthY, UnitKind.Length, "0.##") : "auto")}"
                    : "; L: automatic spans") + (m.DeflectionRelative ? "; Δ relative to the chord" : "; Δ = total deflection"));
            if (d != null)
            {
                // Strength sets are split by DesignEngine.IsAsd into ASD and LRFD counts. Service
                // sets are counted directly.
                int strengthN = 0, asdN = 0, serviceN = d.ServiceSets.Count;
                foreach (var r in d.StrengthSets) { if (DesignEngine.IsAsd(r)) asdN++; else strengthN++; }
                Row(sb, "Design analyses", $"{strengthN} strength (LRFD)" +
                    (asdN > 0 ? $", {asdN} ASD ({(DesignEngine.AnalysisAlpha(model) == 1.0 ? "at the working loads" : "at 1.6 × the loads")})" : "") +
                    $", {serviceN} service");
            }
            sb.Append("</tbody></table>");
            // Info lines pass through StepHtml.Plain rather than H, so they keep the formatting
            // the step renderer allows.
            if (md != null && md.Info.Count > 0)
            {
                sb.Append("<ul class=\"info\">");
                foreach (var s in md.Info) sb.Append($"<li>{StepHtml.Plain(s)}</li>");
                sb.Append("</ul>");
            }
            sb.Append("</section>");

            // 3 – the member's own forces and deformations
            sb.Append("<section><h2>3  Member results</h2>");
            // Without results the diagrams are skipped entirely and a prompt to run the check is
            // shown instead.
            if (d == null) sb.Append("<p>Run Design → Check (F6) to see the results.</p>");
            else Diagrams(sb, model, d, m, mat, u, fmt, Lmm);
            sb.Append("</section>");

            // 4 – the design, every check with its steps (the Results panel's tree, write-up style)
            sb.Append("<section><h2>4  Detailed design</h2>");
            // Three outcomes: no results gives a prompt, an unsupported member shows its reason,
            // and otherwise the full check table is written.
            if (md == null) sb.Append("<p>Run Design → Check (F6) to see the design of this member.</p>");
            else if (!md.Supported) sb.Append($"<p>{H(md.NotSupportedReason)}</p>");
            else
            {
                sb.Append("<table><thead><tr><th>Check</th><th>Reference</th><th>Combination</th><th class=\"r\">Demand</th>" +
                          "<th class=\"r\">Capacity</th><th class=\"r\">Ratio</th></tr></thead><tbody>");
                // GroupChecks interleaves banner entries (Check null) with checks, in the order
                // the table rows appear.
                foreach (var g in DesignReport.GroupChecks(md.Checks))
                {
                    if (g.Check == null) // a group banner – a direction, pair, point or combination pass
                    {
                        // A banner spans all six columns, and its row style drops the bottom
                        // border so it reads as a heading for the rows below.
                        sb.Append($"<tr class=\"grp\"><td colspan=\"6\"><b>{H(g.Label)}</b></td></tr>");
                        continue;
                    }
                    var c = g.Check;
                    bool hasCalc = c.Steps.Count > 0;
                    // The governing check is flagged inside the label cell. Rows with steps get
                    // the has-calc class, which removes their border so the calc row below joins
                    // them.
                    sb.Append($"<tr{(hasCalc ? " class=\"has-calc\"" : "")}>{DesignReport.CheckLabelCell(g, c == md.Governing)}<td class=\"muted\">{H(c.Clause)}</td>" +
                              $"<td>{H(c.Combination)}</td>" +
                              $"<td class=\"r\">{H(c.Demand)}</td><td class=\"r\">{H(c.Capacity)}</td>" +
                              $"<td class=\"r\">{(c.Informational ? "info" : DesignReport.Bar(c.Ratio))}</td></tr>");
                    // The calc row spans the table's six columns, so its column count must match
                    // the header written above.
                    if (hasCalc) sb.Append(DesignReport.CalcRow(c.Steps, 6, true));
                }
                sb.Append("</tbody></table>");
                if (md.Notes.Count > 0)
                {
                    sb.Append("<ul class=\"notes\">");
                    foreach (var n in md.Notes) sb.Append($"<li>{StepHtml.Plain(n)}</li>");
                    sb.Append("</ul>");
                }
            }
            sb.Append("</section>");

            // The product name is HTML-encoded like any other text before it goes into the
            // disclaimer.
            sb.Append($"<p class=\"disclaimer\">{H("SOLLAVIK.Frame 3D")} – the member sheet shows the results of the last design; check the input and the results before using them.</p>");
            sb.Append("</main></body></html>");
            return sb.ToString();
        }

        /// <summary>Internal-force and deformation diagrams of one member: the envelopes of every design
        /// analysis's forces and of the deformations drawn along it (in local axes), with the extremes and
        /// their positions called out. An ASD steel member gets its ASD analyses, scaled like the checks;
        /// every other member gets its strength analyses.</summary>
        private static void Diagrams(StringBuilder sb, DrawingModel model, DesignResults d, Member m, Material mat,
                                     UnitSystem u, DesignFormat fmt, double Lmm)
        {
            // 61 stations split the member into 60 equal steps with both ends included. Every
            // analysis is resampled onto these same positions so their values can be compared
            // point by point.
            var xs = new double[61]; for (int i = 0; i <= 60; i++) xs[i] = Lmm * i / 60.0;   // 60 steps, ends included

            // An ASD steel member is designed ASD – the diagrams must show those forces, scaled like the
            // checks; other members, and LRFD steel, are checked at their strength analyses.
            bool asdDesign = mat != null && mat.Type == MaterialType.Steel && DesignEngine.SteelAsd(model);
            // For an ASD design the forces are divided by the analysis factor. For example, α =
            // 1.6 gives a scale of 0.625; with α = 1 they are unchanged.
            double scale = asdDesign ? 1.0 / DesignEngine.AnalysisAlpha(model) : 1.0;
            var sets = new List<AnalysisResult>();
            // Only analyses of the matching kind are kept: ASD analyses for an ASD steel member,
            // non-ASD ones for everything else.
            foreach (var r in d.StrengthSets) if (DesignEngine.IsAsd(r) == asdDesign) sets.Add(r);

            // For each component: per-curve maxima and minima along the member (N N, V N, M N·mm, T N·mm)
            var xo = new double[][] { NewSeries(61, double.NegativeInfinity), NewSeries(61, double.NegativeInfinity),
                                      NewSeries(61, double.NegativeInfinity), NewSeries(61, double.NegativeInfinity),
                                      NewSeries(61, double.NegativeInfinity), NewSeries(61, double.NegativeInfinity) };
            // The maxima start at −∞ and the minima at +∞, so the first sampled value always
            // replaces them. The six rows, in order, hold N, Vy, Mz, Vz, My and T.
            var xl = new double[][] { NewSeries(61, double.PositiveInfinity), NewSeries(61, double.PositiveInfinity),
                                      NewSeries(61, double.PositiveInfinity), NewSeries(61, double.PositiveInfinity),
                                      NewSeries(61, double.PositiveInfinity), NewSeries(61, double.PositiveInfinity) };
            // n counts every force set read, not every analysis. It decides below whether any
            // diagram can be drawn.
            int n = 0;
            foreach (var r in sets)
            {
                // One analysis can give several force sets for this member. Each one is scaled and
                // then sampled on its own.
                foreach (var f in MemberForces.AllFrom(r, m, u))
                {
                    f.Scale(scale);
                    var arrays = new[] { f.N, f.V, f.M, f.Vo, f.Mo, f.T };
                    for (int a = 0; a < 6; a++)
                        for (int i = 0; i <= 60; i++)
                        {
                            // Each component is interpolated at the shared stations, so force sets
                            // sampled at different points still combine into one envelope.
                            double v = Interp(f.X, arrays[a], xs[i]);
                            if (v > xo[a][i]) xo[a][i] = v;
                            if (v < xl[a][i]) xl[a][i] = v;
                        }
                    n++;
                }
            }

            // Deformations (mm, in local y/z – the frame the deflection check uses): the service
            // combinations when there are any, else the analyses being designed.
            var serviceSets = new List<AnalysisResult>(d.ServiceSets);
            // Deformations come from the service sets when there are any. Otherwise they reuse the
            // design sets chosen above, and the caption and notes say which was used.
            bool service = serviceSets.Count > 0;
            if (!service) serviceSets = sets;
            var dyo = NewSeries(61, double.NegativeInfinity); var dyl = NewSeries(61, double.PositiveInfinity);
            var dzo = NewSeries(61, double.NegativeInfinity); var dzl = NewSeries(61, double.PositiveInfinity);
            foreach (var ra in serviceSets)
            {
                // A member can span several analysis elements. One that has no elements in an
                // analysis is skipped for that analysis.
                var elems = MemberForces.ElementsOf(ra, m); if (elems.Count == 0) continue;
                var xsL = new List<double>(); var dy = new List<double>(); var dz = new List<double>();
                double along = 0;
                foreach (var e in elems)
                {
                    // Each segment gives 13 stations at s = 0…L. A joint appears twice, as one
                    // segment's end and the next one's start, and Interp's zero-width guard
                    // handles the duplicate.
                    for (int k = 0; k <= 12; k++) // 12 steps along each segment – smooth curves
                    {
                        double s = e.L * k / 12.0;
                        var dl = e.Axes.ToLocal(e.DisplacementAt(s));  // displacement of the station, local axes
                        // The ASD scale applies only to an analysis that is itself ASD, so service
                        // and LRFD deformations are drawn unscaled.
                        double sc = DesignEngine.IsAsd(ra) ? scale : 1.0;  // same combination factors as the checks
                        xsL.Add((along + s) * u.LengthToMm);
                        dy.Add(dl.Y * u.LengthToMm * sc);
                        dz.Add(dl.Z * u.LengthToMm * sc);
                    }
                    along += e.L;
                }
                // Each analysis's deformation is resampled onto the 61 shared stations before
                // being merged into the y and z envelopes.
                for (int i = 0; i <= 60; i++)
                {
                    double vy = Interp(xsL, dy, xs[i]), vz = Interp(xsL, dz, xs[i]);
                    dyo[i] = Math.Max(dyo[i], vy); dyl[i] = Math.Min(dyl[i], vy);
                    dzo[i] = Math.Max(dzo[i], vz); dzl[i] = Math.Min(dzl[i], vz);
                }
            }
            // The check comes after the deformation pass but before any output. Without a single
            // force set, no diagram is drawn, only a message.
            if (n == 0) { sb.Append("<p>No design analysis of this member's combinations is available.</p>"); return; }
            sb.Append("<p class=\"muted\">Envelopes (largest and smallest value at each point) along the member, start node " + m.N1.Id + " on the left, end node " + m.N2.Id + " on the right; " +
                "forces of the " + n + " design analys" + (n == 1 ? "is" : "es") + " " +
                (asdDesign ? "of the " + (DesignEngine.AnalysisAlpha(model) == 1.0 ? "ASD combinations" : "ASD combinations (÷ 1.6)")
                           : "of the strength combinations") + ", " +
                "deformation of the " + (service ? "service" : "design") + " combinations. Signs: N tension +; local axes x (start → end), y, z.</p>");

            // These three delegates are created once and shared by every curve of their kind,
            // which is what lets them act as dictionary keys for grouping below.
            Func<double, string> atMmText = v => Num(v, 3) + " mm";
            Func<double, string> forceText = v => fmt.Force(v), momentText = v => fmt.Moment(v);
            var curves = new List<Curve>();
            // The station values stay at −∞ unless some service or design set had elements for
            // this member, so this test tells whether any deformation was found.
            if (dyo[0] > double.NegativeInfinity)    // one set (the design one) carries a deformation
            {
                curves.Add(new Curve { Title = "Deformation, local y", Max = dyo, Min = dyl, Text = atMmText, Color = "#6a3fb5",
                    Note = service ? "service combinations" : "design combinations" });
                curves.Add(new Curve { Title = "Deformation, local z", Max = dzo, Min = dzl, Text = atMmText, Color = "#6a3fb5",
                    Note = service ? "service combinations" : "design combinations" });
            }
            curves.Add(new Curve { Title = "Axial force N", Max = xo[0], Min = xl[0], Text = forceText, Color = "#1f7a3a" });
            // A truss member carries axial force only, so its shear, moment and torsion envelopes
            // are not drawn.
            if (m.Kind != LineElementKind.Truss)
            {
                curves.Add(new Curve { Title = "Shear Vy", Max = xo[1], Min = xl[1], Text = forceText, Color = "#1d5fbf" });
                curves.Add(new Curve { Title = "Bending moment Mz (major)", Max = xo[2], Min = xl[2], Text = momentText, Color = "#c0392b" });
                curves.Add(new Curve { Title = "Shear Vz", Max = xo[3], Min = xl[3], Text = forceText, Color = "#1d5fbf" });
                curves.Add(new Curve { Title = "Bending moment My (minor)", Max = xo[4], Min = xl[4], Text = momentText, Color = "#c0392b" });
                curves.Add(new Curve { Title = "Torsion T", Max = xo[5], Min = xl[5], Text = momentText, Color = "#b8860b" });
            }

            // Curves formatted alike (deformations, forces, moments) share one peak, so their nearly-zero
            // curves are drawn flat and marked negligible.
            var groupPeak = new Dictionary<Func<double, string>, double>();
            foreach (var cv in curves)
            {
                double local = Peak(cv);
                // A missing key leaves g at 0, so the first curve of a group sets that group's
                // peak.
                groupPeak.TryGetValue(cv.Text, out double g);
                groupPeak[cv.Text] = Math.Max(g, local);
            }
            // The group peak must be set before Diagram runs, since Diagram compares each curve
            // against it to decide whether the curve is negligible.
            foreach (var c in curves) { c.GroupPeak = groupPeak[c.Text]; sb.Append(Diagram(c, xs, Lmm, fmt)); }
        }

        /// <summary>Largest absolute value of the envelope, both envelope ends and zero included.</summary>
        private static double Peak(Curve c)
        {
            // Starting at zero means a curve with no values, or with only zeros, has a peak of 0,
            // and Diagram then draws it flat.
            double a = 0;
            for (int i = 0; i < c.Max.Length; i++)
                a = Math.Max(a, Math.Max(Math.Abs(c.Max[i]), Math.Abs(c.Min[i])));
            return a;
        }

        /// <summary>One vector diagram: the curve's envelope along the member on a fixed plot area, with its
        /// maximum and minimum called out; a zero or negligible curve is drawn flat with a note.</summary>
        private static string Diagram(Curve c, double[] xs, double Lmm, DesignFormat fmt)
        {
            int n = xs.Length;
            double peak = Peak(c);
            // The canvas is 860 × 160. The plot is 720 wide starting at x = 70, and each half of
            // it is 47 high.
            const double vw = 860, plotW = 720, plotH = 47;
            // The baseline sits at y = 87. A value equal to the peak reaches y = 40 above the
            // baseline, and minus the peak reaches y = 134 below it.
            double y0 = 40 + plotH;   // baseline: the title band, then the upper half of the plot
            // One scale is used for both signs, so positive and negative values are drawn in true
            // proportion. A peak at or near zero leaves the scale at 0.
            double sy = peak > 1e-12 ? plotH / peak : 0;
            Func<double, double> X = x => 70 + x / Lmm * plotW;
            Func<double, double> Y = v => y0 - v * sy;
            var s = new System.Text.StringBuilder();
            s.Append($"<figure class=\"diag\"><svg viewBox=\"0 0 {vw} 160\" width=\"100%\" xmlns=\"http://www.w3.org/2000/svg\" font-family=\"Segoe UI, sans-serif\" font-size=\"11\">");
            s.Append($"<text x=\"4\" y=\"14\" font-size=\"13\" font-weight=\"600\" fill=\"#1d2330\">{H(c.Title)}</text>");
            if (c.Note != null) s.Append($"<text x=\"{vw - 4}\" y=\"14\" text-anchor=\"end\" fill=\"#6b7385\">{H(c.Note)}</text>");
            // A curve is negligible below 1 % of its group's peak. For example, a torsion of 1.5
            // next to a major moment of 200 is drawn flat.
            bool negligible = peak < 0.01 * c.GroupPeak;
            // Flat curves keep the axis ticks and end labels, so every diagram on the page has the
            // same frame.
            if (peak <= 1e-12 || negligible)
            {
                s.Append($"<line x1=\"{F(70)}\" y1=\"{F(y0)}\" x2=\"{F(70 + plotW)}\" y2=\"{F(y0)}\" stroke=\"#1d2330\" stroke-width=\"2.4\"/>");
                s.Append("<text x=\"" + F(70 + plotW / 2) + "\" y=\"" + F(y0 - 10) + "\" text-anchor=\"middle\" fill=\"#6b7385\">" +
                         (peak <= 1e-12 ? "zero along the member" : "negligible: |value| ≤ " + H(c.Text(peak)) +
                                                                    " (under 1 % of the largest one shown)") + "</text>");
                Ends(s, 70, 70 + plotW, y0, Lmm, fmt);
                s.Append("</svg></figure>");
                return s.ToString();
            }
            var env = new System.Text.StringBuilder();
            // The shaded area runs along the maxima clamped to ≥ 0, then back along the minima
            // clamped to ≤ 0, so it always reaches the baseline. For example, where max = −5 and
            // min = −10, the band spans 0 to −10.
            for (int i = 0; i < n; i++) env.Append($"{F(X(xs[i]))},{F(Y(Math.Max(0.0, c.Max[i])))} ");
            for (int i = n - 1; i >= 0; i--) env.Append($"{F(X(xs[i]))},{F(Y(Math.Min(0.0, c.Min[i])))} ");
            s.Append($"<polygon points=\"{env}\" fill=\"{c.Color}\" fill-opacity=\"0.16\" stroke=\"none\"/>");
            // Both raw envelope lines are drawn unclamped over the shading, so a maximum below
            // zero still shows where it really lies.
            foreach (var series in new[] { c.Max, c.Min })
            {
                var p = new System.Text.StringBuilder();
                for (int i = 0; i < n; i++) p.Append($"{F(X(xs[i]))},{F(Y(series[i]))} ");
                s.Append($"<polyline points=\"{p}\" fill=\"none\" stroke=\"{c.Color}\" stroke-width=\"1.6\"/>");
            }
            s.Append($"<line x1=\"{F(70)}\" y1=\"{F(y0)}\" x2=\"{F(70 + plotW)}\" y2=\"{F(y0)}\" stroke=\"#1d2330\" stroke-width=\"2.4\"/>");
            // 790 is the plot's right end, 70 + 720.
            Ends(s, 70, 790, y0, Lmm, fmt);
            int imax = 0, imin = 0;
            // Ties keep the first index, so a constant extreme is labelled at the station nearest
            // the start.
            for (int i = 1; i < n; i++) { if (c.Max[i] > c.Max[imax]) imax = i; if (c.Min[i] < c.Min[imin]) imin = i; }
            // The maximum is labelled only when it is positive, and the minimum only when it is
            // negative. A curve entirely on one side therefore gets a single label.
            if (c.Max[imax] > 1e-9 * peak)
                Label(s, X(xs[imax]), Y(c.Max[imax]) - 4, "max " + c.Text(c.Max[imax]) + " at " + fmt.Length(xs[imax]), c.Color);
            if (c.Min[imin] < -1e-9 * peak)
                Label(s, X(xs[imin]), Y(c.Min[imin]) + 13, "min " + c.Text(c.Min[imin]) + " at " + fmt.Length(xs[imin]), c.Color);
            s.Append("</svg></figure>");
            return s.ToString();
        }

        /// <summary>Axis ends (position 0 and the member's full length) on both ends of the plot line.</summary>
        private static void Ends(StringBuilder s, double x0, double x1, double y, double Lmm, DesignFormat fmt)
        {
            // Short vertical ticks, 10 units tall, mark both ends of the baseline, with "0" to the
            // left and the member's length to the right.
            s.Append($"<line x1=\"{F(x0)}\" y1=\"{F(y - 5)}\" x2=\"{F(x0)}\" y2=\"{F(y + 5)}\" stroke=\"#1d2330\"/>" +
                     $"<line x1=\"{F(x1)}\" y1=\"{F(y - 5)}\" x2=\"{F(x1)}\" y2=\"{F(y + 5)}\" stroke=\"#1d2330\"/>");
            s.Append($"<text x=\"{F(x0 - 8)}\" y=\"{F(y + 4)}\" text-anchor=\"end\" fill=\"#6b7385\">0</text>" +
                     $"<text x=\"{F(x1 + 8)}\" y=\"{F(y + 4)}\" text-anchor=\"start\" fill=\"#6b7385\">{H(fmt.Length(Lmm))}</text>");
        }

        private static void Label(StringBuilder s, double x, double y, string text, string color)
        {
            // The label is kept between y = 32 and y = 154, so it never overlaps the title band or
            // falls off the bottom of the canvas.
            y = Math.Max(32, Math.Min(154, y));
            // Labels within 160 units of either edge are anchored inward, so text near the
            // member's ends stays on the canvas.
            string anchor = x < 160 ? "start" : (x > 860 - 160 ? "end" : "middle");
            s.Append($"<circle cx=\"{F(x)}\" cy=\"{F(y + (y < 0 ? 0 : 0))}\" r=\"0\"/>" +  // no dot: the peak point sits on the curve, the label points at it
                     $"<text x=\"{F(x)}\" y=\"{F(y)}\" text-anchor=\"{anchor}\" fill=\"{color}\" font-weight=\"600\" " +
                     "paint-order=\"stroke\" stroke=\"#fff\" stroke-width=\"3\">" + H(text) + "</text>");
        }

        /// <summary>An inline-SVG sketch of the section – the outline on its own poly-line paths (fill rule
        /// evenodd so an angle's notch, a built-up section's pieces and a hollow shape's bore stay clear) with
        /// the x and y axes through the centroid.</summary>
        private static string SectionSvg(Section sec)
        {
            double cx = double.NaN, cy = double.NaN;
            SectionOutline geom;
            // A cold-formed shape supplies its own outline and centroid. Any other section uses
            // its general outline and geometric properties.
            var coldOutline = ColdFormedSection.OutlineOf(sec, out _, out _, out double ocx, out double ocy);
            if (coldOutline != null)
            {
                geom = new SectionOutline();
                geom.Polygons.Add(coldOutline);
                cx = ocx; cy = ocy;
            }
            else
            {
                // An outline that cannot be built drops the sketch rather than the whole sheet.
                try { geom = sec.Outline(); }
                catch (Exception) { return ""; }
                try
                {
                    // A failed or flagged property calculation leaves the centroid as NaN, and the
                    // axes are then drawn through the centre of the bounding box.
                    var props = sec.GeometricProperties;
                    if (props.Error == null) { cx = props.Cx; cy = props.Cy; }
                }
                catch (Exception) { }
            }
            // Nothing is drawn without any shape data, and also for a zero-width or zero-height
            // outline, which would give an infinite scale.
            if (geom == null || (geom.Polygons.Count == 0 && geom.Circles.Count == 0)) return "";
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var poly in geom.Polygons) foreach (var p in poly)
            {
                minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
            }
            foreach (var (c, r, _) in geom.Circles)
            {
                minX = Math.Min(minX, c.X - r); maxX = Math.Max(maxX, c.X + r);
                minY = Math.Min(minY, c.Y - r); maxY = Math.Max(maxY, c.Y + r);
            }
            double w = maxX - minX, h = maxY - minY; if (w <= 0 || h <= 0) return "";
            const double box = 190, margin = 22, vw = box + 2 * margin;
            // The longer side fills the 190-unit box. For example, a 300 × 150 outline gives k ≈
            // 0.633, and the shorter side is centred with oy = 22 + (190 − 95)/2 = 69.5.
            double k = box / Math.Max(w, h);                              // one scale for both directions
            double ox = margin + (box - w * k) / 2, oy = margin + (box - h * k) / 2;
            // Section y points up, while SVG y points down, so y is flipped by measuring from
            // maxY.
            Func<PointD, string> S = q => F(ox + (q.X - minX) * k) + "," + F(oy + (maxY - q.Y) * k);
            var s = new System.Text.StringBuilder();
            s.Append($"<svg class=\"secsvg\" viewBox=\"0 0 {vw} {vw}\" width=\"{vw:0}\" xmlns=\"http://www.w3.org/2000/svg\" " +
                     "font-family=\"Segoe UI, sans-serif\" font-size=\"11\">");
            var d = new System.Text.StringBuilder();
            foreach (var poly in geom.Polygons)           // each closed sub-polygon its own subpath
            {
                d.Append("M");
                for (int i = 0; i < poly.Length; i++) d.Append((i > 0 ? " L" : "") + S(poly[i]));
                d.Append(" Z ");
            }
            // A circle is drawn as two half arcs, because one SVG arc cannot close a full circle.
            // The sign of cw flips the sweep direction.
            foreach (var (c, r, cw) in geom.Circles)      // arcs (bore holes, lips, round/pipe shapes) as paths too
            {
                double px = ox + (c.X - minX) * k, py = oy + (maxY - c.Y) * k, pr = r * k;   // canvas radius keeps aspect
                d.Append($"M{F(px - pr)},{F(py)} a{F(pr)},{F(pr)} 0 1,{(cw > 0 ? 0 : 1)} {F(2 * pr)},0 " +
                         $"a{F(pr)},{F(pr)} 0 1,{(cw > 0 ? 0 : 1)} {F(-2 * pr)},0 Z ");
            }
            // All polygons and circles share one path, so the evenodd rule turns overlaps such as
            // a bore inside a pipe into clear holes.
            s.Append($"<path d=\"{d}\" fill=\"#c9d6ea\" fill-rule=\"evenodd\" stroke=\"#1d2330\" stroke-width=\"1.2\"/>");
            double cxp = double.IsNaN(cx) ? ox + w * k / 2 : ox + (cx - minX) * k;
            double cyp = double.IsNaN(cy) ? oy + h * k / 2 : oy + (maxY - cy) * k;
            // The dashed x axis runs across the whole canvas at the centroid height, and the y
            // axis runs top to bottom through the centroid.
            s.Append($"<line x1=\"{F(12)}\" y1=\"{F(cyp)}\" x2=\"{F(vw - 12)}\" y2=\"{F(cyp)}\" stroke=\"#c0392b\" stroke-dasharray=\"5 3\"/>" +
                     $"<text x=\"{F(vw - 16)}\" y=\"{F(cyp - 4)}\" fill=\"#c0392b\">x</text>");
            s.Append($"<line x1=\"{F(cxp)}\" y1=\"{F(12)}\" x2=\"{F(cxp)}\" y2=\"{F(vw - 12)}\" stroke=\"#1d5fbf\" stroke-dasharray=\"5 3\"/>" +
                     $"<text x=\"{F(cxp + 4)}\" y=\"{F(20)}\" fill=\"#1d5fbf\">y</text>");
            s.Append("</svg>");
            return s.ToString();
        }

        /// <summary>
        /// Neither argument is encoded here: callers encode plain text themselves and may pass
        /// markup such as subscripts.
        /// </summary>
        private static void Row(StringBuilder sb, string name, string valueHtml)
            => sb.Append($"<tr><th style=\"width:42%\">{name}</th><td>{valueHtml}</td></tr>");

        /// <summary>Principal radii of the star arrangement, for the sheet's arrangement row (only for Star).</summary>
        private static string StarRadii(Section s)
        {
            // The two principal radii are written as extra text appended to the arrangement row,
            // in the model's length units.
            s.PrincipalRadii(out double r1, out double r2);
            return "; principal r1 = " + DisplayUnits.Text(r1, UnitKind.Length, "0.####") +
                   ", r2 = " + DisplayUnits.Text(r2, UnitKind.Length, "0.####");
        }

        private static string Dims(SectionShape shape, ShapeData s)
        {
            // Shapes not listed below, such as General, and a null ShapeData both give "", which
            // leaves the Dimensions row out.
            if (s == null) return "";
            switch (shape)
            {
                case SectionShape.WideFlange:
                case SectionShape.Channel:
                case SectionShape.Tee:  // depth, flange, web – as a tee's callout
                    return $"h = {D(s.H)}, b = {D(s.B)}, t<sub>f</sub> = {D(s.Tf)}, t<sub>w</sub> = {D(s.Tw)} {LenUnit}";
                case SectionShape.HollowRect:
                    return $"h = {D(s.H)}, b = {D(s.B)}, t = {D(s.T)} {LenUnit}";
                case SectionShape.HollowCircle:
                    return $"D = {D(s.D)}, t = {D(s.T)} {LenUnit}";
                case SectionShape.Circle:
                    return "D = " + D(s.D) + " " + LenUnit;
                case SectionShape.Angle:
                    return $"h = {D(s.H)}, b = {D(s.B)} {LenUnit}";
            }
            return "";
        }

        private static string D(double mm) => DesignFormat.MmNum(mm);                                   // app-level SI/US dims
        /// <summary>
        /// The length label follows the same app-wide US/SI switch that D and Prop use to convert.
        /// </summary>
        private static string LenUnit => DesignFormat.Us ? "in" : "mm";

        /// <summary>A property value in HTML: the app's unit system with a superscripted exponent (mm⁴, in²,
        /// mm⁶…) and the big ones in scientific notation (1.739×10<sup>6</sup> mm⁴).</summary>
        private static string Prop(double v, int power)
        {
            // Any power other than 2, 3 or 4 gets the ⁶ superscript, which is the one the warping
            // constant uses.
            string sup = power switch { 2 => "²", 3 => "³", 4 => "⁴", _ => "⁶" };
            // US values are converted by dividing by 25.4 raised to the power. For example, mm⁴ to
            // in⁴ divides by 25.4⁴ ≈ 416 231.
            return DesignFormat.Us ? Sci(v / Math.Pow(25.4, power), "in" + sup) : Sci(v, "mm" + sup);
        }

        private static string Sci(double v, string unit)
        {
            if (v == 0) return "0 " + unit;
            // The exponent is taken from |v|, so negative values scale the same way as positive
            // ones.
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            // Values below 10⁵ stay in plain notation. For example, 1 739 000 gives e = 6 and
            // prints as 1.739×10⁶.
            if (e < 5) return Num(v, 4) + " " + unit;
            double m = v / Math.Pow(10, e);
            return $"{m.ToString("0.###", Inv)}×10<sup>{e}</sup> {unit}";
        }

        private static string Pt(Point3D p) => $"({DisplayUnits.Text(p.X, UnitKind.Length, "0.###")}, {DisplayUnits.Text(p.Y, UnitKind.Length, "0.###")}, {DisplayUnits.Text(p.Z, UnitKind.Length, "0.###")})";

        /// <summary>
        /// At most two decimals keeps the SVG text short while staying finer than the drawing can
        /// show.
        /// </summary>
        private static string F(double v) => v.ToString("0.##", Inv);

        private static double[] NewSeries(int n, double fill)
        {
            var a = new double[n];
            for (int i = 0; i < n; i++) a[i] = fill;
            return a;
        }

        /// <summary>Linear interpolation of the samples at x, held at the first and last value outside them.</summary>
        private static double Interp(List<double> xs, List<double> ys, double x)
        {
            // Only the shorter of the two lists is read. An empty list gives 0.
            int n = Math.Min(xs.Count, ys.Count);
            if (n == 0) return 0;
            // Outside the sample range the end values are held. For example, with x at 0, 100 and
            // 200 and y at 0, 10 and 30, x = 150 gives 20 and x = 250 gives 30.
            if (x <= xs[0]) return ys[0];
            for (int i = 1; i < n; i++)
            {
                if (x <= xs[i])
                {
                    double dx = xs[i] - xs[i - 1];
                    // Two samples at the same position (a joint between segments) would divide by
                    // zero, so the later value is returned instead.
                    return dx <= 1e-12 ? ys[i] : ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / dx;
                }
            }
            return ys[n - 1];
        }

        /// <summary>One curve of a diagram: its values along the member and the text formatting its labels.</summary>
        private sealed class Curve
        {
            public string Title;
            public string Note;        // right-aligned annotation, e.g. the state of the combinations
            /// <summary>
            /// Both arrays hold one value per station of the diagram's position array, so they must
            /// match its length.
            /// </summary>
            public double[] Max, Min;
            /// <summary>
            /// Curves sharing one formatter delegate also share a group peak, so this field both
            /// formats the labels and groups the curves.
            /// </summary>
            public Func<double, string> Text;
            public string Color;
            /// <summary>Largest absolute value among the curves formatted alike – a curve below 1 % of it
            /// is drawn flat and marked negligible.</summary>
            public double GroupPeak;
        }
    }
}
