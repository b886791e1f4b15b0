// Stand-in for the call statistics of the contact-centre (UCC) hub adapter: what a stand-in contact centre
// (ContactCentre) counts of the calls that ended today, wait times in seconds.
using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccStatistics : IStatistics
    {
        internal UccStatistics(IReadOnlyCollection<CallRecord> calls)
        {
            List<int> Waits(string type, bool answered) => calls.Where(c => (type == null || c.Type == type) && c.Answered == answered)
                .Select(c => (int)c.Wait.TotalSeconds).ToList();

            WaitTimes = Waits(null, true);
            WaitTimesUnAnswered = Waits(null, false);
            InboundWaitTimes = Waits(ContactCentre.Inbound, true);
            InboundWaitTimesUnAnswered = Waits(ContactCentre.Inbound, false);
            OutboundWaitTimes = Waits(ContactCentre.Outbound, true);
            OutboundWaitTimesUnAnswered = Waits(ContactCentre.Outbound, false);
            DirectWaitTimes = new List<int>();
            DirectWaitTimesUnAnswered = new List<int>();
        }

        public List<int> WaitTimes { get; }

        public List<int> WaitTimesUnAnswered { get; }

        public List<int> InboundWaitTimes { get; }

        public List<int> InboundWaitTimesUnAnswered { get; }

        public List<int> OutboundWaitTimes { get; }

        public List<int> OutboundWaitTimesUnAnswered { get; }

        public List<int> DirectWaitTimes { get; }

        public List<int> DirectWaitTimesUnAnswered { get; }

        public int AcceptedCalls => WaitTimes.Count;

        public int InboundAcceptedCalls => InboundWaitTimes.Count;

        public int OutboundAcceptedCalls => OutboundWaitTimes.Count;

        public int DirectAcceptedCalls => DirectWaitTimes.Count;

        public int NotAcceptedCalls => WaitTimesUnAnswered.Count;

        public int InboundNotAcceptedCalls => InboundWaitTimesUnAnswered.Count;

        public int OutboundNotAcceptedCalls => OutboundWaitTimesUnAnswered.Count;

        public int DirectNotAcceptedCalls => DirectWaitTimesUnAnswered.Count;

        public int AvarageWaitTime => Average(WaitTimes);

        public int InboundAvarageWaitTime => Average(InboundWaitTimes);

        public int OutboundAvarageWaitTime => Average(OutboundWaitTimes);

        public int DirectAvarageWaitTime => Average(DirectWaitTimes);

        private static int Average(List<int> waits) => waits.Count == 0 ? 0 : (int)waits.Average();
    }

    /// <summary>
    /// A call that ended: its skill and kind, how long it waited (for an agent, or for the customer to answer),
    /// whether it was answered, by whom, how long it was handled, and the agent it was offered to when it ended
    /// unanswered.
    /// </summary>
    internal sealed record CallRecord(string Skill, string Type, TimeSpan Wait, bool Answered, string AgentSipUri, TimeSpan Handling, string MissedBy);
}
