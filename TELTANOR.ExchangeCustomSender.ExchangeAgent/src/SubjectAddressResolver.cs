/*
 * Pulls a bracketed FROM tag out of a subject line, keeping the captured address and the subject
 * with the tag cut out.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{

	public class SubjectAddressResolver
	{

		#region Private variables

		/// <summary>
		/// Matches "[FROM:", an optional whitespace character, then a lazy capture that needs an @
		/// and a later dot, then "]". The match ignores case.
		/// </summary>
		private const string SubjectRegex = @"\[FROM:\s?(.+?@.+?\..+?)\]";

		private readonly string fromAddress;
		private readonly string parsedSubject;

		#endregion

		public SubjectAddressResolver([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "False positive consistently returned by Resharper.")] string subject)
		{
			Match match = Regex.Match(subject, SubjectRegex, RegexOptions.IgnoreCase | RegexOptions.Singleline);

			// Without a match, both FromAddress and ParsedSubject stay null.
			if (match.Success)
			{
				fromAddress = match.Groups[1].Value;
				// Only the first match is removed, and the text around it is kept unchanged,
				// including spaces.
				parsedSubject = subject.Remove(match.Index, match.Length);
			}
		}

		public string FromAddress
		{
			get { return fromAddress; }
		}

		public string ParsedSubject
		{
			get { return parsedSubject; }
		}

	}

}
