/*
 * Computes factored timber strengths for a rectangular member and turns its forces into a list of
 * utilisation checks, each with derivation steps. Supports rejects non-rectangular sections and
 * materials without positive Fb, Fc, Fv and Emin, so Check can divide by these strengths. Check
 * derives the time-effect factor and the shared adjustment products, then calls BendingStrength
 * once per axis. It reuses those strengths and stability factors in the bending, tension, shear,
 * compression and combined-stress checks. Finish only appends material, length and factor text and
 * fixed notes to the design record.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design
{
    /// <summary>
    /// Strength design of solid-sawn (Dimension Lumber / Beams &amp; Stringers / Posts &amp; Timbers) and
    /// structural glued laminated (bending) timber per the ANSI/AWC NDS 2024 Load and Resistance Factor Design
    /// format, Chapter 3 Design Provisions and Equations (Section 3.2.3 adjustment factors).
    /// </summary>
    public sealed class TimberDesigner : IMemberDesigner
    {
        public string Code => "NDS 2024 (LRFD)";

        /// <summary>
        /// Returns false at the first failed test, and the caller gets that test's message; on
        /// success reason is left empty.
        /// </summary>
        public bool Supports(MemberContext c, out string reason)
        {
            reason = "";
            if (c.S.Shape != SectionShape.Rectangle) { reason = "Timber design is implemented for rectangular sections (sawn lumber and glulam) only."; return false; }
            var m = c.Material;
            if (TimberMaterial.Of(m).Fb <= 0 || TimberMaterial.Of(m).Fc <= 0 || TimberMaterial.Of(m).Fv <= 0 || TimberMaterial.Of(m).Emin <= 0)
            { reason = "Timber material needs Fb, Ft, Fv, Fc and Emin."; return false; }
            return true;
        }

        /// <summary>Bending adjusted strength about one axis (depth d, unbraced length Lb): NDS 3.3.</summary>
        private static void BendingStrength(MemberContext c, double lam, double EminP, out double FbStar, out double CL, out double CV, out double FbP, out double FbE, List<string> steps)
        {
            var s = c.S; var m = c.Material;
            double d = s.Depth, b = s.Width;     // d = major (bending) depth, b = width; d/b <= 4.0 assumed
            double adjF = TimberMaterial.Of(m).CM * TimberMaterial.Of(m).Ct * TimberMaterial.Of(m).Ci;
            double CFb = TimberMaterial.Of(m).Glulam ? 1.0 : TimberMaterial.Of(m).CF;
            // FbStar carries no stability factor; CL or CV is applied afterwards, and the bending
            // + tension check in Check reuses FbStar (F*b) directly.
            FbStar = TimberMaterial.Of(m).Fb * 2.54 * 0.85 * lam * adjF * CFb * TimberMaterial.Of(m).Cr; // Eq. 3.3-1
            CL = 1.0; CV = 1.0; FbE = double.PositiveInfinity;
            if (d > b)     // narrow face in bending -> buckling check
            {
                double lb = c.Lb;
                double lbd = lb / d;
                // The band is chosen on lu/d, for example lb = 3000 mm, d = 300 mm gives lbd = 10,
                // so le = 1.63·3000 + 3·300 = 5790 mm, and with b = 100 mm, RB = √(5790·300/100²)
                // ≈ 13.2.
                double le = lbd < 7 ? 2.06 * lb : (lbd <= 14.3 ? 1.63 * lb + 3 * d : 1.84 * lb); // Table 3.3.3
                double RB = Math.Sqrt(le * d / (b * b));
                FbE = 1.2 * EminP / (RB * RB);                                                    // Eq. 3.3-5
                // ratio is FbE/F*b; a slender member has a small ratio, which drives CL toward
                // zero.
                double ratio = FbE / FbStar;
                // Worked value: ratio = 1 gives (2/1.9) = 1.0526, √(1.0526² − 1/0.95) = √0.0554 =
                // 0.235, so CL ≈ 0.817.
                CL = (1.0 + ratio) / 1.9 - Math.Sqrt(Math.Pow((1.0 + ratio) / 1.9, 2) - ratio / 0.95); // Eq. 3.3-6
                steps.Add($"lu = {c.F.Length(lb)}, le = {c.F.Length(le)} (Table 3.3.3), RB = √(le·d/b²) = {DesignFormat.Num(RB, 4)}{(RB > 50 ? " > 50 (not permitted, §3.3.3.7)" : "")}");
                steps.Add($"E'min = Emin·KF·φs·CM·Ct·Ci = {DesignFormat.Stress(EminP)}, FbE = 1.20·E'min/RB² = {DesignFormat.Stress(FbE)}, CL = {DesignFormat.Num(CL, 4)} (Eq. 3.3-6)");
            }
            else steps.Add($"Bending about the narrow face (d = {DesignFormat.Mm(d)} ≤ b = {DesignFormat.Mm(b)}): CL = 1.0");

            // Only glulam gets a volume factor; sawn members keep CV = 1 and use CF inside FbStar
            // instead.
            if (TimberMaterial.Of(m).Glulam)
            {
                double Ldim = c.L / 304.8, dIn = d / 25.4, bIn = b / 25.4;     // in feet and inches
                // Lengths are converted from mm, so L = 6400 mm (21 ft), d = 304.8 mm (12 in) and
                // b = 130.175 mm (5.125 in) give every term 1 and CV = 1; larger members give CV <
                // 1, and Math.Min caps it at 1 for smaller ones.
                CV = Math.Min(1.0, Math.Pow(21.0 / Ldim, 0.1) * Math.Pow(12.0 / dIn, 0.1)*Math.Pow(5.125/bIn,0.1)); // Eq. 5.3-1, x = 10
                steps.Add($"CV = (21/L)^(1/10)(12/d)^(1/10)(5.125/b)^(1/10) = {DesignFormat.Num(CV, 4)} (Eq. 5.3-1, x = 10); glulam uses the lesser of CL and CV");
            }
            // Glulam takes the lesser of CL and CV rather than their product; sawn lumber takes CL
            // alone.
            FbP = FbStar * (TimberMaterial.Of(m).Glulam ? Math.Min(CL, CV) : CL);
            steps.Add($"F'b = Fb·KF(2.54)·φ(0.85)·λ·CM·Ct·{(TimberMaterial.Of(m).Glulam ? "" : "CF·")}Ci·Cr·{(TimberMaterial.Of(m).Glulam ? "min(CL, CV)" : "CL")} = {DesignFormat.Stress(FbP)}");
        }

        public List<DesignCheck> Check(MemberContext c, MemberForces f, LoadCombination combo)
        {
            var s = c.S; var m = c.Material; var other = c.Other(); var fo = f.Other();
            // Without a combination, λ falls back to 0.8.
            double lam = combo != null ? LoadCases.TimeEffectFactor(combo, c.Model.LoadCases) : 0.8;
            double A = s.A;
            double adj = TimberMaterial.Of(m).CM * TimberMaterial.Of(m).Ct * TimberMaterial.Of(m).Ci;
            double CFc = TimberMaterial.Of(m).Glulam ? 1.0 : TimberMaterial.Of(m).CF;           // size factor not applicable to glulam
            // E'min is computed once and shared by both bending calls and the column and
            // interaction checks.
            double EminP = TimberMaterial.Of(m).Emin * 1.76 * 0.85 * adj;                          // E'min = Emin·KF·φ·CM·Ct·Ci   (Eq. 3.6-2, 3.7-2)
            var list = new List<DesignCheck>();

            // For a Line element only the tension and compression checks are produced; bending,
            // shear and both interaction checks are skipped.
            bool line = c.Member.Kind == LineElementKind.Truss && c.Member is LineElement;
            string lamLine = "λ = " + DesignFormat.Num(lam, 4) + " (time effect, NDS Table N3)";
            var majSteps = new List<string> { lamLine, "Major axis (Mz, depth d = H):" };
            var minSteps = new List<string> { lamLine, "Minor axis (My, depth d = B):" };
            BendingStrength(c, lam, EminP, out double FbS1, out double CL1, out double CV1, out double Fb1, out double FbE1, majSteps);
            // The minor-axis call passes c.Other(), so its depth, width and Lb are whatever that
            // context reports; E'min stays the same for both axes.
            BendingStrength(other, lam, EminP, out double FbS2, out double CL2, out double CV2, out double Fb2, out double FbE2, minSteps);
            // Bending stresses come from the largest absolute moments, so fb1 and fb2 are never
            // negative and a zero moment gives zero stress.
            double fb1 = f.MaxAbsM / s.Sx, fb2 = fo.MaxAbsM / s.Sy;
            if (!line && f.MaxAbsM > 0) list.Add(new DesignCheck { Name = "Bending (major, Mz)", Clause = "NDS 2024 §3.3, §5.3", Demand = c.F.Moment(f.MaxAbsM), Capacity = c.F.Moment(Fb1 * s.Sx), Ratio = fb1 / Fb1, Steps = WithLine(majSteps, "fb1 = Mz/Sx = " + DesignFormat.Stress(fb1) + " ≤ F'b1 = " + DesignFormat.Stress(Fb1)) });
            if (!line && fo.MaxAbsM > 0) list.Add(new DesignCheck { Name = "Bending (minor, My)", Clause = "NDS 2024 §3.3, §5.3", Demand = c.F.Moment(fo.MaxAbsM), Capacity = c.F.Moment(Fb2 * s.Sy), Ratio = fb2 / Fb2, Steps = WithLine(minSteps, "fb2 = My/Sy = " + DesignFormat.Stress(fb2) + " ≤ F'b2 = " + DesignFormat.Stress(Fb2)) });

            // ---- tension (Eq. 3.8-1) : ft ≤ F't = Ft·KF·φt·λ·CD·CM·Ct·CF(sawn)·Ci ----
            double FtP = TimberMaterial.Of(m).Ft * 2.70 * 0.80 * lam * adj * CFc;                          // NDS Table 4.3.1 / 5.3.1
            // Tension stress uses the gross area A for net area.
            double ft = f.MaxTension / A;
            if (f.MaxTension > 0)
                list.Add(new DesignCheck { Name = "Tension", Clause = "NDS 2024 §3.8", Demand = c.F.Force(f.MaxTension), Capacity = c.F.Force(FtP * A), Ratio = ft / FtP,
                    Steps = new List<string> { lamLine, $"F't = Ft·KF(2.70)·φ(0.80)·λ·CM·Ct·{(TimberMaterial.Of(m).Glulam ? "" : "CF·")}Ci = {DesignFormat.Stress(FtP)}; ft = T/A = {DesignFormat.Stress(ft)} (net area = gross area)" } });

            // ---- shear, both directions (Eq. 3.4-2) : fv ≤ F'v ; fv = 3V/(2bd)                       ----
            double FvP = TimberMaterial.Of(m).Fv * 2.88 * 0.75 * lam * adj;                          // KF = 2.88 for shear
            foreach (var ff in new[] { f, fo })
            {
                // fv = 1.5·V/A is the peak stress of a rectangle, and the reported capacity
                // F'v·A/1.5 is built the same way, so Ratio equals V divided by that capacity.
                double fv = 1.5 * ff.MaxAbsV / A;
                if (line || ff.MaxAbsV <= 0) continue;
                // The same loop handles both directions; IsMinor on the forces object picks the
                // label.
                list.Add(new DesignCheck { Name = ff.IsMinor ? "Shear (Vz)" : "Shear (Vy)", Clause = "NDS 2024 §3.4", Demand = c.F.Force(ff.MaxAbsV), Capacity = c.F.Force(FvP * A / 1.5), Ratio = fv / FvP,
                    Steps = new List<string> { lamLine, $"F'v = Fv·KF(2.88)·φ(0.75)·λ·CM·Ct·Ci = {DesignFormat.Stress(FvP)}; fv = 3V/(2bd) = {DesignFormat.Stress(fv)} (Eq. 3.4-2)" } });
            }

            // ---- compression parallel to grain (Eq. 3.6-1) : fc ≤ F'c = Fc*·Cp ----
            double Fcs = TimberMaterial.Of(m).Fc * 2.40 * 0.90 * lam * adj * CFc; // KF = 2.40 compression, φc = 0.90
            double lex = c.KLx, ley = c.KLy;                  // unbraced lengths le of the column about each axis
            double lbd = lex / s.H, led = ley / s.B;          // le/d per axis, NDS Table 3.7.1.5
            // The larger le/d gives the smaller FcE, so only the governing axis enters Cp.
            double lbdE = Math.Max(lbd, led);
            double FcE = 0.822 * EminP / (lbdE * lbdE);            // Eq. 3.7-5, governing axis
            double cCol = TimberMaterial.Of(m).Glulam ? 0.9 : 0.8;    // Eq. 3.7-1
            // Worked value: FcE/F*c = 1 with c = 0.8 gives 2/1.6 = 1.25, √(1.25² − 1/0.8) =
            // √0.3125 = 0.559, so Cp ≈ 0.691.
            double Cp = (1.0 + FcE / Fcs) / (2 * cCol) - Math.Sqrt(Math.Pow((1.0 + FcE / Fcs) / (2 * cCol), 2) - FcE / Fcs / cCol); // Eq. 3.7-6
            double FcP = Fcs * Cp;
            double fc = f.MaxCompression / A;
            if (f.MaxCompression > 0)
                list.Add(new DesignCheck { Name = "Compression", Clause = "NDS 2024 §3.6, §3.7", Demand = c.F.Force(f.MaxCompression), Capacity = c.F.Force(FcP * A), Ratio = fc / FcP,
                    Steps = new List<string> { lamLine, $"le/d: x-x Kx·Lx/H = {DesignFormat.Num(lbd, 4)}, y-y Ky·Ly/B = {DesignFormat.Num(led, 4)}{(lbdE > 50 ? " — exceeds 50 (§3.7.1.4)" : "")}", $"F*c = Fc·KF(2.40)·φ(0.90)·λ·CM·Ct·{(TimberMaterial.Of(m).Glulam ? "" : "CF·")}Ci = {DesignFormat.Stress(Fcs)}, FcE = 0.822·E'min/(le/d)² = {DesignFormat.Stress(FcE)}", $"Cp = {DesignFormat.Num(Cp, 4)} (Eq. 3.7-1, c = {DesignFormat.Num(cCol, 4)}) → F'c = {DesignFormat.Stress(FcP)}; fc = P/A = {DesignFormat.Stress(fc)}" } });

            // ---- combined bending + compression (Eq. 3.9-3) — one-way interaction of fc = P/A ≤ F'c, fb1, fb2 ----
            if (!line && (fb1 > 0 || fb2 > 0) && fc > 0)
            {
                // buckling about each axis: Euler stress FcE with le/d of that axis
                double FcE1 = 0.822 * EminP / (lbd * lbd), FcE2 = 0.822 * EminP / (led * led);
                // Each axis has its own FcE here, unlike Cp, so the moment amplifier 1/(1 −
                // fc/FcE) reflects buckling about that axis.
                double fb1fac = fb1 > 0 ? fb1 / (Fb1 * (1.0 - fc / FcE1)) : 0;
                // When the major axis is not laterally buckling (FbE1 infinite, d ≤ b), the
                // (fb1/FbE)² term drops out.
                double fb2fac = 1.0 - fc / FcE2 - (double.IsInfinity(FbE1) ? 0 : Math.Pow(fb1 / FbE1, 2));
                double gam = fb2 > 0 ? fb2 / (Fb2 * fb2fac) : 0;         // may be <= 0 -> not permitted (Eq. 3.9-7)
                bool overFb = double.IsInfinity(FbE1) ? false : fb1 >= FbE1;
                // Any of these conditions makes an amplifier denominator zero or negative, so the
                // formula would give a meaningless value.
                bool invalid = fc >= FcE1 || fc >= FcE2 || (fb2 > 0 && fb2fac <= 0) || overFb;
                // An invalid case is reported as an infinite ratio, so it reads as failing
                // whatever the stresses are.
                double util = invalid ? double.PositiveInfinity : Math.Pow(fc / FcP, 2) + fb1fac + gam;   // Eq. 3.9-3
                list.Add(new DesignCheck { Name = "Bending + compression", Clause = "NDS 2024 Eq. 3.9-3", Demand = $"fc = {DesignFormat.Stress(fc)}, fb1 = {DesignFormat.Stress(fb1)}, fb2 = {DesignFormat.Stress(fb2)}", Capacity = "1.0", Ratio = util,
                    Steps = new List<string> { $"FcE1 = 0.822·E'min/(le1/d1)² = {DesignFormat.Stress(FcE1)} (buckling about x-x), FcE2 = {DesignFormat.Stress(FcE2)} (about y-y), FbE = {(double.IsInfinity(FbE1)?"∞":DesignFormat.Stress(FbE1))}",
                        invalid ? "fc ≥ FcE1 or FcE2, or fb1 ≥ FbE: not permitted." : $"(fc/F'c)² + fb1/[F'b1(1 − fc/FcE1)] + fb2/[F'b2(1 − fc/FcE2 − (fb1/FbE)²)] = {DesignFormat.Num(Math.Pow(fc/FcP,2),3)} + {DesignFormat.Num(fb1fac,3)} + {DesignFormat.Num(gam,3)} = {DesignFormat.Num(util,4)}" } });
            }

            // ---- combined bending + tension (Eq. 3.9-1 and 3.9-2) ----
            if (!line && (fb1 > 0 || fb2 > 0) && ft > 0)
            {
                // Without compression stability, glulam bending strength here uses CV only and
                // sawn uses F*b alone; CL is not applied.
                double Fb1P = TimberMaterial.Of(m).Glulam ? FbS1 * CV1 : FbS1, Fb2P = TimberMaterial.Of(m).Glulam ? FbS2 * CV2 : FbS2;
                double util1 = ft / FtP + fb1 / Fb1P + fb2 / Fb2P;                       // Eq. 3.9-1 (Ft* = F't here, λ applied in both)
                // Math.Max stops tension larger than fb1 from producing a negative, credit-giving
                // first term; this form divides by F*b·CL.
                double util2 = Math.Max(0, fb1 - ft) / (FbS1 * CL1) + fb2 / (FbS2 * CL2); // Eq. 3.9-2
                // The larger of the two interaction values is reported.
                list.Add(new DesignCheck { Name = "Bending + tension", Clause = "NDS 2024 Eq. 3.9-1 / 3.9-2", Demand = $"ft = {DesignFormat.Stress(ft)}, fb1 = {DesignFormat.Stress(fb1)}, fb2 = {DesignFormat.Stress(fb2)}", Capacity = "1.0", Ratio = Math.Max(util1, util2),
                    Steps = new List<string> { $"ft/F't + fb1/F*b1 + fb2/F*b2 = {DesignFormat.Num(util1,3)} (Eq. 3.9-1);  (fb1 − ft)/F**b1 + fb2/F**b2 = {DesignFormat.Num(util2,3)} (Eq. 3.9-2)" } });
            }
            return list;
        }

        public void Finish(MemberContext c, MemberDesign d)
        {
            var m = c.Material;
            // Finish writes only report text; it computes no check and does not change the results
            // of Check.
            d.Info.Add($"{(TimberMaterial.Of(m).Glulam ? "Glued laminated" : "Sawn")} timber: Fb = {DesignFormat.Stress(TimberMaterial.Of(m).Fb)}, Ft = {DesignFormat.Stress(TimberMaterial.Of(m).Ft)}, Fv = {DesignFormat.Stress(TimberMaterial.Of(m).Fv)}, Fc = {DesignFormat.Stress(TimberMaterial.Of(m).Fc)}, Emin = {DesignFormat.Stress(TimberMaterial.Of(m).Emin)}");
            d.Info.Add(c.LengthsText);
            d.Info.Add($"CF = {DesignFormat.Num(TimberMaterial.Of(m).CF, 4)}, CM = {DesignFormat.Num(TimberMaterial.Of(m).CM, 4)}, Ct = {DesignFormat.Num(TimberMaterial.Of(m).Ct, 4)}, Cr = {DesignFormat.Num(TimberMaterial.Of(m).Cr, 4)}, Ci = {DesignFormat.Num(TimberMaterial.Of(m).Ci, 4)};  b × d = {DesignFormat.Num(c.S.Width, 4)} × {DesignFormat.Num(c.S.Depth, 4)} mm");
            d.Notes.Add("λ (time effect) per combination: 0.6 for 1.4D, 1.0 with wind or seismic, otherwise 0.8 (live load from occupancy); set it on a combination to override.");
            d.Notes.Add("Notches, holes, connections, bearing perpendicular to grain and torsion (NDS has no torsion provisions) are not checked.");
        }

        /// <summary>
        /// Copies the steps before appending, so the shared axis step lists are not changed.
        /// </summary>
        private static List<string> WithLine(List<string> steps, string line) => new List<string>(steps) { line };
    }
}
