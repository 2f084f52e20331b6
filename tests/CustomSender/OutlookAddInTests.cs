/*
 * Runs the Outlook add-in against an in-memory Outlook object model. Host hands the add-in an
 * application whose current user has a primary SMTP address and a list of prefixed proxy
 * addresses. The tests call the ribbon callbacks, inspectors and options dialog as Outlook would,
 * then read back the ForceFrom named property the add-in writes onto items. The first test runs
 * inside Ui.Run, and its options step needs a Forms timer to tick while the dialog is open. Its
 * steps build on each other: the default address saved in the options step decides the sender of
 * the last new mail. Settings are reset in finally so that this default does not reach other
 * tests.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core.InMemory;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using TELTANOR.ExchangeCustomSender.OutlookAddIn;
using TELTANOR.ExchangeCustomSender.OutlookAddIn.Properties;
using TELTANOR.Tests.WindowsForms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace TELTANOR.Tests.CustomSender
{
    [Collection("Windows Forms")]
    public class OutlookAddInTests
    {
        /// <summary>
        /// The named property in which the add-in stores the forced sender. It carries the same
        /// header name that the transport agent tests put on messages.
        /// </summary>
        const string ForceFrom = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-TELTANOR-ForceFromAddress";
        /// <summary>
        /// The property that Received fills with raw header text; the add-in works out from it
        /// which of the user's addresses a mail went to.
        /// </summary>
        const string Headers = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";

        /// <summary>
        /// The add-in asks this provider for the Outlook Application; any other service type gets
        /// null.
        /// </summary>
        sealed class Host : IServiceProvider
        {
            public readonly InMemoryApplication Outlook = new InMemoryApplication();

            public Host()
            {
                var user = new InMemoryExchangeUser { PrimarySmtpAddress = "alice@example.com" };
                // Only the smtp: and SMTP: entries end up in the menu, and the X500 entry is left
                // out. The upper-case SMTP: entry is the one shown first with "(Server Default)".
                // The rest appear as help, then sales, even though the array lists sales first.
                user.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x800F101E", new[] { "smtp:sales@example.com", "X500:/o=x/cn=alice", "SMTP:alice@example.com", "smtp:help@example.com" });
                Outlook.InMemorySession.CurrentUser = new InMemoryRecipient(new InMemoryAddressEntry(null, user), "/o=x/cn=alice");
            }

            public object GetService(Type serviceType) => serviceType == typeof(Microsoft.Office.Interop.Outlook.Application) ? Outlook : null;
        }

        /// <summary>
        /// Returns null when the add-in never set the property, instead of throwing.
        /// </summary>
        static object From(InMemoryItem item) => ((InMemoryPropertyAccessor)item.PropertyAccessor).Properties.TryGetValue(ForceFrom, out var value) ? value : null;

        /// <summary>
        /// Reads a private field of the form by name; if the field is renamed, GetField returns
        /// null and the cast call throws.
        /// </summary>
        static T Get<T>(Form form, string name) => (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        static InMemoryMailItem Received(Host host, string headers)
        {
            // Marking the item Sent and tying it to the session makes it look like received mail
            // to the add-in.
            var mail = new InMemoryMailItem { Subject = "RE: Price list", Sent = true, Session = host.Outlook.Session };
            mail.PropertyAccessor.SetProperty(Headers, headers);
            return mail;
        }

        [Fact]
        public void AddInComposesReadsForwardsAndSavesItsDefaultAddress()
        {
            Ui.Run(() =>
            {
                // The saved default is cleared, so the compose menu below starts with no address
                // pressed by default.
                Settings.Default.DefaultFromAddress = "";
                var host = new Host();
                var addIn = new ThisAddIn(host);
                addIn.Start();
                var ribbon = (RibbonExtender)addIn.GetRibbonExtensibility();
                var ribbonUI = new InMemoryRibbonUI();
                ribbon.CustomRibbonUI_Load(ribbonUI);
                // The compose ribbon must declare the dynamic menu callback, or Outlook would
                // never ask for the address list.
                Assert.Contains("getContent=\"FromAddressMenu_GetContent\"", ribbon.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
                try
                {
                    // Compose: the user's SMTP addresses, primary first and marked; checking one sets the header property.
                    var compose = host.Outlook.InMemoryInspectors.Open(host.Outlook.CreateItem(OlItemType.olMailItem));
                    // The ids are numbered in menu order, and the tag carries the bare address
                    // that the action callback reads back.
                    Assert.Equal("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >"
                        + "<checkBox id=\"fromAddress0\" label=\"alice@example.com (Server Default)\" tag=\"alice@example.com\" onAction=\"FromAddressCheckBox_Action\" getPressed=\"FromAddressCheckBox_GetPressed\" />"
                        + "<checkBox id=\"fromAddress1\" label=\"help@example.com\" tag=\"help@example.com\" onAction=\"FromAddressCheckBox_Action\" getPressed=\"FromAddressCheckBox_GetPressed\" />"
                        + "<checkBox id=\"fromAddress2\" label=\"sales@example.com\" tag=\"sales@example.com\" onAction=\"FromAddressCheckBox_Action\" getPressed=\"FromAddressCheckBox_GetPressed\" /></menu>",
                        ribbon.FromAddressMenu_GetContent(new InMemoryRibbonControl("MailItemFromAddressMenu", compose)));
                    // Checking an address both sets the property and saves the item, so the choice
                    // survives when the draft is closed.
                    ribbon.FromAddressCheckBox_Action(new InMemoryRibbonControl("fromAddress2", compose, "sales@example.com"), true);
                    var mail = (InMemoryMailItem)compose.CurrentItem;
                    Assert.Equal("sales@example.com", From(mail));
                    Assert.True(mail.Saved);
                    Assert.True(ribbon.FromAddressCheckBox_GetPressed(new InMemoryRibbonControl("fromAddress2", compose, "sales@example.com")));
                    // Both from-address menus are invalidated so that Outlook asks again which
                    // checkbox is pressed.
                    Assert.Equal(new[] { "MailItemFromAddressMenu", "MeetingFromAddressMenu" }, ribbonUI.InvalidatedControls);

                    // Read: the label names the user's address the mail was sent to; forward as attachment sends from it.
                    var read = host.Outlook.InMemoryInspectors.Open(Received(host, "From: bob@example.net\r\nTo: \"Sales @ Example\" <SALES@example.com>, carol@example.net\r\nSubject: RE: Price list\r\n\r\n"));
                    Assert.True(ribbon.ExchangeCustomSenderGroupRead_GetVisible(new InMemoryRibbonControl("ExchangeCustomSenderGroupReadMail", read)));
                    Assert.Equal("Sent to: sales@example.com", ribbon.ReadLabel_GetContent(new InMemoryRibbonControl("MailItemReadLabel", read)));
                    bool cancelDefault = false;
                    // cancelDefault comes back true so that Outlook's built-in forward does not
                    // also run; the add-in's forward opens as the last inspector.
                    ribbon.ForwardAsAttachment_Action(new InMemoryRibbonControl("ForwardAsAttachment", read), ref cancelDefault);
                    var forward = (InMemoryMailItem)host.Outlook.InMemoryInspectors.Last().CurrentItem;
                    Assert.True(cancelDefault);
                    // The "RE:" of the subject is replaced by "FW:", and the attachment keeps the
                    // original subject as its name.
                    Assert.Equal(("FW: Price list", "RE: Price list", "sales@example.com"), (forward.Subject, forward.Attachments is InMemoryAttachments a ? a.Single().DisplayName : null, From(forward)));
                    // Mail sent to two of the user's addresses is forwarded from the first of them.
                    var toBoth = host.Outlook.InMemoryInspectors.Open(Received(host, "From: bob@example.net\r\nTo: sales@example.com, help@example.com\r\nSubject: RE: Price list\r\n\r\n"));
                    ribbon.ForwardAsAttachment_Action(new InMemoryRibbonControl("ForwardAsAttachment", toBoth), ref cancelDefault);
                    // The To header lists sales before help, but help is chosen, which follows the
                    // menu order above rather than the order in the header.
                    Assert.Equal("help@example.com", From((InMemoryMailItem)host.Outlook.InMemoryInspectors.Last().CurrentItem));

                    // Options: the dialog saves the default address, which the next new mail is sent from.
                    using (var timer = new Timer { Interval = 200 })
                    {
                        // The tick polls every 200 ms because OptionsButton_Action does not return
                        // while the dialog is open. The timer stops itself before clicking OK so
                        // that it acts only once.
                        timer.Tick += (sender, e) =>
                        {
                            var form = System.Windows.Forms.Application.OpenForms.OfType<OptionsForm>().FirstOrDefault();
                            if (form == null) return;
                            timer.Stop();
                            Get<ComboBox>(form, "defaultFromAddressComboBox").SelectedItem = "help@example.com";
                            Get<Button>(form, "okButton").PerformClick();
                        };
                        timer.Start();
                        ribbon.OptionsButton_Action(new InMemoryRibbonControl("MailItemOptionsButton", compose));
                    }
                    // A new mail takes the default saved in the options dialog as its forced
                    // sender.
                    Assert.Equal("help@example.com", From((InMemoryMailItem)host.Outlook.InMemoryInspectors.Open(host.Outlook.CreateItem(OlItemType.olMailItem)).CurrentItem));
                }
                finally
                {
                    addIn.Stop();
                    Settings.Default.Reset();
                }
            });
        }

        [Fact]
        public void SentToAddressComesFromReceivedForBccAndMeetingsTakeTheirAppointmentsAddress()
        {
            var host = new Host();
            new ThisAddIn(host).Start();
            // The To header names none of the user's addresses, so the address has to come from
            // the folded "for <...>" part of the Received header.
            using (var bcc = new MailItemWrapper(Received(host, "Received: from mx by mail\r\n for <help@example.com>; Mon, 14 Dec 2026 08:00:00 +0000\r\nTo: list@example.net\r\n\r\n")))
                Assert.Equal("help@example.com", bcc.ReceivedEmailAddress);

            // A meeting update the organizer sends is set up from the address of its appointment.
            var appointment = new InMemoryAppointmentItem { MeetingStatus = OlMeetingStatus.olMeeting, Session = host.Outlook.Session };
            appointment.PropertyAccessor.SetProperty(ForceFrom, "sales@example.com");
            var update = new InMemoryMeetingItem { AssociatedAppointment = appointment, Session = host.Outlook.Session };
            host.Outlook.InMemoryInspectors.Open(update);
            // Opening the update in an inspector copies the appointment's forced sender onto the
            // meeting item.
            Assert.Equal("sales@example.com", From(update));
        }
    }
}
