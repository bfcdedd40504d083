/*
 * Supplies DynamicData source lists, either directly or looked up by a key.
 */
using DynamicData;

namespace Diagnostic.Common.Services.Abstract
{
    public interface IDataProvider<T>
    {
        ISourceList<T> Source();
    }

    public interface IDataProvider<in TKey, T>
    {
        ISourceList<T> Source(TKey key);
    }
}
