/*
 * Lays out a bolted moment end plate and checks its geometry. Coordinates are y from the beam's
 * mid-depth (up is positive) and z from the web centreline. MomentPlateLayout parses the
 * bolts-per-row, row-spacing and pitch texts into rows and stiffener positions. It also tracks
 * whether everything mirrors about mid-depth. MomentGeometry builds that layout first, then runs
 * its checks in a fixed order and returns the first failure as a message, or null when every check
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.Materials;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// Checks and designs beam–column connections: here the layout and the geometry checks of a moment end plate
    /// (bolt rows, flange and web stiffeners, edge distances, spacings and clearances).
    /// </summary>
    public static partial class ConnectionDesigner
    {
        /// <summary>The moment plate's height — the chosen height, or the beam's depth plus the two extensions.</summary>
        public static double MomentPlateHeight(BeamConnection p, ShapeData b) { return p.PlateHeight > 0 ? p.PlateHeight : b.H + Math.Max(0, p.ExtensionTop) + Math.Max(0, p.ExtensionBottom); }

        /// <summary>The moment end plate's finished layout — the plate's height and edges, the rows' heights, the stiffeners'
        /// positions and whether the layout is symmetric about the beam's mid-depth. The bolt rows are
        /// centred at the middle of the plate, unless the first row's distance from the top edge is given.</summary>
        public static MomentLayout MomentPlateLayout(BeamConnection p, ShapeData b, out string problem)
        {
            // Null means success. Each early return sets a message and hands back the layout as
            // filled so far, which may be only N, B, Top and Bottom.
            problem = null;
            var ml = new MomentLayout { N = MomentPlateHeight(p, b), B = PlateWidth(p, b) };
            // A given height centres the plate on the beam: N = 500 gives Top 250 and Bottom -250.
            // Otherwise the two extensions set the edges, with negative extensions counted as 0.
            if (p.PlateHeight > 0) { ml.Top = ml.N / 2; ml.Bottom = -ml.N / 2; }
            else { ml.Top = b.H / 2 + Math.Max(0, p.ExtensionTop); ml.Bottom = -b.H / 2 - Math.Max(0, p.ExtensionBottom); }
            // Symmetry starts true only if the edges mirror within 0.5 mm; every later step can
            // only clear it.
            bool sym = Math.Abs(ml.Top + ml.Bottom) < 0.5;
            var boltsIn = BasePlate.Numbers(p.BoltRows);                                   // bolts per row, e.g. "2 2 2 2"
            var rowsIn = BasePlate.Numbers(p.BoltRowSpacing);                              // the row spacings: one per gap, or one value for all
            var pitchIn = BasePlate.Numbers(p.BoltRowPitch);                               // the pitches: one per row, or one value for all
            if (boltsIn == null || boltsIn.Length == 0) { problem = "Give the bolts per row, e.g. 2 2 2 2."; return ml; }
            if (rowsIn == null || pitchIn == null) { problem = "The row spacing and the pitch must be numbers."; return ml; }
            int rows = boltsIn.Length;
            // The tolerance accepts values such as 2.0000000001 as whole counts.
            foreach (double n in boltsIn) if (n < 1 || Math.Abs(n - Math.Round(n)) > 1e-9) { problem = "Each row needs a whole number of bolts (1 or more)."; return ml; }
            // Bolt counts must mirror, so "2 2 2 4" is not symmetric.
            for (int i = 0; i < rows; i++) if (boltsIn[i] != boltsIn[rows - 1 - i]) sym = false;
            var y = new double[rows];
            if (rows == 1) { problem = "A moment end plate needs bolt rows at both flanges (at least 2 rows)."; return ml; }
            if (rowsIn.Length == 0)
            {
                // The automatic spacing exists only for the standard four-row extended layout.
                if (rows != 4) { problem = "Give the row spacing (" + (rows - 1) + " values, or one for all); it is automatic only for 4 rows."; return ml; }
                if (ml.Top - b.H / 2 < 1 || -b.H / 2 - ml.Bottom < 1) { problem = "Give the row spacing: it is automatic only for a plate extended beyond both flanges."; return ml; }
                double wg = 50;                                               // the rows 50 mm from the flange faces
                // With H = 400 and Tf = 15, yOut = 250 and yIn = 200 - 15 - 50 = 135, giving rows
                // at 250, 135, -135 and -250.
                double yOut = b.H / 2 + wg, yIn = b.H / 2 - b.Tf - wg;
                y[0] = yOut; y[1] = yIn; y[2] = -yIn; y[3] = -yOut;
            }
            else
            {
                if (rowsIn.Length != 1 && rowsIn.Length != rows - 1) { problem = $"Give {rows - 1} row spacings for {rows} rows (or one value for all)."; return ml; }
                var rp = new double[rows - 1];
                // A single value is repeated for every gap.
                for (int i = 0; i < rows - 1; i++) rp[i] = rowsIn.Length == 1 ? rowsIn[0] : rowsIn[i];
                foreach (double v in rp) if (v <= 0) { problem = "The row spacings must be more than 0."; return ml; }
                // Gap i must match its mirror gap rows-2-i within 0.5 mm.
                for (int i = 0; i < rows - 1; i++) if (Math.Abs(rp[i] - rp[rows - 2 - i]) > 0.5) sym = false;
                y[0] = 0;
                // Rows are first placed relative to row 0, then shifted as a group.
                for (int i = 1; i < rows; i++) y[i] = y[i - 1] - rp[i - 1];                                  // down from the first row
                // Spacings 100, 200, 100 give 0, -100, -300, -400. On a plate from 300 to -300, cy
                // = 0 - (-400)/2 = 200, so the rows sit at 200, 100, -100 and -200. With
                // FirstRowEdge = 60, cy = 240 instead.
                double cy = p.FirstRowEdge > 0 ? ml.Top - p.FirstRowEdge : (ml.Top + ml.Bottom) / 2 - (y[0] + y[rows - 1]) / 2;   // the first row at its given distance from the top edge, else the group centred on the plate
                for (int i = 0; i < rows; i++) y[i] += cy;
                // A given first-row edge can leave the group off-centre, which breaks symmetry.
                if (Math.Abs(y[0] + y[rows - 1]) > 0.5) sym = false;
            }
            if (pitchIn.Length > 1 && pitchIn.Length != rows) { problem = $"Give {rows} pitches, one for each row (or one value for all)."; return ml; }
            for (int i = 0; i < rows; i++)
            {
                int n = (int)Math.Round(boltsIn[i]);
                // With no pitch given, every row gets 0, which only single-bolt rows accept
                // (checked next).
                double pit = pitchIn.Length == 0 ? 0 : pitchIn.Length == 1 ? pitchIn[0] : pitchIn[i];   // several bolts need a pitch; a single one sits on the centreline
                double pitMirror = pitchIn.Length <= 1 ? pit : pitchIn[rows - 1 - i];   // the pitch of the mirrored row
                if (n > 1 && pit <= 0) { problem = $"Give the pitch of the rows with {n} bolts."; return ml; }
                if (Math.Abs(pit - pitMirror) > 0.5) sym = false;   // mirrored rows need the same pitch
                // Bolts are centred on the web: n = 3 and pit = 80 give z = -80, 0 and 80.
                var z = new double[n]; for (int j = 0; j < n; j++) z[j] = n == 1 ? 0 : (j - (n - 1) / 2.0) * pit;
                ml.Rows.Add(new BoltRow { Y = y[i], Z = z });
            }
            double ribT = p.RibThickness;
            if (p.FlangeRibs > 0)
            {
                int fr = p.FlangeRibs;
                // Three ribs on a 200 mm flange with 10 mm ribs give step 95 and z = -95, 0, 95.
                // The outer rib faces then reach the flange tips at 100.
                double step = p.FlangeRibPitch > 0 ? p.FlangeRibPitch : (fr == 1 ? 0 : (b.B - ribT) / (fr - 1));    // spread across the flange unless a pitch is given
                ml.FlangeRibZ = new double[fr];
                for (int j = 0; j < fr; j++) ml.FlangeRibZ[j] = fr == 1 ? 0 : (j - (fr - 1) / 2.0) * step;           // centred on the web
                // Ribs sit only on a chosen side where the plate actually extends past the flange.
                ml.RibTop = p.FlangeRibSides != RibSides.Bottom && ml.Top - b.H / 2 > 1e-6;
                ml.RibBottom = p.FlangeRibSides != RibSides.Top && -b.H / 2 - ml.Bottom > 1e-6;
                // Ribs on only one flange make the layout unsymmetric.
                if (ml.RibTop != ml.RibBottom) sym = false;
            }
            if (p.WebRibs > 0)
            {
                int wr = p.WebRibs;
                // With two ribs, H = 400 and Tf = 15, step = 370 / 3 ≈ 123.3, placing the ribs at
                // about ±61.7. These positions are not included in the symmetry test.
                double step = p.WebRibPitch > 0 ? p.WebRibPitch : (b.H - 2 * b.Tf) / (wr + 1);       // spread evenly between the flanges unless a pitch is given
                ml.WebRibY = new double[wr];
                for (int j = 0; j < wr; j++) ml.WebRibY[j] = (j - (wr - 1) / 2.0) * step;
            }
            ml.Symmetric = sym;
            return ml;
        }

        /// <summary>
        /// Returns null when the geometry is acceptable. anyLayout waives the symmetry rule and,
        /// when no column is given, the column-shape rule. A given column must still be a
        /// wide-flange section connected at its flange.
        /// </summary>
        public static string MomentGeometry(BeamConnection p, ShapeData b, ShapeData c, bool toFlange, bool anyLayout = false)
        {
            if (c == null ? !anyLayout : (c.Shape != SectionShape.WideFlange || !toFlange)) return "A moment end plate is designed to the flange of an I / H column (not its web or a box wall).";
            if (p.Thickness <= 0 || p.BoltDiameter <= 0) return "Give the plate thickness and the bolt diameter.";
            if (p.Weld <= 0) return "Give the web welds.";
            // Every later check reads the layout's rows, edges and stiffener positions, so layout
            // problems are reported first.
            var ml = MomentPlateLayout(p, b, out string badLayout);                              // the layout first
            if (badLayout != null) return badLayout;
            if (!anyLayout && !ml.Symmetric) return "AISC 360-22 and ECP 205-2026 design a symmetric moment end plate here (the same extensions, rows, pitches and flange stiffeners at both flanges, the rows centred): ECP 205-2001 / 2007 take any.";
            // With db = 20, the flange-face clearance is 32 mm.
            double db = p.BoltDiameter, edge = MinEdge(db), straight = db + 12;   // the least edge distance, and the clearance db + 12 from the flange faces
            double N = ml.N, B = ml.B;
            if (N < b.H - 1e-6) return $"The plate ({Num(N, 4)} mm) must cover the beam depth ({Num(b.H, 4)} mm).";
            if (ml.Top < b.H / 2 - 1e-6 || ml.Bottom > -b.H / 2 + 1e-6) return "The plate must cover the beam depth (the extensions 0 or more).";
            var holes = new List<double[]>();
            foreach (var r in ml.Rows)
            {
                // yIn is the row's distance to the nearer of the plate's top and bottom edges.
                double y = Math.Abs(r.Y), yIn = Math.Min(ml.Top - r.Y, r.Y - ml.Bottom);
                if (yIn < edge - 1e-6) return $"The row at {Num(r.Y, 4)} mm is {Num(yIn, 4)} mm from the plate edge; the least is {Num(edge, 4)} mm: a taller plate or the rows moved.";
                double yWs = y - b.H / 2, yOut = b.H / 2 - b.Tf - y;            // the row's distance outside the outer flange face and inside the inner flange face
                // A row passes if it is far enough either outside the outer flange face or inside
                // the inner face. With H = 400, Tf = 15 and db = 20, a row at 220 fails (20
                // outside, negative inside). Rows need y ≥ 232 or y ≤ 153.
                if (yWs < straight - 1e-6 && yOut < straight - 1e-6) return $"The row at {Num(r.Y, 4)} mm is too close to the beam flange: a bolt needs db + 12 = {Num(straight, 4)} mm from the flange face (wrench and weld; AISC Design Guide 4).";
                foreach (double zz in r.Z)
                {
                    if (B / 2 - Math.Abs(zz) < edge - 1e-6) return $"A bolt at z = {Num(zz, 4)} mm is {Num(B / 2 - Math.Abs(zz), 4)} mm from the side of the plate (B = {Num(B, 4)}); the least is {Num(edge, 4)} mm.";
                    // Bolts must also land on the column flange with the same edge distance.
                    if (c != null && c.B / 2 - Math.Abs(zz) < edge - 1e-6) return $"A bolt at z = {Num(zz, 4)} mm does not land on the column flange (bf = {Num(c.B, 4)} mm) with the edge distance {Num(edge, 4)} mm: a smaller pitch.";
                    // Only rows clear of the inner flange face, meaning between the flanges, are
                    // checked against the web face.
                    if (yOut >= straight - 1e-6 && Math.Abs(zz) - b.Tw / 2 < straight - 1e-6) return $"A bolt at z = {Num(zz, 4)} mm between the flanges is too close to the beam web (db + 12 = {Num(straight, 4)} mm from its face).";
                    // Hole centres are collected for the pairwise spacing and stiffener checks
                    // below.
                    holes.Add(new[] { r.Y, zz });
                }
            }
            // With db = 20, bolts must be at least 53.33 mm apart centre to centre.
            double pitch = 8.0 / 3 * db;                                  // 2⅔d centre to centre (AISC J3.3)
            // Every pair of holes is compared by straight-line distance, so spacing is checked
            // diagonally as well as along rows and columns.
            for (int i = 0; i < holes.Count; i++) for (int j = i + 1; j < holes.Count; j++)
            { double d = Math.Sqrt(Math.Pow(holes[i][0] - holes[j][0], 2) + Math.Pow(holes[i][1] - holes[j][1], 2));
                if (d < pitch - 1e-6) return $"Two bolts are {Num(d, 4)} mm apart; the least is 2⅔d = {Num(pitch, 4)} mm (AISC J3.3)."; }
            double ribT = p.RibThickness;
            if (p.FlangeRibs > 0 || p.WebRibs > 0)
            {
                if (ribT <= 0 || p.RibLength <= 0 || p.RibWeld <= 0) return "Give the stiffeners' length, thickness and weld.";
                // a flange stiffener must stand within the beam flange's width; a web stiffener between the two flanges
                foreach (double zr in ml.FlangeRibZ) if (Math.Abs(zr) > b.B / 2 + 1e-6) return $"A flange stiffener at z = {Num(zr, 4)} mm is off the beam flange (bf/2 = {Num(b.B / 2, 4)}): fewer or a smaller pitch.";
                // Each flange with stiffeners needs at least 20 mm of extension beyond its flange
                // face.
                if (p.FlangeRibs > 0 && (!(ml.RibTop || ml.RibBottom) || (ml.RibTop && ml.Top - b.H / 2 < 20) || (ml.RibBottom && -b.H / 2 - ml.Bottom < 20))) return "There is no extension beyond the beam flange for the flange stiffeners: a longer extension (or the stiffeners at the extended flange).";
                // A web stiffener's body must fit between the inner flange faces.
                foreach (double yr in ml.WebRibY) if (Math.Abs(yr) > b.H / 2 - b.Tf - ribT / 2) return "A web stiffener at y = " + Num(yr, 4) + " mm is not between the beam flanges: fewer or a smaller pitch.";
                foreach (var h in holes)
                {
                    // inFlange marks a bolt on an extension. outside tells whether that side
                    // carries flange stiffeners.
                    bool inFlange = Math.Abs(h[0]) > b.H / 2, outside = h[0] > 0 ? ml.RibTop : ml.RibBottom;    // a bolt keeps ts/2 + d from a flange stiffener on its extension, or from a web stiffener between the flanges
                    // With ribT = 10 and db = 20, a bolt centre must be at least 25 mm from a
                    // stiffener centre.
                    if (inFlange && outside) foreach (double zr in ml.FlangeRibZ) if (Math.Abs(h[1] - zr) < ribT / 2 + db - 1e-6) return $"A bolt at ({Num(h[0], 4)}, {Num(h[1], 4)}) mm is too close to a flange stiffener (ts/2 + d = {Num(ribT / 2 + db, 4)} mm for the nut).";
                    if (!inFlange) foreach (double yr in ml.WebRibY) if (Math.Abs(h[0] - yr) < ribT / 2 + db - 1e-6) return $"A bolt at ({Num(h[0], 4)}, {Num(h[1], 4)}) mm is too close to a web stiffener (ts/2 + d = {Num(ribT / 2 + db, 4)} mm).";
                }
            }
            // This is the last check, so reaching null means every geometric check has passed.
            if (p.ContinuityPlates && p.ContinuityThickness <= 0) return "Give the continuity plates' thickness.";
            return null;
        }
    }
}
