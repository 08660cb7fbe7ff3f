/*
 * Collects the worksheets of a workbook in the order they are added, each an XlsxSheet, and saves
 * them as one xlsx file through MiniXlsx's writer.
 */
using System.IO;

namespace SOLLAVIK.Frame3D.IO
{
    /// <summary>An xlsx workbook being built: sheets of rows, written to a file by Save.</summary>
    public sealed class XlsxWriter
    {
        private readonly System.Collections.Generic.List<XlsxSheet> sheets = new System.Collections.Generic.List<XlsxSheet>();

        /// <summary>Adds a sheet after the ones already added; each row is one object array of cells.</summary>
        public void AddSheet(string name, System.Collections.Generic.List<object[]> rows) =>
            sheets.Add(new XlsxSheet(name, rows));

        /// <summary>Writes the workbook to a stream, which stays open.</summary>
        public void Save(Stream output)
        {
            var parts = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<object[]>>>();
            foreach (XlsxSheet s in sheets)
                parts.Add(new System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<object[]>>(s.Name, s.Rows));
            MiniXlsx.Write(output, parts);
        }

        /// <summary>Writes the workbook to a file, replacing any file there.</summary>
        public void Save(string path)
        {
            using (var f = File.Create(path)) Save(f);
        }
    }
}
