using System;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    /// <summary>
    /// Maps the states the contact centre sends for its calls and e-mails to the states of the call
    /// overview, whose tabs are Incoming, Waiting, Connected and Quality monitor.
    /// </summary>
    public static class SessionConverter
    {
        private const string QUALITYMONITORSKILL = "qualitymonitor";

        /// <summary>
        /// The state as the contact centre sends it, in any case; a text that names no state
        /// (e.g. "disconnected") is UnInitialized.
        /// </summary>
        public static SessionState GetSessionState(string state)
        {
            return System.Enum.TryParse(state, true, out SessionState sessionState) && System.Enum.IsDefined(sessionState)
                ? sessionState
                : SessionState.UnInitialized;
        }

        /// <summary>
        /// A call of the quality-monitor skill is in quality monitoring whatever its state. Otherwise
        /// a call in the queue waits, one offered to an agent or dialled out is incoming, and an
        /// answered one is connected.
        /// </summary>
        public static CallState GetCallState(SessionState sessionState, string skill)
        {
            if (QUALITYMONITORSKILL.Equals(skill, StringComparison.OrdinalIgnoreCase))
            {
                return CallState.QualityMonitor;
            }

            switch (sessionState)
            {
                case SessionState.WaitingForAgents:
                    return CallState.WaitingForAgents;
                case SessionState.Hunting:
                case SessionState.Connecting:
                    return CallState.Incomming;
                case SessionState.Connected:
                    return CallState.Connected;
                default:
                    return CallState.None;
            }
        }

        /// <summary>
        /// An e-mail waits while it is queued and is connected once an agent accepted it; a
        /// handled e-mail is in no tab.
        /// </summary>
        public static CallState GetEmailState(string state)
        {
            switch (state?.ToLowerInvariant())
            {
                case "queued":
                    return CallState.WaitingForAgents;
                case "accepted":
                    return CallState.Connected;
                default:
                    return CallState.None;
            }
        }
    }
}
