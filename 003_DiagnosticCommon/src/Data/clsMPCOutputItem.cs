namespace Diagnostic.Common.Data
{
    public class clsMPCOutputItem
    {
        /// <summary>
        /// Summary description for clsMPCOutputItem.
        /// </summary>
        public clsMPCOutputItem()
        {
        }

        public string strIndex { get; set; }
        public string strVoltage { get; set; }
        public string strVelocity { get; set; }
    }
}
