/*
 * Contract pairing a raw byte array with a string for display.
 */
namespace Diagnostic.Common.Data.Abstract
{
    public interface ICryptoData
    {
        byte[] Data { get; set; }
        string Display { get; set; }
    }
}
