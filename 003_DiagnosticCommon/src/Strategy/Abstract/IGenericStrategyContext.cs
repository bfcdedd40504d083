/*
 * Contract for a holder whose current strategy, returning TReturn, can be swapped at run time
 * along with extra arguments.
 */
namespace Diagnostic.Common.Strategy.Abstract
{
    public interface IGenericStrategyContext<TReturn>
    {
        IGenericStrategy<TReturn> Strategy { get; }

        /// <summary>
        /// Update the Generic Strategy
        /// </summary>
        void UpdateSrategy(IGenericStrategy<TReturn> strategy, params object[] parameters);
    }
}
