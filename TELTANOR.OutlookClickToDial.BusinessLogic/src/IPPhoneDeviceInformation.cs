namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    using System.Xml.Serialization;

    /// <summary>
    /// Contains information returned by the IP Phone's DeviceInformation.xml interface.
    /// </summary>
    [XmlRoot("DeviceInformation")]
    public class IPPhoneDeviceInformation
    {
        /// <summary>
        /// Gets or sets the phone's MAC address.
        /// </summary>
        [XmlElement("MACAddress")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Gets or sets the phone's host name.
        /// </summary>
        [XmlElement("HostName")]
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the phone's main line extension.
        /// </summary>
        [XmlElement("phoneDN")]
        public int PhoneDN { get; set; }

        /// <summary>
        /// Gets or sets the application load ID for the installed application image.
        /// </summary>
        [XmlElement("appLoadID")]
        public string AppLoadId { get; set; }

        /// <summary>
        /// Gets or sets the boot load ID for the installed application image.
        /// </summary>
        [XmlElement("bootLoadID")]
        public string BootLoadId { get; set; }

        /// <summary>
        /// Gets or sets the version ID of the installed application image.
        /// </summary>
        [XmlElement("versionID")]
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets the data string for the first phone add-on module. If no module is installed, this string is blank.
        /// </summary>
        [XmlElement("addonModule1")]
        public string AddonModule1 { get; set; }

        /// <summary>
        /// Gets or sets the data string for the second phone add-on module. If no module is installed, this string is blank.
        /// </summary>
        [XmlElement("addonModule2")]
        public string AddonModule2 { get; set; }

        /// <summary>
        /// Gets or sets the phone hardware revision.
        /// </summary>
        [XmlElement("hardwareRevision")]
        public decimal HardwareRevision { get; set; }

        /// <summary>
        /// Gets or sets the phone's manufacturer serial number.
        /// </summary>
        [XmlElement("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the phone's model number.
        /// </summary>
        [XmlElement("modelNumber")]
        public string ModelNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there are waiting voice-mail messages.
        /// </summary>
        [XmlElement("MessageWaiting")]
        public string MessageWaiting { get; set; }

        /// <summary>
        /// Gets or sets the phone's unique device identifier.
        /// </summary>
        [XmlElement("udi")]
        public string Udi { get; set; }

        /// <summary>
        /// Gets or sets the unique device identifier for addOnModule1.
        /// </summary>
        [XmlElement("addonModule1udi")]
        public string AddonModule1Udi { get; set; }

        /// <summary>
        /// Gets or sets the phone's current time in local format (12-hour or 24-hour).
        /// </summary>
        [XmlElement("time")]
        public string Time { get; set; }

        /// <summary>
        /// Gets or sets the phones current time zone offset in minutes. For example, Pacific Standard Time is -480.
        /// </summary>
        [XmlElement("timezone")]
        public string Timezone { get; set; }

        /// <summary>
        /// Gets or sets the phone's current date in local format (dd-mm-yy or mm-dd-yy).
        /// </summary>
        [XmlElement("date")]
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the size, in bytes, of available unoccupied memory reserved for the system.
        /// </summary>
        [XmlElement("systemFreeMemory")]
        public long SystemFreeMemory { get; set; }

        /// <summary>
        /// Gets or sets the size, in bytes, of available unoccupied memory reserved for Java applications.
        /// </summary>
        [XmlElement("javaHeapFreeMemory")]
        public long JavaHeapFreeMemory { get; set; }

        /// <summary>
        /// Gets or sets the size, in bytes, of available unoccupied memory reserved for the Java cache.
        /// </summary>
        [XmlElement("javaPoolFreeMemory")]
        public long JavaPoolFreeMemory { get; set; }

        /// <summary>
        /// Gets or sets a value value indicating whether FIPS mode is enabled.
        /// </summary>
        [XmlElement("fipsModeEnabled")]
        public string FipsModeEnabled { get; set; }
    }
}
