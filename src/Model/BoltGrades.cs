/*
 * Chooses the bolt grades each steel design code offers, and gives each grade its strengths, shear
 * factor and short label. ForCode picks one of three fixed lists. The ECP 205 and ECP 205-2001
 * codes share one list, ECP 205-2007 has its own, and any other code, or null, gets the AISC list.
 * Default and Valid build on ForCode, so a grade carried over from another code can be swapped for
 * one the current code offers.
 */
namespace SOLLAVIK.Frame3D.Model
{
    public static class BoltGrades
    {
        /// <summary>
        /// Hsb109 is in both ECP lists and GroupA is in this one, so the grade Default returns is
        /// always in ForCode's list, and Valid always returns an offered grade.
        /// </summary>
        static readonly BoltGrade[] Aisc = {
            BoltGrade.GroupA, BoltGrade.GroupB, BoltGrade.Iso88, BoltGrade.Iso109 };
        static readonly BoltGrade[] Ecp01 = {
            BoltGrade.G46, BoltGrade.G48, BoltGrade.G56, BoltGrade.G58, BoltGrade.G68,
            BoltGrade.Iso88, BoltGrade.Iso109, BoltGrade.Hsb88, BoltGrade.Hsb109 };
        static readonly BoltGrade[] Ecp07 = {
            BoltGrade.G46, BoltGrade.G48, BoltGrade.G56, BoltGrade.G58, BoltGrade.G68,
            BoltGrade.Iso88, BoltGrade.Hsb88, BoltGrade.Hsb109 };

        /// <summary>The bolt grades offered under a steel code.</summary>
        public static BoltGrade[] ForCode(SteelDesignCode? code)
        {
            if (code == SteelDesignCode.Ecp205_2001 || code == SteelDesignCode.Ecp205) return Ecp01;
            if (code == SteelDesignCode.Ecp205_2007) return Ecp07;
            return Aisc;
        }

        /// <summary>The grade is offered by the code.</summary>
        public static bool Allowed(BoltGrade g, SteelDesignCode? code) =>
            System.Array.IndexOf(ForCode(code), g) >= 0;

        /// <summary>The code's default grade.</summary>
        public static BoltGrade Default(SteelDesignCode? code) =>
            code == SteelDesignCode.Ecp205_2001 || code == SteelDesignCode.Ecp205_2007
                || code == SteelDesignCode.Ecp205 ? BoltGrade.Hsb109 : BoltGrade.GroupA;

        /// <summary>A grade the code offers (else its default).</summary>
        public static BoltGrade Valid(BoltGrade g, SteelDesignCode? code) =>
            Allowed(g, code) ? g : Default(code);

        /// <summary>A pretensioned (friction type) HSB bolt.</summary>
        public static bool IsHsb(BoltGrade g) => g == BoltGrade.Hsb88 || g == BoltGrade.Hsb109;

        /// <summary>
        /// Yield strength of the bolt in MPa. Group A, and any grade not named here, takes the last
        /// arm. Each pretensioned HSB grade has the same values as the plain ISO grade of its
        /// class.
        /// </summary>
        public static double Fyb(BoltGrade g) => g switch
        {
            BoltGrade.G46 => 240,
            BoltGrade.G48 => 320,
            BoltGrade.G56 => 300,
            BoltGrade.G58 => 400,
            BoltGrade.G68 => 480,
            BoltGrade.Iso88 or BoltGrade.Hsb88 => 640,
            BoltGrade.Iso109 or BoltGrade.Hsb109 => 900,
            BoltGrade.GroupB => 896,
            _ => 634,
        };

        /// <summary>
        /// Ultimate strength in MPa, with the same fallback to the last arm as Fyb.
        /// </summary>
        public static double Fub(BoltGrade g) => g switch
        {
            BoltGrade.G46 or BoltGrade.G48 => 400,
            BoltGrade.G56 or BoltGrade.G58 => 500,
            BoltGrade.G68 => 600,
            BoltGrade.Iso88 or BoltGrade.Hsb88 => 800,
            BoltGrade.Iso109 or BoltGrade.Hsb109 => 1000,
            BoltGrade.GroupB => 1034,
            _ => 827,
        };

        /// <summary>
        /// Gives 0.25 for 4.6, 5.6, 8.8 and 8.8 HSB, and 0.20 for every other grade, the AISC
        /// groups included.
        /// </summary>
        public static double ShearFactor01(BoltGrade g) =>
            g == BoltGrade.G46 || g == BoltGrade.G56 || g == BoltGrade.Iso88 || g == BoltGrade.Hsb88 ? 0.25 : 0.20;

        /// <summary>
        /// The default arm also makes "Group A" the label for any grade not named here.
        /// </summary>
        public static string Short(BoltGrade g) => g switch
        {
            BoltGrade.G46 => "4.6",
            BoltGrade.G48 => "4.8",
            BoltGrade.G56 => "5.6",
            BoltGrade.G58 => "5.8",
            BoltGrade.G68 => "6.8",
            BoltGrade.Iso88 => "8.8",
            BoltGrade.Iso109 => "10.9",
            BoltGrade.Hsb88 => "8.8 HSB",
            BoltGrade.Hsb109 => "10.9 HSB",
            BoltGrade.GroupB => "Group B",
            _ => "Group A",
        };
    }
}
