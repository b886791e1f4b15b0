using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;

namespace Solsaren.Jalvatra.Snapper.Service
{
    /// <summary>
    /// Hands the arguments of a protocol launch (a clicked call link) to the Snapper that runs in
    /// this Windows session, over a named pipe: the launched instance sends a PipelineMessage as
    /// JSON text over a byte-mode pipe, the running one listens from MainViewModel. A link to call
    /// is confirmed first through a "ConfirmCallCommand" notification, unless
    /// "SkipConfirmClickToDial" is on, and then dialled through the contact centre (DCI) from the
    /// agent's own address, as the numpad dials.
    /// </summary>
    public partial class PipelineService
    {
        private const string _CONFIRM_CALL_COMMAND = "ConfirmCallCommand";

        private static readonly Logger _log = new Logger(nameof(PipelineService));

        // One Snapper runs per Windows session, so there is one pipe per session.
        private static readonly string _pipeName = "Jalvatra.Snapper.Pipeline." + Process.GetCurrentProcess().SessionId;

        private SynchronizationContext _synchronizationContext;
        private SipUri _callToConfirm;

        /// <summary>
        /// Listens for launched instances on a background thread, which keeps this service alive for
        /// the rest of the run; what they send is acted on in the caller's synchronization context
        /// (the UI thread when MainViewModel registers).
        /// </summary>
        public void RegisterServer()
        {
            _log.Debug(nameof(RegisterServer));

            _synchronizationContext = SynchronizationContext.Current;
            WeakReferenceMessenger.Default.Register<HeaderNotificationFeedbackMessage>(this, OnHeaderNotificationFeedback);

            new Thread(Listen) { IsBackground = true, Name = nameof(PipelineService) }.Start();
        }

        /// <summary>
        /// Sends the message to the listening Snapper, waiting at most <paramref name="timeout"/>
        /// milliseconds for it to listen. A failure is logged; nothing is sent then.
        /// </summary>
        internal void Send(PipelineMessage message, int timeout)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
                client.Connect(timeout);

                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
                client.Write(bytes, 0, bytes.Length);
                client.Flush();

                _log.Info($"{nameof(Send)} {message.Type} handed over");
            }
            catch (Exception ex)
            {
                _log.Error(nameof(Send), ex);
            }
        }

        /// <summary>
        /// One sender at a time: each connection carries one message and is closed by the sender.
        /// If the pipe cannot be opened (another Snapper listens already), protocol links are not
        /// received by this one.
        /// </summary>
        private void Listen()
        {
            while (true)
            {
                NamedPipeServerStream server;
                try
                {
                    server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte);
                }
                catch (Exception ex)
                {
                    _log.Error(nameof(Listen) + " - the pipe could not be opened, protocol links are not received", ex);
                    return;
                }

                PipelineMessage message = null;
                try
                {
                    using (server)
                    {
                        server.WaitForConnection();
                        using var reader = new StreamReader(server, Encoding.UTF8);
                        message = JsonConvert.DeserializeObject<PipelineMessage>(reader.ReadToEnd());
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(nameof(Listen), ex);
                }

                if (message == null)
                {
                    continue;
                }

                if (_synchronizationContext == null)
                {
                    OnPipelineMessage(message);
                }
                else
                {
                    _synchronizationContext.Post(_ => OnPipelineMessage(message), null);
                }
            }
        }

        private void OnPipelineMessage(PipelineMessage message)
        {
            _log.Info($"{nameof(OnPipelineMessage)} {message.Type} {string.Join(" ", message.Arguments ?? Array.Empty<string>())}");

            switch (message.Type)
            {
                case PipelineMessageType.Call:
                    var link = message.Arguments?.FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(link))
                    {
                        return;
                    }

                    var address = ToAddress(link);
                    if (Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule.GetBool("SkipConfirmClickToDial"))
                    {
                        _ = DialAsync(address);
                        return;
                    }

                    // The confirmation comes back without the address, so the latest link is the
                    // one a confirmation dials.
                    _callToConfirm = address;
                    var text = Resources.Properties.Resources.Service_ConfirmButton_Message_CallConfirmation + " " + address.FriendlyUri;
                    WeakReferenceMessenger.Default.Send(new HeaderNotificationMessage(NotificationType.Confirm, text, ChangeActionType.Add, new NotificationSource(_CONFIRM_CALL_COMMAND)));
                    break;
            }
        }

        private void OnHeaderNotificationFeedback(object recipient, HeaderNotificationFeedbackMessage message)
        {
            if (message?.Target is not NotificationSource source
                || !source.Name.Equals(_CONFIRM_CALL_COMMAND, StringComparison.OrdinalIgnoreCase)
                || _callToConfirm == null)
            {
                return;
            }

            var address = _callToConfirm;
            _callToConfirm = null;
            _ = DialAsync(address);
        }

        /// <summary>
        /// As from the numpad: nothing is dialled until the client is logged on, and the call is
        /// placed from the agent's own address.
        /// </summary>
        private async Task DialAsync(SipUri address)
        {
            _log.Debug(nameof(DialAsync) + " " + address);

            var identityService = Ioc.Default.GetRequiredService<IIdentityService>();
            if (!identityService.IsLoggedOn)
            {
                _log.Warn("Unable to dial " + address + ", because the client is not logged on");
                return;
            }

            try
            {
                await Ioc.Default.GetRequiredService<IDciManager>().DialAsync(identityService.AgentSipUri, address.ToString());
            }
            catch (Exception ex)
            {
                _log.Error(nameof(DialAsync), ex);
                WeakReferenceMessenger.Default.Send(new HeaderNotificationMessage(NotificationType.Warning, Resources.Properties.Resources.Service_DialFailed));
            }
        }

        /// <summary>
        /// A link arrives as Windows passed it, e.g. "tel:+31201234567", "sip:ada@example.com" or
        /// "callto:%2B31201234567". Escapes are decoded; "sip:" and "tel:" stay, any other scheme
        /// and its slashes are dropped, and the rest is read as the numpad reads typed text.
        /// </summary>
        private static SipUri ToAddress(string link)
        {
            var address = Uri.UnescapeDataString(link.Trim()).TrimEnd('/');
            var schemeEnd = address.IndexOf(':');
            if (schemeEnd > 0 && address.Take(schemeEnd).All(char.IsLetter)
                && !address.StartsWith("sip:", StringComparison.OrdinalIgnoreCase)
                && !address.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            {
                address = address.Substring(schemeEnd + 1).TrimStart('/');
            }

            return ContactHelper.StringToSip(address);
        }
    }
}
