/*
 * Publishes a ServiceNotifications object over a .NET Remoting IPC channel so local clients can
 * query and command the running service, and withdraws it on stop. StartListening either reuses a
 * channel already registered under the service name or creates and registers one. StopListening
 * unregisters whatever channel it holds.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;

namespace TELTANOR.ExchangeConnector.Service
{
    public class IpcServer
    {
        private readonly ExchangeConnectorService service;
        private IpcServerChannel ipcChannel;
        private ObjRef remoteObjRef;

        public IpcServer(ExchangeConnectorService service)
        {
            this.service = service;
        }

        public void StartListening()
        {
            //any authenticated user is authorised to connect
            SecurityIdentifier authUsersSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            // Translating the SID gives the account name in the system's language, which is the
            // form the authorizedGroup property expects, so the setting also works on non-English
            // Windows.
            IdentityReference authUsersId = authUsersSid.Translate(typeof(NTAccount));

            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties.Add("authorizedGroup", authUsersId.Value);
            properties.Add("name", "TELTANORExchangeConnectorService");
            properties.Add("portName", "TELTANORExchangeConnectorService");
            properties.Add("exclusiveAddressUse", false);

            try
            {
                // Looking up the channel first lets StartListening run again in the same process
                // without registering a second channel of the same name.
                ipcChannel = (IpcServerChannel)ChannelServices.GetChannel("TELTANORExchangeConnectorService");
                if (ipcChannel == null)
                {
                    ipcChannel = new IpcServerChannel(properties, null);
                    ChannelServices.RegisterChannel(ipcChannel, false);
                }

                ServiceNotifications serviceNotifications = new ServiceNotifications(service);
                remoteObjRef = RemotingServices.Marshal(serviceNotifications, "ServiceNotifications");
            }
            catch (RemotingException ex)
            {
                // Remoting failures are only logged, so the service keeps running without IPC.
                Logger.LogException(Properties.Resources.IpcErrorMessage, ex);
            }
        }

        public void StopListening()
        {
            if (remoteObjRef != null)
            {
                RemotingServices.Unmarshal(remoteObjRef);
            }

            if (ipcChannel != null)
            {
                try
                {
                    // UnregisterChannel throws RemotingException when the channel is not
                    // registered; ignoring it lets OnStop go on to the remaining stop steps.
                    ChannelServices.UnregisterChannel(ipcChannel);
                }
                catch (RemotingException)
                {
                }
            }
        }
    }
}
