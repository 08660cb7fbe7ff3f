/*
 * Describes a T cross-section by overall depth, flange width and two thicknesses. It supplies the
 * editable fields, a validity check, the outline polygon, a thin-rectangle torsion constant and a
 * preset size. The field getters and setters go through FlangedSection, so they accept any section
 * passed to them.
 */
using System.Collections.Generic;
using System;

namespace SOLLAVIK.Frame3D.Sections
{
    /// <summary>
    /// T-section: a flange of width bf and thickness tf joined to a stem of
    /// thickness tw, with an overall depth h.
    /// </summary>
    public sealed class TeeSection : FlangedSection
    {
        public override SectionShape Shape => SectionShape.Tee;

        public override IReadOnlyList<SectionField> InputFields =>
            new[]
            {
                SectionField.Length("Depth", "h", Section.HOf, Section.SetH, "Overall depth (flange + stem)"),
                SectionField.Length("Flange width", "bf", Section.BOf, Section.SetB, "Width of the flange"),
                SectionField.Length("Flange thickness", "tf",
                    s => FlangedSection.Of(s).Tf, (s, v) => { if (s is FlangedSection f) f.Tf = v; }, "Must be less than h"),
                SectionField.Length("Stem thickness", "tw",
                    s => FlangedSection.Of(s).Tw, (s, v) => { if (s is FlangedSection f) f.Tw = v; }, "Must be less than bf"),
            };

        protected override string ShapeProblem()
        {
            // Only the two thickness limits are checked here, the stem before the flange.
            if (Tw >= B) return "Web thickness tw must be less than the flange width bf.";
            if (Tf >= H) return "Flange thickness tf must be less than the depth h.";
            return null;
        }

        public override SectionOutline ShapeOutline()
        {
            // The stem is centred under the flange: wl and wr are its edges, so bf 0.150 and tw
            // 0.0071 give 0.07145 and 0.07855.
            double wl = (B - Tw) / 2, wr = (B + Tw) / 2;
            var o = new SectionOutline();
            // The polygon starts at the foot of the stem (y = 0), runs up its right side, round
            // the flange at the top, and back down the left side.
            o.Polygons.Add(Section.P(new double[]
            {
                wl, 0, wr, 0, wr, H - Tf, B, H - Tf, B, H, 0, H, 0, H - Tf, wl, H - Tf
            }));
            return o;
        }

        // Thin rectangles: flange and stem.
        public override double ShapeTorsion()
            => (B * Math.Pow(Tf, 3) + Math.Max(0, H - Tf) * Math.Pow(Tw, 3)) / 3;

        public override void ApplyTypicalDimensions()
        {
            // The table and root radius are cleared before the preset dimensions, in metres, are
            // applied.
            Table = null;
            RootRadius = 0;
            H = 0.150; B = 0.150; Tf = 0.0107; Tw = 0.0071;       // a 150×150 tee
        }
    }
}
