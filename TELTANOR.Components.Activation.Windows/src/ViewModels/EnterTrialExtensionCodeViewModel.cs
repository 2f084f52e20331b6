/*
 * Extends the trial with an entered code and returns null on success or an error message
 * otherwise.
 */
namespace TELTANOR.Components.Activation.Windows.ViewModels
{
    public class EnterTrialExtensionCodeViewModel : ActivationViewModel
    {
        public string TrialExtensionCode { get; set; }

        public string ExtendTrial()
        {
            if (string.IsNullOrEmpty(TrialExtensionCode))
            {
                return "You must enter the trial extension code.";
            }

            // The product checks the code first, and only if it passes does the service perform
            // the extension; either failure yields the same message.
            if (!ActivationWizard.Current.ActivationService.ActivationProduct.ValidateTrialExtendCode(TrialExtensionCode))
            {
                return "The trial extension code entered is invalid.";
            }

            if (ActivationWizard.Current.ActivationService.ExtendTrial(TrialExtensionCode))
            {
                return null;
            }
            
            return "The trial extension code entered is invalid.";
        }
    }
}
