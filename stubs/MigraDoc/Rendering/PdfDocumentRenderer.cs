// Replaces MigraDoc.Rendering.PdfDocumentRenderer (MigraDoc 1.5x API): lays out a Document
// (stubs/MigraDoc/DocumentObjectModel) into the pages of a PDFsharp 6 PdfDocument and saves it.
using System;
using System.Collections.Generic;
using MigraDoc.DocumentObjectModel;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MigraDoc.Rendering
{
    public class PdfDocumentRenderer
    {
        private readonly XPdfFontOptions fontOptions;
        private PdfDocument pdfDocument;
        private List<XImage> images;

        /// <param name="unicode">True: text is written with Unicode encoding; false: with WinAnsi.</param>
        /// <param name="fontEmbedding">How the fonts go into the PDF.</param>
        public PdfDocumentRenderer(bool unicode, PdfFontEmbedding fontEmbedding)
        {
            fontOptions = new XPdfFontOptions(unicode ? PdfFontEncoding.Unicode : PdfFontEncoding.WinAnsi, fontEmbedding);
        }

        public Document Document { get; set; }

        /// <summary>Lays out every section of Document into a new PDF, each section from a new page.</summary>
        public void RenderDocument()
        {
            if(Document == null)
            {
                throw new InvalidOperationException("The renderer has no document.");
            }

            SystemFontResolver.Install();

            PdfDocument pdf = new PdfDocument();
            pdf.Info.Title = Document.Info.Title ?? string.Empty;
            pdf.Info.Subject = Document.Info.Subject ?? string.Empty;
            pdf.Info.Author = Document.Info.Author ?? string.Empty;

            using(PageLayout layout = new PageLayout(Document, pdf, fontOptions))
            {
                layout.Render();
                images = layout.Images;
            }

            pdfDocument = pdf;
        }

        /// <summary>Writes the rendered PDF (rendering it first if that has not been done); an existing file is overwritten.</summary>
        public void Save(string path)
        {
            if(pdfDocument == null)
            {
                RenderDocument();
            }

            try
            {
                pdfDocument.Save(path);
            }
            finally
            {
                foreach(XImage image in images)
                {
                    image.Dispose();
                }

                images.Clear();
            }
        }
    }
}
