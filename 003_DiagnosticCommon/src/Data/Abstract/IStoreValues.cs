/*
 * Exposes a read-only Section name for stored values.
 */
namespace Diagnostic.Common.Data.Abstract
{
    public interface IStoreValues
    {
        string Section { get; }
    }
}
