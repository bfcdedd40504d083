/*
 * Editable attribute with an untyped input value and a unit, plus asynchronous reads and writes of
 * the value.
 */
using System.Threading.Tasks;

namespace Diagnostic.Common.Data.Abstract
{
    public interface IInputDataDisplay : IDataAttribute
    {
        object InputValue { get; set; }

        string Unit { get; set; }

        Task ReadValue();

        Task WriteValue();
    }
}
