/*
 * Event data that carries the installer argument string for InstallingUpdate.
 */
using System;

namespace TELTANOR.Components.AutoUpdate
{
    public class InstallingUpdateEventArgs : EventArgs
    {
        public string InstallerArguments {get; set;}
    }
}
