// Stand-in for Microsoft.Office.Uc, the COM interop of the IM provider that Office talks to (the Teams or Skype for
// Business desktop client), which no package source here serves: the interfaces, enum members and event data that
// The Teams presence plug-in's OfficeIMClient uses (the integration entry point, the provider's client, its user's own contact, a
// subscription to that contact's information and the event that tells of a change). The objects behind them come
// from the IM provider registered on the PC; none is registered here, so OfficeIMClient's connect attempt finds none.
namespace Microsoft.Office.Uc
{
    /// <summary>
    /// The IM provider's entry point, as its COM class hands it out.
    /// </summary>
    public interface IUCOfficeIntegration
    {
        /// <summary>
        /// "&lt;authenticationinfo&gt;" when the provider speaks the given integration version.
        /// </summary>
        string GetAuthenticationInfo(string version);

        /// <summary>
        /// The provider's object of the given kind, for the integration version it answered to.
        /// </summary>
        object GetInterface(string version, OIInterface interfaceType);
    }

    /// <summary>
    /// The kinds of object GetInterface hands out.
    /// </summary>
    public enum OIInterface
    {
        /// <summary>The provider's client (a LyncClient).</summary>
        oiInterfaceILyncClient
    }

    /// <summary>
    /// The IM provider's COM class, under the interface it is used through.
    /// </summary>
    public interface UCOfficeIntegration : IUCOfficeIntegration
    {
    }

    /// <summary>
    /// The IM provider's client: the signed-in user and the contacts.
    /// </summary>
    public interface LyncClient
    {
        /// <summary>
        /// The signed-in user.
        /// </summary>
        Self Self { get; }

        ContactManager ContactManager { get; }
    }

    /// <summary>
    /// The signed-in user of the IM provider.
    /// </summary>
    public interface Self
    {
        /// <summary>
        /// The user's own contact, whose information is the user's presence.
        /// </summary>
        Contact Contact { get; }
    }

    /// <summary>
    /// The IM provider's contacts.
    /// </summary>
    public interface ContactManager
    {
        ContactSubscription CreateSubscription();
    }

    /// <summary>
    /// A subscription to contacts' information: while subscribed, a contact added to it raises
    /// OnContactInformationChanged when one of the subscribed kinds of its information changes.
    /// </summary>
    public interface ContactSubscription
    {
        void AddContact(Contact contact);

        void Subscribe(ContactInformationType[] contactInformationTypes);

        void Unsubscribe();
    }

    /// <summary>
    /// The handler of Contact.OnContactInformationChanged.
    /// </summary>
    public delegate void ContactInformationChangedEventHandler(Contact eventSource, ContactInformationChangedEventData eventData);

    /// <summary>
    /// A person as the IM provider knows them.
    /// </summary>
    public interface Contact
    {
        ContactInformationDictionary BatchGetContactInformation(ContactInformationType[] contactInformationTypes);

        /// <summary>
        /// Raised when subscribed information of this contact changed.
        /// </summary>
        event ContactInformationChangedEventHandler OnContactInformationChanged;
    }

    /// <summary>
    /// Contact information by type, as BatchGetContactInformation returns it.
    /// </summary>
    public interface ContactInformationDictionary
    {
        object this[ContactInformationType contactInformationType] { get; }
    }

    /// <summary>
    /// What changed when a contact's information changed.
    /// </summary>
    public interface ContactInformationChangedEventData
    {
        ContactInformationType[] ChangedContactInformation { get; }
    }

    /// <summary>
    /// The kinds of contact information OfficeIMClient reads.
    /// </summary>
    public enum ContactInformationType
    {
        /// <summary>The availability as a number (an int).</summary>
        AvailabilityNumber,

        /// <summary>The activity the user set (a string token).</summary>
        SelfActivity
    }
}
