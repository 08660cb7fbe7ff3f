/*
 * Keeps one plate's values in public mutable fields that any code in this assembly can read or
 * change.
 */
using System.Runtime.CompilerServices;

namespace SOLLAVIK.Frame3D.Design
{
    internal sealed class SteelPlate
    {
        public string Name;
        public double B;
        public double T;
        public double Lambda;
        public double LambdaRc;
        public double C1;
        public double C2;
        public int Count;
        /// <summary>
        /// Stores each argument as given, with no checks on null names or zero or negative values.
        /// </summary>
        public SteelPlate(string name, double b, double t, double lambda, double lambdaRc, double c1, double c2, int count)
        {
            Name = name;
            B = b;
            T = t;
            Lambda = lambda;
            LambdaRc = lambdaRc;
            C1 = c1;
            C2 = c2;
            Count = count;
        }
    }
}
