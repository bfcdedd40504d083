using System;

namespace Diagnostic.Common.Constants.Attribute
{
    /// <summary>
    /// Marks an enum whose values are protocol bytes and are shown in hex. Value is the optional
    /// flag given with the attribute; false when it is left out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class ToHexAttribute : System.Attribute
    {
        public bool Value { get; }

        public ToHexAttribute(bool value = false)
        {
            Value = value;
        }
    }
}
