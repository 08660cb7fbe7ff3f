/*
 * Holds one worksheet for the workbook writer: its sheet name and its rows of cell values, each
 * row an object array.
 */
using System.IO.Compression;

namespace SOLLAVIK.Frame3D.IO
{
    /// <summary>A named worksheet: its rows of cell values.</summary>
    internal sealed class XlsxSheet
    {
        public string Name;
        public System.Collections.Generic.List<object[]> Rows;
        public XlsxSheet(string name, System.Collections.Generic.List<object[]> rows)
        {
            Name = name; Rows = rows;
        }
    }
}
