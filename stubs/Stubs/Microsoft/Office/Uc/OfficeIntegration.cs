// Stand-in for Microsoft.Office.Uc, the COM interop of the IM provider that Office talks to (the Teams or Skype for
// Business desktop client), which no package source here serves: the interfaces, enum members and event data that
// 007's OfficeIMClient uses. The objects behind them come from the IM provider registered on the PC; none is
// registered here, so OfficeIMClient's connect attempt finds none.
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
    }

    /// <summary>
    /// A subscription to contacts' information.
    /// </summary>
    public interface ContactSubscription
    {
    }

    /// <summary>
    /// A person as the IM provider knows them.
    /// </summary>
    public interface Contact
    {
        ContactInformationDictionary BatchGetContactInformation(ContactInformationType[] contactInformationTypes);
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
