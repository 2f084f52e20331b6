/*
 * Transfers the license to the entered account. It checks the fields, asks the activation service
 * to transfer, and on Success completes the transfer with the same credentials. Each outcome maps
 * to a user message, with null meaning success; network and cancellation failures become a message
 * too, while any other exception reaches the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELTANOR.Components.Activation.Windows.ViewModels
{
    public class TransferActivationViewModel : ActivationViewModel
    {
        public string Email { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Fields are checked in order, so an empty email is reported even when the password is
        /// also empty.
        /// </summary>
        public async Task<string> TransferActivation() 
        {
            if (string.IsNullOrEmpty(Email))
            {
                return "You must enter the email address of your account used when purchasing.";
            }

            if (string.IsNullOrEmpty(Password))
            {
                return "You must enter the password of your account used when purchasing.";
            }

            try
            {
                var result = await ActivationWizard.Current.ActivationService.TransferActivation(Email, Password).ConfigureAwait(false);
                // Both awaits sit inside the try, so their network errors get the same handling.
                if (result == LicenseTransferResult.Success)
                {
                    // The completion step runs only after the service reports Success; a false
                    // result reuses the general error message.
                    var success = await ActivationWizard.Current.ActivationService.CompleteActivationTransfer(Email, Password).ConfigureAwait(false);
                    return success ? null : 
                        "An error occurred while attempting to perform the transfer. Please contact Example Vendor Technical Support for assistance.";
                }

                if (result == LicenseTransferResult.UnknownUser)
                {
                    // The UnknownUser and Invalid messages end with the product's current
                    // activation code, read from the service rather than from the captured
                    // ActivationCode property.
                    return "The Email Address and Password entered are valid, but the license being transferred is associated with a different account.\r\n" +
                           "Please login to http://www.vendor-portal.example/ClientServices to verify the account this license is associated with.\r\n\r\n" +
                           "Activation code: " + ActivationWizard.Current.ActivationService.ActivationProduct.ActivationCode;
                }
            
                if (result == LicenseTransferResult.Error)
                {
                    return "An error occurred while attempting to perform the transfer. Please contact Example Vendor Technical Support for assistance.";
                }

                if (result == LicenseTransferResult.UnknownCredentials)
                {
                    return
                        "The Email Address or Password entered are incorrect. Please use the Reset Password option if you cannot remember your login details.";
                }

                if (result == LicenseTransferResult.Invalid)
                {
                    return
                        "The license you are attempting to transfer is not valid.\r\n" +
                        "If you believe you are receiving this message in error, please contact Example Vendor Technical Support for assistance.\r\n\r\n" +
                        "Activation code: " + ActivationWizard.Current.ActivationService.ActivationProduct.ActivationCode;

                }

                // Reached by any result not matched above, which gets the recently-transferred
                // message.
                return
                    "The license you are attempting to transfer has been recently transferred. You must wait 24 hours before transferring the license again.";
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                // Only HttpRequestException and OperationCanceledException reach this message; the
                // exception text is appended after a blank line, and other exception types
                // propagate.
                return "An error occurred while communicating with the Activation web service.\r\nPlease ensure that this computer is connected to the internet.\r\n\r\n" +
                        ex.Message;
            }
        }
    }
}
