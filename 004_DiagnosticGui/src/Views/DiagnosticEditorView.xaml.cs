using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Diagnostic.Common.Editor;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.ViewModels;
using Microsoft.CodeAnalysis.Text;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Script editor dialog. Once the view model has read the file (its Code changes), the editor
    /// shows it as a document of the view model's Roslyn host; edits go back into Code.
    /// </summary>
    public partial class DiagnosticEditorView : UserControl
    {
        public DiagnosticEditorView()
        {
            InitializeComponent();

            loadedHandler = (sender, args) =>
            {
                Loaded -= loadedHandler;

                if (DataContext is IEditorViewModel editorViewModel)
                {
                    editorViewModel.PropertyChanged += ModelOnPropertyChanged;
                }

                // The file is read once the view is there to receive its text.
                if (DataContext is DiagnosticEditorViewModel viewModel)
                {
                    viewModel.LoadCommand.Execute(null);
                }
            };
            unloadedHandler = (sender, args) =>
            {
                Unloaded -= unloadedHandler;
                Editor.Document.TextChanged -= OnDocumentTextChanged;
            };

            Loaded += loadedHandler;
            Unloaded += unloadedHandler;
        }

        private readonly RoutedEventHandler loadedHandler;

        private readonly RoutedEventHandler unloadedHandler;

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IEditorViewModel viewModel) || !"Code".Equals(e.PropertyName))
                return;
            viewModel.PropertyChanged -= ModelOnPropertyChanged;
            viewModel.DocumentId = Editor.Initialize(viewModel.Host, new MaterialDesignClassificationHighlightColors(), Environment.CurrentDirectory, viewModel.Code);
            viewModel.GetSelection = () => new TextSpan(Editor.SelectionStart, Editor.SelectionLength);
            Editor.Document.TextChanged += OnDocumentTextChanged;
        }

        private void OnDocumentTextChanged(object source, EventArgs args)
        {
            if (!(DataContext is IEditorViewModel viewModel))
                return;
            viewModel.Code = Editor.Document.Text;
        }
    }
}
