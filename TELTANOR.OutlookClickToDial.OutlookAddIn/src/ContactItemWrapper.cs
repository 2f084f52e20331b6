/*
 * Wraps an Outlook contact item and turns its eight phone and fax fields into a labelled
 * PhoneNumberCollection for dialling. The collection is built lazily on the first read of
 * PhoneNumbers and kept in the phoneNumbers field. A property change on one of those fields
 * empties that cache and raises PhoneNumberChanged, so a listener that reads PhoneNumbers again
 * gets fresh values. Closing the item leads to Dispose.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using TELTANOR.OutlookClickToDial.BusinessLogic;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class ContactItemWrapper : IDisposable {

        #region Private Constant Field(s)
        #endregion

        #region Private Read-Only Field(s)
        #endregion

        #region Private Field(s)

        /// <summary>
        /// PhoneNumbers reads this item directly, so it must be non-null when that property is
        /// first read, or the read throws a NullReferenceException.
        /// </summary>
        private ContactItem contactItem;
        /// <summary>
        /// Null means the list has not been built yet or has been invalidated, and the next read of
        /// PhoneNumbers rebuilds it from the item.
        /// </summary>
        private PhoneNumberCollection phoneNumbers;

        #endregion

        #region Constructor(s)
        #endregion

        #region Public Propert(ies)
        
        /// <summary>
        /// Adds only non-empty fields, always in this fixed order; the list is cached and
        /// rebuilt after a phone field changes.
        /// </summary>
        public PhoneNumberCollection PhoneNumbers {
            get {
                // Example: a contact with only Mobile and Home Fax filled yields two entries,
                // Mobile then Home Fax. With no field filled, the result is an empty collection,
                // not null.
                if (phoneNumbers == null) {
                    phoneNumbers = new PhoneNumberCollection();
                    // IsNullOrEmpty keeps a field that holds only spaces, so such a value still
                    // becomes an entry.
                    if (!string.IsNullOrEmpty(contactItem.BusinessTelephoneNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Business", contactItem.BusinessTelephoneNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                    if (!string.IsNullOrEmpty(contactItem.HomeTelephoneNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Home", contactItem.HomeTelephoneNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                    if (!string.IsNullOrEmpty(contactItem.MobileTelephoneNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Mobile", contactItem.MobileTelephoneNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                    if (!string.IsNullOrEmpty(contactItem.OtherTelephoneNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Other", contactItem.OtherTelephoneNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                    if (!string.IsNullOrEmpty(contactItem.Business2TelephoneNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Business 2", contactItem.Business2TelephoneNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                    if (!string.IsNullOrEmpty(contactItem.Home2TelephoneNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Home 2", contactItem.Home2TelephoneNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                    if (!string.IsNullOrEmpty(contactItem.BusinessFaxNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Business Fax", contactItem.BusinessFaxNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                    if (!string.IsNullOrEmpty(contactItem.HomeFaxNumber)) {
                        PhoneNumber phoneNumber = new PhoneNumber("Home Fax", contactItem.HomeFaxNumber);
                        phoneNumbers.Add(phoneNumber);
                    }
                }
                // A caller that kept an earlier collection still holds the old entries after
                // invalidation, because invalidation replaces the field rather than clearing that
                // collection.
                return phoneNumbers;
            }
        }

        #endregion

        #region Public Event(s)

        /// <summary>
        /// Raised only when one of the eight phone fields read by PhoneNumbers changes.
        /// </summary>
        public event EventHandler PhoneNumberChanged;

        /// <summary>
        /// Raising the event with no subscribers does nothing, because the null check skips the
        /// call.
        /// </summary>
        protected virtual void OnPhoneNumberChanged(EventArgs e) {
            if (PhoneNumberChanged != null) {
                PhoneNumberChanged(this, e);
            }
        }

        #endregion

        #region Public Override(s)
        #endregion

        #region Public Method(s)
        #endregion

        #region Internal Method(s)
        #endregion

        #region Protected Method(s)
        #endregion

        #region Private Method(s)

        private void contactItem_PropertyChange(string name) {
            // Contains uses default string equality, so the match is exact and case-sensitive, and
            // a name differing only in case is ignored.
            var phoneProperties = new[] {
                "BusinessTelephoneNumber",
                "HomeTelephoneNumber",
                "MobileTelephoneNumber",
                "OtherTelephoneNumber",
                "Business2TelephoneNumber",
                "Home2TelephoneNumber",
                "BusinessFaxNumber",
                "HomeFaxNumber"
            };
            // Names outside this list are ignored, so PhoneNumbers must be kept in step with it.
            if (phoneProperties.Contains(name)) {
                // The cache is cleared before the event is raised, so a handler that reads
                // PhoneNumbers gets the changed value rather than the stale list.
                phoneNumbers = null;
                OnPhoneNumberChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The Cancel flag is left alone, so closing the item is never blocked.
        /// </summary>
        private void contactItem_Close(ref bool Cancel) {
            // The wrapper is disposed on each close of the item, whatever Cancel holds.
            Dispose();
        }

        #endregion


    }

}
