/*
 * Closing page of the transfer flow. Next sets a true dialog result on the owner and closes it, so
 * ShowTransferActivation in ActivationWizard returns true.
 */
using TELTANOR.Components.Activation.Windows.ViewModels;
using TELTANOR.Components.Windows;
using System.Windows;

namespace TELTANOR.Components.Activation.Windows.Views;

public partial class TransferCompletePage
{
    public TransferCompletePage()
    {
        InitializeComponent();
    }

    private void clientServicesHyperlink_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.LaunchBrowser("https://www.vendor.example/ClientServices");
    }

    public override void Next()
    {
        Owner.DialogResult = true;
        Owner.Close();
    }
}
