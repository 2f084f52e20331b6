namespace TELTANOR.Components.Rest
{
	/// <summary>
	/// The error body a server sends with a 500 reply.
	/// </summary>
	public class RestError
	{
		public string Message { get; set; }
		public string ExceptionMessage { get; set; }
		public string ExceptionType { get; set; }
		public string StackTrace { get; set; }
	}
}
