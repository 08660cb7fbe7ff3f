/*
 * Yield-line and stiffener checks for beam-to-column moment connections, each returning a
 * DesignCheck with demand, capacity, ratio and the worked steps as text. A Ctx built once per
 * connection holds the beam and column shapes, the material strengths and the ASD/LRFD choice.
 * Every check reads the same Ctx, a MomentLayout of bolt rows and an array T of bolt tensions
 * indexed like the layout's rows. PlateBending serves both the end plate and the column flange.
 * RibChecks adds the thickness and shape checks of the stiffeners and passes each stiffener's
 * force to RibWelds.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Designs and checks beam-to-column moment connections: the end plate and its bolts,
/// the continuity plates and the plate stiffeners.
/// </summary>
public static partial class ConnectionDesigner
{
    #region End plate and its bolts (AISC Design Guide 16)
    /// <summary>
    /// Yield-line bending of an end plate or a column flange (Design Guide 16, thick plate). For every bolt
    /// in tension it finds the nearest support, the effective length of the yield lines and the moment per
    /// unit length. The largest moment is checked against the plastic moment of the plate.
    /// </summary>
    private static DesignCheck PlateBending(Ctx x, MomentLayout L, double[] T, string name, double t, double fy, bool endPlate)
    {
        BeamConnection p = x.P;
        ShapeData b = x.B;
        ShapeData c = x.C;
        double maxMoment = 0.0;
        string governing = "no bolt in tension";
        for (int r = 0; r < L.Rows.Count; r++)
        {
            BoltRow boltRow = L.Rows[r];
            // A row with zero or negative tension is skipped; if every row is skipped, maxMoment
            // stays 0, the ratio comes out 0 and the step reads "no bolt in tension".
            if (T[r] <= 0.0)
            {
                continue;
            }
            double absY = Math.Abs(boltRow.Y);
            // The column flange runs on past the outermost rows, so there they get an unlimited
            // tributary length. The end plate stops at ±N/2 instead.
            double openEnd = (endPlate ? 0.0 : double.PositiveInfinity);
            // Half the spacing to the neighbouring row is positive only when Rows run from the
            // largest Y downward. For the end plate's outermost rows it is the distance to the
            // plate end at ±N/2.
            double above = ((r > 0) ? ((L.Rows[r - 1].Y - boltRow.Y) / 2.0) : ((!endPlate) ? openEnd : (L.N / 2.0 - boltRow.Y)));
            double below = ((r + 1 < L.Rows.Count) ? ((boltRow.Y - L.Rows[r + 1].Y) / 2.0) : ((!endPlate) ? openEnd : (boltRow.Y + L.N / 2.0)));
            double width = (endPlate ? L.B : c.B);
            // The width is shared equally by the bolts of a row; for example B = 250 with 2 bolts
            // gives 125 each.
            double perBolt = width / boltRow.Z.Length;
            foreach (double z in boltRow.Z)
            {
                double absZ = Math.Abs(z);
                double cY = double.PositiveInfinity;
                double cZ = double.PositiveInfinity;
                string supportY = "";
                string supportZ = "";
                if (endPlate)
                {
                    bool outside = absY > b.H / 2.0;
                    // A bolt on the extension measures to the beam flange's outer face. A bolt
                    // between the flanges measures to the flange's inner face, H/2 − Tf − |y|.
                    cY = (outside ? (absY - b.H / 2.0) : (b.H / 2.0 - b.Tf - absY));
                    supportY = "the beam flange";
                    if (!outside)
                    {
                        foreach (double rib in L.WebRibY)
                        {
                            // A stiffener replaces the flange as support when its clear distance
                            // (centre distance less half its thickness) is smaller.
                            if (Math.Abs(boltRow.Y - rib) - p.RibThickness / 2.0 < cY)
                            {
                                cY = Math.Abs(boltRow.Y - rib) - p.RibThickness / 2.0;
                                supportY = "a web stiffener";
                            }
                        }
                    }
                    if (!outside)
                    {
                        // Only bolts between the flanges have the web beside them. Extension bolts
                        // keep cZ infinite unless a flange stiffener is found.
                        cZ = absZ - b.Tw / 2.0;
                        supportZ = "the beam web";
                    }
                    if (outside)
                    {
                        foreach (double rib in L.FlangeRibZ)
                        {
                            if (Math.Abs(z - rib) - p.RibThickness / 2.0 < cZ)
                            {
                                cZ = Math.Abs(z - rib) - p.RibThickness / 2.0;
                                supportZ = "a flange stiffener";
                            }
                        }
                    }
                }
                else
                {
                    // Measured from the column web face, then reduced by max(c.C, c.Tf) − c.Tf,
                    // which is zero when C does not exceed Tf.
                    cZ = absZ - c.Tw / 2.0 - (Math.Max(c.C, c.Tf) - c.Tf);
                    supportZ = "the column web (at its fillet)";
                    if (p.ContinuityPlates)
                    {
                        // The plates are placed at ±(H − Tf)/2, the beam flange centre lines.
                        double[] plates = new double[2] { (b.H - b.Tf) / 2.0, (0.0 - (b.H - b.Tf)) / 2.0 };
                        foreach (double plateY in plates)
                        {
                            if (Math.Abs(boltRow.Y - plateY) - p.ContinuityThickness / 2.0 < cY)
                            {
                                cY = Math.Abs(boltRow.Y - plateY) - p.ContinuityThickness / 2.0;
                                supportY = "a continuity plate";
                            }
                        }
                    }
                }
                // Clamping to 1 mm keeps c positive so the moment stays finite. An infinite
                // distance stays infinite.
                cY = Math.Max(1.0, cY);
                cZ = Math.Max(1.0, cZ);
                bool yGoverns = cY <= cZ;
                double cMin = (yGoverns ? cY : cZ);
                double cOther = (yGoverns ? cZ : cY);
                string support = (yGoverns ? supportY : supportZ);
                // A second support closer than 2c makes a corner, and the yield pattern then spans
                // both directions.
                bool corner = !double.IsInfinity(cOther) && cOther < 2.0 * cMin;
                // This can be infinite for a column-flange end row, since above or below is open;
                // the Min calls then fall to the circle or edge term.
                double plateWidth = (corner ? (perBolt + above + below) : (yGoverns ? perBolt : (above + below)));
                // A free edge parallel to the yield line exists across Z at the plate or flange
                // edge. Along Y there is one only for extension bolts, at the end-plate end.
                double edge = ((!yGoverns) ? (width / 2.0 - absZ) : ((endPlate && absY > b.H / 2.0) ? (L.N / 2.0 - absY) : double.PositiveInfinity));
                double circle = System.Math.PI * 2.0 * cMin;
                double edgeLine = 4.0 * cMin + 1.25 * Math.Max(0.0, edge);
                // Example: c = 40, edge = 30, plateWidth = 125, no corner. That gives circle
                // 251.3, 4c + 1.25e = 197.5, so leff = 125. With T = 100 000 N, M = 100 000 × 40 /
                // 250 = 16 000 N·mm/mm.
                double leff = (corner ? Math.Min(circle, plateWidth) : Math.Min(Math.Min(circle, edgeLine), plateWidth));
                double moment = T[r] * cMin / (2.0 * leff);
                if (moment > maxMoment)
                {
                    maxMoment = moment;
                    bool hasEdge = !double.IsInfinity(edge);
                    bool hasPlate = !double.IsInfinity(plateWidth);
                    governing = $"Bolt at ({Num(boltRow.Y, 4)}, {Num(z, 4)}) mm, T = {x.F.Force(T[r])}: nearest support {support}, c = {Mm(cMin)}" + (corner ? (" (in a corner, the other support at " + Mm(cOther) + ")") : (hasEdge ? (", free edge e = " + Mm(edge)) : ", no free edge parallel to it")) + "; leff = min(2π·c = " + Num(circle, 4) + ((!corner && hasEdge) ? (", 4c + 1.25e = " + Num(edgeLine, 4)) : "") + (hasPlate ? (", the plate the bolt has " + Num(plateWidth, 4)) : "") + $") = {Mm(leff)}; M = T·c/(2·leff) = {Num(moment, 4)} N·mm/mm" + ((endPlate || (r != 0 && r != L.Rows.Count - 1)) ? "" : " (the column flange runs on past the end plate)");
                }
            }
        }
        // Plastic moment per unit length. With Fy = 345 and t = 20 it is 34 500 N·mm/mm; LRFD
        // gives 31 050, and dividing by 1.11 gives 27 973.
        double mp = fy * t * t / 4.0;
        double capacity = x.Avail(mp, 0.9, 1.67) / 1.11;
        DesignCheck check = new DesignCheck
        {
            Name = name,
            Clause = "AISC 360-22 §F11, Design Guide 16 (yield lines, thick plate)",
            Demand = "M = " + Num(maxMoment, 4) + " N·mm/mm",
            Capacity = Num(capacity, 4) + " N·mm/mm",
            Ratio = ((capacity > 0.0) ? (maxMoment / capacity) : double.PositiveInfinity),
            Steps = new List<string>
            {
                governing,
                $"{(x.Asd ? "Mp/Ω" : "φMp")} = {(x.Asd ? "Fy·t²/4 / 1.67" : "0.90·Fy·t²/4")} = {(x.Asd ? "" : "0.90 × ")}{Num(fy, 4)} × {Num(t, 4)}² / 4{(x.Asd ? " / 1.67" : "")} = {Num(x.Avail(mp, 0.9, 1.67), 4)} N·mm/mm; / 1.11 for a thick plate without prying (Design Guide 16) = {Num(capacity, 4)} N·mm/mm"
            }
        };
        return check;
    }
    #endregion

    #region Checks
    /// <summary>
    /// Builds the stiffener checks in a fixed order: thickness, then the flange-stiffener shape and
    /// welds, then the web-stiffener width and welds, each group only when its stiffener count is
    /// positive.
    /// </summary>
    private static List<DesignCheck> RibChecks(Ctx x, MomentLayout L, double[] T)
    {
        List<DesignCheck> checks = new List<DesignCheck>();
        BeamConnection p = x.P;
        ShapeData b = x.B;
        double ribThickness = p.RibThickness;
        double fy = p.Fy;
        // 0.56·√(E/Fy) with E = 200 000 MPa; Fy = 345 gives 13.48.
        double slenderness = 0.56 * Math.Sqrt(200000.0 / fy);
        // The stiffener must carry the web's strength at its own yield stress, so a weaker
        // stiffener steel needs a thicker plate.
        double tMin = b.Tw * x.FyB / fy;
        DesignCheck thickness = new DesignCheck
        {
            Name = "Stiffeners: thickness",
            Clause = "AISC Design Guide 4",
            Demand = "ts = " + Mm(ribThickness),
            Capacity = "≥ " + Mm(tMin),
            Ratio = tMin / ribThickness,
            Steps = new List<string>
            {
                $"ts ≥ tw·Fyb/Fys = {Num(b.Tw, 4)} × {Num(x.FyB, 4)} / {Num(fy, 4)} = {Mm(tMin)}"
            }
        };
        checks.Add(thickness);
        if (p.FlangeRibs > 0)
        {
            // The height of the extension beyond the beam face, which is the stiffener's height on
            // the plate.
            double h = L.N / 2.0 - b.H / 2.0;
            // The angle is 30° in radians, so h = 100 needs L ≥ 173.2.
            double lMin = h / Math.Tan(0.5235987755982988);
            DesignCheck shape = new DesignCheck
            {
                Name = "Flange stiffener: shape",
                Clause = "AISC Design Guide 4, §J10.8",
                Demand = "h/ts = " + Num(h / ribThickness, 4) + ", L = " + Mm(p.RibLength),
                Capacity = Num(slenderness, 4) + ", ≥ " + Mm(lMin),
                Ratio = Math.Max(h / ribThickness / slenderness, lMin / p.RibLength),
                Steps = new List<string>
                {
                    $"Height on the plate h = N/2 − d/2 = {Mm(h)}: h/ts = {Num(h / ribThickness, 4)} ≤ 0.56·√(E/Fy) = {Num(slenderness, 4)}",
                    $"Length along the flange L ≥ h / tan 30° = {Mm(lMin)} (L = {Mm(p.RibLength)})"
                }
            };
            checks.Add(shape);
            double force = 0.0;
            List<string> terms = new List<string>();
            for (int i = 0; i < L.Rows.Count; i++)
            {
                // Only tensioned rows above the top beam face count, so the bottom extension never
                // adds to this force.
                if (!(L.Rows[i].Y > b.H / 2.0) || !(T[i] > 0.0))
                {
                    continue;
                }
                // T holds the tension per bolt, so each row adds its bolt count times T.
                force += L.Rows[i].Z.Length * T[i];
                terms.Add($"{L.Rows[i].Z.Length} × {x.F.Force(T[i])}");
            }
            // FlangeRibs is positive here, so the division is guarded by the enclosing test.
            force /= p.FlangeRibs;
            string how = ((terms.Count > 0) ? $"Fr = the tension of the bolts on the extension{((p.FlangeRibs > 1) ? $" / {p.FlangeRibs} stiffeners" : "")} = ({string.Join(" + ", terms)}){((p.FlangeRibs > 1) ? $" / {p.FlangeRibs}" : "")} = {x.F.Force(force)} (the plate's share to the flange left out: conservative)" : "no bolt in tension on the extension: Fr = 0");
            checks.Add(RibWelds(x, "Flange stiffener welds", force, h, how));
        }
        if (p.WebRibs > 0)
        {
            // The outstanding width of a web stiffener, from the web face to the plate edge.
            double width = L.B / 2.0 - b.Tw / 2.0;
            checks.Add(new DesignCheck
            {
                Name = "Web stiffener: width-thickness",
                Clause = "AISC Design Guide 4, §J10.8",
                Demand = "b/ts = " + Num(width / ribThickness, 4),
                Capacity = Num(slenderness, 4),
                Ratio = width / ribThickness / slenderness,
                Steps = new List<string> { "Width from the web to the plate edge b = B/2 − tw/2 = " + Mm(width) + ": b/ts ≤ 0.56·√(E/Fy) = " + Num(slenderness, 4) }
            });
            double webForce = 0.0;
            string webHow = "no bolt in tension next to the stiffeners: Fr = 0";
            foreach (double ribY in L.WebRibY)
            {
                int above = -1;
                int below = -1;
                for (int j = 0; j < L.Rows.Count; j++)
                {
                    double y = L.Rows[j].Y;
                    // Rows at or beyond the flange inner faces are left out, so only rows between
                    // the flanges bracket a web stiffener.
                    if (Math.Abs(y) >= b.H / 2.0 - b.Tf)
                    {
                        continue;
                    }
                    // Finds the closest row at or above the stiffener and the closest row below
                    // it.
                    if (y >= ribY && (above < 0 || y < L.Rows[above].Y))
                    {
                        above = j;
                    }
                    if (y < ribY && (below < 0 || y > L.Rows[below].Y))
                    {
                        below = j;
                    }
                }
                double sum = 0.0;
                List<string> parts = new List<string>();
                foreach (int idx in new int[2] { above, below })
                {
                    if (idx >= 0 && T[idx] > 0.0)
                    {
                        // Half of the row's bolts, rounded up, sit on the stiffener's side of the
                        // web; 3 bolts give 2.
                        int half = (L.Rows[idx].Z.Length + 1) / 2;
                        sum += half * T[idx];
                        parts.Add($"{half} × {x.F.Force(T[idx])}");
                    }
                }
                // The most heavily loaded stiffener sets the force used for all the web stiffener
                // welds.
                if (sum > webForce)
                {
                    webForce = sum;
                    webHow = "Fr = the tension of the bolts on the stiffener's side of the web in the rows next to it (y = " + Mm(ribY) + ") = " + string.Join(" + ", parts) + " = " + x.F.Force(webForce);
                }
            }
            checks.Add(RibWelds(x, "Web stiffener welds", webForce, width, webHow));
        }
        return checks;
    }

    /// <summary>
    /// Welds of a stiffener: two fillets on each joint, designed for the larger of the stiffener's tension
    /// and 0.60 times its available yield strength (Design Guide 39), over the shorter of its joints.
    /// </summary>
    private static DesignCheck RibWelds(Ctx x, string name, double fr, double h, string how)
    {
        BeamConnection p = x.P;
        double ribThickness = p.RibThickness;
        // Example (LRFD): Fy = 345, ts = 10, h = 100 gives 0.6 × 0.9 × 345 000 = 186 300 N.
        double yieldShare = 0.6 * x.Avail(p.Fy * ribThickness * h, 0.9, 1.67);
        double fd = Math.Max(fr, yieldShare);
        // The weld runs on the shorter joint. With h = 100 and RibLength = 150 that is 100, so 186
        // 300 N gives 186 300 / 200 = 931.5 N/mm.
        double length = Math.Min(h, p.RibLength);
        double perMm = fd / (2.0 * length);
        string yieldText = $"0.60 × {(x.Asd ? "Fy·ts·h/1.67" : "0.90·Fy·ts·h")} = 0.60 × {(x.Asd ? "" : "0.90 × ")}{Num(p.Fy, 4)} × {Num(ribThickness, 4)} × {Num(h, 4)}{(x.Asd ? " / 1.67" : "")} = {x.F.Force(yieldShare)}";
        string who = how + "; design force Fd = max(Fr, 0.60 × the stiffener's available yield strength) (Design Guide 39) = max(" + x.F.Force(fr) + ", " + yieldText + ") = " + x.F.Force(fd) + ((fd > fr) ? " – the minimum governs" : "") + "; two fillets on each joint, the shorter of the joints " + ((length < h) ? ("(the length along the beam L = " + Mm(length) + " < h = " + Mm(h) + ")") : ("(the plate, h = " + Mm(h) + ")")) + ": f = Fd/(2·" + Num(length, 4) + ") = " + Num(perMm, 4) + " N/mm";
        return WeldCheck(x, name, perMm, who, ribThickness, p.Fu, 2, "the stiffener, a weld on each side", p.RibWeld, true);
    }

    #endregion

    /// <summary>
    /// Holds a name, thickness, Fu, E1 and a count that defaults to 1.
    /// </summary>
    private struct Ply01
    {
        public string Name;

        public double T;

        public double Fu;

        public double E1;

        public int Count;

        public Ply01(string name, double t, double fu, double e1, int count = 1)
        {
            Name = name;
            T = t;
            Fu = fu;
            E1 = e1;
            Count = count;
        }
    }

    private sealed class Sh01
    {
        public BeamConnection P;

        public ShapeData B;

        public ShapeData C;

        public double FyB;

        public double FuB;

        public double FyC;

        public double FuC;

        public double Tcol;

        public double Dh;

        public bool Flange;

        public bool Box;

        public bool CaseII;

        public double Inc = 1.0;

        public double Gamma = 1.25;

        public DesignFormat F;

        /// <summary>
        /// Gives the " × 1.2" text only when Inc exceeds 1.
        /// </summary>
        public string IncT => (Inc > 1.0) ? " × 1.2" : "";
    }

    private struct Ply
    {
        public string Name;

        public double T;

        public double Fu;

        public double Edge;

        public int Count;

        public Ply(string name, double t, double fu, double edge, int count = 1)
        {
            Name = name;
            T = t;
            Fu = fu;
            Edge = edge;
            Count = count;
        }
    }

    /// <summary>
    /// Built once per connection and read by every check. It fixes the design method, the material
    /// strengths and the bolt and hole sizes.
    /// </summary>
    private sealed class Ctx
    {
        public readonly bool Asd;

        public readonly BeamConnection P;

        public readonly ShapeData B;

        public readonly ShapeData C;

        public readonly bool Flange;

        public readonly double FyB;

        public readonly double FuB;

        public readonly double FyC;

        public readonly double FuC;

        public readonly double Fub;

        public readonly double Fnv;

        public readonly double Ab;

        public readonly double Dh;

        public readonly double DhNet;

        public readonly bool Box;

        public readonly double Tcol;

        public readonly DesignFormat F;

        public Ctx(bool asd, BeamConnection p, ShapeData b, Material bm, ShapeData c, Material cm, bool flange, DesignFormat f)
        {
            Asd = asd;
            P = p;
            B = b;
            C = c;
            Flange = flange;
            F = f;
            // When a member has no material, fixed default strengths are used.
            FyB = ((bm != null) ? SteelMaterial.Of(bm).Fy : 345.0);
            FuB = ((bm != null) ? SteelMaterial.Of(bm).Fu : 450.0);
            FyC = ((cm != null) ? SteelMaterial.Of(cm).Fy : 345.0);
            FuC = ((cm != null) ? SteelMaterial.Of(cm).Fu : 450.0);
            Fub = ConnectionDesigner.BoltFu(p.Grade);
            // The nominal shear stress factor depends on whether the threads are excluded from the
            // shear plane.
            Fnv = (p.ThreadsExcluded ? 0.563 : 0.45) * Fub;
            Ab = Math.PI * p.BoltDiameter * p.BoltDiameter / 4.0;
            Dh = ConnectionDesigner.Hole(p.BoltDiameter);
            DhNet = Dh + (ConnectionDesigner.Imperial(p.BoltDiameter) ? 1.5875 : 2.0);
            Box = c.Shape == SectionShape.HollowRect;
            // The column wall is the wall of a hollow rectangle; otherwise it is the flange or the
            // web, depending on which one the beam frames into.
            Tcol = (Box ? c.T : (flange ? c.Tf : c.Tw));
        }

        public double Avail(double rn, double phi, double omega)
        {
            // ASD divides by Ω and LRFD multiplies by φ; rn = 1000 with φ = 0.9 and Ω = 1.67 gives
            // 900 or 598.8.
            return Asd ? rn / omega : phi * rn;
        }

        public string Fac(double phi, double omega)
        {
            return (Asd ? ("/ Ω (Ω = " + Num(omega, 4) + ")") : ("× φ (φ = " + Num(phi, 4) + ")"));
        }

        public string AvName => Asd ? "Rn/Ω" : "φRn";
    }

    private sealed class EcpCtx
    {
        public BeamConnection P;

        public ShapeData B;

        public ShapeData C;

        public double FyC;

        public double FuC = 360.0;

        public double Inc = 1.0;

        public double Gamma = 1.25;

        public string AppliedNote = "";

        public DesignFormat F;
    }

    /// <summary>
    /// Per-bolt fitting result of a moment connection (Fitting26); Q stays zero whenever the prying
    /// branch is skipped.
    /// </summary>
    private sealed class Fit26
    {
        public double B;           // distance from the bolt to the supporting element

        public double A;           // distance from the bolt to the free edge, limited to 1.25b

        public double P;           // plate width p (loaded bolt line to each edge, ≤ min(1.75b, s/2) per side)

        public double Tmin;

        public double Tnp;

        public double Tc;

        public double Q;

        public double Ratio;

        public string How = "";
    }

    /// <summary>
    /// Y is the row's vertical position and Z the horizontal positions of its bolts; the bolt count
    /// is Z.Length.
    /// </summary>
    public sealed class BoltRow
    {
        public double Y;

        public double[] Z;
    }

    /// <summary>
    /// N and B serve as the plate's height and width, since the checks read ±N/2 as the plate ends
    /// and B as its width. Stiffener positions are given as Z for the flange stiffeners and Y for
    /// the web stiffeners.
    /// </summary>
    public sealed class MomentLayout
    {
        public List<BoltRow> Rows = new List<BoltRow>();

        public bool Symmetric = true;

        public double N;

        public double B;

        public double Top;

        public double Bottom;

        public bool RibTop;

        public bool RibBottom;

        public double[] FlangeRibZ = new double[0];

        public double[] WebRibY = new double[0];

        /// <summary>
        /// Computed on each read, so it always matches the current Rows.
        /// </summary>
        public int Bolts
        {
            get
            {
                int num = 0;
                foreach (BoltRow row in Rows)
                {
                    num += row.Z.Length;
                }
                return num;
            }
        }
    }
}
