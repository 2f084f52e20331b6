using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Telemetry
{
    /// <summary>
    /// Collects facts about the machine and the current process for a telemetry report.
    /// </summary>
    public class ProcessTelemetryCollector
    {
        /// <summary>
        /// Collects the machine name and, when extended, the system and process details.
        /// </summary>
        /// <param name="captureExtended">True to collect the system and process details too.</param>
        public ProcessTelemetryCollector(bool captureExtended)
        {
            ComputerName = Environment.MachineName;
            if (captureExtended)
            {
                OperatingSystem = Environment.OSVersion.ToString();
                ClrVersion = Environment.Version.ToString();
                Is64BitProcess = Environment.Is64BitProcess;
                UserName = Environment.UserName;
                using (var process = Process.GetCurrentProcess())
                {
                    ProcessName = process.ProcessName;
                    ProcessId = process.Id;
                    WorkingSet = process.WorkingSet64;
                    StartTime = process.StartTime;
                }
            }
        }

        public string ComputerName { get; }
        public string OperatingSystem { get; }
        public string ClrVersion { get; }
        public bool? Is64BitProcess { get; }
        public string UserName { get; }
        public string ProcessName { get; }
        public int? ProcessId { get; }
        public long? WorkingSet { get; }
        public DateTime? StartTime { get; }

        /// <summary>
        /// Writes a minidump of the current process to the stream. Only Windows can write one;
        /// elsewhere nothing is written.
        /// </summary>
        /// <param name="stream">The stream the dump is written to.</param>
        public static void CollectProcessMiniDump(Stream stream)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            // dbghelp writes to a file handle, so any other stream is filled through a temporary file.
            var fileStream = stream as FileStream;
            string temp = fileStream == null ? Path.GetTempFileName() : null;
            try
            {
                using (var process = Process.GetCurrentProcess())
                using (var target = fileStream == null ? new FileStream(temp, FileMode.Create) : null)
                {
                    var handle = (fileStream ?? target).SafeFileHandle;
                    if (!NativeMethods.MiniDumpWriteDump(process.Handle, process.Id, handle, NativeMethods.MiniDumpType, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                if (temp != null)
                {
                    using (var source = File.OpenRead(temp))
                        source.CopyTo(stream);
                }
            }
            finally
            {
                if (temp != null)
                    File.Delete(temp);
            }
        }
    }
}
