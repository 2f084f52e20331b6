/*
 * Adds an email address and the raw proxy address list to the directory entry identity.
 */
using System.Collections.Generic;

namespace TELTANOR.Components.Exchange.Ldap {
    internal interface IExchangeRecipient : IDirectoryEntry {
        string EmailAddress { get; }
        IEnumerable<string> ProxyAddresses { get; }
    }
}
