/*
 * Gives each steel design code its default deflection ratios, which are span divisors such as
 * L/240. When a model changes codes, it rewrites a member's total and live limits only where they
 * still equal the old code's default. ApplyDefaults is meant to be called once per member with the
 * previous and the new code. A value that differs from the old default is left as it stands.
 */
namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// Apply the target code's deflection limits to a member, but only when the member still carries the
    /// source code's limit — so values the engineer typed by hand survive. Used when switching design codes.
    /// </summary>
    public static class ServiceLimits
    {
        /// <summary>Total-load limit for a code (L/160 for ECP 205-2007, L/240 otherwise).</summary>
        public static double Total(SteelDesignCode c)
            => c == SteelDesignCode.Ecp205_2007 ? 160 : 240;

        /// <summary>Live-load limit for a code (200 for the ECP codes, 360 otherwise).</summary>
        public static double Live(SteelDesignCode c)
            => c == SteelDesignCode.Ecp205_2001 || c == SteelDesignCode.Ecp205_2007 ? 200 : 360;

        /// <summary>The code's cantilever limit on one span, by load category:
        /// ECP 2001 has a single one (L/180); ECP 205-2007 has L/180 live and L/140 total (§4.10).
        /// Other codes set none.</summary>
        public static double Cantilever(SteelDesignCode c, bool live)
            => c == SteelDesignCode.Ecp205_2001 ? 180
             : c == SteelDesignCode.Ecp205_2007
                ? (live ? 180 : 140)
             : 0;

        /// <summary>ECP 2001 states a single deflection limit and nothing for total load (§4.3).</summary>
        public static bool LiveOnly(SteelDesignCode c) => c == SteelDesignCode.Ecp205_2001;

        /// <summary>Adopt the target code's limits on a member that still has the source code's values.
        /// Returns true if anything changed.</summary>
        public static bool ApplyDefaults(Member m, SteelDesignCode from, SteelDesignCode to)
        {
            bool changed = false;
            // A limit is swapped only if it equals the old default and the new default differs.
            // For example, going from ECP 205-2007 to AISC turns 160 into 240, but 300 stays. The
            // comparison is exact, so 160.5 would also be kept.
            if (m.DeflectionLimit == Total(from) && Total(from) != Total(to))
            {
                m.DeflectionLimit = Total(to);
                changed = true;
            }
            // The live limit is checked on its own. From ECP 205-2001 to ECP 205-2007, Live is 200
            // on both sides and is left alone, while Total goes from 240 to 160.
            if (m.LiveDeflectionLimit == Live(from) && Live(from) != Live(to))
            {
                m.LiveDeflectionLimit = Live(to);
                changed = true;
            }
            // True if either of the two limits was rewritten.
            return changed;
        }
    }
}
