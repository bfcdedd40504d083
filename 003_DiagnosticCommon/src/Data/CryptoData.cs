/*
 * Plain holder implementing ICryptoData; both properties stay null until assigned.
 */
using Diagnostic.Common.Data.Abstract;

namespace Diagnostic.Common.Data
{
    public class CryptoData: ICryptoData
    {
        public byte[] Data { get; set; }
        public string Display { get; set; }
    }
}
