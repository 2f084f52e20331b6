using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;
using TELTANOR.Components.Windows.Interop;

namespace TELTANOR.Components.Windows
{
    /// <summary>
    /// The Windows credentials prompt (credui).
    /// </summary>
    public class CredentialsPromptDialog
    {
        /// <summary>
        /// Gets whether the prompt can be shown on this system (Windows only).
        /// </summary>
        public static bool IsSupported => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Gets or sets the name of the server or resource the credentials are for.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets the caption of the prompt.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the message shown in the prompt.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets whether the prompt is shown even when saved credentials exist.
        /// </summary>
        public bool AlwaysDisplay { get; set; }

        /// <summary>
        /// Gets or sets whether the credentials may be saved in the credential manager.
        /// </summary>
        public bool SaveInCredentialManager { get; set; }

        /// <summary>
        /// Gets or sets whether the prompt shows a "remember" check box.
        /// </summary>
        public bool ShowSaveCheckBox { get; set; }

        /// <summary>
        /// Gets the user name entered, without its domain.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets the password entered.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets the domain entered with the user name, if any.
        /// </summary>
        public string Domain { get; private set; }

        /// <summary>
        /// Shows the prompt.
        /// </summary>
        /// <param name="owner">The owning window, or null.</param>
        /// <returns>True when the user entered credentials, false when the prompt was cancelled.</returns>
        /// <exception cref="InvalidOperationException">The prompt failed.</exception>
        public bool ShowDialog(System.Windows.Window owner)
        {
            var info = new CREDUI_INFO
            {
                cbSize = Marshal.SizeOf(typeof(CREDUI_INFO)),
                hwndParent = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle,
                pszCaptionText = Title,
                pszMessageText = Message
            };
            int flags = NativeMethods.CREDUI_FLAGS_GENERIC_CREDENTIALS;
            if (AlwaysDisplay)
                flags |= NativeMethods.CREDUI_FLAGS_ALWAYS_SHOW_UI;
            if (!SaveInCredentialManager)
                flags |= NativeMethods.CREDUI_FLAGS_DO_NOT_PERSIST;
            if (ShowSaveCheckBox)
                flags |= NativeMethods.CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX;

            var userName = new StringBuilder(NativeMethods.CREDUI_MAX_USERNAME_LENGTH);
            var password = new StringBuilder(NativeMethods.CREDUI_MAX_PASSWORD_LENGTH);
            bool save = false;
            int result = NativeMethods.CredUIPromptForCredentials(ref info, Target, IntPtr.Zero, 0, userName, userName.Capacity,
                password, password.Capacity, ref save, flags);
            if (result == NativeMethods.ERROR_CANCELLED)
                return false;
            if (result != NativeMethods.ERROR_SUCCESS)
                throw new InvalidOperationException(new Win32Exception(result).Message);

            // "DOMAIN\user" and "user@domain" are split; any other name is kept whole.
            var user = new StringBuilder(NativeMethods.CREDUI_MAX_USERNAME_LENGTH);
            var domain = new StringBuilder(NativeMethods.CREDUI_MAX_DOMAIN_TARGET_LENGTH);
            if (NativeMethods.CredUIParseUserName(userName.ToString(), user, user.Capacity, domain, domain.Capacity) == NativeMethods.ERROR_SUCCESS)
            {
                UserName = user.ToString();
                Domain = domain.ToString();
            }
            else
            {
                UserName = userName.ToString();
                Domain = null;
            }
            Password = password.ToString();
            return true;
        }
    }
}
