// Stand-in for the statistics manager of one contact centre of the contact-centre (UCC) hub adapter: the call
// statistics a stand-in contact centre (ContactCentre) sent over the dashboard hub, and the subscriptions to its
// statistics rows and SLA settings.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.DashboardService.Common.Model.Configuration;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccStatisticsManager : IStatisticsManager
    {
        private readonly UccManager _owner;

        internal UccStatisticsManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<StatisticsEventArgs> UccStatisticsAdded;

        public event EventHandler<StatisticsEventArgs> UccStatisticsRemoved;

        public event EventHandler<StatisticsRowChangeEventArgs> UccStatisticsRowChanged;

        public event EventHandler<StatisticsSlaSettingsEventArgs> UccStatisticsSlaSettings;

        public IStatistics Statistics { get; private set; }

        /// <summary>
        /// The rows of the agent and of the queues of its skills; they come as UccStatisticsRowChanged.
        /// </summary>
        public Task SubscribeSipUriStatisticsAsync(string sipUri)
        {
            return UccManager.Call(() => _owner.Dashboard.Require().SubscribeRows(_owner.Dashboard, sipUri));
        }

        public Task UnsubscribeSipUriStatisticsAsync(string sipUri, IUccManager uccManager)
        {
            return UccManager.Call(() => _owner.Dashboard.Require().UnsubscribeRows(_owner.Dashboard, sipUri));
        }

        public Task SubscribeStatisticsSlaSettingsAsync()
        {
            return UccManager.Call(() => _owner.Dashboard.Require().SubscribeSlaSettings(_owner.Dashboard));
        }

        public Task UnsubscribeStatisticsSlaSettingsAsync(IUccManager uccManager)
        {
            return UccManager.Call(() => _owner.Dashboard.Require().UnsubscribeSlaSettings(_owner.Dashboard));
        }

        internal void OnStatistics(IStatistics statistics)
        {
            Statistics = statistics;
            UccStatisticsAdded?.Invoke(this, new StatisticsEventArgs(_owner.Name, statistics));
        }

        internal void OnRows(IEnumerable<StatisticsRowChange> changes)
        {
            UccStatisticsRowChanged?.Invoke(this, new StatisticsRowChangeEventArgs(changes));
        }

        internal void OnSlaSettings(StatisticsSlaSettings settings)
        {
            UccStatisticsSlaSettings?.Invoke(this, new StatisticsSlaSettingsEventArgs(settings));
        }
    }
}
