/*
 * Gets release details from the REST update service and keeps the download URL and expected SHA-1
 * hash in fields. DownloadUpdate later uses those fields, so it does nothing until
 * GetLatestVersion or a background check has stored a URL. HTTP and HTTPS downloads stream through
 * a REST client into UpdateHelper, and other addresses go through WebClient into a temporary .msi
 * file. After either download the file's hash must equal the stored one. Events are posted to the
 * SynchronizationContext so listeners run on the captured context.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace TELTANOR.Components.AutoUpdate
{
    public class WebAutoUpdateClient : IAutoUpdateClient
    {
        private string downloadUrl;
        private string fileHash;
        private SynchronizationContext synchronizationContext;
        private volatile bool isCancelled;

        public SynchronizationContext SynchronizationContext
        {
            get
            {
                if (synchronizationContext == null)
                {
                    // The context is captured on first read: the thread that first reads this
                    // property decides where events run. Reading it on the UI thread before
                    // starting a background check keeps events there.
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

        public async Task CheckForUpdateBackground()
        {
            if (AutoUpdateConfiguration.Current != null && AutoUpdateConfiguration.Current.EnableAutoUpdate)
            {
                await Task.Run(CheckForUpdateBackgroundWorker);
            }
            else
            {
                await Task.CompletedTask;
            }
        }

        /// <summary>
        /// Each client owns its own service, whose URL is read from configuration when the client
        /// is constructed.
        /// </summary>
        private readonly AutoUpdateService autoUpdateService = new AutoUpdateService();

        private void CheckForUpdateBackgroundWorker()
        {
            try
            {
                // Waits synchronously; the worker runs on a thread pool thread from Task.Run, so
                // the wait does not block the caller's thread.
                var autoUpdateResponse = autoUpdateService.GetLatestVersion().GetAwaiter().GetResult();
                if (autoUpdateResponse != null && autoUpdateResponse.IsUpdateAvailable)
                {
                    // Fields are stored only when an update is available, so a background check
                    // that finds nothing leaves any earlier URL in place.
                    downloadUrl = autoUpdateResponse.DownloadUrl;
                    fileHash = autoUpdateResponse.Sha1Hash;
                    var eventArgs = new UpdateAvailableEventArgs(autoUpdateResponse);
                    SynchronizationContext.Post((obj) =>
                    {
                        OnUpdateAvailable(eventArgs);
                    }, null);
                }
            }
            catch (AutoUpdateException)
            {
                // Server has issues so skip this check for update
            }
        }

        public async Task<AutoUpdateResponse> GetLatestVersion()
        {
            if (AutoUpdateConfiguration.Current != null)
            {
                var autoUpdateResponse = await autoUpdateService.GetLatestVersion().ConfigureAwait(false);
                if (autoUpdateResponse != null)
                {
                    // Unlike the background check, this stores the URL and hash for any response,
                    // even one that is not newer, so a following DownloadUpdate fetches that
                    // release.
                    downloadUrl = autoUpdateResponse.DownloadUrl;
                    fileHash = autoUpdateResponse.Sha1Hash;
                    return autoUpdateResponse;
                }
                return null;
            }
            return null;
        }

        public async Task DownloadUpdate()
        {
            if (downloadUrl != null)
            {
                isCancelled = false;

                if (downloadUrl.StartsWith("http://") || downloadUrl.StartsWith("https://"))
                {
                    // The full download URL becomes the client's base address, and the request
                    // adds an empty relative path.
                    using (var client = new Rest.RestClient(downloadUrl))
                    {
                        using (var response = await client.GetResponse(string.Empty).ConfigureAwait(false))
                        {
                            // Any status other than 200, such as 404, ends in the exception below,
                            // which names that status.
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                using (var updateStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                                {
                                    // Content-Length may be absent, so a null length can be passed
                                    // on. The hash check below reads TemporaryFile.Path, so the
                                    // downloaded file is expected there after this call.
                                    UpdateHelper.DownloadUpdate(updateStream, response.Content.Headers.ContentLength, this);
                                }

                                if (isCancelled)
                                {
                                    TemporaryFile?.Dispose();
                                }
                                else
                                {
                                    // Verify download has not been tampered with
                                    var fileHash = FileChecksumCalculator.ComputeSha1(TemporaryFile.Path);
                                    // The local fileHash shadows the field: the computed hash is
                                    // compared with this.fileHash. The comparison also runs when
                                    // the server sent no hash.
                                    if (fileHash != this.fileHash)
                                    {
                                        TemporaryFile?.Dispose();
                                        isCancelled = true;
                                        throw new AutoUpdateException("Integrity verification of the downloaded file failed.");
                                    }

                                    // Completion is signalled as one 100 percent event, sent only
                                    // after the hash has passed.
                                    var eventArgs = new ProgressChangedEventArgs(100, null);
                                    SynchronizationContext.Post((obj) =>
                                    {
                                        OnDownloadProgressChanged(eventArgs);
                                    }, null);
                                }
                            }
                            else
                            {
                                throw new AutoUpdateException($"Unable to download the update. Response from server: {response.StatusCode}");
                            }
                        }
                    }
                }
                else
                {
                    // Addresses without an http or https prefix, such as file paths, go to
                    // WebClient with a fresh temporary file, and any earlier one is disposed
                    // first.
                    TemporaryFile?.Dispose();
                    TemporaryFile = new TemporaryFile(".msi");

                    var webClient = new WebClient();
                    await webClient.DownloadFileTaskAsync(downloadUrl, TemporaryFile.Path);

                    // Cancel may have disposed the file during the download; the flag then skips
                    // verification and the file is disposed again.
                    if (isCancelled)
                    {
                        TemporaryFile?.Dispose();
                    }
                    else
                    {
                        // Verify download has not been tampered with
                        var fileHash = FileChecksumCalculator.ComputeSha1(TemporaryFile.Path);
                        if (fileHash != this.fileHash)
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
            // InstallingUpdate handlers have finished before the installer is launched, because
            // the event is raised synchronously.
            UpdateHelper.LaunchInstaller(isDowngrade, this);
        }

        public void Cancel()
        {
            TemporaryFile?.Dispose();
            // The flag is set after disposal, and an unfinished DownloadUpdate reads it when it
            // resumes and discards its file.
            isCancelled = true;
        }

        public void RaiseDownloadProgressChanged(int percentComplete)
        {
            // Lets any caller report a percentage through the same context as the client's other
            // events.
            var eventArgs = new ProgressChangedEventArgs(percentComplete, null);
            SynchronizationContext.Post((obj) =>
            {
                OnDownloadProgressChanged(eventArgs);
            }, null);
        }
    }
}
