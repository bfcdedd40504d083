/*
 * Contract for a view model that names a test and exposes its input values for display, with
 * change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Diagnostic.Common.Data.Abstract;

namespace Diagnostic.Common.ViewModels.Abstract
{
    public interface IDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Name of test
        /// </summary>
        string Name { get; set; }

        IEnumerable<IInputDataDisplay> DataValues { get; }
    }
}
