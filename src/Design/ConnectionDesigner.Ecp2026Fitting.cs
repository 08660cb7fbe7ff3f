/*
 * For one bolt of a moment connection, finds the nearest stiffening element and builds the plate
 * width and edge distances around the bolt. It then applies prying-action checks to get the
 * required plate thicknesses, a prying force and a ratio. Fitting26 does the geometry and the
 * checks, calling Side for each half of the width. It packs the results and a text trace into
 * Fit26, and reads Ctx and the layout without changing them.
 */
using System;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

public static partial class ConnectionDesigner
{
   /// <summary>
   /// Pitches are Rows[i-1].Y - row.Y and row.Y - Rows[i+1].Y, and a missing neighbour gives
   /// infinity.
   /// </summary>
   private static Fit26 Fitting26(Ctx x, MomentLayout L, int i, double z, double Tr, double rnt, double t, double fu, bool endPlate)
   {
      SOLLAVIK.Frame3D.Model.BeamConnection conn = x.P;
      ShapeData beam = x.B;
      ShapeData column = x.C;
      BoltRow row = L.Rows[i];
      double absY = Math.Abs(row.Y);
      double absZ = Math.Abs(z);
      double db = conn.BoltDiameter;
      double dh = x.Dh;
      double pitchAbove = i > 0 ? L.Rows[i - 1].Y - row.Y : double.PositiveInfinity;
      double pitchBelow = i + 1 < L.Rows.Count ? row.Y - L.Rows[i + 1].Y : double.PositiveInfinity;

      // closest other bolt in the same row
      double gage = double.PositiveInfinity;
      // Positions within 1e-6 of z count as this bolt itself, so a lone bolt leaves gage infinite.
      foreach (double zk in row.Z)
         if (Math.Abs(zk - z) > 1e-06) gage = Math.Min(gage, Math.Abs(zk - z));

      double toHorizontal = double.PositiveInfinity, toVertical = double.PositiveInfinity;
      string horizontalName = "", verticalName = "";
      if (endPlate)
      {
         // Rows beyond H/2 sit on the extended part and are measured from the flange outer face,
         // while inner rows are measured to the inner face at H/2 - Tf.
         bool outside = absY > beam.H / 2d;
         toHorizontal = outside ? absY - beam.H / 2d : beam.H / 2d - beam.Tf - absY;
         horizontalName = "the beam flange";
         if (!outside)
         {
            foreach (double ribY in L.WebRibY)
            {
               double d = Math.Abs(row.Y - ribY) - conn.RibThickness / 2d;
               if (d < toHorizontal) { toHorizontal = d; horizontalName = "a web stiffener"; }
            }
            toVertical = absZ - beam.Tw / 2d;
            verticalName = "the beam web";
         }
         else
         {
            foreach (double ribZ in L.FlangeRibZ)
            {
               double d = Math.Abs(z - ribZ) - conn.RibThickness / 2d;
               if (d < toVertical) { toVertical = d; verticalName = "a flange stiffener"; }
            }
         }
      }
      else
      {
         toVertical = absZ - column.Tw / 2d - (Math.Max(column.C, column.Tf) - column.Tf);
         verticalName = "the column web";
         if (conn.ContinuityPlates)
         {
            // Continuity plates are taken at the beam flange centrelines, ±(H - Tf)/2.
            foreach (double plateY in new[] { (beam.H - beam.Tf) / 2d, -(beam.H - beam.Tf) / 2d })
            {
               double d = Math.Abs(row.Y - plateY) - conn.ContinuityThickness / 2d;
               if (d < toHorizontal) { toHorizontal = d; horizontalName = "a continuity plate"; }
            }
         }
      }
      // Clamping to 1 keeps b, b' and the ratios positive when a bolt overlaps a stiffener.
      toHorizontal = Math.Max(1d, toHorizontal);
      toVertical = Math.Max(1d, toVertical);

      // Ties go to the horizontal element.
      bool horizontal = toHorizontal <= toVertical;
      double b = horizontal ? toHorizontal : toVertical;
      string support = horizontal ? horizontalName : verticalName;
      double plateWidth = endPlate ? L.B : column.B;

      double edge;
      // A vertical support makes the plate side the free edge, and a horizontal one has a free
      // edge only on the extended end plate, at L.N/2.
      if (!horizontal) edge = plateWidth / 2d - absZ;
      else if (endPlate && absY > beam.H / 2d) edge = L.N / 2d - absY;
      else edge = double.PositiveInfinity;

      double side1, side2;
      if (horizontal) { side1 = gage; side2 = plateWidth / 2d - absZ; }
      else { side1 = pitchAbove; side2 = pitchBelow; }

      // Each side is capped at 1.75b; with b = 40 and gage 100 the first side is min(70, 50) = 50.
      double p = Side(side1, b, true) + Side(side2, b, !horizontal || !double.IsInfinity(gage));
      double bPrime = Math.Max(1d, b - db / 2d);
      // With no free edge, a' falls back to 1.25b + db/2, so A reports 1.25b.
      double aPrime = Math.Min(double.IsInfinity(edge) ? double.PositiveInfinity : edge + db / 2d, 1.25 * b + db / 2d);
      double delta = 1d - dh / p;
      double rho = bPrime / aPrime;
      double available = x.Avail(rnt, 0.7, 2.14);
      // A Tr of zero or less makes beta infinite, so alphaPrime becomes 1.
      double beta = Tr > 0d ? (available / Tr - 1d) / rho : double.PositiveInfinity;
      double alphaPrime = beta >= 1d ? 1d : beta <= 0d ? 0d : Math.Min(1d, beta / (delta * (1d - beta)));

      // These are the ASD and LRFD forms of one bending check, with k = 1 + delta·alphaPrime for
      // Tmin and k = 1 for Tnp.
      Func<double, double> thickness = k => x.Asd
         ? Math.Sqrt(6.68 * Tr * bPrime / (p * fu * k))
         : Math.Sqrt(4d * Tr * bPrime / (0.9 * p * fu * k));

      var fit = new Fit26 { B = b, A = aPrime - db / 2d, P = p };
      fit.Tmin = thickness(1d + delta * alphaPrime);
      fit.Tnp = thickness(1d);
      fit.Tc = Math.Sqrt(4d * rnt * bPrime / (p * fu));
      // The prying force is worked out only for plates thinner than Tnp, with alpha clamped to
      // 0..1.
      if (t < fit.Tnp)
      {
         double alpha = Math.Max(0d, Math.Min(1d, (Tr / available * Math.Pow(fit.Tc / t, 2d) - 1d) / delta));
         fit.Q = available * delta * alpha * rho * Math.Pow(t / fit.Tc, 2d);
      }
      fit.Ratio = Math.Pow(fit.Tmin / t, 2d);
      fit.How = $"Bolt at ({Num(row.Y, 4)}, {Num(z, 4)}) mm, Tr = {x.F.Force(Tr)}: support {support}, b = {Mm(b)}, a = {(double.IsInfinity(edge) ? "no free edge" : Mm(edge))}, p = {Mm(p)} (each side ≤ min(1.75b, s/2))";
      return fit;
   }

   /// <summary>
   /// Returns 1.75b when there is no neighbour, otherwise the smaller of 1.75b and either s/2 or s,
   /// chosen by half.
   /// </summary>
   private static double Side(double s, double b, bool half)
   {
      double limit = 1.75 * b;
      if (double.IsInfinity(s)) return limit;
      return Math.Min(limit, half ? s / 2d : s);
   }
}
