/*
 * Presents multipoint calibration inputs and outputs, with each source item wrapped in its own
 * view model. It also holds a calibration factor and five automation and result-file options. When
 * the data service is an ICSVAttributeProvider, the constructor binds MPCInputs to
 * MultipointInputs and MPCOutputsMPE to MultipointOutputs and moves changes to the UI thread;
 * otherwise both stay null. The Section name and the two collections carry [Ignore], while the six
 * settings properties do not.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Prism.Mvvm;

using DynamicData;
using DiagnosticGui.ViewModels.Menu;

using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;

using ReactiveUI;

namespace DiagnosticGui.ViewModels.Details
{
    public class MultipointDetailsMPEViewModel : BindableBase, IStoreValues
    {
        /// <summary>
        /// Returns the same "Multipoint" text on every read and has no setter.
        /// </summary>
        [Ignore]
        public string Section { get { return "Multipoint"; } }

        private readonly ReadOnlyObservableCollection<CalibrationInputItemViewModel> mpcInputs;
        [Ignore]
        public ReadOnlyObservableCollection<CalibrationInputItemViewModel> MPCInputs => this.mpcInputs;

        private readonly ReadOnlyObservableCollection<CalibrationOutputItemViewModelMPE> mpcOutputsMPE;
        [Ignore]
        public ReadOnlyObservableCollection<CalibrationOutputItemViewModelMPE> MPCOutputsMPE => this.mpcOutputsMPE;

        private string calibrationFactor;
        public string CalibrationFactor
        {
            get => this.calibrationFactor;
            set => SetProperty(ref this.calibrationFactor, value);
        }

        /// <summary>
        /// The five option flags start false and CalibrationFactor starts null, until a caller sets
        /// them.
        /// </summary>
        private bool enableCalibrationAutomation;
        public bool EnableCalibrationAutomation
        {
            get => this.enableCalibrationAutomation;
            set => SetProperty(ref this.enableCalibrationAutomation, value);
        }

        private bool promptToVerifyAutomation;
        public bool PromptToVerifyAutomation
        {
            get => this.promptToVerifyAutomation;
            set => SetProperty(ref this.promptToVerifyAutomation, value);
        }

        private bool exportResultsToSecondaryLocation;
        public bool ExportResultsToSecondaryLocation
        {
            get => this.exportResultsToSecondaryLocation;
            set => SetProperty(ref this.exportResultsToSecondaryLocation, value);
        }

        private bool openResultsFileOnCompletion;
        public bool OpenResultsFileOnCompletion
        {
            get => this.openResultsFileOnCompletion;
            set => SetProperty(ref this.openResultsFileOnCompletion, value);
        }

        private bool openResultsFileOnError;
        public bool OpenResultsFileOnError
        {
            get => this.openResultsFileOnError;
            set => SetProperty(ref this.openResultsFileOnError, value);
        }

        public MultipointDetailsMPEViewModel(IDataService dataService)
        {


            if (dataService is ICSVAttributeProvider provider)
            {


                // Transform creates a new CalibrationInputItemViewModel for each item DynamicData
                // reports as added or replaced, so a replacement gets a new wrapper rather than an
                // edit in place. A view holding the old wrapper no longer sees the list's current
                // entry. Outputs below are wrapped the same way.
                provider.MultipointInputs
                   .Connect()
                   .Transform(item => new CalibrationInputItemViewModel(item))
                   .ObserveOn(RxApp.MainThreadScheduler)
                   .Bind(out this.mpcInputs)
                   .Subscribe();

                provider.MultipointOutputs
                   .Connect()
                   .Transform(item => new CalibrationOutputItemViewModelMPE(item))
                   .ObserveOn(RxApp.MainThreadScheduler)
                   .Bind(out this.mpcOutputsMPE)
                   .Subscribe();


            }

        }

    }
}
