namespace Solsaren.Jalvatra.Client.Generic.Helper
{
    /// <summary>
    /// Maps a client's availability number to a status. The client gives a number within a band,
    /// and the presence senders write the band's usual number (3500, 6500, 9500, 12500, 15500,
    /// 18000); both land in the same band.
    /// </summary>
    public static class StatusConverter
    {
        public static Status GetStatus(int availability)
        {
            if (availability >= 18000)
            {
                return Status.Offline;
            }

            if (availability >= 15000)
            {
                return Status.Away;
            }

            if (availability >= 12000)
            {
                return Status.BeRightBack;
            }

            if (availability >= 9000)
            {
                return Status.DoNotDisturb;
            }

            if (availability >= 7500)
            {
                return Status.IdleBusy;
            }

            if (availability >= 6000)
            {
                return Status.Busy;
            }

            if (availability >= 4500)
            {
                return Status.Idle;
            }

            if (availability >= 3000)
            {
                return Status.Available;
            }

            // 0 and anything below the first band: the client does not know the availability yet.
            return Status.Unknown;
        }
    }
}
