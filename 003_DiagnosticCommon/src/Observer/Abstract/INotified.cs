/*
 * Observer contract that receives a state value through Update.
 */
namespace Diagnostic.Common.Observer.Abstract
{
    public interface INotified<in TParam>
    {
        void Update(TParam state);
    }
}
