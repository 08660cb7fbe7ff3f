/*
 * Describes a member whose cross-section changes along its length by pointing at two other
 * sections by id, one at each end. The model calls ResolveTaper with its full section list to fill
 * TaperStart and TaperEnd. Until then, or while either id is 0, the member reads as untapered and
 * At returns the member itself. Once resolved, Properties, J, Shape, width, depth and outline all
 * come from the start end. At builds a fresh section for any fraction, either by interpolating the
 * input dimensions of two like shapes or by blending properties into a GeneralSection. Problems
 * with the pairing surface through TaperError and are carried on the returned properties.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Sections
{
    /// <summary>
    /// A TAPERED prismatic member – a column tapering towards its knee, a beam
    /// narrowing towards its end.
    ///
    /// The cross-section holds two sections, one at each end of the member, and
    /// <see cref="At"/> gives the section at any fraction along it. When both ends
    /// are the same standard shape the intermediate section is built dimension by
    /// dimension; otherwise the properties follow the selected
    /// <see cref="TaperedSection.TaperLaw"/>.
    /// </summary>
    public sealed class TaperedSection : Section
    {
        /// <summary>
        /// The id of the section at the start (design) end of the member.
        /// 0 = no taper.
        /// </summary>
        public int TaperStartId { get; set; }

        /// <summary>
        /// The id of the section at the other end of the member. 0 = no taper.
        /// </summary>
        public int TaperEndId { get; set; }

        /// <summary>The resolved start section, filled by <see cref="ResolveTaper"/>.</summary>
        public Section TaperStart { get; private set; }

        /// <summary>The resolved end section, filled by <see cref="ResolveTaper"/>.</summary>
        public Section TaperEnd { get; private set; }

        /// <summary>How the two cross-sections are blended along the member.</summary>
        public TaperLaw TaperLaw { get; set; } = TaperLaw.Parabolic;

        /// <summary>
        /// Both ids must be positive, so a member with only one non-zero id still counts as
        /// untapered.
        /// </summary>
        public override bool IsTapered => TaperStartId > 0 && TaperEndId > 0;

        // The shape belongs to the cross-section at the design (start) end.
        public override SectionShape Shape => TaperStart?.Shape ?? SectionShape.General;
        /// <summary>
        /// Width and depth read as 0 until the start section has been resolved.
        /// </summary>
        protected override double ShapeWidth => TaperStart?.Width ?? 0;
        protected override double ShapeDepth => TaperStart?.Depth ?? 0;

        // Nothing of its own to type in: its shape and material are the two
        // end sections'.
        public override IReadOnlyList<SectionField> InputFields => Array.Empty<SectionField>();

        /// <summary>The outline of the start (design-end) cross-section.</summary>
        public override SectionOutline ShapeOutline()
            => TaperStart != null ? TaperStart.ShapeOutline() : new SectionOutline();

        /// <summary>The torsion factor of the start (design-end) cross-section.</summary>
        public override double ShapeTorsion() => TaperStart?.J ?? 0;

        /// <summary>
        /// There are no dimensions of its own to preset, so only the table and root radius are
        /// cleared and the two end sections are left as they are.
        /// </summary>
        public override void ApplyTypicalDimensions()
        {
            Table = null;
            RootRadius = 0;
        }

        /// <summary>
        /// Connect the two ends to the sections they name. Called by the model,
        /// which keeps all sections in one list. The member takes the start
        /// section's material as its own.
        /// </summary>
        public override void ResolveTaper(IEnumerable<Section> all)
        {
            if (!IsTapered)
            {
                // Clearing both references keeps a member whose ids were set back to 0 from still
                // pointing at its former end sections.
                TaperStart = TaperEnd = null;
                return;
            }
            TaperStart = FindEndSection(all, TaperStartId);
            TaperEnd = FindEndSection(all, TaperEndId);
            // The member's material follows the start end; if the start id matches nothing, the
            // previous material is kept.
            if (TaperStart != null) MaterialId = TaperStart.MaterialId;
        }

        private Section FindEndSection(IEnumerable<Section> all, int id)
        {
            // The first match wins when ids repeat. Tapered sections and the member itself are
            // skipped, so the end is left null when nothing else matches.
            foreach (Section x in all)
                if (x.Id == id && !x.IsTapered && x != this)   // never a taper-of-a-taper
                    return x;
            return null;
        }

        /// <summary>Why the taper cannot be built, or null when it can.</summary>
        public string TaperError
        {
            get
            {
                // The checks run in this order and only the first problem is reported; an
                // untapered member never has an error.
                if (!IsTapered) return null;
                if (TaperStart == null) return "The start section is missing (or is itself tapered).";
                if (TaperEnd == null) return "The end section is missing (or is itself tapered).";
                if (TaperStart.MaterialId != TaperEnd.MaterialId)
                    return "The start and end sections must use the same material.";
                // With both ends present and of one material, any error from the end sections' own
                // properties is passed on, the start's before the end's.
                return TaperStart.Properties.Error ?? TaperEnd.Properties.Error;
            }
        }

        /// <summary>
        /// True when the two ends are the same standard shape and so can be built
        /// dimension by dimension.
        /// </summary>
        public bool TaperByDimensions
            => IsTapered
               && TaperStart != null && TaperEnd != null
               && TaperStart.Shape == TaperEnd.Shape
               && TaperStart.Shape != SectionShape.General;

        /// <summary>The properties of the start (design-end) section.</summary>
        public override SectionProperties Properties
        {
            get
            {
                Section t = At(0);
                // At(0) returns this member when it is untapered or its start is missing, and
                // reading this.Properties there would call itself again, so the geometric
                // properties are used instead.
                var props = ReferenceEquals(t, this) ? GeometricProperties : t.Properties;
                string error = TaperError;
                if (error == null) return props;

                // An unfinished taper must read as incomplete, carrying its error,
                // not as plain zeros.
                SectionProperties c = props.Copy();
                c.Error = error;
                return c;
            }
        }

        /// <summary>Torsion factor varies along the member — the start section's.</summary>
        public override double J => At(0) is { } t && !ReferenceEquals(t, this) ? t.J : ShapeTorsion();

        /// <summary>
        /// The section at fraction <paramref name="f"/> along the member (0 = start
        /// end, 1 = end end).
        ///
        /// When both ends are the SAME standard shape, this BUILDS the section at
        /// that fraction, dimension by dimension from the ends, and takes its
        /// properties from its geometry, scaled by the ends' table values where
        /// the ends have a table.
        ///
        /// When the ends are dissimilar the sections blend by the selected law.
        /// </summary>
        public override Section At(double f)
        {
            if (!IsTapered) return this;
            // Any pairing error makes every fraction return the start section unchanged, or the
            // member itself when even the start is missing.
            if (TaperError != null || TaperStart == null || TaperEnd == null)
                return TaperStart ?? (Section)this;

            // Fractions outside 0 to 1 are clamped, so f = 1.3 gives the end values and nothing is
            // extrapolated.
            if (f < 0) f = 0;
            if (f > 1) f = 1;

            Section a = TaperStart, b = TaperEnd;

            if (TaperByDimensions)
            {
                // The start section is cloned so its type and non-interpolated settings carry
                // over, then each input field is set on a straight line between the ends: depths
                // 0.600 and 0.300 at f = 0.25 give 0.525.
                Section sec = a.Clone();
                sec.Id = Id;
                sec.Name = $"{Name} @ {f:0.00}";
                sec.MaterialId = a.MaterialId;
                // The start's table no longer describes the interpolated dimensions, so it is
                // cleared and only rebuilt below when an end has one.
                sec.Table = null;
                foreach (SectionField x in a.InputFields)
                    x.Set(sec, Lin(x.Get(a), x.Get(b), f));

                // When either end carries table values, the built section's
                // geometric properties are scaled by the interpolated ratio of
                // table value to geometric value at the two ends.
                if (a.Table != null || b.Table != null)
                {
                    var interp      = sec.GeometricProperties;
                    SectionProperties la = a.GeometricProperties, lb = b.GeometricProperties;
                    SectionProperties ta = a.Properties,          tb = b.Properties;
                    // Section moduli are compared on the smaller of the top and bottom fibres, at
                    // each end and on the built section.
                    double smallA  = Math.Min(la.SxTop, la.SxBottom);
                    double smallB  = Math.Min(lb.SxTop, lb.SxBottom);
                    double smallI  = Math.Min(interp.SxTop, interp.SxBottom);
                    // Each property is the built section's geometric value times a ratio
                    // interpolated between the ends: table A over geometric A of 0.98 at the start
                    // and 1.02 at the end gives a factor of 1.00 at f = 0.5. An end whose
                    // geometric value is 0 contributes a ratio of 1.
                    var table = new SectionTable
                    {
                        Family = "Tapered",
                        A  = interp.A  * Ratio(ta.A,  la.A,  tb.A,  lb.A,  f),
                        Ix = interp.Ix * Ratio(ta.Ix, la.Ix, tb.Ix, lb.Ix, f),
                        Iy = interp.Iy * Ratio(ta.Iy, la.Iy, tb.Iy, lb.Iy, f),
                        // Sx works on the governing (smaller) fibre.
                        Sx = smallI * Ratio(Math.Min(ta.SxTop, ta.SxBottom), smallA,
                                            Math.Min(tb.SxTop, tb.SxBottom), smallB, f),
                        Sy = interp.Sy * Ratio(ta.Sy, la.Sy, tb.Sy, lb.Sy, f),

                        // J is interpolated directly between the two ends' table
                        // values — zero where either end has none.
                        J  = a.Table?.J > 0 && b.Table?.J > 0 ? Lin(a.Table.J, b.Table.J, f) : 0,

                        MassPerMetre = Lin(a.Table?.MassPerMetre ?? 0,
                                           b.Table?.MassPerMetre ?? 0, f)
                    };
                    sec.Table = table;
                }
                return sec;
            }

            // Non-similar or non-standard ends: blend section property by
            // property. The non-scalar fields come from the start section.
            int law = TaperLaw == TaperLaw.Linear ? 1 : TaperLaw == TaperLaw.Parabolic ? 2 : 3;
            // Any law other than Linear or Parabolic blends with n = 3. With n = 2, Ix of 100 and
            // 400 at f = 0.5 gives roots 10 and 20, midway 15, squared 225, below the linear 250.
            SectionProperties pa = a.Properties, pb = b.Properties;
            // Area is always interpolated linearly, while Ix, Iy and J follow the law. J is taken
            // from each end's J rather than from its properties, and the reinforcement and
            // arrangement settings are copied from the start end.
            var g = new GeneralSection
            {
                Id = Id,
                Name = $"{Name} @ {f:0.00}",
                MaterialId = a.MaterialId,
                RootRadius = a.RootRadius,
                CoverMm    = a.CoverMm,
                RhoColumnPct = a.RhoColumnPct,
                Arrangement  = a.Arrangement,
                Gap          = a.Gap,
                ShortLegsBackToBack = a.ShortLegsBackToBack,
                GeneralA  = Lin(pa.A,  pb.A,  f),
                GeneralIx = Law(pa.Ix, pb.Ix, law, f),
                GeneralIy = Law(pa.Iy, pb.Iy, law, f),
                GeneralJ  = Law(a.J,   b.J,   law, f)
            };
            return g;
        }

        // Linear interpolation between two values.
        private static double Lin(double x, double y, double t) => x + (y - x) * t;

        // Ratio of the two ends' values, with a safe fallback when one end is bare.
        private static double Ratio(double ta, double pa0, double tb, double pb0, double f)
            => Lin(pa0 > 0 ? ta / pa0 : 1.0, pb0 > 0 ? tb / pb0 : 1.0, f);

        // Power-law blend: the n-th roots are interpolated linearly, then raised
        // to n. n=1 ⇒ linear; n=2 ⇒ parabolic (square root).
        private static double Law(double x, double y, int n, double f)
            => Math.Pow(Lin(Math.Pow(x, 1.0 / n), Math.Pow(y, 1.0 / n), f), n);

        /// <summary>Convenience: the member’s tapered section, or a default one.</summary>
        public static TaperedSection Of(Section s) => s as TaperedSection ?? Defaults;

        // A fallback for code holding no taper.
        private static readonly TaperedSection Defaults = new TaperedSection();
    }
}
