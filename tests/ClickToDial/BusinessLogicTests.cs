/*
 * PhoneFixture runs one CiscoPhoneStandIn for the test class, with phone and CME credentials, MAC,
 * extension 2001 and two ports. Every command it receives lands in its Received list, which the
 * tests search. A theory feeds rule sets and numbers to PhoneNumberNormalizer. The other tests
 * dial through IPPhone directly or after a CallServer MAC lookup, press keys and read device data,
 * and check refusals for bad input or credentials.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using Stubs.CiscoPhone;
using TELTANOR.OutlookClickToDial.BusinessLogic;
using Xunit;

namespace TELTANOR.Tests.ClickToDial
{
    /// <summary>One stand-in phone + CME for the class: port 80 (CME hands out the phone's address, which means port 80) and a free port.</summary>
    public sealed class PhoneFixture : IDisposable
    {
        /// <summary>
        /// The field initialiser runs before the constructor, so the port is ready for the phone
        /// below.
        /// </summary>
        public readonly int Port = ExchangeConnector.ConnectorServers.FreePort();
        public readonly CiscoPhoneStandIn Phone;

        public PhoneFixture()
        {
            // Arguments: phone username and password, MAC, CME username and password, extension
            // 2001, then the two ports it listens on.
            Phone = new CiscoPhoneStandIn("phone", "secret", "00:11:AA:BB:CC:DD", "cme", "cmesecret", 2001, 80, Port);
        }

        public void Dispose() => Phone.Dispose();
    }

    [Collection("Machine state")]
    public class BusinessLogicTests
    {
        readonly PhoneFixture fixture;

        public BusinessLogicTests(PhoneFixture fixture)
        {
            this.fixture = fixture;
        }

        [Theory]
        // US rules: outbound 9, international 011, country 1, trunk 1, home area 212.
        [InlineData(false, "9", "011", "1", "1", "212", "", false, false, "+1 (212) 555-0100", "95550100")]
        [InlineData(false, "9", "011", "1", "1", "212", "", false, false, "+1 503 555 0100", "915035550100")]
        [InlineData(false, "9", "011", "1", "1", "212", "", false, false, "+44 20 7123 4567", "9011442071234567")]
        [InlineData(false, "9", "011", "1", "1", "212", "", false, false, "212-555-0100", "95550100")]
        [InlineData(false, "9", "011", "1", "1", "212", "", false, false, "503 555 0100", "915035550100")]
        [InlineData(false, "9", "011", "1", "1", "212", "", false, false, "1 503 555 0100", "915035550100")]
        [InlineData(false, "9", "011", "1", "1", "212", null, false, false, "+1 503 555 0100", "915035550100")]
        [InlineData(false, "9", "011", "1", "1", "212", "", false, true, "+1 212 555 0100", "92125550100")]
        [InlineData(false, "9", "011", "1", "1", "212", "", false, true, "212 555 0100", "92125550100")]
        [InlineData(false, "9", "011", "1", "1", "212", "800", false, false, "+1 800 555 0100", "98005550100")]
        [InlineData(false, "", "00", "44", "0", "20", "", false, false, "+44 20 7123 4567", "71234567")]
        [InlineData(false, "", "00", "44", "0", "20", "", false, false, "+44 161 496 0000", "01614960000")]
        [InlineData(false, "", "", "", "", "212", "", false, false, "2125550100", "5550100")]
        [InlineData(true, "9", "011", "1", "1", "212", "", false, false, "+44 20 7123 4567", "+442071234567")]
        // Nothing saved yet: no country code, so a plus number is dialled as international.
        [InlineData(false, "9", "011", null, null, null, null, false, false, "+1 212 555 0100", "901112125550100")]
        public void NormaliserAppliesDialingRules(bool e164, string outbound, string international, string country, string trunk, string areas,
                                                  string special, bool prependCountry, bool prependArea, string number, string expected)
        {
            // Area codes arrive ';'-joined, and a null row stays null. With US rules and home area
            // 212, "+1 (212) 555-0100" becomes 9 + 5550100. "+1 503…" becomes 9 + trunk 1 +
            // 5035550100. "+44…" becomes 9 + 011 + 442071234567.
            var normalizer = new PhoneNumberNormalizer(e164, outbound, international, country, trunk, areas?.Split(';'), special, prependCountry, prependArea);
            Assert.Equal(expected, normalizer.NormalizeNumber(number));
        }

        [Fact]
        public void DialsDirectlyAndThroughCme()
        {
            var normalizer = new PhoneNumberNormalizer(false, "9", "011", "1", "1", new[] { "212" }, null, false, false);

            // A direct connection to the phone's host and port.
            var direct = new IPPhone("127.0.0.1:" + fixture.Port, "phone", "secret");
            Assert.True(direct.Dial(normalizer.NormalizeNumber("+1 (212) 555-0100"), null));

            // No port is given, so the lookup goes to port 80. The MAC is passed in the dotted
            // form, and the lookup answers with the loopback address.
            IPAddress address = new CallServer("127.0.0.1", "cme", "cmesecret").FindIPPhoneIPAddress("0011.aabb.ccdd");
            Assert.Equal(IPAddress.Loopback, address);
            // The second argument 2 presses line key 2 before dialling, as the "Key:Line2"
            // followed by the dial command shows.
            Assert.True(new IPPhone(address.ToString(), "phone", "secret").Dial(normalizer.NormalizeNumber("+44 20 7123 4567"), 2));

            // Received is shared by every test in the class, so the asserts search it rather than
            // compare it whole.
            var received = fixture.Phone.Received;
            Assert.Contains("Dial:95550100", received);
            Assert.Contains("CME DEVICE 0011.aabb.ccdd", received);
            Assert.Equal(new[] { "Key:Line2", "Dial:9011442071234567" }, received.SkipWhile(c => c != "Key:Line2").Take(2));
        }

        [Fact]
        public void PhoneRingsAndReportsFailures()
        {
            var phone = new IPPhone("127.0.0.1:" + fixture.Port, "phone", "secret");
            phone.Ring("Classic1.raw");
            Assert.Contains("Ring:Classic1.raw", fixture.Phone.Received);

            Assert.False(phone.Dial("555 0100", null)); // not normalised: the phone answers Failure
            // A wrong password surfaces as PhoneCommunicationException with this message rather
            // than a false return.
            var refused = Assert.Throws<PhoneCommunicationException>(() => new IPPhone("127.0.0.1:" + fixture.Port, "phone", "wrong").Ring("Classic1.raw"));
            Assert.Equal("Failed to connect to the IP phone.", refused.Message);
            // An unknown MAC yields null, while wrong CME credentials throw.
            Assert.Null(new CallServer("127.0.0.1:" + fixture.Port, "cme", "cmesecret").FindIPPhoneIPAddress("001122334455"));
            Assert.Throws<PhoneCommunicationException>(() => new CallServer("127.0.0.1:" + fixture.Port, "cme", "wrong").FindIPPhoneIPAddress("0011AABBCCDD"));
        }

        [Fact]
        public void PhoneKeysDisplayAndInformation()
        {
            var phone = new IPPhone("127.0.0.1:" + fixture.Port, "phone", "secret");
            phone.PressLineKey(3);
            phone.ActivateDisplay(IPPhoneDisplayState.Off, 60);
            phone.DisplayStatusText("Call", "From", "A&B");
            Assert.True(phone.ExecuteUrl("http://127.0.0.1/service"));
            phone.ClearText();
            var received = fixture.Phone.Received;
            // The status lines are joined with '|' and "A&B" arrives unchanged; ClearText is
            // recorded as "Init:Services".
            Assert.Equal(new[] { "Key:Line3", "Display:Off:60", "Text:Call|From|A&B", "http://127.0.0.1/service", "Init:Services" },
                         received.SkipWhile(c => c != "Key:Line3").Take(5));
            Assert.True(phone.ExecuteUrl("http://127.0.0.1/service?name=a&number=2001"));
            Assert.Contains("http://127.0.0.1/service?name=a&number=2001", fixture.Phone.Received);

            Assert.Equal("0011AABBCCDD", phone.GetDeviceInformation().MacAddress);
            Assert.Equal(2001, phone.GetDeviceInformation().PhoneDN);
            Assert.Equal(320, phone.GetDeviceCapabilities().DisplayWidth);
            using (var screenshot = phone.GetScreenshot())
                Assert.Equal((int)'B', screenshot.ReadByte()); // BMP

            var cme = new CallServer("127.0.0.1:" + fixture.Port, "cme", "cmesecret");
            Assert.Contains("<ISNumber>2001</ISNumber>", cme.GetExtensionNumber(null));
            Assert.Contains("ISGlobal", cme.GetSystemConfiguration());
            Assert.Contains("0011AABBCCDD", cme.ExecuteCommand("show ephone"));
        }
    }
}
