using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;

namespace Diagnostic.Common.Util.Abstract
{
    public interface IResourceUtil
    {
        void IndicateReady();

        /// <summary>
        /// This method is used to escape the back slash in the folder path
        /// </summary>
        string FormatFolderPath(string folder);

        /// <summary>
        /// This method is used to load a file and show the results in a new text box.
        /// Only use for services that require viewing the resulting file.
        /// This method will also load the file in a log reader to check for any errors.
        /// </summary>
        /// <param name="sFile">The name of the file to be loaded.</param>
        /// <param name="sType">The type of file to be show example : txt, xml, png, pdf, jpeg.</param>
        /// <param name="logContents">Do not use if calling methods are looping over this. This is to avoid logging same message multiple times.</param>
        bool ShowFileInfo(string sFile, string sType, bool logContents = false);

        /// <summary>
        /// T must match the stored resource's type for the result to be usable.
        /// </summary>
        T FindResource<T>(string key);

        string GetNumericFormatForAttribute(string attribute);

        /// <summary>
        /// Feature checks take the device firmware version as a string.
        /// </summary>
        bool IsMPCSupported(string firmwareVersion);

        /// <summary>
        /// The out string carries extra text from the check alongside the yes or no answer.
        /// </summary>
        bool IsFieldCharacterizationSupported(string firmwareVersion, out string output);

        bool IsElbowCorrectionSupported(string firmwareVersion, out string output);

        /// <summary>
        /// Only types that implement IStoreValues can be saved or loaded as settings.
        /// </summary>
        void SaveSetting<T>(T target) where T : IStoreValues;
        Task SaveSettingAsync<T>(T target, CancellationToken token = default) where T : IStoreValues;
        /// <summary>
        /// Loading fills the target passed in rather than returning a new instance.
        /// </summary>
        Task LoadSettingAsync<T>(T target, CancellationToken token = default) where T : IStoreValues;

        /// <summary>
        /// The buffer length must match what ConvertToArray produces for the same T.
        /// </summary>
        T ConvertFromArray<T>(byte[] buffer);
        byte[] ConvertToArray<T>(T target);
        /// <summary>
        /// The data type decides how data is encoded before it is compared with the hex text.
        /// </summary>
        bool CompareDataHex(object data, AttributeDataType type, string hex);
        bool CompareDataBytes(object data, AttributeDataType type, byte[] bytes);
        /// <summary>
        /// Both input and result are strings, so callers must parse the returned text themselves.
        /// </summary>
        string ConvertHexToInt(string hexValue);
        string ReadEmbeddedResource(string name, Assembly assembly);
    }
}
