namespace Diagnostic.Common.Data
{
    /// <summary>
    /// One elbow correction attribute as read from the device: its name and the value printed as
    /// text.
    /// </summary>
    public class clsElbowCorrectionItem
    {
        public clsElbowCorrectionItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
