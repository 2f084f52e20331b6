using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
	/// <summary>
	/// Trace management class.
	/// <para>This class wrappers are required to set custom trace switch.</para>
	/// </summary>
	internal static class Tracing
	{
		private const string EventLogSource = "TELTANOR Exchange Custom Sender Agent";

		/// <summary>
		/// Lazy initialisation is not locked, so concurrent first calls may each create an
		/// instance.
		/// </summary>
		private static TraceSwitch traceSwitch;
		private static TraceSwitch TraceSwitch
		{
			get
			{
				// Custom Trace switch for this applications
				if (traceSwitch == null)
				{
					traceSwitch = new TraceSwitch("ExchangeCustomSenderTraceSwitch", "Exchange Custom Sender Trace Switch");
				}
				return traceSwitch;
			}
		}

		private static EventLogTraceListener traceListener;
		private static EventLogTraceListener TraceListener
		{
			get
			{
				if (traceListener == null)
				{
					traceListener = new EventLogTraceListener(EventLogSource);
				}
				return traceListener;
			}
		}

		/// <summary>
		/// The listener is added only once the switch allows errors, and never more than once.
		/// </summary>
		private static void EnsureTraceListenerInstalled()
		{
			// Don't add if already exists!
			if (TraceSwitch.TraceError && !Trace.Listeners.Contains(TraceListener))
			{
				Trace.Listeners.Add(TraceListener);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
		public static void TraceInformation(string message, params object[] arguments)
		{
			// We want to display Information too if we are writing parameters
			if (arguments.Length > 0)
			{
				EnsureTraceListenerInstalled();

				Trace.TraceInformation(message, arguments);
				Trace.Flush();
			}
			else
			{
				// Plain messages need the Info level and an existing event source, because writing
				// to a missing source would try to register it.
				if (TraceSwitch.TraceInfo && EventLog.SourceExists(EventLogSource))
				{
					EnsureTraceListenerInstalled();

					Trace.TraceInformation(message);
					Trace.Flush();
				}
			}
		}

		/// <summary>
		/// Writes an error message to trace listener.
		/// </summary>
		/// <param name="message">String to write.</param>
		/// <param name="arguments">Format elements embeded in the string message.</param>
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
		public static void TraceError(string message, params object[] arguments)
		{
			// Errors are dropped when the event log source has not been registered.
			if (TraceSwitch.TraceError && EventLog.SourceExists(EventLogSource))
			{
				EnsureTraceListenerInstalled();

				Trace.TraceError(message, arguments);
				Trace.Flush();
			}
		}
	}


}
