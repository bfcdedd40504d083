/*
 * A bindable field that shows and edits one device attribute, named by AttributeName. ReadValue
 * fetches the attribute through the data service, converts it by its data type into InputValue and
 * enables selection only for read-write fields. WriteValue sends InputValue as text and, unless
 * the device answers NACK, reads the value back. Both run on thread-pool tasks. The update command
 * writes when Return is pressed, and derived classes change that trigger by overriding
 * OnUpdateValue.
 */
using Diagnostic.Common.Data;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Util;
using Diagnostic.Common.ViewModels;
using Prism.Commands;
using Diagnostic.Common.Services.Abstract;

namespace DiagnosticGui.ViewModels.Menu
{
    public class LabelTextInputViewModel : DataViewModelBase, IInputDataDisplay
    {
        private string name;

        private object inputValue;

        /// <summary>
        /// Starts true; after each successful read, ReadValue sets it from the field's permission.
        /// </summary>
        private bool isSelectionEnabled = true;

        private bool isReadOnly = true;

        /// <summary>
        /// Passed as the last argument of every WriteAttribute call made by WriteValue.
        /// </summary>
        private bool writeOnly;

        private string toolTip;

        private bool isEnabled = true;

        private string unit;

        /// <summary>
        /// Shared with derived classes, which read and write through the same service.
        /// </summary>
        protected readonly IDataService DataService;
               
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public object InputValue
        {
            get => inputValue;
            set => SetProperty(ref inputValue, value);
        }

        public bool IsSelectionEnabled
        {
            get => isSelectionEnabled;
            set => SetProperty(ref isSelectionEnabled, value);
        }

        public bool IsReadOnly
        {
            get => isReadOnly;
            set => SetProperty(ref isReadOnly, value);
        }

        public bool WriteOnly
        {
            get => writeOnly;
            set => SetProperty(ref writeOnly, value);
        }

        public string ToolTip
        {
            get => toolTip;
            set => SetProperty(ref toolTip, value);
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }

        public string Unit 
        {
            get => unit;
            set => SetProperty(ref unit, value); 
        }

        public ICommand UpdateValueCommand { get; }

        public LabelTextInputViewModel(IDataService dataService)
        {
            DataService = dataService;
            // DelegateCommand<EventArgs> passes the command parameter, the view's event args, to
            // OnUpdateValue.
            UpdateValueCommand = new DelegateCommand<EventArgs>(OnUpdateValue);
        }

        /// <summary>
        /// Writes only for a Return key press; other keys and args that are not key events are
        /// ignored.
        /// </summary>
        protected virtual async void OnUpdateValue(EventArgs args)
        {
            if (args is KeyEventArgs keyEventArgs && keyEventArgs.Key == Key.Return)
            {
                await WriteValue();
            }
        }

        public virtual Task WriteValue()
        {
            // Run async operation off the GUI thread to avoid freezing the GUI
            return Task.Factory.StartNew(() =>
            {
                // A null input skips both the write and the read-back.
                if (InputValue != null)
                {
                    var returnState = DataService.WriteAttribute(new DataField(AttributeName), InputValue.ToString(), new byte[] { }, WriteOnly);
                    // Unless the device refused the write (NACK), the value is read back so the
                    // display shows what the device now holds.
                    if (returnState != ProtocolMsgType.NACK)
                    {
                        // The read-back task is not awaited, so the task WriteValue returns can
                        // finish before InputValue is refreshed.
                        ReadValue();
                    }
                }
            });
        }

        public virtual Task ReadValue()
        {
            // Run async operation off the GUI thread to avoid freezing the GUI
            return Task.Factory.StartNew(() =>
            {
                // If the read fails, nothing changes: InputValue and IsSelectionEnabled keep their
                // current values.
                if (DataService.ReadAttribute(AttributeName, out var datacontainer, out _))
                {
                    switch (datacontainer.DataType)
                    {
                        case AttributeDataType.DATA_TYPE_BYTEARRAY:
                            // Byte arrays become a sequence string formatted for this attribute
                            // name, strings are used as they are, and every other data type is
                            // read as a float.
                            InputValue = datacontainer.Bytearray.ToSequenceString(AttributeName);
                            break;

                        case AttributeDataType.DATA_TYPE_STRING:
                            InputValue = datacontainer.Stringtype;
                            break;
                        default:
                            InputValue = datacontainer.GetFloat();
                            break;
                    }

                    // The lookup key is the attribute name trimmed and lower-cased. Selection
                    // stays enabled only when the field is found and is READ_WRITE; a missing
                    // field or any other permission disables it.
                    if (DataService.Database.GetDatafieldByName(AttributeName.Trim().ToLower(), out var dataField) && dataField.ePermission == AttributeFieldPermission.READ_WRITE)
                    {
                        IsSelectionEnabled = true;
                        return;
                    }

                    IsSelectionEnabled = false;
                }
            });
        }
    }
}
