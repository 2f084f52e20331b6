/*
 * Sends XML requests to the call server's /ios_xml_app/cme endpoint by HTTP POST and hands back
 * what the server returns. Each public method builds its own request with a 10-second timeout and
 * the CME username and password stored at construction. It fills a resource template with its
 * argument, writes the body, and then requires status 200 and a readable response stream.
 * GetExtensionNumber, GetSystemConfiguration and ExecuteCommand return the raw response text,
 * while FindIPPhoneIPAddress scans the XML for an IPv4 address. A WebException while sending or
 * receiving is rethrown as a PhoneCommunicationException with the original as inner exception, and
 * since instances keep no other state, calls can come in any order.
 */
using System.Net;
using System.Xml;

using TELTANOR.OutlookClickToDial.BusinessLogic.Properties;

namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    /// <summary>
    /// Call Server (provides HTTP access to call server information)
    /// </summary>
    public class CallServer
    {
        /// <summary>
        /// Call Server host
        /// </summary>
        private readonly string host;

        /// <summary>
        /// CME (Call Manager) Username
        /// </summary>
        private readonly string cmeUsername;

        /// <summary>
        /// CME (Call Manager) Password
        /// </summary>
        private readonly string cmePassword;

        /// <summary>
        /// Initializes a new instance of CallServer.
        /// </summary>
        /// <param name="host">Call Server host</param>
        /// <param name="cmeUsername">CME (Call Manager) Username</param>
        /// <param name="cmePassword">CME (Call Manager) Password</param>
        public CallServer(string host, string cmeUsername, string cmePassword)
        {
            this.host = host;
            this.cmeUsername = cmeUsername;
            this.cmePassword = cmePassword;
        }

        /// <summary>
        /// CME - Get extension number attributes
        /// </summary>
        /// <param name="extensionNumber">Extension number</param>
        /// <returns>Extension number attributes</returns>
        public string GetExtensionNumber(int? extensionNumber)
        {
            // Timeout is in milliseconds. GetRequestStream and GetResponse give up after 10
            // seconds with a WebException, which the catch below reports as a failed connection.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/ios_xml_app/cme", host));
            request.Timeout = 10000;
            // PreAuthenticate is not set here, so HttpWebRequest sends these credentials only
            // after the server answers with an authentication challenge, which costs one extra
            // round trip per call.
            request.Credentials = new NetworkCredential(cmeUsername, cmePassword);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // A null extension is written as the literal "all": 1001 fills the template with
            // "1001", null fills it with "all".
            string xmlData = string.Format(Resources.ISgetExtensionNumberRequest, extensionNumber?.ToString() ?? "all");

            // Only WebException is caught. PhoneCommunicationException thrown inside the block
            // passes out unchanged, and other errors, such as an IOException while writing,
            // propagate as they are.
            try
            {
                using (var requestStream = request.GetRequestStream())
                {
                    // The writer is flushed but not disposed. The flush is what pushes the body
                    // into the request stream before GetResponse is called, and the stream itself
                    // is closed by the enclosing using only after the response has been handled.
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();

                    // GetResponse throws a WebException for 4xx and 5xx replies, so those end up
                    // in the catch. A non-200 status reaching the check below is one GetResponse
                    // did not treat as an error, such as 204.
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var responseStream = response.GetResponseStream())
                            {
                                if (responseStream != null)
                                {
                                    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(responseStream))
                                    {
                                        // The whole body is returned as one string, decoded as
                                        // UTF-8 unless a byte order mark says otherwise; no XML
                                        // parsing happens here.
                                        string extensionNumberAttributes = streamReader.ReadToEnd();

                                        streamReader.Close();

                                        return extensionNumberAttributes;
                                    }
                                }

                                // Reached only when GetResponseStream yields null; the response
                                // object is handed to the exception together with the message.
                                throw new PhoneCommunicationException("Retrieving the phone IP address failed with an empty HTTP response body.", response);
                            }
                        }

                        // Builds the message from the numeric code and description, e.g. "204 - No
                        // Content".
                        throw new PhoneCommunicationException(
                            $"Retrieving the phone IP address failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                            response);
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to CME.", wex);
            }
        }

        /// <summary>
        /// CME - Get System Configuration (Global)
        /// </summary>
        /// <returns>System configuration</returns>
        public string GetSystemConfiguration()
        {
            // Same request setup as GetExtensionNumber, against the same endpoint and credentials.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/ios_xml_app/cme", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(cmeUsername, cmePassword);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // The template is sent exactly as stored. No string.Format runs on it, so braces
            // inside it need no doubling.
            string xmlData = Resources.ISgetGlobalRequest;

            try
            {
                using (System.IO.Stream requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (System.IO.Stream responseStream = response.GetResponseStream())
                            {
                                if (responseStream != null)
                                {
                                    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(responseStream))
                                    {
                                        // Returned as raw text, like the extension attributes;
                                        // callers parse it themselves.
                                        string systemConfiguration = streamReader.ReadToEnd();

                                        streamReader.Close();

                                        return systemConfiguration;
                                    }
                                }

                                throw new PhoneCommunicationException("Retrieving the phone IP address failed with an empty HTTP response body.", response);
                            }
                        }

                        throw new PhoneCommunicationException(
                            $"Retrieving the phone IP address failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                            response);
                    }
                }
            }
            catch (WebException ex)
            {
                throw new PhoneCommunicationException("Failed to connect to CME.", ex);
            }
        }

	    /// <summary>
	    /// CME - Execute command
	    /// </summary>
	    /// <param name="command">Command</param>
	    /// <returns>Command output</returns>
	    public string ExecuteCommand(string command)
	    {
		    // Same URL as the other methods, built with interpolation instead of string.Format.
		    var request = (HttpWebRequest)WebRequest.Create($"http://{host}/ios_xml_app/cme");
		    request.Timeout = 10000;
		    request.Credentials = new NetworkCredential(cmeUsername, cmePassword);
		    request.Method = "POST";
		    request.ContentType = "application/x-www-form-urlencoded";

		    // Only the template is parsed as a format string, so braces inside command need no
		    // escaping; the command text is inserted into it unchanged.
		    var xmlData = string.Format(Resources.ISexecCLIRequest, command);

		    try
		    {
			    using (var requestStream = request.GetRequestStream())
			    {
				    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
				    requestStreamWriter.Write(xmlData);
				    requestStreamWriter.Flush();

				    using (var response = (HttpWebResponse)request.GetResponse())
				    {
					    if (response.StatusCode == HttpStatusCode.OK)
					    {
						    using (var responseStream = response.GetResponseStream())
						    {
							    if (responseStream != null)
							    {
								    using (var streamReader = new System.IO.StreamReader(responseStream))
								    {
									    // The command's output comes back as the raw response
									    // body.
									    var executeCommandOutput = streamReader.ReadToEnd();

									    streamReader.Close();

									    return executeCommandOutput;
								    }
							    }

							    throw new PhoneCommunicationException("Retrieving the phone IP address failed with an empty HTTP response body.", response);
						    }
					    }

					    throw new PhoneCommunicationException(
						    $"Retrieving the phone IP address failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
						    response);
				    }
			    }
		    }
		    catch (WebException wex)
		    {
			    throw new PhoneCommunicationException("Failed to connect to CME.", wex);
		    }
	    }

        /// <summary>
        /// CME - Gets phone IP address
        /// </summary>
        /// <param name="macAddress">Phone MAC address</param>
        /// <returns>IP Phone IP address</returns>
        public IPAddress FindIPPhoneIPAddress(string macAddress)
        {
            // Same POST setup as the other CME calls; only the template and the parsing of the
            // reply differ.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/ios_xml_app/cme", host));
            request.Timeout = 10000;
            request.Credentials = new NetworkCredential(cmeUsername, cmePassword);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // The MAC address is inserted into the device template exactly as the caller passed
            // it.
            string xmlData = string.Format(Resources.ISgetDeviceRequest, macAddress);

            try
            {
                using (System.IO.Stream requestStream = request.GetRequestStream())
                {
                    var requestStreamWriter = new System.IO.StreamWriter(requestStream);
                    requestStreamWriter.Write(xmlData);
                    requestStreamWriter.Flush();

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (System.IO.Stream responseStream = response.GetResponseStream())
                            {
                                if (responseStream != null)
                                {
                                    // Namespaces = false makes the reader treat names with colons
                                    // literally, without resolving prefixes, so the name checks
                                    // below compare the full names as written. XmlResolver = null
                                    // stops it from fetching external DTDs or entities.
                                    var xmlTextReader = new XmlTextReader(responseStream) { Namespaces = false, XmlResolver = null };

                                    try
                                    {
                                        // Stays null when the scan ends without a match, which
                                        // leads to a null result below.
                                        string ipPhoneIPv4Address = null;

                                        // keep reading element nodes until we find the 'Xipv4Address' element
                                        while (xmlTextReader.Read())
                                        {
                                            if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "Xipv4Address")
                                            {
                                                ipPhoneIPv4Address = xmlTextReader.ReadInnerXml();
                                                break;
                                            }

                                            // Ends the scan when the response element closes
                                            // without an address, so any later Xipv4Address in the
                                            // document is ignored.
                                            if (xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Name == "response")
                                            {
                                                break;
                                            }
                                        }

                                        IPAddress parsedAddress;
                                        return ipPhoneIPv4Address != null && IPAddress.TryParse(ipPhoneIPv4Address, out parsedAddress) ? parsedAddress : null;
                                    }
                                    catch (XmlException xex)
                                    {
                                        // Malformed XML is reported together with the response,
                                        // with the XmlException kept as inner exception.
                                        throw new PhoneCommunicationException("Retrieving the phone IP address failed with an empty invalid response body.",
                                                                              response,
                                                                              xex);
                                    }
                                }

                                throw new PhoneCommunicationException("Retrieving the phone IP address failed with an empty HTTP response body.", response);
                            }
                        }

                        throw new PhoneCommunicationException(
                            $"Retrieving the phone IP address failed with HTTP status code {(int) response.StatusCode} - {response.StatusDescription}.",
                            response);
                    }
                }
            }
            catch (WebException wex)
            {
                throw new PhoneCommunicationException("Failed to connect to CME.", wex);
            }
        }
    }
}
