/*
 * Builds the list of ECP 205-2026 design checks for a bolted moment end-plate connection from the
 * applied moment, shear and axial force. It first spreads the moment and axial force over the bolt
 * rows, either as an elastic group when every row stays in tension or by rotation about the
 * compression-flange centre otherwise. It then finds the worst end-plate and column-flange fitting
 * to get the prying force. These bolt forces feed the tension, shear, interaction, bearing and
 * fitting-thickness checks. The flange force M/(d − tf) ± N/2 then drives the weld, stiffener,
 * column web, continuity plate and panel zone checks, each carrying report lines that begin with
 * the shared force header.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Member design of beam–column connections: per AISC Manual 16th ed. (the formulas are
/// restated in AISC 360-22 notation — Pn, φ·Pn LRFD and Ω·Pn ASD) plus ECP 205-2026 where
/// stated.
/// </summary>
public static partial class ConnectionDesigner
{
   /// <summary>The moment end-plate connection's checks per ECP 205-2026.</summary>
   private static List<DesignCheck> MomentChecks26(Ctx x, ConnectionForces f, double Pr)
   {
      var L = new List<DesignCheck>();
      var P = x.P;
      var b = x.B;
      var c = x.C;
      var layout = MomentPlateLayout(P, b, out var error);
      // An empty list returns no checks of its own; everything below relies on layout.Rows holding
      // the bolt rows.
      if (error != null) return L; // already reported by the shared checks

      // M and V are used as magnitudes, so the sign of bending does not matter, while N keeps its
      // sign: positive is tension, as the header shows.
      var M = Math.Abs(f.M);
      var N = f.N;
      var V = Math.Abs(f.V);
      var header =
         $"# Applied Forces: M = {x.F.Moment(f.M)}, V = {x.F.Force(V)}, N = {x.F.Force(Math.Abs(N))}" +
         (N > 0 ? " (tension)" : N < 0 ? " (compression)" : "");

      // The lever arm between the flange centres and the bolt group's Σy².
      double h = b.H - b.Tf;
      // Row Y values are measured from mid-depth, so the compression flange centre sits at −h/2;
      // e.g. b.H = 400, b.Tf = 20 gives h = 380 and yc = −190.
      double yc = -h / 2; // the centre of the compression flange
      int nb = layout.Bolts;
      double sum_y2 = 0;
      // Rows on both sides of mid-depth add to Σn·y², since y² is positive; e.g. two rows of 2
      // bolts at y = ±150 give 4 × 22500 = 90000 mm².
      foreach (var row in layout.Rows) sum_y2 += row.Z.Length * row.Y * row.Y;

      // The tension per bolt in each row: T = N/n + M·y/Σy² while all bolts stay in tension.
      var tu = new double[layout.Rows.Count];
      var steps = new List<string>();
      bool allT = true;
      for (int i = 0; i < layout.Rows.Count; i++)
      {
         // Example: N = 40000, nb = 4, M = 30e6, y = −150, Σy² = 90000 gives 10000 − 50000 =
         // −40000, so that row would be in compression and the pivot method is used instead.
         tu[i] = N / nb + M * layout.Rows[i].Y / sum_y2;
         // The small tolerance keeps rounding noise near zero from switching to the pivot method.
         if (tu[i] < -1e-9) allT = false;
      }
      if (allT)
      {
         steps.Add($"  Net tension with a small moment: the {nb} bolts as an elastic group, T = N/n + M·y/Σy² (Σy² = {Num(sum_y2)} mm²)");
      }
      else
      {
         // The plate turns about the centre of the compression flange.
         double s_rel2 = 0;
         // Only rows above the pivot take tension, so only they enter Σ n·(y − yc)².
         foreach (var row in layout.Rows) if (row.Y > yc) s_rel2 += row.Z.Length * Math.Pow(row.Y - yc, 2);
         // Moment equilibrium about the pivot: N acts at mid-depth, a lever arm of −yc = h/2 from
         // it. Example: M = 100e6, N = 0, rows of 2 at y = ±150, yc = −190 give distances 340 and
         // 40, Σ = 231200 + 3200 = 234400, k ≈ 426.6, so the top row takes about 145 kN per bolt
         // and the lower row about 17 kN.
         double kt = (M + N * -yc) / s_rel2;
         // Rows at or below the pivot, and any negative result, are set to zero tension.
         for (int i = 0; i < layout.Rows.Count; i++) tu[i] = layout.Rows[i].Y > yc ? Math.Max(0, kt * (layout.Rows[i].Y - yc)) : 0;
         steps.Add($"  The plate turns about the centre of the compression flange, yc = −(d − tf)/2 = {Mm(yc)}: T = k·(y − yc), k = (M + N·(d − tf)/2) / Σ n·(y − yc)² = {Num(kt)} N/mm²");
      }
      // Only rows with positive tension are listed in the table.
      steps.Add("| Row y (mm) | Bolts | T per bolt (" + x.F.ForceName + ") |");
      for (int i = 0; i < layout.Rows.Count; i++)
         if (tu[i] > 0) steps.Add($"| {Num(layout.Rows[i].Y)} | {layout.Rows[i].Z.Length} | {Num(x.F.ForceValue(tu[i]))} |");

      // The critical row — the one with the largest bolt tension.
      int ci = 0;
      for (int i = 0; i < layout.Rows.Count; i++) if (tu[i] > tu[ci]) ci = i;

      double db = P.BoltDiameter;
      // The area returned here is reported as As and used for tension; asNote is appended to the
      // bolt line.
      double asArea = BoltAs(db, out _, out string asNote) ; // Bolt areas
      double fub = BoltGrades.Fub(P.Grade);
      double rnt = 0.85 * fub * asArea; // Eq. 10.8
      // αv is 0.55 when the grade's shear factor exceeds 0.22, otherwise 0.50.
      double avf = BoltGrades.ShearFactor01(P.Grade) > 0.22 ? 0.55 : 0.50;
      // Shear uses x.Ab (reported as Ag) when threads are excluded from the shear plane, else the
      // tension area.
      double aS = P.ThreadsExcluded ? x.Ab : asArea;
      double rnv = avf * fub * aS; // Eq. 10.6 (per bolt, single shear)
      // The shear is shared equally by every bolt, including those in the compression zone.
      double v_b = V / nb;

      string boltLine = $"  M{Num(db)} grade {BoltGrades.Short(P.Grade)} pretensioned: Fub = {Num(fub)} MPa, As = {Mm2(asArea)}{asNote}, Ag = {Mm2(x.Ab)}";
      var fittingP = new List<Fit26>();
      var fittingC = new List<Fit26>();
      double t_pry = 0;
      double prying = 0;
      string whyPry = "";
      for (int i = 0; i < layout.Rows.Count; i++)
      {
         if (tu[i] <= 0) continue;
         foreach (double z in layout.Rows[i].Z)
         {
            // Each bolt in a tension row is checked twice with the same tension: against the end
            // plate's thickness and Fu, and against the column flange's.
            var ep = Fitting26(x, layout, i, z, tu[i], rnt, P.Thickness, P.Fu, true);
            var cl = Fitting26(x, layout, i, z, tu[i], rnt, c.Tf, x.FuC, false);
            // Each list keeps a single entry, the highest-ratio fitting so far: a larger ratio
            // clears the list and the next lines re-add the new one; a tie keeps the earlier
            // entry. E.g. ratios 0.6, 0.8, 0.7 leave 0.8.
            if (fittingP.Count == 0 || ep.Ratio > fittingP[0].Ratio) fittingP.Clear();
            if (fittingC.Count == 0 || cl.Ratio > fittingC[0].Ratio) fittingC.Clear();
            if (fittingP.Count == 0) fittingP.Add(ep);
            if (fittingC.Count == 0) fittingC.Add(cl);
            // The bolt's prying is the larger Q of its two fittings; t_pry keeps the largest Tr +
            // Q over all bolts, with prying and whyPry taken from that same bolt.
            double q = Math.Max(ep.Q, cl.Q);
            if (tu[i] + q > t_pry) { t_pry = tu[i] + q; prying = q; whyPry = ep.How; }
         }
      }

      // The header and bolt line lead, then the force table built above.
      var steps2 = new List<string> { header, "# Bolt Forces", boltLine };
      steps2.AddRange(steps);
      steps2.Add("# Prying (§10.14.3)");
      steps2.Add(prying > 0
         ? $"  {whyPry}; the fitting thinner than tnp: qr = Rat·δ·γ·ε·(t/tc)² = {x.F.Force(prying)} (Eq. 10.60, 10.61)"
         : $"  {whyPry}; t ≥ tnp for the end plate and the column flange: no prying (§10.14.2)");
      steps2.Add($"  Tr + qr = {x.F.Force(t_pry)}");
      steps2.Add($"  Rnt = 0.85·Fub·As = {x.F.Force(rnt)} (Eq. 10.8)");
      // All bolt checks use the same 0.7 / 2.14 factor pair, so the interaction below matches
      // them.
      L.Add(Make26(x, "Bolt tension (with prying)", "Eq. 10.8, §10.14", t_pry, rnt, 0.7, 2.14, steps2));

      L.Add(Make26(x, "Bolt shear", "Eq. 10.6", v_b, rnv, 0.7, 2.14,
         new() { header, boltLine, $"  V/n = {x.F.Force(v_b)} (n = {nb} bolts)",
            $"  Rnv = αv·Fub·A = {Num(avf)} × {Num(fub)} × {Num(aS)} = {x.F.Force(rnv)} (αv = {Num(avf)}, A = " + (P.ThreadsExcluded ? "Ag, threads excluded" : "As, threads in the shear plane") + ")" }));

      // Combined tension and shear: the available strengths are either all LRFD (φ) or all ASD (Ω).
      if (t_pry > 0 && v_b > 0)
      {
         // The same factors as the separate tension and shear checks are applied.
         double tflt = x.Avail(rnt, 0.7, 2.14);
         double vflt = x.Avail(rnv, 0.7, 2.14);
         // Squared interaction; e.g. utilisations 0.6 in tension and 0.5 in shear give 0.36 + 0.25
         // = 0.61 ≤ 1.
         double ratio_in = Math.Pow(t_pry / tflt, 2) + Math.Pow(v_b / vflt, 2);
         L.Add(new DesignCheck
         {
            Name = "Bolt tension and shear",
            Clause = "ECP 205-2026 Eq. 10.9",
            Demand = Num(ratio_in, 3) ?? "",
            Capacity = "1",
            Ratio = ratio_in,
            Steps = new()
            {
               header,
               $"  Tr + qr = {x.F.Force(t_pry)}, {x.AvName} (tension) = {x.F.Force(tflt)}; Vr = {x.F.Force(v_b)}, {x.AvName} (shear) = {x.F.Force(vflt)}",
               $"# Ratio = (Tr/{x.AvName}t)² + (Vr/{x.AvName}v)² = {Num(ratio_in, 3)} → {(ratio_in <= 1 ? "OK" : "not OK")}"
            }
         });
      }

      var dh = x.Dh;
      // Lc is the clear distance from the last row to the nearer plate edge less half a hole; e.g.
      // Top = 300, Bottom = −300, last y = −250, dh = 22 gives min(550, 50) − 11 = 39 mm.
      var deepest = Math.Min(layout.Top - layout.Rows[layout.Rows.Count - 1].Y, layout.Rows[layout.Rows.Count - 1].Y - layout.Bottom) - dh / 2;
      double fu_bt = Math.Min(fub, P.Fu); // The smaller of the bolt's and the plate's tensile strength (Eq. 10.14).
      double fu_cf = Math.Min(fub, x.FuC);
      // Bearing uses the smaller of the bolt and plate Fu; tearout uses the plate's Fu, with a
      // negative Lc taken as zero.
      double be_plate = 2.4 * db * P.Thickness * fu_bt, te_plate = 1.2 * Math.Max(0, deepest) * P.Thickness * P.Fu;
      double be_cf = 2.4 * db * c.Tf * fu_cf;
      // The weakest of plate bearing, plate tearout and column-flange bearing governs, against the
      // per-bolt shear V/n.
      double bt = Math.Min(Math.Min(be_plate, te_plate), be_cf);
      L.Add(Make26(x, "Bolt bearing and tearout", "Eq. 10.14, 10.15", v_b, bt, 0.7, 2.14, new()
      {
         header,
         $"  Plate t = {Mm(P.Thickness)}: bearing 2.4·d·t·Fu,min = {x.F.Force(be_plate)} (Fu,min = {Num(fu_bt)} MPa); tearout 1.2·Lc·t·Fu = {x.F.Force(te_plate)} (Lc = {Mm(deepest)} at the end bolt)",
         $"  Column flange tf = {Mm(c.Tf)}: bearing 2.4·d·t·Fu,min = {x.F.Force(be_cf)}",
         $"  V/n = {x.F.Force(v_b)}"
      }));

      // The fitting thickness of the end plate and of the column flange (prying).
      foreach (var (name, pry, tt, fu) in new[]
      {
         ("End plate (fitting)", fittingP.Count > 0 ? fittingP[0] : null, P.Thickness, P.Fu),
         ("Column flange (fitting)", fittingC.Count > 0 ? fittingC[0] : null, c.Tf, x.FuC)
      })
      {
         // No fitting is recorded when no bolt carries tension, so that part's check is skipped.
         if (pry == null) continue;
         double thick = tt;
         double ratio_f = pry.Ratio;
         L.Add(new DesignCheck
         {
            Name = name,
            Clause = "ECP 205-2026 §10.14, Eq. 10.56 – 10.62",
            Demand = "tmin = " + Mm(pry.Tmin),
            Capacity = "t = " + Mm(thick),
            Ratio = ratio_f,
            Steps = new()
            {
               header,
               $"  {pry.How}, Fu = {Num(fu)} MPa, d' = {Mm(x.Dh)}",
               "  b' = b − d/2, a' = a + d/2 ≤ 1.25b + d/2, δ = 1 − d'/p, ε = b'/a', η = (Rat/Tr − 1)/ε",
               $"  tmin = √[4·Tr·b'/({(x.Asd ? "" : "φ·")}p·Fu·(1 + δγ'))]{(x.Asd ? " × √Ω" : "")} = {Mm(pry.Tmin)} (Eq. {(x.Asd ? "10.57" : "10.56")})",
               $"  tnp = √[4·Tr·b'/({(x.Asd ? "" : "φ·")}p·Fu)]{(x.Asd ? " × √Ω" : "")} = {Mm(pry.Tnp)} (Eq. {(x.Asd ? "10.59" : "10.58")}): {(thick >= pry.Tnp ? "t ≥ tnp, no prying" : "t < tnp, prying qr = " + x.F.Force(pry.Q) + " (Eq. 10.60)")}",
               $"# Ratio = (tmin / t)² = ({Num(pry.Tmin)} / {Num(thick)})² = {Num(ratio_f, 3)} → {(ratio_f <= 1 ? "OK" : "not OK")}"
            }
         });
      }

      // The beam flange force.
      double ff = Math.Max(0, M / h + N / 2); // Beam tension Ff at the connection (§10.13.8)
      // Tension and compression flange forces differ by N; e.g. M = 190e6, h = 380, N = 100000
      // give Ff = 550000 and Fc = 450000. Both are floored at zero.
      double ff_c = Math.Max(0, M / h - N / 2); // Beam compression, used by the column web
      L.Add(Make26(x, "Beam flange force", "Eq. 10.17", ff, x.FyB * b.B * b.Tf, 0.9, 1.67,
         new() { header, $"  Ff = M/(d − tf) + N/2 = {x.F.Force(ff)}; Rn = Fy·bf·tf = {Num(x.FyB)} × {Num(b.B)} × {Num(b.Tf)} (tensile yielding)" }));

      // The groove / fillet welds.
      if (P.FlangesCjp())
         L.Add(Make26(x, "Flange welds (CJP)", "§10.3.1.3", ff, x.FyB * b.B * b.Tf, 0.9, 1.67,
            new() { header, "  Complete-penetration groove welds with matching filler metal: the strength of the base metal (the flange)" }));
      else
      {
         // One fillet on each face of the beam flange: L = 2·bf − tw.
         double lw = 2 * b.B - b.Tw;
         // The weld design force is never below 0.60 of the flange's available yield strength.
         double fLow = 0.60 * x.Avail(x.FyB * b.B * b.Tf, 0.9, 1.67); // the design guide 39's 0.60·Ag·Py
         double fd = Math.Max(ff, fLow);
         // Force per unit length over both faces; e.g. bf = 200, tw = 10 gives L = 390 mm.
         L.Add(WeldCheck26(x, "Flange welds", fd / lw,
            $"Ff = {x.F.Force(ff)}; design force Fd = max(Ff, 0.60 × the flange's available yield strength {x.F.Force(fLow)}) = {x.F.Force(fd)} (AISC Design Guide 39); L = 2·bf − tw = {Num(lw)} mm: f = Fd/L = {Num(fd / lw)} N/mm",
            b.Tf, x.FuB, 2, "beam flange, a weld on each face", P.FlangeWeld, true));
      }

      // The web of the beam. A fillet weld is a pair, one along each side of the web.
      double hWeb = b.H - 2 * b.Tf; // The clear web height between the flanges
      if (P.WebWeldKind == WeldKind.CJP)
      {
         // Complete-penetration weld — the web welded to the column flange over the full height.
         double Rn_wv = 0.6 * x.FyB * b.Tw * hWeb;
         // The CJP web weld is checked as shear yielding of the web over the clear height between
         // flanges.
         L.Add(Make26(x, "Web welds (CJP)", "Eq. 10.20", V, Rn_wv, 1.00, 1.50,
            new() { header, "  Complete-penetration weld: the web in shear, Rn = 0.6·Fy·tw·h = 0.6 × " + Num(x.FyB) + " × " + Num(b.Tw) + " × " + Num(hWeb) }));
      }
      else
      {
         // Two fillets along the web, sharing the beam shear.
         double fw = V / (2 * hWeb);
         // Example: V = 200000 and a clear height of 360 mm give f = 200000 / 720 ≈ 278 N/mm per
         // fillet.
         L.Add(WeldCheck26(x, "Web welds", fw, $"Two fillets along the web, h = d − 2tf = {Num(hWeb)} mm: f = V/(2h) = {Num(V / (2 * hWeb))} N/mm", b.Tw, x.FuB, 2, "beam web, a weld on each side", -1, false));
      }

      // The stiffener shape and welding — the flange stiffeners take the bolts' tension on the
      // end plate extension / hanger.
      if (P.FlangeRibs > 0 || P.WebRibs > 0)
      {
         double tss = P.RibThickness;
         // The same width-thickness limit serves the flange and web stiffener checks.
         double ratio_r = 0.56 * Math.Sqrt(E26 / P.Fy); // AISC Design Guide 4
         // The minimum thickness makes ts·Fys at least tw·Fyb of the beam web; the ratio is tsmin
         // / ts.
         double tsmin = b.Tw * x.FyB / P.Fy;
         L.Add(new DesignCheck { Name = "Stiffeners: thickness", Clause = "AISC Design Guide 4", Demand = "ts = " + Mm(tss), Capacity = "≥ " + Mm(tsmin), Ratio = tsmin / tss, Steps = new() { "  ts ≥ tw·Fyb/Fys = " + Mm(tsmin) } });
         if (P.FlangeRibs > 0)
         {
            // The rib height is how far layout.N extends past the beam depth on one side; e.g. N =
            // 600, H = 400 gives 100 mm.
            double hs = layout.N / 2 - b.H / 2; // The stiffener's height
            // A 30° slope means L ≥ h·√3, about 173 mm for h = 100.
            double lmin = hs / Math.Tan(Math.PI / 6);
            L.Add(new DesignCheck
            {
               Name = "Flange stiffener: shape", Clause = "AISC Design Guide 4, ECP 205-2026 §10.13.8",
               Demand = "h/ts = " + Num(hs / tss) + ", L = " + Mm(P.RibLength), Capacity = Num(ratio_r) + ", ≥ " + Mm(lmin),
               Ratio = Math.Max(hs / tss / ratio_r, lmin / P.RibLength),
               Steps = new() { $"  h = {Mm(hs)}: h/ts ≤ 0.56·√(E/Fy) = {Num(ratio_r)}; L ≥ h/tan 30° = {Mm(lmin)}" }
            });

            // The stiffener welds — the tension of the bolts above the beam, shared by the
            // stiffeners, over each stiffener's two fillets.
            double fr = 0;
            // Only rows above the beam's top face (y > H/2) with tension load the ribs, and the
            // total is shared equally among P.FlangeRibs.
            for (int i = 0; i < layout.Rows.Count; i++) if (layout.Rows[i].Y > b.H / 2 && tu[i] > 0) fr += layout.Rows[i].Z.Length * tu[i];
            fr /= P.FlangeRibs;
            double frLow = 0.6 * x.Avail(P.Fy * tss * hs, 0.9, 1.67);
            double frd = Math.Max(fr, frLow);
            // Each of the two fillets is taken no longer than the rib height or the rib length,
            // whichever is smaller.
            double rl = Math.Min(hs, P.RibLength);
            L.Add(WeldCheck26(x, "Flange stiffener welds", frd / (2 * rl), $"Fr = the tension of the bolts on the extension / ribs = {x.F.Force(fr)}; Fd = max(Fr, 0.60 × the rib's available yield strength {x.F.Force(frLow)}) = {x.F.Force(frd)}; two fillets, L = {Mm(rl)}: f = Fd/(2L) = {Num(frd / (2 * rl))} N/mm", tss, P.Fu, 2, "the stiffener, a weld on each side", P.RibWeld, true));
         }

         if (P.WebRibs > 0)
         {
            // The web rib's outstand runs from the web face to half of layout.B.
            double ws = layout.B / 2 - b.Tw / 2;
            L.Add(new DesignCheck { Name = "Web stiffener: width-thickness", Clause = "AISC Design Guide 4, ECP 205-2026 §10.13.8", Demand = "b/ts = " + Num(ws / tss), Capacity = Num(ratio_r), Ratio = ws / tss / ratio_r, Steps = new() { "  b = B/2 − tw/2 = " + Mm(ws) + ": b/ts ≤ 0.56·√(E/Fy) = " + Num(ratio_r) } });
         }
      }

      // The column checks: k from the column section; lb = the beam flange plus twice the weld
      // and twice the plate.
      double k = Math.Max(c.C, c.Tf);
      // A CJP flange weld or a negative weld size adds nothing to lb.
      double lb = b.Tf + 2 * (P.FlangesCjp() ? 0 : Math.Max(P.FlangeWeld, 0)) + 2 * P.Thickness;
      // Yielding is checked for the larger flange force, while crippling uses only the compression
      // force ff_c.
      double fc = Math.Max(ff, ff_c); // The larger beam flange force
      double Rn_yld = c.Tw * x.FyC * (5 * k + lb); // Eq. 10.40
      double Rn_crp = 0.8 * c.Tw * c.Tw * (1 + 3 * (lb / c.H) * Math.Pow(c.Tw / c.Tf, 1.5)) * Math.Sqrt(E26 * x.FyC * c.Tf / c.Tw);
      // These available strengths are needed only when continuity plates share the flange force.
      double Rn_o_yld = x.Avail(Rn_yld, 1.00, 1.50), Rn_o_crp = x.Avail(Rn_crp, 0.75, 2.00);
      string colWebSteps = $"  Column: d = {Mm(c.H)}, tf = {Mm(c.Tf)}, tw = {Mm(c.Tw)}, k = {Mm(k)}, Fy = {Num(x.FyC)} MPa; lb = tf + 2w + 2tp = {Mm(lb)}";
      if (!P.ContinuityPlates)
      {
         L.Add(Make26(x, "Column web local yielding", "Eq. 10.40", fc, Rn_yld, 1.00, 1.50, new() { header, colWebSteps,
            "  Ff = " + x.F.Force(fc) + "; Rn = Fyw·tw·(5k + lb) (the force more than d from the column end)" }));
         L.Add(Make26(x, "Column web crippling", "Eq. 10.42", ff_c, Rn_crp, 0.75, 2.00, new() { header, colWebSteps,
            "  Fc = M/(d − tf) − N/2 = " + x.F.Force(ff_c) + "; Rn = 0.8·tw²·[1 + 3(lb/d)(tw/tf)^1.5]·√(E·Fyw·tf/tw), E = " + Num(E26) + " MPa, Qf = 1" }));
      }
      else
      {
         double tcp = P.ContinuityThickness;
         // Example: c.B = 300, c.Tw = 12 give 150 − 6 − 20 = 124 mm per plate.
         double bcp = c.B / 2 - c.Tw / 2 - 20; // The width of one plate beside the column web
         double Ac = 2 * bcp * tcp;
         // The plates carry only the flange force exceeding the weaker of web yielding and
         // crippling, so this is zero when the web alone suffices.
         double kfc = Math.Max(0, fc - Math.Min(Rn_o_yld, Rn_o_crp)); // The force the plates must take
         L.Add(Make26(x, "Continuity plates", "§10.13.8", kfc, x.FyC * Ac, 0.90, 1.67, new() { header, colWebSteps,
            "  Ff = " + x.F.Force(fc) + "; the column web alone: yielding " + x.F.Force(Rn_o_yld) + ", crippling " + x.F.Force(Rn_o_crp) + " → the plates take " + x.F.Force(kfc),
            "  Two plates " + Num(bcp) + " × " + Num(tcp) + " mm: As = " + Num(Ac) + " mm²; Rn = Fy·As (Eq. 10.17)" }));
         // The plate's design dimensions.
         double tmin = 0.56 * Math.Sqrt(E26 / x.FyC); // AISC Design Guide 4 (the width-thickness limit)
         // The plate must be at least half the beam flange thickness and thick enough for its
         // width under the width-thickness limit.
         double need_t = Math.Max(b.Tf / 2, bcp / tmin);
         double need_b = b.B / 3 - c.Tw / 2; // b + tw/2 ≥ bf/3
         // Math.Max(1, bcp) keeps the width ratio finite when bcp is zero or negative.
         L.Add(new DesignCheck { Name = "Continuity plates: size", Clause = "ECP 205-2026 §10.13.8(d)", Demand = "t = " + Mm(tcp) + ", b = " + Mm(bcp), Capacity = "t ≥ " + Mm(need_t) + ", b ≥ " + Mm(need_b), Ratio = Math.Max(need_t / tcp, need_b / Math.Max(1, bcp)), Steps = new() { "  b + tw/2 ≥ bf/3 → b ≥ " + Mm(need_b) + "; t ≥ max(tf/2, b/(0.56·√(E/Fy))) = " + Mm(need_t) } });
         // The plate welds to the column flanges, L = 4·b, for at least 0.60 × the plates'
         // available yield strength (AISC Design Guide 39).
         if (P.ContinuityWeld > 0)
         {
            // The weld force is the plates' share or 0.60 of their available yield strength,
            // whichever is larger, spread over 4·b.
            double fd2 = Math.Max(kfc, 0.6 * x.Avail(x.FyC * Ac, 0.9, 1.67));
            double lw2 = 4 * bcp;
            L.Add(WeldCheck26(x, "Continuity plate welds", fd2 / lw2, $"Fd = {x.F.Force(fd2)} (≥ 0.60 × the plates' available yield strength, AISC Design Guide 39); to the column flange L = 4·b = {Num(lw2)} mm: f = Fd/L = {Num(fd2 / lw2)} N/mm", P.ContinuityThickness, x.FuC, 2, "the continuity plate", P.ContinuityWeld, true));
         }
      }

      // The panel zone: ECP 205-2026 Eq. 10.48, or Eq. 10.49 when α·Pr exceeds 0.4 of Py. The
      // demand is the beam flange force; the column shear Vr is left out.
      double Ab_c = c.Tw + P.DoublerThickness;
      double Py = x.FyC * c.A;
      // In ASD, Pr is scaled by 1.6 before the 0.4·Py test; above it the strength factor is 1.4 −
      // Pu/Py, e.g. Pu/Py = 0.6 gives 0.8.
      double Pu = x.Asd ? Pr * 1.6 : Pr, Fac = (Py > 0 && Pu > 0.4 * Py) ? 1.4 - Pu / Py : 1;
      double Rn_pz = 0.6 * x.FyC * c.H * Ab_c * Fac; // Eq. 10.48, × (1.4 − Ru/Ry) for Eq. 10.49
      // Fac drops below 1 exactly when the axial test is exceeded, so the clause label follows the
      // formula actually used.
      L.Add(Make26(x, "Column panel zone shear", Fac < 1 ? "Eq. 10.49" : "Eq. 10.48", ff, Rn_pz, 0.90, 1.67,
         new() { header, $"  ΣFr = M/(d − tf) + N/2 = {x.F.Force(ff)} (one beam; the column shear Vr left out, Eq. 10.50)",
            $"  Pr = {x.F.Force(Pr)}, Py = Fy·Ag = {x.F.Force(Py)}" + (Fac < 1 ? $": α·Pr > 0.4·Py → × (1.4 − α·Pr/Py) = {Num(Fac, 3)}" : ": α·Pr ≤ 0.4·Py"),
            $"  Rn = 0.6·Fy·dc·(tw + td) = 0.6 × {Num(x.FyC)} × {Num(c.H)} × ({Num(c.Tw)} + {Num(P.DoublerThickness)})" + (Fac < 1 ? $" × {Num(Fac, 3)}" : "") }));

      return L;
   }
}
