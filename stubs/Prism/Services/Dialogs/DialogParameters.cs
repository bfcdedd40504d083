// Stand-in for Prism's DialogParameters (the Prism library is not served by the package registry here): only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Ordered key/value list, filled with a collection initializer: new DialogParameters { { "key", value } }.
    /// </summary>
    public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value)
        {
            entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return entries.Exists(entry => entry.Key == key);
        }

        /// <summary>
        /// The first value stored under key. A value of another type is converted when it can be:
        /// an enum from its name or number, or an IConvertible such as "12" to int.
        /// </summary>
        public T GetValue<T>(string key)
        {
            var index = entries.FindIndex(entry => entry.Key == key);
            return index < 0 ? default : Convert<T>(entries[index].Value);
        }

        private static T Convert<T>(object value)
        {
            if (value == null)
            {
                return default;
            }

            if (value is T typed)
            {
                return typed;
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return value is string text
                    ? (T)Enum.Parse(type, text, true)
                    : (T)Enum.ToObject(type, value);
            }

            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
