/*
 * Contract for an update client that checks for and fetches the latest version, downloads the
 * installer into a TemporaryFile, launches it, and raises events along the way.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace TELTANOR.Components.AutoUpdate
{
    public interface IAutoUpdateClient
    {
        SynchronizationContext SynchronizationContext {get; set;}
        TemporaryFile TemporaryFile {get; set;}
        bool IsCancelled {get;}
        event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;
        event ProgressChangedEventHandler DownloadProgressChanged;
        event EventHandler<InstallingUpdateEventArgs> InstallingUpdate;
        Task CheckForUpdateBackground();
        Task<AutoUpdateResponse> GetLatestVersion();
        Task DownloadUpdate();
        void LaunchInstaller(bool isDowngrade);
        void Cancel();
        /// <summary>
        /// UpdateHelper.DownloadUpdate calls this with multiples of five below 100, and its loop
        /// polls IsCancelled.
        /// </summary>
        void RaiseDownloadProgressChanged(int percentComplete);
    }
}
