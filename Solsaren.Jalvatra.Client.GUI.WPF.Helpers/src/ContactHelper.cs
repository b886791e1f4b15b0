/*
 * Builds a SipUri from free-form contact input by choosing a tel: or sip: scheme, and turns SIP
 * addresses whose user part is a plus-prefixed number into bare number strings. StringToSip keeps
 * input that already has a scheme and otherwise tests phone-number patterns before the '@' check.
 * ParseSipAddress and StripSipAddress share the same test and differ only in whether the sip:
 * prefix is rewritten to tel:.
 */
using System;
using System.Text.RegularExpressions;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers
{
    public static class ContactHelper
    {
        public static SipUri StringToSip(string str)
        {
            var sipAddress = str;

            // The prefix check ignores case, so "SIP:alice@host" is passed through unchanged
            // instead of getting a second scheme.
            if (sipAddress.StartsWith("sip:", StringComparison.CurrentCultureIgnoreCase) || sipAddress.StartsWith("tel:", StringComparison.CurrentCultureIgnoreCase))
            {
                return new SipUri(sipAddress);
            }

            // Matches dialable numbers of two or more characters that end in a digit, such as "+1
            // (555) 123-4567" or "1234", which become tel: URIs.
            if (Regex.IsMatch(str, @"^\+?(\d[\d-. ]+)?(\([\d-. ]+\))?[f\d-. ]+\d$"))
            {
                sipAddress = $"tel:{sipAddress}"; // tel protocol
            }
            else if (str.Contains('@'))
            {
                sipAddress = $"sip:{sipAddress}"; // sip protocol
            }
            else if (Regex.IsMatch(str, @"^(?:([\*|#]?[1-9]\d{0,7})|([1-9]\d{0,8}))$"))
            {
                sipAddress = $"tel:{sipAddress}"; // tel protocol
            }
            else
            {
                sipAddress = $"sip:{sipAddress}"; // sip protocol
            }

            return new SipUri(sipAddress);

        }


        public static string ParseSipAddress(string sipAddress)
        {
            // Input without '@' is returned unchanged.
            if (sipAddress.Contains("@"))
            {
                var subString = sipAddress.Substring(0, sipAddress.IndexOf("@"));
                // The user part qualifies only in the form "sip:+digits", because only "sip:+" is
                // removed before parsing. "sip:+4612345@host" gives "tel:+4612345", while
                // "sip:4612345@host" fails the parse and is returned whole, as is a number too
                // long for a long.
                if (long.TryParse(subString.Replace("sip:+", string.Empty), out _))
                {
                    return subString.Replace("sip:", "tel:");
                }
            }
            return sipAddress;
        }

        public static string StripSipAddress(string sipAddress)
        {
            if (sipAddress.Contains("@"))
            {
                // Same test as ParseSipAddress, but the user part keeps its sip: prefix. For
                // example, "sip:+4612345@host" gives "sip:+4612345".
                var subString = sipAddress.Substring(0, sipAddress.IndexOf("@"));
                if (long.TryParse(subString.Replace("sip:+", string.Empty), out _))
                {
                    return subString;
                }
            }
            return sipAddress;
        }
    }

}
