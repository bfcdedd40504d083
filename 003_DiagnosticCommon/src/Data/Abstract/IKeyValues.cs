/*
 * String-keyed store of untyped values, set and read by key.
 */
namespace Diagnostic.Common.Data.Abstract
{
    public interface IKeyValues
    {
        void SetValue(string key, object value);

        object GetValue(string key);
    }
}
