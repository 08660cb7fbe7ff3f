/*
 * Holds the forces at a base plate node and the result of a base plate design. The result's
 * Governing, MaxRatio, Passes and Status are all derived from its Checks list. Keep merges checks
 * by name, so each name appears once with its highest non-informational ratio.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// Forces at the base plate node and the combination they come from.
    /// </summary>
    public sealed class BaseForces
    {
        public double P;     // axial force
        public double Vy;    // base shear local y
        public double Vz;    // base shear local z
        public double Mz;    // moment about local z
        public double My;    // moment about local y
        /// <summary>
        /// Name of the load combination these forces come from.
        /// </summary>
        public string Combination = "";
    }

    /// <summary>
    /// Result of a base plate design: the checks, information and notes, and the node, column,
    /// plate, sections and material in use.
    /// </summary>
    public sealed class BasePlateDesign
    {
        public Node? Node { get; set; }
        public Member? Column { get; set; }
        public BasePlate? Plate { get; set; }
        public Section? Section { get; set; }
        public Section? BaseSection { get; set; }
        public Material? Material { get; set; }
        /// <summary>
        /// Uses node id 0 when no node is set.
        /// </summary>
        public string Name => $"Node {(Node != null ? Node.Id : 0)}";

        public List<DesignCheck> Checks { get; } = new List<DesignCheck>();
        /// <summary>
        /// Largest-ratio non-informational check, keeping the first on a tie; null when every check
        /// is informational.
        /// </summary>
        public DesignCheck? Governing
        {
            get
            {
                DesignCheck? g = null;
                foreach (var c in Checks) if (!c.Informational && (g == null || c.Ratio > g.Ratio)) g = c;
                return g;
            }
        }
        public double MaxRatio
        {
            // With no governing check the ratio is 0, so a supported design with no checks passes.
            get { DesignCheck? g = Governing; return g != null ? g.Ratio : 0; }
        }
        /// <summary>
        /// The limit is fixed at 1.0 with a 1e-9 tolerance, unlike the adjustable target in
        /// AutoSize.
        /// </summary>
        public bool Passes => Supported && MaxRatio <= 1.0 + 1e-9;
        public string Status => !Supported ? "Not designed" : (Passes ? "OK" : "FAILS");

        public List<string> Info { get; } = new List<string>();
        public List<string> Notes { get; } = new List<string>();
        public string Code { get; set; } = "";
        public bool Supported { get; set; } = true;
        public string? NotSupportedReason { get; set; }

        /// <summary>
        /// Example: "Bearing" at 0.6 is added, "Bearing" at 0.8 replaces it, and a later 0.7 is
        /// ignored. An informational check never replaces an existing one, while a
        /// non-informational check replaces an informational one whatever its ratio.
        /// </summary>
        internal void Keep(DesignCheck c)
        {
            int i = Checks.FindIndex(x => x.Name == c.Name);
            if (i < 0) Checks.Add(c);
            else if (!c.Informational && (Checks[i].Informational || c.Ratio > Checks[i].Ratio)) Checks[i] = c;
        }
    }
}
