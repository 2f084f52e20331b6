namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    using System;

    /// <summary>
    /// The known capabilites of a specific IPPhone model.
    /// </summary>
    public class IPPhoneDeviceCapabilites
    {
        /// <summary>
        /// Every capability except the model number is nullable or a reference type, so an unknown
        /// value is kept as null rather than guessed.
        /// </summary>
        private readonly string modelNumber;
        private readonly int? displayWidth;
        private readonly int? displayHeight;
        private readonly int? displayBitDepth;
        private readonly bool? displayIsColor;
        private readonly Version servicesSdkVersion;
        private readonly string browserAccept;
        private readonly string browserAcceptLanguage;
        private readonly string browserAcceptCharset;

        /// <summary>
        /// Initializes a new instance of the <see cref="IPPhoneDeviceCapabilites"/> class.
        /// </summary>
        /// <param name="modelNumber">The value of the modelNumber element in DeviceInformation.xml.</param>
        /// <param name="displayWidth">The device's display width in pixels.</param>
        /// <param name="displayHeight">The device's display height in pixels.</param>
        /// <param name="displayBitDepth">The device's display bit depth.</param>
        /// <param name="displayIsColor"><see langword="true"/> if the device's display is color.</param>
        /// <param name="servicesSdkVersion">The version of the IP Phone Services SDK the device supports.</param>
        /// <param name="browserAccept">The value of the Accept header the device includes with requests.</param>
        /// <param name="browserAcceptLanguage">The value of the Accept-Language header the device includes with requests.</param>
        /// <param name="browserAcceptCharset">The value of the Accept-Charset header the device includes with requests.</param>
        public IPPhoneDeviceCapabilites(string modelNumber, int? displayWidth, int? displayHeight, int? displayBitDepth, bool? displayIsColor, Version servicesSdkVersion, string browserAccept, string browserAcceptLanguage, string browserAcceptCharset)
        {
            // Values are stored exactly as given; this constructor does no validation or
            // defaulting.
            this.modelNumber = modelNumber;
            this.displayWidth = displayWidth;
            this.displayHeight = displayHeight;
            this.displayBitDepth = displayBitDepth;
            this.displayIsColor = displayIsColor;
            this.servicesSdkVersion = servicesSdkVersion;
            this.browserAccept = browserAccept;
            this.browserAcceptLanguage = browserAcceptLanguage;
            this.browserAcceptCharset = browserAcceptCharset;
        }
        
        /// <summary>
        /// Gets the value of the modelNumber element in DeviceInformation.xml.
        /// </summary>
        public string ModelNumber
        {
            // This is matched against the modelNumber element that the phone reports in
            // DeviceInformation.xml.
            get { return this.modelNumber; }
        }

        /// <summary>
        /// Gets the device's display width in pixels.
        /// </summary>
        public int? DisplayWidth
        {
            // Null means the width is not known for this model, not that it is zero.
            get { return this.displayWidth; }
        }

        /// <summary>
        /// Gets the device's display height in pixels.
        /// </summary>
        public int? DisplayHeight
        {
            get { return this.displayHeight; }
        }

        /// <summary>
        /// Gets the device's display bit depth.
        /// </summary>
        public int? DisplayBitDepth
        {
            get { return this.displayBitDepth; }
        }

        /// <summary>
        /// Gets a bool value indicating whether the device's display is color.
        /// </summary>
        public bool? DisplayIsColor
        {
            // Null means it is not known whether the display is color, which is different from
            // false.
            get { return this.displayIsColor; }
        }

        /// <summary>
        /// Gets the version of the IP Phone Services SDK the device supports.
        /// </summary>
        public Version ServicesSdkVersion
        {
            // Null when no SDK version is known for this model.
            get { return this.servicesSdkVersion; }
        }

        /// <summary>
        /// Gets the value of the Accept header the device includes with requests.
        /// </summary>
        public string BrowserAccept
        {
            // Kept as the raw header text the phone sends, so callers can compare it with what
            // they receive in requests.
            get { return this.browserAccept; }
        }

        /// <summary>
        /// Gets the value of the Accept-Language header the device includes with requests.
        /// </summary>
        public string BrowserAcceptLanguage
        {
            get { return this.browserAcceptLanguage; }
        }

        /// <summary>
        /// Gets the value of the Accept-Charset header the device includes with requests.
        /// </summary>
        public string BrowserAcceptCharset
        {
            get { return this.browserAcceptCharset; }
        }
    }
}
