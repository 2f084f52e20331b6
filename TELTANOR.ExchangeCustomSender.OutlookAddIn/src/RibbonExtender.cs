/*
 * Supplies the Outlook ribbon XML and the callbacks behind it, which let a user force the "from"
 * address of an outgoing item and see the received or forced address on a read item. GetCustomUI
 * picks one of three resource XML strings by ribbon id. Outlook then calls CustomRibbonUI_Load,
 * and the stored IRibbonUI is later used to invalidate controls so that Outlook re-runs their
 * callbacks. Most callbacks take the inspector from control.Context, wrap its current item and
 * read or set ForceFromAddress. The address list is resolved once from the current user and
 * cached. Appointment wrappers are kept per inspector and refresh the ribbon when a meeting status
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using AddressEntry = Microsoft.Office.Interop.Outlook.AddressEntry;
using Explorer = Microsoft.Office.Interop.Outlook.Explorer;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
	/// <summary>
	/// Office reaches the callbacks named in the ribbon XML through COM, so the class has to be
	/// visible to COM.
	/// </summary>
	[ComVisible(true)]
	public class RibbonExtender : IRibbonExtensibility
	{
		#region Constants

		/// <summary>
		/// GetCustomUI compares these ids to choose which resource XML to return.
		/// </summary>
		private const string MailComposeRibbonId = "Microsoft.Outlook.Mail.Compose";
		private const string AppointmentRibbonId = "Microsoft.Outlook.Appointment";
		private const string MailReadRibbonId = "Microsoft.Outlook.Mail.Read";
		private const string MeetingRequestReadRibbonId = "Microsoft.Outlook.MeetingRequest.Read";
		private const string MeetingRequestSendRibbonId = "Microsoft.Outlook.MeetingRequest.Send";
		private const string MeetingResponseComposeRibbonId = "Microsoft.Outlook.Response.Compose";
		private const string MeetingResponseReadRibbonId = "Microsoft.Outlook.Response.Read";
		private const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";

		#endregion

		#region Fields

		/// <summary>
		/// While false, GetCustomUI returns an empty string for every ribbon id, so no custom UI is
		/// supplied.
		/// </summary>
		private bool enabled = true;

		/// <summary>
		/// Stays null until Outlook calls CustomRibbonUI_Load; the two Invalidate methods do
		/// nothing while it is null.
		/// </summary>
		private IRibbonUI ribbon;

		/// <summary>
		/// Filled on the first read of SmtpAddresses and never reset in this class.
		/// </summary>
		private SmtpAddressList smtpAddresses;

		/// <summary>
		/// Holds at most one wrapper per inspector; WatchAppointment overwrites the entry, and the
		/// inspector's Close handler removes it.
		/// </summary>
		private readonly Dictionary<Inspector, AppointmentItemWrapper> appointmentWrappers = new Dictionary<Inspector, AppointmentItemWrapper>();

		#endregion

		#region Properties

		private SmtpAddressList SmtpAddresses
		{
			get
			{
				// If the resolver throws, the field stays null and the next read tries again; the
				// session is released in either case.
				if (smtpAddresses == null)
				{
					NameSpace session = Globals.ThisAddIn.Application.Session;
					try
					{
						OutlookAddressResolver resolver = new OutlookAddressResolver(session.CurrentUser);
						smtpAddresses = resolver.GetSmtpAddresses();
					}
					finally
					{
						session.SafelyReleaseComObject();
					}
				}

				return smtpAddresses;
			}
		}

		public bool Enabled
		{
			get => enabled;
			set => enabled = value;
		}

		#endregion

		#region EventHandlers

		/// <summary>
		/// Invalidating the whole ribbon makes Outlook call
		/// ExchangeCustomSenderGroupMeeting_GetVisible again, so the meeting group can appear or
		/// hide as the status changes.
		/// </summary>
		private void appointmentItemWrapper_MeetingStatusChanged(object sender, EventArgs e)
		{
			ribbon.Invalidate();
		}

		/// <summary>
		/// A Close handler is attached only when the inspector had no wrapper yet. Repeated
		/// visibility calls for the same inspector dispose the old wrapper and replace it, without
		/// stacking more Close handlers.
		/// </summary>
		private void WatchAppointment(Inspector inspector, AppointmentItem appointment)
		{
			if (!ReleaseAppointmentWrapper(inspector))
			{
				((InspectorEvents_10_Event)inspector).Close += () =>
				{
					// On close the wrapper is unhooked and disposed first, then the key is dropped
					// so the dictionary no longer holds the inspector.
					ReleaseAppointmentWrapper(inspector);
					appointmentWrappers.Remove(inspector);
				};
			}
			AppointmentItemWrapper wrapper = new AppointmentItemWrapper(appointment);
			wrapper.MeetingStatusChanged += appointmentItemWrapper_MeetingStatusChanged;
			appointmentWrappers[inspector] = wrapper;
		}

		/// <summary>
		/// Unhooks and disposes the wrapper but leaves its entry in the dictionary; the caller must
		/// overwrite or remove it. Returns true only if a wrapper existed.
		/// </summary>
		private bool ReleaseAppointmentWrapper(Inspector inspector)
		{
			if (!appointmentWrappers.TryGetValue(inspector, out AppointmentItemWrapper wrapper))
			{
				return false;
			}
			wrapper.MeetingStatusChanged -= appointmentItemWrapper_MeetingStatusChanged;
			wrapper.Dispose();
			return true;
		}

		#endregion

		#region Public
		/// <summary>
		/// Mail items always show the group, and meeting items show it whether or not an
		/// appointment is found. Appointments show it only when they are meetings; any other item
		/// type hides it.
		/// </summary>
		public bool ExchangeCustomSenderGroupMeeting_GetVisible(IRibbonControl control)
		{
			Inspector inspector = control.Context;

			//Display for mail
			if (inspector.CurrentItem is MailItem)
			{
				return true;
			}

			// If we have a meeting, watch the associated appointment (if any) for meeting status changes
			if (inspector.CurrentItem is MeetingItem item)
			{
				AppointmentItem appointment;
				try
				{
					// Passing false asks Outlook not to add the appointment to the calendar; a
					// COMException is treated as having no appointment.
					appointment = item.GetAssociatedAppointment(false);
				}
				catch (COMException)
				{
					appointment = null;
				}

				if (appointment != null)
				{
					// One wrapper is kept per inspector, replacing the previous one each time
					// Outlook asks for visibility; the handler only invalidates the ribbon.
					WatchAppointment(inspector, appointment);
				}
				return true;
			}

			if (inspector.CurrentItem is AppointmentItem item2)
			{
				WatchAppointment(inspector, item2);
				// A plain appointment (olNonMeeting) hides the group. Once attendees make it a
				// meeting, the wrapper's event invalidates the ribbon, and this call then returns
				// true.
				return item2.MeetingStatus != OlMeetingStatus.olNonMeeting;
			}

			return false;
		}
		/// <summary>
		/// Compose-type ids get the compose XML, the appointment id gets the appointment XML and
		/// the read ids get the read XML. Any other id, including the explorer id, gets an empty
		/// string.
		/// </summary>
		public string GetCustomUI(string ribbonId)
		{
			if (enabled)
			{
				//Determine whether we are about to display the Mail Read, Response Read or Send ribbons and supply ribbon XML where necessary
				if (ribbonId.Equals(MailComposeRibbonId, StringComparison.InvariantCulture) ||
				    ribbonId.Equals(MeetingResponseComposeRibbonId, StringComparison.InvariantCulture) ||
				    ribbonId.Equals(MeetingRequestSendRibbonId, StringComparison.InvariantCultureIgnoreCase))
				{
					return Properties.Resources.MailComposeRibbonExtender;
				}

				if (ribbonId.Equals(AppointmentRibbonId, StringComparison.InvariantCulture))
				{
					return Properties.Resources.AppointmentRibbonExtender;
				}

				if (ribbonId.Equals(MailReadRibbonId, StringComparison.InvariantCulture) ||
				    ribbonId.Equals(MeetingRequestReadRibbonId) || ribbonId.Equals(MeetingResponseReadRibbonId, StringComparison.InvariantCulture))
				{
					return Properties.Resources.MailReadRibbonExtender;
				}

				return string.Empty;
			}
			return string.Empty;

		}

		//Invalidation
		public void InvalidateFromAddressMenu()
		{
			if (ribbon != null)
			{
				ribbon.InvalidateControl("MailItemFromAddressMenu");
				ribbon.InvalidateControl("MeetingFromAddressMenu");
			}
		}

		/// <summary>
		/// Makes Outlook recompute the read label and the visibility of the read group.
		/// </summary>
		public void InvalidateReadLabel()
		{
			if (ribbon != null)
			{
				ribbon.InvalidateControl("MailItemReadLabel");
				ribbon.InvalidateControl("ExchangeCustomSenderGroupReadMail");
			}
		}
		#endregion

		#region IRibbonExtensibility Members

		/// <summary>
		/// Set and store the loaded ribbon
		/// </summary>
		/// <param name="ribbon"></param>
		public void CustomRibbonUI_Load(IRibbonUI ribbon)
		{
			this.ribbon = ribbon;
		}
		#endregion

		#region Event handler (Called when ribbon controls are created, required for dynamic menu)

		//Display the FromAddress drop-down menu
		public string FromAddressMenu_GetContent(IRibbonControl control)
		{
			// Builds the dynamic menu with one checkbox per address. The id comes from the index
			// and the tag holds the raw address. For example, with addresses a@x and b@y, where
			// b@y is the default, the ids are fromAddress0 and fromAddress1, and the second label
			// reads "b@y (Server Default)".
			StringBuilder sb = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");

			for (int i = 0; i < SmtpAddresses.Count; i++)
			{
				string address = SmtpAddresses[i];
				if (address == SmtpAddresses.DefaultAddress)
				{
					// Only the label gets the suffix; the tag stays the bare address, so
					// GetPressed and Action compare against the plain value.
					sb.AppendFormat("<checkBox id=\"fromAddress{0}\" label=\"{1} (Server Default)\" tag=\"{1}\" onAction=\"FromAddressCheckBox_Action\" getPressed=\"FromAddressCheckBox_GetPressed\" />", i, address);
				}
				else
				{
					sb.AppendFormat("<checkBox id=\"fromAddress{0}\" label=\"{1}\" tag=\"{1}\" onAction=\"FromAddressCheckBox_Action\" getPressed=\"FromAddressCheckBox_GetPressed\" />", i, address);
				}
			}
			sb.Append("</menu>");

			return sb.ToString();
		}

		//Display the button's icon
		public Bitmap FromAddressMenu_GetImage(IRibbonControl control)
		{
			return Properties.Resources.FromAddressIcon;
		}

		//Determine whether the address is checked
		public bool FromAddressCheckBox_GetPressed(IRibbonControl control)
		{
			// A forced address on the item decides the check. Without one, the user's
			// DefaultFromAddress setting decides it. For example, with no forced address and a
			// setting of "a@x", only the checkbox tagged "a@x" is pressed. An empty setting leaves
			// every box unchecked.
			Logging.LogInfoMessage("FromAddressCheckBox_GetPressed called");

			object controlContext = control.Context;
			bool pressed = false;

			if (controlContext is Inspector inspector)
			{
				Logging.LogInfoMessage("Control context is a valid Inspector");

                // The factory result may be null for unsupported item types; a using block skips
                // Dispose on null, and the check below skips the comparison.
                using (IItemWrapper itemWrapper = ItemWrapperFactory.GetItemWrapper(inspector.CurrentItem))
				{
					if (itemWrapper != null)
					{
						Logging.LogInfoMessage("ItemWrapper initialized");

						if (itemWrapper.HasForceFromAddress)
						{
							//ForceFromAddress is set, and this value is checked
							pressed = itemWrapper.ForceFromAddress == control.Tag;
						}
						else
						{
							// ForceFromAddress hasn't been set, the user has set a default address, and this address is checked
							pressed = !string.IsNullOrEmpty(Properties.Settings.Default.DefaultFromAddress) && control.Tag == Properties.Settings.Default.DefaultFromAddress;
						}

						if (itemWrapper.HasForceFromAddress)
						{
							Logging.LogInfoMessage("ForceFromAddress=" + itemWrapper.ForceFromAddress);
						}
						else
						{
							Logging.LogInfoMessage("HasForceFromAddress=false");
						}

						Logging.LogInfoMessage(control.Tag + (pressed ? " checked" : " not checked"));
					}
				}

				// The inspector and the control are released here because Outlook calls this once
				// per checkbox each time the menu is invalidated.
				controlContext.SafelyReleaseComObject();
				Logging.LogInfoMessage("inspector released");
			}

			control.SafelyReleaseComObject();
			Logging.LogInfoMessage("control released");

			Logging.LogInfoMessage("FromAddressCheckBox_GetPressed completed");
			return pressed;
		}

		//An address has been selected, update the email with the new value
		public void FromAddressCheckBox_Action(IRibbonControl control, bool pressed)
		{
			// The pressed argument is not used: clicking any checkbox, even a checked one, forces
			// that box's address onto the item.
			Logging.LogInfoMessage("FromAddressCheckBox_Action called");

			object controlContext = control.Context;

			if (controlContext is Inspector inspector)
			{
				Logging.LogInfoMessage("Control context is a valid Inspector");

				using (InspectorWrapper wrapper = new InspectorWrapper(inspector, true))
				{

					Logging.LogInfoMessage("InspectorWrapper initialized");

					IItemWrapper itemWrapper = wrapper.CurrentItemWrapper;

					if (itemWrapper != null)
					{
						Logging.LogInfoMessage("ItemWrapper initialized");

						string fromAddress = control.Tag;

						//Update the email
						itemWrapper.ForceFromAddress = fromAddress;
						// Saving persists the forced address on the item before the menus are
						// invalidated and re-read it.
						itemWrapper.Save();

						Logging.LogInfoMessage("ForceFromAddress property set");

						// Now update the signature (if configured)
						if (Properties.Settings.Default.FromAddressSettings != null)
						{
							// The first settings entry whose FromAddress matches wins. With no
							// match, settings is null and the signature is left unchanged.
							Configuration.FromAddressSettings settings =
								Properties.Settings.Default.FromAddressSettings.FirstOrDefault(
									s => s.FromAddress == fromAddress);

							Logging.LogInfoMessage("Signature settings read");
							if (settings?.DefaultSignature != null)
							{
								wrapper.SetSignature(settings.DefaultSignature);
								Logging.LogInfoMessage("Signature set to " + settings.DefaultSignature);
							}
							else
							{
								Logging.LogInfoMessage("No signature to set");
							}
						}
						else
						{
							Logging.LogInfoMessage("No signature to set");
						}
					}
				}
			}

			control.SafelyReleaseComObject();

			// Invalidating makes Outlook call FromAddressCheckBox_GetPressed again, so the check
			// moves to the newly chosen address.
			ribbon.InvalidateControl("MailItemFromAddressMenu");
			ribbon.InvalidateControl("MeetingFromAddressMenu");

			Logging.LogInfoMessage("Ribbon controls invalidated");
			Logging.LogInfoMessage("FromAddressCheckBox_Action completed");
		}

		//Determine whether we should show the Read options group
		public bool ExchangeCustomSenderGroupRead_GetVisible(IRibbonControl control)
		{
			Logging.LogInfoMessage("ExchangeCustomSenderGroupReadMail_GetVisible called");

			Inspector inspector = control.Context as Inspector;
			bool visible = false;

			if (inspector != null)
			{
				Logging.LogInfoMessage("Control context is a valid Inspector");

				using (InspectorWrapper wrapper = new InspectorWrapper(inspector, true))
				{
					Logging.LogInfoMessage("InspectorWrapper initialized");

					IItemWrapper itemWrapper = wrapper.CurrentItemWrapper;
					if (itemWrapper != null)
					{
						// The group shows when the item carries a forced address or a non-empty
						// received address; with no inspector or no item wrapper it stays hidden.
						visible = itemWrapper.HasForceFromAddress ||
						          !string.IsNullOrEmpty(itemWrapper.ReceivedEmailAddress);
					}
				}
			}

			Logging.LogInfoMessage("ExchangeCustomSenderGroupReadMail_GetVisible completed");
			return visible;
		}

		//Get the label to show on the Read ribbon group
		public string ReadLabel_GetContent(IRibbonControl control)
		{
			Logging.LogInfoMessage("ReadLabel_GetContent called");

			Inspector inspector = control.Context as Inspector;
			string label = null;

			if (inspector != null)
			{
				Logging.LogInfoMessage("Control context is a valid Inspector");

				using (InspectorWrapper wrapper = new InspectorWrapper(inspector, true))
				{
					Logging.LogInfoMessage("InspectorWrapper initialized");

					IItemWrapper itemWrapper = wrapper.CurrentItemWrapper;
					if (itemWrapper != null)
					{
						// Items with internet headers take priority, showing "Sent to: " plus the
						// received address even if a forced address also exists. Otherwise a
						// forced address shows "Sent from: ". If neither applies, the label is
						// null.
						if (itemWrapper.HasInternetHeaders && !string.IsNullOrEmpty(itemWrapper.InternetHeaders))
						{
							string address = itemWrapper.ReceivedEmailAddress;
							label = "Sent to: " + address;

							Logging.LogInfoMessage("Sender address found: " + (address ?? "null"));
						}
						else if (itemWrapper.HasForceFromAddress)
						{
							string address = itemWrapper.ForceFromAddress;
							label = "Sent from: " + address;

							Logging.LogInfoMessage("From address found: " + (address ?? "null"));
						}
					}
				}
			}

			Logging.LogInfoMessage("ReadLabel_GetContent completed");
			return label;
		}

		//Forward the original message as an attachment
		public void ForwardAsAttachment_Action(IRibbonControl control, ref bool cancelDefault)
		{
			// Starting as false lets Outlook run its own forward; it becomes true only after a
			// custom forward has been displayed.
			cancelDefault = false;

			object controlContext = control.Context;

			if (controlContext is Inspector inspector)
			{
				object currentItem = inspector.CurrentItem;
				using (IItemWrapper itemWrapper = ItemWrapperFactory.GetItemWrapper(currentItem))
				{
					// Only items with a received address are handled. A new mail is created with
					// the item attached and its subject set to "FW: " plus the conversation topic.
					if (!string.IsNullOrEmpty(itemWrapper.ReceivedEmailAddress))
					{
						MailItem forwardMessage = (MailItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);

						forwardMessage.Attachments.Add(currentItem, Type.Missing, Type.Missing, Type.Missing);
						using (MailItemWrapper wrapper = new MailItemWrapper(forwardMessage))
						{
							forwardMessage.Subject = "FW: " + itemWrapper.ConversationTopic;
							// The received address may be a semicolon-separated list; only the
							// first entry is used. For example, "a@x; b@y" gives "a@x".
							wrapper.ForceFromAddress = itemWrapper.ReceivedEmailAddress.Split(';')[0].Trim();

							forwardMessage.Display(false);
							cancelDefault = true;
						}
					}
				}
			}
			else
			{
				Explorer explorer = controlContext as Explorer;
				if (explorer != null)
				{
					Selection selection = explorer.Selection;
					// The explorer path handles exactly one selected item; the Selection
					// collection is 1-based, so the single item is at index 1.
					if (selection.Count == 1)
					{
						object selectedItem = selection[1];
						using (IItemWrapper itemWrapper = ItemWrapperFactory.GetItemWrapper(selectedItem))
						{
							if (!string.IsNullOrEmpty(itemWrapper.ReceivedEmailAddress))
							{
								MailItem forwardMessage = (MailItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);

								forwardMessage.Attachments.Add(selectedItem, Type.Missing, Type.Missing, Type.Missing);
								using (MailItemWrapper wrapper = new MailItemWrapper(forwardMessage))
								{
									forwardMessage.Subject = "FW: " + itemWrapper.ConversationTopic;
									wrapper.ForceFromAddress = itemWrapper.ReceivedEmailAddress.Split(';')[0].Trim();

									forwardMessage.Display(false);
									cancelDefault = true;
								}
							}
						}
					}

					selection.SafelyReleaseComObject();
				}
			}
		}

		//Get the icon for the options button
		public Bitmap OptionsButton_GetImage(IRibbonControl control)
		{
			return Properties.Resources.OptionsIcon;
		}

		//The options button has been clicked, show the options dialog
		public void OptionsButton_Action(IRibbonControl control)
		{
			object controlContext = control.Context;

			if (controlContext is Inspector inspector)
			{
				using (InspectorWrapper wrapper = new InspectorWrapper(inspector, true))
				{
					// Signatures are refreshed before the form is built so that the dialog lists
					// the current set.
					wrapper.RefreshSignatures();

					using (OptionsForm optionsForm = new OptionsForm())
					{
						NameSpace session = Globals.ThisAddIn.Application.Session;
						try
						{
							optionsForm.Session = session;
							optionsForm.Signatures = wrapper.Signatures;

							optionsForm.ShowDialog();
						}
						finally
						{
							// The session is released only after ShowDialog returns, because the
							// form uses it while it is open.
							session.SafelyReleaseComObject();
						}
					}
				}
			}

			control.SafelyReleaseComObject();
		}
		#endregion
	}
}
