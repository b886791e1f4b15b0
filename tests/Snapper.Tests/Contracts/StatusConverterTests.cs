/*
 * Checks Snapper's StatusConverter, which turns a presence number or an agent into a Status,
 * against the cases below and against the client-level StatusConverter. Each listed number maps to
 * one status, and 0, 18000 and 3600 map to Unknown. For an agent, a flag chooses whether
 * CsPresenceState or PresenceState is read.
 */
using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Converter;
using Xunit;
using ClientStatusConverter = Solsaren.Jalvatra.Client.Generic.Helper.StatusConverter;

namespace Snapper.Tests.Contracts
{
    /// <summary>
    /// The header and the reason codes show a status from a presence number; the agent lists from
    /// an agent's presence.
    /// </summary>
    public class StatusConverterTests
    {
        /// <summary>
        /// An IAgent stub whose two presence properties are set per test through init; every other
        /// member returns a fixed value.
        /// </summary>
        private sealed class Agent : IAgent
        {
            public event EventHandler<AgentPropertyEventArgs> AgentInformationChanged;

            public Presence PresenceState { get; init; }
            public Presence CsPresenceState { get; init; }
            public string DisplayName => "Ada";
            public string SipAddress => "sip:ada@example.com";
            public DateTime LastPresenceChange => DateTime.MinValue;
            public string ActivityToken => null;
            public string ReasonCode => null;
            public DateTime LastReasonCodeChange => DateTime.MinValue;
            public Dictionary<string, int> Skills => new Dictionary<string, int>();
            public int AvarageHandlingTime => 0;
            public int RemainingWrapUpTime => 0;
            public int TotalCallsToday => 0;
            public bool MaxChats => false;
            public string DeviceType => null;
        }

        /// <summary>
        /// The numbers the presence senders write (the Teams plug-in, the Office client and the
        /// agent service's offline record).
        /// </summary>
        [Theory]
        [InlineData(3500, Status.Available)]
        [InlineData(6500, Status.Busy)]
        [InlineData(9500, Status.DoNotDisturb)]
        [InlineData(12500, Status.BeRightBack)]
        [InlineData(15500, Status.Away)]
        public void A_sent_presence_number_shows_its_status(long availability, Status expected)
        {
            Assert.Equal(expected, StatusConverter.GetStatus(availability));
        }

        [Theory]
        [InlineData(18000)]
        [InlineData(3600)]
        [InlineData(0)]
        public void Offline_and_numbers_between_the_known_ones_show_as_unknown(long availability)
        {
            // 3600 lies just above 3500 yet shows Unknown, so the converter does not read it as
            // the status of the listed number below it.
            Assert.Equal(Status.Unknown, StatusConverter.GetStatus(availability));
        }

        /// <summary>
        /// The contacts read the client's availability through the client-level converter: it must
        /// read the sent numbers as the header does.
        /// </summary>
        [Theory]
        [InlineData(3500)]
        [InlineData(6500)]
        [InlineData(9500)]
        [InlineData(12500)]
        [InlineData(15500)]
        public void Contacts_and_header_read_a_sent_number_alike(int availability)
        {
            // Only the five sent numbers are compared here; the Unknown cases above are not
            // checked against the client-level converter.
            Assert.Equal(StatusConverter.GetStatus(availability), ClientStatusConverter.GetStatus(availability));
        }

        [Fact]
        public void The_agents_own_presence_counts_only_when_asked_for()
        {
            var agent = new Agent { CsPresenceState = Presence.Busy, PresenceState = Presence.Away };

            // With the flag false, the Busy in CsPresenceState wins; with it true, the Away in
            // PresenceState does.
            Assert.Equal(Status.Busy, StatusConverter.GetStatus(agent, showAgentUccPresence: false));
            Assert.Equal(Status.Away, StatusConverter.GetStatus(agent, showAgentUccPresence: true));
        }

        [Theory]
        [InlineData(Presence.Available, Status.Available)]
        [InlineData(Presence.DoNotDisturb, Status.DoNotDisturb)]
        [InlineData(Presence.InACall, Status.Unknown)]
        [InlineData(Presence.Offline, Status.Unknown)]
        public void An_agent_presence_shows_its_status(Presence presence, Status expected)
        {
            // PresenceState keeps its default, so this reads CsPresenceState alone; InACall and
            // Offline both show Unknown.
            Assert.Equal(expected, StatusConverter.GetStatus(new Agent { CsPresenceState = presence }, false));
        }
    }
}
