/*
 * Reads and writes a minimal xlsx workbook directly with ZipArchive and XML. Reading loads shared
 * strings first, then resolves each sheet listed in the workbook to its part through the workbook
 * relationships, and turns every row into cell texts padded to their columns. Writing emits one
 * worksheet part per sheet with all strings inline, then the content-types, workbook and
 * relationship parts that list them; its sheetN.xml numbering is also the reader's fallback.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml;
namespace SOLLAVIK.Frame3D.IO;

/// <summary>Just enough xlsx for an interchange file: OPEN XML means ZIP + XML parts, so ZipArchive covers both
/// directions.</summary>
internal static class MiniXlsx
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ---------------- reading ----------------

    /// <summary>Reads every sheet by name as a list of rows of cell texts.</summary>
    public static Dictionary<string, List<List<string>>> Read(Stream input)
    {
        // Names are keyed ignoring case, so a later sheet whose name differs only in case replaces
        // an earlier one.
        var sheets = new Dictionary<string, List<List<string>>>(StringComparer.OrdinalIgnoreCase);
        // leaveOpen is true, so the caller still owns and disposes the input stream.
        using var zip = new ZipArchive(input, ZipArchiveMode.Read, true);

        // Kept in file order because cells of type s refer to shared strings by zero-based index.
        var shared = new List<string>();
        var sstPart = Find(zip, "xl/sharedStrings.xml");
        if (sstPart != null)
        {
            var doc = Load(sstPart);
            foreach (XmlNode si in doc.GetElementsByTagName("si")) shared.Add(TextOf(si));
        }

        var workbook = Load(Find(zip, "xl/workbook.xml") ?? throw new InvalidDataException("Not an Excel workbook (xl/workbook.xml is missing)."));
        // relationship id → part path, from the workbook's relationship file
        var rels = new Dictionary<string, string>();
        var relEntry = Find(zip, "xl/_rels/workbook.xml.rels");
        if (relEntry != null)
        {
            foreach (XmlNode rel in Load(relEntry).GetElementsByTagName("Relationship"))
            {
                string id = Attr(rel, "Id"), target = Attr(rel, "Target");
                // Relative targets are resolved under xl/ and absolute ones lose the leading
                // slash: "worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml".
                if (id != null && target != null) rels[id] = target.StartsWith("/") ? target[1..] : "xl/" + target;
            }
        }

        int i = 0;
        foreach (XmlNode s in workbook.GetElementsByTagName("sheet"))
        {
            i++;
            string name = Attr(s, "name") ?? ("Sheet" + i);
            string rid = null;
            // Any attribute named id in any namespace is taken, which covers r:id; the last one
            // wins.
            foreach (XmlAttribute a in s.Attributes) if (a.LocalName == "id") rid = a.Value;
            // Without a usable relationship, the i-th sheet falls back to sheet{i}.xml.
            string part = rid != null && rels.TryGetValue(rid, out var p) ? p : "xl/worksheets/sheet" + i + ".xml";
            var entry = Find(zip, part);
            // A sheet whose part is missing is left out instead of failing the whole read.
            if (entry == null) continue;
            sheets[name] = ReadSheet(Load(entry), shared);
        }
        return sheets;
    }

    private static ZipArchiveEntry Find(ZipArchive zip, string path)
    {
        foreach (var e in zip.Entries)
            if (string.Equals(e.FullName.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase)) return e;
        return null;
    }

    private static XmlDocument Load(ZipArchiveEntry e)
    {
        // DTDs are rejected and no resolver is set, so nothing external is fetched; a part
        // containing a DTD throws XmlException.
        var doc = new XmlDocument { XmlResolver = null };
        using (var s = e.Open())
        using (var r = XmlReader.Create(s, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            doc.Load(r);
        return doc;
    }

    private static string Attr(XmlNode n, string name)
    {
        if (n.Attributes == null) return null;
        foreach (XmlAttribute a in n.Attributes) if (a.LocalName == name) return a.Value;
        return null;
    }

    private static string TextOf(XmlNode n)
    {
        var sb = new StringBuilder();
        // Takes t elements that are direct children or inside an r run, so rich-text runs are
        // concatenated, while t under other children such as phonetic runs is left out.
        foreach (XmlNode t in ((XmlElement)n).GetElementsByTagName("*"))
            if (t.LocalName == "t" && (ReferenceEquals(t.ParentNode, n) || t.ParentNode.LocalName == "r")) sb.Append(t.InnerText);
        return sb.ToString();
    }

    private static List<List<string>> ReadSheet(XmlDocument d, List<string> shared)
    {
        var rows = new List<List<string>>();
        foreach (XmlNode r in d.GetElementsByTagName("row"))
        {
            var cells = new List<string>();
            int nextCol = 0;
            foreach (XmlNode c in r.ChildNodes)
            {
                if (c.LocalName != "c") continue;
                string refStr = Attr(c, "r");
                // An explicit reference moves the cursor; a cell without one follows the previous
                // cell.
                if (refStr != null) nextCol = ColumnIndex(refStr);
                while (cells.Count < nextCol) cells.Add("");
                string t = Attr(c, "t");
                string v = "";
                foreach (XmlNode cc in c.ChildNodes)
                {
                    if (cc.LocalName == "v") v = cc.InnerText;
                    else if (cc.LocalName == "is") v = TextOf(cc);
                }
                // A shared-string index that is not a number or is out of range gives empty text;
                // other types keep their raw stored text.
                if (t == "s") { v = int.TryParse(v, out int idx) && idx >= 0 && idx < shared.Count ? shared[idx] : ""; }
                else if (t == "b") v = v == "1" ? "TRUE" : "FALSE";
                cells.Add(v);
                nextCol = cells.Count;
            }
            rows.Add(cells);
        }
        return rows;
    }

    private static int ColumnIndex(string cellRef)
    {
        int c = 0;
        foreach (char ch in cellRef)
        {
            if (ch < 'A' || ch > 'Z') { break; }
            c = c * 26 + (ch - 'A' + 1);
        }
        // Leading uppercase letters read as bijective base 26, and the digits end the scan: "AB12"
        // gives 1·26 + 2 = 28, so index 27; no leading letters gives 0.
        return Math.Max(0, c - 1);
    }

    // ---------------- writing ----------------

    public static void Write(Stream output, List<KeyValuePair<string, List<object[]>>> sheets)
    {
        // leaveOpen keeps the output stream with the caller; the archive is finished when it is
        // disposed at the end of the method.
        using var zip = new ZipArchive(output, ZipArchiveMode.Create, true);
        var content = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>");
        var workbook = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>");
        var rels = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");

        for (int i = 0; i < sheets.Count; i++)
        {
            int oneBased = i + 1;
            content.Append($"<Override PartName=\"/xl/worksheets/sheet{oneBased}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
            workbook.Append($"<sheet name=\"{System.Security.SecurityElement.Escape(sheets[i].Key)}\" sheetId=\"{oneBased}\" r:id=\"rId{oneBased}\"/>");
            rels.Append($"<Relationship Id=\"rId{oneBased}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{oneBased}.xml\"/>");
            // Sheet parts are written inside the loop; the listing parts follow after it because
            // they can only be closed once every sheet has been appended.
            Put(zip, $"xl/worksheets/sheet{oneBased}.xml", SheetXml(sheets[i].Value));
        }
        content.Append("</Types>");
        workbook.Append("</sheets></workbook>");
        rels.Append("</Relationships>");
        Put(zip, "[Content_Types].xml", content.ToString());
        Put(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Put(zip, "xl/workbook.xml", workbook.ToString());
        Put(zip, "xl/_rels/workbook.xml.rels", rels.ToString());
    }

    private static void Put(ZipArchive zip, string path, string content)
    {
        var e = zip.CreateEntry(path, CompressionLevel.Optimal);
        // UTF-8 without a byte-order mark; disposing the writer flushes and closes the entry
        // stream before the next entry is created.
        using var w = new StreamWriter(e.Open(), new UTF8Encoding(false));
        w.Write(content);
    }

    private static string SheetXml(List<object[]> rows)
    {
        var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
        for (int r = 0; r < rows.Count; r++)
        {
            sb.Append($"<row r=\"{r + 1}\">");
            var row = rows[r];
            for (int c = 0; c < row.Length; c++)
            {
                // A null cell is omitted; the next cell's r attribute keeps its column, and the
                // reader pads the gap back as empty text.
                if (row[c] == null) continue;
                string cell = ColumnName(c) + (r + 1).ToString();
                // Only these four types become numeric cells; anything else is written as inline
                // text from ToString.
                if (row[c] is double || row[c] is int || row[c] is float || row[c] is long)
                {
                    double dv = Convert.ToDouble(row[c], Inv);
                    // NaN and infinities are dropped, leaving the cell empty.
                    if (double.IsNaN(dv) || double.IsInfinity(dv)) continue;
                    // "R" keeps enough digits for the double to read back unchanged.
                    sb.Append($"<c r=\"{cell}\"><v>{dv.ToString("R", Inv)}</v></c>");
                }
                else
                    sb.Append($"<c r=\"{cell}\" t=\"inlineStr\"><is><t xml:space=\"preserve\">{System.Security.SecurityElement.Escape(row[c].ToString())}</t></is></c>");
            }
            sb.Append("</row>");
        }
        sb.Append("</sheetData></worksheet>");
        return sb.ToString();
    }

    private static string ColumnName(int c)
    {
        var s = "";
        c += 1;
        while (c > 0)
        {
            // Index 27 becomes 28, remainder 1 gives B, then 1 gives A, so "AB"; index 0 is "A",
            // 25 is "Z" and 26 is "AA", matching ColumnIndex.
            int rem = (c - 1) % 26;
            s = (char)('A' + rem) + s;
            c = (c - 1) / 26;
        }
        return s;
    }
}
