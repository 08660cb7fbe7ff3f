/*
 * Designs the gusset end connections of steel braces. It finds each brace end that meets a steel
 * beam or column, takes the axial force at that end from every usable load combination, and turns
 * each force into checks that carry a demand, a capacity, a ratio and worked steps. Run and the
 * public Design entry points all pass through the private Design. That method rejects unsupported
 * cases with a reason, builds one Ctx (the connection, the brace split into its pieces, the
 * material and bolt values) and validates the geometry before any force is read. The AISC path
 * then calls Check for each force: the HSS or bolted end first, then the gusset over the Whitmore
 * width that the end returns, then the support welds. The ECP path does the same through Ecp01 and
 * Checks01, with a B01 carrying the Case I/II factors of each combination; CheckForce and
 * CheckForce01 run the same checks on a single force without a model.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// The end connection of a brace (an HSS, angles, channels or an I-section) to a gusset that is
    /// welded to a beam or a column. The checks cover the bolts or welds at the brace end, the
    /// brace's net section, the gusset over its Whitmore width and the gusset's welds to the support.
    /// The connection is checked by AISC 360-22 with Design Guide 29, or by ECP 205-2001 (ASD).
    /// </summary>
    public static class BraceConnectionDesigner
    {
        /// <summary>
        /// Elastic modulus in MPa. Only the Chapter E buckling stress of PlateBuckling uses it; the
        /// ECP buckling in Fc01 has its own formula without E.
        /// </summary>
        const double E = 200000;
        /// <summary>
        /// Numbers in the report text get four significant figures unless the caller asks for
        /// fewer, as the θ values and the ratios do with 3.
        /// </summary>
        static string Num(double v, int sig = 4) => DesignFormat.Num(v, sig);
        static string Mm(double v) => DesignFormat.Mm(v);

        /// <summary>A steel member with the design role Brace.</summary>
        public static bool IsBrace(DrawingModel model, Member m)
        {
            // A member without a material is never a brace, and the material must be steel as well
            // as the role being Brace, so a non-steel member flagged Brace is excluded.
            var mat = model.MaterialOf(m);
            return mat != null && mat.Type == MaterialType.Steel && m.DesignRole == MemberRole.Brace;
        }

        /// <summary>The brace kind of a section; <c>null</c> when it cannot be a brace (tapered, a built-up HSS or I-section, another shape).</summary>
        public static BraceKind? KindOf(Section s)
        {
            if (s == null || s.IsTapered) return null;
            switch (s.Shape)
            {
                case SectionShape.HollowCircle:
                // Built-up HSS and built-up I-sections give null, while built-up angles and
                // channels become the back-to-back pair kinds. Because of this, Ctx's Parts = 2
                // only ever reaches the designer for DoubleAngle and DoubleChannel.
                case SectionShape.HollowRect: return s.IsBuiltUp ? (BraceKind?)null : BraceKind.Hss;
                case SectionShape.Angle: return s.IsBuiltUp ? BraceKind.DoubleAngle : BraceKind.Angle;
                case SectionShape.Channel: return s.IsBuiltUp ? BraceKind.DoubleChannel : BraceKind.Channel;
                case SectionShape.WideFlange: return s.IsBuiltUp ? (BraceKind?)null : BraceKind.ISection;
                default: return null;
            }
        }

        /// <summary>
        /// The member the brace has to connect to at that node: the steel beam or column (a member
        /// with that design role) meeting the brace there – a member passing through the node
        /// counts. The brace itself is skipped, and so are members of any other material. A beam
        /// is preferred unless the column is asked for.
        /// </summary>
        public static Member SupportAt(DrawingModel model, Member brace, Node n,
            BraceSupport pref = BraceSupport.Auto)
        {
            // The first column and the first beam found in the model's member order are kept, and
            // later ones at the same node are ignored. With two beams at a node, the choice
            // follows that order.
            Member beam = null, column = null;
            foreach (Member o in model.Members())
            {
                if (ReferenceEquals(o, brace)) continue;
                // A member counts when either of its ends is the node, or when
                // ConnectionDesigner.PassesThrough reports it crossing the node. Other members are
                // dropped before their material is looked up.
                if (o.N1 != n && o.N2 != n && !ConnectionDesigner.PassesThrough(model, o, n)) continue;
                Material mat = model.MaterialOf(o);
                if (mat == null || mat.Type != MaterialType.Steel) continue;
                if (o.DesignRole == MemberRole.Column) { if (column == null) column = o; }
                else if (o.DesignRole == MemberRole.Beam) { if (beam == null) beam = o; }
            }
            // The preference is only a preference. When the asked-for kind is absent the other
            // kind is returned, and null only when neither exists; Auto behaves as Beam.
            switch (pref)
            {
                case BraceSupport.Beam: return beam ?? column;
                case BraceSupport.Column: return column ?? beam;
                default: return beam ?? column;
            }
        }

        /// <summary>Every (brace, end node) of the model that is a brace connection.</summary>
        public static List<KeyValuePair<Member, Node>> Candidates(DrawingModel model)
        {
            var list = new List<KeyValuePair<Member, Node>>();
            foreach (Member m in model.Members())
            {
                // Braces whose section KindOf rejects never become candidates, even when they meet
                // a support.
                if (!IsBrace(model, m) || KindOf(model.GetSection(m.SectionId)) == null) continue;
                // Each end is tested separately with the Auto preference, so a brace framing into
                // supports at both ends yields two pairs, one per node.
                foreach (Node n in new[] { m.N1, m.N2 })
                    if (SupportAt(model, m, n) != null) list.Add(new KeyValuePair<Member, Node>(m, n));
            }
            return list;
        }

        /// <summary>Why a brace connection is not there: no brace at all, or no node with its support.</summary>
        public static string WhyNone(DrawingModel model)
        {
            bool anyBrace = false;
            // The loop stops at the first brace. The message then says that braces exist but that
            // none of their ends (with a brace kind of section) meets a beam or column.
            foreach (Member m in model.Members()) if (IsBrace(model, m)) { anyBrace = true; break; }
            return anyBrace
                ? "No brace end (HSS, angles, channels or an I-section) meets a steel member with "
                  + "the design role Beam or Column."
                : "No steel brace: assign the bracing members the design role Brace "
                  + "(and the members they connect to the role Beam or Column).";
        }

        /// <summary>The suggested way at one end, for a brace the user has not edited yet.</summary>
        public static BraceConnection Suggest(DrawingModel model, Member brace, Node n)
        {
            Section s = model.GetSection(brace.SectionId);
            // Kind falls back to Angle when the section is missing or is no brace kind. Design
            // overwrites Kind from the section whenever the section is a brace kind, so the
            // fallback only fills the record.
            var c = new BraceConnection { MemberId = brace.Id, NodeId = n.Id, Kind = KindOf(s) ?? BraceKind.Angle };
            // With US display units the defaults become round inch sizes stored in mm. Otherwise
            // the BraceConnection's own initial values stay as they are.
            if (DisplayUnits.Shown.IsUS)
            {
                c.BoltDiameter = 19.05; //      ¾ in
                c.Pitch = 76.2;
                c.Gage = 76.2;           //     3 in
                // 38.1 mm is 1½ in, used for both the end and the edge distance; the 76.2 mm pitch
                // above is 3 in like the gage.
                c.EndDistance = 38.1;
                c.EdgeDistance = 38.1;
                c.Thickness = 12.7;      //     ½ in
                c.KnifeThickness = 12.7; //     ½ in
                c.SupportWeld = 7.9;     //   5/16 in
                c.SlotWeld = 6.35;       //     ¼ in
                c.LapWeld = 7.9;         //   5/16 in
            }
            ShapeData d = s != null ? ShapeData.From(s, model.Units) : null;
            // Only HSS braces get weld lengths sized from their section, and ShapeData is built in
            // the model's units.
            if (d != null && c.Kind == BraceKind.Hss)
            {
                double face = d.Shape == SectionShape.HollowCircle ? d.D : d.H; //   along the slot
                // The slot weld is 1.3 times the face along the slot, at least 100 mm, rounded up
                // to 10 mm. A 200 mm round tube gives max(260, 100) = 260 mm, and a 60 mm tube
                // gives 100 mm. At l ≥ 1.3D, HssChecks takes U = 1 for a round tube.
                c.SlotWeldLength = Math.Ceiling(Math.Max(face * 1.3, 100) / 10) * 10;
                // The lap welds are three quarters of the slot weld, at least 150 mm: a 260 mm
                // slot weld gives 195 mm, and a 100 mm one gives 150 mm.
                c.LapWeldLength = Math.Max(150, c.SlotWeldLength * 0.75);
            }
            // The grade is passed through BoltGrades.Valid for the model's steel code before the
            // suggestion is returned.
            c.Grade = BoltGrades.Valid(c.Grade, model.SteelCode);
            return c;
        }

        /// <summary>Design every brace connection of the model that still meets its support.</summary>
        public static void Run(DrawingModel model, DesignResults res,
            Action<string> progress = null, string prefix = "Design")
        {
            // Earlier results are cleared first, so a run reflects only the connections stored
            // now.
            res.BraceConnections.Clear();
            int i = 0;
            var pairs = new HashSet<string>();
            // Keys are "braceId@nodeId" for every current candidate. A stored connection whose
            // brace lost its role, its section kind or its support is skipped below without an
            // unsupported result.
            foreach (KeyValuePair<Member, Node> c in Candidates(model)) pairs.Add(c.Key.Id + "@" + c.Value.Id);
            foreach (BraceConnection bc in model.BraceConnections)
            {
                // i counts every stored connection, skipped or not, so the progress text "i of
                // Count" follows the position in model.BraceConnections.
                i++;
                Member brace = model.MemberById(bc.MemberId);
                Node n = model.NodeById(bc.NodeId);
                // A connection is skipped when its brace or node was deleted, or when the node is
                // no longer an end of the brace.
                if (brace == null || n == null || (brace.N1 != n && brace.N2 != n)) continue;
                if (!pairs.Contains(brace.Id + "@" + n.Id)) continue;
                if (progress != null) progress($"{prefix}: brace connection {brace.Id} at node {n.Id} ({i} of {model.BraceConnections.Count}) …");
                // fromDesign is true here: forces come from the design's strength sets, filtered
                // by the ASD flag and scaled for ASD inside the private Design.
                res.BraceConnections.Add(Design(model, res.StrengthSets, true, brace, n, bc));
            }
        }

        /// <summary>Design one brace connection with the analyses chosen for the design.</summary>
        public static BraceConnectionDesign Design(DrawingModel model, DesignResults res,
            Member brace, Node n, BraceConnection bc)
        {
            // This is the same path as Run for a single connection: the design's sets, with
            // fromDesign true.
            return Design(model, res.StrengthSets, true, brace, n, bc);
        }

        /// <summary>
        /// These are the same checks, but on any analysis list. With fromDesign false, only
        /// non-envelope results whose combination type matches the method are used, and no ASD
        /// scaling is applied.
        /// </summary>
        public static BraceConnectionDesign DesignWithAnalysis(DrawingModel model,
            IReadOnlyList<AnalysisResult> analysis, Member brace, Node n, BraceConnection bc)
        {
            return Design(model, analysis, false, brace, n, bc);
        }

        static bool Usable(CombinationType t, bool asd)
        {
            // ASD designs take only Allowable combinations, and LRFD designs only Strength
            // combinations; any other combination type is never used.
            return asd ? t == CombinationType.Allowable : t == CombinationType.Strength;
        }

        static BraceConnectionDesign Design(DrawingModel model, IReadOnlyList<AnalysisResult> all,
            bool fromDesign, Member brace, Node n, BraceConnection bc)
        {
            UnitSystem u = model.Units;
            // asd comes from the model and drives the φ/Ω choice in Ctx.Avail, the combination
            // filter and the ASD force scaling. The ECP checks never call Avail; they compare
            // stresses with allowables directly.
            bool asd = DesignEngine.SteelAsd(model);
            // The AISC code text is set first and replaced for the ECP. An unsupported result
            // keeps whichever text was set at the moment it returns.
            var d = new BraceConnectionDesign
            {
                Brace = brace,
                Node = n,
                Connection = bc,
                Code = "AISC 360-22 " + (asd ? "(ASD)" : "(LRFD)") + " + AISC Manual Part 9, Design Guide 29"
            };
            // Each early return sets Supported to false with a reason and leaves the check list
            // empty. The tests run in this order: role, steel code, bolt grade, section kind,
            // support, geometry, combinations.
            if (brace.DesignRole != MemberRole.Brace)
            {
                d.Supported = false;
                d.NotSupportedReason = "Member " + brace.Id + " has the design role " + brace.DesignRole
                    + ": a brace connection needs the brace assigned the role Brace.";
                return d;
            }
            bool ecp = model.SteelCode == SteelDesignCode.Ecp205_2001;
            // Only AISC 360-22 and ECP 205-2001 are handled; any other steel code returns
            // unsupported, naming that code.
            if (model.SteelCode != SteelDesignCode.Aisc360 && !ecp)
            {
                d.Supported = false;
                d.NotSupportedReason = DescribedEnumConverter.Text(model.SteelCode) + ": brace connections are checked by AISC 360-22 and ECP 205-2001 for now – choose one in Design → Codes.";
                return d;
            }
            if (ecp)
            {
                //   the ECP's checks of the same connection (Chapters 2, 5, 6, 9):
                //   ASD with the allowable stresses and the factors Case I/II.
                d.Code = "ECP 205-2001 (ASD), Chapters 2, 5, 6, 9";
                // For the ECP, a bolt grade the code does not allow is swapped for its default on
                // a clone. The stored connection keeps the user's grade, bc refers to the clone
                // for the rest of the method, and a note tells the user.
                if (bc.HasBolts() && !BoltGrades.Allowed(bc.Grade, SteelDesignCode.Ecp205_2001))
                {
                    BoltGrade g = bc.Grade;
                    bc = bc.Clone();
                    bc.Grade = BoltGrades.Default(SteelDesignCode.Ecp205_2001);
                    d.Notes.Add("The bolt grade " + BoltGrades.Short(g) + " is not an ECP 205-2001 grade: "
                        + "designed with " + BoltGrades.Short(bc.Grade) + " (Connections → Grade).");
                }
            }
            Section brSec = model.GetSection(brace.SectionId);
            d.BraceSection = brSec;
            BraceKind? kind = KindOf(brSec);
            if (kind == null)
            {
                d.Supported = false;
                d.NotSupportedReason = "The brace must be an HSS, a single or double angle, a single or double channel, or an I-section.";
                return d;
            }
            // The section decides the kind. A mismatching Kind is written back into bc, which is
            // the stored connection itself unless it was cloned above.
            if (kind.Value != bc.Kind) bc.Kind = kind.Value;

            // bc.Support holds the beam/column preference; when neither kind meets the brace here,
            // the design is unsupported.
            Member support = SupportAt(model, brace, n, bc.Support);
            if (support == null)
            {
                d.Supported = false;
                d.NotSupportedReason = "No steel member with the design role Beam or Column meets the brace at this node.";
                return d;
            }
            d.Support = support;
            // SupportSection only feeds the Info text below; it is null-checked there.
            d.SupportSection = ConnectionDesigner.EndSection(model, support, n);
            // One Ctx serves every force of this connection. Only Theta, Ecp01 and WText change
            // after it is built.
            var x = new Ctx(asd, bc, brSec, model.MaterialOf(brace), u, new DesignFormat(DisplayUnits.Shown));
            // θ is the acute angle between the two axes, 0–90°. A brace parallel to its support
            // puts all its force along the support weld in SupportSide.
            x.Theta = AngleBetween(brace, support);
            // Ecp01 must be set before Geometry runs, because it switches the minimum edge
            // distance to 1.5d and skips the AISC spacing limits.
            x.Ecp01 = ecp;
            // Geometry runs before any force is read, so a connection that does not fit is
            // reported once instead of failing in every combination.
            string bad = Geometry(x);
            if (bad != null)
            {
                d.Supported = false;
                d.NotSupportedReason = bad;
                return d;
            }
            // For ASD, design forces are divided by DesignEngine.AnalysisAlpha(model). Forces from
            // a plain analysis, and all LRFD forces, are used unscaled.
            double scale = asd && fromDesign ? 1.0 / DesignEngine.AnalysisAlpha(model) : 1.0;
            var sets = new List<AnalysisResult>();
            foreach (AnalysisResult ar in all)
            {
                if (ar == null) continue;
                // From the design, a set is used when DesignEngine.IsAsd matches the method. From
                // a plain analysis, envelopes and results without a combination are dropped, and
                // the combination type must match.
                if (fromDesign) { if (DesignEngine.IsAsd(ar) == asd) sets.Add(ar); }
                else if (ar.Envelope == null && ar.Loads != null && ar.Loads.Combination != null
                         && Usable(ar.Loads.Combination.Type, asd)) sets.Add(ar);
            }
            // With no usable set the design is unsupported, and the message points at the design
            // choice or at the analysis depending on where the sets came from.
            if (sets.Count == 0)
            {
                d.Supported = false;
                d.NotSupportedReason = fromDesign
                    ? "There is no " + (asd ? "ASD" : "strength (LRFD)") + " load combination chosen for the design."
                    : "The analysis has no " + (asd ? "ASD (allowable)" : "strength (LRFD)")
                      + " load combination: add them (Load combinations → Generate) and analyse (F5).";
                return d;
            }
            // The ECP path writes its own Info and Notes and returns before any AISC check. Its
            // checks come from Ecp01, one combination at a time.
            if (ecp)
            {
                d.Info.Add("Brace " + brace.Id + " (" + brSec.Name + ", " + DescribedEnumConverter.Text(bc.Kind) + ") at node " + n.Id
                    + ", gusset welded to the " + (DesignEngine.IsColumn(support) ? "column" : "beam")
                    + " " + support.Id + (d.SupportSection != null ? " (" + d.SupportSection.Name + ")" : "")
                    + "; brace at " + Num(x.Theta, 3) + "° to the support");
                Ecp01(model, d, sets, brace, n, x, scale, u);
                d.Info.Add(fromDesign ? "End forces from the design analyses (" + sets.Count + " combination analyses)."
                    : "End forces from the analysis (F5): " + sets.Count + " allowable combination(s).");
                d.Notes.Add("The brace's own strength (tension, buckling) is in its member design; here the connection: the brace "
                            + "end, the gusset and its welds. The gusset's outline is not drawn: its width at the brace, its free "
                            + "length and its weld length are as given. The support's own local checks are not made.");
                return d;
            }
            // tMax and cMax start at 0 and only grow, so a brace that is always in compression
            // reports zero tension, and the reverse.
            double tMax = 0, cMax = 0;
            foreach (AnalysisResult ar in sets)
            {
                // MemberForces.AllFrom can yield several force records for one analysis. Each is
                // checked and tagged with its own combination.
                foreach (MemberForces mf in MemberForces.AllFrom(ar, brace, u))
                {
                    // Station 0 is taken as the N1 end, otherwise the last station as the N2 end.
                    // With no stations the index is −1 and the record is skipped.
                    int end = brace.N1 == n ? 0 : mf.X.Count - 1;
                    if (end < 0) continue;
                    // Positive N is tension and negative N compression, as Check splits it: N =
                    // −150 kN gives T = 0 and C = 150 kN.
                    double Nn = mf.N[end] * scale;
                    tMax = Math.Max(tMax, Nn);
                    cMax = Math.Max(cMax, -Nn);
                    // The combination is set on each check before d.Keep sees it.
                    foreach (DesignCheck c in Check(x, Nn)) { c.Combination = mf.Combination; d.Keep(c); }
                }
            }
            d.Info.Add("Brace " + brace.Id + " (" + brSec.Name + ", " + DescribedEnumConverter.Text(bc.Kind) + ") at node " + n.Id
                + ", gusset welded to the " + (DesignEngine.IsColumn(support) ? "column" : "beam")
                + " " + support.Id + (d.SupportSection != null ? " (" + d.SupportSection.Name + ")" : "")
                + "; brace at " + Num(x.Theta, 3) + "° to the support");
            // These are the extremes over all sets after scaling, not tied to any one combination.
            d.Info.Add("Largest tension " + x.F.Force(tMax) + ", largest compression " + x.F.Force(cMax));
            d.Info.Add(fromDesign ? "End forces from the design analyses (" + sets.Count + " combination analyses)."
                : "End forces from the analysis (F5): " + sets.Count + " " + (asd ? "allowable" : "strength") + " combination(s).");
            d.Notes.Add("The brace's own strength (tension, buckling) is in its member design; here the connection: the brace "
                        + "end, the gusset and its welds. The gusset's outline is not drawn: its width at the brace, its free "
                        + "length and its weld length are as given. The support's own local checks (web yielding under the gusset) are not made.");
            // Single angles, single channels and I-sections sit on one face of the gusset, while
            // pairs straddle it, so only the single kinds get the eccentricity note.
            if (bc.Kind == BraceKind.Angle || bc.Kind == BraceKind.Channel || bc.Kind == BraceKind.ISection)
                d.Notes.Add("A single member bolted on one side of the gusset is eccentric to it: the moment of the "
                            + "eccentricity is left to the brace's member design (as AISC 360-22 §J1.7 allows for single angles).");
            if (bc.Kind == BraceKind.Hss)
                d.Notes.Add("Lapped plates (" + (bc.Joint == KnifeJoint.Bolted ? "bolted" : "welded") + "): the offset of the knife plate and the gusset, (tk + tg)/2, is not checked as a moment (usual for gussets restrained at the support).");
            return d;
        }

        /// <summary>The angle between two member axes, degrees (0 along one another).</summary>
        static double AngleBetween(Member a, Member b)
        {
            // Directions are unit vectors from N1 to N2. The absolute dot product makes the result
            // independent of which way either member was drawn.
            Point3D va = (a.N2.Position - a.N1.Position).Normalized();
            Point3D vb = (b.N2.Position - b.N1.Position).Normalized();
            // Min(1, …) keeps Acos from returning NaN when rounding pushes the product just above
            // 1. A vertical column and a brace along (1, 0, 1) give |cos| = 0.707 → 45°.
            double c = Math.Min(1, Math.Abs(Point3D.Dot(va, vb)));
            return Math.Acos(c) * 180 / Math.PI;
        }

        // ---- the geometry, bolt groups, strengths (AISC 360-22 §J, Design Guide 29) --------------

        /// <summary>One check from the demand, the capacity and its steps (as the other connections).</summary>
        static DesignCheck Make(Ctx x, string name, string clause, double demand, double rn, double phi, double omega, List<string> steps)
        {
            // Make converts a nominal strength to the available one through Ctx.Avail. Rn = 560 kN
            // gives φRn = 420 kN with φ = 0.75 in LRFD, or Rn/Ω = 280 kN with Ω = 2 in ASD, and
            // the last step line records that conversion.
            double av = x.Avail(rn, phi, omega);
            steps.Add(x.AvName + " = " + x.F.Force(rn) + " " + x.Fac(phi, omega) + " = " + x.F.Force(av));
            // A zero or negative available strength gives an infinite ratio instead of a division
            // by zero.
            return new DesignCheck { Name = name, Clause = "AISC 360-22 " + clause,
                Demand = x.F.Force(demand), Capacity = x.F.Force(av), Ratio = av > 0 ? demand / av : double.PositiveInfinity, Steps = steps };
        }

        /// <summary>The geometry problems of the connection; <c>null</c> when it fits.</summary>
        static string Geometry(Ctx x)
        {
            // The plate is checked first, then the brace-end details, and the first rule broken is
            // returned as a message to the user.
            BraceConnection p = x.P;
            if (p.Thickness <= 0) return "The gusset thickness must be more than 0.";
            // A free length of 0 is accepted; the AISC buckling check then has KL/r = 0 and takes
            // Pn = Fy·Ag.
            if (p.FreeLength < 0 || p.K <= 0) return "The gusset's free length and K must be positive.";
            if (p.SupportWeld <= 0 || p.SupportWeldLength <= 0) return "Give the size and the length of the gusset's welds to the support.";
            // HSS ends need the knife plate and slot weld data. A welded knife plate then needs
            // only its lap welds and returns early, so no bolt data is validated for it.
            if (p.Kind == BraceKind.Hss)
            {
                if (p.KnifeThickness <= 0 || p.SlotWeld <= 0 || p.SlotWeldLength <= 0)
                    return "Give the knife plate thickness and the size and length of its welds to the HSS.";
                double depth = Depth(x);
                // A knife width of 0 means it was not given, and KnifeWidth then uses the depth
                // plus 50 mm. Only an explicit width narrower than the tube is rejected.
                if (p.KnifeWidth > 0 && p.KnifeWidth < depth)
                    return "The knife plate (bk = " + Num(p.KnifeWidth) + " mm) must be at least as wide as the HSS (" + Num(depth) + " mm).";
                // the fillets run along a wall (AISC Table D3.1, cases 5 and 6)
                double fill = depth;
                // The slot welds must be at least the tube depth (D for round, H for rectangular).
                // HssChecks relies on l ≥ H for its rectangular U and on l ≥ D for its round one.
                if (p.SlotWeldLength < fill)
                    return "The welds of the HSS to the knife plate must be at least as long as the HSS depth (l ≥ "
                        + (x.Piece.Shape == SectionShape.HollowCircle ? "D" : "H") + " = " + Num(fill) + " mm, AISC Table D3.1 cases 5 and 6).";
                if (p.Joint == KnifeJoint.Welded)
                {
                    if (p.LapWeld <= 0 || p.LapWeldLength <= 0) return "Give the size and the length of the welds of the knife plate to the gusset.";
                    return null;
                }
            }

            double d = p.BoltDiameter;
            // emin serves the AISC end and edge limits below and the fit of bolt lines in a web;
            // it is only read after the d > 0 test has passed.
            double emin = x.Ecp01 ? 1.5 * d : ConnectionDesigner.MinEdge(d);
            if (d <= 0) return "The bolt diameter must be more than 0.";
            // Two bolts per line is the floor for every bolted end, including a bolted knife
            // plate: with one bolt the shear lag length l = (n − 1)·s is zero.
            if (p.BoltsPerLine < 2) return "Use at least two bolts in each line (a brace end with one bolt per line has no shear lag length).";
            // The AISC spacing and edge limits stop the design here as errors. The ECP limits do
            // not; they appear instead as the Bolt Spacing check with a ratio (Spacing01).
            if (!x.Ecp01)
            {
                // AISC §J3.3 and Table J3.4
                if (p.Pitch < 2.667 * d - 1e-6)
                    return "The pitch s = " + Num(p.Pitch) + " mm is less than 2⅔·d = " + Num(2.667 * d) + " mm (AISC §J3.3).";
                // The 1e-6 tolerance lets a value entered as exactly 2⅔·d pass despite rounding.
                // The gage is only limited when there is more than one line.
                if (p.Lines > 1 && p.Gage < 2.667 * d - 1e-6)
                    return "The gage between lines g = " + Num(p.Gage) + " mm is less than 2⅔·d = " + Num(2.667 * d) + " mm (AISC §J3.3).";
                if (p.EndDistance < emin - 1e-6)
                    return "The end distance Le = " + Num(p.EndDistance) + " mm is less than " + Num(emin) + " mm for M" + Num(d) + " (AISC Table J3.4).";
                if (p.EdgeDistance < emin - 1e-6)
                    return "The edge distance e2 = " + Num(p.EdgeDistance) + " mm is less than " + Num(emin) + " mm for M" + Num(d) + " (AISC Table J3.4).";
            }
            // span covers the gaps between the bolt lines plus one edge distance: two lines at g =
            // 60 with e2 = 35 give 95 mm.
            double span = (x.Lines - 1) * p.Gage + p.EdgeDistance;
            if (p.Kind == BraceKind.Angle || p.Kind == BraceKind.DoubleAngle)
            {
                double b, br;
                x.AngleLegs(out b, out br);
                double left = b - span;
                // On an angle the lines run from the toe inwards, and what is left to the heel
                // must clear the thickness, half a bolt and 3 mm. A 100 mm leg with t = 10, M20
                // and one line at e2 = 35 leaves 65 mm against the 23 mm needed.
                if (left < x.Piece.T + d / 2 + 3)
                    return "The bolts do not fit on the " + Num(b) + " mm leg: e2 + (lines − 1)·g = " + Num(span)
                        + " mm leaves " + Num(left) + " mm to the heel (at least t + d/2 + 3 mm = " + Num(x.Piece.T + d / 2 + 3) + " mm).";
            }
            else if (p.Kind == BraceKind.Hss)
            {
                double bk = KnifeWidth(x);
                // A knife plate needs an edge distance on both sides: two lines at g = 60 with e2
                // = 35 need 130 mm of plate width.
                double need = (x.Lines - 1) * p.Gage + 2 * p.EdgeDistance;
                if (need > bk + 1e-6) return "The bolts do not fit on the knife plate: (lines − 1)·g + 2·e2 = " + Num(need) + " mm > bk = " + Num(bk) + " mm.";
            }
            else
            {
                double hw = x.Piece.HWeb;
                // Channels and I-sections are bolted through the web, which needs room for the
                // larger of d and emin beyond each outer line within the clear web height.
                double need = (x.Lines - 1) * p.Gage + 2 * Math.Max(d, emin);
                if (need > hw) return "The bolt lines do not fit in the web: (lines − 1)·g + 2·max(d, emin) = " + Num(need) + " mm > the clear web " + Num(hw) + " mm.";
            }
            return null;
        }

        static double KnifeWidth(Ctx x)
        {
            // A knife width of 0 or less is taken as the tube depth plus 50 mm. Geometry,
            // HssChecks and Hss01 all read the width through here, so they agree.
            return x.P.KnifeWidth > 0 ? x.P.KnifeWidth : Depth(x) + 50;
        }

        /// <summary>The depth of the HSS (D of a round one, H of a rectangular one).</summary>
        static double Depth(Ctx x)
        {
            // Round tubes use D and rectangular ones H, the side that HssChecks' text places in
            // the gusset's plane.
            return x.Piece.Shape == SectionShape.HollowCircle ? x.Piece.D : x.Piece.H;
        }

        /// <summary>The checks of one force the brace end carries (the sign only picks the net and gross areas).</summary>
        public static List<DesignCheck> CheckForce(BraceConnection bc, Section brace, Material braceMat,
            double theta, bool asd, double N, out string geometry)
        {
            // This standalone check uses a default UnitSystem and format, with the angle given
            // directly. asd picks φ or Ω, and Ecp01 stays false, so the AISC geometry rules apply.
            var x = new Ctx(asd, bc, brace, braceMat, new UnitSystem(), new DesignFormat(new UnitSystem()));
            x.Theta = theta;
            geometry = Geometry(x);
            // A geometry problem returns an empty list with its reason in geometry. An empty list
            // also results from N = 0, so callers must test the out value to tell the two apart.
            if (geometry != null) return new List<DesignCheck>();
            return Check(x, N);
        }

        static List<DesignCheck> Check(Ctx x, double N)
        {
            var list = new List<DesignCheck>();
            // N splits into a tension part and a compression part, and only one of them is
            // non-zero. P is their magnitude, for the bolts, welds and support, which do not
            // depend on the sign.
            double T = Math.Max(0, N), C = Math.Max(0, -N);
            double P = Math.Max(T, C);
            // A zero force yields no checks at all.
            if (P <= 0) return list;
            // The end checks must run first: they return the gusset's effective width, and through
            // Whitmore they leave in x.WText the width text that Gusset prints.
            double beff = x.P.Kind == BraceKind.Hss
                ? HssChecks(x, list, T, C, P)
                : BoltedChecks(x, list, T, C, P);
            Gusset(x, list, T, C, beff);
            // The support side is checked with P whatever the sign of the force.
            SupportSide(x, list, P);
            return list;
        }

        /// <summary>The bolted end: the brace's bolt groups and its net area, its block shear, the gusset's whitmore width.</summary>
        static double BoltedChecks(Ctx x, List<DesignCheck> l, double T, double C, double P)
        {
            BraceConnection p = x.P;
            int n = x.N, lines = x.Lines, parts = x.Parts;
            // Parts is 2 only for the back-to-back pairs, which hold the gusset between them and
            // load each bolt in two shear planes.
            int planes = parts == 2 ? 2 : 1;                    // double shear through the gusset
            // This is the shear strength of one plane of one bolt, with Fnv set in Ctx at 0.45 or
            // 0.563 of the bolt's Fu.
            double ab = x.Fnv * x.Ab;                           // Eq. J3-1
            double tC = x.TConn;
            // These clear distances are the lc used for tearout: s − dh between holes, and Le −
            // dh/2 from the end bolt to the end. With s = 75, Le = 40 and dh = 22 they are 53 and
            // 29 mm.
            double s = p.Pitch - x.Dh;                          // the clear distance between holes
            double eh = p.EndDistance - x.Dh / 2;
            string member = p.Kind == BraceKind.Angle || p.Kind == BraceKind.DoubleAngle ? "angle leg"
                : p.Kind == BraceKind.ISection ? "I-section web" : "channel web";
            // Per bolt, the ply strength is the smaller of tearout 1.2·lc·t·Fu (a negative lc
            // clamped to 0) and bearing 2.4·d·t·Fu.
            Func<double, double, double, double> bearing = (lc, t, fu) => Math.Min(1.2 * Math.Max(0, lc) * t * fu, 2.4 * p.BoltDiameter * t * fu);
            double bgEnd = bearing(eh, p.Thickness, p.Fu), bg = bearing(s, p.Thickness, p.Fu);
            // The brace side's bearing is multiplied by Parts, because each bolt of a pair bears
            // on both pieces.
            double mbEnd = parts * bearing(eh, tC, x.FuB), mb = parts * bearing(s, tC, x.FuB);
            // Each bolt takes the smallest of its shear and its bearing on the gusset and on the
            // brace. The end bolt uses the end tearout and the others the tearout between holes.
            double one = Math.Min(planes * ab, Math.Min(bgEnd, mbEnd));
            double pp = Math.Min(planes * ab, Math.Min(bg, mb));
            // The first bolt of each line takes the end value. Two lines of three bolts with one =
            // 80 kN and pp = 100 kN give 2 × (80 + 2 × 100) = 560 kN.
            double rn = lines * (one + (n - 1) * pp);
            l.Add(Make(x, "Bolts (shear, bearing)", "§J3.6, §J3.10", P, rn, 0.75, 2, new List<string>
            {
                n * lines + " bolts M" + Num(p.BoltDiameter) + " in " + lines + " line(s) of " + n + ", "
                    + (planes == 2 ? "double shear (the gusset between the two " + (p.Kind == BraceKind.DoubleAngle ? "angles" : "channels") + ")" : "single shear")
                    + "; standard holes dh = " + Num(x.Dh) + " mm (Table J3.3)",
                "Shear: Fnv = " + (p.ThreadsExcluded ? "0.563" : "0.450") + "·Fu = " + Num(x.Fnv) + " MPa (" + (p.ThreadsExcluded ? "X" : "N") + "), rn = Fnv·Ab"
                            + (planes > 1 ? " × " + planes + " planes" : "") + " = " + Num(planes * ab / 1000) + " kN per bolt (Eq. J3-1)",
                "Bearing / tearout on the gusset (tg = " + Mm(p.Thickness) + ", Fu = " + Num(p.Fu) + " MPa): end bolt lc = Le − dh/2 = " + Num(eh)
                            + " mm → " + Num(bgEnd / 1000) + " kN, others lc = s − dh = " + Num(s) + " mm → " + Num(bg / 1000) + " kN (Eq. J3-6a, J3-6c)",
                "Bearing / tearout on the " + member + (parts > 1 ? "s" : "") + " (t = " + Mm(tC) + (parts > 1 ? " × 2" : "") + ", Fu = " + Num(x.FuB) + " MPa): end bolt "
                            + Num(mbEnd / 1000) + " kN, others " + Num(mb / 1000) + " kN",
                "Rn = " + lines + " × [" + Num(one / 1000) + " + " + (n - 1) + " × " + Num(pp / 1000) + "] kN (per bolt the smaller of its shear and the bearing; tearout taken at the ends for tension and compression)"
            }));
            // the net areas under the tensile load – the gross area, less the bolt holes in the section
            double area = x.Whole.A;                            // the whole section, both parts of a built-up pair
            // The brace's yielding, net section and block shear are checked only in tension;
            // compression skips the shear lag and net areas here.
            if (T > 0)
            {
                l.Add(Make(x, "Brace: tension yielding", "§D2(a)", T, x.FyB * area, 0.9, 1.67, new List<string> { "Rn = Fy·Ag = " + Num(x.FyB) + " × " + Num(area) + " (Eq. D2-1)" }));
                // An deducts, in each piece, one hole of width dh + 2 per line through the
                // connected thickness. span is the shear lag length l = (n − 1)·s.
                double netA = area - parts * lines * x.DhNet * tC, span = (n - 1) * p.Pitch;
                double segA = x.Piece.A;
                double xbar, connA; string text; ShearLag(x, out xbar, out connA, out text);
                // U is the larger of 1 − x̄/l and the connected part's share of the piece's area.
                // With x̄ = 19.8, l = 150 and a 100 × 10 leg on a 1650 mm² angle, 0.868 beats
                // 0.606, so U = 0.868.
                double u = Math.Max(1 - xbar / span, connA / segA);
                double uBar = 1 - xbar / span;
                l.Add(Make(x, "Brace: tension rupture", "§D2(b), §D3", T, x.FuB * u * netA, 0.75, 2, new List<string>
                {
                    "An = Ag − " + (parts == 2 ? "2 × " : "") + lines + " × (dh + 2) × t = " + Num(area) + " − " + (parts * lines) + " × " + Num(x.DhNet) + " × " + Num(tC) + " = " + Num(netA) + " mm² (§B4.3b)",
                    "Shear lag (Table D3.1 case 2): " + text + "; l = (n − 1)·s = " + Num(span) + " mm; U = 1 − x̄/l = " + Num(uBar, 3)
                                + (u > uBar + 1e-9 ? ", not less than the connected part's share of the area " + Num(connA) + " / " + Num(segA) + " = " + Num(u, 3) : ""),
                    "Ae = U·An = " + Num(u, 3) + " × " + Num(netA) + " = " + Num(u * netA) + " mm²; Rn = Fu·Ae (Eq. D2-2)"
                }));
                // The brace end's block shear is checked only in tension.
                BlockShearBrace(x, l, T);
            }
            // BlockShearGusset is called for every force but returns at once when T = 0.
            BlockShearGusset(x, l, T);
            // the whitmore width of the gusset, spread along the force from the bolts (line 30° each way, usual practice for a gusset)
            double lw = (lines - 1) * p.Gage + 2 * (n - 1) * p.Pitch * Tan30;
            // The width spreads 30° each side from the first bolts over the length of the bolt
            // group. Two lines at g = 75 and three bolts at s = 75 give 75 + 2 × 150 × 0.577 = 248
            // mm, which Whitmore may then cut to the gusset's width.
            return Whitmore(x, l, lw, "Lw = (lines − 1)·g + 2·(n − 1)·s·tan 30° = " + Num((lines - 1) * p.Gage) + " + 2 × " + Num((n - 1) * p.Pitch) + " × 0.577 = " + Num(lw) + " mm");
        }

        /// <summary>The shear lag distance and the area of the connected part (AISC Table D3.1):
        /// the angle – x̄ from the back of the leg on the gusset, that leg's area; the I-section
        /// bolted by its web – each half like a channel; the channel bolted by its web – x̄ from
        /// the back of the web; the web's area for both.</summary>
        static void ShearLag(Ctx x, out double xbar, out double aConn, out string text)
        {
            ShapeData s = x.Piece;
            BraceKind kind = x.P.Kind;
            if (kind == BraceKind.Angle || kind == BraceKind.DoubleAngle)
            {
                // For an angle, x̄ is measured from the back of the connected leg: the outstanding
                // leg's area b·t sits at b/2, and the rest of the connected leg, (a − t)·t, sits
                // at t/2.
                double a, b; x.AngleLegs(out a, out b); double t = s.T;
                double ar = (a + b - t) * t;
                // A 100 × 75 × 10 angle with the 100 mm leg on the gusset gives A = 1650 mm² and
                // x̄ = (75 × 10 × 37.5 + 90 × 10 × 5) / 1650 = 19.8 mm.
                xbar = (b * t * b / 2 + (a - t) * t * t / 2) / ar;
                aConn = a * t;
                text = "angle " + Num(a) + " × " + Num(b) + " × " + Num(t) + " with the " + Num(a) + " mm leg on the gusset: x̄ = " + Num(xbar) + " mm from its back";
                return;
            }
            if (kind == BraceKind.ISection)
            {
                double ar = s.B * s.Tf + (s.H - 2 * s.Tf) * s.Tw / 2;
                xbar = 2 * (s.B / 2) * s.Tf * (s.B / 4) / ar;               // each half of the I like a channel
                // aConn is the whole web H·tw, and the U floor later compares it with the whole
                // piece's area, not the half used for x̄.
                aConn = s.H * s.Tw;
                text = "web bolted: each half of the I like a channel, x̄ = " + Num(xbar) + " mm from the web";
                return;
            }
            double ar2 = 2 * s.B * s.Tf + (s.H - 2 * s.Tf) * s.Tw;
            // For a channel, both flanges B·tf sit at B/2 from the back of the web and the web
            // between them at tw/2. 75 × 10 flanges on a 200 × 8 web give 2940 mm² and x̄ = (56250
            // + 5760) / 2940 = 21.1 mm.
            xbar = (2 * s.B * s.Tf * s.B / 2 + (s.H - 2 * s.Tf) * s.Tw * s.Tw / 2) / ar2;
            aConn = s.H * s.Tw;                                             // the web bolted
            text = "channel with its web on the gusset: x̄ = " + Num(xbar) + " mm from the back of the web";
        }

        /// <summary>The block shear: a shear path along the connected side, a tension path across to the other.</summary>
        static DesignCheck Block(Ctx x, string name, double T, double gv, double nv, double nt, double fy, double fu, string text)
        {
            // Both forms share the tension rupture Fu·Ant; the shear part is the smaller of
            // rupture on the net shear area and yielding on the gross one. Ubs stays 1.
            double rn = Math.Min(0.6 * fu * nv + fu * nt, 0.6 * fy * gv + fu * nt);   // Eq. J4-5, Ubs = 1
            return Make(x, name, "§J4.3", T, rn, 0.75, 2, new List<string>
            {
                text,
                "Agv = " + Num(gv) + " mm², Anv = " + Num(nv) + " mm², Ant = " + Num(nt) + " mm², Ubs = 1",
                "Rn = min(0.60·Fu·Anv + Ubs·Fu·Ant, 0.60·Fy·Agv + Ubs·Fu·Ant) = min(" + x.F.Force(0.6 * fu * nv + fu * nt) + ", " + x.F.Force(0.6 * fy * gv + fu * nt) + ") (Eq. J4-5)"
            });
        }

        /// <summary>The block shear along the brace's end, the shear path downwards along the gusset-side bolt line.</summary>
        static void BlockShearBrace(Ctx x, List<DesignCheck> l, double T)
        {
            BraceConnection p = x.P;
            int n = x.N, lines = x.Lines, parts = x.Parts;
            double tC = x.TConn;
            // eh is the full shear path from the end to the last bolt, Le + (n − 1)·s, not the
            // tearout lc of BoltedChecks. Each shear path loses n − 0.5 holes: Le = 40, three
            // bolts at 75 and 24 mm holes give 190 − 60 = 130 mm net.
            double eh = p.EndDistance + (n - 1) * p.Pitch, hole = x.DhNet;
            if (p.Kind == BraceKind.Angle || p.Kind == BraceKind.DoubleAngle)
            {
                // An angle has one shear path along the line nearest the heel and a tension path
                // across to the toe that loses lines − 0.5 holes, both doubled for a pair.
                double agv = parts * eh * tC, anv = parts * (eh - (n - 0.5) * hole) * tC;
                double ant = parts * ((lines - 1) * p.Gage + p.EdgeDistance - (lines - 0.5) * hole) * tC;
                l.Add(Block(x, "Brace: block shear", T, agv, anv, ant, x.FyB, x.FuB,
                    "Along the bolt line nearest the heel (Le + (n − 1)·s = " + Num(eh) + " mm) and across to the toe ((lines − 1)·g + e2 = " + Num((lines - 1) * p.Gage + p.EdgeDistance) + " mm)" + (parts > 1 ? ", × 2 angles" : "")));
            }
            else if (lines >= 2)
            {
                // A web with two or more lines has two shear paths along the outer lines and
                // tension across the gaps, each gap losing one hole. A web with a single line gets
                // no brace block shear here.
                double agv = parts * 2 * eh * tC, anv = parts * 2 * (eh - (n - 0.5) * hole) * tC, ant = parts * (lines - 1) * (p.Gage - hole) * tC;
                l.Add(Block(x, "Brace: block shear", T, agv, anv, ant, x.FyB, x.FuB,
                    "The web: shear along the two outer lines (Le + (n − 1)·s = " + Num(eh) + " mm each), tension between them ((lines − 1)·g = " + Num((lines - 1) * p.Gage) + " mm)" + (parts > 1 ? ", × 2 channels" : "")));
            }
        }

        /// <summary>The gusset's block shear through the bolt lines: two shear paths along the two outer lines (or along the one line), the tension path across between them.</summary>
        static void BlockShearGusset(Ctx x, List<DesignCheck> l, double T)
        {
            // Only tension tears the block out, so compression skips this check.
            if (T <= 0) return;
            BraceConnection p = x.P;
            int n = x.N, lines = x.Lines;
            double t = p.Thickness, eh = p.EndDistance + (n - 1) * p.Pitch, hole = x.DhNet;
            if (lines >= 2)
            {
                // With two or more lines there are two shear paths, and the tension runs across
                // the gaps between the lines, each gap losing one full hole.
                double agv = 2 * eh * t, anv = 2 * (eh - (n - 0.5) * hole) * t, ant = (lines - 1) * (p.Gage - hole) * t;
                l.Add(Block(x, "Gusset: block shear", T, agv, anv, ant, p.Fy, p.Fu,
                    "Shear along the two outer lines (Le + (n − 1)·s = " + Num(eh) + " mm each), tension between them ((lines − 1)·g = " + Num((lines - 1) * p.Gage) + " mm)"));
            }
            else
            {
                // With one line there is a single shear path, and the tension runs from the line
                // to the gusset's edge, losing half a hole.
                double agv = eh * t, anv = (eh - (n - 0.5) * hole) * t, ant = (p.EdgeDistance - 0.5 * hole) * t;
                l.Add(Block(x, "Gusset: block shear", T, agv, anv, ant, p.Fy, p.Fu,
                    "One line: shear along it (Le + (n − 1)·s = " + Num(eh) + " mm), tension across to the gusset's edge (e2 = " + Num(p.EdgeDistance) + " mm)"));
            }
        }

        /// <summary>The HSS end and its knife plate: the welds of the HSS to the plate, the HSS at the slot,
        /// the plate and its joint to the gusset. Returns the gusset's effective (Whitmore) width at the brace.</summary>
        static double HssChecks(Ctx x, List<DesignCheck> l, double T, double C, double P)
        {
            BraceConnection p = x.P;
            ShapeData s = x.Piece;
            bool round = s.Shape == SectionShape.HollowCircle;
            double depth = Depth(x), t = s.T;
            double fill = p.SlotWeldLength;
            double tk = p.KnifeThickness, bk = KnifeWidth(x);
            // the four fillets at the slotted walls, per unit length: the weld, the HSS wall and the knife plate
            double f = P / (4 * fill);
            // Per unit length, the weld gives 0.6·FEXX·0.707·w and the tube wall 0.6·Fu·t; the
            // knife plate gives 0.6·Fu·tk/2, because two of the four welds load it at each wall.
            double weld = 0.6 * p.Fexx * 0.707 * p.SlotWeld;
            double wall = 0.6 * x.FuB * t;
            double plate = 0.6 * p.Fu * tk / 2;
            // Each strength is converted with φ = 0.75 or Ω = 2 and the smallest governs. The
            // check is built directly in N/mm rather than through Make.
            double weldAv = x.Avail(weld, 0.75, 2), wallAv = x.Avail(wall, 0.75, 2), plateAv = x.Avail(plate, 0.75, 2);
            double av = Math.Min(weldAv, Math.Min(wallAv, plateAv));
            l.Add(new DesignCheck
            {
                Name = "Welds of the HSS to the knife plate", Clause = "AISC 360-22 §J2.4, §J4.2",
                Demand = Num(f) + " N/mm", Capacity = Num(av) + " N/mm", Ratio = f / av,
                Steps = new List<string>
                {
                    "Four fillets (two at each slotted wall), l = " + Mm(fill) + " each: f = P/(4l) = " + x.F.Force(P) + " / (4 × " + Num(fill) + ") = " + Num(f) + " N/mm",
                    "Weld: rn = 0.60·FEXX·0.707·w = 0.60 × " + Num(p.Fexx) + " × 0.707 × " + Num(p.SlotWeld) + " = " + Num(weld) + " N/mm (Eq. J2-4) → " + Num(weldAv) + " N/mm",
                    "HSS wall in shear along each weld: 0.60·Fu·t = 0.60 × " + Num(x.FuB) + " × " + Num(t) + " = " + Num(wall) + " N/mm (§J4.2(b)) → " + Num(wallAv) + " N/mm",
                    "Knife plate in shear, two welds on it at each wall: 0.60·Fu·tk/2 = 0.60 × " + Num(p.Fu) + " × " + Num(tk) + " / 2 = " + Num(plate) + " N/mm → " + Num(plateAv) + " N/mm",
                    "f / available = " + Num(f) + " / " + Num(av) + " = " + Num(f / av, 3)
                }
            });
            if (T > 0)
            {
                double area = x.Whole.A;
                l.Add(Make(x, "HSS: tension yielding", "§D2(a)", T, x.FyB * area, 0.9, 1.67, new List<string> { "Rn = Fy·Ag = " + Num(x.FyB) + " × " + Num(area) + " (Eq. D2-1)" }));
                double slot = tk + 3;                                            // a slot 3 mm wider than the plate
                // The slot crosses both walls and is tk + 3 mm wide, so 2·t·(tk + 3) is removed: a
                // 12 mm plate in a tube with 6 mm walls removes 180 mm².
                double netArea = area - 2 * t * slot;
                double xbar, u; string text;
                if (round)
                {
                    xbar = s.D / Math.PI;
                    // A round tube has U = 1 once l ≥ 1.3D, else 1 − x̄/l with x̄ = D/π. D = 200
                    // and l = 240 give x̄ = 63.7 and U = 0.735.
                    u = fill >= 1.3 * s.D ? 1 : 1 - xbar / fill;
                    text = fill >= 1.3 * s.D
                        ? "round HSS, l = " + Num(fill) + " ≥ 1.3D = " + Num(1.3 * s.D) + " mm: U = 1 (Table D3.1 case 5)"
                        : "round HSS, D ≤ l < 1.3D: x̄ = D/π = " + Num(xbar) + " mm, U = 1 − x̄/l = " + Num(u, 3) + " (Table D3.1 case 5)";
                }
                else
                {
                    double bw = s.B, hw = s.H;
                    // A rectangular tube with one concentric gusset has x̄ = (B² + 2BH) / (4(B +
                    // H)). B = 100 and H = 200 give 50000 / 1200 = 41.7 mm, and with l = 200 U =
                    // 0.79.
                    xbar = (bw * bw + 2 * bw * hw) / (4 * (bw + hw));
                    u = 1 - xbar / fill;
                    text = "rectangular HSS, one concentric gusset (H = " + Num(hw) + " in its plane, B = " + Num(bw) + " across): x̄ = (B² + 2BH)/(4(B + H)) = "
                           + Num(xbar) + " mm, U = 1 − x̄/l = " + Num(u, 3) + " (Table D3.1 case 6, l ≥ H)";
                }
                l.Add(Make(x, "HSS: tension rupture at the slot", "§D2(b), §D3", T, x.FuB * u * netArea, 0.75, 2, new List<string>
                {
                    "An = Ag − 2·t·(tk + 3 mm) = " + Num(area) + " − 2 × " + Num(t) + " × " + Num(slot) + " = " + Num(netArea) + " mm² (the slot, 3 mm wider than the plate)",
                    text,
                    "Ae = U·An = " + Num(u * netArea) + " mm²; Rn = Fu·Ae (Eq. D2-2)"
                }));
            }
            // the effective width on the knife plate: Whitmore over the welds at the walls
            double heel = depth - t;
            // This width serves only the knife plate's own checks, and it is capped at the plate
            // width. The gusset's width comes from the lap welds or from the bolts below.
            double lw = heel + 2 * fill * Tan30;                  // lines 30° from the start of the welds
            double beff = Math.Min(lw, bk);
            if (T > 0)
                l.Add(Make(x, "Knife plate: tension yielding", "§J4.1(a)", T, p.Fy * beff * tk, 0.9, 1.67, new List<string>
                {
                    "Whitmore width from the welds at the walls: Lw = (depth − t) + 2·l·tan 30° = " + Num(heel) + " + 2 × " + Num(fill) + " × 0.577 = " + Num(lw)
                        + " mm; not more than bk = " + Num(bk) + " mm → " + Num(beff) + " mm",
                    "Rn = Fy·Lw·tk = " + Num(p.Fy) + " × " + Num(beff) + " × " + Num(tk) + " (Eq. J4-1)"
                }));
            // The knife plate's compression uses the gusset's free length and K through
            // PlateBuckling.
            if (C > 0) l.Add(PlateBuckling(x, "Knife plate: compression", C, tk, beff, p.Fy, null));
            // A bolted knife plate continues in KnifeBolted, which returns the gusset's width; the
            // lines below handle only the welded lap.
            if (p.Joint == KnifeJoint.Bolted) return KnifeBolted(x, l, T, P, bk, tk);
            // the lap welds to the gusset in this case
            double lapL = p.LapWeldLength;
            // The two lap fillets share P: 400 kN over two 195 mm welds is 1026 N/mm.
            double fl = P / (2 * lapL);
            double lapWeld = 0.6 * p.Fexx * 0.707 * p.LapWeld;
            // The base metal along the lap welds is the thinner of the knife plate and the gusset,
            // both taken with the connection's plate Fu.
            double knifeBase = 0.6 * p.Fu * tk, gussetBase = 0.6 * p.Fu * p.Thickness;
            double lapWeldAv = x.Avail(lapWeld, 0.75, 2);
            double baseAv = x.Avail(Math.Min(knifeBase, gussetBase), 0.75, 2);
            double lapAv = Math.Min(lapWeldAv, baseAv);
            l.Add(new DesignCheck
            {
                Name = "Lap welds of the knife plate to the gusset", Clause = "AISC 360-22 §J2.4, §J4.2",
                Demand = Num(fl) + " N/mm", Capacity = Num(lapAv) + " N/mm", Ratio = fl / lapAv,
                Steps = new List<string>
                {
                    "Two fillets along the edges of the lap, " + Mm(lapL) + " each: f = P/(2·L) = " + Num(fl) + " N/mm",
                    "Weld: rn = 0.60·FEXX·0.707·w = 0.60 × " + Num(p.Fexx) + " × 0.707 × " + Num(p.LapWeld) + " = " + Num(lapWeld) + " N/mm (Eq. J2-4) → " + Num(lapWeldAv) + " N/mm",
                    "Base metal along each weld: the thinner plate, 0.60·Fu·min(tk, tg) = 0.60 × " + Num(p.Fu) + " × " + Num(Math.Min(tk, p.Thickness)) + " = "
                        + Num(Math.Min(knifeBase, gussetBase)) + " N/mm (§J4.2(b)) → " + Num(baseAv) + " N/mm",
                    "f / available = " + Num(fl) + " / " + Num(lapAv) + " = " + Num(fl / lapAv, 3)
                }
            });
            // The gusset's width spreads 30° each side from the lap welds over their length: bk =
            // 250 and L = 195 give 250 + 225 = 475 mm.
            double lwbk = bk + 2 * lapL * Tan30;                  // lines 30° from the lap welds
            return Whitmore(x, l, lwbk,
                "Lw = bk + 2·L·tan 30° = " + Num(bk) + " + 2 × " + Num(lapL) + " × 0.577 = " + Num(lwbk) + " mm (from the lap welds)");
        }

        /// <summary>The knife plate bolted on the gusset: the bolts, the plate's net section and block shear, the gusset's block shear.</summary>
        static double KnifeBolted(Ctx x, List<DesignCheck> l, double T, double P, double bk, double tk)
        {
            BraceConnection p = x.P;
            int n = x.N, lines = x.Lines;
            // There is one shear plane per bolt, because the knife plate lies on one face of the
            // gusset.
            double ab = x.Fnv * x.Ab;
            double s = p.Pitch - x.Dh;
            double eh = p.EndDistance - x.Dh / 2;
            double tg = p.Thickness;
            // Both plies use the connection's plate Fu here, so only the thinner of tk and tg
            // matters for bearing and tearout.
            Func<double, double, double> bearing = (lc, th) => Math.Min(1.2 * Math.Max(0, lc) * th * p.Fu, 2.4 * p.BoltDiameter * th * p.Fu);
            double tMin = Math.Min(tk, tg);
            double one = Math.Min(ab, bearing(eh, tMin));
            double pp = Math.Min(ab, bearing(s, tMin));
            double rn = lines * (one + (n - 1) * pp);
            l.Add(Make(x, "Bolts of the knife plate to the gusset (shear, bearing)", "§J3.6, §J3.10", P, rn, 0.75, 2, new List<string>
            {
                n * lines + " bolts M" + Num(p.BoltDiameter) + " in " + lines + " line(s) of " + n
                    + ", single shear (the knife plate lapped on the gusset); standard holes dh = " + Num(x.Dh) + " mm (Table J3.3)",
                "Shear: Fnv = " + (p.ThreadsExcluded ? "0.563" : "0.450") + "·Fu = " + Num(x.Fnv) + " MPa (" + (p.ThreadsExcluded ? "X" : "N") + "), rn = Fnv·Ab = "
                    + Num(ab / 1000) + " kN per bolt (Eq. J3-1)",
                "Bearing / tearout on the thinner plate, min(tk, tg) = " + Mm(tMin) + " (Fu = " + Num(p.Fu) + " MPa): end bolt lc = Le − dh/2 = " + Num(eh)
                    + " mm → " + Num(bearing(eh, tMin) / 1000) + " kN, others lc = s − dh = " + Num(s) + " mm → " + Num(bearing(s, tMin) / 1000) + " kN (Eq. J3-6a, J3-6c)",
                "Rn = " + lines + " × [" + Num(one / 1000) + " + " + (n - 1) + " × " + Num(pp / 1000) + "] kN (per bolt the smaller of its shear and the bearing; tearout taken at the ends for tension and compression)"
            }));
            if (T > 0)
            {
                double ag = bk * tk;
                // The net area takes one hole per line across the plate, capped at 0.85·Ag. bk =
                // 250, tk = 12 and two lines of 24 mm holes give 2424 mm², below 0.85 × 3000 =
                // 2550.
                double an = Math.Min((bk - lines * x.DhNet) * tk, 0.85 * ag);
                l.Add(Make(x, "Knife plate: tension rupture at the bolts", "§J4.1(b)", T, p.Fu * an, 0.75, 2, new List<string>
                {
                    "An = (bk − lines·(dh + 2))·tk = (" + Num(bk) + " − " + lines + " × " + Num(x.DhNet) + ") × " + Num(tk) + ", not more than 0.85·Ag = " + Num(0.85 * ag) + " → " + Num(an) + " mm²",
                    "Rn = Fu·An = " + Num(p.Fu) + " × " + Num(an) + " (Eq. J4-2)"
                }));
                l.Add(PlateBlockShear(x, "Knife plate: block shear", T, tk));
            }
            // The gusset's block shear follows the same bolt pattern as the knife plate's.
            BlockShearGusset(x, l, T);
            double lw = (lines - 1) * p.Gage + 2 * (n - 1) * p.Pitch * Tan30;
            // With a bolted knife plate, the gusset's width comes from the bolts, exactly as for a
            // bolted brace end.
            return Whitmore(x, l, lw, "Lw = (lines − 1)·g + 2·(n − 1)·s·tan 30° = " + Num((lines - 1) * p.Gage) + " + 2 × " + Num((n - 1) * p.Pitch) + " × 0.577 = " + Num(lw) + " mm (from the bolts)");
        }

        /// <summary>The block shear of a plate of thickness t through the bolt lines.</summary>
        static DesignCheck PlateBlockShear(Ctx x, string name, double T, double t)
        {
            BraceConnection p = x.P;
            int n = x.N, lines = x.Lines;
            double eh = p.EndDistance + (n - 1) * p.Pitch, hole = x.DhNet;
            // The geometry is the same as in BlockShearGusset, but for any thickness, with the
            // connection's plate Fy and Fu.
            if (lines >= 2)
                return Block(x, name, T, 2 * eh * t, 2 * (eh - (n - 0.5) * hole) * t, (lines - 1) * (p.Gage - hole) * t, p.Fy, p.Fu,
                    "Shear along the two outer lines (Le + (n − 1)·s = " + Num(eh) + " mm each), tension between them ((lines − 1)·g = " + Num((lines - 1) * p.Gage) + " mm), t = " + Num(t) + " mm");
            return Block(x, name, T, eh * t, (eh - (n - 0.5) * hole) * t, (p.EdgeDistance - 0.5 * hole) * t, p.Fy, p.Fu,
                "One line: shear along it (Le + (n − 1)·s = " + Num(eh) + " mm), tension across to the plate's edge (e2 = " + Num(p.EdgeDistance) + " mm), t = " + Num(t) + " mm");
        }

        /// <summary>The gusset's effective width, not more than its width at the brace; keeps how it was found.</summary>
        static double Whitmore(Ctx x, List<DesignCheck> l, double lw, string text)
        {
            // A gusset width of 0 means it was not given, and lw is then left uncapped.
            double beff = x.P.Width > 0 ? Math.Min(lw, x.P.Width) : lw;
            // The text goes into x.WText for Gusset, which runs next in Check. Every call
            // overwrites it, so it always belongs to the current force.
            x.WText = text + (x.P.Width > 0 && x.P.Width < lw
                ? "; the gusset is only bg = " + Num(x.P.Width) + " mm wide there → " + Num(beff) + " mm" : "");
            return beff;
        }

        /// <summary>The gusset over its Whitmore width: yielding, rupture at the bolts, buckling.</summary>
        static void Gusset(Ctx x, List<DesignCheck> l, double T, double C, double beff)
        {
            BraceConnection p = x.P;
            // If no width text was stored, the report shows the width alone.
            string wText = x.WText ?? "b = " + Num(beff) + " mm";
            double ag = beff * p.Thickness;
            if (T > 0)
            {
                l.Add(Make(x, "Gusset: tension yielding (Whitmore)", "§J4.1(a)", T, p.Fy * ag, 0.9, 1.67, new List<string>
                {
                    "Whitmore section: " + wText,
                    "Rn = Fy·Lw·tg = " + Num(p.Fy) + " × " + Num(beff) + " × " + Num(p.Thickness) + " (Eq. J4-1)"
                }));
                if (p.HasBolts())
                {
                    // Holes are deducted only when the connection has bolts: one per line, each dh
                    // + 2, capped at 0.85·Ag. Without bolts, only yielding and buckling are
                    // checked.
                    double an = Math.Min((beff - x.Lines * x.DhNet) * p.Thickness, 0.85 * ag);
                    l.Add(Make(x, "Gusset: tension rupture (Whitmore)", "§J4.1(b)", T, p.Fu * an, 0.75, 2, new List<string>
                    {
                        "An = (Lw − lines·(dh + 2))·tg = (" + Num(beff) + " − " + x.Lines + " × " + Num(x.DhNet) + ") × " + Num(p.Thickness)
                            + ", not more than 0.85·Ag = " + Num(0.85 * ag) + " → " + Num(an) + " mm²",
                        "Rn = Fu·Ae = " + Num(p.Fu) + " × " + Num(an) + " (Eq. J4-2)"
                    }));
                }
            }
            // Buckling uses the same Whitmore width as tension.
            if (C > 0) l.Add(PlateBuckling(x, "Gusset: compression (buckling)", C, p.Thickness, beff, p.Fy, wText));
        }

        /// <summary>The compression of a plate of width b and thickness t over the free length (AISC 360-22 §J4.4).</summary>
        static DesignCheck PlateBuckling(Ctx x, string name, double C, double t, double b, double fy, string widthText = null)
        {
            BraceConnection p = x.P;
            // This is the radius of gyration of a solid plate about its weak axis; a 12 mm plate
            // gives 3.46 mm.
            double r = t / Math.Sqrt(12);
            double kl = p.K * p.FreeLength;
            double slr = kl / r;
            double A = b * t;
            double pn;
            var steps = new List<string>();
            if (widthText != null) steps.Add("Whitmore section: " + widthText);
            steps.Add("r = t/√12 = " + Num(r) + " mm; K·L1/r = " + Num(p.K) + " × " + Num(p.FreeLength) + " / " + Num(r) + " = " + Num(slr, 3)
                      + "; Ag = " + Num(b) + " × " + Num(t) + " = " + Num(A) + " mm²");
            // Up to KL/r = 25 the squash load applies. Beyond it, Chapter E: K = 1.2 over 150 mm
            // on a 12 mm plate gives KL/r = 52, Fe = 730 MPa, Fy/Fe = 0.47 for Fy = 345, and Fcr =
            // 0.658^0.47 × 345 = 283 MPa.
            if (slr <= 25)
            {
                pn = fy * A;
                steps.Add("K·L/r ≤ 25: Pn = Fy·Ag (Eq. J4-6)");
            }
            else
            {
                double fe = Math.PI * Math.PI * E / (slr * slr);
                bool inelastic = fy / fe <= 2.25;
                double fcr = inelastic ? Math.Pow(0.658, fy / fe) * fy : 0.877 * fe;
                pn = fcr * A;
                steps.Add("K·L/r > 25: by Chapter E – Fe = π²E/(KL/r)² = " + Num(fe) + " MPa, Fcr = " + (inelastic ? "0.658^(Fy/Fe)·Fy" : "0.877·Fe")
                          + " = " + Num(fcr) + " MPa (Eq. E3-2, E3-3), Pn = Fcr·Ag");
            }
            return Make(x, name, "§J4.4", C, pn, 0.9, 1.67, steps);
        }

        /// <summary>The gusset's welds to the support and its section along it.</summary>
        static void SupportSide(Ctx x, List<DesignCheck> l, double P)
        {
            BraceConnection p = x.P;
            // θ splits P into Pv along the support (cos θ) and Pn across it (sin θ); at 45° each
            // is 0.707·P.
            double th = x.Theta * Math.PI / 180, pv = P * Math.Cos(th), pn = P * Math.Sin(th);
            double L = p.SupportWeldLength, tg = p.Thickness;
            // The weld check spreads the full resultant over the two fillets as a uniform load,
            // not the components: P = 400 kN on L = 300 gives 667 N/mm.
            double f = P / (2 * L);
            double weld = 0.6 * p.Fexx * 0.707 * p.SupportWeld;
            // The gusset's shear rupture, 0.6·Fu·tg, is shared by the two welds on it, hence the
            // division by 2.
            double gus = 0.6 * p.Fu * tg / 2;
            double weldAv = x.Avail(weld, 0.75, 2), gusAv = x.Avail(gus, 0.75, 2);
            double av = Math.Min(weldAv, gusAv);
            l.Add(new DesignCheck
            {
                Name = "Gusset welds to the support", Clause = "AISC 360-22 §J2.4, §J4.2",
                Demand = Num(f) + " N/mm", Capacity = Num(av) + " N/mm", Ratio = f / av,
                Steps = new List<string>
                {
                    "The brace at θ = " + Num(x.Theta, 3) + "° to the support: along the weld Pv = P·cos θ = " + x.F.Force(pv) + ", across it Pn = P·sin θ = " + x.F.Force(pn),
                    "Two fillets, L = " + Mm(L) + " each: the resultant f = P/(2L) = " + x.F.Force(P) + " / (2 × " + Num(L) + ") = " + Num(f) + " N/mm (taken uniform)",
                    "Weld: rn = 0.60·FEXX·0.707·w = 0.60 × " + Num(p.Fexx) + " × 0.707 × " + Num(p.SupportWeld) + " = " + Num(weld) + " N/mm (Eq. J2-4, without the directional increase) → " + Num(weldAv) + " N/mm",
                    "Gusset in shear, the two welds on it: 0.60·Fu·tg/2 = 0.60 × " + Num(p.Fu) + " × " + Num(tg) + " / 2 = " + Num(gus) + " N/mm (§J4.2(b)) → " + Num(gusAv) + " N/mm",
                    "f / available = " + Num(f) + " / " + Num(av) + " = " + Num(f / av, 3) + " (Design Guide 29 also suggests welds 1.25 × stronger than this, for a ductile gusset edge)"
                }
            });
            // the gusset's section along the support, in shear and normal force
            double vn = 0.6 * p.Fy * tg * L;
            // The section's shear yielding uses φ = 1.0 or Ω = 1.5, and its normal yielding φ =
            // 0.9 or Ω = 1.67.
            double nn = p.Fy * tg * L;
            double vc = x.Avail(vn, 1, 1.5);
            double nc = x.Avail(nn, 0.9, 1.67);
            // The two usage ratios combine as a sum of squares: Pv/Vc = Pn/Nc = 0.6 gives 0.36 +
            // 0.36 = 0.72.
            double ratio = Math.Pow(pv / vc, 2) + Math.Pow(pn / nc, 2);
            l.Add(new DesignCheck
            {
                Name = "Gusset at the support (shear and normal force)", Clause = "AISC 360-22 §J4.1(a), §J4.2(a)",
                Demand = "Pv = " + x.F.Force(pv) + ", Pn = " + x.F.Force(pn), Capacity = x.F.Force(vc) + ", " + x.F.Force(nc), Ratio = ratio,
                Steps = new List<string>
                {
                    "The gusset's section along the support, L × tg = " + Num(L) + " × " + Num(tg) + " = " + Num(L * tg) + " mm²",
                    "Shear yielding: Vn = 0.60·Fy·L·tg = " + x.F.Force(vn) + " → " + x.F.Force(vc) + " " + x.Fac(1, 1.5) + " (Eq. J4-3)",
                    "Tension (normal) yielding: Nn = Fy·L·tg = " + x.F.Force(nn) + " → " + x.F.Force(nc) + " " + x.Fac(0.9, 1.67) + " (Eq. J4-1)",
                    "(Pv/Vc)² + (Pn/Nc)² = " + Num(Math.Pow(pv / vc, 2), 3) + " + " + Num(Math.Pow(pn / nc, 2), 3) + " = " + Num(ratio, 3) + " ≤ 1"
                }
            });
        }

        static double Whitmore01(Ctx x, double lw, out string text, string how)
        {
            // This is the ECP counterpart of Whitmore, with the same cap at the gusset width. The
            // text is returned through the out parameter instead of being stored in the Ctx.
            double beff = x.P.Width > 0 ? Math.Min(lw, x.P.Width) : lw;
            text = how + " = " + Num(lw) + " mm" + (x.P.Width > 0 && x.P.Width < lw
                ? "; the gusset is only bg = " + Num(x.P.Width) + " mm wide there → " + Num(beff) + " mm" : "");
            return beff;
        }

        /// <summary>The ECP 205-2001 bolt spacing limits (§6.3), t the thinner part joined.</summary>
        static DesignCheck Spacing01(B01 b, double tMin)
        {
            BraceConnection p = b.X.P;
            double d = p.BoltDiameter;
            // The limits are: e ≥ 1.5d, s and g ≥ 3d, e ≤ 12t, and s and g ≤ min(14t, 200), where
            // t is the thinner ply.
            double emin = 1.5 * d, smin = 3 * d, emax = 12 * tMin, smax = Math.Min(14 * tMin, 200);
            // the ratios demand ÷ allowance
            double ratio = Math.Max(Math.Max(emin / p.EndDistance, emin / p.EdgeDistance), Math.Max(smin / p.Pitch, p.Pitch / smax));
            // The gage only counts with more than one line, as in the AISC geometry rules.
            if (b.X.Lines > 1) ratio = Math.Max(ratio, Math.Max(smin / p.Gage, p.Gage / smax));
            ratio = Math.Max(ratio, Math.Max(p.EndDistance, p.EdgeDistance) / emax);
            var text = new List<string>
            {
                "# Bolt Spacing (§6.3)",
                "  e1 = end distance (along the force), e2 = edge distance, s = pitch, g = gage, t = the thinner part (" + Mm(tMin) + ")",
                "  e1 = " + Mm(p.EndDistance) + ", e2 = " + Mm(p.EdgeDistance) + " ≥ 1.5d = " + Mm(emin) + " (§6.3.2, 6.3.3); ≤ 12t = " + Mm(emax) + " (§6.3.4)"
            };
            text.Add("  s = " + Mm(p.Pitch) + (b.X.Lines > 1 ? ", g = " + Mm(p.Gage) : "") + ": ≥ 3d = " + Mm(smin) + " (§6.3.5), ≤ min(14t, 200) = " + Mm(smax) + " (§6.3.6)");
            text.Add("# Ratio = " + R3(ratio));
            return Ck("Bolt Spacing", "§6.3", "e1 = " + Mm(p.EndDistance) + ", s = " + Mm(p.Pitch),
                "≥ " + Mm(emin) + ", " + Mm(smin), ratio, text);
        }

        // ---- the ECP 205-2001 local checks of the brace connection (Eq. 5.2, 6.x, 2.1, 2.11, 9.3, 9.4) --------

        /// <summary>
        /// The bolt group of the connection by ECP 205-2001: <paramref name="planes"/> shear planes
        /// of the bolts, <paramref name="sides"/> the plies bearing one way (name, thickness, Fu).
        /// </summary>
        static DesignCheck Bolts01(B01 b, string name, double N, int planes, List<(string, double, double)> sides, string where)
        {
            Ctx x = b.X;
            BraceConnection p = x.P;
            double d = p.BoltDiameter;
            double force = Math.Abs(N);
            // As, and whether it is a standard value, come from ConnectionDesigner.BoltAs; src is
            // appended where As is printed.
            double As = ConnectionDesigner.BoltAs(d, out bool standard, out string src);
            double Ab = Math.PI * d * d / 4;
            double Fu = BoltGrades.Fub(p.Grade);
            // All n × lines bolts share the force equally: 120 kN on six bolts is 20 kN each.
            int nb = x.N * x.Lines;
            // Pretensioned grades are designed as friction type and the others as bearing type.
            // Each branch sets the bolt value and the name of the governing term.
            bool friction = BoltGrades.IsHsb(p.Grade);
            var S = new List<string>
            {
                Applied(b, N),
                "# Bolt Group",
                "  " + nb + " bolts M" + Num(d) + " grade " + BoltGrades.Short(p.Grade) + " in " + x.Lines + " line(s) of " + x.N + ", " + where
            };
            double bolt; string side;
            if (friction)
            {
                double Fyb = BoltGrades.Fyb(p.Grade);
                double T = 0.7 * Fyb * As;
                // γ comes from B01 (Case I/II and the slip kind), and m counts the friction
                // planes.
                double a = p.SlipFactor * T / b.Gamma * planes;
                S.Add("# Bolt Value (friction type, §6.5)");
                S.Add("  Fyb = proof stress, As = stress area, μ = slip factor, γ = slip safety factor, m = friction planes");
                S.Add("  Fyb = " + Num(Fyb) + " MPa, As = " + Mm2(As) + src + ", μ = " + Num(p.SlipFactor) + ", γ = " + Num(b.Gamma)
                      + " (" + (b.CaseII ? "Case II" : "Case I") + (p.SlipKind == SlipStructure.Dynamic ? ", dynamic loads" : "") + "), m = " + planes);
                S.Add("  T = 0.7·Fyb·As = " + x.F.Force(T) + " (Eq. 6.9)");
                S.Add("  Ps = μ·T·m/γ = " + x.F.Force(a) + " (Eq. 6.10)");
                bolt = a;
                side = "Ps";
            }
            else
            {
                double qb = BoltGrades.ShearFactor01(p.Grade) * Fu * b.Inc;     // × 1.2 in Case II
                // The shear area is Ab when the threads are excluded, otherwise the stress area
                // As.
                double A = p.ThreadsExcluded ? Ab : As;
                double rsh = qb * A * planes;
                double a = p.EndDistance;
                // α steps down with the end distance: e1 ≥ 3d gives 1.2, ≥ 2.5d gives 1.0, ≥ 2d
                // gives 0.8, and anything less 0.6. M20 with e1 = 55 (2.75d) gets 1.0.
                double alpha = a >= 3 * d - 1e-6 ? 1.2 : a >= 2.5 * d - 1e-6 ? 1.0 : a >= 2 * d - 1e-6 ? 0.8 : 0.6;
                S.Add("# Bolt Value (bearing type, §6.4)");
                S.Add("  qb = allowable shear stress, A = shear area, m = shear planes, Fb = α·Fu (α by the end distance e1, Table 6.2), Σt = the plies bearing one way");
                S.Add("  qb = " + Num(BoltGrades.ShearFactor01(p.Grade)) + "·Fub" + b.IncT + " = " + Num(qb) + " MPa (Eq. " + (BoltGrades.ShearFactor01(p.Grade) > 0.22 ? "6.1" : "6.2") + "); A = " + (p.ThreadsExcluded ? "Ab = " + Mm2(Ab) + " (threads excluded)" : "As = " + Mm2(As) + src + " (threads in the shear plane)"));
                S.Add("  Rsh = qb·A·m = " + x.F.Force(rsh) + " (Eq. 6.3)");
                S.Add("  e1 = " + Mm(a) + " → α = " + Num(alpha) + " (Table 6.2)");
                bolt = rsh; side = "Rsh";
                foreach (var sd in sides)                                       // bearing on each ply (6.4, 6.5); the smaller governs
                {
                    double rbt = alpha * sd.Item3 * b.Inc * d * sd.Item2;
                    S.Add("  " + sd.Item1 + ": Σt = " + Mm(sd.Item2) + ", Fu = " + Num(sd.Item3)
                          + " MPa; Rb = α·Fu·d·Σt" + b.IncT + " = " + x.F.Force(rbt) + " (Eq. 6.4, 6.5)");
                    // A ply's bearing replaces the bolt value when it is lower, and side then
                    // names Rb, so the smallest ply governs.
                    if (rbt < bolt) { bolt = rbt; side = "Rb"; }
                }
                S.Add("  R = min(Rsh, Rb) = " + x.F.Force(bolt));
            }
            double perBolt = force / nb;
            // The ratio is the force per bolt over the bolt value; the printed ratio line converts
            // both to display units.
            double ecpRatio = perBolt / bolt;
            S.Add("# Bolt Force");
            S.Add("  R1 = N/n = " + x.F.Force(force) + " / " + nb + " = " + x.F.Force(perBolt));
            S.Add($"# Ratio = R1 / {side} = {Num(x.F.ForceValue(perBolt))} / {Num(x.F.ForceValue(bolt))} = {R3(ecpRatio)}");
            return Ck(name, friction ? "Eq. 6.9, 6.10" : "Eq. 6.3, 6.4", "R1 = " + x.F.Force(perBolt), side + " = " + x.F.Force(bolt), ecpRatio, S);
        }

        /// <summary>The brace's effective area (ECP 205-2001 Eq. 9.3/9.4): the connected part's net A1 and the unconnected part's A2.</summary>
        static DesignCheck BraceArea01(B01 b, double N, double T)
        {
            Ctx x = b.X;
            BraceConnection p = x.P;
            ShapeData s = x.Piece;
            double hole = b.Dh;
            double A1, A2; string text;
            if (p.Kind == BraceKind.Angle || p.Kind == BraceKind.DoubleAngle)
            {
                x.AngleLegs(out double legC, out double legO);
                // For an angle, A1 is the connected leg less half the thickness and one hole per
                // line, and A2 is the outstanding leg less half the thickness. 100 × 75 × 10 with
                // one 22 mm hole gives A1 = 730 and A2 = 700 mm².
                A1 = (legC - s.T / 2 - x.Lines * hole) * s.T;
                A2 = (legO - s.T / 2) * s.T;
                text = "angle " + Num(legC) + " × " + Num(legO) + " × " + Num(s.T) + ": A1 = (c − t/2 − lines·dh)·t = " + Mm2(A1)
                       + " (the connected leg, net), A2 = (o − t/2)·t = " + Mm2(A2) + " (the outstanding leg)";
            }
            else
            {
                // For channels and I-sections, A1 is the full web height less one hole per line,
                // times tw, and A2 is both flange outstands (b − tw)·tf.
                A1 = (s.H - x.Lines * hole) * s.Tw;
                A2 = 2 * (s.B - s.Tw) * s.Tf;
                text = (p.Kind == BraceKind.ISection ? "I-section" : "channel") + ": A1 = (h − lines·dh)·tw = " + Mm2(A1)
                       + " (the web, net), A2 = 2·(b − tw)·tf = " + Mm2(A2) + " (the flanges)";
            }
            // the braces are back to back (a pair of sections the drawing counts as one member)
            bool pair = x.Parts == 2;
            // u weighs the unconnected part: 3A1/(3A1 + A2) for a single section and 5A1/(5A1 +
            // A2) for a pair. A single section with A1 = 730 and A2 = 700 gives u = 0.758 and Aeff
            // = 730 + 530 = 1260 mm².
            double u = pair ? 5 * A1 / (5 * A1 + A2) : 3 * A1 / (3 * A1 + A2);
            double Aeff = x.Parts * (A1 + u * A2);
            // The stress on Aeff is compared with 0.58·Fy, raised by 1.2 in Case II.
            double ft = T / Aeff, ecpLim = 0.58 * x.FyB * b.Inc;
            double ecpRatio = ft / ecpLim;
            return Ck("Brace: Tension (Effective Area)", pair ? "§9.2.2.3.1, Eq. 9.4, 2.1" : "§9.2.2.3.1, Eq. 9.3, 2.1",
                "ft = " + Num(ft) + " MPa", "Ft = " + Num(ecpLim) + " MPa", ecpRatio,
                new List<string>
                {
                    Applied(b, N),
                    "  A1 = net area of the connected part, A2 = area of the unconnected part, dh = hole diameter",
                    "  " + text,
                    (!pair ? "  Aeff = A1 + A2·3A1/(3A1 + A2) = " + Num(A1) + " + " + Num(A2) + " × " + Num(u, 3) + " = " + Mm2(Aeff) + " (Eq. 9.3)"
                           : "  Aeff = 2·(A1 + A2·5A1/(5A1 + A2)) = 2 × (" + Num(A1) + " + " + Num(A2) + " × " + Num(u, 3) + ") = " + Mm2(Aeff) + " (Eq. 9.4, back to back)"),
                    "  ft = N/Aeff = " + Num(ft) + " MPa; Ft = 0.58·Fy" + b.IncT + " = " + Num(ecpLim) + " MPa (Eq. 2.1, Fy = " + Num(x.FyB) + " MPa)",
                    "# Ratio = ft / Ft = " + Num(ft) + " / " + Num(ecpLim) + " = " + R3(ecpRatio)
                });
        }

        /// <summary>The block shear (ECP 205-2001 §6.6, Eq. 6.19, 6.20) with the ECP's stresses.</summary>
        static DesignCheck Block01(B01 b, string name, double N, double T, double ash, double at, double fy, string how)
        {
            // Shear at 0.4·Fy acts on the net shear area and tension at 0.725·Fy on the net
            // tension area, both raised by 1.2 in Case II; only net areas enter this form.
            double qr = 0.4 * fy * b.Inc, ftr = 0.725 * fy * b.Inc;
            double a = qr * ash + ftr * at;
            double ecpRatio = T / a;
            return Ck(name, "§6.6, Eq. 6.19, 6.20", "N = " + b.X.F.Force(T), "R = " + b.X.F.Force(a), ecpRatio,
                new List<string>
                {
                    Applied(b, N),
                    "  Ash = net area in shear, At = net area in tension (the piece tearing out); qr = 0.4·Fy, Ftr = 0.725·Fy",
                    "  " + how,
                    "  Ash = " + Mm2(ash) + ", At = " + Mm2(at) + "; qr = 0.4·Fy" + b.IncT + " = " + Num(qr) + " MPa (Eq. 6.19), Ftr = 0.725·Fy" + b.IncT + " = " + Num(ftr) + " MPa (Eq. 6.20), Fy = " + Num(fy) + " MPa",
                    "  R = qr·Ash + Ftr·At = " + b.X.F.Force(a),
                    "# Ratio = N / R = " + Num(b.X.F.ForceValue(T)) + " / " + Num(b.X.F.ForceValue(a)) + " = " + R3(ecpRatio)
                });
        }

        /// <summary>The brace end's block shear, the shear path downwards along the gusset-side bolt line (as 360-22).</summary>
        static DesignCheck BraceBlock01(B01 b, double N, double T)
        {
            Ctx x = b.X;
            BraceConnection p = x.P;
            int n = x.N, lines = x.Lines, parts = x.Parts;
            double tC = x.TConn;
            double eh = p.EndDistance + (n - 1) * p.Pitch, hole = b.Dh;
            if (p.Kind == BraceKind.Angle || p.Kind == BraceKind.DoubleAngle)
            {
                // The angle paths match the AISC ones: one net shear path along the heel-side line
                // and net tension across to the toe, doubled for a pair.
                double ash = parts * (eh - (n - 0.5) * hole) * tC;
                double at = parts * ((lines - 1) * p.Gage + p.EdgeDistance - (lines - 0.5) * hole) * tC;
                return Block01(b, "Brace: Block Shear", N, T, ash, at, x.FyB,
                    "along the bolt line nearest the heel (e1 + (n − 1)·s = " + Num(eh) + " mm) and across to the toe ((lines − 1)·g + e2 = " + Num((lines - 1) * p.Gage + p.EdgeDistance) + " mm), t = " + Num(tC) + " mm" + (parts > 1 ? ", × 2 angles" : ""));
            }
            if (lines >= 2)
            {
                double ash = parts * 2 * (eh - (n - 0.5) * hole) * tC, at = parts * (lines - 1) * (p.Gage - hole) * tC;
                return Block01(b, "Brace: Block Shear", N, T, ash, at, x.FyB,
                    "the web: shear along the two outer lines (e1 + (n − 1)·s = " + Num(eh) + " mm each), tension between them ((lines − 1)·g = " + Num((lines - 1) * p.Gage) + " mm)" + (parts > 1 ? ", × 2 channels" : ""));
            }
            // A web with a single line has two shear paths, one on each side of the line, and no
            // tension area.
            return Block01(b, "Brace: Block Shear", N, T, parts * 2 * (eh - (n - 0.5) * hole) * tC, 0, x.FyB,
                "the web, one line: shear along both sides of it (e1 + (n − 1)·s = " + Num(eh) + " mm each)" + (parts > 1 ? ", × 2 channels" : ""));
        }

        /// <summary>The block shear of the gusset or the knife plate through the bolt lines (the ECP 205-2001 block shear,
        /// the shear paths at 0.4·Fy and the tension plane at 0.725·Fy).</summary>
        static DesignCheck GussetBlock01(B01 b, double N, double T, double t, double fy, string name)
        {
            BraceConnection p = b.X.P;
            int n = b.X.N, lines = b.X.Lines;
            double eh = p.EndDistance + (n - 1) * p.Pitch, hole = b.Dh;
            // The paths are the same as in BlockShearGusset; only the net shear and net tension
            // areas enter.
            if (lines >= 2)
            {
                double ash = 2 * (eh - (n - 0.5) * hole) * t, at = (lines - 1) * (p.Gage - hole) * t;
                return Block01(b, name, N, T, ash, at, fy,
                    "shear along the two outer lines (e1 + (n − 1)·s = " + Num(eh) + " mm each), tension between them ((lines − 1)·g = " + Num((lines - 1) * p.Gage) + " mm), t = " + Num(t) + " mm");
            }
            return Block01(b, name, N, T, (eh - (n - 0.5) * hole) * t, (p.EdgeDistance - 0.5 * hole) * t, fy,
                "one line: shear along it (e1 + (n − 1)·s = " + Num(eh) + " mm), tension across to the edge (e2 = " + Num(p.EdgeDistance) + " mm), t = " + Num(t) + " mm");
        }

        /// <summary>The compression of a plate over its effective width (ECP 205-2001 §2.6.4 Eq. 2.11/2.15).</summary>
        static DesignCheck Buckling01(B01 b, string name, double N, double C, double t, double w, double fy, string wText)
        {
            BraceConnection p = b.X.P;
            // λ = K·L1/r with r = t/√12. The allowable from Fc01 is compared with the force over
            // w·t.
            double r = t / Math.Sqrt(12), slen = p.K * p.FreeLength / r;
            double ecpLim = Fc01(fy, slen) * b.Inc;                    // × 1.2 in Case II
            double A = w * t;
            double ft = C / A;
            double ecpRatio = ft / ecpLim;
            return Ck(name, slen < 100 ? "§2.6.4, Eq. 2.11" : "§2.6.4, Eq. 2.15", "fc = " + Num(ft) + " MPa", "Fc = " + Num(ecpLim) + " MPa", ecpRatio,
                new List<string>
                {
                    Applied(b, N),
                    "  w = Whitmore width, t = thickness, L1 = free length, K = effective length factor, r = t/√12, λ = K·L1/r",
                    "  " + wText,
                    "  r = " + Num(r) + " mm, λ = " + Num(p.K) + " × " + Num(p.FreeLength) + " / " + Num(r) + " = " + Num(slen, 3) + "; A = w·t = " + Num(w) + " × " + Num(t) + " = " + Mm2(A),
                    (slen < 100 ? "  Fc = 0.58·Fy − (0.58·Fy − 0.75)·λ²/10⁴ (t/cm², Fy = " + Num(fy / 100, 3) + " t/cm²)" + b.IncT + " = " + Num(ecpLim) + " MPa (Eq. 2.11)"
                                : "  Fc = 7500/λ² (t/cm²)" + b.IncT + " = " + Num(ecpLim) + " MPa (Eq. 2.15)"),
                    "  fc = N/A = " + Num(ft) + " MPa",
                    "# Ratio = fc / Fc = " + Num(ft) + " / " + Num(ecpLim) + " = " + R3(ecpRatio)
                });
        }

        /// <summary>Fillet welds by ECP 205-2001 Eq. 5.2: the force over w welds of size s and effective length L − 2s.</summary>
        static DesignCheck Weld01(B01 b, string name, double N, double P, int w, double L, double s, double fu, string how)
        {
            // The effective length loses 2s for the end craters and never falls below 1 mm, so a
            // weld shorter than 2s cannot give a zero or negative length.
            double le = Math.Max(1, L - 2 * s);
            // 400 kN on four 6 mm welds with L = 260 gives Le = 248 and q = 400000 / 5952 = 67.2
            // MPa.
            double q = P / (w * s * le), fpk = 0.2 * fu * b.Inc;                       // the weaker part (× 1.2 in Case II)
            double ecpRatio = q / fpk;
            return Ck(name, "Eq. 5.2", "q = " + Num(q) + " MPa", "Fpw = " + Num(fpk) + " MPa", ecpRatio,
                new List<string>
                {
                    Applied(b, N),
                    "  s = weld size (leg), Le = L − 2s (end craters), w = welds; Fpw = 0.2·Fu of the weaker part joined",
                    "  " + how,
                    "  s = " + Mm(s) + ", L = " + Mm(L) + ", Le = " + Mm(le) + ", w = " + w + "; Fpw = 0.2 × " + Num(fu) + b.IncT + " = " + Num(fpk) + " MPa (Eq. 5.2)",
                    "  q = N/(w·s·Le) = " + Num(q) + " MPa",
                    "# Ratio = q / Fpw = " + Num(q) + " / " + Num(fpk) + " = " + R3(ecpRatio)
                });
        }

        /// <summary>The HSS end and its knife plate in the ECP 205-2001 checks; returns the gusset's effective width at the brace.</summary>
        static double Hss01(B01 b, List<DesignCheck> l, double N, double T, double C, double P, out string wText)
        {
            Ctx x = b.X;
            BraceConnection p = x.P;
            ShapeData s = x.Piece;
            double depth = Depth(x), t = s.T;
            double fill = p.SlotWeldLength;
            double tk = p.KnifeThickness, bk = KnifeWidth(x);
            // The slot welds use the weaker Fu of the tube and the plate.
            l.Add(Weld01(b, "Welds of the HSS to the Knife Plate", N, P, 4, fill, p.SlotWeld, Math.Min(x.FuB, p.Fu),
                "Four fillets, two at each slotted wall, L = " + Mm(fill) + " each"));
            if (T > 0)
            {
                // The net area at the slot is the same as in HssChecks, but it is used in full,
                // without a shear lag factor.
                double netArea = x.Whole.A - 2 * t * (tk + 3);
                double ft = T / netArea, logft = 0.58 * x.FyB * b.Inc;
                l.Add(Ck("HSS: Tension at the Slot", "Eq. 2.1", "ft = " + Num(ft) + " MPa", "Ft = " + Num(logft) + " MPa", ft / logft,
                    new List<string>
                    {
                        Applied(b, N),
                        "  An = the net area at the slot (3 mm wider than the knife plate), t = HSS wall",
                        "  An = Ag − 2·t·(tk + 3) = " + Num(x.Whole.A) + " − 2 × " + Num(t) + " × " + Num(tk + 3) + " = " + Mm2(netArea),
                        "  ft = N/An = " + Num(ft) + " MPa; Ft = 0.58·Fy" + b.IncT + " = " + Num(logft) + " MPa (Eq. 2.1)",
                        "# Ratio = ft / Ft = " + Num(ft) + " / " + Num(logft) + " = " + R3(ft / logft)
                    }));
            }
            double heel = depth - t;
            double lw = heel + 2 * fill * Tan30;
            // This is the same knife plate width as in HssChecks, capped at the plate width.
            double beff = Math.Min(lw, bk);
            string wform01 = "Lw = (depth − t) + 2·L·tan 30° = " + Num(heel) + " + 2 × " + Num(fill) + " × 0.577 = " + Num(lw)
                           + " mm; not more than bk = " + Num(bk) + " mm → " + Num(beff) + " mm";
            if (T > 0)
            {
                double ft = T / (beff * tk), logft = 0.58 * p.Fy * b.Inc;
                l.Add(Ck("Knife Plate: Tension", "Eq. 2.1", "ft = " + Num(ft) + " MPa", "Ft = " + Num(logft) + " MPa", ft / logft,
                    new List<string>
                    {
                        Applied(b, N),
                        "  Lw = Whitmore width from the welds at the walls, tk = knife plate thickness",
                        "  " + wform01,
                        "  ft = N/(Lw·tk) = " + Num(ft) + " MPa; Ft = 0.58·Fy" + b.IncT + " = " + Num(logft) + " MPa",
                        "# Ratio = ft / Ft = " + Num(ft) + " / " + Num(logft) + " = " + R3(ft / logft)
                    }));
            }
            if (C > 0) l.Add(Buckling01(b, "Knife Plate: Compression (Buckling)", N, C, tk, beff, p.Fy, wform01));
            if (p.Joint == KnifeJoint.Bolted)
            {
                // the knife plate lapped on the gusset by bolts
                l.Add(Spacing01(b, Math.Min(tk, p.Thickness)));
                // The spacing limits and the bearing both use the thinner of the knife plate and
                // the gusset, at the plate Fu, with the bolts in single shear.
                l.Add(Bolts01(b, "Bolts of the Knife Plate to the Gusset", N, 1,
                    new List<(string, double, double)> { ("the thinner plate", Math.Min(tk, p.Thickness), p.Fu) },
                    "single shear (the knife plate lapped on the gusset)"));
                if (T > 0)
                {
                    // The knife plate's net area takes one hole per line, without the 0.85·Ag cap
                    // of the AISC check.
                    double ftn = (bk - x.Lines * b.Dh) * tk;
                    double ftnv = T / ftn, logft = 0.58 * p.Fy * b.Inc;
                    l.Add(Ck("Knife Plate: Net Tension at the Bolts", "Eq. 2.1", "ft = " + Num(ftnv) + " MPa", "Ft = " + Num(logft) + " MPa", ftnv / logft,
                        new List<string>
                        {
                            Applied(b, N),
                            "  An = (bk − lines·dh)·tk = (" + Num(bk) + " − " + x.Lines + " × " + Num(b.Dh) + ") × " + Num(tk) + " = " + Mm2(ftn),
                            "  ft = N/An = " + Num(ftnv) + " MPa; Ft = 0.58·Fy" + b.IncT + " = " + Num(logft) + " MPa",
                            "# Ratio = ft / Ft = " + Num(ftnv) + " / " + Num(logft) + " = " + R3(ftnv / logft)
                        }));
                    // The knife plate and the gusset are both checked for block shear through the
                    // same bolts, only in tension.
                    l.Add(GussetBlock01(b, N, T, tk, p.Fy, "Knife Plate: Block Shear"));
                    l.Add(GussetBlock01(b, N, T, p.Thickness, p.Fy, "Gusset: Block Shear"));
                }
                // With a bolted knife plate, the gusset's width is taken from the bolts.
                return Whitmore01(x, (x.Lines - 1) * p.Gage + 2 * (x.N - 1) * p.Pitch * Tan30, out wText,
                    "Lw = (lines − 1)·g + 2·(n − 1)·s·tan 30° = " + Num((x.Lines - 1) * p.Gage) + " + 2 × " + Num((x.N - 1) * p.Pitch) + " × 0.577 (from the bolts)");
            }
            // A welded lap uses two fillets and the plate Fu.
            l.Add(Weld01(b, "Lap Welds of the Knife Plate to the Gusset", N, P, 2, p.LapWeldLength, p.LapWeld, p.Fu,
                "Two fillets along the edges of the lap, L = " + Mm(p.LapWeldLength) + " each"));
            double lwb = bk + 2 * p.LapWeldLength * Tan30;
            return Whitmore01(x, lwb, out wText,
                "Lw = bk + 2·L·tan 30° = " + Num(bk) + " + 2 × " + Num(p.LapWeldLength) + " × 0.577 (from the lap welds)");
        }

        /// <summary>The welds of the gusset to the support and its section along it (ECP 205-2001 Eq. 5.2, 5.3 and Eq. 2.1, 2.2, 2.39).</summary>
        static void Support01(B01 b, List<DesignCheck> l, double N, double P)
        {
            Ctx x = b.X;
            BraceConnection p = x.P;
            double th = x.Theta * Math.PI / 180, pv = P * Math.Cos(th), pn = P * Math.Sin(th);
            double L = p.SupportWeldLength, tg = p.Thickness, s = p.SupportWeld;
            double le = Math.Max(1, L - 2 * s);
            // Each component is spread over two fillets with size s and length Le: q∥ comes from
            // the component along the support, f from the one across it.
            double qp = pv / (2 * s * le), f = pn / (2 * s * le);           // the welds under the load along the support
            double fpk = 0.2 * p.Fu * b.Inc;                                 // 0.2 × the gusset's Fu (the support not below it)
            // The components combine as fe = √(f² + 3q²) against 1.1·Fpw, and the ratio is the
            // worst of the three limits. f = q = 60 with Fpw = 70 gives fe = 120 and ratios 0.857,
            // 0.857 and 1.56.
            double fe = Math.Sqrt(f * f + 3 * qp * qp);
            double ecpRatio = Math.Max(Math.Max(qp / fpk, f / fpk), fe / (1.1 * fpk));
            l.Add(Ck("Gusset Welds to the Support", "Eq. 5.2, 5.3", "fe = " + Num(fe) + " MPa",
                "1.1·Fpw = " + Num(1.1 * fpk) + " MPa", ecpRatio,
                new List<string>
                {
                    Applied(b, N),
                    "  s = weld size (leg), Le = L − 2s, two fillets; Fpw = 0.2·Fu (the gusset's Fu; the support's taken as not weaker)",
                    "  θ = " + Num(x.Theta, 3) + "° to the support: along it Pv = N·cos θ = " + x.F.Force(pv) + ", across it Pn = N·sin θ = " + x.F.Force(pn),
                    "  s = " + Mm(s) + ", L = " + Mm(L) + ", Le = " + Mm(le) + "; Fpw = 0.2 × " + Num(p.Fu) + b.IncT + " = " + Num(fpk) + " MPa (Eq. 5.2)",
                    "  q∥ = Pv/(2·s·Le) = " + Num(qp) + " MPa, f = Pn/(2·s·Le) = " + Num(f) + " MPa",
                    "  fe = √(f² + 3q∥²) = " + Num(fe) + " MPa; 1.1·Fpw = " + Num(1.1 * fpk) + " MPa (Eq. 5.3)",
                    "# Ratio = max(q/Fpw, f/Fpw, fe/1.1Fpw) = " + R3(ecpRatio)
                }));
            // the gusset's section along the support where the load meets it
            double A = L * tg;
            // The gusset's section along the support, L·tg, takes uniform stresses: shear against
            // 0.35·Fy, normal against 0.58·Fy, and the combined fe against 1.1 times the latter.
            double q0 = pv / A, f0 = pn / A;
            double qLim = 0.35 * p.Fy * b.Inc, fLim = 0.58 * p.Fy * b.Inc;  // qall and Ft, with their × 1.2 in Case II
            double fe0 = Math.Sqrt(f0 * f0 + 3 * q0 * q0);
            ecpRatio = Math.Max(Math.Max(q0 / qLim, f0 / fLim), fe0 / (1.1 * fLim));
            l.Add(Ck("Gusset at the Support", "Eq. 2.1, 2.2, 2.39", "fe = " + Num(fe0) + " MPa",
                "1.1·Ft = " + Num(1.1 * fLim) + " MPa", ecpRatio,
                new List<string>
                {
                    Applied(b, N),
                    "  The gusset's section along the support: A = L·tg",
                    "  θ = " + Num(x.Theta, 3) + "° to the support: along it Pv = N·cos θ = " + x.F.Force(pv) + ", across it Pn = N·sin θ = " + x.F.Force(pn),
                    "  A = " + Num(L) + " × " + Num(tg) + " = " + Mm2(A) + "; q = Pv/A = " + Num(q0) + " MPa (qall = 0.35·Fy" + b.IncT + " = " + Num(qLim) + " MPa), f = Pn/A = " + Num(f0) + " MPa (Ft = 0.58·Fy" + b.IncT + " = " + Num(fLim) + " MPa)",
                    "  fe = √(f² + 3q²) = " + Num(fe0) + " MPa; 1.1·Ft = " + Num(1.1 * fLim) + " MPa (Eq. 2.39)",
                    "# Ratio = max(q/qall, f/Ft, fe/1.1Ft) = " + R3(ecpRatio)
                }));
        }

        /// <summary>The ratio with three digits.</summary>
        static string R3(double r) { return Num(r, 3) + (r <= 1 + 1e-9 ? " → OK" : " → not OK"); }

        static string Mm2(double v) { return DesignFormat.Mm2(v); }

        /// <summary>A check (as the column's), the name and the clause given.</summary>
        static DesignCheck Ck(string name, string clause, string demand, string capacity, double ratio, List<string> st)
        {
            // The demand and capacity are ready-made strings, and the ratio is whatever the caller
            // computed.
            return new DesignCheck { Name = name, Clause = clause, Demand = demand, Capacity = capacity, Ratio = ratio, Steps = st };
        }

        /// <summary>The heading of a check: the force, its direction, the case.</summary>
        static string Applied(B01 b, double N)
        {
            // N = 0 is labelled tension, and the force is printed as its magnitude.
            return "# Applied Forces: N = " + b.X.F.Force(Math.Abs(N)) + " (" + (N >= 0 ? "tension" : "compression") + ")"
                   + (b.CaseII ? ", Case II (wind or earthquake): allowable stresses × 1.2" : ", Case I");
        }

        /// <summary>The ECP 205-2001 allowable compression stress (§2.6.4, Eq. 2.11/2.15), MPa.</summary>
        static double Fc01(double fy, double lam)
        {
            double fyt = fy / 100;                                           // t/cm²
            // The ECP formulas work in t/cm², so MPa is divided by 100 and the result multiplied
            // back. Fy = 240 with λ = 50 gives 1.392 − 0.642 × 0.25 = 1.232 t/cm², i.e. 123 MPa; λ
            // = 120 gives 7500/14400 = 0.521, i.e. 52 MPa. Both branches give 0.75 t/cm² at λ =
            // 100.
            return (lam < 100 ? 0.58 * fyt - (0.58 * fyt - 0.75) * lam * lam / 10000 : 7500 / (lam * lam)) * 100;
        }

        /// <summary>
        /// tan 30° ≈ 0.577 is the spread of every Whitmore width in both codes.
        /// </summary>
        static readonly double Tan30 = Math.Tan(Math.PI / 6);

        /// <summary>
        /// The brace connection checks of the ECP 205-2001: the bolt groups, the net areas, the
        /// block shear, the gusset in tension and compression, the welds.
        /// </summary>
        static void Ecp01(DrawingModel model, BraceConnectionDesign d, List<AnalysisResult> sets,
            Member brace, Node n, Ctx x, double scale, UnitSystem u)
        {
            // One B01 holds the ECP hole size for the whole connection. Its case factors are reset
            // for each combination before that combination's forces are checked.
            var b = new B01 { X = x, Dh = ConnectionDesigner.Hole01(x.P.BoltDiameter) };
            double tMax = 0, cMax = 0;
            foreach (AnalysisResult ar in sets)
            {
                LoadCombination comb = ar.Loads != null ? ar.Loads.Combination : null;
                // Case II is decided per combination by Ecp2001Designer; a set without loads
                // passes a null combination.
                b.CaseII = Ecp2001Designer.CaseII(model, comb);
                b.Inc = b.CaseII ? 1.2 : 1.0;
                b.Gamma = x.P.SlipKind == SlipStructure.Dynamic ? (b.CaseII ? 1.35 : 1.6) : (b.CaseII ? 1.05 : 1.25);
                foreach (MemberForces mf in MemberForces.AllFrom(ar, brace, u))
                {
                    // The end is chosen as in the AISC path: station 0 for N1, the last station
                    // otherwise, and the record is skipped when there are no stations.
                    int end = brace.N1 == n ? 0 : mf.X.Count - 1;
                    if (end < 0) continue;
                    double Nn = mf.N[end] * scale;
                    tMax = Math.Max(tMax, Nn);
                    cMax = Math.Max(cMax, -Nn);
                    foreach (DesignCheck c in Checks01(b, Nn)) { c.Combination = mf.Combination; d.Keep(c); }
                }
            }
            // checks that depend on no combination
            foreach (DesignCheck c in d.Checks)
                if (c.Name == "Bolt Spacing" || c.Name == "Gusset Thickness") c.Combination = "—";
            // Groups come from the name, tested in this order: "Bolt" at the start → Bolts, "Weld"
            // anywhere → Welds, "Brace" or "HSS" at the start → Brace, "Knife" at the start →
            // Knife Plate, else Gusset. So "Gusset Welds to the Support" falls under Welds, and
            // renaming a check changes its group.
            foreach (DesignCheck c in d.Checks)
                c.Group = c.Name.StartsWith("Bolt") ? "Bolts" : c.Name.Contains("Weld") ? "Welds"
                    : c.Name.StartsWith("Brace") || c.Name.StartsWith("HSS") ? "Brace"
                    : c.Name.StartsWith("Knife") ? "Knife Plate" : "Gusset";

            BraceConnection bc2 = x.P;
            d.Info.Add("Largest tension " + x.F.Force(tMax) + ", largest compression " + x.F.Force(cMax));
            // The bolt line appears only for connections with bolts; the hole allowance printed is
            // Dh − d.
            if (bc2.HasBolts())
                d.Info.Add("Bolts M" + Num(bc2.BoltDiameter) + " grade " + BoltGrades.Short(bc2.Grade) + (BoltGrades.IsHsb(bc2.Grade)
                    ? " pretensioned (friction type), μ = " + Num(bc2.SlipFactor)
                    : " (bearing type), " + (bc2.ThreadsExcluded ? "threads excluded from the shear plane" : "threads in the shear plane"))
                    + "; holes d + " + Num(b.Dh - bc2.BoltDiameter) + " = " + Num(b.Dh) + " mm (§6.2.2)");
            d.Notes.Add("ECP 205-2001 (ASD), allowable stresses; Case II (combinations with wind or earthquake) × 1.2. "
                        + "The gusset's effective width is the Whitmore width (spread at 30° from the first bolts or the "
                        + "start of the welds), the usual practice: ECP 205-2001 asks that the critical sections of the gusset "
                        + "be checked (§8.3) without giving the width.");
            // The eccentricity note goes only to single sections on one face of the gusset, as in
            // the AISC path.
            if (bc2.Kind == BraceKind.Angle || bc2.Kind == BraceKind.Channel || bc2.Kind == BraceKind.ISection)
                d.Notes.Add("A member on one side of the gusset is eccentric to it: in compression ECP 205-2001 reduces its "
                            + "allowable Fc by 40 % unless the bending is calculated (§2.6.4) – that is the brace's member design; "
                            + "here the tension uses the effective area of Eq. 9.3.");
            if (bc2.Kind == BraceKind.ISection)
                d.Notes.Add("I-section bolted by its web: its effective area in tension is taken as for a channel (Eq. 9.3, the flanges as the unconnected part) – ECP 205-2001 gives no rule for it.");
            if (bc2.Kind == BraceKind.Hss)
                d.Notes.Add("HSS: ECP 205-2001 has no shear-lag rule for a slotted tube; the net area at the slot is used in full. The offset of the knife plate and the gusset is not checked as a moment.");
        }

        /// <summary>The checks of one force the brace end carries (the ECP 205-2001 checks of the connection).</summary>
        public static List<DesignCheck> CheckForce01(BraceConnection bc, Section brace, Material braceMat,
            double theta, double N, bool caseII, out string geometry)
        {
            // With asd and Ecp01 both true, the ECP geometry rules apply, and the Case comes in as
            // an argument instead of from a combination.
            var x = new Ctx(true, bc, brace, braceMat, new UnitSystem(), new DesignFormat(new UnitSystem()));
            x.Theta = theta;
            x.Ecp01 = true;
            geometry = Geometry(x);
            if (geometry != null) return new List<DesignCheck>();
            var b = new B01 { X = x, Dh = ConnectionDesigner.Hole01(bc.BoltDiameter), CaseII = caseII,
                Inc = caseII ? 1.2 : 1.0, Gamma = bc.SlipKind == SlipStructure.Dynamic ? (caseII ? 1.35 : 1.6) : (caseII ? 1.05 : 1.25) };
            return Checks01(b, N);
        }

        static List<DesignCheck> Checks01(B01 b, double N)
        {
            var list = new List<DesignCheck>();
            Ctx x = b.X;
            BraceConnection p = x.P;
            double T = Math.Max(0, N), C = Math.Max(0, -N);
            double P = Math.Max(T, C);
            if (P <= 0) return list;
            double gW; string wText;
            // HSS ends go through Hss01, which adds its own spacing and bolt checks when the knife
            // plate is bolted. All other kinds are bolted ends checked here.
            if (p.Kind == BraceKind.Hss) gW = Hss01(b, list, N, T, C, P, out wText);
            else
            {
                double tC = x.TConn;
                string member = p.Kind == BraceKind.Angle || p.Kind == BraceKind.DoubleAngle ? "angle leg"
                    : p.Kind == BraceKind.ISection ? "I-section web" : "channel web";
                // Pairs are in double shear with the gusset between them, and the brace plies bear
                // with Parts × t.
                int planes = x.Parts == 2 ? 2 : 1;
                // Spacing uses the thinner of the gusset and one brace part.
                list.Add(Spacing01(b, Math.Min(p.Thickness, tC)));
                list.Add(Bolts01(b, "Bolts", N, planes,
                    new List<(string, double, double)>
                    {
                        ("the gusset", p.Thickness, p.Fu),
                        ("the " + member + (x.Parts > 1 ? "s" : ""), x.Parts * tC, x.FuB)
                    }, planes == 2 ? "double shear (the gusset between the two " + (p.Kind == BraceKind.DoubleAngle ? "angles" : "channels") + ")" : "single shear"));
                // The brace's effective area and block shear, and the gusset's block shear, are
                // checked only in tension.
                if (T > 0) { list.Add(BraceArea01(b, N, T)); list.Add(BraceBlock01(b, N, T)); }
                if (T > 0) list.Add(GussetBlock01(b, N, T, p.Thickness, p.Fy, "Gusset: Block Shear"));
                gW = Whitmore01(x, (x.Lines - 1) * p.Gage + 2 * (x.N - 1) * p.Pitch * Tan30, out wText,
                    "Lw = (lines − 1)·g + 2·(n − 1)·s·tan 30° = " + Num((x.Lines - 1) * p.Gage) + " + 2 × " + Num((x.N - 1) * p.Pitch) + " × 0.577");
            }
            double tg = p.Thickness;
            double A = gW * tg;
            if (T > 0)                                           // Eq. 2.1 on the Whitmore section
            {
                // With bolts, one hole per line is deducted from the Whitmore section, without a
                // cap. N = 300 kN on (248 − 2 × 22) × 10 = 2040 mm² gives 147 MPa.
                double an = p.HasBolts() ? (gW - x.Lines * b.Dh) * tg : A;
                double ft = T / an;
                double ecpLim = 0.58 * p.Fy * b.Inc;
                double ecpRatio = ft / ecpLim;
                list.Add(Ck("Gusset: Tension (Whitmore)", "Eq. 2.1", "ft = " + Num(ft) + " MPa", "Ft = " + Num(ecpLim) + " MPa", ecpRatio,
                    new List<string>
                    {
                        Applied(b, N),
                        "  Lw = Whitmore width (spread at 30°), tg = gusset thickness" + (p.HasBolts() ? ", dh = hole diameter" : ""),
                        "  " + wText,
                        p.HasBolts() ? "  An = (Lw − lines·dh)·tg = (" + Num(gW) + " − " + x.Lines + " × " + Num(b.Dh) + ") × " + Num(tg) + " = " + Mm2(an)
                            : "  A = Lw·tg = " + Num(gW) + " × " + Num(tg) + " = " + Mm2(A),
                        "  ft = N/A = " + Num(ft) + " MPa; Ft = 0.58·Fy" + b.IncT + " = " + Num(ecpLim) + " MPa (Fy = " + Num(p.Fy) + " MPa)",
                        "# Ratio = ft / Ft = " + Num(ft) + " / " + Num(ecpLim) + " = " + R3(ecpRatio)
                    }));
            }
            if (C > 0) list.Add(Buckling01(b, "Gusset: Compression (Buckling)", N, C, tg, gW, p.Fy, wText));
            // The 8 mm minimum gives a ratio of 8/tg: tg = 10 gives 0.8 and tg = 6 gives 1.33. The
            // result is the same for every force.
            double tMin = 8;
            list.Add(Ck("Gusset Thickness", "§9.1.4", "tg = " + Mm(tg), "≥ " + Mm(tMin), tMin / tg, new List<string> { "  Gusset plates of main trusses in buildings: at least 8 mm (§9.1.4); tg = " + Mm(tg), "# Ratio = 8 / tg = " + R3(tMin / tg) }));
            // The support side comes last and uses P whatever the sign.
            Support01(b, list, N, P);
            return list;
        }

        /// <summary>The setup of one connection design: the geometry, the checks.</summary>
        sealed class Ctx
        {
            /// <summary>
            /// Asd chooses between φ and Ω in Avail and Fac; the ECP checks never read it.
            /// </summary>
            public readonly bool Asd;
            public readonly BraceConnection P;      // the connection
            public readonly ShapeData Whole;        // the whole section of the brace end
            public readonly ShapeData Piece;        // one of them (the single section, for a built-up pair)
            public readonly int Parts;              // 1, or 2 for a built-up pair
            public readonly double FyB, FuB;        // the brace's fy and fu, MPa
            public readonly double Fub, Fnv, Ab;    // MPa, MPa, mm²
            public readonly double Dh;              // the hole diameter, mm
            public readonly double DhNet;           // the hole measure for the net area, mm
            public readonly DesignFormat F;
            public bool Ecp01;                      // the checks of the ECP 205-2001 instead of AISC 360-22
            /// <summary>
            /// The 45° default stays only for a caller that never sets Theta; every entry point in
            /// this class sets it.
            /// </summary>
            public double Theta = 45;               // the brace's angle to the support, degrees
            /// <summary>
            /// Whitmore writes WText and Gusset reads it within the same Check call.
            /// </summary>
            public string WText;                    // how the gusset's effective width was computed
            public readonly bool ShortLegs;         // a pair of angles with the short legs back to back

            public Ctx(bool asd, BraceConnection p, Section s, Material m, UnitSystem u, DesignFormat f)
            {
                Asd = asd;
                P = p;
                F = f;
                Whole = ShapeData.From(s, u);
                // For a built-up pair, the section is cloned with a Single arrangement to get one
                // piece's properties, while Whole keeps the pair for the gross areas.
                if (s.IsBuiltUp)
                {
                    var half = s.Clone();
                    half.Arrangement = SectionArrangement.Single;
                    Piece = ShapeData.From(half, u);
                    Parts = 2;
                }
                else { Piece = Whole; Parts = 1; }
                // Without a material, the brace takes Fy = 345 and Fu = 450 MPa.
                FyB = m != null ? SteelMaterial.Of(m).Fy : 345;
                FuB = m != null ? SteelMaterial.Of(m).Fu : 450;
                Fub = ConnectionDesigner.BoltFu(p.Grade);
                Fnv = (p.ThreadsExcluded ? 0.563 : 0.45) * Fub;     // N / X
                Ab = Math.PI * p.BoltDiameter * p.BoltDiameter / 4;
                Dh = ConnectionDesigner.Hole(p.BoltDiameter);
                // Net-area deductions take the hole plus 2 mm, in both the AISC checks and the
                // knife plate's net width.
                DhNet = Dh + 2;
                ShortLegs = s.ShortLegsBackToBack;
            }

            /// <summary>
            /// LRFD multiplies by φ and ASD divides by Ω.
            /// </summary>
            public double Avail(double rn, double phi, double omega) { return Asd ? rn / omega : phi * rn; }
            public string Fac(double phi, double omega) { return Asd ? "/ Ω (Ω = " + Num(omega, 4) + ")" : "× φ (φ = " + Num(phi, 4) + ")"; }
            public string AvName { get { return Asd ? "Rn/Ω" : "φRn"; } }

            /// <summary>
            /// N and Lines never drop below 1, so every n − 1 or lines − 1 stays non-negative, even
            /// where Geometry did not check the bolts (a welded knife plate).
            /// </summary>
            public int N { get { return Math.Max(1, P.BoltsPerLine); } }
            public int Lines { get { return Math.Max(1, P.Lines); } }
            /// <summary>The leg of the angle on the gusset, and the outstanding leg.</summary>
            public void AngleLegs(out double conn, out double outst)
            {
                // H and B are read as the two legs of the piece.
                double a = Piece.H, b = Piece.B;                 // legs 'a' and 'b'
                bool shortOnGusset =
                    P.Kind == BraceKind.DoubleAngle && ShortLegs;
                // The longer leg goes on the gusset, unless a double angle has its short legs back
                // to back, which puts the short leg on the gusset.
                conn = shortOnGusset ? Math.Min(a, b) : Math.Max(a, b);
                outst = shortOnGusset ? Math.Max(a, b) : Math.Min(a, b);
            }

            public double TConn
            {
                get
                {
                    if (P.Kind == BraceKind.Angle || P.Kind == BraceKind.DoubleAngle) return Piece.T;   // the leg on the gusset
                    return Piece.Tw;                                                // a channel or I-section web
                }
            }
        }

        /// <summary>The setup of one ECP 205-2001 brace connection design: the
        /// <see cref="Ctx"/> with the factors of ECP 205-2001 (Case I/II, γ).</summary>
        sealed class B01
        {
            public Ctx X;
            public double Dh;                      // the hole diameter
            public bool CaseII;
            public double Inc = 1.0;               // 1.2 in Case II
            public double Gamma = 1.25;            // the slip safety factor (1.6/1.35 dynamic)
            /// <summary>
            /// IncT is the " × 1.2" suffix printed beside every allowable that is raised for Case
            /// II.
            /// </summary>
            public string IncT { get { return Inc > 1 ? " × 1.2" : ""; } }
        }
    }
}
