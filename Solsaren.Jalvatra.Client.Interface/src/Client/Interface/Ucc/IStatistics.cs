using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The call statistics of a contact centre: wait times in seconds and call counts, in total and
    /// per direction (inbound, outbound, direct).
    /// </summary>
    public interface IStatistics
    {
        List<int> WaitTimes { get; }

        List<int> WaitTimesUnAnswered { get; }

        List<int> InboundWaitTimes { get; }

        List<int> InboundWaitTimesUnAnswered { get; }

        List<int> OutboundWaitTimes { get; }

        List<int> OutboundWaitTimesUnAnswered { get; }

        List<int> DirectWaitTimes { get; }

        List<int> DirectWaitTimesUnAnswered { get; }

        int AcceptedCalls { get; }

        int InboundAcceptedCalls { get; }

        int OutboundAcceptedCalls { get; }

        int DirectAcceptedCalls { get; }

        int NotAcceptedCalls { get; }

        int InboundNotAcceptedCalls { get; }

        int OutboundNotAcceptedCalls { get; }

        int DirectNotAcceptedCalls { get; }

        int AvarageWaitTime { get; }

        int InboundAvarageWaitTime { get; }

        int OutboundAvarageWaitTime { get; }

        int DirectAvarageWaitTime { get; }
    }
}
