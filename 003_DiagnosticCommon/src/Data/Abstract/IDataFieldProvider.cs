/*
 * Supplies the available DataField entries as an enumerable.
 */
using System.Collections.Generic;

namespace Diagnostic.Common.Data.Abstract
{
    public interface IDataFieldProvider
    {
        IEnumerable<DataField> AvailableDataFields { get; }
    }
}
