/*
 * Edits either a date or a time of day as three device attributes, one per component. The
 * DateTimeValue setter flags which components of the active mode changed in valueChangedMap, which
 * Init must have built first. WriteValue writes only the flagged components, one at a time,
 * through the inherited text-input write, setting AttributeName and InputValue before each.
 * ReadValue reads the three attributes in turn the same way and rebuilds the stored DateTime.
 * Writes started by the update command are serialized by a one-slot semaphore.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Data;

namespace DiagnosticGui.ViewModels.Menu
{
    public class LabelDateTimeViewModel : LabelTextInputViewModel
    {
        private DateTime dateTimeValue = DateTime.Now;

        /// <summary>
        /// Maps each component attribute name of the active mode to whether that component differs
        /// from the stored value. Init builds it with a collection initializer, which throws if two
        /// of the names are equal or one is null.
        /// </summary>
        private IDictionary<string, bool> valueChangedMap;

        /// <summary>
        /// Initial and maximum count are both 1, so only one OnUpdateValue write runs at a time and
        /// later invocations wait their turn.
        /// </summary>
        private readonly SemaphoreSlim updateWriteLock = new SemaphoreSlim(1, 1);

        private bool isTime;
        /// <summary>
        /// Only the three components of the active mode are compared, and each set overwrites their
        /// flags. Example in date mode: stored month 5, new month 6, same year and day gives month
        /// true, year and day false, and the new value is stored. If none of the three differ,
        /// nothing is stored, so a new time of day given while in date mode is dropped.
        /// </summary>
        public DateTime DateTimeValue
        {
            get => dateTimeValue;
            set
            {
                if(IsTime)
                {
                    valueChangedMap[HourAttribute] = dateTimeValue.Hour != value.Hour;
                    valueChangedMap[MinuteAttribute] = dateTimeValue.Minute != value.Minute;
                    valueChangedMap[SecondAttribute] = dateTimeValue.Second != value.Second;
                    if (dateTimeValue.Hour != value.Hour || dateTimeValue.Minute != value.Minute || dateTimeValue.Second != value.Second)
                    {
                        dateTimeValue = value;
                        RaisePropertyChanged(nameof(DateTimeValue));
                    }
                }
                else
                {
                    valueChangedMap[YearAttribute] = dateTimeValue.Year != value.Year;
                    valueChangedMap[MonthAttribute] = dateTimeValue.Month != value.Month;
                    valueChangedMap[DayAttribute] = dateTimeValue.Day != value.Day;
                    if (dateTimeValue.Year != value.Year || dateTimeValue.Month != value.Month || dateTimeValue.Day != value.Day)
                    {
                        dateTimeValue = value;
                        RaisePropertyChanged(nameof(DateTimeValue));
                    }
                }
            }
        }

        /// <summary>
        /// Init, the setter, WriteValue and ReadValue all branch on this flag. If it changes after
        /// Init, the map still holds the other mode's keys, and WriteValue then looks up keys the
        /// map lacks.
        /// </summary>
        public bool IsTime 
        {
            get => isTime; 
            set => SetProperty(ref isTime, value); 
        }

        /// <summary>
        /// Attribute names per component: the Year/Month/Day trio is used in date mode and the
        /// Hour/Minute/Second trio in time mode.
        /// </summary>
        public string YearAttribute { get; set; }
        public string MonthAttribute { get; set; }
        public string DayAttribute { get; set; }

        public string HourAttribute { get; set; }
        public string MinuteAttribute { get; set; }
        public string SecondAttribute { get; set; }


        public LabelDateTimeViewModel(IDataService dataService) : base(dataService)
        {
        }

        /// <summary>
        /// Every flag starts false, so nothing is written until the setter flags a component. Call
        /// it after IsTime and the matching attribute names are set.
        /// </summary>
        public void Init()
        {
            if(IsTime)
            {
                valueChangedMap = new Dictionary<string, bool>
                {
                    {HourAttribute, false },
                    {MinuteAttribute, false },
                    {SecondAttribute, false }
                };
            }
            else
            {
                valueChangedMap = new Dictionary<string, bool>
                {
                    {YearAttribute, false },
                    {MonthAttribute, false },
                    {DayAttribute, false }
                };
            }
        }

        /// <summary>
        /// Writes the flagged components in a fixed order, hour, minute, second or year, month,
        /// day, awaiting each base write before the next, since the base write reads the shared
        /// AttributeName and InputValue. A flag is cleared only after its write completes, so if a
        /// write throws, that component and the later ones stay flagged for the next call. The base
        /// write's read-back calls ReadValue, which dispatches to this class's override.
        /// </summary>
        public override Task WriteValue()
        {
            // Run async operation off the GUI thread to avoid freezing the GUI
            return Task.Run(async () =>
            {
                if (IsTime)
                {
                    if(valueChangedMap[HourAttribute])
                    {
                        AttributeName = HourAttribute;
                        InputValue = dateTimeValue.Hour;
                        await base.WriteValue();
                        valueChangedMap[HourAttribute] = false;
                    }
                    if (valueChangedMap[MinuteAttribute])
                    {
                        AttributeName = MinuteAttribute;
                        InputValue = dateTimeValue.Minute;
                        await base.WriteValue();
                        valueChangedMap[MinuteAttribute] = false;
                    }
                    if (valueChangedMap[SecondAttribute])
                    {
                        AttributeName = SecondAttribute;
                        InputValue = dateTimeValue.Second;
                        await base.WriteValue();
                        valueChangedMap[SecondAttribute] = false;
                    }
                }
                else
                {
                    if (valueChangedMap[YearAttribute])
                    {
                        AttributeName = YearAttribute;
                        InputValue = dateTimeValue.Year;
                        await base.WriteValue();
                        valueChangedMap[YearAttribute] = false;
                    }
                    if (valueChangedMap[MonthAttribute])
                    {
                        AttributeName = MonthAttribute;
                        InputValue = dateTimeValue.Month;
                        await base.WriteValue();
                        valueChangedMap[MonthAttribute] = false;
                    }
                    if (valueChangedMap[DayAttribute])
                    {
                        AttributeName = DayAttribute;
                        InputValue = dateTimeValue.Day;
                        await base.WriteValue();
                        valueChangedMap[DayAttribute] = false;
                    }
                }
            });
        }

        public override Task ReadValue()
        {
            // Run async operation off the GUI thread to avoid freezing the GUI
            return Task.Factory.StartNew(async () =>
            {
                // Holds the three parsed components; a value that fails to parse becomes 0,
                // because int.TryParse sets its out argument to 0 on failure.
                int[] values = new int[3];
                if (IsTime)
                {
                    AttributeName = HourAttribute;
                    await base.ReadValue();
                    // If the base read fails, InputValue keeps its previous value, and that value
                    // is parsed instead.
                    int.TryParse(InputValue.ToString(), out values[0]);

                    AttributeName = MinuteAttribute;
                    await base.ReadValue();
                    int.TryParse(InputValue.ToString(), out values[1]);

                    AttributeName = SecondAttribute;
                    await base.ReadValue();
                    int.TryParse(InputValue.ToString(), out values[2]);

                    // Keeps the stored date and replaces only the time. The field is assigned
                    // directly, so the change map is untouched; PropertyChanged is raised
                    // for DateTimeValue afterwards.
                    dateTimeValue = new DateTime(dateTimeValue.Year, dateTimeValue.Month, dateTimeValue.Day, values[0], values[1], values[2]);
                    RaisePropertyChanged(nameof(DateTimeValue));
                }
                else
                {
                    AttributeName = YearAttribute;
                    await base.ReadValue();
                    int.TryParse(InputValue.ToString(), out values[0]);

                    AttributeName = MonthAttribute;
                    await base.ReadValue();
                    int.TryParse(InputValue.ToString(), out values[1]);

                    AttributeName = DayAttribute;
                    await base.ReadValue();
                    int.TryParse(InputValue.ToString(), out values[2]);

                    // Replaces only the date and keeps the stored time. The DateTime constructor
                    // throws for out-of-range parts: a failed parse that leaves month 0 raises
                    // ArgumentOutOfRangeException.
                    dateTimeValue = new DateTime(values[0], values[1], values[2], dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second);
                    RaisePropertyChanged(nameof(DateTimeValue));
                }
            });
        }

        /// <summary>
        /// Unlike the base handler, which writes only on the Return key, every command invocation
        /// writes here, whatever its args. The semaphore is released in finally, so a failed write
        /// does not block later ones.
        /// </summary>
        protected override async void OnUpdateValue(EventArgs args)
        {
            await updateWriteLock.WaitAsync();
            try
            {
                await WriteValue();
            }
            finally
            {
                updateWriteLock.Release();
            }
        }
    }
}
