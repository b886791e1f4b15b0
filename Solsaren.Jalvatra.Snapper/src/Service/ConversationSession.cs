/*
 * Holds one conversation id with its session data and turns voice modality state changes of the
 * attached conversation into Notified, Connecting, Connect and Disconnect events. It also records
 * the last old and new states and the call direction. Setting Conversation moves the state-change
 * subscription, and the public Invoke methods let the owning service replay the current state.
 */
namespace Solsaren.Jalvatra.Snapper.Service;

using System;
using Solsaren.Jalvatra.Client.Core.Generic;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Generic;

public class ConversationSession
{
    private static readonly Logger _log = new(nameof(ConversationSession));
    
    private IConversation? _conversation;

    public ConversationSession(string conversationId)
    {
        this.ConversationSessionData = new ConversationSessionData{ConversationId = conversationId};
    }

    public event Action<ConversationSession>? Notified;

    public event Action<ConversationSession>? Connect;

    public event Action<ConversationSession>? Connecting;

    public event Action<ConversationSession>? Disconnect;

    public ConversationSessionData ConversationSessionData { get; }

    /// <summary>
    /// The setter unhooks the old voice modality before hooking the new one, so at most one
    /// conversation feeds this session; assigning null only detaches.
    /// </summary>
    public IConversation? Conversation
    {
        get => _conversation;
        set
        {
            if (_conversation is not null)
            {
                _conversation.Modalities[ModalityTypes.Voice].StateChanged -= OnModalityStateChanged;
            }

            _conversation = value;
            
            if (_conversation is not null)
            {
                _conversation.Modalities[ModalityTypes.Voice].StateChanged += OnModalityStateChanged;
            }
        }
    }

    public void InvokeNotified()
    {
        Notified?.Invoke(this);
    }

    public void InvokeConnect()
    {
        Connect?.Invoke(this);
    }

    public void InvokeConnecting()
    {
        Connecting?.Invoke(this);
    }

    public void InvokeDisconnect()
    {
        Disconnect?.Invoke(this);
    }

    /// <summary>
    /// Direction comes from the state being left: leaving Notified means inbound, leaving
    /// Connecting means outbound, and any other state keeps the previous direction. For example,
    /// Notified to Connected sets Inbound and raises Connect, while Connected to Idle keeps the
    /// direction and raises Disconnect.
    /// </summary>
    private void OnModalityStateChanged(object? sender, ModalityStateChangedEventArgs e)
    {
        _log.Debug ($"OnModalityStateChanged {e.OldState} {e.NewState}", caller: nameof (OnModalityStateChanged));
        this.ConversationSessionData.OldState = e.OldState;
        this.ConversationSessionData.NewState = e.NewState;
        if (e.OldState == ModalityState.Notified)
        {
            this.ConversationSessionData.ConversationDirection = ConversationDirection.Inbound;
        }
        else if (e.OldState == ModalityState.Connecting)
        {
            this.ConversationSessionData.ConversationDirection = ConversationDirection.Outbound;
        }
        if (e.NewState == ModalityState.Connected)
        {
            InvokeConnect();
        }

        if (e.NewState == ModalityState.Connecting)
        {
            InvokeConnecting();
        }

        if (e.NewState == ModalityState.Notified)
        {
            InvokeNotified();
        }

        if (e.NewState == ModalityState.Idle)
        {
            InvokeDisconnect();
        }
    }
}
