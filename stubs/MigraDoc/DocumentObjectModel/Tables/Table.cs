// Replaces MigraDoc.DocumentObjectModel.Tables.Table, Column, Row, Rows, Cell and Cells (MigraDoc 1.5x
// API): a grid of cells with fixed column widths. A cell paragraph takes its format from the table's
// style, then the table's, column's and row's Format, then its own.
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel.Tables
{
    public class Table
    {
        internal readonly List<Column> Columns = new List<Column>();

        public Table()
        {
            Format = new ParagraphFormat();
            Borders = new Borders();
            Rows = new Rows();
        }

        /// <summary>The name of the style of the cells' paragraphs; "Normal" when unset or unknown.</summary>
        public string Style { get; set; }

        public ParagraphFormat Format { get; }

        public Borders Borders { get; }

        public Rows Rows { get; }

        /// <summary>Adds a column on the right; rows that already exist get a cell for it.</summary>
        public Column AddColumn()
        {
            Column column = new Column();
            Columns.Add(column);
            foreach(Row row in Rows.Items)
            {
                row.Cells.Items.Add(new Cell(column));
            }

            return column;
        }

        /// <summary>Adds a row at the bottom with one empty cell per column.</summary>
        public Row AddRow()
        {
            Row row = new Row();
            foreach(Column column in Columns)
            {
                row.Cells.Items.Add(new Cell(column));
            }

            Rows.Items.Add(row);
            return row;
        }
    }

    public class Column
    {
        internal Column()
        {
            Format = new ParagraphFormat();
        }

        public ParagraphFormat Format { get; }

        public Unit Width { get; set; } = "2.5cm";
    }

    public class Row
    {
        internal Row()
        {
            Format = new ParagraphFormat();
            Borders = new Borders();
            Cells = new Cells();
        }

        /// <summary>
        /// The rows at the top of the table that have this set are repeated at the top of each page
        /// the table continues on (not when every row has it).
        /// </summary>
        public bool HeadingFormat { get; set; }

        public ParagraphFormat Format { get; }

        public Borders Borders { get; }

        public Cells Cells { get; }
    }

    public class Rows
    {
        internal readonly List<Row> Items = new List<Row>();

        internal Rows()
        {
        }

        public Row this[int index] => Items[index];
    }

    public class Cells
    {
        internal readonly List<Cell> Items = new List<Cell>();

        internal Cells()
        {
        }

        public Cell this[int index] => Items[index];
    }

    public class Cell
    {
        internal readonly List<Paragraph> Paragraphs = new List<Paragraph>();

        internal Cell(Column column)
        {
            Column = column;
        }

        internal Column Column { get; }

        public Paragraph AddParagraph(string text)
        {
            Paragraph paragraph = new Paragraph();
            paragraph.AddText(text);
            Paragraphs.Add(paragraph);
            return paragraph;
        }
    }
}
