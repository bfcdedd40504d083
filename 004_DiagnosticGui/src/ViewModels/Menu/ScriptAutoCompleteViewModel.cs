/*
 * Backs a script input box that offers attribute and operator suggestions and keeps a history of
 * accepted commands. DataReady fills the shared hint list once per connection, with one entry per
 * available data field followed by the operator entries, and a disconnect clears the flag so the
 * next DataReady rebuilds the list. Changes to Filter go through a throttled reactive pipeline
 * into Search, whose result becomes Suggestions. Return hands the text to the script processor,
 * Left and Right Ctrl walk the history, and moving the window, changing its state or losing focus
 * closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Scripts.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Abstract;
using ReactiveUI;

namespace DiagnosticGui.ViewModels.Menu
{
    internal class ScriptAutoCompleteViewModel : ReactiveViewModelBase, INotified<DiagnosticGui.Constants.ApplicationStates>
    {
        private string filter;
        private bool isSuggestionsOpen;

        private readonly IDataService dataService;
        private readonly IFactory<AttributeViewModel> attributeViewModelFactory;
        private readonly IScriptProcessor<string> scriptProcessor;
        private readonly Func<string, string> updateCommandResult;
        private readonly IObserverNotifier<DiagnosticGui.Constants.ApplicationStates> applicationNotifier;
        private readonly IList<string> previousCommands;
        private readonly ObservableAsPropertyHelper<IEnumerable<IHintDisplay>> suggestions;
        /// <summary>
        /// Hint list shared by DataReady and Search; both use it only while holding a lock on this
        /// list object.
        /// </summary>
        private IList<IHintDisplay> data;
        /// <summary>
        /// Operator hints are appended after the attribute hints, and Search offers them once the
        /// text exactly names a hint.
        /// </summary>
        private readonly string[] Operations = new[] { "?", "=", "!", "+", "-", "/", "*", ":" };
        /// <summary>
        /// True once the hint list has been built for the current connection; Update resets it on
        /// disconnect.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Position in previousCommands shown by Ctrl navigation; -1 means no entry has been
        /// recalled yet.
        /// </summary>
        private int commandLookupIndex;

        public string Filter
        {
            get => filter;
            set => this.RaiseAndSetIfChanged(ref filter, value);
        }

        public bool IsSuggestionsOpen
        {
            get => isSuggestionsOpen;
            set => this.RaiseAndSetIfChanged(ref isSuggestionsOpen, value);
        }

        public IEnumerable<IHintDisplay> Suggestions => suggestions.Value;

        public ICommand ExecuteScriptCommand { get; }
        public ICommand FilterChangedCommand { get; }

        public ScriptAutoCompleteViewModel(IDataService dataService,
            IFactory<AttributeViewModel> attributeViewModelFactory,
            IApplicationService applicationService,
            IScriptProcessor<string> scriptProcessor,
            Func<string, string> updateCommandResult)
        {
            filter = string.Empty;
            previousCommands = new List<string>();
            data = new List<IHintDisplay>();
            commandLookupIndex = -1;

            this.dataService = dataService;
            this.attributeViewModelFactory = attributeViewModelFactory;
            this.scriptProcessor = scriptProcessor;
            this.updateCommandResult = updateCommandResult;
            applicationNotifier = (IObserverNotifier<DiagnosticGui.Constants.ApplicationStates>)applicationService;

            applicationNotifier.Subscribe(this);
            dataService.DataReady += DataReady;

            // Each Filter change moves to the task pool and waits until 500 ms pass with no
            // further change, then it is trimmed and searched, and the result is exposed as
            // Suggestions.
            suggestions = this.WhenAnyValue(x => x.Filter)
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(term => term?.Trim())
                .SelectMany(Search)
                .ToProperty(this, x => x.Suggestions);

            ExecuteScriptCommand = new AsyncCommand<KeyEventArgs>(OnExecuteScript, this);
            FilterChangedCommand = new AsyncCommand<object>(OnFilterChanged, this);
            applicationService.MainWindowStateChanged += MainWindowStateChanged;
            applicationService.LostFocus += OnApplicationLostFocus;
            applicationService.LocationChanged += MainWindowLocationChanged;
        }

        /// <summary>
        /// Only a disconnect matters here: clearing initialized lets the next DataReady rebuild the
        /// hints from the new connection's fields.
        /// </summary>
        public void Update(DiagnosticGui.Constants.ApplicationStates state)
        {
            if (state == DiagnosticGui.Constants.ApplicationStates.DISCONNECTED)
            {
                initialized = false;
            }
        }

        private void MainWindowLocationChanged(object sender, EventArgs e)
        {
            // Moving the main window, changing its state or losing focus all close the suggestion
            // popup.
            IsSuggestionsOpen = false;
        }

        private void OnApplicationLostFocus(object sender, RoutedEventArgs e)
        {
            IsSuggestionsOpen = false;
        }

        private void MainWindowStateChanged(object sender, WindowState e)
        {
            IsSuggestionsOpen = false;
        }

        /// <summary>
        /// Only string parameters update Filter; any other parameter is ignored.
        /// </summary>
        private Task OnFilterChanged(object parameter)
        {
            if (parameter is string filter)
            {
                Filter = filter;
            }
            return Task.CompletedTask;
        }

        private Task<IEnumerable<IHintDisplay>> Search(string term, CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
            {
                IEnumerable<IHintDisplay> result = Array.Empty<IHintDisplay>();

                lock (data)
                {
                    // Checks the current Filter text: an exact match with a hint lists only the
                    // operator entries, non-empty text lists hints that contain it while ignoring
                    // case, and empty text lists nothing.
                    if (IsAttribute(filter))
                    {
                        result = data.Where(x => x.Type == HintType.Operation).ToList();
                    }
                    else if (!string.IsNullOrEmpty(filter))
                    {
                        // Default suggestions based on input
                        result = data.Where(x => x.Hint.ToLower().Contains(filter.ToLower())).ToList();
                    }
                }
                return result;
            }, token);
        }

        private bool IsAttribute(string target)
        {
            // Exact, case-sensitive comparison against every hint, operator entries included, so a
            // lone operator such as "=" also returns the operator list.
            return data.FirstOrDefault(x => string.Equals(x.Hint, target)) != null;
        }

        private void DataReady(object sender, EventArgs e)
        {
            lock (data)
            {
                // Repeated DataReady events between disconnects leave the list as it is.
                if (!initialized)
                {
                    data.Clear();

                    // Attribute hints come only from a service that implements IDataFieldProvider;
                    // otherwise the list holds just the operators.
                    if (dataService is IDataFieldProvider provider)
                    {
                        foreach (DataField dataField in provider.AvailableDataFields)
                        {
                            data.Add(attributeViewModelFactory.GetInstance(dataField));
                        }
                    }

                    AddDefault();
                    initialized = true;
                }
            }
        }

        private void AddDefault()
        {
            foreach (string operation in Operations)
            {
                data.Add(new OperationViewModel(operation));
            }
        }

        private async Task OnExecuteScript(KeyEventArgs args)
        {
            string function = MethodBase.GetCurrentMethod().Name;
            try
            {
                // Filter is cleared before processing, so the box empties even when the script
                // fails; only inputs the processor accepts join the history.
                if (args.Key == Key.Return && !string.IsNullOrEmpty(Filter))
                {
                    string command = Filter;

                    Filter = string.Empty;

                    if (await scriptProcessor.ProcessInput(command))
                    {
                        previousCommands.Add(command);
                    }

                    // Update last command result field
                    if (scriptProcessor is IScriptResultNotifier processor)
                    {
                        // The processor's last result text goes to the callback whenever the
                        // processor can report one, whether or not the input was accepted.
                        updateCommandResult.Invoke(processor.LastOperationResult);
                    }
                }

                if (args.Key == Key.LeftCtrl)
                {
                    // Left Ctrl steps back and wraps around: with three commands, presses show
                    // index 2, then 1, then 0, and the next press returns to 2.
                    if (commandLookupIndex > previousCommands.Count || commandLookupIndex <= 0)
                    {
                        commandLookupIndex = previousCommands.Count - 1;
                    }
                    else
                    {
                        commandLookupIndex--;
                    }

                    // With an empty history the index ends at -1 and Filter is left untouched.
                    if (previousCommands.Count > 0 && commandLookupIndex > -1)
                    {
                        LogFile.LogInfo($"Restoring previous text (--) .. #{commandLookupIndex + 1} '{Filter}'");
                        Filter = previousCommands[commandLookupIndex];
                    }
                }
                else if (args.Key == Key.RightCtrl)
                {
                    // Right Ctrl steps forward and wraps around: with no selection or at the last
                    // index it restarts at 0, so with three commands it shows 0, 1, 2, 0.
                    if (commandLookupIndex < 0 || commandLookupIndex >= (previousCommands.Count - 1))
                    {
                        commandLookupIndex = 0;
                    }
                    else
                    {
                        commandLookupIndex++;
                    }

                    // The index becomes 0 even when the history is empty, so this count check is
                    // what keeps the read in range.
                    if (previousCommands.Count > 0 && commandLookupIndex > -1)
                    {
                        Filter = previousCommands[commandLookupIndex];
                        LogFile.LogInfo("Restoring previous text (++) .. #" + (commandLookupIndex + 1) + " '" + Filter + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in processing or navigation is logged and does not propagate out of
                // the command.
                string details = "Handling Terminal Input KeyDown";
                LogFile.LogError(function, details, ex, true, false, false);
            }
        }
    }
}
