#pragma warning disable 1591

namespace TELTANOR.ExchangeConnector.ServerMessageViewer {
    
    
    /// <summary>
    /// ServerMessageViewerWindow
    /// </summary>
    public partial class ServerMessageViewerWindow : TELTANOR.Components.Windows.Window<TELTANOR.ExchangeConnector.ServerMessageViewer.ViewModels.ServerMessageViewerViewModel>, System.Windows.Markup.IComponentConnector {
        
        
        #line 126 "..\..\ServerMessageViewerWindow.xaml"
        internal System.Windows.Controls.Image image;
        
        #line default
        #line hidden
        
        
        #line 192 "..\..\ServerMessageViewerWindow.xaml"
        internal System.Windows.Controls.Button connectButton;
        
        #line default
        #line hidden
        
        
        #line 193 "..\..\ServerMessageViewerWindow.xaml"
        internal System.Windows.Controls.Button cancelButton;
        
        #line default
        #line hidden
        
        
        #line 195 "..\..\ServerMessageViewerWindow.xaml"
        internal System.Windows.Controls.Button viewCompleteMessageButton;
        
        #line default
        #line hidden
        
        
        #line 196 "..\..\ServerMessageViewerWindow.xaml"
        internal System.Windows.Controls.Button deleteMessageButton;
        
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
            System.Uri resourceLocater = new System.Uri("/ServerMessageViewer;component/servermessageviewerwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ServerMessageViewerWindow.xaml"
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
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            return;
            case 2:
            this.image = ((System.Windows.Controls.Image)(target));
            return;
            case 3:
            this.connectButton = ((System.Windows.Controls.Button)(target));
            
            #line 192 "..\..\ServerMessageViewerWindow.xaml"
            this.connectButton.Click += new System.Windows.RoutedEventHandler(this.connectButton_Click);
            
            #line default
            #line hidden
            return;
            case 4:
            this.cancelButton = ((System.Windows.Controls.Button)(target));
            
            #line 193 "..\..\ServerMessageViewerWindow.xaml"
            this.cancelButton.Click += new System.Windows.RoutedEventHandler(this.cancelButton_Click);
            
            #line default
            #line hidden
            return;
            case 5:
            this.viewCompleteMessageButton = ((System.Windows.Controls.Button)(target));
            
            #line 195 "..\..\ServerMessageViewerWindow.xaml"
            this.viewCompleteMessageButton.Click += new System.Windows.RoutedEventHandler(this.viewCompleteMessageButton_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.deleteMessageButton = ((System.Windows.Controls.Button)(target));
            
            #line 196 "..\..\ServerMessageViewerWindow.xaml"
            this.deleteMessageButton.Click += new System.Windows.RoutedEventHandler(this.deleteMessageButton_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
