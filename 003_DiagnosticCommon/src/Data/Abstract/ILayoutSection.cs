/*
 * Named layout section exposing its details, a Layout strategy and the Layouts collection of
 * strategies.
 */
using System.Collections.Generic;

namespace Diagnostic.Common.Data.Abstract
{
    public interface ILayoutSection
    {
        string Name { get; }

        clsIDList Details { get; }

        ILayoutStrategy Layout { get; }

        ICollection<ILayoutStrategy> Layouts { get; }
    }
}
