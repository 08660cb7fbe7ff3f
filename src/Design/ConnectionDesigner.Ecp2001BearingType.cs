/*
 * Checks one side of a bearing-type bolted end-plate connection under moment M, shear V and axial
 * force N. Bolt rows are placed by their distance from the compression edge, and a bisection finds
 * the neutral axis. The moment of inertia of that virtual section then gives the stress in the
 * outermost bolt, which is combined with bolt shear. Bearing at the nearest plate edge and
 * compression at the plate edge are checked separately, and each check is appended as a
 * DesignCheck with report lines to the caller's list.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Design;

public static partial class ConnectionDesigner {
    // Bearing-type bolted moment connection: the neutral axis of the virtual section (compression
    // block of width B plus the effective bolt areas in tension), combined bolt tension and shear,
    // bolt bearing and plate compression. Returns the tension force of the outermost bolt.
    private static double BearingType01(EcpCtx x, List<DesignCheck> list, MomentLayout L, double M, double V, double N,
                                        bool topT, string side, string applied, double hb, double tb, double tp, double d,
                                        double As, string asNote, int nTot, double inc, string incT) {
        BeamConnection b = x.P;
        ShapeData c = x.C;
        double width = L.B;
        double height = L.N;
        double fub = BoltGrades.Fub(b.Grade);
        double ab = Math.PI * d * d / 4;
        // Each tensioned bolt counts with 0.7 of its gross area: for d = 20 mm, Ab ≈ 314.2 mm² and
        // Aeff ≈ 219.9 mm².
        double aeff = 0.7 * ab;

        // y is measured from the compression edge
        var ys = new List<double>();
        var counts = new List<int>();
        foreach (BoltRow row in L.Rows) {
            // With tension at the top the compression edge is L.Bottom, otherwise L.Top. ys and
            // counts stay index-aligned with L.Rows, so report row i + 1 is L.Rows[i].
            ys.Add(topT ? row.Y - L.Bottom : L.Top - row.Y);
            counts.Add(row.Z.Length);
        }

        // first moment of the compression block less that of the bolt rows in tension
        Func<double, double> balance = depth => {
            double sum = width * depth * depth / 2;
            for (int i = 0; i < ys.Count; i++)
                if (ys[i] > depth) sum -= counts[i] * aeff * (ys[i] - depth);
            return sum;
        };
        // balance is negative at depth 0 and rises with depth, so it has one root. Example: B =
        // 200 mm and one row of 2 bolts (Aeff 219.9 mm²) at y = 400 give 100·x² = 439.8·(400 − x),
        // so x ≈ 39.8 mm. 200 halvings are far more than double precision needs.
        double lo = 0, hi = height;
        for (int it = 0; it < 200; it++) {
            double mid = (lo + hi) / 2;
            if (balance(mid) > 0) hi = mid; else lo = mid;
        }
        double na = (lo + hi) / 2;

        // This is the block's own B·x³/3 plus parallel-axis terms for the rows beyond the axis
        // only. yMax is the farthest tensioned row. In the example, Iv ≈ 4.20e6 + 439.8·360.2² ≈
        // 6.13e7 mm⁴.
        double iv = width * na * na * na / 3;
        double yMax = 0;
        for (int i = 0; i < ys.Count; i++)
            if (ys[i] > na) {
                iv += counts[i] * aeff * (ys[i] - na) * (ys[i] - na);
                yMax = Math.Max(yMax, ys[i]);
            }

        // A compressive N is dropped from bolt tension because it bears by contact, as the report
        // says.
        double tension = Math.Max(N, 0);
        // Axial tension is shared equally over all nTot bolts, and the bending stress is taken at
        // the outermost tensioned row.
        double ft1 = tension / (nTot * aeff) + M * (yMax - na) / iv;
        // The shear area is the full Ab when the threads are excluded from the shear plane,
        // otherwise the As passed in.
        double shearArea = b.ThreadsExcluded ? ab : As;
        double q1 = V / (nTot * shearArea);
        double shearFactor = BoltGrades.ShearFactor01(b.Grade);
        double fAll = 0.33 * fub * inc;
        double qAll = shearFactor * fub * inc;
        // The check passes at ≤ 1. For example, ft1/Fall = 0.6 and q1/qall = 0.6 give 0.72.
        double ratio = Math.Pow(ft1 / fAll, 2) + Math.Pow(q1 / qAll, 2);
        string grade = BoltGrades.Short(b.Grade);

        // The equation label for qall switches from 6.2 to 6.1 when shearFactor exceeds 0.22.
        var steps = new List<string> {
            applied,
            "# Bolt Properties",
            $"  M{Num(d, 4)} grade {grade} (snug-tight, bearing type): Fub = {Num(fub, 4)} MPa, Ab = πd²/4 = {Mm2(ab)}, As = {Mm2(As)}{asNote}, Aeff = 0.7·Ab = {Mm2(aeff)}",
            $"  Fall = 0.33·Fub{incT} = {Num(fAll, 4)} MPa (Eq. 6.7); qall = {Num(shearFactor, 4)}·Fub{incT} = {Num(qAll, 4)} MPa (Eq. {(shearFactor > 0.22 ? "6.1" : "6.2")})",
            $"# Neutral Axis of the Virtual Section (h × B = {Num(height, 4)} × {Num(width, 4)} mm)",
            "  Tension at the " + side + "; y is measured from the compression edge",
            "  B·x²/2 = Σ n·Aeff·(y − x) (the rows above x): x = " + Mm(na),
            "| Row | y (mm) | Bolts | y − x (mm) |",
        };
        // Only the rows below the tension side of the axis (y > x) are tabulated, matching the
        // terms summed into Iv.
        for (int i = 0; i < ys.Count; i++)
            if (ys[i] > na)
                steps.Add($"| {i + 1} | {Num(ys[i], 4)} | {counts[i]} | {Num(ys[i] - na, 4)} |");
        steps.Add("  Iv = B·x³/3 + Σ n·Aeff·(y − x)² = " + Num(iv, 4) + " mm⁴");
        steps.Add("# Bolt Stresses");
        steps.Add(tension > 0
            ? $"  ft1 = T/(n·Aeff) + M·(y1 − x)/Iv = {Num(ft1, 4)} MPa (T = N = {Ff(x, tension)}, y1 = {Mm(yMax)})"
            : $"  ft1 = M·(y1 − x)/Iv = {Num(ft1, 4)} MPa (y1 = {Mm(yMax)}{(N < 0 ? "; the compression N bears by contact" : "")})");
        steps.Add($"  q1 = Q/(n·{(b.ThreadsExcluded ? "Ab" : "As")}) = {Num(q1, 4)} MPa (n = {nTot}{(b.ThreadsExcluded ? ", threads excluded" : ", threads in the shear plane")})");
        steps.Add($"# Ratio = (ft1/Fall)² + (q1/qall)² = ({Num(ft1, 4)}/{Num(fAll, 4)})² + ({Num(q1, 4)}/{Num(qAll, 4)})² = {Num(ratio, 3)} → {(ratio <= 1 ? "OK" : "not OK")}");
        list.Add(new DesignCheck {
            Name = "Bolt Tension and Shear", Clause = "§4-19-2-3, Eq. 6.8",
            Demand = $"ft1 = {Num(ft1, 4)} MPa, q1 = {Num(q1, 4)} MPa",
            Capacity = $"Fall = {Num(fAll, 4)} MPa, qall = {Num(qAll, 4)} MPa",
            Ratio = ratio,
            Steps = steps,
        });

        // bolt bearing: the smallest distance of a bolt row to the top or bottom edge (Table 6.2)
        double edge = double.PositiveInfinity;
        // This is the smallest vertical distance of any row to either edge. With no rows it stays
        // infinite and α becomes 1.2.
        foreach (BoltRow row in L.Rows) edge = Math.Min(edge, Math.Min(L.Top - row.Y, row.Y - L.Bottom));
        // For d = 20 mm and e = 55 mm, e ≥ 2.5d = 50 but e < 3d = 60, so α = 1.0. Anything below
        // 2d takes 0.6, which the report labels 1.5d.
        double alpha = edge >= 3 * d ? 1.2 : edge >= 2.5 * d ? 1.0 : edge >= 2 * d ? 0.8 : 0.6;
        // When a column shape is given, the thinner of plate and flange and the lower of the two
        // Fu values govern.
        double tMin = c != null ? Math.Min(tp, c.Tf) : tp;
        double fu = c != null ? Math.Min(b.Fu, x.FuC) : b.Fu;
        double rb = alpha * fu * inc * d * tMin;
        // Shear is shared equally by every bolt, as in q1.
        double qPerBolt = V / nTot;
        double bearRatio = qPerBolt / rb;
        list.Add(new DesignCheck {
            Name = "Bolt Bearing", Clause = "§6.4.2, Eq. 6.4",
            Demand = "Q/n = " + Ff(x, qPerBolt),
            Capacity = "Rb = " + Ff(x, rb),
            Ratio = bearRatio,
            Steps = new List<string> {
                applied,
                $"  d = {Mm(d)}, end distance e = {Mm(edge)} (to the top / bottom edge), t min = {Mm(tMin)} ({(c != null ? "plate or column flange" : "plate")}), Fu = {Num(fu, 4)} MPa",
                $"  α = {Num(alpha, 4)} (e ≥ {(alpha >= 1.2 ? "3d" : alpha >= 1.0 ? "2.5d" : alpha >= 0.8 ? "2d" : "1.5d")}, Table 6.2)",
                "  Rb = α·Fu·d·t min" + incT + " = " + Ff(x, rb),
                "  Q/n = " + Ff(x, qPerBolt),
                $"# Ratio = (Q/n) / Rb = {Num(x.F.ForceValue(qPerBolt), 4)} / {Num(x.F.ForceValue(rb), 4)} = {Num(bearRatio, 3)} → {(bearRatio <= 1 ? "OK" : "not OK")}",
            },
        });

        // plate compression at the compression edge of the virtual section
        double fc = M * na / iv;
        double fcAll = 0.72 * b.Fy * inc;
        double compRatio = fc / fcAll;
        list.Add(new DesignCheck {
            Name = "Plate Compression", Clause = "§4-19-2-3",
            Demand = "fc = " + Num(fc, 4) + " MPa",
            Capacity = Num(fcAll, 4) + " MPa",
            Ratio = compRatio,
            Steps = new List<string> {
                applied,
                $"  x = {Mm(na)}, Iv = {Num(iv, 4)} mm⁴ (see Bolt Tension and Shear), Fy = {Num(b.Fy, 4)} MPa",
                "  fc = M·x/Iv = " + Num(fc, 4) + " MPa",
                $"  Allowable 0.72·Fy{incT} = {Num(fcAll, 4)} MPa",
                $"# Ratio = fc / (0.72·Fy) = {Num(fc, 4)} / {Num(fcAll, 4)} = {Num(compRatio, 3)} → {(compRatio <= 1 ? "OK" : "not OK")}",
            },
        });

        // This equals ft1·Aeff, the force in the outermost bolt.
        return tension / nTot + aeff * M * (yMax - na) / iv;
    }
}
