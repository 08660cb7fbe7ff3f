/*
 * Describes a rectangular hollow section by outside width, outside depth and one wall thickness.
 * It gives the input fields, a wall-thickness check, an outline whose inner rectangle forms the
 * hole, and a thin-walled torsion constant.
 */
using System.Collections.Generic;
using System;

namespace SOLLAVIK.Frame3D.Sections
{
    /// <summary>
    /// Rectangular hollow section: a b × h outside, a wall t all round.
    /// </summary>
    public sealed class TubeSection : ProfileSection
    {
        public override SectionShape Shape => SectionShape.HollowRect;

        public override IReadOnlyList<SectionField> InputFields =>
            new[]
            {
                SectionField.Length("Width", "b", Section.BOf, Section.SetB, "Outside width"),
                SectionField.Length("Depth", "h", Section.HOf, Section.SetH, "Outside depth"),
                SectionField.Length("Wall thickness", "t", Section.TOf, Section.SetT, "Must be less than b/2 and h/2"),
            };

        /// <summary>
        /// Both walls must leave an opening inside, so a tube 0.200 wide needs t below 0.100.
        /// </summary>
        protected override string ShapeProblem()
            => 2 * T >= B || 2 * T >= H ? "Wall thickness t must be less than b/2 and h/2." : null;

        public override SectionOutline ShapeOutline()
        {
            var o = new SectionOutline();
            o.Polygons.Add(Section.Rect(0, 0, B, H));                              // outer
            var inner = Section.Rect(T, T, B - 2 * T, H - 2 * T);                  // inner
            Array.Reverse(inner);           // opposite winding ⇒ a hole, not a second block
            o.Polygons.Add(inner);
            return o;
        }

        /// <summary>
        /// Saint-Venant torsion of a thin-walled rectangular tube, from the mid-wall
        /// box.
        /// </summary>
        public override double ShapeTorsion()
        {
            // The mid-wall box is the outside size less one thickness. For the preset 0.200 ×
            // 0.300 × 0.010 tube, bm = 0.190 and hm = 0.290, giving J =
            // 2·0.010·0.0361·0.0841/0.480 ≈ 1.265e-4.
            double bm = B - T, hm = H - T;
            // Degenerate sizes give 0 instead of a negative value or a division by zero.
            if (bm <= 0 || hm <= 0 || T <= 0) return 0;
            return 2 * T * bm * bm * hm * hm / (bm + hm);
        }

        public override void ApplyTypicalDimensions()
        {
            Table = null;
            RootRadius = 0;
            B = 0.200; H = 0.300; T = 0.010;          // a 200×300 tube
        }

        /// <summary>Wall thickness t.</summary>
        public double T { get; set; } = 0.010;
    }
}
