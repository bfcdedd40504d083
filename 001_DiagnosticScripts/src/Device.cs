using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;

namespace Diagnostic.Scripts
{
    /// <summary>
    /// The device the scripts talk to. The program sets DataService once its data service exists;
    /// every DeviceAttribute reads through it.
    /// </summary>
    public static class Device
    {
        public static IDataService DataService { get; set; }

        /// <summary>
        /// Reads the attribute by name; the protocol result comes back in status, and the value
        /// is null when the read failed.
        /// </summary>
        internal static clsDataContainer ExecuteReadData(string method, string id, ref ProtocolMsgType status)
        {
            if (!DataService.ReadAttribute(id, out clsDataContainer data, out status))
            {
                LogFile.LogWarning(method, "Read of '" + id + "' failed: " + status);
            }

            return data;
        }
    }
}
