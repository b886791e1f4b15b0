using System;

namespace Solsaren.Jalvatra.Generic
{
    /// <summary>
    /// A contact address with its scheme, "sip:" for a person and "tel:" for a phone number. The
    /// address is kept as given; the friendly and phone forms are derived from it.
    /// </summary>
    public class SipUri
    {
        private const string SipScheme = "sip:";
        private const string TelScheme = "tel:";

        public SipUri(string sipAddress)
        {
            Uri = sipAddress;
        }

        /// <summary>
        /// The address as given, for example "sip:ada@example.com" or "tel:+4930123".
        /// </summary>
        public string Uri { get; }

        /// <summary>
        /// The address without its scheme, for example "ada@example.com"; an address without a
        /// known scheme is returned unchanged.
        /// </summary>
        public string FriendlyUri => StripScheme(Uri);

        /// <summary>
        /// The number of a "tel:" address, for example "+4930123"; empty for any other address.
        /// </summary>
        public string PhoneUri => Uri != null && Uri.StartsWith(TelScheme, StringComparison.OrdinalIgnoreCase) ? Uri.Substring(TelScheme.Length) : string.Empty;

        /// <summary>
        /// The address as given, so a SipUri can be dialled and shown as text.
        /// </summary>
        public override string ToString()
        {
            return Uri;
        }

        private static string StripScheme(string address)
        {
            if (address == null)
            {
                return null;
            }

            if (address.StartsWith(SipScheme, StringComparison.OrdinalIgnoreCase))
            {
                return address.Substring(SipScheme.Length);
            }

            if (address.StartsWith(TelScheme, StringComparison.OrdinalIgnoreCase))
            {
                return address.Substring(TelScheme.Length);
            }

            return address;
        }
    }
}
