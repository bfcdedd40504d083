/*
 * Setting key names as string constants, each equal to its member name; they cover the update
 * retry count and folder, and contact details.
 */
namespace Diagnostic.Common.Constants
{
    public static class Settings
    {
        public const string UpdateRetryCount = "UpdateRetryCount";
        public const string UpdatesFolder = "UpdatesFolder";
        public const string Company = "Company";
        public const string Website = "Website";
        public const string Phone = "Phone";
        public const string Address = "Address";
    }
}
