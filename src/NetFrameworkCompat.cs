/*
 * Members of newer .NET that the files call and .NET Framework 4.8 lacks (Math.Clamp, Math.Cbrt,
 * double.IsFinite, File.Move with overwrite, Environment.ProcessId, Convert.ToHexString,
 * string.Split on one char, ConditionalWeakTable.AddOrUpdate, KeyValuePair deconstruction),
 * given to the framework types as extension members.
 */
using System.Runtime.CompilerServices;

internal static class NetFrameworkCompat
{
    extension(Math)
    {
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static double Cbrt(double x) => x < 0 ? -Math.Pow(-x, 1.0 / 3) : Math.Pow(x, 1.0 / 3);
    }

    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }

    extension(File)
    {
        public static void Move(string source, string destination, bool overwrite)
        {
            if (overwrite && File.Exists(destination)) File.Delete(destination);
            File.Move(source, destination);
        }
    }

    extension(Environment)
    {
        public static int ProcessId => System.Diagnostics.Process.GetCurrentProcess().Id;
    }

    extension(Convert)
    {
        public static string ToHexString(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
    }

    public static string[] Split(this string s, char separator, StringSplitOptions options) => s.Split(new[] { separator }, options);

    public static void AddOrUpdate<TKey, TValue>(this ConditionalWeakTable<TKey, TValue> table, TKey key, TValue value)
        where TKey : class where TValue : class
    {
        table.Remove(key);
        table.Add(key, value);
    }

    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }
}
