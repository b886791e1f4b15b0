/*
 * Reports that an agent's call on the named contact centre was disconnected, and since when;
 * IWrapUpManager.DialogueDisconnected sends it and, unlike DialogueConnectedEventArgs, gives no
 * wrap-up time.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class DialogueDisconnectedEventArgs : EventArgs
    {
        public DialogueDisconnectedEventArgs(string uccName, string agentSipUri, DateTime since)
        {
            UccName = uccName;
            AgentSipUri = agentSipUri;
            Since = since;
        }

        public string UccName { get; }

        public string AgentSipUri { get; }

        public DateTime Since { get; }
    }
}
