using System;
using System.Windows.Forms;
using System.Reflection;
using TELTANOR.Components.Activation.BusinessLogic;

namespace TELTANOR.Components.Activation.Windows.Forms
{
    /// <summary>
    /// Provides a simple way for Activating a Product.
    /// </summary>
    public class ActivationWizard : IDisposable
    {
        #region Private Members ///////////////////////////
        private readonly ActivationService activationSerivce;
        private bool isActivationDialogVisible;
        #endregion /////////////////////////////////////////

        #region Construction //////////////////////////////

        /// <summary>
        /// Creates a new instance of the ActivationWizard class.
        /// </summary>
        public ActivationWizard()
        {
            activationSerivce = new ActivationService();
        }

        #endregion ////////////////////////////////////////

        #region Public Properties /////////////////////////

        /// <summary>
        /// Gets the ActivationService instance created for the wizard instance.
        /// </summary>
        public ActivationService ActivationService
        {
            get { return activationSerivce; }
        }

        #endregion ////////////////////////////////////////

        #region Public Functions //////////////////////////

        /// <summary>
        /// Show the activation wizard.
        /// </summary>
        /// <param name="validateBackground">True if background activation validation should be performed.</param>
        /// <returns>True if the wizard was completed, or activation validation
        /// has not expired yet.</returns>
        public bool Show(bool validateBackground)
        {
            Assembly currentAssembly = AppInformation.EntryAssembly;
            // Initialize must run first. When it returns false, the short-circuit below skips
            // reading ActivationProduct and the wizard is shown instead.
            bool productInitialized = activationSerivce.Initialize(currentAssembly);
            // Background validation starts whether or not the dialog is shown, so it also runs for
            // already activated products.
            if (validateBackground)
                activationSerivce.InitializeBackgroundValidation();
            
            if (productInitialized && this.activationSerivce.ActivationProduct.IsActivated)
            {
                return true;
            }
            else
            {
                MainForm wizard = new MainForm(this);
                wizard.Activate();
                try
                {
                    // This guards against showing the dialog again while it is already open. A
                    // second call during that time returns false without showing anything.
                    if(isActivationDialogVisible==false)
                    {
                        isActivationDialogVisible = true;
                        DialogResult result;
                        try
                        {
                            result = wizard.ShowDialog();
                        }
                        finally
                        {
                            // The flag is reset in finally so that an exception from ShowDialog
                            // does not block every later call.
                            isActivationDialogVisible = false;
                        }
                        // Cancel still counts as success while trial days remain. For example,
                        // Cancel with 3 days left returns true, and Cancel with 0 days left
                        // returns false.
                        return
                            (result == DialogResult.OK
                            || (result == DialogResult.Cancel
                            && this.activationSerivce.ActivationProduct.DaysRemaining > 0));
                    }
                    else
                        return false;
                }
                catch (ActivationException activationEx)
                {
                    // The wizard form is passed as the owner so the message box stays in front of
                    // it.
                    MessageBox.Show(wizard, activationEx.Message, "Activate Product", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Show the Enter Activation Code page.
        /// </summary>
        /// <returns>True if the wizard was completed, or activation validation
        /// has not expired yet.</returns>
        public bool ShowEnterActivationCode()
        {
            // The using block disposes the form after the dialog closes, including when an error
            // is reported.
            using (MainForm wizard = new MainForm(this))
            {
                try
                {
                    // The page is selected before ShowDialog so the dialog opens directly on it.
                    wizard.ShowEnterActivationCodePage();
                    DialogResult result = wizard.ShowDialog();
                    // Only OK counts here. Unlike Show, Cancel returns false even when trial days
                    // remain.
                    return (result == DialogResult.OK);
                }
                catch (ActivationException activationEx)
                {
                    MessageBox.Show(wizard, activationEx.Message, "Activate Product", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Show the Enter Transfer Activation page.
        /// </summary>
        /// <returns>True if the wizard was completed.</returns>
        public bool ShowTransferActivation()
        {
            using (MainForm wizard = new MainForm(this))
            {
                try
                {
                    // The transfer page is selected before ShowDialog so the dialog opens on it
                    // rather than on the default page.
                    wizard.ShowTransferActivationPage();
                    DialogResult result = wizard.ShowDialog();
                    return (result == DialogResult.OK);
                }
                catch (ActivationException activationEx)
                {
                    MessageBox.Show(wizard, activationEx.Message, "Transfer Activation",
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
        }

        #endregion ////////////////////////////////////////

        #region IDisposable Members ///////////////////////

        /// <summary>
        /// Releases the activation service.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this.activationSerivce).Dispose();
        }

        #endregion ////////////////////////////////////////

    }
}
