/*
 * Fans out wrap-up events to subscribers. Init hooks the core wrap-up manager's dialogue,
 * discharge and wrap-up events, plus the conversation service's hunt and outbound callbacks. Each
 * handler logs the event, then invokes its registered actions in registration order. The lists are
 * read when an event fires, so actions registered before or after Init are all called. Three
 * pass-through methods ask the core manager to query, extend or cancel an agent's wrap-up time,
 * and they log and swallow any failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.Core;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Snapper.Service
{
    public class WrapUpService
    {
        private static readonly Logger _log = new Logger(nameof(WrapUpService));
        private readonly Core _core;
        /// <summary>
        /// Registered actions are never removed here. An action added twice runs twice.
        /// </summary>
        private readonly List<Action<DialogueConnectedEventArgs>> _connectedActions;
        private readonly List<Action<DialogueDisconnectedEventArgs>> _disconnectedActions;
        private readonly List<Action> _huntActions;
        private readonly List<Action> _outboundActions;
        /// <summary>
        /// Discharge-started and discharge-extended events share this one list, so subscribers get
        /// the same callback for both.
        /// </summary>
        private readonly List<Action<AgentDischargeEventArgs>> _agentDischargeActions;
        private readonly List<Action<AgentDischargeEndedEventArgs>> _agentDischargeEndedActions;
        private readonly List<Action<WrapUpEventArgs>> _wrapUpReceivedActions;

        public WrapUpService(Core core)
        {
            _log.Debug("ctor");
            _core = core;
            _connectedActions = new List<Action<DialogueConnectedEventArgs>>();
            _disconnectedActions = new List<Action<DialogueDisconnectedEventArgs>>();
            _huntActions = new List<Action>();
            _outboundActions = new List<Action>();
            _agentDischargeActions = new List<Action<AgentDischargeEventArgs>>();
            _agentDischargeEndedActions = new List<Action<AgentDischargeEndedEventArgs>>();
            _wrapUpReceivedActions = new List<Action<WrapUpEventArgs>>();
        }

        /// <summary>
        /// Run this once. A second call subscribes every handler again, which doubles every
        /// callback. ConversationService must already be registered with the container.
        /// </summary>
        public void Init()
        {
            _core.WrapUpManager.DialogueConnected += OnDialogueConnected;
            _core.WrapUpManager.DialogueDisconnected += OnDialogueDisconnected;
            _core.WrapUpManager.AgentDischargeStarted += OnAgentDischargeStarted;
            _core.WrapUpManager.AgentDischargeExtendend += OnAgentDischargeExtended;
            _core.WrapUpManager.AgentDischargeEnded += OnAgentDischargeEnded;
            _core.WrapUpManager.WrapUpReceived += OnWrapUpReceived;

            ConversationService conversationService = Ioc.Default.GetRequiredService<ConversationService>();
            conversationService.RegisterOnHunt(OnWrapUpHunt);
            conversationService.RegisterOnOutbound(OnWrapUpOutbound);
        }

        public void RegisterOnDialogueConnected(Action<DialogueConnectedEventArgs> action)
        {
            _connectedActions.Add(action);
        }

        public void RegisterOnDialogueDisconnected(Action<DialogueDisconnectedEventArgs> action)
        {
            _disconnectedActions.Add(action);
        }

        public void RegisterOnWrapUpHunt(Action action)
        {
            _huntActions.Add(action);
        }

        public void RegisterOnWrapUpOutbound(Action action)
        {
            _outboundActions.Add(action);
        }

        public void RegisterOnAgentDischarge(Action<AgentDischargeEventArgs> action)
        {
            _agentDischargeActions.Add(action);
        }

        public void RegisterOnAgentDischargeEnded(Action<AgentDischargeEndedEventArgs> action)
        {
            _agentDischargeEndedActions.Add(action);
        }

        public void RegisterOnWrapUpReceived(Action<WrapUpEventArgs> action)
        {
            _wrapUpReceivedActions.Add(action);
        }

        /// <summary>
        /// uccName is only logged, not passed to the core manager. The awaited call's result is not
        /// used here.
        /// </summary>
        public async Task GetWrapUpTimeAsync(string uccName, string agentSipUri)
        {
            _log.Debug($"{nameof(GetWrapUpTimeAsync)} {uccName} {agentSipUri}");

            try
            {
                await _core.WrapUpManager.GetWrapUpTimeAsync(agentSipUri);
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(GetWrapUpTimeAsync)} error", ex);
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so the caller cannot tell whether the increase
        /// succeeded.
        /// </summary>
        public async Task IncreaseWrapUpTimeAsync(string agentSipUri, int time)
        {
            _log.Debug($"{nameof(IncreaseWrapUpTimeAsync)} {agentSipUri} {time}");
            try
            {
                await _core.WrapUpManager.IncreaseWrapUpTimeAsync(agentSipUri, time);
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(IncreaseWrapUpTimeAsync)} error", ex);
            }
        }

        /// <summary>
        /// As with the query, uccName is only logged.
        /// </summary>
        public async Task CancelWrapUpAsync(string uccName, string agentSipUri)
        {
            _log.Debug($"{nameof(CancelWrapUpAsync)} {uccName} {agentSipUri}");
            try
            {
                await _core.WrapUpManager.CancelWrapUpAsync(agentSipUri);
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(CancelWrapUpAsync)} error", ex);
            }
        }

        private void OnDialogueConnected(object sender, DialogueConnectedEventArgs args)
        {
            _log.Debug($"{nameof(OnDialogueConnected)} {args.UccName} {args.AgentSipUri} {args.Since} {args.DefaultDischargeTime}");
            // An exception in one action stops the remaining actions and propagates back to the
            // event's raiser. The same holds for every handler below.
            foreach (Action<DialogueConnectedEventArgs> action in _connectedActions)
            {
                action.Invoke(args);
            }
        }

        private void OnDialogueDisconnected(object sender, DialogueDisconnectedEventArgs args)
        {
            _log.Debug($"{nameof(OnDialogueDisconnected)} {args.UccName} {args.AgentSipUri} {args.Since}");
            foreach (Action<DialogueDisconnectedEventArgs> action in _disconnectedActions)
            {
                action.Invoke(args);
            }
        }

        private void OnAgentDischargeStarted(object sender, AgentDischargeEventArgs args)
        {
            _log.Debug($"{nameof(OnAgentDischargeStarted)} {args.AgentSipUri} {args.DurationMs}");
            foreach (Action<AgentDischargeEventArgs> action in _agentDischargeActions)
            {
                action.Invoke(args);
            }
        }

        /// <summary>
        /// This uses the same list as discharge start, so each action receives the updated duration
        /// through the same callback.
        /// </summary>
        private void OnAgentDischargeExtended(object sender, AgentDischargeEventArgs args)
        {
            _log.Debug($"{nameof(OnAgentDischargeExtended)} {args.AgentSipUri} {args.DurationMs}");
            foreach (Action<AgentDischargeEventArgs> action in _agentDischargeActions)
            {
                action.Invoke(args);
            }
        }

        private void OnAgentDischargeEnded(object sender, AgentDischargeEndedEventArgs args)
        {
            _log.Debug($"{nameof(OnAgentDischargeEnded)} {args.AgentSipUri} {args.EndedAt}");
            foreach (Action<AgentDischargeEndedEventArgs> action in _agentDischargeEndedActions)
            {
                action.Invoke(args);
            }
        }

        private void OnWrapUpReceived(object sender, WrapUpEventArgs args)
        {
            _log.Debug($"{nameof(OnWrapUpReceived)} {args.UccName} {args.AgentUri} {args.Time}");
            foreach (Action<WrapUpEventArgs> action in _wrapUpReceivedActions)
            {
                action.Invoke(args);
            }
        }

        private void OnWrapUpHunt(ConversationSession session)
        {
            _log.Info("OnWrapUpHunt " + session.ConversationSessionData.ConversationId);
            // Only UCC conversations, meaning those with both a UCC name and an agent URI, trigger
            // hunt actions. Others are logged and skipped.
            if (string.IsNullOrEmpty(session.ConversationSessionData.UccName) ||
                string.IsNullOrEmpty(session.ConversationSessionData.AgentUri))
            {
                _log.Info("OnWrapUpHunt No Ucc conversation");
                return;
            }

            foreach (Action action in _huntActions)
            {
                // Hunt actions receive no arguments. Anything they need about the session must
                // come from elsewhere.
                action.Invoke();
            }
        }

        private void OnWrapUpOutbound(ConversationSession session)
        {
            _log.Info("OnWrapUpOutbound " + session.ConversationSessionData.ConversationId);
            // Applies the same UCC-only rule as hunt, here for outbound conversations.
            if (string.IsNullOrEmpty(session.ConversationSessionData.UccName) ||
                string.IsNullOrEmpty(session.ConversationSessionData.AgentUri))
            {
                _log.Info("OnWrapUpOutbound No Ucc conversation");
                return;
            }

            foreach (Action action in _outboundActions)
            {
                action.Invoke();
            }
        }
    }
}
