/*
 * Observer that also reports a category, extending INotified.
 */
namespace Diagnostic.Common.Observer.Abstract
{
    public interface ICategorizedNotified<out TCategory, in TParam> : INotified<TParam>
    {
        TCategory Category { get; }
    }
}
