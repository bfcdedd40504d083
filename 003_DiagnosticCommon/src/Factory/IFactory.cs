/*
 * Creates TInstance objects from untyped parameters; out allows covariant assignment.
 */
namespace Diagnostic.Common.Factory

{
    public interface IFactory<out TInstance>
    {
        TInstance GetInstance(params object[] parameters);
    }
}
