using System;

namespace Solsaren.Jalvatra.DashboardService.Common.Model.ContextChannel
{
    /// <summary>
    /// A call as the dashboard service describes it; a contact-centre session is built from it.
    /// </summary>
    public class CallStateV14
    {
        public string CallId { get; set; }

        public string Skill { get; set; }

        public string CustomerSipAddress { get; set; }

        public string CustomerDisplayName { get; set; }

        public string AgentSipAddress { get; set; }

        public DateTime InQueueSince { get; set; }

        public DateTime AcceptedSince { get; set; }

        public DateTime ConnectedSince { get; set; }
    }
}
