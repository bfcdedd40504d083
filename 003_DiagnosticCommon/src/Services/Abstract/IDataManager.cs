/*
 * Loader that also adds and removes data with untyped parameters, clears it and saves
 * asynchronously.
 */
namespace Diagnostic.Common.Services.Abstract
{
    public interface IDataManager : Loading.ILoader
    {
        void Add(params object[] parameters);

        void Remove(params object[] parameters);

        System.Threading.Tasks.Task Save(params object[] parameters);

        void Clear();
    }
}
