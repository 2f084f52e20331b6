// Stand-in for a Cisco IP phone's HTTP/XML interface (POST /CGI/Execute, GET /CGI/Screenshot, GET /DeviceInformationX)
// and for a Cisco CallManager Express router's XML interface (POST /ios_xml_app/cme), devices that can't be had here.
// It listens on 127.0.0.1 only, asks for Basic authentication (and accepts it sent up front), answers from what it is
// sent (the phone dials, rings, presses keys and shows text; CME finds the phone by its MAC address and returns the
// address this stand-in listens on) and records every command it received in Received.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs.CiscoPhone
{
	/// <summary>
	///   One phone and one CME router on 127.0.0.1, served on every given port.
	/// </summary>
	public sealed class CiscoPhoneStandIn : IDisposable
	{
		/// <summary>The only address this stand-in listens on, and the phone's address that CME returns.</summary>
		private const string Loopback = "127.0.0.1";

		private readonly HttpListener listener = new HttpListener();
		private readonly List<string> received = new List<string>();
		private readonly string username, password, cmeUsername, cmePassword, macAddress;
		private readonly int extension;
		private int line = 1;
		private string display = "Ready";

		/// <summary>
		///   Starts listening on 127.0.0.1 at each of <paramref name="ports" />. A port that is taken
		///   is tried again for up to a minute (another run may hold port 80, which CME lookups need).
		/// </summary>
		public CiscoPhoneStandIn(string username, string password, string macAddress, string cmeUsername, string cmePassword, int extension, params int[] ports)
		{
			this.username = username;
			this.password = password;
			this.macAddress = NormalizeMac(macAddress);
			this.cmeUsername = cmeUsername;
			this.cmePassword = cmePassword;
			this.extension = extension;
			foreach (var port in ports)
			{
				listener.Prefixes.Add($"http://{Loopback}:{port}/");
			}

			for (var attempt = 0; ; attempt++)
			{
				try
				{
					listener.Start();
					break;
				}
				catch (Exception ex) when ((ex is HttpListenerException || ex is System.Net.Sockets.SocketException) && attempt < 120)
				{
					Thread.Sleep(500);
				}
			}

			new Thread(Serve) { IsBackground = true, Name = "CiscoPhoneStandIn" }.Start();
		}

		/// <summary>Raised for every command received (also added to <see cref="Received" />).</summary>
		public event Action<string> CommandReceived;

		/// <summary>The commands received so far, e.g. "Dial:95550100" or "CME DEVICE 0011AABBCCDD".</summary>
		public IList<string> Received
		{
			get { lock (received) return received.ToList(); }
		}

		public void Dispose()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				try
				{
					Handle(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
					try
					{
						context.Response.StatusCode = 500;
						context.Response.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}

			var path = request.Url.AbsolutePath;
			var isCme = path.Equals("/ios_xml_app/cme", StringComparison.OrdinalIgnoreCase);
			if (!path.Equals("/DeviceInformationX", StringComparison.OrdinalIgnoreCase) &&
			    !IsAuthorized(request.Headers["Authorization"], isCme ? cmeUsername : username, isCme ? cmePassword : password))
			{
				context.Response.AddHeader("WWW-Authenticate", isCme ? "Basic realm=\"CME\"" : "Basic realm=\"IP Phone\"");
				Reply(context, 401, "text/plain", Encoding.ASCII.GetBytes("Authorization required"));
				return;
			}

			if (isCme && request.HttpMethod == "POST")
			{
				Reply(context, 200, "text/xml", Encoding.UTF8.GetBytes(AnswerCme(body)));
			}
			else if (path.Equals("/CGI/Execute", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
			{
				var xml = body.StartsWith("XML=") ? Uri.UnescapeDataString(body.Substring(4).Replace('+', ' ')) : body;
				Reply(context, 200, "text/xml", Encoding.UTF8.GetBytes(AnswerExecute(xml)));
			}
			else if (path.Equals("/DeviceInformationX", StringComparison.OrdinalIgnoreCase))
			{
				Record("DeviceInformation");
				Reply(context, 200, "text/xml", Encoding.UTF8.GetBytes(DeviceInformation()));
			}
			else if (path.Equals("/CGI/Screenshot", StringComparison.OrdinalIgnoreCase))
			{
				Record("Screenshot");
				Reply(context, 200, "image/png", Screenshot());
			}
			else
			{
				Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("Not found"));
			}
		}

		private static bool IsAuthorized(string header, string user, string pass)
		{
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			try
			{
				var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
				return pair == user + ":" + pass;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		private void Record(string command)
		{
			lock (received)
			{
				received.Add(command);
			}

			CommandReceived?.Invoke(command);
		}

		#region Phone

		/// <summary>
		///   Carries out a CiscoIPPhoneExecute (each ExecuteItem URL in turn), CiscoIPPhoneText or
		///   CiscoIPPhoneGetDeviceCaps document and answers as the phone does.
		/// </summary>
		private string AnswerExecute(string xml)
		{
			var document = new XmlDocument { XmlResolver = null };
			try
			{
				document.LoadXml(xml);
			}
			catch (XmlException)
			{
				return "<CiscoIPPhoneError Number=\"1\" />";
			}

			var root = document.DocumentElement;
			switch (root.Name)
			{
				case "CiscoIPPhoneExecute":
					var items = new StringBuilder();
					foreach (XmlElement item in root.SelectNodes("ExecuteItem"))
					{
						var url = item.GetAttribute("URL");
						Record(url);
						items.AppendFormat("<ResponseItem Status=\"0\" Data=\"{0}\" URL=\"{1}\" />", Execute(url) ? "Success" : "Failure", SecurityElement.Escape(url));
					}

					return items.Length == 0 ? "<CiscoIPPhoneError Number=\"2\" />" : "<CiscoIPPhoneResponse>" + items + "</CiscoIPPhoneResponse>";

				case "CiscoIPPhoneText":
					var text = string.Join("|", new[] { "Title", "Prompt", "Text" }.Select(name => root.SelectSingleNode(name)?.InnerText ?? string.Empty));
					Record("Text:" + text);
					display = text;
					return "<CiscoIPPhoneResponse><ResponseItem Status=\"0\" Data=\"Success\" URL=\"\" /></CiscoIPPhoneResponse>";

				case "CiscoIPPhoneGetDeviceCaps":
					Record("GetDeviceCaps");
					return "<DeviceCapabilities><physical><modelNumber>CP-StandIn</modelNumber><display width=\"320\" height=\"240\" bitDepth=\"24\" isColor=\"true\" /></physical>" +
					       "<services sdkVersion=\"1.0\"><browser><accept>text/xml</accept><acceptLanguage>en</acceptLanguage><acceptCharset>utf-8</acceptCharset></browser></services></DeviceCapabilities>";

				default:
					return "<CiscoIPPhoneError Number=\"4\" />";
			}
		}

		/// <summary>Applies one execute URL to the phone; false for a URL the phone does not know.</summary>
		private bool Execute(string url)
		{
			var colon = url.IndexOf(':');
			var scheme = colon < 0 ? url : url.Substring(0, colon);
			var argument = colon < 0 ? string.Empty : url.Substring(colon + 1);
			switch (scheme)
			{
				case "Dial":
					if (argument.Length == 0 || argument.Any(c => !char.IsDigit(c) && c != '+' && c != '*' && c != '#'))
					{
						return false;
					}

					display = $"Line {line}: calling {argument}";
					return true;
				case "Key":
					if (argument.StartsWith("Line") && int.TryParse(argument.Substring(4), out var lineKey))
					{
						line = lineKey;
					}

					display = "Key " + argument;
					return argument.Length > 0;
				case "Ring":
				case "Play":
					display = "Ringing: " + argument;
					return argument.Length > 0;
				case "Display":
				case "Init":
					display = scheme + " " + argument;
					return true;
				default:
					return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase);
			}
		}

		private string DeviceInformation()
		{
			var now = DateTime.Now;
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><DeviceInformation>" +
			       $"<MACAddress>{macAddress}</MACAddress><HostName>SEP{macAddress}</HostName><phoneDN>{extension}</phoneDN>" +
			       "<versionID>StandIn</versionID><modelNumber>CP-StandIn</modelNumber><serialNumber>" + macAddress + "</serialNumber>" +
			       $"<MessageWaiting>No</MessageWaiting><time>{now:HH:mm:ss}</time><date>{now:yyyy-MM-dd}</date>" +
			       $"<systemFreeMemory>{GC.GetTotalMemory(false)}</systemFreeMemory></DeviceInformation>";
		}

		/// <summary>The phone's display as a picture: the line and the last thing shown.</summary>
		private byte[] Screenshot()
		{
			using (var bitmap = new Bitmap(320, 240))
			using (var graphics = Graphics.FromImage(bitmap))
			using (var font = new Font(FontFamily.GenericSansSerif, 10))
			using (var stream = new MemoryStream())
			{
				graphics.Clear(Color.White);
				graphics.DrawString($"SEP{macAddress}  ext. {extension}\n{display}", font, Brushes.Black, new RectangleF(8, 8, 304, 224));
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		#endregion

		#region CME

		/// <summary>
		///   Answers a CME request: a GetRequest for DEVICE (the phone whose MAC address is named,
		///   with its IPv4 address), EXTENSIONNUMBER or GLOBAL, or a CLIRequest.
		/// </summary>
		private string AnswerCme(string xml)
		{
			var document = new XmlDocument { XmlResolver = null };
			try
			{
				document.LoadXml(xml);
			}
			catch (XmlException)
			{
				return "<response><ISerror>Malformed request</ISerror></response>";
			}

			var get = document.SelectSingleNode("//GetRequest") as XmlElement;
			var cli = document.SelectSingleNode("//CLIInput");
			var phone = $"<ISDevice><ISDeviceName>SEP{macAddress}</ISDeviceName><ISDeviceMac>{macAddress}</ISDeviceMac><Xipv4Address>{Loopback}</Xipv4Address><ISNumber>{extension}</ISNumber></ISDevice>";
			if (get != null)
			{
				var type = get.GetAttribute("ReferenceType");
				var name = get.GetAttribute("Name");
				Record($"CME {type} {name}".TrimEnd());
				switch (type)
				{
					case "DEVICE":
						var mac = NormalizeMac(name);
						return mac == macAddress || mac == "SEP" + macAddress ? "<response>" + phone + "</response>" : "<response></response>";
					case "EXTENSIONNUMBER":
						return name == "all" || name == extension.ToString() ? $"<response><ISExtensionNumber><ISNumber>{extension}</ISNumber><ISDeviceName>SEP{macAddress}</ISDeviceName></ISExtensionNumber></response>" : "<response></response>";
					case "GLOBAL":
						return "<response><ISGlobal><ISDeviceCount>1</ISDeviceCount><ISExtensionCount>1</ISExtensionCount></ISGlobal></response>";
				}
			}
			else if (cli != null)
			{
				Record("CME CLI " + cli.InnerText);
				var output = cli.InnerText.Trim().StartsWith("show ephone") ? $"ephone-1 Mac:{macAddress} IP:{Loopback} DN {extension}" : "% Invalid input detected";
				return $"<response><CLIOutput><![CDATA[{output}]]></CLIOutput></response>";
			}

			return "<response><ISerror>Unknown request</ISerror></response>";
		}

		/// <summary>"00:11:aa-BB.cc dd" and "0011AABBCCDD" are the same MAC address.</summary>
		private static string NormalizeMac(string mac)
		{
			return new string((mac ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
		}

		#endregion
	}
}
