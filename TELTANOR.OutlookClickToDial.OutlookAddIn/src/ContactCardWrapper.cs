/*
 * Wraps an Outlook contact card and, on the first read of its phone list, resolves the card to an
 * Outlook contact and gathers its numbers. An SMTP card is matched against the Contacts folder by
 * any of three e-mail fields. An Outlook address-book card is resolved through its address entry,
 * which can yield a contact, an Exchange user whose primary SMTP address drives the same folder
 * search, and directory mobile and business numbers. The list holds directory numbers first, then
 * the contact's own. Dispose releases the contact item and card and forces a garbage collection.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using TELTANOR.OutlookClickToDial.BusinessLogic;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public class ContactCardWrapper : IDisposable {

        #region Private Constant Field(s)
        #endregion

        #region Private Read-Only Field(s)
        #endregion

        #region Private Field(s)

        /// <summary>
        /// Released and set to null at the end of LoadPhoneNumbers, so after the first PhoneNumbers
        /// read it is null.
        /// </summary>
        private IMsoContactCard contactCard;
        private ContactItemWrapper contactItemWrapper;
        /// <summary>
        /// Contact found by the lookup; Dispose releases it.
        /// </summary>
        private ContactItem contactItem;
        /// <summary>
        /// Null until the first read of PhoneNumbers; it is built once and then cached.
        /// </summary>
        private PhoneNumberCollection phoneNumbers;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Only stores the card; no Outlook lookup happens until PhoneNumbers is read.
        /// </summary>
        public ContactCardWrapper(IMsoContactCard contactCard) {
            this.contactCard = contactCard;
        }

        #endregion

        #region Public Propert(ies)
        
        public PhoneNumberCollection PhoneNumbers {
            get {
                // The collection is assigned before LoadPhoneNumbers runs, so the
                // PhoneNumbers.Insert calls inside it read this same list instead of re-entering
                // the load. Directory numbers land first, and the contact's numbers are appended
                // after them.
                if (phoneNumbers == null) {
                    phoneNumbers = new PhoneNumberCollection();
                    LoadPhoneNumbers();
                    if (contactItemWrapper != null) {
                        phoneNumbers.AddRange(contactItemWrapper.PhoneNumbers);
                    }
                }
                return phoneNumbers;
            }
        }

        #endregion

        #region Public Override(s)
        #endregion

        #region Public Method(s)
        
        /// <summary>
        /// Releases the card, clearing its field, and the session on every path; it runs once, from
        /// the first read of PhoneNumbers.
        /// </summary>
        private void LoadPhoneNumbers() {
            // The session reference is released at the end of LoadPhoneNumbers, whichever branch
            // runs.
            NameSpace nameSpace = Globals.ThisAddIn.Application.Session;
            // Card address types other than SMTP and Outlook skip both lookups and leave the list
            // empty.
            if (contactCard.AddressType == MsoContactCardAddressType.msoContactCardAddressTypeSMTP) {
                AddressList addressList = nameSpace.AddressLists["Contacts"];
                MAPIFolder mapiFolder = addressList.GetContactsFolder();
                if (mapiFolder != null) {
                    // Matches the card address against any of the three e-mail slots; for an
                    // address X the filter reads [Email1Address] = "X" Or [Email2Address] = "X" Or
                    // [Email3Address] = "X".
                    string filter = string.Format("[Email1Address] = \"{0}\" Or [Email2Address] = \"{0}\" Or [Email3Address] = \"{0}\"", contactCard.Address);
                    // Find returns the first match or null; a match that is not a ContactItem,
                    // such as a distribution list, leaves contactItem null.
                    contactItem = mapiFolder.Items.Find(filter) as ContactItem;
                    if (contactItem != null) {
                        contactItemWrapper = new ContactItemWrapper(contactItem);
                    }
                }
                // Sits outside the null check because the extension ignores a null folder.
                mapiFolder.SafelyReleaseComObject();
                addressList.SafelyReleaseComObject();
            }else if (contactCard.AddressType == MsoContactCardAddressType.msoContactCardAddressTypeOutlook) {
                // For Outlook-type cards the Address property is an entry ID rather than an e-mail
                // address.
                AddressEntry addressEntry = nameSpace.GetAddressEntryFromID(contactCard.Address);
                if (addressEntry != null) {
                    contactItem = addressEntry.GetContact();
                    if (contactItem != null) {
                        contactItemWrapper = new ContactItemWrapper(contactItem);
                    }
                    // GetExchangeUser returns null for entries that are not Exchange users, so
                    // only those get the SMTP search and directory numbers.
                    ExchangeUser exchangeUser = addressEntry.GetExchangeUser();
                    if (exchangeUser != null) {
                        if (! string.IsNullOrEmpty(exchangeUser.PrimarySmtpAddress)) {
                            AddressList addressList = nameSpace.AddressLists["Contacts"];
                            MAPIFolder mapiFolder = addressList.GetContactsFolder();
                            if (mapiFolder != null) {
                                // Searches the Contacts folder by the Exchange user's primary SMTP
                                // address; a contact found here replaces the one GetContact
                                // returned.
                                string filter = string.Format("[Email1Address] = \"{0}\" Or [Email2Address] = \"{0}\" Or [Email3Address] = \"{0}\"", exchangeUser.PrimarySmtpAddress);
                                object result = mapiFolder.Items.Find(filter);
                                contactItem = result as ContactItem;
                                if (contactItem != null) {
                                    contactItemWrapper = new ContactItemWrapper(contactItem);
                                } else {
                                    // A match that is not a ContactItem is kept in no field, so it
                                    // is released here.
                                    if (result != null) {
                                        result.SafelyReleaseComObject();
                                    }
                                }
                            }
                            mapiFolder.SafelyReleaseComObject();
                            addressList.SafelyReleaseComObject();
                        }
                        if (!string.IsNullOrEmpty(exchangeUser.MobileTelephoneNumber)) {
                            PhoneNumber phoneNumber = new PhoneNumber("Mobile (Active Directory)", exchangeUser.MobileTelephoneNumber);
                            // Inserting at index 0 in the order Mobile, then Business leaves
                            // Business first; with both present the list starts Business (Active
                            // Directory), Mobile (Active Directory).
                            PhoneNumbers.Insert(0, phoneNumber);
                        }
                        if (!string.IsNullOrEmpty(exchangeUser.BusinessTelephoneNumber)) {
                            PhoneNumber phoneNumber = new PhoneNumber("Business (Active Directory)", exchangeUser.BusinessTelephoneNumber);
                            PhoneNumbers.Insert(0, phoneNumber);
                        }
                        exchangeUser.SafelyReleaseComObject();
                    }
                    addressEntry.SafelyReleaseComObject();
                }
            }
            contactCard.SafelyReleaseComObject();
            // Released once: Dispose finds the field empty and does not release the card again.
            contactCard = null;
            nameSpace.SafelyReleaseComObject();
        }

        /// <summary>
        /// Safe to call whether or not PhoneNumbers was read, since the extension skips a null
        /// card.
        /// </summary>
        public void Dispose() {
            if (contactItem != null) {
                contactItem.SafelyReleaseComObject();
                contactItem = null;
            }
            // The card was already released, and the field cleared, in LoadPhoneNumbers if
            // PhoneNumbers was read.
            contactCard.SafelyReleaseComObject();
            contactCard = null;
            // Forcing a collection and waiting for finalizers frees COM objects still held only by
            // wrappers that were not released explicitly.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

        #region Internal Method(s)
        #endregion

        #region Protected Method(s)
        #endregion

        #region Private Method(s)
        #endregion


    }

}
