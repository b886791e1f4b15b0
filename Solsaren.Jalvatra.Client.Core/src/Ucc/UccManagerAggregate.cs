using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// One of the Core's managers, gathering that kind of manager over the added contact centres:
    /// it relays the events of each contact centre's manager, from every contact centre or only
    /// from the selected one, until the contact centre is removed.
    /// </summary>
    internal abstract class UccManagerAggregate
    {
        private readonly Core _core;
        private readonly bool _fromSelectedOnly;
        private readonly Dictionary<IUccManager, List<Action>> _unsubscribes;

        protected UccManagerAggregate(Core core, bool fromSelectedOnly)
        {
            _core = core;
            _fromSelectedOnly = fromSelectedOnly;
            _unsubscribes = new Dictionary<IUccManager, List<Action>>();
        }

        /// <summary>
        /// The selected contact centre; null while none is.
        /// </summary>
        protected IUccManager Selected => _core.SelectedUccManager;

        /// <summary>
        /// The contact centre a call without one goes to: the selected one.
        /// </summary>
        protected IUccManager Target => _core.SelectedUccManager ?? throw new InvalidOperationException("No contact centre is selected");

        protected IEnumerable<IUccManager> UccManagers => _core.UccManagers;

        internal void Attach(IUccManager uccManager)
        {
            lock (_unsubscribes)
            {
                _unsubscribes[uccManager] = new List<Action>();
            }

            Subscribe(uccManager);
        }

        internal void Detach(IUccManager uccManager)
        {
            List<Action> unsubscribes;
            lock (_unsubscribes)
            {
                if (!_unsubscribes.Remove(uccManager, out unsubscribes))
                {
                    return;
                }
            }

            foreach (var unsubscribe in unsubscribes)
            {
                unsubscribe();
            }
        }

        /// <summary>
        /// Relays the events of this contact centre's manager of the kind, with Relay.
        /// </summary>
        protected abstract void Subscribe(IUccManager uccManager);

        /// <summary>
        /// Hands on one event of a contact centre's manager to this manager's listeners (raise gives
        /// them), with the sender and arguments as they came.
        /// </summary>
        protected void Relay<TArgs>(IUccManager uccManager, Action<EventHandler<TArgs>> subscribe, Action<EventHandler<TArgs>> unsubscribe, Func<EventHandler<TArgs>> raise)
        {
            EventHandler<TArgs> handler = (sender, args) =>
            {
                if (!_fromSelectedOnly || ReferenceEquals(_core.SelectedUccManager, uccManager))
                {
                    raise()?.Invoke(sender, args);
                }
            };

            subscribe(handler);
            lock (_unsubscribes)
            {
                _unsubscribes[uccManager].Add(() => unsubscribe(handler));
            }
        }
    }
}
