/*
 * Routes unhandled exceptions from the app domain, the WPF dispatcher and unobserved tasks onto
 * the UI thread and reports each as critical. For every exception the filter accepts, it gathers
 * an optional minidump and window screenshots, then shows the error report dialog. It attaches
 * what the user allows, copies any feedback, and shows the closing window, which submits the
 * report and ends or restarts the process. Attach needs an existing WPF Application.
 */
using TELTANOR.Components.Telemetry.Configuration;
using TELTANOR.Components.Telemetry.Windows.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace TELTANOR.Components.Telemetry.Windows
{
    public static class WindowsExceptionHandler
    {
        /// <summary>
        /// Application.Current must be non-null here; calling Attach again subscribes every handler
        /// a second time.
        /// </summary>
        public static void Attach() {
            AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += Application_Current_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private static void HandleException(Exception exception, TelemetryReportSeverity severity, bool reportTelemetryExceptions) {
            try {
                // When the filter returns false, nothing is reported and the exception is not
                // rethrown.
                if (TelemetryFilter.FilterException(exception)) {
                    var report = new TelemetryReport(severity, true, exception, false);
                    byte[] minidump = null;
                    List<byte[]> screenshots = new List<byte[]>();

                    if (TelemetrySection.Current.CollectMinidump) {
                        //Collect a minidump of the current process
                        string temp = Path.GetTempFileName();
                        // GetTempFileName creates an empty file, which OpenOrCreate reuses; the
                        // stream is closed before reading so the dump is complete, and the file is
                        // deleted even if collection fails.
                        try {
                            using (var fsDest = new FileStream(temp, FileMode.OpenOrCreate)) {
                                ProcessTelemetryCollector.CollectProcessMiniDump(fsDest);
                            }
                            minidump = File.ReadAllBytes(temp);
                        }
                        finally {
                            if (File.Exists(temp)) {
                                File.Delete(temp);
                            }
                        }
                    }

                    //Collect screenshots of all visible app windows
                    foreach (var screenshot in ScreenCapture.CaptureVisibleAppWindows()) {
                        // Each screenshot is encoded to PNG bytes now, before the report dialog
                        // opens, so it can still be dropped later if the user opts out.
                        using (var memoryStream = new MemoryStream()) {
                            screenshot.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                            var screenshotBytes = memoryStream.ToArray();
                            screenshots.Add(screenshotBytes);
                        }
                    }

                    //Show the error report
                    var errorReportVm = new ErrorReportViewModel {
                        ProductName = AppInformation.ProductName,
                        TelemetryReport = report,
                    };
                    // The result is true only when the restart button set the dialog result; the
                    // nullable value is folded to false further down.
                    var restart = new ErrorReportWindow { ViewModel = errorReportVm }.ShowDialog();
                    var attachments = new List<TelemetryAttachment>();

                    if (errorReportVm.IncludeScreenshot && screenshots.Count > 0) {
                        foreach (var screenshot in screenshots) {
                            var att = new TelemetryAttachment();
                            att.ContentType = "image/png";
                            // Numbering is 1-based from the running attachment count, and
                            // screenshots are added first, so two screenshots get numbers 1 and 2.
                            att.FileName = string.Format("Screenshot-{0:yyyy-MM-dd}-{1}.png", DateTime.Now, attachments.Count + 1);
                            att.Data = screenshot;
                            attachments.Add(att);
                        }
                    }
                    // The minidump is attached whenever it was collected, whatever the screenshot
                    // choice.
                    if (minidump != null) {
                        var att = new TelemetryAttachment();
                        att.ContentType = "dmpfile";
                        att.FileName = string.Format("Minidump-{0:yyyy-MM-dd}.dmp", DateTime.Now);
                        att.Data = minidump;
                        attachments.Add(att);
                    }
                    report.Attachments = attachments.ToArray();

                    // Feedback fields, including SendNotifications, are copied only when a name,
                    // email or description was entered.
                    if (errorReportVm.HasFeedback) {
                        report.FirstName = errorReportVm.FirstName;
                        report.LastName = errorReportVm.LastName;
                        report.Email = errorReportVm.Email;
                        report.Description = errorReportVm.Description;
                        report.SendNotifications = errorReportVm.SendNotifications;
                    }

                    //Show the closing window
                    var closingVm = new ClosingViewModel();
                    closingVm.TelemetryReport = report;
                    closingVm.ProductName = AppInformation.ProductName;
                    closingVm.Restart = restart.HasValue && restart.Value;
                    // On a successful submit, the closing window ends the process during this
                    // call.
                    new ClosingWindow { ViewModel = closingVm }.ShowDialog();
                }
            }
            catch (Exception ex) {
                // A failure while reporting is itself reported once with the flag cleared, so the
                // nested call cannot recurse further; its own rethrow is swallowed.
                if (reportTelemetryExceptions) {
                    try {
                        HandleException(ex, TelemetryReportSeverity.Critical, false);
                    }
                    catch { }
                }
                // The original exception is rethrown, not the reporting failure.
                throw exception;
            }
        }

        /// <summary>
        /// Handles an exception in the current app domain.
        /// </summary>
        public static void HandleException(Exception exception, TelemetryReportSeverity severity) {
            // The public entry point always allows one nested report of a failure during
            // reporting.
            HandleException(exception, severity, true);
        }

        private static void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // ExceptionObject need not be an Exception, in which case null is passed on; Invoke
            // blocks the throwing thread until the dialogs on the UI thread finish.
            var exception = e.ExceptionObject as Exception;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                HandleException(exception, TelemetryReportSeverity.Critical);
            }));
        }

        private static void Application_Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                HandleException(e.Exception, TelemetryReportSeverity.Critical);
            }));
            // The exception is marked handled only after the report flow returns, so WPF does not
            // treat it as unhandled.
            e.Handled = true;
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            //Unwrap the exception first
            Exception exception = e.Exception?.InnerException ?? e.Exception;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                HandleException(exception, TelemetryReportSeverity.Critical);
            }));
            e.SetObserved();
        }
    }
}
