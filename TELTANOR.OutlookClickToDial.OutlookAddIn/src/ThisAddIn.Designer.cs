namespace TELTANOR.OutlookClickToDial.OutlookAddIn {
    
    /// <summary>
    /// The add-in Outlook loads (the host item part): takes Outlook's Application from the host and
    /// registers itself in <see cref="Globals"/>.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase {
        
        internal Microsoft.Office.Interop.Outlook.Application Application;
        
        /// <param name="serviceProvider">The host's services; they hand out Outlook's Application.</param>
        public ThisAddIn(global::System.IServiceProvider serviceProvider) : base(serviceProvider) {
        }
        
        protected override void Initialize() {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
        }
        
        protected override void FinishInitialization() {
            this.InternalStartup();
        }
    }
    
    /// <summary>
    /// The add-in's objects, for code that is not handed them.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed partial class Globals {
        
        private Globals() {
        }
        
        internal static ThisAddIn ThisAddIn;
    }
}
