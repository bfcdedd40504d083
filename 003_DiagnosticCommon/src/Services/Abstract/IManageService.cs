/*
 * Adds, removes and clears TData items; contravariant in TData.
 */
namespace Diagnostic.Common.Services.Abstract
{
    public interface IManageService<in TData>
    {
        void Add(TData data);

        void Remove(TData data);

        void Clear();
    }
}
