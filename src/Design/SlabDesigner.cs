/*
 * Designs the shell areas of a model after its members: laminated panels go to
 * CompositePanelDesigner, stud walls to StudWallShearDesigner, and every other area is designed as
 * reinforced concrete by ACI 318-25. A concrete area is tiled by its shell elements (one cell
 * each): every point of every element (its centre and corners) under every strength combination
 * gives the Wood–Armer moments of the four reinforcement layers, the steel they need with the
 * membrane tension and the minimum, the one-way shear and, for a wall, the axial compression. The
 * area keeps the largest values with their combinations and checks them against the section's
 * depth and, where it has bars, the bars provided. Punching is checked where a concrete column
 * meets a concrete slab. Moments are taken positive when they put the −z face in tension.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>The design of the slabs, walls and panels of a model.</summary>
public static class SlabDesigner
{
    private const string Aci = "ACI 318-25 ";

    /// <summary>A wall: an area whose plane is nearer vertical than horizontal.</summary>
    public static bool IsWallArea(AreaElement a) => Math.Abs(a.GeometricNormal.Z) < Math.Sqrt(0.5);

    /// <summary>Designs every area of the model and the punching at its columns.</summary>
    public static void Run(DrawingModel model, DesignResults res, Action<string>? progress = null, string prefix = "Design")
    {
        res.Areas.Clear();
        res.Punching.Clear();
        List<AreaElement> areas = model.Areas();
        int k = 0;
        foreach (AreaElement a in areas)
        {
            k++;
            progress?.Invoke($"{prefix}: area {a.Id} ({k} of {areas.Count}) …");
            ShellSection? ss = model.ShellSectionOf(a);
            if (CompositePanelDesigner.IsLaminated(model, a)) res.Areas.Add(CompositePanelDesigner.DesignArea(model, res, a));
            else if (ss is { StudWall: true }) res.Areas.Add(StudWallShearDesigner.DesignArea(model, res, a));
            else res.Areas.Add(Concrete(model, res, a, ss));
        }
        Punching(model, res);
    }

    /// <summary>The eight shell forces of every point of a cell under one result: the value itself,
    /// or the four sign cases of a spectrum (normal values and Mxy/Nxy taking either sign).</summary>
    private static IEnumerable<double[]> PointForces(AnalysisResult r, int cell)
    {
        ShellElement se = r.Shells[cell];
        bool spec = r.Spectrum.Count > 0;
        for (int p = -1; p < 4; p++)
        {
            double[] f;
            if (p < 0) f = se.Forces;
            else if (se.NodeForces == null) break;
            else f = se.NodeForces[p];
            var sig = new double[8];
            if (spec)
                for (int i = 0; i < 8; i++)
                    foreach (SpectrumTerm t in r.Spectrum) sig[i] += Math.Abs(t.Factor) * t.Result.ShellForce(cell, i, p, t.Direction);
            for (int lc = 0; lc < (spec ? 4 : 1); lc++)
            {
                double se1 = lc % 2 == 0 ? 1.0 : -1.0, sk = lc < 2 ? 1.0 : -1.0;
                var e = new double[8];
                for (int i = 0; i < 8; i++) e[i] = f[i] + (i is 2 or 7 ? sk : se1) * sig[i];
                yield return e;
            }
        }
    }

    /// <summary>Wood–Armer design moments of the four layers (top x, top y, bottom x, bottom y),
    /// each as a magnitude that puts its face in tension.</summary>
    internal static double[] WoodArmer(double mx, double my, double mxy)
    {
        double a = Math.Abs(mxy);
        // bottom (−z) face: positive moments
        double bx = mx + a, by = my + a;
        if (bx < 0) { bx = 0; by = Math.Abs(mx) > 1e-12 ? my + a * a / Math.Abs(mx) : 0; }
        else if (by < 0) { by = 0; bx = Math.Abs(my) > 1e-12 ? mx + a * a / Math.Abs(my) : 0; }
        // top (+z) face: negative moments
        double tx = mx - a, ty = my - a;
        if (tx > 0) { tx = 0; ty = Math.Abs(mx) > 1e-12 ? my - a * a / Math.Abs(mx) : 0; }
        else if (ty > 0) { ty = 0; tx = Math.Abs(my) > 1e-12 ? mx - a * a / Math.Abs(my) : 0; }
        return new[] { Math.Max(0, -tx), Math.Max(0, -ty), Math.Max(0, bx), Math.Max(0, by) };
    }

    /// <summary>Steel for a moment per metre (N·mm/m) at depth d: As (mm²/m), infinite when the
    /// concrete cannot take it.</summary>
    internal static double SteelFor(double mu, double d, double fc, double fy)
    {
        if (mu <= 0) return 0;
        double rn = mu / (0.9 * 1000 * d * d);
        double term = 1 - 2 * rn / (0.85 * fc);
        if (term < 0) return double.PositiveInfinity;
        return 0.85 * fc / fy * (1 - Math.Sqrt(term)) * 1000 * d;
    }

    private static AreaDesign Concrete(DrawingModel model, DesignResults res, AreaElement a, ShellSection? ss)
    {
        UnitSystem u = model.Units;
        Material? mat = model.GetMaterial(a.MaterialId);
        var d = new AreaDesign { Area = a, Material = mat!, Section = ss, IsWall = IsWallArea(a) };
        if (mat == null || mat.Type != MaterialType.Concrete)
            return Refuse(d, "Only concrete slabs and walls, composite panels (laminated shell sections) and stud shear walls are designed.");
        if (ss == null || ss.Thickness <= 0)
            return Refuse(d, "The area has no shell section with a thickness.");
        ConcreteMaterial cm = ConcreteMaterial.Of(mat);
        double fc = cm.Fc28, fy = cm.FyRebar, lambda = cm.Lambda;
        double h = ss.Thickness * u.LengthToMm;
        double cover = ss.CoverFor(mat);
        d.H = h;
        for (int i = 0; i < 4; i++)
        {
            d.DLayer[i] = ss.Reinforced ? ss.EffectiveDepth(i) : h - cover;
            d.Provided[i] = ss.Reinforced ? ss.As(i) : 0;
        }
        d.D = Math.Min(d.DLayer[0], d.DLayer[2]);
        if (d.D <= 0) return Refuse(d, $"The cover ({DesignFormat.Num(cover)} mm) leaves no effective depth in the {DesignFormat.Num(h)} mm section.");
        // §7.6.1.1 / §24.4.3.2: 0.0018·Ag in each direction for fy ≥ 420 MPa (not less than 0.0014)
        double rhoMin = Math.Max(0.0014, 0.0018 * Math.Min(1.0, 420 / fy));
        d.AsMin[0] = d.AsMin[1] = rhoMin * 1000 * h;
        List<AnalysisResult> sets = DesignEngine.LrfdSets(res).FindAll(r => r.Shells.Count > 0);
        if (sets.Count == 0)
            return Refuse(d, "There is no strength (LRFD) load combination – Load Cases → Generate, or Design → Combinations.");
        AnalysisResult r0 = sets[0];
        for (int k = 0; k < r0.Shells.Count; k++)
        {
            ShellElement se = r0.Shells[k];
            if (!ReferenceEquals(se.Area, a)) continue;
            var pts = new Point3D[se.Nodes.Length];
            for (int j = 0; j < pts.Length; j++) pts[j] = r0.NodePositions[se.Nodes[j]];
            d.Cells.Add(new SlabCell { Index = k, Corners = pts, Centre = se.Centre });
        }
        if (d.Cells.Count == 0) return Refuse(d, "The area has no shell elements in the analysis.");
        if (d.IsWall)
        {
            Frame3 ax = r0.Shells[d.Cells[0].Index].Axes;
            d.VerticalAxis = Math.Abs(ax.Ex.Z) >= Math.Abs(ax.Ey.Z) ? "x" : "y";
        }
        double fM = u.ForceToN * 1000;                    // a moment per width → N·mm per metre
        double fV = u.ForceToN / u.LengthToMm * 1000;     // a force per width → N per metre
        double rootFc = Math.Min(Math.Sqrt(fc), 8.3);
        double dv = 0.5 * (d.DLayer[0] + d.DLayer[1] + d.DLayer[2] + d.DLayer[3]) / 2;
        double lambdaS = Math.Min(1.0, Math.Sqrt(2 / (1 + 0.004 * dv)));
        double phiVc = 0.75 * 0.17 * lambdaS * lambda * rootFc * 1000 * dv;            // §22.5.5.1, N/m
        double phiPn = 0.65 * 0.80 * 0.85 * fc * 1000 * h;                               // §22.4.2, N/m (plain section)
        // the governing values of the area
        var worstAs = new double[4]; var worstM = new double[4]; var worstC = new string[4];
        double mWorst = 0, vWorst = 0, pWorst = 0; string mC = "", vC = "", pC = "";
        foreach (AnalysisResult r in sets)
        {
            if (r.Shells.Count != r0.Shells.Count) continue;
            foreach (SlabCell cell in d.Cells)
                foreach (double[] e in PointForces(r, cell.Index))
                {
                    // The shell's Mxx and Myy put the +z face in tension when positive, so they turn sign.
                    double[] mu = WoodArmer(-e[0] * fM, -e[1] * fM, e[2] * fM);
                    double nx = e[5] * fV, ny = e[6] * fV, nxy = Math.Abs(e[7]) * fV;
                    for (int i = 0; i < 4; i++)
                    {
                        // membrane tension (with its shear) shared by the two faces
                        double nt = Math.Max(0, (i % 2 == 0 ? nx : ny) + nxy) / 2;
                        double As = SteelFor(mu[i], d.DLayer[i], fc, fy) + nt / (0.9 * fy);
                        if (mu[i] > 0 || nt > 0) As = Math.Max(As, d.AsMin[i % 2] / 2);
                        if (As > cell.As[i]) { cell.As[i] = As; cell.AsForces[i] = mu[i]; }
                        if (As > worstAs[i]) { worstAs[i] = As; worstM[i] = mu[i]; worstC[i] = r.Title; }
                        if (mu[i] > mWorst) { mWorst = mu[i]; mC = r.Title; }
                    }
                    double vu = Math.Sqrt(e[3] * e[3] + e[4] * e[4]) * fV;
                    cell.ShearRatio = Math.Max(cell.ShearRatio, vu / phiVc);
                    if (vu > vWorst) { vWorst = vu; vC = r.Title; }
                    if (d.IsWall)
                    {
                        double pu = Math.Max(0, -(d.VerticalAxis == "x" ? nx : ny));
                        cell.CompressionRatio = Math.Max(cell.CompressionRatio, pu / phiPn);
                        if (pu > pWorst) { pWorst = pu; pC = r.Title; }
                    }
                }
        }
        for (int i = 0; i < 4; i++)
        {
            d.AsMax[i] = worstAs[i];
            d.AsMaxCombo[i] = worstC[i] ?? "";
        }
        string[] layer = { "top (+z) x", "top (+z) y", "bottom (−z) x", "bottom (−z) y" };
        d.Info.Add($"h = {DesignFormat.Mm(h)}, f'c = {DesignFormat.Stress(fc)}, fy = {DesignFormat.Stress(fy)}, λ = {DesignFormat.Num(lambda)}; "
                   + $"effective depths {DesignFormat.Num(d.DLayer[0])} / {DesignFormat.Num(d.DLayer[1])} / {DesignFormat.Num(d.DLayer[2])} / {DesignFormat.Num(d.DLayer[3])} mm (top x, top y, bottom x, bottom y)");
        d.Info.Add(ss.Reinforced ? "Bars: " + ss.ReinforcementText : "The shell section has no bars: the required steel is reported.");
        d.Info.Add($"{d.Cells.Count} elements, {sets.Count} strength combinations" + (d.IsWall ? $"; vertical along local {d.VerticalAxis}" : ""));
        // flexure: the largest layer moment against the tension-controlled limit of the section (§21.2.2)
        double dMin = Math.Min(Math.Min(d.DLayer[0], d.DLayer[1]), Math.Min(d.DLayer[2], d.DLayer[3]));
        double aMax = Beta1(fc) * 0.375 * dMin;
        double phiMnMax = 0.9 * 0.85 * fc * 1000 * aMax * (dMin - aMax / 2);
        d.Checks.Add(new DesignCheck
        {
            Name = "Flexure (section depth)", Clause = Aci + "§8.3, §21.2.2, §22.2", Combination = mC,
            Demand = "Mu = " + DesignFormat.Num(mWorst / 1e6) + " kN·m/m", Capacity = "φMn,max = " + DesignFormat.Num(phiMnMax / 1e6) + " kN·m/m",
            Ratio = mWorst / phiMnMax,
            Steps = new List<string>
            {
                "Wood–Armer design moments of the four layers from Mx, My and Mxy at the centre and corners of every element",
                $"Tension-controlled limit (εt = 0.005): c = 0.375·d = 0.375 × {DesignFormat.Num(dMin)} mm, a = β1·c = {DesignFormat.Mm(aMax)}",
                $"φMn,max = 0.9 × 0.85·f'c·b·a·(d − a/2) = {DesignFormat.Num(phiMnMax / 1e6)} kN·m/m (b = 1 m)"
            }
        });
        for (int i = 0; i < 4; i++)
        {
            double req = worstAs[i];
            var steps = new List<string>
            {
                $"Mu = {DesignFormat.Num(worstM[i] / 1e6)} kN·m/m, d = {DesignFormat.Mm(d.DLayer[i])}: As = ρ·b·d with ρ = 0.85·f'c/fy·(1 − √(1 − 2·Rn/(0.85·f'c))), Rn = Mu/(0.9·b·d²)",
                $"plus half the membrane tension N/(0.9·fy); at least half of As,min = {DesignFormat.Num(rhoMin, 3)}·b·h = {DesignFormat.Num(d.AsMin[0])} mm²/m (§7.6.1.1, §24.4.3.2)"
            };
            if (ss.Reinforced)
            {
                double prov = d.Provided[i];
                d.Checks.Add(new DesignCheck
                {
                    Name = "Reinforcement " + layer[i], Clause = Aci + "§7.6, §22.2", Combination = worstC[i] ?? "", Group = "Reinforcement",
                    Demand = "As,req = " + DesignFormat.Num(req) + " mm²/m", Capacity = "As,prov = " + DesignFormat.Num(prov) + " mm²/m",
                    Ratio = prov > 0 ? req / prov : req > 0 ? double.PositiveInfinity : 0, Steps = steps
                });
            }
            else
                d.Checks.Add(new DesignCheck
                {
                    Name = "Required steel " + layer[i], Clause = Aci + "§7.6, §22.2", Combination = worstC[i] ?? "", Group = "Reinforcement",
                    Demand = "As,req = " + DesignFormat.Num(req) + " mm²/m", Capacity = "–", Ratio = double.NaN, Steps = steps
                });
        }
        if (ss.Reinforced)
            foreach (SlabCell c in d.Cells)
            {
                double m = 0;
                for (int i = 0; i < 4; i++)
                    m = Math.Max(m, d.Provided[i] > 0 ? c.As[i] / d.Provided[i] : c.As[i] > 0 ? double.PositiveInfinity : 0);
                c.ReinforcementRatio = m;
            }
        d.Checks.Add(new DesignCheck
        {
            Name = "One-way shear", Clause = Aci + "§22.5", Combination = vC,
            Demand = "Vu = " + DesignFormat.Num(vWorst / 1000) + " kN/m", Capacity = "φVc = " + DesignFormat.Num(phiVc / 1000) + " kN/m",
            Ratio = vWorst / phiVc,
            Steps = new List<string>
            {
                "Vu = √(Qx² + Qy²), the resultant transverse shear at the centre and corners of every element",
                $"λs = √(2/(1 + 0.004·d)) ≤ 1 = {DesignFormat.Num(lambdaS, 3)} (d = {DesignFormat.Mm(dv)})",
                $"φVc = 0.75 × 0.17·λs·λ·√f'c·b·d = {DesignFormat.Num(phiVc / 1000)} kN/m (§22.5.5.1, no shear reinforcement)"
            }
        });
        if (d.IsWall)
            d.Checks.Add(new DesignCheck
            {
                Name = "Wall compression", Clause = Aci + "§11.5, §22.4", Combination = pC,
                Demand = "Pu = " + DesignFormat.Num(pWorst / 1000) + " kN/m", Capacity = "φPn = " + DesignFormat.Num(phiPn / 1000) + " kN/m",
                Ratio = pWorst / phiPn,
                Steps = new List<string> { $"φPn,max = 0.65 × 0.80 × 0.85·f'c·b·h = {DesignFormat.Num(phiPn / 1000)} kN/m (the bars not counted; slenderness not included)" }
            });
        d.Notes.Add("Reinforcement by the Wood–Armer moments, with the membrane forces shared equally by the two faces; moments positive put the −z face in tension.");
        d.Notes.Add("Not designed: shear reinforcement, deflections, crack widths" + (d.IsWall ? ", wall slenderness and boundary elements." : "."));
        return d;
    }

    private static double Beta1(double fc) => fc <= 28 ? 0.85 : fc >= 55 ? 0.65 : 0.85 - 0.05 * (fc - 28) / 7;

    private static AreaDesign Refuse(AreaDesign d, string why)
    {
        d.Supported = false;
        d.NotSupportedReason = why;
        return d;
    }

    /// <summary>Two-way shear where a concrete column meets a designed concrete slab (§22.6, §8.4.4.2),
    /// as an interior, edge or corner column by the sides of its critical section that lie on the slab.</summary>
    private static void Punching(DrawingModel model, DesignResults res)
    {
        List<AnalysisResult> sets = DesignEngine.LrfdSets(res).FindAll(r => r.Shells.Count > 0);
        if (sets.Count == 0) return;
        UnitSystem u = model.Units;
        AnalysisResult r0 = sets[0];
        List<AreaDesign> slabs = res.Areas.FindAll(ad => ad.Supported && ad.IsConcrete && !ad.IsWall);
        Dictionary<AreaElement, List<OpeningElement>> holes = model.OpeningsByArea();
        double tol = model.GeometryTolerance;
        // a point is on the slab when a designed concrete slab holds it and none of that slab's openings does
        bool OnSlab(Point3D q) => slabs.Exists(sd => sd.Area.Contains(q, tol)
            && !(holes.TryGetValue(sd.Area, out List<OpeningElement>? hs) && hs.Exists(h => h.Contains(q, -tol))));
        foreach (AreaDesign ad in slabs)
        {
            var nodes = new HashSet<int>();
            foreach (SlabCell c in ad.Cells) foreach (int k in r0.Shells[c.Index].Nodes) nodes.Add(k);
            foreach (Node n in model.Nodes)
            {
                if (!r0.NodeIndex.TryGetValue(n, out int idx) || !nodes.Contains(idx)) continue;
                var cols = new List<Member>();
                foreach (Member m in model.Members())
                    if ((m.N1 == n || m.N2 == n) && DesignEngine.IsColumn(m) && model.MaterialOf(m) is { Type: MaterialType.Concrete })
                        cols.Add(m);
                if (cols.Count == 0) continue;
                Section? sec = model.GetSection(cols[0].SectionId);
                ShapeData? s = sec != null ? ShapeData.From(sec, u) : null;
                if (s == null) continue;
                res.Punching.Add(PunchingAt(ad, n, cols, s, sets, u, OnSlab));
            }
        }
    }

    private static PunchingCheck PunchingAt(AreaDesign ad, Node n, List<Member> cols, ShapeData s, List<AnalysisResult> sets, UnitSystem u, Func<Point3D, bool> onSlab)
    {
        ConcreteMaterial cm = ConcreteMaterial.Of(ad.Material);
        double fc = cm.Fc28, lambda = cm.Lambda, d = 0.5 * (ad.DLayer[2] + ad.DLayer[3]);
        bool round = s.IsRound;
        double c1 = round ? s.D : s.H, c2 = round ? s.D : s.B;
        // the critical section, d/2 off the column faces, in the slab's plane (mm from the node, c1 along x): a side
        // whose middle is off the slab (past its edge or in an opening) is dropped, and the sides that met it end at
        // the column's face (the slab taken to reach the column's outer face)
        Point3D nz = ad.Area.GeometricNormal, o = n.Position;
        Point3D At(double x, double y) => o + new Point3D(x, y, -(nz.X * x + nz.Y * y) / nz.Z) * (1 / u.LengthToMm);
        double hx = (c1 + d) / 2, hy = (c2 + d) / 2;
        bool[] off = { !onSlab(At(0, -hy)), !onSlab(At(hx, 0)), !onSlab(At(0, hy)), !onSlab(At(-hx, 0)) };
        double x0 = off[3] ? -c1 / 2 : -hx, x1 = off[1] ? c1 / 2 : hx, y0 = off[0] ? -c2 / 2 : -hy, y1 = off[2] ? c2 / 2 : hy;
        double[] px = { x0, x1, x1, x0 }, py = { y0, y0, y1, y1 };
        int dropped = 0;
        double len = 0, xc = 0, yc = 0;
        for (int i = 0; i < 4; i++)
        {
            if (off[i]) { dropped++; continue; }
            int j = (i + 1) % 4;
            double l = Math.Abs(px[j] - px[i]) + Math.Abs(py[j] - py[i]);
            len += l; xc += l * (px[i] + px[j]) / 2; yc += l * (py[i] + py[j]) / 2;
        }
        xc /= len; yc /= len;
        // the polar moment of the critical section about its centroid for each axis (§8.4.4.2.3): every side adds
        // l·d·e², a side across the axis also d·l³/12 + l·d³/12; c is the farthest point from the centroid
        double jc1 = 0, jc2 = 0, e1 = 0, e2 = 0;
        for (int i = 0; i < 4; i++)
        {
            if (off[i]) continue;
            int j = (i + 1) % 4;
            double l = Math.Abs(px[j] - px[i]) + Math.Abs(py[j] - py[i]), ex = (px[i] + px[j]) / 2 - xc, ey = (py[i] + py[j]) / 2 - yc;
            double own = d * l * l * l / 12 + l * d * d * d / 12;
            jc1 += l * d * ex * ex + (i % 2 == 0 ? own : 0);
            jc2 += l * d * ey * ey + (i % 2 == 1 ? own : 0);
            e1 = Math.Max(e1, Math.Max(Math.Abs(px[i] - xc), Math.Abs(px[j] - xc)));
            e2 = Math.Max(e2, Math.Max(Math.Abs(py[i] - yc), Math.Abs(py[j] - yc)));
        }
        string position = dropped == 0 ? "interior" : dropped == 1 ? "edge" : "corner";
        double alphaS = dropped == 0 ? 40 : dropped == 1 ? 30 : 20;
        double b1 = x1 - x0, b2 = y1 - y0;
        double b0 = round ? Math.PI * (s.D + d) * len / (2 * (c1 + c2 + 2 * d)) : len;
        double beta = Math.Max(c1, c2) / Math.Max(1e-9, Math.Min(c1, c2));
        double lambdaS = Math.Min(1.0, Math.Sqrt(2 / (1 + 0.004 * d)));
        double rootFc = Math.Min(Math.Sqrt(fc), 8.3);
        double vc = lambdaS * lambda * rootFc * Math.Min(0.33, Math.Min(0.17 * (1 + 2 / beta), 0.083 * (2 + alphaS * d / b0)));
        double phiVc = 0.75 * vc;
        double gv1 = 1 - 1 / (1 + 2.0 / 3 * Math.Sqrt(b1 / b2)), gv2 = 1 - 1 / (1 + 2.0 / 3 * Math.Sqrt(b2 / b1));
        var p = new PunchingCheck { Node = n, Column = cols[0], Slab = ad.Area, Position = position, B0 = b0, D = d, B1 = b1, B2 = b2, PhiVc = phiVc };
        foreach (AnalysisResult r in sets)
        {
            double nUp = 0, mA = 0, mB = 0;
            foreach (Member m in cols)
                foreach (MemberForces f in MemberForces.AllFrom(r, m, u))
                {
                    if (f.X.Count == 0) continue;
                    int k = ReferenceEquals(m.N1, n) ? 0 : f.X.Count - 1;
                    bool below = m.N1.Position.Z + m.N2.Position.Z < 2 * n.Position.Z;
                    nUp += below ? -f.N[k] : f.N[k];
                    mA += Math.Abs(f.M[k]);
                    mB += Math.Abs(f.Mo[k]);
                }
            double vu = Math.Abs(nUp);
            double stress = vu / (b0 * d) + gv1 * mA * e1 / jc1 + gv2 * mB * e2 / jc2;
            if (stress / phiVc > p.Ratio || p.Combination.Length == 0)
            {
                p.Vu = vu; p.Mua = mA; p.Mub = mB; p.StressU = stress; p.Ratio = stress / phiVc; p.Combination = r.Title;
            }
        }
        var fmt = new DesignFormat(u);
        p.Steps.Add($"Column {DesignFormat.Mm(c1)} × {DesignFormat.Mm(c2)}{(round ? " (round)" : "")}, d = {DesignFormat.Mm(d)}, {position} column ({4 - dropped} sides of the critical section on the slab): b0 = {DesignFormat.Mm(b0)}, b1 = {DesignFormat.Mm(b1)}, b2 = {DesignFormat.Mm(b2)}");
        p.Steps.Add($"Vu = {fmt.Force(p.Vu)} (the column forces at the node), Mu = {fmt.Moment(p.Mua)} and {fmt.Moment(p.Mub)}");
        p.Steps.Add($"vu = Vu/(b0·d) + γv·Mu·c/Jc (both directions, about the centroid of the critical section) = {DesignFormat.Num(p.StressU, 4)} MPa (§8.4.4.2)");
        p.Steps.Add($"φvc = 0.75·λs·λ·√f'c·min(0.33, 0.17(1 + 2/β), 0.083(2 + αs·d/b0)) = {DesignFormat.Num(phiVc, 4)} MPa, λs = {DesignFormat.Num(lambdaS, 3)}, αs = {alphaS} ({position} column, §22.6.5.2)");
        for (int i = 0; i < 4; i++)
            if (!off[i]) p.Sides.Add(new[] { At(px[i], py[i]), At(px[(i + 1) % 4], py[(i + 1) % 4]) });
        return p;
    }
}
