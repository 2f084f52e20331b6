using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTANOR.AutoUpdate.Core;

namespace TELTANOR.AutoUpdate.Windows.Forms
{
    /// <summary>
    /// Asks the update service for the latest release while showing a "checking" message with a
    /// Cancel button. Raises UpdateAvailable when a newer release is found, otherwise tells the user
    /// that the program is up to date (or why the check failed) and closes.
    /// </summary>
    public class CheckingForUpdatesForm : Form
    {
        private readonly BackgroundWorker checkWorker = new BackgroundWorker();
        private Label messageLabel;
        private ProgressBar progressBar;
        private Button cancelButton;
        private bool cancelled;

        public CheckingForUpdatesForm()
        {
            InitializeComponent();
            checkWorker.DoWork += checkWorker_DoWork;
            checkWorker.RunWorkerCompleted += checkWorker_RunWorkerCompleted;
        }

        #region Properties

        /// <summary>
        /// The product whose latest release is asked for.
        /// </summary>
        public new string ProductName { get; set; }

        /// <summary>
        /// The platform whose release is asked for.
        /// </summary>
        public Platform Platform { get; set; }

        #endregion

        /// <summary>
        /// Raised on the UI thread when a newer release is found. The handler may close and dispose
        /// the form.
        /// </summary>
        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            messageLabel.Text = string.Format("Checking for updates to {0}...", ProductName);
            checkWorker.RunWorkerAsync();
        }

        private void checkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = AutoUpdateService.GetUpdateDetails(ProductName, Platform);
        }

        private void checkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (cancelled || IsDisposed) return;

            if (e.Error != null)
            {
                MessageBox.Show(this, string.Format("Unable to check for updates.\r\nDetails: {0}", e.Error.Message),
                    ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Close();
                return;
            }

            var updateDetails = (VersionDetails)e.Result;
            if (updateDetails != null && updateDetails.IsNewerVersion)
            {
                UpdateAvailable?.Invoke(this, new UpdateAvailableEventArgs(updateDetails));
                return;
            }
            MessageBox.Show(this, string.Format("You have the latest version of {0}.", ProductName),
                ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            cancelled = true;
            Close();
        }

        private void InitializeComponent()
        {
            messageLabel = new Label();
            progressBar = new ProgressBar();
            cancelButton = new Button();
            SuspendLayout();
            //
            // messageLabel
            //
            messageLabel.Location = new Point(12, 12);
            messageLabel.Size = new Size(336, 20);
            messageLabel.Text = "Checking for updates...";
            //
            // progressBar
            //
            progressBar.Location = new Point(12, 38);
            progressBar.Size = new Size(336, 18);
            progressBar.Style = ProgressBarStyle.Marquee;
            //
            // cancelButton
            //
            cancelButton.Location = new Point(273, 68);
            cancelButton.Size = new Size(75, 23);
            cancelButton.Text = "Cancel";
            cancelButton.Click += cancelButton_Click;
            //
            // CheckingForUpdatesForm
            //
            CancelButton = cancelButton;
            ClientSize = new Size(360, 103);
            Controls.Add(messageLabel);
            Controls.Add(progressBar);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Check for Updates";
            ResumeLayout(false);
        }
    }
}
