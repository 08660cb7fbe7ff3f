/*
 * Serialises the tree built by the exchange writer: Write dispatches on the type of each value and
 * recurses into objects and lists, and Str handles every quoted string and key. Indentation is two
 * spaces per level, with ind being the depth of the value being written.
 */
using System.Text;

namespace SOLLAVIK.Frame3D.IO
{
    /// <summary>
    /// Writes a JsonObject (and lists thereof) as pretty-printed JSON. Kept in its own file, like the
    /// XLSX writer, so the export logic does not also carry the serialisation mechanics.
    /// </summary>
    public static partial class ResultsExport
    {
        private static void Write(StringBuilder sb, object v, int ind)
        {
            // pad indents the children of an object or array one level deeper, and padEnd aligns
            // the closing bracket with the opening line.
            string pad = new string(' ', 2 * (ind + 1));
            string padEnd = new string(' ', 2 * ind);
            if (v == null) { sb.Append("null"); return; }
            if (v is bool b) { sb.Append(b ? "true" : "false"); return; }
            if (v is string s) { Str(sb, s); return; }
            if (v is int i) { sb.Append(i.ToString(System.Globalization.CultureInfo.InvariantCulture)); return; }
            if (v is double d)
            {
                // The "R" format keeps round-trip precision, and the invariant culture keeps '.'
                // as the decimal separator; NaN and the infinities have no JSON form and become
                // null.
                sb.Append(double.IsFinite(d) ? d.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : "null");
                return;
            }
            if (v is JsonObject obj)
            {
                // Null-valued pairs are dropped from objects, so optional data simply disappears,
                // and an object left with no pairs becomes {}.
                var keys = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>();
                foreach (System.Collections.Generic.KeyValuePair<string, object> kv in obj)
                    if (kv.Value != null) keys.Add(kv);
                if (keys.Count == 0) { sb.Append("{}"); return; }
                sb.Append("{\n");
                for (int k = 0; k < keys.Count; k++)
                {
                    sb.Append(pad); Str(sb, keys[k].Key); sb.Append(": ");
                    Write(sb, keys[k].Value, ind + 1);
                    sb.Append(k + 1 < keys.Count ? ",\n" : "\n");
                }
                sb.Append(padEnd).Append('}');
                return;
            }
            if (v is System.Collections.Generic.List<object> list)
            {
                if (list.Count == 0) { sb.Append("[]"); return; }
                // Arrays holding only scalars or nulls stay on one line, such as [0, 1.5, 2]; any
                // nested object or list puts each element on its own line.
                bool flat = true;
                foreach (object o in list)
                    if (o != null && !(o is bool || o is int || o is double || o is string)) flat = false;
                sb.Append(flat ? "[" : "[\n");
                for (int k = 0; k < list.Count; k++)
                {
                    if (!flat) sb.Append(pad);
                    Write(sb, list[k], ind + 1);
                    if (k + 1 < list.Count) sb.Append(flat ? ", " : ",\n");
                }
                sb.Append(flat ? "]" : "\n" + padEnd + "]");
                return;
            }
            // Any other type, such as a long or an enum, is written as its ToString in quotes.
            Str(sb, v.ToString() ?? "");
        }

        private static void Str(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char ch in s)
            {
                switch (ch)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (ch < 0x20) sb.Append("\\u").Append(((int)ch).ToString("x4"));
                        else sb.Append(ch);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
