using System;
using System.Linq;

namespace Solsaren.Jalvatra.Client.Generic.Helper
{
    /// <summary>
    /// Maps a client's activity token to an Activity. Case, spaces and hyphens do not count, so
    /// "on-the-phone" and "OnThePhone" give the same; a token not listed gives Unknown.
    /// </summary>
    public static class ActivityConverter
    {
        public static Activity GetActivity(string activityToken)
        {
            if (string.IsNullOrWhiteSpace(activityToken))
            {
                return Activity.Unknown;
            }

            var name = activityToken.Replace("-", string.Empty).Replace(" ", string.Empty);
            var match = Enum.GetNames(typeof(Activity)).FirstOrDefault(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));

            return match == null ? Activity.Unknown : (Activity)Enum.Parse(typeof(Activity), match);
        }
    }
}
