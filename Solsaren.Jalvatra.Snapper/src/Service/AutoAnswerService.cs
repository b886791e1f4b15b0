using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.Core.Generic;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;

namespace Solsaren.Jalvatra.Snapper.Service
{
    /// <summary>
    /// Answers the calls that ring in the client for the agent. With EnableAutomaticAnswer each call
    /// is accepted AutomaticAnswerInterval seconds after it starts ringing; with
    /// EnableAutomaticUccAnswer only the calls a contact centre routed to the agent are. The leg a
    /// contact centre calls a supervisor on (SupervisorConversationId) is accepted at once. After
    /// the answer the window that was active when the call rang gets the focus back, unless
    /// DisableRestoreActiveWindow.
    /// </summary>
    public class AutoAnswerService
    {
        private const string _ENABLE_AUTOMATIC_ANSWER = "EnableAutomaticAnswer";
        private const string _ENABLE_AUTOMATIC_UCC_ANSWER = "EnableAutomaticUccAnswer";
        private const string _AUTOMATIC_ANSWER_INTERVAL = "AutomaticAnswerInterval";
        private const string _DISABLE_RESTORE_ACTIVE_WINDOW = "DisableRestoreActiveWindow";

        private static readonly Logger _log = new Logger(nameof(AutoAnswerService));

        /// <summary>
        /// The answers waiting for their interval, by call id; a call that stops ringing cancels its
        /// own.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _pendingAnswers;
        private ConfigModule _generalModule;
        private ConversationService _conversationService;
        private string _supervisorConversationId;

        public AutoAnswerService()
        {
            _log.Debug("ctor");
            _pendingAnswers = new Dictionary<string, CancellationTokenSource>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The conversation id of the leg the contact centre calls this supervisor on. A leg that
        /// already rings when the id arrives is accepted then.
        /// </summary>
        public string SupervisorConversationId
        {
            get => _supervisorConversationId;
            set
            {
                _supervisorConversationId = value;

                var ringing = _conversationService?.Sessions.ToList()
                    .FirstOrDefault(s => IsSupervisorLeg(s) && Voice(s)?.State == ModalityState.Notified);
                if (ringing != null)
                {
                    Answer(ringing, TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Call once, after the Ioc container is built.
        /// </summary>
        public void Init()
        {
            _generalModule = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;

            _conversationService = Ioc.Default.GetRequiredService<ConversationService>();
            _conversationService.RegisterOnModalityNotified(OnModalityNotified);
            _conversationService.RegisterOnModalityDisconnected(OnModalityDisconnected);
        }

        private void OnModalityNotified(ConversationSession session)
        {
            if (IsSupervisorLeg(session))
            {
                _log.Info($"{nameof(OnModalityNotified)} supervisor leg {session.ConversationSessionData.ConversationId}");
                Answer(session, TimeSpan.Zero);
                return;
            }

            // Either switch turns the answer on; whether the UCC one lets this call through is
            // known only once the contact centre's routing for it has arrived, so that is decided
            // when the interval is over.
            if (!_generalModule.GetBool(_ENABLE_AUTOMATIC_ANSWER) && !_generalModule.GetBool(_ENABLE_AUTOMATIC_UCC_ANSWER))
            {
                return;
            }

            Answer(session, TimeSpan.FromSeconds(Math.Max(0, _generalModule.GetInt(_AUTOMATIC_ANSWER_INTERVAL))));
        }

        private void OnModalityDisconnected(ConversationSession session)
        {
            lock (_pendingAnswers)
            {
                if (_pendingAnswers.TryGetValue(session.ConversationSessionData.ConversationId, out var pending))
                {
                    pending.Cancel();
                }
            }
        }

        /// <summary>
        /// Accepts the call after <paramref name="delay"/>, once for each ringing.
        /// </summary>
        private void Answer(ConversationSession session, TimeSpan delay)
        {
            var conversationId = session.ConversationSessionData.ConversationId;
            var cancellation = new CancellationTokenSource();
            lock (_pendingAnswers)
            {
                if (_pendingAnswers.ContainsKey(conversationId))
                {
                    return;
                }

                _pendingAnswers[conversationId] = cancellation;
            }

            // The window the user works in before the call takes the focus.
            var activeWindow = ActiveWindow.Get();

            _ = AnswerAsync(session, delay, activeWindow, cancellation);
        }

        private async Task AnswerAsync(ConversationSession session, TimeSpan delay, IntPtr activeWindow, CancellationTokenSource cancellation)
        {
            var conversationId = session.ConversationSessionData.ConversationId;
            try
            {
                // Never answered inside the client's own event, which would answer in the middle of
                // telling that the call rings.
                await Task.Yield();
                await Task.Delay(delay, cancellation.Token);

                // Answered by hand or hung up in the meantime.
                var voice = Voice(session);
                if (voice?.State != ModalityState.Notified)
                {
                    return;
                }

                if (!IsSupervisorLeg(session)
                    && _generalModule.GetBool(_ENABLE_AUTOMATIC_UCC_ANSWER)
                    && string.IsNullOrEmpty(session.ConversationSessionData.UccName))
                {
                    _log.Info($"{nameof(AnswerAsync)} {conversationId} is no contact-centre call");
                    return;
                }

                await voice.AcceptAsync();
                _log.Info($"{nameof(AnswerAsync)} {conversationId} accepted");

                if (!_generalModule.GetBool(_DISABLE_RESTORE_ACTIVE_WINDOW))
                {
                    ActiveWindow.Restore(activeWindow);
                }
            }
            catch (TaskCanceledException)
            {
                _log.Debug($"{nameof(AnswerAsync)} {conversationId} stopped ringing");
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(AnswerAsync)} {conversationId}", ex);
            }
            finally
            {
                lock (_pendingAnswers)
                {
                    _pendingAnswers.Remove(conversationId);
                }

                cancellation.Dispose();
            }
        }

        private bool IsSupervisorLeg(ConversationSession session)
        {
            var supervisorConversationId = _supervisorConversationId;
            return !string.IsNullOrEmpty(supervisorConversationId)
                && supervisorConversationId.Equals(session.ConversationSessionData.ConversationId, StringComparison.OrdinalIgnoreCase);
        }

        private static IModalityAudioVideo Voice(ConversationSession session)
        {
            IModality voice = null;
            session.Conversation?.Modalities.TryGetValue(ModalityTypes.Voice, out voice);
            return voice as IModalityAudioVideo;
        }

        /// <summary>
        /// The foreground window, through user32; there are no windows except on Windows.
        /// </summary>
        private static class ActiveWindow
        {
            internal static IntPtr Get()
            {
                return OperatingSystem.IsWindows() ? NativeMethods.GetForegroundWindow() : IntPtr.Zero;
            }

            /// <summary>
            /// Gives the focus back to the window, if it still exists and lost it.
            /// </summary>
            internal static void Restore(IntPtr window)
            {
                if (!OperatingSystem.IsWindows() || window == IntPtr.Zero || !NativeMethods.IsWindow(window))
                {
                    return;
                }

                if (NativeMethods.GetForegroundWindow() != window)
                {
                    NativeMethods.SetForegroundWindow(window);
                }
            }

            private static class NativeMethods
            {
                [DllImport("user32.dll")]
                internal static extern IntPtr GetForegroundWindow();

                [DllImport("user32.dll")]
                [return: MarshalAs(UnmanagedType.Bool)]
                internal static extern bool SetForegroundWindow(IntPtr hWnd);

                [DllImport("user32.dll")]
                [return: MarshalAs(UnmanagedType.Bool)]
                internal static extern bool IsWindow(IntPtr hWnd);
            }
        }
    }
}
