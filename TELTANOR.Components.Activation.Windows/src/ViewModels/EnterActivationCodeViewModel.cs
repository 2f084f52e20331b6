/*
 * Validates an entered activation code through the activation service and turns the result into a
 * message, where null means success.
 */
using System.Threading.Tasks;

namespace TELTANOR.Components.Activation.Windows.ViewModels
{
    public class EnterActivationCodeViewModel : ActivationViewModel
    {
        public async Task<string> Activate()
        {
            if (string.IsNullOrEmpty(ActivationCode))
            {
                return "You must enter the activation code.";
            }

            var result = await ActivationWizard.Current.ActivationService.Activate(ActivationCode).ConfigureAwait(false);

            // Valid and OfflineValid both succeed; Tampered gets its own message and every other
            // result gets the generic one.
            return result == ActivationValidationResult.Valid || result == ActivationValidationResult.OfflineValid ? null : 
                result == ActivationValidationResult.Tampered ? "The activation code entered is invalid." : 
                    "The activation code entered is not a valid activation code provided by Example Vendor.";
        }
    }
}
