using System;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	/// <summary>
	/// An Outlook item (mail, meeting item or appointment) with the address it is sent from and the
	/// address it was received on.
	/// </summary>
	public interface IItemWrapper : IDisposable
	{
		/// <summary>
		/// The address the item is sent from: the X-TELTANOR-ForceFromAddress header that the
		/// Exchange agent applies.
		/// </summary>
		string ForceFromAddress { get; set; }

		bool HasForceFromAddress { get; }

		string InternetHeaders { get; }

		bool HasInternetHeaders { get; }

		/// <summary>The user's own addresses named in the item's headers, joined with "; ".</summary>
		string ReceivedEmailAddress { get; }

		string ConversationTopic { get; }

		string ConversationIndex { get; }

		/// <summary>True for an item that was sent or received, false while it is composed.</summary>
		bool Sent { get; }

		void Save();
	}

	/// <summary>
	/// An appointment, or a meeting item standing for one.
	/// </summary>
	public interface IAppointmentItemWrapper : IItemWrapper
	{
		/// <summary>
		/// Sends the item from the address its parent appointment is sent from, if that has one.
		/// </summary>
		void SetFromAddressFromParentAppointment();
	}
}
