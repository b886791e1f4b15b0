using System;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The wrap-up (discharge) time after an agent's call: started, extended and ended by the
    /// contact centre; the remaining time is asked for with GetWrapUpTimeAsync and comes as
    /// WrapUpReceived.
    /// </summary>
    public interface IWrapUpManager
    {
        event EventHandler<DialogueConnectedEventArgs> DialogueConnected;

        event EventHandler<DialogueDisconnectedEventArgs> DialogueDisconnected;

        event EventHandler<AgentDischargeEventArgs> AgentDischargeStarted;

        event EventHandler<AgentDischargeEventArgs> AgentDischargeExtendend;

        event EventHandler<AgentDischargeEndedEventArgs> AgentDischargeEnded;

        event EventHandler<WrapUpEventArgs> WrapUpReceived;

        Task GetWrapUpTimeAsync(string agentSipUri);

        Task IncreaseWrapUpTimeAsync(string agentSipUri, int time);

        Task CancelWrapUpAsync(string agentSipUri);
    }
}
