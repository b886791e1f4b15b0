/*
 * Passes the core's UCC manager added, removed and discovered events on to callback lists that
 * other code registers, and passes discovery requests through to the core. It subscribes in the
 * constructor, so events are forwarded from construction on. Actions registered later see only
 * later events, and managers that already exist are not replayed.
 */
namespace Solsaren.Jalvatra.Snapper.Service;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

public class CoreService
{
    private static readonly Logger _log = new("CoreService");
    private readonly ICore _core;

    public CoreService(ICore core)
    {
        _log.Debug("ctor", caller: ".ctor");
        _core = core;
        
        _actionsAdd = new List<Action<IUccManager>>();
        _actionsRemoved = new List<Action<IUccManager>>();
        _actionsDiscover = new List<Action<object, DiscoveredUccManager>>();

        _core.UccManagerAdded += OnCoreUccManagerAdded;
        _core.UccManagerRemoved += OnCoreUccManagerRemoved;
        _core.DiscoveredUccManager += OnDiscoveredUccManager;
    }

    /// <summary>
    /// Completes when the core's discovery task completes and returns no result itself; the core's
    /// DiscoveredUccManager event is forwarded separately to the discover actions.
    /// </summary>
    public async Task DiscoverAsync(IUccManager uccManager, string agentUri)
    {
        await _core.DiscoverAsync(uccManager, agentUri);
    }

    #region Actions

    /// <summary>
    /// Register methods append without de-duplication or removal; actions run in registration
    /// order.
    /// </summary>
    public void RegisterUccManagerAdd(Action<IUccManager> action)
    {
        _actionsAdd.Add(action);
    }

    public void RegisterUccManagerRemoved(Action<IUccManager> action)
    {
        _actionsRemoved.Add(action);
    }

    public void RegisterDiscoverdUccManager(Action<object, DiscoveredUccManager> action)
    {
        _actionsDiscover.Add(action);
    }

    private void OnCoreUccManagerAdded(object sender, UccManagerEventArgs args)
    {
        foreach (var action in _actionsAdd)
        {
            action.Invoke(args.UccManager);
        }
    }

    private void OnCoreUccManagerRemoved(object sender, UccManagerEventArgs args)
    {
        foreach (var action in _actionsRemoved)
        {
            action.Invoke(args.UccManager);
        }
    }

    private void OnDiscoveredUccManager(object sender, DiscoveredUccManager args)
    {
        foreach (var action in _actionsDiscover)
        {
            // Passes on the core's sender, not this service, together with the discovered manager.
            action.Invoke(sender, args);
        }
    }

    #endregion

    #region private

    private readonly List<Action<IUccManager>> _actionsAdd;
    private readonly List<Action<IUccManager>> _actionsRemoved;
    private readonly List<Action<object, DiscoveredUccManager>> _actionsDiscover;

    #endregion
}
