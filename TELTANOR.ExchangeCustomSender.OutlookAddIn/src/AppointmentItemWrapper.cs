using System;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	/// <summary>
	/// Wrapper for an Outlook appointment or meeting; tells when its meeting status changes.
	/// </summary>
	public class AppointmentItemWrapper : ItemWrapper, IAppointmentItemWrapper
	{
		private AppointmentItem item;

		public AppointmentItemWrapper(AppointmentItem item)
		{
			this.item = item;
			((ItemEvents_10_Event)item).PropertyChange += item_PropertyChange;
		}

		/// <summary>
		/// Raised when the appointment becomes a meeting or stops being one.
		/// </summary>
		public event EventHandler MeetingStatusChanged;

		public override Recipient Recipient => Session.CurrentUser;

		public override string ForceFromAddress
		{
			get => GetStringProperty(item.PropertyAccessor, ForceFromAddressPropertyName);
			set => item.PropertyAccessor.SetProperty(ForceFromAddressPropertyName, value);
		}

		public override bool HasForceFromAddress => PropertyExists(item.PropertyAccessor, ForceFromAddressPropertyName);

		public override string InternetHeaders => GetStringProperty(item.PropertyAccessor, InternetHeadersPropertyName);

		public override bool HasInternetHeaders => PropertyExists(item.PropertyAccessor, InternetHeadersPropertyName);

		/// <summary>
		/// An appointment is not a received message, so it has no address it was sent to.
		/// </summary>
		public override string SentToAddress => null;

		public override string ConversationTopic => item.ConversationTopic;

		public override string ConversationIndex => item.ConversationIndex;

		protected override NameSpace Session => item.Session;

		/// <summary>
		/// An attendee's copy of a meeting was received; the organizer's appointment is composed.
		/// </summary>
		public bool Sent => item.MeetingStatus == OlMeetingStatus.olMeetingReceived ||
		                    item.MeetingStatus == OlMeetingStatus.olMeetingReceivedAndCanceled;

		public void Save()
		{
			item.Save();
		}

		/// <summary>
		/// An occurrence of a recurring meeting is sent from the address of its series, when the
		/// series has one.
		/// </summary>
		public void SetFromAddressFromParentAppointment()
		{
			object parent = item.Parent;
			AppointmentItem parentAppointment = parent as AppointmentItem;
			if (parentAppointment != null)
			{
				using (AppointmentItemWrapper parentWrapper = new AppointmentItemWrapper(parentAppointment))
				{
					if (parentWrapper.HasForceFromAddress)
						ForceFromAddress = parentWrapper.ForceFromAddress;
				}
			}
			else
				parent.SafelyReleaseComObject();
		}

		private void item_PropertyChange(string name)
		{
			if (name == "MeetingStatus")
				MeetingStatusChanged?.Invoke(this, EventArgs.Empty);
		}

		public override void Dispose()
		{
			((ItemEvents_10_Event)item).PropertyChange -= item_PropertyChange;
			item.SafelyReleaseComObject();
			item = null;
		}
	}
}
