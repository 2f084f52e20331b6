using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
    public static class ItemWrapperFactory
    {
        /// <summary>
        /// Returns an IItemWrapper for the specified COM object.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IItemWrapper GetItemWrapper(object item)
        {
            // Is it an e-mail?
            MailItem mailItem = item as MailItem;
            // The checks run in order and the first interface the COM object supports decides the
            // wrapper type; anything else returns null.
            if (mailItem != null)
            {
                return new MailItemWrapper(mailItem);
            }

            // Meeting request?
            MeetingItem meetingItem = item as MeetingItem;
            if (meetingItem != null)
            {
                return new MeetingItemWrapper(meetingItem);
            }

            // Appointment?
            AppointmentItem appointmentItem = item as AppointmentItem;
            if (appointmentItem != null)
            {
                return new AppointmentItemWrapper(appointmentItem);
            }

            // Not a supported object type
            return null;
        }

        /// <summary>
        /// Returns an IAppointmentItemWrapper for the specified COM object. If the specified item is a meeting 
        /// request, the associated appointment is returned insteaad. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IAppointmentItemWrapper GetAppointmentFromMeetingOrAppointment(object item)
        {
            // Meeting requests are resolved to their appointment; a plain appointment is wrapped
            // directly.
            MeetingItem meetingItem = item as MeetingItem;
            IAppointmentItemWrapper appointmentItemWrapper = null;

            AppointmentItem appointmentItem;
            if (meetingItem != null)
            {
                try
                {
                    // Passing false looks up the associated appointment without adding it to the
                    // calendar.
                    appointmentItem = meetingItem.GetAssociatedAppointment(false);
                }
                catch (COMException)
                {
                    // This might happen if a meeting request is cancelled
                    appointmentItem = null;
                }
            }
            else
                appointmentItem = item as AppointmentItem;

            // When no appointment can be found for a meeting request, the meeting itself is
            // wrapped so callers still get a non-null result; the result is null only for items
            // that are neither a meeting nor an appointment.
            if (appointmentItem != null)
                appointmentItemWrapper = new AppointmentItemWrapper(appointmentItem);
            else if (meetingItem != null)
                appointmentItemWrapper = new MeetingItemWrapper(meetingItem);

            return appointmentItemWrapper;
        }
    }
}
