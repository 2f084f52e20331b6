/*
 * Drives the custom-sender transport agents the way Exchange transport does. Each test builds a
 * MailItem from raw MIME text or an example file and raises the categorized or submitted event
 * through an agent made by its factory. It then checks the envelope and header sender, the
 * rewritten MIME and the process-wide licensed and excluded user collections. The constructor and
 * Dispose clear those collections so every test starts with no seats and no exclusions. Reading
 * Root runs FindRoot, which also runs the directory start script, so the script has run before any
 * example file is opened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using TELTANOR.Components.Activation.BusinessLogic;
using TELTANOR.ExchangeCustomSender.BusinessLogic;
using TELTANOR.ExchangeCustomSender.ExchangeAgent;
using Xunit;

namespace TELTANOR.Tests.CustomSender
{
    /// <summary>
    /// The transport agents of 019 as Exchange transport runs them, against the slapd directory stand-in on
    /// 127.0.0.1:389 (the agents look the directory up at LDAP://localhost).
    /// </summary>
    [Collection("Machine state")]
    public class AgentTests : IDisposable
    {
        static readonly string Root = FindRoot();

        /// <summary>
        /// Walks up from the test binaries' folder to the first folder that holds stubs, then runs
        /// the LDAP start script with port 389; a nonzero exit fails the assertion inside the
        /// static initializer.
        /// </summary>
        static string FindRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var slapd = Process.Start(new ProcessStartInfo("bash", $"\"{Path.Combine(root, "stubs", "ldap", "start.sh")}\" 389") { UseShellExecute = false });
            slapd.WaitForExit();
            Assert.Equal(0, slapd.ExitCode);
            return root;
        }

        /// <summary>
        /// The user collections are singletons shared by every test in the process, so each test
        /// clears them before it runs.
        /// </summary>
        public AgentTests()
        {
            LicensedUserCollection.Current.Clear();
            ExcludedUserCollection.Current.Clear();
        }

        public void Dispose()
        {
            LicensedUserCollection.Current.Clear();
            // The emptied list is saved so the seats a test took are not what the collection keeps
            // afterwards.
            LicensedUserCollection.Current.SaveChanges();
            ExcludedUserCollection.Current.Clear();
        }

        static MailItem Mail(string from, string subject, string extraHeaders = "")
        {
            // The extra headers must each end in \r\n; the \r\n after them is the blank line that
            // closes the header block. The Message-ID is new on each call.
            string mime = $"From: {from}\r\nTo: bob@example.com\r\nSubject: {subject}\r\nMessage-ID: <{Guid.NewGuid():N}@example.com>\r\n{extraHeaders}\r\nBody\r\n";
            return new MailItem(new MemoryStream(Encoding.UTF8.GetBytes(mime)));
        }

        static MailItem Example(string name)
        {
            // The file stream is closed as soon as the MailItem constructor returns.
            using (var stream = File.OpenRead(Path.Combine(Root, "examples", "ExchangeTransport", "messages", name)))
                return new MailItem(stream);
        }

        static MailItem Categorize(MailItem mailItem)
        {
            // A fresh agent and SmtpServer are made on every call; the event changes the item in
            // place, and the same item is returned for chaining.
            new CustomSenderAgentFactory().CreateAgent(new SmtpServer()).RaiseCategorizedMessage(mailItem);
            return mailItem;
        }

        static string ReadMime(MailItem mailItem)
        {
            using (var reader = new StreamReader(mailItem.GetMimeReadStream()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void OwnAliasFromHeaderSubjectTagOrMeetingBecomesTheSender()
        {
            // The forcing header changes both the envelope sender and the From header of the
            // message.
            var byHeader = Categorize(Mail("alice@example.com", "Quote", "X-TELTANOR-ForceFromAddress: a.archer@example.com\r\n"));
            Assert.Equal("a.archer@example.com", byHeader.FromAddress.ToString());
            Assert.Equal("a.archer@example.com", byHeader.Message.From.SmtpAddress);

            var bySubject = Categorize(Mail("alice@example.com", "[FROM: a.archer@example.com] Quote"));
            Assert.Equal("a.archer@example.com", bySubject.FromAddress.ToString());
            // The subject tag is taken out; Trim allows for the space left after it.
            Assert.Equal("Quote", bySubject.Message.Subject.Trim());

            var meeting = Categorize(Example("5-meeting.eml"));
            // The calendar part is base64, so the MIME is cut at blank lines and each block is
            // decoded. Blocks that are not base64 become "" through the FormatException, and
            // Single needs exactly one block that decodes to a VCALENDAR.
            string calendar = ReadMime(meeting).Split(new[] { "\r\n\r\n" }, StringSplitOptions.None)
                .Select(block => { try { return Encoding.UTF8.GetString(Convert.FromBase64String(block)); } catch (FormatException) { return ""; } })
                .Single(text => text.StartsWith("BEGIN:VCALENDAR"));
            Assert.Contains("ORGANIZER;CN=Alice Archer:MAILTO:a.archer@example.com\r\n", calendar);

            // One seat, under the user's default address, for all three.
            Assert.Equal(new[] { "alice@example.com" }, LicensedUserCollection.Current.Select(u => u.EmailAddress));
        }

        [Fact]
        public void AddressOfSomeoneElseLeavesTheSender()
        {
            // A sender outside the owner's addresses keeps its own address even with a tag, and no
            // seat is taken.
            var mailItem = Categorize(Mail("carol@partner.example.net", "[FROM: a.archer@example.com] Hi"));
            Assert.Equal("carol@partner.example.net", mailItem.FromAddress.ToString());
            Assert.Empty(LicensedUserCollection.Current);

            // Only SMTP proxy addresses count as the owner's (Alice also has SIP and EUM ones).
            Assert.Equal(new[] { "a.archer@example.com", "alice@example.com" }, ExchangeAddressResolver.GetSmtpAddresses("alice@example.com"));
        }

        [Fact]
        public void NoSeatForExcludedUsersNorOnceTrialSeatsOrTrialRunOut()
        {
            // The excluded entry is mixed case but still matches the lowercase sender, so the
            // alias is not applied.
            ExcludedUserCollection.Current.Add(new User { EmailAddress = "Alice@Example.com" });
            Assert.Equal("alice@example.com", Categorize(Mail("alice@example.com", "[FROM: a.archer@example.com] Hi")).FromAddress.ToString());
            ExcludedUserCollection.Current.Clear();

            // Once ten auto-assigned seats are held, the tag is ignored and the sender stays as it
            // was.
            for (int i = 0; i < 10; i++)
                LicensedUserCollection.Current.Add(new User { EmailAddress = $"user{i}@example.com", IsAutoUser = true });
            Assert.Equal("alice@example.com", Categorize(Mail("alice@example.com", "[FROM: a.archer@example.com] Hi")).FromAddress.ToString());
            LicensedUserCollection.Current.Clear();

            var activation = new ActivationService();
            activation.Initialize(typeof(CustomSenderAgent).Assembly);
            // A trial that started 30 days back is saved to the store, and the test expects it to
            // count as run out: no rewrite and no seat.
            activation.ActivationProduct.TrialStartDate = DateTime.UtcNow.Date.AddDays(-30);
            activation.Save();
            try
            {
                Assert.Equal("alice@example.com", Categorize(Mail("alice@example.com", "[FROM: a.archer@example.com] Hi")).FromAddress.ToString());
                Assert.Empty(LicensedUserCollection.Current);
            }
            finally
            {
                activation.Dispose();
                // The finally removes the EXCSA product entry from the activation store so that
                // later runs begin a fresh trial. The attributes are reset first so that Save can
                // overwrite the file.
                string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brightline Labs", "Activation.xml");
                var doc = new XmlDocument();
                File.SetAttributes(store, FileAttributes.Normal);
                doc.Load(store);
                var node = doc.DocumentElement.SelectSingleNode("product[@id='EXCSA']");
                node.ParentNode.RemoveChild(node);
                doc.Save(store);
            }
        }

        [Fact]
        public void OutOfOfficeReplyGoesOutFromTheAddressTheOriginalWasSentTo()
        {
            RoutingAgent outOfOffice = new OutOfOfficeRoutingAgentFactory().CreateAgent(new SmtpServer());
            // The same agent instance sees the original message first; the reply is only tagged
            // with the address that message was sent to after the original has been submitted.
            outOfOffice.RaiseSubmittedMessage(Example("3-original.eml"));

            var reply = Example("4-out-of-office.eml");
            outOfOffice.RaiseSubmittedMessage(reply);
            Assert.Equal("a.archer@example.com", reply.Message.RootPart.Headers.FindFirst("X-TELTANOR-ForceFromAddress").Value);

            // Categorizing then turns the header the routing agent added into the real sender.
            Assert.Equal("a.archer@example.com", Categorize(reply).Message.From.SmtpAddress);
        }
    }
}
