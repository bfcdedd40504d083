/*
 * Exposes DynamicData source lists, mutable collections whose changes observers can follow: string
 * lists (AllSource, StreamSource, ImportExportSource, FiledCharSource, ElbowSource), two typed
 * device lists, and three ICalibrationItem lists for multipoint inputs, multipoint outputs and
 * interpolation values.
 */
using DynamicData;

using Diagnostic.Common.Data;

namespace Diagnostic.Common.Data.Abstract
{
    public interface ICSVAttributeProvider
    {
        ISourceList<string> AllSource { get; }

        ISourceList<string> StreamSource { get; }

        ISourceList<string> ImportExportSource { get; }

        ISourceList<string> FiledCharSource { get; }

        ISourceList<string> ElbowSource { get; }

        ISourceList<clsFieldChar_V2> DeviceFiledCharSource { get; }

        ISourceList<clsElbowCorrectionItem> DeviceElbowItemsSource { get; }

        ISourceList<ICalibrationItem> MultipointInputs { get; }

        ISourceList<ICalibrationItem> MultipointOutputs { get; }

        ISourceList<ICalibrationItem> InterpolationValues { get; }
    }
}
