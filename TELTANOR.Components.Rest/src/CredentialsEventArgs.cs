/*
 * Carries a user name, password and domain as settable event data.
 */
using System;

namespace TELTANOR.Components.Rest
{
    public class CredentialsEventArgs
        : EventArgs
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }
}
