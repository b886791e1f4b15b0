/*
 * Keeps one ConversationSession per call identifier and passes events on to callback lists that
 * other code registers. The events come from the core's conversation manager, from its UCC
 * managers, from each session's voice modality and from context channels. Init must run after
 * construction: it hooks the core's events and replays the managers and conversations that already
 * exist. Sessions are created on demand by conversation, hunt, outbound or supervisor events. They
 * are removed when their conversation is removed or their voice modality reports a disconnect, and
 * they are matched case-insensitively by conversation id.
 */
namespace Solsaren.Jalvatra.Snapper.Service;

using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Client.Core;
using Solsaren.Jalvatra.Client.Core.Generic;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Interface.Conversation.ContextChannel;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.Interface.Ucc;

public class ConversationService
{
    private static readonly Logger _log = new("ConversationService");
    private readonly Core _core;

    public ConversationService(Core core)
    {
        _log.Debug("ctor", caller: ".ctor");
        _core = core;
       
        // All callback lists start empty and only the Register methods add to them; the
        // constructor hooks no core events, so nothing is tracked until Init runs.
        Sessions = new List<ConversationSession>();

        _notifyActions = new List<Action<ConversationSession>>();
        _connectActions = new List<Action<ConversationSession>>();
        _connectingActions = new List<Action<ConversationSession>>();
        _disconnectActions = new List<Action<ConversationSession>>();

        _huntActions = new List<Action<ConversationSession>>();
        _outboundActions = new List<Action<ConversationSession>>();

        _contextChannelDataReceivedActions = new List<Action<object, ContextEventArgs>>();
        _contextChannelDataObserverActions = new List<Action<ContextChannelData>>();
    }

    /// <summary>
    /// This is the live list that CreateSession adds to and RemoveSession removes from, so callers
    /// see its current contents rather than a snapshot.
    /// </summary>
    public List<ConversationSession> Sessions { get; }

    public void Init()
    {
        // register event-handlers
        _core.UccManagerAdded += OnUccManagerAdded;
        _core.UccManagerRemoved += OnUccManagerRemoved;

        // Replays the managers already present so their hunt and outbound events are hooked in the
        // same way as for managers added later.
        foreach (var uccManager in _core.UccManagers)
        {
            OnUccManagerAdded(_core, new UccManagerEventArgs(uccManager));
        }

        // check conversation manager
        if (_core.ConversationManager is null)
        {
            // Without a conversation manager, no conversation events are subscribed and no session
            // ever gets a conversation, so the context-channel methods find no channel.
            return;
        }

        // register event-handlers
        _core.ConversationManager.ConversationAdded += OnConversationAdded;
        _core.ConversationManager.ConversationRemoved += OnConversationRemoved;

        // process existing conversations
        foreach (var conversation in _core.ConversationManager.Conversations)
        {
            // Replays existing conversations through the same handler as new ones, so each gets a
            // session and a replay of its current voice state.
            OnConversationAdded(_core.ConversationManager, new ConversationManagerEventArgs(conversation));
        }
    }

    /// <summary>
    /// Write-only: setting it just makes sure a session exists for that id, with no conversation
    /// attached until a matching conversation arrives; setting the same id again reuses that
    /// session.
    /// </summary>
    public string SupervisorConversationId { set => GetOrCreateSession(value); }
    
    /// <summary>
    /// Does nothing when no session exists for the id or the session has no conversation yet, so
    /// call it once the conversation is attached. Every observer name is added with the same
    /// handler, which forwards the data to the data-observer actions.
    /// </summary>
    public void RegisterContextChannel(string conversationId, string[] dataObservers)
    {
        var ctxChannel = FindContextChannel(conversationId);
        if(ctxChannel is null)
        {
            return;
        }

        ctxChannel.ContextChannelDataReceived += OnContextChannelDataReceived;
        foreach(var dataObserver in dataObservers)
        {
            ctxChannel.AddDataObserver(dataObserver, OnDataObserverDataReceived);
        }
    }

    /// <summary>
    /// Undoes RegisterContextChannel; pass the same observer names so each one is removed with the
    /// same handler it was added with.
    /// </summary>
    public void DeRegisterContextChannel(string conversationId, string[] dataObservers)
    {
        var ctxChannel = FindContextChannel(conversationId);
        if(ctxChannel is null)
        {
            return;
        }
        ctxChannel.ContextChannelDataReceived -= OnContextChannelDataReceived;
        foreach(var dataObserver in dataObservers)
        {
            ctxChannel.RemoveContextDataTypeForObserver(dataObserver, OnDataObserverDataReceived);
        }
    }

    /// <summary>
    /// Each Register method appends without de-duplication or a way to remove: actions run in
    /// registration order, and an action registered twice runs twice.
    /// </summary>
    public void RegisterOnModalityNotified(Action<ConversationSession> action)
    {
        _notifyActions.Add(action);
    }

    public void RegisterOnModalityConnected(Action<ConversationSession> action)
    {
        _connectActions.Add(action);
    }

    public void RegisterOnModalityConnecting(Action<ConversationSession> action)
    {
        _connectingActions.Add(action);
    }

    public void RegisterOnModalityDisconnected(Action<ConversationSession> action)
    {
        _disconnectActions.Add(action);
    }

    public void RegisterOnHunt(Action<ConversationSession> action)
    {
        _huntActions.Add(action);
    }

    public void RegisterOnOutbound(Action<ConversationSession> action)
    {
        _outboundActions.Add(action);
    }

    public void RegisterOnContextChannelDataReceived(Action<object, ContextEventArgs> action)
    {
        _contextChannelDataReceivedActions.Add(action);
    }

    public void RegisterOnContextChannelDataObserverDataReceived(Action<ContextChannelData> action)
    {
        _contextChannelDataObserverActions.Add(action);
    }

    /// <summary>
    /// Like the register calls, drops the data without notice when the id has no session or the
    /// session has no conversation.
    /// </summary>
    public void SubmitToContextChannel(string conversationId, string contextData)
    {
        var ctxChannel = FindContextChannel(conversationId);
        if (ctxChannel is null)
        {
            return;
        }

        _log.Debug ($"SubmitToContextChannel {contextData}", caller: nameof (SubmitToContextChannel));
        // Resolved from the default container on every call; GetRequiredService throws if
        // ClientService is not registered.
        var client = Ioc.Default.GetRequiredService<ClientService>();
        ctxChannel.Submit(new ContextChannelData (contextData: contextData, contentType: "plain/text", applicationId: client.ContextChannelApplicationId));
    }

    #region Conversation Manager Events

    /// <summary>
    /// Property changes are subscribed before the id check because a conversation may arrive
    /// without a call identifier and only get one later; OnConversationPropertyChanged then creates
    /// the session.
    /// </summary>
    private void OnConversationAdded(
        object sender,
        ConversationManagerEventArgs args)
    {
        var conversation = args.Conversation;
        var conversationId = (string) conversation.Properties [ConversationProperty.CallIdentifier];
        conversation.PropertyChanged += OnConversationPropertyChanged;
        
        if(string.IsNullOrEmpty(conversationId))
        {
            return;
        }
            
        _log.Debug ($"OnConversationAdded {conversationId}", caller: nameof (OnConversationAdded));
        var session = GetOrCreateSession(conversationId);
        session.Conversation = conversation;
        // Replays the current voice state, so listeners get Notified, Connecting or Connected for
        // a conversation that was already in that state when it appeared.
        this.SessionNotifyModality (conversationId: conversationId); // simulate notify
    }
    
    private void OnConversationRemoved(
        object sender,
        ConversationManagerEventArgs args)
    {
        var conversation = args.Conversation;
        var conversationId = (string) conversation.Properties [ConversationProperty.CallIdentifier];
        if(!string.IsNullOrEmpty(conversationId))
        {
            _log.Debug ($"OnConversationRemoved {conversationId}", caller: nameof (OnConversationRemoved));
        }
        conversation.PropertyChanged -= OnConversationPropertyChanged;
        // DisconnectSession raises Disconnect only when voice is not Idle, and the disconnect
        // handler already removes the session, so RemoveSession then finds nothing. If voice is
        // Idle, the session is removed with no disconnect callbacks.
        this.DisconnectSession (conversationId);
        this.RemoveSession(conversationId);
    }

    private void OnConversationPropertyChanged(
        object sender,
        ConversationPropertyChangedEventArgs args)
    {

        var property = args.Property;

        // Only the call identifier matters; when it becomes non-empty the conversation is linked
        // to its session as in OnConversationAdded.
        if(property == ConversationProperty.CallIdentifier)
        {
            
            var conversationId = (string)args.Value;

            if(string.IsNullOrEmpty(conversationId))
            {
                return;
            }

            _log.Debug ($"{nameof (OnConversationPropertyChanged)} {args.Property} {args.Value}", caller: nameof (OnConversationPropertyChanged));
            var conversation = (IConversation) sender;
            var session = GetOrCreateSession(conversationId);
            
            if (session is not null)
            {
                // Attaching the conversation moves the session's voice-state subscription onto it,
                // then the current state is replayed.
                session.Conversation = conversation;
                SessionNotifyModality(conversationId);
            }
        }
        return;
    }
    
    #endregion

    #region UccManager Events

    private void OnUccManagerAdded(
        object sender,
        UccManagerEventArgs args)
    {
        // Only hunt and outbound events are hooked per UCC manager; OnUccManagerRemoved unhooks
        // the same two handlers.
        args.UccManager.HuntEvent += OnUccManagerHuntEvent;
        args.UccManager.OutboundInterceptedEvent += OnOutboundInterceptedEvent;
    }

    private void OnUccManagerRemoved(
        object sender,
        UccManagerEventArgs args)
    {
        args.UccManager.HuntEvent -= OnUccManagerHuntEvent;
        args.UccManager.OutboundInterceptedEvent -= OnOutboundInterceptedEvent;
    }

    private void OnUccManagerHuntEvent(
        object sender,
        CurrentlyHuntingEventArgs args)
    {
        // The sender must be an IUccManager; its name is stored on the session.
        var uccManager = (IUccManager) sender;
        
        _log.Debug ($"{nameof (OnUccManagerHuntEvent)} {uccManager.Name} {args.ConversationId}", caller: nameof (OnUccManagerHuntEvent));

        var conversationId = args.ConversationId;
        // A hunt event may come before or after the conversation itself; either way the session
        // for its id is created or reused. Correlation id, manager name and agent URI are
        // overwritten on each event before the hunt actions run.
        var session = GetOrCreateSession(conversationId);
        session.ConversationSessionData.AudioSessionCorrelationId = args.AudioSessionCorrelationId;
        session.ConversationSessionData.UccName = uccManager.Name;
        session.ConversationSessionData.AgentUri = args.AgentUri;
        foreach(var action in _huntActions)
        {
            action.Invoke(session);
        }
    }

    private void OnOutboundInterceptedEvent(
        object sender,
        OutboundInterceptedEventArgs args)
    {
        var uccManager = (IUccManager) sender;

        _log.Debug ($"{nameof (OnOutboundInterceptedEvent)} {uccManager.Name} {args.ConversationId}", caller: nameof (OnOutboundInterceptedEvent));

        var conversationId = args.ConversationId;
        // Same session handling as a hunt event, but the outbound actions are run afterwards.
        var session = GetOrCreateSession(conversationId);            
        session.ConversationSessionData.AudioSessionCorrelationId = args.AudioSessionCorrelationId;
        session.ConversationSessionData.UccName = uccManager.Name;
        session.ConversationSessionData.AgentUri = args.AgentUri;
        foreach(var action in _outboundActions)
        {
            action.Invoke(session);
        }
    }

    #endregion
    #region Context Channel Events
    private void OnContextChannelDataReceived(object sender, ContextEventArgs args)
    {
        // Passes the channel's sender and args through unchanged.
        foreach(var action in _contextChannelDataReceivedActions)
        {
            action.Invoke(sender, args);
        }
    }

    private void OnDataObserverDataReceived(ContextChannelData obj)
    {
        foreach(var action in _contextChannelDataObserverActions)
        {
            action.Invoke(obj);
        }
    }
    #endregion
    #region private methods

    /// <summary>
    /// Looks up first and creates only on a miss; CreateSession is called only from here, so an id
    /// never gets two sessions.
    /// </summary>
    private ConversationSession? GetOrCreateSession(string conversationId)
    {
        var session = FindSession(conversationId);
        session ??= CreateSession(conversationId);
        return session;
    }

    private ConversationSession? FindSession(string conversationId)
    {
        // Ordinal, case-insensitive match: "Call-1" and "CALL-1" share one session, and the first
        // match in the list wins.
        return Sessions.FirstOrDefault(s => s.ConversationSessionData.ConversationId.Equals(conversationId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Null when the id has no session or the session has no conversation; the conversation's
    /// ContextChannel itself may also be null.
    /// </summary>
    private IContextChannel? FindContextChannel(string conversationId)
    {
        var session = FindSession(conversationId);
        if(session is null)
        {
            return null;
        }

        return session.Conversation?.ContextChannel;
    }

    private ConversationSession CreateSession(string conversationId)
    {
        var session = new ConversationSession(conversationId);
        // The session's events are wired to this service's handlers, so state changes the session
        // reports reach the registered action lists.
        session.Notified += OnConversationSessionNotified;
        session.Connect += OnConversationSessionConnect;
        session.Connecting += OnConversationSessionConnecting;
        session.Disconnect += OnConversationSessionDisconnect;

        Sessions.Add(session);
        return session;
    }

    private void RemoveSession(string conversationId)
    {
        var session = FindSession(conversationId);
        if (session is not null)
        {
            // Clearing Conversation first unhooks the session from voice state changes; its events
            // are then unhooked so a removed session triggers no further callbacks.
            session.Conversation = null;
            session.Notified -= OnConversationSessionNotified;
            session.Connect -= OnConversationSessionConnect;
            session.Connecting -= OnConversationSessionConnecting;
            session.Disconnect -= OnConversationSessionDisconnect;

            Sessions.Remove(session);
        }
    }

    private void SessionNotifyModality(string conversationId)
    {
        var session = FindSession(conversationId);
        if (session is not null)
        {
            // Expects a conversation already attached, as both callers set it just before. The
            // state is read once, so at most one branch runs; other states, such as Idle, raise
            // nothing.
            var modalityState = session.Conversation.Modalities[ModalityTypes.Voice].State;
            if (modalityState == ModalityState.Connected)
            {
                _log.Info("InitSession - Connected " + session.ConversationSessionData.ConversationId, caller: nameof (SessionNotifyModality));
                session.InvokeConnect();
            }

            if (modalityState == ModalityState.Connecting)
            {
                _log.Info("InitSession - Connecting " + session.ConversationSessionData.ConversationId, caller: nameof (SessionNotifyModality));
                session.InvokeConnecting();
            }

            if (modalityState == ModalityState.Notified)
            {
                _log.Info("InitSession - Notified " + session.ConversationSessionData.ConversationId, caller: nameof (SessionNotifyModality));
                session.InvokeNotified();
            }
        }
    }

    private void DisconnectSession(string conversationId)
    {
        var session = FindSession(conversationId);
        if (session?.Conversation is not null)
        {
            var modalityState = session.Conversation.Modalities[ModalityTypes.Voice].State;            
            // Idle counts as already disconnected, so no Disconnect is raised for it.
            if(modalityState != ModalityState.Idle)
            {
                _log.Debug ($"DisconnectSession {session.ConversationSessionData.ConversationId}", caller: nameof (DisconnectSession));
                session.InvokeDisconnect();
            }
        }
    }

    private void OnConversationSessionNotified(ConversationSession session)
    {
        _log.Debug ($"OnConversationSessionNotified {session.ConversationSessionData.ConversationId}", caller: nameof (OnConversationSessionNotified));
        foreach (var action in _notifyActions)
        {
            action.Invoke(session);
        }
    }

    private void OnConversationSessionConnect(ConversationSession session)
    {
        _log.Debug ($"OnConversationSessionConnect {session.ConversationSessionData.ConversationId}", caller: nameof (OnConversationSessionConnect));
        foreach (var action in _connectActions)
        {
            action.Invoke(session);
        }
    }

    private void OnConversationSessionConnecting(ConversationSession session)
    {
        _log.Debug ($"OnConversationSessionConnecting {session.ConversationSessionData.ConversationId}", caller: nameof (OnConversationSessionConnecting));
        foreach (var action in _connectingActions)
        {
            action.Invoke(session);
        }
    }

    private void OnConversationSessionDisconnect(ConversationSession session)
    {
        _log.Debug ($"OnConversationSessionDisconnect {session.ConversationSessionData.ConversationId}", caller: nameof (OnConversationSessionDisconnect));
        // Actions run before removal, so they still find the session in Sessions with its
        // conversation attached.
        foreach (var action in _disconnectActions)
        {
            action.Invoke(session);
        }

        // Because the session raises Disconnect on its own move to Idle, this also drops sessions
        // whose call ends without a ConversationRemoved event.
        RemoveSession(session.ConversationSessionData.ConversationId);
    }

    #endregion

    #region private

    /// <summary>
    /// One list per event kind, created in the constructor and never replaced.
    /// </summary>
    private readonly List<Action<ConversationSession>> _notifyActions;
    private readonly List<Action<ConversationSession>> _connectActions;
    private readonly List<Action<ConversationSession>> _connectingActions;
    private readonly List<Action<ConversationSession>> _disconnectActions;

    private readonly List<Action<ConversationSession>> _huntActions;
    private readonly List<Action<ConversationSession>> _outboundActions;
    private readonly List<Action<object, ContextEventArgs>> _contextChannelDataReceivedActions;
    private readonly List<Action<ContextChannelData>> _contextChannelDataObserverActions;
    #endregion
}
