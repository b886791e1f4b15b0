namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// How the time since an agent's last presence change is shown, stored by name under
    /// "ShowAgentLastPresenceChangeTimer", in the order the settings list the choices.
    /// </summary>
    public enum LastPresenceChangeTimerOption
    {
        None,
        HoursMinutes,
        HoursSeconds,
        Off = None
    }
}
