/*
 * Plain holder of a message ID, a settable time stamp and a recipient address collection that is
 * created once and changed only through its contents.
 */
using System;
using System.Collections.ObjectModel;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
    public class Message
    {
        private readonly Collection<string> toSmtpAddresses = new Collection<string>();
        public Collection<string> ToSmtpAddresses
        {
            get { return toSmtpAddresses; }
        }

        public DateTime DateTimeCached { get; set; }

        public string MessageId { get; set; }
    }
}
