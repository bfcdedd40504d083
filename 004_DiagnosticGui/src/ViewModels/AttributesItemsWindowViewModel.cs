/*
 * Backs the Attributes dialog, which searches the attribute provider's names and exports the
 * results as a PDF table. Each change to SearchInput is throttled for 800 ms and trimmed, then
 * passed to SearchAttribute, which filters the provider's items on a worker task. The results are
 * moved to the main thread and exposed as SearchResults. ExportAttributesCommand asks for a folder
 * and then writes a one-column table of the current result names on a background task.
 */
using DiagnosticGui.ViewModels.Menu;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Documents.PDF;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Events;
using Prism.Services.Dialogs;
using ReactiveUI;
using clsGlobals = Diagnostic.Common.clsGlobals;

namespace DiagnosticGui.ViewModels
{
    internal class AttributesItemsWindowViewModel : ReactiveDialogViewModelBase
    {
        private readonly ObservableAsPropertyHelper<IEnumerable<LabelValueViewModel>> _searchResults;
        private readonly ICSVAttributeProvider attributesProvider;

        private readonly IWindowService windowService;
        private string searchInput;
        private IDisposable attributesDisposable;

        public AttributesItemsWindowViewModel(IDataService dataService, IEventAggregator eventAggregator,
            IWindowService windowService) : base(eventAggregator)
        {
            this.windowService = windowService;
            // The data service must also implement ICSVAttributeProvider, or this cast throws
            // InvalidCastException while the dialog is built.
            attributesProvider = (ICSVAttributeProvider)dataService;
            IsBorderCornersEnabled = true;
            IsBorderResizeWidthEnabled = true;
            IsBorderResizeHeightEnabled = true;
            Title = "Attributes";

            // A change within 800 ms restarts the wait, so only the last term of a burst is
            // searched; WhenAnyValue also emits the current null value, so every item is listed
            // first, and SearchResults stays null until that first result arrives.
            _searchResults = this.WhenAnyValue(x => x.SearchInput).Throttle(TimeSpan.FromMilliseconds(800))
                .Select(term => term?.Trim()).SelectMany(SearchAttribute).ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.SearchResults);

            ExportAttributesCommand = new AsyncCommand(OnExport);
        }

        public string SearchInput
        {
            get => searchInput;
            set => this.RaiseAndSetIfChanged(ref searchInput, value);
        }

        public IEnumerable<LabelValueViewModel> SearchResults => _searchResults.Value;
        public ICommand ExportAttributesCommand { get; }

        private Task OnExport()
        {
            IDialogResult folderResult =
                windowService.SelectFolderDialog("PDF Export", Directory.GetCurrentDirectory());
            // Any result other than OK exports nothing and returns a completed task.
            if (folderResult.Result == ButtonResult.OK)
            {
                // The folder is read from the dialog parameter keyed by the literal text
                // "Constants.FilePath".
                string path = folderResult.Parameters.GetValue<string>("Constants.FilePath");
                IEnumerable<string> elements =
                    SearchResults.Select(x => x.Name).Where(x => !string.Equals(x, Constant.DefaultValue));
                // The returned task finishes only when the document has been composed and written.
                return Task.Factory.StartNew(() =>
                {
                    DranoviaTableDocument document = new DranoviaTableDocument("Attributes document",
                        clsGlobals.DeviceType.ToString(),
                        WindowsIdentity.GetCurrent().Name);
                    document.ImagePath = @"Resources\dranovia-logo-2-black.png";
                    object[] data =
                        {new TableDetails(new[] {new ColumnDetails {Name = "Attributes", Elements = elements}}), 48};
                    document.ComposeDocument(data);
                    document.Export(path);
                });
            }

            return Task.CompletedTask;
        }

        public override void OnDialogClosed()
        {
            base.OnDialogClosed();
            // Disposed after the base close handling, if it is set.
            attributesDisposable?.Dispose();
        }

        private Task<IEnumerable<LabelValueViewModel>> SearchAttribute(string term, CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
            {
                IEnumerable<string> items;

                // A null or empty term, including all-whitespace input after trimming, returns
                // every item; otherwise a case-insensitive substring match is used, so "temp"
                // matches "RoomTemp1".
                if (string.IsNullOrEmpty(term))
                    items = attributesProvider.AllSource.Items;
                else
                    items = attributesProvider.AllSource.Items.Where(x => x.Contains(term, StringComparison.OrdinalIgnoreCase));

                // Each name fills both AttributeName and Name; the token is passed to StartNew, so
                // an already cancelled search does not start.
                return items.Select(x => new LabelValueViewModel {AttributeName = x, Name = x});
            }, token);
        }
    }
}
