using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.GUI.Models;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Core
{
    using Interface = Solsaren.Jalvatra.Client.Interface;

    /// <summary>
    /// Hands out the client's contacts as bindable contacts (ContactBase). Each lookup gives a new
    /// contact with its properties already read, so a caller can show it at once; the caller's
    /// InitAsync then follows its changes and its UninitAsync stops them, without touching the
    /// contacts other callers hold.
    /// </summary>
    public class ContactManager : IContactManager
    {
        private static readonly Logger _log = new Logger("ContactManager");

        private readonly Interface.IContactManager _adapterContactManager;
        private readonly bool _setAvailability;

        /// <summary>
        /// With setAvailability, each contact handed out keeps asking the client for its
        /// availability until it is known (ContactBase.InitializeProperties).
        /// </summary>
        public ContactManager(Interface.IContactManager contactManager, bool setAvailability)
        {
            _adapterContactManager = contactManager;
            _setAvailability = setAvailability;
        }

        /// <summary>
        /// The client's contact manager is ready once the client is set up, so there is nothing to
        /// prepare; callers may look up contacts without it.
        /// </summary>
        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null when the client knows no contact of that address.
        /// </summary>
        public async Task<IContact> GetContactBySipUriAsync(SipUri sipUri)
        {
            var adapterContact = await _adapterContactManager.GetContactBySipUriAsync(sipUri).ConfigureAwait(false);
            if (adapterContact == null)
            {
                _log.Debug($"No contact for {sipUri}");
                return null;
            }

            var contact = new ContactBase(adapterContact);
            await contact.InitializeProperties(_setAvailability).ConfigureAwait(false);
            return contact;
        }
    }
}
