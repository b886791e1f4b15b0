namespace Solsaren.Jalvatra.Snapper.Service;

using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Model;

/// <summary>
/// The agent's call history as the program sees it: a call of the selected contact centre that is
/// offered to the agent (hunt) or that the agent dials (outbound) is followed through the contact
/// centre's session of it until it leaves the agent or ends, and then kept as a CallHistoryModel for
/// as long as the program runs.
/// </summary>
public class CallHistoryService
{
    private static readonly Logger _log = new(nameof(CallHistoryService));

    private readonly ISessionManager _sessionManager;
    private readonly IIdentityService _identityService;
    private readonly TimeProvider _clock;
    private readonly object _sync = new();
    private readonly List<CallHistoryModel> _calls = new();

    /// <summary>
    /// The calls that began and did not end yet, by call id.
    /// </summary>
    private readonly Dictionary<string, OngoingCall> _ongoingCalls = new(StringComparer.OrdinalIgnoreCase);

    private IUccManager? _uccManager;

    /// <summary>
    /// The session manager is the one of the selected contact centre (the Core's), which tells when a
    /// call's session is added and removed.
    /// </summary>
    public CallHistoryService(ISessionManager sessionManager, IIdentityService identityService, TimeProvider clock)
    {
        _log.Debug("ctor", caller: ".ctor");
        _sessionManager = sessionManager;
        _identityService = identityService;
        _clock = clock;

        _sessionManager.UccSessionAdded += OnUccSessionAdded;
        _sessionManager.UccSessionRemoved += OnUccSessionRemoved;
    }

    /// <summary>
    /// A call ended and went into the history; raised on the thread the contact centre's event came on.
    /// </summary>
    public event Action<CallHistoryModel>? CallAdded;

    private DateTime Now => _clock.GetLocalNow().DateTime;

    /// <summary>
    /// Follows the calls of <paramref name="uccManager"/>, the selected contact centre, from now on; null
    /// follows none. The history shows the calls of the selected contact centre only.
    /// </summary>
    public void ConfigureUcc(IUccManager? uccManager)
    {
        List<string> left;
        lock (_sync)
        {
            if (ReferenceEquals(_uccManager, uccManager))
            {
                return;
            }

            if (_uccManager != null)
            {
                _uccManager.HuntEvent -= OnHuntEvent;
                _uccManager.OutboundInterceptedEvent -= OnOutboundInterceptedEvent;
            }

            left = _ongoingCalls.Keys.ToList();
            _uccManager = uccManager;

            if (_uccManager != null)
            {
                _uccManager.HuntEvent += OnHuntEvent;
                _uccManager.OutboundInterceptedEvent += OnOutboundInterceptedEvent;
            }
        }

        // Only the selected contact centre's sessions are told of, so a call still going at the one
        // left would never be seen to end: it ends here.
        foreach (var callId in left)
        {
            End(callId);
        }
    }

    /// <summary>
    /// The calls of the selected contact centre of one kind (of every kind for null) by day: the latest
    /// day first, and in each day the latest call first.
    /// </summary>
    public IReadOnlyList<IGrouping<DateTime, CallHistoryModel>> Days(CallHistoryType? type)
    {
        lock (_sync)
        {
            return OfSelectedUcc()
                .Where(c => type == null || c.Category == type)
                .OrderByDescending(c => c.TimeOfCall)
                .GroupBy(c => c.TimeOfCall.Date)
                .ToList();
        }
    }

    /// <summary>
    /// The other calls with the contact of <paramref name="call"/> at the selected contact centre, the
    /// latest first.
    /// </summary>
    public IReadOnlyList<CallHistoryModel> RelatedTo(CallHistoryModel call)
    {
        lock (_sync)
        {
            return OfSelectedUcc()
                .Where(c => c != call && SameContact(c, call))
                .OrderByDescending(c => c.TimeOfCall)
                .ToList();
        }
    }

    public void Delete(CallHistoryModel call)
    {
        lock (_sync)
        {
            _calls.Remove(call);
        }
    }

    /// <summary>
    /// Deletes <paramref name="call"/> and every other call with its contact at the selected contact
    /// centre, and gives the calls deleted.
    /// </summary>
    public IReadOnlyList<CallHistoryModel> DeleteRelated(CallHistoryModel call)
    {
        lock (_sync)
        {
            var deleted = OfSelectedUcc().Where(c => c == call || SameContact(c, call)).ToList();
            _calls.RemoveAll(deleted.Contains);
            return deleted;
        }
    }

    private void OnHuntEvent(object? sender, CurrentlyHuntingEventArgs args)
    {
        _log.Debug($"{nameof(OnHuntEvent)} {args.ConversationId} {args.AgentUri}", caller: nameof(OnHuntEvent));
        Begin((IUccManager) sender!, args.ConversationId, args.AgentUri, CallHistoryType.Incoming);
    }

    private void OnOutboundInterceptedEvent(object? sender, OutboundInterceptedEventArgs args)
    {
        _log.Debug($"{nameof(OnOutboundInterceptedEvent)} {args.ConversationId} {args.AgentUri}", caller: nameof(OnOutboundInterceptedEvent));
        Begin((IUccManager) sender!, args.ConversationId, args.AgentUri, CallHistoryType.Outgoing);
    }

    private void OnUccSessionAdded(object? sender, SessionEventArgs args)
    {
        // A session that comes after its hunt or outbound event is joined to its call here.
        foreach (var session in args.Sessions)
        {
            OngoingCall? call;
            lock (_sync)
            {
                _ongoingCalls.TryGetValue(session.CallId ?? string.Empty, out call);
            }

            if (call != null)
            {
                Attach(call, session);
            }
        }
    }

    private void OnUccSessionRemoved(object? sender, SessionEventArgs args)
    {
        foreach (var session in args.Sessions)
        {
            // The session's last state counts before the call ends with it.
            Follow(session);
            End(session.CallId);
        }
    }

    private void OnSessionStateChanged(object? sender, SessionStateChanged args)
    {
        if (sender is ISession session)
        {
            Follow(session);
        }
    }

    /// <summary>
    /// Only calls of the logged-on agent are kept; a call offered again while it goes on stays the
    /// call it was.
    /// </summary>
    private void Begin(IUccManager uccManager, string callId, string agentUri, CallHistoryType category)
    {
        if (string.IsNullOrEmpty(callId) || !IsAgent(agentUri))
        {
            return;
        }

        OngoingCall call;
        lock (_sync)
        {
            if (_ongoingCalls.ContainsKey(callId))
            {
                return;
            }

            call = new OngoingCall(new CallHistoryModel { Category = category, TimeOfCall = Now, UCCName = uccManager.Name });
            _ongoingCalls[callId] = call;
        }

        var session = _sessionManager.Sessions.FirstOrDefault(s => callId.Equals(s.CallId, StringComparison.OrdinalIgnoreCase));
        if (session != null)
        {
            Attach(call, session);
        }
    }

    private void Attach(OngoingCall call, ISession session)
    {
        lock (_sync)
        {
            if (call.Session != null)
            {
                return;
            }

            call.Session = session;
            call.Model.SipUri = session.CustomerSipAddress;
            // A call handed on by another agent may carry that agent's acceptance already.
            call.AcceptedBefore = session.AcceptedSince;
        }

        session.SessionStateChanged += OnSessionStateChanged;
        Follow(session);
    }

    /// <summary>
    /// While the session is with the agent, the agent's acceptance (or, dialled out, the customer's
    /// answer) makes the call handled from then on; once it was with the agent and is no more (handed
    /// back to the queue or to another agent), the call ends for the agent.
    /// </summary>
    private void Follow(ISession session)
    {
        var left = false;
        lock (_sync)
        {
            if (!_ongoingCalls.TryGetValue(session.CallId ?? string.Empty, out var call))
            {
                return;
            }

            if (IsAgent(session.AgentSipAddress))
            {
                call.WasWithAgent = true;
                if (call.ConnectedAt == null && session.AcceptedSince != default && session.AcceptedSince != call.AcceptedBefore)
                {
                    call.ConnectedAt = Now;
                }
            }
            else
            {
                left = call.WasWithAgent;
            }
        }

        if (left)
        {
            End(session.CallId!);
        }
    }

    /// <summary>
    /// A call offered to the agent that the agent did not take is missed; the duration is the time
    /// connected, as hours, minutes and seconds. A call whose contact never became known is not kept.
    /// </summary>
    private void End(string callId)
    {
        CallHistoryModel model;
        OngoingCall? call;
        lock (_sync)
        {
            if (!_ongoingCalls.Remove(callId, out call))
            {
                return;
            }

            model = call.Model;
            model.IsHandled = call.ConnectedAt != null;
            if (model.Category == CallHistoryType.Incoming && !model.IsHandled)
            {
                model.Category = CallHistoryType.Missed;
            }

            model.Duration = (call.ConnectedAt is { } connectedAt ? Now - connectedAt : TimeSpan.Zero).ToString(@"hh\:mm\:ss");

            if (string.IsNullOrEmpty(model.SipUri))
            {
                _log.Warn($"{nameof(End)} call {callId} without a contact is not kept", caller: nameof(End));
            }
            else
            {
                _calls.Add(model);
            }
        }

        if (call.Session != null)
        {
            call.Session.SessionStateChanged -= OnSessionStateChanged;
        }

        if (!string.IsNullOrEmpty(model.SipUri))
        {
            _log.Debug($"{nameof(End)} {callId} {model.Category} {model.IsHandled} {model.Duration}", caller: nameof(End));
            CallAdded?.Invoke(model);
        }
    }

    private bool IsAgent(string? sipUri)
    {
        return _identityService.IsLoggedOn && !string.IsNullOrEmpty(sipUri)
            && sipUri.Equals(_identityService.AgentSipUri, StringComparison.OrdinalIgnoreCase);
    }

    private IEnumerable<CallHistoryModel> OfSelectedUcc()
    {
        var uccName = _uccManager?.Name;
        return uccName == null
            ? Enumerable.Empty<CallHistoryModel>()
            : _calls.Where(c => uccName.Equals(c.UCCName, StringComparison.OrdinalIgnoreCase));
    }

    private static bool SameContact(CallHistoryModel a, CallHistoryModel b)
    {
        return string.Equals(a.SipUri, b.SipUri, StringComparison.OrdinalIgnoreCase);
    }

    private sealed class OngoingCall
    {
        public OngoingCall(CallHistoryModel model)
        {
            Model = model;
        }

        public CallHistoryModel Model { get; }

        public ISession? Session { get; set; }

        public DateTime AcceptedBefore { get; set; }

        public bool WasWithAgent { get; set; }

        public DateTime? ConnectedAt { get; set; }
    }
}
