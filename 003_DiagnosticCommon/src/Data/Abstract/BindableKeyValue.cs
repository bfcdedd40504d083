using System.Reflection;
using Prism.Mvvm;

namespace Diagnostic.Common.Data.Abstract
{
    /// <summary>
    /// Bindable object whose public properties can also be set and read by name, so a service can
    /// fill a view model's property from an attribute without knowing its type. Setting goes
    /// through the property's setter, which raises the change notification.
    /// </summary>
    public abstract class BindableKeyValue : BindableBase, IKeyValues
    {
        /// <summary>
        /// The key is the property name, matched exactly. An unknown or read-only key throws
        /// ArgumentException.
        /// </summary>
        public void SetValue(string key, object value)
        {
            PropertyInfo property = this.GetType().GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
            if (property == null || !property.CanWrite)
            {
                throw new System.ArgumentException($"{this.GetType().Name} has no writable property '{key}'", nameof(key));
            }
            property.SetValue(this, value);
        }

        /// <summary>
        /// The property's value, or null when there is no property of that name.
        /// </summary>
        public object GetValue(string key)
        {
            return this.GetType().GetProperty(key, BindingFlags.Instance | BindingFlags.Public)?.GetValue(this);
        }
    }
}
