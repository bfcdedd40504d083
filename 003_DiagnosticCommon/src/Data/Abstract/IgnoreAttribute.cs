using System;

namespace Diagnostic.Common.Data.Abstract
{
    /// <summary>
    /// Marks a property of an IStoreValues object that is not saved to or loaded from the
    /// settings file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreAttribute : Attribute
    {
    }
}
