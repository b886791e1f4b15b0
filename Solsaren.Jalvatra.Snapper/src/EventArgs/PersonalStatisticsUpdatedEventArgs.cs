/*
 * Event data with no payload, used only to signal the event.
 */
using System;

namespace Solsaren.Jalvatra.Snapper.EventArgs
{
    public class PersonalStatisticsUpdatedEventArgs
    {
        public PersonalStatisticsUpdatedEventArgs()
        {

        }

    }
}
