/*
 * Validates contact strings: IsSipAddress checks the shape of a sip:user@domain address, and
 * IsE164 checks that a tel: URI holds a number already in exact E.164 form. Both return false on
 * null, empty or unparsable input instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using PhoneNumbers;

namespace Solsaren.Jalvatra.Snapper.Helpers
{
    public class ValidationHelper
    {
        public static bool IsSipAddress(string sipUri)
        {
            if (string.IsNullOrEmpty(sipUri))
            {
                return false;
            }

            var sip = sipUri.ToLowerInvariant();

            try
            {
                var sipRegex =
                    new Regex(
                        @"^(sip:)[A-Za-z0-9\-_\.!~*'()]+@([\w-]+\.)+[\w-]{2,}$");

                if (sipRegex.IsMatch(sip))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public static bool IsE164(string sipUri)
        {
            if (string.IsNullOrEmpty(sipUri))
            {
                return false;
            }
            var sip = sipUri.ToLowerInvariant();
            if (sip.StartsWith("tel:"))
            {
                // With an empty default region, the parser accepts only numbers that start with
                // '+'.
                var tel = sip.Substring("tel:".Length);
                try
                {
                    var util = PhoneNumberUtil.GetInstance();
                    var number = util.Parse(tel, string.Empty);
                    // The result is true only if the E.164 formatting reproduces the text exactly.
                    // "tel:+46701234567" passes, while "tel:+46 70 123 45 67" fails because of the
                    // spaces.
                    return util.Format(number, PhoneNumberFormat.E164).Equals(tel);
                }
                catch
                {
                }
            }
            return false;
        }
    }
}
