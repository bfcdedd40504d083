using System.IO;
using System.Linq;
using Diagnostic.Common.Documents.PDF;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Diagnostic.Tests
{
    public class TableDocumentTests
    {
        /// <summary>
        /// A table whose rows are not a multiple of the rows per page keeps its leftover rows on a
        /// last page, and one shorter than a page still gives a page that is saved.
        /// </summary>
        [Theory]
        [InlineData(25, 10, 3)]
        [InlineData(5, 10, 1)]
        public void TablePagesRoundUp(int rows, int rowsPerPage, int pages)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var document = new DranoviaTableDocument("Attributes document", "SDT", "tester")
            {
                ImagePath = @"Resources\dranovia-logo-2-black.png"
            };
            object[] names = Enumerable.Range(0, rows).Select(x => (object)$"attribute{x}").ToArray();
            object[] values = Enumerable.Range(0, rows).Select(x => (object)x).ToArray();

            document.ComposeDocument(new TableDetails(
                new ColumnDetails {Name = "Attribute", Elements = names},
                new ColumnDetails {Name = "Value", Elements = values}), rowsPerPage);
            document.Export(folder);

            try
            {
                string file = Directory.GetFiles(folder, "*.pdf").Single();
                using var pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import);
                Assert.Equal(pages, pdf.PageCount);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
