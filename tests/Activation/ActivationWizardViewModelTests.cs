/*
 * Each test starts from a fresh trial: the constructor detaches the stored product node and
 * re-initialises the activation service with this test assembly. The tests then check two things.
 * The welcome page must offer the trial with every day left. The activation, extension and
 * transfer pages must refuse empty or invented codes with their exact messages, and leave the
 * product unactivated.
 */
using System.Threading.Tasks;
using TELTANOR.Components.Activation.Windows;
using TELTANOR.Components.Activation.Windows.ViewModels;
using Xunit;

namespace TELTANOR.Tests.Activation
{
    /// <summary>
    /// The WPF wizard's (008) view models on a fresh trial; they reach no WPF type, so they run under Mono.
    /// </summary>
    [Collection("Machine state")]
    public class ActivationWizardViewModelTests
    {
        public ActivationWizardViewModelTests()
        {
            // The callback receives the product node and removes it from its parent, so no earlier
            // activation state survives into the test.
            ActivationTests.EditStore(product => product.ParentNode.RemoveChild(product));
            // Asserting here makes every test fail at construction if initialisation does not
            // succeed.
            Assert.True(ActivationWizard.Current.ActivationService.Initialize(typeof(ActivationWizardViewModelTests).Assembly));
        }

        [Fact]
        public void Welcome_OnFreshTrial_OffersTheTrial()
        {
            var welcome = new WelcomeViewModel();
            Assert.True(welcome.Trial && welcome.IsTrialEnabled && !welcome.IsExpired && !welcome.Purchase);
            // No trial days are used yet, so the remaining days equal the full period.
            Assert.Equal(welcome.TrialPeriodDays, welcome.DaysRemaining);
        }

        [Fact]
        public async Task Pages_RefuseEmptyAndMadeUpCodes()
        {
            var activate = new EnterActivationCodeViewModel();
            Assert.Equal("You must enter the activation code.", await activate.Activate());
            activate.ActivationCode = "TSTAA-12345-67890-12345-67890";
            Assert.StartsWith("The activation code entered is not a valid", await activate.Activate());

            var extend = new EnterTrialExtensionCodeViewModel { TrialExtensionCode = "TSTAA-12345-67890-12345-67890" };
            Assert.Equal("The trial extension code entered is invalid.", extend.ExtendTrial());

            var transfer = new TransferActivationViewModel { Email = "a@b.example", Password = "pw" };
            Assert.StartsWith("The license you are attempting to transfer is not valid.", await transfer.TransferActivation());

            // None of the three refused attempts may have activated the product.
            Assert.False(ActivationWizard.Current.ActivationService.ActivationProduct.IsActivated);
        }
    }
}
