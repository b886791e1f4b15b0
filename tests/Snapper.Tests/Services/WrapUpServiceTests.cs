/*
 * Starts the services, opens and connects a contact centre with the own agent logged on, and
 * registers handlers on WrapUpService that record each event in order. The centre then rings,
 * accepts and hangs up one call, so the assertions check the hunt, connect and disconnect sequence
 * and the discharge it starts. Increasing and cancelling the wrap-up are then checked both in the
 * events and in the agent state the centre holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Xunit;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// The wrap-up after a call of the selected contact centre, as WrapUpService hands it to the
    /// wrap-up view, and the view's increase and cancel.
    /// </summary>
    [Collection(ServicesCollection.Name)]
    public class WrapUpServiceTests
    {
        [Fact]
        public async Task A_call_that_connects_and_ends_starts_the_wrap_up_which_is_increased_and_cancelled_at_the_contact_centre()
        {
            using var snapper = await SnapperServices.StartAsync();
            var centre = snapper.Open();
            await snapper.ConnectAsync(centre);
            centre.LogOn(snapper.Me);
            centre.ReportPresence(snapper.Me, 3500);
            var heard = new List<string>();
            var wrapUp = snapper.WrapUpService;
            wrapUp.RegisterOnWrapUpHunt(() => heard.Add("hunt"));
            wrapUp.RegisterOnDialogueConnected(args => heard.Add($"connected {args.UccName} {args.AgentSipUri} {args.DefaultDischargeTime}"));
            wrapUp.RegisterOnDialogueDisconnected(args => heard.Add($"disconnected {args.UccName} {args.AgentSipUri}"));
            var discharges = new List<AgentDischargeEventArgs>();
            wrapUp.RegisterOnAgentDischarge(discharges.Add);
            wrapUp.RegisterOnAgentDischargeEnded(args => heard.Add($"ended {args.AgentSipUri}"));

            var call = centre.Call("sip:customer@example.com", "Sales");
            centre.Accept(call.CallId);
            centre.HangUp(call.CallId);

            // The connected event carries the default discharge time in seconds, 30 here.
            Assert.Equal(new[] { "hunt", $"connected Centre {snapper.Me} 30", $"disconnected Centre {snapper.Me}" }, heard);
            var started = Assert.Single(discharges);
            // DurationMs is in milliseconds: 30 seconds × 1000 gives 30000.
            Assert.Equal((snapper.Me, 30000d), (started.AgentSipUri, started.DurationMs));
            // The range allows for the second the countdown may lose between the discharge and
            // this read.
            Assert.InRange(centre.FindAgent(snapper.Me).RemainingWrapUpTime, 29, 30);

            await wrapUp.IncreaseWrapUpTimeAsync(snapper.Me, 60);
            // About 30 seconds left plus the 60 added gives at most 90 seconds, 90000 ms. The
            // lower bound leaves room for time already counted down.
            Assert.InRange(discharges.Last().DurationMs, 85000, 90000);
            Assert.InRange(centre.FindAgent(snapper.Me).RemainingWrapUpTime, 85, 90);

            // Cancelling names the centre as the connected event reported it.
            await wrapUp.CancelWrapUpAsync("Centre", snapper.Me);
            Assert.Equal($"ended {snapper.Me}", heard.Last());
            Assert.Equal(0, centre.FindAgent(snapper.Me).RemainingWrapUpTime);
        }
    }
}
