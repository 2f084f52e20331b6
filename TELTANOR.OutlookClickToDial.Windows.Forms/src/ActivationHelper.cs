/*
 * Gates the add-in on license activation through one lazily created activation wizard and a cached
 * three-state result. EnsureActivated shows the wizard only while the result is unknown. Events
 * from the wizard's service rewrite that cache: a failed background check sets it to false, and a
 * transferred activation clears it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using TELTANOR.Components;
using TELTANOR.Components.Activation.Windows.Forms;

namespace TELTANOR.OutlookClickToDial.Windows.Forms
{
    public static class ActivationHelper
    {
        /// <summary>
        /// Null means unknown and makes the next EnsureActivated show the wizard; false is set only
        /// by a failed background validation.
        /// </summary>
        private static bool? isActivationValid;
        private static ActivationWizard activationWizard;
        /// <summary>
        /// Gets the activation wizard.
        /// </summary>
        /// <value>
        /// The activation wizard.
        /// </value>
        public static ActivationWizard ActivationWizard
        {
            get
            {
                // The handlers are attached only here, so all callers share one wizard and one set
                // of subscriptions.
                if (activationWizard == null)
                {
                    activationWizard = new ActivationWizard();
                    activationWizard.ActivationService.BackgroundValidationFailed += activationWizard_ActivationService_BackgroundValidationFailed;
                    activationWizard.ActivationService.ActivationTransferred += activationWizard_ActivationService_ActivationTransferred;
                    activationWizard.ActivationService.Initialize(AppInformation.EntryAssembly);
                }
                return activationWizard;
            }
        }

        public static void InitializeBackgroundValidation()
        {
            ActivationWizard.ActivationService.InitializeBackgroundValidation();
        }

        public static bool? EnsureActivated()
        {
            // A cached false is returned as well, so after a failed background check the wizard is
            // not shown again.
            if (isActivationValid != null)
                return isActivationValid.Value;

            if (ActivationWizard.Show(false))
            {
                isActivationValid = true;
            }
            else
            {
                // A declined wizard leaves the cache null, so the next call shows the wizard
                // again.
                isActivationValid = null;
            }

            return isActivationValid;
        }

        public static void ShowLicenseError()
        {
            MessageBox.Show("Your license is not valid and this add-in has been disabled.\r\n"
                + "If you believe you have received this message in error, please contact Fabrikam Labs support.",
                AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Dispose()
        {
            activationWizard.Dispose();
        }

        private static void activationWizard_ActivationService_BackgroundValidationFailed(object sender, EventArgs e)
        {
            // Send runs synchronously, so the error is shown and the flag is set before the
            // handler returns.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            SynchronizationContext.Current.Send(state =>
            {
                ShowLicenseError();
                isActivationValid = false;
            }, null);
        }

        private static void activationWizard_ActivationService_ActivationTransferred(object sender, EventArgs e)
        {
            isActivationValid = null;
        }
    }
}
