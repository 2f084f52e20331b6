/*
 * Gates the add-in on product activation through a tri-state validity flag that the activation
 * check and the activation service's event handlers share. EnsureActivated returns the cached flag
 * when it is set. Otherwise it shows a lazily created wizard and records true on success or leaves
 * the flag unknown. A background validation failure shows a license error and sets the flag to
 * false. An activation transfer clears it, so the next check shows the wizard again.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using TELTANOR.Components.Activation.BusinessLogic;
using TELTANOR.Components.Activation.Windows.Forms;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn
{
    /// <summary>
    /// Provides utility methods for ensuring that the product is activated prior to using the product.
    /// </summary>
    internal static class ActivationHelper
    {
        /// <summary>
        /// Null means unknown, and the next EnsureActivated call shows the wizard; true or false is
        /// returned without showing it.
        /// </summary>
        private static bool? isActivationValid;

        private static ActivationWizard activationWizard;

        #region Properties (1) 

        public static ActivationWizard ActivationWizard
        {
            get
            {
                // Creation and handler subscription happen only while the field is null, so each
                // handler is attached once per wizard instance.
                if (activationWizard == null)
                {
                    activationWizard = new ActivationWizard();
                    activationWizard.ActivationService.BackgroundValidationFailed += new EventHandler(activationWizard_ActivationService_BackgroundValidationFailed);
                    activationWizard.ActivationService.ActivationTransferred += new EventHandler(activationWizard_ActivationService_ActivationTransferred);
                    activationWizard.ActivationService.Initialize(AppInformation.Assembly);
                }

                return activationWizard;
            }
        }

        #endregion Properties 

        #region Methods (4) 

        // Public Methods (4) 

        public static void InitializeBackgroundValidation()
        {
            ActivationWizard.ActivationService.InitializeBackgroundValidation();
        }

        /// <summary>
        /// Ensures that the product is activated.
        /// </summary>
        /// <returns>True if the product is activated, false if the license was found invalid, otherwise null.</returns>
        public static bool? EnsureActivated()
        {
            if (isActivationValid.HasValue)
                return isActivationValid.Value;

            bool isActivationWizardSucessful = ActivationWizard.Show(false);
            // A failed wizard gives null rather than false, so the wizard is offered again on the
            // next call; false comes only from a background validation failure.
            if (isActivationWizardSucessful)
                isActivationValid = true;
            else
                isActivationValid = null;
            return isActivationValid;
        }

        public static void ShowLicenseError()
        {
            string msg = "Your license is not valid and this add-in has been disabled."
                        + "\r\n" + "If you believe you have received this message in error, please contact Northwind Softworks support.";
            MessageBox.Show(msg, AppInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Dispose()
        {
            activationWizard.Dispose();
        }

        #endregion Methods 

        #region Events

        private static void activationWizard_ActivationService_BackgroundValidationFailed(object sender, EventArgs e)
        {
            // Installs a Windows Forms context on the raising thread; Send runs the callback
            // synchronously, so the flag becomes false only after the message box closes.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            SynchronizationContext.Current.Send((state) =>
                {
                    ActivationHelper.ShowLicenseError();
                    isActivationValid = false;
                    return;
                }, null);
        }

        private static void activationWizard_ActivationService_ActivationTransferred(object sender, EventArgs e)
        {
            // Forgets any cached result, including false, so the next EnsureActivated call shows
            // the wizard again.
            isActivationValid = null;
        }

        #endregion Events
    }
}
