#pragma warning disable 1591

namespace DiagnosticGui.Views {
    
    
    /// <summary>
    /// AuxInputOutputView
    /// </summary>
    public class AuxInputOutputView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 11 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.TextBox cboAOutMax1;
        
        #line default
        #line hidden
        
        
        #line 12 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboAnalogOut;
        
        #line default
        #line hidden
        
        
        #line 13 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboAnalogOutAlarmEnable;
        
        #line default
        #line hidden
        
        
        #line 14 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboAnalogOutrange;
        
        #line default
        #line hidden
        
        
        #line 15 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboAnalogOutDamping;
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboFlowUnits;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboVolumeUnit;
        
        #line default
        #line hidden
        
        
        #line 20 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.TextBox cboMaxFreq;
        
        #line default
        #line hidden
        
        
        #line 21 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.TextBox cboMaxFlowatFreq;
        
        #line default
        #line hidden
        
        
        #line 24 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboDO1Config;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboPulseDur1;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboscalePulse1;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboDO2Config;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboPulseDur2;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboscale2;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboDO3Config;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboPulseDur3;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.ComboBox cboScale3;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\..\..\Views\AuxInputOutputView.xaml"
        internal System.Windows.Controls.Button buttonWriteValues;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// AuxInputOutputView
        /// </summary>
        public AuxInputOutputView() {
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
            System.Uri resourceLocater = new System.Uri("/DiagnosticGUI;component/views/auxinputoutputview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\AuxInputOutputView.xaml"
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
            this.cboAOutMax1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 2:
            this.cboAnalogOut = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 3:
            this.cboAnalogOutAlarmEnable = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 4:
            this.cboAnalogOutrange = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 5:
            this.cboAnalogOutDamping = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 6:
            this.cboFlowUnits = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 7:
            this.cboVolumeUnit = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 8:
            this.cboMaxFreq = ((System.Windows.Controls.TextBox)(target));
            return;
            case 9:
            this.cboMaxFlowatFreq = ((System.Windows.Controls.TextBox)(target));
            return;
            case 10:
            this.cboDO1Config = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 11:
            this.cboPulseDur1 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 12:
            this.cboscalePulse1 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 13:
            this.cboDO2Config = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 14:
            this.cboPulseDur2 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 15:
            this.cboscale2 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 16:
            this.cboDO3Config = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 17:
            this.cboPulseDur3 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 18:
            this.cboScale3 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 19:
            this.buttonWriteValues = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
