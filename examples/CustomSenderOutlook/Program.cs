// Plays Outlook for the Exchange Custom Sender add-in (020), and no more: loads the add-in with an in-memory Outlook
// (stubs/Office) whose user has three SMTP addresses and two signatures, asks for the XML of the ribbons the add-in
// extends, opens item windows and calls the callbacks the XML names, as Outlook does when the user opens a window,
// a menu or clicks.
//   mono CustomSenderOutlook.exe [compose] [read] [forward] [meeting] [options] [--from N]
// With no place named: compose, read, forward, meeting. compose opens a new mail and its From menu and, with
// --from N, checks the menu's address N. options opens the options dialog from a new mail's ribbon.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Core.InMemory;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using TELTANOR.ExchangeCustomSender.OutlookAddIn;

namespace CustomSenderOutlook
{
	internal static class Program
	{
		private const string ProxyAddresses = "http://schemas.microsoft.com/mapi/proptag/0x800F101E";
		private const string TransportHeaders = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
		private const string ForceFromHeader = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-TELTANOR-ForceFromAddress";
		private static readonly XNamespace MenuUI = "http://schemas.microsoft.com/office/2006/01/customui";
		private static readonly string[] RibbonIds = { "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Appointment", "Microsoft.Outlook.Mail.Read" };
		private static readonly Dictionary<string, string> Signatures = new Dictionary<string, string> { { "Alice", "Alice Smith" }, { "Sales desk", "Example Sales, +1 212 555 0100" } };

		private static IRibbonExtensibility ribbonExtender;
		private static readonly InMemoryRibbonUI RibbonUI = new InMemoryRibbonUI();
		private static readonly Dictionary<string, XElement> Controls = new Dictionary<string, XElement>();
		private static InMemoryApplication outlook;

		[STAThread]
		private static int Main(string[] args)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			int from = 0;
			var places = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--from")
					from = int.Parse(args[++i]);
				else
					places.Add(args[i]);
			}
			if (places.Count == 0)
				places.AddRange(new[] { "compose", "read", "forward", "meeting" });

			// Outlook's data: the user logged on, an Exchange user with three SMTP addresses.
			outlook = new InMemoryApplication();
			var alice = new InMemoryExchangeUser { PrimarySmtpAddress = "alice@example.com" };
			alice.PropertyAccessor.SetProperty(ProxyAddresses, new[] { "SMTP:alice@example.com", "smtp:support@example.com", "smtp:sales@example.com", "X500:/o=Example/cn=alice" });
			outlook.InMemorySession.CurrentUser = new InMemoryRecipient(new InMemoryAddressEntry(null, alice), "/o=Example/ou=Exchange Administrative Group/cn=Recipients/cn=alice");

			// Outlook loads the add-in, then asks it for each ribbon's XML and loads the ribbons.
			var addIn = new ThisAddIn(new HostServices(outlook));
			addIn.Start();
			ribbonExtender = addIn.GetRibbonExtensibility();
			foreach (string ribbonId in RibbonIds)
			{
				XElement customUI = XElement.Parse(ribbonExtender.GetCustomUI(ribbonId));
				foreach (XElement control in customUI.Descendants().Where(e => e.Attribute("id") != null || e.Attribute("idMso") != null))
					Controls[(string)control.Attribute("id") ?? (string)control.Attribute("idMso")] = control;
				Call((string)customUI.Attribute("onLoad"), RibbonUI);
			}

			foreach (string place in places)
			{
				switch (place)
				{
					case "compose":
					{
						// The user starts a new mail: Outlook opens its window, the add-in sets it up.
						InMemoryInspector window = NewMail("Quote");
						var mail = (InMemoryMailItem)window.CurrentItem;
						Console.WriteLine("New mail: From header {0}, body:\n{1}", Header(mail), mail.Body);
						Console.WriteLine("Custom Sender group visible: {0}", Call(Attribute("ExchangeCustomSenderGroupMail", "getVisible"), Control("ExchangeCustomSenderGroupMail", window)));
						List<XElement> boxes = ShowFromMenu("MailItemFromAddressMenu", window);
						if (from > 0 && from <= boxes.Count)
						{
							XElement box = boxes[from - 1];
							Console.WriteLine("  Checking \"{0}\"", (string)box.Attribute("label"));
							Call((string)box.Attribute("onAction"), new InMemoryRibbonControl((string)box.Attribute("id"), window, (string)box.Attribute("tag")), true);
							Console.WriteLine("Mail: From header {0}, saved {1}, body:\n{2}", Header(mail), mail.Saved, mail.Body);
							Console.WriteLine("The add-in invalidated: {0}", string.Join(", ", RibbonUI.InvalidatedControls));
							ShowFromMenu("MailItemFromAddressMenu", window);
						}
						window.CloseWindow();
						break;
					}
					case "read":
					case "forward":
					{
						// A mail Bob sent to the sales address is opened from the inbox.
						var received = new InMemoryMailItem { Subject = "Price list", Sent = true, Session = outlook.Session, Body = "Please send the price list." };
						received.PropertyAccessor.SetProperty(TransportHeaders,
							"Received: from mx.example.net by mail.example.com\r\n for <sales@example.com>; Mon, 14 Dec 2026 08:00:00 +0000\r\n" +
							"From: Bob Ray <bob@example.net>\r\nTo: \"Sales\" <sales@example.com>\r\nSubject: Price list\r\n\r\n");
						InMemoryInspector window = outlook.InMemoryInspectors.Open(received);
						if (place == "read")
						{
							Console.WriteLine("Received mail \"{0}\": Custom Sender group visible: {1}, label: {2}", received.Subject,
								Call(Attribute("ExchangeCustomSenderGroupReadMail", "getVisible"), Control("ExchangeCustomSenderGroupReadMail", window)),
								Call(Attribute("MailItemReadLabel", "getLabel"), Control("MailItemReadLabel", window)));
						}
						else
						{
							// The user clicks Forward as Attachment, a built-in command the add-in takes over.
							object[] arguments = { Control("ForwardAsAttachment", window), false };
							ribbonExtender.GetType().GetMethod(Attribute("ForwardAsAttachment", "onAction")).Invoke(ribbonExtender, arguments);
							Console.WriteLine("Forward as attachment of \"{0}\": Outlook's own forward cancelled: {1}", received.Subject, arguments[1]);
							var forward = (InMemoryMailItem)outlook.InMemoryInspectors.Last().CurrentItem;
							Console.WriteLine("  New window: \"{0}\", attached: {1}, From header {2}", forward.Subject,
								string.Join(", ", ((InMemoryAttachments)forward.Attachments).Select(a => a.DisplayName)), Header(forward));
						}
						window.CloseWindow();
						break;
					}
					case "meeting":
					{
						// A new appointment becomes a meeting when the user invites attendees.
						var appointment = new InMemoryAppointmentItem { ConversationTopic = "Planning", Session = outlook.Session };
						InMemoryInspector window = outlook.InMemoryInspectors.Open(appointment);
						InMemoryRibbonControl group = Control("ExchangeCustomSenderGroupMeeting", window);
						Console.WriteLine("New appointment: Custom Sender group visible: {0}", Call(Attribute("ExchangeCustomSenderGroupMeeting", "getVisible"), group));
						appointment.MeetingStatus = OlMeetingStatus.olMeeting;
						Console.WriteLine("Attendees invited: the add-in invalidated the ribbon {0} time(s); group visible: {1}", RibbonUI.Invalidations, Call(Attribute("ExchangeCustomSenderGroupMeeting", "getVisible"), group));
						ShowFromMenu("MeetingFromAddressMenu", window);
						window.CloseWindow();
						break;
					}
					case "options":
					{
						// The user clicks Options on a new mail's ribbon; the dialog stays until the user closes it.
						InMemoryInspector window = NewMail("Options");
						Console.WriteLine("Options button image: {0}", Call(Attribute("MailItemOptionsButton", "getImage"), Control("MailItemOptionsButton", window)));
						Console.WriteLine("Opening the options dialog");
						Call(Attribute("MailItemOptionsButton", "onAction"), Control("MailItemOptionsButton", window));
						Console.WriteLine("Options dialog closed");
						window.CloseWindow();
						break;
					}
					default:
						Console.Error.WriteLine("Unknown place: {0}", place);
						return 2;
				}
			}

			addIn.Stop();
			return 0;
		}

		/// <summary>Opens a new mail's window with the Insert > Signature menu; a signature replaces the one in the body.</summary>
		private static InMemoryInspector NewMail(string subject)
		{
			var mail = (InMemoryMailItem)outlook.CreateItem(OlItemType.olMailItem);
			mail.Subject = subject;
			mail.Body = "Hello,\n";
			var signatureMenu = new InMemoryCommandBarPopup("Signature",
				Signatures.Select(s => (CommandBarControl)new InMemoryCommandBarButton(s.Key, () => mail.Body = mail.Body.Split(new[] { "-- \n" }, StringSplitOptions.None)[0] + "-- \n" + s.Value))
					.Concat(new[] { new InMemoryCommandBarButton("&Signatures...") }).ToArray());
			return outlook.InMemoryInspectors.Open(mail, new InMemoryCommandBars(new InMemoryCommandBarPopup("&Insert", signatureMenu)));
		}

		/// <summary>Opens a From menu in a window and prints its check boxes; returns them.</summary>
		private static List<XElement> ShowFromMenu(string menuId, object window)
		{
			var menu = XElement.Parse((string)Call(Attribute(menuId, "getContent"), Control(menuId, window)));
			List<XElement> boxes = menu.Elements(MenuUI + "checkBox").ToList();
			Console.WriteLine("From menu:");
			for (int i = 0; i < boxes.Count; i++)
			{
				bool pressed = (bool)Call((string)boxes[i].Attribute("getPressed"), new InMemoryRibbonControl((string)boxes[i].Attribute("id"), window, (string)boxes[i].Attribute("tag")));
				Console.WriteLine("  {0}. [{1}] {2}", i + 1, pressed ? "x" : " ", (string)boxes[i].Attribute("label"));
			}
			return boxes;
		}

		/// <summary>The X-TELTANOR-ForceFromAddress header the item will be sent with, as the Exchange agent reads it.</summary>
		private static string Header(InMemoryItem item)
		{
			object value;
			return ((InMemoryPropertyAccessor)item.PropertyAccessor).Properties.TryGetValue(ForceFromHeader, out value) ? "X-TELTANOR-ForceFromAddress: " + value : "(none: the server's default address)";
		}

		private static InMemoryRibbonControl Control(string id, object window)
		{
			return new InMemoryRibbonControl(id, window);
		}

		private static string Attribute(string controlId, string callback)
		{
			return (string)Controls[controlId].Attribute(callback);
		}

		/// <summary>Calls a ribbon callback by the name the XML gives it, as Office does.</summary>
		private static object Call(string callback, params object[] arguments)
		{
			MethodInfo method = ribbonExtender.GetType().GetMethod(callback);
			return method.Invoke(ribbonExtender, arguments);
		}

		/// <summary>What Outlook hands the add-in when it loads: its Application.</summary>
		private sealed class HostServices : IServiceProvider
		{
			private readonly Application application;

			public HostServices(Application application)
			{
				this.application = application;
			}

			public object GetService(Type serviceType)
			{
				return serviceType == typeof(Application) ? application : null;
			}
		}
	}
}
