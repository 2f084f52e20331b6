/*
 * Event data for UpdateAvailable that exposes the AutoUpdateResponse describing the update as a
 * read-only property.
 */
using System;

namespace TELTANOR.Components.AutoUpdate
{
    public class UpdateAvailableEventArgs : EventArgs
    {
        public UpdateAvailableEventArgs(AutoUpdateResponse autoUpdateResponse)
        {
            AutoUpdateResponse = autoUpdateResponse;
        }

        public AutoUpdateResponse AutoUpdateResponse {get;}
    }
}
