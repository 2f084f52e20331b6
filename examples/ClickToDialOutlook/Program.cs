// Plays Outlook for the Click to Dial add-in (022), and no more: loads the add-in with an in-memory Outlook
// (stubs/Office) holding two contacts, asks for the XML of the four ribbons the add-in extends, and calls the
// callbacks the XML names, as Outlook does when the user opens a menu or clicks a button.
//   mono ClickToDialOutlook.exe [ribbons] [contact] [selection] [card] [directory-card] [voicemail] [options] [--button N]
// With no place named, it shows the ribbons and dials from each place. Each Dial menu is printed and its button N
// (default 1) is clicked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Core.InMemory;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using TELTANOR.OutlookClickToDial.OutlookAddIn;

namespace ClickToDialOutlook
{
	internal static class Program
	{
		private static readonly XNamespace MenuUI = "http://schemas.microsoft.com/office/2006/01/customui";
		private static readonly string[] RibbonIds = { "Microsoft.Outlook.Contact", "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Read", "Microsoft.Mso.IMLayerUI" };

		private static IRibbonExtensibility ribbonExtender;
		private static readonly InMemoryRibbonUI RibbonUI = new InMemoryRibbonUI();
		private static readonly Dictionary<string, XElement> Controls = new Dictionary<string, XElement>();
		private static int button = 1;

		[STAThread]
		private static int Main(string[] args)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			var places = new List<string>();
			for (var i = 0; i < args.Length; i++)
			{
				if (args[i] == "--button")
				{
					button = int.Parse(args[++i]);
				}
				else
				{
					places.Add(args[i]);
				}
			}
			if (places.Count == 0)
			{
				places.AddRange(new[] { "ribbons", "contact", "selection", "card", "directory-card", "voicemail" });
			}

			// Outlook's data: a contact with three numbers, and a colleague known to the directory.
			var outlook = new InMemoryApplication();
			InMemoryNameSpace session = outlook.InMemorySession;
			var ann = new InMemoryContactItem { Email1Address = "ann.lee@example.org", BusinessTelephoneNumber = "+1 (212) 555-0100", MobileTelephoneNumber = "+1 503 555 0123", HomeTelephoneNumber = "212-555-0199" };
			var bob = new InMemoryContactItem { Email2Address = "bob.ray@example.org", HomeTelephoneNumber = "+44 20 7123 4567" };
			session.ContactsFolder.InMemoryItems.Add(ann);
			session.ContactsFolder.InMemoryItems.Add(bob);
			string bobEntryId = session.AddAddressEntry(null, new InMemoryExchangeUser { PrimarySmtpAddress = "Bob.Ray@example.org", BusinessTelephoneNumber = "212-555-0142", MobileTelephoneNumber = "+1 646 555 0177" });
			var voicemail = new InMemoryMailItem
			{
				MessageClass = "IPM.Note.Microsoft.Voicemail.UM.CA",
				Body = "You received a voice mail from Ann Lee.\r\nCaller-Id:\t+1 (212) 555-0100\t\r\nWork:\t212-555-0100\t\r\nMobile:\t+1 503 555 0123\t\r\n"
			};

			// Outlook loads the add-in, then asks it for each ribbon's XML and loads the ribbons.
			var addIn = new ThisAddIn(new HostServices(outlook));
			addIn.Start();
			ribbonExtender = addIn.GetRibbonExtensibility();
			foreach (string ribbonId in RibbonIds)
			{
				XElement customUI = XElement.Parse(ribbonExtender.GetCustomUI(ribbonId));
				if (places.Contains("ribbons"))
				{
					Console.WriteLine("== {0}\n{1}", ribbonId, customUI);
				}
				foreach (XElement control in customUI.Descendants().Where(e => e.Attribute("id") != null))
				{
					Controls[(string)control.Attribute("id")] = control;
				}
				if (customUI.Attribute("onLoad") != null)
				{
					Call((string)customUI.Attribute("onLoad"), RibbonUI);
				}
			}

			foreach (string place in places)
			{
				switch (place)
				{
					case "ribbons":
						break;
					case "contact":
						// The contact is open in its window; the Dial menu of its ribbon.
						var inspector = new InMemoryInspector(ann);
						OpenMenuAndClick("Open contact", "DialMenu", inspector);
						// The user edits a number: the add-in has Outlook rebuild the menu.
						ann.MobileTelephoneNumber = "+1 503 555 0124";
						Console.WriteLine("Edited the mobile number; the add-in invalidated: {0}", string.Join(", ", RibbonUI.InvalidatedControls));
						OpenMenuAndClick("Open contact, edited", "DialMenu", inspector, click: false);
						break;
					case "selection":
						// The contact is selected in the Contacts folder: the Dial menu of the ribbon, then of the context menu.
						OpenMenuAndClick("Selected contact", "DialMenu", new InMemoryExplorer(bob));
						OpenMenuAndClick("Selected contact, context menu", "ContextMenuDialMenu", new InMemorySelection(new object[] { ann }));
						break;
					case "card":
						// The contact card of an e-mail address, found in the Contacts folder.
						OpenMenuAndClick("Contact card", "ContactCardDialMenu", new InMemoryContactCard("ANN.LEE@example.org", MsoContactCardAddressType.msoContactCardAddressTypeSMTP));
						break;
					case "directory-card":
						// The contact card of a directory entry: its numbers, then those of the matching contact.
						OpenMenuAndClick("Directory contact card", "ContactCardDialMenu", new InMemoryContactCard(bobEntryId, MsoContactCardAddressType.msoContactCardAddressTypeOutlook));
						break;
					case "voicemail":
						// A voicemail open in its window: the voicemail group is shown, and its Dial menu lists the caller's numbers.
						var voicemailWindow = new InMemoryInspector(voicemail);
						Console.WriteLine("Voicemail group visible: {0}", Call(GetAttribute("OutlookClickToDialGroupVoicemail", "getVisible"), new InMemoryRibbonControl("OutlookClickToDialGroupVoicemail", voicemailWindow)));
						OpenMenuAndClick("Voicemail", "VoicemailDialMenu", voicemailWindow);
						break;
					case "options":
						Console.WriteLine("Options button image: {0}", Call(GetAttribute("OptionsButton", "getImage"), new InMemoryRibbonControl("OptionsButton", null)));
						Call(GetAttribute("OptionsButton", "onAction"), new InMemoryRibbonControl("OptionsButton", null));
						break;
					default:
						Console.Error.WriteLine("Unknown place: {0}", place);
						return 2;
				}
			}

			addIn.Stop();
			return 0;
		}

		/// <summary>Opens a dynamic menu in a window (the context), prints its buttons and clicks the chosen one.</summary>
		private static void OpenMenuAndClick(string title, string menuId, object context, bool click = true)
		{
			var menu = XElement.Parse((string)Call(GetAttribute(menuId, "getContent"), new InMemoryRibbonControl(menuId, context)));
			List<XElement> buttons = menu.Elements(MenuUI + "button").ToList();
			Console.WriteLine("{0}: Dial menu", title);
			for (int i = 0; i < buttons.Count; i++)
			{
				Console.WriteLine("  {0}. {1}", i + 1, (string)buttons[i].Attribute("label"));
			}
			if (click && button <= buttons.Count)
			{
				XElement chosen = buttons[button - 1];
				Console.WriteLine("  Clicking \"{0}\"", (string)chosen.Attribute("label"));
				Call((string)chosen.Attribute("onAction"), new InMemoryRibbonControl((string)chosen.Attribute("id"), context, (string)chosen.Attribute("tag")));
			}
		}

		private static string GetAttribute(string controlId, string callback)
		{
			return (string)Controls[controlId].Attribute(callback);
		}

		/// <summary>Calls a ribbon callback by the name the XML gives it, as Office does.</summary>
		private static object Call(string callback, object argument)
		{
			return ribbonExtender.GetType().GetMethod(callback).Invoke(ribbonExtender, new[] { argument });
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
