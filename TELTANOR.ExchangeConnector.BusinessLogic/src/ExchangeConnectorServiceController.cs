/*
 * Wraps the Windows service control for the connector service and adds two commands that reach the
 * running service over .NET Remoting IPC. Each command builds a fresh controller, checks
 * `IsRunning`, opens a proxy to `IServiceNotifications` at a fixed IPC URL and calls it, retrying
 * on `RemotingException`. The static constructor must register the IPC client channel before any
 * proxy call can be made. `StartMode` reads and writes the service's `Start` value directly in the
 * registry.
 */
using System;
using System.ComponentModel;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceProcess;
using Microsoft.Win32;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	[ToolboxItem(false)]
	public class ExchangeConnectorServiceController : ServiceController
	{
		private static readonly IpcClientChannel ipcClientChannel;

		static ExchangeConnectorServiceController()
		{
			// One client channel per AppDomain; the name check keeps a second registration from
			// throwing when a channel of that name already exists.
			ipcClientChannel = new IpcClientChannel();

			if (ChannelServices.GetChannel(ipcClientChannel.ChannelName) == null)
			{
				ChannelServices.RegisterChannel(ipcClientChannel, false);
			}
		}

		public ExchangeConnectorServiceController() : base("TELTANOR Exchange Connector Service")
		{
		}

		public ServiceStartMode StartMode
		{
			get
			{
				// `OpenSubKey` returns null when the service key is missing, so the cast below
				// then fails with a `NullReferenceException`.
				var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName);
				return (ServiceStartMode) key.GetValue("Start");
			}
			set
			{
				// Opened writable, so setting the mode needs write access to HKLM.
				var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName, true);
				key.SetValue("Start", (int)value);
			}
		}

		/// <summary>
		/// Where no service manager answers (Mono's ServiceController.Status throws
		/// NotImplementedException), the IPC call itself finds out whether the service runs.
		/// </summary>
		private bool IsRunning
		{
			get
			{
				try
				{
					return Status == ServiceControllerStatus.Running;
				}
				catch (NotImplementedException)
				{
					return true;
				}
			}
		}

		public bool DownloadNow()
		{
			var retryCount = 0;
			// `Win32Exception` and `InvalidOperationException` from the status check are not
			// caught here, unlike `RefreshConfiguration`, so they reach the caller.
			return SendDownloadMailNowMessageToService(retryCount);
		}

		private bool SendDownloadMailNowMessageToService(int retryCount)
		{
			using (var controller = new ExchangeConnectorServiceController())
			{
				if (controller.IsRunning)
				{
					try
					{
						var url = @"ipc://TELTANORExchangeConnectorService/ServiceNotifications";
						var serviceNotifications = (IServiceNotifications) RemotingServices.Connect(typeof(IServiceNotifications), url);
						serviceNotifications.DownloadNow();
						return true;
					}
					catch (RemotingException)
					{
						// Starting from 0, this allows two retries, three attempts in all; the
						// third `RemotingException` is rethrown.
						if (retryCount < 2)
						{
							retryCount++;
							// try again but only try again if it doesn't fault.....
							return SendDownloadMailNowMessageToService(retryCount);
						}

						throw;
					}
				}
			}
			// Reached only when the service is not running.
			return false;
		}

		public bool RefreshConfiguration()
		{
			var retryCount = 0;
			return SendRefreshConfigurationMessageToService(retryCount);
		}

		private bool SendRefreshConfigurationMessageToService(int retryCount)
		{
			try
			{
				using (var controller = new ExchangeConnectorServiceController())
				{
					if (controller.IsRunning)
					{
						try
						{
							var url = @"ipc://TELTANORExchangeConnectorService/ServiceNotifications";
							// The proxy is only created here; the `RemotingException` that drives
							// the retry comes from the call on the next line.
							var serviceNotifications = (IServiceNotifications) Activator.GetObject(typeof(IServiceNotifications), url);

							serviceNotifications.RefreshConfiguration();
							return true;
						}
						catch (RemotingException)
						{
							if (retryCount < 2)
							{
								retryCount++;
								// try again but only try again if it doesn't fault.....
								return SendRefreshConfigurationMessageToService(retryCount);
							}

							throw;
						}
					}
				}
			}
			catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException)
			{
				return false;
			}

			return false;
		}
	}
}
