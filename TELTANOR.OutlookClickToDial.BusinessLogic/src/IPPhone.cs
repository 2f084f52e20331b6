/*
 * Controls a phone over HTTP at its host. It reads device information and capabilities, downloads
 * a screenshot, and posts XML commands to /CGI/Execute to dial, press keys, switch the display,
 * ring, show text and open URLs. Command bodies are built by filling a resource template,
 * percent-encoding it with Uri.EscapeDataString and prefixing "XML=", so each form post carries a
 * single field. Every request times out after 10 seconds and asks not to keep the connection
 * alive. The two optional StringBuilder properties, when set, collect sent bodies and received
 * replies in some methods, and failures surface as PhoneCommunicationException while other
 * exceptions pass through.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TELTANOR.OutlookClickToDial.BusinessLogic.Properties;

namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    /// <summary>
    /// Cisco IP Phone (provides HTTP control of IP phone)
    /// </summary>
    public class IPPhone
    {
        /// <summary>
        /// IP Phone host
        /// </summary>
        private readonly string host;

        /// <summary>
        /// IP Phone Username
        /// </summary>
        private readonly string phoneUsername;

        /// <summary>
        /// IP Phone Password
        /// </summary>
        private readonly string phonePassword;

        /// <summary>
        /// Initializes a new instance of IPPhone.
        /// </summary>
        /// <param name="host">IP Phone host</param>
        /// <param name="phoneUsername">IP Phone Username</param>
        /// <param name="phonePassword">IP Phone Password</param>
        public IPPhone(string host, string phoneUsername, string phonePassword)
        {
            // Stored as given. Every method except GetDeviceInformation sends the username and
            // password as request credentials.
            this.host = host;
            this.phoneUsername = phoneUsername;
            this.phonePassword = phonePassword;
        }
        
        /// <summary>
        /// HTTP request log (for debugging purposes).
        /// </summary>
        public StringBuilder HttpRequestLoggingStringBuilder { get; set; }

        /// <summary>
        /// HTTP response log (for debugging purposes).
        /// </summary>
        public StringBuilder HttpResponseLoggingStringBuilder { get; set; }

        /// <summary>
        /// Get Device Information
        /// </summary>
        /// <returns></returns>
        public IPPhoneDeviceInformation GetDeviceInformation()
        {
            // An unauthenticated GET: no credentials are set, so PreAuthenticate has nothing to
            // send. No request body is written.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/DeviceInformationX", host));
            request.Timeout = 10000;
            request.Method = "GET";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            try
            {
                // Error statuses such as 401 make GetResponse throw a WebException, which is
                // reported as a connection failure.
                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {
                            // The body is deserialized straight from the stream. If the XML does
                            // not match IPPhoneDeviceInformation, XmlSerializer throws
                            // InvalidOperationException, which the WebException catch does not
                            // handle.
                            var serializer = new XmlSerializer(typeof (IPPhoneDeviceInformation));
                            return (IPPhoneDeviceInformation)serializer.Deserialize(responseStream);
                        }
                    }

                    throw new PhoneCommunicationException(
                        $"Get Device Information failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                        response);
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
        }

        /// <summary>
        /// Get Device Capabilities
        /// </summary>
        public IPPhoneDeviceCapabilites GetDeviceCapabilities()
        {
            // Capabilities are requested by posting a fixed command to /CGI/Execute, the same
            // endpoint the key and dial methods use.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Execute", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "POST";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            // Percent-encoding turns the template into pure ASCII, e.g. "<" becomes %3C, which is
            // what lets the character count stand for the byte count set next.
            string xmlData = "XML=" + Uri.EscapeDataString(Resources.CiscoIPPhoneGetDeviceCapsRequest);

            // The writer encodes UTF-8 without a byte order mark, so each ASCII character is one
            // byte: a 120-character body writes exactly 120 bytes. HttpWebRequest rejects a body
            // whose byte count differs from ContentLength.
            request.ContentLength = xmlData.Length;

            // The document stays without a root element when the phone answers with an error, and
            // that is how the method comes to return null.
            var xmlDocument = new XmlDocument { XmlResolver = null };

            try
            {
                using (System.IO.Stream requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();
                    // Closing the writer also closes the request stream, which completes the body
                    // before GetResponse runs. The later requestStream.Close and the using's
                    // Dispose then act on a stream that is already closed.
                    requestStreamWriter.Close();

                    // Logged after the write has succeeded, so a failed send leaves no entry.
                    if (HttpRequestLoggingStringBuilder != null)
                    {
                        HttpRequestLoggingStringBuilder.AppendLine(xmlData);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (System.IO.Stream responseStream = response.GetResponseStream())
                            {
                                // The whole reply is read as text first so it can be logged and
                                // checked for an error marker before any parsing.
                                var responseXml = new System.IO.StreamReader(responseStream).ReadToEnd();

                                if (HttpResponseLoggingStringBuilder != null)
                                {
                                    HttpResponseLoggingStringBuilder.AppendLine(responseXml);
                                }

                                // A plain substring test on the whole reply. Any body containing
                                // "CiscoIPPhoneError" anywhere leaves the document empty, so the
                                // method returns null rather than throwing.
                                if (!responseXml.Contains("CiscoIPPhoneError"))
                                {
                                    // An XmlException from malformed XML is not caught here and
                                    // reaches the caller unwrapped.
                                    xmlDocument.LoadXml(responseXml);
                                }
                            }
                        }
                        else
                        {
                            throw new PhoneCommunicationException(
                                $"Get Device Capabilities failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                                response);
                        }

                        response.Close();
                    }

                    requestStream.Close();
                }

                // Only the skipped error reply reaches this point with no root element, since a
                // non-200 status and malformed XML both throw earlier.
                if (xmlDocument.DocumentElement == null)
                {
                    return null;
                }

                // Paths are relative to the root, whose own name is not checked. Each missing node
                // gives null for its field instead of failing.
                var devicePhysicalModelNumber = ReadXmlString(xmlDocument.DocumentElement, "physical/modelNumber");
                // "@width" selects an attribute, and its text goes through Convert.ToInt32: "298"
                // gives 298, while non-numeric text throws FormatException.
                var displayWidth = ReadXmlInt32(xmlDocument.DocumentElement, "physical/display/@width");
                var displayHeight = ReadXmlInt32(xmlDocument.DocumentElement, "physical/display/@height");
                var displayBitDepth = ReadXmlInt32(xmlDocument.DocumentElement, "physical/display/@bitDepth");
                // Convert.ToBoolean accepts "true" or "false" in any letter case. "1" or "yes"
                // throws FormatException.
                var displayIsColor = ReadXmlBoolean(xmlDocument.DocumentElement, "physical/display/@isColor");
                var servicesSdkVersionAttribute = xmlDocument.DocumentElement.SelectSingleNode("services/@sdkVersion");
                // Version needs two to four numeric parts: "3.1.2" works, while "3" throws
                // ArgumentException. Neither exception is caught.
                var servicesSdkVersion = servicesSdkVersionAttribute != null ? new Version(servicesSdkVersionAttribute.InnerText) : null;
                var servicesBrowserAccept = ReadXmlString(xmlDocument.DocumentElement, "services/browser/accept");
                var servicesBrowserAcceptLanguage = ReadXmlString(xmlDocument.DocumentElement, "services/browser/acceptLanguage");
                var servicesBrowserAcceptCharset = ReadXmlString(xmlDocument.DocumentElement, "services/browser/acceptCharset");

                // Any of the values may be null when its node was absent.
                return new IPPhoneDeviceCapabilites(devicePhysicalModelNumber,
                                                    displayWidth,
                                                    displayHeight,
                                                    displayBitDepth,
                                                    displayIsColor,
                                                    servicesSdkVersion,
                                                    servicesBrowserAccept,
                                                    servicesBrowserAcceptLanguage,
                                                    servicesBrowserAcceptCharset);
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
        }

        /// <summary>
        /// Get screenshot (phone display)
        /// </summary>
        public Stream GetScreenshot()
        {
            // An authenticated GET. The reply body is the image itself, not XML.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Screenshot", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "GET";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            try
            {
                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    // The status is checked before any byte is read, so a failed request never
                    // returns a partial stream.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new PhoneCommunicationException(
                            $"Get screenshot failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                            response);
                    }

                    // The whole image is buffered in memory so the HTTP response can be closed by
                    // its using before returning. The caller owns the MemoryStream and should
                    // dispose it.
                    var screenshotStream = new MemoryStream();

                    // read the screenshot using a 100K read buffer
                    using (var binaryReader = new BinaryReader(response.GetResponseStream()))
                    {
                        int bytesRead;
                        // 102400 bytes is 100 KiB per read at most. A 250,000-byte image needs at
                        // least three reads, for example 102400, 102400 and 45200 bytes.
                        var readBuffer = new byte[102400];
                        while ((bytesRead = binaryReader.Read(readBuffer, 0, readBuffer.Length)) > 0)
                        {
                            screenshotStream.Write(readBuffer, 0, bytesRead);
                            // Clearing the buffer has no effect on the output, since Write copies
                            // only the bytesRead bytes of each pass.
                            Array.Clear(readBuffer, 0, readBuffer.Length);
                        }
                    }

                    // Rewound so the caller reads from the first byte. At the end position a read
                    // would return nothing.
                    screenshotStream.Position = 0;

                    // return the screenshot as a stream
                    return screenshotStream;
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
        }

        /// <summary>
        /// Reads a string value from the XML (returns null if XPath not found)
        /// </summary>
        /// <param name="parentXmlNode">Parent XML node</param>
        /// <param name="xPath">XPath of node to read</param>
        /// <returns>XML String</returns>
        private static string ReadXmlString(XmlNode parentXmlNode, string xPath)
        {
            // A missing node gives null, while an empty element gives "", so callers can tell the
            // two apart.
            XmlNode xmlNode = parentXmlNode.SelectSingleNode(xPath);

            return xmlNode?.InnerText;
        }

        /// <summary>
        /// Reads an Int32 value from the XML (returns null if XPath not found)
        /// </summary>
        /// <param name="parentXmlNode">Parent XML node</param>
        /// <param name="xPath">XPath of node to read</param>
        /// <returns>XML Int</returns>
        private static int? ReadXmlInt32(XmlNode parentXmlNode, string xPath)
        {
            XmlNode xmlNode = parentXmlNode.SelectSingleNode(xPath);

            // Non-numeric or empty text throws FormatException instead of returning null; only a
            // missing node yields null.
            return xmlNode != null ? Convert.ToInt32(xmlNode.InnerText) : (int?)null;
        }

        /// <summary>
        /// Reads an Boolean value from the XML (returns null if XPath not found)
        /// </summary>
        /// <param name="parentXmlNode">Parent XML node</param>
        /// <param name="xPath">XPath of node to read</param>
        /// <returns>XML Boolean</returns>
        private static bool? ReadXmlBoolean(XmlNode parentXmlNode, string xPath)
        {
            XmlNode xmlNode = parentXmlNode.SelectSingleNode(xPath);

            // Only a missing node yields null. Text other than true or false throws
            // FormatException.
            return xmlNode != null ? Convert.ToBoolean(xmlNode.InnerText) : (bool?)null;
        }

        /// <summary>
        /// Dial (on phone LCD) with specific line
        /// </summary>
        /// <param name="number">Telephone number</param>
        /// <param name="line">Line number (between 1 and 10) - null defaults to what the user has set as default</param>
        /// <returns>Success (true) or failed (false)</returns>
        public bool Dial(string number, int? line)
        {
            // Dials by posting an XML command to the phone and reading back its status reply.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Execute", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "POST";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            string xmlData;
            if (line != null)
            {
                xmlData = string.Format(Resources.CiscoIPPhoneExecuteDialLineRequest, number, line.Value);
            }
            else
            {
                xmlData = string.Format(Resources.CiscoIPPhoneExecuteDialRequest, number);
            }
            // Encoding after formatting turns the whole XML into one form value; a space becomes
            // %20 and "<" becomes %3C.
            xmlData = "XML=" + Uri.EscapeDataString(xmlData);

            // Valid for the same reason as in GetDeviceCapabilities: the encoded body is ASCII, so
            // characters and bytes match one to one.
            request.ContentLength = xmlData.Length;

            try
            {
                using (System.IO.Stream requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();
                    requestStreamWriter.Close();

                    if (HttpRequestLoggingStringBuilder != null)
                    {
                        HttpRequestLoggingStringBuilder.AppendLine(xmlData);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // A non-200 reply throws before the body is read, so it is not logged.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new PhoneCommunicationException(
                                $"Dial failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                                response);
                        }

                        using (var responseStream = response.GetResponseStream())
                        {
                            if (responseStream != null)
                            {
                                // The reader is not disposed; the response stream is closed by its
                                // own using.
                                string responseXml = new System.IO.StreamReader(responseStream).ReadToEnd();

                                if (HttpResponseLoggingStringBuilder != null)
                                {
                                    HttpResponseLoggingStringBuilder.AppendLine(responseXml);
                                }

                                // Same substring test as in GetDeviceCapabilities, but here an
                                // error reply becomes an exception carrying the full reply text.
                                if (!responseXml.Contains("CiscoIPPhoneError"))
                                {
                                    var responseXmlDocument = new XmlDocument { XmlResolver = null };
                                    responseXmlDocument.LoadXml(responseXml);

                                    var responseStatusAttribute =
                                        responseXmlDocument.SelectSingleNode("CiscoIPPhoneResponse/ResponseItem/@Data");
                                    // True only when ResponseItem's Data attribute reads "Success"
                                    // in any letter case. A missing attribute or any other value
                                    // returns false without throwing.
                                    return ((responseStatusAttribute != null) && (responseStatusAttribute.Value != null) &&
                                            responseStatusAttribute.Value.Equals("Success", StringComparison.InvariantCultureIgnoreCase));
                                }

                                throw new PhoneCommunicationException("IP Phone reported an error. Details:\r\n" + responseXml, response);
                            }

                            throw new PhoneCommunicationException("Dial failed with empty response stream.", response);
                        }
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
        }

        /// <summary>
        /// Press soft key
        /// </summary>
        public void PressSoftKey(int softKeyNumber)
        {
            // The key name is built by concatenation, e.g. 3 becomes "Soft3". The number is not
            // range-checked, so the phone decides whether the key exists.
            PressKey("Soft" + softKeyNumber);
        }

        /// <summary>
        /// Press line key
        /// </summary>
        public void PressLineKey(int lineKeyNumber)
        {
            // E.g. line key 2 becomes "Line2".
            PressKey("Line" + lineKeyNumber);
        }
        
        /// <summary>
        /// Press key pad
        /// </summary>
        public void PressKeyPad(int keyPadNumber)
        {
            // E.g. 5 becomes "KeyPad5". Pound and star have their own methods below because their
            // names contain no digit.
            PressKey("KeyPad" + keyPadNumber);
        }

        /// <summary>
        /// Press Key Pad Pound
        /// </summary>
        public void PressKeyPadPound()
        {
            PressKey("KeyPadPound");
        }

        /// <summary>
        /// Press Key Pad Star
        /// </summary>
        public void PressKeyPadStar()
        {
            PressKey("KeyPadStar");
        }

        /// <summary>
        /// Press Messages
        /// </summary>
        public void PressMessages()
        {
            PressKey("Messages");
        }
        
        /// <summary>
        /// Press Services
        /// </summary>
        public void PressServices()
        {
            PressKey("Services");
        }
        
        /// <summary>
        /// Press Settings
        /// </summary>
        public void PressSettings()
        {
            PressKey("Settings");
        }

        /// <summary>
        /// Press Directories
        /// </summary>
        public void PressDirectories()
        {
            PressKey("Directories");
        }

        /// <summary>
        /// Press Information
        /// </summary>
        public void PressInfo()
        {
            PressKey("Info");
        }

        /// <summary>
        /// Press Headset
        /// </summary>
        public void PressHeadset()
        {
            PressKey("Headset");
        }

        /// <summary>
        /// Press Mute
        /// </summary>
        public void PressMute()
        {
            PressKey("Mute");
        }

        /// <summary>
        /// Press Speaker
        /// </summary>
        public void PressSpeaker()
        {
            PressKey("Speaker");
        }

        /// <summary>
        /// Press volume up
        /// </summary>
        public void PressVolumeUp()
        {
            PressKey("VolUp");
        }

        /// <summary>
        /// Press volume down
        /// </summary>
        public void PressVoumeDown()
        {
            // Sends "VolDwn", the name spelled the way this method passes it.
            PressKey("VolDwn");
        }

        /// <summary>
        /// Press navigate up
        /// </summary>
        public void PressNavUp()
        {
            PressKey("NavUp");
        }

        /// <summary>
        /// Press navigate down
        /// </summary>
        public void PressNavDown()
        {
            PressKey("NavDwn");
        }

        /// <summary>
        /// Press navigate left
        /// </summary>
        public void PressNavLeft()
        {
            PressKey("NavLeft");
        }

        /// <summary>
        /// Press navigate right
        /// </summary>
        public void PressNavRight()
        {
            PressKey("NavRight");
        }

        /// <summary>
        /// Press navigate select
        /// </summary>
        public void PressNavSelect()
        {
            PressKey("NavSelect");
        }
        
        /// <summary>
        /// Press a key on the phone
        /// </summary>
        /// <param name="keyName">Key name</param>
        private void PressKey(string keyName)
        {
            // Every Press method ends up here. Each press is its own POST to /CGI/Execute, and the
            // request setup matches Dial.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Execute", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "POST";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            // keyName is inserted into the key template as given, then percent-encoded with the
            // "XML=" prefix.
            string xmlData = string.Format(Resources.CiscoIPPhoneExecuteKeyRequest, keyName);
            xmlData = "XML=" + Uri.EscapeDataString(xmlData);

            request.ContentLength = xmlData.Length;

            try
            {
                using (var requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();
                    requestStreamWriter.Close();

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // Only the status is checked. The reply body is never read or logged, so
                        // an error reported inside a 200 reply goes unnoticed here.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new PhoneCommunicationException(
                                $"Press Line Key failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                                response);
                        }

                        response.Close();
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
            finally
            {
                // After every key press, whether it succeeded or threw, a full garbage collection
                // is forced and the thread waits for pending finalizers. This adds a pause to each
                // call.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Activate the phone's display
        /// </summary>
        public void ActivateDisplay(IPPhoneDisplayState displayState, int interval)
        {
            // Sends a display command to the phone. It has no logging and returns nothing.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Execute", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "POST";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            // Default is sent by name alone and interval is ignored. Any other state gets the
            // interval after a colon, e.g. state X with interval 10 gives "X:10".
            var displayStateArgument = (displayState == IPPhoneDisplayState.Default)
                ? displayState.ToString()
                : string.Format("{0}:{1}", displayState, interval);

            string xmlData = string.Format(Resources.CiscoIPPhoneExecuteDisplayRequest, displayStateArgument);
            xmlData = "XML=" + Uri.EscapeDataString(xmlData);

            request.ContentLength = xmlData.Length;

            try
            {
                using (var requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();
                    requestStreamWriter.Close();

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // As with key presses, only the status is checked and the body is not
                        // read.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new PhoneCommunicationException(
                                $"Press Line Key failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                                response);
                        }

                        response.Close();
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
            finally
            {
                // The same forced collection as in PressKey, run on every call.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Play call waiting ring
        /// </summary>
        /// <param name="fileName">Ringer file name</param>
        public void Ring(string fileName)
        {
            // Asks the phone to play the named ringer file. It returns no result.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Execute", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "POST";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            // fileName is inserted into the ring template as given.
            string xmlData = string.Format(Resources.CiscoIPPhoneExecuteRingRequest, fileName);
            xmlData = "XML=" + Uri.EscapeDataString(xmlData);

            request.ContentLength = xmlData.Length;

            try
            {
                using (var requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();
                    requestStreamWriter.Close();

                    if (HttpRequestLoggingStringBuilder != null)
                    {
                        HttpRequestLoggingStringBuilder.AppendLine(xmlData);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // The body is read only when response logging is on. Without logging the
                        // stream is never opened, and only with logging does a null stream raise
                        // an error.
                        if (HttpResponseLoggingStringBuilder != null)
                        {
                            using (var responseStream = response.GetResponseStream())
                            {
                                if (responseStream != null)
                                {
                                    var responseXml = new System.IO.StreamReader(responseStream).ReadToEnd();
                                    HttpResponseLoggingStringBuilder.AppendLine(responseXml);
                                }
                                else
                                {
                                    throw new PhoneCommunicationException("Ring failed with empty response stream.", response);
                                }
                            }
                        }

                        // The status is checked after the body has been read, so a non-200 reply
                        // is still logged before the exception is thrown.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new PhoneCommunicationException(
                                $"Ring failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                                response);
                        }
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
        }

        /// <summary>
        /// Display status text (with title and prompt)
        /// </summary>
        public void DisplayStatusText(string title, string prompt, string text)
        {
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Execute", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "POST";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            // XML-escaping the three texts comes first so that characters like & and < cannot
            // break the template, e.g. "A&B" becomes "A&amp;B". The result is then percent-escaped
            // at 1011.
            string titleSafe = SecurityElement.Escape(title);
            // SecurityElement.Escape returns null for null input, and string.Format renders null
            // as empty text, so a null title, prompt or text becomes an empty value in the
            // template.
            string promptSafe = SecurityElement.Escape(prompt);
            string textSafe = SecurityElement.Escape(text);
            // The template takes its three arguments in the order title, prompt, text.
            string xmlData = string.Format(Resources.CiscoIPPhoneTextRequest, titleSafe, promptSafe, textSafe);
            xmlData = "XML=" + Uri.EscapeDataString(xmlData);

            request.ContentLength = xmlData.Length;

            try
            {
                using (var requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();
                    requestStreamWriter.Close();

                    if (HttpRequestLoggingStringBuilder != null)
                    {
                        HttpRequestLoggingStringBuilder.AppendLine(xmlData);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // Same pattern as Ring: the reply is read only for logging, and a null
                        // stream is an error only while logging is on.
                        if (HttpResponseLoggingStringBuilder != null)
                        {
                            using (var responseStream = response.GetResponseStream())
                            {
                                if (responseStream != null)
                                {
                                    var responseXml = new System.IO.StreamReader(responseStream).ReadToEnd();
                                    HttpResponseLoggingStringBuilder.AppendLine(responseXml);
                                }
                                else
                                {
                                    throw new PhoneCommunicationException("Display Status Text failed with empty response stream.", response);
                                }
                            }
                        }

                        // Checked after logging, so the body of a failed reply is still captured.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new PhoneCommunicationException(
                                $"Display Status Text failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                                response);
                        }
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
        }

        /// <summary>
        /// Clear status image
        /// </summary>
        public void ClearStatusImage()
        {
            // The bool from ExecuteUrl is discarded. A non-Success reply goes unnoticed, while an
            // error reply or a failed connection still throws.
            ExecuteUrl("Init:AppStatus");
        }

        /// <summary>
        /// Clear text
        /// </summary>
        public void ClearText()
        {
            // Same as ClearStatusImage, with "Init:Services" as the URL.
            ExecuteUrl("Init:Services");
        }

        /// <summary>
        /// Execute Cisco IP Phone Java Service (or general web) URL
        /// </summary>
        /// <param name="url">URL</param>
        public bool ExecuteUrl(string url)
        {
            // Same request setup as Dial, and the result is judged by the same rules.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/CGI/Execute", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(phoneUsername, phonePassword);
            request.Method = "POST";
            request.PreAuthenticate = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;

            // The URL is XML-escaped before it is placed into the template.
            string xmlData = string.Format(Resources.CiscoIPPhoneExecuteUrlRequest, SecurityElement.Escape(url));
            // "Init:Services" passes XML escaping unchanged, then percent-encoding turns the colon
            // into %3A.
            xmlData = "XML=" + Uri.EscapeDataString(xmlData);

            request.ContentLength = xmlData.Length;

            try
            {
                using (var requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();
                    requestStreamWriter.Close();

                    if (HttpRequestLoggingStringBuilder != null)
                    {
                        HttpRequestLoggingStringBuilder.AppendLine(xmlData);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // Checked before the body is read, so a non-200 reply is not logged.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new PhoneCommunicationException(
                                $"URL failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                                response);
                        }

                        using (var responseStream = response.GetResponseStream())
                        {
                            if (responseStream != null)
                            {
                                string responseXml = new System.IO.StreamReader(responseStream).ReadToEnd();

                                if (HttpResponseLoggingStringBuilder != null)
                                {
                                    HttpResponseLoggingStringBuilder.AppendLine(responseXml);
                                }

                                // An error marker anywhere in the reply becomes an exception
                                // carrying the full reply text.
                                if (!responseXml.Contains("CiscoIPPhoneError"))
                                {
                                    var responseXmlDocument = new XmlDocument { XmlResolver = null };
                                    responseXmlDocument.LoadXml(responseXml);
                                    
                                    var responseStatusAttribute =
                                        responseXmlDocument.SelectSingleNode("CiscoIPPhoneResponse/ResponseItem/@Data");
                                    
                                    // Same success rule as Dial: only a Data attribute equal to
                                    // "Success", ignoring letter case, returns true.
                                    return ((responseStatusAttribute != null) && (responseStatusAttribute.Value != null) &&
                                            responseStatusAttribute.Value.Equals("Success", StringComparison.InvariantCultureIgnoreCase));
                                }

                                throw new PhoneCommunicationException("IP Phone reported an error. Details:\r\n" + responseXml, response);
                            }

                            // Reached only when the response has no stream, which is treated as a
                            // failure rather than false.
                            throw new PhoneCommunicationException("URL failed with empty response stream.", response);
                        }
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to the IP phone.", wex);
            }
        }
    }
}
