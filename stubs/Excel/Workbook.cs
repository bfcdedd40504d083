// Stand-in for the Excel workbook reader (not served by the package registry here): reads .xlsx sheets
// for real with System.IO.Compression and System.Xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Excel
{
    /// <summary>
    /// Reads the worksheets of an .xlsx workbook (Office Open XML spreadsheet).
    /// </summary>
    public static class Workbook
    {
        private const string DefaultWorkbookPart = "xl/workbook.xml";

        private static readonly Regex EscapedCharacter = new Regex("_x([0-9A-Fa-f]{4})_", RegexOptions.Compiled);

        /// <summary>
        /// Every worksheet of the workbook, in the workbook's tab order; chart sheets are not worksheets
        /// and are left out. A missing file throws FileNotFoundException, a file that another program
        /// holds open for writing throws IOException, a file that is not a workbook throws
        /// InvalidDataException.
        /// </summary>
        public static worksheet[] Worksheets(string path)
        {
            using (var archive = ZipFile.OpenRead(path))
            {
                var workbookPart = FindWorkbookPart(archive);
                var workbookRelations = ReadRelationships(archive, workbookPart);

                var sharedStringsPart = workbookRelations.Values
                    .Where(r => r.Type.EndsWith("/sharedStrings", StringComparison.Ordinal))
                    .Select(r => r.Target)
                    .FirstOrDefault() ?? ResolvePartName(workbookPart, "sharedStrings.xml");
                var sharedStrings = ReadSharedStrings(archive, sharedStringsPart);

                var sheets = new List<worksheet>();
                foreach (var relationId in ReadSheetRelationIds(archive, workbookPart))
                {
                    if (!workbookRelations.TryGetValue(relationId, out var relation) ||
                        !relation.Type.EndsWith("/worksheet", StringComparison.Ordinal))
                    {
                        continue;
                    }
                    var entry = GetEntry(archive, relation.Target)
                        ?? throw new InvalidDataException("The workbook names the worksheet part '" + relation.Target + "', which it does not contain.");
                    using (var stream = entry.Open())
                    {
                        sheets.Add(ReadWorksheet(stream, sharedStrings));
                    }
                }
                return sheets.ToArray();
            }
        }

        private sealed class Relationship
        {
            public string Type;
            public string Target;
        }

        /// <summary>The workbook part that the package's root relationships name, else xl/workbook.xml.</summary>
        private static string FindWorkbookPart(ZipArchive archive)
        {
            var rootRelations = ReadRelationships(archive, "");
            var officeDocument = rootRelations.Values.FirstOrDefault(r => r.Type.EndsWith("/officeDocument", StringComparison.Ordinal));
            var part = officeDocument?.Target ?? DefaultWorkbookPart;
            if (GetEntry(archive, part) == null)
            {
                throw new InvalidDataException("The file is not an .xlsx workbook: it has no workbook part.");
            }
            return part;
        }

        /// <summary>
        /// The relationships of a part (from its _rels/NAME.rels), by id, with targets made into part
        /// names. An empty part name gives the package's root relationships.
        /// </summary>
        private static Dictionary<string, Relationship> ReadRelationships(ZipArchive archive, string partName)
        {
            var folder = GetFolder(partName);
            var fileName = partName.Substring(folder.Length);
            var relationsPart = folder + "_rels/" + fileName + ".rels";

            var relations = new Dictionary<string, Relationship>(StringComparer.Ordinal);
            var entry = GetEntry(archive, relationsPart);
            if (entry == null)
            {
                return relations;
            }

            using (var stream = entry.Open())
            using (var reader = XmlReader.Create(stream, ReaderSettings()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "Relationship")
                    {
                        continue;
                    }
                    var id = reader.GetAttribute("Id");
                    var target = reader.GetAttribute("Target");
                    if (id == null || target == null || string.Equals(reader.GetAttribute("TargetMode"), "External", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    relations[id] = new Relationship
                    {
                        Type = reader.GetAttribute("Type") ?? "",
                        Target = ResolvePartName(partName, target),
                    };
                }
            }
            return relations;
        }

        /// <summary>The relationship ids of the sheets listed in the workbook part, in tab order.</summary>
        private static List<string> ReadSheetRelationIds(ZipArchive archive, string workbookPart)
        {
            var ids = new List<string>();
            using (var stream = GetEntry(archive, workbookPart).Open())
            using (var reader = XmlReader.Create(stream, ReaderSettings()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "sheet")
                    {
                        continue;
                    }
                    // r:id, in the relationships namespace (transitional or strict).
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.LocalName == "id" && reader.NamespaceURI.EndsWith("/relationships", StringComparison.Ordinal))
                        {
                            ids.Add(reader.Value);
                            break;
                        }
                    }
                    reader.MoveToElement();
                }
            }
            return ids;
        }

        /// <summary>The shared string table (each si item's text, rich text runs joined); empty when absent.</summary>
        private static List<string> ReadSharedStrings(ZipArchive archive, string partName)
        {
            var strings = new List<string>();
            var entry = GetEntry(archive, partName);
            if (entry == null)
            {
                return strings;
            }

            using (var stream = entry.Open())
            using (var reader = XmlReader.Create(stream, ReaderSettings()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "si")
                    {
                        strings.Add(ReadStringItem(reader));
                    }
                }
            }
            return strings;
        }

        /// <summary>
        /// Reads a string item (si, or a cell's is) from its start tag to its end tag: the text of
        /// its t elements, leaving out phonetic runs (rPh).
        /// </summary>
        private static string ReadStringItem(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return "";
            }

            var text = new StringBuilder();
            var depth = reader.Depth;
            var phoneticDepth = -1;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Depth == phoneticDepth)
                    {
                        phoneticDepth = -1;
                    }
                    continue;
                }
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (reader.LocalName == "rPh" && phoneticDepth < 0 && !reader.IsEmptyElement)
                {
                    phoneticDepth = reader.Depth;
                }
                else if (reader.LocalName == "t" && phoneticDepth < 0 && !reader.IsEmptyElement)
                {
                    text.Append(ReadElementText(reader));
                }
            }
            return Unescape(text.ToString());
        }

        /// <summary>
        /// Reads one sheet. Row "r" and cell "r" references (such as "C7") give the positions: row 1
        /// is Rows[0] and column A is Cells[0]. Rows run up to the last row that holds a value, and
        /// every row has as many cells as the widest row holds; a position without a value is null.
        /// </summary>
        private static worksheet ReadWorksheet(Stream stream, List<string> sharedStrings)
        {
            var cellsByRow = new Dictionary<int, List<KeyValuePair<int, Cell>>>();
            var rowCount = 0;
            var columnCount = 0;

            using (var reader = XmlReader.Create(stream, ReaderSettings()))
            {
                var rowNumber = 0;
                var columnNumber = 0;
                var sheetDataDepth = -1;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == sheetDataDepth)
                    {
                        sheetDataDepth = -1;
                    }
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (reader.LocalName == "sheetData")
                    {
                        sheetDataDepth = reader.IsEmptyElement ? -1 : reader.Depth;
                    }
                    else if (sheetDataDepth < 0)
                    {
                        continue;
                    }
                    else if (reader.LocalName == "row")
                    {
                        rowNumber = int.TryParse(reader.GetAttribute("r"), NumberStyles.None, CultureInfo.InvariantCulture, out var r) ? r : rowNumber + 1;
                        columnNumber = 0;
                    }
                    else if (reader.LocalName == "c")
                    {
                        var reference = reader.GetAttribute("r");
                        if (reference != null && TryParseCellReference(reference, out var referenceRow, out var referenceColumn))
                        {
                            if (referenceRow > 0)
                            {
                                rowNumber = referenceRow;
                            }
                            columnNumber = referenceColumn;
                        }
                        else
                        {
                            columnNumber++;
                        }
                        if (rowNumber == 0)
                        {
                            rowNumber = 1;
                        }

                        var cell = ReadCell(reader, sharedStrings);
                        if (cell == null)
                        {
                            continue;
                        }
                        if (!cellsByRow.TryGetValue(rowNumber, out var rowCells))
                        {
                            rowCells = new List<KeyValuePair<int, Cell>>();
                            cellsByRow.Add(rowNumber, rowCells);
                        }
                        rowCells.Add(new KeyValuePair<int, Cell>(columnNumber, cell));
                        rowCount = Math.Max(rowCount, rowNumber);
                        columnCount = Math.Max(columnCount, columnNumber);
                    }
                }
            }

            var rows = new Row[rowCount];
            for (var i = 0; i < rowCount; i++)
            {
                var cells = new Cell[columnCount];
                if (cellsByRow.TryGetValue(i + 1, out var rowCells))
                {
                    foreach (var pair in rowCells)
                    {
                        cells[pair.Key - 1] = pair.Value;
                    }
                }
                rows[i] = new Row(cells);
            }
            return new worksheet(rows);
        }

        /// <summary>
        /// Reads a c element, leaving the reader on it or inside it. Returns null for a cell without
        /// a value (only formatting).
        /// </summary>
        private static Cell ReadCell(XmlReader reader, List<string> sharedStrings)
        {
            var type = reader.GetAttribute("t") ?? "n";
            if (reader.IsEmptyElement)
            {
                return null;
            }

            string value = null;
            string inlineText = null;
            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (reader.LocalName == "v")
                {
                    value = reader.IsEmptyElement ? "" : ReadElementText(reader);
                }
                else if (reader.LocalName == "is")
                {
                    inlineText = ReadStringItem(reader);
                }
            }

            switch (type)
            {
                case "inlineStr":
                    return inlineText == null ? null : new Cell(inlineText, false);
                case "s":
                    if (value == null)
                    {
                        return null;
                    }
                    if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var index) || index >= sharedStrings.Count)
                    {
                        throw new InvalidDataException("A cell refers to shared string '" + value + "', which the workbook does not hold.");
                    }
                    return new Cell(sharedStrings[index], false);
                case "b":
                    return value == null ? null : new Cell(value.Trim() == "1" ? "TRUE" : "FALSE", false);
                case "n":
                    if (value == null)
                    {
                        return null;
                    }
                    // Numbers are stored in invariant form; Text is the shortest form that gives the
                    // same number back (so "0.10000000000000001" reads as "0.1").
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    {
                        return new Cell(number.ToString(CultureInfo.InvariantCulture), true);
                    }
                    return new Cell(value, false);
                default:
                    // "str" (a formula's text result), "e" (an error such as #N/A) and "d" (an ISO
                    // date) are shown as stored.
                    return value == null ? null : new Cell(type == "str" ? Unescape(value) : value, false);
            }
        }

        /// <summary>Splits a reference such as "C7" into row 7 and column 3; a reference of letters only gives row 0.</summary>
        private static bool TryParseCellReference(string reference, out int row, out int column)
        {
            row = 0;
            column = 0;
            var i = 0;
            while (i < reference.Length && char.IsAsciiLetter(reference[i]))
            {
                column = column * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
                i++;
            }
            if (column == 0)
            {
                return false;
            }
            if (i == reference.Length)
            {
                return true;
            }
            return int.TryParse(reference.Substring(i), NumberStyles.None, CultureInfo.InvariantCulture, out row);
        }

        private static string ReadElementText(XmlReader reader)
        {
            var text = new StringBuilder();
            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA ||
                    reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace)
                {
                    text.Append(reader.Value);
                }
            }
            return text.ToString();
        }

        /// <summary>Turns the spreadsheet escapes "_xHHHH_" (used for control characters) back into characters.</summary>
        private static string Unescape(string text)
        {
            if (text.IndexOf("_x", StringComparison.Ordinal) < 0)
            {
                return text;
            }
            return EscapedCharacter.Replace(text, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToString());
        }

        /// <summary>A relationship target made into a part name: relative to the source part's folder, or from the package root when it starts with "/".</summary>
        private static string ResolvePartName(string sourcePart, string target)
        {
            var path = target.Replace('\\', '/');
            path = path.StartsWith("/", StringComparison.Ordinal) ? path.Substring(1) : GetFolder(sourcePart) + path;

            var segments = new List<string>();
            foreach (var segment in path.Split('/'))
            {
                if (segment == "..")
                {
                    if (segments.Count > 0)
                    {
                        segments.RemoveAt(segments.Count - 1);
                    }
                }
                else if (segment != "." && segment.Length > 0)
                {
                    segments.Add(segment);
                }
            }
            return string.Join("/", segments);
        }

        private static string GetFolder(string partName)
        {
            var slash = partName.LastIndexOf('/');
            return slash < 0 ? "" : partName.Substring(0, slash + 1);
        }

        /// <summary>A package part by name; part names are compared without regard to case.</summary>
        private static ZipArchiveEntry GetEntry(ZipArchive archive, string partName)
        {
            return archive.GetEntry(partName)
                ?? archive.Entries.FirstOrDefault(e => string.Equals(e.FullName.TrimStart('/'), partName, StringComparison.OrdinalIgnoreCase));
        }

        private static XmlReaderSettings ReaderSettings()
        {
            return new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
            };
        }
    }

    /// <summary>One worksheet: its rows from the first row on.</summary>
#pragma warning disable CS8981 // the lower-case name is the one the callers use
    public sealed class worksheet
    {
        internal worksheet(Row[] rows)
        {
            Rows = rows;
        }

        /// <summary>Rows[0] is the sheet's row 1. Rows without values keep their place (all cells null).</summary>
        public Row[] Rows { get; }
    }
#pragma warning restore CS8981

    /// <summary>One row of a worksheet.</summary>
    public sealed class Row
    {
        internal Row(Cell[] cells)
        {
            Cells = cells;
        }

        /// <summary>Cells[0] is column A. Every row of a sheet has the same length; a cell without a value is null.</summary>
        public Cell[] Cells { get; }
    }

    /// <summary>One cell that holds a value.</summary>
    public sealed class Cell
    {
        internal Cell(string text, bool isAmount)
        {
            Text = text;
            IsAmount = isAmount;
        }

        /// <summary>
        /// The value as text: strings as written, numbers in invariant form, booleans as TRUE or
        /// FALSE, errors as shown (such as #N/A).
        /// </summary>
        public string Text { get; }

        /// <summary>True when the cell holds a number.</summary>
        public bool IsAmount { get; }
    }
}
