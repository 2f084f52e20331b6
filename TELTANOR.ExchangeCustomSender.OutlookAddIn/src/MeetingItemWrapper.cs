using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	/// <summary>
	/// Wrapper for an Outlook meeting request, response or cancellation.
	/// </summary>
	public class MeetingItemWrapper : ItemWrapper, IAppointmentItemWrapper
	{
		private MeetingItem item;

		public MeetingItemWrapper(MeetingItem item)
		{
			this.item = item;
		}

		public override Recipient Recipient => Session.CurrentUser;

		public override string ForceFromAddress
		{
			get => GetStringProperty(item.PropertyAccessor, ForceFromAddressPropertyName);
			set => item.PropertyAccessor.SetProperty(ForceFromAddressPropertyName, value);
		}

		public override bool HasForceFromAddress => PropertyExists(item.PropertyAccessor, ForceFromAddressPropertyName);

		public override string InternetHeaders => GetStringProperty(item.PropertyAccessor, InternetHeadersPropertyName);

		public override bool HasInternetHeaders => PropertyExists(item.PropertyAccessor, InternetHeadersPropertyName);

		public override string SentToAddress => GetStringProperty(item.PropertyAccessor, ReceivedBySmtpAddressPropertyName);

		public override string ConversationTopic => item.ConversationTopic;

		public override string ConversationIndex => item.ConversationIndex;

		protected override NameSpace Session => item.Session;

		public bool Sent => item.Sent;

		public void Save()
		{
			item.Save();
		}

		/// <summary>
		/// The meeting item is sent from the address of the appointment it is about, when that
		/// appointment has one.
		/// </summary>
		public void SetFromAddressFromParentAppointment()
		{
			AppointmentItem appointment;
			try
			{
				appointment = item.GetAssociatedAppointment(false);
			}
			catch (COMException)
			{
				// The appointment is no longer available, for example after a cancellation.
				appointment = null;
			}

			if (appointment != null)
			{
				using (AppointmentItemWrapper appointmentWrapper = new AppointmentItemWrapper(appointment))
				{
					if (appointmentWrapper.HasForceFromAddress)
						ForceFromAddress = appointmentWrapper.ForceFromAddress;
				}
			}
		}

		public override void Dispose()
		{
			item.SafelyReleaseComObject();
			item = null;
		}
	}
}
