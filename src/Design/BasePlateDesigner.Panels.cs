/*
 * Checks base-plate bending by cutting one quarter of the plate into panels and taking the largest
 * panel moment. The cuts run along the column faces, flanges, web, walls and ribs, and panels with
 * no support between them are merged. Panels keeps that layout on the Ctx, so PanelOutlines,
 * StiffenedBearing and ElasticPlateBending all number the same cells. Loads turns the bearing
 * results into uniform stress rectangles. PanelMoment then takes the smaller of a thin-plate or
 * cantilever moment and a cap-line moment for each panel. StiffenedTension does the rod side with
 * a 45° spread to the nearest column face or rib.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// Base-plate (column base) design.
    ///
    /// When the plate has stiffeners, the bearing-side plate bending is checked panel by
    /// panel (each cell between the lines formed by the column flanges, the column wall
    /// and the stiffeners), by thin-plate theory  <c>M = β·fp·a²</c>  with  <c>a</c> the
    /// shorter side.  Otherwise the whole-plate cantilever is used.
    /// </summary>
    public static partial class BasePlateDesigner
    {
        /// <summary>What lies along one edge of the plate at coordinate <paramref name="v"/>.</summary>
        private static string EdgeName(Ctx c, bool vertical, double v, bool held)
        {
            // The plate edge is tested before the held flag, so an outer edge is always called the
            // plate edge even when it is free. An inner line that is not held is an open side,
            // whatever lies along it.
            BasePlate p = c.P;
            ShapeData s = c.S;
            // hx and hz from Faces are compared at half their value here, so they act as full
            // column extents.
            Faces(s, out double hx, out double hz);

            if (vertical)
            {
                if (Near(v, p.N / 2)) return "plate edge";
                if (!held) return "open side (no support)";
                foreach (double x in WebStiffenerX(p, s))
                    if (Near(v, Math.Abs(x))) return "web stiffener";
                if (IsI(s) && (Near(v, s.H / 2 - s.Tf) || Near(v, s.H / 2))) return "flange";
                if (IsBox(s) && Near(v, s.H / 2 - s.T)) return "box wall";
                if (Near(v, hx / 2)) return s.Shape == SectionShape.HollowCircle ? "tube" : "box wall";
                // Any other held line falls back to the generic name.
                return "column";
            }
            else
            {
                if (Near(v, p.B / 2)) return "plate edge";
                if (!held) return "open side (no support)";
                foreach (double z in FlangeStiffenerZ(p, s))
                    if (Near(v, Math.Abs(z))) return "flange stiffener";
                if (IsI(s) && Near(v, s.Tw / 2)) return "web";
                if (IsBox(s) && Near(v, s.B / 2 - s.T)) return "box wall";
                if (Near(v, hz / 2)) return s.Shape == SectionShape.HollowCircle ? "tube" : "box wall";
                return "column";
            }
        }

        /// <summary>
        /// Groups equal names in first-seen order and counts them, so [flange, web stiffener,
        /// flange] reads "2 flanges and the web stiffener". Open sides get their own plural.
        /// </summary>
        private static string Words(List<string> l)
        {
            var distinct = new List<string>();
            var count = new Dictionary<string, int>();
            foreach (string x in l)
            {
                if (!count.ContainsKey(x)) { count[x] = 0; distinct.Add(x); }
                count[x]++;
            }
            var parts = new List<string>();
            foreach (string d in distinct)
                parts.Add(count[d] == 1 ? d : $"{count[d]} {(d.StartsWith("open side") ? "open sides (no support)" : d + "s")}");
            // Three or more parts join as "a, the b and the c". An empty list gives an empty
            // string, which callers test with Length.
            if (parts.Count > 1) return string.Join(", the ", parts.GetRange(0, parts.Count - 1)) + " and the " + parts[parts.Count - 1];
            return parts.Count == 1 ? parts[0] : "";
        }

        /// <summary>
        /// The plate cells as outlines for the drawing (numbered as in the calculation),
        /// without computing the bearing.  Empty when the plate has no stiffeners.
        /// </summary>
        public static List<PanelOutline> PanelOutlines(BasePlate p, ShapeData s)
        {
            var outs = new List<PanelOutline>();
            // A null plate or section, a plate without stiffeners or a non-null Geometry result
            // all give an empty list.
            if (p == null || s == null || !p.HasStiffeners || Geometry(p, s) != null) return outs;
            // The code and steel given here only let a Ctx be built. Just the geometry, number and
            // name of each panel are copied out.
            var c = new Ctx(Code.Aisc, false, p, s, new SteelMaterial { Fy = 250, Fu = 400 }, new DesignFormat(new UnitSystem()));
            foreach (Panel q in Panels(c))
                outs.Add(new PanelOutline
                { Number = q.Number, Name = q.Name, X0 = q.X0, X1 = q.X1, Z0 = q.Z0, Z1 = q.Z1 });
            return outs;
        }

        /// <summary>
        /// Works on the quarter plate x in [0, N/2], z in [0, B/2]. The first result is kept on
        /// c.PanelCache and returned on every later call with the same Ctx.
        /// </summary>
        private static List<Panel> Panels(Ctx c)
        {
            // Cached on the context: several checks may ask for the panels.
            if (c.PanelCache != null) return c.PanelCache;
            BasePlate p = c.P;
            ShapeData s = c.S;
            double hx = p.N / 2, hz = p.B / 2;
            Faces(s, out double fx, out double fz);

            // grid lines: the column faces, flanges, web, walls and stiffeners
            var xs = new SortedSet<double> { 0, hx };
            var zs = new SortedSet<double> { 0, hz };
            // Lines within 0.05 of either end are dropped and the rest are rounded to 3 decimals.
            // So a face that matches the plate edge or centre, or two lines a rounding apart, give
            // one grid line.
            void add(SortedSet<double> set, double v, double max)
            { if (v > 0.05 && v < max - 0.05) set.Add(Math.Round(v, 3)); }
            add(xs, fx / 2, hx); add(zs, fz / 2, hz);
            if (IsI(s)) { add(xs, s.H / 2 - s.Tf, hx); add(zs, s.Tw / 2, hz); }
            if (IsBox(s)) { add(xs, s.H / 2 - s.T, hx); add(zs, s.B / 2 - s.T, hz); }
            foreach (double x in WebStiffenerX(p, s)) add(xs, x, hx);
            foreach (double z in FlangeStiffenerZ(p, s)) add(zs, z, hz);

            // Both arrays come out in ascending order from the sorted sets, so neighbouring
            // entries bound one cell.
            double[] X = new double[xs.Count], Z = new double[zs.Count];
            xs.CopyTo(X); zs.CopyTo(Z);

            // cells, minus those under the column
            var cells = new List<Cell>();
            for (int i = 0; i + 1 < X.Length; i++)
                for (int j = 0; j + 1 < Z.Length; j++)
                {
                    // Slivers narrower than 0.5 in either direction are skipped. A cell is judged
                    // to be under the column by its midpoint alone.
                    if (X[i + 1] - X[i] < 0.5 || Z[j + 1] - Z[j] < 0.5) continue;
                    if (UnderColumn(s, (X[i] + X[i + 1]) / 2, (Z[j] + Z[j + 1]) / 2)) continue;
                    cells.Add(new Cell { X0 = X[i], X1 = X[i + 1], Z0 = Z[j], Z1 = Z[j + 1] });
                }

            // combine cells that line up and have no support between them, so the plate
            // is checked as a whole and not in strips
            for (bool changed = true; changed;)
            {
                // Merges in z (along true) run until none is left, then merges in x, and the outer
                // loop repeats both until neither finds a pair. Each merge restarts the scan
                // because RemoveAt shifts the indices. Two cells merge only when they share a
                // whole edge and less than 0.5 of it is supported.
                changed = false;
                foreach (bool along in new[] { true, false })
                {
                    for (bool again = true; again;)
                    {
                        again = false;
                        for (int i = 0; i < cells.Count && !again; i++)
                            for (int j = 0; j < cells.Count && !again; j++)
                            {
                                if (i == j) continue;
                                Cell a = cells[i], b = cells[j];
                                // Cell a grows to cover b, and b leaves the list.
                                if (!along && Near(a.X1, b.X0) && Near(a.Z0, b.Z0) && Near(a.Z1, b.Z1) && SupportOnX(c, a.X1, a.Z0, a.Z1) < 0.5)
                                { a.X1 = b.X1; cells.RemoveAt(j); again = changed = true; }
                                else if (along && Near(a.Z1, b.Z0) && Near(a.X0, b.X0) && Near(a.X1, b.X1) && SupportOnZ(c, a.Z1, a.X0, a.X1) < 0.5)
                                { a.Z1 = b.Z1; cells.RemoveAt(j); again = changed = true; }
                            }
                    }
                }
            }

            var outs = new List<Panel>();
            foreach (Cell q in cells)
            {
                double lx = q.X1 - q.X0, lz = q.Z1 - q.Z0;
                // An edge counts as held when supports cover at least half its length. For
                // example, a 200 long side needs 100 of support.
                bool fullX0 = SupportOnX(c, q.X0, q.Z0, q.Z1) >= 0.5 * lz, fullX1 = SupportOnX(c, q.X1, q.Z0, q.Z1) >= 0.5 * lz;
                bool fullZ0 = SupportOnZ(c, q.Z0, q.X0, q.X1) >= 0.5 * lx, fullZ1 = SupportOnZ(c, q.Z1, q.X0, q.X1) >= 0.5 * lx;

                var q2 = new Panel { X0 = q.X0, X1 = q.X1, Z0 = q.Z0, Z1 = q.Z1 };
                // A cell on the centre line with no support there continues onto the
                // other side of it, with the same span and the same outer support.
                if (q.X0 < 0.05 && SupportOnX(c, 0, q.Z0, q.Z1) < 0.5) { q2.X0 = -q.X1; fullX0 = fullX1; }
                // For example, a cell from z = 0 to 120 with nothing on z = 0 becomes -120 to 120.
                // Its z = 0 side then takes the held state of the z = 120 side.
                if (q.Z0 < 0.05 && SupportOnZ(c, 0, q.X0, q.X1) < 0.5) { q2.Z0 = -q.Z1; fullZ0 = fullZ1; }
                // held counts the held sides after mirroring and picks the model below. Two or
                // more gives a thin-plate solution, one a cantilever, and none the cap check
                // alone.
                int held = (fullX0 ? 1 : 0) + (fullX1 ? 1 : 0) + (fullZ0 ? 1 : 0) + (fullZ1 ? 1 : 0);

                var heldBy = new List<string>();
                var freeAt = new List<string>();
                var sides = new[] { Tuple.Create(true, q2.X0, fullX0), Tuple.Create(true, q2.X1, fullX1),
                                    Tuple.Create(false, q2.Z0, fullZ0), Tuple.Create(false, q2.Z1, fullZ1) };
                // EdgeName gets the absolute coordinate because a mirrored side lies at a negative
                // value.
                foreach (var cc in sides) (cc.Item3 ? heldBy : freeAt).Add(EdgeName(c, cc.Item1, Math.Abs(cc.Item2), cc.Item3));
                q2.Held = Words(heldBy); q2.Free = Words(freeAt);
                var heldGeo = new List<string>();
                if (fullX0) heldGeo.Add("x = " + DesignFormat.Num(q2.X0, 4));
                if (fullX1) heldGeo.Add("x = " + DesignFormat.Num(q2.X1, 4));
                if (fullZ0) heldGeo.Add("z = " + DesignFormat.Num(q2.Z0, 4));
                if (fullZ1) heldGeo.Add("z = " + DesignFormat.Num(q2.Z1, 4));
                // Supports lists the held sides by coordinate, or says that none is held.
                q2.Supports = held == 0 ? "no edge (part of the plate without ribs)" : string.Join(", ", heldGeo);

                // Plate gets the spans of q2, not of the unmirrored cell q, and which of the four
                // sides are held.
                if (held >= 2) q2.Plate = Plate(q2.Lx, q2.Lz, fullX0, fullX1, fullZ0, fullZ1);
                else if (held == 1)
                {
                    // one held edge: a cantilever off that edge, unless the edge is the column face
                    q2.AlongX = fullX0 || fullX1; q2.Reversed = fullX1 || fullZ1;
                    // fy is the coordinate of the one held side, checked in the order X0, X1, Z0,
                    // Z1.
                    double fy = fullX0 ? q2.X0 : fullX1 ? q2.X1 : fullZ0 ? q2.Z0 : q2.Z1;
                    if (q2.AlongX ? Near(Math.Abs(fy), fx / 2) : (!IsI(s) && Near(Math.Abs(fy), fz / 2))) q2.CapOnly = true;
                }
                else q2.CapOnly = true;

                // the cap lines past the column faces
                double cx = (q.X0 + q.X1) / 2, cz = (q.Z0 + q.Z1) / 2;
                // The past-face tests use the centre of the unmirrored cell.
                bool pastFaceX = cx > fx / 2, pastFaceZ = cz > fz / 2;
                double wf = (s.Shape == SectionShape.WideFlange ? 0.95 : 0.95) * fx / 2;
                double wfz = (IsI(s) ? 0.8 : 0.95) * fz / 2;
                // CapMFace marks a cell that starts at the column face, within 0.05.
                if (pastFaceX) { q2.CapM = wf; q2.CapMFace = q.X0 <= fx / 2 + 0.05; }
                if (pastFaceZ) { q2.CapN = wfz; q2.CapNFace = q.Z0 <= fz / 2 + 0.05; }
                if (!pastFaceX && !pastFaceZ && IsI(s)) q2.YieldLine = Math.Sqrt(s.H * s.B) / 4;

                // the name says where the cell is
                q2.Name = pastFaceX && pastFaceZ ? "corner"
                        : pastFaceX ? (IsI(s) ? "beyond the flange" : "beyond the column")
                        : pastFaceZ ? "beside the column"
                        : IsI(s) ? "between the flanges"
                        : IsBox(s) ? "inside the box" : "inside";
                // Panels are numbered from 1 in cell order, which is the order the drawing and the
                // working both show.
                q2.Number = outs.Count + 1;
                outs.Add(q2);
            }
            c.PanelCache = outs;
            return outs;
        }

        /// <summary>The stiffener segments, each with its tributary width.</summary>
        private static List<Rib> Ribs(Ctx c)
        {
            BasePlate p = c.P;
            ShapeData s = c.S;
            double hx = p.N / 2, hz = p.B / 2;
            var rs = new List<Rib>();
            double[] flange = FlangeStiffenerZ(p, s), web = WebStiffenerX(p, s);

            for (int i = 0; i < flange.Length; i++)
            {
                double z = flange[i];
                // Only stiffeners at zero or positive coordinates make a Rib. Each rib's band runs
                // halfway to its neighbours, or to -hz and hz at the ends. With z = {-80, 80} and
                // hz = 150, the -80 entry is skipped and the 80 rib gets lo = 0, hi = 150.
                if (z < -1e-9) continue;
                double lo = i > 0 ? (flange[i] + flange[i - 1]) / 2 : -hz;
                double hi = i + 1 < flange.Length ? (flange[i] + flange[i + 1]) / 2 : hz;
                double box = FlangeRibStart(s, z);
                // Count is 2 for a rib on the centre line and 4 for one off it, covering its
                // mirrored copies.
                rs.Add(new Rib
                {
                    Name = flange.Length == 1 ? "flange stiffener" : "flange stiffener at z = " + DesignFormat.Num(z, 4),
                    Count = 2 * (Math.Abs(z) < 1e-6 ? 1 : 2), AlongX = true,
                    X0 = box, X1 = hx, Z0 = lo, Z1 = hi, Face = box, Edge = hx
                });
            }
            Faces(s, out double fx, out double fz);
            for (int i = 0; i < web.Length; i++)
            {
                double x = web[i];
                if (x < -1e-9) continue;
                double lo = i > 0 ? (web[i] + web[i - 1]) / 2 : -fx / 2;
                // A web rib band starts at -fx/2 for the first rib and ends at the column face or
                // the rib, whichever is farther, for the last.
                double hi = i + 1 < web.Length ? (web[i] + web[i + 1]) / 2 : Math.Max(x, fx / 2);
                double box = WebRibStart(s, x);
                rs.Add(new Rib
                {
                    Name = web.Length == 1 ? "web stiffener" : "web stiffener at x = " + DesignFormat.Num(x, 4),
                    Count = 2 * (Math.Abs(x) < 1e-6 ? 1 : 2), AlongX = false,
                    X0 = lo, X1 = hi, Z0 = box, Z1 = hz, Face = box, Edge = hz
                });
            }
            // Ribs with a non-positive Lr are dropped.
            rs.RemoveAll(r => r.Lr <= 0);
            return rs;
        }

        private static List<Load> Loads(Ctx c, Bear bx, Bear by, double fpA, bool hasMy)
        {
            BasePlate p = c.P;
            double hx = p.N / 2, hz = p.B / 2;
            var ls = new List<Load>();
            // The major-axis block spans the whole width in z and runs in from the compressed edge
            // at x = N/2. It covers the full length for a Pure result, half the plate at fpA when
            // NoSolution is set, and otherwise Y capped at N. With N = 400 and Y = 150 it covers x
            // = 50 to 200.
            if (!bx.Uplift && bx.fp > 0)
            {
                double w = bx.Pure ? p.N : bx.NoSolution ? hx : Math.Min(p.N, bx.Y);
                double fpx = bx.NoSolution ? fpA : bx.fp;
                ls.Add(new Load { Fp = fpx, X0 = hx - w, X1 = hx, Z0 = -hz, Z1 = hz,
                    Text = bx.Pure ? "fp = " + DesignFormat.Num(fpx, 4) + " MPa over the whole plate"
                         : $"major axis: fp = {DesignFormat.Num(fpx, 4)} MPa over Y = {DesignFormat.Mm(w)} from the compressed edge" });
            }
            // A minor-axis block is added only with hasMy and a non-uplift, non-Pure minor result
            // with positive fp. It runs in from z = B/2 across the whole length.
            if (hasMy && !by.Uplift && by.fp > 0 && !by.Pure)
            {
                double w = by.NoSolution ? hz : Math.Min(p.B, by.Y);
                double fpy = by.NoSolution ? fpA : by.fp;
                ls.Add(new Load { Fp = fpy, X0 = -hx, X1 = hx, Z0 = hz - w, Z1 = hz,
                    Text = $"minor axis: fp = {DesignFormat.Num(fpy, 4)} MPa over Y = {DesignFormat.Mm(w)} from the compressed edge" });
            }
            return ls;
        }

        /// <summary>Bending moment of one panel under one stress block.</summary>
        private static double PanelMoment(Panel q, Load ld)
        {
            // The overlap of the panel and the stress block, so a block may load only part of a
            // panel.
            double ax0 = Math.Max(q.X0, ld.X0), ax1 = Math.Min(q.X1, ld.X1);
            double az0 = Math.Max(q.Z0, ld.Z0), az1 = Math.Min(q.Z1, ld.Z1);
            if (ax1 <= ax0 || az1 <= az0) return 0;          // no bearing on this panel

            double m1;
            // The thin-plate moment works in panel-local coordinates, so the loaded patch is
            // shifted by X0 and Z0.
            if (q.Plate != null)
                m1 = ld.Fp * q.Plate.MaxMoment(ax0 - q.X0, ax1 - q.X0, az0 - q.Z0, az1 - q.Z0);
            else if (q.CapOnly)
                m1 = double.PositiveInfinity;                 // no thin-plate equations; the cap check decides
            else
            {
                // a cell with only one held edge is a cantilever off that edge
                double edge = q.AlongX ? (q.Reversed ? q.X1 : q.X0) : (q.Reversed ? q.Z1 : q.Z0);
                // Moments of the loaded strip are taken about the held edge. With the edge at 100
                // and load from 150 to 250, d1 = 50, d2 = 150 and M = fp·(150² − 50²)/2 =
                // 10000·fp.
                double a = q.AlongX ? ax0 : az0, o = q.AlongX ? ax1 : az1;
                double d1 = Math.Abs(a - edge), d2 = Math.Abs(o - edge);
                m1 = ld.Fp * Math.Abs(d2 * d2 - d1 * d1) / 2;
            }

            // The column cap: the part of the bearing past the cap line,
            // in M = fp*(p^2 - L^2)/2.
            double capM = double.PositiveInfinity;
            if (!double.IsNaN(q.CapM) && ax1 > q.CapM)
            {
                // When the panel starts at the column face and the load reaches that start, l is 0
                // and the arm counts from the cap line. For example, CapM = 95 with load from 100
                // to 200 gives p2 = 105 and M = fp·105²/2 = 5512.5·fp.
                double l = q.CapMFace && ax0 <= q.X0 + 1e-9 ? 0 : Math.Max(0, ax0 - q.CapM), p2 = ax1 - q.CapM;
                capM = Math.Min(capM, ld.Fp * (p2 * p2 - l * l) / 2);
            }
            if (!double.IsNaN(q.CapN) && az1 > q.CapN)
            {
                double l = q.CapNFace && az0 <= q.Z0 + 1e-9 ? 0 : Math.Max(0, az0 - q.CapN), p2 = az1 - q.CapN;
                double cn = ld.Fp * (p2 * p2 - l * l) / 2;
                // When both cap lines apply, the larger of the two directions is used.
                capM = double.IsInfinity(capM) ? cn : Math.Max(capM, cn);
            }
            if (q.YieldLine > 0)
                capM = Math.Min(capM, ld.Fp * q.YieldLine * q.YieldLine / 2);
            if (double.IsInfinity(m1) && double.IsInfinity(capM)) return 0;   // no way to take it
            // The panel moment is the smaller of the plate model and the cap check, so the cap can
            // only lower a thin-plate or cantilever result.
            return Math.Min(m1, capM);
        }

        /// <summary>The bearing-side plate checked panel by panel under the stress blocks.</summary>
        private static DesignCheck StiffenedBearing(Ctx c, Bear bx, Bear by, double fpA, double mA, string mHow, bool hasMy)
        {
            List<Load> ls = Loads(c, bx, by, fpA, hasMy);
            // No stress block means no bearing-side check.
            if (ls.Count == 0) return null;
            var steps = new List<string>();
            foreach (Load l in ls) steps.Add("Bearing: " + l.Text);

            double m = 0;
            foreach (Panel q in Panels(c))
            {
                double mp = 0;
                // Each panel takes its worst block, and the governing M is the largest over all
                // panels.
                foreach (Load ld in ls) mp = Math.Max(mp, PanelMoment(q, ld));
                string at = $"P{q.Number} ({q.Name}), {DesignFormat.Num(q.Lx, 4)} × {DesignFormat.Num(q.Lz, 4)} mm";
                if (mp <= 0)
                {
                    steps.Add(at + ": no bearing on it");
                    continue;
                }
                // The β shown is back-calculated from the moment using the largest fp of all
                // blocks and the square of the shorter span.
                string how = q.CapOnly
                    ? (q.Held.Length > 0 ? "held only by the " + q.Held + " along one side" : "nothing holds it") + " – taken as the plate without stiffeners (DG1 cantilever)"
                    : q.Plate != null
                        ? "held by the " + q.Held + (q.Free.Length > 0 ? ", free at the " + q.Free : "") + " – thin-plate theory, M = β·fp·a² with a = " + DesignFormat.Mm(Math.Min(q.Lx, q.Lz)) + " (the shorter side), β = " + DesignFormat.Num(mp / Math.Max(1e-9, MaxFp(ls)) / Math.Pow(Math.Min(q.Lx, q.Lz), 2), 3)
                        : $"held only by the {q.Held} – a cantilever {DesignFormat.Mm(q.AlongX ? q.Lx : q.Lz)} long";
                steps.Add($"{at}: {how}: M = {DesignFormat.Num(mp, 4)} N·mm/mm");
                m = Math.Max(m, mp);
            }
            if (m <= 0) return null;
            steps.Add(mHow);
            // Moment capacity grows with tp², so tp,req = tp·sqrt(M/available). A ratio of 0.64
            // with tp = 25 gives 20.
            steps.Add($"M / available = {DesignFormat.Num(m, 4)} / {DesignFormat.Num(mA, 4)} = {DesignFormat.Num(m / mA, 3)} → tp,req = {DesignFormat.Mm(Math.Sqrt(m / mA) * c.P.Tp)} (tp = {DesignFormat.Mm(c.P.Tp)})");
            return new DesignCheck
            {
                Name = "Plate bending (bearing side)",
                Clause = c.Cl("§F11 (plate panels: thin-plate theory)", "plate panels: thin-plate theory", "plate panels: thin-plate theory", "§2.6.5.2 (plate panels: thin-plate theory)"),
                Demand = "M = " + DesignFormat.Num(m, 4) + " N·mm/mm",
                Capacity = DesignFormat.Num(mA, 4) + " N·mm/mm", Ratio = m / mA, Steps = steps
            };
        }

        /// <summary>Plate bending under the linear bearing stress of the cracked elastic section.</summary>
        private static DesignCheck ElasticPlateBending(Ctx c, Elastic e, double mA, string mHow)
        {
            BasePlate p = c.P;
            ShapeData s = c.S;
            double hx = p.N / 2, hz = p.B / 2;
            // Returns null when e.C is not positive.
            if (e.C <= 1e-9) return null;

            // the extent of the compressed region
            double x0 = hx, z0 = hz;
            // x0 and z0 become the smallest coordinates of the region's points, capped at the
            // plate edge. The compressed region is taken as the rectangle from them to the edges.
            foreach (double[] r in e.Region) { x0 = Math.Min(x0, r[0]); z0 = Math.Min(z0, r[1]); }

            // The neutral-axis depth hx + S0/Bx is added only when Bz is zero and Bx is positive.
            var steps = new List<string> { "Bearing stress from the cracked elastic section (see Concrete Bearing): fc = " + DesignFormat.Num(e.FcMax, 4) + " MPa at the compressed edge, 0 at the neutral axis" + (Math.Abs(e.Bz) < 1e-12 && e.Bx > 0 ? " (c = " + DesignFormat.Mm(hx + e.S0 / e.Bx) + " from the edge)" : "") };
            double m = 0;

            if (c.Stiffened)
            {
                // With ribs the plate is checked panel by panel; each panel takes the
                // largest stress on it as uniform over the compressed region.
                steps.Add("Each panel takes the largest stress on it as uniform");
                foreach (Panel q in Panels(c))
                {
                    // the stress at the panel's outer corner
                    double fp = Math.Max(0, e.Sigma(Math.Min(q.X1, hx), Math.Min(q.Z1, hz)));
                    string at = $"P{q.Number} ({q.Name}), {DesignFormat.Num(q.Lx, 4)} × {DesignFormat.Num(q.Lz, 4)} mm";
                    double mp = fp > 0 ? PanelMoment(q, new Load { Fp = fp, X0 = x0, X1 = hx, Z0 = z0, Z1 = hz }) : 0;
                    if (mp <= 0)
                    {
                        steps.Add(at + ": no bearing on it");
                        continue;
                    }
                    double sp = Math.Min(q.Lx, q.Lz);
                    string how = q.CapOnly
                        ? (q.Held.Length > 0 ? "held only by the " + q.Held + " along one side" : "nothing holds it") + " – taken as a cantilever from the column"
                        : q.Plate != null
                            ? "held by the " + q.Held + (q.Free.Length > 0 ? ", free at the " + q.Free : "") + " – thin-plate theory, M = β·fp·a², a = " + DesignFormat.Mm(sp) + ", β = " + DesignFormat.Num(mp / fp / (sp * sp), 3)
                            : $"held only by the {q.Held} – a cantilever {DesignFormat.Mm(q.AlongX ? q.Lx : q.Lz)} long";
                    steps.Add($"{at}: fp = {DesignFormat.Num(fp, 4)} MPa; {how}: M = {DesignFormat.Num(mp, 4)} N·mm/mm");
                    m = Math.Max(m, mp);
                }
            }
            else
            {
                // No ribs: a cantilever along each axis under the linear stress; the
                // larger moment governs.
                Dir major = Major(c), minor = Minor(c);
                foreach (bool bendingAboutX in new[] { true, false })
                {
                    // major.m and minor.n are the cantilever lengths, and origin is the root, n in
                    // from the compressed edge.
                    double n = bendingAboutX ? major.m : minor.n;
                    double origin = (bendingAboutX ? hx : hz) - n;
                    double mom = 0;
                    if (n <= 0) continue;
                    // A midpoint rule with 400 strips of width n/400, where only compressive
                    // stress adds, each times its lever u from the root. A uniform 5 MPa over n =
                    // 100 gives 5·100²/2 = 25000 N·mm/mm.
                    for (int k = 0; k < 400; k++)
                    {
                        double u = (k + 0.5) / 400 * n;
                        // Stress is read along the plate's outer edge: z = B/2 for the major axis
                        // and x = N/2 for the minor.
                        double sp = bendingAboutX ? e.Sigma(origin + u, hz) : e.Sigma(hx, origin + u);
                        if (sp > 0) mom += sp * u * n / 400;
                    }
                    double s0 = Math.Max(0, bendingAboutX ? e.Sigma(origin, hz) : e.Sigma(hx, origin));
                    string line = $"Cantilever {(bendingAboutX ? "m" : "n")} = {DesignFormat.Mm(n)} from {(bendingAboutX ? "0.95d" : (IsI(s) ? "0.8bf" : "0.95b"))}: σ = {DesignFormat.Num(s0, 4)} MPa at the root to {DesignFormat.Num(e.FcMax, 4)} MPa at the edge; M = ∫ σ·(distance from the root) = {DesignFormat.Num(mom, 4)} N·mm/mm";
                    steps.Add(line);
                    if (mom > m) m = mom;
                }
            }
            if (m <= 0) return null;
            steps.Add(mHow);
            steps.Add($"M / available = {DesignFormat.Num(m, 4)} / {DesignFormat.Num(mA, 4)} = {DesignFormat.Num(m / mA, 3)} → tp,req = {DesignFormat.Mm(Math.Sqrt(m / mA) * p.Tp)} (tp = {DesignFormat.Mm(p.Tp)})");
            return new DesignCheck
            {
                Name = "Plate bending (bearing side)",
                Clause = c.Stiffened ? "§2.6.5.2 (plate panels: thin-plate theory)" : "§2.6.5.2",
                Demand = "M = " + DesignFormat.Num(m, 4) + " N·mm/mm",
                Capacity = DesignFormat.Num(mA, 4) + " N·mm/mm", Ratio = m / mA, Steps = steps
            };
        }


        /// <summary>
        /// The largest stress over the blocks, or 0 for an empty list.
        /// </summary>
        private static double MaxFp(List<Load> l)
        {
            double f = 0;
            foreach (Load x in l) f = Math.Max(f, x.Fp);
            return f;
        }

        /// <summary>45° spread from each rod to the nearest support (column face or rib).</summary>
        private static DesignCheck StiffenedTension(Ctx c, List<double[]> rodT, double mA, string mHow)
        {
            BasePlate p = c.P;
            ShapeData s = c.S;
            // Here hx and hz are the column's extents from Faces, not half the plate.
            Faces(s, out double hx, out double hz);
            double ts = p.StiffenerThickness;
            // The rod layout gives the plate width per rod at each rod line.
            List<RodRow> layout = RodLayout(p, out _);

            // mt starts at −1, so the check is null when no rod is in tension. The best values
            // keep the rod that gave the largest moment.
            double mt = -1, bestc = 0, bestb = 0, bestd = 0, bestFaceD = double.PositiveInfinity;
            double Twin = 0;
            bool againstColumn = true;
            foreach (double[] r in rodT)
            {
                if (r[2] <= 0) continue;
                double ax = Math.Abs(r[0]), az = Math.Abs(r[1]);
                // inside means the rod lies within the column's outer rectangle.
                bool inside = ax < hx / 2 && az < hz / 2;
                bool ri;
                // Outside the column, d is the distance to the nearest point of that rectangle.
                double d = inside ? SteelDistance(s, ax, az, out ri)
                                  : Math.Sqrt(Math.Pow(Math.Max(0, ax - hx / 2), 2) + Math.Pow(Math.Max(0, az - hz / 2), 2));
                double dRib = double.PositiveInfinity;
                // A rib counts only when the rod lies at or beyond where the rib starts. The
                // distance is measured to its face, half the rib thickness off its line.
                foreach (double z in FlangeStiffenerZ(p, s)) if (ax >= FlangeRibStart(s, z)) dRib = Math.Min(dRib, Math.Abs(az - z) - ts / 2);
                foreach (double x in WebStiffenerX(p, s)) if (az >= WebRibStart(s, x)) dRib = Math.Min(dRib, Math.Abs(ax - x) - ts / 2);
                // c is at least 1, and a tie goes to the column face.
                double dd = Math.Max(1, Math.Min(d, dRib));
                bool wc = d <= dRib;
                int ncol = 1;
                // ncol is the rod count of the layout row at this rod's x, or 1 if no row matches
                // within 0.01.
                foreach (RodRow row in layout) if (Math.Abs(row.X - r[0]) < 0.01) ncol = row.Z.Length;
                // Against a rib the width is at least c and at least half of the plate length
                // beyond the column depth.
                double beff;
                if (!wc)
                    // against the nearest rib
                    beff = Math.Max(dd, (p.N - hx) / 2);
                else if (inside)
                    beff = 2 * dd;                       // between two rods: overlapping cones
                else if (ax >= hx / 2)                    // beside the column flange
                    beff = p.B / ncol;
                else                                      // behind the column web
                    beff = p.N / Math.Max(1, layout.Count);
                // Because beff is capped at 2c, M never falls below T/2.
                beff = Math.Min(2 * dd, beff);            // the 45° spread gives at most 2c
                // Example: T = 50000 N, c = 60 beside the flange, B = 400 and two rods in the row
                // give beff = min(120, 200) = 120 and M = 50000·60/120 = 25000 N·mm/mm.
                double v = r[2] * dd / beff;
                if (v > mt) { mt = v; bestc = dd; bestb = beff; bestd = d; bestFaceD = dRib; Twin = r[2]; againstColumn = wc; }
            }
            if (mt < 0) return null;
            var steps = new List<string>();
            // The force note points to a different check for Ecp01.
            steps.Add($"Rod force: T = {c.F.Force(Twin)} (the rod with the largest plate moment; " + (c.Code == Code.Ecp01 ? "from the cracked section analysis, see Anchor Rod" : "see Anchor rod tension") + ")");
            steps.Add($"Nearest support of the rod: {(againstColumn ? "the column face" : "a rib")}, c = {DesignFormat.Mm(bestc)} (column face {DesignFormat.Mm(bestd)}" + (double.IsInfinity(bestFaceD) ? "" : ", rib " + DesignFormat.Mm(bestFaceD)) + ")");
            steps.Add($"beff = 2c ≤ the plate width of one rod = {DesignFormat.Mm(bestb)}; M = T·c/beff = {c.F.Force(Twin)} × {DesignFormat.Num(bestc, 4)} / {DesignFormat.Num(bestb, 4)} = {DesignFormat.Num(mt, 4)} N·mm/mm");
            steps.Add(mHow);
            return new DesignCheck
            {
                Name = "Plate bending (tension side)",
                Clause = c.Cl("§F11 (45° spread to the nearest support)", "45° spread to the nearest support", "45° spread to the nearest support", "§2.6.5.2 (45° spread)"),
                Demand = "M = " + DesignFormat.Num(mt, 4) + " N·mm/mm",
                Capacity = DesignFormat.Num(mA, 4) + " N·mm/mm", Ratio = mt / mA, Steps = steps
            };
        }

    }
}
