/*
 * Checks the equality comparers that a HashSet uses for queues, e-mail states and call rows.
 * QueueComparer matches by name ignoring case and treats null as equal only to null.
 * EmailStateComparer matches by Id alone, and CallInfoViewModelComparer matches by CallId ignoring
 * case. When an item the comparer calls equal is added a second time, HashSet.Add returns false
 * and the first one is kept.
 */
using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Comparers;
using Solsaren.Jalvatra.Snapper.ViewModel;
using Xunit;

namespace Snapper.Tests.Contracts
{
    /// <summary>
    /// The call overview keeps one row per queue and per e-mail: the comparers decide which two are
    /// the same.
    /// </summary>
    public class ComparerTests
    {
        /// <summary>
        /// A minimal IQueue whose only value is its name; the event exists for the interface and is
        /// never raised.
        /// </summary>
        private sealed class Queue : IQueue
        {
            public Queue(string name) => Name = name;

            public event EventHandler<QueuePropertyEventArgs> QueuePropertyChanged;

            public string Name { get; }
        }

        private sealed class EmailState : IEmailState
        {
            /// <summary>
            /// Only Id and From vary and the other properties are constants, so the e-mail test
            /// shows whether From takes part in the match.
            /// </summary>
            public EmailState(Guid id, string from) { Id = id; From = from; }

            public event EventHandler<EmailStatePropertyEventArgs> EmailStatePropertyChanged;

            public Guid Id { get; }
            public string From { get; }
            public string Skill => "mail";
            public string State => "queued";
            public string AgentSipUri => null;
            public DateTime Received => DateTime.MinValue;
            public DateTime InQueueSince => DateTime.MinValue;
            public DateTime InStateSince => DateTime.MinValue;
        }

        [Fact]
        public void The_queue_set_keeps_one_queue_per_name()
        {
            var queues = new HashSet<IQueue>(new QueueComparer());

            queues.Add(new Queue("Sales"));
            Assert.False(queues.Add(new Queue("Sales")));
            Assert.True(queues.Add(new Queue("Support")));

            Assert.Equal(2, queues.Count);
            Assert.True(new QueueComparer().Equals(new Queue("Sales"), new Queue("sales")));
        }

        [Fact]
        public void Missing_queue_equals_only_a_missing_queue()
        {
            var comparer = new QueueComparer();

            Assert.True(comparer.Equals(null, null));
            Assert.False(comparer.Equals(null, new Queue("Sales")));
            Assert.False(comparer.Equals(new Queue("Sales"), null));
            // A null queue hashes to 0, which agrees with null being equal to null.
            Assert.Equal(0, comparer.GetHashCode(null));
        }

        [Fact]
        public void The_email_set_keeps_one_email_per_id()
        {
            var id = Guid.NewGuid();
            var emails = new HashSet<IEmailState>(new EmailStateComparer());

            emails.Add(new EmailState(id, "a@example.com"));
            // The same Id with a different sender counts as a duplicate, while a new Id with the
            // same sender is added, so From plays no part.
            Assert.False(emails.Add(new EmailState(id, "b@example.com")));
            Assert.True(emails.Add(new EmailState(Guid.NewGuid(), "a@example.com")));

            Assert.Equal(2, emails.Count);
        }

        [Fact]
        public void The_call_list_keeps_one_row_per_call_id_ignoring_case()
        {
            var calls = new HashSet<CallInfoViewModel>(new CallInfoViewModelComparer());

            calls.Add(new CallInfoViewModel { CallId = "call-1" });
            Assert.False(calls.Add(new CallInfoViewModel { CallId = "call-1" }));
            Assert.True(calls.Add(new CallInfoViewModel { CallId = "call-2" }));

            Assert.Equal(2, calls.Count);
            // "CALL-1" and "call-1" match, so call ids that differ only in case make one row.
            Assert.True(new CallInfoViewModelComparer().Equals(new CallInfoViewModel { CallId = "CALL-1" }, new CallInfoViewModel { CallId = "call-1" }));
        }
    }
}
