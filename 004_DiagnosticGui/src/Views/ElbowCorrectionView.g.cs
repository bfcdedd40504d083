#pragma warning disable 1591

namespace DiagnosticGui.Views {
    
    
    /// <summary>
    /// ElbowCorrectionView
    /// </summary>
    public class ElbowCorrectionView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 11 "..\..\..\..\Views\ElbowCorrectionView.xaml"
        internal System.Windows.Controls.Grid gridElbow;
        
        #line default
        #line hidden
        
        
        #line 12 "..\..\..\..\Views\ElbowCorrectionView.xaml"
        internal System.Windows.Controls.ComboBox cboElbowObstructionType;
        
        #line default
        #line hidden
        
        
        #line 13 "..\..\..\..\Views\ElbowCorrectionView.xaml"
        internal System.Windows.Controls.ComboBox cboElbowObstructionDistance;
        
        #line default
        #line hidden
        
        
        #line 14 "..\..\..\..\Views\ElbowCorrectionView.xaml"
        internal System.Windows.Controls.ComboBox cboElbowOrientation;
        
        #line default
        #line hidden
        
        
        #line 24 "..\..\..\..\Views\ElbowCorrectionView.xaml"
        internal System.Windows.Controls.Button buttonElbowSaveValues;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\..\..\Views\ElbowCorrectionView.xaml"
        internal System.Windows.Controls.Button buttonElbowLoadValues;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// ElbowCorrectionView
        /// </summary>
        public ElbowCorrectionView() {
            this.InitializeComponent();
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
            System.Uri resourceLocater = new System.Uri("/DiagnosticGUI;component/views/elbowcorrectionview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\ElbowCorrectionView.xaml"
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
            this.gridElbow = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.cboElbowObstructionType = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 3:
            this.cboElbowObstructionDistance = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 4:
            this.cboElbowOrientation = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 5:
            this.buttonElbowSaveValues = ((System.Windows.Controls.Button)(target));
            return;
            case 6:
            this.buttonElbowLoadValues = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
