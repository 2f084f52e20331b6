/*
 * Exception that reports a failed exchange with a phone and can carry the HTTP response involved,
 * so callers can inspect it through HttpResponse.
 */
using System;
using System.Net;

namespace TELTANOR.OutlookClickToDial.BusinessLogic {
	[Serializable()]
	public class PhoneCommunicationException : System.ApplicationException {

		/// <summary>
		/// Set only by the two constructors that take a response; the other constructors leave it
		/// null.
		/// </summary>
		private HttpWebResponse httpResponse;

		public PhoneCommunicationException() { }

		public PhoneCommunicationException(string message) : base(message) { }

		public PhoneCommunicationException(string message, HttpWebResponse httpResponse) : base(message) {
			this.httpResponse = httpResponse;
		}

		public PhoneCommunicationException(string message, HttpWebResponse httpResponse, Exception innerException)
			: base(message, innerException) {
			this.httpResponse = httpResponse;
		}

		public PhoneCommunicationException(string message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Deserialization constructor, which the runtime calls when rebuilding the exception from
		/// serialized data.
		/// </summary>
		protected PhoneCommunicationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Returns null when no response was supplied.
		/// </summary>
		public HttpWebResponse HttpResponse {
			get { return httpResponse; }
		}
	}
}
