/*
 * Delivers a downloaded POP3 message by copying its stored data file into a subfolder per server
 * and mailbox under the configured delivery folder, saved as an .eml file. DeliverMessage builds a
 * file name from Escape-filtered parts and skips the POP3 status reply at the start of the data.
 * It writes the rest in chunks through WriteUnstuffed to undo dot-stuffing. Each handled failure
 * logs a reason, emails the administrator when DeliveryFailures.EmailAdministrator is set, records
 * a Folder failure for the mailbox in FailureHistory and returns false; true means the whole file
 * was written.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using TELTANOR.ExchangeConnector.BusinessLogic.Properties;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class FolderDeliveryMethod : IDeliveryMethod
    {
        /// <summary>
        /// Provides the server and mailbox names used for subfolders and failure-history keys.
        /// </summary>
        private readonly Pop3Mailbox mailbox;

        public FolderDeliveryMethod(Pop3Mailbox mailbox)
        {
            this.mailbox = mailbox;
        }

        private static string Escape(string text)
        {
            if (text == null) return null;
            // Keeps only printable ASCII, space through '~', so control and non-ASCII characters
            // vanish before the regex runs.
            StringBuilder filteredSb = new StringBuilder();
            for (int textIndex = 0; textIndex < text.Length; textIndex++)
            {
                if (text[textIndex] >= ' ' && text[textIndex] <= '~')
                {
                    filteredSb.Append(text[textIndex]);
                }
            }
            // The first alternative deletes anything outside word characters, whitespace and the
            // listed punctuation; the second deletes a trailing run of dots or whitespace. 'Re:
            // Report...' becomes 'Re Report'.
            return Regex.Replace(filteredSb.ToString(), @"([^\w\s-\._+@])|([\.\s]+?$)", string.Empty).Trim();
        }

        /// <summary>
        /// Writes message data as received from the POP3 server without the dot that the server adds to every line
        /// that starts with a dot.
        /// </summary>
        private static void WriteUnstuffed(StreamWriter writer, string text, ref bool atLineStart)
        {
            foreach (char c in text)
            {
                // Only one dot is dropped per line, since atLineStart turns false after it:
                // '..abc' is written as '.abc'.
                if (!(atLineStart && c == '.'))
                {
                    writer.Write(c);
                }
                // atLineStart is passed by ref, so a newline ending one 256-char chunk still
                // unstuffs a dot that starts the next chunk.
                atLineStart = c == '\n';
            }
        }

        public bool DeliverMessage(Pop3MailMessage message, CancellationToken cancellationToken)
        {
            try
            {
                // Raised as InvalidOperationException so the outermost catch reports it against
                // the configured folder path.
                if (!Directory.Exists(AppSettings.Current.Delivery.FolderDelivery.FolderPath)) throw new InvalidOperationException("The delivery folder is invalid.");

                // Local time on a 12-hour clock with AM/PM designator, then the escaped message ID
                // and subject; a null part renders as empty.
                string fileName = string.Format("{0:yyyy-MM-dd tt hh-mm-ss} {1} {2}", DateTime.Now, Escape(message.MessageId), Escape(message.Subject));
                // Cut to 100 characters before trimming and adding .eml, so names never exceed 104
                // characters.
                if (fileName.Length > 100) fileName = fileName.Substring(0, 100);
                fileName = fileName.Trim();
                fileName += ".eml";

                try
                {
                    string folder = Path.Combine(AppSettings.Current.Delivery.FolderDelivery.FolderPath, Escape(this.mailbox.ServerName));
                    string folder2 = Path.Combine(folder, Escape(this.mailbox.Name));
                    string path = Path.Combine(folder2, fileName);
                    try
                    {
                        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                        if (!Directory.Exists(folder2)) Directory.CreateDirectory(folder2);
                        using (StreamReader sr = new StreamReader(message.MessageDataPath))
                        {
                            try
                            {
                                using (StreamWriter sw = new StreamWriter(path))
                                {
                                    // Only the first chunk is searched for the status reply;
                                    // atLineStart starts true so a dot opening the first message
                                    // line is also removed.
                                    bool shouldFilter = true;
                                    bool atLineStart = true;
                                    while (!sr.EndOfStream)
                                    {
                                        char[] buffer = new char[256];
                                        int charsRead = sr.Read(buffer, 0, 256);

                                        if (shouldFilter)
                                        {
                                            shouldFilter = false;
                                            string bufferString = new string(buffer, 0, charsRead);
                                            string pattern = @"\+OK.*?\n(.+)";
                                            // Singleline lets '.' cross newlines, so everything
                                            // through the first newline after '+OK' is dropped and
                                            // group 1 is the rest of the chunk. If nothing follows
                                            // that newline within the chunk, the match fails and
                                            // the whole chunk is written.
                                            Match m = Regex.Match(bufferString, pattern, RegexOptions.Singleline);
                                            if (m.Success)
                                            {
                                                WriteUnstuffed(sw, m.Groups[1].Value, ref atLineStart);
                                            }
                                            else
                                            {
                                                WriteUnstuffed(sw, new string(buffer, 0, charsRead), ref atLineStart);
                                            }
                                        }
                                        else
                                        {
                                            WriteUnstuffed(sw, new string(buffer, 0, charsRead), ref atLineStart);
                                        }
                                    }
                                    sw.Flush();
                                    Logger.LogVerbose("Folder delivery succeeded writing message to " + path);
                                }
                            }
                            catch (ArgumentException ex)
                            {
                                // Logged here with the target path, then rethrown past the
                                // IOException and access handlers to the ArgumentException
                                // handler, which logs it again against the configured folder.
                                Logger.LogException("The path " + path + " is invalid.", ex);
                                throw;
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // IOException also covers a missing source data file and an over-long
                        // target path.
                        string reason = Resources.DeliveryFailureFolderErrorMessageFormat(this.mailbox.Name, this.mailbox.ServerName, path);
                        Logger.LogException(reason, ex);
                        if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                        {
                            EmailNotification.Send(Resources.DeliveryFailureEmailSubject, reason, ex, false);
                        }
                        FailureHistory.Current.Mailboxes[this.mailbox.Name, this.mailbox.ServerName].Messages.Add(message.MessageId, FailureMethod.Folder, DateTime.Now);
                        return false;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        string reason = Resources.DeliveryFailureFolderPermissionMessageFormat(this.mailbox.Name, this.mailbox.ServerName, path);
                        Logger.LogException(reason, ex);
                        if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                        {
                            EmailNotification.Send(Resources.DeliveryFailureEmailSubject, reason, ex, false);
                        }
                        FailureHistory.Current.Mailboxes[this.mailbox.Name, this.mailbox.ServerName].Messages.Add(message.MessageId, FailureMethod.Folder, DateTime.Now);
                        return false;
                    }
                }
                catch (ArgumentException ex)
                {
                    string reason = Resources.DeliveryFailureFolderErrorMessageFormat(this.mailbox.Name, this.mailbox.ServerName, AppSettings.Current.Delivery.FolderDelivery.FolderPath);
                    Logger.LogException(reason, ex);
                    if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                    {
                        EmailNotification.Send(Resources.DeliveryFailureEmailSubject, reason, ex, false);
                    }
                    FailureHistory.Current.Mailboxes[this.mailbox.Name, this.mailbox.ServerName].Messages.Add(message.MessageId, FailureMethod.Folder, DateTime.Now);
                    return false;
                }
                // Reached only when the copy completed; every handled failure returns false first.
                return true;
            }
            catch (InvalidOperationException ex)
            {
                string reason = Resources.DeliveryFailureFolderErrorMessageFormat(this.mailbox.Name, this.mailbox.ServerName, AppSettings.Current.Delivery.FolderDelivery.FolderPath);
                Logger.LogException(reason, ex);
                if (AppSettings.Current.DeliveryFailures.EmailAdministrator)
                {
                    EmailNotification.Send(Resources.DeliveryFailureEmailSubject, reason, ex, false);
                }
                FailureHistory.Current.Mailboxes[this.mailbox.Name, this.mailbox.ServerName].Messages.Add(message.MessageId, FailureMethod.Folder, DateTime.Now);
            }
            return false;
        }
    }
}
