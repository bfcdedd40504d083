using Diagnostic.Common.Data;

namespace Diagnostic.Common.Util
{
    public static partial class Extensions
    {
        /// <summary>
        /// The field's byte sequence in the ToSequenceString form.
        /// </summary>
        public static string ToSequenceString(this DataField dataField, byte[] bytes)
        {
            return bytes.ToSequenceString(dataField.strNameOriginal);
        }
    }
}
