/*
 * Declares an update-availability check returning bool and two void commands: refresh
 * configuration and download now.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public interface IServiceNotifications
    {
        bool IsUpdateAvailable();
        void RefreshConfiguration();
        void DownloadNow();
    }
}
