/*
 * Tag string constants; the first six equal their member names through nameof, while CSVFileHeader
 * and UltraSonic use literals that differ from their names, "csvFileHeader" and "UltraSonicTab".
 */
namespace Diagnostic.Common.Constants
{
    public static class Tags
    {
        public const string PickLists1 = nameof(PickLists1);
        public const string DBTest1 = nameof(DBTest1);
        public const string InpFMTurbConfig = nameof(InpFMTurbConfig);
        public const string InpFMGenerConfig = nameof(InpFMGenerConfig);
        public const string InpFW420Config = nameof(InpFW420Config);
        public const string InpTempConfig = nameof(InpTempConfig);
        public const string CSVFileHeader = "csvFileHeader";
        public const string UltraSonic = "UltraSonicTab";
    }
}
