/*
 * Attribute with settable Name, AttributeName and the DataField it refers to.
 */
namespace Diagnostic.Common.Data.Abstract
{
    public interface IDataAttribute
    {
        string Name { get; set; }

        string AttributeName { get; set; }

        DataField DataField { get; set; }
    }
}
