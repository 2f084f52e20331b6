/*
 * Abstracts a log sink that exposes a threshold LogLevel, accepts plain messages and SMTP or POP3
 * command/response pairs, each tagged with a level, and can be closed.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic.Logging
{
    public interface ILoggingProvider
    {
        LogLevel LogLevel { get; }

        void Write(string message, LogLevel logLevel);

        void WriteSmtpCommand(string serverName, string command, string response, LogLevel logLevel);

        void WritePop3Command(string serverName, string mailbox, string command, string response, LogLevel logLevel);

        void Close();
    }
}
