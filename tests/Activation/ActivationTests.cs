/*
 * Exercises the activation service's trial and activation checks against the computer-wide store
 * file, with no reachable licence server. Each test starts with this product's entry removed from
 * the store, runs Initialize on a service built for this test assembly, then changes stored dates
 * or codes and saves. A second service then reads the same store, and the test checks whether it
 * accepts the run. The tests share machine state, so the collection keeps them from running in
 * parallel.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using TELTANOR.Components.Activation;
using Xunit;

[assembly: AssemblyProductCode("TSTAA")]

namespace TELTANOR.Tests.Activation
{
    /// <summary>
    /// TELTANOR.Components.Activation (006) through its ActivationService, on the computer's store; the licence server is unreachable.
    /// </summary>
    [Collection("Machine state")]
    public class ActivationTests : IDisposable
    {
        /// <summary>
        /// The store is shared by every service on this computer, so a test's saved state is what
        /// the next service reads.
        /// </summary>
        static readonly string storePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Vendor", "Activation.xml");
        const string MadeUpCode = "TSTAA-12345-67890-12345-67890";
        readonly ActivationService service = new ActivationService();

        public ActivationTests()
        {
            // Removing the TSTAA element makes each test a first run; without it, a trial left by
            // an earlier test would carry over.
            EditStore(product => product.ParentNode.RemoveChild(product));
        }

        public void Dispose() => service.Dispose();

        /// <summary>
        /// Initialize is given this test assembly, whose AssemblyProductCode is TSTAA, the same id
        /// as the product element the tests edit.
        /// </summary>
        bool Run(ActivationService activationService) => activationService.Initialize(typeof(ActivationTests).Assembly);

        bool Rerun()
        {
            using (var again = new ActivationService())
            {
                var result = Run(again);
                // A fresh service reads only the store, so its answer must agree with whether
                // trial days remain.
                Assert.Equal(result, again.ActivationProduct.DaysRemaining > 0);
                return result;
            }
        }

        internal static void EditStore(Action<XmlElement> edit)
        {
            // With no store file yet there is nothing to edit, and the edit is skipped.
            if (!File.Exists(storePath))
                return;
            var doc = new XmlDocument();
            doc.Load(storePath);
            if (doc.DocumentElement.SelectSingleNode("product[@id='TSTAA']") is XmlElement product)
            {
                edit(product);
                // Clears attributes such as read-only, because saving over a read-only file would
                // throw.
                File.SetAttributes(storePath, FileAttributes.Normal);
                doc.Save(storePath);
            }
        }

        [Fact]
        public void FreshStore_GivesTrial_AndRunsAgainTheSameDay()
        {
            Assert.True(Run(service));
            // A fresh store gives a 30-day trial.
            Assert.Equal(30, service.ActivationProduct.DaysRemaining);
            Assert.False(service.ActivationProduct.IsActivated);
            Assert.StartsWith("TSTAA-", service.ActivationProduct.RequestCode);
            Assert.True(Rerun());
        }

        [Fact]
        public async Task ExpiredTrial_IsRefused()
        {
            Run(service);
            // A trial started 31 days ago lies past the 30-day trial.
            service.ActivationProduct.TrialStartDate = DateTime.UtcNow.AddDays(-31);
            service.Save();
            Assert.False(Rerun());
            Assert.False(await service.IsTrialValid());
        }

        [Theory]
        [InlineData("trialStartDate")]
        [InlineData("dateLastRun")]
        public void TamperedStore_IsRefused(string attribute)
        {
            Run(service);
            // Overwrites the attribute with other Base64 data, so it no longer holds the value the
            // service wrote.
            EditStore(product => product.SetAttribute(attribute, Convert.ToBase64String(new byte[8])));
            Assert.False(Rerun());
            // the store is saved again as expired, so the next run stays refused
            Assert.False(Rerun());
        }

        [Fact]
        public void RolledBackClock_IsRefused()
        {
            Run(service);
            // A last run two days ahead of today looks like a clock that was set back.
            service.ActivationProduct.DateLastRun = DateTime.UtcNow.Date.AddDays(2);
            service.Save();
            Assert.False(Rerun());
        }

        [Fact]
        public async Task MadeUpCodes_AreRefused_WithoutReachingTheServer()
        {
            Run(service);
            // All four calls must fail and leave the trial untouched: no code is stored and 30
            // days remain.
            Assert.Equal(ActivationValidationResult.Invalid, await service.Activate(MadeUpCode));
            Assert.False(service.ExtendTrial(MadeUpCode));
            Assert.Equal(LicenseTransferResult.Invalid, await service.TransferActivation("a@b.example", "pw"));
            Assert.False(await service.CompleteActivationTransfer("a@b.example", "pw"));
            Assert.Null(service.ActivationProduct.ActivationCode);
            Assert.Equal(30, service.ActivationProduct.DaysRemaining);
        }

        [Fact]
        public async Task StoredCodeNotOfThisComputer_IsNotActivated()
        {
            Run(service);
            // A stored code with a fresh validation date must still not count as activated when
            // the store is read again.
            service.ActivationProduct.ActivationCode = MadeUpCode;
            service.ActivationProduct.LastValidationDate = DateTime.UtcNow;
            service.Save();
            using (var again = new ActivationService())
            {
                Run(again);
                Assert.False(again.ActivationProduct.IsActivated);
                Assert.Equal(ActivationValidationResult.Invalid, await again.ActivationProduct.ValidateActivationCode(MadeUpCode, false));
            }
        }

        [Fact]
        public async Task TrialCheck_WithUnreachableServer_IsRefused()
        {
            Assert.True(Run(service));
            // Initialize accepts the trial offline, but IsTrialValid returns false when the server
            // can't be reached.
            Assert.False(await service.IsTrialValid());
        }
    }
}
