/*
 * Checks the Teams presence plug-in's mapping along two paths. On the Graph path, the private
 * ConvertTeamsActivityToPresence is invoked by reflection on an uninitialised plug-in for each
 * availability and activity pair. On the desktop path, TeamsDesktopClient pushes changes of the
 * user's own contact to an OfficeIMClient and answers its reads. The last test checks what
 * connecting subscribes, and that a read failing with a COM error reports Offline and disconnects.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Office.Uc;
using Solsaren.Jalvatra.Client.Adapter.Teams;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Plugin.TeamsPresence;
using Xunit;
using TeamsPresencePlugin = Solsaren.Jalvatra.Plugin.TeamsPresence.Plugin;

namespace Snapper.Tests.Plugins
{
    /// <summary>
    /// The plug-in's mapping: each Teams availability and activity the plug-in reads, from the Teams
    /// Graph API (Plugin) or from the Teams desktop client (OfficeIMClient), gives the presence,
    /// the contact-centre code and the activity token the plug-in's code says (IMPresence).
    /// </summary>
    public class TeamsPresenceMappingTests
    {
        /// <summary>
        /// A known activity decides alone: DoNotDisturb with Presenting gives Busy and 6500. With
        /// Unknown the availability decides: Available and AvailableIdle give Available with 3500,
        /// Busy and BusyIdle give Busy with 6500, and DoNotDisturb gives Offline with 9500. In
        /// every Unknown case the token is "Unknown".
        /// </summary>
        [Theory]
        [InlineData(TeamsAvailability.Available, TeamsActivity.Available, Presence.Available, 3500, "")]
        [InlineData(TeamsAvailability.AvailableIdle, TeamsActivity.Away, Presence.Break, 15500, "")]
        [InlineData(TeamsAvailability.AvailableIdle, TeamsActivity.BeRightBack, Presence.Break, 15500, "")]
        [InlineData(TeamsAvailability.AvailableIdle, TeamsActivity.OutOfOffice, Presence.Break, 15500, "off work")]
        [InlineData(TeamsAvailability.DoNotDisturb, TeamsActivity.DoNotDisturb, Presence.OnLine, 9500, "")]
        [InlineData(TeamsAvailability.DoNotDisturb, TeamsActivity.Presenting, Presence.Busy, 6500, "")]
        [InlineData(TeamsAvailability.Available, TeamsActivity.Offline, Presence.Offline, 18000, "")]
        [InlineData(TeamsAvailability.Available, TeamsActivity.PresenceUnknown, Presence.Offline, 18000, "")]
        [InlineData(TeamsAvailability.Available, TeamsActivity.PendingOrWorking, Presence.Offline, 18000, "PendingOrWorking")]
        [InlineData(TeamsAvailability.Busy, TeamsActivity.InACall, Presence.InACall, 6500, "on-the-phone")]
        [InlineData(TeamsAvailability.Busy, TeamsActivity.InAMeeting, Presence.InAMeeting, 6500, "in-a-meeting")]
        [InlineData(TeamsAvailability.Busy, TeamsActivity.InAConferenceCall, Presence.Busy, 6500, "in-a-conference")]
        [InlineData(TeamsAvailability.Available, TeamsActivity.Unknown, Presence.Available, 3500, "Unknown")]
        [InlineData(TeamsAvailability.AvailableIdle, TeamsActivity.Unknown, Presence.Available, 3500, "Unknown")]
        [InlineData(TeamsAvailability.Busy, TeamsActivity.Unknown, Presence.Busy, 6500, "Unknown")]
        [InlineData(TeamsAvailability.BusyIdle, TeamsActivity.Unknown, Presence.Busy, 6500, "Unknown")]
        [InlineData(TeamsAvailability.DoNotDisturb, TeamsActivity.Unknown, Presence.Offline, 9500, "Unknown")]
        public void A_Graph_presence_gives_the_code_of_its_activity_or_with_an_unknown_activity_of_its_availability(
            TeamsAvailability availability, TeamsActivity activity, Presence presence, int code, string activityToken)
        {
            // The mapping needs nothing of the plug-in's state, so no plug-in is initialised.
            var plugin = RuntimeHelpers.GetUninitializedObject(typeof(TeamsPresencePlugin));
            // The method is private and per instance, so it is looked up with NonPublic |
            // Instance. If it is renamed, GetMethod returns null and the Invoke below throws.
            var convert = typeof(TeamsPresencePlugin).GetMethod("ConvertTeamsActivityToPresence", BindingFlags.NonPublic | BindingFlags.Instance);

            // Arguments go in the order availability, then activity. Any exception thrown by the
            // method arrives wrapped in a TargetInvocationException.
            var imPresence = (IMPresence)convert.Invoke(plugin, new object[] { availability, activity });

            Assert.Equal((presence, code, activityToken), (imPresence.Presence, imPresence.Code, imPresence.ActivityToken));
        }

        /// <summary>
        /// On this path only the availability number decides the presence and code: 12500 and 15500
        /// both give Away with 15500, and 18500 gives Offline with 18000. The pushed activity
        /// string is kept unchanged as the token.
        /// </summary>
        [Theory]
        [InlineData(3500, "", Presence.Available, 3500)]
        [InlineData(6500, "on-the-phone", Presence.Busy, 6500)]
        [InlineData(9500, "", Presence.DoNotDisturb, 9500)]
        [InlineData(12500, "", Presence.Away, 15500)]
        [InlineData(15500, "", Presence.Away, 15500)]
        [InlineData(18500, "", Presence.Offline, 18000)]
        public void A_presence_the_Teams_client_pushes_for_my_own_contact_gives_the_code_of_its_availability_and_keeps_its_activity(
            int availability, string activity, Presence presence, int code)
        {
            var teams = new TeamsDesktopClient();
            // Connect runs the plug-in's connection step, which subscribes the own contact, so
            // Change below reaches OnPresenceChange.
            var client = teams.Connect();
            var pushed = new List<IMPresence>();
            client.OnPresenceChange += (sender, args) => pushed.Add(args.IMPresence);

            // Change raises the event only while some subscription holding this contact is active,
            // and passes the distinct subscribed types as the changed ones.
            teams.Me.Change(availability, activity);

            // Exactly one push is expected for one change.
            var imPresence = Assert.Single(pushed);
            Assert.Equal((presence, code, activity), (imPresence.Presence, imPresence.Code, imPresence.ActivityToken));
            // The read goes through BatchGetContactInformation and must give the same presence,
            // code and token as the push.
            var read = client.GetCurrentPresenceStatus();
            Assert.Equal((presence, code, activity), (read.Presence, read.Code, read.ActivityToken));
        }

        [Fact]
        public void Connecting_subscribes_my_own_contact_for_its_availability_and_activity_and_a_failed_read_drops_the_connection_as_offline()
        {
            var teams = new TeamsDesktopClient();
            var client = teams.Connect();

            // Connecting makes one subscription holding only the user's own contact, for
            // AvailabilityNumber and SelfActivity in that order.
            var subscription = Assert.Single(teams.Subscriptions);
            Assert.Same(teams.Me, Assert.Single(subscription.Contacts));
            Assert.Equal(new[] { ContactInformationType.AvailabilityNumber, ContactInformationType.SelfActivity }, subscription.ContactInformationTypes);
            Assert.True(subscription.Subscribed);
            // A single handler on OnContactInformationChanged shows the client listens exactly
            // once.
            Assert.Equal(1, teams.Me.Listeners);

            // Teams quits: the next read fails, reports offline and drops the connection, which the
            // plug-in sees as lost (Connected, then Disconnected) and connects again.
            teams.Me.Gone = true;
            // With Gone set, BatchGetContactInformation throws a COMException, and the read turns
            // it into Offline with code 18000.
            var read = client.GetCurrentPresenceStatus();

            Assert.Equal((Presence.Offline, 18000), (read.Presence, read.Code));
            // The connection state moves from Connected to Disconnected.
            Assert.Equal((ConnectionState.Connected, ConnectionState.Disconnected), (client.IMConnectionState.OldState, client.IMConnectionState.NewState));
            // Dropping the connection unsubscribes and removes the client's handler, so no
            // listener is left on the contact.
            Assert.False(subscription.Subscribed);
            Assert.Equal(0, teams.Me.Listeners);
        }
    }
}
