/*
 * Single or Multiple script file mode; Single is 0 and the default.
 */
namespace Diagnostic.Common.Constants
{
    public enum ScriptFileMode
    {
        Single,
        Multiple
    }
}
