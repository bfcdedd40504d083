/*
 * Lays a table out over PDF sections, one section per page of rows, from a TableDetails whose
 * columns carry a name and their cell values. For each page, ComposeDocument adds a section with
 * the shared header and footer, a table, its columns, a bold header row, and each column's slice
 * of values. Rows are created while writing the first column and filled by the later ones.
 */
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Diagnostic.Common.Documents.PDF.Abstract;
using Diagnostic.Common.Logging;

namespace Diagnostic.Common.Documents.PDF
{
    public class DranoviaTableDocument : DranoviaDocument
    {
        private const int TableWidth = 460;

        public override string ImagePath { get; set; }

        public DranoviaTableDocument(string document, string subject, string author) : base(document, subject, author)
        {
        }

        /// <summary>
        /// Expects a TableDetails and an int rows-per-page as its first two arguments. It returns
        /// without output when there are no arguments, when they are of other types, or when
        /// rowsPerPage is below 1. Unlike the base version, it adds no header-only section.
        /// </summary>
        public override void ComposeDocument(params object[] parameters)
        {
            if(parameters.Length == 0)
            {
                return;
            }

            if(!(parameters[0] is TableDetails tableDetails))
            {
                return;
            }

            if(!(parameters[1] is int rowsPerPage))
            {
                return;
            }

            try
            {
                // An empty TableContent makes First() below throw, and the catch logs it.
                if(rowsPerPage < 1)
                {
                    return;
                }

                // Page count is the longest column divided by rows per page, rounded up, so the
                // leftover rows get a last, shorter page; for example, 25 rows at 10 per page give
                // 3 pages.
                int pageNumber = (tableDetails.TableContent.OrderByDescending(x => x.Elements.Count()).First().Elements.Count() + rowsPerPage - 1) / rowsPerPage;
                int column = tableDetails.TableContent.Count();

                for(int i = 0; i < pageNumber; i++)
                {
                    Section section = Document.AddSection();
                    SetDranoviaHeader(section);
                    SetDranoviaFooter(section);

                    var table = GetTable(section);

                    // Columns must exist before any row is added, because a MigraDoc row takes its
                    // cells from the columns present at that moment. The header row then sits at
                    // index 0.
                    SetColumns(table, tableDetails.TableContent.Count());

                    SetTableHeader(table, tableDetails.TableContent);

                    for(int j = 0; j < column; j++)
                    {
                        ColumnDetails tableContent = tableDetails.TableContent.ElementAt(j);
                        // The last page stops at the end of the column.
                        for(int k = i * rowsPerPage; k < Math.Min(i * rowsPerPage + rowsPerPage, tableContent.Elements.Count()); k++)
                        {
                            var content = tableContent.Elements.ElementAt(k);
                            Row row;
                            // Only the first column adds rows, and later columns write into them.
                            // No column may be longer than the first on a page, or the row lookup
                            // below throws and the catch ends composition.
                            if(j < 1)
                            {
                                row = table.AddRow();
                                row.HeadingFormat = true;
                                row.Format.Alignment = ParagraphAlignment.Left;
                            }
                            else
                            {
                                // The +1 skips the header row. Example: with 10 rows per page,
                                // item 13 on the second page (i = 1) goes to row 13 - 10 + 1 = 4.
                                row = table.Rows[k - i * rowsPerPage + 1];
                            }
                            // A null element throws at ToString and ends composition through the
                            // catch.
                            row.Cells[j].AddParagraph(content.ToString());
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogFile.LogError(MethodBase.GetCurrentMethod().Name, ex.Message, ex);
            }
        }

        private void SetTableHeader(Table table, IEnumerable<ColumnDetails> columns)
        {
            Row headerRow = table.AddRow();

            headerRow.HeadingFormat = true;
            headerRow.Format.Alignment = ParagraphAlignment.Center;
            headerRow.Borders.Bottom.Width = 1;
            headerRow.Format.Font.Bold = true;

            var columnCount = columns.Count();

            for(int i = 0; i < columnCount; i++)
            {
                headerRow.Cells[i].AddParagraph(columns.ElementAt(i).Name);
            }
        }

        private Table GetTable(Section section)
        {
            Table table = section.AddTable();
            table.Style = "Table";
            table.Format.PageBreakBefore = true;
            table.Borders.Width = 0.25;
            table.Format.Alignment = ParagraphAlignment.Left;
            return table;
        }

        /// <summary>
        /// Widths grow with position and total no more than TableWidth: one column takes half of
        /// it, two take a third and two thirds, and three or more share it 1:2:3... (with 3
        /// columns, 76, 153 and 230).
        /// </summary>
        private void SetColumns(Table table, int columnCount)
        {
            for(int i = 0; i < columnCount; i++)
            {
                Column column = table.AddColumn();
                column.Format.Alignment = ParagraphAlignment.Left;
                // Integer arithmetic truncates each width to whole points, so three columns total
                // 459 rather than 460; with no columns nothing is added.
                column.Width = (i + 1) * TableWidth / Math.Max(columnCount + 1, columnCount * (columnCount + 1) / 2);
            }
        }
    }
}
