using System;
using Microsoft.Office.Uc;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence
{
    /// <summary>
    /// The connection to the IM client: once the office integration answered to a version, its client
    /// hands out the user's own contact, whose availability and activity are subscribed to, so that the
    /// IM client pushes each change (OnContactInformationChanged).
    /// </summary>
    internal partial class OfficeIMClient
    {
        private static readonly ContactInformationType[] _subscribedContactInformation =
        {
            ContactInformationType.AvailabilityNumber,
            ContactInformationType.SelfActivity
        };

        /// <summary>
        /// Throws when the IM client hands out no client or contact; ConnectToIMClient then logs it
        /// and the state stays as it was.
        /// </summary>
        private void ConnectToIMClientClientInterface()
        {
            _log.Debug(nameof(ConnectToIMClientClientInterface));

            try
            {
                _sourceIMClient = (LyncClient)_officeIntegration.GetInterface(_office_integration_version, OIInterface.oiInterfaceILyncClient);
                _currentContact = _sourceIMClient.Self.Contact;

                _subscription = _sourceIMClient.ContactManager.CreateSubscription();
                _subscription.AddContact(_currentContact);
                _subscription.Subscribe(_subscribedContactInformation);

                _currentContact.OnContactInformationChanged += OnContactInformationChanged;
            }
            catch (Exception)
            {
                // A half-made connection is dropped, so the next ConnectToIMClient starts over from
                // the registry lookup.
                CleanUp();
                throw;
            }
        }

        /// <summary>
        /// Drops the subscription, the contact and the IM client, so the next ConnectToIMClient
        /// connects anew. A connection that was up is recorded as Disconnected, which makes the
        /// plugin unsubscribe from pushed presence and reconnect.
        /// </summary>
        private void CleanUp()
        {
            _log.Debug(nameof(CleanUp));

            try
            {
                // The IM client may be gone already, in which case there is nothing left to end.
                if (_currentContact != null)
                {
                    _currentContact.OnContactInformationChanged -= OnContactInformationChanged;
                }

                _subscription?.Unsubscribe();
            }
            catch (Exception exception)
            {
                _log.Error(exception, nameof(CleanUp));
            }

            _subscription = null;
            _currentContact = null;
            _sourceIMClient = null;
            _officeIntegration = null;

            if (IMConnectionState.NewState == ConnectionState.Connected)
            {
                IMConnectionState.NewState = ConnectionState.Disconnected;
            }
        }
    }
}
