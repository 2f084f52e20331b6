/*
 * Last page after a trial extension. Next closes the owner with a true dialog result.
 */
using TELTANOR.Components.Activation.Windows.ViewModels;

namespace TELTANOR.Components.Activation.Windows.Views;

public partial class TrialExtendedPage
{
    public TrialExtendedPage()
    {
        InitializeComponent();
    }

    public override void Next()
    {
        Owner.DialogResult = true;
        Owner.Close();
    }
}
