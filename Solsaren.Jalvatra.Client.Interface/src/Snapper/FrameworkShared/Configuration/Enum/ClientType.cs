namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// The client Snapper works beside, stored by name under "ClientType". The settings offer the
    /// three values in this order; the other names are the ones the program tests for a Skype for
    /// Business client, which App starts on <see cref="UCAAS"/> and every other file asks for under
    /// its own name. An upgraded configuration gets <see cref="None"/>, which keeps the Skype for
    /// Business client that configurations had before the setting existed.
    /// </summary>
    public enum ClientType
    {
        Skype4Business,
        Teams,
        TeamsDirectRouting,
        UCAAS = Skype4Business,
        UCMA = Skype4Business,
        SkypeForBusiness = Skype4Business,
        None = Skype4Business,
        Agent = Skype4Business,
        Attendant = Skype4Business,
        Frontline = Skype4Business,
        Compact = Skype4Business,
        Softphone = Skype4Business,
        Soft = Skype4Business,
        V8 = Skype4Business,
        Definitive = Skype4Business,
        SignalR = Skype4Business,
        Snapper = Skype4Business,
        PC = Skype4Business
    }
}
