// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): the context channel of a call,
// which carries data between the two ends. What the user's side submits is kept in Submitted, for the far end; what
// the far end sends (Receive, for a test or an example) reaches the observers of its content type.
using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Client.Interface.Conversation.ContextChannel;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public sealed class SfbContextChannel : IContextChannel
    {
        private readonly List<KeyValuePair<string, Action<ContextChannelData>>> _observers = new();
        private readonly List<ContextChannelData> _submitted = new();

        internal SfbContextChannel()
        {
        }

        public event EventHandler<ContextEventArgs> ContextChannelDataReceived;

        /// <summary>
        /// What the user's side submitted, in order.
        /// </summary>
        public IReadOnlyList<ContextChannelData> Submitted
        {
            get
            {
                lock (_submitted)
                {
                    return _submitted.ToList();
                }
            }
        }

        public void AddDataObserver(string contentType, Action<ContextChannelData> observer)
        {
            lock (_observers)
            {
                _observers.Add(new KeyValuePair<string, Action<ContextChannelData>>(contentType, observer));
            }
        }

        public void RemoveContextDataTypeForObserver(string contentType, Action<ContextChannelData> observer)
        {
            lock (_observers)
            {
                _observers.RemoveAll(o => string.Equals(o.Key, contentType, StringComparison.OrdinalIgnoreCase) && o.Value == observer);
            }
        }

        public void Submit(ContextChannelData contextChannelData)
        {
            if (contextChannelData == null)
            {
                throw new ArgumentNullException(nameof(contextChannelData));
            }

            lock (_submitted)
            {
                _submitted.Add(contextChannelData);
            }
        }

        /// <summary>
        /// Data arrives from the far end. For a test or an example.
        /// </summary>
        public void Receive(ContextChannelData contextChannelData)
        {
            ContextChannelDataReceived?.Invoke(this, new ContextEventArgs());

            List<Action<ContextChannelData>> observers;
            lock (_observers)
            {
                observers = _observers
                    .Where(o => string.Equals(o.Key, contextChannelData.ContentType, StringComparison.OrdinalIgnoreCase))
                    .Select(o => o.Value)
                    .ToList();
            }

            foreach (var observer in observers)
            {
                observer(contextChannelData);
            }
        }
    }
}
