/*
 * Carries the owner form, product name and platform into a thread-pool work item:
 * CheckForUpdatesBackground queues it as the single state object and DoCheckInBackground casts it
 * back.
 */
using System.Windows.Forms;
using TELTANOR.AutoUpdate.Core;

namespace TELTANOR.AutoUpdate.Windows.Forms
{
    internal class UpdateClientBackgroundCheckState
    {
        /// <summary>
        /// The worker checks whether this form is disposed before prompting, since it may close
        /// while the check runs.
        /// </summary>
        private readonly Form owner;
        private readonly string productName;
        private readonly Platform platform;

        public UpdateClientBackgroundCheckState(Form owner, string productName, Platform platform)
        {
            this.owner = owner;
            this.productName = productName;
            this.platform = platform;
        }


        public Form Owner
        {
            get { return this.owner; }
        }

        public string ProductName
        {
            get { return this.productName; }
        }

        public Platform Platform
        {
            get { return this.platform; }
        }
    }
}
