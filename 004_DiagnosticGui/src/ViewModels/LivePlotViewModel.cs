using System.Windows.Input;
using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels.Abstract;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Window of the live zero plot: shows the plot model the live controller fills ("NavParam.Param")
    /// with the adjusted-voltage label ("NavParam.VoltageLabel") on its value axis. Closing it ends the
    /// live zero, through the callback the controller gives.
    /// </summary>
    public class LivePlotViewModel : DialogViewModelBase
    {
        private PlotModel plotModel;
        private string voltageLabel;

        public PlotModel PlotModel
        {
            get => plotModel;
            set => SetProperty(ref plotModel, value);
        }

        public string VoltageLabel
        {
            get => voltageLabel;
            set => SetProperty(ref voltageLabel, value);
        }

        public ICommand CloseCommand { get; }

        public LivePlotViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            CloseCommand = new DelegateCommand(() => RaiseRequestClose(new DialogResult(ButtonResult.OK)));
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            if (parameters.ContainsKey(NavParams.VoltageLabel))
            {
                VoltageLabel = parameters.GetValue<string>(NavParams.VoltageLabel);
            }

            var model = parameters.ContainsKey(NavParams.Param) ? parameters.GetValue<PlotModel>(NavParams.Param) : null;
            // The factory adds the value axis first, so Axes[0] carries the voltage label.
            if (model != null && model.Axes.Count > 0)
            {
                model.Axes[0].Title = VoltageLabel;
            }

            PlotModel = model;
        }
    }
}
