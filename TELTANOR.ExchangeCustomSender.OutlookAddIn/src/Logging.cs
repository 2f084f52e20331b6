using System.Diagnostics;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
   /// <summary>
   /// Logging support. Note that the main purpose of this logging is to make it easier to debug and troubleshoot issues;
   /// it probably doesn't provide enough failure protection to be used in the enterprise for logging error messages etc.
   /// </summary>
   public static class Logging
   {
      private static bool isInitialized;

      /// <summary>
      /// Indicates whether logging is currently activated; call this method before calling 
      /// LogInfoMessage or LogErrorMessage to determine whether you need to format the trace 
      /// message you want to log.
      /// </summary>
      public static bool IsEnabled
      {
         get 
         {
            // Logging is turned on simply by setting a log file path; it is re-read on every call,
            // so clearing the setting stops output at once.
            return !string.IsNullOrEmpty(Properties.Settings.Default.LogFile);
         }
      }

      /// <summary>
      /// Initializes tracing.
      /// </summary>
      private static void InitializeTracing()
      {
         // The listener is created lazily on the first message, so no log file is opened while
         // logging is disabled.
         TextWriterTraceListener traceWriter = new TextWriterTraceListener(Properties.Settings.Default.LogFile, "TextWriterTraceListener");
         Trace.Listeners.Add(traceWriter);
         // Flushing after each write keeps the file up to date even if the host process ends
         // abruptly.
         Trace.AutoFlush = true;

         isInitialized = true;
      }

      /// <summary>
      /// Logs info message if enabled.
      /// </summary>
      /// <param name="infoMessage">The info message.</param>
      public static void LogInfoMessage(string infoMessage)
      {
         if (IsEnabled)
         {
            // isInitialized is not synchronized, so simultaneous first calls from several threads
            // could add two listeners and duplicate every line.
            if (!isInitialized)
               InitializeTracing();

            Trace.WriteLine(infoMessage);
         }
      }
   }
}
