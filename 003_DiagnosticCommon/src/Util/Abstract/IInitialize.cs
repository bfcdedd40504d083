/*
 * Contract for synchronous setup that takes any arguments and returns an untyped result.
 */
namespace Diagnostic.Common.Util.Abstract
{
    public interface IInitialize
    {
        object Initialize(params object[] parameters);
    }
}
