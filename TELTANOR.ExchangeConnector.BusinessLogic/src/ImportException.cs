using System;
using System.Runtime.Serialization;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// Raised when a mailbox import file cannot be read or lacks a required column.
	/// </summary>
	[Serializable]
	public class ImportException : Exception
	{
		public ImportException(string message) : base(message)
		{
		}

		public ImportException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected ImportException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
