/*
 * Maps two kinds of presence input to the client Status: a numeric availability value through a
 * fixed table, and an agent's state through its Presence enum.
 */
using System;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Status = Solsaren.Jalvatra.Client.Generic.Status;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    public static class StatusConverter
    {
        /// <summary>
        /// Only the listed values map to a specific status; 18000 and any unlisted value give
        /// Unknown.
        /// </summary>
        public static Status GetStatus(long availabilityValue)
        {
            switch (availabilityValue)
            {
                case 3500:
                    return Status.Available;
                case 6500:
                    return Status.Busy;
                case 9500:
                    return Status.DND;
                case 18000:
                    return Status.Unknown;
                case 12500:
                    return Status.BRB;
                case 15500:
                    return Status.Away;
                default:
                    return Status.Unknown;
            }
        }

        /// <summary>
        /// CsPresenceState is used unless showAgentUccPresence is true, which switches to
        /// PresenceState. Presence values other than the four listed give Unknown.
        /// </summary>
        public static Status GetStatus(IAgent agent, bool showAgentUccPresence)
        {
            var csPresence = agent.CsPresenceState;

            if (showAgentUccPresence)
            {
                csPresence = agent.PresenceState;
            }


            switch (csPresence)
            {
                case Presence.Available:
                    return Status.Available;
                case Presence.DoNotDisturb:
                    return Status.DND;
                case Presence.Busy:
                    return Status.Busy;
                case Presence.Away:
                    return Status.Away;
                default:
                    return Status.Unknown;
            }
        }
    }
}
