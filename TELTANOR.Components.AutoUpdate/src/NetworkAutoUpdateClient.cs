/*
 * Reads the update descriptor from a JSON file whose path is the configured Url. It then copies or
 * downloads the installer named there into a temporary .msi file and checks its SHA-1 hash. Each
 * public operation re-reads that file, so nothing from a previous check is kept between calls.
 * Results reach listeners through events posted to the SynchronizationContext. The volatile
 * isCancelled flag, set by Cancel or a failed hash check, is read after a download finishes to
 * decide whether the file is kept.
 */
using System;
using System.Threading;
using System.Net;
using System.Threading.Tasks;
using System.ComponentModel;
using System.IO;
using System.Security;

namespace TELTANOR.Components.AutoUpdate
{
    public class NetworkAutoUpdateClient : IAutoUpdateClient
    {
        /// <summary>
        /// Captured lazily on first access by the property below; the context current at that
        /// moment decides where events run.
        /// </summary>
        private SynchronizationContext synchronizationContext;
        private volatile bool isCancelled;

        public SynchronizationContext SynchronizationContext
        {
            get
            {
                if (synchronizationContext == null)
                {
                    // AsyncOperationManager returns the calling thread's context, or a new default
                    // one when the thread has none. The first access should therefore come from
                    // the thread that must receive events, such as a UI thread, not from the
                    // background worker.
                    synchronizationContext = AsyncOperationManager.SynchronizationContext;
                }
                return synchronizationContext;
            }
            set
            {
                synchronizationContext = value;
            }
        }

        public TemporaryFile TemporaryFile { get; set; }

        public bool IsCancelled
        {
            get
            {
                return isCancelled;
            }
        }

        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        protected virtual void OnUpdateAvailable(UpdateAvailableEventArgs e)
        {
            UpdateAvailable?.Invoke(this, e);
        }

        public event ProgressChangedEventHandler DownloadProgressChanged;

        protected virtual void OnDownloadProgressChanged(ProgressChangedEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }

        public event EventHandler<InstallingUpdateEventArgs> InstallingUpdate;

        protected virtual void OnInstallingUpdate(InstallingUpdateEventArgs e)
        {
            InstallingUpdate?.Invoke(this, e);
        }

        private AutoUpdateResponse GetAutoUpdateResponse()
        {
            try
            {
                // If any of the three conditions fails, the result is null, and the listed
                // file-access errors also give null. Other exceptions, such as those from
                // malformed JSON, reach the caller.
                if (AutoUpdateConfiguration.Current != null && !string.IsNullOrEmpty(AutoUpdateConfiguration.Current.Url) && File.Exists(AutoUpdateConfiguration.Current.Url))
                {
                    return AutoUpdateResponse.FromJsonString(File.ReadAllText(AutoUpdateConfiguration.Current.Url));
                }
            }
            catch (Exception ex) when (ex is AutoUpdateException || ex is IOException || ex is SecurityException || ex is UnauthorizedAccessException || ex is Win32Exception)
            {
                // Ignore any I/O exceptions
            }
            return null;
        }

        public async Task CheckForUpdateBackground()
        {
            if (AutoUpdateConfiguration.Current.EnableAutoUpdate)
            {
                // The worker runs on the thread pool; this task can complete before
                // UpdateAvailable has run, because that call is only posted.
                await Task.Run(CheckForUpdateBackgroundWorker).ConfigureAwait(false);
            }
            else
            {
                await Task.CompletedTask.ConfigureAwait(false);
            }
        }

        private void CheckForUpdateBackgroundWorker()
        {
            var autoUpdateResponse = GetAutoUpdateResponse();
            // No event is raised when the descriptor is unreadable or the latest version is not
            // newer than the running one.
            if (autoUpdateResponse != null && autoUpdateResponse.IsUpdateAvailable)
            {
                var eventArgs = new UpdateAvailableEventArgs(autoUpdateResponse);
                SynchronizationContext.Post((obj) =>
                {
                    OnUpdateAvailable(eventArgs);
                }, null);
            }
        }

        public async Task<AutoUpdateResponse> GetLatestVersion()
        {
            var autoUpdateResponse = GetAutoUpdateResponse();
            if (autoUpdateResponse != null)
            {
                return await Task.FromResult(autoUpdateResponse).ConfigureAwait(false);
            }
            // Unlike the web client, an unreadable descriptor is an error here rather than a null
            // result.
            throw new AutoUpdateException("Unable to connect to the network location to retrieve update details.");
        }

        public async Task DownloadUpdate()
        {
            var autoUpdateResponse = GetAutoUpdateResponse();
            if (autoUpdateResponse != null && autoUpdateResponse.DownloadUrl != null)
            {
                isCancelled = false;
                // A leading backslash, as in a UNC path, marks a file location to copy instead of
                // a URL to download.
                if (autoUpdateResponse.DownloadUrl.StartsWith(@"\"))
                {
                    // This is a file path so just copy the file
                    try
                    {
                        // Any earlier temporary file is disposed first so repeated downloads do
                        // not leave installers behind.
                        TemporaryFile?.Dispose();
                        TemporaryFile = new TemporaryFile(".msi");
                        var downloadFilePath = TemporaryFile.Path;
                        await Task.Run(() =>
                                File.Copy(autoUpdateResponse.DownloadUrl, downloadFilePath)
                        ).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is IOException || ex is SecurityException || ex is UnauthorizedAccessException || ex is Win32Exception)
                    {
                        throw new AutoUpdateException("Unable to download the update from the network.", ex);
                    }
                    var fileHash = FileChecksumCalculator.ComputeSha1(TemporaryFile.Path);
                    // The check is skipped when the descriptor carries no hash. Otherwise the
                    // ordinal string comparison means the descriptor must use the same letter case
                    // and format that ComputeSha1 returns.
                    if (!string.IsNullOrEmpty(autoUpdateResponse.Sha1Hash) && fileHash != autoUpdateResponse.Sha1Hash)
                    {
                        TemporaryFile?.Dispose();
                        // Marking the download cancelled lets code that reads IsCancelled tell a
                        // rejected file from a usable one.
                        isCancelled = true;

                        throw new AutoUpdateException("Integrity verification of the downloaded file failed.");
                    }

                    // Completion is reported as a single 100 percent progress event; this method
                    // reports no intermediate progress itself.
                    var eventArgs = new ProgressChangedEventArgs(100, null);
                    SynchronizationContext.Post((obj) =>
                    {
                        OnDownloadProgressChanged(eventArgs);
                    }, null);
                }
                else
                {
                    TemporaryFile?.Dispose();
                    TemporaryFile = new TemporaryFile(".msi");

                    var webClient = new WebClient();

                    await webClient.DownloadFileTaskAsync(autoUpdateResponse.DownloadUrl, TemporaryFile.Path).ConfigureAwait(false);

                    // Cancel may have run while the download was in progress; the file is then
                    // discarded again and no hash check or event follows.
                    if (isCancelled)
                    {
                        TemporaryFile?.Dispose();
                    }
                    else
                    {
                        var fileHash = FileChecksumCalculator.ComputeSha1(TemporaryFile.Path);
                        if (!string.IsNullOrEmpty(autoUpdateResponse.Sha1Hash) && fileHash != autoUpdateResponse.Sha1Hash)
                        {
                            TemporaryFile?.Dispose();
                            isCancelled = true;

                            throw new AutoUpdateException("Integrity verification of the downloaded file failed.");
                        }

                        var eventArgs = new ProgressChangedEventArgs(100, null);
                        SynchronizationContext.Post((obj) =>
                        {
                            OnDownloadProgressChanged(eventArgs);
                        }, null);
                    }
                }
            }
        }

        public void LaunchInstaller(bool isDowngrade)
        {
            var eventArgs = new InstallingUpdateEventArgs();
            eventArgs.InstallerArguments = AutoUpdateConfiguration.Current.InstallerArguments;
            // Raise an event that allows for cleanup prior to launching the installer
            OnInstallingUpdate(eventArgs);
            // InstallingUpdate handlers have already run synchronously at this point and received
            // the configured installer arguments in the event arguments.
            UpdateHelper.LaunchInstaller(isDowngrade, this);
        }

        public void Cancel()
        {
            // The file is disposed before the flag is set; a download still running sees the flag
            // when it finishes.
            TemporaryFile?.Dispose();
            isCancelled = true;
        }

        /// <summary>
        /// Lets any caller report a percentage through the same context as the client's own events.
        /// </summary>
        public void RaiseDownloadProgressChanged(int percentComplete)
        {
            var eventArgs = new ProgressChangedEventArgs(percentComplete, null);
            SynchronizationContext.Post((obj) =>
            {
                OnDownloadProgressChanged(eventArgs);
            }, null);
        }
    }
}
