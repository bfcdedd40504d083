/*
 * Presents one device attribute as a percentage profile with Min and Max bounds. Load reads the
 * attribute on a worker thread and wraps its Uint8type value in a label/value item as
 * SelectedProfile, labeled with a percent sign. The percentage command writes the selected item's
 * value back and logs a warning when the write fails.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Loading;
using Diagnostic.Common.ViewModels.Abstract;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;

namespace DiagnosticGui.ViewModels.Menu
{
    public class ProfilePercentageViewModel : ViewModelBase, IProfileViewModel<ValuesViewModel>, ILoader
    {
        private string profilesLabel;

        private readonly IDataService dataService;

        private readonly string attributeName;

        /// <summary>
        /// Bounds exposed to the view; nothing in this class clamps values to them.
        /// </summary>
        private readonly int min;

        private readonly int max;

        private bool isProfileContentVisible = true;

        private IDataDisplay selectedProfile;

        /// <summary>
        /// Load sets it off the UI thread after the side panel shows this entry, so the slider
        /// learns of it through the change notification.
        /// </summary>
        public IDataDisplay SelectedProfile
        {
            get => selectedProfile;
            set => SetProperty(ref selectedProfile, value);
        }

        public ValuesViewModel ProfileContent { get; set; }

        public string ProfilesLabel
        {
            get => profilesLabel;
            set => SetProperty(ref profilesLabel, value);
        }

        public bool IsProfileContentVisible
        {
            get => isProfileContentVisible;
            set => SetProperty(ref isProfileContentVisible, value);
        }

        public int Min => min;

        public int Max => max;

        public LoadPriority Priority => LoadPriority.Low;

        public ICommand PercentageChangedCommand { get; }

        public ProfilePercentageViewModel(IDataService dataService, string attributeName, int min, int max)
        {
            this.dataService = dataService;
            this.attributeName = attributeName;
            this.min = min;
            this.max = max;
            // AsyncCommand runs UpdateSelectedProfile each time the command is executed.
            PercentageChangedCommand = new AsyncCommand(UpdateSelectedProfile);
        }

        public Task Load(params object[] parameters)
        {
            return Task.Factory.StartNew(() =>
            {
                // Both steps must succeed: the field must exist in the database, and the read must
                // return data. Otherwise SelectedProfile keeps its previous value. Example: a
                // Uint8type of 40 gives the label "40 %" and the value "40".
                if (dataService.Database.GetDatafieldByName(attributeName, out var dataField) && dataService.ReadAttribute(dataField, out var reactiveUIDatacontainer, out _))
                {
                    SelectedProfile = new LabelValueViewModel {AttributeName = attributeName, DataField = dataField, ItemLabel = $"{reactiveUIDatacontainer.Uint8type} %", ItemValue = reactiveUIDatacontainer.Uint8type.ToString() };
                }
            });
        }


        public Task UpdateSelectedProfile()
        {
              return Task.Factory.StartNew(() =>
              {
                 // Short-circuit evaluation skips the write when the field is missing or nothing
                 // is selected. Only a write that returns false logs, using the field's original
                 // name.
                 if (dataService.Database.GetDatafieldByName(attributeName, out var datafield) && SelectedProfile != null && !dataService.WriteAttribute(datafield, SelectedProfile.ItemValue, false, out _))
                 {
                      LogFile.LogWarning("Could not update current selected profile. Attribute: " + datafield.strNameOriginal, false, false);
                 }
              });
        }
    }
}
