using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The statistics of one agent on one queue of a contact centre, as the dashboard service
    /// sends them.
    /// </summary>
    public class StatisticsRow
    {
        public Guid Id { get; init; }

        public string UccName { get; init; }

        public string QueueName { get; init; }

        public InteractionType InteractionType { get; init; }

        public string AgentSipUri { get; init; }

        public int DialoguesHandled { get; init; }

        public int? DialoguesMissed { get; init; }

        public int? DialoguesQuickDropped { get; init; }

        public int DialoguesAcceptedSla1 { get; init; }

        public int? ServiceLevelAgreementPercentage { get; init; }

        public TimeSpan? AverageHandlingTime { get; init; }

        public TimeSpan ActiveTime { get; init; }
    }
}
