/*
 * Fans out agent state changes from every contact centre manager in the core to registered
 * callbacks, passing the name of the manager that raised each change. Managers present at
 * construction and those added later are subscribed, and removed ones are unsubscribed, so every
 * live manager feeds the same handler.
 */
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Snapper.Service
{
    public class AgentStateService
    {
        private static readonly Logger _log = new Logger("AgentStateService");

        private readonly ICore _core;
        /// <summary>
        /// Callbacks run in registration order for every state change; nothing here removes them.
        /// </summary>
        private readonly List<Action<string, AgentStateEventArgs>> _actions;

        public AgentStateService(ICore core)
        {
            _log.Debug(".ctor");

            _core = core;
            _actions = new List<Action<string, AgentStateEventArgs>>();

            _core.UccManagerAdded += OnUccManagerAdded;
            _core.UccManagerRemoved += OnUccManagerRemoved;

            foreach (IUccManager uccManager in _core.UccManagers)
            {
                uccManager.AgentStateChanged += OnAgentStateChanged;
            }
        }

        public void RegisterOnAgentStateChanged(Action<string, AgentStateEventArgs>? action)
        {
            _actions.Add(action!);
        }

        private void OnUccManagerAdded(object? sender, UccManagerEventArgs args)
        {
            _log.Debug("OnUccManagerAdded " + args.UccManager.Name);
            args.UccManager.AgentStateChanged += OnAgentStateChanged;
        }

        private void OnUccManagerRemoved(object? sender, UccManagerEventArgs args)
        {
            _log.Debug("OnUccManagerRemoved " + args.UccManager.Name);
            args.UccManager.AgentStateChanged -= OnAgentStateChanged;
        }

        /// <summary>
        /// The sender is cast to the raising manager to read its name, so the event must be raised
        /// with the manager as its sender.
        /// </summary>
        private void OnAgentStateChanged(object? sender, AgentStateEventArgs args)
        {
            _log.Debug($"{nameof(OnAgentStateChanged)} Formal: {args.Formal}, Active: {args.Active}, Roles: {args.UccRole}");
            
            var uccManager = (IUccManager?)sender;
            foreach (Action<string, AgentStateEventArgs> action in _actions)
            {
                action(uccManager!.Name, args);
            }
        }
    }
}
