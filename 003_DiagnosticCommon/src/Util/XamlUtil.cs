using System.Windows;

namespace Diagnostic.Common.Util
{
    /// <summary>
    /// Access to the application's XAML resources (theme brushes and the like).
    /// </summary>
    public static class XamlUtil
    {
        /// <summary>
        /// Looks the key up in the application resources (merged dictionaries included); throws
        /// ResourceReferenceKeyNotFoundException when no resource has that key.
        /// </summary>
        public static T FindResource<T>(string key) where T : class
        {
            return (T)Application.Current.FindResource(key);
        }
    }
}
