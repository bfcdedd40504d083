/*
 * Add and Remove are settable handler properties, not events, so assigning one replaces the
 * previous handler.
 */
using System;

namespace Diagnostic.Common.Data.Abstract
{
    public interface INotifyOperation
    {
        EventHandler Add { get; set; }

        EventHandler Remove { get; set; }
    }
}
