// Replaces MigraDoc.DocumentObjectModel.Section, HeadersFooters and HeaderFooter (MigraDoc 1.5x API):
// a run of pages with its own page header and footer and a body of text frames and tables.
using System.Collections.Generic;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;

namespace MigraDoc.DocumentObjectModel
{
    public class Section
    {
        internal Section(Document document)
        {
            Document = document;
            Headers = new HeadersFooters(StyleNames.Header);
            Footers = new HeadersFooters(StyleNames.Footer);
            PageSetup = new PageSetup();
        }

        internal Document Document { get; }

        /// <summary>Body elements in order: TextFrame and Table.</summary>
        internal readonly List<object> Elements = new List<object>();

        internal PageSetup PageSetup { get; }

        public HeadersFooters Headers { get; }

        public HeadersFooters Footers { get; }

        public TextFrame AddTextFrame()
        {
            TextFrame frame = new TextFrame();
            Elements.Add(frame);
            return frame;
        }

        public Table AddTable()
        {
            Table table = new Table();
            Elements.Add(table);
            return table;
        }
    }

    public class HeadersFooters
    {
        internal HeadersFooters(string styleName)
        {
            Primary = new HeaderFooter(styleName);
        }

        /// <summary>The header or footer drawn on every page of the section.</summary>
        public HeaderFooter Primary { get; }
    }

    public class HeaderFooter
    {
        internal HeaderFooter(string styleName)
        {
            StyleName = styleName;
        }

        /// <summary>"Header" or "Footer": the style its paragraphs start from.</summary>
        internal string StyleName { get; }

        /// <summary>Elements in order: Paragraph and Image.</summary>
        internal readonly List<object> Elements = new List<object>();

        public Paragraph AddParagraph()
        {
            Paragraph paragraph = new Paragraph();
            Elements.Add(paragraph);
            return paragraph;
        }

        /// <summary>The file is read when the document is rendered.</summary>
        public Image AddImage(string fileName)
        {
            Image image = new Image(fileName);
            Elements.Add(image);
            return image;
        }
    }

    /// <summary>Page size and margins of a section: A4 portrait.</summary>
    internal class PageSetup
    {
        internal Unit PageWidth { get; set; } = "21cm";
        internal Unit PageHeight { get; set; } = "29.7cm";
        internal Unit TopMargin { get; set; } = "2.5cm";
        internal Unit BottomMargin { get; set; } = "2cm";
        internal Unit LeftMargin { get; set; } = "2.5cm";
        internal Unit RightMargin { get; set; } = "2.5cm";

        /// <summary>From the top edge of the page to the top of the header.</summary>
        internal Unit HeaderDistance { get; set; } = "1.25cm";

        /// <summary>From the bottom edge of the page to the bottom of the footer.</summary>
        internal Unit FooterDistance { get; set; } = "1.25cm";
    }
}
