/*
 * Event data wrapping one StatisticsSlaSettings object from the DashboardService configuration
 * model. The object is set at construction and is read-only afterwards.
 */
using System;
using Solsaren.Jalvatra.DashboardService.Common.Model.Configuration;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class StatisticsSlaSettingsEventArgs : EventArgs
    {
        public StatisticsSlaSettingsEventArgs(StatisticsSlaSettings statisticsSlaSettings)
        {
            StatisticsSlaSettings = statisticsSlaSettings;
        }

        public StatisticsSlaSettings StatisticsSlaSettings { get; }
    }
}
