using System;
using Microsoft.Win32;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Snapper.Service
{
    /// <summary>
    /// Registers Snapper with the client as the application that sends and receives context data on
    /// its conversations, under ContextChannelApplicationId, and removes that registration when
    /// Snapper closes. The registration is the client's context package key of the current user,
    /// so it exists only on Windows and only for a client that carries conversations.
    /// </summary>
    public class ClientService
    {
        private const string _APPLICATION_ID = "{FCC24E20-21C6-425E-9EF1-238ECF3F35E2}";
        private const string _APPLICATION_NAME = "Jalvatra Snapper";
        private const string _CONTEXT_PACKAGES_KEY = @"Software\Microsoft\Communicator\ContextPackages";

        private static readonly Logger _log = new Logger(nameof(ClientService));

        private readonly IClient _client;

        public ClientService(IClient client)
        {
            _log.Debug("ctor");
            _client = client ?? throw new ArgumentNullException(nameof(client));

            AddApplicationRegistration();
        }

        /// <summary>
        /// The id context data is sent under, so the client hands it to Snapper on the other side.
        /// </summary>
        public string ContextChannelApplicationId => _APPLICATION_ID;

        /// <summary>
        /// Removes the registration, so the client no longer trusts context data for Snapper once it
        /// has closed.
        /// </summary>
        public void RemoveApplicationRegistration()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(_CONTEXT_PACKAGES_KEY + "\\" + _APPLICATION_ID, false);
            }
            catch (Exception ex)
            {
                _log.Error(nameof(RemoveApplicationRegistration), ex);
            }
        }

        private void AddApplicationRegistration()
        {
            // A client without conversations has no context channel to register for.
            if (!OperatingSystem.IsWindows() || _client.ConversationManager == null)
            {
                return;
            }

            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(_CONTEXT_PACKAGES_KEY + "\\" + _APPLICATION_ID);
                key.SetValue("Name", _APPLICATION_NAME);
            }
            catch (Exception ex)
            {
                _log.Error(nameof(AddApplicationRegistration), ex);
            }
        }
    }
}
