#pragma warning disable 1591

namespace DiagnosticGui.Views {
    
    
    /// <summary>
    /// DiagnosticEditorView
    /// </summary>
    public class DiagnosticEditorView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 15 "..\..\..\..\Views\DiagnosticEditorView.xaml"
        private RoslynPad.Editor.RoslynCodeEditor Editor;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// DiagnosticEditorView
        /// </summary>
        public DiagnosticEditorView() {
            this.InitializeComponent();
            
            loadedHandler = (object sender, System.Windows.RoutedEventArgs args) =>
            {
                this.Loaded -= this.loadedHandler;
            
              if (this.DataContext is Diagnostic.Common.ViewModels.Abstract.IEditorViewModel)
              {
                ((Diagnostic.Common.ViewModels.Abstract.IEditorViewModel) this.DataContext).PropertyChanged += this.ModelOnPropertyChanged;
              }
            
            };
            unloadedHandler = (object sender, System.Windows.RoutedEventArgs args) =>
            {
                this.Unloaded -= this.unloadedHandler;
              this.Editor.Document.TextChanged -= this.OnDocumentTextChanged;
            };
            
            this.Loaded += loadedHandler;
            this.Unloaded += unloadedHandler;
        }
        
        private readonly System.Windows.RoutedEventHandler loadedHandler;
        
        private readonly System.Windows.RoutedEventHandler unloadedHandler;
        
        private void ModelOnPropertyChanged(
          object sender,
          System.ComponentModel.PropertyChangedEventArgs e)
        {
          if (!(sender is Diagnostic.Common.ViewModels.Abstract.IEditorViewModel viewModel) || !"Code".Equals(e.PropertyName))
            return;
          viewModel.PropertyChanged -=  this.ModelOnPropertyChanged;
          viewModel.DocumentId = this.Editor.Initialize(viewModel.Host, new  Diagnostic.Common.Editor.MaterialDesignClassificationHighlightColors(), System.Environment.CurrentDirectory, viewModel.Code);
          viewModel.GetSelection = () => new  Microsoft.CodeAnalysis.Text.TextSpan(this.Editor.SelectionStart, this.Editor.SelectionLength);
          this.Editor.Document.TextChanged += this.OnDocumentTextChanged;
        }
        
        private void OnDocumentTextChanged(object source, System.EventArgs args)
        {
          if (!(this.DataContext is Diagnostic.Common.ViewModels.Abstract.IEditorViewModel))
            return;
          ((Diagnostic.Common.ViewModels.Abstract.IEditorViewModel) this.DataContext).Code = this.Editor.Document.Text;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DiagnosticGUI;component/views/diagnosticeditorview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\DiagnosticEditorView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Editor = ((RoslynPad.Editor.RoslynCodeEditor)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
