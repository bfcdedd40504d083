/*
 * Drives a selectable list of profiles built from a device pick list and pairs each entry with its
 * own content view model. Load puts a default entry first, asks the subclass for the content map,
 * then selects the entry matching the value read from the attribute named by currentProfileIds.
 * Later selections go through ProfileChangedCommand, which swaps ProfileContent from the map and
 * writes the chosen value back to that attribute. Subclasses supply the default entry, the
 * pick-list field and the content map, and a three-second gate after Load makes early command
 * calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels.Abstract
{
    public abstract class ProfileViewModel<TProfileContentViewModel> : ViewModelBase, IProfileViewModel<TProfileContentViewModel> where TProfileContentViewModel : INotifyPropertyChanged, IDataContainer
    {
        private string profilesLabel;
        private bool isEnabled;
        private bool isProfileContentVisible;
        private IDataDisplay selectedProfile;
        private TProfileContentViewModel profileContent;

        private readonly IDataService dataService;
        private readonly IFactory<IDataDisplay> factory;
        /// <summary>
        /// Class, instance and attribute IDs of the device attribute that holds the current profile
        /// number; GetCurrentProfileValue reads it and OnProfileChanged writes it.
        /// </summary>
        private readonly clsIDList currentProfileIds;
        private IDataDisplay defaultProfile;
        /// <summary>
        /// Stays false until the delay task started by Load finishes; while false, OnProfileChanged
        /// returns at once.
        /// </summary>
        private bool canChangeProfile;
        /// <summary>
        /// Maps each entry in Profiles to its content view model; UpdateProfilesContent fills it
        /// during Load and every selection looks it up.
        /// </summary>
        protected IDictionary<IDataDisplay, TProfileContentViewModel> profilesContents;

        public LoadPriority Priority => LoadPriority.Low;

        public virtual string ProfilesLabel
        {
            get => profilesLabel;
            set => SetProperty(ref profilesLabel, value);
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }

        public bool IsProfileContentVisible
        {
            get => isProfileContentVisible;
            set => SetProperty(ref isProfileContentVisible, value);
        }

        public ObservableCollection<IDataDisplay> Profiles { get; }

        public IDataDisplay SelectedProfile
        {
            get => selectedProfile;
            set => SetProperty(ref selectedProfile, value);
        }

        public TProfileContentViewModel ProfileContent
        {
            get => profileContent;
            set => SetProperty(ref profileContent, value);
        }

        public ICommand ProfileChangedCommand { get; private set; }

        protected ProfileViewModel(IDataService dataService, IFactory<IDataDisplay> factory, clsIDList currentProfileIds)
        {
            profilesLabel = "Profiles";
            isEnabled = true;
            isProfileContentVisible = true;
            this.dataService = dataService;
            this.factory = factory;
            this.currentProfileIds = currentProfileIds;
            Profiles = new ObservableCollection<IDataDisplay>();
            ProfileChangedCommand = new AsyncCommand(OnProfileChanged, this);
        }

        /// <summary>
        /// Runs the same logic as ProfileChangedCommand, so it is also ignored before the
        /// three-second gate opens.
        /// </summary>
        public Task UpdateSelectedProfile()
        {
            return OnProfileChanged();
        }

        public virtual async Task Load(params object[] parameters)
        {
            // The default entry must exist before InitializeProfiles runs, because that method
            // puts it first and compares the other labels against it.
            defaultProfile = InitializeDefaultProfile();
            DataField profiles = GetProfiles();

            if (profiles?.cPickList != null)
            {
                // The device value is read before the list is rebuilt; a failed read yields 0,
                // which leads InitializeCurrentProfile to select the default entry.
                int profileValue = GetCurrentProfileValue();

                InitializeProfiles(profiles);
                profilesContents = await UpdateProfilesContent(profiles.cPickList);
                InitializeCurrentProfile(profileValue, profiles.cPickList.Name);
            }
            // Load does not await this task, so it returns while the gate is still closed; the
            // delay also runs when no pick list was found.
            Task.Factory.StartNew(() =>
            {
                // Wait 3 seconds before allowing changing the selected profile type.
                Task.Delay(TimeSpan.FromSeconds(3)).GetAwaiter().GetResult();
                canChangeProfile = true;
            });
        }

        protected virtual Task OnProfileChanged()
        {
            if (!canChangeProfile)
            {
                return Task.CompletedTask;
            }

            return Task.Factory.StartNew(() =>
            {
                // Finds the profile attribute by full ID-list equality; when none matches, the
                // content still switches but nothing is written.
                DataField profileField = dataService.Database.dbMain.Values.FirstOrDefault(x => x.cIDList.Equals(currentProfileIds));

                if (SelectedProfile != null && profilesContents.ContainsKey(SelectedProfile))
                {
                    ProfileContent = profilesContents[SelectedProfile];
                }
                else
                {
                    ProfileContent = default;
                }

                // Writes the selected entry's ItemValue to the device; a failed write only logs a
                // warning and leaves the UI selection as it is.
                if (SelectedProfile != null && profileField != null && !dataService.WriteAttribute(profileField, SelectedProfile.ItemValue, true, out ProtocolMsgType _))
                {
                    LogFile.LogWarning($"Could not update current selected profile. Attribute: {profileField.strNameOriginal}");
                }
            });
        }

        protected virtual int GetCurrentProfileValue()
        {
            // Matches the attribute on its class, instance and attribute IDs one by one, then
            // reads it by its name.
            DataField currentProfileField = dataService.Database.dbMain.FirstOrDefault(x => x.Value.cIDList.ClassID == currentProfileIds.ClassID && x.Value.cIDList.InstanceID == currentProfileIds.InstanceID && x.Value.cIDList.AttributeID == currentProfileIds.AttributeID).Value;
            if (currentProfileField != null && dataService.ReadAttribute(currentProfileField.strNameOriginal, out clsDataContainer container, out ProtocolMsgType result) && result != ProtocolMsgType.ERROR)
            {
                return container.Uint8type;
            }

            // 0 comes back when the field is missing, the read fails or the result is an error,
            // and InitializeCurrentProfile treats 0 as no current profile.
            return default;
        }

        protected virtual void InitializeCurrentProfile(int value, string listId)
        {
            // Example: value 3 selects the entry whose ItemValue is "3"; if no entry has it, a
            // warning is logged and the default entry is selected instead, without setting
            // ProfileContent.
            if (value > 0)
            {
                IDataDisplay currentProfileEntry = Profiles.FirstOrDefault(x => string.Equals(x.ItemValue, value.ToString()));
                if (currentProfileEntry != null)
                {
                    SelectedProfile = currentProfileEntry;
                    if (profilesContents.ContainsKey(SelectedProfile))
                    {
                        ProfileContent = profilesContents[SelectedProfile];
                    }
                    return;
                }
                LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, $"Profile not found in PickList {listId}");
            }

            SelectedProfile = defaultProfile;
        }

        protected abstract IDataDisplay InitializeDefaultProfile();

        protected abstract DataField GetProfiles();

        private void InitializeProfiles(DataField profile)
        {
            // Runs on the UI thread because Profiles is bound to the view; when
            // Application.Current is null the block is skipped and the list is left unchanged.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                Profiles.Clear();
                Profiles.Add(defaultProfile);
                for (int i = 0, size = profile.cPickList.Values.Count; i < size; i++)
                {
                    IDataDisplay dataDisplay = factory.GetInstance(profile, i);
                    // Pick-list entries whose label equals the default's label are skipped, so the
                    // default appears once, at the top.
                    if (!string.Equals(dataDisplay.ItemLabel, defaultProfile.ItemLabel))
                    {
                        Profiles.Add(dataDisplay);
                    }
                }
            });
        }

        protected abstract Task<IDictionary<IDataDisplay, TProfileContentViewModel>> UpdateProfilesContent(PickList list);
    }
}
