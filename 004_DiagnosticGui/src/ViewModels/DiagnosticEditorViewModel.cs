/*
 * Backs a dialog that edits one script file inside a Roslyn-hosted C# editor. On dialog open it
 * takes the file path, the RoslynHost and an optional maximize flag from the dialog parameters.
 * The view supplies DocumentId and the GetSelection delegate, and runs LoadCommand to read the
 * file. Format, comment, uncomment and rename each fetch the current Document from Host by
 * DocumentId and push a changed Document back with Host.UpdateDocument. Closing compares Code with
 * the text last loaded or saved, and may ask the user to save first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels.Abstract;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Text;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using RoslynPad.Roslyn;
using RoslynPad.Roslyn.Rename;

namespace DiagnosticGui.ViewModels
{
    public class DiagnosticEditorViewModel : DialogViewModelBase, IEditorViewModel
    {
        private string filePath;
        private readonly IDialogService dialogService;
        private string initialCode;
        private IDialogResult dialogResult;
        private WindowState windowState;

        /// <summary>
        /// Identifies the editor's document in Host; set from outside, and every editing command
        /// looks the document up with it.
        /// </summary>
        public DocumentId DocumentId { get; set; }

        public RoslynHost Host { get; set; }

        public string FilePath
        {
            get => filePath;
            set => SetProperty(ref filePath, value);
        }

        /// <summary>
        /// Supplied by the view to report the current editor selection; the comment and rename
        /// commands return without changes while it is null.
        /// </summary>
        public Func<TextSpan> GetSelection { get; set; }

        /// <summary>
        /// State of the dialog's window; the dialog window follows it.
        /// </summary>
        public WindowState WindowState
        {
            get => windowState;
            set => SetProperty(ref windowState, value);
        }

        public string Code { get; set; }

        /// <summary>
        /// Compares against the text captured by the last load or save, so it needs OnLoaded to
        /// have run before it is read.
        /// </summary>
        public bool IsModified => !initialCode.Equals(Code);
        public ICommand LoadCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand FormatCommand { get; }

        public ICommand CommentSelectionCommand { get; }

        public ICommand UncommentSelectionCommand { get; }

        public ICommand RenameSymbolCommand { get; }

        public DiagnosticEditorViewModel(IDialogService dialogService, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            this.dialogService = dialogService;
            Title = "Editor";
            LoadCommand = new DelegateCommand(OnLoaded);
            SaveCommand = new DelegateCommand(OnSave);
            FormatCommand = new DelegateCommand(OnFormat);
            CommentSelectionCommand = new DelegateCommand(async () =>
            {
                await CommentUncommentSelection(CommentAction.Comment);
            });

            UncommentSelectionCommand = new DelegateCommand(async () =>
            {
                await CommentUncommentSelection(CommentAction.Uncomment);
            });

            RenameSymbolCommand = new DelegateCommand(async () => {
                await RenameSymbol();
            });
        }


        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            if(parameters.ContainsKey("NavParams.Target"))
            {
                FilePath = parameters.GetValue<string>("NavParams.Target");
                Title = $"Editor {FilePath}";
            }

            if (parameters.ContainsKey("NavParams.Host"))
            {
                Host = parameters.GetValue<RoslynHost>("NavParams.Host");
            }

            // Any value under this key maximizes the window; the value itself is not read.
            if (parameters.ContainsKey("NavParams.WindowState"))
            {
                WindowState = WindowState.Maximized;
            }
        }

        public override bool CanCloseDialog()
        {
            if (IsModified)
            {
                // The switch below reads the dialogResult that this callback stores.
                dialogService.ShowDialog("UserInputDialogViewModel", new DialogParameters
                {
                    {"NavParams.Title", "Save file"},
                    {"NavParams.Message", "Do you want to save script file ?"}
                }, result =>
                {
                    dialogResult = result;
                });

                // No closes without saving, Yes or OK save and then close, and every other button
                // keeps the dialog open.
                switch (dialogResult.Result)
                {
                    case ButtonResult.Cancel:
                    case ButtonResult.Abort:
                    case ButtonResult.Retry:
                    case ButtonResult.None:
                    case ButtonResult.Ignore:
                        return false;
                    case ButtonResult.No:
                        break;
                    case ButtonResult.Yes:
                    case ButtonResult.OK:
                        OnSave();
                        break;
                }
            }

            return true;
        }

        private async void OnLoaded()
        {
            // The read runs on a pool thread, and the result is assigned back here after the
            // await.
            Code = await Task.Factory.StartNew(() => File.ReadAllText(FilePath));
            // The loaded text becomes the baseline for IsModified.
            initialCode = Code;
            // Code is a plain auto-property, so the view only learns of the new text through this
            // explicit notification.
            RaisePropertyChanged(nameof(Code));
        }

        private async void OnSave()
        {
            await Task.Factory.StartNew(() => File.WriteAllText(FilePath, Code));
            // Resets the baseline, so IsModified is false until the text changes again.
            initialCode = Code;
        }

        private async void OnFormat()
        {
            // Formats whatever Host currently holds for DocumentId, so a call right after another
            // UpdateDocument formats the updated text.
            var document = Host.GetDocument(DocumentId);
            if (document != null)
            {
                var formattedDocument = await Microsoft.CodeAnalysis.Formatting.Formatter.FormatAsync(document);
                Host.UpdateDocument(formattedDocument);
            }
        }

        /// <summary>
        /// Works on whole lines rather than on the selected characters, and sends all edits to Host
        /// as one text change set.
        /// </summary>
        private async Task CommentUncommentSelection(CommentAction action)
        {
            var document = Host.GetDocument(DocumentId);
            if (document == null)
            {
                return;
            }

            if (GetSelection == null)
            {
                return;
            }

            var selection = GetSelection();
            // An empty selection (a bare caret) does nothing.
            if (selection.Length == 0)
            {
                return;
            }
            // The rest of this method resumes on the calling (UI) thread, including the
            // UpdateDocument call.
            var text = await document.GetTextAsync();

            var changes = new List<TextChange>();

            var lines = text.Lines.SkipWhile(x => !x.SpanIncludingLineBreak.OverlapsWith(selection)).TakeWhile(x => x.SpanIncludingLineBreak.OverlapsWith(selection)).ToArray();

            if (action == CommentAction.Comment)
            {
                foreach (var line in lines)
                {
                    // Whitespace-only lines stay uncommented; the other lines get "//" at column
                    // 0, ahead of any indentation.
                    if (!string.IsNullOrWhiteSpace(text.GetSubText(line.Span).ToString()))
                    {
                        changes.Add(new TextChange(new TextSpan(line.Start, 0), "//"));
                    }
                }
            }
            else if (action == CommentAction.Uncomment)
            {
                foreach (var line in lines)
                {
                    var lineText = text.GetSubText(line.Span).ToString();
                    // Leading whitespace is skipped, so in "    // x" IndexOf finds the marker at
                    // offset 4, and the two characters at line.Start + 4 are deleted.
                    if (lineText.TrimStart().StartsWith("//", StringComparison.Ordinal))
                    {
                        changes.Add(new TextChange(new TextSpan(line.Start + lineText.IndexOf("//", StringComparison.Ordinal), 2), string.Empty));
                    }
                }
            }

            if (changes.Count == 0)
            {
                return;
            }

            Host.UpdateDocument(document.WithText(text.WithChanges(changes)));

            if (action == CommentAction.Uncomment)
            {
                // Formatting afterwards re-indents the lines that lost their markers.
                OnFormat();
            }
        }

        private async Task RenameSymbol()
        {
            var document = Host.GetDocument(DocumentId);
            if (document == null || GetSelection == null)
            {
                return;
            }

            // Uses only the start of the selection to find the symbol; if no renameable symbol is
            // found there, nothing is shown.
            var symbol = await RenameHelper.GetRenameSymbol(document, GetSelection().Start);
            if (symbol == null)
            {
                return;
            }

            // The input dialog is pre-filled with the current symbol name, and its edited value
            // comes back under the same "NavParams.Target" key.
            dialogService.ShowDialog("UserInputDataDialogViewModel", new DialogParameters
            {
                {"NavParams.Target", symbol.Name},
                {"NavParams.Size", SizeToContent.WidthAndHeight},
                {"NavParams.Label", "Name:"},
                {"NavParams.Title", "Rename symbol " + symbol.Name}
            }, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    if (result.Parameters.ContainsKey("NavParams.Target"))
                    {
                        OnRenameSymbolResult(result, document, symbol);
                    }
                }
            });
        }

        private async void OnRenameSymbolResult(IDialogResult result, Document document, ISymbol symbol)
        {
            // Renames the symbol across the whole solution using the solution's own options, but
            // only this editor's document is then pushed back to Host.
            var solution = await Microsoft.CodeAnalysis.Rename.Renamer.RenameSymbolAsync(document.Project.Solution, symbol, result.Parameters.GetValue<string>("NavParams.Target"), document.Project.Solution.Options);
            var renameDocument = solution.GetDocument(DocumentId);
            Host.UpdateDocument(renameDocument);
        }
    }
}
