/*
 * Reads statistics from the selected contact centre, sends the two subscribe requests to Target
 * and the two unsubscribe requests to the contact centre the caller names, and relays four kinds
 * of statistics events through the base class. Statistics is also null when the selected contact
 * centre has no statistics manager.
 */
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The statistics of the selected contact centre; subscriptions are made there, and ended at
    /// the contact centre given, which is the one they were made at.
    /// </summary>
    internal class StatisticsManager : UccManagerAggregate, IStatisticsManager
    {
        public StatisticsManager(Core core) : base(core, fromSelectedOnly: true)
        {
        }

        public event EventHandler<StatisticsEventArgs> UccStatisticsAdded;

        public event EventHandler<StatisticsEventArgs> UccStatisticsRemoved;

        public event EventHandler<StatisticsRowChangeEventArgs> UccStatisticsRowChanged;

        public event EventHandler<StatisticsSlaSettingsEventArgs> UccStatisticsSlaSettings;

        /// <summary>
        /// Null while no contact centre is selected.
        /// </summary>
        public IStatistics Statistics => Selected?.StatisticsManager?.Statistics;

        /// <summary>
        /// Made at Target; the caller must keep that contact centre to end the subscription later.
        /// </summary>
        public async Task SubscribeSipUriStatisticsAsync(string sipUri)
        {
            await Target.StatisticsManager.SubscribeSipUriStatisticsAsync(sipUri);
        }

        /// <summary>
        /// The contact centre is used twice, to pick the manager and as its argument. If A was
        /// selected at subscribe time and B is now, passing A ends it at A, which Target would no
        /// longer reach.
        /// </summary>
        public async Task UnsubscribeSipUriStatisticsAsync(string sipUri, IUccManager uccManager)
        {
            await uccManager.StatisticsManager.UnsubscribeSipUriStatisticsAsync(sipUri, uccManager);
        }

        public async Task SubscribeStatisticsSlaSettingsAsync()
        {
            await Target.StatisticsManager.SubscribeStatisticsSlaSettingsAsync();
        }

        /// <summary>
        /// Same as above, for the SLA settings.
        /// </summary>
        public async Task UnsubscribeStatisticsSlaSettingsAsync(IUccManager uccManager)
        {
            await uccManager.StatisticsManager.UnsubscribeStatisticsSlaSettingsAsync(uccManager);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
            var statisticsManager = uccManager.StatisticsManager;
            // Such a contact centre relays none of the four events.
            if (statisticsManager == null)
            {
                return;
            }

            // Each getter lambda reads the event's current handlers when called, not those present
            // when Subscribe ran.
            Relay<StatisticsEventArgs>(uccManager, h => statisticsManager.UccStatisticsAdded += h, h => statisticsManager.UccStatisticsAdded -= h, () => UccStatisticsAdded);
            Relay<StatisticsEventArgs>(uccManager, h => statisticsManager.UccStatisticsRemoved += h, h => statisticsManager.UccStatisticsRemoved -= h, () => UccStatisticsRemoved);
            Relay<StatisticsRowChangeEventArgs>(uccManager, h => statisticsManager.UccStatisticsRowChanged += h, h => statisticsManager.UccStatisticsRowChanged -= h, () => UccStatisticsRowChanged);
            Relay<StatisticsSlaSettingsEventArgs>(uccManager, h => statisticsManager.UccStatisticsSlaSettings += h, h => statisticsManager.UccStatisticsSlaSettings -= h, () => UccStatisticsSlaSettings);
        }
    }
}
