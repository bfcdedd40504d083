/*
 * Displayable attribute adding label, value and tooltip text, and raising PropertyChanged so that
 * bound views can refresh.
 */
using System.ComponentModel;

namespace Diagnostic.Common.Data.Abstract
{
    public interface IDataDisplay : IDataAttribute, INotifyPropertyChanged
    {
        string ItemLabel { get; set; }

        string ItemValue { get; set; }

        string ToolTip { get; set; }
    }
}
