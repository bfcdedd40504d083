// Replaces MigraDoc.DocumentObjectModel.Document, DocumentInfo and Sections (MigraDoc 1.5x API):
// the root of a document model that PdfDocumentRenderer (stubs/MigraDoc/Rendering) lays out.
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    public class Document
    {
        public Document()
        {
            Info = new DocumentInfo();
            Sections = new Sections();
            Styles = new Styles();
        }

        /// <summary>Title, subject and author; they go into the PDF's document information.</summary>
        public DocumentInfo Info { get; }

        public Sections Sections { get; }

        public Styles Styles { get; }

        /// <summary>Adds a section; each section starts on a new page.</summary>
        public Section AddSection()
        {
            Section section = new Section(this);
            Sections.Items.Add(section);
            return section;
        }
    }

    public class DocumentInfo
    {
        public string Title { get; set; }

        public string Subject { get; set; }

        public string Author { get; set; }
    }

    public class Sections
    {
        internal readonly List<Section> Items = new List<Section>();

        /// <summary>The zero-based position of the section, or -1 when it is not in this document.</summary>
        public int IndexOf(Section section) => Items.IndexOf(section);
    }
}
