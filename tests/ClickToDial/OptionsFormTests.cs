/*
 * These tests drive OptionsForm on the shared UI thread. Settings saved beforehand must appear in
 * the dialog. Its test buttons reach the phone fixture. The dialing rules and area-code list are
 * edited, and the test box shows dialled numbers. OK saves the settings, a Run entry and the tel:
 * handler. Get reads private fields by reflection, and Click presses a button while a timer
 * records and closes any message boxes. Afterwards the settings are reread from the store and the
 * registry entries are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using TELTANOR.OutlookClickToDial.BusinessLogic;
using TELTANOR.OutlookClickToDial.Windows.Forms;
using TELTANOR.Tests.WindowsForms;
using Xunit;

namespace TELTANOR.Tests.ClickToDial
{
    [Collection("Machine state")]
    public class OptionsFormTests
    {
        readonly PhoneFixture fixture;

        public OptionsFormTests(PhoneFixture fixture)
        {
            this.fixture = fixture;
            ClickToDialStore.Use();
        }

        /// <summary>
        /// Reads a private instance field by name; a misspelt name makes GetField return null,
        /// which throws here.
        /// </summary>
        static T Get<T>(Form form, string name) => (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>Clicks a button of the dialog; the message boxes it opens are read and closed.</summary>
        static List<string> Click(Form form, string button)
        {
            var messages = new List<string>();
            // A Windows Forms timer ticks through the UI thread's message loop, which a modal
            // message box keeps running, so boxes are caught while PerformClick is still blocked.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList copies the matches before closing them, since closing changes
                    // OpenForms; forms owned by other threads are skipped.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && !f.InvokeRequired).ToList())
                    {
                        messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                // The timer is disposed once the click returns, so boxes opened afterwards are not
                // recorded.
                Get<Button>(form, button).PerformClick();
            }

            return messages;
        }

        [Fact]
        public void OptionsDialogLoadsTestsAndSaves()
        {
            AppSettings.Current.IPPhoneUsername = "phone";
            AppSettings.Current.IPPhonePassword = "secret";
            AppSettings.Current.IPPhoneHostname = "127.0.0.1:" + fixture.Port;
            // Saved before the dialog is created so that loading it shows these values, as the
            // hostname assert checks.
            AppSettings.Current.SaveChanges();
            // An installed phone program for the tel: and callto: choices (found once per process, when the dialog loads).
            var skype = Path.Combine(ClickToDialStore.Folder, "skype.exe");
            // An empty file is enough; the registry value pointing at it is what makes the program
            // count as installed.
            File.WriteAllText(skype, "");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Skype"))
                key.SetValue("Phone", skype);
            // On the one thread that shows the tests' windows.
            Ui.Run(() =>
            {
                using (var run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                using (var form = new OptionsForm())
                {
                    form.Show();
                    // Lets the dialog's load handling run before its controls are read.
                    Application.DoEvents();
                    Assert.Equal("127.0.0.1:" + fixture.Port, Get<TextBox>(form, "ipPhoneHostnameTextBox").Text);

                    // Single also asserts that exactly one message box opened.
                    Assert.Contains("connected to the phone successfully", Click(form, "testIPPhoneConnectionButton").Single());
                    Assert.Contains("Ring:Classic1.raw", fixture.Phone.Received);

                    Get<RadioButton>(form, "lookupIPAddressRadioButton").Checked = true;
                    Get<TextBox>(form, "ipPhoneMacAddressTextBox").Text = "0011AABBCCDD";
                    Get<TextBox>(form, "cmeHostnameTextBox").Text = "127.0.0.1:" + fixture.Port;
                    Get<TextBox>(form, "cmeXmlUsernameTextBox").Text = "cme";
                    Get<TextBox>(form, "cmeXmlPasswordTextBox").Text = "cmesecret";
                    Assert.EndsWith("from CME: 127.0.0.1", Click(form, "testCmeConnectionButton").Single());

                    foreach (var (box, digits) in new[] { ("outboundDialPrefixNumberBox", "9"), ("internationalDialPrefixNumberBox", "011"), ("homeCountryCodeNumberBox", "1"), ("trunkPrefixNumberBox", "1"), ("homeAreaCodeNumberBox", "646") })
                        Get<Control>(form, box).Text = digits;
                    // 646 and then 212 are added, and 646 is removed, leaving only 212.
                    Click(form, "addHomeAreaCodeButton");
                    Get<Control>(form, "homeAreaCodeNumberBox").Text = "212";
                    Click(form, "addHomeAreaCodeButton");
                    var areaCodes = Get<ListBox>(form, "homeAreaCodesListBox");
                    areaCodes.SelectedItem = "646";
                    Click(form, "removeHomeAreaCodeButton");
                    Assert.Equal(new[] { "212" }, areaCodes.Items.Cast<string>());
                    // With home area 212, the local number loses its area code while other numbers
                    // keep the trunk or international prefix.
                    foreach (var (number, dialled) in new[] { ("212-555-0100", "95550100"), ("+1 503 555 0100", "915035550100"), ("+44 20 7123 4567", "9011442071234567") })
                    {
                        Get<TextBox>(form, "testTextBox").Text = number;
                        Click(form, "testButton");
                        Assert.Equal(dialled, Get<Label>(form, "testResultLabel").Text);
                    }

                    Get<RadioButton>(form, "connectDirectlyToIPPhoneRadioButton").Checked = true;
                    Get<TextBox>(form, "ipPhoneHostnameTextBox").Text = "";
                    // The empty hostname keeps the dialog open and reports this message.
                    Assert.Equal("The IP Phone Hostname / IP Address cannot be empty if using a direct connection to the phone.", Click(form, "okButton").Single());
                    Get<TextBox>(form, "ipPhoneHostnameTextBox").Text = "127.0.0.1";
                    Get<CheckBox>(form, "automaticallyLaunchCheckBox").Checked = true;
                    Get<ComboBox>(form, "telProtocolComboBox").SelectedValue = TelephoneApp.Skype;
                    Get<ComboBox>(form, "calltoProtocolComboBox").SelectedValue = TelephoneApp.Skype;
                    // No message box means the dialog accepted the values and closed with OK.
                    Assert.Empty(Click(form, "okButton"));
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    // The automatic-launch setting writes the "ClickToDial" Run value; deleting it
                    // keeps the machine as it was.
                    Assert.NotNull(run.GetValue("ClickToDial"));
                    run.DeleteValue("ClickToDial");
                }
            });

            // Rereading ensures the asserts check what was persisted, not values cached in memory.
            AppSettings.RefreshSettings();
            Assert.Equal("127.0.0.1", AppSettings.Current.IPPhoneHostname);
            Assert.Equal(new[] { "212" }, AppSettings.Current.HomeAreaCodes);
            Assert.Equal("0011AABBCCDD", AppSettings.Current.IPPhoneMacAddress);
            Assert.Equal("9", AppSettings.Current.OutboundDialPrefix);
            Assert.Equal(TelephoneApp.Skype, AppSettings.Current.TelProtocolHandler);
            Assert.Equal(TelephoneApp.Skype, AppSettings.Current.CallToProtocolHandler);
            // The tel: handler command is the quoted program path followed by "%1".
            Assert.Equal($"\"{skype}\" \"%1\"", Registry.CurrentUser.OpenSubKey(@"Software\Classes\tel\shell\open\command").GetValue(null));
            // Removes tel and callto from both class roots; false stops DeleteSubKeyTree from
            // throwing when a key is absent.
            foreach (var root in new[] { Registry.CurrentUser.OpenSubKey(@"Software\Classes", true), Registry.ClassesRoot })
                foreach (var protocol in new[] { "tel", "callto" })
                    root.DeleteSubKeyTree(protocol, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Skype", false);
        }
    }
}
