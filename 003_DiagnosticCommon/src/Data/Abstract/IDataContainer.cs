/*
 * Container exposing its data attributes as the Values collection.
 */
using System.Collections.Generic;

namespace Diagnostic.Common.Data.Abstract
{
    public interface IDataContainer
    {
        ICollection<IDataAttribute> Values { get; }
    }
}
