/*
 * Layout strategy that also returns an untyped layout asynchronously, exposes a default display
 * value and raises OnLayoutUpdated with a parameter array.
 */
using System;
using System.Threading.Tasks;

namespace Diagnostic.Common.Data.Abstract
{
    public interface IProfileLayoutStrategy : ILayoutStrategy
    {
        event EventHandler<object[]> OnLayoutUpdated;

        IDataDisplay DefaultValue { get; }

        Task<object> GetLayout(params object[] parameters);
    }
}
