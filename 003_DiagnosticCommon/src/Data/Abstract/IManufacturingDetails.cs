/*
 * Labeled record of which ManufacturingSteps value is complete.
 */
using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Data.Abstract
{
    public interface IManufacturingDetails
    {
        string Label { get; set; }

        ManufacturingSteps CompleteStep { get; set; }
    }
}
