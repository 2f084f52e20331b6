/*
 * Modal wait window that, once loaded, submits the view model's telemetry report, optionally
 * starts a new instance of the entry assembly, then ends the process.
 */
using TELTANOR.Components.Telemetry.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace TELTANOR.Components.Telemetry.Windows
{
    public partial class ClosingWindow : Window<ClosingViewModel>
    {
        public ClosingWindow() {
            InitializeComponent();
        }
        private async void Window_Loaded(object sender, EventArgs e) {
            Cursor = Cursors.Wait;
            try {
                await TelemetryService.Current.SubmitAsync(ViewModel.TelemetryReport);
                if (ViewModel.Restart) {
                    Process.Start(AppInformation.EntryAssembly.CodeBase);
                }
                Environment.Exit(1);
            }
            finally {
                // Environment.Exit skips this finally block, so the cursor is only restored when
                // submitting or relaunching throws.
                Cursor = Cursors.Arrow;
            }
        }
    }
}
