namespace Diagnostic.Common.Data
{
    /// <summary>
    /// One field characterization attribute as read from the device: its name and the value
    /// printed as text.
    /// </summary>
    public class clsFieldChar_V2
    {
        public clsFieldChar_V2(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
