using System;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The call statistics, the per-agent statistics rows and the SLA settings of the contact
    /// centres. Subscribed rows and settings come as UccStatisticsRowChanged and
    /// UccStatisticsSlaSettings.
    /// </summary>
    public interface IStatisticsManager
    {
        event EventHandler<StatisticsEventArgs> UccStatisticsAdded;

        event EventHandler<StatisticsEventArgs> UccStatisticsRemoved;

        event EventHandler<StatisticsRowChangeEventArgs> UccStatisticsRowChanged;

        event EventHandler<StatisticsSlaSettingsEventArgs> UccStatisticsSlaSettings;

        IStatistics Statistics { get; }

        Task SubscribeSipUriStatisticsAsync(string sipUri);

        Task UnsubscribeSipUriStatisticsAsync(string sipUri, IUccManager uccManager);

        Task SubscribeStatisticsSlaSettingsAsync();

        Task UnsubscribeStatisticsSlaSettingsAsync(IUccManager uccManager);
    }
}
