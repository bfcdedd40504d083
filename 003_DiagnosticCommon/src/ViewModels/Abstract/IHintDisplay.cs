/*
 * Read-only pairing of a hint's text with its HintType category.
 */
using Diagnostic.Common.Constants;

namespace Diagnostic.Common.ViewModels.Abstract
{
    public interface IHintDisplay
    {
        string Hint { get; }

        HintType Type { get; }
    }
}
