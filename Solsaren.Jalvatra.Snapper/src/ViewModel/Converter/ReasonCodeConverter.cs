/*
 * Builds the status and text shown for an agent in layers. The presence state sets both the Status
 * and a localized base text. A recognized activity token then replaces the text, a non-empty
 * reason code other than "reset" replaces it again, and a mobile device type appends a suffix.
 * Only the presence switch decides the Status.
 */
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Snapper.Model;
using System.Globalization;
using Solsaren.Jalvatra.Client.GUI.Components;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Presence = Solsaren.Jalvatra.Client.Interface.Ucc.Presence;

namespace Solsaren.Jalvatra.Snapper.ViewModel.Converter
{
    public static class ReasonCodeConverter
    {
        /// <summary>
        /// showAgentUccPresence chooses between the two presence fields of the agent. Each presence
        /// value is handled by one case, and any value not listed counts as offline.
        /// </summary>
        public static ReasonCode GetReasonCode(IAgent agent, bool showAgentUccPresence)
        {
            var presenceState = agent.CsPresenceState;

            if (showAgentUccPresence)
            {
                presenceState = agent.PresenceState;
            }

            Status status;
            string description = presenceState.ToString();

            // Every branch, including the default, sets both description and status, so status is
            // definitely assigned after the switch.
            switch (presenceState)
            {
                case Presence.Offline:
                    description = ResourceService.GetResource("LyncOffline", CultureInfo.CurrentUICulture);
                    status = Status.Offline;
                    break;
                case Presence.Available:
                    description = ResourceService.GetResource("LyncAvailable", CultureInfo.CurrentUICulture);
                    status = Status.Online;
                    break;
                // Away is shown as BeRightBack, and in-call, in-meeting and busy all map to Busy.
                // Only the text tells these three apart.
                case Presence.Away:
                    description = ResourceService.GetResource("LyncAway", CultureInfo.CurrentUICulture);
                    status = Status.BeRightBack;
                    break;
                case Presence.InACall:
                    description = Resources.Properties.Resources.ResourceManager.GetString("State_InCall");
                    status = Status.Busy;
                    break;
                case Presence.InAMeeting:
                    description = Resources.Properties.Resources.ResourceManager.GetString("State_InMeeting");
                    status = Status.Busy;
                    break;
                case Presence.Busy:
                    description = ResourceService.GetResource("LyncBusy", CultureInfo.CurrentUICulture);
                    status = Status.Busy;
                    break;
                case Presence.DoNotDisturb:
                    description = ResourceService.GetResource("LyncDoNotDisturb", CultureInfo.CurrentUICulture);
                    status = Status.DoNotDisturb;
                    break;
                default:
                    description = ResourceService.GetResource("LyncOffline", CultureInfo.CurrentUICulture);
                    status = Status.Offline;
                    break;
            }

            // Tokens are compared in lower case, so "On-The-Phone" matches. The variants in one
            // case give the same text, and an unknown token keeps the presence text. Status is
            // never changed here.
            if (!string.IsNullOrEmpty(agent.ActivityToken))
            {
                switch (agent.ActivityToken.ToLower())
                {
                    case "on-the-phone":
                    case "incall":
                    case "inacall":
                        description = Resources.Properties.Resources.ResourceManager.GetString("State_InCall");
                        break;
                    case "discharge":
                    case "discharg":
                        description = Resources.Properties.Resources.ResourceManager.GetString("State_WrapUp");
                        break;
                    case "off work":
                    case "offwork":
                        description = Resources.Properties.Resources.ResourceManager.GetString("State_OffWork");
                        break;
                    case "in-a-meeting":
                    case "inameeting":
                        description = Resources.Properties.Resources.ResourceManager.GetString("State_InMeeting");
                        break;
                    case "inactive":
                        description = Resources.Properties.Resources.ResourceManager.GetString("State_Inactive");
                        break;
                    case "in-a-conference":
                    case "inaconferencecall":
                        description = Resources.Properties.Resources.ResourceManager.GetString("State_InConference");
                        break;
                    case "presenting":
                        description = Resources.Properties.Resources.ResourceManager.GetString("State_Presenting");
                        break;
                }
            }

            // A reason code replaces every text chosen above, unless it is "reset" in any letter
            // case. In that case the presence or activity text stays.
            if (!string.IsNullOrEmpty(agent.ReasonCode) && agent.ReasonCode.ToLower() != "reset")
            {
                description = agent.ReasonCode;
            }

            // for mobile agent, we need to append mobile text to the above descriptions
            if (!string.IsNullOrEmpty(agent.DeviceType) && agent.DeviceType.ToLower() == "mobile")
            {
                // Example: presence Available, token "On-The-Phone", reason "Reset", device
                // "Mobile" gives the in-call text plus " - " plus the mobile text, with status
                // Online.
                description += " - " + Resources.Properties.Resources.ResourceManager.GetString("DeviceType_Mobile");
            }

            return new ReasonCode(description, status, 0);
        }
    }
}
