/*
 * Pins down how the numpad turns typed text into a dialable address. ContactHelper.StringToSip
 * builds the SipUri from the text. NumpadWouldDial repeats the numpad's check: a sip: address must
 * pass IsSipAddress and anything else must pass IsE164. Further tests cover how ParseSipAddress,
 * StripSipAddress and SipUri present numeric SIP addresses and tel: addresses.
 */
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Helpers;
using Xunit;

namespace Snapper.Tests.Contracts
{
    /// <summary>
    /// The numpad turns the typed text into an address and dials it only when a sip: address is a
    /// SIP address and a tel: address an exact E.164 number.
    /// </summary>
    public class DialAddressTests
    {
        /// <summary>
        /// Mirrors the numpad's dial decision. The "sip:" check is case-sensitive, so every address
        /// without that exact prefix, tel: or TEL:, is judged as an E.164 number. For example, "+49
        /// 30 12345678" becomes "tel:+49 30 12345678", which fails IsE164 because of the spaces.
        /// </summary>
        private static bool NumpadWouldDial(string typed)
        {
            var address = ContactHelper.StringToSip(typed).ToString();
            return address.StartsWith("sip:") ? ValidationHelper.IsSipAddress(address) : ValidationHelper.IsE164(address);
        }

        /// <summary>
        /// Text with '@', or plain words, gets sip:. Text starting with '+' or a digit gets tel:
        /// with its spaces and brackets kept, and text that already has a prefix keeps it in its
        /// own case.
        /// </summary>
        [Theory]
        [InlineData("ada@example.com", "sip:ada@example.com")]
        [InlineData("+493012345678", "tel:+493012345678")]
        [InlineData("+1 (555) 123-4567", "tel:+1 (555) 123-4567")]
        [InlineData("TEL:+493012345678", "TEL:+493012345678")]
        [InlineData("2041", "tel:2041")]
        [InlineData("reception", "sip:reception")]
        [InlineData("agent7", "sip:agent7")]
        public void Typed_text_becomes_a_sip_or_tel_address(string typed, string expected)
        {
            Assert.Equal(expected, ContactHelper.StringToSip(typed).Uri);
        }

        [Theory]
        [InlineData("ada@example.com")]
        [InlineData("+493012345678")]
        public void A_sip_address_and_an_E164_number_are_dialled(string typed)
        {
            Assert.True(NumpadWouldDial(typed));
        }

        [Theory]
        [InlineData("+49 30 12345678")]
        [InlineData("030 12345678")]
        [InlineData("reception")]
        public void A_malformed_number_or_address_is_refused(string typed)
        {
            Assert.False(NumpadWouldDial(typed));
        }

        [Fact]
        public void A_numeric_sip_address_is_shown_as_its_number()
        {
            // ParseSipAddress turns a SIP address whose user part is a number into tel: with that
            // number. StripSipAddress keeps the sip: scheme and drops only the domain, and an
            // address with a named user part is returned as given.
            Assert.Equal("tel:+4930123", ContactHelper.ParseSipAddress("sip:+4930123@example.com"));
            Assert.Equal("sip:+4930123", ContactHelper.StripSipAddress("sip:+4930123@example.com"));
            Assert.Equal("sip:ada@example.com", ContactHelper.ParseSipAddress("sip:ada@example.com"));
        }

        [Fact]
        public void A_tel_address_has_a_phone_form_and_a_sip_address_none()
        {
            Assert.Equal("+4930123", new SipUri("tel:+4930123").PhoneUri);
            // PhoneUri is empty, not null, for a sip: address, and FriendlyUri drops the scheme.
            Assert.Equal(string.Empty, new SipUri("sip:ada@example.com").PhoneUri);
            Assert.Equal("ada@example.com", new SipUri("sip:ada@example.com").FriendlyUri);
        }
    }
}
