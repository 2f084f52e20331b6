using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// A message on a POP3 server. Its data is downloaded to a temporary file, which is what gets
	/// delivered and which Dispose deletes.
	/// </summary>
	public class Pop3MailMessage : IDisposable
	{
		private const string HeaderContentSeparator = "\r\n\r\n";

		/// <summary>
		/// The message number on the POP3 server for the current session.
		/// </summary>
		public int Number { get; set; }

		/// <summary>
		/// The unique ID given by the POP3 server (UIDL).
		/// </summary>
		public string MessageId { get; set; }

		public DateTime DateDownloaded { get; set; }

		public int Size { get; set; }

		/// <summary>
		/// The header lines of the message, without the line that ends them.
		/// </summary>
		public string RawHeaders { get; set; }

		/// <summary>
		/// The temporary file that holds the message data; set by CreateTempFile.
		/// </summary>
		public string MessageDataPath { get; private set; }

		/// <summary>
		/// The address in the From header, or an empty string when there is none.
		/// </summary>
		public string From => GetHeaderValues("From").SelectMany(GetAddresses).FirstOrDefault() ?? string.Empty;

		public string Subject => GetHeaderValues("Subject").FirstOrDefault() ?? string.Empty;

		public void CreateTempFile()
		{
			MessageDataPath = Path.GetTempFileName();
		}

		/// <summary>
		/// Collects the addresses in the To, Cc and Bcc headers, and optionally those named by
		/// "for" in the Received headers and those in the configured custom recipient headers.
		/// </summary>
		public ISet<string> GetRecipients(bool searchReceivedField, bool searchCustomHeaders)
		{
			var headerNames = new List<string> { "To", "Cc", "Bcc" };
			if (searchCustomHeaders)
				headerNames.AddRange(AppSettings.Current.Delivery.CustomRecipientHeaders);

			var recipients = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var headerName in headerNames)
				foreach (var value in GetHeaderValues(headerName))
					recipients.UnionWith(GetAddresses(value));

			if (searchReceivedField)
				foreach (var value in GetHeaderValues("Received"))
					foreach (Match match in Regex.Matches(value, @"\bfor\s+<?([^\s<>;]+@[^\s<>;]+)>?", RegexOptions.IgnoreCase))
						recipients.Add(match.Groups[1].Value);

			return recipients;
		}

		/// <summary>
		/// Adds a header line at the end of the headers in the message data.
		/// </summary>
		public void AppendHeader(string name, string value)
		{
			RewriteHeaders(headers => headers + "\r\n" + name + ": " + value);
		}

		/// <summary>
		/// Adds text at the end of the subject in the message data, or adds a subject if there is none.
		/// </summary>
		public void AppendSubject(string text)
		{
			RewriteHeaders(headers =>
			{
				var match = Regex.Match(headers, @"^Subject:[^\r\n]*(\r\n[ \t][^\r\n]*)*", RegexOptions.Multiline | RegexOptions.IgnoreCase);
				return match.Success ? headers.Insert(match.Index + match.Length, " " + text) : headers + "\r\nSubject: " + text;
			});
		}

		public void Dispose()
		{
			try
			{
				if (MessageDataPath != null && File.Exists(MessageDataPath))
					File.Delete(MessageDataPath);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
			}
		}

		/// <summary>
		/// Rewrites the header part of the temporary file, keeping its encoding.
		/// </summary>
		private void RewriteHeaders(Func<string, string> change)
		{
			string data;
			Encoding encoding;
			using (var reader = new MessageStreamReader(new FileStream(MessageDataPath, FileMode.Open, FileAccess.Read)))
			{
				data = reader.ReadToEnd();
				encoding = reader.CurrentEncoding;
			}

			var headerEndIndex = data.IndexOf(HeaderContentSeparator, StringComparison.Ordinal);
			if (headerEndIndex < 0)
				headerEndIndex = data.TrimEnd('\r', '\n').Length;

			var headers = change(data.Substring(0, headerEndIndex));
			File.WriteAllText(MessageDataPath, headers + data.Substring(headerEndIndex), encoding);
			RawHeaders = headers;
		}

		/// <summary>
		/// Returns the unfolded values of every header of the given name.
		/// </summary>
		private IEnumerable<string> GetHeaderValues(string name)
		{
			if (RawHeaders == null)
				yield break;

			var headers = RawHeaders;
			var headerEndIndex = headers.IndexOf(HeaderContentSeparator, StringComparison.Ordinal);
			if (headerEndIndex >= 0)
				headers = headers.Substring(0, headerEndIndex);

			headers = Regex.Replace(headers, @"\r?\n[ \t]+", " ");
			foreach (var line in headers.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
			{
				var colonIndex = line.IndexOf(':');
				if (colonIndex > 0 && string.Equals(line.Substring(0, colonIndex).Trim(), name, StringComparison.OrdinalIgnoreCase))
					yield return line.Substring(colonIndex + 1).Trim();
			}
		}

		/// <summary>
		/// Splits an address list such as <c>"Doe, Jane" &lt;jane@example.org&gt;, joe@example.org</c>
		/// into its bare addresses.
		/// </summary>
		private static IEnumerable<string> GetAddresses(string addressList)
		{
			var parts = new List<string>();
			var part = new StringBuilder();
			bool quoted = false;
			int angleDepth = 0, commentDepth = 0;
			foreach (var c in addressList)
			{
				if (c == '"' && commentDepth == 0)
					quoted = !quoted;
				else if (!quoted)
				{
					if (c == '(') commentDepth++;
					else if (c == ')' && commentDepth > 0) commentDepth--;
					else if (c == '<') angleDepth++;
					else if (c == '>' && angleDepth > 0) angleDepth--;
					else if ((c == ',' || c == ';') && angleDepth == 0 && commentDepth == 0)
					{
						parts.Add(part.ToString());
						part.Clear();
						continue;
					}
				}

				part.Append(c);
			}
			parts.Add(part.ToString());

			foreach (var text in parts)
			{
				string address;
				var match = Regex.Match(text, "<([^<>]*)>");
				if (match.Success)
				{
					address = match.Groups[1].Value;
				}
				else
				{
					// a bare address, possibly after a group name ("Team: a@example.org")
					address = Regex.Replace(text, @"\([^()]*\)|""[^""]*""", string.Empty);
					address = address.Substring(address.LastIndexOf(':') + 1);
				}

				address = address.Trim();
				if (address.Contains("@"))
					yield return address;
			}
		}
	}
}
