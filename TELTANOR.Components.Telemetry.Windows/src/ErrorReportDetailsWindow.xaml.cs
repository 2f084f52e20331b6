/*
 * Details dialog over the shared error report view model; its close button ends the dialog with a
 * false result.
 */
using TELTANOR.Components.Telemetry.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System.Windows;

namespace TELTANOR.Components.Telemetry.Windows
{
    public partial class ErrorReportDetailsWindow : Window<ErrorReportViewModel>
    {
        public ErrorReportDetailsWindow() {
            InitializeComponent();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }
    }
}
