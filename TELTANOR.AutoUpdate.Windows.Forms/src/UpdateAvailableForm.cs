/*
 * Offers a newer release to the user and installs it. OnLoad builds the message from
 * UpdateDetails, which must be set before the form loads. Install starts an asynchronous download
 * to a temp .msi file. The completion handler checks the SHA-1, starts msiexec and closes the form
 * with OK. A download error, a hash mismatch or a failed launch deletes the file, shows the
 * message and closes the form with Cancel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;
using TELTANOR.AutoUpdate.Core;

namespace TELTANOR.AutoUpdate.Windows.Forms
{
    /// <summary>
    /// Shows a newer release and, on Install, downloads its installer with a progress bar, checks
    /// the file's SHA-1 against the update details and starts the installer (msiexec /i).
    /// </summary>
    public class UpdateAvailableForm : Form
    {
        private Label messageLabel;
        private ProgressBar progressBar;
        private Button installButton;
        private Button cancelButton;
        private WebClient webClient;
        private string installerPath;

        public UpdateAvailableForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The release offered.
        /// </summary>
        public VersionDetails UpdateDetails { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The size is shown in whole KB, rounded up: 1025 bytes gives (1025 + 1023) / 1024 = 2
            // KB, and 0 bytes gives 0 KB.
            messageLabel.Text = string.Format("Version {0} of {1} is available ({2:N0} KB).\r\nWould you like to download and install it now?",
                UpdateDetails.LatestVersion, AutoUpdateService.ProductName, (UpdateDetails.FileSizeBytes + 1023) / 1024);
        }

        private void installButton_Click(object sender, EventArgs e)
        {
            // Disabling Install stops a second click from starting a second download over the same
            // fields. Cancel stays usable: it closes the form, and closing the form cancels the
            // download.
            installButton.Enabled = false;
            messageLabel.Text = "Downloading the update...";
            // A new random name in the temp folder gives each download its own file.
            installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".msi");
            webClient = new WebClient();
            webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
            webClient.DownloadFileAsync(new Uri(UpdateDetails.DownloadUrl), installerPath);
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The client is released and the field cleared first, so OnFormClosed does not cancel
            // a download that has already ended.
            webClient.Dispose();
            webClient = null;
            // This is only true after OnFormClosed called CancelAsync. The form is already
            // closing, so the partial file is removed and nothing is shown.
            if (e.Cancelled)
            {
                File.Delete(installerPath);
                return;
            }
            try
            {
                // Download errors, a hash mismatch and a failed launch all become
                // AutoUpdateException, so the one handler below deletes the file and reports the
                // error.
                if (e.Error != null)
                    throw new AutoUpdateException(string.Format("Unable to download the update. {0}", e.Error.Message), e.Error);
                progressBar.Value = 100;
                // ComputeSha1 gives lower-case hex and the comparison ignores case, so an
                // upper-case hash from the service still matches.
                if (!string.Equals(ComputeSha1(installerPath), UpdateDetails.Sha1Hash, StringComparison.OrdinalIgnoreCase))
                    throw new AutoUpdateException("Integrity verification of the downloaded file failed.");
                try
                {
                    // The path is quoted so that a temp folder with spaces in its name stays one
                    // argument.
                    Process.Start("msiexec", "/i \"" + installerPath + "\"");
                }
                catch (Win32Exception ex)
                {
                    throw new AutoUpdateException(string.Format("Unable to start the update installer. {0}", ex.Message), ex);
                }
                // Setting DialogResult closes a modally shown form with OK. The installer file is
                // left in place for msiexec.
                DialogResult = DialogResult.OK;
            }
            catch (AutoUpdateException ex)
            {
                File.Delete(installerPath);
                MessageBox.Show(this, ex.Message, AutoUpdateService.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                DialogResult = DialogResult.Cancel;
            }
        }

        private static string ComputeSha1(string path)
        {
            using (var stream = File.OpenRead(path))
            using (var sha1 = SHA1.Create())
            {
                // BitConverter gives upper-case pairs with dashes, such as "A9-4F". Removing the
                // dashes and lowering the case gives the 40-character form compared above.
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// webClient is only non-null between an Install click and the end of that download, so
        /// only a running download is cancelled.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // A running download ends in webClient_DownloadFileCompleted, which deletes the file.
            webClient?.CancelAsync();
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            messageLabel = new Label();
            progressBar = new ProgressBar();
            installButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            //
            // messageLabel
            //
            messageLabel.Location = new Point(12, 12);
            messageLabel.Size = new Size(376, 56);
            //
            // progressBar
            //
            progressBar.Location = new Point(12, 74);
            progressBar.Size = new Size(376, 18);
            //
            // installButton
            //
            installButton.Location = new Point(232, 104);
            installButton.Size = new Size(75, 23);
            installButton.Text = "Install";
            installButton.Click += installButton_Click;
            //
            // cancelButton
            //
            cancelButton.Location = new Point(313, 104);
            cancelButton.Size = new Size(75, 23);
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            //
            // UpdateAvailableForm
            //
            AcceptButton = installButton;
            CancelButton = cancelButton;
            ClientSize = new Size(400, 139);
            Controls.Add(messageLabel);
            Controls.Add(progressBar);
            Controls.Add(installButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Update Available";
            ResumeLayout(false);
        }
    }
}
