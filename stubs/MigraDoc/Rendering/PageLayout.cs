// Part of the MigraDoc replacement (stubs/MigraDoc): the layout that PdfDocumentRenderer uses. It is a
// simple top-down flow: each section starts a page that gets the section's header and footer; text
// frames take their height, tables are drawn row by row as grids (column widths, cell text, borders),
// and a row that does not fit below the last one goes to a new page, after the table's heading rows.
// Paragraphs are wrapped at spaces (a word wider than its area is split) and honour tab stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MigraDoc.Rendering
{
    internal class PageLayout : IDisposable
    {
        /// <summary>Space between a cell's border and its text on the left and right (1.2 mm).</summary>
        private const double CellPadding = 72.0 / 2.54 * 0.12;

        /// <summary>Distance of the tab positions used when no tab stop lies further right (1.25 cm).</summary>
        private const double DefaultTabDistance = 72.0 / 2.54 * 1.25;

        private readonly Document document;
        private readonly PdfDocument pdf;
        private readonly XPdfFontOptions fontOptions;
        private readonly Dictionary<string, XFont> fonts = new Dictionary<string, XFont>();
        private readonly Dictionary<string, XImage> imagesByName = new Dictionary<string, XImage>(StringComparer.Ordinal);

        private Section section;
        private PageSetup setup;
        private XGraphics gfx;
        private double y;
        private double bodyTop;
        private double bodyBottom;

        internal PageLayout(Document document, PdfDocument pdf, XPdfFontOptions fontOptions)
        {
            this.document = document;
            this.pdf = pdf;
            this.fontOptions = fontOptions;
        }

        /// <summary>The images drawn; they stay open until the PDF is saved.</summary>
        internal List<XImage> Images { get; } = new List<XImage>();

        private double PageWidth => setup.PageWidth.Point;

        private double PageHeight => setup.PageHeight.Point;

        private double ContentLeft => setup.LeftMargin.Point;

        private double ContentWidth => PageWidth - setup.LeftMargin.Point - setup.RightMargin.Point;

        internal void Render()
        {
            foreach(Section current in document.Sections.Items)
            {
                section = current;
                setup = current.PageSetup;
                NewPage();

                foreach(object element in current.Elements)
                {
                    switch(element)
                    {
                        case TextFrame frame:
                            Advance(frame.Height.Point);
                            break;
                        case Table table:
                            RenderTable(table);
                            break;
                    }
                }
            }
        }

        public void Dispose()
        {
            gfx?.Dispose();
            gfx = null;
        }

        private void NewPage()
        {
            gfx?.Dispose();
            PdfPage page = pdf.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);
            gfx = XGraphics.FromPdfPage(page);

            double headerBottom = LayOutHeaderFooter(section.Headers.Primary, setup.HeaderDistance.Point, true);
            double footerHeight = LayOutHeaderFooter(section.Footers.Primary, 0, false);
            double footerTop = PageHeight - setup.FooterDistance.Point - footerHeight;
            LayOutHeaderFooter(section.Footers.Primary, footerTop, true);

            bodyTop = Math.Max(setup.TopMargin.Point, headerBottom);
            bodyBottom = Math.Min(PageHeight - setup.BottomMargin.Point, footerTop);
            y = bodyTop;
        }

        /// <summary>Takes vertical room in the body; room that does not fit on this page starts the next.</summary>
        private void Advance(double height)
        {
            if(y + height > bodyBottom && y > bodyTop)
            {
                NewPage();
            }

            y += height;
        }

        /// <summary>Lays out (and draws, if asked) a header or footer from top; returns the bottom of its content.</summary>
        private double LayOutHeaderFooter(HeaderFooter headerFooter, double top, bool draw)
        {
            double current = top;
            ResolvedFormat styleFormat = StyleFormat(headerFooter.StyleName);
            foreach(object element in headerFooter.Elements)
            {
                switch(element)
                {
                    case Paragraph paragraph:
                        ParagraphLayout layout = LayOutParagraph(paragraph, styleFormat, ContentWidth);
                        if(draw)
                        {
                            DrawParagraph(layout, ContentLeft, current);
                        }

                        current += layout.Height;
                        break;
                    case Image image:
                        double height = PlaceImage(image, current, draw);
                        if(image.WrapFormat.Style == WrapStyle.TopBottom)
                        {
                            current += height;
                        }

                        break;
                }
            }

            return current;
        }

        /// <summary>
        /// Places an image at the top of the current line, at the left or right edge of the margins;
        /// returns its height. An image file that does not exist is left out.
        /// </summary>
        private double PlaceImage(Image image, double lineTop, bool draw)
        {
            XImage picture = LoadImage(image.Name);
            if(picture == null)
            {
                return 0;
            }

            double naturalWidth = picture.PointWidth;
            double naturalHeight = picture.PointHeight;
            double height = image.height?.Point ?? naturalHeight;
            double width = image.height.HasValue && image.LockAspectRatio && naturalHeight > 0
                ? height * naturalWidth / naturalHeight
                : naturalWidth;

            if(draw)
            {
                // RelativeHorizontal.Margin: measured within the margins; RelativeVertical.Line: from the line's top.
                double left = image.Left == ShapePosition.Right ? ContentLeft + ContentWidth - width : ContentLeft;
                gfx.DrawImage(picture, left, lineTop, width, height);
            }

            return height;
        }

        private XImage LoadImage(string name)
        {
            if(string.IsNullOrEmpty(name))
            {
                return null;
            }

            if(!imagesByName.TryGetValue(name, out XImage picture))
            {
                string path = name;
                if(!File.Exists(path))
                {
                    // The callers write Windows paths; elsewhere the separator differs.
                    path = name.Replace('\\', Path.DirectorySeparatorChar);
                }

                picture = File.Exists(path) ? XImage.FromFile(path) : null;
                imagesByName.Add(name, picture);
                if(picture != null)
                {
                    Images.Add(picture);
                }
            }

            return picture;
        }

        private void RenderTable(Table table)
        {
            if(table.Columns.Count == 0)
            {
                return;
            }

            ResolvedFormat tableFormat = StyleFormat(table.Style);
            tableFormat.Apply(table.Format);

            List<Row> rows = table.Rows.Items;
            int headingCount = rows.TakeWhile(x => x.HeadingFormat).Count();
            if(headingCount == rows.Count)
            {
                // Nothing follows the heading rows, so there is nothing to repeat them for.
                headingCount = 0;
            }

            List<RowLayout> headingLayouts = new List<RowLayout>();
            for(int i = 0; i < rows.Count; i++)
            {
                RowLayout layout = LayOutRow(table, rows[i], tableFormat);
                if(i < headingCount)
                {
                    headingLayouts.Add(layout);
                }

                if(y + layout.Height > bodyBottom && y > bodyTop)
                {
                    NewPage();
                    double headingHeight = headingLayouts.Sum(x => x.Height);
                    if(i >= headingCount && headingCount > 0 && headingHeight + layout.Height <= bodyBottom - bodyTop)
                    {
                        for(int h = 0; h < headingCount; h++)
                        {
                            DrawRow(table, rows[h], headingLayouts[h]);
                        }
                    }
                }

                // A row taller than a whole page is drawn anyway and runs over the bottom margin.
                DrawRow(table, rows[i], layout);
            }
        }

        private RowLayout LayOutRow(Table table, Row row, ResolvedFormat tableFormat)
        {
            RowLayout layout = new RowLayout();
            for(int c = 0; c < table.Columns.Count; c++)
            {
                Cell cell = row.Cells.Items[c];
                ResolvedFormat format = tableFormat.Clone();
                format.Apply(cell.Column.Format);
                format.Apply(row.Format);

                double innerWidth = Math.Max(cell.Column.Width.Point - 2 * CellPadding, 1);
                List<ParagraphLayout> paragraphs = cell.Paragraphs.Select(x => LayOutParagraph(x, format, innerWidth)).ToList();
                double height = paragraphs.Count > 0 ? paragraphs.Sum(x => x.Height) : GetFont(format.FontName, format.Size, format.Bold).GetHeight();

                layout.Cells.Add(paragraphs);
                layout.Height = Math.Max(layout.Height, height);
            }

            return layout;
        }

        private void DrawRow(Table table, Row row, RowLayout layout)
        {
            double x = ContentLeft;
            for(int c = 0; c < table.Columns.Count; c++)
            {
                double width = table.Columns[c].Width.Point;
                double top = y;
                foreach(ParagraphLayout paragraph in layout.Cells[c])
                {
                    DrawParagraph(paragraph, x + CellPadding, top);
                    top += paragraph.Height;
                }

                DrawBorder(BorderWidth(row.Borders.Top, table.Borders.Top), x, y, x + width, y);
                DrawBorder(BorderWidth(row.Borders.Bottom, table.Borders.Bottom), x, y + layout.Height, x + width, y + layout.Height);
                DrawBorder(BorderWidth(row.Borders.Left, table.Borders.Left), x, y, x, y + layout.Height);
                DrawBorder(BorderWidth(row.Borders.Right, table.Borders.Right), x + width, y, x + width, y + layout.Height);
                x += width;
            }

            y += layout.Height;
        }

        private static double BorderWidth(Border rowBorder, Border tableBorder)
        {
            return (rowBorder.width ?? tableBorder.width ?? 0).Point;
        }

        private void DrawBorder(double width, double x1, double y1, double x2, double y2)
        {
            if(width > 0)
            {
                gfx.DrawLine(new XPen(XColors.Black, width), x1, y1, x2, y2);
            }
        }

        private ResolvedFormat StyleFormat(string styleName)
        {
            ResolvedFormat format = new ResolvedFormat();
            foreach(Style style in document.Styles.Chain(styleName))
            {
                format.Apply(style.ParagraphFormat);
            }

            return format;
        }

        private XFont GetFont(string name, double size, bool bold)
        {
            string key = $"{name}|{size}|{bold}";
            if(!fonts.TryGetValue(key, out XFont font))
            {
                font = new XFont(name, size > 0 ? size : 10, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular, fontOptions);
                fonts.Add(key, font);
            }

            return font;
        }

        private double Measure(string text, XFont font) => gfx.MeasureString(text, font).Width;

        private ParagraphLayout LayOutParagraph(Paragraph paragraph, ResolvedFormat inherited, double width)
        {
            ResolvedFormat format = inherited.Clone();
            format.Apply(paragraph.Format);
            ParagraphBuilder builder = new ParagraphBuilder(this, format, width);

            foreach(TextRun run in paragraph.Runs)
            {
                if(run.IsLineBreak)
                {
                    builder.EndLine(false);
                    continue;
                }

                builder.AddText(run.Text, GetFont(format.FontName, format.Size, run.Bold ?? format.Bold));
            }

            return builder.Finish();
        }

        private void DrawParagraph(ParagraphLayout layout, double left, double top)
        {
            double lineTop = top;
            foreach(Line line in layout.Lines)
            {
                double offset = layout.Alignment == ParagraphAlignment.Center ? Math.Max((layout.Width - line.Width) / 2, 0) : 0;
                double baseline = lineTop + line.Ascent;

                // Neighbouring pieces in the same font are drawn as one string.
                int i = 0;
                while(i < line.Items.Count)
                {
                    LineItem first = line.Items[i];
                    string text = first.Text;
                    double end = first.X + first.Width;
                    int j = i + 1;
                    while(j < line.Items.Count && line.Items[j].Font == first.Font && Math.Abs(line.Items[j].X - end) < 0.01)
                    {
                        text += line.Items[j].Text;
                        end = line.Items[j].X + line.Items[j].Width;
                        j++;
                    }

                    gfx.DrawString(text, first.Font, XBrushes.Black, left + offset + first.X, baseline, XStringFormats.BaseLineLeft);
                    i = j;
                }

                lineTop += line.Height;
            }
        }

        /// <summary>Breaks a paragraph's text into lines that fit its width.</summary>
        private class ParagraphBuilder
        {
            private readonly PageLayout owner;
            private readonly ResolvedFormat format;
            private readonly double width;
            private readonly XFont baseFont;
            private readonly ParagraphLayout layout;
            private Line line = new Line();
            private double x;
            private bool softLineStart;
            private int tabGroupStart = -1;
            private TabStop tabGroupStop;

            internal ParagraphBuilder(PageLayout owner, ResolvedFormat format, double width)
            {
                this.owner = owner;
                this.format = format;
                this.width = width;
                baseFont = owner.GetFont(format.FontName, format.Size, format.Bold);
                layout = new ParagraphLayout { Alignment = format.Alignment, Width = width };
            }

            internal void AddText(string text, XFont font)
            {
                int i = 0;
                while(i < text.Length)
                {
                    char c = text[i];
                    if(c == '\r' || c == '\n')
                    {
                        // "\r\n" is one break.
                        i += c == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
                        EndLine(false);
                    }
                    else if(c == '\t')
                    {
                        Tab();
                        i++;
                    }
                    else if(c == ' ')
                    {
                        int j = i;
                        while(j < text.Length && text[j] == ' ')
                        {
                            j++;
                        }

                        if(!(softLineStart && line.Items.Count == 0))
                        {
                            Add(text.Substring(i, j - i), font, true);
                        }

                        i = j;
                    }
                    else
                    {
                        int j = i;
                        while(j < text.Length && text[j] != ' ' && text[j] != '\t' && text[j] != '\r' && text[j] != '\n')
                        {
                            j++;
                        }

                        AddWord(text.Substring(i, j - i), font);
                        i = j;
                    }
                }
            }

            private void AddWord(string word, XFont font)
            {
                double wordWidth = owner.Measure(word, font);
                if(x + wordWidth > width && line.Items.Any(item => !item.IsSpace))
                {
                    EndLine(true);
                }

                // A word wider than the whole line is split where it stops fitting.
                while(wordWidth > width - x && word.Length > 1)
                {
                    int length = word.Length - 1;
                    while(length > 1 && owner.Measure(word.Substring(0, length), font) > width - x)
                    {
                        length--;
                    }

                    Add(word.Substring(0, length), font, false);
                    EndLine(true);
                    word = word.Substring(length);
                    wordWidth = owner.Measure(word, font);
                }

                Add(word, font, false);
            }

            private void Add(string text, XFont font, bool isSpace)
            {
                double textWidth = owner.Measure(text, font);
                line.Items.Add(new LineItem { Text = text, Font = font, X = x, Width = textWidth, IsSpace = isSpace });
                x += textWidth;
            }

            /// <summary>
            /// Moves to the next tab stop right of the current position (or the next default tab
            /// position); the text up to the next tab or line end is then aligned at the stop.
            /// </summary>
            private void Tab()
            {
                FinishTabGroup();
                TabStop stop = format.TabStops.Where(s => s.Position > x).OrderBy(s => s.Position).FirstOrDefault();
                if(stop == null)
                {
                    x = (Math.Floor(x / DefaultTabDistance) + 1) * DefaultTabDistance;
                    return;
                }

                tabGroupStart = line.Items.Count;
                tabGroupStop = stop;
            }

            private void FinishTabGroup()
            {
                if(tabGroupStart < 0)
                {
                    return;
                }

                List<LineItem> group = line.Items.Skip(tabGroupStart).ToList();
                double start = group.Count > 0 ? group[0].X : x;
                double end = group.Count > 0 ? group[group.Count - 1].X + group[group.Count - 1].Width : x;
                double wanted = tabGroupStop.Alignment == TabAlignment.Right
                    ? tabGroupStop.Position - (end - start)
                    : tabGroupStop.Position - (end - start) / 2;
                double shift = Math.Max(wanted - start, 0);
                foreach(LineItem item in group)
                {
                    item.X += shift;
                }

                x += shift;
                tabGroupStart = -1;
                tabGroupStop = null;
            }

            internal void EndLine(bool soft)
            {
                FinishTabGroup();
                while(line.Items.Count > 0 && line.Items[line.Items.Count - 1].IsSpace)
                {
                    line.Items.RemoveAt(line.Items.Count - 1);
                }

                LineItem last = line.Items.LastOrDefault();
                line.Width = last == null ? 0 : last.X + last.Width;
                IEnumerable<XFont> lineFonts = line.Items.Count > 0 ? line.Items.Select(item => item.Font).Distinct() : new[] { baseFont };
                line.Height = lineFonts.Max(f => f.GetHeight());
                line.Ascent = lineFonts.Max(f => f.Size * f.Metrics.Ascent / f.Metrics.UnitsPerEm);

                layout.Lines.Add(line);
                layout.Height += line.Height;
                line = new Line();
                x = 0;
                softLineStart = soft;
            }

            internal ParagraphLayout Finish()
            {
                if(line.Items.Count > 0 || layout.Lines.Count == 0)
                {
                    EndLine(false);
                }

                return layout;
            }
        }

        /// <summary>A paragraph's format after style, containers and its own Format are merged.</summary>
        private class ResolvedFormat
        {
            internal string FontName = "Arial";
            internal double Size = 10;
            internal bool Bold;
            internal ParagraphAlignment Alignment = ParagraphAlignment.Left;
            internal List<TabStop> TabStops = new List<TabStop>();

            internal void Apply(ParagraphFormat format)
            {
                if(format.Font.name != null)
                {
                    FontName = format.Font.name;
                }

                if(format.Font.size.HasValue)
                {
                    Size = format.Font.size.Value.Point;
                }

                if(format.Font.bold.HasValue)
                {
                    Bold = format.Font.bold.Value;
                }

                if(format.alignment.HasValue)
                {
                    Alignment = format.alignment.Value;
                }

                foreach(TabStop stop in format.TabStops)
                {
                    TabStops.RemoveAll(s => s.Position == stop.Position);
                    TabStops.Add(stop);
                }
            }

            internal ResolvedFormat Clone()
            {
                ResolvedFormat copy = (ResolvedFormat)MemberwiseClone();
                copy.TabStops = new List<TabStop>(TabStops);
                return copy;
            }
        }

        private class ParagraphLayout
        {
            internal readonly List<Line> Lines = new List<Line>();
            internal double Height;
            internal double Width;
            internal ParagraphAlignment Alignment;
        }

        private class Line
        {
            internal readonly List<LineItem> Items = new List<LineItem>();
            internal double Width;
            internal double Height;
            internal double Ascent;
        }

        private class LineItem
        {
            internal string Text;
            internal XFont Font;
            internal double X;
            internal double Width;
            internal bool IsSpace;
        }

        private class RowLayout
        {
            internal readonly List<List<ParagraphLayout>> Cells = new List<List<ParagraphLayout>>();
            internal double Height;
        }
    }
}
