/*
 * Helpers for IAutoUpdateClient implementations: one copies a response stream into a fresh .msi
 * TemporaryFile with throttled progress and cancellation, the other starts that file, through
 * msiexec when arguments apply. Both delete the temporary file and rethrow known failures as
 * AutoUpdateException, and launching needs TemporaryFile set by a prior download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading;

namespace TELTANOR.Components.AutoUpdate
{
    public static class UpdateHelper
    {
        public static void DownloadUpdate(Stream responseStream, long? contentLength,
            IAutoUpdateClient autoUpdateClient)
        {
            try
            {
                long bytesRead = 0;
                var lastReportedPercent = -1;
                // Any earlier download is deleted before a new path is reserved, so the client
                // holds one installer file at a time.
                autoUpdateClient.TemporaryFile?.Dispose();
                autoUpdateClient.TemporaryFile = new TemporaryFile(".msi");

                using var fileStream = new FileStream(
                    autoUpdateClient.TemporaryFile.Path,
                    FileMode.CreateNew);
                var buffer = new byte[8192];
                int count;
                // Cancellation is checked after each read and ends the loop without an exception,
                // leaving the partial file in place.
                while ((count = responseStream.Read(buffer, 0, buffer.Length)) > 0 && !autoUpdateClient.IsCancelled)
                {
                    fileStream.Write(buffer, 0, count);
                    Array.Clear(buffer, 0, count);
                    bytesRead += count;
                    if (contentLength.HasValue)
                    {
                        // Truncated, then floored to a multiple of five: 12,345 of 100,000 bytes
                        // gives 12.345, then 12, then 10.
                        var percentComplete = (int) (bytesRead / (decimal) contentLength.Value * 100) / 5 * 5;
                        // Only rising values below 100 are reported, so each step fires once and
                        // 100 never does.
                        if (percentComplete <= lastReportedPercent || !(percentComplete < 100))
                            continue;

                        lastReportedPercent = percentComplete;
                        autoUpdateClient.RaiseDownloadProgressChanged(percentComplete);
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception exception) when (exception is HttpRequestException or OperationCanceledException or WebException)
            {
                autoUpdateClient.TemporaryFile?.Dispose();
                throw new AutoUpdateException($"Unable to download the update. {exception.Message}", exception);
            }
            catch (Exception exception) when (exception is IOException or SecurityException or UnauthorizedAccessException)
            {
                autoUpdateClient.TemporaryFile?.Dispose();
                throw new AutoUpdateException("Unable to access the temporary path for for the update installer.",
                    exception);
            }
        }

        public static void LaunchInstaller(bool isDowngrade, IAutoUpdateClient autoUpdateClient)
        {
            var installerArguments = AutoUpdateConfiguration.Current.InstallerArguments;
            if (isDowngrade)
            {
                // For a downgrade, "/qn" becomes "/qn REINSTALLMODE=amus"; an empty string becomes
                // " REINSTALLMODE=amus", which is still non-empty.
                installerArguments = installerArguments == null
                    ? "REINSTALLMODE=amus"
                    : installerArguments + " REINSTALLMODE=amus";
            }

            try
            {
                // With arguments, the package goes to msiexec via /i; otherwise the .msi path
                // itself is started.
                if (!string.IsNullOrEmpty(installerArguments))
                {
                    var arguments = "/i \"" + autoUpdateClient.TemporaryFile.Path + "\" " + installerArguments;
                    Process.Start("msiexec", arguments);
                }
                else
                    Process.Start(autoUpdateClient.TemporaryFile.Path);
            }
            catch (System.ComponentModel.Win32Exception exception)
            {
                // If the process fails to start, the downloaded installer is deleted before the
                // exception is wrapped.
                autoUpdateClient.TemporaryFile?.Dispose();
                throw new AutoUpdateException(
                    $"Unable to start the update installer. {exception.Message}", exception);
            }
        }
    }
}
