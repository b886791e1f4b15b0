namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// The Skype for Business availability number (ContactPropertyType.Availability, an int) under
    /// the name of the Client.Generic.Status it stands for; readers map it to a Status by name.
    /// </summary>
    public enum SfbPresence
    {
        Available = 3500,
        Busy = 6500,
        DoNotDisturb = 9500,
        BeRightBack = 12500,
        Away = 15500,
        Offline = 18000
    }
}
