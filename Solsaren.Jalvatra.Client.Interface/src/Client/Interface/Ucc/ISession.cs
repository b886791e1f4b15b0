using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// A call session of the contact centre, from the queue to the agent.
    /// </summary>
    public interface ISession
    {
        event EventHandler<SessionStateChanged> SessionStateChanged;

        string CallId { get; }

        string Skill { get; }

        SessionState SessionState { get; }

        string SessionType { get; }

        string CustomerSipAddress { get; }

        string AgentSipAddress { get; }

        string AgentDisplayName { get; }

        DateTime InQueueSince { get; }

        DateTime AcceptedSince { get; }

        DateTime ConnectedSince { get; }
    }
}
