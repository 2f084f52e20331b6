/*
 * Lets the options form treat the Click to Dial configuration as a plain settings object. Each
 * property forwards its get and set to AppSettings.Current at the time of the call, so the object
 * keeps no values of its own and a value that is set is read back at once. Only HomeAreaCode and
 * Line convert values on the way, and Save and Reload hand over to AppSettings.
 */
using TELTANOR.OutlookClickToDial.BusinessLogic;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn.Properties {

    /// <summary>
    /// The add-in's settings as the options form sees them. They are kept in the Click to Dial
    /// configuration (<see cref="AppSettings"/>), which dialling reads, so what the user saves is
    /// what the next dial uses.
    /// </summary>
    internal sealed class Settings {

        /// <summary>
        /// One instance is shared by every caller; it holds no state, so it serves only as an entry
        /// point.
        /// </summary>
        private static readonly Settings defaultInstance = new Settings();

        public static Settings Default {
            get { return defaultInstance; }
        }

        public string IPPhoneUsername {
            get { return AppSettings.Current.IPPhoneUsername; }
            set { AppSettings.Current.IPPhoneUsername = value; }
        }

        public string IPPhonePassword {
            get { return AppSettings.Current.IPPhonePassword; }
            set { AppSettings.Current.IPPhonePassword = value; }
        }

        public string IPPhoneHostname {
            get { return AppSettings.Current.IPPhoneHostname; }
            set { AppSettings.Current.IPPhoneHostname = value; }
        }

        public string IPPhoneMacAddress {
            get { return AppSettings.Current.IPPhoneMacAddress; }
            set { AppSettings.Current.IPPhoneMacAddress = value; }
        }

        public bool ConnectDirectlyToIPPhone {
            get { return AppSettings.Current.ConnectDirectlyToIPPhone; }
            set { AppSettings.Current.ConnectDirectlyToIPPhone = value; }
        }

        public string CmeHostname {
            get { return AppSettings.Current.CmeHostname; }
            set { AppSettings.Current.CmeHostname = value; }
        }

        public string CmeXmlUsername {
            get { return AppSettings.Current.CmeXmlUsername; }
            set { AppSettings.Current.CmeXmlUsername = value; }
        }

        public string CmeXmlPassword {
            get { return AppSettings.Current.CmeXmlPassword; }
            set { AppSettings.Current.CmeXmlPassword = value; }
        }

        public string OutboundDialPrefix {
            get { return AppSettings.Current.OutboundDialPrefix; }
            set { AppSettings.Current.OutboundDialPrefix = value; }
        }

        public string InternationalDialPrefix {
            get { return AppSettings.Current.InternationalDialPrefix; }
            set { AppSettings.Current.InternationalDialPrefix = value; }
        }

        public string HomeCountryCode {
            get { return AppSettings.Current.HomeCountryCode; }
            set { AppSettings.Current.HomeCountryCode = value; }
        }

        public string TrunkPrefix {
            get { return AppSettings.Current.TrunkPrefix; }
            set { AppSettings.Current.TrunkPrefix = value; }
        }

        public string NationalSpecialNumberPrefix {
            get { return AppSettings.Current.NationalSpecialNumberPrefix; }
            set { AppSettings.Current.NationalSpecialNumberPrefix = value; }
        }

        /// <summary>The home area codes joined by ";"; empty when there are none.</summary>
        public string HomeAreaCode {
            // A null stored value is returned as an empty string, so callers never get null. An
            // empty string that is set is stored as given.
            get { return AppSettings.Current.HomeAreaCode ?? string.Empty; }
            set { AppSettings.Current.HomeAreaCode = value; }
        }

        public bool EnableE164Dialling {
            get { return AppSettings.Current.EnableE164Dialing; }
            set { AppSettings.Current.EnableE164Dialing = value; }
        }

        public bool PrependHomeCountryCode {
            get { return AppSettings.Current.PrependHomeCountryCode; }
            set { AppSettings.Current.PrependHomeCountryCode = value; }
        }

        public bool PrependHomeAreaCode {
            get { return AppSettings.Current.PrependHomeAreaCode; }
            set { AppSettings.Current.PrependHomeAreaCode = value; }
        }

        /// <summary>The line to dial on; 0 when none is chosen.</summary>
        public int Line {
            // Null in AppSettings means that no line is chosen; it is read as 0.
            get { return AppSettings.Current.Line ?? 0; }
            // Zero or a negative number is stored as null, so setting 0 clears the choice. For
            // example, setting -3 also reads back as 0, while 2 is stored and read back as 2.
            set { AppSettings.Current.Line = value > 0 ? value : (int?)null; }
        }

        public void Save() {
            // Persistence is left to AppSettings.SaveChanges; the setters above never call it
            // themselves.
            AppSettings.Current.SaveChanges();
        }

        public void Reload() {
            // Refreshes through AppSettings, because this object has no fields to reset. The
            // getters read the refreshed values, since they go to AppSettings.Current on each
            // call.
            AppSettings.RefreshSettings();
        }
    }
}
