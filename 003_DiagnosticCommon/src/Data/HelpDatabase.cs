namespace Diagnostic.Common.Data
{
    /// <summary>
    /// Help content for the connected device, held by the data service next to the attribute
    /// databases. No member of it is read yet.
    /// </summary>
    public class HelpDatabase
    {
    }
}
