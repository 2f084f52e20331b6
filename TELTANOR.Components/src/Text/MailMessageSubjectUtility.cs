/*
 * Turns CR and LF in a mail subject into spaces, keeping it on one line.
 */
using System;

namespace TELTANOR.Components.Text
{
    public static class MailMessageSubjectUtility
    {
        public static string Sanitize(string messageSubject)
        {
            // Each character is replaced on its own, so "A\r\nB" becomes "A  B" with two spaces.
            return messageSubject.Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
