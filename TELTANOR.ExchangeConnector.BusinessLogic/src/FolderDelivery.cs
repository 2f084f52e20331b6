/*
 * Saves a downloaded message as an .eml file under the configured folder, in a subfolder for the
 * server and then one for the mailbox. The file name is built from the current time, the message
 * ID and the subject, with unwanted characters removed. The POP3 status line at the start of the
 * temp data is stripped while copying. A missing root folder throws InvalidOperationException to
 * the caller. File-system errors are reported once per message ID through FailureHistory. Bad-path
 * argument errors are reported together with the values that formed the path.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public static class FolderDelivery
    {
        /// <summary>
        /// The limit applies to the name before ".eml" is appended, so a final name is at most 104
        /// characters.
        /// </summary>
        private const int MaxUsableFilenameLength = 100;

        /// <summary>
        /// Keeps printable ASCII only, so tabs, line breaks and accented letters are dropped. The
        /// regex then removes characters outside the allowed set, plus any trailing run of dots or
        /// whitespace. A null input returns null. For ServerName or Name, Path.Combine then throws
        /// ArgumentNullException, which the outer ArgumentException handler reports.
        /// </summary>
        private static string Escape(string text)
        {
            if (text == null) { return null; }

            StringBuilder strBuilder = new StringBuilder();

            for (int i = 0; i < text.Length; i++)
            {
                // ASCII characters in the range of 32-126 are allowed.  Everything else is not.
                if (text[i] >= ' ' && text[i] <= '~')
                {
                    strBuilder.Append(text[i]);
                }
            }

            return Regex.Replace(strBuilder.ToString(), @"([^\w\s-\._+@])|([\.\s]+?$)", string.Empty).Trim();
        }

        public static void DeliverMessage(Pop3Mailbox mailbox, Pop3MailMessage message)
        {
            if (!Directory.Exists(Configuration.Folder))
            {
                throw new InvalidOperationException("The delivery folder is invalid.");
            }

            // Example: a message saved at 3:05:09 PM with ID 12 and subject "Hello" gets a name
            // ending in "PM 03-05-09 12 Hello". Truncation can cut the subject mid-word, and the
            // trim afterwards removes a trailing space left by the cut.
            string fileName =
                string.Format("{0} {1} {2}",
                DateTime.Now.ToString("yyyy-MM-dd tt hh-mm-ss"),
                Escape(message.ID),
                Escape(message.Subject));

            if (fileName.Length > MaxUsableFilenameLength)
            {
                fileName = fileName.Substring(0, MaxUsableFilenameLength);
            }
            fileName = fileName.Trim();
            fileName += ".eml";

            try
            {
                string mailboxHome = Path.Combine(Configuration.Folder, Escape(mailbox.ServerName));
                string mailboxFolder = Path.Combine(mailboxHome, Escape(mailbox.Name));
                string destinationPath = Path.Combine(mailboxFolder, fileName);

                try
                {
                    if (!Directory.Exists(mailboxHome))
                    {
                        Directory.CreateDirectory(mailboxHome);
                    }

                    if (!Directory.Exists(mailboxFolder))
                    {
                        Directory.CreateDirectory(mailboxFolder);
                    }

                    // The temp file holds the raw POP3 response and is copied in chunks of 256
                    // characters.
                    using (StreamReader sr = new StreamReader(message.MessageDataPath))
                    {
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(destinationPath))
                            {
                                bool firstWrite = true;

                                while (!sr.EndOfStream)
                                {
                                    char[] buffer = new char[256];

                                    // copy up to 256 characters from the temp file into the message file
                                    int charsRead = sr.Read(buffer, 0, 256);

                                    // Only the first chunk is checked for the "+OK ..." status
                                    // line. The regex keeps everything after that line's first
                                    // newline. Example: "+OK 512 octets\r\nFrom: a..." is written
                                    // starting at "From:". If the chunk has no match, it is
                                    // written unchanged.
                                    if (firstWrite)
                                    {
                                        firstWrite = false;

                                        // remove the "+OK nnn bytes follow" text 
                                        string stringBuffer = new String(buffer, 0, charsRead);
                                        string pattern = @"\+OK.*?\n(.+)";

                                        Match singleLineMatch = Regex.Match(stringBuffer, pattern, RegexOptions.Singleline);
                                        if (singleLineMatch.Success)
                                        {
                                            sw.Write(singleLineMatch.Groups[1].Value);
                                        }
                                        else
                                        {
                                            // In the unexpected case that the regex doesn't work, write out the original buffer.
                                            sw.Write(buffer, 0, charsRead);
                                        }
                                    }
                                    else
                                    {
                                        sw.Write(buffer, 0, charsRead);
                                    }
                                }

                                sw.Flush();

                                // The log entry is written only after the whole file has been
                                // copied and flushed.
                                if (Configuration.EnableLogging)
                                {
                                    SqlLogging.AddFolderDeliveryLog(destinationPath);
                                }
                            }
                        }
                        catch (ArgumentException argEx)
                        {
                            // An invalid destination path is traced and rethrown to the outer
                            // ArgumentException handler.
                            if (Configuration.TraceSwitch.TraceError)
                            {
                                Trace.WriteLine(string.Format("The path {0} is invalid.", destinationPath));
                                Trace.WriteLine(argEx);
                            }
                            throw;
                        }
                    }
                }
                catch (IOException ioEx)
                {
                    // The key matches DeliveryService's message key, so one folder failure record
                    // covers both classes. The exception is not rethrown.
                    string messageIDString = string.Format("{0} {1} {2}", message.ID, mailbox.Name, mailbox.ServerName);
                    lock (FailureHistory.SyncRoot)
                    {
                        if (!FailureHistory.ContainsFolder(messageIDString))
                        {
                            ErrorReporting.ReportFolderDeliveryFailure(destinationPath, ioEx);
                            FailureHistory.AddFolder(messageIDString);
                        }
                    }
                }
                catch (UnauthorizedAccessException uaEx)
                {
                    string messageIDString = string.Format("{0} {1} {2}", message.ID, mailbox.Name, mailbox.ServerName);
                    lock (FailureHistory.SyncRoot)
                    {
                        if (!FailureHistory.ContainsFolder(messageIDString))
                        {
                            ErrorReporting.ReportFolderDeliveryFailure(destinationPath, uaEx);
                            FailureHistory.AddFolder(messageIDString);
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                // This report is made on every failure, without the failure history.
                StringBuilder errorText = new StringBuilder();

                errorText.AppendLine("Folder=" + Configuration.Folder);
                errorText.AppendLine("Escaped Server Name=" + Escape(mailbox.ServerName));
                errorText.AppendLine("Escaped Mailbox Name=" + Escape(mailbox.Name));
                errorText.AppendLine("File Name=" + fileName);

                ErrorReporting.ReportFolderDeliveryFailure(errorText.ToString());
            }

        }
    }
}
