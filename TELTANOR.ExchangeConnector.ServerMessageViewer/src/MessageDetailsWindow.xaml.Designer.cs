#pragma warning disable 1591

namespace TELTANOR.ExchangeConnector.ServerMessageViewer {
    
    
    /// <summary>
    /// MessageDetailsWindow
    /// </summary>
    public partial class MessageDetailsWindow : TELTANOR.Components.Windows.Window<TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels.MessageDetailsViewModel>, System.Windows.Markup.IComponentConnector {
        
        
        #line 56 "..\..\MessageDetailsWindow.xaml"
        internal System.Windows.Controls.TabControl tabControl;
        
        #line default
        #line hidden
        
        
        #line 81 "..\..\MessageDetailsWindow.xaml"
        internal System.Windows.Controls.TabItem rawMessageTabItem;
        
        #line default
        #line hidden
        
        
        #line 110 "..\..\MessageDetailsWindow.xaml"
        internal System.Windows.Controls.WebBrowser htmlViewWebBrowser;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
            System.Uri resourceLocater = new System.Uri("/ServerMessageViewer;component/messagedetailswindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\MessageDetailsWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            return;
            case 2:
            this.tabControl = ((System.Windows.Controls.TabControl)(target));
            return;
            case 3:
            this.rawMessageTabItem = ((System.Windows.Controls.TabItem)(target));
            return;
            case 4:
            this.htmlViewWebBrowser = ((System.Windows.Controls.WebBrowser)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
