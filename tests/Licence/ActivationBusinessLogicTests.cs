/*
 * Drives the activation service against the shared activation XML store under the common
 * application data folder, giving each test a random product ID so tests leave one another's
 * entries alone. Start initializes the service and returns its product; a test changes dates and
 * saves, or edits the stored element directly, then starts again to see how the service reads the
 * store. Dispose removes the test's product element. The collection attribute keeps these tests
 * from running alongside other classes in the same collection.
 */
using System;
using System.IO;
using System.Xml;
using TELTANOR.Components.Activation.BusinessLogic;
using Xunit;

namespace TELTANOR.Tests.Licence
{
    /// <summary>
    /// TELTANOR.Components.Activation.BusinessLogic (007) against the machine's activation store, each test with a product ID of its own.
    /// No test enters or computes a valid activation or trial extension code.
    /// </summary>
    [Collection("Machine state")]
    public class ActivationBusinessLogicTests : IDisposable
    {
        internal static readonly string StorePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brightline Labs", "Activation.xml");

        /// <summary>
        /// "T" plus four upper-case hex digits, e.g. "T3F0A"; the request code checked below begins
        /// with this ID.
        /// </summary>
        private readonly string productID = "T" + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant();
        private readonly ActivationService service = new ActivationService();

        private ActivationProduct Start(bool expectValid = true)
        {
            // The tests expect false on the first start after the store was set back or altered,
            // and true otherwise.
            Assert.Equal(expectValid, service.Initialize(productID, "Test Product"));
            return service.ActivationProduct;
        }

        private void EditStore(Action<XmlElement> edit)
        {
            EditStore(productID, edit);
        }

        internal static void EditStore(string productID, Action<XmlElement> edit)
        {
            var doc = new XmlDocument();
            // Clearing the attributes lets a read-only store file be saved again.
            File.SetAttributes(StorePath, FileAttributes.Normal);
            doc.Load(StorePath);
            // The product ID is spliced into the XPath; the IDs used here hold only letters and
            // digits. With no matching element the file is still loaded and saved again unchanged.
            var node = (XmlElement)doc.DocumentElement.SelectSingleNode("product[@id='" + productID + "']");
            if (node != null)
            {
                edit(node);
            }
            doc.Save(StorePath);
        }

        public void Dispose()
        {
            service.Dispose();
            EditStore(node => node.ParentNode.RemoveChild(node));
        }

        [Fact]
        public void FreshStoreStartsTrialThatSurvivesRestart()
        {
            var product = Start();
            Assert.Equal(30, product.DaysRemaining);
            Assert.False(product.IsActivated);
            Assert.Matches("^" + productID + "(-[0-9]{5}){4}$", product.RequestCode);

            // A second start the same day is not taken for a clock set back.
            Assert.Equal(30, Start().DaysRemaining);
        }

        [Fact]
        public void TrialExpiresAfterThirtyDays()
        {
            // Thirty days before today's UTC date, so the next start finds the whole trial used
            // and reports 0 days.
            Start().TrialStartDate = DateTime.UtcNow.Date.AddDays(-30);
            service.Save();

            var product = Start();
            Assert.Equal(0, product.DaysRemaining);
            Assert.False(product.IsActivated);
        }

        [Fact]
        public void ClockSetBackEndsTrialForGood()
        {
            Start().DateLastRun = DateTime.UtcNow.Date.AddDays(2);
            service.Save();

            // The first start after the edit reports failure and zero days; the second starts
            // normally but stays at zero, so the ended trial is kept in the store.
            Assert.Equal(0, Start(false).DaysRemaining);
            Assert.Equal(0, Start().DaysRemaining);
        }

        [Fact]
        public void TamperedStoreEndsTrialForGood()
        {
            Start();
            EditStore(node => node.SetAttribute("trialStartDate", Convert.ToBase64String(Guid.NewGuid().ToByteArray())));

            Assert.Equal(0, Start(false).DaysRemaining);
            Assert.Equal(0, Start().DaysRemaining);
        }

        [Fact]
        public void LicenceServiceRefusesMadeUpCodesAndTransfers()
        {
            var product = Start();
            Assert.False(product.Activate(productID + "-12345-67890-12345-67890"));
            Assert.False(product.ExtendTrial(productID + "-11111-22222-33333-44444"));
            Assert.NotEqual(ActivationTransferResult.TransferSuccess, product.TransferActivation("user@example.org", "secret"));
            Assert.False(product.CompleteActivationTransfer("user@example.org", "secret"));

            product = Start();
            Assert.False(product.IsActivated);
            Assert.Null(product.ActivationCode);
            Assert.Equal(0, product.ExtensionCount);
            Assert.Equal(30, product.DaysRemaining);
        }
    }
}
