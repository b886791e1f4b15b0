using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.GUI.Models;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Xunit;

namespace Snapper.Tests.Models
{
    /// <summary>
    /// The agent list shows each contact-centre agent through an AgentBase: a change the
    /// contact centre reports for an agent's property reaches the AgentBase property of that name
    /// and its PropertyChanged, which the agent's view model follows.
    /// </summary>
    public class AgentBaseTests
    {
        /// <summary>
        /// A contact-centre agent record whose properties a test sets and whose changes it reports.
        /// </summary>
        private sealed class Agent : IAgent
        {
            public event EventHandler<AgentPropertyEventArgs> AgentInformationChanged;

            public string DisplayName { get; set; } = "Ada King";
            public string SipAddress { get; set; } = "ada@example.com";
            public Presence PresenceState { get; set; } = Presence.Available;
            public Presence CsPresenceState { get; set; }
            public DateTime LastPresenceChange { get; set; }
            public string ActivityToken { get; set; }
            public string ReasonCode { get; set; }
            public DateTime LastReasonCodeChange { get; set; }
            public Dictionary<string, int> Skills { get; set; } = new Dictionary<string, int>();
            public int AvarageHandlingTime { get; set; }
            public int RemainingWrapUpTime { get; set; }
            public int TotalCallsToday { get; set; }
            public bool MaxChats { get; set; }
            public string DeviceType { get; set; }

            public void Report(params AgentProperty[] changed) =>
                AgentInformationChanged?.Invoke(this, new AgentPropertyEventArgs(changed));
        }

        private static List<string> Follow(AgentBase model)
        {
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public async Task A_reported_change_reaches_the_property_of_that_name_and_is_notified()
        {
            var agent = new Agent { ReasonCode = "Lunch" };
            var model = new AgentBase(agent);
            var changed = Follow(model);
            await model.InitAsync();

            var since = new DateTime(2024, 5, 6, 9, 30, 0);
            agent.PresenceState = Presence.InACall;
            agent.LastPresenceChange = since;
            agent.ReasonCode = "Training";
            agent.Report(AgentProperty.PresenceState, AgentProperty.LastPresenceChange, AgentProperty.ReasonCode);

            Assert.Equal(Presence.InACall, model.PresenceState);
            Assert.Equal(since, model.LastPresenceChange);
            Assert.Equal("Training", model.ReasonCode);
            Assert.Equal(new[] { "PresenceState", "LastPresenceChange", "ReasonCode" }, changed);
            Assert.Equal("sip:ada@example.com", model.SipUri.Uri);
        }

        [Fact]
        public async Task Changes_are_followed_only_between_InitAsync_and_UninitAsync()
        {
            var agent = new Agent();
            var model = new AgentBase(agent);
            var changed = Follow(model);

            agent.PresenceState = Presence.Busy;
            agent.Report(AgentProperty.PresenceState);
            Assert.Equal(Presence.Available, model.PresenceState);

            await model.InitAsync();
            agent.Report(AgentProperty.PresenceState);
            Assert.Equal(Presence.Busy, model.PresenceState);

            await model.UninitAsync();
            agent.PresenceState = Presence.Away;
            agent.Report(AgentProperty.PresenceState);
            Assert.Equal(Presence.Busy, model.PresenceState);
            Assert.Equal(new[] { "PresenceState" }, changed);
        }

        /// <summary>
        /// A property the record reports as null keeps the shown value, and a reported property
        /// with no counterpart on the model (the agent's state, its call) is skipped; the rest of
        /// the batch still applies.
        /// </summary>
        [Fact]
        public async Task Nulls_and_properties_without_a_counterpart_leave_the_rest_of_the_batch_applied()
        {
            var agent = new Agent { ReasonCode = "Lunch", ActivityToken = "meeting" };
            var model = new AgentBase(agent);
            var changed = Follow(model);
            await model.InitAsync();

            agent.ReasonCode = null;
            agent.ActivityToken = "call";
            agent.Report(AgentProperty.State, AgentProperty.ReasonCode, AgentProperty.CallState, AgentProperty.ActivityToken);

            Assert.Equal("Lunch", model.ReasonCode);
            Assert.Equal("call", model.ActivityToken);
            Assert.Equal(new[] { "ActivityToken" }, changed);
        }
    }
}
