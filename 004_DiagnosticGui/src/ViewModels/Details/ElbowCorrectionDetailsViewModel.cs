/*
 * Exposes a device's elbow correction items and three pick-list inputs to a view. The constructor
 * builds each LabelPickInputViewModel on the same data service, told apart only by AttributeName.
 * When that service is also an ICSVAttributeProvider, it binds Items to DeviceElbowItemsSource,
 * and changes in that source list then appear in the read-only collection on the UI thread.
 * Otherwise Items stays null. Setters go through Prism's SetProperty, which raises PropertyChanged
 * only when the new value differs from the old.
 */
using System;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Prism.Ioc;
using DynamicData;

using DiagnosticGui.ViewModels.Menu;

using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;

using ReactiveUI;

namespace DiagnosticGui.ViewModels.Details
{
    public class ElbowCorrectionDetailsViewModel : BindableBase
    {
        /// <summary>
        /// Created by DynamicData's Bind inside the constructor. It is readonly because only the
        /// constructor assigns it, and the view reads it through Items.
        /// </summary>
        private readonly ReadOnlyObservableCollection<clsElbowCorrectionItem> items;
        public ReadOnlyObservableCollection<clsElbowCorrectionItem> Items => this.items;

        private LabelPickInputViewModel elbowObstructionType;
        public LabelPickInputViewModel ElbowObstructionType
        {
            get => this.elbowObstructionType;
            set => SetProperty(ref this.elbowObstructionType, value);
        }

        private LabelPickInputViewModel elbowObstructionDistance;
        public LabelPickInputViewModel ElbowObstructionDistance
        {
            get => this.elbowObstructionDistance;
            set => SetProperty(ref this.elbowObstructionDistance, value);
        }

        private LabelPickInputViewModel elbowOrientation;
        public LabelPickInputViewModel ElbowOrientation
        {
            get => this.elbowOrientation;
            set => SetProperty(ref this.elbowOrientation, value);
        }

        /// <summary>
        /// Starts false, and only callers change it; this class never sets it.
        /// </summary>
        private bool elbowReadingPending = false;
        public bool ElbowReadingPending
        {
            get => this.elbowReadingPending;
            set => SetProperty(ref this.elbowReadingPending, value);
        }

        public ElbowCorrectionDetailsViewModel(IDataService dataService)
        {

            ElbowObstructionType = new LabelPickInputViewModel(dataService)
            {
                AttributeName = "elbowobstructiontype"
            };
            ElbowObstructionDistance = new LabelPickInputViewModel(dataService)
            {
                AttributeName = "elbowobstructiondistance"
            };
            ElbowOrientation = new LabelPickInputViewModel(dataService)
            {
                AttributeName = "elboworientation"
            };

            if (dataService is ICSVAttributeProvider provider)
            {

                // ObserveOn moves each change set to the UI thread that bound views read from
                // before Bind applies it. Subscribe starts the pipeline, and until it runs the
                // bound collection stays empty.
                provider.DeviceElbowItemsSource
                    .Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out this.items)
                    .Subscribe();

            }

        }

    }
}
