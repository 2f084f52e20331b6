/*
 * Supplies Outlook with ribbon and context-menu XML according to the ribbon id it asks for, and
 * handles that UI's callbacks. Each menu callback builds a dial menu from one source: the phone
 * numbers of a contact open in an inspector, of the contact selected in the explorer or a
 * context-menu selection, of a contact card, or of a mail item. Every generated button stores its
 * number in its tag and routes clicks to DialButton_Action, which checks activation and normalizes
 * the number from AppSettings. It then dials either an IP phone directly or a phone whose address
 * a call server looks up by MAC address. The IRibbonUI saved by CustomRibbonUI_Load is shared
 * state that the invalidate methods need before they can refresh any menu.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Core;
using OutlookInterop = Microsoft.Office.Interop.Outlook;

using TELTANOR.Components;
using TELTANOR.OutlookClickToDial.BusinessLogic;
using System.Text;
using TELTANOR.OutlookClickToDial.Windows.Forms;
using TELTANOR.Components.Activation.BusinessLogic;
using AppInformation = TELTANOR.Components.Activation.BusinessLogic.AppInformation;

#endregion

namespace TELTANOR.OutlookClickToDial.OutlookAddIn
{
    /// <summary>
    /// Provides a ribbon extender that contributes a dropdown in the Outlook inspector
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class RibbonExtender : IRibbonExtensibility
    {
        #region Private Constant Fields

        /// <summary>
        /// Ribbon ids that Office passes to GetCustomUI; each one selects which XML resource is
        /// returned.
        /// </summary>
        private const string ContactRibbonId = "Microsoft.Outlook.Contact";
        private const string MailReadRibbonId = "Microsoft.Outlook.Mail.Read";
        private const string ContactCardContextMenuRibbonId = "Microsoft.Mso.IMLayerUI";
        private const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";

        #endregion

        #region Private Fields

        /// <summary>
        /// Null until Office calls CustomRibbonUI_Load; the invalidate methods do nothing while it
        /// is null.
        /// </summary>
        private IRibbonUI ribbon;

        #endregion

        #region Private Methods

        /// <summary>
        /// Invalidates (and thereby refreshes) the click-to-dial menu.
        /// </summary>
        public void InvalidateClickToDialMenu()
        {
            // The guard skips the refresh if the ribbon has not loaded yet; the control id passed
            // must match the id declared in the ribbon XML, or the refresh reaches nothing.
            if (this.ribbon != null)
            {
                this.ribbon.InvalidateControl("DialMenu");
            }
        }

        /// <summary>
        /// Invalidates (and thereby refreshes) the click-to-dial voicemail menu.
        /// </summary>
        public void InvalidateClickToDialGroupVoicemail()
        {
            // Same guard as the dial menu; the voicemail group is re-evaluated through its
            // callbacks after invalidation.
            if (this.ribbon != null)
            {
                this.ribbon.InvalidateControl("OutlookClickToDialGroupVoicemail");
            }
        }

        /// <summary>
        /// Prompts the options not configured.
        /// </summary>
        private static void PromptOptionsNotConfigured()
        {
            // Yes opens the options form modally; No does nothing. Callers return right after
            // this, so no dial is attempted even if the user saves new options.
            if (System.Windows.Forms.MessageBox.Show("IP Phone Dialing Options are not configured. Would you like to configure them now?", AppInformation.ProductName, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                using (var optionsForm = new OptionsForm())
                {
                    optionsForm.ShowDialog();
                }
            }
        }

        #endregion

        #region Ribbon Callbacks

        /// <summary>
        /// Get the IRibbonUI
        /// </summary>
        /// <param name="ribbon">IRibbonUi</param>
        public void CustomRibbonUI_Load(IRibbonUI ribbon)
        {
            this.ribbon = ribbon;
        }

        /// <summary>
        /// Get the contents of the dial menu
        /// </summary>
        /// <param name="control">Ribbon control</param>
        /// <returns>XML content</returns>
        public string DialMenu_GetContent(IRibbonControl control)
        {
            // The menu root must carry the customui namespace for Office to accept the XML
            // returned from a getContent callback.
            var xmlBuilder = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");

            object context = control.Context;
            var inspector = context as OutlookInterop.Inspector;
            // Despite its name, noButtons becomes true once any dial button is appended; it stays
            // false only when the placeholder None button is needed.
            var noButtons = false;

            if (inspector != null)
            {
                // The inspector wrapper lives only for this block, while the current item is read
                // from the raw inspector.
                using (var inspectorWrapper = new InspectorWrapper(inspector))
                {
                    object currentItem = inspector.CurrentItem;

                    var contactItem = currentItem as OutlookInterop.ContactItem;
                    if (contactItem != null)
                    {
                        // This wrapper is not disposed here; it is kept alive so its
                        // PhoneNumberChanged event can fire, and the handler disposes it.
                        var contactItemWrapper = new ContactItemWrapper(contactItem);

                        for (int i = 0; i < contactItemWrapper.PhoneNumbers.Count; i++)
                        {
                            PhoneNumber item = contactItemWrapper.PhoneNumbers[i];
                            // Each button gets a unique id from its index and keeps the raw number
                            // in its tag for DialButton_Action. For example, i = 0 with type
                            // Business and number 123 gives id dialButton0, label "Business: 123"
                            // and tag "123".
                            xmlBuilder.AppendFormat("<button id=\"dialButton{0}\" label=\"{1}: {2}\" tag=\"{2}\" onAction=\"DialButton_Action\" />", i, item.Type, item.Number);
                            noButtons = true;
                        }

                        // When the contact's numbers change, the handler disposes this wrapper and
                        // invalidates DialMenu, so Office rebuilds the menu with the new numbers.
                        contactItemWrapper.PhoneNumberChanged += contactItemWrapper_PhoneNumberChanged;
                    }
                    else if (currentItem != null)
                    {
                        // The item is not a contact, so its COM reference is released at once
                        // rather than left for the finalizer.
                        currentItem.SafelyReleaseComObject();
                    }
                }
            }
            else
            {
                var explorer = context as OutlookInterop.Explorer;
                if (explorer != null)
                {
                    // Invalidating while building marks the menu stale, so Office calls this
                    // callback again the next time it opens instead of reusing a menu built for an
                    // earlier selection.
                    this.InvalidateClickToDialMenu();
                    using (var explorerWrapper = new ExplorerWrapper(explorer))
                    {
                        // ContactItemWrapper is null when the explorer's selection yields no
                        // contact, and the menu then falls back to the None button.
                        if (explorerWrapper.ContactItemWrapper != null)
                        {
                            for (int i = 0; i < explorerWrapper.ContactItemWrapper.PhoneNumbers.Count; i++)
                            {
                                PhoneNumber item = explorerWrapper.ContactItemWrapper.PhoneNumbers[i];
                                xmlBuilder.AppendFormat("<button id=\"dialButton{0}\" label=\"{1}: {2}\" tag=\"{2}\" onAction=\"DialButton_Action\" />", i, item.Type, item.Number);
                                noButtons = true;
                            }
                        }
                    }
                }
                else
                {
                    // The context is neither an inspector nor an explorer, so its reference is
                    // released and only the None button is produced.
                    context.SafelyReleaseComObject();
                }
            }
            
            if (!noButtons)
            {
                // The "None" tag is the sentinel that DialButton_Action checks to tell the user
                // the contact has no number.
                xmlBuilder.AppendFormat("<button id=\"noneButton\" label=\"None\" tag=\"None\" onAction=\"DialButton_Action\" />");
            }

            xmlBuilder.Append("</menu>");

            return xmlBuilder.ToString();
        }

        /// <summary>
        /// Get the contents of the context menu for the dial dropdown 
        /// </summary>
        /// <param name="control">Ribbon control</param>
        /// <returns></returns>
        public string ContextMenuDialMenu_GetContent(IRibbonControl control)
        {
            var xmlBuilder = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");

            // The context menu receives the current selection; an empty or missing selection skips
            // straight to the None button.
            var selection = control.Context as OutlookInterop.Selection;
            var noButtons = false;
            if (selection != null && selection.Count > 0)
            {
                // Outlook collections are 1-based, so this is the first selected item; any further
                // selected items are ignored.
                object selectedItem = selection[1];
                var contactItem = selectedItem as OutlookInterop.ContactItem;
                
                if (contactItem != null)
                {
                    using (var contactItemWrapper = new ContactItemWrapper(contactItem))
                    {
                        for (int i = 0; i < contactItemWrapper.PhoneNumbers.Count; i++)
                        {
                            var phoneNumber = contactItemWrapper.PhoneNumbers[i];
                            xmlBuilder.AppendFormat("<button id=\"dialButton{0}\" label=\"{1}: {2}\" tag=\"{2}\" onAction=\"DialButton_Action\" />", i, phoneNumber.Type, phoneNumber.Number);
                            noButtons = true;
                        }
                    }
                }
                else if (selectedItem != null)
                {
                    selectedItem.SafelyReleaseComObject();
                }

                // The selection is released only after its item has been read, because the item
                // came from it.
                selection.SafelyReleaseComObject();

                // Forcing a collection and waiting for finalizers clears runtime callable wrappers
                // that were not released explicitly, so Outlook's references to the items go away
                // now rather than at some later GC.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            if (!noButtons)
            {
                xmlBuilder.AppendFormat("<button id=\"noneButton\" label=\"None\" tag=\"None\" onAction=\"DialButton_Action\" />");
            }

            xmlBuilder.Append("</menu>");

            return xmlBuilder.ToString();
        }
        
        /// <summary>
        /// Get the dial menu contents for the contact card context menu
        /// </summary>
        /// <param name="control">Ribbon control</param>
        /// <returns>XML Content</returns>
        public string ContextMenuContactCardDialMenu_GetContent(IRibbonControl control)
        {
            var xmlBuilder = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
            // The cast yields null if the context is not a contact card, and that null is passed
            // to the wrapper as is.
            var msoContactCard = control.Context as IMsoContactCard;
            var noButtons = false;

            using (var contactCardWrapper = new ContactCardWrapper(msoContactCard))
            {
                for (int i = 0; i < contactCardWrapper.PhoneNumbers.Count; i++)
                {
                    PhoneNumber item = contactCardWrapper.PhoneNumbers[i];
                    xmlBuilder.AppendFormat("<button id=\"dialButton{0}\" label=\"{1}: {2}\" tag=\"{2}\" onAction=\"DialButton_Action\" />", i, item.Type, item.Number);
                    noButtons = true;
                }
            }

            if (!noButtons)
            {
                xmlBuilder.AppendFormat("<button id=\"noneButton\" label=\"None\" tag=\"None\" onAction=\"DialButton_Action\" />");
            }

            xmlBuilder.Append("</menu>");

            return xmlBuilder.ToString();
        }

        /// <summary>
        /// Called when the dial button is pressed
        /// </summary>
        /// <param name="control">Ribbon control</param>
        public void DialButton_Action(IRibbonControl control)
        {
            // EnsureActivated gives three outcomes: null does nothing, false shows the license
            // error and true goes on to dial.
            var activated = ActivationHelper.EnsureActivated();
            if (activated.HasValue)
            {
                if (activated.Value)
                {
                    // The tag holds the number that the menu callbacks wrote into the button, or
                    // "None" for the placeholder.
                    var selectedNumber = control.Tag;
                    if (selectedNumber != "None")
                    {
                        // The normalizer is rebuilt from the current settings on every click, so
                        // changes saved in the options form apply to the next dial without a
                        // restart.
                        var normalizedNumber = new PhoneNumberNormalizer(
                            AppSettings.Current.EnableE164Dialing,
                            AppSettings.Current.OutboundDialPrefix, 
                            AppSettings.Current.InternationalDialPrefix, 
                            AppSettings.Current.HomeCountryCode, 
                            AppSettings.Current.TrunkPrefix, 
                            AppSettings.Current.HomeAreaCodes, 
                            AppSettings.Current.NationalSpecialNumberPrefix, 
                            AppSettings.Current.PrependHomeCountryCode, 
                            AppSettings.Current.PrependHomeAreaCode
                        ).NormalizeNumber(selectedNumber);
                        // There are two dialing modes. Direct mode dials the configured phone
                        // hostname; otherwise the call server resolves the phone's IP address from
                        // its MAC address.
                        if (AppSettings.Current.ConnectDirectlyToIPPhone)
                        {
                            // All three direct-mode settings must be non-empty; if any one is
                            // missing, the user is asked to configure options and nothing is
                            // dialed.
                            if (!string.IsNullOrEmpty(AppSettings.Current.IPPhoneHostname)
                                && !string.IsNullOrEmpty(AppSettings.Current.IPPhoneUsername) 
                                && !string.IsNullOrEmpty(AppSettings.Current.IPPhonePassword))
                            {
                                var phone = new IPPhone(AppSettings.Current.IPPhoneHostname, AppSettings.Current.IPPhoneUsername,
                                                        AppSettings.Current.IPPhonePassword);
                                try
                                {
                                    phone.Dial(normalizedNumber, AppSettings.Current.Line > 0 ? AppSettings.Current.Line : null);
                                }
                                catch (PhoneCommunicationException ex)
                                {
                                    // Only PhoneCommunicationException is caught and shown; any
                                    // other exception leaves this callback.
                                    System.Windows.Forms.MessageBox.Show(ex.Message + "Details: " + ex.ToString(), AppInformation.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                PromptOptionsNotConfigured();
                                return;
                            }
                        }
                        else
                        {
                            // Call-server mode requires the MAC address and all three call-server
                            // settings; the phone credentials used afterwards are not part of this
                            // check.
                            if (!string.IsNullOrEmpty(AppSettings.Current.IPPhoneMacAddress) &&
                                !string.IsNullOrEmpty(AppSettings.Current.CmeHostname) &&
                                !string.IsNullOrEmpty(AppSettings.Current.CmeXmlUsername) &&
                                !string.IsNullOrEmpty(AppSettings.Current.CmeXmlPassword))
                            {
                                var cme = new CallServer(AppSettings.Current.CmeHostname, AppSettings.Current.CmeXmlUsername,
                                                         AppSettings.Current.CmeXmlPassword);
                                try
                                {
                                    // If the call server finds no address for the MAC, ipAddress
                                    // is null and the click ends silently with no dial and no
                                    // message.
                                    var ipAddress = cme.FindIPPhoneIPAddress(AppSettings.Current.IPPhoneMacAddress);
                                    if (ipAddress != null)
                                    {
                                        // The resolved address is turned into a string and used as
                                        // the phone hostname, with the same credentials and line
                                        // rule as direct mode.
                                        var phone = new IPPhone(ipAddress.ToString(), AppSettings.Current.IPPhoneUsername,
                                                                AppSettings.Current.IPPhonePassword);
                                        phone.Dial(normalizedNumber, AppSettings.Current.Line > 0 ? AppSettings.Current.Line : null);
                                    }
                                }
                                catch (PhoneCommunicationException ex)
                                {
                                    System.Windows.Forms.MessageBox.Show(ex.Message + "Details: " + ex.ToString(), AppInformation.ProductName,System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                PromptOptionsNotConfigured();
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the placeholder None button was clicked, meaning the menu
                        // found no numbers for the item.
                        System.Windows.Forms.MessageBox.Show("You must first enter a valid phone number for this contact.", AppInformation.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        return;
                    }
                }
                else
                {
                    ActivationHelper.ShowLicenseError();
                }
            }
        }

        /// <summary>
        /// Determines whether [is group voicemail visible] [the specified control].
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns>
        /// 	<c>true</c> if [is group voicemail visible] [the specified control]; otherwise, <c>false</c>.
        /// </returns>
        public bool OutlookClickToDialGroupVoicemail_GetVisible(IRibbonControl control)
        {
            // The group shows only for a mail item open in an inspector whose wrapper reports
            // IsVoicemail; every other case falls through to false.
            var inspector = control.Context as OutlookInterop.Inspector;
            if (inspector != null)
            {
                using (var inspectorWrapper = new InspectorWrapper(inspector))
                {
                    object currentItem = inspector.CurrentItem;
                    var mailItem = currentItem as OutlookInterop.MailItem;
                    if (mailItem != null)
                    {
                        using (var mailItemWrapper = new MailItemWrapper(mailItem))
                        {
                            // Returning inside the using blocks still disposes both the mail
                            // wrapper and the inspector wrapper.
                            return mailItemWrapper.IsVoicemail;
                        }
                    }
                    else if (currentItem != null)
                    {
                        // A non-mail item is released here, since no wrapper takes ownership of
                        // it.
                        currentItem.SafelyReleaseComObject();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the contents of the voicemail dial menu
        /// </summary>
        /// <param name="control">IRibbonControl</param>
        /// <returns>XML contents</returns>
        public string VoicemailDialMenu_GetContent(IRibbonControl control)
        {
            var xmlBuilder = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");

            // Unlike the other menus, this one draws its numbers from a mail item, and
            // MailItemWrapper decides which numbers the message yields.
            OutlookInterop.Inspector inspector = control.Context as OutlookInterop.Inspector;
            var noButtons = false;
            if (inspector != null)
            {
                using (var inspectorWrapper = new InspectorWrapper(inspector))
                {
                    object currentItem = inspector.CurrentItem;
                    var mailItem = currentItem as OutlookInterop.MailItem;
                    if (mailItem != null)
                    {
                        using (var mailItemWrapper = new MailItemWrapper(mailItem))
                        {
                            for (int i = 0; i < mailItemWrapper.PhoneNumbers.Count; i++)
                            {
                                PhoneNumber item = mailItemWrapper.PhoneNumbers[i];
                                xmlBuilder.AppendFormat("<button id=\"dialButton{0}\" label=\"{1}: {2}\" tag=\"{2}\" onAction=\"DialButton_Action\" />", i, item.Type, item.Number);
                                noButtons = true;
                            }
                        }
                    }
                    else if (currentItem != null)
                    {
                        currentItem.SafelyReleaseComObject();
                    }
                }
            }

            if (!noButtons)
            {
                xmlBuilder.AppendFormat("<button id=\"noneButton\" label=\"None\" tag=\"None\" onAction=\"DialButton_Action\" />");
            }

            xmlBuilder.Append("</menu>");

            return xmlBuilder.ToString();
        }

        /// <summary>
        /// Called when the options button is pressed
        /// </summary>
        /// <param name="control">Ribbon control</param>
        public void OptionsButton_Action(IRibbonControl control)
        {
            // Activation failures that throw ActivationException are logged instead of shown; a
            // null activation result does nothing.
            try
            {
                var activated = ActivationHelper.EnsureActivated();
                if (activated.HasValue)
                {
                    if (activated.Value)
                    {
                        using (var optionsForm = new OptionsForm())
                        {
                            optionsForm.ShowDialog();
                        }
                    }
                    else
                    {
                        ActivationHelper.ShowLicenseError();
                    }
                }
            }
            catch (ActivationException ex)
            {
                Logging.LogErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Gets the options button image
        /// </summary>
        /// <param name="control">IRibbonControl</param>
        /// <returns>Button image</returns>
        public System.Drawing.Bitmap OptionsButton_GetImage(IRibbonControl control)
        {
            // Office calls this to get the options button image, and the same resource bitmap is
            // returned each time.
            return Properties.Resources.OptionsIcon;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the PhoneNumberChanged event of the contactItemWrapper control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void contactItemWrapper_PhoneNumberChanged(object sender, EventArgs e)
        {
            // The sender is the wrapper subscribed in DialMenu_GetContent. Disposing it here ends
            // its life once it has reported a change, and the menu is rebuilt through
            // invalidation.
            var contactItemWrapper = (ContactItemWrapper)sender;
            contactItemWrapper.Dispose();

            this.InvalidateClickToDialMenu();
        }

        #endregion

        #region IRibbonExtensibility Members

        /// <summary>
        /// Get the custom xml used to build the ribbon tabs/groups/controls
        /// </summary>
        /// <param name="ribbonId">The id of the ribbon (i.e. ribbon id)</param>
        /// <returns>Xml string</returns>
        public string GetCustomUI(string ribbonId)
        {
            // The first three ids use an invariant-culture, case-sensitive comparison; the
            // explorer id uses the default ordinal Equals.
            if (ribbonId.Equals(ContactRibbonId, StringComparison.InvariantCulture))
            {
                return Properties.Resources.ContactItemRibbonExtender;
            }
            else if (ribbonId.Equals(MailReadRibbonId, StringComparison.InvariantCulture))
            {
                return Properties.Resources.MailReadRibbonExtender;
            }
            else if (ribbonId.Equals(ContactCardContextMenuRibbonId, StringComparison.InvariantCulture))
            {
                return Properties.Resources.ContactCardContextMenuExtender;
            }
            else if (ribbonId.Equals(ExplorerRibbonId))
            {
                return Properties.Resources.ExplorerRibbonExtender;
            }

            // Returning an empty string for any other ribbon id means Office adds no custom UI to
            // that ribbon.
            return string.Empty;
        }
      
        #endregion
    }
}
