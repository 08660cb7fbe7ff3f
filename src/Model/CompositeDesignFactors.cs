/*
 * Holds a named, saveable set of factors for composite laminate checks, together with the
 * interaction criterion to use. Values lists the fifteen factors in one fixed order, and
 * AllFactorsOne, Problem and SameAs all walk that list, so a new factor property must also be
 * added there. A newly made set is the default: it is named Unfactored, uses Hashin and has every
 * factor at 1.
 */
using System.Text.Json.Serialization;

namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// A named set of design factors for the composite checks: a factor φ and a factor Ω per failure
    /// mode, load-duration factors λ and environment factors k_E.
    /// </summary>
    public sealed class CompositeDesignFactors
    {
        public const string DefaultName = "Unfactored";

        public string Name { get; set; } = DefaultName;
        /// <summary>The interaction criterion.</summary>
        public CompositeCriterion Criterion { get; set; } = CompositeCriterion.Hashin;

        public double PhiFibreTension { get; set; } = 1;
        public double PhiFibreCompression { get; set; } = 1;
        public double PhiMatrix { get; set; } = 1;
        public double PhiShear { get; set; } = 1;
        public double PhiInterlaminar { get; set; } = 1;

        public double OmegaFibreTension { get; set; } = 1;
        public double OmegaFibreCompression { get; set; } = 1;
        public double OmegaMatrix { get; set; } = 1;
        public double OmegaShear { get; set; } = 1;
        public double OmegaInterlaminar { get; set; } = 1;

        public double LambdaPermanent { get; set; } = 1;
        public double LambdaVariable { get; set; } = 1;
        public double LambdaShortTerm { get; set; } = 1;

        public double EnvironmentFibre { get; set; } = 1;
        public double EnvironmentMatrix { get; set; } = 1;

        /// <summary>
        /// Computed from the other properties, so it is kept out of the JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsDefault => Name == DefaultName && Criterion == CompositeCriterion.Hashin && AllFactorsOne;

        [JsonIgnore]
        public bool AllFactorsOne
        {
            get
            {
                foreach (double v in Values())
                    if (v != 1) return false;
                return true;
            }
        }

        /// <summary>
        /// SameAs compares two sets position by position, so this order must be the same for every
        /// instance.
        /// </summary>
        public double[] Values() => new[]
        {
            PhiFibreTension, PhiFibreCompression, PhiMatrix, PhiShear, PhiInterlaminar,
            OmegaFibreTension, OmegaFibreCompression, OmegaMatrix, OmegaShear, OmegaInterlaminar,
            LambdaPermanent, LambdaVariable, LambdaShortTerm,
            EnvironmentFibre, EnvironmentMatrix,
        };

        /// <summary>A validation problem, or null when the set is usable.</summary>
        public string Problem()
        {
            foreach (double v in Values())
                if (!(v > 0) || double.IsInfinity(v)) return "Every factor must be greater than 0.";
            return null;
        }

        public bool SameAs(CompositeDesignFactors o)
        {
            // Names compare with ordinal, case-sensitive string equality.
            if (o == null || o.Name != Name || o.Criterion != Criterion) return false;
            double[] a = Values(), b = o.Values();
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>
        /// Shallow copy. All members are numbers, an enum or a string, so the copy is independent.
        /// </summary>
        public CompositeDesignFactors Clone() => (CompositeDesignFactors)MemberwiseClone();

        /// <summary>
        /// Any other criterion value is named Hashin, the same as the default criterion.
        /// </summary>
        public static string CriterionName(CompositeCriterion c) => c switch
        {
            CompositeCriterion.TsaiWu => "Tsai–Wu",
            CompositeCriterion.MaximumStress => "Maximum Stress",
            _ => "Hashin",
        };
    }
}
