/*
 * Wraps an Outlook mail item, tells whether it is a voicemail message, and pulls labelled phone
 * numbers out of its plain-text body. Each label is searched in turn with one regex pattern, and
 * the results are cached the first time the list is read. Closing the mail item disposes the
 * wrapper.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using TELTANOR.OutlookClickToDial.BusinessLogic;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public partial class MailItemWrapper : IDisposable {

        #region Private Constant Field(s)

        /// <summary>
        /// {0} is filled with a field label. It matches "Label:" and a tab, skips an optional
        /// HYPERLINK "tel:+…" field code, captures text up to an optional &lt;…&gt; part, and stops
        /// at the next tab. For "Work:\t555 0100\t", group 1 is "555 0100".
        /// </summary>
        private const string PhoneFieldRegex = @"{0}\:\t(?:\s?HYPERLINK\s?\""tel:\+.+?\"" )?([^\<]+?)(?:\s?\<.+?\>\s?)?\t";
        private const string CallerId = "Caller-Id";
        private const string Work = "Work";
        private const string Mobile = "Mobile";
        private const string Home = "Home";
        
        #endregion

        #region Private Read-Only Field(s)
        #endregion

        #region Private Field(s)

        private MailItem mailItem;
        private Collection<PhoneNumber> phoneNumbers;

        #endregion

        #region Constructor(s)
        #endregion

        #region Public Propert(ies)

        /// <summary>
        /// Case-insensitive prefix test on the message class; a null class gives false.
        /// </summary>
        public bool IsVoicemail {
            get {
                string phoneSystemMessageClass = mailItem.MessageClass;
                return phoneSystemMessageClass != null && phoneSystemMessageClass.StartsWith("IPM.Note.Microsoft.Voicemail", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        
        public Collection<PhoneNumber> PhoneNumbers {
            get {
                // Built once per wrapper; later reads return the cached list even if the body
                // changes.
                if (phoneNumbers == null) {
                    phoneNumbers = new Collection<PhoneNumber>();
                    string body = mailItem.Body;
                    string callerIdRegex = string.Format(PhoneFieldRegex, CallerId);
                    // Singleline lets the lazy parts of the pattern cross line breaks; only the
                    // first match per label is taken.
                    Match callerIdMatch = Regex.Match(body, callerIdRegex, RegexOptions.Singleline);
                    if (callerIdMatch.Success) {
                        // The lazy capture can keep spaces around the number, so it is trimmed.
                        string phone = callerIdMatch.Groups[1].Value.Trim();
                        PhoneNumber phoneNumber = new PhoneNumber(CallerId, phone);
                        phoneNumbers.Add(phoneNumber);
                    }
                    // Labels are tried in the fixed order Caller-Id, Work, Mobile, Home, which
                    // sets the list order; a missing label is skipped.
                    string workRegex = string.Format(PhoneFieldRegex, Work);
                    Match workMatch = Regex.Match(body, workRegex, RegexOptions.Singleline);
                    if (workMatch.Success) {
                        string phone = workMatch.Groups[1].Value.Trim();
                        PhoneNumber phoneNumber = new PhoneNumber(Work, phone);
                        phoneNumbers.Add(phoneNumber);
                    }
                    string mobileRegex = string.Format(PhoneFieldRegex, Mobile);
                    Match mobileMatch = Regex.Match(body, mobileRegex, RegexOptions.Singleline);
                    if (mobileMatch.Success) {
                        string phone = mobileMatch.Groups[1].Value.Trim();
                        PhoneNumber phoneNumber = new PhoneNumber(Mobile, phone);
                        phoneNumbers.Add(phoneNumber);
                    }
                    string homeRegex = string.Format(PhoneFieldRegex, Home);
                    Match homeMatch = Regex.Match(body, homeRegex, RegexOptions.Singleline);
                    if (homeMatch.Success) {
                        string phone = homeMatch.Groups[1].Value.Trim();
                        PhoneNumber phoneNumber = new PhoneNumber(Home, phone);
                        phoneNumbers.Add(phoneNumber);
                    }
                }
                return phoneNumbers;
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

        /// <summary>
        /// Cancel is left unchanged, so the mail item still closes after the wrapper is disposed.
        /// </summary>
        private void mailItem_Close(ref bool Cancel) {
            Dispose();
        }
        #endregion
    }

}
