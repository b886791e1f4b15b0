namespace Solsaren.Jalvatra.Client.Generic
{
    /// <summary>
    /// The status shown for a contact or an agent. Several readers use a short or an older name
    /// for the same status (Online, DND, BRB); those names are the same values.
    /// </summary>
    public enum Status
    {
        Unknown,
        Available,
        Online = Available,
        Idle,
        Busy,
        IdleBusy,
        BusyOnline,
        DoNotDisturb,
        DND = DoNotDisturb,
        BeRightBack,
        BRB = BeRightBack,
        Away,
        Offline,
        Other,
        InACall,
        Meet,
        OnThePhone,
        Inactive,

        /// <summary>
        /// Not a presence: the user's choice to clear the reason code.
        /// </summary>
        Reset
    }
}
