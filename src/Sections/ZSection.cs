/*
 * Gives the cold-formed base class the centre-line path of a Z profile with optional lips, square
 * or at 45°. The lip style also picks the standard family.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Sections
{
    /// <summary>
    /// Z-section purlin/girt profile: a web with a flange at each end, the two
    /// flanges running in opposite directions, each optionally ending in a lip.
    /// </summary>
    public sealed class ZSection : ColdFormedSection
    {
        /// <summary>
        /// True when the lips are turned at 45° rather than square to the flange.
        /// </summary>
        public bool Lips45 { get; set; }

        /// <summary>
        /// The lip style selects one of two entries in the shared family list.
        /// </summary>
        public override string StandardFamily
            => Lips45 ? ColdFormedSection.Families[3] : ColdFormedSection.Families[2];

        protected override List<PointD> CentreLine(double h, double b, double t, double c, double r)
        {
            // The path runs up the web: the lower flange goes from x = d to the web at x = a, and
            // the upper flange from the web out to x = e. Because e lies beyond a, the two flanges
            // point opposite ways.
            double a = b - r,
                   d = r,
                   e = 2 * b - t - r,
                   // A 45° lip of length c splits into c·√2/2 in each direction.
                   f = Lips45 ? c * System.Math.Sqrt(0.5) : 0.0,
                   g = Lips45 ? c * System.Math.Sqrt(0.5) : c;
            var v = new List<PointD>();
            // Lips are added only when c > 0. A square lip (f = 0) rises c from the lower flange
            // tip and falls c from the upper one. A 45° lip with c = 0.020 moves about 0.0141 each
            // way.
            if (c > 0) v.Add(new PointD(d + f, r + g));
            v.Add(new PointD(d, r));
            v.Add(new PointD(a, r));
            v.Add(new PointD(a, h - r));
            v.Add(new PointD(e, h - r));
            if (c > 0) v.Add(new PointD(e - f, h - r - g));
            return v;
        }
    }
}
