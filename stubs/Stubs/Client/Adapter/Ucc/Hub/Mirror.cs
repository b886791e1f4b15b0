// Part of the stand-in for the contact-centre (UCC) hub adapter: a per-contact-centre manager keeps what the
// contact centre last sent it (agents, queues, sessions, ...) and tells its listeners what was added and removed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    internal static class Mirror
    {
        internal static void Sync<T>(List<T> kept, IEnumerable<T> sent, Action<List<T>> added, Action<List<T>> removed)
        {
            List<T> addedItems, removedItems;
            var now = sent.ToList();
            lock (kept)
            {
                removedItems = kept.Where(item => !now.Contains(item)).ToList();
                addedItems = now.Where(item => !kept.Contains(item)).ToList();
                kept.Clear();
                kept.AddRange(now);
            }

            if (removedItems.Count > 0)
            {
                removed(removedItems);
            }

            if (addedItems.Count > 0)
            {
                added(addedItems);
            }
        }

        internal static List<T> Copy<T>(List<T> kept)
        {
            lock (kept)
            {
                return kept.ToList();
            }
        }
    }
}
