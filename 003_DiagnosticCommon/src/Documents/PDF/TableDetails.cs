/*
 * Carries a table's named columns of values for DranoviaTableDocument, which re-enumerates them
 * with Count and ElementAt, so lists or arrays avoid re-running lazy sequences.
 */
using System.Collections.Generic;

namespace Diagnostic.Common.Documents.PDF
{
    public class TableDetails
    {
        public IEnumerable<ColumnDetails> TableContent { get; set; }

        public TableDetails()
        {
        }

        public TableDetails(params ColumnDetails[] columns)
        {
            TableContent = columns;
        }
    }

    public class ColumnDetails
    {
        public string Name { get; set; }
        public IEnumerable<object> Elements { get; set; }
    }
}
