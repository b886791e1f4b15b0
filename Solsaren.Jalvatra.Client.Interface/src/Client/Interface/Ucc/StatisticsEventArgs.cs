/*
 * Event data that pairs a Ucc name with one IStatistics object. Both are fixed at construction and
 * exposed read-only.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class StatisticsEventArgs : EventArgs
    {
        public StatisticsEventArgs(string uccName, IStatistics statistics)
        {
            UccName = uccName;
            Statistics = statistics;
        }

        public string UccName { get; }

        public IStatistics Statistics { get; }
    }
}
