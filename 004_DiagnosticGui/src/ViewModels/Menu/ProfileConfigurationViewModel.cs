/*
 * A profile selector whose per-profile content comes from a layout strategy. The strategy supplies
 * the default profile, updates its layout when a profile is selected or initialized, and raises
 * OnLayoutUpdated. After that event, the profile contents are rebuilt from the pick list of the
 * database field whose class, instance and attribute IDs match the given profiles list. Dispose
 * removes the event subscription, and the finalizer also calls Dispose.
 */
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Factory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Diagnostic.Common.Constants;
using DiagnosticGui.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels.Menu
{
    public class ProfileConfigurationViewModel : ProfileViewModel<ValuesViewModel>, IDisposable
    {
        private readonly IDataService dataService;
        private readonly IProfileLayoutStrategy layoutStrategy;
        private readonly clsIDList profiles;

        public ProfileConfigurationViewModel(IDataService dataService, IFactory<IDataDisplay> factory, IProfileLayoutStrategy layoutStrategy, clsIDList profiles, clsIDList currentProfileIds) : base(dataService, factory, currentProfileIds)
        {
            this.dataService = dataService;
            this.layoutStrategy = layoutStrategy;
            this.profiles = profiles;
            this.layoutStrategy.OnLayoutUpdated += LayoutStrategy_OnLayoutUpdated;
        }

        ~ProfileConfigurationViewModel()
        {
            Dispose();
        }

        public void Dispose()
        {
            layoutStrategy.OnLayoutUpdated -= LayoutStrategy_OnLayoutUpdated;
        }

        protected override IDataDisplay InitializeDefaultProfile()
        {
            return layoutStrategy.DefaultValue;
        }

        protected override async Task OnProfileChanged()
        {
            // Without a selection the layout is left as it is; the base handling runs in both
            // cases, after any layout update has finished.
            if (SelectedProfile != null)
            {
                await layoutStrategy.UpdateLayout(SelectedProfile, Profiles);
            }

            await base.OnProfileChanged();
        }

        protected override void InitializeCurrentProfile(int value, string listId)
        {
            base.InitializeCurrentProfile(value, listId);
            if (SelectedProfile != null)
            {
                // Not awaited, unlike in OnProfileChanged, so this method returns before the
                // layout update completes.
                layoutStrategy.UpdateLayout(SelectedProfile, Profiles);
            }
        }

        protected override DataField GetProfiles()
        {
            // Picks the first database entry whose ID list matches all three IDs of the configured
            // profiles list; with no match, the Value of a default pair is returned.
            return dataService.Database.dbMain.FirstOrDefault(x => x.Value.cIDList.ClassID == profiles.ClassID && x.Value.cIDList.InstanceID == profiles.InstanceID && x.Value.cIDList.AttributeID == profiles.AttributeID).Value;
        }

        protected override async Task<IDictionary<IDataDisplay, ValuesViewModel>> UpdateProfilesContent(PickList list)
        {
            // The cast requires the strategy's result to be an IDictionary<IDataDisplay,
            // ValuesViewModel>; any other type throws InvalidCastException.
            return (IDictionary<IDataDisplay, ValuesViewModel>)await layoutStrategy.GetLayout(list, Profiles);
        }

        private async void LayoutStrategy_OnLayoutUpdated(object sender, object[] e)
        {
            var datafield = GetProfiles();
            if (datafield != null && datafield.cPickList != null)
                profilesContents = await UpdateProfilesContent(GetProfiles().cPickList);
        }
    }
}
