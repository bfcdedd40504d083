/*
 * Exposes a device's field characterization records to a view. When the data service is also an
 * ICSVAttributeProvider, the constructor binds Fields to DeviceFiledCharSource and moves changes
 * to the UI thread; otherwise Fields stays null. IsActive is a notifying flag that this class
 * never sets itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;

using Prism.Mvvm;
using DynamicData;

using Diagnostic.Common.Data;
using Diagnostic.Common.Services.Abstract;

using ReactiveUI;

using Diagnostic.Common.Data.Abstract;

namespace DiagnosticGui.ViewModels.Details
{
    public class FieldCharacterizationDetailsViewModel : BindableBase
    {
        private ReadOnlyObservableCollection<clsFieldChar_V2> fields;
        public ReadOnlyObservableCollection<clsFieldChar_V2> Fields => this.fields;

        private bool isActive;
        public bool IsActive
        {
            get => this.isActive;
            set => SetProperty(ref this.isActive, value);
        }

        public FieldCharacterizationDetailsViewModel(IDataService dataService)
        {

            if (dataService is ICSVAttributeProvider provider)
            {

                provider.DeviceFiledCharSource
                   .Connect()
                   .ObserveOn(RxApp.MainThreadScheduler)
                   .Bind(out this.fields)
                   .Subscribe();

            }

        }

    }
}
