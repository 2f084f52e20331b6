/*
 * Shows the licence manager form and the activation wizard on the shared UI thread and checks what
 * a user sees. The first test points both application information holders at the licence manager's
 * assembly, reads the form's private wizard and compares the product state with the status text
 * and buttons, then opens the about dialog. The second test starts a wizard for a random product
 * ID, steps through its pages with the radio buttons, Next and Back, opens the transfer page
 * directly, then removes that product from the store and shows the licence agreement.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TELTANOR.Components.Activation.Windows.Forms;
using TELTANOR.Tests.WindowsForms;
using Xunit;
using WizardForm = TELTANOR.Components.Activation.Windows.Forms.MainForm;

namespace TELTANOR.Tests.Licence
{
    /// <summary>
    /// The licence manager (001) and the activation wizard (009), shown under Xvfb as a user sees them.
    /// </summary>
    [Collection("Machine state")]
    public class LicenceManagerTests
    {
        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single throws unless exactly one control has the name,
            // so a renamed or duplicated control fails the test here.
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void LicenceManagerShowsTrialWithTransferOffAndAbout()
        {
            var entryAssembly = typeof(OutlookClickToDial.CiscoXmlAuthenticate.LicenseManager.MainForm).Assembly;
            // Set before any form is built, so whatever reads these during construction sees the
            // licence manager's assembly.
            Components.Activation.BusinessLogic.AppInformation.Assembly = entryAssembly;
            Components.AppInformation.EntryAssembly = entryAssembly;

            // On the one thread that shows the tests' windows.
            Ui.Run(() =>
            {
                using (var form = new OutlookClickToDial.CiscoXmlAuthenticate.LicenseManager.MainForm())
                {
                    form.Show();
                    // The wizard field is private, so reflection reads it; if the field were
                    // renamed GetField would return null and the test would fail with a null
                    // reference.
                    var wizard = (ActivationWizard)typeof(OutlookClickToDial.CiscoXmlAuthenticate.LicenseManager.MainForm)
                        .GetField("activationWizard", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
                    var product = wizard.ActivationService.ActivationProduct;

                    Assert.Equal("CXAUT", product.ProductID);
                    Assert.False(product.IsActivated);
                    // The text depends on the days left on this machine, e.g. 12 days gives "TRIAL
                    // - 12 DAYS REMAINING" and 0 gives "TRIAL EXPIRED".
                    Assert.Equal(product.DaysRemaining > 0 ? "TRIAL - " + product.DaysRemaining + " DAYS REMAINING" : "TRIAL EXPIRED",
                        Find<TextBox>(form, "activationCodeTextBox").Text);
                    Assert.True(Find<Button>(form, "activateServerLicenseButton").Enabled);
                    Assert.False(Find<Button>(form, "transferServerLicenseButton").Enabled);
                }

                using (var about = new AboutDialog(null) { ShowCheckForUpdate = true })
                {
                    about.Show();
                    Assert.Equal(Components.AppInformation.ProductName, about.ProductName);
                    Assert.Equal(Components.AppInformation.Version.ToString(), about.ProductVersion);
                    Assert.False(Find<Button>(about, "activateButton").Visible);
                    Assert.Equal("http://www.vendor.example", Find<Control>(about, "websiteExtendedLinkLabel").Text);
                }
            });
        }

        [Fact]
        public void WizardChoicesLeadToTheirPages()
        {
            var productID = "T" + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant();
            Ui.Run(() =>
            {
                using (var wizard = new ActivationWizard())
                {
                    wizard.ActivationService.Initialize(productID, "Test Product");
                    using (var form = new WizardForm(wizard))
                    {
                        form.Show();
                        var next = Find<Button>(form, "nextButton");
                        var back = Find<Button>(form, "backButton");
                        // Takes the type name of the page panel's first child, which is the page
                        // on show.
                        Func<string> page = () => Find<Panel>(form, "pagePanel").Controls[0].GetType().Name;
                        Action<string> choose = name => Find<RadioButton>(form, name).Checked = true;

                        // A product ID unknown to the store starts a fresh 30-day trial.
                        Assert.Equal("30 days remaining", Find<Label>(form, "daysRemainingLabel").Text);
                        Assert.False(back.Enabled);

                        choose("extendTrialRadioButton");
                        next.PerformClick();
                        Assert.Equal("EnterCodePage", page());
                        Assert.Equal(wizard.ActivationService.ActivationProduct.RequestCode, Find<TextBox>(form, "requestCodeTextBox").Text);
                        Assert.Equal("Trial &Extension Code:", Find<Label>(form, "codeLabel").Text);

                        back.PerformClick();
                        Assert.Equal("WelcomePage", page());
                        choose("purchaseInternetRadioButton");
                        next.PerformClick();
                        Assert.Equal("&Activation Code:", Find<Label>(form, "codeLabel").Text);

                        back.PerformClick();
                        choose("trialRadioButton");
                        next.PerformClick();
                        // Going on with the trial choice closes the wizard with Cancel instead of
                        // moving to another page.
                        Assert.Equal(DialogResult.Cancel, form.DialogResult);
                    }

                    using (var form = new WizardForm(wizard))
                    {
                        // Called before Show so the form opens on the transfer page, where Back is
                        // off.
                        form.ShowTransferActivationPage();
                        form.Show();
                        Assert.Equal("TransferActivationPage", Find<Panel>(form, "pagePanel").Controls[0].GetType().Name);
                        Assert.False(Find<Button>(form, "backButton").Enabled);
                    }
                }

                // Runs after the wizard is disposed and removes the product element this test
                // created in the shared store.
                ActivationBusinessLogicTests.EditStore(productID, node => node.ParentNode.RemoveChild(node));

                using (var licenseAgreement = new LicenseAgreementForm())
                {
                    licenseAgreement.Show();
                    Assert.StartsWith("LICENSE AGREEMENT", Find<TextBox>(licenseAgreement, "licenseAgreementTextBox").Text);
                }
            });
        }
    }
}
