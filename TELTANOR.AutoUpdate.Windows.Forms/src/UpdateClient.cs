using System;
using System.Threading;
using System.Windows.Forms;
using TELTANOR.AutoUpdate.Core;

namespace TELTANOR.AutoUpdate.Windows.Forms
{
    /// <summary>
    /// Contains the methods that displays the forms required to check for and perform auto-updates.
    /// </summary>
    public static class UpdateClient
    {
        private static readonly object syncRoot = new object();
        private static volatile bool cancelAutomaticUpdateCheck;

        #region Public Methods

        /// <summary>
        /// Displays the form used to check and perform an update.
        /// </summary>
        public static void CheckForUpdates(IWin32Window owner, string productName)
        {
            // Holding the lock for the whole modal dialog keeps a background check from showing
            // its prompt while this form is open; the flag set next stops it for good.
            // A background check that already holds the lock is showing its own prompt, which
            // needs this UI thread, so the manual check is not started.
            if (!Monitor.TryEnter(UpdateClient.syncRoot)) return;
            try
            {
                //  tell any existing automatic check not to display the available
                //  updates form
                UpdateClient.cancelAutomaticUpdateCheck = true;

                //  show the form that will check for updates
                var checkingForUpdatesForm = new CheckingForUpdatesForm();
                checkingForUpdatesForm.ProductName = productName;
                // The platform follows the bitness of the running process, so a 32-bit build on
                // 64-bit Windows asks for the x86 release.
                checkingForUpdatesForm.Platform = (Environment.Is64BitProcess ? Platform.x64 : Platform.x86);
                checkingForUpdatesForm.UpdateAvailable += UpdateClient.checkForUpdatesForm_UpdateAvailable;
                checkingForUpdatesForm.ShowDialog(owner);
            }
            finally
            {
                Monitor.Exit(UpdateClient.syncRoot);
            }
        }

        /// <summary>
        /// Performs a check for updates in the background and displays the available updates
        /// form if an update is found.
        /// </summary>
        public static void CheckForUpdatesBackground(Form owner, string productName)
        {
            //  create and asynchronous worker item to perform the update check
            WaitCallback callback = new WaitCallback(UpdateClient.DoCheckInBackground);
            var platform = (Environment.Is64BitProcess ? Platform.x64 : Platform.x86);
            var state = new UpdateClientBackgroundCheckState(owner, productName, platform);
            // The check runs on a thread-pool thread, so the caller's UI thread is never blocked
            // by the network call.
            ThreadPool.QueueUserWorkItem(callback, state);
        }

        private static void DoCheckInBackground(Object state)
        {
            //  get the arguments from the state parameter
            var checkState = (UpdateClientBackgroundCheckState)state;
            Form owner = checkState.Owner;
            string productName = checkState.ProductName;

            try
            {
                // Only an AutoUpdateException is swallowed; any other exception thrown here goes
                // unhandled on a thread-pool thread.
                if (AutoUpdateService.IsUpdateRequired(productName))
                {
                    //  an update is required, so show the update prompt form
                    if (!owner.IsDisposed && !cancelAutomaticUpdateCheck)
                    {
                        lock (UpdateClient.syncRoot)
                        {
                            // The flag is tested again inside the lock because a manual check may
                            // have set it after the first test and before this thread got the
                            // lock.
                            if (!cancelAutomaticUpdateCheck)
                            {
                                //  the following method contains a call to invoke which must be executed on the owner's
                                //  message pump (which will realistically always be the UI thread)
                                ShowUpdatePromptForm(owner, productName);
                            }
                        }
                    }
                }
            }
            catch (AutoUpdateException) { }
        }

        #region ShowUpdatePromptForm
        private delegate DialogResult ShowMessageBoxDelegate(Form owner, string message, MessageBoxIcon messageBoxIcon);
        private delegate void ShowUpdateAvailableFormDelegate(Form owner, VersionDetails versionDetails);

        /// <summary>
        /// A null owner shows an unowned message box, used when the owner window has no handle or
        /// is disposed.
        /// </summary>
        private static DialogResult ShowMessageBox(Form owner, string message, MessageBoxIcon messageBoxIcon)
        {
            return MessageBox.Show(owner, message, AutoUpdateService.ProductName, MessageBoxButtons.YesNo, messageBoxIcon);
        }

        /// <summary>
        /// Displays the available updates form for the specified update details.
        /// </summary>
        public static void ShowUpdateAvailableForm(IWin32Window owner, VersionDetails versionDetails)
        {
            var form = new UpdateAvailableForm();
            form.UpdateDetails = versionDetails;
            // With no owner to center on, the form is centered on the screen instead.
            if (owner == null) form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowDialog(owner);
        }

        /// <summary>
        /// Displays the prompt that asks the user if they want to download an available update.
        /// </summary>
        public static void ShowUpdatePromptForm(Form owner, string productName)
        {
            //  show a prompt asking the user if they would like to perform an update
            var confirmMessage = string.Format("An update to {0} is now available. Would you like to download it?",
                AutoUpdateService.ProductName);

            var showMessageBoxDelegate = new ShowMessageBoxDelegate(ShowMessageBox);

            // Invoke marshals the prompt onto the owner's UI thread; it needs a created handle, so
            // otherwise the box is shown unowned from the calling thread.
            var dialogResult = (owner.IsHandleCreated && !owner.IsDisposed
                ? (DialogResult)owner.Invoke(showMessageBoxDelegate, owner, confirmMessage, MessageBoxIcon.Asterisk)
                : ShowMessageBox(null, confirmMessage, MessageBoxIcon.Asterisk));

            var platform = (Environment.Is64BitProcess ? Platform.x64 : Platform.x86);

            if (dialogResult == DialogResult.Yes)
            {
                //  the user wants to perform the update, so get the details
                try
                {
                    // This network call runs on the calling thread, outside Invoke, so the UI
                    // thread is not held while the details are fetched.
                    var updateDetails = AutoUpdateService.GetUpdateDetails(productName, platform);
                    //  show the form that will perform the download and installation

                    var showUpdateAvailableFormDelegate = new ShowUpdateAvailableFormDelegate(ShowUpdateAvailableForm);

                    // Same marshalling rule as the prompt: only an owner with a live handle can
                    // host the form.
                    if (owner.IsHandleCreated && !owner.IsDisposed) owner.Invoke(showUpdateAvailableFormDelegate, owner, updateDetails);
                    else ShowUpdateAvailableForm(null, updateDetails);
                }
                catch (AutoUpdateException ex)
                {
                    var errorMessage = string.Format("Unable to retrieve the details of the update.\r\nDetails:{0}",
                        ex.Message);

                    if (owner.IsHandleCreated && !owner.IsDisposed) owner.Invoke(showMessageBoxDelegate, owner, errorMessage, MessageBoxIcon.Exclamation);
                    else ShowMessageBox(null, errorMessage, MessageBoxIcon.Exclamation);
                }
            }
        } 
        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the UpdateAvailable event of the checkForUpdatesForm control.
        /// </summary>
        static void checkForUpdatesForm_UpdateAvailable(object sender, UpdateAvailableEventArgs e)
        {
            // The sender is always the CheckingForUpdatesForm this handler was attached to in
            // CheckForUpdates.
            var checkingForUpdatesForm = (CheckingForUpdatesForm)sender;
            //  an update is available, so show the available updates form
            UpdateClient.ShowUpdateAvailableForm(checkingForUpdatesForm.Owner, e.UpdateDetails);

            // The update form is shown modally first, so the checking form is closed only after
            // the user finishes with the update.
            checkingForUpdatesForm.Close();
            checkingForUpdatesForm.Dispose();
        }

        #endregion
    }
}
