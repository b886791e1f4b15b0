// Stand-in for an e-mail of the contact-centre (UCC) hub adapter: an e-mail a stand-in contact centre
// (ContactCentre) handles, from Queued through Accepted (by an agent) to Handled.
using System;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccEmailState : IEmailState
    {
        internal UccEmailState(string from, string skill, DateTime received)
        {
            Id = Guid.NewGuid();
            From = from;
            Skill = skill;
            State = "Queued";
            Received = received;
            InQueueSince = received;
            InStateSince = received;
        }

        public event EventHandler<EmailStatePropertyEventArgs> EmailStatePropertyChanged;

        public Guid Id { get; }

        public string From { get; }

        public string Skill { get; }

        public string State { get; private set; }

        public string AgentSipUri { get; private set; }

        public DateTime Received { get; }

        public DateTime InQueueSince { get; }

        public DateTime InStateSince { get; private set; }

        internal void SetState(string state, string agentSipUri, DateTime since)
        {
            State = state;
            AgentSipUri = agentSipUri;
            InStateSince = since;
        }

        internal void OnStateChanged()
        {
            EmailStatePropertyChanged?.Invoke(this, new EmailStatePropertyEventArgs());
        }
    }
}
