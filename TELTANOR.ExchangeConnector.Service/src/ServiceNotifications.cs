/*
 * Acts as the remotable front for the service: IpcServer publishes it, and each call is forwarded
 * to the IServiceNotifications implementation passed to the constructor. Refresh and download
 * requests are logged when they arrive.
 */
using System;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;

namespace TELTANOR.ExchangeConnector.Service
{
    public class ServiceNotifications : MarshalByRefObject, IServiceNotifications
    {
        private readonly IServiceNotifications service;

        public ServiceNotifications(IServiceNotifications service)
        {
            this.service = service;
        }

        /// <summary>
        /// A null lease means the object never expires, so clients can keep calling it for as long
        /// as the service publishes it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool IsUpdateAvailable()
        {
            return service.IsUpdateAvailable();
        }

        public void RefreshConfiguration()
        {
            Logger.LogInfo($"Configuration refresh request received at {DateTime.Now}.");
            service.RefreshConfiguration();
        }

        public void DownloadNow()
        {
            Logger.LogInfo($"Download now message received at {DateTime.Now}.");
            service.DownloadNow();
        }
    }
}
