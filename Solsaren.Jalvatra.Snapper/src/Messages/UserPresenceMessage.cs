/*
 * Message reporting the local user's presence, carrying the sender, a Presence value, an integer
 * code and an activity token string.
 */
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Snapper.Messages
{
    public class UserPresenceMessage
    {
        #region Constructors

        public UserPresenceMessage(object sender, Presence presence, int code, string activityToken)
        {
            Sender = sender;
            Presence = presence;
            Code = code;
            ActivityToken = activityToken;
        }
        #endregion

        #region Properties
        
        public object Sender { get; }

        public Presence Presence { get; }

        public int Code { get; }

        public string ActivityToken { get; }

        #endregion
    }
}
