/*
 * Builds the Profiles layout. For each numeric pick-list value that has a matching display,
 * GetLayout creates a ValuesViewModel of eight inputs, one per fixed name, filled from a
 * per-profile table of eight clsIDList slots. A slot whose three IDs are zero becomes a disabled
 * text input showing 0. Any other slot is looked up in the data service's database and shown as a
 * pick input filled by ReadValue. UpdateDataDetails rewrites table slots for later GetLayout
 * calls, and UpdateLayout only relays its arguments to OnLayoutUpdated subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels.Menu;

namespace DiagnosticGui.ViewModels.Strategy
{
    public class ProfileLayoutStrategy : IProfileLayoutStrategy
    {
        /// <summary>
        /// The field is static, so GetLayout calls on every instance run one at a time. It guards
        /// the Clear and refill of profilesContentsMap.
        /// </summary>
        private static readonly object syncObject = new object();

        /// <summary>
        /// The key is a profile value (11, 97 or 98). Each array has eight slots, matched by index
        /// to the names in GetLayout. UpdateDataIds changes the arrays in place.
        /// </summary>
        private readonly IDictionary<int, clsIDList[]> dataMap;
        private readonly IDataService dataService;

        private readonly IDictionary<IDataDisplay, ValuesViewModel> profilesContentsMap;

        public ProfileLayoutStrategy(IDataService dataService)
        {
            this.dataService = dataService;

            DefaultValue = new LabelValueViewModel
            {
                ItemLabel = "None",
                ItemValue = "None",
                AttributeName = "None"
            };

            profilesContentsMap = new Dictionary<IDataDisplay, ValuesViewModel>();

            dataMap = new Dictionary<int, clsIDList[]>
            {
                { // Analog Input List                       
                    11, new[]
                    {
                        new clsIDList(0xCC, 1, 0xCD),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0xCC, 1, 0xCE),
                        new clsIDList(0xCC, 2, 0xCE),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0, 0, 0)
                    }
                },
                { // Electric Pulse List
                    97, new[]
                    {
                        new clsIDList(0xCC, 1, 0xCD),
                        new clsIDList(0xCC, 2, 0xCD),
                        new clsIDList(0xCC, 1, 0xCE),
                        new clsIDList(0xCC, 2, 0xCE),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0, 0, 0)
                    }
                },
                { // Pulse List
                    98, new[]
                    {
                        new clsIDList(0xCC, 1, 0xCD),
                        new clsIDList(0xCC, 2, 0xCD),
                        new clsIDList(0xCC, 1, 0xCE),
                        new clsIDList(0xCC, 2, 0xCE),
                        new clsIDList(0x64, 2, 0x05),
                        new clsIDList(0, 0, 0),
                        new clsIDList(0xCC, 3, 0xCE),
                        new clsIDList(0xCC, 4, 0xCE)
                    }
                }
            };
        }

        #region Implementation of ILayoutStrategy

        public event EventHandler<object[]> OnLayoutUpdated;

        public string Name => "Profiles";

        public IDataDisplay DefaultValue { get; }

        /// <summary>
        /// Expects a PickList in parameters[0] and an ICollection of IDataDisplay in parameters[1].
        /// All work, including the value reads, runs synchronously under the lock, so the returned
        /// task is already complete.
        /// </summary>
        public Task<object> GetLayout(params object[] parameters)
        {
            lock (syncObject)
            {
                var pickList = (PickList)parameters[0];
                var parameterList = (ICollection<IDataDisplay>)parameters[1];
                profilesContentsMap.Clear();

                string[] names = { "FMa", "FMb", "Tc", "Td", "FMe", "FMf", "Tg", "Th" };

                foreach (var listValue in pickList.Values)
                {
                    // Stops at the first value checked while disconnected and returns the entries
                    // built so far.
                    if (!dataService.IsConnected) break;

                    // Matches the first display whose ItemValue equals the pick-list value as a
                    // string. Values with no matching display are skipped.
                    var pickListDisplay = parameterList.FirstOrDefault(x => string.Equals(x.ItemValue, listValue));
                    if (int.TryParse(listValue, out _) && pickListDisplay != null)
                    {
                        var content = new ValuesViewModel();
                        // Values outside 11 to 27 and not 97 or 98 get an empty array and are
                        // skipped.
                        var clsIDList = GetDataIds(int.Parse(listValue));
                        // This check also ensures clsIDList has at least eight elements, so
                        // clsIDList[i] below stays in range.
                        if (clsIDList.Length < names.Length) continue;

                        // Example: profile 11 has all-zero slots at indexes 1 and 4 to 7, so FMb,
                        // FMe, FMf, Tg and Th become disabled text inputs showing 0.
                        for (var i = 0; i < names.Length; i++)
                            if (clsIDList[i].ClassID == 0 && clsIDList[i].InstanceID == 0 && clsIDList[i].AttributeID == 0)
                            {
                                var labelInputViewModel = new LabelTextInputViewModel(dataService)
                                {
                                    Name = names[i],
                                    AttributeName = names[i],
                                    InputValue = "0",
                                    IsReadOnly = true,
                                    IsEnabled = false
                                };
                                content.Values.Add(labelInputViewModel);
                            }
                            else
                            {
                                // Takes the first database entry whose cIDList equals this slot.
                                // With no match, the slot falls back to the disabled text input
                                // below.
                                var labelInput = dataService.Database.dbMain.FirstOrDefault(x => x.Value.cIDList.Equals(clsIDList[i])).Value;
                                if (labelInput != null)
                                {
                                    var labelPickListViewModel = new LabelPickInputViewModel(dataService)
                                    {
                                        AttributeName = labelInput.strNameOriginal,
                                        Name = names[i],
                                        IsEnabled = false
                                    };

                                    if (labelInput.cPickList != null)
                                    {
                                        // Each option takes its label from Descriptions and its
                                        // value from Values at the same pick-list index.
                                        var labelValueViewModels = new List<LabelValueViewModel>();
                                        for (var j = 0; j < labelInput.cPickList.Values.Count; j++)
                                            labelValueViewModels.Add(new LabelValueViewModel
                                            {
                                                ItemLabel = labelInput.cPickList.Descriptions[j],
                                                ItemValue = labelInput.cPickList.Values[j],
                                                AttributeName = labelInput.strNameOriginal
                                            });

                                        labelPickListViewModel.InitValues(labelValueViewModels);
                                    }

                                    // Blocks on the asynchronous read while still holding the
                                    // lock. InitSelectedValue runs only after that read has
                                    // finished.
                                    labelPickListViewModel.ReadValue().GetAwaiter().GetResult();

                                    labelPickListViewModel.InitSelectedValue();
                                    content.Values.Add(labelPickListViewModel);
                                }
                                else
                                {
                                    var labelTextInputViewModel = new LabelTextInputViewModel(dataService)
                                    {
                                        Name = names[i],
                                        AttributeName = names[i],
                                        InputValue = "0",
                                        IsReadOnly = true,
                                        IsEnabled = false
                                    };
                                    content.Values.Add(labelTextInputViewModel);
                                }
                            }

                        // Dictionary.Add throws ArgumentException if the same display is matched
                        // by two pick-list values in one call.
                        profilesContentsMap.Add(pickListDisplay, content);
                    }
                }

                return Task.FromResult<object>(profilesContentsMap);
            }
        }

        /// <summary>
        /// Raises OnLayoutUpdated on a task-pool task with the same arguments. A call with no
        /// arguments completes without raising it.
        /// </summary>
        public Task UpdateLayout(params object[] parameters)
        {
            return Task.Factory.StartNew(() =>
            {
                if (parameters.Length != 0) OnLayoutUpdated?.Invoke(this, parameters); });
        }

        /// <summary>
        /// The parameters array itself must be a clsIDList[], as it is when a caller passes one as
        /// the params argument; otherwise the cast throws InvalidCastException. The same array is
        /// applied to all three tables.
        /// </summary>
        public void UpdateDataDetails(params object[] parameters)
        {
            var values = (clsIDList[])parameters;
            UpdateDataIds(11, values);
            UpdateDataIds(97, values);
            UpdateDataIds(98, values);
        }

        /// <summary>
        /// Slot i is replaced only when its current entry does not equal a new clsIDList(0, 0, 0)
        /// and the incoming entry is not null. An input longer than eight throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void UpdateDataIds(int profileValue, clsIDList[] profileValues)
        {
            var emptyList = new clsIDList(0, 0, 0);
            for (var i = 0; i < profileValues.Length; i++)
                if (!dataMap[profileValue][i].Equals(emptyList) && profileValues[i] != null) dataMap[profileValue][i] = profileValues[i];
        }

        /// <summary>
        /// Every value from 11 to 27 shares the table under key 11, while 97 and 98 have their own.
        /// Any other value gets an empty array; for example, 30 returns length zero.
        /// </summary>
        private clsIDList[] GetDataIds(int profileValue)
        {
            if (profileValue >= 11 && profileValue <= 27)
                return dataMap[11];

            return dataMap.ContainsKey(profileValue) ? dataMap[profileValue] : new clsIDList[0];
        }

        #endregion
    }
}
