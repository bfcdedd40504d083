namespace Diagnostic.Common.Strategy.Abstract
{
    /// <summary>
    /// Created to avoid using Import/Export MEF
    /// </summary>
    public interface IGenericStrategy<TReturn>
    {
        /// <summary>
        /// Arguments are untyped, so caller and strategy must agree on their order and types.
        /// </summary>
        TReturn Execute(params object[] parameters);
    }
}
