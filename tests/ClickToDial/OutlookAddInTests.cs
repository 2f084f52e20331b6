/*
 * The add-in is started against an in-memory Outlook that the nested Host supplies, and the test
 * then checks its ribbon XML for a contact inspector. It saves phone and dialing options through
 * OptionsForm and builds the dial menu from an open contact's numbers. It clicks the mobile entry
 * while a timer cancels the wizard that opens, then checks the normalised number reached the
 * phone. All of it runs on the shared UI thread.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core.InMemory;
using Microsoft.Office.Interop.Outlook.InMemory;
using TELTANOR.OutlookClickToDial.BusinessLogic;
using TELTANOR.OutlookClickToDial.OutlookAddIn;
using TELTANOR.Tests.WindowsForms;
using Xunit;

namespace TELTANOR.Tests.ClickToDial
{
    [Collection("Machine state")]
    public class OutlookAddInTests
    {
        readonly PhoneFixture fixture;

        sealed class Host : IServiceProvider
        {
            readonly InMemoryApplication outlook = new InMemoryApplication();

            /// <summary>
            /// Only the Outlook Application service is offered; any other type gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(Microsoft.Office.Interop.Outlook.Application) ? outlook : null;
        }

        static T Get<T>(Form form, string name) => (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        public OutlookAddInTests(PhoneFixture fixture)
        {
            this.fixture = fixture;
            ClickToDialStore.Use();
        }

        [Fact]
        public void AddInStartsSavesItsOptionsAndDialsAnOpenContact()
        {
            // Windows Forms runs on the tests' one UI thread.
            Ui.Run(() =>
            {
                var addIn = new ThisAddIn(new Host());
                addIn.Start();
                // The cast exposes the ribbon callbacks so the test can invoke them as Outlook
                // would.
                var ribbon = (RibbonExtender)addIn.GetRibbonExtensibility();
                Assert.Contains("getContent=\"DialMenu_GetContent\"", ribbon.GetCustomUI("Microsoft.Outlook.Contact"));

                // The add-in's options dialog saves what the next dial reads.
                using (var form = new OptionsForm())
                {
                    form.Show();
                    foreach (var (box, text) in new[] { ("ipPhoneUsernameTextBox", "phone"), ("ipPhonePasswordTextBox", "secret"), ("ipPhoneHostnameTextBox", "127.0.0.1:" + fixture.Port), ("outboundDialPrefixNumberBox", "9"), ("internationalDialPrefixNumberBox", "011"), ("homeCountryCodeNumberBox", "1"), ("trunkPrefixNumberBox", "1"), ("homeAreaCodeNumberBox", "212") })
                        Get<Control>(form, box).Text = text;
                    Get<Button>(form, "addHomeAreaCodeButton").PerformClick();
                    Get<Button>(form, "okButton").PerformClick();
                }

                var contact = new InMemoryContactItem { BusinessTelephoneNumber = "+1 (212) 555-0100", MobileTelephoneNumber = "+44 20 7123 4567" };
                var inspector = new InMemoryInspector(contact);
                // Each number yields one button labelled with its kind and number; the tag carries
                // the raw number that the dial action receives.
                Assert.Equal("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >"
                    + "<button id=\"dialButton0\" label=\"Business: +1 (212) 555-0100\" tag=\"+1 (212) 555-0100\" onAction=\"DialButton_Action\" />"
                    + "<button id=\"dialButton1\" label=\"Mobile: +44 20 7123 4567\" tag=\"+44 20 7123 4567\" onAction=\"DialButton_Action\" /></menu>",
                    ribbon.DialMenu_GetContent(new InMemoryRibbonControl("DialMenu", inspector)));

                // On a fresh machine the trial wizard opens at the first dial; the user closes it and the trial lets the dial go on.
                using (var timer = new Timer { Interval = 100 })
                {
                    // Setting DialogResult on a modal form ends its dialog, so each tick closes
                    // any open "MainForm" with Cancel.
                    timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MainForm" && !f.InvokeRequired).ToList().ForEach(f => f.DialogResult = DialogResult.Cancel);
                    timer.Start();
                    ribbon.DialButton_Action(new InMemoryRibbonControl("dialButton1", inspector, "+44 20 7123 4567"));
                }

                // "+44 20 7123 4567" under the saved US rules becomes 9 + 011 + 442071234567,
                // showing the saved options drove the dial.
                Assert.Equal("Dial:9011442071234567", fixture.Phone.Received.Last(c => c.StartsWith("Dial:")));
                addIn.Stop();
            });
        }
    }
}
