namespace Solsaren.Jalvatra.Client.Generic
{
    /// <summary>
    /// What a contact is doing besides its status, from the client's activity token (for example
    /// "on-the-phone"); Unknown for any token not listed.
    /// </summary>
    public enum Activity
    {
        Unknown,
        OnThePhone,
        InAMeeting,
        InAConference,
        Presenting,
        Inactive,
        OffWork
    }
}
