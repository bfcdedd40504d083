/*
 * Pairs flow-meter and temperature profile view models with filtered attribute lists. Initialize
 * sorts the given profiles into five slots by substrings of their labels, subscribes to their
 * changes and loads them. Each property change of a subscribed profile runs OnProfileChanged,
 * which picks a data-field tag from the selected value and takes the fields with that tag from the
 * database. It then hands their class and attribute ids, with an instance number, to the slot's
 * FilteredViewModel through UpdateAttributes. A command toggles an attribute list's visibility,
 * and Dispose removes the change handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Diagnostic.Common.Data;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Abstract;

public abstract class Sys1000FlowMeterViewModelBase : BindableBase, IInitializeViewModel, IDisposable
{
    private ProfileViewModel<ValuesViewModel> tc;

    private ProfileViewModel<ValuesViewModel> td;

    private ProfileViewModel<ValuesViewModel> tg;

    private ProfileViewModel<ValuesViewModel> fMa;

    private ProfileViewModel<ValuesViewModel> fMb;

    /// <summary>
    /// One attribute list per profile slot, resolved from the container in Initialize; a
    /// temperature slot whose selection becomes None gets a new instance in place of the old.
    /// </summary>
    private FilteredViewModel fMaAttributes;
    private FilteredViewModel fMbAttributes;
    private FilteredViewModel tcAttributes;
    private FilteredViewModel tdAttributes;
    private FilteredViewModel tgAttributes;
    private readonly IContainerProvider containerProvider;
    private readonly IDataService dataService;

    public ProfileViewModel<ValuesViewModel> Tc
    {
        get => tc;
        set => SetProperty(ref tc, value);
    }

    public ProfileViewModel<ValuesViewModel> Td
    {
        get => td;
        set => SetProperty(ref td, value);
    }

    public ProfileViewModel<ValuesViewModel> Tg
    {
        get => tg;
        set => SetProperty(ref tg, value);
    }

    public ProfileViewModel<ValuesViewModel> FMa
    {
        get => fMa;
        set => SetProperty(ref fMa, value);
    }

    public ProfileViewModel<ValuesViewModel> FMb
    {
        get => fMb;
        set => SetProperty(ref fMb, value);
    }

    public FilteredViewModel FMaAttributes
    {
        get => fMaAttributes;
        set => SetProperty(ref fMaAttributes, value);
    }

    public FilteredViewModel FMbAttributes
    {
        get => fMbAttributes;
        set => SetProperty(ref fMbAttributes, value);
    }

    public FilteredViewModel TcAttributes
    {
        get => tcAttributes;
        set => SetProperty(ref tcAttributes, value);
    }

    public FilteredViewModel TdAttributes
    {
        get => tdAttributes;
        set => SetProperty(ref tdAttributes, value);
    }
    public FilteredViewModel TgAttributes
    {
        get => tgAttributes;
        set => SetProperty(ref tgAttributes, value);
    }

    /// <summary>
    /// Takes the FilteredViewModel to show or hide as its parameter.
    /// </summary>
    public ICommand FlowMeterAttributesCommand { get; }
    
    protected Sys1000FlowMeterViewModelBase(IContainerProvider containerProvider, IDataService dataService)
    {
        this.containerProvider = containerProvider;
        this.dataService = dataService;

        FlowMeterAttributesCommand = new DelegateCommand<FilteredViewModel>(OnToggleFlowMeterAttributes);
    }

    /// <summary>
    /// The null checks skip slots that Initialize never filled because no label matched.
    /// </summary>
    public void Dispose()
    {
        if (FMa != null)
            FMa.PropertyChanged -= OnProfileChanged;

        if (FMb != null)
            FMb.PropertyChanged -= OnProfileChanged;

        if (Tc != null)
            Tc.PropertyChanged -= OnProfileChanged;

        if (Td != null)
            Td.PropertyChanged -= OnProfileChanged;

        if (Tg != null)
            Tg.PropertyChanged -= OnProfileChanged;
    }

    /// <summary>
    /// Only the first parameter is read, and only if it is a sequence of profiles. The tests are
    /// separate ifs, so a label holding several markers fills every matching slot. Load runs for
    /// every profile, including those with a null label or no match.
    /// </summary>
    public void Initialize(params object[] parameters)
    {
        if (parameters.Length > 0)
            if (parameters[0] is IEnumerable<ProfileViewModel<ValuesViewModel>> viewModels)
                foreach (var viewModel in viewModels)
                {
                    if (viewModel.ProfilesLabel != null)
                    {
                        if (viewModel.ProfilesLabel.Contains("FM2"))
                        {
                            FMb = viewModel;
                            FMb.PropertyChanged += OnProfileChanged;
                            // FMb Attributes
                            FMbAttributes = containerProvider.Resolve<FilteredViewModel>();
                            // Applies a selection the profile already has without waiting for a
                            // property change; with no selection it does nothing.
                            OnProfileChanged(FMb, null);
                        }

                        if (viewModel.ProfilesLabel.Contains("FM1"))
                        {
                            FMa = viewModel;
                            FMa.PropertyChanged += OnProfileChanged;
                            // FMa Attributes
                            FMaAttributes = containerProvider.Resolve<FilteredViewModel>();
                            OnProfileChanged(FMa, null);
                        }

                        if (viewModel.ProfilesLabel.Contains("M1_T1"))
                        {
                            Tc = viewModel;
                            Tc.PropertyChanged += OnProfileChanged;
                            TcAttributes = containerProvider.Resolve<FilteredViewModel>();
                            OnProfileChanged(Tc, null);
                        }

                        if (viewModel.ProfilesLabel.Contains("M1_T2"))
                        {
                            Td = viewModel;
                            Td.PropertyChanged += OnProfileChanged;
                            TdAttributes = containerProvider.Resolve<FilteredViewModel>();
                            OnProfileChanged(Td, null);
                        }
                        
                        if (viewModel.ProfilesLabel.Contains("M2_T1"))
                        {
                            Tg = viewModel;
                            Tg.PropertyChanged += OnProfileChanged;
                            TgAttributes = containerProvider.Resolve<FilteredViewModel>();
                            OnProfileChanged(Tg, null);
                        }
                    }

                    viewModel.Load();
                }
    }

    /// <summary>
    /// A sender that is not a ProfileViewModel&lt;ValuesViewModel&gt;, or one without a selection,
    /// changes nothing; e is never read.
    /// </summary>
    private void OnProfileChanged(object sender, PropertyChangedEventArgs e)
    {
        var profile = sender as ProfileViewModel<ValuesViewModel>;
        if (profile?.SelectedProfile != null)
        {
            var inputTag = string.Empty;
            IEnumerable<DataField> dataFields;

            // FM is tested first, so a label containing FM never reaches the T1 or T2 branches.
            if (profile.ProfilesLabel.Contains("FM"))
            {
                if (string.Equals(profile.SelectedProfile.ItemValue, "1"))
                {
                    inputTag = "InpFMTurbConfig";
                }
                else if (string.Equals(profile.SelectedProfile.ItemValue, "2"))
                {
                    inputTag = "InpFMGenerConfig";
                }
                else if (string.Equals(profile.SelectedProfile.ItemValue, "3"))
                {
                    inputTag = "InpFW420Config";
                }
                // else the default state is "None".
                dataFields = dataService.Database.GetDataFieldsByTag(inputTag);
                // The selected value is also the instance number: "2" reads the InpFMGenerConfig
                // fields at instance 2, into FMbAttributes for an FM2 label and into FMaAttributes
                // otherwise. A value that does not parse, such as None, skips the update, and the
                // list keeps its earlier ids.
                if (int.TryParse(profile.SelectedProfile.ItemValue, out var fmCount))
                {
                    UpdateAttributes(dataFields,
                        profile.ProfilesLabel.Contains("FM2") ? FMbAttributes : FMaAttributes, fmCount);
                }
            }
            else if (profile.ProfilesLabel.Contains("T1"))
            {
                // Both M1_T1 and M2_T1 labels reach here. Both read instance 1, into TgAttributes
                // for M2_T1 and into TcAttributes for any other.
                if (!string.Equals(profile.SelectedProfile.ItemValue, "None"))
                {
                    inputTag = "InpTempConfig";
                    dataFields = dataService.Database.GetDataFieldsByTag(inputTag);
                    UpdateAttributes(dataFields,
                        profile.ProfilesLabel.Contains("M2_T1") ? TgAttributes : TcAttributes, 1);
                }
                else
                {
                    // None replaces the list with a freshly resolved one, and the setter's change
                    // notice lets the view pick up the new instance.
                    if (profile.ProfilesLabel.Contains("M2_T1"))
                        TgAttributes = containerProvider.Resolve<FilteredViewModel>();
                    else
                        TcAttributes = containerProvider.Resolve<FilteredViewModel>();
                }
            }
            else if (profile.ProfilesLabel.Contains("T2"))
            {
                if (!string.Equals(profile.SelectedProfile.ItemValue, "None"))
                {
                    inputTag = "InpTempConfig";
                    dataFields = dataService.Database.GetDataFieldsByTag(inputTag);
                    // The second temperature input reads the same tag as the first, at instance 2.
                    UpdateAttributes(dataFields, TdAttributes, 2);
                }
                else
                {
                    TdAttributes = containerProvider.Resolve<FilteredViewModel>();
                }
            }
        }
    }

    /// <summary>
    /// Builds three arrays of equal length, where index i describes one field. For two fields with
    /// class ids 5, 5, attribute ids 3, 7 and targetInstance 2, they are [5, 5], [3, 7] and [2, 2].
    /// dataFiles is enumerated once per array.
    /// </summary>
    private void UpdateAttributes(IEnumerable<DataField> dataFiles, FilteredViewModel filteredViewModel,
        int targetInstance = 1)
    {
        var classIds = dataFiles.Select<DataField, int>(x => x.cIDList.ClassID).ToArray();
        var attributeIds = dataFiles.Select<DataField, int>(x => x.cIDList.AttributeID).ToArray();
        var instanceIds = dataFiles.Select(x => targetInstance).ToArray();

        filteredViewModel.ClassIds = classIds;
        filteredViewModel.AttributeIds = attributeIds;
        filteredViewModel.InstanceIds = instanceIds;

        // Load runs after all three arrays are set, so it sees a matching set.
        filteredViewModel.Load();
    }
    
    /// <summary>
    /// A null parameter is ignored; a list with no values is forced hidden instead of toggled, so
    /// it cannot be made visible.
    /// </summary>
    private void OnToggleFlowMeterAttributes(FilteredViewModel model)
    {
        if (model != null)
        {
            if (model.DataValues != null && model.DataValues.Any())
                model.IsVisible = !model.IsVisible;
            else
                model.IsVisible = false;
        }
    }
}
