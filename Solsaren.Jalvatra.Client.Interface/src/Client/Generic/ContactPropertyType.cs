namespace Solsaren.Jalvatra.Client.Generic
{
    /// <summary>
    /// The contact properties a client gives on request (IContact.GetContactPropertyAsync) and
    /// names when they change. Readers that ask for the signed-in user's own properties use the
    /// Sip names, and the presence service AvailabilityId; those are the same properties.
    /// </summary>
    public enum ContactPropertyType
    {
        Unknown,
        DisplayName,
        Title,
        Email,
        FirstName,
        LastName,

        /// <summary>
        /// A Stream.
        /// </summary>
        Photo,

        /// <summary>
        /// The contact's IEndpoints.
        /// </summary>
        Endpoints,

        /// <summary>
        /// The availability number (an int): 3500 available, 6500 busy, 9500 do not disturb,
        /// 12500 be right back, 15500 away, 18000 offline.
        /// </summary>
        Availability,

        /// <summary>
        /// The activity text or token.
        /// </summary>
        Activity,
        ActivityId,

        /// <summary>
        /// A DateTime.
        /// </summary>
        IdleStartTime,
        Capability,
        Capabilities,

        /// <summary>
        /// The IPresenceCapability items (a List of object) of the contact.
        /// </summary>
        PresenceCapabilities,
        ContactType,
        Description,
        ImAddress,
        EmailAddress,
        Company,
        Department,
        Location,
        Office,
        HomePage,
        CurrentCalendarState,
        NextCalendarState,
        NextCalendarStateStartTime,
        DefaultNote,
        DefaultNoteType,
        OutOfOfficeNote,
        PersonalNote,
        MeetingSubject,
        MeetingLocation,
        TimeZone,
        TimeZoneBias,
        SipPhotoLastUpdateTime,

        AvailabilityId = Availability,
        SipDisplayName = DisplayName,
        SipPresence = Availability,
        SipActivityToken = Activity,
        SipPhotoStream = Photo,
        SipPresentStart = IdleStartTime
    }
}
