/*
 * Base for PDF reports built with MigraDoc and rendered with PdfSharp. It creates the document
 * with title, subject and author and defines base styles. Each section gets a header with a logo,
 * title, author and date, and a footer with a number. Subclasses supply ImagePath and override
 * ComposeDocument to add sections; Export then renders and saves the result.
 */
using System;
using System.IO;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using PdfSharp.Pdf;
using Paragraph = MigraDoc.DocumentObjectModel.Paragraph;
using Table = MigraDoc.DocumentObjectModel.Tables.Table;

namespace Diagnostic.Common.Documents.PDF.Abstract
{
    public abstract class DranoviaDocument
    {
        protected Document Document;

        public abstract string ImagePath { get; set; }

        protected DranoviaDocument() : this("New Document", "New Subject", string.Empty)
        {
        }

        protected DranoviaDocument(string title, string subject, string author)
        {
            Document = new Document
            {
                Info =
                {
                    Title = title,
                    Subject = subject,
                    Author = author
                }
            };
            // DefineStyles is virtual and runs inside the base constructor, so an override
            // executes before the derived constructor body and cannot depend on fields set there.
            DefineStyles();
        }

        public virtual void ComposeDocument(params object[] parameters)
        {
            Section section = Document.AddSection();

            SetDranoviaHeader(section);
            SetDranoviaFooter(section);
        }

        public void Export(string path)
        {
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true, PdfFontEmbedding.Always)
            {
                Document = Document
            };

            pdfRenderer.RenderDocument();
            // The timestamp has minute resolution with a 12-hour hh and no AM/PM. Two exports of
            // one title in the same minute therefore get the same file name.
            pdfRenderer.Save(Path.Combine(path, $"{Document.Info.Title} {DateTime.Now:MM-dd-yy_hh-mm}.pdf"));
        }

        protected virtual void SetDranoviaHeader(Section section, params object[] parameters)
        {
            // ImagePath must be set before a section is composed, since the logo is loaded from it
            // here.
            Image image = section.Headers.Primary.AddImage(@ImagePath);
            image.Height = "1 cm";
            image.LockAspectRatio = true;
            image.RelativeVertical = RelativeVertical.Line;
            image.RelativeHorizontal = RelativeHorizontal.Margin;
            image.Top = ShapePosition.Top;
            image.Left = ShapePosition.Right;
            // WrapStyle.Through lets the header text run beneath the logo rather than being pushed
            // aside.
            image.WrapFormat.Style = WrapStyle.Through;

            Paragraph paragraph = section.Headers.Primary.AddParagraph();
            paragraph.Format.Font.Size = 8;
            paragraph.AddFormattedText("Document:", TextFormat.Bold);
            paragraph.AddText(" " + Document.Info.Title);
            paragraph.AddLineBreak();

            paragraph.AddFormattedText("Author:", TextFormat.Bold);
            paragraph.AddText(" " + Document.Info.Author);
            paragraph.AddLineBreak();

            paragraph.AddFormattedText("Date:", TextFormat.Bold);
            paragraph.AddText(" " + DateTime.Now.ToString("D"));

            // An empty 50-point text frame at the start of the section body keeps the content
            // clear of the header.
            section.AddTextFrame().Height = 50;
        }

        protected virtual void SetDranoviaFooter(Section section, params object[] parameters)
        {
            Paragraph paragraph = section.Footers.Primary.AddParagraph();
            paragraph.Format.Font.Size = 8;
            paragraph.AddFormattedText("Page: ", TextFormat.Bold);
            // Prints the section's 1-based position, which matches the page only while each
            // section fits on one page.
            paragraph.AddText($"{Document.Sections.IndexOf(section) + 1}");
        }

        protected virtual void DefineStyles()
        {
            Style style = Document.Styles["Normal"];
            style.Font.Name = "Verdana";
            style.Font.Size = 10;

            Document.Styles["Header"].ParagraphFormat.AddTabStop("16cm", TabAlignment.Right);
            Document.Styles["Footer"].ParagraphFormat.AddTabStop("8cm", TabAlignment.Center);
        }
    }
}
